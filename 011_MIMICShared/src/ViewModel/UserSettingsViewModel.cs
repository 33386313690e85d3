using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using MIMICShared.Model;
using MIMICShared.Services;
using Unity;
using Utilities;

namespace MIMICShared.ViewModel
{
    /// <summary>
    /// The user's preferences of the series builder (report layout defaults, search and default
    /// columns, shown shortcut profiles), kept as the name/value pairs of a Preferences document
    /// that IUserSettingsService reads from and saves to the server.
    /// </summary>
    public class UserSettingsViewModel : ModelBase
    {
        #region Defaults

        public static readonly string FILLDEFAULT = AddinConstants.FillOptionSetting[0];
        public static readonly bool FORCETPBOOLDEFAULT = false;
        public static readonly int NUMOFDAYSPERWEEKDEFAULT = 7;
        public static readonly bool SUMMARYDEFAULT = false;
        public static readonly bool HORIZONTALPLOTDEFAULT = false;
        public static readonly bool HIDEDTDEFAULT = false;
        public static readonly bool SEPARATEDTDEFAULT = false;
        public static readonly int SEARCHRESULTCOUNTDEFAULT = 100;

        #endregion

        #region Preference names

        private const string AscendingSortName = "SortAscending";
        private const string ShowSummaryName = "ShowSummary";
        private const string IsAutoFitName = "AutoFit";
        private const string ClearWorksheetName = "ClearWorksheet";
        private const string DisplayHourEndingName = "DisplayHourEnding";
        private const string ForceTPName = "ForceTradingPeriod";
        private const string NumOfDaysPerWeekName = "NumOfDaysPerWeek";
        private const string ShowHorizontalPlotName = "HorizontalPlot";
        private const string HideDateTimeName = "HideDateTime";
        private const string HideHeaderName = "HideHeader";
        private const string ApplyFormatName = "ApplyFormat";
        private const string SeparateDateTimeName = "SeparateDateTime";
        private const string PrecisionName = "Precision";
        private const string ReverseSeasonalName = "ReverseSeasonal";
        private const string LimitContractsName = "LimitContracts";
        private const string NoOfContractsName = "NoOfContracts";
        private const string SearchResultCountName = "SearchResultCount";
        private const string GoOptionName = "GoOption";
        private const string DefaultColumnsName = "DefaultColumns";
        private const string ShownProfilesName = "ShownProfiles";

        #endregion

        private readonly IUnityContainer container;
        private Preferences userPreferences = new Preferences();
        private List<ShownProfilesWithConnInfo> shownProfiles = new List<ShownProfilesWithConnInfo>();
        private static readonly XmlSerializer ShownProfilesSerializer = new XmlSerializer(typeof(List<ShownProfilesWithConnInfo>));

        public UserSettingsViewModel(IUnityContainer container)
        {
            this.container = container;
        }

        /// <summary>
        /// The preferences as read from the server; none read gives all the defaults.
        /// </summary>
        public Preferences UserPreferences
        {
            get { return userPreferences; }
            set
            {
                userPreferences = value ?? new Preferences();
                if (userPreferences.Items == null)
                {
                    userPreferences.Items = new List<PreferencesProperty>();
                }
                OnPropertyChanged("UserPreferences");
            }
        }

        #region Preference access

        private string GetValue(string name)
        {
            var item = userPreferences.Items.FirstOrDefault(p => p != null && p.name == name);
            return item == null ? null : item.value;
        }

        private void SetValue(string name, string value, [CallerMemberName] string property = null)
        {
            var item = userPreferences.Items.FirstOrDefault(p => p != null && p.name == name);
            if (item == null)
            {
                userPreferences.Items.Add(new PreferencesProperty { name = name, value = value });
            }
            else
            {
                item.value = value;
            }
            OnPropertyChanged(property);
        }

        private bool GetBool(string name, bool defaultValue)
        {
            bool value;
            return bool.TryParse(GetValue(name), out value) ? value : defaultValue;
        }

        private int GetInt(string name, int defaultValue)
        {
            int value;
            return int.TryParse(GetValue(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        private string GetString(string name, string defaultValue)
        {
            string value = GetValue(name);
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }

        private void SetBool(string name, bool value, [CallerMemberName] string property = null)
        {
            SetValue(name, value.ToString(CultureInfo.InvariantCulture), property);
        }

        private void SetInt(string name, int value, [CallerMemberName] string property = null)
        {
            SetValue(name, value.ToString(CultureInfo.InvariantCulture), property);
        }

        #endregion

        #region Report and sheet preferences

        public bool AscendingSort
        {
            get { return GetBool(AscendingSortName, false); }
            set { SetBool(AscendingSortName, value); }
        }

        public bool ShowSummary
        {
            get { return GetBool(ShowSummaryName, SUMMARYDEFAULT); }
            set { SetBool(ShowSummaryName, value); }
        }

        public bool IsAutoFit
        {
            get { return GetBool(IsAutoFitName, true); }
            set { SetBool(IsAutoFitName, value); }
        }

        public bool ClearWorksheet
        {
            get { return GetBool(ClearWorksheetName, false); }
            set { SetBool(ClearWorksheetName, value); }
        }

        public bool DisplayHourEnding
        {
            get { return GetBool(DisplayHourEndingName, false); }
            set { SetBool(DisplayHourEndingName, value); }
        }

        public bool ForceTP
        {
            get { return GetBool(ForceTPName, FORCETPBOOLDEFAULT); }
            set { SetBool(ForceTPName, value); }
        }

        public int NumOfDaysPerWeek
        {
            get { return GetInt(NumOfDaysPerWeekName, NUMOFDAYSPERWEEKDEFAULT); }
            set { SetInt(NumOfDaysPerWeekName, value); }
        }

        public bool ShowHorizontalPlot
        {
            get { return GetBool(ShowHorizontalPlotName, HORIZONTALPLOTDEFAULT); }
            set { SetBool(ShowHorizontalPlotName, value); }
        }

        public bool HideDateTime
        {
            get { return GetBool(HideDateTimeName, HIDEDTDEFAULT); }
            set { SetBool(HideDateTimeName, value); }
        }

        public bool HideHeader
        {
            get { return GetBool(HideHeaderName, false); }
            set { SetBool(HideHeaderName, value); }
        }

        public bool ApplyFormat
        {
            get { return GetBool(ApplyFormatName, true); }
            set { SetBool(ApplyFormatName, value); }
        }

        public bool SeparateDateTime
        {
            get { return GetBool(SeparateDateTimeName, SEPARATEDTDEFAULT); }
            set { SetBool(SeparateDateTimeName, value); }
        }

        public int SelectedPrecision
        {
            get { return GetInt(PrecisionName, AddinConstants.DEFAULT_PRECISION); }
            set { SetInt(PrecisionName, value); }
        }

        public bool ReverseSeasonal
        {
            get { return GetBool(ReverseSeasonalName, false); }
            set { SetBool(ReverseSeasonalName, value); }
        }

        public bool LimitContracts
        {
            get { return GetBool(LimitContractsName, false); }
            set { SetBool(LimitContractsName, value); }
        }

        public int NoOfContractsValue
        {
            get { return GetInt(NoOfContractsName, 1); }
            set { SetInt(NoOfContractsName, value); }
        }

        #endregion

        #region Search preferences

        public int SearchResultCount
        {
            get { return GetInt(SearchResultCountName, SEARCHRESULTCOUNTDEFAULT); }
            set { SetInt(SearchResultCountName, value); }
        }

        /// <summary>
        /// One of AddinConstants.ADDSEARCHOPTIONS.
        /// </summary>
        public string SelectedGoOption
        {
            get { return GetString(GoOptionName, AddinConstants.ADDSEARCHOPTIONS[0]); }
            set { SetValue(GoOptionName, value); }
        }

        /// <summary>
        /// The columns to pick first for a new relation, in order; by default the high priority
        /// columns.
        /// </summary>
        public IEnumerable<string> DefaultColumnList
        {
            get
            {
                return GetString(DefaultColumnsName, AddinConstants.HighPriorityColumns)
                    .Split(',').Select(c => c.Trim()).Where(c => c.Length > 0);
            }
            set { SetValue(DefaultColumnsName, string.Join(",", value)); }
        }

        #endregion

        #region Shown shortcut profiles

        /// <summary>
        /// The shortcut profiles shown, per connection and user, read from the preferences by
        /// GetProfileListFromServerFormat.
        /// </summary>
        public List<ShownProfilesWithConnInfo> ShownProfilesList
        {
            get { return shownProfiles; }
        }

        /// <summary>
        /// The profiles shown for the current connection and user (see GetDisplayProfileList).
        /// </summary>
        public List<ShownProfile> DisplayProfileList { get; private set; }

        /// <summary>
        /// Reads the shown profile lists from their preference (XML).
        /// </summary>
        public void GetProfileListFromServerFormat()
        {
            shownProfiles = new List<ShownProfilesWithConnInfo>();
            string xml = GetValue(ShownProfilesName);
            if (string.IsNullOrEmpty(xml))
            {
                return;
            }

            try
            {
                using (var reader = new StringReader(xml))
                {
                    shownProfiles = (List<ShownProfilesWithConnInfo>)ShownProfilesSerializer.Deserialize(reader) ?? new List<ShownProfilesWithConnInfo>();
                }
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
            }
        }

        /// <summary>
        /// Picks (or starts) the shown profile list of this connection and user.
        /// </summary>
        public List<ShownProfile> GetDisplayProfileList(string connection, string user)
        {
            var entry = shownProfiles.FirstOrDefault(p =>
                string.Equals(p.ConnectionString, connection, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(p.ConnectionUser, user, StringComparison.OrdinalIgnoreCase));
            if (entry == null)
            {
                entry = new ShownProfilesWithConnInfo(connection, user);
                shownProfiles.Add(entry);
            }
            DisplayProfileList = entry.DisplayLists;
            OnPropertyChanged("DisplayProfileList");
            return DisplayProfileList;
        }

        #endregion

        /// <summary>
        /// Saves the preferences (with the shown profile lists) to the server.
        /// </summary>
        public void SaveExecute(object parameter)
        {
            try
            {
                using (var writer = new StringWriter())
                {
                    ShownProfilesSerializer.Serialize(writer, shownProfiles);
                    SetValue(ShownProfilesName, writer.ToString(), "ShownProfilesList");
                }

                container.Resolve<IUserSettingsService>().Save(userPreferences, result =>
                {
                    if (result != null && !string.IsNullOrEmpty(result.errormsg))
                    {
                        Helper.LogError("Saving the user preferences failed: " + result.errormsg);
                    }
                });
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
            }
        }
    }
}
