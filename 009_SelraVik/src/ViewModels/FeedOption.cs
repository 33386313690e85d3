/*
 * Feed dropdown that starts with only a prompt item and is refilled with the feeds of one source
 * through ResetDropDownItems. The feed names come from the shared feed-list cache, grouped by
 * source through ExcelDataServiceBase. A pick forwards its short name to ProcessFeedChange on a
 * curve or upload panel parent. The parent is attached by the base constructor, so the prompt
 * item's initial pick already reaches it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MIMICShared;
using SelraVik.Class;
using SelraVik.Services;
using Utilities.Logging;
using System.Collections.Concurrent;
using SelraVik.Upload.ViewModels;

namespace SelraVik.ViewModels
{
    public class FeedOption : ListboxBase
    {
        public FeedOption(string optionName, int defaultIndex = 0, DevExpress.Mvvm.ViewModelBase parent = null) 
            : base(optionName, defaultIndex, parent)
        {
            SetInitialFeeds();
        }

        public void SetInitialFeeds()
        {
            try
            {
                Dictionary<string, string> feedsTable = new Dictionary<string, string>();
                // Same single-entry pattern as the source list; errors here are only logged.
                feedsTable.Add("** Select a Feed **", "** Select a Feed **");
                if (feedsTable != null)
                {
                    List<string> dropDownItemStrings = new List<string>(feedsTable.Keys);
                    List<string> dropDownItemValues = new List<string>(feedsTable.Values);
                    initOptionBase(dropDownItemValues.ToArray(), dropDownItemStrings.ToArray());
                }
                else
                {
                    initOptionBase(new string[] { }, new string[] { });
                }
            }
            catch (Exception ex)
            {
                Helper.LogError(string.Format("Failed to get the data feed list, error={0}", ex.Message));
            }
        }

        private List<string> GetDropdownItems(string source)
        {
            // Reads the cached list under FEED_LIST, groups it by source and returns the names of
            // that source's feeds in list order. A missing list or null group gives an empty list.
            // Any exception, including a failed cast, is logged and shown in a message box, and
            // the names gathered so far are returned.
            List<string> feedNames = new List<string>();

            try
            {
                List<Feed> feedList = (List<Feed>)LDSConstants.FeedListCache["FEED_LIST"];
                if (feedList == null) return feedNames;

                var sources = ExcelDataServiceBase.PopulateSourcesFeeds(feedList);
                List<Feed> sourceFeeds = sources[source];
                if (sourceFeeds == null) return feedNames;

                foreach (Feed f in sourceFeeds)
                {
                    feedNames.Add(f.Name);
                }
                return feedNames;
            }
            catch (Exception ex)
            {
                LogUtils.LogError(ex);

                System.Windows.Forms.MessageBox.Show(ex.Message, "Error",
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
            return feedNames;
        }

        public override void ResetDropDownItems(string source)
        {
            // Overrides the base to treat the argument as a source name rather than a comma list;
            // an empty result keeps the current items.
            List<string> sourceList = new List<string>();
            sourceList.AddRange(GetDropdownItems(source));

            if (sourceList.Count <= 0)
            {
                return;
            }
            string[] optionNames = new string[sourceList.Count];
            string[] optionShortNames = new string[sourceList.Count];

            for (int i = 0; i < sourceList.Count; i++)
            {
                optionNames[i] = sourceList[i];
                optionShortNames[i] = sourceList[i];
            }

            // The old pick is saved because the rebuild selects the first feed and calls the
            // parent; ResetSelectedOption then reselects the old feed and calls the parent again.
            // Example: with old pick X and new feeds A and X, callbacks run for A then X; if X is
            // gone, A stays selected.
            var oldSelectVal = SelectedOption.ShortName;
            initOptionBase(optionNames, optionShortNames);
            ResetSelectedOption(oldSelectVal);
        }

        public override void OnChangeRecallParentFunction(ListOptionItem para)
        {
            // Blank or null picks are ignored; each helper below acts only on its own parent type.
            if (para == null || string.IsNullOrWhiteSpace(para.ShortName))
            {
                return;
            }

            MarketplaceCurveProcess(para);
            MarketplaceUploadProcess(para);
        }

        private void MarketplaceCurveProcess(ListOptionItem para)
        {
            if (parentPanel==null || !(parentPanel is MarketplaceCurveViewModel))
            {
                return;
            }
            
            (parentPanel as MarketplaceCurveViewModel).ProcessFeedChange(para.ShortName);
        }

        private void MarketplaceUploadProcess(ListOptionItem para)
        {
            if (parentPanel == null || !(parentPanel is MarketPlaceUploadViewModel))
            {
                return;
            }

            (parentPanel as MarketPlaceUploadViewModel).ProcessFeedChange(para.ShortName);
        }
    }
}
