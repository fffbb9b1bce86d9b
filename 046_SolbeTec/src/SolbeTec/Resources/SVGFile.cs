using System;
using Clipper2Lib;
using SolbeTec.Core.Utils;
using VGColor = System.Numerics.Vector4;
using System.Collections.Generic;
using static SolbeTec.Resources.SVGFile;

namespace SolbeTec.Resources;

// The bulk of the meat and potatoes helper code for SVG file conversion
// CLI and UI tools should be able to use this class without any misc tweaks
public partial class SVGFile
{
    public const int SVG_gradient_max_error = 2;

    // for best accuracy when generating radial gradients, use as many points along
    // the perimeter as pixels... this may generate a lot of geometry, but it results
    // in a *perfect* gradient; set it to a relative multiplier to control geometry
    // output count to a manageable level for your needs (hardware fill rates, etc)
    public const float SVG_radial_gradient_precision_scale = 1f;

    // if the separation between points on a thick line falls below the size of a
    // single pixel, it's easy to end up degenerating triangles within the triangulator
    // because there are too many intersections happening with geometry along the same
    // line direction... this means the resultant triangles will have inverted winding
    // when we query IsWinding, hence odd crashes in the win32 render
    // avoid this by culling points that occur below a pixel-wide distance; you can also
    // adjust this scale multiplier in cases where you want fewer triangles for line rendering
    public const float SVG_line_point_merge_width_scale = 0.025f;

    // IF YOU CHANGE THE VALUES IN THIS SECTION IN ANY WAY, PLEASE TEST GEOMETRY GENERATION EXTENSIVELY
    // AND BE SURE YOU UNDERSTAND THE CONSEQUENCES OF SUCH A CHANGE!
    public const float SVG_default_curve_tolerance = 0.5f;
    public const float SVG_default_clip_epsilon = 0.0001f;
    public const float SVG_default_fuse_epsilon = 0.01f;
    public const float SVG_default_area_threshold = 0.02f;
    public const float SVG_default_point_to_edge_epsilon = 0.001f;

    public const int SVG_default_clipper_precision = 5;
    public const int SVG_default_clipper_integer_bits = 20;

    /// <summary>
    /// The root node of the current SVG file into which all assets are loaded. The file must have a root svg node.
    /// The root node will always have an id=svg-0, and will be the only element without an id.
    /// </summary>
    public SVGElement SVGroot = null;

    /// <summary>
    /// It's easiest to access specific elements of the SVG using the ID from the SVG file, so we keep a dictionary of the scene elements!
    /// </summary>
    public Dictionary<string, SVGElement> SVGElementsWithID = new Dictionary<string, SVGElement>();

    /// <summary>
    /// Related to the SVG elements with id dictionary above
    /// </summary>
    public object SVGElementsWithIDMutex = new object();

    /// <summary>
    /// The dictionary of all unsupported SVG file elements, from element name through to the number of occurences found during parsing
    /// </summary>
    public Dictionary<SVGElement_unsupported.ElementCategory, Dictionary<string, int>> UnsupportedSVGElements = new Dictionary<SVGElement_unsupported.ElementCategory, Dictionary<string, int>>();

    /// <summary>
    /// Related to the UnsupportedSVGElements dictionary
    /// </summary>
    public object UnsupportedSVGElementsMutex = new object();

    /// <summary>
    /// The final message detailing the unsupported elements that were found in the file, ready for output
    /// </summary>
    public string UnsupportedSVGElementsMessage = "";

    /// <summary>
    /// The final message detailing the unsupported elements that were found in the file, ready for output
    /// </summary>
    public string VerboseUnsupportedSVGElementsMessage = "";

    /// <summary>
    /// Joins every hole into the closed shape that contains it, so each filled shape becomes one
    /// outline with no separate holes. A closed clockwise subpath is treated as a hole and any
    /// other closed subpath as solid; open subpaths are left untouched. Holes that no solid shape
    /// contains are dropped from the list, and so are holes for which no stitch point passes the
    /// tests below.
    /// </summary>
    public static void HandleHoles(System.Collections.Generic.List<SubPath> _subpaths)
    {
        List<SubPath> holes = new List<SubPath>();

        // separate out all the holes first
        for (int i = 0; i < _subpaths.Count; ++i)
        {
            SubPath sp = _subpaths[i];
            if (sp.closed)
            {
                if (sp.clockwise)
                {
                    sp.isHole = true;
                    holes.Add(sp);
                }
                else
                {
                    sp.isHole = false;
                }
            }
        }

        // Holes are taken out before the container search, so a hole can never be chosen as the
        // container of another hole.
        for (int i = 0; i < holes.Count; ++i)
        {
            _subpaths.Remove(holes[i]);
        }

        // For each hole, this keeps the index of its rightmost vertex and every later vertex
        // sharing that same X. The match list is cleared whenever a new maximum X appears, so it
        // only ever holds ties with the final maximum. The three lists stay index-aligned with
        // holes.
        List<int> rightmostvert = new List<int>();
        List<List<int>> rightmostvertmatches = new List<List<int>>(); // all the rightmost verts that have identical coordinates with other verts

        // find all the rightmost verts first
        for (int i = 0; i < holes.Count; ++i)
        {
            SubPath sp = holes[i];
            int idx = 0;
            List<int> matches = new List<int>();
            for (int j = 1; j < sp.points.Count; j++)
            {
                SolbeTec.Core.Utils.Vector2 curr = sp.points[j];
                // Strict greater-than keeps the first vertex at the maximum X as the rightmost
                // one, and later ties only go into the match list.
                if (curr.X > sp.points[idx].X)
                {
                    idx = j;
                    if (matches.Count > 0)
                    {
                        matches.Clear();
                    }
                }
                else if (curr.X == sp.points[idx].X)
                {
                    matches.Add(j); // store this index for later, because we might need to test rightmost verts with identical x coords, for the heavier tests below
                }
            }
            rightmostvert.Add(idx);
            rightmostvertmatches.Add(matches);
        }

        // sort holes by x coord of rightmostvert in descending order
        bool isSorted = false;
        // Bubble sort by rightmost X, largest first, with ties ordered by smaller Y first. Holes
        // nearest the right are stitched first, so a container that has already taken a hole to
        // its right still has a valid outline when the next hole is joined. All three lists are
        // swapped together so indices keep lining up.
        while (!isSorted)
        {
            isSorted = true;
            for (int i = 0; i < holes.Count - 1; ++i)
            {
                // compare two rightmostverts
                float @as = holes[i].points[rightmostvert[i]].X;
                float bs = holes[i + 1].points[rightmostvert[i + 1]].X;
                float at = holes[i].points[rightmostvert[i]].Y;
                float bt = holes[i + 1].points[rightmostvert[i + 1]].Y;
                if (@as < bs || (@as == bs && at > bt))
                {
                    // swap data structures between i and i+1 to keep index parity
                    int rsi = rightmostvert[i];
                    rightmostvert[i] = rightmostvert[i + 1];
                    rightmostvert[i + 1] = rsi;

                    SubPath tsp = holes[i];
                    holes[i] = holes[i + 1];
                    holes[i + 1] = tsp;

                    List<int> tls = rightmostvertmatches[i];
                    rightmostvertmatches[i] = rightmostvertmatches[i + 1];
                    rightmostvertmatches[i + 1] = tls;

                    isSorted = false;
                }
            }
        }

        // For each hole, in sorted order, this finds a solid container, picks a vertex on it that
        // can see the hole's rightmost vertex, and splices the hole in through that vertex.
        for (int outer = 0; outer < holes.Count; ++outer)
        {
            int holeouterindex = outer;
            int holeindex = rightmostvert[outer];
            List<int> rightmostvertmatch = rightmostvertmatches[outer];
            int rightmostvertmatchcount = rightmostvertmatch.Count;
            SolbeTec.Core.Utils.Vector2 holerightmostvert = holes[holeouterindex].points[holeindex];
            SubPath holesp = holes[holeouterindex];
            int foundindex = -1;

            // find container subpath to poke the hole into
            for (int i = 0; i < _subpaths.Count; ++i)
            {
                SubPath sp = _subpaths[i];
                if (sp.closed && !sp.isHole && sp.points.Count >= 3)
                {
                    bool isinside = false;
                    // Even-odd ray cast from the hole's rightmost vertex toward +X. Each edge that
                    // straddles the vertex's Y and crosses at or to the right of it flips
                    // isinside. The first solid subpath that ends up inside wins, so with nested
                    // solids the winner depends on list order.
                    for (int j = 0; j < sp.points.Count; j++)
                    {
                        SolbeTec.Core.Utils.Vector2 p1 = sp.points[j];
                        SolbeTec.Core.Utils.Vector2 p2 = sp.points[(j + 1) % sp.points.Count];

                        if ((p1.X >= holerightmostvert.X) || (p2.X >= holerightmostvert.X))
                        {
                            // The half-open Y comparison counts an edge that ends exactly at the
                            // ray's Y only once, which keeps the parity correct at shared
                            // vertices.
                            if (((p1.Y < holerightmostvert.Y) != (p2.Y < holerightmostvert.Y)))
                            {
                                float t = 0;
                                // A horizontal edge can't pass the straddle test above, so this
                                // guard only protects against dividing by zero.
                                if (p2.Y - p1.Y != 0)
                                {
                                    t = (holerightmostvert.Y - p1.Y) / (float)(p2.Y - p1.Y);

                                    if (t < 0 || t > 1 || ((float)(p2.X - p1.X) * t + p1.X) < holerightmostvert.X)
                                        continue;
                                }
                                isinside = !isinside;
                            }
                        }
                    }

                    if (isinside)
                    {
                        foundindex = i;
                        break;
                    }
                }
            }

            if (foundindex != -1)
            {
                SubPath insidesp = _subpaths[foundindex];

                // build list of visible points indices, and detect whether we have a potential pathological case up front
                List<HoleStitchCandidate> candidates = new List<HoleStitchCandidate>();
                for (int point = 0; point < insidesp.points.Count; point++)
                {
                    SolbeTec.Core.Utils.Vector2 insidepoint = insidesp.points[point];
                    // Only container vertices at or to the right of the hole's rightmost vertex
                    // are candidates, since that vertex has nothing of its own hole further right.
                    if (insidepoint.X >= holerightmostvert.X)
                    {
                        // stop potential double-linked hole continuations by testing for x coord equality, then
                        // check whether an edge in the hole contains an identical x coord somewhere in between this
                        // pair of y coords. if so, reject this possible candidate from the list up front, since
                        // it otherwise will *cause* pathological holes to be emitted during triangulation
                        if (insidepoint.X == holerightmostvert.X)
                        {
                            bool ispathological = false;
                            // A candidate at exactly the same X as the hole's rightmost vertex is
                            // rejected if another hole vertex with that X lies in the Y range
                            // between them. Such a bridge would run along the hole's own edge.
                            // Example: rightmost vertex (10,5), candidate (10,0), and a hole
                            // vertex at (10,2) means the candidate is skipped.
                            if (rightmostvertmatchcount > 0)
                            {
                                if (insidepoint.Y < holerightmostvert.Y)
                                {
                                    for (int match = 0; match < rightmostvertmatchcount; match++)
                                    {
                                        SolbeTec.Core.Utils.Vector2 testpoint = holes[holeouterindex].points[rightmostvertmatch[match]];
                                        if ((testpoint.Y >= insidepoint.Y) && (testpoint.Y < holerightmostvert.Y))
                                        {
                                            ispathological = true;
                                            break; // no need to test any more pathological points
                                        }
                                    }
                                }
                                else if (insidepoint.Y > holerightmostvert.Y)
                                {
                                    for (int match = 0; match < rightmostvertmatchcount; match++)
                                    {
                                        SolbeTec.Core.Utils.Vector2 testpoint = holes[holeouterindex].points[rightmostvertmatch[match]];
                                        if ((testpoint.Y <= insidepoint.Y) && (testpoint.Y > holerightmostvert.Y))
                                        {
                                            ispathological = true;
                                            break; // no need to test any more pathological points
                                        }
                                    }
                                }
                            }

                            if (ispathological)
                            {
                                // don't add this one to the candidate set
                                continue;
                            }
                        }

                        // Squared distance is enough here, because it is only used to rank
                        // candidates.
                        double xd = holerightmostvert.X - insidepoint.X;
                        double yd = holerightmostvert.Y - insidepoint.Y;
                        double dist = xd * xd + yd * yd;

                        var stitchC = new HoleStitchCandidate();
                        stitchC.sqDist = dist;
                        stitchC.index = point;
                        candidates.Add(stitchC);
                    }
                }

                // sort candidate list by distance
                candidates.Sort(
                    (HoleStitchCandidate a, HoleStitchCandidate b) =>
                    {
                        if (a.sqDist < b.sqDist) return -1;
                        if (a.sqDist > b.sqDist) return 1;
                        return 0;
                    });

                // iterate all candidates twice, first query with point visbility check on
                // and find the first one that manages to improve the kernel, then if that
                // pass didn't find any, try another pass picking the best tangent full hit
                // note: if the first pass finds something, we don't try the second one at all
                int finalStitchIdx = -1;
                // Pass 0 walks the candidates nearest first and keeps going only until one joins
                // with both neighbouring tangents (maxjoined 2). After that, the next candidate
                // fails the condition and the loop breaks. Pass 1 runs only if pass 0 found
                // nothing, and it accepts candidates no farther than the best found so far. A
                // later candidate replaces the earlier one whenever its tangent count is equal or
                // higher.
                for (int passes = 0; passes < 2; ++passes)
                {
                    double maxvalue = double.MaxValue;
                    int maxjoined = 0;
                    for (int p = 0; p < candidates.Count; p++)
                    {
                        var stitchCand = candidates[p];
                        int pp = stitchCand.index;
                        SolbeTec.Core.Utils.Vector2 candidate = insidesp.points[stitchCand.index];
                        if ((passes == 0 && maxjoined < 2) || (passes == 1 && stitchCand.sqDist <= maxvalue))
                        {
                            // check edges to see whether this is visible and doesn't intersect
                            bool hit = false;
                            // Tests the bridge from the hole vertex to the candidate against every
                            // container edge. A hit needs strict crossings on both segments. A
                            // zero cross product means touching or collinear, which is not counted
                            // as a hit, so a bridge may graze a vertex. The loop stops at Count -
                            // 1 because a closed subpath repeats its first point as its last.
                            for (int j = 0; j < insidesp.points.Count - 1; j++)
                            {
                                SolbeTec.Core.Utils.Vector2 v0 = insidesp.points[j];
                                SolbeTec.Core.Utils.Vector2 v1 = insidesp.points[j + 1];

                                double side_test = 0.0f;
                                double temp_double_0 = holerightmostvert.X - v0.X;
                                double temp_double_1 = holerightmostvert.Y - v0.Y;
                                double temp_double_2 = v1.X - v0.X;
                                double temp_double_3 = v1.Y - v0.Y;
                                side_test = temp_double_0 * temp_double_3 - temp_double_1 * temp_double_2;
                                temp_double_0 = candidate.X - v0.X;
                                temp_double_1 = candidate.Y - v0.Y;
                                double side_test2 = temp_double_0 * temp_double_3 - temp_double_1 * temp_double_2;
                                if (side_test == 0.0f || side_test2 == 0.0f || ((side_test < 0.0f && side_test2 < 0.0f) || (side_test > 0.0f && side_test2 > 0.0f)))
                                    continue;

                                temp_double_0 = v0.X - holerightmostvert.X;
                                temp_double_1 = v0.Y - holerightmostvert.Y;
                                temp_double_2 = candidate.X - holerightmostvert.X;
                                temp_double_3 = candidate.Y - holerightmostvert.Y;
                                side_test = temp_double_0 * temp_double_3 - temp_double_1 * temp_double_2;
                                temp_double_0 = v1.X - holerightmostvert.X;
                                temp_double_1 = v1.Y - holerightmostvert.Y;
                                side_test2 = temp_double_0 * temp_double_3 - temp_double_1 * temp_double_2;
                                if (side_test == 0.0f || side_test2 == 0.0f || ((side_test < 0.0f && side_test2 < 0.0f) || (side_test > 0.0f && side_test2 > 0.0f)))
                                    continue;

                                hit = true;
                                break;
                            }

                            // hit detection succeeded, search for tangents
                            if (!hit)
                            {
                                // reached_x1 and reached_x2 are cross products of the bridge with
                                // the edges before and after the candidate, and abovex1/abovex2
                                // are the matching dot products. At the first or last index, the
                                // missing neighbour keeps 0 and 1, which reads as a tangent that
                                // passes.
                                double reached_x1 = 0;
                                double reached_x2 = 0;
                                double abovex1 = 1.0f;
                                double abovex2 = 1.0f;

                                if (pp > 0)
                                {
                                    SolbeTec.Core.Utils.Vector2 temp_up = insidesp.points[pp - 1];
                                    float tx0 = temp_up.X - holerightmostvert.X;
                                    float ty0 = temp_up.Y - holerightmostvert.Y;
                                    float tx1 = candidate.X - holerightmostvert.X;
                                    float ty1 = candidate.Y - holerightmostvert.Y;
                                    reached_x1 = tx0 * ty1 - ty0 * tx1;
                                    tx0 = temp_up.X - candidate.X;
                                    ty0 = temp_up.Y - candidate.Y;
                                    abovex1 = tx0 * tx1 + ty0 * ty1;
                                }

                                if (pp < insidesp.points.Count - 1)
                                {
                                    SolbeTec.Core.Utils.Vector2 temp_down = insidesp.points[pp + 1];
                                    float tx0 = candidate.X - holerightmostvert.X;
                                    float ty0 = candidate.Y - holerightmostvert.Y;
                                    float tx1 = temp_down.X - holerightmostvert.X;
                                    float ty1 = temp_down.Y - holerightmostvert.Y;
                                    reached_x2 = tx0 * ty1 - ty0 * tx1;
                                    tx1 = temp_down.X - candidate.X;
                                    ty1 = temp_down.Y - candidate.Y;
                                    abovex2 = tx0 * tx1 + ty0 * ty1;
                                }

                                // fail if there's no tangent
                                if (reached_x1 == 0.0f && abovex1 < 0.0f)
                                    continue;

                                if (reached_x2 == 0.0f && abovex2 < 0.0f)
                                    continue;

                                // evaluate tangents
                                int numBitsSet = 0;
                                // Counts how many of the two neighbouring edges sit on the
                                // non-reflex side of the bridge. A count of 2 is a clean join, and
                                // it ends pass 0 early.
                                if (reached_x1 >= 0.0f)
                                    numBitsSet++;

                                if (reached_x2 >= 0.0f)
                                    numBitsSet++;

                                // fail if outer tangents are both reflex
                                if (reached_x1 < 0.0f && reached_x2 < 0.0f)
                                    continue;

                                // track best successful join
                                if (numBitsSet >= maxjoined)
                                {
                                    finalStitchIdx = pp;
                                    maxvalue = stitchCand.sqDist;
                                    maxjoined = numBitsSet;
                                }
                            }
                        }
                        else if (maxjoined == 2)
                            break;
                    } // end candidate loop

                    if (finalStitchIdx != -1)
                        break;
                }

                // stitch
                if (finalStitchIdx != -1)
                {
                    // Records the bridge endpoints (container vertex, then hole vertex) so later
                    // steps can find the seam. TransformSubPaths moves these along with the
                    // points.
                    insidesp.holepointpairs.Add(new SolbeTec.Core.Utils.Vector2(insidesp.points[finalStitchIdx].X, insidesp.points[finalStitchIdx].Y));
                    insidesp.holepointpairs.Add(new SolbeTec.Core.Utils.Vector2(holesp.points[holeindex].X, holesp.points[holeindex].Y));

                    // Splices the shapes as container[0..k], hole[h..end], hole[1..h],
                    // container[k..end], which walks out along the bridge, round the hole, and
                    // back. Hole index 0 is skipped because a closed hole repeats it as its last
                    // point. Example: a 5-point container with k=2 and a closed 4-point hole with
                    // h=1 gives container 0,1,2, hole 1,2,3, hole 1, container 2,3,4, which is 10
                    // points.
                    List<SolbeTec.Core.Utils.Vector2> newpoints = new System.Collections.Generic.List<SolbeTec.Core.Utils.Vector2>();
                    for (int i = 0; i <= finalStitchIdx; ++i)
                    {
                        newpoints.Add(new SolbeTec.Core.Utils.Vector2(insidesp.points[i].X, insidesp.points[i].Y));
                    }
                    for (int i = holeindex; i < holesp.points.Count; ++i)
                    {
                        newpoints.Add(new SolbeTec.Core.Utils.Vector2(holesp.points[i].X, holesp.points[i].Y));
                    }
                    for (int i = 1; i <= holeindex; ++i)
                    {
                        newpoints.Add(new SolbeTec.Core.Utils.Vector2(holesp.points[i].X, holesp.points[i].Y));
                    }
                    for (int i = finalStitchIdx; i < insidesp.points.Count; ++i)
                    {
                        newpoints.Add(new SolbeTec.Core.Utils.Vector2(insidesp.points[i].X, insidesp.points[i].Y));
                    }
                    insidesp.points = newpoints;
                    // The spliced outline has new bounds and a new point order, so the derived
                    // properties have to be rebuilt before the next hole uses this container.
                    insidesp.CalcProperties(); // recalc winding order too
                }
            }
        }
    }

    /// <summary>
    /// Turns each source subpath into a closed outline that fills the stroke area, using the
    /// context's stroke attributes. Missing cap, join, miter or width attributes fall back to the
    /// defaults of new instances. Returns null when there is no input or the stroke is none, so
    /// callers must check for null as well as for an empty list.
    /// </summary>
    public static List<SubPath> GenerateLineSubPaths(List<SubPath> _srcSubPaths, SVGContext _ctx)
    {
        if (_srcSubPaths == null || _srcSubPaths.Count == 0)
            return null;

        SVGAttribute_stroke stroke = _ctx.attribs.Get("stroke") as SVGAttribute_stroke;
        if (stroke == null || stroke.fillStyle is SVGFillStyle_none)
            return null;

        SVGAttribute_stroke_linecap cap = _ctx.attribs.Get("stroke-linecap") as SVGAttribute_stroke_linecap;
        if (cap == null)
            cap = new SVGAttribute_stroke_linecap();

        SVGAttribute_stroke_linejoin join = _ctx.attribs.Get("stroke-linejoin") as SVGAttribute_stroke_linejoin;
        if (join == null)
            join = new SVGAttribute_stroke_linejoin();

        SVGAttribute_stroke_miterlimit miter = _ctx.attribs.Get("stroke-miterlimit") as SVGAttribute_stroke_miterlimit;
        if (miter == null)
            miter = new SVGAttribute_stroke_miterlimit();

        SVGAttribute_stroke_width swidth = _ctx.attribs.Get("stroke-width") as SVGAttribute_stroke_width;
        if (swidth == null)
            swidth = new SVGAttribute_stroke_width();

        eLineCapStyle startCap;
        // The same cap style is passed for both the start and end of the line. Any unrecognised
        // value becomes butt.
        switch (cap.strokeLineCap)
        {
            default:
                startCap = eLineCapStyle.BUTT;
                break;
            case SVGAttribute_stroke_linecap.StrokeLineCap.butt:
                startCap = eLineCapStyle.BUTT;
                break;
            case SVGAttribute_stroke_linecap.StrokeLineCap.square:
                startCap = eLineCapStyle.SQUARE;
                break;
            case SVGAttribute_stroke_linecap.StrokeLineCap.round:
                startCap = eLineCapStyle.ROUND;
                break;
        }

        eLineJoinStyle lineJoin;
        // Only miter, bevel and round exist downstream, so arcs and miter-clip are drawn as miter.
        switch (join.strokeLineJoin)
        {
            default:
                lineJoin = eLineJoinStyle.MITER;
                break;
            case SVGAttribute_stroke_linejoin.StrokeLineJoin.arcs:
                lineJoin = eLineJoinStyle.MITER;
                break;
            case SVGAttribute_stroke_linejoin.StrokeLineJoin.bevel:
                lineJoin = eLineJoinStyle.BEVEL;
                break;
            case SVGAttribute_stroke_linejoin.StrokeLineJoin.miter:
                lineJoin = eLineJoinStyle.MITER;
                break;
            case SVGAttribute_stroke_linejoin.StrokeLineJoin.miter_clip:
                lineJoin = eLineJoinStyle.MITER;
                break;
            case SVGAttribute_stroke_linejoin.StrokeLineJoin.round:
                lineJoin = eLineJoinStyle.ROUND;
                break;
        }

        float miter_Limit = miter.stroke_miterlimit;
        float thickness = swidth.stroke_width.GetAsPixels(0);

        // work out the lengths of the lines, for finding the gap thickness... any adjacent points
        // that create a gap smaller than a pixel in width will fuck up the triangulator, which will
        // lead to a crash on WIN32 due to triangles wound the wrong way
        float pointmergewidthmin = thickness * SVGFile.SVG_line_point_merge_width_scale;
        float pointmergewidthminsq = pointmergewidthmin * pointmergewidthmin;
        List<SubPath> newsubpaths = new List<SubPath>();
        for (int i = 0; i < _srcSubPaths.Count; ++i)
        {
            List<SolbeTec.Core.Utils.Vector2> points = _srcSubPaths[i].points; // assuming this isn't going to be modified below!
            bool closed = _srcSubPaths[i].closed;

            if (points.Count >= 2)
            {
                List<SolbeTec.Core.Utils.Vector2> reducedpointlist = new List<SolbeTec.Core.Utils.Vector2>();
                // With fewer than 4 points, the source list is used as it is. Reduction would have
                // nothing to drop once both ends are kept.
                if (points.Count < 4)
                {
                    reducedpointlist = points;
                }
                else
                {
                    // we faked a closed convex, but we didn't actually reduce the point list yet, do it now
                    // this means we at least preserve the *original* data, so bounding boxes will still be correct
                    reducedpointlist.Add(points[0]);
                    int x = 0;
                    // Each point is measured against the last point kept (index x), not the
                    // previous source point, so a run of tiny steps still collapses until the gap
                    // from the kept point reaches the merge width. The first and last points are
                    // always kept.
                    for (int j = 1; j < points.Count - 1; j++)
                    {
                        SolbeTec.Core.Utils.Vector2 newseparationvector;
                        newseparationvector.X = points[j].X - reducedpointlist[x].X;
                        newseparationvector.Y = points[j].Y - reducedpointlist[x].Y;

                        if (newseparationvector.LengthSquared >= pointmergewidthminsq)
                        {
                            // However: always retain the penultimate point that leads to the final one, after a reduction
                            if (j == points.Count - 2)
                            {
                                //test whether penultimate to end point is too close
                                SolbeTec.Core.Utils.Vector2 finalpointseparation;
                                finalpointseparation.X = points[j + 1].X - points[j].X;
                                finalpointseparation.Y = points[j + 1].Y - points[j].Y;

                                if (!(finalpointseparation.LengthSquared < pointmergewidthminsq))
                                {
                                    reducedpointlist.Add(points[j]);
                                    x++;
                                }
                            }
                            else
                            {
                                reducedpointlist.Add(points[j]);
                                x++;
                            }
                        }
                    }

                    // always keep the final point
                    reducedpointlist.Add(points[points.Count - 1]);
                }

                List<SolbeTec.Core.Utils.Vector2> newpoints;
                GMShapeAdapter.GenerateLineGeometry(reducedpointlist, closed, thickness, miter_Limit, lineJoin, startCap, startCap, out newpoints);

                // The generator returns vertices in pairs, with odd indices along one side of the
                // line and even indices along the other. At least 4 vertices (two pairs) are
                // needed to make an area.
                if (newpoints.Count >= 4)
                {
                    SubPath newsubpath = new SubPath();

                    // sanity check
                    if ((newpoints.Count & 1) != 0)
                    {
                        System.Console.WriteLine("GenerateLineSubPaths() - line geometry has odd number of vertices {0}", newpoints.Count);
                    }

                    // Walks one side forward and the other side backward, then repeats the first
                    // vertex, giving a single closed ring around the stroke.
                    for (int j = 1; j < newpoints.Count; j += 2)
                    {
                        newsubpath.AddPointIfDifferent(newpoints[j]);
                    }

                    for (int j = newpoints.Count - 2; j >= 0; j -= 2)
                    {
                        newsubpath.AddPointIfDifferent(newpoints[j]);
                    }

                    newsubpath.AddPointIfDifferent(newpoints[1]);

                    newsubpath.CalcProperties();
                    newsubpaths.Add(newsubpath);
                }
                else
                {
                    System.Console.WriteLine("GenerateLineSubPaths() - line geometry has too few vertices {0}", newpoints.Count);
                }
            }
        }

        return newsubpaths;
    }

    /// <summary>
    /// Merges all closed subpaths with Clipper union under the given fill rule, replaces them with
    /// the result, then joins holes into their containers. Empty subpaths are removed from the
    /// caller's list. Returns false only when every subpath was empty. Open subpaths are never sent
    /// to Clipper and stay in the list as they are.
    /// </summary>
    public static bool ResolveSubPaths(List<SubPath> _subpaths, bool _isFilled, SVGAttribute_fill_rule.FillRule _fillRule)
    {
        // first, reject all subpaths with no points
        bool resultValid = false;
        for(int p = 0; p < _subpaths.Count; ++p)
        {
            if(_subpaths[p].points.Count > 0) resultValid = true;
            else 
            {
                _subpaths.RemoveAt(p);
                p--;
            }
        }

        // if no points remain in _any_ subpath, reject the path entirely
        if(!resultValid)
            return false;

        // finalize subpaths
        for (int p = 0; p < _subpaths.Count; ++p)
        {
            _subpaths[p].CalcBounds();
            SolbeTec.Core.Utils.Vector2 data_v0 = _subpaths[p].points[0];
            SolbeTec.Core.Utils.Vector2 data_v1 = _subpaths[p].points[_subpaths[p].points.Count - 1];
            // A subpath whose last point matches its first point exactly counts as closed.
            // Otherwise it is closed by repeating its first point when the path is filled, and
            // left open when it is not.
            if (data_v0.X == data_v1.X && data_v0.Y == data_v1.Y)
            {
                _subpaths[p].closed = true;
                _subpaths[p].DetermineWindingOrder();
            }
            else
            {
                if (_isFilled)
                {
                    _subpaths[p].AddPointIfDifferent(new SolbeTec.Core.Utils.Vector2(_subpaths[p].points[0].X, _subpaths[p].points[0].Y));
                    _subpaths[p].closed = true;
                    _subpaths[p].DetermineWindingOrder();
                }
                else
                {
                    _subpaths[p].closed = false;
                }
            }
        }

        // find active fill rule and bounds
        FillRule clipperfillrule;
        // Any fill rule other than evenodd, including unknown, is treated as nonzero.
        if (_fillRule == SVGAttribute_fill_rule.FillRule.evenodd)
        {
            clipperfillrule = FillRule.EvenOdd;
        }
        else
        {
            clipperfillrule = FillRule.NonZero;
        }

        float minx = _subpaths[0].minX;
        float maxx = _subpaths[0].maxX;
        float miny = _subpaths[0].minY;
        float maxy = _subpaths[0].maxY;
        for (int p = 1; p < _subpaths.Count; ++p)
        {
            minx = minx > _subpaths[p].minX ? _subpaths[p].minX : minx;
            maxx = maxx < _subpaths[p].maxX ? _subpaths[p].maxX : maxx;
            miny = miny > _subpaths[p].minY ? _subpaths[p].minY : miny;
            maxy = maxy < _subpaths[p].maxY ? _subpaths[p].maxY : maxy;
        }

        // compute integer offsets and scales for converting double to fixed point int64
        double intrange = (1L << SVG_default_clipper_integer_bits) - 1; // -1 to leave a border of cushioning around it
        double dx = (double)maxx - (double)minx;
        double dy = (double)maxy - (double)miny;
        double xscale = dx > 0.0d ? intrange / dx : 1.0d;
        double yscale = dy > 0.0d ? intrange / dy : 1.0d;
        double xoffset = minx;
        double yoffset = miny;

        Paths64 allsubject = new Paths64();
        for (int p = 0; p < _subpaths.Count; ++p)
        {
            if (_subpaths[p].closed)
            {
                SubPath subject = _subpaths[p];
                long[] vals = new long[subject.points.Count * 2];
                for (int q = 0; q < subject.points.Count; ++q)
                {
                    vals[q * 2] = (long)((subject.points[q].X - xoffset) * xscale);
                    vals[(q * 2) + 1] = (long)((subject.points[q].Y - yoffset) * yscale);
                }
                Path64 path = Clipper.MakePath(vals);
                allsubject.Add(path);
            }
        }

        // Clipper's output replaces the closed inputs, so they are removed next. Results are added
        // after the open subpaths that remain.
        Paths64 pathresult = Clipper.Union(allsubject, clipperfillrule);

        // remove all closed subpaths that have been resolved by clipping into new paths
        for (int s = 0; s < _subpaths.Count; ++s)
        {
            if (_subpaths[s].closed)
            {
                _subpaths.RemoveAt(s);
                s--;
            }
        }

        // build the udpated paths from the results
        for (int p = 0; p < pathresult.Count; ++p)
        {
            Path64 srcpath = pathresult[p];
            if (srcpath.Count > 0)
            {
                SubPath newpath = new SubPath();
                for (int s = 0; s < srcpath.Count; ++s)
                {
                    Point64 srcpoint = srcpath[s];
                    // Reverses the fixed-point mapping. Precision is limited to one step of the
                    // scale, about 0.00019 units in the 200-wide example.
                    float srcpathx = (float)(srcpoint.X / xscale + xoffset);
                    float srcpathy = (float)(srcpoint.Y / yscale + yoffset);
                    newpath.AddPointIfDifferent(new SolbeTec.Core.Utils.Vector2(srcpathx, srcpathy));
                }
                // Clipper returns rings without a repeated end point. Adding the first point again
                // keeps the closed-path convention this file relies on.
                newpath.AddPointIfDifferent(new SolbeTec.Core.Utils.Vector2(newpath.points[0].X, newpath.points[0].Y));
                newpath.CalcProperties();
                _subpaths.Add(newpath);
            }
        }

        // Hole joining needs at least a container and a hole.
        if (_subpaths.Count > 1)
        {
            HandleHoles(_subpaths);
        }

        return true;
    }
    /// <summary>
    /// Lets clip-rule attributes use the same resolution path. Values other than nonzero and
    /// evenodd become unknown, which resolves as nonzero.
    /// </summary>
    public static bool ResolveSubPaths(List<SubPath> _subpaths, bool _isFilled, SVGAttribute_clip_rule.ClipRule _clipRule)
    {
        return SVGFile.ResolveSubPaths(_subpaths, _isFilled,
            _clipRule switch
            {
                SVGAttribute_clip_rule.ClipRule.nonzero => SVGAttribute_fill_rule.FillRule.nonzero,
                SVGAttribute_clip_rule.ClipRule.evenodd => SVGAttribute_fill_rule.FillRule.evenodd,
                _ => SVGAttribute_fill_rule.FillRule.unknown,
            });
    }

    /// <summary>
    /// Runs a Clipper boolean between the closed subject paths and the closed clip paths, then
    /// replaces the closed subjects with the result. Union ignores the clip paths when it combines,
    /// but their bounds still widen the integer mapping. The fill rule is always nonzero. Returns
    /// false when there are no subjects, or when a non-union operation has no clip paths. When no
    /// result is produced, the subjects are left unchanged.
    /// </summary>
    public static bool ClipSubPaths(System.Collections.Generic.List<SubPath> _subpaths, System.Collections.Generic.List<SubPath> _clipPaths, bool _useManualBounds = false, float _minX = 0.0f, float _minY = 0.0f, float _maxX = 0.0f, float _maxY = 0.0f, ClipperOp _op = ClipperOp.Intersect, bool _handleHoles = true, bool _cleanResult = false)
    {
        if (_subpaths.Count == 0) return false;
        if (_op != ClipperOp.Union && (_clipPaths == null || _clipPaths.Count == 0)) return false;

        FillRule clipperfillrule = FillRule.NonZero;

        float minx, miny, maxx, maxy;
        // Manual bounds are used as the starting box, and the subject and clip bounds below still
        // widen it.
        if(_useManualBounds)
        {
            minx = _minX;
            miny = _minY;
            maxx = _maxX;
            maxy = _maxY;
        }
        else
        {
            minx = _subpaths[0].minX;
            maxx = _subpaths[0].maxX;
            miny = _subpaths[0].minY;
            maxy = _subpaths[0].maxY;
        }
        for (int p = 1; p < _subpaths.Count; ++p)
        {
            minx = minx > _subpaths[p].minX ? _subpaths[p].minX : minx;
            maxx = maxx < _subpaths[p].maxX ? _subpaths[p].maxX : maxx;
            miny = miny > _subpaths[p].minY ? _subpaths[p].minY : miny;
            maxy = maxy < _subpaths[p].maxY ? _subpaths[p].maxY : maxy;
        }

        // Clip paths are included in the mapping box so that both inputs share one fixed-point
        // space. Otherwise the coordinates would not line up inside Clipper.
        if(_clipPaths != null)
        {
            for (int p = 0; p < _clipPaths.Count; ++p)
            {
                minx = minx > _clipPaths[p].minX ? _clipPaths[p].minX : minx;
                maxx = maxx < _clipPaths[p].maxX ? _clipPaths[p].maxX : maxx;
                miny = miny > _clipPaths[p].minY ? _clipPaths[p].minY : miny;
                maxy = maxy < _clipPaths[p].maxY ? _clipPaths[p].maxY : maxy;
            }
        }

        // compute integer offsets and scales for converting double to fixed point int64
        double intrange = (1L << SVG_default_clipper_integer_bits) - 1; // -1 to leave a border of cushioning around it
        double dx = (double)maxx - (double)minx;
        double dy = (double)maxy - (double)miny;
        double xscale = dx > 0.0d ? intrange / dx : 1.0d;
        double yscale = dy > 0.0d ? intrange / dy : 1.0d;
        double xoffset = minx;
        double yoffset = miny;

        Paths64 allsubject = new Paths64();
        Paths64 allclip = new Paths64();

        for (int p = 0; p < _subpaths.Count; ++p)
        {
            if (_subpaths[p].closed)
            {
                SubPath subject = _subpaths[p];
                long[] vals = new long[subject.points.Count * 2];
                for (int q = 0; q < subject.points.Count; ++q)
                {
                    vals[q * 2] = (long)((subject.points[q].X - xoffset) * xscale);
                    vals[(q * 2) + 1] = (long)((subject.points[q].Y - yoffset) * yscale);
                }
                Path64 path = Clipper.MakePath(vals);
                allsubject.Add(path);
            }
        }

        if(_clipPaths != null)
        {
            for (int p = 0; p < _clipPaths.Count; ++p)
            {
                if (_clipPaths[p].closed)
                {
                    SubPath subject = _clipPaths[p];
                    long[] vals = new long[subject.points.Count * 2];
                    for (int q = 0; q < subject.points.Count; ++q)
                    {
                        vals[q * 2] = (long)((subject.points[q].X - xoffset) * xscale);
                        vals[(q * 2) + 1] = (long)((subject.points[q].Y - yoffset) * yscale);
                    }
                    Path64 path = Clipper.MakePath(vals);
                    allclip.Add(path);
                }
            }
        }

        Paths64 pathresult = null;
        switch (_op)
        {
            case ClipperOp.Intersect:
                pathresult = Clipper.Intersect(allsubject, allclip, clipperfillrule);
                break;
            case ClipperOp.Difference:
                pathresult = Clipper.Difference(allsubject, allclip, clipperfillrule);
                break;
            case ClipperOp.Union:
                pathresult = Clipper.Union(allsubject, clipperfillrule);
                break;
        }

        if (pathresult != null)
        {
            // remove all closed subpaths that have been resolved by clipping into new paths
            for (int s = 0; s < _subpaths.Count; ++s)
            {
                if (_subpaths[s].closed)
                {
                    _subpaths.RemoveAt(s);
                    s--;
                }
            }

            // build the udpated paths from the results
            for (int p = 0; p < pathresult.Count; ++p)
            {
                Path64 srcpath = pathresult[p];
                if (srcpath.Count > 0)
                {
                    SubPath newpath = new SubPath();
                    for (int s = 0; s < srcpath.Count; ++s)
                    {
                        Point64 srcpoint = srcpath[s];
                        float srcpathx = (float)(srcpoint.X / xscale + xoffset);
                        float srcpathy = (float)(srcpoint.Y / yscale + yoffset);
                        newpath.AddPointIfDifferent(new SolbeTec.Core.Utils.Vector2(srcpathx, srcpathy));
                    }
                    newpath.AddPointIfDifferent(new SolbeTec.Core.Utils.Vector2(newpath.points[0].X, newpath.points[0].Y));
                    newpath.CalcProperties();
                    _subpaths.Add(newpath);
                }
            }

            // Optional self-intersection pass, done on the rebuilt list before holes are joined.
            if (_cleanResult)
            {
                SVGFile.ResolveSubPathSelfIntersections(_subpaths);
            }
        }

        // Runs even when no result was produced, so an unchanged subject list can still have its
        // holes joined.
        if (_handleHoles && _subpaths.Count > 1)
        {
            HandleHoles(_subpaths);
        }

        return true;
    }

    // apply a matrix to a list of paths
    public static void TransformSubPaths(List<SubPath> _subpaths, SolbeTec.Core.Utils.Matrix4 _mat)
    {
        if (_subpaths == null) return;

        SolbeTec.Core.Utils.Vector3 temp = new SolbeTec.Core.Utils.Vector3(0, 0, 0);
        SolbeTec.Core.Utils.Vector3 temp2;

        for (int i = 0; i < _subpaths.Count; ++i)
        {
            SubPath path = _subpaths[i];
            for (int j = 0; j < path.points.Count; ++j)
            {
                temp.X = path.points[j].X;
                temp.Y = path.points[j].Y;
                SolbeTec.Core.Utils.Vector3.TransformPosition(ref temp, ref _mat, out temp2);
                SolbeTec.Core.Utils.Vector2 temp3 = path.points[j];
                temp3.X = temp2.X;
                temp3.Y = temp2.Y;
                path.points[j] = temp3;
            }

            for (int j = 0; j < path.holepointpairs.Count; ++j)
            {
                temp.X = path.holepointpairs[j].X;
                temp.Y = path.holepointpairs[j].Y;
                SolbeTec.Core.Utils.Vector3.TransformPosition(ref temp, ref _mat, out temp2);
                SolbeTec.Core.Utils.Vector2 temp3 = path.holepointpairs[j];
                temp3.X = temp2.X;
                temp3.Y = temp2.Y;
                path.holepointpairs[j] = temp3;
            }

            // A transform that mirrors the shape flips its winding, so properties are rebuilt for
            // every path.
            path.CalcProperties(); // recalc winding order too
        }
    }

    // helper to catch e.g. repeated points at the end following *cleaning* of a path after using
    // a UsePolygons() step... this can occur as a side effect of how the cleaner culls points
    public static void CollapseDegenerateEdges(SubPath _subPath)
    {
        // Removes only runs of exactly equal consecutive points. Nearly equal points and a
        // repeated closing point that doesn't directly follow its twin are kept.
        if (_subPath == null) return;
        if (_subPath.points == null) return;
        if (_subPath.points.Count == 0) return;

        SolbeTec.Core.Utils.Vector2 prev = _subPath.points[0];
        for (int i = 1; i < _subPath.points.Count; ++i)
        {
            // Comparing against the last point kept, not the removed one, lets runs of three or
            // more identical points collapse into one.
            if (_subPath.points[i].X == prev.X && _subPath.points[i].Y == prev.Y)
            {
                _subPath.points.RemoveAt(i);
                i--;
            }
            else
            {
                prev = _subPath.points[i];
            }
        }
    }

    // determine if a subpath is a degenerate whose area is tiny compared to its bounding box... in these cases, aa threshold for
    // vector triangulated geometry pushes it over the top and leads to corrupt rendering output on some GPUs...
    public static bool IsSubShapeTooSmall(SubPath _subPath, float _threshold = SVG_default_area_threshold)
    {
        double aa_min_dist = (((double)_subPath.maxX - _subPath.minX) *
                              ((double)_subPath.maxY - _subPath.minY) * (double)_threshold);

        // The sign depends on winding, so the test checks a range on both sides of zero.
        double areax2 = Triangulator.AreaX2_highprecision(_subPath.points);
        return (areax2 >= -aa_min_dist && areax2 <= aa_min_dist);
    }
}
