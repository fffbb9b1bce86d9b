using System;
using FendaRen;
using Core.CoreOS.System;
using SolbeTec.GUI.Layout;
using SolbeTec.KeyboardShortcuts;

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

        /// <summary>Whether Select All has selected the text (Copy then puts it on the clipboard).</summary>
        private bool m_allSelected;

        public TextEditorPanel()
        {
            // The Select All and Copy hotkeys, pressed on the panel or by its menu's entries.
            KeyboardShortcutManager.OnPreShortcutExecution.DoEveryTime(OnShortcut);
        }

        private bool OnShortcut()
        {
            var focused = WindowManager.Instance.ActiveGadget;
            if (focused != this && (ContextMenu == null || focused?.Parent != ContextMenu))
                return false;
            if (Hotkey.IsPressed("Select All"))
                m_allSelected = true;
            else if (!Hotkey.IsPressed("Copy"))
                return false;
            else if (m_allSelected)
                SystemClipboard.SetText(DisplayText);
            return true;
        }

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
