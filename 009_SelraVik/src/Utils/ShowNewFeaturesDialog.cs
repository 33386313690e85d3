using System;
using System.Collections.Generic;
using System.Windows;
using EvdaNex.RTD;
using MIMICShared;
using SelraVik.ViewModels;
using Utilities;

namespace SelraVik.Utils
{
    /// <summary>
    /// Shows the new features of this release for one marketplace window (from NewFeatures.xml)
    /// and records them as seen, so the dialog comes once per release and window.
    /// </summary>
    public static class ShowNewFeaturesDialog
    {
        private static readonly string PRODUCT_SERIES = "Series";
        private static readonly string PRODUCT_CURVE = "Curve";
        private static readonly string PRODUCT_UPLOAD = "Upload";

        /// <summary>
        /// The NewFeatures.xml product that a dialog type stands for.
        /// </summary>
        private static string GetProductName(MPDialogType dialogType)
        {
            switch (dialogType)
            {
                case MPDialogType.Series:
                case MPDialogType.TimeSeries:
                    return PRODUCT_SERIES;
                case MPDialogType.Curve:
                case MPDialogType.CURVE:
                    return PRODUCT_CURVE;
                default:
                    return PRODUCT_UPLOAD;
            }
        }

        public static void ShowDialog(Window owner, MPDialogType dialogType)
        {
            string product = GetProductName(dialogType);
            try
            {
                List<string> features;
                NewFeatures newFeatures = NewFeatures.GetInstance();
                if (newFeatures.getProductNewFeatures().TryGetValue(product, out features) && features.Count > 0)
                {
                    var dialog = new NewFeatureListDialog(owner)
                    {
                        Owner = owner,
                        DataContext = new NewFeaturesViewModel
                        {
                            Version = newFeatures.getVersion(),
                            Features = string.Join(Environment.NewLine, features)
                        }
                    };
                    dialog.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
            }
            finally
            {
                MarkAsSeen(product);
            }
        }

        private static void MarkAsSeen(string product)
        {
            if (product == PRODUCT_SERIES)
            {
                RTDHelper.NewFeaturesReadStatus.Series = false;
            }
            else if (product == PRODUCT_CURVE)
            {
                RTDHelper.NewFeaturesReadStatus.Curve = false;
            }
            else
            {
                RTDHelper.NewFeaturesReadStatus.Upload = false;
            }
            RTDHelper.SaveNewFeaturesReadStatus();
        }
    }
}
