using System.Collections.Generic;
using SolbeTec.Core.Utils;

namespace SolbeTec.Plugins.CodeEditor2.TextMate;

/// <summary>
/// One rule of a theme: the scope selector it styles ("comment", "string.quoted") and its style.
/// A null colour leaves the colour to the theme or a wider rule.
/// </summary>
public sealed class ThemeRule
{
    public string Name { get; set; }
    public string Scope { get; set; } = "";
    public IReadOnlyList<string> ParentScopes { get; set; } = [];
    public int Index { get; set; }
    public FontStyle FontStyle { get; set; } = FontStyle.Unset;
    public Colour Foreground { get; set; }
    public Colour Background { get; set; }

    public ThemeRule Copy() => new ThemeRule
    {
        Name = Name,
        Scope = Scope,
        ParentScopes = ParentScopes,
        Index = Index,
        FontStyle = FontStyle,
        Foreground = Foreground == null ? null : new Colour(Foreground),
        Background = Background == null ? null : new Colour(Background),
    };
}
