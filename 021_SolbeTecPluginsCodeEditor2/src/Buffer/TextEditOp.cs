/*
 * Records reversible buffer edits for undo and redo. Each operation stores where an insertion, a
 * line insertion or a line split happened. Through Execute it either reapplies that edit or
 * reverses it against a TextBuffer. The inverse flag turns a record of an insertion into a record
 * of a deletion, so one class covers both directions. TextEditStack calls Execute with true when
 * redoing and false when undoing. GetStartPos and GetEndPos report the affected span in the
 * direction the operation ran.
 */
using System.Collections.Generic;


namespace SolbeTec.Plugins.CodeEditor2.Buffer;

public abstract class TextEditOp
{
    protected int m_line;
    /// <summary>
    /// When true, the operation recorded a removal, so the insert and delete paths of Execute are
    /// swapped and the start and end positions trade places.
    /// </summary>
    protected bool m_bInverse;

    public int Line => m_line;
    public bool Inverse => m_bInverse;

    public abstract TextPos GetEndPos();

    public abstract TextPos GetStartPos();

    public abstract void Execute(TextBuffer _buffer, bool _bRedo);

    public TextEditOp(int _line, bool _bInverse)
    {
        m_line = _line;
        m_bInverse = _bInverse;
    }
}

public class TextInsertOp : TextEditOp
{
    public int StartColumn { get; }
    public int EndLine { get; }
    public int EndColumn { get; }
    public string Text { get; }
    public bool FirstLineSplit { get; }

    public TextInsertOp(bool _bInverse, int startLine, int startColumn, int endLine, int endColumn, bool firstLineSplit, string _text) : base(startLine, _bInverse)
    {
        StartColumn = startColumn;
        EndLine = endLine;
        EndColumn = endColumn;
        Text = _text;
        FirstLineSplit = firstLineSplit;
    }

    public override void Execute(TextBuffer _buffer, bool _bRedo)
    {
        // Inserts when exactly one of the inverse flag and the redo flag is set, which covers
        // redoing a plain insert and undoing an inverse one; the other two cases fall through to
        // the deletion below.
        if (m_bInverse != _bRedo)
        {
            _buffer.Insert2(Line, StartColumn, Text);
            return;
        }

        // Deletes the recorded span; on one line this is a single Delete of EndColumn minus
        // StartColumn characters, so columns 4 to 9 remove 5.
        if (Line == EndLine)
        {
            _buffer.Delete(Line, StartColumn, EndColumn - StartColumn);
        }
        else
        {
            // Delete lines in reverse order
            for (int i = EndLine; i >= Line; i--)
            {
                if (i == Line) // Start line, delete to end of the line
                {
                    int length = (_buffer[Line].Length - StartColumn);
                    _buffer.Delete(i, StartColumn, length);

                    // JoinLines is called on the start line only when the recorded insertion had
                    // split it.
                    if (FirstLineSplit)
                    {
                        _buffer.JoinLines(i);
                    }
                }
                else if (i == EndLine) // End line, delete to end column
                {
                    // If EndColumn reaches the end of this line, the whole line is removed;
                    // otherwise only its first EndColumn characters are removed.
                    if (EndColumn >= _buffer[i].Length)
                        _buffer.DeleteLines(i, 1);
                    else
                        _buffer.Delete(i, 0, EndColumn);
                }
                else // All lines in-between, just delete the line in one go
                {
                    // Removes every in-between line, Line + 1 through i, at once; resetting i to
                    // Line + 1 lets the loop's decrement land on the start line next.
                    _buffer.DeleteLines(Line + 1, i - Line);
                    // Jump to next line
                    i = Line + 1;
                }
            }
        }
    }

    /// <summary>
    /// A plain insert ends at (EndLine, EndColumn); an inverse one, having removed the text, ends
    /// back at its start column.
    /// </summary>
    public override TextPos GetEndPos()
    {
        if (m_bInverse)
            return new TextPos(Line, StartColumn);
        else
            return new TextPos(EndLine, EndColumn);
    }

    public override TextPos GetStartPos()
    {
        if (!m_bInverse)
            return new TextPos(Line, StartColumn);
        else
            return new TextPos(EndLine, EndColumn);
    }

    public override string ToString()
    {
        string desc = m_bInverse ? "Text Delete" : "Text Insert";
        return $"{desc}:Line:{Line} Pos:{StartColumn} Len:{Text.Length}";
    }
}

internal class LineInsertOp : TextEditOp
{
    public IReadOnlyList<string> TextLines { get; }

    public LineInsertOp(bool _bInverse, int _line, IReadOnlyList<string> _lines) : base(_line, _bInverse)
    {
        TextLines = _lines;
    }

    public override void Execute(TextBuffer _buffer, bool _bRedo)
    {
        if (m_bInverse != _bRedo)
        {
            // Insert
            _buffer.InsertLines(Line, TextLines);
        }
        else
        {
            // Delete
            _buffer.DeleteLines(Line, TextLines.Count);
        }
    }

    public override TextPos GetEndPos()
    {
        if (m_bInverse)
            return new TextPos(Line, 0);
        else
            return new TextPos(Line + TextLines.Count, TextLines[TextLines.Count - 1].Length);
    }

    public override TextPos GetStartPos()
    {
        if (!m_bInverse)
            return new TextPos(Line, 0);
        else
            return new TextPos(Line + TextLines.Count, TextLines[TextLines.Count - 1].Length);
    }

    public override string ToString()
    {
        string desc = m_bInverse ? "Line Delete" : "Line Insert";
        return $"{desc}:Line:{Line} Count:{TextLines.Count}";
    }
}

public class TextInsert2Op : TextEditOp
{
    public int Pos;

    public string Text;

    public TextInsert2Op(bool _bInverse,
            int _line, int _pos, string _text) : base(_line, _bInverse)
    {
        Pos = _pos;
        Text = _text;
    }

    public override void Execute(TextBuffer _buffer, bool _bRedo)
    {
        // Uses the same direction rule as TextInsertOp, but the text stays within one line, so the
        // delete path removes Text.Length characters at Pos.
        if (m_bInverse != _bRedo)
        {
            // Insert
            _buffer.Insert2(Line, Pos, Text);
        }
        else
        {
            // Delete
            _buffer.Delete(Line, Pos, Text.Length);
        }
    }

    /// <summary>
    /// Pos 3 with Text "abc" gives (Line, 6) for a plain insert; the inverse reports (Line, 3).
    /// </summary>
    public override TextPos GetEndPos()
    {
        if (m_bInverse)
        {
            return new TextPos(Line, Pos);
        }
        else
        {
            return new TextPos(Line, Pos + Text.Length);
        }
    }

    public override TextPos GetStartPos()
    {
        if (!m_bInverse)
        {
            return new TextPos(Line, Pos);
        }
        else
        {
            return new TextPos(Line, Pos + Text.Length);
        }
    }

    public override string ToString()
    {
        string desc = m_bInverse ? "Text Delete" : "Text Insert";
        return $"{desc}:Line:{Line} Pos:{Pos} Len:{Text.Length}";
    }
}

internal class LineSplitOp : TextEditOp
{
    public int Pos;

    public LineSplitOp(bool _bInverse,
            int _line, int _pos) : base(_line, _bInverse)
    {
        Pos = _pos;
    }

    public override void Execute(TextBuffer _buffer, bool _bRedo)
    {
        // Redoing a plain split, or undoing an inverse one, splits at Pos; the other two cases
        // join the line back.
        if (m_bInverse != _bRedo)
        {
            _buffer.SplitLine(Line, Pos);
        }
        else
        {
            _buffer.JoinLines(Line);
        }
    }

    /// <summary>
    /// A split or join touches a single point, so start and end are the same position in both
    /// directions.
    /// </summary>
    public override TextPos GetEndPos() => new TextPos(Line, Pos);

    public override TextPos GetStartPos() => new TextPos(Line, Pos);

    public override string ToString()
    {
        string desc = m_bInverse ? "Line Join" : "Line Split";
        return $"{desc}:Line:{Line} Pos:{Pos}";
    }
}
