/*
 * A plain key and value string pair, gathered in arrays by FeedKeyValueOneSet.
 */
namespace SelraVik.Class
{
    public class FeedFieldValues
    {
        public string key { get; set; }
        public string value { get; set; }
    }
}
