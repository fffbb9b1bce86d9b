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
        /// <summary>How a cell's value becomes its text: the format handed to the converter (or to ToString).</summary>
        public string AspectToStringFormat { get; set; }
        public Func<string, object, string> AspectToStringConverter { get; set; }

        /// <summary>The cell's text for the row object.</summary>
        public string CellText(object _rowObject)
        {
            object value = AspectGetter?.Invoke(_rowObject);
            if (AspectToStringConverter != null)
                return AspectToStringConverter(AspectToStringFormat, value);
            if (AspectToStringFormat != null && value is IFormattable formattable)
                return formattable.ToString(AspectToStringFormat, System.Globalization.CultureInfo.InvariantCulture);
            return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
