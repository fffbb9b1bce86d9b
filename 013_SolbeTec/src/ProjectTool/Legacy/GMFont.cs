/*
 * Reads a bitmap font resource: metadata, a packed character range, per-glyph placement and
 * kerning, and an alpha-only texture expanded into a white RGBA image. The version decides the
 * layout: 810 stores an explicit glyph count, character codes and kerning, other versions store
 * 256 glyphs indexed by character, and 540 compresses the texture. GMGlyph and GMKerning are plain
 * holders filled in by the GMFont constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ProjectTool.Legacy
{
    /// <summary>
    /// One kerning pair for a glyph, unpacked by GMFont from a single stored integer.
    /// </summary>
    public class GMKerning
    {
        #region Properties
        public int Other { get; set; }
        public int Amount { get; set; }
        #endregion
    }

    public class GMGlyph
    {
        #region Properties
        public int X { get; set; }
        public int Y { get; set; }
        public int W { get; set; }
        public int H { get; set; }
        public int Shift { get; set; }
        public int Offset { get; set; }

        public List<GMKerning> Kerning { get; set; }
        public int Char { get; set; }
        #endregion

        #region Methods

        public GMGlyph(int _char, int _x, int _y, int _w, int _h, int _shift, int _offset, List<GMKerning> _kerning)
        {
            Char = _char;
            X = _x;
            Y = _y;
            W = _w;
            H = _h;
            Shift = _shift;
            Offset = _offset;
            Kerning = _kerning;
        }
        #endregion
    }

    public class GMFont : GMResource
    {
        #region Properties
        public string AssetName { get; private set; }
        public float Size { get; private set; }
        public bool Bold { get; private set; }
        public bool Italic { get; private set; }
        public int First { get; private set; }
        public int Last { get; private set; }
        public int CharSet { get; private set; }
        public int AntiAlias { get; private set; }

        public List<GMGlyph> Glyphs { get; private set; }
        public ImageFile Bitmap { get; private set; }
        #endregion
        #region Methods

        public GMFont(GMAssets _a, Stream _s) {
            // Read version for later
            int ver = StreamHelper.ReadInteger(_s);
            
            // Read font metadata
            Name = StreamHelper.ReadString(_s);
            // Stored as an integer and widened to float.
            Size = StreamHelper.ReadInteger(_s);
            Bold = StreamHelper.ReadBoolean(_s);
            Italic = StreamHelper.ReadBoolean(_s);
            
            // Read character range
            First = StreamHelper.ReadInteger(_s);
            Last = StreamHelper.ReadInteger(_s);
            // First packs three fields: bits 16 to 23 are the character set, bits 24 to 31 the
            // anti-alias level, and the low 16 bits the first character; e.g. 0x02030020 gives
            // CharSet 3, AntiAlias 2 and First 32. Last is kept as read.
            CharSet = (First >> 16) & 0xFF;
            AntiAlias = (First >> 24) & 0xFF;
            First = First & 0xFFFF;
            
            // Glyph count only exists for version 810
            int n = 256;
            if (ver == 810)
                n = StreamHelper.ReadInteger(_s);
            
            // Read glyph data
            Glyphs = new List<GMGlyph>();
            for (int i = 0; i < n; i++)
            {
                // Character is directly stored as an integer only for version 810, anything else can use the index directly
                int chr = i;
                if (ver == 810)
                    chr = StreamHelper.ReadInteger(_s);
                
                int texX = StreamHelper.ReadInteger(_s);
                int texY = StreamHelper.ReadInteger(_s);
                int glyphW = StreamHelper.ReadInteger(_s);
                int glyphH = StreamHelper.ReadInteger(_s);
                int shift = StreamHelper.ReadInteger(_s);
                int offset = StreamHelper.ReadInteger(_s);
                
                // Read kerning values only for version 810
                List<GMKerning> kerning = new List<GMKerning>();
                if (ver == 810)
                {
                    int kerningCount = StreamHelper.ReadInteger(_s);
                    for (int p = 0; p < kerningCount; p++)
                    {
                        int kd = StreamHelper.ReadInteger(_s);
                        GMKerning k = new GMKerning();
                        // The high 16 bits hold the other character and the low 16 bits a signed
                        // amount, sign-extended by the shift pair; e.g. 0x0041FFFE gives Other 65
                        // and Amount -2.
                        k.Other = kd >> 16;
                        k.Amount = (kd << 16) >> 16;
                        kerning.Add(k);
                    }
                }
                
                Glyphs.Add(new GMGlyph(chr, texX, texY, glyphW, glyphH, shift, offset, kerning));
            }
            
            // Texture and image data
            // compressed data only exists for version 540, otherwise it`s stored uncompressed
            int w = StreamHelper.ReadInteger(_s);
            int h = StreamHelper.ReadInteger(_s);
            byte[] data = null;
            if (ver == 540)
            {
                data = StreamHelper.ReadCompressedStream(_s);
            }
            else
            {
                data = StreamHelper.ReadStream(_s);
            }
            
            // Read the font texture
            try
            {
                // If data is null or holds fewer than w times h bytes, the indexing failure is
                // caught and only a message is printed, leaving Bitmap partly filled.
                Bitmap = new ImageFile(w, h);
                int p = 0;

                // Rows advance by Bitmap.Width * 4 bytes while p advances one byte per pixel, so
                // the source is one alpha byte per pixel in row-major order.
                for (int row = 0, rowp = 0; row < h; row ++, rowp += Bitmap.Width * 4)
                {
                    for (int column = 0, colp = rowp; column < w; column++, p++, colp += 4)
                    {
                        Bitmap.Pixels[colp + 0] = 255;
                        Bitmap.Pixels[colp + 1] = 255;
                        Bitmap.Pixels[colp + 2] = 255;
                        // Only the alpha channel is stored on file
                        Bitmap.Pixels[colp + 3] = data[p];
                    }
                }
            }
            catch(Exception)
            {
                Console.WriteLine("Error : loading error Font : {0} bitmap cannot be loaded width={1} height={2}", Name, w, h);
            }
        }
        #endregion
    }
}
