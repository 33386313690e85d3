/*
 * Posts one zipped feed file to a server endpoint and reports the job the server creates for it.
 * The constructor stores the target URI, file path, feed name, credentials and any error or
 * warning text already known. Query uploads only when that error text is blank. UpdateResults then
 * hands an UploadResultInfo to the shared UploadStatusViewModel, built from the returned job id,
 * the error and the warning. uploadJobInfo is the state the two steps share.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using MIMICShared;
using Utilities;
using SelraVik.Models;
using SelraVik.Utils;
using SelraVik.Class;
using EvdaNex.RTD;

using System.Windows;

using Newtonsoft.Json;
using System.IO;
using SelraVik.Upload.Models;
using SelraVik.Upload.ViewModels;

namespace SelraVik.Upload
{
    public class UploadFeedData : QueryBase
    {
        protected ResultState _state;

        private string Uri { get; set; }
        private string ZipFile { get; set; }
        private string ZipFileNoPath { get; set; }

        private string UploadFeed { get; set; }
        private string Email { get; set; }
        private string Password { get; set; }

        private string error { get; set; }
        private string warning { get; set; }


        private List<UploadResultErrorDetail> errors = new List<UploadResultErrorDetail>();

        private UploadFeedData()
            : base(false, true, null)
        {
        }

        public UploadFeedData(string feed, string uri, string zipFile, string zipFileNoPath, string email, string password, string error="", string warning="") :
            base(false, true, null)
        {
            this.Uri = uri;
            this.ZipFile = zipFile;
            this.ZipFileNoPath = zipFileNoPath;
            this.UploadFeed = feed;
            this.error = error;
            this.warning = warning;
            this.Email = email;
            this.Password = password;

            // Seeded empty so AddJobStatus can read jobId even when no upload ran or the upload
            // threw; jobId is then null.
            this.uploadJobInfo = new UploadJobInfo();
        }

        private UploadJobInfo uploadJobInfo { get; set; }

        /// <summary>
        /// Reads the whole zip file into memory and sends it as the body of one POST to Uri. The
        /// request carries network credentials, an Authorization header from RTDHelper, an optional
        /// User-Agent and a proxy when Helper decides one is needed. The UTF-8 JSON reply is
        /// deserialized into UploadJobInfo. An exception from reading the file, the request or
        /// parsing is logged and leaves uploadJobInfo as it was.
        /// </summary>
        private void UploadData()
        {
            try
            {
                TimeoutWebClient wc = new TimeoutWebClient();
                if (GlobalSettingsUtils.SendUserAgent)
                {
                    wc.Headers.Add("User-Agent", Helper.GetUserAgent());
                }
                wc.Credentials = new NetworkCredential(Email, Password);
                Helper.SetProxyIfNeededForLds(wc, new Uri(Uri));
                wc.Headers.Add("Authorization", RTDHelper.GetAuthHeader(Email, Password));
                wc.Headers.Add("Accept", "application/json");
                wc.Headers.Add("Content-Encoding", "UTF-8");

                byte[] myDataBuffer = File.ReadAllBytes(ZipFile);
                byte[] responseArray = wc.UploadData(new Uri(Uri), "POST", myDataBuffer);
                string resultString = System.Text.Encoding.UTF8.GetString(responseArray);

                uploadJobInfo = (UploadJobInfo)JsonConvert.DeserializeObject(resultString, typeof(UploadJobInfo));
            }
            catch (Exception exc)
            {
                Helper.LogError(exc);
            }
        }

        protected override void Query()
        {
            // A non-blank error means no request is made, but UpdateResults still reports that
            // error with a null job id.
            if (!string.IsNullOrWhiteSpace(this.error))
            {
                return;
            }

            UploadData();
        }

        protected override void UpdateResults()
        {
            AddJobStatus();
        }

        private void AddJobStatus()
        {
            UploadResultInfo result = new UploadResultInfo(uploadJobInfo.jobId, error, warning);
            // JobFeed is what UploadStatusChecker later uses to clear this feed's caches when the
            // job succeeds.
            result.JobFeed = UploadFeed;
            UploadStatusViewModel.GetInstance().AddUploadResult(result);
        }
    }
}
