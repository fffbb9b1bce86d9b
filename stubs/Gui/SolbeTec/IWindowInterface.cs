// Stands in for the GUI toolkit's window interface (SolbeTec.IWindowInterface; its own file is
// 013_SolbeTec/src/SequenceCanvas.cs): what a module reaches through its package's window manager (which
// implements it, as the shell's WindowInterface does on it).
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;

namespace SolbeTec
{
    public partial interface IWindowInterface
    {
        List<IGadget> CreateLayout(string _name);
        TabItem OpenLocalisedDesktopTab(string _localisedName, bool _a = false);
        TabItem OpenLocalisedDesktopTab(string _localisedName, GUIBase _content, bool _a);
        void AddWindow(GUIBase _window, bool _modal = false, bool _centre = false, object _desktop = null);
        void SetFocus(GUIBase _gadget, bool _bringToFront = true, bool _a = false, bool _b = false);
        void UpdateProgressBar(string _id, float _value, bool _show = true, string _caption = null);
        void CompleteProgressBar(string _id, bool _failed = false);
    }
}
