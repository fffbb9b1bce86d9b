/*
 * Turns an element's fill, stroke and opacity attributes into fill styles of a style group, and
 * gives gradient paint the geometry and colours it is drawn with. AddFillStyleToStyleGroup and
 * AddStrokeStyleToStyleGroup resolve the paint and return the style's index in the group's
 * fillStyles. A url reference is followed through BuildGradient and MakeGradientFillStyle. For a
 * gradient style, GenerateLinearGradientSubpaths or GenerateRadialGradientSubpaths cut the shape's
 * closed outlines into bands or rings whose edges lie on the stop offsets, and
 * SampleLinearGradientPoints or SampleRadialGradientPoints give each point its colour through
 * ColourAt. Colours are RRGGBBAA uints, with alpha in the low byte, until ColourAt reorders them
 * to ABGR.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolbeTec.Core.Utils;

namespace SolbeTec.Resources
{
    // Paint: an element's fill and stroke become fill styles of the style group (a stroke is drawn as
    // the filled outline of its line), gradients become gradient fill styles, and a gradient-filled
    // shape is cut into bands along the gradient whose corners get the gradient's colours.
    public partial class SVGFile
    {
        /// <summary>The index of the fill style for the fill in force, or -1 for no fill.</summary>
        public static int AddFillStyleToStyleGroup(GMStyleGroup _styleGroup, SVGContext _ctx, Dictionary<string, SVGElement> _SVGElementsWithID)
        {
            // A fill attribute of another type, or none at all, gives a null paint, which
            // AddPaintToStyleGroup turns into -1.
            SVGAttribute_fill fill = _ctx.attribs.Get("fill") as SVGAttribute_fill;
            return AddPaintToStyleGroup(_styleGroup, fill?.fillStyle, _ctx, "fill-opacity", _SVGElementsWithID);
        }

        /// <summary>The index of the fill style the stroke's outline is filled with, or -1 for no stroke.</summary>
        public static int AddStrokeStyleToStyleGroup(GMStyleGroup _styleGroup, SVGContext _ctx, Dictionary<string, SVGElement> _SVGElementsWithID)
        {
            // Like the fill, the stroke colour is scaled by its own opacity attribute and by
            // opacity.
            SVGAttribute_stroke stroke = _ctx.attribs.Get("stroke") as SVGAttribute_stroke;
            return AddPaintToStyleGroup(_styleGroup, stroke?.fillStyle, _ctx, "stroke-opacity", _SVGElementsWithID);
        }

        /// <summary>
        /// Returns -1 when the paint is null, is a url whose id isn't in _SVGElementsWithID, or is
        /// a gradient with no stops. Solid colours are shared by value; a gradient style is
        /// appended every time.
        /// </summary>
        private static int AddPaintToStyleGroup(GMStyleGroup _styleGroup, SVGFillStyle _paint, SVGContext _ctx, string _opacityName, Dictionary<string, SVGElement> _SVGElementsWithID)
        {
            // The two opacities multiply before they are applied to the alpha: fill-opacity 0.5
            // with opacity 0.5 gives 0.25.
            float opacity = ParseOpacity(_ctx.attribs.Get(_opacityName)?.value) * ParseOpacity(_ctx.attribs.Get("opacity")?.value);
            FillStyleData style = null;
            if (_paint is SVGFillStyle_rgba colour)
            {
                style = new SolidFillStyleData { rgba = WithOpacity(colour.rgba, opacity) };
            }
            else if (_paint is SVGFillStyle_url url && _SVGElementsWithID.TryGetValue(url.url, out SVGElement element))
            {
                // BuildGradient returns null for an element that isn't a gradient, and
                // MakeGradientFillStyle turns that into a null style.
                style = MakeGradientFillStyle(BuildGradient(element, _SVGElementsWithID), opacity);
            }
            if (style == null)
            {
                return -1;
            }

            // The same colour is one style, so that sub-shapes using it can be merged.
            if (style is SolidFillStyleData solid)
            {
                // The comparison uses the final rgba, opacity included, so the same colour at two
                // opacities gives two styles.
                int existing = _styleGroup.fillStyles.FindIndex(s => s is SolidFillStyleData other && other.rgba == solid.rgba);
                if (existing >= 0)
                {
                    return existing;
                }
            }
            _styleGroup.fillStyles.Add(style);
            return _styleGroup.fillStyles.Count - 1;
        }

        /// <summary>
        /// Scales only the alpha byte (the low one) and keeps red, green and blue.
        /// </summary>
        private static uint WithOpacity(uint _rgba, float _opacity)
        {
            // Math.Round rounds halves to even: alpha 0xff at 0.5 is 127.5, which becomes 128, so
            // 0xff0000ff gives 0xff000080.
            uint alpha = (uint)Math.Round((_rgba & 0xff) * _opacity);
            return (_rgba & 0xffffff00u) | alpha;
        }

        /// <summary>
        /// The gradient a linearGradient or radialGradient element defines, with what it takes from
        /// the gradients its href names (attributes it doesn't set, and the stops when it has none).
        /// Null for any other element.
        /// </summary>
        public static SVGFillStyle_gradient BuildGradient(SVGElement _element, Dictionary<string, SVGElement> _SVGElementsWithID)
        {
            if (!(_element is SVGElement_linearGradient) && !(_element is SVGElement_radialGradient))
            {
                return null;
            }
            // Holds the element and then each gradient its href reaches. An element already in the
            // chain ends it, so a loop of hrefs stops. A href that isn't an anchor reference, or
            // names no known id, also ends the chain.
            List<SVGElement> chain = new List<SVGElement>();
            for (SVGElement at = _element; at != null && !chain.Contains(at);)
            {
                chain.Add(at);
                at = at.attribs.Get("href") is SVGAttribute_href href && href.isAnchorRef && _SVGElementsWithID.TryGetValue(href.href, out SVGElement next) ? next : null;
            }
            // Takes the attribute from the nearest element of the chain that sets it, starting
            // with the element itself.
            SVGAttribute Find(string _name) => chain.Select(e => e.attribs.Get(_name)).FirstOrDefault(a => a != null);
            // A missing length takes the default given; for a linear gradient these run from 0% to
            // 100% along x.
            SVGLength Length(string _name, string _default) => Find(_name) is SVGAttribute a ? new SVGLength(a.value) : new SVGLength(_default);

            SVGFillStyle_gradient gradient;
            if (_element is SVGElement_linearGradient)
            {
                SVGFillStyle_linearGradient linear = new SVGFillStyle_linearGradient();
                linear.x1 = Length("x1", "0%");
                linear.y1 = Length("y1", "0%");
                linear.x2 = Length("x2", "100%");
                linear.y2 = Length("y2", "0%");
                gradient = linear;
            }
            else
            {
                SVGFillStyle_radialGradient radial = new SVGFillStyle_radialGradient();
                radial.cx = Length("cx", "50%");
                radial.cy = Length("cy", "50%");
                radial.r = Length("r", "50%");
                // An unset focus coincides with the centre, copied from the cx and cy already
                // resolved.
                radial.fx = Find("fx") != null ? Length("fx", "50%") : new SVGLength(radial.cx);
                radial.fy = Find("fy") != null ? Length("fy", "50%") : new SVGLength(radial.cy);
                radial.fr = Length("fr", "0%");
                gradient = radial;
            }
            // Units, spread and transform keep the values the new gradient object starts with
            // unless some element of the chain sets them.
            if (Find("gradientUnits") is SVGAttribute_gradientUnits units)
            {
                gradient.gradientUnits = units.gradientUnits;
            }
            if (Find("spreadMethod") is SVGAttribute_spreadMethod spread)
            {
                gradient.spreadMethod = spread.spreadMethod;
            }
            if (Find("gradientTransform") is SVGAttribute transform)
            {
                // The transform's text is parsed again into its matrix.
                gradient.gradientTransform = new SVGAttribute_transform(transform.value).transform;
            }

            // Stops come whole from the first element of the chain that has any; they are never
            // merged from several elements.
            SVGElement withStops = chain.FirstOrDefault(e => e.children.Any(c => c is SVGElement_stop));
            float lastOffset = 0.0f;
            foreach (SVGElement stop in withStops?.children.Where(c => c is SVGElement_stop) ?? Enumerable.Empty<SVGElement>())
            {
                string offsetText = stop.attribs.Get("offset")?.value ?? "0";
                // A percentage is read by ParseOpacity. A plain number is clamped to 0..1, and
                // text with no number counts as 0.
                float offset = offsetText.Trim().EndsWith("%") ? ParseOpacity(offsetText) : Math.Clamp(ParseNumbers(offsetText).FirstOrDefault(), 0.0f, 1.0f);
                // Offsets never go back (a smaller one counts as the one before it).
                lastOffset = Math.Max(offset, lastOffset);
                // A stop-color that ParseColour can't read gives opaque black.
                uint rgba = ParseColour(stop.attribs.Get("stop-color")?.value ?? "black") ?? 0x000000ffu;
                // The colour's own alpha scales stop-opacity: alpha 0x80 with stop-opacity 1 gives
                // 128 / 255, about 0.5.
                float stopOpacity = ParseOpacity(stop.attribs.Get("stop-opacity")?.value) * (rgba & 0xff) / 255.0f;
                gradient.AddStop(lastOffset, rgba, stopOpacity);
            }
            return gradient;
        }

        /// <summary>
        /// The gradient as the model's fill style; no stops is no paint, one stop is its colour.
        /// </summary>
        private static FillStyleData MakeGradientFillStyle(SVGFillStyle_gradient _gradient, float _opacity)
        {
            // A null result here makes AddPaintToStyleGroup return -1.
            if (_gradient == null || _gradient.gradientStops.Count == 0)
            {
                return null;
            }
            if (_gradient.gradientStops.Count == 1)
            {
                // A single stop paints its colour everywhere, so it becomes a solid style that can
                // be shared.
                return new SolidFillStyleData { rgba = WithOpacity(_gradient.gradientStops[0].rgba, _opacity) };
            }

            GradientFillStyleData style;
            if (_gradient is SVGFillStyle_linearGradient linear)
            {
                LinearGradientFillStyleData data = new LinearGradientFillStyleData();
                (data.x1, data.x1_ispercent) = Coordinate(linear.x1);
                (data.y1, data.y1_ispercent) = Coordinate(linear.y1);
                (data.x2, data.x2_ispercent) = Coordinate(linear.x2);
                (data.y2, data.y2_ispercent) = Coordinate(linear.y2);
                style = data;
            }
            else
            {
                SVGFillStyle_radialGradient radial = (SVGFillStyle_radialGradient)_gradient;
                RadialGradientFillStyleData data = new RadialGradientFillStyleData();
                (data.cx, data.cx_ispercent) = Coordinate(radial.cx);
                (data.cy, data.cy_ispercent) = Coordinate(radial.cy);
                (data.r, data.r_ispercent) = Coordinate(radial.r);
                (data.fx, data.fx_ispercent) = Coordinate(radial.fx);
                (data.fy, data.fy_ispercent) = Coordinate(radial.fy);
                (data.fr, data.fr_ispercent) = Coordinate(radial.fr);
                style = data;
            }
            // Any value other than userSpaceOnUse maps to objectBoundingBox.
            style.GradientUnits = _gradient.gradientUnits == SVGAttribute_gradientUnits.GradientUnits.userSpaceOnUse
                ? eGradientUnits.eGradientUnits_userSpaceOnUse
                : eGradientUnits.eGradientUnits_objectBoundingBox;
            style.GradientMatrix = ConstructMatrix3dFromMatrix4(_gradient.gradientTransform);
            foreach (SVGFillStyle_gradient.GradientStop stop in _gradient.gradientStops)
            {
                // The paint's opacity is applied to each stop's alpha here; offsets are copied
                // unchanged.
                style.GradientStops.Add(new GradientStopData { offset = stop.offset, rgba = WithOpacity(stop.rgba, _opacity) });
            }
            return style;
        }

        private static (float, bool) Coordinate(SVGLength _length)
        {
            // A percentage keeps its value with the flag set; any other unit is converted to
            // pixels, resolved against 0.
            return _length.units == SVGUnits.percent ? (_length.value, true) : (_length.GetAsPixels(0.0f), false);
        }

        /// <summary>
        /// The shape cut into bands across a linear gradient, one per stretch between stop offsets
        /// (and the padded parts before the first and after the last), so that the colours sampled at
        /// the bands' corners, blended across its triangles, are the gradient's.
        /// </summary>
        public static List<SubPath> GenerateLinearGradientSubpaths(FillStyleData _fillStyle, Matrix4 _fillMatrix, Matrix4 _gradientMatrix, List<SubPath> _subPaths)
        {
            GradientFillStyleData gradient = (GradientFillStyleData)_fillStyle;
            // Takes points in the shape's space into the gradient's space, where x is the position
            // along the gradient; fromGradient takes the band corners back.
            Matrix4 toGradient = Matrix4.Mult(_fillMatrix, Matrix4.Invert(_gradientMatrix));
            Matrix4 fromGradient = Matrix4.Invert(toGradient);
            // The bounds are in gradient space: u runs along the gradient and v across it.
            GetBounds(_subPaths, toGradient, out float minU, out float minV, out float maxU, out float maxV);

            // The first and last cuts lie one unit past the shape, so the outer bands cover its
            // padded ends whole. Only offsets strictly inside the shape's u range add cuts, and
            // each adds one. With u from 0.2 to 0.9 and stops at 0, 0.5 and 1, the cuts are -0.8,
            // 0.5 and 1.9, giving two bands.
            List<float> cuts = new List<float> { minU - 1.0f };
            cuts.AddRange(gradient.GradientStops.Select(s => s.offset).Where(o => o > minU && o < maxU).Distinct());
            cuts.Add(maxU + 1.0f);

            List<SubPath> bands = new List<SubPath>();
            for (int i = 0; i + 1 < cuts.Count; i++)
            {
                SubPath band = new SubPath();
                // A rectangle in gradient space that reaches one unit beyond the shape across the
                // gradient and ends on its first corner, so it closes.
                foreach (Vector2 corner in new[] { new Vector2(cuts[i], minV - 1.0f), new Vector2(cuts[i + 1], minV - 1.0f), new Vector2(cuts[i + 1], maxV + 1.0f), new Vector2(cuts[i], maxV + 1.0f), new Vector2(cuts[i], minV - 1.0f) })
                {
                    band.AddPointIfDifferent(Transform(corner, fromGradient));
                }
                band.CalcProperties();
                // Only the closed outlines of the band within the shape are added.
                bands.AddRange(CutShape(_subPaths, band, null));
            }
            return bands;
        }

        /// <summary>
        /// The shape cut into rings around a radial gradient: between the circles at each stop offset,
        /// split further where the colour changes much, plus the padded part outside the last circle.
        /// </summary>
        public static List<SubPath> GenerateRadialGradientSubpaths(FillStyleData _fillStyle, Matrix4 _fillMatrix, Matrix4 _gradientMatrix, float _cx, float _cy, float _r, float _fx, float _fy, float _fr, bool _invert, List<SubPath> _subPaths, float _precision)
        {
            GradientFillStyleData gradient = (GradientFillStyleData)_fillStyle;
            Matrix4 toGradient = Matrix4.Mult(_fillMatrix, Matrix4.Invert(_gradientMatrix));
            Matrix4 fromGradient = Matrix4.Invert(toGradient);
            // A radius in gradient space is multiplied by this before it is compared with the
            // precision.
            float viewScale = 1.0f / CalculatePrecisionScale(fromGradient);

            List<GradientStopData> stops = gradient.GradientStops;
            // A sorted set, so the rings run outward in order and a cut met twice counts once.
            // Inverting maps every offset o to 1 - o.
            SortedSet<float> cuts = new SortedSet<float>();
            for (int i = 0; i < stops.Count; i++)
            {
                cuts.Add(_invert ? 1.0f - stops[i].offset : stops[i].offset);
                if (i + 1 < stops.Count)
                {
                    int difference = ChannelDifference(stops[i].rgba, stops[i + 1].rgba);
                    // The more two neighbouring stops differ in any channel, the more rings lie
                    // between them, from 1 to 16. A difference four times SVG_gradient_max_error
                    // gives sqrt(4) = 2 parts, which adds one cut halfway.
                    int parts = (int)Math.Clamp(Math.Ceiling(Math.Sqrt(difference / (double)SVG_gradient_max_error)), 1, 16);
                    for (int k = 1; k < parts; k++)
                    {
                        float offset = stops[i].offset + (stops[i + 1].offset - stops[i].offset) * k / parts;
                        cuts.Add(_invert ? 1.0f - offset : offset);
                    }
                }
            }
            // Only cuts above 0 stay, and 1, the outer circle, is always one of them.
            cuts.RemoveWhere(c => c <= 0.0f);
            cuts.Add(1.0f);

            SubPath Circle(float _t)
            {
                // Centre and radius are interpolated linearly, from the focal circle at t = 0 to
                // the outer circle at 1.
                float centreX = _fx + (_cx - _fx) * _t, centreY = _fy + (_cy - _fy) * _t, radius = _fr + (_r - _fr) * _t;
                float precision = _precision * SVG_radial_gradient_precision_scale;
                float viewRadius = radius * viewScale;
                // Picks enough steps that each chord strays at most the precision from the arc: a
                // chord over 2π/steps sags radius·(1 - cos(π/steps)). Radius 100 with precision 1
                // gives π / acos(0.99) ≈ 22.2, so 23 steps. A circle no bigger than the precision
                // gets 8.
                int steps = viewRadius > precision ? (int)Math.Ceiling(Math.PI / Math.Acos(1.0 - precision / viewRadius)) : 8;
                steps = Math.Clamp(steps, 8, 512);
                SubPath circle = new SubPath();
                for (int i = 0; i <= steps; i++)
                {
                    // i % steps makes the last point equal the first, which closes the circle.
                    double angle = 2.0 * Math.PI * (i % steps) / steps;
                    circle.AddPointIfDifferent(Transform(new Vector2(centreX + radius * (float)Math.Cos(angle), centreY + radius * (float)Math.Sin(angle)), fromGradient));
                }
                circle.CalcProperties();
                return circle;
            }

            List<SubPath> rings = new List<SubPath>();
            SubPath inner = null;
            // Each ring is the shape inside this circle minus the previous circle; the first ring
            // has no inner circle and keeps the whole disc.
            foreach (float cut in cuts)
            {
                SubPath outer = Circle(cut);
                rings.AddRange(CutShape(_subPaths, outer, inner));
                inner = outer;
            }
            // The rest of the shape, outside the last circle, is the padded part.
            rings.AddRange(CutShape(_subPaths, null, inner));
            return rings;
        }

        /// <summary>A copy of the shape's closed outlines, kept within _inside (if any) and out of _outside (if any).</summary>
        private static List<SubPath> CutShape(List<SubPath> _subPaths, SubPath _inside, SubPath _outside)
        {
            // Only closed outlines are copied, so clipping never changes _subPaths; with none, an
            // empty list comes back.
            List<SubPath> piece = _subPaths.Where(s => s.closed).Select(s => new SubPath(s)).ToList();
            if (piece.Count == 0)
            {
                return piece;
            }
            if (_inside != null)
            {
                // Intersect keeps what lies inside _inside. The Difference below removes what lies
                // within _outside, and is skipped when nothing is left.
                ClipSubPaths(piece, new List<SubPath> { _inside }, false, 0, 0, 0, 0, ClipperOp.Intersect, true, false);
            }
            if (_outside != null && piece.Count > 0)
            {
                ClipSubPaths(piece, new List<SubPath> { _outside }, false, 0, 0, 0, 0, ClipperOp.Difference, true, false);
            }
            return piece.Where(s => s.closed).ToList();
        }

        /// <summary>
        /// The largest difference in any one byte: 0xff0000ff against 0x800000ff gives 0x7f, which
        /// is 127.
        /// </summary>
        private static int ChannelDifference(uint _a, uint _b)
        {
            int difference = 0;
            for (int shift = 0; shift < 32; shift += 8)
            {
                difference = Math.Max(difference, Math.Abs((int)((_a >> shift) & 0xff) - (int)((_b >> shift) & 0xff)));
            }
            return difference;
        }

        private static Vector2 Transform(Vector2 _point, Matrix4 _matrix)
        {
            Vector3 point = new Vector3(_point.X, _point.Y, 0.0f);
            // The point is taken with z = 0, and the result's z is dropped.
            Vector3.TransformPosition(ref point, ref _matrix, out Vector3 result);
            return new Vector2(result.X, result.Y);
        }

        private static void GetBounds(List<SubPath> _subPaths, Matrix4 _matrix, out float _minX, out float _minY, out float _maxX, out float _maxY)
        {
            // With no points, the bounds stay at float.MaxValue and float.MinValue.
            _minX = _minY = float.MaxValue;
            _maxX = _maxY = float.MinValue;
            foreach (Vector2 p in _subPaths.SelectMany(s => s.points))
            {
                Vector2 t = Transform(p, _matrix);
                _minX = Math.Min(_minX, t.X);
                _minY = Math.Min(_minY, t.Y);
                _maxX = Math.Max(_maxX, t.X);
                _maxY = Math.Max(_maxY, t.Y);
            }
        }

        /// <summary>
        /// One colour per point (ABGR, red in the low byte): the gradient at the point's position
        /// along it (_uvMatrix takes a point to the gradient's space, where 0..1 runs start to end).
        /// </summary>
        public static void SampleLinearGradientPoints(List<Point> _points, List<uint> _colours, Matrix4 _uvMatrix, GradientFillStyleData _gradient)
        {
            // _colours is refilled in the order of _points, with one entry per point.
            _colours.Clear();
            foreach (Point p in _points)
            {
                _colours.Add(ColourAt(_gradient.GradientStops, Transform(new Vector2(p.x, p.y), _uvMatrix).X));
            }
        }

        /// <summary>
        /// As SampleLinearGradientPoints for a radial gradient: the position is the t of the circle
        /// (between the focal circle at 0 and the outer one at 1) the point lies on.
        /// </summary>
        public static void SampleRadialGradientPoints(List<Point> _points, List<uint> _colours, Matrix4 _uvMatrix, GradientFillStyleData _gradient, float _cx, float _cy, float _r, float _fx, float _fy, float _fr, bool _invert)
        {
            _colours.Clear();
            // dx, dy and dr are the change in centre and radius from the focal circle (t = 0) to
            // the outer one (t = 1).
            double dx = _cx - _fx, dy = _cy - _fy, dr = _r - _fr;
            double a = dx * dx + dy * dy - dr * dr;
            foreach (Point p in _points)
            {
                Vector2 g = Transform(new Vector2(p.x, p.y), _uvMatrix);
                double qx = g.X - _fx, qy = g.Y - _fy;
                // |q - t d| = fr + t dr, solved for t.
                double b = qx * dx + qy * dy + _fr * dr;
                // Squaring both sides with these b and c gives a t² - 2 b t + c = 0.
                double c = qx * qx + qy * qy - (double)_fr * _fr;
                double t;
                if (Math.Abs(a) < 1e-9)
                {
                    // With a near 0 the equation is linear, -2 b t + c = 0, so t = c / 2b; when b
                    // is 0, t stays at 0.
                    t = b != 0.0 ? c / (2.0 * b) : 0.0;
                }
                else
                {
                    // The larger root is taken. A negative discriminant, for a point that no
                    // circle reaches, is treated as 0.
                    t = (b + Math.Sqrt(Math.Max(0.0, b * b - a * c))) / a;
                }
                // _invert turns t into 1 - t, matching the inverted cuts of
                // GenerateRadialGradientSubpaths.
                _colours.Add(ColourAt(_gradient.GradientStops, (float)(_invert ? 1.0 - t : t)));
            }
        }

        /// <summary>The colour at _t, blended between the stops around it; padded with the end stops.</summary>
        private static uint ColourAt(List<GradientStopData> _stops, float _t)
        {
            // _stops must hold at least one stop; the gradient styles MakeGradientFillStyle builds
            // always have two or more.
            uint rgba;
            if (_t <= _stops[0].offset)
            {
                rgba = _stops[0].rgba;
            }
            else if (_t >= _stops[_stops.Count - 1].offset)
            {
                rgba = _stops[_stops.Count - 1].rgba;
            }
            else
            {
                int i = 1;
                // The loop stops at the first stop at or past _t, which exists because _t is below
                // the last offset.
                while (_stops[i].offset < _t)
                {
                    i++;
                }
                GradientStopData from = _stops[i - 1], to = _stops[i];
                float span = to.offset - from.offset;
                // w is how far _t lies between the two stops: t = 0.25 between offsets 0 and 0.5
                // gives w = 0.5, an even mix of each channel.
                float w = span > 0.0f ? (_t - from.offset) / span : 1.0f;
                rgba = 0;
                for (int shift = 24; shift >= 0; shift -= 8)
                {
                    // All four channels, alpha included, are blended and rounded back into their
                    // own byte.
                    float channel = ((from.rgba >> shift) & 0xff) * (1.0f - w) + ((to.rgba >> shift) & 0xff) * w;
                    rgba |= (uint)Math.Clamp(Math.Round(channel), 0, 255) << shift;
                }
            }
            // RRGGBBAA to ABGR.
            return (rgba >> 24) | ((rgba >> 8) & 0xff00) | ((rgba << 8) & 0xff0000) | ((rgba & 0xff) << 24);
        }
    }
}
