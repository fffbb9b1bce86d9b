/*
 * Parses an SVG path's d text into a list of commands with their numbers, then turns that list
 * into polyline outlines. The constructor reads the text once and repeats the last command for
 * each extra group of numbers. It stops at the first text it can't read, so a damaged path keeps
 * the commands before the damage. GenerateSubPaths walks the commands, tracking the current point,
 * the subpath's start and the previous curve's control point. It flattens cubic and quadratic
 * curves using a step count from their second differences, and arcs through ArcTo. All points go
 * through one LineTo, which starts a new outline when none is open.
 */
using System;
using System.Collections.Generic;
using SolbeTec.Core.Utils;

namespace SolbeTec.Resources
{
    public partial class SVGFile
    {
        /// <summary>
        /// Path data (the d attribute): moveto, lineto, horizontal/vertical lineto, cubic and quadratic
        /// Béziers (with their smooth forms), elliptical arcs and closepath, absolute or relative.
        /// GenerateSubPaths flattens the curves into outlines, one per subpath.
        /// </summary>
        public class SVGAttribute_d : SVGAttribute
        {
            /// <summary>
            /// Holds one command as written, its case marking absolute or relative, with exactly
            /// Arity(command) numbers (none for closepath).
            /// </summary>
            private struct Segment
            {
                public char command;
                public float[] args;
            }

            private readonly List<Segment> m_segments = new List<Segment>();

            public SVGAttribute_d(string _value) : base("d", _value)
            {
                int at = 0;
                char command = '\0';
                while (at < _value.Length)
                {
                    char c = _value[at];
                    if (char.IsWhiteSpace(c) || c == ',')
                    {
                        at++;
                        continue;
                    }
                    // e and E are never taken as commands, since they belong to a number's
                    // exponent.
                    if (char.IsLetter(c) && c != 'e' && c != 'E')
                    {
                        command = c;
                        at++;
                        if (char.ToUpperInvariant(c) == 'Z')
                        {
                            // Closepath takes no numbers, so it is stored at once; numbers after
                            // it have arity 0 and end parsing.
                            m_segments.Add(new Segment { command = c, args = Array.Empty<float>() });
                        }
                        continue;
                    }
                    int arity = Arity(command);
                    if (arity == 0)
                    {
                        break;  // numbers with no command to take them: the rest is in error
                    }
                    float[] args = new float[arity];
                    for (int i = 0; i < arity; i++)
                    {
                        // An arc's two flags may be written as single digits with no separator.
                        bool isArcFlag = char.ToUpperInvariant(command) == 'A' && (i == 3 || i == 4);
                        // A number that can't be read, or text ending partway through a command's
                        // numbers, drops that command and everything after it.
                        if (!ReadNumber(_value, ref at, isArcFlag, out args[i]))
                        {
                            return;
                        }
                    }
                    // More numbers with no new letter repeat the command, so "L 1 2 3 4" gives two
                    // linetos.
                    m_segments.Add(new Segment { command = command, args = args });
                    // Pairs after a moveto are linetos.
                    if (command == 'M') command = 'L';
                    else if (command == 'm') command = 'l';
                }
            }

            /// <summary>
            /// Gives how many numbers each command takes: 0 for closepath and for any letter that
            /// isn't a path command.
            /// </summary>
            private static int Arity(char _command)
            {
                switch (char.ToUpperInvariant(_command))
                {
                    case 'M': case 'L': case 'T': return 2;
                    case 'H': case 'V': return 1;
                    case 'C': return 6;
                    case 'S': case 'Q': return 4;
                    case 'A': return 7;
                    default: return 0;
                }
            }

            private static bool ReadNumber(string _text, ref int _at, bool _flag, out float _number)
            {
                _number = 0.0f;
                // Separators are skipped here as well, because all of a command's numbers are read
                // in one go.
                while (_at < _text.Length && (char.IsWhiteSpace(_text[_at]) || _text[_at] == ','))
                {
                    _at++;
                }
                if (_at >= _text.Length)
                {
                    return false;
                }
                if (_flag)
                {
                    char c = _text[_at];
                    // A flag is one character, 0 or 1, so in "a5 5 0 1150 0" both flags are 1 and
                    // the end point is (50, 0).
                    if (c != '0' && c != '1') return false;
                    _number = c - '0';
                    _at++;
                    return true;
                }
                // NumberEnd gives where the number's text stops; parsing with the invariant
                // culture means the decimal point is always '.'.
                int end = NumberEnd(_text, _at);
                if (end == _at || !float.TryParse(_text.Substring(_at, end - _at), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _number))
                {
                    return false;
                }
                _at = end;
                return true;
            }

            /// <summary>
            /// The subpaths, curves flattened so that no point of a curve is further than
            /// _scaledPrecision from the lines; a subpath ended by closepath repeats its first point.
            /// No separate line outlines (the fill outlines are stroked).
            /// </summary>
            public List<SubPath> GenerateSubPaths(float _scaledPrecision, out List<SubPath> _lineSubPaths)
            {
                _lineSubPaths = null;
                // A precision of 0 or less falls back to SVG_default_curve_tolerance.
                float tolerance = _scaledPrecision > 0.0f ? _scaledPrecision : SVG_default_curve_tolerance;
                List<SubPath> subPaths = new List<SubPath>();
                SubPath current = null;
                Vector2 point = new Vector2(0, 0);
                Vector2 start = point;
                // lastControl and lastCommand let S and T reflect the previous curve's last
                // control point.
                Vector2 lastControl = point;
                char lastCommand = '\0';

                void Finish()
                {
                    // A subpath of one point, such as a lone moveto, is dropped.
                    if (current != null && current.points.Count >= 2)
                    {
                        current.CalcProperties();
                        subPaths.Add(current);
                    }
                    current = null;
                }
                void LineTo(Vector2 _to)
                {
                    // After closepath no subpath is open, so further drawing starts a new one at
                    // the current point, which closepath set to the start.
                    if (current == null)
                    {
                        current = new SubPath();
                        current.AddPointIfDifferent(point);
                    }
                    current.AddPointIfDifferent(_to);
                    point = _to;
                }

                foreach (Segment segment in m_segments)
                {
                    char upper = char.ToUpperInvariant(segment.command);
                    bool relative = segment.command != upper;
                    float[] a = segment.args;
                    // Relative coordinates count from the point at the segment's start: every case
                    // reads its At values before its first LineTo moves point.
                    Vector2 At(int _i) => relative ? new Vector2(point.X + a[_i], point.Y + a[_i + 1]) : new Vector2(a[_i], a[_i + 1]);
                    Vector2 control = point;
                    switch (upper)
                    {
                        case 'M':
                            // A moveto ends the open subpath and begins another with one point.
                            Finish();
                            point = At(0);
                            start = point;
                            current = new SubPath();
                            current.AddPointIfDifferent(point);
                            break;
                        case 'L':
                            LineTo(At(0));
                            break;
                        case 'H':
                            LineTo(new Vector2(relative ? point.X + a[0] : a[0], point.Y));
                            break;
                        case 'V':
                            LineTo(new Vector2(point.X, relative ? point.Y + a[0] : a[0]));
                            break;
                        case 'C':
                        case 'S':
                        {
                            Vector2 c1, c2, to;
                            if (upper == 'C')
                            {
                                c1 = At(0);
                                c2 = At(2);
                                to = At(4);
                            }
                            else
                            {
                                bool smooth = lastCommand == 'C' || lastCommand == 'S';
                                // The first control point is the previous one reflected through
                                // the current point; after any other command it is the current
                                // point itself.
                                c1 = smooth ? new Vector2(2 * point.X - lastControl.X, 2 * point.Y - lastControl.Y) : point;
                                c2 = At(0);
                                to = At(2);
                            }
                            Vector2 from = point;
                            // lx and ly are the largest second differences of the control polygon,
                            // which bound how much the curve bends.
                            float lx = Math.Max(Math.Abs(from.X - 2 * c1.X + c2.X), Math.Abs(c1.X - 2 * c2.X + to.X));
                            float ly = Math.Max(Math.Abs(from.Y - 2 * c1.Y + c2.Y), Math.Abs(c1.Y - 2 * c2.Y + to.Y));
                            // The count keeps the chord error within the tolerance: with |(lx,
                            // ly)| = 100 and tolerance 0.75, sqrt(0.75·100/0.75) = 10 steps.
                            int steps = Steps(Math.Sqrt(0.75 * Math.Sqrt(lx * lx + ly * ly) / tolerance));
                            for (int i = 1; i < steps; i++)
                            {
                                float t = (float)i / steps, u = 1 - t;
                                LineTo(new Vector2(
                                    u * u * u * from.X + 3 * u * u * t * c1.X + 3 * u * t * t * c2.X + t * t * t * to.X,
                                    u * u * u * from.Y + 3 * u * u * t * c1.Y + 3 * u * t * t * c2.Y + t * t * t * to.Y));
                            }
                            LineTo(to);
                            // An S after this curve reflects c2.
                            control = c2;
                            break;
                        }
                        case 'Q':
                        case 'T':
                        {
                            Vector2 c, to;
                            if (upper == 'Q')
                            {
                                c = At(0);
                                to = At(2);
                            }
                            else
                            {
                                bool smooth = lastCommand == 'Q' || lastCommand == 'T';
                                c = smooth ? new Vector2(2 * point.X - lastControl.X, 2 * point.Y - lastControl.Y) : point;
                                to = At(0);
                            }
                            Vector2 from = point;
                            float lx = from.X - 2 * c.X + to.X, ly = from.Y - 2 * c.Y + to.Y;
                            // For a quadratic the factor is 0.25, so |(lx, ly)| = 100 with
                            // tolerance 0.25 also gives 10 steps.
                            int steps = Steps(Math.Sqrt(0.25 * Math.Sqrt(lx * lx + ly * ly) / tolerance));
                            for (int i = 1; i < steps; i++)
                            {
                                float t = (float)i / steps, u = 1 - t;
                                LineTo(new Vector2(u * u * from.X + 2 * u * t * c.X + t * t * to.X, u * u * from.Y + 2 * u * t * c.Y + t * t * to.Y));
                            }
                            LineTo(to);
                            control = c;
                            break;
                        }
                        case 'A':
                            // Any nonzero flag counts as true; At(5) is read before ArcTo moves
                            // point.
                            ArcTo(a[0], a[1], a[2], a[3] != 0, a[4] != 0, At(5), tolerance, point, LineTo);
                            break;
                        case 'Z':
                            if (current != null)
                            {
                                // Closepath appends the subpath's start point before the outline
                                // is finished.
                                current.AddPointIfDifferent(start);
                            }
                            point = start;
                            Finish();
                            break;
                    }
                    // After a line, move or arc, control is the segment's start point; it is only
                    // used after a curve of the same kind.
                    lastControl = control;
                    lastCommand = upper;
                }
                Finish();
                return subPaths;
            }

            /// <summary>
            /// Rounds up and keeps every curve or arc between 1 and 1000 lines.
            /// </summary>
            private static int Steps(double _count)
            {
                return (int)Math.Clamp(Math.Ceiling(_count), 1, 1000);
            }

            /// <summary>An elliptical arc from _from to _to, as the SVG specification's implementation notes solve it.</summary>
            private static void ArcTo(float _rx, float _ry, float _rotation, bool _largeArc, bool _sweep, Vector2 _to, float _tolerance, Vector2 _from, Action<Vector2> _lineTo)
            {
                double rx = Math.Abs(_rx), ry = Math.Abs(_ry);
                // A zero radius, or an arc that ends where it starts, is drawn as a straight line.
                if (rx == 0.0 || ry == 0.0 || _from.Equals(_to))
                {
                    _lineTo(_to);
                    return;
                }
                double phi = _rotation * Math.PI / 180.0, cos = Math.Cos(phi), sin = Math.Sin(phi);
                double dx = (_from.X - _to.X) / 2.0, dy = (_from.Y - _to.Y) / 2.0;
                // (x1, y1) is half the chord, turned into the ellipse's unrotated frame.
                double x1 = cos * dx + sin * dy, y1 = -sin * dx + cos * dy;
                double lambda = x1 * x1 / (rx * rx) + y1 * y1 / (ry * ry);
                // Radii too small to span the chord are scaled up until they just fit. From (0, 0)
                // to (10, 0) with rx = ry = 2, lambda is 25 / 4 = 6.25, so both radii become 5 and
                // the centre falls on the chord's midpoint.
                if (lambda > 1.0)
                {
                    rx *= Math.Sqrt(lambda);
                    ry *= Math.Sqrt(lambda);
                }
                double num = rx * rx * ry * ry - rx * rx * y1 * y1 - ry * ry * x1 * x1;
                double den = rx * rx * y1 * y1 + ry * ry * x1 * x1;
                // The sign picks one of the two possible centres: positive when largeArc and sweep
                // differ. A negative num is held at 0.
                double coef = (_largeArc != _sweep ? 1.0 : -1.0) * Math.Sqrt(Math.Max(0.0, num / den));
                double cxp = coef * rx * y1 / ry, cyp = -coef * ry * x1 / rx;
                double cx = cos * cxp - sin * cyp + (_from.X + _to.X) / 2.0;
                double cy = sin * cxp + cos * cyp + (_from.Y + _to.Y) / 2.0;
                double theta1 = Math.Atan2((y1 - cyp) / ry, (x1 - cxp) / rx);
                double delta = Math.Atan2((-y1 - cyp) / ry, (-x1 - cxp) / rx) - theta1;
                // delta is made positive for a sweep and negative otherwise, so the arc runs the
                // chosen way round.
                if (_sweep && delta < 0) delta += 2 * Math.PI;
                else if (!_sweep && delta > 0) delta -= 2 * Math.PI;

                double radius = Math.Max(rx, ry);
                // Sets the angle per line so each line sags at most the tolerance from the larger
                // radius; a tolerance beyond the radius allows a quarter turn. Radius 10 with
                // tolerance 0.1 gives 2·acos(0.99) ≈ 0.283, so a half turn takes 12 lines.
                double step = _tolerance < radius ? 2.0 * Math.Acos(1.0 - _tolerance / radius) : Math.PI / 2.0;
                int steps = Steps(Math.Abs(delta) / step);
                for (int i = 1; i < steps; i++)
                {
                    double theta = theta1 + delta * i / steps;
                    double ex = rx * Math.Cos(theta), ey = ry * Math.Sin(theta);
                    _lineTo(new Vector2((float)(cx + cos * ex - sin * ey), (float)(cy + sin * ex + cos * ey)));
                }
                // The end point is added as given rather than computed, so no rounding gap
                // remains.
                _lineTo(_to);
            }
        }
    }
}
