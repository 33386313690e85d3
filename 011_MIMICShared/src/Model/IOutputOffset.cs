namespace MIMICShared.Model
{
    /// <summary>
    /// Interface specifying the output.
    /// </summary>
    public interface IOutputOffset
    {
        /// <summary>
        /// Specifies the output column offset.
        /// </summary>
        int OutputOffCol { get; set; }

        /// <summary>
        /// Specifies the output row offset.
        /// </summary>
        int OutputOffRow { get; set; }
    
        /// <summary>
        /// Specifies if the offset is true/false.
        /// </summary>
        bool OffsetSpecified { get; set; }
    }
}
