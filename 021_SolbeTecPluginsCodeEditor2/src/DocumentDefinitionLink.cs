/*
 * Immutable record of a definition's source file, line and column span.
 */
namespace SolbeTec.Plugins.CodeEditor2;

public sealed record DocumentDefinitionLink(string SourceFile, int Line, int StartColumn, int EndColumn);
