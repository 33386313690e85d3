/*
 * Downloads the details of one data profile, found by profile name and owner, turns the JSON into
 * a Profile, and hands it to the view model that asked for it. Query looks in the in-memory
 * profile cache first and calls the add-in data-profiles endpoint only on a miss. Either way the
 * text is normalized by BypassAPIError before it is deserialized. UpdateResults reads the profile
 * field that Query set, so Query must run first, and it clears the view model's loading flag
 * however it ends. GetProfileAPI builds a formula run URL from the loaded profile.
 */
using DevExpress.Mvvm;
using TORNERO.MarketPlace;
using MIMICShared;
using SelraVik.Utils;
using SelraVik.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Web;

namespace SelraVik.Class
{
    public class DataProfileDetailDownloader : QueryBase
    {
        #region Privates
        /// <summary>
        /// UpdateResults handles only two view model types; any other type gets neither the profile
        /// nor a reset of its loading flag.
        /// </summary>
        private readonly ViewModelBase vm;
        /// <summary>
        /// Set only by Query and stays null when the download or deserialization fails;
        /// UpdateResults and GetProfileAPI both read it.
        /// </summary>
        private Profile profile;

        private readonly string Email = "";
        private readonly string Password = "";

        private readonly string profileName = "";
        private readonly string profileOwner = "";

        #endregion

        #region Constructor

        private DataProfileDetailDownloader() { }

        public DataProfileDetailDownloader(string Email, string Password, string profileName, string profileOwner, DevExpress.Mvvm.ViewModelBase vm)
        {
            this.vm = vm;
            this.Email = Email;
            this.Password = Password;
            this.profileName = profileName;
            this.profileOwner = profileOwner;
        }

        #endregion

        #region Overrides

        protected override void Query()
        {
            // Name and owner together key the cache, so a blank value in either leaves profile
            // null and nothing is fetched or cached.
            if (string.IsNullOrWhiteSpace(profileName) || string.IsNullOrWhiteSpace(profileOwner))
            {
                return;
            }

            string curUrl = "";
            try
            {
                var resText = MIMICShared.MemoryCacheHelper.LoadProfileDetailsFromCache(profileName, profileOwner);
                // True only when the text came from the server, so text read from the cache is
                // never written back to it.
                bool needSave = false;
                if (string.IsNullOrWhiteSpace(resText))
                {
                    var mpsr = new TORNERO.MarketPlace.SecurityRequest(Email, Password);
                    // EscapeDataString encodes the name as a single path segment, so spaces or
                    // slashes in a profile name do not split the URL path.
                    curUrl = EvdaNex.RTD.RTDHelper.URL_BASE + "addin/data-profiles/" + Uri.EscapeDataString(profileName);
                    resText = mpsr.GetData(curUrl, string.Empty, "GET");
                    needSave = true;
                }

                // The raw response is kept for caching, so a later cache hit goes through
                // BypassAPIError again and yields the same cleaned text.
                var orgResText = resText;
                resText = BypassAPIError(resText);

                profile = JsonConvert.DeserializeObject<Profile>(resText);
                // DeserializeObject returns null for an empty body or a JSON null, which skips the
                // parameter fix-up.
                if (profile != null)
                {
                    profile.ReplaceWithCorrectParameters();
                }
                // The cache write comes after deserialization, so a response that throws while
                // parsing is never cached and the next call downloads it again.
                if (needSave)
                {
                    MIMICShared.MemoryCacheHelper.SaveProfileDetailsToCache(profileName, profileOwner, orgResText);
                }
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
                Helper.LogError("Failed to download the profile details with the profile name. url=" + curUrl);
            }
        }

        /// <summary>
        /// The steps run in a fixed order: spaces next to colons and braces are removed, doubled
        /// backslashes at object edges are stripped, "params" keys are renamed, and escaped
        /// non-ASCII sequences are decoded. The replacements act on the whole text, string values
        /// included. For example, { "a" : 1 } becomes {"a":1}.
        /// </summary>
        private string BypassAPIError(string response)
        {
            response = RemoveRedundantSpace(response, " :", ":");
            response = RemoveRedundantSpace(response, ": ", ":");

            response = RemoveRedundantSpace(response, " }", "}");
            response = RemoveRedundantSpace(response, "} ", "}");

            response = RemoveRedundantSpace(response, " {", "{");
            response = RemoveRedundantSpace(response, "{ ", "{");

            // Runs after the braces are tightened, so {"\\" at the start of an object becomes {"
            // and \\""} at its end becomes "}.
            response = response.Replace("{\"\\\\\"", "{\"");
            response = response.Replace("\\\\\"\"}", "\"}");
            // Every object key named params is renamed, at any depth.
            response = response.Replace("\"params\":{", "\"additionalparamplaceholder\":{");

            response = Utilities.StringUtil.DecodeEncodedNonAsciiCharactersWithExtraEscape(response);
            response = Utilities.StringUtil.DecodeEncodedNonAsciiCharacters(response);

            return response;
        }

        /// <summary>
        /// Replace is repeated until no match remains, because one pass can leave a new match. For
        /// example, a colon preceded by three spaces loses one space per pass and needs three
        /// passes to end up as a bare colon.
        /// </summary>
        private string RemoveRedundantSpace(string response, string oldStr, string newStr)
        {
            for (var index = response.IndexOf(oldStr); index != -1; index = response.IndexOf(oldStr))
            {
                response = response.Replace(oldStr, newStr);
            }

            return response;
        }

        protected override void UpdateResults()
        {
            try
            {
                // This early return is inside the try block, so the finally block below still
                // clears the loading flag.
                if (vm == null || string.IsNullOrWhiteSpace(profileName) || string.IsNullOrWhiteSpace(profileOwner))
                {
                    return;
                }

                if (vm is ProfileSymbolListControlViewModel)
                {
                    ((ProfileSymbolListControlViewModel)vm).ReloadProfileDetails(profile);
                }
                else if (vm is ProfileRootListControlViewModel)
                {
                    ((ProfileRootListControlViewModel)vm).ReloadProfileDetails(profile);
                }
            }
            catch (Exception e)
            {
                Helper.LogError("Failed to update the profiel details!");
                Helper.LogError(e);
            }
            finally
            {
                // Runs after success, after the early return and after an exception, so the
                // loading indicator is never left on by this method.
                if (vm != null)
                {
                    if (vm is ProfileSymbolListControlViewModel)
                    {
                        ((ProfileSymbolListControlViewModel)vm).IsLoadingProfileDetailData = false;
                    }
                    else if (vm is ProfileRootListControlViewModel)
                    {
                        ((ProfileRootListControlViewModel)vm).IsLoadingProfileDetailData = false;
                    }
                }
            }
        }

        #endregion

        #region Tools
        /// <summary>
        /// Returns "" when no profile was loaded or it has no formula name. Otherwise the formula
        /// name is escaped as one path segment between URL_BASE + "formulas/" and "/run".
        /// </summary>
        public string GetProfileAPI()
        {
            if (profile == null || string.IsNullOrWhiteSpace(profile.formulaName))
            {
                return "";
            }

            return EvdaNex.RTD.RTDHelper.URL_BASE + "formulas/" + Uri.EscapeDataString(profile.formulaName) + "/run";
        }

        #endregion
    }
}
