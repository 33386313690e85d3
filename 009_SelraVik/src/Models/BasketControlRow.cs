namespace SelraVik.Models
{
	using System;
	using System.Collections.Generic;
	using Class;
	using SelraVik.MPTimeSeries.Models;
	using SelraVik.Services;
	using Newtonsoft.Json;
	using Utilities;

	/// <summary>
	/// This class represents a row in the basket control
	/// </summary>
	public class BasketControlRow : PreviewItem
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="BasketControlRow"/> class.
		/// </summary>
		public BasketControlRow()
		{
			FeedName = "";
			BasketRowSymbols = new Dictionary<string, string>();
			BasketRowSymbolFunctionData = "";
			BasketRowDescription = "";
			BasketRowFullFormula = "";

			// Every constructor ends with Initialize, so TimeAverageUnit always starts at Default.
			this.Initialize();
		}

		/// <summary>
		/// Gets or sets a value indicating whether [status ready].
		/// </summary>
		/// <value>
		///   <c>true</c> if [status ready]; otherwise, <c>false</c>.
		/// </value>
		public bool StatusReady { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="BasketControlRow"/> class.
		/// </summary>
		/// <param name="row">The row.</param>
		public BasketControlRow(SymbolListControlRow row)
		{
			FeedName = row.SymbolListRowFeed;
			// The dictionary is copied, so later edits to the basket row leave the source symbol
			// list row untouched. A null SymbolListKeyValues throws here.
			BasketRowSymbols = new Dictionary<string, string>(row.SymbolListKeyValues);
			BasketRowSymbolFunctionData = row.SymbolListRowValue;
			BasketRowDescription = row.SymbolListRowDescription;
			// The formula shows the description when there is one and falls back to the raw symbol
			// value otherwise.
			BasketRowFullFormula = StringUtil.IsNullorEmpty(row.SymbolListRowDescription) ?
				row.SymbolListRowValue : row.SymbolListRowDescription;
			this.Initialize();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BasketControlRow"/> class.
		/// </summary>
		/// <param name="row">The row.</param>
		public BasketControlRow(FavoriteSymbol row)
		{
			FeedName = row.SymbolListRowFeed;
			BasketRowSymbols = new Dictionary<string, string>(row.SymbolListKeyValues);
			BasketRowSymbolFunctionData = row.SymbolListRowValue;
			BasketRowDescription = row.SymbolListRowDescription;
			BasketRowFullFormula = StringUtil.IsNullorEmpty(row.SymbolListRowDescription) ?
				row.SymbolListRowValue : row.SymbolListRowDescription;
			this.Initialize();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BasketControlRow"/> class.
		/// </summary>
		/// <param name="symbol">The symbol.</param>
		public BasketControlRow(MpTimeSeriesSymbols symbol)
		{
			FeedName = symbol.FeedName;
			// Here the dictionary is shared with the source symbol, not copied, so edits affect
			// both.
			BasketRowSymbols = symbol.KeyValues;
			BasketRowSymbolFunctionData = symbol.KeyValueStr;
			BasketRowDescription = symbol.Description;
			BasketRowFullFormula = StringUtil.IsNullorEmpty(symbol.Description) ? symbol.KeyValueStr : symbol.Description;
			// Initialize resets TimeAverageUnit, so the symbol's own unit must be assigned after
			// it or it would be overwritten.
			Initialize();
			TimeAverageUnit = symbol.TimeAverageUnit;
			BasketRowFunctionLetter = symbol.FormulaLetter;
			BasketRowIsFunction = symbol.IsFormula;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BasketControlRow"/> class.
		/// </summary>
		/// <param name="symbol">The symbol.</param>
		/// <param name="email">The email.</param>
		/// <param name="password">The password.</param>
		public BasketControlRow(ProfileSymbolDisplay symbol, string email, string password)
		{
			FeedName = symbol.FeedName;
			Dictionary<string, string> keyvalues = ExcelDataServiceBase.GetKeyValuesForGrossSymbols(symbol.SymbolName);
			BasketRowSymbols = keyvalues;
			BasketRowSymbolFunctionData = symbol.SymbolName;
			// Initialize is called before the source's TimeAverageUnit is applied, so that the
			// reset cannot overwrite it.
			Initialize();
			TimeAverageUnit = symbol.TimeAverageUnit;
			// The columns are built while SelectedColumnText is still empty, so the default column
			// is picked first. The stored column name is assigned afterwards.
			SetColumnsbySelectedColumnText(FeedName, keyvalues , email, password);
			SelectedColumnText = symbol.ColumnName;
			SetCurrencybyValueAndMetaData(symbol.Currency, email, password);
			SetUnitOfMeasurebyValueAndMetaData(symbol.Unit, email, password);
			BasketRowFunctionLetter = symbol.FxRowName;
			BasketRowIsFunction = symbol.IsFormula;
		}

		/// <summary>
		/// Initializes this instance.
		/// </summary>
		private void Initialize()
		{
			TimeAverageUnit = TimeAverageUnit.Default;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BasketControlRow"/> class.
		/// </summary>
		/// <param name="other">The other.</param>
		public BasketControlRow(BasketControlRow other) : base(other)
		{
			this.FeedName = other.FeedName;
			// The symbols dictionary is shared with the other row, not copied. BasketRowIsFunction
			// is not copied by this constructor.
			this.BasketRowSymbols = other.BasketRowSymbols;
			this.BasketRowSymbolFunctionData = other.BasketRowSymbolFunctionData;
			this.BasketRowDescription = other.BasketRowDescription;
			this.BasketRowFullFormula = other.BasketRowFullFormula;
			this.BasketRowFunctionLetter = other.BasketRowFunctionLetter;
			this.TimeAverageUnit = other.TimeAverageUnit;
		}

		/// <summary>
		/// Shallow clone of the current instance
		/// </summary>
		/// <returns>returns clone</returns>
		public object Clone()
		{
			// MemberwiseClone shares all reference fields, including BasketRowSymbols and the
			// column lists.
			return this.MemberwiseClone();
		}
		/// <summary>
		/// Gets or sets the basket row description.
		/// </summary>
		/// <value>
		/// The basket row description.
		/// </value>
		public string BasketRowDescription { get; set; }

		/// <summary>
		/// Sets the meta currency.
		/// </summary>
		/// <param name="email">The email.</param>
		/// <param name="password">The password.</param>
		protected override void SetMetaCurrency(string email, string password)
		{
			MetaCurrency = this.GetMetaDataForSymbol("mcd_currency", email, password);
		}

		/// <summary>
		/// Sets the meta unit.
		/// </summary>
		/// <param name="email">The email.</param>
		/// <param name="password">The password.</param>
		protected override void SetMetaUnit(string email, string password)
		{
			MetaUnit = this.GetMetaDataForSymbol("mcd_unitsofmeasure", email, password);
		}

		/// <summary>
		/// Creates a unique string that describes each of the values that comprise the gross symbols
		/// </summary>
		/// <returns>A Tuple Containing the Feed, the Gross Symbol Values and the Column Name</returns>
		public override Tuple<string, string, string> GetReferenceInfo()
		{
			return new Tuple<string, string, string>(FeedName, ExcelDataService.GetSymbolNamesAndValuesCombined(this.BasketRowSymbols), ExcelDataService.GetColumnNameFromBasketControlRow(this));
		}

		/// <summary>
		/// Sets the columns by the column text given
		/// </summary>
		/// <param name="feedName">The feed name</param>
		/// <param name="symbolKeyValues">The Keys and Values for the symbols that comprise the gross symbol</param>
		/// <param name="email">The email.</param>
		/// <param name="password">The password.</param>
		public void SetColumnsbySelectedColumnText(string feedName, Dictionary<string,string> symbolKeyValues, string email, string password)
		{
			// This checks the FeedName property, not the feedName parameter, so the row's own feed
			// decides whether columns are cleared.
			if (string.IsNullOrWhiteSpace(FeedName))
			{
				this.Columns = new List<FeedFields>();
				this.SelectedColumns = new List<FeedFields>();
				this.SelectedColumnText = "";
				return;
			}
			// Feed metadata is loaded before the columns are built, because the meta columns are
			// read from it.
			FeedDataService.GetFeedMetaDataParse(feedName, email, password);

			this.Columns = this.GetAllColumnsForSymbol(feedName, symbolKeyValues);
			string col = this.SelectedColumnText;
			if (string.IsNullOrWhiteSpace(col))
			{
				SetDefaultSelectedCol();
				return;
			}
			else
			{
				SetSelectedCol(col);
			}
		}

		/// <summary>
		/// Gets all columns for symbol.
		/// </summary>
		/// <param name="feedName">Name of the feed.</param>
		/// <param name="symbolKeyValues">The symbol key values.</param>
		/// <returns>
		/// List of type FeedFields
		/// </returns>
		private List<FeedFields> GetAllColumnsForSymbol(string feedName, Dictionary<string,string> symbolKeyValues)
		{
            List<FeedFields> columns = new List<FeedFields>();

			// Column order is fixed: basket columns come first, then the insert-times column, then
			// the meta columns.
			this.AddBasketColumns(columns, feedName);

			this.AddInsertTimesColumn(columns);

			this.AddBasketMetaColumns(columns, feedName, symbolKeyValues);

			return columns;
		}
	}
}
