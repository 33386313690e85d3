/*
 * Code-behind for the basket grid view, working against the BasketViewModel it takes from
 * DataContext. Before showing the curve-surface or basket option dialog, it snapshots the live
 * settings into private fields, because the dialog edits that same object, and writes them back
 * when the dialog is not accepted. It saves grid column widths to application settings on mouse-up
 * and reloads them in the constructor. Drops from other panels are sent to the source panel's own
 * bulk-add method. A cell context menu records a column header and cell value in colHeader and
 * changeToValue, and menuFillUp_Click then copies that value to every selected row that allows it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Windows.Controls;
using Microsoft.Windows.Controls.Primitives;
using MIMICShared;
using MIMICShared.Model;
using MIMICWPFLib.Model;
using MIMICWPFLib.ViewModel;
using Utilities;
using DataGridCell = Microsoft.Windows.Controls.DataGridCell;
using DataGridLength = Microsoft.Windows.Controls.DataGridLength;

namespace MIMICWPFLib.View
{
	public partial class BasketView
	{
		#region DECLARATIONS

		// Basket Settings For preserving user selection
		private bool _seasonalAnalysis;
		/// <summary>
		/// Snapshot fields for the two option dialogs. The curve-prefixed ones are written only by
		/// the CurveSurfaceSettings overload of StorePreviousSettings. _precision, _compactPlot,
		/// _applyFormat, _clearWS, _clearCells and _clearCellsStr are written by both overloads, so
		/// each snapshot overwrites the other's. This holds because each Show method snapshots
		/// immediately before opening its own dialog.
		/// </summary>
		private int _relativeTimeValue;
		private int _curveRelativeTimeValue;
		private bool _ascendingSort;
		private bool _showSummary;
		private bool _forceTP;
		private int _numOfDaysPerWeek;
		private bool _showHorizontalPlot;
		private bool _compactPlot;
		private bool _hideDateTime;
		private bool _separateDateTime;
		private bool _relativeChecked;
		private bool _todayChecked;
		private bool _skipAllWeekEnds;
		private bool _fillSparseData;
		private bool _showContractMonthVertical;
		private bool _sortTransactionDescend;
		private bool _lastCurveChecked;
		private bool _curveRelativeChecked;
		private bool _limitContracts;
		private int _contractsValue;
		private bool _curveTodayChecked;
		private string _curveSelectedYear;
		private string _selectedYear;
		private string _selectedNaNFill;
		private DateTime _startDate;
		private DateTime _endDate;
		private DateTime _curveStartDate;
		private DateTime _curveDateTime;
		private bool _applyFormat;
		private bool _clearWS;
		private bool _clearCells;
		private string _clearCellsStr;
		private bool _hourEnding;
		private bool _hideHeader;
		private bool _isAutoFit;
		private bool _reverseSeasonal;
		private int _precision;
		/// <summary>
		/// Written by basketDG_ContextMenuOpening and read by menuFillUp_Click, so they carry the
		/// clicked cell's header and value from menu opening to the menu click.
		/// </summary>
		private string colHeader;
		private string changeToValue;
		private bool _hourlyTable;
		private DateTime _startTime;
		private DateTime _endTime;
		private bool _allDaySpecified;
		private bool _24HourAverage;

		#endregion DECLARATIONS

		/// <summary>
        /// Constructor.
        /// </summary>
        public BasketView()
		{
			// Must run before the width assignments below, because symbol, description and the
			// other column fields are created from the XAML here.
			InitializeComponent();

 			// A new Settings instance reads the persisted values, which DGMouseUpEvent stores;
 			// DataGridLength(double) applies each one as a fixed pixel width.
 			MIMICWPFLib.Properties.Settings windowProperties = new MIMICWPFLib.Properties.Settings();
			this.symbol.Width = new DataGridLength(windowProperties.BaskSymbolWidth);
			this.description.Width = new DataGridLength(windowProperties.BaskDescriptionWidth);
			this.column.Width = new DataGridLength(windowProperties.BaskColumnWidth);
			this.timeUnit.Width = new DataGridLength(windowProperties.BaskTimeUnitWidth);
			this.currency.Width = new DataGridLength(windowProperties.BaskCurrencyWidth);
			this.unit.Width = new DataGridLength(windowProperties.BaskUnitWidth);
		}

		/// <summary>
		/// The handler is detached during removal so that the selection changes caused by deleting
		/// rows do not scroll the grid or re-query the send-to-table command for each removed row.
		/// </summary>
		protected void DeleteClick(object sender, RoutedEventArgs e)
		{
			basketDG.SelectionChanged -= BasketDgSelectionChanged;
			// Passes the grid's live SelectedItems collection; the view model performs the actual
			// removal.
			this.ViewModel.OnRemoveUI(basketDG.SelectedItems);
			basketDG.SelectionChanged += BasketDgSelectionChanged;
		}

		/// <summary>
		/// Keeps the newest selection visible and refreshes whether SendToTableCommand can run; it
		/// does nothing until the view model reports ItemsReady.
		/// </summary>
		protected void BasketDgSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				if (this.ViewModel != null && this.ViewModel.ItemsReady)
				{
					if (e != null && e.AddedItems != null && e.AddedItems.Count > 0)
					{
						// AddedItems holds every row added by this change, so the last one is
						// scrolled to; for example, shift-selecting three rows brings the third
						// into view.
						basketDG.ScrollIntoView(e.AddedItems[e.AddedItems.Count - 1]);
						this.ViewModel.SendToTableCommand.RaiseCanExecuteChanged();
					}
				}
			}
			catch (Exception ex)
			{
				// Exceptions are only logged, so a failure while scrolling or updating the command
				// never propagates out of the event.
				Helper.LogError(ex);
			}
		}

		/// <summary>
		/// The dialog is bound directly to the view model's CurveSurfaceSettings, so edits take
		/// effect as the user makes them; the snapshot taken first is what allows a cancel to undo
		/// them.
		/// </summary>
		private void ShowCreateCurve(object sender, RoutedEventArgs e)
		{
			var odvm = this.ViewModel.CurveSurfaceSettings;
			StorePreviousSettings(odvm);

			CurveSurfaceOptions options = new CurveSurfaceOptions()
			{
				DataContext = odvm,
				Owner = Window.GetWindow(this),
				WindowStartupLocation = WindowStartupLocation.CenterOwner
			};
			var showDialog = options.ShowDialog();
			// ShowDialog returns bool?; both null and false count as not accepted, and only true
			// keeps the edits.
			if (!(showDialog.HasValue && showDialog.Value))
			{
				// Set DataContext to previous settings
				odvm.SheetOptions.ShowContractMonthVertical = _showContractMonthVertical;
				odvm.SheetOptions.SortTransactionDescend = _sortTransactionDescend;
				odvm.SheetOptions.ApplyFormat = _applyFormat;
				odvm.SheetOptions.CompactPlot = _compactPlot;
				odvm.SheetOptions.ClearWorksheet = _clearWS;
				odvm.SheetOptions.ClearWorksheetCellSpecified = _clearCells;
				odvm.SheetOptions.ClearWorksheetCellStr = _clearCellsStr;

				// EndDate is restored from _curveDateTime, which the matching snapshot method
				// fills from DateOptions.EndDate.
				odvm.DateOptions.StartDate = _curveStartDate;
				odvm.DateOptions.EndDate = _curveDateTime;
				odvm.DateOptions.LastCurveChecked = _lastCurveChecked;
				odvm.DateOptions.RelativeChecked = _curveRelativeChecked;
				odvm.DateOptions.TodayChecked = _curveTodayChecked;
				odvm.DateOptions.RelativeTimeValue = _curveRelativeTimeValue;
				odvm.DateOptions.SelectedItem = _curveSelectedYear;
				odvm.DateOptions.LimitContracts = _limitContracts;
				odvm.DateOptions.NoOfContractsValue = _contractsValue;

				odvm.SheetOptions.SelectedPrecision = _precision;
			}
		}

		/// <summary>
		/// Copies every curve dialog field that ShowCreateCurve restores; a field added to the
		/// restore list must also be captured here, or a cancel would write back a stale or default
		/// value.
		/// </summary>
		private void StorePreviousSettings(CurveSurfaceSettings curveSurfaceSettings)
		{
			// Store current settings for later
			this._showContractMonthVertical = curveSurfaceSettings.SheetOptions.ShowContractMonthVertical;
			this._sortTransactionDescend = curveSurfaceSettings.SheetOptions.SortTransactionDescend;
			this._applyFormat = curveSurfaceSettings.SheetOptions.ApplyFormat;
			this._compactPlot = curveSurfaceSettings.SheetOptions.CompactPlot;
			this._clearWS = curveSurfaceSettings.SheetOptions.ClearWorksheet;
			this._clearCells = curveSurfaceSettings.SheetOptions.ClearWorksheetCellSpecified;
			this._clearCellsStr = curveSurfaceSettings.SheetOptions.ClearWorksheetCellStr;

			this._curveStartDate = curveSurfaceSettings.DateOptions.StartDate;
			this._curveDateTime = curveSurfaceSettings.DateOptions.EndDate;
			this._lastCurveChecked = curveSurfaceSettings.DateOptions.LastCurveChecked;
			this._curveRelativeChecked = curveSurfaceSettings.DateOptions.RelativeChecked;
			this._curveTodayChecked = curveSurfaceSettings.DateOptions.TodayChecked;
			this._curveRelativeTimeValue = curveSurfaceSettings.DateOptions.RelativeTimeValue;
			this._curveSelectedYear = curveSurfaceSettings.DateOptions.SelectedItem;
			this._limitContracts = curveSurfaceSettings.DateOptions.LimitContracts;
			this._contractsValue = curveSurfaceSettings.DateOptions.NoOfContractsValue;

			this._precision = curveSurfaceSettings.SheetOptions.SelectedPrecision;
		}

		/// <summary>
		/// Uses the same snapshot, modal dialog and restore-on-cancel pattern as ShowCreateCurve,
		/// here with the basket options dialog and BasketSettings.
		/// </summary>
		private void ShowBasketSettings(object sender, RoutedEventArgs e)
		{
			var odvm = this.ViewModel.BasketSettings;
			StorePreviousSettings(odvm);

			BasketOptions basketoptions = new BasketOptions()
			{
				DataContext = odvm,
				Owner = Window.GetWindow(this),
				WindowStartupLocation = WindowStartupLocation.CenterOwner
			};
			var showDialog = basketoptions.ShowDialog();
			// Any result other than true, including closing the window, rolls the settings back to
			// the snapshot.
			if (!(showDialog.HasValue && showDialog.Value))
			{
				// Set DataContext to previous settings
				odvm.DateOptions.SeasonalAnalysis = _seasonalAnalysis;

				odvm.DateOptions.StartDate = _startDate;
				odvm.DateOptions.EndDate = _endDate;
				odvm.DateOptions.StartTime = _startTime;
				odvm.DateOptions.EndTime = _endTime;
				odvm.DateOptions.AllDaySpecified = _allDaySpecified;
				odvm.DateOptions.TwentyFourHourAverage = _24HourAverage;
				odvm.DateOptions.RelativeChecked = _relativeChecked;
				odvm.DateOptions.TodayChecked = _todayChecked;
				odvm.DateOptions.RelativeTimeValue = _relativeTimeValue;
				odvm.DateOptions.SelectedItem = _selectedYear;
				odvm.SheetOptions.SelectedNaNFill = _selectedNaNFill;
				odvm.SheetOptions.SkipAllWeekEnds = _skipAllWeekEnds;
				odvm.SheetOptions.FillSparseData = _fillSparseData;

				// Restores the precision captured by the BasketSettings overload, which this
				// method called just before the dialog opened.
				odvm.ReportOptions.SelectedPrecision = _precision;
				odvm.ReportOptions.SortAscending = _ascendingSort;
				odvm.ReportOptions.ShowSummary = _showSummary;
				odvm.ReportOptions.ForceTP = _forceTP;
				odvm.ReportOptions.NumOfDaysPerWeek = _numOfDaysPerWeek;
				odvm.ReportOptions.ShowHorizontalPlot = _showHorizontalPlot;
				odvm.ReportOptions.CompactPlot = _compactPlot;
				odvm.ReportOptions.HideDateTime = _hideDateTime;
				odvm.ReportOptions.SeparateDateTime = _separateDateTime;
				odvm.ReportOptions.ApplyFormat = _applyFormat;
				odvm.ReportOptions.ClearWorksheet = _clearWS;
				odvm.ReportOptions.ClearWorksheetCellSpecified = _clearCells;
				odvm.ReportOptions.ClearWorksheetCellStr = _clearCellsStr;
				odvm.ReportOptions.DisplayHourEnding = _hourEnding;
				odvm.ReportOptions.HourlyTable = _hourlyTable;
				odvm.ReportOptions.HideHeader = _hideHeader;
				odvm.ReportOptions.IsAutoFit = _isAutoFit;
				odvm.ReportOptions.ReverseSeasonal = _reverseSeasonal;
			}
		}

		/// <summary>
		/// Overload chosen by argument type; it captures the date, sheet and report options that
		/// ShowBasketSettings restores on cancel.
		/// </summary>
		private void StorePreviousSettings(BasketSettings basketSettings)
		{
			this._seasonalAnalysis = basketSettings.DateOptions.SeasonalAnalysis;

			this._startDate = basketSettings.DateOptions.StartDate;
			this._endDate = basketSettings.DateOptions.EndDate;
			this._startTime = basketSettings.DateOptions.StartTime;
			this._endTime = basketSettings.DateOptions.EndTime;
			this._allDaySpecified = basketSettings.DateOptions.AllDaySpecified;
			this._24HourAverage = basketSettings.DateOptions.TwentyFourHourAverage;
			this._relativeChecked = basketSettings.DateOptions.RelativeChecked;
			this._todayChecked = basketSettings.DateOptions.TodayChecked;
			this._relativeTimeValue = basketSettings.DateOptions.RelativeTimeValue;
			this._selectedYear = basketSettings.DateOptions.SelectedItem;

			this._selectedNaNFill = basketSettings.SheetOptions.SelectedNaNFill;
			this._skipAllWeekEnds = basketSettings.SheetOptions.SkipAllWeekEnds;
			this._fillSparseData = basketSettings.SheetOptions.FillSparseData;

			this._precision = basketSettings.ReportOptions.SelectedPrecision;
			this._ascendingSort = basketSettings.ReportOptions.SortAscending;
			this._showSummary = basketSettings.ReportOptions.ShowSummary;
			this._forceTP = basketSettings.ReportOptions.ForceTP;
			this._numOfDaysPerWeek = basketSettings.ReportOptions.NumOfDaysPerWeek;
			this._showHorizontalPlot = basketSettings.ReportOptions.ShowHorizontalPlot;
			this._compactPlot = basketSettings.ReportOptions.CompactPlot;
			this._hideDateTime = basketSettings.ReportOptions.HideDateTime;
			this._separateDateTime = basketSettings.ReportOptions.SeparateDateTime;
			this._applyFormat = basketSettings.ReportOptions.ApplyFormat;
			this._clearWS = basketSettings.ReportOptions.ClearWorksheet;
			this._clearCells = basketSettings.ReportOptions.ClearWorksheetCellSpecified;
			this._clearCellsStr = basketSettings.ReportOptions.ClearWorksheetCellStr;
			this._hourEnding = basketSettings.ReportOptions.DisplayHourEnding;
			this._hourlyTable = basketSettings.ReportOptions.HourlyTable;
			this._hideHeader = basketSettings.ReportOptions.HideHeader;
			this._isAutoFit = basketSettings.ReportOptions.IsAutoFit;
			this._reverseSeasonal = basketSettings.ReportOptions.ReverseSeasonal;
		}

		/// <summary>
		/// Returns null when DataContext is not a BasketViewModel; several handlers below
		/// dereference it without checking.
		/// </summary>
		protected BasketViewModel ViewModel
		{
			get { return this.DataContext as BasketViewModel; }
		}

		/// <summary>
		/// GetNonFuturesItems returns text naming the offending items; a non-empty result blocks
		/// curve creation and shows them, and only an empty or null result runs the command.
		/// </summary>
		private void CreateCurveSurfaceClick(object sender, RoutedEventArgs e)
		{
			var nonFutures = this.ViewModel.GetNonFuturesItems();

			if (!String.IsNullOrEmpty(nonFutures))
			{
				MessageBox.Show("Please remove non futures items from basket: \r\n" + nonFutures);
			}
			else
			{
				this.ViewModel.CreateCurveSurfaceCommand.Execute(this);
			}
		}

		/// <summary>
		/// Effects is set to None and the event marked handled up front. Each of the three data
		/// formats is then checked independently and routed by the DataContext type of the control
		/// stored under DragSource.
		/// </summary>
		private void DataGridDrop(object sender, DragEventArgs e)
		{
			e.Effects = DragDropEffects.None;
			e.Handled = true;

			if (e.Data.GetDataPresent("selectedRelations"))
			{
				// The as-cast yields null if the data under this format is not a
				// List<RelationItem>, and the drop is then ignored for this format.
				var list = e.Data.GetData("selectedRelations") as List<RelationItem>;
				if (list != null)
				{
					var dragSource = e.Data.GetData("DragSource") as UserControl;
					if (dragSource != null && dragSource.DataContext is RecentRelationsViewModel)
					{
						RecentRelationsViewModel rrModel = dragSource.DataContext as RecentRelationsViewModel;
						rrModel.ListSelections = list;
						// The dropped list replaces the source model's selections before the bulk
						// add, so exactly the dragged items are added.
						rrModel.BulkAddToBasketForHistory();
					}

					if (dragSource != null && dragSource.DataContext is SearchResultViewModel)
					{
						var searchModel = dragSource.DataContext as SearchResultViewModel;
						searchModel.ListSelections = list;
						searchModel.BulkAddToBasket();
					}
				}
			}

			// Unlike the branch above, this branch does not pass the dragged list;
			// TreeViewModel.BulkAddToBasket works from its own state.
			if (e.Data.GetDataPresent("SelectedRelations_TreeView") && e.Data.GetData("SelectedRelations_TreeView") is List<RelationItemWColumnName>)
			{
				var dragSource = e.Data.GetData("DragSource") as UserControl;
				if (dragSource != null && dragSource.DataContext is TreeViewModel)
				{
					((TreeViewModel)(dragSource.DataContext)).BulkAddToBasket();
				}
			}

			// The shortcut template branch also checks the payload type and then relies on the
			// source view model's own selection.
			if (e.Data.GetDataPresent("TreeModelBase_Shortcut") && e.Data.GetData("TreeModelBase_Shortcut") is List<TreeModelBase>)
			{
				var dragSource = e.Data.GetData("DragSource") as UserControl;
				if (dragSource != null && dragSource.DataContext is ShortcutTemplateViewModel)
				{
					((ShortcutTemplateViewModel)(dragSource.DataContext)).BulkAddToBasket();
				}
			}
		}

		/// <summary>
		/// Rejects the drag when none of the three accepted formats is present, or when the event
		/// source is the grid itself. Otherwise the Effects value supplied by the drag source is
		/// left unchanged.
		/// </summary>
		private void DataGridDragOver(object sender, DragEventArgs e)
		{
			if ((!e.Data.GetDataPresent("selectedRelations")
				&& !e.Data.GetDataPresent("SelectedRelations_TreeView")
				&& !e.Data.GetDataPresent("TreeModelBase_Shortcut")) || sender == e.Source)
			{
				e.Effects = DragDropEffects.None;
			}
		}

		private void BtnClearClick(object sender, RoutedEventArgs e)
		{
			this.ViewModel.ClearBasket();
		}

		/// <summary>
		/// Runs on every mouse-up in the grid, for example after a column resize, and persists the
		/// current ActualWidth of all six columns so the constructor can restore them next time.
		/// </summary>
		private void DGMouseUpEvent(object sender, MouseButtonEventArgs e)
		{
			// Save the column widths of datagrid 
			var saveWindowProperties = new MIMICWPFLib.Properties.Settings()
			{
				BaskSymbolWidth = symbol.ActualWidth,
				BaskDescriptionWidth = description.ActualWidth,
				BaskColumnWidth = column.ActualWidth,
				BaskTimeUnitWidth = timeUnit.ActualWidth,
				BaskCurrencyWidth = currency.ActualWidth,
				BaskUnitWidth = unit.ActualWidth
			};
			// Save writes the user-scoped settings; each save stores all six widths together.
			saveWindowProperties.Save();
		}

		/// <summary>
		/// Caps the count box according to the chosen unit. Each maximum works out to 200 years in
		/// that unit: 200×52 = 10400 weeks, 200×12 = 2400 months, 200×365 = 73000 days, and 200
		/// years.
		/// </summary>
		private void ExecUnitSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			string selectedItem = this.ExecUnitcombobox.SelectedValue as string;

			switch (selectedItem)
			{
				case "Weeks":
					ExecUnitCount.Maximum = 10400;
					break;
				case "Months":
					ExecUnitCount.Maximum = 2400;
					break;
				case "Years":
					ExecUnitCount.Maximum = 200;
					break;
				case "Days":
					ExecUnitCount.Maximum = 73000;
					break;
				case "All Data":
					// "All Data" needs no count, so the box is disabled; the check below
					// re-enables it for every other non-empty choice.
					ExecUnitCount.IsEnabled = false;
					break;
			}

			// A value not listed above still enables the box but leaves its previous maximum in
			// place.
			if (!string.IsNullOrEmpty(selectedItem) && !selectedItem.Equals("All Data"))
			{
				ExecUnitCount.IsEnabled = true;
			}
		}

		/// <summary>
		/// Decides whether the cell menu shows and what its first item says. It walks up the visual
		/// tree from the clicked element to the enclosing DataGridCell, and returns early when the
		/// click was outside any cell.
		/// </summary>
		private void basketDG_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			try
			{
				var dep = (DependencyObject)e.OriginalSource;

				while (dep != null && !(dep is DataGridCell))
					dep = VisualTreeHelper.GetParent(dep);

				if (dep == null)
					return;

				var cell = (dep as DataGridCell);
				// The menu comes from resources rather than the cell, so a single shared menu is
				// relabelled for whichever cell was clicked.
				var cellContextMenu = this.TryFindResource("cellContextMenu") as ContextMenu;

				if (cellContextMenu != null && cellContextMenu.Items.Count > 0)
				{
					var item = cellContextMenu.Items[0] as MenuItem;
					if (item != null && cell.Column != null)
					{
						colHeader = cell.Column.Header as string;

						// Only these four headers support fill-to-selected; any other header falls
						// through to the collapse below.
						if (colHeader != null && (colHeader.Equals("Column") || colHeader.Equals("Time Unit") || colHeader.Equals("Currency") || colHeader.Equals("Unit")))
						{
							ContentPresenter contentPresenter = cell.Content as ContentPresenter;
							if (contentPresenter != null)
							{
								if (contentPresenter.Content != null)
								{
									if (colHeader.Equals("Column"))
									{
										// The ContentPresenter's Content is the row's data item,
										// cast here to RelInfoComplete so the matching RelParams
										// value can be read.
										changeToValue = ((RelInfoComplete)(contentPresenter.Content)).RelParams.ColumnName;
									}
									else if (colHeader.Equals("Time Unit"))
									{
										changeToValue = ((RelInfoComplete)(contentPresenter.Content)).RelParams.TimeUnit;
									}
									else if (colHeader.Equals("Currency"))
									{
										changeToValue = ((RelInfoComplete)(contentPresenter.Content)).RelParams.Currency;
									}
									else if (colHeader.Equals("Unit"))
									{
										changeToValue = ((RelInfoComplete)(contentPresenter.Content)).RelParams.BaseUnit;
									}
								}

								if (!String.IsNullOrEmpty(changeToValue))
								{
									// For example, right-clicking a Currency cell holding "USD"
									// labels the item "Set selected to USD".
									item.Header = "Set selected to " + changeToValue;
									cellContextMenu.Visibility = Visibility.Visible;
									// PlacementTarget anchors the shared menu to the clicked cell;
									// the early return keeps the collapse below from hiding it.
									cellContextMenu.PlacementTarget = cell;
									return;
								}
							}
						}
					}
					// Reached for unsupported headers, non-string headers or an empty value, so no
					// fill option is offered.
					cellContextMenu.Visibility = Visibility.Collapsed;
				}
			}
			catch (Exception ex)
			{
				Helper.LogError(ex);
			}
		}

		/// <summary>
		/// Copies the value into the matching RelParams field of every selected RelInfoComplete,
		/// but only where that row lists the value among its own options. For example, "EUR" is
		/// skipped for a row whose Currencylist lacks it, and that row keeps its currency.
		/// </summary>
		private void ApplyChangeToSelected(string colHeader, string changeToValue)
		{
			// An empty or null value means nothing was captured at menu opening, so no row is
			// touched.
			if(String.IsNullOrEmpty(changeToValue))
				return;

			foreach (object item in basketDG.SelectedItems)
			{
				RelInfoComplete rel = item as RelInfoComplete;

				if (rel != null)
				{
					if (rel.RelInfo != null)
					{
						if (rel.RelParams != null)
						{
							if (colHeader.Equals("Column"))
							{
								// Rows that already hold the value are skipped without scanning
								// their options.
								if (!changeToValue.Equals(rel.RelParams.ColumnName))
								{
									// Column names are matched against cName of the row's
									// RelInfo.Columns; the other three headers use plain string
									// lists.
									foreach (relCol col in rel.RelInfo.Columns)
									{
										if (changeToValue.Equals(col.cName))
										{
											rel.RelParams.ColumnName = changeToValue;
											break;
										}
									}
								}
							}
							else if (colHeader.Equals("Time Unit"))
							{
								if (!changeToValue.Equals(rel.RelParams.TimeUnit))
								{
									foreach (string unit in rel.TimeUnitList)
									{
										if (changeToValue.Equals(unit))
										{
											rel.RelParams.TimeUnit = changeToValue;
											break;
										}
									}
								}
							}
							else if (colHeader.Equals("Currency"))
							{
								if (!changeToValue.Equals(rel.RelParams.Currency))
								{
									foreach (string currency in rel.Currencylist)
									{
										if (changeToValue.Equals(currency))
										{
											rel.RelParams.Currency = changeToValue;
											break;
										}
									}
								}
							}
							else if (colHeader.Equals("Unit"))
							{
								if (!changeToValue.Equals(rel.RelParams.BaseUnit))
								{
									foreach (string baseUnit in rel.BaseUnitList)
									{
										if (changeToValue.Equals(baseUnit))
										{
											rel.RelParams.BaseUnit = changeToValue;
											break;
										}
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Uses the header and value captured when the menu opened, not the cell's current
		/// contents.
		/// </summary>
		private void menuFillUp_Click(object sender, RoutedEventArgs e)
		{
			this.ApplyChangeToSelected(colHeader, changeToValue);
		}

		/// <summary>
		/// Chooses the query builder from the selected function. LIMSR and LIMFX share one builder
		/// and LIMCS has its own; any other function shows the placeholder text.
		/// </summary>
		private void BtnShowQueryClick(object sender, RoutedEventArgs e)
		{
			var query = "Query not available!";

			if (this.ViewModel.SelectedFunction == AddinConstants.Functions.LIMSR || this.ViewModel.SelectedFunction == AddinConstants.Functions.LIMFX)
			{
				query = this.ViewModel.BuildQueryStringForLIMSR_LIMFX();
			}
			else if (this.ViewModel.SelectedFunction == AddinConstants.Functions.LIMCS)
			{
				query = this.ViewModel.BuildQueryStringForLIMCS();
			}

			ShowQueryDialog dialog = new ShowQueryDialog(query);
			dialog.ShowDialog();
		}

		//Copy symbol name to clipboard
		private void Copy_Click(object sender, RoutedEventArgs e)
		{

			// Copies the name of the view model's currently selected row; with no view model or no
			// selection, nothing is copied.
			if (ViewModel != null && ViewModel.SelectedRelComplete != null)
				Clipboard.SetText(ViewModel.SelectedRelComplete.Name);
		}

		/// <summary>
		/// Validates the unit combo box text of the edited row. A positive number different from
		/// the current base unit is added through UpdateNumberInBaseUnitList; zero or a negative
		/// number is reported. Non-numeric text is reported only when the row's BaseUnitList does
		/// not contain it. For example, "1000" is added, "-5" is rejected, and a listed unit name
		/// passes silently.
		/// </summary>
		private void UnitValueChanged(object sender, RoutedEventArgs e)
		{
			var cell = GetDataGridCell(e.OriginalSource as DependencyObject);
			if (cell == null)
				return;

			DataGridCell dataCell = cell as DataGridCell;

			if (dataCell != null && dataCell.Content != null)
			{
				ContentPresenter contentPresenter = dataCell.Content as ContentPresenter;

				if (contentPresenter == null)
					return;

				if (contentPresenter.Content == null)
					return;

				// Direct cast, so content of another type throws here; unlike the context-menu
				// handler, this handler has no try/catch.
				RelInfoComplete relInfoComplete = (RelInfoComplete)contentPresenter.Content;
				// Makes the edited row the view model's selection, so the checks below act on this
				// row rather than the previously selected one.
				ViewModel.SelectedRelComplete = relInfoComplete;

				ComboBox comboBox = sender as ComboBox;
				if (comboBox != null)
				{
					string value = comboBox.Text;

					double number;
					// double.TryParse uses the current culture, so the accepted decimal separator
					// follows the user's locale.
					if (double.TryParse(value, out number))
					{
						if (number > 0)
						{
							if (this.ViewModel != null && this.ViewModel.SelectedRelComplete != null && this.ViewModel.SelectedRelComplete.RelParams != null)
							{
								var baseUnit = this.ViewModel.SelectedRelComplete.RelParams.BaseUnit;
								// The case-insensitive compare avoids re-adding a factor that
								// already equals the row's current base unit.
								if (baseUnit == null || !baseUnit.Equals(value, StringComparison.CurrentCultureIgnoreCase))
								{
									this.ViewModel.SelectedRelComplete.UpdateNumberInBaseUnitList(value);
								}
							}
						}
						else
						{
							MessageBox.Show("Invalid Unit Conversion Factor entered: " + value);
						}
					}
					else
					{
						if (this.ViewModel != null && this.ViewModel.SelectedRelComplete != null && this.ViewModel.SelectedRelComplete.BaseUnitList != null && !this.ViewModel.SelectedRelComplete.BaseUnitList.Contains(value))
						{
							MessageBox.Show("Invalid Unit Conversion Factor entered: " + value);
						}
					}
				}
			}
		}

		/// <summary>
		/// Walks parents from the given object until a DataGridCell is found, and returns null when
		/// no ancestor is a cell or the input is null.
		/// </summary>
		private DependencyObject GetDataGridCell(DependencyObject depObj)
		{
			while (depObj != null && !(depObj is DataGridCell))
				depObj = VisualTreeHelper.GetParent(depObj);
			return depObj;
		}
	}
}
