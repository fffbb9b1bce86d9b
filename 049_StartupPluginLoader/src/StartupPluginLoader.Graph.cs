using CorePlugins;
using CorePlugins.ErrorHandling;

namespace StartupPluginLoader;

public partial class StartupPluginLoader
{
    /// <summary>
    /// Loads the bundles in the graph's order (dependencies first) and stops at the first that
    /// fails, queueing its error; the caller unloads the ones already loaded.
    /// </summary>
    private static Result<Ok> LoadBundlesFromGraph(PluginDependencyGraph graph)
    {
        foreach (var bundle in graph.LoadOrder)
        {
            var result = CorePlugins.CorePlugins.LoadPluginBundle(bundle);
            if (!result.IsSuccess)
            {
                var error = result.ExpectError();
                CorePlugins.CorePlugins.ErrorQueue.Enqueue(error);
                return error;
            }
        }

        return Ok.Default;
    }
}
