// Stands in for the IDE shell's start (headless): registers the plugins folder with CorePlugins,
// loads the loader bundles, hands what the loaders load to the shell (commands, modules, hotkeys,
// skins), loads the startup bundles, raises ide_loaded, then runs typed commands.
using CorePlugins.Loading;
using CorePlugins.PluginData;
using HotkeyPluginLoader;
using LanguagePluginLoader;
using LayoutPluginLoader;
using SolbeTec;
using SolbeTec.Core.Utils;
using SolbeTec.GUI.Layout;
using SolbeTec.DnD;
using SolbeTec.GUI;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Plugins;
using SolbeTec.Plugins.Attributes;
using SystemAndResourceEditorPluginLoader;

namespace IdeHost;

public partial class Ide
{
    private readonly TextWriter m_out;
    private readonly List<ResourceEditor> m_plugins = new();
    private readonly List<string> m_skins = new();

    /// <summary>The user's folder of the IDE (its preferences, layouts); null: the default one.</summary>
    public string? UserFolder { get; init; }

    /// <summary>The IDE's folder for all its users (its log, installed plugin packages, prefab libraries); null: the default one.</summary>
    public string? SystemFolder { get; init; }

    public Ide(TextWriter output)
    {
        m_out = output;
    }

    public void Start(params string[] pluginsDirectories)
    {
        // The shell's own state: macros, file system, localisation, the preferences kept in the user folder.
        IDE.Initialise(UserFolder, SystemFolder);
        SolbeTec.Plugins.Attributes.MethodContainer.ConvertArgument = ConvertArgument;
        SetWebServiceMacros();
        SetRuntimeMacros();
        var user = new SignInService();
        IDE.CurrentUser = user;
        WindowManager.OnLoginUser.DoEveryTime(user.SignIn);
        CorePlugins.CorePlugins.UpdateFeatureFlags(user.FeatureFlags.ToList(), new List<string>(), user.IsInternalDeveloper);
        SetInstallMacros();
        AddDesktopChrome();

        // The plugins the user chose to load, and the plugin folders to install or delete now (those of plugin
        // packages changed while their plugin was loaded); the plugin packages are installed in the system folder.
        PluginManager.UserPluginFilePath = Path.Combine(IDE.UserFolder, "plugins.json");
        PluginManager.ApplyDeferredOperations();
        PluginManager.TryLoadUserPluginFile(PluginManager.UserPluginFilePath);
        var installedPlugins = Directory.CreateDirectory(MacroExpansion.Expand("${system_directory}/Plugins")).FullName;

        foreach (var directory in pluginsDirectories.Append(installedPlugins))
        {
            if (!CorePlugins.CorePlugins.AddDiscoveryDirectory(directory))
                m_out.WriteLine($"Plugins folder not found: {directory}");
        }
        CorePlugins.CorePlugins.OnBundleLoaded += bundle => m_out.WriteLine($"Loaded bundle {bundle}");
        CorePlugins.CorePlugins.RefreshAvailablePlugins();

        LoadBundlesOfType(PluginLoaderManager.LoaderLoaderType);
        HookLoaders();
        LoadBundlesOfType("startup");
        PluginManager.LoadUserBundles();
        // The resource model's types, then the adapters the loaded bundles provide for them (ResourceAdapterProvider
        // classes, e.g. ShapePlugin's GMShapeAdapter for GMShape): each resource made from then on gets its adapter.
        SolbeTec.Resources.ResourceInfo.FindAllResources();
        SolbeTec.Resources.ResourceInfo.FindAllResourceAdapters();

        ReportErrors();

        Command.execute("ide_loaded");
        WindowManager.IDELoaded = true;
        WindowManager.OnIDELoaded.Throw();
        RunFrames();
        ReportErrors();
    }

    /// <summary>
    /// The macros of the IDE's install that the build plugin (004) reads: the build tool beside the program
    /// (${igor_path}), the runtime folder whose PLATFORM/Runner the tool hands games to (${runtimeLocation}: the IDE's
    /// runtime, ${runtime_location}) and the asset compiler's cache (${asset_compiler_cache_directory}, in the user
    /// folder), the user's cache (${user_cache_directory}), the paths of keytool and java inside a JDK folder
    /// (${keytool_exe_path}, ${java_exe_path}: the Android keystore's tools).
    /// </summary>
    private static void SetInstallMacros()
    {
        string programFolder = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
        MacroExpansion.SetMacro("igor_path", Path.Combine(programFolder, OperatingSystem.IsWindows() ? "Igor.exe" : "Igor"));
        // The build's name of the runtime folder: the IDE's runtime (${runtime_location}, see SetRuntimeMacros).
        MacroExpansion.SetMacro("runtimeLocation", "${runtime_location}");
        // The HTML5 runner of the runtime (the HTML5 platform preferences' default runner path names it).
        MacroExpansion.SetMacro("html5_runner_path", "${runtime_location}/html5/scripts.html5.zip");
        MacroExpansion.SetMacro("asset_compiler_cache_directory", Path.Combine(IDE.UserFolder, "Cache", "GMS2CACHE"));
        // The user's cache: each project's folder in it (${project_cache_directory_name}) keeps the debugger's watches.
        MacroExpansion.SetMacro("user_cache_directory", Path.Combine(IDE.UserFolder, "Cache"));
        MacroExpansion.SetMacro("program_dir_name", "SolbeTec");
        // The platform options' default files (icons, splash screens) that a new project's options name.
        MacroExpansion.SetMacro("base_options_dir", Path.Combine(programFolder, "BaseOptions"));
        MacroExpansion.SetMacro("keytool_exe_path", Path.Combine("bin", OperatingSystem.IsWindows() ? "keytool.exe" : "keytool"));
        MacroExpansion.SetMacro("java_exe_path", Path.Combine("bin", OperatingSystem.IsWindows() ? "java.exe" : "java"));
    }

    /// <summary>
    /// The main desktop's chrome as the shell makes it before the plugins load: the toolbar with its target
    /// selector placeholder (target_select_button, which the build plugin replaces with its selector) and the
    /// menu bar with its Build menu (bar_build, which the build plugin replaces with its own).
    /// </summary>
    private static void AddDesktopChrome()
    {
        var details = WindowManager.Instance.GetDesktopDetails(DesktopManager.PrimaryDesktop);
        if (details.stackPanel.FindGadget<SolbeTec.GUI.Gadgets.Button>("target_select_button", true) == null)
            details.stackPanel.AddGadget(new SolbeTec.GUI.Gadgets.Button("target_select_button") { Label = "Targets" });
        details.MasterMenuBar.RetrieveBarEntry("bar_build", true).LocalisedLabel = "Build";
    }

    /// <summary>
    /// Runs the frames that follow an input, about 0.1 s of them (the GUI's frame events, what a handler puts
    /// off to a later frame, the file requests that completed meanwhile).
    /// </summary>
    private void RunFrames()
    {
        for (int i = 0; i < 20; i++)
        {
            IDE.Slept = i > 0;
            if (i > 0)
            {
                Thread.Sleep(5);
                IDE.SleptCount++;
            }
            try
            {
                // The file requests that completed hand their results to their callbacks.
                SolbeTec.FileAPI.FileSystem.Tick(false);
                WindowManager.Frame();
            }
            catch (Exception e)
            {
                m_out.WriteLine($"Error: {e.Message}");
                if (Environment.GetEnvironmentVariable("IDEHOST_TRACE") == "1")
                    m_out.WriteLine(e);
            }
        }
    }

    private static void LoadBundlesOfType(string type)
    {
        foreach (var bundle in CorePlugins.CorePlugins.Bundles.Where(b => b.Plugins.Count > 0 && b.Plugins.All(p => p.Type == type)).ToList())
            CorePlugins.CorePlugins.LoadPluginBundle(bundle).HandleError(CorePlugins.CorePlugins.ErrorQueue.Enqueue);
    }

    private void HookLoaders()
    {
        foreach (var loader in PluginLoaderManager.PluginLoaders)
        {
            switch (loader)
            {
                case SystemPluginLoader system:
                    system.OnSystemLoaded += AddPlugin;
                    break;
                case ResourceEditorPluginLoader editor:
                    editor.OnResourceEditorLoaded += AddPlugin;
                    break;
                case HotkeyPluginLoader.HotkeyPluginLoader hotkeys:
                    hotkeys.OnHotkeyFilesLoaded += files =>
                    {
                        foreach (var file in files.Files)
                            KeyboardShortcutManager.LoadHotkeyFile(file);
                    };
                    break;
                case GuiPluginLoader gui:
                    gui.OnLayoutPluginLoaded += files =>
                    {
                        m_skins.AddRange(files.Skins);
                        foreach (var skin in files.Skins)
                            LayoutManager.AddSkinFolder(skin);
                    };
                    break;
                case LanguagePluginLoader.LanguagePluginLoader languages:
                    // Each language file goes to the program's own localisation.
                    languages.OnLanguageLoaded += pack =>
                    {
                        var folder = Path.GetDirectoryName(pack.Plugin.MetadataPath)!;
                        foreach (var (language, file) in (pack.Plugin.PluginData as LanguageData)?.LanguagePathPairs ?? new())
                            Language.AddLanguageFile(language, Path.Combine(folder, file));
                    };
                    break;
            }
        }
    }

    /// <summary>
    /// Puts a loaded plugin's functions in the command table and its modules' hooked methods in
    /// the module manager.
    /// </summary>
    private void AddPlugin(ResourceEditor plugin)
    {
        m_plugins.Add(plugin);
        foreach (var command in plugin.PluginCommands)
            Command.add(ToFunction(command.Function), null);

        foreach (var container in plugin.PluginCommandContainers)
        {
            PluginManager.ResourceEditorManager.AddModuleFunctions(container.ModuleType,
                container.Commands.Select(c =>
                {
                    var function = ToFunction(c.Function);
                    function.method = new MethodContainer(c.Method);
                    return function;
                }));
        }
    }

    /// <summary>A command table entry: a function answers to its method (a command or event name), or, when it
    /// names none, to its own name.</summary>
    private static Function ToFunction(CorePlugins.Attributes.PluginFunction f) =>
        new Function(f.function, string.IsNullOrEmpty(f.method) ? f.function : f.method, f.description, f.category, f.pType as Type);

    public void ReportErrors()
    {
        while (CorePlugins.CorePlugins.ErrorQueue.TryDequeue(out var error))
            m_out.WriteLine($"Error: {error}");
    }

    /// <summary>
    /// Runs one typed line: a command name and its arguments, ":key KEYS" to press a hotkey,
    /// ":hotkeys" to list the hotkeys bound, ":skins" the skins and ":libraries" the visual
    /// editors' action libraries.
    /// Returns false for ":quit".
    /// </summary>
    public bool RunLine(string line)
    {
        var words = Split(line);
        if (words.Count == 0)
            return true;

        var name = words[0];
        if (name == ":quit")
            return false;

        try
        {
            if (name == ":hotkeys")
            {
                foreach (var (hotkey, keys) in KeyboardShortcutManager.Hotkeys)
                    m_out.WriteLine($"{keys}: {hotkey}");
            }
            else if (name == ":skins")
            {
                foreach (var skin in m_skins)
                    m_out.WriteLine($"{Path.GetFileName(Path.TrimEndingDirectorySeparator(skin))}: {skin}");
            }
            else if (name == ":libraries")
            {
                foreach (var mode in Enum.GetValues<eDnDMode>())
                    foreach (var library in DnDManager.GetLibraries(mode))
                        m_out.WriteLine($"{mode} {library.Name}: {string.Join(", ", library.Sections.SelectMany(s => s.Actions).Select(a => a.QualifiedName))}");
            }
            else if (name == ":key")
            {
                PressKeys(words.Skip(1).ToList());
            }
            else if (RunUserAction(name, words.Skip(1).ToList()))
            {
            }
            else if (!Command.IsKnown(name))
            {
                m_out.WriteLine($"Unknown command: {name}");
            }
            else
            {
                ShowResult(Command.execute(name, words.Skip(1).Select(Argument).ToArray()));
            }
        }
        catch (Exception e)
        {
            m_out.WriteLine($"Command {name} failed: {(e.InnerException ?? e).Message}");
            if (Environment.GetEnvironmentVariable("IDEHOST_TRACE") == "1")
                m_out.WriteLine(e);
        }

        ReportErrors();
        Command.execute("ide_tick");
        RunFrames();
        return !IDE.Exiting;
    }

    public void Run(TextReader input)
    {
        string? line;
        while ((line = ReadLine(input)) != null && RunLine(line))
        {
        }

        // The user leaves the IDE: the open project closes and the preferences are written.
        if (!IDE.Exiting)
            IDE.Shutdown(false, false, true);
        foreach (var plugin in m_plugins)
            plugin.PluginInterface.Unload();
    }

    /// <summary>
    /// The next line typed. npm, run by a package install, shares the standard input and makes the pipe non-blocking while
    /// it runs: a read finding no line yet then throws, and is tried again a moment later.
    /// </summary>
    private static string? ReadLine(TextReader _input)
    {
        while (true)
        {
            try { return _input.ReadLine(); }
            catch (IOException) { Thread.Sleep(50); }
        }
    }

    private static List<string> Split(string line)
    {
        var words = new List<string>();
        var current = new System.Text.StringBuilder();
        bool quoted = false, any = false;
        for (int i = 0; i < line.Length; i++)
        {
            var c = line[i];
            // \" is a quote typed (a GML string's), not one grouping words.
            if (c == '\\' && i + 1 < line.Length && line[i + 1] == '"') { current.Append(line[++i]); any = true; }
            else if (c == '"') { quoted = !quoted; any = true; }
            else if (char.IsWhiteSpace(c) && !quoted)
            {
                if (any) words.Add(current.ToString());
                current.Clear();
                any = false;
            }
            else { current.Append(c); any = true; }
        }
        if (any) words.Add(current.ToString());
        return words;
    }
}
