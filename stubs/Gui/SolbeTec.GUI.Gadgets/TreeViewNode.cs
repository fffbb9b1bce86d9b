// Stands in for the GUI toolkit's tree node (SolbeTec.GUI.Gadgets.TreeViewNode): what it shows (a gadget: its item,
// or a content gadget put in the node, whose first label it shows) and the nodes under it; a click selects it in
// its tree.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public class TreeViewNode : GUIBase
    {
        public GUIBase Item { get; }
        public string Caption { get; set; }
        public bool Expanded { get; private set; }
        public List<TreeViewNode> Nodes => Gadgets.OfType<TreeViewNode>().ToList();

        public TreeViewNode()
        {
        }

        public TreeViewNode(GUIBase _item)
        {
            Item = _item;
        }

        /// <summary>A node named _name holding the content gadget (among its children), in the style.</summary>
        public TreeViewNode(GUIBase _content, string _name, string _style)
        {
            Item = _content;
            AddGadget(_content);
            LayoutID = new LayoutID(_name);
            StyleName = _style;
        }

        public override string DisplayText => Item == null ? Caption
            : Item.Parent == this ? (Item as Label ?? Item.Descendants().OfType<Label>().FirstOrDefault())?.DisplayText ?? Item.DisplayText
            : Item.DisplayText ?? Caption;

        public void Expand() => Expanded = true;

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
