/*
 * Keeps the undo and redo history of a TextBuffer as a list of edit groups with a head index.
 * Entries before m_undoHead are undoable, and those from the head onward are redoable. BeginEdit
 * opens a group, PushInsert and RecordEdit add operations to it, and the group is committed when
 * the next group starts or when Undo runs. Consecutive appendable edits share one group, with
 * typed text gathered in an InsertBuffer and flushed as one operation. A size limit drops the
 * oldest group, and an original-state marker lets callers tell when undo has returned to that
 * state.
 */
using System.Collections.Generic;

using SolbeTec.Plugins.CodeEditor2;


namespace SolbeTec.Plugins.CodeEditor2.Buffer;

internal class TextEditStack
{
    /// <summary>
    /// A value of -1 means history is uncapped, 0 disables the stack (see Enabled), and any other
    /// value is the maximum number of stored groups.
    /// </summary>
    private int m_undoStackLimit = -1;
    private int m_undoHead;
    /// <summary>
    /// The m_undoHead value that matches the state marked as original; UndoneToStart compares
    /// against it.
    /// </summary>
    private int m_undoOriginalState;
    private TextEditInfo m_editInfo;
    private List<TextEditGroup> m_editList;
    /// <summary>
    /// Set permanently once the oldest group has been discarded, after which UndoneToStart can
    /// never again report true.
    /// </summary>
    private bool m_bUndoStackTruncated;
    private TextEditGroup m_activeGroup;
    private List<TextEditOp> m_opList;
    private readonly TextBuffer m_owner;
    private readonly InsertBuffer m_insertBuffer;

    public bool Enabled => (m_undoStackLimit != 0);

    public TextEditStack(TextBuffer _buffer, int _undoStackLimit)
    {
        m_owner = _buffer;
        m_insertBuffer = new InsertBuffer();
        m_undoHead = m_undoOriginalState = 0;
        m_undoStackLimit = _undoStackLimit;
        m_editList = new List<TextEditGroup>();
        m_activeGroup = null;
        m_opList = new List<TextEditOp>();
    }

    public bool UndoneToStart()
    {
        return Enabled && (!m_bUndoStackTruncated && m_undoHead == m_undoOriginalState);
    }

    public void MarkCurrentStateAsOriginal()
    {
        // Count edit group already pushed to undo stack
        if (m_activeGroup == null)
        {
            m_undoOriginalState = m_undoHead;
        }
        else
        {
            // One more group in the undo stack when not yet finalized
            m_undoOriginalState = m_undoHead + 1;
        }
    }

    public void BeginEdit(TextEditInfo _info)
    {
        m_editInfo = _info;

        // A new group starts unless both the current group and the incoming edit are appendable,
        // so a run of appendable edits undoes as one step.
        if (m_activeGroup is null || !m_activeGroup.EditInfo.Appendable || !_info.Appendable)
        {
            //push old group to undo stack so we can clear the redo stack (and break undo combinations)
            BeginGroup(_info);
        }
    }

    private void BeginGroup(TextEditInfo _info)
    {
        // Redo entries are cleared before the old group is committed, so the group lands at the
        // head. In the other order, with groups A B C and head 1, the new group would go after B
        // and C, leaving them as undo history.
        ClearRedo();
        EndGroup();
        m_activeGroup = new TextEditGroup(_info);
        m_opList.Clear();
    }

    private void ClearRedo()
    {
        if (m_undoHead < m_editList.Count)
        {
            m_editList.RemoveRange(m_undoHead, m_editList.Count - m_undoHead);
        }
    }

    private void EndGroup()
    {
        if (m_activeGroup is not null)
        {
            FlushInsertBuffer();

            // Groups with no operations are discarded. When the list is full, the oldest group is
            // removed first, so with a limit of 3 and three stored groups the count stays at 3.
            if (m_opList.Count > 0)
            {
                m_activeGroup.EditOps = m_opList.ToArray();
                m_opList.Clear();

                if (m_undoStackLimit != -1
                    && m_editList.Count >= m_undoStackLimit)
                {
                    m_editList.RemoveAt(0);
                    // After removing the first item all origin is presumed lost
                    m_bUndoStackTruncated = true;
                }

                m_editList.Add(m_activeGroup);
                m_undoHead = m_editList.Count;
            }
        }

        m_activeGroup = null;
    }

    private void FlushInsertBuffer()
    {
        if (!m_insertBuffer.IsEmpty())
        {
            // The group's cursor end is taken from the insert buffer before the buffer is flushed
            // into a single operation.
            m_activeGroup.EditInfo.CursorEnd = m_insertBuffer.GetEndPosition(m_owner);
            PushEdit(m_insertBuffer.Flush());
        }
    }

    private void PushEdit(TextEditOp _op)
    {
        if (m_activeGroup is not null)
        {
            m_opList.Add(_op);
        }
    }

    public void PushInsert(int startLine, int startColumn, int endLine, int endColumn, bool firstLineSplit, string _text)
    {
        if (m_activeGroup is null) return;

        if (m_activeGroup.EditInfo.Appendable)
        {
            TextPos pos = new TextPos(startLine, startColumn);
            // When the text cannot extend the buffered run, a new group is started with the latest
            // edit info. This flushes the old run into the previous group, and the text then
            // begins a new run.
            if (!m_insertBuffer.Append(_text, pos))
            {
                BeginGroup(m_editInfo);
                m_insertBuffer.Append(_text, pos);
            }
        }
        else
        {
            TextInsertOp op = new TextInsertOp(
                false, startLine, startColumn, endLine, endColumn, firstLineSplit, _text);
            PushEdit(op);
        }
    }

    public void RecordEdit(TextEditOp _op)
    {
        // Buffered typing is first flushed into its own group by starting a new one, so this
        // operation is not recorded ahead of text typed earlier.
        if (!m_insertBuffer.IsEmpty())
        {
            BeginGroup(m_editInfo);
        }

        PushEdit(_op);
    }

    public TextEditGroup? Undo()
    {
        // Committing the pending group first makes an undo right after typing revert that typing
        // rather than an earlier group.
        EndGroup();

        if (!CanUndo())
        {
            return null;
        }

        var group = m_editList[--m_undoHead];

        // Operations are undone from last to first, each called with redo false; Redo replays them
        // from first to last with true.
        for (int i = group.EditOps.Length - 1; i >= 0; i--)
        {
            group.EditOps[i].Execute(m_owner, false);
        }

        return group;
    }

    public TextEditGroup? Redo()
    {
        if (!CanRedo())
        {
            return null;
        }

        var group = m_editList[m_undoHead++];

        for (int i = 0; i < group.EditOps.Length; i++)
        {
            group.EditOps[i].Execute(m_owner, true);
        }

        return group;
    }

    /// <summary>
    /// Pending operations and buffered text count as undoable because Undo commits them before
    /// stepping back.
    /// </summary>
    internal bool CanUndo() => m_undoHead > 0 || m_opList.Count != 0 || !m_insertBuffer.IsEmpty();

    internal bool CanRedo() => m_undoHead < m_editList.Count;
}
