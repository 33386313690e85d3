using System;

namespace MelnoRa.Data
{
    /// <summary>
    /// Enum categories for Job status code
    /// </summary>
    public enum JobStatusCode : int
    {
        // These are some basic status for a job in lifetime
        JOB_NEW = -1,
        JOB_RUNNING = -2,
        JOB_DONE = -3,
        JOB_CANCELED = -4,
        JOB_UNKNOWN = -5,
        // The following are status for BELDALOR
        SUBMITTED_NEW = 100,
        SUBMITTED_WAITING = 102,
        SUBMITTED_TOO_BUSY = 103,
        /// <summary>
        /// Codes are grouped by hundreds: 1xx submitted, 2xx running, 3xx finished. The two
        /// RUNNING_INIT codes are numbered above PARSING and LOADING.
        /// </summary>
        RUNNING_INIT = 202,
        RUNNING_INIT_OK = 203,
        RUNNING_PARSING = 200,
        RUNNING_LOADING = 201,
        FINISHED_OK = 300,
        FINISHED_WARNING = 301,
        FINISHED_FAILURE = 302,
        FINISHED_CANCELLED = 303,
        FINISHED_NO_START = 304,
        /// <summary>
        /// Shares -1 with JOB_NEW, so a parsed -1 equals both names. This includes the -1 used for
        /// a missing code.
        /// </summary>
        UNKNOWN = -1
    }
}
