/*
 * Holds the outcome of a web call: the response text, the HTTP status code or -1, and an error
 * message.
 */
using System;

namespace MIMICShared.Services
{
    public class WebServiceResult
    {
        public WebServiceResult(string result, Int32 errorcode, String errormessage)
        {
            this.Result = result;
            this.Status = errorcode;
            this.errormsg = errormessage;
        }

        public string Result
        {
            get;
            set;
        }

        public Int32 Status
        {
            get;
            set;
        }

        public string errormsg
        {
            get;
            set;
        }
        public bool IsSuccess
        {
            get
            {
                // GetResult uses -1 for the success default, so any real HTTP status code counts
                // as failure here.
                return (Status < 0);
            }
        }
    }   

}
