namespace FendaRen
{
    /// <summary>
    /// A marked line of a document (a breakpoint): its line and the id that follows it while the text moves (no file
    /// declares the class; written from its callers, the breakpoint manager).
    /// </summary>
    public class LineId
    {
        public int LineNum;
        public int Id;

        public LineId(int _lineNum, int _id)
        {
            LineNum = _lineNum;
            Id = _id;
        }
    }
}
