/*
 * Switches the options panel between data views and routes basket grid events to ViewModelUtil. It
 * keeps one view instance per ViewType so that returning to a view restores its options. Each
 * switch selects the matching nav bar item, shows the cached or a new view, and hands the view's
 * DataContext back to the caller as the current CommonOptions. Basket clicks delete or select a
 * formula; selecting first switches to the formula's view so its options can be loaded into the
 * right CommonOptions.
 */
using ExcelAddIn.FormulaData;
using ExcelAddIn.UI.EconomicData.Views;
using ExcelAddIn.UI.Investments;
using ExcelAddIn.UI.Investments.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using MIMICShared;
using ExcelAddIn.Utils;

namespace ExcelAddIn.Utils
{
    public class ViewUtil
    {
        private ViewModelUtil ViewModelUtil = new ViewModelUtil();
        /// <summary>
        /// Cache of created views keyed by ViewType. A view is replaced only when SwitchContent is
        /// called with useExistDataContext false.
        /// </summary>
        Dictionary<ViewType, object> dictView = new Dictionary<ViewType, object>();

        public void SwitchContent(ViewType viewType, DevExpress.Xpf.NavBar.NavBarControl navBar, ContentControl ContentCtrlOptions, ref CommonOptions InputOptions, bool useExistDataContext = true)
        {
            // The cached view is reused only when one exists and the caller allows it. Otherwise a
            // new view is built below, even if one is cached.
            bool tryLocal = dictView.ContainsKey(viewType) && useExistDataContext;
            object ppLocal = null;

            // The nav bar item is found by name, so each item must be named exactly like its
            // ViewType value.
            DevExpress.Xpf.NavBar.NavBarItem nbiView = (DevExpress.Xpf.NavBar.NavBarItem)((FrameworkElement)navBar.View).FindName(viewType.ToString());
            switch (viewType)
            {
                case ViewType.Account_DPTS:
                    navBar.View.SelectItem(nbiView);
                    if (!tryLocal)
                    {
                        ppLocal = new DPTS(viewType);
                    }
                    break;
                case ViewType.Account_Holding:
                    navBar.View.SelectItem(nbiView);
                    if (!tryLocal)
                    {
                        ppLocal = new Holdings(viewType);
                    }
                    break;
                case ViewType.Security_Holding:
                    navBar.View.SelectItem(nbiView);
                    if (!tryLocal)
                    {
                        ppLocal = new Holdings(viewType);
                    }
                    break;
                case ViewType.Security_Ownership:
                    navBar.View.SelectItem(nbiView);
                    if (!tryLocal)
                    {
                        ppLocal = new DPTS(viewType);
                    }
                    break;
                case ViewType.Security_Identifier:
                    navBar.View.SelectItem(nbiView);
                    if (!tryLocal)
                    {
                        ppLocal = new Identifiers(viewType);
                    }
                    break;

                case ViewType.EconomicData:
                    navBar.View.SelectItem(nbiView);
                    if (!tryLocal)
                    {
                        ppLocal = new EconomicDataSearch(viewType);
                    }
                    break;

                //Others
                case ViewType.Security_DPTS:
                // Security_DPTS and any ViewType without its own case get a DPTS view.
                default:
                    navBar.View.SelectItem(nbiView);
                    if (!tryLocal)
                    {
                        ppLocal = new DPTS(viewType);
                    }
                    break;
            }

            if (tryLocal)
            {
                ContentCtrlOptions.Content = dictView[viewType];
            }
            else if (null != ppLocal)
            {
                dictView[viewType] = ppLocal;
                ContentCtrlOptions.Content = ppLocal;
            }

            // Every view must be a UserControl. The caller's InputOptions becomes the view's
            // DataContext as CommonOptions, or null if the DataContext is of another type.
            object obj = (ContentCtrlOptions.Content as UserControl).DataContext;
            if (null != obj)
            {
                // When there were no options yet, the shared layout and header choices are reset
                // to "C" and "True" before the view's options are taken.
                if (null == InputOptions)
                {
                    CommonOptions.Layout.ResetSelectedOption("C");
                    CommonOptions.ShowHeaders.ResetSelectedOption("True");
                }
                InputOptions = obj as CommonOptions;
            }

            if (viewType != ViewType.EconomicData)
            {
                EnableEditDataPoint(viewType, ContentCtrlOptions);
            }
        }

        private void EnableEditDataPoint(ViewType viewType, ContentControl ContentCtrlOptions)
        {
            // Only Account_DPTS turns on the data point editor. The content is expected to be a
            // DPTS view here.
            if (viewType == ViewType.Account_DPTS)
            {
                (ContentCtrlOptions.Content as DPTS).DPlookUpEdit.IsEnabled = true;
            }
        }

        public void View_Click(DevExpress.Xpf.NavBar.NavBarControl navBar, RoutedEventArgs e)
        {
            navBar.View.GetNavBarGroup(e);
            navBar.View.GetNavBarItem(e);
        }

        public void navBar_MouseDown(DevExpress.Xpf.NavBar.NavBarControl navBar, RoutedEventArgs e)
        {
            navBar.View.GetNavBarGroup(e);
            navBar.View.GetNavBarItem(e);
        }

        public void navBar_MouseMove(DevExpress.Xpf.NavBar.NavBarControl navBar, RoutedEventArgs e)
        {
            navBar.View.GetNavBarGroup(e);
            navBar.View.GetNavBarItem(e);
        }

        public void basketView_MouseDown(DevExpress.Xpf.Grid.TableView basketView, MouseButtonEventArgs e, ref bool IsSaveFormula, ObservableCollection<FormulaInput> Formulas, ref ViewType ViewType, DevExpress.Xpf.NavBar.NavBarControl navBar, ContentControl ContentCtrlOptions, ref CommonOptions InputOptions, ref int FormulaIndex, ref FormulaInput SelectedFormula, bool useExistDataContext = true)
        {
            try
            {
                DevExpress.Xpf.Grid.ColumnBase column = basketView.GetColumnByMouseEventArgs(e);
                if (null == column) return;

                int cellIndex = column.VisibleIndex;
                int rowIndex = basketView.GetRowHandleByMouseEventArgs(e);
                // A click on the first visible column deletes that row. Clicks on other columns
                // select it. Negative row handles, such as header rows, are ignored.
                if (cellIndex == 0 && rowIndex >= 0)
                {
                    ViewModelUtil.DeleteFormulaFromBasket(rowIndex, Formulas, ref FormulaIndex, ref SelectedFormula, InputOptions);
                    // An emptied basket leaves save mode and rebuilds the current view from
                    // scratch, so its options start fresh.
                    if (Formulas.Count <= 0)
                    {
                        IsSaveFormula = false;
                        SwitchContent(ViewType, navBar, ContentCtrlOptions, ref InputOptions, false);
                    }
                }
                else if (cellIndex > 0 && rowIndex >= 0)
                {
                    // Selecting a row enters save mode, so later changes replace this formula
                    // instead of adding a new one.
                    IsSaveFormula = true;
                    SelectFormula(rowIndex, Formulas, ref FormulaIndex, ref SelectedFormula, ref InputOptions, ref ViewType, navBar, ContentCtrlOptions);
                }
            }
            catch (Exception ex)
            {
                Helper.LogError($"Error occured in {nameof(basketView_MouseDown)}, e={ex.Message}");
            }
        }

        public void SelectFormula(int rowIndex, ObservableCollection<FormulaInput> Formulas, ref int FormulaIndex, ref FormulaInput SelectedFormula, ref CommonOptions InputOptions, ref ViewType ViewType, DevExpress.Xpf.NavBar.NavBarControl navBar, ContentControl ContentCtrlOptions)
        {
            FormulaInput input = ViewModelUtil.GetFormula(rowIndex, Formulas);

            if (null != input)
            {
                // The view must switch first, so that InputOptions is the new view's options
                // before SelectedFormulaChangeInBasket loads the formula into them.
                SwitchView(input.Type, ref ViewType, navBar, ContentCtrlOptions, ref InputOptions);
                ViewModelUtil.SelectedFormulaChangeInBasket(rowIndex, Formulas, ref FormulaIndex, ref SelectedFormula, InputOptions);
            }
        }

        public void SwitchView(ViewType viewType, ref ViewType ViewType, DevExpress.Xpf.NavBar.NavBarControl navBar, ContentControl ContentCtrlOptions, ref CommonOptions InputOptions)
        {
            // The view is switched only when the type differs, so a selection within the current
            // view keeps its options object. The caller's ViewType is updated after the switch.
            if (ViewType != viewType)
            {
                SwitchContent(viewType, navBar, ContentCtrlOptions, ref InputOptions);
                ViewType = viewType;
            }
        }

        public bool ShowMessageBoxForSubmit(bool IsSaveFormula, bool IsNeedSave)
        {
            // The prompt appears only in save mode with an unsaved change. Submission is blocked
            // only when the user answers No.
            if (IsSaveFormula & IsNeedSave)
            {
                if (System.Windows.MessageBox.Show("Are you sure you want to submit without saving the change", "", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.No)
                {
                    return false;
                }

                return true;
            }
            return true;
        }

        public void radioLayout_SelectedIndexChanged(object sender, RoutedEventArgs e, ObservableCollection<FormulaInput> Formulas)
        {
            try
            {
                // A sender that is not a ListBoxEdit, or an empty selection, throws here. The
                // catch logs it and leaves the basket unchanged.
                string layout = ((sender as DevExpress.Xpf.Editors.ListBoxEdit).SelectedItem as ListOptionItem).ShortName;
                ViewModelUtil.UpdateLayoutInBasket(layout, Formulas);
            }
            catch (Exception ex)
            {
                Helper.LogError($"Error occured in {nameof(radioLayout_SelectedIndexChanged)}, e={ex.Message}");
            }
        }
    }
}
