using System;
using System.Threading;
using MelnoRa.Data;
using MelnoRa.Model;
using MelnoRa.UI;
using MIMICShared;
using NetOffice.ExcelApi;
using Utilities;

namespace MelnoRa
{
    /// <summary>
    /// The upload panel's actions: the selection taken from Excel, the submit of the selected
    /// range to the chosen parser, and the panel's state after the reply.
    /// </summary>
    public class UploadController
    {
        /// <summary>
        /// The format attribute of the ExcelData sent.
        /// </summary>
        public const string ExcelDataFormat = "xml";

        private readonly JobUploadData _jobData = new JobUploadData();
        private readonly UploadTask _uploadTask = new UploadTask();

        public JobUploadData JobData
        {
            get { return _jobData; }
        }

        public UploadTask UploadTask
        {
            get { return _uploadTask; }
        }

        private static UploadPanel Panel
        {
            get { return Uploader.Instance.MainForm.GetUploadPanel(); }
        }

        /// <summary>
        /// A new start: the data of the last upload are dropped and the selection text shows the
        /// range selected in Excel.
        /// </summary>
        public void Init()
        {
            _jobData.InitData();
            Range selection = Uploader.Instance.XLApp.GetSelection();
            Panel.SelectionText = selection == null ? string.Empty : selection.GetAddress();
            if (selection != null)
            {
                selection.Dispose();
            }
        }

        public void SetUIState(UploadUIState state)
        {
            Panel.UIState = state;
        }

        /// <summary>
        /// The worksheet property of that name on the active sheet, or null.
        /// </summary>
        public string GetBeldalorPropertyInWorksheet(string name)
        {
            Worksheet sheet = Uploader.Instance.XLApp.GetActiveSheet();
            try
            {
                foreach (CustomProperty property in sheet.GetCustomProperties())
                {
                    if (property.GetName() == name)
                    {
                        return Convert.ToString(property.GetValue(), AddinConstants.MIMIC_FORMATPROVIDER);
                    }
                }
            }
            catch (Exception e)
            {
                Helper.LogError(e);
            }
            finally
            {
                sheet.Dispose();
            }
            return null;
        }

        /// <summary>
        /// Checks the selection and the parser, then sends the selected cells as ExcelData on the
        /// upload worker; the reply comes back through OnSubmitComplete.
        /// </summary>
        public void SubmitJob()
        {
            UploadPanel panel = Panel;
            UploadSelectionUI selectionUI = panel.GetSelectionUI();
            _jobData.SelectedAddress = panel.SelectionText;
            bool selectionValid = _jobData.ValidateData();
            selectionUI.SelectionStatusText = selectionValid ? string.Empty : "Invalid selection";
            if (!selectionUI.ValidateParserSelection() || !selectionValid)
            {
                return;
            }

            SetUIState(UploadUIState.UPLOADING);
            Uploader.Instance.JobController.SelectedJob = Job.NoId;
            ExcelData data = _jobData.GenerateXml(UploadService.Instance.Settings.username, ExcelDataFormat);
            var upload = new UploadData(data, panel.SelectedParser, selectionUI.GetNotifyCheckBoxState())
            {
                Context = SynchronizationContext.Current
            };
            _uploadTask.upload(upload);
        }

        /// <summary>
        /// The upload's reply: a job was created when the upload task selected its id. The status
        /// is shown under the bar and the job list is loaded again.
        /// </summary>
        public void OnSubmitComplete(string jobCompletionStatus)
        {
            JobController jobs = Uploader.Instance.JobController;
            jobs.DataUploaded = jobs.SelectedJob != Job.NoId;
            Panel.GetUploadProgressUI().SetJobStatusString(jobCompletionStatus);
            SetUIState(UploadUIState.UPLOADED);
            Uploader.Instance.MainForm.GetJobListControl().LoadJobs();
        }
    }
}
