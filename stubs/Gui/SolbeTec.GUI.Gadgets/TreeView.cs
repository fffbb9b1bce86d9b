// Stands in for the GUI toolkit's tree view (SolbeTec.GUI.Gadgets.TreeView): its nodes under a root node and the
// selected ones; SelectNode picks a node by its text as the user's click does and raises OnSelectedNodesChanged.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public delegate void SelectedNodesChanged(List<TreeViewNode> _nodes);

    public class TreeView : GUIBase
    {
        public TreeViewNode RootNode { get; } = new TreeViewNode();
        public List<TreeViewNode> Nodes => RootNode.Nodes;
        public List<TreeViewNode> SelectedNodes { get; } = new List<TreeViewNode>();
        public bool AcceptDraggedNodes { get; set; }
        public bool RequireRender { get; set; }

        public WeakEvent<SelectedNodesChanged> OnSelectedNodesChanged { get; } = new WeakEvent<SelectedNodesChanged>();

        public TreeView()
        {
            AddGadget(RootNode);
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

        public void AddNode(TreeViewNode _node, TreeViewNode _parent, int _index = -1)
        {
            (_parent ?? RootNode).AddGadget(_node);
            if (_index >= 0)
            {
                var siblings = (_parent ?? RootNode).Gadgets;
                siblings.Remove(_node);
                siblings.Insert(Math.Min(_index, siblings.Count), _node);
            }
        }

        public void RemoveNode(TreeViewNode _node)
        {
            SelectedNodes.Remove(_node);
            _node.Parent?.RemoveGadget(_node);
        }

        public void ClearSelectedNodes() => SelectedNodes.Clear();

        /// <summary>The user selects the node showing the text (the first found, depth first).</summary>
        public virtual bool SelectNode(string _text)
        {
            TreeViewNode found = FindNode(_text);
            if (found == null)
                return false;
            SelectedNode = found;
            OnSelectedNodesChanged.Throw(SelectedNodes);
            return true;
        }

        /// <summary>The first node showing the text, depth first, or null.</summary>
        protected TreeViewNode FindNode(string _text)
        {
            TreeViewNode found = null;
            VisitNodes(RootNode, _node => found ??= _node != RootNode && _node.DisplayText == _text ? _node : null);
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
