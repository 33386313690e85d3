using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MelnoRa.UI;
using MIMICShared;
using Application = NetOffice.ExcelApi.Application;

namespace MelnoRa
{
    /// <summary>
    /// The Data Upload tool's one instance: the Excel application it reads from, its window
    /// (DataUploadForm), the parser list of the upload host and the controllers of the upload and
    /// of the job list.
    /// </summary>
    public class Uploader
    {
        private static readonly Uploader _instance = new Uploader();

        public UserWaitForm parserListForm;

        private Uploader()
        {
            ParserList = new List<string>();
            UploadController = new UploadController();
            JobController = new JobController();
        }

        public static Uploader Instance
        {
            get { return _instance; }
        }

        public Application XLApp { get; private set; }

        public DataUploadForm MainForm { get; private set; }

        public UploadController UploadController { get; private set; }

        public JobController JobController { get; private set; }

        public List<string> ParserList { get; private set; }

        /// <summary>
        /// Takes the Excel application and creates the window (again, once it was closed). While
        /// the parser list is empty it is fetched from the upload host first.
        /// </summary>
        public void Init(Application xlApp)
        {
            XLApp = xlApp;
            if (MainForm == null || MainForm.IsDisposed)
            {
                MainForm = new DataUploadForm();
            }
            if (ParserList.Count == 0)
            {
                if (parserListForm == null || parserListForm.IsDisposed)
                {
                    parserListForm = new UserWaitForm();
                }
                parserListForm.StartPosition = FormStartPosition.CenterScreen;
                parserListForm.ShowDialog();
                InitParserList(parserListForm.ParserList);
                parserListForm.Close();
            }
        }

        /// <summary>
        /// Opens the window on the active sheet: the data block is selected, the parsers offered
        /// and the host's jobs listed.
        /// </summary>
        public void ShowForm(Application xlApp)
        {
            Init(xlApp);
            MainForm.InitUI();
            MainForm.Show();
            MainForm.Activate();
            MainForm.PostUIOpen();
        }

        /// <summary>
        /// Takes the parser names of UserWaitForm.ParserList ("A;B;").
        /// </summary>
        public void InitParserList(string parsers)
        {
            ParserList.Clear();
            if (string.IsNullOrEmpty(parsers))
            {
                return;
            }
            ParserList.AddRange(parsers.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
        }

        public bool IsFormVisible()
        {
            return MainForm != null && !MainForm.IsDisposed && MainForm.Visible;
        }

        public bool IsFormHidden()
        {
            return !IsFormVisible();
        }

        /// <summary>
        /// Tells the user how a job they asked to hear about finished, while the window is not
        /// open.
        /// </summary>
        public void SetStatus(string status)
        {
            MessageBox.Show(status, DataUploadForm.APP_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// The REF button: the window steps aside while the user selects the data in Excel, and
        /// the address selected becomes the selection text.
        /// </summary>
        public void ShowRefEditControl()
        {
            UploadPanel panel = MainForm.GetUploadPanel();
            MainForm.Hide();
            try
            {
                string address = ForRefEditHelper.PromptForRangeAddress(DataUploadForm.APP_TITLE, "Select the data to upload", panel.SelectionText);
                if (!string.IsNullOrEmpty(address))
                {
                    panel.SelectionText = address;
                }
            }
            finally
            {
                MainForm.Show();
            }
        }
    }
}
