// Stands in for the GUI toolkit's rectangle (SolbeTec.Core.Utils.rect).
namespace SolbeTec.Core.Utils
{
    public struct rect
    {
        public float x, y, w, h;

        public rect(float _x, float _y, float _w, float _h, bool _isSize = true)
        {
            x = _x;
            y = _y;
            w = _isSize ? _w : _w - _x;
            h = _isSize ? _h : _h - _y;
        }

        public point Centre() => new point(x + w / 2, y + h / 2);
    }
}
