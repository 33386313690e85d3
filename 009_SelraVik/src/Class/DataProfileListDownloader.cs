/*
 * Fills the ProfileOwnerGroup singleton with the profiles the current user may see. The JSON list
 * is read from the memory cache or, when the cache holds nothing, fetched from the server with a
 * GET. Each entry is kept if it is public or owned by the given email, compared without case. A
 * server response is cached only after it has been parsed and applied. UpdateResults then reloads
 * the profile tree view model and clears its loading flag.
 */
using System;
using System.Collections.Generic;
using DevExpress.Mvvm;
using Newtonsoft.Json;
using MIMICShared;
using TORNERO.MarketPlace;
using EvdaNex.RTD;
using SelraVik.Utils;
using SelraVik.ViewModels;

namespace SelraVik.Class
{
    public class DataProfileListDownloader : QueryBase
    {
        private readonly ViewModelBase vm;
        private readonly string Email = "";
        private readonly string Password = "";

        private DataProfileListDownloader() { }

        public DataProfileListDownloader(string Email, string Password, ViewModelBase vm)
        {
            this.vm = vm;
            this.Email = Email;
            this.Password = Password;
        }

        protected override void Query()
        {
            // Declared outside the try so the catch can log it; it stays empty when the list came
            // from the cache.
            string resultsUrl = "";
            try
            {
                if (vm == null) return;

                string profileListString = MemoryCacheHelper.LoadProfileListFromCache();

                bool needToSaveListInMemoryCache = false;
                if (string.IsNullOrWhiteSpace(profileListString))
                {
                    SecurityRequest securityRequest = new SecurityRequest(Email, Password);

                    resultsUrl = RTDHelper.URL_BASE + "addin/data-profiles/";
                    profileListString = securityRequest.GetData(resultsUrl, string.Empty, "GET");
                    needToSaveListInMemoryCache = true;
                }

                // Parsing happens before the clear, so malformed JSON throws into the catch and
                // leaves the previous owner groups as they were.
                List<ProfileNameObj> profileNameObjList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ProfileNameObj>>(profileListString);
                ProfileOwnerGroup.GetInstance().ClearOwnerGroup(); //clear the data from the last downloaded data 
                // Example: with Email "User1", a private entry owned by "user1" is kept because
                // the match ignores case, and a private entry owned by "user2" is skipped. A
                // public entry is kept whoever owns it.
                foreach (ProfileNameObj obj in profileNameObjList)
                {
                    if (obj == null) continue;
                    if ( ! obj.isPublic )  //if it's not public, it's only retrieved with the credentials that download it
                        if (!Utilities.StringUtil.equalsIgnoreCase(obj.owner, Email)) continue;

                    string type = obj.type;
                    ProfileOwnerGroup.GetInstance().AddOwnerGroup(obj.owner, obj.name, type);
                }

                // Only fresh server text is saved, and only after a full successful pass, so a
                // response that failed to parse stays out of the cache and the next call asks the
                // server again.
                if (needToSaveListInMemoryCache)
                {
                    MemoryCacheHelper.SaveProfileListToCache(profileListString);
                }
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
                Helper.LogError("Failed to download the profile list. url=" + resultsUrl);
            }
        }

        protected override void UpdateResults()
        {
            if (vm == null) return;
            try
            {
                if (vm is ProfileTreeListControlViewModel)
                {
                    (vm as ProfileTreeListControlViewModel).ReloadProfileDataGroups();
                }
                else if (vm is ProfileRootTreeListControlViewModel)
                {
                    (vm as ProfileRootTreeListControlViewModel).ReloadProfileDataGroups();
                }
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
                Helper.LogError("Failed to Update the profile list.");
            }
            finally
            {
                //IsLoadingProfileListData 是解决当读取列表data时，TreeListControl上面不能点击guid的问题
                if (vm is ProfileTreeListControlViewModel)
                {
                    (vm as ProfileTreeListControlViewModel).IsLoadingProfileListData = false;
                }
                else if (vm is ProfileRootTreeListControlViewModel)
                {
                    (vm as ProfileRootTreeListControlViewModel).IsLoadingProfileListData = false;
                }
            }
        }
    }
}
