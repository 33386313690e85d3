/*
 * Turns raw comma-separated response chunks from a time-series request into a two-dimensional
 * object grid for display, and marks rows that repeat a date when corrections are shown.
 * ParseFeed(MpTimeSeries) splits each chunk into date/data lines with GetResultArray4OneChunk. It
 * then merges chunk after chunk into one list whose Data grows by each symbol's columns, using
 * MergeTwoMpLists and padding with empty fields through FillOnePart. Finally it builds the grid
 * with a Date column, an optional Time column and one cell per value. ParseFeed4Changes runs on
 * that grid, puts date groups in descending order when needed and computes two boolean masks of
 * the grid's size: one for the first row of a repeated date and one for the rows repeating it.
 * Feed instances themselves compare by Name and DataSource for equality and by Name for ordering.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Utilities;

namespace SelraVik.Class
{
    public class Feed : IEquatable<Feed>, IComparable<Feed>
    {
        public string Name { get; set; }
        public string DataSource { get; set; }
        public string Provider { get; set; }
        public HashSet<string> GroupIDs { get; set; }

        /// <summary>
        /// Returns the field at column position of the second line (index 1) of a newline- and
        /// comma-separated response, so the first line acts as a header. Example: "a,b\nx,y" with
        /// position 1 gives "y". It yields an empty string when there is no second line or position
        /// falls outside it. Fields are split on every comma, with no handling of quotes.
        /// </summary>
        public static string ParseFeed(string response, int position)
        {
            var rows = response.Split('\n');
            if (rows.Length == 0) return string.Empty;
            for (int i = 0; i < rows.Length; i++)
            {
                var columns = rows[i].Split(',');
                for (int j = 0; j < columns.Length; j++)
                {
                    if (i == 1 && j == position)                       // search result
                    {
                        return columns[j];
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Takes the text after the last '|', trims it and drops its final character; e.g.
        /// "code|Name) " becomes "Name) " then "Name". Returns empty when the input is null, empty
        /// or has no '|'.
        /// </summary>
        protected static string GetDescFromOneString(string onePart)
        {
            if (string.IsNullOrEmpty(onePart))
            {
                return string.Empty;
            }

            int index = onePart.LastIndexOf("|", StringComparison.Ordinal);
            if (index < 0)
            {
                return string.Empty;
            }
            string desc = onePart.Substring(index + 1).Trim();
            return desc.Remove(desc.Length - 1);
        }

        /// <summary>
        /// Builds the display grid through ParseFeed and marks correction rows: a row whose first
        /// cell prints the same as the current head row's date counts as a repeat of that date.
        /// Returns null for a null series. Coordinates4Highlight marks the head row and
        /// Coordinates4Coloring the repeating row, in column 0 and in each affected symbol's column
        /// block.
        /// </summary>
        public static ProcessedDataForCorrectionsChanges ParseFeed4Changes(MpTimeSeries timeSeries)
        {
            if (timeSeries == null)
            {
                return null;
            }

            object[,] ret = ParseFeed(timeSeries);
            // For descending series the grid goes through SortDateDescending, which reverses the
            // order of date groups while keeping lines that share a date adjacent and in their
            // original order. The head-row tracking below relies on repeats directly following
            // their head.
            if (!timeSeries.SortAscending)
            {
                ret = SortDateDescending(ret);
            }

            int row = ret.GetUpperBound(0) + 1;
            int col = ret.GetUpperBound(1) + 1;
            bool[,] coordinates4Highlight = new bool[row, col];
            bool[,] coordinates4Coloring = new bool[row, col];
            // Index of the most recent row that started a new date. It starts at header row 0,
            // whose "Date" label is not a DateTime, so row 1 always becomes the first head.
            int lastDataHead = 0;
            List<int> headers = new List<int>();
            for (int r = 0; r < row; r++)
            {
                // Each cell is rendered to text so dates can be compared as strings. DateTime uses
                // the add-in's current-culture format, int uses invariant culture and anything
                // else is cast to string, with null staying null.
                string[] strings = new string[ret.GetLength(1)];
                for (int c = 0; c < strings.Length; c++)
                {
                    if (ret[r, c] is DateTime)
                    {
                        strings[c] = ((DateTime)ret[r, c]).ToString(AddinConstants.CURRENT_CULTURE_FORMATPROVIDER);
                    }
                    else if (ret[r, c] is int)
                    {
                        strings[c] = ((int)ret[r, c]).ToString(CultureInfo.InvariantCulture);

                    }
                    else
                    {
                        strings[c] = (string)ret[r, c];
                    }
                }

                if (r > 0)
                {
                    // Same date text as the current head means this row repeats that date. A
                    // different or null first cell makes this row the new head instead.
                    if (ret[lastDataHead, 0] is DateTime && ((DateTime)ret[lastDataHead, 0]).ToString(AddinConstants.CURRENT_CULTURE_FORMATPROVIDER).Equals(strings[0]))
                    {
                        headers.Add(r);

                        for (int i = 0; i < timeSeries.NumOfSymbols; i++)
                        {
                            // First column of symbol i's block: skip the Date cell and any Time
                            // column, then NumOfCols cells per earlier symbol. Example: NumOfCols
                            // 2, TimeColumnCount 1 and i = 1 give 1*2 + 1 + 1 = 4, so columns 4
                            // and 5 are marked.
                            int startIndex = i * timeSeries.NumOfCols + 1 + timeSeries.TimeColumnCount;
                            string value = "";
                            strings.TryGetValue(startIndex, out value);
                            // Only symbol blocks whose first cell yields a non-null value are
                            // marked. The marking applies to both the head row and this repeating
                            // row, and the Date column is marked with them.
                            if (value != null)
                            {
                                coordinates4Highlight[lastDataHead, 0] = true;
                                coordinates4Coloring[r, 0] = true;
                                for (int c = 0; c < timeSeries.NumOfCols; c++)
                                {
                                    coordinates4Highlight[lastDataHead, startIndex + c] = true;
                                    coordinates4Coloring[r, startIndex + c] = true;
                                }
                            }
                        }

                    }
                    else
                    {
                        lastDataHead = r;
                    }
                }
            }
            return new ProcessedDataForCorrectionsChanges { Data = ret, Coordinates4Highlight = coordinates4Highlight, Coordinates4Coloring = coordinates4Coloring };
        }

        /// <summary>
        /// Reverses the order of date groups while lines inside one group keep their relative
        /// order; header row 0 is copied as is. For row r, left counts following rows with the same
        /// date and right counts preceding ones, never looking at row 0; newIndex = row - r - left
        /// + right. Example with dates A,B,B,C in rows 1-4 (row = 5): A goes to 4, the first B to
        /// 5-2-1+0 = 2, the second B to 5-3-0+1 = 3 and C to 1. Only adjacent equal dates form a
        /// group, and each null date stands alone.
        /// </summary>
        protected static object[,] SortDateDescending(object[,] headerArray)
        {
            int row = headerArray.GetLength(0);
            int col = headerArray.GetLength(1);
            object[,] ret = new object[row, col];

            for (int i = 0; i < col; i++)
            {
                ret[0, i] = headerArray[0, i];
            }

            for (int r = 1; r < row; r++)
            {
                var val = headerArray[r, 0];
                int left = 0;
                for (; r + left + 1 < row && headerArray[r + left + 1, 0] != null && headerArray[r + left + 1, 0].Equals(val); left++)
                {
                }

                int right = 0;
                for (; r - right - 1 > 0 && headerArray[r - right - 1, 0] != null && headerArray[r - right - 1, 0].Equals(val); right++)
                {
                }
                int newIndex = row - r - left + right;
                for (int c = 0; c < col; c++)
                {
                    ret[newIndex, c] = headerArray[r, c];
                }
            }

            return ret;
        }

        /// <summary>
        /// Splits one chunk into lines of Date (text before the first comma) and Data (everything
        /// after it, commas included); e.g. "d1,1.5,2" gives Date "d1" and Data "1.5,2". The first
        /// line is skipped as a header unless isFormulaData is set. Empty lines, and lines with no
        /// comma or a leading comma, are dropped.
        /// </summary>
        protected static List<OneMergedLine> GetResultArray4OneChunk(string chunk, bool isFormulaData = false)
        {
            var results = new List<OneMergedLine>();
            string[] rows = chunk.Split('\n');
            for (int i = isFormulaData ? 0 : 1; i < rows.Length; i++)
            {
                if (string.IsNullOrEmpty(rows[i]))
                {
                    continue;
                }
                int index = rows[i].IndexOf(',');
                if (index <= 0)
                {
                    continue;
                }
                string date = rows[i].Substring(0, index);
                string value = rows[i].Substring(index + 1);

                var oneData = new OneMergedLine
                {
                    Date = date,
                    Data = value
                };
                results.Add(oneData);
            }
            return results;
        }

        /// <summary>
        /// Merges list2 into list1 by matching lines under OneMergedLine equality. Matches get
        /// ",data" appended, and unmatched lines are inserted where FindInsertPoint says, with
        /// totalCount empty fields in front. The start cursor only moves forward, so a list2 line
        /// whose match lies before it is inserted as new; both lists are expected in CompareTo
        /// order. Afterwards every line with fewer than totalCount fields gets totalCount more
        /// commas.
        /// </summary>
        protected static void MergeTwoLists(List<OneMergedLine> list1, IEnumerable<OneMergedLine> list2, int numOfSymToFill, int numOfCols)
        {
            int totalCount = numOfSymToFill * numOfCols;
            string strToFill = new string(',', totalCount);
            int start = 0;
            foreach (var str in list2)
            {
                int pos = list1.IndexOf(str, start);
                string oneData = str.Data;
                if (pos >= 0)
                {
                    list1[pos].Data = list1[pos].Data + "," + oneData;
                    start = pos + 1;
                }
                else
                {
                    var temp = new OneMergedLine
                    {
                        Date = str.Date,
                        Data = strToFill + str.Data
                    };
                    int insertPoint = FindInsertPoint(list1, start, temp);
                    list1.Insert(insertPoint, temp);
                    start = insertPoint + 1;
                }
            }

            var strToFillBlanks = new string(',', totalCount);
            foreach (var line in list1)
            {
                if (line.Data.Split(',').Length >= totalCount)
                {
                    continue;
                }
                line.Data = line.Data + strToFillBlanks;
            }
        }
        /// <summary>
        /// Groups lines by their parsed date, keeping input order inside each group. Lines whose
        /// GetDateTime result equals DateTime.MinValue are left out.
        /// </summary>
        private static Dictionary<DateTime, List<OneMergedLine>> CountDate(List<OneMergedLine> list1)
        {
            Dictionary<DateTime, List<OneMergedLine>> dateDict = new Dictionary<DateTime, List<OneMergedLine>>();
            foreach (var str in list1)
            {
                DateTime dt = str.GetDateTime();

                if (!dt.Equals(DateTime.MinValue))
                {
                    if (dateDict.ContainsKey(dt))
                    {
                        dateDict[dt].Add(str);
                    }
                    else
                    {
                        List<OneMergedLine> tempList = new List<OneMergedLine>();
                        tempList.Add(str);
                        dateDict[dt] = tempList;
                    }
                }
            }

            return dateDict;
        }

        /// <summary>
        /// With corrections shown, same-date lines are paired by position so repeated dates survive
        /// as separate rows. Otherwise lines are matched one to one.
        /// </summary>
        protected static void MergeTwoMpLists(MpTimeSeries timeSeries, List<OneMergedLine> list1, IEnumerable<OneMergedLine> list2, int numOfPreviousCols, int numOfNewCols)
        {
            if (timeSeries.ShowCorrections)
            {
                MergeTwoMpListsForCorrection(list1, list2, numOfPreviousCols, numOfNewCols);
                return;
            }

            MergeTwoMpListsNormal(list1, list2, numOfPreviousCols, numOfNewCols);

        }

        /// <summary>
        /// Rebuilds list1 in ascending date order from both lists: for each date the i-th line from
        /// each side is joined, and a missing side becomes blank fields. A date with two previous
        /// lines and one new line therefore yields two rows. Each count must be at least 1, or new
        /// string throws ArgumentOutOfRangeException; the calls in ParseFeed pass positive counts.
        /// Lines with unparsable dates are dropped, and each row takes its Date text from the first
        /// line found for that date.
        /// </summary>
        private static void MergeTwoMpListsForCorrection(List<OneMergedLine> list1, IEnumerable<OneMergedLine> list2, int numOfPreviousCols, int numOfNewCols)
        {
            //Transfer the list that is put into dict
            var dateDict1 = CountDate(list1);
            var dateDict2 = CountDate(list2.ToList());

            HashSet<DateTime> allDate = new HashSet<DateTime>();
            foreach (DateTime dt in dateDict1.Keys)
            {
                allDate.Add(dt);
            }
            foreach (DateTime dt in dateDict2.Keys)
            {
                allDate.Add(dt);
            }

            var sortedDate = new List<DateTime>(allDate);
            sortedDate.Sort();

            // Example: 3 previous and 2 new columns give ",," and ","; a date with only the new
            // line "7,8" becomes ",," + "," + "7,8" = ",,,7,8", five fields.
            string strToFillPrevious = new string(',', numOfPreviousCols - 1);
            string strToFillNew = new string(',', numOfNewCols - 1);

            List<OneMergedLine> resultList = new List<OneMergedLine>();
            foreach (var dt in sortedDate)
            {
                List<OneMergedLine> listForDate1 = new List<OneMergedLine>();
                List<OneMergedLine> listForDate2 = new List<OneMergedLine>();

                if (dateDict1.ContainsKey(dt))
                {
                    listForDate1 = dateDict1[dt];
                }

                if (dateDict2.ContainsKey(dt))
                {
                    listForDate2 = dateDict2[dt];
                }
                string sDate = "";
                if (listForDate1.Count == 0 && listForDate2.Count == 0)
                {
                    continue;
                }

                if (listForDate1.Count > 0)
                {
                    sDate = listForDate1[0].Date;
                }
                else
                {
                    sDate = listForDate2[0].Date;
                }
                int maxCount = Math.Max(listForDate1.Count, listForDate2.Count);
                List<OneMergedLine> sameDateLines = new List<OneMergedLine>();
                for (int i = 0; i < maxCount; i++)
                {
                    if (i < listForDate1.Count)
                    {
                        sameDateLines.Add(listForDate1[i]);
                    }
                    else
                    {
                        OneMergedLine orgPrevious = new OneMergedLine();
                        orgPrevious.Date = sDate;
                        orgPrevious.Data = strToFillPrevious;

                        sameDateLines.Add(orgPrevious);
                    }

                    
                    if (i < listForDate2.Count)
                    {
                        OneMergedLine oneNew = listForDate2[i];
                        OneMergedLine fill = new OneMergedLine();
                        fill.Date = sDate;
                        fill.Data = sameDateLines[i].Data + "," + oneNew.Data;

                        sameDateLines[i] = fill;
                    }
                    else
                    {
                        OneMergedLine fill = new OneMergedLine();
                        fill.Date = sDate;
                        fill.Data = sameDateLines[i].Data + "," + strToFillNew;

                        sameDateLines[i] = fill;
                    }
                }

                foreach (OneMergedLine line in sameDateLines)
                {
                    resultList.Add(line);
                }
            }

            // list1 is refilled in place so the caller's reference sees the merged rows.
            list1.Clear();
            list1.AddRange(resultList);

        }
        /// <summary>
        /// Same matching as MergeTwoLists, but unmatched new lines get numOfPreviousCols commas in
        /// front and list1 lines that received no new data get numOfNewCols commas appended.
        /// Example with 2 previous and 1 new column: matched "1,2" becomes "1,2,5", new-only "5"
        /// becomes ",,5" and previous-only "1,2" becomes "1,2,". Each of these has 3 fields.
        /// </summary>
        private static void MergeTwoMpListsNormal(List<OneMergedLine> list1, IEnumerable<OneMergedLine> list2, int numOfPreviousCols, int numOfNewCols)
        {
            
            string strToFillPrevious = new string(',', numOfPreviousCols);
            int start = 0;
            foreach (var str in list2)
            {
                int pos = list1.IndexOf(str, start);
                string oneData = str.Data;
                if (pos >= 0)
                {
                    list1[pos].Data = list1[pos].Data + "," + oneData;
                    start = pos + 1;
                }
                else
                {
                    var temp = new OneMergedLine
                    {
                        Date = str.Date,
                        Data = strToFillPrevious + str.Data
                    };
                    int insertPoint = FindInsertPoint(list1, start, temp);
                    list1.Insert(insertPoint, temp);
                    start = insertPoint + 1;
                }
            }

            var strToFillNew = new string(',', numOfNewCols);
            foreach (var line in list1)
            {
                if (line.Data.Split(',').Length >= numOfPreviousCols + numOfNewCols)
                {
                    continue;
                }
                line.Data = line.Data + strToFillNew;
            }
        }

        /// <summary>
        /// Scans linearly from startIdx for the first element that oneLine sorts before or equals
        /// under OneMergedLine.CompareTo. It returns list.Count, meaning append, when there is
        /// none. Inserting before equal elements keeps the list ordered from startIdx on if it
        /// already was.
        /// </summary>
        protected static int FindInsertPoint(IReadOnlyList<OneMergedLine> list, int startIdx, OneMergedLine oneLine)
        {
            for (int i = startIdx; i < list.Count; i++)
            {
                OneMergedLine candidate = list[i];
                if (oneLine.CompareTo(candidate) <= 0)
                {
                    return i;
                }
            }
            return list.Count;
        }

        /// <summary>
        /// Adds numOfCols empty fields to the end of every line, reserving the columns of a symbol
        /// whose chunk came back empty. An empty list is left unchanged.
        /// </summary>
        protected static void FillOnePart(IList<OneMergedLine> list1, int numOfCols)
        {
            string strToFill = new string(',', numOfCols);
            for (int i = 0; i < list1.Count; i++)
            {
                OneMergedLine temp = list1[i];
                temp.Data = temp.Data + strToFill;
                list1[i] = temp;
            }
        }


        /// <summary>
        /// Builds the grid: row 0 holds "Date" and, when TimeColumnCount &gt; 0, "Time", with other
        /// header cells left null. Each later row holds the line's date, optional time and values.
        /// Symbols are taken in ColumnsSymbols enumeration order, skipping those with no non-meta
        /// columns, and the i-th kept symbol reads the i-th entry of ResponsesDataOfChunks. The
        /// method also sets timeSeries.HasTime.
        /// </summary>
        public static object[,] ParseFeed(MpTimeSeries timeSeries, bool isFormulaPreview = false)
        {
            var results = new List<OneMergedLine>();
            var requestedSymbols = new List<MpColumnSymbolData>();

            foreach (KeyValuePair<string, MpColumnSymbolData> symbol in timeSeries.ColumnsSymbols)
            {
                MpColumnSymbolData colSymbolData = symbol.Value;
                if (colSymbolData != null && colSymbolData.TotalNumberOfNonMetaColumns > 0)
                {
                    requestedSymbols.Add(colSymbolData);
                }
            }

            int relatedSymbolCount = requestedSymbols.Count;
            int currentPos = 0;

            // Formula requests are read from the first chunk only, starting at its first line. The
            // column count is one per formula symbol plus the selected columns of each other
            // symbol.
            if (timeSeries.RequiresFormulaApi)
            {
                results = GetResultArray4OneChunk(timeSeries.ResponsesDataOfChunks[0], true);
                foreach (MpTimeSeriesSymbols symbol in timeSeries.Symbols)
                {
                    if (symbol.IsFormula)
                    {
                        currentPos++;
                    }
                    else
                    {
                        currentPos += symbol.SelectedColumns.Count;
                    }
                }
            }
            else
            {
                for (int symbolPos = 0; symbolPos < relatedSymbolCount; symbolPos++)
                {
                    string oneChunk = string.Empty;
                    int numOfNewColumns = requestedSymbols[symbolPos].TotalNumberOfNonMetaColumns;

                    if (timeSeries.ResponsesDataOfChunks != null && timeSeries.ResponsesDataOfChunks.Count > symbolPos)
                    {
                        oneChunk = timeSeries.ResponsesDataOfChunks[symbolPos];
                    }

                    // A missing or empty chunk still reserves its columns so later symbols keep
                    // their positions. If it is the first symbol, results is still empty and the
                    // next chunk's lines are inserted with these columns as a blank prefix.
                    if (string.IsNullOrEmpty(oneChunk))
                    {
                        FillOnePart(results, numOfNewColumns);
                        currentPos += numOfNewColumns;
                        continue;
                    }
                    List<OneMergedLine> resultInOneChunk = GetResultArray4OneChunk(oneChunk);

                    // The first chunk seeds results directly; later ones merge with currentPos as
                    // the number of columns already filled.
                    if (symbolPos == 0)
                    {
                        results = resultInOneChunk;
                    }
                    else
                    {
                        MergeTwoMpLists(timeSeries, results, resultInOneChunk, currentPos, numOfNewColumns);
                    }
                    currentPos += numOfNewColumns;
                }
                // A formula preview reserves one extra value column.
                currentPos = isFormulaPreview ? currentPos + 1 : currentPos;

            }

            // Descending series are reversed here only when corrections are hidden. With
            // corrections shown, ParseFeed4Changes applies SortDateDescending, which keeps
            // same-date rows in order.
            if (!timeSeries.SortAscending && !timeSeries.ShowCorrections)
            {
                results.Reverse();
            }


            // One column for Date, TimeColumnCount columns for time and currentPos columns for
            // values. Example: symbols with 3 and 2 columns plus one time column give 5 + 1 + 1 =
            // 7.
            int col = currentPos + 1 + timeSeries.TimeColumnCount;
            object[,] ret = new object[results.Count + 1, col];
            ret[0, 0] = "Date";
            if (timeSeries.TimeColumnCount > 0)
            {
                ret[0, 1] = "Time";
            }
            timeSeries.HasTime = results.Any(o => o.HasTime);
            for (int r = 0; r < results.Count; r++)
            {
                OneMergedLine line = results[r];
                DateTime date = line.GetDateTime();

                // Rows with an invalid date keep null Date and Time cells, but their values are
                // still written.
                if (!MIMICShared.Helper.InvalidDateTime(date))
                {
                    ret[r + 1, 0] = date;
                    if (timeSeries.TimeColumnCount > 0)
                    {
                        ret[r + 1, 1] = date;

                        // Hour-ending display replaces the time with the hour plus one; e.g. a
                        // 13:00 line shows 14.
                        if (timeSeries.DisplayHourEnding)
                        {
                            ret[r + 1, 1] = date.Hour + 1;
                        }
                    }
                }

                string strValue = line.Data;
                string[] data = strValue.Split(',');

                List<string> display = new List<string>();
                // Fields were split on every comma, so a quoted value with one comma arrives in
                // two pieces. A piece with an odd number of quotes is joined with the next one and
                // all quotes are removed: '"1,000",5' splits into '"1', '000"' and '5' and shows
                // '1000' and '5'. Only two pieces are joined.
                if (strValue.Contains("\""))
                {

                    for (int i = 0; i < data.Length; i++)
                    {
                        if (data[i].Count(ch => ch == '"') % 2 == 1 && i + 1 < data.Length && data[i + 1] != null)
                        {
                            display.Add(data[i].Replace("\"", "") + data[i + 1].Replace("\"", ""));
                            i++;
                        }
                        else
                        {
                            display.Add(data[i].Replace("\"", ""));
                        }
                    }

                }
                else
                {
                    display.AddRange(data);
                }

                // Values go after Date and any time column. Only the first currentPos values fit,
                // so extra fields are dropped and missing ones leave null cells.
                for (int i = 0; i < display.Count; i++)
                {
                    if (i + 1 < col - timeSeries.TimeColumnCount)
                        ret[r + 1, i + 1 + timeSeries.TimeColumnCount] = display[i];
                }
            }
            return ret;
        }

        #region Implement IEquatable<Feed>

        /// <summary>
        /// Two feeds are equal when Name and DataSource match ignoring case under the invariant
        /// culture. Provider and GroupIDs are not compared.
        /// </summary>
        public bool Equals(Feed other)
        {
            return other != null &&
                   string.Equals(Name, other.Name, StringComparison.InvariantCultureIgnoreCase) &&
                   string.Equals(DataSource, other.DataSource, StringComparison.InvariantCultureIgnoreCase);
        }

        #endregion

        #region Implement IComparable<Feed>

        /// <summary>
        /// Orders by Name with ordinal, case-sensitive comparison. A null other, or one with an
        /// empty Name, makes this feed sort after it (returns 1).
        /// </summary>
        public int CompareTo(Feed other)
        {
            if (other == null || string.IsNullOrEmpty(other.Name))
            {
                return 1;
            }
            return string.CompareOrdinal(Name, other.Name);
        }

        #endregion

        /// <summary>
        /// Rejects null, empty and the placeholder text "** Select a Feed **" in any letter case.
        /// </summary>
        public static bool ValidFeedName(string feedName)
        {
            return !String.IsNullOrEmpty(feedName) && !feedName.Equals("** Select a Feed **", StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
