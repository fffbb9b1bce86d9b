// Stands in for the GUI toolkit's style manager (SolbeTec.GUI.Styles.StyleManager): the skin's default colours.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Styles
{
    public static class StyleManager
    {
        public static Colour DefaultFontIconColour => Colour.White;
    }
}
