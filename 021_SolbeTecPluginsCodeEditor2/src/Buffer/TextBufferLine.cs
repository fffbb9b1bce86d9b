#nullable enable

using System;
using System.Diagnostics;

using SolbeTec.Plugins.CodeEditor2.GUI;
using SolbeTec.Plugins.CodeEditor2.TextMate;


namespace SolbeTec.Plugins.CodeEditor2.Buffer;

/// <summary>
/// Represents a single line of text in a <see cref="TextBuffer"/>.
/// </summary>

[DebuggerDisplay("{Text}")]
public sealed class TextBufferLine
{
    /// <summary>
    /// Optional; the cached visual is rebuilt when the DPI differs from the panel's, and a null
    /// panel gives a null DPI to compare against.
    /// </summary>
    public TextEditorPanel? Panel { get; set; }

    /// <summary>
    /// Both caches are null-forgiven: the visual is reset to null whenever it goes stale, and the
    /// getter rebuilds it on demand.
    /// </summary>
    TmTokenLine fullTokens = null!;
    VisualLine visual = null!;

    /// <param name="text">An immutable string representing the text on this line in the buffer. Cannot be <see langword="null"/>.</param>
    public TextBufferLine(string text, TextEditorPanel? panel)
    {
        Panel = panel;
        Text = text ?? throw new ArgumentNullException(nameof(text));
        visual = VisualLine.Empty;
    }

    /// <summary>
    /// An immutable string representing the text on this line in the buffer.
    /// </summary>
    public string Text { get; private set; }

    /// <summary>
    /// The length of this line.
    /// </summary>
    public int Length => Text.Length;

    /// <summary>
    /// The vertical offset of this line from the start of the rendering buffer, in pixels.
    /// </summary>
    public int VerticalOffset { get; set; }

    /// <summary>
    /// Setting new tokens drops the cached visual so the next read re-renders with them.
    /// </summary>
    public TmTokenLine FullTokens
    {
        get => fullTokens;
        set
        {
            fullTokens = value;
            visual = null!;
        }
    }

    public TmTokenLine? SmTokens { get; set; }

    /// <summary>
    /// Rebuilds lazily when invalidated, when the global zoom has changed by more than
    /// float.Epsilon, or when the panel DPI no longer matches.
    /// </summary>
    public VisualLine Visual
    {
        get
        {
            VisualLine visual = this.visual;

            if (visual is null
                || Math.Abs(visual.ZoomFactor - TextEditorPanel.ZoomFactor) > float.Epsilon
                || visual.Dpi != Panel?.Dpi)
            {
                // Missing or empty tokens fall back to TmTokenLine.Empty so the VisualLine is
                // never built from null.
                var tokens = fullTokens is null || fullTokens.Count == 0
                    ? TmTokenLine.Empty
                    : fullTokens;

                visual = new VisualLine(this, tokens);
                this.visual = visual;
            }

            return visual;
        }
    }

    /// <summary>
    /// Returns the removed text so the caller can record it for undo; out-of-range arguments throw
    /// from Substring.
    /// </summary>
    internal string Delete(int _pos, int _length)
    {
        var result = Text.Substring(_pos, _length);

        Text = Text.Remove(_pos, _length);
        visual = null!;

        return result;
    }

    internal void Insert(int _pos, string _text)
    {
        // Inserting past the end pads with spaces first, e.g. length 3 and position 6 appends
        // three spaces and then inserts at column 6.
        if (Text.Length < _pos)
        {
            Text = Text.Insert(Text.Length, new string(' ', _pos - Text.Length));
        }

        Text = Text.Insert(_pos, _text);
        visual = null!;
    }

    /// <summary>
    /// The current line keeps the text before the position and the tail moves to the new line; at
    /// or past the end the new line is empty and this line is unchanged.
    /// </summary>
    internal TextBufferLine Split(int _pos)
    {
        if (_pos >= Length)
        {
            return new TextBufferLine("", Panel);
        }
        else
        {
            var result = Text.Substring(_pos, Text.Length - _pos);
            Text = Text.Remove(_pos);
            visual = null!;

            return new TextBufferLine(result, Panel);
        }
    }

     public void RefreshVisual() => visual = null!;
}
