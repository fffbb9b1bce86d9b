// Stands in for the GUI toolkit's snappable widgets (SolbeTec.GUI.Gadgets: a widget docked at a side of its container).
namespace SolbeTec.GUI.Gadgets
{
    public enum eSnappableWidgetOrientation
    {
        Pluggable = 0,
        Top = 1,
        Right = 2,
        Bottom = 3,
        Left = 4,
        Floating = 5,
        Vertical = 6,
        Horizontal = 7,
    }

    public delegate void SnappableToggleDisplay(bool _visible);

    public delegate void SnappableOrientationChanged(eSnappableWidgetOrientation _orientation);

    public interface ISnappableWidget
    {
    }

    /// <summary>A grid whose widgets dock at a side (snappable) or fill the rest.</summary>
    public class SnappableWidgetContainer : Grid
    {
        public bool UseSplitters { get; set; } = true;

        public SnappableWidgetContainer()
        {
        }

        public SnappableWidgetContainer(int _columns, int _rows, string _name = null) : base(_columns, _rows, _name)
        {
        }

        /// <summary>A container for the module (its package) holding the grid as its main widget.</summary>
        public SnappableWidgetContainer(object _package, Grid _main, string _name) : base(1, 2, _name)
        {
            AddChildGadget(_main, 1, 0);
        }

        public void AddSnappableWidget(GUIBase _widget, string _name) => AddChildGadget(_widget, 0, 0);

        public void AddNonSnappableWidget(GUIBase _widget) => AddChildGadget(_widget, NumRows > 1 ? 1 : 0, 0);
    }

    /// <summary>The buttons that move a snappable widget.</summary>
    public class SnappableControls : Grid
    {
        public bool AllowFloatingOrientation { get; set; } = true;

        public SnappableControls()
        {
        }

        public SnappableControls(ISnappableWidget _widget) : base(2, 1, "snappable_controls")
        {
            AddChildGadget(new Button("snappable_dropdown_btn"), 0, 0);
            AddChildGadget(new Button("snappable_selection_btn"), 0, 1);
        }
    }
}
