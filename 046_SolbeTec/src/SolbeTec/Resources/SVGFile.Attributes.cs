/*
 * Turns the text of SVG attributes and style properties into typed values for the conversion.
 * Create picks a subclass by attribute name, and each constructor parses its own text: lengths
 * with units, transform lists folded into one matrix, paint and colours, and number and point
 * lists; any name it doesn't know keeps its plain text. ApplyToContext then carries the inherited
 * ones into an SVGContext. Opacity is multiplied there, clip-path records the transform in force
 * and raises clip_attrib_depth, and transform leaves that work to the element. The shared static
 * parsers below stop at the first text they can't read instead of throwing, so bad input ends up
 * as defaults or null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SolbeTec.Core.Utils;

namespace SolbeTec.Resources
{
    // The SVG attributes the conversion reads, each parsed from its text as the SVG specification
    // writes it (lengths, colours and paint, transform lists, path data, point lists).
    public partial class SVGFile
    {
        /// <summary>
        /// An attribute (or style property) by its SVG name. Attributes with no class of their own
        /// (opacity, stop-color, offset...) keep their text in value. ApplyToContext hands the
        /// inherited ones down to an element's children.
        /// </summary>
        public class SVGAttribute
        {
            public string name;
            public string value;

            public SVGAttribute(string _name, string _value)
            {
                name = _name;
                // value is never null after construction, so code reading the kept text can trim
                // or parse it directly.
                value = _value ?? "";
            }

            /// <summary>
            /// Only these names, and opacity, are carried into the context; every other attribute
            /// stays with the element that has it.
            /// </summary>
            private static readonly HashSet<string> ms_inherited = new HashSet<string>
            {
                "fill", "stroke", "stroke-width", "stroke-linecap", "stroke-linejoin", "stroke-miterlimit",
                "fill-rule", "clip-rule", "fill-opacity", "stroke-opacity", "vector-effect",
            };

            public virtual void ApplyToContext(SVGContext _context)
            {
                // For example, opacity 0.5 inside a context whose opacity is 0.8 stores 0.4; when
                // the context has no opacity, ParseOpacity(null) gives 1, so 0.5 stays 0.5.
                if (name == "opacity")
                {
                    // Group opacity is passed on multiplied into the opacity in force.
                    float opacity = ParseOpacity(value) * ParseOpacity(_context.attribs.Get("opacity")?.value);
                    // The product is written back as invariant-culture text, so the next
                    // ParseOpacity reads it whatever the current culture's decimal separator is.
                    _context.attribs.Add(new SVGAttribute("opacity", opacity.ToString(CultureInfo.InvariantCulture)));
                }
                else if (ms_inherited.Contains(name))
                {
                    // The attribute object itself goes into the context, not a copy.
                    _context.attribs.Add(this);
                }
            }

            public static SVGAttribute Create(string _name, string _value, SVGElement _owner)
            {
                // Matching is case-sensitive, so "viewBox" must be written in exactly that case;
                // names not listed, such as opacity, stop-color or offset, become a plain
                // SVGAttribute that keeps its text.
                switch (_name)
                {
                    case "id": return new SVGAttribute_id(_value);
                    case "x": return new SVGAttribute_x(_value);
                    case "y": return new SVGAttribute_y(_value);
                    case "width": return new SVGAttribute_width(_value);
                    case "height": return new SVGAttribute_height(_value);
                    case "cx": return new SVGAttribute_cx(_value);
                    case "cy": return new SVGAttribute_cy(_value);
                    case "r": return new SVGAttribute_r(_value);
                    case "rx": return new SVGAttribute_rx(_value);
                    case "ry": return new SVGAttribute_ry(_value);
                    case "x1": return new SVGAttribute_x1(_value);
                    case "y1": return new SVGAttribute_y1(_value);
                    case "x2": return new SVGAttribute_x2(_value);
                    case "y2": return new SVGAttribute_y2(_value);
                    case "viewBox": return new SVGAttribute_viewBox(_value);
                    case "preserveAspectRatio": return new SVGAttribute_preserveAspectRatio(_value);
                    case "href": return new SVGAttribute_href(_value);
                    case "transform": return new SVGAttribute_transform(_value);
                    case "fill": return new SVGAttribute_fill(_value);
                    case "stroke": return new SVGAttribute_stroke(_value);
                    case "stroke-width": return new SVGAttribute_stroke_width(_value);
                    case "stroke-linecap": return new SVGAttribute_stroke_linecap(_value);
                    case "stroke-linejoin": return new SVGAttribute_stroke_linejoin(_value);
                    case "stroke-miterlimit": return new SVGAttribute_stroke_miterlimit(_value);
                    case "fill-rule": return new SVGAttribute_fill_rule(_value);
                    case "clip-rule": return new SVGAttribute_clip_rule(_value);
                    case "clip-path": return new SVGAttribute_clip_path(_value);
                    case "vector-effect": return new SVGAttribute_vector_effect(_value);
                    case "gradientUnits": return new SVGAttribute_gradientUnits(_value);
                    case "spreadMethod": return new SVGAttribute_spreadMethod(_value);
                    case "points": return new SVGAttribute_points(_value);
                    case "d": return new SVGAttribute_d(_value);
                }
                return new SVGAttribute(_name, _value);
            }
        }

        // Lengths of the geometry; an absent one counts as 0 (the constructors taking the element).
        public class SVGAttribute_x : SVGAttribute { public SVGLength x; public SVGAttribute_x(SVGElement _owner) : this("0") { } public SVGAttribute_x(string _value) : base("x", _value) { x = new SVGLength(_value); } }
        public class SVGAttribute_y : SVGAttribute { public SVGLength y; public SVGAttribute_y(SVGElement _owner) : this("0") { } public SVGAttribute_y(string _value) : base("y", _value) { y = new SVGLength(_value); } }
        public class SVGAttribute_width : SVGAttribute { public SVGLength width; public SVGAttribute_width(SVGElement _owner) : this("0") { } public SVGAttribute_width(string _value) : base("width", _value) { width = new SVGLength(_value); } }
        public class SVGAttribute_height : SVGAttribute { public SVGLength height; public SVGAttribute_height(SVGElement _owner) : this("0") { } public SVGAttribute_height(string _value) : base("height", _value) { height = new SVGLength(_value); } }
        public class SVGAttribute_cx : SVGAttribute { public SVGLength cx; public SVGAttribute_cx(SVGElement _owner) : this("0") { } public SVGAttribute_cx(string _value) : base("cx", _value) { cx = new SVGLength(_value); } }
        public class SVGAttribute_cy : SVGAttribute { public SVGLength cy; public SVGAttribute_cy(SVGElement _owner) : this("0") { } public SVGAttribute_cy(string _value) : base("cy", _value) { cy = new SVGLength(_value); } }
        public class SVGAttribute_r : SVGAttribute { public SVGLength r; public SVGAttribute_r(SVGElement _owner) : this("0") { } public SVGAttribute_r(string _value) : base("r", _value) { r = new SVGLength(_value); } }
        public class SVGAttribute_rx : SVGAttribute { public SVGLength rx; public SVGAttribute_rx(SVGElement _owner) : this("0") { } public SVGAttribute_rx(string _value) : base("rx", _value) { rx = new SVGLength(_value); } }
        public class SVGAttribute_ry : SVGAttribute { public SVGLength ry; public SVGAttribute_ry(SVGElement _owner) : this("0") { } public SVGAttribute_ry(string _value) : base("ry", _value) { ry = new SVGLength(_value); } }
        public class SVGAttribute_x1 : SVGAttribute { public SVGLength x1; public SVGAttribute_x1(SVGElement _owner) : this("0") { } public SVGAttribute_x1(string _value) : base("x1", _value) { x1 = new SVGLength(_value); } }
        public class SVGAttribute_y1 : SVGAttribute { public SVGLength y1; public SVGAttribute_y1(SVGElement _owner) : this("0") { } public SVGAttribute_y1(string _value) : base("y1", _value) { y1 = new SVGLength(_value); } }
        public class SVGAttribute_x2 : SVGAttribute { public SVGLength x2; public SVGAttribute_x2(SVGElement _owner) : this("0") { } public SVGAttribute_x2(string _value) : base("x2", _value) { x2 = new SVGLength(_value); } }
        public class SVGAttribute_y2 : SVGAttribute { public SVGLength y2; public SVGAttribute_y2(SVGElement _owner) : this("0") { } public SVGAttribute_y2(string _value) : base("y2", _value) { y2 = new SVGLength(_value); } }

        public class SVGAttribute_id : SVGAttribute
        {
            public string id;
            /// <summary>
            /// Surrounding white space is trimmed from id, while the base value keeps the raw text.
            /// </summary>
            public SVGAttribute_id(string _value) : base("id", _value) { id = _value.Trim(); }
        }

        /// <summary>min-x, min-y, width, height.</summary>
        public class SVGAttribute_viewBox : SVGAttribute
        {
            public float[] viewBox = new float[4];

            public SVGAttribute_viewBox(string _value) : base("viewBox", _value)
            {
                // Numbers that are missing stay 0 and any after the fourth are ignored, so "0 0
                // 100" gives {0, 0, 100, 0}.
                List<float> numbers = ParseNumbers(_value);
                for (int i = 0; i < 4 && i < numbers.Count; i++)
                {
                    viewBox[i] = numbers[i];
                }
            }
        }

        public class SVGAttribute_preserveAspectRatio : SVGAttribute
        {
            public enum viewBoxAlignment { none, xMinYMin, xMidYMin, xMaxYMin, xMinYMid, xMidYMid, xMaxYMid, xMinYMax, xMidYMax, xMaxYMax }

            /// <summary>
            /// The defaults are the SVG initial value, xMidYMid meet.
            /// </summary>
            public viewBoxAlignment align = viewBoxAlignment.xMidYMid;
            /// <summary>meet (the whole view box shows) rather than slice (the viewport is filled).</summary>
            public bool meet = true;

            /// <summary>
            /// Used when the attribute is absent: the fields keep their defaults, which match the
            /// text passed to the base.
            /// </summary>
            public SVGAttribute_preserveAspectRatio(SVGElement _owner) : base("preserveAspectRatio", "xMidYMid meet")
            {
            }

            public SVGAttribute_preserveAspectRatio(string _value) : base("preserveAspectRatio", _value)
            {
                // Words are read in order and a later one wins, so "xMinYMax slice" gives align
                // xMinYMax and meet false. Enum.TryParse is case-sensitive here, and a word that
                // names no member, such as "defer", changes nothing.
                foreach (string word in _value.Split(new[] { ' ', '\t', '\n', '\r', ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (word == "slice") meet = false;
                    else if (word == "meet") meet = true;
                    else if (Enum.TryParse(word, out viewBoxAlignment parsed)) align = parsed;
                }
            }
        }

        /// <summary>A reference (href or xlink:href); "#id" is an anchor reference to an element of this file.</summary>
        public class SVGAttribute_href : SVGAttribute
        {
            public string href;
            public bool isAnchorRef;

            public SVGAttribute_href(string _value) : base("href", _value)
            {
                string trimmed = _value.Trim();
                // Only a leading "#" marks an anchor: "#logo" gives href "logo" with isAnchorRef
                // true, while "pic.png" is kept as it is.
                isAnchorRef = trimmed.StartsWith("#");
                href = isAnchorRef ? trimmed.Substring(1) : trimmed;
            }
        }

        /// <summary>A transform list, as one matrix (row vectors: the rightmost item applies first).</summary>
        public class SVGAttribute_transform : SVGAttribute
        {
            public Matrix4 transform = Matrix4.Identity;

            public SVGAttribute_transform() : base("transform", "")
            {
            }

            public SVGAttribute_transform(string _value) : base("transform", _value)
            {
                int at = 0;
                // Each pass reads one "name(args)" item. The name is the text between the previous
                // ")" and this "(", trimmed of white space and commas, which lets items be
                // separated by either.
                while (at < _value.Length)
                {
                    int open = _value.IndexOf('(', at);
                    int close = open < 0 ? -1 : _value.IndexOf(')', open);
                    // Reading stops at the first item without a "(" and a ")" after it; items
                    // already read stay in the matrix.
                    if (close < 0)
                    {
                        break;
                    }
                    string kind = _value.Substring(at, open - at).Trim(' ', '\t', '\n', '\r', ',');
                    // The arguments go through ParseNumbers, so "translate(10-5)" reads as 10 and
                    // -5.
                    List<float> a = ParseNumbers(_value.Substring(open + 1, close - open - 1));
                    at = close + 1;

                    Matrix4 item = Matrix4.Identity;
                    // A missing argument takes the SVG default: translate(5) is translate(5, 0),
                    // scale(2) is scale(2, 2) and rotate(30) turns about the origin.
                    float Arg(int _i, float _default) => _i < a.Count ? a[_i] : _default;
                    switch (kind)
                    {
                        case "matrix":
                            // matrix(a b c d e f) in row-vector form: a and b fill row 0, c and d
                            // fill row 1, and e and f are the translation in row 3.
                            item.Row0 = new Vector4(Arg(0, 1), Arg(1, 0), 0, 0);
                            item.Row1 = new Vector4(Arg(2, 0), Arg(3, 1), 0, 0);
                            item.Row3 = new Vector4(Arg(4, 0), Arg(5, 0), 0, 1);
                            break;
                        case "translate":
                            item = Matrix4.CreateTranslation(Arg(0, 0), Arg(1, 0), 0);
                            break;
                        case "scale":
                            item = Matrix4.CreateScale(Arg(0, 1), Arg(1, Arg(0, 1)), 1);
                            break;
                        case "rotate":
                        {
                            // The angle is in degrees. The rotation is built about the origin and
                            // then wrapped as translate(-cx, -cy), rotate, translate(cx, cy), so
                            // with row vectors the point is moved, turned and moved back, which
                            // turns it about (cx, cy).
                            double angle = Arg(0, 0) * Math.PI / 180.0;
                            float cos = (float)Math.Cos(angle), sin = (float)Math.Sin(angle);
                            item.Row0 = new Vector4(cos, sin, 0, 0);
                            item.Row1 = new Vector4(-sin, cos, 0, 0);
                            float cx = Arg(1, 0), cy = Arg(2, 0);
                            item = Matrix4.Mult(Matrix4.Mult(Matrix4.CreateTranslation(-cx, -cy, 0), item), Matrix4.CreateTranslation(cx, cy, 0));
                            break;
                        }
                        case "skewX":
                            // skewX(a) adds y times tan(a) to x; with row vectors that factor sits
                            // in row 1, column 0.
                            item.Row1.X = (float)Math.Tan(Arg(0, 0) * Math.PI / 180.0);
                            break;
                        case "skewY":
                            // skewY(a) adds x times tan(a) to y, which puts the factor in row 0,
                            // column 1.
                            item.Row0.Y = (float)Math.Tan(Arg(0, 0) * Math.PI / 180.0);
                            break;
                        default:
                            // An unknown name skips the multiply below, so that item has no effect
                            // and the rest of the list is still read.
                            continue;
                    }
                    // Each new item is multiplied on the left, so it applies before the items read
                    // earlier. "translate(10) scale(2)" therefore scales a point first and then
                    // moves it, which is SVG's right-to-left order.
                    transform = Matrix4.Mult(item, transform);
                }
            }

            /// <summary>This transform, then _other's (as a child's transform, then its parent's).</summary>
            public void Combine(SVGAttribute_transform _other)
            {
                // Order matters here: with a child scale(2) and a parent translate(10), the point
                // (1, 0) goes to (2, 0) and then to (12, 0).
                transform = Matrix4.Mult(transform, _other.transform);
            }

            /// <summary>Handed down by SVGElement.UpdateSVGContext, combined with the inherited one.</summary>
            public override void ApplyToContext(SVGContext _context)
            {
            }
        }

        public class SVGAttribute_fill : SVGAttribute
        {
            public SVGFillStyle fillStyle;
            public SVGAttribute_fill(string _value) : base("fill", _value) { fillStyle = ParsePaint(_value); }
            /// <summary>
            /// Paint that can't be read leaves fillStyle null and stays out of the context, so the
            /// fill already in force carries on; "none" parses to a real style and is passed down.
            /// </summary>
            public override void ApplyToContext(SVGContext _context) { if (fillStyle != null) base.ApplyToContext(_context); }
        }

        public class SVGAttribute_stroke : SVGAttribute
        {
            public SVGFillStyle fillStyle;
            public SVGAttribute_stroke(string _value) : base("stroke", _value) { fillStyle = ParsePaint(_value); }
            /// <summary>
            /// Same rule as fill: only readable paint reaches the context.
            /// </summary>
            public override void ApplyToContext(SVGContext _context) { if (fillStyle != null) base.ApplyToContext(_context); }
        }

        public class SVGAttribute_stroke_width : SVGAttribute
        {
            public SVGLength stroke_width;
            /// <summary>
            /// The parameterless constructor gives the SVG initial width of 1.
            /// </summary>
            public SVGAttribute_stroke_width() : this("1") { }
            public SVGAttribute_stroke_width(string _value) : base("stroke-width", _value) { stroke_width = new SVGLength(_value); }
        }

        public class SVGAttribute_stroke_linecap : SVGAttribute
        {
            public enum StrokeLineCap { butt, round, square }
            public StrokeLineCap strokeLineCap = StrokeLineCap.butt;
            public SVGAttribute_stroke_linecap() : base("stroke-linecap", "butt") { }
            /// <summary>
            /// When the text isn't a member name, TryParse writes the enum default, butt, the first
            /// member.
            /// </summary>
            public SVGAttribute_stroke_linecap(string _value) : base("stroke-linecap", _value) { Enum.TryParse(_value.Trim(), out strokeLineCap); }
        }

        public class SVGAttribute_stroke_linejoin : SVGAttribute
        {
            public enum StrokeLineJoin { arcs, bevel, miter, miter_clip, round }
            public StrokeLineJoin strokeLineJoin = StrokeLineJoin.miter;
            public SVGAttribute_stroke_linejoin() : base("stroke-linejoin", "miter") { }
            /// <summary>
            /// Hyphens become underscores, so "miter-clip" parses to miter_clip.
            /// </summary>
            public SVGAttribute_stroke_linejoin(string _value) : base("stroke-linejoin", _value) { Enum.TryParse(_value.Trim().Replace('-', '_'), out strokeLineJoin); }
        }

        public class SVGAttribute_stroke_miterlimit : SVGAttribute
        {
            public float stroke_miterlimit = 4.0f;
            public SVGAttribute_stroke_miterlimit() : base("stroke-miterlimit", "4") { }
            /// <summary>
            /// Only the first number is used; text with no number keeps 4.
            /// </summary>
            public SVGAttribute_stroke_miterlimit(string _value) : base("stroke-miterlimit", _value) { List<float> n = ParseNumbers(_value); if (n.Count > 0) stroke_miterlimit = n[0]; }
        }

        public class SVGAttribute_fill_rule : SVGAttribute
        {
            public enum FillRule { nonzero, evenodd, unknown }
            public FillRule fillRule;
            /// <summary>
            /// Anything other than exactly "nonzero" or "evenodd" (case-sensitive) becomes unknown.
            /// </summary>
            public SVGAttribute_fill_rule(string _value) : base("fill-rule", _value) { if (!Enum.TryParse(_value.Trim(), out fillRule)) fillRule = FillRule.unknown; }
        }

        public class SVGAttribute_clip_rule : SVGAttribute
        {
            public enum ClipRule { nonzero, evenodd, unknown }
            public ClipRule clipRule;
            public SVGAttribute_clip_rule(string _value) : base("clip-rule", _value) { if (!Enum.TryParse(_value.Trim(), out clipRule)) clipRule = ClipRule.unknown; }
        }

        public class SVGAttribute_vector_effect : SVGAttribute
        {
            public enum VectorEffect { none, non_scaling_stroke, non_scaling_size, non_rotation, fixed_position }
            public VectorEffect vectorEffect;
            /// <summary>
            /// "non-scaling-stroke" becomes non_scaling_stroke, and text that isn't a member name
            /// gives none, the first member.
            /// </summary>
            public SVGAttribute_vector_effect(string _value) : base("vector-effect", _value) { Enum.TryParse(_value.Trim().Replace('-', '_'), out vectorEffect); }
        }

        public class SVGAttribute_gradientUnits : SVGAttribute
        {
            public enum GradientUnits { userSpaceOnUse, objectBoundingBox }
            public GradientUnits gradientUnits = GradientUnits.objectBoundingBox;
            public SVGAttribute_gradientUnits(string _value) : base("gradientUnits", _value) { Enum.TryParse(_value.Trim(), out gradientUnits); }
        }

        public class SVGAttribute_spreadMethod : SVGAttribute
        {
            public enum SpreadMethod { pad, reflect, repeat }
            public SpreadMethod spreadMethod;
            /// <summary>
            /// Text that isn't a member name gives pad, the first member.
            /// </summary>
            public SVGAttribute_spreadMethod(string _value) : base("spreadMethod", _value) { Enum.TryParse(_value.Trim(), out spreadMethod); }
        }

        /// <summary>
        /// clip-path="url(#id)". In a context it also holds the transform (to the root's user space)
        /// of the element that set it, the space the clip path's content is in.
        /// </summary>
        public class SVGAttribute_clip_path : SVGAttribute
        {
            public string url;
            public Matrix4 transform = Matrix4.Identity;

            public SVGAttribute_clip_path(string _value) : base("clip-path", _value)
            {
                // url is null unless the text has the form url(#id); such an attribute adds
                // nothing to a context.
                url = ParseUrl(_value);
            }

            public override void ApplyToContext(SVGContext _context)
            {
                if (url == null)
                {
                    return;
                }
                // A fresh attribute is built from the same text, so the transform recorded below
                // belongs to this context entry and not to the element's own attribute.
                SVGAttribute_clip_path inContext = new SVGAttribute_clip_path(value);
                // The transform in force where the clip is set is the space the clip content is
                // drawn in; with no transform there, it stays identity.
                if (_context.attribs.Get("transform") is SVGAttribute_transform current)
                {
                    inContext.transform = current.transform;
                }
                _context.attribs.Add(inContext);
                // Raised once for each readable clip-path applied to this context.
                _context.clip_attrib_depth++;
            }
        }

        public class SVGAttribute_points : SVGAttribute
        {
            public List<Vector2> points = new List<Vector2>();

            public SVGAttribute_points(string _value) : base("points", _value)
            {
                List<float> numbers = ParseNumbers(_value);
                // Numbers are taken in pairs and a lone trailing number is dropped, so "0,0 10,0
                // 5" gives two points.
                for (int i = 0; i + 1 < numbers.Count; i += 2)
                {
                    points.Add(new Vector2(numbers[i], numbers[i + 1]));
                }
            }
        }

        /// <summary>
        /// A number with its unit as written; GetAsPixels converts it, and a percentage needs a
        /// reference length from the caller.
        /// </summary>
        public class SVGLength
        {
            public float value;
            public SVGUnits units = SVGUnits.px;

            public SVGLength(string _text)
            {
                // A null text is read as empty.
                string text = (_text ?? "").Trim();
                if (text == "auto")
                {
                    units = SVGUnits.auto;
                    return;
                }
                // The leading number is read first and the rest is the unit, so "12.5mm" gives
                // 12.5 in mm. If the number can't be read, value is 0, so "abc" is 0 with unit
                // unknown.
                int end = NumberEnd(text, 0);
                float.TryParse(text.Substring(0, end), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
                // Unit names are case-sensitive except for q; "em" and "ex" become unknown.
                units = text.Substring(end).Trim() switch
                {
                    "" or "px" => SVGUnits.px,
                    "%" => SVGUnits.percent,
                    "cm" => SVGUnits.cm,
                    "mm" => SVGUnits.mm,
                    "q" or "Q" => SVGUnits.q,
                    "in" => SVGUnits.@in,
                    "pc" => SVGUnits.pc,
                    "pt" => SVGUnits.pt,
                    _ => SVGUnits.unknown,
                };
            }

            public SVGLength(SVGLength _other)
            {
                value = _other.value;
                units = _other.units;
            }

            /// <summary>
            /// In user units (CSS pixels, 96 to the inch); a percentage is of _reference. Units not
            /// known here (em, ex) are taken as pixels; auto is 0.
            /// </summary>
            public float GetAsPixels(float _reference)
            {
                // Worked values: 50% of a 200 reference is 100; 1in is 96; 2.54cm is 96; 25.4mm is
                // 96; 101.6Q is 96, since a Q is a quarter millimetre; 72pt is 96; and 1pc is 16,
                // since a pica is 12 points.
                switch (units)
                {
                    case SVGUnits.percent: return value * _reference / 100.0f;
                    case SVGUnits.@in: return value * 96.0f;
                    case SVGUnits.cm: return value * 96.0f / 2.54f;
                    case SVGUnits.mm: return value * 96.0f / 25.4f;
                    case SVGUnits.q: return value * 96.0f / 101.6f;
                    case SVGUnits.pt: return value * 96.0f / 72.0f;
                    case SVGUnits.pc: return value * 16.0f;
                    case SVGUnits.auto: return 0.0f;
                    default: return value;
                }
            }
        }

        /// <summary>The end of the number starting at _at (sign, digits, fraction, exponent).</summary>
        internal static int NumberEnd(string _text, int _at)
        {
            int i = _at;
            // At most one leading sign is taken.
            if (i < _text.Length && (_text[i] == '+' || _text[i] == '-')) i++;
            while (i < _text.Length && char.IsDigit(_text[i])) i++;
            if (i < _text.Length && _text[i] == '.')
            {
                i++;
                while (i < _text.Length && char.IsDigit(_text[i])) i++;
            }
            // An exponent counts only after some mantissa text and only when a digit follows the
            // "e" and its optional sign. So "5em" ends before the "e", which leaves "em" as the
            // unit.
            if (i < _text.Length && (_text[i] == 'e' || _text[i] == 'E') && i > _at)
            {
                int j = i + 1;
                if (j < _text.Length && (_text[j] == '+' || _text[j] == '-')) j++;
                if (j < _text.Length && char.IsDigit(_text[j]))
                {
                    i = j;
                    while (i < _text.Length && char.IsDigit(_text[i])) i++;
                }
            }
            // Returns _at when no number starts there. A lone sign or dot still moves past that
            // character, and the caller's parse of it fails.
            return i;
        }

        /// <summary>The numbers of a list separated by white space and/or commas ("10-5" is two).</summary>
        internal static List<float> ParseNumbers(string _text)
        {
            List<float> numbers = new List<float>();
            int at = 0;
            // Commas and white space separate numbers, and a sign or a second dot starts a new
            // number without a separator: "10-5" gives 10 and -5, and "1.5.5" gives 1.5 and 0.5.
            while (at < _text.Length)
            {
                char c = _text[at];
                if (char.IsWhiteSpace(c) || c == ',')
                {
                    at++;
                    continue;
                }
                int end = NumberEnd(_text, at);
                // Parsing stops at the first text that isn't a number and returns what was read,
                // so "1 2 px 3" gives [1, 2].
                if (end == at || !float.TryParse(_text.Substring(at, end - at), NumberStyles.Float, CultureInfo.InvariantCulture, out float number))
                {
                    break;
                }
                numbers.Add(number);
                at = end;
            }
            return numbers;
        }

        /// <summary>1 when absent; a percentage or number, kept within 0..1.</summary>
        internal static float ParseOpacity(string _text)
        {
            if (string.IsNullOrWhiteSpace(_text))
            {
                return 1.0f;
            }
            string text = _text.Trim();
            // For example, "50%" gives 0.5, "1.5" is clamped to 1, and text with no readable
            // number, such as "abc", counts as 1.
            bool percent = text.EndsWith("%");
            List<float> numbers = ParseNumbers(percent ? text.TrimEnd('%') : text);
            float opacity = numbers.Count > 0 ? numbers[0] : 1.0f;
            return Math.Clamp(percent ? opacity / 100.0f : opacity, 0.0f, 1.0f);
        }

        /// <summary>The id of "url(#id)", or null.</summary>
        internal static string ParseUrl(string _text)
        {
            string text = _text.Trim();
            if (!text.StartsWith("url(")) return null;
            // The id runs to the first ")" and quotes are stripped, so url('#clip') and
            // url("#clip") both give "clip". A reference to another file, such as url(a.svg#clip),
            // gives null, and "url(" is case-sensitive.
            int close = text.IndexOf(')');
            if (close < 0) return null;
            string inner = text.Substring(4, close - 4).Trim().Trim('"', '\'');
            return inner.StartsWith("#") ? inner.Substring(1) : null;
        }

        /// <summary>SVG paint: none, a colour, or url(#id); null for what can't be read.</summary>
        internal static SVGFillStyle ParsePaint(string _text)
        {
            string text = _text.Trim();
            // "none" gives a real no-paint style, not null.
            if (text == "none") return new SVGFillStyle_none();
            if (text.StartsWith("url("))
            {
                // Only the id is read, so a fallback colour after url(#id) is ignored; a url( with
                // no readable #id gives null.
                string url = ParseUrl(text);
                return url != null ? new SVGFillStyle_url(url) : null;
            }
            uint? rgba = ParseColour(text);
            return rgba.HasValue ? new SVGFillStyle_rgba(rgba.Value) : null;
        }

        /// <summary>
        /// A CSS colour as RRGGBBAA: #rgb, #rgba, #rrggbb, #rrggbbaa, rgb()/rgba() (numbers or
        /// percentages), transparent, or a colour keyword; currentColor is black. Null when unreadable.
        /// </summary>
        internal static uint? ParseColour(string _text)
        {
            string text = _text.Trim();
            if (text.StartsWith("#"))
            {
                string hex = text.Substring(1);
                // Short forms double each digit: #f80 becomes ff8800, and then ff8800ff once full
                // alpha is added.
                if (hex.Length == 3 || hex.Length == 4)
                {
                    string expanded = "";
                    foreach (char c in hex) expanded += new string(c, 2);
                    hex = expanded;
                }
                if (hex.Length == 6) hex += "ff";
                // Any other length, or a non-hex digit, gives null. Red ends up in the top byte,
                // so #ff000080 is 0xff000080.
                if (hex.Length == 8 && uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint parsed))
                {
                    return parsed;
                }
                return null;
            }
            // Matches both rgb( and rgba(. Splitting on commas, spaces and "/" reads both
            // rgb(255,0,0) and rgb(255 0 0 / 50%).
            if (text.StartsWith("rgb"))
            {
                int open = text.IndexOf('('), close = text.IndexOf(')');
                if (open < 0 || close < open) return null;
                string[] parts = text.Substring(open + 1, close - open - 1).Split(new[] { ',', ' ', '/' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 3) return null;
                uint rgba = 0;
                for (int i = 0; i < 3; i++)
                {
                    string part = parts[i].Trim();
                    // A channel with no number counts as 0, and a percentage is scaled to 0..255.
                    float channel = ParseNumbers(part.TrimEnd('%')).Count > 0 ? ParseNumbers(part.TrimEnd('%'))[0] : 0.0f;
                    if (part.EndsWith("%")) channel = channel * 255.0f / 100.0f;
                    // Each channel is rounded, kept within 0..255 and shifted in after the ones
                    // before it. For example, 50% is 127.5, which Math.Round takes to the even
                    // value 128.
                    rgba = (rgba << 8) | (uint)Math.Clamp(Math.Round(channel), 0, 255);
                }
                float alpha = parts.Length > 3 ? ParseOpacity(parts[3]) : 1.0f;
                // Alpha goes through ParseOpacity and becomes the low byte, so rgb(255 0 0 / 50%)
                // gives 0xff000080 and a missing alpha gives ff.
                return (rgba << 8) | (uint)Math.Round(alpha * 255.0f);
            }
            // All four bytes are zero: black with no alpha.
            if (text == "transparent") return 0u;
            if (text == "currentColor") return 0x000000ffu;
            // Any other word is looked up as a System.Drawing named colour; a name it doesn't know
            // gives null.
            System.Drawing.Color named = System.Drawing.Color.FromName(text);
            if (named.IsKnownColor)
            {
                // Packed as RRGGBBAA like the hex form, so "red" gives 0xff0000ff.
                return ((uint)named.R << 24) | ((uint)named.G << 16) | ((uint)named.B << 8) | named.A;
            }
            return null;
        }
    }
}
