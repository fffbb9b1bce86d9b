/*
 * Loads "hotkey" plugins, whose data lists hotkey files relative to the folder of the plugin's
 * metadata file. TryParsePluginData turns the JSON "files" array into HotkeyPluginData, and
 * IsPluginDataValid checks that every listed path exists. LoadPlugin stores a HotkeyFiles for each
 * plugin and raises OnHotkeyFilesLoaded, while UnloadPlugin removes it and raises
 * OnHotkeyFilesUnloaded. Failures are queued on CorePlugins.ErrorQueue rather than thrown.
 */
namespace HotkeyPluginLoader;

#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using CorePlugins;
using CorePlugins.ErrorHandling;
using CorePlugins.Loading.PluginLoaders;
using CorePlugins.PluginData;

#endregion

public class HotkeyFiles(GmPlugin plugin, HotkeyPluginData data)
{
    /// <summary>
    /// Recomputed on every enumeration: a plugin whose metadata file is plugins/x/meta.json, with
    /// the entry keys.txt, yields plugins/x/keys.txt.
    /// </summary>
    public IEnumerable<string> Files => FormatFiles(Data.Files);
    public GmPlugin Plugin { get; } = plugin;
    private HotkeyPluginData Data { get; } = data;

    private IEnumerable<string> FormatFiles(IEnumerable<string> files)
    {
        foreach (var file in files)
        {
            yield return ToAbsolute(file);
        }
    }

    private string ToAbsolute(string value)
    {
        // If the entry is already rooted, Path.Combine returns it unchanged, and a null directory
        // leaves the entry as given.
        return Path.Combine(Path.GetDirectoryName(Plugin.MetadataPath) ?? "", value);
    }
}

public class HotkeyPluginData(IReadOnlyList<string> files) : IPluginData
{
    public IReadOnlyList<string> Files { get; } = files;

    public JsonDocument ToJsonDocument()
    {
        // Serialises the list under a "files" property on an object, the shape that
        // TryParsePluginData reads back.
        return JsonDocument.Parse(JsonSerializer.Serialize(new { files = Files }));
    }
}

public class HotkeyPluginLoader : IPluginLoader
{
    public string SupportedPluginType => "hotkey";

    private Dictionary<GmPlugin, HotkeyFiles> _pluginHotkeyFiles = new();

    public IReadOnlyDictionary<GmPlugin, HotkeyFiles> PluginHotkeyFiles => _pluginHotkeyFiles;

    public delegate void HotkeyFilesLoadedEvent(HotkeyFiles hotkeyFiles);

    public event HotkeyFilesLoadedEvent? OnHotkeyFilesLoaded;
    public event HotkeyFilesLoadedEvent? OnHotkeyFilesUnloaded;

    public bool LoadPlugin(GmPlugin plugin)
    {
        if (plugin.PluginData is not HotkeyPluginData data)
        {
            CorePlugins.ErrorQueue.Enqueue(new Error($"Failed loading plugin {plugin.Name} - incorrect plugin data"));
            return false;
        }

        var hotkeyFiles = new HotkeyFiles(plugin, data);
        // The indexer replaces any earlier entry for the same plugin instead of throwing, and no
        // unloaded event is raised for the replaced one.
        _pluginHotkeyFiles[plugin] = hotkeyFiles;
        OnHotkeyFilesLoaded?.Invoke(hotkeyFiles);
        return true;
    }

    public void UnloadPlugin(GmPlugin plugin)
    {
        // Unloading a plugin that was never loaded does nothing and raises no event.
        if (!_pluginHotkeyFiles.TryGetValue(plugin, out var hotkeyFiles)) return;
        _pluginHotkeyFiles.Remove(plugin);
        OnHotkeyFilesUnloaded?.Invoke(hotkeyFiles);
    }

    public bool IsPluginDataValid(GmPlugin plugin, IPluginData pluginData)
    {
        if (pluginData is not HotkeyPluginData data)
        {
            return false;
        }

        var pluginFolder = Path.GetDirectoryName(plugin.MetadataPath) ?? string.Empty;

        foreach (var file in data.Files)
        {
            var path = Path.Combine(pluginFolder, file);
            // Path.Exists accepts files or directories, and the first missing path ends the check,
            // so at most one error is queued.
            if (!Path.Exists(path))
            {
                CorePlugins.ErrorQueue.Enqueue(new Error($"Data for plugin {plugin.Name} invalid - could not find hotkey file {path}"));
                return false;
            }
        }

        return true;
    }

    public bool TryParsePluginData(JsonDocument? json, out IPluginData? data)
    {
        data = null;
        if (json == null) return false;

        try
        {
            // GetProperty throws if "files" is absent or the root is not an object, and non-string
            // elements make Deserialize throw; the catch turns each case into a queued error and
            // false.
            var filesElement = json.RootElement.GetProperty("files");
            if (filesElement.ValueKind != JsonValueKind.Array) return false;
            
            var files = JsonSerializer.Deserialize<List<string>>(filesElement);
            if (files == null) return false;
            data = new HotkeyPluginData(files);
        }
        catch (Exception ex)
        {
            CorePlugins.ErrorQueue.Enqueue(new Error($"Error deserializing hotkey files: {ex.Message}"));
            return false;
        }
        
        return true;
    }
}
