/*
 * Builds a Profile from either a curve or a time-series model and uploads it as JSON to the
 * data-profiles endpoint, then mirrors the result in local state. A caller first runs one of the
 * PrepareProfileData overloads, which store the profile only when its symbols and its JS formula
 * could both be prepared; without that, Query and UpdateResults do nothing. Query posts a new
 * profile or puts over an existing one, invalidates the cached list and details, and registers the
 * profile in ProfileOwnerGroup and ProfileData. UpdateResults reloads the tree view model and
 * selects the new profile.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.Mvvm;
using Newtonsoft.Json;
using MIMICShared;
using TORNERO.MarketPlace;
using EvdaNex.RTD;
using SelraVik.Utils;
using SelraVik.ViewModels;

namespace SelraVik.Class
{
    public class DataProfileUploader : QueryBase
    {
        /// <summary>
        /// Null until a PrepareProfileData call succeeds; it is the guard for both Query and
        /// UpdateResults.
        /// </summary>
        private Profile profile;
        private readonly ViewModelBase vm;
        /// <summary>
        /// True sends PUT to replace an existing profile; false sends POST to create one.
        /// </summary>
        private readonly bool overwrite;
        private readonly string Email = "";
        private readonly string Password = "";

        private DataProfileUploader() { }

        public DataProfileUploader(string email, string password, string profileName, bool isPublic, 
            DevExpress.Mvvm.ViewModelBase vm, bool overwrite = false)
        {
            this.vm = vm;
            this.overwrite = overwrite;
            this.Email = email;
            this.Password = password;
        }

        public void PrepareProfileData(MpCurve mpCurve, string profileName, bool isPublic)
        {
            if (mpCurve == null || string.IsNullOrWhiteSpace(profileName)) return;

            Profile profile = new Profile(profileName, ProfileType.Curve);
            profile.isPublic = isPublic;
            profile.startDate = StripQuoteMarks(mpCurve.dateOpt.StartDate);
            profile.endDate = StripQuoteMarks(mpCurve.dateOpt.EndDate);
            // Unlike the time-series overload, the owner here comes from the uploader's own email
            // rather than from the model.
            profile.FormatOwnerName(Email);
            profile.PrepareParams(mpCurve.GetKvpList().Trim());

            List<RootPreviewItem> rpiList = mpCurve.result.previewItems.GetAllPreviewItems();
            List<String> symbols = new List<String>();
            List<String> cols = new List<String>();
            List<String> notes = new List<String>();
            List<String> fxLetters = new List<String>();
            bool containsFormulas = mpCurve.result.previewItems.ContainsFormulas();
            foreach (var basketRow in rpiList)
            {
                // Rows flagged as hidden formula-reference columns are skipped, so they add
                // neither headers nor function letters.
                if (basketRow.IsFormulaReferenceHiddenColumn) continue;
                PlotCurve.AddColumnHeader(basketRow, false, containsFormulas, mpCurve.result.containsFormulaReferenceHiddenColumn, 
                    symbols, cols, notes);

                //for percentile
                fxLetters.Add(basketRow.BasketRowFunctionLetter);
            }

            // A false result from either preparation step returns before the assignment below,
            // leaving this.profile as it was, which is null on a fresh uploader.
            bool isSymbolPrepared = profile.PrepareSymbols(symbols, notes, cols, fxLetters);
            if (!isSymbolPrepared) return;

            bool isFormulaPrepared = profile.PrepareJSFormula(mpCurve);
            if (!isFormulaPrepared) return;

            this.profile = profile;
        }

        public void PrepareProfileData(MpTimeSeries mpts, string profileName, bool isPublic)
        {
            if (mpts == null || string.IsNullOrWhiteSpace(profileName)) return;

            Profile profile = new Profile(profileName, ProfileType.TimeSeries);
            profile.isPublic = isPublic;
            profile.startDate = StripQuoteMarks(mpts.StartDate);
            profile.endDate = StripQuoteMarks(mpts.EndDate);
            profile.FormatOwnerName(mpts.Email);
            profile.PrepareParams(mpts.GetKvpList().Trim());

            bool isSymbolPrepared = profile.PrepareSymbols(mpts.SymbolFeeds, mpts.GrossSymbols, 
                mpts.GrossColsMetaCols, mpts.GrossFunctionLetters);
            if (!isSymbolPrepared) return;

            bool isFormulaPrepared = profile.PrepareJSFormula(mpts);
            if (!isFormulaPrepared) return;

            this.profile = profile;
        }

        private string StripQuoteMarks(string date)
        {
            if (string.IsNullOrWhiteSpace(date)) return "";
            date = date.Trim();
            // Quotes are removed only when the trimmed text is longer than three characters and
            // both starts and ends with a quote: "Today" in quotes becomes Today, while "X" in
            // quotes comes back unchanged.
            if (date.StartsWith("\"") && date.EndsWith("\"") && date.Length > 3)
            {
                date = date.Substring(1, date.Length - 2);
            }
            return date;
        }

        protected override void Query()
        {
            if (profile == null || vm == null) return;
            try
            {
                string profileJson = Newtonsoft.Json.JsonConvert.SerializeObject(profile);
                // The additionalparamplaceholder key is renamed to params in the JSON text, so the
                // body carries the parameter map under both params and parameters.
                profileJson = profileJson.Replace("\"additionalparamplaceholder\":", "\"params\":");

                SecurityRequest securityRequest = new SecurityRequest(Email, Password);
                string resultsUrl = RTDHelper.URL_BASE + "addin/data-profiles/";

                string requestName = "POST";
                if (overwrite)
                {
                    requestName = "PUT";
                }

                Helper.LogError(profileJson);

                securityRequest.GetData(resultsUrl, profileJson, "application/json", "application/json", requestName); //json format

                MemoryCacheHelper.RemoveProfileListFromCache(); //update the profile list number by removing the profile list from the memory cache,
                //so it can be read again in the next request
                MemoryCacheHelper.RemoveProfileDetailsFromCache(profile.name, profile.owner); //to update the symbols
            }
            catch (Exception ex)
            {
                // A conflict is recognised only by "409" appearing in the exception message; any
                // other failure gets the generic message. Both paths return before the local maps
                // are touched.
                if (ex.Message.Contains("409")) 
                {
                    System.Windows.Forms.MessageBox.Show(String.Format(
                        "Profile name \"{0}\" already exists. Please change to other name.", profile.name));
                }
                else 
                {
                    System.Windows.Forms.MessageBox.Show(String.Format(
                        "Failed to upload the profile with the profile name {0}. Please try again later.", 
                        profile.name));
                }
                return;
            }

            // Local registration happens only after a successful upload; AddOwnerGroup maps the
            // profile type to its short code and overwrites any entry with the same name.
            ProfileOwnerGroup.GetInstance().AddOwnerGroup(profile);
            ProfileData.GetInstance().AddProfile(profile.owner, profile.name, profile);
        }

        protected override void UpdateResults()
        {
            if (profile == null || vm == null ) return;
            // Only the two profile tree view model types get a reload and a selection; any other
            // view model is ignored.
            if (vm is ProfileTreeListControlViewModel)
            {
                ProfileTreeListControlViewModel profilevm = vm as ProfileTreeListControlViewModel;
                profilevm.ReloadProfileDataGroups(); //get new list from the server and update and refresh the view model
                profilevm.SelectProfileGroup(profile);
            }
            else if (vm is ProfileRootTreeListControlViewModel)
            {
                ProfileRootTreeListControlViewModel profilevm = vm as ProfileRootTreeListControlViewModel;
                profilevm.ReloadProfileDataGroups();
                profilevm.SelectProfileGroup(profile);
            }
        }
    }
}
