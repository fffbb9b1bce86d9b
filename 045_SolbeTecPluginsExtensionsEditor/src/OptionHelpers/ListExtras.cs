/*
 * Edits the list of items that a list option picks from. Setup finds the gadgets, wires the add
 * and remove buttons and fills the list box once. Update redraws the box from the option's
 * listItems. Add and Remove never change the option's list in place: each builds a new list and
 * assigns it through UndoManager.DoUndoableAction, with the option as the target. Update and the
 * button handlers use the fields that Setup fills, so Setup must run first.
 */
using System.Collections.Generic;
using System.Linq;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Resources;

namespace SolbeTec.Plugins.ExtensionsEditor
{
    /// <summary>
    /// The extras of a list option (no file declares it; written from OptionTableRow and the extras layout): the items
    /// the option picks from (list_items); list_item_text + list_item_add adds one, list_item_remove takes out the one
    /// picked.
    /// </summary>
    public class ListExtras : IExtrasHelper
    {
        private GMExtensionOption m_option;
        private ListBox m_items;
        private TextBox m_text;

        public void Setup(IWindowInterface _interface, GUIBase _root, GMExtensionOption _option)
        {
            m_option = _option;
            m_items = _root.FindGadget<ListBox>("list_items");
            m_text = _root.FindGadget<TextBox>("list_item_text");
            _root.FindGadget<Button>("list_item_add").OnButtonClick.DoEveryTime(Add);
            _root.FindGadget<Button>("list_item_remove").OnButtonClick.DoEveryTime(Remove);
            Update();
        }

        public void Update()
        {
            // Clearing first means repeated calls don't duplicate rows; a null listItems shows an
            // empty box.
            m_items.RemoveAllListItems();
            foreach (string item in m_option.listItems ?? new List<string>())
                m_items.AddListItem(new Label { Caption = item, Tag = item });
        }

        private void Add()
        {
            // Blank or white-space-only text is ignored, so empty items can't be added.
            if (string.IsNullOrWhiteSpace(m_text.Text))
                return;
            // Copies the current items into a fresh list and appends the text as typed; duplicates
            // are kept, so adding "a" to [a] gives [a, a].
            var items = new List<string>(m_option.listItems ?? new List<string>()) { m_text.Text };
            UndoManager.DoUndoableAction("Add list item", m_option, () => m_option.listItems = items);
        }

        private void Remove()
        {
            int index = m_items.SelectedIndex;
            // Nothing is selected, so there is nothing to remove.
            if (index < 0)
                return;
            // Keeps every item except the one at the selected index, so [a, b, c] with index 1
            // gives [a, c].
            var items = m_option.listItems.Where((_item, _i) => _i != index).ToList();
            UndoManager.DoUndoableAction("Remove list item", m_option, () => m_option.listItems = items);
        }
    }
}
