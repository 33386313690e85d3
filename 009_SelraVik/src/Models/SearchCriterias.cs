namespace SelraVik.Models
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Newtonsoft.Json;

	/// <summary>
	/// search criteria checkboxes selected by users in Search tab of Marketplace
	/// </summary>
	public class SearchCriterias
	{
		/// <summary>
		/// Suppose that one symbol has different tags for query like, tdlist, td, ad and atflist
		/// If use "WTI Calendar Month Average 1", You can find it with tdlist, td or atflist
		/// The reason is that ttdlist includes "td"
		/// Therefore add these words to be the searching criteria
		/// For deprecated words, please DO NOT USE, like tdlist
		/// </summary>
		public static readonly string CRITERIA_QUERY = "query";

		/// <summary>
		/// The criteria source
		/// </summary>
		public static readonly string CRITERIA_SOURCE = "source";

		/// <summary>
		/// The criteria feed
		/// </summary>
		public static readonly string CRITERIA_FEED = "feed_name";

		/// <summary>
		/// The criteria data type
		/// </summary>
		public static readonly string CRITERIA_DATA_TYPE = "datatype";

		/// <summary>
		/// The criteria market
		/// </summary>
		public static readonly string CRITERIA_MARKET = "market";

		/// <summary>
		/// The criteria region
		/// </summary>
		public static readonly string CRITERIA_REGION = "region";

		/// <summary>
		/// restful api support range from 0 to 1000
		/// </summary>
		protected const int PAGE_SIZE = 1000;

		/// <summary>
		/// The criteria types
		/// </summary>
		protected readonly HashSet<string> CRITERIA_TYPES = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
		{
			CRITERIA_QUERY,
			CRITERIA_SOURCE,
			CRITERIA_FEED,
			CRITERIA_DATA_TYPE,
			CRITERIA_MARKET,
			CRITERIA_REGION
		};

		/// <summary>
		/// define the search scope
		/// e.g. symbol, befinition, unit, category, currency,meta
		/// </summary>
		public List<string> scope { get; set; }

		/// <summary>
		/// supported values is SUBSCRIBED, FREE and ALL
		/// </summary>
		public string entitlementFilter { get; set; }

		/// <summary>
		/// checkbox criterias, grouped by the same type
		/// </summary>
		public List<SearchCriteria> criterions { get; set; }

		/// <summary>
		/// checkbox's inverse criterias, grouped by the same type
		/// </summary>
		public List<SearchCriteria> exclude { get; set; }

		/// <summary>
		/// default value 0, however 10 items used by overview panel
		/// </summary>
		public int limit { get; set; }

		/// <summary>
		/// object skip parameters
		/// </summary>
		public int skip { get; set; }

		/// <summary>
		/// Gets the exclude futures.
		/// </summary>
		/// <returns>boolean value indicating whether to exclude futures or not</returns>
		public bool GetExcludeFutures()
		{
			return isExcludeFutures;
		}

		/// <summary>
		/// Sets the exclude futures.
		/// </summary>
		/// <param name="value">if set to <c>true</c> [value].</param>
		public void SetExcludeFutures(bool value)
		{
			isExcludeFutures = value;
		}

		/// <summary>
		/// The is exclude futures
		/// </summary>
		private bool isExcludeFutures;

		/// <summary>
		/// Initializes a new instance of the <see cref="SearchCriterias" /> class.
		/// </summary>
		public SearchCriterias()
		{
			this.scope = new List<string>();
			// Requests default to subscribed symbols only. The other supported values are FREE and
			// ALL.
			this.entitlementFilter = "SUBSCRIBED";
			this.criterions = new List<SearchCriteria>();
			this.exclude = new List<SearchCriteria>();
			// The default asks for a full page of 1000, which is the upper limit of the API's
			// range.
			this.limit = PAGE_SIZE;
			this.skip = 0;
		}

		/// <summary>
		/// Validates the type.
		/// </summary>
		/// <param name="type">The type.</param>
		/// <param name="value">The value.</param>
		/// <returns>returns true or false</returns>
		private bool ValidateType(ref string type, ref string value)
		{
			// Null or empty type or value is rejected before trimming. A whitespace-only value
			// passes this check and is then trimmed to "".
			if (string.IsNullOrEmpty(type) || string.IsNullOrEmpty(value))
			{
				return false;
			}

			type = type.Trim();
			// The criteria type lookup ignores case, but the type is stored exactly as the caller
			// cased it, only trimmed.
			if (!this.CRITERIA_TYPES.Contains(type))
			{
				return false;
			}

			value = value.Trim();

			return true;
		}

		/// <summary>
		/// when a checkbox is selected, add criteria for filter
		/// </summary>
		/// <param name="type">The type.</param>
		/// <param name="value">The value.</param>
		public void Add2Criterions(string type, string value)
		{
			if (!this.ValidateType(ref type, ref value))
			{
				return;
			}

			SearchCriteria one = new SearchCriteria(type, value);
			this.criterions.Add(one);
		}

		/// <summary>
		/// when a checkbox is deselected, retrun its inverse criteria
		/// </summary>
		/// <param name="type">The type.</param>
		/// <param name="value">The value.</param>
		public void Add2Excludes(string type, string value)
		{
			if (!this.ValidateType(ref type, ref value))
			{
				return;
			}

			SearchCriteria one = new SearchCriteria(type, value);
			this.exclude.Add(one);
		}

		/// <summary>
		/// Builds the request post.
		/// </summary>
		/// <returns>returns a string</returns>
		public string BuildRequestPost()
		{
			// Every public property is serialized, including static-free lists. isExcludeFutures
			// is private, so it is never part of the request body.
			return JsonConvert.SerializeObject(this);
		}
	}
}
