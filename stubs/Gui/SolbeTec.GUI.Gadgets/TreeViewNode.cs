// Stands in for the GUI toolkit's tree view node (SolbeTec.GUI.Gadgets.TreeViewNode): what it shows (its content
// gadget; its text is the content's first label, or its caption) and the nodes under it; a click selects it in its
// tree.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public class TreeViewNode : GUIBase
    {
        public GUIBase Content { get; }
        public string Caption { get; set; }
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

        /// <summary>The tree the node was added to.</summary>
        public TreeView ParentTreeView { get; internal set; }
        public bool HideExpandCollapse { get; set; }
        public virtual bool HasChildren => Nodes.Count > 0;

        public void SetExpandCollapseStyleName(string _style)
        {
        }

        /// <summary>Adds a gadget shown on the node's own row.</summary>
        public void NodeAddGadget(GUIBase _gadget) => AddGadget(_gadget);

        public List<TreeViewNode> Nodes => Gadgets.OfType<TreeViewNode>().ToList();
        /// <summary>The node above (null for a top node).</summary>
        public TreeViewNode ParentNode => Parent as TreeViewNode;
        public bool Selectable { get; set; } = true;
        public bool ExpandOnDoubleClick { get; set; }
        public GUIMeasurement DefaultInsetMargin { get; set; }

        public TreeViewNode()
        {
        }

        public TreeViewNode(GUIBase _content)
        {
            Content = _content;
        }

        public TreeViewNode(GUIBase _content, string _name, string _style)
        {
            Content = _content;
            AddGadget(_content);
            LayoutID = new LayoutID(_name);
            StyleName = _style;
        }

        public override string DisplayText =>
            Content == null ? Caption ?? Gadgets.Where(g => g is not TreeViewNode).SelectMany(g => g.Descendants().Prepend(g)).OfType<Label>().FirstOrDefault()?.DisplayText
                : (Content as Label ?? Content.Descendants().OfType<Label>().FirstOrDefault())?.DisplayText ?? Content.DisplayText;

        public void Expand() => Expanded = true;

        public void Collapse() => Expanded = false;

        /// <summary>The first node below this one (depth first) the test accepts, or null.</summary>
        public TreeViewNode FindNode(Func<TreeViewNode, bool> _test)
        {
            foreach (var node in Nodes)
            {
                if (_test(node))
                    return node;
                if (node.FindNode(_test) is TreeViewNode below)
                    return below;
            }
            return null;
        }

        public void RemoveNode(TreeViewNode _node) => RemoveGadget(_node);

        public void RemoveAllNodes(bool _destroy)
        {
            foreach (var node in Nodes)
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
            if (Selectable)
                (tree as TreeView)?.SelectNode(this);
            base.MouseDown(_buttons);
        }
    }
}
