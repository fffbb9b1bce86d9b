using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SolbeTec.Core.Utils;
using TextMateSharp.Internal.Grammars.Reader;
using TextMateSharp.Internal.Types;
using TextMateSharp.Registry;
using TextMateSharp.Themes;

namespace SolbeTec.Plugins.CodeEditor2.TextMate;

/// <summary>
/// The grammars the editor knows: read from the *.tmLanguage.json files of the folders searched
/// (the editor's own CodeEditor2/Languages folder, then the packages' Languages folders). A file
/// whose scope is already known replaces the earlier grammar.
/// </summary>
public static class TextMateGrammarManager
{
    private sealed class Options : IRegistryOptions
    {
        public readonly Dictionary<string, IRawGrammar> Grammars = new();

        public IRawTheme GetTheme(string scopeName) => null;
        public IRawGrammar GetGrammar(string scopeName) => Grammars.GetValueOrDefault(scopeName);
        public ICollection<string> GetInjections(string scopeName) => null;
        /// <summary>No theme: the editor's own themes (TextMateTheme) style the scopes the grammar gives.</summary>
        public IRawTheme GetDefaultTheme() => new TextMateSharp.Internal.Themes.ThemeRaw();
    }

    private static readonly Options registryOptions = new();
    private static readonly List<TextMateGrammar> grammars = new();

    /// <summary>The plain-text grammar, for files no grammar claims.</summary>
    public static TextMateGrammar Empty { get; } = new TextMateGrammar("Plain Text", "text.plain", [], null, null);

    public static IReadOnlyList<TextMateGrammar> Grammars
    {
        get { lock (grammars) { return grammars.ToList(); } }
    }

    public static void SearchLanguages(string directory, SearchOption searchOption)
    {
        if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
            return;

        foreach (var path in Directory.GetFiles(directory, "*.tmLanguage.json", searchOption).OrderBy(p => p, StringComparer.Ordinal))
        {
            try
            {
                AddGrammar(path);
            }
            catch (Exception e)
            {
                Log.WriteLine(eLog.Error, $"TextMateGrammarManager - cannot read grammar '{path}': {e.Message}");
            }
        }
    }

    private static void AddGrammar(string path)
    {
        IRawGrammar raw;
        using (var reader = new StreamReader(path))
            raw = GrammarReader.ReadGrammarSync(reader);

        var scopeName = raw.GetScopeName();
        var fileTypes = raw.GetFileTypes()?.Select(x => x.StartsWith('.') ? x : "." + x).ToList() ?? new List<string>();
        lock (grammars)
        {
            registryOptions.Grammars[scopeName] = raw;
            // A new registry compiles the grammar again from the raw rules just read.
            var grammar = new Registry(registryOptions).LoadGrammar(scopeName);
            grammars.RemoveAll(g => g.ScopeName == scopeName);
            grammars.Add(new TextMateGrammar(raw.GetName() ?? scopeName, scopeName, fileTypes, path, grammar));
        }
        Log.WriteLine(eLog.Verbose, $"TextMateGrammarManager - {scopeName} from '{path}'");
    }

    /// <summary>The grammars that claim the file's extension (".gml"), case-insensitively.</summary>
    public static IEnumerable<TextMateGrammar> GetAllViaFileExtension(string path)
    {
        var extension = Path.GetExtension(path ?? "");
        if (string.IsNullOrEmpty(extension))
            return [];
        return Grammars.Where(g => g.FileTypes.Any(t => string.Equals(t, extension, StringComparison.OrdinalIgnoreCase)));
    }

    public static TextMateGrammar GetFirstViaScopeName(string scopeName)
    {
        return Grammars.FirstOrDefault(g => string.Equals(g.ScopeName, scopeName, StringComparison.OrdinalIgnoreCase));
    }
}
