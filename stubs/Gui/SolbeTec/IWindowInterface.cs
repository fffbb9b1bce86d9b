// Stands in for the IDE's window interface (SolbeTec.IWindowInterface; its own file is 013_SolbeTec/src/SequenceCanvas.cs):
// what a module or editor asks of the window manager (WindowManager and WindowInterface implement it).
using SolbeTec.GUI;

namespace SolbeTec
{
    public partial interface IWindowInterface
    {
        List<IGadget> CreateLayout(string _name);
        void AddLayout(GUIBase _gadget, LayoutID _layout);
        void AddWindow(GUIBase _window, bool _modal = false, bool _centre = false, object _desktop = null);
        void RemoveWindow(GUIBase _window);
        void SetFocus(GUIBase _gadget, bool _bringToFront = true, bool _a = false, bool _b = false);
        int AddCursor(string _cursor);
        void RemoveCursor(int _id);
    }
}
