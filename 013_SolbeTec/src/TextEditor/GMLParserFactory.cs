/*
 * Builds GML parsers wired to the text editor's language definitions. A private Services adapter
 * answers the parser's lookup queries by delegating to the static definitions on TextEditorManager
 * and to CoreResourcesSupport. New pairs a fresh adapter with a callback that logs parse
 * exceptions, and the nullish and statement-folding features are reported as disabled.
 */
namespace SolbeTec.TextEditor;

using System;
using SolbeTec.Core.Utils;
using SolbeTec.GMLParserLibrary;

/// <summary>
/// Factory class for GML parsers.
/// </summary>
public static class GMLParserFactory
{
    private class Services : IServicesToGMLASTCreator
    {
        public string GetFunctionArgs(string functionName)
        {
            return TextEditorManager.CodeDef.GetFunctionArgs(functionName);
        }

        public GMLInfo GetInfoForScript(string functionName)
        {
            // The "as" cast returns null, rather than throwing, when the stored info is not a
            // GMLInfo.
            return TextEditorManager.CodeDef.GetInfoForScript(functionName) as GMLInfo;
        }

        public bool IsBuiltInConstant(string name)
        {
            return TextEditorManager.ms_GMLDef.IsBuiltinConstant(name);
        }

        public bool IsBuiltinFunction(string functionName)
        {
            return TextEditorManager.CodeDef.IsBuiltinFunction(functionName);
        }

        public bool IsBuiltinVariable(string name)
        {
            return TextEditorManager.ms_GMLDef.IsBuiltinVariable(name);
        }

        public bool IsMacroEnumName(string name)
        {
            // Only the keys of m_macroEnumNames are checked; their values are ignored.
            return TextEditorManager.ms_GMLDef.m_macroEnumNames.ContainsKey(name);
        }

        public bool IsNullishFeatureEnabled()
        {
            return false;
        }

        public bool IsStatementFoldingEnabled()
        {
            return false;
        }

        public bool ResourceExists(string resourceName)
        {
            return CoreResourcesSupport.ResourceExists(resourceName);
        }
    }

    /// <summary>
    /// Creates a GML parser.
    /// </summary>
    public static GMLParser New()
    {
        return new GMLParser(NewIServicesToGMLASTCreator(),
            (ex) =>
            {
                Log.WriteLine(eLog.Verbose, "Parse Exception - {0}", ex);
            });
    }

    /// <summary>
    /// Creates the parsing services.
    /// </summary>
    public static IServicesToGMLASTCreator NewIServicesToGMLASTCreator()
    {
        // Services holds no state, so every instance behaves the same.
        return new Services();
    }
}
