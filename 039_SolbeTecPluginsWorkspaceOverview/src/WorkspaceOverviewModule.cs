/*
 * Shows a popup that lists the current desktop's workspaces on the left and, on the right, the
 * windows or document tabs of the focused workspace, then jumps to the chosen entry. Initialise
 * builds the window from a layout, hooks window, input and shortcut events, fills both lists and
 * preselects an active entry. Focusing a workspace entry refills the right list. Clicking an entry
 * or releasing both Ctrl keys navigates and closes; losing focus closes without navigating.
 * Window, position and size are static, so one popup exists at a time and a resized geometry
 * carries over; OnClose unhooks events and deactivates the module.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CorePlugins;
using Log = SolbeTec.Core.Utils.Log;
using CorePlugins.Attributes;
using Core.CoreOS.Input;
using Core.CoreOS.System;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Gadgets.Documents;
using SolbeTec.GUI.Styles;
using SolbeTec.Graphics;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Plugins.WorkspaceOverview.Hotkeys;

namespace SolbeTec.Plugins.WorkspaceOverview
{
#pragma warning disable CS1591
    [Module("Workspace Overview", "Workspace Overview Module")]
    public class WorkspaceOverviewModule : IProvideIDE, IDisposable, IShortcutContext
    {
        /// <summary>
        /// Static: while a popup is open, a later Initialise returns early, and Close and OnClose
        /// act on this window.
        /// </summary>
        private static Window m_window;    
        /// <summary>
        /// Top-left in DPI pixels, saved by OnClose after a resize; while null, Initialise centres
        /// the window on the desktop.
        /// </summary>
        private static point m_lastLocation;
        /// <summary>
        /// Width and height saved with m_lastLocation; reapplied on the next open only when set.
        /// </summary>
        private static point m_lastSize;

        /// <summary>
        /// Blocks focus lost callback. This flag is required because the listbox triggers the window to lose focus.
        /// </summary>
        private bool m_blockFocusLost;
        /// <summary>
        /// Workspace whose entry last gained focus; null until one does. AddActiveList skips the
        /// refill for it, and GoToSelectedItem navigates to it.
        /// </summary>
        private TabItem m_selectedWorkspace;
        
        /// <summary>
        /// Left list: one entry per workspace, tagged with its TabItem.
        /// </summary>
        private ListBox m_workspaces;
        /// <summary>
        /// Right list: the windows or tabs of the focused workspace, each tagged with its Window or
        /// TabItem.
        /// </summary>
        private ListBox m_active;
        
        /// <summary>
        /// Assigned late in Initialise; every failure path returns before it is set.
        /// </summary>
        private ModulePackage m_ide;
        
        /// <summary>
        /// If true the window has been resized by the user.
        /// </summary>
        private bool m_resized;
        
        /// <summary>
        /// Kept so OnClose can remove the CheckForKeyUp hook.
        /// </summary>
        private SystemWeakEventRegistration<PostInputEvent> m_registration_CheckForKeyUp;
        
        public ModulePackage Package => m_ide;
        
        /// <summary>
        /// Each failure path deactivates the module itself, so no module stays active without a
        /// window.
        /// </summary>
        public void Initialise(ModulePackage _ide)
        {
            // Opening before projects finish loading only deactivates the module again.
            if (SolbeTec.IDE.IsProjectLoadingComplete == false)
            {
                // NOTE /// manually deactivate this module, because we are not through IDE.IsProjectLoadingComplete event yet
                PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                return;
            }
            
            // A popup is already open, so this call sets nothing up.
            if (m_window != null)
                return;
            
            // create window
            m_window = _ide.WindowManager.CreateLayout("WorkspaceOverviewWindow")?[0] as Window;
            // Null when the layout is missing or its first element is not a Window.
            if (m_window == null)
            {
                LayoutError();

                // NOTE /// manually deactivate this module, because it failed to build window layout
                PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                return;
            }

            m_window.StyleName = "workspace_overview_window";
            
            // get all UI elements
            m_workspaces = m_window.FindGadget<ListBox>("listbox_workspaces", true);
            if (m_workspaces == null)
            {
                LayoutError();
                // Clearing the static window matters here: left set, every later Initialise would
                // return at the m_window check and the popup could never open again.
                m_window = null;

                // NOTE /// manually deactivate this module, because it failed to build window layout
                PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                return;
            }
            m_active = m_window.FindGadget<ListBox>("listbox_active", true);
            if (m_active == null)
            {
                LayoutError();
                m_window = null;

                // NOTE /// manually deactivate this module, because it failed to build window layout
                PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                return;
            }

            // Registered after the gadget lookups, so an early return on a missing gadget leaves
            // nothing registered.
            m_registration_CheckForKeyUp = WindowManager.OnPostInput.DoEveryTime(CheckForKeyUp);

            // window callbacks
            m_window.OnCloseBegin.DoEveryTime(OnClose);
            // Losing focus closes the popup unless m_blockFocusLost is set; see FocusChange.
            m_window.OnFocus.DoEveryTime(FocusChange);
            // Any user resize marks the geometry to be saved in OnClose.
            m_window.OnResize.DoEveryTime(OnResize);
            
            // ExecuteShortcuts runs ahead of normal shortcut handling and returns true when it
            // consumed the key.
            KeyboardShortcutManager.OnPreShortcutExecution.DoEveryTime(ExecuteShortcuts);
            
            // from reassess settings
            if (m_lastLocation == null)
            {
                // Centres the window: on a 1920-pixel-wide desktop, a 600-pixel window gets Left =
                // (1920 - 600) * 0.5 = 660.
                m_window.Left = new GUIMeasurement( (DesktopManager.CurrentDesktopWidth - m_window.Width.ToPixels(m_window) ) * 0.5f, eGUIMeasurementMode.DpiPixels );
                m_window.Top = new GUIMeasurement( (DesktopManager.CurrentDesktopHeight - m_window.Height.ToPixels(m_window)) * 0.5f, eGUIMeasurementMode.DpiPixels );
            }
            else
            {
                m_window.Left = new GUIMeasurement( m_lastLocation.x, eGUIMeasurementMode.DpiPixels );
                m_window.Top = new GUIMeasurement( m_lastLocation.y, eGUIMeasurementMode.DpiPixels );
            }
            
            // Size is restored only after a resize has been saved; otherwise the layout's own size
            // is kept.
            if(m_lastSize != null)
            {
                m_window.Width = new GUIMeasurement( m_lastSize.x, eGUIMeasurementMode.DpiPixels );
                m_window.Height = new GUIMeasurement( m_lastSize.y, eGUIMeasurementMode.DpiPixels );
            }
       
            // add window gadget
            _ide.WindowManager.AddWindow(m_window, false, false);
            
            m_ide = _ide;
            
            // The workspace list is filled first; AddActiveList then lists the current workspace's
            // windows or tabs.
            AddWorkspacesList(m_workspaces);
            AddActiveList(m_active, m_ide.WindowManager.CurrentWorkspace);
            
            // focus the active list group
            m_ide.WindowManager.SetFocus(m_active, true, false);

            if (m_active.ItemCount != 0)
            {
                // With two or more entries, index 1 is preselected, so releasing Ctrl at once goes
                // to the second entry. For tabs, which are sorted newest-active first, that is the
                // previously used tab. With one entry, index 0 is used.
                int selected_item = m_active.ItemCount > 1 ? 1 : 0;
                
                m_active.SelectListItem(selected_item, true);
                // Flow is moved only when the selection took, so GadgetSelections[0] exists.
                if (m_active.GadgetSelections.Any())
                {
                    m_ide.WindowManager.MoveFlowTo(m_active.GadgetSelections[0], false);
                }
            }
          
            // Selecting a workspace clears the right list's selection, so GoToSelectedItem falls
            // back to the workspace.
            m_workspaces.OnGadgetSelected.DoEveryTime((_workspace, _index) =>
            {
                m_active.SelectListItem(-1, true);
                
                // click only
                if (((int)WindowManager.MouseButtons & 7) == 0)
                    return;

                // Reached only while one of the low three MouseButtons bits is set, so
                // keyboard-driven selection neither navigates nor closes.
                GoTo(_workspace.Tag);
                Close();
            });
            
            // Mirrors the workspace handler: picking an active entry clears the workspace
            // selection.
            m_active.OnGadgetSelected.DoEveryTime((_active, _index) =>
            {
                m_workspaces.SelectListItem(-1, true);
                
                // click only
                if (((int)WindowManager.MouseButtons & 7) == 0)
                    return;

                GoTo(_active.Tag);
                Close();
            });
        }

        private void OnResize(GUIMeasurement[] _anchors, GUIMeasurement _width, GUIMeasurement _height)
        {
            // mark the list as has changed
            m_resized = true;
        }

        private void AddWorkspacesList(ListBox _listbox)
        {
            foreach (TabItem workspace in m_ide.WindowManager.GetWorkspaces(WindowManager.CurrentDesktopID))
            {
                if (workspace.Destroyed)
                    continue;

                GUIBase listItem = CreateListItem(_listbox, workspace, true, "icon_workspace", workspace.Label);
                // CreateListItem has already logged and closed the popup, so the rest of the
                // workspaces are abandoned.
                if (listItem == null)
                    return;
                // This per-iteration copy is the workspace the focus handler below records.
                TabItem workspace1 = workspace;
                // Focus, not selection, drives the right list. Each focus on a workspace entry
                // selects it, refills m_active with that workspace's contents and records it as
                // m_selectedWorkspace.
                listItem.OnFocus.DoEveryTime(_focus =>
                {
                    if (_focus == false)
                        return;
                
                    // select this list item.. ListBox.OnGadgetSelected is not triggered the first time
                    int index = _listbox.GetListItemIndex(listItem);
                    // Returns -1 when the item is no longer in the list, for example after its
                    // close button removed it.
                    if (index == -1)
                        return;
                    
                    _listbox.SelectListItem(index, true);

                    // This must run before m_selectedWorkspace is updated, because AddActiveList
                    // returns early for the already-selected workspace; swapping the two lines
                    // would leave the list stale.
                    AddActiveList(m_active, workspace1);
                    m_selectedWorkspace = workspace1;
                });
            
                _listbox.AddListItem(listItem);
            }
            
            // Runs after all items are added, so a desktop with one workspace cannot close it from
            // here.
            DisableWorkspaceCloseButton();
        }

        /// <summary>
        /// Rebuilds the right list for a workspace. If its panel has no child windows, the list
        /// gets the first window of each child of each column gadget. If its first child window is
        /// a DocumentWindow, the list gets every tab of every column. Any other first child leaves
        /// the list empty.
        /// </summary>
        private void AddActiveList(ListBox _listbox, TabItem _workspace)
        {
            if (m_window == null)
                return;

            // Skips the clear-and-refill when this workspace is already shown, so refocusing the
            // same entry keeps the current selection.
            if (_workspace == m_selectedWorkspace)
                return;
            
            _listbox.RemoveAllListItems();
            
            TabItem workspace = _workspace;
            List<GUIBase> zone = workspace.TabPanel.ChildWindows;

            // active windows
            if (zone.Any() == false)
            {
                m_window.FindGadget<Label>("label_active", true).LocalisationCaption = "WorkspaceOverview_ActiveWindows";
                IList<Window> windows = new List<Window>();

                // get all open windows
                foreach (GUIBase column in workspace.TabPanel.ChildGadgets)
                {
                    foreach (GUIBase child in column.ChildGadgets)
                    {
                        // Destroyed or closing windows are skipped, so a window that is being
                        // closed does not show up again.
                        Window firstWindow = WorkspaceChain.GetFirstWindow(child);
                        if (firstWindow == null || firstWindow.Destroyed || firstWindow.Closing)
                            continue;
                        windows.Add(firstWindow);
                    }
                }
                
                // Listed in reverse collection order: with column A before column B, B's windows
                // come first.
                foreach (Window window in windows.Reverse())
                {
                    GUIBase listItem = CreateListItem(_listbox, window, false, "icon_window", window.Title);
                    // Uses the same focus-to-select handling as the workspace entries, but refills
                    // nothing.
                    listItem.OnFocus.DoEveryTime(_focus =>
                    {
                        if (_focus == false)
                            return;
                    
                        // select this list item.. ListBox.OnGadgetSelected is not triggered the first time
                        int index = _listbox.GetListItemIndex(listItem);
                        if (index == -1)
                            return;
                        
                        _listbox.SelectListItem(index, true);
                    });
                
                    _listbox.AddListItem(listItem);
                }
            }
            // active tabs
            else if (zone[0] is DocumentWindow documentWindow)
            {
                m_window.FindGadget<Label>("label_active", true).LocalisationCaption = "WorkspaceOverview_ActiveTabs";
             
                // get all tabs
                for (int i = 0; i < documentWindow.ColumnCount; ++i)
                {
                    // Each column's tabs are listed newest-active first; columns keep index order,
                    // so all of column 0's tabs precede column 1's.
                    foreach (TabItem tab in documentWindow.GetTabControl(i).TabItems.OrderByDescending(_t => _t.ActiveTimestamp))
                    {
                        if (tab.Destroyed)
                            continue;
                        
                        GUIBase listItem = CreateListItem(_listbox, tab, false, "icon_tab", tab.Label);
                        listItem.OnFocus.DoEveryTime(_focus =>
                        {
                            if (_focus == false)
                                return;
                        
                            // select this list item.. ListBox.OnGadgetSelected is not triggered the first time
                            int index = _listbox.GetListItemIndex(listItem);
                            if (index == -1)
                                return;
                            
                            _listbox.SelectListItem(index, true);
                        });
                    
                        _listbox.AddListItem(listItem);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one entry from the WorkspaceOverviewListItem layout, tags it with the workspace,
        /// window or tab it stands for, and wires its optional close button. A missing layout, root
        /// or caption logs an error, closes the popup and returns null; a missing icon is only
        /// logged. Callers add the item to the list.
        /// </summary>
        private GUIBase CreateListItem(ListBox _listbox, GUIBase _item, bool _workspaceTab, string _iconStyle, string _caption)
        {
            IList<IGadget> listItemWindow = m_ide.WindowManager.CreateLayout("WorkspaceOverviewListItem");
            if (listItemWindow == null)
            {
                LayoutError();
                Close();
                return null;
            }

            GUIBase item = listItemWindow[0] as GUIBase;
            if (item == null)
            {
                LayoutError();
                Close();
                return null;
            }

            item.HandleMouseEvents = true;
            // GoTo and the selection handlers read the target back from Tag.
            item.Tag = _item;
            
            Label listItemLabelCaption = item.FindGadget<Label>("caption", true);
            if (listItemLabelCaption == null)
            {
                LayoutError();
                Close();
                return null;
            }

            listItemLabelCaption.Caption = _caption;
            
            Image listItemImageIcon = item.FindGadget<Image>("icon", true);
            if (listItemImageIcon == null)
                LayoutError();
            else
                listItemImageIcon.StyleName = _iconStyle;
            
            Button listItemButtonClose = item.FindGadget<Button>("btn_close", true);
            if (listItemButtonClose != null)
            {
                // AcceptsFlow is turned off, so the button is not a stop in flow navigation.
                listItemButtonClose.AcceptsFlow = false;
                listItemButtonClose.OnMouseDown.DoEveryTime((_X, _Y, _button) =>
                {
                    // Closing a window or tab can take focus from the popup; this flag stops
                    // FocusChange from closing the popup meanwhile.
                    m_blockFocusLost = true;
                
                    // Only CloseWorkspace can report failure; window, tab and forced closes leave
                    // close true, and the entry is removed only while close stays true.
                    bool close = true;

                    // window
                    if (_item is Window window)
                        window.Close(eWindowCloseReason.UserAction);
                    // workspace or a sub-tab
                    else if (_item is TabItem tab)
                    {
                        if (_workspaceTab)
                            close = m_ide.WindowManager.CloseWorkspace(tab);
                        else
                            tab.TabControlGadget.CloseTab(tab);
                    }
                    // unknown, force destroy
                    else
                        _item.Destroy();

                    if (close)
                    {
                        _listbox.RemoveListItem(item);
                        item.Destroy();

                        // Checked again after removal: if one workspace is left, its close button
                        // is disabled.
                        if (_workspaceTab)
                            DisableWorkspaceCloseButton();
                    }
                
                    // Cleared before refocusing, so the SetFocus calls below go through normal
                    // focus handling.
                    m_blockFocusLost = false;

                    if (close)
                    {
                        // After a workspace is removed, focus moves to the first remaining
                        // workspace entry; after a window or tab closes, it moves to the popup
                        // window.
                        if (_workspaceTab)
                            m_ide.WindowManager.SetFocus(m_workspaces.GetListItem(0), true, false);
                        else
                            m_ide.WindowManager.SetFocus(m_window, true, false);
                    }
                });
            }
            
            return item;
        }

        /// <summary>
        /// Called after the list is built and after each workspace removal. At exactly one entry,
        /// that entry's close button is disabled; nothing here re-enables it.
        /// </summary>
        private void DisableWorkspaceCloseButton()
        {
            // disable close button on last remaining workspace
            if (m_workspaces.ItemCount == 1)
            {
                Button cb = m_workspaces.Items[0].FindGadget<Button>("btn_close", true);
                if (cb != null)
                    cb.RequestDisabled = true;
            }
        }

        /// <summary>
        /// Runs after every input event while the popup is open. When neither Ctrl key is down, it
        /// navigates to the selection and closes, so the popup stays up while Ctrl is held and
        /// commits on release. If Ctrl is not held, the next input closes it.
        /// </summary>
        private void CheckForKeyUp()
        {
            var ctrl_left = KeyboardManager.IsKeyDown(Key.LeftControl);
            var ctrl_right = KeyboardManager.IsKeyDown(Key.RightControl);

            if (!ctrl_left && !ctrl_right)
            {
                GoToSelectedItem();
                Close();
            }
        }
        
        /// <summary>
        /// While the popup exists, the open hotkey moves flow forward, the backwards hotkey moves
        /// it back, Home moves to the first workspace entry and End to the first active entry.
        /// Returns true when one of these handled the key and false otherwise, including once the
        /// window is gone.
        /// </summary>
        private bool ExecuteShortcuts()
        {
            if (m_window == null)
                return false;
            
            // Repeating the open hotkey while the popup is up steps flow forward and reports the
            // key as handled.
            if (Hotkey.IsPressed(HotkeyNames.OpenWorkspaceOverview))
            {
                m_ide.WindowManager.MoveFlow(eFlowDirection.NEXT);
                return true;
            }
            if (Hotkey.IsPressed(HotkeyNames.WorkspaceOverviewFlowBackwards))
            {
                m_ide.WindowManager.MoveFlow(eFlowDirection.PREVIOUS);
                return true;
            }
            
            // if home key is down
            Key key_home = Platform.OSType == global::Core.CoreOS.OSType.Windows ? Key.Home : Key.Home;
            Key key_end = Platform.OSType == global::Core.CoreOS.OSType.Windows ? Key.End : Key.End;
            
            if (KeyboardManager.IsKeyDown(key_home) && m_workspaces.ItemCount > 0)
            {
                m_ide.WindowManager.MoveFlowTo(m_workspaces.Items[0], false);
                return true;
            }
            // if end key is down
            if (m_active is { ItemCount: > 0 } && KeyboardManager.IsKeyDown(key_end))
            {
                m_ide.WindowManager.MoveFlowTo(m_active.Items[0], false);
                return true;
            }
            
            return false;
        }
        
        /// <summary>
        /// Only requests the close; the teardown runs in OnClose through OnCloseBegin.
        /// </summary>
        private static void Close()
        {
            if (m_window == null)
                return;
            
            m_window.Close(eWindowCloseReason.UserAction);
        }
        
        /// <summary>
        /// Any loss of focus closes the popup without navigating, except while a close button is
        /// acting.
        /// </summary>
        private void FocusChange(bool _focus)
        {
            if (_focus == false && m_blockFocusLost == false)
            {
                Close();
            }
        }
        
        /// <summary>
        /// Navigates to an entry's target. A tag that is not a GUIBase, including null, clears the
        /// window manager focus. A TabItem is activated in its tab control and its panel is
        /// focused. A Window is focused and panned to; for a DocumentWindow, its active tab's panel
        /// is then focused. Any other GUIBase does nothing.
        /// </summary>
        private void GoTo(object _tag)
        {
            GUIBase item = _tag as GUIBase;
            TabItem tab = _tag as TabItem;
            
            // workspace, set window manager focus
            if (item == null)
                m_ide.WindowManager.SetFocus(null);
            // use window manager for workspace tabs
            else if(tab != null)
            {
                tab.TabControlGadget.ActivateTab(tab);
                m_ide.WindowManager.SetFocus(tab.TabPanel);
            }
            // set keyboard focus directly to the window as the window manager will just focus the zone and not the window itself
            else if (item is Window)
            {
                m_ide.WindowManager.SetFocus(item);
                m_ide.WindowManager.PanToGadget(item);
                
                // set focus to the active tab
                var op = (item as DocumentWindow)?.GetActiveTabControl()?.ActiveTab;
                if (op != null)
                {
                    m_ide.WindowManager.SetFocus(op.TabPanel);
                }
            }
        }

        /// <summary>
        /// Runs on Ctrl release. A focused workspace other than the current one is visited first,
        /// so a selected window or tab is then reached inside it. The first selected active entry
        /// wins and ends the search.
        /// </summary>
        private void GoToSelectedItem()
        {
            if (m_selectedWorkspace != m_ide.WindowManager.CurrentWorkspace && m_selectedWorkspace != null)
            {
                GoTo(m_selectedWorkspace);
            }

            foreach (GUIBase item in m_active.Items)
            {
                if (m_active.GadgetSelections.Contains(item))
                {
                    GoTo(item.Tag);
                    return;
                }
            }

            // Reached with no active selection, for example after a workspace entry was selected.
            // If no workspace entry was ever focused, m_selectedWorkspace is null and GoTo clears
            // the focus.
            GoTo(m_selectedWorkspace);
        }

        /// <summary>
        /// Runs when the window starts closing. Geometry is saved only after a user resize. Then
        /// the shortcut, focus and input hooks are removed, the static window is cleared so a later
        /// open can build a new one, and the module deactivates itself.
        /// </summary>
        private void OnClose()
        {
            if (m_window == null)
                return;
            
            if (m_resized)
            {
                // A move without a resize is not saved. Both values are reapplied as DpiPixels in
                // Initialise; the size goes through GUILayout.CalculateValue with the window's DPI
                // scale.
                m_lastLocation = new point(m_window.Left.ToPixels(m_window), m_window.Top.ToPixels(m_window));
                
                float dpiScale = m_window.DPIPixelToScreenConversion;
                m_lastSize = new point(GUILayout.CalculateValue(dpiScale, m_window.Width), GUILayout.CalculateValue(dpiScale, m_window.Height));
            }
            
            KeyboardShortcutManager.OnPreShortcutExecution.Remove(ExecuteShortcuts);
            m_window.OnFocus.Remove(FocusChange);

            m_registration_CheckForKeyUp?.Remove();

            // This must come after the removals above, which read m_window.
            m_window = null;
            
            // NOTE /// manually deactivate this module for safety reasons
            PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
        }
        
        /// <summary>
        /// Reports a missing layout or gadget to both the log and the studio console.
        /// </summary>
        private static void LayoutError()
        {
            Log.WriteLine(eLog.Error, "Workspace Overview is missing a layout!");
            StudioConsole.WriteLine("Workspace Overview is missing a layout!");
        }

        #region IDisposable implementation

        bool disposed = false;
    
        /// <summary>
        /// Dispose the object.
        /// </summary>
        public void Dispose()
        {
            // SuppressFinalize skips the finalizer once Dispose has run.
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
 
        /// <summary>
        /// Releases the unmanaged resources used by this class.
        /// </summary>
        /// <param name="disposing">If true it is safe to dispose managed objects.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Disposal only records the state; the event hooks are removed in OnClose.
            if (!disposed)
            {
                // Declare that this object has been disposed.
                disposed = true;
            }
        }
 
        /// <summary>
        /// Finalizes an instance of the <see cref="WorkspaceOverviewModule"/> class.
        /// </summary>
        ~WorkspaceOverviewModule() { Dispose(false); }
        #endregion
    }
    #pragma warning restore CS1591
}
