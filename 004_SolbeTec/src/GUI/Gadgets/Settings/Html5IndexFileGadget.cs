/*
 * Offers a combo box for choosing which included HTML file the HTML5 index preference points at.
 * Initialise stores the preference and its parameter values and adds a generic combobox layout.
 * The one-time layout handler labels the row and builds the list: a default entry, then those
 * parameters, then the project's .html and .htm included files. It preselects the entry that
 * matches the stored value, and GetSettings reads the selected label back.
 */
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Resources;
using SolbeTec.GUI.Layout;
using System.Collections.Generic;
using System.Linq;

namespace SolbeTec.GUI.Gadgets.Settings
{
  [SettingsGadget(ePrefType.html5index)]
  public class Html5IndexFileGadget : StackPanel, ISettingsGadget
  {
    private string m_setting = "";
    private ComboBox m_combobox = null;
    private List<string> m_combosettings = new List<string>();
    private Preference m_pref;

    public ref WeakEventStruct<InputValueChanged> OnValueChanged => ref m_backing_OnValueChanged;
    public ref WeakEventStruct<InputValueChanged> OnForceSave => ref m_backing_OnForceSave;

    private WeakEventStruct<InputValueChanged> m_backing_OnValueChanged = new WeakEventStruct<InputValueChanged>();
    private WeakEventStruct<InputValueChanged> m_backing_OnForceSave = new WeakEventStruct<InputValueChanged>();

    public Html5IndexFileGadget()
    {

    }

    public void Initialise(Preference _pref, GMOptionsBase _optionsResourceID)
    {
      this.StyleName = "settings_gadget_stack_panel";

      this.OnRender.DoEveryTime(RenderContent);
      this.OnLayoutCreated.DoOnce(ThisLayoutCreated);

      m_setting = (string)_pref.value;
      m_pref = _pref;

      // Get the possible values for this setting
      if (m_pref.Attributes.parameters.Count() > 0)
      {
        // Parameters from the preference attributes become choices that sit after the default
        // entry and before the file names.
        for (int i = 0; i < m_pref.Attributes.parameters.Count(); i++)
          m_combosettings.Add(m_pref.Attributes.parameters[i].ToString());
      }

      // Add the appropriate layout...
      AddLayout(LayoutManager.RetrieveLayout(LayoutManager.RetrieveLayoutID("settings_layout_combobox")));

      LayoutCreated();
    }


    private void ThisLayoutCreated()
    {
      Label setting_name = FindGadget<Label>("setting_name", true);
      // The caption falls back from the localised description, to the plain description, to the
      // preference name.
      if (!string.IsNullOrEmpty(m_pref.Attributes.localised_description))
      {
        setting_name.LocalisationCaption = m_pref.Attributes.localised_description;
      }
      else if (!string.IsNullOrEmpty(m_pref.Attributes.description))
      {
        setting_name.Caption = m_pref.Attributes.description;
      }
      else
      {
        setting_name.Caption = m_pref.Attributes.name;
      }


      m_combobox = FindGadget<ComboBox>("setting_value", true);
      if (m_combobox == null)
        return;

      // Add in default values and filenames of .html files
      m_combosettings.Insert(0, "<use default>");
      // The Insert above puts the default entry first; this loop appends the matching files after
      // the parameters.
      foreach (GMIncludedFile file in ProjectInfo.Current.IncludedFiles)
      {
        string ext = FileAPIPath.GetExtension(file.name);
        // The datafiles folder prefix is removed so entries are relative to it. For example,
        // datafiles plus a separator plus index.html becomes index.html.
        string combo_path = FileAPIPath.Combine(file.filePath, file.name).Replace("datafiles" + FileAPIPath.DirectorySeparatorChar, "");
        if (ext == ".html" || ext == ".htm")
        {
          m_combosettings.Add(combo_path);
        }
      }

      int index = 0;
      // The stored value is stripped in the same way so it can match the list captions.
      string current_setting = m_setting.Replace("datafiles" + FileAPIPath.DirectorySeparatorChar, "");
      for (int i = 0; i < m_combosettings.Count; i++)
      {
        Label item = new Label();
        item.Caption = m_combosettings[i];
        if (i == 0)
          item.LocalisationCaption = "use_default";

        // When several captions match, the last one wins. With no match, index stays 0 and the
        // default entry is selected.
        if (current_setting == item.Caption) // No change if setting doesn't exist
        {
          index = i;
        }
        m_combobox.AddItem(item);
      }
      m_combobox.SelectionListBox.SelectListItem(index);

      if (OnValueChanged.HasListeners)
      {
        m_combobox.OnValueChanged.DoEveryTime((string value) =>
        {
          OnValueChanged.Throw(value);
        });
      }
    }

    public object GetSettings()
    {
      if (m_combobox.SelectionListBox.ItemCount == 0)
        return "";


      Label sel = m_combobox.SelectionListBox.GadgetSelections.First() as Label;
      if (sel != null)
      {
        // The default entry carries the localisation key use_default, so choosing it returns that
        // key rather than its displayed caption. File and parameter entries return their caption.
        if (string.IsNullOrEmpty(sel.LocalisationCaption))
          return sel.Caption;
        else
          return sel.LocalisationCaption;
      }
      return "";
    }

    public void UpdateValue(Preference _pref)
    {
    }
  }
}
