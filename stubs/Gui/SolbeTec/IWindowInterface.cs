// Stands in for the IDE's window interface (SolbeTec.IWindowInterface; its own file is 013_SolbeTec/src/SequenceCanvas.cs):
// what a module or editor asks of the window manager (WindowManager and WindowInterface implement it).
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;

namespace SolbeTec
{
    public partial interface IWindowInterface
    {
        LayoutGadgets CreateLayout(string _name);
        void AddLayout(GUIBase _gadget, LayoutID _layout);
        /// <summary>The gadgets of a layout: the one given in the XML form, else (null) the one the id names.</summary>
        List<IGadget> CreateGadgets(System.Xml.XmlElement _layout, LayoutID _id);
        GUIBase ActiveWindow { get; }
        void PanToGadget(GUIBase _gadget);
        /// <summary>Opens the window as the next link of the chain the gadget's window is in.</summary>
        void AddChainLink(GUIBase _from, GUIBase _window);
        void AddWindow(GUIBase _window, bool isModal = false, bool isPersistent = false, object closeButtonId = null);
        void RemoveWindow(GUIBase _window);
        void SetFocus(GUIBase _gadget, bool isModal = true, bool applySceneFocus = false, bool disableOnLoseFocus = false);
        int AddCursor(string _cursor);
        /// <summary>Asks the user to sign in (the sign-in page; _legacy: the older sign-in).</summary>
        void LoginUser(bool _legacy);
        void RemoveCursor(int _id);
        TabItem OpenLocalisedDesktopTab(string _localisedName, bool _a = false);
        TabItem OpenLocalisedDesktopTab(string _localisedName, GUIBase _content, bool _a);

        /// <summary>Shows (or moves on) the named progress bar; _marquee: no known end.</summary>
        void UpdateProgressBar(string _name, float _progress, bool _marquee = false);

        void CompleteProgressBar(string _name);
    }
}
