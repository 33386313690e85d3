/*
 * Fetches marketplace curve data for a set of preview items and draws it into Excel, and can also
 * produce the script text and key-value list used for curve formulas. Every constructor starts
 * from a monthly step, PlainArbitrage, option objects and an MpCurveResult built from them. The
 * preview-item constructor also copies the credentials and settings from the view model and builds
 * the single MpCurveRequest. The Query override sends each request through last-curve-date,
 * upload-metadata and curve sub-queries, which all receive the same result object. UpdateResults
 * then hands that result to PlotCurve, drawing at the stored header range on refresh or at the
 * current Excel selection otherwise.
 */
using TORNERO.MarketPlace;
using MIMICShared;
using SelraVik.Models;
using SelraVik.Services;
using SelraVik.Utils;
using SelraVik.ViewModels;
using NetOffice.ExcelApi;
using System;
using System.Collections;
using System.Collections.Generic;

namespace SelraVik.Class
{
    public class MpCurve : QueryBase
	{
        #region Members
		/// <summary>
		/// Only the preview-item constructor sets this, through an "as" cast, so it is null for the
		/// other constructors; UpdateResults closes it only when it is non-null.
		/// </summary>
		private MarketplaceCurveViewModel caller;
		public MarketplaceCurveViewModel Caller
		{
			get { return caller; }
			set { caller = value; }
		}

        /// <summary>
        /// These three references are passed to SetOriginalOffsetRefs in UpdateResults, in the
        /// order feed, root, cols.
        /// </summary>
        public string OriginalColsRef;
        public string OriginalRootRef;
        public string OriginalFeedRef;

        /// <summary>
        /// Query builds its SecurityRequest from these credentials. Only the preview-item
        /// constructor fills them from the view model; the other constructors leave them unset.
        /// </summary>
        public string Email { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// Step type for the date. e.g. Daily, Monthly.
        /// </summary>
        public string StepType { get; set; }
        /// <summary>
        /// Excel Range object reference associated with the Table Header.
        /// </summary>
        public Range range
        {
            get;
            set;
        }

        /// <summary>
        /// All date and curve options
        /// </summary>
        public CurveDateOptions dateOpt { get; set; }

        /// <summary>
        /// Various display/report options collated from the front-end.
        /// </summary>
        public ReportOptions reportOpt { get; set; }

        public CurveMethod CurveMethod { get; set; }

        /// <summary>
        /// List of all the different market places that are to be requested.
        /// This is done to select approperiate style options when outputing the data.
        /// </summary>
        private List<MpCurveRequest> requests = new List<MpCurveRequest>();

        /// <summary>
        /// The two arrays line up by index, so index 2 is "Month" in StepTypes and "Monthly" in
        /// StepTypesDisplay. The constructors store the display form as the default StepType.
        /// </summary>
        public static readonly string[] StepTypes = { "Hour", "Day", "Month", "30-Minute", "Quarter", "Season", "Year" };
        public static readonly string[] StepTypesDisplay = { "Hourly", "Daily", "Monthly", "30-Minute", "Quarter", "Season", "Year" };

        #endregion

        /// <summary>
        /// Used to refresh an existing table. Setting isRefresh to true, with a non-null range,
        /// makes UpdateResults draw at this range instead of at the current selection.
        /// </summary>
        public MpCurve(Range range)
			  : base(false, true, null)
        {
            this.range = range;
            this.StepType = StepTypesDisplay[2];//Monthly is the default step type.
            this.CurveMethod = CurveMethod.PlainArbitrage;
            this.dateOpt = new CurveDateOptions();
            this.reportOpt = new ReportOptions();
            // The result is created after the option objects so that it receives those same
            // instances.
            this.result = new MpCurveResult(reportOpt, dateOpt);
            this.result.isRefresh = true;
        }

        /// <summary>
        /// The caller must be a MarketplaceCurveViewModel. If it is not, the cast gives null and
        /// the next line throws before any state is set.
        /// </summary>
        public MpCurve(List<RootPreviewItem> items, CommonViewModel caller)
            : base(true, true, caller)
        {
            this.caller = caller as MarketplaceCurveViewModel;
            this.Email = this.caller.Model.Email;
            this.Password = this.caller.Model.Password;
            this.range = null;
            this.StepType = this.caller.StepTypes.GetSelectedOptionValue();
            this.CurveMethod = this.caller.GetCurveMethod();
            // Reuses the date and report options held by the view model's own _mpCurve, so
            // settings chosen in the view apply to this query.
            this.dateOpt = this.caller._mpCurve.dateOpt;
            this.reportOpt = this.caller._mpCurve.reportOpt;
            this.result = new MpCurveResult(reportOpt, dateOpt);
            this.result.previewItems = new PreviewItemAssembly(items, dateOpt.NumOfDates4Cs);
            // With isRefresh false and range null, UpdateResults draws at the current Excel
            // selection.
            this.result.isRefresh = false;
            // This must run last because GetMpCurveRequests reads StepType, CurveMethod, the
            // options and result, which are all set above.
            GetMpCurveRequests(items);
        }

        /// <summary>
        /// Same defaults as the range constructor, but it uses the base default constructor and
        /// leaves range and caller null. Requests stay empty until GetMpCurveRequests is called.
        /// </summary>
        public MpCurve()
        {
            this.StepType = StepTypesDisplay[2];//Monthly is the default step type.
            this.CurveMethod = CurveMethod.PlainArbitrage;
            this.dateOpt = new CurveDateOptions();
            this.reportOpt = new ReportOptions();
            this.result = new MpCurveResult(reportOpt, dateOpt);
            this.result.isRefresh = true;
        }

        /// <summary>
        /// Replaces the request list instead of appending to it, so calling this twice still leaves
        /// exactly one request. That request takes the step type, curve method, options and result
        /// as they stand when this method is called.
        /// </summary>
        public void GetMpCurveRequests(List<RootPreviewItem> items)
        {
            List<MpCurveRequest> l=new List<MpCurveRequest>();
            var r = new MpCurveRequest();
            r.StepType = this.StepType;
            r.CurveMethod = this.CurveMethod;
            r.prviewItems = items;
            r.dateOpt = this.dateOpt;
            r.reportOpt = this.reportOpt;
            r.result = this.result;
            l.Add(r);
            this.requests = l;
        }

        public int OutputOffCol { get; set; }
        public int OutputOffRow { get; set; }
        public bool OffsetSpecified { get; set; }

        #region Query Marketplace API

        /// <summary>
        /// The main query to the marketplace API. Makes a request to the marketplace curve in each request item and
        /// uses the response to fill the result and request object for the request item.
        /// </summary>
        protected override void Query()
        {
            // One SecurityRequest is built from Email and Password and reused for every request.
            var mpSecurity = new SecurityRequest(this.Email, this.Password);
            foreach (var request in requests)
            {
                this.Query(request,mpSecurity);
            }
        }

        private void Query(MpCurveRequest request,SecurityRequest marketPlaceSecurity)
        {
            if (this.BgWorker != null)
                this.BgWorker.ReportProgress(30);
            // IncludeMetaColumn is true when any preview item's selected column text starts with
            // "@".
            if (dateOpt.LastCurveSelected || request.IncludeMetaColumn())
            {
                var  getlastCurveDate = new MpCurveJSGetLastCurveDate(request, result,marketPlaceSecurity, false);
                getlastCurveDate.Query();
            }

            if (this.BgWorker != null)
                this.BgWorker.ReportProgress(60);
            if (request.IncludeMetaColumn())
            {
                var getUploadMetaData = new MpCurveGetUploadMetaData(request, result,marketPlaceSecurity);
                getUploadMetaData.Query();
            }

            if (this.BgWorker != null)
                this.BgWorker.ReportProgress(90);
            // Exactly one curve step runs: the single-day query when SingleDayCs is set, otherwise
            // the single-root query.
            if (dateOpt.SingleDayCs)
            {
                var getSingleDay=new MpCurveJSGetSingleDay(request, result,marketPlaceSecurity, false);
                getSingleDay.Query();
            }
            else
            {
                var getSingleRoot = new MpCurveJSGetSingleRoot(request, result,marketPlaceSecurity, false);
                getSingleRoot.Query();       
            }

            if (this.BgWorker != null)
                this.BgWorker.ReportProgress(99);
        }
		
        #endregion

        #region Cache Formula
        /// <summary>
        /// Null, empty and whitespace-only scripts are dropped, so the returned list holds only
        /// real scripts.
        /// </summary>
        private void AddToScripts(List<string> scripts, string requestScript)
        {
            if (!string.IsNullOrWhiteSpace(requestScript))
            {
                scripts.Add(requestScript);
            }
        }

		/// <summary>
		/// Follows the branching of Query, but passes no security object and has no metadata step.
		/// The last-curve-date script here depends only on LastCurveSelected. Each request adds at
		/// most two scripts, and the list is empty when GetMpCurveRequests has not been called.
		/// </summary>
		public IList<string> AssembleJSFormulaRequests(bool isShowQuery=false)
		{
            List<string> scripts = new List<string>();
			foreach (var request in requests)
			{
                if (dateOpt.LastCurveSelected)
                {
                    MpCurveJSGetLastCurveDate getLastCurveDate = new MpCurveJSGetLastCurveDate(request, result, null, isShowQuery);
                    this.AddToScripts(scripts, getLastCurveDate.CreateJs4LastCurveDate());
                }
                if (dateOpt.SingleDayCs)
                {
                    MpCurveJSGetSingleDay getSingleDay = new MpCurveJSGetSingleDay(request, result, null, isShowQuery);
                    this.AddToScripts(scripts, getSingleDay.CreateJS4Curve_OneDate());
                }
                else{
                    MpCurveJSGetSingleRoot getSingleRoot = new MpCurveJSGetSingleRoot(request, result, null, isShowQuery);
                    this.AddToScripts(scripts, getSingleRoot.CreateJs4Curve());
                }
			}
            return scripts;
		}

        #endregion

        #region Assemble Formula

        /// <summary>
        /// Contains all the query results of the curve request.
        /// Calling methods use this propery to construct a formula.
        /// </summary>
        public MpCurveResult result
        {
            get;
            set;
        }

        /// <summary>
        /// Builds a new formula builder from the current settings on each call.
        /// </summary>
        public string GetKvpList()
        {
            MpCurveFormulaBuilder builder = new MpCurveFormulaBuilder(this.dateOpt, this.reportOpt, this.CurveMethod,this.StepType);
            return builder.GetKvpList4Curve();
        }

        #endregion

        #region Async Query
        /// <summary>
        /// Method is run after the thread has completed. Construction of the excel 
        /// file occurs here.
        /// </summary>
        protected override void UpdateResults()
        {
            // On success the view model is closed before drawing starts.
            if (!this.result.HasError && string.IsNullOrEmpty(this.result.ErrorMsg))
            {
                if (this.caller != null)
                    this.caller.Close();
            }
            try
            {
                var builder = new MpCurveFormulaBuilder(this.dateOpt, this.reportOpt, this.CurveMethod, this.StepType);
                builder.SetOriginalOffsetRefs(OriginalFeedRef, OriginalRootRef, OriginalColsRef);
                PlotCurve drawObj = new PlotCurve(this.result, builder, false);

                // If the selection is not a Range, the method returns here, which also skips the
                // Close call at the end.
                if (this.result.isRefresh && this.range != null)
                {
                    drawObj.DisplayResults(this.range);
                }
                else
                {
                    Range selection = (ExcelServiceBase.ExcelApp).Selection as Range;
                    if (selection==null) return;

                    drawObj.DisplayResults(selection);
                    // Only the selection fetched here is disposed; the stored range is left for
                    // its owner.
                    selection.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Failures while drawing are logged and copied into result.ErrorMsg rather than
                // rethrown.
                Helper.LogError(ex);
                this.result.ErrorMsg = ex.Message;
            }

            // Runs whether or not drawing failed, so the view model is closed after an error too.
            if (this.caller != null)
                this.caller.Close();
        }
        #endregion
    }
}
