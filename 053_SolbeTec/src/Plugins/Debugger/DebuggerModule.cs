/*
 * Runs a debugger workspace inside the IDE. When the module is initialised it records the dock
 * states of every desktop, registers a menu bar and opens a desktop tab holding the debugger
 * panel. It then either rebuilds the views saved in debug_layout.xml under the user cache
 * directory or docks a default set of views, and subscribes to DebuggerManager events. Each view
 * kind is turned into a gadget type and a window style through two static tables, and every
 * created view stays in m_activeViews until its own OnDestroyed handler removes it. Closing the
 * tab writes the layout back to XML, while CloseDebugger tears down the views, restores the
 * recorded desktops and unregisters the shortcuts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using CorePlugins.Attributes;

using SolbeTec.FileAPI;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Graphics;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GMDebug;
using SolbeTec.GMDebug.Networking;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Resources;
using static SolbeTec.User.UserPrefs;
using SolbeTec.Plugins.CodeEditor2.GUI;
using SolbeTec.Plugins.Debugger.Gadgets;

using Core.CoreOS.FileAPI;

namespace SolbeTec.Plugins.Debugger
{
    /// <summary>
    /// Plugin module that owns one debugger tab. The static m_openDebugger lets a second instance
    /// see that a debugger is already open, focus it and deactivate itself instead of building
    /// another workspace.
    /// </summary>
    [Module("Debugger Module", "")]
    public class DebuggerModule : IProvideIDE, IDisposable, IShortcutContext
    {
        /// <summary>
        /// View kind to gadget type, used by EmbedView and FloatingOrDockedView through
        /// Activator.CreateInstance, so every listed type needs a public parameterless constructor.
        /// A kind missing from this table makes both methods return null. The table is static, so
        /// the Source entry that Initialise writes is shared by all instances.
        /// </summary>
        private static IDictionary<eDebuggerView, Type> m_debuggerClasses = new Dictionary<eDebuggerView, Type>()
        {
            { eDebuggerView.Source, typeof(Debugger_SourceView_CE2) },
            { eDebuggerView.Locals, typeof(Debugger_LocalsView) },
            { eDebuggerView.Watch, typeof(Debugger_WatchView) },
            { eDebuggerView.Globals, typeof(Debugger_GlobalsView) },
            { eDebuggerView.Instance, typeof(Debugger_InstanceView) },
            { eDebuggerView.AllInstances, typeof(Debugger_AllInstancesView) },
            { eDebuggerView.SelectedInstance, typeof(Debugger_SelectedInstanceView) },
            { eDebuggerView.ResourceView, typeof(Debugger_ResourceView) },
            { eDebuggerView.Callstack, typeof(Debugger_CallStackView) },
            { eDebuggerView.SurfacesAndTextures, typeof(Debugger_SurfacesView) },
            { eDebuggerView.Graph, typeof(Debugger_GraphView) },
            { eDebuggerView.Profiler, typeof(Debugger_ProfileView) },
            { eDebuggerView.Buffers, typeof(Debugger_BufferView) },
            { eDebuggerView.RenderState, typeof(Debugger_RenderStateView) }
        };
        /// <summary>
        /// Style name given to the wrapping Window in FloatingOrDockedView. Views embedded in the
        /// main panel have no wrapping window and never read this table.
        /// </summary>
        private static IDictionary<eDebuggerView, string> m_viewStylenames = new Dictionary<eDebuggerView, string>()
        {
            { eDebuggerView.Source, "debugger_window_source_view" },
            { eDebuggerView.Locals, "debugger_window_locals_view" },
            { eDebuggerView.Watch, "debugger_window_watch_view" },
            { eDebuggerView.Globals, "debugger_window_globals_view" },
            { eDebuggerView.Instance, "debugger_window_instance_view" },
            { eDebuggerView.AllInstances, "debugger_window_all_instances_view" },
            { eDebuggerView.SelectedInstance, "debugger_window_selected_instance_view" },
            { eDebuggerView.ResourceView, "debugger_window_resource_view" },
            { eDebuggerView.Callstack, "debugger_window_callstack_view" },
            { eDebuggerView.SurfacesAndTextures, "debugger_window_surfaces_view" },
            { eDebuggerView.Graph, "debugger_window_graph_view" },
            { eDebuggerView.Profiler, "debugger_window_profile_view" },
            { eDebuggerView.Buffers, "debugger_window_buffers_view" },
            { eDebuggerView.RenderState, "debugger_window_renderstate_view" }
        };

        /// <summary>
        /// Holds at most one live gadget per view kind. Entries are added with Dictionary.Add,
        /// which throws on a key that is already present. For that reason, code that recreates a
        /// view destroys the old one first, and the old view's OnDestroyed handler removes its
        /// entry.
        /// </summary>
        private readonly IDictionary<eDebuggerView, GUIBase> m_activeViews = new Dictionary<eDebuggerView, GUIBase>();
        /// <summary>
        /// Desktop tab created by OpenDebugger. It is the focus target and is used to find the
        /// desktop on which dialogs are placed.
        /// </summary>
        private TabItem m_tab;
        /// <summary>
        /// The "main_panel" gadget from the "Debugger" layout. EmbedView adds its views here.
        /// </summary>
        private GUIBase m_panel;
        /// <summary>
        /// True when debug_layout.xml existed at start; it chooses between LoadDebuggerLayout and
        /// the default views.
        /// </summary>
        private bool m_hasLayout = false;
        /// <summary>
        /// Location last received through OnViewSource. RemoveDebugLine sets its Line to -1, and
        /// ResetWindowLayout raises it again so a recreated source view shows it.
        /// </summary>
        private ScriptLocation m_sourceLocation;
        /// <summary>
        /// Snapshot of every desktop taken in Initialise before the debugger changes anything.
        /// RestoreDesktops applies it again, and CloseMyDesktops keeps only the ids it contains.
        /// </summary>
        private DesktopBackup[] m_desktopBackups;
        /// <summary>
        /// Makes SaveDebuggerLayout write at most once per instance, even if the tab's closing
        /// event fires more than once.
        /// </summary>
        private bool m_bLayoutSaved;
        /// <summary>
        /// Starts at -1 until Initialise copies DebuggerManager.LaunchingDesktopId. It only matters
        /// when views are forced onto the current desktop.
        /// </summary>
        private int m_launchingDesktopId = -1;
        /// <summary>
        /// At most one code-error window is shown; a new error closes the previous window.
        /// </summary>
        private Window m_codeErrorWindow;
        /// <summary>
        /// At most one version-error dialog is shown; a new error closes the previous dialog.
        /// </summary>
        private MessageDialog m_messageDialog;
        /// <summary>
        /// True when the LayoutRestore preference is OpenOnCurrentDesktop. In that mode saved
        /// desktop geometry is not applied, every view goes to the launching desktop, and
        /// CloseDebugger skips the desktop restore.
        /// </summary>
        private bool m_bCreateOnCurrentDesktop;
        private Shortcut[] m_shortcuts;
        /// <summary>
        /// Set once by Dispose. CloseDebugger and the asynchronous layout callbacks check it so
        /// they do nothing after disposal.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Tab of whichever debugger is currently open across all instances. OpenDebugger sets it,
        /// the owning instance's Dispose clears it, and Initialise and Close read it.
        /// </summary>
        public static TabItem m_openDebugger;

        /// <summary>
        /// Returns true only when a debugger is open, _isDebugging is false and IDE.Debugging is
        /// true. With _isDebugging true an open session is stopped and the result is false, and
        /// with no open debugger the result is always false.
        /// </summary>
        [PluginFunction("debugger_RestartDebugger", "RestartDebugger", "Restart the Debugger if it's already open", "function")]
        public bool RestartDebugger(bool _isDebugging)
        {
            if (DebuggerManager.IsDebuggerOpen)
            {
                if (_isDebugging)
                {
                    DebuggerManager.StopSession(true);
                }
                else if (IDE.Debugging)
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Forwards the resource pair as a ScriptLocation with line -1, meaning no specific line.
        /// Nothing happens unless something listens on OnViewSource.
        /// </summary>
        [PluginFunction("debugger_OpenDebuggerViewFromTextEditor", "OpenDebuggerViewFromTextEditor", "Open a Debugger View from The Text Editor", "function")]
        public void ViewFromTextEditor(ResourceBase _res, ResourceBase _sub)
        {
            if (DebuggerManager.OnViewSource.HasListeners)
            {
                DebuggerManager.ViewSource( new ScriptLocation(_res, _sub, -1), false);
            }
        }

        /// <summary>
        /// Static, so the package passed to the most recent Initialise is the one every instance
        /// and every static member uses.
        /// </summary>
        internal static ModulePackage Ide;
        public ModulePackage Package { get { return Ide; } }

        /// <summary>
        /// Order matters here. Desktops are recorded before any debugger tab or desktop is created,
        /// the layout is either loaded or built, and only then are the event handlers and shortcuts
        /// attached. Each handler attached here is removed again in Dispose(true).
        /// </summary>
        public void Initialise(ModulePackage _ide)
        {
            Ide = _ide;

            // A project still loading, or a debugger already open, ends here. Focus moves to the
            // existing tab and this instance deactivates itself without subscribing to anything.
            if (!IDE.IsProjectLoadingComplete || m_openDebugger != null)
            {
                _ide.WindowManager.SetFocus(m_openDebugger, true);
                PluginManager.ResourceEditorManager.DeactivateModule(typeof(DebuggerModule), this);
                return;
            }

            DebuggerPreferences.eLayoutRestore layoutRestore = PreferencesManager.Get<DebuggerPreferences.eLayoutRestore>("machine.General Settings.Debugging.LayoutRestore", false);

            // Worked case: the preference OpenOnCurrentDesktop gives true, and any other value
            // gives false, which lets saved desktop positions be applied.
            m_bCreateOnCurrentDesktop = (layoutRestore == DebuggerPreferences.eLayoutRestore.OpenOnCurrentDesktop);
            m_launchingDesktopId = DebuggerManager.LaunchingDesktopId;

            m_debuggerClasses[eDebuggerView.Source] = TextEditorPanel.IsEnabled ? typeof(Debugger_SourceView_CE2) : typeof(Debugger_SourceView_CE2);

            // The ${user_cache_directory} macro is expanded by the file API. The wait call blocks
            // until the existence check completes, so the branch below sees the final result.
            String layoutPath = FileAPIPath.Combine("${user_cache_directory}", "debug_layout.xml");
            m_hasLayout = FileSystem.FileExists(layoutPath).wait() == FileError.OK;
            m_bLayoutSaved = false;

            AddGlobalMenuBar();

            // Must run before LoadDebuggerLayout or OpenDebugger. Otherwise desktops they create
            // would be treated as original ones and would survive CloseMyDesktops.
            SaveDesktops();

            // LoadDebuggerLayout is asynchronous: the tab and views are created later inside its
            // callbacks. The default path below builds everything immediately.
            if (m_hasLayout)
            {
                LoadDebuggerLayout();
            }
            else
            {
                // Desktop id -1 is passed straight to OpenLocalisedDesktopTab, with no saved
                // desktop to target.
                OpenDebugger(-1);
                OpenDefaultViews();
            }

            // Started once per opened debugger and paired with StopTracking in Dispose.
            Debugger_GraphView.BeginTracking();

            _ide.WindowManager.SetFocus(m_tab, true);

            // Pushes the stored realtime setting to the current listeners so the views start in
            // the same state as the preference.
            bool rtEnabled = PreferencesManager.Get<bool>("machine.General Settings.Debugging.RealtimeDebugging", false);
            if (DebuggerManager.OnToggleRealtimeUpdates.HasListeners)
            {
                DebuggerManager.OnToggleRealtimeUpdates.Throw(rtEnabled);
            }

            // Copied once here; PrefsChanged keeps it current when the preference changes later.
            DebuggerManager.USSpelling = PreferencesManager.Get<bool>("cloud.Languages.GML.ukusfunctions", false);

            PreferencesManager.OnChange.DoEveryTime(PrefsChanged);

            DebuggerManager.OnToggleRealtimeUpdates.DoEveryTime(RealtimeToggled);
            DebuggerManager.OnViewSource.DoEveryTime(ViewSource);
            DebuggerManager.OnContinue.DoEveryTime(RemoveDebugLine);
            DebuggerManager.OnConnectionChanged.DoEveryTime(ConnectionChanged);
            DebuggerManager.OnGameHitBreakpoint.DoEveryTime(BringToForeground);
            DebuggerManager.OnCodeError.DoEveryTime(OnCodeError);
            DebuggerManager.OnVersionError.DoEveryTime(OnVersionError);
            DebuggerManager.OnViewWatches.DoEveryTime(OnViewWatches);

            // Kept so CloseDebugger can unregister exactly these shortcuts.
            m_shortcuts = AddShortcuts();
        }

        /// <summary>
        /// Raised by DebuggerManager; opens the watch view as a floating window or focuses the one
        /// that exists.
        /// </summary>
        private void OnViewWatches()
        {
            OpenOrFocus(eDebuggerView.Watch);
        }

        /// <summary>
        /// The OnDestroyed handler compares the destroyed gadget with the current field. A dialog
        /// that closes after being replaced therefore does not clear the reference to its
        /// successor.
        /// </summary>
        private void OnVersionError()
        {
            if (m_messageDialog != null)
            {
                // If there is an existing version error msgbox, close it, as it may be out-dated.
                m_messageDialog.Close(eWindowCloseReason.TabClosed);
            }
            // ShowWarning may return null, in which case no dialog is tracked and no handler is
            // attached.
            m_messageDialog = MessageDialog.ShowWarning("Debugger_VersionError_Title", "Debugger_VersionError");
            if (m_messageDialog != null)
            {
                m_messageDialog.OnDestroyed.DoEveryTime(_g =>
                {
                    if (_g == m_messageDialog)
                    {
                        m_messageDialog = null;
                    }
                });
           }
        }

        /// <summary>
        /// Writes the message to the studio console, replaces any earlier error window, and shows
        /// the text in a read-only box on the desktop that holds the debugger tab.
        /// </summary>
        private void OnCodeError(string _errorMsg)
        {
            // Pop up a warning window to tell the user that the rebuild of their code resulted in syntax errors
            StudioConsole.WriteLine(_errorMsg);
            if (m_codeErrorWindow != null)
            {
                m_codeErrorWindow.Close(eWindowCloseReason.TabClosed);
                m_codeErrorWindow = null;
            }

            // Only the first gadget of the layout is used, and only when it is a Window. Otherwise
            // the error appears in the console alone.
            IList<IGadget> cerGadgets = Ide.WindowManager.CreateLayout("Debugger_CodeErrorDialog");
            if (cerGadgets != null && cerGadgets.Count > 0)
            {
                var win = cerGadgets[0] as Window;
                if (win != null)
                {
                    var textbox = win.FindGadget<MultiLineTextBox>("text_box", true);
                    var btn_close = win.FindGadget<Button>("button_close", true);

                    textbox.ReadOnly = true;
                    textbox.Text = _errorMsg;

                    btn_close.OnButtonClick.DoEveryTime(() =>
                    {
                        win.Close(eWindowCloseReason.TabClosed);
                    });

                    // Placed on the same desktop as the debugger tab, so the error shows next to
                    // the debugger rather than on whichever desktop has focus.
                    Ide.WindowManager.AddWindow(win, false, false, Ide.WindowManager.FindContainingDesktop(m_tab));
                    Ide.WindowManager.SetFocus(win, true);

                    m_codeErrorWindow = win;
                    // Same identity check as for the version dialog: only the window still
                    // recorded here clears the field when destroyed.
                    m_codeErrorWindow.OnDestroyed.DoEveryTime(_g =>
                    {
                        if (_g == m_codeErrorWindow)
                        {
                            m_codeErrorWindow = null;
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Static, so it acts on whichever debugger is open. Closing through the tab control raises
        /// the tab's closing event (which saves the layout) and then its destroyed event (which
        /// stops the session).
        /// </summary>
        internal static void Close()
        {
            if (m_openDebugger != null && !m_openDebugger.Destroyed && m_openDebugger.TabControlGadget != null)
            {
                m_openDebugger.TabControlGadget.CloseTab(m_openDebugger);
            }
        }

        private void BringToForeground()
        {
            DesktopManager.BringToFront(Ide.WindowManager.FindContainingDesktop(m_tab));
        }

        /// <summary>
        /// Does nothing after Dispose. Otherwise the steps run in this order: close the tab,
        /// destroy the remaining views, restore and prune desktops unless in current-desktop mode,
        /// unregister shortcuts, then deactivate the module.
        /// </summary>
        [PluginFunction("__close_debugger", "close_debugger", "Close the debugger", "function")]
        public void CloseDebugger()
        {
            if (!disposed)
            {
                Close();

                // Since we're tracking windows directly now we might as well iterate over m_activeViews and call Destroy on them all
                // That should fire the OnDestroyed event which also removes them from m_activeViews, preventing exceptions below.
                if (m_activeViews != null && m_activeViews.Count > 0)
                {
                    // Iterates a ToList copy because each Destroy triggers an OnDestroyed handler
                    // that removes the entry from m_activeViews.
                    foreach (var dv in m_activeViews.ToList())
                    {
                        if (!dv.Value.Destroyed)
                        {
                            dv.Value.Destroy();
                        }
                    }
                }

                // In current-desktop mode no saved desktop info was applied, so the recorded
                // states are left alone and no desktops are closed.
                if (!m_bCreateOnCurrentDesktop)
                {
                    RestoreDesktops();
                    CloseMyDesktops();
                }
                RemoveShortcuts(m_shortcuts);
                m_shortcuts = null;

                PluginManager.ResourceEditorManager.DeactivateModule(typeof(DebuggerModule), this);
            }
        }

        /// <summary>
        /// Brings the debugger tab to the front, forgets the source location and calls Reset on
        /// every IDebugView. Gadgets are searched both under the tab panel and under each tracked
        /// view, because docked or floating view windows sit outside the tab. Any open code-error
        /// window is also closed.
        /// </summary>
        [PluginFunction("__reset_debugger", "reset_debugger", "Reset the debugger", "function")]
        public void ResetDebugger()
        {
            m_tab.ActivateTab();
            // Cleared so a later ResetWindowLayout does not raise the old location again.
            m_sourceLocation = null;

            List<GUIBase> gadgets = new List<GUIBase>();
            m_tab.TabPanel.FindGadgets(typeof(IDebugView), gadgets, true, true, true);
            foreach (GUIBase view in m_activeViews.Values)
            {
                view.FindGadgets(typeof(IDebugView), gadgets, true, true, true);
            }
            foreach (GUIBase view in gadgets)
            {
                IDebugView dview = view as IDebugView;
                if (dview != null)
                {
                    dview.Reset();
                }
            }

            if (m_codeErrorWindow != null)
            {
                m_codeErrorWindow.Close(eWindowCloseReason.TabClosed);
                m_codeErrorWindow = null;
            }
        }

        /// <summary>
        /// One backup per desktop in depth order. Each backup holds the state of the left, bottom
        /// and right docks plus the DesktopInfo of that desktop.
        /// </summary>
        private void SaveDesktops()
        {
            int count = DesktopManager.DesktopDepthOrder.Count;
            m_desktopBackups = new DesktopBackup[count];
            for (int i = 0; i < count; ++i)
            {
                DesktopBackup backup = new DesktopBackup();
                backup.id = DesktopManager.DesktopDepthOrder[i];
                backup.leftdock = Ide.WindowManager.GetDock(eDockContainerType.LeftDockContainer, backup.id).DockState;
                backup.bottomdock = Ide.WindowManager.GetDock(eDockContainerType.BottomDockContainer, backup.id).DockState;
                backup.rightdock = Ide.WindowManager.GetDock(eDockContainerType.RightDockContainer, backup.id).DockState;
                backup.info = new DesktopInfo(DesktopManager.Get(backup.id), backup.id);
                m_desktopBackups[i] = backup;
            }
        }

        /// <summary>
        /// Desktop info is applied again only to desktops that still exist. Each dock state is then
        /// mapped to an action: Collapsed calls Collapse(true), Invisible calls Hide, and any other
        /// state calls Expand(0.0f).
        /// </summary>
        private void RestoreDesktops()
        {
            foreach (DesktopBackup backup in m_desktopBackups)
            {
                Desktop desktop = DesktopManager.Get(backup.id);
                if (DesktopManager.Exists(backup.id))
                {
                    backup.info.ApplyDesktopInfo(desktop);
                }

                IDockContainer dock = Ide.WindowManager.GetDock(eDockContainerType.LeftDockContainer, backup.id);
                if (backup.leftdock == eDockState.Collapsed)
                {
                    dock.Collapse(true);
                }
                else if (backup.leftdock == eDockState.Invisible)
                {
                    dock.Hide();
                }
                else
                {
                    dock.Expand(0.0f);
                }
                dock = Ide.WindowManager.GetDock(eDockContainerType.BottomDockContainer, backup.id);
                if (backup.bottomdock == eDockState.Collapsed)
                {
                    dock.Collapse(true);
                }
                else if (backup.bottomdock == eDockState.Invisible)
                {
                    dock.Hide();
                }
                else
                {
                    dock.Expand(0.0f);
                }
                dock = Ide.WindowManager.GetDock(eDockContainerType.RightDockContainer, backup.id);
                if (backup.rightdock == eDockState.Collapsed)
                {
                    dock.Collapse(true);
                }
                else if (backup.rightdock == eDockState.Invisible)
                {
                    dock.Hide();
                }
                else
                {
                    dock.Expand(0.0f);
                }
            }
        }

        /// <summary>
        /// Closes every desktop whose id is missing from the snapshot. For example, a snapshot of
        /// {1, 2} with current desktops {1, 2, 5} closes only desktop 5. With no snapshot, nothing
        /// is closed.
        /// </summary>
        private void CloseMyDesktops()
        {
            if (m_desktopBackups == null)
            {
                return;
            }
            // The ids are copied into a list with ToList before any desktop is closed.
            IList<int> toBeClosed = DesktopManager.DesktopDepthOrder.Except(m_desktopBackups.Select(_d => _d.id)).ToList();
            foreach (int id in toBeClosed)
            {
                DesktopManager.Close(id);
            }
        }

        /// <summary>
        /// Creates the debugger tab on the given desktop and records it as the open debugger. It
        /// fills the tab with the "Debugger" layout and finds main_panel inside it. The tab is left
        /// out of the window manager's layout serialization because this class saves its own layout
        /// file.
        /// </summary>
        private void OpenDebugger(int _desktopId)
        {
            m_tab = Ide.WindowManager.OpenLocalisedDesktopTab("Debugger_TabTitle", false, _desktopId);
            m_tab.IgnoreLayoutSerialization = true;
            m_tab.AllowEditTitle = false; //Cannot rename the Debugger
            m_openDebugger = m_tab;// has opened the debugger

            {
                IList<IGadget> dGadgets = Ide.WindowManager.CreateLayout("Debugger");
                // When the layout cannot be created, the missing layout is reported and the method
                // returns early, before m_panel is set and before the tab's close handlers are
                // attached.
                if (dGadgets == null)
                {
                    NorraVio.MissingLayout("Debugger", "OpenDebugger");
                    return;
                }

                foreach (GUIBase ctl in dGadgets)
                {
                    m_tab.AddChildGadget(ctl);
                }
                m_panel = m_tab.FindGadget("main_panel", true);
            }

            // Saving the layout is tied to the tab closing. When the tab is destroyed outside IDE
            // shutdown, any running program is stopped through the "stop_program" command and the
            // debug session ends.
            m_tab.OnTabClosing.DoEveryTime(SaveDebuggerLayout);
            m_tab.OnDestroyed.DoEveryTime(node =>
            {
                if (!IDE.Exiting)
                {
                    if (IDE.Debugging)
                    {
                        Command.execute("stop_program");
                    }

                    DebuggerManager.StopSession(false);
                }
            });
        }

        /// <summary>
        /// Builds an XML tree with a "Debugger" root whose TabId is the desktop holding the tab. It
        /// contains one desktop node per desktop carrying the active tab ids of its three docks. It
        /// also holds one node per tracked view: "Embedded" when the view has no window, and
        /// "Floating" with full WindowInfo otherwise. Docked windows count as "Floating" too, and
        /// their dock placement is kept inside WindowInfo.
        /// </summary>
        private void SaveDebuggerLayout()
        {
            if (m_bLayoutSaved)
            {
                return;
            }

            // Set before any work is done, so a second closing event returns at the top even while
            // this write is still in progress.
            m_bLayoutSaved = true;

            XmlDocument layout = new XmlDocument();
            XmlElement xmlRootNode = layout.CreateElement("Debugger");
            layout.AppendChild(xmlRootNode);

            xmlRootNode.SetAttribute("TabId", Ide.WindowManager.FindContainingDesktop(m_tab).ToString());

            IList<int> desktops = DesktopManager.DesktopDepthOrder;
            foreach (int id in desktops)
            {
                // First save off the layout for all the desktops
                XmlElement xmlDesktopNode = new DesktopInfo(DesktopManager.Get(id), id).SaveLayout(layout, xmlRootNode);

                IDockContainer leftdock = Ide.WindowManager.GetDock(eDockContainerType.LeftDockContainer, id);
                IDockContainer bottomdock = Ide.WindowManager.GetDock(eDockContainerType.BottomDockContainer, id);
                IDockContainer rightdock = Ide.WindowManager.GetDock(eDockContainerType.RightDockContainer, id);
                xmlDesktopNode.SetAttribute("LeftDock", leftdock.GetActiveTabID());
                xmlDesktopNode.SetAttribute("BottomDock", bottomdock.GetActiveTabID());
                xmlDesktopNode.SetAttribute("RightDock", rightdock.GetActiveTabID());
            }

            // Then save off the layout for each window
            foreach (KeyValuePair<eDebuggerView, GUIBase> view in m_activeViews)
            {
                eDebuggerView key = view.Key;
                GUIBase value = view.Value;
                // A view from FloatingOrDockedView is itself a Window, while an embedded view sits
                // in the tab panel. When GetParentWindow finds no window either, the view is
                // recorded as embedded.
                Window w = value as Window;
                if (w == null)
                {
                    w = value.GetParentWindow();
                }

                if (w == null)
                {
                    XmlElement xmlEmbeddedNode = layout.CreateElement("Embedded");
                    xmlRootNode.AppendChild(xmlEmbeddedNode);
                    xmlEmbeddedNode.SetAttribute("View", key.ToString());
                }
                else
                {
                    // Window is floating, save as is
                    XmlElement xmlFloatedNode = layout.CreateElement("Floating");
                    xmlRootNode.AppendChild(xmlFloatedNode);
                    xmlFloatedNode.SetAttribute("View", key.ToString());
                    new WindowInfo(w).SaveLayout(layout, xmlFloatedNode);
                }
            }

            string layoutPath = FileAPIPath.Combine("${user_cache_directory}", "debug_layout.xml");
            string layoutFolder = FileAPIPath.GetDirectoryName(layoutPath);
            // The write happens inside the DirectoryExists callback, so it may finish after this
            // method returns. The folder is created first when it is missing, and both steps block
            // with wait inside the callback.
            FileSystem.DirectoryExists(layoutFolder, delegate (object _result, object _meh)
            {
                if ((FileError)_result != FileError.OK)
                {
                    FileSystem.CreateDirectory(layoutFolder).wait();
                }
                FileSystem.WriteXML(layoutPath, layout).wait();
            });
        }

        /// <summary>
        /// Reads the saved XML asynchronously, in two phases. First, inside the read callback,
        /// missing desktops are recreated and saved desktop geometry is applied. Second, once the
        /// window manager has finished its next layout pass, the tab is opened, the views are
        /// rebuilt and docks, proportions, tab order and active dock tabs are restored. Both phases
        /// stop when the module has been disposed in the meantime.
        /// </summary>
        private void LoadDebuggerLayout()
        {
            FileSystem.ReadXML(FileAPIPath.Combine("${user_cache_directory}", "debug_layout.xml"), (_result, _data) =>
            {
                // A failed read, or anything that is not an XmlDocument, leaves the debugger
                // without a tab or views.
                if (!(_result is XmlDocument layout))
                {
                    return;
                }

                if (disposed)
                {
                    // Destroyed before load occurred!
                    return;
                }

                XmlNode xmlRootNode = layout.SelectSingleNode("Debugger");

                XmlNodeList xmlEmbedded = xmlRootNode.SelectNodes("Embedded");
                XmlNodeList xmlFloated = xmlRootNode.SelectNodes("Floating");
                XmlAttribute tabAttr = xmlRootNode.Attributes["TabId"];
                // TabId defaults to -1 when the attribute is missing. If the attribute is present
                // but not a number, int.TryParse sets the value to 0, so TabId="abc" gives 0, not
                // -1.
                int debuggerTab = -1;
                if (tabAttr != null)
                {
                    int.TryParse(tabAttr.Value, out debuggerTab);
                }

                XmlNodeList xmlDesktops = xmlRootNode.SelectNodes("Desktop");

                // Skipped in current-desktop mode. Desktop nodes are keyed by their id, so with
                // duplicate ids the last node wins.
                if (xmlDesktops != null && !m_bCreateOnCurrentDesktop)
                {
                    IDictionary<int, DesktopInfo> dInfos = new Dictionary<int, DesktopInfo>();
                    foreach (XmlNode desktopInfoNode in xmlDesktops)
                    {
                        DesktopInfo info = DesktopInfo.LoadLayout(desktopInfoNode);
                        dInfos[info.id] = info;
                    }

                    IList<int> existingDesktops = new List<int>(DesktopManager.DesktopDepthOrder);
                    foreach (KeyValuePair<int, DesktopInfo> kv in dInfos)
                    {
                        DesktopInfo info = kv.Value;
                        int id = info.id;

                        if (!existingDesktops.Contains(info.id))
                        {
                            // We're missing a desktop, create it.
                            int x = -1;
                            int y = -1;
                            // A recreated desktop takes its saved size, clamped to at least 1×1. A
                            // saved width of 0 becomes 1, while position -1, -1 is passed
                            // unchanged.
                            int w = Math.Max(1, (int)info.width);
                            int h = Math.Max(1, (int)info.height);
                            string _name = MacroExpansion.Expand("${project_name}");
                            // The last argument is false only for the desktop whose saved id
                            // equals TabId.
                            id = Ide.WindowManager.AddDesktop(x, y, w, h, _name, info.id != debuggerTab);
                        }

                        // AddDesktop may return an id that differs from the saved one. For
                        // example, saved desktop 3 recreated as 7 has no entry 7, so a warning is
                        // logged and desktop 7 keeps its default geometry. If it comes back as 3,
                        // the saved info is applied.
                        if (!dInfos.ContainsKey(id))
                        {
                            Log.WriteLine(eLog.Warn, "Debugger missing desktop " + id);
                            continue;
                        }

                        info = dInfos[id];
                        Desktop desktop = DesktopManager.Get(id);
                        info.ApplyDesktopInfo(desktop);
                    }
                }

                // Deferred to the next post-layout event, so desktops created above are fully laid
                // out before windows are placed on them. DoOnce makes the handler run a single
                // time.
                WindowManager.OnPostLayout.DoOnce(() =>
                {
                    if (disposed)
                    {
                        // They closed while the ui was loading!
                        return;
                    }
                    // The saved id is kept so dock-tab activation later on can map it to the
                    // desktop actually used.
                    int oldDbgTab = debuggerTab;
                    if (!DesktopManager.DesktopDepthOrder.Contains(debuggerTab))
                    {
                        // If the saved desktop no longer exists, the debugger tab goes to the
                        // first desktop in depth order.
                        debuggerTab = DesktopManager.DesktopDepthOrder[0];
                    }

                    // In current-desktop mode the saved desktop is ignored. The launching desktop
                    // is used instead, and the primary desktop replaces it when it has since
                    // closed.
                    if (m_bCreateOnCurrentDesktop)
                    {
                        if (!DesktopManager.DesktopDepthOrder.Contains(m_launchingDesktopId))
                        {
                            m_launchingDesktopId = DesktopManager.PrimaryDesktop;
                        }
                        debuggerTab = m_launchingDesktopId;
                    }

                    OpenDebugger(debuggerTab);

                    // Each valid Embedded node goes back into the main panel without taking focus.
                    // Nodes without a View attribute, or whose name does not parse as a view kind,
                    // are skipped.
                    if (xmlEmbedded != null)
                    {
                        foreach (XmlNode view in xmlEmbedded)
                        {
                            XmlAttributeCollection atts = view.Attributes;

                            if (atts == null)
                            {
                                continue;
                            }

                            XmlAttribute viewAtt = atts["View"];
                            eDebuggerView dViewEnum;

                            if (viewAtt == null || string.IsNullOrEmpty(viewAtt.Value) ||
                                !Enum.TryParse(viewAtt.Value, out dViewEnum))
                            {
                                continue;
                            }

                            // An already tracked view of the same kind is destroyed first. Its
                            // OnDestroyed handler removes the entry, so the Add inside EmbedView
                            // does not meet a duplicate key.
                            if (m_activeViews.TryGetValue(dViewEnum, out var existingView))
                            {
                                existingView.Destroy();
                            }
                            EmbedView(dViewEnum, false);
                        }
                    }

                    if (xmlFloated != null)
                    {
                        IDictionary<eDebuggerView, WindowInfo> floatedViews = new Dictionary<eDebuggerView, WindowInfo>();

                        foreach (XmlNode view in xmlFloated)
                        {
                            XmlAttributeCollection atts = view.Attributes;
                            if (atts == null)
                            {
                                continue;
                            }
                            XmlAttribute viewAtt = atts["View"];
                            eDebuggerView dViewEnum;
                            if (viewAtt == null || string.IsNullOrEmpty(viewAtt.Value) ||
                                !Enum.TryParse(viewAtt.Value, out dViewEnum))
                            {
                                continue;
                            }
                            if (m_activeViews.TryGetValue(dViewEnum, out var existingView))
                            {
                                existingView.Destroy();
                            }


                            // Window geometry and dock placement are read from the node's "Window"
                            // child. In current-desktop mode the saved desktop is replaced with
                            // the launching one.
                            WindowInfo info = new WindowInfo("Window");
                            info.LoadLayout(view.SelectSingleNode("Window"));
                            if (m_bCreateOnCurrentDesktop)
                            {
                                info.desktop = m_launchingDesktopId;
                            }
                            floatedViews.Add(dViewEnum, info);
                        }

                        IOrderedEnumerable<KeyValuePair<eDebuggerView, WindowInfo>> sorted = floatedViews.OrderBy(_p => _p.Value.dock_list_index);

                        Dictionary<Window, float> windowProportions = new Dictionary<Window, float>();
                        Dictionary<Window, WindowInfo> windowInfo = new Dictionary<Window, WindowInfo>();

                        foreach (KeyValuePair<eDebuggerView, WindowInfo> kv in sorted)
                        {
                            // The windows are docked in their saved list order so that the tabs keep their order.
                            eDebuggerView dViewEnum = kv.Key;
                            WindowInfo info = kv.Value;
                            // Called with no dock and floating false, so the window is created and
                            // tracked but not placed. The code below decides whether it is docked
                            // or added as a free window.
                            Window window = FloatingOrDockedView(dViewEnum, null, -1, false, false);
                            window.Top = info.top;
                            window.Bottom = info.bottom;
                            window.Left = info.left;
                            window.Right = info.right;
                            window.Width = info.width;
                            window.Height = info.height;

                            // A window with a dock type goes back into its dock, found by type,
                            // desktop and the floating-dock Guid (Guid.Empty when there is no
                            // floating dock). A missing floating dock is created from the saved
                            // info, and a missing tab is created with its saved id and names.
                            if (info.dock_type != eDockContainerType.None)
                            {
                                window.UpdateLayout(false, false, null, null, null, 1f, 0.0f, 0.0f);
                                Guid dockInfoID = info.floatingDockInfo != null ? info.floatingDockInfo.id : Guid.Empty;
                                IDockContainer dock = Ide.WindowManager.GetDock(info.dock_type, info.desktop, dockInfoID);

                                // Next, create the floating dock if the initial retrieval wasn't successful.
                                // Then use the provided information to create a floating dock that can be found in the future
                                if (dock == null && info.floatingDockInfo != null)
                                {
                                    dock = Ide.WindowManager.CreateFloatingDock(info.floatingDockInfo, info.desktop);
                                }
                                if (dock != null)
                                {
                                    // Try to find the tab, if the tab can't be found, let's create it, using the given ids and localized name information.
                                    int dockTabIndex = dock.FindDockTab(info.dock_tab_id);
                                    if (dockTabIndex == -1)
                                    {
                                        dockTabIndex = dock.CreateTab(info.dock_tab_name, info.dock_tab_localise_name, info.dock_tab_localise_args, info.dock_tab_id);
                                    }

                                    dock.DockGadget(window, dockTabIndex, true, info.dock_list_index, false);

                                    // Store the dock proportion for order validation on the specific dock.
                                    if (info.dock_proportion > 0.0f)
                                    {
                                        windowProportions.Add(window, info.dock_proportion);
                                    }

                                }
                            }
                            else
                            {
                                // A window without a dock type is added as a free window on its
                                // saved desktop.
                                Ide.WindowManager.AddWindow(window, false, false, info.desktop);
                            }
                            windowInfo[window] = info;
                        }

                        // At last, reorder the proportions against the windows so the windows and docks resize to the last known size they were.
                        List<ProportionInfo> fProportions = new List<ProportionInfo>();
                        foreach (KeyValuePair<Window, float> kv in windowProportions)
                        {
                            Window window = kv.Key;
                            float proportion = kv.Value;

                            // Map the proportions to the new dock tab and dock cells
                            IDockContainer dock = Ide.WindowManager.FindContainingDock(window, out int tab, out int cell, out _);
                            if (dock != null)
                            {
                                // One entry per dock and tab, seeded with the current proportion
                                // of every cell so that cells without saved values keep theirs.
                                // For example, cells [1, 1, 1] with saved values 0.5 for cell 0
                                // and 2 for cell 2 become [0.5, 1, 2].
                                ProportionInfo info = fProportions.Find(_x => _x.dock == dock && _x.Tab == tab);
                                if (info == null)
                                {
                                    info = new ProportionInfo();
                                    info.Tab = tab;
                                    info.dock = dock;
                                    info.Proportions = new Dictionary<int, float>();

                                    for (int c = 0; c < dock.GetDockedCount(tab); c++)
                                    {
                                        info.Proportions[c] = dock.GetCellProportion(tab, c);
                                    }

                                    fProportions.Add(info);
                                }
                                info.Proportions[cell] = proportion;
                            }
                        }
                        foreach (ProportionInfo info in fProportions)
                        {
                            // Applied once per dock tab after all windows are in place, so later
                            // docking cannot undo the sizes.
                            info.dock.SetCellProportions(info.Tab, info.Proportions);
                        }

                        // And finish by sorting the tabs for docks, as somehow dock.DockGadget doesn't always respect the order we request it.
                        foreach (KeyValuePair<Window, WindowInfo> kv in windowInfo)
                        {
                            if (kv.Value.dock_type == eDockContainerType.None)
                            {
                                continue;
                            }
                            Guid dockInfoID = kv.Value.floatingDockInfo != null ? kv.Value.floatingDockInfo.id : Guid.Empty;
                            IDockContainer dock = Ide.WindowManager.GetDock(kv.Value.dock_type, kv.Value.desktop, dockInfoID);
                            if (dock == null)
                            {
                                continue;
                            }

                            // Tabs already at their saved index are left alone; any other tab is
                            // moved from its current index to the saved index.
                            int currentTab = dock.FindDockTab(kv.Value.dock_tab_id);
                            if (currentTab == kv.Value.dock_tab_index)
                            {
                                continue;
                            }

                            dock.MoveTab(currentTab, kv.Value.dock_tab_index);
                        }
                    }

                    // Activates the saved active tab of each dock. The saved debugger desktop id
                    // is mapped to the desktop the tab really opened on, and current-desktop mode
                    // sends every node to the launching desktop. A saved tab id that no longer
                    // exists is ignored.
                    if (xmlDesktops != null)
                    {
                        foreach (XmlNode desktopInfoNode in xmlDesktops)
                        {
                            DesktopInfo dInfo = DesktopInfo.LoadLayout(desktopInfoNode);
                            int id = dInfo.id == oldDbgTab ? debuggerTab : dInfo.id;

                            if (m_bCreateOnCurrentDesktop)
                            {
                                id = m_launchingDesktopId;
                            }

                            IDockContainer left = Ide.WindowManager.GetDock(eDockContainerType.LeftDockContainer, id);
                            IDockContainer bottom = Ide.WindowManager.GetDock(eDockContainerType.BottomDockContainer, id);
                            IDockContainer right = Ide.WindowManager.GetDock(eDockContainerType.RightDockContainer, id);

                            XmlAttributeCollection atts = desktopInfoNode.Attributes;
                            if (atts == null)
                            {
                                continue;
                            }

                            XmlAttribute viewAtt = atts["LeftDock"];
                            if (viewAtt != null)
                            {
                                int index = left.FindDockTab(viewAtt.Value);
                                if (index != -1)
                                {
                                    left.ActivateTab(index);
                                }
                            }
                            viewAtt = atts["BottomDock"];
                            if (viewAtt != null)
                            {
                                int index = bottom.FindDockTab(viewAtt.Value);
                                if (index != -1)
                                {
                                    bottom.ActivateTab(index);
                                }
                            }
                            viewAtt = atts["RightDock"];
                            if (viewAtt != null)
                            {
                                int index = right.FindDockTab(viewAtt.Value);
                                if (index != -1)
                                {
                                    right.ActivateTab(index);
                                }
                            }
                        }
                    }
                });
            });
        }

        /// <summary>
        /// Any state other than Connected clears the current execution line.
        /// </summary>
        private void ConnectionChanged(eConnectionState _connection)
        {
            if (_connection != eConnectionState.Connected)
            {
                RemoveDebugLine();
            }
        }

        /// <summary>
        /// Sets Line to -1 on the ScriptLocation object received through OnViewSource, so every
        /// holder of that same object sees the cleared line. It is also subscribed to OnContinue,
        /// so continuing clears it as well.
        /// </summary>
        private void RemoveDebugLine()
        {
            if (m_sourceLocation != null)
            {
                m_sourceLocation.Line = -1;
            }
        }

        /// <summary>
        /// Remembers the location for ResetWindowLayout and brings the debugger tab forward.
        /// </summary>
        private void ViewSource(ScriptLocation _scriptLocation)
        {
            m_sourceLocation = _scriptLocation;
            m_tab.ActivateTab();
        }

#region Debugger Views

        /// <summary>
        /// Embeds the source view in the main panel, then docks the other views on desktop -1 into
        /// named dock tabs: variables, instances, misc and graphics in the bottom dock, and
        /// resources in the left dock. Each tab is looked up before it is created, so calling this
        /// again after a reset reuses the existing tabs.
        /// </summary>
        private void OpenDefaultViews()
        {
            EmbedView(eDebuggerView.Source, true);

            IDockContainer left = Ide.WindowManager.GetDock(eDockContainerType.LeftDockContainer, -1);
            IDockContainer bottom = Ide.WindowManager.GetDock(eDockContainerType.BottomDockContainer, -1);
            IDockContainer right = Ide.WindowManager.GetDock(eDockContainerType.RightDockContainer, -1);

            // Set up tabs
            int vartab = bottom.FindDockTab("debugger_variables");
            if (vartab == -1)
            {
                vartab = bottom.CreateTab("Debugger_Dock_Variables", "debugger_variables");
            }
            int instab = bottom.FindDockTab("debugger_instances");
            if (instab == -1)
            {
                instab = bottom.CreateTab("Debugger_Dock_Instance", "debugger_instances");
            }

            int misctab = bottom.FindDockTab("debugger_misc");
            if (misctab == -1)
            {
                misctab = bottom.CreateTab("Debugger_Dock_Misc", "debugger_misc");
            }
            int graphicstab = bottom.FindDockTab("debugger_graphics");
            if (graphicstab == -1)
            {
                graphicstab = bottom.CreateTab("Debugger_Dock_Graphics", "debugger_graphics");
            }
            int debuggertab = left.FindDockTab("debugger_resources");
            if (debuggertab == -1)
            {
                debuggertab = left.CreateTab("Debugger_Dock_Debugger", "debugger_resources");
            }

            // Docking order sets the cell order inside each tab, and the proportion tables below
            // are keyed by those cell indices.
            FloatingOrDockedView(eDebuggerView.Locals, bottom, vartab);
            FloatingOrDockedView(eDebuggerView.Globals, bottom, vartab);
            FloatingOrDockedView(eDebuggerView.Watch, bottom, vartab);

            FloatingOrDockedView(eDebuggerView.Instance, bottom, instab);
            FloatingOrDockedView(eDebuggerView.AllInstances, bottom, instab);
            FloatingOrDockedView(eDebuggerView.SelectedInstance, bottom, instab);

            FloatingOrDockedView(eDebuggerView.Graph, left, debuggertab);
            FloatingOrDockedView(eDebuggerView.ResourceView, left, debuggertab);
            FloatingOrDockedView(eDebuggerView.Callstack, left, debuggertab);
            
            FloatingOrDockedView(eDebuggerView.RenderState, bottom, graphicstab);
            FloatingOrDockedView(eDebuggerView.SurfacesAndTextures, bottom, graphicstab);
            
            FloatingOrDockedView(eDebuggerView.Profiler, bottom, misctab);
            FloatingOrDockedView(eDebuggerView.Buffers, bottom, misctab);

            // Set up proportions
            bottom.SetCellProportions(vartab, new Dictionary<int, float>()
            {
                { 0, 1f },
                { 1, 1f },
                { 2, 1f }
            });

            bottom.SetCellProportions(instab, new Dictionary<int, float>()
            {
                { 0, 1f },
                { 1, 1f },
                { 2, 1f }
            });

            bottom.SetCellProportions(misctab, new Dictionary<int, float>()
            {
                { 0, 1f },
                { 1, 1f }
            });

            bottom.SetCellProportions(graphicstab, new Dictionary<int, float>()
            {
                { 0, 1f },
                { 1, 1f }
            });

            // Graph, resource view and call stack in that order. The resource view in the middle
            // cell gets 2 against 0.5 for each neighbour, four times either of them.
            left.SetCellProportions(debuggertab, new Dictionary<int, float>()
            {
                { 0, 0.5f },
                { 1, 2f },
                { 2, 0.5f }
            });

            // Set up active tabs
            bottom.ActivateTab(vartab);
            left.ActivateTab(debuggertab);
        }

        /// <summary>
        /// The first gadget of "Debugger_MenuBar" must be a MenuBar; otherwise the missing layout
        /// is reported and no menu is added. Each entry found opens or focuses one view kind,
        /// "resetlayout" calls ResetWindowLayout, and entries missing from the layout are skipped.
        /// </summary>
        private void AddGlobalMenuBar()
        {
            IList<IGadget> dGadgets = Ide.WindowManager.CreateLayout("Debugger_MenuBar");
            if (dGadgets == null || dGadgets.Count == 0)
            {
                NorraVio.MissingLayout("Debugger_MenuBar", "AddGlobalMenuBar");
                return;
            }

            var bar = dGadgets[0] as MenuBar;
            if (bar == null)
            {
                NorraVio.MissingLayout("Debugger_MenuBar", "AddGlobalMenuBar");
                return;
            }

            Ide.WindowManager.RegisterMenuBar(bar);


            MenuEntry entry;

            entry = bar.RetrieveMenuEntry("resource", true);
            if (entry != null)
            {
                entry.OnButtonClick.DoEveryTime(delegate { OpenOrFocus(eDebuggerView.ResourceView); });
            }

            entry = bar.RetrieveMenuEntry("source", true);
            if (entry != null)
            {
                entry.OnButtonClick.DoEveryTime(delegate { OpenOrFocus(eDebuggerView.Source); });
            }

            entry = bar.RetrieveMenuEntry("callstack", true);
            if (entry != null)
            {
                entry.OnButtonClick.DoEveryTime(delegate { OpenOrFocus(eDebuggerView.Callstack); });
            }

            entry = bar.RetrieveMenuEntry("locals", true);
            if (entry != null)
            {
                entry.OnButtonClick.DoEveryTime(delegate { OpenOrFocus(eDebuggerView.Locals); });
            }

            entry = bar.RetrieveMenuEntry("globals", true);
            if (entry != null)
            {
                entry.OnButtonClick.DoEveryTime(delegate { OpenOrFocus(eDebuggerView.Globals); });
            }

            entry = bar.RetrieveMenuEntry("instance", true);
            if (entry != null)
            {
                entry.OnButtonClick.DoEveryTime(delegate { OpenOrFocus(eDebuggerView.Instance); });
            }

            entry = bar.RetrieveMenuEntry("watch", true);
            if (entry != null)
            {
                entry.OnButtonClick.DoEveryTime(delegate { OpenOrFocus(eDebuggerView.Watch); });
            }

            entry = bar.RetrieveMenuEntry("allinstances", true);
            if (entry != null)
            {
                entry.OnButtonClick.DoEveryTime(delegate { OpenOrFocus(eDebuggerView.AllInstances); });
            }

            entry = bar.RetrieveMenuEntry("selectedinstance", true);
            if (entry != null)
            {
                entry.OnButtonClick.DoEveryTime(delegate { OpenOrFocus(eDebuggerView.SelectedInstance); });
            }

            entry = bar.RetrieveMenuEntry("surfaces", true);
            if (entry != null)
            {
                entry.OnButtonClick.DoEveryTime(delegate { OpenOrFocus(eDebuggerView.SurfacesAndTextures); });
            }

            entry = bar.RetrieveMenuEntry("renderstate", true);
            if (entry != null)
            {
                entry.OnButtonClick.DoEveryTime(delegate { OpenOrFocus(eDebuggerView.RenderState); });
            }

            entry = bar.RetrieveMenuEntry("buffers", true);
            if (entry != null)
            {
                entry.OnButtonClick.DoEveryTime(delegate { OpenOrFocus(eDebuggerView.Buffers); });
            }

            entry = bar.RetrieveMenuEntry("graph", true);
            if (entry != null)
            {
                entry.OnButtonClick.DoEveryTime(delegate { OpenOrFocus(eDebuggerView.Graph); });
            }

            entry = bar.RetrieveMenuEntry("profiler", true);
            if (entry != null)
            {
                entry.OnButtonClick.DoEveryTime(delegate { OpenOrFocus(eDebuggerView.Profiler); });
            }

            entry = bar.RetrieveMenuEntry("resetlayout", true);
            if (entry != null)
            {
                entry.OnButtonClick.DoEveryTime(ResetWindowLayout);
            }
        }

        /// <summary>
        /// Deletes the saved layout, blocking until done, so the next launch uses the defaults, and
        /// updates m_hasLayout. It then destroys every view, rebuilds the default views and raises
        /// the last source location again so the new source view shows it.
        /// </summary>
        private void ResetWindowLayout()
        {
            string layoutPath = FileAPIPath.Combine("${user_cache_directory}", "debug_layout.xml");
            FileSystem.DeleteFile(layoutPath).wait();

            m_hasLayout = FileSystem.FileExists(layoutPath).wait() == FileError.OK;
            // Iterates a copy, and TryGetValue passes over entries already removed by an earlier
            // Destroy in the same loop.
            foreach (KeyValuePair<eDebuggerView, GUIBase> view in m_activeViews.ToList())
            {
                if (m_activeViews.TryGetValue(view.Key, out var viewInstance))
                {
                    viewInstance.Destroy();
                }
            }
            OpenDefaultViews();

            if (m_sourceLocation != null && DebuggerManager.OnViewSource.HasListeners)
            {
                DebuggerManager.OnViewSource.Throw(m_sourceLocation);
            }
        }

        /// <summary>
        /// An open view of this kind is only focused. Otherwise a new floating window is created
        /// and focused, so the menu never produces a duplicate view.
        /// </summary>
        private void OpenOrFocus(eDebuggerView _resourceView)
        {
            if (m_activeViews.TryGetValue(_resourceView, out var existingView))
            {
                Ide.WindowManager.SetFocus(existingView, true);
            }
            else
            {
                FloatingOrDockedView(_resourceView, null, -1, true);
            }
        }

        /// <summary>
        /// Creates the view gadget, adds it to the main panel and records it until it is destroyed.
        /// An unknown kind calls NorraVio.BreakDebugger and returns null. A kind that is already
        /// tracked makes the Add below throw, so callers remove the old view first.
        /// </summary>
        private GUIBase EmbedView(eDebuggerView _view, bool _focus = true)
        {
            if (!m_debuggerClasses.TryGetValue(_view, out var viewType))
            {
                NorraVio.BreakDebugger();
                return null;
            }

            GUIBase ctl = (GUIBase)Activator.CreateInstance(viewType);
            m_panel.AddChildGadget(ctl);
            if (_focus)
            {
                Ide.WindowManager.SetFocus(m_tab, true);
            }

            m_activeViews.Add(_view, ctl);
            ctl.OnDestroyed.DoEveryTime(_g =>
            {
                m_activeViews.Remove(_view);
            });

            return ctl;
        }

        /// <summary>
        /// Wraps a new view gadget in a closable, hideable, expandable Window with the view's style
        /// name, and can work three ways. It adds the window to the window manager when _floating
        /// is true, and docks it into _dock at _tabIndex when a dock is given. With neither, it
        /// returns the window unplaced for the caller to position. The window is tracked in
        /// m_activeViews until destroyed.
        /// </summary>
        private Window FloatingOrDockedView(eDebuggerView _view, IDockContainer _dock, int _tabIndex, bool _floating = false, bool _focus = true)
        {
            Window window = new Window(eWindowFlags.CanHide | eWindowFlags.CanClose | eWindowFlags.CanExpand);
            // The owner is set before the table lookups, so the window is already owned when a
            // missing kind makes the method return null.
            Ide.WindowManager.SetOwner(window);

            if (!m_debuggerClasses.TryGetValue(_view, out var dViewGadget))
            {
                NorraVio.BreakDebugger();
                return null;
            }

            if (!m_viewStylenames.TryGetValue(_view, out var dViewStyle))
            {
                NorraVio.BreakDebugger();
                return null;
            }

            window.StyleName = dViewStyle;
            GUIBase ctl = (GUIBase)Activator.CreateInstance(dViewGadget);

            window.AddChildGadget(ctl);

            if (_floating)
            {
                Ide.WindowManager.AddWindow(window);
                if (_focus)
                {
                    Ide.WindowManager.SetFocus(window, true);
                }
            }
            else
            {
                // With a null dock and _floating false, nothing places the window;
                // LoadDebuggerLayout relies on this to place windows itself.
                _dock?.DockGadget(window, _tabIndex, true, -1, _focus);
            }

            m_activeViews.Add(_view, window);
            window.OnDestroyed.DoEveryTime(_g =>
            {
                m_activeViews.Remove(_view);
            });

            return window;
        }

#endregion

        // Captured Preference changes here
        private static void PrefsChanged(List<string> _changed)
        {
            // Check if RealtimeDebugging has changed.
            if (_changed.Any(_c => _c == "machine.General Settings.Debugging.RealtimeDebugging"))
            {
                // Read new value
                bool rtEnabled = PreferencesManager.Get<bool>("machine.General Settings.Debugging.RealtimeDebugging", false);

                // Throw
                if (DebuggerManager.OnToggleRealtimeUpdates.HasListeners)
                {
                    DebuggerManager.OnToggleRealtimeUpdates.Throw(rtEnabled);
                }
            }

            // Check if US spelling has changed
            if (_changed.Any(_c => _c == "cloud.Languages.GML.ukusfunctions"))
            {
                DebuggerManager.USSpelling = PreferencesManager.Get<bool>("cloud.Languages.GML.ukusfunctions", false);
            }
        }

        /// <summary>
        /// Handler for OnToggleRealtimeUpdates: stores the new value and saves the preferences
        /// under ${user_directory} right away.
        /// </summary>
        private void RealtimeToggled(bool _enabled)
        {
            PreferencesManager.Set("machine.General Settings.Debugging.RealtimeDebugging", _enabled);
            PreferencesManager.Save("${user_directory}", true);
        }

#region Keyboard Shortcuts

        /// <summary>
        /// Registers the five debugger hotkeys through cp and drops any that came back null.
        /// "Debug" is bound to Restart and "Run" to Continue.
        /// </summary>
        private Shortcut[] AddShortcuts()
        {
            List<Shortcut> shortcuts = new List<Shortcut>
            {
                cp("Run", Continue),
                cp("Debug", Restart),
                cp("Step Into", StepInto),
                cp("Step Over", StepOver),
                cp("Step Out", StepOut)
            };
            shortcuts.RemoveAll(shortcut => shortcut == null);
            return shortcuts.ToArray();
        }

        /// <summary>
        /// Unregisters each shortcut in turn. A failure is logged and the loop moves on to the next
        /// shortcut. A null array does nothing.
        /// </summary>
        private void RemoveShortcuts(Shortcut[] shortcuts)
        {
            if (shortcuts == null)
            {
                return;
            }

            foreach (var x in shortcuts)
            {
                if (!KeyboardShortcutManager.UnregisterShortcut(x))
                {
                    Log.WriteLine(eLog.Error, $"Error removing shortcut from {nameof(DebuggerModule)}");
                }
            }
        }

        /// <summary>
        /// Does nothing unless DebuggerManager is Connected, and raises OnContinue only when it has
        /// listeners. This instance's RemoveDebugLine is one of those listeners.
        /// </summary>
        [PluginFunction("debugger_continue", null, "Continue Execution", "command")]
        public void Continue()
        {
            if (DebuggerManager.Connection != eConnectionState.Connected)
            {
                return;
            }

            if (DebuggerManager.OnContinue.HasListeners)
            {
                DebuggerManager.OnContinue.Throw();
            }
        }
        /// <summary>
        /// Carries no PluginFunction attribute and is reached through the "Debug" hotkey. Like the
        /// step commands, it raises its event only while Connected and only when the event has
        /// listeners.
        /// </summary>
        public void Restart()
        {
            if (DebuggerManager.Connection != eConnectionState.Connected)
            {
                return;
            }

            if (DebuggerManager.OnRestartGame.HasListeners)
            {
                DebuggerManager.OnRestartGame.Throw();
            }
        }

        /// <summary>
        /// Same guard as Continue: ignored while not Connected, and raised only when OnStepInto has
        /// listeners.
        /// </summary>
        [PluginFunction("debugger_step_into", null, "Step Into Function", "command")]
        public void StepInto()
        {
            if (DebuggerManager.Connection != eConnectionState.Connected)
            {
                return;
            }

            if (DebuggerManager.OnStepInto.HasListeners)
            {
                DebuggerManager.OnStepInto.Throw();
            }
        }
        /// <summary>
        /// Same guard as Continue: ignored while not Connected, and raised only when OnStepOver has
        /// listeners.
        /// </summary>
        [PluginFunction("debugger_step_over", null, "Step Over Function", "command")]
        public void StepOver()
        {
            if (DebuggerManager.Connection != eConnectionState.Connected)
            {
                return;
            }

            if (DebuggerManager.OnStepOver.HasListeners)
            {
                DebuggerManager.OnStepOver.Throw();
            }
        }
        /// <summary>
        /// Same guard as Continue: ignored while not Connected, and raised only when OnStepOut has
        /// listeners.
        /// </summary>
        [PluginFunction("debugger_step_out", null, "Step Out of Function", "command")]
        public void StepOut()
        {
            if (DebuggerManager.Connection != eConnectionState.Connected)
            {
                return;
            }

            if (DebuggerManager.OnStepOut.HasListeners)
            {
                DebuggerManager.OnStepOut.Throw();
            }
        }

#endregion

        /// <summary>
        /// Builds a ModuleShortcut bound to this module and registers it with the keyboard manager.
        /// A null action logs an error and returns null, which AddShortcuts then filters out.
        /// </summary>
        private Shortcut cp(string hotkeyName, Action action)
        {
            if (action == null)
            {
                Log.WriteLine(eLog.Error, $"Error registering shortcut '{hotkeyName}' in {nameof(DebuggerModule)} - Action is required");
                return null;
            }

            var shortcut = new ModuleShortcut(hotkeyName, action, this);
            KeyboardShortcutManager.RegisterShortcut(shortcut);

            return shortcut;
        }

        #region IDisposable Support

        public DebuggerModule(){}

        /// <summary>
        /// Runs the full cleanup and stops the finalizer from running it again.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// disposed is set first so any layout callback still pending returns without acting. Event
        /// handlers and shared state are released only when this instance owns the open debugger
        /// tab. A second instance that stopped early in Initialise has a null m_tab, so it leaves
        /// the other debugger's static reference and handlers in place.
        /// </summary>
        protected virtual void Dispose(bool _alsoManaged)
        {
            if(!disposed)
            {
                disposed = true;

                if (_alsoManaged && m_openDebugger == m_tab)
                {
                    m_openDebugger = null;
                    PreferencesManager.OnChange.Remove(PrefsChanged);

                    DebuggerManager.OnToggleRealtimeUpdates.Remove(RealtimeToggled);
                    DebuggerManager.OnViewSource.Remove(ViewSource);
                    DebuggerManager.OnContinue.Remove(RemoveDebugLine);
                    DebuggerManager.OnConnectionChanged.Remove(ConnectionChanged);
                    DebuggerManager.OnGameHitBreakpoint.Remove(BringToForeground);
                    DebuggerManager.OnCodeError.Remove(OnCodeError);
                    DebuggerManager.OnVersionError.Remove(OnVersionError);
                    DebuggerManager.OnViewWatches.Remove(OnViewWatches);

                    // Pairs with BeginTracking in Initialise.
                    Debugger_GraphView.StopTracking();

                    // Closes any error window and version dialog that are still showing, so none
                    // outlives the module.
                    if (m_codeErrorWindow != null)
                    {
                        m_codeErrorWindow.Close(eWindowCloseReason.TabClosed);
                        m_codeErrorWindow = null;
                    }

                    if (m_messageDialog != null)
                    {
                        m_messageDialog.Close(eWindowCloseReason.TabClosed);
                        m_messageDialog = null;
                    }
                }
            }
        }

        // dtor for debugger module
        ~DebuggerModule()
        {
            // Passes false, so finalization only sets the disposed flag and touches no event or
            // window.
            this.Dispose(false);
        }

        #endregion
    }
}
