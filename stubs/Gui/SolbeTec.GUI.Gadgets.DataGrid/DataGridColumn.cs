// Stands in for the GUI toolkit's data grid column (SolbeTec.GUI.Gadgets.DataGrid.DataGridColumn): its heading, how it
// sorts, and the getters/putter between a row object and the cell's text.
namespace SolbeTec.GUI.Gadgets.DataGrid
{
    public delegate bool TextViewGetterDelegate(object _rowObject, ref string _name);

    public enum eSortOrder
    {
        None,
        Ascending,
        Descending,
    }

    public class DataGridColumn
    {
        public DataGridColumn(string _localisedHeading)
        {
            LocalisedHeading = _localisedHeading;
        }

        public string LocalisedHeading { get; set; }
        public eSortOrder SortOrder { get; set; }
        public Func<object, object> AspectGetter { get; set; }
        public Action<object, object> AspectPutter { get; set; }
        public TextViewGetterDelegate TextViewGetter { get; set; }
    }
}
