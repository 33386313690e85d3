using TORNERO.MarketPlace;
using SelraVik.Models;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Linq;

namespace SelraVik.Class
{
    /// <summary>
    /// Each request object handles a set of symbols being sent to the marketplace.
    /// e.g. If three root's columns are to be printed; 
    /// symbols = read preview items from preview result.
    /// </summary>
    public class MpCurveRequest
	{
        private const string MessageCaptionError = "Error";

		public MpCurveRequest()
		{
		}

        public List<RootPreviewItem> prviewItems = new List<RootPreviewItem>();

        #region Request Properties

        /// <summary>
        /// Holds the number of symbols that are sent in each request. Used to iterate 
        /// through the responses for each symbol.
        /// </summary>
        public readonly List<int> NumOfSymInChunks = new List<int>();

        /// <summary>
        /// Holds the raw response from the Java query (1st level of response parsing).
        /// </summary>
        public List<String> ResponsesDataOfChunks = new List<String>();

        /// <summary>
        /// Errors returned from the query in each chunk.
        /// </summary>
        public List<string> ErrMsgOfChunks = new List<string>();

        /// <summary>
        /// Holds the last curve date of each chunk.
        /// </summary>
        public List<string> LastCurveDates = new List<string>();

        private string _lastCurveDatesJs = string.Empty;

        #endregion

        #region Curve Properties

        public string StepType
        {
            get;
            set;
        }
        public CurveMethod CurveMethod { get; set; }

        /// <summary>
        /// True when any selected column text starts with "@". Such columns need the upload
        /// meta-data query and the last curve date query. An empty preview list gives false.
        /// </summary>
        public bool IncludeMetaColumn()
        {
            foreach (var item in prviewItems)
            {
                var selected = item.SelectedColumnText;
                if (!string.IsNullOrWhiteSpace(selected)&&selected.StartsWith("@"))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Various date options of the request. Holds the start, end, cursor dates and also the 
        /// number of dates to be output.
        /// </summary>
        public CurveDateOptions dateOpt { get; set; }

        /// <summary>
        /// True if the 'Hour' step type is selected. Hence the time need to be included as well.
        /// </summary>
        public bool HasTime { get; set; }

        /// <summary>
        /// Various display/report options collated from the front-end.
        /// </summary>
        public ReportOptions reportOpt { get; set; }

        /// <summary>
        /// Object that holds the result of the request.
        /// </summary>
        public MpCurveResult result
        {
            get;
            set;
        }
        #endregion
    }
}
