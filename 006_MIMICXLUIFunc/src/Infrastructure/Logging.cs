/*
 * Writes a message to the Windows Application event log under the MIMICAddin source, registering
 * that source first when it is absent.
 */
using System;
using System.Diagnostics;
using MIMICShared;

namespace MIMICXLUIFunc.Infrastructure
{
    public class Logging
    {

        /// <summary>
        /// Write message to event log
        /// </summary>
        public static void WriteToEventLog(string s)
        {
            try
            {
                if (!EventLog.SourceExists("MIMICAddin"))
                {
                    // Registering a source usually needs administrative rights; if this throws,
                    // the catch below passes the error to Helper.LogError instead of propagating
                    // it.
                    EventLog.CreateEventSource("MIMICAddin", "Application");
                }

                var evLog = new EventLog {Source = "MIMICAddin"};
                evLog.WriteEntry(s);
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
            }
        }
    }
}
