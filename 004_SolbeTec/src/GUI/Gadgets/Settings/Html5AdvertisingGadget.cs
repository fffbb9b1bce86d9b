/*
 * Edits five advertising slots and stores them in one preference string; each slot is a key text
 * box plus a combo box of ad types. Initialise fills the type list and adds the layout. The
 * one-time layout handler then finds the ten controls and loads the type names into each combo.
 * Finally UpdateValue parses the current preference value into them. GetSettings builds the string
 * back from the controls in the same field order that UpdateValue reads.
 */
using SolbeTec.GUI.Layout;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Resources;
using SolbeTec.GUI;

using System.Collections.Generic;
using System.Linq;

namespace SolbeTec.GUI.Gadgets.Settings
{
  [SettingsGadget(ePrefType.html5advertising)]
  public class Html5AdvertisingGadget : Group, ISettingsGadget
  {
    private string m_setting = "";
    private TextBox m_key0;
    private ComboBox m_type0;

    private TextBox m_key1;
    private ComboBox m_type1;

    private TextBox m_key2;
    private ComboBox m_type2;

    private TextBox m_key3;
    private ComboBox m_type3;

    private TextBox m_key4;
    private ComboBox m_type4;

    /// <summary>
    /// The order of these names defines the stored value, because a slot saves its list position:
    /// Banner is 0 and Interstitial is 5. Reordering them changes the meaning of saved preferences.
    /// </summary>
    private List<string> m_types = new List<string>();
    private List<string> m_keys = new List<string>();

    public ref WeakEventStruct<InputValueChanged> OnValueChanged => ref m_backing_OnValueChanged;
    public ref WeakEventStruct<InputValueChanged> OnForceSave => ref m_backing_OnForceSave;

    private WeakEventStruct<InputValueChanged> m_backing_OnValueChanged = new WeakEventStruct<InputValueChanged>();
    private WeakEventStruct<InputValueChanged> m_backing_OnForceSave = new WeakEventStruct<InputValueChanged>();

    public Html5AdvertisingGadget()
    {

    }

    public void Initialise(Preference _pref, GMOptionsBase _optionsResourceID)
    {
      OnRender.DoEveryTime(RenderContent);
      OnLayoutCreated.DoOnce(ThisLayoutCreated);
      m_setting = (string)_pref.value;

      StyleName = "html5advertising_style";

      // This must run before the layout handler, which copies m_types into each combo box.
      SetTypes();

      AddLayout(LayoutManager.RetrieveLayout(LayoutManager.RetrieveLayoutID("settings_layout_html5advertising")));
      LayoutCreated();

      UpdateValue(_pref);
    }


    private void ThisLayoutCreated()
    {
      m_key0 = FindGadget<TextBox>("key0", true);
      m_type0 = FindGadget<ComboBox>("type0", true);

      m_key1 = FindGadget<TextBox>("key1", true);
      m_type1 = FindGadget<ComboBox>("type1", true);

      m_key2 = FindGadget<TextBox>("key2", true);
      m_type2 = FindGadget<ComboBox>("type2", true);

      m_key3 = FindGadget<TextBox>("key3", true);
      m_type3 = FindGadget<ComboBox>("type3", true);

      m_key4 = FindGadget<TextBox>("key4", true);
      m_type4 = FindGadget<ComboBox>("type4", true);

      SetComboBox(m_type0);
      SetComboBox(m_type1);
      SetComboBox(m_type2);
      SetComboBox(m_type3);
      SetComboBox(m_type4);


      // Forwarding is wired only if OnValueChanged has listeners when the layout is created; each
      // key and type control then passes its new value on unchanged.
      if (OnValueChanged.HasListeners)
      {
        m_key0?.OnTextChanged.DoEveryTime((string value) =>
        {
          OnValueChanged.Throw(value);
        });

        m_key1?.OnTextChanged.DoEveryTime((string value) =>
        {
          OnValueChanged.Throw(value);
        });

        m_key2?.OnTextChanged.DoEveryTime((string value) =>
        {
          OnValueChanged.Throw(value);
        });

        m_key3?.OnTextChanged.DoEveryTime((string value) =>
        {
          OnValueChanged.Throw(value);
        });

        m_key4?.OnTextChanged.DoEveryTime((string value) =>
        {
          OnValueChanged.Throw(value);
        });

        m_type0?.OnValueChanged.DoEveryTime((string value) =>
        {
          OnValueChanged.Throw(value);
        });

        m_type1?.OnValueChanged.DoEveryTime((string value) =>
        {
          OnValueChanged.Throw(value);
        });

        m_type2?.OnValueChanged.DoEveryTime((string value) =>
        {
          OnValueChanged.Throw(value);
        });

        m_type3?.OnValueChanged.DoEveryTime((string value) =>
        {
          OnValueChanged.Throw(value);
        });

        m_type4?.OnValueChanged.DoEveryTime((string value) =>
        {
          OnValueChanged.Throw(value);
        });
      }

    }

    public object GetSettings()
    {
      // Each slot gives its key and its type index, each followed by a '|'. For example, key "abc"
      // with Banner in slot 0 and everything else empty gives "abc|0|||||||||". That string splits
      // into 11 parts, the last one empty because of the trailing separator. Keys are trimmed, and
      // a combo with no selection contributes an empty type.
      string pref_value = m_key0.Text.Trim() + "|" + GetType(m_type0) + "|" +
                          m_key1.Text.Trim() + "|" + GetType(m_type1) + "|" +
                          m_key2.Text.Trim() + "|" + GetType(m_type2) + "|" +
                          m_key3.Text.Trim() + "|" + GetType(m_type3) + "|" +
                          m_key4.Text.Trim() + "|" + GetType(m_type4) + "|";

      return pref_value;
    }

    public void UpdateValue(Preference _pref)
    {
      string[] split = _pref.value.ToString().Split('|');
      // Any value that does not split into exactly 11 parts, the shape GetSettings produces,
      // leaves every control unchanged.
      if (split.Length != 11)
      {
        return;
      }

      int index;

      m_key0.Text = split[0];
      // An empty or non-numeric type field keeps the combo's current selection instead of changing
      // it.
      if (int.TryParse(split[1], out index))
        m_type0.SelectionListBox.SelectListItem(index);

      m_key1.Text = split[2];
      if (int.TryParse(split[3], out index))
        m_type1.SelectionListBox.SelectListItem(index);

      m_key2.Text = split[4];
      if (int.TryParse(split[5], out index))
        m_type2.SelectionListBox.SelectListItem(index);

      m_key3.Text = split[6];
      if (int.TryParse(split[7], out index))
        m_type3.SelectionListBox.SelectListItem(index);

      m_key4.Text = split[8];
      if (int.TryParse(split[9], out index))
        m_type4.SelectionListBox.SelectListItem(index);
    }

    private void SetTypes()
    {
      m_types.Add("Banner");
      m_types.Add("MRect");
      m_types.Add("Full Banner");
      m_types.Add("Leaderboard");
      m_types.Add("Sky Scraper");
      m_types.Add("Interstitial");
    }

    private void SetComboBox(ComboBox _box)
    {
      foreach (string type in m_types)
      {
        Label item = new Label();
        item.Caption = type;
        _box.AddItem(item);
      }
    }

    /// <summary>
    /// Returns the list position of the first selected item as text, which is the form UpdateValue
    /// parses back. With no selection it returns an empty string.
    /// </summary>
    private string GetType(ComboBox _box)
    {
      if (_box.SelectionListBox.GadgetSelections.Count > 0)
      {
        return _box.SelectionListBox.GetListItemIndex(_box.SelectionListBox.GadgetSelections.First()).ToString();
      }
      return "";
    }
  }
}
