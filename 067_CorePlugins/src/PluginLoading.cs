/*
 * Loads and unloads bundles of plugins so that each load either succeeds completely or is undone.
 * For each plugin, LoadPlugin first loads its required assemblies into a load context. It then
 * binds its dependencies to plugins of bundles already marked loaded, and finally hands it to the
 * loader the loader manager picks for it. Each failure undoes its own state: the plugin's context
 * is unloaded unless it is the default one, dependency links are cleared, and a failing bundle
 * unloads the plugins it had already loaded. Unloading is refused while another loaded bundle
 * depends on the bundle, and the bundles' IsLoaded flags are the state all of this reads.
 */
using System.Collections.Generic;
using System.IO;
using CorePlugins.ErrorHandling;
using CorePlugins.Loading;
using System.Runtime.Loader;
using System.Linq;
using CorePlugins.Loading.PluginLoaders;
using CorePlugins.PluginData;

namespace CorePlugins;

internal static class PluginLoading
{
	public class NoDependencyFoundError : Error
	{
		private const string ErrorTemplate = "Missing dependency {0} for plugin {1}.";

		public GmPlugin Plugin { get; }

		public GMPluginDependency Dependency { get; }

		public NoDependencyFoundError(GmPlugin plugin, GMPluginDependency dependency)
			: base($"Missing dependency {dependency} for plugin {plugin}.")
		{
			Plugin = plugin;
			Dependency = dependency;
		}
	}

	public class LoadContextError : Error
	{
		private const string ErrorTemplate = "Failed to create a load context for plugin {0} - {1}";

		public GmPlugin Plugin { get; }

		public global::System.Exception Exception { get; }

		public LoadContextError(GmPlugin plugin, global::System.Exception exception)
			: base($"Failed to create a load context for plugin {plugin} - {exception.Message}")
		{
			Plugin = plugin;
			Exception = exception;
		}
	}

	internal static Result<Ok> LoadPluginBundle(GmBundle bundle, bool dryRun = false)
	{
		// Gathers the plugins whose load succeeded as the lazy Select is enumerated, so that a
		// failing bundle unloads only those plugins.
		List<GmPlugin> loadedPlugins = new List<GmPlugin>();
		return bundle.Plugins.Select(delegate(GmPlugin plugin)
		{
			return LoadPlugin(plugin, dryRun).Match(delegate(Ok ok)
			{
				loadedPlugins.Add(plugin);
				return (Result<Ok>)ok;
			}, delegate(Error failure)
			{
				return (Result<Ok>)failure;
			});
		}).Collapse().Match(delegate
		{
			// In a dry run, LoadPlugin loads nothing and returns success, so the bundle's flag is
			// left alone.
			if (!dryRun)
			{
				bundle.IsLoaded = true;
			}
			return (Result<Ok>)default(Ok);
		}, delegate(Error error)
		{
			// A dry run loaded nothing, so it has nothing to unload.
			if (dryRun)
			{
				return (Result<Ok>)error;
			}
			foreach (GmPlugin loadedPlugin in loadedPlugins)
			{
				UnloadPlugin(loadedPlugin);
			}
			return (Result<Ok>)error;
		});
	}

	private static Result<Ok> LoadPlugin(GmPlugin plugin, bool dryRun = false)
	{
		if (dryRun)
		{
			return default(Ok);
		}
		// The error branch of the Match below releases the load context whichever step failed, so
		// a partly loaded plugin keeps no context.
		return LoadRequiredAssemblies(plugin).OnSuccess((Ok _) => ValidatePluginDependencies(plugin)).OnSuccess(delegate(Ok _)
		{
			if (!(PluginLoaderManager.RetrieveLoaderForPlugin(plugin) is IPluginLoader pluginLoader))
			{
				return (Result<Ok>)new Error($"Could not find a loader for plugin {plugin}");
			}
			IPluginData pluginData = plugin.PluginData;
			// Plugin data that is already set is reused. Otherwise it is parsed from the metadata,
			// and it is stored on the plugin only after it passes validation.
			if (pluginData == null && !pluginLoader.TryParsePluginData(plugin.Metadata.PluginData, out pluginData))
			{
				return (Result<Ok>)new Error($"Could not parse plugin data for plugin {plugin}");
			}
			if (!pluginLoader.IsPluginDataValid(plugin, pluginData))
			{
				return (Result<Ok>)new Error($"Plugin data for plugin {plugin} is invalid");
			}
			plugin.PluginData = pluginData;
			if (!pluginLoader.LoadPlugin(plugin))
			{
				// Nulling the context here means the outer error branch finds it null and does not
				// unload it a second time.
				if (plugin.AssemblyLoadContext != null)
				{
					if (plugin.AssemblyLoadContext != AssemblyLoadContext.Default)
					{
						plugin.AssemblyLoadContext.Unload();
					}
					plugin.AssemblyLoadContext = null;
				}
				return (Result<Ok>)new Error($"Failed loading plugin {plugin}");
			}
			return (Result<Ok>)default(Ok);
		}).Match(delegate(Ok ok)
		{
			return (Result<Ok>)ok;
		}, delegate(Error error)
		{
			if (plugin.AssemblyLoadContext != null)
			{
				if (plugin.AssemblyLoadContext != AssemblyLoadContext.Default)
				{
					plugin.AssemblyLoadContext.Unload();
				}
				plugin.AssemblyLoadContext = null;
			}
			return (Result<Ok>)error;
		});
	}

	private static Result<Ok> LoadRequiredAssemblies(GmPlugin plugin)
	{
		// A plugin with no required assemblies gets no load context, and its AssemblyLoadContext
		// is left untouched.
		if (plugin.RequiredAssemblies.Count == 0)
		{
			return default(Ok);
		}
		AssemblyLoadContext assemblyLoadContext;
		// These plugins go into the default context. That context cannot be unloaded (Unload
		// throws on it), which is why every unload path checks for Default first.
		if (plugin.Type == PluginLoaderManager.LoaderLoaderType)
		{
			assemblyLoadContext = AssemblyLoadContext.Default;
		}
		else
		{
			try
			{
				// Path.Combine with one argument returns that path unchanged. The first required
				// assembly is the one the new PluginLoadContext is built from.
				string mainAssemblyPath = Path.Combine(plugin.RequiredAssemblies[0].Path);
				assemblyLoadContext = new PluginLoadContext(mainAssemblyPath);
			}
			catch (global::System.Exception ex)
			{
				// A failing constructor becomes a LoadContextError before the plugin's context
				// field has been set.
				return new LoadContextError(plugin, ex);
			}
		}
		plugin.AssemblyLoadContext = assemblyLoadContext;
		return plugin.RequiredAssemblies.Select((GmAssembly gmAssembly) => AssemblyLoading.TryLoadGmAssembly(gmAssembly, assemblyLoadContext)).Collapse().Match(delegate
		{
			return (Result<Ok>)default(Ok);
		}, delegate(Error error)
		{
			if (assemblyLoadContext != AssemblyLoadContext.Default)
			{
				assemblyLoadContext.Unload();
			}
			plugin.AssemblyLoadContext = null;
			return (Result<Ok>)error;
		});
	}

	internal static bool UnloadPluginBundle(GmBundle bundle, bool dryRun = false)
	{
		// Returns false for a bundle that is unknown, not loaded or still depended on. A dry run
		// reports only whether unloading would be allowed.
		if (!CorePlugins.Bundles.Contains(bundle))
		{
			return false;
		}
		if (!bundle.IsLoaded)
		{
			return false;
		}
		// For example, if a loaded bundle B has a plugin whose dependency.Plugin is a plugin of
		// this bundle, unloading is refused. Links within this same bundle and unbound
		// dependencies, where Plugin is null, do not block it.
		if (CorePlugins.Bundles.Where((GmBundle b) => b.IsLoaded).Any((GmBundle otherBundle) => otherBundle != bundle && otherBundle.Plugins.Any((GmPlugin otherPlugin) => otherPlugin.Dependencies.Any((GMPluginDependency dependency) => dependency.Plugin != null && bundle.Plugins.Contains(dependency.Plugin)))))
		{
			return false;
		}
		if (dryRun)
		{
			return true;
		}
		// Cleared first, so ValidatePluginDependencies no longer counts these plugins as active.
		bundle.IsLoaded = false;
		foreach (GmPlugin plugin in bundle.Plugins)
		{
			UnloadPlugin(plugin);
			// UnloadPlugin clears these links only when a loader is found, so they are cleared
			// here in every case.
			plugin.Dependencies.ForEach(delegate(GMPluginDependency dep)
			{
				dep.Plugin = null;
			});
		}
		return true;
	}

	private static void UnloadPlugin(GmPlugin plugin)
	{
		// When no loader is found, the error is only queued, and the plugin keeps its context and
		// dependency links.
		if (!(PluginLoaderManager.RetrieveLoaderForPlugin(plugin) is IPluginLoader pluginLoader))
		{
			CorePlugins.ErrorQueue.Enqueue(new Error($"Could not find a loader for plugin {plugin}"));
		}
		else
		{
			pluginLoader.UnloadPlugin(plugin);
			foreach (GMPluginDependency dependency in plugin.Dependencies)
			{
				dependency.Plugin = null;
			}
			if (plugin.AssemblyLoadContext != null)
			{
				if (plugin.AssemblyLoadContext != AssemblyLoadContext.Default)
				{
					plugin.AssemblyLoadContext.Unload();
				}
				plugin.AssemblyLoadContext = null;
			}
		}
	}

	private static Result<Ok> ValidatePluginDependencies(GmPlugin plugin)
	{
		// Only bundles already marked loaded count. A bundle is marked loaded only after all its
		// plugins load, so a plugin cannot satisfy a dependency with a sibling from its own bundle
		// while that bundle is loading.
		List<GmPlugin> activePlugins = CorePlugins.Bundles.Where((GmBundle b) => b.IsLoaded).SelectMany((GmBundle b) => b.Plugins).ToList();
		return plugin.Dependencies.Select(delegate(GMPluginDependency dependency)
		{
			// Takes the first active plugin with the same name whose version satisfies the
			// dependency's version.
			if (!(activePlugins.FirstOrDefault((GmPlugin loaded) => loaded.Name == dependency.Name && loaded.Version.Satisfies(dependency.Version)) is GmPlugin dependencyPlugin))
			{
				return (Result<Ok>)new NoDependencyFoundError(plugin, dependency);
			}
			dependency.Plugin = dependencyPlugin;
			return (Result<Ok>)default(Ok);
		}).Collapse().Match(delegate
		{
			return (Result<Ok>)default(Ok);
		}, delegate(Error error)
		{
			// Clears every link, including those bound before the failing dependency, so no
			// partial binding remains.
			plugin.Dependencies.ForEach(delegate(GMPluginDependency dep)
			{
				dep.Plugin = null;
			});
			return (Result<Ok>)error;
		});
	}
}
