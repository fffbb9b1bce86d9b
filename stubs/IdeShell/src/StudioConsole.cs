// Stands in for the IDE's console (SolbeTec.Core.Utils.StudioConsole), whose lines the output
// panel shows: headless, they go to standard output.
namespace SolbeTec.Core.Utils
{
    public class StudioConsole
    {
        public static void WriteLine(string _string)
        {
            System.Console.WriteLine(_string);
        }
    }
}
