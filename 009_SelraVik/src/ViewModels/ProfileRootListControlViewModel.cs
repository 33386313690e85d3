/*
 * Loads one data profile's symbol rows into a bindable list and later turns them into basket rows
 * on the parent curve view model. ReloadSymbols checks the parent's credentials and the profile
 * name and owner, sets the loading flag, and queues a detail downloader on the shared query queue
 * with this view model as its target. ReloadProfileDetails turns a downloaded profile into start
 * and end date strings, a comma-joined parameter string and one display row per symbol.
 * ApplyProfileData reads those same properties back to set the curve's date range and basket, and
 * its usage post relies on the name stored by the last accepted ReloadSymbols call.
 */
using DevExpress.Mvvm;
using MIMICShared;
using SelraVik.Class;
using SelraVik.Models;
using SelraVik.Services;
using SelraVik.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Utilities;

namespace SelraVik.ViewModels
{
    /// <summary>
    /// Holds the profile detail state shown next to the profile tree; dates, parameters, loading
    /// flag and selection live on Model, while the symbol rows live in this class's own collection.
    /// </summary>
    public class ProfileRootListControlViewModel : ViewModelBase
    {
        public MarketplaceCurveViewModel ParentViewModel { get; set; }
        public ProfileSymbolListControlModel Model { get; set; }

        #region Construction
        public ProfileRootListControlViewModel(MarketplaceCurveViewModel parentVM)
        {
            ParentViewModel = parentVM;
            Model = new ProfileSymbolListControlModel();
        }
        #endregion

        #region Profile operation: query
        /// <summary>
        /// Trimmed name from the last accepted ReloadSymbols call. The method parameter of the same
        /// name hides it, hence the explicit this. It starts empty, so ApplyProfileData before any
        /// load posts only the constant usage prefix.
        /// </summary>
        private string profileName = "";
        public void ReloadSymbols(string profileName, string profileOwner)
        {
            // Without both stored credentials no request is queued and the selection change is
            // silently ignored.
            if (string.IsNullOrWhiteSpace(ParentViewModel.Model.Email) || string.IsNullOrWhiteSpace(ParentViewModel.Model.Password))
            {
                return;
            }

            //Ignore the root element
            if (string.IsNullOrWhiteSpace(profileName) || StringUtil.equalsIgnoreCase(profileName, ProfileNameDisplay.ROOT_GROUP_ID)
                || string.IsNullOrWhiteSpace(profileOwner) || StringUtil.equalsIgnoreCase(profileOwner, ProfileNameDisplay.ROOT_GROUP_ID))
            {
                // Blank names and the root group id, compared ignoring case, stop here before any
                // state changes, so the previous profile's rows remain shown.
                return;
            }

            // Only the name is kept in the field; the trimmed owner is used just for this request.
            this.profileName = profileName.Trim();
            profileOwner = profileOwner.Trim();

            // Raised before queuing so the view shows loading at once; this method never clears
            // it.
            IsLoadingProfileDetailData = true;
            DataProfileDetailDownloader dataProfileDetailDownloader = new DataProfileDetailDownloader(ParentViewModel.Model.Email, ParentViewModel.Model.Password, this.profileName, profileOwner, this);
            // The downloader gets this view model, so the queued work can call back into it.
            QueryQueue.getInstance().AddSearch(QueryQueue.MP_CURVE_DATA_PROFILE_DETAIL_DOWNLOAD, dataProfileDetailDownloader);
        }

        public string StartDate
        {
            get { return Model.StartDate; }
            set
            {
                Model.StartDate = value;
                RaisePropertyChanged("StartDate");
            }
        }
        public string EndDate
        {
            get { return Model.EndDate; }
            set
            {
                Model.EndDate = value;
                RaisePropertyChanged("EndDate");
            }
        }
        public string AdditionalParameters
        {
            get { return Model.AdditionalParameters; }
            set
            {
                Model.AdditionalParameters = value;
                RaisePropertyChanged("AdditionalParameters");
            }
        }
        /// <summary>
        /// The equality check avoids raising a change notification when the flag is set to the
        /// value it already has.
        /// </summary>
        public bool IsLoadingProfileDetailData
        {
            get { return Model.IsLoadingProfileDetailData; }
            set
            {
                if (Model.IsLoadingProfileDetailData == value) return;
                Model.IsLoadingProfileDetailData = value;
                RaisePropertyChanged("IsLoadingProfileDetailData");
            }
        }

        /// <summary>
        /// The setter swaps the whole collection and notifies, but ClearProfileSymbolList and
        /// AddToProfileSymbolList only mutate the current instance, so bindings keep the same
        /// object.
        /// </summary>
        private ObservableCollection<ProfileSymbolDisplay> _profileSymbolList = new ObservableCollection<ProfileSymbolDisplay>();
        public ObservableCollection<ProfileSymbolDisplay> ProfileSymbolList
        {
            get { return _profileSymbolList; }
            set
            {
                _profileSymbolList = value;
                RaisePropertyChanged("ProfileSymbolList");
            }
        }
        public ProfileSymbolDisplay ProfileSymbolSelected
        {
            get { return Model.ProfileSymbolSelected; }
            set
            {
                if (Model.ProfileSymbolSelected == value) return;
                Model.ProfileSymbolSelected = value;
                RaisePropertyChanged("ProfileSymbolSelected");
            }
        }

        /// <summary>
        /// An empty or missing symbol list clears the rows but leaves StartDate, EndDate and
        /// AdditionalParameters from the previous profile. Otherwise the dates and parameters are
        /// set first, then the columns are normalised and the rows rebuilt.
        /// </summary>
        public void ReloadProfileDetails(Profile profile)
        {
            if (profile == null || profile.symbols == null || profile.symbols.Count <= 0)
            {
                ClearProfileSymbolList();
                return;
            }

            GetStartEndDates(profile);
            GetAdditionalParameters(profile.additionalparamplaceholder);
            // The tuple carries three parallel lists of equal length plus one flag for formulas or
            // added Fx prefixes.
            Tuple<List<string>, List<string>, List<string>, bool> fssc_containsFormulas = RecoverHiddenColumns(profile.symbols);
            List<string> grossFeeds = fssc_containsFormulas.Item1;
            List<string> grossSymbols = fssc_containsFormulas.Item2;
            List<string> grossCols = fssc_containsFormulas.Item3;
            bool containsFormulas = fssc_containsFormulas.Item4;
            AddToProfileSymbolList(grossFeeds, grossSymbols, grossCols, containsFormulas);
        }

        /// <summary>
        /// Builds parallel feed, symbol, column and Fx-letter lists and skips rows whose feed,
        /// symbol and column are all blank, even if they have an Fx letter. A null entry ends the
        /// scan and returns what was gathered so far with the flag false, skipping the formula
        /// check and column rewriting. Otherwise it checks for formulas, prefixes columns with
        /// their Fx letter, then lets ExcelServiceCurve.RecoverHiddenColumns rewrite all three
        /// arrays by reference.
        /// </summary>
        private static Tuple<List<string>, List<string>, List<string>, bool> RecoverHiddenColumns(List<ProfileSymbol> symbols)
        {
            List<string> tempFeeds = new List<string>();
            List<string> tempSymbols = new List<string>();
            List<string> tempColumns = new List<string>();
            List<string> tempFxLetters = new List<string>();
            foreach (ProfileSymbol profileSymbol in symbols)
            {
                if (profileSymbol == null)
                {
                    return Tuple.Create(tempFeeds, tempSymbols, tempColumns, false);
                }
                string feed = profileSymbol.FeedName;
                string symbol = profileSymbol.SymbolName;
                string column = profileSymbol.ColumnName;
                string fxLetter = profileSymbol.FxRowName;
                if (string.IsNullOrWhiteSpace(feed) && string.IsNullOrWhiteSpace(symbol) && string.IsNullOrWhiteSpace(column))
                {
                    continue;
                }
                tempFeeds.Add(feed);
                tempSymbols.Add(symbol);
                tempColumns.Add(column);
                tempFxLetters.Add(fxLetter);
            }
            string[] grossColsArray = tempColumns.ToArray();
            string[] grossFeedsArray = tempFeeds.ToArray();
            string[] grossSymbolsArray = tempSymbols.ToArray();
            bool containsFormulas = ExcelDataServiceCurve.CheckIfContaisFormulas(grossFeedsArray, grossSymbolsArray, grossColsArray);
            // Runs before the hidden-column recovery and edits grossColsArray in place, so the
            // recovery sees the prefixed column strings.
            bool containsSpecialChars = AppendFxIfNeeded(grossColsArray, tempFxLetters, containsFormulas);
            ExcelServiceCurve.RecoverHiddenColumns(ref grossFeedsArray, ref grossSymbolsArray, ref grossColsArray, containsFormulas);
            // The flag is true when formulas were found or at least one column was given an Fx
            // prefix; later parsing in AddToProfileSymbolList depends on it.
            return Tuple.Create(grossFeedsArray.ToList(), grossSymbolsArray.ToList(), grossColsArray.ToList(), containsFormulas || containsSpecialChars);
        }

        /// <summary>
        /// Rewrites each column in place as letter|column when its row has a non-blank Fx letter.
        /// It leaves the column alone when it already starts with that letter followed by | or =,
        /// ignoring case. Example: column Close with letter B becomes B|Close, while b=Close with
        /// letter B is left as it is. Processing stops at the shorter of the two lists. Returns
        /// true if any column was rewritten.
        /// </summary>
        private static bool AppendFxIfNeeded(string[] grossColsArray, List<string> grossFuctionLetters, bool containsFormulas)
        {
            //For now(and not until we have a way to save the Fx data along with the profile), just detect and support back to the old behaviour
            bool containsSpecialChars = false;
            if (grossColsArray == null || grossFuctionLetters == null)
            {
                return containsSpecialChars;
            }
            for (int i = 0; i < grossColsArray.Length; i++)
            {
                string column = grossColsArray[i];
                // The letters list may be shorter than the columns, so the loop ends where the
                // letters end.
                if (grossFuctionLetters.Count <= i)
                {
                    break;
                }
                string fxLetter = grossFuctionLetters[i];
                if (string.IsNullOrWhiteSpace(column) || string.IsNullOrWhiteSpace(fxLetter))
                {
                    continue;
                }
                //If the set value looks like it has a prefix that is not the Fx row letter however, don't augment it, or we'll break a special request
                column = column.Trim();
                fxLetter = fxLetter.Trim();
                string colUPPER = column.ToUpper();
                string fxLetterUPPER = fxLetter.ToUpper();
                if (colUPPER.StartsWith(fxLetterUPPER + "|") || colUPPER.StartsWith(fxLetterUPPER+"="))
                {
                    //Don't fudge it, just continue
                    continue;
                }
                // The stored value uses the trimmed column and letter in their original case, not
                // the upper-case copies used for the test.
                grossColsArray[i] = fxLetter + "|" + column;
                containsSpecialChars = true;
            }
            return containsSpecialChars;
        }

        private void ClearProfileSymbolList()
        {
            ProfileSymbolList.Clear();
        }

        /// <summary>
        /// Always clears the list first, so null, unequal-length or empty inputs leave it empty. A
        /// blank column anywhere also empties it, including rows already added, so the list is
        /// filled either completely or not at all.
        /// </summary>
        private void AddToProfileSymbolList(List<string> grossFeeds, List<string> grossSymbols, List<string> grossCols, bool containsFormulas)
        {
            ClearProfileSymbolList();

            if (grossCols == null || grossSymbols == null || grossFeeds == null)
            {
                return;
            }

            if (grossCols.Count != grossSymbols.Count || grossCols.Count != grossFeeds.Count)
            {
                return;
            }

            if (grossCols.Count == 0)
            {
                return;
            }

            int idx = 0;
            foreach (string grossCol in grossCols)
            {
                if (string.IsNullOrWhiteSpace(grossCol))
                {
                    ProfileSymbolList.Clear();
                    return;
                }
                string feed = grossFeeds[idx];
                string symbol = grossSymbols[idx];
                bool isHead = false;
                // A row with a column but no feed or symbol counts as a header row. The column
                // test is always true here because blank columns returned above.
                if (string.IsNullOrWhiteSpace(feed) && string.IsNullOrWhiteSpace(symbol) && !string.IsNullOrWhiteSpace(grossCol))
                {
                    isHead = true;
                }

                bool isHidden = false;
                // The (Hidden) marker is matched as a case-sensitive substring;
                // ApplyProfileToBasket turns such rows into invisible formula references.
                if (!string.IsNullOrWhiteSpace(grossCol) && grossCol.Contains("(Hidden)"))
                {
                    isHidden = true;
                }

                // Both parsers read the same column string, using the formula flag. One gives the
                // function letter and field name, the other gives the time-average unit, currency
                // and unit.
                FeedFields grossFeedFields = ExcelDataService.GetFeedFieldsFromString(grossCol, containsFormulas);
                Tuple<TimeAverageUnit, string, string> conversionalPara = ExcelDataServiceBase.GetConversinalParasFromString(grossCol, containsFormulas);
                TimeAverageUnit timeAverageUnit = conversionalPara.Item1;
                string currency = conversionalPara.Item2;
                string unit = conversionalPara.Item3;
                string colName = grossFeedFields.fieldName;

                ProfileSymbolDisplay profileSymbolDisplay = new ProfileSymbolDisplay(grossFeedFields.FunctionLetter, feed, symbol, colName, timeAverageUnit, currency, unit, isHead, isHidden);
                ProfileSymbolList.Add(profileSymbolDisplay);
                // idx keeps each column aligned with its feed and symbol at the same position.
                idx++;
            }
        }

        /// <summary>
        /// Joins entries as key or key=value separated by commas in dictionary order. For example,
        /// a=1 and b with an empty value give a=1,b. A null dictionary yields an empty string.
        /// </summary>
        private void GetAdditionalParameters(Dictionary<string, string> parameters)
        {
            if (parameters == null)
            {
                parameters = new Dictionary<string, string>();
            }

            AdditionalParameters = string.Join(",", parameters.Select(x => string.IsNullOrWhiteSpace(x.Value) ? x.Key : (x.Key + "=" + x.Value)).ToArray());
        }

        /// <summary>
        /// Dates are kept as raw strings; they are only parsed in ApplyProfileToBasketSetting.
        /// </summary>
        private void GetStartEndDates(Profile profile)
        {
            StartDate = profile.startDate;
            EndDate = profile.endDate;
        }

        /// <summary>
        /// Curve settings are applied before the basket rows, and the usage post comes last. Any
        /// exception is logged and swallowed, so a failure while building the basket also skips the
        /// usage post.
        /// </summary>
        public void ApplyProfileData()
        {
            try
            {
                ApplyProfileToBasketSetting(ParentViewModel._mpCurve, StartDate, EndDate, AdditionalParameters);
                ApplyProfileToBasket();

                //Post usage: CU - Open MP Profile
                UsageTrackingUtils.PostMPHistoryAndFavoriteUsage(AddinConstants.MORNMPPROFILEDATAOPEN + profileName.Trim().ToLower(), ParentViewModel.Model.Email, ParentViewModel.Model.Password);
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
                Helper.LogError("Failed to open profile data!");
            }
        }

        /// <summary>
        /// Parses the parameter string into the curve before setting dates. A From value that is
        /// not a date falls back to today plus timeFrame days, which is -7 by default.
        /// </summary>
        private static void ApplyProfileToBasketSetting(MpCurve mpCurve, string fromDate, string toDate, string additionalParameters)
        {
            ExcelServiceCurve.ParseKvpCurve(mpCurve, additionalParameters);
            DateTime fromDateValue;
            int timeFrame = -7;
            if (StringUtil.IsNotNullOrEmpty(fromDate) && fromDate.ToUpper().StartsWith("LAST-"))
            {
                // Substring(4) keeps the hyphen: LAST-30 gives -30, so From becomes 30 days before
                // today. If the rest does not parse, TryParse sets timeFrame to 0 and From becomes
                // today.
                int.TryParse(fromDate.Substring(4), out timeFrame);
            }
            mpCurve.dateOpt.FromDateTime = DateTime.TryParse(fromDate, out fromDateValue) ? fromDateValue : DateTime.Today.AddDays(timeFrame);
            DateTime toDateValue;
            // A missing or unparsable To date defaults to today.
            mpCurve.dateOpt.ToDateTime = DateTime.TryParse(toDate, out toDateValue) ? toDateValue : DateTime.Today;
        }

        /// <summary>
        /// Builds one RootPreviewItem per non-null row, carrying the parent's credentials, the
        /// row's function letter, currency and unit. Hidden rows are marked as invisible formula
        /// references.
        /// </summary>
        private void ApplyProfileToBasket()
        {
            string email = ParentViewModel.Model.Email;
            string password = ParentViewModel.Model.Password;
            List<RootPreviewItem> rpis = new List<RootPreviewItem>();
            foreach (ProfileSymbolDisplay symbolDisplay in ProfileSymbolList)
            {
                if (symbolDisplay != null)
                {
                    RootPreviewItem rpi = new RootPreviewItem(symbolDisplay.SymbolName, "", symbolDisplay.FeedName, symbolDisplay.ColumnName, email, password);
                    //Do any special things with the row first, so the rewrite knows what to do below, and where to look for a value that needs writing etc
                    rpi.BasketRowFunctionLetter = symbolDisplay.FxRowName;
                    //Set the Convert column values
                    rpi.PreCurrencyText = symbolDisplay.Currency;
                    rpi.PreUnitText = symbolDisplay.Unit;
                    if (symbolDisplay.IsHidden)
                    {
                        rpi.BasketRowIsFormulaReference = true;
                        rpi.BasketRowIsFormulaReferenceVisible = false;
                    }
                    rpis.Add(rpi);
                }
            }
            // ExcelServiceCurve shapes the items into basket control rows, and the parent is then
            // reloaded with a List copy of the result.
            IList<RootPreviewItem> rpiList = ExcelServiceCurve.BuildBasketControlRows(rpis);
            ParentViewModel.ReloadBasketRows(rpiList.ToList());
        }
        #endregion
    }
}
