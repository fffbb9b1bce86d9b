/*
 * Stops whatever the last run launched and then ends its own module. Initialise is the entry
 * point: for the "operagx" platform it first pops every recorded MQTT start and publishes stop
 * messages. It then either runs a one-shot StopRemoteAction and waits for that action's callback,
 * or kills known runner processes on the host OS and calls StopComplete, which deactivates the
 * module and resets Common.BuildActive to Nothing. The per-target Stop* methods save the project,
 * write target settings and pass a build file or GMRT run to Common with Stop as the completion
 * callback. A separate selector picks how a finished build path is shown in a file browser.
 */
using System;
using System.Diagnostics;
using System.IO;
using SolbeTec.Core.Utils;
using SolbeTec.Plugins.Build;
using SolbeTec.Utils.Target;
using SolbeTec.Compilers;
using SolbeTec.Resources;
using SolbeTec.User;
using SolbeTec.Utils;
using CorePlugins.Attributes;
using System.Collections.Generic;
using CorePlugins;
using System.Linq;
using System.Threading.Tasks;
using SolbeTec.KeyboardShortcuts;
using MQTTnet;
using MQTTnet.Protocol;
using Core.CoreOS.System;

namespace SolbeTec.Plugins.Build
{
    /// <summary>
    /// Each stop request goes through Initialise, and every finishing path calls DeactivateModule
    /// on this instance. Instance state is limited to KillList and the dispose flag; the static
    /// fields below carry data between calls.
    /// </summary>
    [Module("Stop Program", "Stop the last run program")]
    public class StopProgram : IProvideIDE, IDisposable, IShortcutContext
    {
        /// <summary>
        /// Read only by StopMacProcesses, which adds it to that call's kill list once and then sets
        /// it to null, so a second stop does not search for it again.
        /// </summary>
        public static String MacYYCAppName;
        /// <summary>
        /// Checked on Windows after the name-based sweep, by process id and name. It is set back to
        /// null after each attempt, whether or not the kill worked.
        /// </summary>
        public static ProcessIdName WinYYCRunnerProcess;

        #region Constructor / Destructor

        /// <summary>
        /// Exact process names. On Windows they are compared with case-sensitive ordinal equality,
        /// so "Runner" and "runner" each need their own entry. On Linux each becomes a pkill
        /// pattern, and on Mac each is searched for as a substring of ps output.
        /// </summary>
        private String[] KillList =
        {
          "Mac_Runner",
          "Runner",
          "runner",
	      "WinUAPRunner",
          "GameMakerPlayer",
	      "ffmpeg",
	      "GMDebug",
	      "GMWebServer",
	      "GMAssetCompiler",
          "Igor",
          "adb",
          "gmrt",
          "gmrtdebugger"
        };

        /// <summary>
        /// Keeping the name next to the id lets StopWindowsProcesses check that a process found
        /// under the saved id still has the saved name before killing it.
        /// </summary>
        public record ProcessIdName(string ProcessName, int ProcessId);

        #endregion

        /// <summary>
        /// The pattern here repeats in each Stop* target method below: save, check options, write
        /// settings, build an environment, then write the build file with Stop as its callback.
        /// This Android variant writes macros, preferences and target options before checking the
        /// options object, while most others check first.
        /// </summary>
        internal void StopAndroid(string runtime)
        {
            // The whole stop runs inside the save callback. If the save fails, the callback
            // returns and nothing is killed; BuildActive and the active module stay as they were.
            IDE.SaveProjectIncremental((_success, _serialiseException) =>
            {
                if (!_success)
                    return;

                Common.WriteMacros();
                Preferences.WriteAndroidPreferences();
                Common.WriteAndroidTargetOptions(runtime);

                String AndroidBuildOption = string.Format("/m=android {0}", Targets.TargetMask[SolbeTec.User.TargetManager.Platform]);
                GMAndroidOptions TargetOptions = Common.GetPlatformOptions<GMAndroidOptions>();
                // With no platform options, the module is deactivated and BuildActive reset by
                // hand, the same end state as StopComplete but without killing any process.
                if (TargetOptions == null)
                {
                    PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                    Common.BuildActive = eBuildType.Nothing;
                    return;
                }
                var env = Common.CreateDefaultEnvironment(runtime);
                
                // For a project named "Demo" this sets the value to the literal form of
                // DestFolder(runtime) combined with "Demo.droid".
                env["compile_output_file_name"] = Common.ToLiteral(FileAPIPath.Combine(Common.DestFolder(runtime), Common.ProjectName + ".droid"));
                // The label names the build step. Stop is called when it completes; Stop ignores
                // the exit code, kills local processes and completes.
                Common.WriteToBuildFile(env, "Android Stop", Stop);
            });
        }

        /// <summary>
        /// The options are checked before WriteMacros here, so nothing is written when they are
        /// missing.
        /// </summary>
        internal void StopHTML5(string runtime)
        {
            IDE.SaveProjectIncremental((_success, _serialiseException) =>
            {
                if (!_success)
                    return;
                
                var platformoptions = Common.GetPlatformOptions<GMHtml5Options>();
                if (platformoptions == null)
                {
                    PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                    Common.BuildActive = eBuildType.Nothing;
                    return;
                }

                Common.WriteMacros();
                Common.WriteTargetOptions(runtime);

                var env = Common.CreateDefaultEnvironment(runtime);
                env["compile_output_file_name"] = Common.ToLiteral(FileAPIPath.Combine(Common.DestFolder(runtime), Common.ProjectName + ".win"));
                Common.WriteToBuildFile(env, "HTML5 Stop", Stop);
            });
        }

        /// <summary>
        /// iOS is the only target here with a GMRT branch; other runtimes fall through to a build
        /// file that also carries the selected device name.
        /// </summary>
        internal void StopiOS(string runtime)
        {
            IDE.SaveProjectIncremental((_success, _serialiseException) =>
            {
                if (!_success)
                    return;

                var platformoptions = Common.GetPlatformOptions<GMiOSOptions>();
                if (platformoptions == null)
                {
                    PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                    Common.BuildActive = eBuildType.Nothing;
                    return;
                }

                Common.WriteMacros();

                Common.WriteiOSTargetOptions(runtime);

                // The GMRT runtime goes through RunGMRT instead of a build file. If no iOS target
                // is found, the module is deactivated, BuildActive is reset and Stop is never called.
                if (Common.IsGMRTRuntime(runtime))
                {
                    // If no target is returned, the same manual cleanup runs as for missing
                    // options, and Stop is never reached.
                    if (!Common.TryGetGMRTIOSTarget(true, out var gmovm, out var args))
                    {
                        PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                        Common.BuildActive = eBuildType.Nothing;
                        return;
                    }

                    // The run name is "Stop-" plus the returned value, for example "Stop-abc" for
                    // "abc". Stop is again the completion callback.
                    Common.RunGMRT(args, gmovm, "Stop-" + gmovm, Stop,true);
                    return;
                }

                var env = Common.CreateDefaultEnvironment(runtime);
                
                env["compile_output_file_name"] = Common.ToLiteral(FileAPIPath.Combine(Common.DestFolder(runtime), Common.ProjectName + ".win"));
                // The device comes from the iOS device manager's currently selected device,
                // wrapped with ToLiteral like the output path.
                env["targetDevice"] = Common.ToLiteral(DeviceManager.GetPlatformDeviceManager("ios").BuildSelectedDeviceName);

                Common.WriteToBuildFile(env, "iOS Stop", Stop);
            });
        }

        /// <summary>
        /// Besides macros and target options, this target also calls WriteSteamPreferences before
        /// the environment is built.
        /// </summary>
        internal void StopLinux(string runtime)
        {
            IDE.SaveProjectIncremental((_success, _serialiseException) =>
            {
                if (!_success)
                    return;

                var platformoptions = Common.GetPlatformOptions<GMLinuxOptions>();
                if (platformoptions == null)
                {
                    PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                    Common.BuildActive = eBuildType.Nothing;
                    return;
                }

                Common.WriteMacros();
                Common.WriteTargetOptions(runtime);
                Preferences.WriteSteamPreferences();

                var env = Common.CreateDefaultEnvironment(runtime);
                env["compile_output_file_name"] = Common.ToLiteral(FileAPIPath.Combine(Common.DestFolder(runtime), Common.ProjectName + ".win"));
                Common.WriteToBuildFile(env, "Linux Stop", Stop);
            });
        }

        /// <summary>
        /// Unlike the other build-file targets, no compile_output_file_name is set; the default
        /// environment is passed unchanged.
        /// </summary>
        internal void StopMac(string runtime)
        {
            IDE.SaveProjectIncremental((_success, _serialiseException) =>
            {
                if (!_success)
                    return;

                var platformoptions = Common.GetPlatformOptions<GMMacOptions>();
                if (platformoptions == null)
                {
                    PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                    Common.BuildActive = eBuildType.Nothing;
                    return;
                }

                Common.WriteMacros();

                Common.WriteTargetOptions(runtime);

                Preferences.WriteSteamPreferences();

                Common.WriteToBuildFile(Common.CreateDefaultEnvironment(runtime), "Mac Stop", Stop);
            });
        }

        /// <summary>
        /// IDE.MqttStarts is popped until it is empty, so the most recently recorded start is
        /// handled first and every entry is consumed even when no message is sent. Each entry's key
        /// is the URL that was sent and its value is the device client. The runtime argument is not
        /// read.
        /// </summary>
        internal void StopOperaGX(string runtime)
        {
            // Applications are killed in reverse order!
            while (IDE.MqttStarts.Count > 0)
            {
                var start = IDE.MqttStarts.Pop();
                var client = start.Value;
                var url = start.Key;  // This is the URL we originally sent
                var id = client.ID;
                var topic = client.Topic;
                var capabilities = client.CapabilitiesCaps;
                
                // The stop message is sent only when the stop bit is present in the device's
                // capability flags. For example, flags without that bit give 0 after the AND, and
                // that device is only logged.
                var isStop = ((int)capabilities & (int)MQTTDevice.eCaps.stop) != 0;

                // YYGMS-6140 "MQTT 1.1" should send stop
                 if (isStop)
                {
                        // This contains the information we need to stop it
                        var payloadData = $$"""
                        { "senderId" : "{{topic}}", "url" : "{{url}}" }
                        """;

                        // Published to "<topic>/<id>/stopGame" at QoS ExactlyOnce, MQTT level 2.
                        var stopMessage = new MqttApplicationMessageBuilder()
                            .WithTopic($"{topic}/{id}/stopGame")
                            .WithPayload(payloadData)
                            .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.ExactlyOnce)
                            .Build();

                        // When the client is disconnected, the message is dropped and the entry
                        // stays popped.
                        if (IDE.MqttClient.IsConnected)
                        {
                            // Fire-and-forget: the publish is not awaited, so the loop and
                            // Initialise continue at once. The continuation runs only if the
                            // publish faults, and then logs its exception.
                            _ = IDE.MqttClient.PublishAsync(stopMessage, System.Threading.CancellationToken.None).ContinueWith(task =>
                            {
                                Log.WriteLine(eLog.Info, "StopOperaGX : Exception : {0}", task.Exception);
                            }, TaskContinuationOptions.OnlyOnFaulted);
                        }
                }

                // Logged for every popped entry, whether or not a stop message was published.
                Log.WriteLine(eLog.Info, $"MQTT - stopGame - id={id}, url={url}");
            }
        }

        /// <summary>
        /// Preferences are written between the macros and the target options for this target.
        /// </summary>
        internal void StopPS4(string runtime)
        {
            IDE.SaveProjectIncremental((_success, _serialiseException) =>
            {
                if (!_success)
                    return;

                var platformoptions = Common.GetPlatformOptions<GMPS4Options>();
                if (platformoptions == null)
                {
                    PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                    Common.BuildActive = eBuildType.Nothing;
                    return;
                }
                Common.WriteMacros();
                Preferences.WritePS4Preferences();
                Common.WriteTargetOptions(runtime);

                var env = Common.CreateDefaultEnvironment(runtime);
                env["compile_output_file_name"] = Common.ToLiteral(FileAPIPath.Combine(Common.DestFolder(runtime), Common.ProjectName + ".win"));
                Common.WriteToBuildFile(env, "PS4 Stop", Stop);
            });
        }

        internal void StopPS5(string runtime)
        {
            IDE.SaveProjectIncremental((_success, _serialiseException) =>
            {
                if (!_success)
                    return;

                var platformoptions = Common.GetPlatformOptions<GMPS5Options>();
                if (platformoptions == null)
                {
                    PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                    Common.BuildActive = eBuildType.Nothing;
                    return;
                }
                Common.WriteMacros();
                Preferences.WritePS5Preferences();
                Common.WriteTargetOptions(runtime);

                var env = Common.CreateDefaultEnvironment(runtime);
                env["compile_output_file_name"] = Common.ToLiteral(FileAPIPath.Combine(Common.DestFolder(runtime), Common.ProjectName + ".win"));
                Common.WriteToBuildFile(env, "PS5 Stop", Stop);
            });
        }

        /// <summary>
        /// Mirrors StopOperaGX step for step, including draining the same shared MqttStarts stack.
        /// Only the log tag differs.
        /// </summary>
        internal void StopReddit(string runtime)
        {
            // Applications are killed in reverse order!
            while (IDE.MqttStarts.Count > 0)
            {
                var start = IDE.MqttStarts.Pop();
                var client = start.Value;
                var url = start.Key;  // This is the URL we originally sent
                var id = client.ID;
                var topic = client.Topic; 
                var capabilities = client.CapabilitiesCaps;

                var isStop = ((int)capabilities & (int)MQTTDevice.eCaps.stop) != 0;

                // YYGMS-6140 "MQTT 1.1" should send stop
                 if (isStop)
                {
                        // This contains the information we need to stop it
                        var payloadData = $$"""
                        { "senderId" : "{{topic}}", "url" : "{{url}}" }
                        """;

                        var stopMessage = new MqttApplicationMessageBuilder()
                            .WithTopic($"{topic}/{id}/stopGame")
                            .WithPayload(payloadData)
                            .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.ExactlyOnce)
                            .Build();

                        if (IDE.MqttClient.IsConnected)
                        {
                            _ = IDE.MqttClient.PublishAsync(stopMessage, System.Threading.CancellationToken.None).ContinueWith(task =>
                            {
                                Log.WriteLine(eLog.Info, "StopReddit : Exception : {0}", task.Exception);
                            }, TaskContinuationOptions.OnlyOnFaulted);
                        }
                }

                Log.WriteLine(eLog.Info, $"MQTT - stopGame - id={id}, url={url}");
            }
        }
        
        /// <summary>
        /// One-shot hook. When it is set and no stop is already running, Initialise invokes it with
        /// a callback that calls StopComplete, then clears it to null.
        /// </summary>
        public static Action<CmdProcess.OnCmdCompletion> StopRemoteAction { get; set; }

        public ModulePackage Package { get; private set; }

        /// <summary>
        /// The "operagx" MQTT stop runs before the BuildActive check, so it happens even when a
        /// stop is already in progress.
        /// </summary>
        public void Initialise(ModulePackage _ide)
        {
            Package = _ide;

            var platform = SolbeTec.User.TargetManager.Platform;
            var runtime = SolbeTec.User.TargetManager.Runtime;

            if ("operagx" == platform)
                StopOperaGX(runtime);

            // A repeated request while already Stopping skips all killing. It only deactivates
            // this module instance and leaves BuildActive as Stopping.
            if (Common.BuildActive != eBuildType.Stopping)
            {
                if (StopRemoteAction != null)
                {
                    // Local processes are killed before the remote action starts, and BuildActive
                    // is set to Stopping so a second request takes the else branch while the
                    // remote stop is still running.
                    StopProcesses();
                    Common.BuildActive = eBuildType.Stopping;
                    StudioConsole.WriteLine("---------- STOPPING REMOTE ----------");
                    StopRemoteAction(_ => StopComplete());
                    // Cleared after the call, so a later stop falls back to the local path unless
                    // the action is set again.
                    StopRemoteAction = null;
                    return; // we DON'T do the StopComplete here, since we are waiting for the "Stop" callback
                }

                StopProcesses();

                // only change the status if we are in the middle of something else
                if (Common.BuildActive != eBuildType.Nothing)
                {
                    Common.BuildActive = eBuildType.Stopping;
                    StudioConsole.WriteLine("---------- STOPPING ----------");
                }
                // StopComplete resets BuildActive to Nothing straight away, so on this path
                // Stopping lasts only for the banner.
                StopComplete();
            }
            else
            {
                // something has gone wrong (used to be because the process ended in a certain way) 
                // so we need to clean up the module here. So deactivate the module manually
                PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
            }
        }

        /// <summary>
        /// Completion callback for the build-file and GMRT stops. The exit code is ignored: local
        /// processes are killed and the module is completed whatever the result.
        /// </summary>
        private void Stop(int _exitCode)
        {
            StopProcesses();
            StopComplete();
        }

        /// <summary>
        /// Chosen by host OS, not by target platform. Any other OS type kills nothing, and the
        /// callers still complete.
        /// </summary>
        private void StopProcesses()
        {
            if (Platform.OSType == global::Core.CoreOS.OSType.Windows)
            {
                StopWindowsProcesses();
            }
            else if (Platform.OSType == global::Core.CoreOS.OSType.Mac)
            {
                StopMacProcesses();
            }
            else if (Platform.OSType == global::Core.CoreOS.OSType.Linux)
            {
                StopLinuxProcesses();
            }
        }

        /// <summary>
        /// Every completing path ends here, leaving BuildActive at Nothing so a new build or stop
        /// can start.
        /// </summary>
        private void StopComplete()
        {
            // deactivate this module when done
            PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
            Common.BuildActive = eBuildType.Nothing;
        }

        #region Process Termination

        /// <summary>
        /// Kill(true) ends the whole process tree. GetProcessById throws if the id is no longer
        /// running; the caller catches that and logs it.
        /// </summary>
        private static void KillProcessAndChildren(int pid)
        {
            Process proc = Process.GetProcessById(pid);
            proc.Kill(true);
        }

        //Windows
        private void StopWindowsProcesses()
        {
            // Walks every process on the machine. Reading ProcessName can throw for one that exits
            // mid-walk; such processes are skipped.
            foreach (Process p in Process.GetProcesses())
            {
                string ProcName = string.Empty;
                try
                {
                    ProcName = p.ProcessName;
                }
                catch (InvalidOperationException)
                {
                    // The process specified by the processId and machineName parameters is not running. The process may have already exited.
                    continue;
                }

                // Exact, case-sensitive match against KillList; blank names are skipped before the
                // lookup.
                if (!String.IsNullOrWhiteSpace(ProcName) && KillList.Contains(ProcName))
                {
                    try
                    {
                        // Only when the target platform string is exactly "HTML5" is Igor killed
                        // alone, leaving its child processes running; every other match loses its
                        // whole tree.
                        if (ProcName == "Igor" && "HTML5" == SolbeTec.User.TargetManager.Platform)
                        {
                            p.Kill(false);
                        }
                        else
                        {
                         KillProcessAndChildren(p.Id);
                        }
                    }
                    catch (Exception)
                    {
                        // Any kill failure is logged at debug level and the walk moves on to the
                        // next process.
                        Log.WriteLine(eLog.Debug, "Error: Kill process was not able to kill '{0}'", ProcName);
                    }
                }
            }
            // However a YYC zip package could run in some other directory, so also check for that
            {
                if (WinYYCRunnerProcess != null)
                {
                    try
                    {
                        // The name check stops a different program that received the same id from
                        // being killed. Only that process is killed, not its children.
                        var process = Process.GetProcessById(WinYYCRunnerProcess.ProcessId);
                        if (process != null && process.ProcessName == WinYYCRunnerProcess.ProcessName)
                            process.Kill();
                    }
                    catch (Exception)
                    {
                        Log.WriteLine(eLog.Debug, "Error: Kill process was not able to kill '{0}:{1}'", WinYYCRunnerProcess.ProcessId, WinYYCRunnerProcess.ProcessName);
                    }
                    // Cleared even after a failed kill, so the record is tried only once.
                    WinYYCRunnerProcess = null;
                }
            }
        }

        //Linux
        private void StopLinuxProcesses()
        {
            // pkill with -f and -x requires the regex "^name" to match the whole command line.
            // Each name is run as its own pkill.
            foreach (string appName in KillList.ToList())
            {
                var proc = new Process();
                proc.StartInfo.FileName = "pkill";
                proc.StartInfo.Arguments = "-x -f ^" + appName;
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.CreateNoWindow = true;
                try
                {
                    proc.Start();
                    // Each pkill is awaited, so the names are handled one at a time. A failure to
                    // start pkill is caught and logged; pkill's exit code is not checked, so "no
                    // match" passes silently.
                    proc.WaitForExit();
                }
                catch (Exception ex)
                {
                    Log.WriteLine(eLog.Debug, "Failed to stop process '" + appName + "': " + ex.Message);
                }
                // Runs after the catch as well, so the Process object is released whether or not
                // Start succeeded.
                proc.Close();
                proc.Dispose();
            }
        }

        //Mac
        private void StopMacProcesses()
        {
            // A copy, so adding MacYYCAppName never changes KillList.
            List<string> ApplicationsToKill = KillList.ToList();

            if (StopProgram.MacYYCAppName != null)
            {
                ApplicationsToKill.Add(StopProgram.MacYYCAppName);
                StopProgram.MacYYCAppName = null; // Clear for re-stops
            }

            foreach (string applicationPath in ApplicationsToKill)
            {
                // The escaped form appears only in the log line below; matching uses
                // applicationPath unchanged.
                var appName = applicationPath.Replace("'", "\\'").Replace(" ", "\\ ");

                // Replicate full process name since it doesn't match the parent directory
                var procName = applicationPath;
                // Truncated to 15 characters for the ProcessName comparison below.
                // "GameMakerPlayer" is exactly 15 and stays as it is, while an 18-character app
                // name such as "MyVeryLongGameName" becomes "MyVeryLongGameN".
                if (Platform.OSType == global::Core.CoreOS.OSType.Mac)
                    procName = new String(procName.Take(15).ToArray());

                Log.WriteLine(eLog.Info, "Searching for processes named '" + appName + "'");

                // ps lists every process (-e), with no width limit (-ww), as "pid args" per line,
                // so full command lines with paths can be searched.
                var proc = new Process()
                {
                    StartInfo =
                    {
                        FileName = "/bin/ps",
                        Arguments = "-ww -eo pid,args",
                        RedirectStandardOutput = true,
                        UseShellExecute = false,
                        CreateNoWindow = true
                    }
                };
                proc.Start();

                // Output is read to the end before WaitForExit, so ps cannot block on a full pipe.
                string processesOutput = proc.StandardOutput.ReadToEnd();
                proc.WaitForExit();
                proc.Close();
                proc.Dispose();

                using (StringReader reader = new StringReader(processesOutput))
                {
                    string line = string.Empty;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Substring test on the whole line, so "adb" also matches lines such as
                        // "/x/adbtool"; the exact name check below narrows it.
                        if (!line.Contains(applicationPath))
                            continue;

                        // Having to do this manually since 'Process.GetProcesses()' sometimes can't see certain processes
                        try
                        {
                            // Leading digits after Trim form the pid. For example, "  412
                            // /usr/bin/adb" gives "412"; a line with no leading digits gives ""
                            // and Int32.Parse throws, which is caught.
                            string PID = new string((line.Trim().TakeWhile(c => char.IsDigit(c))).ToArray());

                            Process parentProcess = Process.GetProcessById(Int32.Parse(PID));

                            if (parentProcess != null && !parentProcess.HasExited)
                            {
                                Log.WriteLine(eLog.Info, "Checking processes named '" + parentProcess.ProcessName + "'");
                                // Only exact matches on the truncated name are killed; other
                                // processes whose command line merely contains the string are left
                                // alone.
                                if (parentProcess.ProcessName == procName)
                                {
                                    Log.WriteLine(eLog.Info, "Attempting to kill process named '" + parentProcess.ProcessName + "'");
                                    KillMacProcessTree(parentProcess, PID);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Both parse failures and processes that vanished between ps and
                            // GetProcessById end up here and are written to the console.
                            Console.WriteLine("Failed to parse process '" + line + "' " + ex.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first: pgrep -P lists the direct children, each child's own tree is killed by
        /// recursion, and the given process is killed last. For a chain 100→101→102, the kills run
        /// in the order 102, 101, 100.
        /// </summary>
        private void KillMacProcessTree(Process process, string pid)
        {
            Log.WriteLine(eLog.Info, "Killing process tree for process '" + process.ProcessName + ", " + pid + "'");
            var proc = new Process()
            {
                StartInfo =
                {
                    FileName = "/bin/bash",
                    Arguments = " -c 'pgrep -P " + pid + "'",
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                }
            };
            proc.Start();

            string getChildrenProcessesOutput = proc.StandardOutput.ReadToEnd();
            proc.WaitForExit();
            proc.Close();
            proc.Dispose();

            using (StringReader reader = new StringReader(getChildrenProcessesOutput))
            {
                string line = string.Empty;
                while ((line = reader.ReadLine()) != null)
                {
                    try
                    {
                        string PID = new string((line.Trim().TakeWhile(c => char.IsDigit(c))).ToArray());

                        Process child = Process.GetProcessById(Int32.Parse(PID));

                        // Children that already exited are skipped; a child that vanished before
                        // GetProcessById throws and is caught below.
                        if (child != null && !child.HasExited)
                        {
                            KillMacProcessTree(child, PID);
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Failed to parse process '" + line + "' " + ex.Message);
                    }
                }
            }

            // The parent is killed only after every listed child has been handled.
            MonoProcessHelper.MonoSafeKill(process);
        }
        #endregion Process Termination

        #region Dispose pattern
        /// <summary>
        /// Standard dispose pattern; the class holds no resources, so Dispose only sets the flag
        /// and stops the finalizer from running.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool disposed = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // nothing currently disposable
                disposed = true;
            }
        }

        // Finalizer
        ~StopProgram()
        {
            // The finalizer path passes false and, like Dispose, only marks the object disposed.
            Dispose(false);
        }
        #endregion

        /// <summary>
        /// Uses GMSwitchOptions and WriteSwitchPreferences; the rest follows the shared build-file
        /// pattern.
        /// </summary>
        internal void StopSwitch(string runtime)
        {
            IDE.SaveProjectIncremental((_success, _serialiseException) =>
            {
                if (!_success)
                    return;

                var platformoptions = Common.GetPlatformOptions<GMSwitchOptions>();

                if (platformoptions == null)
                {
                    PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                    Common.BuildActive = eBuildType.Nothing;
                    return;
                }

                Common.WriteMacros();
                Preferences.WriteSwitchPreferences();
                Common.WriteTargetOptions(runtime);

                var env = Common.CreateDefaultEnvironment(runtime);
                env["compile_output_file_name"] = Common.ToLiteral(FileAPIPath.Combine(Common.DestFolder(runtime), Common.ProjectName + ".win"));
                Common.WriteToBuildFile(env, "Switch Stop", Stop);
            });
        }        

        /// <summary>
        /// Checks the same GMSwitchOptions type as StopSwitch but writes preferences with
        /// WriteSwitch2Preferences and uses its own build label.
        /// </summary>
        internal void StopSwitch2(string runtime)
        {
            IDE.SaveProjectIncremental((_success, _serialiseException) =>
            {
                if (!_success)
                    return;

                var platformoptions = Common.GetPlatformOptions<GMSwitchOptions>();
                if (platformoptions == null)
                {
                    PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                    Common.BuildActive = eBuildType.Nothing;
                    return;
                }

                Common.WriteMacros();
                Preferences.WriteSwitch2Preferences();
                Common.WriteTargetOptions(runtime);

                var env = Common.CreateDefaultEnvironment(runtime);
                env["compile_output_file_name"] = Common.ToLiteral(FileAPIPath.Combine(Common.DestFolder(runtime), Common.ProjectName + ".win"));
                Common.WriteToBuildFile(env, "Switch2 Stop", Stop);
            });
        }

        /// <summary>
        /// The output name ends in ".wad", for example "Demo.wad" for a project named "Demo".
        /// </summary>
        internal void StopWASM(string runtime)
        {
            IDE.SaveProjectIncremental((_success, _serialiseException) =>
            {
                if (!_success)
                    return;

                var platformoptions = Common.GetPlatformOptions<GMWasmOptions>();
                if (platformoptions == null)
                {
                    PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                    Common.BuildActive = eBuildType.Nothing;
                    return;
                }
                Common.WriteMacros();
                Preferences.WriteWASMPreferences();
                Common.WriteTargetOptions(runtime);

                var env = Common.CreateDefaultEnvironment(runtime);
                env["compile_output_file_name"] = Common.ToLiteral(FileAPIPath.Combine(Common.DestFolder(runtime), Common.ProjectName + ".wad"));
                Common.WriteToBuildFile(env, "WASM Stop", Stop);
            });
        }

        /// <summary>
        /// WriteSteamPreferences runs after the target options, as in StopMac and StopLinux.
        /// </summary>
        internal void StopWindows(string runtime)
        {
            IDE.SaveProjectIncremental((_success, _serialiseException) =>
            {
                if (!_success)
                    return;

                var platformoptions = Common.GetPlatformOptions<GMWindowsOptions>();
                if (platformoptions == null)
                {
                    PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                    Common.BuildActive = eBuildType.Nothing;
                    return;
                }

                Common.WriteMacros();
                Common.WriteTargetOptions(runtime);
                Preferences.WriteSteamPreferences();

                var env = Common.CreateDefaultEnvironment(runtime);
                env["compile_output_file_name"] = Common.ToLiteral(FileAPIPath.Combine(Common.DestFolder(runtime), Common.ProjectName + ".win"));
                Common.WriteToBuildFile(env, "Windows Stop", Stop);
            });
        }

        /// <summary>
        /// Same sequence as StopWindows, apart from the options type and the build label.
        /// </summary>
        internal void StopXboxSeriesXS(string runtime)
        {
            IDE.SaveProjectIncremental((_success, _serialiseException) =>
            {
                if (!_success)
                    return;

                var platformoptions = Common.GetPlatformOptions<GMXboxSeriesXSOptions>();
                if (platformoptions == null)
                {
                    PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                    Common.BuildActive = eBuildType.Nothing;
                    return;
                }

                Common.WriteMacros();
                Common.WriteTargetOptions(runtime);

                Preferences.WriteSteamPreferences();

                var env = Common.CreateDefaultEnvironment(runtime);
                env["compile_output_file_name"] = Common.ToLiteral(FileAPIPath.Combine(Common.DestFolder(runtime), Common.ProjectName + ".win"));
                Common.WriteToBuildFile(env, "XboxSeriesXS Stop", Stop);
            });
        }
    }

    /// <summary>
    /// Picks how a build output path is revealed. When the preference is false or absent, no
    /// browsing happens on any OS, and the OS switch is not reached.
    /// </summary>
    public static class BrowseStrategySelector
    {
        public static IBrowseFileStrategy GetStrategy()
        {
            var browse = SolbeTec.Core.Utils.Preferences.PreferencesManager.Get<bool>("cloud.General Settings.Compiling.OpenPackagesInExplorer", false);

            if (!browse)
                return new NoBrowsingStrategy();

            switch (global::Core.CoreOS.System.Platform.OSType)
            {
                case global::Core.CoreOS.OSType.Windows:
                    return new BrowseInWindowsExplorerStrategy();

                case global::Core.CoreOS.OSType.Mac:
                    // On Mac, browsing happens only for the listed platform strings, compared
                    // case-sensitively: "HTML5" qualifies but "html5" does not.
                    return GetStrategyToBrowseFor(
                        "android", "HTML5", "operagx", "reddit");

                case global::Core.CoreOS.OSType.Linux:
                    return new UniversalBrowseStrategy();

                default:
                    // Reached only when the preference is true and the host is none of the three
                    // listed OS types.
                    throw new ArgumentException();
            }
        }

        private static IBrowseFileStrategy GetStrategyToBrowseFor(params string[] platforms)
        {
            // Contains uses default string equality, so the current TargetManager.Platform must
            // match one entry exactly.
            return platforms.Contains(SolbeTec.User.TargetManager.Platform)
                       ? (IBrowseFileStrategy)new UniversalBrowseStrategy()
                       : new NoBrowsingStrategy();
        }
    }

    public sealed class NoBrowsingStrategy : IBrowseFileStrategy
    {
        /// <summary>
        /// Intentionally empty, so callers can always call Browse without checking whether browsing
        /// is enabled.
        /// </summary>
        public void Browse(string buildPath)
        {
        }
    }

    public sealed class BrowseInWindowsExplorerStrategy : IBrowseFileStrategy
    {
        public void Browse(string buildPath)
        {
            // explorer.exe is taken from the Windows system folder. "/select," followed by the
            // path opens the containing folder with that item highlighted.
            Process.Start(new ProcessStartInfo
            {
                FileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "explorer.exe"),
                Arguments = $"/select,{buildPath}",
                UseShellExecute = true
            });
        }
    }
}
