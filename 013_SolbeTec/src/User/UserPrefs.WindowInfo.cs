using System.Globalization;
using System.Xml;
using SolbeTec.GUI;

namespace SolbeTec.User
{
    public partial class UserPrefs
    {
        /// <summary>
        /// A window's place in a saved layout: its position and size (and whether it is docked), written as a child
        /// element (named as given) of the window's layout node and read back from it.
        /// </summary>
        public class WindowInfo
        {
            private readonly GUIBase m_window;
            private readonly string m_name;

            public GUIMeasurement left;
            public GUIMeasurement top;
            public GUIMeasurement width;
            public GUIMeasurement height;
            public bool docked;

            public WindowInfo(string _name)
            {
                m_name = _name;
            }

            public WindowInfo(GUIBase _window, string _name = "Window", bool _b = false, int _i = -1) : this(_name)
            {
                m_window = _window;
            }

            public void SaveLayout(XmlDocument _doc, XmlElement _parent)
            {
                if (m_window == null || _parent == null)
                    return;
                var node = (XmlElement)_parent.AppendChild(_doc.CreateElement(m_name));
                node.SetAttribute("left", (m_window.Left?.value ?? 0f).ToString(CultureInfo.InvariantCulture));
                node.SetAttribute("top", (m_window.Top?.value ?? 0f).ToString(CultureInfo.InvariantCulture));
                node.SetAttribute("width", (m_window.Width?.value ?? 0f).ToString(CultureInfo.InvariantCulture));
                node.SetAttribute("height", (m_window.Height?.value ?? 0f).ToString(CultureInfo.InvariantCulture));
                node.SetAttribute("docked", (m_window is Window window && window.Docked) ? "true" : "false");
            }

            /// <summary>Reads the place from the node's child element; null when it has none.</summary>
            public XmlElement LoadLayout(XmlNode _node)
            {
                if (_node?[m_name] is not XmlElement node)
                    return null;
                left = GUIMeasurement.NativePixels(Read(node, "left"));
                top = GUIMeasurement.NativePixels(Read(node, "top"));
                width = GUIMeasurement.NativePixels(Read(node, "width"));
                height = GUIMeasurement.NativePixels(Read(node, "height"));
                docked = node.GetAttribute("docked") == "true";
                return node;
            }

            private static float Read(XmlElement _node, string _attribute) =>
                float.TryParse(_node.GetAttribute(_attribute), NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : 0f;
        }
    }
}
