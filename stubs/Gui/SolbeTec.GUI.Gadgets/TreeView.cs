// Stands in for the GUI toolkit's tree view (SolbeTec.GUI.Gadgets.TreeView): its nodes under a root node (or under
// the nodes its layout gives) and the selected ones; a click on a node, or SelectNode by its text, selects it as the
// user's does, raising OnNodeSelected and OnSelectedNodesChanged.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public delegate void NodeSelected(TreeViewNode _node);

    public delegate void SelectedNodesChanged(List<TreeViewNode> _nodes);

    public class TreeView : GUIBase
    {
        public TreeViewNode RootNode { get; } = new TreeViewNode();
        public List<TreeViewNode> Nodes => RootNode.Nodes;
        public List<TreeViewNode> SelectedNodes { get; } = new List<TreeViewNode>();
        public bool AcceptDraggedNodes { get; set; }
        public bool RequireRender { get; set; }
        public bool ClearSelectionOnEmptyClick { get; set; }

        public WeakEvent<NodeSelected> OnNodeSelected { get; } = new WeakEvent<NodeSelected>();
        public WeakEvent<SelectedNodesChanged> OnSelectedNodesChanged { get; } = new WeakEvent<SelectedNodesChanged>();

        public TreeView()
        {
            AddGadget(RootNode);
            RootNode.ParentTreeView = this;
            RootNode.Expand();
        }

        public bool HideTreeLinesAtRoot { get; set; }
        public bool ShowTreeLines { get; set; }

        /// <summary>Adds the node under the parent node (the root when null): the node belongs to this tree.</summary>
        public void AddNode(TreeViewNode _node, TreeViewNode _parent)
        {
            _node.ParentTreeView = this;
            AddNode((GUIBase)_node, _parent);
        }

        /// <summary>Takes every node off the root.</summary>
        public virtual void RemoveAllNodes()
        {
            foreach (var node in RootNode.Nodes)
                RemoveNode(node);
        }

        /// <summary>Selects the node, as the user's click does (raising the selection events when _select; added to the
        /// selection when _addToSelection); scrolled to, it is shown expanded.</summary>
        public void SelectNode(TreeViewNode _node, bool _select, bool _scrollTo = false, bool _addToSelection = false)
        {
            if (_scrollTo)
                _node?.Expand();
            if (!_addToSelection)
                SelectedNodes.Clear();
            if (_node == null)
                return;
            SelectedNodes.Add(_node);
            if (_select)
            {
                OnNodeSelected.Throw(_node);
                OnSelectedNodesChanged.Throw(SelectedNodes);
            }
        }

        public TreeViewNode SelectedNode
        {
            get => SelectedNodes.FirstOrDefault();
            set
            {
                SelectedNodes.Clear();
                if (value != null)
                    SelectedNodes.Add(value);
            }
        }

        /// <summary>Adds a node showing the item (or the node itself) under the parent node (or the root), at the index
        /// among its siblings (-1: last).</summary>
        public TreeViewNode AddNode(GUIBase _item, TreeViewNode _parent, int _index = -1)
        {
            var node = _item as TreeViewNode ?? new TreeViewNode(_item);
            (_parent ?? RootNode).AddGadget(node);
            if (_index >= 0)
            {
                var siblings = (_parent ?? RootNode).Gadgets;
                siblings.Remove(node);
                siblings.Insert(Math.Min(_index, siblings.Count), node);
            }
            return node;
        }

        public void RemoveNode(TreeViewNode _node)
        {
            SelectedNodes.Remove(_node);
            _node.Parent?.RemoveGadget(_node);
        }

        public void ClearSelectedNodes() => SelectedNodes.Clear();

        public void SelectNode(TreeViewNode _node)
        {
            SelectedNode = _node;
            OnNodeSelected.Throw(_node);
            OnSelectedNodesChanged.Throw(SelectedNodes);
        }

        /// <summary>The first node (depth first) the test accepts, or null.</summary>
        public TreeViewNode FindNode(Func<TreeViewNode, bool> _test) => RootNode.FindNode(_test);

        /// <summary>Scrolls the tree to show the node (headless, every node shows).</summary>
        public void ScrollToNode(TreeViewNode _node)
        {
        }

        /// <summary>The user selects the node showing the text (the first found, depth first).</summary>
        public virtual bool SelectNode(string _text)
        {
            TreeViewNode found = FindNode(_text);
            if (found == null)
                return false;
            SelectNode(found);
            return true;
        }

        /// <summary>The first node showing the text, depth first, or null.</summary>
        protected TreeViewNode FindNode(string _text)
        {
            TreeViewNode found = null;
            foreach (var top in Gadgets.OfType<TreeViewNode>())
                VisitNodes(top, _node => found ??= _node != RootNode && _node.DisplayText == _text ? _node : null);
            return found;
        }

        /// <summary>Calls _visit on the node and every node below it, depth first.</summary>
        public static void VisitNodes(TreeViewNode _node, Action<TreeViewNode> _visit)
        {
            if (_node == null)
                return;
            _visit(_node);
            foreach (var child in _node.Nodes)
                VisitNodes(child, _visit);
        }
    }
}
