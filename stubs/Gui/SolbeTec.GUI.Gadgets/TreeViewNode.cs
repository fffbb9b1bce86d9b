// Stands in for the GUI toolkit's tree view node (SolbeTec.GUI.Gadgets.TreeViewNode): the gadgets it shows and the nodes
// under it, in order; a mouse press on it selects it in its tree.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public class TreeViewNode : GUIBase
    {
        /// <summary>The nodes under this one, in order.</summary>
        public List<TreeViewNode> Nodes { get; } = new List<TreeViewNode>();
        public TreeViewNode ParentNode { get; internal set; }
        public TreeView Tree { get; internal set; }
        public bool Expanded { get; private set; }
        public bool Selectable { get; set; } = true;
        public bool ExpandOnDoubleClick { get; set; }
        public GUIMeasurement DefaultInsetMargin { get; set; }

        /// <summary>Adds a gadget the node shows (its caption, its value).</summary>
        public void NodeAddGadget(GUIBase _gadget) => AddGadget(_gadget);

        public void Expand() => Expanded = true;

        public void Collapse() => Expanded = false;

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

        public override void MouseDown(eMouseButtons _buttons = eMouseButtons.Left)
        {
            base.MouseDown(_buttons);
            if (Selectable)
                Tree?.SelectNode(this);
        }
    }
}
