using DevExpress.Xpf.Grid.TreeList;
using SelraVik.Models;
using System;
using System.Windows;
using System.Windows.Controls;

namespace SelraVik.ViewModels
{
    public class DataRowTemplateSelector : DataTemplateSelector
    {

        /// <summary>
        /// Data template to display Favorites Feeds as root node.
        /// </summary>
        public DataTemplate FavoriteFeedItemsTemplate
        {
            get;
            set;
        }

        /// <summary>
        /// Data template to display only name in Favorite tree
        /// Used to display only name of items whose static data is no allowed.
        /// </summary>
        public DataTemplate FavoriteDefaultTemplate
        {
            get;
            set;
        }

        /// <summary>
        /// Override the select template of base class to provide data template selector details.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is TreeListRowData)
            {
                // A row that is not a FavoriteSymbolGroup becomes null here and drops to the null
                // return.
                FavoriteSymbolGroup favoriteSymbolGroup = ((TreeListRowData)item).Row as FavoriteSymbolGroup;
                if (favoriteSymbolGroup != null)
                {
                    // Only the parent id picks the template; "3" gets the feeds root template and
                    // "2" the name-only template.
                    if (favoriteSymbolGroup.ParentId.Equals("3", StringComparison.InvariantCultureIgnoreCase))
                    {
                        return FavoriteFeedItemsTemplate;
                    }
                    else if (favoriteSymbolGroup.ParentId.Equals("2", StringComparison.InvariantCultureIgnoreCase))
                    {
                        return FavoriteDefaultTemplate;
                    }
                }
            }
            // Anything that is not a tree row, not a FavoriteSymbolGroup, or has any other parent
            // id falls through to null, so the grid uses its default row template.
            return null;
        }
    }
}
