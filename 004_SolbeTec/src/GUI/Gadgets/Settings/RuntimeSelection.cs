/*
 * Settings gadget that lists the runtimes of one feed in a four-column grid (version, publication
 * date, install location, status) and lets the user sort them, install, delete or activate a
 * runtime, and clean up old runtime folders. Initialise wires events and loads the layout, and
 * ThisLayoutCreated hooks the buttons and does the first Sort. Sort rebuilds every row through
 * GetRuntimes, a SortOn method and AddRuntime, and Tick repeats it whenever m_needsUpdate is set
 * by a feed update, an install or a deletion. Installs pass the minimum-version and drive-space
 * checks first, then clean older runtimes and request an IDE restart. The install flag, the
 * installing entry and the warning dialogs are static, so every instance shares them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Text;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.GUI.Layout;
using SolbeTec.GUI.Styles;
using SolbeTec.Plugins;
using SolbeTec.Resources;
using SolbeTec.GUI.Gadgets;
using SolbeTec.FileAPI;
using SolbeTec.Runtime;


#nullable enable
namespace SolbeTec.GUI.Gadgets.Settings
{
    /// <summary>
    /// Grid-based settings gadget; its rows are rebuilt from scratch on every sort, so row gadgets
    /// never outlive one Sort call.
    /// </summary>
    [SettingsGadgetAttribute(ePrefType.runtime_selection)]
    class RuntimeSelection : Grid, ISettingsGadget
    {
        /// <summary>
        /// Icon paths for the status button. RuntimeStatusClick and OnActivate tell a button's mode
        /// by checking whether its Icon contains the file name of RUNTIME_DELETE or
        /// RUNTIME_INSTALL.
        /// </summary>
        private static readonly string RUNTIME_DELETE = "Runtime/icon_event_destroy.png";
        private static readonly string RUNTIME_INSTALL = "Runtime/icon_IDE_installruntime.png";
        /// <summary>
        /// Column header icons. Sort resets all four headers to SORT_DESCEND and then gives only
        /// the active column a SORT_SELECTED icon. The click handlers read that icon back to decide
        /// which direction to sort next.
        /// </summary>
        private static readonly string SORT_DESCEND = "ArrowDown.png";
        private static readonly string SORT_SELECTED_ASCEND = "Runtime/selected_ascend.png";
        private static readonly string SORT_SELECTED_DESCEND = "Runtime/selected_descend.png";
        /// <summary>
        /// Static, so at most one install runs across all instances of this gadget. It is set when
        /// the install continuation starts and cleared after the install and cleanup finish.
        /// </summary>
        static bool isInstalling = false;
        /// <summary>
        /// Shared warning dialog, used both for "install in progress" and for "runtime too old".
        /// Its OnDestroyed handler resets it to null, so a non-null value means the dialog is still
        /// open.
        /// </summary>
        static MessageDialog? isInstallingDialog = null;

        /// <summary>
        /// Only one free-space warning is kept open. CheckDriveSpace closes the previous one before
        /// storing the new one.
        /// </summary>
        static Window? ms_DriveSpaceWarningDialog = null;

        /// <summary>
        /// Current sort column and direction. Date descending is the default for the first Sort.
        /// </summary>
        Sorting m_sortOrder = Sorting.SORT_DATE_DESCEND;
        /// <summary>
        /// Feed name, taken from the preference's single parameter in Initialise. It keys every
        /// feed lookup, the OnFeedUpdated filter and the channel label.
        /// </summary>
        string m_runtimeFeed = "not set";

        /// <summary>
        /// Preference value captured at Initialise and returned unchanged by GetSettings.
        /// </summary>
        object? m_setting;
        /// <summary>
        /// Runtime picked by a double-click, which OnActivate then installs or activates.
        /// </summary>
        RuntimeEntry? m_proposed;
        /// <summary>
        /// Static, so a row rebuilt during an install shows the "installing" label instead of a
        /// button for this entry.
        /// </summary>
        static RuntimeEntry? m_installing;

        /// <summary>
        /// Set by feed updates, installs and deletions. Tick consumes it by re-sorting, which
        /// batches several changes into one grid rebuild.
        /// </summary>
        bool m_needsUpdate;
        /// <summary>
        /// Filled by GetExpectedRuntimeForIDE before the first Sort. SetRowColour compares each
        /// row's version against it to highlight the expected row.
        /// </summary>
        System.Version m_expectedVersion = null!;
        /// <summary>
        /// Install-failure dialog. It is replaced, not stacked, when another failure occurs.
        /// </summary>
        MessageDialog? m_installFailedDialog = null;

        #region CSS Values

        /// <summary>
        /// Row colours read from the style. SetRowColour picks between them by parity, hover,
        /// expected version and active version.
        /// </summary>
        [CSS("runtime_grid_even_row", "the colour used on each even row in the runtime grid")]
        public Colour COLOUR_EVEN {get; set;}

        [CSS("runtime_grid_odd_row", "the colour used on each odd row in the runtime grid")]
        public Colour COLOUR_ODD {get; set;}

        [CSS("runtime_grid_selected", "the colour used on the selected row of the runtime grid")]
        public Colour COLOUR_SELECTED {get; set;}

        [CSS("runtime_grid_highlighted", "the colour used on the highlighted row of the runtime grid")]
        public Colour COLOUR_HIGHLIGHTED {get; set;}

        #endregion CSS_Values

        #region Events
            /// <summary>
            /// Events are returned by ref, so subscribing and raising act on the stored field
            /// itself and not on a copy of the struct.
            /// </summary>
            private WeakEventStruct<InputValueChanged> m_backing_OnValueChanged = new();
            public ref WeakEventStruct<InputValueChanged> OnValueChanged {
                get {
                    return ref m_backing_OnValueChanged;
                }
            }
            private WeakEventStruct<InputValueChanged> m_backing_OnForceSave = new();
            public ref WeakEventStruct<InputValueChanged> OnForceSave {
                get {
                    return ref m_backing_OnForceSave;
                }
            }
        #endregion Events

        /// <summary>
        /// Sets up the gadget for one preference. It subscribes to rendering, layout creation, feed
        /// updates and preference changes, registers a tick command, and unsubscribes or removes
        /// all of these when the gadget is destroyed.
        /// </summary>
        public void Initialise(Preference _pref, GMOptionsBase _optionsResourceID)
        {
            OnRender.DoEveryTime(RenderContent);
            OnLayoutCreated.DoOnce(ThisLayoutCreated);
            m_setting = _pref.value;

            // The feed name is used only when the preference carries exactly one parameter;
            // otherwise m_runtimeFeed stays "not set".
            if( _pref.Attributes != null && _pref.Attributes.parameters != null && ((_pref.Attributes.parameters as object[])?.Length ?? 0) == 1 )
            {
                m_runtimeFeed = ((_pref.Attributes.parameters as object[])![0] as string)!;
            }
                
            StyleName = "runtime_selection_style";

            // Tick runs through the IDE tick command. The returned id is kept only so the
            // OnDestroyed handler below can remove the command.
            long tick_id = Command.add(Tick, "ide_tick", "Tick the RuntimeSelectionGadget", "Tick the RuntimeSelectionGadget");
            Runtime.RuntimeFeedManager.OnFeedUpdated.DoEveryTime(OnFeedUpdated);

            // On destroy, any open install warning is closed and the feed listener and tick
            // command are removed, so neither calls back into a destroyed gadget.
            OnDestroyed.DoEveryTime( c => {
                // Close the installing dialog
                if( isInstallingDialog != null )
                {
                    isInstallingDialog.Close(eWindowCloseReason.Code);
                }
                Runtime.RuntimeFeedManager.OnFeedUpdated.Remove(OnFeedUpdated);
                Command.remove(tick_id);
            });

            // Keeps the clean-old-runtimes checkbox in step with the preference when it is changed
            // elsewhere.
            PreferencesManager.OnChange.DoEveryTime(UpdateDeleteOldRuntimePreference);
            OnDestroyed.DoEveryTime(_ =>
            {
                PreferencesManager.OnChange.Remove(UpdateDeleteOldRuntimePreference);
            });


            // ThisLayoutCreated was registered with DoOnce above, before this layout is added and
            // LayoutCreated is called.
            Layout l = LayoutManager.RetrieveLayout(LayoutManager.RetrieveLayoutID("settings_layout_runtime_selection")!)!;
            AddLayout(l, null);
            LayoutCreated();
        }

        /// <summary>
        /// Reacts only to the deleteoldruntimes key. It copies the stored value into
        /// RuntimeFeedManager and updates the checkbox only when it differs, so a value already in
        /// sync is not written back.
        /// </summary>
        public void UpdateDeleteOldRuntimePreference(List<string> _changes)
        {
            if (_changes.Contains("machine.Runtime Feeds.deleteoldruntimes"))
            {
                Runtime.RuntimeFeedManager.DeleteOldRuntimes = PreferencesManager.Get<bool>("machine.Runtime Feeds.deleteoldruntimes", false);
                CheckBox? checkBox = FindGadget<CheckBox>("clean_old_runtimes", true);
                if (checkBox != null && checkBox.Checked != Runtime.RuntimeFeedManager.DeleteOldRuntimes)
                {
                    checkBox.Checked = Runtime.RuntimeFeedManager.DeleteOldRuntimes;
                }
            }
        }

        /// <summary>
        /// Fills the "current runtime" labels from RuntimeEntry.Active, or shows "&lt;unknown&gt;"
        /// in all of them when no runtime is active. The location label takes mouse events so its
        /// tooltip shows the full folder.
        /// </summary>
        void UpdateCurrentRuntimeDetails()
        {
            Label? labelV = FindGadget<Label>("current_version", true);
            Label? labelD = FindGadget<Label>("current_date", true);
            Label? labelL = FindGadget<Label>("current_location", true);
            labelL!.HandleMouseEvents = true;

            if( RuntimeEntry.Active != null )
            {
                labelV!.Caption = RuntimeEntry.Active.Version.ToString();
                labelD!.Caption = RuntimeEntry.Active.PublicationDate.ToString(IDE.CurrentUser.Culture);
                labelL!.Caption = RuntimeEntry.Active.InstallFolder;
                labelL.ToolTipCaption = RuntimeEntry.Active.InstallFolder;
            }
            else
            {
                labelV!.Caption = "<unknown>";
                labelD!.Caption = "<unknown>";
                labelL!.Caption = "<unknown>";
                labelL.ToolTipCaption = "<unknown>";
            }
        }

        /// <summary>
        /// Ignores updates for other feeds. For this feed it flags a re-sort for the next Tick and
        /// dirties the layout once after the next layout pass.
        /// </summary>
        void OnFeedUpdated(string _name, List<RuntimeEntry> _list)
        {
            if( m_runtimeFeed == _name )
            {
                m_needsUpdate = true;

                OnPostLayoutUpdate.DoOnce( (bool _updated, rect _contentArea, rect _clipArea) =>
                {
                    DirtyLayout();
                });
            }
        }

        /// <summary>
        /// Runs once when the layout exists. It wires the sort, refresh, clean-now and checkbox
        /// controls, fills the channel and expected labels, then does the first Sort and fills the
        /// current-runtime details.
        /// </summary>
        void ThisLayoutCreated()
        {
            ScrollPanel? pnl = FindGadget<ScrollPanel>("scrollpanel", true);
            Button? buttonApply = FindGadget<Button>("apply_button", true);
            if( pnl != null )
            {
                pnl!.Scroll(eGUIDirection.Up, 0.0f);
            }

            Button? SortByVersion = FindGadget<Button>("sortby_version", true);
            Button? SortByDate = FindGadget<Button>("sortby_date", true);
            Button? SortByLocation = FindGadget<Button>("sortby_location", true);
            Button? SortByStatus = FindGadget<Button>("sortby_status", true);

            if (SortByVersion != null)
            {
                // The click toggles direction. If this column's icon is already selected-ascending
                // it sorts descending; in every other case, including another column being active,
                // it sorts ascending.
                SortByVersion.OnButtonClick.DoEveryTime(delegate()
                {
                    if (SortByVersion.Icon.Contains(SORT_SELECTED_ASCEND))
                    {
                        m_sortOrder = Sorting.SORT_VERSION_DESCEND;
                        Sort();
                    }
                    else
                    {
                        m_sortOrder = Sorting.SORT_VERSION_ASCEND;
                        Sort();
                    }
                });
            }

            if (SortByDate != null)
            {
                SortByDate.OnButtonClick.DoEveryTime(delegate()
                {
                    if (SortByDate.Icon.Contains(SORT_SELECTED_ASCEND))
                    {
                        m_sortOrder = Sorting.SORT_DATE_DESCEND;
                        Sort();
                    }
                    else
                    {
                        m_sortOrder = Sorting.SORT_DATE_ASCEND;
                        Sort();
                    }
                });
            }

            if (SortByLocation != null)
            {
                SortByLocation.OnButtonClick.DoEveryTime(delegate()
                {
                    if (SortByLocation.Icon.Contains(SORT_SELECTED_ASCEND))
                    {
                        m_sortOrder = Sorting.SORT_LOCATION_DESCEND;
                        Sort();
                    }
                    else
                    {
                        m_sortOrder = Sorting.SORT_LOCATION_ASCEND;
                        Sort();
                    }
                });
            }

            if (SortByStatus != null)
            {
                SortByStatus.OnButtonClick.DoEveryTime(delegate()
                {
                    if (SortByStatus.Icon.Contains(SORT_SELECTED_ASCEND))
                    {
                        m_sortOrder = Sorting.SORT_STATUS_DESCEND;
                        Sort();
                    }
                    else
                    {
                        m_sortOrder = Sorting.SORT_STATUS_ASCEND;
                        Sort();
                    }
                });
            }

            Label? labelC = FindGadget<Label>("channel_label", true);
            if (labelC != null)
            {
                labelC.Caption = m_runtimeFeed;
            }

            Label? labelE = FindGadget<Label>("expected_label", true);
            if (labelE != null)
            {
                // This sets m_expectedVersion as a side effect, and it has to happen before Sort
                // below so SetRowColour can highlight the expected row.
                labelE.Caption = GetExpectedRuntimeForIDE();
            }

            Button? buttonRefresh = FindGadget<Button>("runtime_refresh", true);
            if (buttonRefresh != null)
            {
                buttonRefresh.OnButtonClick.DoEveryTime(delegate()
                {
                    RefreshRuntimeFeed();
                });
            }

            Button? cleanUpButton = FindGadget<Button>("clean_now", true);
            if (cleanUpButton != null)
            {
                // Clean-now handler. It optionally scans the runtime base folder for directories
                // to remove, then runs a forced cleanup and refreshes the feed.
                cleanUpButton.OnButtonClick.DoEveryTime(delegate()
                {
                    List<string> manualPathsToDelete = new List<string>();

                    ConfirmDialog.ConfirmDialogResult dialogResult = (ConfirmDialog.eResult _result) =>
                    {
                        // Only a Yes answer scans the folder. On No the list stays empty and
                        // CleanOldRuntimes still runs, forced and limited to the current feed.
                        if (_result == ConfirmDialog.eResult.eYes)
                        {
                            List<RuntimeEntry> runtimes = RuntimeFeedManager.GetAllKnownRuntimes();
                            List<string> runtimePaths = new List<string>();
                            List<string> runtimeVersions = new List<string>();
                            foreach (RuntimeEntry o in runtimes)
                            {
                                // runtimeVersions is index-aligned with runtimes, so IndexOf on a
                                // version string gives the position of the matching entry (the
                                // first one, if versions repeat).
                                runtimeVersions.Add(o.Version.ToString());
                            }

                            // The directory listing is waited on synchronously, so runtimePaths is
                            // filled before the loop below runs.
                            FileSystem.GetDirectoryEntries(MacroExpansion.Expand("${runtimeBaseLocation}"), "*.*", (o, userData) =>
                            {
                                runtimePaths = new List<string>((string[])o);
                            }).wait();

                            RuntimeEntry? existingRuntime = null;
                            string runtimePath = "";
                            foreach (string path in runtimePaths)
                            {
                                string directory = path.Substring(path.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                                string runtimeVersionString = directory.Substring(directory.LastIndexOf("-") + 1);
                                int index = runtimeVersions.IndexOf(runtimeVersionString);
                                // Folders that match no known version are always queued for
                                // deletion.
                                if (index != -1)
                                {
                                    RuntimeEntry runtimeEntry = runtimes[index];
                                    if (runtimeEntry.Installed)
                                    {
                                        // Among installed matches, only the newest seen so far is
                                        // kept. When a newer one appears, the previously kept path
                                        // is queued unless it is the active version.
                                        if (existingRuntime == null)
                                        {
                                            existingRuntime = runtimeEntry;
                                            runtimePath = path;
                                            continue;
                                        }

                                        if (runtimeEntry.Version > existingRuntime.Version)
                                        {
                                            if (existingRuntime.Version != RuntimeEntry.Active.Version)
                                            {
                                                manualPathsToDelete.Add(runtimePath);
                                            }

                                            existingRuntime = runtimeEntry;
                                            runtimePath = path;
                                            continue;
                                        }
                                    }

                                    // Reached by uninstalled matches and by installed ones that
                                    // are not newer than the kept one. These are queued unless
                                    // they are the active version.
                                    if (runtimeEntry.Version != RuntimeEntry.Active.Version)
                                    {
                                        manualPathsToDelete.Add(path);
                                    }
                                }
                                else
                                {
                                    manualPathsToDelete.Add(path);
                                }
                            }
                        }
        
                        // Input is blocked for the whole deletion. _allFeeds follows the Yes
                        // answer, so only a confirmed scan cleans runtimes from every feed.
                        IDE.BlockInput();
                        CleanOldRuntimes(null, true, _result == ConfirmDialog.eResult.eYes, manualPathsToDelete);
                        IDE.UnblockInput();
                        RefreshRuntimeFeed();
                        m_needsUpdate = true;
                    };

                    // The confirmation appears only when more than one feed exists. With a single
                    // feed the handler runs directly as if Yes was chosen.
                    if (1 < RuntimeFeedManager.RuntimeFeeds.Count)
                    {
                        ConfirmDialog.ShowDialog("YesNoDialog", dialogResult!, "clean_all_runtimes", "runtime_clean_title");
                    }
                    else
                    {
                        dialogResult!.Invoke(ConfirmDialog.eResult.eYes);
                    }
                });
            }

            CheckBox? deleteOldRuntimes = FindGadget<CheckBox>("clean_old_runtimes", true);
            if( deleteOldRuntimes != null )
            {
                // Writes the preference and the manager flag only when they differ from the
                // checkbox, so the preference listener echoing the value back does no further
                // work.
                deleteOldRuntimes.OnValueChanged.DoEveryTime((string _value) =>
                {
                    if( Runtime.RuntimeFeedManager.DeleteOldRuntimes != deleteOldRuntimes.Checked )
                    {
                        PreferencesManager.Set<bool>("machine.Runtime Feeds.deleteoldruntimes", deleteOldRuntimes.Checked);
                        Runtime.RuntimeFeedManager.DeleteOldRuntimes = deleteOldRuntimes.Checked;
                        if( OnValueChanged.HasListeners )
                        {
                            OnValueChanged.Throw(_value);
                        }
                    }
                });
                // Shows the current setting. If this assignment raises the event, the handler
                // above finds the values equal and writes nothing.
                deleteOldRuntimes.Checked = Runtime.RuntimeFeedManager.DeleteOldRuntimes;

                // This forwarding handler is added only if OnValueChanged already has listeners
                // when the layout is created.
                if( OnValueChanged.HasListeners )
                {
                    deleteOldRuntimes.OnValueChanged.DoEveryTime((value) =>
                    {
                        OnValueChanged.Throw(value);
                    });
                }
            }

            // setup by typical default order.
            Sort();

            UpdateCurrentRuntimeDetails();
        }

        string GetExpectedRuntimeForIDE()
        {
            string? matchingRuntime = FileIO.ReadTextFile(FileAPIPath.Combine(FileAPIPath.GetDirectoryName(Assembly.GetEntryAssembly()!.Location)!, @"matching.runtime"))?.Trim();
            System.Version expectedRuntime = new System.Version(0, 0, 0, 0);

            if (!String.IsNullOrEmpty(matchingRuntime))
            {
                expectedRuntime = new System.Version(matchingRuntime);
            }

            m_expectedVersion = expectedRuntime;
            return expectedRuntime.ToString();
        }

        /// <summary>
        /// Starts a download of this feed's RSS when the feed has a URL. Exceptions are only
        /// written to the console, and the grid is refreshed later through OnFeedUpdated.
        /// </summary>
        void RefreshRuntimeFeed()
        {
            string runtimeFeedUrl = Runtime.RuntimeFeedManager.GetRuntimeURL(m_runtimeFeed);
            if (!String.IsNullOrEmpty(runtimeFeedUrl))
            {
                List<Runtime.RuntimeEntry> runtimes = new List<Runtime.RuntimeEntry>();
                try
                {
                    User.CurrentUser.DoRSSDownload(runtimeFeedUrl, runtimes);
                }
                catch (System.Exception e)
                {
                    StudioConsole.WriteLine(e.Message);
                }
            }
        }

        /// <summary>
        /// Status button click. A delete icon uninstalls the runtime; an install icon starts an
        /// install unless one is already running, in which case it shows or focuses the in-progress
        /// warning.
        /// </summary>
        void RuntimeStatusClick( Grid _grid, int _row, Button _button, RuntimeEntry _target, TextBox _location )
        {
            string installPath = FileSystem.PlatformSafePath(FileAPIPath.Combine(MacroExpansion.Expand("${runtimeBaseLocation}"), "runtime-" + _target.Version.ToString()));
            if( _button.Icon.Contains(FileAPIPath.GetFileName(RUNTIME_DELETE)) )
            {
                IDE.WindowManager.UpdateProgressBar("runtime_delete", 0.0f);

                // Uninstall runs after the current input pass. The button is then switched to
                // install mode and the location is cleared in place, without waiting for a
                // rebuild.
                WindowManager.OnPostInput.DoOnce(delegate()
                {
                    _target.Uninstall();

                    IDE.WindowManager.CompleteProgressBar("runtime_delete", false);

                    _button.Icon = RUNTIME_INSTALL;
                    _button.ToolTipCaption = "runtime_install";
                    _location.Text = "";

                    m_needsUpdate = true;
                });
            }
            else
            {
                if (!isInstalling)
                {
                    // Continuation run once the checks in CheckDriveSpace pass. It swaps the
                    // button for an "installing" label, awaits the install with input blocked,
                    // reports a failure, cleans older runtimes relative to the new one, saves the
                    // feed data, and activates the runtime only on success.
                    async void successCallback()
                    {
                        isInstalling = true;
                        // The button is removed from cell 3 and destroyed before the await, so the
                        // user cannot click it again during the install.
                        _grid[3, _row].RemoveGadget(_button);
                        _button.Destroy();
                        
                        Label isInstallingLabel = new Label();
                        isInstallingLabel.LocalisationCaption = "runtime_installing";
                        _grid[3, _row].AddChildGadget(isInstallingLabel);
                        m_installing = _target;

                        IDE.BlockInput();
                        RuntimeEntry.RuntimeInstallStatus result = await _target.Install(installPath, null, true, false);
                        if (result == RuntimeEntry.RuntimeInstallStatus.RUNTIME_INSTALL_FAILED) {
                            ShowRuntimeInstallFailedDialog();
                        }

                        CleanOldRuntimes(_target, false, false, null);
                        IDE.UnblockInput();
                        RuntimeFeedManager.SaveFeedData();
                        isInstalling = false;
                        m_installing = null;
                        m_needsUpdate = true;

                        if (result == RuntimeEntry.RuntimeInstallStatus.RUNTIME_INSTALL_SUCCESS) {
                            ActivateInstalledRuntime(_target);
                        }
                    }

                    // If the runtime is below the minimum version, the continuation is never run.
                    CheckDriveSpace(installPath!, _target.Version.ToString()!, successCallback!);
                }
                else
                {
                    if (isInstallingDialog == null)
                    {
                        isInstallingDialog = MessageDialog.ShowWarning("Runtime_Download_Title","Runtime_Download_In_Progress");
                        isInstallingDialog.OnDestroyed.DoEveryTime(delegate(GUIBase _)
                        {
                            isInstallingDialog = null;
                        });
                    }
                    else
                    {
                        IDE.WindowManager.SetFocus(isInstallingDialog);
                    }

                }
            }
        }

        /// <summary>
        /// Returns false and shows a "runtime too old" warning, replacing any open warning, when
        /// the version is below IDE.MinimumRuntimeVersion. Otherwise it returns true.
        /// </summary>
        bool CheckAgainstMinimumRuntimeVersion(System.Version _version)
        {
            if( IDE.MinimumRuntimeVersion > _version )
            {
                if( isInstallingDialog != null )
                {
                    isInstallingDialog.Close(eWindowCloseReason.Code);
                }
                isInstallingDialog = MessageDialog.ShowWarning("Runtime_Error","RuntimeTooOld");
                isInstallingDialog.OnDestroyed.DoEveryTime( delegate(GUIBase _)
                    {
                        isInstallingDialog = null;
                    }
                );
                return false;
            }
            return true;
        }

        /// <summary>
        /// First rejects versions below the minimum, then shows the free-space warning, which
        /// receives the continuation. Any earlier warning is closed first.
        /// </summary>
        void CheckDriveSpace(string _installPath, string _runtimeVersion, System.Action _continuation)
        {
            if( !CheckAgainstMinimumRuntimeVersion(new System.Version(_runtimeVersion)) )
            {
                return;
            }

            if( ms_DriveSpaceWarningDialog != null )
            {
                ms_DriveSpaceWarningDialog.Close(eWindowCloseReason.Code);
            }
            ms_DriveSpaceWarningDialog = IDE.ShowFreeDriveSpaceWarning(_installPath, _runtimeVersion, true, _continuation);
            if( ms_DriveSpaceWarningDialog != null )
            {
                // The field is cleared only if the destroyed window is still the stored one.
                // Closing a replaced dialog therefore does not forget the newer one.
                ms_DriveSpaceWarningDialog.OnDestroyed.DoEveryTime( delegate(GUIBase _g)
                    {
                        if( _g == ms_DriveSpaceWarningDialog )
                        {
                            ms_DriveSpaceWarningDialog = null;
                        }
                    }
                );
            }
        }

        /// <summary>
        /// Deferred to after layout. It closes any earlier failure dialog and adds
        /// RuntimeModule.LastException to the message when it is not empty.
        /// </summary>
        void ShowRuntimeInstallFailedDialog()
        {
            WindowManager.OnPostLayout.DoOnce(()=> {
                if (m_installFailedDialog != null)
                {
                    m_installFailedDialog.Close(eWindowCloseReason.Code);
                }
                string caption = Language.GetString("RuntimeDownload_Failed");
                if (!String.IsNullOrEmpty(RuntimeModule.LastException))
                {
                    caption = caption + "\n" + string.Format(Language.GetString("UserLogin_Exception", RuntimeModule.LastException));
                }
                m_installFailedDialog = MessageDialog.ShowWarning("RuntimeDownload_FailedTitle", "_Argument0", new string[]{caption});
                m_installFailedDialog.OnDestroyed.DoEveryTime(delegate(GUIBase _g)
                    {
                        if( _g == m_installFailedDialog )
                        {
                            m_installFailedDialog = null;
                        }
                    }
                );
            });
        }

        /// <summary>
        /// Appends one row at index NumRows. The handlers below capture that index, which stays
        /// valid because every sort clears the rows and adds them again.
        /// </summary>
        void AddRuntime(Grid _grid, RuntimeEntry _target)
        {
            if(_target == null || _grid == null)
            {
                return;
            }

            int row = _grid.NumRows;
            _grid.InsertRow(row, new GridLayout(24, eGridLayoutMode.SIZE_TO_CONTENT));

            Label publicationDateLabel = new Label(_target.PublicationDate.ToString("d", IDE.CurrentUser.Culture));
            Label versionLabel = new Label(_target.Version.ToString());
            TextBox locationLabel = new TextBox();
            if( _target.Installed )
            {
                locationLabel.Text = _target.InstallFolder;
            }
            locationLabel.ReadOnly = true;
            locationLabel.StyleName = "runtime_location";

            GUIBase? statusLabel;
            // Status cell is one of three things: an "installing" label for the entry being
            // installed, a "running" label for the active version, or a button for everything
            // else.
            if ( _target == m_installing )
            {
                Label? runtimeInstallingLabel = new Label();
                runtimeInstallingLabel.LocalisationCaption = "runtime_installing";
                statusLabel = runtimeInstallingLabel;
            } else if( RuntimeEntry.Active == null ||
                (RuntimeEntry.Active.Version != _target.Version))
            {
                Button button = new Button();
                button.StyleName = "runtime_selection_status_button_up";
                button.ButtonDown_StyleName = "runtime_selection_status_button_down";
                button.ButtonOver_StyleName = "runtime_selection_status_button_over";
                // The click passes the row, the button and the location box so RuntimeStatusClick
                // can change this row in place.
                button.OnButtonClick.DoEveryTime(() => RuntimeStatusClick(_grid, row, button, _target, locationLabel));
                if( _target.Installed )
                {
                    button.Icon = RUNTIME_DELETE;
                    button.ToolTipLocalisationCaption = "runtime_delete";
                }
                else
                {
                    button.Icon = RUNTIME_INSTALL;
                    button.ToolTipLocalisationCaption = "runtime_install";
                    // Uninstalled entries published before 2024 get a disabled install button;
                    // ActivateOnDoubleClick ignores them too.
                    if( _target.PublicationDate.Year < 2024 )
                    {
                        button.Deactivated = true;
                    }
                }
                statusLabel = button;
            }
            else
            {
                Label? runtimeRunningLabel = new Label();
                runtimeRunningLabel.LocalisationCaption = "runtime_running";
                statusLabel = runtimeRunningLabel;
            }

            // A double-click on the location box, or on any cell, proposes this runtime and goes
            // through OnActivate.
            locationLabel.OnMouseLeftDoubleClick.DoEveryTime( (float _x, float _y, eMouseButtons _buttons) => ActivateOnDoubleClick(statusLabel,_target) );

            _grid[0, row].AddChildGadget(versionLabel);
            _grid[1, row].AddChildGadget(publicationDateLabel);
            _grid[2, row].AddChildGadget(locationLabel);
            _grid[3, row].AddChildGadget(statusLabel);

            // The entry is stored on the first cell's Tag.
            _grid[0, row].Tag = _target;
            // Entering or leaving any of the four cells, the location box or the status gadget
            // recolours the whole row as highlighted or normal.
            for (int i = 0; i < 4; ++i)
            {
                _grid[i, row].OnEnter.DoEveryTime( (float _x, float _y, eMouseButtons _buttons) => SetRowColour(_grid,row,_target.Version,true) );
                locationLabel.OnEnter.DoEveryTime( (float _x, float _y, eMouseButtons _buttons) => SetRowColour(_grid,row,_target.Version,true) );
                statusLabel.OnEnter.DoEveryTime( (float _x, float _y, eMouseButtons _buttons) => SetRowColour(_grid,row,_target.Version,true) );
                _grid[i, row].OnLeave.DoEveryTime( (float _x, float _y, eMouseButtons _buttons) => SetRowColour(_grid,row,_target.Version,false) );
                locationLabel.OnLeave.DoEveryTime( (float _x, float _y, eMouseButtons _buttons) => SetRowColour(_grid,row,_target.Version,false) );
                statusLabel.OnLeave.DoEveryTime( (float _x, float _y, eMouseButtons _buttons) => SetRowColour(_grid,row,_target.Version,false) );
                _grid[i, row].OnMouseLeftDoubleClick.DoEveryTime( (float _x, float _y, eMouseButtons _buttons) => ActivateOnDoubleClick(statusLabel,_target) );
                _grid[i, row].HandleMouseEvents = true;
            }
            // Sets the starting colour without hover.
            SetRowColour(_grid, row, _target.Version);
        }

        /// <summary>
        /// Ignores entries published before 2024, matching the disabled install button. Otherwise
        /// it records m_proposed and activates it.
        /// </summary>
        void ActivateOnDoubleClick(GUIBase _status, RuntimeEntry _target)
        {
            if( _target.PublicationDate.Year < 2024 )
            {
                return;
            }

            m_proposed = _target;
            OnActivate(_status);
        }

        /// <summary>
        /// The expected version is always treated as highlighted. Other rows use the highlight
        /// colour while hovered, or else the even or odd colour by row index (row 3 gets
        /// COLOUR_ODD). The active version is set last, so it shows COLOUR_SELECTED even while
        /// hovered.
        /// </summary>
        void SetRowColour(Grid _grid, int _row, System.Version _version, bool _isHighlighted = false)
        {
            if( _version == m_expectedVersion )
            {
                _isHighlighted = true;
            }
            if( _isHighlighted )
            {
                for(int i=0;i<4;++i)
                {
                    _grid[i, _row].ContentColour = COLOUR_HIGHLIGHTED;
                }
            }
            else if( (_row % 2) == 0 )
            {
                for(int i=0;i<4;++i)
                {
                    _grid[i, _row].ContentColour = COLOUR_EVEN;
                }
            }
            else
            {
                for(int i=0;i<4;++i)
                {
                    _grid[i, _row].ContentColour = COLOUR_ODD;
                }
            }

            if( RuntimeEntry.Active != null &&
                RuntimeEntry.Active.Version == _version )
            {
                for(int i=0;i<4;++i)
                {
                    _grid[i, _row].ContentColour = COLOUR_SELECTED;
                }
            }
        }

        /// <summary>
        /// Does nothing when the proposed runtime is already active or below the minimum. An
        /// installed runtime is activated directly. An uninstalled one is installed and then
        /// activated, but only when its status gadget is an install-mode button.
        /// </summary>
        void OnActivate(GUIBase _status)
        {
            // nothing to do here.
            if (RuntimeEntry.Active != null && RuntimeEntry.Active.Version == m_proposed!.Version)
                return;

            if (!CheckAgainstMinimumRuntimeVersion(m_proposed!.Version))
                return;

            if( !m_proposed.Installed )
            {
                Button? button = _status as Button;
                if( button != null && button!.Icon.Contains(FileAPIPath.GetFileName(RUNTIME_INSTALL)) )
                {
                    string installPath = FileSystem.PlatformSafePath(FileAPIPath.Combine(MacroExpansion.Expand("${runtimeBaseLocation}"), "runtime-" + m_proposed.Version.ToString()));
                    // Replaces the button with an "installing" label in the same parent and awaits
                    // the install with input blocked. On failure the label reads "install failed";
                    // otherwise a rebuild is flagged and a successful install is activated.
                    async void successCallback()
                    {
                        Label isInstallingLabel = new Label();
                        isInstallingLabel.LocalisationCaption = "runtime_installing";
                        button!.FocusParent!.AddChildGadget(isInstallingLabel);
                        button.Destroy();

                        IDE.BlockInput();
                        RuntimeEntry.RuntimeInstallStatus result = await m_proposed!.Install(installPath, null, true, false);
                        IDE.UnblockInput();
                        if (result == RuntimeEntry.RuntimeInstallStatus.RUNTIME_INSTALL_FAILED) {
                            isInstallingLabel.LocalisationCaption = "runtime_install_failed";
                            ShowRuntimeInstallFailedDialog();
                        } else {
                            m_needsUpdate = true;
                            if (result == RuntimeEntry.RuntimeInstallStatus.RUNTIME_INSTALL_SUCCESS) {
                                ActivateInstalledRuntime(m_proposed!);
                            }
                        }
                    }

                    CheckDriveSpace(installPath!, m_proposed.Version.ToString()!, successCallback!);
                }
            }
            else
            {
                ActivateInstalledRuntime(m_proposed);
            }
        }

        /// <summary>
        /// Cleans runtimes relative to _proposed, which happens only when the delete-old-runtimes
        /// setting is on because _force is false. It then, after layout, issues the restart request
        /// with a callback that activates the runtime.
        /// </summary>
        void ActivateInstalledRuntime( RuntimeEntry _proposed )
        {
            IDE.BlockInput();
            // Cleans relative to _proposed. Every caller in this class passes m_proposed or the
            // entry just installed.
            CleanOldRuntimes(_proposed);
            IDE.UnblockInput();
            WindowManager.OnPostLayout.DoOnce(() =>
            {
                System.Action restartIDE = () =>
                {
                    RuntimeEntry.Activate(_proposed);
                };
                
                Command.execute("request_restart_ide","runtime_selection_change", new string[]{_proposed.Version.ToString()},restartIDE);
            });
        }

        /// <summary>
        /// Uninstalls stale runtimes and deletes the folders listed in _manualDelete, showing
        /// progress. It returns at once unless the delete-old-runtimes setting is on or _force is
        /// true.
        /// </summary>
        void CleanOldRuntimes(RuntimeEntry? _installing = null, bool _force = false, bool _allFeeds = false, List<string>? _manualDelete = null)
        {
            if (!RuntimeFeedManager.DeleteOldRuntimes && !_force)
            {
                return;
            }

            WindowManager.OnPostLayout.DoOnce(()=>
            {
                IDE.WindowManager.UpdateProgressBar("runtime_delete", 0);
            });

            // In this section, when provided with an installer, we should ignore
            // any runtimes that have a date which is later than that provided by 
            // the runtime-to-be-installed because _this_ is the most up-to-date runtime.
            IEnumerable<RuntimeEntry> runtimesToDelete =
                    (_allFeeds ? RuntimeFeedManager.GetAllKnownRuntimes() : RuntimeFeedManager.GetRuntimeList(m_runtimeFeed))
                    .Where(r => r.Installed)
                    .Where(r => r.Version != RuntimeEntry.Active.Version)
                    .Where(r => r.Version.ToString() != RuntimeEntry.RequestedRuntime)
                    .Where(r => r.Version != _installing?.Version)
                    .Where(r => _installing == null || r.PublicationDate <= _installing.PublicationDate);

            List<string> manualPathsToDelete = _manualDelete ?? new List<string>();
            int runtimeIndex = 0;
            // Progress total is the stale runtimes plus the manual folders, so for 2 runtimes and
            // 3 folders each step adds 1/5 of the bar.
            int runtimeCount = runtimesToDelete.Count() + manualPathsToDelete.Count;
            // Because the query is evaluated again on each pass, the loop ends only when
            // uninstalling and removing the last entry makes it yield nothing.
            while (runtimesToDelete.Count() > 0)
            {
                RuntimeEntry target = runtimesToDelete.Last()!;
                target.Uninstall();
                Runtime.RuntimeFeedManager.RemoveRuntime(m_runtimeFeed,target);
                runtimeIndex++;
                WindowManager.OnPostLayout.DoOnce(()=>
                {
                    // The fraction is the shared counter over the total, read when the post-layout
                    // callback runs.
                    IDE.WindowManager.UpdateProgressBar("runtime_delete", runtimeIndex / (float)runtimeCount);
                });
            }

            foreach (string path in manualPathsToDelete)
            {
                // Each folder deletion is waited on before the next one starts.
                FileSystem.DeleteDirectory(path).wait();
                runtimeIndex++;
                WindowManager.OnPostLayout.DoOnce(()=>
                {
                    IDE.WindowManager.UpdateProgressBar("runtime_delete", runtimeIndex / (float)runtimeCount);
                });
            }

            WindowManager.OnPostLayout.DoOnce(()=>
            {
                IDE.WindowManager.CompleteProgressBar("runtime_delete", false);
            });

            // Feed data is saved after all removals.
            RuntimeFeedManager.SaveFeedData();
        }
        /// <summary>
        /// Ascending comparer by version; the SortOn methods reverse the list afterwards for
        /// descending order.
        /// </summary>
        private static Int32 CompareVersion(RuntimeEntry x, RuntimeEntry y)
        {
            if (x.Version == y.Version)
            {
                return 0;
            }
            else
            {
                return (x.Version > y.Version ? 1 : -1);
            }
        }

        private static Int32 CompareDate(RuntimeEntry x, RuntimeEntry y)
        {
            if (x.PublicationDate == y.PublicationDate)
            {
                return 0;
            }
            else
            {
                return (x.PublicationDate > y.PublicationDate ? 1 : -1);
            }
        }

        /// <summary>
        /// Returns 1 when x is the active version and not the same entry as y, -1 when x is
        /// uninstalled and y is installed, and 0 in all other cases.
        /// </summary>
        private static Int32 CompareStatus(RuntimeEntry x, RuntimeEntry y)
        {
            if ((RuntimeEntry.Active.Version == x.Version) && (x != y))
            {
                return 1;
            }
            else if (x.Installed == false && y.Installed == true)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Ordinal-free string.Compare of install folders; a null folder sorts before any non-null
        /// one.
        /// </summary>
        private static Int32 CompareLocation(RuntimeEntry x, RuntimeEntry y)
        {
            return string.Compare(x.InstallFolder, y.InstallFolder);
        }

        /// <summary>
        /// Resets all header icons, then rebuilds the grid in the order given by m_sortOrder and
        /// marks that column's header. The default case leaves the grid untouched.
        /// </summary>
        void Sort()
        {
            Button? sortByVersion = FindGadget<Button>("sortby_version", true);
            Button? sortByDate = FindGadget<Button>("sortby_date", true);
            Button? sortByLocation = FindGadget<Button>("sortby_location", true);
            Button? sortByStatus = FindGadget<Button>("sortby_status", true);
            sortByVersion!.Icon = SORT_DESCEND;
            sortByDate!.Icon = SORT_DESCEND;
            sortByLocation!.Icon = SORT_DESCEND;
            sortByStatus!.Icon = SORT_DESCEND;

            List<RuntimeEntry> runtimes = GetRuntimes();

            switch(m_sortOrder)
            {
                case Sorting.SORT_VERSION_DESCEND:
                    SortOnVersion(runtimes,true);
                    sortByVersion!.Icon = SORT_SELECTED_DESCEND;
                    break;
                case Sorting.SORT_VERSION_ASCEND:
                    SortOnVersion(runtimes,false);
                    sortByVersion!.Icon = SORT_SELECTED_ASCEND;
                    break;
                case Sorting.SORT_STATUS_DESCEND:
                    SortOnStatus(runtimes,true);
                    sortByStatus!.Icon = SORT_SELECTED_DESCEND;
                    break;
                case Sorting.SORT_STATUS_ASCEND:
                    SortOnStatus(runtimes,false);
                    sortByStatus!.Icon = SORT_SELECTED_ASCEND;
                    break;
                case Sorting.SORT_LOCATION_DESCEND:
                    SortOnLocation(runtimes,true);
                    sortByLocation!.Icon = SORT_SELECTED_DESCEND;
                    break;
                case Sorting.SORT_LOCATION_ASCEND:
                    SortOnLocation(runtimes,false);
                    sortByLocation!.Icon = SORT_SELECTED_ASCEND;
                    break;
                case Sorting.SORT_DATE_DESCEND:
                    SortOnDate(runtimes,true);
                    sortByDate!.Icon = SORT_SELECTED_DESCEND;
                    break;
                case Sorting.SORT_DATE_ASCEND:
                    SortOnDate(runtimes,false);
                    sortByDate!.Icon = SORT_SELECTED_ASCEND;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Copies this feed's list so sorting never reorders the manager's own list. If the list is
        /// empty, it falls back to every entry in the runtime JSON whose FeedURI equals the feed's
        /// URL.
        /// </summary>
        List<RuntimeEntry> GetRuntimes()
        {
            List<RuntimeEntry> runtimes = new List<RuntimeEntry>(Runtime.RuntimeFeedManager.GetRuntimeList(m_runtimeFeed));
            if (runtimes.Count != 0)
            {
                return runtimes;
            }
            else
            {
                // fallback for older prefs structure
                List<RuntimeEntry> all = Runtime.RuntimeEntry.LoadRuntimeJSON();
                string uri = Runtime.RuntimeFeedManager.GetRuntimeURL(m_runtimeFeed);
                foreach (RuntimeEntry _r in all)
                {
                    if (_r.FeedURI == uri)
                    {
                        runtimes.Add(_r);
                    }
                }
                return runtimes;
            }
        }

        /// <summary>
        /// Clears all grid rows by assigning an empty layout array, sorts ascending, reverses for
        /// descending, stores the resulting order and adds one row per entry. The other SortOn
        /// methods do the same with their own comparer.
        /// </summary>
        void SortOnVersion(List<RuntimeEntry> _runtimes, bool _descending)
        {
            Grid grid = FindGadget<Grid>("runtime_grid",true)!;
            grid!.GridRowLayout = new GridLayout[]{};
            _runtimes.Sort(CompareVersion);
            if( _descending )
            {
                _runtimes.Reverse();
                m_sortOrder = Sorting.SORT_VERSION_DESCEND;
            }
            else
            {
                m_sortOrder = Sorting.SORT_VERSION_ASCEND;
            }

            foreach( RuntimeEntry target in _runtimes )
            {
                AddRuntime(grid,target);
            }
        }

        void SortOnDate(List<RuntimeEntry> _runtimes, bool _descending)
        {
            Grid grid = FindGadget<Grid>("runtime_grid",true)!;
            grid!.GridRowLayout = new GridLayout[]{};
            _runtimes.Sort(CompareDate);
            if( _descending )
            {
                _runtimes.Reverse();
                m_sortOrder = Sorting.SORT_DATE_DESCEND;
            }
            else
            {
                m_sortOrder = Sorting.SORT_DATE_ASCEND;
            }

            foreach( RuntimeEntry target in _runtimes )
            {
                AddRuntime(grid,target);
            }
        }

        void SortOnLocation(List<RuntimeEntry> _runtimes, bool _descending)
        {
            Grid grid = FindGadget<Grid>("runtime_grid",true)!;
            grid!.GridRowLayout = new GridLayout[]{};
            _runtimes.Sort(CompareLocation);
            if( _descending )
            {
                _runtimes.Reverse();
                m_sortOrder = Sorting.SORT_LOCATION_DESCEND;
            }
            else
            {
                m_sortOrder = Sorting.SORT_LOCATION_ASCEND;
            }

            foreach( RuntimeEntry target in _runtimes )
            {
                AddRuntime(grid,target);
            }
        }

        void SortOnStatus(List<RuntimeEntry> _runtimes, bool _descending)
        {
            Grid grid = FindGadget<Grid>("runtime_grid",true)!;
            grid!.GridRowLayout = new GridLayout[]{};
            _runtimes.Sort(CompareStatus);
            if( _descending )
            {
                _runtimes.Reverse();
                m_sortOrder = Sorting.SORT_STATUS_DESCEND;
            }
            else
            {
                m_sortOrder = Sorting.SORT_STATUS_ASCEND;
            }

            foreach( RuntimeEntry target in _runtimes )
            {
                AddRuntime(grid,target);
            }
        }

        /// <summary>
        /// Returns the preference value captured at Initialise.
        /// </summary>
        public object? GetSettings()
        {
            return m_setting;
        }

        public void UpdateValue( Preference _pref )
        {
        }
        /// <summary>
        /// Called through the ide_tick command. It rebuilds the grid at most once per tick when a
        /// change has been flagged.
        /// </summary>
        public void Tick()
        {
            if (m_needsUpdate)
            {
                Sort();
                m_needsUpdate = false;
            }
        }
        /// <summary>
        /// Column and direction pairs. Sort maps each one to a SortOn call and a header icon.
        /// </summary>
        private enum Sorting
        {
            SORT_VERSION_DESCEND,
            SORT_VERSION_ASCEND,
            SORT_DATE_DESCEND,
            SORT_DATE_ASCEND,
            SORT_LOCATION_DESCEND,
            SORT_LOCATION_ASCEND,
            SORT_STATUS_DESCEND,
            SORT_STATUS_ASCEND,
        };
    }
}
