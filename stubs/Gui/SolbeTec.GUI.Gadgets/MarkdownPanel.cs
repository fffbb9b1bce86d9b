// Stands in for the GUI toolkit's markdown panel (SolbeTec.GUI.Gadgets.MarkdownPanel): its markdown text, kept.
// ResolveCodeBlockTokens is how the panel colours a code block: the code editor sets it.
using Graphics.Text;
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public class MarkdownPanel : GUIBase
    {
        /// <summary>A coloured run of a code block's text (null ends a line).</summary>
        public sealed record Token(string Text, Colour Colour, string ClassName);

        public delegate bool CodeBlockTokenResolver(string _source, string _langId, out IReadOnlyList<Token> _tokens, out HbFontFace _font);

        public static CodeBlockTokenResolver ResolveCodeBlockTokens { get; set; }

        public ContextMenu ContextMenu { get; } = new ContextMenu();
        public float ResizeWidth { get; set; }

        public void ForceUpdateContent()
        {
        }

        public string MarkdownContent { get; set; }

        public override string DisplayText => MarkdownContent;
    }
}
