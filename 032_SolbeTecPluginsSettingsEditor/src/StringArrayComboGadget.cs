using System;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Gadgets.Settings;
using SolbeTec.Resources;

namespace SolbeTec.Plugins.SettingsEditor;

/// <summary>
/// The settings gadget of a text preference of the combobox_string_array kind (no file declares one; written from the
/// preferences of that kind, e.g. 001's default package source): a drop-down of the strings its parameter's type lists
/// (StringArray), the preference holding the one picked.
/// </summary>
[SettingsGadget(ePrefType.combobox_string_array, typeof(string))]
public class StringArrayComboGadget : ComboBox, ISettingsGadget
{
	private WeakEventStruct<InputValueChanged> m_onValueChanged = new();
	private WeakEventStruct<InputValueChanged> m_onForceSave = new();
	ref WeakEventStruct<InputValueChanged> ISettingsGadget.OnValueChanged => ref m_onValueChanged;
	ref WeakEventStruct<InputValueChanged> ISettingsGadget.OnForceSave => ref m_onForceSave;

	public void Initialise(Preference _pref, GMOptionsBase _optionsResourceID)
	{
		LayoutID = new LayoutID("setting_value");
		Type strings = (Type)_pref.Attributes.parameters[0];
		foreach (string item in (string[])strings.GetProperty("StringArray").GetValue(Activator.CreateInstance(strings)))
			AddItem(item);
		UpdateValue(_pref);
		OnValueChanged.DoEveryTime(_value => m_onValueChanged.Throw(_value));
	}

	public void UpdateValue(Preference _pref) => ValueFromString(_pref.value as string);

	public object GetSettings() => ValueToString();
}
