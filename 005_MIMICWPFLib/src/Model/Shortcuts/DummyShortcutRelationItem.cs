/*
 * A placeholder shortcut item that shows the loading text as its name, with an empty description
 * and image. It ignores every setter, builds no children and adds nothing to the basket, so it can
 * stand in a list until real items replace it.
 */
using Unity;
using MIMICShared.Services;
using System.Collections.ObjectModel;
namespace MIMICWPFLib.Model.Shortcuts
{
    public class DummyShortcutRelationItem : ShortcutRelationItem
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
        /// Returns the inherited items collection; assignments are discarded.
        /// </summary>
        public override ObservableCollection<ShortcutRelationItem> Items
        {
            get
            {
                return items;
            }
            set
            {
            }
        }

        public override void BuildChildren(IRelInfoService relInfoService)
        {
        }
        public override void AddToBasket(IUnityContainer unityContainer)
        {
        }
    }
}
