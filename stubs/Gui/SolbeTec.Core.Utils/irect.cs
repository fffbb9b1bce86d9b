// Stands in for the GUI toolkit's whole-pixel rectangle (SolbeTec.Core.Utils.irect).
namespace SolbeTec.Core.Utils
{
    public struct irect
    {
        public int x, y, w, h;

        public irect(int _x, int _y, int _w, int _h)
        {
            x = _x;
            y = _y;
            w = _w;
            h = _h;
        }
    }
}
