// Compile-only stand-in for DevExpress data and utility namespaces (DevExpress.Data.*, DevExpress.Utils): only the members this project uses.
namespace DevExpress.Data
{
    public enum UnboundColumnType { Bound, Integer, Decimal, DateTime, String, Boolean, Object }
}

namespace DevExpress.Data.Filtering
{
    public enum FilterCondition { Default, Contains }
}

namespace DevExpress.Data.TreeList
{
    internal static class NamespaceAnchor { }
}

namespace DevExpress.Utils
{
    internal static class NamespaceAnchor { }
}
