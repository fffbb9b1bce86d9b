// Stands in for the GUI toolkit's grid splitter (SolbeTec.GUI.Gadgets.GridSplitter): dragged by the user between cells.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public class GridSplitter : GUIBase
    {
        public bool Dragging { get; private set; }

        public WeakEvent<Action<bool>> OnSplitterCollapsedPanel { get; } = new WeakEvent<Action<bool>>();

        public void BeginDragging(float _x, float _y) => Dragging = true;

        public void EndDragging() => Dragging = false;
    }
}
