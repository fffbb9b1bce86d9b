/*
 * Collects error text written to the studio console's error stream and shows each recognised line
 * as a row in one shared error list window. Double-clicking a row opens a resource, runs a command
 * or makes sure a prefab is referenced. Write runs on every console write and only queues matching
 * lines into m_output under a lock. ProcessErrors, hooked to the window manager's pre-process
 * pass, drains that queue and hands each line to ParseError, which picks a parser by marker
 * substring. InitialisePreferences installs those hooks; Initialise builds the window, list,
 * context menu and shortcuts once and stores itself in the static Instance, which Shutdown later
 * clears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using CorePlugins.Attributes;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Styles;
using SolbeTec.Resources;
using SolbeTec.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Core.Utils;
using static SolbeTec.User.UserPrefs;
using Core.CoreOS.System;
using SolbeTec.TextEditor.Preferences;
using FendaRen.Preferences;
using SolbeTec.Graphics;
using static SolbeTec.Utils.SearchReplace;
using Language = SolbeTec.Core.Utils.Language;
using SolbeTec.KeyboardShortcuts;

namespace SolbeTec.Plugins.ErrorParsing
{
    [Module("Compiler Errors", @"Deals with compiler errors")]
    public class CompileErrorsModule : IProvideIDE, IDisposable, IShortcutContext
    {
        #region Our Minions

        /// <summary>
        /// Prefab ids collected from missing-prefab lines, shared by all static parse methods; used
        /// to suppress repeat rows and emptied by ProcessPrefabs after it takes a distinct copy.
        /// </summary>
        private static List<string> m_missingPrefabs = new List<string>();

        #endregion
        #region Constants

        /// <summary>
        /// A buffered line exactly equal to this text ends collection: ParseError clears
        /// CompileErrorCheckingActive, so Write ignores further output until Clear runs.
        /// </summary>
        private const string DONE_PHRASE = "Igor complete.";

        #endregion

        #region Vars

        // Stuff we get from the IDE at startup.
        static ModulePackage m_ide;

        /// <summary>
        /// Set once Dispose(bool) has run.
        /// </summary>
        bool disposed;

        /// <summary>
        /// One row per error. It is static so the static parse methods can reach it, and it is also
        /// the lock object that serialises changes to its rows.
        /// </summary>
        static TableListBox m_errors;

        /// <summary>
        /// Queue between Write and ProcessErrors; every access happens while holding a lock on this
        /// list.
        /// </summary>
        private static List<string> m_output = new List<string>();
        /// <summary>
        /// Markers that classify a line. ParseError tests them in a fixed order, and the first
        /// match wins: 'Project Error : ' and 'Spine Error : ' both contain 'Error : ', so such
        /// lines must reach their specific checks before GeneralError is tried.
        /// </summary>
        public static string GeneralError = "Error : ";
        public static string ProjectError = "Project Error : ";
        public static string SpineError = "Spine Error : ";
        public static string SequenceError = "Sequence Error : ";
        /// <summary>
        /// The leading colon matters: ParseConfigurationProblem takes everything before the first
        /// colon as the command to run, so the command text sits directly before this marker.
        /// </summary>
        public static string ConfigurationProblem = ":Configuration Problem : ";
        /// <summary>
        /// Lines with this text carry the prefab id between one pair of single quotes, which
        /// ParseMissingPrefabError extracts.
        /// </summary>
        public static string MissingPrefabError = "Cannot find the project folder for prefab package";

        /// <summary>
        /// Set by the first successful Initialise and cleared by Shutdown; while it is set, a
        /// further Initialise only focuses the existing window.
        /// </summary>
        public static CompileErrorsModule Instance = null;
        /// <summary>
        /// Cleared when the done phrase arrives and set again by Clear; while it is false, Write
        /// drops everything.
        /// </summary>
        public static bool CompileErrorCheckingActive = true;

        /// <summary>
        /// Host window of m_errors; null before Initialise and after Shutdown, which ParseError
        /// uses to decide whether to reopen the window.
        /// </summary>
        static Window ms_window;

        /// <summary>
        /// Its entries send CMD_COPY and CMD_SELECTALL, which must match the PluginFunction names
        /// on CopySelectedNodes and SelectAllSelectedNodes.
        /// </summary>
        ContextMenu m_ContextMenu;

        public const string CMD_COPY = "compileerror_copy";
        public const string CMD_SELECTALL = "compileerror_selectall";

        /// <summary>
        /// Shortcuts actually registered by AddShortcuts, kept so Shutdown can unregister the same
        /// objects.
        /// </summary>
        private Shortcut[] m_shortcuts;

        /// <summary>
        /// Preference-backed text style for the rows; the constructor defaults apply until
        /// PreferencesManager supplies stored values.
        /// </summary>
        class OutputWindowSettings
        {
            /// <summary>
            /// Changing this preference fires OnPreferencesChanged with a name containing this
            /// path, which is matched against TextSettingsPref.
            /// </summary>
            [Prefs("cloud.General Settings.Output Windows.Compile Errors", "Default Output Window Text Style", "CompileErrorsTextSettings")]
            public TextStyle TextSettings { get; set; }

            public OutputWindowSettings()
            {
                // Defaults come from the code editor's output colour and font; the style is also
                // registered with StyleManager under a fixed name.
                TextSettings = new TextStyle(CodeEditorColours.DefaultOutputColour, CodeEditorColours.DefaultCodeFont, CodeEditorColours.DefaultCodeFontStyle, CodeEditorColours.DefaultCodeFontSize, CodeEditorColours.DefaultCodeFontAA);
                StyleManager.Set(TextSettings, @"compile_errors_default");
            }
        }

        /// <summary>
        /// Replaced by the PreferencesManager copy in Initialise and again whenever the
        /// compile-error text preference changes.
        /// </summary>
        private static OutputWindowSettings Settings = new OutputWindowSettings();

        /// <summary>
        /// Matched as a substring of changed preference names; it equals the path in the Prefs
        /// attribute above.
        /// </summary>
        private const string TextSettingsPref = @"cloud.General Settings.Output Windows.Compile Errors";

        #endregion
        #region Properties

        public ModulePackage Package => m_ide;

        /// <summary>
        /// True between a successful Initialise and Shutdown.
        /// </summary>
        public static bool IsActive => Instance != null;

        #endregion
        #region Restoring and Saving Settings

        /// <summary>
        /// Copies the current TextSettings onto a label. An aa value of 1 disables antialiasing and
        /// any other value gives smooth; only italic and bold map to flags, so every other style
        /// renders regular.
        /// </summary>
        private static void UpdateLabelFont(Label _label)
        {
            var antialias = Settings.TextSettings.aa == 1 ? eAntiAliasMode.Disabled : eAntiAliasMode.Smooth;

            var flags = eFontStyleFlags.Regular;
            if (Settings.TextSettings.style == eFontStyle.Italic) flags = eFontStyleFlags.Italic;
            else if (Settings.TextSettings.style == eFontStyle.Bold) flags = eFontStyleFlags.Bold;

            _label.SetFont(Settings.TextSettings.name, Settings.TextSettings.size, antialias, flags, null);
            _label.ContentColour = Settings.TextSettings.colour;
        }

        /// <summary>
        /// Must run before any error can be collected. It registers the settings type, hooks Write
        /// to every console write and hooks ProcessErrors to every pre-process pass. These static
        /// hooks do not need Initialise, so ProcessErrors returns early until the list exists.
        /// </summary>
        public static void InitialisePreferences()
        {
            PreferencesManager.Register(typeof(OutputWindowSettings));
            StudioConsole.OnWrite.DoEveryTime(Write);
            WindowManager.OnPreProcess.DoEveryTime(ProcessErrors);
        }

        #endregion
        #region Initialisation and Entry Points

        // We should always have one of these functions which is the plugin entry point. This is the first function called in the plugin immediately after loading.
        public void Initialise(ModulePackage _ide)
        {
            // Only one instance is live. A repeat activation focuses the existing window, if there
            // is one, and deactivates the new module instead of building a second window.
            if (Instance != null)
            {
                if (ms_window != null)
                    _ide.WindowManager.SetFocus(ms_window);

                PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                return;
            }

            // If the first element of the created layout is not a Window, the module deactivates
            // itself before Instance is set, so IsActive stays false.
            ms_window = _ide.WindowManager.CreateLayout("OutputPanel")[0] as Window;
            if (ms_window == null)
            {
                PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                return;
            }

            // Stored settings are loaded before any label is created, so the first rows use them;
            // later preference changes are followed as well.
            Settings = PreferencesManager.Get<OutputWindowSettings>();
            PreferencesManager.OnChange.DoEveryTime(OnPreferencesChanged);

            m_ide = _ide;
            Instance = this;

            ms_window.LocaliseTitle = "CompileErrors";

            // MultiSelect lets copy and select-all act on several rows.
            m_errors = new TableListBox();
            m_errors.ScrollPanelFlags = eScrollPanelFlags.Vertical | eScrollPanelFlags.Horizontal | eScrollPanelFlags.AutoBars;
            m_errors.MultiSelect = true;

            ms_window.AddChildGadget(m_errors);
            _ide.WindowManager.AddWindow(ms_window, false, false);
            // Closing the window by any means runs Shutdown; Shutdown removes this handler before
            // closing, so it does not run twice.
            ms_window.OnDestroyed.DoEveryTime(OnWindowDestroyed);

            // SaveLayout persists the window when the project layout is saved, under the same
            // show_compile_errors command that ParseError runs to reopen the window.
            ProjectLayout.RegisterForSave(ms_window, this, SaveLayout, "show_compile_errors");

            // Is there any saved layout?
            bool restoredLayout = false;
            // A saved layout arrives as the first IDE parameter when that parameter is an XmlNode.
            // Anything else falls back to docking the window as a new tab in the main dock.
            if (_ide.Params != null && _ide.Params.Length > 0)
            {
                var xmlNode = _ide.Params[0] as XmlNode;
                if (xmlNode != null)
                {
                    RestoreLayout(xmlNode);
                    restoredLayout = true;
                }
            }

            if (!restoredLayout)
            {
                // tab on output pane.
                IDockContainer container = m_ide.WindowManager.GetDock(eDockContainerType.Main, -1);
                // The tab is named after the window title, and the window is docked into the
                // returned tab index.
                int index = container.CreateTab(ms_window.LocaliseTitle, null);
                container.DockGadget(ms_window, index, true, -1);
            }

            // Queues the 'no errors' placeholder; it appears only if the list is still empty when
            // the deferred action runs.
            AddNoErrorsMessage();

            m_ContextMenu = new ContextMenu();
            var item = m_ContextMenu.AddLocalisedEntry("TextEditor_Copy", null, "Copy", null);
            item.ThrowCommandToOwner = true;
            item.ClickCommand = CMD_COPY;

            item = m_ContextMenu.AddLocalisedEntry("TextEditor_SelectAll", null, "Select All", null);
            item.ThrowCommandToOwner = true;
            item.ClickCommand = CMD_SELECTALL;
            m_errors.ContextMenu = m_ContextMenu;

            // AddShortcuts drops nulls from failed registrations, so m_shortcuts holds only
            // registered shortcuts.
            m_shortcuts = AddShortcuts();
        }

        /// <summary>
        /// Reloads the settings when any changed preference name contains TextSettingsPref, then
        /// restyles every label in every existing row. The break makes one reload cover all
        /// matching changes in the batch.
        /// </summary>
        private void OnPreferencesChanged(List<string> _changes)
        {
            foreach (var setting in _changes)
            {
                if (setting.Contains(TextSettingsPref))
                {
                    Settings = PreferencesManager.Get<OutputWindowSettings>();

                    // Holding the list lock keeps ProcessErrors from adding rows while labels are
                    // restyled.
                    lock (m_errors)
                    {
                        // Iterate through all the existing log to apply the new font changes to all labels
                        foreach (var item in m_errors.Items)
                        {
                            var entries = new List<GUIBase>();
                            item.FindGadgets(typeof(Label), entries, true);
                            foreach (var entry in entries)
                            {
                                UpdateLabelFont(entry as Label);
                            }
                        }
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// RegisterShortcut returns null on failure; those nulls are removed so the stored array
        /// and RemoveShortcuts see only real entries.
        /// </summary>
        private Shortcut[] AddShortcuts()
        {
            var shortcuts = new List<Shortcut>
            {
                RegisterShortcut("Copy", CopySelectedNodes),
                RegisterShortcut("Select All", SelectAllSelectedNodes),
            };
            
            shortcuts.RemoveAll((Shortcut shortcut) => shortcut == null);
            return shortcuts.ToArray();
        }

        /// <summary>
        /// A null array, as after Shutdown has already run, is ignored. Each failed unregister is
        /// logged and does not stop the rest.
        /// </summary>
        private void RemoveShortcuts(Shortcut[] shortcuts)
        {
            if (shortcuts == null)
                return;

            foreach (var shortcut in shortcuts)
            {
                if (!KeyboardShortcutManager.UnregisterShortcut(shortcut))
                    Log.WriteLine(eLog.Error, @"Error removing shortcut from CompileErrorsModule");
            }
        }

        [PluginFunction(CMD_COPY, "", "Copy all selected nodes")]
        public void CopySelectedNodes()
        {
            // Joins the caption of each selected row's first nested label, putting a newline after
            // each; rows 'a' and 'b' give a, newline, b, newline. This relies on every row holding
            // one label inside one container, as all row builders here create them.
            string copyText = String.Empty;
            foreach (var item in m_errors.GadgetSelections)
            {
                copyText += ((item.Gadgets[0].Gadgets[0] as Label).Caption) + "\n";
            }
            SystemClipboard.SetText(copyText);
        }

        [PluginFunction(CMD_SELECTALL, "", "Select allnodes")]
        public void SelectAllSelectedNodes()
        {
            // Selects each row index not already in GadgetSelections, leaving rows that are
            // already selected untouched.
            for (int i = 0; i < m_errors.ItemCount; i++)
            {
                if (!m_errors.GadgetSelections.Contains(m_errors.Items[i]))
                    m_errors.SelectListItem(i, false);
            }
        }

        #region Message Filters

        /// <summary>
        /// Runs on build_finished and from Initialise. DoOnce defers the check to the post-input
        /// pass, and each call queues its own single run.
        /// </summary>
        [PluginFunction("CompileErrors_AddNoErrorsMessage", "build_finished", "Display no errors if build finished and no errors to show")]
        public void AddNoErrorsMessage()
        {
            // Do this after everything else and only execute this once.
            WindowManager.OnPostInput.DoOnce(
                () =>
                {
                    lock (m_errors)
                    {
                        // The list may already be destroyed by the time the deferred action runs,
                        // for example after the window closed.
                        if (m_errors == null || m_errors.Destroyed)
                            return;

                        // Check if there is an error sent to the plugin then dont update the plugin with 'No errors'
                        if (m_errors.ItemCount == 0)
                        {
                            // The placeholder is a single full-width row with a localised caption.
                            // ParseError recognises it by that key and removes it before the first
                            // real error is added.
                            m_errors.RemoveAllListItems();
                            Label txt = new Label();
                            txt.LocalisationCaption = "CompileErrors_NoErrors";
                            UpdateLabelFont(txt);
                            GUIBase[] btnChildArr = { txt };
                            GridLayout[] btnChildLayout = { new GridLayout(100f, eGridLayoutMode.MinMax) };
                            m_errors.AddRow(btnChildArr, btnChildLayout);
                        }
                    }
                });
        }

        /// <summary>
        /// On build_finished, takes a distinct copy of the collected prefab ids and passes them to
        /// ensure_prefab_referenced in one call; ids X, X, Y become X and Y. The callback reports
        /// installation in preference to referencing.
        /// </summary>
        [PluginFunction("CompileErrors_ProcessPrefabs", "build_finished", "Process any missing prefabs found")]
        public void ProcessPrefabs()
        {
            // Do this after everything else and only execute this once.
            WindowManager.OnPostInput.DoOnce(
                () =>
                {
                    var prefabs = m_missingPrefabs.Distinct().ToList();
                    // Clearing before the command runs means later missing-prefab lines start a
                    // fresh batch and are not suppressed by ids from this one.
                    m_missingPrefabs.Clear();
                    if (prefabs.Any())
                    {
                        Command.execute("ensure_prefab_referenced", prefabs, new Action<bool, bool>((_wasInstalled, _wasReferenced) =>
                        {
                            if (_wasInstalled)
                                MessageDialog.ShowSuccess("Prefab_Install_Title", "Prefab_Installed", prefabs.ToArray());
                            else if (_wasReferenced)
                                MessageDialog.ShowSuccess("Prefab_Referenced_Title", "Prefab_Referenced", prefabs.ToArray());
                        }));
                    }
                });
        }

        #endregion

        #endregion

        #region Clean-up

        /// <summary>
        /// Any destruction of the window, including a user close, shuts the module down.
        /// </summary>
        void OnWindowDestroyed(GUIBase _g)
        {
            Shutdown();
        }

        void SaveLayout(XmlDocument _xmlDoc, XmlElement _layoutNode)
        {
            WindowInfo winInfo = new WindowInfo(ms_window, "Window", false);
            winInfo.SaveLayout(_xmlDoc, _layoutNode);
        }

        /// <summary>
        /// Saved position and size are applied only when the node loads; dock state is restored
        /// either way.
        /// </summary>
        private void RestoreLayout(XmlNode xmlNode)
        {
            WindowInfo windowInfo = new WindowInfo("Window");

            if (windowInfo.LoadLayout(xmlNode) != null)
            {
                ms_window.Left = windowInfo.left;
                ms_window.Top = windowInfo.top;
                ms_window.Width = windowInfo.width;
                ms_window.Height = windowInfo.height;
            }

            m_ide.RestoreDockState(ms_window);
        }

        #endregion

        #region Writing and Parsing Errors

        /// <summary>
        /// Keeps only error-stream output, only while checking is active, and only string payloads
        /// containing a marker or the done phrase. Each payload is split on CRLF with blank lines
        /// dropped, so one write of 'Error : a', two CRLFs, 'Error : b' queues two lines.
        /// Marker-free lines inside a matching payload are queued too; ParseError adds no row for
        /// them.
        /// </summary>
        public static void Write(eOutputType _WriteType, eOutputStream _stream, Guid _key, object _obj)
        {
            if ((_stream & eOutputStream.Error) == 0)
                return;

            if (!CompileErrorCheckingActive)
                return;

            // String data is what we want to filter for.
            var data = _obj as string;

            // Lines matched only by '[Error] (Issue ' pass this filter, but ParseError adds a row
            // only if they also contain one of the other markers.
            if (data != null && (data.Contains(ProjectError) || data.Contains(GeneralError) || data.Contains(SpineError) || data.Contains(ConfigurationProblem) || data.Contains(@"[Error] (Issue ") || data.Contains(MissingPrefabError) || data.Contains(DONE_PHRASE)))
            {
                string[] lines = data.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                lock (m_output)
                {
                    foreach (string str in lines)
                    {
                        m_output.Add(str);
                    }
                }
            }
        }


        /// <summary>
        /// Does nothing until Initialise creates the list. After that it parses every buffered line
        /// in arrival order and then empties the buffer. The buffer lock is taken before the list
        /// lock, so Write cannot add lines mid-drain; keep this order wherever both locks are
        /// taken.
        /// </summary>
        private static void ProcessErrors(TimeSpan _dt)
        {
            if (m_errors == null) return;

            lock (m_output)
            {
                lock (m_errors)
                {
                    foreach (var s in m_output)
                    {
                        ParseError(s);
                    }

                    m_output.Clear();
                }
            }
        }

        /// <summary>
        /// Handles one buffered line. It reopens the window through show_compile_errors if the
        /// window is closed, and drops the placeholder if that is the only row. It then stops
        /// collection on the done phrase or hands the line to the first matching parser, and
        /// finally focuses the window.
        /// </summary>
        private static void ParseError(string _line)
        {
            // If we have received an error when we dont have an active CompileErrorModule, make sure it is open. Do not deactivate it when done.
            if (ms_window == null)
                Command.execute("show_compile_errors");

            // The placeholder is identified by the localisation key on the first label of the
            // single row.
            if (m_errors.ItemCount == 1 && "CompileErrors_NoErrors" == ((m_errors.Items[0].Gadgets[0].Gadgets[0])as Label).LocalisationCaption)
                m_errors.RemoveAllListItems(false);

            // The whole line must equal the phrase. Collection stays off until Clear runs at the
            // next run, debug or package start.
            if (_line == DONE_PHRASE)
            {
                CompileErrorCheckingActive = false;
                return;
            }

            if (_line.Contains(ProjectError))
            {
                ParseProjectError(_line);
            }
            else if (_line.Contains(ConfigurationProblem))
            {
                ParseConfigurationProblem(_line);
            }
            else if (_line.Contains(SpineError))
            {
                ParseSpineError(_line);
            }
            else if (_line.Contains(SequenceError))
            {
                ParseSequenceError(_line);
            }
            else if (_line.Contains(GeneralError))
            {
                ParseGeneralError(_line);
            }
            else if (_line.Contains(MissingPrefabError))
            {
                ParseMissingPrefabError(_line);
            }

            // Make sure compile errors windows has focus after parsing error.
            m_ide.WindowManager.SetFocus(ms_window);
        }

        /// <summary>
        /// Shows the whole line as a label. For 'Missing Prefab' lines with exactly one '=', the
        /// trimmed text after it plus the suffix -1.0.0 becomes the prefab id; '... Missing Prefab
        /// = Foo' gives 'Foo-1.0.0'.
        /// </summary>
        private static void ParseProjectError(string _line)
        {
            
            Label txt = new Label(_line);
            txt.StyleName = "basic_label";
            txt.Caption = _line;
            UpdateLabelFont(txt);
            GUIBase[] btnChildArr = { txt };
            GridLayout[] btnChildLayout = { new GridLayout(100f, eGridLayoutMode.MinMax) };

            var errorRow = m_errors.AddRow(btnChildArr, btnChildLayout);

            if (_line.Contains("Missing Prefab"))
            {
                // Two parts means exactly one '='; any other count leaves the row as plain text
                // with no double-click action.
                var lineParts = _line.Split('=');
                if (lineParts.Length == 2)
                {
                    var prefabId = lineParts[1].Trim() + "-1.0.0";
                    // A prefab id already collected has its new row removed. Only the first row
                    // per id is kept and can trigger the install.
                    if (m_missingPrefabs.Contains(prefabId))
                    {
                        // The row just added is the last one, so removing index Count - 1 undoes
                        // that AddRow.
                        m_errors.RemoveRow(m_errors.GetRows().Count - 1);
                    }
                    else
                    {
                        // Recording the id also puts it in the batch that ProcessPrefabs sends at
                        // build end.
                        m_missingPrefabs.Add(prefabId);
                        errorRow.OnMouseLeftDoubleClick.DoEveryTime((_x, _y, _button) =>
                        {
                            Command.execute("ensure_prefab_referenced", new List<string> { prefabId }, new Action<bool, bool>((_wasInstalled, _wasReferenced) =>
                            {
                                if (_wasInstalled)
                                    MessageDialog.ShowSuccess("Prefab_Install_Title", "Prefab_Installed", new string[] { prefabId });
                                else if (_wasReferenced)
                                    MessageDialog.ShowSuccess("Prefab_Referenced_Title", "Prefab_Referenced", new string[] { prefabId });
                            }));
                        });
                    }
                }
            }

            m_errors.UpdateRowColouring();
        }

        /// <summary>
        /// Splitting on the single quote must give exactly three parts; "... prefab package 'Bar'"
        /// gives 'Bar'. An id already collected adds nothing, not even a row; otherwise the line
        /// becomes a row whose double-click runs ensure_prefab_referenced for that id.
        /// </summary>
        private static void ParseMissingPrefabError(string _line)
        {
            var lineParts = _line.Split('\'');
            if (lineParts.Length == 3)
            {
                var prefabId = lineParts[1].Trim();
                if (m_missingPrefabs.Contains(prefabId))
                { return; }
                else
                {
                    Label txt = new Label(_line);
                    txt.StyleName = "basic_label";
                    txt.Caption = _line;
                    UpdateLabelFont(txt);
                    GUIBase[] btnChildArr = { txt };
                    GridLayout[] btnChildLayout = { new GridLayout(100f, eGridLayoutMode.MinMax) };

                    var errorRow = m_errors.AddRow(btnChildArr, btnChildLayout);
                    m_errors.UpdateRowColouring();

                    m_missingPrefabs.Add(prefabId);
                    errorRow.OnMouseLeftDoubleClick.DoEveryTime((_x, _y, _button) =>
                    {
                        Command.execute("ensure_prefab_referenced", new List<string> { prefabId }, new Action<bool, bool>((_wasInstalled, _wasReferenced) =>
                        {
                            if (_wasInstalled)
                                MessageDialog.ShowSuccess("Prefab_Install_Title", "Prefab_Installed", new string[] { prefabId });
                            else if (_wasReferenced)
                                MessageDialog.ShowSuccess("Prefab_Referenced_Title", "Prefab_Referenced", new string[] { prefabId });
                        }));
                    });

                }
            }
        }

        /// <summary>
        /// Expects 'cmd,arg1,arg2:Configuration Problem : text'. Text after the marker that starts
        /// with $ is a localisation key followed by ;-separated arguments, so '$Key;a;b' gives key
        /// Key with arguments a and b. Otherwise the caption is everything after the first colon.
        /// The part before the first colon, split on commas, gives the command and parameters run
        /// on double-click.
        /// </summary>
        private static void ParseConfigurationProblem(string _line)
        {
            
            Label txt = new Label(_line);
            txt.StyleName = "basic_label";
            //Check for the unique command at the end of the line
            var command = _line.Substring(_line.IndexOf(ConfigurationProblem) + ConfigurationProblem.Length);
            if (command.StartsWith(@"$"))
            {
                //Parse into command and parameters based on the assumption that parameters are appended to the end of the command after a ;
                var paramParts = command.Substring(1).Split(';');
                txt.LocalisationCaption = paramParts[0];
                txt.LocalisationArguments = paramParts.Skip(1).ToArray();
            }
            else
                txt.Caption = _line.Substring(_line.IndexOf(':') + 1);
            UpdateLabelFont(txt);
            GUIBase[] btnChildArr = { txt };
            GridLayout[] btnChildLayout = { new GridLayout(100f, eGridLayoutMode.MinMax) };

            var errorRow = m_errors.AddRow(btnChildArr, btnChildLayout);

            //Determine command from command text
            command = _line.Substring(0, _line.IndexOf(':'));

            var paramList = command.Split(',');
            command = paramList[0];
            paramList = paramList.Skip(1).ToArray();
            errorRow.OnMouseLeftDoubleClick.DoEveryTime((_x, _y, _button) => Command.execute(command, paramList));

            m_errors.UpdateRowColouring();
        }

        /// <summary>
        /// The asset name is the trimmed text between the first and second colons; 'Spine Error :
        /// spr_hero : bad' gives spr_hero. The row always shows the full line. It gets a
        /// double-click that opens the sprite editor only when a sprite of that name exists;
        /// otherwise the miss is written to the console and the log.
        /// </summary>
        static void ParseSpineError(string _line)
        {
            
            string[] subStr = _line.Split(':');
            string assetNameStr = subStr[1].Trim();

            Label txt = new Label(_line);
            txt.StyleName = "basic_label";

            UpdateLabelFont(txt);

            txt.Caption = _line;
            GUIBase[] btnChildArr = { txt };
            GridLayout[] btnChildLayout = { new GridLayout(100f, eGridLayoutMode.MinMax) };

            var errorRow = m_errors.AddRow(btnChildArr, btnChildLayout);

            var spriteResource = ResourcesHelper.RetrieveResourceByName(assetNameStr) as GMSprite;
            if (spriteResource == null)
            {
                StudioConsole.WriteLine("Sprite {0} with spine error doesn't exist in project", assetNameStr);
                Log.WriteLine(eLog.Default, "Sprite {0} with spine error doesn't exist in project", assetNameStr);
            }
            else
            {
                errorRow.OnMouseLeftDoubleClick.DoEveryTime((_x, _y, _button) => ResourcesHelper.OpenResourceEditor(spriteResource));
            }

            m_errors.UpdateRowColouring();
        }

        /// <summary>
        /// Uses the same name extraction and row as ParseSpineError, but for sequences. When the
        /// sequence exists, a moment keyframe and an event id are read from the line into a search
        /// result that the double-click passes to the resource editor together with the sequence.
        /// </summary>
        static void ParseSequenceError(string _line)
        {
            
            string[] subStr = _line.Split(':');
            string assetNameStr = subStr[1].Trim();

            Label txt = new Label(_line);
            txt.StyleName = "basic_label";

            UpdateLabelFont(txt);

            txt.Caption = _line;
            GUIBase[] btnChildArr = {txt };
            GridLayout[] btnChildLayout = { new GridLayout(100f, eGridLayoutMode.MinMax) };

            var errorRow = m_errors.AddRow(btnChildArr, btnChildLayout);

            var sequenceResource = ResourcesHelper.RetrieveResourceByName(assetNameStr) as GMSequence;
            // Created even when nothing is parsed, so the editor always receives a metadata
            // object; fields that find no match keep their defaults.
            SearchReplace.Result metadata = new SearchReplace.Result();
            if (sequenceResource == null)
            {
                StudioConsole.WriteLine("Sequence error cannot find the sequence in project", assetNameStr);
                Log.WriteLine(eLog.Default, "Sequence error cannot find the sequence in project", assetNameStr);
            }
            else
            {
                // Moment
                if (_line.ToLower().Contains("moment") && _line.ToLower().Contains("keyframe"))
                {
                    // "Moment resource ($1A32FF::(Content.120)Prefabs/Post-FX/post-damageScreenFilter::Position) event at frame 24.000000 outside keyframe span: Keyframe: 0 , Frame: 0"
                    string[] keyframe = _line.Split(new[] { @"| at Keyframe: " }, StringSplitOptions.None);
                    // The text after the separator must parse as a float; when TryParse fails, the
                    // keyframe field is set to 0.
                    if(keyframe.Length > 1)
                    {
                        float.TryParse(keyframe[1], out metadata.m_seqMomentKeyframe);
                    }
                }

                // Event
                if (_line.ToLower().Contains("event"))
                {
                    // "Event resource ($1A32FF::(Content.120)Prefabs/Post-FX/post-damageScreenFilter) event at frame 24.000000 is \"RoomEnd\" within tolerance 1.000000 of a boundary frame"
                    string[] eventType = _line.Split(new[] { "event", "-" }, StringSplitOptions.None);
                    // eventType[2] : contains the name "RoomEnd" which is the name inside the event enum so need to get it id
                    if(eventType.Length > 2)
                    {
                        // Spaces and then surrounding double quotes are trimmed before matching.
                        var type = eventType[2].Trim().Trim('"');
                        // check in the Event Name
                        for (int i = 0; i < SequenceEventConstants.EventNames.Length; i++)
                        {
                            // The first entry whose lower-cased name contains the text wins, and
                            // its index becomes the event id.
                            if (SequenceEventConstants.EventNames[i].ToLower().Contains(type.ToLower()))
                            {
                                metadata.m_seqEventId = i;
                                break;
                            }
                        }
                    }
                }

                // The lambda captures this metadata object, so every double-click passes the
                // values parsed here.
                errorRow.OnMouseLeftDoubleClick.DoEveryTime((_x, _y, _button) => ResourcesHelper.OpenResourceEditor(sequenceResource, null, metadata));
            }

            m_errors.UpdateRowColouring();
        }

        /// <summary>
        /// The caption comes from UpdateErrorCaption. The double-click opens the search view on the
        /// parsed result, which is null when nothing in the line was recognised.
        /// </summary>
        static void ParseGeneralError(string _line)
        {
            
            Label txt = new Label(_line);
            txt.StyleName = "basic_label";

            UpdateLabelFont(txt);
            Result resultData = UpdateErrorCaption(txt, _line);
            // Tag keeps the raw text because the visible caption may be a localised message
            // instead.
            txt.Tag = _line;

            GUIBase[] btnChildArr = { txt };
            GridLayout[] btnChildLayout = { new GridLayout(100f, eGridLayoutMode.MinMax) };

            var errorRow = m_errors.AddRow(btnChildArr, btnChildLayout);
            errorRow.OnMouseLeftDoubleClick.DoEveryTime((_x, _y, _button) => SearchReplace.Open(resultData));

            m_errors.UpdateRowColouring();
        }

        static Result UpdateErrorCaption(Label _error, string _line)
        {
            Result resultData = null;

            if (_line != null)
            {
                string localError;
                resultData = CommonErrorParsing.ParseCompileError(_line, out localError, out _);
                if (resultData != null && resultData.lineNum > -1)
                {
                    // Room instance variable errors use a variant key; for them lineNum indexes
                    // the instance's properties list rather than a source line.
                    _error.LocalisationCaption = localError != "CompileError_RoomInstanceVariables" ? @"CompileError_Info" : @"CompileError_InfoVariable";
                    _error.LocalisationArguments = new[] { resultData.name, (resultData.lineNum + 1).ToString(), resultData.context };

                    if (localError == "CompileError_RoomInstanceVariables")
                    {
                        int rlineNum = resultData.lineNum;
                        // Change the search result type to instances
                        resultData.type = ResultType.Instance;
                        // The index is range-checked against the properties list. When it is
                        // valid, the quoted variable name replaces the line number in the caption;
                        // index 2 with varName speed shows 'speed'.
                        if (resultData.subresource is GMRInstance roomObjectInstance && roomObjectInstance.properties != null && rlineNum >= 0 && rlineNum < roomObjectInstance.properties.Count)
                        {
                            resultData.ObjectVariableName = roomObjectInstance.properties[rlineNum].varName;
                            _error.LocalisationArguments = new[] { resultData.name, string.Concat("'", resultData.ObjectVariableName, "'"), resultData.context };
                        }
                    }
                }

                // The variable is the text inside the first pair of single quotes. The context is
                // what follows the last quote once the final character is dropped, so a line
                // ending in 'Create' gives Create.
                if (_line.StartsWith(@"Error : Undefined variable"))
                {
                    string var = _line.Remove(0, _line.IndexOf(@"'", StringComparison.Ordinal) + 1);
                    var = var.Substring(0, var.IndexOf(@"'", StringComparison.Ordinal));

                    string context = _line.Remove(_line.Length - 1, 1);
                    context = context.Substring(context.LastIndexOf(@"'", StringComparison.Ordinal) + 1);

                    if (resultData == null)
                        resultData = new Result();

                    // Extract where the missing variable is referenced
                    if (_line.Contains(@" instance "))
                    {
                        // Instance case
                        string instance = _line.Remove(0, _line.IndexOf(@"instance ", StringComparison.Ordinal) + @"instance ".Length).Trim(' ');
                        // The instance runs from 'instance ' up to the first "'s", and the room
                        // from 'in room ' up to ' in inst'.
                        instance = instance.Substring(0, instance.IndexOf(@"'s", StringComparison.Ordinal));

                        string room = _line.Remove(0, _line.IndexOf(@"in room ", StringComparison.Ordinal) + @"in room ".Length).Trim(' ');
                        room = room.Substring(0, room.IndexOf(@" in inst", StringComparison.Ordinal));

                        var roomResource = ResourcesHelper.RetrieveResourceByName(room) as GMRoom;
                        if (roomResource != null)
                        {
                            resultData.resource = roomResource;

                            // Check that the instance actually exists.
                            var instanceResource = ProjectInfo.UserProject?.FindResourceByName(instance) as GMRInstance;
                            if (instanceResource != null)
                                resultData.subresource = instanceResource;
                        }

                        resultData.type = ResultType.Instance;
                        _error.LocalisationCaption = @"CompileError_InstVar";
                        _error.LocalisationArguments = new[] { var, instance, context, room };
                    }
                    else
                    {
                        // Object case
                        string obj = _line.Remove(0, _line.IndexOf(@"referenced in ", StringComparison.Ordinal) + @"referenced in ".Length);
                        // The object name runs from 'referenced in ' up to "'s"; the result points
                        // at the object only when an object of that name exists.
                        obj = obj.Substring(0, obj.IndexOf(@"'s", StringComparison.Ordinal));

                        _error.LocalisationCaption = @"CompileError_ObjVar";
                        _error.LocalisationArguments = new[] { var, obj, context };

                        var objResource = ResourcesHelper.RetrieveResourceByName(obj) as GMObject;
                        if (objResource != null)
                        {
                            resultData.resource = objResource;
                        }

                        resultData.type = ResultType.Object;
                    }

                    resultData.ObjectVariableName = context;
                }
                else if (_line.StartsWith(@"Error : Not expecting "))
                {
                    // Parse command : Error : Not expecting binary (expected real) assigned in room Scenes/tutorial_1/RM_2_Movement_A (id=0) ' controller'.'obj_player'.'walking_direction' (...); (context:
                    _line = _line.Remove(0, @"Error : Not expecting ".Length);
                    // The line is consumed left to right: each piece is cut up to its delimiter
                    // and then removed together with it, so every later IndexOf searches only the
                    // remaining text. The room name, when present, runs up to the next space.
                    string wrongType = _line.Substring(0, _line.IndexOf(@" ", StringComparison.Ordinal));
                    _line = _line.Remove(0, wrongType.Length + 1);
                    string instOrObj = _line.Substring(0, _line.IndexOf(@" assigned in ", StringComparison.Ordinal));
                    _line = _line.Remove(0, instOrObj.Length + @" assigned in ".Length);

                    string room = null;
                    if (_line.StartsWith(@"room "))
                    {
                        _line = _line.Remove(0, @"room ".Length);
                        room = _line.Substring(0, _line.IndexOf(@" ", StringComparison.Ordinal));
                        _line = _line.Remove(0, room.Length + 1);
                    }

                    string objectOrInstName = _line.Substring(0, _line.IndexOf(@"'s variable", StringComparison.Ordinal)).Trim(' ');
                    _line = _line.Remove(0, objectOrInstName.Length + @"'s variable '".Length);

                    string variable = _line.Substring(0, _line.IndexOf(@"' (", StringComparison.Ordinal));
                    // The removed length covers the variable, its closing quote and the '
                    // (expected ' text, so the expected type is what remains up to the next ')'.
                    _line = _line.Remove(0, variable.Length + @"' (expected ".Length);

                    string expectedType = _line.Substring(0, _line.IndexOf(@")", StringComparison.Ordinal));

                    // Both type words are shown through localised enum labels, built by prefixing
                    // the raw word.
                    string tran_wrongType = Language.GetString(@"ListBoxEnum_eObjectPropertyType_" + wrongType);
                    string tran_expectedType = Language.GetString(@"ListBoxEnum_eObjectPropertyType_" + expectedType);

                    if (resultData == null)
                        resultData = new Result();

                    // With a room, the error is shown for an instance in that room; otherwise any
                    // resource of that name is the target and the result type is Object.
                    if (room != null)
                    {
                        _error.LocalisationCaption = @"CompileError_ObjVar_WrongTypeRoom";
                        var roomResource = ResourcesHelper.RetrieveResourceByName(room) as GMRoom;
                        if (roomResource != null)
                        {
                            resultData.resource = roomResource;

                            // Check that the instance actually exists.
                            var instanceResource = ProjectInfo.UserProject?.FindResourceByName(objectOrInstName) as GMRInstance;
                            if (instanceResource != null)
                                resultData.subresource = instanceResource;
                        }

                        resultData.type = ResultType.Instance;
                        _error.LocalisationArguments = new[] { tran_wrongType, instOrObj, room, objectOrInstName, variable, tran_expectedType };
                    }
                    else
                    {
                        // Extract where the incomplete variable is
                        var resource = ResourcesHelper.RetrieveResourceByName(objectOrInstName);
                        if (resource != null)
                        {
                            resultData.resource = resource;
                        }

                        resultData.type = ResultType.Object;
                        _error.LocalisationCaption = @"CompileError_ObjVar_WrongType";
                        _error.LocalisationArguments = new[] { tran_wrongType, instOrObj, objectOrInstName, variable, tran_expectedType };
                    }

                    resultData.ObjectVariableName = variable;
                }
            }

            return resultData;
        }
        #endregion

        #region IDE Events

        /// <summary>
        /// Resets for a new build: collection is re-enabled and the list is emptied without adding
        /// the placeholder, which AddNoErrorsMessage adds later if nothing arrives.
        /// </summary>
        void Clear()
        {
            CompileErrorCheckingActive = true;

            lock (m_errors)
            {
                // Sometimes Clear is called after the project has closed!
                m_errors?.RemoveAllListItems(false);
            }
        }

        /// <summary>
        /// The starts of run, debug and package each clear the list through Clear.
        /// </summary>
        [PluginFunction("clear_on_run", "run_program", "Clear on start of compile")]
        public void ClearOnRun()
        {
            Clear();
        }

        [PluginFunction("clear_on_debug", "debug_program", "Clear on start of compile")]
        public void ClearOnDebug()
        {
            Clear();
        }

        [PluginFunction("clear_on_package", "package_program", "Clear on start of package")]
        public void ClearOnPackage()
        {
            Clear();
        }

        /// <summary>
        /// Closing the project layout shuts the module down, just as closing its window does.
        /// </summary>
        [PluginFunction("close_compile_errors", "close_project_layout", "Close the compiler errors window")]
        public void OnCloseProject()
        {
            Shutdown();
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Acts only for the live instance. It removes the destroy handler before closing so this
        /// method is not re-entered, then unregisters the shortcuts and the preference handler,
        /// deactivates the module and clears Instance so a later Initialise starts fresh. The
        /// static list, queue and prefab ids are left as they are.
        /// </summary>
        private void Shutdown()
        {
            if (Instance != null)
            {
                if (ms_window != null)
                {
                    ms_window.OnDestroyed.Remove(OnWindowDestroyed);
                    ms_window.Close(eWindowCloseReason.UserAction);
                    ms_window = null;
                }

                RemoveShortcuts(m_shortcuts);
                m_shortcuts = null;

                PreferencesManager.OnChange.Remove(OnPreferencesChanged);

                PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                Instance = null;
            }
        }

        /// <summary>
        /// Dispose(bool) only records disposal, and SuppressFinalize stops the finalizer from
        /// running afterwards.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        } 

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
            }
            disposed = true;
        }

        
        ~CompileErrorsModule()
        {
            Dispose(false);
        }

        #endregion

        #region Input
        
        /// <summary>
        /// Logs and returns null when no action is given. Otherwise it wraps the action in a
        /// ModuleShortcut owned by this module, registers it and returns it so it can be
        /// unregistered later.
        /// </summary>
        private Shortcut RegisterShortcut(string hotkeyName, Action action)
        {
            if (action == null)
            {
                Log.WriteLine(eLog.Error, $"Error registering shortcut '{hotkeyName}' in {nameof(CompileErrorsModule)} - Action is required");
                return null;
            }

            var moduleShortcut = new ModuleShortcut(hotkeyName, action, this);
            
            KeyboardShortcutManager.RegisterShortcut(moduleShortcut);
            return moduleShortcut;
        }
        
        #endregion
    }
}
