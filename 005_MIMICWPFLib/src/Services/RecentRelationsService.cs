namespace MIMICWPFLib.Services
{
    #region Using Directives

    using System;
    using System.IO;
    using System.Net;
    using System.Xml;
    using System.Xml.Serialization;

    using MIMICShared;
    using MIMICShared.Model;
    using MIMICShared.Services;

    using Unity;

    using Utilities;

    #endregion

    /// <summary>
    ///     The RecentRelationsService class retreives the list of recently retreived relations by the user. It is also used to
    ///     save back this list to the server.
    /// </summary>
    public class RecentRelationsService : ServiceBase, IRecentRelations
    {
        #region Static Fields
        /// <summary>
        /// Formatted with the connection string and username, so Read and Save use the same
        /// per-user address.
        /// </summary>
        public static readonly string RECENTRELS = AddinConstants.FSURL + "RecentRelations";
        #endregion

        #region Fields

        /// <summary>
        ///     The unity container instance that is required to create instances of requested objects.
        /// </summary>
        private IUnityContainer container;

        private XmlSerializer serializer;
        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="container">
        /// The unity container with relevant type registration and mapping.
        /// </param>
        public RecentRelationsService(IUnityContainer container, ServiceSetting serviceSetting) : base(serviceSetting)
        {
            this.container = container;
            // Built once per instance and reused by both Read and Save, since constructing an
            // XmlSerializer is costly.
            this.serializer = new XmlSerializer(typeof(RelationItemCollection<RelationItem>));
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The save.
        /// </summary>
        /// <param name="recentRelationsProfile">
        /// The recent relations profile.
        /// </param>
        /// <param name="completeCallback">
        /// The complete callback.
        /// </param>
        public void Save(RelationItemCollection<RelationItem> recentRelationsProfile, Action<WebServiceResult> completeCallback)
        {
            var uri = string.Format(RECENTRELS, ServiceSetting.ConnectionString, ServiceSetting.username);

            WebClient client = this.GetWebClientWithHeaderProxy("text/xml");

            client.UploadStringCompleted += (sender, e) =>
            {
                WebServiceResult result = this.GetResult(e);
                completeCallback(result);
            };

            // Serialization runs before the upload starts, so a serializer exception reaches the
            // caller directly. Save has no try block, unlike Read.
            client.UploadStringAsync(new Uri(uri), "POST", this.SerializeRelations(recentRelationsProfile));
        }

        /// <summary>
        ///     The read.
        /// </summary>
        /// <param name="completeCallback">
        ///     The complete call back.
        /// </param>
        public void Read(Action<RelationItemCollection<RelationItem>, WebServiceResult> completeCallback)
        {
            // On an error result, the callback receives a null collection with the result. If
            // deserialization throws, the exception is logged and the callback is not called.
            try
            {
                var uri = string.Format(RECENTRELS, ServiceSetting.ConnectionString, ServiceSetting.username);

                WebClient client = this.GetWebClientWithHeaderProxy("text/xml");
                
                client.DownloadStringCompleted += (sender, e) =>
                {
                    try
                    {
                        WebServiceResult result = this.GetResult(e);
                        RelationItemCollection<RelationItem> recentRelations = null;

                        if (string.IsNullOrEmpty(result.errormsg))
                        {
                            using (var reader = new StringReader(e.Result))
                            {
                                recentRelations = this.serializer.Deserialize(XmlReader.Create(reader))
                                                      as RelationItemCollection<RelationItem>;
                            }
                        }

                        completeCallback(recentRelations, result);
                    }
                    catch (Exception exc)
                    {
                        Helper.LogError(exc);
                    }
                };

                // The second argument is the user token passed to the completion event, not the
                // HTTP method, so the request uses WebClient's default method.
                client.DownloadStringAsync(new Uri(uri), "GET");
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
            }
        }
        #endregion

        #region Methods
        private string SerializeRelations(RelationItemCollection<RelationItem> items)
        {
            using (MemoryStream ms = new MemoryStream())
            using (StreamReader sr = new StreamReader(ms))
            {
                this.serializer.Serialize(ms, items);
                // Rewinding is required. Without it the reader starts at the end and ReadToEnd
                // returns an empty string.
                ms.Seek(0, SeekOrigin.Begin);

                return sr.ReadToEnd();
            }
        }

        #endregion
    }
}
