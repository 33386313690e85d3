namespace SelraVik.Models
{
	using System.Collections.Generic;
	using MIMICShared.Model;

	/// <summary>
	/// This class serves as an intermediary between the view (BasketSettingsControl) and the view control (BasketSettingsControlVM).
	/// </summary>
	public class BasketSettingsModel : ModelBase
	{
		/// <summary>
		/// Gets or sets whether [latest value].
		/// </summary>
		/// <value>
		///   <c>true</c> if [latest value]; otherwise, <c>false</c>.
		/// </value>
		public bool LatestValue { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [latest value is enabled].
		/// </summary>
		/// <value>
		///   <c>true</c> if [latest value is enabled]; otherwise, <c>false</c>.
		/// </value>
		public bool LatestValueIsEnabled { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [plot horizontal].
		/// </summary>
		/// <value>
		///   <c>true</c> if [plot horizontal]; otherwise, <c>false</c>.
		/// </value>
		public bool PlotHorizontal { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [show corrections].
		/// </summary>
		/// <value>
		///   <c>true</c> if [show corrections]; otherwise, <c>false</c>.
		/// </value>
		public bool ShowCorrections { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [show corrections is enabled].
		/// </summary>
		/// <value>
		///   <c>true</c> if [show corrections is enabled]; otherwise, <c>false</c>.
		/// </value>
		public bool ShowCorrectionsIsEnabled { get; set; }
		
		/// <summary>
		/// Gets or sets a value indicating whether [clear worksheet].
		/// </summary>
		/// <value>
		///   <c>true</c> if [clear worksheet]; otherwise, <c>false</c>.
		/// </value>
		public bool ClearWorksheet { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [clear cells].
		/// </summary>
		/// <value>
		///   <c>true</c> if [clear cells]; otherwise, <c>false</c>.
		/// </value>
		public bool ClearCells { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="BasketSettingsModel" /> is autofit.
		/// </summary>
		/// <value>
		///   <c>true</c> if autofit; otherwise, <c>false</c>.
		/// </value>
		public bool Autofit { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [show stats].
		/// </summary>
		/// <value>
		///   <c>true</c> if [show stats]; otherwise, <c>false</c>.
		/// </value>
		public bool ShowStats { get; set; } = true;

		/// <summary>
		/// Gets or sets the decimal precision.
		/// </summary>
		/// <value>
		/// The decimal precision.
		/// </value>
		public int DecimalPrecision { get; set; }

		/// <summary>
		/// Gets or sets the clear cell range.
		/// </summary>
		/// <value>
		/// The clear cell range.
		/// </value>
		public string ClearCellRange { get; set; }

		/// <summary>
		/// Gets or sets a value indicating clear cell sheet range.
		/// </summary>
		/// <value>
		/// The clear cell sheet range.
		/// </value>
		public bool ClearCellSelectRange { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [sort ascending].
		/// </summary>
		/// <value>
		///   <c>true</c> if [sort ascending]; otherwise, <c>false</c>.
		/// </value>
		public bool SortAscending { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [display hour ending].
		/// </summary>
		/// <value>
		///   <c>true</c> if [display hour ending]; otherwise, <c>false</c>.
		/// </value>
		public bool DisplayHourEnding { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is display hour ending enabled.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is display hour ending enabled; otherwise, <c>false</c>.
		/// </value>
		public bool DisplayHourEndingEnabled { get; set; } = true;

		/// <summary>
		/// Gets or sets a value indicating whether [separate datetime].
		/// </summary>
		/// <value>
		///   <c>true</c> if [separate datetime]; otherwise, <c>false</c>.
		/// </value>
		public bool SeparateDatetime { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [separate datetime is enabled].
		/// </summary>
		/// <value>
		///   <c>true</c> if [separate datetime is enabled]; otherwise, <c>false</c>.
		/// </value>
		public bool SeparateDatetimeIsEnabled { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [hourly table].
		/// </summary>
		/// <value>
		///   <c>true</c> if [hourly table]; otherwise, <c>false</c>.
		/// </value>
		public bool HourlyTable { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is hourly table enabled.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is hourly table enabled; otherwise, <c>false</c>.
		/// </value>
		public bool HourlyTableEnabled { get; set; } = true;

		/// <summary>
		/// Gets or sets the handle missing data.
		/// </summary>
		/// <value>
		/// The handle missing data.
		/// </value>
		public List<string> HandleMissingData { get; set; }
		
		/// <summary>
		/// Gets or sets the selected handle missing data.
		/// </summary>
		/// <value>
		/// The selected handle missing data.
		/// </value>
		public string HandleMissingDataSelected { get; set; }
		
		/// <summary>
		/// Gets or sets the time unit text.
		/// </summary>
		/// <value>
		/// The time unit text.
		/// </value>
		public string TimeUnitText { get; set; }
		
		/// <summary>
		/// Gets or sets the time unit value.
		/// </summary>
		/// <value>
		/// The time unit value.
		/// </value>
		public List<string> TimeUnitValue { get; set; }

		/// <summary>
		/// Gets or sets the time unit maximum value.
		/// </summary>
		/// <value>
		/// The time unit maximum value.
		/// </value>
		public int TimeUnitMaxValue { get; set; }

		/// <summary>
		/// Gets or sets the selected time unit value.
		/// </summary>
		/// <value>
		/// The selected time unit value.
		/// </value>
		public string TimeUnitValueSelected { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [time unit text is enabled].
		/// </summary>
		/// <value>
		///   <c>true</c> if [time unit text is enabled]; otherwise, <c>false</c>.
		/// </value>
		public bool TimeUnitTextIsEnabled { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [time unit value is enabled].
		/// </summary>
		/// <value>
		///   <c>true</c> if [time unit value is enabled]; otherwise, <c>false</c>.
		/// </value>
		public bool TimeUnitValueIsEnabled { get; set; }

		/// <summary>
		/// Gets or sets the selected force trading days.
		/// </summary>
		/// <value>
		/// The selected force trading days.
		/// </value>
		public string ForceTradingSelectIndex { get; set; }

		/// <summary>
		/// Gets or sets the force trading days.
		/// </summary>
		/// <value>
		/// The force trading days.
		/// </value>
		public List<string> ForceTradingDaysValue { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [force trading check].
		/// </summary>
		/// <value>
		///   <c>true</c> if [force trading check]; otherwise, <c>false</c>.
		/// </value>
		public bool ForceTradingCheck { get; set; }
	}
}
