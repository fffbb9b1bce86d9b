namespace FendaRen
{
    /// <summary>A view of a document of the older text editor: its caret (line, column) and whether it may be edited.</summary>
    public class DocumentView
    {
        private readonly Document m_document;

        public DocumentView(Document _document = null)
        {
            m_document = _document;
        }

        public virtual Document GetDocument() => m_document;

        public virtual bool ReadOnly { get; set; }
        /// <summary>The gadget that shows the view.</summary>
        public object Viewer { get; set; }
        public int CursorLine { get; private set; }
        public int CursorColumn { get; private set; }

        /// <summary>Whether the caret is at the end of the document (new text then keeps it there).</summary>
        public bool CursorAtEnd()
        {
            var document = GetDocument();
            if (document == null)
                return true;
            int last = document.GetLineCount() - 1;
            return CursorLine >= last && CursorColumn >= document.GetTextForLine(last).Length;
        }

        public void SetCursorToEnd()
        {
            var document = GetDocument();
            if (document == null)
                return;
            CursorLine = document.GetLineCount() - 1;
            CursorColumn = document.GetTextForLine(CursorLine).Length;
        }

        /// <summary>The view keeps no selection (its text is shown, not edited).</summary>
        public virtual bool HasSelection() => false;

        public virtual string GetSelectedText() => string.Empty;

        /// <summary>Where the selection starts (false when there is none).</summary>
        public virtual bool GetSelectionStart(out int _line, out int _column)
        {
            _line = CursorLine;
            _column = CursorColumn;
            return false;
        }

        /// <summary>Shows the text matched at the line and column: the caret goes there.</summary>
        public virtual void GotoPositionInEditor(string _matched, int _line, int _column)
        {
            CursorLine = _line;
            CursorColumn = _column;
        }

        /// <summary>Replaces the selected match with the text (_undoable: as one step of the undo history; none is selected in this view).</summary>
        public virtual void ReplaceSearchString(string _text, bool _undoable)
        {
        }

        /// <summary>Whether the code is coloured again as it is parsed; whether syntax errors are hidden.</summary>
        public bool RecolourOnParse { get; set; }
        public bool DisableSyntaxError { get; set; }

        /// <summary>Raised with the view and where its cursor moved to (the editor's arguments).</summary>
        public SolbeTec.Core.Utils.WeakEvent<System.Delegate> OnCursorMoved { get; } = new SolbeTec.Core.Utils.WeakEvent<System.Delegate>();

        public virtual void SelectAll()
        {
        }

        /// <summary>What the renderer draws of the lines (from the first, the count given): their text.</summary>
        public virtual object GetRenderData(int _firstLine, int _count) =>
            string.Join("\n", Enumerable.Range(_firstLine, _count).Select(GetDocument().GetTextForLine));
    }
}
