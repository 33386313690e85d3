namespace MelnoRa.Model
{
    /// <summary>
    /// States of the upload progress bar
    /// </summary>
    public enum Progressbarstate
    {
        /// <summary>
        /// INIT is the state before any upload. SUCCESS and FAIL are the two end states.
        /// </summary>
        INIT = 0,
        UPLOADBEGIN = 1,
        SUCCESS = 2,
        FAIL = 3
    }

    /// <summary>
    /// States of the upload panel
    /// </summary>
    public enum UploadUIState
    {
        NONE = 0,
        INITIAL = 1,
        UPLOADING = 2,
        UPLOADED = 3,
        JOBREPORT = 4
    }
}
