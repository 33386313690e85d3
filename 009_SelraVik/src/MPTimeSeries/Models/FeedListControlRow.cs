/*
 * One feed-list row holding a feed name and flags for favourite and feed.
 */
namespace SelraVik.MPTimeSeries.Models
{

    public class FeedListControlRow
    {

        public FeedListControlRow()
        {
            IsFavorite = false;
            IsFeed = true;
        }

        /// <summary>
        /// Marks the row as a favourite and copies the feed's name; IsFeed keeps its default of
        /// false.
        /// </summary>
        public FeedListControlRow(SelraVik.Class.Feed feed)
        {
            IsFavorite = true;
            FeedListRowFeed = feed.Name;
        }
        public bool IsFavorite { get; set; }

        public string FeedListRowFeed { get; set; }

        public bool IsFeed { get; set; }
    }
}
