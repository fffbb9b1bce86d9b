/*
 * Shows two checkboxes for the Android ProGuard minifying and shrinking flags of a
 * GMAndroidOptions object and writes each toggle straight back into that object. The one-time
 * layout handler finds the checkboxes and copies the stored flags into them. It then wires toggles
 * that keep shrinking dependent on minifying. GetSettings only asks for a project save, because
 * the values already live in the options object.
 */
using SolbeTec.GUI.Gadgets;
using SolbeTec.Resources;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.GUI.Layout;
using SolbeTec.GUI;

namespace SolbeTec.GUI.Gadgets.Settings
{
  [SettingsGadget(ePrefType.android_proguard, typeof(AndroidProguardOptions))]
  public class AndroidProguardOptionsGadget : StackPanel, ISettingsGadget
  {
    private GMAndroidOptions mOptions;

    private CheckBox mMinifying;
    private CheckBox mShrinking;

    public ref WeakEventStruct<InputValueChanged> OnValueChanged => ref m_backing_OnValueChanged;
    public ref WeakEventStruct<InputValueChanged> OnForceSave => ref m_backing_OnForceSave;

    private WeakEventStruct<InputValueChanged> m_backing_OnValueChanged = new WeakEventStruct<InputValueChanged>();
    private WeakEventStruct<InputValueChanged> m_backing_OnForceSave = new WeakEventStruct<InputValueChanged>();

    public AndroidProguardOptionsGadget()
    {
    }

    public void Initialise(Preference _pref, GMOptionsBase _optionsResourceID)
    {
      this.StyleName = "settings_gadget_stack_panel_vertical";

      this.OnRender.DoEveryTime(RenderContent);

      // Registered before the layout is added and LayoutCreated() is called, so this handler is in
      // place when that happens.
      this.OnLayoutCreated.DoOnce(Gadget_LayoutCreated);

      mOptions = (_optionsResourceID as GMAndroidOptions);

      // Add the appropriate layout...
      this.AddLayout(LayoutManager.RetrieveLayout(LayoutManager.RetrieveLayoutID("settings_layout_androidproguardgadget")));

      LayoutCreated();
    }


    private void Gadget_LayoutCreated()
    {
      mMinifying = FindGadget<CheckBox>("minifying", true);
      mShrinking = FindGadget<CheckBox>("shrinking", true);

      // The stored values are copied in before the update handlers are attached, so filling the
      // boxes runs none of the linking logic below.
      ApplySettings();

      // Handlers are attached only if OnValueChanged has a listener at this point; without one,
      // toggling a box is not written into mOptions.
      if (OnValueChanged.HasListeners)
      {
        mMinifying?.OnUpdated.DoEveryTime((bool value) =>
        {
          mOptions.option_android_proguard_minifying = mMinifying.Checked;
          // Clearing minifying also clears shrinking, in both the box and the options, so
          // shrinking is never left on without minifying.
          if (mShrinking.Checked && (mMinifying.Checked == false))
            mOptions.option_android_proguard_shrinking = mShrinking.Checked = false;
          OnValueChanged.Throw(value);
        });

        mShrinking?.OnUpdated.DoEveryTime((bool value) =>
        {
          mOptions.option_android_proguard_shrinking = mShrinking.Checked;
          // Checking shrinking turns minifying on as well, which is the other half of the same
          // rule.
          if (mShrinking.Checked)
            mOptions.option_android_proguard_minifying = mMinifying.Checked = true;
          OnValueChanged.Throw(value);
        });
      }
    }


    private void ApplySettings()
    {
      if (mMinifying != null) mMinifying.Checked = mOptions.option_android_proguard_minifying;
      if (mShrinking != null) mShrinking.Checked = mOptions.option_android_proguard_shrinking;
    }

    public object GetSettings()
    {
      // The handlers have already written the values into mOptions, so nothing is returned and the
      // only work is asking for the project to be saved.
      UpdateSettings();

      return null;
    }

    public void UpdateValue(Preference _pref)
    {
      ApplySettings();
    }

    public void UpdateSettings()
    {
      FileIO.RequestProjectSave();
    }
  }

}
