// Stands in for the GUI toolkit's markdown panel (SolbeTec.GUI.Gadgets.MarkdownPanel): its markdown text, kept.
namespace SolbeTec.GUI.Gadgets
{
    public class MarkdownPanel : GUIBase
    {
        public string MarkdownContent { get; set; }

        public override string DisplayText => MarkdownContent;
    }
}
