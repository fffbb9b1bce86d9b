/*
 * Collectible load context for one plugin that resolves the plugin's dependencies through
 * AssemblyDependencyResolver. A managed request is served by an already loaded assembly with the
 * same full name before a private copy is loaded, and native libraries resolve through the same
 * resolver.
 */
using System.Reflection;
using System.Runtime.Loader;

namespace CorePlugins.Loading
{
    internal class PluginLoadContext : AssemblyLoadContext
    {
        private AssemblyDependencyResolver _resolver;

        /// <summary>
        /// Being collectible lets this context, and the plugin assemblies in it, be unloaded.
        /// </summary>
        public PluginLoadContext(string pluginPath) : base(isCollectible: true)
        {
            _resolver = new AssemblyDependencyResolver(Path.GetFullPath(pluginPath));
        }

        protected override Assembly? Load(AssemblyName assemblyName)
        {
            var assemblyPath = _resolver.ResolveAssemblyToPath(assemblyName);
            // Returning null makes the runtime fall back to the default context for names the
            // resolver does not know.
            if (assemblyPath is null)
                return null;

            // Check the default context
            var defaultContextAssembly = AssemblyLoadContext.Default.Assemblies
                .FirstOrDefault(assembly => assembly.FullName == assemblyName.FullName);
            if (defaultContextAssembly != null)
                return defaultContextAssembly;

            // Check other load contexts
            var otherContextAssembly = AssemblyLoadContext.All
                .SelectMany(context => context.Assemblies)
                .FirstOrDefault(assembly => assembly.FullName == assemblyName.FullName);
            // AssemblyLoadContext.All includes every live context, this one as well, so a match
            // anywhere is reused and its types stay shared across plugins.
            if (otherContextAssembly != null)
                return otherContextAssembly;

            // Load the assembly into the current context
            return LoadFromAssemblyPath(assemblyPath);
        }

        protected override nint LoadUnmanagedDll(string unmanagedDllName)
        {
            var libraryPath = _resolver.ResolveUnmanagedDllToPath(unmanagedDllName);
            if (libraryPath != null)
            {
                return LoadUnmanagedDllFromPath(libraryPath);
            }

            // Zero lets the runtime continue its default native library search.
            return nint.Zero;
        }
    }
}
