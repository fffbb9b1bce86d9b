/*
 * Reports memory use once, when initialised: it forces full garbage collection, writes the managed
 * heap total and the process's private memory size to the studio console, then asks the resource
 * editor manager to deactivate the module. Disposal only sets a flag.
 */
using CorePlugins.Attributes;
using System;
using System.Diagnostics;
using SolbeTec.Core.Utils;
using SolbeTec.KeyboardShortcuts;

namespace SolbeTec.Plugins.MemoryInfo
{
    [Module("Memory Info", "Dumps the memory in use for the application")]
    public class MemoryInfoModule : IProvideIDE, IDisposable, IShortcutContext
    {
        private bool disposed = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            disposed = true;
        }

        ~MemoryInfoModule()
        {
            Dispose(false);
        }

        public ModulePackage Package { get; private set; }

        public void Initialise(ModulePackage _ide)
        {
            this.Package = _ide;

            // Force garbage collection to get an up-to-date count
            GC.Collect();
            // The second collection reclaims objects whose finalizers have just run, so they drop
            // out of the total.
            GC.WaitForPendingFinalizers();
            GC.Collect();

            // Get the current memory usage
            long memory = GC.GetTotalMemory(true);

            StudioConsole.WriteLine("Total memory in use: " + memory.ToString("#,##0") + " bytes");

            Process p =Process.GetCurrentProcess();
            // Private memory covers the whole process, including unmanaged allocations, so it can
            // exceed the managed total.
            StudioConsole.WriteLine("    Private memory size: " + p.PrivateMemorySize64.ToString("#,##0") + " bytes");

            // Turn us off again, as we don't need to keep on here.
            PluginManager.ResourceEditorManager.DeactivateModule(this.GetType(), this);
        }
    }
}
