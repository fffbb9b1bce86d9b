using System.Globalization;
using System.Xml;
using SolbeTec.GUI;

namespace SolbeTec.User
{
    public partial class UserPrefs
    {
        /// <summary>
        /// A desktop's id, title and size as a layout keeps it (no file declares the class; written from its
        /// callers, the debugger's layout): SaveLayout writes it as a Desktop element under the layout's root,
        /// LoadLayout reads one back, ApplyDesktopInfo puts it back on the desktop.
        /// </summary>
        public class DesktopInfo
        {
            public int id;
            public string title;
            public float width;
            public float height;

            public DesktopInfo(int _id)
            {
                id = _id;
            }

            public DesktopInfo(Desktop _desktop, int _id)
                : this(_id)
            {
                title = _desktop?.Title;
                width = _desktop?.Width ?? 0;
                height = _desktop?.Height ?? 0;
            }

            public XmlElement SaveLayout(XmlDocument _doc, XmlNode _parent)
            {
                XmlElement node = _doc.CreateElement("Desktop");
                node.SetAttribute("id", id.ToString(CultureInfo.InvariantCulture));
                node.SetAttribute("title", title ?? "");
                node.SetAttribute("width", width.ToString(CultureInfo.InvariantCulture));
                node.SetAttribute("height", height.ToString(CultureInfo.InvariantCulture));
                _parent.AppendChild(node);
                return node;
            }

            public static DesktopInfo LoadLayout(XmlNode _node)
            {
                float Number(string _name) => float.TryParse(_node.Attributes?[_name]?.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : 0;
                return new DesktopInfo((int)Number("id"))
                {
                    title = _node.Attributes?["title"]?.Value,
                    width = Number("width"),
                    height = Number("height"),
                };
            }

            public void ApplyDesktopInfo(Desktop _desktop)
            {
                if (_desktop == null)
                    return;
                if (!string.IsNullOrEmpty(title))
                    _desktop.Title = title;
            }
        }
    }
}
