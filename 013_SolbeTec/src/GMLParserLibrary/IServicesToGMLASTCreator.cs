/*
 * Lists what a GML syntax tree builder asks its host: two feature switches, argument text and
 * script info for a function name, and existence checks for built-in names, resources, constants
 * and macro or enum names.
 */
namespace SolbeTec.GMLParserLibrary
{
    public interface IServicesToGMLASTCreator
    {
        bool IsStatementFoldingEnabled();
        bool IsNullishFeatureEnabled();
        bool IsBuiltinFunction(string functionName);
        string GetFunctionArgs(string functionName);
        GMLInfo GetInfoForScript(string functionName);
        bool ResourceExists(string resourceName);
        bool IsBuiltinVariable(string name);
        bool IsBuiltInConstant(string name);
        bool IsMacroEnumName(string name);
    }
}
