/*
 * Mapping record for one data point: display name, decimals, value type, currency, frequency,
 * calculation settings, data source and several type strings read by other code.
 */
using Utilities;

namespace ExcelAddIn.DataObject
{
    class DataIdMappingObj
    {
		/// <summary>
		/// Defaults are two decimals, Spv of -1, not annualized, text value type, no currency type
		/// and current frequency; every other member starts null, zero or false, including
		/// Calculation.
		/// </summary>
		public DataIdMappingObj()
		{
			Decimal = "2";
			Spv = -1;
			Annliz = false;
			Type = TypeUtil.ValueType.TEXT;
			CurrencyType = CurrencyType.NONE;
			Freq = IXTEVIKFreq.CURRENT;
		}
		public string Currency { get; set; }
        public string Fullname { get; set; }
        public string Decimal { get; set; }
        public string SVal { get; set; }
        public string EndDateId { get; set; }
        public string SourceId { get; set; }
        public string TrailingPeriod { get; set; }
        public string Type { get; set; }
        public string AdditionalId { get; set; }
        public int CalcId { get; set; }
        public int Spv { get; set; }// split;
        public bool Annliz { get; set; }
        public DPDisplayType Displaytype { get; set; }
        public CurrencyType CurrencyType { get; set; }
        public IXTEVIKFreq Freq { get; set; }
        public CalculationObj Calculation { get; set; }
        public string DefaultIdx { get; set; }
		/// <summary>
		/// Data Source information added to the data point mapping file.
		/// </summary>
		public string DataSource { get; set; }
        // switch the api to v2
        public bool IsApiV2Rolling { get; set; }
        public string ProductAreaType { get; set; }
        public string RiskLevelType { get; set; }
        public string CalculationType { get; set; }
        public string RiskScoreType { get; set; }
        public string CarbonInvolvementType { get; set; }
    }
}
