// Stands in for the GUI toolkit's dock splitter (SolbeTec.GUI.DockSplitter): the bar between two parts of a grid that the
// user drags or collapses; which side it collapses toward, and whether it is collapsed.
namespace SolbeTec.GUI
{
    public enum eDockSplitterAnchor
    {
        None,
        Left,
        Right,
        Top,
        Bottom,
    }

    public class DockSplitter : GUIBase
    {
        public eDockSplitterAnchor Anchor { get; set; }
        public bool IsCollapsed { get; private set; }

        public void Collapse() => IsCollapsed = true;
        public void Expand() => IsCollapsed = false;

        /// <summary>Raised when the user drags the splitter.</summary>
        public SolbeTec.Core.Utils.WeakEvent<System.Action> OnMoved { get; } = new SolbeTec.Core.Utils.WeakEvent<System.Action>();
    }
}
