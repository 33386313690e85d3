/*
 * Runs one worksheet formula from parsing to plotting. ParseParameters marks the request as a
 * refresh and parses it. BuildMetaData or BuildMetaDataSync then attaches a completion callback
 * and asks the request for metadata. If metadata comes back without an error, the callback builds
 * a query string and starts a DataQueryJob. Its finish handler stores the response and plots it on
 * Excel's macro thread through a horizontal or vertical template. The asynchronous chain publishes
 * a DataRefreshEvent carrying ID when metadata fails or the job finishes; the sync chain only sets
 * RequestProcessed.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using Microsoft.Practices.Composite.Events;
using Unity;
using MIMICShared;
using MIMICShared.Model;
using MIMICShared.ViewModel;
using MIMICXLUIFunc.Infrastructure;
using MIMICXLUIFunc.Services;
using NetOffice.ExcelApi;
using ExcelDna.Integration;
using MIMICXLUIFunc.ViewModel;

namespace MIMICXLUIFunc.Models
{
    public class ReportBuilder
    {
        private IDataRequest _request;
        /// <summary>
        /// Set only by the metadata callbacks, and only once metadata was built without an error.
        /// </summary>
        private DataQueryJob _queryJob;

        private string _errorMessage = string.Empty;
        private MainViewModel _mainViewModel;

        private delegate void PlotDelegate(IDataRequest request, DataRequestResponse response);

        public IDataRequest Request
        {
            get { return _request; }
            set { _request = value; }
        }

        /// <summary>
        /// Assigned before the status check, so it also holds responses that failed.
        /// </summary>
        public DataRequestResponse Response { get; private set; }

        private Application XLApp { get; set; }
        private IUnityContainer UnityContainer { get; set; }

        public int ID { get; private set; }

        public bool IsOffice2003 { get; set; }
        public ReportBuilder(IUnityContainer container, Application app, IDataRequest request, int id, bool isOffice2003, MainViewModel mainViewModel)
        {
            XLApp = app;
            UnityContainer = container;
            Request = request;
            ID = id;
            IsOffice2003 = isOffice2003;
            _mainViewModel = mainViewModel;
        }

        /// <summary>
        /// Resolved from the container on every read, not cached.
        /// </summary>
        public ServerSettingViewModel Settings
        {
            get { return UnityContainer.Resolve<ServerSettingViewModel>(); }
        }

        /// <summary>
        /// Set true at each exit that ends the request: cancellation during the metadata callback,
        /// metadata error, or job completion.
        /// </summary>
        public bool RequestProcessed { get; set; }
        public bool ResultHandled { get; set; }

        #region Metadata Call

        /// <summary>
        /// If a refresh was cancelled, the formula cell is disposed and nothing is parsed. On
        /// failure the callback is detached and the message recorded before rethrowing, so the
        /// caller still sees the exception.
        /// </summary>
        public void ParseParameters()
        {
            try
            {
                if (MIMICShared.Helper.RefreshCancelled)
                {
                    Request.FormulaCell.Dispose();
                    return;
                }
                Request.IsRefreshFormula = true;
                Request.ParseFunction();
            }
            catch (Exception ex)
            {
                Request.MetacompleteCallBack = null;
                ErrorMessage = ex.Message;
                throw;
            }
        }

        public void BuildMetaData()
        {
            try
            {
                if (MIMICShared.Helper.RefreshCancelled)
                {
                    Request.FormulaCell.Dispose();
                    return;
                }
                // Must be attached before BuildMetaData starts, because the request reports
                // completion through it. It is detached again in the callback's finally block, or
                // in the catch below if building throws.
                Request.MetacompleteCallBack = MetaDataCompleteCallback;
                Request.BuildMetaData();
            }
            catch (Exception ex)
            {
                Request.MetacompleteCallBack = null;
                ErrorMessage = ex.Message;
                throw;
            }
        }

        /// <summary>
        /// Continues the asynchronous chain once the request has metadata; events are published
        /// with this builder's ID.
        /// </summary>
        public void MetaDataCompleteCallback(int id)
        {
            try
            {
                if (MIMICShared.Helper.RefreshCancelled)
                {
                    Request.FormulaCell.Dispose();
                    RequestProcessed = true;
                    return;
                }

                // An empty metadata error leaves ErrorMessage empty and lets the query start.
                ErrorMessage = Request.ErrorMessage;
                if (string.IsNullOrEmpty(Request.ErrorMessage))
                {
                    var queryString = Request.BuildQueryString();
                    // The job reports back through DataRequestJobFinished, so RequestProcessed
                    // stays false until then.
                    _queryJob = new DataQueryJob(UnityContainer, queryString, DataRequestJobFinished, Request);
                }
                else
                {
                    // Metadata failed and no job will run, so listeners are notified here instead.
                    RequestProcessed = true;
                    UnityContainer.Resolve<IEventAggregator>().GetEvent<DataRefreshEvent>().Publish(ID);
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                RequestProcessed = true;
                UnityContainer.Resolve<IEventAggregator>().GetEvent<DataRefreshEvent>().Publish(ID);
            }finally
            {
                // Detached in every case so a later metadata build cannot call back into this
                // builder through the same property.
                Request.MetacompleteCallBack = null;
            }
        }

        /// <summary>
        /// Same steps as BuildMetaData, but through the request's synchronous build and the Sync
        /// callback chain, which publishes no event.
        /// </summary>
        public void BuildMetaDataSync()
        {
            try
            {
                if (MIMICShared.Helper.RefreshCancelled)
                {
                    Request.FormulaCell.Dispose();
                    return;
                }
                Request.MetacompleteCallBack = MetaDataCompleteCallbackSync;
                Request.BuildMetaDataSync();
            }
            catch (Exception ex)
            {
                Request.MetacompleteCallBack = null;
                ErrorMessage = ex.Message;
                throw;
            }
        }

        /// <summary>
        /// Mirrors MetaDataCompleteCallback, but routes the job to DataRequestJobFinishedSync and
        /// publishes nothing on error.
        /// </summary>
        public void MetaDataCompleteCallbackSync(int id)
        {
            try
            {
                if (MIMICShared.Helper.RefreshCancelled)
                {
                    Request.FormulaCell.Dispose();
                    RequestProcessed = true;
                    return;
                }

                ErrorMessage = Request.ErrorMessage;
                if (string.IsNullOrEmpty(Request.ErrorMessage))
                {
                    var queryString = Request.BuildQueryString();
                    _queryJob = new DataQueryJob(UnityContainer, queryString, DataRequestJobFinishedSync, Request);
                }
                else
                {
                    RequestProcessed = true;
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                RequestProcessed = true;
            }finally
            {
                Request.MetacompleteCallBack = null;
            }
        }

        #endregion

        public void PutReportBuilderInQueue(ReportBuilder builder)
        {
            
        }

        /// <summary>
        /// On cancellation it returns at once, but the finally block still marks the request
        /// processed, publishes the refresh event and calls CheckForDispose on the main view model.
        /// A non-OK status becomes readable error text without plotting. Otherwise Plot blocks
        /// until the sheet is written.
        /// </summary>
        public void DataRequestJobFinished(DataRequestResponse response)
        {
            try
            {
                if (MIMICShared.Helper.RefreshCancelled)
                {
                    return;
                }

                Response = response;

                if (response.status != Status.OK)
                {
                    ErrorMessage = ManipulateStatusMsg(response);
                    return;
                }

                Plot(Request, response);
                // Plot catches its own exceptions and stores the message on the request, so the
                // error is read back from there.
                ErrorMessage = Request.ErrorMessage;
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                MIMICShared.Helper.LogError(ex);
            }
            finally
            {
                RequestProcessed = true;
                UnityContainer.Resolve<IEventAggregator>().GetEvent<DataRefreshEvent>().Publish(ID);
                _mainViewModel.CheckForDispose();
            }

        }
        /// <summary>
        /// Same steps as DataRequestJobFinished, except that no DataRefreshEvent is published.
        /// </summary>
        public void DataRequestJobFinishedSync(DataRequestResponse response)
        {
            try
            {
                if (MIMICShared.Helper.RefreshCancelled)
                {
                    return;
                }

                Response = response;

                if (response.status != Status.OK)
                {
                    ErrorMessage = ManipulateStatusMsg(response);
                    return;
                }
                Plot(Request, response);
                ErrorMessage = Request.ErrorMessage;
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                MIMICShared.Helper.LogError(ex);
            }
            finally
            {
                RequestProcessed = true;
                _mainViewModel.CheckForDispose();
            }

        }

        /// <summary>
        /// Queues the template run onto Excel's macro context and blocks the caller on an
        /// AutoResetEvent. The wait ends when the macro finishes or after 30*60*1000 = 1,800,000 ms
        /// (30 minutes). It must be called from a thread other than the one that runs queued
        /// macros, or the wait can only end at the timeout.
        /// </summary>
        public static void Plot(IDataRequest request, DataRequestResponse response)
        {
            AutoResetEvent flag4Plot = new AutoResetEvent(false);

            ExcelAsyncUtil.QueueAsMacro(() =>
            {
                try
                {
                    var dataReq = request as DataRequest;
                    // A request that is not a DataRequest is skipped; the finally block still
                    // releases the waiting caller.
                    if (dataReq == null) return;
                    // HorizontalPlot picks the template; both receive false for the Office 2003
                    // flag.
                    if (dataReq.HorizontalPlot)
                    {
                        var horizontalTemplate = new HorizontalTemplate(dataReq, response, false);
                        horizontalTemplate.Plot();
                    }
                    else
                    {
                        VerticalTemplate verticalTemplate = new VerticalTemplate(dataReq, response, false);
                        verticalTemplate.Plot();
                    }
                    // Clearing the captured variables lets GC.Collect reclaim the request and
                    // response held by the closure.
                    request = null;
                    response = null;
                    GC.Collect();
                }
                catch (Exception e)
                {
                    MIMICShared.Helper.LogError(e);
                    if (request != null)
                    {
                        request.ErrorMessage = e.Message;
                    }
                }
                finally
                {
                    // Set in finally so the waiting thread is released even after an exception.
                    flag4Plot.Set();
                }
            });
            // The result of WaitOne is ignored, so after a timeout the method returns whether or
            // not plotting finished.
            flag4Plot.WaitOne(30 * 60 * 1000);
        }

        public bool HasError
        {
            get
            {
                return !String.IsNullOrEmpty(ErrorMessage);
            }
        }

        public string FormulaAddr  //for log only
        {
            get { return _request.SheetName + ":" + _request.CellAddress; }
        }

        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            // Null or empty is stored as given. Anything else is prefixed with sheet and cell:
            // sheet Data, cell A1 and "No Data Returned" give "Data:A1 No Data Returned". A value
            // that already carries a prefix gets a second one.
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    _errorMessage = value;
                    return;
                }
                _errorMessage = String.Format("{0}:{1} {2}", _request.SheetName, _request.CellAddress, value);
            }
        }

        /// <summary>
        /// A null response gives an empty string, and an empty statusMsg gives "Request failed with
        /// status " plus the status. A NOT_ENTITLED status, or "is not entitled" found after the
        /// first character, appends a line with support contact details. Any other message is
        /// returned unchanged.
        /// </summary>
        private static string ManipulateStatusMsg(DataRequestResponse response)
        {
            if (response == null || string.IsNullOrEmpty(response.statusMsg))
            {
                return response == null ? string.Empty : "Request failed with status " + response.status;
            }

            if (response.status == Status.NOT_ENTITLED || response.statusMsg.IndexOf("is not entitled", StringComparison.Ordinal) > 0)
            {
                return response.statusMsg +
                  "\nPlease contact data-support@vendor-support.example or 1-800-555-0100.";
            }

            return response.statusMsg;
        }

        
    }
}
