using System.Collections.Generic;
using CorePlugins;
using CorePlugins.Attributes;


namespace SolbeTec.Plugins.ExtensionsEditor
{

  /// <summary>
  /// This class implements CoreIDE's IPlugin interface and is the starting point for the plugin.
  /// The <c>Initialise</c> method must return at least one plug-in command.
  /// <see cref="IPlugin"/>
  /// </summary>
  public sealed class EntryPoint : IPlugin
  {

    /// <summary>
    /// Returns the script identifier that will be used to reference this plug-in in-game.
    /// </summary>
    public string Name
    {
      get
      {
        // Identifier used to reference this plug-in.
        return "ExtensionsEditor";
      }
    }

    public string FeatureFlag
    {
        // An empty string is returned for the feature flag.
        get { return ""; }
    }

    /// <summary>
    /// Initialise should populate the specified pluginCommands list with all of the endpoints contained
    /// in this plug-in.
    /// </summary>
    /// <param name="pluginCommands"></param>
    public void Initialise( out List<PluginFunction> pluginCommands )
    {
      //The old way of adding commands to the GM interface.
      pluginCommands = new List<PluginFunction>();
      // Registers the single command that opens the extension editor module.
      pluginCommands.Add( new PluginFunction( "yy_open_extension_editor", "open_extension_editor", "launch extension resource import dialog", "create", typeof( ExtensionEditorModule ) ) );

      // Called after the command list is built, so the module sees the plug-in as initialised.
      ExtensionEditorModule.PluginInitialised();

    }
    /// <summary>
    /// This is the logic that is executed when the plug-in is disengaged.
    /// </summary>
    public void Unload()
    {
    }
  }
}
