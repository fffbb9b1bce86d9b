/*
 * Hosts a visual node editor for one resource document inside the IDE, together with the
 * preference set the editor reads. Initialise looks at the package parameters and picks one path:
 * layout XML restores a floating toolbox, a resource list moves focus to an existing or newly
 * opened document tab, and a host gadget with a path or DocumentRef and a resource builds a full
 * editor; every other input deactivates the module. CreateEditor builds the grid with its story,
 * workspace and toolbox, loads the document, and hooks destroy, project-save and focus events. A
 * static map from resource to module records which editor drives each live preview; the map is
 * written to project layout data and read back after loading. Most shortcut and command handlers
 * return early while loading and then pass the work to the Workspace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using CorePlugins.Attributes;
using Core.CoreOS.FileAPI;
using SolbeTec.Core;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.DnD;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Gadgets.Documents;
using SolbeTec.GUI.Styles;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Plugins.CodeEditor2;
using SolbeTec.Plugins.CodeEditor2.GUI;
using SolbeTec.Plugins.GMLVisual.Gadgets;
using SolbeTec.Plugins.GMLVisual.Gadgets.Toolbox;
using SolbeTec.Plugins.GMLVisual.Utils;
using SolbeTec.Resources;
using FendaRen;
using FendaRen.Preferences;
using static SolbeTec.Utils.SearchReplace;
using SolbeTec.TextEditor.Preferences;
using static SolbeTec.User.UserPrefs;
using SolbeTec.FileAPI;
using SolbeTec.Graphics;

using Language = SolbeTec.Core.Utils.Language;

namespace SolbeTec.Plugins.GMLVisual
{
    /// <summary>
    /// Each instance that reaches CreateEditor adds itself to the static Modules list and registers
    /// with DnDManager, so many instances can exist at once while sharing the static preview map,
    /// preferences and ApplyToExplorer.
    /// </summary>
    [Module("DnDModule", "DnD editor")]
    public class DnDModule : IProvideIDE, IDisposable, IShortcutContext, IResourceEditor, IDndModule
    {
        /// <summary>
        /// PluginInitialised registers this type with PreferencesManager and fetches an instance
        /// from it. The constructor sets the defaults, and each Prefs attribute ties a property to
        /// a preference key along with its order, description, localisation key and type.
        /// </summary>
        public class DnDPreferences
        {
            /// <summary>
            /// These key constants are shared between the Prefs attributes and direct
            /// PreferencesManager calls, so both sides use the same string.
            /// </summary>
            public const string ToolboxLocationPref = "cloud.Languages.GMLVisual.Toolbox Location";
            /// <summary>
            /// This is the same text as the key on the ActionSize attribute below, so Save writes
            /// to the preference that ActionSize is bound to.
            /// </summary>
            public const string ActionSizePref = "cloud.Languages.GMLVisual.Default Thumbnail Size";
            public const string CommentStylePref = "cloud.Text Editors.Visual Editor.Comments";
            public const string DragTimePref = "cloud.Languages.GMLVisual.Drag Time";
            //Import/Export Pref
            public int ChainSoftness;
            /// <summary>
            /// ConvertDnDToScript passes the same key text as a literal to ConfirmDialog, so the
            /// stored choice and the dialog refer to one preference.
            /// </summary>
            public const string ConfirmConvertDnD = "cloud.Languages.GMLVisual.Convert DnD Confirm";
            public const string ConfirmDeleteNode = "cloud.Languages.GMLVisual.Delete DnD Node";
            
            /// <summary>
            /// These are int-backed enums, so Left and Right have the values 0 and 1, and Never,
            /// Collapsed and Always have 0, 1 and 2.
            /// </summary>
            public enum eToolboxLocation : int
            {
                Left,
                Right
            }

            public enum eStoryMode : int
            {
                Never,
                Collapsed,
                Always
            }
                
            /// <summary>
            /// This is true only when the live static size differs from the stored preference. For
            /// example, with ActionSize 32 and ActualActionSize changed to 48 it returns true, and
            /// ProjectSaving then calls Save.
            /// </summary>
            public bool ShouldSaveSettings
            {
                get { return ActualActionSize != ActionSize; }
            }

            /// <summary>
            /// Save copies the live size into the preference, writes it inside an
            /// UpdateBegin/UpdateEnd block, and then saves the preferences under the user directory
            /// macro path.
            /// </summary>
            public void Save()
            {
                PreferencesManager.UpdateBegin();

                // After this assignment ShouldSaveSettings returns false until ActualActionSize
                // changes again.
                ActionSize = ActualActionSize;
                PreferencesManager.Set<int>(ActionSizePref, ActionSize);

                PreferencesManager.UpdateEnd();

                PreferencesManager.Save("${user_directory}", true);
            }

            [Prefs(ToolboxLocationPref, 1, "What is the default toolbox location?", "GMLVisual_Pref_ToolboxLocation", ePrefType.Enum)]
            public eToolboxLocation ToolboxLocation { get; set; }
          
            [Prefs("cloud.Languages.GMLVisual.Story Mode", 2, "When does the story appear next to a node?", "GMLVisual_Pref_StoryMode", ePrefType.Enum)]
            public eStoryMode StoryMode { get; set; }

            [Prefs(ConfirmConvertDnD, 3, "Automatic button choice on Drag and Drop conversion to script", "Settings_GMLVisualConvert", ePrefType.Enum, false, false)]
            public ConfirmDialog.eStandardAcceptancePreference ConvertDnDChoice {get; set;}

            [Prefs(ConfirmDeleteNode, 4, "Automatic button choice on node deletion", "Settings_GMLVisualDeleteNode", ePrefType.Enum, false, false)]
            public ConfirmDialog.eStandardAcceptancePreference DeleteNodeChoice { get; set; }
            
            [Prefs("cloud.Languages.GMLVisual.Maximum Thumbnail Size", 5, "The maximum size of the Toolbox action thumbnails.", "GMLVisual_Pref_MaxThumbSize", ePrefType.text_int, 16, 512)]
            public int MaxActionSize { get; set; }
            
            [Prefs("cloud.Languages.GMLVisual.Minimum Thumbnail Size", 6, "The minimum size of the Toolbox action thumbnails.", "GMLVisual_Pref_MinThumbSize", ePrefType.text_int, 16, 512)]
            public int MinActionSize { get; set; }
            
            [Prefs("cloud.Languages.GMLVisual.Default Thumbnail Size", 7, "The default size of the Toolbox action thumbnails.", "GMLVisual_Pref_ThumbSize", ePrefType.text_int, 16, 512)]
            public int ActionSize { get; set; }

            [Prefs("cloud.Languages.GMLVisual.Recently Used Items", 8, "The maximum amount of recently used actions to be displayed.", "GMLVisual_Pref_RecentlyUsed", ePrefType.text_int, 0, 64)]
            public int MaxRecentlyUsedItems { get; set; }

            /// <summary>
            /// The description gives this value in milliseconds, and the constructor default is
            /// 350.
            /// </summary>
            [Prefs(DragTimePref, 9, "The time in milliseconds to hold the mouse down to drag nodes.", "GMLVisual_Pref_DragTime", ePrefType.text_int, 0)]
            public int DragTime { get; set; }
            
            [Prefs("cloud.Languages.GMLVisual.Chain Thickness", 10, "The thickness of the chain that connects actions", "GMLVisual_Pref_ChainThickness", ePrefType.text_int, 2, 6)]
            public int ChainThickness { get; set; }

            [Prefs("cloud.Languages.GMLVisual.Collapse New Toolbox", 11, "Should new toolboxes collapse if you have a floating toolbox?", "GMLVisual_Pref_CollapseToolbox", ePrefType.boolean)]
            public bool CollapseToolbox { get; set; }

            [Prefs("cloud.Languages.GMLVisual.Collapse Story", 12, "Should the story panel be collapsed by default?", "GMLVisual_Pref_CollapseStory", ePrefType.boolean)]
            public bool CollapseStory { get; set; }

            [Prefs("cloud.Languages.GMLVisual.ConvertCommentDisabledNode", 13, "should code for disabled nodes be commented out when converting to GML Code", "GMLVisual_Pref_ConvertCommentDisabledNodes", ePrefType.boolean)]
            public bool ConvertCommentDisabledNodeGML { get; set; }

            [Prefs("cloud.Languages.GMLVisual.PreviewCommentDisabledNode", 14, "should code for disabled nodes be commented out when previewing GML Code", "GMLVisual_Pref_PreviewCommentDisabledNodes", ePrefType.boolean)]
            public bool PreviewCommentDisabledNodeGML { get; set; }                
            
            /// <summary>
            /// Unlike the other Prefs attributes, this one has no order number.
            /// </summary>
            [Prefs(CommentStylePref, "Comment text style", "GMLVisual_Pref_CommentStyle", ePrefType.text_style)]
            public TextStyle CommentStyle { get; set; }

            /// <summary>
            /// This value is static, so it is shared by every module and survives when Preferences
            /// is replaced by a new instance from PreferencesManager. It is reset to ActionSize at
            /// start-up and after each relevant preference change, and Save copies it back into
            /// ActionSize.
            /// </summary>
            public static int ActualActionSize { get; set; }

            /// <summary>
            /// These are the starting values for a new instance before PreferencesManager supplies
            /// anything stored.
            /// </summary>
            public DnDPreferences()
            {
                // Both automatic dialog choices start at Cancel.
                ConvertDnDChoice = ConfirmDialog.eStandardAcceptancePreference.Cancel;
                DeleteNodeChoice = ConfirmDialog.eStandardAcceptancePreference.Cancel;
                
                CollapseToolbox = true;
                ToolboxLocation = eToolboxLocation.Right;
                StoryMode = eStoryMode.Collapsed;
                MaxActionSize = 64;
                MinActionSize = 16;
                DragTime = 350;
                ActionSize = 32;
                ChainThickness = 3;
                MaxRecentlyUsedItems = 5;
                // ChainSoftness has no Prefs attribute. It is read from a general workspace
                // preference here and refreshed separately by the OnChange handler in
                // PluginInitialised.
                ChainSoftness = PreferencesManager.Get<int>("cloud.General Settings.Workspace.Chain Rendering Softness");

                // Comment text is italic, and the font, size and antialiasing come from the
                // CodeEditorColours defaults.
                CommentStyle = new TextStyle("#FF70E253", CodeEditorColours.UseDefaultFont, FendaRen.Preferences.eFontStyle.Italic, CodeEditorColours.UseDefaultSize, CodeEditorColours.UseDefaultAA);
                ConvertCommentDisabledNodeGML = true;
                PreviewCommentDisabledNodeGML = true;
            }
        }
        
        /// <summary>
        /// The setter is private. PluginInitialised assigns this once, and the OnChange handler
        /// replaces it with a fresh instance after each relevant change.
        /// </summary>
        public static DnDPreferences Preferences { get; private set; }

        /// <summary>
        /// CreateEditor creates this grid, which holds the story, workspace and toolbox, and it is
        /// added to the host gadget.
        /// </summary>
        public DnDWorkspaceGrid WorkspaceArea { get; set; }
        
        /// <summary>
        /// GetDnDMode sets this from the document's file extension. It then selects the toolbox
        /// contents and the action libraries used by GetManualImages.
        /// </summary>
        internal eDnDMode Mode { get; private set; }

        /// <summary>
        /// The IsLoading setter fires this when loading goes from true to false.
        /// HighlightDnDSearchResult queues one-off work on it, and Dispose clears its listeners.
        /// </summary>
        private WeakEventStruct<Action> OnLoaded = new WeakEventStruct<Action>(); //Fires when the editor is loaded.
        
        public GUIBase TabItem { get; private set; }
        /// <summary>
        /// This returns a one-element array that holds the subresource when there is one and the
        /// resource otherwise.
        /// </summary>
        public IReadOnlyList<ResourceBase> GetResourceIds() { return new[] { Subresource ?? Resource }; }
        public string OpenCommand { get { return "yy_dnd_editor"; } }

        /// <summary>
        /// This flag is static and shared by all modules. Initialise clears it, CloseDnDEditor sets
        /// it, and SaveModuleData writes nothing while it is set.
        /// </summary>
        private static bool m_isProjectClosing;

        /// <summary>
        /// This maps each resource to the single module that currently owns its live preview.
        /// Because the dictionary is keyed by resource, a new owner replaces the old one rather
        /// than adding a second entry.
        /// </summary>
        private static readonly Dictionary<ResourceBase, DnDModule> m_previewmodules = new Dictionary<ResourceBase, DnDModule>();        
        /// <summary>
        /// CreateEditor adds every module that builds an editor to this list.
        /// </summary>
        public static readonly IList<DnDModule> Modules = new List<DnDModule>();

        /// <summary>
        /// The first module to run CreateEditor creates this shared object, passing itself and its
        /// own window manager; later modules reuse it.
        /// </summary>
        public static ApplyToExplorer ApplyToExplorer;
        
        /// <summary>
        /// The setter acts only on a real change. Setting false twice fires OnLoaded once, and only
        /// the change from true to false fires it, which lets queued search highlights run once
        /// loading ends.
        /// </summary>
        public bool IsLoading
        {
            get { return m_isLoading; }
            set
            {
                if(value != m_isLoading)
                {
                    m_isLoading = value;
                    if (!value)
                    {
                        OnLoaded.Throw();
                    }
                }
            }
        }

        /// <summary>
        /// Each string matches the name in a PluginFunction attribute below, for example
        /// dnd_editor_cut on CutSelected. The context menu uses them as ClickCommand values that it
        /// passes to the owner.
        /// </summary>
        public const string CMD_COPY = "dnd_editor_copy";
        public const string CMD_SELECTALL = "dnd_editor_select_all";
        public const string CMD_CUT = "dnd_editor_cut";
        public const string CMD_REMOVE_SELECTED = "dnd_editor_remove_selected";
        public const string CMD_REMOVE_SELECTED2 = "dnd_editor_remove_selected_backspace";
        public const string CMD_PASTE = "dnd_editor_paste";
        public const string CMD_PANTO = "dnd_editor_panto";
        public const string CMD_BREAKPOINT = "dnd_editor_toggle_breakpoints";
        public const string CMD_DISABLE = "dnd_editor_disable";
        public const string CMD_ENABLE = "dnd_editor_enable";
        public const string CMD_COMMENT = "dnd_editor_comment";
        public const string CMD_COMMENT_REMOVE = "dnd_editor_comment_remove";

        /// <summary>
        /// WorkspaceBeginDestroy sets this, and once it is set SetResourceDirty raises no change
        /// notifications.
        /// </summary>
        public bool IsClosing { get; private set; }

        private bool m_isLoading;

        /// <summary>
        /// Only FocusChanged writes this; it tracks whether the active gadget lies inside this
        /// module's tab, workspace or grid.
        /// </summary>
        public bool HasFocus { get; private set; }
        public ResourceBase Resource { get; private set; }
        public ResourceBase Subresource { get; private set; }
        
        public DnDWorkspace Workspace { get; set; }

        public ModulePackage Package { get; private set; }

        /// <summary>
        /// This is either the DocumentRef passed in Params[1] or one created from the path string
        /// passed there.
        /// </summary>
        public DocumentRef Document { get; private set; }
        
        /******************/

        private Shortcut[] m_shortcuts;
        /// <summary>
        /// This binds a hotkey name to an action with this module as context and registers the
        /// shortcut. A null action is logged and returns null, and AddShortcuts removes those
        /// nulls.
        /// </summary>
        private Shortcut ba(string hotkeyName, Action action)
        {
            if (action == null)
            {
                Log.WriteLine(eLog.Default, $"Error registering shortcut '{hotkeyName}' in {typeof(DnDModule).Name} - Action is required");
                return null;
            }
            ModuleShortcut shortcut = new ModuleShortcut(hotkeyName, action, this);
            KeyboardShortcutManager.RegisterShortcut(shortcut);
            return shortcut;
        }

        /* Methods *************************************************************/
        public void Initialise(ModulePackage _ide)
        {
            // The static closing flag is cleared on every initialisation, so SaveModuleData can
            // write again after an earlier project close.
            m_isProjectClosing = false;
            
            Package = _ide;

            // With no parameters there is nothing to open, so the module deactivates itself at
            // once.
            if (_ide.Params == null || !_ide.Params.Any())
            {
                // cannot create this document
                PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                return;
            }

            //check if its coming from a backup (loading a project from project_layout)
            var xml = _ide.Params[0] as XmlNode;
            // An XmlNode first parameter comes from a saved project layout. Only a Toolbox element
            // recreates a floating toolbox, and in every case the module deactivates without
            // building an editor.
            if (xml != null)
            {
                if(xml.Name == "Toolbox")
                    LoadFloatingToolbox(xml);
                PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                return;

            }

            #region Drag_n_Drop Doc Double-Click Handling
            /**********************    DRAG N DROP DOCUMENT DOUBLE CLICK HANDLING   ***********************
             * !Params[0] is  IReadOnlyList<ResourceBase>
             * In order to support opening ddo/ddg documents from IDE.Window.GM.xx (Drag n drop).
             * App needs to check if the file is a document, and if a tab is open with the document
             * If document is open and in a window, app should set focus to the tab in the window
             * ELSE, open the dnd editor by the DocumentLink.Path (as below)
            */
            if(_ide.Params.Length == 1 && _ide.Params[0] is IReadOnlyList<ResourceBase>)
            {
                //in this scenario, use the Document.DocumentFile to Search for a tab.
                var apParams = _ide.Params[0] as IReadOnlyList<ResourceBase>;
                // An empty list returns here, before the DeactivateModule call at the end of this
                // branch.
                if (apParams == null || apParams.Count == 0)
                    return;

                // Only the first resource is used, and only when it provides text; its first
                // document link is the one opened or focused.
                var sourceResource = apParams[0] as IProvideText;

                var documentResource = sourceResource?.DocumentLinks.FirstOrDefault();
                if(null != documentResource)
                {
                    // The link path is collapsed against the project_dir macro before an open tab
                    // is looked up by that path.
                    string newDocumentLinkDrec = MacroExpansion.Collapse("project_dir", documentResource.Path);
                    DocumentTabItem findFileTab = DocumentTabItem.FindDocumentTab(newDocumentLinkDrec);
                    // When no tab shows the document, it is opened and focus goes to the workspace
                    // of the node grid in the resulting document window. Each step uses
                    // null-conditional access, so if any link is missing SetFocus receives null.
                    if(null == findFileTab)
                    {
                        //from (.mod...) Open new Document in CodeEditor
                        DocumentManager.OpenExistingOrNew(documentResource);
                        //Manually Set the Focus
                        var wnd = DocumentWorkspaceManager.OpenExistingOrNew(documentResource.Resource, null);
                        var win = wnd?.WorkspaceTab?.Owner as SolbeTec.Plugins.CodeEditor2.GUI.DocumentWindow;
                        IDE.WindowManager.SetFocus((win?.ActivePanel as DnDWorkspaceGrid)?.Workspace, true);
                    }
                    else
                    {
                        //find the tab owner(a gm project)
                        var toDndDocument = findFileTab?.Owner as DnDModule;
                        //Manually set the Focus
                        IDE.WindowManager.SetFocus(toDndDocument?.Workspace, true);
                    }
                }
                // Both branches end here; this module never hosts the document itself and only
                // redirects focus.
                PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                return;
            }
            #endregion

            // A full editor needs Params[0] to be the host GUIBase, Params[1] a path string or
            // DocumentRef, and Params[2] the ResourceBase; any other shape deactivates the module.
            if (_ide.Params.Length < 3 || !(_ide.Params[0] is GUIBase) || !((_ide.Params[1] is string) || (_ide.Params[1] is DocumentRef)) || !(_ide.Params[2] is ResourceBase))
            {
                PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                return;
            }

            /******************/

            Resource = (ResourceBase)_ide.Params[2];

            // An optional fourth parameter supplies the subresource, which then takes precedence
            // in GetResourceIds and SetResourceDirty.
            if (_ide.Params.Length > 3 && _ide.Params[3] is ResourceBase)
            {
                Subresource = (ResourceBase) _ide.Params[3];
            }

            Document = _ide.Params[1] as DocumentRef;
            // When a path string was passed instead of a DocumentRef, a DocumentRef is built from
            // it with the resource and subresource.
            if(Document == null)
            {
                Document = DocumentRef.Create((string) _ide.Params[1], Resource, Subresource);
            }
            
            // The mode has to be known before CreateEditor, because the toolbox is built with it.
            Mode = GetDnDMode(Document);
            // Read-only documents have syntax checking turned off.
            Document.AllowSyntaxCheck = !Document.IsReadOnly;
            // Shortcuts are registered only after the editor exists, because every handler works
            // on the Workspace.
            CreateEditor((GUIBase)_ide.Params[0]);
            
            //Create shortcuts
            m_shortcuts = AddShortcuts();
        }

        [PluginFunction("update_dnd_document", "", "reload DnD Documents for specified resource", "command")]
        public void UpdateDnDDocument(ResourceBase _resource, ResourceBase _subresource)
        {
            // The reload is skipped only when both the resource and the subresource differ. For
            // example, a call with the same resource and a different subresource still reloads
            // this editor.
            if(_resource != Resource && _subresource != Subresource)
            {
                return;
            }

            Workspace.ReloadDocument();
        }

        [PluginFunction("highlight_dnd_node", "", "Highlight the specified DnD node.", "command")]
        public void HighlightDnDNode(ResourceBase _resource, ResourceBase _subresource, string _dndHash)
        {
            if(_resource != Resource && _subresource != Subresource)
            {
                return;
            }
            
            // The node is found by UniqueHash across all nodes, and the first match is used.
            var foundNode = Workspace.AllNodes.FirstOrDefault(_node => _node.Node.UniqueHash == _dndHash);
            if(foundNode == null)
            {
                return;
            }
            
            // Deselecting first leaves the found node as the only selection once it is panned into
            // view.
            Workspace.DeselectAllNodes();
            Workspace.PanToNode(foundNode);
            
            foundNode.IsSelected = true;
        }

        [PluginFunction("highlight_dnd_search_result", "", "Highlight the specified DnD node search result", "command")]
        public DocumentView HighlightDnDSearchResult(Result _result)
        {
            // A match on either the resource or the subresource is enough, the same rule
            // UpdateDnDDocument uses.
            if(_result.resource != Resource && _result.subresource != Subresource)
            {
                return null;
            }

            // While loading, the highlight is queued to run once, when IsLoading becomes false,
            // and null is returned now. The DocumentView reaches the caller only later, through
            // _result.DocView.
            if(!IsLoading) //If we're already done doing stuff, just update the window
            {
                return HighlightSearchResult(_result);
            }

            //Otherwise, queue it up when we're ready for it
            OnLoaded.DoOnce(() => HighlightSearchResult(_result));
            return null;
        }

        private DocumentView HighlightSearchResult(Result _result)
        {
            // A queued call can run after the workspace has been destroyed, so it stops here.
            if(Workspace == null || Workspace.Destroyed) return null;
            var foundNode = Workspace.AllNodes.FirstOrDefault(_node => _node.Node.UniqueHash == _result.DnDHash);
            if(foundNode == null)
            {
                return null;
            }
            
            Workspace.DeselectAllNodes();
            Workspace.PanToNode(foundNode);
            
            foundNode.IsSelected = true;

            // The node produces the view for the matching search text, and the view is stored on
            // the result so a deferred caller can reach it.
            var docView = foundNode.HighlightSearchResult(_result);
            _result.DocView = docView;
            return docView;
        }

        public List<DnDNode> GetDndNodes()
        {
            // This returns only the nodes in the root chain, unwrapped from their windows, unlike
            // AllNodes, which the handlers below iterate.
            return Workspace.RootChain.Nodes.Select(_nodeWin => _nodeWin.Node).ToList();
        }

        private void LoadFloatingToolbox(XmlNode _xml)
        {
            if (_xml == null)
            {
                // A null layout breaks into the debugger, logs an error and leaves without
                // creating a window.
                NorraVio.BreakDebugger();
                Log.WriteLine(eLog.Error, "DnD Module: load floating toolbox failed, XML is NULL");
                return;
            }

            // A new toolbox window is taken from the grid, and the toolbox gadget is added to it
            // as a child.
            Window toolboxWnd = DnDWorkspaceGrid.GetNewToolboxWindow(Package);

            DnDToolbox toolbox = new DnDToolbox(Mode, this, null, false, true, toolboxWnd);
            toolboxWnd.AddChildGadget(toolbox, true);

            // The bounds from the saved Window child element are copied onto the new window one
            // field at a time.
            WindowInfo winfo = new WindowInfo("Window");
            winfo.LoadLayout(_xml.SelectSingleNode("Window"));

            toolboxWnd.Top = winfo.top;
            toolboxWnd.Bottom = winfo.bottom;
            toolboxWnd.Left = winfo.left;
            toolboxWnd.Right = winfo.right;
            toolboxWnd.Width = winfo.width;
            toolboxWnd.Height = winfo.height;

            // The window is added to the manager before its dock state and the toolbox's own
            // layout are restored.
            Package.WindowManager.AddWindow(toolboxWnd);

            Package.RestoreDockState(toolboxWnd);
            toolbox.LoadLayout(_xml);
        }
        
        private void CreateEditor(GUIBase _guibase)
        {
            // The explorer is created only once and then shared by every module.
            if(ApplyToExplorer == null)
            {
                ApplyToExplorer = new ApplyToExplorer(this, Package.WindowManager);
            }
            Package.WindowManager.SetOwner(_guibase);
            WorkspaceArea = new DnDWorkspaceGrid(this);

            // AddNewWorkspace must assign Workspace before the next lines use it; nothing in this
            // method sets it directly.
            WorkspaceArea.AddNewStory();
            WorkspaceArea.AddNewWorkspace(this);
            WorkspaceArea.AddNewToolbox(Mode);
            Workspace.InitDocumentReference();
            Modules.Add(this);


            DnDManager.RegisterModule(this);

            _guibase.AddChildGadget(WorkspaceArea, -1);
            // LoadModuleData runs only after the document has loaded, so a restored live preview
            // sees the loaded nodes.
            WorkspaceArea.Load(Document, false, true, () =>
                                             {
                                                 LoadModuleData();
                                             });

            // Begin-destroy saves pending edits. When destruction finishes, shortcuts are removed
            // and the module deactivated, unless Dispose has already run.
            Workspace.OnBeginDestroyed.DoOnce(WorkspaceBeginDestroy);
            Workspace.OnDestroyed.DoOnce(_gadget =>
                {
                    if (m_disposed) return;
                    RemoveShortcuts(m_shortcuts);
                    m_shortcuts = null;
                    PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                });

            // This runs on every project save until CloseDnDEditor or Dispose removes it.
            IDE.OnProjectSaving.DoEveryTime(ProjectSaving);

            // The host gadget doubles as the tab item, which FocusChanged checks and LivePreview
            // uses to find the parent window.
            TabItem = _guibase;

            WindowManager.OnFocusChange.DoEveryTime(FocusChanged);
        }

        /// <summary>
        /// Preferences are saved only when the live thumbnail size has changed, and the toolbox
        /// cache only when it has been marked invalid.
        /// </summary>
        private void ProjectSaving()
        {
            if(Preferences.ShouldSaveSettings)
            {
                Preferences.Save();
            }

            if (DnDToolbox.CacheInvalid)
                DnDToolbox.SaveCache();
        }

        private void WorkspaceBeginDestroy(GUIBase _gadget)
        {
            // If this module owns the live preview for its resource, it gives up ownership and the
            // preview map is rewritten.
            if (m_previewmodules.ContainsKey(Resource) && m_previewmodules[Resource] == this)
            {
                RemoveLivePreview();
            }

            if (DnDToolbox.CacheInvalid)
                DnDToolbox.SaveCache();

            IsClosing = true;

            // Layout and chain changes are written back only when the project is not closing, the
            // document is writable and no update is already pending. Broadcasting the document
            // happens inside the chain-update callback.
            if (!IDE.ProjectClosing && !Document.IsReadOnly && !Workspace.HasPendingUpdate)
            {
                Workspace.DoSaveLayout(); //Should update the documents
                Workspace.ChainRef.Update(Workspace, () =>
                {
                    SetResourceDirty();
                    Workspace.BroadcastDocument(false);
                });
            }
        }

        /// <summary>
        /// Here is how this works. With a null active gadget, focus is unchanged. If the tab is not
        /// focused, focus is cleared. Otherwise the code walks up the parents: finding the tab,
        /// workspace or grid sets focus if it was off and keeps it if it was on, and finding none
        /// clears it.
        /// </summary>
        private void FocusChanged(GUIBase _activegadget, GUIBase _activewindow)
        {
            bool gotFocus = false;
            var focusChanged = HasFocus;

            //if the window is not being destroyed, it may be selected
            if(_activegadget != null)
            {
                var iter = _activegadget.parent;
                var tab = TabItem;
                if(TabItem.HasFocus)
                {
                    focusChanged = false;
                    while(iter != null)
                    {
                        if(iter == tab || iter == Workspace || iter == WorkspaceArea)
                        {
                            gotFocus = !HasFocus;
                            focusChanged = !gotFocus;
                            break;
                        }

                        iter = iter.parent;
                    }
                }
                else
                {
                    focusChanged = false;
                }
            }

            if(gotFocus)
            {
                // When this module gains focus while another module owns the preview for the same
                // resource, this module takes over the preview.
                if (!HasFocus && m_previewmodules.ContainsKey(Resource) && m_previewmodules[Resource] != this)
                {
                    UpdateLivePreview();
                }

                HasFocus = true;
            }
            else if(!focusChanged)
            {
                HasFocus = false;
            }

            //only set the undo context if we're using the workspace (as we don't scroll in the grid)
            //ideally we'd only do this if focus changes, but that would mean there would have to be a way of knowing if global focus changes
            if(HasFocus && !(_activegadget is IDocumentViewer))
            {
                UndoManager.SetContext(this);
            }
        }

        /// <summary>
        /// A new menu is built on each call. The clipboard and comment entries send their command
        /// constants to the owner, while the other entries call module methods directly. Entries
        /// that change the document are inactive for read-only documents.
        /// </summary>
        public static ContextMenu CreateContextMenu(DnDModule _module)
        {
            ContextMenu menu = new ContextMenu();
            MenuEntry cut = menu.AddLocalisedEntry("GMLVisualNodeWindow_CMenu_Cut", null, "Cut");
            cut.Active = !_module.Document.IsReadOnly;
            cut.ThrowCommandToOwner = true;
            cut.ClickCommand = CMD_CUT;
            MenuEntry copy = menu.AddLocalisedEntry("GMLVisualNodeWindow_CMenu_Copy", null, "Copy");
            copy.ThrowCommandToOwner = true;
            copy.ClickCommand = CMD_COPY;
            MenuEntry paste = menu.AddLocalisedEntry("GMLVisualNodeWindow_CMenu_Paste", null, "Paste");
            paste.Active = (!_module.Document.IsReadOnly) && _module.Workspace.HasCopyBuffer;
            paste.ThrowCommandToOwner = true;
            paste.ClickCommand = CMD_PASTE;

            menu.AddSeparator();

            MenuEntry knob = menu.AddLocalisedEntry("GMLVisualModule_AddComment", null, "Add Comment");
            knob.ThrowCommandToOwner = true;
            knob.Active = (!_module.Document.IsReadOnly) && _module.Workspace.SelectedNodes.Count != 0;
            knob.ClickCommand = CMD_COMMENT;
            // The plural localisation key is chosen when more than one node is selected.
            MenuEntry knob2 = menu.AddLocalisedEntry(_module.Workspace.SelectedNodes.Count > 1 ? "GMLVisualModule_RemoveComments" : "GMLVisualModule_RemoveComment", null, "Remove Comment");
            knob2.ThrowCommandToOwner = true;
            knob2.Active = (!_module.Document.IsReadOnly) && _module.Workspace.SelectedNodes.Count != 0;
            knob2.ClickCommand = CMD_COMMENT_REMOVE;
            menu.AddSeparator();

            MenuEntry disable = menu.AddLocalisedEntry("GMLVisualModule_DisableNode", null, "Disable Selected Nodes");
            disable.Active = !_module.Document.IsReadOnly && _module.Workspace.SelectedNodes.Any(_n => !_n.Node.DisableOutput);
            disable.ThrowCommandToOwner = true;
            disable.ClickCommand = CMD_DISABLE;
            MenuEntry enable = menu.AddLocalisedEntry("GMLVisualModule_EnableNode", null, "Enable Selected Nodes");
            enable.Active = !_module.Document.IsReadOnly && _module.Workspace.SelectedNodes.Any(_n => _n.Node.DisableOutput);
            enable.ThrowCommandToOwner = true;
            enable.ClickCommand = CMD_ENABLE;
            // The breakpoint entries are bound straight to module methods instead of to commands.
            MenuEntry breakPoints = menu.AddLocalisedEntry("GMLVisualModule_ToggleBreakpoint", "", "Toggle Breakpoints", _module.ToggleBreakpoints);
            MenuEntry breakPoints2 = menu.AddLocalisedEntry("GMLVisualModule_DeleteAllBreakpoints", "", null, _module.DeleteAllBreakpoints);
            
            // With nothing selected, these entries are forced inactive on top of the earlier
            // rules. Enable is already inactive, because Any over an empty selection is false.
            if (!_module.Workspace.SelectedNodes.Any())
            {
                cut.Active = false;
                copy.Active = false;
                breakPoints.Active = false;
                breakPoints2.Active = false;
                disable.Active = false;
            }

            menu.AddSeparator();
            menu.AddLocalisedEntry("GMLVisualNodeWindow_CMenu_CollapseAll", _module.CollapseAll);
            menu.AddLocalisedEntry("GMLVisualNodeWindow_CMenu_ExpandAll", _module.ExpandAll);

            menu.AddSeparator();
            menu.AddLocalisedEntry("GMLVisualModule_DeleteNode", null, "Delete", _module.RemoveSelected).Active =
                (!_module.Document.IsReadOnly) && _module.Workspace.SelectedNodes != null && _module.Workspace.SelectedNodes.Any();
            
            menu.AddSeparator();
            // ResetLayout and ConvertDnDToScript are static, so they are wrapped in lambdas that
            // capture the module.
            menu.AddLocalisedEntry("GMLVisualModule_ResetLayout", () => ResetLayout(_module)).Active = !_module.Document.IsReadOnly;

            menu.AddSeparator();
            menu.AddLocalisedEntry("GMLVisualEditor_CMenu_Preview", _module.LivePreview);
            menu.AddLocalisedEntry("GMLVisualModule_ConvertToScript", () => ConvertDnDToScript(_module)).Active = !_module.Document.IsReadOnly;

            // A document tab item adds its window options in a submenu.
            var documentmodule = _module.TabItem as DocumentTabItem;
            if (null != documentmodule)
            {
                menu.AddSeparator();
                ContextMenu windowmenu = menu.AddLocalisedSubMenu("GMLVisualModule_Window");
                documentmodule.AddMenuOptions(windowmenu);
                documentmodule.AddContextMenuOptions(windowmenu);
            }
            // The image export entry appears only for internal developer users.
            if (IDE.CurrentUser.InternalDeveloper)
            {
                menu.AddSeparator();
                menu.AddEntry("Get Manual Images (Internal Dev)", _module.GetManualImages).Active = !_module.Document.IsReadOnly;
            }
           
            return menu;
        }

        /// <summary>
        /// This creates a window for every action in every library of the current mode and saves
        /// each window's rendered texture as a PNG named after the lowercase qualified name. The
        /// dialog's chosen file name is turned into a directory path; for example, out/shots.temp
        /// becomes out/shots.
        /// </summary>
        private void GetManualImages()
        {
            IList<DnDNodeWindow> windows = new List<DnDNodeWindow>();
            string path;

            var saveFileDialog = FileSystem.SaveFileDialog();
            saveFileDialog.Filters = new List<Tuple<string, string>>(1);
            saveFileDialog.Filters.Add(new Tuple<string, string>(Language.GetString("FileFilters_Directory"), "*.temp"));
            saveFileDialog.ShowDialog((_result, _userData) =>
                                      {
                                          path = (string)_result;
                                          path = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(path), FileAPIPath.GetFileNameWithoutExtension(path));

                                          // The target directory is created only when the
                                          // existence check does not return OK. Both calls block
                                          // on wait.
                                          if (FileSystem.DirectoryExists(path, null, null).wait() != FileError.OK)
                                          {
                                              FileSystem.CreateDirectory(path, null, null).wait();
                                          }

                                          foreach (var lib in DnDManager.GetLibraries(Mode))
                                          {
                                              foreach (var sec in lib.Sections)
                                              {
                                                  foreach (var act in sec.Actions)
                                                  {
                                                      DnDNode node;
                                                      // An action that cannot be created is logged and
                                                      // skipped, so the remaining actions are still
                                                      // exported.
                                                      if (!DnDNode.CreateNew(act.QualifiedName, null, out node))
                                                      {
                                                          Log.WriteLine(eLog.Critical, "Failed to get manual image for node " + act.QualifiedName);
                                                          continue;
                                                      }
                                                      var window = new DnDNodeWindow(node, this);
                                                      window.OnPostClientRender.DoEveryTime(window.Window_OnPostRender);
                                                      Workspace.RootChain.AddNode(window);
                                                      windows.Add(window);
                                                  }
                                              }
                                          }

                                          // The capture is registered inside one post-render
                                          // callback for the following post-render, so the added
                                          // windows get a render pass before their textures are
                                          // read.
                                          WindowManager.OnPostRender.DoOnce((_frame, _elapsed) =>
                                                                            {
                                                                                WindowManager.OnPostRender.DoOnce((_nextFrame, _nextElapsed) =>
                                                                                                                  {
                                                                                                                      foreach (DnDNodeWindow win in windows)
                                                                                                                      {
                                                                                                                          TextureRef screenshot = win.GetTexture();
                                                                                                                          ImageFile image = new ImageFile(screenshot.width, screenshot.height, screenshot.GetActualTexture().GetPixelsToArray());
                                                                                                                          FileSystem.WriteBinary(FileAPIPath.Combine(path, win.Node.QualifiedName.ToLower() + ".png"), image.GetBinaryFile(ImageFormat.PNG), null, null).wait();
                                                                                                                          screenshot.Dispose();
                                                                                                                          // Each window is removed from the root chain after
                                                                                                                          // its image is written, which leaves the document's
                                                                                                                          // chain as it was.
                                                                                                                          Workspace.RootChain.RemoveNode(win);
                                                                                                                      }
                                                                                                                      MessageDialog ok = MessageDialog.ShowSuccess("Dialog_Success");
                                                                                                                      if (ok != null)
                                                                                                                      {
                                                                                                                          ok.MessageLabel.Caption =
                                                                                                                              "In the beginning the Universe was created. This has made a lot of people very angry and been widely regarded as a bad move.";
                                                                                                                      }
                                                                                                                  });
                                                                            });
                                      }, null);
        }

        /// <summary>
        /// CollapseAll and ExpandAll change only the title bars of root chain nodes.
        /// </summary>
        private void CollapseAll()
        {
            foreach (DnDNodeWindow _window in Workspace.RootChain.Nodes)
            {
                _window.TitleBar.SetCollapsed(true);
            }
        }

        private void ExpandAll()
        {
            foreach (DnDNodeWindow _window in Workspace.RootChain.Nodes)
            {
                _window.TitleBar.SetCollapsed(false);
            }
        }

        public static void ResetLayout(DnDModule _module)
        {
            // Selected hashes are captured before the reload so the selection can be restored by
            // UniqueHash afterwards.
            var hashes = _module.Workspace.SelectedNodes == null ? null : _module.Workspace.SelectedNodes.Select(_n => _n.Node.UniqueHash).ToArray();

            _module.SetResourceDirty();
            // The stored layout is replaced with null before the document is reloaded.
            DnDManager.UpdateDocumentLayout(_module.Document, null);
            _module.WorkspaceArea.Load(_module.Document, true, false, () =>
            {
                // After the reload, the saved selection is restored and shown; with no selection
                // the view pans to the first node, and with no nodes it does nothing.
                if (hashes != null && hashes.Any())
                {
                    _module.Workspace.SelectNodes(hashes);
                    _module.Workspace.PanToNode(_module.Workspace.SelectedNodes[0], false);
                }
                else if (_module.Workspace.AllNodes.Any())
                {
                    _module.Workspace.PanToNode(_module.Workspace.AllNodes[0], false);
                }
            });
        }
        
        private static void ConvertDnDToScript(DnDModule _module)
        {
            // The confirmation uses the Convert DnD Confirm preference key, so a stored automatic
            // choice can answer it. Everything below runs only on OK.
            ConfirmDialog.ShowDialog("OKCancelDialog", (_result) =>
                {
                    if(_result == ConfirmDialog.eResult.OK)
                    {
                        // If this module owns the live preview, the preview is closed before
                        // conversion.
                        if(m_previewmodules.ContainsKey(_module.Resource) && m_previewmodules[_module.Resource] == _module)
                        {
                            //Close preview
                            Command.execute("close_dnd_preview", _module.Resource);
                        }

                        _module.Workspace.ChainRef.Update(_module.Workspace, () =>
                        {
                            var project = _module.Resource.project;
                            // The project watcher ignores the resource while the document is
                            // converted and saved, and stops ignoring it at the end of the
                            // conversion callback.
                            project.Watcher.IgnoreResource(_module.Resource);
                            DnDManager.ConvertDocument(_module.Document.DocumentFile, eDnDConversionFlags.Save, (_converted) =>
                            {
                                // The resource is marked as no longer a DnD resource before the
                                // view changes.
                                ResourcesHelper.SetDnD(_module.Resource, _module.Subresource, false);
                                // When the text editor panel is not enabled, the tabs for the file
                                // are closed and a document tab is reopened in this tab's window,
                                // or in a found or newly created editor window. Otherwise the
                                // existing document is refreshed through a command.
                                if (!TextEditorPanel.IsEnabled)
                                {
                                    var filename = _module.Document.DocumentFile;
                                    DocumentTabItem.CloseTabs(filename, (_any) =>
                                    {
                                        bool created;
                                        var window = _module.TabItem?.GetParentWindow() as SolbeTec.GUI.Gadgets.Documents.DocumentWindow
                                                     ?? SolbeTec.GUI.Gadgets.Documents.DocumentWindow.FindOrCreateEditorWindow(out created, _module.Package.WindowManager.CurrentWorkspace, false);

                                        if(window != null)
                                        {
                                            window.OpenDocumentTab(_module.Resource, _module.Subresource, _module.Document.DocumentFile);
                                        }
                                    });
                                }
                                else
                                {
                                    Command.execute("ce_refresh_document", _module.Document.DocumentFile);
                                }

                                project.Watcher.UnignoreResource(_module.Resource);
                                FileIO.RequestProjectSave();
                            });
                        });
                    }
                 }, "GMLVisualConvert_Warning", "GMLVisualConvert_WarningTitle", "cloud.Languages.GMLVisual.Convert DnD Confirm");
        }

        private static eDnDMode GetDnDMode(DocumentRef _document)
        {
            var ext = FileAPIPath.GetExtension(_document.DocumentFile);
            // The comparison is exact and case-sensitive. For example, a.fsh gives SHADER, while
            // a.FSH or a.txt gives NORMAL.
            return ext == ".fsh" || ext == ".vsh" ? eDnDMode.SHADER : eDnDMode.NORMAL;
        }
        
        public void SetResourceDirty()
        {
            // Change notifications are suppressed while loading and after closing begins.
            if (IsClosing || IsLoading)
                return;

            // The subresource receives the notification when there is one; otherwise the resource
            // does.
            if (Subresource == null)
                Resource.Throw_Change("dnd");
            else
                Subresource.Throw_Change("dnd");
        }

        private void LivePreview()
        {
            // This module claims the preview for its resource and passes the root chain nodes and
            // its parent window. The map is saved straight away so the layout records the preview.
            m_previewmodules[Resource] = this;
            Command.execute("open_dnd_preview", Resource, Document, Workspace.RootChain.Nodes.Select(_n => _n.Node).ToList(), TabItem.GetParentWindow());
            SaveModuleData();
        }

        [PluginFunction("dnd_preview_closed", "", "Live D&D preview closed", "command")]
        public void LivePreviewClosed(ResourceBase _resource)
        {
            // Only the module that owns the preview for the closed resource clears the entry, so a
            // stale close from another module is ignored.
            if (Resource != _resource)
                return;

            if (!m_previewmodules.ContainsKey(Resource) || m_previewmodules[Resource] != this)
                return;

            RemoveLivePreview();
        }

        private void RemoveLivePreview()
        {
            m_previewmodules.Remove(Resource);
            SaveModuleData();
        }

        public void UpdateLivePreview()
        {
            // This does nothing unless some module already owns a preview for this resource. When
            // one does, this module takes ownership and sends its own root nodes.
            if (!m_previewmodules.ContainsKey(Resource))
                return;
            m_previewmodules[Resource] = this;
            Command.execute("update_dnd_preview", Resource, Document, Workspace.RootChain.Nodes.Select(_n => _n.Node).ToList());
        }

        private static void SaveModuleData()
        {
            // Once CloseDnDEditor has set the flag, removals made as editors are destroyed no
            // longer rewrite the data stored by RequestCloseLayout.
            if (m_isProjectClosing)
                return;

            XmlDocument xml = new XmlDocument();
            XmlElement xmle = xml.CreateElement("LivePreviews");
            xml.AppendChild(xmle);

            // One Preview element is written for each owned preview, and it records only that
            // module's document file path.
            foreach (var module in m_previewmodules)
            {
                var xmle_m = xml.CreateElement("Preview");
                xmle_m.SetAttribute("Document", module.Value.Document.DocumentFile);
                xmle.AppendChild(xmle_m);
            }

            ProjectLayout.RegisterModuleData(typeof(DnDModule), xml);
        }

        private void LoadModuleData()
        {
            // The module restores its preview only if one saved Preview entry names its document
            // file. It stops at the first match and opens the preview after the next layout pass.
            XmlElement xmle = ProjectLayout.RetrieveModuleData(typeof(DnDModule));
            if (xmle != null)
            {
                foreach (XmlElement xmle_m in xmle.ChildNodes)
                {
                    XmlAttribute att = xmle_m.Attributes["Document"];
                    if (att != null)
                    {
                        string docname = att.Value;
                        if (this.Document.DocumentFile == docname)
                        {
                            WindowManager.OnPostLayout.DoOnce(() => LivePreview());
                            break;
                        }
                    }
                }
            }
        }

        [PluginFunction("before_close_dnd_editor", "before_close_project_layout", "Save DnD live preview state")]
        public void RequestCloseLayout()
        {
            // This runs on before_close_project_layout, before CloseDnDEditor sets the closing
            // flag, so the current preview list is saved first.
            SaveModuleData();
        }
         
        [PluginFunction("close_dnd_editor", "close_project_layout", "Close DnD editor")]
        public void CloseDnDEditor()
        {
            if (DnDToolbox.CacheInvalid)
                DnDToolbox.SaveCache();
            
            // Project saves stop reaching this module once its editor is closed with the project
            // layout.
            IDE.OnProjectSaving.Remove(ProjectSaving);

            m_isProjectClosing = true;
        }

        public static void PluginInitialised()
        {
            // The preferences type is registered before it is fetched, and the size properties are
            // assigned to themselves so that their setters run.
            PreferencesManager.Register(typeof(DnDPreferences));
            Preferences = PreferencesManager.Get<DnDPreferences>();

            //Force these to reapply
            Preferences.MaxActionSize = Preferences.MaxActionSize;
            Preferences.MinActionSize = Preferences.MinActionSize;
            Preferences.ActionSize = Preferences.ActionSize;
            // The live size starts equal to the stored ActionSize, so ShouldSaveSettings starts
            // false.
            DnDPreferences.ActualActionSize = Preferences.ActionSize;

            PreferencesManager.OnChange.DoEveryTime(_settings =>
                                                    {
                                                        // A change list with no GMLVisual or comment-style
                                                        // key only refreshes ChainSoftness, and only if that
                                                        // key is in the list. For example, a list holding
                                                        // just the softness key updates ChainSoftness on the
                                                        // current instance and fires no event.
                                                        if(!_settings.Any(_s => _s.StartsWith("cloud.Languages.GMLVisual") || _s.StartsWith("cloud.Text Editors.Visual Editor.Comments")))
                                                        {
                                                            //Special cases
                                                            if(_settings.Any(_s => _s == "cloud.General Settings.Workspace.Chain Rendering Softness"))//Import/Export
                                                            {
                                                                Preferences.ChainSoftness = PreferencesManager.Get<int>("cloud.General Settings.Workspace.Chain Rendering Softness");
                                                            }
                                                            return;
                                                        }

                                                        // A relevant change replaces the whole instance and
                                                        // resets ActualActionSize, so any unsaved live size
                                                        // is dropped.
                                                        Preferences = PreferencesManager.Get<DnDPreferences>();

                                                        //Force these to reapply
                                                        Preferences.MaxActionSize = Preferences.MaxActionSize;
                                                        Preferences.MinActionSize = Preferences.MinActionSize;
                                                        Preferences.ActionSize = Preferences.ActionSize;
                                                        DnDPreferences.ActualActionSize = Preferences.ActionSize;

                                                        // Listeners receive the new instance only after the
                                                        // size values have been reapplied.
                                                        if(OnPreferencesChanged.HasListeners)
                                                        {
                                                            OnPreferencesChanged.Throw(Preferences);
                                                        }
                                                    });

            //Any shortcuts (closing project)
            Command.add(new CommandCall_NoReturn(OnCloseProjectLayout), "dndmodule_close_project_layout", "close_project_layout", "handle close project layout");
        }

        private static void OnCloseProjectLayout()
        {
            DnDToolbox.CloseFloatingToolboxes();
        }

        /*                  KeyboardShortcutContext STUFF                   */
        private Shortcut[] AddShortcuts()
        {
            // Each entry binds a named hotkey to a handler of this module. Entries for which ba
            // returned null are removed below.
            var commandList = new List<Shortcut>
                              {
                                  ba("Add Comment", AddNewComment),
                                  ba("Remove Comment", RemoveComment),
                                  ba("Disable Selected Nodes", DisableSelectedNodes),
                                  ba("Enable Selected Nodes", EnableSelectedNodes),
                                  ba("Toggle Breakpoints", ToggleBreakpoints),
                                  ba("Cancel", CancelCurrentAction),
                                  ba("Delete", RemoveSelected),
                                  ba("Backspace", RemoveSelected2),
                                  ba("Select All", SelectAll),
                                  ba("Copy", CopySelectedNodes),
                                  ba("Paste", PasteNodes),
                                  ba("Cut", CutSelected),
                                  ba("GmlVisual.PanTo", PanToNode),
                                  ba("Open Manual", () => OpenManualForSelectedNodes())
                              };
            commandList.RemoveAll(shortcut => shortcut == null);
            return commandList.ToArray();
        }

        private void RemoveShortcuts(Shortcut[] shortcuts)
        {
            // A null array, as left by an earlier removal, is a no-op.
            if(shortcuts == null)
            {
                return;
            }

            foreach(var shortcut in shortcuts)
            {
                // Each failure is logged and the loop moves on to the next shortcut.
                if(!KeyboardShortcutManager.UnregisterShortcut(shortcut))
                {
                    Log.WriteLine(eLog.Default, "Error removing shortcut from DnDModule");
                }
            }
        }

        /*************************** SHORTCUT FUNCTIONS ***************************/
        [PluginFunction("dnd_editor_comment", "", "add a new comment", "command")]
        public void AddNewComment()
        {
            if (IsLoading)
                return;

            // A returned comment is opened for editing at once; null means no comment was added.
            var comment = Workspace.AddComment(null);

            if (comment != null)
                comment.EditComment();
        }

        [PluginFunction("dnd_editor_comment_remove", "", "remove a new comment", "command")]
        public void RemoveComment()
        {
            if (IsLoading)
                return;

            Workspace.RemoveSelectedComments();
        }

        [PluginFunction("pan_area_zoomin", "", "zoom in pan area", "command")]
        public void PanAreaZoomIn()
        {
            if (IsLoading)
                return;

            Workspace?.ZoomIn();
        }

        [PluginFunction("pan_area_zoomout", "", "zoom out pan area", "command")]
        public void PanAreaZoomOut()
        {
            if (IsLoading)
                return;

            Workspace?.ZoomOut();
        }

        [PluginFunction("pan_area_reset", "", "zoom reset pan area", "command")]
        public void PanAreaZoomReset()
        {
            if (IsLoading)
                return;

            Workspace?.ZoomReset();
        }

        /// <summary>
        /// The bool return lets this fit the shortcut's lambda. Without a selection it opens
        /// general IDE help with an empty topic; otherwise each selected node opens its own manual
        /// page.
        /// </summary>
        private bool OpenManualForSelectedNodes()
        {
            if (IsLoading)
                return false;

            var selectedNodes = Workspace.AllNodes.Where(node => node.IsSelected).ToList();
            
            if(!selectedNodes.Any())
            {
                Command.execute("show_ide_help", string.Empty);
            }
            else
            {
                selectedNodes.ForEach(node => node.OpenManualPage());
            }
            
            return true;
        }

        [PluginFunction("dnd_editor_disable", "", "Set disabled state on selected nodes", "command")]
        public void DisableSelectedNodes()
        {
            if (IsLoading)
                return;
            
            // Only selected nodes that are currently enabled are changed; EnableSelectedNodes
            // below mirrors this.
            foreach (DnDNodeWindow _node in Workspace.AllNodes)
            {
                if (_node.IsSelected && !_node.Node.DisableOutput)
                {
                    _node.Node.DisableOutput = true;
                }
            }
        }

        [PluginFunction("dnd_editor_enable", "", "Clear disabled state on selected nodes", "command")]
        public void EnableSelectedNodes()
        {
            if (IsLoading)
                return;

            foreach (DnDNodeWindow _node in Workspace.AllNodes)
            {
                if (_node.IsSelected && _node.Node.DisableOutput)
                {
                    _node.Node.DisableOutput = false;
                }
            }
        }

        [PluginFunction("dnd_editor_toggle_breakpoints", "", "Toggle breakpoints on last selected node", "command")]
        public void ToggleBreakpoints()
        {
            if (IsLoading )
                return;

            // Each selected node flips on its own, so a mixed selection stays mixed with every
            // state inverted.
            foreach(DnDNodeWindow _node in Workspace.AllNodes)
            {
                if(_node.IsSelected)
                {
                    _node.Node.HasBreakpoint = !_node.Node.HasBreakpoint;
                }
            }
        }

        public void DeleteAllBreakpoints()
        {
            // This clears breakpoints on every node, not only the selected ones.
            foreach(DnDNodeWindow _node in Workspace.AllNodes)
            {
                _node.Node.HasBreakpoint = false;
            }
        }

        [PluginFunction("cancel_node_action", "", "Cancel the current action", "command")]
        public void CancelCurrentAction()
        {
            // Escape first clears the toolbox search when the search bar has focus; otherwise it
            // cancels any node reorder in progress.
            if (WorkspaceArea.m_toolbox.SearchBar.HasFocus)
            {
                WorkspaceArea.m_toolbox.Search("");
            }
            else
            {
                Workspace.CancelNodeReorder();
            }
        }

        [PluginFunction("dnd_editor_remove_selected", "", "Remove all selected nodes", "command")]
        public void RemoveSelected()
        {
            // Removal requires a loaded, writable document and at least one selected node.
            if (IsLoading || Document.IsReadOnly || Workspace.SelectedNodes == null || !Workspace.SelectedNodes.Any()) return;

            Workspace.RemoveSelected();
        }

        [PluginFunction("dnd_editor_remove_selected_backspace", "", "Remove all selected nodes", "command")]
        public void RemoveSelected2()
        {
            // The Backspace shortcut and command share the Delete behaviour.
            RemoveSelected();
        }

        [PluginFunction("dnd_editor_select_all", "", "Select all nodes", "command")]
        public void SelectAll()
        {
            if (IsLoading) return;

            Workspace.SelectAllNodes();
        }

        [PluginFunction("dnd_editor_cut", "", "Cut all selected nodes", "command")]
        public void CutSelected()
        {
            // Cut and paste are blocked on read-only documents, but copy is allowed.
            if (IsLoading || Document.IsReadOnly) return;

            Workspace.CutSelectedNodes();
        }

        [PluginFunction("dnd_editor_copy", "", "Copy all selected nodes", "command")]
        public void CopySelectedNodes()
        {
            if (IsLoading) return;

            Workspace.CopySelectedNodes();
        }

        [PluginFunction("dnd_editor_paste", "", "Paste all nodes", "command")]
        public void PasteNodes()
        {
            if (IsLoading || Document.IsReadOnly) return;

            Workspace.PasteNodes(this);
        }

        [PluginFunction("dnd_editor_panto", "", "Pan to the specified node", "command")]
        public void PanToNode()
        {
            if (IsLoading) return;

            // The view pans to the first selected node; an empty or null selection does nothing.
            if (Workspace.SelectedNodes == null || Workspace.SelectedNodes.Count == 0)
                return;

            Workspace.PanToNode(Workspace.SelectedNodes[0]);
        }

        public delegate void PreferencesChanged(DnDPreferences _prefs);
        /// <summary>
        /// This static event is thrown only when it has listeners, after a relevant preference
        /// change.
        /// </summary>
        public static WeakEventStruct<PreferencesChanged> OnPreferencesChanged = new WeakEventStruct<PreferencesChanged>();

        public void Dispose()
        {
            Dispose(true);
            // This follows the standard dispose pattern, with finalisation suppressed after the
            // managed cleanup.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool _alsoManaged)
        {
            // Setting the flag first makes repeat calls no-ops. It also makes the
            // Workspace.OnDestroyed handler from CreateEditor return early if the grid destroyed
            // below takes the workspace with it.
            if (m_disposed)
                return;
            m_disposed = true;

            if (_alsoManaged)
            {
                IDE.OnProjectSaving.Remove(ProjectSaving);
                WindowManager.OnFocusChange.Remove(FocusChanged);
                RemoveShortcuts(m_shortcuts);
                m_shortcuts = null;

                // The grid is destroyed only when it exists and is not already destroyed.
                if (WorkspaceArea != null && !WorkspaceArea.Destroyed)
                {
                    WorkspaceArea.Destroy();
                }

                OnLoaded.ClearListeners();
            }
        }

        /// <summary>
        /// The flag is set once by Dispose and read by the workspace destroy handler.
        /// </summary>
        private bool m_disposed;
    }
}
