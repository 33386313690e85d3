// Stand-in for NetOffice ExcelApi Application (its events, settings, International, RTD, Dialogs) over in-memory workbooks.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using NetOffice.ExcelApi.Enums;
using NetOffice.OfficeApi;

namespace NetOffice.ExcelApi
{
    public delegate void Application_WorkbookOpenEventHandler(Workbook Wb);
    public delegate void Application_WorkbookActivateEventHandler(Workbook Wb);
    public delegate void Application_WorkbookBeforeCloseEventHandler(Workbook Wb, ref bool Cancel);
    public delegate void Application_WorkbookBeforeSaveEventHandler(Workbook Wb, bool SaveAsUI, ref bool Cancel);
    public delegate void Application_SheetActivateEventHandler(COMObject Sh);
    public delegate void Application_SheetSelectionChangeEventHandler(COMObject Sh, Range Target);
    public delegate void Application_SheetCalculateEventHandler(COMObject Sh);

    /// <summary>The state of one Excel instance, shared by every Application wrapper made over it.</summary>
    internal sealed class AppState
    {
        public readonly List<Application> Wrappers = new List<Application>();
        public readonly List<Workbook> Books = new List<Workbook>();
        public Workbook ActiveBook;
        public int BookCounter;
        public Range Clipboard;
        public object FindWhat;
        public bool FindInValues, FindWhole, FindByColumns, FindMatchCase;
        public bool ScreenUpdating = true, DisplayAlerts = true, Interactive = true;
        public XlCalculation Calculation = XlCalculation.xlCalculationAutomatic;
        public object StatusBar = false;
        public double Left, Top = 0, Width = 1024, Height = 768;
        public readonly RTD Rtd = new RTD();
        public CommandBars CommandBars;

        public Application Wrapper => Wrappers.LastOrDefault(w => !w.IsDisposed) ?? Wrappers.LastOrDefault();

        /// <summary>Raises an event on every wrapper, unless NetOffice.Settings.EnableEvents is off.</summary>
        public void Raise(Action<Application> raise)
        {
            if (!Settings.EnableEvents) return;
            foreach (var w in Wrappers.ToList()) if (!w.IsDisposed) raise(w);
        }

        public void ActivateWorkbook(Workbook book)
        {
            if (ActiveBook == book) return;
            ActiveBook = book;
            Raise(a => a.OnWorkbookActivate(book));
        }

        public void ActivateSheet(Worksheet sheet)
        {
            ActivateWorkbook(sheet.Workbook);
            if (sheet.Workbook.ActiveSheetInternal == sheet) return;
            sheet.Workbook.ActiveSheetInternal = sheet;
            Raise(a => a.OnSheetActivate(sheet));
        }

        /// <summary>Selects cells; SheetSelectionChange is raised when the selection changed.</summary>
        public void SetSelection(Worksheet sheet, Range selection, Range activeCell)
        {
            var changed = sheet.Selection == null || sheet.Selection.Address != selection.Address;
            sheet.Selection = selection;
            sheet.ActiveCellArea = activeCell.First;
            if (changed) Raise(a => a.OnSheetSelectionChange(sheet, selection));
        }
    }

    public class Application : COMObject
    {
        internal readonly AppState State;
        private static readonly List<AppState> Instances = new List<AppState>();

        /// <summary>Hook for the host that stands in for Excel's calculation: given a formula cell and its formula text,
        /// returns the cell's value. Called when a formula is entered and on Calculate; without it formulas keep no value.</summary>
        public static Func<Range, string, object> FormulaEvaluator { get; set; }

        /// <summary>Hook for the host that runs macros and commands by name (Application.Run).</summary>
        public static Func<string, object[], object> MacroRunner { get; set; }

        /// <summary>Hook for the host that answers built-in dialogs (Dialog.Show): true for OK. Without it dialogs are cancelled.</summary>
        public static Func<XlBuiltInDialog, object[], bool> DialogHandler { get; set; }

        /// <summary>Hook for the host that answers Application.InputBox: given prompt, title, default and Type, returns the
        /// answer (for Type 8 a Range or its address), or false for Cancel. Without it the box is cancelled.</summary>
        public static Func<string, string, object, int, object> InputBoxHandler { get; set; }

        /// <summary>A new Excel instance with no workbook open.</summary>
        public Application() : this(null, null) { }

        /// <summary>Wraps an instance: over another Application (the host's) it shares that instance's workbooks and events.</summary>
        public Application(COMObject parentObject, object comProxy) : base(parentObject, comProxy)
        {
            State = (comProxy as Application)?.State ?? new AppState();
            State.Wrappers.Add(this);
            lock (Instances)
            {
                Instances.Remove(State);
                Instances.Add(State);
            }
            if (State.CommandBars == null) State.CommandBars = new CommandBars();
        }

        /// <summary>The Excel instance started last.</summary>
        public static Application GetActiveInstance()
        {
            lock (Instances) return Instances.LastOrDefault()?.Wrapper;
        }

        public event Application_WorkbookOpenEventHandler WorkbookOpenEvent;
        public event Application_WorkbookActivateEventHandler WorkbookActivateEvent;
        public event Application_WorkbookBeforeCloseEventHandler WorkbookBeforeCloseEvent;
        public event Application_WorkbookBeforeSaveEventHandler WorkbookBeforeSaveEvent;
        public event Application_SheetActivateEventHandler SheetActivateEvent;
        public event Application_SheetSelectionChangeEventHandler SheetSelectionChangeEvent;
        public event Application_SheetCalculateEventHandler SheetCalculateEvent;

        internal void OnWorkbookOpen(Workbook wb) => WorkbookOpenEvent?.Invoke(wb);
        internal void OnWorkbookActivate(Workbook wb) => WorkbookActivateEvent?.Invoke(wb);
        internal void OnWorkbookBeforeClose(Workbook wb, ref bool cancel) => WorkbookBeforeCloseEvent?.Invoke(wb, ref cancel);
        internal void OnWorkbookBeforeSave(Workbook wb, bool saveAsUi, ref bool cancel) => WorkbookBeforeSaveEvent?.Invoke(wb, saveAsUi, ref cancel);
        internal void OnSheetActivate(Worksheet sh) => SheetActivateEvent?.Invoke(sh);
        internal void OnSheetSelectionChange(Worksheet sh, Range target) => SheetSelectionChangeEvent?.Invoke(sh, target);
        internal void OnSheetCalculate(Worksheet sh) => SheetCalculateEvent?.Invoke(sh);

        // ---------------- workbooks and the active objects ----------------

        public Workbooks Workbooks => new Workbooks(this);
        public Workbook ActiveWorkbook => State.ActiveBook;
        public object ActiveSheet => State.ActiveBook?.ActiveSheetInternal;
        public Sheets Worksheets => State.ActiveBook?.Worksheets;
        public object Selection => State.ActiveBook?.ActiveSheetInternal?.Selection;

        public Range ActiveCell
        {
            get
            {
                var sheet = State.ActiveBook?.ActiveSheetInternal;
                return sheet == null ? null : new Range(sheet, sheet.ActiveCellArea);
            }
        }

        /// <summary>An address on the active sheet, or "Sheet1!A1" / "[Book1]Sheet1!A1" anywhere, or a defined name.</summary>
        public Range Range(object Cell1, object Cell2 = null)
        {
            if (Cell1 is string text)
            {
                var rest = A1.SplitSheet(text, out var sheetName, out var bookName);
                if (sheetName != null)
                {
                    var book = bookName == null ? State.ActiveBook : State.Books.FirstOrDefault(b => b.Name.Equals(bookName, StringComparison.OrdinalIgnoreCase));
                    var sheet = book?.FindSheet(sheetName) ?? throw A1.Fail("Method 'Range' of object '_Global' failed");
                    return sheet.Range(rest, Cell2);
                }
            }
            return ActiveSheetOrFail().Range(Cell1, Cell2);
        }

        private Worksheet ActiveSheetOrFail() => State.ActiveBook?.ActiveSheetInternal ?? throw A1.Fail("No active sheet");

        // ---------------- calculation ----------------

        public XlCalculation Calculation
        {
            get => State.Calculation;
            set => State.Calculation = value;
        }

        /// <summary>Recalculates every formula of every open workbook through FormulaEvaluator.</summary>
        public void Calculate()
        {
            foreach (var book in State.Books.ToList())
                foreach (var sheet in book.SheetList.ToList())
                    sheet.Calculate();
        }

        public void CalculateFull() => Calculate();

        /// <summary>Runs a macro or command by name through the host's MacroRunner; an unknown one fails as in Excel.</summary>
        public object Run(object Macro, params object[] args)
        {
            var name = Convert.ToString(Macro, CultureInfo.InvariantCulture);
            var runner = MacroRunner ?? throw new COMException("Cannot run the macro '" + name + "'. The macro may not be available in this workbook.", unchecked((int)0x800A03EC));
            return runner(name, args.Where(a => !(a is System.Reflection.Missing)).ToArray());
        }

        /// <summary>Excel's input box: the host's answer (Type 8 turns an address into a Range), or false when cancelled.</summary>
        public object InputBox(string Prompt, object Title = null, object Default = null, object Left = null, object Top = null,
            object HelpFile = null, object HelpContextID = null, object Type = null)
        {
            var type = CellValues.IsMissing(Type) ? 2 : Convert.ToInt32(Type, CultureInfo.InvariantCulture);
            var answer = InputBoxHandler?.Invoke(Prompt, Convert.ToString(Title, CultureInfo.CurrentCulture), Default, type) ?? false;
            return type == 8 && answer is string address ? Range(address) : answer;
        }

        // ---------------- settings ----------------

        public bool ScreenUpdating { get => State.ScreenUpdating; set => State.ScreenUpdating = value; }
        public bool DisplayAlerts { get => State.DisplayAlerts; set => State.DisplayAlerts = value; }
        public bool Interactive { get => State.Interactive; set => State.Interactive = value; }
        public object StatusBar { get => State.StatusBar; set => State.StatusBar = value; }
        public double Left { get => State.Left; set => State.Left = value; }
        public double Top { get => State.Top; set => State.Top = value; }
        public double Width { get => State.Width; set => State.Width = value; }
        public double Height { get => State.Height; set => State.Height = value; }

        public string Version => "16.0";
        public int Hwnd => 0;

        public string OperatingSystem =>
            "Windows (" + (Environment.Is64BitOperatingSystem ? "64" : "32") + "-bit) NT " +
            Environment.OSVersion.Version.Major + "." + Environment.OSVersion.Version.Minor.ToString("00", CultureInfo.InvariantCulture);

        /// <summary>Regional settings: the date separator from the current culture, the date and time codes of an English Excel.</summary>
        public object International(object Index = null)
        {
            switch ((XlApplicationInternational)Convert.ToInt32(Index, CultureInfo.InvariantCulture))
            {
                case XlApplicationInternational.xlDateSeparator: return CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator;
                case XlApplicationInternational.xlYearCode: return "y";
                case XlApplicationInternational.xlMonthCode: return "m";
                case XlApplicationInternational.xlDayCode: return "d";
                case XlApplicationInternational.xlHourCode: return "h";
                case XlApplicationInternational.xlMinuteCode: return "m";
                case XlApplicationInternational.xlSecondCode: return "s";
                default: return null;
            }
        }

        /// <summary>Closes every workbook (each may be kept open by a WorkbookBeforeClose handler).</summary>
        public void Quit()
        {
            foreach (var book in State.Books.ToList()) book.Close(false);
        }

        public RTD RTD => State.Rtd;
        public CommandBars CommandBars => State.CommandBars;
        public Dialogs Dialogs => new Dialogs(this);
    }

    public class RTD : COMObject
    {
        internal RTD() : base(null, null) { }

        /// <summary>Milliseconds between RTD updates.</summary>
        public int ThrottleInterval { get; set; } = 2000;
    }

    public class Dialogs : COMObject
    {
        internal Dialogs(Application app) : base(null, null) { }
        public Dialog this[XlBuiltInDialog index] => new Dialog(index);
    }

    public class Dialog : COMObject
    {
        private readonly XlBuiltInDialog _kind;
        internal Dialog(XlBuiltInDialog kind) : base(null, null) { _kind = kind; }

        /// <summary>Shows the dialog: true for OK, false for Cancel (the answer comes from Application.DialogHandler).</summary>
        public bool Show(params object[] args)
        {
            var handler = Application.DialogHandler;
            return handler != null && handler(_kind, args);
        }
    }
}
