namespace SolbeTec.Plugins.CodeEditor2;

/// <summary>
/// Each higher level adds analysis; All also includes warnings and suggestions.
/// </summary>
public enum LintProfile
{
    None = 0,
    SyntaxErrors = 1,   // Standard Analysis -> Parser Errors only
    TypeErrors = 2,     // Type Analysis -> Type Checking Errors only
    All = 3             // Deep Analysis -> Parser and Type Checking Errors, warning and suggestions for correctness and performance
}

/// <summary>
/// Numbered from 0, unlike DocumentDiagnosticSeverity, so map between them explicitly.
/// </summary>
public enum LintType
{
    Error = 0,
    Warn = 1,
    Suggestion = 2,
    Ignore = 3
}
