using SolbeTec.Core.Utils;

namespace SolbeTec.Plugins.CodeEditor2.TextMate;

/// <summary>The style a theme gives a scope stack; a null colour was set by no rule.</summary>
public sealed record StyleAttributes(Colour Foreground, Colour Background, FontStyle FontStyle);
