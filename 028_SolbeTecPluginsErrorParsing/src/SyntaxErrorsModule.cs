/*
 * Collects syntax errors and warnings reported through plugin functions into a per-file dictionary
 * of labels, and shows them as rows in a docked list window. ParserError, ParserWarning, Clear,
 * ClearAll, DocumentPathUpdated and ResourceRemoved change m_errorDictionary and set m_redraw.
 * ProcessErrors runs on each window-manager pre-process pass and, when that flag is set, rebuilds
 * the whole list and drops files whose lists have become empty. Two locks are shared:
 * m_errorDictionary guards the dictionary, and errorLock guards label creation and the list box's
 * rows. The static Instance keeps one live module, and a later Initialise only focuses or raises
 * the existing window before deactivating itself. Dispose undoes the subscriptions made in
 * Initialise and CreateWindow.
 */
using CorePlugins.Attributes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using SolbeTec.Core.Utils;
using static SolbeTec.User.UserPrefs;
using Core.CoreOS.System;
using SolbeTec.TextEditor.Preferences;
using FendaRen.Preferences;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.DnD;
using SolbeTec.Graphics;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Styles;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Resources;
using SolbeTec.TextEditor;
using SolbeTec.Utils;


namespace SolbeTec.Plugins.ErrorParsing
{
    // ------------------------------------
    // --------- SyntaxErrorsModule -------
    // ------------------------------------

    [CorePlugins.Attributes.Module("Syntax Errors", "Deals with syntax errors")]
    public class SyntaxErrorsModule : IProvideIDE, IDisposable, IShortcutContext
    {
        /// <summary>
        /// Preferences holder registered with PreferencesManager; its one text-style property
        /// supplies the font and colour that UpdateLabelFont puts on error labels.
        /// </summary>
        private class OutputWindowSettings
        {
            /// <summary>
            /// Binds TextSettings to the key in TextSettingsPref as a text-style preference;
            /// OnPreferencesChanged matches changed keys against that same string.
            /// </summary>
            [Prefs(TextSettingsPref, "Default Output Window Text Style", "SyntaxErrorsTextSettings", ePrefType.text_style, new object[] { false })]
            public TextStyle TextSettings { get; set; }

            public OutputWindowSettings()
            {
                // Defaults are built from the code editor's output colour and code font settings,
                // and are also published to StyleManager as syntax_errors_default.
                TextSettings = new TextStyle(CodeEditorColours.DefaultOutputColour, CodeEditorColours.DefaultCodeFont, CodeEditorColours.DefaultCodeFontStyle, CodeEditorColours.DefaultCodeFontSize, CodeEditorColours.DefaultCodeFontAA);
                StyleManager.Set<TextStyle>(TextSettings, "syntax_errors_default");
            }

        }

        /// <summary>
        /// Set only on the first-instance path of Initialise; it stays null on an object that
        /// deactivated early.
        /// </summary>
        private ModulePackage m_ide;
        /// <summary>
        /// Guards Dispose(bool) so its cleanup runs at most once.
        /// </summary>
        private bool disposed;

        // gui data
        private TableListBox m_errors;
        /// <summary>
        /// Static, so the window outlives individual module objects; CreateWindow runs only while
        /// it is null, and Dispose nulls it after closing.
        /// </summary>
        private static Window ms_window;

        private ContextMenu m_ContextMenu;

        /// <summary>
        /// Guards label creation and the list box rows. In the shown code m_errorDictionary is
        /// always taken first and errorLock second (ProcessErrors, and ParserError calling
        /// ParseError), and OnPreferencesChanged takes errorLock alone.
        /// </summary>
        private object errorLock = new object();
        /// <summary>
        /// Starts true so the first ProcessErrors pass fills the list, showing the no-errors row
        /// when nothing has been reported; the methods that change the dictionary set it, and
        /// ProcessErrors clears it after a rebuild.
        /// </summary>
        private bool m_redraw = true;
        /// <summary>
        /// Maps a file path to its error labels and also serves as its own lock object. Keys are
        /// normalised by StripProjectPath, except in ResourceRemoved, which only swaps backslashes
        /// for forward slashes. An entry whose list is emptied stays until the next rebuild removes
        /// it.
        /// </summary>
        private Dictionary<string, List<Label>> m_errorDictionary = new Dictionary<string, List<Label>>();

        /// <summary>
        /// Set by the first Initialise that gets past both early returns and cleared in Dispose;
        /// IsActive reads it.
        /// </summary>
        public static SyntaxErrorsModule Instance = null;

        /// <summary>
        /// Command names that the context-menu entries pass on; they match the PluginFunction names
        /// on CopySelectedNodes and SelectAllSelectedNodes.
        /// </summary>
        public const string CMD_COPY = "syntaxerror_copy";
        public const string CMD_SELECTALL = "syntaxerror_selectall";

        /// <summary>
        /// OnPreferencesChanged reacts to any changed preference name that contains this string.
        /// </summary>
        private const string TextSettingsPref = "cloud.General Settings.Output Windows.Syntax Errors";
        /// <summary>
        /// The static initialiser gives defaults, and Initialise and OnPreferencesChanged replace
        /// them with the stored preferences.
        /// </summary>
        private static OutputWindowSettings Settings = new OutputWindowSettings();

        /// <summary>
        /// Holds the shortcuts registered by AddShortcuts so Shutdown can unregister them.
        /// </summary>
        private Shortcut[] m_shortcuts;

        public ModulePackage Package => m_ide;

        public static bool IsActive => Instance != null;

        /// <summary>
        /// Copies the current Settings text style onto a label. An aa value of 1 maps to no
        /// anti-aliasing and any other value to smooth. Only the Italic and Bold styles are mapped,
        /// and every other style gives normal.
        /// </summary>
        private void UpdateLabelFont(Label _label)
        {
            eAntiAliasMode aa = (Settings.TextSettings.aa == 1) ? eAntiAliasMode.NoAntiAlias : eAntiAliasMode.Smooth;
            eFontStyleFlags fontFlags = eFontStyleFlags.Normal;
            if (Settings.TextSettings.style == eFontStyle.Italic)
                fontFlags = eFontStyleFlags.Italic;
            else if (Settings.TextSettings.style == eFontStyle.Bold)
                fontFlags = eFontStyleFlags.Bold;
            _label.SetFont(Settings.TextSettings.name, Settings.TextSettings.size, aa, fontFlags, null, true);
            _label.ContentColour = Settings.TextSettings.colour;
        }

        /// <summary>
        /// Registers OutputWindowSettings with the preferences system; Initialise and
        /// OnPreferencesChanged later read it back with PreferencesManager.Get.
        /// </summary>
        public static void InitialisePreferences()
        {
            PreferencesManager.Register(typeof(OutputWindowSettings));
        }

        public void Initialise(ModulePackage _ide)
        {
            // With Code Editor 2 enabled, the show_diagnostics command is run instead and this
            // object deactivates without setting Instance or subscribing to anything.
            if (IDE.IsCodeEditor2Enabled)
            {
                Command.execute("show_diagnostics");
                PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                return;
            }

            // A live Instance makes this call a re-activation request. The existing window is
            // focused when Params[0] is the string set_focus (case-insensitive), or brought to
            // front when the ShowSyntaxWindow preference is on. Then this new object deactivates
            // itself; null or empty Params skip the focus check.
            if (Instance != null)
            {
                if (ms_window != null)
                {
                    bool setFocus = false;
                    if (_ide.Params?.Length > 0)
                    {
                        string commandStr = _ide.Params[0] as string;
                        if (!string.IsNullOrEmpty(commandStr) && commandStr.Equals("set_focus", StringComparison.OrdinalIgnoreCase))
                        {
                            setFocus = true;
                        }
                    }

                    if (setFocus)
                    {
                        _ide.WindowManager.SetFocus(ms_window, true, false, false);
                    }
                    else if (PreferencesManager.Get<bool>("cloud.General Settings.Compiling.ShowSyntaxWindow"))
                    {
                        _ide.WindowManager.BringWindowToFront(ms_window, false);
                    }
                }
                PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                return;
            }

            Instance = this;

            // Reloads the stored settings and subscribes to preference changes; Dispose removes
            // that handler.
            Settings = PreferencesManager.Get<OutputWindowSettings>();
            PreferencesManager.OnChange.DoEveryTime(OnPreferencesChanged);

            m_ide = _ide;

            // When Params[0] is an XmlNode it is treated as saved layout. RestoreLayout may create
            // the window itself, and the null check below then skips a second creation.
            if (_ide.Params?.Length > 0)
            {
                XmlNode xmlNode = _ide.Params[0] as XmlNode;
                if (xmlNode != null)
                {
                    RestoreLayout(xmlNode);
                }
            }

            // A newly created window is docked into the debug-panel dock under the Diagnostics
            // tab. If FindDockTab finds the tab (it returns -1 when absent), that tab is renamed
            // to the window title and reused.
            if (ms_window == null)
            {
                CreateWindow();

                IDockContainer dock = m_ide.WindowManager.GetDock(eDockContainerType.DEBUG_PANELS);
                int tab = dock.FindDockTab("Diagnostics");
                if (tab == -1)
                {
                    tab = dock.CreateTab(ms_window.LocaliseTitle, "Diagnostics");
                }
                else
                {
                    dock.RenameDockTab(tab, ms_window.LocaliseTitle);
                }
                dock.DockGadget(ms_window, tab, true);
            }

            // Shortcuts and the per-pass hook are registered only on this first-instance path.
            m_shortcuts = AddShortcuts();

            m_registration_ProcessErrors = WindowManager.OnPreProcess.DoEveryTime(ProcessErrors);

            Language.OnLanguageUpdated.DoEveryTime(SyntaxErrors_OnLanguageUpdated);
        }

        /// <summary>
        /// Reloads settings when any changed key contains TextSettingsPref, then restyles every
        /// Label found under each list row. It returns after the first matching key, so one batch
        /// of changes triggers at most one restyle.
        /// </summary>
        private void OnPreferencesChanged(List<string> _changes)
        {
            foreach (string prefChange in _changes)
            {
                if (prefChange.Contains(TextSettingsPref))
                {
                    Settings = PreferencesManager.Get<OutputWindowSettings>();
                    lock (errorLock)
                    {
                        foreach (GUIBase item in m_errors.Items)
                        {
                            List<GUIBase> list = new List<GUIBase>();
                            item.FindGadgets(typeof(Label), list, true, false, false);
                            foreach (GUIBase item2 in list)
                                UpdateLabelFont(item2 as Label);
                        }
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the window from the OutputPanel layout and adds a multi-select, two-way scrolling
        /// list box. It then hooks window destruction, layout saving, document renames, resource
        /// removal and a copy/select-all context menu. If the layout's first item is not a Window,
        /// the module deactivates and none of this setup happens.
        /// </summary>
        private void CreateWindow()
        {
            List<GUIBase> guiLayout = m_ide.WindowManager.CreateLayout("OutputPanel");
            ms_window = guiLayout[0] as Window;
            if (ms_window == null)
            {
                PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                return;
            }

            ms_window.LocaliseTitle = "SyntaxErrors";
            m_errors = new TableListBox();
            m_errors.ScrollPanelFlags = eScrollPanelFlags.Vertical | eScrollPanelFlags.Horizontal | eScrollPanelFlags.EnableSelection;
            m_errors.MultiSelect = true;
            ms_window.AddChildGadget(m_errors, true);

            m_ide.WindowManager.AddWindow(ms_window);
            ms_window.OnDestroyed.DoEveryTime(OnWindowDestroyed);
            // SaveLayout writes the window geometry for the project layout under the
            // show_syntax_errors entry.
            ProjectLayout.RegisterForSave(ms_window, this, SaveLayout, "show_syntax_errors");

            DocumentHelper.OnDocumentPathUpdated.DoEveryTime(DocumentPathUpdated);

            if (ProjectManager.Current != null)
            {
                ProjectManager.Current.OnResourceRemoved += ResourceRemoved;
            }
            else
            {
                // if current project is null, wait until project is loaded
                IDE.OnProjectLoaded.DoOnce(delegate (IDE.ProjectLoadedMessage projectLoadedMessage)
                {
                    if (ProjectManager.Current != null)
                        ProjectManager.Current.OnResourceRemoved += ResourceRemoved;
                });
            }

            m_ContextMenu = new ContextMenu();
            MenuEntry copyOption = m_ContextMenu.AddLocalisedEntry("TextEditor_Copy", null, "Copy", null);
            copyOption.ThrowCommandToOwner = true;
            copyOption.ClickCommand = CMD_COPY;
            MenuEntry selectAllOption = m_ContextMenu.AddLocalisedEntry("TextEditor_SelectAll", null, "Select All", null);
            selectAllOption.ThrowCommandToOwner = true;
            selectAllOption.ClickCommand = CMD_SELECTALL;
            m_errors.ContextMenu = m_ContextMenu;

            if (TextEditorManager.CodeDef != null)
                TextEditorManager.CodeDef.RequestBuildReferences();
        }

        /// <summary>
        /// Each shortcut is registered through s, which returns null when its action is missing;
        /// those nulls are removed so RemoveShortcuts only sees real registrations.
        /// </summary>
        private Shortcut[] AddShortcuts()
        {
            List<Shortcut> result = new List<Shortcut>
            {
                s("Copy", CopySelectedNodes),
                s("Select All", SelectAllSelectedNodes)
            };

            result.RemoveAll(shortcut => (shortcut == null));
            return result.ToArray();
        }

        /// <summary>
        /// A null array does nothing; a failed unregister is logged and the loop carries on with
        /// the rest.
        /// </summary>
        private void RemoveShortcuts(Shortcut[] shortcuts)
        {
            if (shortcuts == null) return;
            foreach (Shortcut shortcut in shortcuts)
            {
                if (!KeyboardShortcutManager.UnregisterShortcut(shortcut))
                {
                    Log.WriteLine(eLog.Error, "Error removing shortcut from SyntaxErrorsModule");
                }
            }
        }

        [PluginFunction("syntaxerror_copy", "", "Copy all selected nodes", "command")]
        public void CopySelectedNodes()
        {
            string copiedText = "";
            foreach (GUIBase node in m_errors.GadgetSelections)
            {
                Label label = node.Gadgets[0].Gadgets[0] as Label;
                copiedText += label.Caption + "\n";
            }
            SystemClipboard.SetText(copiedText);
        }

        [PluginFunction("syntaxerror_selectall", "", "Select allnodes", "command")]
        public void SelectAllSelectedNodes()
        {
            for (int i = 0; i < m_errors.ItemCount; ++i)
                if (!m_errors.GadgetSelections.Contains(m_errors.Items[i]))
                    m_errors.SelectListItem(i, false);
        }

        /// <summary>
        /// Closing the window runs Shutdown, which deactivates the module.
        /// </summary>
        private void OnWindowDestroyed(GUIBase _g)
        {
            Shutdown();
        }

        /// <summary>
        /// Stores the window's geometry in the layout XML under the name Window; RestoreLayout
        /// loads the same name.
        /// </summary>
        private void SaveLayout(XmlDocument _xmlDoc, XmlElement _layoutNode)
        {
            WindowInfo info = new WindowInfo(ms_window, "Window");
            info.SaveLayout(_xmlDoc, _layoutNode);
        }

        /// <summary>
        /// When the saved XML loads, it creates the window if needed and applies the saved position
        /// and size. The dock state is restored even when nothing was loaded.
        /// </summary>
        private void RestoreLayout(XmlNode xmlNode)
        {
            WindowInfo info = new WindowInfo("Window");
            if (info.LoadLayout(xmlNode) != null)
            {
                if (ms_window == null)
                {
                    CreateWindow();
                }
                ms_window.Left = info.left;
                ms_window.Top = info.top;
                ms_window.Width = info.width;
                ms_window.Height = info.height;
            }

            m_ide.RestoreDockState(ms_window);
        }

        /// <summary>
        /// Rebuilds the list from scratch: it clears every row, then adds one row per label in
        /// dictionary order. Keys with empty lists are collected and deleted only after the loop,
        /// because the dictionary cannot change while it is being enumerated. If no keys remain,
        /// one localised no-errors row is shown instead.
        /// </summary>
        private void ProcessErrors(TimeSpan _dt)
        {
            if (ms_window == null)
            {
                return;
            }

            lock (m_errorDictionary)
            {
                if (m_redraw)
                {
                    lock (errorLock)
                    {
                        m_errors.RemoveAllListItems();

                        List<string> reset = new List<string>();
                        foreach (KeyValuePair<string, List<Label>> kv in m_errorDictionary)
                        {
                            List<Label> errors = kv.Value;
                            foreach (Label row in errors)
                            {
                                // Each row has a single star-sized column holding the stored label
                                // itself, so the label objects are reused across rebuilds.
                                GUIBase rowOutput = m_errors.AddRow(new GUIBase[] { row }, new GridLayout[] { new GridLayout(100, eGridLayoutMode.Star) });
                                // The handler captures row, so a double-click opens the
                                // SearchReplace.Result kept in that row's own Tag.
                                rowOutput.OnMouseLeftDoubleClick.DoEveryTime(delegate
                                {
                                    SearchReplace.Open(row.Tag as SearchReplace.Result);
                                });
                            }
                            if (errors.Count == 0)
                            {
                                reset.Add(kv.Key);
                            }
                        }

                        foreach (string remove in reset)
                        {
                            m_errorDictionary.Remove(remove);
                        }

                        if (m_errorDictionary.Count == 0)
                        {
                            Label noErrors = new Label();
                            noErrors.LocalisationCaption = "SyntaxErrors_NoErrors";
                            UpdateLabelFont(noErrors);
                            m_errors.AddRow(new GUIBase[] { noErrors }, new GridLayout[] { new GridLayout(100, eGridLayoutMode.Star) });
                        }
                        m_errors.UpdateRowColouring();
                    }

                    m_redraw = false;
                }
            }
        }

        public void DocumentPathUpdated(string _previousFile, string _newFile)
        {
            List<Label> indices;
            string key = CommonErrorParsing.StripProjectPath(_previousFile);
            lock (m_errorDictionary)
            {
                if (!m_errorDictionary.TryGetValue(key, out indices))
                {
                    indices = new List<Label>();
                }

                m_errorDictionary.Remove(key);
            }

            foreach (Label preserve in indices)
            {
                SearchReplace.Result result = preserve.Tag as SearchReplace.Result;
                ParserError(_newFile, result.resource?.name, result.lineNum + 1, result.charNum + 1, result.context, result.args, result.DnDHash, result.DnDName);
            }
        }

        /// <summary>
        /// Drops the errors of each script file associated with a removed resource. A stored key is
        /// removed only when it equals the path with backslashes turned into forward slashes.
        /// m_redraw is set only when the resource had associated files.
        /// </summary>
        public void ResourceRemoved(ResourceBase _resourceId)
        {
            IDEResourceAdapter adapter = _resourceId?.adapter<IDEResourceAdapter>();
            if (adapter != null)
            {
                List<string> associated = adapter.GetAssociatedScriptFiles();
                if (associated != null && associated.Count > 0)
                {
                    lock (m_errorDictionary)
                    {
                        foreach (string file in associated)
                        {
                            string updatePath = file.Replace("\\", "/");

                            m_errorDictionary.Remove(updatePath);
                        }
                    }
                    m_redraw = true;
                }
            }
        }

        [PluginFunction("yy_parse_syntax_error", "syntax_error", "Syntax Error with Current File", "function")]
        public void ParserError(string _filename, string _resName, int _line, int _column, string _message, string[] _args, string _dndHash, string _dndName)
        {
            try
            {
                _filename = CommonErrorParsing.StripProjectPath(_filename);

                SearchReplace.Result searchJump = CommonErrorParsing.ParseSyntaxError(_filename, _resName, _line, _column, _message, _args);
                if (searchJump == null)
                {
                    return;
                }

                searchJump.DnDHash = _dndHash;
                searchJump.DnDName = _dndName;

                lock (m_errorDictionary)
                {
                    if (!m_errorDictionary.TryGetValue(_filename, out var errors))
                    {
                        errors = new List<Label>();
                    }
                    errors.AddRange(ParseError(searchJump));
                    // Writing back stores a newly created list; for an existing list it reassigns
                    // the same object.
                    m_errorDictionary[_filename] = errors;
                    m_redraw = true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(eLog.Error, "ParserError exception:{0}", ex.Message);
            }
        }

        [PluginFunction("yy_parse_syntax_warning", "syntax_warning", "Syntax Warning with Current File", "function")]
        public void ParserWarning(string _filename, string _resName, int _line, int _column, string _message, string[] _args, string _dndHash, string _dndName)
        {

            _filename = CommonErrorParsing.StripProjectPath(_filename);

            SearchReplace.Result searchJump = CommonErrorParsing.ParseSyntaxError(_filename, _resName, _line, _column, _message, _args);
            if (searchJump == null)
            {
                return;
            }

            searchJump.DnDHash = _dndHash;
            searchJump.DnDName = _dndName;

            lock (m_errorDictionary)
            {
                if (!m_errorDictionary.TryGetValue(_filename, out var errors))
                {
                    errors = new List<Label>();
                }
                errors.AddRange(ParseError(searchJump));
                m_errorDictionary[_filename] = errors;
                m_redraw = true;
            }

        }

        /// <summary>
        /// Wraps one Result in a single styled Label and returns a list holding only that label.
        /// The Tag keeps the Result for double-click navigation, caption refresh, renames and copy.
        /// </summary>
        public List<Label> ParseError(SearchReplace.Result _result)
        {
            List<Label> errors = new List<Label>();
            lock (errorLock)
            {
                Label error = new Label(_result.name);
                error.StyleName = "basic_label";
                error.Tag = _result;
                UpdateErrorCaption(error, _result);
                UpdateLabelFont(error);
                errors.Add(error);
            }

            return errors;
        }

        /// <summary>
        /// Builds the caption from the localised context string, formatted with args when present.
        /// When DnDHash is set, that text is wrapped by ParserError_GMLVisual with the DnD display
        /// name. The result is then put into SyntaxError_Info with the name and one-based position;
        /// lineNum 9 and charNum 2 show as 10 and 3. A null result leaves the caption unchanged.
        /// </summary>
        public void UpdateErrorCaption(Label _error, SearchReplace.Result _result)
        {
            if (_result != null)
            {
                string msg = Language.GetString(_result.context);
                if (_result.args != null)
                    msg = string.Format(msg, _result.args);
                if (!string.IsNullOrEmpty(_result.DnDHash))
                    msg = Language.GetString("ParserError_GMLVisual", msg, DnDManager.GetLocalisedDisplayName(_result.DnDName));

                _error.Caption = string.Format(Language.GetString("SyntaxError_Info"), _result.name, _result.lineNum + 1, _result.charNum + 1, msg);
            }
        }

        [PluginFunction("yy_clear_syntax_errors", "clear_syntax_errors", "Clear Syntax Errors", "function")]
        public void Clear(string _script)
        {
            _script = CommonErrorParsing.StripProjectPath(_script);
            lock (m_errorDictionary)
            {
                if (m_errorDictionary.TryGetValue(_script, out var indices))
                {
                    indices.Clear();
                    m_errorDictionary[_script] = indices;
                    m_redraw = true;
                }
            }
        }

        [PluginFunction("yy_clear_all_syntax_errors", "clear_all_syntax_errors", "Clear Syntax Errors", "function")]
        public void ClearAll()
        {
            lock (m_errorDictionary)
            {
                foreach (KeyValuePair<string, List<Label>> kv in m_errorDictionary)
                {
                    kv.Value.Clear();
                }
            }
            m_redraw = true;
        }

        [PluginFunction("close_syntax_errors", "close_project_layout", "Close the syntax errors window", "function")]
        public void OnCloseProject()
        {
            Shutdown();
        }

        /// <summary>
        /// Re-localises existing captions while the window exists. Each stored Result's script,
        /// position, context and args are parsed again, with positions shifted back to one-based.
        /// The DnD values are copied across before the caption is rebuilt. The label's Tag keeps
        /// the old Result.
        /// </summary>
        protected void SyntaxErrors_OnLanguageUpdated()
        {
            if (ms_window != null)
            {
                lock (m_errorDictionary)
                {
                    foreach (KeyValuePair<string, List<Label>> kv in m_errorDictionary)
                    {
                        foreach (Label error in kv.Value)
                        {
                            if (error.Tag is SearchReplace.Result result)
                            {
                                SearchReplace.Result newResult = CommonErrorParsing.ParseSyntaxError(result.script, result.resource?.name,
                                    result.lineNum + 1, result.charNum + 1, result.context, result.args);
                                newResult.DnDHash = result.DnDHash;
                                newResult.DnDName = result.DnDName;
                                UpdateErrorCaption(error, newResult);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unregisters the shortcuts, then asks the resource editor manager to deactivate this
        /// module.
        /// </summary>
        public void Shutdown()
        {
            RemoveShortcuts(m_shortcuts);
            m_shortcuts = null;
            RemoveShortcuts(m_shortcuts);
            m_shortcuts = null;

            PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);

        }

        /// <summary>
        /// Runs cleanup once and suppresses the finalizer, whose Dispose(false) call only sets the
        /// flag.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Managed cleanup runs only for the object that is still Instance. A deactivated duplicate
        /// just marks itself disposed and leaves the shared static window and subscriptions in
        /// place.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing && Instance == this)
                {
                    Instance = null;

                    DocumentHelper.OnDocumentPathUpdated.Remove(DocumentPathUpdated);
                    if (ProjectManager.Current != null)
                    {
                        ProjectManager.Current.OnResourceRemoved -= ResourceRemoved;
                    }
                    Language.OnLanguageUpdated.Remove(SyntaxErrors_OnLanguageUpdated);

                    PreferencesManager.OnChange.Remove(OnPreferencesChanged);

                    if (ms_window != null)
                    {
                        m_registration_ProcessErrors?.Remove();

                        // OnWindowDestroyed is detached before Close, so closing here does not
                        // re-enter Shutdown.
                        ms_window.OnDestroyed.Remove(OnWindowDestroyed);
                        ms_window.Close(eWindowCloseReason.UserAction);
                        ms_window = null;
                    }
                }

                disposed = true;
            }
        }

        ~SyntaxErrorsModule()
        {
            Dispose(false);
        }

        /// <summary>
        /// Creates and registers a ModuleShortcut owned by this module for the named hotkey; a null
        /// action is logged and gives null.
        /// </summary>
        private Shortcut s(string hotkeyName, Action action)
        {
            if (action == null)
            {
                Log.WriteLine(eLog.Error, $"Error registering shortcut '{hotkeyName}' in {nameof(SyntaxErrorsModule)} - Action is required");
                return null;
            }

            ModuleShortcut shortcut = new ModuleShortcut(hotkeyName, action, this);
            KeyboardShortcutManager.RegisterShortcut(shortcut);

            return shortcut;
        }

        /// <summary>
        /// Handle from subscribing ProcessErrors to WindowManager.OnPreProcess; Dispose removes the
        /// subscription through it.
        /// </summary>
        private SystemWeakEventRegistration<PreProcessEvent> m_registration_ProcessErrors;
    }

}
