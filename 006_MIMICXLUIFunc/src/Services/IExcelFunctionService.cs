/*
 * Contract for parsing an Excel function that is supplied as a plain string.
 */
using NetOffice.ExcelApi;

namespace MIMICXLUIFunc.Services
{
    public interface IExcelFunctionService
    {
        void ParseExcelFunction(string function);
    }
}
