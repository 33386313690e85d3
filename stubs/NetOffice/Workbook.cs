// Stand-in for NetOffice ExcelApi Workbooks/Workbook, Sheets/Worksheet, Names/Name and CustomProperties: in-memory workbooks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using NetOffice.ExcelApi.Enums;

namespace NetOffice.ExcelApi
{
    public class Workbooks : COMObject, IEnumerable<Workbook>
    {
        private readonly AppState _state;
        internal Workbooks(Application app) : base(null, null) { _state = app.State; }

        /// <summary>A new workbook "BookN" with one sheet; it becomes the active one.</summary>
        public Workbook Add(object Template = null)
        {
            var book = new Workbook(_state, "Book" + (++_state.BookCounter), null);
            _state.Books.Add(book);
            _state.ActivateWorkbook(book);
            return book;
        }

        /// <summary>Opens a workbook: an open one of that path is activated; a .csv file is read into its sheet; any
        /// other file opens as an empty workbook of that name.</summary>
        public Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null)
        {
            var full = Path.GetFullPath(Filename);
            var open = _state.Books.FirstOrDefault(b => string.Equals(b.FullName, full, StringComparison.OrdinalIgnoreCase));
            if (open != null) { _state.ActivateWorkbook(open); return open; }
            if (!File.Exists(full)) throw A1.Fail("'" + Filename + "' could not be found.");
            var book = new Workbook(_state, Path.GetFileName(full), full);
            if (full.EndsWith(".csv", StringComparison.OrdinalIgnoreCase))
            {
                var sheet = book.SheetList[0];
                sheet.NameInternal = Path.GetFileNameWithoutExtension(full);
                var lines = File.ReadAllLines(full);
                for (var r = 0; r < lines.Length; r++)
                {
                    var fields = lines[r].Split(',');
                    for (var c = 0; c < fields.Length; c++)
                        if (fields[c].Length > 0) sheet.Cells[r + 1, c + 1].Value2 = fields[c].Trim('"');
                }
            }
            book.Saved = true;
            _state.Books.Add(book);
            _state.Raise(a => a.OnWorkbookOpen(book));
            _state.ActivateWorkbook(book);
            return book;
        }

        public IEnumerator<Workbook> GetEnumerator() => _state.Books.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The workbook interface that callers cast to.</summary>
    public abstract class _Workbook : COMObject
    {
        internal _Workbook() : base(null, null) { }
        public abstract object ActiveSheet { get; }
    }

    public class Workbook : _Workbook
    {
        internal readonly AppState State;
        internal readonly List<Worksheet> SheetList = new List<Worksheet>();
        internal readonly List<Name> NameList = new List<Name>();
        internal Worksheet ActiveSheetInternal;
        internal int SheetCounter;
        private string _fullName;

        internal Workbook(AppState state, string name, string fullName)
        {
            State = state;
            Name = name;
            _fullName = fullName;
            var first = new Worksheet(this, "Sheet" + (++SheetCounter));
            SheetList.Add(first);
            ActiveSheetInternal = first;
        }

        internal Application App => State.Wrapper;
        internal string FullName => _fullName;
        public string Name { get; }
        public bool Saved { get; set; } = true;
        public Sheets Worksheets => new Sheets(this);
        public Names Names => new Names(this);
        public override object ActiveSheet => ActiveSheetInternal;

        public void Activate() => State.ActivateWorkbook(this);

        /// <summary>Closes unless a WorkbookBeforeClose handler cancels; the next workbook becomes active.</summary>
        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
            var cancel = false;
            State.Raise(a => a.OnWorkbookBeforeClose(this, ref cancel));
            if (cancel) return;
            if (!CellValues.IsMissing(SaveChanges) && Convert.ToBoolean(SaveChanges)) Save();
            var wasActive = State.ActiveBook == this;
            State.Books.Remove(this);
            if (wasActive)
            {
                State.ActiveBook = null;
                if (State.Books.Count > 0) State.ActivateWorkbook(State.Books[State.Books.Count - 1]);
            }
        }

        /// <summary>Saves unless a WorkbookBeforeSave handler cancels; the in-memory workbook is then marked saved.</summary>
        public void Save()
        {
            var cancel = false;
            State.Raise(a => a.OnWorkbookBeforeSave(this, false, ref cancel));
            if (!cancel) Saved = true;
        }

        internal Worksheet FindSheet(string name) =>
            SheetList.FirstOrDefault(s => s.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
    }

    public class Sheets : COMObject, IEnumerable<object>
    {
        private readonly Workbook _book;
        internal Sheets(Workbook book) : base(null, null) { _book = book; }

        /// <summary>By 1-based position or by name; a missing one is COM's "subscript out of range".</summary>
        public object this[object index]
        {
            get
            {
                var sheet = index is string name ? _book.FindSheet(name)
                    : _book.SheetList.ElementAtOrDefault(Convert.ToInt32(index, CultureInfo.InvariantCulture) - 1);
                return sheet ?? throw new System.Runtime.InteropServices.COMException("Subscript out of range", unchecked((int)0x8002000B));
            }
        }

        /// <summary>Adds Count new sheets "SheetN" before Before, after After, or else before the active sheet; the last one becomes active.</summary>
        public object Add(object Before = null, object After = null, object Count = null, object Type = null)
        {
            var n = CellValues.IsMissing(Count) ? 1 : Convert.ToInt32(Count, CultureInfo.InvariantCulture);
            Worksheet added = null;
            for (var i = 0; i < n; i++)
            {
                string name;
                do name = "Sheet" + (++_book.SheetCounter); while (_book.FindSheet(name) != null);
                added = new Worksheet(_book, name);
                int at;
                if (Before is Worksheet b) at = _book.SheetList.IndexOf(b);
                else if (After is Worksheet a) at = _book.SheetList.IndexOf(a) + 1;
                else at = Math.Max(0, _book.SheetList.IndexOf(_book.ActiveSheetInternal));
                _book.SheetList.Insert(Math.Max(0, Math.Min(at, _book.SheetList.Count)), added);
                _book.Saved = false;
            }
            added?.Activate();
            return added;
        }

        public IEnumerator<object> GetEnumerator() => _book.SheetList.Cast<object>().ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Worksheet : COMObject
    {
        internal readonly Workbook Workbook;
        internal readonly Dictionary<long, CellData> Store = new Dictionary<long, CellData>();
        internal readonly List<(Area area, Action<CellData> apply)> Layers = new List<(Area, Action<CellData>)>();
        internal readonly Dictionary<int, double> ColumnWidths = new Dictionary<int, double>();
        internal readonly Dictionary<int, double> RowHeights = new Dictionary<int, double>();
        internal readonly List<CustomProperty> Properties = new List<CustomProperty>();
        internal Range Selection;
        internal Area ActiveCellArea = new Area(1, 1, 1, 1);
        internal string NameInternal;
        private XlSheetVisibility _visible = XlSheetVisibility.xlSheetVisible;

        internal Worksheet(Workbook book, string name) : base(null, null)
        {
            Workbook = book;
            NameInternal = name;
            Selection = new Range(this, new Area(1, 1, 1, 1));
        }

        internal Application App => Workbook.App;
        public Workbook Parent => Workbook;

        /// <summary>The sheet name; Excel's rules hold: 1-31 characters, none of : \ / ? * [ ], and unique in the workbook.</summary>
        public string Name
        {
            get => NameInternal;
            set
            {
                if (string.IsNullOrEmpty(value) || value.Length > 31 || value.IndexOfAny(new[] { ':', '\\', '/', '?', '*', '[', ']' }) >= 0 || value.StartsWith("'") || value.EndsWith("'"))
                    throw A1.Fail("You typed an invalid name for a sheet.");
                var other = Workbook.FindSheet(value);
                if (other != null && other != this) throw A1.Fail("That name is already taken. Try a different one.");
                NameInternal = value;
                Workbook.Saved = false;
            }
        }

        public XlSheetVisibility Visible
        {
            get => _visible;
            set
            {
                if (value != XlSheetVisibility.xlSheetVisible && Workbook.SheetList.Count(s => s != this && s._visible == XlSheetVisibility.xlSheetVisible) == 0)
                    throw A1.Fail("A workbook must contain at least one visible worksheet.");
                _visible = value;
                if (value != XlSheetVisibility.xlSheetVisible && Workbook.ActiveSheetInternal == this)
                {
                    var index = Workbook.SheetList.IndexOf(this);
                    Workbook.State.ActivateSheet(Workbook.SheetList.Skip(index + 1).Concat(Workbook.SheetList.Take(index).Reverse())
                        .First(s => s._visible == XlSheetVisibility.xlSheetVisible));
                }
            }
        }

        public bool EnableCalculation { get; set; } = true;

        public Range Cells => new Range(this, new Area(1, 1, A1.MaxRows, A1.MaxCols));
        public Range UsedRange => new Range(this, UsedArea);
        public CustomProperties CustomProperties => new CustomProperties(this);

        /// <summary>Range("A1"), Range("A1:B2"), Range("A1", "C3"), Range(cell, cell), a list "A1,C3", or a defined name.</summary>
        public Range Range(object Cell1, object Cell2 = null)
        {
            var first = Resolve(Cell1);
            if (CellValues.IsMissing(Cell2)) return first;
            var second = Resolve(Cell2);
            if (first.Sheet != second.Sheet) throw A1.Fail("Method 'Range' of object '_Worksheet' failed");
            return new Range(this, Area.Union(first.First, second.First));
        }

        public Range get_Range(object Cell1, object Cell2 = null) => Range(Cell1, Cell2);

        private Range Resolve(object cell)
        {
            if (cell is Range r)
            {
                if (r.Sheet != this) throw A1.Fail("Method 'Range' of object '_Worksheet' failed");
                return r;
            }
            var text = Convert.ToString(cell, CultureInfo.InvariantCulture) ?? "";
            var areas = new List<Area>();
            foreach (var part in text.Split(','))
            {
                var rest = A1.SplitSheet(part.Trim(), out var sheetName, out _);
                if (sheetName != null && !sheetName.Equals(Name, StringComparison.OrdinalIgnoreCase)) throw A1.Fail("Method 'Range' of object '_Worksheet' failed");
                if (A1.TryParseArea(rest, out var area)) { areas.Add(area); continue; }
                var name = Workbook.NameList.FirstOrDefault(n => n.Name.Equals(rest, StringComparison.OrdinalIgnoreCase));
                var target = name?.TryRange();
                if (target == null || target.Sheet != this) throw A1.Fail("Method 'Range' of object '_Worksheet' failed");
                areas.AddRange(target.AreaList);
            }
            if (areas.Count == 0) throw A1.Fail("Method 'Range' of object '_Worksheet' failed");
            return new Range(this, areas.ToArray());
        }

        /// <summary>Makes this the active sheet of its workbook, and the workbook the active one; hidden sheets refuse.</summary>
        public void Activate()
        {
            if (_visible != XlSheetVisibility.xlSheetVisible) throw A1.Fail("Activate method of Worksheet class failed");
            Workbook.State.ActivateSheet(this);
        }

        /// <summary>Recalculates the formulas of the sheet through the formula evaluator.</summary>
        public void Calculate() => CalculateIn(new[] { UsedArea });

        // ---------------- cell store (for Range) ----------------

        internal static long Key(int r, int c) => ((long)r << 16) | (uint)c;
        internal static (int r, int c) Unkey(long key) => ((int)(key >> 16), (int)(key & 0xFFFF));

        internal CellData Peek(int r, int c)
        {
            if (Store.TryGetValue(Key(r, c), out var cell)) return cell;
            if (Layers.Count == 0 || !Layers.Any(l => l.area.Contains(r, c))) return CellData.Blank;
            cell = new CellData();
            foreach (var l in Layers) if (l.area.Contains(r, c)) l.apply(cell);
            return cell;
        }

        internal CellData Get(int r, int c)
        {
            var key = Key(r, c);
            if (Store.TryGetValue(key, out var cell)) return cell;
            cell = new CellData();
            foreach (var l in Layers) if (l.area.Contains(r, c)) l.apply(cell);
            Store[key] = cell;
            return cell;
        }

        /// <summary>The stored cells inside an area, row by row.</summary>
        internal IEnumerable<KeyValuePair<long, CellData>> StoredIn(Area a)
        {
            if (a.Count <= Store.Count)
            {
                var list = new List<KeyValuePair<long, CellData>>();
                for (var r = a.R1; r <= a.R2; r++)
                    for (var c = a.C1; c <= a.C2; c++)
                        if (Store.TryGetValue(Key(r, c), out var cell)) list.Add(new KeyValuePair<long, CellData>(Key(r, c), cell));
                return list;
            }
            return Store.Where(kv => { var (r, c) = Unkey(kv.Key); return a.Contains(r, c); }).OrderBy(kv => kv.Key).ToList();
        }

        /// <summary>The smallest rectangle holding every stored cell (A1 for an empty sheet).</summary>
        internal Area UsedArea
        {
            get
            {
                if (Store.Count == 0) return new Area(1, 1, 1, 1);
                int r1 = int.MaxValue, c1 = int.MaxValue, r2 = 0, c2 = 0;
                foreach (var key in Store.Keys)
                {
                    var (r, c) = Unkey(key);
                    r1 = Math.Min(r1, r); c1 = Math.Min(c1, c); r2 = Math.Max(r2, r); c2 = Math.Max(c2, c);
                }
                return new Area(r1, c1, r2, c2);
            }
        }

        internal double WidthOf(int c) => ColumnWidths.TryGetValue(c, out var w) ? w : 8.43;
        internal double HeightOf(int r) => RowHeights.TryGetValue(r, out var h) ? h : 15;

        /// <summary>After cells were written: the workbook is unsaved, and the formulas among them are calculated.</summary>
        internal void AfterWrite(List<(int r, int c)> changed)
        {
            Workbook.Saved = false;
            CalculateCells(changed.Where(p => Peek(p.r, p.c).Formula != null).ToList());
        }

        internal void CalculateIn(IEnumerable<Area> areas) =>
            CalculateCells(areas.SelectMany(a => StoredIn(a)).Where(kv => kv.Value.Formula != null).Select(kv => Unkey(kv.Key)).ToList());

        /// <summary>Asks the host's evaluator (Application.FormulaEvaluator) for the value of each formula cell; the formulas
        /// stay. Raises SheetCalculate when something was calculated.</summary>
        private void CalculateCells(List<(int r, int c)> cells)
        {
            var evaluator = Application.FormulaEvaluator;
            if (evaluator == null || !EnableCalculation || cells.Count == 0) return;
            foreach (var (r, c) in cells)
            {
                var formula = Peek(r, c).Formula;
                var result = evaluator(new Range(this, new Area(r, c, r, c)), formula);
                if (result is Array arr && arr.Length > 0)
                    result = arr.Rank == 2 ? arr.GetValue(arr.GetLowerBound(0), arr.GetLowerBound(1)) : arr.GetValue(arr.GetLowerBound(0));
                var cell = Get(r, c);
                if (cell.Formula != formula) continue;   // the evaluation itself wrote over the cell
                cell.Value = result is string s ? (s.Length == 0 ? null : s) : CellValues.ToStored(result, "General", out _);
            }
            Workbook.State.Raise(app => app.OnSheetCalculate(this));
        }
    }

    public class Names : COMObject, IEnumerable<Name>
    {
        private readonly Workbook _book;
        internal Names(Workbook book) : base(null, null) { _book = book; }

        /// <summary>Defines (or redefines) a name; RefersTo is a Range or a formula text ("=Sheet1!$A$1"); other text is a constant.</summary>
        public Name Add(object Name, object RefersTo)
        {
            var name = Convert.ToString(Name, CultureInfo.InvariantCulture);
            if (string.IsNullOrEmpty(name) || !Regex.IsMatch(name, @"^[A-Za-z_\\][A-Za-z0-9_.\\]*$") || A1.TryParseCell(name, out _, out _))
                throw A1.Fail("The name that you entered is not valid.");
            string refersTo;
            if (RefersTo is Range r) refersTo = "=" + A1.QuoteSheet(r.Sheet.Name) + "!" + r.get_Address();
            else
            {
                var text = Convert.ToString(RefersTo, CultureInfo.InvariantCulture) ?? "";
                refersTo = text.StartsWith("=") ? text : CellValues.IsNumber(RefersTo) ? "=" + text : "=\"" + text + "\"";
            }
            var existing = _book.NameList.FirstOrDefault(n => n.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (existing == null) _book.NameList.Add(existing = new Name(_book, name));
            existing.RefersTo = refersTo;
            _book.Saved = false;
            return existing;
        }

        /// <summary>The names in alphabetical order, as Excel lists them.</summary>
        public IEnumerator<Name> GetEnumerator() => _book.NameList.OrderBy(n => n.Name, StringComparer.OrdinalIgnoreCase).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Holds what a defined name is called: the Name class cannot declare a member of its own name.</summary>
    public class NameBase : COMObject
    {
        internal NameBase(string name) : base(null, null) { Name = name; }
        public string Name { get; }
    }

    public class Name : NameBase
    {
        private readonly Workbook _book;
        internal string RefersTo;

        internal Name(Workbook book, string name) : base(name) { _book = book; }

        /// <summary>The cells the name refers to; a name that refers to no cells is an error.</summary>
        public Range RefersToRange => TryRange() ?? throw A1.Fail("Application-defined or object-defined error");

        internal Range TryRange()
        {
            if (string.IsNullOrEmpty(RefersTo) || !RefersTo.StartsWith("=")) return null;
            var rest = A1.SplitSheet(RefersTo.Substring(1), out var sheetName, out _);
            var sheet = sheetName != null ? _book.FindSheet(sheetName) : null;
            if (sheet == null || !A1.TryParseArea(rest, out var area)) return null;
            return new Range(sheet, area);
        }
    }

    public class CustomProperties : COMObject, IEnumerable<CustomProperty>
    {
        private readonly Worksheet _sheet;
        internal CustomProperties(Worksheet sheet) : base(null, null) { _sheet = sheet; }

        public IEnumerator<CustomProperty> GetEnumerator() => _sheet.Properties.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public CustomProperty Add(string Name, object Value)
        {
            var p = new CustomProperty(Name) { Value = Value };
            _sheet.Properties.Add(p);
            _sheet.Workbook.Saved = false;
            return p;
        }
    }

    public class CustomProperty : COMObject
    {
        internal CustomProperty(string name) : base(null, null) { Name = name; }
        public string Name { get; }
        public object Value { get; set; }
    }
}
