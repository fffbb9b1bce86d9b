using System;
using System.Collections.Generic;
using System.Linq;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.Plugins.CodeEditor2.Buffer;
using SolbeTec.Plugins.CodeEditor2.GUI;
using SolbeTec.Resources;

namespace SolbeTec.Plugins.CodeEditor2.Model;

/// <summary>
/// Owns one primary caret plus extra carets in children, which are used for multi-caret edits and
/// box selection. Navigation history is static, so it is shared by every editor.
/// </summary>
public sealed class Cursor
{
    private readonly CursorPosition                                         cursorPosition;
    private readonly List<CursorPosition>                                   children;
    /// <summary>
    /// Horizontal pixel position that vertical moves try to return to. It is -1 until the first Set
    /// or horizontal move.
    /// </summary>
    private          float                                                  targetVisualColumn;
    private readonly TextEditorPanel                                        panel;
    
    /// <summary>
    /// History is shared by all cursors and all documents. HistoryIndex points one past the current
    /// entry, so the current entry is History[HistoryIndex - 1].
    /// </summary>
    private static readonly List<HistoricPosition>                          History      = new();
    private static          int                                             HistoryIndex = 0;
    
    #region Properties

    public int Line
    {
        get => cursorPosition.Line;
        private set => cursorPosition.Line = value;
    }

    public int Column
    {
        get => cursorPosition.Column;
        private set => cursorPosition.Column = value;
    }

    public int Character => cursorPosition.Character;

    public IReadOnlyList<CursorPosition> Children => children;

    private Selection Selection => panel.Selection;

    private Document Document => panel.Document;

    /// <summary>
    /// Needs an index above 1 because stepping back reads the entry before the current one.
    /// </summary>
    public bool HasPreviousHistory => History.Count > 0 && HistoryIndex > 1;

    /// <summary>
    /// Entries at or after HistoryIndex are still there after stepping back, so they can be
    /// revisited.
    /// </summary>
    public bool HasNextHistory => HistoryIndex < History.Count;

    #endregion
    
    #region Public Events
    
    public WeakEventStruct<CursorMovedCallback>                             OnCursorMoved = new WeakEventStruct<CursorMovedCallback>();
    
    #endregion
    
    #region Constructor

    public Cursor(TextEditorPanel panel)
    {
        this.panel         = panel ?? throw new ArgumentNullException(nameof(panel));
        cursorPosition     = new CursorPosition(0, 0, Document.Lines);
        children           = new List<CursorPosition>();
        targetVisualColumn = -1;
    }
    
    #endregion

    #region Public Methods

    /// <summary>
    /// Passing -1 for line or column keeps that coordinate. Box mode skips clamping, so a box caret
    /// may sit past the end of a line or outside the document. It also keeps children, while every
    /// other mode drops them.
    /// </summary>
    public void Set(int line, int column, eCursorMode cursorMode = eCursorMode.Line)
    {
        int oldLine   = Line;
        int oldColumn = Column;

        if (line == -1)
            line = Line;
        if (column == -1)
            column = Column;

        if (cursorMode != eCursorMode.Box)
        {
            line   = Math.Clamp(line, 0, Document.Lines.Count - 1);
            column = Math.Clamp(column, 0, Document.Lines[line].Length);
        }

        Line = line;
        Column = column;
        // A direct placement resets the target column, so the next vertical move lines up with
        // this spot.
        panel.LineColumnToXy(line, column, out targetVisualColumn, out _);
        
        if (cursorMode != eCursorMode.Box)
            children.Clear();
        
        // Notify that the cursor has moved
        if (oldLine != Line || oldColumn != Column)
        {
            OnCursorMoved.Throw(panel, new CursorMovedArgs(Line, Column,
                                                           eCursorMoveType.Default));
        }
    }

    /// <summary>
    /// Returns null, not a position, when the spot matches the primary caret or an existing child.
    /// Callers must allow for null.
    /// </summary>
    public CursorPosition AddChild(int line, int column)
    {
        if (line == Line && column == Column ||
            children.Any(x => x.Line == line && x.Column == column))
            return null!;
        
        CursorPosition position = new CursorPosition(line, column, Document.Lines);
        children.Add(position);

        return position;
    }

    public void RemoveChild(CursorPosition position)
    { 
        children.Remove(position);
    }

    /// <summary>
    /// Rebuilds the box from startLine toward endLine. endLine itself is left out, because the
    /// primary caret covers it. Each child takes the column nearest the pixel x of (endLine,
    /// column), so tabs and indentation line up visually rather than by column number.
    /// </summary>
    public void ExtendBox(int startLine, int endLine, int column)
    {
        ClearChildren();
        
        panel.LineColumnToXy(endLine, column, out float lastX, out _);

        // When startLine equals endLine, the else branch runs zero times and the box ends up
        // empty.
        if (startLine < endLine)
        {
            for (int line = startLine; line < endLine; line++)
            {
                panel.LineColumnToXy(line, 0, out _, out float y);
                panel.XyToLineColumn(lastX, y, out _, out int targetColumn, clampColumn: false);
                AddChild(line, targetColumn);
            }
        }
        else
        {
            for (int line = startLine; line > endLine; line--)
            {
                panel.LineColumnToXy(line, 0, out _, out float y);
                panel.XyToLineColumn(lastX, y, out _, out int targetColumn, clampColumn: false);
                AddChild(line, targetColumn);
            }
        }
    }

    public void ClearChildren()
    {
        children.Clear();
    }
    
    public void Move(int lineDelta, int columnDelta,
                     eCursorMode cursorMode = eCursorMode.Line, eCursorMoveType moveType = eCursorMoveType.Default)
    {
        int oldLine = Line;
        
        MovePosition(cursorPosition, lineDelta, columnDelta, moveType);

        if (cursorMode != eCursorMode.Box)
        {
            for (int i = 0, count = children.Count; i < count; i++)
                MovePosition(children[i], lineDelta, columnDelta, moveType);
        }
        else
        {
            // In box mode, Children[0] is the anchor line where the box began. Every move rebuilds
            // the box from there to the primary caret.
            if (Children.Count > 0)
            {
                CursorPosition original = Children[0];
                ExtendBox(original.Line, Line, Column);
            }
            else
            {
                // First box move: the old line becomes the anchor.
                AddChild(oldLine, Column);
            }
        }
    }
    
    private void MovePosition(CursorPosition pos, int lineDelta, int columnDelta, eCursorMoveType moveType)
    {
        int originalLine = pos.Line;
        int originalColumn = pos.Column;

        // The horizontal step runs first and may overwrite lineDelta to wrap onto a neighbouring
        // line. The vertical block below then performs that wrap.
        if (columnDelta != 0)
        {
            TextBufferLine currentLine = Document.Lines[pos.Line];
            VisualLine visualState = currentLine.Visual;
            
            int columns = visualState.Columns;
            pos.Column = visualState.GetNormalizedColumn(originalColumn, columnDelta);
            // Moving left from column 0 goes to the end of the previous line. On the first line,
            // or during column selection, it clamps to 0 instead.
            if (pos.Column < 0)
            {
                if (pos.Line == 0 || Selection.IsColumnSelect())
                {
                    pos.Column = 0;
                }
                else
                {
                    // Wrap to previous line
                    int newLine = pos.Line - 1;
                    // For example, moving left at 3:0 sets the column to the width of line 2 and
                    // then steps up one line.
                    pos.Column    = Document.Lines[newLine].Visual.Columns;
                    lineDelta = -1;
                }
            } 
            else if (pos.Column > columns && !Selection.IsColumnSelect())
            {
                if (pos.Line >= Document.Lines.Count - 1)
                {
                    pos.Column = columns;
                }
                else
                {
                    // Wrap to the next line
                    pos.Column = 0;
                    lineDelta  = 1;
                }
            }
            
            // Keep track of the visual left x-co-ordinate we want to scroll back to when moving vertically
            panel.LineColumnToXy(pos.Line, pos.Column, out targetVisualColumn, out _);
        }

        // Wrapping into a neighbouring document is only possible in multi-document mode.
        if (lineDelta != 0)
        {
            // When moving up, if we're on the top line of this document, move to the previous document
            // When moving down, if we're on the bottom line of this document, move to the next one
            // This only happens if there is a document in that direction, and the cursor is at a position
            // where one can't be moved to (ie when moving left and right outside of charet selection mode)
            int selfIdx = panel.Window.Editors.IndexOf(panel);
            bool wrapToPreviousDocument;
            bool wrapToNextDocument;
            if (TextEditorPanel.Options.MultiDocumentMode)
            {
                if (moveType == eCursorMoveType.MaintainViewOffset)
                {
                    wrapToPreviousDocument = selfIdx > 0;
                    wrapToNextDocument     = selfIdx < panel.Window.Editors.Count - 1;
                }
                else
                {
                    // This only happens on editors where the scroll and cursor are synced
                    // It's a bit hacky, but it stabilises the views being swapped while the cursor deactivates, then is reactivated
                    wrapToPreviousDocument = wrapToNextDocument = true;
                }
            }
            else
            {
                wrapToPreviousDocument = wrapToNextDocument = false;
            }
            
            // Steps over folded regions. When the clamp leaves the line unchanged, the caret is
            // already at the document edge, and that is what triggers a jump to another document.
            int newLine = Document.Folding.NearestLineOutsideRegion(pos.Line, sign: lineDelta);
            newLine = Math.Clamp(newLine, 0, Document.Lines.Count - 1);

            bool hitBlockBottom = wrapToNextDocument && newLine == pos.Line && lineDelta > 0;
            bool hitBlockTop    = wrapToPreviousDocument && newLine == pos.Line && lineDelta < 0;

            // A purely vertical move recomputes the column from targetVisualColumn. Without this,
            // a caret passing over short lines would drift left.
            if (columnDelta == 0)
            {
                // Snap back to the column we were in
                panel.LineColumnToXy(newLine, 0, out _, out float y);
                panel.XyToLineColumn(targetVisualColumn, y, out _, out int targetColumn, clampColumn: false);
                
                pos.Line = newLine;
                if (Selection.IsColumnSelect())
                {
                    pos.Column = targetColumn;
                }
                else
                {
                    int lineLength = Document.Lines[pos.Line].Length;
                    // On the last line, a move down goes to the line end, even when no
                    // neighbouring document takes the caret.
                    pos.Column = hitBlockBottom || targetColumn > lineLength ?
                        lineLength : targetColumn;
                }
            }
            else
            {
                pos.Line = newLine;
            }

            if (hitBlockTop)
            {
                // If selfIdx is -1, this panel is not among the window's editors and no jump
                // happens. The panel != window check stops a single editor from jumping into
                // itself.
                GUIBase window = selfIdx == -1 ? null : panel.Window.Editors[MathHelper.Wrap(selfIdx - 1, 0, panel.Window.Editors.Count)];
                if (window != null && panel != window)
                {
                    if (window is TextEditorPanel textEditorPanel)
                    {
                        int destLine = textEditorPanel.Document.Lines.Count - 1;
                        textEditorPanel.LineColumnToXy(destLine, 0, out _, out float y);
                        textEditorPanel.XyToLineColumn(targetVisualColumn, y, out _, out int destColumn, clampColumn: false);
                        
                        textEditorPanel.Cursor.Set(destLine, destColumn, eCursorMode.Line);
                        // Set overwrites the target column, so it is copied over afterwards. This
                        // keeps the same horizontal x after the jump.
                        textEditorPanel.Cursor.targetVisualColumn = targetVisualColumn;
                        IDE.WindowManager.SetFocus(window, true);

                        if (textEditorPanel != panel)
                            textEditorPanel.Cursor.OnCursorMoved.Throw(textEditorPanel, new CursorMovedArgs(destLine, destColumn, moveType));
                    }
                }
            } 
            else if (hitBlockBottom)
            {
                GUIBase window = selfIdx == -1 ? null : panel.Window.Editors[MathHelper.Wrap(selfIdx + 1, 0, panel.Window.Editors.Count)];
                if (window != null && panel != window)
                {
                    if (window is TextEditorPanel textEditorPanel)
                    {
                        const int destLine = 0;
                        textEditorPanel.LineColumnToXy(destLine, 0, out _, out float y);
                        textEditorPanel.XyToLineColumn(targetVisualColumn, y, out _, out int destColumn, clampColumn: false);

                        textEditorPanel.Cursor.Set(destLine, destColumn, eCursorMode.Line);
                        textEditorPanel.Cursor.targetVisualColumn = targetVisualColumn;
                        IDE.WindowManager.SetFocus(window, true);

                        if (textEditorPanel != panel)
                            textEditorPanel.Cursor.OnCursorMoved.Throw(textEditorPanel, new CursorMovedArgs(destLine, destColumn, moveType));
                    }
                }
            }
        }
        
        // Notify that the cursor has moved
        if (originalLine != pos.Line || originalColumn != pos.Column)
        {
            OnCursorMoved.Throw(panel, new CursorMovedArgs(pos.Line, pos.Column, moveType));
        }
    }

    /// <summary>
    /// Writes at HistoryIndex and advances it. Forward entries past the new index are overwritten
    /// one by one, not truncated.
    /// </summary>
    public void PushHistory()
    {
        HistoricPosition position = new HistoricPosition(Document.Link.Resource, AsPositionSnapshot());
        if (HistoryIndex >= History.Count)
            History.Add(null);
        History[HistoryIndex++] = position;
    }

    public void MoveToPreviousHistory()
    {
        if (!HasPreviousHistory)
            return;

        // Decrement first, then read the entry before the new index. For example, index 3 becomes
        // 2 and opens History[1].
        HistoryIndex--;
        HistoricPosition position = History[HistoryIndex - 1];

        // The document is opened if needed. If it has no text editor panel, the index has still
        // moved, but the caret stays where it was.
        DocumentWorkspace workspace = DocumentWorkspaceManager.OpenExistingOrNew(position.Resource, null);
        if (workspace != null)
        {
            TextEditorPanel panel = workspace.GetPanelForAsset<TextEditorPanel>(position.Resource);
            if (panel == null)
                return;
            
            panel.Selection.Cancel();
            panel.Cursor.Set(position.Cursor.Line, position.Cursor.Column);
        }
    }

    public void MoveToNextHistory()
    {
        if (!HasNextHistory)
            return;
        
        HistoryIndex++;
        HistoricPosition position = History[HistoryIndex - 1];

        DocumentWorkspace workspace = DocumentWorkspaceManager.OpenExistingOrNew(position.Resource, null);
        if (workspace != null)
        {
            TextEditorPanel panel = workspace.GetPanelForAsset<TextEditorPanel>(position.Resource);
            if (panel == null)
                return;
            
            panel.Selection.Cancel();
            panel.Cursor.Set(position.Cursor.Line, position.Cursor.Column);
        }
    }

    public CursorPosition AsPositionSnapshot()
    {
        // A record copy, so later moves of this cursor do not change the snapshot.
        return cursorPosition with {};
    }

    /// <summary>
    /// Undo restores the caret layout from before the edit, and redo restores the layout after it.
    /// The mode is applied too, so box carets survive.
    /// </summary>
    public void Restore(TextEditInfo editInfo, bool bUndo)
    {
        if (editInfo == null)
            throw new ArgumentNullException(nameof(editInfo));
        
        if (bUndo)
        {
            Set(editInfo.CursorStart.Line, editInfo.CursorStart.Column, editInfo.CursorMode);
            // Set in Box mode keeps children, so they are cleared explicitly before the stored
            // ones are re-added.
            ClearChildren();
            foreach (CursorPosition child in editInfo.PreCursorChildren)
            {
                AddChild(child.Line, child.Column);
            }
        }
        else
        {
            Set(editInfo.CursorEnd.Line, editInfo.CursorEnd.Column, editInfo.PostOpCursorMode);
            ClearChildren();
            foreach (CursorPosition child in editInfo.PostCursorChildren)
            {
                AddChild(child.Line, child.Column);
            }
        }
    }

    public void ScrollToCursor(eCursorMoveType moveType = eCursorMoveType.CentreInView)
    {
        OnCursorMoved.Throw(panel, new CursorMovedArgs(Line, Column, moveType));
    }
    
    /// <summary>
    /// Runs operation on every caret. sortOrder 1 goes top-to-bottom, -1 goes bottom-to-top, and
    /// any other value uses the primary caret first, then children in insertion order. Text in
    /// read-only documents is left untouched without an error.
    /// </summary>
    public void ApplyEdit(Action<CursorPosition> operation, int sortOrder = 0)
    {
        void DoOperation(CursorPosition position)
        {
            int oldLine = position.Line;
            int oldColumn = position.Column;
            operation(position);
            
            if (oldLine != position.Line || oldColumn != position.Column)
            {
                // The position of this changed
                OnCursorMoved.Throw(panel, new CursorMovedArgs(position.Line, position.Column, eCursorMoveType.Default));

                // After an edit moves one caret, the other carets are shifted. A caret after it on
                // the same line moves by deltaColumn, and carets on later lines move by deltaLine.
                // Carets earlier in the document stay put, so an order that runs into these shifts
                // may double-apply them.
                int deltaLine = position.Line - oldLine;
                int deltaColumn = position.Column - oldColumn;
                
                // Check if other cursor positions need to be updated
                for (int i = -1; i < Children.Count; i++)
                {
                    CursorPosition other = i < 0 ? cursorPosition : Children[i];
                    bool bDidChange;
                    if (deltaColumn != 0 && other.Line == position.Line && other.Column > position.Column)
                    {
                        // on the same line, and to the right of the moved element, slide right or left
                        other.Column += deltaColumn;
                        bDidChange    = true;
                    }
                    else if (deltaLine != 0 && other.Line > position.Line)
                    {
                        // on a following line, slide down or up
                        other.Line += deltaLine;
                        bDidChange = true;
                    }
                    else
                    {
                        // on a previous line, do nothing
                        bDidChange = false;
                    }
                    if (bDidChange)
                    {
                        OnCursorMoved.Throw(panel, new CursorMovedArgs(other.Line, other.Column, eCursorMoveType.Default));
                    }
                }
            }
        }
        
        // The check runs before the read-only early return, so null is rejected even on read-only
        // documents.
        if (operation == null)
            throw new ArgumentNullException(nameof(operation));

        if (Document.Lines.ReadOnly)
            return;
        
        // Build array of all cursor positions to apply operation to
        if (Children.Count == 0)
        {
            DoOperation(cursorPosition);
        }
        else
        {
            CursorPosition[] positions = new CursorPosition[Children.Count + 1];
            children.CopyTo(positions, 1);
            positions[0] = cursorPosition;

            if (sortOrder == 1)
            {
                Array.Sort(positions, (a, b) =>
                {
                    int result = a.Line - b.Line;
                    if (result == 0)
                        result = a.Character - b.Character;
                    return result;
                });
            }
            else if (sortOrder == -1)
            {
                Array.Sort(positions, (a, b) =>
                {
                    int result = b.Line - a.Line;
                    if (result == 0)
                        result = b.Character - a.Character;
                    return result;
                });
            }

            // Apply operation to each position
            for (int i = 0; i < positions.Length; i++)
            {
                DoOperation(positions[i]);
            }
        }
        
        // The edit may have moved the primary caret, so the vertical target is resynced to it.
        panel.LineColumnToXy(cursorPosition.Line, cursorPosition.Column, out targetVisualColumn, out _);
    }
    
    #endregion
    
    static Cursor()
    {
        // History holds resources from the open project, so it is dropped when the project closes.
        IDE.OnProjectClosed.DoEveryTime(() =>
        {
            History.Clear();
            HistoryIndex = 0;
        });
    }

    sealed record HistoricPosition(ResourceBase Resource, CursorPosition Cursor);
}
