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

        public LayoutGadgets CreateLayout(string _name) => SolbeTec.GUI.Layout.LayoutManager.CreateLayout(_name);
        public void AddLayout(GUIBase _gadget, LayoutID _layout) => WindowManager.AddLayout(_gadget, _layout);
        public List<IGadget> CreateGadgets(System.Xml.XmlElement _layout, LayoutID _id) => WindowManager.CreateGadgets(_layout, _id);
        public GUIBase ActiveWindow => WindowManager.ActiveWindow;
        public void AddWindow(GUIBase _window, bool isModal = false, bool isPersistent = false, object closeButtonId = null) => WindowManager.AddWindow(_window, isModal, isPersistent, closeButtonId);
        public void RemoveWindow(GUIBase _window) => WindowManager.RemoveWindow(_window);
        public void LoginUser(bool _legacy) => WindowManager.LoginUser(_legacy);

        public void SetFocus(GUIBase _gadget, bool isModal = true, bool applySceneFocus = false, bool disableOnLoseFocus = false) => WindowManager.SetFocus(_gadget, isModal, applySceneFocus, disableOnLoseFocus);

        public void PanToGadget(GUIBase _gadget) => WindowManager.PanToGadget(_gadget);

        public void AddChainLink(GUIBase _from, GUIBase _window) => WindowManager.AddChainLink(_from, _window);
        public int AddCursor(string _cursor) => WindowManager.AddCursor(_cursor);
        public void RemoveCursor(int _id) => WindowManager.RemoveCursor(_id);
        public TabItem OpenLocalisedDesktopTab(string _localisedName, bool _a = false) => WindowManager.OpenLocalisedDesktopTab(_localisedName, _a);
        public TabItem OpenLocalisedDesktopTab(string _localisedName, GUIBase _content, bool _a) => WindowManager.OpenLocalisedDesktopTab(_localisedName, _content, _a);

        public void UpdateProgressBar(string _name, float _progress, bool _marquee = false) => WindowManager.UpdateProgressBar(_name, _progress, _marquee);

        public void CompleteProgressBar(string _name) => WindowManager.CompleteProgressBar(_name);
    }
}
