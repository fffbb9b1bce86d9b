/*
 * Handles plugins of type "gui". TryParsePluginData turns JSON into GuiPluginData, and LoadPlugin
 * checks that every skin file exists beside the metadata file. LoadPlugin then stores a GuiFiles
 * wrapper and raises OnLayoutPluginLoaded. UnloadPlugin removes the stored wrapper for that plugin
 * and raises OnLayoutPluginUnloaded. Failures are reported as errors on the shared CorePlugins
 * error queue or as false results, not as exceptions.
 */
using CorePlugins;
using CorePlugins.ErrorHandling;
using CorePlugins.Loading.PluginLoaders;
using CorePlugins.PluginData;

namespace LayoutPluginLoader;

public class GuiPluginLoader : IPluginLoader
{
    public List<GuiFiles> GuiFiles { get; } = [];

    public string SupportedPluginType => "gui";

    public delegate void LayoutDataEvent(GuiFiles layoutData);

    public event LayoutDataEvent? OnLayoutPluginLoaded;
    public event LayoutDataEvent? OnLayoutPluginUnloaded;

    public bool LoadPlugin(GmPlugin plugin)
    {
        if (plugin.PluginData is not GuiPluginData guiData)
        {
            CorePlugins.CorePlugins.ErrorQueue.Enqueue(new Error($"Failed loading plugin {plugin.Name} - layout data was missing"));
            return false;
        }

        if (!IsPluginDataValid(plugin, guiData))
        {
            return false;
        }

        var layoutData = new GuiFiles(plugin, guiData);
        // Nothing stops the same plugin from being loaded twice, which adds a second wrapper;
        // unloading then removes only the first match.
        GuiFiles.Add(layoutData);

        OnLayoutPluginLoaded?.Invoke(layoutData);

        return true;
    }

    public void UnloadPlugin(GmPlugin plugin)
    {
        if (plugin.PluginData is not GuiPluginData)
        {
            CorePlugins.CorePlugins.ErrorQueue.Enqueue(new Error($"Failed unloading plugin {plugin.Name} - layout data was missing"));
            return;
        }

        // A plugin without a stored wrapper is skipped silently, and no event fires.
        var layoutData = GuiFiles.FirstOrDefault(file => file.Plugin == plugin);
        if (layoutData != null)
        {
            GuiFiles.Remove(layoutData);
            OnLayoutPluginUnloaded?.Invoke(layoutData);
        }
    }

    public bool IsPluginDataValid(GmPlugin plugin, IPluginData? pluginData)
    {
        if (pluginData is not GuiPluginData guiData)
        {
            return false;
        }

        try
        {
            foreach (var skin in guiData.Skins)
            {
                // Paths resolve the same way as in GuiFiles. One missing skin rejects the whole
                // plugin, while any exception in this loop returns false without queueing an
                // error.
                if (!Path.Exists(Path.Combine(Path.GetDirectoryName(plugin.MetadataPath) ?? "",skin)))
                {
                    CorePlugins.CorePlugins.ErrorQueue.Enqueue(new Error($"Plugin layout data file does not exist"));
                    return false;
                }
            }
        }
        catch (Exception)
        {
            return false;
        }

        return true;
    }

    public bool TryParsePluginData(System.Text.Json.JsonDocument? json, out IPluginData? data)
    {
        data = null;
        if (json == null)
        {
            CorePlugins.CorePlugins.ErrorQueue.Enqueue(new Error("Could not parse plugin data - data was null"));
            return false;
        }

        // On failure guiData may be null, so data is null as well.
        var didSucceed = GuiPluginData.TryFromJsonDocument(json, out var guiData);
        data = guiData;

        return didSucceed;
    }
}
