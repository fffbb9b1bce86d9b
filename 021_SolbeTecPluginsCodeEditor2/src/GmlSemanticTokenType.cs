/*
 * Holds a "constant" semantic token type as one shared static instance.
 */
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace SolbeTec.Plugins.CodeEditor2;

internal static class GmlSemanticTokenType
{
    public static SemanticTokenType Constant { get; } = new("constant");
}
