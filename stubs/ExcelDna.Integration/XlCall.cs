// Stand-in for Excel-DNA's XlCall (ExcelDna.Integration.dll): Excel's C API calls, answered by the host (stubs/ExcelHost), and RTD.
using System;

namespace ExcelDna.Integration
{
    public static class XlCall
    {
        public enum XlReturn
        {
            XlReturnSuccess = 0,
            XlReturnInvXlfn = 2,
            XlReturnFailed = 32
        }

        // Excel's numbers for the functions called (worksheet functions; commands 0x8000 +; special functions 0x4000 +).
        public const int xlfSin = 15;
        public const int xlfNow = 74;
        public const int xlfSetName = 88;
        public const int xlfCaller = 89;
        public const int xlfActiveCell = 94;
        public const int xlfReftext = 146;
        public const int xlfRegister = 149;
        public const int xlfGetCell = 185;
        public const int xlfGetWorkspace = 186;
        public const int xlfGetDocument = 188;
        public const int xlfUnregister = 201;
        public const int xlfFormulaConvert = 241;
        public const int xlfEvaluate = 257;
        public const int xlfGetWorkbook = 268;
        public const int xlcFormulaArray = 0x8000 | 7;
        public const int xlcEcho = 0x8000 | 13;
        public const int xlcOnTime = 0x8000 | 148;
        public const int xlCoerce = 0x4000 | 2;
        public const int xlSet = 0x4000 | 3;
        public const int xlSheetId = 0x4000 | 4;
        public const int xlSheetNm = 0x4000 | 5;
        public const int xlGetHwnd = 0x4000 | 8;
        public const int xlGetName = 0x4000 | 9;

        /// <summary>Calls Excel; a call that fails throws XlCallException.</summary>
        public static object Excel(int xlFunction, params object[] parameters)
        {
            object result;
            var ret = TryExcel(xlFunction, out result, parameters);
            if (ret != XlReturn.XlReturnSuccess)
                throw new XlCallException(ret);
            return result;
        }

        /// <summary>Calls Excel and reports how the call went; without a host every call fails.</summary>
        public static XlReturn TryExcel(int xlFunction, out object result, params object[] parameters)
        {
            result = null;
            var host = ExcelHostBridge.Host;
            if (host == null)
                return XlReturn.XlReturnFailed;
            return host.Call(xlFunction, parameters ?? new object[0], out result);
        }

        /// <summary>Excel's RTD function: the latest value of the topic from the RTD server registered under progId.</summary>
        public static object RTD(string progId, string server, params string[] topics)
        {
            return RtdTopics.Get(progId, server, topics);
        }
    }

    public class XlCallException : Exception
    {
        public XlCall.XlReturn xlReturn;

        public XlCallException(XlCall.XlReturn xlReturn) : base("Excel call failed: " + xlReturn)
        {
            this.xlReturn = xlReturn;
        }
    }
}
