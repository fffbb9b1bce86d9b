/*
 * Checks how the command line is parsed. Command names bind to the deepest registered subcommand,
 * argument names match in any case, and switches count only before the command. Defaults can be
 * set and read back. The interactive CLI and SCRIPT run one line at a time until EXIT, the end of
 * input or a failing line.
 */
namespace GMTool.Tests;

public class ParseRuleTests
{
  /// <summary>
  /// Rows: "dice Roll" reaches DICE ROLL in any case; DICE alone fails and shows its subcommands; a
  /// missing required SIDES fails; "SIDES=" with its value as the next argument still binds, a bare
  /// "loud" sets the flag and the unknown COLOUR is ignored; giving the flag LOUD a value is an
  /// error.
  /// </summary>
  [Theory]
  [InlineData(new[] { "dice", "Roll", "SIDES=8" }, 0, "rolled SIDES=8 COUNT=1 LOUD=FALSE")]
  [InlineData(new[] { "DICE" }, 1, "DICE ROLL")]
  [InlineData(new[] { "ROLL", "COUNT=2" }, 1, "Missing Argument: SIDES")]
  [InlineData(new[] { "ROLL", "SIDES=", "8", "loud", "COLOUR=red" }, 0, "rolled SIDES=8 COUNT=1 LOUD=TRUE")]
  [InlineData(new[] { "ROLL", "SIDES=6", "LOUD=TRUE" }, 1, "Argument 'LOUD' is a flag")]
  public void ArgumentsBindToTheDeepestMatchingCommand(string[] args, int code, string expected)
  {
    var (actualCode, output) = Tool.Run(args);
    Assert.Equal(code, actualCode);
    Assert.Contains(expected, output);
  }

  [Fact]
  public void LeadingSwitchesAreRemovedOnlyAtTheStart()
  {
    // QUIET and ECHO come before ROLL, so they are switches; with QUIET the roll line is the whole
    // output, with no success banner.
    var (code, output) = Tool.Run("QUIET", "ECHO", "ROLL", "SIDES=6");
    Assert.Equal(0, code);
    Assert.Equal("rolled SIDES=6 COUNT=1 LOUD=FALSE SEED=0", output.Trim());
    Assert.True(GMTool.EchoCommands);

    (code, output) = Tool.Run("ROLL", "SIDES=6", "QUIET");
    Assert.Equal(0, code);
    Assert.Contains("GMTool Successful", output);
    Assert.False(GMTool.EchoCommands);
  }

  [Fact]
  public void DefaultsSetChangesTheDefaultThatGetShowsAndCommandsUse()
  {
    // GET shows the argument name as typed ("count") but the command upper-cased; setting the
    // unknown NOPE fails without changing COUNT.
    var (code, output) = Tool.RunWithInput(
      "DEFAULTS SET ROLL COUNT=4\nDEFAULTS GET roll count\nROLL SIDES=6\nDEFAULTS SET ROLL NOPE=3\nDEFAULTS GET ROLL COUNT\nEXIT\n", "CLI");
    Assert.Equal(0, code);
    Assert.Contains("rolled SIDES=6 COUNT=4", output);
    Assert.Contains("Default for ROLL.count: 4", output);
    Assert.Contains("Default for ROLL.COUNT: 4", output);
    Assert.Contains("Could not find argument on : ROLL", output);
  }

  [Fact]
  public void CliRefusesCommandsNotForCliAndHidesThemInHelp()
  {
    // The nested CLI is refused but the session goes on; the ROLL after EXIT never runs.
    var (code, output) = Tool.RunWithInput("CLI\nHELP\nROLL SIDES=6\nEXIT\nROLL SIDES=7\n", "CLI");
    Assert.Equal(0, code);
    Assert.Contains("Command not available for use on this command line.", output);
    Assert.Contains("ROLL - Roll dice", output);
    Assert.DoesNotContain("SCRIPT - ", output);
    Assert.Contains("rolled SIDES=6", output);
    Assert.DoesNotContain("SIDES=7", output);
  }

  [Fact]
  public async Task CliEndsAtTheEndOfItsInput()
  {
    // Without EXIT: the prompt ends when its input does (a TimeoutException when it doesn't).
    var (code, output) = await Task.Run(() => Tool.RunWithInput("ROLL SIDES=6\n", "CLI")).WaitAsync(TimeSpan.FromSeconds(30));
    Assert.Equal(0, code);
    Assert.Contains("rolled SIDES=6", output);
  }

  /// <summary>
  /// Rows: comment lines, CRLF endings, a quoted value with a space, and a nested SCRIPT that
  /// doesn't stop the run; extra spaces, tabs and blank lines are tolerated; an unknown command
  /// stops the script with code 1. Nothing after the stop runs, so SIDES=99 never appears.
  /// </summary>
  [Theory]
  [InlineData("# roll twice\r\nROLL SIDES=\"big die\" COUNT=2\r\nSCRIPT PATH=x\r\nDICE ROLL SIDES=20 LOUD\r\nEXIT\r\nROLL SIDES=99\r\n", 0, "rolled SIDES=20 COUNT=1 LOUD=TRUE")]
  [InlineData("  ROLL SIDES=\"big die\"  COUNT=2\n \t \nDICE  ROLL SIDES=20\tLOUD\nEXIT\nROLL SIDES=99\n", 0, "rolled SIDES=20 COUNT=1 LOUD=TRUE")]
  [InlineData("ROLL SIDES=6\nJUGGLE\nROLL SIDES=99\n", 1, "Unknown Command: JUGGLE")]
  public void ScriptRunsEachLineUntilExitOrFailure(string script, int code, string expected)
  {
    string path = Path.GetTempFileName();
    File.WriteAllText(path, script);
    // The temp file is deleted before the asserts, so a failing assert does not leave it behind.
    var (actualCode, output) = Tool.Run("SCRIPT", "PATH=" + path);
    File.Delete(path);
    Assert.Equal(code, actualCode);
    Assert.Contains(expected, output);
    // The first ROLL line runs in every row: with the quoted "big die" and COUNT=2 in the passing
    // scripts, and the plain SIDES=6 in the failing one.
    Assert.Contains("rolled SIDES=" + (code == 0 ? "big die COUNT=2" : "6 COUNT=1"), output);
    Assert.DoesNotContain("SIDES=99", output);
  }
}
