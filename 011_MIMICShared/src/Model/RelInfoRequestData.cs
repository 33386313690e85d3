namespace MIMICShared.Model
{
    /// <summary>
    /// Says which parts of a relation's metadata a relation-info request asks for.
    /// </summary>
    public class RelInfoRequestData
    {
        public bool ShowDescription { get; set; }
        public bool ShowPath { get; set; }
        public bool ShowChildren { get; set; }
        public bool ShowColumns { get; set; }
        public bool ShowColumnDesc { get; set; }
        public bool ShowUOM { get; set; }
    }
}
