/*
 * Holds a colour as one 32-bit packed value, with red in the low byte, then green and blue, and
 * alpha in the top byte. Each channel can be read and written as an int byte or as a 0–1 float,
 * and both forms act on that same value. Constructors fill it from channels, another colour, a
 * packed number or a hex string. ToString writes it back as "#AABBGGRR" hex, which the string
 * constructor and the JSON converter read in again. Arithmetic operators and Lerp work on copies
 * through the float channels, and equality and hashing depend only on the packed value.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.ComponentModel;
namespace SolbeTec.Core.Utils
{
    [DataContract]
    [System.Text.Json.Serialization.JsonConverter(typeof(ColourJsonConverter))]
    public class Colour : ICloneable
    {
		/// <summary>
		/// Digit table for the hex parsers: a character's index in it is its digit value, which is
		/// why the parsers upper-case the text first.
		/// </summary>
		static string hex = "0123456789ABCDEF";
        [DataMember, DefaultValue(-1)]
        public UInt32 Value;

        /// <summary>
        /// Each named colour builds a new instance on every read, so changing a channel of the
        /// result never alters the colour other callers get.
        /// </summary>
        public static Colour Green { get { return new Colour(eColour.Green); } }
        public static Colour Blue { get { return new Colour(eColour.Blue); } }
        public static Colour Cyan { get { return new Colour(eColour.Cyan); } }
        public static Colour Purple { get { return new Colour(eColour.Purple); } }
        public static Colour LightBlue { get { return new Colour(eColour.LightBlue); } }
        public static Colour Orange { get { return new Colour(eColour.Orange); } }
        public static Colour Yellow { get { return new Colour(eColour.Yellow); } }
        /// <summary>
        /// All bits set makes every channel 255, so White is opaque; Transparent below is all zero,
        /// which is black with alpha 0.
        /// </summary>
        public static Colour White { get { return new Colour(UInt32.MaxValue); } }
        public static Colour Transparent { get { return new Colour(0u); } }
        public static Colour LightGray { get { return new Colour(eColour.LightGray); } }
        public static Colour Gray { get { return new Colour(eColour.Gray); } }
        public static Colour DarkGray { get { return new Colour(eColour.DarkGray); } }
        public static Colour Red { get { return new Colour(eColour.Red); } }
        public static Colour Black { get { return new Colour(eColour.Black); } }
        public static Colour DarkRed { get { return new Colour(eColour.DarkRed); } }
        public static Colour DarkGreen { get { return new Colour(eColour.DarkGreen); } }
        public static Colour DarkBlue { get { return new Colour(eColour.DarkBlue); } }
        public static Colour DarkCyan { get { return new Colour(eColour.DarkCyan); } }
        public static Colour DarkPurple { get { return new Colour(eColour.DarkPurple); } }
        public static Colour DarkYellow { get { return new Colour(eColour.DarkYellow); } }
        public static Colour NOALPHA_Red { get { return new Colour(eColour.NOALPHA_Red); } }
        public static Colour NOALPHA_Green { get { return new Colour(eColour.NOALPHA_Green); } }
        public static Colour NOALPHA_Blue { get { return new Colour(eColour.NOALPHA_Blue); } }
        public static Colour NOALPHA_Cyan { get { return new Colour(eColour.NOALPHA_Cyan); } }
        public static Colour NOALPHA_Purple { get { return new Colour(eColour.NOALPHA_Purple); } }
        public static Colour NOALPHA_Yellow { get { return new Colour(eColour.NOALPHA_Yellow); } }
        public static Colour NOALPHA_White { get { return new Colour(eColour.NOALPHA_White); } }
        public static Colour NOALPHA_LightGray { get { return new Colour(eColour.NOALPHA_LightGray); } }
        public static Colour NOALPHA_Gray { get { return new Colour(eColour.NOALPHA_Gray); } }
        public static Colour NOALPHA_DarkGray { get { return new Colour(eColour.NOALPHA_DarkGray); } }
        public static Colour NOALPHA_Black { get { return new Colour(eColour.NOALPHA_Black); } }
        public static Colour NOALPHA_DarkRed { get { return new Colour(eColour.NOALPHA_DarkRed); } }
        public static Colour NOALPHA_DarkGreen { get { return new Colour(eColour.NOALPHA_DarkGreen); } }
        public static Colour NOALPHA_DarkBlue { get { return new Colour(eColour.NOALPHA_DarkBlue); } }
        public static Colour NOALPHA_DarkCyan { get { return new Colour(eColour.NOALPHA_DarkCyan); } }
        public static Colour NOALPHA_DarkPurple { get { return new Colour(eColour.NOALPHA_DarkPurple); } }
        public static Colour NOALPHA_DarkYellow { get { return new Colour(eColour.NOALPHA_DarkYellow); } }
        public static Colour HALFALPHA_White { get { return new Colour(eColour.HALFALPHA_White); } }
        public static Colour SlateGrey { get { return new Colour(eColour.SlateGrey); } }

        /// <summary>
        /// The packed value without its alpha byte: channels red 0x12, green 0x34, blue 0x56 give
        /// 0x563412 whatever the alpha.
        /// </summary>
        public int NOALPHA_Value { get { return (blue << 16) + (green << 8) + (red); } }
        public int blue
        {
            get { return (int)(Value >> 16) & 0xff; }
            // Setters clear their own byte with a mask and OR the new one in, masking the input to
            // 8 bits first, so 256 stores 0 and the other channels are untouched.
            set { Value = ((Value & 0xff00ffff) | ((uint)((value << 16) & 0xff0000))); }
        }
        public int green
        {
            get { return (int)(Value >> 8) & 0xff; }
            set { Value = ((Value & 0xffff00ff) | ((uint)((value << 8) & 0xff00))); }
        }
        public int red
        {
            get { return (int)Value & 0xff; }
            set { Value = ((Value & 0xffffff00) | ((uint)(value & 0xff))); }
        }
        public int alpha
        {
            get { return (int)(Value >> 24) & 0xff; }
            set { Value = (Value & 0x00ffffff) | ((uint)((value << 24) & 0xff000000)); }
        }
        public float bluef
        {
            get { return (float)((Value >> 16) & 0xff) / 255; }
            // Float setters scale by 255 and truncate, so 0.5 stores 127; a product above 255
            // keeps only its low byte, which is why the add operators clamp to 0–1 before storing.
            set { Value = ((Value & 0xff00ffff) | (((uint)(value * 255) << 16) & 0xff0000)); }
        }
        public float greenf
        {
            get { return (float)((Value >> 8) & 0xff) / 255; }
            set { Value = ((Value & 0xffff00ff) | (((uint)(value * 255) << 8) & 0xff00)); }
        }
        public float redf
        {
            get { return (float)((Value) & 0xff) / 255; }
            set { Value = ((Value & 0xffffff00) | (((uint)(value * 255)) & 0xff)); }
        }
        public float alphaf
        {
            get { return (float)((Value >> 24) & 0xff) / 255; }
            set { Value = (Value & 0x00ffffff) | (((uint)(value * 255) << 24) & 0xff000000); }
        }

        /// <summary>
        /// Sets red, green and blue to 255 minus themselves; alpha is left as it was.
        /// </summary>
        public void Invert()
        {
            red = 255 - red;
            blue = 255 - blue;
            green = 255 - green;
        }


        public Colour(Colour _colour)
        {
            Value = _colour.Value;
        }
        /// <summary>
        /// Takes the packed value as is, so its byte order must match Value's layout.
        /// </summary>
        public Colour(uint _colour)
        {
            Value = _colour;
        }
        public Colour(eColour _colour)
        {
            Value = (uint)_colour;
        }
        /// <summary>
        /// Three channels give an opaque colour because alpha defaults to 255.
        /// </summary>
        public Colour(int _red, int _green, int _blue) : this(_red, _green, _blue, 255)
        {
        }

        public Colour(int _red, int _green, int _blue, int _alpha)
        {
            // Value starts at 0, so each setter only has to OR in its own byte.
            red = (byte)(_red & 0xff);
            green = (byte)(_green & 0xff);
            blue = (byte)(_blue & 0xff);
            alpha = (byte)(_alpha & 0xff);
        }
        public Colour(float _red, float _green, float _blue, float _alpha)
        {
            redf = _red;
            greenf = _green;
            bluef = _blue;
            alphaf = _alpha;
        }

        /// <summary>
        /// Reads text only if it has a '#' or '$' prefix or an X as its second character (such as
        /// "0x"), after upper-casing. Null, empty or unprefixed text leaves Value at 0.
        /// </summary>
        public Colour(String _colour_hex)
        {
            if (String.IsNullOrEmpty(_colour_hex))
            {
                Value = 0;
            }
            else
            {
                int iter = 1;
                _colour_hex = _colour_hex.ToUpper();
                if (_colour_hex[0] == '#' || _colour_hex[0] == '$' || (_colour_hex.Length > 2 && _colour_hex[1] == 'X'))
                {
                    if (_colour_hex.Length > 2 && _colour_hex[1] == 'X')
                    {
                        // With an X second character the digits start after both prefix
                        // characters; otherwise only the first character is skipped.
                        iter = 2;
                    }
                    UInt32 value = 0;
                    while (iter < _colour_hex.Length)
                    {
                        // Each digit shifts the total four bits left, so "#FF563412" packs to
                        // 0xFF563412; past eight digits only the last eight remain.
                        value = value << 4;
                        var val = (UInt32)hex.IndexOf(_colour_hex[iter++]);
                        value = value | val;
                    }

                    Value = value;
                }
            }
        }

        /// <summary>
        /// Same parsing as the string constructor, returning the value through _value; it reports
        /// false with 0 when the text is empty or has no recognised prefix.
        /// </summary>
        public static bool ValueFromString(String _colour_hex, out UInt32 _value)
        {
            if (!String.IsNullOrEmpty(_colour_hex))
            {
                int iter = 1;
                _colour_hex = _colour_hex.ToUpper();
                if (_colour_hex[0] == '#' || _colour_hex[0] == '$' || (_colour_hex.Length > 2 && _colour_hex[1] == 'X'))
                {
                    if (_colour_hex.Length > 2 && _colour_hex[1] == 'X')
                    {
                        iter = 2;
                    }
                    UInt32 value = 0;
                    while (iter < _colour_hex.Length)
                    {
                        value = value << 4;
                        var val = (UInt32)hex.IndexOf(_colour_hex[iter++]);
                        value = value | val;
                    }

                    _value = value;
                    return true;
                }
            }
            _value = 0;
            return false;
        }

        /// <summary>
        /// The copy gets the same packed value, so it compares equal but is a separate object.
        /// </summary>
        object ICloneable.Clone()
        {
            return new Colour(this);
        }

        /// <summary>
        /// Weighted sum of the float channels. The weights add up to 1, so the result stays within
        /// 0 to 1, and alpha is ignored.
        /// </summary>
        public float Luminance { get { return 0.299f * redf + 0.587f * greenf + 0.114f * bluef; } }




        /// <summary>
        /// Blends a into b through the float operators: Lerp(Transparent, White, 0.5f) gives 0 plus
        /// 127 per channel, 0x7F7F7F7F, because 1.0 × 0.5 × 255 truncates to 127.
        /// </summary>
        static public Colour Lerp(Colour a, Colour b, float f)
        {
            return a * (1.0f - f) + b * f;
        }

        /// <summary>
        /// Compares packed values, not references; two nulls are equal, and one null is unequal to
        /// any colour.
        /// </summary>
        public static bool operator ==(Colour _a, Colour _b)
        {
            if (_a is null && _b is null)
            {
                return true;
            }
            if (_a is null || _b is null)
            {
                return false;
            }

            if (_a.Value == _b.Value)
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Mirror of == for each case, so != always gives its opposite.
        /// </summary>
        public static bool operator !=(Colour _a, Colour _b)
        {
            if (_a is null && _b is null)
            {
                return false;
            }
            if (_a is null || _b is null)
            {
                return true;
            }

            if (_a.Value != _b.Value)
            {
                return true;
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Colour operator *(Colour _a, Colour _b)
        {
            Colour a = new Colour(_a.Value);
            a.redf *= _b.redf;
            a.greenf *= _b.greenf;
            a.bluef *= _b.bluef;
            a.alphaf *= _b.alphaf;
            return a;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Colour operator +(Colour _a, Colour _b)
        {
            Colour a = new Colour(_a.Value);
            a.redf = Math.Min(1, Math.Max(0, a.redf + _b.redf));
            a.greenf = Math.Min(1, Math.Max(0, a.greenf + _b.greenf));
            a.bluef = Math.Min(1, Math.Max(0, a.bluef + _b.bluef));
            a.alphaf = Math.Min(1, Math.Max(0, a.alphaf + _b.alphaf));
            return a;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Colour operator *(Colour _a, float _b)
        {
            Colour a = new Colour(_a.Value);
            a.redf *= _b;
            a.greenf *= _b;
            a.bluef *= _b;
            a.alphaf *= _b;
            return a;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Colour operator +(Colour _a, float _b)
        {
            // Adds the same amount to all four channels, alpha too, each clamped to 0–1.
            Colour a = new Colour(_a.Value);
            a.redf = Math.Min(1, Math.Max(0, a.redf + _b));
            a.greenf = Math.Min(1, Math.Max(0, a.greenf + _b));
            a.bluef = Math.Min(1, Math.Max(0, a.bluef + _b));
            a.alphaf = Math.Min(1, Math.Max(0, a.alphaf + _b));
            return a;
        }

        /// <summary>
        /// A non-Colour argument makes the cast throw, which is caught and reported as unequal. A
        /// null argument casts fine, and == then returns false.
        /// </summary>
        public override bool Equals(object o)
        {
            try
            {
                return (this == (Colour)o);
            }
            catch
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            // Uses the packed bits, so colours equal under == hash the same.
            return (int)Value;
        }

        /// <summary>
        /// Lets a hex string be assigned where a Colour is expected; an exception from the
        /// constructor yields null rather than propagating.
        /// </summary>
        public static implicit operator Colour(string _hexColor)
        {
            try
            {
                return new Colour(_hexColor);
            }
            catch
            {
                return null;
            }
        }

		/// <summary>
		/// Writes the channels as two-digit upper-case hex in the order alpha, blue, green, red.
		/// This matches Value's bytes from high to low, so the string constructor reads it back to
		/// the same value.
		/// </summary>
		public override string ToString ()
		{
			string strAlpha = String.Format("{0:X}", alpha);
			string strRed = String.Format("{0:X}", red);
			string strBlue = String.Format("{0:X}", blue);
			string strGreen = String.Format("{0:X}", green);
			// Single-digit results are zero-padded so every channel takes exactly two characters.
			if (strAlpha.Length == 1) {
				strAlpha = "0" + strAlpha;
			}
			if (strRed.Length == 1) {
				strRed = "0" + strRed;
			}
			if (strBlue.Length == 1) {
				strBlue = "0" + strBlue;
			}
			if (strGreen.Length == 1) {
				strGreen = "0" + strGreen;
			}
			return "#" + strAlpha + strBlue + strGreen + strRed;
		}
    }

    /// <summary>Keeps a colour (e.g. a text style's) in the preferences file as its text, which the colour's string constructor reads back.</summary>
    public class ColourJsonConverter : System.Text.Json.Serialization.JsonConverter<Colour>
    {
        /// <summary>
        /// Rebuilds the colour from the string token through the hex constructor; text that
        /// constructor does not recognise gives a colour of 0.
        /// </summary>
        public override Colour Read(ref System.Text.Json.Utf8JsonReader reader, Type typeToConvert, System.Text.Json.JsonSerializerOptions options) => new Colour(reader.GetString());

        /// <summary>
        /// Writes the "#AABBGGRR" form produced by ToString.
        /// </summary>
        public override void Write(System.Text.Json.Utf8JsonWriter writer, Colour value, System.Text.Json.JsonSerializerOptions options) => writer.WriteStringValue(value.ToString());
    }
}
