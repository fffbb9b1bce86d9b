using System;
using CorePlugins.Attributes;
using SolbeTec.GUI;
using SolbeTec.Plugins.CodeEditor2.Components;
using SolbeTec.Plugins.CodeEditor2.GUI;

namespace SolbeTec.Plugins.SearchInScriptPlugin
{
    /// <summary>
    /// Find and replace inside the open script: both commands create the module, which then answers the command that
    /// created it by opening the code editor's search bar (find, or find and replace) on the script editor in use.
    /// </summary>
    [Module("Search In Script", "Find and replace in the open script")]
    public sealed class SearchInScript : IProvideIDE, IDisposable
    {
        public ModulePackage Package { get; private set; }

        public void Initialise(ModulePackage package)
        {
            Package = package;
        }

        [PluginFunction("open_search_in_script_find", "", "Find in the open script", "command")]
        public void OpenFind() => Open(false);

        [PluginFunction("open_search_in_script_replace", "", "Replace in the open script", "command")]
        public void OpenReplace() => Open(true);

        private void Open(bool replace)
        {
            FindEditor()?.GetComponent<SearchAndReplaceComponent>()?.CreateWindow(replace);
            PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
        }

        /// <summary>The script editor with the focus (or the active one of the focused code editor window).</summary>
        private static TextEditorPanel FindEditor()
        {
            for (GUIBase gadget = IDE.WindowManager.ActiveGadget; gadget != null; gadget = gadget.Parent)
            {
                if (gadget is TextEditorPanel panel)
                    return panel;
                if (gadget is DocumentWorkspace workspace)
                    return workspace.ActivePanel as TextEditorPanel;
            }
            return null;
        }

        public void Dispose()
        {
        }
    }
}
