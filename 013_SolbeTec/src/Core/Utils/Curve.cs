/*
 * Turns a list of control points into a sampled polyline according to the curve type. The types
 * are straight copies, a cubic spline, groups of cubic Bézier segments, a midpoint-smoothed path
 * refined by recursive subdivision, or Catmull-Rom with distance-based knot spacing. ComputePoints
 * picks the output list, pads or passes the points to one static generator and returns the result.
 * Every generator only appends to the list it is given, so the caller decides whether that list is
 * fresh or a cached one that ComputePoints clears and reuses between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolbeTec.Core.Utils
{
    public class Curve
    {
        /// <summary>
        /// Output list kept from the last ComputePoints call when reuse is on. It is cleared and
        /// refilled on the next call, so a result from an earlier call changes under any caller
        /// still holding it.
        /// </summary>
        List<point> m_reuseComputeList;

        private List<point> m_ControlPoints = new List<point>();
        private CurveType m_Type;
        private bool m_ClosedPath;

        public CurveType Type { get { return m_Type; } set { m_Type = value; } }
        public int Count { get { return m_ControlPoints.Count; } }
        /// <summary>
        /// Exposes the live list, so callers editing it change the curve directly; the setter swaps
        /// the whole list in.
        /// </summary>
        public List<point> ControlPoints { get { return m_ControlPoints; } set { m_ControlPoints = value; } }
        public bool ReuseComputeList { get; set; }

        public void Clear()
        {
            m_ControlPoints.Clear();
        }

        /// <summary>
        /// An index of -1 appends, and 0 to Count-1 inserts before that position; any other index,
        /// Count included, adds nothing.
        /// </summary>
        public void AddPoint(point _point, int _index = -1)
        {
            if ((_index == -1))
            {
                m_ControlPoints.Add(_point);
            }
            if ((_index > -1) && (_index < m_ControlPoints.Count))
            {
                m_ControlPoints.Insert(_index, _point);
            }
        }

        public void AddPoints(List<point> points, int _index = -1)
        {
            if ((_index == -1))
            {
                m_ControlPoints.AddRange(points);
            }
            if ((_index > -1) && (_index < m_ControlPoints.Count))
            {
                m_ControlPoints.InsertRange(_index, points);
            }
        }

        /// <summary>
        /// _iterations sets the samples per segment. Reuse happens only when both the argument and
        /// the ReuseComputeList property are true; otherwise a new list sized for Count ×
        /// _iterations points is returned.
        /// </summary>
        public List<point> ComputePoints(int _iterations, bool _reuseComputeList = true)
        {
            List<point> resultList;

            if (_reuseComputeList)
            {
                if (ReuseComputeList)
                {
                    if (m_reuseComputeList != null)
                        m_reuseComputeList.Clear();
                }
                // When the cache is empty or the property is off, a new list is made here; with
                // reuse on, it is stored below for the next call.
                resultList = (ReuseComputeList ? m_reuseComputeList : null) ?? new List<point>(m_ControlPoints.Count * _iterations);
            }
            else
            {
                resultList = new List<point>(m_ControlPoints.Count * _iterations);
            }

            switch (m_Type)
            {
                case CurveType.Linear:
                    resultList.AddRange(m_ControlPoints);
                    // A closed linear path repeats the first point so that it returns to its
                    // start.
                    if (m_ClosedPath)
                        resultList.Add(m_ControlPoints[0]);
                    break;
                case CurveType.Spline:
                    if (m_ControlPoints.Count == 0)
                        break;
                    List<point> splinePoints = new List<point>(m_ControlPoints);
                    // The first and last points are doubled because each spline segment spans only
                    // the middle two of its four points. Doubling lets the curve start and end on
                    // the real end points, so two control points pad to four and give one segment.
                    splinePoints.Insert(0, m_ControlPoints[0]);
                    splinePoints.Add(m_ControlPoints[m_ControlPoints.Count - 1]);

                    ComputeCubicSpline(splinePoints, ref resultList, _iterations);
                    break;
                case CurveType.Bezier:
                    ComputeBezierCurve(m_ControlPoints, ref resultList, _iterations);
                    break;
                case CurveType.Path:
                    ComputeGMPath(m_ControlPoints, ref resultList, _iterations, m_ClosedPath);
                    break;
                case CurveType.CentripetalCatmullRom:
                    ComputeCentripetalCatmullRom(m_ControlPoints, ref resultList, _iterations, m_ClosedPath);
                    break;
            }

            if (_reuseComputeList && ReuseComputeList)
            {
                m_reuseComputeList = resultList;
            }

            return resultList;
        }

        /// <summary>
        /// Returns without output when _iterations is 0 or there are fewer than three points; a
        /// segment needs four points, so three give nothing.
        /// </summary>
        static private void ComputeCubicSpline(IList<point> _controlPoints, ref List<point> _outList, int _iterations)
        {
            if (_iterations == 0
                || _controlPoints.Count < 3)
            {
                return;
            }

            float iscale = 1 / (float)_iterations;
            float ax, bx, cx, dx, ex, fy, gy, hy, iy;
            int c;
            for (c = 0; c < _controlPoints.Count - 3; c++)
            {
                // Cubic coefficients for segment c. At ex = 0 the formula gives point c+1, and at
                // ex = 1 the four terms sum to point c+2, so segments join end to end.
                fy = _controlPoints[c + 3].y - _controlPoints[c + 2].y - _controlPoints[c].y + _controlPoints[c + 1].y;
                gy = _controlPoints[c].y - _controlPoints[c + 1].y - fy;
                hy = _controlPoints[c + 2].y - _controlPoints[c].y;
                iy = _controlPoints[c + 1].y;

                ax = _controlPoints[c + 3].x - _controlPoints[c + 2].x - _controlPoints[c].x + _controlPoints[c + 1].x;
                bx = _controlPoints[c].x - _controlPoints[c + 1].x - ax;
                cx = _controlPoints[c + 2].x - _controlPoints[c].x;
                dx = _controlPoints[c + 1].x;
                // d runs from 0 to _iterations inclusive, so each segment emits _iterations + 1
                // points and the shared end of adjacent segments appears twice. Math.Floor rounds
                // every coordinate down to a whole number.
                for (int d = 0; d <= _iterations; d++)
                {
                    ex = d * iscale;
                    _outList.Add(new point((float)(Math.Floor(ax * ex * (ex * ex) + bx * (ex * ex) + cx * ex + dx)), (float)(Math.Floor(fy * ex * (ex * ex) + gy * (ex * ex) + hy * ex + iy))));
                }
            }
        }
        /// <summary>
        /// Reads the points in groups of four, each a cubic Bézier from the first to the fourth
        /// point with the middle two as handles; a trailing group of fewer than four is skipped.
        /// </summary>
        static public void ComputeBezierCurve(IList<point> _controlPoints, ref List<point> _outList, int _iterations)
        {
            if ((_iterations == 0)
                && ((_controlPoints.Count % 4) != 0))
            {
                return;
            }

            float iscale = 1.0f / _iterations;
            for (int a = 0; a < _controlPoints.Count - 3; a += 4)
            {
                // t steps from 0 to 1 inclusive, giving _iterations + 1 points per group.
                for (int i = 0; i <= _iterations; i++)
                {
                    float t = iscale * i;
                    float it = 1.0f - t;
                    _outList.Add(
                        new point(
                            (float)(_controlPoints[a + 3].x * t * t * t
                                + _controlPoints[a + 2].x * 3.0f * t * t * it
                                + _controlPoints[a + 1].x * 3.0f * t * it * it
                                + _controlPoints[a + 0].x * it * it * it),
                            (float)(_controlPoints[a + 3].y * t * t * t
                                + _controlPoints[a + 2].y * 3.0f * t * t * it
                                + _controlPoints[a + 1].y * 3.0f * t * it * it
                                + _controlPoints[a + 0].y * it * it * it)
                        )
                    );
                }
            }
        }

        /// <summary>
        /// Builds a smoothed path through midpoints: each segment is a quadratic curve from the
        /// midpoint of points a and a+1, pulled toward point a+1, to the midpoint of a+1 and a+2.
        /// Open paths add the real first and last points and have Count − 2 segments; closed paths
        /// wrap their indices and have Count segments.
        /// </summary>
        static private void ComputeGMPath(IList<point> _controlPoints, ref List<point> _outList, int _precision, bool _isClosed)
        {
            if ((_precision == 0)
                || (_controlPoints.Count == 0))
            {
                return;
            }

            int segmentCount;
            int count = _controlPoints.Count;
            if (!_isClosed)
            {
                _outList.Add(_controlPoints[0]);
                segmentCount = count - 2;
            }
            else
            {
                segmentCount = count;
            }
            for (int a = 0; a < segmentCount; a++)
            {
                ComputeGMPathPoint(
                    _outList,
                    _precision,
                    (_controlPoints[(a + 0) % count].x + _controlPoints[(a + 1) % count].x) * 0.5f,
                    (_controlPoints[(a + 0) % count].y + _controlPoints[(a + 1) % count].y) * 0.5f,
                    (_controlPoints[(a + 1) % count].x),
                    (_controlPoints[(a + 1) % count].y),
                    (_controlPoints[(a + 1) % count].x + _controlPoints[(a + 2) % count].x) * 0.5f,
                    (_controlPoints[(a + 1) % count].y + _controlPoints[(a + 2) % count].y) * 0.5f
                );
            }
            if (_isClosed == true)
            {
                // Closing repeats the first emitted point; the list was cleared or newly made in
                // ComputePoints, so index 0 is this path's start.
                _outList.Add(_outList[0]);
            }
            else
            {
                _outList.Add(_controlPoints[_controlPoints.Count - 1]);
            }
        }

        /// <summary>
        /// An alpha of 0.5 spaces the knots by the square root of the distance between points.
        /// </summary>
        public static void ComputeCentripetalCatmullRom(List<point> _controlPoints, ref List<point> _outList, int _iterations, bool _closed, bool _clampX = false, bool _normaliseY = false)
        {
            ComputeCatmullRom(_controlPoints, ref _outList, _iterations, 0.5f, _closed, _clampX, _normaliseY);
        }

        /// <summary>
        /// Open curves run from point 1 to point Count − 2, with the outer points only shaping the
        /// ends; fewer than four points or zero iterations just copy the points through.
        /// </summary>
        public static void ComputeCatmullRom(List<point> _controlPoints, ref List<point> _outList, int _iterations, float _alpha, bool _closed, bool _clampX = false, bool _normaliseY = false)
        {
            if (_iterations == 0 ||
                _controlPoints.Count < 4)
            {
                _outList.AddRange(_controlPoints);
                return;
            }

            // Wraps one lap past the end, which is enough because indices go at most to i + 3 with
            // i below Count.
            Func<int, int> ClampIndex = _i => _i >= _controlPoints.Count ? _i - _controlPoints.Count : _i;
            var isteps = _closed ? _controlPoints.Count : _controlPoints.Count - 3;
            float yscale = 1.0f;
            float yoffset = 0.0f;
            var conpoints = _controlPoints;

            if (_normaliseY)
            {
                // non-uniform scale
                float minY = float.MaxValue;
                float maxY = float.MinValue;
                foreach (var p in _controlPoints)
                {
                    minY = Math.Min(minY, p.y);
                    maxY = Math.Max(maxY, p.y);
                }
                float diffY = maxY - minY;
                yoffset = minY;
                // Ranges up to 1 only have the minimum subtracted; wider ranges are also divided
                // by their span so the interpolation sees y within 0–1. Each result is mapped back
                // at the end.
                if (Math.Abs(diffY) > 1.0f)
                {
                    yscale = diffY;
                }

                var iscale = 1.0f / yscale;

                conpoints = _controlPoints
                    .Select(_pt => new point(_pt.x, (_pt.y - yoffset) * iscale))
                    .ToList();
            }

            for (var i = 0; i < isteps; i++)
            {
                var p0 = conpoints[i + 0];
                var p1 = conpoints[ClampIndex(i + 1)];
                var p2 = conpoints[ClampIndex(i + 2)];
                var p3 = conpoints[ClampIndex(i + 3)];

                // Calculate time values
                double t0 = 0.0;
                // Knot gaps grow with distance raised to _alpha, so with 0.5 the points (0,0) and
                // (3,4) are 5^0.5 ≈ 2.236 apart in t.
                double t1 = CatmullRomTime(t0, p0, p1, _alpha);
                double t2 = CatmullRomTime(t1, p1, p2, _alpha);
                double t3 = CatmullRomTime(t2, p2, p3, _alpha);

                double isteps2 = (t2 - t1) / _iterations;

                float px = p1.x;
                float nx = p2.x;

                // tx covers t1 up to but not including t2, so each segment gives _iterations
                // points. Its end point comes from the next segment, or from the point added after
                // the loop.
                for (int s = 0; s < _iterations; s++)
                {
                    // Normalize steps to get final time instant.
                    double tx = t1 + s * isteps2;

                    // Interpolate.
                    point A1 = ((t1 - tx) / (t1 - t0)) * p0 + (tx - t0) / (t1 - t0) * p1;
                    // Three levels of linear blends between the knots reduce the four points to
                    // one: A from neighbouring pairs, B from pairs of A, and C from the two B
                    // values.
                    point A2 = ((t2 - tx) / (t2 - t1)) * p1 + (tx - t1) / (t2 - t1) * p2;
                    point A3 = ((t3 - tx) / (t3 - t2)) * p2 + (tx - t2) / (t3 - t2) * p3;

                    point B1 = ((t2 - tx) / (t2 - t0)) * A1 + (tx - t0) / (t2 - t0) * A2;
                    point B2 = ((t3 - tx) / (t3 - t1)) * A2 + (tx - t1) / (t3 - t1) * A3;

                    point C = ((t2 - tx) / (t2 - t1)) * B1 + (tx - t1) / (t2 - t1) * B2;
                    // Keeps x within this segment's end x values and never below the previous
                    // sample, so the output can serve as a function of x.
                    if (_clampX)
                    {
                        C.x = Math.Max(C.x, px);
                        C.x = Math.Min(C.x, nx);
                        px = C.x;
                    }
                    C.y = C.y * yscale + yoffset;
                    _outList.Add(C);
                }
            }

            if (!_closed)
            {
                // Open curves end on point Count − 2, the segment end the loop never reaches; the
                // last control point only guides the final segment.
                _outList.Add(_controlPoints[_controlPoints.Count - 2]);
            }
        }

        /// <summary>
        /// Returns t plus the point distance raised to alpha. Coincident points get a tiny
        /// distance, so later divisions by knot gaps never hit zero.
        /// </summary>
        static double CatmullRomTime(double t, point p0, point p1, float alpha)
        {
            double v = (p1.x - p0.x) * (p1.x - p0.x) + (p1.y - p0.y) * (p1.y - p0.y);
            if (v == 0)
            {
                v = 0.0001;
            }
            double temp = Math.Pow(Math.Sqrt(v), alpha);
            return temp + t;
        }

        /// <summary>
        /// Recursively splits the quadratic curve from (_x1,_y1) with handle (_x2,_y2) to
        /// (_x3,_y3); (x2, y2) is its halfway point. Each half is split again while its handle lies
        /// more than 4 units from its outer end and depth remains, and points come out in order
        /// along the curve.
        /// </summary>
        private static void ComputeGMPathPoint(List<point> _points, int _precision, float _x1, float _y1, float _x2, float _y2, float _x3, float _y3)
        {
            if (_precision == 0)
            {
                return;
            }

            float x2 = (_x1 + _x2 + _x2 + _x3) * 0.25f;
            float y2 = (_y1 + _y2 + _y2 + _y3) * 0.25f;

            if ((_x2 - _x1) * (_x2 - _x1) + (_y2 - _y1) * (_y2 - _y1) > 16.0f)
            {
                ComputeGMPathPoint(_points, _precision - 1, _x1, _y1, (_x2 + _x1) * 0.5f, (_y2 + _y1) * 0.5f, x2, y2);
            }
            _points.Add(new point(x2, y2));
            if ((_x2 - _x3) * (_x2 - _x3) + (_y2 - _y3) * (_y2 - _y3) > 16.0f)
            {
                ComputeGMPathPoint(_points, _precision - 1, x2, y2, (_x3 + _x2) * 0.5f, (_y3 + _y2) * 0.5f, _x3, _y3);
            }
        }
    }
}
