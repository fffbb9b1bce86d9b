using GMTool.Commands;
using GMTool.Library;

// GMTool keeps its state in statics (command table, interface mode, console), so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GMTool.Tests;

/// <summary>A small test command: writes the values it was given.</summary>
class RollCommand : LeafCommand
{
  public override string Description => "Roll dice";
  readonly Dictionary<string, CommandArg> mArgs = new(StringComparer.OrdinalIgnoreCase)
  {
    { "SIDES", CommandArg.Mandatory("Sides of each die") },
    { "COUNT", CommandArg.Optional("How many dice", "1") },
    { "LOUD", CommandArg.Flag("Shout the result") },
  };
  public override Dictionary<string, CommandArg> Args => mArgs;
  public override Task<bool> Execute()
  {
    ConsoleWriter.WriteLine($"rolled SIDES={mArgs["SIDES"].Value} COUNT={mArgs["COUNT"].Value} LOUD={mArgs["LOUD"].Value} SEED={GMTool.GlobalArguments!["SEED"].Value}");
    return Task.FromResult(true);
  }
}

class DiceGroup : CommandGroup
{
  public override string Description => "Dice commands";
  public override (string, ICommand)[] Group => [("ROLL", new RollCommand())];
}

class TestGlobals : GlobalArguments
{
  public override Dictionary<string, CommandArg> Args { get; } = new() { { "SEED", CommandArg.Optional("Random seed", "0") } };
}

static class Tool
{
  /// <summary>Runs one command line the way ProjectTool's Main does: a fresh command table, Initialise, Parse.</summary>
  public static (int code, string output) RunWithInput(string stdin, params string[] args)
  {
    var commands = new Dictionary<string, ICommand>(StringComparer.OrdinalIgnoreCase)
    {
      { "CLI", new CLICommand() },
      { "SCRIPT", new ScriptCommand() },
      { "HELP", new HelpCommand() },
      { "DEFAULTS", new DefaultsCommand() },
      { "ROLL", new RollCommand() },
      { "DICE", new DiceGroup() },
      { "VERSION", new VersionCommand() },
      { "EXIT", new ExitCommand() },
    };
    // What a new process starts with.
    GMTool.Interface = GMTool.ToolInterface.ONESHOT;
    GMTool.ProcessCommands = true;
    new HelpCommand().Parse([]);

    var output = new StringWriter();
    var (oldOut, oldIn) = (Console.Out, Console.In);
    Console.SetOut(output);
    Console.SetIn(new StringReader(stdin));
    try
    {
      string[] rest = GMTool.Initialise(commands, new TestGlobals(), args);
      return (GMTool.Parse(rest).GetAwaiter().GetResult(), output.ToString());
    }
    finally
    {
      Console.SetOut(oldOut);
      Console.SetIn(oldIn);
    }
  }

  public static (int code, string output) Run(params string[] args) => RunWithInput("", args);
}
