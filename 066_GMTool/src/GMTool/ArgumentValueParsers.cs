using GMTool.Library;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GMTool;

public static class ArgumentValueParsers
{
  /// <summary>
  /// Splits a value specification string into one or more alternative segments.
  /// </summary>
  /// <param name="spec">Specification string. '|' separates alternatives; spaces separate tokens within a single alternative.</param>
  /// <returns>A collection of alternatives, where each element is an array of tokens for that alternative.</returns>
  /// <remarks>
  /// Example: "NUDGE n n n | NUDGE RESET | GAIN n n n".
  /// </remarks>
  public static List<string[]> SplitSpec(string spec)
  {
    // Each alternative becomes its own token array, so "NUDGE n n n | NUDGE RESET" gives
    // ["NUDGE","n","n","n"] and ["NUDGE","RESET"]. An empty alternative gives a zero-token array,
    // which matches only blank input.
    return spec.Split('|').Select(alt => alt.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries)).ToList();
  }

  /// <summary>
  /// Attempts to validate and parse an input string against a specification string.
  /// </summary>
  /// <param name="argumentName">Argument name used in diagnostic output.</param>
  /// <param name="input">User-supplied input string.</param>
  /// <param name="spec">Specification string defining one or more alternatives; tokens in all caps are treated as literals.</param>
  /// <param name="output">On success, receives the validated tokens as given by the user.</param>
  /// <returns>True if the input matches one of the specification alternatives; otherwise, false.</returns>
  /// <remarks>
  /// Expected usage example: "--offset NUDGE RESET".
  /// </remarks>
  public static bool TryParseValueBySpec(string argumentName, string input, string spec, out string[] output)
  {
    var alternatives = SplitSpec(spec);
    // Only spaces separate tokens here, so a tab stays inside its token.
    string[] givenTokens = input.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);

    // Find only SPEC alternatives that have the same number of tokens given by the user.
    foreach (var alt in alternatives)
    {
      // Alternatives are tried in spec order and the first full match wins. "NUDGE 1 2 3" has four
      // tokens, so only four-token alternatives are checked.
      if (givenTokens.Length == alt.Length)
      {
        bool algoSuccess = true;

        for (int index = 0; index < alt.Length; index++)
        {
          var tok = alt[index];

          // A spec token that is neither all caps nor "n", such as "x" or "Mode", has no check and
          // accepts any user token in that position.
          if (IsAllCapsLiteral(tok))
          {
            // Token is a literal, so compare directly with the corresponding user token.
            if (!string.Equals(tok, givenTokens[index], StringComparison.OrdinalIgnoreCase))
            {
              algoSuccess = false;
              break;
            }
          }
          else if (tok == "n")
          {
            // Token is a number placeholder, so the corresponding user token must be an integer.
            if (!int.TryParse(givenTokens[index], out var _))
            {
              algoSuccess = false;
              break;
            }
          }
        }

        if (algoSuccess)
        {
          // The output keeps the user's own casing, so "nudge reset" is returned as typed, not as
          // "NUDGE RESET".
          output = givenTokens;
          return true;
        }
      }
    }

    // This is printed once, and only after every alternative has failed.
    ConsoleWriter.WriteLine($"Invalid value '{input}' for '{argumentName}' argument.  Expected format: {spec}");

    output = [];
    return false;
  }

  /// <summary>
  /// Determines whether the specified value consists exclusively of uppercase letters, hyphens and underscores.
  /// </summary>
  /// <param name="specToken">Token taken from a specification string.</param>
  /// <returns>
  /// True if the specified value is non-empty and contains only uppercase letters, hyphens and underscores; otherwise, false.
  /// </returns>
  /// <remarks>
  /// Expected usage example: '--offset NUDGE RESET'.
  /// </remarks>
  static private bool IsAllCapsLiteral(string specToken) =>
    !string.IsNullOrEmpty(specToken) &&
    specToken.All(character => (character >= 'A' && character <= 'Z') || character == '-' || character == '_');
}
