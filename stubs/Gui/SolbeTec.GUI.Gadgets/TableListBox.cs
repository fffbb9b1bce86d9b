// Stands in for the GUI toolkit's table list box (SolbeTec.GUI.Gadgets.TableListBox): rows of gadgets, one per
// column; each row is a Grid child of the table (the host lists it).
namespace SolbeTec.GUI.Gadgets
{
    public class TableListBox : ScrollPanel
    {
        public IReadOnlyList<Grid> Rows => Gadgets.OfType<Grid>().ToList();

        public Grid AddRow(GUIBase[] _columns, GridLayout[] _columnLayouts)
        {
            var row = new Grid { GridColumnLayout = _columnLayouts };
            for (int i = 0; i < _columns.Length; i++)
                row.AddChildGadget(_columns[i], 0, i);
            AddGadget(row);
            return row;
        }

        /// <summary>Alternating row colours: nothing is drawn.</summary>
        public void UpdateRowColouring()
        {
        }
    }
}
