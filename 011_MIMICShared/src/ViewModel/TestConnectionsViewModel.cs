/*
 * Runs four connection checks (Direct, MIM, Marketplace and RTD) and exposes each outcome as a
 * bindable status text and brush. Initialize must run first. It sets every label to Not Tested in
 * black and resolves the environment and connection-tester services from the Unity container. Each
 * Test method asks the connection tester for a URL and runs the check when one exists. It then
 * appends the messages to that check's own text log under the environment-derived folder and sets
 * the label and colour. The View methods open those same log files by name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Windows.Media;
using MIMICShared.Model;
using MIMICShared.Services;
using Utilities.Environmental;
using Utilities.Proxy;
using Unity;
using Utilities;

namespace MIMICShared.ViewModel
{
    public class TestConnectionsViewModel : ModelBase
    {
        /// <summary>
        /// Backing fields for the four status texts and brushes; each is written only through its
        /// property, so bindings get change notifications.
        /// </summary>
        private string _testDirectLabel;
        private string _testMimLabel;
        private string _testMarketplaceLabel;
        private string _testRtdLabel;
        private Brush _testDirectLabelColor;
        private Brush _testMimLabelColor;
        private Brush _testMarketplaceLabelColor;
        private Brush _testRtdLabelColor;
        private const string StatusNotTested = "Not Tested";
        private const string StatusSucceeded = "Succeeded";
        private const string StatusFailed = "Failed";
        private const string DashedLine = "-----------------------------------------";

        /// <summary>
        /// These three are assigned only in Initialize, so the tests and log viewing depend on it
        /// having run first.
        /// </summary>
        private IProxyUtils _proxyUtils;
        private IEnvironmentUtils _environmentUtils;
        private IConnectionTester _connectionTester;
        /// <summary>
        /// Cache of the log folder, filled on first use by AppDataPath.
        /// </summary>
        private string _appDataPath;

        /// <summary>
        /// Each check has its own log file name. Its Test method writes to that file and its View
        /// method opens it, so both sides address the same file.
        /// </summary>
        private const string TestDirectFileName       = "TestDirectConnection.txt";
        private const string TestMimFileName          = "TestMimConnection.txt";
        private const string TestMarketplaceFileName  = "TestMarketplaceConnection.txt";
        private const string TestRtdFileName          = "TestRtdConnection.txt";

        #region Properties

        /// <summary>
        /// The path where the connection test logs are placed.
        /// </summary>
        private string AppDataPath
        {
            get
            {
                // The path is fetched once from the environment service and reused; an empty
                // result is not cached, so the service is asked again on the next access.
                if (String.IsNullOrEmpty(_appDataPath))
                    _appDataPath = _environmentUtils.GetPathFromEnv();
                return _appDataPath;
            }
        }
        /// <summary>
        /// Test Direct shortened status.
        /// </summary>
        public string TestDirectLabel
        {
            get { return _testDirectLabel; }
            set
            {
                // Skipping equal values keeps repeated runs with the same outcome from raising
                // redundant PropertyChanged events.
                if (_testDirectLabel == value)
                    return;

                _testDirectLabel = value;
                OnPropertyChanged("TestDirectLabel");
            }
        }
        /// <summary>
        /// Test MIM shortened Status.
        /// </summary>
        public string TestMimLabel
        {
            get { return _testMimLabel; }
            set
            {
                if (_testMimLabel == value)
                    return;

                _testMimLabel = value;
                OnPropertyChanged("TestMimLabel");
            }
        }
        /// <summary>
        /// Test Marketplace shortened label.
        /// </summary>
        public string TestMarketplaceLabel
        {
            get { return _testMarketplaceLabel; }
            set
            {
                if (_testMarketplaceLabel == value)
                    return;

                _testMarketplaceLabel = value;
                OnPropertyChanged("TestMarketplaceLabel");
            }
        }
        /// <summary>
        /// Test RTD shortened label.
        /// </summary>
        public string TestRtdLabel
        {
            get { return _testRtdLabel; }
            set
            {
                if (_testRtdLabel == value)
                    return;

                _testRtdLabel = value;
                OnPropertyChanged("TestRtdLabel");
            }
        }

        public Brush TestDirectLabelColor
        {
            get { return _testDirectLabelColor; }
            set
            {
                // Compared with Equals; assigning the brush already held raises no notification.
                if (!value.Equals(_testDirectLabelColor))
                {
                    _testDirectLabelColor = value;
                    OnPropertyChanged("TestDirectLabelColor");
                }
            }
        }

        public Brush TestMimLabelColor
        {
            get { return _testMimLabelColor; }
            set
            {
                if (!value.Equals(_testMimLabelColor))
                {
                    _testMimLabelColor = value;
                    OnPropertyChanged("TestMimLabelColor");
                }
            }
        }

        public Brush TestMarketplaceLabelColor
        {
            get { return _testMarketplaceLabelColor; }
            set
            {
                if (!value.Equals(_testMarketplaceLabelColor))
                {
                    _testMarketplaceLabelColor = value;
                    OnPropertyChanged("TestMarketplaceLabelColor");
                }
            }
        }

        public Brush TestRtdLabelColor
        {
            get { return _testRtdLabelColor; }
            set
            {
                if (!value.Equals(_testRtdLabelColor))
                {
                    _testRtdLabelColor = value;
                    OnPropertyChanged("TestRtdLabelColor");
                }
            }
        }
        #endregion Properties

        public void Initialize()
        {
            // Labels start at Not Tested in black before any check has run; these setters need
            // none of the services resolved below.
            TestDirectLabel = StatusNotTested;
            TestMimLabel = StatusNotTested;
            TestMarketplaceLabel = StatusNotTested;
            TestRtdLabel = StatusNotTested;

            TestDirectLabelColor = Brushes.Black;
            TestMimLabelColor = Brushes.Black;
            TestMarketplaceLabelColor = Brushes.Black;
            TestRtdLabelColor = Brushes.Black;

            // Resolves the services from the shared container. This must happen before any Test or
            // View method, since they use _connectionTester and, through AppDataPath,
            // _environmentUtils.
            _proxyUtils = UnityUtils.UnityContainer.Resolve<IProxyUtils>();
            _environmentUtils = UnityUtils.UnityContainer.Resolve<IEnvironmentUtils>();
            _connectionTester = UnityUtils.UnityContainer.Resolve<IConnectionTester>();
        }

        public void TestDirect()
        {
            var messages = new List<String>();

            // A null, empty or whitespace-only URL means there are no Direct settings, and the
            // check is skipped.
            var url = _connectionTester.GetDirectTestUrl();

            var result = string.Empty;
            // Unlike the other three checks, Direct tracks skipping explicitly, so a skipped run
            // is shown as Failed rather than Succeeded.
            var skipped = true;
            if (String.IsNullOrWhiteSpace(url))
                messages.Add("No server settings specified for Direct - skipping");
            else
            {
                skipped = false;
                messages.Add("Testing URL " + url);
                // An empty string from the tester means success; any other text is taken as the
                // error and is logged on the line after the status.
                result = _connectionTester.RetrieveDataFromDirect(url);
                messages.Add(result == string.Empty ? StatusSucceeded : StatusFailed);
                messages.Add(result);
            }

            // The log is written whether or not the check ran, so a skip still leaves a
            // timestamped entry.
            WriteLogFile(messages, TestDirectFileName);

            // Example: a URL is present and the result is empty, giving Succeeded in green. With a
            // blank URL, skipped stays true, giving Failed in red even though the result is empty.
            if (!skipped && String.IsNullOrWhiteSpace(result))
            {
                TestDirectLabel = StatusSucceeded;
                TestDirectLabelColor = Brushes.Green;
            }
            else
            {
                TestDirectLabel = StatusFailed;
                TestDirectLabelColor = Brushes.Red;
            }
        }

        public void TestMim()
        {
            var messages = new List<String>();

            var url = _connectionTester.GetEntitlementForMimUrl();

            var result = string.Empty;
            // Only a null or empty URL skips here. The MIM check itself is called without the URL,
            // which serves only for the log line.
            if (String.IsNullOrEmpty(url))
                messages.Add("No server settings specified for MIM - skipping");
            else
            {
                messages.Add("Testing URL " + url);
                result = _connectionTester.RetrieveEntitlementForMim();
                messages.Add(result == string.Empty ? StatusSucceeded : StatusFailed);
                messages.Add(result);
            }

            WriteLogFile(messages, TestMimFileName);
            // A skipped check leaves result empty, so a missing MIM URL ends up shown as Succeeded
            // in green, unlike TestDirect.
            if (String.IsNullOrEmpty(result))
            {
                TestMimLabel = StatusSucceeded;
                TestMimLabelColor = Brushes.Green;
            }
            else
            {
                TestMimLabel = StatusFailed;
                TestMimLabelColor = Brushes.Red;
            }
        }

        public void TestMarketplace()
        {
            var messages = new List<String>();

            var url = _connectionTester.GetEntitlementForMarketplaceUrl();


            var result = string.Empty;
            if (String.IsNullOrEmpty(url))
                messages.Add("No server settings specified for Marketplace - skipping");
            else
            {
                messages.Add("Testing URL " + url);
                // The Marketplace URL is passed to the tester. As with MIM, an empty return is
                // success, and a skip keeps result empty and so also shows Succeeded.
                result = _connectionTester.RetrieveEntitlementForMarketplace(url);
                messages.Add(result == string.Empty ? StatusSucceeded : StatusFailed);
                messages.Add(result);
            }

            WriteLogFile(messages, TestMarketplaceFileName);

            if (String.IsNullOrEmpty(result))
            {
                TestMarketplaceLabel = StatusSucceeded;
                TestMarketplaceLabelColor = Brushes.Green;
            }
            else
            {
                TestMarketplaceLabel = StatusFailed;
                TestMarketplaceLabelColor = Brushes.Red;
            }
        }

        public void TestRtd()
        {
            var messages = new List<String>();

            var url = _connectionTester.GetEntitlementForRtdUrl();

            var result = string.Empty;
            if (String.IsNullOrEmpty(url))
                messages.Add("No server settings specified for RTD - skipping");
            else
            {
                messages.Add("Testing URL " + url);
                // Same pattern as Marketplace: the RTD URL is passed in, and either an empty
                // return or a skip gives Succeeded.
                result = _connectionTester.RetrieveEntitlementForRtd(url);
                messages.Add(result == string.Empty ? StatusSucceeded : StatusFailed);
                messages.Add(result);
            }

            WriteLogFile(messages, TestRtdFileName);

            if (String.IsNullOrEmpty(result))
            {
                TestRtdLabel = StatusSucceeded;
                TestRtdLabelColor = Brushes.Green;
            }
            else
            {
                TestRtdLabel = StatusFailed;
                TestRtdLabelColor = Brushes.Red;
            }
        }

        #region Helpers

        /// <summary>
        /// Appends the passed in messages to a log file, preceded by a timestamp line and followed by a separator line.
        /// </summary>
        /// <param name="messages">List of strings representing messages that will appear in log file</param>
        /// <param name="fileName">Name of log file</param>
        private void WriteLogFile(IList<String> messages, string fileName)
        {
            // insert the current time at the beginning of the logging information
            messages.Insert(0, DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss.fff"));
            // The caller's list is changed in place. After the timestamp at the front, a dashed
            // separator and an empty line are appended so that successive runs in the same file
            // stay apart.
            messages.Add(DashedLine);
            messages.Add(string.Empty);
            // AppendAllLines creates the file if it is missing and otherwise adds to its end, so
            // the log grows with every run. Example: a successful Direct test appends six lines:
            // the timestamp, "Testing URL …", "Succeeded", an empty result line, the dashed line
            // and a blank line.
            File.AppendAllLines(Path.Combine(AppDataPath, fileName), messages);
        }

        /// <summary>
        /// Opens the passed in log file with its default application.
        /// </summary>
        /// <param name="fileName"></param>
        private void ViewLogFile(string fileName)
        {
            // Builds the same path WriteLogFile uses. Viewing a log before that kind of test has
            // ever run finds no file and shows a message box instead of starting a process.
            var fullFileName = Path.Combine(AppDataPath, fileName);
            if (File.Exists(fullFileName))
                Process.Start(fullFileName);
            else
                MessageBox.Show("Log file " + fullFileName + " does not exist", "No log file",MessageBoxButtons.OK );
        }

        /// <summary>
        /// Displays the TestDirectConnection.txt file.
        /// </summary>
        public void ViewDirectLogFile()
        {
            // Each View method only forwards its check's file name constant to ViewLogFile.
            ViewLogFile(TestDirectFileName);
        }

        /// <summary>
        /// Displays the TestMimConnection.txt file.
        /// </summary>
        public void ViewMimLogFile()
        {
            ViewLogFile(TestMimFileName);
        }

        /// <summary>
        /// Displays the TestMarketplaceConnection.txt file.
        /// </summary>
        public void ViewMarketplaceLogFile()
        {
            ViewLogFile(TestMarketplaceFileName);
        }

        /// <summary>
        /// Displays the TestRtdConnection.txt file.
        /// </summary>
        public void ViewRtdLogFile()
        {
            ViewLogFile(TestRtdFileName);
        }

        #endregion Helpers
    }
}
