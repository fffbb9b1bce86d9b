/*
 * Handles plugins of type "gmlvisuallib". It parses their JSON into GMLVisualLibData and checks
 * that every listed library path exists. It then passes each resolved path to
 * DnDManager.LoadLibraries. Loaded plugins stay in LibFiles so UnloadPlugin can find them again by
 * plugin reference. Subscribers hear of each load and unload through the two events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using CorePlugins;
using CorePlugins.ErrorHandling;
using CorePlugins.Loading.PluginLoaders;
using CorePlugins.PluginData;
using SolbeTec.DnD;
using SolbeTec.GUI;

namespace GMLVisualLibPluginLoader
{
    public class GMLVisualLibLoader : IPluginLoader
    {
        public delegate void DataEvent(GMLVisualLibFiles layoutData);
        
        public string SupportedPluginType => "gmlvisuallib";
        
        /// <summary>
        /// Holds one entry per successfully loaded plugin; entries are added in LoadPlugin and
        /// removed in UnloadPlugin.
        /// </summary>
        public List<GMLVisualLibFiles> LibFiles { get; } = new();
        
        public event DataEvent OnPluginLoaded;
        public event DataEvent OnPluginUnloaded;

        public bool LoadPlugin(GmPlugin plugin)
        {
            if (plugin.PluginData is not (GMLVisualLibData libData))
            {
                CorePlugins.CorePlugins.ErrorQueue
                    .Enqueue(new Error($"Failed loading plugin {plugin.Name} - layout data was missing"));
                return false;
            }

            // Validation enqueues its own error for a missing file, so none is added here.
            if (!IsPluginDataValid(plugin, libData))
                return false;

            GMLVisualLibFiles files = new GMLVisualLibFiles(plugin, libData);
            LibFiles.Add(files);

            // If the IDE is not loaded yet, library loading is handed to OnIDELoaded.DoOnce
            // instead of running now.
            if (WindowManager.IDELoaded)
            {
                foreach (var file in files.Libs)
                    DnDManager.LoadLibraries(file);
            }
            else
            {
                WindowManager.OnIDELoaded.DoOnce(()=>
                {
                    foreach (var file in files.Libs)
                        DnDManager.LoadLibraries(file);
                });
            }

            // Raised right away, even when library loading is still waiting for the IDE.
            OnPluginLoaded?.Invoke(files);
            
            return true;
        }
        
        public void UnloadPlugin(GmPlugin plugin)
        {
            if (plugin.PluginData is not (GMLVisualLibData data))
            {
                CorePlugins.CorePlugins.ErrorQueue
                    .Enqueue(new Error($"Failed unloading plugin {plugin.Name} - layout data was missing"));
                return;
            }

            // Matched by plugin reference. A plugin that was never loaded, or was already
            // unloaded, leaves LibFiles unchanged and raises no event.
            GMLVisualLibFiles fileData = LibFiles.FirstOrDefault(file => file.Plugin == plugin);

            if (fileData != null)
            {
                LibFiles.Remove(fileData);
                OnPluginUnloaded?.Invoke(fileData);
            }
        }
        
        public bool IsPluginDataValid(GmPlugin plugin, IPluginData pluginData)
        {
            // Any other data type fails silently. An empty Libs list passes, since the loop never
            // runs.
            if (pluginData is not (GMLVisualLibData data))
                return false;

            try
            {
                foreach (var file in data.Libs)
                {
                    // Resolves each entry the same way as GMLVisualLibFiles.ToAbsolute, so the
                    // checked paths match the ones later loaded.
                    var dir = Path.GetDirectoryName(plugin.MetadataPath) ?? "";
                    var fileFormed = Path.Combine(dir, file);
                    // Path.Exists accepts a directory as well as a file. The first missing entry
                    // stops the loop.
                    if (!Path.Exists(fileFormed))
                    {
                        CorePlugins.CorePlugins.ErrorQueue
                            .Enqueue(new Error($"Plugin GMLVisual Library data - {file} - does not exist"));
                        return false;
                    }
                }
            }
            catch(Exception)
            {
                // Exceptions thrown while building a path return false without enqueueing any
                // error.
                return false;
            }

            return true;
        }

        public bool TryParsePluginData(JsonDocument json, out IPluginData data)
        {
            data = null;
            
            if (json == null)
            {
                CorePlugins.CorePlugins.ErrorQueue.Enqueue(new Error($"Could not parse plugin data - data was null"));
                return false;
            }

            bool isValid = GMLVisualLibData.TryFromJsonDocument(json, out var layoutData);

            // On a parse failure layoutData is null, so the caller gets null together with false.
            data = layoutData;
            return isValid;
        }
    }
}
