/*
 * Hooks the IDE's window manager so that OS drop events no window handled go to the resource-side
 * project-file drop handler, and unhooks it on disposal. Initialise must run before an explicit
 * Dispose, which reads the package stored there.
 */
using CorePlugins.Attributes;
using System;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.GUI;
using SolbeTec.Resources;

namespace SolbeTec.Plugins.OSDragAndDrop
{
    [Module("OS DragDrop Module", "Handles OS drag drop events")]
    public class OSDragDropModule: IProvideIDE, IDisposable, IShortcutContext
    {
        private bool		m_disposed;
        private ModulePackage		m_ide;

        // ------------------------------------------------------------------------
        /// <summary>
        /// Gets the module's package, providing access to the IDE.
        /// </summary>
        public ModulePackage Package
        {
            get { return m_ide; }
        }

        // ------------------------------------------------------------------------
        public void	Initialise(ModulePackage _ide)
        {
            m_ide = _ide;
            // The same static method is passed here and on removal, so removal finds the delegate
            // added here.
            m_ide.WindowManager.AddUnhandledOsDropDelegate(SolbeTec.Resources.OSDragAndDrop.HandleDroppedProjectFiles);
        }

        // ------------------------------------------------------------------------
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // ------------------------------------------------------------------------
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    m_ide.WindowManager.RemoveUnhandledOsDropDelegate(SolbeTec.Resources.OSDragAndDrop.HandleDroppedProjectFiles);
                }
                // Set on both paths, so later Dispose calls or the finalizer do nothing.
                m_disposed = true;
            }
        }

        // ------------------------------------------------------------------------
        ~OSDragDropModule()
        {
            // Passing false skips the window-manager call.
            Dispose(false);
        }

    }

}
