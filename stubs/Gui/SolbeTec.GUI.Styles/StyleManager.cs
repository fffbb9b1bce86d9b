// Stands in for the GUI toolkit's style manager (SolbeTec.GUI.Styles.StyleManager): which style an object's [CSS]
// properties are read from is kept; no skin styles are read headless, so the properties keep their own values.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Styles
{
    public static class StyleManager
    {
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<object, string> ms_styles = new();

        public static Colour DefaultBGColour => Colour.NOALPHA_Black;

        public static void Set(object _target, string _style) => ms_styles.AddOrUpdate(_target, _style);

        /// <summary>The style the object's properties come from, or null.</summary>
        public static string GetStyle(object _target) => ms_styles.TryGetValue(_target, out var style) ? style : null;
    }
}
