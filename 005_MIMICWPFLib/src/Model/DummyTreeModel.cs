/*
 * Placeholder tree node whose Name is always the LOADING_UI text; its setters discard values, Desc
 * and ImageFilePath are empty, and BuildChildren and AddToBasket do nothing. TreeModelBase's
 * NumberOfChildrenStr and HasValidChildren treat a lone node of this kind as having no real
 * children yet.
 */
using MIMICShared.Model;
using Unity;
using System.Collections.ObjectModel;
using static Utilities.AddinConstants;

namespace MIMICWPFLib.Model
{
    public class DummyTreeModel: TreeModelBase
    {
        private static readonly string LOADING_UI = Utilities.AddinConstants.LOADING_UI;
        public override string Name
        {
            get
            {
                return LOADING_UI;
            }

            set
            {
                
            }
        }

        public override string Desc
        {
            get
            {
                return string.Empty;
            }

            set
            {
                
            }
        }

        public override string ImageFilePath
        {
            get
            {
                return string.Empty;
            }

          
        }

        /// <summary>
        /// Has no body, so asking the placeholder to build children never starts a load.
        /// </summary>
        public override void BuildChildren(MIMICShared.Services.IRelInfoService relInfoService)
        {
           
        }
        public override ObservableCollection<TreeModelBase> Children
        {
            get
            {
               return children;
            }
        }

        public override void AddToBasket(IUnityContainer unityContainer)
        {
           
        }
    }
}
