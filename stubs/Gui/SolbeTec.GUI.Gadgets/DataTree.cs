// Stands in for the GUI toolkit's data tree (SolbeTec.GUI.Gadgets.DataTree<T>): a tree view of a list of data
// items, each shown by the gadget CreateNodeGadget makes and UpdateNodeGadget fills; selecting a node (by its text,
// as the user's click does) selects its item and raises OnSelectionChanged.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public class DataTree<T> : TreeView where T : class
    {
        public Func<T, GUIBase> CreateNodeGadget { get; set; }
        public Action<GUIBase, T> UpdateNodeGadget { get; set; }
        public Func<T, IEnumerable<T>> GetNodeChildren { get; set; }
        public bool MultiSelect { get; set; }

        public List<T> SelectedItems { get; } = new List<T>();
        public new T SelectedNode => SelectedItems.FirstOrDefault();

        public WeakEvent<Action<List<T>>> OnSelectionChanged { get; } = new WeakEvent<Action<List<T>>>();

        private List<T> m_source;
        private readonly Dictionary<TreeViewNode, T> m_items = new Dictionary<TreeViewNode, T>();

        /// <summary>The top items; setting it makes the nodes anew.</summary>
        public List<T> SourceList
        {
            get => m_source;
            set
            {
                m_source = value;
                foreach (var node in Nodes)
                    RemoveNode(node);
                m_items.Clear();
                SelectedItems.Clear();
                foreach (var item in m_source ?? new List<T>())
                    AddItem(item, RootNode);
            }
        }

        private void AddItem(T _item, TreeViewNode _parent)
        {
            var gadget = CreateNodeGadget(_item);
            UpdateNodeGadget?.Invoke(gadget, _item);
            var node = new TreeViewNode(gadget, "dataTreeNode", null);
            AddNode(node, _parent);
            m_items[node] = _item;
            foreach (var child in GetNodeChildren?.Invoke(_item) ?? Enumerable.Empty<T>())
                AddItem(child, node);
        }

        /// <summary>Shows each item's state again in its gadget.</summary>
        public void RefreshGadgets()
        {
            foreach (var (node, item) in m_items)
                UpdateNodeGadget?.Invoke(node.Content, item);
        }

        public void SelectSingleNodeOnly(T _item)
        {
            SelectedItems.Clear();
            if (_item != null)
                SelectedItems.Add(_item);
            OnSelectionChanged.Throw(SelectedItems.ToList());
        }

        public new void ClearSelectedNodes()
        {
            SelectedItems.Clear();
            base.ClearSelectedNodes();
        }

        public override bool SelectNode(string _text)
        {
            var node = FindNode(_text);
            if (node == null || !m_items.TryGetValue(node, out var item))
                return false;
            base.SelectedNode = node;
            SelectSingleNodeOnly(item);
            return true;
        }
    }
}
