/*
 * A plain record of settable properties for one feed source, with its inner files held as a
 * FeedSourceInnerFile array.
 */
namespace SelraVik.Class
{
    public class FeedSource
    {
        public string feedName { get; set; }
        public FeedSourceInnerFile[] innerFiles { get; set; }
        public string itemId { get; set; }
        public int length { get; set; }
        public string storeTime { get; set; }
        public string type { get; set; }
        public string uri { get; set; }
    }
}
