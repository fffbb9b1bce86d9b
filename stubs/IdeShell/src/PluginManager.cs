// Stands in for the IDE shell's plugin manager (SolbeTec.Plugins.PluginManager) and its module
// manager: creates "create" modules, keeps the active ones and runs their hooked methods.
using CorePlugins.Attributes;
using SolbeTec.Plugins.Attributes;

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

        internal object Execute(string name, object[] args)
        {
            object result = null;
            foreach (var (type, functions) in m_moduleFunctions.ToList())
            {
                foreach (var function in functions.Where(f => f.name == name && f.method != null))
                {
                    if (function.method.Method.IsStatic)
                    {
                        result = function.method.Invoke(null, args);
                        continue;
                    }
                    foreach (var module in GetActiveModules(type))
                        result = function.method.Invoke(module, args);
                }
            }
            return result;
        }
    }
}
