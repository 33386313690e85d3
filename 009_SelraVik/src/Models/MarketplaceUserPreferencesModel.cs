namespace SelraVik.Models
{
	using MIMICShared.Model;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Utilities;

	/// <summary>
	/// This class serves as an intermediary between the view control and Market Place User Preferences window view model
	/// </summary>
	public class MarketplaceUserPreferencesModel : ModelBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MarketplaceUserPreferencesModel"/> class.
		/// </summary>
		public MarketplaceUserPreferencesModel()
		{
			// The high-priority column list is taken from AddinConstants when the object is built.
			// Later changes to that constant do not affect instances already created.
			this.HighPriorityColumns = AddinConstants.HighPriorityColumns;
		}

		#region Filter

		/// <summary>
		/// Gets or sets a value indicating whether [from date time enabled].
		/// </summary>
		/// <value>
		///   <c>true</c> if [from date time enabled]; otherwise, <c>false</c>.
		/// </value>
		public bool FromDateEnabled { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [today selected].
		/// </summary>
		/// <value>
		///   <c>true</c> if [today selected]; otherwise, <c>false</c>.
		/// </value>
		public bool TodaySelected { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [to date time enabled].
		/// </summary>
		/// <value>
		///   <c>true</c> if [to date time enabled]; otherwise, <c>false</c>.
		/// </value>
		public bool ToDateEnabled { get; set; }

		/// <summary>
		/// gets or sets a value indicataing whether as of date time is selected
		/// </summary>
		public bool AsOfDateTimeSelected { get; set; }

		/// <summary>
		/// gets or sets a value indicataing whether as of date time is enabled
		/// </summary>
		public bool AsOfDateTimeEnabled { get; set; }

		/// <summary>
		/// Gets or sets from date time.
		/// </summary>
		/// <value>
		/// From date time.
		/// </value>
		public DateTime FromDateTime { get; set; }

		/// <summary>
		/// Gets or sets to date time.
		/// </summary>
		/// <value>
		/// To date time.
		/// </value>
		public DateTime ToDateTime { get; set; }

		/// <summary>
		/// gets or sets as of date time value
		/// </summary>
		public DateTime AsOfDateTime { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [relative selected].
		/// </summary>
		/// <value>
		///   <c>true</c> if [relative selected]; otherwise, <c>false</c>.
		/// </value>
		public bool RelativeSelected { get; set; }

		/// <summary>
		/// Gets or sets the index of the selected time period. <see cref="Utilities.TimeUtil.TimePeriodType"/>
		/// </summary>
		/// <value>
		/// The index of the selected time period.
		/// </value>
		public int SelectedTimePeriodIndex { get; set; }

		/// <summary>
		/// Gets or sets the selected number of time periods.
		/// </summary>
		/// <value>
		/// The selected number of time periods.
		/// </value>
		public int SelectedNumOfTimePeriods { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [time period enabled].
		/// </summary>
		/// <value>
		///   <c>true</c> if [time period enabled]; otherwise, <c>false</c>.
		/// </value>
		public bool TimePeriodsEnabled { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [all data selected].
		/// </summary>
		/// <value>
		///   <c>true</c> if [all data selected]; otherwise, <c>false</c>.
		/// </value>
		public bool AllDataSelected { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [relative enabled].
		/// </summary>
		/// <value>
		///   <c>true</c> if [relative enabled]; otherwise, <c>false</c>.
		/// </value>
		public bool RelativeEnabled { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [today enabled].
		/// </summary>
		/// <value>
		///   <c>true</c> if [today enabled]; otherwise, <c>false</c>.
		/// </value>
		public bool TodayEnabled { get; set; }

		/// <summary>
		/// Gets or sets the num of time periods maximum value.
		/// </summary>
		/// <value>
		/// The num of time periods maximum value.
		/// </value>
		public int NumOfTimePeriodsMaxValue { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [num of time periods enabled].
		/// </summary>
		/// <value>
		///   <c>true</c> if [num of time periods enabled]; otherwise, <c>false</c>.
		/// </value>
		public bool NumOfTimePeriodsEnabled { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [exclude futures checked].
		/// </summary>
		/// <value>
		///   <c>true</c> if [exclude futures checked]; otherwise, <c>false</c>.
		/// </value>
		public bool ExcludeFuturesChecked { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [quick search results grouping].
		/// </summary>
		/// <value>
		///   <c>true</c> if [quick search results grouping]; otherwise, <c>false</c>.
		/// </value>
		public bool QuickSearchResultsGrouping { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [futures only checked].
		/// </summary>
		/// <value>
		///   <c>true</c> if [futures only checked]; otherwise, <c>false</c>.
		/// </value>
		public bool FuturesOnlyChecked { get; set; }

		#endregion

		#region Basket Settings

		/// <summary>
		/// Gets or sets a value indicating whether [show correction checked].
		/// </summary>
		/// <value>
		///   <c>true</c> if [show correction checked]; otherwise, <c>false</c>.
		/// </value>
		public bool ShowCorrectionChecked { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [Plot Horizontal checked].
		/// </summary>
		/// <value>
		///   <c>true</c> if [Plot horizontal]; otherwise, <c>false</c>.
		/// </value>
		public bool PlotHorizontalChecked { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [clear worksheet].
		/// </summary>
		/// <value>
		///   <c>true</c> if [clear worksheet]; otherwise, <c>false</c>.
		/// </value>
		public bool ClearWorksheetChecked { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [sort ascending].
		/// </summary>
		/// <value>
		///   <c>true</c> if [sort ascending]; otherwise, <c>false</c>.
		/// </value>
		public bool SortAscendingChecked { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [display hour ending].
		/// </summary>
		/// <value>
		///   <c>true</c> if [display hour ending]; otherwise, <c>false</c>.
		/// </value>
		public bool DisplayHourEndingChecked { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [separate date and time].
		/// </summary>
		/// <value>
		///   <c>true</c> if [separate date and time]; otherwise, <c>false</c>.
		/// </value>
		public bool SeparateDatetimeIsEnabled { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [SeparateDate and time].
		/// </summary>
		/// <value>
		///   <c>true</c> if [Separate Date and Time]; otherwise, <c>false</c>.
		/// </value>
		public bool SeparateDateandTimeChecked { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [hour table checked].
		/// </summary>
		/// <value>
		///   <c>true</c> if [hour table checked]; otherwise, <c>false</c>.
		/// </value>
		public bool HourlyTableChecked { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [show stats checked].
		/// </summary>
		/// <value>
		///   <c>true</c> if [show stats checked]; otherwise, <c>false</c>.
		/// </value>
		public bool ShowStatsChecked { get; set; }

		#endregion

		#region Profile

		/// <summary>
		/// Gets or sets the timezone source.
		/// </summary>
		/// <value>
		/// The timezone source.
		/// </value>
		public List<Class.MyTimeZone> TimezoneSource { get; set; }

		/// <summary>
		/// Gets or sets the display member.
		/// </summary>
		/// <value>
		/// The display member.
		/// </value>
		public string DisplayMember { get; set; }

		/// <summary>
		/// Gets or sets the value member.
		/// </summary>
		/// <value>
		/// The value member.
		/// </value>
		public string ValueMember { get; set; }

		/// <summary>
		/// Gets or sets the index of the selected.
		/// </summary>
		/// <value>
		/// The index of the selected.
		/// </value>
		public int SelectedIndex { get; set; }

		#endregion

		#region TabControl

		/// <summary>
		/// Gets or sets a value indicating whether [search tab].
		/// </summary>
		/// <value>
		///   <c>true</c> if [search tab]; otherwise, <c>false</c>.
		/// </value>
		public bool Search { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [browse tab].
		/// </summary>
		/// <value>
		///   <c>true</c> if [browse tab]; otherwise, <c>false</c>.
		/// </value>
		public bool Browse { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [history tab].
		/// </summary>
		/// <value>
		///   <c>true</c> if [history tab]; otherwise, <c>false</c>.
		/// </value>
		public bool History { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [favorite tab].
		/// </summary>
		/// <value>
		///   <c>true</c> if [favorite tab]; otherwise, <c>false</c>.
		/// </value>
		public bool Favorite { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [profile tab].
		/// </summary>
		/// <value>
		///   <c>true</c> if [profile tab]; otherwise, <c>false</c>.
		/// </value>
		public bool Profile { get; set; }

		#endregion

		/// <summary>
		/// Gets or sets the index of the tab.
		/// </summary>
		/// <value>
		/// The index of the tab.
		/// </value>
		public int TabIndex { get; set; }

		/// <summary>
		/// Gets or sets the index of the Basket Settings Handle Missing selected.
		/// </summary>
		/// <value>
		/// The index of the handle missing selection.
		/// </value>
		public int HandleMissingSelectedIndex { get; set; }
		/// <summary>
		/// Gets or sets a value indicating whether the Global Exclude Futures Check box is enabled or not
		/// </summary>
		public bool GlobalExcludeFuturesEnabled { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the Global Futures Only Check box is enabled or not
		/// </summary>
		public bool GlobalFuturesOnlyEnabled { get; set; }

		/// <summary>
		/// Gets or sets high priority columns
		/// </summary>
		public string HighPriorityColumns { get; set; }

		/// <summary>
		/// Gets or sets the decimal precision
		/// </summary>
		public int DecimalPrecision { get; set; }
	}
}
