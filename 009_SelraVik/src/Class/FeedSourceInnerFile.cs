/*
 * A plain record of three settable strings for one inner file listed by FeedSource.
 */
namespace SelraVik.Class
{
    public class FeedSourceInnerFile
    {
        public string itemId { get; set; }
        public string uri { get; set; }
        public string parentItemId { get; set; }
    }
}
