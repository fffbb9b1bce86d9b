/*
 * Prints the tool name and Version separated by a colon; with null Args and Parse returning false,
 * GetCommand accepts it with any trailing tokens.
 */
namespace TalreDor.Commands
{
    public class VersionCommand : ICommand
    {
        public string Description => "Displays the Version of this Tool";

        public bool Parse(string[]? _params) => false;

        public Dictionary<string, ICommand>? Commands => null;

        public Dictionary<string, CommandArg>? Args => null;

        public bool Execute()
        {
            Console.WriteLine(TalreDor.Name + " : " + TalreDor.Version);
            return true;
        }
    }
}
