/*
 * Data contracts for search results, each serialized under the listed member names, plus a wrapper
 * that serializes a sequence of them.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MIMICShared.View
{
    [DataContract]
    public class SearchResult
    {
        [DataMember(Name = "mimsym")]
        public string mimsym { get; set; }

        /// <summary>
        /// Computed and not serialized; wraps the symbol in double quotes, so ABC becomes "ABC" and
        /// null gives an empty quoted pair.
        /// </summary>
        public string mimsymQuoted { get { return '"' + mimsym + '"'; } }
        [DataMember(Name = "description")]
        public string description { get; set; }
        [DataMember(Name = "exchange")]
        public string exchange { get; set; }
        [DataMember(Name = "instrument")]
        public string instrument { get; set; }
        [DataMember(Name = "product")]
        public string product { get; set; }
    }

    // wrapper class for returning data contract decorated list
    [DataContract]
    public class SearchResultList
    {
        [DataMember]
        public IEnumerable<SearchResult> searchresultList { get; set; } 
    }
}
