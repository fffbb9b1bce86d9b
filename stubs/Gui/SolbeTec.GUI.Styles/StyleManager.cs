// Stands in for the GUI toolkit's style manager (SolbeTec.GUI.Styles.StyleManager): a gadget's style by name.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Styles
{
    public static class StyleManager
    {
        public static Colour DefaultFontIconColour => Colour.White;
        public static Colour DefaultBGColour => Colour.NOALPHA_Black;

        public static void Set(object _gadget, string _styleName)
        {
            if (_gadget is GUIBase gadget)
                gadget.StyleName = _styleName;
        }
    }
}
