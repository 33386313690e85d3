/*
 * Collects installer log lines in a static StringBuilder and later writes them to the Windows
 * event log under one fixed source. InitiateLogging must run first, because it creates the buffer
 * and resets the severity to Information. The LogProcess, LogNotification and LogException methods
 * append lines through AddToLog and may raise that severity. FinalizeLogging then writes the
 * buffer as one or more entries, all with the same severity. CheckEventLogSource registers the
 * source under the Application log in the registry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security;
using System.Text;
using Microsoft.Win32;

namespace CalledInInstaller
{
    public static class EventLogService
    {
        private const string EventApplicationLog = "Application";
        private const string EventSourceName = "Fabrikam Add-In Installer";
        /// <summary>
        /// Maximum number of characters per event entry; FinalizeLogging splits longer text into
        /// pieces of this size.
        /// </summary>
        private const int EventLogLength = 20000;
        private static StringBuilder _log;
        /// <summary>
        /// The single severity applied to every chunk at finalize time; SetEventLogEntryType keeps
        /// it at Error once it is reached.
        /// </summary>
        private static EventLogEntryType _eventLogEntryType;

        public static void InitiateLogging()
        {
            _log = new StringBuilder();
            _eventLogEntryType = EventLogEntryType.Information;
        }

        public static void FinalizeLogging()
        {
            var logText = _log.ToString();
            var i = 0;
            var lenAll = logText.Length;
            // For a 45000-character log the chunks are 20000, 20000 and 5000. An empty log gives
            // lenAll 0, so no entry is written.
            var lenChunk = Math.Min(logText.Length, EventLogLength);
            try
            {
                while (i < lenAll)
                {
                    EventLog.WriteEntry(EventSourceName, logText.Substring(i, lenChunk), _eventLogEntryType);
                    i += lenChunk;
                    // When i reaches lenAll, Substring(i) is empty, so lenChunk becomes 0 and the
                    // loop ends.
                    lenChunk = Math.Min(logText.Substring(i).Length, EventLogLength);
                }
                // The buffer is cleared only after every chunk has been written, so a failed write
                // leaves the text in place.
                _log.Clear();
            }
            catch (SecurityException) { }
            catch (Exception ex)
            {
                // The failure entry records how far writing got (i), the total length and the
                // current chunk length, which shows which chunk failed.
                var errorLog = new StringBuilder();
                errorLog.AppendLine("Log write failed.")
                    .AppendLine(String.Format("Index = {0}, logLength = {1}, chunkLength = {2}.", i, lenAll, lenChunk))
                    .AppendLine(ex.Message).AppendLine(ex.StackTrace);
                EventLog.WriteEntry(EventSourceName, errorLog.ToString(), EventLogEntryType.Error);
            }
        }

        public static void LogProcess(string method, bool begin)
        {
            var line = String.Format("{0} Process {1}.", begin ? "Beginning" : "Ending", method);
            // A begin line is preceded by a blank line and an end line is followed by one, so each
            // process block is set apart.
            if(begin){AddToLog(string.Empty);}
            AddToLog(line);
            if (!begin) { AddToLog(string.Empty); }
        }

        public static void LogNotification(string method, string message, EventLogEntryType entryType = EventLogEntryType.Information)
        {
            AddToLog(String.Format("{0}: {1}", method, message));
            SetEventLogEntryType(entryType);
        }

        public static void LogNotification(string method, string message, IList<string> messageList, EventLogEntryType entryType = EventLogEntryType.Information)
        {
            var input = new StringBuilder();
            input.Append(message);
            if (messageList == null)
            {
                // "null" is appended directly after the message without a separator; list items
                // are joined with single spaces.
                input.Append("null");
            }
            else
            {
                input.Append(String.Join(" ", messageList));
            }
            LogNotification(method, input.ToString(), entryType);
        }

        public static void LogNotification(string method, string message, IList<RegistryKey> registryKeys,
            EventLogEntryType entryType = EventLogEntryType.Information)
        {
            var input = new StringBuilder();
            input.Append(message);
            if (registryKeys == null)
            {
                input.AppendLine("null");
            }
            else
            {
                foreach (var registryKey in registryKeys)
                {
                    // Each key name goes on its own line, and null entries are shown as "null".
                    input.AppendLine(registryKey == null ? "null" : registryKey.Name);
                }
            }
            LogNotification(method, input.ToString(), entryType);
        }

        public static void LogException(string method, Exception exception, string additionalInfo = null, 
            EventLogEntryType eventLogEntryType = EventLogEntryType.Error)
        {
            var input = new StringBuilder();
            // Message and stack trace come from the innermost exception, while the first line
            // names the outer exception's type.
            var baseEx = exception.GetBaseException();
            input.AppendLine(String.Format("{0} failed with exception {1}.", method, exception.GetType()))
                .AppendLine(String.Format("Base exception: {0}.", baseEx.GetType()))
                .AppendLine(String.Format("Message: {0}.", baseEx.Message))
                .AppendLine(String.Format("Stack trace: {0}.", baseEx.StackTrace));
            if (additionalInfo != null)
            {
                input.AppendLine(additionalInfo);                
            }
            AddToLog(input.ToString()); AddToLog(string.Empty);
            SetEventLogEntryType(eventLogEntryType);
        }

        public static void CheckEventLogSource()
        {
            var key = new StringBuilder();
            key.Append(@"SYSTEM\CurrentControlSet\Services\EventLog\")
                .Append(EventApplicationLog).Append(@"\").Append(EventSourceName);
            try
            {
                // Opens the source key writable, or creates it if it is absent. Registry
                // permission errors are caught below, which leaves the source unregistered.
                var regKey = Registry.LocalMachine.OpenSubKey(key.ToString(), true) ?? Registry.LocalMachine.CreateSubKey(key.ToString());
                if (regKey != null)
                    regKey.SetValue("EventMessageFile", 
                        @"C:\Windows\Microsoft.NET\Framework\v4.0.30319\EventLogMessages.dll", 
                        RegistryValueKind.String);
            }
            catch (SecurityException) { }
            catch (UnauthorizedAccessException) { }
        }

        private static void AddToLog(string appendString)
        {
            _log.AppendLine(appendString);
        }

        private static void SetEventLogEntryType(EventLogEntryType eventLogEntryType)
        {
            // Error cannot be lowered by later calls, but Warning can still be replaced by a later
            // Information call.
            if (_eventLogEntryType == EventLogEntryType.Error) { return; }
            _eventLogEntryType = eventLogEntryType;
        }
    }
}
