/*
 * Two state holders for the favorite and history root lists. Each keeps the email and password
 * given to its public constructor, along with the current selection: a FavoriteSymbol or a
 * RootObj. The private parameterless constructors keep outside code on the credential
 * constructors.
 */
using WPF = MIMICWPFLib;

namespace SelraVik.Models
{
    public class FavoriteRootListControlModel
    {
        private FavoriteRootListControlModel() { }

        public FavoriteRootListControlModel(string email, string password)
        {
            Email = email;
            Password = password;
        }

        public string Email { get; set; }
        public string Password { get; set; }
        public FavoriteSymbol FavoriteSymbolSelected { get; set; }
    }

    public class HistoryRootListControlModel
    {
        private HistoryRootListControlModel() { }

        public HistoryRootListControlModel(string email, string password)
        {
            Email = email;
            Password = password;
        }

        public string Email { get; set; }
        public string Password { get; set; }
        public RootObj HistorySymbolSelected { get; set; }
    }

}
