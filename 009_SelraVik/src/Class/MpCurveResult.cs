/*
 * Holds curve query results and the helpers that reshape them. MpCurveResult keeps per-row data in
 * a dictionary keyed by MpCurveResultKey, together with the last curve date and upload metadata
 * for each feed, root and column, plus error messages. MpCurveResultDataObj stores one row's dates
 * and value columns and can reorder, thin, pad or compact them. The key class compares and hashes
 * its five string fields without regard to case, so lookups match whatever the casing of feed,
 * root, column, currency or unit.
 */
using MIMICShared;
using SelraVik.Models;
using Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelraVik.Class
{
    public class MpCurveResult
    {
        /// <summary>
        /// Entries are written by AddResults, which overwrites an existing key, and read by
        /// GetResults.
        /// </summary>
        private Dictionary<MpCurveResultKey, MpCurveResultDataObj> results = new Dictionary<MpCurveResultKey, MpCurveResultDataObj>();
        /// <summary>
        /// Keyed by feed, root and column joined without a separator and upper-cased, so "AB"+"C"
        /// and "A"+"BC" share one entry.
        /// </summary>
        private Dictionary<string, DateTime> lastCurveDate = new Dictionary<string, DateTime>();//DataDate (ISO), for commodity
        private Dictionary<MpCurveUploadMetaDataKey, MpCurveUploadMetaDataValue> uploadMetaData = new Dictionary<MpCurveUploadMetaDataKey, MpCurveUploadMetaDataValue>();

        public List<string> ErrorMsgCs = new List<string>();

        private MpCurveResult()
        {
        }
        public MpCurveResult(ReportOptions reportOpt, CurveDateOptions dateOpt)
        {
            this.reportOpt = reportOpt;
            this.dateOpt = dateOpt;
            this.isRefresh = false;
            this.previewItems = new PreviewItemAssembly();
        }

        public PreviewItemAssembly previewItems { get; set; }

        public bool isRefresh { get; set; }

        /// <summary>
        /// True when any item in any row group of any preview group is marked as a formula
        /// reference hidden column; previewItems must not be null when this is read.
        /// </summary>
        public bool containsFormulaReferenceHiddenColumn { get { return previewItems.groups.Any(g => g.groups.Any(r => r.items.Any(i => i.IsFormulaReferenceHiddenColumn))); } }
        public ReportOptions reportOpt { get; set; }
        public CurveDateOptions dateOpt { get; set; }

        public void AddResults(MpCurveResultKey key, MpCurveResultDataObj value)
        {
            this.results[key] = value;
        }

        /// <summary>
        /// On a miss it returns a new empty object that is not added to the dictionary, so changes
        /// made to it are not kept in the result.
        /// </summary>
        public MpCurveResultDataObj GetResults(MpCurveResultKey key)
        {
            if (this.results.ContainsKey(key))
            {
                return this.results[key];
            }
            return new MpCurveResultDataObj();
        }

        //Commodity Only!
        public void AddLastCurveDate(string feed, string root, string col, DateTime date)
        {
            var uniqueKey = string.Format("{0}{1}{2}", feed, root, col).ToUpper();
            this.lastCurveDate[uniqueKey] = date;
        }
        //Commodity only!
        public string GetLastCurveDate(string feed, string root, string col, bool formatISO = false)
        {
            var uniqueKey = string.Format("{0}{1}{2}", feed, root, col).ToUpper();
            if (this.lastCurveDate.ContainsKey(uniqueKey))
            {
                var dateObj = this.lastCurveDate[uniqueKey];
                //formatISO represents to format yyyy-MM-dd, used for js only
                if (formatISO)
                {
                    return DateTimeFormatConverter.FormatDateTime(dateObj, AddinConstants.ISO_8601_DATE_FORMAT).ToString();
                }
                return DateTimeFormatConverter.FormatShortDateTime(dateObj).ToString();
            }
            else
            {
                return "LAST";
            }
        }

        //Commodity only
        public void SaveUploadMetaData(string feedName, string rootName, string deliverystartdate, string deliveryenddate, string expirationdate)
        {
            if (string.IsNullOrWhiteSpace(feedName) || string.IsNullOrWhiteSpace(rootName) || string.IsNullOrWhiteSpace(deliverystartdate))
            {
                return;
            }
            DateTime date;
            var parsed = DateTimeFormatConverter.ParseDateTime(deliverystartdate, out date);
            if (!parsed)
                return;

            var key = new MpCurveUploadMetaDataKey(feedName, rootName, date);
            var val = new MpCurveUploadMetaDataValue(deliverystartdate, deliveryenddate, expirationdate);
            uploadMetaData[key] = val;
        }
        //Commodity only
        public string GetUploadMetaData(string feedName, string rootName, DateTime date, string metaName)
        {
            if (string.IsNullOrWhiteSpace(feedName) || string.IsNullOrWhiteSpace(rootName) || string.IsNullOrWhiteSpace(metaName))
            {
                return null;
            }
            var key = new MpCurveUploadMetaDataKey(feedName, rootName, date);
            if (!uploadMetaData.ContainsKey(key))
            {
                return "";
            }
            var val = uploadMetaData[key];
            metaName = metaName.Trim().ToUpper();
            if (metaName.StartsWith("@"))
            {
                metaName = metaName.Substring(1);
            }
            if (StringUtil.equalsIgnoreCase(metaName, "mcd_deliverystartdate"))
            {
                return val.mcd_deliverystartdate;
            }
            else if (StringUtil.equalsIgnoreCase(metaName, "mcd_deliveryenddate"))
            {
                return val.mcd_deliveryenddate;
            }
            else if (StringUtil.equalsIgnoreCase(metaName, "mcd_expirationdate"))
            {
                return val.mcd_expirationdate;
            }
            return "";
        }

        public string ParameterError
        {
            get;
            set;
        }

        public string ErrorMsg
        {
            get;
            set;
        }

        /// <summary>
        /// True only when the list holds at least one message that is not null or empty; ErrorMsg
        /// and ParameterError are not checked.
        /// </summary>
        public bool HasError
        {
            get
            {
                if (this.ErrorMsgCs == null || this.ErrorMsgCs.Count == 0)
                {
                    return false;
                }
                foreach (var error in this.ErrorMsgCs)
                {
                    if (!string.IsNullOrEmpty(error))
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }

    /// <summary>
    /// Holds one row's data: colDates lines up with the rows of every list in colDatas, while dates
    /// and colDatas can also hold interleaved value and insert-time entries, as the pair-based
    /// methods below assume.
    /// </summary>
    public class MpCurveResultDataObj : ICloneable
    {
        public List<object> dates = new List<object>();
        public List<object> colDates = new List<object>();
        public List<List<object>> colDatas = new List<List<object>>();
        private bool isUpdated = false;
        public MpCurveResultDataObj()
        {
        }

        public MpCurveResultDataObj(List<List<object>> colData, List<object> colDates, List<object> dates)
        {
            this.colDatas = colData;
            this.colDates = colDates;
            this.dates = dates;
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy, so the clone shares its lists with the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        /// <summary>
        /// Works only when sortTransactionDatesAscending is true and both lists have an even count.
        /// It reverses the order of consecutive pairs and keeps the order inside each pair:
        /// [a0,a1,b0,b1] becomes [b0,b1,a0,a1], because even entries are inserted at 0 and odd
        /// entries at 1.
        /// </summary>
        public void ReverseTransDatesIfNeeded(bool sortTransactionDatesAscending)
        {
            if (!sortTransactionDatesAscending)
            {
                return;
            }
            if (dates == null || colDatas == null)
            {
                return;
            }
            if (dates.Count % 2 != 0)
            {
                return;
            }
            if (colDatas.Count % 2 != 0)
            {
                return;
            }

            var dateList = new List<object>();
            var idx = 0;
            foreach (var dateObj in this.dates)
            {
                if (idx % 2 == 0)
                {
                    dateList.Insert(0, dateObj);
                }
                else
                {
                    dateList.Insert(1, dateObj);
                }
                ++idx;
            }
            this.dates = dateList;

            var dataList = new List<List<object>>();
            idx = 0;
            foreach (var data in this.colDatas)
            {
                if (idx % 2 == 0)
                {
                    dataList.Insert(0, data);
                }
                else
                {
                    dataList.Insert(1, data);
                }
                ++idx;
            }
            this.colDatas = dataList;
        }

        /// <summary>
        /// Keeps the entries at indexes 0, 2, 4 and so on from both dates and colDatas and drops
        /// every odd one, so [v0,t0,v1,t1] becomes [v0,v1].
        /// </summary>
        public void RemoveInsertTimeData()
        {
            var dateList = new List<object>();
            var idx = 0;
            foreach (var dateObj in this.dates)
            {
                if (idx % 2 != 0)
                {
                    ++idx;
                    continue;
                }
                dateList.Add(dateObj);
                ++idx;
            }
            dates = dateList;

            var dataList = new List<List<object>>();
            idx = 0;
            foreach (var data in this.colDatas)
            {
                if (idx % 2 != 0)
                {
                    ++idx;
                    continue;
                }
                dataList.Add(data);
                ++idx;
            }
            colDatas = dataList;
        }

        //fullDates to pad: DateTime? to col.
        public void UpdateWithFullDates(List<object> fullDates, bool displayNaN)
        {
            if (this.isUpdated || fullDates == null || fullDates.Count == 0)
            {
                return;
            }
            if (this.colDates == null || this.colDatas == null)
            {
                return;
            }
            for (var i = 0; i < fullDates.Count; ++i)
            {
                var dt = fullDates[i] as DateTime?;
                if (dt != null)
                {
                    if (this.colDates.FindIndex(date => dt.Value.Equals(date)) == -1)
                    {
                        foreach (var col in this.colDatas)
                        {
                            //need to add a new date:
                            if (displayNaN)
                            {
                                col.Insert(i, "NaN");
                            }
                            else
                            {
                                col.Insert(i, "");
                            }
                        }
                    }
                }
            }
            this.colDates = fullDates;
            isUpdated = true;
        }

        //if display continuous contracts, need to remove dat gaps
        public void SerializeToContinuousDates()
        {
            if (colDates == null || colDatas == null)
            {
                return;
            }
            foreach (var col in this.colDatas)
            {
                if (colDates.Count != col.Count)
                {
                    Helper.LogError("Error occurred while SerializeToContinuousDates!");
                    return;
                }
            }
            var tmpDates = new List<object>();
            var tmpDatas = new List<List<object>>();
            for (var i = 0; i < colDatas.Count; i++)
            {
                tmpDatas.Add(new List<object>());
            }

            for (var i = 0; i < colDates.Count; i++)
            {
                var oneLine = new List<object>();
                for (var j = 0; j < this.colDatas.Count; j++)
                {
                    // Collects the values of all columns for date i so the date can be tested as
                    // one line.
                    oneLine.Add(colDatas[j][i]);
                }
                if (!DateHasNoData(colDates[i], oneLine))
                {
                    tmpDates.Add(tmpDates.Count);
                    for (var j = 0; j < tmpDatas.Count; j++)
                    {
                        tmpDatas[j].Add(colDatas[j][i]);
                    }
                }
            }
            colDates = tmpDates;
            colDatas = tmpDatas;
        }

        /// <summary>
        /// A date counts as empty when the date itself is null or blank, when the line is null, or
        /// when every value is null or blank text.
        /// </summary>
        private bool DateHasNoData(object dt, List<object> line)
        {
            if (dt == null || string.IsNullOrWhiteSpace(dt.ToString()) || line == null)
            {
                return true;
            }
            var result = true;
            foreach (var oneObj in line)
            {
                if (oneObj != null && !string.IsNullOrWhiteSpace(oneObj.ToString()))
                {
                    result = false;
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Equals and GetHashCode both ignore case, so two keys that differ only in casing hash and
    /// compare as equal in the results dictionary.
    /// </summary>
    public class MpCurveResultKey : IEquatable<MpCurveResultKey>, IComparable<MpCurveResultKey>
    {
        private MpCurveResultKey()
        {

        }

        /// <summary>
        /// For function rows only Col is set, to the function data, and the other fields are empty
        /// strings, so function rows are told apart by that data alone.
        /// </summary>
        public MpCurveResultKey(RootPreviewItem item)
        {
            if (item.BasketRowIsFunction)
            {
                this.Feed = "";
                this.Root = "";
                this.Col = item.BasketRowSymbolFunctionData;
                this.Currency = "";
                this.Unit = "";
                return;
            }
            this.Feed = item.FeedName;
            this.Root = item.KeyValueStr;
            this.Col = item.SelectedColumnText;
            this.Currency = item.GetSelectedCurrency();
            this.Unit = item.GetSelectedUnitOfMeasure();
        }

        public string Feed { get; set; }
        public string Root { get; set; }
        public string Col { get; set; }
        public string Currency { get; set; }
        public string Unit { get; set; }

        public bool Equals(MpCurveResultKey other)
        {
            if (other == null)
                return false;

            return String.Equals(this.Feed, other.Feed, StringComparison.InvariantCultureIgnoreCase)
                && String.Equals(this.Root, other.Root, StringComparison.InvariantCultureIgnoreCase)
                && String.Equals(this.Col, other.Col, StringComparison.InvariantCultureIgnoreCase)
                && String.Equals(this.Currency, other.Currency, StringComparison.InvariantCultureIgnoreCase)
                && String.Equals(this.Unit, other.Unit, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Orders by Feed, Root, Col, Currency and then Unit, ignoring case, and returns the first
        /// comparison that is not zero.
        /// </summary>
        public int CompareTo(MpCurveResultKey other)
        {
            if (string.Compare(this.Feed, other.Feed, true) != 0)
            {
                return string.Compare(this.Feed, other.Feed, true);
            }

            if (string.Compare(this.Root, other.Root, true) != 0)
            {
                return string.Compare(this.Root, other.Root, true);
            }

            if (string.Compare(this.Col, other.Col, true) != 0)
            {
                return string.Compare(this.Col, other.Col, true);
            }

            if (string.Compare(this.Currency, other.Currency, true) != 0)
            {
                return string.Compare(this.Currency, other.Currency, true);
            }

            return string.Compare(this.Unit, other.Unit, true);
        }

        public override int GetHashCode()
        {
            // Joins the fields with "||" and upper-cases them with the invariant culture, so keys
            // that differ only in case get the same hash.
            return string.Format("{0}||{1}||{2}||{3}||{4}", this.Feed, this.Root, this.Col, this.Currency, this.Unit).ToUpperInvariant().GetHashCode();
        }
    }
}
