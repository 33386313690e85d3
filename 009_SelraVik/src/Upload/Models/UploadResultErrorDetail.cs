/*
 * One row of an upload job's error or warning details, as listed in the error-details window.
 */
namespace SelraVik.Upload.Models
{
    public class UploadResultErrorDetail
    {
        public string ErrorSeverity { get; set; }
        public string ErrorMessage { get; set; }
        public string ErrorFeed { get; set; }
        public string JobDate { get; set; }
        public string JobID { get; set; }
    }
}
