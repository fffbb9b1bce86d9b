// Stands in for the GUI toolkit's rectangle (SolbeTec.Core.Utils.rect): position and size, in GUI or display units.
namespace SolbeTec.Core.Utils
{
    public class rect
    {
        public float x;
        public float y;
        public float w;
        public float h;

        public rect()
        {
        }

        public rect(float _x, float _y, float _w, float _h, bool displayCoords = false)
        {
            x = _x;
            y = _y;
            w = _w;
            h = _h;
        }

        public rect(rect _other) : this(_other.x, _other.y, _other.w, _other.h)
        {
        }

        public override string ToString() => $"({x}, {y}, {w}, {h})";

        public float left => x;
        public float top => y;
        public float right => x + w;
        public float bottom => y + h;

        /// <summary>The middle of the rectangle.</summary>
        public point Centre() => new point(x + w / 2, y + h / 2);

        public bool Contains(float _x, float _y) => _x >= x && _y >= y && _x < x + w && _y < y + h;
    }
}
