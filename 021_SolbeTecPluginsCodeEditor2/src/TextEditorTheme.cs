/*
 * Holds the code editor's font and TextMate theme choice as preferences, and turns a scope path
 * into colours, a font face and a style. The TextMate theme is looked up by name on first use and
 * cached. Three things clear the cache and raise OnThemeInvalidated so listeners can react: a new
 * theme name, a preference change under the theme namespace, or a theme refresh.
 * LoadFromPreferences fetches the stored instance and wires those change handlers. Register adds
 * the type to the preferences manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpFont;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Plugins.CodeEditor2.TextMate;

namespace SolbeTec.Plugins.CodeEditor2
{
    public class TextEditorTheme
    {
        public const string ThemeNamespace = "cloud.Code Editor 2.Theme";

        [Prefs("cloud.Code Editor 2.Theme.font", 1, "Font", "codeeditor_font", ePrefType.font)]
        public FontFaceInfo Font { get; set; }

        private string themeName;

        [Prefs("cloud.Code Editor 2.Theme.themeName", 4, "Theme", "codeeditor_theme", ePrefType.Theme)]
        public string ThemeName
        {
            get => themeName;
            set
            {
                if (themeName == value) {
                    return;
                }
                themeName = value;
                InvalidateCache();
            }
        }

        /// <summary>
        /// A name that matches no theme falls back to the default theme. Either result stays cached
        /// until InvalidateCache clears the field.
        /// </summary>
        public TextMate.TextMateTheme TmTheme => tmTheme ?? (tmTheme = TextMate.TextMateThemeManager.GetThemeViaName(ThemeName) ?? TextMate.TextMateThemeManager.Default);


        private TextMate.TextMateTheme tmTheme;
        public WeakEventStruct<Action> OnThemeInvalidated = new WeakEventStruct<Action>();

        public TextEditorTheme()
        {
            // Defaults are the platform monospace font with ligatures off and the default theme's
            // name. Setting ThemeName here also runs InvalidateCache.
            global::Graphics.Text.HbFontManager.ResolvePlatformSpecificMonospaceFont(out string face, out int size);
            this.Font = new FontFaceInfo
            {
                Face = face,
                Size = size,
                UseLigatures = false
            };

            this.ThemeName = TextMate.TextMateThemeManager.Default.Name;
        }

        /// <summary>
        /// Only the bold and italic bits become font flags; the full style is still returned in
        /// fontStyle. The font search tries the styled face, then the plain face, then the default
        /// face. Foreground falls back to the theme's foreground, while background is passed
        /// through as matched.
        /// </summary>
        public void MatchRule(IReadOnlyList<string> path, out Colour fgColor, out Colour bgColor, out global::Graphics.Text.HbFontFace font, out FontStyle fontStyle)
        {
            StyleAttributes style = TmTheme.Match(path);

            SharpFont.StyleFlags fontStyleFlags = 0;
            // An unset style adds no flags, so the plain face is requested.
            if (style.FontStyle != FontStyle.Unset)
            {
                if ((style.FontStyle & FontStyle.Bold) != 0)
                {
                    fontStyleFlags |= SharpFont.StyleFlags.Bold;
                }

                if ((style.FontStyle & FontStyle.Italic) != 0)
                {
                    fontStyleFlags |= SharpFont.StyleFlags.Italic;
                }
            }

            font = global::Graphics.Text.HbFontManager.GetFont(Font.Face, fontStyleFlags);
            if (font == null)
            {
                font = global::Graphics.Text.HbFontManager.GetFont(Font.Face);
            }
            if (font == null)
            {
                font = global::Graphics.Text.HbFontManager.DefaultFace;
            }
            fontStyle = style.FontStyle;
            fgColor = style.Foreground ?? TmTheme.Foreground;
            bgColor = style.Background;
        }

        public void InvalidateCache()
        {
            tmTheme = null;
            OnThemeInvalidated.Throw();
        }

        internal void PreferencesManager_OnChange(List<string> changed)
        {
            // Font values are copied into the existing FontFaceInfo rather than replacing it.
            // InvalidateCache is called explicitly because the ThemeName setter skips it when the
            // name is unchanged, and a font-only change would otherwise raise no event.
            if (changed.Any(str => str.StartsWith(ThemeNamespace)))
            {
                var loaded = PreferencesManager.Get<TextEditorTheme>();
                Font.Face = loaded.Font.Face;
                Font.Size = loaded.Font.Size;
                Font.UseLigatures = loaded.Font.UseLigatures;
                ThemeName = loaded.ThemeName;
                InvalidateCache();
            }
        }

        public static TextEditorTheme LoadFromPreferences()
        {
            var t = PreferencesManager.Get<TextEditorTheme>();
            // Handlers are attached on each call, so calling this twice subscribes the new
            // instance twice over.
            PreferencesManager.OnChange.DoEveryTime(t.PreferencesManager_OnChange);
            TextMateThemeManager.OnThemesRefreshed.DoEveryTime(t.InvalidateCache);
            return t;
        }

        public static void Register()
        {
            Core.Utils.Preferences.PreferencesManager.Register(typeof(TextEditorTheme));
        }
    }
}
