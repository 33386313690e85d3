// Part of the Excel stand-in (stubs/ExcelHost): Excel itself: the workbook (NetOffice stand-in), formula calculation through the
// registered functions, Excel's C API for Excel-DNA, the add-in's load and close, and the typed commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using ExcelDna.Integration;
using ExcelDna.Integration.CustomUI;
using NetOffice.ExcelApi;

namespace ExcelHost
{
    internal class Excel : IExcelHost
    {
        private readonly TextWriter _out;
        private readonly FunctionTable _functions = new FunctionTable();
        private readonly List<Worksheet> _sheetIds = new List<Worksheet>();
        private readonly List<object> _addIns = new List<object>();
        private Application _app;
        private Ribbon _ribbon;
        private string _addInPath;
        private ExcelReference _caller;

        public Excel(TextWriter output)
        {
            _out = output;
        }

        private void Print(string text)
        {
            _out.WriteLine(text);
            _out.Flush();
        }

        // ---------------- load and close ----------------

        /// <summary>Starts Excel with one workbook, loads the add-in, registers its functions, opens it and loads its ribbon.</summary>
        // A type whose base or fields cannot load here (WPF under Mono) is no add-in class that this host can create.
        static bool IsAddIn(Type t)
        {
            try { return typeof(IExcelAddIn).IsAssignableFrom(t) || typeof(ExcelRibbon).IsAssignableFrom(t); }
            catch (TypeLoadException)
            {
                try { return t.GetInterfaces().Contains(typeof(IExcelAddIn)); }
                catch (TypeLoadException) { return false; }
            }
        }

        public void Open(string addInPath)
        {
            _app = new Application();
            _app.Workbooks.Add();
            Application.FormulaEvaluator = Evaluate;
            Application.MacroRunner = RunMacro;
            Application.DialogHandler = (dialog, args) => { Print("dialog " + dialog + ": cancelled (the host shows no dialogs)"); return false; };
            ExcelHostBridge.Host = this;
            ExcelHostBridge.Application = _app;

            _addInPath = Path.GetFullPath(addInPath);
            Assembly addIn;
            try { addIn = Assembly.LoadFrom(_addInPath); }
            catch (Exception e) { Print("cannot load " + _addInPath + ": " + Program.Reason(e)); return; }
            _functions.RegisterAssembly(addIn, Print);
            Print("registered " + _functions.All.Count() + " functions and commands from " + Path.GetFileName(_addInPath));

            foreach (var type in FunctionTable.PublicTypes(addIn).Where(t => t.IsClass && !t.IsAbstract && IsAddIn(t)))
            {
                object instance;
                try { instance = Activator.CreateInstance(type); }
                catch (Exception e) { Print("cannot create " + type.FullName + ": " + Program.Reason(e)); continue; }
                _addIns.Add(instance);
                Try("AutoOpen of " + type.FullName, () => (instance as IExcelAddIn)?.AutoOpen());
                var ribbon = instance as ExcelRibbon;
                if (ribbon != null)
                    Try("ribbon of " + type.FullName, () =>
                    {
                        var xml = ribbon.GetCustomUI("Microsoft.Excel.Workbook");
                        if (string.IsNullOrEmpty(xml)) return;
                        _ribbon = new Ribbon(ribbon, xml);
                        _ribbon.Load();
                        Print("ribbon of " + type.FullName + " loaded");
                    });
            }
            AfterCommand();
        }

        /// <summary>Excel's shutdown: the workbooks close, the ribbon's OnBeginShutdown and the add-in's AutoClose run, the RTD servers end.</summary>
        public void Close()
        {
            Try("closing the workbooks", () => _app.Quit());
            foreach (var addIn in _addIns)
            {
                var custom = (Array)new object[0];
                Try("OnBeginShutdown of " + addIn.GetType().FullName, () => (addIn as ExcelRibbon)?.OnBeginShutdown(ref custom));
                Try("AutoClose of " + addIn.GetType().FullName, () => (addIn as IExcelAddIn)?.AutoClose());
            }
            Try("RTD shutdown", ExcelHostBridge.Shutdown);
            Application.FormulaEvaluator = null;
            Application.MacroRunner = null;
            Application.DialogHandler = null;
            ExcelHostBridge.Host = null;
            ExcelHostBridge.Application = null;
            Print("closed");
        }

        private void Try(string what, Action action)
        {
            try { action(); }
            catch (Exception e) { Print(what + " failed: " + Program.Reason(e)); }
        }

        // ---------------- commands ----------------

        /// <summary>Runs one typed command; false ends the session.</summary>
        public bool Command(string line)
        {
            line = line.Trim();
            if (line.Length == 0) return true;
            var space = line.IndexOf(' ');
            var verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            if (verb == "quit" || verb == "exit") return false;
            Try(verb, () =>
            {
                Recalculate(ExcelHostBridge.TakeDirtyCells());
                switch (verb)
                {
                    case "put": Put(rest); break;
                    case "show": Show(rest); break;
                    case "select": Cell(rest).Worksheet.Activate(); Cell(rest).Select(); break;
                    case "calc": Calc(); break;
                    case "ribbon": if (_ribbon == null) Print("no ribbon loaded"); else _ribbon.Show(Print); break;
                    case "press": Print(_ribbon == null ? "no ribbon loaded" : _ribbon.Press(rest)); break;
                    case "functions": foreach (var f in _functions.All) Print(f.Name + (f.IsCommand ? " (command)" : "")); break;
                    case "help": Print(Program.Help); break;
                    default: Print("unknown command " + verb + "; type help"); break;
                }
            });
            AfterCommand();
            return true;
        }

        private void AfterCommand()
        {
            ExcelHostBridge.RunQueuedMacros(e => Print("queued macro failed: " + Program.Reason(e)));
        }

        private Range Cell(string address)
        {
            if (address.Length == 0) throw new ArgumentException("a cell address is needed");
            return _app.Range(address);
        }

        private void Put(string rest)
        {
            var space = rest.IndexOf(' ');
            var address = space < 0 ? rest : rest.Substring(0, space);
            var text = space < 0 ? "" : rest.Substring(space + 1).Trim();
            var cell = Cell(address);
            var reference = RefOf(cell);
            ExcelHostBridge.CellCalculating(reference);     // the old content's RTD topics and async calls are let go
            ExcelHostBridge.CellCalculated(reference);
            if (text.StartsWith("=")) cell.Formula = text; else cell.Value = text;
            RecalculateDependents(cell);
            Show(address);
        }

        private void Show(string address)
        {
            var cell = Cell(address);
            var formula = (bool)cell.HasFormula ? "  " + cell.Formula : "";
            Print(address + ": " + cell.Text + formula);
        }

        /// <summary>Full calculation; first waits (at most 30 s) for async results not yet given.</summary>
        private void Calc()
        {
            for (var i = 0; i < 300 && ExcelHostBridge.AsyncPending; i++)
                Thread.Sleep(100);
            ExcelHostBridge.TakeDirtyCells();     // the full calculation below takes in every new value
            _app.CalculateFull();
            Print("calculated");
        }

        private void Recalculate(IEnumerable<ExcelReference> cells)
        {
            foreach (var cell in cells)
                RangeOf(cell).Calculate();
        }

        /// <summary>Excel's automatic calculation: the formulas that refer to the changed cell, and theirs in turn.</summary>
        private void RecalculateDependents(Range changed)
        {
            var done = new HashSet<string>();
            var queue = new Queue<Range>(new[] { changed });
            while (queue.Count > 0)
            {
                var source = queue.Dequeue();
                foreach (Worksheet sheet in _app.ActiveWorkbook.Worksheets)
                    foreach (Range cell in sheet.UsedRange)
                    {
                        var key = sheet.Name + "!" + cell.Address;
                        if (done.Contains(key) || !(bool)cell.HasFormula) continue;
                        var formula = Formula.Parse((string)cell.Formula);
                        if (formula == null || !formula.Args.Any(a => a.IsReference && Refers(a, sheet, source))) continue;
                        done.Add(key);
                        cell.Calculate();
                        queue.Enqueue(cell);
                    }
            }
        }

        private bool Refers(FormulaArg arg, Worksheet formulaSheet, Range cell)
        {
            var target = (arg.Sheet == null ? formulaSheet : (Worksheet)_app.ActiveWorkbook.Worksheets[arg.Sheet]).Range(arg.Address);
            return target.Worksheet == cell.Worksheet && cell.Row >= target.Row && cell.Row < target.Row + target.Rows.Count
                   && cell.Column >= target.Column && cell.Column < target.Column + target.Columns.Count;
        }

        // ---------------- calculation ----------------

        /// <summary>The value of a formula cell: one registered function called with its arguments, as Excel-DNA marshals them.</summary>
        private object Evaluate(Range cell, string text)
        {
            var formula = Formula.Parse(text);
            var function = formula == null ? null : _functions.Find(formula.Function);
            if (function == null || function.Method == null)
            {
                Print(AddressOf(RefOf(cell)) + ": #NAME? (" + (formula == null ? "not one function call with literal or cell arguments" : "no function " + formula.Function) + ")");
                return ToCell(ExcelError.ExcelErrorName);
            }
            var result = Call(function, formula.Args.Select(a => (object)a).ToArray(), RefOf(cell));
            return ToCell(Marshalling.FromReturn(result));
        }

        /// <summary>Calls a registered method with arguments given as FormulaArg or as values; the caller is the calculating cell (or null).</summary>
        private object Call(Registered function, object[] args, ExcelReference caller)
        {
            var parameters = function.Method.GetParameters();
            if (args.Length > parameters.Length) return ExcelError.ExcelErrorValue;
            var values = new object[parameters.Length];
            for (var i = 0; i < parameters.Length; i++)
            {
                var arg = i < args.Length ? args[i] : FormulaArg.Missing;
                var value = ArgValue(arg, parameters[i]);
                values[i] = Marshalling.ToParameter(value, parameters[i]);
                if (values[i] is ExcelError && parameters[i].ParameterType != typeof(object)) return ExcelError.ExcelErrorValue;
            }
            var outer = _caller;
            _caller = caller;
            if (caller != null) ExcelHostBridge.CellCalculating(caller);
            try
            {
                return function.Method.Invoke(null, values);
            }
            catch (TargetInvocationException e)
            {
                Print((caller != null ? AddressOf(caller) : function.Name) + ": #VALUE! (" + function.Name + " threw " + Program.Reason(e) + ")");
                return ExcelError.ExcelErrorValue;
            }
            finally
            {
                _caller = outer;
                if (caller != null) ExcelHostBridge.CellCalculated(caller);
            }
        }

        private object ArgValue(object arg, ParameterInfo parameter)
        {
            var formulaArg = arg as FormulaArg;
            if (formulaArg == null) return arg ?? ExcelMissing.Value;
            if (formulaArg == FormulaArg.Missing) return ExcelMissing.Value;
            if (!formulaArg.IsReference) return formulaArg.Literal;
            var sheet = formulaArg.Sheet == null ? (Worksheet)_app.ActiveSheet : (Worksheet)_app.ActiveWorkbook.Worksheets[formulaArg.Sheet];
            var reference = RefOf(sheet.Range(formulaArg.Address));
            var allowReference = parameter.GetCustomAttribute<ExcelArgumentAttribute>()?.AllowReference == true;
            return allowReference && parameter.ParameterType == typeof(object) ? reference : Read(reference);
        }

        /// <summary>Runs a registered function or command by name (Application.Run, and ribbon tags that name macros).</summary>
        private object RunMacro(string name, object[] args)
        {
            var function = _functions.Find(name);
            if (function == null || function.Method == null)
                throw new COMException("Cannot run the macro '" + name + "'. The macro may not be available in this workbook.", unchecked((int)0x800A03EC));
            var result = Call(function, args, null);
            if (result is ExcelError) throw new COMException("The macro '" + name + "' failed.", unchecked((int)0x800A03EC));
            return result;
        }

        // ---------------- cells as Excel-DNA sees them ----------------

        private IntPtr SheetId(Worksheet sheet)
        {
            var index = _sheetIds.IndexOf(sheet);
            if (index < 0) { _sheetIds.Add(sheet); index = _sheetIds.Count - 1; }
            return new IntPtr(index + 1);
        }

        private Worksheet SheetOf(ExcelReference reference)
        {
            var index = reference.SheetId.ToInt32() - 1;
            return index >= 0 && index < _sheetIds.Count ? _sheetIds[index] : (Worksheet)_app.ActiveSheet;
        }

        private ExcelReference RefOf(Range range)
        {
            return new ExcelReference(range.Row - 1, range.Row + range.Rows.Count - 2, range.Column - 1, range.Column + range.Columns.Count - 2, SheetId(range.Worksheet));
        }

        private Range RangeOf(ExcelReference reference)
        {
            var sheet = SheetOf(reference);
            return sheet.Range(sheet.Cells[reference.RowFirst + 1, reference.ColumnFirst + 1], sheet.Cells[reference.RowLast + 1, reference.ColumnLast + 1]);
        }

        private string AddressOf(ExcelReference reference)
        {
            return SheetOf(reference).Name + "!" + RangeOf(reference).Address.Replace("$", "");
        }

        /// <summary>A cell's value (or an object[,] for a block) as Excel hands it to Excel-DNA.</summary>
        private object Read(ExcelReference reference)
        {
            var value = RangeOf(reference).Value2;
            var block = value as Array;
            if (block == null) return FromCell(value);
            var result = new object[block.GetLength(0), block.GetLength(1)];
            for (var r = 0; r < result.GetLength(0); r++)
                for (var c = 0; c < result.GetLength(1); c++)
                    result[r, c] = FromCell(block.GetValue(r + block.GetLowerBound(0), c + block.GetLowerBound(1)));
            return result;
        }

        private static object FromCell(object value)
        {
            if (value == null) return ExcelEmpty.Value;
            if (value is int) return (ExcelError)(((int)value & 0xFFFF) - 2000);
            if (value is DateTime) return ((DateTime)value).ToOADate();
            return value;
        }

        /// <summary>A worksheet value as a cell stores it; an error as COM's error value.</summary>
        private static object ToCell(object value)
        {
            if (value is ExcelError) return new ErrorWrapper(unchecked((int)0x800A0000) | (2000 + (int)(ExcelError)value));
            if (value is ExcelEmpty || value is ExcelMissing) return 0d;
            return value;
        }

        // ---------------- Excel's C API (XlCall) ----------------

        public XlCall.XlReturn Call(int xlFunction, object[] p, out object result)
        {
            result = null;
            switch (xlFunction)
            {
                case XlCall.xlfCaller:
                    result = (object)_caller ?? ExcelError.ExcelErrorRef;
                    break;
                case XlCall.xlfActiveCell:
                    result = RefOf(_app.ActiveCell);
                    break;
                case XlCall.xlSheetId:
                    result = new ExcelReference(0, 0, 0, 0, SheetId(p.Length > 0 ? (Worksheet)_app.ActiveWorkbook.Worksheets[Convert.ToString(p[0])] : (Worksheet)_app.ActiveSheet));
                    break;
                case XlCall.xlSheetNm:
                    result = BookSheet(p[0] as ExcelReference);
                    break;
                case XlCall.xlCoerce:
                    result = p[0] is ExcelReference ? Read((ExcelReference)p[0]) : p[0];
                    break;
                case XlCall.xlSet:
                    var target = RangeOf((ExcelReference)p[0]);
                    var values = p[1] as object[,];
                    if (values == null) target.Value2 = ToCell(p[1]);
                    else
                    {
                        var cells = new object[values.GetLength(0), values.GetLength(1)];
                        for (var r = 0; r < cells.GetLength(0); r++)
                            for (var c = 0; c < cells.GetLength(1); c++)
                                cells[r, c] = ToCell(values[r, c]);
                        target.Value2 = cells;
                    }
                    result = true;
                    break;
                case XlCall.xlfGetCell:
                    var cell = p.Length > 1 ? p[1] as ExcelReference : RefOf(_app.ActiveCell);
                    var type = Convert.ToInt32(p[0], CultureInfo.InvariantCulture);
                    if (cell == null || (type != 32 && type != 41)) return XlCall.XlReturn.XlReturnFailed;
                    result = type == 32 ? BookSheet(cell) : (string)RangeOf(cell).Cells[1, 1].Formula;
                    break;
                case XlCall.xlfReftext:
                    var reference = (ExcelReference)p[0];
                    var a1 = p.Length < 2 || Convert.ToBoolean(p[1], CultureInfo.InvariantCulture);
                    result = BookSheet(reference) + "!" + (a1 ? RangeOf(reference).Address
                        : "R" + (reference.RowFirst + 1) + "C" + (reference.ColumnFirst + 1)
                          + (reference.RowLast > reference.RowFirst || reference.ColumnLast > reference.ColumnFirst ? ":R" + (reference.RowLast + 1) + "C" + (reference.ColumnLast + 1) : ""));
                    break;
                case XlCall.xlfNow:
                    result = DateTime.Now.ToOADate();
                    break;
                case XlCall.xlfSin:
                    result = Math.Sin(Convert.ToDouble(p[0], CultureInfo.InvariantCulture));
                    break;
                case XlCall.xlfGetWorkspace:
                    if (Convert.ToInt32(p[0], CultureInfo.InvariantCulture) != 4) return XlCall.XlReturn.XlReturnFailed;
                    result = false;     // the host uses A1 references, not R1C1
                    break;
                case XlCall.xlcEcho:
                    result = true;
                    break;
                case XlCall.xlGetName:
                    result = _addInPath;
                    break;
                case XlCall.xlGetHwnd:
                    result = _app.Hwnd;
                    break;
                case XlCall.xlfEvaluate:
                    var named = _functions.Find(Convert.ToString(p[0], CultureInfo.InvariantCulture).TrimStart('='));
                    result = named != null ? (object)named.RegisterId : ExcelError.ExcelErrorName;
                    break;
                case XlCall.xlfSetName:
                    // Without a value the name is deleted: here the names are those of the registered functions.
                    var old = p.Length < 2 || p[1] is ExcelMissing ? _functions.Find(Convert.ToString(p[0], CultureInfo.InvariantCulture)) : null;
                    if (old != null) _functions.Unregister(old.RegisterId);
                    result = true;
                    break;
                case XlCall.xlfRegister:
                    // A procedure registered through the C API has no .NET method here; its name only stands until unregistered.
                    result = _functions.Register(Convert.ToString(p[3], CultureInfo.InvariantCulture), null, true);
                    break;
                case XlCall.xlfUnregister:
                    _functions.Unregister(Convert.ToDouble(p[0], CultureInfo.InvariantCulture));
                    result = true;
                    break;
                default:
                    return XlCall.XlReturn.XlReturnFailed;
            }
            return XlCall.XlReturn.XlReturnSuccess;
        }

        private string BookSheet(ExcelReference reference)
        {
            var sheet = reference == null ? (Worksheet)_app.ActiveSheet : SheetOf(reference);
            return "[" + sheet.Parent.Name + "]" + sheet.Name;
        }
    }
}
