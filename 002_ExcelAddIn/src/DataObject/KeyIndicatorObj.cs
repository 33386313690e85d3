/*
 * Pairs a menu id with a parameter string; plain data.
 */
namespace ExcelAddIn.DataObject
{
    class KeyIndicatorObj
    {
        public string MenuId { get; set; }
        public string Param { get; set; }
        public KeyIndicatorObj() { }
    }
}
