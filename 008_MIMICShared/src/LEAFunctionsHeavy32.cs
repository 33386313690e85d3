/*
 * Exposes four Excel worksheet functions through Excel-DNA. Each declares a few fixed arguments
 * followed by twenty-five optional ones, and each returns one AddinConstants member without
 * reading any argument. The functions share no state and call nothing else in the document, so
 * they can be registered and called in any order, and no argument affects their result. The
 * ExcelFunction attributes supply the wizard description, the shared category that groups them,
 * and a topic in a compiled help file.
 */
using ExcelDna.Integration;
using Utilities;
using System.Runtime.InteropServices;

namespace MIMICShared
{
    #region LEAFunctionsHeavy

    /// <summary>
    /// Declares only static functions, which is how Excel-DNA finds them for registration. The
    /// class has no fields or instance members, so nothing here depends on creating an object of
    /// it.
    /// </summary>
    public class LEAFunctionsHeavy32
    {
        #region LIMSR

        /// <summary>
        /// Registers LIMSR with five named inputs and twenty-five optional ones, thirty in all,
        /// well inside the 255 arguments Excel allows a worksheet function. Only the first five
        /// carry argument descriptions, so the Function Wizard lists the Opt entries by name alone.
        /// </summary>
        [ExcelFunction(Description = "Series Function", Category = "Pelvefen Add-In", HelpTopic = "PelvefenAddIn_Help.chm!220")]
        public static object LIMSR(
        [ExcelArgument(Name = "Relations", Description = "a set of relations")] object rels,
        [ExcelArgument(Name = "Columns", Description = "a set of columns")] object cols,
        [ExcelArgument(Name = "Exec Unit", Description = "Execution Unit")] object execUnit,
        [ExcelArgument(Name = "Start Date", Description = "Start Date")] object startDate,
        [ExcelArgument(Name = "End Date", Description = "End Date")] object endDate,
        [ExcelArgument(Name = "Opt1")][Optional] object par1,
        [ExcelArgument(Name = "Opt2")][Optional] object par2,
        [ExcelArgument(Name = "Opt3")][Optional] object par3,
        [ExcelArgument(Name = "Opt4")][Optional] object par4,
        [ExcelArgument(Name = "Opt5")][Optional] object par5,
        [ExcelArgument(Name = "Opt6")][Optional] object Par6,
        [ExcelArgument(Name = "Opt7")][Optional] object Par7,
        [ExcelArgument(Name = "Opt8")][Optional] object Par8,
        [ExcelArgument(Name = "Opt9")][Optional] object Par9,
        [ExcelArgument(Name = "Opt10")][Optional] object Par10,
        [ExcelArgument(Name = "Opt11")][Optional] object Par11,
        [ExcelArgument(Name = "Opt12")][Optional] object Par12,
        [ExcelArgument(Name = "Opt13")][Optional] object Par13,
        [ExcelArgument(Name = "Opt14")][Optional] object Par14,
        [ExcelArgument(Name = "Opt15")][Optional] object Par15,
        [ExcelArgument(Name = "Opt16")][Optional] object Par16,
        [ExcelArgument(Name = "Opt17")][Optional] object Par17,
        [ExcelArgument(Name = "Opt18")][Optional] object Par18,
        [ExcelArgument(Name = "Opt19")][Optional] object Par19,
        [ExcelArgument(Name = "Opt20")][Optional] object Par20,
        [ExcelArgument(Name = "Opt21")][Optional] object Par21,
        [ExcelArgument(Name = "Opt22")][Optional] object Par22,
        [ExcelArgument(Name = "Opt23")][Optional] object Par23,
        [ExcelArgument(Name = "Opt24")][Optional] object Par24,
        [ExcelArgument(Name = "Opt25")][Optional] object Par25)
        {
            // None of the thirty parameters is read, and the result is AddinConstants.LIMSRDesc.
            // An omitted optional argument arrives from Excel-DNA as its missing marker rather
            // than null. Since nothing inspects it, supplying or leaving out any Opt argument
            // changes nothing. Because the return type is object, Excel-DNA passes the value to
            // Excel according to its runtime type.
            return AddinConstants.LIMSRDesc;
        }
        #endregion

        #region LIMCS

        /// <summary>
        /// LIMCS takes four fixed inputs, with no execution unit, plus the same twenty-five
        /// optional slots, for twenty-nine arguments in all. It returns string rather than object,
        /// so Excel receives text.
        /// </summary>
        [ExcelFunction(Description = "Curve Surface", Category = "Pelvefen Add-In", HelpTopic = "PelvefenAddIn_Help.chm!290")]
        public static string LIMCS(
            [ExcelArgument(Name = "Relations")] object rels,
            [ExcelArgument(Name = "Columns")] object cols,
            [ExcelArgument(Name = "Start Date")] object startDate,
            [ExcelArgument(Name = "End Date")] object endDate,
            [ExcelArgument(Name = "Opt1")][Optional] object par1,
            [ExcelArgument(Name = "Opt2")][Optional] object par2,
            [ExcelArgument(Name = "Opt3")][Optional] object par3,
            [ExcelArgument(Name = "Opt4")][Optional] object par4,
            [ExcelArgument(Name = "Opt5")][Optional] object par5,
            [ExcelArgument(Name = "Opt6")][Optional] object Par6,
            [ExcelArgument(Name = "Opt7")][Optional] object Par7,
            [ExcelArgument(Name = "Opt8")][Optional] object Par8,
            [ExcelArgument(Name = "Opt9")][Optional] object Par9,
            [ExcelArgument(Name = "Opt10")][Optional] object Par10,
            [ExcelArgument(Name = "Opt11")][Optional] object Par11,
            [ExcelArgument(Name = "Opt12")][Optional] object Par12,
            [ExcelArgument(Name = "Opt13")][Optional] object Par13,
            [ExcelArgument(Name = "Opt14")][Optional] object Par14,
            [ExcelArgument(Name = "Opt15")][Optional] object Par15,
            [ExcelArgument(Name = "Opt16")][Optional] object Par16,
            [ExcelArgument(Name = "Opt17")][Optional] object Par17,
            [ExcelArgument(Name = "Opt18")][Optional] object Par18,
            [ExcelArgument(Name = "Opt19")][Optional] object Par19,
            [ExcelArgument(Name = "Opt20")][Optional] object Par20,
            [ExcelArgument(Name = "Opt21")][Optional] object Par21,
            [ExcelArgument(Name = "Opt22")][Optional] object Par22,
            [ExcelArgument(Name = "Opt23")][Optional] object Par23,
            [ExcelArgument(Name = "Opt24")][Optional] object Par24,
            [ExcelArgument(Name = "Opt25")][Optional] object Par25)
        {
            // The relations, columns, dates and every Opt argument are ignored. The cell gets
            // AddinConstants.LIMCSDesc for any input it is called with, since no argument is
            // converted or checked.
            return AddinConstants.LIMCSDesc;
        }
        #endregion

        #region LIMFX
        /// <summary>
        /// LIMFX keeps LIMSR's execution unit and date range but replaces the relations and columns
        /// pair with one query argument, giving twenty-nine arguments. Like LIMCS, it returns
        /// string.
        /// </summary>
        [ExcelFunction(Description = "Formula Function", Category = "Pelvefen Add-In", HelpTopic = "PelvefenAddIn_Help.chm!350")]
        public static string LIMFX(
            [ExcelArgument(Name = "Queries")] object query,
            [ExcelArgument(Name = "Execution Unit")] object execUnit,
            [ExcelArgument(Name = "Start Date")] object startDate,
            [ExcelArgument(Name = "End Date")] object endDate,
            [ExcelArgument(Name = "Opt1")][Optional] object par1,
            [ExcelArgument(Name = "Opt2")][Optional] object par2,
            [ExcelArgument(Name = "Opt3")][Optional] object par3,
            [ExcelArgument(Name = "Opt4")][Optional] object par4,
            [ExcelArgument(Name = "Opt5")][Optional] object par5,
            [ExcelArgument(Name = "Opt6")][Optional] object Par6,
            [ExcelArgument(Name = "Opt7")][Optional] object Par7,
            [ExcelArgument(Name = "Opt8")][Optional] object Par8,
            [ExcelArgument(Name = "Opt9")][Optional] object Par9,
            [ExcelArgument(Name = "Opt10")][Optional] object Par10,
            [ExcelArgument(Name = "Opt11")][Optional] object Par11,
            [ExcelArgument(Name = "Opt12")][Optional] object Par12,
            [ExcelArgument(Name = "Opt13")][Optional] object Par13,
            [ExcelArgument(Name = "Opt14")][Optional] object Par14,
            [ExcelArgument(Name = "Opt15")][Optional] object Par15,
            [ExcelArgument(Name = "Opt16")][Optional] object Par16,
            [ExcelArgument(Name = "Opt17")][Optional] object Par17,
            [ExcelArgument(Name = "Opt18")][Optional] object Par18,
            [ExcelArgument(Name = "Opt19")][Optional] object Par19,
            [ExcelArgument(Name = "Opt20")][Optional] object Par20,
            [ExcelArgument(Name = "Opt21")][Optional] object Par21,
            [ExcelArgument(Name = "Opt22")][Optional] object Par22,
            [ExcelArgument(Name = "Opt23")][Optional] object Par23,
            [ExcelArgument(Name = "Opt24")][Optional] object Par24,
            [ExcelArgument(Name = "Opt25")][Optional] object Par25)
        {
            // The query, execution unit and date range are not used, and the result is
            // AddinConstants.LIMFXDesc.
            return AddinConstants.LIMFXDesc;
        }

        #endregion

        #region LIMQR
        /// <summary>
        /// LIMQR is the only function here whose first parameter is typed string, so that argument
        /// is received as text rather than as a raw object. The twenty-five Opt arguments bring its
        /// total to twenty-six.
        /// </summary>
        [ExcelFunction(Description = "Query Function", Category = "Pelvefen Add-In", HelpTopic = "PelvefenAddIn_Help.chm!410")]
        public static string LIMQR(
        [ExcelArgument(Name = "QueryString")] string query,
        [ExcelArgument(Name = "Opt1")][Optional] object par1,
        [ExcelArgument(Name = "Opt2")][Optional] object par2,
        [ExcelArgument(Name = "Opt3")][Optional] object par3,
        [ExcelArgument(Name = "Opt4")][Optional] object par4,
        [ExcelArgument(Name = "Opt5")][Optional] object par5,
        [ExcelArgument(Name = "Opt6")][Optional] object Par6,
        [ExcelArgument(Name = "Opt7")][Optional] object Par7,
        [ExcelArgument(Name = "Opt8")][Optional] object Par8,
        [ExcelArgument(Name = "Opt9")][Optional] object Par9,
        [ExcelArgument(Name = "Opt10")][Optional] object Par10,
        [ExcelArgument(Name = "Opt11")][Optional] object Par11,
        [ExcelArgument(Name = "Opt12")][Optional] object Par12,
        [ExcelArgument(Name = "Opt13")][Optional] object Par13,
        [ExcelArgument(Name = "Opt14")][Optional] object Par14,
        [ExcelArgument(Name = "Opt15")][Optional] object Par15,
        [ExcelArgument(Name = "Opt16")][Optional] object Par16,
        [ExcelArgument(Name = "Opt17")][Optional] object Par17,
        [ExcelArgument(Name = "Opt18")][Optional] object Par18,
        [ExcelArgument(Name = "Opt19")][Optional] object Par19,
        [ExcelArgument(Name = "Opt20")][Optional] object Par20,
        [ExcelArgument(Name = "Opt21")][Optional] object Par21,
        [ExcelArgument(Name = "Opt22")][Optional] object Par22,
        [ExcelArgument(Name = "Opt23")][Optional] object Par23,
        [ExcelArgument(Name = "Opt24")][Optional] object Par24,
        [ExcelArgument(Name = "Opt25")][Optional] object Par25)
        {
            // The query text is never parsed or checked, so an empty string gives the same
            // AddinConstants.LIMQRDesc result as any other.
            return AddinConstants.LIMQRDesc;
        }
        #endregion
    }
    #endregion
}
