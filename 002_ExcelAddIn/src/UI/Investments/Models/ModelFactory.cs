/*
 * Turns a ViewType into a newly constructed options model. Each listed view type maps to one model
 * class, and any other ViewType gives null, so callers must handle a null result.
 */
namespace ExcelAddIn.UI.Investments.Models
{
    class ModelFactory
    {
        public static CommonOptions CreateModel(ViewType viewType)
        {
            CommonOptions option = null;
            // AccountDPTS and SecurityOwnership are both SecurityDPTS subclasses, so they share
            // that base behaviour.
            switch (viewType)
            {
                case ViewType.Account_DPTS:
                    option = new AccountDPTS();
                    break;
                case ViewType.Account_Holding:
                    option = new AccountHolding();
                    break;
                case ViewType.Security_DPTS:
                    option = new SecurityDPTS();
                    break;
                case ViewType.Security_Holding:
                    option = new SecurityHolding();
                    break;
                case ViewType.Security_Identifier:
                    option = new SecurityIdentifier();
                    break;
                case ViewType.Security_Ownership:
                    option = new SecurityOwnership();
                    break;
            }
            return option;
        }
    }
}
