/*
 * Groups an array of FeedFieldValues pairs with a description. The two getters project values or
 * keys in array order and need KeyValueOneSet to be non-null when called.
 */
using System.Collections.Generic;
using System.Linq;

namespace SelraVik.Class
{
    public class FeedKeyValueOneSet
    {
        public FeedFieldValues[] KeyValueOneSet;

        public IEnumerable<string> GetOneSetKeyValue()
        {
            return KeyValueOneSet.Select(oneKey => oneKey.value);
        }

        public IEnumerable<string> GetOneSetKeyName()
        {
            return KeyValueOneSet.Select(oneKey => oneKey.key);
        }

        public string Desc { get; set; }
    }
}
