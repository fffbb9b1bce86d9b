namespace FendaRen
{
    /// <summary>A document of the older text editor (the code editor 021 replaces it): its text by line.</summary>
    public abstract class Document
    {
        private readonly List<LineId> m_breakpoints = new List<LineId>();

        public abstract string GetTextForLine(int _line);

        public abstract string GetText();

        /// <summary>Replaces the text (its views are told through OnDocumentChanged).</summary>
        public abstract void SetText(string _text);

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
