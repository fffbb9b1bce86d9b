/*
 * Builds one inspector row for a reflected property: a label and a value gadget picked from the
 * property's type and whether it can be written. SetTargets keeps the inspected objects that carry
 * the property and refreshes. Refresh reads every target's value through the attribute and shows
 * it only when all targets agree. An edit in the gadget reaches Apply, which writes the value to
 * every target and then refreshes again. Refresh and Apply share the m_refreshing flag, so that
 * values written into the gadget by code are not sent back to the targets as edits.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using SolbeTec.Core.Utils;
using SolbeTec.Inspector;
using SolbeTec.Resources;

namespace SolbeTec.GUI.Gadgets.Inspector
{
    /// <summary>
    /// A property's row of the inspector (no file declares it; written from the inspector module): its name and a gadget
    /// showing the value the inspected elements have (a check box, a text box, a list of an enumeration's members, or
    /// the text of a value it can't edit). What the user enters is given to every element inspected, through the
    /// property's inspector attribute; the row reads the value again when the inspector updates.
    /// </summary>
    public class LabeledInspectorPanel : StackPanel, IInspectorSearchable
    {
        private readonly PropertyInfo m_property;
        private readonly InspectableAttribute m_attribute;
        private readonly Label m_label;
        private readonly GUIBase m_value;
        private object[] m_targets = Array.Empty<object>();
        /// <summary>
        /// True only while Refresh is writing into the value gadget. Apply returns at once while it
        /// is set, so value-changed events raised by a refresh never reach the targets.
        /// </summary>
        private bool m_refreshing;

        public bool Modified { get; private set; }
        public bool HasFieldContent => false;

        public LabeledInspectorPanel(PropertyInfo _property, InspectableAttribute _attribute, bool _readOnly)
        {
            m_property = _property;
            m_attribute = _attribute;
            LayoutID = new LayoutID(_property.Name + "_row");
            // The localised name is given only when the attribute doesn't prefer a generated one.
            // The property's own name is always set as the Caption.
            m_label = new Label { LayoutID = new LayoutID("label"), LocalisationCaption = _attribute.PrefersGeneratedName ? null : _attribute.LocalisedName, Caption = _property.Name };
            AddChildGadget(m_label);

            // Nullable types are unwrapped first, so a bool? property gets a check box and an int?
            // property a text box, the same as their plain types.
            Type type = Nullable.GetUnderlyingType(_property.PropertyType) ?? _property.PropertyType;
            // Inside the asset-info layout the value gadget is laid out as "name_textbox"; in
            // every other layout its layout id is the property's name.
            string valueName = _attribute.CustomLayout == "Inspector_AssetInfoPanel" ? "name_textbox" : _property.Name;
            // A row made read-only, or a property with no setter, only shows its value as text.
            if (_readOnly || !_property.CanWrite)
            {
                m_value = new Label();
            }
            else if (type == typeof(bool))
            {
                // Every change of the box writes its new Checked state to all targets.
                var check = new CheckBox();
                check.OnValueChanged.DoEveryTime(_ => Apply(check.Checked));
                m_value = check;
            }
            else if (type.IsEnum)
            {
                // The items are the enumeration's member names. The selected text therefore parses
                // straight back to its member: choosing "Left" applies that member of the enum.
                var combo = new ComboBox();
                foreach (var name in Enum.GetNames(type))
                    combo.AddItem(new Label(name));
                combo.OnValueChanged.DoEveryTime(_text => Apply(Enum.Parse(type, _text)));
                m_value = combo;
            }
            else if (type == typeof(string) || (type.IsPrimitive && type != typeof(char) && type != typeof(IntPtr)) || type == typeof(decimal))
            {
                // A text box is used for string, decimal and the primitive types other than char
                // and IntPtr. The input is converted with the invariant culture once it is
                // complete, so "1.5" gives 1.5 for a float property whatever the user's locale is.
                var text = new TextBox();
                text.OnInputComplete.DoEveryTime(_text => Apply(Convert.ChangeType(_text, type, CultureInfo.InvariantCulture)));
                m_value = text;
            }
            else
            {
                // Any other type (classes, structs, char) is only shown, never edited.
                m_value = new Label();
            }
            m_value.LayoutID = new LayoutID(valueName);
            AddChildGadget(m_value);

            // The row refreshes on every inspector update. The handler is removed when the row is
            // destroyed, so the manager stops calling a row that is gone.
            InspectorManager.OnInspectorUpdate.DoEveryTime(OnInspectorUpdate);
            OnDestroyed.DoEveryTime(_gadget => InspectorManager.OnInspectorUpdate.Remove(OnInspectorUpdate));
        }

        public string PropertyName => m_property.Name;

        public IEnumerable<InspectorSearchElement> SearchElements =>
            new[] { new InspectorSearchElement { Name = m_label.DisplayText, Gadget = this, RowGadget = this } };

        /// <summary>The elements the row shows and changes.</summary>
        public void SetTargets(object[] _targets)
        {
            // Only targets that are instances of the property's declaring type are kept, so in a
            // mixed selection the row reads and writes just those. When none match, the row shows
            // no value.
            m_targets = _targets.Where(t => m_property.DeclaringType.IsInstanceOfType(t)).ToArray();
            Refresh();
        }

        private void OnInspectorUpdate(bool _forceUpdate) => Refresh();

        /// <summary>Shows the value the elements have (nothing when they differ).</summary>
        public void Refresh()
        {
            // Distinct compares values with Equals, so two targets holding 3 count as one value
            // and 3 is shown. Targets holding 3 and 4 give two values, and null is shown.
            var values = m_targets.Select(t => m_attribute.GetValue(t)).Distinct().ToList();
            object value = values.Count == 1 ? values[0] : null;
            m_refreshing = true;
            try
            {
                switch (m_value)
                {
                    case CheckBox check:
                        // No common value (null) leaves the box unchecked.
                        check.Checked = value is true;
                        break;
                    case ComboBox combo:
                        // With no common value the previous selection stays. Otherwise the item
                        // whose text equals the value's name is selected, unless it is already the
                        // selected one.
                        if (value != null && combo.SelectedItem != value.ToString())
                            combo.SelectionListBox.Select(combo.Items.ToList().IndexOf(value.ToString()), false);
                        break;
                    case TextBox text:
                        // Null shows as empty text.
                        text.Text = Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
                        break;
                    case Label label:
                        // A resource is shown by its name; any other value is shown as
                        // invariant-culture text.
                        label.Caption = value is ResourceBase resource ? resource.name : Convert.ToString(value, CultureInfo.InvariantCulture);
                        break;
                }
            }
            finally
            {
                m_refreshing = false;
            }
        }

        private void Apply(object _value)
        {
            if (m_refreshing)
                return;
            // Each target is set on its own. A failure on one target is reported through
            // OnInspectorError, and the loop goes on to the rest.
            foreach (var target in m_targets)
            {
                try
                {
                    m_attribute.SetValue(_value, target);
                }
                catch (Exception e)
                {
                    InspectorManager.OnInspectorError.Throw(e.Message, e);
                }
            }
            // Reads the targets again, so the gadget shows what they actually hold after the
            // setters ran (for example, a value a setter clamped).
            Refresh();
        }

        /// <summary>
        /// Only the value gadget is switched; the label is left unchanged, and _allCells does not
        /// change which gadget is affected.
        /// </summary>
        public void SetDeactivated(bool _deactivate, bool _allCells) => m_value.Deactivated = _deactivate;

        /// <summary>
        /// The property name is not checked; the row's single value gadget is always the one
        /// switched.
        /// </summary>
        public void SetFieldDeactivated(string _propName, bool _deactivate) => m_value.Deactivated = _deactivate;

        public void SetModifiedState(bool _modified) => Modified = _modified;
    }
}
