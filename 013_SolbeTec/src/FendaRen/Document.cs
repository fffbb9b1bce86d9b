namespace FendaRen
{
    /// <summary>A document of the older text editor (the code editor 021 replaces it): its text by line.</summary>
    public abstract class Document
    {
        public abstract string GetTextForLine(int _line);
    }
}
