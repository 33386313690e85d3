/*
 * Writes lists of series names into the active Excel worksheet next to the selected cell, then
 * puts a worksheet formula into that cell whose arguments are the addresses of those lists
 * followed by option arguments. Three ExportToTable overloads cover basket rel/column pairs
 * (AddinConstants.LIMSR), curve-surface items (AddinConstants.LIMCS) and free queries
 * (AddinConstants.LIMFX). The basket and query overloads share
 * BuildFormulaStringFromBasketSettings for their option tail, while the curve-surface overload
 * builds its own tail once and reuses it for every item. Each overload writes its formula through
 * SetFormulaToCell_AjustButtonsEnabled. The curve-surface overload also records per-item offsets
 * in the static Helper.RangesOffSet4CsInOnePass list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Utilities;
using NetOffice.ExcelApi;
using MIMICWPFLib.Model;
using MIMICWPFLib.Services;
using MIMICWPFLib.ViewModel;
using MIMICShared;
using MIMICShared.Model;
using MIMICShared.ViewModel;

namespace MIMICWPFLib.Excel
{
    public class ExcelDataService : IExportService
    {
        /// <summary>
        /// Every export reads the active sheet and the selection from this application; it is set
        /// once in the constructor.
        /// </summary>
        private readonly NetOffice.ExcelApi.Application _application;

        /// <summary>
        /// Create a new instance of the Excel data service. 
        /// Expects an excel application reference on construction
        /// </summary>
        public ExcelDataService(NetOffice.ExcelApi.Application app)
        {
            _application = app;
        }

        #region IExportService implementation

        /// <summary>
        /// relList and colList are parallel, so index i of each describes one series. Both are
        /// written as strips beside the selection, and the selected cell gets a formula of the form
        /// =LIMSR(relStrip,colStrip, options).
        /// </summary>
        public void ExportToTable(BasketSettings basketSettings, List<string> relList, List<string> colList, UserSettingsViewModel userSettings)
        {
            var sheetOption = basketSettings.SheetOptions;
            var reportOptions = basketSettings.ReportOptions;
            var activeSheet = _application.GetActiveSheet();
            var selectedRange = _application.GetSelection();

            int top, left, selectedCellCol;
            int top2, left2, resizeHeight, resizeWidth;
            var showSeparateDateTime = false;

            List<string> tempRelList = new List<string>();
            List<string> tempColList = new List<string>();

            // A column whose name contains "bar" in any case expands into four entries that share
            // the same rel. For example, colList ["SettleBar"] with relList ["X"] becomes
            // ["SettleOpen","SettleHigh","SettleLow","SettleClose"] with ["X","X","X","X"].
            for (int i = 0; i < colList.Count; i++)
            {
                if (colList[i].ToLowerInvariant().Contains("bar"))
                {
                    string[] strvec1 = { "Open", "High", "Low", "Close" };
                    for (int j = 0; j < strvec1.Length; j++)
                    {
                        tempColList.Add(colList[i].Replace("Bar", strvec1[j]));
                        tempRelList.Add(relList[i]);
                    }
                }
                else
                {
                    tempColList.Add(colList[i]);
                    tempRelList.Add(relList[i]);
                }
            }
            // From here on the expanded lists are used, including for the strip sizes; the
            // caller's lists are not modified because new lists were built.
            colList = tempColList;
            relList = tempRelList;
            // The layout reserves an extra row or column for date/time only for an intraday exec
            // unit, and only when SeparateDateTime is on and HideDateTime is off.
            if (Helper.IsIntraDayExecUnit(sheetOption.SelectedExecUnit))
            {
                showSeparateDateTime = reportOptions.SeparateDateTime;

                if (reportOptions.SeparateDateTime)
                {
                    showSeparateDateTime = !reportOptions.HideDateTime;
                }
            }
            var rowIndex = 0;
            var colIndex = 0;
            selectedCellCol = selectedRange.GetColumn();
            int selectedCellRow = selectedRange.GetRow();
            // In the horizontal layout, rels run down the selected column starting one row below
            // the selection, and columns run down the next column to the right. For example, with
            // the selection at row 5, column 3 and four entries, rels fill rows 6 to 9 of column 3
            // and columns fill rows 6 to 9 of column 4, before any offset. A separate date/time
            // row pushes both strips down one row more, unless the output is an hourly table.
            if (reportOptions.ShowHorizontalPlot)
            {
                top = selectedCellRow + 1;
                if (showSeparateDateTime && !reportOptions.HourlyTable)
                    top++;
                top2 = top;
                left = selectedCellCol;
                left2 = left + 1;
                resizeHeight = relList.Count;
                resizeWidth = 1;
                // This call fills rowIndex and colIndex through ref; both start at zero, so if the
                // helper leaves them unchanged, neither strip moves.
                Helper.GetOffSetRowCol4Horizontal(AddinConstants.Functions.LIMSR,
                                                              ref colIndex, ref rowIndex, reportOptions,
                                                              selectedCellCol, selectedCellRow,
                                                              basketSettings.DateOptions.SeasonalAnalysis);
            }
            else
            {
                // In the vertical layout, rels run along the selected row starting one column
                // right of the selection, or two columns right when a separate date/time column is
                // shown, and columns run along the row below.
                top = selectedRange.GetRow();
                top2 = top + 1;
                left = selectedRange.GetColumn() + 1;
                if (showSeparateDateTime && !reportOptions.HourlyTable)
                    left++;
                left2 = left;
                resizeHeight = 1;
                resizeWidth = relList.Count;
                Helper.GetOffSetRowCol4Vertical(AddinConstants.Functions.LIMSR, ref colIndex,
                                                            ref rowIndex, reportOptions,
                                                            selectedCellCol, selectedCellRow,
                                                           basketSettings.DateOptions.SeasonalAnalysis);
            }
            // rng and rng2 are the top-left cells of the two strips; resizing them to the length
            // of the expanded list gives ranges that exactly fit the values.
            NetOffice.ExcelApi.Range rng = activeSheet.GetCell(top + rowIndex, left + colIndex);
            NetOffice.ExcelApi.Range rng2 = activeSheet.GetCell(top2 + rowIndex, left2 + colIndex);
            NetOffice.ExcelApi.Range infonamerange = rng.ResizeRange(resizeHeight, resizeWidth);
            NetOffice.ExcelApi.Range colrange = rng2.ResizeRange(resizeHeight, resizeWidth);

            if (reportOptions.ShowHorizontalPlot)
            {
                // The horizontal strips are one column wide, so their values go in as an N×1
                // two-dimensional array; Excel lays a plain one-dimensional array out across a
                // row.
                var rellist2 = new string[relList.Count, 1];
                for (int i = 0; i < relList.Count; i++)
                    rellist2[i, 0] = relList[i];
                var collist2 = new string[colList.Count, 1];
                for (int i = 0; i < colList.Count; i++)
                    collist2[i, 0] = colList[i];
                infonamerange.SetValue2(rellist2);
                colrange.SetValue2(collist2);
            }
            else
            {
                // The vertical strips are a single row, so a one-dimensional array fills them
                // directly.
                infonamerange.SetValue2(relList.ToArray());
                colrange.SetValue2(colList.ToArray());
            }
            var relSb = new StringBuilder();
            // The formula begins as =LIMSR( followed by the rel strip address, a comma and the
            // column strip address; the options and the closing parenthesis are added next.
            relSb.Append("=").Append(AddinConstants.LIMSR).Append("(");

            string rellistaddress = infonamerange.GetAddress();
            relSb.Append(rellistaddress);
            relSb.Append(paramSeparator);


            string collistaddress = colrange.GetAddress();
            relSb.Append(collistaddress);

            // This appends every option argument and the closing ")" to the formula text.
            BuildFormulaStringFromBasketSettings(relSb, basketSettings);

            // The formula goes into the first cell of the selection, which is the cell the strips
            // were placed around.
            SetFormulaToCell_AjustButtonsEnabled(selectedRange, relSb);

            selectedRange.Dispose();
            activeSheet.Dispose();

        }

        /// <summary>
        /// Each basket item gets its own name cell, column cell and LIMCS formula, and the items'
        /// blocks are spaced moveLeftCols apart. When the start and end dates are equal and there
        /// are several items, one formula over strips of all names and columns is written instead.
        /// </summary>
        public void ExportToTable(CurveSurfaceSettings curveSurfaceSettings, ObservableCollection<RelInfoComplete> basketItems, UserSettingsViewModel userSettings)
        {
            // We need to expand basket items with all columns given by the user
            ObservableCollection<RelInfoComplete> newBasketItemList = new ObservableCollection<RelInfoComplete>();

            for (var i = 0; i < basketItems.Count; i++)
            {
                // The match on "Bar" here is case-sensitive. The item's column name is set to
                // Open, High, Low and Close in turn, and a RelInfoComplete is built at each step;
                // afterwards the original name is put back on the caller's item.
                if (basketItems[i].RelParams.ColumnName.Contains("Bar"))
                {
                    var originalColumnName = basketItems[i].RelParams.ColumnName;
                    String[] strvec1 = { "Open", "High", "Low", "Close" };
                    for (int j = 0; j < strvec1.Length; j++)
                    {
                        // Temporary column selection for bar items
                        basketItems[i].RelParams.ColumnName = strvec1[j];
                        newBasketItemList.Add(new RelInfoComplete(basketItems[i]));
                    }
                    basketItems[i].RelParams.ColumnName = originalColumnName;
                }
                else
                {
                    newBasketItemList.Add(new RelInfoComplete(basketItems[i]));
                }
            }
            basketItems = newBasketItemList;
            var sheetOptions = curveSurfaceSettings.SheetOptions;
            var dateOptions = curveSurfaceSettings.DateOptions;
            // For example, if GetNumOfTransDays4Output returns 3, consecutive items sit 4 columns
            // or rows apart: item 1 at offset 4, item 2 at offset 8.
            var moveLeftCols = dateOptions.GetNumOfTransDays4Output() + 1;// used in offsetting multiple columns on insert
            var selectedRange = _application.GetSelection();
            // With no selection nothing is written, and the active sheet is never fetched.
            if (selectedRange == null)
                return;
            var selectedRow = selectedRange.GetRow();
            var selectedCol = selectedRange.GetColumn();

            // relSb collects the argument tail (dates and options, then ")") once; every item's
            // formula appends this same tail after its own two addresses.
            var relSb = new StringBuilder();
            // All-data passes two empty quoted arguments and explicit dates pass the quoted start
            // and end strings, for example ,"start","end". Otherwise the two reference cells are
            // inserted unquoted, so Excel reads them as cell references.
            if (dateOptions.AllDataSelected)
            {
                relSb.Append(paramSeparatorDoubleQuote);
                relSb.AppendFormat("{0}", string.Empty);
                relSb.Append(paramDoubleQuote);

                relSb.Append(paramSeparatorDoubleQuote);
                relSb.AppendFormat("{0}", string.Empty);
                relSb.Append(paramDoubleQuote);
            }
            else if (dateOptions.UseExplicitDates)
            {
                relSb.Append(paramSeparatorDoubleQuote);
                relSb.AppendFormat("{0}", dateOptions.StartDateStr);
                relSb.Append(paramDoubleQuote);

                relSb.Append(paramSeparatorDoubleQuote);
                relSb.AppendFormat("{0}", dateOptions.EndDateStr);
                relSb.Append(paramDoubleQuote);
            }
            else
            {
                relSb.Append(paramSeparator);
                relSb.AppendFormat("{0},{1}", dateOptions.StartDateRefCell, dateOptions.EndDateRefCell);
            }
            if (dateOptions.RelativeChecked)
            {
                relSb.Append(paramSeparatorDoubleQuote);
                // The bool formats as True, so this writes ,"relative=True".
                relSb.AppendFormat("{0}={1}", "relative", true);
                relSb.Append(paramDoubleQuote);

                relSb.Append(paramSeparatorDoubleQuote);
                relSb.AppendFormat("{0}={1} {2}", "period", dateOptions.RelativeTimeValue, dateOptions.SelectedItem);
                relSb.Append(paramDoubleQuote);
            }
            // From here on each option is only appended when its setting applies. Every option
            // takes the form ,"key=value" built from the separator and quote fields below, for
            // example ,"plot=horizontal".
            if (!sheetOptions.ShowContractMonthVertical)
            {
                relSb.Append(paramSeparatorDoubleQuote);
                relSb.AppendFormat("{0}={1}", "plot", "horizontal");
                relSb.Append(paramDoubleQuote);
            }
            if (!sheetOptions.SortTransactionDescend)
            {
                relSb.Append(paramSeparatorDoubleQuote);
                relSb.AppendFormat("{0}={1}", "sort", "ascend");
                relSb.Append(paramDoubleQuote);
            }
            // A specific clear cell takes precedence over clearing the whole sheet, so at most one
            // ref_opt argument is written.
            if (sheetOptions.ClearWorksheetCellSpecified)
            {
                relSb.Append(paramSeparatorDoubleQuote);
                relSb.AppendFormat("{0}={1}", "ref_opt", sheetOptions.ClearWorksheetCellStr);
                relSb.Append(paramDoubleQuote);
            }
            else if (sheetOptions.ClearWorksheet)
            {
                relSb.Append(paramSeparatorDoubleQuote);
                relSb.AppendFormat("{0}={1}", "ref_opt", "clear");
                relSb.Append(paramDoubleQuote);
            }
            if (sheetOptions.CompactPlot)
            {
                relSb.Append(paramSeparatorDoubleQuote);
                relSb.AppendFormat("{0}={1}", "compactplot", "true");
                relSb.Append(paramDoubleQuote);
            }
            if (!sheetOptions.ApplyFormat)
            {
                relSb.Append(paramSeparatorDoubleQuote);
                relSb.AppendFormat("{0}={1}", "print_opt", "noformat");
                relSb.Append(paramDoubleQuote);
            }
            // A contract limit is only passed when it is switched on and is at least 1.
            if (dateOptions.LimitContracts && dateOptions.NoOfContractsValue >= 1)
            {
                relSb.Append(paramSeparatorDoubleQuote);
                relSb.AppendFormat("{0}={1}", "contracts", dateOptions.NoOfContractsValue);
                relSb.Append(paramDoubleQuote);
            }
            // Precision is only passed when it differs from AddinConstants.DEFAULT_PRECISION.
            if (sheetOptions.SelectedPrecision != AddinConstants.DEFAULT_PRECISION)
            {
                relSb.Append(paramSeparatorDoubleQuote);
                relSb.AppendFormat("{0}={1}", "precision", sheetOptions.SelectedPrecision);
                relSb.Append(paramDoubleQuote);
            }
            if (sheetOptions.OffsetSpecified)
            {
                relSb.Append(paramSeparatorDoubleQuote);
                // The offset string goes inside the quotes as it is, with no key added here.
                relSb.Append(sheetOptions.OutputOffSetString);
                relSb.Append(paramDoubleQuote);
            }
            if (sheetOptions.CSSortContractsDescending)
            {
                relSb.Append(paramSeparatorDoubleQuote);
                relSb.AppendFormat("{0}={1}", "sort_contracts", "descend");
                relSb.Append(paramDoubleQuote);
            }
            if (dateOptions.CSFillWeekend)
            {
                relSb.Append(paramSeparatorDoubleQuote);
                relSb.AppendFormat("{0}={1}", "use_opt", dateOptions.SelectedFillWeekendValue);
                relSb.Append(paramDoubleQuote);
            }


            relSb.Append(")");

            var activeSheet = _application.GetActiveSheet();

            var rowOffSet = 0;
            var colOffSet = 0;
            // This mode needs more than one item. When it applies, the loop writes all names and
            // columns into two strips with a single formula and stops after its first pass.
            var outputWithSameStartEndDate = dateOptions.StartDateEndDateAreSame && basketItems.Count > 1;

            for (var i = 0; i < basketItems.Count; i++)
            {
                int top;
                int top2;
                int left;
                int left2;
                // In the vertical layout, item i's name sits at (selectedRow,
                // selectedCol+1+i*moveLeftCols), with its column name directly below. For example,
                // with the selection at (2,1) and moveLeftCols 4, item 1's name is at (2,6) and
                // its column is at (3,6). In the other layout the roles of rows and columns swap.
                if (sheetOptions.ShowContractMonthVertical)
                {
                    top = selectedRow;
                    top2 = top + 1;
                    left = selectedCol + 1 + i * moveLeftCols;
                    left2 = left;
                }
                else
                {
                    top = selectedRow + 1 + i * moveLeftCols;
                    top2 = top;
                    left = selectedCol;
                    left2 = left + 1;
                }
                var rng = activeSheet.GetCell(top, left);
                var rng2 = activeSheet.GetCell(top2, left2);
                if (outputWithSameStartEndDate)
                {
                    if (sheetOptions.ShowContractMonthVertical)
                    {
                        // These strips cover every item in a single row, so plain arrays of names
                        // and columns fill them in basket order.
                        rng = rng.ResizeRange(1, basketItems.Count);
                        rng2 = rng2.ResizeRange(1, basketItems.Count);
                        rng.SetValue2(GetSymbolNames(basketItems).ToArray());
                        rng2.SetValue2(GetColNames(basketItems).ToArray());
                    }
                    else
                    {
                        // These strips are every item tall and one column wide; names and columns
                        // pass through Helper.RotateStringArray before being written.
                        rng = rng.ResizeRange(basketItems.Count, 1);
                        rng2 = rng2.ResizeRange(basketItems.Count, 1);
                        rng.SetValue2(Helper.RotateStringArray(GetSymbolNames(basketItems)));
                        rng2.SetValue2(Helper.RotateStringArray(GetColNames(basketItems)));
                    }
                }
                else
                {
                    // Without the shared-date mode, each item writes only its own name and column
                    // into single cells.
                    rng = rng.ResizeRange(1, 1);
                    rng2 = rng2.ResizeRange(1, 1);
                    rng.SetValue2(basketItems[i].Name);
                    rng2.SetValue2(basketItems[i].RelParams.ColumnName);
                }

                StringBuilder relSb2 = new StringBuilder();
                // For example, the formula for item i reads =LIMCS(nameCell,columnCell followed by
                // the shared tail from relSb.
                relSb2.Append("=").Append(AddinConstants.LIMCS).Append("(");
                var relStr = rng.GetAddress();
                var relStr2 = rng2.GetAddress();
                relSb2.Append(relStr);
                relSb2.Append(paramSeparator);
                relSb2.Append(relStr2);
                relSb2.Append(relSb);

                // Item 0's formula goes into the selected cell. Later items go i*moveLeftCols away
                // from it, which is one cell before their name cell. For example, with the
                // selection at (2,1) and moveLeftCols 4, item 1's formula is at (2,5) and its name
                // is at (2,6).
                if (i == 0)
                {
                    SetFormulaToCell_AjustButtonsEnabled(selectedRange, relSb2);
                }
                else
                {
                    NetOffice.ExcelApi.Range rng3;
                    if (sheetOptions.ShowContractMonthVertical)
                    {
                        rng3 = activeSheet.GetCell(selectedRow, selectedCol + i * moveLeftCols);
                        rowOffSet = 0; // always 0 when show CM vertical
                        colOffSet = i * moveLeftCols;
                    }
                    else
                    {
                        rng3 = activeSheet.GetCell(selectedRow + i * moveLeftCols, selectedCol);
                        rowOffSet = i * moveLeftCols;
                        colOffSet = 0; // always 0 when NOT show CM vertical
                    }

                    SetFormulaToCell_AjustButtonsEnabled(rng3, relSb2);
                }

                // Each formula's offset from the selected cell is added to the shared static list,
                // which is created on first use. Item 0 records (0,0) because both offsets start
                // at zero. For example, three items shown vertically with moveLeftCols 4 record
                // (0,0), (0,4) and (0,8).
                if (basketItems.Count > 1 && !outputWithSameStartEndDate)
                {
                    var offsetObj = new OffSet4CSFormula();
                    offsetObj.Row = rowOffSet;
                    offsetObj.Col = colOffSet;
                    if (Helper.RangesOffSet4CsInOnePass == null)
                        Helper.RangesOffSet4CsInOnePass = new List<OffSet4CSFormula>();

                    Helper.RangesOffSet4CsInOnePass.Add(offsetObj);
                }
                rng.Dispose();
                rng2.Dispose();

                // In shared-date mode one formula already covers every item, so the loop stops
                // here.
                if (outputWithSameStartEndDate)
                    break;
            }

            selectedRange.Dispose();
            activeSheet.Dispose();
        }

        /// <summary>
        /// Projects the items' names lazily in basket order; nothing is evaluated until the
        /// sequence is enumerated.
        /// </summary>
        private IEnumerable<string> GetSymbolNames(ObservableCollection<RelInfoComplete> basketItems)
        {
            return basketItems.Select(rel => rel.Name);
        }

        /// <summary>
        /// Projects the items' column names lazily, in the same order as GetSymbolNames, so the two
        /// strips line up.
        /// </summary>
        private IEnumerable<string> GetColNames(ObservableCollection<RelInfoComplete> basketItems)
        {
            return basketItems.Select(rel => rel.RelParams.ColumnName);
        }


        /// <summary>
        /// Appends the option arguments for a basket export and the closing ")" to a formula that
        /// already holds its range arguments, so callers must not close the formula themselves.
        /// </summary>
        private void BuildFormulaStringFromBasketSettings(StringBuilder relSb, BasketSettings basketSettings)
        {
            var sheetOptions = basketSettings.SheetOptions;
            var dateOptions = basketSettings.DateOptions;
            var reportOptions = basketSettings.ReportOptions;

            var execUnitString = sheetOptions.SelectedExecUnit;
            relSb.Append(paramSeparatorDoubleQuote);
            // The exec unit string loses its last character after the count. For example, count 15
            // with "Minutes" gives ,"15 Minute". An empty unit string would make Substring throw.
            relSb.AppendFormat("{0} {1}", sheetOptions.SelectedExecUnitCount, execUnitString.Substring(0, execUnitString.Length - 1));
            relSb.Append(paramDoubleQuote);

            // With explicit dates, "All Data" outside seasonal analysis passes two empty quoted
            // arguments; otherwise the start and end strings are quoted. Without explicit dates,
            // the two reference cells are inserted unquoted.
            if (dateOptions.UseExplicitDates)
            {
                if (dateOptions.SelectedItem.Equals("All Data") && !dateOptions.SeasonalAnalysis)
                {
                    relSb.Append(paramSeparatorDoubleQuote);
                    relSb.AppendFormat("{0}", string.Empty);
                    relSb.Append(paramDoubleQuote);

                    relSb.Append(paramSeparatorDoubleQuote);
                    relSb.AppendFormat("{0}", string.Empty);
                    relSb.Append(paramDoubleQuote);
                }
                else
                {
                    relSb.Append(paramSeparatorDoubleQuote);
                    relSb.AppendFormat("{0}", dateOptions.StartDateStr);
                    relSb.Append(paramDoubleQuote);

                    relSb.Append(paramSeparatorDoubleQuote);
                    relSb.AppendFormat("{0}", dateOptions.EndDateStr);
                    relSb.Append(paramDoubleQuote);
                }
            }
            else
            {
                relSb.Append(paramSeparator);
                relSb.AppendFormat("{0},{1}", dateOptions.StartDateRefCell, dateOptions.EndDateRefCell);
            }

            // The start and end times are only passed when the window is not all day, and both use
            // the add-in's own time format and format provider.
            if (!dateOptions.AllDaySpecified)
            {
                relSb.Append(paramSeparatorDoubleQuote);
                relSb.Append(("starttime=" + dateOptions.StartTime.ToString(AddinConstants.MIM_TIME_FORMAT,
                                                                            AddinConstants.MIMIC_FORMATPROVIDER)));
                relSb.Append(paramDoubleQuote);

                relSb.Append(paramSeparatorDoubleQuote);
                relSb.Append(("endtime=" + dateOptions.EndTime.ToString(AddinConstants.MIM_TIME_FORMAT,
                                                                        AddinConstants.MIMIC_FORMATPROVIDER)));
                relSb.Append(paramDoubleQuote);
            }
            // The 24-hour average is only mentioned when it is off, and then always as false.
            if (!dateOptions.TwentyFourHourAverage)
            {
                relSb.Append(paramSeparatorDoubleQuote);
                relSb.Append(("use24houravg=false"));
                relSb.Append(paramDoubleQuote);
            }
            if (dateOptions.SeasonalAnalysis)
            {
                relSb.Append(paramSeparatorDoubleQuote);
                relSb.AppendFormat("{0}={1}", "dt_opt", "seabydt");
                relSb.Append(paramDoubleQuote);
            }
            if (reportOptions.ReverseSeasonal)
            {
                relSb.Append(paramSeparatorDoubleQuote);
                relSb.AppendFormat("{0}={1}", "snl_opt", "reverse");
                relSb.Append(paramDoubleQuote);
            }
            // All-data takes precedence over relative dates, and its period is the selected item
            // alone with no count. A relative range with value 3 and item "Months" instead gives
            // ,"period=3 Months".
            if (dateOptions.AllDataSelected)
            {
                relSb.Append(paramSeparatorDoubleQuote);
                relSb.AppendFormat("{0}={1}", "relative", true);
                relSb.Append(paramDoubleQuote);

                relSb.Append(paramSeparatorDoubleQuote);
                relSb.AppendFormat("{0}={1}", "period", dateOptions.SelectedItem);
                relSb.Append(paramDoubleQuote);
            }
            else if (dateOptions.RelativeChecked)
            {
                relSb.Append(paramSeparatorDoubleQuote);
                relSb.AppendFormat("{0}={1}", "relative", true);
                relSb.Append(paramDoubleQuote);

                relSb.Append(paramSeparatorDoubleQuote);
                relSb.AppendFormat("{0}={1} {2}", "period", dateOptions.RelativeTimeValue, dateOptions.SelectedItem);
                relSb.Append(paramDoubleQuote);
            }
            // Spaces become underscores before the case-insensitive comparison with FILLDEFAULT,
            // so the fill option is only written when it differs from the default, and it is
            // written in its underscored form.
            var selecteFill = sheetOptions.SelectedNaNFill.Replace(' ', '_');
            if (!selecteFill.Equals(UserSettingsViewModel.FILLDEFAULT, StringComparison.InvariantCultureIgnoreCase))
            {
                relSb.Append(paramSeparatorDoubleQuote);
                relSb.AppendFormat("{0}={1}", "fill_opt", selecteFill);
                relSb.Append(paramDoubleQuote);
            }
            if (reportOptions.ShowSummary)
            {
                relSb.Append(paramSeparatorDoubleQuote);
                relSb.AppendFormat("{0}={1}", "summary", true);
                relSb.Append(paramDoubleQuote);
            }
            if (reportOptions.SortAscending)
            {
                relSb.Append(paramSeparatorDoubleQuote);
                relSb.AppendFormat("{0}={1}", "sort", "ascend");
                relSb.Append(paramDoubleQuote);
            }
            if (reportOptions.ForceTP)
            {
                relSb.Append(paramSeparatorDoubleQuote);
                relSb.AppendFormat("{0}={1}", "trading_pattern", reportOptions.NumOfDaysPerWeek);
                relSb.Append(paramDoubleQuote);
            }
            // The text written is fixed; only whether the setting differs from the default decides
            // whether it appears at all. The same holds for fill_sparse, which always writes
            // False.
            if (sheetOptions.SkipAllWeekEnds != AddinConstants.SKIPWEEKENDDEFAULT)
            {
                relSb.Append(paramSeparatorDoubleQuote);
                relSb.AppendFormat("{0}={1}", "dt_opt", "skip wknd");
                relSb.Append(paramDoubleQuote);
            }
            if (sheetOptions.FillSparseData != AddinConstants.FILLSPARSEDATA_DEFAULT)
            {
                relSb.Append(paramSeparatorDoubleQuote);
                relSb.AppendFormat("{0}={1}", "fill_sparse", false);
                relSb.Append(paramDoubleQuote);
            }
            if (reportOptions.ShowHorizontalPlot)
            {
                relSb.Append(paramSeparatorDoubleQuote);
                relSb.AppendFormat("{0}={1}", "plot", "horizontal");
                relSb.Append(paramDoubleQuote);
            }
            if (reportOptions.CompactPlot)
            {
                relSb.Append(paramSeparatorDoubleQuote);
                relSb.AppendFormat("{0}={1}", "compactplot", "true");
                relSb.Append(paramDoubleQuote);
            }
            // Several dt_opt arguments can appear in one formula, one for each active setting, and
            // each is appended as its own argument.
            if (reportOptions.HideDateTime)
            {
                relSb.Append(paramSeparatorDoubleQuote);
                relSb.AppendFormat("{0}={1}", "dt_opt", "hide");
                relSb.Append(paramDoubleQuote);
            }
            if (reportOptions.SeparateDateTime)
            {
                relSb.Append(paramSeparatorDoubleQuote);
                relSb.AppendFormat("{0}={1}", "dt_opt", "separate");
                relSb.Append(paramDoubleQuote);
            }
            if (reportOptions.IsAutoFit)
            {
                relSb.Append(paramSeparatorDoubleQuote);
                relSb.AppendFormat("{0}={1}", "print_opt", "autofit");
                relSb.Append(paramDoubleQuote);
            }
            if (!reportOptions.ApplyFormat)
            {
                relSb.Append(paramSeparatorDoubleQuote);
                relSb.AppendFormat("{0}={1}", "print_opt", "noformat");
                relSb.Append(paramDoubleQuote);
            }
            // As in the curve-surface tail, a specific clear cell takes precedence over clearing
            // the whole sheet.
            if (reportOptions.ClearWorksheetCellSpecified)
            {
                relSb.Append(paramSeparatorDoubleQuote);
                relSb.AppendFormat("{0}={1}", "ref_opt", reportOptions.ClearWorksheetCellStr);
                relSb.Append(paramDoubleQuote);
            }
            else if (reportOptions.ClearWorksheet)
            {
                relSb.Append(paramSeparatorDoubleQuote);
                relSb.AppendFormat("{0}={1}", "ref_opt", "clear");
                relSb.Append(paramDoubleQuote);
            }
            if (reportOptions.DisplayHourEnding)
            {
                relSb.Append(paramSeparatorDoubleQuote);
                relSb.AppendFormat("{0}={1}", "dt_opt", "HE");
                relSb.Append(paramDoubleQuote);
            }
            if (reportOptions.HourlyTable)
            {
                relSb.Append(paramSeparatorDoubleQuote);
                relSb.AppendFormat("{0}={1}", "dt_opt", "DateHourCross");
                relSb.Append(paramDoubleQuote);
            }
            if (reportOptions.HideHeader)
            {
                relSb.Append(paramSeparatorDoubleQuote);
                relSb.AppendFormat("{0}={1}", "hdr", "hide");
                relSb.Append(paramDoubleQuote);
            }
            if (dateOptions.LimitContracts && dateOptions.NoOfContractsValue >= 1)
            {
                relSb.Append(paramSeparatorDoubleQuote);
                relSb.AppendFormat("{0}={1}", "contracts", dateOptions.NoOfContractsValue);
                relSb.Append(paramDoubleQuote);
            }
            if (reportOptions.SelectedPrecision != AddinConstants.DEFAULT_PRECISION)
            {
                relSb.Append(paramSeparatorDoubleQuote);
                relSb.AppendFormat("{0}={1}", "precision", reportOptions.SelectedPrecision);
                relSb.Append(paramDoubleQuote);
            }
            if (reportOptions.OffsetSpecified)
            {
                relSb.Append(paramSeparatorDoubleQuote);
                relSb.Append(reportOptions.OutputOffSetString);
                relSb.Append(paramDoubleQuote);
            }
            // The option is only passed when refresh is limited to today.
            if (reportOptions.RefreshTodayOnly)
            {
                relSb.Append(paramSeparatorDoubleQuote);
                relSb.AppendFormat("{0}={1}", "refresh_opt", "today");
                relSb.Append(paramDoubleQuote);
            }

            relSb.Append(")");
        }

        /// <summary>
        /// Writes the formula text as the Value2 of the range's first cell, where Excel reads a
        /// string that starts with "=" as a formula. It then hands the range to
        /// DisableMenubarsButtons. An empty range gets neither step, and the range passed in is
        /// disposed in both cases.
        /// </summary>
        private void SetFormulaToCell_AjustButtonsEnabled(NetOffice.ExcelApi.Range selectedRange, StringBuilder relSb)
        {
            if (selectedRange.GetCount() != 0)
            {
                // Cells is 1-based, so [1,1] is the top-left cell of the range.
                selectedRange.GetCells()[1, 1].SetValue2(relSb.ToString());
                Helper.ThisAddInUi.DisableMenubarsButtons(selectedRange);
            }

            selectedRange.Dispose();
        }

        /// <summary>
        /// Unlike the other overloads, this one also runs with no selection, placing the query
        /// strip from row or column 1. The formula takes only the query range, as
        /// =LIMFX(queryRange, options).
        /// </summary>
        public void ExportToTable(BasketSettings basketSettings, IEnumerable<string> queries, UserSettingsViewModel userSettingsViewModel)
        {
            var sheetOption = basketSettings.SheetOptions;
            var reportOptions = basketSettings.ReportOptions;
            var activeSheet = _application.GetActiveSheet();
            var selectedRange = _application.GetSelection();

            int top;
            int left;
            int resizeHeight;
            int resizeWidth;
            var showSeparateDateTime = false;
            // The queries are enumerated once into an array, and its length sets the strip size.
            var queryStrArr = queries.ToArray();

            if (Helper.IsIntraDayExecUnit (sheetOption.SelectedExecUnit))
            {
                // This is the same date/time rule as in the rel/column overload.
                showSeparateDateTime = reportOptions.SeparateDateTime && !reportOptions.HideDateTime;
            }
            if (reportOptions.ShowHorizontalPlot)
            {
                // For example, with no selection in the horizontal layout, the strip starts at row
                // 2, column 1, or at row 3 when a separate date/time row is shown.
                top = selectedRange != null ? selectedRange.GetRow () + 1 : 1;
                if (showSeparateDateTime && !reportOptions.HourlyTable)
                    top++;
                left = selectedRange != null ? selectedRange.GetColumn() : 1;
                resizeHeight = queryStrArr.Length;
                resizeWidth = 1;
            }
            else
            {
                top = selectedRange != null ? selectedRange.GetRow() : 1;
                if (selectedRange != null)
                {
                    left = selectedRange.GetColumn() + 1;
                }
                else
                {
                    left = 1;
                }
                if (showSeparateDateTime && !reportOptions.HourlyTable)
                    left++;
                resizeHeight = 1;
                resizeWidth = queryStrArr.Length;
            }
            var rng = activeSheet.GetCell(top, left);
            rng = rng.ResizeRange(resizeHeight, resizeWidth);

            if (reportOptions.ShowHorizontalPlot)
            {
                // The width is 1 here, so each query fills index [i,0] of an N×1 array that
                // matches the single-column range.
                var querieslist2 = new string[resizeHeight, resizeWidth];
                for (int i = 0; i < resizeHeight; i++)
                    querieslist2[i, 0] = queryStrArr[i];
                rng.SetValue2(querieslist2);
            }
            else
            {
                rng.SetValue2(queryStrArr);
            }

            var relSb = new StringBuilder();
            relSb.Append("=").Append(AddinConstants.LIMFX).Append("(");

            string rellistaddress = rng.GetAddress();
            // Only one range argument precedes the options, unlike the two-strip LIMSR formula.
            relSb.Append(rellistaddress);

            BuildFormulaStringFromBasketSettings(relSb, basketSettings);

            // With no selection there is no cell for the formula, so only the cleanup below runs.
            if (selectedRange != null)
                SetFormulaToCell_AjustButtonsEnabled(selectedRange, relSb);

            rng.Dispose ();
            if (selectedRange != null)
            {
                selectedRange.Dispose();
            }
            activeSheet.Dispose();
        }

        #endregion

        /// <summary>
        /// paramSeparator separates arguments, and paramDoubleQuote closes a quoted argument.
        /// </summary>
        private static string paramSeparator = ",";
        private static string paramDoubleQuote = "\"";
        /// <summary>
        /// This field opens each quoted argument. Static initializers run in declaration order, so
        /// it must stay below the two fields it joins; otherwise it would join nulls and be empty.
        /// </summary>
        private static string paramSeparatorDoubleQuote = string.Concat(paramSeparator, paramDoubleQuote);
    }
}
