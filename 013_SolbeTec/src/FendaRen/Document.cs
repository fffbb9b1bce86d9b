using System;
using System.Collections.Generic;

namespace FendaRen
{
    /// <summary>
    /// A document of the older text editor (the code editor 021 replaces it; the output windows still show their text
    /// in it): its text by line, appended to, replaced or cut at the top.
    /// </summary>
    public class Document
    {
        private readonly List<string> m_lines = new List<string> { string.Empty };
        private readonly object m_lock = new object();
        private readonly List<LineId> m_breakpoints = new List<LineId>();

        public string Name { get; }
        public SolbeTec.TextEditor.IDocumentSettings Settings { get; set; }

        public Document(string _name = null, string _text = null, SolbeTec.TextEditor.IDocumentSettings _settings = null)
        {
            Name = _name;
            Settings = _settings;
            SetText(_text ?? string.Empty);
        }

        public virtual string GetTextForLine(int _line)
        {
            lock (m_lock)
                return _line >= 0 && _line < m_lines.Count ? m_lines[_line] : string.Empty;
        }

        public int GetLineCount()
        {
            lock (m_lock)
                return m_lines.Count;
        }

        public virtual string GetText()
        {
            lock (m_lock)
                return string.Join("\n", m_lines);
        }

        public virtual void SetText(string _text)
        {
            lock (m_lock)
            {
                m_lines.Clear();
                m_lines.AddRange(Split(_text));
            }
        }

        /// <summary>Adds the text at the end (its first line continues the last line).</summary>
        public void AppendText(string _text)
        {
            var lines = Split(_text);
            lock (m_lock)
            {
                m_lines[m_lines.Count - 1] += lines[0];
                for (int i = 1; i < lines.Length; i++)
                    m_lines.Add(lines[i]);
            }
        }

        /// <summary>Removes _count lines from _first (at least one line, maybe empty, stays).</summary>
        public void DeleteLines(int _first, int _count)
        {
            lock (m_lock)
            {
                _count = Math.Min(_count, m_lines.Count - _first);
                if (_first >= 0 && _count > 0)
                    m_lines.RemoveRange(_first, _count);
                if (m_lines.Count == 0)
                    m_lines.Add(string.Empty);
            }
        }

        private static string[] Split(string _text) => (_text ?? string.Empty).Replace("\r\n", "\n").Split('\n');

        /// <summary>Whether the code is checked for syntax errors as it changes.</summary>
        public bool AllowSyntaxCheck { get; set; } = true;

        /// <summary>Raised with the view that changed the document.</summary>
        public SolbeTec.Core.Utils.WeakEvent<System.Action<DocumentView>> OnDocumentChanged { get; } = new SolbeTec.Core.Utils.WeakEvent<System.Action<DocumentView>>();
        /// <summary>The resource whose code the document holds.</summary>
        public SolbeTec.Resources.ResourceBase LookupId { get; set; }

        /// <summary>The lines marked with breakpoints (each with its breakpoint's id).</summary>
        public IReadOnlyList<LineId> Breakpoints => m_breakpoints;

        public void SetBreakpoints(List<LineId> _lines)
        {
            m_breakpoints.Clear();
            m_breakpoints.AddRange(_lines);
        }

        public void AddBreakpoint(LineId _line) => m_breakpoints.Add(_line);

        public void RemoveBreakpoint(int _id) => m_breakpoints.RemoveAll(_l => _l.Id == _id);
    }
}
