namespace SolbeTec.Core.Utils
{
    /// <summary>A 2D point: of a curve (control point or computed point), or a place kept (null while none is).</summary>
    public class point
    {
        public float x;
        public float y;

        public point()
        {
        }

        public point(point _p) : this(_p.x, _p.y)
        {
        }

        public point(float _x, float _y)
        {
            x = _x;
            y = _y;
        }

        public static point operator *(double _s, point _p) => new point((float)(_s * _p.x), (float)(_s * _p.y));
        public static point operator +(point _a, point _b) => new point(_a.x + _b.x, _a.y + _b.y);
        public static bool operator ==(point _a, point _b) => _a is null ? _b is null : _b is not null && _a.x == _b.x && _a.y == _b.y;
        public static bool operator !=(point _a, point _b) => !(_a == _b);
        public override bool Equals(object _o) => _o is point p && p == this;
        public override int GetHashCode() => (x, y).GetHashCode();

        /// <summary>The square of the distance to the other point.</summary>
        public float DistanceSquared(point _other) => (x - _other.x) * (x - _other.x) + (y - _other.y) * (y - _other.y);
    }
}
