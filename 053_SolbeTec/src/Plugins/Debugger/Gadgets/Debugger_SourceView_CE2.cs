/*
 * Shows debugger source locations in code-editor tabs, one tab per parent asset. The constructor
 * builds the layout, subscribes DebuggerViewSource to the debugger's view-source event and shows
 * any location the debugger already holds. Destroy removes that subscription. Each view-source
 * call finds or creates the tab and workspace for the parent asset, clears the current-line marker
 * in open text editors, then marks the new line and scrolls to it. The views dictionary is the
 * shared state, and it is kept in step with tab lifetimes through destroy callbacks.
 */
using System.Collections.Generic;
using System.Xml;
using SolbeTec.GMDebug;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;
using SolbeTec.GUI.Styles;
using static SolbeTec.IDE;
using SolbeTec.Plugins.CodeEditor2;
using SolbeTec.Plugins.CodeEditor2.GUI;
using SolbeTec.Resources;
using System.Linq;

namespace SolbeTec.Plugins.Debugger.Gadgets;

public class Debugger_SourceView_CE2 : GUIBase, IGadget, IDebugView
{
    private readonly TabControl        tabControl;
    private readonly Label             noneLabel;
    /// <summary>
    /// Keyed by parent asset. An entry is removed when its tab begins to be destroyed, so a key
    /// that is present means its tab still exists.
    /// </summary>
    private readonly Dictionary<ResourceBase, SourceView> views = [];

    //! # Constructor
    public Debugger_SourceView_CE2() : base()
    {
        StyleName = "debugger_source_view";

        AddLayout(LayoutManager.RetrieveLayout(LayoutManager.RetrieveLayoutID("Debugger_SourceView")));

        this.tabControl = FindGadget<TabControl>("tab_control");
        this.tabControl.TabItemStyle = "code_tab_item";
        this.tabControl.TabContainer.StyleName = "code_tab_container";
        this.tabControl.FocusStroke.StyleName = "code_tab_stroke_frame";
        // Clears any tabs the layout brought, so only tabs opened by DebuggerViewSource appear.
        this.tabControl.CloseAllTabs();

        var button = FindGadget<Button>("add_tab");
        if (button is not null)
            button.Deactivated = true;

        this.noneLabel = FindGadget<Label>("label_none");

        base.LayoutCreated();

        // Subscribed only after tabControl and noneLabel are assigned, because the handler uses
        // both.
        DebuggerManager.OnViewSource.DoEveryTime(DebuggerViewSource);

        var scriptLocation = DebuggerManager.GetScriptLocation();
        if (scriptLocation is not null)
            DebuggerViewSource(scriptLocation);
    }

    public override void Destroy()
    {
        // Unsubscribes so the event no longer calls into this destroyed gadget.
        DebuggerManager.OnViewSource.Remove(DebuggerViewSource);
        base.Destroy();
    }
    
    private record SourceView(ResourceBase Resource, TabItem TabItem, DocumentWorkspace Workspace);

    //! # Load events
    private void DebuggerViewSource(ScriptLocation _scriptLocation)
    {
        // The subresource is preferred. The tab is keyed by the parent asset resolved from it,
        // while the editor panel is looked up for this resource itself.
        var resource = _scriptLocation.Subresource ?? _scriptLocation.Resource;
        var line     = _scriptLocation.Line;

        if (!DocumentWorkspaceManager.TryResolveAssetHierarchy(resource, out var hierarchyAsset, out var parentAsset))
        {
            Core.Utils.Log.WriteLine(Core.Utils.eLog.Critical, "Debugger View Source :: No controller passed to method");
            return;
        }
        
        if (!views.TryGetValue(parentAsset, out var view))
        {
            // Walks up to the nearest enclosing TabControl, if any, so the edit menu can follow
            // that container's tab selection.
            GUIBase parentGadget = parent;
            while (parentGadget is not null and not TabControl)
                parentGadget = parentGadget.parent;

            var tab = tabControl.AddTab();
            tab.Tag = DocumentWorkspace.DebuggerTag;
            var workspace = DocumentWorkspaceManager.OpenExistingOrNew(hierarchyAsset, tab);
            
            view = new SourceView(parentAsset, tab, workspace);
            views.Add(parentAsset, view);
            
            noneLabel.RequestDisabled = true;
            
            tab.OnBeginDestroyed.DoEveryTime(_ =>
            {
                views.Remove(parentAsset);
                // The none label is disabled while any view remains, so it shows again only after
                // the last tab closes.
                noneLabel.RequestDisabled = views.Count != 0;
            });

            if (parentGadget is TabControl containerTabControl)
            {
                void Select(TabControl _newFocus, TabItem _activeTab)
                {
                    // The edit menu is active only when the container's selected tab is the open
                    // debugger and this tab is the active source tab.
                    bool isActive = ReferenceEquals(_activeTab, DebuggerModule.m_openDebugger) && tabControl.ActiveTab == tab;
                    workspace.UpdateEditMenu(isActive, workspace.ActivePanel);
                }

                containerTabControl.OnTabSelected.DoEveryTime(Select);
                // Drops Select when the tab goes, so the container keeps no callback for a dead
                // workspace.
                tab.OnBeginDestroyed.DoEveryTime(_ =>
                {
                    containerTabControl.OnTabSelected.Remove(Select);
                });
            }
        }

        // Sets CurrentLine to -1 in text editors across all open workspaces, so the previous
        // location's marker is cleared.
        foreach (var editor in DocumentWorkspaceManager.GetOpenEditors()
                     .SelectMany(x => x.Windows)
                     .SelectMany(y => y.Editors)
                     .OfType<TextEditorPanel>())
        {
            var component = editor.GetComponent<DebuggerDisplayComponent>();
            if (component != null)
                component.CurrentLine = -1;
        }

        view.TabItem.ActivateTab();
        
        // If the workspace has no text editor panel for the resource, only the tab is activated.
        var panel = view.Workspace.GetPanelForAsset<TextEditorPanel>(resource);
        if (panel is not null)
        {
            panel.GetComponent<DebuggerDisplayComponent>().CurrentLine = line;
            
            IDE.WindowManager.SetFocus(panel);
            // Deferred until after layout, so positions reflect the newly activated tab.
            GUI.WindowManager.OnPostLayout.DoOnce(() =>
            {
                float lineOffset = panel.Layout.AbsoluteParentPosition.y - panel.Window.ScrollPanel.Layout.AbsoluteParentPosition.y;
                float offset = lineOffset + panel.VerticalScrollValue + line * panel.LineHeight;

                float scrollMin = panel.VerticalScrollValue;
                float scrollMax = panel.VerticalScrollValue + panel.VerticalPageSize;

                if (offset >= scrollMin && offset <= scrollMax)
                    return;

                // Puts the cursor on the line in line mode, passing int.MaxValue as the column,
                // then scrolls while keeping the view offset.
                panel.Cursor.Set(line, int.MaxValue, CodeEditor2.Model.eCursorMode.Line);
                panel.Cursor.ScrollToCursor(CodeEditor2.Model.eCursorMoveType.MaintainViewOffset);
            });
        }
    }
    
    /// <summary>
    /// Load, AddLayout and Save all defer to LayoutManager's basic helpers, and the constructor
    /// also goes through AddLayout.
    /// </summary>
    public void Load(XmlElement _node)
    {
        LayoutManager.BasicLoad<Debugger_SourceView_CE2>(this,_node);
    }

    public void AddLayout(XmlElement _node, LayoutInstanceID _instance = null)
    {
        LayoutManager.BasicAddLayout<Debugger_SourceView_CE2>(this, _node, _instance);
    }

    public XmlElement Save(XmlElement _parentNode, XmlDocument _parentDocument)
    {
        return LayoutManager.BasicSave(this, _parentNode, _parentDocument);
    }

    public void Reset() { }
}
