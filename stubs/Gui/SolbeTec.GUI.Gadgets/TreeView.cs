// Stands in for the GUI toolkit's tree view (SolbeTec.GUI.Gadgets.TreeView): nodes (TreeViewNode) under a root node,
// each holding its gadgets and child nodes; a node is expanded or collapsed, one or more are selected. Nothing is drawn.
namespace SolbeTec.GUI.Gadgets
{
    public class TreeView : ScrollPanel
    {
        public TreeView()
        {
            RootNode = new TreeViewNode { Expanded = true };
            RootNode.ParentTreeView = this;
            AddGadget(RootNode);
        }

        public TreeViewNode RootNode { get; }
        public bool HideTreeLinesAtRoot { get; set; }
        public bool ShowTreeLines { get; set; }
        public List<TreeViewNode> SelectedNodes { get; } = new List<TreeViewNode>();

        public void AddNode(TreeViewNode _node, TreeViewNode _parent)
        {
            _parent ??= RootNode;
            _node.ParentTreeView = this;
            _parent.Nodes.Add(_node);
            _parent.AddGadget(_node);
        }

        public void RemoveNode(TreeViewNode _node)
        {
            if (_node.Parent is TreeViewNode parent)
            {
                parent.Nodes.Remove(_node);
                parent.RemoveGadget(_node);
            }
            SelectedNodes.Remove(_node);
        }

        public virtual void RemoveAllNodes()
        {
            foreach (var node in RootNode.Nodes.ToList())
                RemoveNode(node);
        }

        public void SelectNode(TreeViewNode _node, bool _select, bool _scrollTo = false, bool _addToSelection = false)
        {
            if (!_addToSelection)
                SelectedNodes.Clear();
            if (_select && _node != null)
                SelectedNodes.Add(_node);
        }
    }

    public class TreeViewNode : GUIBase
    {
        private bool m_expanded;

        public TreeView ParentTreeView { get; internal set; }
        public List<TreeViewNode> Nodes { get; } = new List<TreeViewNode>();
        public bool HideExpandCollapse { get; set; }
        public virtual bool HasChildren => Nodes.Count > 0;

        public bool Expanded
        {
            get => m_expanded;
            set
            {
                if (m_expanded == value)
                    return;
                m_expanded = value;
                ExpandCollapse();
            }
        }

        /// <summary>The node opened or closed (its children are shown or not).</summary>
        protected virtual void ExpandCollapse()
        {
            foreach (var node in Nodes)
                node.Visible = m_expanded;
        }

        public void SetExpandCollapseStyleName(string _style)
        {
        }

        /// <summary>Adds a gadget shown on the node's own row.</summary>
        public void NodeAddGadget(GUIBase _gadget) => AddGadget(_gadget);

        public override string DisplayText => string.Join(" ", Gadgets.Where(g => g is not TreeViewNode).Select(g => g.DisplayText).Where(t => t != null));
    }
}
