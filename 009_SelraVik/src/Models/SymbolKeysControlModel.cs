using MIMICShared.Model;
using System.Collections.Generic;

namespace SelraVik.Models
{
    /// <summary>
    /// all the data in the symbolkeys sections
    /// </summary>
    public class SymbolKeysControlModel : ModelBase
    {
        /// <summary>
        /// Get all the symbolKeys control (group-group textbox and text/combo adding button etc)
        /// </summary>
        public List<SymbolKeyControlModel> SymbolKeyControlModels { get; set; }

        /// <summary>
        /// Determines whether the symbol keys control part should be enabled: available when the feed is status is ready.
        /// </summary>
        public bool SymbolKeysControlEnabled { get; set; }
    }
}
