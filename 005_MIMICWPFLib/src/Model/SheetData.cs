/*
 * Empty class with only a parameterless constructor and no other members.
 */
using Excel = NetOffice.ExcelApi;
using NetOffice.ExcelApi;
using MIMICShared.Model;

namespace MIMICWPFLib.Model
{
    public class SheetData
    {
        public SheetData()
        {
        }
    }
}
