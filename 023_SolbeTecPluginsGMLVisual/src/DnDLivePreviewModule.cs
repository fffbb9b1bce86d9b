/*
 * Keeps a preview tab showing the text that DnD nodes for one resource convert to. Initialise
 * checks its parameters and hands the request to any open module for the same resource through the
 * static ActiveModules list. Otherwise it registers itself, derives a preview document from the
 * source document and starts an asynchronous save of the nodes into it. It then finds or opens a
 * text tab for that document. DocumentRefUpdated copies saved contents into the tab. Closing the
 * tab or the source document, or the close command, goes through ClosePlugin, and Dispose unhooks
 * the documents and unregisters the module.
 */
using System;
using System.Collections.Generic;
using CorePlugins.Attributes;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SolbeTec.Core.Utils;
using SolbeTec.DnD;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Gadgets.Documents;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Plugins.GMLVisual;
using SolbeTec.Resources;
using SolbeTec.TextEditor;
using FendaRen;

namespace SolbeTec.Plugins.GMLVisual;

[Module("DnD Live Preview", "DnD live preview")]
public class DnDLivePreviewModule : IProvideIDE, IDisposable, IShortcutContext
{
    /// <summary>
    /// Shared by every instance so that a second request for the same resource reuses the open
    /// preview; entries are added in Initialise and removed in Dispose.
    /// </summary>
    private static readonly List<DnDLivePreviewModule> ActiveModules = new();

    ResourceBase Resource;

    /// <summary>
    /// OriginalDocumentRef is the source document, watched for closing; DocumentRef is the preview
    /// document this module creates at PreviewDocument.
    /// </summary>
    DocumentRef OriginalDocumentRef;
    DocumentRef DocumentRef;

    string Document;
    string PreviewDocument;

    TextDocumentTabItem m_previewTab;

    bool m_disposed;

    public ModulePackage Package { get; set; }

    #region Initialise

    public void Initialise(ModulePackage _ide)
    {
        // Parameters are resource, source document, node list and an optional window; the last
        // three are read with "as", so wrong types become null.
        if (_ide.Params == null || !_ide.Params.Any() || _ide.Params.Length < 3 || _ide.Params[0] is not ResourceBase)
        {
            ClosePlugin(null);
            return;
        }

        Resource = (ResourceBase)_ide.Params[0];
        DocumentRef documentRef = _ide.Params[1] as DocumentRef;
        List<DnDNode> nodes = _ide.Params[2] as List<DnDNode>;
        DocumentWindow existingDocumentWindow = null;

        if (_ide.Params.Length > 3)
        {
            existingDocumentWindow = _ide.Params[3] as DocumentWindow;
        }

        // The match is by reference. The existing module refreshes with its own source document,
        // not the new one, and this instance closes without ever registering.
        DnDLivePreviewModule existingInstance = ActiveModules.FirstOrDefault(_m => _m.Resource == Resource);
        if (existingInstance != null)
        {
            existingInstance.UpdateLivePreview(Resource, existingInstance.OriginalDocumentRef, nodes);

            if (existingInstance.m_previewTab != null)
            {
                _ide.WindowManager.SetFocus(existingInstance.m_previewTab);
                _ide.WindowManager.PanToGadget(existingInstance.m_previewTab);
            }

            ClosePlugin(null);
            return;
        }

        Package = _ide;
        // Registration comes before SetDocument, so a failure below still makes ClosePlugin send
        // the closed command.
        ActiveModules.Add(this);
        SetDocument(documentRef);
        // A null source document leaves DocumentRef unset, because SetDocument(null) returns at
        // once while OriginalDocumentRef is still null.
        if (DocumentRef == null)
        {
            ClosePlugin(null);
            return;
        }
        // SetDocument runs again inside but returns early, since the source document is unchanged;
        // only the save is started.
        UpdateLivePreview(Resource, documentRef, nodes);

        m_previewTab = DocumentTabItem.FindDocumentTab(DocumentRef.DocumentFile) as TextDocumentTabItem;
        if (m_previewTab == null)
        {
            DocumentWindow targetWindow;
            // A fullscreen caller window takes the tab itself; otherwise a new pinned window is
            // chained to it, sized to its workspace's content area, which may be null.
            if (existingDocumentWindow != null)
            {
                if (existingDocumentWindow.IsFullscreen())
                    targetWindow = existingDocumentWindow;
                else
                {
                    TabItem workspace = Package.WindowManager.FindContainingWorkspace(existingDocumentWindow);
                    rect workspaceRect = (workspace != null && workspace.TabPanel != null)
                        ? workspace.TabPanel.AbsoluteContentRect
                        : null;

                    targetWindow = new DocumentWindow(eWindowFlags.WINDOW_COMMON | eWindowFlags.WINDOW_PINNED_TAB,
                        workspaceRect);
                    Package.WindowManager.AddChainLink(existingDocumentWindow, targetWindow);
                }
            }
            else
            {
                TabItem workspace = Package.WindowManager.CurrentWorkspace;
                rect workspaceRect = (workspace != null && workspace.TabPanel != null)
                    ? workspace.TabPanel.AbsoluteContentRect
                    : null;

                targetWindow = new DocumentWindow(eWindowFlags.WINDOW_COMMON | eWindowFlags.WINDOW_PINNED_TAB,
                    workspaceRect, true);

                // Put a new document window on the current workspace, and focus it.
                Package.WindowManager.AddWindow(targetWindow, true);
            }

            // The tab starts with the current content or empty text; saved output arrives later
            // through DocumentRefUpdated.
            m_previewTab = targetWindow.GetActiveTabControl()
                .AddTextDocumentTab(DocumentRef.DocumentFile, DocumentRef.DocumentContent ?? "",
                    TextEditorManager.DefaultEditorSettings, true, true, true);

            Package.WindowManager.SetFocus(m_previewTab);
            Package.WindowManager.PanToGadget(targetWindow);
        }

        DocumentView doc = m_previewTab.GetDocument();
        if (doc != null)
        {
            doc.RecolourOnParse = true; // show syntax highlighting
            doc.DisableSyntaxError = true; // don't show syntax errors
        }

        m_previewTab.SetTabTitle("GMLVisualEditor_LivePreviewTitle", Document);

        // Make sure resource gets closed when the tab gets closed.
        //  But if UpdateLivePreview is called on an existing tab, then the plugin does not need to be initialised again,
        //  and OnDestroyed will not need to be set again (should prevent it from getting set more than once anyway).
        m_previewTab.OnDestroyed.Remove(ClosePlugin);
        m_previewTab.OnDestroyed.DoEveryTime(ClosePlugin);
    }

    [PluginFunction("update_dnd_preview", "", "Update live D&D preview", "command", null)]
    public void UpdateLivePreview(ResourceBase _resource, DocumentRef _document, List<DnDNode> _nodes)
    {
        // Only the module's own resource is acted on.
        if (Resource != _resource)
            return;

        SetDocument(_document);

        if (DocumentRef == null)
            return;

        // A null node list is saved as an empty one.
        _nodes ??= new List<DnDNode>();

        DnDManager.SaveDocumentAsync(_nodes, DocumentRef, null,
            eDnDConversionFlags.IncludeDefaultEvents, false);
    }

    [PluginFunction("close_dnd_preview", "", "Update live D&D preview", "command", null)]
    public void CloseLivePreview(ResourceBase _resource)
    {
        // Skipped once disposed, so repeated close requests do nothing.
        if (_resource == Resource && !m_disposed)
            ClosePlugin(null);
    }

    void DocumentClosed(DocumentRef _document)
    {
        ClosePlugin(null);
    }

    void SetDocument(DocumentRef _document)
    {
        // Re-passing the same document is a no-op, which keeps its closed handler from being added
        // twice.
        if (OriginalDocumentRef == _document)
            return;

        if (OriginalDocumentRef != null)
        {
            OriginalDocumentRef.DocumentClosed.Remove(DocumentClosed);
            OriginalDocumentRef = null;
        }

        // A null document tears down the preview: handler and reference released, tab closed.
        if (_document == null)
        {
            if (DocumentRef != null)
            {
                DocumentRef.DocumentUpdated.Remove(DocumentRefUpdated);
                DocumentRef.RemoveThisReference();
            }

            if (m_previewTab != null && !m_previewTab.Destroyed)
            {
                m_previewTab.TabControlGadget.CloseTab(m_previewTab);
                m_previewTab = null;
            }

            return;
        }

        Document = _document.DocumentFile;
        // The preview file sits in a folder named after the source and keeps its extension. For
        // example, "scripts/a.gml" gives "scripts/a/preview.gml".
        PreviewDocument = FileAPIPath.Combine(Path.GetDirectoryName(Document), Path.GetFileNameWithoutExtension(Document),
            "preview" + FileAPIPath.GetExtension(Document));
        OriginalDocumentRef = _document;

        if (OriginalDocumentRef == null)
        {
            ClosePlugin(null);
            return;
        }

        OriginalDocumentRef.DocumentClosed.DoEveryTime(DocumentClosed);

        // The first call creates the preview document and subscribes to its updates; later calls
        // only point it at a new file and keep the subscription.
        if (DocumentRef == null)
        {
            DocumentRef = DocumentRef.Create(PreviewDocument, null);
            DocumentRef.DocumentUpdated.DoEveryTime(DocumentRefUpdated);
        }
        else
            DocumentRef.DocumentFile = PreviewDocument;
    }

    void DocumentRefUpdated(string _contents)
    {
        // The whole text is replaced; nothing happens while there is no tab.
        m_previewTab?.GetDocument().GetDocument().SetText(_contents);
    }

    #endregion

    #region Destroy

    /// <summary>
    /// Runs from tab destruction, source closing and the close command.
    /// </summary>
    void ClosePlugin(GUIBase _gadget)
    {
        if (m_disposed)
            return;

        // Only registered modules announce closure, so a duplicate sharing the resource does not
        // report the live preview as closed.
        if (ActiveModules.Contains(this))
            Command.execute("dnd_preview_closed", Resource);


        PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
    }

    #endregion

    #region IDisposable

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool _alsoManaged)
    {
        if (m_disposed)
            return;

        m_disposed = true;

        // m_disposed is already set, so when SetDocument(null) closes the tab, the ClosePlugin
        // fired by OnDestroyed returns immediately.
        if (_alsoManaged)
        {
            SetDocument(null);
            ActiveModules.Remove(this);
        }
    }

    #endregion
}
