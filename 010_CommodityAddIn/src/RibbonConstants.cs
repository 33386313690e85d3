/*
 * Holds the tag and caption strings for the add-in's ribbon menu, arranged in groups: the main
 * entries, functions, help, the BELDALOR data fields, and refresh and settings. Each entry pairs a
 * TAG with a CAPTION. A tag's value can contain spaces and sometimes differs in wording from its
 * caption. In a caption, an ampersand picks the access key.
 */
namespace CommodityAddIn
{
    /// <summary>
    /// The constants key in the ribbon.
    /// </summary>
    public static class RibbonConstants
    {
        /// <summary>
        /// This is the tag for the top-level menu. It has no ampersand, unlike its caption
        /// MIMICMENU.
        /// </summary>
        public const string MIMICMENUTAG = "Pelvefen";

        /// <summary>
        /// In captions an ampersand marks the next letter as the access key, so "&amp;Pelvefen
        /// Commodity" uses T; a literal ampersand must be written as "&amp;&amp;".
        /// </summary>
        public const string MIMICMENU = "&Pelvefen Commodity";

        /// <summary>
        /// The tag keeps plain words with spaces, while SRCAPTION below adds an ampersand, so the
        /// two strings are not equal.
        /// </summary>
        public const string SRTAG = "Series Function";

        /// <summary>
        /// "Series F&amp;unction" is shown as Series Function, with u as the access key.
        /// </summary>
        public const string SRCAPTION = "Series F&unction";

        public const string CSTAG = "Curve Surface";

        /// <summary>
        /// "Cur&amp;ve Surface" makes v the access key.
        /// </summary>
        public const string CSCAPTION = "Cur&ve Surface";

        public const string FXTAG = "Formula";

        /// <summary>
        /// "Formu&amp;la" makes l the access key.
        /// </summary>
        public const string FXCAPTION = "Formu&la";

        public const string QRTAG = "Query";

        /// <summary>
        /// "&amp;Query" makes Q the access key.
        /// </summary>
        public const string QRCAPTION = "&Query";

        public const string ELEMENTTAG = "Element";

        /// <summary>
        /// "E&amp;lement" makes l the access key.
        /// </summary>
        public const string ELEMENTCAPTION = "E&lement";

        public const string TEMPLATETAG = "Template";

        public const string TEMPLATECAPTION = "&Template";

        /// <summary>
        /// The tag reads "Uploader" while the caption reads "Upload Data", so tag and caption
        /// wording differ here.
        /// </summary>
        public const string UPLOADTAG = "Uploader";

        /// <summary>
        /// "&amp;Upload Data" makes U the access key.
        /// </summary>
        public const string UPLOADCAPTION = "&Upload Data";

        #region Function Group------------------------------------------------------------

        public const string QUOTETAG = "Quote";

        /// <summary>
        /// "&amp;Quote" makes Q the access key.
        /// </summary>
        public const string QUOTECAPTION = "&Quote";

        public const string DATASERIESTAG = "Data Series";

        /// <summary>
        /// "Data &amp;Series" makes S the access key.
        /// </summary>
        public const string DATASERIESCAPTION = "Data &Series";

        public const string CURVETAG = "Curve";

        /// <summary>
        /// This caption has no ampersand, so it has no access key, and its text is the same as
        /// CSTAG's value.
        /// </summary>
        public const string CURVECAPTION = "Curve Surface";

        public const string LDSUPLOADTAG = "LDSUpload";

        /// <summary>
        /// "Upload" has no ampersand, so this entry has no access key.
        /// </summary>
        public const string LDSUPLOADCAPTION = "Upload";

        #endregion

        #region Help Group-------------------------------------------------------------------

        public const string HELPTAG = "WelneDex Help";

        /// <summary>
        /// "&amp;WelneDex Help" makes W the access key.
        /// </summary>
        public const string HELPCAPTION = "&WelneDex Help";

        public const string ABOUTTAG = "About WelneDex";

        /// <summary>
        /// "&amp;About WelneDex" makes A the access key.
        /// </summary>
        public const string ABOUTCAPTION = "&About WelneDex";

        public const string UPDATESTAG = "Check for Updates";

        /// <summary>
        /// Without an ampersand, this caption is the same string as UPDATESTAG.
        /// </summary>
        public const string UPDATESCAPTION = "Check for Updates";

        public const string EMAILTAG = "Email Support";

        /// <summary>
        /// Without an ampersand, this caption is the same string as EMAILTAG.
        /// </summary>
        public const string EMAILCAPTION = "Email Support";

        #endregion

        #region BELDALORData Function group -----------------------------------------------------

        /// <summary>
        /// BELDALOR tags are identifiers without spaces or ampersands, and their captions carry no
        /// access keys.
        /// </summary>
        public const string BELDALORColDescriptionTAG = "BELDALORColDescription";

        public const string BELDALORColDescriptionCAPTION = "Column Description";

        public const string BELDALORContractMonthTAG = "BELDALORContractMonth";

        public const string BELDALORContractMonthCAPTION = "Contract Month";

        public const string BELDALORContractSizeTAG = "BELDALORContractSize";

        public const string BELDALORContractSizeCAPTION = "Contract Size";

        public const string BELDALORConvPointTAG = "BELDALORConvPoint";

        public const string BELDALORConvPointCAPTION = "Conversion Point";

        public const string BELDALORCurrencyTAG = "BELDALORCurrency";

        public const string BELDALORCurrencyCAPTION = "Currency";

        public const string BELDALORDataPointTAG = "BELDALORDataPoint";

        public const string BELDALORDataPointCAPTION = "Data Point";

        public const string BELDALORDescriptionTAG = "BELDALORDescription";

        public const string BELDALORDescriptionCAPTION = "Symbol Description";

        public const string BELDALORExpDateTAG = "BELDALORExpDate";

        public const string BELDALORExpDateCAPTION = "Expiry Date";

        public const string BELDALORExpValueTAG = "BELDALORExpValue";

        public const string BELDALORExpValueCAPTION = "Expiry Value";

        public const string BELDALORLastDateTAG = "BELDALORLastDate";

        public const string BELDALORLastDateCAPTION = "Latest Date";

        public const string BELDALORLastValueTAG = "BELDALORLastValue";

        public const string BELDALORLastValueCAPTION = "Latest Value";

        public const string BELDALORFirstDateTAG = "BELDALORFirstDate";

        public const string BELDALORFirstDateCAPTION = "Earliest Date";

        public const string BELDALORFirstNoticeTAG = "BELDALORFirstNotice";

        public const string BELDALORFirstNoticeCAPTION = "First Notice Date";

        /// <summary>
        /// The constant's name starts with LIMPATH, but its value follows the BELDALOR prefix used
        /// by the tags around it.
        /// </summary>
        public const string LIMPATHTAG = "BELDALORPath";

        public const string LIMPATHCAPTION = "Pathway";

        public const string BELDALORUnitTAG = "BELDALORUnit";

        public const string BELDALORUnitCAPTION = "Unit of Measure";

        /// <summary>
        /// Its value "RemovePath" lacks the BELDALOR prefix that the other tag values in this
        /// region carry.
        /// </summary>
        public const string BELDALORRemovePathTAG = "RemovePath";

        public const string BELDALORRemovePathCAPTION = "Remove Path";

        #endregion ------------------------------------------------------------------------

        #region Refresh&Settings Groups----------------------------------------------------

        public const string REFRESHTAG = "Refresh";

        /// <summary>
        /// "&amp;Refresh" makes R the access key.
        /// </summary>
        public const string REFRESHCAPTION = "&Refresh";

        public const string REFRESHSHEETTAG = "Refresh Sheet";

        /// <summary>
        /// This caption has no ampersand, so it has no access key and matches its tag string.
        /// </summary>
        public const string REFRESHSHEETCAPTION = "Refresh Sheet";

        public const string REFRESHALLTAG = "Refresh All";

        /// <summary>
        /// "R&amp;efresh All" makes e the access key.
        /// </summary>
        public const string REFRESHALLCAPTION = "R&efresh All";

        /// <summary>
        /// Here the ampersand is in the tag value, not in the caption.
        /// </summary>
        public const string REFRESHOPTIONTAG = "Refresh &Options";

        /// <summary>
        /// This caption has no ampersand, so Refresh Options is shown without an access key.
        /// </summary>
        public const string REFRESHOPTIONCAPTION = "Refresh Options";

        public const string CONNECTIONTAG = "Connection Settings";

        /// <summary>
        /// "&amp;Connection Settings" makes C the access key.
        /// </summary>
        public const string CONNECTIONCAPTION = "&Connection Settings";

        #endregion Refresh&Settings Groups--------------------------------------------------
    }
}
