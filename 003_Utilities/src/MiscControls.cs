/*
 * Enumerations used across the library. Each member's value is implicit, counting from zero in
 * declaration order, so inserting a member renumbers every later one wherever the numbers are
 * stored or compared.
 */
namespace Utilities
{
    public enum ReadType
    {
        XMLReader,
        Stream,
        XmlDoc,
        XDoc,
        /// <summary>
        /// The file is read whole as an XDocument and handed to ReadasXDoc (VelteroConfig reads
        /// element attribute values that way).
        /// </summary>
        ElementAttributeValue
    }

    public enum RetType
    {
        B2P,
        B2B,
        INCOME,
        MARKET,
        O2B,
        POST_TAX,
        PRICE,
        TOTAL,
        GROSS,
        NET,
        INVESTOR,
        CUM_FAIR,
        UNWEIGHTED_NAV,
        POST_TAX_UNWEIGHTED_NAV,
        UNWEIGHTED_PRICE,
        WEIGHTED_NAV,
        WEIGHTED_PRICE,
        PRICE_AUS_ONLY,
        WEIGHTED_CUM_FAIR_NAV,
        WEIGHTED_MARKET,
        WEIGHTED_TOTAL,
        CUM_FAIR_NAV,
        /// <summary>
        /// NONE is 22, not zero, so an unassigned RetType defaults to B2P.
        /// </summary>
        NONE,
        MTR,
        RT_WEEKLY,
        RT_WEEK_TO_DATE,
        RT_MONTH_TO_DATE,
        RT_MONTHLY
    }

    public enum DPDisplayType
    {
        None,
        MultipleListAll,
        PopupNarrative,
        CimTextLine,
        EmailTextLine,
        RelatedNotes
    }

    public enum CurrencyType
    {
        /// <summary>
        /// The default CurrencyType is Inanition (0); NONE is 3.
        /// </summary>
        Inanition,
        Return,
        Price,
        NONE,
        REL01D,
        STAT07D,
        CUR01D,
    };

    public enum SecurityType
    {
        Fund_Type,
        Stock_Type,
        Bond_Type,
        Default_Type,
    }

    public enum MPDialogType
    {
        Series,
        Curve,
        Upload,
        TimeSeries,
        /// <summary>
        /// CURVE is a separate value (4) from Curve (1), not an alias.
        /// </summary>
        CURVE,
        Dialog
    }
}
