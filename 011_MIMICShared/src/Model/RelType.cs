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
        OPTIONS = 6,
        // Type names the relation hierarchy views (005) read from the server.
        MASTER = 7,
        CONTRACT = 8,
        ENTRY = 9,
        TEST = 10,
        PROJECT = 11,
        HISTORICAL_PROJECT = 12,
        FUTURES_CATEGORY = 13,
        RELATION = 14,
        Historical = 15,
        RELTYPE_FOLDER = 16,
        RELTYPE_RELATION = 17,
        RELTYPE_RETURN = 18,
        RELTYPE_SYS = 19,
        RELTYPE_FUTURE = 20,
        ContiuousContract = 21,
        Contract = 22
    }
}
