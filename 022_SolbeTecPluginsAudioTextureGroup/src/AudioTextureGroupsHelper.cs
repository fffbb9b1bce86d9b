/*
 * Builds a checkbox list of target platforms in an audio or texture group window and keeps it in
 * step with the current group's targets flags. Each change to those flags goes through the undo
 * manager. BindTargetPlatforms creates the rows once. UpdateTargetPlatforms walks those rows again
 * when the group changes, so it needs Bind to have run first. Checkbox updates and row selection
 * both lead to SetOrUnsetTargetPlatform. All of these read the shared plugin's CurrentBaseGroup,
 * and the helper also renames groups and opens a resource picker.
 */
using System;
using System.Collections.Generic;
using SolbeTec;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Gadgets.Explorer;
using SolbeTec.Resources;
using CorePlugins.Attributes;
using static SolbeTec.IDE;

namespace SolbeTec.Plugins.AudioTextureGroups {
    /// <summary>
    /// Helper macros for IDE Audio and Texture group plugins.
    /// </summary>
    internal class AudioTextureGroupsHelper {
        #region Data

        /// <summary>
        /// List of all target platforms and their string representations
        /// </summary>
        private static readonly List<KeyValuePair<eTargetPlatforms, string>> sTargetList =
            new List<KeyValuePair<eTargetPlatforms, string>>
            {
                new KeyValuePair<eTargetPlatforms, string>(eTargetPlatforms.Windows, "Windows"),
                new KeyValuePair<eTargetPlatforms, string>(eTargetPlatforms.Mac, "macOS"),
                new KeyValuePair<eTargetPlatforms, string>(eTargetPlatforms.Ubuntu, "Linux"),
                new KeyValuePair<eTargetPlatforms, string>(eTargetPlatforms.HTML5, "HTML5"),
                new KeyValuePair<eTargetPlatforms, string>(eTargetPlatforms.Android, "Android"),
                new KeyValuePair<eTargetPlatforms, string>(eTargetPlatforms.iOS, "iOS"),
                new KeyValuePair<eTargetPlatforms, string>(eTargetPlatforms.tvOS, "tvOS"),
                new KeyValuePair<eTargetPlatforms, string>(eTargetPlatforms.PS4, "PlayStation 4"),
                new KeyValuePair<eTargetPlatforms, string>(eTargetPlatforms.PS5, "PlayStation 5"),
                new KeyValuePair<eTargetPlatforms, string>(eTargetPlatforms.XboxSeriesXS, "Xbox Series XS"),
                new KeyValuePair<eTargetPlatforms, string>(eTargetPlatforms.Switch, "Switch"),
                new KeyValuePair<eTargetPlatforms, string>(eTargetPlatforms.Switch2, "Switch2"),
                new KeyValuePair<eTargetPlatforms, string>(eTargetPlatforms.OperaGX, "OperaGX"),
                new KeyValuePair<eTargetPlatforms, string>(eTargetPlatforms.Reddit, "reddit"),
            };
        
        /// <summary>
        /// Dictionary of the UI plaftorm mapped to it's YYC framework platform
        /// </summary>
        private static readonly Dictionary<eTargetPlatforms, eTargetPlatforms> sYYCTargets = new Dictionary<eTargetPlatforms, eTargetPlatforms>
        {
            { eTargetPlatforms.Windows, eTargetPlatforms.WindowsYYCSelected },
            { eTargetPlatforms.Mac, eTargetPlatforms.MacYYCSelected },
            { eTargetPlatforms.Ubuntu, eTargetPlatforms.UbuntuYYCSelected },
            { eTargetPlatforms.HTML5, eTargetPlatforms.HTML5 },
            { eTargetPlatforms.Android, eTargetPlatforms.AndroidYYCSelected },
            { eTargetPlatforms.iOS, eTargetPlatforms.iOSYYCSelected },
            { eTargetPlatforms.tvOS, eTargetPlatforms.tvOSYYCSelected },
            { eTargetPlatforms.PS4, eTargetPlatforms.PS4YYCSelected },
            { eTargetPlatforms.PS5, eTargetPlatforms.PS5YYCSelected },
            { eTargetPlatforms.XboxSeriesXS, eTargetPlatforms.XboxSeriesXSYYCSelected },
            { eTargetPlatforms.Switch, eTargetPlatforms.SwitchYYCSelected },
            { eTargetPlatforms.OperaGX, eTargetPlatforms.OperaGX },
            { eTargetPlatforms.Switch2, eTargetPlatforms.Switch2YYCSelected },
            { eTargetPlatforms.Reddit, eTargetPlatforms.RedditYYCSelected }
        };

        /// <summary>
        /// Plugin accessor.
        /// </summary>
        private readonly GroupsPlugins.IATGroupPlugin m_plugin;

        #endregion

        #region Constructors

        /// <summary>
        /// Both constructors store the plugin through the shared interface;
        /// SetOrUnsetTargetPlatform later casts it back to the audio or texture type to choose the
        /// undo target.
        /// </summary>
        public AudioTextureGroupsHelper(AudioGroupPlugin _plugin) {
            m_plugin = _plugin;
        }

        public AudioTextureGroupsHelper(TextureGroupPlugin _plugin) {
            m_plugin = _plugin;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Build the checklist of possible target platforms
        /// </summary>
        public void BindTargetPlatforms(Window _window) {
            try {
                TableListBox dest = _window.FindGadget<TableListBox>("platformList");
                foreach (KeyValuePair<eTargetPlatforms, string> target in sTargetList) {
                    // The tvOS row is left out unless the current user can run "tvos"; the enum
                    // values are compared as longs.
                    if (!IDE.CurrentUser.CanRunPlatform("tvos") && (long)target.Key == (long)eTargetPlatforms.tvOS) {
                        continue;
                    }

                    // The Reddit row is left out unless the IDE allows that feature.
                    if ((long)target.Key == (long)eTargetPlatforms.Reddit && !IDE.Reddit_FeatureAllowed) {
                        continue;
                    }

                    CheckBox check = new CheckBox();
                    check.LocalisedLabel = target.Value;
                    check.Left = GUIMeasurement.NativePixels(0f);
                    // The enum key kept in Tag is cast back by UpdateTargetPlatforms and
                    // OnCopyToBoxGadgetSelected, so every row depends on it.
                    check.Tag = target.Key;
                    
                    // With no current group, the checkbox keeps its default state.
                    if (m_plugin.CurrentBaseGroup is not null)
                        check.Checked = m_plugin.CurrentBaseGroup.targets.HasFlag(target.Key);
                    //We're setting checked before we add the handler so that we don't accidentally break things with undo.
                    
                    check.HandleMouseEvents = false;
                    // Each row holds one gadget at 100% relative width, so GetGadget(0) finds the
                    // checkbox later.
                    dest.AddRow(new GUIBase[] { check }, new GridLayout[] { new GridLayout(100f, eGridLayoutMode.Relative) });
                    
                    // The handler captures this iteration's key and sets or clears only that flag,
                    // not its YYC counterpart as the row-selection path does.
                    check.OnUpdated.DoEveryTime((_value) => SetOrUnsetTargetPlatform(target.Key, _value));
                }
                
                dest.UpdateRowColouring();
                
                // Selecting a row toggles its checkbox through OnCopyToBoxGadgetSelected.
                dest.OnGadgetSelected.DoEveryTime(OnCopyToBoxGadgetSelected);
            } catch (Exception e) {
                // Any exception is only logged, and rows added before it stay in the list.
                Log.WriteLine(eLog.Error, e.Message);
            }
        }

        /// <summary>
        /// Updates target platforms.
        /// </summary>
        public void UpdateTargetPlatforms(Window _window) {
            // For the default group, every box shows as checked and read-only with the deactivated
            // style, whatever its flags hold.
            bool isDefaultGroup = m_plugin.IsDefaultGroup;

            TableListBox tableList = _window.FindGadget<TableListBox>("platformList");
            
            foreach (GUIBase g in tableList.Items) {
                // Items that are not table rows are skipped.
                TableRow row = g as TableRow;
                
                if (row is not null) {
                    CheckBox checkbox = row.GetGadget(0) as CheckBox;
                    if (m_plugin.CurrentBaseGroup is not null && checkbox is not null) {
                        checkbox.CheckBoxStyle = isDefaultGroup ? "deactivated_checkbox" : "checkbox";
                        // For example, with the default group a Windows box is checked even when
                        // the targets flags lack Windows.
                        checkbox.Checked = isDefaultGroup || m_plugin.CurrentBaseGroup.targets.HasFlag((eTargetPlatforms)checkbox.Tag);
                        checkbox.ReadOnly = isDefaultGroup;
                    }
                }
            }
            
            tableList.UpdateRowColouring();
        }
        
        /// <summary>
        /// Target checklist box copy item selected delegate.
        /// </summary>
        private void OnCopyToBoxGadgetSelected(GUIBase _gadget, int _listIndex) {
            TableRow row = _gadget as TableRow;

            if (row is not null) {
                CheckBox checkbox = row.GetGadget(0) as CheckBox;
                
                // Read-only rows, as in the default group, ignore selection.
                if (checkbox is not null && !checkbox.ReadOnly) {
                    checkbox.Checked = !checkbox.Checked;
                    SetOrUnsetTargetPlatform((eTargetPlatforms)checkbox.Tag, checkbox.Checked);
                    // The YYC mapping also sets or clears the counterpart flag, so Windows also
                    // toggles WindowsYYCSelected. HTML5 and OperaGX map to themselves, so this
                    // second call finds the flag already in place and does nothing. Every key in
                    // sTargetList has an entry in the map.
                    SetOrUnsetTargetPlatform(sYYCTargets[(eTargetPlatforms)checkbox.Tag], checkbox.Checked);
                }
            }
        }
        
        /// <summary>
        /// Sets or unsets the given target platform on the current group.
        /// </summary>
        private void SetOrUnsetTargetPlatform(eTargetPlatforms _platform, bool _set) {
            try {
                // Without a current group, nothing changes and IgnoreTargetsChanged is not
                // touched.
                if (m_plugin.CurrentBaseGroup is null)
                    return;
                // The plugin's IgnoreTargetsChanged stays true while the flags change and is
                // cleared at the end.
                m_plugin.IgnoreTargetsChanged = true;

                if (_set)
                {
                    // The HasFlag guard means a platform already set adds no undo entry and no
                    // ConfigChanged call.
                    if (!m_plugin.CurrentBaseGroup.targets.HasFlag(_platform)) {
                        AudioGroupPlugin a = m_plugin as AudioGroupPlugin;
                        TextureGroupPlugin t = m_plugin as TextureGroupPlugin;
                        if (a is not null) {
                            // The undo action ORs in the platform bit on the audio plugin's group;
                            // that group is passed both as the undo target and as the last
                            // argument.
                            UndoManager.DoUndoableAction($"Set {_platform.ToString()} as target", a.CurrentBaseGroup, () => { a.CurrentBaseGroup.targets |= _platform; }, a.CurrentBaseGroup);
                        } else if (t is not null) {
                            UndoManager.DoUndoableAction($"Set {_platform.ToString()} as target", t.CurrentBaseGroup, () => { t.CurrentBaseGroup.targets |= _platform; }, t.CurrentBaseGroup);
                        }
                        // ConfigChanged runs even if the plugin is neither audio nor texture type,
                        // in which case no flag was changed.
                        m_plugin.ConfigChanged();
                    }
                }
                else {
                    // Clearing is guarded the same way, so clearing an unset platform does
                    // nothing.
                    if (m_plugin.CurrentBaseGroup.targets.HasFlag(_platform)) {
                        AudioGroupPlugin a = m_plugin as AudioGroupPlugin;
                        TextureGroupPlugin t = m_plugin as TextureGroupPlugin;
                        if (a is not null) {
                            // ANDing with the complement clears only this platform's bits and
                            // leaves the other targets as they are.
                            UndoManager.DoUndoableAction($"Unset {_platform.ToString()} as target", a.CurrentBaseGroup, () => { a.CurrentBaseGroup.targets &= ~_platform; }, a.CurrentBaseGroup);
                        } else if (t is not null) {
                            UndoManager.DoUndoableAction($"Unset {_platform.ToString()} as target", t.CurrentBaseGroup, () => { t.CurrentBaseGroup.targets &= ~_platform; }, t.CurrentBaseGroup);
                        }
                        m_plugin.ConfigChanged();
                    }
                }

                m_plugin.IgnoreTargetsChanged = false;
            }
            catch {
                // Any exception is swallowed here with a fixed message, and its details are
                // dropped.
                Log.WriteLine(eLog.Error, "AUDIO/TEXTURE Helper: NULL on bit flags");
            }
        }

        /// <summary>
        /// Renames the group and returns true if the name changed
        /// </summary>
        public bool RenameGroup(GMBaseGroup _group, string _newName) {
            // The names are compared by value, so an equal name returns false and does not call
            // ConfigChanged.
            if (_newName != _group.name) {
                _group.name = _newName;
                m_plugin.ConfigChanged();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Show a popup window with an AssetExplorer allowing the user to pick a resource to add to the group
        /// </summary>
        /// <param name="_resourceTypes">The resource types to be shown</param>
        /// <param name="_resourceSelectedExplorer">What to do with the selected resource</param>
        /// <param name="_ignoreList">The list of resources to ignore</param>
        public void ShowAssetExplorer(Type[] _resourceTypes, AssetExplorer.ItemSelected _resourceSelectedExplorer, ResourceBase[] _ignoreList = null) {
            // The plugin is passed as IProvideIDE, along with a fixed key for the explorer.
            AssetExplorer explorer = new AssetExplorer(m_plugin as IProvideIDE, "TextureAudioGroups_SelectResource");
            // The caller's handler runs for each item the user selects.
            explorer.OnItemSelected.DoEveryTime(_resourceSelectedExplorer);

            // One list item is built for each resource of the given types that is not in the
            // ignore list.
            foreach (ListViewItem thisItem in ResourcesHelper.BuildResourceListView(new ResourceListViewParams(m_plugin as IProvideIDE, _resourceTypes, _ignoreList))) {
                explorer.AddChildGadget(thisItem, true);
            }

            // The popup opens at the mouse position.
            explorer.ActivateAtMouse();
        }

        #endregion
    }
}
