/*
 * Loads plugins of the "loader" type. It scans their already loaded assemblies for concrete
 * classes implementing IPluginLoader, creates one instance of each and registers them with
 * PluginLoaderManager under that plugin. Validation needs loader data whose supported types
 * exactly match the set of types the found loaders declare, with no type declared twice. Unloading
 * removes the plugin's registration.
 */
using CorePlugins.ErrorHandling;
using CorePlugins.ErrorHandling.Errors;
using CorePlugins.PluginData;
using System.Reflection;
using System.Text.Json;

namespace CorePlugins.Loading.PluginLoaders
{
    public class PluginLoaderPluginLoader : IPluginLoader
    {
        public string SupportedPluginType => PluginLoaderManager.LoaderLoaderType;

        public bool LoadPlugin(GmPlugin plugin)
        {
            if (!IsPluginDataValid(plugin, plugin.PluginData)) { return false; }
            // The assemblies must already be loaded; discovery runs again here, so the instances
            // made during validation are dropped and fresh ones are registered.
            var loaders = plugin.RequiredAssemblies
                .Select(gmAssembly => gmAssembly.Assembly!)
                .SelectMany<Assembly, IPluginLoader>(FindPluginLoadersInAssembly)
                .ToList();

            // Registration fails when this plugin already has loaders registered.
            if (!PluginLoaderManager.RegisterPluginLoadersInPlugin(plugin, loaders))
            {
                ErrorQueue.Enqueue(new Error($"Could not load loaders for plugin {plugin.Name} - plugin has already been loaded"));
                return false;
            }

            return true;
        }

        public void UnloadPlugin(GmPlugin plugin)
        {
            PluginLoaderManager.UnregisterLoadersInPlugin(plugin);
        }

        public IEnumerable<Type> FindPluginLoaderTypesInAssembly(Assembly assembly)
        {
            // GetTypes throws ReflectionTypeLoadException if any type in the assembly cannot be
            // loaded.
            return assembly.GetTypes()
                .Where(type => type.IsClass)
                .Where(type => !type.IsAbstract)
                .Where(type => typeof(IPluginLoader).IsAssignableFrom(type));
        }

        public IReadOnlyList<IPluginLoader> FindPluginLoadersInAssembly(Assembly assembly)
        {
            var loaders = new List<IPluginLoader>();
            var types = FindPluginLoaderTypesInAssembly(assembly);

            foreach (var type in types)
            {
                // Activator needs a public parameterless constructor and throws without one; the
                // pattern test skips a null result.
                if (Activator.CreateInstance(type) is not IPluginLoader loader) { continue; }
                loaders.Add(loader);
            }

            return loaders;
        }

        public bool IsPluginDataValid(GmPlugin plugin, IPluginData pluginData)
        {
            if (pluginData is not LoaderData loaderData)
            {
                ErrorQueue.Enqueue(new Error($"Bad plugin data for {plugin.Name}"));
                return false;
            }

            var loaders = plugin.RequiredAssemblies
                .Select(gmAssembly => gmAssembly.Assembly!)
                .SelectMany<Assembly, IPluginLoader>(FindPluginLoadersInAssembly)
                .ToList();

            if (loaders.Count == 0)
            {
                ErrorQueue.Enqueue(new Error($"Could not find any plugin loaders in plugin {plugin.Name}"));
                return false;
            }

            // Grouping compares type names exactly, so two loaders for "script" are rejected, and
            // each duplicated type gets its own queued error.
            var loaderDuplicateTypes = loaders
                .Select(loader => loader.SupportedPluginType)
                .GroupBy(pluginType => pluginType)
                .Where(group => group.Count() > 1)
                .ToList();

            if (loaderDuplicateTypes.Count > 0)
            {
                foreach (var duplicateType in loaderDuplicateTypes)
                {
                    ErrorQueue.Enqueue(new Error($"Multiple loaders for type {duplicateType.Key} were specified in plugin {plugin.Name}. Only one loader can be specified for type {duplicateType.Key}."));
                }

                return false;
            }

            // These two loops require equal sets: with loaders for "script" and "lua" and
            // SupportedTypes ["script"], the first loop fails on "lua"; neither loop queues an
            // error.
            foreach (var loader in loaders)
            {
                if (!loaderData.SupportedTypes.Contains(loader.SupportedPluginType)) { return false; }
            }

            foreach (var supportedType in loaderData.SupportedTypes)
            {
                if (!loaders.Select(loader => loader.SupportedPluginType).Contains(supportedType)) { return false; }
            }

            return true;
        }

        public bool TryParsePluginData(JsonDocument json, out IPluginData? data)
        {
            return LoaderData.TryFromJsonDocument(json, out data);
        }
    }
}
