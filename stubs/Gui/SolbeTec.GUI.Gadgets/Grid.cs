// Stands in for the GUI toolkit's grid (SolbeTec.GUI.Gadgets.Grid): a container whose rows and columns have sizes;
// the sizes are kept, nothing is laid out.
namespace SolbeTec.GUI.Gadgets
{
    public class Grid : GUIBase
    {
        public GridLayout[] GridColumnLayout { get; set; } = Array.Empty<GridLayout>();
        public GridLayout[] GridRowLayout { get; set; } = Array.Empty<GridLayout>();
    }
}
