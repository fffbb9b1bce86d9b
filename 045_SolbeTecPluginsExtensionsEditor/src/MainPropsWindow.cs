using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SolbeTec.Core.Utils;
using SolbeTec.FileAPI;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Resources;

namespace SolbeTec.Plugins.ExtensionsEditor
{
    /// <summary>
    /// The extension's main window (no file declares it; written from its callers and the windows it opens): the
    /// extension's files (extEditorFiles; extEditorAddFile copies a file into the extension's folder and adds it) and
    /// the picked file's functions (extEditorFunctions; picking one opens it in the file's functions window,
    /// extEditorAddFunction adds one); extEditorConstants opens the picked file's constants, extEditorOptions the
    /// extension's options, and extEditorAndroid, extEditorIos, extEditorTvos, extEditorHTML5 and extEditorMac the
    /// extension's page for that platform (a child window, m_childPropWindows, by its page's type).
    /// </summary>
    public class MainPropsWindow : BasePropsWindow
    {
        /// <summary>What a file of the extension is (its kind, and its functions'): 1 to 4 as the older model numbers them, JavaScript after.</summary>
        public enum ExtensionKind
        {
            Undefined = 0,
            Dll,
            Gml,
            Lib,
            Other,
            Js,
        }

        private readonly GMExtension m_extension;
        private readonly ListBox m_files;
        private readonly ListBox m_functions;
        private readonly Dictionary<GMExtensionFile, FunctionPropsWindow> m_functionWindows = new Dictionary<GMExtensionFile, FunctionPropsWindow>();
        private readonly Dictionary<GMExtensionFile, ConstantPropsWindow> m_constantWindows = new Dictionary<GMExtensionFile, ConstantPropsWindow>();
        private ExtensionOptionsWindow m_optionsWindow;

        public MainPropsWindow(ExtensionEditorModule _module, GMExtension _extension)
            : base(_module)
        {
            m_extension = _extension;
            m_window = m_module.m_windowManager.CreateLayout("ExtensionMainProperties")[0] as Window;
            m_window.WindowTitleBar.LocalisationArguments = new string[] { _extension.name };
            m_files = m_window.FindGadget<ListBox>("extEditorFiles");
            m_functions = m_window.FindGadget<ListBox>("extEditorFunctions");
            m_window.FindGadget<Button>("extEditorAddFile").OnButtonClick.DoEveryTime(AddFile);
            m_window.FindGadget<Button>("extEditorAddFunction").OnButtonClick.DoEveryTime(AddFunction);
            m_window.FindGadget<Button>("extEditorConstants").OnButtonClick.DoEveryTime(OpenConstants);
            m_window.FindGadget<Button>("extEditorOptions").OnButtonClick.DoEveryTime(OpenOptions);
            m_window.FindGadget<Button>("extEditorAndroid").OnButtonClick.DoEveryTime(() => OpenPage(() => new AndroidPropsWindow(m_module, null, m_extension)));
            m_window.FindGadget<Button>("extEditorIos").OnButtonClick.DoEveryTime(() => OpenPage(() => new IosPropsWindow(m_module, null, m_extension)));
            m_window.FindGadget<Button>("extEditorTvos").OnButtonClick.DoEveryTime(() => OpenPage(() => new TvosPropsWindow(m_module, null, m_extension)));
            m_window.FindGadget<Button>("extEditorHTML5").OnButtonClick.DoEveryTime(() => OpenPage(() => new HTML5PropsWindow(m_module, null, m_extension)));
            m_window.FindGadget<Button>("extEditorMac").OnButtonClick.DoEveryTime(() => OpenPage(() => new MacPropsWindow(m_module, null, m_extension)));
            m_files.OnGadgetSelected.DoEveryTime((_item, _index) => ShowFunctions());
            m_functions.OnGadgetSelected.DoEveryTime((_item, _index) => OpenFunction(_item?.Tag as GMExtensionFunction));

            m_extension.StartWatchingForChange(OnExtensionChanged);
            m_window.OnDestroyed.DoEveryTime(_g =>
            {
                m_extension.StopWatchingForChange(OnExtensionChanged);
                // The extension's other windows go with it.
                foreach (var window in m_functionWindows.Values.Select(w => w.Window).Concat(m_constantWindows.Values.Select(w => w.Window)).Concat(m_childPropWindows.Values.Select(w => w.Window)).Append(m_optionsWindow).ToList())
                    window?.Close();
            });
            m_window.BindModelObject(m_extension);
            ShowFiles();
        }

        private GMExtensionFile SelectedFile => m_files.SelectedItem?.Tag as GMExtensionFile;

        private void OnExtensionChanged(object _sender, string _propertyName)
        {
            if (_propertyName == nameof(GMExtension.files))
                ShowFiles();
        }

        /// <summary>Lists the extension's files, keeping the one picked (the first when none is).</summary>
        private void ShowFiles()
        {
            var picked = SelectedFile;
            m_files.RemoveAllListItems();
            foreach (GMExtensionFile file in m_extension.files ?? new ResourceList<GMExtensionFile>())
                m_files.AddListItem(new Label { Caption = file.filename, Tag = file });
            int index = m_files.Items.FindIndex(i => i.Tag == picked);
            if (m_files.ItemCount > 0)
                m_files.SelectListItem(index < 0 ? 0 : index);
            ShowFunctions();
        }

        /// <summary>Lists the picked file's functions by their names.</summary>
        private void ShowFunctions()
        {
            m_functions.RemoveAllListItems();
            foreach (GMExtensionFunction function in SelectedFile?.functions ?? new ResourceList<GMExtensionFunction>())
            {
                var label = new Label { BindPropertyName = nameof(GMExtensionFunction.name), Tag = function };
                label.BindModelObject(function);
                m_functions.AddListItem(label);
            }
        }

        /// <summary>The kind of a file by its extension: a library, GML, JavaScript, or another file.</summary>
        internal static ExtensionKind KindOf(string _filename)
        {
            switch (Path.GetExtension(_filename).ToLowerInvariant())
            {
                case ".dll":
                case ".so":
                case ".dylib":
                    return ExtensionKind.Dll;
                case ".gml":
                    return ExtensionKind.Gml;
                case ".js":
                    return ExtensionKind.Js;
                default:
                    return ExtensionKind.Other;
            }
        }

        /// <summary>Copies the chosen file into the extension's folder and adds it to the extension's files.</summary>
        private void AddFile()
        {
            var dialog = FileSystem.OpenFileDialog();
            dialog.ShowDialog((_path, _filter) =>
            {
                string source = _path as string;
                string folder = m_extension.GetFullExtensionDirectory();
                Directory.CreateDirectory(folder);
                string dest = Path.Combine(folder, Path.GetFileName(source));
                if (Path.GetFullPath(source) != Path.GetFullPath(dest))
                    File.Copy(source, dest, true);

                var file = new GMExtensionFile();
                file.parent = m_extension;
                file.filename = Path.GetFileName(source);
                file.kind = (int)KindOf(source);
                var files = new ResourceList<GMExtensionFile>(m_extension.files ?? new ResourceList<GMExtensionFile>()) { file };
                UndoManager.DoUndoableAction("Add file", m_extension, () => m_extension.files = files, m_module);
                m_files.SelectListItem(m_files.ItemCount - 1);
            });
        }

        /// <summary>
        /// Adds a function to the picked file, of the file's kind, returning a double, named after the file with the
        /// lowest number that no function of the extension has, and opens it.
        /// </summary>
        private void AddFunction()
        {
            var file = SelectedFile;
            if (file == null)
                return;
            var taken = new HashSet<string>(m_extension.files.SelectMany(f => f.functions).Select(f => f.name));
            string stem = Path.GetFileNameWithoutExtension(file.filename) + "_function";
            int n = 1;
            while (taken.Contains(stem + n))
                n++;

            var function = new GMExtensionFunction();
            function.parent = file;
            function.name = stem + n;
            function.externalName = stem + n;
            function.kind = file.kind;
            function.returnType = 2;
            ResourceList<GMExtensionFunction> functions = file.functions;
            functions.Add(function);
            UndoManager.DoUndoableAction("Add function", file, () => file.functions = functions, m_module);
            ShowFunctions();
            OpenFunction(function);
        }

        /// <summary>Opens the function in a tab of its file's functions window (opening the window when it is not open).</summary>
        private void OpenFunction(GMExtensionFunction _function)
        {
            var file = SelectedFile;
            if (_function == null || file == null)
                return;
            if (!m_functionWindows.TryGetValue(file, out var window))
            {
                window = new FunctionPropsWindow(m_module, file);
                m_functionWindows[file] = window;
                window.Window.OnDestroyed.DoOnce(_ => m_functionWindows.Remove(file));
                m_module.ShowWindow(window.Window);
            }
            window.OpenFunctionTab(_function);
        }

        private void OpenConstants()
        {
            var file = SelectedFile;
            if (file == null)
                return;
            if (!m_constantWindows.TryGetValue(file, out var window))
            {
                window = new ConstantPropsWindow(m_module, m_extension, file);
                m_constantWindows[file] = window;
                window.Window.OnDestroyed.DoOnce(_ => m_constantWindows.Remove(file));
            }
            m_module.ShowWindow(window.Window);
        }

        private void OpenOptions()
        {
            if (m_optionsWindow == null)
            {
                m_optionsWindow = m_module.m_windowManager.CreateLayout("ExtensionOptionsWindow")[0] as ExtensionOptionsWindow;
                m_optionsWindow.SetupEditor(m_module.m_windowManager, m_extension);
                m_optionsWindow.OnDestroyed.DoOnce(_ => m_optionsWindow = null);
            }
            m_module.ShowWindow(m_optionsWindow);
        }

        /// <summary>Opens the extension's page of a platform (opening it when it is not open).</summary>
        private void OpenPage<T>(Func<T> _make) where T : BasePropsWindow
        {
            Guid key = typeof(T).GUID;
            if (!m_childPropWindows.TryGetValue(key, out var page))
            {
                page = _make();
                m_childPropWindows[key] = page;
                page.Window.OnDestroyed.DoOnce(_ => m_childPropWindows.Remove(key));
            }
            m_module.ShowWindow(page.Window);
        }
    }
}
