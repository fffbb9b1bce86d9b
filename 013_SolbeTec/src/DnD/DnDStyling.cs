using SolbeTec.Core.Utils;

namespace SolbeTec.DnD.Styling
{
    /// <summary>How a visual action's blocks look (no file declares it; written from its callers): their colour.</summary>
    public class DnDStyling
    {
        public Colour Color { get; }

        /// <summary>From "#RRGGBB" (white when empty or not a colour).</summary>
        public DnDStyling(string _color)
        {
            Color = !string.IsNullOrEmpty(_color) && _color.StartsWith("#") && uint.TryParse(_color.Substring(1), System.Globalization.NumberStyles.HexNumber, null, out uint rgb)
                ? new Colour(0xFF000000u | rgb)
                : Colour.White;
        }
    }
}
