#region

using System;
using System.Collections.Generic;
using SolbeTec.Plugins.CodeEditor2.Model;

#endregion

namespace SolbeTec.Plugins.CodeEditor2.Buffer;

#region public sealed class TextEditInfo

/// <summary>
/// Information about an edit operation.
/// </summary>
public sealed class TextEditInfo
{
    #region Private Values

    /// <summary>
    /// Cursor modes and the appendable flag are kept as bytes; the properties convert to and from
    /// eCursorMode and bool.
    /// </summary>
    private byte cursorMode;
    private byte postOpCursorMode;
    private byte appendable;

    private readonly Selection selection;
    private readonly Cursor cursor;
    private readonly TextBuffer buffer;

    #endregion

    /// <summary>
    /// The start position of the cursor.
    /// </summary>
    public CursorPosition CursorStart { get; }

    /// <summary>
    /// The end position of the cursor.
    /// </summary>
    /// <remarks>
    /// This property can be set if, for example, you're doing text deletions that need to move the cursor backwards.
    /// </remarks>
    public CursorPosition CursorEnd { get; set; }

    /// <summary>
    /// The anchor of the selection's start if there is one.
    /// </summary>
    public CursorPosition SelectionAnchor { get; }

    /// <summary>
    /// A list of the cursor's children at the time the edit was started..
    /// </summary>
    public IReadOnlyList<CursorPosition> PreCursorChildren { get; }

    /// <summary>
    /// A list of the cursor's children at the time the edit was finished.
    /// </summary>
    public IReadOnlyList<CursorPosition> PostCursorChildren { get; private set; }

    /// <summary>
    /// The cursor mode before the operation.
    /// </summary>
    public eCursorMode CursorMode
    {
        get => (eCursorMode)cursorMode;
        set => cursorMode = (byte)value;
    }

    /// <summary>
    /// The cursor mode used for the post operation cursor.
    /// </summary>
    /// <remarks>
    /// This property can be updated if due to some text operation,
    /// the cursor mode of the post operation cursor is different.
    /// </remarks>
    public eCursorMode PostOpCursorMode { get => (eCursorMode)postOpCursorMode; set => postOpCursorMode = (byte)value; }

    /// <summary>
    /// Whether the N changes will be appended as a single change to the N-1
    /// changes.
    /// </summary>
    /// <remarks>
    /// When placing the N changes in the changelist, they will be
    /// appended as one change to the previous changelist
    /// entry. for the undo-mechanism, this means all will have to be
    /// undone once another undo is triggered, hence the name. This should
    /// only be set if at the end of the list of changes will be another
    /// text edit that cannot be inverted, such as a deletion and
    /// re-insertion due to tab indentations.
    /// </remarks>
    public bool Appendable { get => appendable != 0; set => appendable = (byte)(value ? 1 : 0); }

    /// <summary>
    /// Information about the text change.
    /// </summary>
    public TextChangeInfo ChangeInfo { get; private set; }

    #region TextEditInfo()

    /// <summary>
    /// Constructs a new <see cref="TextEditInfo" /> instance.
    /// </summary>
    /// <param name="buffer">The buffer the edit refers to.</param>
    /// <param name="appendable">Whether the edit info can accept more operations.</param>
    /// <param name="selection">The selection the edit refers to.</param>
    /// <param name="cursor">The cursor.</param>
    /// <exception cref="ArgumentNullException">If <paramref name="buffer" />, <paramref name="selection" />, or
    /// <paramref name="cursor" /> are <see langword="null" />.</exception>
    public TextEditInfo(TextBuffer buffer, bool appendable, Selection selection, Cursor cursor)
    {
        this.buffer = buffer ?? throw new ArgumentNullException(nameof(buffer));
        // Set before the null checks on selection and cursor, but the instance is never returned
        // if those throw.
        Appendable = appendable;
        this.selection = selection ?? throw new ArgumentNullException(nameof(selection));
        this.cursor = cursor ?? throw new ArgumentNullException(nameof(cursor));

        // An invalid selection leaves SelectionAnchor at its default and records the mode as None,
        // so undo does not restore a stale selection.
        if (selection.IsValid())
        {
            CursorMode = selection.Type;
            SelectionAnchor = selection.AnchorStart with { };
        }
        else
        {
            CursorMode = eCursorMode.None;
        }

        CursorStart = cursor.AsPositionSnapshot();
        // Sized to the current child count so the snapshot list does not need to grow.
        var preChildren = new List<CursorPosition>(cursor.Children.Count);
        foreach (var child in cursor.Children)
        {
            // Each child is copied with an empty with-expression, so later cursor moves during the
            // edit leave this pre-edit record unchanged.
            preChildren.Add(child with { });
        }

        PreCursorChildren = preChildren;
        // Empty until End runs; readers before End see no post-edit children rather than null.
        PostCursorChildren = Array.Empty<CursorPosition>();
    } // TextEditInfo ()

    #endregion

    #region End()

    /// <summary>
    /// Tells the info that the situation is done.
    /// </summary>
    public void End()
    {
        // End must run after the edit is applied, since the post-edit cursor, mode and children
        // are all read here from live state.
        CursorEnd = cursor.AsPositionSnapshot();
        PostOpCursorMode = selection.IsValid() ? selection.Type : eCursorMode.None;
        var postChildren = new List<CursorPosition>(cursor.Children.Count);
        foreach (var child in cursor.Children)
        {
            postChildren.Add(child with { });
        }

        PostCursorChildren = postChildren;
        // GetChangeInfo may return null when the buffer has no change to report; listeners are
        // then not notified.
        ChangeInfo = buffer.GetChangeInfo();
        if(ChangeInfo is not null)
        {
            // Listeners receive only the line range from the change info, for example lines 3 to 5
            // after a three-line edit.
            buffer.OnEditComplete.Throw(null, ChangeInfo.LineFrom, ChangeInfo.LineTo);
        }
    } // End ()

    #endregion
} // class TextEditInfo

#endregion
