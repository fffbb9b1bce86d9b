// Stand-in for the maker's build tool: one build job, read from the options file (build.bff) that the build
// plugin's Common.WriteToBuildFile writes (a JSON object of strings: projectPath, projectName, outputFolder,
// compile_output_file_name, targetFile, targetType, debug, rerun, package_launch, debuggerPort, runtimeLocation,
// tempFolder, preferences, targetOptions, config...).
//
// Output, one line each, as the plugin and the compile errors window (028) read it:
//   Igor: PLATFORM VERB - project NAME (PATH), config C, runtime R
//   [Progress] STEP/STEPS TEXT
//   Project Error : TEXT                      the project could not be read
//   Error : RUNNERNAME(LINE) : MESSAGE        a GML error; LINE counts from 0; RUNNERNAME is gml_Script_S,
//                                             gml_Object_O_EVENT_N, gml_Room_R_Create, gml_RoomCC_R_I_Create or
//                                             Timeline_T_I (I: the index among the room's instances with creation
//                                             code / the timeline's moment list)
//   Igor complete.                            the end of the build; the game's own output follows it
//   [Progress] STEP/STEPS Serving FOLDER at URL   a web platform's (HTML5, OperaGX) game served, then one line a request:
//   GET /PATH STATUS
namespace Igor;

using System.Diagnostics;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using SolbeTec.Core.Utils.FileAPI;
using SolbeTec.GMLParserLibrary;
using SolbeTec.Resources;
using SolbeTec.Resources.YYPSerialiser;
using SolbeTec.TextEditor;

internal sealed class BuildJob
{
    public const string DonePhrase = "Igor complete.";

    private readonly Dictionary<string, object> m_options;
    private readonly string m_platform;
    private readonly string m_verb;
    private readonly bool m_verbose;
    private readonly bool m_caseInsensitive;
    private int m_steps;

    private BuildJob(Dictionary<string, object> _options, string _platform, string _verb, bool _verbose, bool _caseInsensitive)
    {
        m_options = _options;
        m_platform = _platform;
        m_verb = _verb;
        m_verbose = _verbose;
        m_caseInsensitive = _caseInsensitive;
    }

    public static BuildJob Read(string _optionsFile, string _platform, string _verb, bool _verbose, bool _caseInsensitive)
    {
        return new BuildJob(JsonHelper.DeserializeObject(File.ReadAllText(_optionsFile)), _platform, _verb, _verbose, _caseInsensitive);
    }

    private string Option(string _key) => m_options.TryGetValue(_key, out object value) && value != null ? value.ToString() : "";

    private bool Flag(string _key) => string.Equals(Option(_key), "true", StringComparison.OrdinalIgnoreCase);

    private string GameFile => Option("compile_output_file_name");

    /// <summary>The runner of the platform: PLATFORM/Runner in the runtime folder, as the runtime holds its runners.</summary>
    private string RunnerFolder => Path.Combine(Option("runtimeLocation"), m_platform.ToLowerInvariant());

    /// <summary>Where a run notes its runner's process, for a later Stop of the same project.</summary>
    private string RunnerPidFile => Path.Combine(Option("tempFolder"), Option("projectName").Replace(" ", "_") + "_runner.pid");

    private string Runtime
    {
        get
        {
            string targetOptions = Option("targetOptions");
            if (File.Exists(targetOptions) && JsonHelper.DeserializeObject(File.ReadAllText(targetOptions)).TryGetValue("runtime", out object runtime))
                return runtime?.ToString();
            return "VM";
        }
    }

    private void Header(int _steps)
    {
        m_steps = _steps;
        Console.WriteLine($"Igor: {m_platform} {m_verb} - project {Option("projectName")} ({Option("projectPath")}), config {Option("config")}, runtime {Runtime}");
        if (m_verbose)
        {
            foreach (var option in m_options)
                Console.WriteLine($"  {option.Key} = {option.Value}");
        }
    }

    private void Progress(int _step, string _text) => Console.WriteLine($"[Progress] {_step}/{m_steps} {_text}");

    public int Run()
    {
        Header(4);
        if (Flag("rerun") && File.Exists(GameFile))
            Progress(3, "Rerunning " + GameFile);
        else if (!Compile())
            return Failed();
        Console.WriteLine(DonePhrase);
        return IsWeb ? Serve(4) : HandOver(4);
    }

    public int Package()
    {
        bool launch = Flag("package_launch");
        Header(launch ? 5 : 4);
        if (!Compile())
            return Failed();
        string target = Option("targetFile");
        if (Path.IsPathRooted(target))
        {
            Progress(4, "Packaging " + target);
            if (File.Exists(target))
                File.Delete(target);
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            if (Option("targetType") == "folder")
            {
                foreach (var (file, name) in PackageFiles())
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(target, name)));
                    File.Copy(file, Path.Combine(target, name), true);
                }
            }
            else
            {
                using var zip = ZipFile.Open(target, ZipArchiveMode.Create);
                foreach (var (file, name) in PackageFiles())
                    zip.CreateEntryFromFile(file, name);
            }
            Console.WriteLine("Package written: " + target);
        }
        else
            Progress(4, "No package file named: the game is in " + Option("outputFolder"));
        Console.WriteLine(DonePhrase);
        return !launch ? 0 : IsWeb ? Serve(5) : HandOver(5);
    }

    /// <summary>The files of a package: the built game's folder, with the platform's runner beside the game.</summary>
    private IEnumerable<(string file, string name)> PackageFiles()
    {
        foreach (string folder in new[] { Option("outputFolder"), RunnerFolder })
        {
            if (!Directory.Exists(folder))
                continue;
            foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                yield return (file, Path.GetRelativePath(folder, file));
        }
    }

    /// <summary>Removes this project's built games (TEMP/NAME_HEX_RUNTIME folders) and its asset cache folder.</summary>
    public int Clean()
    {
        Header(2);
        string tempFolder = Option("tempFolder");
        Progress(1, "Removing the built games in " + tempFolder);
        string prefix = Option("projectName").Replace(" ", "_") + "_";
        var builtGame = new Regex("^" + Regex.Escape(prefix) + "[0-9A-F]+_[^_]+$");
        if (Directory.Exists(tempFolder))
        {
            foreach (string folder in Directory.GetDirectories(tempFolder, prefix + "*"))
            {
                if (!builtGame.IsMatch(Path.GetFileName(folder)))
                    continue;
                Directory.Delete(folder, true);
                Console.WriteLine("Removed " + folder);
            }
        }
        string cache = Path.GetDirectoryName(Option("preferences"));
        Progress(2, "Removing the asset cache " + cache);
        if (!string.IsNullOrEmpty(cache) && Directory.Exists(cache))
        {
            Directory.Delete(cache, true);
            Console.WriteLine("Removed " + cache);
        }
        Console.WriteLine(DonePhrase);
        return 0;
    }

    /// <summary>Stops the runner (or web server) that a run of this project started.</summary>
    public int Stop()
    {
        Header(1);
        Progress(1, "Stopping " + Option("projectName"));
        if (File.Exists(RunnerPidFile) && int.TryParse(File.ReadAllText(RunnerPidFile), out int pid))
        {
            try
            {
                using Process runner = Process.GetProcessById(pid);
                if (runner.ProcessName is "Runner" or "GMWebServer")
                {
                    runner.Kill();
                    runner.WaitForExit();
                    Console.WriteLine($"Stopped the runner (process {pid})");
                }
            }
            catch (ArgumentException)
            {
                // the runner has already ended
            }
            File.Delete(RunnerPidFile);
        }
        else
            Console.WriteLine("No runner of " + Option("projectName") + " is running");
        Console.WriteLine(DonePhrase);
        return 0;
    }

    private static int Failed()
    {
        Console.WriteLine(DonePhrase);
        return 1;
    }

    /// <summary>Reads the project, checks each code file's GML and writes the game (compile_output_file_name).</summary>
    private bool Compile()
    {
        string projectPath = Option("projectPath");
        Progress(1, "Loading project " + projectPath);
        GMProject project = LoadProject(projectPath, out string failure);
        if (project == null)
        {
            Console.WriteLine($"Project Error : cannot load {projectPath} : {failure}");
            return false;
        }

        var code = CodeFiles(project, Path.GetDirectoryName(projectPath)).ToList();
        Progress(2, $"Checking GML: {code.Count} code files");
        GMLParser parser = GMLParserFactory.New();
        int errors = 0;
        foreach (var (runnerName, file) in code)
        {
            if (!File.Exists(file))
                continue;
            if (m_verbose)
                Console.WriteLine($"  {runnerName} ({file})");
            foreach (YYLexError error in parser.Parse(File.ReadAllText(file), file, runnerName).m_errors)
            {
                Console.WriteLine($"Error : {runnerName}({error.mPos.m_line - 1}) : {error.mMessage}");
                errors++;
            }
        }
        if (errors > 0)
        {
            Console.WriteLine($"Compile failed: {errors} GML error(s)");
            return false;
        }

        Progress(3, "Writing " + GameFile);
        Directory.CreateDirectory(Path.GetDirectoryName(GameFile));
        var game = new Dictionary<string, object>
        {
            ["name"] = Option("projectName"),
            ["project"] = projectPath,
            ["platform"] = m_platform,
            ["runtime"] = Runtime,
            ["config"] = Option("config"),
            ["debug"] = Flag("debug"),
            ["rooms"] = RoomOrder(project.RoomOrderNodes).ToList(),
            ["code"] = code.Select(c => c.runnerName).ToList(),
        };
        File.WriteAllText(GameFile, JsonHelper.SerializeObject(game, true, true));
        return true;
    }

    private GMProject LoadProject(string _path, out string _failure)
    {
        FileIO.SetDefaultFileFunctions();
        if (m_caseInsensitive)
            FileIO.SetCaseInsensitiveFileIOFunctions();
        MessageIO.SetDefaultMessageFunctions();
        ResourceInfo.FindAllResources();
        GMProject.LicenseModules = new AllOptionsList();
        ProjectInfo.Init(Option("prefabs"));

        GMProject project = null;
        Exception exception = null;
        ProjectInfo.LoadProjectOnTask(_path, false, new SerialiserSettings(false, true), false,
            _success => project = _success.Resource as GMProject, _ => { }, _failed => exception = _failed.SerialiseException).Wait();
        _failure = exception?.Message ?? "not a project";
        return project;
    }

    /// <summary>Each code file of the project with the name the runner gives its code (as 028's parser reads it).</summary>
    private static IEnumerable<(string runnerName, string file)> CodeFiles(GMProject _project, string _projectDir)
    {
        foreach (GMScript script in _project.GetResourcesByType<GMScript>())
            yield return ("gml_Script_" + script.name, Path.Combine(_projectDir, script.GetDirectory(), script.GetScriptPath()));
        foreach (GMObject obj in _project.GetResourcesByType<GMObject>())
        {
            foreach (GMEvent evnt in obj.eventList)
                yield return ("gml_Object_" + obj.name + "_" + Path.GetFileNameWithoutExtension(evnt.GetCodePath()), Path.Combine(_projectDir, obj.GetDirectory(), evnt.GetCodePath()));
        }
        foreach (GMRoom room in _project.GetResourcesByType<GMRoom>())
        {
            if (!string.IsNullOrWhiteSpace(room.creationCodeFile))
                yield return ("gml_Room_" + room.name + "_Create", Path.Combine(_projectDir, room.GetDirectory(), room.GetCreationCodePath()));
            int index = 0;
            foreach (GMRInstance instance in room.instanceCreationOrder)
            {
                if (instance != null && instance.hasCreationCode)
                    yield return ($"gml_RoomCC_{room.name}_{index++}_Create", Path.Combine(_projectDir, room.GetDirectory(), room.GetInstanceCreationCodePath(instance)));
            }
        }
        foreach (GMTimeline timeline in _project.GetResourcesByType<GMTimeline>())
        {
            for (int index = 0; index < timeline.momentList.Count; index++)
            {
                GMEvent evnt = timeline.momentList[index].evnt;
                yield return ($"Timeline_{timeline.name}_{index}", Path.Combine(_projectDir, evnt.GetDirectory(), evnt.GetCodePath()));
            }
        }
    }

    private static IEnumerable<string> RoomOrder(IEnumerable<GMRoomOrderNode> _nodes)
    {
        foreach (GMRoomOrderNode node in _nodes ?? Enumerable.Empty<GMRoomOrderNode>())
        {
            if (!node.IsGroupNode)
                yield return node.name;
            else
            {
                foreach (string name in RoomOrder(node.children))
                    yield return name;
            }
        }
    }

    /// <summary>A platform whose games run in a browser, served by the local web server.</summary>
    private bool IsWeb => m_platform.Equals("HTML5", StringComparison.OrdinalIgnoreCase) || m_platform.Equals("OperaGX", StringComparison.OrdinalIgnoreCase);

    private static Dictionary<string, object> ReadJson(string _file) => File.Exists(_file) ? JsonHelper.DeserializeObject(File.ReadAllText(_file)) : new();

    /// <summary>
    /// Where a web platform's run is served: the chosen device's server (an HTML5 device: webserver_address,
    /// server_port), else the platform's webserver preferences as the plugin wrote them for the run (OperaGX's, in the
    /// preferences file), else as the IDE keeps them (local_settings.json in the user folder), else their defaults.
    /// </summary>
    private (string address, int port) WebAddress()
    {
        var device = ReadJson(Option("targetOptions"));
        bool operaGX = m_platform.Equals("OperaGX", StringComparison.OrdinalIgnoreCase);
        var written = operaGX ? ReadJson(Option("preferences")) : new();
        var kept = ReadJson(Path.Combine(Option("userDir"), "local_settings.json"));
        string prefix = "machine.Platform Settings." + (operaGX ? "operagx" : "HTML5") + ".";
        string Pick(string _deviceKey, string _preference, string _default)
        {
            foreach (var (values, key) in new[] { (device, _deviceKey), (written, _preference), (kept, prefix + _preference) })
            {
                if (values.TryGetValue(key, out object value) && !string.IsNullOrWhiteSpace(value?.ToString()))
                    return value.ToString();
            }
            return _default;
        }
        return (Pick("webserver_address", "default_web_address", "http://127.0.0.1"), int.Parse(Pick("server_port", "default_webserver_port", "51264")));
    }

    /// <summary>
    /// Writes the game's page (the runtime's web runner page, runtimeLocation/PLATFORM/index.html, naming the game and
    /// its file) beside the built game and hands that folder to the local web server (GMWebServer, beside this tool),
    /// opening the chosen device's browser on it; stays up while it serves.
    /// </summary>
    private int Serve(int _step)
    {
        string folder = Path.GetDirectoryName(GameFile);
        string runnerPage = Path.Combine(RunnerFolder, "index.html");
        if (!File.Exists(runnerPage))
        {
            Console.WriteLine("Web runner page not found: " + runnerPage);
            return 1;
        }
        File.WriteAllText(Path.Combine(folder, "index.html"), File.ReadAllText(runnerPage).Replace("${game_name}", Option("projectName")).Replace("${game_file}", Path.GetFileName(GameFile)));

        var (address, port) = WebAddress();
        string url = $"{address.TrimEnd('/')}:{port}/";
        var start = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, OperatingSystem.IsWindows() ? "GMWebServer.exe" : "GMWebServer")) { UseShellExecute = false };
        foreach (string arg in new[] { "-root", folder, "-url", url, "-page", "index.html" })
            start.ArgumentList.Add(arg);
        var device = ReadJson(Option("targetOptions"));
        return Watch(start, _step, () =>
        {
            if (device.TryGetValue("browser_path", out object browser) && File.Exists(browser?.ToString()))
                Process.Start(browser.ToString(), (device.TryGetValue("browser_args", out object args) ? args + " " : "") + url);
        });
    }

    /// <summary>Starts the platform's runner on the built game and stays up while it runs.</summary>
    private int HandOver(int _step)
    {
        string runner = Path.Combine(RunnerFolder, OperatingSystem.IsWindows() ? "Runner.exe" : "Runner");
        var start = new ProcessStartInfo(runner) { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(GameFile) };
        start.ArgumentList.Add("-game");
        start.ArgumentList.Add(GameFile);
        if (Flag("debug"))
        {
            start.ArgumentList.Add("-debug");
            start.ArgumentList.Add(Option("debuggerPort"));
        }
        return Watch(start, _step);
    }

    /// <summary>
    /// Starts the program (the runner, the web server) and stays up while it runs (the plugin's run ends when this tool
    /// ends); a SIGTERM to the tool stops it too.
    /// </summary>
    private int Watch(ProcessStartInfo _start, int _step, Action _started = null)
    {
        if (!File.Exists(_start.FileName))
        {
            Console.WriteLine(Path.GetFileNameWithoutExtension(_start.FileName) + " not found: " + _start.FileName);
            return 1;
        }
        Progress(_step, $"Starting {_start.FileName} {string.Join(" ", _start.ArgumentList)}");
        using Process process = Process.Start(_start);
        File.WriteAllText(RunnerPidFile, process.Id.ToString());
        _started?.Invoke();
        using var stop = PosixSignalRegistration.Create(PosixSignal.SIGTERM, _ =>
        {
            try { process.Kill(); } catch (InvalidOperationException) { }
        });
        process.WaitForExit();
        if (File.Exists(RunnerPidFile) && File.ReadAllText(RunnerPidFile) == process.Id.ToString())
            File.Delete(RunnerPidFile);
        Console.WriteLine($"{Path.GetFileNameWithoutExtension(_start.FileName)} exited with code {process.ExitCode}");
        return 0;
    }
}
