/*
 * Holds the marketplace login used for uploads. SetCredentials asks the credentials service for a
 * user name and password and stores them as Email and Password on success; otherwise it shows an
 * error box and leaves the stored values unchanged.
 */
using SelraVik.Upload.Views;
using System.Windows.Forms;

namespace SelraVik.Upload.Models
{
    public class MarketPlaceUploadModel
    {
        public string Email { get; set; }
        public string Password { get; set; }

        public void SetCredentials()
        {
            string UserName = string.Empty;
            // This local shadows the Password property, which is why the assignment below uses
            // this.Password.
            string Password = string.Empty;
            bool connSuccess = false;

            // ***** CALL MARKETPLACE CREDENTIALS LOGON SERVICE *****
            TORNERO.MarketPlace.Credentials.SetCredentials(ref UserName, ref Password, ref connSuccess, false);
            if (connSuccess)
            {
                Email = UserName;
                this.Password = Password;
                return;
            }
            // *****   DEFAULT TO RENEW LOGON  *****
            MessageBox.Show("Error connecting to server. Please use the Login button to provide your credentials.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
