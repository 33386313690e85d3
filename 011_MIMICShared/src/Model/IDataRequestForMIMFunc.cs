using NetOffice.ExcelApi;

namespace MIMICShared.Model
{
    /// <summary>
    /// Interface for LI, BELDALOR functions.
    /// </summary>
    public interface IDataRequestForMIMFunc
    {
        /// <summary>
        /// Gets or sets the relation.
        /// </summary>
        RelationItem Relation { get; set; }

        /// <summary>
        /// Gets or sets the name of the relation.
        /// </summary>
        string RelationName { get; set; }

        /// <summary>
        /// Gets the formula cell.
        /// </summary>
        Range FormulaCell { get; }

        /// <summary>
        /// Gets or sets the original string for the formula.
        /// </summary>
        string OriginalFormulaString { get; set; }
    }
}
