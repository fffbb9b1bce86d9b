/*
 * One 32-bit pixel laid out byte by byte as blue, green, red and alpha at fixed offsets 0 to 3.
 */
using System.Runtime.InteropServices;

namespace SolbeTec.MVCFormat
{
    [StructLayout(LayoutKind.Explicit)]
    public struct SprPix
    {
        [FieldOffset(0)]
        public byte b;
        [FieldOffset(1)]
        public byte g;
        [FieldOffset(2)]
        public byte r;
        [FieldOffset(3)]
        public byte a;
    }
}
