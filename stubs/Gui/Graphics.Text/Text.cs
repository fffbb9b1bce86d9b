// Stands in for the renderer's shaped text (Graphics.Text.Text): a run of text in a face, size and colours. Headless the
// glyphs are not rasterised: a run is as wide as its characters at the face's fixed advance.
using SolbeTec.Core.Utils;
using SolbeTec.Graphics;

namespace Graphics.Text
{
    public class Text
    {
        /// <summary>Texts drawn together; headless, it only collects them.</summary>
        public class BatchState
        {
            public int Count { get; private set; }

            public void Add() => Count++;

            public void Reset() => Count = 0;

            public void End()
            {
            }
        }

        /// <summary>A positioned glyph of a run.</summary>
        public struct BakedGlyph
        {
            public char Character;
            public float X;
            public float XAdvance;
            public float Width;
            /// <summary>The index of the character the glyph shows.</summary>
            public uint Cluster;
        }

        public Text()
        {
        }

        /// <summary>A run of text shaped in a face and size, starting at the x offset within its line.</summary>
        public Text(string text, HbFontFace font, int size, Dpi dpi, float x = 0, bool ligatures = false)
        {
            String = text ?? string.Empty;
            Font = font;
            Size = size;
            Dpi = dpi;
            X = x;
            UseLigatures = ligatures;
        }

        /// <summary>The run's offset within its line.</summary>
        public float X { get; set; }
        public bool UseLigatures { get; set; }
        public string String { get; set; } = string.Empty;
        public HbFontFace Font { get; set; }
        public int Size { get; set; }
        public Dpi Dpi { get; set; }
        public Colour FgColor { get; set; }
        public Colour BgColor { get; set; }
        public bool StyleUnderline { get; set; }
        public bool StyleStrikethrough { get; set; }
        public bool IsWhitespace => string.IsNullOrWhiteSpace(String);

        public float Width => (Font ?? HbFontManager.DefaultFace).GetStringWidth(String, Size, Dpi);

        public IReadOnlyList<BakedGlyph> Glyphs
        {
            get
            {
                var advance = (Font ?? HbFontManager.DefaultFace).GetGlyphWidth(' ', Size, Dpi);
                return String.Select((c, i) => new BakedGlyph { Character = c, X = i * advance, XAdvance = advance, Width = advance, Cluster = (uint)i }).ToList();
            }
        }

        /// <summary>Draws this run at the position (nothing headless); returns its width.</summary>
        public float Draw(float x, float y, BatchState batchState = null)
        {
            batchState?.Add();
            return Width;
        }

        /// <summary>Draws the text (nothing headless); returns its width.</summary>
        public static float Draw(int x, int y, string text, HbFontFace font, int size, Dpi dpi, Colour colour, Colour backgroundColour = null, bool translationChanged = false, BatchState batchState = null)
        {
            batchState?.Add();
            return (font ?? HbFontManager.DefaultFace).GetStringWidth(text ?? string.Empty, size, dpi);
        }
    }
}
