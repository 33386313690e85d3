/*
 * Deletes one named data profile on the server with the user's credentials, then brings local
 * state in line with it. Query sends an HTTP DELETE for the escaped profile name and drops the
 * cached profile list and that profile's cached details. Only after the request succeeds does it
 * remove the name from the ProfileOwnerGroup and ProfileData singletons. UpdateResults then asks
 * the supplied profile tree view model to reload its groups and clears its loading flag.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using Newtonsoft.Json;
using MIMICShared;
using DevExpress.Mvvm;
using TORNERO.MarketPlace;
using SelraVik.ViewModels;
using SelraVik.Utils;
using EvdaNex.RTD;

namespace SelraVik.Class
{
    public class DataProfileDelete : QueryBase
    {
        private readonly ViewModelBase vm;
        private readonly string Email = "";
        private readonly string Password = "";
        private readonly string profileName = "";

        private DataProfileDelete() { }

        public DataProfileDelete(string email, string password, string profileName, ViewModelBase vm)
        {
            this.vm = vm;
            this.profileName = profileName;
            this.Email = email;
            this.Password = password;
        }

        protected override void Query()
        {
            if (vm == null || string.IsNullOrWhiteSpace(profileName)) return;
            try
            {
                SecurityRequest securityRequest = new SecurityRequest(Email, Password);
                // EscapeDataString keeps a name with spaces or slashes as a single path segment,
                // so "My Profile" is sent as My%20Profile.
                String resultsUrl = RTDHelper.URL_BASE + "addin/data-profiles/" + Uri.EscapeDataString(profileName);
                var requestMethod = "DELETE";
                securityRequest.GetData(resultsUrl, string.Empty, requestMethod);

                MemoryCacheHelper.RemoveProfileListFromCache(); //update the profile list number by removing the profile list from the memory cache,
                //so it can be read again in the next request
                MemoryCacheHelper.RemoveProfileDetailsFromCache(profileName, Email); //to update the symbols
            }
            catch (Exception ex)
            {
                Helper.LogError("Failed to delete the profile by request."+ex.Message);
                System.Windows.Forms.MessageBox.Show(String.Format("Failed to delete the profile with the profile name {0}. Please try again later.", profileName));
                return;
            }

            // Reached only when the DELETE and the cache removals did not throw; a failure returns
            // above and leaves both local maps untouched. ProfileOwnerGroup lowercases the owner
            // before lookup, while ProfileData only trims it, so the second removal matches only
            // when Email has the same case as the stored owner.
            ProfileOwnerGroup.GetInstance().DeleteOwnerGroup(profileName, Email);
            ProfileData.GetInstance().DeleteProfile(profileName, Email);
        }

        protected override void UpdateResults()
        {
            if (vm == null) return;
            try
            {
                // Only the two profile tree view model types are handled; any other ViewModelBase
                // passes through with nothing reloaded and no flag reset.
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
                Helper.LogError("Failed to Update the profile list after deleting.");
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
