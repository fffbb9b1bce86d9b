/*
 * Registers a plugin with one command that opens a window listing the macros from
 * MacroExpansion.GetMacros in a read-only, two-column table sorted by name. The entry point gives
 * the host a PluginFunction that names the module type. The module keeps its window in a static
 * field shared by every instance, so it builds the window only when none is open. Otherwise a
 * later Initialise focuses the existing window and deactivates the new module. Closing the window
 * clears that field, so the next command builds a fresh window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CorePlugins;
using CorePlugins.Attributes;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Resources;

namespace SolbeTec.Plugins.EnvironmentVariablesViewer
{
    public sealed class EntryPoint : CorePlugins.IPlugin
    {
        public String Name { get { return "EnvironmentVariablesViewer"; } }

        public string FeatureFlag { get { return ""; } }

        public void Initialise(out List<PluginFunction> pluginCommands)
        {
            pluginCommands = new List<CorePlugins.Attributes.PluginFunction>();

            pluginCommands.Add(new PluginFunction("yy_open_environment_variables", "open_environment_variables_viewer", "Show Environment Variables", "create", typeof(EnvironmentVariablesViewerModule)));
        }

        public void Unload()
        {
        }
    }

    [Module("EnvironmentVariablesViewer Editor", "Allows you to view the Environment Variables")]
    public class EnvironmentVariablesViewerModule : IProvideIDE, IDisposable, IShortcutContext
    {
        ModulePackage m_ide;
        /// <summary>
        /// Static so every module instance sees the same window; null means none is currently open.
        /// </summary>
        static Window m_window;

        public ModulePackage Package
        {
            get { return m_ide; }
        }

        #region IDispose
        private bool disposed = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            return;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            disposed = true;
            return;
        }
        #endregion

        ~EnvironmentVariablesViewerModule()
        {
            Dispose(false);
        }

        public void Initialise(ModulePackage _ide)
        {
            m_ide = _ide;

            if (m_window == null)
            {
                m_window = NewWindow();
            }
            else
            {
                _ide.WindowManager.SetFocus(m_window, true, false, false);

                // we can immediately hide this again
                PluginManager.ResourceEditorManager.DeactivateModule(this.GetType(), this);
            }

            // NewWindow returns null when the layout has no "macros" table, so the module is
            // deactivated instead of being left without a window.
            if (m_window == null)
                PluginManager.ResourceEditorManager.DeactivateModule(this.GetType(), this);
        }

        public Window NewWindow()
        {
            // Takes the first element of the layout created under this name as the window.
            var window = m_ide.WindowManager.CreateLayout("EnvironmentVariablesViewer")[0] as Window;
            var macros = window.FindGadget<TableListBox>("macros", true);

            if (macros == null)
                return null;

            macros.ScrollPanelFlags = eScrollPanelFlags.VScrollbar | eScrollPanelFlags.LockVertical;

            m_ide.WindowManager.AddWindow(window, false, false, -1);

            var expandedMacros = SolbeTec.Core.Utils.MacroExpansion.GetMacros();

            // Rows are ordered by macro key with the default string comparer, so the table reads
            // alphabetically by name.
            foreach (var  macro in expandedMacros.OrderBy((t) => {return t.Key;}))
            {
                var nameBox = new TextBox();
                // Shows the name in the ${NAME} form, e.g. a key TEMP appears as ${TEMP}.
                nameBox.Text = "${" + macro.Key + "}";
                nameBox.StyleName = "runtime_location";
                nameBox.ReadOnly = true;
              
                var valueBox = new TextBox();
                valueBox.Text = macro.Value;
                valueBox.StyleName = "runtime_location";
                valueBox.ReadOnly = true;

                var columns = new GUIBase[] { nameBox, valueBox };
                // Star widths 30 and 70 split each row's width 30:70 between the name column and
                // the value column.
                var columnLayouts = new GridLayout[] { new GridLayout(30, eGridLayoutMode.Star), new GridLayout(70, eGridLayoutMode.Star) };

                macros.AddRow(columns, columnLayouts);
            }

            // Runs after the loop so the colouring covers every row just added.
            macros.UpdateRowColouring();

            window.OnCloseComplete.DoEveryTime(() =>
            {
                // Clearing the shared field lets the next Initialise build a new window instead of
                // focusing a closed one.
                m_window = null;
            }
            );

            return window;
        }
    }
}
