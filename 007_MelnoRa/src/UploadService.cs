using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using MelnoRa.Data;
using MIMICShared.Services;
using Unity;
using Utilities;

namespace MelnoRa
{
    /// <summary>
    /// The upload host's jobs service, at the host of UploaderHostURL.txt
    /// (ServiceSetting.ConnectionString4Upload), with the default connection's login:
    /// POST {host}/rs/api/jobs?parser={parser} with the ExcelData XML creates a job and answers it
    /// (&lt;job&gt;&lt;id&gt;..&lt;/id&gt;..&lt;/job&gt;); GET {host}/rs/api/jobs answers the job list (&lt;jobs&gt;&lt;job&gt;..);
    /// GET {host}/rs/api/parsers answers the parsers (&lt;configs&gt;&lt;config&gt;name&lt;/config&gt;..).
    /// A failed call gives its message in ExceptionMsg (and "-1" as the job id of an upload).
    /// </summary>
    public class UploadService : ServiceBase
    {
        public const string JobsPath = "/jobs";
        public const string ParsersPath = "/parsers";

        private static readonly XmlSerializer ExcelDataSerializer = new XmlSerializer(typeof(ExcelData));
        private static UploadService _instance;

        private UploadService(ServiceSetting settings)
            : base(settings)
        {
        }

        public static UploadService Instance
        {
            get { return _instance ?? (_instance = new UploadService(UnityUtils.UnityContainer.Resolve<ServiceSetting>())); }
        }

        public ServiceSetting Settings
        {
            get { return ServiceSetting; }
        }

        private string ServiceUrl(string path)
        {
            return Settings.ConnectionString4Upload + ServiceSetting.baseURI + path;
        }

        public UploaderWebServiceResult UploadData(ExcelData data, string parser)
        {
            try
            {
                var xml = new StringWriter();
                using (var writer = XmlWriter.Create(xml, new XmlWriterSettings { OmitXmlDeclaration = true }))
                {
                    ExcelDataSerializer.Serialize(writer, data);
                }
                using (var client = GetWebClientWithHeaderProxy("text/xml"))
                {
                    string reply = client.UploadString(ServiceUrl(JobsPath) + "?parser=" + Uri.EscapeDataString(parser), "POST", xml.ToString());
                    var doc = new XmlDocument();
                    doc.LoadXml(reply);
                    int id = CommonUtils.GetIntValue(doc.SelectSingleNode("//job/id"), Job.NoId);
                    return new UploaderWebServiceResult(id.ToString(AddinConstants.MIMIC_FORMATPROVIDER), id == Job.NoId ? "No job was created" : string.Empty);
                }
            }
            catch (Exception ex)
            {
                return new UploaderWebServiceResult(Job.NoId.ToString(AddinConstants.MIMIC_FORMATPROVIDER), GetResult(ex, false).errormsg);
            }
        }

        public UploaderWebServiceResult GetAllJobs()
        {
            return Get(JobsPath);
        }

        public UploaderWebServiceResult GetParsers()
        {
            return Get(ParsersPath);
        }

        private UploaderWebServiceResult Get(string path)
        {
            try
            {
                using (var client = GetWebClientWithHeaderProxy("text/xml"))
                {
                    return new UploaderWebServiceResult(client.DownloadString(ServiceUrl(path)), string.Empty);
                }
            }
            catch (Exception ex)
            {
                return new UploaderWebServiceResult(string.Empty, GetResult(ex, false).errormsg);
            }
        }
    }
}
