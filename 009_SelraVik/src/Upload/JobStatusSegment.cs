using System;
using System.Globalization;

namespace SelraVik.Upload
{
    /// <summary>
    /// One entry of an upload job's log, as the logs service returns it (filled by Newtonsoft.Json
    /// from the property names).
    /// </summary>
    public class JobStatusSegment
    {
        public string type { get; set; }
        public string message { get; set; }
        /// <summary>
        /// ISO 8601 time of the entry; without a zone it counts as UTC.
        /// </summary>
        public string timestamp { get; set; }

        /// <summary>
        /// The entry time in UTC, or the current UTC time when the service sent none or an
        /// unreadable one.
        /// </summary>
        public DateTime GetLogDateTime()
        {
            DateTime logTime;
            if (!string.IsNullOrWhiteSpace(timestamp) &&
                DateTime.TryParse(timestamp, CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out logTime))
            {
                return logTime;
            }
            return DateTime.UtcNow;
        }
    }
}
