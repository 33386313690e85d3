/*
 * A tree node for one column of a relation, with no children. It marks itself as default when its
 * column name is in a fixed set, and picks its icon from that flag. Adding it to a basket
 * publishes a RelInfoComplete on AddToBasketWithoutUOM, carrying the column name and the node's
 * relation.
 */
using MIMICShared.Services;
using MIMICWPFLib.Properties;
namespace MIMICWPFLib.Model
{
    using MIMICShared.Images;
    using MIMICShared.Model;
    using Microsoft.Practices.Composite.Events;
    using Unity;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Xml.Serialization;

    public class ColumnTreeModel : TreeModelBase
    {
        private relCol column;
        /// <summary>
        /// Names are matched exactly and case-sensitively; "Mid*" matches only that literal text.
        /// </summary>
        readonly HashSet<string> defaultColumnList = new HashSet<string>(new string[] { "Close", "Index", "Mid", "MidPoint", "Mid*", "ImpVol", "Val", "Market", "LmpVal", "RTM_LMP" });
        public ColumnTreeModel()
            : base()
        {
        }
        /// <summary>
        /// Gives path:relation name:column, or an empty string when the relation is not valid.
        /// XmlIgnore keeps this property out of XML serialization.
        /// </summary>
        [XmlIgnore]
        public override string FullName
        {
            get
            {
                if (IsRelationValid)
                    return this.relation.path + ":" + relation.name + ":" + Name;
                else return string.Empty;
            }
        }

        /// <summary>
        /// The parameterless constructor leaves column null, and Name and Desc read column, so
        /// build nodes through this constructor or set Column before use.
        /// </summary>
        public ColumnTreeModel(relInfo parentRelInfo, relCol column)
        {
            Relation = parentRelInfo;
            Children = new ObservableCollection<TreeModelBase>();
            this.column = column;
            if (defaultColumnList.Contains(column.cName))
                IsDefault = true;
        }
        public override ObservableCollection<TreeModelBase> Children
        { get; set; }

        public relCol Column
        {
            get { return column; }
            set
            {
                column = value;
                OnPropertyChanged("Column");
                OnPropertyChanged("Name");
                OnPropertyChanged("Desc");
            }

        }

        /// <summary>
        /// The setter ignores its value and only raises the notification.
        /// </summary>
        public override string Name
        { get { return column.cName; } set { OnPropertyChanged("Name"); } }
        /// <summary>
        /// Returns empty when the description equals the name ignoring case, for example "close"
        /// for "Close".
        /// </summary>
        public override string Desc
        {
            get
            {
                if (column.cDesc.ToLower().Equals(column.cName.ToLower()))
                    return string.Empty;
                return column.cDesc;
            }

            set { OnPropertyChanged("Desc"); }
        }


        public bool IsDefault
        { get; set; }
        public override string ImageFilePath
        {
            get
            {
                if (IsDefault)
                    return ImageHelper.DefaultColImageFilePath;
                else return ImageHelper.NormalColImageFilePath;
            }
        }

        /// <summary>
        /// no children for columns
        /// </summary>
        public override void BuildChildren(IRelInfoService relInfoService)
        {

        }

        public override void AddToBasket(IUnityContainer unityContainer)
        {

            var addToBasket = new RelInfoComplete(unityContainer, this.column.cName);
            addToBasket.RelInfo = relation;

            unityContainer.Resolve<IEventAggregator>()
                .GetEvent<Infrastructure.AddToBasketWithoutUOM>()
                .Publish(addToBasket);
        }

        [XmlIgnore]
        public override bool CanAddToBasket
        {
            get { return true; }
        }
    }
}
