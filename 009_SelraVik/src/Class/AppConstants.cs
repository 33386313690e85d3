namespace SelraVik.Class
{
    /// <summary>
    /// Constants shared by the marketplace windows; imported with "using static" where they are
    /// needed.
    /// </summary>
    public static class AppConstants
    {
    }
}
