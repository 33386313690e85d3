/*
 * Hosts the selection, submit and progress controls of the upload pane and drives them from one
 * state value. Assigning UIState stores the state and at once reconfigures every child control.
 * init and AfterUploadHostChange both reload the parser list, pre-select a block of worksheet data
 * when only one cell is selected, and reset to INITIAL. Only init also restores the default parser
 * stored in the worksheet. Getters expose the child controls so other code can read the choices or
 * drive the progress bar.
 */
using MelnoRa.Model;
using MIMICShared;
using NetOffice.ExcelApi;
using NetOffice.ExcelApi.Enums;
using System;
using System.Windows.Forms;
using Utilities;

namespace MelnoRa.UI
{
    public partial class UploadPanel : UserControl
    {
        /// <summary>
        /// Starts at NONE, which SetupUIBasedOnState treats as a no-op, so the designer's
        /// assignment of NONE changes nothing.
        /// </summary>
        UploadUIState uistate = UploadUIState.NONE;
        public UploadPanel()
        {
            InitializeComponent();

        }

        public void init()
        {
            uploadSelectionUI1.ResetParserList(Uploader.Instance.ParserList);
            FindUsedRange();
            UIState = UploadUIState.INITIAL;
            // Runs after the list reload because the SelectedParser setter ignores names that are
            // not in the list; an unknown or null default leaves the combo box with no selection.
            uploadSelectionUI1.SelectedParser =
                Uploader.Instance.UploadController.GetBeldalorPropertyInWorksheet("limdefaultparser");
        }

        public void AfterUploadHostChange()
        {
            // Clearing the combo box items also clears its current choice, and unlike init this
            // method restores no default parser.
            uploadSelectionUI1.ResetParserList(Uploader.Instance.ParserList);
            FindUsedRange();
            UIState = UploadUIState.INITIAL;
        }
        public UploadButtonUI GetSubmitButton()
        {
            return uploadButtonUI1;
        }
        public UploadSelectionUI GetSelectionUI()
        {
            return uploadSelectionUI1;
        }
        public UploadProgressBar GetUploadProgressUI()
        {
            return jobUploadProgress1.GetProgressBar();
        }

        public UploadUIState UIState
        {
            get
            {
                return uistate;
            }
            set
            {
                // The setter re-applies the UI setup on every assignment, even when the value is
                // unchanged, so assigning INITIAL again re-runs the controller's Init.
                uistate = value;
                SetupUIBasedOnState(uistate);
            }
        }

        private void FindUsedRange()
        {
            NetOffice.ExcelApi.Worksheet aSheet = Uploader.Instance.XLApp.GetActiveSheet();
            NetOffice.ExcelApi.Range aSelection = Uploader.Instance.XLApp.GetSelection();
            try
            {
                // A selection of two or more cells is kept as the user made it; only a single-cell
                // selection starts the search below.
                if (aSelection.GetCells().GetCount() >= 2)
                {
                    // user has already selected a range
                    // don't do anything        
                }
                else
                {
                    // This code is to identify data table once user selects one empty cell.
                    // This code is not accurate since if seperated data table are in same worksheet, it will capture both tables.
                    NetOffice.ExcelApi.Range Xfind = aSheet.GetCell(1, 1);
                    // The start cell is A1 if A1 holds text, otherwise the first nonblank cell
                    // found by scanning forward by rows after A1. If the sheet is blank, the start
                    // stays at row 1, column 1.
                    long sRow = 1;
                    long sCol = 1;
                    if (!string.IsNullOrEmpty(Xfind.GetText()))
                    {
                        // A1
                        sRow = 1; sCol = 1;
                    }
                    else
                    {
                        Range Xfind2 = aSheet.GetCells().InvokeMethodOnUsCulture(
                            "Find", "*", aSheet.GetCell(1, 1)
                            , null, null, XlSearchOrder.xlByRows, XlSearchDirection.xlNext, null, null, null) as Range;
                        if (Xfind2 != null)
                        {
                            sRow = Xfind2.GetRow();
                            sCol = Xfind2.GetColumn();
                        }
                    }

                    // Search for used Range
                    Range UsedCells = aSheet.GetCells().InvokeMethodOnUsCulture(
                            "Find", "*", null
                            , null, null, XlSearchOrder.xlByRows, XlSearchDirection.xlPrevious, null, null, null) as Range;
                    // Searching backwards by rows from the default start wraps round to the last
                    // nonblank row, which closes the range; searching backwards by columns gives the
                    // last nonblank column. On an empty sheet both
                    // ends stay at row 1, column 1, so only A1 is selected.
                    long rows = 1;
                    int cols = 1;
                    if (UsedCells != null)
                    {
                        rows = UsedCells.GetRow();
                        Range LastColCell = aSheet.GetCells().InvokeMethodOnUsCulture(
                            "Find", "*", null
                            , null, null, XlSearchOrder.xlByColumns, XlSearchDirection.xlPrevious, null, null, null) as Range;
                        // Example: with data only in B3:D10, the start search finds B3, the
                        // backward row search lands in row 10 and the backward column search in
                        // column 4, so B3:D10 is selected. The column of the row hit is used only
                        // when the column search finds nothing.
                        cols = (LastColCell != null) ? LastColCell.GetColumn() : UsedCells.GetColumn();
                    }
                    Range first = aSheet.GetCell(sRow, sCol);
                    Range last = aSheet.GetCell(rows, cols);
                    aSheet.GetRange(first, last).Select();
                }
            }
            catch (Exception e)
            {
                // Any failure is logged and swallowed, so the caller continues with the user's
                // selection as it was.
                Helper.LogError(e);
            }
            finally
            {
                // The sheet and selection wrappers are released on every path, including after an
                // error.
                aSheet.Dispose();
                aSelection.Dispose();

            }
        }
        private void SetupUIBasedOnState(UploadUIState state)
        {
            switch (state)
            {
                case UploadUIState.NONE:
                    // do nothing
                    break;
                // INITIAL re-enables input, clears both status labels, empties the progress area
                // and also resets the upload controller.
                case UploadUIState.INITIAL:
                    uploadSelectionUI1.EnableSelectionTextbox(true);
                    uploadSelectionUI1.EnableREF(true);
                    uploadSelectionUI1.SelectionStatusText = string.Empty;
                    uploadSelectionUI1.ParserStatusText = string.Empty;
                    uploadButtonUI1.Enable(true);
                    SetProgressBarState(Progressbarstate.INIT);
                    Uploader.Instance.UploadController.Init();
                    break;
                // UPLOADING disables the selection box, the range picker and the submit button
                // while the job runs.
                case UploadUIState.UPLOADING:
                    SetProgressBarState(Progressbarstate.UPLOADBEGIN);
                    uploadSelectionUI1.EnableSelectionTextbox(false);
                    uploadSelectionUI1.EnableREF(false);
                    uploadButtonUI1.Enable(false);
                    break;
                case UploadUIState.UPLOADED:
                    // Success or failure is read from the job controller's DataUploaded flag at
                    // the moment this state is set.
                    Progressbarstate s = (Uploader.Instance.JobController.DataUploaded) ? Progressbarstate.SUCCESS : Progressbarstate.FAIL;
                    SetProgressBarState(s);
                    uploadSelectionUI1.EnableSelectionTextbox(true);
                    uploadSelectionUI1.EnableREF(true);
                    uploadButtonUI1.Enable(true);
                    break;
            }
        }

        public string SelectionText
        {
            get
            {
                return uploadSelectionUI1.SelectionText;
            }
            set
            {
                uploadSelectionUI1.SelectionText = value;
            }
        }
        /// <summary>
        /// Delegates to the progress control inside jobUploadProgress1, the same object that
        /// GetUploadProgressUI returns.
        /// </summary>
        public void SetProgressBarState(Progressbarstate state)
        {
            jobUploadProgress1.GetProgressBar().SetProgressBar(state);
        }


        public string SelectedParser
        {
            get
            {
                return uploadSelectionUI1.SelectedParser;
            }
            set
            {
                uploadSelectionUI1.SelectedParser = value;
            }
        }

    }
}
