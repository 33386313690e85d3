/*
 * Contract for a feed column with a settable field name, a meta-column flag and a read-only
 * display name.
 */
namespace SelraVik.Class
{
    public interface IFeedColumn
    {
        string fieldName { get; set; }

        bool IsMetaColumn { get; set; }

        string fieldDisplayName { get; }
    }
}
