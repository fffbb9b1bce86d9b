/*
 * Serves a fixed string as a TextReader and prints each line to the console as it is read, so fed
 * input shows up in the console output.
 */
namespace MelbeNo;

using System.IO;

internal class EchoingTextReader : TextReader
{
    private readonly StringReader stringReader;

    public EchoingTextReader(string input)
    {
        stringReader = new StringReader(input);
    }

    public override string? ReadLine()
    {
        var line = stringReader.ReadLine();
        // A null line marks the end of the input and is passed on without being echoed.
        if (line != null)
        {
            Console.WriteLine(line);
        }
        return line;
    }

    protected override void Dispose(bool disposing)
    {
        stringReader.Dispose();
        base.Dispose(disposing);
    }
}
