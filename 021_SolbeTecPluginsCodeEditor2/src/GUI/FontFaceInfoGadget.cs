/*
 * Edits a font preference in the settings window as a FontFaceInfo. Initialise loads the value
 * from the preference or builds a default, sets up the grid and loads a named layout. The
 * layout-created handler, registered beforehand, fills and wires the font combo box, size box and
 * ligature checkbox. Each control change replaces the setting with a copy that has one property
 * changed and raises OnValueChanged; GetSettings and UpdateValue hand the current copy back.
 */
using System.Collections.Generic;
using System.Linq;
using Graphics.Text;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Gadgets.Settings;
using SolbeTec.GUI.Layout;
using SolbeTec.Resources;
using SolbeTec.GUI;
using SolbeTec.Core.Utils;

namespace SolbeTec.Plugins.CodeEditor2.GUI;

[SettingsGadget(ePrefType.font, typeof(FontFaceInfo))]
public class FontFaceInfoGadget : Grid, ISettingsGadget
{
	/// <summary>
	/// Replaced rather than mutated on each change, through the new(setting) copy form.
	/// </summary>
	private FontFaceInfo setting;
	
	/// <summary>
	/// Returned by ref because WeakEventStruct is a struct: subscribers act on the stored field,
	/// not on a copy. These hide the base members.
	/// </summary>
	public new ref WeakEventStruct<InputValueChanged> OnValueChanged => ref m_backing_OnValueChanged;
	public new ref WeakEventStruct<InputValueChanged> OnForceSave => ref m_backing_OnForceSave;
	
	private WeakEventStruct<InputValueChanged> m_backing_OnValueChanged = new();
	private WeakEventStruct<InputValueChanged> m_backing_OnForceSave = new();
	
	public FontFaceInfoGadget()
	{
		GridResizeMode = eGridResizeMode.AllAvailable;
	}

	/// <summary>
	/// The preference value may be a dictionary of values or a FontFaceInfo; anything else falls
	/// back to the default face at size 10, anti-aliased, without ligatures.
	/// </summary>
	public void Initialise(Preference _pref, GMOptionsBase _optionsResourceID)
	{
		// Load current setting.
		if (_pref.value is Dictionary<string, object> prefDict)
			setting = new(prefDict);
		else if (_pref.value is FontFaceInfo ffi)
			setting = ffi;
		else
			setting = new()
			{
				Face = HbFontManager.DefaultFace.FaceInfo.FullName,
				Size = 10,
				UseLigatures = false,
				UseAntiAliasing = true,
			};
		
		GridResizeMode = eGridResizeMode.AllAvailable; // Auto-enlarge our width to the largest column if necessary.
		GridColumnLayout[0] = new GridLayout(100, eGridLayoutMode.Pixels); // Fixed-size first column for our labels.
		GridRowLayout[0] = new GridLayout(22 * 4, eGridLayoutMode.Auto);
		MarginTop = GUIMeasurement.DpiPixels(6); // Margin between the first option and the category title
		// Registered before AddLayout and LayoutCreated() so the handler is in place when creation
		// is signalled; DoOnce keeps it from running twice.
		OnLayoutCreated.DoOnce(FontFaceInfo_LayoutCreated);
		LayoutManager.AddLayout(this, LayoutManager.RetrieveLayoutID("settings_layout_font2"));
		
		LayoutCreated();
	}

	private void FontFaceInfo_LayoutCreated()
	{
		// These names must match the gadgets in "settings_layout_font2".
		ComboBox cbFont = FindGadget<ComboBox>("setting_font");
		NumericTextBox textBoxSize = FindGadget<NumericTextBox>("setting_size");
		CheckBox cbLigatures = FindGadget<CheckBox>("setting_ligature");
		
		// Fill with items.
		var fontList = HbFontManager.GetOrderedFontFamilies();
		// Families with any icon face are skipped; families with a monospaced face are listed in
		// bold.
		foreach (var kvPair in fontList)
		{
			HbFontManager.FaceInfo[] faces = kvPair.Value;
			
			if (faces.Any(x => x != null && x.IsIconFont))
				continue;
			
			var label = new Label(kvPair.Key)
			{
				FontStyleName = faces.Any(x => x != null && x.IsMonospaced)
					? "Bold"
					: null,
			};
			
			cbFont.SelectionListBox.AddListItem(label);
		}
		
		cbFont.SelectionListBox.SelectListItems(new() { setting.Face });
		// Each time the popup opens, fonts are listed again and new families are inserted at i,
		// the count of non-icon families before them in the new order. For example, old {A, C} and
		// new {A, B, C} puts B at index 1.
		cbFont.PopupWindow.OnActiveStateChange.DoEveryTime((bool _active) =>
		{
			if (!_active)
				return;
			
			// Update the selection list whenever the combo-box is brought up.
			// In case the user has installed new fonts.
			var newFontList = HbFontManager.GetOrderedFontFamilies();
			int i = 0;
			foreach (var kvPair in newFontList)
			{
				var FACES = kvPair.Value;
				if (FACES.Any(x => x != null && x.IsIconFont))
					continue; // Don't add icon fonts to the dropdown.				
				if (!fontList.ContainsKey(kvPair.Key))
				{
					// New font : Add it in.
					var LABEL = new Label(kvPair.Key)
					{
						FontStyleName = FACES.Any(x => x != null && x.IsMonospaced)
							? "Bold"
							: null,
					};
					cbFont.SelectionListBox.AddListItem(LABEL, i);
				}
				++i;
			}
			fontList = newFontList;
		});
		cbFont.OnValueChanged.DoEveryTime((string _value) =>
		{
			setting = new(setting) { Face = _value };
			OnValueChanged.Throw("");
		});
		
		textBoxSize.Text = setting.Size.ToString("G");
		// Text that isn't an integer is ignored, keeping the previous size.
		textBoxSize.OnValueChanged.DoEveryTime((string _value) =>
		{
			if (!int.TryParse(_value, out int size))
				return;
			
			setting = new(setting) { Size = size };
			OnValueChanged.Throw("");
		});

		cbLigatures.Checked = setting.UseLigatures;
		// Reads the checkbox state directly rather than the string argument.
		cbLigatures.OnValueChanged.DoEveryTime((string _value) =>
		{
			setting = new(setting) { UseLigatures = cbLigatures.Checked };
			OnValueChanged.Throw("");
		});

	}

	public object GetSettings()
	{
		return setting;
	}
	
	public void UpdateValue(Preference _pref)
	{
		// Stores the latest copy built by the control handlers.
		_pref.update(setting);
	}
}
