namespace SelraVik.ViewModels
{
    /// <summary>
    /// The tabs of the marketplace windows, by tab index (as stored in LDSSettings.TabIndex).
    /// </summary>
    public enum MarketplaceGroup
    {
        Datasource = 0,
        History = 1,
        Favorite = 2,
        Profile = 3
    }

    /// <summary>
    /// The curve step types, in the order of MpCurve.StepTypesDisplay.
    /// </summary>
    public enum IntervalType
    {
        Dailies = 1
    }

    /// <summary>
    /// The curve method as saved in the history settings: 0 is the plain method, anything else an
    /// arbitrage-free one.
    /// </summary>
    public enum StepMethodIndex
    {
        Plain = 0,
        Arbitrage = 1
    }
}
