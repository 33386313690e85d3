/*
 * Fetches the delivery start, delivery end and expiration dates of each symbol's curve at its last
 * curve date and stores them in the shared MpCurveResult. Query walks GrossSymbols from the
 * request base class and builds a dated curve URL for each row. Each response goes to
 * ParseMetaData, which saves one entry per valid element of the JSON array. The two small classes
 * below hold those date strings and key them by feed, root and delivery start date.
 */
using System;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MIMICShared;
using TORNERO.MarketPlace;

namespace SelraVik.Class
{
    public class MpCurveGetUploadMetaData : MpCurveJSRequestBase
    {
        #region Consts

        private static readonly string DELIVERYSTARTDATE_PROPERTY_NAME = "deliveryStartDate";
        private static readonly string DELIVERYENDDATE_PROPERTY_NAME = "deliveryEndDate";
        private static readonly string EXPIRATIONDATE_PROPERTY_NAME = "expirationDate";

        #endregion

        #region Constructor

        private MpCurveGetUploadMetaData() { }

        public MpCurveGetUploadMetaData(MpCurveRequest request, MpCurveResult result, SecurityRequest security)
            : base(request, result, security, false)
        {
            
        }
        #endregion

        #region Overrides

        public void Query()
        {
            foreach(var row in GrossSymbols)
            {
                string feedName = row.FeedName;
                string rootName = row.KeyValueStr;
                string columnName = row.SelectedColumnText;
                // The last curve date comes from result, so the symbols' curve dates must already
                // be in result before this runs.
                string lastCurveDate = result.GetLastCurveDate(feedName, rootName, columnName, true);

                // Rows missing any value are skipped, as are rows whose last curve date is the
                // literal LAST (any case) rather than a concrete date.
                if (string.IsNullOrWhiteSpace(feedName) || string.IsNullOrWhiteSpace(rootName) ||
                    string.IsNullOrWhiteSpace(columnName) || string.IsNullOrWhiteSpace(lastCurveDate) || lastCurveDate.Equals("LAST", StringComparison.CurrentCultureIgnoreCase))
                {
                    continue;
                }

                // One request per row; a failed request gives "", which ParseMetaData logs and
                // ignores.
                var resMetaData = QueryMetaData4RootWithDate(feedName, rootName, columnName, lastCurveDate);
                ParseMetaData(feedName, rootName, resMetaData);
            }
        }

        protected string QueryMetaData4RootWithDate(string feedName, string rootName, string columnName, string lastCurveDate)
        {
            try
            {
                // The date goes in as the date query parameter, exactly as result returned it.
                var url = LDSConstants.URL + feedName + "/curve/" + rootName + "/" + columnName + "?date=" + lastCurveDate;
                var resMetaData = marketPlaceSecurity.GetData(url, "", "GET");
                return resMetaData;
            }
            catch (Exception e)
            {
                Helper.LogError(e);
            }
            return "";
        }

        /// <summary>
        /// Expects a JSON array of objects, and skips elements that lack any of the three date
        /// properties. An exception ends the loop: elements saved before it stay saved, later ones
        /// are dropped, and the error is logged at debug level.
        /// </summary>
        public void ParseMetaData(string feedName, string rootName, string resMetaData)
        {
            try
            {
                JArray array = JArray.Parse(resMetaData);
                // The foreach cast throws for an element that is not a JSON object, which lands in
                // the catch below.
                foreach (JObject metaRow in array)
                {
                    string deliverystartdate = "";
                    if (!MpCurveGetMetaData.ParseJsonNode(metaRow, DELIVERYSTARTDATE_PROPERTY_NAME, out deliverystartdate))
                    {
                        continue;
                    }

                    string deliveryenddate = "";
                    if (!MpCurveGetMetaData.ParseJsonNode(metaRow, DELIVERYENDDATE_PROPERTY_NAME, out deliveryenddate))
                    {
                        continue;
                    }

                    string expirationdate = "";
                    if (!MpCurveGetMetaData.ParseJsonNode(metaRow, EXPIRATIONDATE_PROPERTY_NAME, out expirationdate))
                    {
                        continue;
                    }

                    // The values passed here are the trimmed property texts from ParseJsonNode.
                    result.SaveUploadMetaData(feedName, rootName, deliverystartdate, deliveryenddate, expirationdate);
                }

            }
            catch (Exception e)
            {
                Helper.LogDebug(string.Format("Error occured while parse json string {0}, {1}", resMetaData, e.Message));
                return;
            }
            
        }
    
        #endregion
    }

    #region MpCurveUploadMetaData

    /// <summary>
    /// Holds the three date strings of one upload metadata entry; the private constructor sets all
    /// of them to "".
    /// </summary>
    public class MpCurveUploadMetaDataValue
    {
        private MpCurveUploadMetaDataValue()
        {
            this.mcd_deliveryenddate = "";
            this.mcd_deliverystartdate = "";
            this.mcd_expirationdate = "";
        }

        public MpCurveUploadMetaDataValue(string deliverystartdate, string deliveryenddate, string expirationdate)
        {
            this.mcd_deliverystartdate = deliverystartdate;
            this.mcd_deliveryenddate = deliveryenddate;
            this.mcd_expirationdate = expirationdate;
        }

        public string mcd_deliveryenddate { get; set; }
        public string mcd_deliverystartdate { get; set; }
        public string mcd_expirationdate { get; set; }
    }

    /// <summary>
    /// Keys upload metadata by feed, root and delivery start date, with equality, ordering and
    /// hashing all built on those three values.
    /// </summary>
    public class MpCurveUploadMetaDataKey : IEquatable<MpCurveUploadMetaDataKey>, IComparable<MpCurveUploadMetaDataKey>
    {
        private MpCurveUploadMetaDataKey()
        {
            FeedName = "";
            RootName = "";
            this.Deliverystartdate = DateTime.MinValue;
        }

        public MpCurveUploadMetaDataKey(string feedName, string rootName, DateTime deliverystartdate)
        {
            // Names are trimmed and upper-cased here; a null name throws.
            FeedName = feedName.Trim().ToUpper();
            RootName = rootName.Trim().ToUpper();
            this.Deliverystartdate = deliverystartdate;
        }

        #region Properties

        public string FeedName { get; set; }
        public string RootName { get; set; }
        public DateTime Deliverystartdate { get; set; }
        #endregion

        #region Implements
        /// <summary>
        /// Feed and root are compared ignoring case under the invariant culture, and dates by exact
        /// value. A null other gives false.
        /// </summary>
        public bool Equals(MpCurveUploadMetaDataKey other)
        {
            if (other == null)
            {
                return false;
            }

            var bFeedEqual = string.Equals(this.FeedName, other.FeedName, StringComparison.InvariantCultureIgnoreCase);
            if (!bFeedEqual)
            {
                return false;
            }

            var bRootEqual = string.Equals(this.RootName, other.RootName, StringComparison.InvariantCultureIgnoreCase);
            if (!bRootEqual)
            {
                return false;
            }

            var bStartDateEqual = this.Deliverystartdate.Equals(other.Deliverystartdate);
            if (!bStartDateEqual)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Orders by feed, then root, then delivery start date, comparing names ignoring case under
        /// the current culture. Any key sorts after null.
        /// </summary>
        public int CompareTo(MpCurveUploadMetaDataKey other)
        {
            if (other == null)
            {
                return 1;
            }

            int result = string.Compare(this.FeedName, other.FeedName, true);
            if (result != 0)
            {
                return string.Compare(this.FeedName, other.FeedName, true);
            }

            result = string.Compare(this.RootName, other.RootName, true);
            if (result != 0)
            {
                return string.Compare(this.RootName, other.RootName, true);
            }

            result = DateTime.Compare(this.Deliverystartdate, other.Deliverystartdate);
            if (result != 0)
            {
                return DateTime.Compare(this.Deliverystartdate, other.Deliverystartdate);
            }

            return result;
        }

        /// <summary>
        /// Hashes the string "FEED||ROOT||date", with the date in ISO 8601 form. Because the public
        /// constructor upper-cases the names, keys built with it hash alike when their names differ
        /// only in case.
        /// </summary>
        public override int GetHashCode()
        {
            var key = string.Format("{0}||{1}||{2}", FeedName, RootName, Deliverystartdate.ToString(Utilities.AddinConstants.ISO_8601_DATETIME_FORMAT));
            return key.GetHashCode();
        }
        #endregion
    }
    #endregion
}
