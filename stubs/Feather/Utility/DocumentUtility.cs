// Stand-in for the Feather GML engine: text helpers for positions in a document.
namespace DalroMex.Feather.Utility;

public static class DocumentUtility
{
    private static bool IsNameChar(char c) => char.IsLetterOrDigit(c) || c == '_';

    /// <summary>
    /// The dotted name path (e.g. "a.b.c", cut after the name under the cursor) at a zero-based line
    /// and a column that points at the name or just past it. For a position inside a string, also
    /// its quote character and the column of the quote; otherwise '\0' and -1.
    /// </summary>
    public static void GetExpressionAtPosition(string content, int line, int column, out string text, out char quoteChar, out int quoteStartIndex)
    {
        text = null;
        quoteChar = '\0';
        quoteStartIndex = -1;
        if (content == null || line < 0) return;
        string[] lines = content.Split('\n');
        if (line >= lines.Length) return;
        string l = lines[line].TrimEnd('\r');

        // inside a string?
        for (int i = 0, open = -1; i < l.Length && i < column; i++)
        {
            if (l[i] == '"') { if (open < 0) open = i; else open = -1; }
            if (i == Math.Min(column, l.Length) - 1 && open >= 0) { quoteChar = '"'; quoteStartIndex = open; }
        }

        int at = Math.Min(column, l.Length - 1);
        if (at >= 0 && !IsNameChar(l[at]) && at > 0 && IsNameChar(l[at - 1])) at--;
        if (at < 0 || at >= l.Length || !IsNameChar(l[at]))
        {
            if (at >= 0 && at < l.Length && l[at] == '#')
            {
                int e = at;
                while (e < l.Length && (IsNameChar(l[e]) || l[e] == '#')) e++;
                text = l[at..e];
            }
            return;
        }

        int start = at, end = at;
        while (start > 0 && (IsNameChar(l[start - 1]) || (l[start - 1] == '.' && start > 1 && IsNameChar(l[start - 2])))) start--;
        while (end < l.Length && IsNameChar(l[end])) end++;
        if (start > 0 && l[start - 1] == '#') start--;
        text = l[start..end];
    }
}
