using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Core.CoreOS.Input;

using CorePlugins;
using CorePlugins.Attributes;

using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Graphics;

using SolbeTec.KeyboardShortcuts;

using SolbeTec.GoTo;
using SolbeTec.Core.Utils;

using Key = Core.CoreOS.Input.Key;
using Log = SolbeTec.Core.Utils.Log;

namespace SolbeTec.Plugins.GoToPlugin
{
    /// <summary>
    /// Quick-navigation popup. Window, location and result buffer are static, so only one popup
    /// exists at a time and its position carries over between openings.
    /// </summary>
    [Module("Go To Type Module", "")]
    public class GoToTypeModule : IProvideIDE, IDisposable, IShortcutContext
    {
        static readonly IEnumerable<GoToResult> m_emptyEnumerable = Enumerable.Empty<GoToResult>();
        /// <summary>
        /// Static scratch buffer reused by every search and cleared at the end of each one, so
        /// searches must not overlap.
        /// </summary>
        static readonly List<GoToResult> m_searchResults = new List<GoToResult>(64);

        List<GoToResult> m_listBoxResults;
        static point? m_lastLocation = null;

        static Window m_window;

        ModulePackage m_ide;
        ListBox m_listbox;
        TextBox m_textbox;

        float m_originalListboxHeight;
        float m_originalListboxMaxHeight;
        bool m_resized;

        Stopwatch m_searchTimer;
        /// <summary>
        /// Debounce pause in milliseconds: a search runs only once typing has stopped for longer
        /// than this.
        /// </summary>
        static float ms_searchDelay = 200f;
        bool m_bQueryChanged;
        Shortcut[] m_shortcuts;

        GUIBase m_mouseOverGadget;

        bool disposed;
        SystemWeakEventRegistration<PostInputEvent> m_registration_OnPostInputEvent;

        public ModulePackage Package { get { return m_ide; } }

        #region ModuleInitialize
        public void Initialise(ModulePackage _ide)
        {
            // A second activation while the popup is open closes it instead, so the shortcut acts
            // as a toggle.
            if (m_window != null)
            {
                m_window?.Close();
                PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                return;
            }

            m_window = _ide.WindowManager.CreateLayout("GoToType_Window")[0] as Window;
            if (m_window == null)
            {
                NorraVio.MissingLayout("GoToType_Window");
                PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                return;
            }

            var textbox = m_window.FindGadget<TextBox>("textbox", true);
            m_textbox = textbox;
            if (textbox == null)
            {
                NorraVio.MissingLayout("GoToType_Window");
                PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                return;
            }

            textbox.OnTextChanged.DoEveryTime(SearchQueryChanged);
            textbox.OnKeyDown.DoEveryTime(SearchBox_SelectOnEnter);
            m_window.OnCloseBegin.DoEveryTime(OnClose);
            m_window.OnResize.DoEveryTime(OnWindowResize);
            m_window.WindowTitleBar.OnKeyDown.DoEveryTime(NavigateToListBox);
            m_window.ClientPanel.OnKeyDown.DoEveryTime(NavigateToListBox);

            // First opening centres the window horizontally and puts it a quarter of the way down;
            // e.g. a 1920x1080 desktop and a 600x200 window give Left 660, Top 220.
            if (m_lastLocation == null)
            {
                m_window.Left = new GUIMeasurement((DesktopManager.CurrentDesktopWidth - m_window.Width.ToPixels(m_window)) * 0.5f, eGUIMeasurementMode.Pixels);
                m_window.Top = new GUIMeasurement((DesktopManager.CurrentDesktopHeight - m_window.Height.ToPixels(m_window)) * 0.25f, eGUIMeasurementMode.Pixels);
            }
            else
            {
                m_window.Left = new GUIMeasurement(m_lastLocation.Value.x, eGUIMeasurementMode.Pixels);
                m_window.Top = new GUIMeasurement(m_lastLocation.Value.y, eGUIMeasurementMode.Pixels);
            }

            _ide.WindowManager.AddWindow(m_window, false, false);
            _ide.WindowManager.SetFocus(textbox, true, false, false);

            m_ide = _ide;

            // Runs an empty query at once so the list is filled before the user types.
            BeginSearch(string.Empty);
            UpdateListBoxMaxHeight();

            // Debounced searches and the focus-loss check run from this post-input hook, not from
            // the text-changed handler.
            m_registration_OnPostInputEvent = WindowManager.OnPostInput.DoEveryTime(OnPostInputEvent);

            m_searchTimer = new Stopwatch();
            m_searchTimer.Start();


            m_shortcuts = AddShortcuts();
        }
        Shortcut[] AddShortcuts()
        {
            List<Shortcut> shortcuts = new List<Shortcut>();

            KeyboardShortcutManager.GetHotkeyByName(Hotkeys.HotkeyNames.PerformanceTest);
            shortcuts.Add(RegisterIDEShortcut(Hotkeys.HotkeyNames.PerformanceTest, PerformanceTest, true));

            KeyboardShortcutManager.GetHotkeyByName("Cancel");
            shortcuts.Add(RegisterIDEShortcut("Cancel", Close));

            // RegisterIDEShortcut returns null on failure; dropping those keeps RemoveShortcuts
            // from unregistering null.
            shortcuts.RemoveAll((Shortcut shortcut) => { return shortcut == null; });
            return shortcuts.ToArray();
        }
        void RemoveShortcuts(Shortcut[] shortcuts)
        {
            if (shortcuts == null) return;

            foreach (var shortcut in shortcuts)
            {
                if (!KeyboardShortcutManager.UnregisterShortcut(shortcut))
                    Log.WriteLine(eLog.Error, "Error removing shortcut from GoToTypeModule");
            }
        }

        [PluginFunction("run_goto_perf_tests", "", "runs go to performance test", "command", null)]
        public void PerformanceTest()
        {
            StudioConsole.WriteLine("Performance testing Go To... 1000x4 iterations");
            StudioConsole.WriteLine("Queries: string.Empty, obj play, spr ene, hello world");

            StudioConsole.WriteLine("Current memory usage: {0}kb", GC.GetTotalMemory(true) / 1024);

            // do this post preprocess, so the window has a chance to resize before the timer starts
            WindowManager.OnPreProcess.DoOnce((TimeSpan v) =>
            {
                double totalTimeSpent = 0;
                // 1000 rounds of four queries give 4000 searches, hence the divisor below.
                for (int i = 0; i < 1000; i++)
                {
                    totalTimeSpent += BeginSearch(string.Empty);
                    totalTimeSpent += BeginSearch("obj play");
                    totalTimeSpent += BeginSearch("spr ene");
                    totalTimeSpent += BeginSearch("hello world");
                }
                StudioConsole.WriteLine("Test took {0}ms. Average search time is {1}ms.", totalTimeSpent, totalTimeSpent / 4000);

                StudioConsole.WriteLine("Current memory usage: {0}kb. After GC: {1}kb.", GC.GetTotalMemory(false) / 1024, GC.GetTotalMemory(true) / 1024);
            }
            );
        }
        #endregion

        #region GUI Events
        /// <summary>
        /// Down arrow moves focus to the first list item; returns false (not handled) when there is
        /// no list or it is empty.
        /// </summary>
        bool NavigateToListBox(Key _key, Scancode _scancode, KeyModifiers _modifiers, bool _repeat)
        {
            if (_key != Key.Down || m_listbox == null || m_listbox.ItemCount == 0)
                return false;

            m_ide.WindowManager.MoveFlowTo(m_listbox.Items[0]);
            return true;
        }
        /// <summary>
        /// Returns only the milliseconds spent in drivers and list building, which is what the
        /// performance test sums.
        /// </summary>
        double BeginSearch(string _query)
        {
            if (!SetupSearch())
                return 0;

            Stopwatch sw = new Stopwatch();
            double totalTimeSpent = 0;

            foreach (var driver in GoToManager.GetDrivers())
            {
                sw.Start();
                driver.OnNewSearch();
                IEnumerable<GoToResult> resultsToUse = driver.FindResults(_query);
                // A null from a driver counts as no results; null entries inside a result set are
                // skipped as well.
                if (resultsToUse == null) resultsToUse = m_emptyEnumerable;

                foreach (var result in resultsToUse)
                    if (result != null)
                        m_searchResults.Add(result);

                sw.Stop();
                totalTimeSpent += sw.Elapsed.TotalMilliseconds;

                sw.Reset();
            }
            // Best score first; ties are broken by category, then by name. The query is lazy and
            // reads the buffer during AddSearchResults, so the buffer must not be cleared before
            // that.
            var sortedResults = from result in m_searchResults orderby result.SimilarityScore descending, result.Category, result.Name select result;

            ResetSearchResults();
            sw.Start();
            AddSearchResults(sortedResults, true);
            sw.Stop();

            totalTimeSpent += sw.Elapsed.TotalMilliseconds;

            m_searchResults.Clear();
            return totalTimeSpent;
        }
        /// <summary>
        /// Creates the list box on first use, below the window and at its width, and records the
        /// layout's height and maximum height as baselines for later resizing.
        /// </summary>
        bool SetupSearch()
        {
            if (m_listbox == null)
            {
                var gadget = CreateListBox();
                if (gadget == null)
                {
                    NorraVio.MissingLayout("GoToType_Window");
                    Close();
                    return false;
                }

                m_window.AddGadget(gadget);
                gadget.Top = m_window.Height;
                gadget.Width = m_window.Width;

                m_originalListboxHeight = m_listbox.Height.ToPixels(m_listbox);
                m_originalListboxMaxHeight = m_listbox.MaxHeight.ToPixels(m_listbox);

                m_listbox.OnGadgetSelected.DoEveryTime((GUIBase _item, int _index) =>
                {
                    // Item indexes match m_listBoxResults because both are filled together in
                    // AddSearchResults; ElementAtOrDefault covers an index past the end.
                    GoToResult res = m_listBoxResults.ElementAtOrDefault(_index);
                    if (res != null)
                        OnSelectedResult(res);
                });

                m_listbox.OnMouseOverToolTip.DoEveryTime(ListBox_MouseOver);
                // Zero delay lets the tooltip follow the pointer from cell to cell.
                m_listbox.ToolTipShowDelay = 0.0f;
            }

            if (m_listbox == null)
            {
                NorraVio.MissingLayout("GoToType_Window");
                Close();
                return false;
            }

            return true;
        }
        void ListBox_MouseOver(float _mousex, float _mousey, eMouseButtons _buttons)
        {
            GUIBase currentMouseOver = m_listbox.MouseOverGadget;
            string tooltip = null;

            // When the hovered row changes, the previous row's tooltip is dropped.
            if (currentMouseOver != m_mouseOverGadget)
            {
                m_mouseOverGadget = currentMouseOver;
                m_listbox.ToolTipCaption = null;
            }

            IDriverGadget driverGadget = currentMouseOver?.Tag as IDriverGadget;
            if (driverGadget != null)
            {
                int mx = WindowManager.MouseX;
                if (driverGadget.NameTooltip != null && driverGadget.NameCell != null)
                {
                    rect nameRect = driverGadget.NameCell.AbsoluteMouseInputRect;
                    if (mx >= nameRect.left && mx <= nameRect.right)
                    {
                        tooltip = driverGadget.NameTooltip;
                    }
                }

                // The name tooltip wins; the category tooltip is used only when the pointer is not
                // over the name cell.
                if (tooltip == null && driverGadget.CategoryTooltip != null && driverGadget.CategoryCell != null)
                {
                    rect categoryRect = driverGadget.CategoryCell.AbsoluteMouseInputRect;
                    if (mx >= categoryRect.left && mx <= categoryRect.right)
                    {
                        tooltip = driverGadget.CategoryTooltip;
                    }
                }
            }

            if (tooltip != m_listbox.ToolTipCaption)
            {
                m_listbox.ToolTipCaption = tooltip;
            }
        }
        void ResetSearchResults()
        {
            m_listbox.RemoveAllListItems(false);
            m_listBoxResults = new List<GoToResult>(GoToManager.Preferences.MaxItemCount);
            // Height goes back to the baseline so each search grows the list from its original
            // size.
            m_listbox.Height = new GUIMeasurement(m_originalListboxHeight, eGUIMeasurementMode.Pixels);
        }
        void AddSearchResults(IEnumerable<GoToResult> _sortedResults, bool _indicateNoResults)
        {
            float additionalHeight = 0;
            bool anyResults = false;

            foreach (var result in _sortedResults)
            {
                // Set before the cap check, so "no results" means the drivers returned nothing,
                // not that the cap cut everything off.
                anyResults = true;

                if (m_listbox.ItemCount >= GoToManager.Preferences.MaxItemCount)
                    break;

                var gadget = result.Driver.GetSearchResultGadget(result);

                ListBox.ClearItemDelegates(gadget);

                m_listbox.AddListItem(gadget);
                m_listBoxResults.Add(result);

                additionalHeight += gadget.Height.ToPixels(gadget);
                if (gadget.MarginBottom != null)
                    additionalHeight += gadget.MarginBottom.ToPixels(gadget);
                if (gadget.MarginTop != null)
                    additionalHeight += gadget.MarginTop.ToPixels(gadget);
            }

            if (!anyResults && _indicateNoResults)
            {
                // Empty results still grow the list by 10 pixels, scaled for DPI, to show an empty
                // area.
                additionalHeight = 10 * m_window.DPIPixelToScreenConversion;
            }
            // Height is kept between the original height and the current maximum height.
            if (additionalHeight > 0)
                m_listbox.Height = new GUIMeasurement(MathHelper.Clamp(m_listbox.Height.ToPixels(m_listbox) + additionalHeight, m_originalListboxHeight, m_listbox.MaxHeight.ToPixels(m_listbox)), eGUIMeasurementMode.Pixels);
        }
        GUIBase CreateListBox()
        {
            var gadgets = m_ide.WindowManager.CreateLayout("GoToType_ListBox");
            if (gadgets == null)
            {
                NorraVio.MissingLayout("GoToType_Window");
                Close();
                return null;
            }

            var gadget = gadgets[0] as GUIBase;
            if (gadget == null)
            {
                NorraVio.MissingLayout("GoToType_Window");
                Close();
                return null;
            }

            ListBox listbox = gadget as ListBox;
            if (listbox != null)
            {
                m_listbox = listbox;
            }
            else
            {
                m_listbox = gadget.FindGadget<ListBox>("listbox", true);
                if (m_listbox == null)
                {
                    NorraVio.MissingLayout("GoToType_Window");
                    Close();
                    return null;
                }
            }

            m_listbox.LeftSelectOnly = true;

            return gadget;
        }
        bool SearchBox_SelectOnEnter(Key _key, Scancode _scancode, KeyModifiers _modifiers, bool _repeat)
        {
            if (_key != Key.Enter)
                return NavigateToListBox(_key, _scancode, _modifiers, _repeat);

            // Enter with no results is left unhandled and the popup stays open.
            if (m_listbox == null || m_listbox.ItemCount == 0) return false;

            m_listbox.SelectFirstItem(true);
            Close();
            return true;
        }
        void SearchQueryChanged(string _query)
        {
            if (m_window == null || m_window.Closing || m_window.Destroyed)
                return;

            m_latestquery = _query;
            m_bQueryChanged = true;
            m_searchTimer.Restart();
        }
        string m_latestquery;
        void OnPostInputEvent()
        {
            if (m_bQueryChanged && m_searchTimer.ElapsedMilliseconds > ms_searchDelay)
            {
                m_bQueryChanged = false;
                BeginSearch(m_latestquery);
                m_searchTimer.Restart();
            }

            // Focus moving anywhere other than this window or the textbox's context menu closes
            // the popup.
            if (!m_window.HasFocus)
            {
                GUIBase activeWindow = m_ide.WindowManager.ActiveWindow;
                if (activeWindow == null || (activeWindow != m_textbox.ContextMenu && activeWindow != m_window))
                {
                    Close();
                }
            }
        }

        void OnSelectedResult(GoToResult _searchResult)
        {
            _searchResult.Driver.UserSelectedResult(_searchResult);
            Close();
        }
        void OnWindowResize(GUIMeasurement[] _anchors, GUIMeasurement _width, GUIMeasurement _height)
        {
            m_resized = true;
            UpdateListBoxMaxHeight();
        }

        [PluginFunction("close_gototype", "", "Close the Go To Type window.", "command", null)]
        public void Close()
        {
            m_window?.Close();
        }

        /// <summary>
        /// Also runs when the window closes by other routes; it clears the static window so the
        /// next activation opens a new popup.
        /// </summary>
        void OnClose()
        {
            if (m_window == null) return;

            //save last location
            m_listbox.RemoveAllListItems(false);

            // The position is saved only after a resize event, so otherwise the next popup opens
            // at the default place again.
            if (m_resized)
                m_lastLocation = new point(m_window.Left.ToPixels(m_window), m_window.Top.ToPixels(m_window));

            RemoveShortcuts(m_shortcuts);
            m_shortcuts = null;

            m_window = null;
            PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
        }
        #endregion

        void UpdateListBoxMaxHeight()
        {
            if (m_listbox == null)
                return;

            // The list may not reach past the desktop bottom minus a 24-pixel gap; e.g. with a
            // 1080 desktop and content top at 700, the cap is 356.
            m_listbox.MaxHeight = new GUIMeasurement(Math.Min(m_originalListboxMaxHeight, DesktopManager.CurrentDesktopHeight - m_listbox.AbsoluteContentRect.top - 24), eGUIMeasurementMode.Pixels);
        }

        #region IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Managed cleanup runs only from Dispose(true); the finalizer path only marks the object
        /// disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    m_registration_OnPostInputEvent?.Remove();

                    if (m_searchTimer != null)
                    {
                        m_searchTimer.Stop();
                        m_searchTimer = null;
                    }
                }

                disposed = true;
            }
        }

        ~GoToTypeModule()
        {
            Dispose(false);
        }
        #endregion

        Shortcut RegisterIDEShortcut(string hotkeyName, Action action, bool isDeveloper = false)
        {
            if (action == null)
            {
                Log.WriteLine(eLog.Error, $"Error registering shortcut '{hotkeyName}' in {nameof(GoToTypeModule)} - Action is required");
                return null;
            }

            var shortcut = new ModuleShortcut(hotkeyName, action, this);
            shortcut.IsDeveloperOnly = isDeveloper;
            KeyboardShortcutManager.RegisterShortcut(shortcut);
            return shortcut;
        }
    }
}
