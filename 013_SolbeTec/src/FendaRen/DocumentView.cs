namespace FendaRen
{
    /// <summary>A view of a document of the older text editor.</summary>
    public abstract class DocumentView
    {
        public abstract Document GetDocument();

        /// <summary>The view edits nothing.</summary>
        public abstract bool ReadOnly { get; }

        public abstract bool HasSelection();

        public abstract string GetSelectedText();

        /// <summary>Where the selection starts (false when there is none).</summary>
        public abstract bool GetSelectionStart(out int _line, out int _column);

        /// <summary>Shows the text matched at the line and column, selected.</summary>
        public abstract void GotoPositionInEditor(string _matched, int _line, int _column);

        /// <summary>Replaces the selected match with the text (_undoable: as one step of the undo history).</summary>
        public abstract void ReplaceSearchString(string _text, bool _undoable);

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
