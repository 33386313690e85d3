/*
 * A history list with basket actions turned off: DisplayGOContextMenu reads false and every basket
 * override does nothing or returns false.
 */
using Unity;

namespace MIMICWPFLib.ViewModel
{
    public class RecentRelationsViewModelPreviewOnly : RecentRelationsViewModel
    {
        public RecentRelationsViewModelPreviewOnly(IUnityContainer unityContainer)
            : base(unityContainer)
        {

        }
        /// <summary>
        /// Only the getter is overridden; the inherited setter still stores and notifies, but reads
        /// stay false.
        /// </summary>
        public override bool DisplayGOContextMenu
        {
            get
            {
                return false;
            }
        }
        protected override void AddToBasket(object obj)
        {
        }
        protected override bool CanAddToBasket(object arg)
        {
            return false;
        }
        public override void BulkAddToBasketForHistory()
        {
        }
    }
}
