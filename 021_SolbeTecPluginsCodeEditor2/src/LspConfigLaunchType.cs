/*
 * Three launch kinds for a language server configuration: none, plugin or process.
 */
namespace SolbeTec.Plugins.CodeEditor2;

public enum LspConfigLaunchType
{
    None,
    Plugin,
    Process
}
