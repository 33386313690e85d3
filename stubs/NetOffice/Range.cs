// Stand-in for NetOffice ExcelApi Range: a view on cells of an in-memory worksheet.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NetOffice.ExcelApi.Enums;

namespace NetOffice.ExcelApi
{
    internal enum RangeKind { Cells, Rows, Columns }

    public class Range : COMObject, IEnumerable
    {
        internal readonly Worksheet Sheet;
        internal readonly Area[] AreaList;
        internal readonly RangeKind Kind;
        private const long LargeArea = 100000;

        /// <summary>An empty wrapper that stands for no cells (callers assign a real range to it later).</summary>
        public Range() : base(null, null) { AreaList = new Area[0]; }

        internal Range(Worksheet sheet, Area area, RangeKind kind = RangeKind.Cells) : this(sheet, new[] { area }, kind) { }

        internal Range(Worksheet sheet, Area[] areas, RangeKind kind = RangeKind.Cells) : base(null, null)
        {
            Sheet = sheet;
            AreaList = areas;
            Kind = kind;
        }

        internal Area First => AreaList[0];
        private CellData TopLeft => Sheet.Peek(First.R1, First.C1);

        public Application Application => Sheet.App;
        public Worksheet Worksheet => Sheet;

        /// <summary>All cell positions, row by row, area by area.</summary>
        internal IEnumerable<(int r, int c)> Positions()
        {
            foreach (var a in AreaList)
                for (var r = a.R1; r <= a.R2; r++)
                    for (var c = a.C1; c <= a.C2; c++)
                        yield return (r, c);
        }

        /// <summary>Runs an edit on every cell. Very large areas (whole columns) touch the stored cells and leave a
        /// format layer that later cells of the area pick up.</summary>
        internal void Edit(Action<CellData> edit, bool formatOnly)
        {
            foreach (var a in AreaList)
            {
                if (a.Count > LargeArea)
                {
                    foreach (var cell in Sheet.StoredIn(a)) edit(cell.Value);
                    if (formatOnly) Sheet.Layers.Add((a, edit));
                }
                else
                    for (var r = a.R1; r <= a.R2; r++)
                        for (var c = a.C1; c <= a.C2; c++)
                            edit(Sheet.Get(r, c));
            }
        }

        /// <summary>The common value of a per-cell property, or null when the cells differ (as Excel does).</summary>
        internal object Shared(Func<CellData, object> read)
        {
            object first = null;
            var any = false;
            foreach (var a in AreaList)
            {
                var cells = a.Count > LargeArea ? Sheet.StoredIn(a).Select(kv => kv.Value).DefaultIfEmpty(Sheet.Peek(a.R1, a.C1)) : CellsOf(a);
                foreach (var cell in cells)
                {
                    var v = read(cell);
                    if (!any) { first = v; any = true; }
                    else if (!Equals(first, v)) return null;
                }
            }
            return first;
        }

        private IEnumerable<CellData> CellsOf(Area a)
        {
            for (var r = a.R1; r <= a.R2; r++)
                for (var c = a.C1; c <= a.C2; c++)
                    yield return Sheet.Peek(r, c);
        }

        // ---------------- values ----------------

        private object Read(Func<CellData, object> read)
        {
            var a = First;
            if (a.Count == 1) return read(Sheet.Peek(a.R1, a.C1));
            var result = Array.CreateInstance(typeof(object), new[] { a.Rows, a.Cols }, new[] { 1, 1 });
            for (var r = a.R1; r <= a.R2; r++)
                for (var c = a.C1; c <= a.C2; c++)
                    result.SetValue(read(Sheet.Peek(r, c)), r - a.R1 + 1, c - a.C1 + 1);
            return result;
        }

        /// <summary>Writes (through Value, Value2 or Formula alike) a single value to every cell, or an array (1-D as a row, 2-D any base) cell by cell;
        /// cells beyond the array get #N/A, as in Excel.</summary>
        private void Write(object value)
        {
            var changed = new List<(int r, int c)>();
            foreach (var a in AreaList)
            {
                if (value is Array arr && (arr.Rank == 1 || arr.Rank == 2))
                {
                    int rows = arr.Rank == 2 ? arr.GetLength(0) : 1, cols = arr.Rank == 2 ? arr.GetLength(1) : arr.GetLength(0);
                    int rb = arr.Rank == 2 ? arr.GetLowerBound(0) : 0, cb = arr.GetLowerBound(arr.Rank - 1);
                    for (var r = a.R1; r <= a.R2; r++)
                        for (var c = a.C1; c <= a.C2; c++)
                        {
                            int i = r - a.R1, j = c - a.C1;
                            // A single row or column is repeated across the other dimension.
                            if (rows == 1) i = 0;
                            if (cols == 1) j = 0;
                            object v = i < rows && j < cols
                                ? (arr.Rank == 2 ? arr.GetValue(rb + i, cb + j) : arr.GetValue(cb + j))
                                : CellError.NA;
                            SetCell(r, c, v, 0, 0);
                            changed.Add((r, c));
                        }
                }
                else if (a.Count > LargeArea && CellValues.IsMissing(value))
                {
                    foreach (var kv in Sheet.StoredIn(a).ToList()) { kv.Value.Value = null; kv.Value.Formula = null; }
                }
                else
                {
                    for (var r = a.R1; r <= a.R2; r++)
                        for (var c = a.C1; c <= a.C2; c++)
                        {
                            SetCell(r, c, value, r - a.R1, c - a.C1);
                            changed.Add((r, c));
                        }
                }
            }
            Sheet.AfterWrite(changed);
        }

        /// <summary>One cell: a formula (text starting with "=") is kept as text, with its relative references moved by
        /// (dr, dc) from the first cell as Excel fills a formula over a range; anything else is stored as a constant.</summary>
        private void SetCell(int r, int c, object value, int dr, int dc)
        {
            var cell = Sheet.Get(r, c);
            var stored = CellValues.ToStored(value, cell.NumberFormat, out var formula);
            if (formula != null)
            {
                cell.Formula = A1.ShiftFormula(formula, dr, dc);
                cell.Value = null;
                return;
            }
            cell.Formula = null;
            cell.Value = stored;
            if (stored is DateTime dt && cell.NumberFormat == "General")
                cell.NumberFormat = dt.TimeOfDay == TimeSpan.Zero ? "m/d/yyyy" : "m/d/yyyy h:mm";
        }

        public object Value
        {
            get => Read(CellValues.ToValue);
            set => Write(value);
        }

        public object Value2
        {
            get => Read(CellValues.ToValue2);
            set => Write(value);
        }

        public object Text => Shared(CellValues.ToText);

        public object Formula
        {
            get => Read(CellValues.ToFormula);
            set => Write(value);
        }

        public object HasFormula => Shared(c => (object)(c.Formula != null));

        /// <summary>One format for all cells, or an array of formats cell by cell ("" is General); reads null when the cells differ.</summary>
        public object NumberFormat
        {
            get => Shared(c => c.NumberFormat);
            set
            {
                if (value is Array formats && formats.Rank == 2)
                {
                    var a = First;
                    int rb = formats.GetLowerBound(0), cb = formats.GetLowerBound(1);
                    for (var i = 0; i < Math.Min(a.Rows, formats.GetLength(0)); i++)
                        for (var j = 0; j < Math.Min(a.Cols, formats.GetLength(1)); j++)
                            Sheet.Get(a.R1 + i, a.C1 + j).NumberFormat = FormatText(formats.GetValue(rb + i, cb + j));
                    return;
                }
                var f = FormatText(value);
                Edit(c => c.NumberFormat = f, true);
            }
        }

        private static string FormatText(object value)
        {
            var f = Convert.ToString(value, CultureInfo.InvariantCulture);
            return string.IsNullOrEmpty(f) ? "General" : f;
        }

        public object NumberFormatLocal { get => NumberFormat; set => NumberFormat = value; }

        // ---------------- shape and position ----------------

        public int Row => First.R1;
        public int Column => First.C1;

        public int Count
        {
            get
            {
                switch (Kind)
                {
                    case RangeKind.Rows: return First.Rows;
                    case RangeKind.Columns: return First.Cols;
                    default: return (int)Math.Min(int.MaxValue, AreaList.Sum(a => a.Count));
                }
            }
        }

        public object CountLarge => Kind == RangeKind.Cells ? AreaList.Sum(a => a.Count) : (long)Count;

        public Range Cells => new Range(Sheet, AreaList, RangeKind.Cells);
        public Range Rows => new Range(Sheet, AreaList, RangeKind.Rows);
        public Range Columns => new Range(Sheet, AreaList, RangeKind.Columns);

        private static int Index(object o, string what)
        {
            if (o is string s)
            {
                if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n)) return n;
                if (what == "column") return A1.ColumnNumber(s);
            }
            return Convert.ToInt32(o, CultureInfo.InvariantCulture);
        }

        private Range CellAt(int r, int c)
        {
            if (r < 1 || r > A1.MaxRows || c < 1 || c > A1.MaxCols) throw A1.Fail("The cell index is outside the sheet.");
            return new Range(Sheet, new Area(r, c, r, c));
        }

        /// <summary>Cells[row, column]: relative to the top-left cell, and may lie outside the range.</summary>
        [System.Runtime.CompilerServices.IndexerName("_Default")]
        public Range this[object RowIndex, object ColumnIndex]
        {
            get
            {
                var a = First;
                return CellAt(a.R1 + Index(RowIndex, "row") - 1, a.C1 + Index(ColumnIndex, "column") - 1);
            }
        }

        public Range Resize(object RowSize = null, object ColumnSize = null)
        {
            var a = First;
            var rows = CellValues.IsMissing(RowSize) ? a.Rows : Convert.ToInt32(RowSize, CultureInfo.InvariantCulture);
            var cols = CellValues.IsMissing(ColumnSize) ? a.Cols : Convert.ToInt32(ColumnSize, CultureInfo.InvariantCulture);
            if (rows < 1 || cols < 1 || a.R1 + rows - 1 > A1.MaxRows || a.C1 + cols - 1 > A1.MaxCols) throw A1.Fail("Resize failed.");
            return new Range(Sheet, new Area(a.R1, a.C1, a.R1 + rows - 1, a.C1 + cols - 1));
        }

        // ---------------- address ----------------

        public string Address => get_Address();

        public string get_Address(object RowAbsolute = null, object ColumnAbsolute = null, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1,
            object External = null, object RelativeTo = null)
        {
            var absRow = CellValues.IsMissing(RowAbsolute) || Convert.ToBoolean(RowAbsolute);
            var absCol = CellValues.IsMissing(ColumnAbsolute) || Convert.ToBoolean(ColumnAbsolute);
            var text = string.Join(",", AreaList.Select(a => A1.AreaA1(a, absRow, absCol)));
            if (!CellValues.IsMissing(External) && Convert.ToBoolean(External))
                text = A1.QuoteSheet("[" + Sheet.Workbook.Name + "]" + Sheet.Name) + "!" + text;
            return text;
        }

        // ---------------- clearing, deleting, copying ----------------

        public object Clear()
        {
            Edit(c => { c.Value = null; c.Formula = null; c.CommentText = null; c.ClearFormats(); }, true);
            return true;
        }

        public object ClearContents()
        {
            Write(null);
            return true;
        }

        public object ClearFormats()
        {
            Edit(c => c.ClearFormats(), true);
            return true;
        }

        public void ClearComments() => Edit(c => c.CommentText = null, false);

        /// <summary>Copies to Destination's top-left cell, or onto the application's clipboard.</summary>
        public object Copy(object Destination = null)
        {
            if (Destination is Range dest) PasteFrom(this, dest, XlPasteType.xlPasteAll);
            else Sheet.Workbook.State.Clipboard = this;
            return true;
        }

        /// <summary>Pastes the clipboard's cells at this range's top-left cell: everything, the values or the formats.</summary>
        public object PasteSpecial(XlPasteType Paste = XlPasteType.xlPasteAll, XlPasteSpecialOperation Operation = XlPasteSpecialOperation.xlPasteSpecialOperationNone,
            object SkipBlanks = null, object Transpose = null)
        {
            PasteFrom(Sheet.Workbook.State.Clipboard ?? throw A1.Fail("PasteSpecial method of Range class failed"), this, Paste);
            return true;
        }

        /// <summary>Copies cell by cell; formulas move their relative references with them, as in Excel.</summary>
        private static void PasteFrom(Range source, Range dest, XlPasteType type)
        {
            var a = source.First;
            var copies = new List<(int dr, int dc, CellData cell)>();
            for (var r = a.R1; r <= a.R2; r++)
                for (var c = a.C1; c <= a.C2; c++)
                    copies.Add((r - a.R1, c - a.C1, source.Sheet.Peek(r, c).Clone()));
            var origin = dest.First;
            var changed = new List<(int, int)>();
            foreach (var (dr, dc, s) in copies)
            {
                int r = origin.R1 + dr, c = origin.C1 + dc;
                if (r > A1.MaxRows || c > A1.MaxCols) continue;
                var cell = dest.Sheet.Get(r, c);
                if (type != XlPasteType.xlPasteFormats)
                {
                    cell.Value = s.Value;
                    cell.Formula = type == XlPasteType.xlPasteValues ? null : A1.ShiftFormula(s.Formula, origin.R1 - a.R1, origin.C1 - a.C1);
                    changed.Add((r, c));
                }
                if (type != XlPasteType.xlPasteValues) cell.CopyFormatFrom(s);
                if (type == XlPasteType.xlPasteAll) cell.CommentText = s.CommentText;
            }
            dest.Sheet.AfterWrite(changed);
        }

        // ---------------- find ----------------

        /// <summary>Excel's Find: searches the range's filled cells after (or before) the After cell, wrapping around;
        /// What may hold * and ? wildcards. LookIn (xlFormulas -4123 or xlValues -4163), LookAt (xlWhole 1 or xlPart 2),
        /// SearchOrder and MatchCase are kept for FindNext, as Excel keeps them.</summary>
        public Range Find(object What, object After = null, object LookIn = null, object LookAt = null, object SearchOrder = null,
            object SearchDirection = null, object MatchCase = null, object MatchByte = null, object SearchFormat = null)
        {
            var st = Sheet.Workbook.State;
            st.FindWhat = What;
            if (!CellValues.IsMissing(LookIn)) st.FindInValues = Convert.ToInt32(LookIn) == -4163;
            if (!CellValues.IsMissing(LookAt)) st.FindWhole = Convert.ToInt32(LookAt) == 1;
            if (!CellValues.IsMissing(SearchOrder)) st.FindByColumns = Convert.ToInt32(SearchOrder) == (int)XlSearchOrder.xlByColumns;
            if (!CellValues.IsMissing(MatchCase)) st.FindMatchCase = Convert.ToBoolean(MatchCase);
            var previous = !CellValues.IsMissing(SearchDirection) && Convert.ToInt32(SearchDirection) == (int)XlSearchDirection.xlPrevious;
            return Search(After as Range, previous);
        }

        public Range FindNext(object After = null) => Search(After as Range, false);

        private Range Search(Range after, bool previous)
        {
            var st = Sheet.Workbook.State;
            if (CellValues.IsMissing(st.FindWhat)) return null;
            var what = st.FindWhat as string ?? CellValues.ToText(new CellData { Value = CellValues.ToStored(st.FindWhat, "General", out _) });
            long Order(int r, int c) => st.FindByColumns ? ((long)c << 21) | (uint)r : ((long)r << 20) | (uint)c;

            var candidates = new List<(long order, int r, int c)>();
            var seen = new HashSet<long>();
            foreach (var a in AreaList)
                foreach (var kv in Sheet.StoredIn(a))
                {
                    var cell = kv.Value;
                    if (cell.IsBlank || !seen.Add(kv.Key)) continue;
                    var text = st.FindInValues ? CellValues.ToText(cell) : CellValues.ToFormula(cell);
                    if (!CellValues.Like(text, what, st.FindWhole, st.FindMatchCase)) continue;
                    var (r, c) = Worksheet.Unkey(kv.Key);
                    candidates.Add((Order(r, c), r, c));
                }
            if (candidates.Count == 0) return null;
            candidates.Sort((x, y) => x.order.CompareTo(y.order));
            var start = after != null ? Order(after.Row, after.Column) : Order(First.R1, First.C1);
            var hit = previous
                ? candidates.Where(x => x.order < start).DefaultIfEmpty(candidates[candidates.Count - 1]).Last()
                : candidates.Where(x => x.order > start).DefaultIfEmpty(candidates[0]).First();
            return CellAt(hit.r, hit.c);
        }

        /// <summary>The formula cells of the range as rectangular areas; none found is an error, as in Excel.</summary>
        public Range SpecialCells(XlCellType Type, object Value = null)
        {
            var found = new List<Area>();
            foreach (var a in AreaList)
                foreach (var kv in Sheet.StoredIn(a))
                {
                    if (kv.Value.Formula == null) continue;
                    var (r, c) = Worksheet.Unkey(kv.Key);
                    var last = found.Count - 1;
                    if (last >= 0 && found[last].R1 == r && found[last].C2 == c - 1) found[last] = new Area(r, found[last].C1, r, c);
                    else found.Add(new Area(r, c, r, c));
                }
            if (found.Count == 0) throw A1.Fail("No cells were found.");
            // Then stack runs of the same columns on consecutive rows into blocks.
            var blocks = new List<Area>();
            foreach (var run in found)
            {
                var i = blocks.FindIndex(b => b.C1 == run.C1 && b.C2 == run.C2 && b.R2 == run.R1 - 1);
                if (i >= 0) blocks[i] = new Area(blocks[i].R1, run.C1, run.R2, run.C2); else blocks.Add(run);
            }
            return new Range(Sheet, blocks.ToArray());
        }

        // ---------------- selection ----------------

        /// <summary>Selects the range; as in Excel its sheet must be the active one.</summary>
        public object Select()
        {
            if (Sheet.Workbook.ActiveSheetInternal != Sheet) throw A1.Fail("Select method of Range class failed");
            Sheet.Workbook.State.SetSelection(Sheet, this, this.CellAt(First.R1, First.C1));
            return true;
        }

        /// <summary>Marks the cells for recalculation; under automatic calculation they are recalculated at once.</summary>
        public void Dirty()
        {
            if (Sheet.Workbook.State.Calculation != XlCalculation.xlCalculationManual) Sheet.CalculateIn(AreaList);
        }

        public object Calculate()
        {
            Sheet.CalculateIn(AreaList);
            return true;
        }

        // ---------------- formats ----------------

        public Interior Interior => new Interior(this);
        public Font Font => new Font(this);
        public Borders Borders => new Borders(this);

        public object HorizontalAlignment
        {
            get => Shared(c => c.HorizontalAlignment);
            set { var v = value is Enum ? (object)Convert.ToInt32(value) : value; Edit(c => c.HorizontalAlignment = v, true); }
        }

        /// <summary>Wrapping text with line breaks makes its row taller, as Excel's row auto-fit does.</summary>
        public object WrapText
        {
            get => Shared(c => c.WrapText);
            set
            {
                var wrap = Convert.ToBoolean(value);
                Edit(c => c.WrapText = wrap, true);
                if (!wrap) return;
                foreach (var a in AreaList)
                    foreach (var kv in Sheet.StoredIn(a))
                    {
                        var lines = CellValues.ToText(kv.Value).Split('\n').Length;
                        var row = Worksheet.Unkey(kv.Key).r;
                        if (lines > 1) Sheet.RowHeights[row] = Math.Max(Sheet.HeightOf(row), 15 * lines);
                    }
            }
        }

        public object ColumnWidth
        {
            get
            {
                var widths = Enumerable.Range(First.C1, First.Cols).Select(Sheet.WidthOf).Distinct().ToList();
                return widths.Count == 1 ? (object)widths[0] : null;
            }
            set
            {
                var w = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                foreach (var a in AreaList) for (var c = a.C1; c <= a.C2; c++) Sheet.ColumnWidths[c] = w;
            }
        }

        /// <summary>True when every row has the standard height; setting true gives them back the standard height.</summary>
        public object UseStandardHeight
        {
            get => !Sheet.RowHeights.Keys.Any(r => AreaList.Any(a => r >= a.R1 && r <= a.R2));
            set
            {
                if (!Convert.ToBoolean(value)) return;
                foreach (var r in Sheet.RowHeights.Keys.Where(r => AreaList.Any(a => r >= a.R1 && r <= a.R2)).ToList()) Sheet.RowHeights.Remove(r);
            }
        }

        /// <summary>Fits each column to the longest display text within the range (about one width unit a character).</summary>
        public object AutoFit()
        {
            foreach (var a in AreaList)
                for (var c = a.C1; c <= a.C2; c++)
                {
                    var longest = Sheet.StoredIn(new Area(a.R1, c, a.R2, c)).Select(kv => CellValues.ToText(kv.Value).Length).DefaultIfEmpty(0).Max();
                    if (longest > 0) Sheet.ColumnWidths[c] = longest + 0.71; else Sheet.ColumnWidths.Remove(c);
                }
            return true;
        }

        // ---------------- comments ----------------

        public Comment Comment => TopLeft.CommentText != null ? new Comment(CellAt(First.R1, First.C1)) : null;

        /// <summary>Adds a comment to the top-left cell; a cell that already has one refuses, as in Excel.</summary>
        public Comment AddComment(object Text = null)
        {
            var cell = Sheet.Get(First.R1, First.C1);
            if (cell.CommentText != null) throw A1.Fail("AddComment method of Range class failed");
            cell.CommentText = CellValues.IsMissing(Text) ? "" : Convert.ToString(Text, CultureInfo.CurrentCulture);
            return new Comment(CellAt(First.R1, First.C1));
        }

        // ---------------- enumeration ----------------

        public IEnumerator GetEnumerator()
        {
            switch (Kind)
            {
                case RangeKind.Rows:
                    foreach (var a in AreaList) for (var r = a.R1; r <= a.R2; r++) yield return new Range(Sheet, new Area(r, a.C1, r, a.C2), RangeKind.Rows);
                    break;
                case RangeKind.Columns:
                    foreach (var a in AreaList) for (var c = a.C1; c <= a.C2; c++) yield return new Range(Sheet, new Area(a.R1, c, a.R2, c), RangeKind.Columns);
                    break;
                default:
                    foreach (var (r, c) in Positions()) yield return new Range(Sheet, new Area(r, c, r, c));
                    break;
            }
        }
    }
}
