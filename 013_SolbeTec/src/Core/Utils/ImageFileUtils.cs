using SolbeTec.Core.Utils;

namespace SolbeTec
{
    /// <summary>The image helpers beside ImageFile (no file declares the class; written from its callers).</summary>
    public static class ImageFileUtils
    {
        /// <summary>The images still being read.</summary>
        public static int LoadQueueCount => ImageManager.LoadQueueCount;

        /// <summary>The image's 32-bit pixels from its bytes (four a pixel, in the order they come).</summary>
        public static uint[] ByteToUintArray(int _width, int _height, byte[] _bytes)
        {
            uint[] pixels = new uint[_width * _height];
            Buffer.BlockCopy(_bytes, 0, pixels, 0, Math.Min(_bytes.Length, pixels.Length * 4));
            return pixels;
        }
    }
}
