/*
 * Offers a combo box for choosing an extension function name, or a default entry, as the value of
 * an HTML5 preference. Initialise stores the preference and its parameter values and adds a
 * generic combobox layout. The one-time layout handler labels the row and builds the list from the
 * default entry, the parameters and qualifying extension functions. It preselects the entry equal
 * to the stored value, and GetSettings returns the selected label's localisation key or caption.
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
  [SettingsGadget(ePrefType.html5loading)]
  public class Html5LoadingGadget : StackPanel, ISettingsGadget
  {
    private string m_setting = "";
    private ComboBox m_combobox = null;
    private List<string> m_combosettings = new List<string>();
    private Preference m_pref;

    public ref WeakEventStruct<InputValueChanged> OnValueChanged => ref m_backing_OnValueChanged;
    public ref WeakEventStruct<InputValueChanged> OnForceSave => ref m_backing_OnForceSave;

    private WeakEventStruct<InputValueChanged> m_backing_OnValueChanged = new WeakEventStruct<InputValueChanged>();
    private WeakEventStruct<InputValueChanged> m_backing_OnForceSave = new WeakEventStruct<InputValueChanged>();

    public Html5LoadingGadget()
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
        // Parameter values from the preference attributes follow the default entry and come before
        // the function names.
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

      // Add in default values and js defintions from extensions
      m_combosettings.Insert(0, "<use default>");
      // Every function in every file of every GMExtension resource is scanned. Only functions
      // declared with exactly six arguments are added, by name, after the parameter values.
      var extension_resources = ProjectInfo.Current.GetResourcesByType<GMExtension>();
      foreach (var ext in extension_resources)
      {
        GMExtension data = ext as GMExtension;
        var all_files = data.files;
        foreach (var file in all_files)
        {
          List<GMExtensionFunction> functions = file.functions;
          foreach (var func in functions)
          {
            if (func.args.Count == 6)
            {
              m_combosettings.Add(func.name);
            }
          }
        }
      }

      int index = 0;
      for (int i = 0; i < m_combosettings.Count; i++)
      {
        Label item = new Label();
        item.Caption = m_combosettings[i];
        if (i == 0)
          item.LocalisationCaption = "use_default";

        // The raw stored value is matched with no path stripping. A duplicate name makes the last
        // match win, and no match leaves the default entry at index 0 selected.
        if (m_setting == item.Caption) // No change if setting doesn't exist
        {
          index = i;
        }
        m_combobox.AddItem(item);
      }
      m_combobox.SelectionListBox.SelectListItem(index);

      // Forwarding is wired only if OnValueChanged has listeners when the layout is created.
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
        // The default entry returns its localisation key use_default; every other entry returns
        // its caption.
        if (string.IsNullOrEmpty(sel.LocalisationCaption))
          return sel.Caption;
        else
          return sel.LocalisationCaption;
      }
      return "";
    }

    /// <summary>
    /// Nothing is refreshed here; the list and its selection are built only once, when the layout
    /// is created.
    /// </summary>
    public void UpdateValue(Preference _pref)
    {
    }
  }
}
