/*
 * Registers the UndoDebugView plugin with the host: it reports a fixed name and an empty feature
 * flag, and on initialisation hands back exactly one command, "open_undo_history", which creates
 * an UndoModule; Unload does nothing.
 */
namespace SolbeTec.Plugins.UndoDebugView
{
  using System;
  using System.Collections.Generic;
  using CorePlugins;
  using CorePlugins.Attributes;

  public sealed class EntryPoint : IPlugin
  {
    public String Name { get { return "UndoDebugView"; } }
    public String FeatureFlag { get { return string.Empty; } }

    public void Initialise( out List< PluginFunction > pluginCommands )
    {
      pluginCommands = new List< PluginFunction >();
      pluginCommands.Add( new PluginFunction( "open_history_view", "open_undo_history", "Open the undo action history window", "create", typeof( UndoModule ) ) );
    }

    public void Unload()
    {
    }
  }
}
