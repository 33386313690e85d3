/*
 * Refreshes the add-in's worksheet formulas in Excel for a selected range, a single cell, one
 * sheet or a whole workbook, and closes its progress window when the work ends. Formula cells are
 * found by text pattern with Range.Find and FindNext, queued onto Excel's macro context through
 * ExcelAsyncUtil.QueueAsMacro while the calling thread waits on an AutoResetEvent. Request-type
 * formulas each get a DataRequest and ReportBuilder placed in a slot numbered by a running index
 * modulo NumOfParallelRequests. Finished jobs come back through the DataRefreshEvent subscription
 * to DataRequestJobFinished, which writes error comments and counts down
 * CurrentNumOfLIMSR_CS_QR_FX. Element formulas are re-entered and chart formulas are refreshed
 * inline, and HandleClose runs once that shared counter reaches zero or every attempted formula
 * has failed.
 */
using System;
using DevExpress.Xpf.Core;
using System.Collections.Generic;
using Microsoft.Practices.Composite.Events;
using Unity;
using MIMICShared;
using MIMICShared.Model;
using NetOffice.ExcelApi;
using NetOffice.ExcelApi.Enums;
using Utilities;
using ExcelDna.Integration;
using STH = MIMICShared.Helper;
using Win = System.Windows;
using MIMICShared.Images;
using System.Threading;
using MIMICXLUIFunc.Models;
using MIMICXLUIFunc.Infrastructure;
using MIMICShared.ViewModel;
using System.Net;
using System.Runtime.InteropServices;
using SelraVik.Services;
using SelraVik.Class;

using EvdaNex.RTD;
using System.Linq;

namespace MIMICXLUIFunc.ViewModel
{
  /// <summary>
  /// Main ViewModel
  /// </summary>
  public class MainViewModel : ModelBase, IDisposable
  {
    #region Public Instance Properties
    /// <summary>
    /// Window whose Dispatcher runs the close and dispose work; while it is null, HandleClose and
    /// CheckForDispose skip all UI steps.
    /// </summary>
    private Win.Window _view;
    public Win.Window View
    {
      get
      {
        return _view;
      }
      set
      {
        _view = value;
      }
    }

    public bool IsDirect
    {
      get;
      set;
    }

    public bool IsCE
    {
      get;
      set;
    }

    /// <summary>
    /// Resolves Settings, FeaturesEntitled and the event aggregator each time they are used, so
    /// every lookup sees the container's current registration.
    /// </summary>
    private readonly IUnityContainer _unityContainer;
    private bool _hasFailed;
    /// <summary>
    /// Token from the constructor's DataRefreshEvent subscription; HandleClose uses it to stop
    /// DataRequestJobFinished from receiving further callbacks.
    /// </summary>
    private readonly SubscriptionToken _token;
    #endregion
    #region Private data
    /// <summary>
    /// Static, so it is shared by every instance: each refresh entry point resets it to zero, and
    /// it is raised with Interlocked for each element formula that has a data point function.
    /// </summary>
    public static int NumOfDataPointUDF;
    /// <summary>
    /// Holds one ReportBuilder per parallel slot; DataRequestJobFinished looks up a finished job by
    /// its slot index, so a slot that is reused points only at its latest report.
    /// </summary>
    private List<ReportBuilder> _reportObjs;
    /// <summary>
    /// Compared with _noOfFormulas in the finally blocks: when both are non-zero and equal, every
    /// attempted request failed and no callback will close the window, so it closes at once.
    /// </summary>
    int _noOfErrors;
    /// <summary>
    /// Keep track of the number of formulas that we are actually trying to call
    /// </summary>
    int _noOfFormulas;
    /// <summary>
    /// Current Progress for refresh all operations.
    /// </summary>
    int _progress = 0;
    /// <summary>
    /// Number of request and chart formulas still expected to finish. It is decremented by
    /// DataRequestJobFinished, by inline chart refreshes and by failures, and a value below one
    /// triggers the close.
    /// </summary>
    private int CurrentNumOfLIMSR_CS_QR_FX;
    /// <summary>
    /// Snapshot of the starting count; batching waits and slot signalling happen only when it
    /// exceeds NumOfParallelRequests.
    /// </summary>
    private int OriginalNumOfLIMSR_CS_QR_FX;
    #endregion

    #region Progress Bar
    /// <summary>
    /// Gets or sets the current Progress.
    /// </summary>
    /// <value>The current Progress.</value>
    public int Progress
    {
      get { return _progress; }
      // Raises the change notification so a bound progress bar updates.
      set
      {
        _progress = value;
        OnPropertyChanged("Progress");
      }
    }

    /// <summary>
    /// Maximum Progress
    /// </summary>
    private int _maxProgress = 100;

    /// <summary>
    /// Gets or sets the Progress Max.
    /// </summary>
    /// <value>The Progress Max.</value>
    public int MaxProgress
    {
      get { return _maxProgress; }
      set
      {
        _maxProgress = value; OnPropertyChanged("MaxProgress");
      }
    }

    /// <summary>
    /// Increases the progress to max.
    /// </summary>
    private void IncreaseProgressToMax()
    {
      // Sets Progress to a fixed 100 whatever MaxProgress holds, then blocks the calling thread
      // for 200 ms before HandleClose goes on to unsubscribe and close.
      try
      {
        //Mark progress bar as complete
        Progress = 100;
        System.Threading.Thread.Sleep(200);
      }
      catch (Exception ex)
      {
        STH.LogError(string.Format("Error occurred on IncreaseProgressToMax, e={0}", ex.Message));
      }
    }
    #endregion

    /// <summary>
    /// Backing field for ErrorMessage; the range refresh decides success by whether it is empty,
    /// for example an empty string gives HandleClose(true).
    /// </summary>
    private string _errorMsgSb = string.Empty;

    // To run the requests in parallel, we keep a collection of WaitHandles, signaled suggests its request is done
    AutoResetEvent[] Tasks = new AutoResetEvent[GlobalSettingsUtils.NumOfParallelRequests];

    /// <summary>
    /// Feeds HasAnyError and the error window. Several catch paths remove the current message once
    /// it has been written into a cell comment, and each call removes one matching entry.
    /// </summary>
    List<string> Errors = new List<string>();

    /// <summary>
    /// The subscription made here delivers DataRequestJobFinished callbacks for the whole life of
    /// the view model, until HandleClose unsubscribes.
    /// </summary>
    public MainViewModel(Application xlapp, IUnityContainer container, string wbName, bool isDirect, bool isCE)
    {
      XLApp = xlapp;
      WbName = wbName;
      _unityContainer = container;
      _token = _unityContainer.Resolve<IEventAggregator>().GetEvent<DataRefreshEvent>().Subscribe(DataRequestJobFinished);
      // ServicePointManager settings are process-wide in .NET Framework, so turning off Expect:
      // 100-continue affects every later HTTP request in the process, not just this one.
      ServicePointManager.Expect100Continue = false;
      _hasFailed = false;
      _reportObjs = new List<ReportBuilder>();
      IsDirect = isDirect;
      IsCE = isCE;
    }
    #region Core Public Properties
    /// <summary>
    /// Cleared by Dispose; Refresh and RefreshAll return early while it is null.
    /// </summary>
    public Application XLApp { get; set; }

    public ServerSettingViewModel Settings
    {
      get
      {
        // Resolved again on each access rather than cached.
        return _unityContainer.Resolve<ServerSettingViewModel>();
      }
    }

    FeaturesEntWithoutUserName FeaturesEntitled
    {
      get
      {
        // GetNotEntitledReason returns a non-empty reason for a function the user may not call;
        // callers treat an empty or null result as entitled.
        return _unityContainer.Resolve<FeaturesEntWithoutUserName>();
      }
    }
    #endregion

    #region Refresh Range of Cells
    /// <summary>
    /// Refreshes the formulas in Rng. There are three routes: the offsets recorded for several CS
    /// formulas in one pass, a single cell handed to RefreshOne, or a search of the range's formula
    /// cells pattern by pattern. The pattern order is fixed: request formulas first, then element
    /// patterns with refetch on, then the MORN patterns with it off.
    /// </summary>
    public void Refresh()
    {
      NumOfDataPointUDF = 0;
      _noOfErrors = 0;
      _noOfFormulas = 0;
      _reportObjs.Clear();
      Errors.Clear();
      ErrorMessage = string.Empty;
      // Keeps CheckForDispose from disposing the Excel objects while passes are still queuing
      // work; it is set before the null checks below.
      IsRefreshing = true;
      if (XLApp == null)
      {
        return;
      }
      if (Rng == null)
      {
        return;
      }

      // The offsets list is cleared after use so a later refresh does not reuse the same cells.
      if(STH.HasMultipleCsInOnePass)
      {
        RefreshMultipleCSFunction(Rng, STH.RangesOffSet4CsInOnePass);
        STH.RangesOffSet4CsInOnePass.Clear();
        return;
      }

      if (STH.SingleCell(Rng))
      {
        RefreshOne(Rng);
        return;
      }

      try
      {
        // Returning here is inside the try, so the finally still runs and, with no reports queued,
        // closes the window.
        Cells = STH.GetFormulaCells(Rng);
        if (Cells == null) return;

        int index = 0;
        var found = false;
        // Counted before anything is dispatched so the counter already covers every request and
        // chart formula when the first completion arrives; the copy fixes whether batching
        // applies.
        CurrentNumOfLIMSR_CS_QR_FX = FindNumOfLIMSR_CS_QR_FX_Cells(Cells);
        OriginalNumOfLIMSR_CS_QR_FX = CurrentNumOfLIMSR_CS_QR_FX;
        // index and found are passed by ref through every pass, so slot numbering continues across
        // patterns instead of restarting at zero.
        RefreshFunctionSR_CS_QR_FX(Cells, ref index, ref found);

        // The element patterns in this range pass all use needElementRefetch set to true.
        RefreshByFunction(Cells, ref index, AddinConstants.MIMConvPointFindPattern, ref found, true);
        RefreshByFunction(Cells, ref index, AddinConstants.MIMDataPointFindPattern, ref found, true);
        RefreshByFunction(Cells, ref index, AddinConstants.BELDALORPathFindPattern, ref found, true);
        RefreshByFunction(Cells, ref index, AddinConstants.BELDALORDescriptionFindPattern, ref found, true);
        RefreshByFunction(Cells, ref index, AddinConstants.BELDALORLastDateFindPattern, ref found, true);
        RefreshByFunction(Cells, ref index, AddinConstants.BELDALORLastValueFindPattern, ref found, true);
        RefreshByFunction(Cells, ref index, AddinConstants.BELDALORExpDateFindPattern, ref found, true);
        RefreshByFunction(Cells, ref index, AddinConstants.BELDALORExpValueFindPattern, ref found, true);
        RefreshByFunction(Cells, ref index, AddinConstants.BELDALORContractSizeFindPattern, ref found, true);
        RefreshByFunction(Cells, ref index, AddinConstants.BELDALORCurrencyFindPattern, ref found, true);
        RefreshByFunction(Cells, ref index, AddinConstants.BELDALORUnitFindPattern, ref found, true);
        RefreshByFunction(Cells, ref index, AddinConstants.BELDALORFirstNoticeFindPattern, ref found, true);
        RefreshByFunction(Cells, ref index, AddinConstants.BELDALORColDescriptionFindPattern, ref found, true);
        RefreshByFunction(Cells, ref index, AddinConstants.BELDALORFirstDateFindPattern, ref found, true);
        RefreshByFunction(Cells, ref index, AddinConstants.BELDALORDataPointFindPattern, ref found, true);
        RefreshByFunction(Cells, ref index, AddinConstants.BELDALORConvPointFindPattern, ref found, true);
        RefreshByFunction(Cells, ref index, AddinConstants.BELDALORContractMonthFindPattern, ref found, true);

        // The MORN patterns pass false; the time series and curve patterns among them are
        // refreshed inline and count down the shared counter themselves.
        RefreshByFunction(Cells, ref index, AddinConstants.MORNLDPVALUEFindPattern, ref found, false);
        RefreshByFunction(Cells, ref index, AddinConstants.MORNLDPDATEFindPattern, ref found, false);
        RefreshByFunction(Cells, ref index, AddinConstants.MORNLDPVALBYDATEFindPattern, ref found, false);
        RefreshByFunction(Cells, ref index, AddinConstants.MORNGETTIMESERIESFindPatttern, ref found, false);
        RefreshByFunction(Cells, ref index, AddinConstants.MORNGETCURVEFindPatttern, ref found, false);
      }
      catch (Exception ex)
      {
        ErrorMessage =  ex.Message;
        STH.LogError(ex);
      }
      finally
      {
        // IsRefreshing is cleared before CheckForDispose so disposal can happen once nothing is
        // pending. The window closes here only when no callback will do it, for example 3
        // attempted formulas with 3 errors.
        IsRefreshing = false;
        CheckForDispose();
        if (_reportObjs.Count == 0 || (_noOfErrors !=0 && _noOfErrors == _noOfFormulas))
        {
          HandleClose(_errorMsgSb.Length <= 0);
        }
      }
    }

    /// <summary>
    /// Refresh again
    /// </summary>
    /// <param name="formulaCell"></param>
    public void RefreshOne(Range formulaCell)
    {
      // Refreshes one cell. A normal request leaves the window open until DataRequestJobFinished
      // reports slot 0; every other path closes it from here.
      NumOfDataPointUDF = 0;
      bool success = false;
      bool closeTheForm = false;
      try
      {
        // Wraps the cell so the function kind and original formula can be queried; if this throws,
        // no report exists and the catch comments the cell directly.
        ExcelFormulaCell excelformula = new ExcelFormulaCell(formulaCell);
        _reportObjs.Clear();

        // Quote formulas are not refreshed here; the cell is released and the window closes as a
        // success.
        if (formulaCell != null && excelformula.IsMORNGETQUOTEFunction)
        {
          formulaCell.Dispose();
          HandleClose(true);
          return;
        }
        else if (formulaCell != null && excelformula.IsMORNGETTIMESERIESFunction)
        {
          // Time series are refreshed inline; usage is posted only when a series comes back, and
          // the window closes as a success either way.
          MpTimeSeries ts = ExcelService.Refresh(formulaCell, Workbook, Worksheets);
          if (ts != null)
          {
            // hCube Again        
            Usage u = new Usage(
                                    excelformula.WhatFunction.ToString(),
                                    Settings.RTDUserName,
                                    Settings.RTDPassword,
                                    STH.Settings.LDSServerURL);

            // Adds the corrections option to the usage record only when the series shows
            // corrections.
            if (ts.ShowCorrections)
            {
              u.ShowCorrections ="true";
            }

            if (ts.PlotHorizontal)
            {
              u.plot ="horizontal";
            }

            // Posts usage for the time series only after a series has been returned.
            RTDHelper.PostUsage(u);
          }

          formulaCell.Dispose();
          HandleClose(true);
          return;
        }
        else if (formulaCell != null && excelformula.IsMORNGETCURVEFunction)
        {
          // Curves follow the same inline path as time series, with only the plot option copied
          // onto the usage record.
          MpCurve curve = ExcelServiceCurve.RefreshCurve(formulaCell, Workbook, Worksheets);
          if (curve != null)
          {
            // hCube Again        
            Usage u = new Usage(
                                    excelformula.WhatFunction.ToString(),
                                    Settings.RTDUserName,
                                    Settings.RTDPassword,
                                    STH.Settings.LDSServerURL);

            if (curve.reportOpt.PlotHorizontal)
            {
              u.plot ="horizontal";
            }

            RTDHelper.PostUsage(u);
          }

          formulaCell.Dispose();
          HandleClose(true);
          return;
        }

        // Returning here runs the finally, which sees closeTheForm and calls HandleClose(true).
        if (formulaCell == null || !excelformula.HasValidFormulaCell)
        {
          closeTheForm = true;
          return;
        }

        // Throwing turns a missing entitlement into the catch path, which writes the reason as a
        // comment on the cell and closes with failure.
        string reason = FeaturesEntitled.GetNotEntitledReason(excelformula.WhatFunction);
        if (!string.IsNullOrEmpty(reason))
        {
          throw new Exception(reason);
        }

        // Element formulas send no data request; re-entering the original formula lets Excel
        // evaluate it again, and the window closes straight away.
        if (excelformula.IsOrHasBELDALORElementFunc || excelformula.IsOrHasLDSElementFunc)
        {
          if (excelformula.IsOrHasBELDALORElementFunc)
          {
            // Only BELDALOR element formulas ask for the selected element to be fetched again;
            // here it is always true.
            SymbolHelper.RefetchSelectedElement = true;
          }

          if (excelformula.IsOrHasDataPointFunc)
          {
            // Interlocked, because other code can change this static counter at the same time.
            Interlocked.Increment(ref NumOfDataPointUDF);
          }

          
          formulaCell.SetFormula(excelformula.OriginalFormula);
          formulaCell.Dispose();
          HandleClose(true);
          return;
        }
        // Only formulas that reach a data request are counted, so the close rule compares errors
        // against real requests.
        _noOfFormulas++;
        // New data request
        DataRequest request;
        // LIMFX formulas need their own request type; all others use the base DataRequest.
        if (excelformula.IsLIMFXFormula)
        {
          request = new DataRequestForLIMFX(_unityContainer, XLApp, excelformula);
        }
        else
        {
          request = new DataRequest(_unityContainer, XLApp, excelformula);
        }
        // Marks the request as coming from an explicit refresh rather than a first calculation.
        request.IsRefreshClicked = true;
        request.Workbook = Workbook;
        request.Worksheets = Worksheets;

        // New request
        _reportObjs.Add(new ReportBuilder(_unityContainer, XLApp, request, 0, false, this));
        // Parses reports
        _reportObjs[0].ParseParameters();

        // hCube With parsed parameters
        Usage usage = new Usage(
                                excelformula.WhatFunction.ToString(),
                                Settings.UserName,
                                Settings.Password,
                                Settings.Host);
        // Copies the request's display options onto the usage record before it is posted.
        SetKPVsOnUsage(usage, request);

        RTDHelper.PostUsage(usage);

        // Starts the request in slot 0; its finish arrives as DataRequestJobFinished(0), which
        // comments the cell and closes the window.
        _reportObjs[0].BuildMetaData();

      }
      catch (Exception ex)
      {
        // Any failure above lands here, including a missing entitlement or a parse error.
        STH.LogError(ex);
        _noOfErrors++;
        ErrorMessage =  ex.Message;
        // A report exists only after the null check on formulaCell has passed, so the cell can be
        // commented without another check.
        if (_reportObjs.Count > 0)
        {
          _reportObjs[0].ErrorMessage = ex.Message;
          formulaCell.AddCommentToRange(ErrorMessage, true, true);
        }
        else if (formulaCell != null)
        {
          // this is front loaded error (error before what start making actual http request)
          formulaCell.AddCommentToRange(ErrorMessage, true, true);
          // Removes one entry matching this message from Errors, if one is there, since the
          // message now lives in the cell comment.
          Errors.Remove(ErrorMessage);
        }
        // Despite its name, success here marks the failure path: the finally turns it into
        // HandleClose(false).
        closeTheForm = success = true;
      }
      finally
      {
        if (success)
          HandleClose(false);
        else if (closeTheForm)
        {
          HandleClose(true);
        }
      }

    }

    /// <summary>
    /// Adds only the options that are set to the usage record. The start and end times are sent
    /// only when the request does not cover the whole day, and ToLongTimeString formats them in the
    /// current culture.
    /// </summary>
    private void SetKPVsOnUsage(Usage usage, DataRequest request)
    {

      if (request.SeasonalAnalysis)
      {
        usage.seabydt ="Seasonal Analysis";
      }

      if (request.DateHourCross)
      {
        usage.DateHourCross ="Hourly Table";
      }

      if (request.HorizontalPlot)
      {
        usage.plot ="horizontal";
      }

      if (!request.AllDaySpecified)
      {
        usage.starttime =request.StartTime.ToLongTimeString();
        usage.endtime = request.EndTime.ToLongTimeString();
      }
    }

    /// <summary>
    /// Check if the selected formula and the related function is entitled for the user
    /// </summary>
    private bool CheckIfFuncIsEntitled(ExcelFormulaCell excelformula)
    {
      // A null formula counts as entitled. A blocked function also counts as entitled when its
      // range is null, because the reason then has no cell to go on.
      if (excelformula != null)
      {
        string reason = FeaturesEntitled.GetNotEntitledReason(excelformula.WhatFunction);
        if (!string.IsNullOrEmpty(reason) && excelformula.Rng != null)
        {
          // Writes the refusal reason onto the cell, so the user sees why the cell was skipped.
          excelformula.Rng.AddCommentToRange(reason, true);
          return false;
        }
      }
      return true;
    }

    #endregion
    #region Refresh all Function in what start
    /// <summary>
    /// Gets or sets the workbook.
    /// </summary>
    /// <value>
    /// The name of the workbook.
    /// </value>
    private string WbName
    {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the workbook.
    /// </summary>
    /// <value>
    /// The workbook.
    /// </value>
    public Workbook Workbook { get; set; }

    /// <summary>
    /// Gets or sets the workbooks.
    /// </summary>
    /// <value>
    /// The workbooks.
    /// </value>
    public Workbooks Workbooks { get; set; }

    /// <summary>
    /// Gets or sets the worksheets.
    /// </summary>
    /// <value>
    /// The worksheets.
    /// </value>
    public Sheets Worksheets { get; set; }

    /// <summary>
    /// Gets or sets the cells.
    /// </summary>
    /// <value>
    /// The cells.
    /// </value>
    private Range Cells { get; set; }

    /// <summary>
    /// Gets or sets the CellsRange.
    /// </summary>
    /// <value>
    /// The CellsRange.
    /// </value>

    public Range Rng { get; set; }

    /// <summary>
    /// Gets or sets the sheet.
    /// </summary>
    /// <value>
    /// The sheet.
    /// </value>
    public Worksheet Sheet { get; set; }

    /// <summary>
    /// Indicate whether it is for refresh in the middle
    /// </summary>
    private bool IsRefreshing { get; set; }


    /// <summary>
    /// Refreshes thise all.
    /// </summary>
    public void RefreshAll()
    {
      // Refreshes the active sheet or every worksheet, depending on RefreshMode. The list of
      // active elements is cleared first so elements from an earlier refresh are not carried over.
      SymbolHelper.ListOfActiveElements.Clear();
      NumOfDataPointUDF = 0;
      _reportObjs.Clear();
      Errors.Clear();
      ErrorMessage = string.Empty;
      if (XLApp == null)
      {
        // This return sits outside the try, so the finally does not run and HandleClose is not
        // called.
        return;
      }
      try
      {
        // A return from inside the try still runs the finally and closes the window.
        if (Worksheets == null)
        {
          return;
        }
        int index = 0;
        _noOfErrors = 0;
        _noOfFormulas = 0;
        // Counted across the whole sheet or workbook before any pass starts, so the countdown
        // spans every sheet.
        CurrentNumOfLIMSR_CS_QR_FX = FindNumOfLIMSR_CS_QR_FX_TS_Curve();
        OriginalNumOfLIMSR_CS_QR_FX = CurrentNumOfLIMSR_CS_QR_FX;
        bool found = false;
        IsRefreshing = true;
        if (RefreshMode == RefreshMode.SHEET)
        {
          // SHEET mode searches only the used range of Sheet.
          Cells = STH.GetFormulaCells(Sheet.GetUsedRange());
          if (Cells == null)
          {
            return;
          }
          RefreshByFunctionsInCells(ref index, ref found);
        }
        else // refreh all worksheets in a workbook
        {
          // Cells is reassigned for each worksheet, so after the loop it holds the last sheet's
          // range, and Dispose releases only that one.
          var it = Worksheets.GetEnumerator();
          var workSheet = it.GetNextWorksheet();
          while (workSheet != null)
          {
            Cells = STH.GetFormulaCells(workSheet.GetUsedRange());
            if (Cells != null)
            {
              RefreshByFunctionsInCells(ref index, ref found);
            }
            workSheet = it.GetNextWorksheet();
          }
        }
      }
      catch (Exception ex)
      {
        ErrorMessage =  ex.Message;
        STH.LogError(ex);
      }
      finally
      {
        IsRefreshing = false;
        CheckForDispose();
        // Same close rule as the range refresh, except that success depends on HasAnyError rather
        // than on ErrorMessage.
        if (_reportObjs.Count == 0 || (_noOfErrors != 0 && _noOfErrors == _noOfFormulas))
        {
          HandleClose(!HasAnyError);
        }
      }
    }

    // refersh cells of any given worksheet by the orginal order of what lisetd in the pattern array.
    private void RefreshByFunctionsInCells(ref int index, ref bool found)
    {
      // Runs the request-type formulas first, so their jobs are already in flight while the
      // element and chart patterns are handled.
      RefreshFunctionSR_CS_QR_FX(Cells, ref index, ref found);

      RefreshByFunction(Cells, ref index, AddinConstants.MIMConvPointFindPattern, ref found, true);
      RefreshByFunction(Cells, ref index, AddinConstants.MIMDataPointFindPattern, ref found, true);      
      // In this pass most BELDALOR patterns use the default of no element refetch, unlike the range
      // refresh, which refetches for all of them.
      RefreshByFunction(Cells, ref index, AddinConstants.BELDALORPathFindPattern, ref found);
      RefreshByFunction(Cells, ref index, AddinConstants.BELDALORDescriptionFindPattern, ref found);
      RefreshByFunction(Cells, ref index, AddinConstants.BELDALORLastDateFindPattern, ref found);
      RefreshByFunction(Cells, ref index, AddinConstants.BELDALORLastValueFindPattern, ref found);
      RefreshByFunction(Cells, ref index, AddinConstants.BELDALORExpDateFindPattern, ref found);
      RefreshByFunction(Cells, ref index, AddinConstants.BELDALORExpValueFindPattern, ref found);
      RefreshByFunction(Cells, ref index, AddinConstants.BELDALORContractSizeFindPattern, ref found);
      RefreshByFunction(Cells, ref index, AddinConstants.BELDALORCurrencyFindPattern, ref found);
      RefreshByFunction(Cells, ref index, AddinConstants.BELDALORUnitFindPattern, ref found);
      RefreshByFunction(Cells, ref index, AddinConstants.BELDALORFirstNoticeFindPattern, ref found);
      RefreshByFunction(Cells, ref index, AddinConstants.BELDALORColDescriptionFindPattern, ref found);
      RefreshByFunction(Cells, ref index, AddinConstants.BELDALORFirstDateFindPattern, ref found);
      // The data point and conversion point patterns are the BELDALOR patterns that ask for
      // element refetch in this pass.
      RefreshByFunction(Cells, ref index, AddinConstants.BELDALORDataPointFindPattern, ref found, true);
      RefreshByFunction(Cells, ref index, AddinConstants.BELDALORConvPointFindPattern, ref found, true);
      RefreshByFunction(Cells, ref index, AddinConstants.BELDALORContractMonthFindPattern, ref found);

      // The MORN value, date and time series patterns all keep the default of no refetch.
      RefreshByFunction(Cells, ref index, AddinConstants.MORNLDPVALUEFindPattern, ref found);
      RefreshByFunction(Cells, ref index, AddinConstants.MORNLDPDATEFindPattern, ref found);
      RefreshByFunction(Cells, ref index, AddinConstants.MORNLDPVALBYDATEFindPattern, ref found);

      RefreshByFunction(Cells, ref index, AddinConstants.MORNGETTIMESERIESFindPatttern, ref found);
      RefreshByFunction(Cells, ref index, AddinConstants.MORNGETCURVEFindPatttern, ref found);
    }

    /// <summary>
    /// Refreshes multipluCS function
    /// </summary>
    private void RefreshMultipleCSFunction(Range rng, List<OffSet4CSFormula> cellsOff)
    {
      // Refreshes a list of CS formulas given as row and column offsets from rng, one request per
      // offset, reusing the parallel slots.
      var index = 0;
      var idx = 0;
      ExcelFormulaCell excelformula = null;
      var reached = 0;
      // Starts at 1 so the finally closes on this test only after the failure path has recomputed
      // the counter.
      var left = 1;
      ReportBuilder current = null;
      try
      {
        if (Sheet == null)
        {
          return;
        }

        Cells = Sheet.GetCells();
        if (Cells == null)
        {
          return;
        }
        var rowOff = rng.GetRow();
        var colOff= rng.GetColumn();
        // The counter comes from the offset list rather than from a search, so each offset counts
        // as one pending request.
        CurrentNumOfLIMSR_CS_QR_FX = cellsOff.Count;
        OriginalNumOfLIMSR_CS_QR_FX = CurrentNumOfLIMSR_CS_QR_FX;
        foreach (var csFormula in cellsOff)
        {
          reached++;
          current = null;
          var row = rowOff + csFormula.Row;
          var col = colOff + csFormula.Col;
          // Offset (0,0) is rng itself, so the given range is used instead of looking the cell up
          // again.
          if(csFormula.Row == 0 && csFormula.Col == 0)
          {
            excelformula = new ExcelFormulaCell(rng);
          }
          else
          {
            excelformula = new ExcelFormulaCell(Sheet.GetCell(row,col));
          }

          // Unentitled cells are commented by the check and taken out of the countdown, because no
          // completion will arrive for them.
          if (!CheckIfFuncIsEntitled(excelformula))
          {
            CurrentNumOfLIMSR_CS_QR_FX--;
            continue;
          }

          _noOfFormulas++;
          DataRequest request = new DataRequest(_unityContainer, XLApp, excelformula);
          request.IsRefreshClicked = true;
          request.Workbook = Workbook;
          request.Worksheets = Worksheets;
          // Slot number wraps around, for example with 4 parallel requests the fifth formula
          // reuses slot 0.
          idx = index % GlobalSettingsUtils.NumOfParallelRequests;
          ReportBuilder cs = new ReportBuilder(_unityContainer, XLApp, request, idx, false, this);
          UpdateOneItemInList(_reportObjs, idx, cs);
          current = cs;

          // Parses reports
          _reportObjs[idx].ParseParameters();

          // A fresh event per slot, set by DataRequestJobFinished only when batching is active.
          Tasks[idx] = new AutoResetEvent(false);

          {
            // hCube With parsed parameters
            Usage u = new Usage(
                                    excelformula.WhatFunction.ToString(),
                                    Settings.UserName,
                                    Settings.Password,
                                    STH.Settings.Host);
            if (request.HorizontalPlot)
            {
              u.plot ="horizontal";
            }
            RTDHelper.PostUsage(u);
            _reportObjs[idx].BuildMetaData();
          }
          index++;
          // aggregrate the refresh so that we are refreshing batches of number of requests
          if (OriginalNumOfLIMSR_CS_QR_FX > GlobalSettingsUtils.NumOfParallelRequests && index % GlobalSettingsUtils.NumOfParallelRequests == 0)
          {
            // After each full batch the loop waits for every slot's job to finish. With 4 slots
            // and 10 formulas it waits after the 4th and 8th; with 4 or fewer formulas it never
            // waits.
            foreach (var task in Tasks)
            {
              task.WaitOne();
            }
          }
        }
      }
      catch (Exception ex)
      {
        // An exception ends the loop, so the offsets after the failing one are not refreshed.
        _noOfErrors++;
        ErrorMessage = ex.Message;
        
        Errors.Add(ErrorMessage);
        STH.LogError(ex);
        if (current != null)
        {
          current.ErrorMessage = ex.Message;
        }
        if (reached > 0)
        {
          // Takes the failing entry and all unvisited ones out of the countdown. With 5 offsets
          // and a failure on the second, reached is 2, so the counter falls by 5 - 2 + 1 = 4.
          left = Interlocked.Add(ref CurrentNumOfLIMSR_CS_QR_FX, reached - cellsOff.Count - 1);
        }
        // this is front loaded error (error before what start making actual http request)
        if (excelformula != null)
        {
          // Writes the message onto the failing formula's cell, then drops it from Errors.
          excelformula.Rng.AddCommentToRange(ErrorMessage, true, true);
          Errors.Remove(ErrorMessage);
        }
      }

      finally
      {
         // Besides the shared close rule, also closes when the failure drove the counter below 1.
         if (_reportObjs.Count == 0 || (_noOfErrors != 0 && _noOfErrors == _noOfFormulas) || left < 1)
         {
          HandleClose(!HasAnyError);
         }
      }
    }
    #region refersh by functions
    // Searches in whatever specified range (e.g specific range, or sheet, or workbook) for a given function pattern, and 
    // keep refreshing the next happing of the function within the given range untile no occurence left.
    private void RefreshByFunction(Range cells, ref int index, string functionPattern, ref bool found, bool needElementRefetch = false)
    {
      // Each occurrence is processed in the order FindNext returns it, with the first match last.
      // With matches A1, A5 and A9, it handles A5, A9, then A1, and stops when the next check
      // finds the current match equal to the first; a single match A1 is handled once.
      if (cells == null)
      {
        return;
      }

      var firstOccurence = default(Range);
      var flagForFindFirst = new AutoResetEvent(false);
      // Find runs on Excel's macro context, and the calling thread blocks until the queued
      // delegate signals. If the wait times out, firstOccurence stays null and nothing is
      // refreshed.
      ExcelAsyncUtil.QueueAsMacro(delegate
      {
        firstOccurence = cells.Find(functionPattern, null, null, null, XlSearchOrder.xlByRows, XlSearchDirection.xlNext, null, null, null);
        flagForFindFirst.Set();
      });
      // wait for 30 min
      flagForFindFirst.WaitOne(1800000);

      var currentOccurence = default(Range);
      // Cancellation is checked before each occurrence, so a cancel takes effect between cells,
      // not in the middle of one.
      while (!MIMICShared.Helper.RefreshCancelled)
      {
        if (firstOccurence == null || IsRangeEqual(firstOccurence, currentOccurence))
        {
          break;
        }

        found = true;
        var flagForFind = new AutoResetEvent(false);
        ExcelAsyncUtil.QueueAsMacro(delegate
        {
          currentOccurence = cells.FindNext(currentOccurence ?? firstOccurence);
          flagForFind.Set();
        });
        // wait for 30 min
        flagForFind.WaitOne(1800000);

        // Set while a time series or curve refresh is running so that, if it throws, the catch
        // removes it from the countdown exactly once.
        var chartPending = false;
        try
        {
          ExcelFormulaCell excelformula = new ExcelFormulaCell(currentOccurence);
          // With historical data disabled, BELDALOR and MIM formulas are only commented, not refreshed.
          if (
            (IsHistoricalDisabled
            && (functionPattern.StartsWith("BELDALOR")
              || functionPattern.StartsWith("MIM"))))
          {
            // The skip applies only when the cell has a range; otherwise the formula goes on to
            // normal processing.
            if (excelformula.Rng != null)
            {
              excelformula.Rng.AddCommentToRange("Unable to get relation metadata from service. Possible reasons - connectivity, service failure", true, true);
              Errors.Remove(ErrorMessage);
              continue;
            }
          }

          // Cells that do not hold a valid formula are passed over without a comment or an error.
          if (excelformula.HasValidFormulaCell)
          {
            // Unentitled cells are commented by the check and skipped.
            if (!CheckIfFuncIsEntitled(excelformula))
            {
              continue;
            }

            if (excelformula.IsOrHasBELDALORElementFunc || excelformula.IsOrHasLDSElementFunc)
            {
              // ok this is a CleanElement case, or porting function
              // we do a little bit of extra handling
              if (excelformula.IsOrHasBELDALORElementFunc)
              {                
                // For BELDALOR element formulas the refetch flag comes from the caller; in the sheet
                // and workbook pass most patterns leave it false.
                SymbolHelper.RefetchSelectedElement = needElementRefetch;
              }
              if (excelformula.IsOrHasDataPointFunc)
              {
                Interlocked.Increment(ref NumOfDataPointUDF);
              }

              // The formula is re-entered on Excel's macro context and the loop waits for it, so
              // each element cell is rewritten before the next search step.
              var rng = excelformula.Rng;
              if (rng != null)
              {
                var flag4Formula = new AutoResetEvent(false);
                ExcelAsyncUtil.QueueAsMacro(delegate
                {
                  rng.SetFormula(excelformula.OriginalFormula);
                  flag4Formula.Set();
                });
                // wait for 30 min
                flag4Formula.WaitOne(1800000);
              }
              continue;
            }

            // Time series are refreshed inline on this thread and then counted down. If this was
            // the last pending formula, the window closes here.
            if (excelformula.IsMORNGETTIMESERIESFunction) // handle PelvefenTimeSeries functions
            {
              chartPending = true;
              MpTimeSeries ts = ExcelService.Refresh(currentOccurence, Workbook, Worksheets);
              if(ts != null)
              {
                // hCube Again        
                Usage u = new Usage(
                                        excelformula.WhatFunction.ToString(),
                                        Settings.RTDUserName,
                                        Settings.RTDPassword,
                                        Settings.LDSServerURL);
                
                if (ts.ShowCorrections)
                {
                  u.ShowCorrections ="true";
                }

                if (ts.PlotHorizontal)
                {
                  u.plot ="horizontal";
                }

                RTDHelper.PostUsage(u);
              }

              // Interlocked, since DataRequestJobFinished decrements the same counter from its
              // callbacks.
              System.Threading.Interlocked.Decrement(ref CurrentNumOfLIMSR_CS_QR_FX);
              chartPending = false;
              if (CurrentNumOfLIMSR_CS_QR_FX <= 0)
              {
                HandleClose(!HasAnyError);
              }
              continue;
            }
            else if (excelformula.IsMORNGETCURVEFunction) // handle SPCurve or CrossCurv etc.
            {
              chartPending = true;
              // Curves are refreshed inline and counted down in the same way as time series.
              MpCurve curve = ExcelServiceCurve.RefreshCurve(currentOccurence, Workbook, Worksheets);
              if (curve != null)
              {
                // hCube Again        
                Usage u = new Usage(
                                        excelformula.WhatFunction.ToString(),
                                        Settings.RTDUserName,
                                        Settings.RTDPassword,
                                        Settings.LDSServerURL);

                if (curve.reportOpt.PlotHorizontal)
                {
                  u.plot ="horizontal";
                }

                RTDHelper.PostUsage(u);
              }

              System.Threading.Interlocked.Decrement(ref CurrentNumOfLIMSR_CS_QR_FX);
              chartPending = false;
              if (CurrentNumOfLIMSR_CS_QR_FX <= 0)
              {
                HandleClose(!HasAnyError);
              }
            }
          }
        }
        catch (Exception ex)
        {
          STH.LogError(ex);
          // Only chart failures are recorded and counted down; other failures in this loop are
          // just logged.
          if (chartPending)
          {
            ErrorMessage = ex.Message;
            Errors.Add(ErrorMessage);
            if (Interlocked.Decrement(ref CurrentNumOfLIMSR_CS_QR_FX) <= 0)
            {
              HandleClose(!HasAnyError);
            }
          }
        }
      }
    }

    /// <summary>
    /// Chooses the counting scope that matches the one RefreshAll will search.
    /// </summary>
    private int FindNumOfLIMSR_CS_QR_FX_TS_Curve()
    {
      if (RefreshMode == RefreshMode.SHEET)
      {
        return FindNumOfLIMSR_CS_QR_FX_Worksheet();
      }
      else
      {
        return FindNumOfLIMSR_CS_QR_FX_Workbook();
      }
    }

    /// <summary>
    /// Counts across every worksheet. It overwrites Cells and releases each sheet's range and the
    /// sheet object, but only for sheets that have formula cells.
    /// </summary>
    private int FindNumOfLIMSR_CS_QR_FX_Workbook()
    {
      int count = 0;
      var it = Worksheets.GetEnumerator();
      var workSheet = it.GetNextWorksheet();
      while (workSheet != null)
      {
        Cells = STH.GetFormulaCells(workSheet.GetUsedRange());
        if (Cells != null)
        {
          count += FindNumOfLIMSR_CS_QR_FX_Cells(Cells);
          Cells.Dispose();
          workSheet.Dispose();
        }

        workSheet = it.GetNextWorksheet();
      }
      return count;
    }

    /// <summary>
    /// A null Sheet or a sheet with no formula cells counts as zero.
    /// </summary>
    private int FindNumOfLIMSR_CS_QR_FX_Worksheet()
    {
      int count = 0;

      if (Sheet == null)
      {
        return count;
      }
      Cells = STH.GetFormulaCells(Sheet.GetUsedRange());
      if (Cells == null)
      {
        return count;
      }
      count += FindNumOfLIMSR_CS_QR_FX_Cells(Cells);
      Cells.Dispose();
      return count;
    }

    // Searches in whatever specified range (e.g specific range, or sheet, or workbook) for a given function LIMSR/LIMCS/LIMQR/LIMFX/MORNGETCURVE/MORNGETTIMESERIES case.
    private int FindNumOfLIMSR_CS_QR_FX_Cells(Range cells)
    {
      // Counts the same six patterns that later count down the shared counter: the four request
      // patterns, whose jobs report back, and curve and time series, which count down inline.
      int count = 0;
      if (cells == null)
      {
        return 0;
      }
      var functionPatterns = new[] { AddinConstants.LIMSRFindPattern, AddinConstants.LIMCSFindPattern, AddinConstants.LIMQRFindPattern, AddinConstants.LIMFXFindPattern, AddinConstants.MORNGETCURVEFindPatttern, AddinConstants.MORNGETTIMESERIESFindPatttern };
      foreach (var functionPattern in functionPatterns)
      {
        var firstOccurence = default(Range);
        var flagForFindFirst = new AutoResetEvent(false);
        ExcelAsyncUtil.QueueAsMacro(delegate
        {
          firstOccurence = cells.Find(functionPattern, null, null, null, XlSearchOrder.xlByRows, XlSearchDirection.xlNext, null, null, null);
          flagForFindFirst.Set();
        });
        // wait for 30 min
        flagForFindFirst.WaitOne(1800000);

        var currentOccurence = default(Range);
        while (firstOccurence != null && !IsRangeEqual(firstOccurence, currentOccurence))
        {
          // FindNext is called directly here, not queued onto the macro context as in the other
          // searches.
          currentOccurence = cells.FindNext(currentOccurence ?? firstOccurence);
          try
          {
            ExcelFormulaCell excelformula = new ExcelFormulaCell(currentOccurence);
            if (excelformula.HasValidFormulaCell)
            {
              // Unentitled cells are commented during counting and left out, which matches the
              // refresh pass skipping them.
              if (!CheckIfFuncIsEntitled(excelformula))
              {
                continue;
              }
              // Exceptions in this step are swallowed, so a cell that fails to parse is not
              // counted.
              count++;
            }
          }
          catch(Exception)
          {

          }
        }
      }

      return count;
    }

    // Searches in whatever specified range (e.g specific range, or sheet, or workbook) for a given function LIMSR/LIMCS/LIMQR/LIMFX case.
    private void RefreshFunctionSR_CS_QR_FX(Range cells, ref int index, ref bool found)
    {
      // Dispatches each LIMSR, LIMCS, LIMQR and LIMFX formula as a data request in a parallel
      // slot. It uses the same FindNext order and stop rule as RefreshByFunction.
      if (cells == null)
      {
        return;
      }
      var functionPatterns = new[] { AddinConstants.LIMSRFindPattern, AddinConstants.LIMCSFindPattern, AddinConstants.LIMQRFindPattern, AddinConstants.LIMFXFindPattern };
      foreach (var functionPattern in functionPatterns)
      {
        var firstOccurence = default(Range);
        var flagForFindFirst = new AutoResetEvent(false);
        ExcelAsyncUtil.QueueAsMacro(delegate
        {
          firstOccurence = cells.Find(functionPattern, null, null, null, XlSearchOrder.xlByRows, XlSearchDirection.xlNext, null, null, null);
          flagForFindFirst.Set();
        });
        // wait for 30 min
        flagForFindFirst.WaitOne(1800000);

        var request = default(DataRequest);
        var currentOccurence = default(Range);
        while (!MIMICShared.Helper.RefreshCancelled)
        {
          if (firstOccurence == null || IsRangeEqual(firstOccurence, currentOccurence))
          {
            break;
          }

          found = true;
          var flagForFind = new AutoResetEvent(false);
          ExcelAsyncUtil.QueueAsMacro(delegate
          {
            currentOccurence = cells.FindNext(currentOccurence ?? firstOccurence);
            flagForFind.Set();
          });
          // wait for 30 min
          flagForFind.WaitOne(1800000);

          var idx = index % GlobalSettingsUtils.NumOfParallelRequests;
          // Set only once the formula's report is in its slot, so the catch can tell whether the
          // report or the bare cell should carry the error.
          ReportBuilder slotReport = null;

          try
          {
            ExcelFormulaCell excelformula = new ExcelFormulaCell(currentOccurence);
            if (excelformula.HasValidFormulaCell)
            {
              // Unentitled cells are commented by the check and skipped without touching the
              // counters.
              if (!CheckIfFuncIsEntitled(excelformula))
              {
                continue;
              }
              
              if (excelformula.IsLIMFXFormula)
              {
                request = new DataRequestForLIMFX(_unityContainer, XLApp, excelformula);
              }
              else
              {
                request = new DataRequest(_unityContainer, XLApp, excelformula);
              }

              request.IsRefreshClicked = true;
              request.Workbook = Workbook;
              request.Worksheets = Worksheets;
              _noOfFormulas++;
              // Uses the running index shared with the other passes, so slots keep rotating across
              // patterns and worksheets.
              idx = index % GlobalSettingsUtils.NumOfParallelRequests;
              ReportBuilder cs = new ReportBuilder(_unityContainer, XLApp, request, idx, false, this);
              UpdateOneItemInList(_reportObjs, idx, cs);
              slotReport = cs;
              // A fresh event for this slot, set by DataRequestJobFinished when the job ends.
              Tasks[idx] = new AutoResetEvent(false);

              // hCube With parsed parameters
              Usage u = new Usage(
                                      excelformula.WhatFunction.ToString(),
                                      Settings.UserName,
                                      Settings.Password,
                                      Settings.Host);

              SetKPVsOnUsage(u, request);

              RTDHelper.PostUsage(u);

              // Parses reports
              _reportObjs[idx].ParseParameters();

              // Starts the request; its completion later arrives as DataRequestJobFinished for
              // this slot.
              _reportObjs[idx].BuildMetaData();

              // Only dispatched formulas advance the index, so skipped cells do not leave holes in
              // the slot order.
              index++;
              // aggregrate the refresh so that we are refreshing batches of number of requests
              if (OriginalNumOfLIMSR_CS_QR_FX > GlobalSettingsUtils.NumOfParallelRequests && index % GlobalSettingsUtils.NumOfParallelRequests == 0)
              {
                // Waits for the whole batch before dispatching more, but only when the starting
                // count exceeds the slot count.
                foreach (var task in Tasks)
                {
                  task.WaitOne();
                }
              }

            }
          }
          catch (Exception ex)
          {
            // A failed formula counts as an error and is taken out of the countdown, since no
            // completion will follow for it.
            _noOfErrors++;
            Interlocked.Decrement(ref CurrentNumOfLIMSR_CS_QR_FX);
            ErrorMessage = ex.Message;
            Errors.Add(ErrorMessage);
            // On a failure before this formula's report is placed, the comment goes straight to
            // its cell.
            if (slotReport != null)
            {
              slotReport.ErrorMessage = ex.Message;
              // Puts the error on the formula's cell through the macro context.
              AddCommentToCell(slotReport);
            }
            else if (currentOccurence != null)
            {
              currentOccurence.AddCommentToRange(ErrorMessage, true, true);
            }
            // Removes one entry matching this message, so the failure appears only as the cell
            // comment.
            Errors.Remove(ErrorMessage);
            STH.LogError(ex);
          }
        }

      }
    }

    /// <summary>
    /// Updates the one item in list.
    /// </summary>
    /// <param name="reports">Report object list</param>
    /// <param name="idx">The index.</param>
    /// <param name="report">The report.</param>
    private void UpdateOneItemInList(List<ReportBuilder> reports, int idx, ReportBuilder report)
    {
      // Puts a report into slot idx. Slots are first used in order 0, 1, 2 and so on, so idx
      // equals Count the first time and Insert appends; for example with 3 slots, idx 0 to 2
      // insert and the next idx 0 replaces.
      if (reports == null)
      {
        // Reassigning the parameter leaves the caller's list untouched; the report then goes into
        // this local list only.
        reports = new List<ReportBuilder>(); // this is just in case, this should be safe guarded where this function is called
      }

      if (idx <= reports.Count - 1)
      {
        // Replacing the entry keeps the list length at the slot count; the old report is no longer
        // reachable through the list.
        reports[idx] = report;
      }
      else
      {
        reports.Insert(idx, report);
      }
    }
    #endregion

    #endregion

    #region Public Properties
    /// <summary>
    /// Refresh mode can be Sheet or Workbook
    /// </summary>
    public RefreshMode RefreshMode
    {
      get;
      set;
    }

    /// <summary>
    /// Indicates whether historical data is disabled
    /// </summary>
    public bool IsHistoricalDisabled
    {
      get;
      set;
    }


    /// <summary>
    ///   Error message shown to user
    ///   </summary> 
    public string ErrorMessage
    {
      get
      {
        // Plain backing access with no change notification, unlike Progress and HasFailed.
        return _errorMsgSb;
      }
      set
      {
        _errorMsgSb = value;
      }
    }

    /// <summary>
    /// Gets a value indicating whether this instance has failed.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance has failed; otherwise, <c>false</c>.
    /// </value>
    public bool HasFailed
    {
      get
      {
        return _hasFailed;
      }
      set
      {
        // Set by HandleClose to the inverse of its success argument; the setter notifies bindings.
        _hasFailed = value;
        OnPropertyChanged("HasFailed");
      }
    }

    /// <summary>
    /// Gets the error image file path.
    /// </summary>
    /// <value>
    /// The error image file path.
    /// </value>
    public string ErrorImageFilePath
    {
      get
      {
        return ImageHelper.ErrorImageFilePath;
      }
    }

    /// <summary>
    /// Add one comment to the cell when the report object has error message
    /// before or after the UpdateOneCellBasedOnLabel() is called
    /// </summary>
    /// <param name="reportObj">The report object</param>
    private void AddCommentToCell(ReportBuilder reportObj)
    {
      try
      {
        // COM exceptions from queuing or waiting reach the caller; DataRequestJobFinished catches
        // and logs them.
        AddCommentToCellCommon(reportObj);
      }
      catch (COMException e) // in this case let it pops up, so that client could know something is not right
      {
        throw e;
      }
    }

    /// <summary>
    ///  same here, COMExeption going to bubble to parents
    /// </summary>
    /// <param name="reportObj"></param>
    private void AddCommentToCellCommon(ReportBuilder reportObj)
    {
      // A null report does nothing. Otherwise the calling thread waits until the comment work has
      // run on the macro context.
      if (reportObj != null)
      {
        var toAddCmts = new AutoResetEvent(false);
        ExcelAsyncUtil.QueueAsMacro(delegate
        {
          try
          {
            // Old comments are cleared first, so a cell that now succeeds loses its earlier error
            // comment.
            reportObj.Request.FormulaCell.ClearCommentsFromRange();
            if (!string.IsNullOrEmpty(reportObj.ErrorMessage))
            {
              // Also sets the view model's ErrorMessage, which the range refresh later reads for
              // its success flag.
              ErrorMessage = reportObj.ErrorMessage;
              // Carriage returns are stripped before the message is written into the comment.
              reportObj.Request.FormulaCell.AddCommentToRange(ErrorMessage.Replace("\r", string.Empty), false);
              Errors.Remove(ErrorMessage);
            }

          }
          catch (Exception ex)
          {
            STH.LogError(ex);
          }
          finally
          {
            toAddCmts.Set();
          }
        });
        // wait for 30 min
        toAddCmts.WaitOne(1800000);
      }
    }

    #endregion

    #region Core Methods

    /// <summary>
    /// Call Back for DataRequestJobFinished
    /// </summary>
    /// <param name="idx">index of the finished request</param>
    public void DataRequestJobFinished(int idx)
    {
      // The value after decrementing is captured at once, so the close decision below uses this
      // callback's own result even if other callbacks run at the same time.
      var count = Interlocked.Decrement(ref CurrentNumOfLIMSR_CS_QR_FX);

      try
      {
        // Signals the slot only when batching is active, which unblocks a dispatch loop waiting on
        // that slot.
        if (OriginalNumOfLIMSR_CS_QR_FX > GlobalSettingsUtils.NumOfParallelRequests && Tasks != null && Tasks.Length > idx && Tasks[idx] != null)
        {
          Tasks[idx].Set();
        }

        // Bounds check, so an index outside the report list is ignored rather than throwing.
        if (idx > -1 && idx < _reportObjs.Count)
        {
          #region Add comments to cell
          ReportBuilder reportObj = _reportObjs[idx];
          AddCommentToCell(reportObj);
          #endregion
        }

      }
      catch (Exception ex)
      {
        STH.LogError(ex);
      }
      finally
      {        
          // Change in behavior where we cancel refresh then exit front loaded
          if ((STH.RefreshCancelled || count < 1))
          {
            // Closes when the user has cancelled or this was the last pending formula.
            HandleClose(!HasAnyError);
          }
        }      
    }

    /// <summary>
    /// Can run more than once in a refresh, for example from an inline chart step and later from a
    /// finally block. Each call repeats the progress update, the unsubscribe and the close request.
    /// </summary>
    public void HandleClose(bool success)
    {
      IncreaseProgressToMax();

      if (_token != null)
      {
        _unityContainer.Resolve<IEventAggregator>().GetEvent<DataRefreshEvent>().Unsubscribe(_token);
      }
      // Raises the HasFailed change notification for bindings.
      HasFailed = !success;

      if (_view != null)
      {
        // Callers run off the window's thread, so the close is posted to its dispatcher.
        _view.Dispatcher.BeginInvoke(new Action<bool>(HandleUIClose), success);
      }
    }

    private bool HasAnyError
    {
      get
      {
        return Errors != null && Errors.Count > 0;
      }
    }

    private IEnumerable<string> FunctinosFailedToRefresh
    {
      get
      {
        return Errors;
      }
    }

    public void HandleUIClose(bool status)
    {
      try
      {
        if (_view != null)
        {
          // The status is stored before the window closes, where other code can read it as the
          // dialog result.
          STH.DialogResultForUi = status;
          _view.Close();

          // The error window lists the remaining Errors entries. It is skipped when refresh error
          // messages are disabled or the refresh was cancelled.
          if (HasAnyError && !MIMICShared.Helper.DisableRefreshErrMsg && !STH.RefreshCancelled)
          {
            var errorWindow = new MIMICShared.View.ErrorMsgWinForm();
            errorWindow.SetText(FunctinosFailedToRefresh);
            errorWindow.ShowDialog();
          }
        }
      }
      catch (Exception ex)
      {
        STH.LogError(ex);
      }
    }

    /// <summary>
    /// Compares only the row and column numbers, not the sheet. A null on either side counts as not
    /// equal, which keeps the search loops running on their first step.
    /// </summary>
    public static bool IsRangeEqual(Range r1, Range r2)
    {
      if(r1 == null || r2 == null)
      {
        return false;
      }
      bool ret = false;
      var flagRangeEqual = new AutoResetEvent(false);
      // The check is queued onto Excel's macro context and the caller waits for its result.
      ExcelAsyncUtil.QueueAsMacro(delegate
      {
        try
        {
          ret = r1.GetColumn() == r2.GetColumn() && r1.GetRow() == r2.GetRow();
          flagRangeEqual.Set();
        }
        catch(Exception)
        {

        }
      });
      // wait for 30 min
      flagRangeEqual.WaitOne(1800000);
      return ret;
    }

    public void CheckForDispose()
    {
      // Disposes only when nothing is pending, no pass is running and a window exists, which keeps
      // the Excel objects alive until the last callback.
      if (CurrentNumOfLIMSR_CS_QR_FX < 1 && !IsRefreshing && _view != null)
      {
        // To avoid UnauthorisedException delegate to dispatcher.
        _view.Dispatcher.BeginInvoke(new Action(Dispose));
      }
    }
    #endregion

    /// <summary>
    /// Cleanup Code
    /// </summary>
    public void Dispose()
    {
      // Releases the held Excel objects, then clears XLApp so later Refresh and RefreshAll calls
      // return early.
      if (Cells != null)
      {
        Cells.Dispose();
      }
      if (Rng != null)
      {
        Rng.Dispose();
      }
      if (Sheet != null)
      {
        Sheet.Dispose();
      }
      if (Worksheets != null)
      {
        Worksheets.Dispose();
      }
      if (Workbook != null)
      {
        Workbook.Dispose();
      }
      if (Workbooks != null)
      {
        Workbooks.Dispose();
      }
      XLApp = null;
    }
  }
}
