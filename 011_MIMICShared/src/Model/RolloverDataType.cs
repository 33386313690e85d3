namespace MIMICShared.Model
{
    /// <summary>
    /// Kind of rollover data.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("System.Xml", "2.0.50727.3082")]
    public enum RolloverDataType
    {
        INVALID = 0,
        NONE = 1,
        DAILY = 2,
        TICK = 3,
        BOTH = 4
    }
}
