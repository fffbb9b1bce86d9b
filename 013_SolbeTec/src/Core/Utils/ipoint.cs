using System.Runtime.Serialization;

namespace SolbeTec.Core.Utils
{
    /// <summary>A pair of whole numbers: a tile coordinate, a grid shift or a font's character range (x to y).</summary>
    [DataContract]
    public record class ipoint
    {
        [DataMember] public int x;
        [DataMember] public int y;

        public ipoint()
        {
        }

        public ipoint(int _x, int _y)
        {
            x = _x;
            y = _y;
        }

        /// <summary>The point's whole-number part (screen coordinates given as fractions).</summary>
        public ipoint(float _x, float _y)
            : this((int)_x, (int)_y)
        {
        }

        public static explicit operator point(ipoint _p) => new point(_p.x, _p.y);
    }
}
