using System.Globalization;
using System.Xml;
using SolbeTec.GUI;

namespace SolbeTec.User
{
    public partial class UserPrefs
    {
        /// <summary>
        /// A window's place and size as a project layout keeps it (no file declares the class; written from its
        /// callers): SaveLayout writes it as an element of its name under the window's layout node, LoadLayout reads
        /// it back (null when the node holds none).
        /// </summary>
        public class WindowInfo
        {
            public string name;
            public GUIMeasurement left;
            public GUIMeasurement top;
            public GUIMeasurement width;
            public GUIMeasurement height;
            /// <summary>Whether the window sat in a dock.</summary>
            public bool docked;
            public GUIMeasurement bottom;
            public GUIMeasurement right;
            /// <summary>The desktop the window shows on.</summary>
            public int desktop;
            /// <summary>Where it was docked: the dock, its tab (id, name, title's key and arguments, index), its place in
            /// the tab and its share of the tab; a floating dock's record.</summary>
            public eDockContainerType dock_type = eDockContainerType.None;
            public string dock_tab_id;
            public string dock_tab_name;
            public string dock_tab_localise_name;
            public string[] dock_tab_localise_args;
            public int dock_tab_index;
            public int dock_list_index;
            public float dock_proportion;
            public FloatingDockInfo floatingDockInfo;

            public WindowInfo(string _name)
            {
                name = _name;
            }

            public WindowInfo(GUIBase _window)
                : this(_window, "Window")
            {
            }

            public WindowInfo(GUIBase _window, string _name, bool _docked = false, int _desktop = -1)
                : this(_name)
            {
                left = _window?.Left;
                top = _window?.Top;
                width = _window?.Width;
                height = _window?.Height;
                docked = _window is Window window && window.Docked;
            }

            public void SaveLayout(XmlDocument _doc, XmlElement _node)
            {
                XmlElement element = _doc.CreateElement(name);
                element.SetAttribute("left", Pixels(left));
                element.SetAttribute("top", Pixels(top));
                element.SetAttribute("width", Pixels(width));
                element.SetAttribute("height", Pixels(height));
                element.SetAttribute("docked", docked ? "true" : "false");
                _node.AppendChild(element);
            }

            public XmlElement LoadLayout(XmlNode _node)
            {
                XmlElement element = _node?.Name == name ? _node as XmlElement : _node?.SelectSingleNode(name) as XmlElement;
                if (element == null)
                    return null;
                left = Read(element, "left");
                top = Read(element, "top");
                width = Read(element, "width");
                height = Read(element, "height");
                docked = element.GetAttribute("docked") == "true";
                return element;
            }

            private static string Pixels(GUIMeasurement _m) => (_m?.value ?? 0f).ToString(CultureInfo.InvariantCulture);

            private static GUIMeasurement Read(XmlElement _element, string _attribute)
            {
                float.TryParse(_element.GetAttribute(_attribute), NumberStyles.Float, CultureInfo.InvariantCulture, out float value);
                return GUIMeasurement.NativePixels(value);
            }
        }
    }
}
