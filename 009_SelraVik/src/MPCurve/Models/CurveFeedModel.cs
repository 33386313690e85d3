/*
 * Plain data holder for the feed name list, the selected index and name, and an enabled flag for
 * the feed control.
 */
using System.Collections.Generic;

namespace SelraVik.MPCurve.Models
{
    public class CurveFeedModel 
    {
        public List<string> Feeds { get; set; }

        public int SelectedFeedIndex { get; set; }

        public string SelectedFeedName { get; set; }

        public bool FeedControlEnabled { get; set; }
    }
}
