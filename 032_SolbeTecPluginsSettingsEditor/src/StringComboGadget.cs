using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Gadgets.Settings;
using SolbeTec.Resources;

namespace SolbeTec.Plugins.SettingsEditor;

/// <summary>
/// The settings gadget of a text preference of the combobox_string kind (e.g. Main Options' author): its label and a
/// combo box of the preference's parameters, the preference holding the text chosen or typed in it.
/// </summary>
[SettingsGadget(ePrefType.combobox_string, typeof(string))]
public class StringComboGadget : StackPanel, ISettingsGadget
{
	private WeakEventStruct<InputValueChanged> m_onValueChanged = new();
	private WeakEventStruct<InputValueChanged> m_onForceSave = new();
	ref WeakEventStruct<InputValueChanged> ISettingsGadget.OnValueChanged => ref m_onValueChanged;
	ref WeakEventStruct<InputValueChanged> ISettingsGadget.OnForceSave => ref m_onForceSave;
	private readonly ComboBox m_combo = new("setting_value") { Editable = true };

	public void Initialise(Preference _pref, GMOptionsBase _optionsResourceID)
	{
		AddGadget(new Label { LayoutID = new LayoutID("setting_label"), LocalisationCaption = _pref.Attributes.localised_description });
		AddGadget(m_combo);
		foreach (object item in _pref.Attributes.parameters)
			m_combo.AddItem(item.ToString());
		UpdateValue(_pref);
		m_combo.OnValueChanged.DoEveryTime(_value => m_onValueChanged.Throw(_value));
		m_combo.OnGadgetEdited.DoEveryTime(_gadget => m_onValueChanged.Throw(m_combo.ValueToString()));
	}

	public void UpdateValue(Preference _pref) => m_combo.SetDisplayGadget(new TextBox { Text = _pref.value as string });

	public object GetSettings() => m_combo.ValueToString();
}
