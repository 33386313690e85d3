using MIMICShared.Model;
using EvdaNex.RTD;
using System.Linq;

namespace SelraVik.Models
{
    /// <summary>
    /// common data model
    /// </summary>
    public class MarketplaceCommonModel : ModelBase
    {
        /// <summary>
        /// The preview panel state is seeded from the stored settings, so each new model opens with
        /// the layout the user last saved rather than the defaults.
        /// </summary>
        public MarketplaceCommonModel()
        {
            this.ExpandPreviewPanel = RTDHelper.LDSSettings.ExpandPreviewPanel;
            this.PreviewPanelWidth = RTDHelper.LDSSettings.PreviewPanelWidth;
            this.CurveExpandPreviewPanel = RTDHelper.LDSSettings.CurveExpandPreviewPanel;
            this.CurvePreviewPanelWidth = RTDHelper.LDSSettings.CurvePreviewPanelWidth;
        }

        //used for curvepanel
        public int TabIndex { get; set; }

        /// <summary>
        /// indicate whether currently the search critea is key
        /// </summary>
        public bool IsSearchByKey { get; set; }

        /// <summary>
        /// whether the item has history
        /// </summary>
        public bool IsHistory { get; set; }

        /// <summary>
        /// whether the item is favroited by user
        /// </summary>
        public bool IsFavorite { get; set; }

        /// <summary>
        /// whether the item is loaded from profile mode
        /// </summary>
        public bool IsProfile { get; set; }

        /// <summary>
        /// Email of the mic credential
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// password of the mic credential
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Name of the feed currently selected in the curve panel.
        /// </summary>
        public string SelectedFeedName { get; set; }

        /// <summary>
        /// Whether the curve root list shows a Feed column, as for profile data preview.
        /// </summary>
        public bool CurveRootListHasFeedColumn { get; set; }

        public bool ExpandPreviewPanel { get; set; }

        public double PreviewPanelWidth { get; set; }

        public bool CurveExpandPreviewPanel { get; set; }

        public double CurvePreviewPanelWidth { get; set; }

        /// <summary>
        /// Whether the quick search control in the curve panel is open.
        /// </summary>
        public bool CurveQuickSearchIsOpen { get; set; }

        /// <summary>
        /// set email/password from RTD class
        /// </summary>
        public void SetCredentials()
        {
            // Copies the current credentials at call time; later changes to the helper's values
            // are not picked up until this is called again.
            this.Email = EvdaNex.RTD.RTDHelper.RTDUserName;
            this.Password = EvdaNex.RTD.RTDHelper.RTDPassword;
        }

    }
}
