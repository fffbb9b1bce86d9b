namespace FendaRen
{
    /// <summary>A document of the older text editor (the code editor 021 replaces it): its text by line.</summary>
    public abstract class Document
    {
        public abstract string GetTextForLine(int _line);

        /// <summary>Raised with the view that changed the document.</summary>
        public SolbeTec.Core.Utils.WeakEvent<System.Action<DocumentView>> OnDocumentChanged { get; } = new SolbeTec.Core.Utils.WeakEvent<System.Action<DocumentView>>();
    }
}
