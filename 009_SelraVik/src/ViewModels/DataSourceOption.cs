/*
 * Source dropdown that replaces its base list with a single entry: the favorite-feeds source when
 * any favorite feed is loaded, or a prompt item otherwise. Picking an item forwards its short name
 * to ProcessSourceChange on whichever of the two panel view models is the parent. The base
 * constructor has already attached the parent, so the initial pick in SetInitialSources reaches
 * that parent handler while this object is still being constructed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MIMICShared;
using MIMICShared.Model;
using SelraVik.Class;
using SelraVik.Utils;
using SelraVik.MPCurve.Class.Favorite;
using SelraVik.MPTimeSeries.Class.Favorite;
using SelraVik.Upload.ViewModels;

namespace SelraVik.ViewModels
{
    public class DataSourceOption : ListboxBase
    {
        public DataSourceOption(string optionName, int defaultIndex = 0, DevExpress.Mvvm.ViewModelBase parentPanel = null) :
            base(optionName, defaultIndex, parentPanel)
        {
            SetInitialSources();
        }

        public void SetInitialSources()
        {
            // A failure is only logged, not rethrown, so construction still completes.
            try
            {
                Dictionary<string, string> sourceTable = new Dictionary<string, string>();

                if (HasFavoriteFeeds())
                {
                    sourceTable.Add(FavoriteFeedData.FAVORITE_FEEDS, FavoriteFeedData.FAVORITE_FEEDS);
                }
                else
                {
                    //no source selected anymore
                    sourceTable.Add("** Select a Data Source **", "** Select a Data Source **");
                }


                if (sourceTable != null)
                {
                    List<string> dropDownItemStrings = new List<string>(sourceTable.Keys);
                    List<string> dropDownItemValues = new List<string>(sourceTable.Values);
                    // Values become shown names and keys become short names; here both are the
                    // same string, and Keys and Values of one dictionary enumerate in matching
                    // order.
                    initOptionBase(dropDownItemValues.ToArray(), dropDownItemStrings.ToArray());
                }
                else
                {
                    initOptionBase(new string[] { }, new string[] { });
                }
            }
            catch (Exception ex)
            {
                Helper.LogError(string.Format("Failed to get the data source list, error={0}", ex.Message));
            }
        }

        public bool HasFavoriteFeeds()
        {
            // Reloads favorite feeds and root symbols on every call before counting, so each check
            // costs a load.
            FavoriteCurveFeed.GetInstance().LoadFeeds(false, false);
            FavoriteRootData.GetInstance().LoadSymbols();
            return (FavoriteCurveFeed.GetInstance().GetAllFavoriteFeed(false).Count > 0);
        }

        /// <summary>
        /// This is a separate overload that takes a list; it does not override the base
        /// comma-string version. Each item serves as both name and short name, and a null or empty
        /// list keeps the current items.
        /// </summary>
        public virtual void ResetDropDownItems(List<string> options)
        {
            if (options == null || options.Count == 0)
            {
                return;
            }
            var array = options.ToArray();
            initOptionBase(array, array);
        }

        public override void OnChangeRecallParentFunction(ListOptionItem para)
        {
            if (para == null || string.IsNullOrWhiteSpace(para.ShortName))
            {
                return;
            }

            // Both helpers run, and each acts only when the parent is its own view-model type.
            MarketplaceCurveProcess(para);
            MarketplaceUploadProcess(para);
        }
        private void MarketplaceCurveProcess(ListOptionItem para)
        {
            if (parentPanel == null || !(parentPanel is MarketplaceCurveViewModel))
            {
                return;
            }

            (parentPanel as MarketplaceCurveViewModel).ProcessSourceChange(para.ShortName);
        }

        private void MarketplaceUploadProcess(ListOptionItem para)
        {
            if (parentPanel == null || !(parentPanel is MarketPlaceUploadViewModel))
            {
                return;
            }

            (parentPanel as MarketPlaceUploadViewModel).ProcessSourceChange(para.ShortName);
        }
    }
}
