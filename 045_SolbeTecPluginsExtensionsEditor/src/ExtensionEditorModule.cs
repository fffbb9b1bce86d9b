using System.Collections.Generic;
using CorePlugins.Attributes;
using SolbeTec.FileAPI;
using SolbeTec.GUI;
using SolbeTec.Resources;

namespace SolbeTec.Plugins.ExtensionsEditor
{
    /// <summary>
    /// The extension editor (no file declares it; written from its entry point and callers): open_extension_editor
    /// with an extension of the open project (its Params[0]) opens the extension's main window (MainPropsWindow), or
    /// brings the one already open to the front. The windows it opens make their layouts through m_windowManager.
    /// </summary>
    [Module("Extension Editor", "Edits an extension of the project: its files, functions, constants and options")]
    public class ExtensionEditorModule : IProvideIDE
    {
        private static readonly Dictionary<GMExtension, MainPropsWindow> ms_open = new Dictionary<GMExtension, MainPropsWindow>();
        private static ExtensionEditorSettings ms_settings;

        internal IWindowInterface m_windowManager;

        /// <summary>Makes the editor's settings (the answers its confirmations give without asking), kept in step with the preferences.</summary>
        public static void PluginInitialised()
        {
            ms_settings = new ExtensionEditorSettings();
        }

        public void Initialise(ModulePackage _ide)
        {
            m_windowManager = _ide.WindowManager;
            var extension = _ide.Params.Length > 0 ? _ide.Params[0] as GMExtension : null;
            if (extension == null)
            {
                PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                return;
            }
            if (!ms_open.TryGetValue(extension, out var main))
            {
                main = new MainPropsWindow(this, extension);
                ms_open[extension] = main;
                main.Window.OnDestroyed.DoOnce(_ =>
                {
                    ms_open.Remove(extension);
                    PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                });
                m_windowManager.AddWindow(main.Window, false, false);
            }
            m_windowManager.SetFocus(main.Window, true, false, false);
        }

        /// <summary>The project closing closes the extensions' windows.</summary>
        [PluginFunction("close_extension_editor", "close_project_layout", "Close the extension editor", "function")]
        public void Close()
        {
            foreach (MainPropsWindow main in new List<MainPropsWindow>(ms_open.Values))
                main.Window.Close();
        }

        /// <summary>The paths chosen in a file dialog.</summary>
        public delegate void FileDialogCompleteCallback(List<string> _selection);

        /// <summary>
        /// Asks for files (or folders, _folders) with a file dialog titled _title (several when _multiSelect); the paths
        /// chosen go to _onComplete.
        /// </summary>
        internal static void DialogOpenFile(string _title, FileDialogCompleteCallback _onComplete, bool _multiSelect, bool _folders)
        {
            var dialog = FileSystem.OpenFileDialog();
            dialog.Title = _title;
            dialog.MultiSelect = _multiSelect;
            dialog.SelectFolder = _folders;
            dialog.ShowDialog((_path, _filter) => _onComplete(_path as List<string> ?? new List<string> { _path as string }));
        }

        /// <summary>
        /// Makes a platform page's layout: its window, laid inside the gadget when one is given (MainPropsWindow gives
        /// none: each page is a window of its own). The third argument is passed as null only.
        /// </summary>
        internal Window CreateLayout(GUIBase _gadget, string _layout, object _unused = null)
        {
            var window = m_windowManager.CreateLayout(_layout)[0] as Window;
            _gadget?.AddGadget(window);
            return window;
        }

        /// <summary>Opens a window of the editor beside the others and gives it the focus.</summary>
        internal void ShowWindow(GUIBase _window)
        {
            m_windowManager.AddWindow(_window, false, false);
            m_windowManager.SetFocus(_window, true, false, false);
        }
    }
}
