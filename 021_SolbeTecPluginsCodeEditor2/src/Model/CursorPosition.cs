using System;

namespace SolbeTec.Plugins.CodeEditor2.Model;

/// <summary>
/// Represents a specific position in a file
/// </summary>
/// <param name="Line">Zero-based line index of this position</param>
/// <param name="Column">Zero-based column index of this position, referring to the visual display column (ie. including
/// horizontal indentation)</param>
public record CursorPosition(int Line, int Column, Buffer.TextBuffer buffer)
{
    /// <summary>
    /// Character conversions are resolved against this buffer, so a position only has meaning for
    /// the document it was made for.
    /// </summary>
    private readonly Buffer.TextBuffer buffer = buffer;

    /// <summary>
    /// Zero-based line index of this position
    /// </summary>
    public int Line { get; set; } = Line;

    /// <summary>
    /// Zero-based column index of this position, referring to the visual display column (ie. including horizontal
    /// indentation)
    /// </summary>
    public int Column { get; set; } = Column;
    
    /// <summary>
    /// The zero-based character index of this position. This ignores horizontal indendation, and deals only with the
    /// true index of the character. <see cref="Column"/> must not be negative when setting this value.
    /// </summary>
    public int Character
    {
        // Line must be a valid index in buffer. Converting with a stale line after lines were
        // removed reads the wrong line or fails.
        get => buffer[Line].Visual.ColumnToCharacterIndex(Column);
        // Setting a character index rewrites Column through the current visual layout. A later
        // indentation change shifts which character that column points to.
        set => Column = buffer[Line].Visual.CharacterIndexToColumn(value);
    }

    public override string ToString() => $"{Line}:{Column}";
}

/// <summary>
/// Carries a position copied at raise time, so handlers see the values from when the event was
/// thrown.
/// </summary>
public sealed class CursorMovedArgs(int line, int column, eCursorMoveType cursorMoveType) : EventArgs
{
    public int Line { get; } = line;

    public int Column { get; } = column;

    public eCursorMoveType CursorMoveType { get; } = cursorMoveType;
}
