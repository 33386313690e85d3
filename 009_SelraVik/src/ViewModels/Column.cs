/*
 * Describes one grid column: the bound field, the header text and the IsUnbond flag read by
 * ColumnTemplateSelector.
 */
namespace SelraVik.ViewModels
{
    public class Column
    {
        public string FieldName { get; set; }
        public string Header { get; set; }
        public bool IsUnbond { get; set; }
    }
}
