/*
 * Code-behind for a dialog that edits an MpCurve through a BasketSettingsCurveViewModel bound as
 * DataContext. Construction failures are logged and rethrown, and the OK, Cancel and
 * range-selection handlers all work through that view model.
 */
using System.Windows;
using System.Windows.Input;
using SelraVik.Class;
using SelraVik.ViewModels;

namespace SelraVik.Views
{
	/// <summary>
	/// Interaction logic for BasketSettingsCurve.xaml
	/// </summary>
	public partial class BasketSettingsCurve 
	{
		private readonly BasketSettingsCurveViewModel ViewModel;

		// ReSharper disable once UnusedMember.Local
		private BasketSettingsCurve()
		{
			InitializeComponent();
		}

		public BasketSettingsCurve(MpCurve mpCurve)
		{
		    try
		    {
		        this.InitializeComponent();
                this.ViewModel = new BasketSettingsCurveViewModel(mpCurve);
                this.DataContext = ViewModel;
		    }
		    catch (System.Exception ex)
		    {
		        Utilities.Logging.LogUtils.LogError(ex);
		        throw;
		    }
			
		}
	

		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			// The dialog stays open when the view model rejects the UI values.
			if (ViewModel.UpdateCurveFromUi())
				DialogResult = true;
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}

		private void BtnSelectRange_MouseDown(object sender, MouseButtonEventArgs e)
		{
            // The current range is passed in, and the returned value replaces it.
            ViewModel.ReportOption.ClearCellRange = BasketSettingsTS.SelectOwnerExcelRange(sender, e, this.Owner, this, ViewModel.ReportOption.ClearCellRange);
		}
	}
}
