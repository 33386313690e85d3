/*
 * Loads the symbol lines of a selected saved profile and turns them into basket rows for the
 * parent time-series screen. ReloadSymbols queues a background download using the parent's
 * credentials. ReloadProfileDetails rebuilds the dates, the parameter string and the symbol-line
 * list from a profile it is given. ApplyProfileData pushes those dates and parameters into the
 * parent's time series, rebuilds the parent's basket from ProfileSymbolList, and posts usage
 * history. profileName is set only in ReloadSymbols, so ApplyProfileData builds its usage key from
 * the last requested profile.
 */
using MIMICShared;
using SelraVik.Class;
using SelraVik.Models;
using SelraVik.Services;
using SelraVik.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace SelraVik.ViewModels;

public class ProfileSymbolListControlViewModel : DevExpress.Mvvm.ViewModelBase
{
    /// <summary>
    /// Holds the trimmed name of the last profile requested; it stays empty until ReloadSymbols
    /// passes its checks.
    /// </summary>
    private string profileName = "";

    public MarketplaceTimeSeriesViewModel ParentViewModel { get; set; }

    public ProfileSymbolListControlModel Model { get; set; }

    private ObservableCollection<ProfileSymbolDisplay> _profileSymbolList = new ObservableCollection<ProfileSymbolDisplay>();

    public ProfileSymbolListControlViewModel(MarketplaceTimeSeriesViewModel parentVM)
    {
        ParentViewModel = parentVM;
        Model = new ProfileSymbolListControlModel();
    }

    public void ReloadSymbols(String profileName, String profileOwner)
    {

        // Nothing is queued without both the parent's email and password, or when the name or the
        // owner is blank or equals ProfileNameDisplay.ROOT_GROUP_ID, ignoring case. Otherwise the
        // loading flag is raised, and this method does not clear it.
        if (string.IsNullOrWhiteSpace(ParentViewModel.Model.Email)
            || string.IsNullOrWhiteSpace(ParentViewModel.Model.Password))
            return;

        // not the empty line
        if (string.IsNullOrWhiteSpace(profileName) || Utilities.StringUtil.equalsIgnoreCase(profileName, ProfileNameDisplay.ROOT_GROUP_ID)
            || string.IsNullOrWhiteSpace(profileOwner) || Utilities.StringUtil.equalsIgnoreCase(profileOwner, ProfileNameDisplay.ROOT_GROUP_ID))
            return;

        this.profileName = profileName.Trim();
        profileOwner = profileOwner.Trim();
        IsLoadingProfileDetailData = true;

        var dataProfileDetailDownloader = new DataProfileDetailDownloader(ParentViewModel.Model.Email, ParentViewModel.Model.Password, this.profileName, profileOwner, this);
        QueryQueue.getInstance().AddSearch(QueryQueue.MP_TIMESERIES_DATA_PROFILE_DETAIL_DOWNLOAD, dataProfileDetailDownloader);
    }

    public String StartDate
    {
        get { return Model.StartDate; }
        set
        {
            Model.StartDate = value;
            RaisePropertyChanged("StartDate");
        }
    }

    public String EndDate
    {
        get { return Model.EndDate; }
        set
        {
            Model.EndDate = value;
            RaisePropertyChanged("EndDate");
        }
    }

    public String AdditionalParameters
    {
        get { return Model.AdditionalParameters; }
        set
        {
            Model.AdditionalParameters = value;
            RaisePropertyChanged("AdditionalParameters");
        }
    }

    /// <summary>
    /// The same-value guard means that setting the flag twice raises only one notification.
    /// </summary>
    public bool IsLoadingProfileDetailData
    {
        get { return Model.IsLoadingProfileDetailData; }
        set
        {
            if (Model.IsLoadingProfileDetailData == value)
                return;

            Model.IsLoadingProfileDetailData = value;
            RaisePropertyChanged("IsLoadingProfileDetailData");
        }
    }

    public ObservableCollection<ProfileSymbolDisplay> ProfileSymbolList
    {
        get { return _profileSymbolList; }
        // The code in this class only clears and adds to the current collection, so a bound view
        // keeps the same instance unless this setter is called.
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
            if (Model.ProfileSymbolSelected == value)
                return;

            Model.ProfileSymbolSelected = value;
            RaisePropertyChanged("ProfileSymbolSelected");
        }
    }

    public void ReloadProfileDetails(Profile profile)
    {
        // A null profile, or one with no symbols, only empties the list; dates and parameters from
        // the previous profile stay as they were. Otherwise the order matters. PickParams reads
        // the formulas and seasonal flags from the same dictionary that is flattened into
        // AdditionalParameters. RecoverHiddenColumns may then switch containsFormulas on, and that
        // updated flag decides how AddToProfileSymbolList parses each column string.
        if (profile == null || profile.symbols == null || profile.symbols.Count <= 0)
        {
            ClearProfileSymbolList();
            return;
        }
        GetStartEndDates(profile);
        GetAdditionalParameters(profile.additionalparamplaceholder);
        var bothOptionsChecked = PickParams(profile.additionalparamplaceholder);
        bool containsFormulas = bothOptionsChecked.Item1;
        bool seasonalAnalysisChecked = bothOptionsChecked.Item2;
        var grossDataRaw = RecoverHiddenColumns(profile.symbols, seasonalAnalysisChecked, ref containsFormulas);
        List<string> grossFeeds = grossDataRaw.Item1;
        List<string> grossSymbols = grossDataRaw.Item2;
        List<string> grossCols = grossDataRaw.Item3;
        AddToProfileSymbolList(grossFeeds, grossSymbols, grossCols, containsFormulas);

    }
    // recovered columns reliably pairs with symbols, could still be empty incase there is no (Hidden) column.
    private static Tuple<List<string>, List<string>, List<string>> RecoverHiddenColumns(List<ProfileSymbol> symbols, bool seasonalAnalysisChecked, ref bool containsFormulas)
    {
        // Builds three parallel lists with one entry per non-blank symbol line, so index i of each
        // list describes the same line. A line whose feed, symbol and column are all blank is
        // skipped. A null entry stops the scan and returns what has been collected so far, without
        // the ExcelService pass.
        List<string> grossFeeds = new List<string>();
        List<string> grossSymbols = new List<string>();
        List<string> grossCols = new List<string>();
        bool logicalLine = false;
        foreach (var singleSymbol in symbols)
        {
            if (singleSymbol == null)
                return new Tuple<List<string>, List<string>, List<string>>(grossFeeds, grossSymbols, grossCols);
            string feedName = singleSymbol.FeedName;
            string symbolName = singleSymbol.SymbolName;
            string columnName = singleSymbol.ColumnName;
            string fxRowName = singleSymbol.FxRowName;
            // if all are empty, then empty line, ignore
            if (!string.IsNullOrWhiteSpace(feedName) || !string.IsNullOrWhiteSpace(symbolName) || !string.IsNullOrWhiteSpace(columnName))
            {
                // if the first invocation of fxRowName is not empty, it's logical line, during double invocation both invocations are non-empty.
                // if fxRowName is empty, it's physical line, stays so during double invocation.
                if (!containsFormulas && !string.IsNullOrWhiteSpace(fxRowName))
                {
                    // For example, fx row "A" with column "Close" becomes "A|Close". This happens
                    // only while the formulas flag is still false. Any such line sets
                    // containsFormulas after the loop, so the parsers downstream receive true.
                    columnName = fxRowName + "|" + columnName;
                    logicalLine = true;
                }
                grossFeeds.Add(feedName);
                grossSymbols.Add(symbolName);
                grossCols.Add(columnName);
            }
        }
        if (logicalLine)
            containsFormulas = true;
        // The same list instances go to ExcelService.RecoverHiddenColumns and are then returned,
        // so the caller receives whatever changes that call makes to them.
        ExcelService.RecoverHiddenColumns(seasonalAnalysisChecked, containsFormulas, grossSymbols, grossCols, grossFeeds);
        return new Tuple<List<string>, List<string>, List<string>>(grossFeeds, grossSymbols, grossCols);
    }

    private void ClearProfileSymbolList()
    {
        ProfileSymbolList.Clear();
    }

    private void AddToProfileSymbolList(List<string> grossFeeds, List<string> grossSymbols, List<string> grossCols, bool containsFormulas)
    {
        // The list is cleared first and stays empty unless all three lists are non-null, non-empty
        // and of equal length.
        ClearProfileSymbolList();
        if (grossCols == null || grossSymbols == null || grossFeeds == null || grossCols.Count != grossSymbols.Count || (grossCols.Count != grossFeeds.Count) || grossCols.Count == 0)
            return;
        int i = 0;
        foreach (string col in grossCols)
        {
            // A blank column anywhere empties the list again and stops, so a profile shows all of
            // its lines or none of them.
            if (string.IsNullOrWhiteSpace(col))
            {
                ProfileSymbolList.Clear();
                return;
            }
            string feed = grossFeeds[i];
            string symbol = grossSymbols[i];

            // feed and symbol empty while the column is set -> empty line
            bool isEmptyLine = false;
            // Blank columns have already returned above, so this depends only on the feed and
            // symbol being blank; such a line is kept as an empty-line row.
            if (string.IsNullOrWhiteSpace(feed) && string.IsNullOrWhiteSpace(symbol) && !string.IsNullOrWhiteSpace(col))
                isEmptyLine = true;

            bool isHidden = false;
            // Hidden lines are recognised by the literal "(Hidden)" text in the column.
            // ApplyProfileToBasket turns them into formula-reference rows that are not visible.
            if (!string.IsNullOrWhiteSpace(col) && col.Contains("(Hidden)"))
                isHidden = true;

            // The function letter, field name, time-average unit, currency and unit of measure are
            // all parsed from the same column string with the same formulas flag.
            FeedFields feedFields = ExcelDataService.GetFeedFieldsFromString(col, containsFormulas);
            var conversionalPara = ExcelDataServiceBase.GetConversinalParasFromString(col, containsFormulas);
            TimeAverageUnit timeAverageUnit = conversionalPara.Item1;
            string currency = conversionalPara.Item2;
            string unitMeasure = conversionalPara.Item3;

            string fieldName = feedFields.fieldName;
            ProfileSymbolDisplay item = new ProfileSymbolDisplay(feedFields.FunctionLetter, feed, symbol, fieldName, timeAverageUnit, currency, unitMeasure, isEmptyLine, isHidden);
            ProfileSymbolList.Add(item);

            i++;
        }
    }

    private void GetAdditionalParameters(Dictionary<string, string> parameters)
    {
        // Flattens the dictionary into a comma-separated string and writes a bare key when the
        // value is blank. For example, formulas:"" and seasonal:"true" give
        // "formulas,seasonal=true", in the dictionary's enumeration order. A null dictionary gives
        // an empty string.
        if (parameters == null)
            parameters = new Dictionary<string, string>();
        AdditionalParameters = string.Join(",", parameters.Select(x => string.IsNullOrWhiteSpace(x.Value) ?
                                                       x.Key :
                                                       x.Key + "=" + x.Value).ToArray());
    }

    private void GetStartEndDates(Profile profile)
    {
        // The dates are stored as the profile's strings; they are converted to dates only in
        // ApplyProfileToBasketSetting.
        StartDate = profile.startDate;
        EndDate = profile.endDate;
    }

    //checks whether checkbox is checked from additionalparamplaceholder dictionary
    private Tuple<bool, bool> PickParams(Dictionary<string, string> parameters)
    {
        // Keys are matched ignoring case, and entries with a null key or value are skipped. Any
        // "formulas" key sets the first flag whatever its value. A "seasonal" key sets the second
        // flag only when its value is "true", and a later "seasonal" entry overrides an earlier
        // one. For example, Formulas:"" with seasonal:"TRUE" gives (true, true).
        if (parameters == null)
            parameters = new Dictionary<string, string>();
        bool containsFormulas = false;
        bool seasonalAnalysisChecked = false;
        foreach (var keyValue in parameters)
        {
            string key = keyValue.Key;
            string value = keyValue.Value;
            if (key != null && value != null)
            {
                if (key.Equals("seasonal", StringComparison.CurrentCultureIgnoreCase))
                {
                    if (value.Equals("true", StringComparison.CurrentCultureIgnoreCase))
                        seasonalAnalysisChecked = true;
                    else if (value.Equals("false", StringComparison.CurrentCultureIgnoreCase))
                        seasonalAnalysisChecked = false;
                    else
                        seasonalAnalysisChecked = false;
                }
                if (key.Equals("formulas", StringComparison.CurrentCultureIgnoreCase))
                    containsFormulas = true;
            }
        }
        return new Tuple<bool, bool>(containsFormulas, seasonalAnalysisChecked);
    }

    public void ApplyProfileData()
    {
        // The settings are applied before the basket is rebuilt. Any exception, including one from
        // the usage post, is logged and swallowed, so the basket can be left cleared and marked as
        // loading. The usage key is the constant followed by the trimmed, lower-cased profile
        // name.
        try
        {
            //update main control
            ApplyProfileToBasketSetting();
            ApplyProfileToBasket();

            //update usage history & favorites
            UsageTrackingUtils.PostMPHistoryAndFavoriteUsage(Utilities.AddinConstants.MORNMPPROFILEDATAOPEN + profileName.Trim().ToLower(), ParentViewModel.Model.Email, ParentViewModel.Model.Password);
        }
        catch (Exception e)
        {
            MIMICShared.Helper.LogError(e);
            MIMICShared.Helper.LogError("Failed to open profile data!");
        }
    }

    private void ApplyProfileToBasketSetting()
    {
        // ParseKvp receives the parent's time series, EndDate and the parameter string. FromDate
        // and ToDate are assigned after it, so these two values come from the profile's date
        // strings.
        ExcelService.ParseKvp(ParentViewModel.MpTimeSeries, EndDate, AdditionalParameters);
        ParentViewModel.MpTimeSeries.FromDate = MIMICShared.Helper.GetFormattedDateTimeFromDateString(StartDate);
        ParentViewModel.MpTimeSeries.ToDate = MIMICShared.Helper.GetFormattedDateTimeFromDateString(EndDate);
    }

    private void ApplyProfileToBasket()
    {
        // Clears the parent's basket rows and marks the basket as loading. Then it creates one row
        // per non-null profile line and hands the whole list to SetBasketData in a single call.
        ParentViewModel.BasketControlViewModel.BasketControlRows.Clear();
        ParentViewModel.BasketControlViewModel.IsLoadingBasketData = true;
        List<MpTimeSeriesSymbols> selectedSymbols = new List<MpTimeSeriesSymbols>();

        string email = ParentViewModel.Model.Email;
        string rpcPwd = ParentViewModel.Model.Password;
        for (int i = 0; i < ProfileSymbolList.Count; i++)
        {
            ProfileSymbolDisplay profileSymbolLine = ProfileSymbolList[i];
            if (profileSymbolLine == null)
                continue;

            BasketControlRow basketControlRow = new BasketControlRow(profileSymbolLine, email, rpcPwd);
            basketControlRow.TimeAverageUnit = profileSymbolLine.TimeAverageUnit;
            basketControlRow.SelectedColumnText = profileSymbolLine.ColumnName;

            //use text value here
            basketControlRow.SetColumnsbySelectedColumnText(basketControlRow.FeedName, basketControlRow.BasketRowSymbols, email, rpcPwd);
            basketControlRow.SetCurrencybyValueAndMetaData(profileSymbolLine.Currency, email, rpcPwd);
            basketControlRow.SetUnitOfMeasurebyValueAndMetaData(profileSymbolLine.Unit, email, rpcPwd);
            // For function rows, the column text is set again after the setters above and copied
            // as the function data.
            if (basketControlRow.BasketRowIsFunction)
            {
                basketControlRow.SelectedColumnText = profileSymbolLine.ColumnName;
                basketControlRow.BasketRowSymbolFunctionData = basketControlRow.SelectedColumnText;
            }

            if (profileSymbolLine.IsHidden)
            {
                basketControlRow.BasketRowIsFormulaReference = true;
                basketControlRow.BasketRowIsFormulaReferenceVisible = false;
            }

            MpTimeSeriesSymbols mpTimeSeriesSymbols = new MpTimeSeriesSymbols(basketControlRow);
            mpTimeSeriesSymbols.SelectedColumns = new List<FeedFields>();
            // Only the first resolved column is carried over, tagged with the row's function
            // letter; a row with no resolved column gets an empty column list.
            if (basketControlRow.SelectedColumns != null && basketControlRow.SelectedColumns.Count > 0)
            {
                FeedFields feedFieldsNew = new FeedFields(basketControlRow.SelectedColumns[0]) { FunctionLetter = basketControlRow.BasketRowFunctionLetter };
                mpTimeSeriesSymbols.SelectedColumns.Add(feedFieldsNew);
            }
            selectedSymbols.Add(mpTimeSeriesSymbols);
        }

        ParentViewModel.BasketControlViewModel.SetBasketData(selectedSymbols);
    }

}
