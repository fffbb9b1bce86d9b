// Stands in for the GUI toolkit's rectangle (SolbeTec.Core.Utils.rect): left/top (x/y), width and height.
namespace SolbeTec.Core.Utils
{
    public struct rect
    {
        public float x, y, w, h;

        public float left => x;
        public float top => y;

        public rect(float _x, float _y, float _w, float _h, bool _a = false)
        {
            x = _x;
            y = _y;
            w = _w;
            h = _h;
        }
    }
}
