using System;

namespace MelnoRa.Exceptions
{
    #region Upload Service Exceptions

    /// <summary>
    /// Custom exception class that captures errors with the UploadData web service.
    /// </summary>
    public class UploadServiceException : Exception
    {
        public UploadServiceException() { }

        public UploadServiceException(string message)
            : base(message) { }

        /// <summary>
        /// Keeps the cause as InnerException, so its message and stack stay available.
        /// </summary>
        public UploadServiceException(string message, Exception ex)
            : base(message, ex) { }
    }

    #endregion
}
