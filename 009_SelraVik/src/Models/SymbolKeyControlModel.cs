using MIMICShared.Model;

namespace SelraVik.Models
{
    /// <summary>
    /// indicate all the symbol key/value pairs with dropdown combo and text box (list of control classes)
    /// </summary>
    public class SymbolKeyControlModel : ModelBase
    {
        /// <summary>
        /// get the symbol key name
        /// </summary>
        public string SymbolKeyName { get; set; }

        /// <summary>
        /// The userinput key value which is applied as filtering to the symbollist grid
        /// </summary>
        public string SymbolFilter { get; set; }
    }
}
