/*
 * One row of the feed list; a new row starts as a feed (IsFeed true) that is not a favorite.
 */
namespace SelraVik.MPCurve.Models
{
    public class CurveFeedRow
    {
        public CurveFeedRow()
        {
            IsFavorite = false;
            IsFeed = true;
        }

        public bool IsFavorite { get; set; }

        public string CurveFeedRowFeed { get; set; }

        public bool IsFeed { get; set; }
    }
}
