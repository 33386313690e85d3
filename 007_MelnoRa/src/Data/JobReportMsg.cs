using System.Reflection;

namespace MelnoRa.Data
{
    /// <summary>
    /// The seveirity of a job report message
    /// </summary>
    public enum JobReportMsgSeverity
    {
        //INFO=0, WARN=1, ERROR=2  According to the value of enumeration
        [System.ComponentModel.Description("INFO")]
        INFO, [System.ComponentModel.Description("WARN")]
        WARN, [System.ComponentModel.Description("ERROR")]
        ERROR
    }

    /// <summary>
    /// Represents a job report message.
    /// </summary>
    public class JobReportMsg
    {
        private JobReportMsgSeverity severity;
        private string message;

        /// <summary>
        /// Constructs a new job report message.
        /// </summary>
        /// <param name="message">the message</param>
        /// <param name="severity">the severity</param>
        public JobReportMsg(string message, JobReportMsgSeverity severity)
        {
            // Neither argument is checked, so the message may be null.
            this.severity = severity;
            this.message = message;
        }

        /// <summary>
        /// Gets the message's severity.
        /// </summary>
        public JobReportMsgSeverity Severity
        {
            get { return severity; }
            set { severity = value; }
        }

        /// <summary>
        /// Gets the report message.
        /// </summary>
        public string Message
        {
            get { return message; }
            set { message = value; }
        }
      
        /// <summary>
		/// Gets the string code defined by annocation for an enum constant.
		/// </summary>
		/// <param name="value"> the enum into be to converted </param>
		/// <returns> The string value of an enum if it's defined, otherwise convert the enum to integer and return</returns>
		public static string stringValueOf(JobReportMsgSeverity value)
        {
            // Reads the Description attribute of the member; WARN gives "WARN", for example. A
            // member without a Description falls back to its name. Only declared members have a
            // field to look up.
            FieldInfo fi = value.GetType().GetField(value.ToString());

            System.ComponentModel.DescriptionAttribute[] attributes =
                (System.ComponentModel.DescriptionAttribute[])fi.GetCustomAttributes(
                typeof(System.ComponentModel.DescriptionAttribute), false);

            if (attributes.Length > 0)
            {
                return attributes[0].Description;
            }
            else
            {
                return value.ToString();
            }
        }
    }
}
