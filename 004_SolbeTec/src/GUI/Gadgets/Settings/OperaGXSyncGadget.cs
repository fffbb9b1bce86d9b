/*
 * Shows one long button that starts a settings synchronisation through an OperaGxSettingsMediator
 * chosen by the preference name. Initialise keeps the preference and options and fetches the
 * mediator. It then builds the single-button layout and hooks the button's click to the mediator.
 * The gadget holds no editable value of its own.
 */
using SolbeTec.GUI.Gadgets.Settings.OperaGxSync;
using SolbeTec.GUI.Layout;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Resources;
using SolbeTec.GUI;

namespace SolbeTec.GUI.Gadgets.Settings
{
  [SettingsGadget(ePrefType.sso_login)]
  public class OperaGXSyncGadget : StackPanel, ISettingsGadget
  {
    Preference m_pref;
    GMOptionsBase m_optionsResourceID;

    public Button button { get; private set; }

    public ref WeakEventStruct<InputValueChanged> OnValueChanged => ref m_backing_OnValueChanged;
    public ref WeakEventStruct<InputValueChanged> OnForceSave => ref m_backing_OnForceSave;

    private WeakEventStruct<InputValueChanged> m_backing_OnValueChanged = new WeakEventStruct<InputValueChanged>();
    private WeakEventStruct<InputValueChanged> m_backing_OnForceSave = new WeakEventStruct<InputValueChanged>();

    public string Name => m_pref.name;

    /// <summary>
    /// Always returns an empty string, because synchronisation happens on the button click and not
    /// through a saved value.
    /// </summary>
    public object GetSettings()
    {
      return "";
    }

    OperaGxSettingsMediator synchronizer;
    public void Initialise(Preference _pref, GMOptionsBase _optionsResourceID)
    {
      m_pref = _pref;
      m_optionsResourceID = (_optionsResourceID);

      // The mediator is fetched before AddLayout, because the click handler attached there calls
      // into it.
      synchronizer = OperaGxSettingsMediator.GetInstance(_pref.name);

      AddLayout();
    }

    private void AddLayout()
    {
      this.StyleName = "settings_long_button";
      AddLayout(LayoutManager.RetrieveLayout(LayoutManager.RetrieveLayoutID("settings_layout_singlebutton")));
      LayoutCreated();

      // The button is looked up right after LayoutCreated() rather than in an OnLayoutCreated
      // handler. If no gadget named button exists, no click handler is attached.
      button = FindGadget<Button>("button", true);

      if (button != null)
      {
        button.OnButtonClick.DoEveryTime(synchronizer.SynchronizeWithGxcAndUpdate);
      }
    }

    public void UpdateValue(Preference _pref)
    {
      // Only writes a debug line, since the button has no state to refresh.
      StudioConsole.WriteLine(eOutputStream.Debug, "value updated");
    }
  }
}
