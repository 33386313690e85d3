/*
 * Holds the string settings of one calculation, such as benchmark, frequency and currency type, as
 * a DataIdMappingObj's Calculation; it has no logic.
 */
using Utilities;

namespace ExcelAddIn.DataObject
{
    class CalculationObj
    {
        public CalculationObj()
		{

        }
        public string Sdtype { get; set; }
        public string Sdfreq{ get; set; }
        public string Bmk { get; set; }
        public string Ann { get; set; }
        public string Rfid { get; set; }
        public string Curtype { get; set; }

        public string Calc { get; set; }
    }
}
