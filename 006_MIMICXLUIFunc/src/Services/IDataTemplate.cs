/*
 * Contract for loading data, given a NetOffice Excel Range as the formula cell.
 */
using NetOffice.ExcelApi;

namespace MIMICXLUIFunc.Services
{
    public interface IDataTemplate
    {
        void LoadData(Range formulaCell);
    }
}
