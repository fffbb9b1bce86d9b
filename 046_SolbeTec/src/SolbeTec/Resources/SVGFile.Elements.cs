using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SolbeTec.Core.Utils;

namespace SolbeTec.Resources
{
    // Reading an SVG document into the element tree the conversion walks (SVGFile.StylesAndShapeBase/.ShapeElements hold the
    // element kinds that draw), and the drawing state (SVGContext) handed down that tree.
    public partial class SVGFile
    {
        public const string SVGNamespace = "http://www.w3.org/2000/svg";
        public const string XLinkNamespace = "http://www.w3.org/1999/xlink";

        /// <summary>
        /// Reads the svg element found at _node or among the nodes after it (a document's first child
        /// may be its XML declaration) and everything under it. Returns false when there is none.
        /// </summary>
        public bool ParseFromXML(XmlNode _node)
        {
            XmlNode svgNode = _node;
            while (svgNode != null && !(svgNode.NodeType == XmlNodeType.Element && svgNode.LocalName == "svg"))
            {
                svgNode = svgNode.NextSibling;
            }
            if (svgNode == null)
            {
                return false;
            }

            SVGroot = new SVGElement_svg();
            Stack<SVGElementContainer> toRead = new Stack<SVGElementContainer>();
            toRead.Push(new SVGElementContainer { node = svgNode, el = SVGroot });
            while (toRead.Count > 0)
            {
                SVGElementContainer current = toRead.Pop();
                ReadAttributes(current.node, current.el);
                foreach (XmlNode child in current.node.ChildNodes)
                {
                    if (child.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }
                    // Elements of other vocabularies (an editor's own data) are not SVG.
                    if (child.NamespaceURI != SVGNamespace && child.NamespaceURI != string.Empty)
                    {
                        continue;
                    }
                    SVGElement element = CreateElement(child.LocalName);
                    current.el.children.Add(element);
                    toRead.Push(new SVGElementContainer { node = child, el = element });
                }
            }

            BuildUnsupportedSVGElementsMessages();
            return true;
        }

        private void ReadAttributes(XmlNode _node, SVGElement _element)
        {
            foreach (XmlAttribute attribute in _node.Attributes)
            {
                if (attribute.NamespaceURI != string.Empty && attribute.NamespaceURI != XLinkNamespace)
                {
                    continue;
                }
                if (attribute.LocalName != "style")
                {
                    _element.attribs.Add(SVGAttribute.Create(attribute.LocalName, attribute.Value, _element));
                }
            }
            // Style properties ("fill:#f00;stroke-width:2") take precedence over the attributes.
            XmlAttribute style = _node.Attributes["style"];
            if (style != null)
            {
                foreach (string declaration in style.Value.Split(';'))
                {
                    int colon = declaration.IndexOf(':');
                    if (colon > 0)
                    {
                        _element.attribs.Add(SVGAttribute.Create(declaration.Substring(0, colon).Trim(), declaration.Substring(colon + 1).Trim(), _element));
                    }
                }
            }
            if (_element.attribs.Get("id") is SVGAttribute_id id && !string.IsNullOrEmpty(id.id))
            {
                lock (SVGElementsWithIDMutex)
                {
                    SVGElementsWithID[id.id] = _element;
                }
            }
        }

        private SVGElement CreateElement(string _name)
        {
            switch (_name)
            {
                case "svg": return new SVGElement_svg();
                case "g": return new SVGElement_g();
                case "defs": return new SVGElement_defs();
                case "desc": return new SVGElement_desc();
                case "use": return new SVGElement_use();
                case "clipPath": return new SVGElement_clipPath();
                case "path": return new SVGElement_path();
                case "rect": return new SVGElement_rect();
                case "circle": return new SVGElement_circle();
                case "ellipse": return new SVGElement_ellipse();
                case "line": return new SVGElement_line();
                case "polyline": return new SVGElement_polyline();
                case "polygon": return new SVGElement_polygon();
                case "linearGradient": return new SVGElement_linearGradient();
                case "radialGradient": return new SVGElement_radialGradient();
                case "stop": return new SVGElement_stop();
            }
            SVGElement_unsupported unsupported = new SVGElement_unsupported(_name);
            lock (UnsupportedSVGElementsMutex)
            {
                if (!UnsupportedSVGElements.TryGetValue(unsupported.category, out Dictionary<string, int> counts))
                {
                    counts = new Dictionary<string, int>();
                    UnsupportedSVGElements.Add(unsupported.category, counts);
                }
                counts.TryGetValue(_name, out int count);
                counts[_name] = count + 1;
            }
            return unsupported;
        }

        /// <summary>
        /// The short message names the elements that would have drawn something (descriptive ones,
        /// such as title or metadata, are left to the verbose one), with their counts.
        /// </summary>
        private void BuildUnsupportedSVGElementsMessages()
        {
            lock (UnsupportedSVGElementsMutex)
            {
                IEnumerable<string> Describe(IEnumerable<KeyValuePair<SVGElement_unsupported.ElementCategory, Dictionary<string, int>>> _categories) =>
                    _categories.SelectMany(c => c.Value.Select(e => $"{e.Key} ({c.Key}) x{e.Value}"));

                var drawing = UnsupportedSVGElements.Where(c => c.Key != SVGElement_unsupported.ElementCategory.descriptive).ToList();
                UnsupportedSVGElementsMessage = drawing.Count == 0 ? "" : "Unsupported SVG elements were left out: " + string.Join(", ", Describe(drawing));
                VerboseUnsupportedSVGElementsMessage = UnsupportedSVGElements.Count == 0 ? "" : "Unsupported SVG elements: " + string.Join(", ", Describe(UnsupportedSVGElements));
            }
        }

        /// <summary>
        /// An element of the drawing: its own attributes and its children. UpdateSVGContext hands its
        /// inherited attributes (paint, stroke, rules), its transform and clip-path down to the context
        /// on top of the stack; AddToStyleGroup adds what it draws (shapes do).
        /// </summary>
        public class SVGElement
        {
            public SVGAttributeList attribs = new SVGAttributeList();
            public List<SVGElement> children = new List<SVGElement>();

            public virtual bool UpdateSVGContext(Stack<SVGContext> _contextStack)
            {
                if (_contextStack == null || _contextStack.Count == 0)
                {
                    return false;
                }
                SVGContext context = _contextStack.Peek();
                // The transform first: a clip-path set on the same element is in its transformed space.
                if (attribs.Get("transform") is SVGAttribute_transform own)
                {
                    SVGAttribute_transform combined = new SVGAttribute_transform();
                    combined.transform = own.transform;
                    if (context.attribs.Get("transform") is SVGAttribute_transform inherited)
                    {
                        combined.Combine(inherited);
                    }
                    context.attribs.Add(combined);
                }
                foreach (SVGAttribute attribute in attribs)
                {
                    attribute.ApplyToContext(context);
                }
                return true;
            }

            public virtual bool AddToStyleGroup(GMStyleGroup _styleGroup, Stack<SVGContext> _contextStack, float _precision, Dictionary<string, SVGElement> _SVGElementsWithID)
            {
                return _styleGroup != null && _contextStack != null && _contextStack.Count > 0;
            }
        }

        /// <summary>An element this conversion does not draw, counted by kind for the import's message.</summary>
        public class SVGElement_unsupported : SVGElement
        {
            // The SVG specification's element categories.
            public enum ElementCategory { animation, descriptive, filter, font, graphics, paint_server, structural, text, other }

            public string name;
            public ElementCategory category;

            public SVGElement_unsupported(string _name)
            {
                name = _name;
                category = _name switch
                {
                    "animate" or "animateMotion" or "animateTransform" or "animateColor" or "set" or "mpath" => ElementCategory.animation,
                    "title" or "metadata" => ElementCategory.descriptive,
                    "filter" => ElementCategory.filter,
                    "font" or "font-face" or "glyph" or "missing-glyph" => ElementCategory.font,
                    "image" or "foreignObject" => ElementCategory.graphics,
                    "pattern" or "mask" or "marker" or "hatch" or "hatchpath" or "mesh" or "meshgradient" => ElementCategory.paint_server,
                    "symbol" or "switch" or "a" or "view" or "style" or "script" => ElementCategory.structural,
                    "text" or "tspan" or "textPath" or "tref" => ElementCategory.text,
                    _ when _name.StartsWith("fe") => ElementCategory.filter,
                    _ => ElementCategory.other,
                };
            }
        }

        /// <summary>
        /// The drawing state at an element: the attributes in force (inherited ones, the accumulated
        /// transform to the root's user space, the clip-path), the root's view transform and view box,
        /// and how deep the element sits in defs, clipPath, use and clip-path elements.
        /// </summary>
        public class SVGContext
        {
            public SVGAttributeList attribs = new SVGAttributeList();
            public Matrix4 viewTransform = Matrix4.Identity;
            public float viewX;
            public float viewY;
            public float viewWidth;
            public float viewHeight;
            public int defs_depth;
            public int clip_depth;
            public int use_depth;
            public int clip_attrib_depth;

            public SVGContext()
            {
            }

            public SVGContext(SVGContext _other)
            {
                if (_other == null)
                {
                    return;
                }
                attribs = new SVGAttributeList(_other.attribs);
                viewTransform = _other.viewTransform;
                viewX = _other.viewX;
                viewY = _other.viewY;
                viewWidth = _other.viewWidth;
                viewHeight = _other.viewHeight;
                defs_depth = _other.defs_depth;
                clip_depth = _other.clip_depth;
                use_depth = _other.use_depth;
                clip_attrib_depth = _other.clip_attrib_depth;
            }
        }

        /// <summary>Attributes by name; adding one replaces any of the same name.</summary>
        public class SVGAttributeList : IEnumerable<SVGAttribute>
        {
            private readonly Dictionary<string, SVGAttribute> m_attributes = new Dictionary<string, SVGAttribute>();

            public SVGAttributeList()
            {
            }

            public SVGAttributeList(SVGAttributeList _other)
            {
                m_attributes = new Dictionary<string, SVGAttribute>(_other.m_attributes);
            }

            public SVGAttribute Get(string _name)
            {
                m_attributes.TryGetValue(_name, out SVGAttribute attribute);
                return attribute;
            }

            public void Add(SVGAttribute _attribute)
            {
                m_attributes[_attribute.name] = _attribute;
            }

            public IEnumerator<SVGAttribute> GetEnumerator() => m_attributes.Values.GetEnumerator();
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        }

        /// <summary>How an area or a stroke is painted (SVG paint): SVGFillStyle_none, _rgba, _url or a gradient.</summary>
        public class SVGFillStyle
        {
            public SVGFillStyle()
            {
            }

            public SVGFillStyle(SVGFillStyle _other)
            {
            }
        }

        public class SVGFillStyle_none : SVGFillStyle
        {
        }

        /// <summary>One colour, RRGGBBAA (alpha in the low byte).</summary>
        public partial class SVGFillStyle_rgba : SVGFillStyle
        {
            public uint rgba;

            public SVGFillStyle_rgba(uint _rgba)
            {
                rgba = _rgba;
            }
        }

        /// <summary>A paint server named by url(#id): a linearGradient or radialGradient element.</summary>
        public class SVGFillStyle_url : SVGFillStyle
        {
            public string url;

            public SVGFillStyle_url(string _url)
            {
                url = _url;
            }
        }
    }
}
