/*
 * Starts a run of the current project on the selected target and tracks it through a static state
 * machine that every instance shares. Initialise reads the "debug" or "rerun" parameter and then
 * does one of three things: starts a run, asks whether to stop a run already in progress, or drops
 * the request. RunTheProgram runs the pre-checks, records the last-run snapshot and dispatches to
 * a per-platform Run method. Each platform method works inside an incremental-save callback: it
 * writes macros, preferences and target options, builds an environment dictionary and hands it to
 * the build-file writer, with RunComplete or a wrapper as the completion callback. A
 * stop-then-rerun request moves through the RESTARTING states, which Tick advances on the IDE tick
 * by issuing "stop_program" and later re-executing "run_program" with the saved parameters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SolbeTec.Resources;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using CorePlugins.Attributes;
using Core.CoreOS;
using Core.CoreOS.System;
using SolbeTec.Core.Utils;
using SolbeTec.Runtime;
using SolbeTec.User;
using SolbeTec.Utils;
using SolbeTec.FileAPI;
using SolbeTec.KeyboardShortcuts;
using Core.CoreOS.FileAPI;

namespace SolbeTec.Plugins.Build
{
  /// <summary>
  /// Registers the class as the "Run Program" module. Its run state is static: m_state, the
  /// stop-first dialog, the saved parameters and the last-run snapshot. Every instance therefore
  /// reads and writes the same values, while m_debug and m_rerun belong to the instance that was
  /// initialised.
  /// </summary>
  [Module("Run Program", "Run the last deployed program")]
  public class RunProgram : IProvideIDE, IDisposable, IShortcutContext
  {
		/// <summary>
		/// Variables
		/// </summary>
    private ModulePackage m_ide = null;
    /// <summary>
    /// Set by Initialise when the first module parameter is the string "debug". Most platform
    /// methods pass it as the "debug" environment entry, and RunTheProgram copies it to
    /// Common.IsDebug.
    /// </summary>
    private bool m_debug = false;
    /// <summary>
    /// Set by Initialise when the first parameter is "rerun". RunTheProgram then reuses the
    /// recorded DestRandom and skips the folder creation, "run_start" and font steps.
    /// </summary>
    private bool m_rerun = false;
		/// <summary>
		/// True from the moment the remote stop action starts until its "Mac Stop" build completes.
		/// Tick will not re-run while it is set, so a restart waits for the remote process to be
		/// stopped.
		/// </summary>
		private static bool isRemoteMacStopping = false;
    /// <summary>
    /// Confirmation dialog shown when a run is requested while one is already running. RunComplete
    /// and the save-failure path of RunWindows close it and reset it to null.
    /// </summary>
    private static ConfirmDialog m_stopFirstDialog = null;
    /// <summary>
    /// Module parameters captured when the user confirms stop-before-run. Tick replays them through
    /// "run_program" once the old run has finished.
    /// </summary>
    private static object[] m_runAfterStopParams = null;
    /// <summary>
    /// At most one device-IP prompt is kept open. ShowDeviceIPDialog closes the previous one before
    /// showing a new one, and the dialog's destroy event resets this to null.
    /// </summary>
    private static Window ms_dialog;
    private bool disposed;
    /// <summary>
    /// Matched exactly against error-stream text by ParseOutputChannel, so a line with any extra
    /// characters does not trigger the file-system warning.
    /// </summary>
    private const string tvOS_WARNING_PHRASE = "NSUserDefaults warning.";
    /// <summary>
    /// Non-null while the warning dialog is open, which keeps repeated matching lines from opening
    /// more than one.
    /// </summary>
    private ConfirmDialog FileSystemWarningDialog;

    /// <summary>
    /// Snapshot of the last full (non-rerun) run. RunTheProgram writes it before the platform
    /// dispatch, and CanReRun compares it against the current target selection.
    /// </summary>
    public static bool m_lastRunDebug = false;
    public static int m_lastRunDestRandom = 0;
    public static string m_lastRunPlatform = null;
    public static string m_lastRunRuntime = null;
    public static string m_lastRunDevice = null;

    /// <summary>
    /// Status lines written to the console. RunComplete picks success or failure by exit code, each
    /// failing pre-check in RunTheProgram writes the failure pair, and RunWindows writes the save
    /// line when its save callback reports failure.
    /// </summary>
    public const string RUN_FAILED = "FAILED: Run Program Complete";
    public const string RUN_FAILED_MORE_INFO = "For the details of why this build failed, please review the whole log above and also see your Compile Errors window.";
    public const string RUN_COMPLETE = "SUCCESS: Run Program Complete";
    public const string RUN_FAILED_SAVE = "FAILED: Run Program Complete - project failed to save";

    /// <summary>
    /// States of the shared run state machine. IDLE and RUNNING are the normal path, and DIALOG_BOX
    /// waits on the stop-first prompt. RESTARTING asks Tick to issue "stop_program",
    /// RESTARTING_STOPPING waits for the old run to finish, and RESTARTING_DO_RESTART lets Tick
    /// start the new run.
    /// </summary>
    private enum BuildState
    {
      IDLE,
      RUNNING,
      DIALOG_BOX,
      RESTARTING,
      RESTARTING_STOPPING,
      RESTARTING_DO_RESTART,
    }

    /// <summary>
    /// Read here only by CanReRun; RunTheProgram resets it to false at the start of each full run.
    /// </summary>
    public static bool m_lastRunSuccess = false;
    public static DateTime m_lastRunTime = DateTime.MinValue;
    /// <summary>
    /// Static so the state survives across module instances: a request made while a run is active
    /// sees RUNNING even on a fresh instance.
    /// </summary>
    private static BuildState m_state = BuildState.IDLE;

    /// <summary>
    /// All the work happens in the save callback, so nothing is written if the incremental save
    /// fails. In that case the callback returns without touching m_state or BuildActive.
    /// </summary>
    internal void RunAndroid(string runtime)
    {
      IDE.SaveProjectIncremental((_success, _serialiseException) =>
      {
        if (!_success) return;

        Common.WriteMacros();

        Preferences.WriteAndroidPreferences();
        Common.WriteAndroidTargetOptions(runtime);

        string options = "/m=android " + Targets.TargetMask[TargetManager.Platform];


        var platformOptions = Common.GetPlatformOptions<GMAndroidOptions>();
        // A missing options object ends the run here. The module is deactivated and BuildActive
        // cleared so a later request can start; RunComplete is not called on this path.
        if(platformOptions == null)
        {
          PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
          Common.BuildActive = eBuildType.Nothing;
          return;
        }

        // The default environment from Common is extended with per-run keys. The debug and rerun
        // values are the instance flags rendered as "True" or "False" by bool.ToString.
        Dictionary<string, string> e = Common.CreateDefaultEnvironment(runtime);
        e["verbose"] = Common.Verbose;
        e["compile_output_file_name"] = Common.ToLiteral(Core.Utils.FileAPIPath.Combine(Common.DestFolder(runtime), Common.ProjectName + ".droid"));
        e["debug"] = m_debug.ToString();
        e["rerun"] = m_rerun.ToString();
        // "TRUE" when the project holds at least one shader resource, otherwise "FALSE".
        e["useShaders"] = ProjectInfo.Current.GetResourcesByType<GMShader>().Any() ? "TRUE" : "FALSE";

        // The build runs under the "Android Run" label with RunComplete as its completion
        // callback, which returns the shared state to IDLE.
        Common.WriteToBuildFile(e, "Android Run", RunComplete, true);
      });
    }

    /// <summary>
    /// Here debug is read straight from the first module parameter instead of m_debug, so a "rerun"
    /// request runs with debug false.
    /// </summary>
    internal void RunCronus(string runtime)
    {
      IDE.SaveProjectIncremental((_success, _serialiseException) =>
      {
        bool debug = false;

        if(m_ide.Params.Length > 0 && m_ide.Params[0] is string && "debug" == m_ide.Params[0] as string)
        {
          debug = true;
        }

        Common.WriteMacros();

        Preferences.WriteCronusPreferences();

        Dictionary<string, string> e = Common.CreateDefaultEnvironment(runtime);
        e["debug"] = debug.ToString();

        // ParseOutputChannel watches console output for the life of the build and OnRunComplete
        // removes it again. Each run adds one subscription, so the wrapper, not RunComplete, must
        // be the callback.
        StudioConsole.OnWrite.DoEveryTime(ParseOutputChannel);
        Common.WriteToBuildFile(e, "cronus Run", OnRunComplete, true);

      });
    }

    /// <summary>
    /// Same shape as the Android run, but with the generic target-options writer and a ".win"
    /// output file name under the destination folder.
    /// </summary>
    internal void RunHTML5(string runtime)
    {
      IDE.SaveProjectIncremental((_result, _serialiseException) =>
      {
        if (!_result) return;
        var platformOptions = Common.GetPlatformOptions<GMHtml5Options>();
        if(platformOptions == null)
        {
          PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
          Common.BuildActive = eBuildType.Nothing;
          return;
        }

        Common.WriteMacros();

        Common.WriteTargetOptions(runtime);

        Dictionary<string, string> e = Common.CreateDefaultEnvironment(runtime);
        e["verbose"] = Common.Verbose;
        e["compile_output_file_name"] = Common.ToLiteral(Core.Utils.FileAPIPath.Combine(Common.DestFolder(runtime), Common.ProjectName + ".win"));
        e["debug"] = m_debug.ToString();
        e["rerun"] = m_rerun.ToString();

        Common.WriteToBuildFile(e, "HTML5 Run", RunComplete, true);
      });
    }

    /// <summary>
    /// Besides the common keys, this passes the device selected in the "ios" device manager and the
    /// device used by this instance's previous iOS run.
    /// </summary>
    internal void RunIOS(string runtime)
    {
      IDE.SaveProjectIncremental((_success, _serialiseException) =>
      {
        if (!_success) return;


        var platformOptions = Common.GetPlatformOptions<GMiOSOptions>();
        if(platformOptions == null)
        {
          PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
          Common.BuildActive = eBuildType.Nothing;
          return;
        }


        Common.WriteMacros();

        Common.WriteiOSTargetOptions(runtime);
        Preferences.WriteiOSPreferences();

        Dictionary<string, string> e = Common.CreateDefaultEnvironment(runtime);
        e["verbose"] = Common.Verbose;
        e["compile_output_file_name"] = Common.ToLiteral(Core.Utils.FileAPIPath.Combine(Common.DestFolder(runtime), Common.ProjectName + ".win"));
        // targetFile is the literal form of a single space rather than an empty value.
        e["targetFile"] = Common.ToLiteral(" ");
        e["debug"] = m_debug.ToString();
        e["rerun"] = m_rerun.ToString();
        e["targetDevice"] = Common.ToLiteral(DeviceManager.GetPlatformDeviceManager("ios").BuildSelectedDeviceName);
        // m_ios_last_target starts as "", so the first run from an instance passes an empty last
        // device. It is updated after the build file is written: runs on devices A then B pass
        // lastTargetDevice "" and then "A".
        e["lastTargetDevice"] = Common.ToLiteral(m_ios_last_target);

        Common.WriteToBuildFile(e, "iOS Run", RunComplete, true);
        m_ios_last_target = DeviceManager.GetPlatformDeviceManager("ios").BuildSelectedDeviceName;
    
      });
    }

    /// <summary>
    /// The runtimes "Cronus" and "CronusVM" build through the gmrt toolchain with a step list. Any
    /// other runtime goes through the default build file.
    /// </summary>
    internal void RunLinux(string runtime)
    {
      IDE.SaveProjectIncremental((_success, _serialiseException) =>
      {
        if (!_success) return;


        var platformOptions = Common.GetPlatformOptions<GMLinuxOptions>();
        if(platformOptions == null)
        {
          PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
          Common.BuildActive = eBuildType.Nothing;
          return;
        }

        Common.WriteMacros();

        Common.WriteTargetOptions(runtime);
        Preferences.WriteSteamPreferences();
        Preferences.WriteLinuxPreferences();

        if (runtime == "Cronus" || runtime == "CronusVM")
        {
          // The toolchain build-type preference picks both the Debug or Release folder and the "d"
          // suffix of the executable.
          bool isDebug = (Preferences.cronus_platform_preferences.cronus_compiler_buildtype == "Debug");

          string toolchain_path = FileAPIPath.GetFullPath(Preferences.cronus_platform_preferences.cronus_toolchain_path);;
          // A dev toolchain path gets the Linux library folder appended, plus "NATIVE" when the
          // host is not Linux. Example: toolchain /t, Release, on a Mac host gives
          // /t/libs_x86_64-linux-gnu/NATIVE/Release/bin/gmrt.
          if(Common.IsGMRTDevPath(toolchain_path))
          {
            toolchain_path = FileAPIPath.Combine(toolchain_path, "libs_x86_64-linux-gnu");

            if(Platform.OSType != global::Core.CoreOS.OSType.Linux)
            {
              toolchain_path = FileAPIPath.Combine(toolchain_path, "NATIVE");
            }
          }
        
          string cronus_build_folder_path = FileAPIPath.Combine(toolchain_path, isDebug ? "Debug" : "Release", "bin");
          string cronus_executable_path   = FileAPIPath.Combine(cronus_build_folder_path, "gmrt" + (isDebug ? "d" : "") + (Platform.OSType == global::Core.CoreOS.OSType.Windows ? ".exe" : ""));
          // Cache directory under the user's Documents folder, the same for every target.
          string cronus_cache_path = FileAPIPath.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "GameMaker", "Cache");

          // Each argument carries its own quotes and they are joined with spaces below; the Where
          // filter drops blank entries.
          List<string> args_list = new List<string>();

          args_list.Add("--target-options=\"" + Common.TargetOptions + "\"");

          args_list.Add("--user-email=\"" + IDE.CurrentUser.Email + "\"");

          args_list.Add("--launch-type=run");

          // Steps are joined with semicolons: one build step chosen by runtime, then one run step.
          string steps;

          if (runtime == "CronusVM")
          {
            steps = "Build-interpreter-linux-x64";
          }
          else
          {
            steps = "Build-native-linux-x64";
          }

          // On a Windows host with the "WSL2" device selected, the run step is the -wsl variant,
          // giving e.g. "Build-native-linux-x64;Run-linux-x64-wsl".
          if(Platform.OSType == global::Core.CoreOS.OSType.Windows && TargetManager.Device == "WSL2")
          {
            steps += ";Run-linux-x64-wsl";
          }
          else
          {
            steps += ";Run-linux-x64";
          }

          // This dictionary replaces the default environment rather than extending it, and
          // generate-symbols is always "True" on this path.
          Dictionary<string, string> e = new Dictionary<string, string>
          {
            {"gmrt", cronus_executable_path},
            {"cache-dir", cronus_cache_path},
            {"generate-symbols", "True"},
            {"args", string.Join(" ", args_list.Where(s => !string.IsNullOrWhiteSpace(s)))}
          };

          Common.WriteToCronusBuildFile(e, isDebug, steps, RunComplete, true);

        }
        else
        {
          Dictionary<string, string> e = Common.CreateDefaultEnvironment(runtime);
          e["verbose"] = Common.Verbose;
          e["compile_output_file_name"] = Common.ToLiteral(Core.Utils.FileAPIPath.Combine(Common.DestFolder(runtime), Common.ProjectName + ".win"));
          e["debug"] = m_debug.ToString();
          e["rerun"] = m_rerun.ToString();

          // Stores the expanded project name, made identifier-safe by MakeValidName, in
          // StopProgram.MacYYCAppName.
          StopProgram.MacYYCAppName = MakeValidName(MacroExpansion.Expand("${project_name}"));

          Common.WriteToBuildFile(e, "Linux Run", RunComplete, true);
        }
      });
    }

    /// <summary>
    /// Every character that is not a letter, digit or bracket becomes "_", and a leading digit gets
    /// an extra "_" in front. Example: "3D Game!" gives "_3D_Game_". An empty name gives "", and a
    /// null name throws on _name.Length.
    /// </summary>
    internal string MakeValidName(string _name)
    {
      string result = "";

      for (int i = 0; i < _name.Length; i++)
      {
        char c = _name[i];

        if (i == 0)
        {
          if (Char.IsDigit(c))
          {
            result += "_";
          }
        }

        
        // Char.IsLetterOrDigit accepts any Unicode letter or digit, so non-ASCII letters such as
        // "é" are kept.
        if (Char.IsLetterOrDigit(c) || _name[i] == '[' || _name[i] == ']')
        {
          result += c;
        }
        else
        {
          result += "_";
        }
      }

      return result;
    }

    /// <summary>
    /// Cronus runtimes go through the gmrt toolchain as on Linux, but with an arm64 macOS step
    /// pair. Other runtimes use the default build and set up how the program gets stopped.
    /// </summary>
    internal void RunMac(string runtime)
    {
      IDE.SaveProjectIncremental((_success, _serialiseException) =>
      {
        if (!_success) return;


        var platformOptions = Common.GetPlatformOptions<GMMacOptions>();
        if(platformOptions == null)
        {
          PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
          Common.BuildActive = eBuildType.Nothing;
          return;
        }

        Common.WriteMacros();

        Common.WriteTargetOptions(runtime);
        Preferences.WriteMacPreferences();
        Preferences.WriteSteamPreferences();

        if (runtime == "Cronus" || runtime == "CronusVM")
        {
          bool isDebug = (Preferences.cronus_platform_preferences.cronus_compiler_buildtype == "Debug");

          string toolchain_path = FileAPIPath.GetFullPath(Preferences.cronus_platform_preferences.cronus_toolchain_path);;
          if(Common.IsGMRTDevPath(toolchain_path))
          {
            // A dev toolchain path gains the arm64 Apple library folder, and "NATIVE" when the
            // host is not a Mac.
            toolchain_path = FileAPIPath.Combine(toolchain_path, "libs_arm64-apple-darwin");

            if(Platform.OSType != global::Core.CoreOS.OSType.Mac)
            {
              toolchain_path = FileAPIPath.Combine(toolchain_path, "NATIVE");
            }
          }
        
          string cronus_build_folder_path = FileAPIPath.Combine(toolchain_path, isDebug ? "Debug" : "Release", "bin");
          string cronus_executable_path   = FileAPIPath.Combine(cronus_build_folder_path, "gmrt" + (isDebug ? "d" : "") + (Platform.OSType == global::Core.CoreOS.OSType.Windows ? ".exe" : ""));
          string cronus_cache_path = FileAPIPath.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "GameMaker", "Cache");

          List<string> args_list = new List<string>();

          args_list.Add("--target-options=\"" + Common.TargetOptions + "\"");

          args_list.Add("--user-email=\"" + IDE.CurrentUser.Email + "\"");

          args_list.Add("--launch-type=run");

          string steps;

          if (runtime == "CronusVM")
          {
            steps = "Build-interpreter-macos-arm64";
          }
          else
          {
            steps = "Build-native-macos-arm64";
          }

          // Every Cronus build here ends with the same run step; CronusVM gives
          // "Build-interpreter-macos-arm64;Run-macos-arm64".
          steps += ";Run-macos-arm64";


          Dictionary<string, string> e = new Dictionary<string, string>
          {
            {"gmrt", cronus_executable_path},
            {"cache-dir", cronus_cache_path},
            {"generate-symbols", "True"},
            {"args", string.Join(" ", args_list.Where(s => !string.IsNullOrWhiteSpace(s)))}
          };

          Common.WriteToCronusBuildFile(e, isDebug, steps, RunComplete, true);

        }
        else
        {
          Dictionary<string, string> e = Common.CreateDefaultEnvironment(runtime);
          e["targetFile"] = Common.ToLiteral(" ");
          e["compile_output_file_name"] = Common.ToLiteral(Core.Utils.FileAPIPath.Combine(Common.DestFolder(runtime), Common.ProjectName + ".win"));
          e["verbose"] = Common.Verbose;
          e["debug"] = m_debug.ToString();
          e["rerun"] = m_rerun.ToString();

        
          // On a non-Mac host, StopProgram gets an action that runs a "Mac Stop" build. On a Mac
          // host it only gets the local app name.
          if (Platform.OSType != global::Core.CoreOS.OSType.Mac)
          {
            // Send an action so StopProgram can remote kill the mac process.
            StopProgram.StopRemoteAction = _oncomplete =>
            {
              // The flag is set before the exit check. If the IDE is exiting, it therefore stays
              // true and no "Mac Stop" build is written.
              isRemoteMacStopping = true;

              if (IDE.Exiting)
              {
                return;
              }

              Common.WriteMacros();

              // Uses a fresh default environment, not e. When the stop build finishes, it reports
              // the exit code to StopProgram, clears the flag and moves a pending restart to
              // RESTARTING_DO_RESTART. RunComplete skips that step whenever a remote stop action
              // exists.
              Common.WriteToBuildFile(Common.CreateDefaultEnvironment(runtime), "Mac Stop", _exitCode =>
              {
                _oncomplete(_exitCode);
                isRemoteMacStopping = false;
                if (m_state == RunProgram.BuildState.RESTARTING_STOPPING)
                {
                  m_state = BuildState.RESTARTING_DO_RESTART;
                }
              }, true);
            };
          }
          else
          {
            StopProgram.MacYYCAppName = MakeValidName(MacroExpansion.Expand("${project_name}"));
          }

          // Written after the stop action is assigned, so a stop request made during the run
          // already finds it.
          Common.WriteToBuildFile(e, "Mac Run", RunComplete, true);
        }
      });
    }
    
    /// <summary>
    /// All three Cronus runtimes build for wasm32 and pass the emsdk directory. "CronusNode" also
    /// packs the build and runs it with a node executable under the user directory.
    /// </summary>
    internal void RunOperaGX(string runtime)
    {
      IDE.SaveProjectIncremental((_success, _serialiseException) =>
      {
        if (!_success) return;

        var platformOptions = Common.GetPlatformOptions<GMOperaGXOptions>();
        if(platformOptions == null)
        {
          PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
          Common.BuildActive = eBuildType.Nothing;
          return;
        }

        Common.WriteMacros();
        Preferences.WriteOperaGXPreferences();
        Common.WriteTargetOptions(runtime);

        if (runtime == "Cronus" || runtime == "CronusVM" || runtime == "CronusNode")
        {
          bool isDebug = (Preferences.cronus_platform_preferences.cronus_compiler_buildtype == "Debug");

          string toolchain_path = FileAPIPath.GetFullPath(Preferences.cronus_platform_preferences.cronus_toolchain_path);;
          if(Common.IsGMRTDevPath(toolchain_path))
          {
            // Dev toolchains always add the emscripten "NATIVE" folder, whatever the host OS.
            toolchain_path = FileAPIPath.Combine(toolchain_path, "libs_wasm32-emscripten", "NATIVE");
          }
        
          string cronus_build_folder_path = FileAPIPath.Combine(toolchain_path, isDebug ? "Debug" : "Release", "bin");
          string cronus_binaryen_path     = FileAPIPath.Combine(toolchain_path, "third_party");
          string cronus_executable_path   = FileAPIPath.Combine(cronus_build_folder_path, "gmrt" + (isDebug ? "d" : "") + (Platform.OSType == global::Core.CoreOS.OSType.Windows ? ".exe" : ""));
          string cronus_cache_path = FileAPIPath.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "GameMaker", "Cache");

          List<string> args_list = new List<string>();
          args_list.Add("--emsdk=\"" + Preferences.cronus_platform_preferences.emsdk_dir + "\"");

          args_list.Add("--launch-type=run");

          // pack is true only for "CronusNode"; "Cronus" and "CronusVM" both use the browser step
          // pair.
          bool pack = (runtime == "CronusNode");
          string steps;

          if (pack)
          {
            string cronus_user_path = FileAPIPath.Combine(MacroExpansion.Expand("${user_directory}"), "node");

            string node_path = "";

            // The node executable layout differs by host: Windows uses node\node.exe, while Mac
            // and Linux use node/bin/node. Any other OS throws NotImplementedException inside the
            // save callback, after macros and options have been written.
            switch(Platform.OSType)
            {
              case global::Core.CoreOS.OSType.Windows:
                node_path = Path.Combine(cronus_user_path, "node", "node.exe");
                break;
              
              case global::Core.CoreOS.OSType.Mac:
                node_path = Path.Combine(cronus_user_path, "node", "bin", "node");
                break;

              case global::Core.CoreOS.OSType.Linux:
                node_path = Path.Combine(cronus_user_path, "node", "bin", "node");
                break;

              default: 
                Console.WriteLine("Node compilation is not supported for this platform");
                throw new NotImplementedException();
            }

            args_list.Add("--node=\"" + node_path + "\"");

            steps = "Build-native-wasm32-node;Run-wasm32-node";
          }
          else
          {
            steps = "Build-native-wasm32-browser;Run-wasm32-browser";
          }

          // No generate-symbols entry is passed for this target.
          Dictionary<string, string> e = new Dictionary<string, string>
          {
            {"gmrt", cronus_executable_path},
            {"cache-dir", cronus_cache_path},
            {"args", string.Join(" ", args_list.Where(s => !string.IsNullOrWhiteSpace(s)))},
          };

          Common.WriteToCronusBuildFile(e, isDebug, steps, RunComplete, true);

        }
        else
        {
          Dictionary<string, string> e = Common.CreateDefaultEnvironment(runtime);
          e["verbose"] = Common.Verbose;
          e["compile_output_file_name"] = Common.ToLiteral(Core.Utils.FileAPIPath.Combine(Common.DestFolder(runtime), Common.ProjectName + ".win"));
          e["debug"] = m_debug.ToString();
          e["rerun"] = m_rerun.ToString();

          Common.WriteToBuildFile(e, "OperaGX Run", RunComplete, true);
        }
      });
    }

    /// <summary>
    /// Same shape as RunHTML5, with its own options type and preferences writer.
    /// </summary>
    internal void RunPS4(string runtime)
    {
      IDE.SaveProjectIncremental((_success, _serialiseException) =>
      {
        if (!_success) return;

        var platformOptions = Common.GetPlatformOptions<GMPS4Options>();
        if(platformOptions == null)
        {
          PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
          Common.BuildActive = eBuildType.Nothing;
          return;
        }

        Common.WriteMacros();
        Preferences.WritePS4Preferences();
        Common.WriteTargetOptions(runtime);

        Dictionary<string, string> e = Common.CreateDefaultEnvironment(runtime);
        e["verbose"] = Common.Verbose;
        e["compile_output_file_name"] = Common.ToLiteral(Core.Utils.FileAPIPath.Combine(Common.DestFolder(runtime), Common.ProjectName + ".win"));
        e["debug"] = m_debug.ToString();
        e["rerun"] = m_rerun.ToString();

        Common.WriteToBuildFile(e, "PS4 Run", RunComplete, true);
      });
    }

    /// <summary>
    /// Same shape as RunHTML5, with its own options type and preferences writer.
    /// </summary>
    internal void RunPS5(string runtime)
    {
      IDE.SaveProjectIncremental((_success, _serialiseException) =>
      {
        if (!_success) return;

        var platformOptions = Common.GetPlatformOptions<GMPS5Options>();
        if(platformOptions == null)
        {
          PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
          Common.BuildActive = eBuildType.Nothing;
          return;
        }

        Common.WriteMacros();
        Preferences.WritePS5Preferences();
        Common.WriteTargetOptions(runtime);

        Dictionary<string, string> e = Common.CreateDefaultEnvironment(runtime);
        e["verbose"] = Common.Verbose;
        e["compile_output_file_name"] = Common.ToLiteral(Core.Utils.FileAPIPath.Combine(Common.DestFolder(runtime), Common.ProjectName + ".win"));
        e["debug"] = m_debug.ToString();
        e["rerun"] = m_rerun.ToString();

        Common.WriteToBuildFile(e, "PS5 Run", RunComplete, true);
      });
    }

    /// <summary>
    /// Follows the RunOperaGX flow, but no "--launch-type=run" argument is added, and the default
    /// path passes two extra project settings.
    /// </summary>
    internal void RunReddit(string runtime)
    {
      IDE.SaveProjectIncremental((_success, _serialiseException) =>
      {
        if (!_success) return;

        var platformOptions = Common.GetPlatformOptions<GMRedditOptions>();
        if(platformOptions == null)
        {
          PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
          Common.BuildActive = eBuildType.Nothing;
          return;
        }

        Common.WriteMacros();
        Preferences.WriteRedditPreferences();
        Common.WriteTargetOptions(runtime);

        if (runtime == "Cronus" || runtime == "CronusVM" || runtime == "CronusNode")
        {
          bool isDebug = (Preferences.cronus_platform_preferences.cronus_compiler_buildtype == "Debug");

          string toolchain_path = FileAPIPath.GetFullPath(Preferences.cronus_platform_preferences.cronus_toolchain_path);;
          if(Common.IsGMRTDevPath(toolchain_path))
          {
            toolchain_path = FileAPIPath.Combine(toolchain_path, "libs_wasm32-emscripten", "NATIVE");
          }
        
          string cronus_build_folder_path = FileAPIPath.Combine(toolchain_path, isDebug ? "Debug" : "Release", "bin");
          string cronus_binaryen_path     = FileAPIPath.Combine(toolchain_path, "third_party");
          string cronus_executable_path   = FileAPIPath.Combine(cronus_build_folder_path, "gmrt" + (isDebug ? "d" : "") + (Platform.OSType == global::Core.CoreOS.OSType.Windows ? ".exe" : ""));
          string cronus_cache_path = FileAPIPath.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "GameMaker", "Cache");

          List<string> args_list = new List<string>();
          args_list.Add("--emsdk=\"" + Preferences.cronus_platform_preferences.emsdk_dir + "\"");

          bool pack = (runtime == "CronusNode");
          string steps;


          if (pack)
          {
            string cronus_user_path = FileAPIPath.Combine(MacroExpansion.Expand("${user_directory}"), "node");

            string node_path = "";

            switch(Platform.OSType)
            {
              case global::Core.CoreOS.OSType.Windows:
                node_path = Path.Combine(cronus_user_path, "node", "node.exe");
                break;
              
              case global::Core.CoreOS.OSType.Mac:
                node_path = Path.Combine(cronus_user_path, "node", "bin", "node");
                break;

              case global::Core.CoreOS.OSType.Linux:
                node_path = Path.Combine(cronus_user_path, "node", "bin", "node");
                break;

              default: 
                Console.WriteLine("Node compilation is not supported for this platform");
                throw new NotImplementedException();
            }

            args_list.Add("--node=\"" + node_path + "\"");

            steps = "Build-native-wasm32-node;Run-wasm32-node";
          }
          else
          {
            steps = "Build-native-wasm32-browser;Run-wasm32-browser";
          }

          Dictionary<string, string> e = new Dictionary<string, string>
          {
            {"gmrt", cronus_executable_path},
            {"cache-dir", cronus_cache_path},
            {"args", string.Join(" ", args_list.Where(s => !string.IsNullOrWhiteSpace(s)))},
          };

          Common.WriteToCronusBuildFile(e, isDebug, steps, RunComplete, true);

        }
        else
        {
          Dictionary<string, string> e = Common.CreateDefaultEnvironment(runtime);
          e["verbose"] = Common.Verbose;
          e["compile_output_file_name"] = Common.ToLiteral(Core.Utils.FileAPIPath.Combine(Common.DestFolder(runtime), Common.ProjectName + ".win"));
          e["debug"] = m_debug.ToString();
          e["rerun"] = m_rerun.ToString();
          // Both settings are read from the platform options and passed through
          // MacroExpansion.Expand, so any macros in them are replaced before the build sees them.
          e["reddit_devvit_project_id"]   = MacroExpansion.Expand(Common.GetPlatformOptions<GMRedditOptions>().option_reddit_devvit_project_id);
          e["reddit_devvit_project_path"] = MacroExpansion.Expand(Common.GetPlatformOptions<GMRedditOptions>().option_reddit_devvit_project_path);

          Common.WriteToBuildFile(e, "Reddit Run", RunComplete, true);
        }
      });
    }

    /// <summary>
    /// The module package given to Initialise; it stays null until Initialise gets past its
    /// platform check.
    /// </summary>
    public ModulePackage Package
    {
      get { return m_ide; }
    }

		/// <summary>
		/// Functions
		/// </summary>
    [PluginFunction("post_run_program", "", "When the run command has completed, call this", "command")]
    public void RunComplete(int _exitcode)
    {
      // In RESTARTING_STOPPING the module stays active; when no remote stop action exists, the
      // state moves to RESTARTING_DO_RESTART for Tick. Otherwise the module is deactivated, the
      // state returns to IDLE and a ForceStop marker is kept until the message is chosen.
      if (m_state == BuildState.RESTARTING_STOPPING)
      {
        if (StopProgram.StopRemoteAction == null)
        {
          m_state = BuildState.RESTARTING_DO_RESTART;
        }
      }
      else
      {
        PluginManager.ResourceEditorManager.DeactivateModule(typeof(RunProgram), this);
        m_state = BuildState.IDLE;
        Common.BuildActive = Common.BuildActive == eBuildType.ForceStop ? eBuildType.ForceStop : eBuildType.Nothing;
      }

      

      if (m_stopFirstDialog != null)
      {
        m_stopFirstDialog.Close();
      }

      m_stopFirstDialog = null;

      // A forced stop counts as success. Exit code 1 with BuildActive at ForceStop prints
      // RUN_COMPLETE, while exit code 1 otherwise prints the two failure lines.
      if (_exitcode == 0 || Common.BuildActive == eBuildType.ForceStop)
      {
        StudioConsole.WriteLine(eOutputStream.SysInfo, RUN_COMPLETE);
      }
      else
      {
        StudioConsole.WriteLine(eOutputStream.SysInfo, RUN_FAILED);
        StudioConsole.WriteLine(eOutputStream.SysInfo, RUN_FAILED_MORE_INFO);
      }
      // BuildActive is cleared last, after ForceStop has been used to pick the message.
      Common.BuildActive = eBuildType.Nothing;
    }

    /// <summary>
    /// A re-run is allowed only after a successful non-debug run under an hour old, on the same
    /// platform, runtime and device. Example: a run recorded at 10:00 can be re-run at 10:59 but
    /// not at 11:01, nor after switching device.
    /// </summary>
    public static bool CanReRun()
    {
      if (m_lastRunSuccess && !m_lastRunDebug)
      {
        if (m_lastRunTime > DateTime.Now.AddHours(-1) &&
          m_lastRunPlatform == TargetManager.Platform &&
          m_lastRunRuntime == TargetManager.Runtime && m_lastRunDevice == TargetManager.Device)
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Each failed check sets the state back to IDLE, writes the failure lines and returns. The
    /// checks run in order, so once one fails the later ones are skipped.
    /// </summary>
    internal void RunTheProgram()
    {
      if (!Common.CheckProject())
      {
        m_state = BuildState.IDLE;
        StudioConsole.WriteLine(eOutputStream.SysInfo, RUN_FAILED);
        StudioConsole.WriteLine(eOutputStream.SysInfo, RUN_FAILED_MORE_INFO);
        return;
      }
      string runtime = TargetManager.Runtime;

      if (!MissingRuntimeModuleLoader.CheckModuleForTargetPlatform())
      {
        m_state = BuildState.IDLE;
        StudioConsole.WriteLine(eOutputStream.SysInfo, RUN_FAILED);
        StudioConsole.WriteLine(eOutputStream.SysInfo, RUN_FAILED_MORE_INFO);
        return;
      }
      if (!Common.CheckSpineLicence("run_program", m_ide.Params) || !Common.CheckPlatformSettings(runtime))
      {
        m_state = BuildState.IDLE;
        StudioConsole.WriteLine(eOutputStream.SysInfo, RUN_FAILED);
        StudioConsole.WriteLine(eOutputStream.SysInfo, RUN_FAILED_MORE_INFO);
        return;
      }

      // In a debug run, a selected tvOS device, or an iOS device from a non-Mac host, that has no
      // IP stops the run after the prompt is shown.
      if (m_debug)
      {
        if(ShowDeviceIPDialog())
        {
          m_state = BuildState.IDLE;
          StudioConsole.WriteLine(eOutputStream.SysInfo, RUN_FAILED);
          StudioConsole.WriteLine(eOutputStream.SysInfo, RUN_FAILED_MORE_INFO);
          return;
        }
      }

      // Except on "switch" and "switch2", a debug YYC run shows a warning and runs with "VM"
      // instead. ShowDialog may return null, and then no window is added. TargetManager.Runtime is
      // unchanged, so the last-run record still stores "YYC".
      if (TargetManager.Runtime == "YYC" && m_debug && TargetManager.Platform != "switch" && TargetManager.Platform != "switch2")
      {
        ConfirmDialog d = ConfirmDialog.ShowDialog("MessageDialogCheckbox", null, "Build_NoDebugInYYC", "Dialog_Confirm", "cloud.General Settings.Confirm Dialogs.debugyycwarning");
        if (d != null)
        {
          m_ide.WindowManager.AddWindow(d);
        }
        runtime = "VM";
      }

      // Opening or clearing the output panel can move focus, so the previously active gadget is
      // saved and given focus again afterwards.
      var old_active = m_ide.WindowManager.ActiveGadget;
      if (Core.Utils.Preferences.PreferencesManager.Get<bool>("cloud.General Settings.Compiling.ShowCompileWindow"))
      {
        Command.execute("open_output_panel");
      }

      if (Core.Utils.Preferences.PreferencesManager.Get<bool>("cloud.General Settings.Compiling.ClearBeforeCompile"))
      {
        Command.execute("clear_output_panel");
      }

      m_ide.WindowManager.SetFocus(old_active);
      Common.IsDebug = m_debug;
      Common.BuildActive = eBuildType.Run;
      // Stop hooks from the previous run are cleared here; RunMac and RunLinux set them again
      // where needed.
      StopProgram.StopRemoteAction = null;
      StopProgram.MacYYCAppName = null;

      // A rerun restores the DestRandom recorded by the last full run instead of recording a new
      // snapshot.
      if (m_rerun)
      {
        Common.DestRandom = m_lastRunDestRandom;
      }
      else
      {
        // m_lastRunSuccess is reset here, so CanReRun refuses until it is set true for this run.
        m_lastRunSuccess = false;
        m_lastRunTime = DateTime.Now;
        m_lastRunDebug = m_debug;
        m_lastRunDestRandom = Common.DestRandom;
        m_lastRunPlatform = TargetManager.Platform;
        m_lastRunRuntime = TargetManager.Runtime;
        m_lastRunDevice = TargetManager.Device;
        // We want these directories to exist even after purges.
        FileSystem.CreateDirectory(Common.DestFolder(runtime), null, null).wait();
        Command.execute("run_start", Common.DestFolder(runtime), m_debug);

        Common.EnsureFontsGenerated();
      }

      // The "Test" platform runs as whichever platform TargetManager.TestPlatform_Actual names.
      string platform = TargetManager.Platform;
      if (TargetManager.Platform == "Test")
      {
        platform = TargetManager.TestPlatform_Actual;
      }

      switch (platform)
      {
        case "android":
          RunAndroid(runtime);
          break;
        case "HTML5":
          RunHTML5(runtime);
          break;
        case "Mac":
          RunMac(runtime);
          break;
        case "Linux":
          RunLinux(runtime);
          break;
        case "ios":
          RunIOS(runtime);
          break;
        case "tvos":
          RunTVOS(runtime);
          break;
        case "ps4":
          RunPS4(runtime);
          break;
        case "ps5":
          RunPS5(runtime);
          break;
        case "reddit":
          RunReddit(runtime);
          break;
        case "operagx":
          RunOperaGX(runtime);
          break;
        case "switch":
          RunSwitch(runtime);
          break;
        case "switch2":
          RunSwitch2(runtime);
          break;
        case "wasm":
          RunWASM(runtime);
          break;
        case "Windows":
          RunWindows(runtime);
          break;
        case "xboxseriesxs":
          RunXboxSeriesXS(runtime);
          break;
        // An unrecognised platform starts nothing, and BuildActive and the state are reset so a
        // later request can run.
        default:
          Common.BuildActive = eBuildType.Nothing;
          m_state = BuildState.IDLE;
          break;
      }
    }

    /// <summary>
    /// Applies to "tvos" on any host and to "ios" on a non-Mac host. The selected device's entry is
    /// looked up in the device manager's saved data. A device without a "deviceIP" value gets the
    /// prompt and the method returns true, which stops the run; a device not found returns false.
    /// </summary>
    public static bool ShowDeviceIPDialog()
    {
      if(TargetManager.Platform == "tvos" || (TargetManager.Platform == "ios" && Platform.OSType != global::Core.CoreOS.OSType.Mac))
      {
        var platform = (TargetManager.Platform == "tvos") ? "tvos" : "ios"; 
        var d = DeviceManager.GetPlatformDeviceManager(platform).Save(); 
        var device = (d.ContainsKey(TargetManager.Device)) ? d[TargetManager.Device] as Dictionary<string, object> : null;

        if(device != null)
        {
          var ip = (device.ContainsKey("deviceIP")) ? device["deviceIP"] as string : null;

          if(string.IsNullOrEmpty(ip))
          {
            if(ms_dialog != null)
            {
              ms_dialog.Close(eWindowCloseReason.Code);
            }

            // OK opens the device editor for the current platform; any other result only closes
            // the prompt.
            ms_dialog = ConfirmDialog.ShowDialog("MessageDialog", (ConfirmDialog.eResult _result) => {
              if (_result == ConfirmDialog.eResult.OK)
              {
                DeviceEditor.EditDevices(TargetManager.Platform, false);
              }
            }, "Debugger_IPDialog_Message", "Debugger_IPDialog_Title", null);

            ms_dialog.OnDestroyed.DoEveryTime((GUIBase _g) => { ms_dialog = null; });
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// A null target platform deactivates the module at once. Otherwise the first parameter sets
    /// the debug or rerun flag, "RestartDebugger" is executed with the debug flag, and the shared
    /// state decides whether to run, prompt or drop the request.
    /// </summary>
    public void Initialise(ModulePackage _ide)
    {
      if (TargetManager.Platform == null)
      {
        PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
        return;
      }

      m_ide = _ide;

      m_debug = false;
      m_rerun = false;

      if (m_ide.Params != null && m_ide.Params.Length > 0 && m_ide.Params[0] is string)
      {
        if ("debug" == m_ide.Params[0] as string)
        {
          m_debug = true;
        }
        if ("rerun" == m_ide.Params[0] as string)
        {
          m_rerun = true;
        }
      }

      // The command result is cast to bool, and a true result deactivates this module instance.
      object obj = Command.execute("RestartDebugger", m_debug); // it should be a bool
      if (obj != null && ((bool)obj))
      {
        PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
      }


      switch (m_state)
      {
        // Starts only when no other build is active. RequiresSubst is cleared and the state set to
        // RUNNING before RunTheProgram is called.
        case BuildState.IDLE:
          if (Common.BuildActive == eBuildType.Nothing)
          {
            Common.RequiresSubst = false;
            m_state = BuildState.RUNNING;
            RunTheProgram();
          }
          break;
        // A second request during a run asks whether to stop first, and StopBeforeRun receives the
        // answer. ShowDialog can return null, and then no window is added.
        case BuildState.RUNNING:
          {
            m_state = BuildState.DIALOG_BOX;

            m_stopFirstDialog = ConfirmDialog.ShowDialog("OKCancelDialog", new ConfirmDialog.ConfirmDialogResult(StopBeforeRun), "Build_StopBeforeRun", "Dialog_Confirm", "cloud.General Settings.Confirm Dialogs.stopbeforerun");
            if (m_stopFirstDialog != null)
            {
              m_ide.WindowManager.AddWindow(m_stopFirstDialog);
            }
          }
          break;
        // While a restart is stopping the old run, a new request starts at once if no build is
        // active any more.
        case BuildState.RESTARTING_STOPPING:
          {
            if (Common.BuildActive == eBuildType.Nothing)
            {
              m_state = BuildState.RUNNING;
              RunTheProgram();
            }
            break;
          }
        // Requests arriving in DIALOG_BOX, RESTARTING or RESTARTING_DO_RESTART are dropped and
        // this instance deactivated, so only the pending restart goes ahead.
        default:
          PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
          break;
      }
    }

    /// <summary>
    /// Driven by the "ide_tick" hook, so the stop and the restarting "run_program" are issued from
    /// the tick rather than from the dialog or build callbacks.
    /// </summary>
    [PluginFunction("run_command_tick", "ide_tick", "Tick the run command so we can avoid triggering a new build off the main thread", "command")]
    public void Tick()
    {
      switch (m_state)
      {
        // "stop_program" is executed once, because the state moves on at once. Later ticks then
        // wait for RunComplete or the remote stop callback to set RESTARTING_DO_RESTART.
        case BuildState.RESTARTING:
          Command.execute("stop_program");
          m_state = BuildState.RESTARTING_STOPPING;
          break;
        case BuildState.RESTARTING_DO_RESTART:
          if (!isRemoteMacStopping)
          {
            // The saved parameters are read before deactivation, and the state is set to IDLE
            // before "run_program" executes, so the new request takes the IDLE branch of
            // Initialise.
            var call_params = m_runAfterStopParams;
            PluginManager.ResourceEditorManager.DeactivateModule(typeof(RunProgram), this);
            m_state = BuildState.IDLE;
            Command.execute("run_program", call_params);
          }
          break;
      }
    }

    /// <summary>
    /// OK sets RESTARTING and saves this request's parameters for Tick. Any other answer puts the
    /// state back to RUNNING, leaves the current run going and deactivates this instance.
    /// </summary>
    public void StopBeforeRun(ConfirmDialog.eResult _result)
    {
      if (_result == ConfirmDialog.eResult.OK)
      {
        m_state = BuildState.RESTARTING;

        m_runAfterStopParams = m_ide.Params;
      }
      else
      {
        m_state = BuildState.RUNNING;
        PluginManager.ResourceEditorManager.DeactivateModule(typeof(RunProgram), this);
      }
   }

   #region IDisposable Members

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!this.disposed)
        {
            this.disposed = true;
        }
    }

    ~RunProgram() 
    {
        Dispose(false);
    } 

#endregion

    /// <summary>
    /// Same shape as RunHTML5, with its own options type and preferences writer.
    /// </summary>
    internal void RunSwitch2(string runtime)
    {
      IDE.SaveProjectIncremental((_success, _serialiseException) =>
      {
        if (!_success) return;


        var platformOptions = Common.GetPlatformOptions<GMSwitch2Options>();
        if(platformOptions == null)
        {
          PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
          Common.BuildActive = eBuildType.Nothing;
          return;
        }

        Common.WriteMacros();
        Preferences.WriteSwitch2Preferences();
        Common.WriteTargetOptions(runtime);

        Dictionary<string, string> e = Common.CreateDefaultEnvironment(runtime);
        e["verbose"] = Common.Verbose;
        e["compile_output_file_name"] = Common.ToLiteral(Core.Utils.FileAPIPath.Combine(Common.DestFolder(runtime), Common.ProjectName + ".win"));
        e["debug"] = m_debug.ToString();
        e["rerun"] = m_rerun.ToString();

        Common.WriteToBuildFile(e, "Switch2 Run", RunComplete, true);
      });
    }

    /// <summary>
    /// Same shape as RunHTML5, with its own options type and preferences writer.
    /// </summary>
    internal void RunSwitch(string runtime)
    {
      IDE.SaveProjectIncremental((_success, _serialiseException) =>
      {
        if (!_success) return;


        var platformOptions = Common.GetPlatformOptions<GMSwitchOptions>();
        if(platformOptions == null)
        {
          PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
          Common.BuildActive = eBuildType.Nothing;
          return;
        }

        Common.WriteMacros();
        Preferences.WriteSwitchPreferences();
        Common.WriteTargetOptions(runtime);

        Dictionary<string, string> e = Common.CreateDefaultEnvironment(runtime);
        e["verbose"] = Common.Verbose;
        e["compile_output_file_name"] = Common.ToLiteral(Core.Utils.FileAPIPath.Combine(Common.DestFolder(runtime), Common.ProjectName + ".win"));
        e["debug"] = m_debug.ToString();
        e["rerun"] = m_rerun.ToString();

        Common.WriteToBuildFile(e, "Switch Run", RunComplete, true);
      });
    }

    /// <summary>
    /// Works like RunIOS, using the "tvos" device manager and writers, with no verbose key. It also
    /// watches error output through ParseOutputChannel and completes through OnRunComplete, which
    /// removes that watcher.
    /// </summary>
    internal void RunTVOS(string runtime)
    {
      IDE.SaveProjectIncremental(delegate(bool _success, Exception _serialiseException)
      {
        var platformOptions = Common.GetPlatformOptions<GMtvOSOptions>();
        if(platformOptions == null)
        {
          PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
          Common.BuildActive = eBuildType.Nothing;
          return;
        }

        Common.WriteMacros();

        Common.WritetvOSTargetOptions(runtime);
        Preferences.WritetvOSPreferences();

        Dictionary<string, string> e = Common.CreateDefaultEnvironment(runtime);
        e["compile_output_file_name"] = Common.ToLiteral(Core.Utils.FileAPIPath.Combine(Common.DestFolder(runtime), Common.ProjectName + ".win"));
        e["targetFile"] = Common.ToLiteral(" ");
        e["debug"] = m_debug.ToString();
        e["rerun"] = m_rerun.ToString();
        e["targetDevice"] = Common.ToLiteral(DeviceManager.GetPlatformDeviceManager("tvos").BuildSelectedDeviceName);
        // Same last-device handoff as the iOS run, kept in m_tvos_last_target.
        e["lastTargetDevice"] = Common.ToLiteral(m_tvos_last_target);

        StudioConsole.OnWrite.DoEveryTime(ParseOutputChannel);
        Common.WriteToBuildFile(e, "tvos Run", OnRunComplete, true);
        m_tvos_last_target = DeviceManager.GetPlatformDeviceManager("tvos").BuildSelectedDeviceName;
      });
    }

    /// <summary>
    /// Removes the console watcher before the normal completion, so each run's subscription ends
    /// with that run.
    /// </summary>
    void OnRunComplete(int _exitCode)
    {
      StudioConsole.OnWrite.Remove(ParseOutputChannel);
      RunComplete(_exitCode);
    }

    /// <summary>
    /// Ignores any output that is not on the error stream. For the exact warning phrase, it queues
    /// the warning dialog to the next window-processing pass through DoOnce.
    /// </summary>
    void ParseOutputChannel(eOutputType _type, eOutputStream _stream, Guid _key, object _text)
    {
      if ((_stream & eOutputStream.Error) == 0)
      {
        return; // only bother looking through the error output channel, results get captured by the debugger
      }

      string error_msg = (string)_text;
      if (error_msg == tvOS_WARNING_PHRASE)
      {
        // The dialog is created and focused inside the OnProcess callback rather than in the
        // console handler itself.
        WindowManager.OnProcess.DoOnce(delegate(TimeSpan _dt)
        {
          if (FileSystemWarningDialog == null)
          {
            FileSystemWarningDialog = ConfirmDialog.ShowDialog("MessageDialog", null, "tvos_file_warning", "Dialog_Warning", "machine.Platform Settings.tvOS.tvOSFileSystemWarning", true);
            // ShowDialog returns null when the warning is switched off by its preference key, so
            // no destroy handler or focus is set then.
            if (FileSystemWarningDialog != null)
            { // If it's null that's because they turned off the warnings
              FileSystemWarningDialog.OnDestroyed.DoEveryTime(delegate(GUIBase _g) { FileSystemWarningDialog = null; });
            }
          }
          if (FileSystemWarningDialog != null)
            m_ide.WindowManager.SetFocus(FileSystemWarningDialog, true, false, false);
        });
      }
    }

    /// <summary>
    /// Here debug comes straight from the first module parameter, and no rerun key is passed.
    /// </summary>
    internal void RunWASM(string runtime)
    {
      IDE.SaveProjectIncremental((_success, _serialiseException) =>
      {
        if (!_success) return;

        bool debug = false;

        if(m_ide.Params.Length > 0 && m_ide.Params[0] is string && "debug" == m_ide.Params[0] as string)
        {
          debug = true;
        }

        var platformOptions = Common.GetPlatformOptions<GMWasmOptions>();
        if(platformOptions == null)
        {
          PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
          Common.BuildActive = eBuildType.Nothing;
          return;
        }

        Common.WriteMacros();
        Preferences.WriteWASMPreferences();

        Common.WriteTargetOptions(runtime);

        Dictionary<string, string> e = Common.CreateDefaultEnvironment(runtime);
        e["verbose"] = Common.Verbose;
        e["compile_output_file_name"] = Common.ToLiteral(Core.Utils.FileAPIPath.Combine(Common.DestFolder(runtime), Common.ProjectName + ".win"));
        e["debug"] = debug.ToString();

        Common.WriteToBuildFile(e, "WASM Run", RunComplete, true);
      });
    }
    /// <summary>
    /// A failed save gets the same state handling as RunComplete and writes RUN_FAILED_SAVE.
    /// </summary>
    internal void RunWindows(string runtime)
    {
      IDE.SaveProjectIncremental((_success, _serialiseException) =>
      {
        if (!_success)
        {
          // A pending restart still goes ahead after a failed save, because the state moves to
          // RESTARTING_DO_RESTART for Tick.
          if (m_state == BuildState.RESTARTING_STOPPING)
          {
            m_state = BuildState.RESTARTING_DO_RESTART;
          }
          else
          {
            PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
            m_state = BuildState.IDLE;
            Common.BuildActive = eBuildType.Nothing;
          }
		      
		      if (m_stopFirstDialog != null)
          {
            m_stopFirstDialog.Close();
          }

          m_stopFirstDialog = null;
          StudioConsole.WriteLine(eOutputStream.SysInfo, RUN_FAILED_SAVE);
          return;
        }

        var platformOptions = Common.GetPlatformOptions<GMWindowsOptions>();
        if(platformOptions == null)
        {
          PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
          Common.BuildActive = eBuildType.Nothing;
          return;
        }

        Common.WriteMacros();

        Common.WriteTargetOptions(runtime);

        Preferences.WriteWindowsPreferences();
        Preferences.WriteSteamPreferences();

        if (runtime == "Cronus" || runtime == "CronusVM" || runtime == "CronusNode")
        {
          bool isDebug = (Preferences.cronus_platform_preferences.cronus_compiler_buildtype == "Debug");

          string toolchain_path = FileAPIPath.GetFullPath(Preferences.cronus_platform_preferences.cronus_toolchain_path);;
          if(Common.IsGMRTDevPath(toolchain_path))
          {
            // A dev toolchain path gains the Windows library folder, plus "NATIVE" when the host
            // is not Windows. The executable below always ends in ".exe".
            toolchain_path = FileAPIPath.Combine(toolchain_path, "libs_x86_64-pc-windows-msvc");

            if(Platform.OSType != global::Core.CoreOS.OSType.Windows)
            {
              toolchain_path = FileAPIPath.Combine(toolchain_path, "NATIVE");
            }
          }
          
          string cronus_build_folder_path = FileAPIPath.Combine(toolchain_path, isDebug ? "Debug" : "Release", "bin");
          string cronus_binaryen_path     = FileAPIPath.Combine(toolchain_path, "third_party");
          string cronus_executable_path   = FileAPIPath.Combine(cronus_build_folder_path, "gmrt" + (isDebug ? "d" : "") + ".exe");
          string cronus_cache_path = FileAPIPath.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "GameMaker", "Cache");

          List<string> args_list = new List<string>();

          args_list.Add("--launch-type=run");

          string steps;

          // With the cmake preference, the cmake build steps are used and generator arguments are
          // added. A generator with no path passes an explicit --generator-path="", while a path
          // alone passes only --generator-path. Without the preference, the steps are chosen by
          // runtime as on Linux and Mac.
          if(Preferences.cronus_platform_preferences.cronus_build_cmake)
          {
            if (runtime == "CronusVM")
            {
              steps = "Build-cmake-interpreter-windows-x64;Run-windows-x64";
            }
            else
            {
              steps = "Build-cmake-native-windows-x64;Run-windows-x64";
            }

            string generator = Preferences.cronus_platform_preferences.cronus_generator;
            string generator_path = Preferences.cronus_platform_preferences.cronus_generator_path;

            if (!string.IsNullOrEmpty(generator))
			      {
              args_list.Add("--generator=\"" + generator + "\"");
              if (!string.IsNullOrWhiteSpace(generator_path))
              {
                args_list.Add("--generator-path=\"" + generator_path + "\"");
              }
              else
              {
                args_list.Add("--generator-path=\"\"");
              }
			      }
            else if(!string.IsNullOrWhiteSpace(generator_path))
            {
              args_list.Add("--generator-path=\"" + generator_path + "\"");
            }
          }
          else if (runtime == "CronusVM")
          {
            steps = "Build-interpreter-windows-x64;Run-windows-x64";
          }
          else
          {
            steps = "Build-native-windows-x64;Run-windows-x64";
          }

          Dictionary<string, string> e = new Dictionary<string, string>
          {
            {"gmrt", cronus_executable_path},
            {"cache-dir", cronus_cache_path},
            {"generate-symbols", "True"},
            {"args", string.Join(" ", args_list.Where(s => !string.IsNullOrWhiteSpace(s)))}
          };

          Common.WriteToCronusBuildFile(e, isDebug, steps, RunComplete, true);

        }
        else
        {
          Dictionary<string, string> e = Common.CreateDefaultEnvironment(runtime);
          e["verbose"] = Common.Verbose;
          e["compile_output_file_name"] = Common.ToLiteral(Core.Utils.FileAPIPath.Combine(Common.DestFolder(runtime), Common.ProjectName + ".win"));
          e["debug"] = m_debug.ToString();
          e["rerun"] = m_rerun.ToString();
          // Passes IDE.SteamInitialised as "True" or "False".
          e["SteamIDE"] = IDE.SteamInitialised.ToString();

          // For YYC, a temporary console listener picks the runner's process name and id out of
          // error output and stores them in StopProgram.WinYYCRunnerProcess.
          if (runtime == "YYC")
          {
            bool foundPhrase = false;

            ConsoleOutput parseRunnerProcess = (_type, _stream, _key, _text) =>
            {
              if ((_stream & eOutputStream.Error) == 0 || foundPhrase)
              {
                return;
              }

              string text = _text as string;
              // The expected form is "[YYCRun]name:pid". Splitting at the last colon keeps colons
              // in the name: "[YYCRun]C:\g\Game.exe:42" gives name "C:\g\Game.exe" and pid 42. The
              // first tagged line ends the search even if it fails to parse.
              if (!string.IsNullOrEmpty(text) && text.StartsWith("[YYCRun]"))
              {
                string trimmed = text.Substring("[YYCRun]".Length);
                int index = trimmed.LastIndexOf(":");
                if (index != -1)
                {
                  string name = trimmed.Substring(0, index);
                  string pidStr = trimmed.Substring(index + 1);
                  int pid;

                  if (!string.IsNullOrEmpty(name) && int.TryParse(pidStr, out pid))
                  {
                    StopProgram.WinYYCRunnerProcess = new StopProgram.ProcessIdName(name, pid);
                  }
                }

                foundPhrase = true;
              }
            };

            StudioConsole.OnWrite.DoEveryTime(parseRunnerProcess);

            // The completion wrapper unsubscribes the listener before calling RunComplete.
            Common.WriteToBuildFile(e, "Windows Run", (int _exitCode) =>
            {
              StudioConsole.OnWrite.Remove(parseRunnerProcess);
              RunComplete(_exitCode);
            }, true);
          }
          else
          {
            Common.WriteToBuildFile(e, "Windows Run", RunComplete, true);
          }

        }
      });
    }

    /// <summary>
    /// Same shape as RunHTML5, except the default environment is created before macros, preferences
    /// and target options are written.
    /// </summary>
    internal void RunXboxSeriesXS(string runtime)
    {
      IDE.SaveProjectIncremental((_success, _serialiseException) =>
      {
        if (!_success) return;


        var platformOptions = Common.GetPlatformOptions<GMXboxSeriesXSOptions>();
        if(platformOptions == null)
        {
          PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
          Common.BuildActive = eBuildType.Nothing;
          return;
        }

        Dictionary<string, string> e = Common.CreateDefaultEnvironment(runtime);

        Common.WriteMacros();

        Preferences.WriteXboxSeriesXSPreferences();
        Common.WriteTargetOptions(runtime);
        Preferences.WriteSteamPreferences();

        e["verbose"] = Common.Verbose;
        e["compile_output_file_name"] = Common.ToLiteral(Core.Utils.FileAPIPath.Combine(Common.DestFolder(runtime), Common.ProjectName + ".win"));
        e["debug"] = m_debug.ToString();
        e["rerun"] = m_rerun.ToString();

        Common.WriteToBuildFile(e, "XboxSeriesXS Run", RunComplete, true);
      });
    }

    /// <summary>
    /// Last selected device per platform, passed as lastTargetDevice on this instance's next run;
    /// "" before the first run.
    /// </summary>
    private string m_ios_last_target = "";
    private string m_tvos_last_target = "";
  }
}
