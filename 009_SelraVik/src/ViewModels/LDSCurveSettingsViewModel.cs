/*
 * Edits the LDS curve settings. The constructor copies RTDHelper.LDSSettings into a model, the
 * properties change the model and raise notifications, and ProcessSubmit writes the values back
 * and saves them. Browse, History, Favorite and TabIndex are kept in step: a flag set to true
 * moves the tab index to 0, 1 or 2, and a new tab index sets the History and Favorite flags to
 * match. The two option classes fill dropdowns for filtering by data source and by feed.
 */
using System;
using System.Web;
using System.Linq;
using System.Windows;
using System.Collections.Generic;
using Newtonsoft.Json;
using DevExpress.Mvvm;
using MIMICShared;

using EvdaNex.RTD;

using Utilities.Logging;

using SelraVik.ViewModels;
using SelraVik.Models;
using SelraVik.Class;
using SelraVik.MPCurve.Class.Favorite;
using SelraVik.Services;
using SelraVik.Utils;
using System.ComponentModel.DataAnnotations;

namespace SelraVik.ViewModels
{
    public class LDSCurveSettingsViewModel: ViewModelBase
    {
        private LDSCurveSettingsModel Model { get; set; }
        private TimeZoneOption _timeZone;

        public LDSCurveSettingsViewModel()
        {
            Model = new LDSCurveSettingsModel();
            Initialize();
        }

        private void Initialize()
        {
            Model.PlotHorizontal = RTDHelper.LDSSettings.PlotHorizontal;
            // Settings store a descending flag while the view edits an ascending one, so the value
            // is inverted here and again on submit.
            Model.SortContractsAscending = !RTDHelper.LDSSettings.SortContractDescend;
            Model.DisplayNaNs = RTDHelper.LDSSettings.DisplayNaNs;
            Model.CompactPlot = RTDHelper.LDSSettings.CompactPlot;
            Model.Search = RTDHelper.LDSSettings.Search;
            Model.Browse = RTDHelper.LDSSettings.Browse;
            Model.History = RTDHelper.LDSSettings.History;
            Model.Favorite = RTDHelper.LDSSettings.Favorite;
            Model.TabIndex = RTDHelper.LDSSettings.TabIndex;
            Model.DecimalPrecision = RTDHelper.LDSSettings.DecimalPrecision;

            Model.SelectedTimeZone = RTDHelper.LDSSettings.DefaultTimeZone;
           
            // The time zone lives in its own option object with no parent panel. Submit reads its
            // selected value, not Model.SelectedTimeZone.
            _timeZone = new TimeZoneOption("TimeZone", Model.SelectedTimeZone, null);
        }



        /// <summary>
        /// Copies the edited values into RTDHelper.LDSSettings first, then calls SaveLDSSetings to
        /// store them.
        /// </summary>
        public void ProcessSubmit()
        {
            RTDHelper.LDSSettings.PlotHorizontal = PlotHorizontal;
            RTDHelper.LDSSettings.SortContractDescend = !SortContractsAscending;
            RTDHelper.LDSSettings.DisplayNaNs = DisplayNaNs;
            RTDHelper.LDSSettings.CompactPlot = CompactPlot;
            RTDHelper.LDSSettings.Browse = Browse;
            RTDHelper.LDSSettings.History = History;
            RTDHelper.LDSSettings.Favorite = Favorite;
            RTDHelper.LDSSettings.TabIndex = TabIndex;
            // The time zone chosen in the option control reaches the settings only here.
            RTDHelper.LDSSettings.DefaultTimeZone = TimeZone.GetSelectedOptionValue();
            RTDHelper.LDSSettings.DecimalPrecision = DecimalPrecision;

            RTDHelper.SaveLDSSetings();
        }

        public TimeZoneOption TimeZone
        {
            get { return _timeZone; }
            set
            {
                _timeZone = value;
            }
        }

        public bool CompactPlot
        {
            get { return Model.CompactPlot; }
            set
            {
                if (Model.CompactPlot != value)
                {
                    Model.CompactPlot = value;
                    RaisePropertyChanged("CompactPlot");
                }
            }
        }
        public bool PlotHorizontal
        {
            get { return Model.PlotHorizontal; }
            set
            {
                if (Model.PlotHorizontal != value)
                {
                    Model.PlotHorizontal = value;
                    RaisePropertyChanged("PlotHorizontal");
                }
            }
        }
        public bool SortContractsAscending
        {
            get { return Model.SortContractsAscending; }
            set
            {
                if (Model.SortContractsAscending != value)
                {
                    Model.SortContractsAscending = value;
                    RaisePropertyChanged("SortContractsAscending");
                }
            }

        }
        public bool DisplayNaNs
        {
            get { return Model.DisplayNaNs; }
            set
            {
                if (Model.DisplayNaNs != value)
                {
                    Model.DisplayNaNs = value;
                    RaisePropertyChanged("DisplayNaNs");
                }
            }

        }
        /// <summary>
        /// Unlike the other properties, it raises a change even when the value is the same.
        /// </summary>
        public int DecimalPrecision
        { 
            get {
                return Model.DecimalPrecision;
            }
            set {
                Model.DecimalPrecision = value;
                RaisePropertyChanged("DecimalPrecision");
            }
        }

        /// <summary>
        /// Setting Browse to true writes Model.TabIndex = 0 directly, so HandleTabIndexByChange
        /// does not run and History and Favorite keep their values. TabIndex is raised in both
        /// directions, even when it did not change.
        /// </summary>
        public bool Browse
        {
            get
            {
                return Model.Browse;
            }
            set
            {
                if(Model.Browse != value)
                {
                    Model.Browse = value;
                    if(Model.Browse)
                    {
                        Model.TabIndex = 0;
                    }
                    RaisePropertyChanged("Browse");
                    RaisePropertyChanged("TabIndex");
                }
            }
        }
        /// <summary>
        /// Setting History to true moves the tab index to 1 through the model. Setting it to false
        /// leaves the tab index unchanged.
        /// </summary>
        public bool History
        {
            get
            {
                return Model.History;
            }
            set
            {
                if (Model.History != value)
                {
                    Model.History = value;
                    if (Model.History)
                    {
                        Model.TabIndex = 1;
                    }
                    RaisePropertyChanged("History");
                    RaisePropertyChanged("TabIndex");
                }
            }
        }
        /// <summary>
        /// Setting Favorite to true moves the tab index to 2 through the model. Setting it to false
        /// leaves the tab index unchanged.
        /// </summary>
        public bool Favorite
        {
            get
            {
                return Model.Favorite;
            }
            set
            {
                if (Model.Favorite != value)
                {
                    Model.Favorite = value;
                    if (Model.Favorite)
                    {
                        Model.TabIndex = 2;
                    }
                    RaisePropertyChanged("Favorite");
                    RaisePropertyChanged("TabIndex");
                }
            }
        }
        /// <summary>
        /// A new index also resets the flags. For example, going from 0 to 1 sets Model.TabIndex to
        /// 1; History = true writes 1 again, and Favorite = false clears that flag. The loop ends
        /// because the flag setters write the model directly.
        /// </summary>
        public int TabIndex
        {
            get
            {
                return Model.TabIndex;
            }
            set
            {
                if (Model.TabIndex != value)
                {
                    Model.TabIndex = value;
                    HandleTabIndexByChange(value);
                    RaisePropertyChanged("TabIndex");
                }
            }
        }
        /// <summary>
        /// Only History and Favorite are set here, never Browse. Values other than 0, 1 and 2 leave
        /// both flags as they are.
        /// </summary>
        private void HandleTabIndexByChange(int value)
        {
            if(value == 0)
            {
                History = false;
                Favorite = false;
            }
            else if(value == 1)
            {
                History = true;
                Favorite = false;
            }
            else if(value == 2)
            {
                History = false;
                Favorite = true;
            }
        }

    }

    /// <summary>
    /// A dropdown over ListboxBase for filtering by data source. It starts empty, and
    /// ResetDropDownItems can refill it later.
    /// </summary>
    public class FilterDataSourceOption : ListboxBase
    {

        public FilterDataSourceOption(string optionName,int defaultIndex = 0,ViewModelBase parentPanel = null)
            : base(optionName,defaultIndex,parentPanel)
        {
            SetInitialFilterSources();
        }
        private void SetInitialFilterSources()
        {

            try
            {
                // The dictionary is always new and empty, so initOptionBase gets two empty arrays
                // with values first and keys second, and index 0.
                Dictionary<string, string> dict = new Dictionary<string, string>() ;
                if (dict != null)
                {
                    List<string> Keys = new List<string>(dict.Keys);
                    List<string> Values = new List<string>(dict.Values);
                    this.initOptionBase(Values.ToArray(), Keys.ToArray(), 0);
                }
                else
                {
                    this.initOptionBase(new string[] { }, new string[] { }, 0);
                }
            }
            catch (Exception ex)
            {
                // A failure is only logged, so the dropdown is left as the base constructor set it
                // up.
                Helper.LogError(string.Format("Failed to get the data source list, error={0}", ex.Message));
            }
        }

        /// <summary>
        /// A null or empty list keeps the current items. Otherwise each string is used for both
        /// arrays and the first item is selected.
        /// </summary>
        public virtual void ResetDropDownItems(List<string> options)
        {
            if(options == null || options.Count == 0)
            {
                return; 
            }
            var option =options.ToArray();
            this.initOptionBase(option, option, 0);
        }
    }
    /// <summary>
    /// A dropdown over ListboxBase for filtering by feed. It starts empty, and GetDropdownItems
    /// lists the feed names for a chosen source.
    /// </summary>
    public class FilterFeedOption : ListboxBase
    {
        public FilterFeedOption(string optionName, int defaultIndex = 0, ViewModelBase parent = null)
            : base(optionName, defaultIndex, parent)
        {
            SetInitialFilterFeeds();
        }

        private void SetInitialFilterFeeds()
        {

            try
            {
                // The dictionary is always new and empty, so the dropdown starts with no feeds.
                Dictionary<string, string> dict = new Dictionary<string, string>();
                if (dict != null)
                {
                    List<string> Keys = new List<string>(dict.Keys);
                    List<string> Values = new List<string>(dict.Values);
                    this.initOptionBase(Values.ToArray(), Keys.ToArray(), 0);
                }
                else
                {
                    this.initOptionBase(new string[] { }, new string[] { }, 0);
                }
            }
            catch (Exception ex)
            {
                Helper.LogError(string.Format("Failed to get the data feed list, error={0}", ex.Message));
            }
        }

        /// <summary>
        /// Reads the cached feed list, groups it by source and returns the names of that source's
        /// feeds in their listed order. A null cache entry or null group gives an empty list.
        /// </summary>
        public List<string> GetDropdownItems(string source)
        {
            List<string> feedNames = new List<string>();
            try
            {
               
                // A cached value that is not a List<Feed> throws InvalidCastException, which the
                // catch below handles.
                List<Feed> feedList = (List<Feed>)LDSConstants.FeedListCache["FEED_LIST"];

                if (feedList == null)
                    return feedNames;

                SortedList<string, List<Feed>> sourceFeedsMap = ExcelDataServiceBase.PopulateSourcesFeeds(feedList);
                // The SortedList indexer throws KeyNotFoundException for an unknown source and
                // ArgumentNullException for a null one. Either is logged and shown in a message
                // box, and the empty list is returned.
                List<Feed> feeds = sourceFeedsMap[source];

                if (feeds == null)
                    return feedNames;

                foreach (Feed feed in feeds)
                    feedNames.Add(feed.Name);

                return feedNames;

            }
            catch (Exception ex)
            {
                LogUtils.LogError(ex);
                System.Windows.Forms.MessageBox.Show(ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);            
            }
            return feedNames;
        }

    }
}
