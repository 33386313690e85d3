/*
 * Keeps an in-memory list of favourite feeds for series and another for curves, plus one list of
 * favourite groups that both share. All of it is saved to a single encrypted file. The one
 * instance loads the series set from that file the first time the class is used. LoadFeeds reads
 * two JSON texts, favourites first and then groups. AddFeed and DeleteFeed change the chosen set
 * and the groups, then call SaveFeeds, which writes that set with the groups and replaces the
 * whole file.
 */
using Unity;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Utilities;
using Utilities.Environmental;
using SelraVik.Models;
using MIMICShared;
using SelraVik.Utils;
using SelraVik.Class;

namespace SelraVik.MPTimeSeries.Class.Favorite
{
    public class FavoriteFeedData
    {

        private static readonly String FileName = "FavoriteFeedData.bin";
        /// <summary>
        /// FAVORITE_FEEDS_GROUP_ID and ROOT_GROUP_ID are the two ParentId values GetAllFeedGroups
        /// accepts. ROOT_GROUP_ID is also the GroupId it drops when the top group is excluded.
        /// </summary>
        public static readonly String FAVORITE_FEEDS_GROUP_ID = "3";
        /// <summary>
        /// Used as the only dictionary key in each set, and as the DataSource value that
        /// GetFavoriteFeeds strips from a caller's list (compared ignoring case).
        /// </summary>
        public static readonly String FAVORITE_FEEDS = "Favorite Feeds";
        public static readonly string ROOT_GROUP_ID = "2";
        /// <summary>
        /// Shared by the series and curve sets; LoadFeeds without merge clears it whichever set is
        /// being loaded.
        /// </summary>
        private List<FavoriteSymbolGroup> feedGroups = new List<FavoriteSymbolGroup>();
        /// <summary>
        /// Series and curve favourites; every method here reads and writes only the FAVORITE_FEEDS
        /// key of each dictionary.
        /// </summary>
        private FavoriteFeedDataObj feeds = new FavoriteFeedDataObj("9.5.3", new Dictionary<string, List<Feed>>());
        private FavoriteFeedDataObj curveFeeds = new FavoriteFeedDataObj("9.5.3", new Dictionary<string, List<Feed>>());

        /// <summary>
        /// Created during static initialization, so the constructor's LoadFeeds, and the virtual
        /// GetPath it calls, run the first time the class is touched.
        /// </summary>
        private static FavoriteFeedData _instance = new FavoriteFeedData();
        protected FavoriteFeedData()
        {
            LoadFeeds();
        }
        public static FavoriteFeedData GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// Without merge, the chosen set of favourites and the groups are replaced;
        /// with merge, entries from the file whose names are already present are skipped. Either
        /// way everything read lands under the one FAVORITE_FEEDS key of the chosen set.
        /// </summary>
        public void LoadFeeds(bool merge=false, bool isSeriesFeed = true) {
            // f and r stay null when the file is absent, so the merge below is skipped and at most
            // the default group is added.
            FavoriteFeedDataObj f = null;
            List<FavoriteSymbolGroup> r = null;
            try
            {
                string path = GetPath();
                if (File.Exists(path)){
                    string[] strs = ReadFileStreamUtil.getJsonsFromFile(path);
                    // Returning here also skips the default-group step at the end, leaving
                    // feedGroups as it was.
                    if (strs.Length < 2)
                    {
                        return;
                    }
                    f = JsonConvert.DeserializeObject<FavoriteFeedDataObj>(strs[0]);
                    // An empty version means the first text holds a bare dictionary rather than
                    // this object, so it is parsed again as a dictionary and given version 9.5.3.
                    if (StringUtil.IsNullorEmpty(f.version ))
                    {
                        Dictionary<string, List<Feed>> list = JsonConvert.DeserializeObject<Dictionary<string, List<Feed>>>(strs[0]);
                        f.version = "9.5.3";
                        f.feeds = list;
                    }
                    r = JsonConvert.DeserializeObject<List<FavoriteSymbolGroup>>(strs[1]);
                }
                Helper.LogDebug("LoadFeeds successfully.");
            }
            catch (Exception e)
            {
                // Read and parse errors are only logged; nothing thrown in the try block leaves
                // this method.
                Helper.LogError(String.Format("LoadFeeds failed: {0}", e.Message));
            }

            if (f != null)
            {
                // Without merge, the series set is swapped for a new object while the curve set is
                // emptied in place; either way all groups are dropped.
                if (!merge)
                {
                    if (isSeriesFeed)
                        feeds = new FavoriteFeedDataObj("9.5.3", new Dictionary<string, List<Feed>>());
                    else
                        curveFeeds.feeds.Clear();
                    feedGroups.Clear();
                }
                // Entries under any key end up under FAVORITE_FEEDS, so a file with keys X and Y
                // yields one combined list.
                foreach (KeyValuePair<string, List<Feed>> entry in f.feeds)
                {
                    if (entry.Key != null && entry.Value != null)
                    {
                        // Drops null items and blank names, then Distinct removes repeats using
                        // Feed's Equals and GetHashCode.
                        IEnumerable<Feed> values = entry.Value.Where((Feed item) =>
                        {
                            return item != null && !string.IsNullOrWhiteSpace(item.Name);
                        }).ToList().Distinct();
                        if (isSeriesFeed)
                        {
                            if (feeds.feeds.ContainsKey(FAVORITE_FEEDS))
                            {
                                // The first entry is added as it is. Later entries only add feeds
                                // whose Name is not yet listed: with [A, B] stored and [B, C]
                                // incoming, only C is appended.
                                feeds.feeds[FAVORITE_FEEDS].AddRange(MergeDuplicateFeed(values.ToList(), isSeriesFeed));
                            }
                            else
                            {
                                feeds.feeds.Add(FAVORITE_FEEDS, values.ToList());
                            }
                        }
                        else
                        {
                            if (curveFeeds.feeds.ContainsKey(FAVORITE_FEEDS))
                            {
                                curveFeeds.feeds[FAVORITE_FEEDS].AddRange(MergeDuplicateFeed(values.ToList(), false));
                            }
                            else
                            {
                                curveFeeds.feeds.Add(FAVORITE_FEEDS, values.ToList());
                            }
                        }

                        // Adds groups from the file whose GroupId is not yet present. Running once
                        // per entry adds nothing extra, because repeats are filtered out.
                        feedGroups.AddRange(r.Where(f2 => feedGroups.All(f1 => f1.GroupId != f2.GroupId)));
                    }
                }
            }
            // Ensures the default favourites group exists when nothing was loaded.
            if (feedGroups.Count == 0)
            {
                feedGroups.Add(new FavoriteSymbolGroup(ROOT_GROUP_ID, FAVORITE_FEEDS_GROUP_ID, FAVORITE_FEEDS));
            }
        }

        /// <summary>
        /// This method can be overridden in unit tests to return another path to a test file.
        /// </summary>
        public virtual string GetPath()
        {
            return Path.Combine(BIN_FILE_PATH, FileName);
        }

        public List<Feed> GetFavoriteFeeds(List<Feed> feedList , bool isSeriesFeed = true)
        {
            // Drops favourites spliced in by an earlier call, matched by DataSource ignoring case,
            // so they are not inserted twice.
            feedList.RemoveAll(new Predicate<Feed>(feed => StringUtil.equalsIgnoreCase(feed.DataSource, FAVORITE_FEEDS)));

            // Reloads the chosen set from disk without merge, discarding unsaved in-memory changes
            // to that set and to the groups.
            LoadFeeds(false, isSeriesFeed);
            List<Feed> feedsFavorite = GetAllFavoriteFeed(isSeriesFeed);
            if (feedsFavorite.Count > 0)
            {
                // Favourites go right after the first element. feedList must hold at least one
                // item whenever favourites exist, or InsertRange throws.
                feedList.InsertRange(1, feedsFavorite);
            }
            return feedList;
        }

        // Merge duplication Feed To prevent duplicate Feed
        public List<Feed> MergeDuplicateFeed( List<Feed> temValues , bool isSeriesFeed) {
            List<Feed> allFavors = new List<Feed>();
            if (isSeriesFeed)
            {
                allFavors = feeds.feeds[FAVORITE_FEEDS];
            }
            else {
                allFavors = curveFeeds.feeds[FAVORITE_FEEDS];
            }
            List<Feed> mergedValues = new List<Feed>();
            foreach (var item in temValues)
            {
                if (!allFavors.Select(o => o.Name).ToList().Contains(item.Name))
                {
                    mergedValues.Add(item);
                }
            }
            return mergedValues;

        }


        /// <summary>
        /// Resolved from the Unity container on every access, so GetPath uses whichever environment
        /// service is registered at that moment.
        /// </summary>
        protected static string BIN_FILE_PATH =>
            UnityUtils.UnityContainer.Resolve<IEnvironmentUtils>().GetPathFromEnv();

        /// <summary>
        /// Builds a probe Feed with DataSource FAVORITE_FEEDS and the given name and checks it with
        /// List.Contains, so the answer depends on how Feed defines equality. A missing key leaves
        /// feedValues null and yields false.
        /// </summary>
        public bool ContainsFeed(string feed, bool isSeriesFeed = true)
        {
            if (feed == null || string.IsNullOrWhiteSpace(feed))
            {
                return false;
            }
            Feed fd = new Feed { DataSource = FAVORITE_FEEDS, Name = feed };
            List<Feed> feedValues = new List<Feed>();
            if (isSeriesFeed)
            {
                feeds.feeds.TryGetValue(FAVORITE_FEEDS, out feedValues);
            }
            else {
                curveFeeds.feeds.TryGetValue(FAVORITE_FEEDS, out feedValues);
            }

            if (feedValues != null && feedValues.Contains(fd))
            {
                return true;
            }
            return false;
        }
        public void AddFeed(Feed feed, bool isSeriesFeed = true)
        {
            if (feed == null || string.IsNullOrWhiteSpace(feed.Name))
            {
                return;
            }
            FavoriteSymbolGroup group = new FavoriteSymbolGroup(FAVORITE_FEEDS_GROUP_ID, feed.Name);
            List<Feed> feedValues = new List<Feed>();
            if (isSeriesFeed)
            {
                // With an empty dictionary, feedValues stays the new list created above and is
                // then stored under FAVORITE_FEEDS.
                if (feeds.feeds.Count > 0)
                {
                    feeds.feeds.TryGetValue(FAVORITE_FEEDS, out feedValues);
                }
            }
            else {
                if (curveFeeds.feeds.Count > 0)
                {
                    curveFeeds.feeds.TryGetValue(FAVORITE_FEEDS, out feedValues);
                }
            }

            // Duplicates are judged by Feed equality. Only a newly added feed can add a group, and
            // only if no group with that name exists yet.
            if (!feedValues.Contains(feed))
            {
                feedValues.Add(feed);
                if (isSeriesFeed)
                {
                    feeds.feeds[FAVORITE_FEEDS] = feedValues;
                }
                else {
                    curveFeeds.feeds[FAVORITE_FEEDS] = feedValues;
                }
                if (!feedGroups.Select(g => g.GroupName).Contains(group.GroupName))
                {
                    feedGroups.Add(group);
                }
            }
            SaveFeeds(isSeriesFeed);
        }

        /// <summary>
        /// Returns the stored list itself when it has items, so a caller's changes to it change the
        /// favourites; otherwise returns a fresh empty list.
        /// </summary>
        public List<Feed> GetAllFavoriteFeed(bool isSeriesFeed = true)
        {
            if (isSeriesFeed)
            {
                if (feeds.feeds.ContainsKey(FAVORITE_FEEDS))
                {
                    if (feeds.feeds[FAVORITE_FEEDS].Count > 0)
                        return feeds.feeds[FAVORITE_FEEDS];
                    else
                        return new List<Feed>();
                }
            }
            else {
                if (curveFeeds.feeds.ContainsKey(FAVORITE_FEEDS))
                {
                    if (curveFeeds.feeds[FAVORITE_FEEDS].Count > 0)
                        return curveFeeds.feeds[FAVORITE_FEEDS];
                    else
                        return new List<Feed>();
                }
            }
            
            return new List<Feed>();

        }

        public void DeleteFeed(Feed feed, bool isSeriesFeed = true)
        {
            if (feed == null || string.IsNullOrWhiteSpace(feed.Name))
            {
                return;
            }
            FavoriteSymbolGroup dislikeFeed = new FavoriteSymbolGroup(FAVORITE_FEEDS_GROUP_ID, feed.Name);
            List<Feed> removedFeeds = new List<Feed>();
            if (isSeriesFeed)
            {
                if (feeds.feeds.Count > 0)
                {
                    feeds.feeds.TryGetValue(FAVORITE_FEEDS, out removedFeeds);
                }
            }
            else {
                if (curveFeeds.feeds.Count > 0)
                {
                    curveFeeds.feeds.TryGetValue(FAVORITE_FEEDS, out removedFeeds);
                }
            }

            // List.Remove drops only the first equal feed; the matching group is removed by name,
            // ignoring case.
            if (removedFeeds.Contains(feed))
            {
                removedFeeds.Remove(feed);
                if (isSeriesFeed)
                {
                    feeds.feeds[FAVORITE_FEEDS] = removedFeeds;
                }
                else {
                    curveFeeds.feeds[FAVORITE_FEEDS] = removedFeeds;
                }
                feedGroups.RemoveAll(new Predicate<FavoriteSymbolGroup>(g => StringUtil.equalsIgnoreCase(g.GroupName, dislikeFeed.GroupName)));
            }

            SaveFeeds(isSeriesFeed);

        }

        public string SaveFeeds(bool isSeriesFeed = true)
        {
            try
            {
                string dataStr = "";
                if (isSeriesFeed)
                    dataStr = JsonConvert.SerializeObject(feeds);
                else
                    dataStr = JsonConvert.SerializeObject(curveFeeds);

                string groupStr = JsonConvert.SerializeObject(feedGroups);
                // Joins the favourites text, the connector and the groups text, in the order
                // LoadFeeds reads them back, and encrypts the result as one string.
                byte[] bytes = SecurityUtils.Encrypt(String.Format("{0}{1}{2}", dataStr, AddinConstants.FileConnector, groupStr));
                if (bytes == null)
                {
                    return "";
                }
                string path = GetPath();
                // FileMode.Create truncates any existing file, so whichever set was stored there
                // before is replaced.
                using (FileStream fs = new FileStream(path, FileMode.Create))
                {
                    fs.Write(bytes, 0, bytes.Length);
                }
                Helper.LogDebug(String.Format("SaveFeeds successfully."));
                // Returns the path on success. An empty string means encryption returned null or
                // an exception was caught.
                return path;
            }
            catch (Exception e)
            {
                Helper.LogError(String.Format("SaveFeeds failed: {0}", e.Message));
                Helper.LogError(e);
            }

            return "";
        }

        /// <summary>
        /// Keeps groups whose ParentId is FAVORITE_FEEDS_GROUP_ID or ROOT_GROUP_ID, in stored
        /// order. With includeTopGroup false, a group whose GroupId is ROOT_GROUP_ID is skipped
        /// first.
        /// </summary>
        public List<FavoriteSymbolGroup> GetAllFeedGroups(bool includeTopGroup = true)
        {
            List<FavoriteSymbolGroup> groups = new List<FavoriteSymbolGroup>();
            foreach (FavoriteSymbolGroup group in feedGroups)
            {
                if (!includeTopGroup)
                {
                    if (group.GroupId == ROOT_GROUP_ID)
                    {
                        continue;
                    }
                }

                if (group.ParentId == FAVORITE_FEEDS_GROUP_ID || group.ParentId == ROOT_GROUP_ID)
                {
                    groups.Add(group);
                }
            }

            return groups;
        }


    }
}
