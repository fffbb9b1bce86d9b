// Stands in for the GUI toolkit's style manager (SolbeTec.GUI.Styles.StyleManager): a gadget's style by name. A style a
// plugin ships is the file <name>.style.json in a skin folder of its bundle, in its plainest form: an object of the
// values of style sheet properties ({"help_tags": [...]}), which set the object's [CSS] properties of those names.
using System.Reflection;
using System.Text.Json;
using SolbeTec.Core.Utils;
using SolbeTec.GUI.Layout;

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
            var file = LayoutManager.FindSkinFile(_styleName + ".style.json");
            if (_gadget == null || file == null)
                return;
            using var style = JsonDocument.Parse(File.ReadAllText(file));
            foreach (var property in _gadget.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var css = property.GetCustomAttribute<CSSAttribute>();
                if (css != null && property.CanWrite && style.RootElement.TryGetProperty(css.Name, out var value))
                    property.SetValue(_gadget, value.Deserialize(property.PropertyType));
            }
        }

        private static readonly Dictionary<Type, PropertyInfo[]> ms_styleProperties = new Dictionary<Type, PropertyInfo[]>();

        /// <summary>
        /// Gives the gadget's style sheet properties ([CSS]) of a measurement, colour or font the toolkit's defaults
        /// (nothing measured, white, the IDE's font) until a style sets them: the skins' style sheets are not read headless.
        /// </summary>
        public static void SetDefaults(object _gadget)
        {
            PropertyInfo[] properties;
            lock (ms_styleProperties)
            {
                var type = _gadget.GetType();
                if (!ms_styleProperties.TryGetValue(type, out properties))
                    ms_styleProperties[type] = properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                        .Where(p => p.CanWrite && p.CanRead && p.GetIndexParameters().Length == 0 && p.GetCustomAttribute<CSSAttribute>() != null
                            && (p.PropertyType == typeof(GUIMeasurement) || p.PropertyType == typeof(Colour) || p.PropertyType == typeof(SolbeTec.Graphics.FontTTF)))
                        .ToArray();
            }
            foreach (var property in properties)
            {
                if (property.GetValue(_gadget) != null)
                    continue;
                object value = property.PropertyType == typeof(GUIMeasurement) ? GUIMeasurement.DpiPixels(0)
                    : property.PropertyType == typeof(Colour) ? Colour.White
                    : new SolbeTec.Graphics.FontTTF("default", 12f);
                property.SetValue(_gadget, value);
            }
        }

        /// <summary>Publishes the settings object under the style name (the skin's styles are not read headless).</summary>
        public static void Set<T>(T _settings, string _styleName) => Set((object)_settings, _styleName);
    }
}
