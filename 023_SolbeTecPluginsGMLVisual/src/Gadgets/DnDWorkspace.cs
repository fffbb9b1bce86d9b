/*
 * Hosts an editable canvas of drag-and-drop action nodes for one document and keeps every node
 * window in AllNodes, a depth-first list whose positions are each node's GlobalIndex. Node windows
 * report selection, move, resize, collapse and reorder events back here. The workspace then shifts
 * neighbouring nodes, keeps SelectedNodes sorted and calls SetModified. SetModified marks the
 * resource dirty, may open an undo snapshot and push code, and extends a timer whose elapse saves
 * the layout and broadcasts the document to other workspaces sharing the same DocumentChainRef.
 * Keyboard navigation, toolbox drag and drop, copy/cut/paste, comments and a story list kept
 * index-aligned with AllNodes all work through these same lists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Core.CoreOS.Input;
using SolbeTec.DnD;
using SolbeTec.DnD.Definitions;
using SolbeTec.Graphics;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Gadgets.Documents;
using SolbeTec.GUI.Styles;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Plugins.GMLVisual.Gadgets.Story;
using SolbeTec.Plugins.GMLVisual.Gadgets.Toolbox;
using SolbeTec.Plugins.GMLVisual.Utils;
using SolbeTec.TextEditor;
using SolbeTec.Timers;
using SolbeTec.Core.Utils;
using SolbeTec.User;
using FendaRen;
using rect = SolbeTec.Core.Utils.rect;

namespace SolbeTec.Plugins.GMLVisual.Gadgets
{
    public class DnDWorkspace : PanArea
    {
        /// <summary>
        /// Signature of OnTypeInWorkspace handlers, which receive each character forwarded by
        /// Workspace_OnKeyPressed.
        /// </summary>
        public delegate void TypeEvent(char _ch);

        /// <summary>
        /// Delay handed to the save timer built in ExtendLayoutTimer, whose elapse handler saves
        /// the layout and broadcasts the document.
        /// </summary>
        private const int BROADCAST_WAIT_MS = 300;

        /// <summary>
        /// Edge-trigger flags, one per key, so a held key acts once until it is released: index 0
        /// Left, 1 Up, 2 Right, 3 Down, 4 PageUp, 5 PageDown, as used in
        /// OnProcess_ArrowKeyNavigation.
        /// </summary>
        private bool[] m_consumedArrowKey = new bool[6];

        /// <summary>
        /// Shared by every workspace: one DocumentChainRef per document, created on first use in
        /// InitRootChain and ref-counted on later uses, so workspaces showing the same document
        /// exchange broadcasts through one object.
        /// </summary>
        public static readonly IDictionary<DocumentRef, DocumentChainRef> DocumentChainLookup =
            new Dictionary<DocumentRef, DocumentChainRef>();

        /// <summary>
        /// Action names queued before a toolbox drag or double click; DragEnter previews only the
        /// first entry, Workspace_GhostAddedFromToolbox inserts them all and then replaces this
        /// with an empty array.
        /// </summary>
        public static string[] DragActions = new string[] { };

        /// <summary>
        /// Set when another workspace broadcast a change while this one lacked focus; a later mouse
        /// move over the workspace area in the active window, or ReloadDocument, reloads the
        /// document and clears it.
        /// </summary>
        internal bool HasPendingUpdate;

        /// <summary>
        /// Loaded only for read-only documents, where Workspace_OnPostRender draws the live-preview
        /// label with it.
        /// </summary>
        private FontTTF m_font;
        /// <summary>
        /// While true, SetModified returns early; bulk removals and reorders set it so each
        /// RemoveGadget or AddChildGadget call does not save on its own, then call SetModified once
        /// at the end.
        /// </summary>
        private bool m_ignoreModified;
        /// <summary>
        /// Created lazily by ExtendLayoutTimer; its Tag holds whether the pending save should also
        /// finalize an undo step.
        /// </summary>
        private EvdaRenTimer m_saveTimerInputDelay;

        /// <summary>
        /// Set by InitDocumentReference; SetModified, BroadcastDocument, DoSaveLayout and every
        /// node creation read the document and undo state through it.
        /// </summary>
        public DocumentChainRef ChainRef;
        private readonly DnDModule m_module;

        private readonly DnDWorkspaceGrid m_grid;

        /// <summary>
        /// Non-null only while a rectangle selection is in progress; mouse down creates it, mouse
        /// move updates its end point, and mouse up or releasing Select Range drops it.
        /// </summary>
        internal SelectionRectangle m_selectionRectangle;
        /// <summary>
        /// Ghosts of the nodes being reordered; Node_BeginReorder creates the list, and the
        /// AddChildGadget and RemoveGadget overrides add and drop ghosts only while it is non-null.
        /// </summary>
        private IList<DnDNodeReorderGhost> m_reorderGhosts;
        /// <summary>
        /// Preview ghost for a node dragged in from the toolbox, present from DragEnter until
        /// DragLeave or its insertion.
        /// </summary>
        private DnDNodeReorderGhost m_dragActionGhost;

        /// <summary>
        /// Anchor for range selection in NodeMouseDown; set when a node becomes selected and
        /// cleared when that same node is deselected.
        /// </summary>
        private DnDNodeWindow LastSelected;

        /// <summary>
        /// Confirmation opened by ShowDeleteDialog, cleared when that dialog is destroyed and
        /// closed in Destroy.
        /// </summary>
        private ConfirmDialog m_deleteDialog;

        /// <summary>
        /// Line-strip builder for comment links, created on the first render and freed in Destroy.
        /// </summary>
        private PrimitiveBuilder<VertexFormatXYC> m_commentChain;

        /// <summary>
        /// Static, so nodes copied in one workspace can be pasted into another; it holds the
        /// original node windows, and PasteNodes makes fresh copies through CopyNode on every
        /// paste.
        /// </summary>
        private static IList<DnDNodeWindow> m_copyBuffer;

        /// <summary>
        /// Set when a left press lands on an already selected node, so the selection change waits
        /// for NodeMouseUp and is skipped if the press became a drag.
        /// </summary>
        private bool m_selectOnMouseUp;

        /// <summary>
        /// Kept so Destroy can unsubscribe the per-frame keyboard handler from
        /// WindowManager.OnProcess.
        /// </summary>
        private SystemWeakEventRegistration<ProcessEvent> m_registration_OnProcess_ArrowKeyNavigation;

        private IList<GUIBase> m_loadingUI;

        /// <summary>
        /// Updated whenever a workspace gains focus.
        /// </summary>
        public static DnDWorkspace LastActiveWorkspace { get; set; }

        /// <summary>
        /// Kept ordered by GlobalIndex, since Node_SelectedChange replaces it with a sorted copy on
        /// every change, so Last() is the lowest selected node in the tree rather than the most
        /// recently clicked one.
        /// </summary>
        public IList<DnDNodeWindow> SelectedNodes { get; private set; }

        /// <summary>
        /// Visible content rectangle in child-space coordinates, refreshed on render, scroll and
        /// zoom by UpdateChildSpaceArea.
        /// </summary>
        public rect ChildSpaceArea { get; private set; }

        /// <summary>
        /// Created in InitRootChain; top-level nodes live in it and nested nodes live in the
        /// NodeChain of their owner window.
        /// </summary>
        public DnDNodeChain RootChain { get; private set; }

        public bool HasCopyBuffer => m_copyBuffer != null && m_copyBuffer.Any();

        /// <summary>
        /// Read from the document on each access, but the constructor checks it once, so the
        /// live-preview label and its font exist only if the document was read-only when the
        /// workspace was built.
        /// </summary>
        public bool ReadOnly => m_module.Document.IsReadOnly;

        /// <summary>
        /// Vertical gap added below each node by GetHeightOf, GetHeightAt and GetBottom, and the
        /// size of the starting leftward pan.
        /// </summary>
        [CSS(
            "node_distance",
            "the minimum distance between nodes")]
        public GUIMeasurement NodeDistance { get; set; }

        [CSS(
            "selection_rect_color",
            "the color of the selection rectangle")]
        public Colour SelectionRectColor { get; set; }

        [CSS(
            "chain_color_root",
            "the root chain color")]
        public Colour RootChainColor { get; set; }

        [CSS(
            "chain_color_comment",
            "the comment chain color")]
        public Colour CommentChainColor { get; set; }

        [CSS(
            "chain_color_true",
            "the true chain color when in the chain of a condition that evaluated to true")]
        public Colour TrueChainColor { get; set; }

        [CSS(
            "chain_color_false",
            "the false chain color when in the chain of a condition that evaluated to false")]
        public Colour FalseChainColor { get; set; }

        [CSS(
            "min_node_width",
            "the minimum width of a node")]
        public GUIMeasurement NodeMinWidth { get; set; }

        //all nodes that are children (sub-children included) of the root chain node
        public readonly IList<DnDNodeWindow> AllNodes = new List<DnDNodeWindow>(32);

        //all comments that are currently in the workspace
        public readonly IList<DnDComment> AllComments = new List<DnDComment>(8);

        /// <summary>
        /// Wires every input, drag, render and focus handler, registers for per-frame keyboard
        /// polling and preference changes, then sets the starting pan. m_module is assigned before
        /// ReadOnly is read because ReadOnly goes through m_module.Document. ChainRef and RootChain
        /// stay null until InitDocumentReference is called separately.
        /// </summary>
        public DnDWorkspace(DnDModule _module, DnDWorkspaceGrid _grid)
        {
            Type = "dnd_workspace";
            StyleName = Type;

            m_module = _module;
            Owner = _module;

            m_grid = _grid;

            UseRenderTarget = true;

            SelectedNodes = new List<DnDNodeWindow>();

            DragReceiveEvents = true;

            OnClientRender.DoEveryTime(Workspace_OnClientRender);
            OnPostClientRender.DoEveryTime(Workspace_OnPostClientRender);
            if (ReadOnly)
            {
                m_font = FontManager.GetFont(IDE.DefaultFont, IDE.DefaultFontSize, IDE.DefaultFontStyle,
                    IDE.DefaultFontStyleAA, IDE.DefaultFontStyleName);
                OnPostRender.DoEveryTime(Workspace_OnPostRender);
            }

            OnMouseDown.DoEveryTime(Workspace_OnMouseDown);
            OnMouseUp.DoEveryTime(Workspace_OnMouseUp);
            OnMouseMove.DoEveryTime(Workspace_OnMouseMove);
            OnScroll.DoEveryTime(Workspace_OnScroll);
            OnZoomFinished.DoEveryTime(Workspace_OnZoomFinished);
            OnKeyPressed.DoEveryTime(Workspace_OnKeyPressed);

            OnWillAcceptDragGadget.DoEveryTime(Workspace_AcceptDragAction);
            OnPreviewDropTarget.DoEveryTime(Workspace_EnsureDropTarget);
            OnDragEnter.DoEveryTime(Workspace_DragEnter);
            OnDragLeave.DoEveryTime(Workspace_DragLeave);
            OnGadgetDropped.DoEveryTime(Workspace_OnGadgetDropped);

            OnFocus.DoEveryTime(Workspace_OnFocus);

            m_registration_OnProcess_ArrowKeyNavigation =
                WindowManager.OnProcess.DoEveryTime(OnProcess_ArrowKeyNavigation);

            DnDModule.OnPreferencesChanged.DoEveryTime(Workspace_OnPreferencesChanged);

            // Starts panned left by one node distance, so a NodeDistance of 16 pixels gives a Pan
            // of (-16, 0).
            Pan = new point(-NodeDistance.ToPixels(this), 0f);
            UpdateChildSpaceArea();
            // Requests one render after the first layout pass, when sizes are known.
            OnPostLayoutUpdate.DoOnce((c, n, x) => { RequireRender = true; });
        }

        //finds the first DnDNodeWindow with a UniqueHash of nodeHash that holds a gadget of type T
        //returns the node window and the found gadget
        public (GUIBase, T) FindDndGadget<T>(string nodeHash) where T : IDnDGadgetBase
        {
            // Every window whose node has the matching hash is tried in turn, and one that yields
            // no T does not end the search.
            foreach (DnDNodeWindow window in AllNodes)
            {
                if (window.Node.UniqueHash != nodeHash)
                {
                    continue;
                }

                T target = window.Node.FindDndGadget<T>(null);
                if (target != null)
                {
                    return (window, target);
                }
            }

            // With no match both tuple items are defaults, so callers must check the first item
            // for null.
            return default;
        }

        private void Workspace_OnPreferencesChanged(DnDModule.DnDPreferences _prefs)
        {
            // Preference values such as chain softness are read while rendering, so a fresh render
            // is enough to apply them.
            RequireRender = true;
        }

        /// <summary>
        /// Polled every frame instead of driven by key events, so each key is edge-detected through
        /// m_consumedArrowKey: the action runs on the first frame the key is down, and the flag
        /// blocks repeats until a frame sees the key up. An action needs a selection,
        /// Workspace_AllowInput and IsWorkspaceActive; when these fail the key is still marked
        /// consumed.
        /// </summary>
        private void OnProcess_ArrowKeyNavigation(TimeSpan _delta)
        {
            if (KeyboardManager.IsKeyDown(Key.PageUp))
            {
                if (!m_consumedArrowKey[4])
                {
                    if (SelectedNodes.Any() && Workspace_AllowInput() && IsWorkspaceActive())
                    {
                        // PageUp steps back five times without chain skipping, so it walks five
                        // entries of AllNodes including nested ones; steps past index 0 change
                        // nothing.
                        int cooldown = 5;
                        while (cooldown-- > 0)
                        {
                            Navigation_GoToPrevious(false);
                        }
                    }

                    m_consumedArrowKey[4] = true;
                }
            }
            else
            {
                m_consumedArrowKey[4] = false;
            }

            if (KeyboardManager.IsKeyDown(Key.PageDown))
            {
                if (!m_consumedArrowKey[5])
                {
                    if (SelectedNodes.Any() && Workspace_AllowInput() && IsWorkspaceActive())
                    {
                        // PageDown walks five entries forward the same way; steps past the last
                        // node change nothing.
                        int cooldown = 5;
                        while (cooldown-- > 0)
                        {
                            Navigation_GoToNext(false);
                        }
                    }

                    m_consumedArrowKey[5] = true;
                }
            }
            else
            {
                m_consumedArrowKey[5] = false;
            }

            if (KeyboardManager.IsKeyDown(Key.Up))
            {
                if (!m_consumedArrowKey[1])
                {
                    if (SelectedNodes.Any() && Workspace_AllowInput() && IsWorkspaceActive())
                    {
                        // Up skips over nested children of the previous sibling, landing on the
                        // sibling itself.
                        Navigation_GoToPrevious(true);
                    }

                    m_consumedArrowKey[1] = true;
                }
            }
            else
            {
                m_consumedArrowKey[1] = false;
            }

            if (KeyboardManager.IsKeyDown(Key.Down))
            {
                if (!m_consumedArrowKey[3])
                {
                    if (SelectedNodes.Any() && Workspace_AllowInput() && IsWorkspaceActive())
                    {
                        Navigation_GoToNext(true);
                    }

                    m_consumedArrowKey[3] = true;
                }
            }
            else
            {
                m_consumedArrowKey[3] = false;
            }

            //process child navigation
            if (KeyboardManager.IsKeyDown(Key.Left))
            {
                if (!m_consumedArrowKey[0])
                {
                    if (SelectedNodes.Any() && Workspace_AllowInput() && IsWorkspaceActive())
                    {
                        // Last() is the selected node with the highest GlobalIndex, because
                        // SelectedNodes is kept sorted.
                        DnDNodeWindow selectedNode = SelectedNodes.Last();
                        //if this node is part of a chain, go back to the parent first
                        if (selectedNode.ParentChain != RootChain)
                        {
                            DeselectAllNodes();
                            // A nested node moves to the window that owns its chain, one level up.
                            PanToNode(selectedNode.ParentChain.OwnerWindow, false);
                            selectedNode.ParentChain.OwnerWindow.IsSelected = true;
                        }
                        else
                        {
                            Navigation_GoToPrevious(true);
                        }
                    }

                    m_consumedArrowKey[0] = true;
                }
            }
            else
            {
                m_consumedArrowKey[0] = false;
            }

            if (KeyboardManager.IsKeyDown(Key.Right))
            {
                if (!m_consumedArrowKey[2])
                {
                    if (SelectedNodes.Any() && Workspace_AllowInput() && IsWorkspaceActive())
                    {
                        // As with Left, this acts on the lowest selected node in the tree.
                        DnDNodeWindow selectedNode = SelectedNodes.Last();

                        //if selected action has nested actions
                        if (selectedNode.HasChain && selectedNode.NodeChain.Nodes.Any())
                        {
                            //always go to the first child
                            DeselectAllNodes();
                            PanToNode(selectedNode.NodeChain.Nodes[0], false);
                            selectedNode.NodeChain.Nodes[0].IsSelected = true;
                        }
                        else
                        {
                            //always go to the next node if selection has no children
                            Navigation_GoToNext(true);
                        }
                    }

                    m_consumedArrowKey[2] = true;
                }
            }
            else
            {
                m_consumedArrowKey[2] = false;
            }
        }

        private bool Workspace_AllowInput()
        {
            // Navigation keys belong to the workspace only when no input-style gadget, document
            // viewer or text editor input source is active, except that a story entry, or a gadget
            // directly inside the story, always allows them. The active gadget must then be this
            // workspace, the module tab or inside one of them. A null active gadget passes the
            // first test but fails the ancestor walk, so the result is false.
            WindowManager windowManager = m_module.Package.WindowManager;

            GUIBase activeGadget = windowManager.ActiveGadget;

            bool allow_input = (!(activeGadget is IInputGadget) && !(activeGadget is IDocumentViewer));

            if (activeGadget != null && activeGadget == TextEditorManager.GetInputSource())
            {
                allow_input = false;
            }

            if (activeGadget is DnDStoryEntry || activeGadget?.parent is DnDStory)
            {
                allow_input = true;
            }

            if (allow_input)
            {
                for (GUIBase g = activeGadget; g != null; g = g.parent)
                {
                    if (g == this ||
                        g == m_module.TabItem) // to support long pressing navigation for our tabs on mobile..
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private bool IsWorkspaceActive()
        {
            // True only when the module tab has focus and the window holding this workspace is the
            // window manager's active window.
            if (m_module.TabItem == null || !m_module.TabItem.HasFocus)
            {
                return false;
            }

            GUIBase parentWindow = GetParentWindow();
            return m_module.Package.WindowManager.ActiveWindow == parentWindow;
        }

        //play "jump" to the node one node before in the tree
        private void Navigation_GoToPrevious(bool _skipChain)
        {
            DnDNodeWindow selectedNode = SelectedNodes.Last();
            // GlobalIndex is the position in AllNodes, so one less is the previous node in
            // depth-first order, which may be the last nested child of the previous sibling.
            int newSelectedIndex = selectedNode.GlobalIndex - 1;

            if (0 > newSelectedIndex)
            {
                return;
            }

            // With skipping, a step back from a node whose previous sibling has nested children
            // lands on that sibling. Example: root [A, B with children b1 b2, C] gives AllNodes A
            // 0, B 1, b1 2, b2 3, C 4; from C index 3 is b2, whose chain differs, so the target
            // becomes Nodes[1], B at 1. A first-in-chain node (ChainIndex 0) goes to index minus
            // one, which is its owner.
            if (_skipChain &&
                selectedNode.ChainIndex != 0 && // if was not the first action in the current chain,
                selectedNode.ParentChain !=
                AllNodes[
                    newSelectedIndex]
                    .ParentChain) //AND if the new position is not the same as we currently have
            {
                newSelectedIndex =
                    selectedNode.ParentChain
                        .Nodes[selectedNode.ChainIndex - 1].GlobalIndex; // go to previous node in our current chain
            }

            // Clearing first leaves the target as the only selected node after it is selected.
            DeselectAllNodes();
            PanToNode(AllNodes[newSelectedIndex], false);
            AllNodes[newSelectedIndex].IsSelected = true;
        }

        //play "jump" to the node under this one in the tree
        private void Navigation_GoToNext(bool _skipChain)
        {
            DnDNodeWindow selectedNode = SelectedNodes.Last();

            int idxCurrent = selectedNode.GlobalIndex;
            int idxNext;

            //don't allow nested:
            //if selected action has nested actions & skip chain
            if (_skipChain && selectedNode.HasChain &&
                selectedNode.NodeChain.Nodes.Any())
            {
                // With skipping and nested children present, the target is one past the node
                // RootChain.GetLastNode returns for the selection; in the example above, when that
                // call yields b2 at 3, B steps to C at 4. Without skipping it is simply the next
                // entry, possibly the first child.
                idxNext = RootChain.GetLastNode(selectedNode).GlobalIndex + 1;
            }
            else
            {
                idxNext = idxCurrent + 1;
            }

            // Past the last node nothing changes and the current selection stays.
            if (AllNodes.Count <= idxNext)
            {
                return;
            }

            DeselectAllNodes();
            PanToNode(AllNodes[idxNext], false);
            AllNodes[idxNext].IsSelected = true;
        }

        public void InitDocumentReference()
        {
            // Must run before anything reads ChainRef; it also creates RootChain.
            ChainRef = InitRootChain();
        }

        public void BroadcastDocument(bool _makeUndo)
        {
            // With _makeUndo, the stored document layout is loaded and given to the undo calls: an
            // undo is started if none is open, then finalized for this module, so a change with no
            // earlier StartUndo still records an undo entry.
            if (_makeUndo)
            {
                DnDManager.LoadDocumentLayout(ChainRef.Document, (_xmldoc) =>
                {
                    if (!ChainRef.UndoStarted)
                    {
                        ChainRef.StartUndo(_xmldoc);
                    }

                    ChainRef.FinalizeUndo(m_module, _xmldoc);
                });
            }

            // Passing this workspace lets ReceiveDocumentBroadcast in the sender skip its own
            // broadcast.
            ChainRef.Broadcast(this);
        }

        public void VerifyLayoutValidity()
        {
            // Walks AllNodes in depth-first order, comparing each node's lower edge plus gap
            // (GetHeightOf) with that of the node before it; if any node ends higher than its
            // predecessor the module layout is reset. Example with a 16 pixel gap: top 100 and
            // height 40 give 156; a following node at top 50 and height 40 gives 106, which is
            // smaller, so the reset happens. Fewer than two nodes never reset.
            DnDNodeWindow prev = null;
            bool invalid = false;
            foreach (DnDNodeWindow win in AllNodes)
            {
                if (prev == null)
                {
                    prev = win;
                }
                else
                {
                    float height = GetHeightOf(prev);
                    if (GetHeightOf(win) < height)
                    {
                        invalid = true;
                        break;
                    }

                    prev = win;
                }
            }

            if (invalid)
            {
                DnDModule.ResetLayout(m_module);
            }
        }

        private DocumentChainRef InitRootChain()
        {
            // Every workspace on the same document reuses one DocumentChainRef: the first creates
            // and registers it, later ones raise its ref count. Each workspace subscribes its own
            // ReceiveDocumentBroadcast, which Destroy removes again.
            RootChain = new DnDNodeChain(m_module);

            DocumentChainRef docChainRef;

            if (DocumentChainLookup.TryGetValue(m_module.Document, out docChainRef))
            {
                docChainRef.IncRefCount();
            }
            else
            {
                docChainRef = new DocumentChainRef(m_module.Document);
                DocumentChainLookup.Add(m_module.Document, docChainRef);
            }

            docChainRef.OnDocumentBroadcast.DoEveryTime(ReceiveDocumentBroadcast);
            return docChainRef;
        }

        private void ReceiveDocumentBroadcast(DnDWorkspace _workspace)
        {
            // The sender itself and a module still loading or closing ignore the broadcast.
            if (_workspace == this || m_module.IsLoading || m_module.IsClosing)
            {
                return;
            }

            // An unfocused workspace only flags the update and reloads later; a focused one
            // reloads the grid from the shared document at once.
            if (!HasFocus)
            {
                HasPendingUpdate = true;
                return;
            }

            m_grid.Load(ChainRef.Document, true, false, null);
        }

        internal void ReloadDocument()
        {
            // Applies a deferred broadcast on request, with the same grid load the focused path of
            // ReceiveDocumentBroadcast uses.
            HasPendingUpdate = false;
            m_grid.Load(ChainRef.Document, true, false, null);
        }

        private void Workspace_OnFocus(bool _focus)
        {
            // Gaining focus points the undo manager at this module and records this workspace as
            // LastActiveWorkspace; losing focus changes neither.
            if (_focus)
            {
                UndoManager.SetContext(m_module);
                LastActiveWorkspace = this;
            }
        }

        private void Workspace_DragLeave(List<GUIBase> _draggadgets, float _mousex, float _mousey)
        {
            if (ReadOnly)
            {
                return;
            }

            // Destroys the toolbox preview when a drag leaves; DragEnter builds a new one if the
            // drag returns.
            if (m_dragActionGhost == null)
            {
                return;
            }

            m_dragActionGhost.Destroy();
            m_dragActionGhost = null;
        }

        private void Workspace_DragEnter(List<GUIBase> _draggadgets, float _mousex, float _mousey)
        {
            // Builds a preview for the first queued toolbox action only: a node window placed at
            // the cursor, wired so its completed reorder runs Workspace_GhostAddedFromToolbox. The
            // ghost needs the window's layout, so a one-shot handler waits for the first updated
            // layout pass, adds the ghost and removes itself; DirtyLayout and UpdateLayout then
            // force that pass.
            if (m_module.IsLoading || ReadOnly)
            {
                return;
            }

            if (DragActions == null || DragActions.Length == 0)
            {
                return;
            }

            if (!DnDNode.CreateNew(DragActions[0], ChainRef.Document,
                out DnDNode node))
            {
                return;
            }

            DnDNodeWindow window = new DnDNodeWindow(node, m_module);
            window.OnNodeCompleteReorder.DoEveryTime(Workspace_GhostAddedFromToolbox);
            // Screen coordinates go to relative, then to child space, so the preview lands under
            // the cursor at any pan and zoom.
            Layout.ConvertScreenPositionToRelative(_mousex, _mousey, out _mousex, out _mousey);
            Layout.ConvertRelativePositionToChildSpace(_mousex, _mousey, out _mousex, out _mousey);
            window.Left = new GUIMeasurement(_mousex, eGUIMeasurementMode.Pixels);
            window.Top = new GUIMeasurement(_mousey, eGUIMeasurementMode.Pixels);

            // The handler refers to its own variable so it can unsubscribe itself, and C# does not
            // let a lambda use a local inside that local's own initializer, so the variable is
            // declared first.
            LayoutUpdateEvent createGhost = null;
            createGhost = (_updated, _cont, _clip) =>
            {
                // Layout passes that changed nothing keep the handler waiting.
                if (!_updated)
                {
                    return;
                }

                m_dragActionGhost = new DnDNodeReorderGhost(m_module, window, true);
                AddChildGadget(m_dragActionGhost, -1);
                window.OnPostLayoutUpdate.Remove(createGhost);
            };
            window.OnPostLayoutUpdate.DoEveryTime(createGhost);
            window.DirtyLayout();
            window.UpdateLayout();
        }

        private void Workspace_GhostAddedFromToolbox(DnDNodeWindow _window, object[] _args)
        {
            if (m_module.IsLoading || ReadOnly)
            {
                return;
            }

            // The three branches pick where the queued actions go; afterwards each name is
            // recorded as recently used for the module's mode, and DragActions is emptied so a
            // later drag or drop cannot insert the same actions again.
            if (DragActions != null && DragActions.Length != 0)
            {
                //user either dragged action onto the workspace (dragcontainer)...
                if (m_dragActionGhost != null)
                {
                    InsertDraggedAction(_args);
                    m_dragActionGhost.Destroy();
                    m_dragActionGhost = null;
                }
                //... or double clicked an entry in the toolbox
                else if (_args != null && _args.Length >= 4)
                {
                    // _args[3] is cast to point; any other value becomes null and the actions are
                    // appended without a position.
                    AppendActionsByQualifier(_args[3] as point, DragActions);
                }
                else //... or a direct drop into the workspace that did not happen over a window/node (empty space)
                {
                    AppendActionsByQualifier(null, DragActions);
                }

                foreach (string el in DragActions)
                {
                    DnDToolbox.AddRecentlyUsed(m_module.Mode, el);
                }

                DragActions = new string[] { };
                RequireRender = true;
            }
        }

        //handles the drag & drop events initiated by the GUI-Action
        private void InsertDraggedAction(object[] _args)
        {
            // nothing to insert without a target chain, index, drop zone and position
            if (_args == null || _args.Length < 4)
            {
                return;
            }

            // _args carries the target chain, the chain index, the drop zone and a point, in that
            // order.
            DnDNodeChain selectedNodeChain = _args[0] as DnDNodeChain;
            //just being cautious here: in case we're dragging into an empty canvas and casting fails
            if (selectedNodeChain == null)
            {
                AppendActionsByQualifier(_args[3] as point, DragActions);
                return;
            }

            //if we have a casting success, we can figure out which node we should insert our node around and on which node chain we should do this
            int chainIndex;
            // Index and zone are parsed from their string forms, so boxed numbers and enum values
            // are both accepted; an unparsable or negative index drops the insertion silently.
            if (!int.TryParse(_args[1].ToString(), out chainIndex) || chainIndex < 0)
            {
                return;
            }

            eDropZone dropZone;
            if (!Enum.TryParse(_args[2].ToString(), out dropZone))
            {
                return;
            }

            // Below means after the target node, so dropping below the node at chain index 2
            // inserts at 3.
            if (dropZone == eDropZone.Below)
            {
                chainIndex++;
            }

            DnDNodeWindow toSelect = null;
            foreach (string item in DragActions)
            {
                DnDNode node;
                if (DnDNode.CreateNew(item, ChainRef.Document, out node))
                {
                    // Each action is checked against the node now at the insertion index, as if
                    // placed above it; an invalid one shows an error dialog and is skipped while
                    // the remaining actions still go in. At the end of a chain there is no node to
                    // check against, so the action is inserted.
                    if (selectedNodeChain.Nodes.Count > chainIndex &&
                        !DnDHelper.IsValidInsertion(null, node.ActionType,
                            selectedNodeChain.Nodes[chainIndex],
                            eDropZone.Above))
                    {
                        ConfirmDialog.ShowDialog("ErrorDialog", null,
                            "GMLVisual_Message_InvalidSyntaxInsertion",
                            "GMLVisual_Message_InvalidSyntaxInsertionTitle", null, true,
                            -1, new string[] { Language.GetString(node.Name) });
                    }
                    else
                    {
                        toSelect = new DnDNodeWindow(node, m_module);
                        selectedNodeChain.AddNode(toSelect, chainIndex, (dropZone == eDropZone.Above));
                    }
                }
            }

            // Only the last inserted window is selected, panned to and given text input focus, and
            // the view centers on it only when it is the only node.
            if (toSelect != null)
            {
                DeselectAllNodes();
                toSelect.IsSelected = true;
                PanToNode(toSelect, AllNodes.Count == 1);
                toSelect.Node.SetTextInputFocus(m_module.Package.WindowManager);
            }
        }

        private GUIBase Workspace_EnsureDropTarget(List<GUIBase> _draggadgets, float _mousex, float _mousey)
        {
            // Claims the drop when every dragged gadget is a toolbox category entry; otherwise
            // null leaves the choice of target alone. An empty drag list counts as matching,
            // because All is true for no elements.
            if (!_draggadgets.All(_g => _g is DnDCategoryRenderer))
            {
                return null;
            }

            return this;
        }

        private bool Workspace_AcceptDragAction(List<GUIBase> _draggadgets, float _mousex, float _mousey)
        {
            // Refuses drags while loading or read-only, then applies the same every-gadget test as
            // Workspace_EnsureDropTarget.
            if (m_module.IsLoading || ReadOnly)
            {
                return false;
            }

            return _draggadgets.All(_g => _g is DnDCategoryRenderer);
        }

        private void Workspace_OnGadgetDropped(List<GUIBase> _draggadgets, float _mousex, float _mousey)
        {
            // The ghost's own EndOperation decides the outcome; the preview window wired in
            // DragEnter reports completion through OnNodeCompleteReorder to
            // Workspace_GhostAddedFromToolbox.
            if (m_dragActionGhost != null)
            {
                m_dragActionGhost.EndOperation(false);
            }
        }

        //adds action to the end of the root chain
        private void AppendActionsByQualifier(point _point, params string[] _actions)
        {
            if (m_module.IsLoading)
            {
                return;
            }

            DnDNodeWindow lastNodeWindow = null;
            foreach (string item in _actions)
            {
                if (DnDNode.CreateNew(item, ChainRef.Document, out DnDNode node))
                {
                    // The point is used only while the workspace is empty, so just the first node
                    // dropped into an empty workspace is placed there; later ones get null and
                    // follow the chain. Validation stays on, so an invalid action may show the
                    // syntax dialog and be skipped, leaving lastNodeWindow at the previous
                    // success.
                    lastNodeWindow = AddNewNodeToRoot(node,
                        AllNodes.Count == 0 ? _point : null, false);
                }
            }

            if (lastNodeWindow != null)
            {
                DeselectAllNodes();
                lastNodeWindow.IsSelected = true;
                // Centering applies only when the new node is the only node; otherwise the view
                // scrolls just enough to show it.
                PanToNode(lastNodeWindow, AllNodes.Count == 1);
                lastNodeWindow.Node.SetTextInputFocus(m_module.Package.WindowManager);
            }
        }

        //adds action after the last selected action
        public void AppendActionAtSelected(params string[] _actions)
        {
            if (m_module.IsLoading)
            {
                return;
            }

            // With a selection, new nodes go into the chain of the lowest selected node right
            // after it; without one the root chain gets index -1.
            DnDNodeChain targetChain = SelectedNodes.Any() ? SelectedNodes.Last().ParentChain : RootChain;
            int targetNodeIndex = SelectedNodes.Any() ? SelectedNodes.Last().ChainIndex + 1 : -1;
            DnDNodeWindow lastAddedNode = null;

            foreach (string item in _actions)
            {
                if (DnDNode.CreateNew(item, ChainRef.Document, out DnDNode node))
                {
                    lastAddedNode = new DnDNodeWindow(node, m_module);
                    // The post-increment keeps several actions in their given order after the
                    // selection: a selection at chain index 4 puts the first new node at 5 and the
                    // next at 6.
                    targetChain.AddNode(lastAddedNode, targetNodeIndex++, false);
                    DnDToolbox.AddRecentlyUsed(m_module.Mode, item);
                }
            }

            if (lastAddedNode != null)
            {
                DeselectAllNodes();
                lastAddedNode.IsSelected = true;
                PanToNode(lastAddedNode, AllNodes.Count == 1);
                lastAddedNode.Node.SetTextInputFocus(m_module.Package.WindowManager);
            }
        }

        internal void Workspace_OnKeyPressed(char _key)
        {
            // Typed characters reach the rest of the editor only through OnTypeInWorkspace, and
            // with no listener they are dropped.
            if (OnTypeInWorkspace.HasListeners)
            {
                OnTypeInWorkspace.Throw(_key);
            }
        }

        public WeakEventStruct<TypeEvent> OnTypeInWorkspace = new WeakEventStruct<TypeEvent>();

        public DnDNodeWindow AddNewNodeToRoot(DnDNode _node, point _point = null, bool _panTo = false,
            bool _validate = true)
        {
            // Appends to the end of the root chain after checking the action may follow the
            // current last root node. ShowInvalidSyntaxError returns true only when it shows a
            // dialog, so outside loading an invalid node is refused with null, while during
            // loading it is still added and the error is only logged.
            if (_validate && !DnDHelper.IsValidInsertion(null, _node.ActionType, RootChain.Nodes.LastOrDefault(),
                eDropZone.Below) && ShowInvalidSyntaxError(_node))
            {
                return null;
            }

            DnDNodeWindow window = new DnDNodeWindow(_node, m_module);
            RootChain.AddNode(window, -1, false);

            // Builds windows for any child nodes the node already carries.
            LoadNode(window);

            // A point sets an absolute position and skips selection; only without one does _panTo
            // select and reveal the window.
            if (_point != null)
            {
                window.Left = new GUIMeasurement(_point.x, eGUIMeasurementMode.Pixels);
                window.Top = new GUIMeasurement(_point.y, eGUIMeasurementMode.Pixels);
            }
            else if (_panTo)
            {
                DeselectAllNodes();
                window.IsSelected = true;
                PanToNode(window, AllNodes.Count == 1);
            }

            RequireRender = true;
            return window;
        }

        public bool ShowInvalidSyntaxError(DnDNode _node)
        {
            // The return value says whether to refuse the insertion: interactive use shows a
            // dialog and returns true, while during loading the message, including the document
            // file, goes to the studio console and the log, and false lets loading keep the node.
            if (!m_module.IsLoading)
            {
                ConfirmDialog.ShowDialog("ErrorDialog", null,
                    "GMLVisual_Message_InvalidSyntaxInsertion",
                    "GMLVisual_Message_InvalidSyntaxInsertionTitle", null, true,
                    -1, new string[] {Language.GetString(_node.Name)});
                return true;
            }
            else
            {
                string nodeType = Language.GetString("GMLVisual_Message_Error_Prefix");
                string error =
                    Language.GetString(
                        "GMLVisual_Message_InvalidSyntaxError",
                        Language.GetString(_node.Name));
                error = $"Drag and Drop {nodeType} {error} (in {m_module.Document.DocumentFile})";
                StudioConsole.WriteLine(error);
                Log.WriteLine(eLog.Info, error);
            }

            return false;
        }

        public void CopySelectedNodes()
        {
            // Stores only top-level selected windows, leaving out any that sit inside another
            // selected window's chain.
            m_copyBuffer = new List<DnDNodeWindow>();
            foreach (DnDNodeWindow node in GetTopLevelNodeWindows(SelectedNodes))
            {
                m_copyBuffer.Add(node);
            }
        }

        public void CutSelectedNodes()
        {
            m_copyBuffer = new List<DnDNodeWindow>();
            // Same filtering as copy, over a snapshot list, then each window leaves its parent
            // chain; the windows stay alive because the buffer still uses them as the source for
            // PasteNodes. Focus returns to the workspace afterwards.
            foreach (DnDNodeWindow node in GetTopLevelNodeWindows(SelectedNodes).ToList())
            {
                m_copyBuffer.Add(node);
                node.ParentChain.RemoveNode(node);
            }

            m_module.Package.WindowManager.SetFocus(this);
        }

        public void ClearWorkspace(bool _setModified = false)
        {
            // m_ignoreModified mutes the SetModified call each removal would make; one SetModified
            // runs at the end only when _setModified asks for it.
            m_ignoreModified = true;
            // A copy is iterated because RemoveNode changes RootChain.Nodes.
            foreach (DnDNodeWindow window in RootChain.Nodes.ToList())
            {
                RootChain.RemoveNode(window);
                window.Destroy();
            }

            if (m_reorderGhosts != null)
            {
                foreach (DnDNodeReorderGhost ghost in m_reorderGhosts)
                {
                    RemoveGadget(ghost);
                    ghost.Destroy();
                }

                m_reorderGhosts = null;
            }

            if (m_dragActionGhost != null)
            {
                RemoveGadget(m_dragActionGhost);
                m_dragActionGhost.Destroy();
            }

            m_ignoreModified = false;

            if (_setModified)
            {
                SetModified(true, true);
            }
        }

        public void RemoveSelected()
        {
            // Nothing is removed until the user confirms with OK.
            ShowDeleteDialog(() =>
            {
                m_ignoreModified = true;
                // An array copy is iterated because RemoveGadget also removes each window from
                // SelectedNodes.
                foreach (DnDNodeWindow window in SelectedNodes.ToArray())
                {
                    window.ParentChain?.RemoveNode(window);
                    window.Destroy();
                }

                m_ignoreModified = false;

                // One save with undo and code output covers the whole batch.
                SetModified(true, true);
                m_module.Package.WindowManager.SetFocus(this);
            });
        }

        public DnDComment AddComment(DnDNodeWindow _owner = null)
        {
            DnDComment comment;

            // create new comment from ownerwindow
            if (_owner != null)
            {
                // An existing comment is returned instead of making a second one for the same
                // window.
                if (_owner.Comment != null)
                {
                    return _owner.Comment;
                }

                comment = new DnDComment(m_module);
                // A comment built for an owner window starts with the text stored on its node.
                comment.Text = _owner.Node.Comment;
                comment.MakeSingleNodeComment(_owner);
            }
            else
            {
                // Without an owner the selection decides; with nothing selected there is nothing
                // to comment and null is returned.
                if (SelectedNodes == null || SelectedNodes.Count == 0)
                {
                    return null;
                }

                if (SelectedNodes.Count > 1)
                {
                    // Several selected nodes share one comment; a comment reported as new is
                    // returned at once without the single-node handling below.
                    comment = DnDComment.CreateOrEditMultiNodeComment(m_module, SelectedNodes, out bool exists);
                    if (!exists)
                    {
                        return comment;
                    }
                }
                else
                {
                    if (SelectedNodes[0].Comment != null)
                    {
                        return SelectedNodes[0].Comment;
                    }

                    // else create a new comment
                    comment = new DnDComment(m_module);

                    comment.MakeSingleNodeComment(SelectedNodes[0]);
                }
            }

            // only a single node comment is added to the workspace here
            if (comment.Node != null)
            {
                // The comment is added only when its node is already a child gadget here, and the
                // AddChildGadget override then puts it into AllComments.
                if (ChildGadgets?.Contains(comment.Node) ?? false)
                {
                    AddChildGadget(comment); // assigns nodes and positions based on comment.Node
                    RequireRender = true; // mark for full repaint
                }
            }

            return comment;
        }

        public void RemoveSelectedComments()
        {
            if (SelectedNodes == null || SelectedNodes.Count == 0)
            {
                return;
            }

            // Destroys the comments of selected windows and clears their reference, so a later
            // AddComment makes a fresh one; unselected windows keep theirs.
            foreach (DnDNodeWindow window in SelectedNodes)
            {
                if (window.Comment != null)
                {
                    window.Comment.Destroy();
                    window.Comment = null;
                }
            }
        }

        //pastes the copy buffer after the last selected node (or after the last node of the root chain)
        public void PasteNodes(DnDModule _targetModule)
        {
            // Nothing is pasted before any copy or cut.
            if (m_copyBuffer == null)
            {
                return;
            }

            // Insertion starts after the lowest selected node, else after the last root node; with
            // an empty workspace the first copy is appended to the root chain.
            DnDNodeWindow lastPasted = SelectedNodes.LastOrDefault() ?? RootChain.Nodes.LastOrDefault();

            foreach (DnDNodeWindow node in m_copyBuffer)
            {
                // Each paste makes a new copy in _targetModule, so the same buffer can be pasted
                // repeatedly.
                DnDNodeWindow pasted = node.CopyNode(_targetModule);
                if (pasted != null)
                {
                    if (node.Comment != null)
                    {
                        // A copied comment is recreated on the pasted window and takes the
                        // original comment's layout.
                        AddComment(pasted);
                        pasted.Comment.CopyLayout(node.Comment);
                    }

                    DnDNodeChain activeChain = lastPasted == null ? RootChain : lastPasted.ParentChain;
                    DnDNodeWindow target = lastPasted ?? activeChain.Nodes.LastOrDefault();
                    eDropZone dropZone = eDropZone.Below;

                    // When the copy may not follow the target, placing it inside the target's own
                    // chain is tried; if that also fails the error is reported, the copy's child
                    // chain is removed, and the remaining buffer entries are not pasted.
                    if (target != null && !DnDHelper.IsValidInsertion(pasted, pasted.Node.ActionType, target, dropZone))
                    {
                        bool insertFound = false;
                        if (target.HasChain && DnDHelper.IsValidInsertion(pasted, pasted.Node.ActionType, target,
                            eDropZone.Inside))
                        {
                            dropZone = eDropZone.Inside;
                            insertFound = true;
                        }

                        if (!insertFound)
                        {
                            ShowInvalidSyntaxError(pasted.Node);
                            RemoveChildChain(pasted.NodeChain);
                            break;
                        }
                    }

                    if (lastPasted != null)
                    {
                        lastPasted.PasteNode(pasted, dropZone);
                    }
                    else
                    {
                        RootChain.AddNode(pasted, -1, false);
                    }

                    pasted.NodePositionChanged();

                    // The next copy goes below this one, so the buffer keeps its order.
                    lastPasted = pasted;
                }
            }

            // Only a single pasted node is panned to, centered when it is the only node.
            if (m_copyBuffer.Count == 1 && lastPasted != null)
            {
                PanToNode(lastPasted, AllNodes.Count == 1);
            }
        }

        public void PanToNode(GUIBase _window, bool _centerNode = false)
        {
            // The visible window and the node are both expressed as rectangles in the same
            // scrolled space.
            rect window = new rect(HorizontalScrollValue, VerticalScrollValue,
                HorizontalPageSize, VerticalPageSize, true);

            rect node = new rect(_window.Left.ToPixels(this),
                _window.Top.ToPixels(this),
                _window.Width.ToPixels(this),
                _window.Height.ToPixels(this), true);

            // Centering zooms with the node's horizontal middle and a point a third of the visible
            // height above its top, passing one minus the current clip scale.
            if (_centerNode)
            {
                point mid = node.Centre();
                PanAreaZoom(PanDestination.CenterNode, mid.x, (node.top - (RelativeClipRect.h * 0.33f)),
                    (1.0f - Layout.ClipScale));
            }
            else
            {
                // Otherwise the view scrolls only as far as needed plus a margin of 5% of the
                // visible size on the hidden side, and an axis where the node is already visible
                // keeps its clip offset. Example: a visible height of 400 gives a 20 pixel margin,
                // and a node at top 80 while the view starts at 100 scrolls the view to 60.
                float ratioX = RelativeClipRect.w * 0.05f;
                float ratioY = RelativeClipRect.h * 0.05f;

                float newXOffset;
                float newYOffset;

                if (window.left > node.left)
                {
                    newXOffset = node.left - ratioX;
                }
                else
                {
                    if (window.right < node.right)
                    {
                        newXOffset = (node.right - window.w) + ratioX;
                    }
                    else
                    {
                        newXOffset = m_layout.ClipOffsetX;
                    }
                }

                if (window.top > node.top)
                {
                    newYOffset = node.top - ratioY;
                }
                else
                {
                    if (window.bottom < node.bottom)
                    {
                        // Scrolling down never goes past the node's top, so a node taller than the
                        // view is shown from its top edge.
                        newYOffset = Math.Min((node.bottom - window.h) + ratioY, node.top);
                    }
                    else
                    {
                        newYOffset = m_layout.ClipOffsetY;
                    }
                }

                PanAreaZoom(PanDestination.ForceNodeToTop, newXOffset, newYOffset, 0f);
            }
        }

        public float GetYAt(int _index)
        {
            return AllNodes[_index].Top.ToPixels(this);
        }

        public float GetYOf(DnDNodeWindow _window)
        {
            return _window.Top.ToPixels(this);
        }

        //since we're zooming into the node with our general drop area, having the most central point is crucial
        public float GetXAt(int _index)
        {
            // An empty workspace returns 0 instead of indexing.
            if (AllNodes.Count == 0)
            {
                return 0f;
            }

            return (AllNodes[_index].Left.ToPixels(this)) +
                   (AllNodes[_index].Width.ToPixels(this) * 0.5f);
        }

        public float GetXOf(DnDNodeWindow _window)
        {
            return _window.Left.ToPixels(this) +
                   (_window.Width.ToPixels(this) * 0.5f);
        }

        //height is the top of the node + the height of the node + the distance between nodes
        public float GetHeightAt(int _index)
        {
            if (AllNodes.Count == 0)
            {
                return 0f;
            }

            // Example: top 100, height 40 and a NodeDistance of 16 give 156, the lowest top the
            // next node may take without overlap.
            return AllNodes[_index].Top.ToPixels(this) + AllNodes[_index].Height.ToPixels(this) +
                   NodeDistance.ToPixels(this);
        }

        public float GetHeightOf(DnDNodeWindow _window)
        {
            // Same value as GetHeightAt, taken straight from the window without an AllNodes
            // lookup.
            return _window.Top.ToPixels(this) + _window.Height.ToPixels(this) + NodeDistance.ToPixels(this);
        }

        //the bottom of the last node in the global node list
        public float GetBottom()
        {
            if (AllNodes.Count == 0)
            {
                return 0f;
            }

            return AllNodes[AllNodes.Count - 1].Top.ToPixels(this) +
                   AllNodes[AllNodes.Count - 1].Height.ToPixels(this) +
                   NodeDistance.ToPixels(this);
        }

        private void LoadNode(DnDNodeWindow _node)
        {
            // Only nodes flagged COMBINED_NODE carry children; for those a window is built per
            // child node and appended to the parent's NodeChain, recursing so grandchildren follow
            // in depth-first order.
            if (!_node.Node.ActionType.HasFlag(eActionType.COMBINED_NODE))
            {
                return;
            }

            for (int j = 0; j < _node.Node.ChildCount; j++)
            {
                DnDNodeWindow childWindow = new DnDNodeWindow(_node.Node.GetChildNode(j), m_module);
                _node.NodeChain.AddNode(childWindow, -1, false);
                LoadNode(childWindow);
            }
        }

        public void SaveLayout(XmlDocument _xmldoc, XmlElement _parentnode)
        {
            // Writes the pan and zoom state, then one Node element per window in AllNodes order
            // and one Comment element per comment, all as siblings under _parentnode; LoadLayout
            // reads them back by name.
            new UserPrefs.PanAreaInfo(this, "Workspace").SaveLayout(_xmldoc, _parentnode);

            foreach (DnDNodeWindow node in AllNodes)
            {
                XmlElement nodeElem = _xmldoc.CreateElement("Node");
                node.SaveLayout(_xmldoc, nodeElem);
                _parentnode.AppendChild(nodeElem);
            }

            foreach (DnDComment com in AllComments)
            {
                XmlElement comElem = _xmldoc.CreateElement("Comment");
                com.SaveLayout(_xmldoc, comElem);
                _parentnode.AppendChild(comElem);
            }
        }

        public void LoadLayout(XmlNode _layoutNode)
        {
            // Saved Node and Comment elements are matched to live windows by hash, so a layout
            // only applies to nodes and comments that already exist, while the Workspace element
            // restores zoom and pan.
            foreach (XmlElement node in _layoutNode.ChildNodes)
            {
                switch (node.Name)
                {
                    case "Workspace":
                        UserPrefs.PanAreaInfo info = new UserPrefs.PanAreaInfo(this, "Workspace");
                        info.LoadLayout(node);
                        Zoom = info.zoom;
                        Pan = info.pan;
                        break;
                    case "Node":
                    {
                        string hash = node.GetAttribute("hash");
                        DnDNodeWindow nw = AllNodes.FirstOrDefault(_w => hash == _w.Node.UniqueHash);
                        if (nw == null)
                        {
                            return;
                        }

                        nw.RestoreLayout(node);
                        break;
                    }
                    case "Comment":
                    {
                        string commentHash = node.GetAttribute("hash");
                        DnDComment dc = AllComments.FirstOrDefault(c => c.Hash == commentHash);
                        if (dc == null)
                        {
                            return;
                        }

                        dc.RestoreLayout(node);
                        break;
                    }
                }
            }
        }

        //since nodes can have child nodes and those also change the "GlobalList"
        private void OrderAllNodesCorrectly()
        {
            // Rebuilt from scratch so each GlobalIndex matches the list position after any insert
            // or removal.
            AllNodes.Clear();
            RecursiveAdd(AllNodes, RootChain);
        }

        private static void RecursiveAdd(IList<DnDNodeWindow> _window, DnDNodeChain _chain)
        {
            // Pre-order walk: each node takes the next index, then its nested chain follows before
            // its next sibling. Example: root [A, B with b1 and b2, C] gives A 0, B 1, b1 2, b2 3,
            // C 4.
            foreach (DnDNodeWindow node in _chain.Nodes)
            {
                node.GlobalIndex = _window.Count;
                _window.Add(node);
                if (node.HasChain)
                {
                    RecursiveAdd(_window, node.NodeChain);
                }
            }
        }

        public int ChainIndexToGlobalIndex(DnDNodeChain _chain, int _index)
        {
// A negative index counts back from the chain's first node, and an index past the end is capped at
// the last node. Example: a chain whose nodes have global indices 3, 4 and 5 maps -2 to 1 and 7 to
// 5. The chain needs at least one node, since a node is always read.
int extraOffset = 0;
    if (_index < 0)
    {
        extraOffset = _index;
        _index = 0;
    }
    return _chain.Nodes[_index <= _chain.Nodes.Count - 1 ? _index : _chain.Nodes.Count - 1].GlobalIndex + extraOffset;
        }

        private void RenderCommentLinks()
        {
            // The builder is created once, sized from the chain softness preference at that
            // moment, then every comment attached to a single node draws its link into it; End and
            // Reset submit the strip and empty it for the next frame.
            int steps = DnDModule.Preferences.ChainSoftness;

            if (m_commentChain == null)
            {
                m_commentChain = new PrimitiveBuilder<VertexFormatXYC>(ePrimType.eLINESTRIP, steps * 9 + 3,
                    "Comment Link");
            }

            foreach (DnDComment comment in AllComments)
            {
                if (comment.Node == null)
                {
                    continue;
                }
                comment.Node.RenderCommentLink(m_commentChain);
            }

            m_commentChain.End(false);
            m_commentChain.Reset();
        }

        private void Workspace_OnClientRender(TimeSpan _deltatime, rect _contentarea)
        {
            // The child space area is refreshed first so the chain render sees the current view,
            // and comment links are drawn after the chains.
            UpdateChildSpaceArea();
            RootChain.RenderChain(this);
            RenderCommentLinks();
        }

        private void Workspace_OnPostClientRender(TimeSpan _deltatime, rect _contentarea)
        {
            // Drawn after the client content so the rectangle sits over the nodes.
            if (m_selectionRectangle != null)
            {
                Scene.DrawQuad(m_selectionRectangle.Start.x, m_selectionRectangle.Start.y,
                    m_selectionRectangle.Width, m_selectionRectangle.Height, SelectionRectColor, null);
            }
        }

        private void Workspace_OnPostRender(TimeSpan _deltatime, rect _contentarea)
        {
            // Registered only for read-only documents: labels the view as a live preview, 5 pixels
            // in from the top-left corner.
            TextRenderer.DrawText(Language.GetString("GMLVisualModule_LivePreview_Text"),
                _contentarea.left + 5, _contentarea.top + 5,
                m_font.FontForCurrentDPI(), eFontAlign.Bottom, eFontAlign.Top, null);
        }

        private void Workspace_OnMouseDown(float _mousex, float _mousey, eMouseButtons _buttons)
        {
            // Only the left button starts selection work.
            if (!_buttons.HasFlag(eMouseButtons.Left))
            {
                return;
            }

            // A plain click clears the selection through RootChain; holding Select Multiple keeps
            // it.
            if (!Hotkey.IsPressed("Select Multiple") && SelectedNodes.Any())
            {
                RootChain.DeselectAllNodes(null);
                RequireRender = true;
            }

            // Select Range starts a rectangle at the cursor in child space; with Remove Selection
            // held its candidates are the current selection, so dragging deselects, otherwise they
            // are all unselected nodes.
            if (Hotkey.IsPressed("Select Range"))
            {
                //start rectangle selection
                Layout.ConvertRelativePositionToChildSpace(_mousex, _mousey, out float newX, out float newY);
                //drag to remove selection (including the one from the starting point)
                if (Hotkey.IsPressed("Remove Selection"))
                {
                    m_selectionRectangle =
                        new SelectionRectangle(new List<DnDNodeWindow>(SelectedNodes),
                            new point(newX, newY), true);
                }
                //drag to select
                else
                {
                    m_selectionRectangle =
                        new SelectionRectangle(AllNodes.Except(SelectedNodes).ToList(),
                            new point(newX, newY), false);
                }
            }
        }

        private void Workspace_OnMouseUp(float _mousex, float _mousey, eMouseButtons _buttons)
        {
            // The release of a context menu gesture (a right click), as the title bar's, opens the
            // menu and returns; any other release goes on to the reorder and selection-rectangle
            // cleanup below.
            if (SysFlags.HasFlag(eSysFlags.CANVAS_CONTEXT_MENU) && !_buttons.HasFlag(eMouseButtons.Right))
            {
                if (ContextMenu != null)
                {
                    ContextMenu.Destroy();
                }

                // A fresh context menu is built each time, destroying the previous one first.
                ContextMenu = DnDModule.CreateContextMenu(m_module);
                ContextMenu.ActivateMenuAtDesktopPos(
                    WindowManager.MouseX, WindowManager.MouseY, this);
                return;
            }

            // A left release ends any reorder by calling EndOperation(false) on each ghost,
            // iterating a copy because ending a ghost can change the list.
            if (_buttons.HasFlag(eMouseButtons.Left))
            {
                //cancel reorder operation if we were reordering
                if (m_reorderGhosts != null && m_reorderGhosts.Any())
                {
                    foreach (DnDNodeReorderGhost ghost in m_reorderGhosts.ToList())
                    {
                        ghost.EndOperation(false);
                    }
                }
            }

            // Any release ends a rectangle selection and redraws without it.
            if (m_selectionRectangle != null)
            {
                m_selectionRectangle = null;
                RequireRender = true;
            }

            if (SysFlags.HasFlag(eSysFlags.CANVAS_CONTEXT_MENU) && !_buttons.HasFlag(eMouseButtons.Right))
            {
                ContextMenu.ActivateMenuAtDesktopPos(
                    WindowManager.MouseX, WindowManager.MouseY, this);
            }
        }

        private void Workspace_OnMouseMove(float _mousex, float _mousey, eMouseButtons _buttons)
        {
            // A pending broadcast is applied only while the mouse is over the module's workspace
            // area and this workspace's window is active; while the mouse is there the method
            // returns before any rectangle handling, even when the window is not active.
            if (HasPendingUpdate &&
                WindowManager.MouseIsOverGadget(m_module.WorkspaceArea, WindowManager.MouseX, WindowManager.MouseY))
            {
                if (m_module.Package.WindowManager.ActiveWindow == GetParentWindow())
                {
                    m_grid.Load(ChainRef.Document, true, false, null);
                    HasPendingUpdate = false;
                }

                return;
            }

            //process rectangle selection
            if (m_selectionRectangle == null)
            {
                return;
            }

            //stop drawing the rectangle if the use released the select range key
            if (!Hotkey.IsPressed("Select Range"))
            {
                m_selectionRectangle = null;
                return;
            }

            // The rectangle's far corner follows the cursor in child space.
            Layout.ConvertRelativePositionToChildSpace(_mousex, _mousey, out float newX, out float newY);
            m_selectionRectangle.Update(new point(newX, newY));
            RequireRender = true;
        }

        private void Workspace_OnZoomFinished(float _zoom)
        {
            // Zooming only changes the view, so the layout is saved without undo or code output,
            // then the visible child space is refreshed.
            SetModified(false, false);
            UpdateChildSpaceArea();
        }

        private void Workspace_OnScroll(eGUIDirection _scrolldirection, float _scrollvalue)
        {
            // Scrolling is handled like zooming: a layout-only save and a refresh of the visible
            // child space.
            SetModified(false, false);
            UpdateChildSpaceArea();
        }

        public void SetModified(bool _makeUndo = true, bool _outputCode = true)
        {
            // Central change hook. It always requests a render, then stops while loading, for
            // layout-only changes to a read-only document, and while m_ignoreModified is set or
            // the module is closing; past those checks the resource is marked dirty.
            RequireRender = true;

            if (m_module.IsLoading)
            {
                return;
            }

            if (ReadOnly && !_outputCode)
            {
                return;
            }

            if (m_ignoreModified || m_module.IsLoading || m_module.IsClosing)
            {
                return;
            }

            m_module.SetResourceDirty();

            if (_makeUndo && !ChainRef.UndoStarted)
            {
                // The snapshot is taken from the layout DnDManager holds for the document, which
                // this class updates only in DoSaveLayout when the timer elapses.
                DnDManager.LoadDocumentLayout(ChainRef.Document, (_xmldoc) => { ChainRef.StartUndo(_xmldoc); });
            }

            // Code changes go through ChainRef.Update, which then extends the layout timer, and
            // refresh the live preview; layout-only changes extend the timer at once.
            if (_outputCode)
            {
                ChainRef.Update(this, () => { ExtendLayoutTimer(_makeUndo); });
                m_module.UpdateLivePreview();
            }
            else
            {
                ExtendLayoutTimer(_makeUndo);
            }

            //input delay for command input
            if (m_saveTimerInputDelay != null)
            {
                m_saveTimerInputDelay.Reset();
            }
        }

        private void ExtendLayoutTimer(bool _makeUndo)
        {
            // Debounces saving: the first call creates the timer with BROADCAST_WAIT_MS and an
            // elapse handler that saves the layout, broadcasts with the stored undo flag and
            // clears it; later calls reset and start the existing timer instead of making another.
            if (m_saveTimerInputDelay == null)
            {
                m_saveTimerInputDelay = new EvdaRenTimer(false, BROADCAST_WAIT_MS, null) {Tag = _makeUndo};
                m_saveTimerInputDelay.OnElapse.DoEveryTime(() =>
                {
                    DoSaveLayout();
                    bool undo = (bool) m_saveTimerInputDelay.Tag;
                    BroadcastDocument(undo);
                    m_saveTimerInputDelay.Tag = false;
                });
                m_saveTimerInputDelay.Start();
            }
            else
            {
                m_saveTimerInputDelay.Reset();
                // The undo flag only turns on between elapses, so a burst mixing undo and non-undo
                // changes still finalizes undo. Example: a node move with undo, then a scroll
                // without, before the timer elapses, leaves Tag true, and the single broadcast
                // records one undo step.
                if (_makeUndo)
                {
                    m_saveTimerInputDelay.Tag = true;
                }
                m_saveTimerInputDelay.Start();
            }
        }

        public void DoSaveLayout()
        {
            // Read-only documents never write their layout back.
            if (ReadOnly)
            {
                return;
            }

            // Serializes the whole grid and stores it as the document's layout in DnDManager, the
            // same store SetModified and BroadcastDocument read for undo snapshots.
            XmlDocument newLayout = m_grid.SaveLayout();
            DnDManager.UpdateDocumentLayout(ChainRef.Document, newLayout);
        }

        public void CancelNodeReorder()
        {
            // Unlike a mouse-up release, ghosts are ended with true and their windows lose both
            // reordering and selected state before the ghosts are destroyed and the list dropped.
            if (m_reorderGhosts != null)
            {
                foreach (DnDNodeReorderGhost ghost in m_reorderGhosts.ToList())
                {
                    ghost.EndOperation(true);
                    ghost.NodeWindow.IsReordering = false;
                    ghost.NodeWindow.IsSelected = false;
                    ghost.Destroy();
                }

                m_reorderGhosts = null;
            }
        }

        //deselect any node except the one in "_except"
        public void DeselectAllNodes(params DnDNodeWindow[] _except)
        {
            // A copy is iterated because each IsSelected change runs Node_SelectedChange, which
            // edits and replaces SelectedNodes. A call with no arguments passes an empty array,
            // which excludes nothing.
            IEnumerable<DnDNodeWindow> selNodes = SelectedNodes;
            if (_except != null)
            {
                selNodes = selNodes.Except(_except);
            }
            foreach (DnDNodeWindow node in selNodes.ToList())
            {
                node.IsSelected = false;
            }
        }

        public void SelectNodes(params string[] _hashes)
        {
            // Adds matching nodes to the selection without clearing what is already selected.
            foreach (DnDNodeWindow node in AllNodes)
            {
                if (_hashes.Contains(node.Node.UniqueHash))
                {
                    node.IsSelected = true;
                }
            }
        }

        public void SelectAllNodes()
        {
            foreach (DnDNodeWindow node in AllNodes)
            {
                node.IsSelected = true;
            }
        }

        private void Node_SelectedChange(DnDNodeWindow _window, object[] _args)
        {
            // Keeps SelectedNodes and LastSelected in step with each window's IsSelected, without
            // adding duplicates.
            if (_window.IsSelected)
            {
                LastSelected = _window;
                if (!SelectedNodes.Contains(_window))
                {
                    SelectedNodes.Add(_window);
                }
            }
            else
            {
                if (LastSelected == _window)
                {
                    LastSelected = null;
                }

                SelectedNodes.Remove(_window);
            }

            // A new sorted list replaces the old one on every change, so code holding the previous
            // list reference does not see later changes.
            SelectedNodes = SelectedNodes.OrderBy(_n => _n.GlobalIndex).ToList();
        }

        internal void NodeMouseDown(DnDNodeWindow _window, eMouseButtons _buttons)
        {
            // Select Range selects every node between LastSelected and the clicked one in AllNodes
            // order, both ends included, without clearing other selections; LastSelected at 5 and
            // a click at 2 select 2 through 5. With no LastSelected a range click selects nothing.
            bool selectRange = Hotkey.IsPressed("Select Range");
            bool rClick = _buttons.HasFlag(eMouseButtons.Right);
            if (selectRange)
            {
                if (Hotkey.IsPressed("Select Range") && LastSelected != null)
                {
                    int range_start = Math.Min(LastSelected.GlobalIndex, _window.GlobalIndex);
                    int range_end = Math.Max(LastSelected.GlobalIndex, _window.GlobalIndex);
                    foreach (DnDNodeWindow wind in AllNodes.Skip(range_start).Take(range_end - range_start + 1))
                    {
                        wind.IsSelected = true;
                    }
                }
            }
            else
            {
                // A right click or a click on an unselected node selects at once; a left press on
                // a selected node waits for mouse-up so a multi-selection survives being dragged.
                if (rClick || !_window.IsSelected)
                {
                    SelectNode(_window, _buttons);
                }
                else
                {
                    m_selectOnMouseUp = true;
                }
            }
        }

        private void SelectNode(DnDNodeWindow _window, eMouseButtons _buttons)
        {
            // Select Multiple toggles only this node. Otherwise the node becomes the only
            // selection, except that a right click on an already selected node keeps the selection
            // as it is.
            bool selectMultiple = Hotkey.IsPressed("Select Multiple");
            bool rClick = _buttons.HasFlag(eMouseButtons.Right);

            m_selectOnMouseUp = false;
            if (selectMultiple)
            {
                _window.IsSelected = !_window.IsSelected;
            }
            else if (!rClick || !_window.IsSelected)
            {
                DeselectAllNodes(_window);
                _window.IsSelected = true;
                LastSelected = _window;
            }
        }

        internal void NodeMouseUp(DnDNodeWindow _window, eMouseButtons _buttons, bool _dragged = false)
        {
            // Completes the deferred selection from NodeMouseDown unless the press turned into a
            // drag, and clears the flag either way.
            if (m_selectOnMouseUp && !_dragged)
            {
                SelectNode(_window, _buttons);
            }

            m_selectOnMouseUp = false;
        }

        private void Node_BeginReorder(DnDNodeWindow _window, object[] _args)
        {
            // A fresh list must exist before the primary ghost is added, because AddChildGadget
            // records ghosts only while m_reorderGhosts is non-null.
            m_reorderGhosts = new List<DnDNodeReorderGhost>();
            // The primary ghost, flagged true, follows the dragged window and receives its title
            // bar mouse-up; the other ghosts are flagged false.
            DnDNodeReorderGhost ghost = new DnDNodeReorderGhost(m_module, _window, true);
            AddChildGadget(ghost);
            _window.TitleBar.OnMouseUp.DoEveryTime(ghost.MouseUp);

            //create and link ghosts
            //primary...
            if (SelectedNodes != null && SelectedNodes.Any())
            {
                //...sub chains
                if (_window.HasChain)
                {
                    // Nested nodes of the dragged window and every other selected node, with their
                    // nested nodes, get ghosts too.
                    CreateReorderGhosts(_window.NodeChain.Nodes);
                }

                //...all other selected nodes
                CreateReorderGhosts(SelectedNodes.Except(new List<DnDNodeWindow> {_window}));
            }
        }

        private void CreateReorderGhosts(IEnumerable<DnDNodeWindow> _windows)
        {
            // Recurses into nested chains so every descendant of a listed window gets a ghost and
            // is marked as reordering.
            foreach (DnDNodeWindow win in _windows)
            {
                win.IsReordering = true;
                AddChildGadget(new DnDNodeReorderGhost(m_module, win, false));
                if (win.HasChain)
                {
                    CreateReorderGhosts(win.NodeChain.Nodes);
                }
            }
        }

        private void Node_CollapseChange(DnDNodeWindow _window, object[] _args)
        {
            if (_args == null || !_args.Any())
            {
                return;
            }

            float heightDiff;
            // _args[0] is the height change, parsed with the invariant culture so a dot-decimal
            // value parses under any locale; anything unparsable leaves the layout unchanged.
            if (!float.TryParse(_args[0].ToString(), NumberStyles.Float | NumberStyles.AllowThousands,
                CultureInfo.InvariantCulture, out heightDiff))
            {
                return;
            }

            // Every node after the window in AllNodes moves by the difference, including its own
            // nested nodes, before they are hidden or shown; a change of -120 lifts each later
            // node 120 pixels.
            foreach (DnDNodeWindow window in AllNodes.Skip(_window.GlobalIndex + 1))
            {
                window.Top = new GUIMeasurement(window.Top.ToPixels(this) + heightDiff,
                    eGUIMeasurementMode.Pixels);
                window.NodePositionChanged();
            }

            if (_window.HasChain)
            {
                if (_window.IsCollapsed)
                {
                    _window.HideChildren();
                }
                else
                {
                    _window.ShowChildren();
                }
            }

            // Layout-only change: recorded for undo, no code output.
            SetModified(true, false);
        }

        private void Node_Resized(DnDNodeWindow _window, bool _resizedUp, float _heightDelta)
        {
            // Growing upward shifts every earlier node by the delta, growing downward shifts every
            // later node; a zero delta changes and saves nothing.
            if (_heightDelta == 0)
            {
                return;
            }

            if (_resizedUp)
            {
                PushAboveNodes(_window, _heightDelta);
            }
            else
            {
                PushBelowNodes(_window, _heightDelta);
            }

            SetModified(true, false);
            _window.NodePositionChanged();
        }

        private void Node_CompleteReorder(DnDNodeWindow _window, object[] _args)
        {
            if (m_reorderGhosts != null)
            {
                // Ghosts are removed first whatever the outcome, so a rejected drop still leaves
                // no ghosts behind.
                foreach (DnDNodeReorderGhost ghost in m_reorderGhosts.ToList())
                {
                    ghost.NodeWindow.IsReordering = false;
                    ghost.Destroy();
                }
            }

            // check if arguments are not set...
            if (_args == null || _args.Length < 3)
            {
                // _args holds target chain, index and drop zone; missing or bad values stop here
                // with nothing moved.
                return;
            }

            // set the target chain
            DnDNodeChain chain = _args[0] as DnDNodeChain;
            if (chain == null)
            {
                return;
            }

            // set the target index (insert or append)
            int chainDestinationIndex;
            if (!int.TryParse(_args[1].ToString(), out chainDestinationIndex) || chainDestinationIndex < 0)
            {
                return;
            }

            // set the drop side onto the target drop-zone (insert above or below the target drop-zone)
            eDropZone dropZone;
            if (!Enum.TryParse(_args[2].ToString(), out dropZone))
            {
                return;
            }

            if (dropZone == eDropZone.Below)
            {
                chainDestinationIndex++;
            }

            //cap this index at the end of the list of nodes in that chain
            if (chainDestinationIndex >= chain.Nodes.Count)
            {
                chainDestinationIndex = chain.Nodes.Count;
            }

            // Only top-level selections move, with their nested chains staying under them, sorted
            // by descending ChainIndex.
            List<DnDNodeWindow> selectedParent =
                GetTopLevelNodeWindows(SelectedNodes).OrderByDescending(_n => _n.ChainIndex).ToList();

            // The destination was measured before the selection is removed, so selected nodes
            // earlier in the same chain are subtracted. Example: chain [A, B, C, D] with A and B
            // selected and dropped below D gives 4, minus two earlier selected nodes is 2, the end
            // of [C, D] after removal.
            chainDestinationIndex -= selectedParent.Count(_node =>
                _node.ParentChain == chain && _node.ChainIndex < chainDestinationIndex);
            if (chainDestinationIndex < 0)
            {
                chainDestinationIndex = 0;
            }

            // remove all from chain first, so we get the correct result index
            m_ignoreModified = true;
            foreach (DnDNodeWindow node in selectedParent)
            {
                node.ParentChain.RemoveNode(node);
            }

            // re-add first node, not appending only done for chained nodes
            foreach (DnDNodeWindow node in selectedParent)
            {
                chain.AddNode(node, chainDestinationIndex, (dropZone == eDropZone.Above)); //finally re-add
                SelectedNodes.Add(node);
            }

            // AllNodes is reindexed after the move, and one SetModified covers it.
            OrderAllNodesCorrectly();
            m_ignoreModified = false;

            SetModified(true, true);
        }

        //gets called everytime the node moves..so don't do performance intensive tasks haphazardly. pretty please :3
        //how we're processing the deltas depending on the window setting:
        //if we're dragging with any window:
        //deltaY
        //SELECTED only [!sDrag][!CB Drag]: top of previous window + height + distance >= top of selected first window
        //  (in other words: it stops dragging up when overlapping the window above)
        //ALL [sDrag][!CB Drag]: all
        //CB only [!sDrag ][sCB Drag]: top of the selected first window + height  + distance >= top of the window after the child chain below
        //  (in other words: it sticks with the other windows when dragged downwards)
        //deltaX: all

        //if we're dragging with the first window (the one twith the titlebar)
        //deltaY
        //SELECTED only [!sDrag][!CB Drag]: top of the selected first window + height + distance >= top of the window below
        //  (in other words: it stops dragging down when overlapping the window below)
        //ALL [sDrag][!CB Drag]:-
        //CB only [!sDrag ][sCB Drag]: top of the selected first window + height  + distance >= top of the window after the child chain below
        //  (in other words: it sticks with the other windows when dragged downwards)
        //deltaX: stay the same()
        private void Node_Moved(DnDNodeWindow _window, float _deltaX, float _deltaY)
        {
            if (SelectedNodes == null || SelectedNodes.Count == 0)
            {
                return;
            }

            // Set for a chain drag of a root node, where the later nodes already move with it, so
            // the downward overlap push is skipped.
            bool rejectClampToParentWindow = false;

            // Drag All moves every node; otherwise holding Select Multiple limits movement to the
            // selection, and without it the nodes after the window travel along.
            bool dragAll = Hotkey.IsPressed("Drag All");
            bool dragChain = dragAll || !Hotkey.IsPressed("Select Multiple");

            // A multi-selection may only move within one chain, so selected nodes from other
            // chains are deselected; deselection removes from the live SelectedNodes, so the loop
            // switches to a copy on the first change.
            if (SelectedNodes.Count > 1)
            {
                bool removedFromList = false;
                IList<DnDNodeWindow> selection = SelectedNodes;
                for (int i = 0; i < selection.Count; i++)
                {
                    DnDNodeWindow selNode = selection[i];
                    if (selNode != _window && (_window.ParentChain != selNode.ParentChain))
                    {
                        if (!removedFromList)
                        {
                            selection = SelectedNodes.ToList();
                            removedFromList = true;
                        }
                        selNode.IsSelected = false;
                    }
                }
            }

            //assemble an ordered list of selected and unselected windows globallist by globallist
            List<DnDNodeWindow> orderList = null;

            if (dragChain)
            {
                if (dragAll)
                {
                    // Drag All takes every unselected node along.
                    orderList = AllNodes.Except(SelectedNodes).ToList();
                }
                else
                {
                    if (_window.ParentChain == RootChain)
                    {
                        // A root node takes every unselected node after it in AllNodes.
                        orderList = AllNodes.Skip(_window.GlobalIndex + 1).Except(SelectedNodes).ToList();
                        rejectClampToParentWindow = true;
                    }
                    else
                    {
                        // A nested node takes only the rest of its parent chain's subtree, counted
                        // from just after the window to the node GetLastNode returns for the
                        // chain's last node.
                        int adjustWindowLength = _window.ParentChain.GetLastNode(
                                       _window.ParentChain.Nodes.Last()).GlobalIndex -
                                    _window.GlobalIndex;

                        orderList = AllNodes
                            .Skip(_window.GlobalIndex + 1).Take(adjustWindowLength)
                            .Except(SelectedNodes)
                            .ToList();
                    }
                }
            }
            else
            {
                // With Select Multiple, only selected nodes owning a nested chain pull other nodes
                // along, counted from the dragged window's index up to GetLastNode of that chain.
                foreach (DnDNodeWindow sel in SelectedNodes)
                {
                    if (sel.HasChain)
                    {
                        int adjustWindowLength = sel.NodeChain.GetLastNode(sel).GlobalIndex -
                                                 _window.GlobalIndex;

                        if (orderList == null)
                        {
                            orderList = new List<DnDNodeWindow>();
                        }

                        orderList.AddRange(AllNodes
                            .Skip(_window.GlobalIndex + 1).Take(adjustWindowLength)
                            .Except(SelectedNodes));
                    }
                }
            }

            //if we're scrolling all, all scrolling is adjusted based on the first node
            if (_deltaY < 0)
            {
                if (!dragAll)
                {
                    // Moving up is clamped so the window stops below the node above, and selected
                    // nodes overlapping their predecessor snap down to its lower edge plus gap.
                    _deltaY = AdjustMoveDistance(_window, _deltaY, dragChain);
                    ClampNodesToAbove(SelectedNodes);
                }

                if (orderList != null)
                {
                    foreach (DnDNodeWindow win in orderList)
                    {
                        win.Top = new GUIMeasurement(win.Top.ToPixels(this) + _deltaY,
                            eGUIMeasurementMode.Pixels);
                        win.NodePositionChanged();
                    }
                }
            }

            if (_deltaY > 0)
            {
                //adjust the distance based on the first selected node
                _deltaY = AdjustMoveDistance(_window, _deltaY, dragChain);

                if (!dragAll && !rejectClampToParentWindow)
                {
                    //just push the below ones if I scroll down & space below first chain node is enough
                    if (orderList == null || orderList.Count == 0)
                    {
                        //this should push all nodes below the selected node at once
                        PushBelowNodesIfOverlapping(SelectedNodes);
                    } //if single drag & window has no child chain (snap down to below nodes in chain as "chain unit")
                    else
                    {
                        List<DnDNodeWindow> toPush = new List<DnDNodeWindow>(SelectedNodes);
                        toPush.AddRange(orderList);
                        PushBelowNodesIfOverlapping(toPush
                            .OrderBy(_n => _n.GlobalIndex).ToList()); //if single drag & wondow has child chain
                    }
                }

                //iterate through all gadgets below the to-be below nodes and move the same way we move the window
                if (orderList != null)
                {
                    foreach (DnDNodeWindow win in orderList)
                    {
                        win.Top = new GUIMeasurement(win.Top.ToPixels(this) + _deltaY,
                            eGUIMeasurementMode.Pixels);
                        win.NodePositionChanged();
                    }
                }
            }

            //adjust x
            if (_deltaX != 0 && orderList != null)
            {
                foreach (DnDNodeWindow win in orderList)
                {
                    win.Left = new GUIMeasurement(win.Left.ToPixels(this) + _deltaX, eGUIMeasurementMode.Pixels);
                    win.NodePositionChanged();
                }
            }

            // finally move all selected nodes
            foreach (DnDNodeWindow win in SelectedNodes)
            {
                if (win == _window)
                {
                    // The dragged window has already moved itself and only reports the change.
                    win.NodePositionChanged();
                    continue;
                }

                if (_deltaY != 0)
                {
                    win.Top = new GUIMeasurement(win.Top.ToPixels(this) + _deltaY, eGUIMeasurementMode.Pixels);
                }

                if (_deltaX != 0)
                {
                    win.Left = new GUIMeasurement(win.Left.ToPixels(this) + _deltaX, eGUIMeasurementMode.Pixels);
                }

                win.NodePositionChanged();
            }

            // Dragging is a layout-only change, recorded for undo without code output.
            SetModified(true, false);
        }

        private float AdjustMoveDistance(DnDNodeWindow _window, float _distance, bool _dragChain)
        {
            // Moving up: with the previous node's lower edge plus gap at 156, a window top of 150
            // and a step of -10, the result is -(10 - 6) = -4. Moving down while dragging only the
            // selection: if the window's lower edge plus gap is 256 and the next node's top is
            // 250, the result is 6. The first node going up and the last node going down keep the
            // step as given.
            if (_distance < 0)
            {
                //moving up
                if (_window.GlobalIndex <= 0)
                {
                    return _distance;
                }
                //we don't want to go across the node above...in any scenario (even if we're dragging all windows)
                float previousGlobalHeight = GetHeightAt(_window.GlobalIndex - 1);
                if (_window.Top.value < previousGlobalHeight)
                {
                    return -(Math.Abs(_distance) - (previousGlobalHeight - _window.Top.ToPixels(this)));
                }
            }
            else if (!_dragChain) //moving down (and were dragging only the selected window)
            {
                if (_window.GlobalIndex >= AllNodes.Count - 1)
                {
                    return _distance;
                }
                //the current height + the distance we just scrolled
                float currentHeight = GetHeightOf(_window);
                //the height of the window below the one we're dragging
                float underGlobalHeight = GetYAt(_window.GlobalIndex + 1);
                //the height of the currently dragged window + the distance we just scrolled is greater than the window below
                //...return the distance that just the fit the window below the actuall dragged one
                if (currentHeight > underGlobalHeight)
                {
                    return (currentHeight - underGlobalHeight);
                }
            }

            return _distance;
        }

        private void ClampNodesToAbove(IList<DnDNodeWindow> _include)
        {
            // Each listed window after the first global node whose top lies above the previous
            // node's lower edge plus gap is raised to exactly that value; with the previous node
            // ending at 156, a window at 140 moves to 156.
            for (int i = 0; i < _include.Count; i++)
            {
                DnDNodeWindow w = _include[i];
                int idx = w.GlobalIndex;
                if (idx == 0)
                {
                    continue;
                }

                float height = GetHeightAt(idx - 1);
                if (w.Top.value >= height)
                {
                    continue;
                }

                w.Top = new GUIMeasurement(height, eGUIMeasurementMode.Pixels);
                w.NodePositionChanged();
            }
        }

        private void PushBelowNodesIfOverlapping(IList<DnDNodeWindow> _include)
        {
            // _include is expected in GlobalIndex order. For each window whose next global node
            // starts above its lower edge plus gap, every node from that next one up to, but not
            // including, the next listed window moves down by the overlap; a window ending at 256
            // over a node at 250 shifts them 6 pixels.
            for (int i = 0; i < _include.Count; i++)
            {
                DnDNodeWindow w = _include[i];
                int idx = w.GlobalIndex + 1;
                if (idx == AllNodes.Count)
                {
                    break;
                }

                int skipIdx = -1;
                if (i < _include.Count - 1)
                {
                    skipIdx = _include[i + 1].GlobalIndex;
                    // When the next listed window is directly below, its own turn handles the
                    // spacing.
                    if (skipIdx == idx)
                    {
                        continue;
                    }
                }

                float height = GetHeightOf(w);
                float underGlobalHeight = GetYAt(idx);
                if (height <= underGlobalHeight)
                {
                    continue;
                }

                float distance = height - underGlobalHeight;
                foreach (DnDNodeWindow win in AllNodes)
                {
                    int winIdx = win.GlobalIndex;
                    if (winIdx < idx)
                    {
                        continue;
                    }

                    if (winIdx == skipIdx)
                    {
                        break;
                    }

                    win.Top = new GUIMeasurement(win.Top.ToPixels(this) + distance, eGUIMeasurementMode.Pixels);
                    win.NodePositionChanged();
                }
            }
        }

        private void PushAboveNodes(DnDNodeWindow _window, float _distance)
        {
            // Moves every node before the window by _distance, so a window growing upward keeps
            // its gaps to the nodes above.
            if (_window.GlobalIndex > 0)
            {
                foreach (DnDNodeWindow win in AllNodes.Take(_window.GlobalIndex))
                {
                    win.Top = new GUIMeasurement(win.Top.ToPixels(this) + _distance,
                        eGUIMeasurementMode.Pixels);
                    win.NodePositionChanged();
                }
            }
        }

        public void PushBelowNodes(DnDNodeWindow _window, float _distance)
        {
            // Skips windows not yet indexed (-1) and the last node, which has nothing below it.
            if (_window.GlobalIndex > -1 && _window.GlobalIndex < AllNodes.Count - 1)
            {
                foreach (DnDNodeWindow win in AllNodes.Skip(_window.GlobalIndex + 1))
                {
                    win.Top = new GUIMeasurement(win.Top.value + _distance, eGUIMeasurementMode.Pixels);
                    win.NodePositionChanged();
                }
            }
        }

        //this function checks the nodes in the list against each other and returns a list of nodes that aren't part of a chain that is also part of the list
        private static IList<DnDNodeWindow> GetTopLevelNodeWindows(IList<DnDNodeWindow> _windows)
        {
            // Despite its name, toRemove collects the windows that are kept: those not contained
            // in any other listed window, so selecting B and its child b1 returns only B. The
            // check compares every pair.
            IList<DnDNodeWindow> toRemove = new List<DnDNodeWindow>();
            foreach (DnDNodeWindow window in _windows)
            {
                bool found = true;
                foreach (DnDNodeWindow otherWindow in _windows)
                {
                    if (otherWindow != window && otherWindow.ContainsNode(window))
                    {
                        found = false;
                    }
                }

                if (found)
                {
                    toRemove.Add(window);
                }
            }

            return toRemove;
        }

        public override void AddChildGadget(GUIBase _gadget, int _index = -1)
        {
            // Every gadget reaches the base list first; comments join AllComments and are
            // re-sorted, and ghosts join m_reorderGhosts only while a reorder is running.
            base.AddChildGadget(_gadget, _index);
            DnDNodeWindow newNodeWindow = _gadget as DnDNodeWindow;
            if (newNodeWindow == null)
            {
                //- comment
                DnDComment newCommentWindow = _gadget as DnDComment;
                if (newCommentWindow != null)
                {
                    AllComments.Add(newCommentWindow);
                    SortCommentsByNodeIndex();
                    return;
                }
                //else is node re-order ghost
                if (m_reorderGhosts != null &&
                    _gadget is DnDNodeReorderGhost ghost)
                {
                    m_reorderGhosts.Add(ghost);
                }

                return;
            }

            //add events for this node
            newNodeWindow.OnNodeCompleteReorder.DoEveryTime(Node_CompleteReorder);
            newNodeWindow.OnNodeCollapseChanged.DoEveryTime(Node_CollapseChange);
            newNodeWindow.OnNodeSelectedChange.DoEveryTime(Node_SelectedChange);
            newNodeWindow.OnNodeBeginReorder.DoEveryTime(Node_BeginReorder);
            newNodeWindow.OnNodeResized.DoEveryTime(Node_Resized);
            newNodeWindow.OnNodeMoved.DoEveryTime(Node_Moved);

            // Appending and then rebuilding from the chains gives the window a GlobalIndex
            // matching its chain position rather than the append order.
            AllNodes.Add(newNodeWindow);
            OrderAllNodesCorrectly();

            newNodeWindow.AddedToWorkspace();

            AddNodeStory(newNodeWindow);

            // Nested windows are added recursively, and each added window triggers its own
            // SetModified.
            if (newNodeWindow.HasChain)
            {
                AddChildChain(newNodeWindow.NodeChain);
            }

            SetModified(true, true);
        }

        // sort all comments so they appear on render always after the parent node
        private void SortCommentsByNodeIndex()
        {
            // Each comment moves to the child gadget position equal to its node's GlobalIndex, or
            // to the end when that index is beyond the list; destroyed comments are skipped, and a
            // comment that is not currently a child gadget stays out because Remove must succeed
            // first.
            foreach (DnDComment comment in AllComments)
            {
                if (comment.Destroyed)
                {
                    continue;
                }

                // comments without a single node go to the front
                if (comment.Node == null)
                {
                    ChildGadgets.Remove(comment);
                    ChildGadgets.Insert(0, comment);
                    continue;
                }
                
int idx = comment.Node.GlobalIndex;
            if (ChildGadgets.Remove(comment))
            {
                if (idx > -1 && idx <= ChildGadgets.Count)
                {
                    ChildGadgets.Insert(idx, comment);
                }
                else
                {
                    ChildGadgets.Add(comment);
                }//else
            }//remove
            }//foreach
        }//func

        private void AddNodeStory(DnDNodeWindow _nodeWindow)
        {
            // Story entries mirror AllNodes: the entry is inserted at the window's GlobalIndex, or
            // appended when the list is shorter, and unindexed windows get none.
            if (_nodeWindow.GlobalIndex <= -1)
            {
                return;
            }

            DnDStoryEntry storyEntry = new DnDStoryEntry(m_grid.Story, this, _nodeWindow);
            if (m_grid.Story.Entries.Count > _nodeWindow.GlobalIndex)
            {
                m_grid.Story.Entries.Insert(_nodeWindow.GlobalIndex, storyEntry);
            }
            else
            {
                m_grid.Story.Entries.Add(storyEntry);
            }

            // The indent counts the chains walked upward from -1, so a node whose chain has no
            // owner window ends at 0 and each nesting level adds one; the walk also stops if a
            // chain's owner is the window itself.
            int indentLevel = -1;
            DnDNodeWindow nodeWindow = _nodeWindow;
            while (nodeWindow != null && nodeWindow.ParentChain != null)
            {
                indentLevel++;
                DnDNodeWindow prev = nodeWindow;
                nodeWindow = nodeWindow.ParentChain.OwnerWindow;
                if (prev == nodeWindow)
                {
                    break;
                }
            }

            storyEntry.IndentLevel = indentLevel;
            storyEntry.Refresh();
        }

        public override bool RemoveGadget(GUIBase _gadget)
        {
            // Node windows lose their story entry, selection and handlers, AllNodes is reindexed,
            // nested chains are removed recursively and a save follows; comments leave AllComments
            // with a save, ghosts leave m_reorderGhosts, and the base removal runs last for every
            // gadget.
            DnDNodeWindow nodeWindow = _gadget as DnDNodeWindow;
            if (nodeWindow != null)
            {
                m_grid.Story.Entries.Remove(
                    m_grid.Story.Entries.FirstOrDefault(_se => _se.NodeWindow == nodeWindow));
                if (SelectedNodes.Contains(nodeWindow))
                {
                    SelectedNodes.Remove(nodeWindow);
                }

                nodeWindow.OnNodeSelectedChange.Remove(Node_SelectedChange);
                nodeWindow.OnNodeBeginReorder.Remove(Node_BeginReorder);
                nodeWindow.OnNodeCompleteReorder.Remove(Node_CompleteReorder);
                nodeWindow.OnNodeMoved.Remove(Node_Moved);
                nodeWindow.OnNodeCollapseChanged.Remove(Node_CollapseChange);
                nodeWindow.OnNodeResized.Remove(Node_Resized);

                AllNodes.Remove(nodeWindow);
                OrderAllNodesCorrectly();
                nodeWindow.RemovedFromWorkspace();
                if (nodeWindow.HasChain)
                {
                    RemoveChildChain(nodeWindow.NodeChain);
                }

                SetModified(true, true);
            }
            else
            {
                DnDComment comment = _gadget as DnDComment;
                if (comment != null)
                {
                    AllComments.Remove(comment);
                    SetModified(true, true);
                }
                else if (m_reorderGhosts != null)
                {
                    DnDNodeReorderGhost ghost = _gadget as DnDNodeReorderGhost;
                    if (ghost != null)
                    {
                        m_reorderGhosts.Remove(ghost);
                    }
                }
            }

            return base.RemoveGadget(_gadget);
        }

        public override void Destroy()
        {
            // Unhooks global events, unregisters the module, frees the comment link builder,
            // releases the shared chain reference and the root chain, stops the save timer and
            // closes any open delete dialog.
            base.Destroy();

            if (m_registration_OnProcess_ArrowKeyNavigation != null)
            {
                m_registration_OnProcess_ArrowKeyNavigation.Remove();
            }

            DnDModule.OnPreferencesChanged.Remove(Workspace_OnPreferencesChanged);

            DnDModule.Modules.Remove(m_module);
            DnDManager.UnRegisterModule(m_module);

            if (m_commentChain != null)
            {
                m_commentChain.Free();
                m_commentChain = null;
            }

            if (ChainRef != null)
            {
                ChainRef.Dispose();
                ChainRef.OnDocumentBroadcast.Remove(ReceiveDocumentBroadcast);
            }

            if (RootChain != null)
            {
                RootChain.Dispose();
            }

            if (m_saveTimerInputDelay != null)
            {
                m_saveTimerInputDelay.Stop();
            }

            if (m_deleteDialog != null)
            {
                m_deleteDialog.Close();
            }
        }

        private void RemoveChildChain(DnDNodeChain _chain)
        {
            // Each nested window goes through RemoveGadget, which recurses into deeper chains.
            foreach (DnDNodeWindow item in _chain.Nodes.ToArray())
            {
                RemoveGadget(item);
            }
        }

        private void AddChildChain(DnDNodeChain _chain)
        {
            // Nested windows are added at the GlobalIndex the preceding reindex in AddChildGadget
            // gave them, and AddChildGadget recurses into deeper chains.
            foreach (DnDNodeWindow item in _chain.Nodes.ToArray())
            {
                AddChildGadget(item, item.GlobalIndex);
            }
        }

        private void UpdateChildSpaceArea()
        {
            // Converting the content rectangle's two corners into child space gives the region of
            // node space currently on screen.
            Layout.ConvertRelativePositionToChildSpace(RelativeContentRect.left,
                RelativeContentRect.top, out float left, out float top);
            Layout.ConvertRelativePositionToChildSpace(RelativeContentRect.right,
                RelativeContentRect.bottom, out float right, out float bottom);
            ChildSpaceArea = new rect(left, top, right, bottom, false);
        }

        private static bool CanMultiSelect => Hotkey.IsPressed("Select Multiple") || Hotkey.IsPressed("Select Range");

        public void AddLoadingUI()
        {
            // Builds the DnDLoading layout and adds each gadget, remembering them for
            // RemoveLoadingUI; a missing layout is reported through NorraVio.MissingLayout and
            // nothing is added.
            IList<IGadget> layout = m_module.Package.WindowManager.CreateLayout("DnDLoading");
            if (layout == null)
            {
                NorraVio.MissingLayout("DnDLoading", "AddLoadingUI");
                return;
            }

            m_loadingUI = new List<GUIBase>();
            foreach (GUIBase gadget in layout)
            {
                m_loadingUI.Add(gadget);
                AddGadget(gadget);
            }
        }

        public void RemoveLoadingUI()
        {
            // A second call, or a call without AddLoadingUI, does nothing.
            if (m_loadingUI == null)
            {
                return;
            }

            foreach (GUIBase gadget in m_loadingUI)
            {
                gadget.Destroy();
            }

            m_loadingUI = null;
        }

        public void ShowDeleteDialog(Action _confirmAction)
        {
            // Only one confirmation is open at a time, so an older dialog is closed first;
            // _confirmAction runs only on OK.
            if (m_deleteDialog != null)
            {
                m_deleteDialog.Close();
            }

            m_deleteDialog = ConfirmDialog.ShowDialog(
                "OKCancelDialog", confirmed =>
            {
                if (confirmed == ConfirmDialog.eResult.OK)
                {
                    _confirmAction();
                }
            }, "GMLVisualModule_DeleteNodeMsg", "Dialog_Confirm", "cloud.Languages.GMLVisual.Delete DnD Node");

            if (m_deleteDialog == null)
            {
                return;
            }

            // Clears the field only if the destroyed dialog is still the current one, so closing
            // an older dialog cannot drop the newer reference.
            m_deleteDialog.OnDestroyed.DoEveryTime(_g =>
            {
                if (_g == m_deleteDialog)
                {
                    m_deleteDialog = null;
                }
            });
            m_module.Package.WindowManager.AddWindow(m_deleteDialog);
            m_module.Package.WindowManager.SetFocus(m_deleteDialog);
            m_module.Package.WindowManager.SetOwner(m_deleteDialog);
        }
    }
}
