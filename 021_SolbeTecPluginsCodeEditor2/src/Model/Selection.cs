/*
 * Tracks an editor selection as two anchors plus a list of per-line spans derived from them.
 * Begin, Update and Set move the anchors and mark the selection dirty. Refresh recomputes the
 * spans and raises OnSelectionChanged only when it is dirty, so callers that update the anchors
 * from the cursor must call Refresh afterwards. In line mode the first and last lines get spans
 * and the lines between are implied. In box mode each line gets its own span, and the columns are
 * derived from shared x offsets. The spans drive text extraction, deletion and hit-testing. A
 * document-change subscription cancels the selection when its end falls outside the document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SolbeTec.Core.Utils;
using SolbeTec.Plugins.CodeEditor2.Buffer;
using SolbeTec.Plugins.CodeEditor2.GUI;

namespace SolbeTec.Plugins.CodeEditor2.Model
{
    public sealed class Selection
    {
        /// <summary>
        /// Set when the anchors change; Refresh clears it and recomputes the spans.
        /// </summary>
        private bool isDirty = false;
        private readonly TextEditorPanel panel;

        /// <summary>
        /// Where the selection began. It may lie after AnchorEnd, in which case IsInverted is true.
        /// </summary>
        public CursorPosition AnchorStart { get; private set; }
        /// <summary>
        /// Moving end, copied from the cursor by Update(Cursor).
        /// </summary>
        public CursorPosition AnchorEnd { get; private set; }
        public bool Active { get; private set; }
        public eCursorMode Type { get; private set; }
        /// <summary>
        /// Line mode holds one span for a single-line selection, otherwise two: the first line and
        /// the last line. The last one may be replaced by a fold's end line. Box mode holds one
        /// span per stepped line, from top to bottom.
        /// </summary>
        public List<LineSpan> SelectionSpans { get; }

        /// <summary>
        /// Raised by Refresh after the spans are recomputed, and only when the selection was dirty.
        /// </summary>
        public WeakEventStruct<Action> OnSelectionChanged = new();

        public Selection(TextEditorPanel panel)
        {
            this.panel = panel ?? throw new ArgumentNullException(nameof(panel));
            SelectionSpans = new List<LineSpan>();

            panel.Document.OnDocumentChanged.DoEveryTime(Selection_OnDocumentChanged);
        }


        /// <summary>
        /// Returns the anchors ordered so that Start comes first in the document, whichever
        /// direction the user dragged.
        /// </summary>
        public SelectionArea GetSelectionArea()
        {
            SelectionArea area;
            if (IsInverted())
                area = new SelectionArea(AnchorEnd, AnchorStart);
            else
                area = new SelectionArea(AnchorStart, AnchorEnd);
            return area;
        }


        public bool IsColumnSelect()
        {
            return Active && Type == eCursorMode.Box;
        }


        public bool IsValid()
        {
            if (Active && SelectionSpans.Count > 0)
            {
                if ((SelectionSpans.Count == 2) &&
                    (SelectionSpans[0].Line != SelectionSpans[1].Line))
                    return true;
                return SelectionSpans.Any(x => x.Length > 0);
            }
            return false;
        }


        public void Begin(eCursorMode _type)
        {
            // Mode None cancels. Beginning while already active keeps the existing anchors.
            if (_type == eCursorMode.None)
                Cancel();
            else if (!Active)
                Begin(panel.Cursor.AsPositionSnapshot(), _type);
        }


        public void Update(eCursorMode _type)
        {
            if (_type != eCursorMode.None && Active)
            {
                // Switching from line to box restarts the selection at the same AnchorStart in box
                // mode; the Update below then pulls AnchorEnd back to the cursor.
                if (_type == eCursorMode.Box && Type == eCursorMode.Line)
                    Begin(AnchorStart, eCursorMode.Box);
                Update(panel.Cursor);
            }
        }


        private void Begin(CursorPosition cursorPosition, eCursorMode _type)
        {
            // Both anchors start at the same point and nothing is marked dirty, so the spans stay
            // empty until the cursor moves and Refresh runs.
            AnchorStart = cursorPosition;
            AnchorEnd = cursorPosition;
            Type = _type;
            SelectionSpans.Clear();
            Active = true;
        }


        public void Update(Cursor cursor)
        {
            // Only marks dirty when the cursor actually moved; the spans change at the next
            // Refresh.
            if (cursor.Column != AnchorEnd.Column || cursor.Line != AnchorEnd.Line)
            {
                AnchorEnd = cursor.AsPositionSnapshot();
                isDirty = true;
            }
        }


        public void Refresh()
        {
            if (isDirty)
            {
                isDirty = false;
                CalculateSpans();
                OnSelectionChanged.Throw();
            }
        }


        private bool IsInverted()
        {
            // For example, start (5,2) and end (3,8) is inverted, and so is start (5,6) with end
            // (5,4).
            return (AnchorEnd.Line < AnchorStart.Line) ||
                ((AnchorEnd.Line == AnchorStart.Line) &&
                (AnchorEnd.Column < AnchorStart.Column));
        }


        public void Set(int line, int startColumn, int endColumn)
        {
            // Out-of-range lines are ignored. The columns are clamped to the line. For example, on
            // a line of length 10, columns 12..15 become 9..10, a one-character selection. On an
            // empty line both columns clamp to 0 and nothing is set.
            if (line < 0 || line >= panel.Document.Lines.Count)
                return;
            var lineLength = panel.Document.Lines[line].Length;
            startColumn = Math.Clamp(startColumn, 0, Math.Max(0, lineLength- 1));
            endColumn = Math.Clamp(endColumn, 0, lineLength);
            if (endColumn <= startColumn)
                return;
            Set(line, startColumn, line, endColumn);
        }


        public void Set(int startLine, int startColumn, int endLine, int endColumn)
        {
            Set(new CursorPosition(startLine, startColumn, panel.Document.Lines),
                new CursorPosition(endLine, endColumn, panel.Document.Lines),
                eCursorMode.Line);
        }


        public void Set(CursorPosition _p0, CursorPosition _p1, eCursorMode _type)
        {
            // Equal positions cancel rather than leave an empty active selection. Set refreshes
            // right away, so the spans and the event are up to date when it returns.
            if (_p0 == _p1)
            {
                Cancel();
                return;
            }
            AnchorStart = _p0;
            AnchorEnd = _p1;
            Type = _type;
            Active = true;
            isDirty = true;
            Refresh();
        }


        public void Cancel()
        {
            // Marks dirty only when the selection was active, so the change event fires on the
            // active-to-inactive transition and not on repeated cancels.
            if (Active)
                isDirty = true;
            Active = false;
            SelectionSpans.Clear();
            Refresh();
        }


        public int GetLineCount()
        {
            GetLineRange(out _, out int _lineCount);
            return _lineCount;
        }


        public void GetLineRange(out int _lineFrom, out int _lineCount)
        {
            _lineFrom = _lineCount = 0;
            if (SelectionSpans.Count > 0)
            {
                _lineFrom = SelectionSpans[0].Line;
                _lineCount = 1;
                if (SelectionSpans.Count > 1)
                {
                    int _lineTo = SelectionSpans[SelectionSpans.Count - 1].Line;
                    _lineCount = (_lineTo - _lineFrom) + 1;
                }
            }
        }


        private void CalculateSpans()
        {
            SelectionSpans.Clear();
            var doc = panel.Document;

            int start = AnchorStart.Line;
            int end = AnchorEnd.Line;
            // Single-line case: the span starts at the smaller column with the column difference
            // as its length; a zero difference adds no span.
            if (start == end)
            {
                int x0, x1;
                if (AnchorStart.Column < AnchorEnd.Column)
                {
                    x0 = AnchorStart.Column;
                    x1 = AnchorEnd.Column;
                }
                else
                {
                    x0 = AnchorEnd.Column;
                    x1 = AnchorStart.Column;
                }
                int val = x1 - x0;
                if (val > 0)
                {
                    var span = new LineSpan(start, x0, val);
                    SelectionSpans.Add(span);
                }
            }
            else
            {
                if (Type == eCursorMode.Line)
                {
                    CursorPosition start2;
                    CursorPosition end2;
                    if (start < end)
                    {
                        start2 = AnchorStart;
                        end2 = AnchorEnd;
                    }
                    else
                    {
                        start2 = AnchorEnd;
                        end2 = AnchorStart;
                    }
                    var lineSpan = doc.Lines[start2.Line].Length;
                    // The first span runs from the start column to the line end and the second
                    // from column 0 to the end column. For example, start (2,5) on a line of
                    // length 12 and end (6,3) give (2,5,7) and (6,0,3).
                    SelectionSpans.Add(new LineSpan(start2.Line, start2.Column, lineSpan - start2.Column));
                    SelectionSpans.Add(new LineSpan(end2.Line, 0, end2.Column));
                }
                else if (Type == eCursorMode.Box)
                {
                    int line0, line1;
                    if (AnchorStart.Line < AnchorEnd.Line)
                    {
                        line0 = AnchorStart.Line;
                        line1 = AnchorEnd.Line;
                    }
                    else
                    {
                        line0 = AnchorEnd.Line;
                        line1 = AnchorStart.Line;
                    }
                    int xx, xx2;
                    // Anchor columns are turned into x pixel offsets, and each line maps those
                    // offsets back to its own columns, so every span covers the same horizontal
                    // band; the offsets are truncated to int.
                    var start1 = doc.Lines[AnchorStart.Line].Visual.GetXOffsetFromColumn(AnchorStart.Column);
                    var end1 = doc.Lines[AnchorEnd.Line].Visual.GetXOffsetFromColumn(AnchorEnd.Column);
                    if (start1 <= end1)
                    {
                        xx = (int)start1;
                        xx2 = (int)end1;
                    }
                    else
                    {
                        xx = (int)end1;
                        xx2 = (int)start1;
                    }
                    int currLine = line0;
                    while (currLine <= line1)
                    {
                        int c = doc.Lines[currLine].Visual.GetColumnFromXOffset(xx);
                        int c2 = doc.Lines[currLine].Visual.GetColumnFromXOffset(xx2);
                        LineSpan span2;
                        if (c2 >= c)
                            span2 = new LineSpan(currLine, c, (c2 - c));
                        else
                            span2 = new LineSpan(currLine, c2, (c - c2));
                        SelectionSpans.Add(span2);
                        // The next line comes from the folding model, and a result equal to the
                        // current line ends the loop even before line1 is reached.
                        int nextLine = panel.Folding.NearestLineOutsideRegion(currLine, 1);
                        if (nextLine == currLine)
                            break;
                        currLine = nextLine;
                    }
                }
            }

            // If the selection is set to line mode and ends at the start of a collapsed fold, we shuld treat it as if we'd selected the entire
            // contents of the fold. This allows us to exclude the associated lines to obtain the actual fold contents.
            if (SelectionSpans.Count > 0 && Type == eCursorMode.Line)
            {
                var lastSpan = SelectionSpans[SelectionSpans.Count - 1];
                var nodeAtEnd = panel.Folding.GetRegionAtLine(lastSpan.Line, false);
                // Applies only when the last span starts at column 0 and reaches the end of its
                // line. The new span covers the whole end line of the fold, and it replaces the
                // last span or is appended when only one span exists.
                if (nodeAtEnd != null && nodeAtEnd.IsCollapsed && lastSpan.Start == 0 && lastSpan.End >= doc.Lines[lastSpan.Line].Length)
                {
                    int nodeLineLength = doc.Lines[nodeAtEnd.EndLine].Length;
                    var newSpan = new LineSpan(nodeAtEnd.EndLine, 0, nodeLineLength);
                    if (SelectionSpans.Count == 1)
                        SelectionSpans.Add(newSpan);
                    else
                        SelectionSpans[SelectionSpans.Count - 1] = newSpan;
                }
            }
        }


        /// <summary>
        /// Returns null when the selection is inactive or has no spans.
        /// </summary>
        public string GetSelectionText()
        {
            if (Active && SelectionSpans.Count > 0)
            {
                var sb = new StringBuilder();
                var buffer = panel.Document.Lines;
                // Line mode joins the first span's text, each full middle line taken from the
                // buffer, and the last span's text, with line breaks between them.
                if (Type == eCursorMode.Line)
                {
                    var firstSpan = SelectionSpans[0];
                    string str = SafeSubstring(buffer[firstSpan.Line].Text, firstSpan.Start, firstSpan.Length);
                    sb.Append(str);
                    if (SelectionSpans.Count > 1)
                    {
                        sb.AppendLine();
                        var lastSpan = SelectionSpans[SelectionSpans.Count - 1];
                        for (int line = firstSpan.Line + 1; line < lastSpan.Line; ++line)
                            sb.AppendLine(buffer[line].Text);
                        str = SafeSubstring(buffer[lastSpan.Line].Text, lastSpan.Start, lastSpan.Length);
                        sb.Append(str);
                    }
                }
                else if (Type == eCursorMode.Box)
                {
                    for (int line = 0; line < SelectionSpans.Count; ++line)
                    {
                        var lineSpan = SelectionSpans[line];
                        var lineText = buffer[lineSpan.Line].Text;
                        // Box spans come from x offsets, so the start and length are clamped to
                        // the line's text before taking the substring.
                        int start = Math.Min(lineSpan.Start, lineText.Length);
                        int length = Math.Min(lineSpan.Length, lineText.Length - start);
                        string str = lineText.Substring(start, length);
                        sb.Append(str);
                        if (line < SelectionSpans.Count - 1)
                            sb.AppendLine();
                    }
                }
                return sb.ToString();
            }
            return null;
        }


        internal bool Delete()
        {
            var buffer = panel.Document.Lines;
            // Clears Active but leaves SelectionSpans as they are; the spans are still read below.
            Active = false;
            if (Type == eCursorMode.Line)
            {
                var firstSpan = SelectionSpans[0];
                buffer.Delete(firstSpan.Line, firstSpan.Start, firstSpan.Length);

                if (SelectionSpans.Count > 1)
                {
                    var lastSpan = SelectionSpans[SelectionSpans.Count - 1];
                    buffer.Delete(lastSpan.Line, lastSpan.Start, lastSpan.Length);

                    int middleLines = lastSpan.Line - firstSpan.Line + 1;
                    if (middleLines > 2)
                        buffer.DeleteLines(firstSpan.Line + 1, middleLines - 2);

                    buffer.JoinLines(firstSpan.Line);
                }
                // The cursor lands at the start of the first span.
                panel.Cursor.Set(SelectionSpans[0].Line, SelectionSpans[0].Start, Type);
            }
            else
            {
                // Box mode deletes each span. The main cursor and any child cursor on a spanned
                // line snap to that span's start column, and the children are rebuilt from the
                // adjusted copies.
                var cursorState = panel.Cursor.AsPositionSnapshot();
                var children = panel.Cursor.Children.ToList();
                foreach (var span in SelectionSpans)
                {
                    buffer.Delete(span.Line, span.Start, span.Length);

                    var child = children.FirstOrDefault(x => x.Line == span.Line);
                    if (child != null)
                        child.Column = span.Start;
                    if (cursorState.Line == span.Line)
                        cursorState.Column = span.Start;
                }
                panel.Cursor.Set(cursorState.Line, cursorState.Column, Type);
                panel.Cursor.ClearChildren();
                foreach (var child in children)
                    panel.Cursor.AddChild(child.Line, child.Column);
            }//Type==Box

            return true;
        }


        /// <summary>
        /// Hit test with inclusive ends. In line mode the first line is bounded on the right only
        /// for a single-line selection, the last line is bounded only by its end, and the lines
        /// between always match.
        /// </summary>
        internal bool IsPositionInSelection(int _charPos, int _line)
        {
            if (IsValid())
            {
                GetLineRange(out var sl0, out var sln);
                if (_line >= sl0 && _line < sl0 + sln)
                {
                    if (Type == eCursorMode.Line)
                    {
                        var firstSpan = SelectionSpans[0];
                        var lastSpan = SelectionSpans[SelectionSpans.Count - 1];
                        if (_line == firstSpan.Line)
                        {
                            if (_charPos >= firstSpan.Start && (SelectionSpans.Count > 1 || _charPos <= firstSpan.End))
                                return true;
                        }
                        else if (_line == lastSpan.Line)
                        {
                            if (_charPos <= lastSpan.End)
                                return true;
                        }
                        else
                            return true;
                    }
                    else if (Type == eCursorMode.Box)
                    {
                        foreach (var span in SelectionSpans)
                        {
                            if (_line == span.Line)
                            {
                                if (_charPos >= span.Start && _charPos <= span.End)
                                    return true;
                            }
                        }
                    }
                }
            }
            return false;
        }


        public void Restore(TextEditInfo editInfo, bool bUndo)
        {
            if (editInfo == null)
                throw new ArgumentNullException(nameof(editInfo));

            if (editInfo.CursorMode == eCursorMode.None)
            {
                Cancel();
                return;
            }

            // Undo restores the anchor-to-CursorStart range in the recorded mode; redo restores
            // CursorEnd-to-anchor in the post-operation mode.
            if (bUndo)
                Set(editInfo.SelectionAnchor, editInfo.CursorStart, editInfo.CursorMode);
            else
                Set(editInfo.CursorEnd, editInfo.SelectionAnchor, editInfo.PostOpCursorMode);
        }


        /// <summary>
        /// Selects from column 0 of _lineFrom through the end of _lineTo and places the cursor at
        /// that end.
        /// </summary>
        public void SetLines(int _lineFrom, int _lineTo)
        {
            var start = new CursorPosition(_lineFrom, 0, panel.Document.Lines);
            var lineLength = panel.Document.Lines[_lineTo].Length;
            var end = new CursorPosition(_lineTo, lineLength, panel.Document.Lines);
            Set(start, end, eCursorMode.Line);
            panel.Cursor.Set(_lineTo, lineLength, eCursorMode.Line);
        }


        private void Selection_OnDocumentChanged(Document doc, int startline, int startcolumn, int endline, int endcolumn, string text)
        {
            if (!IsValid())
                return;

            var area = GetSelectionArea();
            int lineCount = panel.Document.Lines.Count;
            // Cancels when the ordered end lies past the last line, or past the last line's
            // length, after the edit. Otherwise the selection is kept.
            if (area.End.Line > lineCount - 1 ||
                (area.End.Line == lineCount - 1 && area.End.Column > panel.Document.Lines[lineCount - 1].Length))
                Cancel();
        }


        private static string SafeSubstring(string value, int offset, int length)
        {
            // Length is cut to what remains after the offset. For example, "abc" with offset 1 and
            // length 5 gives "bc". A negative offset, or one at or past the end, gives an empty
            // string.
            length = Math.Min(length, value.Length - offset);
            if (offset >= 0 && length > 0)
                return value.Substring(offset, length);
            return "";
        }
    }


    /// <summary>
    /// Ordered pair of positions returned by Selection.GetSelectionArea, with Start not after End.
    /// </summary>
    public class SelectionArea
    {
        public CursorPosition Start;
        public CursorPosition End;

        public SelectionArea(CursorPosition _start, CursorPosition _end)
        {
            Start = _start;
            End = _end;
        }
    }
}
