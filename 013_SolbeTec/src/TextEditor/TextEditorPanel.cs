using System;
using FendaRen;
using SolbeTec.GUI.Layout;

namespace SolbeTec.GUI.Gadgets.TextEditor
{
    /// <summary>
    /// The older text editor's gadget (the output windows show their text in it): a view of a document, read-only or
    /// not; headless, its text is what it shows.
    /// </summary>
    public class TextEditorPanel : GUIBase
    {
        public DocumentView DocumentView { get; set; }
        public bool ShowGutter { get; set; } = true;

        public override string DisplayText => DocumentView?.GetDocument()?.GetText();

        /// <summary>Adds the view's own entries (copy, select all...) to the menu.</summary>
        public void AddMenuOptions(ContextMenu _menu)
        {
        }

        public void ScrollToCursor()
        {
        }
    }

    /// <summary>An entry of the older editor's context menu: its localised caption and the hotkey it runs.</summary>
    public class ContextMenuItem
    {
        public string LocalisedCaption { get; }
        public string HotkeyName { get; }

        public ContextMenuItem(string _localisedCaption, string _hotkeyName)
        {
            LocalisedCaption = _localisedCaption;
            HotkeyName = _hotkeyName;
        }
    }
}
