using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace PrefabPluginTests.Library
{
    /// <summary>
    /// Parses and executes commands in <see cref="Run"/> based on chosen syntax, registered commands via <see cref="Add"/> and must be set in advance before any <see cref="Run"/> via <see cref="Validation"/>.
    /// E.g. "(replace source with target) | (cleanup) | (unload)".
    /// Each command inside a () pair is split into its components, stripped of leading and trailing whitespace (i.e. trimmed) and executed sequentially.
    /// |  separates different commands.
    /// Extra whitespace is stripped.
    /// </summary>
    public class CommandProcessor
    {
        private readonly Dictionary<string, Action<string>> _commands = new();
        private string _pattern = string.Empty;
        private Regex? _validationRegex;

        public void Add(string name, Action<string> handler)
        {
            // Registering an existing name replaces its handler.
            _commands[name] = handler ?? throw new ArgumentNullException(nameof(handler));
        }

        /// <summary>
        /// Specify a pattern beforehand e.g. for param2 command:
        /// (param1) | (param2 subparamA subparamB)
        /// </summary>
        /// <param name="pattern"></param>
        /// <exception cref="ArgumentException"></exception>
        public void Validation(string pattern)
        {
            if (string.IsNullOrWhiteSpace(pattern))
                throw new ArgumentException("Pattern cannot be empty.", nameof(pattern));

            _pattern = pattern;

            // Convert each parenthesized command group of the pattern into an escaped regex group.
            string regexPattern = Regex.Replace(pattern, @"\(([^)]+)\)|[\s|]+", m =>
            {
                // Separators and whitespace between groups are dropped, as in the input signature.
                if (!m.Groups[1].Success)
                    return string.Empty;
                // m.Groups[1] is the command inside parentheses e.g. "replace a with b"; only its name is kept.
                string cmd = Regex.Escape(m.Groups[1].Value.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? string.Empty);
                return @"(\(" + cmd + @"\))";
            });

            // Anchored, so the whole signature must match, not a substring.
            _validationRegex = new Regex("^" + regexPattern + "$", RegexOptions.Compiled);
        }

        /// <summary>
        /// See <see cref="CommandProcessor"/>
        /// </summary>
        /// <param name="input"></param>
        /// <exception cref="InvalidOperationException"></exception>
        public void Run(string input)
        {
            if (_commands.Count == 0)
                throw new InvalidOperationException("No commands registered.");

            // Empty segments are dropped, so "a||b" yields two commands. Empty input yields an
            // empty signature, which must still match the pattern.
            var parts = input.Split('|', StringSplitOptions.RemoveEmptyEntries)
                             .Select(p => p.Trim())
                             .ToArray();

            // Parse each command into (commandName, argument)
            var commandPairs = parts.Select(p =>
            {
                // The first space splits the name from the argument, and the rest is kept whole.
                // For example, "replace source with target" gives ("replace", "source with
                // target").
                int spaceIdx = p.IndexOf(' ');
                if (spaceIdx < 0)
                    return (Command: p.Trim(), Argument: "");
                return (Command: p.Substring(0, spaceIdx).Trim(), Argument: p.Substring(spaceIdx + 1).Trim());
            }).ToList();

            // Build string for validation: list of command names parenthesized e.g. "(replace)(cleanup)"
            string inputSignature = string.Concat(commandPairs.Select(p => $"({p.Command})"));

            // Validate
            if (_validationRegex == null || !_validationRegex.IsMatch(inputSignature))
                throw new InvalidOperationException($"Command sequence '{inputSignature}' must match pattern: {_pattern}.");

            // Execute commands in sequence
            foreach (var (command, argument) in commandPairs)
            {
                // An unknown name throws mid-sequence, after earlier handlers have already run.
                if (!_commands.TryGetValue(command, out var handler))
                    throw new InvalidOperationException($"Unknown command '{command}'.");
                handler(argument);
            }
        }
    }

}
