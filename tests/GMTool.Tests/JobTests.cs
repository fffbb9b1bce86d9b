/*
 * Runs the tool's command line in-process through Tool.Run, which returns the exit code and the
 * text written, and checks that a registered command gets its arguments, that HELP lists the
 * commands, and that an unknown command fails.
 */
namespace GMTool.Tests;

public class JobTests
{
  [Fact]
  public void CommandLineRunsRegisteredCommandWithItsArguments()
  {
    // Argument names match in any case; the output shows them upper-cased, and LOUD, not given,
    // prints its default FALSE.
    var (code, output) = Tool.Run("roll", "sides=6", "COUNT=3", "SEED=42");
    // The output is the failure message, so a failed run shows what the tool wrote.
    Assert.True(code == 0, output);
    Assert.Contains("rolled SIDES=6 COUNT=3 LOUD=FALSE SEED=42", output);
    Assert.Contains("GMTool Successful", output);
  }

  [Fact]
  public void HelpListsTheRegisteredCommands()
  {
    var (code, output) = Tool.Run("HELP");
    Assert.True(code == 0, output);
    Assert.Contains("Available Commands:", output);
    // HELP shows each command with its description, subcommands by their full path, and arguments
    // with their descriptions.
    foreach (var name in new[] { "CLI - Command Line Interface", "ROLL - Roll dice", "DICE - Dice commands", "DICE ROLL", "SIDES = <Sides of each die>" })
      Assert.Contains(name, output);
  }

  [Fact]
  public void UnknownCommandFailsWithCodeOneAndGeneralHelp()
  {
    var (code, output) = Tool.Run("JUGGLE", "BALLS=3");
    // An unknown command exits with 1 and prints no success banner.
    Assert.Equal(1, code);
    Assert.Contains("Available Commands:", output);
    Assert.DoesNotContain("Successful", output);
  }
}
