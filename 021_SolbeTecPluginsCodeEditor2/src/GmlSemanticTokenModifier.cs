/*
 * Holds the custom "global" and "unset" semantic token modifiers as shared static instances.
 */
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace SolbeTec.Plugins.CodeEditor2;

internal static class GmlSemanticTokenModifier
{
    public static SemanticTokenModifier Global { get; } = new("global");
    public static SemanticTokenModifier Unset { get; } = new("unset");
}
