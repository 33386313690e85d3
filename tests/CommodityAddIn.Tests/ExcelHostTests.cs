using System.IO;
using CommodityAddIn;
using Utilities;
using Xunit;

namespace CommodityAddIn.Tests
{
    /// <summary>The add-in loaded in the Excel stand-in (stubs/ExcelHost), driven by typed commands.</summary>
    public class ExcelHostTests
    {
        private static string Run(params string[] commands)
        {
            var output = new StringWriter();
            ExcelHost.Program.Run(typeof(LEAFunctions).Assembly.Location, new StringReader(string.Join("\n", commands)), output);
            return output.ToString().Replace("\r", "");
        }

        [Fact]
        public void AddInFunctionsAreRegistered()
        {
            var output = Run("functions");

            Assert.Contains("\nLIMSR\n", output);
            Assert.Contains("\nMSDATE\n", output);
            Assert.Contains("\nBELDALORDataPoint\n", output);
            Assert.Contains("\nMORNGETQUOTE\n", output);
        }

        [Fact]
        public void LimsrComputesItsValueIntoACellFromTypedInput()
        {
            var output = Run("put A1 CL", "put B1 =LIMSR(A1, \"Close\")", "show B1");

            Assert.Contains("B1: " + AddinConstants.LIMSRDesc + "  =LIMSR(A1, \"Close\")", output);
        }

        [Fact]
        public void DataPointWithoutEntitlementIsRefused()
        {
            var output = Run("put A1 =BELDALORDataPoint(\"CL\", \"Close\", \"1/3/2020\")");

            Assert.Contains("A1: You are not entitled to the function", output);
        }
    }
}
