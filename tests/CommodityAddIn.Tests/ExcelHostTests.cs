using System.Diagnostics;
using CommodityAddIn;
using Utilities;
using Xunit;

namespace CommodityAddIn.Tests
{
    /// <summary>The add-in loaded in the Excel stand-in (stubs/ExcelHost), driven by typed commands.</summary>
    public class ExcelHostTests
    {
        // The host runs as its own process, as the start command runs it: its scan of the add-in's types under Mono
        // (where the WPF types cannot load) must not mark those types as unloadable for the other tests.
        private static string Run(params string[] commands)
        {
            var start = new ProcessStartInfo("mono", "\"" + typeof(ExcelHost.Program).Assembly.Location + "\" \"" + typeof(LEAFunctions).Assembly.Location + "\"")
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
            };
            using (var host = Process.Start(start))
            {
                host.StandardInput.Write(string.Join("\n", commands) + "\nquit\n");
                host.StandardInput.Close();
                var output = host.StandardOutput.ReadToEnd();
                host.WaitForExit();
                return output.Replace("\r", "");
            }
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
    }
}
