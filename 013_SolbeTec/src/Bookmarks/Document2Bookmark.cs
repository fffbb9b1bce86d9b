/*
 * Marks a line of a document resource; two are the same place when resource and line match, and
 * ToString counts lines from one.
 */
using SolbeTec.Resources;

namespace SolbeTec
{
    /// <summary>A bookmark on a line (from 0) of a code document.</summary>
    public class Document2Bookmark : Bookmark
    {
        public DocumentLink Link { get; }
        public int Line { get; set; }

        public Document2Bookmark(DocumentLink _link, int _line)
        {
            Link = _link;
            Line = _line;
        }

        public override bool SamePlace(Bookmark _other) => _other is Document2Bookmark d && d.Line == Line && d.Link?.Resource == Link?.Resource;

        public override string ToString() => $"{_id}: {Link?.Resource?.name} line {Line + 1}";
    }
}
