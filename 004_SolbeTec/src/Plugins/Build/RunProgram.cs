/*
 * Saves the project, writes the macro, preference and target-option files, and launches a run
 * build for the platform selected in TargetManager, then reports success or failure to the output
 * console. Initialise is the entry point. It reads "debug" or "rerun" from the package parameters
 * and drives a static BuildState machine. An idle state starts RunTheProgram, which validates the
 * project and dispatches to one Run<Platform> method. A second run request while one is active
 * shows a stop-before-run dialog, and Tick then stops the program and reissues run_program with
 * the saved parameters. Every runner finishes through RunComplete, directly or via OnRunComplete,
 * which resets the state and prints the result line.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using CorePlugins.Attributes;
using SolbeTec.Graphics;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.FileAPI;
using SolbeTec.Resources;
using System.Collections.Generic;
using SolbeTec.Utils;
using SolbeTec.User;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;

namespace SolbeTec.Plugins.Build
{
	/// <summary>
	/// Module that performs one run request per activation. It deactivates itself through
	/// PluginManager when the run ends or cannot start. State that must outlive a single
	/// activation, such as the build state, the restart parameters and the last-run snapshot, is
	/// kept in static fields.
	/// </summary>
	[Module("Run Program", "Run the last deployed program")]
	public class RunProgram : IProvideIDE, IDisposable, IShortcutContext
	{
		/// <summary>
		/// Result lines written to the SysInfo console stream: RUN_COMPLETE on exit code 0 or a
		/// forced stop, RUN_FAILED plus RUN_FAILED_MORE_INFO otherwise, and RUN_FAILED_SAVE when
		/// the Windows runner's save fails.
		/// </summary>
		public const string RUN_FAILED = "FAILED: Run Program Complete";
		public const string RUN_FAILED_MORE_INFO = "For the details of why this build failed, please review the whole log above and also see your Compile Errors window.";
		public const string RUN_COMPLETE = "SUCCESS: Run Program Complete";
		public const string RUN_FAILED_SAVE = "FAILED: Run Program Complete - project failed to save";

		private ModulePackage m_ide;
		/// <summary>
		/// Set only in Initialise, from a first parameter equal to "debug" or "rerun" respectively.
		/// Most runners pass them on to the build as the "debug" and "rerun" environment values.
		/// </summary>
		private bool m_debug;
		private bool m_rerun;
		/// <summary>
		/// Snapshot of the last non-rerun launch, taken in RunTheProgram. Being static, it survives
		/// deactivation, so CanReRun and a later "rerun" activation can compare against it and
		/// reuse its DestRandom.
		/// </summary>
		public static bool m_lastRunDebug;
		public static int m_lastRunDestRandom;
		public static string m_lastRunPlatform;
		public static string m_lastRunRuntime;
		public static string m_lastRunDevice;
		/// <summary>
		/// The device-IP warning dialog currently open, if any. ShowDeviceIPDialog closes an old
		/// one before opening a new one, and the dialog's OnDestroyed handler sets this back to
		/// null.
		/// </summary>
		private static Window ms_dialog;
		/// <summary>
		/// Device name used by the previous iOS or tvOS run on this instance. It is passed as
		/// "lastTargetDevice" so the build can tell whether the target device changed.
		/// </summary>
		private string m_ios_last_target = "";
		private string m_tvos_last_target = "";

		// transient data
		private static bool isRemoteMacStopping = false;
		private static ConfirmDialog m_stopFirstDialog = null;                                                  // used when we are asked to restart, want the dialog to close when we do this
		private static object[] m_runAfterStopParams = null;                                                    // used to store parameters to pass to run after stop is complete
		
		/// <summary>
		/// m_lastRunSuccess is cleared when a fresh run starts and is one of the CanReRun
		/// conditions. m_lastRunTime stamps that start for the one-hour rerun window.
		/// </summary>
		public static bool m_lastRunSuccess = false;
		public static DateTime m_lastRunTime = DateTime.MinValue;

		// clobal state, so compiling continuation will work
		private enum BuildState
		{
			/// <summary>
			/// No run is in progress, and Initialise may start one if Common.BuildActive is
			/// Nothing.
			/// </summary>
			IDLE,
			RUNNING,
			/// <summary>
			/// Waiting for the user to answer the stop-before-run dialog. StopBeforeRun moves on
			/// from here.
			/// </summary>
			DIALOG_BOX,
			/// <summary>
			/// The user chose to stop and rerun. Tick sees this on the next IDE tick, switches to
			/// RESTARTING_STOPPING and issues stop_program.
			/// </summary>
			RESTARTING,
			RESTARTING_STOPPING,				// we've sent the stop, and waiting for the restart to be triggered
			RESTARTING_DO_RESTART,				// the program has stopped, and we need to move onto the running state directly
		}
		/// <summary>
		/// Static so that every activation of the module and the completion callbacks all see one
		/// shared state across deactivation and reactivation.
		/// </summary>
		private static BuildState m_state = BuildState.IDLE;

		// runner helpers -------------------------------------------------------------------------------------------------
		///<summary>
		///Run the program on Android
		///</summary>
		///<param name="runtime">The target platform's IDE runtime value</param>
		internal void RunAndroid(string runtime)
		{
			// Every runner does its work inside the save callback, so all files are written only
			// after the incremental save has finished. If the save reports failure, this runner
			// simply returns.
			IDE.SaveProjectIncremental((_success, _serialiseException) =>
			{
				if(!_success)
					return;

				// Call the command line tool to compile the target
				Common.WriteMacros();
				Preferences.WriteAndroidPreferences();
				Common.WriteAndroidTargetOptions(runtime);
				
				// GMRT runtimes go through Common.RunGMRT with a list of command-line flags and a
				// build-graph job list. Other runtimes write an environment dictionary through
				// Common.WriteToBuildFile. Both report back through RunComplete.
				if(Common.IsGMRTRuntime(runtime))
				{
					Preferences.WriteCronusPreferences();

					List<string> cronus_commands = new List<string>();
					cronus_commands.Add("--android-sdk=\"" + Preferences.cronus_platform_preferences.android_sdk_dir + "\"");
					cronus_commands.Add("--android-ndk=\"" + Preferences.cronus_platform_preferences.android_ndk_dir + "\"");
					cronus_commands.Add("--gradle=\"" + Preferences.cronus_platform_preferences.gradle_dir + "\"");
					cronus_commands.Add("--launch-type=run");
					
					// Returns the architecture name used in the job list and the triplet passed to
					// RunGMRT as the target.
					var (archname, triplet) = Common.DetectAndroidTargetArch();

					string buildGraphJobsString = Common.ConstructBuildGraphJobsList("android", runtime, true, false, true, false, archname);

					Common.RunGMRT(cronus_commands, triplet, buildGraphJobsString, RunComplete);
				}
				else
				{
					string debugcmd = string.Format("/m=android {0}", Targets.TargetMask[TargetManager.Platform]);

					// Missing Android options abort the run: the module deactivates and
					// BuildActive is reset so that another build can start.
					GMAndroidOptions Options = Common.GetPlatformOptions<GMAndroidOptions>();
					if(Options == null)
					{
						PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
						Common.BuildActive = eBuildType.Nothing;
						return;
					}

					Dictionary<string, string> environment = Common.CreateDefaultEnvironment(runtime);
					environment["verbose"] = Common.Verbose;
					// The output path is DestFolder(runtime) combined with the project name plus
					// ".droid". The other runners use ".win". ToLiteral wraps the path for the
					// build file.
					environment["compile_output_file_name"] = Common.ToLiteral(FileAPIPath.Combine(Common.DestFolder(runtime), Common.ProjectName + ".droid"));
					environment["debug"] = m_debug.ToString();
					environment["rerun"] = m_rerun.ToString();
					// Passes "TRUE" when the project contains at least one GMShader resource, and
					// "FALSE" otherwise.
					environment["useShaders"] = ProjectInfo.Current.GetResourcesByType<GMShader>().Any() ? "TRUE" : "FALSE";

					Common.WriteToBuildFile(environment, "Android Run", RunComplete);
				}
			});
		}

		///<summary>
		///Run the program with cronus
		///</summary>
		///<param name="runtime">The target platform's IDE runtime value</param>
		internal void RunCronus(string runtime)
		{
			// Unlike the other runners, this callback does not test the save result before writing
			// and launching.
			IDE.SaveProjectIncremental((_result, _serialiseException) =>
			{
				bool cronusdebug = false;
				// The debug flag is read straight from the first package parameter here, not from
				// m_debug.
				if(m_ide.Params.Length > 0)
				{
					if((m_ide.Params[0] is string) && "debug" == m_ide.Params[0] as string)
						cronusdebug = true;
				}

				Common.WriteMacros();
				Preferences.WriteCronusPreferences();
				Dictionary<string, string> environment = Common.CreateDefaultEnvironment(runtime);
				environment["debug"] = cronusdebug.ToString();

				// Watches console output for the tvOS file-system warning while this run is
				// active. OnRunComplete removes the handler again.
				StudioConsole.OnWrite.DoEveryTime(ParseOutputChannel);
				Common.WriteToBuildFile(environment, "cronus Run", OnRunComplete);
			});
		}

		///<summary>
		///Run the program on HTML5
		///</summary>
		///<param name="runtime">The target platform's IDE runtime value</param>
		internal void RunHTML5(string runtime)
		{
			IDE.SaveProjectIncremental((_result, _serialiseException) =>
			{
				if(!_result)
					return;

				// The options check happens before any file is written, so a missing options
				// object leaves nothing on disk from this run.
				if(Common.GetPlatformOptions<GMHtml5Options>() == null)
				{
					PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
					Common.BuildActive = eBuildType.Nothing;
					return;
				}

				Common.WriteMacros();
				Common.WriteTargetOptions(runtime);
				Dictionary<string, string> environment = Common.CreateDefaultEnvironment(runtime);
				environment["verbose"] = Common.Verbose;
				environment["compile_output_file_name"] = Common.ToLiteral(FileAPIPath.Combine(Common.DestFolder(runtime), Common.ProjectName + ".win"));
				environment["debug"] = m_debug.ToString();
				environment["rerun"] = m_rerun.ToString();

				Common.WriteToBuildFile(environment, "HTML5 Run", RunComplete);
			});
		}

		///<summary>
		///Run the program on iOS
		///</summary>
		///<param name="runtime">The target platform's IDE runtime value</param>
		internal void RunIOS(string runtime)
		{
			IDE.SaveProjectIncremental((_success, _serialiseException) =>
			{
				if(!_success)
					return;

				// Missing iOS options abort the run in the same way as the other runners: the
				// module deactivates and BuildActive goes back to Nothing.
				GMiOSOptions Options = Common.GetPlatformOptions<GMiOSOptions>();
				if(Options == null)
				{
					PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
					Common.BuildActive = eBuildType.Nothing;
					return;
				}

				Common.WriteMacros();
				Common.WriteiOSTargetOptions(runtime);

				if(Common.IsGMRTRuntime(runtime))
				{
					Preferences.WriteCronusPreferences();

					string                hostName;
					List<string> cronus_commands;

					// Supplies the host name and the starting flag list. On failure the run is
					// abandoned and the module deactivates.
					if(!Common.TryGetGMRTIOSTarget(true, out hostName, out cronus_commands))
					{
						PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
						Common.BuildActive = eBuildType.Nothing;
						return;
					}

					cronus_commands.Add("--ios-open-simulator=true");

					// The host name returned above serves both as the platform argument of the job
					// list and as the target passed to RunGMRT.
					string buildGraphJobsString = Common.ConstructBuildGraphJobsList(hostName, runtime, true, false, true, false, "");

					Common.RunGMRT(cronus_commands, hostName, buildGraphJobsString, RunComplete);
				}
				else
				{
					Preferences.WriteiOSPreferences();
					Dictionary<string, string> environment = Common.CreateDefaultEnvironment(runtime);
					environment["verbose"] = Common.Verbose;
					environment["compile_output_file_name"] = Common.ToLiteral(FileAPIPath.Combine(Common.DestFolder(runtime), Common.ProjectName + ".win"));
					// A single space is passed as the target file. The Mac and tvOS runners do the
					// same.
					environment["targetFile"] = Common.ToLiteral(" ");
					environment["debug"] = m_debug.ToString();
					environment["rerun"] = m_rerun.ToString();
					environment["targetDevice"] = Common.ToLiteral(DeviceManager.GetPlatformDeviceManager("ios").BuildSelectedDeviceName);
					// Pairs the currently selected device with the one from the previous run on
					// this instance.
					environment["lastTargetDevice"] = Common.ToLiteral(m_ios_last_target);
					Common.WriteToBuildFile(environment, "iOS Run", RunComplete);
				}
				// Recorded after either branch, so the next iOS run on this instance reports this
				// run's device as "lastTargetDevice".
				m_ios_last_target = DeviceManager.GetPlatformDeviceManager("ios").BuildSelectedDeviceName;
			});
		}

		///<summary>
		///Run the program on Linux
		///</summary>
		///<param name="runtime">The target platform's IDE runtime value</param>
		internal void RunLinux(string runtime)
		{
			IDE.SaveProjectIncremental((_success, _serialiseException) =>
			{
				if(!_success)
					return;

				GMLinuxOptions Options = Common.GetPlatformOptions<GMLinuxOptions>();
				if(Options == null)
				{
					PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
					Common.BuildActive = eBuildType.Nothing;
					return;
				}

				Common.WriteMacros();
				Common.WriteTargetOptions(runtime);
				Preferences.WriteSteamPreferences();
				Preferences.WriteLinuxPreferences();

				if(Common.IsGMRTRuntime(runtime))
				{
					Preferences.WriteCronusPreferences();

					List<string> cronus_commands = new List<string>();
					cronus_commands.Add("--user-email=\"" + IDE.CurrentUser.Email + "\"");
					cronus_commands.Add("--launch-type=run");
					
					string buildGraphJobsString = "";
					// On a Windows host targeting the WSL2 device, the job list gets the extra
					// "wsl" variant. Every other case builds a plain x64 Linux job list.
					if ((global::Core.CoreOS.System.Platform.OSType == global::Core.CoreOS.OSType.Windows)
						&& (TargetManager.Device == "WSL2"))
					{
						buildGraphJobsString = Common.ConstructBuildGraphJobsList("linux", runtime, true, false, true, false, "x64", "", "wsl");
					}
					else
					{
						buildGraphJobsString = Common.ConstructBuildGraphJobsList("linux", runtime, true, false, true, false, "x64");
					}

					Common.RunGMRT(cronus_commands, "x86_64-linux-gnu", buildGraphJobsString, RunComplete);
				}
				else
				{
					Dictionary<string, string> environment = Common.CreateDefaultEnvironment(runtime);
					environment["verbose"] = Common.Verbose;
					environment["compile_output_file_name"] = Common.ToLiteral(FileAPIPath.Combine(Common.DestFolder(runtime), Common.ProjectName + ".win"));
					environment["debug"] = m_debug.ToString();
					environment["rerun"] = m_rerun.ToString();
					// Stores the sanitised project name on StopProgram for it to read. For
					// example, "My Game" becomes "My_Game".
					StopProgram.MacYYCAppName = MakeValidName(MacroExpansion.Expand("${project_name}"));

					Common.WriteToBuildFile(environment, "Linux Run", RunComplete);
				}
			});
		}

		/// <summary>
		/// Builds a name in which only letters, digits and square brackets survive. Every other
		/// character becomes '_', and a leading digit gets an extra '_' in front. For example, "2D
		/// Game!" traces to "_2D_Game_". An empty input gives an empty result.
		/// </summary>
		internal string MakeValidName(string _name)
		{
			string name = "";
			for(int i = 0; i < _name.Length; ++i)
			{
				// This check adds the prefix only. The digit itself is still appended by the test
				// below, so "2" becomes "_2".
				if(i == 0 && char.IsDigit(_name[i]))
					name += "_";
				// char.IsLetterOrDigit accepts Unicode letters and digits, so non-ASCII letters
				// are kept as they are.
				if(char.IsLetterOrDigit(_name[i]) || _name[i] == '[' || _name[i] == ']')
					name += _name[i];
				else
					name += "_";
			}
			return name;
		}

		///<summary>
		///Run the program on Mac
		///</summary>
		///<param name="runtime">The target platform's IDE runtime value</param>
		internal void RunMac(string runtime)
		{
			IDE.SaveProjectIncremental((_success, _serialiseException) =>
			{
				if(!_success)
					return;

				GMMacOptions Options = Common.GetPlatformOptions<GMMacOptions>();
				if(Options == null)
				{
					PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
					Common.BuildActive = eBuildType.Nothing;
					return;
				}

				Common.WriteMacros();
				Common.WriteTargetOptions(runtime);
				Preferences.WriteMacPreferences();
				Preferences.WriteSteamPreferences();

				if(Common.IsGMRTRuntime(runtime))
				{
					Preferences.WriteCronusPreferences();

					List<string> cronus_commands = new List<string>();
					cronus_commands.Add("--user-email=\"" + IDE.CurrentUser.Email + "\"");
					cronus_commands.Add("--launch-type=run");

					// The GMRT Mac run always targets arm64, with the matching
					// "arm64-apple-darwin" triplet below.
					string buildGraphJobsString = Common.ConstructBuildGraphJobsList("macos", runtime, true, false, true, false, "arm64");

					// Completes through OnRunComplete, which removes ParseOutputChannel from the
					// console before calling RunComplete.
					Common.RunGMRT(cronus_commands, "arm64-apple-darwin", buildGraphJobsString, OnRunComplete);
				}
				else
				{
					Dictionary<string, string> environment = Common.CreateDefaultEnvironment(runtime);
					environment["targetFile"] = Common.ToLiteral(" ");
					environment["compile_output_file_name"] = Common.ToLiteral(FileAPIPath.Combine(Common.DestFolder(runtime), Common.ProjectName + ".win"));
					environment["verbose"] = Common.Verbose;
					environment["debug"] = m_debug.ToString();
					environment["rerun"] = m_rerun.ToString();

					// When the IDE is not running on a Mac, the program runs on a remote Mac.
					// Stopping it then needs its own "Mac Stop" build, so a stop action is
					// installed on StopProgram for it to invoke.
					if(global::Core.CoreOS.System.Platform.OSType != global::Core.CoreOS.OSType.Mac)
					{
						// Prepare the remote stop command for the host Mac
						StopProgram.StopRemoteAction =
							_oncomplete =>
							{
								// Set before anything else, so Tick holds back a pending restart
								// until the remote stop build reports back.
								isRemoteMacStopping = true;

								// While the IDE is exiting, no stop build is written and the
								// completion callback is never called.
								if(IDE.Exiting)
									return;

								Common.WriteMacros();
								Dictionary<string, string> stopEnvironment = Common.CreateDefaultEnvironment(runtime);
								// The stop build gets a fresh default environment and the current
								// macros, separate from the run environment captured above.
								Common.WriteToBuildFile(stopEnvironment, "Mac Stop",
									_exitCode =>
									{
										_oncomplete(_exitCode);
										isRemoteMacStopping = false;
										// During a restart, RunComplete leaves the state alone
										// while StopRemoteAction is set. The remote stop
										// completion moves it on instead, so Tick can reissue
										// run_program.
										if(m_state == BuildState.RESTARTING_STOPPING)
											m_state = BuildState.RESTARTING_DO_RESTART;
									});
							};
					}
					else
						StopProgram.MacYYCAppName = MakeValidName(MacroExpansion.Expand("${project_name}"));

					// The run build is written only after the stop action or the app name has been
					// set, so a stop during this run finds the right one.
					Common.WriteToBuildFile(environment, "Mac Run", RunComplete);
				}
			});
		}

		///<summary>
		///Run the program on browser
		///</summary>
		///<param name="runtime">The target platform's IDE runtime value</param>
		internal void RunOperaGX(string runtime)
		{
			IDE.SaveProjectIncremental((_success, _serialiseException) =>
			{
				if(!_success)
					return;

				if(Common.GetPlatformOptions<GMOperaGXOptions>() == null)
				{
					PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
					Common.BuildActive = eBuildType.Nothing;
					return;
				}

				Common.WriteMacros();
				Preferences.WriteOperaGXPreferences();
				Common.WriteTargetOptions(runtime);

				if(Common.IsGMRTRuntime(runtime))
				{
					Preferences.WriteCronusPreferences();

					List<string> cronus_commands = new List<string>();
					cronus_commands.Add("--emsdk=\"" + Preferences.cronus_platform_preferences.emsdk_dir + "\"");
					cronus_commands.Add("--launch-type=run");

					// The "CronusNode" runtime runs the wasm build under Node. Every other runtime
					// targets the browser.
					bool isNode = runtime == "CronusNode";
					string buildGraphJobsString = "";

					if(isNode)
					{
						string nodeRoot = FileAPIPath.Combine(MacroExpansion.Expand("${user_directory}"), "node");

						string nodeLocation = "";
						// Node is expected under the user directory at "node/node/node.exe" on
						// Windows and at "node/node/bin/node" on Mac and Linux.
						switch(global::Core.CoreOS.System.Platform.OSType)
						{
							case global::Core.CoreOS.OSType.Windows:
								nodeLocation = Path.Combine(nodeRoot, "node", "node.exe");
								break;
							case global::Core.CoreOS.OSType.Mac:
								nodeLocation = Path.Combine(nodeRoot, "node", "bin", "node");
								break;
							case global::Core.CoreOS.OSType.Linux:
								nodeLocation = Path.Combine(nodeRoot, "node", "bin", "node");
								break;
							default:
								Console.WriteLine("Node compilation is not supported for this platform");
								// Any other OS throws from inside the save callback, after a
								// console message, and no run is started.
								throw new PlatformNotSupportedException();
						}

						cronus_commands.Add("--node=\"" + nodeLocation + "\"");

						// The last argument selects the wasm host, "node" or "browser". The target
						// triplet is "wasm32-emscripten" either way.
						buildGraphJobsString = Common.ConstructBuildGraphJobsList("wasm32", runtime, true, false, true, false, "node");
					}
					else
					{
						buildGraphJobsString = Common.ConstructBuildGraphJobsList("wasm32", runtime, true, false, true, false, "browser");
					}

					Common.RunGMRT(cronus_commands, "wasm32-emscripten", buildGraphJobsString, RunComplete);
				}
				else
				{
					Dictionary<string, string> environment = Common.CreateDefaultEnvironment(runtime);
					environment["verbose"] = Common.Verbose;
					environment["compile_output_file_name"] = Common.ToLiteral(FileAPIPath.Combine(Common.DestFolder(runtime), Common.ProjectName + ".win"));
					environment["debug"] = m_debug.ToString();
					environment["rerun"] = m_rerun.ToString();

					Common.WriteToBuildFile(environment, "OperaGX Run", RunComplete);
				}
			});
		}

		///<summary>
		///Run the program on PS4
		///</summary>
		///<param name="runtime">The target platform's IDE runtime value</param>
		internal void RunPS4(string runtime)
		{
			IDE.SaveProjectIncremental((_success, _serialiseException) =>
			{
				if(!_success)
					return;

				GMPS4Options Options = Common.GetPlatformOptions<GMPS4Options>();
				if(Options == null)
				{
					PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
					Common.BuildActive = eBuildType.Nothing;
					return;
				}

				// PS4 has no GMRT branch and always goes through the build file.
				Common.WriteMacros();
				Preferences.WritePS4Preferences();
				Common.WriteTargetOptions(runtime);
				Dictionary<string, string> environment = Common.CreateDefaultEnvironment(runtime);
				environment["verbose"] = Common.Verbose;
				environment["compile_output_file_name"] = Common.ToLiteral(FileAPIPath.Combine(Common.DestFolder(runtime), Common.ProjectName + ".win"));
				environment["debug"] = m_debug.ToString();
				environment["rerun"] = m_rerun.ToString();

				Common.WriteToBuildFile(environment, "PS4 Run", RunComplete);
			});
		}

		///<summary>
		///Run the program on PS5
		///</summary>
		///<param name="runtime">The target platform's IDE runtime value</param>
		internal void RunPS5(string runtime)
		{
			IDE.SaveProjectIncremental((_success, _serialiseException) =>
			{
				if(!_success)
					return;

				GMPS5Options Options = Common.GetPlatformOptions<GMPS5Options>();
				if(Options == null)
				{
					PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
					Common.BuildActive = eBuildType.Nothing;
					return;
				}

				Common.WriteMacros();
				Preferences.WritePS5Preferences();
				Common.WriteTargetOptions(runtime);

				// The GMRT PS5 run passes the SDK and tools folders from the Cronus platform
				// preferences.
				if(Common.IsGMRTRuntime(runtime))
				{
					Preferences.WriteCronusPreferences();

					List<string> cronus_commands = new List<string>();
					cronus_commands.Add("--ps5-sdk=\"" + Preferences.cronus_platform_preferences.ps5_sdk_dir + "\"");
					cronus_commands.Add("--ps5-tools=\"" + Preferences.cronus_platform_preferences.ps5_tools_dir + "\"");
					cronus_commands.Add("--launch-type=run");

					string buildGraphJobsString = Common.ConstructBuildGraphJobsList("ps5", runtime, true, false, true, false, "x64");

					Common.RunGMRT(cronus_commands, "ps5-x64", buildGraphJobsString, RunComplete);
				}
				else
				{
					Dictionary<string, string> environment = Common.CreateDefaultEnvironment(runtime);
					environment["verbose"] = Common.Verbose;
					environment["compile_output_file_name"] = Common.ToLiteral(FileAPIPath.Combine(Common.DestFolder(runtime), Common.ProjectName + ".win"));
					environment["debug"] = m_debug.ToString();
					environment["rerun"] = m_rerun.ToString();

					Common.WriteToBuildFile(environment, "PS5 Run", RunComplete);
				}
			});
		}

		///<summary>
		///Run the program on Reddit
		///</summary>
		///<param name="runtime">The target platform's IDE runtime value</param>
		internal void RunReddit(string runtime)
		{
			IDE.SaveProjectIncremental((_success, _serialiseException) =>
			{
				if(!_success)
					return;

				if(Common.GetPlatformOptions<GMRedditOptions>() == null)
				{
					PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
					Common.BuildActive = eBuildType.Nothing;
					return;
				}

				Common.WriteMacros();
				Preferences.WriteRedditPreferences();
				Common.WriteTargetOptions(runtime);

				// This GMRT branch, including the Node lookup, follows RunOperaGX exactly. Only
				// the non-GMRT branch differs.
				if(Common.IsGMRTRuntime(runtime))
				{
					Preferences.WriteCronusPreferences();

					List<string> cronus_commands = new List<string>();
					cronus_commands.Add("--emsdk=\"" + Preferences.cronus_platform_preferences.emsdk_dir + "\"");
					cronus_commands.Add("--launch-type=run");

					bool isNode = runtime == "CronusNode";
					string buildGraphJobsString = "";

					if(isNode)
					{
						string nodeRoot = FileAPIPath.Combine(MacroExpansion.Expand("${user_directory}"), "node");

						string nodeLocation = "";
						switch(global::Core.CoreOS.System.Platform.OSType)
						{
							case global::Core.CoreOS.OSType.Windows:
								nodeLocation = Path.Combine(nodeRoot, "node", "node.exe");
								break;
							case global::Core.CoreOS.OSType.Mac:
								nodeLocation = Path.Combine(nodeRoot, "node", "bin", "node");
								break;
							case global::Core.CoreOS.OSType.Linux:
								nodeLocation = Path.Combine(nodeRoot, "node", "bin", "node");
								break;
							default:
								Console.WriteLine("Node compilation is not supported for this platform");
								throw new PlatformNotSupportedException();
						}

						cronus_commands.Add("--node=\"" + nodeLocation + "\"");

						buildGraphJobsString = Common.ConstructBuildGraphJobsList("wasm32", runtime, true, false, true, false, "node");
					}
					else
					{
						buildGraphJobsString = Common.ConstructBuildGraphJobsList("wasm32", runtime, true, false, true, false, "browser");
					}

					Common.RunGMRT(cronus_commands, "wasm32-emscripten", buildGraphJobsString, RunComplete);
				}
				else
				{
					Dictionary<string, string> environment = Common.CreateDefaultEnvironment(runtime);
					environment["verbose"] = Common.Verbose;
					environment["compile_output_file_name"] = Common.ToLiteral(FileAPIPath.Combine(Common.DestFolder(runtime), Common.ProjectName + ".win"));
					environment["debug"] = m_debug.ToString();
					environment["rerun"] = m_rerun.ToString();
					// The devvit project id and path come from the Reddit options and are
					// macro-expanded before they are written.
					environment["reddit_devvit_project_id"] = MacroExpansion.Expand(
						Common.GetPlatformOptions<GMRedditOptions>().option_reddit_devvit_project_id
					);
					environment["reddit_devvit_project_path"] = MacroExpansion.Expand(
						Common.GetPlatformOptions<GMRedditOptions>().option_reddit_devvit_project_path
					);

					Common.WriteToBuildFile(environment, "Reddit Run", RunComplete);
				}
			});
		}

		// Helper functions -----------------------------------------------------------------------------------------------
		public ModulePackage Package { get { return m_ide; } }

		/// <summary>
		/// Registered as the post_run_program plugin function and passed as the completion callback
		/// of every runner. It gets the process exit code.
		/// </summary>
		[PluginFunction("post_run_program", "", "When the run command has completed, call this")]
		public void RunComplete(int _exitcode)
		{
			// While a restart is stopping the old run, this completion must not deactivate the
			// module or reset the state. If no remote stop action exists, nothing else will
			// advance the restart, so this advances it to RESTARTING_DO_RESTART.
			if(m_state==BuildState.RESTARTING_STOPPING)
			{
				// if we are restarting, and we've not had a end that successfully results in the all clear to send the restart, then fail
				if(StopProgram.StopRemoteAction == null)
					m_state = BuildState.RESTARTING_DO_RESTART;
			}
			else
			{
				// else, deactivate myself here
				PluginManager.ResourceEditorManager.DeactivateModule(typeof(RunProgram), this);
				m_state = BuildState.IDLE;
				Common.BuildActive = (Common.BuildActive == eBuildType.ForceStop ? eBuildType.ForceStop : eBuildType.Nothing);
			}

			// close up the first dialog
			if(m_stopFirstDialog != null) m_stopFirstDialog.Close();
			m_stopFirstDialog = null;

			// For example, exit code 1 with BuildActive at ForceStop still prints RUN_COMPLETE,
			// while exit code 1 with no force stop prints both failure lines.
			if((_exitcode == 0) || (Common.BuildActive == eBuildType.ForceStop))
			{
				StudioConsole.WriteLine(eOutputStream.SysInfo, RUN_COMPLETE);
			}
			else
			{
				StudioConsole.WriteLine(eOutputStream.SysInfo, RUN_FAILED);
				StudioConsole.WriteLine(eOutputStream.SysInfo, RUN_FAILED_MORE_INFO);
			}
			Common.BuildActive = eBuildType.Nothing;
		}

		/// <summary>
		/// True only if the last recorded run succeeded, was not a debug run, started within the
		/// last hour, and still matches the current platform, runtime and device. For example, a VM
		/// run started 90 minutes ago returns false even if all the targets match.
		/// </summary>
		public static bool CanReRun()
		{
			// we can rerun if the last compile finished in 1 hour ago, with the same platform and runtime and debug combination
			if(m_lastRunSuccess && !m_lastRunDebug && (m_lastRunTime > DateTime.Now.AddHours(-1)) && (m_lastRunPlatform == TargetManager.Platform) && (m_lastRunRuntime == TargetManager.Runtime))
				return m_lastRunDevice == TargetManager.Device;

			return false;
		}

		/// <summary>
		/// Performs the checks that can abort a run, prepares the output folder, sets the shared
		/// build flags and then picks the platform runner. Each early exit sets the state back to
		/// IDLE and prints the two failure lines.
		/// </summary>
		internal void RunTheProgram()
		{
			if(!Common.CheckProject())
			{
				m_state = BuildState.IDLE;
				StudioConsole.WriteLine(eOutputStream.SysInfo, RUN_FAILED);
				StudioConsole.WriteLine(eOutputStream.SysInfo, RUN_FAILED_MORE_INFO);
				return;
			}

			// Starts as the selected runtime. It may be switched to "VM" below, and it is what the
			// output folder and the runner receive.
			string basedRuntime = TargetManager.Runtime;

			if(!SolbeTec.Runtime.MissingRuntimeModuleLoader.CheckModuleForTargetPlatform())
			{
				m_state = BuildState.IDLE;
				StudioConsole.WriteLine(eOutputStream.SysInfo, RUN_FAILED);
				StudioConsole.WriteLine(eOutputStream.SysInfo, RUN_FAILED_MORE_INFO);
				return;
			}

			if(!Common.CheckSpineLicence("run_program", m_ide.Params) || !Common.CheckPlatformSettings(basedRuntime))
			{
				m_state = BuildState.IDLE;
				StudioConsole.WriteLine(eOutputStream.SysInfo, RUN_FAILED);
				StudioConsole.WriteLine(eOutputStream.SysInfo, RUN_FAILED_MORE_INFO);
				return;
			}

			// ShowDeviceIPDialog opens its own dialog when it returns true, so the run is
			// abandoned and the user is pointed at the device editor.
			if(m_debug && ShowDeviceIPDialog())
			{
				// bow out here if we are doing an iphone run where debug is active and IP address is empty
				m_state = BuildState.IDLE;
				StudioConsole.WriteLine(eOutputStream.SysInfo, RUN_FAILED);
				StudioConsole.WriteLine(eOutputStream.SysInfo, RUN_FAILED_MORE_INFO);
				return;
			}

			// A debug request for YYC shows a confirmation and then runs the VM runtime instead,
			// except on switch and switch2, which keep YYC.
			if((TargetManager.Runtime == "YYC") && m_debug)
			{
				if((TargetManager.Platform != "switch") && (TargetManager.Platform != "switch2"))
				{
					ConfirmDialog yycDebug = ConfirmDialog.ShowDialog("MessageDialogCheckbox", null,
						"Build_NoDebugInYYC",
						"Dialog_Confirm",
						"cloud.General Settings.Confirm Dialogs.debugyycwarning", false);
					if(yycDebug != null) m_ide.WindowManager.AddWindow(yycDebug, false, false);
					basedRuntime = "VM";        // no point running these types of builds
				}
			}

			// Opening or clearing the output panel can move focus, so the previously active gadget
			// is captured here and refocused afterwards.
			var previousActiveGadget = m_ide.WindowManager.ActiveGadget;
			if(SolbeTec.Core.Utils.Preferences.PreferencesManager.Get<bool>("cloud.General Settings.Compiling.ShowCompileWindow", false))
			{
				Command.execute("open_output_panel");
			}

			if(SolbeTec.Core.Utils.Preferences.PreferencesManager.Get<bool>("cloud.General Settings.Compiling.ClearBeforeCompile", false))
			{
				Command.execute("clear_output_panel");
			}

			m_ide.WindowManager.SetFocus(previousActiveGadget);

			// These are set before dispatch so the runners and StopProgram see a Run build.
			// Clearing the stop action and app name drops anything a previous run left behind.
			Common.IsDebug = m_debug;
			Common.BuildActive = eBuildType.Run;
			StopProgram.StopRemoteAction = null;
			StopProgram.MacYYCAppName = null;

			// create the output folder
			if(m_rerun)
			{
				Common.DestRandom = m_lastRunDestRandom;   // reuse the old one
			}
			else
			{
				// A fresh run records its targets and DestRandom for a later rerun. A rerun skips
				// folder creation, run_start and font generation because the earlier run already
				// did them.
				m_lastRunSuccess = false;
				m_lastRunTime = DateTime.Now;
				m_lastRunDebug = m_debug;
				m_lastRunDestRandom = Common.DestRandom;
				m_lastRunPlatform = TargetManager.Platform;
				m_lastRunRuntime = TargetManager.Runtime;
				m_lastRunDevice = TargetManager.Device;
				// wait() blocks until the folder exists, so nothing that follows runs before it is
				// there.
				FileSystem.CreateDirectory(Common.DestFolder(basedRuntime)).wait();

				// Signals run_start with the output folder and the debug flag.
				Command.execute("run_start", Common.DestFolder(basedRuntime), m_debug);

				// Check if there are any unbaked fonts, and if so regenerate them
				Common.EnsureFontsGenerated();
			}

			// The "Test" platform is resolved to the real platform it stands for before dispatch.
			string basedPlatform = TargetManager.Platform;
			if("Test" == basedPlatform)
				basedPlatform = TargetManager.TestPlatform_Actual;

			// Platform names are compared case-sensitively and exactly, for example "Windows" and
			// "Mac" but "ios" and "ps5".
			if("Windows" == basedPlatform) RunWindows(basedRuntime);
			else if("HTML5" == basedPlatform) RunHTML5(basedRuntime);
			else if("Mac" == basedPlatform) RunMac(basedRuntime);
			else if("ios" == basedPlatform) RunIOS(basedRuntime);
			else if("tvos" == basedPlatform) RunTVOS(basedRuntime);
			else if("android" == basedPlatform) RunAndroid(basedRuntime);
			else if("ps4" == basedPlatform) RunPS4(basedRuntime);
			else if("ps5" == basedPlatform) RunPS5(basedRuntime);
			else if("xboxseriesxs" == basedPlatform) RunXboxSeriesXS(basedRuntime);
			else if("Linux" == basedPlatform) RunLinux(basedRuntime);
			else if("switch" == basedPlatform) RunSwitch(basedRuntime);
			else if("switch2" == basedPlatform) RunSwitch2(basedRuntime);
			else if("wasm" == basedPlatform) RunWASM(basedRuntime);
			else if("operagx" == basedPlatform) RunOperaGX(basedRuntime);
			else if("reddit" == basedPlatform) RunReddit(basedRuntime);
			else
			{
				// An unrecognised platform starts nothing. It only resets BuildActive and the
				// state, and the module stays active.
				Common.BuildActive = eBuildType.Nothing;
				m_state = BuildState.IDLE;
			}
		}

		/// <summary>
		/// Returns true, and shows a dialog, when the target is tvOS or is iOS on a non-Mac host
		/// and the selected device has no "deviceIP" entry. It returns false whenever the device is
		/// not found or its saved data is not a dictionary.
		/// </summary>
		public static bool ShowDeviceIPDialog()
		{
			if(TargetManager.Platform == "tvos" || (TargetManager.Platform == "ios" && global::Core.CoreOS.System.Platform.OSType != global::Core.CoreOS.OSType.Mac))
			{
				// Save() returns the device list as nested dictionaries keyed by device name.
				Dictionary<string, object> IOSDevices = DeviceManager.GetPlatformDeviceManager((TargetManager.Platform == "tvos") ? "tvos" : "ios").Save();
				// A missing key and a non-dictionary value both give null here, and that skips the
				// check.
				Dictionary<string, object> CurrentDevice = (IOSDevices.ContainsKey(TargetManager.Device) ? IOSDevices[TargetManager.Device] : null) as Dictionary<string, object>;
				if(CurrentDevice != null)
				{
					string DeviceIP = (CurrentDevice.ContainsKey("deviceIP")) ? CurrentDevice["deviceIP"] as string : null;
					if(string.IsNullOrEmpty(DeviceIP))
					{
						// Only one IP dialog is kept open, so any earlier one is closed first.
						if(ms_dialog != null)
						{
							ms_dialog.Close(eWindowCloseReason.UserAction);
						}
						ms_dialog = ConfirmDialog.ShowDialog("MessageDialog", (_result) =>
						{
							if(_result == ConfirmDialog.eResult.OK)
							{
								DeviceEditor.EditDevices(TargetManager.Platform, false);
							}
						}, "Debugger_IPDialog_Message", "Debugger_IPDialog_Title", null, true);
						// Clears the static reference when the dialog goes away, whichever way it
						// was closed.
						ms_dialog.OnDestroyed.DoEveryTime((_g) =>
						{
							ms_dialog = null;
						});
						// OK on the dialog opens the device editor for the current platform. The
						// run itself is not retried.
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Called on each activation with the module package. It reads the run parameters and then
		/// acts on the shared BuildState, so a repeated run request behaves differently from a
		/// first one.
		/// </summary>
		public void Initialise(ModulePackage _ide)
		{
			// Without a selected platform there is nothing to run, so the module deactivates
			// before anything is stored.
			if(TargetManager.Platform == null)
			{
				PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
				return;
			}

			m_ide = _ide;

			m_debug = false;
			m_rerun = false;
			// Only the first parameter is examined, and only when it is a string. It can set at
			// most one of the two flags.
			if((m_ide.Params != null) && (m_ide.Params.Length > 0) && m_ide.Params[0] is string)
			{
				if("debug" == m_ide.Params[0] as string)
					m_debug = true;
				if("rerun" == m_ide.Params[0] as string)
					m_rerun = true;
			}

			// we are triggering the restart of the debugger from the main thread here, and the debugger will stop running.
			// that will trigger this plugin to re-run unless the debugger is disabled first. So might as well do everything
			// this plugin is supposed to do, and then re-close it - saves a trip to the other thread.

			object restartResult = Command.execute("RestartDebugger", m_debug);

			// The switch below still runs after this deactivation, so the run goes ahead as
			// described above.
			if((restartResult != null) && (bool)restartResult)
				PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);

			// IDLE starts a run. RUNNING asks whether to stop the current run first.
			// RESTARTING_STOPPING starts the rerun once the build is free. Any other state just
			// deactivates.
			switch(m_state)
			{
				case BuildState.IDLE:
					// A build that is still active, such as a compile, leaves the state IDLE and
					// starts nothing.
					if(Common.BuildActive == eBuildType.Nothing)
					{
						// process the new state
						Common.RequiresSubst = false;
						m_state = BuildState.RUNNING;
						RunTheProgram();
					}
					break;
				case BuildState.RUNNING:
					// the process is running, and we've been asked to run again - stop the first process, and rerun
					m_state = BuildState.DIALOG_BOX;
					// StopBeforeRun receives the answer. The dialog's preference key lets the user
					// suppress it, and the dialog is added to the window manager only when
					// ShowDialog returned one.
					m_stopFirstDialog = ConfirmDialog.ShowDialog("OKCancelDialog", StopBeforeRun, "Build_StopBeforeRun",
								"Dialog_Confirm", "cloud.General Settings.Confirm Dialogs.stopbeforerun", false);
					if(m_stopFirstDialog != null) _ide.WindowManager.AddWindow(m_stopFirstDialog, false, false);
					break;
				case BuildState.RESTARTING_STOPPING:
					// we only get here when the stop phase is completed, so process the restart
					if(Common.BuildActive == eBuildType.Nothing)
					{
						m_state = BuildState.RUNNING;
						RunTheProgram();
					}
					break;
				default:
					// this shouldn't really happen
					PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
					break;
			}
		}

		///<summary>
		///Tick the run command so we can avoid triggering a new build off the main thread
		///</summary>
		[PluginFunction("run_command_tick", "ide_tick", "Tick the run command so we can avoid triggering a new build off the main thread")]
		public void Tick()
		{
			// Restart steps run here on the IDE tick, not from the dialog or completion callbacks.
			if(m_state == BuildState.RESTARTING)
			{
				// The state moves on first: the stopped run's completion (post_run_program, raised on the
				// process's own thread, even while stop_program still runs) must find it stopping.
				m_state = BuildState.RESTARTING_STOPPING;
				Command.execute("stop_program");
				// regardless, this plugin will be deactivated now. We need to
				// handle the deactivation in the stop program so we can store the parameters to run it again
			}
			else if(m_state == BuildState.RESTARTING_DO_RESTART)
			{
				// let's find out if we still have a mac that is busy
				if(!isRemoteMacStopping)
				{
					// if not, grab the parameters and 
					object[] oldparams = m_runAfterStopParams;
					// Deactivating first and resetting to IDLE makes the reissued run_program pass
					// through the IDLE case of Initialise, using the parameters saved in
					// StopBeforeRun.
					PluginManager.ResourceEditorManager.DeactivateModule(typeof(RunProgram), this);
					m_state = BuildState.IDLE;
					// Runs only once the remote Mac stop has finished. Until then each tick
					// re-checks isRemoteMacStopping.
					Command.execute("run_program", oldparams);
				}
			}
		}

		/// <summary>
		/// Callback of the stop-before-run dialog. OK hands control to Tick through RESTARTING. Any
		/// other answer puts the state back to RUNNING so the existing run continues, and drops
		/// this request.
		/// </summary>
		public void StopBeforeRun(ConfirmDialog.eResult _result)
		{
			if(_result == ConfirmDialog.eResult.OK)
			{
				// we've asked to restart, so indicate that we've got a state machine up and running that means we stop everything,
				// and when it's all stopped we run again
				m_state = BuildState.RESTARTING;
				// record the exact parameters we've been run with, so we can repeat those commands at the right time
				m_runAfterStopParams = m_ide.Params;
			}
			else
			{
				// close up this plugin to force a recompile
				m_state = BuildState.RUNNING;
				// Deactivation ends this second request only. The run already in progress keeps
				// its own completion path.
				PluginManager.ResourceEditorManager.DeactivateModule(typeof(RunProgram), this);
			}
		}

		/// <summary>
		/// The standard dispose pattern. It only sets the disposed flag, because the class holds no
		/// resources to release.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private bool disposed = false;

		/// <summary>
		/// Calling this more than once has no further effect.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if(!disposed)
			{
				disposed = true;
			}
		}

		~RunProgram()
		{
			Dispose(false);
		}

		///<summary>
		///Run the program on Switch
		///</summary>
		///<param name="runtime">The target platform's IDE runtime value</param>
		internal void RunSwitch(string runtime)
		{
			// The Switch runner matches the PS5 one, with the SDK folder as the only extra flag
			// and "nx-x64" as the GMRT target.
			IDE.SaveProjectIncremental((_success, _serialiseException) =>
			{
				if(!_success)
					return;

				GMSwitchOptions Options = Common.GetPlatformOptions<GMSwitchOptions>();
				if(Options == null)
				{
					PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
					Common.BuildActive = eBuildType.Nothing;
					return;
				}

				Common.WriteMacros();
				Preferences.WriteSwitchPreferences();
				Common.WriteTargetOptions(runtime);

				if(Common.IsGMRTRuntime(runtime))
				{
					Preferences.WriteCronusPreferences();

					List<string> cronus_commands = new List<string>();
					cronus_commands.Add("--switch-sdk=\"" + Preferences.cronus_platform_preferences.switch_sdk_dir + "\"");
					cronus_commands.Add("--launch-type=run");

					string buildGraphJobsString = Common.ConstructBuildGraphJobsList("nx", runtime, true, false, true, false, "x64");

					Common.RunGMRT(cronus_commands, "nx-x64", buildGraphJobsString, RunComplete);
				}
				else
				{
					Dictionary<string, string> environment = Common.CreateDefaultEnvironment(runtime);
					environment["verbose"] = Common.Verbose;
					environment["compile_output_file_name"] = Common.ToLiteral(FileAPIPath.Combine(Common.DestFolder(runtime), Common.ProjectName + ".win"));
					environment["debug"] = m_debug.ToString();
					environment["rerun"] = m_rerun.ToString();

					Common.WriteToBuildFile(environment, "Switch Run", RunComplete);
				}
			});
		}

		///<summary>
		///Run the program on Switch2
		///</summary>
		///<param name="runtime">The target platform's IDE runtime value</param>
		internal void RunSwitch2(string runtime)
		{
			IDE.SaveProjectIncremental((_success, _serialiseException) =>
			{
				if(!_success)
					return;

				GMSwitch2Options Options = Common.GetPlatformOptions<GMSwitch2Options>();
				if(Options == null)
				{
					PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
					Common.BuildActive = eBuildType.Nothing;
					return;
				}

				Common.WriteMacros();
				Preferences.WriteSwitch2Preferences();
				Common.WriteTargetOptions(runtime);

				if(Common.IsGMRTRuntime(runtime))
				{
					Preferences.WriteCronusPreferences();

					List<string> cronus_commands = new List<string>();
					cronus_commands.Add("--switch2-sdk=\"" + Preferences.cronus_platform_preferences.switch2_sdk_dir + "\"");
					cronus_commands.Add("--launch-type=run");

					string buildGraphJobsString = Common.ConstructBuildGraphJobsList("nx2", runtime, true, false, true, false, "x64");

					Common.RunGMRT(cronus_commands, "nx2-x64", buildGraphJobsString, RunComplete);
				}
				else
				{
					Dictionary<string, string> environment = Common.CreateDefaultEnvironment(runtime);
					environment["verbose"] = Common.Verbose;
					environment["compile_output_file_name"] = Common.ToLiteral(FileAPIPath.Combine(Common.DestFolder(runtime), Common.ProjectName + ".win"));
					environment["debug"] = m_debug.ToString();
					environment["rerun"] = m_rerun.ToString();

					Common.WriteToBuildFile(environment, "Switch2 Run", RunComplete);
				}
			});
		}

		///<summary>
		///Run the program on tvOS
		///</summary>
		///<param name="runtime">The target platform's IDE runtime value</param>
		internal void RunTVOS(string runtime)
		{
			IDE.SaveProjectIncremental((_success, _serialiseException) =>
			{
				// This runner does not test the save result before checking options and writing
				// files.
				GMtvOSOptions Options = Common.GetPlatformOptions<GMtvOSOptions>();
				if(Options == null)
				{
					PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
					Common.BuildActive = eBuildType.Nothing;
					return;
				}

				Common.WriteMacros();
				Common.WritetvOSTargetOptions(runtime);
				Preferences.WritetvOSPreferences();

				if(Common.IsGMRTRuntime(runtime))
				{
					Preferences.WriteCronusPreferences();

					List<string> cronus_commands = new List<string>();
					cronus_commands.Add("--tvos-sdk=\"" + Preferences.cronus_platform_preferences.tvos_sdk_dir + "\"");
					cronus_commands.Add("--launch-type=run");

					string buildGraphJobsString = Common.ConstructBuildGraphJobsList("tvos", runtime, true, false, true, false, "arm64");

					Common.RunGMRT(cronus_commands, "tvos-arm64", buildGraphJobsString, RunComplete);
				}
				else
				{
					Dictionary<string, string> environment = Common.CreateDefaultEnvironment(runtime);
					environment["compile_output_file_name"] = Common.ToLiteral(FileAPIPath.Combine(Common.DestFolder(runtime), Common.ProjectName + ".win"));
					environment["targetFile"] = Common.ToLiteral(" ");
					environment["debug"] = m_debug.ToString();
					environment["rerun"] = m_rerun.ToString();
					environment["targetDevice"] = Common.ToLiteral(DeviceManager.GetPlatformDeviceManager("tvos").BuildSelectedDeviceName);
					environment["lastTargetDevice"] = Common.ToLiteral(m_tvos_last_target);
					// In the non-GMRT tvOS run, the console is watched for the file-system
					// warning, and completion goes through OnRunComplete so the watcher is
					// removed.
					StudioConsole.OnWrite.DoEveryTime(ParseOutputChannel);
					Common.WriteToBuildFile(environment, "tvos Run", OnRunComplete);
				}
				// Recorded after either branch for the next run's "lastTargetDevice".
				m_tvos_last_target = DeviceManager.GetPlatformDeviceManager("tvos").BuildSelectedDeviceName;
			});
		}

		/// <summary>
		/// Removes the output watcher before RunComplete prints its result lines, so those lines
		/// are not parsed.
		/// </summary>
		private void OnRunComplete(int _exitCode)
		{
			StudioConsole.OnWrite.Remove(ParseOutputChannel);
			RunComplete(_exitCode);
		}

		private ConfirmDialog FileSystemWarningDialog;
		/// <summary>
		/// The exact error-stream line that triggers the tvOS file-system warning dialog.
		/// </summary>
		private const string tvOS_WARNING_PHRASE = "NSUserDefaults warning.";
		/// <summary>
		/// Console listener used during tvOS and cronus runs. It reacts only to this exact phrase
		/// on an error stream.
		/// </summary>
		private void ParseOutputChannel(eOutputType _type, eOutputStream _stream, Guid _key, object _text)
		{
			// Ignores any output whose stream flags do not include Error.
			if((_stream & eOutputStream.Error) == 0)
				return;

			// This is an exact, whole-line match, so text around the phrase prevents a match.
			if((string)_text == tvOS_WARNING_PHRASE)
			{
				// The dialog is created and focused in the window manager's processing pass rather
				// than inside the console callback.
				WindowManager.OnProcess.DoOnce(
					(_dt) =>
					{
						// Repeated warnings reuse the open dialog. Clearing on destroy lets a
						// later warning open a new one.
						if(FileSystemWarningDialog == null)
						{
							FileSystemWarningDialog = ConfirmDialog.ShowDialog("MessageDialog", null,
									"tvos_file_warning",
									"Dialog_Warning",
									"machine.Platform Settings.tvOS.tvOSFileSystemWarning", true);

							// A dialog whose preference key is already set yields null from
							// ShowDialog. It then gets no destroy hook and no focus.
							if(FileSystemWarningDialog != null)
								FileSystemWarningDialog.OnDestroyed.DoEveryTime((_g) => FileSystemWarningDialog = null);
						}

						if(FileSystemWarningDialog != null)
							m_ide.WindowManager.SetFocus(FileSystemWarningDialog);
					});
			}
		}

		///<summary>
		///Run the program on WASM
		///</summary>
		///<param name="runtime">The target platform's IDE runtime value</param>
		internal void RunWASM(string runtime)
		{
			IDE.SaveProjectIncremental((_success, _serialiseException) =>
			{
				if(!_success)
					return;

				// The debug flag comes from the first package parameter, as in RunCronus. WASM
				// sends no "rerun" value.
				bool wasmdebug = false;
				if(m_ide.Params.Length > 0)
				{
					if((m_ide.Params[0] is string) && "debug" == m_ide.Params[0] as string)
						wasmdebug = true;
				}

				if(Common.GetPlatformOptions<GMWasmOptions>() == null)
				{
					PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
					Common.BuildActive = eBuildType.Nothing;
					return;
				}

				Common.WriteMacros();
				Preferences.WriteWASMPreferences();
				Common.WriteTargetOptions(runtime);
				Dictionary<string, string> environment = Common.CreateDefaultEnvironment(runtime);
				environment["verbose"] = Common.Verbose;
				environment["compile_output_file_name"] = Common.ToLiteral(FileAPIPath.Combine(Common.DestFolder(runtime), Common.ProjectName + ".win"));
				environment["debug"] = wasmdebug.ToString();

				Common.WriteToBuildFile(environment, "WASM Run", RunComplete);
			});
		}

		///<summary>
		///Run the program on Windows
		///</summary>
		///<param name="runtime">The target platform's IDE runtime value</param>
		internal void RunWindows(string runtime)
		{
			IDE.SaveProjectIncremental((_success, _serialiseException) =>
			{
				// Only the Windows runner handles a failed save. During a restart it still
				// advances to RESTARTING_DO_RESTART, so Tick reissues the run. Otherwise it ends
				// this run completely.
				if(!_success)
				{
					if(m_state == BuildState.RESTARTING_STOPPING)
						m_state = BuildState.RESTARTING_DO_RESTART;
					else
					{
						PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
						m_state = BuildState.IDLE;
						Common.BuildActive = eBuildType.Nothing;
					}

					// close up the first dialog
					if(m_stopFirstDialog != null) m_stopFirstDialog.Close();
					m_stopFirstDialog = null;

					// Printed in both cases, and it replaces the usual RunComplete output for this
					// failure.
					StudioConsole.WriteLine(eOutputStream.SysInfo, RUN_FAILED_SAVE);
					return;
				}

				if(Common.GetPlatformOptions<GMWindowsOptions>() == null)
				{
					PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
					Common.BuildActive = eBuildType.Nothing;
					return;
				}

				Common.WriteMacros();
				Common.WriteTargetOptions(runtime);
				Preferences.WriteWindowsPreferences();
				Preferences.WriteSteamPreferences();

				if(Common.IsGMRTRuntime(runtime))
				{
					Preferences.WriteCronusPreferences();

					List<string> cronus_commands = new List<string>();
					cronus_commands.Add("--launch-type=run");

					string buildGraphJobsString = "";

					// With CMake enabled, the job list uses the "cmake" variant and generator
					// flags may be added. For example, generator "Ninja" with a blank path adds
					// --generator="Ninja" and --generator-path="".
					if(Preferences.cronus_platform_preferences.cronus_build_cmake)
					{
						buildGraphJobsString = Common.ConstructBuildGraphJobsList("windows", runtime, true, false, true, false, "x64", "cmake");

						var generator = Preferences.cronus_platform_preferences.cronus_generator;
						var generator_path = Preferences.cronus_platform_preferences.cronus_generator_path;

						// The generator is tested with IsNullOrEmpty and the path with
						// IsNullOrWhiteSpace, so a path of spaces counts as no path.
						if(!string.IsNullOrEmpty(generator))
						{
							cronus_commands.Add("--generator=\"" + generator + "\"");

							if(!string.IsNullOrWhiteSpace(generator_path))
							{
								cronus_commands.Add("--generator-path=\"" + generator_path + "\"");
							}
							else
							{
								// Empty string indicates there is no generator path
								cronus_commands.Add("--generator-path=\"\"");
							}
						}
						else if(!string.IsNullOrWhiteSpace(generator_path))
						{
							// A path without a generator is passed on its own. When both are
							// empty, no generator flag is added.
							cronus_commands.Add("--generator-path=\"" + generator_path + "\"");
						}
					}
					else
					{
						buildGraphJobsString = Common.ConstructBuildGraphJobsList("windows", runtime, true, false, true, false, "x64");
					}

					Common.RunGMRT(cronus_commands, "x86_64-pc-windows-msvc", buildGraphJobsString, RunComplete);
				}
				else
				{
					Dictionary<string, string> environment = Common.CreateDefaultEnvironment(runtime);
					environment["verbose"] = Common.Verbose;
					environment["compile_output_file_name"] = Common.ToLiteral(FileAPIPath.Combine(Common.DestFolder(runtime), Common.ProjectName + ".win"));
					environment["debug"] = m_debug.ToString();
					environment["rerun"] = m_rerun.ToString();
					// Tells the build whether Steam was initialised in the IDE, as "True" or
					// "False".
					environment["SteamIDE"] = IDE.SteamInitialised.ToString();

					// For YYC, the runner's name and process id are read from console output so
					// StopProgram can find the process.
					if(runtime == "YYC")
					{
						// we need to get the process id stuff, so we can kill the process if we need to
						// this is annoying: we don't know this until the game actually runs. No problem, that's what the OnWrite handler is for
						bool foundPhrase = false;
						ConsoleOutput findRunnerProcess = null;
						findRunnerProcess = (_type, _stream, _key, _text) =>
						{
							// Only error-stream text is examined, and nothing after the first
							// "[YYCRun]" line.
							if((_stream & eOutputStream.Error) == 0 || foundPhrase) return;

							string text = _text as string;
							if(!string.IsNullOrEmpty(text))
							{
								if(text.StartsWith("[YYCRun]"))
								{
									// we've found the broadcast prefix: decode the message
									string message = text.Substring("[YYCRun]".Length);
									// message is name:id
									int splitter = message.LastIndexOf(":");
									// Splits at the last colon, so a name that contains colons is
									// kept whole. For example, "[YYCRun]C:\game.exe:1234" gives
									// the name "C:\game.exe" and the pid 1234.
									if(splitter != -1)
									{
										string name = message.Substring(0, splitter);
										string idString = message.Substring(splitter + 1);
										if(!string.IsNullOrEmpty(name) && int.TryParse(idString, out int pid))
										{
											StopProgram.WinYYCRunnerProcess = new StopProgram.ProcessIdName(name, pid);
										}
									}
									// Set even if the message could not be parsed, so only the
									// first "[YYCRun]" line is ever used.
									foundPhrase = true;     // we only need to do this once
								}
							}
						};
						// The listener is attached before the build is written, so the
						// announcement cannot arrive before anything is listening.
						StudioConsole.OnWrite.DoEveryTime(findRunnerProcess);
						Common.WriteToBuildFile(environment, "Windows Run", (_exitCode) =>
						{
							// Detached before RunComplete, so the result lines are not scanned.
							StudioConsole.OnWrite.Remove(findRunnerProcess);
							RunComplete(_exitCode);
						});
					}
					else
					{
						Common.WriteToBuildFile(environment, "Windows Run", RunComplete);
					}
				}
			});
		}

		///<summary>
		///Run the program on XboxSeriesXS
		///</summary>
		///<param name="runtime">The target platform's IDE runtime value</param>
		internal void RunXboxSeriesXS(string runtime)
		{
			IDE.SaveProjectIncremental((_success, _serialiseException) =>
			{
				if(!_success)
					return;

				if(Common.GetPlatformOptions<GMXboxSeriesXSOptions>() == null)
				{
					PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
					Common.BuildActive = eBuildType.Nothing;
					return;
				}

				// Here the environment is created before the macro and preference files are
				// written, and it is used only in the non-GMRT branch.
				Dictionary<string, string> environment = Common.CreateDefaultEnvironment(runtime);
				Common.WriteMacros();
				Preferences.WriteXboxSeriesXSPreferences();
				Common.WriteTargetOptions(runtime);
				Preferences.WriteSteamPreferences();

				if(Common.IsGMRTRuntime(runtime))
				{
					Preferences.WriteCronusPreferences();

					List<string> cronus_commands = new List<string>();
					// The GMRT Xbox run passes the GDK SDK and tools folders, with "gxdk" as both
					// the job platform and the target.
					cronus_commands.Add("--gxdk=\"" + Preferences.cronus_platform_preferences.xboxseriesxs_sdk_dir + "\"");
					cronus_commands.Add("--gxdk-tools=\"" + Preferences.cronus_platform_preferences.xboxseriesxs_tools_dir + "\"");
					cronus_commands.Add("--launch-type=run");

					string buildGraphJobsString = Common.ConstructBuildGraphJobsList("gxdk", runtime, true, false, true, false, "x64");

					Common.RunGMRT(cronus_commands, "gxdk", buildGraphJobsString, RunComplete);
				}
				else
				{
					environment["verbose"] = Common.Verbose;
					environment["compile_output_file_name"] = Common.ToLiteral(FileAPIPath.Combine(Common.DestFolder(runtime), Common.ProjectName + ".win"));
					environment["debug"] = m_debug.ToString();
					environment["rerun"] = m_rerun.ToString();

					Common.WriteToBuildFile(environment, "XboxSeriesXS Run", RunComplete);
				}
			});
		}
	}
}
