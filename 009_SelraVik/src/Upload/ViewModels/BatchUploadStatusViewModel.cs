/*
 * Holds the user's email and password for the batch upload status window. It starts or stops the
 * status-checking task that CheckUploadStatusTask.GetInstance returns for those credentials.
 */
using DevExpress.Xpf.Grid;
using DevExpress.Mvvm;
using SelraVik.Utils;
using SelraVik.Class;
using System.Windows;
using SelraVik.Upload.Models;

namespace SelraVik.Upload.ViewModels
{
    public class BatchUploadStatusViewModel : ViewModelBase
    {
        public string Email { get; set; }
        public string Password { get; set; }

        private BatchUploadStatusViewModel()
        {
        }

        public BatchUploadStatusViewModel(string email, string password)
        {
            Email = email;
            Password = password;
        }

        /// <summary>
        /// Both methods look the task up again with the current credentials rather than keeping a
        /// reference to it.
        /// </summary>
        public void StartCheckUploadStatusTask()
        {
            CheckUploadStatusTask.GetInstance(Email, Password).StartTask();
        }

        public void StopCheckUploadStatusTask()
        {
            CheckUploadStatusTask.GetInstance(Email, Password).StopTask();
        }
    }
}
