using Graphics.Text;
using SolbeTec.Plugins.CodeEditor2.Buffer;
using SolbeTec.Plugins.CodeEditor2.TextMate;

namespace SolbeTec.Plugins.CodeEditor2.GUI;

/// <summary>
/// Represents a span of text that should be printed with some predetermined colour.
/// </summary>
/// <param name="span">Text position information.</param>
/// <param name="rule">Scope string.</param>
[System.Diagnostics.DebuggerDisplay("{Span.Start} -> {Span.End} - {Rule}")]
public sealed class ColourSpan(Span span, string rule)
{
	public ColourSpan(int _start, int _length, string rule)
		: this(new(_start, _length, 0), rule)
	{ }

	/// <summary>
	/// Built from start and length, with 0 for Span's third argument.
	/// </summary>
	public Span Span { get; } = span;
	public string Rule { get; } = rule;
}
