/*
 * Lists seven views, covering security, account and economic data; Security_DPTS is zero and so is
 * the default.
 */
namespace ExcelAddIn.UI.Investments.Models
{
    public enum ViewType
    {
        Security_DPTS,
        Security_Holding,
        Security_Ownership,
        Security_Identifier,
        Account_DPTS,
        Account_Holding,
        EconomicData
    }

}
