/*
 * Loads and unloads a group of bundles named in a plugin's startup data, using the global bundle
 * list and error queue in CorePlugins. TryParsePluginData turns a JSON array of names into
 * StartupData. LoadPlugin resolves each name to a bundle, orders the bundles through a dependency
 * graph and loads them, rolling back loaded bundles on failure. UnloadPlugin resolves the same
 * names and unloads the bundles in reverse load order.
 */
using CorePlugins;
using CorePlugins.ErrorHandling;
using CorePlugins.Loading;
using CorePlugins.Loading.PluginLoaders;
using CorePlugins.PluginData;
using System.Text.Json;

namespace StartupPluginLoader;

public partial class StartupPluginLoader : IPluginLoader
{
    public string SupportedPluginType => "startup";

    public bool LoadPlugin(GmPlugin plugin)
    {
        if (plugin.PluginData is not StartupData startupData)
        {
            return false;
        }

        // ToList forces every name to be resolved, so each missing name gets its own error before
        // the check below aborts.
        var plugins = startupData.PluginNames
            .Select(name =>
            {
                var dependency = FindBundleFromName(name);

                if (dependency is null)
                {
                    CorePlugins.CorePlugins.ErrorQueue.Enqueue(
                        new Error($"Could not find bundle: {name}")
                    );
                }

                return dependency;
            })
            .ToList();

        // One unresolved name aborts the whole load before anything is loaded; for example,
        // ["Core", "Ui"] with no Ui bundle queues one error and returns false.
        if (plugins.Any(b => b is null))
        {
            return false;
        }


        return PluginDependencyGraph.TryFromBundles(plugins.OfType<GmBundle>().ToList()).Match(
            graph =>
            {
                return
                    LoadBundlesFromGraph(graph)
                        .Match
                        (
                            _ => true,
                            error =>
                            {
                                // Rollback unloads only bundles that are already loaded, walking
                                // the load order backwards; ToList takes that set before any
                                // unloading starts.
                                foreach (var gmBundle in graph.LoadOrder.Reverse().Where(b => b.IsLoaded).ToList())
                                {
                                    CorePlugins.CorePlugins.UnloadPluginBundle(gmBundle);
                                }

                                return false;
                            });
            },
            error =>
            {
                CorePlugins.CorePlugins.ErrorQueue.Enqueue(error);
                return false;
            }
        );
    }

    public void UnloadPlugin(GmPlugin plugin)
    {
        if (plugin.PluginData is not StartupData startupData)
        {
            return;
        }

        // Unlike loading, missing names are reported and skipped, so the remaining bundles are
        // still unloaded.
        var plugins = startupData.PluginNames
            .Select(name =>
            {
                var dependency = FindBundleFromName(name);

                if (dependency is null)
                {
                    CorePlugins.CorePlugins.ErrorQueue.Enqueue(
                        new Error($"Could not find bundle: {name}")
                    );
                }

                return dependency;
            })
            .ToList();

        PluginDependencyGraph.TryFromBundles(plugins.OfType<GmBundle>().ToList()).Do(
            graph =>
            {
                foreach (var gmBundle in graph.LoadOrder.Reverse())
                {
                    CorePlugins.CorePlugins.UnloadPluginBundle(gmBundle);
                }
            },
            error =>
            {
                CorePlugins.CorePlugins.ErrorQueue.Enqueue(error);
            }
        );
    }

    public bool IsPluginDataValid(GmPlugin plugin, IPluginData pluginData)
    {
        return true;
    }

    public bool TryParsePluginData(JsonDocument json, out IPluginData? data)
    {
        data = null;
        if (json is null)
        {
            return false;
        }

        List<string>? names;
        try
        {
            // Expects a JSON array of strings; any other shape throws and is reported as an error.
            names = JsonSerializer.Deserialize<List<string>>(json);
        }
        catch (Exception e)
        {
            CorePlugins.CorePlugins.ErrorQueue.Enqueue(
                new Error($"Error deserializing startup plugins: {e.Message}")
            );
            return false;
        }


        // A JSON null literal deserializes to null without throwing.
        if (names is null)
        {
            return false;
        }


        data = new StartupData(names);
        return true;
    }

    /// <summary>
    /// Matches names by case-insensitive ordinal comparison and returns the first match; null or
    /// empty names resolve to null.
    /// </summary>
    private static GmBundle? FindBundleFromName(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }

        return CorePlugins.CorePlugins.Bundles
            .FirstOrDefault(bundle =>
                string.Equals(bundle.Name, name, StringComparison.OrdinalIgnoreCase));
    }
}
