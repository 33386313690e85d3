namespace SelraVik.Models
{
	using System.Collections.Generic;
	using MIMICShared.Model;

	/// <summary>
	/// This class serves as an intermediary between the view control (DateOptionsControl) and the view control view model (DateOptionsControlVM)
	/// </summary>
	public class DateOptionsControlModel : ModelBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DateOptionsControlModel"/> class.
		/// </summary>
		public DateOptionsControlModel()
		{
			// The forward period count starts at 0, and its upper bound is 73000.
			SelectedNumOfTimePeriodsForward = 0;
			NumOfTimePeriodsMaxValueForward = 73000;
			// The forward period index is cast to Utilities.TimeUtil.TimePeriodType elsewhere, so
			// the value 3 depends on that enum's order.
			SelectedTimePeriodIndexForward = 3;
		}

		/// <summary>
		/// Gets or sets a value indicating whether [date options control enabled].
		/// </summary>
		/// <value>
		///   <c>true</c> if [date options control enabled]; otherwise, <c>false</c>.
		/// </value>
		public bool DateOptionsControlEnabled { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [from date time enabled].
		/// </summary>
		/// <value>
		///   <c>true</c> if [from date time enabled]; otherwise, <c>false</c>.
		/// </value>
		public bool FromDateEnabled { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether intraday from time is enabled.
		/// </summary>
		/// <value>
		///   <c>true</c> if intraday from time enabled; otherwise, <c>false</c>.
		/// </value>
		public bool IntradayFromTimeEnabled { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [to date time enabled].
		/// </summary>
		/// <value>
		///   <c>true</c> if [to date time enabled]; otherwise, <c>false</c>.
		/// </value>
		public bool ToDateEnabled { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether intraday to time is enabled.
		/// </summary>
		/// <value>
		///   <c>true</c> if intraday to time enabled; otherwise, <c>false</c>.
		/// </value>
		public bool IntradayToTimeEnabled { get; set; }

		/// <summary>
		/// Gets or sets from date time.
		/// </summary>
		/// <value>
		/// From date time.
		/// </value>
		public System.DateTime FromDateTime { get; set; }

		/// <summary>
		/// Gets or sets intraday from time.
		/// </summary>
		/// <value>
		/// Intraday from time.
		/// </value>
		public System.DateTime IntradayFromTime { get; set; }

		/// <summary>
		/// Gets or sets to date time.
		/// </summary>
		/// <value>
		/// To date time.
		/// </value>
		public System.DateTime ToDateTime { get; set; }

		/// <summary>
		/// Gets or sets intraday to time.
		/// </summary>
		/// <value>
		/// Intraday to time.
		/// </value>
		public System.DateTime IntradayToTime { get; set; }

		/// <summary>
		/// Gets or sets as of Date Time.
		/// </summary>
		/// <value>
		/// As of date time.
		/// </value>
		public System.DateTime AsOfDateTime { get; set; }
		/// <summary>
		/// Gets or sets as of time.
		/// </summary>
		/// <value>
		/// As of time.
		/// </value>
		public System.DateTime AsOfTime { get; set; }

		/// <summary>
		/// Gets or sets the time zone list.
		/// </summary>
		/// <value>
		/// The time zone list.
		/// </value>
		public List<string> TimeZoneList { get; set; }

		/// <summary>
		/// Gets or sets the selected time zone.
		/// </summary>
		/// <value>
		/// The selected time zone.
		/// </value>
		public string SelectedTimeZone { get; set; }

		/// <summary>
		/// Gets or sets the selected number of time periods.
		/// </summary>
		/// <value>
		/// The selected number of time periods.
		/// </value>
		public int SelectedNumOfTimePeriods { get; set; }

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
		/// Gets or sets the index of the selected time period. <see cref="Utilities.TimeUtil.TimePeriodType"/>
		/// </summary>
		/// <value>
		/// The index of the selected time period.
		/// </value>
		public int SelectedTimePeriodIndex { get; set; }

		/// <summary>
		/// Gets or sets the selected number of time periods forward.
		/// </summary>
		/// <value>
		/// The selected number of time periods.
		/// </value>
		public int SelectedNumOfTimePeriodsForward { get; set; }

		/// <summary>
		/// Gets or sets the number of time periods maximum value forward.
		/// </summary>
		/// <value>
		/// The num of time periods maximum value.
		/// </value>
		public int NumOfTimePeriodsMaxValueForward { get; set; }

		/// <summary>
		/// Gets or sets the index of the selected time period forward. <see cref="Utilities.TimeUtil.TimePeriodType"/>
		/// </summary>
		/// <value>
		/// The index of the selected time period.
		/// </value>
		public int SelectedTimePeriodIndexForward { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [time period enabled].
		/// </summary>
		/// <value>
		///   <c>true</c> if [time period enabled]; otherwise, <c>false</c>.
		/// </value>
		public bool TimePeriodsEnabled { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [relative enabled].
		/// </summary>
		/// <value>
		///   <c>true</c> if [relative enabled]; otherwise, <c>false</c>.
		/// </value>
		public bool RelativeEnabled { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [relative selected].
		/// </summary>
		/// <value>
		///   <c>true</c> if [relative selected]; otherwise, <c>false</c>.
		/// </value>
		public bool RelativeSelected { get; set; }


		/// <summary>
		/// Gets or sets a value indicating whether [today enabled].
		/// </summary>
		/// <value>
		///   <c>true</c> if [today enabled]; otherwise, <c>false</c>.
		/// </value>
		public bool TodayEnabled { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [today selected].
		/// </summary>
		/// <value>
		///   <c>true</c> if [today selected]; otherwise, <c>false</c>.
		/// </value>
		public bool TodaySelected { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [seasonal analysis enabled].
		/// </summary>
		/// <value>
		///   <c>true</c> if [seasonal analysis enabled]; otherwise, <c>false</c>.
		/// </value>
		public bool SeasonalAnalysisEnabled { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [seasonal analysis selected].
		/// </summary>
		/// <value>
		///   <c>true</c> if [seasonal analysis selected]; otherwise, <c>false</c>.
		/// </value>
		public bool SeasonalAnalysisSelected { get; set; }
		

		/// <summary>
		/// Gets or sets a value indicating whether [as of date time selected].
		/// </summary>
		/// <value>
		///   <c>true</c> if [as of date time selected]; otherwise, <c>false</c>.
		/// </value>
		public bool AsOfDateTimeSelected { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether as of is all day is checked
		/// </summary>
		public bool AllDayChecked { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether as of is all day is enabled
		/// </summary>
		public bool AllDayEnabled { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [as of date time enabled].
		/// </summary>
		/// <value>
		///   <c>true</c> if [as of date time enabled]; otherwise, <c>false</c>.
		/// </value>
		public bool AsOfDateTimeEnabled { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether as of time is checked
		/// </summary>
		public bool AsOfTimeChecked { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether as of time is enabled
		/// </summary>
		public bool AsOfTimeEnabled { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [all data selected].
		/// </summary>
		/// <value>
		///   <c>true</c> if [all data selected]; otherwise, <c>false</c>.
		/// </value>
		public bool AllDataSelected { get; set; }
	}
}
