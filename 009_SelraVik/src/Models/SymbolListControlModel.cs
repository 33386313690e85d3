using MIMICShared.Model;
using System.Collections.Generic;
using System.Linq;

namespace SelraVik.Models
{
    /// <summary>
    /// Model for symbol list control.
    /// </summary>
    public class SymbolListControlModel : ModelBase
    {
        /// <summary>
        /// Email of the mic credential
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// password of the mic credential
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Indicates whether the symbol list control is enabled: available when the feed status is ready.
        /// </summary>
        public bool SymbolListControlEnabled { get; set; }

        /// <summary>
        /// Indicates whether the symbol list has Feed column for profile data preview.
        /// </summary>
        public bool SymbolListHasFeedColumn { get; set; }

        /// <summary>
        /// Description text for the symbol column.
        /// </summary>
        public string SymbolColumnDescription { get; set; }
        
        /// <summary>
        /// Symbol List status is  in loading data process
        /// </summary>
        public bool IsLoadingSymbols { get; set; }

        /// <summary>
        /// Current symbol list page number
        /// </summary>
        public int Page { get; set; }

        /// <summary>
        /// Page number typed by the user to jump to; kept as text, so it may not parse as a number.
        /// </summary>
        public string GoToPage { get; set; }

        /// <summary>
        /// Count of baskets shown with the symbol list.
        /// </summary>
        public int NumberofBasket { get; set; }
        /// <summary>
        /// Selected row item from the symbol list
        /// </summary>
        public SymbolListControlRow SymbolListSelectedRow { get; set; }
    }
}
