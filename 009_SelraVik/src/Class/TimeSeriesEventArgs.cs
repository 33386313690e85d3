/*
 * Event arguments carrying an integer request id, which is set by the constructor and read-only
 * from outside the class.
 */
using System;

namespace SelraVik.Class
{
    public class TimeSeriesEventArgs : EventArgs
    {
        public int RequestId { get; private set; }

        public TimeSeriesEventArgs(int requestId)
        {
            RequestId = requestId;
        }
    }
}
