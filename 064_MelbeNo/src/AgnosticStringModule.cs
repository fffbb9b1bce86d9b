/*
 * Splits text into lines whatever its line-ending style, by first dropping every carriage return.
 */
namespace MelbeNo;

public static class AgnosticStringModule
{
    public static string[] SplitIntoLines(string s)
    {
        s = s.Replace("\r", "");
        return s.Split('\n');
    }
}
