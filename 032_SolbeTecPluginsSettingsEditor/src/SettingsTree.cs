/*
 * Runs a settings window. It builds a navigation tree of preference categories and, for the
 * category the user selects, a content tree of editing gadgets, one per preference. Each content
 * tree is cached under its category path. The preference lists come from OnGetSettings listeners.
 * Gadgets come from SettingsGadgetFactory or from a named layout plus a per-type setup function,
 * and each is recorded as a SettingsEntry in m_valueGadgets. Any edit enables Apply through
 * SetApply. Saving first runs each gadget's confirmation UI in turn, then converts each live
 * gadget's value and passes it to OnSaveSetting inside a PreferencesManager update batch before
 * writing the user preferences. Closing the window destroys the cached trees and unhooks the
 * global language and preference-load events. The class also imports preferences from a
 * neighbouring install folder (with revert), restores a page's defaults and jumps to a named
 * setting.
 */
using Core.CoreOS.FileAPI;
using CorePlugins.Attributes;
using Graphics.Text;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SolbeTec;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.FileAPI;
using SolbeTec.Graphics;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Gadgets.Settings;
using SolbeTec.GUI.Layout;
using SolbeTec.GUI.Styles;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Resources;
using Group = SolbeTec.GUI.Gadgets.Group;

namespace SolbeTec.Plugins.SettingsEditor
{
    /// <summary>
    /// GameOptionsTree derives from this class and is tested for with "is" in three places: it gets
    /// no restore-defaults hookup, it saves the project after the preferences, and it stores image
    /// copy destinations without macro expansion.
    /// </summary>
    internal class SettingsTree : SolbeTec.GUI.Gadgets.Settings.OperaGxSync.IOptionsSaver
    {
        /// <summary>
        /// A per-type setup routine that configures the value gadget taken from a layout. It
        /// returns true when the gadget had the expected type and was wired up. A false result
        /// makes CreateSettingsGadget throw for that preference.
        /// </summary>
        protected delegate bool PrefGadgetSetup(SettingsEntry _entry, GUIBase _containerGadget);

        /// <summary>
        /// Tag attached to content-tree nodes. Namespace is the setting path without its scope
        /// prefix, which ShowSetting searches for. Weighting orders siblings in
        /// CompareTreeNodesWeight, where lower values sort first.
        /// </summary>
        protected class ContentNodeTag
        {
            public string Namespace;
            public int Weighting;

            public ContentNodeTag(string _namespace, int _weighting)
            {
                Namespace = _namespace;
                Weighting = _weighting;
            }
        }

        /// <summary>
        /// Stored on an Image gadget's Tag by the image picker when the preference names a copy
        /// destination. At save time SetPreferenceFromGadget reads it to copy or convert srcPath
        /// into destPath. When optionsId is set, destPath is first mapped through its
        /// GetConfigFilePath.
        /// </summary>
        private class ImageCopyInfo
        {
            public string srcPath;
            public string destPath;
            public GMOptionsBase optionsId;

            public ImageCopyInfo(string _src, string _dest, GMOptionsBase _optionsId = null)
            {
                srcPath = _src;
                destPath = _dest;
                optionsId = _optionsId;
            }
        }

        /// <summary>
        /// Pairs a preference with the gadget that edits it. For layout-built gadgets, ValueGadget
        /// is the inner "setting_value" gadget rather than the whole container; for factory gadgets
        /// it is the whole gadget. Attributes is the preference's own Attributes object, captured
        /// when the gadget is created.
        /// </summary>
        internal class SettingsEntry
        {
            public Preference Pref;
            public GUIBase ValueGadget;
            public Prefs Attributes;

            public SettingsEntry(Preference _pref, Prefs _attr, GUIBase _gadget)
            {
                Pref = _pref;
                ValueGadget = _gadget;
                Attributes = _attr;
            }
        }

        /// <summary>
        /// Passed to SettingsGadgetFactory.CreateGadget and into each ImageCopyInfo, so copy
        /// destinations can be resolved against these options.
        /// </summary>
        public GMOptionsBase OptionsId;

        /// <summary>
        /// Navigation nodes keyed by their scope-less dotted path. For example, "cloud.Image
        /// Editor.Grid.size" creates the keys "Image Editor" and "Image Editor.Grid".
        /// </summary>
        internal Dictionary<string, TreeViewNode> m_nodeLookup;

        /// <summary>
        /// Entries for gadgets on every cached page, not just the visible one. Saving walks all of
        /// them and skips destroyed gadgets, so edits on a page the user has left are still saved.
        /// </summary>
        internal List<SettingsEntry> m_valueGadgets;

        /// <summary>
        /// Maps each preference type to its setup routine. It is filled in the constructor, and
        /// CreateSettingsGadget uses it for gadgets that are not made by the factory.
        /// </summary>
        protected Dictionary<ePrefType, PrefGadgetSetup> m_gadgetSetupFuncs;

        /// <summary>
        /// The content tree currently shown, or null when none is. Its Tag holds the navigation
        /// path it was built for, which RestoreDefaults and RefreshPage read back.
        /// </summary>
        internal TreeView m_contentTree;

        private Grid m_contentGrid;

        private Label m_contentLabel;

        /// <summary>
        /// Grouping nodes inside the content tree being built, keyed by their path below the page
        /// depth. It is cleared whenever a new content tree is started, so keys never collide
        /// across pages.
        /// </summary>
        private Dictionary<string, TreeViewNode> m_contentNodeLookup;

        /// <summary>
        /// Cache of built content trees keyed by navigation path. Returning to a category reuses
        /// its gadgets, together with any unsaved edits, instead of rebuilding them.
        /// </summary>
        private Dictionary<string, TreeView> m_contentTreeMap;

        /// <summary>
        /// The single colour dialog allowed open at a time. It is closed when another opens, when
        /// the page changes and when the window closes.
        /// </summary>
        private Window m_dialogWindow;

        private const string AppIconWarningTitleKey = "Warning_AppIconAlpha_Title";

        private const string AppIconWarningMessageKey = "Warning_AppIconAlpha_Message";

        private const string kGeneralSettings = "Settings";

        /// <summary>
        /// Built lazily from PrefsHelpTags the first time GetHelpTag needs it. It is not rebuilt
        /// afterwards.
        /// </summary>
        private Dictionary<string, string> m_helpTagLookup;

        /// <summary>
        /// The last navigation node passed to NavTreeNodeSelected, including null. RefreshContent
        /// selects it again to rebuild the visible page.
        /// </summary>
        private TreeViewNode m_selectedNode;

        /// <summary>
        /// Set during a preference import so the PreferencesManager.OnLoaded event does not rebuild
        /// the page partway through. The import calls RefreshContent itself once its files are in
        /// place.
        /// </summary>
        private bool IgnorePrefsLoadedEvent;

        public Window Window => m_window;

        internal IWindowInterface m_WindowManager { get; set; }

        internal Window m_window { get; set; }

        internal TreeView m_tree { get; set; }

        /// <summary>
        /// A flat list of pairs: preference path, help tag, preference path, help tag and so on. A
        /// trailing unpaired entry is ignored when the lookup is built.
        /// </summary>
        [CSS("help_tags", "set of preference path to help tag pairs for help lookup", eCSSMode.SetOrAppend)]
        public string[] PrefsHelpTags { get; set; }

        /// <summary>
        /// Each mediator is given every value gadget, with its preference, after a content tree is
        /// populated, and is then asked to initialise them.
        /// </summary>
        public ILayoutMediator[] LayoutMediators { get; set; }

        /// <summary>
        /// Listeners answer a path, or a wildcard path ending in ".*", with a
        /// List&lt;KeyValuePair&lt;string, Preference&gt;&gt;. Callers cast the result to that
        /// exact type.
        /// </summary>
        internal WeakEventStruct<GetSettingsList> OnGetSettings = new WeakEventStruct<GetSettingsList>();

        /// <summary>
        /// Receives each preference name with its converted value during a save. With no listeners
        /// attached, SaveSetting sends nothing.
        /// </summary>
        internal WeakEventStruct<SaveSettingValue> OnSaveSetting = new WeakEventStruct<SaveSettingValue>();

        /// <summary>
        /// Reverse of m_nodeLookup, mapping a navigation node to its path. GetHelpTag walks the
        /// selected node and its ancestors through it.
        /// </summary>
        private Dictionary<TreeViewNode, string> m_prefFromNodeLookup = new Dictionary<TreeViewNode, string>();

        /// <summary>
        /// Sort weights for navigation nodes, keyed by the untranslated category key; lower weights
        /// sort first. Keys not in the table get int.MaxValue. Equal weights fall back to an
        /// ordinal comparison of the English names, so "General" and "Code Editor", both 10, sort
        /// as "Code Editor" then "General". The table is static and shared by every instance.
        /// </summary>
        public static Dictionary<string, int> m_categoryWeighting = new Dictionary<string, int>
        {
            { "General Settings", 1 },
            { "Start Page", 5 },
            { "General", 10 },
            { "Drag and Drop", 20 },
            { "Image Editor", 30 },
            { "Sprite Editor", 40 },
            { "Font Editor", 57 },
            { "Object Editor", 50 },
            { "Script Editor", 55 },
            { "Room Editor", 60 },
            { "Spline Editor", 70 },
            { "Tile Sets Editor", 80 },
            { "Timelines", 90 },
            { "Extension Editor", 100 },
            { "Resource Tree", 110 },
            { "Text Editors", 120 },
            { "Code Editor", 10 },
            { "Visual Editor", 20 },
            { "debug", 100 },
            { "Languages", 130 },
            { "Feather Settings", 135 },
            { "Marketplace", 140 },
            { "Platform Settings", 150 },
            { "Plugins", 160 },
            { "Runtime Feeds", 170 },
            { "Master", 1 },
            { "Redefine Keys", 180 },
            { "Cronus", 190 },
            { "Beta Channel", int.MaxValue }
        };

        /// <summary>
        /// Builds the window from the named layout, whose first gadget is the Window. The layout
        /// also has to contain "settings_tree" and "content_tree". The OK, cancel, apply, import
        /// and restore buttons are looked up by id and are wired only when found. Finally the
        /// constructor subscribes to the static language and preference-load events, which
        /// WindowCloseEvent removes again.
        /// </summary>
        public SettingsTree(ModulePackage _ide, string _layout, string _localiseTitle = null, string[] _localiseArgs = null, bool _argsNeedLocalisation = true)
        {
            m_WindowManager = _ide.WindowManager;
            List<IGadget> gadgets = m_WindowManager.CreateLayout(_layout);
            m_window = (gadgets[0] as Window);
            // The title is localised only when a key is given. The arguments, and whether they are
            // localised in turn, apply only together with that key.
            if (!string.IsNullOrEmpty(_localiseTitle))
            {
                m_window.LocaliseTitle = _localiseTitle;
                if (_localiseArgs != null)
                {
                    m_window.WindowTitleBar.LocalisationArguments = _localiseArgs;
                    m_window.WindowTitleBar.ArgsNeedLocalisation = _argsNeedLocalisation;
                }
            }
            m_tree = (m_window.FindGadget("settings_tree") as TreeView);
            m_tree.AcceptDraggedNodes = false;
            m_tree.ClearSelectionOnEmptyClick = false;
            // Game option trees get no restore-defaults handler, even when the layout contains the
            // button.
            if (!(this is GameOptionsTree))
            {
                Button restoreButton = m_window.FindGadget<Button>("restore_defaults");
                if (restoreButton != null)
                {
                    restoreButton.OnButtonClick.DoEveryTime(RestoreDefaults);
                }
            }
            Button pref_ok_button = m_window.FindGadget("pref_ok_button") as Button;
            Button pref_cancel_button = m_window.FindGadget("pref_cancel_button") as Button;
            Button applyButton = m_window.FindGadget("pref_apply_button") as Button;
            if (pref_ok_button != null)
            {
                // Apply is enabled only after some gadget reported a change through SetApply. OK
                // therefore saves and closes only when there are unapplied edits, and otherwise
                // just closes. The save path closes the window at the end of SaveSettings, after
                // any confirmation UI has finished.
                pref_ok_button.OnButtonClick.DoEveryTime(delegate
                {
                    if (!applyButton.Deactivated)
                    {
                        SaveSettings(_bCloseWindow: true);
                    }
                    else
                    {
                        Close();
                    }
                });
            }
            if (pref_cancel_button != null)
            {
                pref_cancel_button.OnButtonClick.DoEveryTime(CancelSettings);
            }
            if (applyButton != null)
            {
                applyButton.Deactivated = true;
                // Apply starts disabled. After a click it saves without closing and disables
                // itself again until the next edit calls SetApply.
                applyButton.OnButtonClick.DoEveryTime(delegate
                {
                    SaveSettings(_bCloseWindow: false);
                    applyButton.Deactivated = true;
                });
            }
            Button importButton = m_window.FindGadget<Button>("pref_import_button");
            if (importButton != null)
            {
                importButton.OnButtonClick.DoEveryTime(ImportPreferences);
            }
            // WindowCloseEvent runs both when closing begins and when the window is destroyed. The
            // second run finds empty collections and removes handlers that are already gone, so
            // repeating it does no harm.
            m_window.OnCloseBegin.DoEveryTime(WindowCloseEvent);
            m_window.OnDestroyed.DoEveryTime(delegate
            {
                WindowCloseEvent();
            });
            m_nodeLookup = new Dictionary<string, TreeViewNode>();
            m_valueGadgets = new List<SettingsEntry>();
            // Every type listed here has a layout named "settings_layout_<type>". The children
            // type has no entry and no layout, because it only groups other preferences.
            m_gadgetSetupFuncs = new Dictionary<ePrefType, PrefGadgetSetup>();
            m_gadgetSetupFuncs.Add(ePrefType.boolean, PrefSetup_boolean);
            m_gadgetSetupFuncs.Add(ePrefType.slider, PrefSetup_slider);
            m_gadgetSetupFuncs.Add(ePrefType.box, PrefSetup_box);
            m_gadgetSetupFuncs.Add(ePrefType.text_multiline, PrefSetup_text_multiline);
            m_gadgetSetupFuncs.Add(ePrefType.text_multiline_loc, PrefSetup_text_multiline_loc);
            m_gadgetSetupFuncs.Add(ePrefType.text_multiline_standalone, PrefSetup_text_multiline_standalone);
            m_gadgetSetupFuncs.Add(ePrefType.text_int, PrefSetup_text_int);
            m_gadgetSetupFuncs.Add(ePrefType.text_float, PrefSetup_text_float);
            m_gadgetSetupFuncs.Add(ePrefType.text_string, PrefSetup_text_string);
            m_gadgetSetupFuncs.Add(ePrefType.text_filtered, PrefSetup_text_filtered);
            m_gadgetSetupFuncs.Add(ePrefType.text_path, PrefSetup_text_path);
            m_gadgetSetupFuncs.Add(ePrefType.text_filename, PrefSetup_text_filename);
            m_gadgetSetupFuncs.Add(ePrefType.text_date, PrefSetup_text_date);
            m_gadgetSetupFuncs.Add(ePrefType.text_email, PrefSetup_text_email);
            m_gadgetSetupFuncs.Add(ePrefType.weblink, PrefSetup_weblink);
            m_gadgetSetupFuncs.Add(ePrefType.label, PrefSetup_label);
            m_gadgetSetupFuncs.Add(ePrefType.helptaglink, PrefSetup_helptaglink);
            m_gadgetSetupFuncs.Add(ePrefType.text_ip, PrefSetup_text_ip);
            m_gadgetSetupFuncs.Add(ePrefType.text_password, PrefSetup_text_password);
            m_gadgetSetupFuncs.Add(ePrefType.text_id, PrefSetup_text_id);
            m_gadgetSetupFuncs.Add(ePrefType.text_hex, PrefSetup_text_hex);
            m_gadgetSetupFuncs.Add(ePrefType.colour, PrefSetup_colour);
            m_gadgetSetupFuncs.Add(ePrefType.Enum, PrefSetup_Enum);
            m_gadgetSetupFuncs.Add(ePrefType.image_path, PrefSetup_image_path);
            m_gadgetSetupFuncs.Add(ePrefType.font, PrefSetup_font);
            m_gadgetSetupFuncs.Add(ePrefType.button, PrefSetup_button);
            m_contentTree = (m_window.FindGadget("content_tree") as TreeView);
            m_contentTree.StyleName = "settings_treeview";
            m_contentLabel = (m_window.FindGadget("content_label") as Label);
            m_contentGrid = (m_window.FindGadget("settings_content_grid") as Grid);
            m_contentTree.AcceptDraggedNodes = false;
            m_contentNodeLookup = new Dictionary<string, TreeViewNode>();
            m_contentTreeMap = new Dictionary<string, TreeView>();
            m_tree.OnNodeSelected.DoEveryTime(NavTreeNodeSelected);
            Language.OnLanguageUpdated.DoEveryTime(OnLanguageUpdated);
            PreferencesManager.OnLoaded.DoEveryTime(OnPreferencesLoaded);
        }

        /// <summary>
        /// Preferences reloaded from outside rebuild the visible page, except during an import,
        /// which sets IgnorePrefsLoadedEvent and refreshes on its own.
        /// </summary>
        private void OnPreferencesLoaded()
        {
            if (!IgnorePrefsLoadedEvent)
            {
                RefreshContent();
            }
        }

        /// <summary>
        /// Rebuilds the breadcrumb caption in the new language from the path kept in the label's
        /// Tag.
        /// </summary>
        private void OnLanguageUpdated()
        {
            if (m_contentLabel != null)
            {
                UpdateLocalisedSettingsPathName(m_contentLabel.Tag as string);
            }
        }

        /// <summary>
        /// Has the signature of a gadget value-change handler and ignores the value. Every setup
        /// routine and the factory use it to enable the Apply button once anything is edited.
        /// </summary>
        internal void SetApply(string _value)
        {
            if (m_window.FindGadget("pref_apply_button") is Button button)
            {
                button.Deactivated = false;
            }
        }

        /// <summary>
        /// Given to the factory so a factory gadget can save the whole window at once, without
        /// closing it.
        /// </summary>
        public void ForceSave(string _value)
        {
            SaveSettings(_bCloseWindow: false);
        }

        internal void Close()
        {
            if (m_window != null)
            {
                m_window.Close();
            }
        }

        /// <summary>
        /// Destroys every cached content tree and clears all lookups, including the navigation
        /// maps. It also closes any colour dialog and detaches from the static events so this
        /// instance is no longer called back.
        /// </summary>
        private void WindowCloseEvent()
        {
            foreach (TreeView contentTree in m_contentTreeMap.Values)
            {
                contentTree.Destroy();
            }
            m_contentTreeMap.Clear();
            m_valueGadgets.Clear();
            m_contentNodeLookup.Clear();
            m_nodeLookup.Clear();
            m_prefFromNodeLookup.Clear();
            CloseColourDialog();
            Language.OnLanguageUpdated.Remove(OnLanguageUpdated);
            PreferencesManager.OnLoaded.Remove(OnPreferencesLoaded);
        }

        /// <summary>
        /// Drops every cached page and its entries, then selects the remembered navigation node
        /// again so the visible page is rebuilt from current preference values. Other pages are
        /// rebuilt only when next selected. The navigation tree itself is kept.
        /// </summary>
        internal void RefreshContent()
        {
            foreach (TreeView contentTree in m_contentTreeMap.Values)
            {
                contentTree.Destroy();
            }
            m_contentTreeMap.Clear();
            m_valueGadgets.Clear();
            m_contentNodeLookup.Clear();
            NavTreeNodeSelected(m_selectedNode);
        }

        private void CancelSettings()
        {
            m_window.Close();
        }

        /// <summary>
        /// Confirmation gadgets run one after another: each RunUI callback starts the next, and
        /// only after the last one are the accepted gadgets' extra settings and the preference save
        /// performed. For example, with two such gadgets where the first is rejected but asks for
        /// RestartGM and the second is accepted, only the second saves its extra settings, yet the
        /// restart is still requested. The ordinary preferences are saved whatever the answers.
        /// </summary>
        protected void SaveSettings(bool _bCloseWindow)
        {
            int nextListIndex = 0;
            List<ISettingsGadgetConfirmation> gadgetsList = GadgetsNeedingToRunUIBeforeSave();
            List<ISettingsGadgetConfirmation> saveList = new List<ISettingsGadgetConfirmation>();
            bool restartNeeded = false;
            // Declared first as null and then assigned, so the lambda can call itself from inside
            // the RunUI callback.
            Action processNextGadget = null;
            processNextGadget = delegate
            {
                if (nextListIndex < gadgetsList.Count)
                {
                    ISettingsGadgetConfirmation gadget = gadgetsList[nextListIndex++];
                    gadget.RunUI(m_window, delegate (ISettingsGadgetConfirmation.UIResult uiResult, ISettingsGadgetConfirmation.RestartMode restartMode)
                    {
                        if (uiResult == ISettingsGadgetConfirmation.UIResult.Accept)
                        {
                            saveList.Add(gadget);
                        }
                        if (restartMode == ISettingsGadgetConfirmation.RestartMode.RestartGM)
                        {
                            restartNeeded = true;
                        }
                        processNextGadget();
                    });
                }
                else
                {
                    foreach (ISettingsGadgetConfirmation item in saveList)
                    {
                        item.SaveAdditionalSettings();
                    }
                    VirtualSaveSettings(_bCloseWindow);
                    if (restartNeeded)
                    {
                        // One restart request is sent at most, however many gadgets asked for one.
                        Command.execute("request_restart_ide", "vsync_change", null, null);
                    }
                }
            };
            processNextGadget();
        }

        /// <summary>
        /// Collects, from every recorded entry, the value gadgets that implement the confirmation
        /// interface and say they need to show UI now.
        /// </summary>
        private List<ISettingsGadgetConfirmation> GadgetsNeedingToRunUIBeforeSave()
        {
            List<ISettingsGadgetConfirmation> list = new List<ISettingsGadgetConfirmation>();
            foreach (SettingsEntry valueGadget in m_valueGadgets)
            {
                if (valueGadget.ValueGadget is ISettingsGadgetConfirmation settingsGadgetConfirmation && settingsGadgetConfirmation.DoYouNeedToRunUI())
                {
                    list.Add(settingsGadgetConfirmation);
                }
            }
            return list;
        }

        /// <summary>
        /// Sends every gadget's value inside one UpdateBegin/UpdateEnd batch, then writes only the
        /// local preferences to the user directory. For game options an incremental project save
        /// follows, with an empty completion callback. Closing comes last, so it happens only after
        /// the save calls have returned.
        /// </summary>
        protected virtual void VirtualSaveSettings(bool _bCloseWindow)
        {
            PreferencesManager.UpdateBegin();
            SetPreferences();
            PreferencesManager.UpdateEnd();
            PreferencesManager.Save("${user_directory}", shouldSaveLocalPrefsOnly: true);
            if (this is GameOptionsTree)
            {
                IDE.SaveProjectIncremental(delegate
                {
                });
            }
            if (_bCloseWindow)
            {
                m_window.Close();
            }
        }

        /// <summary>
        /// The first entry whose value cannot be converted or sent throws SettingsTreeException,
        /// which stops the loop. Entries after it are not sent, and nothing that follows in the
        /// calling save runs.
        /// </summary>
        protected void SetPreferences()
        {
            foreach (SettingsEntry valueGadget in m_valueGadgets)
            {
                // Gadgets destroyed together with a discarded page may still have entries until
                // RefreshPage prunes them, so they are skipped here.
                if (valueGadget.ValueGadget.Destroyed)
                {
                    continue;
                }
                // A false result from SetPreferenceFromGadget and an exception inside it both end
                // in the same exception. Its message carries either "unhandled ePrefType" or the
                // caught exception text.
                bool handled = false;
                string err = "";
                try
                {
                    handled = SetPreferenceFromGadget(valueGadget.Pref, valueGadget.Attributes.GadgetType, valueGadget.ValueGadget);
                    if (!handled)
                    {
                        err = "unhandled ePrefType";
                    }
                }
                catch (Exception ex)
                {
                    err = ex.ToString();
                }
                if (!handled)
                {
                    throw new SettingsTreeException($"Failed to set preference:{valueGadget.Pref.name} of type:{valueGadget.Pref.Attributes.GadgetType} : {err}");
                }
            }
        }

        private void SaveSetting(string _name, object _value)
        {
            if (OnSaveSetting.HasListeners)
            {
                OnSaveSetting.Throw(_name, _value);
            }
        }

        /// <summary>
        /// A gadget that implements ISettingsGadget supplies its own value, whatever the preference
        /// type. Otherwise the value is read according to the type. The result is false for the
        /// children type and for types not listed, which makes SetPreferences throw. The
        /// display-only types (weblink, label, help tag link, box) return true without sending
        /// anything.
        /// </summary>
        private bool SetPreferenceFromGadget(Preference _pref, ePrefType prefType, GUIBase _valueGadget)
        {
            string name = _pref.name;
            GUIBase gadget = _valueGadget;
            if (gadget is ISettingsGadget settingsGadget)
            {
                object settings = settingsGadget.GetSettings();
                SaveSetting(name, settings);
                return true;
            }
            switch (prefType)
            {
                case ePrefType.boolean:
                    {
                        CheckBox checkBox = gadget as CheckBox;
                        SaveSetting(name, checkBox.Checked);
                        break;
                    }
                case ePrefType.button:
                    // A button preference has no stored state, so it is always saved as false.
                    SaveSetting(name, false);
                    break;
                case ePrefType.text_password:
                    {
                        StackPanel passwordPanel = gadget as StackPanel;
                        TextBox passwordBox = passwordPanel.FindGadget<TextBox>("password_box");
                        // Encrypted with the preference's own Encryption setting and the current
                        // user's salt, which mirrors the decryption in PrefSetup_text_password.
                        string encrypted = EncryptionUtil.Encrypt(passwordBox.ValueToString(), _pref.Attributes.Encryption, IDE.CurrentUser.EncryptionSalt);
                        SaveSetting(name, encrypted);
                        break;
                    }
                case ePrefType.text_path:
                    {
                        TextBox pathBox = gadget as TextBox;
                        string path = pathBox.ValueToString();
                        bool selectFolder = false;
                        bool pathValid = false;
                        // Every string parameter overwrites selectFolder, so only the last string
                        // counts. For example, ["selectFolder", "x"] leaves it false.
                        if (_pref.Attributes.parameters != null)
                        {
                            for (int i = 0; i < _pref.Attributes.parameters.Count(); i++)
                            {
                                if (_pref.Attributes.parameters[i] is string)
                                {
                                    selectFolder = ("selectFolder" == _pref.Attributes.parameters[i] as string);
                                }
                            }
                        }
                        // In folder mode a missing folder is created. If it cannot be created, or
                        // in file mode the file does not exist, nothing is sent and the text box
                        // goes back to the stored value.
                        if (selectFolder)
                        {
                            if (!FileIO.CheckFolderExists(path))
                            {
                                if (FileIO.CreateFolder(path))
                                {
                                    pathValid = true;
                                }
                            }
                            else
                            {
                                pathValid = true;
                            }
                        }
                        else if (FileIO.CheckFileExists(path))
                        {
                            pathValid = true;
                        }
                        if (pathValid)
                        {
                            SaveSetting(name, path);
                        }
                        else
                        {
                            pathBox.Text = (_pref.value as string);
                        }
                        break;
                    }
                case ePrefType.text_string:
                case ePrefType.text_filename:
                case ePrefType.text_email:
                case ePrefType.text_ip:
                case ePrefType.text_id:
                case ePrefType.text_filtered:
                case ePrefType.text_multiline_loc:
                case ePrefType.text_multiline_standalone:
                case ePrefType.text_multiline:
                    {
                        string textValue = (gadget as IInputGadget).ValueToString();
                        SaveSetting(name, textValue);
                        break;
                    }
                case ePrefType.text_date:
                    {
                        // The text is parsed as a date and sent on; text that is not a valid
                        // date throws here.
                        string dateText = (gadget as IInputGadget).ValueToString();
                        SaveSetting(name, Convert.ToDateTime(dateText));
                        break;
                    }
                case ePrefType.text_int:
                case ePrefType.text_float:
                case ePrefType.text_hex:
                    {
                        string numberText = (gadget as IInputGadget).ValueToString();
                        object number;
                        // The text is parsed with Convert. Text that is not a valid number throws,
                        // and SetPreferences reports the failure. Hex text is read in base 16 into
                        // a long, so "ff" is saved as 255.
                        if (prefType == ePrefType.text_float)
                        {
                            number = Convert.ToSingle(numberText);
                        }
                        else if (prefType == ePrefType.text_int)
                        {
                            number = Convert.ToInt32(numberText);
                        }
                        else
                        {
                            long hexValue = Convert.ToInt64(numberText, 16);
                            number = hexValue;
                        }
                        SaveSetting(name, number);
                        break;
                    }
                case ePrefType.colour:
                    {
                        ColourSelectButton colourSelectButton = gadget as ColourSelectButton;
                        SaveSetting(name, colourSelectButton.SelectedColour);
                        break;
                    }
                case ePrefType.slider:
                    {
                        Slider slider = gadget as Slider;
                        float sliderValue = slider.SliderValue;
                        // PrefSetup_slider sets a drag increment of 1 for whole-number sliders,
                        // and those values are saved as an int rounded by Math.Round's default
                        // to-even rule: 4.6 gives 5 and 2.5 gives 2. Other sliders save the float
                        // as it is.
                        if (slider.MinDragIncrement == 1f)
                        {
                            SaveSetting(name, (int)Math.Round(sliderValue));
                        }
                        else
                        {
                            SaveSetting(name, sliderValue);
                        }
                        break;
                    }
                case ePrefType.Enum:
                    {
                        string enumText = (gadget as IInputGadget).ValueToString();
                        // The text shown in the list is parsed back into the preference's enum
                        // type by name (an unknown name throws); an int keeps the chosen text's index.
                        object enumValue = _pref.Attributes.ReturnType == typeof(int) ? (gadget as ComboBox).SelectedIndex : Enum.Parse(_pref.Attributes.ReturnType, enumText);
                        SaveSetting(name, enumValue);
                        break;
                    }
                case ePrefType.font:
                    {
                        string fontName = (gadget as IInputGadget).ValueToString();
                        SaveSetting(name, fontName);
                        break;
                    }
                case ePrefType.image_path:
                    {
                        Image image = _valueGadget as Image;
                        string imagePath = image.ImagePath;
                        string optionsDir = FileSystem.PlatformSafePath(MacroExpansion.Expand("${options_dir}"));
                        string baseOptionsDir = FileSystem.PlatformSafePath(MacroExpansion.Expand("${base_options_dir}"));
                        // An absolute path under the options folder, or under the base options
                        // folder, is turned back into a macro reference so the saved value stays
                        // relative. For example, with the options folder at "/p/opts",
                        // "/p/opts/icons/a.png" becomes "${options_dir}/icons/a.png" before
                        // ResourceReferencePath. The text kept is whatever follows the last
                        // occurrence of the folder in the path.
                        if (imagePath.StartsWith(optionsDir))
                        {
                            imagePath = FileIO.ResourceReferencePath("${options_dir}" + imagePath.Split(new string[1] { optionsDir }, StringSplitOptions.None).Last());
                        }
                        else if (imagePath.StartsWith(baseOptionsDir))
                        {
                            imagePath = FileIO.ResourceReferencePath("${base_options_dir}" + imagePath.Split(new string[1] { baseOptionsDir }, StringSplitOptions.None).Last());
                        }
                        string currentPath = FileSystem.PlatformSafePath(MacroExpansion.Expand((string)_pref.value));
                        string placeholderPath = MacroExpansion.Expand(GUIStyle.ResolveGUIPath(FileAPIPath.Combine("IDE_Toolbar", "icon_IDE_save.png")));
                        // Nothing is saved when the image still matches the stored value, in
                        // either its expanded or its raw form, or when it shows the placeholder
                        // toolbar icon path.
                        if (currentPath == imagePath || (string)_pref.value == imagePath || imagePath == placeholderPath)
                        {
                            break;
                        }
                        // A tag from the file picker means the chosen file must be copied to the
                        // preference's fixed destination (for game options, under their options
                        // folder). The destination is saved first, so _pref.value is read after
                        // SaveSetting to get the path to write to.
                        if (image.Tag is ImageCopyInfo imageCopyInfo)
                        {
                            string srcPath = imageCopyInfo.srcPath;
                            string destPath = imageCopyInfo.optionsId?.GetConfigFilePath(imageCopyInfo.destPath) ?? imageCopyInfo.destPath;
                            SaveSetting(name, destPath);
                            string expandedDestPath = MacroExpansion.Expand(_pref.value.ToString());
                            string srcExtension = FileAPIPath.GetExtension(srcPath);
                            string destExtension = FileAPIPath.GetExtension(expandedDestPath);
                            ImageFile convertedImage = null;
                            ImageFormat imageFormat = ImageFormat.None;
                            // When the source and destination extensions differ, the source is
                            // loaded and re-encoded in the format the destination extension maps
                            // to. When that format is None, the file is copied unchanged instead.
                            if (!srcExtension.Equals(destExtension, StringComparison.OrdinalIgnoreCase))
                            {
                                convertedImage = ImageFile.FromFilename(srcPath);
                                imageFormat = ImageFile.GetImageFormat(destExtension);
                            }
                            // The copy or conversion goes through a source-control action that
                            // first registers the destination folder. End(true) completes the
                            // action.
                            SourceControlAction sourceControlAction = new SourceControlAction("Settings:image_path copy");
                            sourceControlAction.AddDirectory(FileAPIPath.GetDirectoryName(expandedDestPath));
                            if (convertedImage != null && imageFormat != ImageFormat.None)
                            {
                                sourceControlAction.SaveImageFile(expandedDestPath, convertedImage, imageFormat);
                            }
                            else
                            {
                                sourceControlAction.CopyFile(srcPath, expandedDestPath);
                            }
                            sourceControlAction.End(true);
                            break;
                        }
                        // With no pending copy, the possibly macro-relative path is saved as it
                        // is.
                        SaveSetting(name, imagePath);
                        break;
                    }
                case ePrefType.children:
                    return false;
                case ePrefType.weblink:
                case ePrefType.label:
                case ePrefType.helptaglink:
                case ePrefType.box:
                    break;
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The content area is cell [1,1] of the grid. Its child gadgets, gadgets and child windows
        /// are destroyed from snapshot lists taken with ToList, so no loop walks a collection that
        /// Destroy is changing.
        /// </summary>
        private void ClearContentGrid()
        {
            GUIBase cell = m_contentGrid[1, 1];
            List<GUIBase> childGadgets = cell.ChildGadgets.ToList();
            foreach (GUIBase child in childGadgets)
            {
                child.Destroy();
            }
            List<GUIBase> gadgets = cell.Gadgets.ToList();
            foreach (GUIBase child in gadgets)
            {
                child.Destroy();
            }
            List<GUIBase> childWindows = cell.ChildWindows.ToList();
            foreach (GUIBase child in childWindows)
            {
                child.Destroy();
            }
        }

        /// <summary>
        /// A content tree about to be shown is detached from the grid before the cell is cleared,
        /// so the cached tree survives. A different gadget detaches the current tree and forgets
        /// it, although it stays in the cache. Until another node is selected, RestoreDefaults and
        /// RefreshPage then do nothing.
        /// </summary>
        public void AddToContentGrid(GUIBase gadget)
        {
            if (m_contentTree != null && m_contentTree != gadget)
            {
                m_contentTree.RemoveFromParent();
                m_contentTree = null;
            }
            ClearContentGrid();
            m_contentGrid[1, 1].AddChildGadget(gadget, -1);
        }

        public void SetContentLabel(string localisedLabel)
        {
            m_contentLabel.LocalisationCaption = localisedLabel;
        }

        /// <summary>
        /// Shows the page for a navigation node, building it and caching it under the node's Tag
        /// path on first visit. The depth passed on counts the path's parts, and
        /// PopulateContentTree adds one for the scope that every preference name starts with. For
        /// example, "Image Editor.Grid" has 2 parts, so population starts at index 3, and
        /// "cloud.Image Editor.Grid.Sub.size" gets one grouping node, "Sub". Untagged nodes only
        /// expand.
        /// </summary>
        private void NavTreeNodeSelected(TreeViewNode _node)
        {
            m_selectedNode = _node;
            if (_node == null)
            {
                return;
            }
            string path = _node.Tag as string;
            if (m_contentTree != null)
            {
                m_contentTree.RemoveFromParent();
                m_contentTree = null;
            }
            int depth = UpdateLocalisedSettingsPathName(path);
            if (!_node.Expanded)
            {
                _node.Expand();
            }
            if (path != null)
            {
                if (!m_contentTreeMap.TryGetValue(path, out m_contentTree))
                {
                    m_contentTree = new TreeView();
                    m_contentTree.StyleName = "settings_treeview";
                    m_contentTree.AcceptDraggedNodes = false;
                    m_contentTree.RootNode.StyleName = "settings_content_node";
                    m_contentTree.RootNode.DefaultInsetMargin = GUIMeasurement.DpiPixels(4f);
                    m_contentNodeLookup.Clear();
                    m_contentTree.HandleMouseEvents = false;
                    m_contentTree.Height = GUIMeasurement.Percentage(100f);
                    string wildcardPath = path + ".*";
                    bool oneLevel = false;
                    if (path.EndsWith(".*"))
                    {
                        oneLevel = true;
                        wildcardPath = path;
                    }
                    m_contentTree.Tag = path;
                    List<KeyValuePair<string, Preference>> settings = new List<KeyValuePair<string, Preference>>();
                    if (OnGetSettings.HasListeners)
                    {
                        // The exact path is tried first. Unless it returns a single preference
                        // that has children and a factory gadget type, the page instead lists
                        // everything under "path.*".
                        settings = (List<KeyValuePair<string, Preference>>)OnGetSettings.Throw(path);
                        if (1 != settings.Count || !settings[0].Value.Attributes.hasChild || null == SettingsGadgetFactory.FindGadgetType(settings[0].Value))
                        {
                            settings = (List<KeyValuePair<string, Preference>>)OnGetSettings.Throw(wildcardPath);
                        }
                    }
                    // A path ending in ".*" shows only direct preferences: keys with exactly two
                    // dots. "cloud.Image Editor.size" is kept and "cloud.Image Editor.Grid.size"
                    // is not. Such a path already has 2 parts counting the "*", so population
                    // starts at index 2.
                    if (oneLevel)
                    {
                        List<KeyValuePair<string, Preference>> filtered = new List<KeyValuePair<string, Preference>>();
                        foreach (KeyValuePair<string, Preference> item in settings)
                        {
                            if (item.Key.Split('.').Length - 1 == 2)
                            {
                                filtered.Add(item);
                            }
                        }
                        PopulateContentTree(filtered, depth);
                    }
                    else
                    {
                        PopulateContentTree(settings, depth + 1);
                    }
                    m_contentTreeMap.Add(path, m_contentTree);
                }
                AddToContentGrid(m_contentTree);
            }
            // A colour dialog left open from the previous page is closed. PostProcessGadgets then
            // lets subclasses adjust the gadgets now shown.
            CloseColourDialog();
            PostProcessGadgets();
        }

        protected virtual void PostProcessGadgets()
        {
        }

        /// <summary>
        /// Names under Runtime Feeds and Extensions are shown as written, since they are not
        /// localisation keys. The check needs the dot, so the top-level "Runtime Feeds" node itself
        /// is still localised.
        /// </summary>
        private bool ShouldLocaliseSettingName(string _settingPath)
        {
            return !_settingPath.StartsWith("Runtime Feeds.") && !_settingPath.StartsWith("Extensions.");
        }

        /// <summary>
        /// Builds the breadcrumb from the path, joining the localised parts with " - " and skipping
        /// "*" parts. "Image Editor.*" shows only the localised "Image Editor", and "Runtime
        /// Feeds.MyFeed" shows the localised first part, then " - MyFeed". The return value is the
        /// number of parts, counting "*"; it is 0 for a null path or when there is no label.
        /// </summary>
        private int UpdateLocalisedSettingsPathName(string _path)
        {
            if (m_contentLabel != null)
            {
                m_contentLabel.Caption = "";
                m_contentLabel.Tag = _path;
                if (_path != null)
                {
                    string[] parts = _path.Split('.');
                    int lastIndex = parts.Length - 1;
                    System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder(512);
                    for (int i = 0; i < parts.Length; i++)
                    {
                        if ("*" != parts[i])
                        {
                            string part = parts[i];
                            if (i != lastIndex || ShouldLocaliseSettingName(_path))
                            {
                                part = Language.GetString(parts[i]);
                            }
                            stringBuilder.Append(part);
                            if (i < parts.Length - 1 && "*" != parts[i + 1])
                            {
                                stringBuilder.Append(" - ");
                            }
                        }
                    }
                    m_contentLabel.Caption = stringBuilder.ToString();
                    return parts.Length;
                }
            }
            return 0;
        }

        private void ImportPreferences()
        {
            // Import candidates are folders next to the local directory's parent folder: the
            // product folder and its "-Beta" and "-LTS" variants.
            string localDir = FileIO.PlatformSafePath(MacroExpansion.Expand("${local_directory}"));
            string userDir = FileIO.PlatformSafePath(MacroExpansion.Expand("${user_directory}"));
            string lastDirectoryName = FileAPIPath.GetLastDirectoryName(userDir);
            string directoryName = FileAPIPath.GetDirectoryName(localDir);
            string productFolder = "GameMakerStudio2";
            string localSettingsFilename = "local_settings.json";
            List<string> candidateDirs = new List<string>
            {
                FileAPIPath.Combine(directoryName, productFolder),
                FileAPIPath.Combine(directoryName, productFolder + "-Beta"),
                FileAPIPath.Combine(directoryName, productFolder + "-LTS")
            };
            string initialDir = null;
            // The dialog opens preferably in a candidate's folder with the current user folder's
            // name that holds a settings file and is not the current user directory. Failing that,
            // it opens in any existing candidate other than the local directory, and failing both,
            // in the parent folder.
            if (!string.IsNullOrEmpty(lastDirectoryName))
            {
                foreach (string item in candidateDirs)
                {
                    string candidate = FileAPIPath.Combine(item, lastDirectoryName);
                    if (!(candidate == userDir) && FileIO.CheckFileExists(FileAPIPath.Combine(candidate, localSettingsFilename)))
                    {
                        initialDir = candidate;
                        break;
                    }
                }
            }
            if (initialDir == null)
            {
                foreach (string item in candidateDirs)
                {
                    if (!(item == localDir) && FileIO.CheckFolderExists(item))
                    {
                        initialDir = item;
                        break;
                    }
                }
            }
            if (initialDir == null)
            {
                initialDir = directoryName;
            }
            IOpenFileDialog openFileDialog = FileSystem.OpenFileDialog();
            openFileDialog.SelectFolder = false;
            openFileDialog.Title = Language.GetString("ImportPrefs_FileSelectTitle");
            openFileDialog.Filters.Add(Tuple.Create(Language.GetString("FileFilter_UserPrefs"), localSettingsFilename));
            openFileDialog.InitialDirectory = initialDir;
            openFileDialog.MultiSelect = false;
            openFileDialog.ShowDialog(delegate (object _result, object _data)
            {
                if (_result is string selectedFile && !string.IsNullOrEmpty(selectedFile))
                {
                    string prefsDir = FileAPIPath.GetDirectoryName(selectedFile);
                    ConfirmDialog confirmDialog = ConfirmDialog.ShowDialog("OKCancelDialog", delegate (ConfirmDialog.eResult _confirmResult)
                    {
                        if (_confirmResult == ConfirmDialog.eResult.Yes)
                        {
                            // The current settings file is copied to
                            // "local_settings.original.json" before loading, so Revert can bring
                            // it back. When there was no file, Revert deletes the imported one
                            // instead.
                            string prefsImportDir = prefsDir;
                            string settingsFile = FileAPIPath.Combine(MacroExpansion.Expand("${user_directory}"), localSettingsFilename);
                            string backupFile = null;
                            if (FileIO.CheckFileExists(settingsFile))
                            {
                                backupFile = FileAPIPath.Combine(MacroExpansion.Expand("${user_directory}"), "local_settings.original.json");
                                FileIO.CopyFile(settingsFile, backupFile);
                            }
                            // The source's version folder is the second-to-last segment of the
                            // chosen folder, for example "Prod-Beta" for "/a/Prod-Beta/user_1".
                            // Its DPI override file is imported only if it exists and is not the
                            // current DPI file. The current file is first backed up under
                            // "dpi_override.original.json".
                            string[] pathParts = prefsImportDir.Split(new string[2] { "/", "\\" }, StringSplitOptions.RemoveEmptyEntries);
                            string sourceVersionFolder = (pathParts.Length >= 2) ? pathParts[pathParts.Length - 2] : null;
                            string srcDpiFile = null;
                            string dpiBackupFile = null;
                            if (sourceVersionFolder != null)
                            {
                                string candidateDpiFile = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(MacroExpansion.Expand("${system_directory}")), sourceVersionFolder, "dpi_override.json");
                                if (FileIO.ResourceReferencePath(candidateDpiFile) != FileIO.ResourceReferencePath(DPIOverrideFile.StandardPath) && FileIO.CheckFileExists(candidateDpiFile))
                                {
                                    srcDpiFile = candidateDpiFile;
                                    if (FileIO.CheckFileExists(DPIOverrideFile.StandardPath))
                                    {
                                        dpiBackupFile = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(DPIOverrideFile.StandardPath), "dpi_override.original.json");
                                        FileIO.CopyFile(DPIOverrideFile.StandardPath, dpiBackupFile);
                                    }
                                }
                            }
                            int originalDpiScale = Desktop.MasterDPIOverridePercentageInt;
                            IgnorePrefsLoadedEvent = true;
                            // Preferences are loaded from the chosen folder with the load event
                            // suppressed. On success, key remaps are imported, whose backup path
                            // is kept for Revert, and the DPI file is copied in. The page is
                            // rebuilt and the desktops are laid out again only if the effective
                            // scale changed; a disabled override counts as 100. Finally the
                            // preferences are saved with relocate.
                            if (SplashScreen.DoPreferencesLoad(true, prefsImportDir))
                            {
                                string backupRemapsFile = KeyboardShortcutManager.ImportRemaps(prefsImportDir);
                                if (srcDpiFile != null)
                                {
                                    FileIO.CopyFile(srcDpiFile, DPIOverrideFile.StandardPath);
                                }
                                RefreshContent();
                                if (srcDpiFile != null)
                                {
                                    DPIOverrideFile dpiOverrideFile = DPIOverrideFile.LoadFrom(srcDpiFile);
                                    int newDpiScale = dpiOverrideFile.enabled ? dpiOverrideFile.value : 100;
                                    if (newDpiScale != originalDpiScale)
                                    {
                                        IDE.WindowManager.LayoutAllDesktopsWithDpiOverrideChange(newDpiScale);
                                    }
                                }
                                PreferencesManager.Save(relocate: true);
                                // In the success dialog the Yes button is relabelled Revert and No
                                // is relabelled Accept. Revert restores or deletes each file,
                                // returns the DPI scale and key remaps to their earlier state, and
                                // reloads the normal preferences with the load event suppressed
                                // before rebuilding the page.
                                ConfirmDialog successDialog = ConfirmDialog.ShowDialog("YesNoBigButtonDialog", delegate (ConfirmDialog.eResult _revertResult)
                                {
                                    if (_revertResult == ConfirmDialog.eResult.Yes)
                                    {
                                        if (backupFile != null)
                                        {
                                            FileIO.CopyFile(backupFile, settingsFile);
                                        }
                                        else
                                        {
                                            FileIO.DeleteFile(settingsFile);
                                        }
                                        if (srcDpiFile != null)
                                        {
                                            if (dpiBackupFile != null)
                                            {
                                                FileIO.CopyFile(dpiBackupFile, DPIOverrideFile.StandardPath);
                                            }
                                            else
                                            {
                                                FileIO.DeleteFile(DPIOverrideFile.StandardPath);
                                            }
                                            if (Desktop.MasterDPIOverridePercentageInt != originalDpiScale)
                                            {
                                                IDE.WindowManager.LayoutAllDesktopsWithDpiOverrideChange(originalDpiScale);
                                            }
                                        }
                                        KeyboardShortcutManager.ApplyRemapsFile(backupRemapsFile);
                                        IgnorePrefsLoadedEvent = true;
                                        SplashScreen.DoPreferencesLoad(true, null);
                                        IgnorePrefsLoadedEvent = false;
                                        RefreshContent();
                                    }
                                }, "ImportPrefs_Success", "Dialog_Success", null);
                                successDialog.Button_No.LocalisedLabel = "Button_Accept";
                                successDialog.Button_Yes.LocalisedLabel = "Button_Revert";
                            }
                            else
                            {
                                // A failed load reloads the normal preferences before the error is
                                // shown, so the window is not left on half-imported values.
                                SplashScreen.DoPreferencesLoad(true, null);
                                MessageDialog.ShowError("ImportPrefs_Fail");
                            }
                            IgnorePrefsLoadedEvent = false;
                        }
                    }, "ImportPrefs_Message", "ImportPrefs_Title", null, true, -1, new string[1] { prefsDir }, false);
                    confirmDialog.StyleName = "confirm_dialog_extra_large";
                }
            }, delegate (FileError _error, string _errString, object _state)
            {
            });
        }

        /// <summary>
        /// Resets every preference under the visible page's path, or only its direct preferences
        /// for a ".*" path, in one update batch. RefreshPage then rebuilds the page and saves.
        /// DPIOverrideGadget.restoringDefault stays true until the deferred step in RefreshPage
        /// clears it.
        /// </summary>
        private void RestoreDefaults()
        {
            if (m_contentTree == null)
            {
                return;
            }
            string path = m_contentTree.Tag as string;
            if (path == null)
            {
                return;
            }
            DPIOverrideGadget.restoringDefault = true;
            bool oneLevel = false;
            string wildcardPath = path;
            if (!wildcardPath.EndsWith(".*"))
            {
                wildcardPath += ".*";
            }
            else
            {
                oneLevel = true;
            }
            List<KeyValuePair<string, Preference>> settings = new List<KeyValuePair<string, Preference>>();
            if (OnGetSettings.HasListeners)
            {
                settings = (List<KeyValuePair<string, Preference>>)OnGetSettings.Throw(wildcardPath);
            }
            if (oneLevel)
            {
                List<KeyValuePair<string, Preference>> filtered = new List<KeyValuePair<string, Preference>>();
                foreach (KeyValuePair<string, Preference> item in settings)
                {
                    if (item.Key.Split('.').Length - 1 == 2)
                    {
                        filtered.Add(item);
                    }
                }
                settings = filtered;
            }
            PreferencesManager.UpdateBegin();
            foreach (KeyValuePair<string, Preference> item in settings)
            {
                PreferencesManager.Reset(item.Key);
            }
            PreferencesManager.UpdateEnd();
            RefreshPage();
        }

        /// <summary>
        /// Rebuilds one page: the visible one, or the given path when it is not blank. Destroying
        /// the cached tree destroys its gadgets, and the matching entries are removed by their
        /// Destroyed flag. The rebuild and the optional save wait for the next post-layout event.
        /// Selection there goes through the navigation tree's current selection, not through _path.
        /// </summary>
        public void RefreshPage(string _path = "", bool _saveSettings = true)
        {
            if (m_contentTree == null)
            {
                return;
            }
            string path = m_contentTree.Tag as string;
            if (!string.IsNullOrWhiteSpace(_path))
            {
                path = _path;
            }
            if (path == null)
            {
                return;
            }
            if (m_contentTreeMap.TryGetValue(path, out var pageTree))
            {
                pageTree.Destroy();
                m_contentTreeMap.Remove(path);
                for (int i = m_valueGadgets.Count - 1; i >= 0; i--)
                {
                    if (m_valueGadgets[i].ValueGadget.Destroyed)
                    {
                        m_valueGadgets.RemoveAt(i);
                    }
                }
            }
            WindowManager.OnPostLayout.DoOnce(delegate
            {
                NavTreeNodeSelected(m_tree.SelectedNode);
                if (_saveSettings)
                {
                    SaveSettings(_bCloseWindow: false);
                }
                DPIOverrideGadget.restoringDefault = false;
            });
        }

        /// <summary>
        /// The list is walked from the end and each node is inserted at index 0, so siblings keep
        /// the list's order until the final weight sort. Hidden, deprecated, feature-disabled and
        /// disallowed preferences are skipped. A preference whose setting path starts with that of
        /// a gadget already created here for a preference with children is handed to that gadget
        /// through UpdateValue and gets no node of its own.
        /// </summary>
        private void PopulateContentTree(List<KeyValuePair<string, Preference>> _list, int _depth)
        {
            Dictionary<string, GUIBase> parentGadgets = new Dictionary<string, GUIBase>();
            for (int index = _list.Count - 1; index >= 0; index--)
            {
                KeyValuePair<string, Preference> entry = _list[index];
                Preference pref = entry.Value;
                if (pref.Attributes != null && (pref.Attributes.Deprecated || pref.Attributes.Hidden) || PrefFeatureIsDisabled(pref))
                {
                    continue;
                }
                GUIBase gadget = null;
                // The scope segment is dropped: "cloud.Image Editor.size" becomes "Image
                // Editor.size". A name without a dot is used whole, since IndexOf returns -1.
                string settingPath = pref.name.Substring(pref.name.IndexOf('.') + 1);
                if (!IsSettingAllowed(settingPath))
                {
                    continue;
                }
                foreach (KeyValuePair<string, GUIBase> item in parentGadgets)
                {
                    if (settingPath.StartsWith(item.Key))
                    {
                        gadget = item.Value;
                        break;
                    }
                }
                if (gadget != null)
                {
                    (gadget as ISettingsGadget).UpdateValue(pref);
                    continue;
                }
                bool hasChild = pref.Attributes != null && pref.Attributes.hasChild;
                gadget = CreateSettingsGadget(pref);
                // A preference without a gadget is skipped, except for one with children at a
                // depth above 2, which still creates its grouping nodes below and then stops at
                // the null-gadget check.
                if ((hasChild && gadget == null && _depth <= 2) || (!hasChild && gadget == null))
                {
                    continue;
                }
                string[] parts = pref.name.Split('.');
                TreeViewNode parentNode = null;
                // A preference with children also gets a grouping node for its own last segment.
                // Any other preference is placed under the nodes for the segments before its last.
                int nodeDepth = hasChild ? parts.Length : (parts.Length - 1);
                string nodePath = null;
                for (int i = _depth; i < nodeDepth; i++)
                {
                    string nodeName = parts[i];
                    nodePath = ((nodePath == null) ? nodeName : $"{nodePath}.{nodeName}");
                    TreeViewNode node = FindContentParentNode(nodePath, nodeName, parentNode);
                    parentNode = node;
                    // A children-type preference gives its weighting to a grouping node that has
                    // no tag yet, so the weight sort can place that group.
                    if (node != null && pref.Attributes != null && pref.Attributes.GadgetType == ePrefType.children && node.Tag == null)
                    {
                        node.Tag = new ContentNodeTag(settingPath, pref.Attributes.weighting);
                    }
                }
                if (gadget == null)
                {
                    continue;
                }
                // A preference whose Visibile is false still gets a disabled gadget and can act as
                // a parent gadget, but no node is added for it.
                gadget.RequestDisabled = pref.Attributes.Visibile == false;
                if (hasChild)
                {
                    parentGadgets.Add(settingPath, gadget);
                }
                if (pref.Attributes.Visibile == false)
                {
                    continue;
                }
                TreeViewNode settingNode = new TreeViewNode();
                settingNode.StyleName = "settings_content_subnode";
                settingNode.Selectable = false;
                if (pref.Attributes != null)
                {
                    settingNode.Tag = new ContentNodeTag(settingPath, pref.Attributes.weighting);
                }
                else
                {
                    settingNode.Tag = new ContentNodeTag(settingPath, int.MaxValue);
                }
                m_contentTree.AddNode(settingNode, parentNode, 0);
                // Grouping nodes are created disabled. Each visible setting re-enables its whole
                // ancestor chain, so groups with nothing visible under them stay disabled.
                while (parentNode != null)
                {
                    parentNode.RequestDisabled = false;
                    parentNode = parentNode.ParentNode;
                }
                settingNode.AddChildGadget(gadget, -1);
            }
            SendAllGadgetsToMediator();
            // With 8 or fewer top-level nodes all of them are expanded, otherwise only the first
            // is. Sorting by weight happens after expanding.
            if (m_contentTree.Nodes.Count <= 8)
            {
                foreach (TreeViewNode node in m_contentTree.Nodes)
                {
                    node.Expand();
                }
            }
            else if (m_contentTree.Nodes.Count > 0)
            {
                m_contentTree.Nodes[0].Expand();
            }
            m_contentTree.Nodes.Sort(CompareTreeNodesWeight);
        }

        /// <summary>
        /// Each mediator receives every recorded entry, including gadgets from other cached pages,
        /// every time a page is populated, and then InitializeGadgets is called.
        /// </summary>
        private void SendAllGadgetsToMediator()
        {
            if (LayoutMediators == null)
            {
                return;
            }
            ILayoutMediator[] layoutMediators = LayoutMediators;
            foreach (ILayoutMediator iLayoutMediator in layoutMediators)
            {
                foreach (SettingsEntry valueGadget in m_valueGadgets)
                {
                    iLayoutMediator.Add(valueGadget.ValueGadget, valueGadget.Pref);
                }
                iLayoutMediator.InitializeGadgets();
            }
        }

        /// <summary>
        /// A preference is disabled only when it names a feature flag that the IDE reports as off,
        /// with development mode ignored.
        /// </summary>
        protected virtual bool PrefFeatureIsDisabled(Preference pref)
        {
            return pref.Attributes != null && !string.IsNullOrEmpty(pref.Attributes.FeatureFlag) && !IDE.IsFeatureEnabled(pref.Attributes.FeatureFlag, considerDevelopmentMode: false);
        }

        /// <summary>
        /// Needs at least one OnGetSettings listener, because the result is cast without a listener
        /// check. The preferences returned are merged into the existing navigation tree.
        /// </summary>
        public void AddNode(string _namespace)
        {
            List<KeyValuePair<string, Preference>> settings = (List<KeyValuePair<string, Preference>>)OnGetSettings.Throw(_namespace);
            PopulateNavTree(settings);
        }

        /// <summary>
        /// An unknown namespace does nothing. Otherwise only the node under that key is removed
        /// from the tree and from m_nodeLookup.
        /// </summary>
        public void DeleteNode(string _namespace)
        {
            if (m_nodeLookup.TryGetValue(_namespace, out var node))
            {
                m_nodeLookup.Remove(_namespace);
                m_tree.RemoveNode(node);
            }
        }

        /// <summary>
        /// Returns the grouping node for a path inside the current page, creating it on first use:
        /// disabled, with a localised name label, and inserted at index 0 under the parent.
        /// </summary>
        private TreeViewNode FindContentParentNode(string _path, string _nodeName, TreeViewNode _parent)
        {
            if (!m_contentNodeLookup.TryGetValue(_path, out var node))
            {
                node = new TreeViewNode();
                node.RequestDisabled = true;
                Label label = new Label();
                label.LocalisationCaption = _nodeName;
                label.LayoutID = new LayoutID("Name");
                label.StyleName = "basic_label";
                label.AutoEllipsis = true;
                label.Top = GUIMeasurement.NativePixels(0f);
                node.NodeAddGadget(label);
                node.StyleName = "settings_content_node";
                m_contentTree.AddNode(node, _parent, 0);
                m_contentNodeLookup.Add(_path, node);
            }
            return node;
        }

        /// <summary>
        /// Only the scope and the next two segments create navigation nodes, because levels is
        /// capped at 3. For a three-part preference without children, the lookup key is the
        /// category path built on the previous level, so the existing category node is found and
        /// tagged with "Category.*", which NavTreeNodeSelected treats as one level. Deeper
        /// preferences tag their second-level node with its plain path.
        /// </summary>
        internal void PopulateNavTree(List<KeyValuePair<string, Preference>> _list)
        {
            foreach (KeyValuePair<string, Preference> item in _list)
            {
                Preference pref = item.Value;
                string prefName = pref.name;
                if (!(prefName == "machine.Platform Settings.Steam.steamsdk_path") && IsCategoryAllowed(prefName) && !PrefFeatureIsDisabled(pref))
                {
                    string[] parts = prefName.Split('.');
                    int levels = Math.Min(parts.Length, 3);
                    string path = null;
                    TreeViewNode parent = null;
                    for (int i = 1; i < levels; i++)
                    {
                        string nodeName = parts[i];
                        // A DEBUG segment is skipped for users who are not internal developers,
                        // without extending the path.
                        if ("DEBUG" == nodeName.ToUpper() && !IDE.CurrentUser.InternalDeveloper)
                        {
                            continue;
                        }
                        if (i == parts.Length - 1 && (pref.Attributes == null || !pref.Attributes.hasChild))
                        {
                            nodeName = kGeneralSettings;
                            int generalWeighting = int.MaxValue;
                            if (pref.Attributes != null)
                            {
                                generalWeighting = pref.Attributes.weighting;
                            }
                            FindParentNode(path, nodeName, parent, generalWeighting).Tag = path + ".*";
                            continue;
                        }
                        path = ((path == null) ? nodeName : $"{path}.{nodeName}");
                        int weighting = int.MaxValue;
                        if (pref.Attributes != null)
                        {
                            weighting = pref.Attributes.weighting;
                        }
                        TreeViewNode treeViewNode = FindParentNode(path, nodeName, parent, weighting);
                        parent = treeViewNode;
                        if (i == levels - 1)
                        {
                            treeViewNode.Tag = path;
                        }
                    }
                }
            }
            // Without listeners no emptiness check can run, so the tree is left as built.
            // Otherwise a node whose "path.*" query returns no preference with attributes is
            // removed from the tree, although its key stays in m_nodeLookup.
            if (!OnGetSettings.HasListeners)
            {
                return;
            }
            List<TreeViewNode> emptyNodes = new List<TreeViewNode>();
            foreach (KeyValuePair<string, TreeViewNode> nodeLook in m_nodeLookup)
            {
                string wildcardPath = nodeLook.Key + ".*";
                List<KeyValuePair<string, Preference>> settings = (List<KeyValuePair<string, Preference>>)OnGetSettings.Throw(wildcardPath);
                bool isEmpty = true;
                foreach (KeyValuePair<string, Preference> setting in settings)
                {
                    if (setting.Value.Attributes != null)
                    {
                        isEmpty = false;
                    }
                }
                if (isEmpty)
                {
                    emptyNodes.Add(nodeLook.Value);
                }
            }
            foreach (TreeViewNode emptyNode in emptyNodes)
            {
                m_tree.RemoveNode(emptyNode);
            }
        }

        /// <summary>
        /// Orders navigation nodes by the category weight of their untranslated caption key, then
        /// by the English text compared ordinally. Nodes without a "Name" label compare equal.
        /// Labels with a plain caption, such as feed names, get int.MaxValue and sort by caption.
        /// For example, "Start Page" (5) comes before "General" (10).
        /// </summary>
        private static int CompareTreeNodesName(TreeViewNode x, TreeViewNode y)
        {
            Label labelX = x.FindGadget<Label>("Name");
            Label labelY = y.FindGadget<Label>("Name");
            if (labelX == null || labelY == null)
            {
                return 0;
            }
            string nameX = (labelX.LocalisationCaption != null) ? Language.GetExactString("English", labelX.LocalisationCaption) : labelX.Caption;
            string nameY = (labelY.LocalisationCaption != null) ? Language.GetExactString("English", labelY.LocalisationCaption) : labelY.Caption;
            if (labelX.LocalisationCaption == null || !m_categoryWeighting.TryGetValue(labelX.LocalisationCaption, out var weightX))
            {
                weightX = int.MaxValue;
            }
            if (labelY.LocalisationCaption == null || !m_categoryWeighting.TryGetValue(labelY.LocalisationCaption, out var weightY))
            {
                weightY = int.MaxValue;
            }
            if (weightX == weightY)
            {
                return string.CompareOrdinal(nameX, nameY);
            }
            if (weightX > weightY)
            {
                return 1;
            }
            return -1;
        }

        /// <summary>
        /// Orders content nodes by their tag's weighting. An untagged grouping node uses the
        /// weighting tagged on its first child.
        /// </summary>
        private static int CompareTreeNodesWeight(TreeViewNode x, TreeViewNode y)
        {
            int weightX;
            int weightY;
            ContentNodeTag tagX = x.Tag as ContentNodeTag;
            ContentNodeTag tagY = y.Tag as ContentNodeTag;
            if (tagX == null)
            {
                weightX = ((0 >= x.Nodes.Count || !(x.Nodes[0].Tag is ContentNodeTag firstChildTagX)) ? CompareTreeNodesName(x, y) : firstChildTagX.Weighting);
            }
            else
            {
                weightX = tagX.Weighting;
            }
            if (y.Tag == null)
            {
                weightY = ((0 >= y.Nodes.Count || !(y.Nodes[0].Tag is ContentNodeTag firstChildTagY)) ? CompareTreeNodesName(x, y) : firstChildTagY.Weighting);
            }
            else
            {
                weightY = tagY.Weighting;
            }
            if (weightX == weightY)
            {
                return 0;
            }
            if (weightX > weightY)
            {
                return 1;
            }
            return -1;
        }

        /// <summary>
        /// Returns the navigation node for a path, creating it with a label that is localised
        /// unless the path is under Runtime Feeds or Extensions. The label's Tag keeps the
        /// weighting of the first preference that created it. The siblings are re-sorted after each
        /// insertion, so the tree stays in category order as it grows.
        /// </summary>
        private TreeViewNode FindParentNode(string _path, string _nodePath, TreeViewNode _parent, int _weighting)
        {
            if (!m_nodeLookup.TryGetValue(_path, out var node))
            {
                node = new TreeViewNode();
                node.StyleName = "settings_tree_node";
                Label label = new Label();
                if (ShouldLocaliseSettingName(_path))
                {
                    label.LocalisationCaption = _nodePath;
                }
                else
                {
                    label.Caption = _nodePath;
                }
                label.LayoutID = new LayoutID("Name");
                label.AutoEllipsis = true;
                label.Tag = _weighting;
                node.NodeAddGadget(label);
                node.ExpandOnDoubleClick = true;
                m_tree.AddNode(node, _parent, -1);
                m_nodeLookup.Add(_path, node);
                m_prefFromNodeLookup[node] = _path;
                if (_parent == null)
                {
                    m_tree.Nodes.Sort(CompareTreeNodesName);
                }
                else
                {
                    _parent.Nodes.Sort(CompareTreeNodesName);
                }
            }
            return node;
        }

        /// <summary>
        /// Checks the gadget itself before its descendants, because the root of a settings layout
        /// may be the value gadget.
        /// </summary>
        private GUIBase FindGadget(GUIBase _gadget, string _id)
        {
            if (_gadget.LayoutID != null && _gadget.LayoutID.Name == _id)
            {
                return _gadget;
            }
            return _gadget.FindGadget(_id);
        }

        /// <summary>
        /// A factory gadget takes priority and is recorded as it is. Otherwise, null attributes and
        /// the children type give null. Anything else is built from the layout
        /// "settings_layout_&lt;type&gt;", with "_listbox" or "_dropdown" added for Enum. The
        /// result is the layout's container, while the entry records its "setting_value" gadget.
        /// Any failure on this path throws SettingsTreeException with the reason appended.
        /// </summary>
        private GUIBase CreateSettingsGadget(Preference _pref)
        {
            GUIBase result = null;
            Prefs attributes = _pref.Attributes;
            if (attributes == null)
            {
                return null;
            }
            if (SettingsGadgetFactory.CreateGadget(OptionsId, _pref, SetApply, ForceSave) is GUIBase factoryGadget)
            {
                SettingsEntry item = new SettingsEntry(_pref, attributes, factoryGadget);
                m_valueGadgets.Add(item);
                if (factoryGadget is TextStyleGadget textStyleGadget)
                {
                    // A text style gadget's colour button uses the same single-dialog positioning
                    // as the plain colour pickers.
                    textStyleGadget.ColourSelectButton.OnColourDialogOpened.DoEveryTime(ColourDialogOpenedEvent);
                }
                return factoryGadget;
            }
            if (attributes.GadgetType == ePrefType.children)
            {
                return null;
            }
            ePrefType gadgetType = attributes.GadgetType;
            string error = "";
            string layoutName = "settings_layout_" + gadgetType;
            if (gadgetType == ePrefType.Enum)
            {
                bool useListBox = false;
                object[] parameters = attributes.parameters;
                // An Enum preference uses a list box only when its first parameter is the boolean
                // true. Any other value gives a dropdown.
                if (parameters != null && parameters.Length >= 1 && (parameters[0] as bool?).GetValueOrDefault())
                {
                    useListBox = true;
                }
                layoutName += (useListBox ? "_listbox" : "_dropdown");
            }
            LayoutID layoutID = LayoutManager.RetrieveLayoutID(layoutName);
            if (layoutID == null)
            {
                error = $"Failed to find layout:{layoutName}";
            }
            else
            {
                List<IGadget> gadgets = m_WindowManager.CreateGadgets(LayoutManager.RetrieveLayout(layoutID), layoutID);
                if (gadgets.Count > 0)
                {
                    GUIBase container = gadgets[0] as GUIBase;
                    GUIBase valueGadget = FindGadget(container, "setting_value");
                    if (valueGadget == null)
                    {
                        error = $"Failed to find value gadget with layout_id=\"setting_value\" in layout \"{layoutName}\"";
                    }
                    else
                    {
                        if (container.FindGadget("setting_label") is Label label)
                        {
                            // The label text comes from the localised description first, then the
                            // plain description, then the raw preference name.
                            if (!string.IsNullOrEmpty(attributes.localised_description))
                            {
                                label.LocalisationCaption = attributes.localised_description;
                            }
                            else if (!string.IsNullOrEmpty(attributes.description))
                            {
                                label.Caption = attributes.description;
                            }
                            else
                            {
                                label.Caption = attributes.name;
                            }
                            valueGadget.RetranslateEventsToGadgets(label);
                        }
                        if (m_gadgetSetupFuncs.TryGetValue(gadgetType, out PrefGadgetSetup setup))
                        {
                            SettingsEntry settingsEntry = new SettingsEntry(_pref, attributes, valueGadget);
                            try
                            {
                                // The entry is recorded only when setup succeeds. A false result
                                // or an exception leaves no entry and leads to the throw below.
                                if (setup(settingsEntry, container))
                                {
                                    result = container;
                                    m_valueGadgets.Add(settingsEntry);
                                }
                                else
                                {
                                    error = "PrefSetup function failed";
                                }
                            }
                            catch (Exception ex)
                            {
                                error = ex.ToString();
                            }
                        }
                    }
                }
            }
            if (result == null)
            {
                string message = $"Failed to create settings gadget for:{_pref.name} of type:{gadgetType}";
                if (error != null)
                {
                    message = $"{message}\n{error}";
                }
                throw new SettingsTreeException(message);
            }
            return result;
        }

        /// <summary>
        /// Labels the button the same way other gadgets are labelled. The button's value-change
        /// event enables Apply, and saving stores false for it.
        /// </summary>
        private bool PrefSetup_button(SettingsEntry e, GUIBase _containerGadget)
        {
            if (e.ValueGadget is Button button)
            {
                if (!string.IsNullOrEmpty(e.Attributes.localised_description))
                {
                    button.LocalisedLabel = e.Attributes.localised_description;
                }
                else if (!string.IsNullOrEmpty(e.Attributes.description))
                {
                    button.Label = e.Attributes.description;
                }
                else
                {
                    button.Label = e.Attributes.name;
                }
                button.OnValueChanged.DoEveryTime(SetApply);
                return true;
            }
            return false;
        }

        private bool PrefSetup_boolean(SettingsEntry e, GUIBase _containerGadget)
        {
            if (e.ValueGadget is CheckBox checkBox)
            {
                // The stored value is cast straight to bool, so a boolean preference has to hold a
                // bool.
                checkBox.Checked = (bool)e.Pref.value;
                if (!string.IsNullOrEmpty(e.Attributes.localised_description))
                {
                    checkBox.LocalisedLabel = e.Attributes.localised_description;
                }
                else if (!string.IsNullOrEmpty(e.Attributes.description))
                {
                    checkBox.Label = e.Attributes.description;
                }
                else
                {
                    checkBox.Label = e.Attributes.name;
                }
                if (e.Attributes.parameters != null && e.Attributes.parameters.Length != 0)
                {
                    object[] parameters = e.Attributes.parameters;
                    foreach (object parameter in parameters)
                    {
                        // The "isReadOnly" parameter disables the check box. "tooltip:KEY" uses
                        // KEY, the text after the 8-character prefix, as the tooltip's localised
                        // description, so "tooltip:Foo_Tip" gives "Foo_Tip".
                        if (parameter is string option)
                        {
                            if (option == "isReadOnly")
                            {
                                checkBox.RequestDisabled = true;
                            }
                            else if (option.StartsWith("tooltip:"))
                            {
                                checkBox.ToolTipLocalisationCaption = e.Attributes.localised_description;
                                checkBox.ToolTipLocalisationDescription = option.Substring(8);
                            }
                        }
                    }
                }
                checkBox.OnValueChanged.DoEveryTime(SetApply);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Needs at least three parameters: [wholeNumbers, min, max]. For example, [true, 0, 10]
        /// allows whole steps from 0 to 10. With fewer parameters setup fails and the gadget is not
        /// created.
        /// </summary>
        private bool PrefSetup_slider(SettingsEntry e, GUIBase _containerGadget)
        {
            if (e.ValueGadget is Slider slider)
            {
                object[] parameters = e.Attributes.parameters;
                if (parameters != null && parameters.Length >= 3)
                {
                    bool wholeNumbers = Convert.ToBoolean(parameters[0]);
                    float minValue = Convert.ToSingle(parameters[1]);
                    float maxValue = Convert.ToSingle(parameters[2]);
                    if (wholeNumbers)
                    {
                        slider.MinDragIncrement = 1f;
                    }
                    slider.MinValue = minValue;
                    slider.MaxValue = maxValue;
                    slider.SliderValue = Convert.ToSingle(e.Pref.value);
                    slider.OnValueChanged.DoEveryTime(SetApply);
                    return true;
                }
            }
            return false;
        }

        private bool PrefSetup_box(SettingsEntry e, GUIBase _containerGadget)
        {
            return false;
        }

        private bool PrefSetup_text_int(SettingsEntry e, GUIBase _containerGadget)
        {
            return SetupNumericTextBox(e, eNumericInputType.INTEGER);
        }

        private bool PrefSetup_text_float(SettingsEntry e, GUIBase _containerGadget)
        {
            return SetupNumericTextBox(e, eNumericInputType.FLOAT);
        }

        private bool PrefSetup_text_hex(SettingsEntry e, GUIBase _containerGadget)
        {
            return SetupNumericTextBox(e, eNumericInputType.HEX);
        }

        private bool PrefSetup_text_multiline(SettingsEntry e, GUIBase _containerGadget)
        {
            return SetupMultilineTextBox(e, _containerGadget) != null;
        }

        private bool PrefSetup_text_multiline_loc(SettingsEntry e, GUIBase _containerGadget)
        {
            return SetupMultilineTextBox(e, _containerGadget, _localisedDefault: true) != null;
        }

        private bool PrefSetup_text_multiline_standalone(SettingsEntry e, GUIBase containerGadget)
        {
            return SetupMultilineTextBox(e, containerGadget, _localisedDefault: false, "settings_textbox_standalone_style") != null;
        }

        private bool PrefSetup_text_string(SettingsEntry e, GUIBase _containerGadget)
        {
            return SetupTextBox(e) != null;
        }

        /// <summary>
        /// Shared by the plain text types. A null or empty stored value leaves the layout's text as
        /// it is. Only the first parameter is checked for "isReadOnly" or "tooltip:KEY".
        /// </summary>
        private TextBox SetupTextBox(SettingsEntry e)
        {
            TextBox textBox = e.ValueGadget as TextBox;
            if (textBox != null)
            {
                textBox.StyleName = "settings_textbox_style";
                if (!string.IsNullOrEmpty(e.Pref.value?.ToString()))
                {
                    textBox.Text = e.Pref.value.ToString();
                }
                if (e.Attributes.parameters != null && e.Attributes.parameters.Length != 0 && e.Attributes.parameters[0] is string)
                {
                    if ((string)e.Attributes.parameters[0] == "isReadOnly")
                    {
                        textBox.ReadOnly = true;
                    }
                    else if (((string)e.Attributes.parameters[0]).StartsWith("tooltip:"))
                    {
                        textBox.ToolTipLocalisationCaption = e.Attributes.localised_description;
                        textBox.ToolTipLocalisationDescription = ((string)e.Attributes.parameters[0]).Substring(8);
                    }
                }
                textBox.OnTextChanged.DoEveryTime(SetApply);
            }
            return textBox;
        }

        private static IEnumerable<string> SplitToLines(string input)
        {
            if (input != null)
            {
                using StringReader reader = new StringReader(input);
                string item;
                while ((item = reader.ReadLine()) != null)
                {
                    yield return item;
                }
            }
        }

        private MultiLineTextBox SetupMultilineTextBox(SettingsEntry e, GUIBase _containerGadget, bool _localisedDefault = false, string styleName = null)
        {
            MultiLineTextBox multiLineTextBox = e.ValueGadget as MultiLineTextBox;
            if (multiLineTextBox != null)
            {
                multiLineTextBox.StyleName = (styleName ?? "settings_textbox_style");
                if (!string.IsNullOrEmpty(e.Pref.value as string))
                {
                    string[] lines = e.Pref.value.ToString().Split(new string[2] { "\\u000d\\u000a", "\\u000a" }, StringSplitOptions.None);
                    for (int i = 0; i < lines.Length - 1; i++)
                    {
                        string line = lines[i];
                        multiLineTextBox.Text = multiLineTextBox.Text + line + Environment.NewLine;
                    }
                    multiLineTextBox.Text += lines[lines.Length - 1];
                }
                // Two integer parameters set the box's width and height.
                if (e.Attributes.parameters != null && 1 < e.Attributes.parameters.Length && e.Attributes.parameters[0] is int && e.Attributes.parameters[1] is int)
                {
                    multiLineTextBox.Width = multiLineTextBox.Width.WithValue((int)e.Attributes.parameters[0]);
                    multiLineTextBox.Height = multiLineTextBox.Height.WithValue((int)e.Attributes.parameters[1]);
                }
                // In the localised-default variant, a string first parameter is the language key
                // that the restore button writes back into the box. It also enables Apply.
                if (_localisedDefault && e.Attributes.parameters != null && e.Attributes.parameters.Length != 0 && e.Attributes.parameters[0] is string)
                {
                    string locString = (string)e.Attributes.parameters[0];
                    _containerGadget?.FindGadget<Button>("restore_default_button")?.OnButtonClick.DoEveryTime(delegate
                    {
                        string defaultText = Language.GetString(locString);
                        multiLineTextBox.Text = defaultText;
                        SetApply(multiLineTextBox.Text);
                    });
                }
                multiLineTextBox.OnValueChanged.DoEveryTime(SetApply);
            }
            return multiLineTextBox;
        }

        /// <summary>
        /// Uses the same last-string-wins rule for "selectFolder" as saving. The picker opens in
        /// the folder of the current text, or in an empty start directory when that text is not a
        /// valid path. A list result supplies its first entry.
        /// </summary>
        private bool PrefSetup_text_path(SettingsEntry e, GUIBase _containerGadget)
        {
            TextBox textbox = SetupTextBox(e);
            bool selectFolder = false;
            if (e.Attributes.parameters != null)
            {
                for (int i = 0; i < e.Attributes.parameters.Count(); i++)
                {
                    if (e.Attributes.parameters[i] is string)
                    {
                        selectFolder = ("selectFolder" == e.Attributes.parameters[i] as string);
                    }
                }
            }
            if (textbox != null && _containerGadget.FindGadget("setting_button") is Button button)
            {
                button.OnButtonClick.DoEveryTime(delegate
                {
                    string directoryName;
                    try
                    {
                        directoryName = FileAPIPath.GetDirectoryName(textbox.Text);
                    }
                    catch (ArgumentException)
                    {
                        directoryName = "";
                    }
                    IOpenFileDialog openFileDialog = FileSystem.OpenFileDialog();
                    openFileDialog.Filters.Add(Tuple.Create(Language.GetString("FileFilters_All"), "*.*"));
                    openFileDialog.MultiSelect = false;
                    openFileDialog.InitialDirectory = directoryName;
                    openFileDialog.SelectFolder = selectFolder;
                    openFileDialog.ShowDialog(delegate (object _result, object _data)
                    {
                        string selectedPath = _result as string;
                        if (selectedPath == null)
                        {
                            if (_result is List<string> selectedPaths && selectedPaths.Count > 0)
                            {
                                selectedPath = selectedPaths[0];
                            }
                        }
                        textbox.Text = selectedPath;
                        SetApply(selectedPath);
                    }, delegate (FileError _error, string _errString, object _state)
                    {
                    });
                });
                return true;
            }
            return false;
        }

        private bool PrefSetup_text_filename(SettingsEntry e, GUIBase _containerGadget)
        {
            TextBox textbox = SetupTextBox(e);
            if (textbox != null && _containerGadget.FindGadget("setting_button") is Button button)
            {
                button.OnButtonClick.DoEveryTime(delegate
                {
                    string directoryName;
                    try
                    {
                        directoryName = FileAPIPath.GetDirectoryName(textbox.Text);
                    }
                    catch (ArgumentException)
                    {
                        directoryName = "";
                    }
                    // Parameters come in [label, pattern] pairs. An odd count drops all filters.
                    // For example, ["Images", "*.png;*.jpg"] gives one filter titled with "Images"
                    // through "FileFilters_Info".
                    int filterCount = e.Attributes.parameters.Length;
                    if ((filterCount & 1) != 0)
                    {
                        filterCount = 0;
                    }
                    List<string> folderFilters = new List<string>();
                    IOpenFileDialog openFileDialog = FileSystem.OpenFileDialog();
                    if (filterCount != 0)
                    {
                        for (int i = 0; i < filterCount; i += 2)
                        {
                            string filterPattern = e.Attributes.parameters[i + 1] as string;
                            string[] filterParts = filterPattern.Split(';');
                            foreach (string filterPart in filterParts)
                            {
                                // A pattern part "folder:NAME" has the prefix removed from the
                                // filter and remembers NAME. Choosing a file named exactly NAME
                                // stores FileIO.FolderName of that file instead of the file path.
                                if (filterPart.StartsWith("folder:"))
                                {
                                    filterPattern = filterPattern.Replace("folder:", "");
                                    folderFilters.Add(filterPart.Substring("folder:".Length));
                                }
                            }
                            openFileDialog.Filters.Add(Tuple.Create(Language.GetString("FileFilters_Info", (string)e.Attributes.parameters[i]), filterPattern));
                        }
                    }
                    openFileDialog.MultiSelect = false;
                    openFileDialog.InitialDirectory = directoryName;
                    openFileDialog.ShowDialog(delegate (object _result, object _data)
                    {
                        if (folderFilters.Contains(FileIO.GetFileName(_result as string)))
                        {
                            textbox.Text = FileIO.FolderName(_result as string);
                        }
                        else
                        {
                            textbox.Text = (string)_result;
                        }
                        SetApply((string)_result);
                    }, delegate (FileError _error, string _errString, object _state)
                    {
                    });
                });
                return true;
            }
            return false;
        }

        /// <summary>
        /// The caption always comes from the localised description, and setup succeeds whenever the
        /// gadget is a Label.
        /// </summary>
        private bool PrefSetup_label(SettingsEntry e, GUIBase _container)
        {
            Label label = e.ValueGadget as Label;
            if (label != null)
            {
                label.LocalisationCaption = e.Attributes.localised_description;
            }
            return label != null;
        }

        /// <summary>
        /// A link is wired only with exactly one non-empty string parameter, the address opened in
        /// the browser. Without it the label gets no caption or click handler, but setup still
        /// reports success.
        /// </summary>
        private bool PrefSetup_weblink(SettingsEntry e, GUIBase _container)
        {
            LinkLabel linkLabel = e.ValueGadget as LinkLabel;
            if (linkLabel != null && e.Attributes.parameters != null && e.Attributes.parameters.Length == 1 && e.Attributes.parameters[0] is string link && !string.IsNullOrEmpty(link))
            {
                linkLabel.LocalisationCaption = e.Attributes.localised_description;
                linkLabel.OnClick = (Action)Delegate.Combine(linkLabel.OnClick, new Action(delegate
                {
                    IDE.OpenBrowser(link, true);
                }));
            }
            return linkLabel != null;
        }

        /// <summary>
        /// Same rules as the web link, except that the single parameter is a help tag passed to the
        /// "show_ide_help" command.
        /// </summary>
        private bool PrefSetup_helptaglink(SettingsEntry e, GUIBase _container)
        {
            LinkLabel linkLabel = e.ValueGadget as LinkLabel;
            if (linkLabel != null && e.Attributes.parameters != null && e.Attributes.parameters.Length == 1 && e.Attributes.parameters[0] is string helptag && !string.IsNullOrEmpty(helptag))
            {
                linkLabel.LocalisationCaption = e.Attributes.localised_description;
                linkLabel.OnClick = (Action)Delegate.Combine(linkLabel.OnClick, new Action(delegate
                {
                    Command.execute("show_ide_help", helptag);
                }));
            }
            return linkLabel != null;
        }

        private bool PrefSetup_text_filtered(SettingsEntry e, GUIBase _containerGadget)
        {
            TextBox textBox = SetupTextBox(e);
            if (textBox != null && e.Attributes.parameters != null)
            {
                // Parameters are flags. "InvalidCharString" uses the following parameter as the
                // set of characters to block. "NoStartingNumbers" warns after each text update
                // when the text does not start with an ASCII letter, for example "1abc" or "_x".
                // "NoStartOrEndPeriods" warns when the text starts or ends with a period. The
                // warnings neither block the text nor stop it being saved.
                for (int i = 0; i < e.Attributes.parameters.Length; i++)
                {
                    string parameter = e.Attributes.parameters[i] as string;
                    if (parameter == "InvalidCharString")
                    {
                        string invalidChars = e.Attributes.parameters[i + 1] as string;
                        textBox.InvalidChars = invalidChars;
                    }
                    if (parameter == "NoStartingNumbers")
                    {
                        textBox.OnTextUpdated.DoEveryTime(delegate (string _value)
                        {
                            if (!Regex.IsMatch(_value, "^[a-zA-Z]"))
                            {
                                MessageDialog.ShowWarning("android_package_name_invalid_title", "android_package_name_invalid");
                            }
                        });
                    }
                    if (parameter == "NoStartOrEndPeriods")
                    {
                        textBox.OnTextUpdated.DoEveryTime(delegate (string _value)
                        {
                            if (_value.StartsWith(".") || _value.EndsWith("."))
                            {
                                MessageDialog.ShowWarning("android_package_name_invalid_title", "android_package_name_invalid");
                            }
                        });
                    }
                }
            }
            return textBox != null;
        }

        private bool PrefSetup_text_email(SettingsEntry e, GUIBase _containerGadget)
        {
            return SetupTextBox(e) != null;
        }

        private bool PrefSetup_text_ip(SettingsEntry e, GUIBase _containerGadget)
        {
            return SetupTextBox(e) != null;
        }

        /// <summary>
        /// Expects a stack panel holding "password_box" and "show_password". The stored value is
        /// decrypted for display and shown obscured, and the check box toggles obscuring. A missing
        /// check box fails setup even though the text box is already wired.
        /// </summary>
        private bool PrefSetup_text_password(SettingsEntry e, GUIBase _containerGadget)
        {
            if (!(e.ValueGadget is StackPanel stackPanel))
            {
                return false;
            }
            TextBox passwordBox = stackPanel.FindGadget<TextBox>("password_box");
            if (passwordBox == null)
            {
                return false;
            }
            string password = e.Pref.value as string;
            NorraVio.Assert(password != null, "text_password value is not a string???", "PrefSetup_text_password", "D:\\a\\SolbeTec\\SolbeTec\\SolbeTec\\IDE\\Plugins\\SettingsEditor\\SettingsTree.cs", 2165);
            password = EncryptionUtil.Decrypt(password, e.Pref.Attributes.Encryption, IDE.CurrentUser.EncryptionSalt);
            passwordBox.Text = password;
            passwordBox.ObscureText = true;
            passwordBox.OnTextChanged.DoEveryTime(SetApply);
            CheckBox showPassword = stackPanel.FindGadget<CheckBox>("show_password");
            if (showPassword == null)
            {
                return false;
            }
            showPassword.OnValueChanged.DoEveryTime(delegate (string value)
            {
                if (showPassword.Checked)
                {
                    passwordBox.ObscureText = false;
                }
                else
                {
                    passwordBox.ObscureText = true;
                }
            });
            return true;
        }

        private bool PrefSetup_text_id(SettingsEntry e, GUIBase _containerGadget)
        {
            return SetupTextBox(e) != null;
        }

        private bool PrefSetup_text_date(SettingsEntry e, GUIBase _containerGadget)
        {
            return SetupTextBox(e) != null;
        }

        /// <summary>
        /// Closes any earlier colour dialog, then centres the new one on the mouse, clamped to the
        /// desktop. For example, with the mouse at (50, 300), a 400x200 dialog and a 1920x1080
        /// desktop, left = clamp(-150, 0, 1520) = 0 and top = clamp(200, 0, 880) = 200.
        /// </summary>
        private void ColourDialogOpenedEvent(ColourDialog _dialog)
        {
            CloseColourDialog();
            m_dialogWindow = _dialog;
            m_dialogWindow.OnDestroyed.DoEveryTime(OnColourDialogDestroyed);
            float mouseX = DesktopManager.MouseX;
            float mouseY = DesktopManager.MouseY;
            float dialogWidth = _dialog.Width.ToPixels(m_dialogWindow);
            float dialogHeight = _dialog.Height.ToPixels(m_dialogWindow);
            float left = MathHelper.Clamp(mouseX - dialogWidth / 2f, 0f, DesktopManager.Width - dialogWidth);
            float top = MathHelper.Clamp(mouseY - dialogHeight / 2f, 0f, DesktopManager.Height - dialogHeight);
            _dialog.Left = new GUIMeasurement(left, eGUIMeasurementMode.Pixels);
            _dialog.Top = new GUIMeasurement(top, eGUIMeasurementMode.Pixels);
            m_WindowManager.SetFocus(_dialog);
        }

        private void CloseColourDialog()
        {
            // The destroyed handler is removed before Close so it does not run for a dialog that
            // is already being forgotten here.
            if (m_dialogWindow != null)
            {
                m_dialogWindow.OnDestroyed.Remove(OnColourDialogDestroyed);
                m_dialogWindow.Close();
                m_dialogWindow = null;
            }
        }

        private void OnColourDialogDestroyed(GUIBase _gadget)
        {
            m_dialogWindow = null;
        }

        /// <summary>
        /// The stored value is either a Colour or text that the Colour(string) constructor parses.
        /// </summary>
        private bool PrefSetup_colour(SettingsEntry e, GUIBase _containerGadget)
        {
            if (e.ValueGadget is ColourSelectButton colourSelectButton)
            {
                Colour selectedColour = e.Pref.value as Colour;
                if (selectedColour == null)
                {
                    selectedColour = new Colour(e.Pref.value.ToString());
                }
                colourSelectButton.SelectedColour = selectedColour;
                colourSelectButton.SpawnDialogInParent = false;
                colourSelectButton.OnColourDialogOpened.DoEveryTime(ColourDialogOpenedEvent);
                colourSelectButton.OnValueChanged.DoEveryTime(SetApply);
                return true;
            }
            return false;
        }

        private bool PrefSetup_Enum(SettingsEntry e, GUIBase _containerGadget)
        {
            object[] parameters = e.Attributes.parameters;
            Type returnType = e.Attributes.ReturnType;
            // When the return type is int, the list shows the parameters' text and the stored
            // value is used as the index to select.
            if (returnType == typeof(int) && e.ValueGadget is ComboBox choices)
            {
                // An int option lists its parameters' texts; its value is the chosen one's index.
                choices.SelectionListBox.AddList(parameters.Select(p => p.ToString()));
                choices.SelectionListBox.Select(Convert.ToInt32(e.Pref.value), false);
                choices.OnValueChanged.DoEveryTime(SetApply);
                return true;
            }
            if (returnType != null)
            {
                if (e.ValueGadget is ListBox listBox)
                {
                    // For an enum list box, a boolean second parameter turns on multi-select.
                    if (parameters != null && parameters.Length >= 2 && parameters[1] is bool)
                    {
                        bool multiSelect = (bool)parameters[1];
                        listBox.MultiSelect = multiSelect;
                    }
                    listBox.AddEnumList(returnType);
                    object prefValue = e.Pref.value;
                    string valueText;
                    // A stored underlying number is converted to the enum member's name through
                    // Enum.ToObject before selection, so a value of 2 selects the member whose
                    // value is 2.
                    if (prefValue.GetType() != returnType)
                    {
                        valueText = Enum.ToObject(returnType, prefValue).ToString();
                    }
                    else
                    {
                        valueText = prefValue.ToString();
                    }
                    listBox.ValueFromString(valueText);
                    listBox.OnValueChanged.DoEveryTime(SetApply);
                    return true;
                }
                if (e.ValueGadget is ComboBox comboBox)
                {
                    comboBox.SelectionListBox.AddEnumList(returnType);
                    object prefValue = e.Pref.value;
                    string valueText;
                    if (prefValue.GetType() != returnType)
                    {
                        valueText = Enum.ToObject(returnType, prefValue).ToString();
                    }
                    else
                    {
                        valueText = prefValue.ToString();
                    }
                    comboBox.ValueFromString(valueText);
                    comboBox.OnValueChanged.DoEveryTime(SetApply);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Expects a Group container with an Image and a "setting_button". Parameters are read by
        /// position: 0 and 1 give the exact width and height, 2 a copy destination, 3 the file
        /// extension for the filter, 4 whether alpha is required (any non-bool there turns alpha
        /// checks off) and 6 an ImageFormat to enforce. For example, [128, 128, dest, "png", false]
        /// shows "128 x 128" and rejects other sizes and PNGs with alpha.
        /// </summary>
        private bool PrefSetup_image_path(SettingsEntry e, GUIBase _containerGadget)
        {
            Group group = _containerGadget as Group;
            Image image = e.ValueGadget as Image;
            Button button = _containerGadget.FindGadget("setting_button") as Button;
            Label dimensions = _containerGadget.FindGadget("dimensions") as Label;
            if (group == null || image == null || button == null)
            {
                return false;
            }
            if (!string.IsNullOrEmpty(e.Attributes.localised_description))
            {
                group.LocalisedLabel = e.Attributes.localised_description;
            }
            else if (!string.IsNullOrEmpty(e.Attributes.description))
            {
                group.Label = e.Attributes.description;
            }
            else
            {
                group.Label = e.Attributes.name;
            }
            image.RetranslateEventsToGadgets(button, dimensions, group.LabelGadget);
            string imagePath = null;
            // The current image is shown only if the stored path, after macro expansion, points to
            // an existing file.
            if (!string.IsNullOrEmpty(e.Pref.value as string))
            {
                imagePath = FileSystem.PlatformSafePath(MacroExpansion.Expand(e.Pref.value.ToString()));
                if (FileSystem.FileExists(imagePath).wait() == FileError.OK)
                {
                    image.ImagePath = imagePath;
                }
            }
            string imageType = null;
            int expectedWidth = -1;
            int expectedHeight = -1;
            bool needsAlpha = false;
            bool checkAlpha = true;
            string copyPath = "";
            ImageFormat validateFormat = ImageFormat.None;
            if (e.Attributes.parameters != null && 1 < e.Attributes.parameters.Count())
            {
                if (e.Attributes.parameters[0] is int)
                {
                    expectedWidth = (int)e.Attributes.parameters[0];
                }
                if (e.Attributes.parameters[1] is int)
                {
                    expectedHeight = (int)e.Attributes.parameters[1];
                }
                if (-1 != expectedWidth && -1 != expectedHeight)
                {
                    dimensions.ValueFromString(expectedWidth.ToString() + " x " + expectedHeight.ToString());
                }
                if (3 <= e.Attributes.parameters.Count() && e.Attributes.parameters[2] is string)
                {
                    copyPath = (string)e.Attributes.parameters[2];
                }
                if (4 <= e.Attributes.parameters.Count() && e.Attributes.parameters[3] is string)
                {
                    imageType = (string)e.Attributes.parameters[3];
                }
                if (5 <= e.Attributes.parameters.Count())
                {
                    if (e.Attributes.parameters[4] is bool)
                    {
                        needsAlpha = (bool)e.Attributes.parameters[4];
                    }
                    else
                    {
                        checkAlpha = false;
                    }
                }
                if (7 <= e.Attributes.parameters.Count() && e.Attributes.parameters[6] is ImageFormat)
                {
                    validateFormat = (ImageFormat)e.Attributes.parameters[6];
                }
            }
            ExclusionInfo exclusion = e.Attributes.Exclusion;
            // When the user's licence excludes this feature on the platform, the picker button is
            // disabled and the override image is shown. A tooltip is added only if
            // "LicenceExcluded_" plus the description key exists in the language.
            if (exclusion != null && !IDE.CurrentUser.IsFeatureAllowed(exclusion.Feature, exclusion.Platform))
            {
                button.Deactivated = true;
                image.ImagePath = exclusion.OverrideValue;
                string tooltipKey = "LicenceExcluded_" + e.Attributes.localised_description;
                if (Language.HasString(tooltipKey))
                {
                    button.ToolTipLocalisationCaption = e.Attributes.localised_description;
                    button.ToolTipLocalisationDescription = tooltipKey;
                }
            }
            button.OnButtonClick.DoEveryTime(delegate
            {
                if (imagePath != null)
                {
                    try
                    {
                        FileAPIPath.GetDirectoryName(imagePath);
                    }
                    catch (ArgumentException)
                    {
                    }
                }
                IOpenFileDialog openFileDialog = FileSystem.OpenFileDialog();
                Tuple<string, string> filter = (!string.IsNullOrWhiteSpace(imageType)) ? Tuple.Create(Language.GetString("FileFilters_Info", imageType), $"*.{imageType}*") : Tuple.Create(Language.GetString("FileFilters_ImageFiles"), ImageFile.GetExtensionFilter());
                openFileDialog.Filters.Add(filter);
                openFileDialog.MultiSelect = false;
                openFileDialog.ShowDialog(delegate (object _result, object _data)
                {
                    // The chosen file has to exist and pass every check. Size is checked only when
                    // both dimensions are set, and PNG alpha is rejected only within that size
                    // check. Each failure shows a warning and leaves the image unchanged.
                    imagePath = (string)_result;
                    if (FileSystem.FileExists(imagePath).wait() != FileError.OK)
                    {
                        return;
                    }
                    if (expectedWidth != -1 && expectedHeight != -1 || validateFormat != ImageFormat.None)
                    {
                        ImageFile loadedImage = ImageFile.FromFilename(imagePath);
                        if (-1 != expectedHeight && -1 != expectedWidth && loadedImage != null)
                        {
                            if (loadedImage.Width != expectedWidth || loadedImage.Height != expectedHeight)
                            {
                                MessageDialog.ShowWarning("ImagePath_ImageError", "ImagePath_NotExpectedDimensions", expectedWidth.ToString(), expectedHeight.ToString(), loadedImage.Width.ToString(), loadedImage.Height.ToString());
                                return;
                            }
                            if (loadedImage.Format == ImageFormat.PNG && !needsAlpha && checkAlpha)
                            {
                                FileStream fileStream = new FileStream(imagePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                                ImageFile alphaImage = new ImageFile(fileStream, imagePath);
                                if (alphaImage.HasAlpha)
                                {
                                    MessageDialog.ShowWarning(AppIconWarningTitleKey, AppIconWarningMessageKey);
                                    return;
                                }
                            }
                        }
                        if (validateFormat != ImageFormat.None && (loadedImage == null || loadedImage.Format != validateFormat))
                        {
                            MessageDialog.ShowWarning("ImagePath_ImageError", "ImagePath_NotExpectedFormat", "." + imageType);
                            return;
                        }
                    }
                    if (needsAlpha && checkAlpha)
                    {
                        FileStream fileStream = new FileStream(imagePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                        ImageFile alphaImage = new ImageFile(fileStream, imagePath);
                        if (!alphaImage.HasAlpha)
                        {
                            MessageDialog.ShowWarning("ImagePath_ImageError", "ImagePath_NotExpectedAlpha");
                            return;
                        }
                    }
                    // A different file is recorded only when it differs from both the current
                    // image and the copy destination. With a destination, the copy is queued
                    // through the image's Tag; game options keep the destination's macros, and
                    // other trees expand them first.
                    if (image.ImagePath != imagePath && image.ImagePath != copyPath)
                    {
                        if ("" != copyPath)
                        {
                            string _dest = copyPath;
                            if (!(this is GameOptionsTree))
                            {
                                _dest = MacroExpansion.Expand(_dest);
                            }
                            ImageCopyInfo tag = new ImageCopyInfo(imagePath, FileIO.ResourceReferencePath(_dest), OptionsId);
                            image.Tag = tag;
                        }
                        image.ImagePath = imagePath;
                    }
                }, delegate (FileError _error, string _errString, object _state)
                {
                    if (_error != FileError.Cancelled)
                    {
                        MessageDialog.ShowWarning("ImagePath_ImageError", "ImagePath_FileError", _errString);
                    }
                });
            });
            image.OnValueChanged.DoEveryTime(SetApply);
            return true;
        }

        /// <summary>
        /// Lists the installed font families. Each time the dropdown opens, families installed
        /// since the last check are inserted at their position in the new list. For example, going
        /// from [A, C] to [A, B, C] inserts B at index 1.
        /// </summary>
        private bool PrefSetup_font(SettingsEntry e, GUIBase _containerGadget)
        {
            if (e.ValueGadget is ComboBox comboBox)
            {
                IList<string> fontList = FontManager.GetFontFamilyNames().ToList();
                foreach (string fontName in fontList)
                {
                    Label label = new Label(fontName);
                    comboBox.SelectionListBox.AddListItem(label, -1);
                }
                comboBox.SelectionListBox.SelectListItems(new List<string>
                {
                    e.Pref.value.ToString()
                }, true);
                comboBox.PopupWindow.OnActiveStateChange.DoEveryTime(delegate (bool _active)
                {
                    if (!_active)
                    {
                        return;
                    }
                    IList<string> currentFonts = FontManager.GetFontFamilyNames().ToList();
                    for (int i = 0; i < currentFonts.Count; i++)
                    {
                        string currentFont = currentFonts[i];
                        if (!fontList.Contains(currentFont))
                        {
                            comboBox.SelectionListBox.AddListItem(new Label(currentFont), i);
                            fontList.Add(currentFont);
                        }
                    }
                });
                comboBox.OnValueChanged.DoEveryTime(SetApply);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Lists font families from HbFontManager, leaving out any family with an icon face.
        /// Families with a monospaced face are shown in bold, and the list is merged with newly
        /// found families when the dropdown opens.
        /// </summary>
        private bool PrefSetup_font2(SettingsEntry e, GUIBase _containerGadget)
        {
            if (e.ValueGadget is ComboBox comboBox)
            {
                Dictionary<string, HbFontManager.FaceInfo[]> fontList = HbFontManager.GetOrderedFontFamilies();
                foreach (KeyValuePair<string, HbFontManager.FaceInfo[]> item in fontList)
                {
                    HbFontManager.FaceInfo[] faces = item.Value;
                    if (!faces.Any((HbFontManager.FaceInfo x) => x != null && x.IsIconFont))
                    {
                        Label label = new Label(item.Key)
                        {
                            FontStyleName = faces.Any((HbFontManager.FaceInfo x) => x != null && x.IsMonospaced) ? "Bold" : null
                        };
                        comboBox.SelectionListBox.AddListItem(label);
                    }
                }
                comboBox.SelectionListBox.SelectListItems(new List<string>
                {
                    e.Pref.value.ToString()
                }, true);
                comboBox.PopupWindow.OnActiveStateChange.DoEveryTime(delegate (bool _active)
                {
                    if (!_active)
                    {
                        return;
                    }
                    Dictionary<string, HbFontManager.FaceInfo[]> orderedFontFamilies = HbFontManager.GetOrderedFontFamilies();
                    int listIndex = 0;
                    foreach (KeyValuePair<string, HbFontManager.FaceInfo[]> family in orderedFontFamilies)
                    {
                        if (!family.Value.Any((HbFontManager.FaceInfo x) => x != null && x.IsIconFont))
                        {
                            if (!fontList.ContainsKey(family.Key))
                            {
                                comboBox.SelectionListBox.AddListItem(new Label(family.Key)
                                {
                                    FontStyleName = family.Value.Any((HbFontManager.FaceInfo x) => x != null && x.IsMonospaced) ? "Bold" : null
                                }, listIndex);
                            }
                            listIndex++;
                        }
                    }
                    fontList = orderedFontFamilies;
                });
                comboBox.OnValueChanged.DoEveryTime(SetApply);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Parameters are [min] or [min, max]. A single min leaves the max at 16777216, the largest
        /// float that still holds every integer exactly. A min that fails to parse is ignored. With
        /// no parameters, no options are applied.
        /// </summary>
        private bool SetupNumericTextBox(SettingsEntry e, eNumericInputType _inputType)
        {
            if (e.ValueGadget is NumericTextBox numericTextBox)
            {
                if (_inputType == eNumericInputType.HEX)
                {
                    numericTextBox.Text = Convert.ToString((long)e.Pref.value, 16);
                }
                else
                {
                    numericTextBox.Text = Convert.ToString(e.Pref.value);
                }
                numericTextBox.InputType = _inputType;
                object[] parameters = e.Attributes.parameters;
                if (parameters != null)
                {
                    if (1 == parameters.Length)
                    {
                        try
                        {
                            float minValue = Convert.ToSingle(parameters[0]);
                            numericTextBox.MinValue = minValue;
                            numericTextBox.MaxValue = 16777216f;
                        }
                        catch (FormatException)
                        {
                        }
                        catch (OverflowException)
                        {
                        }
                    }
                    else if (2 <= parameters.Length)
                    {
                        float minValue = Convert.ToSingle(parameters[0]);
                        float maxValue = Convert.ToSingle(parameters[1]);
                        numericTextBox.MinValue = minValue;
                        numericTextBox.MaxValue = maxValue;
                    }
                }
                object[] options = e.Attributes.parameters ?? Array.Empty<object>();
                foreach (object parameter in options)
                {
                    if (parameter is string option)
                    {
                        if (option == "isReadOnly")
                        {
                            numericTextBox.Deactivated = true;
                        }
                        else if (option.StartsWith("tooltip:"))
                        {
                            numericTextBox.ToolTipLocalisationCaption = option.Substring(8);
                        }
                    }
                }
                numericTextBox.OnTextChanged.DoEveryTime(SetApply);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Pushes a value changed elsewhere into the gadget already showing that preference. Only
        /// the window's render request happens when no entry holds this exact Preference object.
        /// Types not listed, such as the multiline and password types, are left as they are.
        /// </summary>
        internal void UpdatePreference(Preference _pref, object _value)
        {
            m_window.RequireRender = true;
            SettingsEntry settingsEntry = m_valueGadgets.FirstOrDefault((SettingsEntry s) => s.Pref == _pref);
            if (settingsEntry == null)
            {
                return;
            }
            switch (_pref.Attributes.GadgetType)
            {
                case ePrefType.boolean:
                case ePrefType.min_range:
                    (settingsEntry.ValueGadget as CheckBox).Checked = (bool)_value;
                    break;
                case ePrefType.slider:
                    (settingsEntry.ValueGadget as Slider).SliderValue = (float)_value;
                    break;
                case ePrefType.text_int:
                case ePrefType.text_float:
                    (settingsEntry.ValueGadget as NumericTextBox).Text = Convert.ToString(_value);
                    break;
                case ePrefType.text_hex:
                    (settingsEntry.ValueGadget as NumericTextBox).Text = Convert.ToString((long)_value, 16);
                    break;
                case ePrefType.text_date:
                    (settingsEntry.ValueGadget as TextBox).Text = Convert.ToString((DateTime)_value);
                    break;
                case ePrefType.text_string:
                case ePrefType.text_path:
                case ePrefType.text_filename:
                case ePrefType.text_email:
                case ePrefType.text_ip:
                case ePrefType.text_id:
                case ePrefType.text_filtered:
                    if (!(settingsEntry.ValueGadget is TextBox textBox))
                    {
                        break;
                    }
                    textBox.Text = (string)_value;
                    break;
                case ePrefType.font:
                    (settingsEntry.ValueGadget as ComboBox).SelectionListBox.SelectListItems(new List<string>
                    {
                        (string)_value
                    }, true);
                    break;
                case ePrefType.colour:
                    ((ColourSelectButton)settingsEntry.ValueGadget).SelectedColour = (Colour)_value;
                    break;
                case ePrefType.Enum:
                    if (settingsEntry.ValueGadget is ListBox listBox)
                    {
                        listBox.ValueFromString((string)_value);
                        break;
                    }
                    if (settingsEntry.ValueGadget is ComboBox comboBox)
                    {
                        comboBox.SelectionListBox.SelectListItems(new List<string>
                        {
                            (string)_value
                        }, true);
                    }
                    break;
                case ePrefType.image_path:
                    (settingsEntry.ValueGadget as Image).ImagePath = (string)_value;
                    break;
            }
        }

        /// <summary>
        /// Strips the first scope prefix the path starts with, plus its dot, and selects the
        /// navigation node for the first two segments, or for the first alone. For "cloud.Image
        /// Editor.Grid.size" that is "Image Editor.Grid". The content node tagged "Image
        /// Editor.Grid.size" is selected. If none matches, its parent path's node is selected
        /// instead and the view scrolls to that node's parent.
        /// </summary>
        internal void ShowSetting(string prefNamespace)
        {
            string path = prefNamespace;
            string[] scopes = new string[5]
            {
                "cloud",
                "local",
                "machine",
                "org",
                "game"
            };
            foreach (string scope in scopes)
            {
                if (path.StartsWith(scope))
                {
                    path = path.Substring(scope.Length + 1);
                    break;
                }
            }
            string[] parts = path.Split('.');
            if (parts.Length == 0)
            {
                return;
            }
            string navPath;
            if (parts.Length == 1)
            {
                navPath = $"{parts[0]}.{kGeneralSettings}";
            }
            else
            {
                navPath = $"{parts[0]}.{parts[1]}";
            }
            bool found = false;
            if (m_nodeLookup.TryGetValue(navPath, out TreeViewNode navNode))
            {
                m_tree.SelectNode(navNode, true, true, false);
                found = true;
            }
            else if (m_nodeLookup.TryGetValue(parts[0], out navNode))
            {
                m_tree.SelectNode(navNode, true, true, false);
                found = true;
            }
            if (!found)
            {
                return;
            }
            string searchPath = path;
            TreeViewNode scrollNode = null;
            TreeViewNode contentNode = m_contentTree?.FindNode((TreeViewNode _node) => _node.Tag is ContentNodeTag contentNodeTag && contentNodeTag.Namespace == searchPath);
            if (contentNode == null)
            {
                int lastDot = path.LastIndexOf('.');
                if (lastDot != -1)
                {
                    searchPath = path.Substring(0, lastDot);
                    contentNode = m_contentTree?.FindNode((TreeViewNode _node) => _node.Tag is ContentNodeTag contentNodeTag && contentNodeTag.Namespace == searchPath);
                    scrollNode = contentNode?.ParentNode;
                }
            }
            if (contentNode != null)
            {
                m_contentTree.SelectNode(contentNode, true, false, false);
                m_contentTree.ScrollToNode(scrollNode ?? contentNode);
            }
        }

        /// <summary>
        /// Hides whole navigation categories. The DEBUG, DEBUGRUNNER and THEME EDITOR checks are
        /// case-insensitive matches anywhere in the full name, so "cloud.Debug.x" is hidden from
        /// users who are not internal developers. Other prefixes depend on IDE feature flags.
        /// </summary>
        internal bool IsCategoryAllowed(string _namespace)
        {
            if (_namespace.ToUpper().Contains("DEBUG.") && !IDE.CurrentUser.InternalDeveloper)
            {
                return false;
            }
            if (_namespace.ToUpper().Contains("DEBUGRUNNER.") && !IDE.CurrentUser.InternalDeveloper && !IDE.CurrentUser.Enterprise)
            {
                return false;
            }
            if (_namespace.ToUpper().Contains("THEME EDITOR.") && !IDE.CurrentUser.InternalDeveloper)
            {
                return false;
            }
            if (_namespace.StartsWith("cloud.Code Editor 2") && !IDE.IsFeatureEnabled("code-editor", considerDevelopmentMode: false))
            {
                return false;
            }
            if (_namespace.StartsWith("machine.PackageMan.", StringComparison.OrdinalIgnoreCase) && !IDE.PackageManager_FeatureAllowed)
            {
                return false;
            }
            if (_namespace.StartsWith("cloud.PrefabLibrary.", StringComparison.OrdinalIgnoreCase) && !IDE.IsFeatureEnabled("prefab-library", considerDevelopmentMode: false))
            {
                return false;
            }
            if (_namespace.StartsWith("machine.GMPM.", StringComparison.OrdinalIgnoreCase) || _namespace.StartsWith("machine.Cronus.", StringComparison.OrdinalIgnoreCase))
            {
                if (!IDE.GMRT_FeatureAllowed)
                {
                    return false;
                }
            }
            if (_namespace.StartsWith("machine.Platform Settings.reddit.", StringComparison.OrdinalIgnoreCase) && !IDE.Reddit_FeatureAllowed)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Filters single settings by their scope-less path. "Main Options.General.enable" is
        /// hidden when source control is not available.
        /// </summary>
        internal bool IsSettingAllowed(string _namespace)
        {
            if (_namespace.ToUpper().Contains("DEBUG.") && !IDE.CurrentUser.InternalDeveloper)
            {
                return false;
            }
            if (_namespace.ToUpper().Contains("DEBUGRUNNER.") && !IDE.CurrentUser.InternalDeveloper && !IDE.CurrentUser.Enterprise)
            {
                return false;
            }
            if (!Core.Utils.SourceControl.SourceControl.IsAvailable() && "Main Options.General.enable" == _namespace)
            {
                return false;
            }
            if (_namespace.StartsWith("cloud.Code Editor 2") && !IDE.IsFeatureEnabled("code-editor", considerDevelopmentMode: false))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Answers only while this window, or a popup whose focus parent is in it, is active.
        /// Starting from the selected navigation node and walking up its ancestors, it returns the
        /// help tag of the first path that has one. For example, with "Image Editor.Grid" selected
        /// and only "Image Editor" mapped, that tag is returned. The result is null otherwise.
        /// </summary>
        internal string GetHelpTag()
        {
            if (m_window != null)
            {
                GUIBase activeWindow = m_WindowManager.ActiveWindow;
                if (activeWindow == m_window || (activeWindow is PopupWindow && activeWindow.FocusParent != null && activeWindow.FocusParent.GetParentWindow() == m_window))
                {
                    if (PrefsHelpTags != null && m_selectedNode != null)
                    {
                        if (m_helpTagLookup == null)
                        {
                            m_helpTagLookup = new Dictionary<string, string>();
                            for (int i = 0; i < PrefsHelpTags.Length; i += 2)
                            {
                                if (i < PrefsHelpTags.Length - 1)
                                {
                                    string key = PrefsHelpTags[i];
                                    string value = PrefsHelpTags[i + 1];
                                    m_helpTagLookup[key] = value;
                                }
                            }
                        }
                        TreeViewNode treeViewNode = m_selectedNode;
                        while (treeViewNode != null)
                        {
                            if (m_prefFromNodeLookup.TryGetValue(treeViewNode, out string prefKey))
                            {
                                // Each path checked is written to the console.
                                Console.WriteLine("prefKey= {0}", prefKey);
                                if (m_helpTagLookup.TryGetValue(prefKey, out string helpTag))
                                {
                                    return helpTag;
                                }
                            }
                            treeViewNode = treeViewNode.ParentNode;
                        }
                    }
                }
            }
            return null;
        }
    }
}
