/*
 * Builds the preview rows for a curve basket from three string arrays of symbols, feeds and column
 * specs that are matched by index. CheckIfContaisFormulas first scans every row to choose one
 * parsing mode for the whole set. BuildPreviewListsCurve then uses SplitColumnStr in that mode to
 * split each column spec into function letter, column, currency and unit. Rows with a blank column
 * spec are skipped, and a length mismatch between the arrays stops the scan at that row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Automation.Peers;
using SelraVik.Class;
using SelraVik.Models;
using Utilities;
using MIMICShared;

namespace SelraVik.Services
{
    public class ExcelDataServiceCurve : ExcelDataServiceBase
    {
        #region Utilities - Mutiple Symbols Support (ExcelAddIn - Common)

        /// <summary>
        /// Email and Password are passed into every RootPreviewItem that is created.
        /// </summary>
        public static List<RootPreviewItem> BuildPreviewListsCurve(
            string[] GrossFeeds, string[] GrossSymbols, string[] GrossColsMetaCols, string Email, string Password)
        {
            List<RootPreviewItem> res = new List<RootPreviewItem>();
            if (GrossSymbols == null)
                return new List<RootPreviewItem>();

            var grossSymArray = GrossSymbols.ToArray();
            var grossColArray = GrossColsMetaCols.ToArray();
            var grossFeedArray = GrossFeeds.ToArray();
            // Computed before the loop because a single formula-bearing row changes the column
            // layout for all rows.
            bool containsFormulas = CheckIfContaisFormulas(grossFeedArray, grossSymArray, grossColArray);            
            int index = 0;
            foreach (var symbol in grossSymArray)
            {
                #region Critical Error Handling
                // When columns or feeds run out before symbols, the error is logged and the rows
                // built so far are returned.
                if (grossColArray.Length <= index || grossFeedArray.Length <= index)
                {
                    Helper.LogError("Inconsistent GrossSymbols/GrossFeeds/GrossColsMetaCols length!");
                    break;
                }
                #endregion
                var column = grossColArray[index];
                var oriCol = column;
                var feed = grossFeedArray[index];
                if (string.IsNullOrWhiteSpace(column))
                    index++;
                else
                {
                    var funcColTuple = SplitColumnStr(column, containsFormulas);
                    var fn = funcColTuple.Item1;
                    column = funcColTuple.Item2;
                    var currency = funcColTuple.Item3;
                    var unit = funcColTuple.Item4;

                    var previewItem = new RootPreviewItem(symbol, "", feed, column, Email, Password);
                    // A "(Hidden)" tag marks a formula reference that stays out of view; it is
                    // removed from the function letter and turned into the two flags below.
                    previewItem.BasketRowFunctionLetter = fn.Replace("(Hidden)", "");
                    previewItem.PreCurrencyText = currency;
                    previewItem.PreUnitText = unit;
                    if (oriCol.Contains("(Hidden)"))
                    {
                        previewItem.BasketRowIsFormulaReference = true;
                        previewItem.BasketRowIsFormulaReferenceVisible = false;
                    }
                    res.Add(previewItem);
                    index++;
                }
            }
            return res;
        }

        /// <summary>
        /// True when any row with a non-blank column has both feed and symbol blank, or has '[' in
        /// its column; rows with a blank column count for neither test.
        /// </summary>
        public static bool CheckIfContaisFormulas(string[] grossFeedArray, string[] grossSymArray, string[] grossColArray)
        {
            bool containsFormulas = false;
            int index = 0;
            foreach (var symbol in grossSymArray)
            {
                #region Critical Error Handling
                if (grossColArray.Length <= index || grossFeedArray.Length <= index)
                {
                    Helper.LogError("Inconsistent GrossSymbols/GrossFeeds/GrossColsMetaCols length!");
                    break;
                }
                #endregion
                var column = grossColArray[index];
                var feed = grossFeedArray[index];
                if (string.IsNullOrWhiteSpace(column))
                    index++;
                else
                {
                    if (string.IsNullOrWhiteSpace(feed) && string.IsNullOrWhiteSpace(symbol))
                    {
                        containsFormulas = true;
                    }
                    else if (column.Contains('['))
                    {
                        containsFormulas = true;
                    }
                    index++;
                }
            }
            return containsFormulas;
        }

        /// <summary>
        /// Formula mode reads "fn|col|..." or "fn=col", and plain mode reads "col|...". With
        /// formulas, "A|Close|x|USD|kg" gives fn A, column Close, currency USD and unit kg.
        /// </summary>
        private static Tuple<string, string, string, string> SplitColumnStr(string column, bool containsFormulas)
        {
            var fn = "";
            var col = "";
            var currency = "";
            var unit = "";
            if(string.IsNullOrWhiteSpace(column))
                return new Tuple<string, string, string, string>(fn, col, currency, unit);
            if (containsFormulas)
            {
                if (column.Contains('|'))
                {
                    var strs = column.Split('|');
                    fn = strs[0];
                    col = strs[1];
                }
                else if (column.Contains('='))
                {
                    // Only the text between the first and second '=' becomes the column.
                    var strs = column.Split('=');
                    fn = strs[0];
                    col = strs[1];
                }
                else
                {
                    col = column;
                }
            }
            else
            {
                if (column.Contains('|'))
                    col = column.Split('|')[0];
                else
                    col = column;
            }
            // Currency and unit come from the pipe layout and the time-average unit is dropped. An
            // "fn=col" spec has no pipe, so its currency and unit stay empty.
            var res = GetConversinalParasFromString(column, containsFormulas);
            return new Tuple<string, string, string, string> (fn, col, res.Item2, res.Item3);
        }
        #endregion
    }
}
