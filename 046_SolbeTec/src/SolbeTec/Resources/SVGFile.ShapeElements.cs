/*
 * Turns SVG shape elements (ellipse, rect, path, polygon, polyline, line) into flattened point
 * sub-paths, and gathers clip geometry by walking an element tree. GetElementClipPaths recurses
 * with a stack of contexts: each call pushes a copy of the parent context, raises its defs, clip
 * or use depth, and lets the element amend it. It builds geometry only for shape elements at the
 * requested depths, then pops before returning. The ellipse and rounded-rect generators choose a
 * vertex count from the precision, so each chord strays from the true curve by no more than that
 * distance. A use element adds a translate from its x and y to the context, and its referenced
 * element is walked in its place, with a guard set against reference cycles.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;                       // Stopwatch
using System.Globalization;
using System.Xml;

using Clipper2Lib;
using SolbeTec.Core.Utils;
using SolbeTec;


namespace SolbeTec.Resources
{
    public partial class SVGFile
    {
        public partial class SVGElement_clipPath : SVGElement
        {
            /// <summary>
            /// Walks _element and all its descendants, returning their clip geometry in document
            /// order. A null stack or element gives an empty list without touching the stack.
            /// Otherwise the stack must already hold at least one context, because Peek on an empty
            /// Stack throws InvalidOperationException.
            /// </summary>
            public List<SubPath> GetElementClipPaths(Stack<SVGContext> _contextStack, int _desiredDefsDepth, int _desiredClipDepth, SVGElement _element, float _precision, Dictionary<string, SVGElement> _SVGElementsWithID)
            {
                if (_contextStack == null)
                {
                    return new List<SubPath>();
                }

                if (_element == null)
                {
                    return new List<SubPath>();
                }

                // Each element works on its own copy of the parent context, so attributes it adds
                // do not leak to its siblings. The matching Pop is at the end of the method.
                SVGContext currentContext = new SVGContext(_contextStack.Peek());
                _contextStack.Push(currentContext);
                // The depth counters count ancestors of each kind, this element included. For
                // example, a rect inside a clipPath inside a defs sees defs_depth 1 and clip_depth
                // 1.
                if (_element is SVGElement_defs)
                {
                    currentContext.defs_depth++;
                }
                else if (_element is SVGElement_clipPath)
                {
                    currentContext.clip_depth++;
                }
                else if (_element is SVGElement_use)
                {
                    currentContext.use_depth++;
                }


                // Runs before any attributes are read, so that, for instance, SVGElement_use can
                // put its x/y translate into the pushed context first.
                _element.UpdateSVGContext(_contextStack);

                List<SubPath> path = new List<SubPath>();

                // Only shapes at exactly the wanted depths contribute. With _desiredClipDepth 1, a
                // rect directly in the clipPath counts, but a rect inside a nested clipPath
                // (clip_depth 2) is skipped, although the walk still goes through it.
                if (currentContext.defs_depth == _desiredDefsDepth && currentContext.clip_depth == _desiredClipDepth && _element is SVGElement__shape_base__)
                {
                    // Both attributes come from the context, so they reflect whatever ancestors
                    // and UpdateSVGContext placed there, not just this element's own attributes.
                    SVGAttribute_transform transform = currentContext.attribs.Get("transform") as SVGAttribute_transform;
                    SVGAttribute_clip_rule clip_rule = currentContext.attribs.Get("clip-rule") as SVGAttribute_clip_rule;

                    if (transform == null)
                    {
                        transform = new SVGAttribute_transform();
                    }

                    // Clip shapes are always resolved as filled areas. The fill rule falls back to
                    // nonzero when no clip-rule is present.
                    bool resolveAsFill = true;
                    SVGAttribute_clip_rule.ClipRule clipRule = clip_rule != null ? clip_rule.clipRule : SVGAttribute_clip_rule.ClipRule.nonzero;
                    float precisionScale = CalculatePrecisionScale(transform.transform);

                    // Geometry is generated in local coordinates, then transformed, then resolved,
                    // and that order must hold. The line sub-paths are thrown away, so a line
                    // element adds nothing to a clip, because its filled list is empty.
                    path = ((SVGElement__shape_base__)_element).GenerateSubPaths(_precision * precisionScale, out _);
                    TransformSubPaths(path, transform.transform);
                    ResolveSubPaths(path, resolveAsFill, clipRule);

                    // Figure out how clipping is handled
                    SVGAttribute_clip_path clip_path;
                    List<SubPath> clip_paths;
                    clip_path = currentContext.attribs.Get("clip-path") as SVGAttribute_clip_path;
                    // A shape can carry its own clip-path. Its referenced clipPath is looked up by
                    // id, and its geometry is intersected with the shape's path in place. An
                    // unknown id leaves the path unclipped.
                    if (clip_path != null && clip_path.url != null)
                    {
                        _SVGElementsWithID.TryGetValue(clip_path.url, out SVGElement clip);
                        if (clip != null)
                        {
                            clip_paths = ((SVGElement_clipPath)clip).GetClipPaths(clip_path.transform, _precision, _SVGElementsWithID);
                            ClipSubPaths(path, clip_paths, false, 0f, 0f, 0f, 0f, ClipperOp.Intersect, true, false);
                        }
                    }

                }

                // A use is not a shape, so path is still empty here, and the referenced element's
                // geometry takes its place. That element is walked while this use's context is
                // still pushed, so the translate added in UpdateSVGContext applies to it.
                if (_element is SVGElement_use)
                {
                    SVGAttribute_href ai_href = _element.attribs.Get("href") as SVGAttribute_href;
                    if (ai_href != null && ai_href.isAnchorRef)
                    {
                        _SVGElementsWithID.TryGetValue(ai_href.href, out SVGElement referenced_element);
                        // HashSet.Add returns false when the element is already being expanded
                        // higher up the recursion. A cycle such as A using B using A therefore
                        // stops instead of recursing without end.
                        if (referenced_element != null && activeUseReferences.Add(referenced_element))
                        {
                            try
                            {
                                path = GetElementClipPaths(_contextStack, _desiredDefsDepth, _desiredClipDepth, referenced_element, _precision, _SVGElementsWithID);
                            }
                            finally
                            {
                                // Runs in finally so the guard entry is always released, which
                                // lets a later sibling use of the same element expand normally.
                                activeUseReferences.Remove(referenced_element);
                            }
                        }
                    }
                }

                // Child geometry is appended after the element's own. Each child call pushes its
                // own context on top of this one, so children inherit this element's changes.
                for (int i = 0; i < _element.children.Count; i++)
                {
                    SVGElement sve = _element.children[i];
                    List<SubPath> childClipPaths = GetElementClipPaths(_contextStack, _desiredDefsDepth, _desiredClipDepth, sve, _precision, _SVGElementsWithID);
                    for (int j = 0; j < childClipPaths.Count; j++)
                    {
                        path.Add(childClipPaths[j]);
                    }
                }

                _contextStack.Pop();
                return path;
            }

            private List<SubPath> cachedPaths = new List<SubPath>();
            private float cachedPrecision = -1f;
            private Matrix4 cachedTransform = Matrix4.Identity;
            /// <summary>
            /// Holds the elements currently being expanded through use references during a walk on
            /// this clipPath instance. Entries are removed as each expansion returns.
            /// </summary>
            private HashSet<SVGElement> activeUseReferences = new HashSet<SVGElement>();
        }

        public class SVGElement_defs : SVGElement { }
        public class SVGElement_desc : SVGElement { }

        public class SVGElement_ellipse : SVGElement__shape_base__
        {
            /// <summary>
            /// Missing cx, cy, rx and ry attributes are replaced by default instances built for
            /// this element. The ellipse is flattened into one closed sub-path.
            /// </summary>
            public override List<SubPath> GenerateSubPaths(float _scaledPrecision, out List<SubPath> _lineSubPaths)
            {
                SVGAttribute_cx ai_cx = attribs.Get("cx") as SVGAttribute_cx ?? new SVGAttribute_cx(this);
                SVGAttribute_cy ai_cy = attribs.Get("cy") as SVGAttribute_cy;
                if (ai_cy == null)
                {
                    ai_cy = new SVGAttribute_cy(this);
                }
                SVGAttribute_rx ai_rx = attribs.Get("rx") as SVGAttribute_rx ?? new SVGAttribute_rx(this);
                SVGAttribute_ry ai_ry = attribs.Get("ry") as SVGAttribute_ry;
                if (ai_ry == null)
                {
                    ai_ry = new SVGAttribute_ry(this);
                }

                float save_rx, save_ry;
                save_rx = ai_rx.rx.GetAsPixels(0f);
                save_ry = ai_ry.ry.GetAsPixels(0f);

                float maxRadius = save_rx > save_ry ? save_rx : save_ry;
                // The minimum is a triangle, used when the larger radius does not exceed the
                // tolerance.
                int steps = 3;

                // stepAngle is the half-angle whose sagitta r(1 - cos θ) equals the precision, so
                // each chord spans twice that angle. For example, radius 10 and precision 0.1 give
                // acos(0.99) ≈ 0.1415, and 2π / 0.283 ≈ 22.2, so 23 steps.
                if (maxRadius > _scaledPrecision)
                {
                    float scaledAngle = _scaledPrecision / maxRadius;
                    float stepAngle = (float)Math.Acos(1f - scaledAngle);

                    steps = (int)Math.Ceiling(2 * MathF.PI / (stepAngle * 2));
                }

                SubPath _subPath = new SubPath();
                List<Vector2> vertices = _subPath.points;

                float fullAngle = 2 * MathF.PI / steps;
                float save_cx = ai_cx.cx.GetAsPixels(0f);
                float save_cy = ai_cy.cy.GetAsPixels(0f);
                // Vertices start at the top (cx, cy - ry) and move toward +x first, going round in
                // equal angle steps. Both radii share the same angle, so the points are exact for
                // any rx and ry.
                for (int i = 0; i < steps; i++)
                {
                    float destX = save_cx + (float)Math.Sin(i * fullAngle) * save_rx;
                    float destY = save_cy - (float)Math.Cos(i * fullAngle) * save_ry;
                    vertices.Add(new Vector2(destX, destY));
                }


                vertices.Add(new Vector2(vertices[0].X, vertices[0].Y));   // Cheeky way to close the sub path

                _subPath.CalcProperties();

                List<SubPath> path = new List<SubPath>();
                path.Add(_subPath);

                // Ellipses are area-only, so they never produce stroke-only line sub-paths.
                _lineSubPaths = null;
                return path;
            }
        }

        public class SVGElement_g : SVGElement__visual_base__ { }

        public class SVGElement_path : SVGElement__shape_base__
        {
            /// <summary>
            /// Delegates to the d attribute's own parser. A path without d is logged, using its id
            /// when it has one, and yields no geometry.
            /// </summary>
            public override List<SubPath> GenerateSubPaths(float _scaledPrecision, out List<SubPath> _lineSubPaths)
            {
                SVGAttribute_d ai = attribs.Get("d") as SVGAttribute_d;
                if (ai == null)
                {
                    SVGAttribute_id ai_id = attribs.Get("id") as SVGAttribute_id;
                    string id = "";
                    if (ai_id != null)
                        id = ai_id.id;
                    StudioConsole.WriteLine("SVG path {0} malformed", id == null ? "" : id);
                    _lineSubPaths = null;
                    return new List<SubPath>();
                }

                return ai.GenerateSubPaths(_scaledPrecision, out _lineSubPaths);
            }
        }

        public class SVGElement_rect : SVGElement__shape_base__
        {
            /// <summary>
            /// Missing x, y, width or height attributes fall back to default instances. rx and ry
            /// are left null when absent, because their absence affects how the corner radii are
            /// derived.
            /// </summary>
            public override List<SubPath> GenerateSubPaths(float _scaledPrecision, out List<SubPath> _lineSubPaths)
            {
                SVGAttribute_x x = attribs.Get("x") as SVGAttribute_x;
                SVGAttribute_y y = attribs.Get("y") as SVGAttribute_y;
                SVGAttribute_width width = attribs.Get("width") as SVGAttribute_width;
                SVGAttribute_height height = attribs.Get("height") as SVGAttribute_height;
                SVGAttribute_rx _rx = attribs.Get("rx") as SVGAttribute_rx;
                SVGAttribute_ry _ry = attribs.Get("ry") as SVGAttribute_ry;

                if (x == null)
                {
                    x = new SVGAttribute_x(this);
                }

                if (y == null)
                {
                    y = new SVGAttribute_y(this);
                }

                if (width == null)
                {
                    width = new SVGAttribute_width(this);
                }

                if (height == null)
                {
                    height = new SVGAttribute_height(this);
                }

                SubPath subPath = new SubPath();
                float save_x = x.x.GetAsPixels(0f);
                float save_y = y.y.GetAsPixels(0f);
                float save_w = width.width.GetAsPixels(0f);
                float save_h = height.height.GetAsPixels(0f);

                bool roundedCorners = false;
                float save_rx = 0f, save_ry = 0f;

                // Corners are rounded only when at least one radius is positive. When only one
                // radius is given, the other copies it, so rx="4" alone gives 4×4 corners.
                if ((_rx != null && _rx.rx.GetAsPixels(0f) > 0f) || (_ry != null && _ry.ry.GetAsPixels(0f) > 0f))
                {
                    roundedCorners = true;

                    //Implictly determine rx and ry values if only one is defined
                    if (_rx != null)
                    {
                        save_rx = _rx.rx.GetAsPixels(0f);
                        if (_ry == null)
                        {
                            save_ry = save_rx;
                        }
                    }

                    if (_ry != null)
                    {
                        save_ry = _ry.ry.GetAsPixels(0f);
                        if (_rx == null)
                        {
                            save_rx = save_ry;
                        }
                    }
                }

                if (roundedCorners)
                {
                    // Each radius is clamped to half the matching side. For example, width 10 with
                    // rx 8 becomes rx 5, and the top and bottom edges shrink to nothing.
                    if (save_rx > save_w * 0.5f)
                    {
                        save_rx = save_w * 0.5f;
                    }

                    if (save_ry > save_h * 0.5f)
                    {
                        save_ry = save_h * 0.5f;
                    }

                    float maxRadius = save_rx > save_ry ? save_rx : save_ry;

                    // With radii within the tolerance, each corner is reduced to a single arc
                    // vertex.
                    int steps = 1;

                    if (maxRadius > _scaledPrecision)
                    {
                        float scaledAngle = _scaledPrecision / maxRadius;
                        float stepAngle = (float)Math.Acos(1f - scaledAngle);

                        // This uses the same tolerance formula as the ellipse, but over a quarter
                        // turn. Radius 10 and precision 0.1 give 1.571 / 0.283 ≈ 5.55, so 6 steps
                        // per corner.
                        steps = (int)Math.Ceiling(0.5f * MathF.PI / (stepAngle * 2));
                    }

                    Point destPoint;
                    float offsetFactor;

                    offsetFactor = 0f;

                    float newAngle = 0.5f * MathF.PI / steps;

                    // The outline starts on the top edge just past the top-left corner and runs
                    // through the corners in order: top-right, bottom-right, bottom-left,
                    // top-left. temp_x and temp_y hold the current corner's arc center, and only
                    // the coordinate that changes between corners is updated.
                    subPath.AddPointIfDifferent(new Vector2(save_x + save_rx, save_y));

                    float temp_x = save_x + save_w - save_rx;
                    float temp_y = save_y + save_ry;

                    // Each loop stops one step short of the quarter's end. The straight-edge point
                    // added after it is exactly that end angle. AddPointIfDifferent drops a point
                    // equal to the last one, so a collapsed edge (rx equal to half the width) adds
                    // no duplicate vertex.
                    for (int i = 0; i < steps; i++)
                    {
                        float destX = temp_x + (float)Math.Sin(i * newAngle + offsetFactor) * save_rx;
                        float destY = temp_y - (float)Math.Cos(i * newAngle + offsetFactor) * save_ry;
                        subPath.AddPointIfDifferent(new Vector2(destX, destY));
                    }

                    subPath.AddPointIfDifferent(new Vector2(save_x + save_w, save_y + save_ry));
                    offsetFactor = 0.5f * MathF.PI;

                    temp_y = save_y + save_h - save_ry;

                    for (int i = 0; i < steps; i++)
                    {
                        float destX = temp_x + (float)Math.Sin(i * newAngle + offsetFactor) * save_rx;
                        float destY = temp_y - (float)Math.Cos(i * newAngle + offsetFactor) * save_ry;
                        subPath.AddPointIfDifferent(new Vector2(destX, destY));
                    }

                    subPath.AddPointIfDifferent(new Vector2(save_x + save_w - save_rx, save_y + save_h));
                    offsetFactor = 1f * MathF.PI;

                    temp_x = save_x + save_rx;

                    for (int i = 0; i < steps; i++)
                    {
                        float destX = temp_x + (float)Math.Sin(i * newAngle + offsetFactor) * save_rx;
                        float destY = temp_y - (float)Math.Cos(i * newAngle + offsetFactor) * save_ry;
                        subPath.AddPointIfDifferent(new Vector2(destX, destY));
                    }

                    subPath.AddPointIfDifferent(new Vector2(save_x, save_y + save_h - save_ry));
                    offsetFactor = 1.5f * MathF.PI;

                    temp_y = save_y + save_ry;

                    for (int i = 0; i < steps; i++)
                    {
                        float destX = temp_x + (float)Math.Sin(i * newAngle + offsetFactor) * save_rx;
                        float destY = temp_y - (float)Math.Cos(i * newAngle + offsetFactor) * save_ry;
                        subPath.AddPointIfDifferent(new Vector2(destX, destY));
                    }

                    // Repeats the first vertex to close the outline.
                    subPath.AddPointIfDifferent(new Vector2(subPath.points[0].X, subPath.points[0].Y));
                }
                else
                {
                    // Sharp corners give five points, the last repeating the first. For a
                    // zero-width rect, the consecutive duplicates are dropped.
                    subPath.AddPointIfDifferent(new Vector2(save_x, save_y));
                    subPath.AddPointIfDifferent(new Vector2(save_x + save_w, save_y));
                    subPath.AddPointIfDifferent(new Vector2(save_x + save_w, save_y + save_h));
                    subPath.AddPointIfDifferent(new Vector2(save_x, save_y + save_h));
                    subPath.AddPointIfDifferent(new Vector2(save_x, save_y));
                }

                subPath.CalcProperties();

                List<SubPath> path = new List<SubPath>();
                path.Add(subPath);

                _lineSubPaths = null;
                return path;
            }
        }

        public class SVGElement_use : SVGElement
        {
            /// <summary>
            /// If the base update reports failure, nothing is added and the failure is passed on.
            /// Otherwise, when x or y is present, a translate is added to the top context, and the
            /// missing coordinate takes its default.
            /// </summary>
            public override bool UpdateSVGContext(Stack<SVGContext> _contextStack)
            {
                if (!base.UpdateSVGContext(_contextStack))
                {
                    return false;
                }

                SVGContext context = _contextStack.Peek();

                SVGAttribute_x x = attribs.Get("x") as SVGAttribute_x;
                SVGAttribute_y y = attribs.Get("y") as SVGAttribute_y;

                if (x != null || y != null)
                {
                    if (x == null)
                    {
                        x = new SVGAttribute_x(this);
                    }

                    if (y == null)
                    {
                        y = new SVGAttribute_y(this);
                    }

                    // Builds the translate as text using ToString with the invariant culture; the
                    // transform attribute parses that text.
                    SVGAttribute_transform transform = new SVGAttribute_transform("translate(" + x.x.GetAsPixels(0f).ToString(CultureInfo.InvariantCulture) + "," + y.y.GetAsPixels(0f).ToString(CultureInfo.InvariantCulture) + ")");

                    // Need to create a combined transform, to account for the x,y translation built-in
                    SVGAttribute_transform existing_transform;
                    // Folds any transform already in the context into the new translate, so the
                    // single transform attribute added below carries both.
                    existing_transform = context.attribs.Get("transform") as SVGAttribute_transform;
                    if (existing_transform != null)
                    {
                        transform.Combine(existing_transform);
                    }

                    // The translate goes onto the context pushed for this use, so it affects this
                    // element's children and referenced element but not its siblings.
                    context.attribs.Add(transform);
                }

                return true;
            }
        }

        public class SVGElement_polygon : SVGElement__shape_base__
        {
            /// <summary>
            /// Closes the point list into one filled sub-path by re-adding the first point. A
            /// missing or empty points attribute gives no geometry, and polygons never return line
            /// sub-paths.
            /// </summary>
            public override List<SubPath> GenerateSubPaths(float _scaledPrecision, out List<SubPath> _lineSubPaths)
            {
                SVGAttribute_points points = attribs.Get("points") as SVGAttribute_points;
                _lineSubPaths = null;
                if (points == null)
                {
                    return new List<SubPath>();
                }

                if (points.points == null || points.points.Count == 0)
                {
                    return new List<SubPath>();
                }

                SubPath subPath = new SubPath();
                for (int i = 0; i < points.points.Count; i++)
                {
                    subPath.AddPointIfDifferent(points.points[i]);
                }

                subPath.AddPointIfDifferent(points.points[0]);

                subPath.CalcProperties();

                return new List<SubPath>() { subPath };
            }
        }

        public class SVGElement_polyline : SVGElement__shape_base__
        {
            /// <summary>
            /// Builds two sub-paths from the same points: a filled one closed back to the first
            /// point, and an open one for stroking that is not closed.
            /// </summary>
            public override List<SubPath> GenerateSubPaths(float _scaledPrecision, out List<SubPath> _lineSubPaths)
            {
                SVGAttribute_points points = attribs.Get("points") as SVGAttribute_points;
                _lineSubPaths = null;
                if (points == null)
                {
                    return new List<SubPath>();
                }

                if (points.points == null || points.points.Count == 0)
                {
                    return new List<SubPath>();
                }

                SubPath subPath = new SubPath();
                SubPath lineSubPath = new SubPath();
                for (int i = 0; i < points.points.Count; i++)
                {
                    subPath.AddPointIfDifferent(points.points[i]);
                    lineSubPath.AddPointIfDifferent(points.points[i]);
                }

                subPath.AddPointIfDifferent(points.points[0]);

                subPath.CalcProperties();
                lineSubPath.CalcProperties();
                // Set after CalcProperties, so the open sub-path ends up with closed false
                // whatever CalcProperties assigned.
                lineSubPath.closed = false;

                List<SubPath> path = new List<SubPath>();
                path.Add(subPath);
                _lineSubPaths = new List<SubPath>();
                _lineSubPaths.Add(lineSubPath);

                return path;
            }
        }

        public class SVGElement_line : SVGElement__shape_base__
        {
            /// <summary>
            /// A line has no area, so the filled list is always empty and its single sub-path goes
            /// only to _lineSubPaths. When both endpoints are equal, the second point is dropped,
            /// leaving one vertex.
            /// </summary>
            public override List<SubPath> GenerateSubPaths(float _scaledPrecision, out List<SubPath> _lineSubPaths)
            {
                SVGAttribute_x1 x1 = attribs.Get("x1") as SVGAttribute_x1 ?? new SVGAttribute_x1(this);
                SVGAttribute_y1 y1 = attribs.Get("y1") as SVGAttribute_y1 ?? new SVGAttribute_y1(this);
                SVGAttribute_x2 x2 = attribs.Get("x2") as SVGAttribute_x2 ?? new SVGAttribute_x2(this);
                SVGAttribute_y2 y2 = attribs.Get("y2") as SVGAttribute_y2 ?? new SVGAttribute_y2(this);

                SubPath subPath = new SubPath();

                // Defaults to 0 if not provided.
                subPath.AddPointIfDifferent(new Vector2(x1.x1.GetAsPixels(0f), y1.y1.GetAsPixels(0f)));
                subPath.AddPointIfDifferent(new Vector2(x2.x2.GetAsPixels(0f), y2.y2.GetAsPixels(0f)));

                subPath.CalcProperties();

                List<SubPath> path = new List<SubPath>();
                _lineSubPaths = new List<SubPath>();
                _lineSubPaths.Add(subPath);

                return path;
            }
        }

        // Linear gradients can be selected by other elements via ID.
        public class SVGElement_linearGradient : SVGElement { }

        // Radial gradients can be selected by other elements via ID.
        public class SVGElement_radialGradient : SVGElement { }

        // Stop nodes describe where a linear gradient should transition to the next color and alpha state.
        public class SVGElement_stop : SVGElement { }

        public class SVGElement_svg : SVGElement { }

        /// <summary>
        /// Pairs an XML node with the SVGElement built from it.
        /// </summary>
        public class SVGElementContainer
        {
            public XmlNode node;
            public SVGElement el;
        }

        /// <summary>
        /// Selects the boolean operation for ClipSubPaths. Intersect is the one GetElementClipPaths
        /// uses to apply a shape's clip-path.
        /// </summary>
        public enum ClipperOp { Intersect, Union, Difference };

        public enum SVGUnits { unknown, px, cm, mm, q, @in, pc, pt, percent, auto };
    }
}
