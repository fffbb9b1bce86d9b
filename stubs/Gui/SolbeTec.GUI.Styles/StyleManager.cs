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

        /// <summary>Publishes the settings object under the style name (the skin's styles are not read headless).</summary>
        public static void Set<T>(T _settings, string _styleName) => Set((object)_settings, _styleName);
    }
}
