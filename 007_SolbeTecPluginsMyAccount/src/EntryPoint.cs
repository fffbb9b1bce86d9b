/*
 * Registers a single plugin command tied to MyAccountModule. When that module is initialised, it
 * stores its package, then either opens the account page in a browser or warns that the user is
 * offline. It then deactivates itself straight away. Its dispose pattern only records that
 * disposal happened.
 */
using System;
using System.Collections.Generic;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Core.Utils;
using CorePlugins;
using Log = SolbeTec.Core.Utils.Log;
using CorePlugins.Attributes;

namespace SolbeTec.Plugins.MyAccount
{
  /// <summary>
  /// Entry point for the plugin.
  /// </summary>
  public sealed class EntryPoint : IPlugin
  {
    // Methods
    #region IPlugin Implementation
    public String Name
    {
      get { return "MyAccount"; }
    }
    public String FeatureFlag
    {
      get { return ""; }
    }
    public void Initialise(out List<PluginFunction> pluginCommands)
    {
      // pluginCommands is an out parameter, so it must be assigned before returning, even though
      // only one command is added.
      pluginCommands = new List<PluginFunction>();

      // These are the available commands:
      pluginCommands.Add(
        new PluginFunction(
          "open_yy_user_account",
          "user_gmaccount",
          "Open user account",
          "create",
          typeof(MyAccountModule)
          )
        );      
    }

    public void Unload()
    {
    }
    #endregion
  }

  /// <summary>
  /// Handles all module related stuff.
  /// </summary>
  [Module("My Account Module", "Deals with managing a user's account")]
  public class MyAccountModule : IProvideIDE, IDisposable, KeyboardShortcuts.IShortcutContext
  {
    public ModulePackage Package
    {
      get;
      private set;
    }

    public void Initialise(ModulePackage _ide)
    {
      Package = _ide;
      // Either branch falls through to the deactivation below, so the module acts as a one-shot
      // action rather than staying active.
      if (!IDE.CurrentUser.Offline)
        ShowBrowserWindow(MacroExpansion.Expand("${accountsURI}"));
      else
        MessageDialog.ShowWarning("Dialog_Error", "UserOffline_NeedsInternet");

      // Deactivate this module again.
      PluginManager.ResourceEditorManager.DeactivateModule(typeof(MyAccountModule), this);
    }
    private void ShowBrowserWindow(string _url)
    {
      // The URL is logged before the browser is asked to open it.
      Log.WriteLine(eLog.PluginDev, "Requesting my account url:\n{0}", _url);
      IDE.OpenBrowser(_url, true);
    }

    #region IDispose Implementation
    private bool m_disposed;
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    protected virtual void Dispose(bool disposing)
    {
      // Only a flag is set and no resources are released, so repeated calls change nothing
      // further.
      if (!m_disposed)
      {
        m_disposed = true;
      }
    }
    /// <summary>
    /// Runs only if Dispose was never called, since Dispose suppresses finalization.
    /// </summary>
    ~MyAccountModule()
    {
      Dispose(false);
    }
    #endregion
  }
}
