/*
 * Keeps a tree of plain data nodes and builds the tree view's GUI rows only for parts that are
 * expanded, so a large tree costs rows only where it is shown. Each data node links to its parent,
 * its children and, once built, its GUI row. CreateNodeFunc is the caller's factory for rows and
 * must be set before a node is added under an expanded parent or a node with data children is
 * expanded. Adding a node makes its row at once only when the parent's row exists and is expanded;
 * otherwise LazyTreeViewNode makes it on expand.
 */
using System.Collections.Generic;
using SolbeTec.GUI.Gadgets;

namespace SolbeTec.Plugins.Debugger.Gadgets;

internal class TreeDataNode
{
    public List<TreeDataNode> Nodes;
    public TreeViewNode GuiNode;
    public TreeDataNode ParentNode;
}

internal class LazyTreeView : TreeView
{
    public delegate LazyTreeViewNode CreateNodeCB(TreeDataNode _dataNode);

    public TreeDataNode RootDataNode { get; private set; }
    public List<TreeDataNode> DataNodes
    {
        get => RootDataNode.Nodes;

        private set
        {
            RootDataNode.Nodes = value;
        }
    }
    public CreateNodeCB CreateNodeFunc;

    public LazyTreeView() : base()
    {
        RootDataNode = new TreeDataNode();
        // The root data node shares the view's own root row, so top-level data nodes get their
        // rows under it.
        RootDataNode.GuiNode = RootNode;
    }

    public void AddDataNode(TreeDataNode _node, TreeDataNode _parentNode)
    {
        if (_parentNode == null)
        {
            // A null parent means the node goes at the top level.
            _parentNode = RootDataNode;
        }
        
        if (_parentNode.Nodes == null)
        {
            _parentNode.Nodes = new List<TreeDataNode>();
        }
                
        _parentNode.Nodes.Add(_node);
        _node.ParentNode = _parentNode;
        
        if (_parentNode.GuiNode != null && _parentNode.GuiNode.Expanded)
        {
            LazyTreeViewNode node = CreateNodeFunc(_node);
            node.DataNode = _node;
            _node.GuiNode = node;
            AddNode(node, _parentNode.GuiNode);
        }
    }

    public void RemoveDataNode(TreeDataNode _node)
    {
        var parentNode = _node.ParentNode;
        if (parentNode != null)
        {
            parentNode.Nodes.Remove(_node);
        }

        if (_node.GuiNode != null)
        {
            RemoveNode(_node.GuiNode);
        }
    }

    public override void RemoveAllNodes()
    {
        // Dropping the data children too means no later expand can rebuild rows from the old data.
        RootDataNode.Nodes = null;
        base.RemoveAllNodes();
    }

    public void SelectDataNode(TreeDataNode _node, bool _scrollToNode = false, bool _addToSelection = false)
    {
        // Make sure all parents are expanded
        System.Collections.Generic.List<TreeDataNode> expandedList = new System.Collections.Generic.List<TreeDataNode>();
        // Ancestors are gathered from the node upwards, stopping before the root data node.
        TreeDataNode parent = _node.ParentNode;
        while(parent != RootDataNode && parent != null)
        {
            expandedList.Add(parent);
            parent = parent.ParentNode;
        }
                
        // Expand nodes starting at the top of the tree
        for(var i=expandedList.Count-1; i>=0; i--)
        {
            var node = expandedList[i];
            if (node.GuiNode != null)
            {
                node.GuiNode.Expanded = true;
            }
        }
                
        // Ancestors without a GUI row are skipped above, and the node is selected only if it has a
        // row of its own.
        if (_node.GuiNode != null)
        {
            SelectNode(_node.GuiNode, true, _scrollToNode, _addToSelection);
        }
    }
}

internal class LazyTreeViewNode : TreeViewNode
{
    public TreeDataNode DataNode;

    /// <summary>
    /// The cast assumes this row belongs to a LazyTreeView.
    /// </summary>
    private LazyTreeView ParentLazyTree => (LazyTreeView)ParentTreeView;
    
    /// <summary>
    /// Child rows are built on expand for data children that have no GUI row yet, so later expands
    /// do not add existing ones again.
    /// </summary>
    protected override void ExpandCollapse()
    {
        // Datanode Expanding
        if (Expanded && 
            DataNode.Nodes != null && DataNode.Nodes.Count > 0)
        {
            // Need to populate the gui nodes
            foreach (var childNode in DataNode.Nodes)
            {
                if (childNode.GuiNode != null)
                {
                    continue;
                }
                var node = ParentLazyTree.CreateNodeFunc(childNode);
                node.DataNode = childNode;
                childNode.GuiNode = node;
                ParentLazyTree.AddNode(node, this);
            }
        }
        
        // Rows are added before the base call, which runs for both expand and collapse.
        base.ExpandCollapse();
    }

    /// <summary>
    /// Answered from the data, so a row reports children before any child row has been built, which
    /// lets it be expanded.
    /// </summary>
    public override bool HasChildren => DataNode != null && DataNode.Nodes is { Count: > 0 };
}
