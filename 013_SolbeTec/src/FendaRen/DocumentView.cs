namespace FendaRen
{
    /// <summary>A view of a document of the older text editor.</summary>
    public abstract class DocumentView
    {
        public abstract Document GetDocument();
    }
}
