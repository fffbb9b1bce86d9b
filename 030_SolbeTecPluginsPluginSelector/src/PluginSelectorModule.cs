/*
 * Runs the plugin manager as a module that opens one window on initialisation and deactivates
 * itself when that window closes. Initialise returns early for users who are not internal
 * developers. A static flag stops a second window from opening. OpenWindow builds the window from
 * a layout, adds the editor gadget and hooks its close to SaveOptions. SaveOptions clears the
 * flag, deactivates the module and may restart the IDE. Static helpers change the user load
 * collection and save it.
 */
using SolbeTec.Plugins.PluginSelector.Hotkeys;
using SolbeTec.GUI;
using SolbeTec.KeyboardShortcuts;
using CorePlugins;
using System.Collections.Generic;
using System;
using SolbeTec.GUI.Gadgets;
using CorePlugins.Attributes;
using SolbeTec.Core.Utils;
using SolbeTec.Plugins.Loading;
namespace SolbeTec.Plugins.PluginSelector;
[Module("Plugin Manager", "Allows you to manage your plugins")]
public class PluginSelectorModule : IProvideIDE, IDisposable, IShortcutContext
{
    /// <summary>
    /// Shared by all instances; it is true from OpenWindow until the window's close runs
    /// SaveOptions.
    /// </summary>
    private static bool ms_AlreadyActive = false;
    private ModulePackage m_ide = null;
    public ModulePackage Package => m_ide;
    private const int SplashWidth = 616;
    private const int SplashHeight = 200;
    private WindowManager m_WindowManager;
    private Window m_pluginManagerWindow;

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!disposed)
        {
            // Only the flag is set, because this class releases nothing here.
            disposed = true;
        }
    }

    ~PluginSelectorModule()
    {
        Dispose(false);
    }

    private void OpenWindow()
    {
        ms_AlreadyActive = true;
        List<IGadget> gadgetsList = m_ide.WindowManager.CreateLayout("plugin_manager");
        // The first gadget of the plugin_manager layout is taken as the window.
        m_pluginManagerWindow = gadgetsList[0] as Window;
        // Minimum width is the splash width, 616 pixels.
        m_pluginManagerWindow.MinWidth = new GUIAlignmentInput(SplashWidth, eGUIAlignmentMode.PIXEL, true);
        m_ide.WindowManager.AddWindow(m_pluginManagerWindow, false, false);
        m_pluginManagerWindow.AddChildGadget(new PluginEditorGadget(), true);
        // The handler runs on every close, so each close clears the active flag and deactivates
        // this module.
        m_pluginManagerWindow.OnCloseComplete.DoEveryTime(() => { SaveOptions(); });
    }

    public PluginSelectorModule()
    {
    }

    private void SaveOptions()
    {
        ms_AlreadyActive = false;
        PluginManager.ResourceEditorManager.DeactivateModule(typeof(PluginSelectorModule), this);
        if (m_DoRestart)
        {
            StudioConsole.WriteLine("Restarting........");
            // Runs only when m_DoRestart is true, after the module has already been deactivated.
            SolbeTec.IDE.Shutdown(true, false, true);
        }
    }

    public void Initialise(ModulePackage _ide)
    {
        // Other users get no window, and m_ide and m_WindowManager stay unset.
        if (!SolbeTec.IDE.CurrentUser.InternalDeveloper)
        {
            return;
        }

        // A second activation while the window is open deactivates this new instance instead of
        // opening another window.
        if (ms_AlreadyActive)
        {
            PluginManager.ResourceEditorManager.DeactivateModule(typeof(PluginSelectorModule), this);
            return;
        }

        m_ide = _ide;
        m_WindowManager = _ide.WindowManager;
        m_DoRestart = false;
        OpenWindow();
    }

    private bool m_DoRestart;
    private bool disposed;

    /// <summary>The plugins the user chose to load at the start (the shell's user load collection).</summary>
    public static IReadOnlyCollection<PluginToLoad> PluginsToLoad => PluginManager.UserLoadCollection;

    /// <summary>Adds the plugin to those loaded at the start and saves the choice.</summary>
    public static void AddItemToLoadCollection(PluginToLoad _plugin)
    {
        PluginManager.UserLoadCollection.Add(_plugin);
        // Writes the whole collection, not just the added plugin, to the user plugin file.
        PluginManager.TrySaveUserPluginFile(PluginManager.UserPluginFilePath, PluginManager.UserLoadCollection);
    }

    /// <summary>Takes the plugin out of those loaded at the start and saves the choice.</summary>
    public static void RemoveItemFromLoadCollection(PluginToLoad _plugin)
    {
        PluginManager.UserLoadCollection.Remove(_plugin);
        // The collection is saved after the removal, so the file matches the collection in memory.
        PluginManager.TrySaveUserPluginFile(PluginManager.UserPluginFilePath, PluginManager.UserLoadCollection);
    }
}
