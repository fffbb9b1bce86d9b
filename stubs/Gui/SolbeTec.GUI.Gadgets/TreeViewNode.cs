// Stands in for the GUI toolkit's tree view node (SolbeTec.GUI.Gadgets.TreeViewNode): shows its content gadget
// (its text is the content's first label); the content and the child nodes are its children.
namespace SolbeTec.GUI.Gadgets
{
    public class TreeViewNode : GUIBase
    {
        public GUIBase Content { get; }
        public object Tag { get; set; }
        public bool Expanded { get; private set; }

        public List<TreeViewNode> Nodes => Gadgets.OfType<TreeViewNode>().ToList();

        public TreeViewNode()
        {
        }

        public TreeViewNode(GUIBase _content, string _name, string _style)
        {
            Content = _content;
            AddGadget(_content);
            LayoutID = new LayoutID(_name);
            StyleName = _style;
        }

        public override string DisplayText =>
            Content == null ? null : (Content as Label ?? Content.Descendants().OfType<Label>().FirstOrDefault())?.DisplayText ?? Content.DisplayText;

        public void Expand() => Expanded = true;
    }
}
