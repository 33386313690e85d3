/*
 * Numbers the kinds of formula data from 1 to 8, so the default value zero matches no named
 * member.
 */
namespace ExcelAddIn.FormulaData
{
    /// <summary>
    /// Type of the data.
    /// </summary>
    public enum DataTypeInfo
    {
        Security_Info = 1,
        Data_Point = 2,
        Time_Point = 3,
        Time_Period = 4,
        Holding_Info = 5,
        Member_Info = 6,
        Econ_Data = 7,
        Owner_Ship = 8
    }
}
