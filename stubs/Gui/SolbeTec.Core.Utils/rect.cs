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

        /// <summary>The left edge; setting it moves that edge (the right one stays).</summary>
        public float left { get => x; set { w += x - value; x = value; } }
        /// <summary>The top edge; setting it moves that edge (the bottom one stays).</summary>
        public float top { get => y; set { h += y - value; y = value; } }
        public float right => x + w;
        public float bottom => y + h;

        /// <summary>The middle of the rectangle.</summary>
        public point Centre() => new point(x + w / 2, y + h / 2);

        public bool Contains(float _x, float _y) => _x >= x && _y >= y && _x < x + w && _y < y + h;

        public bool Contains(point _point) => _point != null && Contains(_point.x, _point.y);

        /// <summary>The top left corner.</summary>
        public point position => new point(x, y);
    }
}
