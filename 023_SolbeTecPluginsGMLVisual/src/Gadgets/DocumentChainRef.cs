/*
 * Wraps a DocumentRef shared by several workspaces, counting references and relaying document
 * changes to listeners as broadcasts. Update saves a workspace's root-chain nodes into the
 * document asynchronously and suppresses its own change notification while that save is pending.
 * StartUndo snapshots the document content and layout, and FinalizeUndo compares them with the
 * current state and registers an undoable action that restores either side. Dispose releases one
 * reference and removes this chain from DnDWorkspace.DocumentChainLookup once none remain.
 */
#region Using

using System;
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using SolbeTec.DnD;
using SolbeTec.GUI.Gadgets.Documents;
using SolbeTec.Core.Utils;

#endregion // Using

namespace SolbeTec.Plugins.GMLVisual.Gadgets
{
    public class DocumentChainRef
    {
        public delegate void DocumentBroadcast(DnDWorkspace _workspace);

        /// <summary>
        /// Content and layout snapshots taken by StartUndo and consumed by FinalizeUndo.
        /// </summary>
        private string m_undoDocument;
        private XmlDocument m_undoLayout;
        /// <summary>
        /// A counter rather than a flag, so overlapping saves keep notifications suppressed until
        /// the last one completes.
        /// </summary>
        private int m_ignoreUpdated;
        public readonly DocumentRef Document;

        public bool UndoStarted { get; private set; }
        public int RefCount { get; private set; } = 0;

        #region Events

        public WeakEventStruct<DocumentBroadcast> OnDocumentBroadcast = new WeakEventStruct<DocumentBroadcast>();

        #endregion // Events

        public DocumentChainRef(DocumentRef _document)
        {
            Document = _document;
            // The constructor counts as the first reference, so RefCount starts at 1.
            IncRefCount();
            Document.DocumentUpdated.DoEveryTime(DocumentUpdated);
        }

        private void DocumentUpdated(string _contents)
        {
            if (m_ignoreUpdated > 0)
            {
                return;
            }

            if (OnDocumentBroadcast.HasListeners)
            {
                // Changes coming from the document are broadcast with a null workspace, while
                // Broadcast passes the originating workspace.
                OnDocumentBroadcast.Throw(null);
            }
        }

        public void Update(DnDWorkspace _workspace, Action _onComplete = null)
        {
            // Raised before the save starts, so the change notification caused by this save is not
            // rebroadcast; the completion callback lowers it again.
            ++m_ignoreUpdated;

            DnDManager.SaveDocumentAsync(_workspace.RootChain.Nodes.Select(_n => _n.Node), Document,
            (_save) =>
            {
                --m_ignoreUpdated;

                if (_onComplete != null)
                {
                    _onComplete();
                }
            }, eDnDConversionFlags.None, false);
        }

        public void Broadcast(DnDWorkspace _workspace)
        {
            if (OnDocumentBroadcast.HasListeners)
            {
                OnDocumentBroadcast.Throw(_workspace);
            }
        }

        public void StartUndo(XmlDocument _currentLayout)
        {
            // While an undo is open, later calls keep the first snapshot.
            if (UndoStarted)
            {
                return;
            }

            m_undoLayout = _currentLayout;
            m_undoDocument = Document.DocumentContent;
            UndoStarted = true;
        }

        public void FinalizeUndo(DnDModule _module, XmlDocument _layout)
        {
            if (!UndoStarted)
            {
                return;
            }

            UndoStarted = false;

            string currentDoc = m_undoDocument;
            string newDoc = Document.DocumentContent;

            XmlDocument oldLayout = m_undoLayout;
            // A null layout means the layout is unchanged; the comparison is by reference.
            XmlDocument newLayout = _layout ?? oldLayout;
            bool isLayoutIdentical = newLayout == oldLayout;

            if (isLayoutIdentical && currentDoc == newDoc)
            {
                return; // Nothing undo worthy happened.
            }

            UndoManager.SetContext(_module);
            UndoManager.UndoableAction("DnD Document Updated", () =>
            {
                if (!isLayoutIdentical)
                {
                    DnDManager.UpdateDocumentLayout(Document, oldLayout);
                }
                // Listeners are notified directly when Document.Update returns false or the layout
                // was swapped, so views refresh in both cases.
                if (!Document.Update(currentDoc) || !isLayoutIdentical)
                {
                    DocumentUpdated(currentDoc);
                }
                _module.SetResourceDirty();
                _module.UpdateLivePreview();
            },
            () =>
            {
                if (!isLayoutIdentical)
                {
                    DnDManager.UpdateDocumentLayout(Document, newLayout);
                }
                if (!Document.Update(newDoc) || !isLayoutIdentical)
                {
                    DocumentUpdated(newDoc);
                }
                _module.SetResourceDirty();
                _module.UpdateLivePreview();
            }, this);

            // The resource is marked dirty when the action is recorded, as well as on each undo
            // and redo.
            _module.SetResourceDirty();
        }

        public void IncRefCount()
        {
            ++RefCount;
            Document.IncRefCount();
        }

        public void Dispose()
        {
            --RefCount;
            // Each Dispose releases one document reference, pairing with IncRefCount.
            Document.RemoveThisReference();
            if (RefCount > 0)
            {
                return;
            }
            // The lookup entry is removed only when the last reference goes; for example, two
            // IncRefCount-backed holders need two Dispose calls.
            if (DnDWorkspace.DocumentChainLookup.ContainsKey(Document))
            {
                DnDWorkspace.DocumentChainLookup.Remove(Document);
            }
        }
    }
}
