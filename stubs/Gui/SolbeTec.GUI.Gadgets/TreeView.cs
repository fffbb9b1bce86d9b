// Stands in for the GUI toolkit's tree view (SolbeTec.GUI.Gadgets.TreeView): nodes under nodes; a click on a
// node selects it as the user's does, raising OnNodeSelected.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public delegate void NodeSelected(TreeViewNode _node);

    public class TreeView : GUIBase
    {
        public List<TreeViewNode> SelectedNodes { get; } = new List<TreeViewNode>();

        public WeakEvent<NodeSelected> OnNodeSelected { get; } = new WeakEvent<NodeSelected>();

        /// <summary>Adds a node showing the item (or the node itself) under the parent node (or the top).</summary>
        public TreeViewNode AddNode(GUIBase _item, TreeViewNode _parent)
        {
            var node = _item as TreeViewNode ?? new TreeViewNode(_item);
            (_parent ?? (GUIBase)this).AddGadget(node);
            return node;
        }

        public void ClearSelectedNodes() => SelectedNodes.Clear();

        public void SelectNode(TreeViewNode _node)
        {
            SelectedNodes.Clear();
            SelectedNodes.Add(_node);
            OnNodeSelected.Throw(_node);
        }
    }
}
