/*
 * Runs a relation search against the configured server and hands the parsed matches to a callback.
 * BeginSearch builds the query URL and starts an asynchronous download. When the download
 * completes, BuildRelations turns the XML reply into RelationItem objects. A failed download or
 * unparsable XML gives an empty list rather than an exception, so the callback still gets a
 * result.
 */
namespace MIMICWPFLib.Services
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Xml;

    using MIMICShared.Model;
    using MIMICShared.Services;

    public class SearchService : ISearchService
    {
        private ServiceSetting serviceSettings;
        public SearchService(ServiceSetting serviceSettings)
        {
            this.serviceSettings = serviceSettings;
        }

        public void BeginSearch(string searchString, Action<IEnumerable<RelationItem>> SearchCompleteCallback, int maxSearchResults)
        {
            // The search text is escaped with Uri.EscapeDataString so spaces, ampersands and
            // similar characters cannot break the query string; maxSearchResults is inserted
            // unchanged.
            var uri =
                string.Format(
                              "{0}/rs/api/search/indices/search?search={1}&max_results={2}&rel_p=true&desc_p=true&parent_p=true&type=NOT_CATEGORY",
                              this.serviceSettings.ConnectionString,
                              Uri.EscapeDataString(searchString),
                              maxSearchResults);

            // SearchService does not derive from ServiceBase, so it takes the client from
            // ServiceBase's helper and passes its own settings.
            WebClient client = ServiceBase.GetWebClientWithHeaderProxy(string.Empty, this.serviceSettings);

            // The callback gets whatever BuildRelations returns, whether the download succeeded or
            // failed.
            client.DownloadStringCompleted += (sender, e) =>
                SearchCompleteCallback(BuildRelations(e));

            client.DownloadStringAsync(new Uri(uri));
        }

        private IEnumerable<RelationItem> BuildRelations(System.Net.DownloadStringCompletedEventArgs e)
        {
            // Reading e.Result after an error would throw, so a failed download returns an empty
            // list first.
            if (e.Error != null)
            {
                return new List<RelationItem>();
            }

            var results = new XmlDocument();
            try
            {
                results.LoadXml(e.Result);
            }
            catch (XmlException)
            {
                // Malformed XML also yields an empty list, which the callback cannot tell apart
                // from a search with no matches.
                return new List<RelationItem>();
            }

            // Expects a searchList root with relation elements, kept in document order. A missing
            // name, description or parent element becomes an empty string.
            XmlNodeList relationList = results.SelectNodes("/searchList/relation");
            var relationItems = new List<RelationItem>();
            foreach (XmlNode node in relationList)
            {
                XmlNode nameNode = node.SelectSingleNode("name");
                string name = nameNode != null ? nameNode.InnerText : string.Empty;
                XmlNode descriptionNode = node.SelectSingleNode("description");
                string description = descriptionNode != null ? descriptionNode.InnerText : string.Empty;
                XmlNode parentNode = node.SelectSingleNode("parent");
                string parent = string.Empty;
                if (parentNode != null)
                {
                    parent = parentNode.InnerText;
                }

                relationItems.Add(new RelationItem(name, description, parent));
            }

            return relationItems;
        }
    }
}
