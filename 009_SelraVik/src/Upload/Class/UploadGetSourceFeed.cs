/*
 * Subclasses GetSourceFeed for the upload view. The constructor copies the email and password from
 * the caller's model at creation time, and the UpdateResults override passes the feed name back to
 * that caller's RetrieveFeedListComplete.
 */
using SelraVik.Upload.ViewModels;
using SelraVik.Views;
using System.Windows;
using SelraVik.Services;

namespace SelraVik.Upload.Class
{
    public class UploadGetSourceFeed : GetSourceFeed
    {
        MarketPlaceUploadViewModel caller;

        public UploadGetSourceFeed(string feedName, MarketPlaceUploadViewModel caller)
        {
            this.caller = caller;
            this.feedName = feedName;
            Email = caller.Model.Email;
            Password = caller.Model.Password;
        }

        protected override void UpdateResults()
        {
            this.caller.RetrieveFeedListComplete(feedName);
        }
    }
}
