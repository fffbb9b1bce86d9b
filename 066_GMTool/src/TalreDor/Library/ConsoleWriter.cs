/*
 * Writes a heading, then a line of the underline character of equal length, so "AB" is followed by
 * "--"; a dash is used unless another character is given.
 */
namespace TalreDor.Library;

public static class ConsoleWriter
{
    public static void WriteUnderlined(string headingText)
    {
        WriteUnderlined(headingText, '-');
    }

    public static void WriteUnderlined(string headingText, char underlineChar)
    {
        System.Console.WriteLine(headingText);
        System.Console.WriteLine(new String(underlineChar, headingText.Length));
    }
}
