namespace MIMICWPFLib.ViewModel
{
    /// <summary>
    /// Gives code-behind views direct references to the concrete view models, not interfaces. These
    /// are settable, so each view must be assigned before its code-behind uses it.
    /// </summary>
    public interface IViewProxy
    {
        /// <summary>
        /// Code behind(View) uses this reference to hook up with BasketViewModel.
        /// </summary>
        BasketViewModel BasketViewModel { get; set; }

        /// <summary>
        /// Code behind(View) uses this reference to hook up with SearchViewModel
        /// </summary>
        SearchViewModel SearchViewModel { get; set; }

        /// <summary>
        /// Code behind(View) uses this reference to hook up with SearchResultViewModel
        /// </summary>
        SearchResultViewModel SearchResultsViewModel { get; set; }

        /// <summary>
        /// Code behind(View) uses this reference to hook up with RecentRelationsViewModel
        /// </summary>
        RecentRelationsViewModel RecentRelationsViewModel { get; set; }
    }
}
