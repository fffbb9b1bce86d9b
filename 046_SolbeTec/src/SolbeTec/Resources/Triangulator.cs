using System;
using System.Collections.Generic;
using SolbeTec.Core.Utils;

namespace SolbeTec.Resources
{
    /// <summary>
    /// Ear-clipping triangulation of one outline (holes already joined in through bridge edges, as
    /// SVGFile.HandleHoles does). The outline may repeat its first point at the end; the triangle
    /// indices returned point into the list as given, which is never changed.
    /// </summary>
    public class Triangulator : ITriangulator
    {
        /// <summary>
        /// Twice the signed area (shoelace sum, wrapping from the last point to the first): positive
        /// for a counter-clockwise outline in y-up axes, negative for a clockwise one.
        /// </summary>
        public static float AreaX2(List<Vector2> _points)
        {
            return (float)AreaX2_highprecision(_points);
        }

        public static double AreaX2_highprecision(List<Vector2> _points)
        {
            double area = 0.0;
            for (int i = 0, count = _points.Count; i < count; i++)
            {
                Vector2 a = _points[i];
                Vector2 b = _points[(i + 1) % count];
                area += (double)a.X * b.Y - (double)b.X * a.Y;
            }
            return area;
        }

        /// <summary>
        /// Triangulates _contour into index triples. Corners on a straight line (or doubling back)
        /// are dropped without a triangle. With preserveInput, an outline that touches itself so that
        /// no clean ear is left still has its next convex corner cut, so that all of its area stays
        /// covered; without it the triangulation stops there. Returns false when it stopped early or
        /// had to cut a corner that was no clean ear.
        /// </summary>
        public bool Process(List<Point> _contour, bool preserveInput, out List<int> _result)
        {
            _result = new List<int>();
            if (_contour == null)
            {
                return false;
            }

            // The working ring: indices of the distinct consecutive points, without the closing repeat.
            List<int> ring = new List<int>();
            for (int i = 0; i < _contour.Count; i++)
            {
                if (ring.Count > 0 && Same(_contour[ring[ring.Count - 1]], _contour[i]))
                {
                    continue;
                }
                ring.Add(i);
            }
            while (ring.Count > 1 && Same(_contour[ring[0]], _contour[ring[ring.Count - 1]]))
            {
                ring.RemoveAt(ring.Count - 1);
            }
            if (ring.Count < 3)
            {
                return false;
            }

            double area = 0.0;
            for (int i = 0; i < ring.Count; i++)
            {
                Point a = _contour[ring[i]];
                Point b = _contour[ring[(i + 1) % ring.Count]];
                area += (double)a.x * b.y - (double)b.x * a.y;
            }
            // Ears are looked for as convex corners of a positive (counter-clockwise) ring.
            if (area < 0.0)
            {
                ring.Reverse();
            }

            bool clean = true;
            int sinceLastCut = 0;
            int index = 0;
            while (ring.Count > 3)
            {
                if (sinceLastCut > ring.Count)
                {
                    // A full turn without an ear: the rest touches itself.
                    int corner = FirstConvexCorner(_contour, ring);
                    if (!preserveInput || corner < 0)
                    {
                        return false;
                    }
                    clean = false;
                    CutCorner(_contour, ring, corner, _result);
                    sinceLastCut = 0;
                    continue;
                }

                index %= ring.Count;
                int prev = ring[(index + ring.Count - 1) % ring.Count];
                int curr = ring[index];
                int next = ring[(index + 1) % ring.Count];
                double cross = Cross(_contour[prev], _contour[curr], _contour[next]);
                if (cross == 0.0)
                {
                    // A corner on a straight line (or a spike) holds no area.
                    ring.RemoveAt(index);
                    sinceLastCut = 0;
                    continue;
                }
                if (cross > 0.0 && IsEar(_contour, ring, prev, curr, next))
                {
                    CutCorner(_contour, ring, index, _result);
                    sinceLastCut = 0;
                    continue;
                }
                index++;
                sinceLastCut++;
            }

            if (Cross(_contour[ring[0]], _contour[ring[1]], _contour[ring[2]]) != 0.0)
            {
                _result.Add(ring[0]);
                _result.Add(ring[1]);
                _result.Add(ring[2]);
            }
            return clean;
        }

        private static void CutCorner(List<Point> _contour, List<int> _ring, int _index, List<int> _result)
        {
            _result.Add(_ring[(_index + _ring.Count - 1) % _ring.Count]);
            _result.Add(_ring[_index]);
            _result.Add(_ring[(_index + 1) % _ring.Count]);
            _ring.RemoveAt(_index);
        }

        private static int FirstConvexCorner(List<Point> _contour, List<int> _ring)
        {
            for (int i = 0; i < _ring.Count; i++)
            {
                if (Cross(_contour[_ring[(i + _ring.Count - 1) % _ring.Count]], _contour[_ring[i]], _contour[_ring[(i + 1) % _ring.Count]]) > 0.0)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// No other corner of the ring lies inside the triangle or on its edges; corners at the same
        /// place as one of the triangle's (the two ends of a hole bridge) don't count.
        /// </summary>
        private static bool IsEar(List<Point> _contour, List<int> _ring, int _a, int _b, int _c)
        {
            Point a = _contour[_a];
            Point b = _contour[_b];
            Point c = _contour[_c];
            foreach (int i in _ring)
            {
                Point p = _contour[i];
                if (Same(p, a) || Same(p, b) || Same(p, c))
                {
                    continue;
                }
                if (Cross(a, b, p) >= 0.0 && Cross(b, c, p) >= 0.0 && Cross(c, a, p) >= 0.0)
                {
                    return false;
                }
            }
            return true;
        }

        private static double Cross(Point _a, Point _b, Point _c)
        {
            return ((double)_b.x - _a.x) * ((double)_c.y - _b.y) - ((double)_b.y - _a.y) * ((double)_c.x - _b.x);
        }

        private static bool Same(Point _a, Point _b)
        {
            return _a.x == _b.x && _a.y == _b.y;
        }
    }

    public static class TriangulatorFactory
    {
        public static ITriangulator Create()
        {
            return new Triangulator();
        }
    }
}
