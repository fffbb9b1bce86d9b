// Stands in for the IDE shell's plugin manager (SolbeTec.Plugins.PluginManager) and its module
// manager: creates "create" modules, keeps the active ones and runs their hooked methods; keeps the
// user's choice of plugins to load at the start (its file in the user folder) and the plugin folders
// to install or delete at the next start.
using System.Text.Json;
using CorePlugins;
using CorePlugins.Attributes;
using SolbeTec.Core.Utils;
using SolbeTec.Plugins.Attributes;
using SolbeTec.Plugins.Loading;

namespace SolbeTec.Plugins
{
    public static class PluginManager
    {
        public static ResourceEditorManager ResourceEditorManager { get; } = new ResourceEditorManager();

        /// <summary>The plugins of the bundles loaded (their assemblies are loaded).</summary>
        public static IEnumerable<CorePlugins.GmPlugin> LoadedPlugins =>
            CorePlugins.CorePlugins.Bundles.Where(b => b.IsLoaded).SelectMany(b => b.Plugins).Where(p => p.RequiredAssemblies.All(a => a.IsLoaded));

        private static readonly Dictionary<string, string> ms_pluginFlags = new();

        /// <summary>The plugins that have flagged a command as theirs (plugin name -> command).</summary>
        public static IReadOnlyDictionary<string, string> PluginFlags => ms_pluginFlags;

        public static void RegisterPluginFlag(string _plugin, string _command) => ms_pluginFlags[_plugin] = _command;

        public static void UnregisterPluginFlag(string _plugin) => ms_pluginFlags.Remove(_plugin);
        /// <summary>How the start loads plugins: NORMAL loads the user's choice too; SAFE and MANUAL only the startup bundles.</summary>
        public enum eStartupLoad
        {
            NORMAL,
            SAFE,
            MANUAL,
        }

        public static eStartupLoad StartupLoadMode { get; set; } = eStartupLoad.NORMAL;

        /// <summary>The bundles found in the plugin folders, and those of them loaded.</summary>
        public static IReadOnlyList<GmBundle> Bundles => CorePlugins.CorePlugins.Bundles;
        public static IReadOnlyList<GmBundle> LoadedBundles => CorePlugins.CorePlugins.Bundles.Where(b => b.IsLoaded).ToList();
        public static IReadOnlyList<GmBundle> BundlesLoadedAtStartup { get; private set; } = new List<GmBundle>();

        /// <summary>Raised once the start has loaded its bundles.</summary>
        public static WeakEvent<EmptyCallback> OnBundlesLoadedForFirstTime { get; } = new WeakEvent<EmptyCallback>();

        /// <summary>The plugins the user chose to load at the start besides the startup ones, kept in UserPluginFilePath.</summary>
        public static HashSet<PluginToLoad> UserLoadCollection { get; } = new HashSet<PluginToLoad>();
        public static string UserPluginFilePath { get; set; }

        /// <summary>Plugin folders to install (copy from a package's install folder) or delete at the next start, kept beside the user's plugin file.</summary>
        private class DeferredOperations
        {
            public Dictionary<string, string> Install { get; set; } = new Dictionary<string, string>();
            public List<string> Delete { get; set; } = new List<string>();
        }

        private static string DeferredFilePath => Path.ChangeExtension(UserPluginFilePath, ".deferred.json");

        public static bool TrySaveUserPluginFile(string _path, IEnumerable<PluginToLoad> _plugins)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
                File.WriteAllText(_path, JsonSerializer.Serialize(_plugins.ToList(), new JsonSerializerOptions { WriteIndented = true }));
                return true;
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                Console.WriteLine("Could not save the plugins to load to " + _path + ": " + e.Message);
                return false;
            }
        }

        /// <summary>Reads the user's plugin file into UserLoadCollection (nothing when there is none).</summary>
        public static bool TryLoadUserPluginFile(string _path)
        {
            UserLoadCollection.Clear();
            if (!File.Exists(_path))
                return false;
            try
            {
                foreach (var plugin in JsonSerializer.Deserialize<List<PluginToLoad>>(File.ReadAllText(_path)) ?? new List<PluginToLoad>())
                    UserLoadCollection.Add(plugin);
                return true;
            }
            catch (JsonException e)
            {
                Console.WriteLine("Could not read the plugins to load from " + _path + ": " + e.Message);
                return false;
            }
        }

        public static bool LoadPluginBundle(GmBundle _bundle)
        {
            return CorePlugins.CorePlugins.LoadPluginBundle(_bundle).Match(_ => true, error =>
            {
                CorePlugins.CorePlugins.ErrorQueue.Enqueue(error);
                return false;
            });
        }

        public static bool UnloadPluginBundle(GmBundle _bundle) => CorePlugins.CorePlugins.UnloadPluginBundle(_bundle);

        /// <summary>
        /// The start's load of the user's plugins (unless SAFE or MANUAL): each bundle of the user's plugin file that a
        /// plugin folder holds; then what is loaded is what the start loaded, and OnBundlesLoadedForFirstTime is raised.
        /// </summary>
        public static void LoadUserBundles()
        {
            if (StartupLoadMode == eStartupLoad.NORMAL)
            {
                foreach (var bundle in Bundles.Where(b => !b.IsLoaded && UserLoadCollection.Contains(PluginToLoad.FromBundle(b))).ToList())
                    LoadPluginBundle(bundle);
            }
            BundlesLoadedAtStartup = LoadedBundles;
            OnBundlesLoadedForFirstTime.Throw();
        }

        /// <summary>A loaded plugin's folder is replaced with the package's at the next start (it can't be while loaded).</summary>
        public static void MarkPluginForDeferredInstall(string _pluginFolder, string _installPath)
        {
            var operations = ReadDeferred();
            operations.Install[Path.GetFullPath(_pluginFolder)] = Path.GetFullPath(_installPath);
            operations.Delete.Remove(Path.GetFullPath(_pluginFolder));
            WriteDeferred(operations);
        }

        /// <summary>A loaded plugin's folder is deleted at the next start.</summary>
        public static void MarkPluginForDeferredDelete(string _pluginFolder)
        {
            var operations = ReadDeferred();
            operations.Install.Remove(Path.GetFullPath(_pluginFolder));
            if (!operations.Delete.Contains(Path.GetFullPath(_pluginFolder)))
                operations.Delete.Add(Path.GetFullPath(_pluginFolder));
            WriteDeferred(operations);
        }

        /// <summary>Whether the package's plugin folder (named scope-name, as "@scope/name" is) waits for the next start to be installed.</summary>
        public static bool IsPluginInstallDeferred(string _scopedPackageName)
        {
            var folderName = _scopedPackageName.Replace('/', '-');
            return ReadDeferred().Install.Keys.Any(folder => Path.GetFileName(folder) == folderName);
        }

        /// <summary>The start's first step: the plugin folders marked at the last run are deleted or replaced.</summary>
        public static void ApplyDeferredOperations()
        {
            if (UserPluginFilePath == null || !File.Exists(DeferredFilePath))
                return;
            var operations = ReadDeferred();
            foreach (var folder in operations.Delete.Concat(operations.Install.Keys).Where(Directory.Exists))
                Directory.Delete(folder, true);
            foreach (var (folder, source) in operations.Install.Where(o => Directory.Exists(o.Value)))
                CopyFolder(source, folder);
            File.Delete(DeferredFilePath);
        }

        private static void CopyFolder(string _source, string _destination)
        {
            Directory.CreateDirectory(_destination);
            foreach (var file in Directory.GetFiles(_source, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(_destination, Path.GetRelativePath(_source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
        }

        private static DeferredOperations ReadDeferred()
        {
            if (UserPluginFilePath == null || !File.Exists(DeferredFilePath))
                return new DeferredOperations();
            return JsonSerializer.Deserialize<DeferredOperations>(File.ReadAllText(DeferredFilePath)) ?? new DeferredOperations();
        }

        private static void WriteDeferred(DeferredOperations _operations)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(DeferredFilePath)));
            File.WriteAllText(DeferredFilePath, JsonSerializer.Serialize(_operations, new JsonSerializerOptions { WriteIndented = true }));
        }
    }

    public class ResourceEditorManager
    {
        private readonly Dictionary<Type, List<object>> m_activeModules = new();
        private readonly Dictionary<Type, List<Function>> m_moduleFunctions = new();

        /// <summary>
        /// Records a module type's methods that answer to commands and events (its PluginFunctions).
        /// </summary>
        public void AddModuleFunctions(Type moduleType, IEnumerable<Function> functions)
        {
            if (!m_moduleFunctions.TryGetValue(moduleType, out var list))
                m_moduleFunctions[moduleType] = list = new List<Function>();
            list.AddRange(functions);
        }

        private IReadOnlyList<object> GetActiveModules(Type moduleType)
        {
            return m_activeModules.TryGetValue(moduleType, out var list) ? list.ToList() : new List<object>();
        }

        private void ActivateModule(Type moduleType, object module)
        {
            if (!m_activeModules.TryGetValue(moduleType, out var list))
                m_activeModules[moduleType] = list = new List<object>();
            if (!list.Contains(module))
                list.Add(module);
        }

        /// <summary>
        /// Takes the module out of the active ones: its methods no longer answer commands or events, and it is disposed.
        /// </summary>
        public void DeactivateModule(Type moduleType, object module)
        {
            if (m_activeModules.TryGetValue(moduleType, out var list) && list.Remove(module))
                (module as IDisposable)?.Dispose();
        }

        /// <summary>
        /// Creates the module, makes it active and hands it its package (with the arguments of the command
        /// that created it).
        /// </summary>
        public object CreateModule(Type moduleType, object[] args = null)
        {
            var module = Activator.CreateInstance(moduleType);
            ActivateModule(moduleType, module);
            if (module is IProvideIDE provider)
                provider.Initialise(new ModulePackage { Params = args ?? Array.Empty<object>() });
            return module;
        }

        internal bool Handles(string name)
        {
            return m_moduleFunctions.Values.Any(list => list.Any(f => f.name == name));
        }

        /// <summary>The modules active now (Execute's _before: those that hear a command before it runs).</summary>
        internal HashSet<object> ActiveModules() => m_activeModules.Values.SelectMany(list => list).ToHashSet();

        /// <summary>
        /// Runs the methods hooked to the name: with _before, those of the modules in it and the static ones; else those
        /// of the modules active now and not in _after (the ones the command created).
        /// </summary>
        internal object Execute(string name, object[] args, HashSet<object> _before = null, HashSet<object> _after = null)
        {
            object result = null;
            foreach (var (type, functions) in m_moduleFunctions.ToList())
            {
                foreach (var function in functions.Where(f => f.name == name && f.method != null))
                {
                    // A static method whose last parameter is its module (not given) runs for each active module.
                    var parameters = function.method.Method.GetParameters();
                    if (function.method.Method.IsStatic && !(parameters.Length == args.Length + 1 && parameters[^1].ParameterType == type))
                    {
                        if (_after == null)
                            result = function.method.Invoke(null, args);
                        continue;
                    }
                    foreach (var module in GetActiveModules(type).Where(m => _before?.Contains(m) ?? !_after.Contains(m)))
                        result = function.method.Invoke(module, function.method.Method.IsStatic ? args.Append(module).ToArray() : args);
                }
            }
            return result;
        }
    }
}
