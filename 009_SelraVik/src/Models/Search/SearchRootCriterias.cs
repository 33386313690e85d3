/*
 * Top-level search criteria. The constructor fills in defaults: empty scope, criterion and exclude
 * lists, entitlement filter "ALL", futures only, expired contracts hidden, and version 2.
 */
using System.Collections.Generic;

namespace SelraVik.Models.Search
{
    /// <summary>
    /// the root level for pelvefen search criterias
    /// </summary>
    public class SearchRootCriterias : SearchCriterias
    {
        public SearchRootCriterias()
        {
            this.scope = new List<string>();
            this.entitlementFilter = "ALL";
            this.criterions = new List<SearchCriteria>();
            this.exclude = new List<SearchCriteria>();
            // A limit of PAGE_SIZE with skip 0 asks for the first page of results.
            this.limit = SearchCriterias.PAGE_SIZE;
            this.skip = 0;
            this.isFuturesOnly = true;
            this.hideExpiredContracts = true;
            this.version = 2;
        }

        public int version { get; set; }
        public bool isFuturesOnly { get; set; }
        public bool hideExpiredContracts { get; set; }
    }
}
