/*
 * Shows and edits the properties of whatever the IDE selects, such as resources, gadgets or other
 * inspectable objects, in a dockable inspector window. Initialise either restores a saved layout,
 * routes requested resources to already open inspectors, or builds a new window through
 * CreateWindow, which wires up the manager, undo, font, language and preference events. Each new
 * selection goes through InspectSelection. It decides the displayed type, the selection kind and
 * the edit kind, and rebuilds the gadget layout only when one of these changes; otherwise it
 * retargets the existing gadgets. Tick revalidates the selection every quarter second and runs the
 * wider refresh once per second. The search region builds a flat, indexed list of name matches
 * over the generated gadgets and steps through it with highlighting and scrolling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Core;
using Core.CoreOS.Input;
using CorePlugins.Attributes;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Graphics;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Gadgets.Inspector;
using SolbeTec.GUI.Styles;
using SolbeTec.Inspector;
using SolbeTec.Resources;
using static SolbeTec.User.UserPrefs;
using SolbeTec.Utils;

namespace SolbeTec.Plugins.Inspector
{
    /// <summary>
    /// An IDE module displaying and providing a way to modify the "properties" of objects created and used in GMS2.
    /// These "objects" can be GameMaker Studio 2 resources, or gadgets, or vectors, or structs, depending on what the IDE supports inspecting.
    /// </summary>
    [CorePlugins.Attributes.Module("Inspector", "The inspector")]
    public class InspectorModule : IInspectorModule, IProvideIDE, IDisposable, IShortcutContext, IResourceEditor
    {
        /// <summary>
        /// Exposes the package passed to Initialise, which stays null if Initialise deactivates the
        /// module before storing it.
        /// </summary>
        public ModulePackage Package => Ide;
        private ModulePackage Ide;
        private Window m_window;
        private Window m_testWindow;
        private ToggleButton m_lockButton;
        internal StackPanel m_inspectorPanel;
        /// <summary>
        /// Open warning dialogs keyed by their localised text, so the same error is never shown
        /// twice at once; created lazily by InspectorError.
        /// </summary>
        private IDictionary<string, MessageDialog> m_errorWindows;
        /// <summary>
        /// Seconds since the last full refresh; setting it to kUpdateInterval forces the refresh on
        /// the next Tick.
        /// </summary>
        private double m_counter;
        /// <summary>
        /// Seconds since the last selection validity check in Tick, which runs once this passes
        /// 0.25.
        /// </summary>
        private double m_refreshCounter;
        private const double kUpdateInterval = 1.0;
        private int m_generatedLayouts;//generation number for when a layout for the inspector is generated so that each layout gets a unique name;
        private WeakEventStruct<EmptyCallback> OnCompleteLayoutGeneration = new WeakEventStruct<EmptyCallback>();

        /// <summary>
        /// Every element currently inspected, including the whole multi-selection when only one
        /// child is shown in detail.
        /// </summary>
        private IList<object> m_currentSelection = new List<object>();
        private readonly IDictionary<Type, GUIBase> m_typeToInspectable = new Dictionary<Type, GUIBase>(4);
        /// <summary>
        /// Elements waiting to be merged into the layout of their type, grouped by runtime type and
        /// consumed by AddElementLayout.
        /// </summary>
        private readonly IDictionary<Type, IList<object>> m_scheduledForFusing = new Dictionary<Type, IList<object>>(4);
        /// <summary>
        /// Keys are fresh WeakReference instances, which compare by reference, so entries can only
        /// be found or removed through the same instances kept when they were added.
        /// </summary>
        private readonly IDictionary<WeakReference<object>, GUIBase> m_inspectableToUI = new Dictionary<WeakReference<object>, GUIBase>(4);
        private bool m_locked;
        /// <summary>
        /// Lets InspectorSelected pass a selection through even while the inspector is locked; Tick
        /// sets it around its own re-selection of surviving elements.
        /// </summary>
        private bool m_bForceUpdate;
        /// <summary>
        /// Suppresses InspectorSelected while this module raises a manager event that may echo a
        /// selection back to it.
        /// </summary>
        private bool m_bIgnoreInspectedEvent;
        private eMultiSortMode m_multiSortMode = eMultiSortMode.InspectionOrder;
        private bool m_bStickyHeader = true;
        private const float kDefaultSplitValue = 100.0f;
        private InspectorScrollPanel m_inspectorScrollPanel;
        private TextBox m_searchBox;
        private CheckBox m_lockCheck;
        private Button m_menuButton;
        private StackPanel m_stickyPanel;
        private Grid m_gridPanel;
        /// <summary>
        /// Panel that currently holds the property layout: either m_inspectorPanel or m_gridPanel,
        /// depending on the inspected type's layout attribute.
        /// </summary>
        internal GUIBase m_contentPanel;
        private MultiSelectListBox m_multiSelListBox;
        private InspectorMultiInfoPanel m_multiInfoPanel;
        private InspectorPreviewPanel m_previewPanel;
        private InspectorPrefabInfoPanel m_prefabInfoPanel;
        private Type m_currentType;
        /// <summary>
        /// Edit kind used for the current layout; a change forces a rebuild in InspectSelection.
        /// </summary>
        private InspectableEditKind m_currentInspectableEditKind;
        private IInspectorAssetExt m_typeExt;
        /// <summary>
        /// Selection kind from the previous InspectSelection call, which decides whether the list
        /// box's active item may become the single detailed target.
        /// </summary>
        private eInspectorSelectionType m_selectionType;
        private InspectorLayoutInfo m_layoutInfo;
        private ContextMenu m_menu;
        private List<MenuEntry> m_sortModeEntries;
        /// <summary>
        /// Updated on creation and on every focus, so Initialise can pick the most recently used
        /// inspector.
        /// </summary>
        private DateTime m_lastFocusTime;
        /// <summary>
        /// True only while GenerateLayout runs, so that ScrollGadgetInView ignores requests made
        /// during layout generation.
        /// </summary>
        private bool m_bGeneratingLayout;
        private ResourceBase m_targetResId;
        private bool m_bUpdateTitle;
        private bool m_bDeactivated;
        /// <summary>
        /// Property name to select after the next InspectSelection, set when SelectProperty cannot
        /// select it yet.
        /// </summary>
        private string m_selectPropName;
        private bool m_disposed;

        [CSS("search_bg_colour", "colour of search match background", eCSSMode.InstanceOnly)]
        public Colour SearchBGColour { get; set; } = new Colour(0xff393f20);
        [CSS("search_hi_colour", "colour of search match highlight", eCSSMode.InstanceOnly)]
        public Colour SearchLabelColour { get; set; } = new Colour(0x4078ff00);

        public InspectorLayoutInfo LayoutInfo => m_layoutInfo;
        public GUIBase Window => m_window;

        public bool Locked
        {
            get
            {
                return m_locked;
            }
            set
            {
                // The equality guard keeps the lock checkbox from being rewritten when the value
                // has not changed; the checkbox's own handler writes m_locked directly instead of
                // calling this setter.
                if (value != m_locked)
                {
                    m_locked = value;
                    if (m_lockCheck != null)
                    {
                        m_lockCheck.Checked = value;
                    }
                }
            }
        }

        public eMultiSortMode MultiSortMode
        {
            get
            {
                return m_multiSortMode;
            }
            private set
            {
                m_multiSortMode = value;

                // Menu entries were created in enum order, so entry i is checked exactly when i
                // equals the enum value, which leaves one mode ticked.
                for (int i = 0; i < m_sortModeEntries.Count; i++)
                {
                    m_sortModeEntries[i].CheckBox.SetChecked(i == (int)value);
                }
                
                if (m_multiSelListBox != null)
                {
                    m_multiSelListBox.SortMode = m_multiSortMode;
                }
            }
        }

        public ResourceBase TargetResId
        {
            get
            {
                return m_targetResId;
            }

            private set
            {
                // Moves the change subscription from the old resource to the new one; the guard
                // avoids a double subscription when the same resource is set again.
                if (value != m_targetResId)
                {
                    m_targetResId?.StopWatchingForChange(TargetResourceChanged);
                    m_targetResId = value;
                    m_targetResId?.StartWatchingForChange(TargetResourceChanged);
                }
            }
        }

        private Dictionary<IInspectorModule, ResourceBase> OpenEditors => InspectorManager.OpenInspectors;
        private Shortcut RenameShortcut { get; set; }

        private void TargetResourceChanged(object _sender, string _prop)
        {
            // Forces the next Tick to do the full refresh at once; a rename also flags the window
            // title for rebuilding there.
            m_counter = kUpdateInterval;
            if (_prop == "name")
            {
                m_bUpdateTitle = true;
            }
        }

        public void Initialise(ModulePackage _ide)
        {
            // With no project open, the module can only start when the first parameter is a saved
            // layout node; otherwise it deactivates itself.
            if (ProjectManager.Current == null
                && (_ide.Params?.FirstOrDefault() as System.Xml.XmlNode) == null)
            {
                PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                return;
            }

            if ((_ide.Params?.FirstOrDefault() as IReadOnlyList<ResourceBase>)?.FirstOrDefault() is GMRoomUI)
            {
                // Do not open the inspector within the room IDE.
                PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                return;
            }

            // Stored only after the deactivation checks, so a rejected module keeps a null
            // package.
            Ide = _ide;

            //Open inspector with an existing layout.
            if (Ide.Params is not null &&
                Ide.Params.Length != 0 &&
                Ide.Params[0] is System.Xml.XmlNode layouttemp)
            {
                CreateWindow(true);
                LoadProjectLayout(layouttemp);
                return;
            }
            else if (_ide.Params?.FirstOrDefault() is IReadOnlyList<ResourceBase> resources)
            {
                bool reuseLastInspector = false;
                eDockContainerType targetDock = eDockContainerType.DockInvalid;
                int targetTab = -1;
                int targetDockIndex = -1;
                if (_ide.Params.Length > 1 && _ide.Params[1] is bool bTemp) reuseLastInspector = bTemp;
                if (_ide.Params.Length > 2 && _ide.Params[2] is eDockContainerType tempTargetDock) targetDock = tempTargetDock;
                if (_ide.Params.Length > 3 && _ide.Params[3] is int tempTargetTab) targetTab = tempTargetTab;
                if (_ide.Params.Length > 4 && _ide.Params[4] is int tempDockIndex) targetDockIndex = tempDockIndex;

                List<ResourceBase> resourcesLeft = new List<ResourceBase>();

                //Prepare to Inspect resources.
                foreach (ResourceBase controller in resources)
                {
                    IInspectorModule mod = null;
                    GUIBase win = null;
                    // Prefers an open inspector that has no target yet or already targets this
                    // resource, choosing the most recently focused one. Entries that are not
                    // InspectorModule sort last, because a null time orders before every real
                    // time.
                    mod = OpenEditors.Where(_kvp => _kvp.Value == null || _kvp.Value == controller).Select(kvp => kvp.Key).OrderByDescending(_imod => (_imod as InspectorModule)?.m_lastFocusTime).FirstOrDefault();
                    if (mod != null)
                    {
                        win = mod.Window;
                    }
                    else if (reuseLastInspector)
                    {
                        // Falls back to the first unlocked inspector, which is retargeted when it
                        // can inspect the resource and focused in either case.
                        var pair = OpenEditors.FirstOrDefault(_kvp => !_kvp.Key.Locked);
                        if (pair.Key != null)
                        {
                            if (InspectorManager.CanInspect(controller))
                            {
                                pair.Key.InspectSelection(new[] { controller });
                            }
                            win = pair.Key.Window;
                        }
                    }

                    if (win != null)
                    {
                        // A resource that found a window only brings that window into view; it is
                        // not opened again.
                        _ide.WindowManager.SetFocus(win, true, false);
                        _ide.WindowManager.PanToGadget(win);
                    }
                    else
                    {
                        resourcesLeft.Add(controller);
                    }
                }

                //Open remaining resources not inspected already.
                for (int i = 0; i < resourcesLeft.Count; i++)
                {
                    var res = resourcesLeft[i];
                    // The first unhandled resource is shown in this module's own window; each
                    // further one is passed to the open_inspector command so it gets a separate
                    // inspector.
                    if (i == 0)
                    {
                        CreateWindow(false, targetDock, targetTab, targetDockIndex);
                        if (InspectorManager.CanInspect(res))
                        {
                            InspectSelection(new List<object> { res });
                        }
                    }
                    else
                    {
                        Command.execute("open_inspector", new List<ResourceBase> { res });
                    }
                }
            }
            else
            {
                // Plain open with no resources: shows whatever the manager last inspected and
                // announces the new inspector.
                CreateWindow();

                var lastInspectables = InspectorManager.GetLastInspection();
                if (lastInspectables.Any())
                {
                    InspectorSelected(lastInspectables);
                }
                
                InspectorManager.ThrowInspectorOpened(this);
            }

            // CreateWindow leaves m_window null when the layout is missing, and the module then
            // removes itself.
            if (m_window == null)
            {
                PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                return;
            }
        }

        private void CreateWindow(bool _fromLayout = false, eDockContainerType _targetDock = eDockContainerType.DockInvalid, 
            int _targetTab = -1, int _dockIndex = -1)
        {
            List<IGadget> layout = Ide.WindowManager.CreateLayout("InspectorWindow");
            // The layout must consist of exactly one Window gadget; anything else is reported and
            // leaves m_window null.
            if (layout == null || layout.Count != 1 || !(layout[0] is Window))
            {
                NorraVio.MissingLayout("InspectorWindow", "CreateWindow");
                return;
            }

            StyleManager.Set(this, "inspector_module_style");

            var pwnd = m_window = (Window)layout[0];
            // Closing the window also deactivates the module, so it cannot outlive its window.
            pwnd.OnDestroyed.DoEveryTime(_g =>
            {
                PluginManager.ResourceEditorManager.DeactivateModule(typeof(InspectorModule), this);
            });
            m_window.DockTitle = "Inspector_WindowTitle";
            m_inspectorPanel = m_window.FindGadget<StackPanel>("inspector_panel", true);
            m_inspectorScrollPanel = m_window.FindGadget<InspectorScrollPanel>("inspector_scroll_panel", true);
            m_inspectorScrollPanel.MinWidth = GUIMeasurement.DpiPixels(40.0f);
            m_inspectorScrollPanel.m_module = this;
            m_stickyPanel = m_window.FindGadget<StackPanel>("inspector_sticky_panel", true);
            m_gridPanel = m_window.FindGadget<Grid>("inspector_grid_panel", true);
            m_searchBox = m_window.FindGadget<TextBox>("search_box", true);
            m_menuButton = m_window.FindGadget<Button>("menu_button", true);
            m_lockCheck = m_window.FindGadget<CheckBox>("lock_check", true);

            // Starts in the stacked, non-grid layout until InspectSelection picks a panel for the
            // inspected type.
            m_contentPanel = m_inspectorPanel;

            // The content panel draws the background band behind the current search match before
            // its children render.
            m_inspectorPanel.OnClientRender.DoEveryTime(ClientRender);

            InitMenu();
            InitSearchBar();

            if (m_lockCheck != null)
            {
                m_lockCheck.OnUpdated.DoEveryTime(_checked =>
                {
                    m_locked = _checked;
                });
            }

            // While sticky headers are enabled, the sticky panel's Top follows the vertical scroll
            // offset, so it stays pinned at the top of the view while the properties scroll under
            // it.
            m_inspectorScrollPanel.OnScroll.DoEveryTime((_scrollDirection, _scrollValue) =>
            {
                if (m_bStickyHeader && _scrollDirection == eGUIDirection.Vertical)
                {
                    m_stickyPanel.Top = new GUIMeasurement(_scrollValue, eGUIMeasurementMode.Pixels);
                    m_stickyPanel.EarlyUpdateGadget(m_stickyPanel, false, true);
                }
            });

            // Keeps the content panel's Top equal to the sticky panel's height so the properties
            // begin below the header. For example, a sticky height of 80 pixels moves the content
            // Top to 80 native pixels, and layout is re-run only when the value differs.
            m_stickyPanel.OnLayoutUpdate.DoEveryTime((_updated, _contentArea, _clipArea) =>
            {
                if (m_contentPanel != null)
                {
                    float contentArea_top = m_contentPanel.Top.ToPixels(m_contentPanel);
                    float contentheaderPanel_height = _contentArea.h;
                    if (contentArea_top != contentheaderPanel_height)
                    {
                        m_contentPanel.Top = GUIMeasurement.NativePixels(contentheaderPanel_height);
                        m_contentPanel.parent?.EarlyUpdateGadget(m_contentPanel, true, true);
                    }
                }
            });

            Ide.WindowManager.AddWindow(m_window, false, false);
            Ide.WindowManager.SetFocus(m_window, true, false);

            ProjectLayout.RegisterForSave(m_window, this, SaveProjectLayout, OpenCommand);
            // These subscriptions are removed again in Dispose(true), except the show-gadget
            // handler, which ignores requests for other owners.
            InspectorManager.OnInspectorSelected.DoEveryTime(InspectorSelected);
            InspectorManager.OnInspectorError.DoEveryTime(InspectorError);
            InspectorManager.OnInspectorShowGadget.DoEveryTime(InspectorShowGadget);
            UndoManager.OnUndoRedo.DoEveryTime(OnUndoRedo);
            IDE.OnSystemFontsUpdated.DoEveryTime(SystemFontsUpdated);
            Language.OnLanguageChanged.DoEveryTime(LanguageChangedEvent);
            m_lastFocusTime = DateTime.Now;
            m_window.OnFocus.DoEveryTime(_focus =>
            {
                m_lastFocusTime = DateTime.Now;
            });

            m_multiInfoPanel = new InspectorMultiInfoPanel();
            m_previewPanel = new InspectorPreviewPanel(this);
            // The multi-selection list box and info panel are created once and reused; they are
            // only attached to the sticky panel while several elements are selected.
            m_multiSelListBox = new MultiSelectListBox();
            m_multiSelListBox.OnItemRemoved += MultiSelectItemRemoved;
            m_multiSelListBox.OnSelectionChanged += MultiSelectionChanged;

            if (!_fromLayout)
            {
                // Docking order: an explicit target dock and tab when given, otherwise the left
                // dock, otherwise the bottom dock if it is partially docked. Otherwise the window
                // stays floating.
                int dockindex = _dockIndex;
                if (_targetDock != eDockContainerType.DockInvalid)
                {
                   IDockContainer container = Ide.WindowManager.GetDock(_targetDock);
                  container.DockGadget(m_window, _targetTab, true, -1, true);

                }
                else
                {
                    var leftpane = Ide.WindowManager.GetDock(eDockContainerType.LeftDockContainer);
                    var bonepane = Ide.WindowManager.GetDock(eDockContainerType.BottomDockContainer);
                    if (leftpane != null)
                    {
                        leftpane.DockGadget(m_window, -1, true, dockindex);
                    }
                    else if (bonepane != null && bonepane.DockState == eDockState.PartiallyDocked)
                    {
                        bonepane.DockGadget(m_window, -1, true, dockindex);
                    }
                }
            }
            // Registers this inspector with a null target so Initialise in later modules can find
            // it; InspectSelection replaces the null with the inspected resource.
            OpenEditors[this] = null; //Add open inspector (target to be decided later).

            // Read after the scroll handler is registered; the handler reads the field on each
            // scroll event, so this value applies from the first scroll.
            m_bStickyHeader = PreferencesManager.Get("cloud.Inspector.StickyHeader", false);
            PreferencesManager.OnChange.DoEveryTime(OnPreferencesChanged);

            RenameShortcut = new ModuleShortcut("Rename", () => TryRenameAsset(), this);
            KeyboardShortcutManager.RegisterShortcut(RenameShortcut);
        }

        private bool StickyHeader
        {
            get
            {
                return m_bStickyHeader;
            }
            set
            {
                if (value != m_bStickyHeader)
                {
                    m_bStickyHeader = value;

                    // When turned on, the header jumps to the current scroll offset; when turned
                    // off, it goes back to 0 and scrolls away with the content.
                    float scrollpos = m_bStickyHeader && m_inspectorScrollPanel != null
                        ? m_inspectorScrollPanel.VerticalScrollValue : 0.0f;
                    m_stickyPanel.Top = new GUIMeasurement(scrollpos, eGUIMeasurementMode.Pixels);
                    m_stickyPanel.EarlyUpdateGadget(m_stickyPanel, false, true);
                }
            }
        }

        private void OnPreferencesChanged(List<string> _changes)
        {
            // Only the sticky header preference is watched; other preference changes are ignored.
            if (_changes.Contains("cloud.Inspector.StickyHeader"))
            {
                var stickyHeader = PreferencesManager.Get("cloud.Inspector.StickyHeader", false);
                StickyHeader = stickyHeader;
            }
        }

        /// <summary>
        /// Called whenever an undo or redo event is performed.
        /// <param name="_isUndo">True if an undo event was performed, or false if a redo event was performed.</param>
        /// </summary>
        private void OnUndoRedo(bool _isUndo)
        {
            // Forces a full refresh on the next Tick so the gadgets reflect values restored by
            // undo or redo.
            m_counter = kUpdateInterval;
        }

        /// <summary>
        /// Called whenever there is an update to the system fonts.
        /// </summary>
        private void SystemFontsUpdated()
        {
            // Currently only used to update the inspector gadget for GMFonts, so if the inspected resource isn't a GMFont (nor
            // are any of the multi-selected resources) there is no point rebuilding the resource inspector at all.
            
            List<object> cachedSelection = m_currentSelection.ToList();  // copy, as InspectSelection replaces m_currentSelection.
            // The empty inspection first changes the shown type, so the second call rebuilds the
            // layout from scratch. Re-inspecting the same single element directly would return
            // early without rebuilding.
            if (m_currentSelection.Select(_el => _el as GMFont).Any(_font => _font != null))
            {
                InspectSelection(new List<object>());
                InspectSelection(cachedSelection);
            }
        }

        private void LanguageChangedEvent(string _language)
        {
            // Same clear-then-reinspect sequence, so labels are regenerated in the new language.
            List<object> cachedSelection = m_currentSelection?.ToList();
            if (cachedSelection != null && cachedSelection.Any())
            {
                InspectSelection(new List<object>());
                InspectSelection(cachedSelection);
            }
        }

        private void InspectorShowGadget(GUIBase _gadget, IProvideIDE _owner)
        {
            // The manager raises this for every inspector; only the owner scrolls the gadget into
            // view.
            if (_owner != this)
            {
                return;
            }
            ScrollGadgetInView(_gadget);
        }

        private void InitMenu()
        {
            if (m_menuButton == null)
            {
                return;
            }
            m_menu = new ContextMenu();
            
            //Add Multi-Sort Mode submenu.
            ContextMenu subMenu = new ContextMenu();
            m_menu.AddLocalisedSubMenuEntry("Inspector_MultiSortMode", subMenu);
            m_sortModeEntries = new List<MenuEntry>();
            
            // Creates one checkbox entry for each of the first three values of the sort mode enum,
            // with a localisation key built from the enum name. The per-iteration copy of mode
            // gives each lambda its own value.
            for (int i = 0; i < 3; i++)
            {
                eMultiSortMode mode = (eMultiSortMode)i;
                string locKey = "ListBoxEnum_eMultiSortMode_" + Enum.GetName(typeof(eMultiSortMode), mode);
                bool bChecked = MultiSortMode == mode;
                MenuEntry entry = subMenu.AddLocalisedCheckBoxEntry(locKey, bChecked, _checked =>
                {
                    MultiSortMode = mode;
                });
                m_sortModeEntries.Add(entry);
            }

            m_menuButton.OnMouseDown.DoEveryTime((_mx, _my, _buttons) =>
            {
                m_menu.ActivateMenuAtMousePos(m_window);
            });
        }

        private void InspectorError(string _localisederror, Exception _exception)
        {
            MessageDialog dlg;

            // The dictionary is created on the first error; later errors with the same text
            // refocus the existing dialog.
            if (m_errorWindows == null)
            {
                m_errorWindows = new Dictionary<string, MessageDialog>(2);
            }
            else if (m_errorWindows.ContainsKey(_localisederror))
            {
                // Already displaying this message, so just ensure it's focused instead of multiple popups.
                MessageDialog temp = m_errorWindows[_localisederror];
                Ide.WindowManager.SetFocus(temp, true, false);
                return;
            }

            dlg = MessageDialog.ShowWarning("Inspector_ErrorTitle", _localisederror, null, true, null, -1);
            m_errorWindows.Add(_localisederror, dlg);
            // Removing the entry when the dialog closes lets the same error be shown again later.
            dlg.OnDestroyed.DoEveryTime((GUIBase _wnd) =>
            {
                m_errorWindows.Remove(_localisederror);
            });
        }

        /// <summary>
        /// Tick the inspector module
        /// </summary>
        [PluginFunction("inspector_tick", "ide_tick", "Tick the inspector window", "command")]
        public void Tick()
        {
            // During a save the validity check and refresh are skipped entirely; neither counter
            // advances.
            if (ProjectManager.Current?.isSaving ?? false)
            {
                // No need to check for changes when mid-saving, especially as that causes problems with path-based names
                // when renaming a resource - the name will revert to what it was before the rename, which is not desired.
                return;
            }

            m_refreshCounter += IDE.DeltaTime.TotalSeconds;
            // At 60 ticks a second the counter passes 0.25 after 16 ticks, so selections are
            // revalidated about four times a second.
            if (m_refreshCounter > 0.25)
            {
                m_refreshCounter = 0;

                List<object> verifiedSelection = new List<object>(m_currentSelection.Count());
                bool bSelectionChanged = false;
                foreach (var el in m_currentSelection)
                {
                    object obj = el;
                    // An inspectable is dropped once it reports itself invalid, a resource once it
                    // is no longer Active; any other object is always kept.
                    if (obj is IInspectable inspectable )
                    {
                        if (!inspectable.IsValid)
                        {
                            obj = null;
                        }
                    }
                    else if (obj is ResourceBase res)
                    {
                        if (res.State != ResourceState.Active)
                        {
                            obj = null;
                        }
                    }

                    if (obj != null)
                    {
                        verifiedSelection.Add(obj);
                    }
                    else
                    {
                        bSelectionChanged = true;
                    }
                }

                // The forced update makes InspectorSelected accept the reduced selection even when
                // the inspector is locked; an emptied selection also unlocks it.
                if (bSelectionChanged)
                {
                    m_bForceUpdate = true;
                    if(!verifiedSelection.Any())
                        UnlockInspector(); //Unlocking inspector when item removed and lock setting is enable.
                    InspectorSelected(verifiedSelection);
                    m_bForceUpdate = false;
                }
            }

            /* Only update once every second to avoid squandering time during a paint cycle - bit of a waste of stack memory
               and stack generation for what treads a fine line between automatic updating or wasteful checking */
            m_counter += IDE.DeltaTime.TotalSeconds;
            if (m_counter < kUpdateInterval) return;
            m_counter = 0.0f;
            // Everything below runs at most once per kUpdateInterval, or sooner when m_counter was
            // preset to the interval by a change event.
            InspectorManager.UpdateInspector();

            if (m_typeExt != null && m_currentSelection.Any())
            {
                m_typeExt.Update(this, m_currentSelection);
            }

            if (m_bUpdateTitle)
            {
                // Deferred title rebuild requested when the target resource was renamed.
                SetWindowTitle(m_currentSelection);
            }
        }

        /// <summary>
        /// Sets the lock state directly, bypassing the Locked setter, and restyles the lock button
        /// when one exists.
        /// </summary>
        private void LockInspector()
        {
            m_locked = true;
            if (m_lockButton != null)
            {
                m_lockButton.StyleName = "inspector_lock_button_locked";
            }
        }
        private void UnlockInspector()
        {
            m_locked = false;
            if (m_lockButton != null)
            {
                m_lockButton.StyleName = "inspector_lock_button_unlocked";
            }
        }

        /// <summary>
        /// Shows development window displaying a list of all test layouts and their rendering.
        /// </summary>
        private void ShowTestLayouts()
        {
            if (m_testWindow != null)
            {
                // Window already created - don't try to create it twice!
                return;
            }

            // Development window built in code rather than from a layout; the m_testWindow check
            // above keeps it to a single instance.
            m_testWindow = new Window(eWindowFlags.Sizeable | eWindowFlags.DockingTabs | eWindowFlags.TitleBar |
                                      eWindowFlags.TitleBarShowMinimise);
            m_testWindow.Left = GUIMeasurement.DpiPixels(WindowManager.Width - 290);
            m_testWindow.Top = GUIMeasurement.DpiPixels(300);
            m_testWindow.Width = GUIMeasurement.DpiPixels(278);
            m_testWindow.Height = GUIMeasurement.DpiPixels(151);

            ScrollPanel scroll = new ScrollPanel();
            scroll.Top = GUIMeasurement.NativePixels(0);
            scroll.Left = GUIMeasurement.NativePixels(0);

            StackPanel panel = new StackPanel();
            panel.Top = GUIMeasurement.NativePixels(0);
            panel.Left = GUIMeasurement.NativePixels(0);
            panel.StackOrder = eStackOrder.Vertical;

            scroll.AddChildGadget(panel);
            m_testWindow.AddChildGadget(scroll, true);

            // Instantiates every type in this assembly that implements IInspectorTest, excluding
            // the interface itself, and stacks the gadget each one creates.
            var tests = Assembly.GetExecutingAssembly().DefinedTypes.Where(t => t != typeof(Tests.IInspectorTest) && t.GetInterface("IInspectorTest") != null).ToArray();
            foreach (var test in tests)
            {
                Tests.IInspectorTest obj = (Tests.IInspectorTest)Activator.CreateInstance(test);
                panel.AddChildGadget(obj.CreateGadget());
            }

            // Add the new window.
            Ide.WindowManager.AddWindow(m_testWindow, false, false);
            Ide.WindowManager.SetFocus(m_testWindow, true, false);

            // Clearing the field on destruction lets the window be created again later.
            m_testWindow.OnDestroyed.DoEveryTime(_g =>
            {
                m_testWindow = null;
            });
        }

        private void MultiSelectItemRemoved(object _removedItem)
        {
            //Update inspection from removed item.
            List<object> selection = new List<object>(m_multiSelListBox.SourceList);
            InspectSelection(selection);
            
            //Notify external modules.
            m_bIgnoreInspectedEvent = true;
            InspectorManager.ThrowMultiSelectItemRemoved(this, _removedItem, selection);
            m_bIgnoreInspectedEvent = false;
        }

        private void MultiSelectionChanged(List<object> _selection)
        {
            // The list box's selected item changed, so re-inspecting the same list lets
            // InspectSelection switch the detailed child target.
            InspectSelection(m_multiSelListBox.SourceList);
        }

        private void InspectorSelected(IList<object> _elements)
        {
            // Manager selections are ignored while this module is broadcasting, and while the
            // inspector is locked, unless Tick forces the update.
            if (m_bIgnoreInspectedEvent ||
                (m_locked && !m_bForceUpdate))
            {
                return;
            }
            InspectSelection(_elements);
        }


        public static InspectableEditKind InspectableEditKindOf(object o)
        {
            switch (o)
            {
                // Only resources carry an edit kind; every other object counts as None.
                case ResourceBase r: return r.GetInspectableEditKind();
                default: return InspectableEditKind.None;
            }
        }

        // Returns the most restrictive edit kind amongst the elements.
        public static InspectableEditKind MostConservativeInspectableEditKind(IList<object> elements)
        {
            // An empty selection counts as None.
            if (!elements.Any()) return InspectableEditKind.None;

            // Lowest priority wins, so the most restrictive kind is chosen.
            int Priority(InspectableEditKind k) =>
                k switch
                {
                    InspectableEditKind.None => 2,
                    InspectableEditKind.FreeEdit => 1,
                    InspectableEditKind.ExclusivelyPrefabProperties => 0,
                    _ => throw new Exception("Unrecognised kind"),
                };

            // MinBy returns the element with the lowest priority, whose kind is then read again.
            // For example, a FreeEdit resource (1) with a plain object (2) gives FreeEdit, and
            // adding an ExclusivelyPrefabProperties resource (0) makes that kind win.
            return InspectableEditKindOf(elements.MinBy(
                x => Priority(InspectableEditKindOf(x))));
        }

        public void InspectSelection(IList<object> elements)
        {
            if (elements == null)
            {
                return; // We cant inspect "nothing" i guess.
            }

            // Re-selecting the one element already shown keeps the existing gadgets untouched,
            // which is why the font and language handlers clear first.
            if (elements.Count == 1 && m_currentSelection.Count == 1 &&
                elements.First() == m_currentSelection.First())
            {
                return; // already inspecting same element it just bloody refreshes unnecessarily.
            }
            
            // Figure out how to inspect the selection.
            InspectableEditKind overallInspectableEditKind = MostConservativeInspectableEditKind(elements);
            object secondLevelSingleSelectionTarget = null;
            Type typeToShow = null;
            Dictionary<Type, List<object>> multiSelectMap = new Dictionary<Type, List<object>>();
            // An empty selection leaves typeToShow null, which differs from any shown type and
            // clears the inspector.
            if (elements.Any())
            {
                typeToShow = elements[0].GetType();

                //Collate multi-selection map (type -> elements)
                foreach (object obj in elements)
                {
                    // Groups elements by their exact runtime type; the map feeds both the
                    // common-base search and the multi-selection info panel.
                    Type type = obj.GetType();
                    List<object> multi;
                    if (!multiSelectMap.TryGetValue(type, out multi))
                    {
                        multi = new List<object>();
                        multiSelectMap[type] = multi;
                    }
                    multi.Add(obj);
                }

                // Do extra processing if we are multi-selecting.
                if (elements.Count > 1 && m_selectionType != eInspectorSelectionType.Standard)
                {
                    //Inspect the active element within the listbox.
                    object activeItem = m_multiSelListBox.SelectedItem;
                    if (activeItem != null && elements.Contains(activeItem))
                    {
                        secondLevelSingleSelectionTarget = activeItem;
                        typeToShow = secondLevelSingleSelectionTarget.GetType();
                    }
                }

                //Find the common base class amongst multiple selected types.
                if (multiSelectMap.Count > 1 && secondLevelSingleSelectionTarget == null)
                {
                    typeToShow = IdentifyCommonBaseClassFor(multiSelectMap.Keys);
                }

            }

            //Set the selection type of the inspector.
            eInspectorSelectionType selectionType = eInspectorSelectionType.Standard;
            // One element is Standard; several are Multi, or MultiChild when one of them is shown
            // in detail.
            if (elements.Count > 1)
            {
                selectionType = (secondLevelSingleSelectionTarget == null)
                    ? eInspectorSelectionType.Multi
                    : eInspectorSelectionType.MultiChild;
            }

            //Clear the current inspector when type or selection type changes.
            bool bGenerateNewLayout = false;
            // A rebuild is needed when the shown type, the selection kind or the edit kind
            // changes; otherwise the existing gadgets are simply retargeted below.
            if (typeToShow != m_currentType || selectionType != m_selectionType || overallInspectableEditKind != m_currentInspectableEditKind)
            {
                //Store the current category expansion statuses.
                InspectorLayout.StoreTypeCategoryExpansionState(m_currentType, m_contentPanel);

                //Remove all current gadgets.
                ClearOutGadgets();
                bGenerateNewLayout = true;
            }

            //Update/restore gadgets based on selection size.
            var multiSelection = elements.Count > 1;
            //Add multi-selection gadgets
            if (multiSelection)
            {
                AddMultiSelectionPanels(elements, secondLevelSingleSelectionTarget, multiSelectMap);
            }
            else
            {
                //Remove multi-selection gadgets.
                RemoveMultiselectionPanels();
            }

            // Update current selection.
            m_currentSelection = elements.ToList();
            
            //Update multi-inspector target.
            if (secondLevelSingleSelectionTarget != null)
            {
                // From here on, only the detailed child is bound to the gadgets, the preview and
                // the title.
                elements = new List<object> { secondLevelSingleSelectionTarget };
            }

            var targetResource = elements.FirstOrDefault() as ResourceBase;

            TargetResId = GetTargetResIdFor(elements);

            if (TargetResId != null)
            {
                // The null placeholder from CreateWindow is replaced only when a target resource
                // exists; otherwise the old entry stays.
                OpenEditors[this] = TargetResId; //Set root open inspector resource match.
            }

            //Load in editors on demand, but only for the first element.
            bool bGridLayout = UseGridFillLayoutForType(typeToShow);
            m_contentPanel = bGridLayout ? m_gridPanel : m_inspectorPanel;
            // Gadgets may have changed, so the next search rebuilds its element list.
            m_bRebuildSearch = true;
            if (elements.Any())
            {
                if (bGenerateNewLayout)
                {
                    GenerateLayout(elements, typeToShow, selectionType, bGridLayout);
                }
                else //Inspect the existing layout.
                {
                    var targets = elements.ToArray();
                    // Without a rebuild, the existing property gadgets in both panels are pointed
                    // at the new targets.
                    m_contentPanel.SetInspectableTargets(targets, true);
                    m_stickyPanel.SetInspectableTargets(targets, true);
                }
            }

            // Update type/selection.
            m_currentType = typeToShow;
            // The extension for the shown type supplies the preview gadget, periodic updates in
            // Tick and target notifications.
            m_typeExt = InspectorAssetExtManager.GetExtension(typeToShow);
            m_selectionType = selectionType;

            bool tryAddPreviewPanel = false;
            // Previews only appear for a single detailed element whose type extension offers one.
            if (!multiSelection)
            {
                tryAddPreviewPanel = m_typeExt != null && m_typeExt.HasPreviewGadget;
            }

            if (tryAddPreviewPanel)
            {
                // Called before m_currentInspectableEditKind is updated, so the panel can tell
                // that the edit kind has just changed.
                AddPreviewPanel(elements, overallInspectableEditKind);
            }
            else
            {
                RemovePreviewPanel();
            }

            m_currentInspectableEditKind = overallInspectableEditKind;

            // The prefab info panel is driven by the first element only, and only when it is a
            // resource in a prefab project.
            if (targetResource != null && targetResource.IsInPrefabProject())
            {
                AddPrefabInfoPanel(bGridLayout, targetResource);
            }
            else
            {
                RemovePrefabInfoPanel();
            }

            //Update panel padding as panels come and go.
            var panelGadgets = m_stickyPanel.StackedGadgets;
            // The first two sticky gadgets keep their own margins; every later one gets a 12
            // DPI-pixel top margin and the last also a bottom margin. With four gadgets, indexes 2
            // and 3 get top padding and index 3 also gets bottom padding.
            for (int i = 2; i < panelGadgets.Count; i++)
            {
                GUIBase gadget = panelGadgets[i];
                float padding = 12.0f;
                gadget.MarginTop = GUIMeasurement.DpiPixels(padding);
                gadget.MarginBottom = null;
                
                //Add final panel margin padding.
                if (i == panelGadgets.Count - 1)
                {
                    gadget.MarginBottom = GUIMeasurement.DpiPixels(padding);
                }
            }

            m_typeExt?.SetTargets(this, elements);

            // Re-runs an active search so matches point at the gadgets of the new selection.
            if (!string.IsNullOrWhiteSpace(m_searchTerm))
            {
                UpdateSearch(m_searchTerm);
            }

            //Set pending select target
            if (!string.IsNullOrEmpty(m_selectPropName))
            {
                SelectPropertyGadget(m_selectPropName);
                m_selectPropName = null;
            }

            SetWindowTitle(elements);
        }

        private void AddPrefabInfoPanel(bool bGridLayout, ResourceBase firstResource)
        {
            // The panel is created lazily and placed in the sticky header in grid layouts, or at
            // the top of the content in stacked layouts.
            m_prefabInfoPanel ??= new InspectorPrefabInfoPanel();
            m_prefabInfoPanel.SetTarget(firstResource);

            if (bGridLayout)
            {
                m_stickyPanel.AddChildGadget(m_prefabInfoPanel);
            }
            else
            {
                m_contentPanel.AddChildGadget(m_prefabInfoPanel, 0);
            }
        }

        private void RemovePrefabInfoPanel()
        {
            m_prefabInfoPanel?.Destroy();
            m_prefabInfoPanel = null;
        }

        private void AddPreviewPanel(IList<object> elements, InspectableEditKind overallInspectableEditKind)
        {
            m_previewPanel ??= new InspectorPreviewPanel(this);

            // The second argument is true when the edit kind differs from the one used for the
            // previous layout.
            m_previewPanel.SetTarget(elements[0], m_currentInspectableEditKind != overallInspectableEditKind);

            // Detaching first lets the same panel be reinserted at index 1 of the sticky panel
            // whatever its current parent.
            m_previewPanel.RemoveFromParent();
            m_stickyPanel.AddChildGadget(m_previewPanel, 1);
        }

        private void RemovePreviewPanel()
        {
            m_previewPanel?.Destroy();
            m_previewPanel = null;
        }

        private void AddMultiSelectionPanels(IList<object> elements, object secondLevelSingleSelectionTarget,
            Dictionary<Type, List<object>> typeElementMap)
        {
            m_multiInfoPanel.SetTargets(typeElementMap);
            m_multiInfoPanel.SetSingleTarget(secondLevelSingleSelectionTarget);
            m_multiSelListBox.SourceList = elements;
            m_stickyPanel.AddChildGadget(m_multiInfoPanel, 0);
            m_stickyPanel.AddChildGadget(m_multiSelListBox, 1);
        }

        private void RemoveMultiselectionPanels()
        {
            // The list box is detached rather than destroyed, because it is reused by the next
            // multi-selection.
            m_multiSelListBox.RemoveFromParent();
            m_multiSelListBox.SourceList = null;
            m_multiInfoPanel?.SetTargets(null);
        }

        private void GenerateLayout(IList<object> elements, Type typeToShow, eInspectorSelectionType selectionType,
            bool bGridLayout)
        {
            object target = elements.First();
            // Layout info starts fresh for each generated layout, keyed by the edit kind of the
            // first element; the category and property lookups below read from it.
            m_layoutInfo = new InspectorLayoutInfo { InspectableKind = InspectableEditKindOf(target) };
            
            // AddInspectableLayout of type into this panel:
            m_bGeneratingLayout = true;
            // Generation always fills the stacked inspector panel from the first element; the grid
            // case rearranges those gadgets afterwards.
            InspectorLayout.GenerateLayoutFromStructure(m_inspectorPanel, m_stickyPanel, target, typeToShow, selectionType, this);
            m_bGeneratingLayout = false;
            // Newly generated gadgets start active, so the whole-inspector deactivation state is
            // reset to match.
            m_bDeactivated = false;

            if (bGridLayout)
            {
                // In grid layouts, each top-level stacked gadget becomes its own grid row at the
                // same index, and collapsible categories are told their row so they align to the
                // grid.
                var categories = m_inspectorPanel.StackedGadgets;

                //Add gadgets to grid panel.
                for (int i = 0; i < categories.Count; i++)
                {
                    var obj = categories[i];
                    m_gridPanel.InsertRow(i, new GridLayout());
                    m_gridPanel.AddChildGadget(obj, i, 0, 1);

                    //Grid-align collapsible panels.
                    if (obj is CollapsibleInspectorPanel cat)
                    {
                        cat.SetParentGrid(m_gridPanel, i);
                    }
                }

                // Only one of the two content panels stays attached to the scroll panel at a time;
                // the sticky panel is added after it.
                m_inspectorPanel.RemoveFromParent();
                m_inspectorScrollPanel.AddChildGadget(m_gridPanel);
            }
            else
            {
                m_gridPanel.RemoveFromParent();
                m_inspectorScrollPanel.AddChildGadget(m_inspectorPanel);
            }
            m_inspectorScrollPanel.AddChildGadget(m_stickyPanel);

            // Generation bound the first element only; a multi-selection then binds every element
            // to both panels.
            if (elements.Count > 1)
            {
                var targets = elements.ToArray();
                m_contentPanel.SetInspectableTargets(targets, true);
                m_stickyPanel.SetInspectableTargets(targets, true);
            }
        }
        
        private static bool UseGridFillLayoutForType(Type typeToShow)
        {
            // Only an attribute declared directly on the type counts; a null type or a missing
            // attribute gives the stacked layout.
            var attribute = typeToShow?.GetCustomAttributes<InspectableLayoutAttribute>(false).FirstOrDefault();
            return attribute is { FillLayout: true };
        }

        private static ResourceBase GetTargetResIdFor(IList<object> elements)
        {
            // Uses the first element only: a resource is its own target, and an inspectable gives
            // the resource it belongs to.
            object firstObject = elements.Any() ? elements[0] : null;
            if (firstObject is ResourceBase res)
            {
                return res;
            }

            if (firstObject is IInspectable inspectable)
            {
                return inspectable.Resource;
            }

            return null;
        }

        private void ClearOutGadgets()
        {
            // Remove all gadgets, and all typed gadget references.
            m_multiInfoPanel?.RemoveFromParent();
            m_multiSelListBox?.RemoveFromParent();
            m_previewPanel?.RemoveFromParent();
            m_prefabInfoPanel?.RemoveFromParent();
            // Children are destroyed from the last one back, so each step removes the current last
            // child until none are left.
            while (m_stickyPanel.ChildGadgets?.Count > 0)
            {
                m_stickyPanel.ChildGadgets.Last().Destroy();
            }
            while (m_inspectorPanel.ChildGadgets?.Count > 0)
            {
                m_inspectorPanel.ChildGadgets.Last().Destroy();
            }
            while (m_gridPanel.NumRows > 0)
            {
                m_gridPanel.RemoveRow(0);
            }
        }

        /// <summary>
        /// Intersect keeps the order of the first type's chain, so index 0 is the nearest shared
        /// base. For example, chains [P, Q] and [Q] give Q, and chains with no shared class other
        /// than object give null.
        /// </summary>
        private static Type IdentifyCommonBaseClassFor(IEnumerable<Type> elementTypes)
        {
            List<Type> commonBaseTypes = null;
            foreach (var elementType in elementTypes)
            {
                List<Type> typesInObjectChain = AllTypesDownToTheBaseClassOf(elementType);
                if (commonBaseTypes == null)
                {
                    commonBaseTypes = typesInObjectChain;
                }
                else
                {
                    commonBaseTypes = commonBaseTypes.Intersect(typesInObjectChain).ToList();
                }
            }
            if (!commonBaseTypes.Any())
            {
                return null;
            }
            return commonBaseTypes[0];
        }

        private static List<Type> AllTypesDownToTheBaseClassOf(Type type)
        {
            List<Type> result = new List<Type>();
            // The chain starts at the direct base, not the type itself, and stops before object.
            // Two elements of exactly the same type cannot reach this method, because the map keys
            // are distinct types.
            for (Type t = type.BaseType; t != typeof(object) && t != null; t = t.BaseType)
            {
                result.Add(t);
            }

            return result;
        }

        private void SetWindowTitle(IEnumerable<object> _elements)
        {
            m_bUpdateTitle = false;
            if (_elements.Any())
            {
                // The title lists at most three names. Five resources named a to e give
                // "a,b,c,...", and elements that are neither resources nor inspectables add no
                // name.
                m_window.LocaliseTitle = "Inspector_WindowTitleArg";

                var iter = _elements.Take(3);
                List<string> titles = new List<string>(4);
                foreach (var _el in iter)
                {
                    if (_el is ResourceBase res)
                    {
                        titles.Add(res.name);
                    }
                    else if (_el is IInspectable insp)
                    {
                        titles.Add(insp.Name);
                    }
                }
                if (_elements.Count() > 3)
                {
                    titles.Add("...");
                }

                var title = string.Join(',', titles);
                m_window.LocaliseArgs = new[] { title };
            }
            else
            {
                // An empty selection restores the plain title.
                m_window.LocaliseTitle = "Inspector_WindowTitle";
            }
        }

        private bool TryRenameAsset()
        {
            // The rename shortcut only works when the current layout contains a name text box; its
            // text is selected and focused for overwriting.
            var nameTextBox = m_window.FindGadget<TextBox>("name_textbox", true);

            if (nameTextBox == null)
            {
                return false;
            }

            nameTextBox.SelectAll();
            nameTextBox.SetTextCursorToEnd();
            Ide.WindowManager.SetFocus(nameTextBox);
            return true;
        }

        public ICollapsiblePanel FindCategory(string catName)
        {
            CollapsibleInspectorPanel result = null;
            // Returns null when no layout exists yet or the category name is unknown.
            m_layoutInfo?.categoryMap.TryGetValue(catName, out result);
            return result;
        }
        
        public IEnumerable<CollapsibleInspectorPanel> GetCategoryGadgets()
        {
            return m_layoutInfo?.categoryMap.Values;
        }

        /// <summary>
        /// Disable a inspector category based on its name
        /// </summary>
        public void DisableCategory(string catName, bool _disable)
        {
            if (m_layoutInfo != null && m_layoutInfo.categoryMap.TryGetValue(catName, out var category))
            {
                category.PanelDeactivated = _disable;
            }
        }

        /// <summary>
        /// Collapse a category in the inspector
        /// </summary>
        public void CollapseCategory(string catName, bool _collapse)
        {
            if (m_layoutInfo != null && m_layoutInfo.categoryMap.TryGetValue(catName, out var cat))
            {
                // Collapsing is expressed as the inverse of the panel's expanded flag.
                cat.IsExpanded = !_collapse;
            }
        }

        /// <summary>
        /// Hide a category in the inspector
        /// </summary>
        public void HideCategory(string catName, bool _hide)
        {
            if (m_layoutInfo != null && m_layoutInfo.categoryMap.TryGetValue(catName, out var cat))
            {
                cat.RequestDisabled = _hide;
            }
        }

        /// <summary>
        /// Deactivate entire contents of the inspector
        /// </summary>
        public void Deactivate(bool _deactivate)
        {
            // Repeated calls with the same state do nothing.
            if (_deactivate == m_bDeactivated)
            {
                return;
            }

            m_bDeactivated = _deactivate;

            // Relies on a generated layout, so it is meant to be called after a selection has been
            // inspected.
            foreach (var prop in m_layoutInfo.propertyMap.Values)
            {
                GUIBase gadget = prop.gadget;
                if (gadget is LabeledInspectorPanel labeled)
                {
                    // Will fire Deactivate event for all LabeledInspectorPanels, only the innermost
                    // LabeledInspectorPanels will actually change their state.
                    labeled.SetDeactivated(_deactivate, true);
                }
                else
                {
                    gadget.Deactivated = _deactivate;
                }
            }
        }

        /// <summary>
        /// Disable a inspector property based on its name
        /// </summary>
        public void DisableProperty(string propName, bool _disable, bool _allCells = true)
        {
            // While the whole inspector is deactivated, individual property changes are ignored,
            // so they cannot re-enable anything.
            if (m_bDeactivated)
            {
                return;
            }

            if (m_layoutInfo != null && m_layoutInfo.propertyMap.TryGetValue(propName, out var prop))
            {
                // A property whose attribute marks it read-only is never re-enabled.
                if (!_disable && m_layoutInfo.IsReadOnly(prop.attribute))
                {
                    return;
                }

                GUIBase gadget = prop.gadget;
                if (gadget is LabeledInspectorPanel labeled)
                {
                    // With _allCells false, a labelled panel that has field content deactivates
                    // only the named field; otherwise the whole panel changes.
                    if (labeled.HasFieldContent && !_allCells)
                    {
                        labeled.SetFieldDeactivated(propName, _disable);
                    }
                    else
                    {
                        labeled.SetDeactivated(_disable, _allCells);
                    }
                }
                else
                {
                    gadget.Deactivated = _disable;
                }
            }
        }

        public void HideAttribute(string _attrName, bool _hide)
        {
            if (m_layoutInfo != null && m_layoutInfo.attrGadgetMap.TryGetValue(_attrName, out var layout))
            {
                layout.RequestDisabled = _hide;
            }
        }

        /// <summary>
        /// Hide a inspector property based on its name
        /// </summary>
        public void HideProperty(string propName, bool _hide)
        {
            if (m_layoutInfo?.propertyMap?.TryGetValue(propName, out var prop) == true)
            {
                if (prop.gadget != null)
                {
                    prop.gadget.RequestDisabled = _hide;
                }
            }
        }
        
        /// <summary>
        /// This will set property to be selected when the property gadget becomes available.
        /// <param name="_propName">Name of the referenced property.</param>
        /// <param name="_defer">If true, the property selection will be deferred to next populate.</param>
        /// </summary>
        public void SelectProperty(string _propName, bool _defer = false)
        {
            // A failed or deferred selection is remembered, and InspectSelection applies it after
            // building the next layout. Only the latest pending name is kept.
            if (_defer || !SelectPropertyGadget(_propName))
            {
                m_selectPropName = _propName;
            }
        }

        private bool SelectPropertyGadget(string _propName)
        {
            GUIBase gadget = FindPropertyGadget(_propName);
            // Only gadgets implementing IInspectorSelectable can be selected; the gadget is then
            // scrolled into view.
            if (gadget is IInspectorSelectable selectable)
            {
                selectable.Select();
                ScrollGadgetInView(gadget);
                return true;
            }
            return false;
        }

        public void FocusProperty(string _propName, string _args = null)
        {
            var propGadget = FindPropertyGadget(_propName);
            if (propGadget != null)
            {
                // Expand panel and scroll to property.
                for (GUIBase parent = propGadget; parent != null; parent = parent.parent)
                {
                    if (parent is CollapsibleInspectorPanel cat)
                    {
                        cat.IsExpanded = true;
                        break;
                    }
                }
                ScrollGadgetInView(propGadget);

                // Focus the property with optional args.
                if (propGadget is IInspectorFocusable focusable)
                {
                    focusable.FocusProperty(_propName, _args);
                }
            }
        }

        private GUIBase FindPropertyGadget(string propName)
        {
            GUIBase gadget = null;
            if (m_layoutInfo != null && m_layoutInfo.propertyMap.TryGetValue(propName, out var info))
            {
                gadget = info.gadget;
            }
            // A destroyed gadget still in the map is treated as missing.
            return gadget?.Destroyed == true ? null : gadget;
        }

        public void SetModifiedPropertyState(object _target, string _propName, bool _modified)
        {
            // Only targets in the current selection affect the display, and only labelled panels
            // show a modified state.
            if (m_currentSelection.Contains(_target) && m_layoutInfo.propertyMap.TryGetValue(_propName, out var prop))
            {
                if (prop.gadget is LabeledInspectorPanel labeled)
                {
                    labeled.SetModifiedState(_modified);

                    // Force an update on the next tick.
                    m_counter = kUpdateInterval;
                }
            }
        }

        public void SetModifiedCategoryState(object _target, string _keyName, bool _modified)
        {
            if (string.IsNullOrEmpty(_keyName))
            {
                return;
            }
            if (m_currentSelection.Contains(_target))
            {
                // Searches the stacked panel's tree and stops at the first category whose
                // identifier matches.
                m_inspectorPanel.TraverseGadgets(_g =>
                {
                    if (_g is CollapsibleInspectorPanel cat && cat.Identifier == _keyName)
                    {
                        cat.SetModifiedState(_modified);
                        return false; //Stop traversal.
                    }

                    return true; //Continue traversal.
                }, true);
            }
        }

        private void RemoveInspectable(WeakReference<object> _element)
        {
            // The lookup succeeds only with a WeakReference instance taken from the map itself.
            if (m_inspectableToUI.TryGetValue(_element, out var element))
            {
                element.Destroy();
            }
        }

        private void ClearInspector(bool _clearSelection)
        {
            if (_clearSelection)
            {
                m_currentSelection.Clear();
                // Clearing the selection also resets the layout generation count.
                m_generatedLayouts = 0;
            }
            UndoManager.ClearContext(this);
            // Remove all inspectable that we have built.
            foreach (var element in m_inspectableToUI.ToList())
            {
                RemoveInspectable(element.Key);
            }
        }

        /// <summary>
        /// Add inspectable by providing layout for it's type.
        /// </summary>
        /// <param name="_layout">GUI object that holds a layout for the serialised object type.</param>
        /// <param name="_type">Type the layout is built for, used to search if the layout is available.</param>
        /// <param name="_element">The inspectable element to access with the layout.</param>
        private void AddElementLayout(GUIBase _layout, Type _type, object _element)
        {
            IList<WeakReference<object>> removal = new List<WeakReference<object>>(1);
            var scheduled = GetScheduledElementsForLayout(_type);
            if (scheduled != null)
            {
                // Scheduled elements are taken off the queue before merging, and a merge exception
                // is printed instead of stopping the layout from being added.
                ClearScheduledElementsForLayout(_type);
                try
                {
                    InspectorLayout.Coalesce(_layout, scheduled.ToArray());
                }
                catch (Exception e)
                {
                    NorraVio.PrintException("Error while adding inspectable element", e);
                }
                foreach (object element in scheduled)
                {
                    WeakReference<object> weak = new WeakReference<object>(element);
                    m_inspectableToUI.Add(weak, _layout);
                    removal.Add(weak);
                }
            }

            //Always update _layout regardless of being in scheduled list.
            m_inspectorPanel.AddChildGadget(_layout);
            m_typeToInspectable[_type] = _layout;
            WeakReference<object> weakElement = new WeakReference<object>(_element);
            m_inspectableToUI.Add(weakElement, _layout);
            removal.Add(weakElement);
            // Every weak key created here is collected in removal, so destroying the layout
            // removes exactly the entries it owns, plus its type mapping.
            _layout.OnDestroyed.DoEveryTime(k =>
            {
                m_typeToInspectable.Remove(_type);
                foreach (var item in removal)
                {
                    m_inspectableToUI.Remove(item);
                }
            });
        }

        private void ScheduleElementForLayoutCompletion(Type _type, object _element)
        {
            IList<object> targets;
            // Creates the type's queue on first use; elements of the same type accumulate until
            // AddElementLayout consumes them.
            if (!m_scheduledForFusing.TryGetValue(_type, out targets))
            {
                targets = new List<object>(1);
                m_scheduledForFusing[_type] = targets;
            }
            targets.Add(_element);
        }

        private void ClearScheduledElementsForLayout(Type _type)
        {
            m_scheduledForFusing.Remove(_type);
        }

        private IList<object> GetScheduledElementsForLayout(Type _type)
        {
            m_scheduledForFusing.TryGetValue(_type, out var targets);
            return targets;
        }
        
        private void SaveProjectLayout(System.Xml.XmlDocument xmlDoc, System.Xml.XmlElement layoutNode)
        {
            System.Xml.XmlElement node = xmlDoc.CreateElement("Inspector");

            ResourceBase res = m_currentSelection.FirstOrDefault() as ResourceBase;
            // The resource name is only saved when names must be unique, because loading finds the
            // resource again by name.
            if (res != null && res.NameMustBeUnique())
            {
                node.SetAttribute("resName", res.name);
            }

            new WindowInfo(m_window, "Window", false, -1).SaveLayout(xmlDoc, node);
            layoutNode.AppendChild(node);
        }

        private void LoadProjectLayout(System.Xml.XmlNode _xmlNode)
        {
            if (_xmlNode is System.Xml.XmlElement xmlElement &&
                xmlElement.LocalName == "Inspector")
            {
                string resName = xmlElement.GetAttribute("resName");
                WindowInfo info = new WindowInfo("Window");
                // Window geometry is applied only when the saved Window node loads; dock state is
                // restored either way.
                if (info.LoadLayout(_xmlNode.SelectSingleNode("Window")) != null)
                {
                    m_window.Left = info.left;
                    m_window.Top = info.top;
                    m_window.Width = info.width;
                    m_window.Height = info.height;
                }
                Ide.RestoreDockState(m_window);

                var setInspection = new Action(() =>
                {
                    ResourceBase res = ProjectManager.Current?.FindResourceByName(resName);
                    if (res != null)
                    {
                        this.InspectSelection(new List<object> { res });
                    }
                });

                // If no project is loaded yet, the name lookup waits for the next project load
                // event and runs once.
                if (!string.IsNullOrEmpty(resName))
                {
                    if (ProjectManager.Current != null)
                    {
                        setInspection();
                    }
                    else
                    {
                        IDE.OnProjectLoaded.DoOnce(projectLoadedMessage => setInspection());
                    }
                }
            }
        }

        [PluginFunction("close_inspector", "close_project_layout", "Close inspector", "function")]
        public void CloseInspector()
        {
            if (m_window != null)
            {
                m_window.Close(eWindowCloseReason.Forced);
            }
        }
        
        [PluginFunction("prefab_package_uninstalled", "on_prefab_uninstall", "Handle prefab package uninstall", "function")]
        public void OnPrefabPackageUninstalled(string _packageIdAndVersion, string _prefabProjectPath)
        {
            // Off the main thread the call does nothing at all.
            if (!IDE.IsMainThread)
            {
                return; // avoid dangerous null dereferences.
            }

            // have to close any resources for prefabs that do not exist anymore
            List<object> invalidResources = null;
            // A project path, when given, takes precedence over the package id for matching
            // resources.
            if (_prefabProjectPath != null)
            {
                invalidResources = m_currentSelection.Where(_obj => _obj is ResourceBase res && res.project?.pathToYYP == _prefabProjectPath).ToList();
            }
            else if (!string.IsNullOrEmpty(_packageIdAndVersion))
            {
                invalidResources = m_currentSelection.Where(_obj => _obj is ResourceBase res && res.project?.mPrefabMetadata?.PackageIdAndVersion == _packageIdAndVersion).ToList();
            }
            if (invalidResources?.Any() ?? false)
            {
                List<object> remainingResources = m_currentSelection.Except(invalidResources).ToList();
                // Re-inspecting the remaining elements drops the uninstalled prefab resources from
                // view.
                InspectSelection(remainingResources);
            }
        }

        #region Dispose / deconstruct

        public void Dispose()
        {
            Dispose(true);
            // The managed teardown has already run, so the finalizer is not needed.
            GC.SuppressFinalize(this);  // This object will be cleaned up by the Dispose method.
        }

        ~InspectorModule()
        {
            // The finalizer path skips all managed teardown, since the other objects may already
            // be finalized.
            Dispose(false);
        }

        private void Dispose(bool _alsoManaged)
        {
            // Guards against running the teardown twice.
            if (m_disposed)
            {
                return;
            }
            m_disposed = true;

            //Release managed resources.
            if (_alsoManaged)
            {
                InspectorManager.OnInspectorSelected.Remove(InspectorSelected);
                InspectorManager.OnInspectorError.Remove(InspectorError);
                UndoManager.OnUndoRedo.Remove(OnUndoRedo);
                IDE.OnSystemFontsUpdated.Remove(SystemFontsUpdated);

                PreferencesManager.OnChange.Remove(OnPreferencesChanged);
                Language.OnLanguageChanged.Remove(LanguageChangedEvent);

                if (m_errorWindows != null)
                {
                    // Iterates over a copy because destroying a dialog runs its handler, which
                    // removes it from the dictionary.
                    foreach (var kvp in m_errorWindows.ToList())
                    {
                        // Destroy error dialog.
                        kvp.Value.Destroy();
                    }

                    m_errorWindows = null;
                }

                //Destroy custom gadgets.
                m_multiInfoPanel?.Destroy();
                m_multiSelListBox?.Destroy();
                m_previewPanel?.Destroy();
                m_prefabInfoPanel?.Destroy();

                OpenEditors.Remove(this); //Remove open inspector.
                // Setting the target to null also stops watching the old resource for changes.
                TargetResId = null;

                KeyboardShortcutManager.UnregisterShortcut(RenameShortcut);
            }
        }

        #endregion //Dispose/deconstruct

        #region Shortcut implementation

        public IReadOnlyList<ResourceBase> GetResourceIds()
        {
            var res = TargetResId;
            // Room containers and room items are reported as their owning room, falling back to
            // themselves when no owner is set.
            if (res is GMRUIContainer roomcontainer)
            {
                res = roomcontainer.OwnerRoomUI ?? res;
            }
            else if (res is GMRItem roomitem)
            {
                res = roomitem.OwnerRoomUI ?? res;
            }
            return new[] { res };
        }

        #endregion //Shortcut implementation

        #region Inspector Search

        /// <summary>
        /// Searchable gadgets collected by BuildSearchList, in traversal order.
        /// </summary>
        private List<IInspectorSearchable> m_searchElements = new List<IInspectorSearchable>();
        /// <summary>
        /// One entry per searchable gadget with at least one match. Entries are ordered, and
        /// StartIndex gives each entry's first position in the flat match numbering.
        /// </summary>
        private List<SearchMatch> m_searchMatches = new List<SearchMatch>();

        private TextBox m_searchbox;
        private Label m_searchCountLabel;
        private bool m_bRebuildSearch;
        private GUIBase m_highlightRenderGadget;

        /// <summary>
        /// Last search term, re-applied by InspectSelection whenever it is not blank.
        /// </summary>
        private string m_searchTerm = String.Empty;
        private int m_matchCount;
        /// <summary>
        /// Zero-based position of the current match in the flat numbering, or -1 when there is
        /// none.
        /// </summary>
        private int m_searchIndex = -1;
        private SearchMatch m_currMatch;
        /// <summary>
        /// Position of the current match within m_currMatch.
        /// </summary>
        private int m_matchIndex;

        public string OpenCommand => "open_inspector";

        private void InitSearchBar()
        {
            m_searchbox = m_window.FindGadget<TextBox>("search_box", true);
            var searchCancel = m_searchbox.FindGadget<Button>("search_cancel", true);
            var searchIcon = m_searchbox.FindGadget<Image>("search_icon", true);
            m_searchCountLabel = m_window.FindGadget<Label>("search_count_label", true);
            var searchPrev = m_window.FindGadget<Button>("search_prev", true);
            var searchNext = m_window.FindGadget<Button>("search_next", true);

            var searchOffset = m_searchbox.TextHorizontalOffset;

            // With text present, the search icon is hidden, the cancel button shown and the text
            // moved to the left edge; clearing the text restores the original offset.
            m_searchbox.OnTextChanged.DoEveryTime(_value =>
            {
                if (!string.IsNullOrEmpty(_value))
                {
                    searchIcon.RequestDisabled = true;
                    searchCancel.RequestDisabled = false;
                    m_searchbox.TextHorizontalOffset = GUIMeasurement.NativePixels(0.0f);
                }
                else
                {
                    searchIcon.RequestDisabled = false;
                    searchCancel.RequestDisabled = true;
                    m_searchbox.TextHorizontalOffset = searchOffset;
                }
            });

            // Gaining focus marks the element list for rebuilding, so a search covers gadgets
            // created since the last one.
            m_searchbox.OnFocus.DoEveryTime(_focus =>
            {
                if (_focus)
                {
                    m_bRebuildSearch = true;
                }
            });

            searchCancel.RequestDisabled = true;
            searchCancel.OnButtonClick.DoEveryTime(() =>
            {
                m_searchbox.Text = string.Empty;
                UpdateSearch(m_searchbox.Text);
            });

            // The search runs on the delayed text event rather than every keystroke; cancel runs
            // it at once with empty text.
            m_searchbox.OnDelayedTextChanged.DoEveryTime(_value =>
            {
                UpdateSearch(_value);
            });

            searchPrev.OnButtonClick.DoEveryTime(() =>
            {
                SearchNextPrev(false);
            });
            searchNext.OnButtonClick.DoEveryTime(() =>
            {
                SearchNextPrev(true);
            });

            // Up and Down step backwards and forwards through the matches while the box has focus.
            m_searchbox.OnKeyDown.DoEveryTime((_key, _scanCode, _modifiers, _repeat) =>
            {
                if (_key == Key.Up)
                {
                    SearchNextPrev(false);
                }
                else if (_key == Key.Down)
                {
                    SearchNextPrev(true);
                }
                return false;
            });
        }

        private void ScrollGadgetInView(GUIBase _gadget)
        {
            // Requests made during layout generation are ignored.
            if (_gadget == null || m_bGeneratingLayout)
            {
                return;
            }
            
            //Scroll to output at next layout update.
            WindowManager.OnPostLayout.DoOnce(() =>
            {
                GUILayout layout = m_inspectorPanel?.ChildGadgets?.FirstOrDefault()?.Layout;
                if (layout != null && m_inspectorScrollPanel != null)
                {
                    //Calculate gadget position relative to scroll panel.
                    layout.ConvertScreenPositionToRelative(
                        _gadget.AbsoluteContentRect.x,
                        _gadget.AbsoluteContentRect.y,
                        out float xrel, out float yrel);
                    float scroll = m_inspectorScrollPanel.VerticalScrollValue;
                    // Visible height is the scroll panel's clip height minus the inspector panel's
                    // content offset.
                    float height = m_inspectorScrollPanel.RelativeClipRect.h - m_inspectorPanel.RelativeContentRect.y;
                    float b = scroll + height;
                    
                    //Scroll panel to gadget.
                    //Scroll up if beyond upper bound of view.
                    if (yrel < scroll)
                    {
                        m_inspectorScrollPanel.Scroll(eGUIDirection.Vertical, yrel);
                    }
                    //Scroll down if beyond lower bound of view.
                    else if (yrel + _gadget.AbsoluteContentRect.h > b)
                    {
                        // Scrolls so the gadget's bottom meets the view's bottom. With scroll 100,
                        // height 300 and a gadget at 380 with height 40, its bottom of 420 passes
                        // the 400 bound, giving 120. That value is capped by the scrollable range
                        // and by the gadget's top, and floored at 0. A gadget at 50 would instead
                        // scroll up to 50.
                        float scrollTo = yrel + _gadget.AbsoluteContentRect.h - height;

                        // Clip to ensure there is no "over-scrolling".
                        scrollTo = Math.Min(scrollTo, m_inspectorScrollPanel.TotalScrollAreaRect.h - height);
                        scrollTo = Math.Min(scrollTo, yrel);
                        scrollTo = Math.Max(scrollTo, 0.0f);

                        m_inspectorScrollPanel.Scroll(eGUIDirection.Vertical, scrollTo);
                    }
                }
            });
        }

        private void HighlightRender(TimeSpan _deltatime, rect _contentArea)
        {
            // Fills the highlighted element's whole content area with the highlight colour.
            Scene.DrawQuad(
                _contentArea.x,
                _contentArea.y,
                _contentArea.w,
                _contentArea.h,
                SearchLabelColour);
        }

        private void BuildSearchList()
        {
            // Rebuilt only when a selection or focus change has marked the list as stale.
            if (!m_bRebuildSearch)
            {
                return;
            }

            var panel = m_contentPanel;
            m_searchElements.Clear();

            //Traverse gadgets to find inspector search elements.
            if (panel != null && panel.parent != null)
            {
                panel.TraverseGadgets(_g =>
                {
                    if (_g is IInspectorSearchable searchable && searchable is GUIBase)
                    {
                        // Ignore deactivated categories.
                        if (searchable is ICollapsiblePanel category &&
                            category.PanelDeactivated)
                        {
                            return false;
                        }
                        m_searchElements.Add(searchable);
                    }
                    return true; //Traverse entire tree.
                }, true);
            }
        }
        
        private void UpdateSearch(string _searchTerm)
        {
            m_searchTerm = _searchTerm;

            // Clears the old highlight, but m_currMatch is kept so the previous match can be found
            // again below.
            SetSearchHighlight(false);
            m_searchMatches.Clear();
            m_matchCount = 0;
            m_searchIndex = -1;
            if (!string.IsNullOrWhiteSpace(_searchTerm))
            {
                InspectorSearchElement currEl = null;
                object currOccurrence = null;
                // Remembers which element or text occurrence was current, so the index can stay on
                // it after re-searching.
                if (m_currMatch != null)
                {
                    m_currMatch.GetSubMatch(m_matchIndex, out currEl, out currOccurrence);
                }
                BuildSearchList();
                foreach (var searchable in m_searchElements)
                {
                    List<InspectorSearchElement> searchElements = null;
                    List<object> extraMatches = null;
                    var elements = searchable.SearchElements;
                    if (elements != null)
                    {
                        searchElements = new List<InspectorSearchElement>();
                        foreach (var el in elements)
                        {
                            // Avoid duplication.
                            if (!(el.Gadget is IInspectorSearchable) || el.Gadget == searchable)
                            {
                                // Matching is a case-insensitive substring test on element names;
                                // unnamed elements never match.
                                if (!string.IsNullOrEmpty(el.Name) && el.Name.IndexOf(_searchTerm, StringComparison.OrdinalIgnoreCase) != -1)
                                {
                                    searchElements.Add(el);
                                }
                            }
                        }
                    }
                    //Add extra search terms as separate matches.
                    if (searchable is IInspectorSearchableEx ex)
                    {
                        var extras = ex.FindMatches(_searchTerm);
                        if (extras != null && extras.Any())
                        {
                            extraMatches = extras.ToList();
                        }
                    }
                    // A searchable with neither element nor extra matches gets no entry. An empty
                    // extra list is never stored, because only non-empty extras are kept.
                    if (searchElements?.Any() == true || extraMatches != null)
                    {
                        SearchMatch match = new SearchMatch(searchable, searchElements, extraMatches);
                        // Indexes are cumulative. An entry with 2 element matches followed by one
                        // with 1 element and 2 extras gives StartIndex 0 and 2, and a total of 5.
                        match.StartIndex = m_matchCount;
                        m_searchMatches.Add(match);
                        m_matchCount += match.MatchCount;
                        
                        //Find parent collapsible category.
                        GUIBase parent = (searchable as GUIBase)?.parent;
                        ICollapsiblePanel category = null;
                        // Records the nearest collapsible panel between the gadget and the content
                        // panel, so the match's category can be expanded later.
                        while (parent != m_contentPanel && parent != null)
                        {
                            category = parent as ICollapsiblePanel;
                            if (category != null)
                            {
                                break;
                            }
                            parent = parent.parent;
                        }
                        match.ParentCategory = category;
                        
                        //Update search index.
                        if (m_searchIndex == -1)
                        {
                            //Compare to current element from old search to update search index if possible.
                            if (currEl != null)
                            {
                                if (searchElements?.Any() == true)
                                {
                                    // Keeps the previously current element if one with the same
                                    // name matches; if this entry does not contain it, the rest of
                                    // this entry's checks are skipped.
                                    int elInd = searchElements.FindIndex(_el => _el.Name == currEl.Name);
                                    if (elInd == -1)
                                    {
                                        continue;
                                    }
                                    m_searchIndex = match.StartIndex + elInd;
                                }
                            }
                            if (currOccurrence != null)
                            {
                                if (extraMatches?.Any() == true)
                                {
                                    if (currOccurrence is SearchReplace.Occurrence textOcc)
                                    {
                                        // Text occurrences are matched by buffer position and
                                        // counted after the entry's element matches.
                                        int occInd = extraMatches.FindIndex(_m => _m is SearchReplace.Occurrence && ((SearchReplace.Occurrence)_m).bufferPos == textOcc.bufferPos);
                                        if (occInd != -1)
                                        {
                                            int n = searchElements != null ? searchElements.Count : 0;
                                            m_searchIndex = match.StartIndex + n + occInd;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (m_matchCount > 0)
            {
                // With matches but no restored position, the search starts at the first match;
                // with none the index is -1.
                if (m_searchIndex < 0)
                {
                    m_searchIndex = 0;
                }
            }
            else
            {
                m_searchIndex = -1;
            }

            UpdateSearchMatch();
        }

        private void UpdateSearchMatch()
        {
            // Shows a one-based position, for example "3/5" for index 2 of 5, and "0/0" dimmed to
            // half alpha when nothing matches.
            m_searchCountLabel.Caption = $"{m_searchIndex + 1}/{m_matchCount}";
            m_searchCountLabel.ContentColour.alphaf = m_matchCount == 0 ? 0.5f : 1.0f;

            //Find current search match.
            m_currMatch = null;
            if (m_searchIndex < 0)
            {
                return;
            }
            // Scans entries from the end for the last one starting at or before the index. With
            // starts 0 and 2, index 3 falls in the second entry as its sub-match 1.
            for (int i = m_searchMatches.Count - 1; i >= 0; i--)
            {
                if (m_searchIndex >= m_searchMatches[i].StartIndex)
                {
                    m_currMatch = m_searchMatches[i];
                    m_matchIndex = m_searchIndex - m_currMatch.StartIndex;
                    break;
                }
            }

            //Update search match.
            if (m_currMatch != null)
            {
                SetSearchHighlight(true);

                //Expand panel group if match is within collapsible category.
                ICollapsiblePanel category = m_currMatch.ParentCategory;
                if (category != null)
                {
                    // Expands the enclosing category so the match is visible before scrolling to
                    // it.
                    category.IsExpanded = true;
                }

                //Scroll to match.
                ScrollGadgetInView(m_currMatch.GetRowGadget(m_matchIndex));
            }
        }

        private void SearchNextPrev(bool _bNext)
        {
            if (m_matchCount <= 0)
            {
                return;
            }
            
            SetSearchHighlight(false);
            // Stepping wraps around at both ends: past the last match goes to the first, and
            // before the first goes to the last.
            m_searchIndex += _bNext ? 1 : -1;
            if (m_searchIndex >= m_matchCount)
            {
                m_searchIndex = 0;
            }
            else if (m_searchIndex < 0)
            {
                m_searchIndex = m_matchCount - 1;
            }
            UpdateSearchMatch();
        }

        private void SetSearchHighlight(bool _set)
        {
            //Remove old highlight.
            if (m_highlightRenderGadget != null)
            {
                // Only one gadget carries the highlight render hook at a time; the previous one is
                // unhooked first.
                m_highlightRenderGadget.OnClientRender.Remove(HighlightRender);
                m_highlightRenderGadget = null;
            }
            
            //Remove old text match.
            IInspectorSearchableEx ex = m_currMatch?.Item as IInspectorSearchableEx;
            if (ex != null)
            {
                // Clears any text-occurrence highlight shown by the previous match's searchable.
                ex.ShowSearchMatch(null);
            }

            //Highlight current match gadget or text search match.
            if (m_currMatch != null)
            {
                if (_set)
                {
                    m_currMatch.GetSubMatch(m_matchIndex, out InspectorSearchElement element, out object occurrence);
                    // An element match highlights its gadget; otherwise an extra occurrence is
                    // shown by its searchable itself.
                    if (element != null)
                    {
                        m_highlightRenderGadget = element.Gadget;
                        if (m_highlightRenderGadget != null)
                        {
                            m_highlightRenderGadget.OnClientRender.DoEveryTime(HighlightRender);
                        }
                    }
                    else if (occurrence != null && ex != null)
                    {
                        ex.ShowSearchMatch(occurrence);
                    }
                }
            }
        }

        /// <summary>
        /// Highlight the background of the current search match.
        /// </summary>
        private void ClientRender(TimeSpan _deltatime, rect _contentArea)
        {
            SearchMatch match = m_currMatch;
            if (match != null)
            {
                //Check whether parent category is visible (not collapsed).
                if (match.ParentCategory == null || match.ParentCategory.IsExpanded)
                {
                    //Check whether match is within collapsible category explicitly.
                    GUIBase gadget = match.GetRowGadget(m_matchIndex);
                    if (gadget == null || gadget is ICollapsiblePanel)
                    {
                        return;
                    }
                    //Fill background within category.
                    rect rect = gadget.AbsoluteContentRect;
                    GUILayout layout = m_inspectorPanel?.ChildGadgets?.FirstOrDefault()?.Layout;
                    if (layout != null)
                    {
                        // Converts the row's screen position into this panel's space and draws a
                        // band at that height across the full panel width.
                        layout.ConvertScreenPositionToRelative(rect.x, rect.y, out float _, out float yrel);
                        float h = rect.h;
                        Scene.DrawQuad(
                            _contentArea.x,
                            yrel,
                            _contentArea.w,
                            h,
                            SearchBGColour);
                    }
                }
            }
        }

        /// <summary>
        /// One searchable gadget's matches: its named element matches are numbered first and its
        /// extra matches after them, starting at StartIndex.
        /// </summary>
        private class SearchMatch
        {
            public IInspectorSearchable Item;
            public List<InspectorSearchElement> Elements;
            public List<object> ExtraMatches;
            public int StartIndex;
            public ICollapsiblePanel ParentCategory;
            public GUIBase RowGadget => Item as GUIBase;

            /// <summary>
            /// Get row gadget containing the match.
            /// <para/> There is no clear job for IInspectorSearchable to get the row gadget when there are multiple elements.
            /// <para/> Generally, each element belongs within a different row gadget.
            /// </summary>
            public GUIBase GetRowGadget(int _matchIndex)
            {
                // Uses the matched element's own row when it has one; extra matches and elements
                // without a row use the searchable gadget itself.
                if (Elements != null && _matchIndex >= 0 && _matchIndex < Elements.Count)
                {
                    return Elements[_matchIndex].RowGadget ?? RowGadget;
                }
                return RowGadget;
            }

            public SearchMatch(IInspectorSearchable _item, List<InspectorSearchElement> _elements, List<object> _extras)
            {
                Item = _item;
                Elements = _elements;
                ExtraMatches = _extras;
            }
            public int MatchCount
            {
                get
                {
                    // Total match count, used to advance the next entry's StartIndex.
                    int count = 0;
                    if (Elements != null)
                    {
                        count += Elements.Count;
                    }
                    if (ExtraMatches != null)
                    {
                        count += ExtraMatches.Count;
                    }
                    return count;
                }
            }

            public void GetSubMatch(int _matchIndex, out InspectorSearchElement _el, out object _occurrence)
            {
                // Splits a local index into an element or an extra match. With 1 element and 2
                // extras, index 0 gives the element, and index 2 gives extra 1 with no element.
                int n = Elements != null ? Elements.Count : 0;
                _el = _matchIndex >= 0 && _matchIndex < n ? Elements[_matchIndex] : null;
                int extraInd = _matchIndex - n;
                _occurrence = null;
                if (ExtraMatches != null && extraInd >= 0 && extraInd < ExtraMatches.Count)
                {
                    _occurrence = ExtraMatches[extraInd];
                }
            }
        }

        #endregion //Inspector search
    }
}
