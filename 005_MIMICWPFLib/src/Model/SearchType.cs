namespace MIMICWPFLib.Model
{
    /// <summary>
    /// What a SearchParameter asks for: a search, adding the symbol to the basket, or adding it and
    /// searching when it is unknown.
    /// </summary>
    public enum SearchType
    {
        Search,
        Add,
        AddSearch
    }
}
