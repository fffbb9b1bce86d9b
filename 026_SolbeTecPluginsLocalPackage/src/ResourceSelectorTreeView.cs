using System;
using System.Collections.Generic;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Resources;

namespace SolbeTec.Plugins.LocalPackage
{
    /// <summary>
    /// The resource selector's tree of a project's resources (no file declares the class; written from its callers):
    /// nodes dragged from its partner tree are dropped on it, and the source tree knows which resources were added
    /// to the selection.
    /// </summary>
    internal class ResourceSelectorTreeView : TreeView
    {
        /// <summary>The layout name of the node labels.</summary>
        public LayoutID LabelLayoutId { get; set; } = new LayoutID("resource_label");

        public TreeView DragSource { get; private set; }
        private Action m_onDrop;

        public HashSet<ResourceBase> AddedResources { get; private set; } = new HashSet<ResourceBase>();

        /// <summary>Nodes dragged from _source and dropped here run _onDrop (as its button would).</summary>
        public void InitDragDrop(TreeView _source, Action _onDrop)
        {
            DragSource = _source;
            m_onDrop = _onDrop;
        }

        /// <summary>The partner's selected nodes are dropped on this tree.</summary>
        public void DropDraggedNodes()
        {
            if (AcceptDraggedNodes)
                m_onDrop?.Invoke();
        }

        public void SetAddedResources(HashSet<ResourceBase> _resources)
        {
            AddedResources = new HashSet<ResourceBase>(_resources ?? new HashSet<ResourceBase>());
        }
    }
}
