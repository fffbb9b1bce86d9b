using System.Globalization;
using System.Xml;
using SolbeTec.Core.Utils;
using SolbeTec.GUI.Gadgets;

namespace SolbeTec.User
{
    public partial class UserPrefs
    {
        /// <summary>
        /// A pannable view's zoom and pan as a layout keeps them (no file declares the class; written from its callers):
        /// SaveLayout writes an element of its name with zoom, x and y; LoadLayout reads them back.
        /// </summary>
        public class PanAreaInfo
        {
            public string name;
            public float zoom = 1f;
            public point pan = new point();

            public PanAreaInfo(PanArea _area, string _name)
            {
                name = _name;
                if (_area != null)
                {
                    zoom = _area.Zoom;
                    pan = _area.Pan;
                }
            }

            public void SaveLayout(XmlDocument _doc, XmlElement _node)
            {
                var element = (XmlElement)_node.AppendChild(_doc.CreateElement(name));
                element.SetAttribute("zoom", zoom.ToString(CultureInfo.InvariantCulture));
                element.SetAttribute("x", pan.x.ToString(CultureInfo.InvariantCulture));
                element.SetAttribute("y", pan.y.ToString(CultureInfo.InvariantCulture));
            }

            /// <summary>Reads the element (the one of its name, or the node itself when it is that element).</summary>
            public void LoadLayout(XmlNode _node)
            {
                var element = _node?.Name == name ? _node as XmlElement : _node?.SelectSingleNode(name) as XmlElement;
                if (element == null)
                    return;
                float.TryParse(element.GetAttribute("zoom"), NumberStyles.Float, CultureInfo.InvariantCulture, out zoom);
                float.TryParse(element.GetAttribute("x"), NumberStyles.Float, CultureInfo.InvariantCulture, out float x);
                float.TryParse(element.GetAttribute("y"), NumberStyles.Float, CultureInfo.InvariantCulture, out float y);
                if (zoom <= 0f)
                    zoom = 1f;
                pan = new point(x, y);
            }
        }
    }
}
