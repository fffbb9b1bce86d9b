// Stands in for the GUI toolkit's tree view (SolbeTec.GUI.Gadgets.TreeView): its nodes, in order (its top nodes are its
// children), and the node selected; a mouse press on a node selects it as the user's click does (OnNodeSelected).
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public delegate void NodeSelected(TreeViewNode _node);

    public class TreeView : GUIBase
    {
        /// <summary>The node above the top nodes (not shown); its Nodes are the tree's top nodes.</summary>
        public TreeViewNode RootNode { get; }

        public TreeView()
        {
            RootNode = new TreeViewNode { Tree = this };
        }

        public List<TreeViewNode> Nodes => RootNode.Nodes;
        public TreeViewNode SelectedNode { get; private set; }
        public bool AcceptDraggedNodes { get; set; }
        public bool ClearSelectionOnEmptyClick { get; set; }

        public WeakEvent<NodeSelected> OnNodeSelected { get; } = new WeakEvent<NodeSelected>();

        /// <summary>Adds the node under the parent (the top when null), at the index (the end when negative).</summary>
        public void AddNode(TreeViewNode _node, TreeViewNode _parent, int _index = -1)
        {
            var parent = _parent ?? RootNode;
            _node.Tree = this;
            _node.ParentNode = _parent;
            parent.Nodes.Remove(_node);
            parent.Nodes.Insert(_index < 0 || _index > parent.Nodes.Count ? parent.Nodes.Count : _index, _node);
            (_parent == null ? (GUIBase)this : _parent).AddGadget(_node);
        }

        public void RemoveNode(TreeViewNode _node)
        {
            (_node.ParentNode ?? RootNode).Nodes.Remove(_node);
            _node.RemoveFromParent();
            if (SelectedNode == _node)
                SelectedNode = null;
        }

        /// <summary>Selects the node (raising OnNodeSelected when _notify), as the user's click does.</summary>
        public void SelectNode(TreeViewNode _node, bool _notify = true, bool _expand = false, bool _scrollTo = false)
        {
            SelectedNode = _node;
            if (_expand)
                _node?.Expand();
            if (_notify)
                OnNodeSelected.Throw(_node);
        }

        /// <summary>The first node (depth first) the test accepts, or null.</summary>
        public TreeViewNode FindNode(Func<TreeViewNode, bool> _test) => RootNode.FindNode(_test);

        /// <summary>Scrolls the tree to show the node (headless, every node shows).</summary>
        public void ScrollToNode(TreeViewNode _node)
        {
        }
    }
}
