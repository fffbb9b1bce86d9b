// Stands in for the GUI toolkit's integer rectangle (SolbeTec.Core.Utils.irect).
namespace SolbeTec.Core.Utils
{
    public class irect
    {
        public int x;
        public int y;
        public int w;
        public int h;

        public irect(int _x, int _y, int _w, int _h, bool displayCoords = false)
        {
            x = _x;
            y = _y;
            w = _w;
            h = _h;
        }
    }
}
