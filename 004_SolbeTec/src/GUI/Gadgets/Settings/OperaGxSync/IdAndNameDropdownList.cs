/*
 * A settings gadget that shows a combo box of id-and-name entries supplied by an information
 * manager. It finds that manager through a Type passed as the preference's first parameter.
 * Initialise wires the render and layout handlers and builds the layout. Once the layout exists,
 * the combo box is seeded with only the item from the current game options, and UpdateItems later
 * swaps in the full list. The combo box holds only display strings, so a user's selection maps
 * back to an item by DisplayedName, while Select maps by Id. The shared manager's SelectedItem is
 * the real state, and GetSettings reports its Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Resources;

namespace SolbeTec.GUI.Gadgets.Settings.OperaGxSync
{
    [SettingsGadgetAttribute(ePrefType.sso_id_name_dropdown_list)]
    public sealed class IdAndNameDropdownList : Grid, ISettingsGadget
    {
        private ComboBox m_comboBox;
        /// <summary>
        /// Items shown in the combo box, in the same order. This is null until SetItems first runs
        /// from MyLayoutCreated.
        /// </summary>
        private IReadOnlyList<ISelectionItem> items;
        private IIdAndNameInforamitonManager itemsInformation;
        private string localizedDescription;

        private WeakEventStruct<InputValueChanged> m_backing_OnValueChanged = new WeakEventStruct<InputValueChanged>();
        private WeakEventStruct<InputValueChanged> m_backing_OnForceSave = new WeakEventStruct<InputValueChanged>();

        /// <summary>
        /// Select lowers this while it selects programmatically. SelectionChanged raises
        /// OnValueChanged only while it is true.
        /// </summary>
        private bool eventIsEnabled = true;

        public ref WeakEventStruct<InputValueChanged> OnValueChanged => ref m_backing_OnValueChanged;

        public ref WeakEventStruct<InputValueChanged> OnForceSave => ref m_backing_OnForceSave;

        public override bool Deactivated
        {
            get
            {
                return m_comboBox != null && m_comboBox.Deactivated;
            }

            set
            {
                if (m_comboBox != null)
                    m_comboBox.Deactivated = value;
            }
        }

        public object GetSettings()
        {
            // Returns the Id held by the shared manager, not the combo text. It is null when
            // nothing has been selected yet.
            return itemsInformation.SelectedItemId;
        }

        public void Initialise(Preference _pref, GMOptionsBase _optionsResourceID)
        {
            this.itemsInformation = FindInformationManager(_pref);
            this.localizedDescription = _pref.Attributes.localised_description;

            this.StyleName = "androidoptions_tools_version";
            this.OnRender.DoEveryTime(this.RenderContent);
            this.OnLayoutCreated.DoEveryTime(this.MyLayoutCreated);

            AddLayout(SolbeTec.GUI.Layout.LayoutManager.RetrieveLayout(SolbeTec.GUI.Layout.LayoutManager.RetrieveLayoutID("settings_layout_androidtoolsversion")), null);
            LayoutCreated();
        }

        private IIdAndNameInforamitonManager FindInformationManager(Preference _pref)
        {
            // The first parameter must be a Type with a static Instance property, which
            // GetValue(null) reads. A non-Type parameter or a missing Instance property ends in a
            // NullReferenceException. A value of the wrong type yields null through as.
            var dataSource = _pref.Attributes.parameters[0] as Type;
            return dataSource.GetProperty("Instance").GetValue(null) as IIdAndNameInforamitonManager;
        }

        public void UpdateValue(Preference _pref)
        {
        }

        private void MyLayoutCreated()
        {
            m_comboBox = this.FindGadget<ComboBox>("versionToUse", true);
            m_comboBox.OnValueChanged.DoEveryTime(this.SelectionChanged);
            this.FindGadget<Label>("setting_label", true).LocalisationCaption = this.localizedDescription;
            InitializeComboBoxWithCurrentItem();
        }

        private void SelectionChanged(string _selection)
        {
            // First throws if no item's DisplayedName equals the text, so the combo entries must
            // stay in step with items. Duplicate display names resolve to the first match. The
            // manager is updated even while the event is suppressed.
            this.itemsInformation.SelectedItem = this.items.First(item => item.DisplayedName == _selection);
            if (eventIsEnabled && this.OnValueChanged.HasListeners)
            {
                this.OnValueChanged.Throw(_selection);
            }
        }

        private void InitializeComboBoxWithCurrentItem()
        {
            // Until UpdateItems runs, the list holds only the game-options item, so the box can
            // show it without fetching the full list.
            SetItems(new[] { this.itemsInformation.CurrentItemInGameOptions });
        }

        public void UpdateItems()
        {
            SetItems(this.itemsInformation.GetItems());
        }

        private void SetItems(IReadOnlyList<ISelectionItem> newItems)
        {
            this.items = newItems;
            // items is replaced even when the combo box is destroyed, so later Select lookups
            // still use the newest list.
            if (m_comboBox.Destroyed)
            {
                return;
            }
            m_comboBox.RemoveAllItems(true);
            foreach (var group in newItems)
            {
                var item = new Label(group.DisplayedName);
                m_comboBox.AddItem(item);
            }
        }

        public void Select(ISelectionItem itemToSelect, bool throwValueChangedEvent = false)
        {
            // Matches by Id rather than by reference or display text, so an item from another list
            // with the same Id still selects the shown entry. Unknown Ids are ignored.
            var groupSelectionItem = this.items.FirstOrDefault(item => item.Id == itemToSelect.Id);
            if (groupSelectionItem == null)
            {
                return;
            }

            if (m_comboBox.Destroyed)
            {
                return;
            }

            // With the default false, any SelectionChanged raised during this call still sets the
            // manager's SelectedItem but fires no OnValueChanged. The flag is always restored to
            // true afterwards.
            this.eventIsEnabled = throwValueChangedEvent;
            m_comboBox.SelectionListBox.SelectSingleListItem(groupSelectionItem.DisplayedName);
            this.eventIsEnabled = true;
        }

        public void SelectPreviouslySelectedItem()
        {
            UpdateItems();
            // Reloads the full list first so that Select can find the entry. It then reselects the
            // user's earlier choice, or the game-options item when no choice was made.
            this.Select(this.itemsInformation.SelectedItem ?? this.itemsInformation.CurrentItemInGameOptions);
        }
    }
}
