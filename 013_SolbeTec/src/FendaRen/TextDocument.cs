using System;
using System.Linq;

namespace FendaRen
{
    /// <summary>
    /// A plain text document of the older text editor and its view (no file declares them; written from their callers:
    /// the visual editor's live preview and search box): the text, by line; nothing is selected or searched.
    /// </summary>
    public class TextDocument : Document
    {
        private string m_text;
        private readonly TextDocumentView m_view;

        public TextDocument(string _text)
        {
            m_text = _text ?? string.Empty;
            m_view = new TextDocumentView(this);
        }

        public DocumentView View => m_view;

        public override string GetText() => m_text;

        public override void SetText(string _text)
        {
            m_text = _text ?? string.Empty;
            OnDocumentChanged.Throw(m_view);
        }

        public override string GetTextForLine(int _line)
        {
            var lines = m_text.Split('\n');
            return _line >= 0 && _line < lines.Length ? lines[_line] : string.Empty;
        }
    }

    public class TextDocumentView : DocumentView
    {
        private readonly TextDocument m_document;

        public TextDocumentView(TextDocument _document)
        {
            m_document = _document;
        }

        public override Document GetDocument() => m_document;
        public override bool ReadOnly => false;
        public override bool HasSelection() => false;
        public override string GetSelectedText() => string.Empty;

        public override bool GetSelectionStart(out int _line, out int _column)
        {
            _line = _column = 0;
            return false;
        }

        public override void GotoPositionInEditor(string _matched, int _line, int _column)
        {
        }

        public override void ReplaceSearchString(string _text, bool _undoable)
        {
        }
    }
}
