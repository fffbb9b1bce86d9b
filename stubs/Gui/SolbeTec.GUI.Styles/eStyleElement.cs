// Stands in for the GUI toolkit's style elements (SolbeTec.GUI.Styles.eStyleElement): the areas of a gadget's style.
namespace SolbeTec.GUI.Styles
{
    public enum eStyleElement
    {
        Content,
        Gutter,
    }
}
