/*
 * Loads the contract roots and their descriptions for one feed and gives them, sorted by root, to
 * the curve view model. Credentials come from the caller's model at construction, and Query skips
 * everything when either is empty. The web request runs only when MemoryCacheHelper holds nothing
 * for the feed, under a static lock, and UpdateResults reads the list back from that cache rather
 * than from a field, so it shows whatever is stored for the feed.
 */
using Newtonsoft.Json.Linq;
using SelraVik.ViewModels;
using SelraVik.Utils;
using TORNERO.MarketPlace;
using System;
using System.Collections.Generic;
using MIMICShared;
using Newtonsoft.Json;
using SelraVik.Models;

namespace SelraVik.Services
{
    public class QueryContractRoot : QueryBase
    {
        private MarketplaceCurveViewModel caller;
        static object lockObj = new object();

        private string Email = "";
        private string Password = "";

        private QueryContractRoot() : base()
        {
        }

        private string Feed { get; set; }

        public QueryContractRoot(string feed, MarketplaceCurveViewModel caller)
            : base()
        {
            this.Feed = feed;
            this.caller = caller;
            // caller is dereferenced here, so a null caller or model throws in the constructor.
            this.Email = caller.Model.Email;
            this.Password = caller.Model.Password;
        }

        private void GetFeedRoots4Contracts(string feedName, string email, string password)
        {
            if (string.IsNullOrEmpty(feedName))
            {
                return;
            }

            lock (lockObj)
            {
                try
                {
                    if (MemoryCacheHelper.GetRootDataCache(feedName) == null)
                    {
                        string url = LDSConstants.URL + feedName + "/contractroots?includeDesc=true";
                        SecurityRequest webDataRequest = new SecurityRequest(email, password);
                        JObject JResult = JObject.Parse(webDataRequest.GetData(url, string.Empty, "GET"));
                        JArray JRootDesc;
                        // rootDesc may arrive as a single object or as an array; a single one is
                        // wrapped so the loop below handles both.
                        var rootDescToken = JResult["rootDesc"]; 
                        if (rootDescToken is JArray)
                        {
                            JRootDesc = (JArray)JResult["rootDesc"];
                        }
                        else
                        {
                            JRootDesc = new JArray(rootDescToken);
                        }
                        
                        Dictionary<string, string> rootDataCache = new Dictionary<string, string>();
                        if (JRootDesc != null)
                        {
                            foreach (var rootItem in JRootDesc)
                            {
                                try
                                {
                                    string root = (string)rootItem["root"];
                                    string desc = (string)rootItem["rootDescription"];
                                    // A repeated root keeps the last description read.
                                    rootDataCache[root] = desc;
                                }
                                catch (Exception)
                                {
                                    // The first item that cannot be read ends the loop; roots read
                                    // before it are kept and still saved.
                                    break;
                                }
                            }
                        }

                        // Saved under the Feed property; Query passes that same value as feedName,
                        // so the lookup above and the one in GetSearchResultSymbols use the same
                        // key.
                        MemoryCacheHelper.SaveRootDataCache(rootDataCache, Feed);
                    }
                    return;
                }
                catch (Exception e)
                {
                    // When the request or parse fails, nothing is saved for the feed on this path
                    // and the error is only logged.
                    Helper.LogError(e);
                }
            }
        }

        protected override void Query()
        {
            if (String.IsNullOrEmpty(Email) || String.IsNullOrEmpty(Password))
            {
                return;
            }

            GetFeedRoots4Contracts(Feed, Email, Password);
        }

        protected override void UpdateResults()
        {
            caller.SetRootResults(this.GetSearchResultSymbols());
        }

        private List<RootObj> GetSearchResultSymbols()
        {
            List<RootObj> rootList = new List<RootObj>();
            Dictionary<string, string> roots = (Dictionary<string, string>)MemoryCacheHelper.GetRootDataCache(Feed);

            if (roots != null)
            {
                foreach (string root in roots.Keys)
                {
                    RootObj rootObj = new RootObj(Feed, root, roots[root]);
                    rootList.Add(rootObj);
                }
            }
            // Sorted by root with string.CompareTo, e.g. CL, BRN, NG give BRN, CL, NG; an empty
            // cache gives an empty list.
            rootList.Sort((x, y) => x.Root.CompareTo(y.Root));
            return rootList;
        }
    }
}
