// Stands in for the renderer's font icon (Graphics.IconTTF): an icon of an icon font, written as a path
// "ttf:FONT/ICON" where an icon path is expected; Draw draws nothing headless.
using SolbeTec.Core.Utils;

namespace Graphics
{
    public struct IconTTF
    {
        private const string kPrefix = "ttf:";

        public string Font { get; }
        public string Icon { get; }
        public int VectorIconSizeDPI { get; set; }

        public IconTTF(string _font, string _icon)
        {
            Font = _font;
            Icon = _icon;
            VectorIconSizeDPI = 0;
        }

        public static string ToString(string _font, string _icon) => kPrefix + _font + "/" + _icon;

        /// <summary>The icon a path names, or null when the path is no font icon.</summary>
        public static IconTTF? TryParse(string _path)
        {
            if (_path == null || !_path.StartsWith(kPrefix))
                return null;
            var parts = _path.Substring(kPrefix.Length).Split('/', 2);
            return parts.Length == 2 ? new IconTTF(parts[0], parts[1]) : null;
        }

        public void Draw(float _x, float _y, bool _centre, Colour _colour)
        {
        }
    }
}
