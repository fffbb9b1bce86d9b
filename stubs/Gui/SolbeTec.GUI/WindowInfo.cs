// Stands in for the GUI toolkit's window placement record (SolbeTec.GUI.WindowInfo): a window's position and
// size, written to and read from a project layout's XML.
using System.Globalization;
using System.Xml;

namespace SolbeTec.GUI
{
    public class WindowInfo
    {
        private readonly string m_name;

        public GUIMeasurement left { get; private set; }
        public GUIMeasurement top { get; private set; }
        public GUIMeasurement width { get; private set; }
        public GUIMeasurement height { get; private set; }

        public WindowInfo(string _name)
        {
            m_name = _name;
        }

        public WindowInfo(GUIBase _window, string _name) : this(_name)
        {
            left = _window.Left;
            top = _window.Top;
            width = _window.Width;
            height = _window.Height;
        }

        public void SaveLayout(XmlDocument _doc, XmlElement _parent)
        {
            var node = _doc.CreateElement(m_name);
            foreach (var (name, value) in new[] { ("left", left), ("top", top), ("width", width), ("height", height) })
                if (value != null)
                    node.SetAttribute(name, value.Value.ToString(CultureInfo.InvariantCulture));
            _parent.AppendChild(node);
        }

        /// <summary>Reads the placement written by SaveLayout; null when the node is missing.</summary>
        public WindowInfo LoadLayout(XmlNode _node)
        {
            if (_node is not XmlElement element)
                return null;
            GUIMeasurement Read(string _name) =>
                float.TryParse(element.GetAttribute(_name), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? new GUIMeasurement(v, eGUIMeasurementMode.Pixels) : null;
            left = Read("left");
            top = Read("top");
            width = Read("width");
            height = Read("height");
            return this;
        }
    }
}
