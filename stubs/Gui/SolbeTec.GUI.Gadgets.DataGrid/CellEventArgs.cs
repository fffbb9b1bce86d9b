// Stands in for the GUI toolkit's data grid cell events (SolbeTec.GUI.Gadgets.DataGrid): the row object, its row and
// column, the mouse buttons of a click; an edit about to start can be cancelled.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets.DataGrid
{
    public class CellEditEventArgs
    {
        public CellEditEventArgs(object _rowObject, int _rowIndex, int _columnIndex)
        {
            RowObject = _rowObject;
            RowIndex = _rowIndex;
            ColumnIndex = _columnIndex;
        }

        public object RowObject { get; }
        public int RowIndex { get; }
        public int ColumnIndex { get; }
        public bool Cancel { get; set; }
    }

    public class CellClickEventArgs
    {
        public CellClickEventArgs(object _rowObject, int _rowIndex, int _columnIndex, eMouseButtons _buttons)
        {
            RowObject = _rowObject;
            RowIndex = _rowIndex;
            ColumnIndex = _columnIndex;
            MouseButtons = _buttons;
        }

        public object RowObject { get; }
        public int RowIndex { get; }
        public int ColumnIndex { get; }
        public eMouseButtons MouseButtons { get; }
    }
}
