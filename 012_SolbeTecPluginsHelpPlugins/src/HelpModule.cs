using System;
using CorePlugins.Attributes;
using SolbeTec.Core.Utils;
using SolbeTec.KeyboardShortcuts;

namespace SolbeTec.Plugins.HelpPlugins
{
  /// <summary>
  /// The IDE's help (no file declares the class, written from its entry point and callers): created once the IDE has
  /// loaded; show_ide_help opens the manual (${manualURI}) at a topic's page, or at its start for no topic (show_help,
  /// show_function_help likewise).
  /// </summary>
  [Module("Help", "Opens the manual at a topic")]
  public class HelpModule : IProvideIDE, IDisposable, IShortcutContext
  {
    public ModulePackage Package { get; private set; }

    public void Initialise(ModulePackage _ide)
    {
      Package = _ide;
    }

    [PluginFunction("show_ide_help", "show_ide_help", "Open the manual at a topic", "command")]
    public void ShowHelp(string _topic)
    {
      IDE.OpenBrowser(GetHelpURL(_topic), alwaysFocus: true);
    }

    /// <summary>The manual at its start (the code editor's go to declaration where nothing is declared).</summary>
    [PluginFunction("show_help", "show_help", "Open the manual", "command")]
    public void ShowManual()
    {
      ShowHelp(null);
    }

    /// <summary>The manual at a function's page (the code editor's go to declaration of a built-in).</summary>
    [PluginFunction("show_function_help", "show_function_help", "Open the manual at a function's page", "command")]
    public void ShowFunctionHelp(string _function, bool _showHome)
    {
      ShowHelp(_function);
    }

    /// <summary>The manual's address, with the topic (e.g. a help tag) as its query.</summary>
    public static string GetHelpURL(string _topic)
    {
      string url = MacroExpansion.Expand("${manualURI}");
      return string.IsNullOrEmpty(_topic) ? url : url + "?topic=" + Uri.EscapeDataString(_topic);
    }

    public void Dispose()
    {
      GC.SuppressFinalize(this);
    }
  }
}
