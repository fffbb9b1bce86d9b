// Stands in for the IDE shell's window interface (SolbeTec.WindowInterface; SolbeTec.IWindowInterface's own file is
// 013_SolbeTec/src/SequenceCanvas.cs): what a module uses to make windows, on the window manager.
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;

namespace SolbeTec
{
    public class WindowInterface : IWindowInterface
    {
        public WindowManager WindowManager { get; }
        public object Owner { get; }

        public WindowInterface(WindowManager _windowManager, object _owner)
        {
            WindowManager = _windowManager;
            Owner = _owner;
        }

        public List<IGadget> CreateLayout(string _name) => WindowManager.CreateLayout(_name);
        public void AddLayout(GUIBase _gadget, LayoutInstanceID _layout) => WindowManager.AddLayout(_gadget, _layout);
        public void AddWindow(GUIBase _window, bool _modal = false, bool _centre = false, object _desktop = null) => WindowManager.AddWindow(_window, _modal, _centre, _desktop);
        public void RemoveWindow(GUIBase _window) => WindowManager.RemoveWindow(_window);
        public void SetFocus(GUIBase _gadget, bool _bringToFront = true, bool _a = false, bool _b = false) => WindowManager.SetFocus(_gadget, _bringToFront, _a, _b);
        public int AddCursor(string _cursor) => WindowManager.AddCursor(_cursor);
        public void RemoveCursor(int _id) => WindowManager.RemoveCursor(_id);
        public TabItem OpenLocalisedDesktopTab(string _localisedName, bool _a = false) => WindowManager.OpenLocalisedDesktopTab(_localisedName, _a);
        public TabItem OpenLocalisedDesktopTab(string _localisedName, GUIBase _content, bool _a) => WindowManager.OpenLocalisedDesktopTab(_localisedName, _content, _a);
        public void UpdateProgressBar(string _id, float _value, bool _show = true, string _caption = null) => WindowManager.UpdateProgressBar(_id, _value, _show, _caption);
        public void CompleteProgressBar(string _id, bool _failed = false) => WindowManager.CompleteProgressBar(_id, _failed);
    }
}
