// Stands in for the GUI toolkit's tree node (SolbeTec.GUI.Gadgets.TreeViewNode): what it shows (a gadget) and
// the nodes under it; a click selects it in its tree.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public class TreeViewNode : GUIBase
    {
        public GUIBase Item { get; }
        public string Caption { get; set; }
        public IEnumerable<TreeViewNode> Nodes => Gadgets.OfType<TreeViewNode>();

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
