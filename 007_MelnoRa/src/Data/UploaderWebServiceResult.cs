using System.Threading;

namespace MelnoRa.Data
{
    /// <summary>
    /// What a call of the upload host gave: the reply (a job id for an upload, else the XML) or,
    /// when the call failed, the message of the failure. Context and NotifyUser carry the
    /// upload's own data on to the completion handler.
    /// </summary>
    public class UploaderWebServiceResult
    {
        public UploaderWebServiceResult(string result, string exceptionMsg)
        {
            Result = result;
            ExceptionMsg = exceptionMsg;
        }

        public string Result { get; set; }

        public string ExceptionMsg { get; set; }

        public SynchronizationContext Context { get; set; }

        public bool NotifyUser { get; set; }
    }
}
