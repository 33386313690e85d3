namespace MIMICWPFLib.Infrastructure
{
    /// <summary>
    /// State of a search run, published with SearchEvent: IDLE before the first search,
    /// PROCESSING while one runs, COMPLETE when its results are in.
    /// </summary>
    public enum SearchState
    {
        IDLE,
        PROCESSING,
        COMPLETE
    }
}
