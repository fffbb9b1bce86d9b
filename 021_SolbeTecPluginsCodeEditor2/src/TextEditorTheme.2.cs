/*
 * Holds the code editor's font and TextMate theme preferences and resolves a token's scope path
 * into colours, a font face and a font style. The theme object is looked up by name on first use
 * and cached until InvalidateCache clears it and raises OnThemeInvalidated. A change of theme
 * name, a matching preference change or a theme refresh all lead to that call. LoadFromPreferences
 * returns the stored instance already subscribed to those events.
 */
using CorePlugins.Attributes;
using GMLParserLibrary.Utils;
using Graphics.Text;
using SharpFont;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Plugins.CodeEditor2.GUI;
using SolbeTec.Plugins.CodeEditor2.TextMate;

namespace SolbeTec.Plugins.CodeEditor2;

public class TextEditorTheme
{
	public const string ThemeNamespace = "cloud.Code Editor 2.Theme";

	[Prefs(ThemeNamespace + ".font", 1, "Font", "codeeditor_font", ePrefType.FONT)]
	public FontFaceInfo Font { get; set; }

	[Prefs(ThemeNamespace + ".themeName", 4, "Theme", "codeeditor_theme", ePrefType.STRING_OPTIONS)]
	public string ThemeName
	{
		get { return themeName; }
		set
		{
			// An unchanged name returns early, so listeners are not told of a change that did not
			// happen.
			if (themeName == value) return;
			themeName = value;
			InvalidateCache();
		}
	}
	/// <summary>
	/// An unknown name falls back to the default theme. The result stays cached until tmTheme is
	/// cleared.
	/// </summary>
	public TextMateTheme TmTheme => tmTheme ??= TextMateThemeManager.GetThemeViaName(ThemeName) ?? TextMateThemeManager.Default;

	public WeakEventStruct<Action> OnThemeInvalidated = new WeakEventStruct<Action>();

	private string themeName;
	private TextMateTheme tmTheme;


	public TextEditorTheme()
	{
		HbFontManager.ResolvePlatformSpecificMonospaceFont(out string monoFace, out int monoSize);
		Font = new FontFaceInfo { Face = monoFace, Size = monoSize, UseLigatures = false };
		ThemeName = TextMateThemeManager.Default.Name;
	}

	public void MatchRule(
		IReadOnlyList<string> path,
		out Colour fgColor,
		out Colour bgColor,
		out HbFontFace font,
		out FontStyle fontStyle)
	{
		StyleAttributes attributes = TmTheme.Match(path);
		// Only the bold and italic bits become font flags. The full style still goes out in
		// fontStyle.
		StyleFlags styleFlags = 0;
		if (attributes.FontStyle != FontStyle.Unset)
		{
			if ((attributes.FontStyle & FontStyle.Bold) != 0) styleFlags |= StyleFlags.Bold;
			if ((attributes.FontStyle & FontStyle.Italic) != 0) styleFlags |= StyleFlags.Italic;
		}

		// Falls back from the styled face to the plain face of the same name, then to the default
		// face.
		font = HbFontManager.GetFont(Font.Face, styleFlags);
		font ??= HbFontManager.GetFont(Font.Face, 0);
		font ??= HbFontManager.DefaultFace;

		fontStyle = attributes.FontStyle;
		// A rule with no foreground takes the theme's foreground. Its background passes through as
		// given.
		fgColor = attributes.Foreground ?? TmTheme.Foreground;
		bgColor = attributes.Background;
	}

	public void InvalidateCache()
	{
		tmTheme = null;
		OnThemeInvalidated.Throw();
	}

	internal void PreferencesManager_OnChange(List<string> changed)
	{
		if (changed.Any(str => str.StartsWith(ThemeNamespace)))
		{
			TextEditorTheme theme = PreferencesManager.Get<TextEditorTheme>();
			// Copies the values into the existing Font object instead of replacing it.
			Font.Face = theme.Font.Face;
			Font.Size = theme.Font.Size;
			Font.UseLigatures = theme.Font.UseLigatures;
			ThemeName = theme.ThemeName;

			// Always called, because font changes do not go through the ThemeName setter. When the
			// name also changed, the event fires twice.
			InvalidateCache();
		}
	}

	public static TextEditorTheme LoadFromPreferences()
	{
		TextEditorTheme theme = PreferencesManager.Get<TextEditorTheme>();

		// DoEveryTime keeps both handlers subscribed for every later event.
		PreferencesManager.OnChange.DoEveryTime(theme.PreferencesManager_OnChange);
		TextMateThemeManager.OnThemesRefreshed.DoEveryTime(theme.InvalidateCache);

		return theme;
	}

	public static void Register()
	{
		PreferencesManager.Register(typeof(TextEditorTheme));
	}
}
