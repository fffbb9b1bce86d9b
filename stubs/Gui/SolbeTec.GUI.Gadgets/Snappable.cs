// Stands in for the GUI toolkit's snappable widgets (SolbeTec.GUI.Gadgets: a widget docked at a side of its container).
namespace SolbeTec.GUI.Gadgets
{
    public enum eSnappableWidgetOrientation
    {
        Pluggable,
        Top,
        Bottom,
        Left,
        Right,
        Vertical,
        Horizontal,
    }

    public delegate void SnappableToggleDisplay(bool _visible);

    public delegate void SnappableOrientationChanged(eSnappableWidgetOrientation _orientation);

    public interface ISnappableWidget
    {
    }

    public class SnappableWidgetContainer : Grid
    {
    }

    public class SnappableControls : Grid
    {
    }
}
