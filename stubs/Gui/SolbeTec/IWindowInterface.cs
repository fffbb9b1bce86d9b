// Stands in for the GUI toolkit's window interface (SolbeTec.IWindowInterface; the interface's own file is
// 013_SolbeTec/src/SequenceCanvas.cs): what a module or an editor page is handed to make its layouts and windows and
// to show progress. The window manager is one.
using SolbeTec.GUI;

namespace SolbeTec
{
    public partial interface IWindowInterface
    {
        LayoutGadgets CreateLayout(string _name);

        void AddWindow(GUIBase _window, bool _modal = false, bool _centre = false, object _desktop = null);

        void RemoveWindow(GUIBase _window);

        void SetFocus(GUIBase _gadget, bool _bringToFront = true, bool _a = false, bool _b = false);

        /// <summary>Shows (or moves on) the named progress bar; _marquee: no known end.</summary>
        void UpdateProgressBar(string _name, float _progress, bool _marquee = false);

        void CompleteProgressBar(string _name);
    }
}
