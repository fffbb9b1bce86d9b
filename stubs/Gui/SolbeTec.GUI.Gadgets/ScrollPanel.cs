// Stands in for the GUI toolkit's scroll panel (SolbeTec.GUI.Gadgets.ScrollPanel): a container whose content scrolls
// in a view; headless, the view has the size of a desktop window (ViewWidth x ViewHeight pixels).
namespace SolbeTec.GUI.Gadgets
{
    public class ScrollPanel : GUIBase
    {
        public float ViewWidth { get; set; } = 1280;
        public float ViewHeight { get; set; } = 720;

        public override float HorizontalPageSize => ViewWidth;
        public override float VerticalPageSize => ViewHeight;

        protected virtual ScrollBar NewVerticalScrollBar() => new ScrollBar(eGUIDirection.Vertical, "vertical_scrollbar");

        protected virtual ScrollBar NewHorizontalScrollBar() => new ScrollBar(eGUIDirection.Horizontal, "horizontal_scrollbar");
    }
}
