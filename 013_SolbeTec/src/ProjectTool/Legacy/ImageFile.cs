/*
 * Reads a PNG, BMP or ICO image from a stream into one buffer of 4 bytes per pixel, held in B G R
 * A order with rows from top to bottom. The stream constructor checks the leading bytes for a
 * signature, returns to the starting position and hands the stream to the matching reader. ReadICO
 * picks the largest entry and passes it on to ReadPNG or ReadDIB. Images can also be made blank or
 * from 32-bit values and scaled by averaging. They can be written out as PNG with or without
 * alpha, as a 24-bit BMP, or as an ICO holding one PNG. Every writer swaps or drops channels from
 * that shared B G R A layout.
 */
using System;
using System.IO;
using Hjg.Pngcs;
using Hjg.Pngcs.Chunks;
using SolbeTec.Resources;

namespace SolbeTec
{
    public class ImageFile {

        /// <summary>
        /// 0 when no image was read, because mImageInfo is still null.
        /// </summary>
        public int Width 
        { 
            get {
                    if (mImageInfo == null) { return 0; };
                    return mImageInfo.Cols;
            } 
        }

        public int Height
        {
            get
            {
                    if (mImageInfo == null) { return 0; };
                    return mImageInfo.Rows;
                }
        }

        /// <summary>
        /// The field itself is returned, so writing to this array changes the image.
        /// </summary>
        public byte[] Pixels => mPixels;

        /// <summary>The format the image was read in (Unknown when it could not be read).</summary>
        public ImageFormat Format { get; private set; } = ImageFormat.Unknown;

        /// <summary>Whether a pixel is not fully opaque.</summary>
        public bool HasAlpha
        {
            get
            {
                // Checks every fourth byte from index 3, which is the alpha byte of each pixel; a
                // missing buffer gives false.
                for (int i = 3; mPixels != null && i < mPixels.Length; i += 4)
                    if (mPixels[i] != 255)
                        return true;
                return false;
            }
        }

        /// <summary>The format of a file extension (".png" or "png", "bmp", "ico"); None for one the class does not write.</summary>
        public static ImageFormat GetImageFormat(string _extension)
        {
            // A null extension is treated as empty; the match ignores case and a leading dot, so
            // ".PNG" gives PNG and "jpg" gives None.
            switch ((_extension ?? string.Empty).TrimStart('.').ToLowerInvariant())
            {
                case "png": return ImageFormat.PNG;
                case "bmp": return ImageFormat.BMP;
                case "ico": return ImageFormat.ICO;
                default: return ImageFormat.None;
            }
        }

        /// <summary>
        /// The standard 8-byte signature that opens every PNG file.
        /// </summary>
        public static readonly byte[] PNG_ID_SIGNATURE = new byte[] 
            { 
                0x89,
                (byte)'P',
                (byte)'N',
                (byte)'G',
                0x0D,
                0x0A,
                0x1A,
                0x0A 
            };

        public static readonly byte[] BMP_ID_SIGNATURE = new byte[] { (byte)'B', (byte)'M' };
        /// <summary>
        /// An icon file begins with a reserved zero word and then the type word 1.
        /// </summary>
        public static readonly byte[] ICO_ID_SIGNATURE = new byte[] { 0x00, 0x00, 0x01, 0x00 };

        /// <summary>
        /// Stays null until an image is read or created; Width and Height come from it.
        /// </summary>
        ImageInfo mImageInfo;
        /// <summary>
        /// Width × Height × 4 bytes: B, G, R, A for each pixel, rows top to bottom.
        /// </summary>
        byte[] mPixels;

        public ImageFile(Stream _baseStream)
        {
            // The header is read and the stream is sought back, so every reader starts at the
            // original position; the stream must therefore be seekable. SigMatch compares at most
            // 8 of these bytes.
            long lPosition = _baseStream.Position;
            byte[] lHeader = new byte[11];
            _baseStream.Read(lHeader, 0, 11);
            _baseStream.Seek(lPosition, SeekOrigin.Begin);


            if (SigMatch(lHeader, PNG_ID_SIGNATURE))
            {
                ReadPNG(_baseStream);
                Format = ImageFormat.PNG;
            }
            else if (SigMatch(lHeader, BMP_ID_SIGNATURE))
            {
                // The file header gives where the pixels start (at byte 10); the bitmap header follows it.
                var lReader = new BinaryReader(_baseStream, System.Text.Encoding.ASCII, true);
                // Byte 10 of the BMP file header holds where the pixels begin, counted from the
                // start of the file.
                _baseStream.Seek(lPosition + 10, SeekOrigin.Begin);
                // The bitmap info header starts right after the 14-byte file header. For example,
                // a file at position 0 with 54 stored at byte 10 reads its header at 14 and its
                // pixels at 54.
                ReadDIB(lReader, lPosition + 14, lPosition + lReader.ReadInt32(), false);
                Format = ImageFormat.BMP;
            }
            else if (SigMatch(lHeader, ICO_ID_SIGNATURE))
            {
                ReadICO(_baseStream, lPosition);
                Format = ImageFormat.ICO;
            }
            else
            {
                // With no known signature, Format stays Unknown and nothing is read, so Width and
                // Height are 0 and Pixels is null.
                Console.WriteLine("UnknownFileFormat");
            }
        }

        /// <summary>Reads the image from the stream (_name: the file it came from, for messages).</summary>
        public ImageFile(Stream _baseStream, string _name) : this(_baseStream)
        {
        }

        /// <summary>The pixels of a frame (an image has one) as 32-bit values, one a pixel, in row order.</summary>
        public uint[] GetPixelsUint(int idx)
        {
            // The bytes are copied as they are stored. On a little-endian machine each B G R A
            // pixel reads as 0xAARRGGBB, and an image that was never read yields an empty array.
            var result = new uint[Width * Height];
            if (mPixels != null)
                Buffer.BlockCopy(mPixels, 0, result, 0, Math.Min(mPixels.Length, result.Length * 4));
            return result;
        }

        /// <summary>An image of the pixels given (one 32-bit value a pixel, the bytes in the order Pixels holds them).</summary>
        public ImageFile(int _width, int _height, uint[] _pixels) : this(_width, _height)
        {
            // At most the buffer's size is copied; a shorter array leaves the remaining pixels
            // zero.
            if (_pixels != null)
                Buffer.BlockCopy(_pixels, 0, mPixels, 0, Math.Min(_pixels.Length * 4, mPixels.Length));
        }

        public uint[] GetPixelsUint() => GetPixelsUint(0);

        /// <summary>The image scaled to the size (each pixel the average of the source pixels it covers); null for an empty size.</summary>
        public ImageFile GetResizedImage(int _width, int _height)
        {
            // Returns null when either the requested size or the source size is zero or less.
            if (_width <= 0 || _height <= 0 || Width == 0 || Height == 0)
                return null;
            var result = new ImageFile(_width, _height);
            for (int y = 0; y < _height; ++y)
            {
                // Each target row covers the source rows [y0, y1) and always at least one. Scaling
                // 10 rows to 4 gives [0,2), [2,5), [5,7), [7,10); scaling 2 rows to 4 uses row 0
                // twice, then row 1 twice.
                int y0 = y * Height / _height, y1 = Math.Max(y0 + 1, (y + 1) * Height / _height);
                for (int x = 0; x < _width; ++x)
                {
                    int x0 = x * Width / _width, x1 = Math.Max(x0 + 1, (x + 1) * Width / _width);
                    for (int c = 0; c < 4; ++c)
                    {
                        int sum = 0;
                        for (int sy = y0; sy < y1; ++sy)
                            for (int sx = x0; sx < x1; ++sx)
                                sum += getpixel(sx, sy, c);
                        // Each channel, alpha included, is averaged on its own, and integer
                        // division rounds the result down.
                        result.mPixels[(y * _width + x) * 4 + c] = (byte)(sum / ((y1 - y0) * (x1 - x0)));
                    }
                }
            }
            return result;
        }

        /// <summary>The image as a PNG file's bytes.</summary>
        public byte[] GetBinaryFile()
        {
            // The bytes come from SavePNG, so the PNG keeps its alpha channel.
            using (var stream = new MemoryStream())
            {
                SavePNG(stream);
                return stream.ToArray();
            }
        }

        /// <summary>The file patterns of the images that can be read (a file dialog's filter).</summary>
        public static string GetExtensionFilter() => "*.png";

        /// <summary>The image as a file's bytes in the format: PNG, PNG without its alpha channel, a 24-bit BMP, or an ICO
        /// holding the PNG (an icon of 256 or more is named 0 in its entry).</summary>
        public byte[] GetBinaryFile(ImageFormat _format)
        {
            switch (_format)
            {
                case ImageFormat.NoAlphaPNG:
                    using (var stream = new MemoryStream())
                    {
                        // An 8-bit RGB image with no alpha; the stream is kept open so its bytes
                        // can be read after End.
                        var writer = new PngWriter(stream, new ImageInfo(Width, Height, 8, false));
                        writer.ShouldCloseStream = false;
                        byte[] row = new byte[Width * 3];
                        for (int y = 0; y < Height; ++y)
                        {
                            for (int x = 0; x < Width; ++x)
                            {
                                // The stored B G R bytes are written back in R G B order, and
                                // alpha is dropped.
                                row[x * 3] = getpixel(x, y, 2);
                                row[x * 3 + 1] = getpixel(x, y, 1);
                                row[x * 3 + 2] = getpixel(x, y, 0);
                            }
                            writer.WriteRowByte(row, y);
                        }
                        writer.End();
                        return stream.ToArray();
                    }
                case ImageFormat.BMP:
                    using (var stream = new MemoryStream())
                    using (var writer = new BinaryWriter(stream))
                    {
                        // Each BMP row is rounded up to a multiple of 4 bytes; a width of 5 gives
                        // 15 bytes, padded to 16.
                        int stride = (Width * 3 + 3) & ~3;
                        writer.Write((byte)'B'); writer.Write((byte)'M');
                        // File size, a reserved zero, and the pixel offset 54, which is the
                        // 14-byte file header plus the 40-byte info header.
                        writer.Write(54 + stride * Height); writer.Write(0); writer.Write(54);
                        // A positive height means the rows are stored bottom to top, as the loop
                        // below writes them.
                        writer.Write(40); writer.Write(Width); writer.Write(Height);
                        // One plane, 24 bits per pixel, no compression, then the pixel data size.
                        writer.Write((short)1); writer.Write((short)24); writer.Write(0); writer.Write(stride * Height);
                        // 2835 pixels per metre (about 72 DPI) on both axes, with no palette and
                        // no count of important colours.
                        writer.Write(2835); writer.Write(2835); writer.Write(0); writer.Write(0);
                        // Rows bottom to top, B G R, each padded to 4 bytes.
                        for (int y = Height - 1; y >= 0; --y)
                        {
                            for (int x = 0; x < Width; ++x)
                                writer.Write(mPixels, (y * Width + x) * 4, 3);
                            for (int p = Width * 3; p < stride; ++p)
                                writer.Write((byte)0);
                        }
                        writer.Flush();
                        return stream.ToArray();
                    }
                case ImageFormat.ICO:
                    using (var stream = new MemoryStream())
                    using (var writer = new BinaryWriter(stream))
                    {
                        byte[] png = GetBinaryFile();
                        // Icon directory: a reserved zero, type 1 for an icon, and one image.
                        writer.Write((short)0); writer.Write((short)1); writer.Write((short)1);
                        // Each size field is a single byte, so any width or height of 256 or more,
                        // such as 300, is written as 0.
                        writer.Write((byte)(Width >= 256 ? 0 : Width)); writer.Write((byte)(Height >= 256 ? 0 : Height));
                        // No palette, a reserved byte, one plane and 32 bits per pixel.
                        writer.Write((byte)0); writer.Write((byte)0); writer.Write((short)1); writer.Write((short)32);
                        // The PNG data starts at 22, right after the 6-byte directory and the one
                        // 16-byte entry.
                        writer.Write(png.Length); writer.Write(6 + 16);
                        writer.Write(png);
                        writer.Flush();
                        return stream.ToArray();
                    }
                default:
                    // None, PNG and every other format fall back to an ordinary PNG with alpha.
                    return GetBinaryFile();
            }
        }

        public ImageFile(int _width, int _height)
        {
            // A blank image whose pixels are all zero (transparent black); Format stays Unknown.
            mImageInfo = new ImageInfo(_width, _height, 8, true);
            mPixels = new byte[mImageInfo.Rows * _width * 4];
        }

        static bool SigMatch(byte[] _header, byte [] _sig, int _offset = 0)
        {
            // Compares only as many bytes as the signature has, starting at _offset, so the header
            // must be at least that long.
            for (int i = _sig.Length, j = 0; j < i; ++j)
                if (_header[j + _offset] != _sig[j])
                    return false;
            return true;
        }

        void ReadPNG(Stream _baseStream)
        {
            PngReader lPNGReader;
            lPNGReader = new PngReader(_baseStream);
            // Unpacked mode gives each sample its own byte even at bit depths below 8, which the
            // greyscale scaling below relies on.
            lPNGReader.SetUnpackedMode(true);
            lPNGReader.ShouldCloseStream = false;
            ImageInfo lInfo = lPNGReader.ImgInfo;
            int lStride = lInfo.Cols * 4;
            bool lHasAlpha = lInfo.Alpha;
            int lOutIdx = 0;
            ChunksList lChunks = lPNGReader.GetChunksList();
            PngChunkPLTE lPlet = (PngChunkPLTE)lChunks.GetById1(PngChunkPLTE.ID);
            PngChunkTRNS lTrns = (PngChunkTRNS)lChunks.GetById1(PngChunkTRNS.ID);
            // tRNS alpha is used only for indexed images.
            int[] lPres = (null != lTrns && true == lInfo.Indexed) ? lTrns.GetPalletteAlpha() : null;
            // Zero when there is no palette, so every index falls back to black.
            int lPlets = null != lPlet ? lPlet.GetNentries() : 0;
            
            // Create output buffers.
            mImageInfo = new ImageInfo(lInfo.Cols, lInfo.Rows, 8, true);
            mPixels = new byte[lInfo.Rows * lStride];
            
            // Read scanlines and fill uncompressed pixel buffer.
            for (int lRow = 0; lRow < lInfo.Rows; ++lRow)
            {
                ImageLine lLine = lPNGReader.ReadRowByte(lRow);
                byte[] lScanline = lLine.ScanlineB;
                int lScanIdx = 0;
                for (int lCol = 0; lCol < lInfo.Cols; ++lCol)
                {
                    if (true == lInfo.Greyscale)
                    {
                        // Scales a sample to 0–255 by its bit depth, capped at 8 bits; at 2 bits,
                        // 1 becomes 85 and 3 becomes 255.
                        byte lG = (byte)((255.0 * lScanline[lScanIdx++]) / ((1 << Math.Min(lInfo.BitDepth, 8)) - 1));
                        mPixels[lOutIdx    ] = lG;
                        mPixels[lOutIdx + 1] = lG;
                        mPixels[lOutIdx + 2] = lG;
                        // Alpha comes from the next sample when the image has an alpha channel;
                        // otherwise the pixel is opaque.
                        mPixels[lOutIdx + 3] = (true == lHasAlpha ? lLine.ScanlineB[lScanIdx++] : (byte) 255);
                    }
                    else if (true == lInfo.Indexed)
                    {
                        byte lIndex = lScanline[lScanIdx++];
                        // A palette entry is packed with red in bits 16–23, green in bits 8–15 and
                        // blue in bits 0–7; an index past the palette gives black.
                        int lColour = (lIndex < lPlets ? lPlet.GetEntry(lIndex) : 0);
                        mPixels[lOutIdx + 2] = (byte)((lColour >> 16) & 0xFF);
                        mPixels[lOutIdx + 1] = (byte)((lColour >>  8) & 0xFF);
                        mPixels[lOutIdx    ] = (byte)((lColour >>  0) & 0xFF);
                        // Alpha comes from tRNS when that chunk covers the index; otherwise the
                        // pixel is opaque.
                        mPixels[lOutIdx + 3] = (null == lPres || lIndex >= lPres.Length ? (byte) 255 : (byte)(lPres[lIndex]));
                    }
                    else
                    {
                        // PNG's R G B order is stored reversed, as B G R.
                        mPixels[lOutIdx + 2] = lScanline[lScanIdx++];
                        mPixels[lOutIdx + 1] = lScanline[lScanIdx++];
                        mPixels[lOutIdx    ] = lScanline[lScanIdx++];
                        mPixels[lOutIdx + 3] = (true == lHasAlpha ? lLine.ScanlineB[lScanIdx++] : (byte) 255);
                    }
                    lOutIdx += 4;
                }
            }
            // The reader was told not to close the stream, so it stays open for the caller.
            lPNGReader.End();
        }

        /// <summary>The largest image of an icon file (its entries: width, height, 0 for 256, then where its data is): a PNG or a
        /// bitmap without its file header, whose height counts the mask below it too.</summary>
        void ReadICO(Stream _baseStream, long _position)
        {
            // The image count is at byte 4, and the 16-byte entries start at byte 6.
            var lReader = new BinaryReader(_baseStream, System.Text.Encoding.ASCII, true);
            _baseStream.Seek(_position + 4, SeekOrigin.Begin);
            int lCount = lReader.ReadInt16(), lLargest = -1;
            long lOffset = 0;
            for (int i = 0; i < lCount; ++i)
            {
                _baseStream.Seek(_position + 6 + i * 16, SeekOrigin.Begin);
                int lSize = lReader.ReadByte();
                // Skips from the width byte to the entry's 4-byte data offset at byte 12 of the
                // entry.
                _baseStream.Seek(11, SeekOrigin.Current);
                long lEntry = lReader.ReadInt32();
                // Entries are compared by width, with 0 counting as 256; with strict "greater",
                // the first of equally wide entries wins.
                if ((lSize == 0 ? 256 : lSize) > lLargest)
                {
                    lLargest = lSize == 0 ? 256 : lSize;
                    // The entry's offset is counted from the start of the icon, so the starting
                    // position is added to it.
                    lOffset = _position + lEntry;
                }
            }
            byte[] lHeader = new byte[8];
            _baseStream.Seek(lOffset, SeekOrigin.Begin);
            _baseStream.Read(lHeader, 0, 8);
            _baseStream.Seek(lOffset, SeekOrigin.Begin);
            // An entry is either a whole PNG file or a bitmap with no file header, read with its
            // pixels after the palette and its height halved.
            if (SigMatch(lHeader, PNG_ID_SIGNATURE))
                ReadPNG(_baseStream);
            else
                ReadDIB(lReader, lOffset, -1, true);
        }

        /// <summary>A bitmap's header and its uncompressed pixels (1, 4 or 8 bits through its palette, 24 bits B G R, 32 bits
        /// B G R A), rows bottom to top unless its height is negative, each padded to 4 bytes; _pixels: where they start
        /// (-1: after the palette).</summary>
        void ReadDIB(BinaryReader _reader, long _header, long _pixels, bool _icon)
        {
            _reader.BaseStream.Seek(_header, SeekOrigin.Begin);
            // An icon bitmap's stored height counts the mask below the image as well, so it is
            // halved; for example, a 32×32 icon stores 64.
            int lSize = _reader.ReadInt32(), lWidth = _reader.ReadInt32(), lHeight = _reader.ReadInt32() / (_icon ? 2 : 1);
            _reader.ReadInt16();
            int lBits = _reader.ReadInt16(), lCompression = _reader.ReadInt32();
            // Skips the image size and the two resolution fields to reach the count of palette
            // colours used.
            _reader.BaseStream.Seek(12, SeekOrigin.Current);
            int lColours = _reader.ReadInt32();
            mImageInfo = new ImageInfo(lWidth, Math.Abs(lHeight), 8, true);
            mPixels = new byte[Math.Abs(lHeight) * lWidth * 4];
            _reader.BaseStream.Seek(_header + lSize, SeekOrigin.Begin);
            // Palette entries take 4 bytes each (B, G, R, reserved), and a count of 0 means 2^bits
            // entries; 4 bits with 0 gives 16 entries, or 64 bytes. Bitmaps above 8 bits have no
            // palette here.
            byte[] lPalette = _reader.ReadBytes(lBits <= 8 ? (lColours == 0 ? 1 << lBits : lColours) * 4 : 0);
            // Compressed or 16-bit pixels are not read (the image keeps its size).
            if (lCompression != 0 && lCompression != 3 || lBits == 16)
                return;
            // For icons (-1) the pixels follow the palette; otherwise they start at the offset
            // from the file header.
            _reader.BaseStream.Seek(_pixels < 0 ? _header + lSize + lPalette.Length : _pixels, SeekOrigin.Begin);
            // Rows are padded to 32 bits: a width of 10 at 24 bits gives (240+31)/32*4 = 32 bytes,
            // and at 1 bit gives 4.
            int lStride = (lWidth * lBits + 31) / 32 * 4;
            for (int lRow = 0; lRow < Math.Abs(lHeight); ++lRow)
            {
                byte[] lLine = _reader.ReadBytes(lStride);
                // With a positive height the first stored row is the bottom one, so it lands in
                // the last output row.
                int lOutIdx = (lHeight < 0 ? lRow : Math.Abs(lHeight) - 1 - lRow) * lWidth * 4;
                // A row cut short at the end of the stream is skipped and stays zero.
                for (int lCol = 0; lCol < lWidth && lLine.Length == lStride; ++lCol, lOutIdx += 4)
                {
                    if (lBits <= 8)
                    {
                        // Pixels are taken from the high bits down. At 4 bits, column 2 is the
                        // high nibble of byte 1 (shift 4) and column 3 is the low nibble (shift
                        // 0).
                        int lIndex = (lLine[lCol * lBits / 8] >> (8 - lBits - lCol * lBits % 8)) & ((1 << lBits) - 1);
                        // Palette entries are already B G R, so they are copied straight in; an
                        // index past the palette takes the last entry.
                        Array.Copy(lPalette, Math.Min(lIndex * 4, lPalette.Length - 4), mPixels, lOutIdx, 3);
                        // Palette pixels are always opaque; an icon's mask is not read.
                        mPixels[lOutIdx + 3] = 255;
                    }
                    else
                    {
                        Array.Copy(lLine, lCol * lBits / 8, mPixels, lOutIdx, 3);
                        // At 32 bits the fourth byte of each pixel is its alpha; 24-bit pixels are
                        // opaque.
                        mPixels[lOutIdx + 3] = lBits == 32 ? lLine[lCol * 4 + 3] : (byte)255;
                    }
                }
            }
        }

        /// <summary>
        /// Returns 0 for any position outside the image, so the resize and export loops can sample
        /// without bounds checks.
        /// </summary>
        byte getpixel(int x, int y, int channel) {
            if (x >= 0 && y >= 0 && x < Width && y < Height) {
                return mPixels[y * 4 * Width + 4 * x + channel];
            }
            return 0;
        }

        public void SavePNG(string _filename)
        {
            // The file is opened with FileMode.Create and disposed once SavePNG(Stream) has
            // written it.
            using (FileStream lFileStream = FileIO.NewFileStream(_filename, FileMode.Create))
            {
                SavePNG(lFileStream);
            }
        }

        public void SavePNG(Stream _stream)
        {
            // mImageInfo always describes 8-bit RGBA, so the output always keeps an alpha channel.
            PngWriter lPNGWriter = new PngWriter(_stream, mImageInfo);
            lPNGWriter.ShouldCloseStream = false;
            int lStride = Width * 4;
            byte[] lTmp = new byte[lStride];
            for (int j = 0; j < Height; ++j)
            {
                int lIdx = 0;
                int lSrcIdx = j * lStride;
                for (int i = 0; i < Width; ++i)
                {
                    // Stored B G R A is swapped to PNG's R G B A order.
                    lTmp[lIdx + 2] = mPixels[lSrcIdx++];
                    lTmp[lIdx + 1] = mPixels[lSrcIdx++];
                    lTmp[lIdx    ] = mPixels[lSrcIdx++];
                    lTmp[lIdx + 3] = mPixels[lSrcIdx++];
                    lIdx += 4;
                }
                lPNGWriter.WriteRowByte(lTmp, j);
            }
            // The writer does not close the stream, so the caller still owns it.
            lPNGWriter.End();
        }

        public static ImageFile FromStream(Stream _stream)
        {
            return new ImageFile(_stream);
        }

        /// <summary>The image in the file (macros expanded); null when there is no such file or it holds no image this reads.</summary>
        public static ImageFile FromFilename(string _filename)
        {
            // The name is expanded before the existence check. A missing file gives null, and so
            // does a file whose leading bytes match no known format.
            string path = SolbeTec.Core.Utils.MacroExpansion.Expand(_filename);
            if (!File.Exists(path))
                return null;
            using (FileStream stream = File.OpenRead(path))
            {
                var image = new ImageFile(stream, path);
                return image.Format == ImageFormat.Unknown ? null : image;
            }
        }
    }
}
