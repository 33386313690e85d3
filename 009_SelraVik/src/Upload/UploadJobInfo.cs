/*
 * Holds the JSON reply to a feed upload: the server's job id and a feed list.
 */
using System.Collections.Generic;

namespace SelraVik.Upload
{
    public class UploadJobInfo
    {
        public List<string> feedList { get; set; }
        public string jobId { get; set; }
        public UploadJobInfo() { }
    }
}
