// Stands in for the GUI toolkit's tree node (SolbeTec.GUI.Gadgets.TreeViewNode): what it shows (a gadget) and
// the nodes under it; a click selects it in its tree.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public class TreeViewNode : GUIBase
    {
        public GUIBase Item { get; }
        public string Caption { get; set; }
        public List<TreeViewNode> Nodes => Gadgets.OfType<TreeViewNode>().ToList();

        /// <summary>The tree the node was added to.</summary>
        public TreeView ParentTreeView { get; internal set; }
        public bool HideExpandCollapse { get; set; }
        public virtual bool HasChildren => Nodes.Count > 0;

        private bool m_expanded;

        /// <summary>The node opened (its nodes shown) or closed.</summary>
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

        public TreeViewNode()
        {
        }

        public TreeViewNode(GUIBase _item)
        {
            Item = _item;
        }

        public override string DisplayText => Item?.DisplayText ?? Caption;

        public void RemoveNode(TreeViewNode _node) => RemoveGadget(_node);

        public void RemoveAllNodes(bool _destroy)
        {
            foreach (var node in Nodes.ToList())
            {
                RemoveGadget(node);
                if (_destroy)
                    node.Destroy();
            }
        }

        public override void MouseDown(eMouseButtons _buttons = eMouseButtons.Left)
        {
            GUIBase tree = Parent;
            while (tree != null && tree is not TreeView)
                tree = tree.Parent;
            (tree as TreeView)?.SelectNode(this);
            base.MouseDown(_buttons);
        }
    }
}
