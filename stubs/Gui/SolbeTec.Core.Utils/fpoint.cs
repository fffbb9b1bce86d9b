// Stands in for the GUI toolkit's point (SolbeTec.Core.Utils.fpoint): a position in screen units.
namespace SolbeTec.Core.Utils
{
    public struct fpoint
    {
        public float x;
        public float y;

        public fpoint(float _x, float _y)
        {
            x = _x;
            y = _y;
        }
    }
}
