using System.Collections.Generic;
using TextMateSharp.Grammars;

namespace SolbeTec.Plugins.CodeEditor2.TextMate;

/// <summary>
/// A TextMate grammar read from a .tmLanguage.json file (tokenized by the TextMateSharp package),
/// or the plain-text grammar that gives each line one token.
/// </summary>
public sealed class TextMateGrammar
{
    public string Name { get; }
    public string ScopeName { get; }
    public IReadOnlyList<string> FileTypes { get; }
    public string SourcePath { get; }
    public TextMateTokenizer Tokenizer { get; }

    internal TextMateGrammar(string name, string scopeName, IReadOnlyList<string> fileTypes, string sourcePath, IGrammar grammar)
    {
        Name = name;
        ScopeName = scopeName;
        FileTypes = fileTypes;
        SourcePath = sourcePath;
        Tokenizer = new TextMateTokenizer(scopeName, grammar);
    }

    public override string ToString() => $"{Name} ({ScopeName})";
}
