// The Excel stand-in (stubs/ExcelHost): a console program that loads CommodityAddIn.dll and does Excel's and Excel-DNA's part
// for it, driven by typed commands (see "help").
using System;
using System.IO;
using System.Reflection;

namespace ExcelHost
{
    public static class Program
    {
        public const string Help =
            "commands:\n" +
            "  put CELL VALUE      a number, TRUE/FALSE or text; VALUE starting with = is a formula: =NAME(arg, ...),\n" +
            "                      each arg a number, \"text\", TRUE/FALSE, a cell or range (A1, Sheet1!A1:B2) or left out\n" +
            "  show CELL           the cell's value as shown, and its formula\n" +
            "  select CELL         makes CELL the selection and active cell\n" +
            "  calc                recalculates every formula (after waiting up to 30 s for pending async results)\n" +
            "  ribbon              the add-in's ribbon: controls with their state\n" +
            "  press ID            presses a ribbon control (calls its onAction callback)\n" +
            "  functions           the registered worksheet functions and commands\n" +
            "  quit                closes the add-in (AutoClose) and ends";

        /// <summary>Argument: the add-in's path (default: CommodityAddIn.dll beside this program). Commands come from stdin.</summary>
        public static int Main(string[] args)
        {
            var path = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CommodityAddIn.dll");
            Run(path, Console.In, Console.Out);
            return 0;
        }

        /// <summary>Loads the add-in, runs the commands until quit or the end of input, then closes the add-in.</summary>
        public static void Run(string addInPath, TextReader input, TextWriter output)
        {
            var excel = new Excel(output);
            excel.Open(addInPath);
            string line;
            while ((line = input.ReadLine()) != null && excel.Command(line))
            {
            }
            excel.Close();
        }

        internal static string Reason(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null)
                e = e.InnerException;
            return e.GetType().Name + ": " + e.Message;
        }
    }
}
