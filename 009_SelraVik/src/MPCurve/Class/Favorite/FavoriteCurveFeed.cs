/*
 * Provides one shared favorite-feed store for curves, created eagerly by the static field
 * initializer. Construction loads the stored feeds through the base LoadFeeds(false, false), and
 * GetPath points the base at a fixed file name under BIN_FILE_PATH.
 */
using System.IO;
using SelraVik.MPTimeSeries.Class.Favorite;

namespace SelraVik.MPCurve.Class.Favorite
{
    public class FavoriteCurveFeed : FavoriteFeedData
    {
        private static readonly string FileName = "CurveFavoriteFeedData.bin";
        
        private static FavoriteCurveFeed _instance = new FavoriteCurveFeed();

        protected FavoriteCurveFeed()
        {
            LoadFeeds(false, false);
        }

        public static FavoriteCurveFeed GetInstance()
        {           
            return _instance;
        }

        public override string GetPath()
        {
            return Path.Combine(BIN_FILE_PATH, FileName);
        }
    }
}
