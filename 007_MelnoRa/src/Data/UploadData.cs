/*
 * Bundles one upload request for UploadTask: the ExcelData to send, the parser name, whether the
 * user wants a notice when the job finishes, and a SynchronizationContext. The background worker
 * copies the notice flag and the context onto the service result.
 */
using System.Threading;

namespace MelnoRa.Data
{
    public class UploadData
    {
        private ExcelData uploadContent;
        private string parsername;
        private bool notify;
        /// <summary>
        /// Not set by the constructor. Assign it through Context before calling upload if the
        /// result should carry one.
        /// </summary>
        private SynchronizationContext context;

        public UploadData(ExcelData content, string _parser, bool notifyUser)
        {
            uploadContent = content;
            parsername = _parser;
            // Decides whether the created job is polled until it finishes.
            notify = notifyUser;
        }

        public bool Notify
        {
            get { return notify; }
            set { notify = value; }
        }

        public string Parsername
        {
            get { return parsername; }
            set { parsername = value; }
        }

        public ExcelData UploadContent
        {
            get { return uploadContent; }
            set { uploadContent = value; }
        }

        public SynchronizationContext Context
        {
            get { return context; }
            set { context = value; }
        }

    }
}
