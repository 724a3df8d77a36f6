/*
 * Holds one select list option: a Value string and its display Text.
 */
namespace MzServiceTicker.Ajax.SelectListData
{
    public class SelectListDataItem
    {
        public string Value { get; set; }
        public string Text { get; set; }

        public SelectListDataItem()
        {
        }
    }
}
