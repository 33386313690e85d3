using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using MelnoRa;
using MelnoRa.Data;
using MelnoRa.UI;
using MIMICShared;
using MIMICShared.Services;
using MIMICShared.ViewModel;
using NetOffice.ExcelApi;
using Unity;
using Utilities;
using Xunit;
using Application = NetOffice.ExcelApi.Application;
using WinForms = System.Windows.Forms;

namespace CommodityAddIn.Tests
{
    public class MelnoRaTests
    {
        private static readonly object Gate = new object();
        private static TestSupport.Server _server;

        private const string JobList =
            "<jobs><job><id>41</id><jobstatus><code>300</code><message>Job finished OK</message></jobstatus></job>" +
            "<job><id>42</id><jobstatus><code>201</code><message>Job loading</message></jobstatus></job>" +
            "<job><jobstatus><message>no id</message></jobstatus></job></jobs>";

        /// <summary>
        /// The upload host on this machine (parsers, job list, new jobs), the address of the uploader's
        /// settings, with the default connection's login.
        /// </summary>
        private static string UploadHost()
        {
            lock (Gate)
            {
                if (_server == null)
                {
                    _server = TestSupport.StartServer(url =>
                        url == "/rs/api/parsers" ? "<configs><config>Default</config><config>Futures</config></configs>"
                        : url == "/rs/api/jobs" ? JobList
                        : "<job><id>42</id><jobstatus><code>100</code></jobstatus></job>");

                    UnityUtils.Initialize();
                    UnityUtils.UnityContainer.RegisterInstance(new ServiceSetting(TestSupport.AddServer(new ServerSettingViewModel(), "http://127.0.0.1:1")));
                }
                Helper.Url4Uploader = _server.Host;
                return _server.Host;
            }
        }

        /// <summary>
        /// A sheet whose data block is B3:C5, with A1 selected and the sheet's default parser set.
        /// </summary>
        private static Application SheetWithData()
        {
            var app = new Application();
            var sheet = (Worksheet)app.Workbooks.Add().ActiveSheet;
            sheet.Range("B3").Value2 = "Date";
            sheet.Range("C3").Value2 = "CL";
            sheet.Range("B4:B5").NumberFormat = "yyyy-mm-dd hh:mm";
            sheet.Range("B4").Value2 = 44200.5;
            sheet.Range("B5").Value2 = 44201.5;
            sheet.Range("C4").Value2 = 41.5;
            sheet.Range("C5").Value2 = "NA";
            sheet.CustomProperties.Add("limdefaultparser", "Futures");
            sheet.Range("A1").Select();
            return app;
        }

        /// <summary>
        /// Opens the upload window. Mono's WinForms context posts to the thread that made the first
        /// control, which need not be this test's, so the workers here complete on the pool and hand
        /// on to the window with BeginInvoke.
        /// </summary>
        private static DataUploadForm ShowForm(Application app)
        {
            WinForms.WindowsFormsSynchronizationContext.AutoInstall = false;
            SynchronizationContext.SetSynchronizationContext(null);
            Uploader.Instance.ShowForm(app);
            return Uploader.Instance.MainForm;
        }

        private static void PumpUntil(Func<bool> done)
        {
            var end = DateTime.Now.AddSeconds(15);
            while (!done() && DateTime.Now < end)
            {
                WinForms.Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(done());
        }

        [Fact]
        public void UploadToolOpensOnTheDataBlockWithTheHostsParsersAndJobs()
        {
            string host = UploadHost();
            DataUploadForm form = ShowForm(SheetWithData());
            try
            {
                var grid = TestSupport.Field<WinForms.DataGridView>(form.GetJobListControl(), "jobGrid");
                PumpUntil(() => grid.Rows.Count == 3);

                Assert.Equal(DataUploadForm.APP_TITLE + "  (" + host + ")", form.Text);
                Assert.Equal(new[] { "Default", "Futures" }, Uploader.Instance.ParserList);
                Assert.Equal("B3:C5", form.GetUploadPanel().SelectionText);
                Assert.Equal("Futures", form.GetUploadPanel().SelectedParser);
                Assert.Equal("FINISHED_OK", grid.Rows[0].Cells[1].Value);
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void UploadRangeReachesTheLastFilledColumnWhenTheBottomRowIsShorter()
        {
            UploadHost();
            var app = SheetWithData();
            ((Worksheet)app.ActiveSheet).Range("D3").Value2 = "NG";
            DataUploadForm form = ShowForm(app);
            try
            {
                Assert.Equal("B3:D5", form.GetUploadPanel().SelectionText);
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void SubmitPostsTheSelectedCellsAsExcelDataXmlAndShowsTheNewJob()
        {
            UploadHost();
            DataUploadForm form = ShowForm(SheetWithData());
            try
            {
                UploadPanel panel = form.GetUploadPanel();
                TestSupport.Field<WinForms.CheckBox>(panel.GetSelectionUI(), "notifyCheckBox").Checked = false;
                lock (_server.Calls) _server.Calls.Clear();

                TestSupport.Field<WinForms.Button>(panel.GetSubmitButton(), "SubmitButton").PerformClick();
                PumpUntil(() => TestSupport.Field<WinForms.Label>(panel.GetUploadProgressUI(), "progressbarstatus").Text == "Job Created. Job ID is 42");

                string post;
                lock (_server.Calls) post = _server.Calls.Single(c => c.StartsWith("POST ")).Substring("POST ".Length);
                Assert.StartsWith("/rs/api/jobs?parser=Futures <ExcelData", post);
                Assert.Contains("uname=\"ann\"", post);
                Assert.Contains("data_units=\"Minutes\"", post);
                Assert.Contains("<Row num=\"1\"><Cols><Col num=\"1\">Date</Col><Col num=\"2\">CL</Col></Cols></Row>", post);
                Assert.Contains("<Row num=\"2\"><Cols><Col num=\"1\">44200.5</Col><Col num=\"2\">41.5</Col></Cols></Row>", post);
                Assert.Contains("<Col num=\"2\">NaN</Col>", post);
                Assert.True(Uploader.Instance.JobController.DataUploaded);
                Assert.Equal(42, Uploader.Instance.JobController.SelectedJob);
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void JobStatusReplyIsReadIntoJobs()
        {
            UploadHost();
            var jobs = new JobController();

            jobs.UpdateJobs(jobs.UploadService.GetAllJobs());

            Assert.Equal(new[] { 41, 42, Job.NoId }, jobs.Jobs.Select(j => j.Id));
            Assert.Equal(JobStatusCode.FINISHED_OK, jobs.Jobs[0].StatusCode);
            Assert.Equal("Job loading", jobs.Jobs[1].Message);
            Assert.True(Job.IsJobFinished(jobs.Jobs[0].StatusCode));
            Assert.False(Job.IsJobFinished(jobs.Jobs[1].StatusCode));
        }

        [Fact]
        public void UploadHostIsSavedAndReadBack()
        {
            string host = UploadHost();
            string config = TestSupport.NewTempFolder("melnora");
            var configHome = TestSupport.SetEnvironment("XDG_CONFIG_HOME", config);
            try
            {
                Directory.CreateDirectory(Helper.GetPathFromEnv());
                using (var settings = new UploadSetting())
                {
                    settings.Show();
                    Assert.Equal(host, TestSupport.Field<WinForms.TextBox>(settings, "textBox1").Text);
                    TestSupport.Field<WinForms.TextBox>(settings, "textBox1").Text = "http://127.0.0.1:9";
                    TestSupport.Field<Telerik.WinControls.UI.RadButton>(settings, "radButtonOK").PerformClick();
                    Assert.True(settings.UploaderHostChanged);
                }

                Helper.Url4Uploader = null;
                using (var settings = new UploadSetting())
                {
                    settings.Show();
                    Assert.Equal("http://127.0.0.1:9", TestSupport.Field<WinForms.TextBox>(settings, "textBox1").Text);
                }
            }
            finally
            {
                configHome.Dispose();
                Helper.Url4Uploader = host;
                Directory.Delete(config, true);
            }
        }
    }
}
