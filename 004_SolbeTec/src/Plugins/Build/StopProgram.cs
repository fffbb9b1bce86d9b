/*
 * Stops whatever the IDE last ran, through Initialise, which acts as the entry point. Initialise
 * sends MQTT stop messages for one target, then either runs a pending remote stop action or kills
 * local processes, and finally resets Common.BuildActive and deactivates the module. The
 * per-target Stop methods first save the project. They then write macros, options and preferences,
 * build environment variables and queue a build file whose completion callback, Stop, kills
 * processes and finishes the same way. Local killing on Windows matches running process names
 * against KillList and a recorded runner. Elsewhere it searches with bash and ps, then kills each
 * match's child tree through pgrep. The static fields MacYYCAppName, WinYYCRunnerProcess and
 * StopRemoteAction are set outside this class and cleared here once used.
 */
using CorePlugins.Attributes;
using Core.CoreOS;
using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Core.Utils;
using System.Threading.Tasks;
using System.Threading;
using Platform = global::Core.CoreOS.System.Platform;

namespace SolbeTec.Plugins.Build
{
    [Module( "Stop Program", "Stop the last run program" )]
    public class StopProgram : IProvideIDE, IDisposable, IShortcutContext
    {
        #region Members
        /// <summary>
        /// Set once by Dispose(bool) so that repeated Dispose calls change nothing further.
        /// </summary>
        private bool disposed = false;
        /// <summary>
        /// Names compared with exact, case-sensitive equality, which is why both "Runner" and
        /// "runner" appear. Windows matches them against Process.ProcessName. Other systems use
        /// them both as a grep pattern and as the expected process name.
        /// </summary>
        private string[] KillList = new string[] { "Mac_Runner", "Runner", "runner", "WinUAPRunner", "GameMakerPlayer", "ffmpeg", "GMDebug", "GMWebServer", "GMAssetCompiler", "Igor", "adb", "gmrt", "gmrtdebugger" };
        /// <summary>
        /// Pairs a pid with its process name so a later kill can confirm the pid still belongs to
        /// the same program before ending it.
        /// </summary>
        public record ProcessIdName(string ProcessName, int ProcessId);
        /// <summary>
        /// StopMacProcesses adds this name to its kill list once and then sets it back to null.
        /// </summary>
        static public string MacYYCAppName = null;
        /// <summary>
        /// StopWindowsProcesses kills this process only if its pid still carries the same name, and
        /// clears the field afterwards whether or not the kill worked.
        /// </summary>
        static public ProcessIdName WinYYCRunnerProcess = null;
        #endregion

        #region Targets
        internal void StopAndroid(string runtime)
        {
            // The callback runs only after the incremental save reports back. A failed save
            // returns without touching BuildActive or deactivating the module.
            IDE.SaveProjectIncremental
            (
                (_success, _serialiseException) =>
                {
                    if (!_success)
                        return;

                    // Unlike the other save-based stops, this one writes macros and Android
                    // settings before checking that platform options exist.
                    Common.WriteMacros();
                    Preferences.WriteAndroidPreferences();
                    Common.WriteAndroidTargetOptions( runtime );

                    string command_line = String.Format( "/m=android {0}", Utils.Targets.TargetMask[User.TargetManager.Platform] );

                    var mostRecentOptions = Common.GetPlatformOptions<SolbeTec.Resources.GMAndroidOptions>();
                    // Missing options end the stop at this point. The module is deactivated and
                    // BuildActive is reset so the IDE is not left in a build state.
                    if (mostRecentOptions == null)
                    {
                        PluginManager.ResourceEditorManager.DeactivateModule( GetType(), this );
                        Common.BuildActive = eBuildType.Nothing;
                        return;
                    }

                    var env_vars = Common.CreateDefaultEnvironment( runtime );
                    // The output path is the runtime's destination folder joined with the project
                    // name plus ".droid". For a project named Demo that gives <dest>/Demo.droid,
                    // passed through ToLiteral.
                    env_vars["compile_output_file_name"] = Common.ToLiteral( SolbeTec.Core.Utils.FileAPIPath.Combine( Common.DestFolder( runtime ), Common.ProjectName + ".droid" ) );

                    // Stop is the completion callback, so local processes are killed and the
                    // module is deactivated only after this build step finishes.
                    Common.WriteToBuildFile( env_vars, "Android Stop", Stop, true );
                }
            );
        }

        //-------------------------------------------------------------------------------------------------
        internal void StopHTML5(string runtime)
        {
            // Same flow as the other stops, except that options are checked before anything is
            // written and the output name ends in ".win".
            IDE.SaveProjectIncremental
            (
                (_success, _serialiseException) =>
                {
                    if (!_success)
                        return;

                    var platformOptions = Common.GetPlatformOptions<SolbeTec.Resources.GMHtml5Options>();
                    if (platformOptions == null)
                    {
                        PluginManager.ResourceEditorManager.DeactivateModule( GetType(), this );
                        Common.BuildActive = eBuildType.Nothing;
                        return;
                    }

                    Common.WriteMacros();
                    Common.WriteTargetOptions( runtime );

                    var env_vars = Common.CreateDefaultEnvironment( runtime );
                    env_vars["compile_output_file_name"] = Common.ToLiteral( SolbeTec.Core.Utils.FileAPIPath.Combine( Common.DestFolder( runtime ), Common.ProjectName + ".win" ) );

                    Common.WriteToBuildFile( env_vars, "HTML5 Stop", Stop, true );
                }
            );
        }

        //-------------------------------------------------------------------------------------------------
        internal void StopiOS(string runtime)
        {
            IDE.SaveProjectIncremental
            (
                (_success, _serialiseException) =>
                {
                    if (!_success)
                        return;

                    var platformOptions = Common.GetPlatformOptions<SolbeTec.Resources.GMiOSOptions>();
                    if (platformOptions == null)
                    {
                        PluginManager.ResourceEditorManager.DeactivateModule( GetType(), this );
                        Common.BuildActive = eBuildType.Nothing;
                        return;
                    }

                    Common.WriteMacros();
                    Common.WriteiOSTargetOptions( runtime );

                    var env_vars = Common.CreateDefaultEnvironment( runtime );
                    env_vars["compile_output_file_name"] = Common.ToLiteral( SolbeTec.Core.Utils.FileAPIPath.Combine( Common.DestFolder( runtime ), Common.ProjectName + ".win" ) );
                    // The iOS stop also passes the name of the device currently selected in the
                    // "ios" device manager.
                    env_vars["targetDevice"] = Common.ToLiteral( User.DeviceManager.GetPlatformDeviceManager( "ios" ).BuildSelectedDeviceName );

                    Common.WriteToBuildFile( env_vars, "iOS Stop", Stop, true );
                }
            );
        }

        //-------------------------------------------------------------------------------------------------
        internal void StopLinux(string runtime)
        {
            IDE.SaveProjectIncremental
            (
                (_success, _serialiseException) =>
                {
                    if (!_success)
                        return;

                    var platformOptions = Common.GetPlatformOptions<SolbeTec.Resources.GMLinuxOptions>();
                    if (platformOptions == null)
                    {
                        PluginManager.ResourceEditorManager.DeactivateModule( GetType(), this );
                        Common.BuildActive = eBuildType.Nothing;
                        return;
                    }

                    Common.WriteMacros();
                    Common.WriteTargetOptions( runtime );
                    // Extra preferences are written after the target options for this target.
                    Preferences.WriteSteamPreferences();

                    var env_vars = Common.CreateDefaultEnvironment( runtime );
                    env_vars["compile_output_file_name"] = Common.ToLiteral( SolbeTec.Core.Utils.FileAPIPath.Combine( Common.DestFolder( runtime ), Common.ProjectName + ".win" ) );

                    Common.WriteToBuildFile( env_vars, "Linux Stop", Stop, true );
                }
            );
        }

        //-------------------------------------------------------------------------------------------------
        internal void StopMac(string runtime)
        {
            IDE.SaveProjectIncremental
            (
                (_success, _serialiseException) =>
                {
                    if (!_success)
                        return;

                    var platformOptions = Common.GetPlatformOptions<SolbeTec.Resources.GMMacOptions>();
                    if (platformOptions == null)
                    {
                        PluginManager.ResourceEditorManager.DeactivateModule( GetType(), this );
                        Common.BuildActive = eBuildType.Nothing;
                        return;
                    }

                    Common.WriteMacros();
                    Common.WriteTargetOptions( runtime );
                    Preferences.WriteSteamPreferences();
                    // This target passes the default environment unchanged, with no
                    // compile_output_file_name entry.
                    Common.WriteToBuildFile( Common.CreateDefaultEnvironment( runtime ), "Mac Stop", Stop, true );
                }
            );
        }

        //-------------------------------------------------------------------------------------------------
        internal void StopOperaGX(string runtime)
        {
            // Drains the whole MqttStarts stack, newest entry first, so each recorded start is
            // handled once and the stack ends empty. No project save happens and BuildActive is
            // not touched.
            while (IDE.MqttStarts.Count > 0)
            {
                KeyValuePair<string, IDE.MqttClientDevice> serverStarted = IDE.MqttStarts.Pop();

                // Bit test on the capability flags. Devices without StopGame are popped and logged
                // but get no message.
                bool isRuntimeCapable = (serverStarted.Value.CapabilitiesCaps & IDE.MqttClientCapabilities.StopGame) != 0;

                if (isRuntimeCapable)
                {
                    // Doubled braces are string.Format escapes. With Topic "t" and Key "u", the
                    // payload is { "senderId" : "t", "url" : "u" }.
                    string payloadJson = string.Format("{{ \"senderId\" : \"{0}\", \"url\" : \"{1}\" }}", serverStarted.Value.Topic, serverStarted.Key);

                    // The topic has the form <Topic>/<ID>/stopGame and is sent with QoS
                    // ExactlyOnce.
                    MQTTnet.MqttApplicationMessage payload = new MQTTnet.MqttApplicationMessageBuilder()
                        .WithTopic(string.Format("{0}/{1}/stopGame", serverStarted.Value.Topic, serverStarted.Value.ID))
                        .WithPayload(payloadJson)
                        .WithQualityOfServiceLevel(MQTTnet.Protocol.MqttQualityOfServiceLevel.ExactlyOnce)
                        .Build();

                    // When the client is disconnected the message is dropped. The entry has
                    // already been popped, so it will not be retried.
                    if (IDE.MqttClient.IsConnected)
                    {
                        // Fire-and-forget: the loop does not await the publish, and the
                        // continuation runs only on a fault to log the exception.
                        IDE.MqttClient.PublishAsync(payload, CancellationToken.None).ContinueWith(task => { Log.WriteLine(eLog.Debug, "StopOperaGX : Exception : {0}", task.Exception); }, TaskContinuationOptions.OnlyOnFaulted);
                    }
                }

                // Logged for every popped entry, whether or not a message was actually sent.
                Log.WriteLine(eLog.Debug, "MQTT - stopGame - id=" + serverStarted.Value.ID + ", url=" + serverStarted.Key);
            }
        }

        //-------------------------------------------------------------------------------------------------
        internal void StopPS4(string runtime)
        {
            // This target writes its own platform preferences before the target options.
            IDE.SaveProjectIncremental
            (
                (_success, _serialiseException) =>
                {
                    if (!_success)
                        return;

                    var platformOptions = Common.GetPlatformOptions<SolbeTec.Resources.GMPS4Options>();
                    if (platformOptions == null)
                    {
                        PluginManager.ResourceEditorManager.DeactivateModule( GetType(), this );
                        Common.BuildActive = eBuildType.Nothing;
                        return;
                    }

                    Common.WriteMacros();
                    Preferences.WritePS4Preferences();
                    Common.WriteTargetOptions( runtime );

                    var env_vars = Common.CreateDefaultEnvironment( runtime );
                    env_vars["compile_output_file_name"] = Common.ToLiteral( SolbeTec.Core.Utils.FileAPIPath.Combine( Common.DestFolder( runtime ), Common.ProjectName + ".win" ) );

                    Common.WriteToBuildFile( env_vars, "PS4 Stop", Stop, true );
                }
            );
        }

        //-------------------------------------------------------------------------------------------------
        internal void StopPS5(string runtime)
        {
            IDE.SaveProjectIncremental
            (
                (_success, _serialiseException) =>
                {
                    if (!_success)
                        return;

                    var platformOptions = Common.GetPlatformOptions<SolbeTec.Resources.GMPS5Options>();
                    if (platformOptions == null)
                    {
                        PluginManager.ResourceEditorManager.DeactivateModule( GetType(), this );
                        Common.BuildActive = eBuildType.Nothing;
                        return;
                    }

                    Common.WriteMacros();
                    Preferences.WritePS5Preferences();
                    Common.WriteTargetOptions( runtime );

                    var env_vars = Common.CreateDefaultEnvironment( runtime );
                    env_vars["compile_output_file_name"] = Common.ToLiteral( SolbeTec.Core.Utils.FileAPIPath.Combine( Common.DestFolder(runtime), Common.ProjectName + ".win" ) );

                    Common.WriteToBuildFile( env_vars, "PS5 Stop", Stop, true );
                }
            );
        }

        //-------------------------------------------------------------------------------------------------
        internal void StopReddit(string runtime)
        {
            // Same stack-draining MQTT stop as StopOperaGX, differing only in the name used in its
            // failure log.
            while (IDE.MqttStarts.Count > 0)
            {
                KeyValuePair<string, IDE.MqttClientDevice> serverStarted = IDE.MqttStarts.Pop();

                bool isRuntimeCapable = (serverStarted.Value.CapabilitiesCaps & IDE.MqttClientCapabilities.StopGame) != 0;

                if (isRuntimeCapable)
                {
                    string payloadJson = string.Format("{{ \"senderId\" : \"{0}\", \"url\" : \"{1}\" }}", serverStarted.Value.Topic, serverStarted.Key);

                    MQTTnet.MqttApplicationMessage payload = new MQTTnet.MqttApplicationMessageBuilder()
                        .WithTopic(string.Format("{0}/{1}/stopGame", serverStarted.Value.Topic, serverStarted.Value.ID))
                        .WithPayload(payloadJson)
                        .WithQualityOfServiceLevel(MQTTnet.Protocol.MqttQualityOfServiceLevel.ExactlyOnce)
                        .Build();

                    if (IDE.MqttClient.IsConnected)
                    {
                        IDE.MqttClient.PublishAsync(payload, CancellationToken.None).ContinueWith(task => { Log.WriteLine(eLog.Debug, "StopReddit : Exception : {0}", task.Exception); }, TaskContinuationOptions.OnlyOnFaulted);
                    }
                }
                Log.WriteLine(eLog.Debug, "MQTT - stopGame - id=" + serverStarted.Value.ID + ", url=" + serverStarted.Key);
            }
        }

        //-------------------------------------------------------------------------------------------------
        internal void StopSwitch2(string runtime)
        {
            // Shares the options type with StopSwitch but writes a different set of preferences.
            IDE.SaveProjectIncremental
            (
                (_success, _serialiseException) =>
                {
                    if (!_success)
                        return;

                    var platformOptions = Common.GetPlatformOptions<SolbeTec.Resources.GMSwitchOptions>();
                    if (platformOptions == null)
                    {
                        PluginManager.ResourceEditorManager.DeactivateModule( GetType(), this );
                        Common.BuildActive = eBuildType.Nothing;
                        return;
                    }

                    Common.WriteMacros();
                    Preferences.WriteSwitch2Preferences();
                    Common.WriteTargetOptions( runtime );

                    var env_vars = Common.CreateDefaultEnvironment( runtime );
                    env_vars["compile_output_file_name"] = Common.ToLiteral( SolbeTec.Core.Utils.FileAPIPath.Combine( Common.DestFolder( runtime ), Common.ProjectName + ".win" ) );

                    Common.WriteToBuildFile( env_vars, "Switch2 Stop", Stop, true );
                }
            );
        }

        //-------------------------------------------------------------------------------------------------
        internal void StopSwitch(string runtime)
        {
            IDE.SaveProjectIncremental
            (
                (_success, _serialiseException) =>
                {
                    if (!_success)
                        return;

                    var platformOptions = Common.GetPlatformOptions<SolbeTec.Resources.GMSwitchOptions>();
                    if (platformOptions == null)
                    {
                        PluginManager.ResourceEditorManager.DeactivateModule( GetType(), this );
                        Common.BuildActive = eBuildType.Nothing;
                        return;
                    }

                    Common.WriteMacros();
                    Preferences.WriteSwitchPreferences();
                    Common.WriteTargetOptions( runtime );

                    var env_vars = Common.CreateDefaultEnvironment( runtime );
                    env_vars["compile_output_file_name"] = Common.ToLiteral( SolbeTec.Core.Utils.FileAPIPath.Combine( Common.DestFolder( runtime ), Common.ProjectName + ".win" ) );

                    Common.WriteToBuildFile( env_vars, "Switch Stop", Stop, true );
                }
            );
        }

        //-------------------------------------------------------------------------------------------------
        internal void StopWASM(string runtime)
        {
            // The output name ends in ".wad" instead of ".win".
            IDE.SaveProjectIncremental
            (
                (_success, _serialiseException) =>
                {
                    if (!_success)
                        return;

                    var platformOptions = Common.GetPlatformOptions<SolbeTec.Resources.GMWasmOptions>();
                    if (platformOptions == null)
                    {
                        PluginManager.ResourceEditorManager.DeactivateModule( GetType(), this );
                        Common.BuildActive = eBuildType.Nothing;
                        return;
                    }

                    Common.WriteMacros();
                    Preferences.WriteWASMPreferences();
                    Common.WriteTargetOptions( runtime );

                    var env_vars = Common.CreateDefaultEnvironment( runtime );
                    env_vars["compile_output_file_name"] = Common.ToLiteral( SolbeTec.Core.Utils.FileAPIPath.Combine( Common.DestFolder( runtime ), Common.ProjectName + ".wad" ) );

                    Common.WriteToBuildFile( env_vars, "WASM Stop", Stop, true );
                }
            );
        }

        //-------------------------------------------------------------------------------------------------
        internal void StopWindows(string runtime)
        {
            // Writes extra preferences after the target options, as the Linux and Mac stops also
            // do.
            IDE.SaveProjectIncremental
            (
                (_success, _serialiseException) =>
                {
                    if (!_success)
                        return;

                    var platformOptions = Common.GetPlatformOptions<SolbeTec.Resources.GMWindowsOptions>();
                    if (platformOptions == null)
                    {
                        PluginManager.ResourceEditorManager.DeactivateModule( GetType(), this );
                        Common.BuildActive = eBuildType.Nothing;
                        return;
                    }

                    Common.WriteMacros();
                    Common.WriteTargetOptions( runtime );
                    Preferences.WriteSteamPreferences();

                    var env_vars = Common.CreateDefaultEnvironment( runtime );
                    env_vars["compile_output_file_name"] = Common.ToLiteral( SolbeTec.Core.Utils.FileAPIPath.Combine( Common.DestFolder( runtime ), Common.ProjectName + ".win" ) );

                    Common.WriteToBuildFile( env_vars, "Windows Stop", Stop, true );
                }
            );
        }

        //-------------------------------------------------------------------------------------------------
        internal void StopXboxSeriesXS(string runtime)
        {
            // Same sequence as the Windows stop, with this target's options type.
            IDE.SaveProjectIncremental
            (
                (_success, _serialiseException) =>
                {
                    if (!_success)
                        return;

                    var platformOptions = Common.GetPlatformOptions<SolbeTec.Resources.GMXboxSeriesXSOptions>();
                    if (platformOptions == null)
                    {
                        PluginManager.ResourceEditorManager.DeactivateModule( GetType(), this );
                        Common.BuildActive = eBuildType.Nothing;
                        return;
                    }

                    Common.WriteMacros();
                    Common.WriteTargetOptions( runtime );
                    Preferences.WriteSteamPreferences();

                    var env_vars = Common.CreateDefaultEnvironment( runtime );
                    env_vars["compile_output_file_name"] = Common.ToLiteral( SolbeTec.Core.Utils.FileAPIPath.Combine( Common.DestFolder( runtime ), Common.ProjectName + ".win" ) );

                    Common.WriteToBuildFile( env_vars, "XboxSeriesXS Stop", Stop, true );
                }
            );
        }

        /// <summary>
        /// Assigned by Initialise and otherwise left unchanged.
        /// </summary>
        public ModulePackage Package { get; private set; }
        #endregion

        #region Methods
        public void Initialise(ModulePackage _ide)
        {
            Package = _ide;
            string platform = User.TargetManager.Platform;
            string runtime = User.TargetManager.Runtime;

            // The MQTT stop messages are sent for this target before the BuildActive check, so
            // they go out even while another stop is in progress.
            if ("operagx" == platform)
                this.StopOperaGX(runtime);

            // A request arriving while a stop is already in progress only deactivates this module
            // instance.
            if (Common.BuildActive != eBuildType.Stopping)
            {
                // When a remote stop is pending, local processes are killed and state is set to
                // Stopping. StopComplete then runs only when the remote action calls back. The
                // action is cleared afterwards so it runs once.
                if (StopRemoteAction != null)
                {
                    StopProcesses();
                    Common.BuildActive = eBuildType.Stopping;
                    StudioConsole.WriteLine( "---------- STOPPING REMOTE ----------" );
                    StopRemoteAction( n => StopComplete() );
                    StopRemoteAction = null;
                    return;
                }

                StopProcesses();

                // The banner and the Stopping state appear only if something was active.
                // StopComplete then immediately sets BuildActive to Nothing.
                if (Common.BuildActive != eBuildType.Nothing)
                {
                    Common.BuildActive = eBuildType.Stopping;
                    StudioConsole.WriteLine("---------- STOPPING ----------");
                }
                StopComplete();
            }
            else {
                PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
            }
        }
        #endregion

        #region Implementation
        /// <summary>
        /// Set outside this class and consumed once by Initialise.
        /// </summary>
        public static Action<CmdProcess.OnCmdCompletion> StopRemoteAction { get; set; }

        /// <summary>
        /// Build-file completion callback. The exit code is ignored, so processes are killed on
        /// success or failure alike.
        /// </summary>
        private void Stop(int _exitCode)
        {
            StopProcesses();
            StopComplete();
        }

        private void StopProcesses()
        {
            // Every non-Windows OS, Linux included, takes the bash-based path.
            switch (Platform.OSType)
            {
                case global::Core.CoreOS.OSType.Windows:
                    StopWindowsProcesses();
                    break;
                default:
                    StopMacProcesses();
                    break;
            }
        }

        /// <summary>
        /// Final step of every stop that completes: deactivates the module and marks no build
        /// active.
        /// </summary>
        private void StopComplete()
        {
            PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
            Common.BuildActive = eBuildType.Nothing;
        }
        
        /// <summary>
        /// GetProcessById throws if the pid no longer exists. The caller's catch turns that into a
        /// log entry.
        /// </summary>
        private static void KillProcessAndChildren(int pid)
        {
            // Kill(true) ends this process together with its whole tree of child processes.
            Process.GetProcessById(pid).Kill(true);
        }

        
        private void StopWindowsProcesses()
        {
            // A snapshot taken now. Processes in it can exit before they are inspected.
            Process[] processes = Process.GetProcesses();

            foreach (Process proc in processes)
            {
                string pname;
                try
                {
                    pname = proc.ProcessName;
                }
                catch (InvalidOperationException)
                {
                    // ProcessName throws InvalidOperationException once a process has exited, so
                    // such entries are skipped.
                    continue;
                }
                if (!string.IsNullOrWhiteSpace(pname) && KillList.Contains(pname))
                {
                    try
                    {
                        // Only this pairing kills a single process without its tree. Every other
                        // match is killed together with its children.
                        if ("Igor" == pname && "HTML5" == User.TargetManager.Platform)
                        {
                            // Force the kill if we are running HTML5 and need to kill Igor. Otherwise we don't get the build log and can't see errors.
                            proc.Kill(false);
                        }
                        else
                        {
                            KillProcessAndChildren(proc.Id);
                        }
                    }
                    catch (Exception)
                    {
                        // One failed kill is logged, and the loop moves on to the remaining
                        // processes.
                        Log.WriteLine(eLog.Error, "Error: Kill process was not able to kill '{0}'", pname);
                    }
                }
            }

            if (WinYYCRunnerProcess != null)
            {
                try
                {
                    Process proc = Process.GetProcessById(WinYYCRunnerProcess.ProcessId);
                    // The name check keeps the code from killing an unrelated program that has
                    // reused the recorded pid.
                    if ( proc != null && proc.ProcessName == WinYYCRunnerProcess.ProcessName )
                    {
                        proc.Kill();
                    }
                }
                catch (Exception)
                {
                    Log.WriteLine( eLog.Error, "Error: Kill process was not able to kill '{0}:{1}'", WinYYCRunnerProcess.ProcessId, WinYYCRunnerProcess.ProcessName );
                }

                // Cleared even after a failed kill, so the same pid is never tried twice.
                WinYYCRunnerProcess = null;
            }
        }

        private void StopMacProcesses()
        {
            // A copy, so adding the recorded app name leaves KillList unchanged for later calls.
            List<string> Processes = KillList.ToList();
            if (MacYYCAppName != null)
            {
                Processes.Add(MacYYCAppName);
                MacYYCAppName = null;
            }

            // Start off by killing Mac runner recursively so we can
            // cleanup after ourselves.
            foreach (string process in Processes)
            {
                
                // The escaped form is used only in the log message. The raw name goes to bash as a
                // positional argument, so the shell never parses it.
                string escapedProcess = process.Replace("'", "\\'");
                escapedProcess = escapedProcess.Replace(" ", "\\ ");
                string shortProcessName = process;

				// Process names are only reported up to 15 chars here
				if (Platform.OSType == global::Core.CoreOS.OSType.Linux) {
					// Only the first 15 characters are compared on Linux. A 20-character name
					// ABCDEFGHIJKLMNOPQRST becomes ABCDEFGHIJKLMNO, while GMAssetCompiler, exactly
					// 15 characters, stays whole.
					shortProcessName = new string(shortProcessName.Take(15).ToArray());
				}               
               

                Log.WriteLine(eLog.Debug, "Searching for processes named '" + escapedProcess + "'");

                Process p = new Process();
                p.StartInfo.FileName = "/bin/bash";
                p.StartInfo.ArgumentList.Add("-c");
                // ps -ww prints full, untruncated command lines with the pid first. grep -F treats
                // the name as fixed text, and "--" stops a name starting with '-' from being read
                // as an option.
                p.StartInfo.ArgumentList.Add("ps -ww -eo pid,args | grep -F -- \"$1\"");
                // "bash" fills $0, so the process name lands in $1 as the script expects.
                p.StartInfo.ArgumentList.Add("bash");
                p.StartInfo.ArgumentList.Add(process);
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = true;
                p.Start();
                // All output is read before WaitForExit, so a full pipe cannot block the child
                // while this code waits for it.
                string stdout = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                p.Close();
                p.Dispose();

                // Each output line is a candidate: any process whose command line merely contains
                // the name, including the grep itself. The ProcessName comparison below filters
                // these down.
                using (StringReader reader = new StringReader(stdout))
                {
                    string currentProcess = string.Empty;
                    while ( (currentProcess = reader.ReadLine()) != null )
                    {
                        try
                        {
                            // The leading digits of a trimmed line form the pid, so "  1234
                            // /path/Runner -x" gives "1234". A line without digits makes
                            // Int32.Parse throw, and the catch below reports it.
                            string pidString = new string(currentProcess.Trim().TakeWhile(char.IsDigit).ToArray());
                            Process runningProcess = Process.GetProcessById(Int32.Parse(pidString));

                            if (runningProcess!=null && (!runningProcess.HasExited))
                            {
                                Log.WriteLine(eLog.Debug, "Checking processes named '" + runningProcess.ProcessName + "'");
                                // Exact comparison against the possibly shortened name. A process
                                // whose arguments only mention the name, such as grep, fails here.
                                if (runningProcess.ProcessName == shortProcessName)
                                {
                                    Log.WriteLine(eLog.Debug, "Attempting to kill process named '" + runningProcess.ProcessName + "'");
                                    KillMacProcessTree(runningProcess, pidString);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            System.Console.WriteLine("Failed to parse process '" + currentProcess + "' " + e.Message);
                        }
                    }
                }
            }        
        }

        /// <summary>
        /// Depth-first: pgrep -P lists direct children, each child's subtree is killed by
        /// recursion, and the parent is killed last. The pid reaching the command string is made
        /// only of digits parsed from ps or pgrep output.
        /// </summary>
        private void KillMacProcessTree(Process process, string pid)
        {
            Log.WriteLine(eLog.Debug, "Killing process tree for process '" + process.ProcessName + ", " + pid + "'");
            Process p = new Process();
            p.StartInfo.FileName = "/bin/bash";
            p.StartInfo.Arguments = " -c \"pgrep -P " + pid + "\"";
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.CreateNoWindow = true;
            p.Start();
            string stdout = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            p.Close();
            p.Dispose();

            using (StringReader reader = new StringReader(stdout))
            {
                string currentProcess = string.Empty;
                while ( (currentProcess = reader.ReadLine()) != null )
                {
                    try
                    {
                        string pidString = new string(currentProcess.Trim().TakeWhile(char.IsDigit).ToArray());
                        Process childProcess = Process.GetProcessById(Int32.Parse(pidString));
                        // Children that exit between pgrep and this check are skipped. A pid that
                        // has vanished entirely throws, and the catch logs it.
                        if (childProcess != null && (!childProcess.HasExited))
                        {
                            KillMacProcessTree(childProcess, pidString);
                        }
                    }
                    catch (Exception e)
                    {
                        System.Console.WriteLine("Failed to parse process '" + currentProcess + "' " + e.Message);
                    }
                }
            }

            // Reached only after every child line has been processed, so descendants are ended
            // before their parent.
            MonoProcessHelper.MonoSafeKill(process);
        }
        #endregion

        //-------------------------------------------------------------------------------------------------
        public void Dispose()
        {
            // Standard dispose pattern. SuppressFinalize stops the finalizer from running again
            // after an explicit Dispose.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag is the only state changed here, for both disposing and finalizer calls.
            if (!disposed)
            {
                disposed = true;
            }
        }

        ~StopProgram()
        {
            // Runs only when Dispose was never called, and passes false because managed objects
            // may already be finalized.
            Dispose(false);
        }
    }
}
