// Stands in for the IDE's window interface (SolbeTec.IWindowInterface; its own file is 013_SolbeTec/src/SequenceCanvas.cs):
// what a module or editor asks of the window manager (WindowManager and WindowInterface implement it).
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;

namespace SolbeTec
{
    public partial interface IWindowInterface
    {
        List<IGadget> CreateLayout(string _name);
        void AddLayout(GUIBase _gadget, LayoutInstanceID _layout);
        void AddWindow(GUIBase _window, bool _modal = false, bool _centre = false, object _desktop = null);
        void RemoveWindow(GUIBase _window);
        void SetFocus(GUIBase _gadget, bool _bringToFront = true, bool _a = false, bool _b = false);
        int AddCursor(string _cursor);
        void RemoveCursor(int _id);
        TabItem OpenLocalisedDesktopTab(string _localisedName, bool _a = false);
        TabItem OpenLocalisedDesktopTab(string _localisedName, GUIBase _content, bool _a);
        void UpdateProgressBar(string _id, float _value, bool _show = true, string _caption = null);
        void CompleteProgressBar(string _id, bool _failed = false);
    }
}
