/*
 * Holds an editor document as a list of line objects and performs text edits on it: single-line
 * insert and delete, multi-line insert, range delete, line split and join, and whole-text
 * replacement. Each edit returns early when ReadOnly is set. Otherwise it pushes an operation to
 * the edit stack when RecordEdits is set, widens the pending ChangeInfo line range through
 * LinesChanged, raises OnDocumentChange with the affected coordinates, and sets Modified. Modified
 * raises OnModifiedChanged only when its value actually flips. Undo and Redo replay the stack with
 * recording switched off. Word lookup reads each line's grammar tokens, and the indentation
 * helpers turn the shared editor options into indent levels, tab stops and re-indented pasted
 * text.
 */
using System.Text;
using SolbeTec.Core.Utils;
using SolbeTec.Plugins.CodeEditor2.GUI;
using SolbeTec.Plugins.CodeEditor2.Model;
using SolbeTec.Plugins.CodeEditor2.TextMate;

namespace SolbeTec.Plugins.CodeEditor2.Buffer;

public sealed class TextBuffer
{
    /// <summary>
    /// Arguments are the start and end line and column of the affected region plus the text.
    /// Inserts pass equal start and end with the inserted text, and deletes pass the removed span
    /// with an empty string.
    /// </summary>
    public delegate void DocumentChangedEvent(Document doc, int startline, int startcolumn, int endline, int endcolumn, string text);
    /// <summary>
    /// In this class it is raised only after Undo or Redo, with the line range that the replayed
    /// group touched.
    /// </summary>
    public delegate void DocumentEditCompleteEvent(Document doc, int startLine, int endLine);
    public delegate void ModifiedChangedEvent(bool modified);

    public WeakEventStruct<DocumentChangedEvent> OnDocumentChange = new();
    public WeakEventStruct<DocumentEditCompleteEvent> OnEditComplete = new();
    public WeakEventStruct<ModifiedChangedEvent> OnModifiedChanged = new();

    /// <summary>
    /// Backing field that is written only through the Modified setter, so OnModifiedChanged cannot
    /// be skipped.
    /// </summary>
    private bool modified;
    /// <summary>
    /// When false, edits change the lines without pushing anything to the edit stack. Undo and Redo
    /// turn it off during replay and then set it to true, whatever it was before.
    /// </summary>
    public bool RecordEdits { get; set; }
    /// <summary>
    /// Accumulated range of changed lines since the last GetChangeInfo or SetText, which both
    /// replace it with a fresh instance. LinesChanged treats a negative LineFrom as "nothing
    /// recorded yet".
    /// </summary>
    internal TextChangeInfo ChangeInfo { get; set; }
    public bool ReadOnly { get; set; }

    public bool Modified
    {
        get => modified;
        private set
        {
            if (value == modified) return;
            modified = value;
            OnModifiedChanged.Throw(value);
        }
    }

    public int Count => lines.Count;

    /// <summary>
    /// An index outside the list yields a new empty line that is not stored in the buffer. Reads
    /// past the end therefore never throw, but edits made to that returned object are lost.
    /// </summary>
    public TextBufferLine this[int line]
    {
        get
        {
            if (line < 0 || line >= lines.Count)
                return new TextBufferLine("", visualPanel);
            return lines[line];
        }
    }

    /// <summary>
    /// Line count at the last GetChangeInfo or SetText. GetChangeInfo uses it to report how many
    /// lines were added or removed since then.
    /// </summary>
    private int lastLineCount;
    /// <summary>
    /// Panel handed to every line created from now on. It stays null until SetVisualPanel is
    /// called.
    /// </summary>
    private TextEditorPanel visualPanel;

    /// <summary>
    /// Starts empty. SetText always leaves at least one line, and DeleteLines keeps one when asked
    /// to remove everything.
    /// </summary>
    private readonly List<TextBufferLine> lines;
    private readonly TextEditStack editStack;
    private readonly Document document;

    public TextBuffer(Document document, int undoStackLimit)
    {
        this.document = document;
        editStack = new TextEditStack(this, undoStackLimit);
        lines = new List<TextBufferLine>();
        // Recording starts on only when the stack was created enabled.
        RecordEdits = editStack.Enabled;
    }

    /// <summary>
    /// Existing lines are refreshed and then rebound to the new panel. Lines created later receive
    /// it through their constructor from visualPanel.
    /// </summary>
    public void SetVisualPanel(TextEditorPanel panel)
    {
        visualPanel = panel;

        foreach (var line in lines)
        {
            line.RefreshVisual();
            line.Panel = panel;
        }
    }

    /// <summary>
    /// Tells the stack that the current position is the saved state, then clears Modified. Undo and
    /// Redo later recompute Modified from the stack.
    /// </summary>
    public void MarkCurrentStateAsOriginal()
    {
        editStack.MarkCurrentStateAsOriginal();
        Modified = false;
    }

    /// <summary>
    /// Hands out the pending change and starts a new one, or returns null when nothing changed.
    /// LineDelta is the growth in line count since the last call: for example, 10 lines before and
    /// 13 now gives 3.
    /// </summary>
    public TextChangeInfo GetChangeInfo()
    {
        if (!ChangeInfo.Changed())
            return null;
        TextChangeInfo ret = ChangeInfo;
        ret.LineDelta = Count - lastLineCount;
        lastLineCount = Count;
        ChangeInfo = new TextChangeInfo();
        return ret;
    }

    /// <summary>
    /// Inserts text that must not contain line breaks into one existing line. The line index is
    /// used without a bounds check, unlike in Delete.
    /// </summary>
    public void Insert(int line, int column, string _text)
    {
        if (ReadOnly)
            return;

        TextBufferLine ln = lines[line];
        if (RecordEdits)
        {
            // Recorded before the line changes. The end column is the start column plus the text
            // length, so inserting "abc" at column 4 records 4..7. The flag is whether the column
            // lay inside the line's existing text.
            editStack.PushInsert(line, column, line, column + _text.Length, column < ln.Length, _text);
        }

        ln.Insert(column, _text);
        LinesChanged(line, 1);

        OnDocumentChange.Throw(document, line, column, line, column, _text);

        Modified = true;
    }

    /// <summary>
    /// Removes characters within one line. Length is cut to what remains after the column: on a
    /// line of length 10, column 7 and length 5 remove 3 characters. A line index at or past the
    /// end returns before the ReadOnly check.
    /// </summary>
    public void Delete(int line, int column, int length)
    {
        if (line >= lines.Count)
            return;

        if (ReadOnly)
            return;

        TextBufferLine ln = lines[line];
        int remainingLineCount = ln.Length - column;
        if (length > remainingLineCount)
            length = remainingLineCount;
        if (length > 0)
        {
            string text = ln.Delete(column, length);
            if (RecordEdits)
            {
                // The removed text is stored in the operation so the stack has it when reversing
                // the delete.
                TextEditOp op = new TextInsertOp(true, line, column, line, column + length, false, text);
                editStack.RecordEdit(op);
            }

            LinesChanged(line, 1);
            OnDocumentChange.Throw(document, line, column, line, column + length, "");
        }

        Modified = true;
    }

    /// <summary>
    /// Deletes a range that may span lines. A single-line range delegates to the length-based
    /// overload. Otherwise the tail of the start line and the head of the end line are trimmed, and
    /// the whole lines between them are removed. The shortened start and end lines stay separate,
    /// because nothing here joins them.
    /// </summary>
    public void Delete(int startLine, int startColumn, int endLine, int endColumn)
    {
        if (ReadOnly)
            return;

        if (endLine < startLine)
            return;
        if (startLine == endLine)
        {
            Delete(startLine, startColumn, endColumn - startColumn);
            return;
        }
        int lineFrom = startLine;
        // An end line past the buffer is clamped to Count, where the indexer returns an empty
        // line. That gives endColumn 0, so lineTo drops to the real last line.
        int lineTo = Math.Min(lines.Count, endLine);
        endColumn = Math.Min(this[lineTo].Length, endColumn);

        if (startColumn > 0)
        {
            // Int32.MaxValue is cut to the rest of the line, so everything from startColumn onward
            // goes. The start line itself survives, so it is excluded from the whole-line removal.
            Delete(startLine, startColumn, Int32.MaxValue);
            lineFrom++;
        }

        // The head of the last line is trimmed only when the end column falls inside it. An end
        // column of zero keeps lineTo out of the removed range; one at the line end leaves it in.
        if (endColumn == 0)
            lineTo--;
        else if (endColumn < this[lineTo].Length)
        {
            Delete(endLine, 0, endColumn);
            lineTo--;
        }
        DeleteLines(lineFrom, lineTo - lineFrom + 1);
    }

    /// <summary>
    /// Merges the next line into this one. If either line is empty, that line is simply deleted
    /// through DeleteLines, which records its own operation. Only a merge of two non-empty lines
    /// records a LineSplitOp, which holds the join column.
    /// </summary>
    public void JoinLines(int lineIndex)
    {
        if (ReadOnly)
            return;

        TextBufferLine line1 = this[lineIndex];
        TextBufferLine line2 = this[lineIndex + 1];
        if (line1.Length == 0)
        {
            DeleteLines(lineIndex, 1);
        }
        else if (line2.Length == 0)
        {
            DeleteLines(lineIndex + 1, 1);
        }
        else
        {
            // Captured before the append, so it is the column where the second line's text begins.
            // The split op and the change event need it.
            int pos = line1.Length;
            line1.Insert(line1.Length, line2.Text);
            lines.RemoveAt(lineIndex + 1);
            if (RecordEdits)
            {
                TextEditOp op = new LineSplitOp(true, lineIndex, pos);
                editStack.RecordEdit(op);
            }

            LinesChanged(lineIndex, 1);
            // Reported as removing the span from the join point to the start of the old next line,
            // which is the line break.
            OnDocumentChange.Throw(document, lineIndex, pos, lineIndex + 1, 0, "");
        }
        Modified = true;
    }

    /// <summary>
    /// Breaks a line at a column. At column 0 or below, an empty line is inserted above. At or past
    /// the end, one is inserted below. Otherwise the tail moves to a new line: for example,
    /// "abcdef" at 2 becomes "ab" and "cdef".
    /// </summary>
    public void SplitLine(int _line, int _position)
    {
        if (ReadOnly)
            return;

        if (_position <= 0)
        {
            InsertLines(_line, new[] { string.Empty });
        }
        else if (_position >= this[_line].Length)
        {
            InsertLines(_line + 1, new[] { string.Empty });
        }
        else
        {
            TextBufferLine ln = this[_line].Split(_position);
            lines.Insert(_line + 1, ln);
            if (RecordEdits)
            {
                TextEditOp op = new LineSplitOp(false, _line, _position);
                editStack.RecordEdit(op);
            }

            // Marks both halves as changed and counts one inserted line, so LinesChanged shifts
            // any pending range below downward.
            LinesChanged(_line, 2, 1);
            OnDocumentChange.Throw(document, _line, _position, _line, _position, Environment.NewLine);
        }
        Modified = true;
    }

    /// <summary>
    /// Removes whole lines and records their text for undo. The count is clamped to the lines that
    /// exist after the start. A count of zero or less does nothing.
    /// </summary>
    public void DeleteLines(int _lineStart, int _count)
    {
        if (ReadOnly)
            return;

        if (_count <= 0)
            return;
        // Make sure we're not counting too many lines.
        _count = Math.Min(_count, lines.Count - _lineStart);

        List<string> deletedLines = new List<string>(_count);
        for (int i = 0, l = _lineStart; i < _count && l < lines.Count; ++i, ++l)
        {
            deletedLines.Add(lines[l].Text);
        }
        if (RecordEdits)
        {
            TextEditOp op = new LineInsertOp(true, _lineStart, deletedLines);
            editStack.RecordEdit(op);
        }

        _count = deletedLines.Count;

        if (_lineStart == 0 && (lines.Count == _count))
        {
            _count--;
            lines[_lineStart + _count].Delete(0, lines[_lineStart + _count].Length);
        }

        lines.RemoveRange(_lineStart, _count);

        // The reported range uses the number of captured lines, even when one of them was kept and
        // emptied.
        LinesChanged(_lineStart, deletedLines.Count);
        OnDocumentChange.Throw(document, _lineStart, 0, _lineStart + deletedLines.Count, 0, "");

        Modified = true;
    }

    /// <summary>
    /// Inserts whole lines before the given index, which is clamped to Count so that larger values
    /// append. The operation is recorded before the list changes.
    /// </summary>
    public void InsertLines(int _line, IReadOnlyList<string> _lines)
    {
        if (ReadOnly)
            return;

        _line = Math.Min(_line, lines.Count);
        if (RecordEdits)
        {
            TextEditOp op = new LineInsertOp(false, _line, _lines);
            editStack.RecordEdit(op);
        }

        bool insertingAtEnd = (_line == lines.Count);
        for (int i = 0; i < _lines.Count; ++i)
        {
            lines.Insert(_line + i, new TextBufferLine(_lines[i], visualPanel));
        }

        // When appending after existing lines, the range also covers the previous last line. With
        // 5 lines, inserting 2 at 5 gives LinesChanged(4, 3, 3).
        if ((_line - 1 >= 0) & insertingAtEnd)
            LinesChanged(_line - 1, _lines.Count + 1, _lines.Count + 1);
        else
            LinesChanged(_line, _lines.Count, _lines.Count);


        // The event carries the lines joined by newlines plus a trailing newline: for ["a","b"]
        // that is "a", newline, "b", newline, at column 0 of the insert line.
        if (_lines.Count > 0)
            OnDocumentChange.Throw(document, _line, 0, _line, 0, string.Join(Environment.NewLine, _lines) + Environment.NewLine);

        Modified = true;
    }

    // IMPORTANT: This function is optimized for consecutive insertions.
    // Do NOT use indiscriminately. Use Insert() with no newlines (\n) for consecutive insertions on the same line.
    public void Insert2(int line, int column, string text)
    {
        // Acts as a plain guard, because the body returns on its first pass.
        while (ReadOnly)
        {
            return;
        }

        // Pads the buffer with empty lines until the target line exists. Each padding call is
        // itself recorded and reported by InsertLines.
        while (lines.Count <= line)
        {
            InsertLines(lines.Count, new[] { "" });
        }

        // True when the column lies before the end of the line's existing text. It is passed to
        // the stack in the same position as in Insert.
        bool modifyingAtEnd = (column < lines[line].Length);
        int numAddedLines = 0;
        // Walks the text one '\n'-separated piece at a time. The first piece goes into the target
        // line at the column. Middle pieces become new lines. The last piece is prepended to the
        // tail split off the original line. Example: "XY", column 1, text "a\nb\nc" gives "Xa",
        // "b", "cY".
        int start = 0, end = text.IndexOf('\n');
        int targetColumn;
        while (true)
        {
            bool last = (end == -1);
            if (last)
                end = text.Length;

            // A '\r' just before the break (or at the very end of the text) is dropped, so CRLF
            // input does not leave carriage returns inside lines.
            int numStripped = (end > 0 && text[end - 1] == '\r') ? 1 : 0;
            string substr = text.Substring(start, end - start - numStripped);

            if (numAddedLines == 0)
            {
                lines[line + numAddedLines].Insert(column, substr);
                targetColumn = column + substr.Length;
                if (!last)
                {
                    // Everything after the inserted first piece moves to its own line. Later
                    // pieces land before this tail, and the last piece is prepended to it.
                    TextBufferLine remainingLine = lines[line + numAddedLines].Split(column + substr.Length);
                    lines.Insert(line + numAddedLines + 1, remainingLine);
                    targetColumn = remainingLine.Length;
                }
            }
            else if (last)
            {
                lines[line + numAddedLines].Insert(0, substr);
                targetColumn = substr.Length;
            }
            else
            {
                lines.Insert(line + numAddedLines, new TextBufferLine(substr, visualPanel));
                targetColumn = substr.Length;
            }

            if (last)
                break;

            // Skips past the '\n' so the next piece starts on the following character.
            start = end = end + 1;
            end = text.IndexOf('\n', end);
            numAddedLines++;
        }
        // Covers the original line plus every added line. The event reports the raw text, line
        // breaks included, at the original start position.
        LinesChanged(line, numAddedLines + 1);
        OnDocumentChange.Throw(document, line, column, line, column, text);

        if (RecordEdits)
        {
            // Unlike Insert, this is recorded after the change, with the end at the last touched
            // line and targetColumn, which is the length of the last piece.
            editStack.PushInsert(line, column, line + numAddedLines, targetColumn, modifyingAtEnd, text);
        }

        Modified = true;
    }

    /// <summary>
    /// Replaces all content without touching the edit stack. It resets ChangeInfo and
    /// lastLineCount, so the next GetChangeInfo measures from here. LinesChanged sets Modified to
    /// true, so Modified ends false only when _clearModified is passed.
    /// </summary>
    public void SetText(string text, bool _clearModified = false)
    {
        if (ReadOnly)
            return;

        lines.Clear();
        var lineSpans = GetLineSpans(text);
        lines.EnsureCapacity(lineSpans.Count);
        for (int i = 0; i < lineSpans.Count; i++)
        {
            var span = lineSpans[i];
            string substr = span.Length > 0 ? text.Substring(span.Start, span.Length) : "";

            lines.Add(new TextBufferLine(substr, visualPanel));
        }

        if (lineSpans.Count == 0)
        {
            lines.Add(new TextBufferLine("", visualPanel));
        }

        ChangeInfo = new TextChangeInfo();
        lastLineCount = Count;
        LinesChanged(0, lines.Count);
        // The end line is reported as one past the last line, paired with the last line's length.
        OnDocumentChange.Throw(document, 0, 0, lines.Count, lines[^1].Length, text);

        if (_clearModified)
            Modified = false;
    }

    /// <summary>
    /// Splits text into line spans without copying. The third Span argument is the width of the
    /// line break: 0, 1 or 2. Example: "ab\r\ncd" gives (0,2,2) and (4,2,0), while "ab\n" gives
    /// (0,2,1) plus an empty span for the trailing empty line. Null or empty text gives no spans.
    /// </summary>
    private static IReadOnlyList<Span> GetLineSpans(string _text)
    {
        if (string.IsNullOrEmpty(_text))
            return Array.Empty<Span>();

        List<Span> result = new(4);
        int length = _text.Length;
        int index = 0;

        int lineStart = 0;
        while (index < length)
        {
            char ch = _text[index];
            if (ch == '\n' || ch == '\r')
            {
                // record the line length not including the newline
                // we may be adding zero length spans if this is a
                // Windows newline.
                int lineBreak = index++;
                if (index < length)
                {
                    // A "\r\n" or "\n\r" pair counts as one break, but "\n\n" is two breaks with
                    // an empty line between them.
                    if (ch == '\n' && _text[index] == '\r' ||
                        ch == '\r' && _text[index] == '\n')
                    {
                        ++index;
                    }
                }
                result.Add(new Span(lineStart, lineBreak - lineStart, index - lineBreak));
                lineStart = index;
                if (index == length)
                {
                    // final string is empty so add a span to facilitate this.
                    result.Add(new Span(0, 0, 0));
                }
            }
            else
            {
                ++index;
            }
        }
        // Text after the last break becomes the final line.
        if (lineStart < index)
        {
            // final string
            var span = index - lineStart;
            if (span > 0)
                result.Add(new Span(lineStart, span, 0));
        }
        return result;
    }

    /// <summary>
    /// Finds the identifier under a column, where letters, digits, '_', '#' and '@' form words.
    /// Tokens are checked first: a position inside a string, a scope-less token, or a comment when
    /// ignoreComments is set yields false, with the token returned. Example: "foo_bar(x)" at column
    /// 5 gives "foo_bar" at offset 0.
    /// </summary>
    public bool GetWordAtPosition(int lineIndex, int character, bool ignoreComments, out string word, out int offset, out TmToken oToken)
    {
        TextBufferLine editorLine = this[lineIndex];

        string line = editorLine.Text;

        if (editorLine.Length == 0 || character > editorLine.Length || character < 0)
        {
            word = null;
            offset = -1;
            oToken = null;
            return false;
        }

        int pos = Math.Min(character, line.Length);
        int end = pos;

        oToken = null;
        if (editorLine.FullTokens != null && editorLine.FullTokens.Count > 0)
        {
            for (int i = 0; i < editorLine.FullTokens.Count; i++)
            {
                TmToken token = editorLine.FullTokens[i];
                if (token.StartIndex > character)
                    break;
                if (token.StartIndex == token.EndIndex)
                    continue;
                if (ignoreComments)
                {
                    // A line comment runs to the end of the line, so any column at or after its
                    // start is inside it, without checking later tokens.
                    if (token.StartsWith("comment.line")) // early out
                        if (character >= token.StartIndex)
                        {
                            word = null;
                            offset = -1;
                            return false;
                        }
                }
                // The last token is treated as extending to the end of the line.
                int tokenEnd = i < editorLine.FullTokens.Count - 1 ? token.EndIndex : editorLine.Length;
                if (character >= token.StartIndex && character <= tokenEnd)
                {
                    if (token.Scope.Count == 0 || (ignoreComments && token.StartsWith("comment")) || token.StartsWith("string"))
                    {
                        oToken = token;
                        word = null;
                        offset = -1;
                        return false;
                    }

                    oToken = token;

                    // A column exactly at a token's end stops the scan here. The next token, which
                    // starts at that same column, then cannot replace oToken.
                    if (character == tokenEnd)
                        break;
                }
            }
        }

        while (pos >= 1)
        {
            char c = line[pos - 1];
            if (Char.IsLetterOrDigit(c) || c == '_' || c == '#' || c == '@')
                pos--;
            else
                break;
        }

        // Ensures the word start never passes the original column.
        pos = Math.Clamp(pos, 0, end);
        while (end < line.Length)
        {
            char c = line[end];
            if (Char.IsLetterOrDigit(c) || c == '_' || c == '#' || c == '@')
                end++;
            else
                break;
        }

        if (end < pos || pos > line.Length || end > line.Length)
        {
            word = null;
            offset = -1;
            return false;
        }

        word = line.Substring(pos, end - pos);
        if (word == string.Empty)
        {
            word = null;
            offset = -1;
            return false;
        }

        offset = pos;
        return true;
    }

    /// <summary>
    /// Extends the word under the cursor leftward across a '.'-separated chain, treating bracketed
    /// or parenthesised parts as opaque. Example: "a.b[i].c" at "c" walks back over "]", "i" and
    /// "[" and returns "a.b[i].c" at offset 0.
    /// </summary>
    public bool GetExpressionAtPosition(int lineIndex, int character, bool ignoreComments, out string expression, out int offset)
    {
        string name;
        GetWordAtPosition(lineIndex, character, ignoreComments, out name, out offset, out _);
        expression = null;
        if (!string.IsNullOrEmpty(name))
        {
            expression = name;
            string l = this[lineIndex].Text;
            int pos = offset;
            if (offset > 0 && l[offset - 1] == '.')
            {
                int initialOffset;
                char ch = '\0';
                initialOffset = pos;
                pos = pos - 2;
                // While ch holds an opening bracket, every character is accepted until that
                // bracket is reached, so the contents of index or call brackets are skipped.
                while (pos > 0 && (Char.IsLetterOrDigit(l[pos]) || l[pos] == '_' || l[pos] == '.' || l[pos] == ']' || l[pos] == ')' || ch != 0))
                {
                    if (ch != 0)
                    {
                        // Waitng for paren
                        if (ch == l[pos])
                            ch = '\0';
                    }
                    else if (l[pos] == ']')
                    {
                        ch = '[';
                    }
                    else if (l[pos] == ')')
                    {
                        ch = '(';
                    }
                    pos--;
                }
                // Stopping above index 0 means l[pos] failed the test, so it is excluded. Index 0
                // is never tested and is always kept.
                if (pos != 0)
                    pos++;
                string expr = l.Substring(pos, initialOffset - pos).Trim();
                if (!string.IsNullOrEmpty(expr))
                {
                    expression = expr + name;
                    offset = pos;
                }
            }
        }
        return !string.IsNullOrEmpty(expression);
    }

    /// <summary>
    /// Registers a new edit group with the stack and returns the same TextEditInfo the stack holds.
    /// </summary>
    public TextEditInfo BeginEdit(bool appendable, Selection selection, Cursor cursor)
    {
        var info = new TextEditInfo(this, appendable, selection, cursor);
        editStack.BeginEdit(info);
        return info;
    }

    /// <summary>
    /// Recording is turned off so that buffer edits made during replay are not pushed as new edits.
    /// Modified is then recomputed from the stack position instead of being left true by the
    /// replayed edits.
    /// </summary>
    public TextEditGroup Undo()
    {
        if (ReadOnly)
            return null;
        if (!editStack.Enabled)
            return null;

        RecordEdits = false;
        var group = editStack.Undo();
        RecordEdits = true;
        Modified = !editStack.UndoneToStart();

        TextChangeInfo info = group?.EditInfo?.ChangeInfo;
        if (info != null)
            OnEditComplete.Throw(document, info.LineFrom, info.LineTo);
        return group;
    }

    /// <summary>
    /// Mirrors Undo, moving forward through the stack.
    /// </summary>
    public TextEditGroup Redo()
    {
        if (ReadOnly)
            return null;
        if (!editStack.Enabled)
            return null;

        RecordEdits = false;
        var group = editStack.Redo();
        RecordEdits = true;
        Modified = !editStack.UndoneToStart();

        TextChangeInfo info = group?.EditInfo?.ChangeInfo;
        if (info != null)
            OnEditComplete.Throw(document, info.LineFrom, info.LineTo);
        return group;
    }

    //
    // Pretty print helpers
    //

    public string GenerateIndentStringForLine( int line )
    {
        return GenerateIndentStringForLine( this[line].Text );
    }

    /// <summary>
    /// Computes the indent for the line after the given text. Keep copies its level, Braces also
    /// applies the trailing-character rule, and Full additionally runs the heuristic step. None
    /// returns null. Example with 4-space tabs: "    if (x)" gives level 2, that is 8 spaces.
    /// </summary>
    public string GenerateIndentStringForLine( string text )
    {
        int indentLevel;
        switch ( TextEditorPanel.Options.IndentMode )
        {
            case eIndentMode.Keep:
                {
                    indentLevel = DetectIndentLevelForLine( text );
                    return ( GenerateIndentStringForLevel( indentLevel ) );
                }
            case eIndentMode.Braces:
                {
                    indentLevel = DetectIndentLevelForLine( text );
                    indentLevel = AdjustIndentLevelForBraces( text, indentLevel );
                    return ( GenerateIndentStringForLevel( indentLevel ) );
                }
            case eIndentMode.Full:
                {
                    indentLevel = DetectIndentLevelForLine( text );
                    indentLevel = AdjustIndentLevelForBraces( text, indentLevel );
                    indentLevel = AdjustIndentLevelForHeuristics( text, indentLevel );
                    return ( GenerateIndentStringForLevel( indentLevel ) );
                }
            case eIndentMode.None:
            default:
                break;
        }

        return ( null );
    }

    public int DetectIndentLevelForLine( int line )
    {
        return ( DetectIndentLevelForLine( this[line].Text ) );
    }

    /// <summary>
    /// Counts leading tabs and spaces in any order. Each tab is one level, and spaces are divided
    /// by TabSize with truncation: "\t" plus 6 spaces at TabSize 4 gives 1 + 1 = 2.
    /// </summary>
    public int DetectIndentLevelForLine( string text )
    {
        if ( string.IsNullOrEmpty( text ) )
            return ( 0 );

        int tabLevel = 0, spaceLevel = 0;
        int l = text.Length;
        for ( int i = 0; i < l; i++ )
        {
            char ch = text[ i ];
            if ( ch == ' ' )
            {
                spaceLevel++;
                continue;
            }
            else if ( ch == '\t' )
            {
                tabLevel++;
                continue;
            }
            break;
        }
        return ( tabLevel + ( spaceLevel / TextEditorPanel.Options.TabSize ) );
    }

    public int AdjustIndentLevelForBraces( int line, int indentLevel )
    {
        return ( AdjustIndentLevelForBraces( this[line].Text, indentLevel ) );
    }

    /// <summary>
    /// Adjusts the level using the last non-whitespace character. A trailing '(' ':' '[' or '{'
    /// adds a level, and '}' removes one (never below 0). A trailing ')' adds a level only when the
    /// word before the nearest '(' to its left is a statement keyword. A last character at index 0
    /// leaves the level unchanged.
    /// </summary>
    public int AdjustIndentLevelForBraces( string text, int indentLevel )
    {
        if ( string.IsNullOrEmpty( text ) )
            return ( indentLevel );

        int p = text.Length - 1;
        while ( ( p > 0 ) && Char.IsWhiteSpace( text[ p ] ) )
            p--;

        if ( p <= 0 )
            return ( indentLevel );

        char lastChar = text[ p ];
        if ( lastChar == ')' )
        {
            while ( ( p > 0 ) && ( text[ p ] != '(' ) )
                p--;
            p--;
            while ( ( p > 0 ) && Char.IsWhiteSpace( text[ p ] ) )
                p--;

            int ie = p;
            // Walks left over the identifier. If the walk stopped on a non-word character, it
            // steps forward so the substring begins at the word.
            while ( ( ie > 0 ) && ( Char.IsLetterOrDigit( text[ ie ] ) || ( text[ ie ] == '_' ) ) )
                ie--;
            if ( ( ie >= 0 ) && !Char.IsLetterOrDigit( text[ ie ] ) && ( text[ ie ] != '_' ) )
                ie++;

            if ( ( ie >= 0 ) && ( ( ie + p - ie + 1 ) > 0 ) )
            {
                if ( IsStatementKeyword( text.Substring( ie, p - ie + 1 ) ) )
                    indentLevel++;
            }
        }
        else if ( ( lastChar == '(' ) || ( lastChar == ':' ) || ( lastChar == '[' ) || ( lastChar == '{' ) )
        {
            indentLevel++;
        }

        if ( lastChar == '}' )
            indentLevel = Math.Max( 0, indentLevel - 1 );

        return ( indentLevel );
    }

    /// <summary>
    /// Full mode passes through here, and the level is returned as given.
    /// </summary>
    public int AdjustIndentLevelForHeuristics( string text, int indentLevel )
    {
        return indentLevel;
    }

    /// <summary>
    /// Tab mode emits one tab per level and ignores column. Space mode emits level times TabSize
    /// spaces minus the column already occupied, never fewer than 0: level 2, TabSize 4 and column
    /// 3 give 5 spaces.
    /// </summary>
    public string GenerateIndentStringForLevel( int indentLevel, int column = 0 )
    {
        int paddingLength = IndentLevelToColumn( indentLevel );
        switch ( TextEditorPanel.Options.TabType )
        {
            case eTabType.Tab:
                return ( new string( '\t', paddingLength ) );
            case eTabType.Space:
            default:
                paddingLength = Math.Max( 0, paddingLength - column );
                return ( new string( ' ', paddingLength ) );
        }
    }

    public int IndentLevelToColumn( int indentLevel )
    {
        switch ( TextEditorPanel.Options.TabType )
        {
            case eTabType.Tab:
                return indentLevel;
            case eTabType.Space:
            default:
                return indentLevel * TextEditorPanel.Options.TabSize;
        }
    }

    public string GenerateIndentStringForTabStop( int tabStop )
    {
        switch ( TextEditorPanel.Options.TabType )
        {
            case eTabType.Tab:
                return ( new string( '\t', tabStop ) );
            case eTabType.Space:
            default:
                return ( new string( ' ', tabStop * TextEditorPanel.Options.TabSize ) );
        }
    }

    /// <summary>
    /// Inverse of IndentLevelToColumn, truncating partial steps: column 7 at TabSize 4 is level 1.
    /// </summary>
    public int ColumnToIndentLevel( int column )
    {
        switch ( TextEditorPanel.Options.TabType )
        {
            case eTabType.Tab:
                return column;
            case eTabType.Space:
            default:
                return column / TextEditorPanel.Options.TabSize;
        }
    }

    public int GetPrecedingWhitespaceLength( int line )
    {
        return ( GetPrecedingWhitespaceLength( this[line].Text ) );
    }

    /// <summary>
    /// Counts characters, not levels: "\t  x" gives 3.
    /// </summary>
    public int GetPrecedingWhitespaceLength( string text )
    {
        if ( string.IsNullOrEmpty( text ) )
            return ( 0 );

        int i = 0;
        while ( ( i < text.Length ) && ( text[ i ] == '\t' || text[ i ] == ' ' ) )
        {
            i++;
        }
        return ( i );
    }

    /// <summary>
    /// Returns candidate indent levels for a line, always led by -1. None yields [-1], and Keep
    /// adds the previous line's level. Other modes walk lines upward from this one, scanning each
    /// right to left with ccount starting at 1. Closers raise it and openers lower it, and reaching
    /// 0 means an unclosed bracket gives the level. Example: above a blank line, "    if (x) {"
    /// gives [-1, 2].
    /// </summary>
    public IReadOnlyList<int> ResolveTabStopsAtLine( int line )
    {
        if ( TextEditorPanel.Options.IndentMode == eIndentMode.None )
            return ( new[] { -1 } );

        if ( TextEditorPanel.Options.IndentMode == eIndentMode.Keep )
            return ( new[] { -1, DetectIndentLevelForLine( line - 1 ) } );

        int ccount = 1; // number of c)urly braces we're in (closing - opening)
        int parenCount = -1; // tab stop if we're in a function or function call

        int currentI = line;
        int startingCloseChar = int.MaxValue;
        for ( ; ccount >= 0 && currentI >= 0; currentI-- )
        {
            TextBufferLine bLine = this[currentI];
            bool closedCurly = false;
            bool endsWithComma = false;
            bool inString = false;
            bool justChecked = false;

            string a = bLine.Text;
            TmTokenLine tokens = bLine.FullTokens;
            // On the first line scanned, the walk starts at its first non-blank character. On
            // earlier lines it starts at the last character. When the tokens yield a comment, the
            // walk starts at the comment's StartIndex instead, so text after it is ignored.
            startingCloseChar = Math.Min( bLine.Length - 1, startingCloseChar == int.MaxValue ? GetPrecedingWhitespaceLength( currentI ) : bLine.Length );
            startingCloseChar = tokens?.FirstOfType( "comment" )?.StartIndex ?? startingCloseChar;

            for ( int i = startingCloseChar; i >= 0 && i < a.Length; i-- )
            {
                char ch = a[ i ];
                if ( Char.IsWhiteSpace( ch ) )
                    continue;
                if ( ch == '"' )
                    inString = !inString;
                if ( inString )
                    continue;
                closedCurly = closedCurly || ( ch == '{' || ch == '}' );
                // justChecked is set after the first significant character, so a comma counts only
                // when it is the last non-blank character on the line.
                if ( ch == ',' )
                {
                    if ( !justChecked )
                    {
                        endsWithComma = true;
                    }
                }
                else if ( ch == '(' || ch == '[' || ch == '{' )
                {
                    ccount--;
                }
                else if ( ch == ')' || ch == ']' || ch == '}' )
                {
                    ccount++;
                }
                justChecked = true;
            }

            if (tokens != null && TextEditorPanel.Options.IndentMode == eIndentMode.Full)
            {
                // Function handling
                TmToken first = tokens.FirstOfType( "keyword.control" );
                string ident = first != null ? SafeSubstring( a, first.StartIndex, first.EndIndex - first.StartIndex ) : null;

                if ( ( IsStatementKeyword( ident ) ) && ( currentI == line - 1 ) && ( !closedCurly ) && ( ccount == 1 ) )
                {
                    // We're at the line, and we didn't close any curlies, and the parens are even
                    // Therefore, check indent + 1
                    parenCount = DetectIndentLevelForLine( currentI ) + 1;
                    break;
                }
                else if ( ( ccount == 1 ) && ( ident == "case" || ident == "default" ) )
                {
                    // We're at a case or default block, in this case we always want to indent +1.
                    parenCount = DetectIndentLevelForLine( currentI ) + 1;
                    break;
                }
                else if ( ( ccount == 1 ) && ( ident == "break" ) )
                {
                    // We're at a break inside a switch case.
                    // This actually should return the same indentation level as the matching case block line.
                    parenCount = Math.Max( 0, DetectIndentLevelForLine( currentI ) - 1 );
                    break;
                }
                else if ( ( currentI == line - 1 ) && endsWithComma )
                {
                    int indentAmount = ( IsStatementKeyword( ident ) || ident == "var" || ident == "static" ) ? 1 : 0;
                    parenCount = DetectIndentLevelForLine( currentI ) + indentAmount; // just indent
                    break;
                }
            }

            if ( ccount <= 0 )
            {
                parenCount = DetectIndentLevelForLine( currentI ) + 1;
                break;
            }
        }

        if ( currentI < 0 && ccount > 0 )
        {
            parenCount = 0;
        }
        else if ( parenCount == 0 && string.IsNullOrWhiteSpace( this[ line ].Text ) )
        {
            parenCount = -1;
        }
        else if ( parenCount == -1 && ccount == 0 )
        {
            parenCount = DetectIndentLevelForLine( currentI ) + 1;
        }

        if ( parenCount == -1 )
            return ( new[] { -1 } );
        return ( new[] { -1, parenCount } );
    }

    /// <summary>
    /// Clamps the length to what follows the offset, and returns "" for a negative offset or when
    /// nothing remains: "abc", 2, 5 gives "c".
    /// </summary>
    private static string SafeSubstring(string value, int offset, int length)
    {
        length = Math.Min(length, value.Length - offset);

        if (offset >= 0 && length > 0)
            return value.Substring(offset, length);

        return "";
    }

    /// <summary>
    /// Re-indents pasted text. Lines are split on '\n' and trimmed, and each following line takes
    /// its indent from the already re-indented line before it. A line ending in '}' drops one
    /// level. The first line is indented only when the target line is blank, and even then its
    /// indent serves only as the base for the next line before TrimStart removes it.
    /// </summary>
    public string PrettyPrintText( string text, int insertLine, int insertCharacter )
    {
        if ( TextEditorPanel.Options.IndentMode == eIndentMode.None )
            return ( text );

        bool removeInitialLine;
        int firstLine;
        string[] split = text.Split( '\n', StringSplitOptions.TrimEntries );
        int lastSplit = Math.Max( 0, split.Length - 1 );

        if ( string.IsNullOrWhiteSpace( this[ insertLine ].Text ) )
        {
            removeInitialLine = true;
            firstLine = 0;
        }
        else
        {
            removeInitialLine = false;
            firstLine = 1;
        }

        for ( int i = firstLine; i <= lastSplit; i++ )
        {
            string lineText = split[ i ];
            string indentString;
            if ( i == 0 )
            {
                IReadOnlyList<int> indentLevels = ResolveTabStopsAtLine( insertLine );

                // The last entry is the deepest stop, or -1 for none, which becomes no indent.
                int column = Math.Max(0, indentLevels[indentLevels.Count - 1]);
                indentString = GenerateIndentStringForTabStop( column );
            }
            else
            {
                indentString = GenerateIndentStringForLine( split[ i - 1 ] );
            }
            int offsetBeforeString = GetPrecedingWhitespaceLength( lineText );
            lineText = indentString + lineText.Substring( offsetBeforeString, lineText.Length - offsetBeforeString );
            if ( ( lineText.Length > 0 ) && ( lineText[ ^1 ] == '}' ) )
            {
                int newId = Math.Max( 0, DetectIndentLevelForLine( lineText ) - 1 );
                indentString = GenerateIndentStringForLevel( newId );
                // Rebuilt from the trimmed original text: after "    foo();" a "}" first gets
                // level 1, then becomes "}" at level 0.
                lineText = indentString + split[ i ].Substring( offsetBeforeString, split[ i ].Length - offsetBeforeString );
            }
            split[ i ] = lineText;
        }

        if ( removeInitialLine && split.Length > 0 )
        {
            split[ 0 ] = split[ 0 ].TrimStart();
        }

        return ( string.Join( Environment.NewLine, split ) );
    }

    /// <summary>
    /// Exact, case-sensitive match. A null ident falls to the default branch and returns false.
    /// </summary>
    private static bool IsStatementKeyword( string ident )
    {
        switch ( ident )
        {
            case "if":
            case "else":
            case "with":
            case "case":
            case "for":
            case "while":
            case "until":
            case "begin":
            case "repeat":
            case "switch":
            case "default":
                return ( true );
            default:
                return ( false );
        }
    }

    private void LinesChanged(int _lineFrom, int _lineCount, int _linesInserted = 0)
    {
        int lineTo = _lineFrom + _lineCount;
        if (ChangeInfo.LineFrom < 0)
        {
            ChangeInfo.LineFrom = _lineFrom;
            ChangeInfo.LineTo = lineTo;
        }
        else
        {
            if (_lineFrom < ChangeInfo.LineFrom)
                ChangeInfo.LineFrom = _lineFrom;
            if (_linesInserted > 0)
                ChangeInfo.LineTo = Math.Max(ChangeInfo.LineTo + _linesInserted, lineTo);
            else if (lineTo > ChangeInfo.LineTo)
                ChangeInfo.LineTo = lineTo;
        }
        Modified = true;
    }

    /// <summary>
    /// Joins lines with Environment.NewLine and adds no trailing break. The capacity includes one
    /// newline per line, so the empty-string shortcut applies only when there are no lines.
    /// </summary>
    public override string ToString()
    {
        int totalLength = 0;
        for (int i = 0; i < lines.Count; i++)
        {
            TextBufferLine line = lines[i];
            totalLength += line.Length;
            totalLength += Environment.NewLine.Length;
        }
        if (totalLength == 0)
            return String.Empty;

        StringBuilder sb = new StringBuilder(totalLength);
        for (int i = 0; i < lines.Count; i++)
        {
            TextBufferLine line = lines[i];
            sb.Append(line.Text);
            if (i < lines.Count - 1)
            {
                sb.Append(Environment.NewLine);
            }
        }
        return (sb.ToString());
    }
}
