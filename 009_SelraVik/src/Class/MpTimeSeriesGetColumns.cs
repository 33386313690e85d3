/*
 * Makes sure a feed's column list is in the memory cache and reads the cached columns back. Query
 * runs through the QueryBase flow. It skips a blank feed name, and when MemoryCacheHelper has no
 * column list for the feed it asks FeedDataService to fetch and parse the feed metadata.
 * GetColsMetaCols builds one list from two separate cache entries, with regular columns first and
 * meta columns after. UpdateResults is empty, so callers read the columns from the cache, not from
 * this object.
 */
using System;
using System.Collections.Generic;
using MIMICShared;
using SelraVik.Services;
using SelraVik.Utils;

namespace SelraVik.Class
{
    public class MpTimeSeriesGetColumns : QueryBase
    {
        private string FeedName = "";
        private string Email = "";
        private string Password = "";
        /// <summary>
        /// The parameterless constructor is private, so every instance gets a feed name and
        /// credentials.
        /// </summary>
        private MpTimeSeriesGetColumns() { }

        public MpTimeSeriesGetColumns(String feedName, String email, String password)
        {
            FeedName = feedName;
            this.Email = email;
            this.Password = password;
        }

        protected override void Query()
        {
            if (string.IsNullOrWhiteSpace(FeedName))
            {
                return;
            }
            QueryColumns(FeedName, this.Email, this.Password);
        }

        private static void QueryColumns(string feedName, String email, String password)
        {
            // Only a null cache entry triggers a fetch, and a cached list is left alone even if it
            // is empty.
            object objSym = MemoryCacheHelper.GetFeedColumnList(feedName);
            if (objSym == null)
            {// something wrong
                FeedDataService.GetFeedMetaDataParse(feedName, email, password);
            }
        }

        protected override void UpdateResults()
        {
        }


        /// <summary>
        /// Regular columns followed by meta columns
        /// </summary>
        private IEnumerable<FeedFields> GetColsMetaColsEnum(String feedName)
        {
            // Both entries are cast directly, so a cached value of another non-null type throws
            // InvalidCastException when enumeration starts, not when the method is called.
            List<FeedFields> cols = (List<FeedFields>)MemoryCacheHelper.GetFeedRegularColumnList(feedName);
            List<FeedFields> colsMeta = (List<FeedFields>)MemoryCacheHelper.GetFeedMetaColumnList(feedName);
            // A missing list of either kind is skipped, so the result may hold only regular
            // columns, only meta columns, or nothing.
            if (cols != null)
            {
                foreach (FeedFields c in cols)
                {
                    yield return c;
                }
            }
            if (colsMeta != null)
            {
                foreach (FeedFields c in colsMeta)
                {
                    yield return c;
                }
            }
        }

        public List<FeedFields> GetColsMetaCols(String feedName)
        {
            // Copying into a new list runs the lazy iterator once, so the caller gets a fixed list
            // rather than a live view of the cache.
            return new List<FeedFields>(GetColsMetaColsEnum(feedName));
        }
    }
}
