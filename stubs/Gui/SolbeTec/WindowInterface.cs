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

        public List<IGadget> CreateLayout(string _name) => SolbeTec.GUI.Layout.LayoutManager.CreateLayout(_name);
    }
}
