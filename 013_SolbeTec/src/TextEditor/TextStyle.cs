using SolbeTec.Core.Utils;
using FendaRen.Preferences;

namespace SolbeTec.TextEditor.Preferences
{
	/// <summary>
	/// A text style preference (no file declares it; written from its callers, the output and error windows' text
	/// settings): the text's colour, font name, font style, size and anti-aliasing (1: none). Kept in the preferences
	/// file as its properties.
	/// </summary>
	public class TextStyle
	{
		public Colour colour { get; set; }
		public string name { get; set; }
		public eFontStyle style { get; set; }
		public int size { get; set; }
		public int aa { get; set; }

		public TextStyle()
		{
		}

		public TextStyle(Colour _colour, string _name, eFontStyle _style, int _size, int _aa)
		{
			colour = _colour;
			name = _name;
			style = _style;
			size = _size;
			aa = _aa;
		}
	}

	/// <summary>
	/// The code editor's default colours and font (written from the callers): the output colour and code font the text
	/// styles start with, and the "use the default" values a style can hold instead.
	/// </summary>
	public static class CodeEditorColours
	{
		public static readonly Colour DefaultOutputColour = new Colour(0xFFBCBCBC);
		public const string DefaultCodeFont = "Source Code Pro";
		public const eFontStyle DefaultCodeFontStyle = eFontStyle.Regular;
		public const int DefaultCodeFontSize = 12;
		public const int DefaultCodeFontAA = 0;

		public static readonly Colour UseDefaultColour = null;
		public const string UseDefaultFont = "";
		public const eFontStyle UseDefaultStyle = eFontStyle.Regular;
		public const int UseDefaultSize = -1;
		public const int UseDefaultAA = -1;
	}
}

namespace FendaRen.Preferences
{
	/// <summary>A text style's font style.</summary>
	[System.Flags]
	public enum eFontStyle
	{
		Regular = 0,
		Bold = 1,
		Italic = 2,
	}
}
