/*
 * Keeps a registry of plugin loaders grouped by the plugin that supplied them and picks a loader
 * for each plugin being loaded. Plugins of the "loader" type always go to the built-in
 * PluginLoaderPluginLoader, which registers the loaders it finds. Every other plugin gets the
 * newest registered loader that supports its type, preferring plugins it depends on.
 */
using CorePlugins.Loading.PluginLoaders;

namespace CorePlugins.Loading
{
    public static class PluginLoaderManager
    {
        public const string LoaderLoaderType = "loader";

        private static PluginLoaderPluginLoader LoaderLoader { get; } = new PluginLoaderPluginLoader();
        public static IReadOnlyList<IPluginLoader> PluginLoaders
        {
            // Flattens the loaders of every registered plugin into a new list on each read.
            get => pluginLoaders.SelectMany(item => item.Loaders).ToList();
        }

        private static HashSet<GmPluginToLoaderItem> pluginLoaders = new HashSet<GmPluginToLoaderItem>();

        internal static bool RegisterPluginLoadersInPlugin(GmPlugin plugin, IReadOnlyList<IPluginLoader> loadersInPlugin)
        {
            // A plugin may register only once; a second attempt returns false and keeps the
            // earlier loaders.
            if (pluginLoaders.Any(existingLoader => existingLoader.Plugin.Equals(plugin)))
            {
                return false;
            }

            return pluginLoaders.Add(new GmPluginToLoaderItem { Plugin = plugin, Loaders = loadersInPlugin });
        }

        internal static bool UnregisterLoadersInPlugin(GmPlugin plugin)
        {
            return pluginLoaders.RemoveWhere(item => item.Plugin.Equals(plugin)) > 0;
        }

        internal static IPluginLoader? RetrieveLoaderForPlugin(GmPlugin plugin)
        {
            var pluginType = plugin.Type;
            var pluginDependencies = plugin.Dependencies;

            if (pluginType == LoaderLoaderType) { return LoaderLoader; }

            // If any dependency names a registered plugin, the candidates are only registered
            // plugins that satisfy some dependency's version range; a name match with no fitting
            // version leaves no candidates, and the result is null.
            var dependencyPlugins = pluginDependencies.Any(dependency => pluginLoaders.Any(item => item.Plugin.Name == dependency.Name)) ?
                pluginDependencies.SelectMany(dependency => pluginLoaders.Where(item => dependency.IsSatisfiedBy(item.Plugin))) :
                pluginLoaders;

            // Sorting ascending and then reversing tries the newest version first; for example,
            // loaders at 1.0 and 2.0 that both support the type yield 2.0.
            var applicablePluginLoader = dependencyPlugins
                .OrderBy(item => item.Plugin.Version, Semver.SemVersion.SortOrderComparer)
                .Reverse()
                .ToList()
                .FirstOrDefault(item => item.Loaders.Any(loader => loader.SupportsPluginType(plugin)));

            if (applicablePluginLoader == null)
            {
                return null;
            }

            // Reference comparison detects the fallback branch; the chosen loader plugin is then
            // added as an exact-version dependency, which changes plugin.Dependencies so later
            // lookups match that version.
            if (dependencyPlugins == pluginLoaders)
            {
                var loaderPlugin = applicablePluginLoader.Plugin;
                pluginDependencies.Add(new GMPluginDependency
                {
                    Name = loaderPlugin.Name,
                    Version = Semver.SemVersionRange.Create(new[] { Semver.UnbrokenSemVersionRange.Equals(loaderPlugin.Version) })
                });
            }

            return applicablePluginLoader.Loaders.FirstOrDefault(loader => loader.SupportsPluginType(plugin));
        }

        private class GmPluginToLoaderItem
        {
            public required GmPlugin Plugin { get; init; }
            public required IReadOnlyList<IPluginLoader> Loaders { get; init; }

            public override int GetHashCode()
            {
                return Plugin.GetHashCode();
            }
        }
    }
}
