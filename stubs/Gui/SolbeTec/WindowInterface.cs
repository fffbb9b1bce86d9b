// Stands in for the IDE shell's window interface (SolbeTec.WindowInterface; SolbeTec.IWindowInterface's own file is
// 013_SolbeTec/src/SequenceCanvas.cs): what a module uses to make windows, on the window manager.
using SolbeTec.GUI;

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

        public LayoutGadgets CreateLayout(string _name) => WindowManager.CreateLayout(_name);

        public void AddWindow(GUIBase _window, bool _modal = false, bool _centre = false, object _desktop = null) => WindowManager.AddWindow(_window, _modal, _centre, _desktop);

        public void RemoveWindow(GUIBase _window) => WindowManager.RemoveWindow(_window);

        public void SetFocus(GUIBase _gadget, bool _bringToFront = true, bool _a = false, bool _b = false) => WindowManager.SetFocus(_gadget, _bringToFront, _a, _b);

        public void UpdateProgressBar(string _name, float _progress, bool _marquee = false) => WindowManager.UpdateProgressBar(_name, _progress, _marquee);

        public void CompleteProgressBar(string _name) => WindowManager.CompleteProgressBar(_name);
    }
}
