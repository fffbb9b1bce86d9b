/*
 * Tracks the open workspace windows, each tied to an optional tab tag and to the nearest resource
 * in an asset's parent chain that implements IProvideText. OpenExistingOrNew resolves that
 * resource and reuses a matching workspace, or creates, registers and focuses a new one. It then
 * focuses the panel for the asset itself if the workspace has one. Close and CloseAll close a
 * workspace's tab before dropping it from the list, and ignore windows that are not in the list.
 */
using System.Collections.Generic;
using System.Linq;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Plugins.CodeEditor2.GUI;
using SolbeTec.Resources;

namespace SolbeTec.Plugins.CodeEditor2;

public static class DocumentWorkspaceManager
{
    private static readonly List<DocumentWorkspace> workspaces = new();

    public static DocumentWorkspace OpenExistingOrNew(ResourceBase asset, TabItem workspaceTab = null, int desktopIndex = -1)
    {
        // Null assets get no workspace, and neither do assets with no IProvideText resource in
        // their chain.
        if (!TryResolveAssetHierarchy(asset, out var childAsset, out var parent))
        {
            return null;
        }
        
        // Get existing workspace
        var window = FindEditor(parent, workspaceTab?.Tag);
        
        // Create new workspace if none were found
        if (window is null)
        {
            window = DocumentWorkspace.CreateNew(parent, workspaceTab);
            workspaces.Add(window);
            IDE.WindowManager.SetFocus(window, true);
        }

        // If we can find the child asset, we focus the child asset
        var panel = window.GetPanelForAsset<GUIBase>(childAsset);

        if (panel is not null)
        {
            IDE.WindowManager.SetFocus(panel, true);
        }

        return window;
    }

    public static void Close(DocumentWorkspace window)
    {
        if (!workspaces.Contains(window))
        {
            return;
        }
        
        IDE.WindowManager.CloseWorkspace(window.WorkspaceTab);
        workspaces.Remove(window);
    }

    public static void CloseAll()
    {
        // A copy, since Close removes windows from the list being walked.
        var list = workspaces.ToList();

        foreach (var window in list)
        {
            Close(window);
        }
    }

    public static DocumentWorkspace FindEditor(ResourceBase asset, object tag = null)
    {
        if (asset is null)
        {
            return null;
        }

        if (!TryResolveAssetHierarchy(asset, out _, out var parent))
        {
            return null;
        }
        
        // Tags are compared with == on object, so by reference. A null tag matches only workspaces
        // whose tab is missing or untagged, and two equal boxed values do not match.
        return workspaces.FirstOrDefault(x => x.Resource == parent && x.WorkspaceTab?.Tag == tag);
    }

    public static ICollection<DocumentWorkspace> GetOpenEditors()
    {
        // Returns the live list itself, so changes made through the result change this manager's
        // state.
        return workspaces;
    }

    public static bool TryResolveAssetHierarchy(ResourceBase asset, out ResourceBase child, out ResourceBase parent)
    {
        child = asset;
        parent = child;
        
        // The walk starts at the asset itself, so an asset that already provides text is its own
        // parent, and child is always the asset unchanged.
        while (parent is not null && parent is not IProvideText)
        {
            parent = parent.parent;
        }

        return parent is not null;
    }
}
