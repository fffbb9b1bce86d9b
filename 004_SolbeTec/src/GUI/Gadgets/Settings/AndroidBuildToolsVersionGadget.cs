/*
 * Lists Android API levels from 1 up to the highest one found in the configured SDK location and
 * preselects the level stored in the target SDK option. When the selection changes, it derives the
 * target, compile and minimum SDK levels plus the build tools and support library versions, then
 * runs "refresh_options". Initialise reads the preference and picks a layout, using a warning
 * variant when an Android target below 34 is set. It also registers MyLayoutCreated to run once
 * when the layout is created, which fills the combo box and hooks up the selection handler. Both
 * steps share the lazily detected highest version.
 */
using System.Linq;
using System.Reflection;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Gadgets.Settings;
using SolbeTec.GUI.Layout;
using SolbeTec.Plugins;
using SolbeTec.Plugins.Build;
using static SolbeTec.Plugins.Build.Preferences;
using SolbeTec.Resources;

namespace SolbeTec.GUI.Gadgets.Settings
{
    [SettingsGadgetAttribute(ePrefType.android_build_tools_version, typeof(AndroidBuildToolsVersionGadget))]
    public class AndroidBuildToolsVersionGadget : Grid, ISettingsGadget
    {
        /// <summary>
        /// Preference value cast to bool in Initialise and returned unchanged by GetSettings.
        /// </summary>
        bool m_settings;

        ComboBox m_versionToUse;
        Label m_apiWarningLabel;
        private string m_target;
        /// <summary>
        /// Zero means detection has not run or found nothing, so Initialise and MyLayoutCreated
        /// both retry detection while it is still zero.
        /// </summary>
        private int m_highestDetectedVersion;
        public ref WeakEventStruct<InputValueChanged> OnValueChanged { get { return ref m_backing_OnValueChanged; } }
        public ref WeakEventStruct<InputValueChanged> OnForceSave { get { return ref m_backing_OnForceSave; } }
        private WeakEventStruct<InputValueChanged> m_backing_OnValueChanged = new WeakEventStruct<InputValueChanged>();
        private WeakEventStruct<InputValueChanged> m_backing_OnForceSave = new WeakEventStruct<InputValueChanged>();
        /// <summary>
        /// Set only at the end of MyLayoutCreated; UpdateVersions uses it to choose between
        /// refreshing options immediately or after the next window layout.
        /// </summary>
        bool m_configured = false;
        public AndroidBuildToolsVersionGadget()
        {
        }

        public void Initialise(Preference _pref, GMOptionsBase _optionsResourceID)
        {
            // The preference value must be a boxed bool, otherwise this cast throws
            // InvalidCastException.
            m_settings = (bool)_pref.value;

            // Amazon Fire is tested first, so a name containing both strings maps to it; a name
            // containing neither leaves m_target null, which skips every Android-only step below.
            if (_pref.name.Contains("Amazon Fire"))
                m_target = "Amazon Fire";
            else if (_pref.name.Contains("Android"))
                m_target = "Android";

            GMAndroidOptions andOpts = Plugins.Build.Common.GetPlatformOptions<GMAndroidOptions>();

            if (m_highestDetectedVersion == 0)
            {
                DetectHighestVersion();
            }


            StyleName = "androidoptions_tools_version";
            string resource = "settings_layout_androidtoolsversion";

            // Check to see if we need a warning
            if ("Android" == m_target && !string.IsNullOrWhiteSpace(andOpts.option_android_target_sdk))
            {
                int targetSetting;
                // An unparsable target falls back to the detected maximum; for example "abc" with
                // 33 detected still gets the warning layout.
                if (!int.TryParse(andOpts.option_android_target_sdk, out targetSetting))
                    targetSetting = m_highestDetectedVersion;

                if (targetSetting < 34)
                {
                    resource = "settings_layout_androidtoolsversionwithwarning";
                    StyleName = "androidoptions_tools_version_warning";
                }
            }


            OnRender.DoEveryTime(RenderContent);
            OnLayoutCreated.DoOnce(MyLayoutCreated);

            // The layout is attached before LayoutCreated fires, so the FindGadget lookups in
            // MyLayoutCreated can find its named children.
            AddLayout(LayoutManager.RetrieveLayout(LayoutManager.RetrieveLayoutID(resource)), null);
            LayoutCreated();
        }

        private void MyLayoutCreated()
        {
            m_versionToUse = FindGadget<ComboBox>("versionToUse");
            m_apiWarningLabel = FindGadget<Label>("setting_label_api_warning");

            // Without the combo box nothing is populated and m_configured stays false, so later
            // option refreshes are always deferred.
            if (null == m_versionToUse)
            {
                return;
            }

            GMAndroidOptions andOpts = Plugins.Build.Common.GetPlatformOptions<GMAndroidOptions>();

            if (m_highestDetectedVersion == 0)
            {
                DetectHighestVersion();
            }


            int setting;
            if (!int.TryParse(andOpts.option_android_target_sdk, out setting))
                setting = m_highestDetectedVersion;

            // When no SDK version is detected, a single selected "none" entry is shown; it has no
            // Tag, so UpdateVersions ignores it.
            if (m_highestDetectedVersion == 0)
            {
                Label versionNone = new Label();
                versionNone.LocalisationCaption = "ComboBox_FlagMode_NoneSelected";
                m_versionToUse.AddItem(versionNone);
                m_versionToUse.SelectionListBox.SelectLastItem();
            }
            
            // Each entry's Tag holds its level as text, which UpdateVersions parses back. The
            // entry matching the setting is selected as it is appended, and a setting outside
            // 1..max leaves the loop's entries unselected.
            for (int i = 1; i <= m_highestDetectedVersion; ++i)
            {
                Label version = new Label("API Level " + i);
                version.Tag = i.ToString();
                m_versionToUse.AddItem(version);

                if (i == setting)
                {
                    m_versionToUse.SelectionListBox.SelectLastItem();
                }
            }

            m_versionToUse.OnSelectionChange.DoEveryTime(UpdateVersions);

            // An Android target with no stored target SDK writes the derived options from the
            // current selection straight away.
            if (("Android" == m_target) && string.IsNullOrWhiteSpace(andOpts.option_android_target_sdk))
                UpdateVersions(m_versionToUse.SelectionListBox.GadgetSelections[0]);

            if (m_settings)
            {
                ApplySettings();
            }

            // Prepare the API level changed warning
            if ("Android" == m_target && !string.IsNullOrWhiteSpace(andOpts.option_android_target_sdk) && null != m_apiWarningLabel)
            {
                int targetSetting;
                if (!int.TryParse(andOpts.option_android_target_sdk, out targetSetting))
                    targetSetting = m_highestDetectedVersion;
                // Below 33 shows the stronger message and exactly 33 shows the 34 message; 34 and
                // above add no label.
                if (targetSetting < 33)
                {
                    m_apiWarningLabel.LocalisationCaption = "preferences_androidapilevelwarning33";
                    AddChildGadget(m_apiWarningLabel, 1, 0, 1, 2);
                }
                else if (targetSetting < 34)
                {
                    m_apiWarningLabel.LocalisationCaption = "preferences_androidapilevelwarning34";
                    AddChildGadget(m_apiWarningLabel, 1, 0, 1, 2);
                }
            }


            m_configured = true;
            RetranslateEventsToGadgets(m_versionToUse, FindGadget<Label>("setting_label"));
        }

        private void ApplySettings()
        {

        }

        public object GetSettings()
        {
            return m_settings;
        }

        public void UpdateValue(Preference _pref)
        {

            // Only the last dot-separated segment of the preference name is compared against the
            // Prefs full_name of this class's public properties.
            string[] parts = _pref.name.Split('.');
            string name = parts[parts.Length - 1];

            System.Reflection.PropertyInfo[] properties = typeof(AndroidBuildToolsVersionGadget).GetProperties();
            foreach (var prop in properties)
            {
                Prefs attributes = prop.GetCustomAttribute<Prefs>();
                if (null != attributes)
                {
                    if (attributes.full_name.Equals(name))
                    {
                        PreferencesManager.SetValue(_pref.value, m_settings, prop);
                        break;
                    }
                }
            }

            ApplySettings();
        }


        private void DetectHighestVersion()
        {
            m_highestDetectedVersion = Common.GetAndroidSDKLatestVersion(android_preferences.sdk_location);
        }

        private void UpdateVersions(GUIBase _selection)
        {
            // Entries without a text Tag, such as the "none" entry, change nothing.
            string text = _selection.Tag as string;
            if(string.IsNullOrWhiteSpace(text))
            {
                return;
            }

            // Only the text before the first dot is parsed, so "30" and "30.0" both give 30; text
            // that is not a number throws FormatException.
            int api = int.Parse(text.Split(new string[] { "." }, System.StringSplitOptions.RemoveEmptyEntries)[0]);

            GMAndroidOptions androidOptions = Plugins.Build.Common.GetPlatformOptions<GMAndroidOptions>();

            // Caps the level at the highest SDK version found, so the options never name a level
            // that is not installed.
            if (api > m_highestDetectedVersion)
            {
                api = m_highestDetectedVersion;
            }

            // Worked values: API 22 gives compile 22, build tools "23.0.2", support "23.1.1",
            // minimum 9. API 27 gives "27.0.0" for both, minimum 14. API 29 gives build tools
            // "28.0.3", minimum 21. API 31 gives build tools "", support "31.0.0", minimum 21.
            int targetSDK = api;
            int compileSDK = api;
            int buildTools = api;
            int supportLib = api;
            int minimumSDK = 4;

            string buildToolsString = "23.0.2";
            string supportLibString = "23.1.1";

            // Compile SDK never drops below 21, so API 19 still compiles against 21.
            if (compileSDK < 21)
                compileSDK = 21;
            if (buildTools < 24)
                buildTools = 23;
            else
                buildToolsString = buildTools+ ".0.0";

            if (supportLib < 24)
                supportLib = 23;
            else
                supportLibString = supportLib + ".0.0";

            if (api < 26)
                minimumSDK = 9;
            else if (api < 28)
                minimumSDK = 14;
            else
            {
                minimumSDK = 21;
                if (api < 30)
                    buildToolsString = "28.0.3";
                else
                    buildToolsString = "";
            }

            androidOptions.option_android_build_tools = buildToolsString;
            androidOptions.option_android_support_lib = supportLibString;
            androidOptions.option_android_target_sdk = targetSDK.ToString();
            androidOptions.option_android_compile_sdk = compileSDK.ToString();
            androidOptions.option_android_minimum_sdk = minimumSDK.ToString();

            // Before setup finishes, the refresh is queued once for after the next window layout
            // instead of running mid-construction.
            if (m_configured)
            {
                Command.execute("refresh_options", androidOptions);
            }
            else
            {
                WindowManager.OnPostLayout.DoOnce(delegate { Command.execute("refresh_options", androidOptions); });
            }
        }
    }
}
