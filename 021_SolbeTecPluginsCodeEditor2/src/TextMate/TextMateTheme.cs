/*
 * Reads a .tmTheme property list into nested dictionaries and lists. The scopeless entry becomes
 * the editor colours and every other entry becomes a ThemeRule, and Save writes the same shape
 * back. GuiKeys, GetGuiColour and SetGuiColour tie each plist key to its colour property, and
 * load, copy, save and restore all go through them. originalColours is a snapshot of the editor
 * colours, taken after Load, after copying and after each Save. RestoreThemeColours puts that
 * snapshot back, undoing unsaved colour edits.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SolbeTec.Core.Utils;

namespace SolbeTec.Plugins.CodeEditor2.TextMate;

/// <summary>
/// A TextMate colour theme (a .tmTheme property list): the editor's colours and the rules that
/// style scopes. Match finds the style of a token's scope stack the TextMate way: the rule whose
/// selector matches the innermost scope wins, a longer selector over a shorter one, a later rule
/// over an earlier one; colours and font style not set by it come from the next matching rules.
/// </summary>
public sealed class TextMateTheme
{
    /// <summary>
    /// Plist keys of the editor colours, in the order Save writes them. Each key needs a case in
    /// both GetGuiColour and SetGuiColour, or it reads as null and is never set.
    /// </summary>
    private static readonly string[] GuiKeys =
    [
        "background", "foreground", "caret", "selection", "lineHighlight", "findHighlight",
        "gutter", "gutterForeground", "gutterDivider", "gutterDocumentDivider", "gutterToggleableRail"
    ];

    private Dictionary<string, Colour> originalColours = new();

    public string Name { get; set; }
    public string Uuid { get; private set; }
    public string FilePath { get; set; }
    public bool IsReadonly { get; set; }
    public List<ThemeRule> Rules { get; private set; } = new();

    public Colour Background { get; set; }
    public Colour Foreground { get; set; }
    public Colour Caret { get; set; }
    public Colour Selection { get; set; }
    public Colour LineHighlight { get; set; }
    public Colour MatchHighlight { get; set; }
    public Colour GutterBackground { get; set; }
    public Colour GutterForeground { get; set; }
    public Colour GutterDivider { get; set; }
    public Colour GutterDocumentDivider { get; set; }
    public Colour GutterToggleableRail { get; set; }

    /// <summary>
    /// Used only by Load, which fills the properties in its object initialiser.
    /// </summary>
    private TextMateTheme()
    {
    }

    /// <summary>A theme with no rules nor colours, read-only (when no theme file is found).</summary>
    internal TextMateTheme(string name)
    {
        Name = name;
        Uuid = Guid.NewGuid().ToString();
        IsReadonly = true;
    }

    /// <summary>A copy of another theme under a new uuid, to be saved as a user theme.</summary>
    public TextMateTheme(TextMateTheme other)
    {
        Name = other.Name;
        // The copy gets a fresh uuid, no FilePath and is not read-only, so its first Save writes a
        // new file in the user theme directory.
        Uuid = Guid.NewGuid().ToString();
        Rules = other.Rules.Select(r => r.Copy()).ToList();
        // Each colour goes into a new Colour object, so the copy's colour properties are separate
        // from the other theme's.
        foreach (var key in GuiKeys)
            SetGuiColour(key, other.GetGuiColour(key) is Colour c ? new Colour(c) : null);
        // The snapshot is taken after copying, so RestoreThemeColours returns to the copied
        // colours.
        originalColours = GuiKeys.ToDictionary(k => k, GetGuiColour);
    }

    public StyleAttributes Match(IReadOnlyList<string> scopes)
    {
        // Null and Unset mean not chosen yet. Each value is taken from the first rule, in match
        // order, that sets it, and is never changed after that.
        Colour foreground = null, background = null;
        FontStyle fontStyle = FontStyle.Unset;
        if (scopes != null)
        {
            // Innermost scope first; within a scope the most specific rule first.
            for (int depth = scopes.Count - 1; depth >= 0; depth--)
            {
                var scope = scopes[depth];
                // At each depth the rules are paired with their index, scored by MatchLength,
                // filtered to matches and sorted by longest selector, then later rule on ties.
                // Example: scopes [source.cs, string.quoted.double], with rule 0 'string' red
                // foreground, rule 1 'string.quoted' italic and rule 2 'source' black background.
                // Depth 1 visits rule 1 (length 13, italic), then rule 0 (length 6, red). Depth 0
                // visits rule 2 (black). The result is red on black, italic.
                foreach (var rule in Rules.Select((r, i) => (r, i))
                             .Select(x => (x.r, x.i, length: MatchLength(x.r.Scope, scope)))
                             .Where(x => x.length > 0)
                             .OrderByDescending(x => x.length).ThenByDescending(x => x.i)
                             .Select(x => x.r))
                {
                    foreground ??= rule.Foreground;
                    background ??= rule.Background;
                    // A rule whose fontStyle was an empty string holds None, not Unset. It
                    // therefore fixes the style as plain, and later rules cannot add to it.
                    if (fontStyle == FontStyle.Unset)
                        fontStyle = rule.FontStyle;
                }
            }
        }
        return new StyleAttributes(foreground, background, fontStyle);
    }

    /// <summary>
    /// The length of the longest selector of the rule ("a, b" lists several) that is the scope or a
    /// dot-prefix of it; 0 when none matches. A selector with spaces names parent scopes: only its last part is
    /// matched here.
    /// </summary>
    private static int MatchLength(string ruleScope, string scope)
    {
        int best = 0;
        // A null scope gives no selectors and so a length of 0.
        foreach (var part in (ruleScope ?? "").Split(','))
        {
            // Only the last space-separated part counts, so 'meta.tag string' matches just as
            // 'string' would.
            var selector = part.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries).LastOrDefault();
            if (string.IsNullOrEmpty(selector))
                continue;
            // An ordinal dot-prefix match: 'string' matches 'string.quoted' but not 'stringy'.
            if (scope == selector || scope.StartsWith(selector + ".", StringComparison.Ordinal))
                best = Math.Max(best, selector.Length);
        }
        return best;
    }

    /// <summary>Puts the editor colours back to the ones read from the file.</summary>
    public void RestoreThemeColours()
    {
        // A theme built from only a name has an empty snapshot, so restoring it sets every colour
        // to null.
        foreach (var key in GuiKeys)
            SetGuiColour(key, originalColours.GetValueOrDefault(key));
    }

    /// <summary>
    /// Two keys map to differently named properties: 'findHighlight' to MatchHighlight and 'gutter'
    /// to GutterBackground.
    /// </summary>
    private Colour GetGuiColour(string key) => key switch
    {
        "background" => Background,
        "foreground" => Foreground,
        "caret" => Caret,
        "selection" => Selection,
        "lineHighlight" => LineHighlight,
        "findHighlight" => MatchHighlight,
        "gutter" => GutterBackground,
        "gutterForeground" => GutterForeground,
        "gutterDivider" => GutterDivider,
        "gutterDocumentDivider" => GutterDocumentDivider,
        "gutterToggleableRail" => GutterToggleableRail,
        _ => null,
    };

    private void SetGuiColour(string key, Colour value)
    {
        // Unknown keys are ignored.
        switch (key)
        {
            case "background": Background = value; break;
            case "foreground": Foreground = value; break;
            case "caret": Caret = value; break;
            case "selection": Selection = value; break;
            case "lineHighlight": LineHighlight = value; break;
            case "findHighlight": MatchHighlight = value; break;
            case "gutter": GutterBackground = value; break;
            case "gutterForeground": GutterForeground = value; break;
            case "gutterDivider": GutterDivider = value; break;
            case "gutterDocumentDivider": GutterDocumentDivider = value; break;
            case "gutterToggleableRail": GutterToggleableRail = value; break;
        }
    }

    // ===========================================================================
    // .tmTheme files (property lists)
    // ===========================================================================

    public static TextMateTheme Load(string path)
    {
        // The root's first child element must read as a dict, or InvalidDataException is thrown. A
        // missing or ill-formed file throws from XDocument.Load.
        var root = ReadPlist(XDocument.Load(path).Root?.Elements().FirstOrDefault()) as Dictionary<string, object>
                   ?? throw new InvalidDataException($"'{path}' holds no theme");
        // Without a name the file name is used. Without a uuid a new one is made on every load.
        var theme = new TextMateTheme
        {
            Name = root.GetValueOrDefault("name") as string ?? Path.GetFileNameWithoutExtension(path),
            Uuid = root.GetValueOrDefault("uuid") as string ?? Guid.NewGuid().ToString(),
            FilePath = path,
        };

        int index = 0;
        // A missing settings array gives no rules, and entries that are not dicts are skipped.
        foreach (var entry in (root.GetValueOrDefault("settings") as List<object> ?? new()).OfType<Dictionary<string, object>>())
        {
            var settings = entry.GetValueOrDefault("settings") as Dictionary<string, object> ?? new();
            // Every GUI key is set from such an entry, absent ones to null. With several scopeless
            // entries, the last one alone decides the colours.
            if (!entry.ContainsKey("scope"))
            {
                // The entry without a scope holds the editor colours.
                foreach (var key in GuiKeys)
                    theme.SetGuiColour(key, ParseColour(settings.GetValueOrDefault(key) as string));
                continue;
            }

            // A scope whose value is not a string becomes empty, and MatchLength never matches an
            // empty scope. Index counts rules only, starting at 0, and skips the colour entry.
            theme.Rules.Add(new ThemeRule
            {
                Name = entry.GetValueOrDefault("name") as string,
                Scope = entry["scope"] as string ?? "",
                Index = index++,
                Foreground = ParseColour(settings.GetValueOrDefault("foreground") as string),
                Background = ParseColour(settings.GetValueOrDefault("background") as string),
                FontStyle = ParseFontStyle(settings.GetValueOrDefault("fontStyle") as string),
            });
        }
        theme.originalColours = GuiKeys.ToDictionary(k => k, theme.GetGuiColour);
        return theme;
    }

    /// <summary>Writes the theme to its file (a user theme file named after the theme when it has none).</summary>
    public void Save()
    {
        // Checked before any file or directory is touched.
        if (IsReadonly)
            throw new InvalidOperationException($"The theme '{Name}' is read-only");

        // The chosen path is kept, so later saves overwrite the same file. For example, a theme
        // named 'Dark/Blue' becomes 'Dark_Blue.tmTheme'.
        FilePath ??= Path.Combine(TextMateThemeManager.UserThemeDirectory, SafeFileName(Name) + ".tmTheme");
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath));

        // Null colours are left out, so they load back as null.
        var gui = new XElement("dict");
        foreach (var key in GuiKeys)
        {
            if (GetGuiColour(key) is Colour c)
                gui.Add(new XElement("key", key), new XElement("string", FormatColour(c)));
        }

        // The colours go first, as an entry without a scope key, which is how Load tells them
        // apart from rules.
        var settings = new XElement("array", new XElement("dict", new XElement("key", "settings"), gui));
        foreach (var rule in Rules)
        {
            var style = new XElement("dict");
            if (rule.Foreground != null)
                style.Add(new XElement("key", "foreground"), new XElement("string", FormatColour(rule.Foreground)));
            if (rule.Background != null)
                style.Add(new XElement("key", "background"), new XElement("string", FormatColour(rule.Background)));
            if (rule.FontStyle != FontStyle.Unset)
                style.Add(new XElement("key", "fontStyle"), new XElement("string", FormatFontStyle(rule.FontStyle)));

            var entry = new XElement("dict");
            if (rule.Name != null)
                entry.Add(new XElement("key", "name"), new XElement("string", rule.Name));
            // The scope key is always written, even when empty, so the entry reloads as a rule.
            entry.Add(new XElement("key", "scope"), new XElement("string", rule.Scope ?? ""), new XElement("key", "settings"), style);
            settings.Add(entry);
        }

        // A plist root holding one dict, which is the shape Load reads back through the root's
        // first child.
        var doc = new XDocument(new XElement("plist", new XAttribute("version", "1.0"),
            new XElement("dict",
                new XElement("key", "name"), new XElement("string", Name),
                new XElement("key", "uuid"), new XElement("string", Uuid),
                new XElement("key", "settings"), settings)));
        doc.Save(FilePath);
        // The saved colours become the ones RestoreThemeColours returns to.
        originalColours = GuiKeys.ToDictionary(k => k, GetGuiColour);
    }

    private static string SafeFileName(string name) => string.Concat(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));

    private static object ReadPlist(XElement element)
    {
        // A dict pairs each key element with the next non-key element. A key followed by another
        // key is dropped, a value with no key before it is skipped, and a repeated key keeps its
        // last value.
        switch (element?.Name.LocalName)
        {
            case "dict":
                var dict = new Dictionary<string, object>();
                string key = null;
                foreach (var child in element.Elements())
                {
                    if (child.Name.LocalName == "key")
                        key = child.Value;
                    else if (key != null)
                    {
                        dict[key] = ReadPlist(child);
                        key = null;
                    }
                }
                return dict;
            case "array":
                return element.Elements().Select(ReadPlist).ToList();
            case null:
                return null;
            default:
                // Any other element, such as string or integer, becomes its text.
                return element.Value;
        }
    }

    /// <summary>"#RGB", "#RRGGBB" or "#RRGGBBAA" (the file form); null for anything else.</summary>
    internal static Colour ParseColour(string text)
    {
        // '#abc' doubles each digit to 'aabbcc', giving 170, 187, 204 with alpha 255, and
        // '#11223380' gives alpha 128. Text without a leading '#', or with non-hex digits, gives
        // null.
        if (string.IsNullOrEmpty(text) || text[0] != '#')
            return null;
        var hex = text[1..];
        if (hex.Length == 3)
            hex = string.Concat(hex.Select(c => $"{c}{c}"));
        if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out _))
            return null;
        int Byte(int at) => int.Parse(hex.Substring(at, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        return new Colour(Byte(0), Byte(2), Byte(4), hex.Length == 8 ? Byte(6) : 255);
    }

    /// <summary>
    /// Alpha 255 is written as six upper-case digits and any other alpha as eight, so '#abc' saves
    /// as '#AABBCC'.
    /// </summary>
    internal static string FormatColour(Colour c) => c.alpha == 255 ? $"#{c.red:X2}{c.green:X2}{c.blue:X2}" : $"#{c.red:X2}{c.green:X2}{c.blue:X2}{c.alpha:X2}";

    private static FontStyle ParseFontStyle(string text)
    {
        // Null means the rule sets no style, while an empty string gives None. Unknown words add
        // nothing, so 'bold wavy' gives Bold.
        if (text == null)
            return FontStyle.Unset;
        var style = FontStyle.None;
        foreach (var part in text.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            style |= part switch
            {
                "bold" => FontStyle.Bold,
                "italic" => FontStyle.Italic,
                "underline" => FontStyle.Underline,
                "strikethrough" => FontStyle.Strikethrough,
                _ => FontStyle.None,
            };
        }
        return style;
    }

    private static string FormatFontStyle(FontStyle style)
    {
        var parts = new List<string>();
        if ((style & FontStyle.Bold) != 0) parts.Add("bold");
        if ((style & FontStyle.Italic) != 0) parts.Add("italic");
        if ((style & FontStyle.Underline) != 0) parts.Add("underline");
        if ((style & FontStyle.Strikethrough) != 0) parts.Add("strikethrough");
        // None gives an empty string. Save still writes it, skipping only Unset, and
        // ParseFontStyle reads it back as None.
        return string.Join(" ", parts);
    }
}
