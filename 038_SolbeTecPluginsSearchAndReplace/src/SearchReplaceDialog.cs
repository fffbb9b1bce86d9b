/*
 * Runs a search and replace across the project's resources through a window built from the
 * "SearchReplace" layout. Its buttons, option checkboxes and category filters feed
 * SearchReplace.Search or ReplaceAll, and those report hits back through callbacks, one batch at a
 * time. The batches pile up in m_SearchList. m_CurrentFile and m_CurrentIndex act as a two-level
 * cursor into that list: Find Next and Find Previous move it, and at either end a confirm dialog
 * offers to wrap round. Opening or replacing the hit under the cursor goes through one of two
 * editor paths, chosen by TextEditorPanel.IsEnabled. A single replace edits the document, shifts
 * the later hits on the same line and drops the replaced hit from the list. Most of the state is
 * static and so shared by every instance; changing the term or an option resets the list on the
 * next command.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using CorePlugins.Attributes;

using Core.CoreOS.Input;

using SolbeTec.Core.Utils;
using SolbeTec.Plugins.CodeEditor2;
using SolbeTec.Plugins.CodeEditor2.Buffer;
using SolbeTec.Plugins.CodeEditor2.GUI;
using SolbeTec.Plugins.CodeEditor2.Model;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.FileAPI;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Resources;
using SolbeTec.User;
using SolbeTec.TextEditor;
using SolbeTec.Utils;

using FendaRen;
using SolbeTec.GUI.Styles;

// ====================================================================
namespace SolbeTec.Plugins.SearchAndReplace
{
    // ====================================================================
    // SearchReplaceDialog

    [Module("Search and Replace", "Allows you to search and replace throughout the project")]
    public class SearchReplaceDialog : IProvideIDE, System.IDisposable, IShortcutContext
    {
        // ----------------------------------------------------------------
        private enum CurrentCommand
        {
            /// <summary>
            /// Records which operation started the running search, so that OnSearchCompleted knows
            /// whether to reparse the modified files and write the completion line; IDLE makes
            /// completion a no-op.
            /// </summary>
            SEARCH,
            REPLACE,
            REPLACE_ALL,
            IDLE
        }
        // ---------------------------------------------------
        private static Window m_Window = null;
        /// <summary>
        /// The wrap-round prompt from LoopResults is kept here so that a second prompt closes the
        /// first before it opens; it is cleared when the dialog begins to close.
        /// </summary>
        private static ConfirmDialog m_EndOfResultsDialog = null;
        /// <summary>
        /// The pending Replace All confirmation, kept so that a second click closes the first
        /// dialog; the dialog's own result callback sets it back to null.
        /// </summary>
        private static ConfirmDialog m_ReplaceAllConfirmDialog = null;
        /// <summary>
        /// Set when the first hit of an incremental search has been opened, so that later hit
        /// batches are only stored and not opened; ResetSearchList and the first search in
        /// OnReplaceSelected clear it.
        /// </summary>
        private static bool m_HasOpened = false;
        /// <summary>
        /// The comboboxes hold the history dropdowns, while the text boxes below are their display
        /// gadgets, where the search and replacement text is actually typed.
        /// </summary>
        private static ComboBox m_SearchCombobox = null;
        private static ComboBox m_ReplaceCombobox = null;
        private static TextBox m_SearchTextbox = null;
        private static TextBox m_ReplaceTextbox = null;
        /// <summary>
        /// The three option checkboxes; ResetSearchList copies their states into the m_last fields,
        /// so CheckSearchTermChange can tell when an option changed since the last search.
        /// </summary>
        private static CheckBox m_CaseSensitive = null;
        private static CheckBox m_WholeWord = null;
        private static CheckBox m_IgnoreComments = null;
        /// <summary>
        /// Bit flags for the resource categories to search. CreateWindow sets them to the full set,
        /// and each filter checkbox sets or clears its own bit through ApplyFilter.
        /// </summary>
        private static SearchReplace.Category m_SearchCategories = SearchReplace.Category.CATEGORY_NONE;

        /// <summary>
        /// Starts as IDLE; each search or replace command sets it, and OnSearchCompleted returns it
        /// to IDLE.
        /// </summary>
        private static CurrentCommand m_Command = CurrentCommand.IDLE;
        private static List< IFileRequest > m_requests = new List< IFileRequest >();
        /// <summary>
        /// The term that the current m_SearchList belongs to. Any key-up in the search box empties
        /// it, so the next command sees a mismatch in CheckSearchTermChange and resets the list;
        /// for example, typing "fo" then "o" leaves "" here until a search copies "foo" in.
        /// </summary>
        private static string m_LastSearchString = "";
        /// <summary>
        /// Index of the batch within m_SearchList that the cursor is in; it can go to -1 while a
        /// backwards wrap prompt is open, or equal the count when stepping past the end.
        /// </summary>
        private static int m_CurrentFile = 0;
        /// <summary>
        /// Index of the hit within the current batch. -1 means "before the first hit": the open
        /// methods treat it as 0, and OnFindNext steps from it to 0.
        /// </summary>
        private static int m_CurrentIndex = -1;
        /// <summary>
        /// Pixel position of the window, captured when it begins to close and reapplied when
        /// CreateWindow builds a new one; null leaves the layout's own position in place.
        /// </summary>
        private static point m_lastPosition = null;
        /// <summary>
        /// Per-instance copies of the option states at the last reset, compared against the
        /// checkboxes by CheckSearchTermChange.
        /// </summary>
        private bool m_lastWholeWord = false;
        private bool m_lastCaseSensitive = false;
        private bool m_lastIgnoreComments = false;
        /// <summary>
        /// Static, unlike the other buttons, because the static CheckReadOnlyResult deactivates it
        /// when the current hit is read-only.
        /// </summary>
        private static Button m_replaceSelectedButton = null;
        private Button m_findNextButton = null;
        private Button m_findAllButton = null;
        private Button m_findPreviousButton = null;
        private Button m_replaceAllButton = null;
        private Button m_stopSearchButton = null;
        /// <summary>
        /// The global Next and Previous shortcuts; they are registered in CreateWindow and
        /// unregistered when the window begins to close.
        /// </summary>
        private IReadOnlyList<Shortcut> shortcuts = null;
        /// <summary>
        /// The module-scoped Cancel shortcut returned by AddShortcuts; it is unregistered in
        /// OnDestroyed.
        /// </summary>
        private Shortcut[] m_shortcuts = null;

        // ---------------------------------------------------
        private static List< List< SearchReplace.Result > > m_SearchList = new List< List< SearchReplace.Result > >();

        // ----------------------------------------------------------------
        public ModulePackage Package { get { return m_ide; } }

        ModulePackage m_ide = null;

        #region Disposing
        /// <summary>
        /// Only records that disposal happened; both the explicit Dispose path and the finalizer
        /// path end in the same flag.
        /// </summary>
        protected bool disposed = false;
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        /// <summary>
        /// The disposing argument makes no difference here; the flag is set once and later calls do
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // check if we been disposed
            if (!this.disposed)
            {
                disposed = true;
            }
        }

        ~SearchReplaceDialog()
        {
            Dispose(false);
        }
        #endregion

        // ----------------------------------------------------------------
        public void Initialise(ModulePackage _ide)
        {
            // Returns before anything is stored while the project is still loading, so m_ide keeps
            // whatever it held before.
            if (!IDE.IsProjectLoadingComplete) return;
            m_ide = _ide;

            // Test if there's some text already selected which we can drop into the search...
            string selection = "";
            if (m_ide.WindowManager != null)
            {
                // Walks from the focused gadget up through its parents, so that focus inside an
                // editor's child gadget still finds the editor. The first gadget that is one of
                // the three known text types supplies the selection and ends the walk.
                for (var focussed = m_ide.WindowManager.ActiveGadget; focussed != null; focussed = focussed.parent)
                {
                    var textEditorPanel = focussed as SolbeTec.GUI.Gadgets.TextEditor.TextEditorPanel;
                    if (textEditorPanel != null)
                    {
                        // An old-style panel without a document view ends the walk with no
                        // selection, rather than going on up to the parents.
                        if (textEditorPanel.DocumentView == null) { break; }
                        selection = textEditorPanel.DocumentView.GetSelectedText();
                        break;
                    }

                    var textEditor2Panel = focussed as CodeEditor2.GUI.TextEditorPanel;
                    if (textEditor2Panel != null)
                    {
                        selection = textEditor2Panel.Selection.GetSelectionText();
                        break;
                    }

                    var textbox = focussed as TextBox;
                    if (textbox != null)
                    {
                        selection = textbox.GetSelectedText();
                        break;
                    }
                }
            }

            // Check if we're here to receive params from a project layout load:
            if (m_ide.Params != null && m_ide.Params.Length > 0)
            {
                if (m_ide.Params[0] is XmlNode)
                {
                    LoadProjectLayout(m_ide.Params[0] as XmlNode);
                }
                else if (m_ide.Params[0] is string)
                {
                    SearchOnceOnly();
                }
            }
            else
            {
                // When the window already exists it is panned into view, and the search text is
                // focused and fully selected, so that typing replaces the old term.
                if (m_Window == null) // if it doesn't exist - create it!
                {
                    CreateWindow();
                    m_shortcuts = AddShortcuts();
                }
                else
                {
                    if (m_ide.WindowManager != null)
                    {
                        m_ide.WindowManager.PanToGadget(m_Window);
                    }

                    if (m_SearchTextbox != null)
                    {
                        m_ide.WindowManager.SetFocus(m_SearchTextbox);
                        m_SearchTextbox.SelectAll();
                    }
                    PluginManager.ResourceEditorManager.DeactivateModule(this.GetType(), this);
                }
            }

            // Runs after the window is made or found, so the editor selection found above can fill
            // the search box; only the first line is used, so "foo\nbar" puts "foo".
            if (!string.IsNullOrEmpty(selection) && m_Window != null && m_SearchTextbox != null)
            {
                m_SearchTextbox.Text = selection.Split('\n')[0]; // First line only
                m_SearchTextbox.SelectAll();
            }
        }

        // ----------------------------------------------------------------
        private void OnSearchHistoryUpdated(bool _bReplaceHistory)
        {
            // History events can arrive after the window is gone, so a destroyed window is
            // ignored. The flag picks which of the two combos to refill.
            if (m_Window != null && !m_Window.Destroyed)
            {
                if (_bReplaceHistory)
                {
                    if (m_ReplaceCombobox != null)
                    {
                        PopulateSearchHistory(m_ReplaceCombobox, SearchReplace.GetReplaceHistoryItems());
                    }
                }
                else if (m_SearchCombobox != null)
                {
                    PopulateSearchHistory(m_SearchCombobox, SearchReplace.GetSearchHistoryItems());
                }
            }
        }

        /// <summary>
        /// Rebuilds the dropdown from scratch: all items are removed first, then one label is added
        /// for each history string, in the order given.
        /// </summary>
        private void PopulateSearchHistory(ComboBox cb, List<string> _items)
        {
            if (cb != null)
            {
                cb.RemoveAllItems(false);
                foreach (string cur in _items)
                {
                    Label newLabel = new Label(cur);
                    cb.AddItem(newLabel);
                }
            }
        }

        // Called when the SearchReplace panel is opening for one operation only, not after that
        private void SearchOnceOnly()
        {
            // Param slots: [0] search text, [1] case sensitive, [2] whole word, [3] ignore
            // comments, [4] completion callback. A slot that is missing or of the wrong type falls
            // back to false or null.
            string searchText = m_ide.Params[0] as string;
            if(searchText == null)
            {
                return;
            }
            bool caseSensitive = false;
            if((m_ide.Params.Length > 1) && (m_ide.Params[1] is bool))
            {
                caseSensitive = (bool)m_ide.Params[1];
            }
            bool wholeWord = false;
            if ((m_ide.Params.Length > 2) && (m_ide.Params[2] is bool))
            {
                wholeWord = (bool)m_ide.Params[2];
            }
            bool ignoreComments = false;
            if ((m_ide.Params.Length > 3) && (m_ide.Params[3] is bool))
            {
                ignoreComments = (bool)m_ide.Params[3];
            }
            System.Action callback = null;
            if((m_ide.Params.Length > 4) && (m_ide.Params[4] is System.Action))
            {
                callback = (System.Action)m_ide.Params[4];
            }

            // A fixed category set that leaves out sequences and ignores the user's filter
            // checkboxes, since this path runs without the window.
            SearchReplace.Category sp = SearchReplace.Category.CATEGORY_SCRIPTS
                                      | SearchReplace.Category.CATEGORY_OBJECTS
                                      | SearchReplace.Category.CATEGORY_SHADERS
                                      | SearchReplace.Category.CATEGORY_TIMELINES
                                      | SearchReplace.Category.CATEGORY_ROOMS
                                      | SearchReplace.Category.CATEGORY_NOTES;

            // In the grid script search, we need to close the search and replace dialog...
            System.Action onComplete = () =>
            {
                if (callback != null)
                {
                    callback();
                }
                PluginManager.ResourceEditorManager.DeactivateModule(this.GetType(), this);
            };

            // Open the output panel
            Command.execute("open_search_output_panel");

            // Hits are not stored in m_SearchList here (the hit callback is null) and m_Command is
            // left as it was, so only the output panel shows results.
            StudioConsole.Clear(eOutputStream.SearchAndReplace);
            SearchReplace.SearchParams searchParams = new SearchReplace.SearchParams(searchText, caseSensitive, wholeWord, ignoreComments, null);
            SearchReplace.Search(sp, searchParams,
                null, // No callback for search hit
                (List<string> _modifiedFiles) => // callback for search complete
                {
                    onComplete();
                });
        }

        // ----------------------------------------------------------------
        private void CreateWindow()
        {
            if (m_Window == null)
            {
                // The first gadget of the "SearchReplace" layout must be the window. If the layout
                // is missing, or its first item is not a Window, nothing else in this method runs.
                List<IGadget> layout = m_ide.WindowManager.CreateLayout("SearchReplace");
                if (layout != null)
                {
                    m_Window = layout[0] as Window;
                }
                if (m_Window != null)
                {
                    m_ide.WindowManager.AddWindow(m_Window, false, false);

                    // Each button is looked up by name, and its handler is attached with
                    // DoEveryTime so that it fires on every click; a button missing from the
                    // layout just gets no handler.
                    m_findAllButton = m_Window.FindGadget<Button>("FindAllButton", true);
                    if (m_findAllButton != null)
                    {
                        m_findAllButton.OnButtonClick.DoEveryTime(OnFindAll);
                    }
                    m_findNextButton = m_Window.FindGadget<Button>("FindNextButton", true);
                    if (m_findNextButton != null)
                    {
                        m_findNextButton.OnButtonClick.DoEveryTime(OnFindNext);
                    }
                    m_findPreviousButton = m_Window.FindGadget<Button>("FindPreviousButton", true);
                    if (m_findPreviousButton != null)
                    {
                        m_findPreviousButton.OnButtonClick.DoEveryTime(OnFindPrevious);
                    }
                    m_replaceAllButton = m_Window.FindGadget<Button>("ReplaceAllButton", true);
                    if (m_replaceAllButton != null)
                    {
                        m_replaceAllButton.OnButtonClick.DoEveryTime(OnReplaceAll);
                    }
                    m_replaceSelectedButton = m_Window.FindGadget<Button>("ReplaceSelectedButton", true);
                    if (m_replaceSelectedButton != null)
                    {
                        m_replaceSelectedButton.OnButtonClick.DoEveryTime(OnReplaceSelected);
                    }
                    m_stopSearchButton = m_Window.FindGadget<Button>("StopSearchButton", true);
                    if (m_stopSearchButton != null)
                    {
                        m_stopSearchButton.OnButtonClick.DoEveryTime(OnStopSearch);
                    }

                    // The typed text lives in each combobox's display gadget; both text boxes are
                    // taken from their combos before the history lists are filled.
                    m_SearchCombobox = m_Window.FindGadget<ComboBox>("SearchTextbox", true);
                    m_SearchTextbox = m_SearchCombobox.DisplayGadget as TextBox;
                    m_SearchTextbox.OverrideFlowIndex = 1;
                    m_SearchTextbox.EscapeClearText = true;

                    m_ReplaceCombobox = m_Window.FindGadget<ComboBox>("ReplaceTextbox", true);
                    m_ReplaceTextbox = m_ReplaceCombobox.DisplayGadget as TextBox;
                    m_ReplaceTextbox.OverrideFlowIndex = 2;
                    m_ReplaceTextbox.EscapeClearText = true;

                    PopulateSearchHistory(m_SearchCombobox, SearchReplace.GetSearchHistoryItems());
                    PopulateSearchHistory(m_ReplaceCombobox, SearchReplace.GetReplaceHistoryItems());

                    // Keeps the dropdowns in step with history changes made anywhere; OnDestroyed
                    // removes this handler.
                    SearchReplace.OnSearchHistoryUpdated.DoEveryTime(OnSearchHistoryUpdated);

                    m_CaseSensitive = m_Window.FindGadget<CheckBox>("CaseSensitiveCheck", true);
                    m_WholeWord = m_Window.FindGadget<CheckBox>("WholeWordCheck", true);
                    m_IgnoreComments = m_Window.FindGadget<CheckBox>("IgnoreCommentsCheck", true);

                    //Always set focus on the Search textbox a tiny bit later, otherwise it will get lost / not set at all
                    //sometimes (because of it's DefaultFocus property maybe?)
                    WindowManager.OnPostLayout.DoOnce(()=> 
                    {
                        // The inner DoOnce is registered during the first post-layout pass, so
                        // focus is set on the pass after that.
                        WindowManager.OnPostLayout.DoOnce(()=> 
                        {
                            m_ide.WindowManager.SetFocus(m_SearchTextbox);
                        }); 
                    });

                    // Any key released in the search box marks the stored results as stale by
                    // emptying the last term.
                    WeakEvent<KeyUpEvent> OnKeyUp = m_SearchTextbox.OnKeyUp;
                    OnKeyUp.DoEveryTime((_key, _scanCode) =>
                    {
                        m_LastSearchString = "";
                    });

                    // OnDestroyed clears the static window and the listeners, so the next
                    // Initialise builds a fresh window.
                    m_Window.OnDestroyed.DoEveryTime(OnDestroyed);
                    // Registers the window for project layout saving under the
                    // "open_search_replace" command, with SaveProjectLayout writing its entry.
                    UserPrefs.ProjectLayout.RegisterForSave(m_Window, this, SaveProjectLayout, "open_search_replace");

                    // Search categories to search through:
                    m_SearchCategories = CalculateSearchCategories();

                    // Initial position
                    if (m_lastPosition != null)
                    {
                        // Reapplies the position saved by the last close, in pixels, overriding
                        // the layout's own placement.
                        m_Window.Left = new GUIMeasurement(m_lastPosition.x, eGUIMeasurementMode.Pixels);
                        m_Window.Top = new GUIMeasurement(m_lastPosition.y, eGUIMeasurementMode.Pixels);
                    }

                    // Saves the position before the window goes, unregisters the global shortcuts
                    // and swaps in an empty list, so that a later removal finds nothing to
                    // unregister.
                    m_Window.OnCloseBegin.DoEveryTime(() =>
                    {
                        m_lastPosition = new point(m_Window.Left.ToPixels(m_Window), m_Window.Top.ToPixels(m_Window));
                        RemoveShortcuts(shortcuts);
                        shortcuts = new List<Shortcut>();
                    });
                    // Matches the buttons to the current search state before subscribing, since a
                    // search may already be running.
                    UpdateUIState();

                    SearchReplace.OnSearchStateChanged.DoEveryTime(OnSearchStateChanged);

                    AddFilterOptions();

                    // The global shortcuts are created and registered only here, after the window
                    // is wired.
                    shortcuts = CreateShortcuts();
                    shortcuts.ForEach(KeyboardShortcutManager.RegisterShortcut);
                }
            }
        }

        // ----------------------------------------------------------------
        public static void OnResetProjectLayout()
        {
            // Forgets the saved position, so the next window uses the layout's default placement.
            m_lastPosition = null;
        }

        // ----------------------------------------------------------------
        private Shortcut[] AddShortcuts()
        {
            // CreateModuleShortcut already registers each shortcut, so this only collects them; a
            // null from a failed registration is dropped from the returned array.
            var shortcuts = new List<Shortcut>
            {
                CreateModuleShortcut("Cancel", Shortcut_Escape)
            };

            shortcuts.RemoveAll(shortcut => shortcut == null);
            return shortcuts.ToArray();
        }

        // ----------------------------------------------------------------
        private Shortcut CreateModuleShortcut(string hotkeyName, System.Action action)
        {
            // Without an action nothing is registered; the error is logged and null is returned
            // for the caller to drop.
            if (action == null)
            {
                Log.WriteLine(eLog.Error, $"Error registering shortcut '{hotkeyName}' in {nameof(SearchReplaceDialog)} - Action is required");
                return null;
            }
            var shortcut = new ModuleShortcut(hotkeyName, action, this);
            KeyboardShortcutManager.RegisterShortcut(shortcut);
            return shortcut;
        }

        // ----------------------------------------------------------------
        private void RemoveShortcuts(Shortcut[] shortcuts)
        {
            // This overload takes the module shortcuts and logs each failed unregistration; the
            // list overload further down skips nulls and ignores the result.
            if (shortcuts != null)
            {
                foreach (var shortcut in shortcuts)
                {
                    bool removed = KeyboardShortcutManager.UnregisterShortcut(shortcut);
                    if (!removed)
                    {
                        Log.WriteLine(eLog.Error, "Error removing shortcut from SearchReplaceDialog");
                    }
                }
            }
        }

        // ----------------------------------------------------------------
        [PluginFunction("searchreplace_escape", "", "escape close", "command")]
        public void Shortcut_Escape()
        {
            // Closing through the window fires OnCloseBegin and OnDestroyed, which do the position
            // saving and the cleanup.
            if (m_Window != null && !m_Window.Destroyed)
            {
                m_Window.Close(eWindowCloseReason.UserAction);
            }
        }

        // ----------------------------------------------------------------
        private void ApplyFilter(SearchReplace.Category _filter, bool _set)
        {
            // Sets or clears one category bit. For example, SCRIPTS|OBJECTS with OBJECTS cleared
            // leaves SCRIPTS, and setting it again restores SCRIPTS|OBJECTS.
            if (_set)
            {
                m_SearchCategories |= _filter;
            }
            else
            {
                m_SearchCategories &= ~_filter;
            }
        }
        // ----------------------------------------------------------------
        private void AddFilterOptions()
        {
            // Builds seven category checkboxes in the flag-mode combo. Each starts checked to
            // match the full set from CalculateSearchCategories, and each toggle updates only its
            // own bit.
            ComboBox filterCombo = m_Window.FindGadget<ComboBox>("combo_filters", true);
            filterCombo.IsFlagMode = true;
            CheckBox scriptCheck = new CheckBox();
            scriptCheck.LocalisedLabel = "SearchReplace_FilterScripts";
            scriptCheck.SetChecked(true);
            scriptCheck.OnUpdated.DoEveryTime((_value) =>
            {
                ApplyFilter(SearchReplace.Category.CATEGORY_SCRIPTS, _value);
            });

            CheckBox objectCheck = new CheckBox();
            objectCheck.LocalisedLabel = "SearchReplace_FilterObjects";
            objectCheck.SetChecked(true);
            objectCheck.OnUpdated.DoEveryTime((_value) =>
            {
                ApplyFilter(SearchReplace.Category.CATEGORY_OBJECTS, _value);
            });

            CheckBox sequenceCheck = new CheckBox();
            sequenceCheck.LocalisedLabel = "SearchReplace_FilterSequences";
            sequenceCheck.SetChecked(true);
            sequenceCheck.OnUpdated.DoEveryTime((_value) =>
            {
                ApplyFilter(SearchReplace.Category.CATEGORY_SEQUENCES, _value);
            });

            CheckBox roomCheck = new CheckBox();
            roomCheck.LocalisedLabel = "SearchReplace_FilterRooms";
            roomCheck.SetChecked(true);
            roomCheck.OnUpdated.DoEveryTime((_value) =>
            {
                ApplyFilter(SearchReplace.Category.CATEGORY_ROOMS, _value);
            });

            CheckBox noteCheck = new CheckBox();
            noteCheck.LocalisedLabel = "SearchReplace_FilterNotes";
            noteCheck.SetChecked(true);
            noteCheck.OnUpdated.DoEveryTime((_value) =>
            {
                ApplyFilter(SearchReplace.Category.CATEGORY_NOTES, _value);
            });

            CheckBox timelineCheck = new CheckBox();
            timelineCheck.LocalisedLabel = "SearchReplace_FilterTimelines";
            timelineCheck.SetChecked(true);
            timelineCheck.OnUpdated.DoEveryTime((_value) =>
            {
                ApplyFilter(SearchReplace.Category.CATEGORY_TIMELINES, _value);
            });

            CheckBox shaderCheck = new CheckBox();
            shaderCheck.LocalisedLabel = "SearchReplace_FilterShaders";
            shaderCheck.SetChecked(true);
            shaderCheck.OnUpdated.DoEveryTime((_value) =>
            {
                ApplyFilter(SearchReplace.Category.CATEGORY_SHADERS, _value);
            });

            // The order added here is the order shown in the dropdown.
            filterCombo.AddItem(scriptCheck);
            filterCombo.AddItem(objectCheck);
            filterCombo.AddItem(sequenceCheck);
            filterCombo.AddItem(roomCheck);
            filterCombo.AddItem(noteCheck);
            filterCombo.AddItem(timelineCheck);
            filterCombo.AddItem(shaderCheck);
        }

        // ----------------------------------------------------------------
        private void OnSearchStateChanged(SearchReplace.eSearchState _state)
        {
            // Every state change, whether it starts, stops or finishes a search, refreshes which
            // buttons can be pressed.
            UpdateUIState();
        }
        
        // ----------------------------------------------------------------
        private void UpdateUIState()
        {
            // State events can arrive after the window is gone; the buttons belong to it, so there
            // is nothing to update.
            if (m_Window == null || m_Window.Destroyed)
            {
                return;
            }

            // The search and replace buttons work only when the state is IDLE, and Stop only when
            // it is SEARCHING; in any other state both groups are deactivated.
            bool canSearch = (SearchReplace.SearchState == SearchReplace.eSearchState.IDLE);
            bool isSearching = (SearchReplace.SearchState == SearchReplace.eSearchState.SEARCHING);

            m_findNextButton.Deactivated = !canSearch;
            m_findAllButton.Deactivated = !canSearch;
            m_findPreviousButton.Deactivated = !canSearch;
            m_replaceAllButton.Deactivated = !canSearch;
            m_replaceSelectedButton.Deactivated = !canSearch;
            m_stopSearchButton.Deactivated = !isSearching;
        }

        // ----------------------------------------------------------------
        private void OnStopSearch()
        {
            // Only asks SearchReplace to stop. The buttons change back through
            // OnSearchStateChanged when the state moves.
            SearchReplace.StopSearch();
        }

        // ----------------------------------------------------------------
        private void OnDestroyed(GUIBase _gadget)
        {
            // Clearing the static window is what lets the next Initialise create a new one. The
            // static button is cleared too, so CheckReadOnlyResult stops touching it.
            m_Window = null;
            m_replaceSelectedButton = null;
            m_requests.Clear();
            SearchReplace.ClearSearchHighlight();
            // Both SearchReplace subscriptions made in CreateWindow are removed here, so no
            // handler outlives the window.
            SearchReplace.OnSearchHistoryUpdated.Remove(OnSearchHistoryUpdated);
            SearchReplace.OnSearchStateChanged.Remove(OnSearchStateChanged);
            PluginManager.ResourceEditorManager.DeactivateModule(this.GetType(), this);

            // The module Cancel shortcut goes too; the global Next and Previous shortcuts were
            // already removed when the window began to close.
            RemoveShortcuts(m_shortcuts);
            m_shortcuts = null;
        }


        // ----------------------------------------------------------------
        private void OpenSearchOutput(string _searchTerm, string _replacement = null)
        {
            // Open the output panel
            Command.execute("open_search_output_panel");
            StudioConsole.Clear(eOutputStream.SearchAndReplace);
            // If the localised format string doesn't match its arguments, the opening line stays
            // empty but is still written.
            string openingLine = string.Empty;
            try
            {
                // With no replacement, the search-start text takes the term as {0}; Replace All's
                // text takes the term and the replacement as {0} and {1}.
                if (_replacement == null)
                {
                    openingLine = string.Format(Language.GetString("SearchReplace_SearchStart"), _searchTerm);
                }
                else
                {
                    openingLine = string.Format(Language.GetString("SearchReplace_ReplaceAllStart"), _searchTerm, _replacement);
                }
            }
            catch (System.FormatException){} //Don't care about language errors
            StudioConsole.Write(eOutputStream.SearchAndReplace, StudioConsole.GetKey(eOutputStream.SearchAndReplace), openingLine);
        }
        
        // ----------------------------------------------------------------
        private void OnFindNext()
        {
            // May reset the list first if the term or an option changed, which sends the code into
            // the new-search branch below.
            CheckSearchTermChange();
            m_SearchTextbox.SelectAll();
            // An empty list, either from a reset or from a search with no hits, starts a fresh
            // search instead of moving the cursor.
            if (m_SearchList.Count == 0)
            {
                if (!SearchReplace.Ready())
                {
                    //Can't search right now
                    return;
                }
                // SEARCH makes OnSearchCompleted write the completion line and return to IDLE.
                m_Command = CurrentCommand.SEARCH;
                m_SearchList.Clear();
                OpenSearchOutput(m_LastSearchString, null);

                SearchReplace.AddSearchHistoryItem(m_LastSearchString);

                SearchReplace.SearchParams searchParams = new SearchReplace.SearchParams(m_LastSearchString, m_CaseSensitive.Checked, m_WholeWord.Checked, m_IgnoreComments.Checked);
                SearchReplace.Search(m_SearchCategories, searchParams, 
                    (_results) => // callback for search hit
                    {
                        // Empty batches are skipped here, so this path never stores a batch with
                        // no hits.
                        if (_results.Count == 0)
                        {
                            return;
                        }
                        OnSearchResultHit(_results);
                        m_SearchList.Add(_results);
                        // Only the first stored batch opens a hit; the later ones are only
                        // recorded for stepping.
                        if (!m_HasOpened)
                        {
                            m_HasOpened = true;
                            OpenSearchResult(false);
                        }
                    },
                    (_modifiedFiles) => //callback for search complete
                    {
                        OnSearchCompleted(_modifiedFiles);
                    });
                return;
            }
            else if (0 > m_CurrentFile)
            {
                // A negative file index is left by OnFindPrevious while its wrap prompt is open;
                // stepping forward then does nothing until the prompt is answered.
                return;
            }
            else if (m_CurrentFile >= m_SearchList.Count)
            {
                // The cursor is past the last batch, so the user is offered a wrap back to the
                // start.
                LoopResults(true);
                return;
            }
            else if (m_CurrentIndex < (m_SearchList[m_CurrentFile].Count - 1))
            {
                // There are more hits in this batch; the index moves on, and the hit is opened at
                // the end.
                ++m_CurrentIndex;
            }
            else
            {
                // Moves to the next batch with the index at -1, then calls itself, so the -1 <
                // Count-1 test moves it to 0. For example, at (0,1) in batches of sizes [2,3], the
                // cursor goes to (1,-1) and then (1,0).
                ++m_CurrentFile;
                if (m_CurrentFile == m_SearchList.Count)
                {
                    LoopResults(true);
                    return;
                }

                m_CurrentIndex = -1;
                OnFindNext();
                return;
            }

            OpenSearchResult(false);
        }

        // ----------------------------------------------------------------
        private void OnFindPrevious()
        {
            // Mirrors OnFindNext: a changed term or option resets the list, and an empty list
            // starts a search that opens its first hit.
            CheckSearchTermChange();
            m_SearchTextbox.SelectAll();
            if (m_SearchList.Count == 0)
            {
                if (!SearchReplace.Ready())
                {
                    //Can't search right now
                    return;
                }
                m_Command = CurrentCommand.SEARCH;
                m_SearchList.Clear();
                OpenSearchOutput(m_LastSearchString, null);

                SearchReplace.AddSearchHistoryItem(m_LastSearchString);

                SearchReplace.SearchParams searchParams = new SearchReplace.SearchParams(m_LastSearchString, m_CaseSensitive.Checked, m_WholeWord.Checked, m_IgnoreComments.Checked);
                SearchReplace.Search(m_SearchCategories, searchParams,
                    (_results) => // callback for search hit
                    {
                        if (_results.Count == 0)
                        {
                            return;
                        }
                        OnSearchResultHit(_results);
                        m_SearchList.Add(_results);
                        if (!m_HasOpened)
                        {
                            m_HasOpened = true;
                            OpenSearchResult(false);
                        }
                    },
                    (_modifiedFiles) => //callback for search complete
                    {
                        OnSearchCompleted(_modifiedFiles);
                    });
                return;
            }
            else if (0 > m_CurrentFile)
            {
                // Already before the first batch, so the user is offered a wrap to the end.
                LoopResults(false);
                return;
            }
            else if (0 < m_CurrentIndex)
            {
                // There is an earlier hit in this batch.
                --m_CurrentIndex;
            }
            else
            {
                // Moves to the last hit of the previous batch; stepping below batch 0 offers the
                // wrap instead.
                --m_CurrentFile;
                if (0 > m_CurrentFile)
                {
                    LoopResults(false);
                    return;
                }
                m_CurrentIndex = m_SearchList[m_CurrentFile].Count - 1;
            }
            // An index of -1 here means the batch was empty, so nothing is opened.
            if (-1 < m_CurrentIndex)
            {
                OpenSearchResult(false);
            }
        }

        // ----------------------------------------------------------------
        private bool IsSearchResultHighlighted(SearchReplace.Result currResult)
        {
            // Checks whether the editor currently selects this hit, and handles drag-and-drop
            // hits, the new editor and the old editor separately. OnReplaceSelected uses it to
            // decide whether to replace or only open.
            if (currResult != null)
            {
                // For drag-and-drop hits, any selection in the stored view counts; the position is
                // not compared with the hit's.
                if(currResult.isDnd)
                {
                    object view = currResult.DocView;
                    FendaRen.DocumentView oldDocView = view as FendaRen.DocumentView;
                    if (oldDocView != null && oldDocView.HasSelection())
                    {
                        return true;
                    }
                    TextEditorPanel newDocView = view as TextEditorPanel;
                    if (newDocView != null)
                    {
                        return newDocView.Selection.IsValid();
                    }
                }
                else if(TextEditorPanel.IsEnabled)
                {
                    // In the new editor, the selection must start exactly at the hit's line and
                    // character in the panel for its subresource, or for its resource when there
                    // is no subresource.
                    ResourceBase asset = currResult.subresource ?? currResult.resource;
                    DocumentWorkspace doc = DocumentWorkspaceManager.FindEditor(asset);
                    TextEditorPanel panel = doc?.GetPanelForAsset<TextEditorPanel>(asset);
                    if (panel != null)
                    {
                        SelectionArea sa = panel.Selection.GetSelectionArea();
                        if (sa != null && sa.Start.Line == currResult.lineNum && sa.Start.Character == currResult.charNum)
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    // In the old editor, any open view of the script whose selection starts at the
                    // hit is enough.
                    IReadOnlyList<FendaRen.DocumentView> docViews = TextEditorManager.GetDocumentViews(currResult.script);
                    if (docViews != null)
                    {
                        foreach (FendaRen.DocumentView docView in docViews)
                        {
                            if (docView != null)
                            {
                                int line, start;
                                if (docView.GetSelectionStart(out line, out start))
                                {
                                    if (currResult.lineNum == line && currResult.charNum == start)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        // ----------------------------------------------------------------
        private void OnReplaceSelected()
        {
            // Both terms are added to history even when this press only starts a search.
            CheckSearchTermChange();
            m_SearchTextbox.SelectAll();
            SearchReplace.AddSearchHistoryItem(m_LastSearchString);
            SearchReplace.AddReplaceHistoryItem(m_ReplaceTextbox.Text);
            // With no stored hits, the first press searches and opens the first hit, and a later
            // press does the replacing.
            if (m_SearchList.Count == 0)
            {
                if (!SearchReplace.Ready())
                {
                    //Can't search right now
                    return;
                }
                m_SearchList.Clear();
                m_Command = CurrentCommand.SEARCH;
                OpenSearchOutput(m_LastSearchString, null);
                // Cleared here because an unchanged term does not go through ResetSearchList, and
                // the first hit must open.
                m_HasOpened = false;
                SearchReplace.SearchParams searchParams = new SearchReplace.SearchParams(m_LastSearchString, m_CaseSensitive.Checked, m_WholeWord.Checked, m_IgnoreComments.Checked);
                SearchReplace.Search(m_SearchCategories, searchParams,
                    (_results) => // callback for search hit
                    {
                        // Unlike the Find paths, this callback also stores empty batches, and it
                        // writes the output only after opening.
                        m_SearchList.Add(_results);
                        if (!m_HasOpened)
                        {
                            m_HasOpened = true;
                            OpenSearchResult(false);
                        }
                        OnSearchResultHit(_results);
                    },
                    (_modifiedFiles) => //callback for search complete
                    {
                        OnSearchCompleted(_modifiedFiles);
                    });
                // Points the cursor at the first hit of the first stored batch.
                m_CurrentIndex = 0;
                return;
            }

            // Read-only hits are skipped. GetCurrentSearchResult reads an index of -1 as the
            // batch's first hit.
            SearchReplace.Result currResult = GetCurrentSearchResult();
            //Can't do anything if it's read only (or 'untouchable')
            if (currResult == null || currResult.isReadOnly) { return; }

            if (!IsSearchResultHighlighted(currResult))
            {
                //We have results, but the result highlighted is not the result that will currently be replaced with OpenSearchResult(true), so we need to execute that to make sure.
                OpenSearchResult(false);
                return;
            }

            // REPLACE makes OnSearchCompleted only return to IDLE, without writing the completion
            // line.
            m_Command = CurrentCommand.REPLACE;

            // A successful replace drops the hit and decrements the index, and OnFindNext then
            // steps to the hit that followed. For example, at index 1 of [a,b,c], b is replaced,
            // the batch becomes [a,c], the index goes to 0, and OnFindNext lands on c at index 1.
            bool firstReplace = (m_CurrentIndex == 0);
            OpenSearchResult(true);
            if (firstReplace)
            {
                // Forces -1 even when no replace happened, so that OnFindNext opens index 0 of the
                // current batch.
                m_CurrentIndex = -1;
            }
            OnFindNext();

            // The warning is shown when the list is still empty after stepping, for example when
            // the replace used up the last stored hit.
            if (m_SearchList.Count <= 0)
            {
                MessageDialog.ShowWarning("SearchReplace_Title", "SearchReplace_NoResults");
            }
        }

        // ----------------------------------------------------------------
        private void OnReplaceAll()
        {
            // Nothing happens, not even the dialog, while SearchReplace isn't ready.
            if (!SearchReplace.Ready())
            {
                //Can't search right now
                return;
            }
            if(m_ReplaceAllConfirmDialog != null)
            {
                m_ReplaceAllConfirmDialog.Close();
            }
            m_SearchTextbox.SelectAll();
            ConfirmDialog.ConfirmDialogResult confirm = (_dialogResult) =>
            {
                if (_dialogResult == ConfirmDialog.eResult.Yes)
                {
                    // An empty search text closes the prompt with no effect; the dialog field is
                    // still cleared below.
                    if (string.IsNullOrEmpty(m_SearchTextbox.Text)) //If search text is empty.. skip it
                    {
                        return;
                    }
                    // The stored hits are dropped, and the hit callback below only writes output,
                    // so no hits are stored for stepping after a Replace All.
                    ResetSearchList();
                    m_Command = CurrentCommand.REPLACE_ALL;
                    OpenSearchOutput(m_SearchTextbox.Text, m_ReplaceTextbox.Text);

                    SearchReplace.AddSearchHistoryItem(m_SearchTextbox.Text);
                    SearchReplace.AddReplaceHistoryItem(m_ReplaceTextbox.Text);

                    // The replacement text goes in as the fifth argument, which the find paths
                    // leave out.
                    SearchReplace.SearchParams searchParams = new SearchReplace.SearchParams(m_SearchTextbox.Text, m_CaseSensitive.Checked, m_WholeWord.Checked, m_IgnoreComments.Checked, m_ReplaceTextbox.Text);
                    SearchReplace.ReplaceAll(m_SearchCategories, searchParams,
                        (_results) => // callback for search hit
                        {
                            OnSearchResultHit(_results);
                        },
                        (_modifiedFiles) => //callback for search complete
                        {
                            OnSearchCompleted(_modifiedFiles);
                        });
                }
                m_ReplaceAllConfirmDialog = null;
            };

            // The dialog opens first, and its message is then swapped if any hit stored from the
            // previous search is read-only. It checks the stored list, not the text typed now.
            m_ReplaceAllConfirmDialog = ConfirmDialog.ShowDialog("YesNoDialog", confirm, "SearchReplace_ReplaceAllQuery", "Dialog_Confirm", null, true);
            if (m_ReplaceAllConfirmDialog != null)
            {
                bool readOnlyResults = false;
                foreach (List<SearchReplace.Result> results in m_SearchList)
                {
                    if(results.Any(_result => _result.isReadOnly))
                    {
                        readOnlyResults = true;
                        break;
                    }
                }
                if(readOnlyResults)
                {
                    m_ReplaceAllConfirmDialog.MessageLabel.LocalisationCaption = "SearchReplace_ReplaceAllQuery_ReadOnlyResults";
                }
            }
        }

        // ----------------------------------------------------------------
        public static void SetSearchResult(int _index)
        {
            // Turns a flat result index into a batch and hit position. Batch sizes are subtracted
            // until the remainder goes negative. For example, with sizes [3,2] and index 4: 4-3=1,
            // then 1-2=-1, so the batch is 1 and the hit is 2+(-1)=1.
            if (_index == 0)
            {
                m_CurrentIndex = 0;
                m_CurrentFile = 0;
                CheckReadOnlyResult();
                return;
            }

            // An index at or beyond the total leaves m_CurrentFile equal to the batch count and
            // m_CurrentIndex unchanged.
            m_CurrentFile = 0;
            while (m_CurrentFile < m_SearchList.Count)
            {
                _index -= m_SearchList[m_CurrentFile].Count;
                if (0 > _index)
                {
                    m_CurrentIndex = m_SearchList[m_CurrentFile].Count + _index;
                    break;
                }
                ++m_CurrentFile;
            }
            CheckReadOnlyResult();
        }

        // ----------------------------------------------------------------
        private static SearchReplace.Result GetCurrentSearchResult()
        {
            // -1, "before the first hit", is read as the first hit, so Replace Selected and the
            // read-only check see a real result.
            int clampedIndex = System.Math.Max(m_CurrentIndex, 0);

            if (m_SearchList != null &&
                m_CurrentFile < m_SearchList.Count &&
                m_SearchList[m_CurrentFile] != null &&
                clampedIndex < m_SearchList[m_CurrentFile].Count)
            {
                return m_SearchList[m_CurrentFile][clampedIndex];
            }
            return null;
        }

        // ----------------------------------------------------------------
        public static void OpenSearchResult(bool _replace)
        {
            // The editor in use decides how a hit is opened, highlighted and replaced.
            if (TextEditorPanel.IsEnabled)
            {
                CE2_OpenSearchResult(_replace);
            }
            else
            {
                CE1_OpenSearchResult(_replace);
            }
        }

        private static void CE2_OpenSearchResult(bool _replace)
        {
            // -1 is moved onto the first hit before the hit is read.
            if (-1 == m_CurrentIndex)
            {
                m_CurrentIndex = 0;
            }
            if (m_SearchList != null &&
                m_CurrentFile < m_SearchList.Count &&
                m_SearchList[m_CurrentFile] != null &&
                m_CurrentIndex < m_SearchList[m_CurrentFile].Count)
            {
                var item = m_SearchList[m_CurrentFile][m_CurrentIndex];
                ResourceBase asset = item.subresource ?? item.resource;
                // Opens the editor for the subresource when there is one, or else for the
                // resource.
                DocumentWorkspace doc = DocumentWorkspaceManager.OpenExistingOrNew(asset);

                // Drag-and-drop hits get their own highlight: the old one is cleared, the command
                // highlights this hit, and the hit is stored as the current highlight.
                if (item.isDnd)
                {
                    SearchReplace.ClearSearchHighlight();
                    Command.execute("highlight_dnd_search_result",item);
                    SearchReplace.m_highlightedResult = item;
                }

                TextEditorPanel panel = doc?.GetPanelForAsset<TextEditorPanel>(asset);
                if (panel != null)
                {
                    if (!string.IsNullOrEmpty(item.matched))
                    {
                        panel.Cursor.Set(item.lineNum, item.charNum + item.matched.Length, eCursorMode.Line);
                        panel.Selection.Set(item.lineNum, item.charNum, item.charNum + item.matched.Length);
                    }
                    else
                    {
                        panel.Cursor.Set(item.lineNum, item.charNum, eCursorMode.Line);
                    }
                    // Scrolling and focus wait until the post-layout pass.
                    WindowManager.OnPostLayout.DoOnce(() =>
                    {
                        panel.Cursor.ScrollToCursor(eCursorMoveType.Default);
                        //Focus in sync with scroll to handle clicks after results outside onscreen results
                        IDE.WindowManager.SetFocus(panel, true);
                    });

                    if (_replace)
                    {
                        int lineNum = item.lineNum;
                        int start = item.charNum;
                        int end = item.charNum + item.matched.Length;
                        string replace = m_ReplaceTextbox.Text;
                        StudioConsole.Write(eOutputStream.SearchAndReplace, StudioConsole.GetKey(eOutputStream.SearchAndReplace), item);
                        // The delete and the insert are bracketed by BeginEdit and End, so they
                        // are applied as one edit to the lines.
                        TextEditInfo edit = panel.Document.Lines.BeginEdit(true, panel.Selection, panel.Cursor);
                        panel.Document.Lines.Delete(lineNum, start, end-start);
                        panel.Document.Lines.Insert(lineNum, start, replace);
                        edit.End();

                        // Afterwards the selection covers the replacement text, not the old match.
                        panel.Selection.Set(lineNum, start, start + replace.Length);
                        panel.Cursor.Set(lineNum, start + replace.Length, eCursorMode.Line);

                        // Builds one record for each hit in the batch: the replaced hit maps to
                        // null, and each other hit maps to itself.
                        List<SearchReplace.Replace> replaced = new List<SearchReplace.Replace>();
                        foreach (var it in m_SearchList[m_CurrentFile])
                        {
                            SearchReplace.Replace r = new SearchReplace.Replace();
                            r.from = it;
                            r.to = (it == item) ? null : it;
                            if (it.lineNum == item.lineNum)
                            {
                                // Only hits on the same line are adjusted. Drag-and-drop hits must
                                // also share the replaced hit's DnDHash and DnDArgIndex.
                                if (!it.isDnd || ((it.DnDHash == item.DnDHash) && (it.DnDArgIndex == item.DnDArgIndex)))
                                {
                                    // Later hits on the line shift by the replacement length minus
                                    // their match length. For example, replacing "foo" at char 4
                                    // with "barbaz" moves a hit at char 12 to 15.
                                    if (it.charNum > item.charNum)
                                    {
                                        it.charNum += (m_ReplaceTextbox.Text.Length - it.matched.Length);
                                    }
                                    
                                    //Update the context string
                                    it.context = SearchReplace.GetSensibleContext(panel.Document.Lines[it.lineNum].Text, ref it.charNum,it.matched.Length);
                                }
                            }

                            replaced.Add(r);
                        }
                        // Drops the replaced hit, and drops its batch once empty. Then
                        // m_CurrentFile points at the batch that followed, and the decremented
                        // index makes the next step land on the following hit.
                        m_SearchList[m_CurrentFile].RemoveAt(m_CurrentIndex);
                        if (m_SearchList[m_CurrentFile].Count == 0)
                        {
                            m_SearchList.RemoveAt(m_CurrentFile);
                        }
                        --m_CurrentIndex;

                        // Record the replacements
                        StudioConsole.Write(eOutputStream.SearchAndReplace, StudioConsole.GetKey(eOutputStream.SearchAndReplace), replaced);
                    }
                }
            }

            // The flat index is the hit counts of earlier batches plus the hit index; for example,
            // (1,1) with sizes [3,2] gives 4. This is the reverse of SetSearchResult, and after a
            // replace an index of -1 gives one less.
            int selectedIndex = 0;
            for (int i = (m_CurrentFile - 1); -1 < i; --i)
            {
                selectedIndex += m_SearchList[i].Count;
            }
            selectedIndex += m_CurrentIndex;
            Command.execute("select_search_result", selectedIndex);

            // The newly current hit may be read-only, so the Replace Selected button is refreshed.
            CheckReadOnlyResult();
        }

        /// <summary>
        /// The old editor's path: SearchReplace.Open shows the hit, and the views are then moved
        /// and possibly edited. Stepping and list handling match CE2_OpenSearchResult.
        /// </summary>
        private static void CE1_OpenSearchResult(bool _replace)
        {
            if (-1 == m_CurrentIndex)
            {
                m_CurrentIndex = 0;
            }
            if (m_SearchList != null &&
                m_CurrentFile < m_SearchList.Count &&
                m_SearchList[m_CurrentFile] != null &&
                m_CurrentIndex < m_SearchList[m_CurrentFile].Count)
            {
                SearchReplace.Open(m_SearchList[m_CurrentFile][m_CurrentIndex]);
                var result = m_SearchList[m_CurrentFile][m_CurrentIndex];
                //Highlight the text in the open document view(s)
                IEnumerable <FendaRen.DocumentView > docViews;
                // A drag-and-drop hit carries its own view; other hits go to every open view of
                // their script.
                if(result.isDnd)
                {
                    docViews = new List<FendaRen.DocumentView>() { (FendaRen.DocumentView)result.DocView };
                }
                else
                {
                    docViews = TextEditorManager.GetDocumentViews(result.script);
                }
                if (docViews != null)
                {
                    bool replaced = false;
                    foreach (FendaRen.DocumentView docView in docViews)
                    {
                        if (docView != null && docView.GetDocument() != null)
                        {
                            // Every view moves to the hit, but only the first writable one
                            // performs the replace; the replaced flag stops a second edit.
                            docView.GotoPositionInEditor(result.matched, result.lineNum, result.charNum);
                            // Always replace the item that initiated the replace.
                            // Search and replace results have already been modified in the previous call to this method.
                            if (_replace && !replaced && !docView.ReadOnly)
                            {
                                replaced = true;

                                StudioConsole.Write(eOutputStream.SearchAndReplace, StudioConsole.GetKey(eOutputStream.SearchAndReplace), result);

                                // Raises the document's change event with this view after the
                                // replacement.
                                docView.ReplaceSearchString(m_ReplaceTextbox.Text,true);
                                FendaRen.Document doc = docView.GetDocument();
                                doc.OnDocumentChanged.Throw(docView);
                                List<SearchReplace.Replace> replacements = new List<SearchReplace.Replace>();
                                //Remove the search results, so they stay the same between F3
                                foreach (var r in m_SearchList[m_CurrentFile])
                                {
                                    SearchReplace.Replace rr = new SearchReplace.Replace();
                                    rr.from = r;
                                    rr.to = (r == result) ? null : r;
                                    if (r.lineNum == result.lineNum)
                                    {
                                        if (!r.isDnd || ((r.DnDHash == result.DnDHash) && (r.DnDArgIndex == result.DnDArgIndex)))
                                        {
                                            if (r.charNum > result.charNum)
                                            {
                                                r.charNum += (m_ReplaceTextbox.Text.Length - r.matched.Length);
                                            }
                                            //Update the context string
                                            r.context = SearchReplace.GetSensibleContext(doc.GetTextForLine(r.lineNum),ref r.charNum,r.matched.Length);
                                        }
                                    }
                                    replacements.Add(rr);
                                }
                                // Drops the replaced hit and its emptied batch, just as the
                                // new-editor path does.
                                m_SearchList[m_CurrentFile].RemoveAt(m_CurrentIndex);
                                if (m_SearchList[m_CurrentFile].Count == 0)
                                {
                                    m_SearchList.RemoveAt(m_CurrentFile);
                                }
                                --m_CurrentIndex;

                                // Record the replacements
                                StudioConsole.Write(eOutputStream.SearchAndReplace, StudioConsole.GetKey(eOutputStream.SearchAndReplace), replacements);
                            }
                        }
                    }
                }
            }

            // Same flat index as the new-editor path; the results panel selects it.
            int selectedIndex = 0;
            for (int i = (m_CurrentFile - 1); -1 < i; --i)
            {
                selectedIndex += m_SearchList[i].Count;
            }
            selectedIndex += m_CurrentIndex;
            Command.execute("select_search_result", selectedIndex);

            CheckReadOnlyResult();
        }

        // ----------------------------------------------------------------
        private void LoopResults(bool _isNext)
        {
            // Yes wraps round: forward restarts at (0,-1), and backward sets the index one past
            // the last hit, so that the next step lands on the last hit. No leaves the cursor on
            // the last or first hit.
            ConfirmDialog.ConfirmDialogResult confirm = (_result) =>
            {
                if (_result == ConfirmDialog.eResult.Yes)
                {
                    if (_isNext)
                    {
                        m_CurrentFile = 0;
                        m_CurrentIndex = -1;
                        OnFindNext();
                    }
                    else
                    {
                        m_CurrentFile = m_SearchList.Count - 1;
                        // Count, not Count-1, because OnFindPrevious decrements before it opens;
                        // for example, a last batch of 3 gives 3, and then 2 is opened.
                        m_CurrentIndex = m_SearchList[m_CurrentFile].Count;
                        OnFindPrevious();
                    }
                }
                else
                {
                    if (_isNext)
                    {
                        m_CurrentFile = m_SearchList.Count - 1;
                        m_CurrentIndex = m_SearchList[m_CurrentFile].Count - 1;
                    }
                    else
                    {
                        m_CurrentIndex = 0;
                        m_CurrentFile = 0;
                    }
                }
            };

            // Only one wrap prompt stays open at a time.
            if (m_EndOfResultsDialog != null)
            {
                m_EndOfResultsDialog.Close();
            }
            // With no stored hits there is nothing to wrap to, so no dialog is shown.
            if (0 < m_SearchList.Count)
            {
                m_EndOfResultsDialog = ConfirmDialog.ShowDialog("YesNoDialog", confirm, "SearchReplace_EndOfResults", "SearchReplace_Title", null, false);
                if (m_EndOfResultsDialog != null)
                {
                    m_ide.WindowManager.AddWindow(m_EndOfResultsDialog, false, false);
                    m_ide.WindowManager.SetFocus(m_EndOfResultsDialog);
                }
                m_EndOfResultsDialog.OnCloseBegin.DoEveryTime(() =>
                {
                    m_EndOfResultsDialog = null;
                });
            }
        }

        // ----------------------------------------------------------------
        private void OnFindAll()
        {
            // Always starts over from the current box text, whatever is stored. Unlike Find Next,
            // it opens no hit and does not skip empty batches.
            if (!SearchReplace.Ready())
            {
                //Can't search right now
                return;
            }
            // Must come before the term is used, because ResetSearchList copies the box text into
            // m_LastSearchString.
            ResetSearchList();
            m_Command = CurrentCommand.SEARCH;
            OpenSearchOutput(m_LastSearchString, null);

            SearchReplace.AddSearchHistoryItem(m_LastSearchString);

            m_SearchTextbox.SelectAll();
            SearchReplace.SearchParams searchParams = new SearchReplace.SearchParams(m_LastSearchString, m_CaseSensitive.Checked, m_WholeWord.Checked, m_IgnoreComments.Checked);
            SearchReplace.Search(m_SearchCategories, searchParams,
                (_results) => // callback for search hit
                {
                    m_SearchList.Add(_results);
                    OnSearchResultHit(_results);
                },
                (_modifiedFiles) => //callback for search complete
                {
                    OnSearchCompleted(_modifiedFiles);
                });
        }

        // ----------------------------------------------------------------
        private void CheckSearchTermChange()
        {
            // A change in the text or in any of the three options means the stored hits no longer
            // match, so the list is reset.
            if (m_SearchTextbox != null)
            {
                if (m_SearchTextbox.Text != m_LastSearchString ||
                    m_lastCaseSensitive != m_CaseSensitive.Checked ||
                    m_lastWholeWord != m_WholeWord.Checked ||
                    m_lastIgnoreComments != m_IgnoreComments.Checked)
                {
                    ResetSearchList();
                }
            }
        }

        // ----------------------------------------------------------------
        private static void CheckReadOnlyResult()
        {
            // A read-only hit deactivates Replace Selected and sets the tooltip that explains why;
            // any other hit clears both.
            if (m_replaceSelectedButton != null)
            {
                SearchReplace.Result result = GetCurrentSearchResult();
                bool resultIsReadOnly = (result != null && result.isReadOnly);
                m_replaceSelectedButton.Deactivated = resultIsReadOnly;
                m_replaceSelectedButton.ToolTipLocalisationCaption = resultIsReadOnly ? "SearchReplaceTT_NoDndReplace" : null;
            }
        }

        // ----------------------------------------------------------------
        private void ResetSearchList()
        {
            // Puts the cursor before the first hit, records the term and options that the new
            // results will belong to, and lets the first new batch open a hit.
            m_CurrentIndex = -1;
            m_CurrentFile = 0;
            m_LastSearchString = m_SearchTextbox.Text;
            m_lastWholeWord = m_WholeWord.Checked;
            m_lastCaseSensitive = m_CaseSensitive.Checked;
            m_lastIgnoreComments = m_IgnoreComments.Checked;
            m_HasOpened = false;
            // Each inner list is cleared before the outer one.
            for (int i = 0; i < m_SearchList.Count; ++i)
            {
                m_SearchList[i].Clear();
            }
            m_SearchList.Clear();
        }

        // ----------------------------------------------------------------
        private SearchReplace.Category CalculateSearchCategories()
        {
            // The full set of seven categories, matching the seven filter checkboxes, which all
            // start checked.
            return   SearchReplace.Category.CATEGORY_NONE
                   | SearchReplace.Category.CATEGORY_SCRIPTS
                   | SearchReplace.Category.CATEGORY_ROOMS
                   | SearchReplace.Category.CATEGORY_OBJECTS
                   | SearchReplace.Category.CATEGORY_SHADERS
                   | SearchReplace.Category.CATEGORY_TIMELINES
                   | SearchReplace.Category.CATEGORY_NOTES
                   | SearchReplace.Category.CATEGORY_SEQUENCES;
        }

        // ----------------------------------------------------------------
        public static void OnSearchResultHit(List<SearchReplace.Result> _results)
        {
            // Each batch is written to the search output as it arrives.
            StudioConsole.Write(eOutputStream.SearchAndReplace, StudioConsole.GetKey(eOutputStream.SearchAndReplace), _results);
        }
        // ----------------------------------------------------------------
        private void SaveProjectLayout(XmlDocument _xmlDoc, XmlElement _layoutNode)
        {
            // With no window, nothing is written for this entry.
            if (m_Window != null)
            {
                UserPrefs.WindowInfo info = new UserPrefs.WindowInfo(m_Window, "SearchReplace", false, -1);
                info.SaveLayout(_xmlDoc, _layoutNode);
            }
        }

        // ----------------------------------------------------------------
        private void LoadProjectLayout(XmlNode _xmlNode)
        {
            // Builds the window first, then applies the saved position and size read from the
            // layout node.
            CreateWindow();

            UserPrefs.WindowInfo info = new UserPrefs.WindowInfo(m_Window, "SearchReplace", false, -1);
            info.LoadLayout(_xmlNode);

            m_Window.Left = info.left;
            m_Window.Top = info.top;
            m_Window.Width = info.width;
            m_Window.Height = info.height;

            // The dock state is restored after the next layout pass.
            WindowManager.OnPostLayout.DoOnce(() =>
            {
                m_ide.RestoreDockState(m_Window); // to re-add the window into the manager
            });
        }

        // ----------------------------------------------------------------
        [PluginFunction("close_search_replace", "close_project_layout", "Close search and replace", "function")]
        public void close_search_replace()
        {
            // Unlike Escape, this also forgets the saved position, so a reopened window uses the
            // layout default.
            if (m_Window != null)
            {
                m_Window.Close(eWindowCloseReason.UserAction);
                m_lastPosition = null;
                PluginManager.ResourceEditorManager.DeactivateModule(this.GetType(), this);
            }
        }

        // ----------------------------------------------------------------
        private void TriggerCodePublisher(List<string> _modifiedFiles)
        {
            // Reparses the files that Replace All modified.
            CodePublisher.ReparseAll(_modifiedFiles);
        }

        // ----------------------------------------------------------------
        public void OnSearchCompleted(List<string> _modifiedFiles)
        {
            // SEARCH writes the completion line. REPLACE_ALL reparses the modified files and then
            // writes it. REPLACE only goes back to IDLE, and IDLE does nothing.
            switch (m_Command)
            {
                default:
                    return;

                case CurrentCommand.SEARCH:
                    StudioConsole.Write(eOutputStream.SearchAndReplace, StudioConsole.GetKey(eOutputStream.SearchAndReplace), "SearchReplace_Complete");
                    m_Command = CurrentCommand.IDLE;
                    return;

                case CurrentCommand.REPLACE_ALL:
                    TriggerCodePublisher(_modifiedFiles);
                    StudioConsole.Write(eOutputStream.SearchAndReplace, StudioConsole.GetKey(eOutputStream.SearchAndReplace), "SearchReplace_Complete");
                    m_Command = CurrentCommand.IDLE;
                    break;

                case CurrentCommand.REPLACE:
                    m_Command = CurrentCommand.IDLE;
                    break;
            }
        }

        // ----------------------------------------------------------------
        private IReadOnlyList<Shortcut> CreateShortcuts()
        {
            // Global shortcuts step Next and Previous from anywhere, unlike the module-scoped
            // Cancel; registration happens in CreateWindow.
            var shortcuts = new List<Shortcut>
            {
                new GlobalShortcut("SearchReplaceNext", OnFindNext),
                new GlobalShortcut("SearchReplacePrevious", OnFindPrevious),
            };
            return shortcuts;
        }

        // ----------------------------------------------------------------
        private void RemoveShortcuts(IReadOnlyList<Shortcut> shortcuts)
        {
            // Null entries are skipped, and a failed unregistration is ignored here.
            if(shortcuts != null)
            {
                foreach (var shortcut in shortcuts)
                {
                    if(shortcut != null)
                    {
                        KeyboardShortcutManager.UnregisterShortcut(shortcut);
                    }
                }
            }
        }
    }
}
