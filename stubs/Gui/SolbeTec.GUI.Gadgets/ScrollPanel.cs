// Stands in for the GUI toolkit's scroll panel (SolbeTec.GUI.Gadgets.ScrollPanel): a container whose content scrolls
// in a view; headless, the view has the size of a desktop window (ViewWidth x ViewHeight pixels) and the content scrolls
// as far as the scroll area is taller or wider than the view.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public class ScrollPanel : GUIBase
    {
        private ScrollBar[] m_scrollBars;

        public ScrollPanel()
        {
        }

        public ScrollPanel(string _name) : base(_name)
        {
        }

        public float ViewWidth { get; set; } = 1280;
        public float ViewHeight { get; set; } = 720;

        public override float HorizontalPageSize => ViewWidth;
        public override float VerticalPageSize => ViewHeight;

        public eScrollPanelFlags ScrollPanelFlags { get; set; }
        public float ScrollBarRightAdjustment { get; set; }
        public float ScrollBarTopAdjustment { get; set; }
        public float ScrollBarBottomAdjustment { get; set; }

        public float MaxVScroll => Math.Max(0, TotalScrollAreaRect.h - VerticalPageSize);
        public float MaxHScroll => Math.Max(0, TotalScrollAreaRect.w - HorizontalPageSize);

        /// <summary>Its scroll bars: [0] vertical, [1] horizontal (made by NewVerticalScrollBar/NewHorizontalScrollBar).</summary>
        public ScrollBar[] ScrollBars => m_scrollBars ??= new[] { NewVerticalScrollBar(), NewHorizontalScrollBar() };

        public WeakEvent<AdjustedForScrollBarsEvent> OnAdjustedForScrollBars { get; } = new WeakEvent<AdjustedForScrollBarsEvent>();

        /// <summary>Scrolls the content to the value (clamped to what there is to scroll) and raises OnScroll.</summary>
        public void Scroll(eGUIDirection _direction, float _value)
        {
            if (_direction == eGUIDirection.Horizontal)
                HorizontalScrollValue = Math.Clamp(_value, 0, MaxHScroll);
            else
                VerticalScrollValue = Math.Clamp(_value, 0, MaxVScroll);
            OnScroll.Throw(_direction, _direction == eGUIDirection.Horizontal ? HorizontalScrollValue : VerticalScrollValue);
        }

        protected virtual ScrollBar NewVerticalScrollBar() => new ScrollBar(eGUIDirection.Vertical, "vertical_scrollbar");

        protected virtual ScrollBar NewHorizontalScrollBar() => new ScrollBar(eGUIDirection.Horizontal, "horizontal_scrollbar");
    }
}
