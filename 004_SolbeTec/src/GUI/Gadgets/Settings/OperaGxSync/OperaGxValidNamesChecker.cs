/*
 * Accepts a non-blank name made only of letters, decimal digits, spaces and ! ? : . , ( ) ' & -;
 * for example "Hero's Quest: II" passes and "A_B" fails.
 */
using System.Text.RegularExpressions;

namespace SolbeTec.GUI.Gadgets.Settings.OperaGxSync
{
    public static class OperaGxValidNamesChecker
    {
        private static Regex regexPattern = new Regex(@"^[\p{L}\p{Nd}!? :.,()'&\-]*$");
        public static bool IsValid(string gameName)
        {
            if (string.IsNullOrWhiteSpace(gameName))
                return false;
            
            return regexPattern.Match(gameName).Success;
        }

    }
}
