// Stands in for the GUI toolkit's tree view (SolbeTec.GUI.Gadgets.TreeView): nodes under nodes; a click on a
// node selects it as the user's does, raising OnNodeSelected. A tree that builds on its root node (RootNode) has one,
// expanded, made when first asked for.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public delegate void NodeSelected(TreeViewNode _node);

    public class TreeView : GUIBase
    {
        public List<TreeViewNode> SelectedNodes { get; } = new List<TreeViewNode>();

        public WeakEvent<NodeSelected> OnNodeSelected { get; } = new WeakEvent<NodeSelected>();

        /// <summary>Adds a node showing the item (or the node itself) under the parent node (or the top).</summary>
        public TreeViewNode AddNode(GUIBase _item, TreeViewNode _parent)
        {
            var node = _item as TreeViewNode ?? new TreeViewNode(_item);
            (_parent ?? (GUIBase)this).AddGadget(node);
            return node;
        }

        private TreeViewNode m_rootNode;

        public TreeViewNode RootNode
        {
            get
            {
                if (m_rootNode == null)
                {
                    m_rootNode = new TreeViewNode { Expanded = true, ParentTreeView = this };
                    AddGadget(m_rootNode);
                }
                return m_rootNode;
            }
        }

        public bool HideTreeLinesAtRoot { get; set; }
        public bool ShowTreeLines { get; set; }

        /// <summary>Adds the node under the parent node (the tree's own when null).</summary>
        public void AddNode(TreeViewNode _node, TreeViewNode _parent)
        {
            _node.ParentTreeView = this;
            AddNode((GUIBase)_node, _parent);
        }

        public void RemoveNode(TreeViewNode _node)
        {
            _node.Parent?.RemoveGadget(_node);
            SelectedNodes.Remove(_node);
        }

        public virtual void RemoveAllNodes()
        {
            foreach (var node in (m_rootNode ?? (GUIBase)this).Gadgets.OfType<TreeViewNode>().Where(n => n != m_rootNode).ToList())
                RemoveNode(node);
        }

        /// <summary>Selects the node (or adds it to the selection).</summary>
        public void SelectNode(TreeViewNode _node, bool _select, bool _scrollTo = false, bool _addToSelection = false)
        {
            if (!_addToSelection)
                SelectedNodes.Clear();
            if (_select && _node != null)
            {
                SelectedNodes.Add(_node);
                OnNodeSelected.Throw(_node);
            }
        }

        public void ClearSelectedNodes() => SelectedNodes.Clear();

        public void SelectNode(TreeViewNode _node)
        {
            SelectedNodes.Clear();
            SelectedNodes.Add(_node);
            OnNodeSelected.Throw(_node);
        }
    }
}
