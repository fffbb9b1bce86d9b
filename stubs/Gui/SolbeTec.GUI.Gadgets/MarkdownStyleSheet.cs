// Stands in for the GUI toolkit's markdown style sheet (SolbeTec.GUI.Gadgets.MarkdownStyleSheet): the styles of a markdown
// panel's parts (their names are GUIStyle's).
using SolbeTec.GUI.Styles;

namespace SolbeTec.GUI.Gadgets
{
    public class MarkdownStyleSheet : GUIStyle
    {
    }
}
