namespace SelraVik.Views
{
    using SelraVik.MPTimeSeries.DataSource;

    using System.Windows;
    using TORNERO = SelraVik.MPTimeSeries.DataSource;

    /// <summary>
    /// Holds no state or members; its constructor does nothing.
    /// </summary>
    class SourceRequester
    {
        public SourceRequester()
        {
        }

    }
}
