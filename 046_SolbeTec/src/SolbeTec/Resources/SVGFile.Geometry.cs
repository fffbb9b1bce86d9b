using System;
using System.Collections.Generic;
using SolbeTec.Core.Utils;

namespace SolbeTec.Resources
{
    // The outline and edge records the SVG conversion works on (SVGFile.cs, .2, .3, .4 use them).
    public partial class SVGFile
    {
        /// <summary>
        /// One outline: a closed one repeats its first point at the end. Clockwise (negative shoelace
        /// area) closed outlines are holes to HandleHoles; holepointpairs holds the ends of the
        /// bridges that joined holes into it.
        /// </summary>
        public class SubPath
        {
            public List<Vector2> points = new List<Vector2>();
            public List<Vector2> holepointpairs = new List<Vector2>();
            public bool closed;
            public bool clockwise;
            public bool isHole;
            public float minX;
            public float minY;
            public float maxX;
            public float maxY;

            public SubPath()
            {
            }

            public SubPath(SubPath _other)
            {
                points = new List<Vector2>(_other.points);
                holepointpairs = new List<Vector2>(_other.holepointpairs);
                closed = _other.closed;
                clockwise = _other.clockwise;
                isHole = _other.isHole;
                minX = _other.minX;
                minY = _other.minY;
                maxX = _other.maxX;
                maxY = _other.maxY;
            }

            /// <summary>Adds the point unless it equals the last one.</summary>
            public void AddPointIfDifferent(Vector2 _point)
            {
                if (points.Count == 0 || !points[points.Count - 1].Equals(_point))
                {
                    points.Add(_point);
                }
            }

            public void CalcBounds()
            {
                minX = minY = maxX = maxY = 0.0f;
                for (int i = 0; i < points.Count; i++)
                {
                    Vector2 p = points[i];
                    if (i == 0 || p.X < minX) minX = p.X;
                    if (i == 0 || p.Y < minY) minY = p.Y;
                    if (i == 0 || p.X > maxX) maxX = p.X;
                    if (i == 0 || p.Y > maxY) maxY = p.Y;
                }
            }

            public void DetermineWindingOrder()
            {
                clockwise = Triangulator.AreaX2_highprecision(points) < 0.0;
            }

            /// <summary>Bounds, closed (the last point repeats the first) and winding.</summary>
            public void CalcProperties()
            {
                CalcBounds();
                closed = points.Count > 2 && points[0].Equals(points[points.Count - 1]);
                DetermineWindingOrder();
            }
        }

        public class HoleStitchCandidate
        {
            public double sqDist;
            public int index;
        }

        /// <summary>A point where another edge crosses this one, at ratio (0..1) along it.</summary>
        public class CrossingEntry
        {
            public EdgeEntry edge;
            public float ratio;
            /// <summary>The crossings on other edges that stand for the same point.</summary>
            public List<CrossingEntry> crossingEdgeEntries = new List<CrossingEntry>();

            public void AddCrossingEdgeEntry(CrossingEntry _entry)
            {
                crossingEdgeEntries.Add(_entry);
            }
        }

        /// <summary>One edge by its end positions, with its box and its crossings in order along it.</summary>
        public class EdgeEntry
        {
            public float startPosX;
            public float startPosY;
            public float endPosX;
            public float endPosY;
            public float minX;
            public float minY;
            public float maxX;
            public float maxY;
            public List<CrossingEntry> crossings;

            public EdgeEntry(float _startPosX, float _startPosY, float _endPosX, float _endPosY)
            {
                startPosX = _startPosX;
                startPosY = _startPosY;
                endPosX = _endPosX;
                endPosY = _endPosY;
                minX = Math.Min(_startPosX, _endPosX);
                minY = Math.Min(_startPosY, _endPosY);
                maxX = Math.Max(_startPosX, _endPosX);
                maxY = Math.Max(_startPosY, _endPosY);
            }

            public CrossingEntry AddCrossing(float _ratio)
            {
                if (crossings == null)
                {
                    crossings = new List<CrossingEntry>();
                }
                CrossingEntry entry = new CrossingEntry { edge = this, ratio = _ratio };
                int at = 0;
                while (at < crossings.Count && crossings[at].ratio <= _ratio)
                {
                    at++;
                }
                crossings.Insert(at, entry);
                return entry;
            }
        }

        /// <summary>An edge as a path uses it: flipped when the path runs it from end to start.</summary>
        public class EdgeRef
        {
            public EdgeEntry edge;
            public bool flipped;

            public EdgeRef(EdgeEntry _edge, bool _flipped)
            {
                edge = _edge;
                flipped = _flipped;
            }
        }

        /// <summary>Edges are equal when they join the same two positions, in either direction.</summary>
        public class EdgeEntryComparer : EqualityComparer<EdgeEntry>
        {
            public override bool Equals(EdgeEntry _a, EdgeEntry _b)
            {
                if (_a == null || _b == null)
                {
                    return _a == _b;
                }
                return (_a.startPosX == _b.startPosX && _a.startPosY == _b.startPosY && _a.endPosX == _b.endPosX && _a.endPosY == _b.endPosY)
                    || (_a.startPosX == _b.endPosX && _a.startPosY == _b.endPosY && _a.endPosX == _b.startPosX && _a.endPosY == _b.startPosY);
            }

            public override int GetHashCode(EdgeEntry _e)
            {
                // The same for both directions.
                return HashCode.Combine(_e.startPosX, _e.startPosY) ^ HashCode.Combine(_e.endPosX, _e.endPosY);
            }
        }

        /// <summary>
        /// Merges points of a sub-shape that lie at the same position, remapping its triangles (and its
        /// point colours, when it has one per point); triangles left with a repeated corner are dropped.
        /// </summary>
        public static void RemoveDuplicatePoints(GMSubShape _subShape)
        {
            List<Point> points = _subShape.points;
            if (points == null || points.Count == 0)
            {
                return;
            }
            List<uint> colours = _subShape.pointColours;
            bool hasColours = colours != null && colours.Count == points.Count;

            Dictionary<Vector2, int> lookup = new Dictionary<Vector2, int>();
            List<int> remap = new List<int>(points.Count);
            List<Point> newPoints = new List<Point>();
            List<uint> newColours = new List<uint>();
            for (int i = 0; i < points.Count; i++)
            {
                Vector2 key = new Vector2(points[i].x, points[i].y);
                if (!lookup.TryGetValue(key, out int at))
                {
                    at = newPoints.Count;
                    lookup.Add(key, at);
                    newPoints.Add(points[i]);
                    if (hasColours)
                    {
                        newColours.Add(colours[i]);
                    }
                }
                remap.Add(at);
            }
            if (newPoints.Count == points.Count)
            {
                return;
            }

            List<int> newTris = new List<int>();
            List<int> tris = _subShape.tris;
            for (int i = 0; tris != null && i + 2 < tris.Count; i += 3)
            {
                int a = remap[tris[i]];
                int b = remap[tris[i + 1]];
                int c = remap[tris[i + 2]];
                if (a != b && b != c && c != a)
                {
                    newTris.Add(a);
                    newTris.Add(b);
                    newTris.Add(c);
                }
            }
            _subShape.points = newPoints;
            _subShape.tris = newTris;
            if (hasColours)
            {
                _subShape.pointColours = newColours;
            }
        }

        /// <summary>
        /// The factor to apply to a curve precision given in a transform's output units so that it
        /// holds in its input units: 1 / the transform's larger axis scale (1 for a degenerate one).
        /// </summary>
        public static float CalculatePrecisionScale(Matrix4 _transform)
        {
            float scaleX = (float)Math.Sqrt(_transform.Row0.X * _transform.Row0.X + _transform.Row0.Y * _transform.Row0.Y);
            float scaleY = (float)Math.Sqrt(_transform.Row1.X * _transform.Row1.X + _transform.Row1.Y * _transform.Row1.Y);
            float scale = Math.Max(scaleX, scaleY);
            return scale > 0.0f ? 1.0f / scale : 1.0f;
        }

        public static Matrix4 ConstructMatrix4FromMatrix3d(Matrix3d _matrix)
        {
            Matrix4 result = Matrix4.Identity;
            result.Row0 = new Vector4((float)_matrix.Row0.X, (float)_matrix.Row0.Y, 0.0f, 0.0f);
            result.Row1 = new Vector4((float)_matrix.Row1.X, (float)_matrix.Row1.Y, 0.0f, 0.0f);
            result.Row3 = new Vector4((float)_matrix.Row2.X, (float)_matrix.Row2.Y, 0.0f, 1.0f);
            return result;
        }

        public static Matrix3d ConstructMatrix3dFromMatrix4(Matrix4 _matrix)
        {
            return new Matrix3d(
                new Vector3d(_matrix.Row0.X, _matrix.Row0.Y, 0.0),
                new Vector3d(_matrix.Row1.X, _matrix.Row1.Y, 0.0),
                new Vector3d(_matrix.Row3.X, _matrix.Row3.Y, 1.0));
        }
    }
}
