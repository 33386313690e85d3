namespace MIMICShared.Model
{
    /// <summary>
    /// Type of a relation.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("System.Xml", "2.0.50727.3082")]
    public enum RelType
    {
        INVALID = 0,
        CATEGORY = 1,
        NORMAL = 2,
        FUTURES = 3,
        FUTURES_CONTINUOUS = 4,
        FUTURES_CONTRACT = 5,
        OPTIONS = 6
    }
}
