/*
 * Static polygon helpers that check, cut and join the closed subpaths of a shape built from SVG
 * path data. A closed subpath is a point list whose last entry repeats the first, so most loops
 * stop one short of Count and write index 0 and the last index together.
 * ResolveSubPathSelfIntersections splits looping outlines into separate loops, and
 * SplitSubPathsIntoConvexShapes peels each outline into convex pieces. FuseSimilarPoints snaps
 * nearly equal vertices across subpaths onto one position. AddPointsAtIntersections runs every
 * edge through AddEdge into one shared dictionary, so repeated edges and crossing points are
 * stored once, then rebuilds each subpath from those shared edges.
 */
using System;
using System.Collections.Generic;
using SolbeTec.Core.Utils;

namespace SolbeTec.Resources
{
    public partial class SVGFile
    {
        /// <summary>
        /// Writes a console line for every pair of exactly equal points and never changes the
        /// subpath; a null subpath, null list or empty list prints nothing. Each point is compared
        /// with all points before it, so the cost is quadratic. For a closed subpath the final
        /// point is left out, because it repeats the first and would always be reported. Example:
        /// open (0,0),(1,0),(0,0) prints once, while the same points marked closed compare only the
        /// first two and print nothing.
        /// </summary>
        public static void CheckForDuplicatePoints(SubPath _subPath)
        {
            if (_subPath == null)
            {
                return;
            }
            if (_subPath.points == null)
            {
                return;
            }
            if (_subPath.points.Count == 0)
            {
                return;
            }
            int end;
            if (_subPath.closed)
            {
                end = _subPath.points.Count - 1;
            }
            else
            {
                end = _subPath.points.Count;
            }
            for (int i = 0; i < end; ++i)
            {
                Vector2 pointA = _subPath.points[i];
                for (int j = 0; j < i; ++j)
                {
                    Vector2 pointB = _subPath.points[j];
                    if (pointA.X == pointB.X && pointA.Y == pointB.Y)
                    {
                        Console.WriteLine("Duplicate point detected");
                    }
                }
            }
        }

        /// <summary>
        /// Cuts self-intersecting closed subpaths into separate closed loops and returns whether
        /// any cut happened; open subpaths are passed over. Edge i runs from point i to i+1 and is
        /// tested only against earlier edges. A cut-off loop is inserted right after the current
        /// subpath, and the outer loop rereads Count, so it visits that loop later and can split it
        /// again. After several cuts in one outline, the newest loop sits first after it.
        /// </summary>
        public static bool ResolveSubPathSelfIntersections(List<SubPath> _subpaths)
        {
            bool anyChanges = false;

            for (int k = 0; k < _subpaths.Count; ++k)
            {
                SubPath subPath = _subpaths[k];

                if (!subPath.closed)
                {
                    continue;
                }

                // Runs before the box table is built, so the table matches the point list that the
                // loops below index.
                CollapseDegenerateEdges(subPath);

                // Flat table of per-edge boxes: edge i owns the four floats at i*4 as minX, minY,
                // maxX, maxY. Example: edge (3,1)->(1,2) stores 1, 1, 3, 2.
                List<float> bounds = new List<float>((subPath.points.Count - 1) * 4);

                for (int i = 0; i < subPath.points.Count - 1; ++i)
                {
                    Vector2 pointA = subPath.points[i];
                    Vector2 pointB = subPath.points[i + 1];

                    float boundMinX;
                    float boundMinY;
                    float boundMaxX;
                    float boundMaxY;

                    if (pointA.X < pointB.X)
                    {
                        boundMinX = pointA.X;
                        boundMaxX = pointB.X;
                    }
                    else
                    {
                        boundMinX = pointB.X;
                        boundMaxX = pointA.X;
                    }

                    if (pointA.Y < pointB.Y)
                    {
                        boundMinY = pointA.Y;
                        boundMaxY = pointB.Y;
                    }
                    else
                    {
                        boundMinY = pointB.Y;
                        boundMaxY = pointA.Y;
                    }

                    bounds.Add(boundMinX);
                    bounds.Add(boundMinY);
                    bounds.Add(boundMaxX);
                    bounds.Add(boundMaxY);
                }

                for (int i = 0; i < subPath.points.Count - 1; ++i)
                {
                    Vector2 pointA = subPath.points[i];
                    Vector2 pointB = subPath.points[i + 1];
                    // A zero-length edge has no direction to project on or test sides against, so
                    // it is passed over.
                    if (pointA.X == pointB.X && pointA.Y == pointB.Y)
                    {
                        continue;
                    }
                    int i4 = i * 4;
                    float boundMinAX = bounds[i4 + 0];
                    float boundMinAY = bounds[i4 + 1];
                    float boundMaxAX = bounds[i4 + 2];
                    float boundMaxAY = bounds[i4 + 3];

                    // Direction of AB and the projections of A and B onto it; the projection of B
                    // exceeds that of A by the squared length of AB, so the two form an ordered
                    // interval. Example: A=(0,0), B=(2,0) gives direction (2,0), XpA 0 and XpB 4.
                    float abNormX = pointB.X - pointA.X;
                    float abNormY = pointB.Y - pointA.Y;
                    float abNormXpA = abNormX * pointA.X + abNormY * pointA.Y;
                    float abNormXpB = abNormX * pointB.X + abNormY * pointB.Y;

                    // j stops at i-2 because edge i-1 shares point i with AB and would always seem
                    // to touch it; for i of 0 or 1 this loop does not run.
                    for (int j = 0; j < i - 1; ++j)
                    {
                        int j4 = j * 4;
                        float boundMinBX = bounds[j4 + 0];
                        float boundMinBY = bounds[j4 + 1];
                        float boundMaxBX = bounds[j4 + 2];
                        float boundMaxBY = bounds[j4 + 3];

                        // bounds check
                        if (boundMinAX > boundMaxBX)
                            continue;
                        if (boundMaxAX < boundMinBX)
                            continue;
                        if (boundMinAY > boundMaxBY)
                            continue;
                        if (boundMaxAY < boundMinBY)
                            continue;

                        bool cutMade;

                        // C and D are the endpoints of the earlier edge j.
                        Vector2 pointC = subPath.points[j];
                        Vector2 pointD = subPath.points[j + 1];
                        //first we test if the point is in both edges
                        if (pointA.X == pointC.X && pointA.Y == pointC.Y)
                        {
                            //this is a shared origin point, meaning we can cut from A - B - [C] where [C] is the same as A, 
                            //meaning we make the shape [C] - B. We remove those verts from the main shape
                            //and create a big sub subpath with them.
                            //after the split we start over from the beginning        

                            SubPath cutPath = new SubPath();
                            cutPath.closed = true;
                            // Points j to i run from C round to A, which sits on the same
                            // position, so the copied range starts and ends on one point and forms
                            // a closed loop with no extra closing point.
                            for (int k1 = j; k1 <= i; ++k1)
                            {
                                cutPath.points.Add(subPath.points[k1]);
                            }
                            cutPath.CalcProperties();
                            _subpaths.Insert(k + 1, cutPath);

                            // The outline keeps the points before j and those from i on, so A
                            // takes the place of C and the shared position appears once. Example:
                            // 8 points with j=1 and i=5 give a loop of points 1..5, and the
                            // outline keeps 0, 5, 6, 7.
                            List<Vector2> newPoints = new List<Vector2>();
                            for (int k1 = 0; k1 < j; ++k1)
                            {
                                newPoints.Add(subPath.points[k1]);
                            }
                            for (int k1 = i; k1 < subPath.points.Count; ++k1)
                            {
                                newPoints.Add(subPath.points[k1]);
                            }
                            subPath.points = newPoints;
                            subPath.CalcProperties();

                            // After the break below, the loop's ++i resumes the scan at edge 1;
                            // edges 0 and 1 have no earlier non-adjacent edge, so no pair is
                            // missed.
                            i = 0;
                            cutMade = true;
                        }
                        else if (pointB.X == pointC.X && pointB.Y == pointC.Y)
                        {
                            //this is a shared point for the side edge, nothing to cut here
                            continue;
                        }
                        else
                        {
                            // C and D are projected onto AB's direction and sorted; if the CD
                            // interval lies wholly past B or wholly before A, the segments cannot
                            // meet.
                            float abcNormXpC = abNormX * pointC.X + abNormY * pointC.Y;
                            float abcNormXpD = abNormX * pointD.X + abNormY * pointD.Y;

                            if (abcNormXpC > abcNormXpD)
                            {
                                float tmp = abcNormXpC;
                                abcNormXpC = abcNormXpD;
                                abcNormXpD = tmp;
                            }

                            if (abcNormXpC > abNormXpB || abcNormXpD < abNormXpA)
                                continue;
                            //then we check if both C and D are on the same side
                            //if this is true no intersection can happen
                            float p1x = pointB.X - pointA.X;
                            float p1y = pointB.Y - pointA.Y;
                            float p2x = pointC.X - pointA.X;
                            float p2y = pointC.Y - pointA.Y;
                            // s1 and s2 are the 2D cross products AB×AC and AB×AD, whose signs
                            // give the side of line AB that C and D lie on. A zero, a point on the
                            // line, does not reject, so touching cases go on to the intersection
                            // step.
                            float s1 = p1x * p2y - p1y * p2x;
                            float p3x = pointD.X - pointA.X;
                            float p3y = pointD.Y - pointA.Y;
                            float s2 = p1x * p3y - p1y * p3x;
                            if (s1 < 0 && s2 < 0)
                                continue;
                            if (s1 > 0 && s2 > 0)
                                continue;

                            //then we check if both A and B are on the same side
                            p1x = pointD.X - pointC.X;
                            p1y = pointD.Y - pointC.Y;
                            p2x = pointA.X - pointC.X;
                            p2y = pointA.Y - pointC.Y;
                            // Same side test with the roles swapped: A and B against line CD.
                            s1 = p1x * p2y - p1y * p2x;
                            p3x = pointB.X - pointC.X;
                            p3y = pointB.Y - pointC.Y;
                            s2 = p1x * p3y - p1y * p3x;
                            if (s1 < 0 && s2 < 0)
                                continue;
                            if (s1 > 0 && s2 > 0)
                                continue;

                            //then we calculate the intersection point
                            float x1 = pointB.X - pointA.X;
                            float y1 = pointB.Y - pointA.Y;
                            float x2 = -x1;
                            float x3 = pointC.X - pointA.X;
                            float y3 = pointC.Y - pointA.Y;
                            float x4 = pointD.X - pointA.X;
                            float y4 = pointD.Y - pointA.Y;

                            // s and t are the negated cross products AB×AC and AB×AD, so alpha is
                            // the fraction along CD where the signed distance to line AB reaches
                            // zero. Example: A=(0,0), B=(2,0), C=(1,-1), D=(1,1) give s=2, t=-2,
                            // alpha=0.5 and the point (1,0).
                            float s = y1 * x3 + x2 * y3;
                            float t = y1 * x4 + x2 * y4;
                            float alpha = -s / (t - s);

                            Vector2 intersectPoint = new Vector2(
                                    alpha * (pointD.X - pointC.X) + pointC.X,
                                    alpha * (pointD.Y - pointC.Y) + pointC.Y
                                    );

                            //the loop between the intersection point and B becomes its own SubPath,
                            //the rest of the shape goes through the intersection point instead
                            //after this we start over and recalculate A - B again
                            SubPath cutPath = new SubPath();
                            cutPath.closed = true;
                            // The loop is the intersection, points j+1 (D) through i (A), then the
                            // intersection again to close it.
                            cutPath.AddPointIfDifferent(intersectPoint);
                            for (int k1 = j + 1; k1 <= i; ++k1)
                            {
                                cutPath.AddPointIfDifferent(subPath.points[k1]);
                            }
                            cutPath.AddPointIfDifferent(intersectPoint);
                            cutPath.CalcProperties();
                            _subpaths.Insert(k + 1, cutPath);

                            // The outline keeps points 0 through j (ending at C), the
                            // intersection, then points from i+1 (B) on, so the cut-off stretch
                            // becomes one vertex. Example: 7 points with j=1 and i=4 give the loop
                            // X,2,3,4,X and the outline 0,1,X,5,6.
                            SubPath newPath = new SubPath();
                            for (int k1 = 0; k1 <= j; ++k1)
                            {
                                newPath.AddPointIfDifferent(subPath.points[k1]);
                            }
                            newPath.AddPointIfDifferent(intersectPoint);
                            for (int k1 = i + 1; k1 < subPath.points.Count; ++k1)
                            {
                                newPath.AddPointIfDifferent(subPath.points[k1]);
                            }
                            // Only the point list of the helper is taken; the original object
                            // keeps its place in the list and its closed flag.
                            subPath.points = newPath.points;
                            subPath.CalcProperties();

                            i = 0;
                            cutMade = true;
                        }

                        if (cutMade == true)
                        {
                            // The old table's indices no longer match the shortened outline's
                            // edges, so the table is rebuilt; the break then leaves the j loop so
                            // the scan continues from the restarted i.
                            bounds = new List<float>((subPath.points.Count - 1) * 4);

                            for (int k1 = 0; k1 < subPath.points.Count - 1; ++k1)
                            {
                                Vector2 pointAA = subPath.points[k1];
                                Vector2 pointBB = subPath.points[k1 + 1];

                                float boundMinAXx;
                                float boundMinAYy;
                                float boundMaxAXx;
                                float boundMaxAYy;

                                if (pointAA.X < pointBB.X)
                                {
                                    boundMinAXx = pointAA.X;
                                    boundMaxAXx = pointBB.X;
                                }
                                else
                                {
                                    boundMinAXx = pointBB.X;
                                    boundMaxAXx = pointAA.X;
                                }

                                if (pointAA.Y < pointBB.Y)
                                {
                                    boundMinAYy = pointAA.Y;
                                    boundMaxAYy = pointBB.Y;
                                }
                                else
                                {
                                    boundMinAYy = pointBB.Y;
                                    boundMaxAYy = pointAA.Y;
                                }

                                bounds.Add(boundMinAXx);
                                bounds.Add(boundMinAYy);
                                bounds.Add(boundMaxAXx);
                                bounds.Add(boundMaxAYy);
                            }

                            anyChanges = true;
                            break;
                        }
                    }

                }
            }

            return anyChanges;
        }

        //splits the subpaths into a set of separate convex shapes.
        public static List<SubPath> SplitSubPathIntoConvexShapes(SubPath _subpath)
        {
            // Grows a piece from ii through jj and kk while kk may join. When it may not, the
            // piece ii..jj is emitted and its inner vertices are removed, leaving a chord in the
            // outline. The input subpath is changed in place and, if not too small, added as the
            // last piece. Pieces under the area threshold are dropped, but their vertices are
            // still removed.
            List<SubPath> newpaths = new List<SubPath>();

            if (!_subpath.closed)
            {
                newpaths.Add(_subpath);
                return newpaths;
            }

            // Fewer than five entries means at most three distinct vertices plus the closing
            // repeat, a triangle at most, which is returned unchanged.
            if (_subpath.points.Count < 5)
            {
                newpaths.Add(_subpath);
                return newpaths;
            }

            CollapseDegenerateEdges(_subpath);

            // Collapsing can shrink the outline below that size, so the check runs again.
            if (_subpath.points.Count < 5)
            {
                newpaths.Add(_subpath);
                return newpaths;
            }

            // Indices wrap modulo Count-1, the distinct vertex count, so they never land on the
            // closing repeat. earliestIndex is the start after the last cut; if ii comes back to
            // it with no cut, the search stops.
            int earliestIndex = 0;
            int ii = 0;
            int jj = 1;
            int kk = 2;
            Vector2 norm1 = new Vector2();
            Vector2 norm2 = new Vector2();
            Vector2 norm4 = new Vector2();
            Vector2 norm5 = new Vector2();
            // norm2 follows the latest edge of the growing piece, the one into jj, while norm1
            // stays the piece's first edge from ii; both begin as ii→jj.
            norm2.X = _subpath.points[jj].X - _subpath.points[ii].X;
            norm2.Y = _subpath.points[jj].Y - _subpath.points[ii].Y;
            norm1.X = norm2.X;
            norm1.Y = norm2.Y;
            // Box of the first three piece vertices; only this box, not the whole piece, scales
            // the area threshold used at a cut.
            float minW = _subpath.points[ii].X;
            float maxW = minW;
            float minH = _subpath.points[ii].Y;
            float maxH = minH;
            minW = _subpath.points[jj].X < minW ? _subpath.points[jj].X : minW;
            minH = _subpath.points[jj].Y < minH ? _subpath.points[jj].Y : minH;
            maxW = _subpath.points[jj].X > maxW ? _subpath.points[jj].X : maxW;
            maxH = _subpath.points[jj].Y > maxH ? _subpath.points[jj].Y : maxH;
            minW = _subpath.points[kk].X < minW ? _subpath.points[kk].X : minW;
            minH = _subpath.points[kk].Y < minH ? _subpath.points[kk].Y : minH;
            maxW = _subpath.points[kk].X > maxW ? _subpath.points[kk].X : maxW;
            maxH = _subpath.points[kk].Y > maxH ? _subpath.points[kk].Y : maxH;

            // The loop ends when the piece has grown all the way round (kk meets ii), meaning the
            // remaining outline passed every check.
            while (kk != ii)
            {
                // norm5 is the candidate edge jj→kk; its cross product with norm2 gives the turn
                // at jj, and the sign is read against the outline's clockwise flag.
                norm5.X = _subpath.points[kk].X - _subpath.points[jj].X;
                norm5.Y = _subpath.points[kk].Y - _subpath.points[jj].Y;

                // Set true when kk may not join, which closes the piece one vertex earlier, at jj.
                bool validity = false;

                float dstWstart = norm2.X * norm5.Y - norm2.Y * norm5.X;
                if ((dstWstart > 0 && _subpath.clockwise) || (dstWstart < 0 && !_subpath.clockwise))
                {
                    //this is a valid convex shape
                    validity = true;
                }
                else
                {
                    // Otherwise the closing corner at ii is tested: edge kk→ii followed by the
                    // first edge norm1; the stopping sign there also ends the piece.
                    norm4.X = _subpath.points[ii].X - _subpath.points[kk].X;
                    norm4.Y = _subpath.points[ii].Y - _subpath.points[kk].Y;

                    dstWstart = norm4.X * norm1.Y - norm4.Y * norm1.X;
                    if ((dstWstart > 0 && _subpath.clockwise) || (dstWstart < 0 && !_subpath.clockwise))
                    {
                        //this is a valid convex shape
                        validity = true;
                    }
                    else
                    {
                        //if we have a concave section A - B - C and lines B - D and C - E, we need to check if D or E are in the space ABC
                        //if they are not, we're all good
                        //in order to proceed with the validation of the sub segment ABC we need all points on the new form not to be 
                        //in the shape including A and C.

                        int segments;
                        // Vertex count of the piece ii..kk, both ends included, wrapping past the
                        // last distinct vertex. Example: 6 distinct vertices, ii=4, kk=1 give
                        // 1+(6-4)+1 = 4 for vertices 4,5,0,1.
                        if (ii > kk)
                        {
                            segments = (kk + (_subpath.points.Count - 1 - ii)) + 1;
                        }
                        else
                        {
                            segments = (kk - ii) + 1;
                        }

                        Vector2 norm6 = new Vector2();
                        Vector2 norm7 = new Vector2();
                        Vector2 norm8 = new Vector2();
                        // nextStart→nextEnd walks the edges outside the piece, one per ks step,
                        // starting with the edge that leaves kk; numValid is the number of
                        // vertices outside the piece.
                        int nextStart = kk;      //if we got here we already know the end is invalid
                        int nextEnd = (kk + 1) % (_subpath.points.Count - 1);
                        int numValid = _subpath.points.Count - 1 - segments;
                        for (int ks = 0; ks < numValid; ++ks)
                        {
                            //iterate all of the points that are valid in the shape
                            int start = kk;
                            int end = ii;
                            int l = 0;
                            for (; l < segments; ++l)
                            {
                                //iterate the segments in those points
                                norm6.X = _subpath.points[end].X - _subpath.points[start].X;
                                norm6.Y = _subpath.points[end].Y - _subpath.points[start].Y;
                                norm7.X = _subpath.points[nextEnd].X - _subpath.points[start].X;
                                norm7.Y = _subpath.points[nextEnd].Y - _subpath.points[start].Y;
                                float dstWnext = norm6.X * norm7.Y - norm6.Y * norm7.X;
                                // nextEnd lies on the outer side of this piece edge, with zero
                                // counted as outer, so it is outside the piece.
                                if ((dstWnext >= 0 && _subpath.clockwise) || (dstWnext <= 0 && !_subpath.clockwise))
                                {
                                    //the point is valid, not in the shape. Exit
                                    break;
                                }
                                start = end;
                                end = (end + 1) % (_subpath.points.Count - 1);
                            }
                            // Every piece edge had nextEnd strictly on its inner side, so that
                            // outside vertex lies inside the candidate piece and kk may not join.
                            if (l == segments)
                            {
                                //if the loop is iterated all the way through it means the shape is valid
                                validity = true;
                                break;
                            }

                            //if the segment is exited through the condition in the middle we have to check for the 
                            //middle condition where D and E are on different sides of ABC
                            start = kk;
                            // Second pass: the outside edge nextStart→nextEnd is tested against
                            // each piece edge with straddle tests both ways. Negative products on
                            // both sides mean the two edges cross, which also stops the piece.
                            end = ii;
                            l = 0;
                            for (; l < segments; ++l)
                            {
                                //iterate the segments in those points
                                norm6.X = _subpath.points[end].X - _subpath.points[start].X;
                                norm6.Y = _subpath.points[end].Y - _subpath.points[start].Y;
                                norm7.X = _subpath.points[nextEnd].X - _subpath.points[start].X;
                                norm7.Y = _subpath.points[nextEnd].Y - _subpath.points[start].Y;
                                norm8.X = _subpath.points[nextStart].X - _subpath.points[start].X;
                                norm8.Y = _subpath.points[nextStart].Y - _subpath.points[start].Y;
                                float dstWstartEnd = norm6.X * norm7.Y - norm6.Y * norm7.X;
                                float dstWstartNext = norm6.X * norm8.Y - norm6.Y * norm8.X;
                                if (dstWstartEnd * dstWstartNext < 0)
                                {
                                    norm6.X = _subpath.points[nextEnd].X - _subpath.points[nextStart].X;
                                    norm6.Y = _subpath.points[nextEnd].Y - _subpath.points[nextStart].Y;
                                    norm7.X = _subpath.points[end].X - _subpath.points[nextStart].X;
                                    norm7.Y = _subpath.points[end].Y - _subpath.points[nextStart].Y;
                                    norm8.X = _subpath.points[start].X - _subpath.points[nextStart].X;
                                    norm8.Y = _subpath.points[start].Y - _subpath.points[nextStart].Y;
                                    float dstWstartEndInv = norm6.X * norm7.Y - norm6.Y * norm7.X;
                                    dstWstartNext = norm6.X * norm8.Y - norm6.Y * norm8.X;
                                    if (dstWstartEndInv * dstWstartNext < 0)
                                    {
                                        //this point is valid
                                        validity = true;
                                        break;
                                    }
                                }
                                start = end;
                                end = (end + 1) % (_subpath.points.Count - 1);
                            }
                            if (validity)
                            {
                                break;
                            }
                            // Moves to the next outside edge and its end vertex.
                            nextStart = nextEnd;
                            nextEnd = (nextEnd + 1) % (_subpath.points.Count - 1);
                        }
                    }
                }

                if (validity)
                {
                    // Steps kk back one vertex, wrapping, so the piece ends at the last accepted
                    // vertex. Example: Count 7 (6 distinct), kk=0 becomes (0+5)%6 = 5.
                    kk = (kk + _subpath.points.Count - 2) % (_subpath.points.Count - 1);
                    int segments;
                    if (ii > kk)
                    {
                        segments = (kk + (_subpath.points.Count - 1 - ii)) + 1;
                    }
                    else
                    {
                        segments = (kk - ii) + 1;
                    }
                    // The threshold is the box area scaled by SVG_default_area_threshold; the area
                    // result is checked on both sides of zero, so its sign does not matter.
                    float maxArea = (maxW - minW) * (maxH - minH) * SVG_default_area_threshold;
                    bool tooSmall = false;
                    // A piece needs at least three vertices; with only ii and jj there is nothing
                    // to cut, and the search start moves instead.
                    if (segments > 2)
                    {
                        List<Vector2> pointsList = new List<Vector2>();
                        for (int kks = 0; kks < segments; ++kks)
                        {
                            int idx = (ii + kks) % (_subpath.points.Count - 1);
                            Vector2 point = new Vector2(_subpath.points[idx].X, _subpath.points[idx].Y);
                            pointsList.Add(point);
                        }
                        // The first vertex is added again to close the polygon passed to the area
                        // routine.
                        pointsList.Add(new Vector2(_subpath.points[ii].X, _subpath.points[ii].Y));

                        float area = Triangulator.AreaX2(pointsList);
                        if (area < maxArea && area > -maxArea)
                        {
                            tooSmall = true;
                        }
                    }
                    if (segments > 2)
                    {
                        if (!tooSmall)
                        {
                            SubPath cutPath = new SubPath();
                            cutPath.closed = true;
                            for (int kks = 0; kks < segments; ++kks)
                            {
                                int idx = (ii + kks) % (_subpath.points.Count - 1);
                                Vector2 point = new Vector2(_subpath.points[idx].X, _subpath.points[idx].Y);
                                cutPath.AddPointIfDifferent(point);
                            }
                            cutPath.AddPointIfDifferent(new Vector2(_subpath.points[ii].X, _subpath.points[ii].Y));
                            cutPath.CalcProperties();
                            CheckForDuplicatePoints(cutPath);
                            newpaths.Add(cutPath);
                        }

                        // For a piece that does not wrap, the vertices strictly between ii and kk
                        // are removed, leaving the edge ii→kk. ii then steps back two vertices
                        // (Count-3 is the new distinct count minus two). Example: Count 9, ii=2,
                        // kk=5 removes 3 and 4, Count becomes 7, and ii=(2+4)%6=0, jj=1, kk=2.
                        if (ii < kk)
                        {
                            _subpath.points.RemoveRange(ii + 1, segments - 2);
                            if (_subpath.points.Count > 3)
                            {
                                ii = (ii + (_subpath.points.Count - 3)) % (_subpath.points.Count - 1);
                            }
                            else
                            {
                                // With only three entries left, the start moves one step forward
                                // instead.
                                ii = (ii + 1) % (_subpath.points.Count - 1);
                            }
                            jj = (ii + 1) % (_subpath.points.Count - 1);
                            kk = (jj + 1) % (_subpath.points.Count - 1);
                        }
                        else
                        {
                            // For a piece that wraps, everything after ii (closing repeat
                            // included) and everything before kk is removed, leaving original
                            // vertices kk..ii. The new first vertex is then added again to close
                            // the outline. Example: Count 9, ii=6, kk=1 removes 7, 8 and 0,
                            // keeping 1..6 and then 1.
                            if (_subpath.points.Count - ii > 1)
                            {
                                _subpath.points.RemoveRange(ii + 1, _subpath.points.Count - ii - 1);
                            }
                            if (kk > 0)
                            {
                                _subpath.points.RemoveRange(0, kk);
                            }
                            _subpath.AddPointIfDifferent(new Vector2(_subpath.points[0].X, _subpath.points[0].Y));
                            ii = 0;
                            jj = 1;
                            kk = 2;
                        }
                        _subpath.CalcProperties();
                        norm2.X = _subpath.points[jj].X - _subpath.points[ii].X;
                        norm2.Y = _subpath.points[jj].Y - _subpath.points[ii].Y;
                        norm1.X = norm2.X;
                        norm1.Y = norm2.Y;
                        // A cut counts as progress, so the stop mark moves to the new start.
                        earliestIndex = ii;
                    }
                    else
                    {
                        // An outline below five entries cannot give another piece. Otherwise the
                        // start moves one vertex on, and once it reaches earliestIndex again,
                        // every start since the last cut has failed.
                        if (_subpath.points.Count < 5)
                        {
                            break;
                        }
                        ii = (ii + 1) % (_subpath.points.Count - 1);
                        jj = (ii + 1) % (_subpath.points.Count - 1);
                        kk = (jj + 1) % (_subpath.points.Count - 1);
                        norm2.X = _subpath.points[jj].X - _subpath.points[ii].X;
                        norm2.Y = _subpath.points[jj].Y - _subpath.points[ii].Y;
                        norm1.X = norm2.X;
                        norm1.Y = norm2.Y;
                        if (earliestIndex == ii)
                        {
                            break;
                        }
                    }
                    // The box is reset to the first three vertices of the new piece.
                    minW = _subpath.points[ii].X;
                    maxW = minW;
                    minH = _subpath.points[ii].Y;
                    maxH = minH;
                    minW = _subpath.points[jj].X < minW ? _subpath.points[jj].X : minW;
                    minH = _subpath.points[jj].Y < minH ? _subpath.points[jj].Y : minH;
                    maxW = _subpath.points[jj].X > maxW ? _subpath.points[jj].X : maxW;
                    maxH = _subpath.points[jj].Y > maxH ? _subpath.points[jj].Y : maxH;
                    minW = _subpath.points[kk].X < minW ? _subpath.points[kk].X : minW;
                    minH = _subpath.points[kk].Y < minH ? _subpath.points[kk].Y : minH;
                    maxW = _subpath.points[kk].X > maxW ? _subpath.points[kk].X : maxW;
                    maxH = _subpath.points[kk].Y > maxH ? _subpath.points[kk].Y : maxH;
                }
                else
                {
                    // kk joined the piece: the candidate edge becomes the latest edge and the next
                    // vertex is tried.
                    jj = kk;
                    kk = (kk + 1) % (_subpath.points.Count - 1);
                    norm2.X = norm5.X;
                    norm2.Y = norm5.Y;
                }
            }

            // What remains of the outline is the final piece; it is collapsed and checked before
            // being added, and when too small nothing is added for it.
            if (!IsSubShapeTooSmall(_subpath, SVG_default_area_threshold))
            {
                CheckForDuplicatePoints(_subpath);
                CollapseDegenerateEdges(_subpath);
                CheckForDuplicatePoints(_subpath);
                newpaths.Add(_subpath);
            }
            else
            {
                Console.WriteLine("hello");
            }

            return newpaths;
        }

        /// <summary>
        /// Replaces each subpath in the list with its convex pieces. An empty list is returned
        /// unchanged.
        /// </summary>
        public static void SplitSubPathsIntoConvexShapes(List<SubPath> _subpaths)
        {
            if (_subpaths.Count == 0)
            {
                return;
            }

            // RemoveAt and InsertRange put the pieces where the source stood, and adding Count-1
            // before the loop's ++i skips them. With an empty result i steps back one and lands on
            // the next source, which has shifted into place. Example: three pieces at i=2 fill
            // 2..4, and the next source is read at 5.
            for (int i = 0; i < _subpaths.Count; ++i)
            {
                List<SubPath> newpaths = SplitSubPathIntoConvexShapes(_subpaths[i]);

                _subpaths.RemoveAt(i);
                _subpaths.InsertRange(i, newpaths);

                i += newpaths.Count - 1;
            }
        }

        /// <summary>
        /// Inclusive on both sides. Example: 1.0 and 1.25 with epsilon 0.25 give diff -0.25, which
        /// matches.
        /// </summary>
        public static bool DoValuesMatch(float _a, float _b, float _epsilon)
        {
            float diff = _a - _b;
            if (diff <= _epsilon && diff >= -_epsilon)
            {
                return true;
            }
            return false;
        }

        //this function is useful because when working with arrays of points from SVG paths or otherwise. 
        //different shapes may share points, but because of float precision they do not quite match up. 
        //this function combines similar points into the same position by taking the point furthest from the global center as the reference pos and moving all other similar points to that pos.
        public static bool FuseSimilarPoints(List<SubPath> _subpaths)
        {
            // Only closed subpaths take part; null, empty or all-open input returns false and
            // changes nothing.
            if (_subpaths == null)
            {
                return false;
            }
            if (_subpaths.Count == 0)
            {
                return false;
            }

            List<SubPath> subpaths = new List<SubPath>();

            for (int i = 0; i < _subpaths.Count; ++i)
            {
                if (_subpaths[i].closed)
                {
                    subpaths.Add(_subpaths[i]);
                }
            }

            if (subpaths.Count == 0)
            {
                return false;
            }

            bool changedAnything = false;

            // The center of the box around all closed subpaths, read from their stored bounds,
            // decides which position wins a fuse.
            float minX = subpaths[0].minX;
            float minY = subpaths[0].minY;
            float maxX = subpaths[0].maxX;
            float maxY = subpaths[0].maxY;
            for (int i = 1; i < subpaths.Count; ++i)
            {
                minX = subpaths[i].minX < minX ? subpaths[i].minX : minX;
                minY = subpaths[i].minY < minY ? subpaths[i].minY : minY;
                maxX = subpaths[i].maxX > maxX ? subpaths[i].maxX : maxX;
                maxY = subpaths[i].maxY > maxY ? subpaths[i].maxY : maxY;
            }

            float centerX = (minX + maxX) * 0.5f;
            float centerY = (minY + maxY) * 0.5f;

            for (int i = 0; i < subpaths.Count; ++i)
            {
                SubPath subpath = subpaths[i];

                // Each distinct vertex of subpath i (the closing repeat is left out) is compared
                // with every distinct vertex of the same subpath and of all later closed subpaths.
                for (int j = 0; j < subpath.points.Count - 1; ++j)
                {
                    List<int> fuseList = null;
                    List<int> fuseIdList = null;
                    float pointAX = subpath.points[j].X;
                    float pointAY = subpath.points[j].Y;
                    for (int k = i; k < subpaths.Count; ++k)
                    {
                        SubPath subpathCompare = subpaths[k];

                        for (int l = 0; l < subpathCompare.points.Count - 1; ++l)
                        {
                            // Exact matches are passed over, which also keeps positions fused
                            // earlier from counting again.
                            if (subpathCompare.points[l].X == pointAX && subpathCompare.points[l].Y == pointAY)
                            {
                                continue;
                            }

                            float diffX = subpathCompare.points[l].X - pointAX;
                            float diffY = subpathCompare.points[l].Y - pointAY;
                            // A neighbour qualifies when its offset on each axis lies between
                            // -0.01 and SVG_default_fuse_epsilon, both ends included.
                            if (diffX < -0.01f || diffX > SVG_default_fuse_epsilon || diffY < -0.01f || diffY > SVG_default_fuse_epsilon)
                            {
                                continue;
                            }

                            // Created on the first hit; fuseList holds subpath indices and
                            // fuseIdList the matching point indices.
                            if (fuseList == null)
                            {
                                fuseList = new List<int>();
                                fuseIdList = new List<int>();
                            }
                            fuseList.Add(k);
                            fuseIdList.Add(l);
                        }
                    }

                    if (fuseList != null)
                    {
                        // The winner is whichever of A and its neighbours lies farthest from the
                        // center; the strict comparison keeps the earlier one on a tie. Example:
                        // center (0,0), A=(1,0) and neighbour (1.005,0) both end at (1.005,0).
                        float changeX = pointAX;
                        float changeY = pointAY;
                        float dX = pointAX - centerX;
                        float dY = pointAY - centerY;
                        float changeDistSq = dX * dX + dY * dY;
                        for (int f = 0; f < fuseList.Count; ++f)
                        {
                            Vector2 fusePoint = subpaths[fuseList[f]].points[fuseIdList[f]];
                            dX = fusePoint.X - centerX;
                            dY = fusePoint.Y - centerY;
                            float distSq = dX * dX + dY * dY;
                            if (distSq > changeDistSq)
                            {
                                changeX = fusePoint.X;
                                changeY = fusePoint.Y;
                                changeDistSq = distSq;
                            }
                        }

                        Vector2 point = subpath.points[j];
                        point.X = changeX;
                        point.Y = changeY;
                        // The changed vertex is written back into the list, and a vertex at index
                        // 0 also moves the closing repeat.
                        subpath.points[j] = point;
                        // The repeated closing point follows the first, so the subpath stays closed.
                        if (j == 0)
                        {
                            subpath.points[subpath.points.Count - 1] = point;
                        }

                        // Each neighbour is moved to the winner as well, moving its closing repeat
                        // when it sits at index 0.
                        for (int f = 0; f < fuseList.Count; ++f)
                        {
                            Vector2 fusePoint = subpaths[fuseList[f]].points[fuseIdList[f]];
                            fusePoint.X = changeX;
                            fusePoint.Y = changeY;
                            subpaths[fuseList[f]].points[fuseIdList[f]] = fusePoint;
                            if (fuseIdList[f] == 0)
                            {
                                subpaths[fuseList[f]].points[subpaths[fuseList[f]].points.Count - 1] = fusePoint;
                            }
                        }

                        changedAnything = true;
                    }
                }
            }

            // Bounds and other derived fields are recomputed only when something moved.
            if (changedAnything)
            {
                for (int i = 0; i < subpaths.Count; ++i)
                {
                    subpaths[i].CalcProperties();
                }
            }

            return changedAnything;
        }

        //this function finds intersections between edges, so we can see our shapes as having multiple sub-parts. 
        //1. When two edges share a point in the shape, for instance an edge A-B and another edge B-C, we want to share edge B. 
        //In order to do this we create B once and store it in a map of previous edges.
        //2. When an edge crosses another edge, we want to share this new point. We always calculate this new intersecting point based on the first edge
        //so that precision errors between the crossing lines do not create a real gap between the points.
        public static void AddPointsAtIntersections(List<SubPath> _subpaths, int _start = 0, int _num = -1)
        {
            // A negative _num covers every subpath from _start to the end. Example: 10 subpaths
            // with _start 3 give _num 7.
            if (_num < 0)
            {
                _num = _subpaths.Count - _start;
            }
            // One dictionary serves every subpath in the range, so an edge met twice is stored
            // once, and crossings recorded on it show up in every subpath that uses it.
            Dictionary<EdgeEntry, EdgeEntry> edges = new Dictionary<EdgeEntry, EdgeEntry>(new EdgeEntryComparer());
            // Indexed by ri, the offset from _start; open subpaths keep a null entry, which the
            // second pass never reads because it passes over them the same way.
            List<List<EdgeRef>> edgeRanges = new List<List<EdgeRef>>(_num);
            int s = _start + _num;
            int ri = 0;
            for (int i = _start; i < s; ++i, ++ri)
            {
                edgeRanges.Add(null);
                if (!_subpaths[i].closed)
                {
                    //open paths can't touch each other, therefor they have no interesting crossing points
                    continue;
                }
                edgeRanges[ri] = new List<EdgeRef>();
                List<EdgeRef> edgeRef = edgeRanges[ri];
                SubPath subpath = _subpaths[i];
                // Edges are added in order, so each new edge is tested for crossings only against
                // edges stored before it, from this subpath and earlier ones.
                for (int j = 0; j < subpath.points.Count - 1; ++j)
                {
                    float startPosX = subpath.points[j].X;
                    float startPosY = subpath.points[j].Y;
                    float endPosX = subpath.points[j + 1].X;
                    float endPosY = subpath.points[j + 1].Y;
                    EdgeRef theEdge = AddEdge(edges, startPosX, startPosY, endPosX, endPosY);
                    edgeRef.Add(theEdge);
                }
            }
            ri = 0;
            for (int i = _start; i < s; ++i, ++ri)
            {
                if (!_subpaths[i].closed)
                {
                    continue;
                }
                List<EdgeRef> edgeRef = edgeRanges[ri];
                // A closed subpath with fewer than two points has no edges and keeps its points as
                // they are.
                if (edgeRef.Count == 0)
                {
                    //no points exist
                    continue;
                }
                SubPath subpath = _subpaths[i];

                CheckForDuplicatePoints(subpath);
                // The point list is rebuilt from the shared edges: each edge's start, then the
                // crossing points along it.
                subpath.points = new List<Vector2>();

                for (int j = 0; j < edgeRef.Count; ++j)
                {
                    EdgeRef e = edgeRef[j];
                    EdgeEntry edge = e.edge;
                    float startX;
                    float startY;
                    // A flipped ref walks a shared edge against its stored direction, so the
                    // stored end is this subpath's start point.
                    if (e.flipped)
                    {
                        startX = edge.endPosX;
                        startY = edge.endPosY;
                    }
                    else
                    {
                        startX = edge.startPosX;
                        startY = edge.startPosY;
                    }
                    subpath.AddPointIfDifferent(new Vector2(startX, startY));
                    if (edge.crossings != null)
                    {
                        for (int k = 0; k < edge.crossings.Count; ++k)
                        {
                            // Crossings are read back to front on a flipped edge.
                            int ki = e.flipped ? (edge.crossings.Count - 1 - k) : k;

                            CrossingEntry cross = edge.crossings[ki];
                            // Follows the first link of each crossing until one with no links,
                            // then takes the point from that crossing's edge and ratio. Every
                            // subpath meeting there computes the same floats from the same inputs.
                            while (cross.crossingEdgeEntries.Count > 0)
                            {
                                cross = cross.crossingEdgeEntries[0];
                            }
                            EdgeEntry otherEdge = cross.edge;
                            startX = (otherEdge.endPosX - otherEdge.startPosX) * cross.ratio + otherEdge.startPosX;
                            startY = (otherEdge.endPosY - otherEdge.startPosY) * cross.ratio + otherEdge.startPosY;
                            subpath.AddPointIfDifferent(new Vector2(startX, startY));
                        }
                    }
                }
                // The start of the first edge is added again to close the rebuilt outline.
                if (edgeRef[0].flipped)
                {
                    subpath.AddPointIfDifferent(new Vector2(edgeRef[0].edge.endPosX, edgeRef[0].edge.endPosY));
                }
                else
                {
                    subpath.AddPointIfDifferent(new Vector2(edgeRef[0].edge.startPosX, edgeRef[0].edge.startPosY));
                }
            }
        }

        //exclusively for edges
        public static EdgeRef AddEdge(
                Dictionary<EdgeEntry, EdgeEntry> _edges,
                float _startPosX, float _startPosY,
                float _endPosX, float _endPosY
                )
        {
            // Stores an edge in the shared dictionary and returns a reference to the stored entry;
            // a null dictionary gives null.
            if (_edges == null)
            {
                return null;
            }
            EdgeEntry edge = new EdgeEntry(_startPosX, _startPosY, _endPosX, _endPosY);
            // An edge the comparer treats as equal is reused; flipped is false only when the
            // stored start exactly equals the given start. The reused entry is not tested again,
            // since its crossings were recorded when it was first added.
            if (_edges.ContainsKey(edge))
            {
                EdgeEntry edge1 = _edges[edge];
                bool flipped = true;
                if (edge1.startPosX == _startPosX && edge1.startPosY == _startPosY)
                {
                    flipped = false;
                }

                return new EdgeRef(edge1, flipped);
            }
            // Only a new edge is tested, against every stored edge, so the cost grows with the
            // number of stored edges.
            foreach (EdgeEntry edge2 in _edges.Values)
            {
                if (     edge2.minX > edge.maxX
                      || edge2.minY > edge.maxY
                      || edge2.maxX < edge.minX
                      || edge2.maxY < edge.minY
                    )
                {
                    continue;
                }

                // Edges sharing any endpoint exactly are passed over; they meet at an existing
                // vertex, so no new point is needed.
                if (edge2.startPosX == _startPosX && edge2.startPosY == _startPosY)
                {
                    continue;
                }
                if (edge2.startPosX == _endPosX && edge2.startPosY == _endPosY)
                {
                    continue;
                }
                if (edge2.endPosX == _startPosX && edge2.endPosY == _startPosY)
                {
                    continue;
                }
                if (edge2.endPosX == _endPosX && edge2.endPosY == _endPosY)
                {
                    continue;
                }

                //test if edge intersects edge2
                //if it does, we add a crossing event on the existing edge and on our edge,
                //and link our crossing to the existing one so both share the same point.

                float p1x, p2x;
                float p1y, p2y;

                p1x = _startPosX;
                p1y = _startPosY;
                p2x = _endPosX;
                p2y = _endPosY;

                float edge2startX = edge2.startPosX;
                float edge2startY = edge2.startPosY;
                float edge2endX = edge2.endPosX;
                float edge2endY = edge2.endPosY;
                float dstBstartX = edge2startX - p1x;
                float dstBstartY = edge2startY - p1y;
                // normWstart and normWend are cross products of the new edge's direction with the
                // vectors to edge2's start and end. A negative product puts them on opposite sides
                // of the new edge's line, while zero, a touching endpoint, does not count.
                float normX = p2x - p1x;
                float normY = p2y - p1y;
                float normWstart = normX * dstBstartY - normY * dstBstartX;
                dstBstartX = edge2endX - p1x;
                dstBstartY = edge2endY - p1y;
                float normWend = normX * dstBstartY - normY * dstBstartX;

                if (normWstart * normWend < 0)
                {
                    // A cross product divided by the direction length is the perpendicular
                    // distance, so comparing against length times
                    // SVG_default_point_to_edge_epsilon passes over edge2 endpoints that lie
                    // within that distance of the new edge's line. A zero-length edge leaves the
                    // epsilon at 0.
                    float normLength = normX * normX + normY * normY;
                    float normEpsilon = 0.0f;
                    if (normLength > 0.0f)
                    {
                        normEpsilon = (float)Math.Sqrt(normLength) * SVG_default_point_to_edge_epsilon;
                    }
                    if (Math.Abs(normWstart) < normEpsilon || Math.Abs(normWend) < normEpsilon)
                    {
                        continue;
                    }

                    float p3x;
                    float p3y;

                    p3x = edge2startX;
                    p3y = edge2startY;
                    // Same straddle test the other way round: the new edge's endpoints against
                    // edge2's line.
                    normX = edge2endX - edge2startX;
                    normY = edge2endY - edge2startY;

                    dstBstartX = p1x - p3x;
                    dstBstartY = p1y - p3y;

                    normWstart = normX * dstBstartY - normY * dstBstartX;
                    dstBstartX = p2x - p3x;
                    dstBstartY = p2y - p3y;
                    normWend = normX * dstBstartY - normY * dstBstartX;

                    if (normWstart * normWend >= 0)
                    {
                        continue;
                    }
                    if (Math.Abs(normWstart) < normEpsilon || Math.Abs(normWend) < normEpsilon)
                    {
                        continue;
                    }

                    //if we've reached this point then both edges intersect each other
                    //here we calculate the intersection point
                    float x1 = p2x - p1x;
                    float y1 = p2y - p1y;
                    float x2 = -x1;
                    float x3 = edge2startX - p1x;
                    float y3 = edge2startY - p1y;
                    float x4 = edge2endX - p1x;
                    float y4 = edge2endY - p1y;

                    // alpha is the fraction along edge2 where it meets the new edge's line.
                    // Example: new edge (0,0)->(4,0) and edge2 (1,-1)->(1,3) give s=4, t=-12,
                    // alpha=0.25 and the point (1,0).
                    float s = y1 * x3 + x2 * y3;
                    float t = y1 * x4 + x2 * y4;
                    float alpha = -s / (t - s);

                    //function to get normalized position on the edge from an intersection point
                    float GetlocalAlpha(float _posX, float _posY, float _px1, float _py1, float _px2, float _py2)
                    {
                        // Recovers the fraction along the new edge from x, or from y when the edge
                        // is vertical, and returns 0 for an edge with no length. In the example
                        // above this gives (1-0)/4 = 0.25.
                        float localAlpha = 0;
                        float slopeX = _px2 - _px1;
                        if (slopeX != 0)
                        {
                            localAlpha = (_posX - _px1) / slopeX;
                        }
                        else
                        {
                            float slopeY = _py2 - _py1;
                            if (slopeY != 0)
                            {
                                localAlpha = (_posY - _py1) / slopeY;
                            }
                        }
                        return localAlpha;
                    }

                    //the intersection point
                    float intersectX = (edge2endX - edge2startX) * alpha + edge2startX;
                    float intersectY = (edge2endY - edge2startY) * alpha + edge2startY;

                    //normalized alphas for both edges
                    float localAlpha1 = GetlocalAlpha(intersectX, intersectY, p1x, p1y, p2x, p2y);
                    float localAlpha2 = alpha;

                    // Each fraction must be exactly 0 or stay at least SVG_default_clip_epsilon
                    // away from both ends; crossings nearer an endpoint are dropped.
                    if (localAlpha1 == 0 || (localAlpha1 >= SVG_default_clip_epsilon && localAlpha1 <= 1.0f - SVG_default_clip_epsilon))
                    {
                        if (localAlpha2 == 0 || (localAlpha2 >= SVG_default_clip_epsilon && localAlpha2 <= 1.0f - SVG_default_clip_epsilon))
                        {
                            //we have identified a line intersection, the crossing is added to both edges
                            //and our crossing references the one on the existing edge.

                            CrossingEntry edge2CrossData = edge2.AddCrossing(localAlpha2);
                            CrossingEntry edge1CrossData = edge.AddCrossing(localAlpha1);
                            // This link is the one the rebuild loop in AddPointsAtIntersections
                            // follows, so the point on both edges is computed through edge2's
                            // ratio.
                            edge1CrossData.AddCrossingEdgeEntry(edge2CrossData);
                        }
                    }
                }
            }
            // Only new edges are stored, in their given direction, so the reference returned here
            // is never flipped.
            _edges.Add(edge, edge);
            return new EdgeRef(edge, false);
        }
    }
}
