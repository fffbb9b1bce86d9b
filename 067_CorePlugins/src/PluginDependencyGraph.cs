/*
 * Builds a load order for plugin bundles from the dependencies their plugins declare.
 * TryFromBundles merges the given bundles with the loaded core bundles and rejects duplicate
 * plugin names. It then gives each plugin that lacks a loader dependency one that supports its
 * type. Finally it peels the graph layer by layer: each step takes the unordered bundles that no
 * remaining bundle depends on, checks their dependencies resolve, and moves them to the ordered
 * list. That list runs from dependents to dependencies, so it is reversed before being stored, and
 * failures travel as Result values.
 */
using System.Collections.Generic;
using System.Linq;
using CorePlugins.ErrorHandling;
using CorePlugins.Loading;
using CorePlugins.PluginData;
using CorePlugins.Versioning;
using Semver;

namespace CorePlugins;

public class PluginDependencyGraph
{
    /// <summary>
    /// Limit for DetermineLoadOrderStep: steps 0 through 50 run, so a chain needing more than 51
    /// layers, or any dependency cycle, ends in the max graph depth error.
    /// </summary>
    private static int maxSteps = 50;
    /// <summary>
    /// Each bundle comes after the bundles it depends on; holds only the bundles passed to
    /// TryFromBundles, not the core bundles added for lookup.
    /// </summary>
    public IReadOnlyList<GmBundle> LoadOrder { get; }

    private PluginDependencyGraph(IReadOnlyList<GmBundle> loadOrder)
    {
        LoadOrder = loadOrder;
    }
    
    public static Result<PluginDependencyGraph> TryFromBundles(IReadOnlyList<GmBundle> bundles)
    {
        // Loaded core bundles join the set used to find loaders and resolve dependencies, but only
        // the passed bundles are ordered and get loader dependencies added.
        var finalBundles = bundles.Union(CorePlugins.Bundles.Where(bundle => bundle.IsLoaded)).Distinct().ToList();
        
            
        // Only the passed bundles' plugins are compared, by name; two bundles each holding a
        // plugin "X" yield "Failed to create a valid dependency graph - Duplicate plugins were
        // found: X".
        var duplicates = bundles.SelectMany(bundle => bundle.Plugins).GroupBy(plugin => plugin.Name).Where(group => group.Count() > 1).ToList();
        if (duplicates.Count > 0)
        {
            return new DuplicatePluginError(duplicates);
        }
            

        // Loader problems don't stop graph creation; they go to the shared error queue. This runs
        // before ordering because the dependencies it adds are then followed by the ordering.
        TryAddLoadersAsDependencies(bundles, finalBundles)
            .HandleError(CorePlugins.ErrorQueue.Enqueue);

        return TryCreateValidLoadOrder(bundles, finalBundles).Match<Result<PluginDependencyGraph>>(
            order => new PluginDependencyGraph(order.Reverse().ToList()),
            error => error);
    }

    private static Result<Ok> TryAddLoadersAsDependencies(IReadOnlyList<GmBundle> bundles,
        IReadOnlyList<GmBundle> allBundles)
    {
        // Loader plugins are sorted ascending by version; one whose metadata does not parse to
        // LoaderData keeps null data, so it can satisfy an existing dependency but is never picked
        // by type.
        var plugins = allBundles.SelectMany(bundle => bundle.Plugins).ToList();
        var loaders = plugins
            .Where(plugin => plugin.Type == PluginLoaderManager.LoaderLoaderType)
            .Select(plugin =>
            {
                return LoaderData.TryFromJsonDocument(plugin.Metadata.PluginData, out var result) switch
                {
                    false => (plugin, null),
                    true => result switch
                    {
                        LoaderData loaderData => (plugin, loaderData),
                        _ => (plugin, null)
                    },
                };
            })
            .OfType<(GmPlugin plugin, LoaderData data)>()
            .OrderBy(pair => pair.plugin.Version, SemVersion.SortOrderComparer)
            .ToList();
            
        // ToList runs TryAddLoaderAsDependency for every passed plugin before the results are
        // collapsed into one outcome.
        return bundles.SelectMany(bundle => bundle.Plugins)
            .Select(plugin => TryAddLoaderAsDependency(plugin, loaders))
            .ToList()
            .Collapse()
            .Match<Result<Ok>>(_ => default(Ok), error => error);
    }

    /// <summary>
    /// Loader plugins are skipped, and a plugin already depending on any loader is left unchanged.
    /// Otherwise the first loader, in ascending version order, whose data lists the plugin's type
    /// is added as an exact-version dependency. With loaders at 1.0.0 and 2.0.0 both supporting the
    /// type, the plugin gets a dependency on exactly 1.0.0.
    /// </summary>
    private static Result<Ok> TryAddLoaderAsDependency(GmPlugin plugin,
        IReadOnlyList<(GmPlugin plugin, LoaderData data)> loaders)
    {
        if (plugin.Type == PluginLoaderManager.LoaderLoaderType)
        {
            return default(Ok);
        }

        foreach (var loader in loaders)
        {
            if (plugin.Dependencies.Any(dep => dep.IsSatisfiedBy(loader.plugin)))
            {
                return default(Ok);
            }
        }

        foreach (var loader in loaders)
        {
            if (loader.data is not null && loader.data.SupportedTypes.Contains(plugin.Type))
            {
                // Mutates the plugin's own dependency list, which the later ordering steps read.
                plugin.Dependencies.Add(new GMPluginDependency()
                {
                    Name = loader.plugin.Name,
                    Version = SemVersionRange.Create(UnbrokenSemVersionRange.Equals(loader.plugin.Version))
                });
                return default(Ok);
            }
        }

        // Returned when no loader supports the plugin's type; TryFromBundles only enqueues it.
        return new NoLoaderDependencyWarning(plugin);
    }

    private static Result<GmPlugin> TryFindPluginMatchingDependency(GmPlugin plugin, GMPluginDependency dependency,
        IEnumerable<GmPlugin> plugins)
    {
        // Takes the first plugin, in enumeration order, whose name and version satisfy the
        // dependency.
        var dependencyPlugin = plugins.FirstOrDefault(dependency.IsSatisfiedBy);
            
        if (dependencyPlugin is null)
        {
            return new DependencyNotSatisifedError(plugin, dependency);
        }

        return dependencyPlugin;
    }

    private static Result<IReadOnlyList<GmBundle>> TryCreateValidLoadOrder(IReadOnlyList<GmBundle> nodes,
        IReadOnlyList<GmBundle> allBundles)
    {
        var ordered = new List<GmBundle>();
        // Only the passed bundles must be placed; the full set in allBundles serves only as
        // dependency targets.
        var unordered = new List<GmBundle>(nodes);
 
        return DetermineLoadOrderStep(allBundles, ordered, unordered, 0);
    }

    private static Result<IReadOnlyList<GmBundle>> DetermineLoadOrderStep(IReadOnlyList<GmBundle> all,
        List<GmBundle> ordered, List<GmBundle> unordered, int step)
    {
        if (unordered.Count == 0)
        {
            return ordered;
        }

        if (step > maxSteps)
        {
            return new Error("Max graph depth reached");
        }

        return TryDetermineRootNodes(unordered, all).Match<Result<IReadOnlyList<GmBundle>>>(
            rootsResult =>
            {
                var roots = rootsResult.ToList();
                return roots.SelectMany(root => root.Plugins)
                    .SelectMany(plugin => plugin.Dependencies.Select(dependency =>
                        TryFindPluginMatchingDependency(plugin,
                            dependency,
                            all.SelectMany(bundle => bundle.Plugins)).Match<Result<Ok>>(
                            _ => default(Ok),
                            error => error)))
                    .Collapse()
                    .Match<Result<IReadOnlyList<GmBundle>>>(_ =>
                    {
                        // If every bundle is depended on, as with A and B depending on each other,
                        // roots is empty, nothing moves, and steps repeat until maxSteps is
                        // exceeded.
                        unordered.RemoveAll(u => roots.Contains(u));
                        ordered.AddRange(roots);

                        return DetermineLoadOrderStep(all, ordered, unordered, step + 1);
                    }, error => error);
            },
            error => error);
    }

    private static Result<IEnumerable<GmBundle>> TryDetermineRootNodes(IReadOnlyList<GmBundle> bundles,
        IReadOnlyList<GmBundle> allBundles)
    {
        var nonRootNodes = new List<GmBundle>();
        // A bundle is a root when no plugin in the remaining bundles depends on it; nonRootNodes
        // is filled as a side effect of the dependency checks and read in the success branch. With
        // A depending on B, the first step returns A, the next returns B, giving ordered [A, B]
        // and load order [B, A].
        return bundles.SelectMany(bundle => bundle.Plugins.SelectMany(plugin =>
        {
            // get plugins, excluding this plugin itself
            var otherPlugins = allBundles.SelectMany(b => b.Plugins)
                .Except(new SinglePluginEnumerable<GmPlugin>(plugin)).ToList();
            return plugin.Dependencies.Select(dependency =>
                TryFindPluginMatchingDependency(plugin,
                    dependency,
                    otherPlugins).Match<Result<Ok>>(
                    matchingDependency =>
                    {
                        // The bundle that owns the matched plugin; if that bundle also holds the
                        // depending plugin, the dependency is inside one bundle and is refused.
                        var dependencyBundle = allBundles.First(g => g.Plugins.Contains(matchingDependency));
                        if (dependencyBundle.Plugins.Contains(plugin))
                        {
                            return new DependencyGraphCreationError($"Cannot specify a plugin dependency within the same bundle " +
                                                                    $"({bundle.Name}). If load order is important, order the plugins " +
                                                                    $"within the metadata plugins field.");
                        }

                        // The same bundle may be added more than once; Except still drops it from
                        // the roots.
                        nonRootNodes.Add(dependencyBundle);
                        return default(Ok);
                    },
                    error => error));
        })).Collapse().Match(_ => (Result<IEnumerable<GmBundle>>)bundles.Except(nonRootNodes).ToList(),
            error => error);
    }

    public class DependencyGraphCreationError : Error
    {
        private const string ErrorTemplate = "Failed to create a valid dependency graph - {0}";
            
        /// <summary>
        /// Wraps any detail in the shared prefix, e.g. "Failed to create a valid dependency graph -
        /// " followed by the message.
        /// </summary>
        public DependencyGraphCreationError(string message) : base(string.Format(ErrorTemplate, message))
        {
        }
    }

    /// <summary>
    /// Its message passes through the base template too, so the names appear after both prefixes,
    /// joined by ", ".
    /// </summary>
    public class DuplicatePluginError : DependencyGraphCreationError
    {
        private const string ErrorTemplate = "Duplicate plugins were found: {0}";
        private IReadOnlyList<IGrouping<string, GmPlugin>> DuplicatePlugins { get; }
            
        public DuplicatePluginError(IReadOnlyList<IGrouping<string, GmPlugin>> duplicates) : base(
            string.Format(ErrorTemplate, DuplicateNamesToString(duplicates)))
        {
            DuplicatePlugins = duplicates;
        }
            
        private static string DuplicateNamesToString(IReadOnlyList<IGrouping<string,GmPlugin>> duplicates) => 
            string.Join(", ", duplicates.Select(g => g.Key));
    }

    /// <summary>
    /// Derives from Error like the others, so it can travel in a Result; TryFromBundles sends it to
    /// the error queue.
    /// </summary>
    public class NoLoaderDependencyWarning : Error
    {
        private const string ErrorTemplate = "Could not find a loader to add as a dependency for plugin {0}";
        public GmPlugin Plugin { get; }
            
        public NoLoaderDependencyWarning(GmPlugin plugin) : base(string.Format(ErrorTemplate, plugin.Name))
        {
            Plugin = plugin;
        }
    }

    /// <summary>
    /// Message names the dependency first and the depending plugin second.
    /// </summary>
    public class DependencyNotSatisifedError : Error
    {
        private const string ErrorTemplate = "Could not find a plugin to satisfy the dependency {0} for plugin {1}";
        public GmPlugin Plugin { get; }
            
        public GMPluginDependency Dependency { get; }
        
        public DependencyNotSatisifedError(GmPlugin plugin, GMPluginDependency dependency) : base(
            string.Format(ErrorTemplate, dependency.Name, plugin.Name))
        {
            Plugin = plugin;
            Dependency = dependency;
        }
    }
}
