/*
 * Wraps one FormulaJSQueryItem, which stays null until assigned.
 */
using DevExpress.Xpf.LayoutControl;

namespace SelraVik.Models
{
    public class ShowQueryModel
    {
        public FormulaJSQueryItem JSQueryItem { get; set; }
    }
}
