using System;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using Microsoft.Practices.Composite.Events;
using MIMICShared.Model;
using MIMICShared.Services;
using MIMICXLUIFunc.Models;
using Unity;

namespace MIMICXLUIFunc.Infrastructure
{
    /// <summary>
    /// Runs the query of one formula cell on a worker thread: posts the DataRequest XML
    /// (IDataRequest.BuildQueryString) to POST {host}/rs/api/query of the default connection,
    /// reads the DataRequestResponse XML it answers, hands it to the finish handler and then
    /// publishes DataQueryJobComplete. A failed call gives a FAILED response carrying the
    /// server's or the network's message.
    /// </summary>
    public class DataQueryJob : ServiceBase
    {
        public const string QueryPath = "/query";

        private static readonly XmlSerializer ResponseSerializer = new XmlSerializer(typeof(DataRequestResponse));

        private readonly IUnityContainer _container;
        private readonly Action<DataRequestResponse> _finished;

        public DataQueryJob(IUnityContainer container, string queryString, Action<DataRequestResponse> finished, IDataRequest request)
            : base(container.Resolve<ServiceSetting>())
        {
            _container = container;
            _finished = finished;
            QueryString = queryString;
            Request = request;
            ThreadPool.QueueUserWorkItem(state => Run());
        }

        public string QueryString { get; private set; }
        public IDataRequest Request { get; private set; }

        private void Run()
        {
            DataRequestResponse response = Query();
            if (_finished != null)
            {
                _finished(response);
            }
            _container.Resolve<IEventAggregator>().GetEvent<DataQueryJobComplete>().Publish(response);
        }

        private DataRequestResponse Query()
        {
            try
            {
                using (var client = GetWebClientWithHeaderProxy("text/xml"))
                {
                    string reply = client.UploadString(new Uri(ServiceSetting.ConnectionStringForTest + QueryPath), "POST", QueryString);
                    using (var reader = new StringReader(reply))
                    {
                        return (DataRequestResponse)ResponseSerializer.Deserialize(reader);
                    }
                }
            }
            catch (Exception ex)
            {
                return new DataRequestResponse { status = Status.FAILED, statusMsg = GetResult(ex, false).errormsg };
            }
        }
    }
}
