/*
 * Packages the current project for the IDE's target platform. Initialise rejects re-entry and
 * running builds, checks the project and the user's packaging rights, sets Common.BuildActive to
 * PrePackage and dispatches on Platform to a Package* method. That method saves the project, asks
 * for a destination, sets Common.PackageType and calls a PackagingFunction that marks BuildActive
 * as Package and runs the matching Do*PackageBuild. Those methods fill an environment dictionary
 * for Common.WriteToBuildFile or WriteToCronusBuildFile, with ProcessComplete as the completion.
 * The operagx path instead opens an upload window, authorises, builds on the main loop while a
 * worker thread waits, then size-checks and uploads. Static helpers flatten settings into an
 * analytics event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Core.CoreOS.FileAPI;
using CorePlugins.Attributes;
using Newtonsoft.Json;
using SolbeTec.Core.Utils;
using static SolbeTec.Core.Utils.CmdProcess;
using SolbeTec.FileAPI;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Gadgets.Settings.OperaGxSync;
using SolbeTec.GUI.Styles;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Resources;
using SolbeTec.MVCFormat;
using SolbeTec.User;
using SolbeTec.User.OperaGxEnvironments;
using SolbeTec.Utils;
using static SolbeTec.ConfirmDialog;
using static SolbeTec.User.TargetManager;
using Path = System.IO.Path;
using CoreApp = global::Core.CoreOS.System.Platform;

namespace SolbeTec.Plugins.Build
{
	/// <summary>
	/// Paths that give up call DeactivateModule on this instance and reset Common.BuildActive,
	/// while a finished build reaches ProcessComplete, which does both, so the module can be
	/// activated again for the next packaging request.
	/// </summary>
	[Module("Package Program", "Builds a package of the current project")]
	public class PackageProgram :
		IProvideIDE, IDisposable, IShortcutContext, IOperaPackageProgram, IOperaAuthorizedModule
	{
		/// <summary>
		/// Static, so it outlives each module instance: the HTML5 loose-files folder picker opens
		/// here, and it is updated only after exactly one folder was chosen.
		/// </summary>
		private static string mLastDirectory = "";
		/// <summary>
		/// SendExitCodeToConsole writes PACKAGE_COMPLETE for exit code 0 and PACKAGE_FAILED
		/// followed by PACKAGE_FAILED_MORE_INFO for any other code.
		/// </summary>
		public const string PACKAGE_FAILED = "FAILED: Package Program Complete";
		public const string PACKAGE_FAILED_MORE_INFO = "For the details of why this build failed, please review the whole log above and also see your Compile Errors window.";
		public const string PACKAGE_COMPLETE = "SUCCESS: Package Program Complete";

		/// <summary>
		/// Destination of the finished package, set by the Do*PackageBuild methods or the zip save
		/// callbacks; ProcessComplete browses to it on exit code 0 when it is non-empty and then
		/// clears it, and Initialise resets it to empty.
		/// </summary>
		private string m_buildPath;
		/// <summary>
		/// Assigned in Initialise just before the platform dispatch, so it is set by the time any
		/// build completion reaches ProcessComplete.
		/// </summary>
		private IBrowseFileStrategy m_browseFileStrategy;

		private string m_operaGxOutputFilename;
		private Button OperaGxButtonLogin;
		private Button OperaGxButtonView;
		/// <summary>
		/// Set to null when the upload window starts closing; Output checks it first, so nothing is
		/// buffered, printed or logged once the window is gone.
		/// </summary>
		private MultiLineTextBox OperaGxTextBox;
		private ProgressBar m_operaGxProgressBar;
		private string m_operaGxRuntime;
		/// <summary>
		/// The login, reauthorise or zip task started for the current window; the close handler
		/// cancels OperaGxCancelToken only while this task has not completed.
		/// </summary>
		private Task<bool> OperaGxCurrentTask;
		/// <summary>
		/// Holds every line written by Output during one upload window; recreated by
		/// OperaGxDoPackage so a previous run's text does not reappear.
		/// </summary>
		private StringBuilder m_operaGxOutputText;
		/// <summary>
		/// Shared by all instances; Next() returns a non-negative int that makes the temporary
		/// package name differ between runs.
		/// </summary>
		private static System.Random m_operaGxRandom = new System.Random();
		/// <summary>
		/// Created in the constructor and shared with the size analyzer and each upload strategy,
		/// so tokens taken or refreshed here are the ones those objects use.
		/// </summary>
		private OperaAuthorization m_operaGxAuthorization;

		private OperaGxGameSizeAnalyzer operaGxSizeAnalyzer;
		/// <summary>
		/// Both flags are reset before each settings sync, written by OnSynchronizationFailed from
		/// the mediator events, and read once the sync loop ends.
		/// </summary>
		private bool operaGxSynchronizationFailed;
		private bool operaGxSynchronizationCancelled;
		/// <summary>
		/// Remembers which mediator the current run uses so the window close handler can report a
		/// cancelled upload to it.
		/// </summary>
		private OperaGxSettingsMediator m_operaGxSettingsMediator;
		/// <summary>
		/// Chosen package kind for the current operagx run; it selects the game or mod mediator,
		/// the version option, the zip-only branches and the view button label.
		/// </summary>
		private Preferences.OperaGXPackageChoice m_OperaGxPackageType;

		/// <summary>
		/// Callback used by every Package* method to start the build: build_type is a per-platform
		/// label such as "PackageZip", path is the chosen destination and on_complete receives the
		/// build's exit code.
		/// </summary>
		public delegate void PackagingFunction(string runtime, string build_type, string path, OnCmdCompletion on_complete);

		public Window OperaGxWindow { get; private set; }
		public CancellationTokenSource OperaGxCancelToken { get; private set; }
		/// <summary>
		/// The view button opens this address only when it is non-empty; it starts as an empty
		/// string.
		/// </summary>
		public string OperaGxEditUrl { get; set; } = string.Empty;
		/// <summary>
		/// These three properties expose OperaGxEditUrl, OperaGxWindow and OperaGxCancelToken under
		/// a second set of names; EditUrlOperaGx reads and writes the same backing property.
		/// </summary>
		public string EditUrlOperaGx { get => OperaGxEditUrl; set => OperaGxEditUrl = value; }
		public Window WindowOperaGx { get => OperaGxWindow; }
		public CancellationTokenSource CancelTokenOperaGx { get => OperaGxCancelToken; }
		/// <summary>
		/// Writes one localised line to the upload window, the studio console and the log; it does
		/// nothing at all when no upload window is open or the window has begun closing.
		/// </summary>
		public void Output(string _format, params object[] _parameters)
		{
			if (OperaGxTextBox != null)
			{
				string str = Language.GetLocalisedFormat(_format);
				m_operaGxOutputText.AppendFormat(str, _parameters);
				m_operaGxOutputText.AppendLine();

				// With no parameters the localised string goes to the console as is instead of
				// through string.Format.
				StudioConsole.WriteLine(_parameters.Length > 0 ? string.Format(str, _parameters) : str);

				// The text box and log update is deferred to the main loop's process pass because
				// Output is also called from the worker thread that compiles and uploads; the null
				// check is repeated because the window may close before the callback runs.
				WindowManager.OnProcess.DoOnce((_delta) =>
				{
					if (OperaGxTextBox != null)
					{
						// The whole buffer replaces the text each time, so the box always shows
						// every line written so far.
						OperaGxTextBox.Text = m_operaGxOutputText.ToString();
					}

					Log.WriteLine(eLog.Info, str, _parameters);
				});
			}
		}
		
		/// <summary>
		/// Entry for the operagx platform: after a successful incremental save it resolves the
		/// package kind from the saved preference, asking the user when the preference is Show, and
		/// passes the result to OperaGxDoPackage.
		/// </summary>
		internal void PackageOperaGX(string _runtime, PackagingFunction _pf)
		{
			IDE.SaveProjectIncremental((_result, _serialiseException) =>
			{
				if (!_result) return;

				// The saved default choice; it may be replaced below when it names a feature that
				// is not available.
				Preferences.OperaGXPackageChoice _ = Preferences.operagx_preferences.default_packaging_choice;

				// Wallpaper and gamestrip packages need both a Windows host and the matching IDE
				// feature flag; on any other OS both flags are false.
				bool is_wallpaper_feature_enabled = CoreApp.OSType == global::Core.CoreOS.OSType.Windows
					&& IDE.IsFeatureEnabled("gx_mod_wallpaper");
				bool is_gamestrip_feature_enabled = CoreApp.OSType == global::Core.CoreOS.OSType.Windows
					&& IDE.IsFeatureEnabled("gx_mod_gamestrip");
				
				if (_ == Preferences.OperaGXPackageChoice.OperaGXPackage_Gamestrip && !is_gamestrip_feature_enabled ||
					_ == Preferences.OperaGXPackageChoice.OperaGXPackage_Wallpaper && !is_wallpaper_feature_enabled)
				{
					// a saved choice for a disabled feature falls back to asking the user
					_ = Preferences.OperaGXPackageChoice.OperaGXPackage_Show;
					// Persisting Show means the next package run also asks instead of retrying the
					// unavailable feature.
					SolbeTec.Core.Utils.Preferences.PreferencesManager.Set("machine.Platform Settings.operagx.default_package_choice", Preferences.OperaGXPackageChoice.OperaGXPackage_Show);
				}

				if (Preferences.OperaGXPackageChoice.OperaGXPackage_Show == _)
				{
					// widen confirm dialog as we have 4 buttons
					ConfirmDialog confirmDialog = ConfirmDialog.ShowDialog("OperaGXPackageType",
						(_result) =>
						{
							// The dialog result is cast straight to OperaGXPackageChoice, so the
							// dialog's button results must share numeric values with those
							// choices; any value without a case, such as a cancel, ends the build
							// and deactivates the module without packaging.
							Preferences.OperaGXPackageChoice choice = (Preferences.OperaGXPackageChoice)_result;
							switch (choice)
							{
								case Preferences.OperaGXPackageChoice.OperaGXPackage_Game:
									Common.PackageType = "OperaGX Game";
									break;
								case Preferences.OperaGXPackageChoice.OperaGXPackage_Wallpaper:
									Common.PackageType = "OperaGX Wallpaper";
									break;
								case Preferences.OperaGXPackageChoice.OperaGXPackage_Gamestrip:
									Common.PackageType = "OperaGX Gamestrip";
									break;
								case Preferences.OperaGXPackageChoice.OperaGXPackage_Zip:
									Common.PackageType = "OperaGX Zip";
									break;
								default:
									Common.BuildActive = eBuildType.Nothing;
									PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
									return;
							}

							// Only reached for the four listed choices, after Common.PackageType
							// has been set for the analytics event.
							OperaGxDoPackage(_runtime, choice, _pf);
						}, "OperaGXPackageType", "Dialog_Confirm", "machine.Platform Settings.operagx.default_package_choice");

					GUIBase dialogGUI = confirmDialog;
					if (confirmDialog != null)
					{
						// Button_No carries the wallpaper choice and Button_User1 the gamestrip
						// choice, as the feature checks below show.
						Button button_No = confirmDialog.Button_No;
						Button button_User1 = confirmDialog.Button_User1;
						// With a feature disabled its button is destroyed and the narrower large
						// style fits the remaining buttons; with both enabled all four buttons
						// stay and the extra large style is used.
						if (!is_wallpaper_feature_enabled || !is_gamestrip_feature_enabled)
						{
							if (!is_gamestrip_feature_enabled && button_User1 != null)
							{
								button_User1.Destroy();
							}

							if (!is_wallpaper_feature_enabled && button_No != null)
							{
								button_No.Destroy();
							}

							dialogGUI.StyleName = "confirm_dialog_large";
						}
						else
						{
							dialogGUI.StyleName = "confirm_dialog_extra_large";
						}
					}

					// find buttons
					Button button_Yes = dialogGUI.FindGadget<Button>("yes_button");
					// Names differ from the choices they hold: button_Game is looked up as
					// no_button, which the wallpaper check deactivates, and button_Mod as
					// user1_button, which the gamestrip check deactivates, mirroring the Destroy
					// calls above.
					Button button_Game = dialogGUI.FindGadget<Button>("no_button");
					Button button_Mod = dialogGUI.FindGadget<Button>("user1_button");
					Button button_Zip = dialogGUI.FindGadget<Button>("user2_button");

					// deactivate the buttons of locked mod features
					if (!is_wallpaper_feature_enabled && button_Game != null)
					{
						button_Game.Deactivated = true;
					}

					if (!is_gamestrip_feature_enabled && button_Mod != null)
					{
						button_Mod.Deactivated = true;
					}
				}
				else
				{
					// A saved choice skips the dialog; a choice without a case here leaves
					// Common.PackageType as it was but still reaches OperaGxDoPackage.
					switch (_)
					{
						case Preferences.OperaGXPackageChoice.OperaGXPackage_Game:
							Common.PackageType = "OperaGX Game";
							break;
						case Preferences.OperaGXPackageChoice.OperaGXPackage_Wallpaper:
							Common.PackageType = "OperaGX Wallpaper";
							break;
						case Preferences.OperaGXPackageChoice.OperaGXPackage_Gamestrip:
							Common.PackageType = "OperaGX Gamestrip";
							break;
						case Preferences.OperaGXPackageChoice.OperaGXPackage_Zip:
							Common.PackageType = "OperaGX Zip";
							break;
					}

					OperaGxDoPackage(_runtime, _, _pf);
				}
			});
		}

		/// <summary>
		/// Only the Game choice counts as a game package.
		/// </summary>
		private bool GamePackageOperaGx => m_OperaGxPackageType == Preferences.OperaGXPackageChoice.OperaGXPackage_Game;

		/// <summary>
		/// Every other choice counts as a mod package, including Zip, which therefore uses the Mod
		/// mediator and the mod version option.
		/// </summary>
		private bool ModPackageOperaGx => m_OperaGxPackageType != Preferences.OperaGXPackageChoice.OperaGXPackage_Game;

		/// <summary>
		/// Builds the upload window and wires its buttons, then starts work in one of three ways:
		/// zip packages compile at once, already authorised accounts reauthorise and then compile
		/// and upload, and everyone else waits for the login button.
		/// </summary>
		private void OperaGxDoPackage(string _runtime, Preferences.OperaGXPackageChoice _packageType, PackagingFunction _pf)
		{
			this.m_OperaGxPackageType = _packageType;

			// take any tokens from the IDE's current user
			this.m_operaGxAuthorization.TryTakeTokensFromIDECurrentUser();
			// Fresh buffer for this window's output, so lines from an earlier run are not shown
			// again.
			this.m_operaGxOutputText = new StringBuilder();

			// The first gadget of the OperaGXPackageUpload layout is used as the window; the
			// button, text box and progress bar lookups below all depend on it.
			IList<IGadget> layout = Package.WindowManager.CreateLayout("OperaGXPackageUpload");
			OperaGxWindow = layout[0] as Window;

			this.OperaGxButtonLogin = OperaGxWindow.FindGadget<Button>("login_button");
			this.OperaGxButtonView = OperaGxWindow.FindGadget<Button>("view_on_web_button");
			if (OperaGxButtonView is not null)
			{
				// The label differs for game and mod packages; both read from localisation ids.
				this.OperaGxButtonView.LocalisedLabel = GamePackageOperaGx ? "operagx_view_on_web" : "operagx_view_on_web_mod";
			}
			
			this.OperaGxTextBox = OperaGxWindow.FindGadget<MultiLineTextBox>("output");
			this.m_operaGxProgressBar = OperaGxWindow.FindGadget<ProgressBar>("progress_bar");

			// Output is the only writer of the box, which replaces its whole text on each update.
			this.OperaGxTextBox.ReadOnly = true;

			// not awaiting on purpose -- just to fill the nonce field
			this.m_operaGxAuthorization.GetNonce();

			// Stored because DoGameCompileAndUpload runs later, from a task, and needs the runtime
			// for the destination folder and build settings.
			this.m_operaGxRuntime = _runtime;
			// A new token source per window; Zip_Compile passes its token to StartNew and the
			// waiting loops in DoGameCompileAndUpload poll it.
			this.OperaGxCancelToken = new CancellationTokenSource();

			// cleanups
			this.OperaGxWindow.OnCloseBegin.DoEveryTime(() =>
			{
				// Nulling the text box stops Output from writing anything more once the window
				// closes.
				this.OperaGxTextBox = null;

				// Cancellation is requested only while the current task is still running, and the
				// mediator is told so it can react to the cancelled upload.
				if (this.OperaGxCurrentTask != null && this.OperaGxCurrentTask.IsCompleted == false)
				{
					this.OperaGxCancelToken.Cancel();
					m_operaGxSettingsMediator?.UploadCancelled();
				}

				// Only the PrePackage state is cleared here; a Package state is cleared later by
				// ProcessComplete or DoGameCompileAndUploadWithStateReset.
				if (Common.BuildActive == eBuildType.PrePackage)
				{
					Common.BuildActive = eBuildType.Nothing;
				}
			});

			this.OperaGxButtonLogin.OnButtonClick.DoEveryTime(() =>
			{
				// Disabling the button first prevents a second click from starting another login
				// task while one is running.
				this.OperaGxButtonLogin.RequestDisabled = true;
				this.Output("operagx_out_start_login");

				this.OperaGxCurrentTask = this.OAUTH2_GetToken_ASync(); // when token changes, kick off the task
			});

			this.OperaGxButtonView.OnButtonClick.DoEveryTime(() =>
			{
				// A no-op until an edit address has been set.
				if (!string.IsNullOrEmpty(this.OperaGxEditUrl))
				{
					IDE.OpenOperaGXBrowser(this.OperaGxEditUrl);
				}
			});

			// zip packages or packages which already have authorisation don't need to wait for reauthorisation
			bool doCompile = m_OperaGxPackageType == Preferences.OperaGXPackageChoice.OperaGXPackage_Zip || m_operaGxAuthorization.AlreadyAuthorized;

			// disable/enable buttons initially
			this.OperaGxButtonView.RequestDisabled = true;
			// The login button is enabled only when the user must sign in first; the view button
			// stays disabled until an upload succeeds.
			this.OperaGxButtonLogin.RequestDisabled = doCompile;

			// go straight to compile when already authorised or packaging a zip
			if (doCompile)
			{
				if (m_OperaGxPackageType != Preferences.OperaGXPackageChoice.OperaGXPackage_Zip) 
				{
					// for game and mod configurations with accounts that have valid access tokens to speed up
					// the process, otherwise we go straight to the authorize state
					this.OperaGxCurrentTask = this.OAUTH2_Reauthorise_CompileAndUpload();
				}
				else
				{
					// zip packages are compiled without uploading
					this.OperaGxCurrentTask = this.Zip_Compile();
				}
			}

			// The window is added and focused only after its handlers are wired, so a close or
			// click cannot arrive before they exist.
			Package.WindowManager.AddWindow(OperaGxWindow, false, true);
			Package.WindowManager.SetFocus(OperaGxWindow, true, false);

			// The environment note is printed only when the custom_env feature is on and the
			// package will be uploaded.
			if (IDE.IsFeatureEnabled("custom_env") 
				&& m_OperaGxPackageType != Preferences.OperaGXPackageChoice.OperaGXPackage_Zip)
			{
				// we should print the 'active' environment as it's gets set at startup
				this.Output("opera_env_current_env", OperaGxEnvironmentsManager.OperaGXEnvironment);
			}
		}

		/// <summary>
		/// Runs on a worker thread: checks authorisation and cancellation, syncs settings and
		/// validates the project id for uploads, runs the build on the main loop and waits for it,
		/// then uploads and deletes the temporary zip.
		/// </summary>
		private bool DoGameCompileAndUpload()
		{
			// Stays false on every early exit; it becomes true after a successful upload or a
			// saved zip.
			bool ret = false;

			// before this method is called this._operaGxAuthorization has got a valid non-null token, of course
			// if this is not true that is an authorisation bug.
			//
			// this method is intended to be re-entrant so return false if not set
			if (m_operaGxAuthorization.AlreadyAuthorized == false && m_OperaGxPackageType != Preferences.OperaGXPackageChoice.OperaGXPackage_Zip)
			{
				return ret;
			}

			// before doing any compilation or syncing...
			if (this.OperaGxCancelToken.IsCancellationRequested || this.OperaGxCancelToken.IsCancellationRequested)
			{
				return ret;
			}

			// attempt to perform settings sync before we validate the project uid
			var operaGXOptions = Common.GetPlatformOptions<GMOperaGXOptions>();
			// Ternary expressions resolve to a single base type,
			// so resolve the mediator to the only base type it implements
			OperaGxSettingsMediator mediator;
			var operaGXAdapter = operaGXOptions.adapter<GMOperaGXOptionsAdapter>();
			// Game packages use the Game mediator seeded with the game options, and every other
			// kind uses the Mod mediator seeded with the mod options.
			if (GamePackageOperaGx) {
				mediator = OperaGxSettingsMediator.Game;
				mediator.SetInitialState(operaGXAdapter.GameOptions);
			}
			else 
			{
				mediator = OperaGxSettingsMediator.Mod;
				mediator.SetInitialState(operaGXAdapter.ModOptions);
			}
			// Stored so the window close handler can report a cancelled upload to the same
			// mediator.
			m_operaGxSettingsMediator = mediator;
			
			// no syncing for zip
			if (m_OperaGxPackageType != Preferences.OperaGXPackageChoice.OperaGXPackage_Zip)
			{
				this.Output("operagx_synchronized");
				// Resetting both flags prevents a failure left over from an earlier run from
				// stopping this one; OnSynchronizationFailed sets them again if this sync fails.
				operaGxSynchronizationFailed = operaGxSynchronizationCancelled = false;

				// mediate dialog vs sync effectively starting/stopping
				mediator.SynchronizeWithGxc(true);
				// Busy-waits on this worker thread until the mediator reports the sync has
				// stopped, checking the cancel token each pass; a cancel returns false before
				// anything is compiled.
				while (mediator.SettingsSyncIsOn)
				{
					Thread.Sleep(1);

					if (this.OperaGxCancelToken.IsCancellationRequested)
					{
						return ret;
					}
				}
				// A cancelled sync closes the whole window on the next post-input pass of the main
				// loop, while any other failure only prints a message and leaves the window open.
				if (operaGxSynchronizationFailed)
				{
					if (operaGxSynchronizationCancelled)
					{
						// close the entire Opera GX upload window
						WindowManager.OnPostInput.DoOnce(() => OperaGxWindow?.Close(eWindowCloseReason.UserAction));
					}
					else
					{
						this.Output("operagx_out_sync_failed");
					}
					return ret;
				}

				// Only game packages need the unique project id; a failed or refused check closes
				// the window and returns without compiling.
				if (GamePackageOperaGx && !mediator.ValidateUniqueProjectIdAndWait())
				{
					WindowManager.OnPostInput.DoOnce(() => OperaGxWindow?.Close(eWindowCloseReason.UserAction));
					return false;
				}
			}

			this.Output("operagx_out_compiling");

			// Signalled by the build completion callback so this worker thread can block until the
			// main-loop build has finished.
			AutoResetEvent handle = new AutoResetEvent(false);

			// Temporary package in the runtime's destination folder: for a project named Demo and
			// Next() returning 42 the file is Demo-42.zip.
			string filename = FileAPIPath.Combine(Common.DestFolder(m_operaGxRuntime), string.Format("{0}-{1}.zip", Common.ProjectName, m_operaGxRandom.Next()));

			bool sizeIsCorrect = false;

			Log.WriteLine(eLog.Info, "Adding Compilation to Main Thread");
			// All build setup and the build file are written on the main loop's pre-process pass,
			// once; this thread only waits for the handle below.
			WindowManager.OnPreProcess.DoOnce((delta) =>
			{
				Log.WriteLine(eLog.Info, "Starting Compilation to Main Thread");

				Log.WriteLine(eLog.Info, "Compilation: Setting BuildActive");
				// Set here, on the main loop; DoGameCompileAndUploadWithStateReset puts it back to
				// Nothing after this method returns.
				Common.BuildActive = eBuildType.Package;

				// setup
				Log.WriteLine(eLog.Info, "Compilation: WriteMacros");
				// Macros, operagx and steam preferences and the target options are all written
				// before the environment is created and the build file written.
				Common.WriteMacros();

				Log.WriteLine(eLog.Info, "Compilation: WriteOperaGXPreferences");
				Preferences.WriteOperaGXPreferences();

				Log.WriteLine(eLog.Info, "Compilation: WriteTargetOptions");
				Common.WriteTargetOptions(m_operaGxRuntime, null);

				Log.WriteLine(eLog.Info, "Compilation: WriteSteamPreferences");
				Preferences.WriteSteamPreferences();

				var envVars = Common.CreateDefaultEnvironment(m_operaGxRuntime);
				// The three Cronus runtimes build through the gmrt toolchain and
				// WriteToCronusBuildFile; this branch returns from the callback after starting
				// that build, so the settings below apply only to other runtimes.
				if (m_operaGxRuntime == "Cronus" || m_operaGxRuntime == "CronusVM" || m_operaGxRuntime == "CronusNode") 
				{
					// Debug selects the Debug folder and the gmrtd executable name, any other
					// build type selects Release and gmrt.
					bool isDebug = Preferences.cronus_platform_preferences.cronus_compiler_buildtype == "Debug";

					string toolchain_path = FileAPIPath.GetFullPath(Preferences.cronus_platform_preferences.cronus_toolchain_path);

					// A development toolchain path keeps its wasm libraries in a deeper folder, so
					// libs_wasm32-emscripten/NATIVE is appended before the bin lookup.
					if (Common.IsGMRTDevPath(toolchain_path))
					{
						//running from the dev-bin path, so update toolchain_path to the new path
						toolchain_path = FileAPIPath.Combine(toolchain_path, "libs_wasm32-emscripten", "NATIVE");
					}

					string toolchain_dir = FileAPIPath.Combine(toolchain_path, isDebug ? "Debug" : "Release", "bin");

					string toolchain_third_party_dir = FileAPIPath.Combine(toolchain_path, "third_party");

                    // For example a Release build on Windows resolves to
                    // <toolchain>/Release/bin/gmrt.exe and a Debug build on Linux to
                    // <toolchain>/Debug/bin/gmrtd.
                    string toolchain = FileAPIPath.Combine(toolchain_dir, "gmrt" + (isDebug ? "d" : "") + (CoreApp.OSType == global::Core.CoreOS.OSType.Windows ? ".exe" : ""));

					// The toolchain cache lives in a fixed folder under the user's Documents
					// folder.
					string cache = FileAPIPath.Combine(
						Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
						"GameMaker",
						"Cache"
					);



					// Each argument quotes its own value; blank entries are dropped when the list
					// is joined with spaces into the args variable.
					var cmd_args = new List<string>();
					cmd_args.Add("-pkg=\"" + Common.ToLiteral(filename) + "\"");
					cmd_args.Add("--emsdk=\"" + Preferences.cronus_platform_preferences.emsdk_dir + "\"");
					cmd_args.Add("--launch-type=exe");
					// The CronusNode runtime builds for node and adds a --node argument; the other
					// two Cronus runtimes build for the browser.
					bool isNode = m_operaGxRuntime == "CronusNode";
					string platform;
					if (isNode)
					{
						//a node build but for wasm
						var node_dir = FileAPIPath.Combine(
							MacroExpansion.Expand("${user_directory}"),
							"node"
						);

						string node_executable = "";
						// The node executable sits under ${user_directory}/node: node/node.exe on
						// Windows and node/bin/node on Mac and Linux; any other OS throws
						// NotImplementedException inside the main-loop callback.
						switch (CoreApp.OSType)
						{
							case global::Core.CoreOS.OSType.Windows:
								node_executable = Path.Combine(node_dir, "node", "node.exe");
								break;
							case global::Core.CoreOS.OSType.Mac:
								node_executable = Path.Combine(node_dir, "node", "bin", "node");
								break;
							case global::Core.CoreOS.OSType.Linux:
								node_executable = Path.Combine(node_dir, "node", "bin", "node");
								break;
							default:
								//we don't support anything else
								Console.WriteLine("Node compilation is not supported for this platform");
								throw new NotImplementedException();
						}
						cmd_args.Add("--node=\"" + node_executable + "\"");
						// The platform value is two steps separated by a semicolon: a build step
						// followed by a package step.
						platform = "Build-native-wasm32-node;Package-wasm32-browser";

					}
					else
					{
						//web browser build
						platform = "Build-native-wasm32-browser;Package-wasm32-browser";
					}

					envVars["gmrt"] = toolchain;
					envVars["cache-dir"] = cache;
					// For example, args becomes -pkg="<temp zip>" --emsdk="<emsdk dir>"
					// --launch-type=exe, with --node="<path>" appended for CronusNode.
					envVars["args"] = string.Join(" ",
						cmd_args.Where(s => !string.IsNullOrWhiteSpace(s))
					);
					
					// Because the completion is an async lambda, handle.Set runs only after the
					// size check has been awaited, so sizeIsCorrect is final by the time the
					// waiting thread resumes.
					Common.WriteToCronusBuildFile(envVars, isDebug, platform, async _exitcode =>
					{
						SendExitCodeToConsole(_exitcode);

						OutputCompilationResult(_exitcode);

						Log.WriteLine(eLog.Info, "Compilation: finished - {0}", _exitcode);

						// have we got something to upload?
						if (FileIO.CheckFileExists(filename))
						{
							// Upload packages are size-checked; ProcessComplete runs with an empty
							// m_buildPath, so it only deactivates the module, resets BuildActive
							// and prints the result, while the upload itself happens afterwards on
							// the waiting thread.
							if (m_OperaGxPackageType != Preferences.OperaGXPackageChoice.OperaGXPackage_Zip)
							{
								sizeIsCorrect = await operaGxSizeAnalyzer.UploadingIsAllowedFor(filename, GamePackageOperaGx);
								ProcessComplete(0);
							}
							else
							{
								// save zip file and stop here
								ISaveFileDialog saveFileDialog = FileSystem.SaveFileDialog();
								const string extensionWithDot = ".zip";
								string tag = Language.GetString("FileFilters_CompressedApp");
								saveFileDialog.Filters.Add(new Tuple<string, string>(tag, $"*{extensionWithDot}"));
								saveFileDialog.FileName = $"{Common.ProjectName}{extensionWithDot}";
								saveFileDialog.ShowDialog(((_a, _b) =>
								{
									m_buildPath = _a as string;
									// The third argument lets the move overwrite an existing file
									// at the chosen path.
									System.IO.File.Move(filename, m_buildPath, true);
									Output("Finished ZIP saved to {0}", m_buildPath);
									ret = true;

									// run default completion method
									ProcessComplete(0);
								}), (_a, _b, _c) =>
								{
									Log.WriteLine(eLog.Default, "Packaging cancelled");
									Output("Packaging cancelled");
								});
							}
						}

						// unblock the Main Thread
						handle.Set();
					}, false);
					// Leaves the main-loop callback; the non-Cronus settings below are never
					// applied to a Cronus build.
					return;
				}
				// top level macros should get set during the Expand being done inside WriteToBuildFile
				envVars["verbose"] = Common.Verbose;
				// The compiled project goes to <dest folder>/<project>.win, while targetFile is
				// the temporary zip named above.
				envVars["compile_output_file_name"] = Common.ToLiteral(FileAPIPath.Combine(Common.DestFolder(m_operaGxRuntime), Common.ProjectName + ".win"));
				envVars["targetFile"] = Common.ToLiteral(filename);
				// Game packages take the next game version and every other kind the next mod
				// version.
				envVars["opera_gx_package_version"] = GamePackageOperaGx ? operaGXOptions.option_operagx_next_version : operaGXOptions.option_operagx_mod_next_version;

				if (m_OperaGxPackageType == Preferences.OperaGXPackageChoice.OperaGXPackage_Wallpaper)
				{
					// Wallpaper packages get two extra flags, passed as the string "True".
					envVars["IsLiveWallpaper"] = "True";
					envVars["OutputAllShaders"] = "True";
				}
				// The build receives the enum member name, such as OperaGXPackage_Wallpaper.
				envVars["package_type"] = m_OperaGxPackageType.ToString();
				Log.WriteLine(eLog.Info, "Compilation: WriteToBuildFile");
				// Same completion logic as the Cronus branch above: console result, failure
				// message, size check or zip save, then handle.Set.
				Common.WriteToBuildFile(envVars, "OperaGX Package", async (_exitcode) => 
				{
					SendExitCodeToConsole(_exitcode);

					OutputCompilationResult(_exitcode);
					Log.WriteLine(eLog.Info, "Compilation: finished - {0}", _exitcode);

					// have we got something to upload?
					if (FileIO.CheckFileExists(filename))
					{
						if (m_OperaGxPackageType != Preferences.OperaGXPackageChoice.OperaGXPackage_Zip)
						{
							sizeIsCorrect = await operaGxSizeAnalyzer.UploadingIsAllowedFor(filename, GamePackageOperaGx);
							ProcessComplete(0);
						}
						else
						{
							// save zip file and stop here
							ISaveFileDialog saveFileDialog = FileSystem.SaveFileDialog();
							const string extensionWithDot = ".zip";
							string tag = Language.GetString("FileFilters_CompressedApp");
							saveFileDialog.Filters.Add(new Tuple<string, string>(tag, $"*{extensionWithDot}"));
							saveFileDialog.FileName = $"{Common.ProjectName}{extensionWithDot}";
							saveFileDialog.ShowDialog(((_a, _b) =>
							{
								m_buildPath = _a as string;
								System.IO.File.Move(filename, m_buildPath, true);
								Output("Finished ZIP saved to {0}", m_buildPath);
								ret = true;

								// run default completion method
								ProcessComplete(0);
							}), (_a, _b, _c) =>
							{
								Log.WriteLine(eLog.Default, "Packaging cancelled");
								Output("Packaging cancelled");
							});
						}
					}

					// unblock the Main Thread
					handle.Set();
				}, false);
			});

			Log.WriteLine(eLog.Info, "Starting Wait for compilation loop");

			// wait for main thread processing is complete
			while (!handle.WaitOne(500))
			{
				Thread.Sleep(1);

				if (this.OperaGxCancelToken.IsCancellationRequested)
				{
					break;
				}
			}

			Log.WriteLine(eLog.Info, "Finished Wait for compilation loop");

			// sizeIsCorrect becomes true only when a non-zip build produced its file and the
			// analyzer allowed it, so zip packages always return here, with ret as the save
			// callback has left it.
			if (!sizeIsCorrect)
			{
				return ret;
			}

			// kick off upload task
			if (!this.OperaGxCancelToken.IsCancellationRequested 
				&& this.m_OperaGxPackageType != Preferences.OperaGXPackageChoice.OperaGXPackage_Zip
				&& GXC_UploadGame(MacroExpansion.Expand("${gxc_server}"), filename, this.m_OperaGxPackageType))
			{
				WindowManager.OnPostInput.DoOnce(() => OperaGxButtonView.RequestDisabled = false);
				ret = true;
			}
			
			// Reached only when the size check passed; the temporary zip is then removed whether
			// or not the upload succeeded.
			if (m_OperaGxPackageType != Preferences.OperaGXPackageChoice.OperaGXPackage_Zip)
			{
				// delete
				if (FileIO.CheckFileExists(filename))
				{
					FileIO.DeleteFile(filename);
				}
			}

			return ret;
		}

		/// <summary>
		/// Subscribed in the constructor to both mediators' failure events; the flags are read by
		/// DoGameCompileAndUpload once the sync loop ends.
		/// </summary>
		void OnSynchronizationFailed(bool _cancelled)
		{
			operaGxSynchronizationFailed = true;
			operaGxSynchronizationCancelled = _cancelled;
		}

		/// <summary>
		/// Prints a message only for a non-zero exit code; success is reported by
		/// SendExitCodeToConsole.
		/// </summary>
		private void OutputCompilationResult(int _exitcode)
		{
			if (_exitcode != 0)
			{
				Output("operagx_out_compilationbeforeupload_failed");
				return;
			}
		}

		private async Task<bool> OAUTH2_GetToken_ASync()
		{
			// The authorisation object receives DoGameCompileAndUploadWithStateReset as the action
			// to run after login; the caller stores the returned task in OperaGxCurrentTask.
			return await this.m_operaGxAuthorization.OAUTH2_GetToken_ASync_Act(this.DoGameCompileAndUploadWithStateReset);
		}

		private async Task<bool> OAUTH2_Reauthorise_CompileAndUpload()
		{
			// Used when the account already holds tokens, passing the same compile and upload
			// action to the reauthorisation flow.
			return await this.m_operaGxAuthorization.OAUTH2_Reauthorise_Act(DoGameCompileAndUploadWithStateReset);
		}

		private async Task<bool> Zip_Compile()
		{
			// Runs the compile on a worker thread with the window's cancel token; if that token is
			// already cancelled when StartNew is called the delegate never runs and awaiting the
			// task throws.
			return await Task.Factory.StartNew<bool>(() =>
			{
				// compile the zip
				bool ret = this.DoGameCompileAndUploadWithStateReset();

				// close everything
				OperaGxWindow.Close(eWindowCloseReason.UserAction);
				
				return ret;

			}, this.OperaGxCancelToken.Token);
		}

		/// <summary>
		/// Resets Common.BuildActive to Nothing after every attempt, success or failure, so
		/// Initialise does not reject the next packaging request as already packaging.
		/// </summary>
		private bool DoGameCompileAndUploadWithStateReset()
		{
			bool result;
			// kick off a compilation and upload to Opera GX
			result = this.DoGameCompileAndUpload();
			
			// tidy for any next time
			Common.BuildActive = eBuildType.Nothing;

			return result;
		}

		private bool GXC_UploadGame(string serverURL, string filename, Preferences.OperaGXPackageChoice _packageType)
		{
			// The strategy receives this module for its output and the shared authorisation object
			// for its tokens.
			OperaGxUploadGameStrategy uploadGameStrategy = new OperaGxUploadGameStrategy(serverURL, filename, this, m_operaGxAuthorization);
			return OperaGxUploadGame(uploadGameStrategy, _packageType);
		}

		// Performs an upload using the given OperaGxUploadGameStrategy.
		// If the first attempt fails (and the failure was encountered AFTER the content stream started being read),
		// a second attempt is performed.
		// For this second attempt, the factory used to create the byte array content of the request is changed to the ByteArray provider,
		// since there are some environments where the progressable stream content provider fails.
		private bool OperaGxUploadGame(IOperaGxUploadGameStrategy uploadGameStrategy, Preferences.OperaGXPackageChoice _packageType)
		{
			// The stream factory reports progress to the window's bar; the byte array factory is
			// only used for the retry.
			var streamFactory = new OperaGxProgressableStreamContentFactory(m_operaGxProgressBar);
			var byteFactory = new OperaGxByteArrayContentFactory();

			uploadGameStrategy.ContentFactory = streamFactory;
			bool result = uploadGameStrategy.Upload(_packageType);

			// A first success returns at once and the fallback factory is never used.
			if (result == true)
			{
				return result;
			}

			// If an HTTP exception / timeout occurs before the stream content is read, a retry is not performed since these are not expected failures from the `ProgressableStreamContent` provider.
			bool shouldAttemptStreamReadFallback = uploadGameStrategy.contentStreamReadingStatus != ContentStreamReadingStatus.NotStarted;
			if (!shouldAttemptStreamReadFallback)
			{
				return result;
			}
			
			// The retry resets and later completes the progress display around the second upload
			// attempt.
			IndicateFallbackUploadingStart();
			uploadGameStrategy.ContentFactory = byteFactory;
			result = uploadGameStrategy.Upload(_packageType);
			IndicateFallbackUploadingEnd();

			return result;
		}

		/// <summary>
		/// Resets the window's progress bar to zero and tells the user a second attempt is
		/// starting.
		/// </summary>
		private void IndicateFallbackUploadingStart()
		{
			m_operaGxProgressBar.ProgressValue = 0;
			Output("Failed to upload. Trying again...");

			// Needed because of a "feature" which completes the previous upload progress on window layout.
			WindowManager.OnPostLayout.DoOnce(() => IDE.WindowManager.UpdateProgressBar("FallbackUploading", 0));
		}

		/// <summary>
		/// Marks the fallback attempt as finished on the window's bar and completes the IDE
		/// progress entry named FallbackUploading.
		/// </summary>
		private void IndicateFallbackUploadingEnd()
		{
			m_operaGxProgressBar.ProgressValue = 1;

			// Needed because of a "feature" which otherwise completes PackageUploading progress on window layout.
			WindowManager.OnPostLayout.DoOnce(() => IDE.WindowManager.CompleteProgressBar("FallbackUploading", false));
		}

		private IOperaGxRequestHandlerStrategy operaGxRequestHandler = new OperaGxProjectGuidTakenRequestHandler();

		public PackageProgram() {
			// The OAuth server and scopes are passed as macro strings; the size analyzer shares
			// this authorisation object.
			m_operaGxAuthorization = new OperaAuthorization(this, new OperaGxErrorMessageHandler(this, Language.GetString),
				"${gxc_oauth_server}",
				"${gxc_env_scopes}");

			this.operaGxSizeAnalyzer = new OperaGxGameSizeAnalyzer(this.m_operaGxAuthorization);
			
			// Both mediators are shared objects, so this instance subscribes to the failure events
			// of each.
			OperaGxSettingsMediator.Game.SynchronizationFailed.DoEveryTime(OnSynchronizationFailed);
			OperaGxSettingsMediator.Mod.SynchronizationFailed.DoEveryTime(OnSynchronizationFailed);
		}
		/// <summary>
		/// Completion passed to every build: on exit code 0 it browses to m_buildPath when set,
		/// then always clears the path, deactivates the module, resets BuildActive and prints the
		/// result.
		/// </summary>
		public void ProcessComplete(int _exitcode)
		{
			// A non-zero exit code or an empty path skips browsing, as for iOS and tvOS builds,
			// which pass "no_path" and never set m_buildPath.
			if ((_exitcode == 0) && !string.IsNullOrEmpty(m_buildPath))
			{
				m_browseFileStrategy.Browse(m_buildPath);
			}
			m_buildPath = "";
			PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
			Common.BuildActive = eBuildType.Nothing;
			SendExitCodeToConsole(_exitcode);
		}

		/// <summary>
		/// Console lines stay fixed strings, not localised ones, so they read the same whatever
		/// language the IDE uses.
		/// </summary>
		private static void SendExitCodeToConsole(int _exitcode)
		{
			if (_exitcode == 0)
			{
				StudioConsole.WriteLine(eOutputStream.Information, PACKAGE_COMPLETE);
			}
			else
			{
				StudioConsole.WriteLine(eOutputStream.Information, PACKAGE_FAILED);
				StudioConsole.WriteLine(eOutputStream.Information, PACKAGE_FAILED_MORE_INFO);
			}
		}

		/// <summary>
		/// It Adds _key + _object to the list of _entries
		/// </summary>
		/// If the _object is an ArrayList, it adds its children entries as follows:
		/// _key == MyArray, {val1, val2, val3} --> _entries = [MyArray.Count, 3, MyArray.0, val1, MyArray.1, val2, MyArray.2, val3]
		/// I'll call '_key' this.prefix hereafter.
		/// If some element of the ArrayList is, in turn, another ArrayList it is recursively decomposed.
		/// If the _object found is a Dictionary itself, addDictionaryToEntries is called with the _key prefix.
		public static void AddObjectToEntries(List<string> _entries, string _key, object _object)
		{
			// ArrayList is tested before the dictionary; any other object, including strings and
			// numbers, becomes a leaf written as the key followed by its ToString().
			ArrayList _nestedArray = _object as ArrayList;
			var _nestedDictionary = _object as Dictionary<string, object>;
			if(_nestedArray != null)
			{
				_entries.Add($"{_key}.Count");
				_entries.Add(_nestedArray.Count.ToString());
				
				int _index = 0;
				foreach (object _element in _nestedArray)
				{
					string _elementKey = $"{_key}.{_index}";
					AddObjectToEntries(_entries, _elementKey, _element);
					++_index;
				}

			}
			else if(_nestedDictionary != null)
			{
				// A nested dictionary continues with the current key as prefix: key "a" holding
				// {x: 1} adds "a.x" then "1".
				AddDictionaryToEntries(_entries, _nestedDictionary, _key);
			}
			else
			{
				_entries.Add(_key);
				_entries.Add(_object.ToString());
			}
		}

		/// <summary>
		/// It iteratively adds the (key, value) pairs of a _json dictionary to the list _entries as required by IDE.Analytics_Send (see below).
		/// </summary>
		/// If one value is nested, given the key k it adds the (key*, value*) pairs as follows: {k.0, v.0}, {k.1, v.1}, ... {k.i, v.i}, where:
		/// - key* == k + "." + current_key,
		/// - value* == current_value for a leaf; otherwise it is decomposed recursively.

		public static void AddDictionaryToEntries(List<string> _entries, Dictionary<string, object> _json, string _keyPrefix = "")
		{
			// The entry list is flat and alternates key and value, which is the shape
			// IDE.Analytics_Send receives.
			foreach (var kvp in _json)
			{
				//those are redundant
				if (kvp.Key == "id" || kvp.Key == "modelName" || kvp.Key == "mvc" || kvp.Key == "name")
				{
					continue;
				}

				// With an empty prefix the key stays bare; with prefix "device" the key option_x
				// becomes device.option_x.
				var _key = string.IsNullOrEmpty(_keyPrefix) ? kvp.Key : $"{_keyPrefix}.{kvp.Key}";
				// A null value is dropped entirely, so neither its key nor a value is added.
				if (kvp.Value != null)
				{
					AddObjectToEntries(_entries, _key, kvp.Value);
				}
			}
		}


		/// <summary>
		/// Sends the summary (JSON format) of all the elements used for the build to the server.
		/// </summary>

		public static void SendBuildEvent()
		{
			// Collects platform, runtime, device, language, project name, package type, region,
			// culture, sprite type counts, flattened main options and device settings, plus game
			// names for operagx and reddit, then sends them as the create_executable event.
			var _entries = new List<string>();
			//analytics events vary based on what's happening
			string platform = Platform;
			// A Test platform is reported as the platform actually being tested.
			if ("Test" == platform)
			{
				platform = TestPlatform_Actual;
			}

			_entries.Add("platform");
			_entries.Add(platform);
			
			_entries.Add("runtime");
			_entries.Add(TargetManager.Runtime);

			_entries.Add("device");
			_entries.Add(Device);

			var _installedCulture = CultureInfo.InstalledUICulture;
			_entries.Add("language");
			_entries.Add(_installedCulture.TwoLetterISOLanguageName);

			_entries.Add("projectName");
			_entries.Add(MacroExpansion.Expand("${project_name}"));

			_entries.Add("packageType");
			_entries.Add(Common.PackageType);

			RegionInfo _currentRegion = RegionInfo.CurrentRegion;
			_entries.Add("country");
			_entries.Add(_currentRegion.TwoLetterISORegionName);
			_entries.Add("culture");
			_entries.Add(_installedCulture.ToString());

			var sprites = ProjectManager.Current.GetResourcesByType<GMSprite>()
				?.Select(_x => _x as GMSprite);
			// Each count is a separate pass over the project's sprites, one per sprite type.
			int nbSpine2D = sprites.Where((_sp) => _sp.type == eGMSpriteType.Spine).Count();
			int nbSWF = sprites.Where((_sp) => _sp.type == eGMSpriteType.SWF).Count();
			int nbSVG = sprites.Where((_sp) => _sp.type == eGMSpriteType.Vector).Count();

			_entries.Add("Spine assets");
			_entries.Add(nbSpine2D.ToString());

			_entries.Add("SWF assets");
			_entries.Add(nbSWF.ToString());

			_entries.Add("SVG assets");
			_entries.Add(nbSVG.ToString());


			// The options are serialised to JSON and parsed back into a dictionary so
			// AddDictionaryToEntries can flatten them with their JSON property names as keys.
			var _options = Common.GetMainOptions();
			var _optionsSerialised = JsonConvert.SerializeObject(_options);
			var _optionsDictionary = SolbeTec.Core.Utils.FileAPI.JsonHelper.DeserializeObject(_optionsSerialised);
			AddDictionaryToEntries(_entries, _optionsDictionary);

			// Device settings come from the current device's entry when present, otherwise from
			// the first saved entry unless the platform is HTML5; with neither, an empty
			// dictionary adds nothing.
			var _mgr = DeviceManager.GetPlatformDeviceManager(platform);
			Dictionary<string, object> _device_manager_dict = _mgr.Save();
			Dictionary<string, object> _device_map = [];
			if (_device_manager_dict.ContainsKey(Device))
			{
				_device_map = _device_manager_dict[Device] as Dictionary<string, object>;
			}
			else if (_device_manager_dict.Count > 0 && platform != "HTML5")
			{
				//this sends back a single dictionary which has the names of the properties as keys! 
				_device_map = _device_manager_dict.First().Value as Dictionary<string, object>;
			}
			AddDictionaryToEntries(_entries, _device_map);

			if (platform == "operagx")
			{
				var _operaGXOptions = Common.GetPlatformOptions<GMOperaGXOptions>();
				_entries.Add("gameName");
				_entries.Add(_operaGXOptions.option_operagx_game_name);
				_entries.Add("modName");
				_entries.Add(_operaGXOptions.option_operagx_mod_game_name);
			}

			if (platform == "reddit")
			{
				var _redditOptions = Common.GetPlatformOptions<GMRedditOptions>();
				_entries.Add("gameName");
				_entries.Add(_redditOptions.option_reddit_game_name);
			}

			IDE.Analytics_Send("create_executable", _entries.ToArray());

			// The platform is recorded as a one-element JSON array string, for example [ "android"
			// ].
			IDE.Analytics.ProfileUnion("Module Create", $"[ \"{platform}\" ]");
		}


		/// <summary>
		/// Writes macros, Android preferences and target options, then starts the Android build
		/// into the chosen file; missing platform options stop the build and deactivate the module.
		/// </summary>
		private void DoAndroidPackageBuild(string runtime, string build_type, string path, OnCmdCompletion _complete)
		{
			Common.WriteMacros();
			Preferences.WriteAndroidPreferences();
			Common.WriteAndroidTargetOptions(runtime);

			// save target & security + version
			string build_info = string.Format("/m=android {0}", Targets.TargetMask[Platform]);

			GMAndroidOptions options = Common.GetPlatformOptions<GMAndroidOptions>();

			if (options == null)
			{
				PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
				Common.BuildActive = eBuildType.Nothing;
				return;
			}

			var envVars = Common.CreateDefaultEnvironment(runtime);
			// top level macros should get set during the Expand being done inside WriteToBuildFile
			envVars["targetFile"] = Common.ToLiteral(path);
			envVars["verbose"] = Common.Verbose;
			envVars["compile_output_file_name"] = Common.ToLiteral(FileAPIPath.Combine(Common.DestFolder(runtime),
				Common.ProjectName + ".win"));
			// Tells the build whether the project has any shaders, as the strings TRUE or FALSE.
			envVars["useShaders"] = ProjectInfo.Current.GetResourcesByType<GMShader>().Any() ? "TRUE" : "FALSE";
			// True only when the module was opened with exactly one parameter, the string
			// PackageAndLaunch; bool.ToString gives "True" or "False".
			envVars["package_launch"] = ((Package.Params.Length == 1 && Package.Params[0] is string &&
			                              Package.Params[0].ToString() == "PackageAndLaunch") == true).ToString();
			this.m_buildPath = path;
			Common.WriteToBuildFile(envVars, "Android Package", _complete);
		}


		/// <summary>
		/// Offers APK and App Bundle filters with the project name as default; Common.PackageType
		/// is built from the chosen file's extension.
		/// </summary>
		internal void PackageAndroid(string runtime, PackagingFunction _pf)
		{
			// no device but we'll save project
			IDE.SaveProjectIncremental((_success, _serialiseException) =>
			{
				if (!_success)
				{
					return;
				}

				ISaveFileDialog saveFileDialog = FileSystem.SaveFileDialog();

				saveFileDialog.Filters.Add(
					new Tuple<string, string>(Language.GetString("FileFilters_Info", "Android APK"), "*.apk"));
				saveFileDialog.Filters.Add(
					new Tuple<string, string>(Language.GetString("FileFilters_Info", "Android App Bundle"), "*.aab"));
				saveFileDialog.FileName = $"{Common.ProjectName}.apk";
				saveFileDialog.MessageString = Language.GetString("FileFilter_AndroidCreateExeMessage");
				saveFileDialog.ShowDialog((_a, _b) =>
				{
					string filename = (string)_a;
					string extension = FileIO.GetExtension(filename);
					Common.PackageType = $"Android {extension}";
					_pf(runtime, "Package", filename, ProcessComplete);
				}, (_a, _c, _b) =>
				{
					Log.WriteLine(eLog.Default, "Packaging cancelled");
					Common.BuildActive = eBuildType.Nothing;
				});
			});
		}

		/// <summary>
		/// The Show preference asks the user: OK packages loose files and No a zip; any other
		/// result ends the build and deactivates the module.
		/// </summary>
		internal void PackageHTML5(string runtime, PackagingFunction _pf)
		{
			IDE.SaveProjectIncremental((_result, _serialiseException) =>
			{
				if (!_result) return;

				Preferences.HTML5PackageChoice _ = Preferences.html5_preferences.default_packaging_choice;

				if (Preferences.HTML5PackageChoice.HTML5Package_Show == _)
				{
					// ask user
					ConfirmDialog.ShowDialog("HTML5PackageType",
						(_result) =>
						{
							switch (_result)
							{
								case eResult.OK:
									SavePackage(runtime, Preferences.HTML5PackageChoice.HTML5Package_LooseFiles, _pf);
									break;
								case eResult.No:
									SavePackage(runtime, Preferences.HTML5PackageChoice.HTML5Package_Zip, _pf);
									break;
								default:
									//cancelled
									Common.BuildActive = eBuildType.Nothing;
									PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
									break;
							}

						}, null, null, "machine.Platform Settings.HTML5.choice");
				}
				else
				{
					// use what we have explicitly requested
					SavePackage(runtime, _, _pf);
				}
			});
		}

		/// <summary>
		/// build_type arrives as "zip" or "folder" from SavePackage and is passed on as targetType.
		/// </summary>
		private void DoHTML5PackageBuild(string runtime, string build_type, string path, OnCmdCompletion _complete)
		{
			GMHtml5Options options = Common.GetPlatformOptions<GMHtml5Options>();
			if (options == null)
			{
				PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
				Common.BuildActive = eBuildType.Nothing;
				return;
			}

			Common.WriteMacros();
			Common.WriteTargetOptions(runtime);

			var envVars = Common.CreateDefaultEnvironment(runtime);

			envVars["targetFile"] = Common.ToLiteral(path);
			envVars["targetType"] = build_type;
			envVars["verbose"] = Common.Verbose;
			envVars["compile_output_file_name"] = Common.ToLiteral(FileAPIPath.Combine(Common.DestFolder(runtime), Common.ProjectName + ".win"));

			this.m_buildPath = path;

			Common.WriteToBuildFile(envVars, "HTML5 Package", _complete);
		}

		/// <summary>
		/// Zip packages ask for a file name; loose-file packages ask for a folder, starting in the
		/// last folder used.
		/// </summary>
		void SavePackage(string runtime, Preferences.HTML5PackageChoice _type, PackagingFunction _pf)
		{
			string filename = "";

			if (_type == Preferences.HTML5PackageChoice.HTML5Package_Zip)
			{
				ISaveFileDialog saveFileDialog = FileSystem.SaveFileDialog();
				saveFileDialog.Filters.Add(new Tuple<string, string>(Language.GetString("FileFilters_HTMLArchive"), "*.zip"));
				saveFileDialog.FileName = Common.ProjectName + ".zip";
				saveFileDialog.ShowDialog((_a, _b) =>
				{
					filename = (string)_a;
					Common.PackageType = "HTML5 .zip";
					_pf(runtime, "zip", filename, ProcessComplete);
				}, (_a, _c, _b) =>
				{
					Log.WriteLine(eLog.Default, "Packaging cancelled");
					Common.BuildActive = eBuildType.Nothing;
				});
			}
			else // loose files
			{
				IOpenFileDialog browseFolderDialog = FileSystem.OpenFileDialog();
				browseFolderDialog.SelectFolder = true;
				browseFolderDialog.InitialDirectory = mLastDirectory;
				browseFolderDialog.MultiSelect = false;
				browseFolderDialog.ShowDialog((_result, _userData) =>
				{
					// Exactly one chosen folder continues the build; any other result is treated
					// as a cancel.
					if (_result is List<string> folders && folders.Count == 1)
					{
						filename = folders[0];

						Common.PackageType = "HTML5 files";
						_pf(runtime, "folder", filename, ProcessComplete);

						// Remembered only after the build has been started for that folder.
						mLastDirectory = filename;

					} else
					{
						// cancelled
						Log.WriteLine(eLog.Default, "Packaging cancelled");
						Common.BuildActive = eBuildType.Nothing;
					}
				}, (_result, _message, _userData) =>
				{
					Log.WriteLine(eLog.Default, "Packaging cancelled");
					Common.BuildActive = eBuildType.Nothing;
				});
			}
		}

		/// <summary>
		/// Writes iOS target options and preferences and starts the build for the device currently
		/// selected in the iOS device manager; no file destination is involved.
		/// </summary>
		public void DoIOSPackageBuild(string runtime, string build_type, string path, OnCmdCompletion _complete)
		{
			GMiOSOptions options = Common.GetPlatformOptions<GMiOSOptions>();
			if (options == null)
			{
				PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
				Common.BuildActive = eBuildType.Nothing;
				return;
			}

			Common.WriteMacros();
			Common.WriteiOSTargetOptions(runtime);
			Preferences.WriteiOSPreferences();

			var envVars = Common.CreateDefaultEnvironment(runtime);
			// top level macros should get set during the Expand being done inside WriteToBuildFile
			envVars["verbose"] = Common.Verbose;
			envVars["compile_output_file_name"] = Common.ToLiteral(FileAPIPath.Combine(Common.DestFolder(runtime),
				Common.ProjectName + ".win"));
			// Both targetDevice and lastTargetDevice receive the same selected device name.
			envVars["targetDevice"] = Common.ToLiteral(DeviceManager.GetPlatformDeviceManager("ios")
				.BuildSelectedDeviceName);
			envVars["lastTargetDevice"] = Common.ToLiteral(DeviceManager.GetPlatformDeviceManager("ios")
				.BuildSelectedDeviceName);

			Common.WriteToBuildFile(envVars, "iOS Package", _complete);
		}

		/// <summary>
		/// No dialog is shown; PackageType gets a " suppressed" suffix when the iOS preference
		/// suppress_build is set.
		/// </summary>
		internal void PackageIOS(string runtime, PackagingFunction _pf)
		{
			// no device but we'll save project
			IDE.SaveProjectIncremental((_success, _serialiseException) =>
			{
				if (!_success)
				{
					return;
				}
				Common.PackageType = "iOS package" + (Preferences.ios_preferences.suppress_build ? " suppressed" : "");
				_pf(runtime, "Package", "no_path", ProcessComplete);
			});
		}

		/// <summary>
		/// Writes Linux and steam preferences and starts the Linux build into the chosen file.
		/// </summary>
		internal void DoLinuxPackageBuild(string runtime, string build_type, string path, OnCmdCompletion _complete)
		{
			GMLinuxOptions options = Common.GetPlatformOptions<GMLinuxOptions>();
			if (options == null)
			{
				PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
				Common.BuildActive = eBuildType.Nothing;
			}

			Common.WriteMacros();
			Common.WriteTargetOptions(runtime);
			Preferences.WriteSteamPreferences();
			Preferences.WriteLinuxPreferences();

			var envVars = Common.CreateDefaultEnvironment(runtime);
			// top level macros should get set during the Expand being done inside WriteToBuildFile
			envVars["verbose"] = Common.Verbose;
			// Unlike the other targets, the compile output for Linux is named <project>.zip.
			envVars["compile_output_file_name"] = Common.ToLiteral(FileAPIPath.Combine(Common.DestFolder(runtime), Common.ProjectName + ".zip"));
			envVars["targetFile"] = Common.ToLiteral(path);
			envVars["package_launch"] = ((Package.Params.Length == 1 && Package.Params[0] is string && Package.Params[0].ToString() == "PackageAndLaunch") == true).ToString();

			m_buildPath = path;
			Common.WriteToBuildFile(envVars, "Linux Package", _complete);
		}

		/// <summary>
		/// Offers AppImage and zip filters with &lt;project&gt;.AppImage as default; PackageType is
		/// built from the chosen extension.
		/// </summary>
		internal void PackageLinux(string runtime, PackagingFunction _pf)
		{
			// no device but we'll save project
			IDE.SaveProjectIncremental((_success, _serialiseException) =>
			{
				if (!_success)
				{
					return;
				}

				const string extensionWithDot = ".AppImage";

				ISaveFileDialog saveFileDialog = FileSystem.SaveFileDialog();
				saveFileDialog.Filters.Add(new Tuple<string, string>(Language.GetString("FileFilters_AppImage"), "*.AppImage"));
				saveFileDialog.Filters.Add(new Tuple<string, string>(Language.GetString("FileFilters_CompressedApp"), "*.zip"));
				saveFileDialog.FileName = $"{Common.ProjectName}{extensionWithDot}";
				saveFileDialog.ShowDialog((_a, _b) =>
				{
					string filename = (string)_a;
					string extension = FileIO.GetExtension(filename);
					Common.PackageType = $"Linux {extension}";
					_pf(runtime, "Package", filename, ProcessComplete);
				}, (_a, _c, _b) =>
				{
					Log.WriteLine(eLog.Default, "Packaging cancelled");
					Common.BuildActive = eBuildType.Nothing;
				});
			});
		}

		/// <summary>
		/// The build label includes build_type, for example "Mac PackageDMG" or "Mac PackageZip".
		/// </summary>
		internal void DoMacPackageBuild(string runtime, string build_type, string path, OnCmdCompletion _complete)
		{
			GMMacOptions options = Common.GetPlatformOptions<GMMacOptions>();
			if (options == null)
			{
				PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
				Common.BuildActive = eBuildType.Nothing;
				return;
			}

			Common.WriteMacros();
			Common.WriteTargetOptions(runtime);
			Preferences.WriteMacPreferences();
			Preferences.WriteSteamPreferences();

			var envVars = Common.CreateDefaultEnvironment(runtime);
			// top level macros should get set during the Expand being done inside WriteToBuildFile
			envVars["verbose"] = Common.Verbose;
			envVars["targetFile"] = Common.ToLiteral(path);
			envVars["compile_output_file_name"] = Common.ToLiteral(FileAPIPath.Combine(Common.DestFolder(runtime), Common.ProjectName + ".win"));
			envVars["package_launch"] = ((Package.Params.Length == 1 && Package.Params[0] is string && Package.Params[0].ToString() == "PackageAndLaunch") == true).ToString();

			m_buildPath = path;
			Common.WriteToBuildFile(envVars, string.Format("Mac {0}", build_type), _complete);
		}

		/// <summary>
		/// App store builds skip the choice and always package as zip; otherwise the Show
		/// preference asks, OK meaning DMG and No meaning zip.
		/// </summary>
		internal void PackageMac(string runtime, PackagingFunction pf)
		{
			// no device but we'll save project
			IDE.SaveProjectIncremental((_success, _serialiseException) =>
			{
				if (!_success)
				{
					return;
				}

				// app store builds are always zipped
				if (Common.GetPlatformOptions<GMMacOptions>().option_mac_build_app_store)
				{
					SavePackage(runtime, pf, Preferences.MacPackageChoice.MacPackage_Zip);
					return;
				}

				Preferences.MacPackageChoice packagingChoice = Preferences.mac_preferences.default_packaging_choice;

				if (packagingChoice == Preferences.MacPackageChoice.MacPackage_Show)
				{
					// ask user
					ConfirmDialog.ShowDialog("MacPackageType",
						(result) =>
						{
							switch (result)
							{
								case eResult.OK:
									SavePackage(runtime, pf, Preferences.MacPackageChoice.MacPackage_Dmg);
									break;
								case eResult.No:
									SavePackage(runtime, pf, Preferences.MacPackageChoice.MacPackage_Zip);
									break;
								default:
									//cancelled
									Common.BuildActive = eBuildType.Nothing;
									PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
									break;
							}
						}, null, null, "machine.Platform Settings.macOS.choice");
				}
				else
				{
					// use what we have explicitly requested
					SavePackage(runtime, pf, packagingChoice);
				}
			});
		}

		/// <summary>
		/// Only the Dmg and Zip choices start a save dialog; any other value does nothing.
		/// </summary>
		private void SavePackage(string runtime, PackagingFunction pf, Preferences.MacPackageChoice packagingChoice)
		{
			switch (packagingChoice)
			{
				case Preferences.MacPackageChoice.MacPackage_Dmg:
					SavePackageDmg(runtime, pf);
					break;
				case Preferences.MacPackageChoice.MacPackage_Zip:
					SavePackageZip(runtime, pf);
					break;
			}
		}

		private void SavePackageDmg(string runtime, PackagingFunction pf)
		{
			const string extensionWithDot = ".dmg";
			const string filterExtension = "*.dmg";
			const string localisationId = "FileFilters_MacDmgApp";
			const string packageType = "PackageDMG";
			PackageMac(runtime, pf, packageType, extensionWithDot, filterExtension, localisationId);
		}

		private void SavePackageZip(string runtime, PackagingFunction pf)
		{
			const string extensionWithDot = ".zip";
			// The filter shows *.app.zip while the default name ends in plain .zip, for example
			// Demo.zip.
			const string filterExtension = "*.app" + extensionWithDot;
			const string localisationId = "FileFilters_MacCompressedApp";
			const string packageType = "PackageZip";
			PackageMac(runtime, pf, packageType, extensionWithDot, filterExtension, localisationId);
		}

		/// <summary>
		/// Shared by both Mac formats: PackageType becomes "macOS " plus the extension, for example
		/// "macOS .dmg", with " suppressed" added when the Mac preference suppress_build is set.
		/// </summary>
		private void PackageMac(string runtime, PackagingFunction pf, string packageType, string fileNameExtension, string filterExtension, string localisationId)
		{
			ISaveFileDialog saveFileDialog = FileSystem.SaveFileDialog();
			saveFileDialog.Filters.Add(new Tuple<string, string>(Language.GetString(localisationId), filterExtension));
			saveFileDialog.FileName = $"{Common.ProjectName}{fileNameExtension}";
			saveFileDialog.ShowDialog((result, userData) =>
			{
				Common.PackageType = $"macOS {fileNameExtension}" + (Preferences.mac_preferences.suppress_build ? " suppressed" : "");
				pf(runtime, packageType, (string)result, ProcessComplete);
			}, (result, message, userData) =>
			{
				Log.WriteLine(eLog.Default, "Packaging cancelled");
				Common.BuildActive = eBuildType.Nothing;
			});
		}

		/// <summary>
		/// Set in Initialise; the Do*PackageBuild methods read Package.Params to decide
		/// package_launch.
		/// </summary>
		public ModulePackage Package { get; private set; }

		/// <summary>
		/// Entry point for a packaging request: rejects re-entry, deals with a running program,
		/// checks project, licence, platform settings and packaging rights, then dispatches on
		/// Platform.
		/// </summary>
		public void Initialise(ModulePackage _ide)
		{
			// A packaging request already in progress makes this activation give up straight away.
			if (Common.BuildActive == eBuildType.PrePackage || Common.BuildActive == eBuildType.Package)
			{
				PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
				return;
			}

			Package = _ide;

			// Another build state, such as a running program, either stops it automatically when
			// the AutoStopBeforePackage preference is set and continues, or deactivates this
			// activation; for Run a dialog is shown whose OK stops the program and calls
			// Initialise again.
			if (Common.BuildActive != eBuildType.Nothing)
			{
				if (SolbeTec.Core.Utils.Preferences.PreferencesManager.Get<bool>("cloud.General Settings.Compiling.AutoStopBeforePackage", false))
				{
					Command.execute("stop_program");
				}
				else
				{
					if (Common.BuildActive == eBuildType.Run)
					{
						ConfirmDialog.ShowDialog("OKCancelDialog",
							result => StopBeforeBuild(result, _ide), "Error_CannotPackage_Message", "Dialog_Confirm",
							"cloud.General Settings.Compiling.AutoStopBeforePackage", true, -1, null, false, typeof(bool));
					}

					PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
					return;
				}
			}

			if (ProjectInfo.Current == null) 
			{
				StudioConsole.WriteLine(eOutputStream.Information, "FAILED : Package Program Complete");
                PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                return;
            }

			if (!Common.CheckProject())
            {
				StudioConsole.WriteLine(eOutputStream.Information, "FAILED : Package Program Complete");
				return;
            }

			string runtime = TargetManager.Runtime;

			if (!Common.CheckSpineLicence("try_package_program", _ide.Params) 
				|| !Common.CheckPlatformSettings(runtime))
			{
				StudioConsole.WriteLine(eOutputStream.Information, "FAILED : Package Program Complete");
				return;
			}

			// Opening the output panel can move focus, so the previously focused gadget is
			// restored afterwards.
			GUIBase oldGadget = _ide.WindowManager.ActiveGadget;

            Command.execute("open_output_panel");

			if (SolbeTec.Core.Utils.Preferences.PreferencesManager.Get<bool>("cloud.General Settings.Compiling.ClearBeforeCompile", false))
			{
				Command.execute("clear_output_panel");
			}

			_ide.WindowManager.SetFocus(oldGadget, true, false);

            m_buildPath = "";
            Common.EnsureFontsGenerated();

            // For ps5, xboxseriesxs and switch2 the check by Platform is replaced by a check under
            // another identifier.
            bool canPackage = IDE.CurrentUser.CanCreatePackage(Platform);
            if (Platform == "ps5") 
				canPackage = IDE.CurrentUser.CanCreatePackage("jasper");
            if (Platform == "xboxseriesxs") 
				canPackage = IDE.CurrentUser.CanCreatePackage("milo");
            if (Platform == "switch2")
                canPackage = IDE.CurrentUser.CanCreatePackage("spud");

            if (!canPackage)
			{
				ConfirmDialog.ShowDialog("ErrorDialog", (_result) =>
				{
					Common.BuildActive = eBuildType.Nothing;
				}, "build_no_packaging_on_platform", "build_no_packaging_on_platform_title");
				return;
			} 
		
			m_browseFileStrategy = BrowseStrategySelector.GetStrategy();

			// PrePackage covers the time the user spends in the save dialogs; each
			// PackagingFunction below switches to Package when the build starts, and the cancel
			// handlers reset to Nothing.
			Common.BuildActive = eBuildType.PrePackage;
			
			// Platform is compared exactly and case-sensitively, as in "Windows", "ios" and
			// "android".
			if ("Windows" == Platform)
			{
				PackageWindows(runtime, (_a, _b, _c, _d) =>
				{
					Common.BuildActive = eBuildType.Package;
					DoWindowsPackageBuild(_a, _b, _c, _d);
				});
			}
            else if ("HTML5" == Platform)
			{
				PackageHTML5(runtime, (_a, _b, _c, _d) =>
				{
					Common.BuildActive = eBuildType.Package;
					DoHTML5PackageBuild(_a, _b, _c, _d);
				});
			}
            else if ("Mac" == Platform)
			{
				PackageMac(runtime, (_a, _b, _c, _d) =>
				{
					Common.BuildActive = eBuildType.Package;
					DoMacPackageBuild(_a, _b, _c, _d);
				});
            }
            else if ("ios" == Platform)
            {
				PackageIOS(runtime, (_a, _b, _c, _d) =>
				{
					Common.BuildActive = eBuildType.Package;
					DoIOSPackageBuild(_a, _b, _c, _d);
				});
            }
			else if ("tvos" == Platform)
			{
				PackageTVOS(runtime, (_a, _b, _c, _d) =>
				{
					Common.BuildActive = eBuildType.Package;
					DoTVOSPackageBuild(_a, _b, _c, _d);
				});
			}
			else if ("android" == Platform)
            {
				PackageAndroid(runtime, (_a, _b, _c, _d) =>
				{
					Common.BuildActive = eBuildType.Package;
					DoAndroidPackageBuild(_a, _b, _c, _d);
				});
			}
            else if ("Linux" == Platform)
			{
                PackageLinux(runtime, (_a, _b, _c, _d) =>
                {
                    Common.BuildActive = eBuildType.Package;
                    DoLinuxPackageBuild(_a, _b, _c, _d);
                });
            }
			else if ("ps4" == Platform)
			{
				PackagePS4(runtime, (_a, _b, _c, _d) =>
				{
					Common.BuildActive = eBuildType.Package;
					DoPS4PackageBuild(_a, _b, _c, _d);
				});
			}
            else if ("ps5" == Platform)
			{
				PackagePS5(runtime, (_a, _b, _c, _d) =>
				{
					Common.BuildActive = eBuildType.Package;
					DoPS5PackageBuild(_a, _b, _c, _d);
				});
			}
            else if ("xboxseriesxs" == Platform)
			{
				PackageXboxSeriesXS(runtime, (_a, _b, _c, _d) =>
				{
					Common.BuildActive = eBuildType.Package;
					DoXboxSeriesXSPackageBuild(_a, _b, _c, _d);
				}); 
			}
			else if ("switch" == Platform)
			{
                PackageSwitch(runtime, (_a, _b, _c, _d) =>
                {
                    Common.BuildActive = eBuildType.Package;
                    DoSwitchPackageBuild(_a, _b, _c, _d);
                });
            }
			else if ("switch2" == Platform)
			{
				PackageSwitch2(runtime, (_a, _b, _c, _d) =>
				{
					Common.BuildActive = eBuildType.Package;
					DoSwitch2PackageBuild(_a, _b, _c, _d);
				});
			}
			else if ("wasm" == Platform)
			{
				PackageWASM(runtime, (_a, _b, _c, _d) =>
				{
					Common.BuildActive = eBuildType.Package;
				});
			}
			else if ("operagx" == Platform)
			{
				PackageOperaGX(runtime, (_a, _b, _c, _d) =>
				{
					Common.BuildActive = eBuildType.Package;
				});
			}
			else if ("reddit" == Platform)
			{
				PackageReddit(runtime, (_a, _b, _c, _d) =>
				{
					Common.BuildActive = eBuildType.Package;
				});
			}
			else
			{
				// Unknown platforms only show an error; BuildActive is reset when the dialog
				// closes.
				ConfirmDialog.ShowDialog("ErrorDialog", (_result) => 
				{
					Common.BuildActive = eBuildType.Nothing;
				}, "build_no_packaging_on_platform", "build_no_packaging_on_platform_title");
			}
		}

		private void StopBeforeBuild(eResult result, ModulePackage _ide)
		{
			// Any result other than OK leaves the program running and packaging not started.
			if (result == eResult.OK)
			{
				Command.execute("stop_program");
				Initialise(_ide);
			}
		}

		#region IDisposable Support

		private bool disposed;

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				disposed = true;
			}
		}

		~PackageProgram()
		{
			Dispose(false);
		}

		#endregion

		/// <summary>
		/// A failed incremental save stops here without a dialog.
		/// </summary>
		internal void PackagePS4(string runtime, PackagingFunction _pf)
		{
			// no device but we'll save project
			IDE.SaveProjectIncremental((_result, _serialiseException) =>
			{
				if (_result)
				{
					SavePS4Package(runtime, _pf);
				}
			});
		}
				
		/// <summary>
		/// Writes PS4 and steam preferences and target options, then starts the build into the
		/// chosen .pkg file.
		/// </summary>
		void DoPS4PackageBuild(string runtime, string build_type, string path, OnCmdCompletion _complete) 
		{
            GMPS4Options options = Common.GetPlatformOptions<GMPS4Options>();
			if (options == null)
			{
				PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
				Common.BuildActive = eBuildType.Nothing;
			}


			Common.WriteMacros();

			Preferences.WritePS4Preferences();
			Common.WriteTargetOptions(runtime);
			Preferences.WriteSteamPreferences();

			var envVars = Common.CreateDefaultEnvironment(runtime);
			// top level macros should get set during the Expand being done inside WriteToBuildFile
			envVars["verbose"] = Common.Verbose;
			envVars["compile_output_file_name"] = Common.ToLiteral(FileAPIPath.Combine(Common.DestFolder(runtime), Common.ProjectName + ".win"));
			envVars["targetFile"] = Common.ToLiteral(path);
			envVars["package_launch"] = ((Package.Params.Length == 1 && Package.Params[0] is string && Package.Params[0].ToString() == "PackageAndLaunch") == true).ToString();

			m_buildPath = path;
			Common.WriteToBuildFile(envVars, "PS4 Package", _complete);
		}

		/// <summary>
		/// Offers a single .pkg filter with the project name as default.
		/// </summary>
		void SavePS4Package(string runtime, PackagingFunction _pf)
		{
			const string extensionWithDot = ".pkg";

			ISaveFileDialog saveFileDialog = FileSystem.SaveFileDialog();

			saveFileDialog.Filters.Add(new Tuple<string, string>(Language.GetString("FileFilters_Package", "PlayStation 4"), "*.pkg"));
			saveFileDialog.FileName = $"{Common.ProjectName}{extensionWithDot}";
			saveFileDialog.ShowDialog((_a, _b) =>
			{
                string filename = (string)_a;
                Common.PackageType = $"PS4 .pkg";
                _pf(runtime, "Package", filename, ProcessComplete);
			}, (_a, _c, _b) =>
			{
				Log.WriteLine(eLog.Default, "Packaging cancelled");
				Common.BuildActive = eBuildType.Nothing;
			});
		}

		internal void PackagePS5(string runtime, PackagingFunction _pf)
		{
			// no device but we'll save project
			IDE.SaveProjectIncremental((_result, _serialiseException) =>
			{
				if (_result)
				{
					SavePS5Package(runtime, _pf);
				}
			});
		}

		/// <summary>
		/// Same steps as the PS4 build with PS5 preferences and a "PS5 Package" label.
		/// </summary>
		void DoPS5PackageBuild(string runtime, string build_type, string path, OnCmdCompletion _complete) 
		{
			GMPS5Options options = Common.GetPlatformOptions<GMPS5Options>();
			if (options == null)
			{
				PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
				Common.BuildActive = eBuildType.Nothing;
			}

			Common.WriteMacros();

			Preferences.WritePS5Preferences();
			Common.WriteTargetOptions(runtime);
			Preferences.WriteSteamPreferences();

			var envVars = Common.CreateDefaultEnvironment(runtime);
			// top level macros should get set during the Expand being done inside WriteToBuildFile
			envVars["verbose"] = Common.Verbose;
			envVars["compile_output_file_name"] = Common.ToLiteral(FileAPIPath.Combine(Common.DestFolder(runtime), Common.ProjectName + ".win"));
			envVars["targetFile"] = Common.ToLiteral(path);
			envVars["package_launch"] = ((Package.Params.Length == 1 && Package.Params[0] is string && Package.Params[0].ToString() == "PackageAndLaunch") == true).ToString();

			m_buildPath = path;
			Common.WriteToBuildFile(envVars, "PS5 Package", _complete);
		}

		/// <summary>
		/// Offers development and submission filters in two formats each; the default is
		/// &lt;project&gt;.dev-pkg and PackageType comes from the chosen extension.
		/// </summary>
		void SavePS5Package(string runtime, PackagingFunction _pf)
		{
            const string extensionWithDot = ".dev-pkg";

            ISaveFileDialog saveFileDialog = FileSystem.SaveFileDialog();

            saveFileDialog.Filters.Add(new Tuple<string, string>(Language.GetString("FileFilters_DevelopmentPackage", "PlayStation 5"), "*.dev-pkg"));
			saveFileDialog.Filters.Add(new Tuple<string, string>(Language.GetString("FileFilters_DevelopmentPackage", "PlayStation 5"), "*.dev-ciso"));
			saveFileDialog.Filters.Add(new Tuple<string, string>(Language.GetString("FileFilters_SubmissionPackage", "PlayStation 5"), "*.pkg"));
			saveFileDialog.Filters.Add(new Tuple<string, string>(Language.GetString("FileFilters_SubmissionPackage", "PlayStation 5"), "*.ciso"));
			saveFileDialog.FileName = $"{Common.ProjectName}{extensionWithDot}";
			saveFileDialog.ShowDialog((_a, _b) =>
			{
                string filename = (string)_a;
                string extension = FileIO.GetExtension(filename);
                Common.PackageType = $"PS5 {extension}";
                _pf(runtime, "Package", filename, ProcessComplete);
			}, (_a, _c, _b) =>
			{
				Log.WriteLine(eLog.Default, "Packaging cancelled");
				Common.BuildActive = eBuildType.Nothing;
			});
		}

		/// <summary>
		/// The Show preference asks the user, and OK chooses a zip package; any other result ends
		/// the build and deactivates the module.
		/// </summary>
		internal void PackageReddit(string _runtime, PackagingFunction _pf)
		{
			// no device but we'll save project
			IDE.SaveProjectIncremental((_result, _serialiseException) =>
			{
				if (!_result) return;

				// ask user
				Preferences.RedditPackageChoice _ = Preferences.reddit_preferences.default_packaging_choice;

				if (Preferences.RedditPackageChoice.RedditPackage_Show == _)
				{
					ConfirmDialog confirmDialog = ConfirmDialog.ShowDialog("RedditPackageType",
						(_result) =>
						{
							switch (_result)
							{
								case eResult.OK:
									Common.PackageType = "Reddit Zip";
									break;
								default:
									//cancelled
									Common.BuildActive = eBuildType.Nothing;
									PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
									return;
							}

							// The dialog result is cast to RedditPackageChoice;
							// DoRedditPackageBuild compares it with RedditPackage_Zip to decide
							// whether to show the save dialog.
							DoRedditPackageBuild(_runtime, (Preferences.RedditPackageChoice)_result, ProcessComplete);

						}, null, null, "machine.Platform Settings.reddit.default_package_choice");
					confirmDialog.StyleName = "confirm_dialog";
				}
				else
				{
					// A saved choice skips the dialog; only the zip choice sets PackageType.
					if (_ == Preferences.RedditPackageChoice.RedditPackage_Zip)
					{
						Common.PackageType = "Reddit Zip";
					}
					DoRedditPackageBuild(_runtime, _, ProcessComplete);
				}
			});
		}

		/// <summary>
		/// Schedules the reddit build on the main loop's pre-process pass and returns; its
		/// completion shows a save dialog for zip packages or calls ProcessComplete directly.
		/// </summary>
		private bool DoRedditPackageBuild(string runtime, Preferences.RedditPackageChoice packageType, OnCmdCompletion _complete)
		{
			bool ret = false;
			Output("reddit_out_compiling");

			AutoResetEvent handle = new AutoResetEvent(false);

			// Fixed name in the runtime's destination folder, for example Demo.zip for a project
			// named Demo.
			string filename = FileAPIPath.Combine(Common.DestFolder(runtime), string.Format("{0}.zip", Common.ProjectName));

			Log.WriteLine(eLog.Info, "Adding Compilation to Main Thread");
			WindowManager.OnPreProcess.DoOnce((delta) =>
			{
				Log.WriteLine(eLog.Info, "Starting Compilation to Main Thread");

				Log.WriteLine(eLog.Info, "Compilation: Setting BuildActive");
				Common.BuildActive = eBuildType.Package;

				// setup
				Log.WriteLine(eLog.Info, "Compilation: WriteMacros");
				Common.WriteMacros();

				Log.WriteLine(eLog.Info, "Compilation: WriteRedditPreferences");
				Preferences.WriteRedditPreferences();

				Log.WriteLine(eLog.Info, "Compilation: WriteTargetOptions");
				Common.WriteTargetOptions(runtime);

				Log.WriteLine(eLog.Info, "Compilation: WriteSteamPreferences");
				Preferences.WriteSteamPreferences();

				var env_vars = Common.CreateDefaultEnvironment(runtime);
				// Same Cronus toolchain resolution as the operagx build, without the --launch-type
				// argument.
				if (runtime == "Cronus" || runtime == "CronusVM" || runtime == "CronusNode") 
				{
					bool isDebug = Preferences.cronus_platform_preferences.cronus_compiler_buildtype == "Debug";

					string toolchain_path = FileAPIPath.GetFullPath(Preferences.cronus_platform_preferences.cronus_toolchain_path);

					if (Common.IsGMRTDevPath(toolchain_path))
					{
						//running from the dev-bin path, so update toolchain_path to the new path
						toolchain_path = FileAPIPath.Combine(toolchain_path, "libs_wasm32-emscripten", "NATIVE");
					}

					string toolchain_dir = FileAPIPath.Combine(toolchain_path, isDebug ? "Debug" : "Release", "bin");

					string toolchain_third_party_dir = FileAPIPath.Combine(toolchain_path, "third_party");

                    string toolchain = FileAPIPath.Combine(toolchain_dir, "gmrt" + (isDebug ? "d" : "") + (CoreApp.OSType == global::Core.CoreOS.OSType.Windows ? ".exe" : ""));

					string cache = FileAPIPath.Combine(
						Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
						"GameMaker",
						"Cache"
					);



					var cmd_args = new List<string>();
					cmd_args.Add("-pkg=\"" + Common.ToLiteral(filename) + "\"");
					cmd_args.Add("--emsdk=\"" + Preferences.cronus_platform_preferences.emsdk_dir + "\"");
					bool isNode = runtime == "CronusNode";
					string platform;
					if (isNode)
					{
						//a node build but for wasm
						var node_dir = FileAPIPath.Combine(
							MacroExpansion.Expand("${user_directory}"),
							"node"
						);

						string node_executable = "";
						switch (CoreApp.OSType)
						{
							case global::Core.CoreOS.OSType.Windows:
								node_executable = Path.Combine(node_dir, "node", "node.exe");
								break;
							case global::Core.CoreOS.OSType.Mac:
								node_executable = Path.Combine(node_dir, "node", "bin", "node");
								break;
							case global::Core.CoreOS.OSType.Linux:
								node_executable = Path.Combine(node_dir, "node", "bin", "node");
								break;
							default:
								//we don't support anything else
								Console.WriteLine("Node compilation is not supported for this platform");
								throw new NotImplementedException();
						}
						cmd_args.Add("--node=\"" + node_executable + "\"");
						platform = "Build-native-wasm32-node;Package-wasm32-browser";

					}
					else
					{
						//web browser build
						platform = "Build-native-wasm32-browser;Package-wasm32-browser";
					}

					env_vars["gmrt"] = toolchain;
					env_vars["cache-dir"] = cache;
					env_vars["args"] = string.Join(" ",
						cmd_args.Where(s => !string.IsNullOrWhiteSpace(s))
					);
					
					Common.WriteToCronusBuildFile(env_vars, isDebug, platform, async _exitcode =>
					{
						SendExitCodeToConsole(_exitcode);

						OutputCompilationResult(_exitcode);

						Log.WriteLine(eLog.Info, "Compilation: finished - {0}", _exitcode);

						// have we got something to upload?
						if (FileIO.CheckFileExists(filename))
						{
							// For zip packages the build output is moved to the chosen file;
							// cancelling the dialog calls ProcessComplete(-1), which reports
							// failure and deactivates the module.
							if (packageType == Preferences.RedditPackageChoice.RedditPackage_Zip)
							{
								// save zip file and stop here
								ISaveFileDialog saveFileDialog = FileSystem.SaveFileDialog();
								const string extensionWithDot = ".zip";
								string tag = Language.GetString("FileFilters_CompressedApp");
								saveFileDialog.Filters.Add(new Tuple<string, string>(tag, $"*{extensionWithDot}"));
								saveFileDialog.FileName = $"{Common.ProjectName}{extensionWithDot}";
								saveFileDialog.ShowDialog(((_a, _b) =>
								{
									m_buildPath = _a as string;
									System.IO.File.Move(filename, m_buildPath, true);
									Output("Finished ZIP saved to {0}", m_buildPath);
									ret = true;

									// run default completion method
									ProcessComplete(0);
								}), (_a, _b, _c) =>
								{
									Log.WriteLine(eLog.Default, "Packaging cancelled");
									Output("Packaging cancelled");
									ProcessComplete(-1);
								});
							}
							else
							{
								ProcessComplete(0);
							}
						}

						// unblock the Main Thread
						handle.Set();
					}, false);
					return;
				}

				// top level macros should get set during the Expand being done inside WriteToBuildFile
				env_vars["verbose"] = Common.Verbose;
				env_vars["compile_output_file_name"] = Common.ToLiteral(FileAPIPath.Combine(Common.DestFolder(runtime), Common.ProjectName + ".win"));
				env_vars["targetFile"] = Common.ToLiteral(filename);
				// The build receives the enum member name of the reddit package choice.
				env_vars["package_type"] = packageType.ToString();

				Log.WriteLine(eLog.Info, "Compilation: WriteToBuildFile");
				Common.WriteToBuildFile(env_vars, "Reddit Package", (_exitcode) => 
				{
					SendExitCodeToConsole(_exitcode);

					OutputCompilationResult(_exitcode);

					Log.WriteLine(eLog.Info, "Compilation: finished - {0}", _exitcode);

					// have we got something to upload?
					if (FileIO.CheckFileExists(filename))
					{
						if (packageType == Preferences.RedditPackageChoice.RedditPackage_Zip)
						{
							// save zip file and stop here
							ISaveFileDialog saveFileDialog = FileSystem.SaveFileDialog();
							const string extensionWithDot = ".zip";
							string tag = Language.GetString("FileFilters_CompressedApp");
							saveFileDialog.Filters.Add(new Tuple<string, string>(tag, $"*{extensionWithDot}"));
							saveFileDialog.FileName = $"{Common.ProjectName}{extensionWithDot}";
							saveFileDialog.ShowDialog(((_a, _b) =>
							{
								m_buildPath = _a as string;
								System.IO.File.Move(filename, m_buildPath, true);
								Output("Finished ZIP saved to {0}", m_buildPath);
								ret = true;

								// run default completion method
								ProcessComplete(0);
							}), (_a, _b, _c) =>
							{
								Log.WriteLine(eLog.Default, "Packaging cancelled");
								Output("Packaging cancelled");
								ProcessComplete(-1);
							});
						}
						else
						{
							ProcessComplete(0);
						}
					}

					// unblock the Main Thread
					handle.Set();
				}, false);
			});

			// non-zip packages are not kept
			if (packageType != Preferences.RedditPackageChoice.RedditPackage_Zip)
			{
				if (FileIO.CheckFileExists(filename))
				{
					FileIO.DeleteFile(filename);
				}
			}
			return ret;
		}
        
        internal void PackageSwitch2(string runtime, PackagingFunction _pf)
        {
            // no device but we'll save project
            IDE.SaveProjectIncremental((_result, _serialiseException) =>
            {
                if (_result)
                    SaveSwitch2Package(runtime, _pf);
            });
        }

        /// <summary>
        /// Uses the same Switch preferences writer as the first Switch build, with a "Switch2
        /// Package" label.
        /// </summary>
        void DoSwitch2PackageBuild(string runtime, string build_type, string path, OnCmdCompletion _complete) 
		{
			GMSwitch2Options options = Common.GetPlatformOptions<GMSwitch2Options>();
			if (options == null)
			{
				PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
				Common.BuildActive = eBuildType.Nothing;
			}

            Common.WriteMacros();

            Preferences.WriteSwitchPreferences();
            Common.WriteTargetOptions(runtime);


            var envVars = Common.CreateDefaultEnvironment(runtime);
            // top level macros should get set during the Expand being done inside WriteToBuildFile
            envVars["verbose"] = Common.Verbose;
            envVars["compile_output_file_name"] = Common.ToLiteral(FileAPIPath.Combine(Common.DestFolder(runtime), Common.ProjectName + ".win"));
            envVars["targetFile"] = Common.ToLiteral(path);
            envVars["package_launch"] = ((Package.Params.Length == 1 && Package.Params[0] is string && Package.Params[0].ToString() == "PackageAndLaunch") == true).ToString();

            m_buildPath = path;
            Common.WriteToBuildFile(envVars, "Switch2 Package", _complete);
        }

        void SaveSwitch2Package(string runtime, PackagingFunction _pf)
        {
            const string extensionWithDot = ".nsp";

            ISaveFileDialog saveFileDialog = FileSystem.SaveFileDialog();

            saveFileDialog.Filters.Add(new Tuple<string, string>(Language.GetString("FileFilters_Package", "Switch2"), "*.nsp"));
            saveFileDialog.FileName = $"{Common.ProjectName}{extensionWithDot}";
            saveFileDialog.ShowDialog((_a, _b) =>
            {
                string filename = (string)_a;
                string extension = FileIO.GetExtension(filename);
                // No space is inserted before the extension here, unlike the first Switch target.
                Common.PackageType = $"Switch 2{extension}";
                _pf(runtime, "Package", filename, ProcessComplete);
            }, (_a, _c, _b) =>
            {
                Log.WriteLine(eLog.Default, "Packaging cancelled");
                Common.BuildActive = eBuildType.Nothing;
            });
        }

        internal void PackageSwitch(string runtime, PackagingFunction _pf)
		{
			// no device but we'll save project
			IDE.SaveProjectIncremental((_result, _serialiseException) =>
			{
				if (_result)
					SaveSwitchPackage(runtime, _pf);
			});
		}

		/// <summary>
		/// Writes Switch preferences and target options, then starts the build into the chosen .nsp
		/// file.
		/// </summary>
		void DoSwitchPackageBuild(string runtime, string build_type, string path, OnCmdCompletion _complete)
		{
			GMSwitchOptions options = Common.GetPlatformOptions<GMSwitchOptions>();
			if (options == null)
			{
				PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
				Common.BuildActive = eBuildType.Nothing;
			}

			Common.WriteMacros();

			Preferences.WriteSwitchPreferences();
			Common.WriteTargetOptions(runtime);

			var envVars = Common.CreateDefaultEnvironment(runtime);
			// top level macros should get set during the Expand being done inside WriteToBuildFile
			envVars["verbose"] = Common.Verbose;
			envVars["compile_output_file_name"] = Common.ToLiteral(FileAPIPath.Combine(Common.DestFolder(runtime), Common.ProjectName + ".win"));
			envVars["targetFile"] = Common.ToLiteral(path);
			envVars["package_launch"] = ((Package.Params.Length == 1 && Package.Params[0] is string && Package.Params[0].ToString() == "PackageAndLaunch") == true).ToString();

			m_buildPath = path;
			Common.WriteToBuildFile(envVars, "Switch Package", _complete);
		}

		void SaveSwitchPackage(string runtime, PackagingFunction _pf)
		{
			const string extensionWithDot = ".nsp";

			ISaveFileDialog saveFileDialog = FileSystem.SaveFileDialog();

			saveFileDialog.Filters.Add(new Tuple<string, string>(Language.GetString("FileFilters_Package", "Switch"), "*.nsp"));
			saveFileDialog.FileName = $"{Common.ProjectName}{extensionWithDot}";
			saveFileDialog.ShowDialog((_a, _b) =>
			{
				string filename = (string)_a;
				string extension = FileIO.GetExtension(filename);
				Common.PackageType = $"Switch {extension}";
				_pf(runtime, "Package", filename, ProcessComplete);
			}, (_a, _c, _b) =>
			{
				Log.WriteLine(eLog.Default, "Packaging cancelled");
				Common.BuildActive = eBuildType.Nothing;
			});
		}

		/// <summary>
		/// Like the iOS build but for the tvOS device manager, and without a verbose setting.
		/// </summary>
		public void DoTVOSPackageBuild(string runtime, string build_type, string path, OnCmdCompletion _complete) 
		{
			GMtvOSOptions options = Common.GetPlatformOptions<GMtvOSOptions>();
			if (options == null)
			{
				PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
				Common.BuildActive = eBuildType.Nothing;
				return;
			}

			Common.WriteMacros();
			Common.WritetvOSTargetOptions(runtime);
			Preferences.WritetvOSPreferences();
			
			var envVars = Common.CreateDefaultEnvironment(runtime);
			// top level macros should get set during the Expand being done inside WriteToBuildFile
			envVars["compile_output_file_name"] = Common.ToLiteral(FileAPIPath.Combine(Common.DestFolder(runtime),
				Common.ProjectName + ".win"));
			envVars["targetDevice"] = Common.ToLiteral(DeviceManager.GetPlatformDeviceManager("tvos")
				.BuildSelectedDeviceName);
			envVars["lastTargetDevice"] = Common.ToLiteral(DeviceManager.GetPlatformDeviceManager("tvos")
				.BuildSelectedDeviceName);

			Common.WriteToBuildFile(envVars, "tvos Package", _complete);
		}

		internal void PackageTVOS(string runtime, PackagingFunction _pf)
		{
			// no device but we'll save project
			IDE.SaveProjectIncremental((_success, _serialiseException) =>
			{
				if (!_success)
				{
					return;
				}
				// No dialog is shown; the build is started with the placeholder path "no_path".
				Common.PackageType = "tvOS package";
				_pf(runtime, "Package", "no_path", ProcessComplete);
			});
		}

		internal void PackageWASM(string _runtime, PackagingFunction _pf)
		{
			// no device but we'll save project
			IDE.SaveProjectIncremental((_result, _serialiseException) =>
			{
			});
		}

		/// <summary>
		/// The Show preference asks the user: No packages an x64 zip, OK an x64 installer, User2 an
		/// ARM64 zip and User1 an ARM64 installer; any other result ends the build.
		/// </summary>
		internal void PackageWindows(string runtime, PackagingFunction _pf)
		{
			// no device but we'll save project
			IDE.SaveProjectIncremental((_success, _serialiseException) =>
			{
				if (!_success)
				{
					return;
				}
                GMWindowsOptions options = Common.GetPlatformOptions<GMWindowsOptions>();
                Preferences.WindowsPackageChoice packagingOption = Preferences.windows_preferences.default_packaging_choice;

				if (Preferences.WindowsPackageChoice.WindowsPackage_Show == packagingOption)
				{
                
                    // ask user, *Package* for 64-bit Windows executable or
					// *PackageARM64* for 64-bit ARM Windows executable
					ConfirmDialog confirmDialog = ConfirmDialog.ShowDialog("WindowsPackageType",
						(_result) =>
						{
                        switch (_result)
							{
								case eResult.No:
								SavePackage(runtime, Preferences.WindowsPackageChoice.WindowsPackage_Zip, _pf);
								break;
								case eResult.OK:
								SavePackage(runtime, Preferences.WindowsPackageChoice.WindowsPackage_Nsis, _pf);
								break;
								case eResult.User2:
									SavePackage(runtime, Preferences.WindowsPackageChoice.WindowsPackage_Zip_Arm64, _pf);
									break;
								case eResult.User1:
									SavePackage(runtime,
										Preferences.WindowsPackageChoice.WindowsPackage_Nsis_Arm64, _pf);
									break;
								default:
									//cancelled
									Common.BuildActive = eBuildType.Nothing;
									PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
									break;
							}

						}, null, null, "machine.Platform Settings.Windows.choice");

                    //increase the space for this dialog
                    GUIBase dialogGUI = confirmDialog;
                    // The extra large style makes room for the dialog's four package buttons.
                    dialogGUI.StyleName = "confirm_dialog_extra_large";
				}
				else
				{
					// use what we have explicitly requested
					SavePackage(runtime, packagingOption, _pf);
				}
			});
		}


		/// <summary>
		/// Writes Windows and steam preferences, then starts either a Cronus toolchain build or the
		/// regular Windows build into the chosen file.
		/// </summary>
		private void DoWindowsPackageBuild(string runtime, string build_type, string path, OnCmdCompletion on_complete)
		{
			GMWindowsOptions options = Common.GetPlatformOptions<GMWindowsOptions>();
			if (options == null)
			{
				PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
				Common.BuildActive = eBuildType.Nothing;
			}

			Common.WriteMacros();
			Common.WriteTargetOptions(runtime);
			Preferences.WriteWindowsPreferences();
			Preferences.WriteSteamPreferences();

			if (runtime == "Cronus" || runtime == "CronusVM" || runtime == "CronusNode") 
			{
				bool isDebug = Preferences.cronus_platform_preferences.cronus_compiler_buildtype == "Debug";

				string toolchain_path = FileAPIPath.GetFullPath(Preferences.cronus_platform_preferences.cronus_toolchain_path);

				// A development toolchain keeps its Windows libraries in
				// libs_x86_64-pc-windows-msvc, with a further NATIVE folder when the host is not
				// Windows.
				if (Common.IsGMRTDevPath(toolchain_path))
				{
					//running from the dev-bin path, so update toolchain_path to the new path
					toolchain_path = FileAPIPath.Combine(toolchain_path, "libs_x86_64-pc-windows-msvc");
					if (CoreApp.OSType != global::Core.CoreOS.OSType.Windows)
					{
						toolchain_path = FileAPIPath.Combine(toolchain_path, "NATIVE");
					}
				}

				string toolchain_dir = FileAPIPath.Combine(toolchain_path, isDebug ? "Debug" : "Release", "bin");

				string toolchain_third_party_dir = FileAPIPath.Combine(toolchain_path, "third_party");

				string toolchain = FileAPIPath.Combine(toolchain_dir, "gmrt" + (isDebug ? "d" : "") + (CoreApp.OSType == global::Core.CoreOS.OSType.Windows ? ".exe" : ""));

				string cache = FileAPIPath.Combine(
						Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
						"GameMaker",
						"Cache"
					);

				var cmd_args = new List<string>();

				cmd_args.Add("-pkg=\"" + Common.ToLiteral(path) + "\"");
				cmd_args.Add("--launch-type=exe");

				string platform = "";
				// With the cmake option, CronusVM builds the interpreter and the other runtimes
				// build native code; the generator arguments are added only in this branch.
				if (Preferences.cronus_platform_preferences.cronus_build_cmake)
				{
					if (runtime == "CronusVM")
					{
						platform = "Build-cmake-interpreter-windows-x64;Package-windows-x64";
					}
					else
					{
						platform = "Build-cmake-native-windows-x64;Package-windows-x64";
					}
					string generator = Preferences.cronus_platform_preferences.cronus_generator;
					string generator_path = Preferences.cronus_platform_preferences.cronus_generator_path;
					// With a generator set, --generator is always followed by --generator-path,
					// empty quotes when no path is given; without a generator, --generator-path is
					// added only when a path is set.
					if (!string.IsNullOrEmpty(generator))
					{
						cmd_args.Add("--generator=\"" + generator + "\"");
						if (!string.IsNullOrWhiteSpace(generator_path))
						{
							cmd_args.Add("--generator-path=\"" + generator_path + "\"");

						}
						else
						{
							cmd_args.Add("--generator-path=\"\"");
						}
					}
					else
					{
						if (!string.IsNullOrWhiteSpace(generator_path))
						{
							cmd_args.Add("--generator-path=\"" + generator_path + "\"");

						}
					}
				}
				else if (runtime == "CronusVM")
				{
					platform = "Build-interpreter-windows-x64;Package-windows-x64";
				}
				else
				{
					platform = "Build-native-windows-x64;Package-windows-x64";
				}
				// This dictionary replaces CreateDefaultEnvironment for Cronus builds; symbol
				// generation is switched off explicitly.
				var env_vars = new Dictionary<string, string>
				{
					["gmrt"] = toolchain,
					["cache-dir"] = cache,
					["generate-symbols"] = "False", //generated by default, so need to disable this explicitly
					["args"] = string.Join(" ", 
						cmd_args.Where(s => !string.IsNullOrWhiteSpace(s))
					),
				};
				// Set so ProcessComplete browses to the package after a successful Cronus build.
				m_buildPath = path;
				Common.WriteToCronusBuildFile(env_vars, isDebug, platform, on_complete);
				return;
			}

			var envVars = Common.CreateDefaultEnvironment(runtime);
			// top level macros should get set during the Expand being done inside WriteToBuildFile
			envVars["verbose"] = Common.Verbose;
			envVars["compile_output_file_name"] = Common.ToLiteral(FileAPIPath.Combine(Common.DestFolder(runtime), Common.ProjectName + ".win"));
			envVars["targetFile"] = Common.ToLiteral(path);
			envVars["package_launch"] = ((Package.Params.Length == 1 && Package.Params[0] is string && Package.Params[0].ToString() == "PackageAndLaunch") == true).ToString();

			m_buildPath = path;

			// The label includes build_type, for example "Windows PackageNsisArm64".
			Common.WriteToBuildFile(envVars, string.Format("Windows {0}", build_type), on_complete);
		}

		private void SavePackage(string runtime, Preferences.WindowsPackageChoice _type, PackagingFunction _pf)
		{
			const string defaultExtensionWithDot = ".zip";

			string tag = Language.GetString("FileFilters_CompressedApp");
			string extensionWithDot = defaultExtensionWithDot;

			// Both installer choices save as .exe with an installer filter; both zip choices use
			// the default .zip and compressed app filter.
			if (_type == Preferences.WindowsPackageChoice.WindowsPackage_Nsis ||
                _type == Preferences.WindowsPackageChoice.WindowsPackage_Nsis_Arm64)
			{
				extensionWithDot = ".exe";
				tag = Language.GetString("FileFilters_Installer", "Windows NSIS");
			}

			ISaveFileDialog saveFileDialog = FileSystem.SaveFileDialog();
			saveFileDialog.Filters.Add(new Tuple<string, string>(tag, $"*{extensionWithDot}"));
			saveFileDialog.FileName = $"{Common.ProjectName}{extensionWithDot}";
			saveFileDialog.ShowDialog((_a, _b) =>
			{
				// Each choice sets its own PackageType and build_type label; a choice without a
				// case starts no build.
				switch (_type)
				{
					case Preferences.WindowsPackageChoice.WindowsPackage_Zip:
						Common.PackageType = "Windows x64 .zip";
						_pf(runtime, "PackageZip", _a as string, ProcessComplete);
						break;
                    case Preferences.WindowsPackageChoice.WindowsPackage_Nsis:
						Common.PackageType = "Windows x64 .exe";
						_pf(runtime, "PackageNsis", _a as string, ProcessComplete);
						break;
					case Preferences.WindowsPackageChoice.WindowsPackage_Zip_Arm64:
						Common.PackageType = "Windows ARM64 .zip";
						_pf(runtime, "PackageZipArm64", _a as string, ProcessComplete);
						break;
					case Preferences.WindowsPackageChoice.WindowsPackage_Nsis_Arm64:
						Common.PackageType = "Windows ARM64 .exe";
						_pf(runtime, "PackageNsisArm64", _a as string, ProcessComplete);
						break;
				}
			}, (_a, _c, _b) =>
			{
				Log.WriteLine(eLog.Default, "Packaging cancelled");
				Common.BuildActive = eBuildType.Nothing;
			});
		}

		/// <summary>
		/// Writes Xbox preferences and target options and starts the build; package_launch comes
		/// from m_deployDevPackage, decided before the save dialog.
		/// </summary>
		internal void DoXboxSeriesXSPackageBuild(string runtime, string build_type, string path, OnCmdCompletion _complete)
		{
			GMXboxSeriesXSOptions options = Common.GetPlatformOptions<GMXboxSeriesXSOptions>();

			if (options == null)
			{
				PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
				Common.BuildActive = eBuildType.Nothing;
			}

			var envVars = Common.CreateDefaultEnvironment(runtime);

			Common.WriteMacros();

			Preferences.WriteXboxSeriesXSPreferences();
			Common.WriteTargetOptions(runtime);

			// top level macros should get set during the Expand being done inside WriteToBuildFile
			envVars["verbose"] = Common.Verbose;
			envVars["compile_output_file_name"] = Common.ToLiteral(FileAPIPath.Combine(Common.DestFolder(runtime), Common.ProjectName + ".win"));
			envVars["targetFile"] = Common.ToLiteral(path);
			envVars["package_launch"] = m_deployDevPackage.ToString();

			m_buildPath = path;

			Common.WriteToBuildFile(envVars, "XboxSeriesXS " + build_type, _complete);
		}

		/// <summary>
		/// Extensions without the leading dot; the filters and the switch below add it.
		/// </summary>
		const string XBONE_DEV_PKG_EXTENSION = "xboxone-dev-pkg";
		const string XS_DEV_PKG_EXTENSION = "xboxseriesxs-dev-pkg";
		const string XBONE_SUBMISSION_PKG_EXTENSION = "xboxone-pkg";
		const string XS_SUBMISSION_PKG_EXTENSION = "xboxseriesxs-pkg";

		const string BUILD_TYPE_XBONE_DEV_PKG = "PackageDevXboxOne";
		const string BUILD_TYPE_XS_DEV_PKG = "PackageDevXboxSeriesXS";
		const string BUILD_TYPE_XBONE_SUBMISSION_PKG = "PackageSubmissionXboxOne";
		const string BUILD_TYPE_XS_SUBMISSION_PKG = "PackageSubmissionXboxSeriesXS";

		/// <summary>
		/// True when the module was opened with exactly one parameter, the string PackageAndLaunch;
		/// set by PackageXboxSeriesXS.
		/// </summary>
		bool m_deployDevPackage;

		internal void PackageXboxSeriesXS(string runtime, PackagingFunction _pf)
		{
			m_deployDevPackage = Package.Params.Length == 1 && Package.Params[0] is string &&
			                     Package.Params[0].ToString() == "PackageAndLaunch";
			IDE.SaveProjectIncremental((_success, _serialiseException) =>
			{
				if (!_success)
				{
					return;
				}

				SaveXboxSeriesXSPackage(runtime, _pf);

			});
		}

		private void SaveXboxSeriesXSPackage(string runtime, PackagingFunction _pf)
		{
			ISaveFileDialog saveFileDialog = FileSystem.SaveFileDialog();
			saveFileDialog.Filters.Add(new Tuple<string, string>(Language.GetString("FileFilter_XboxOneDevPackage"), $"*.{XBONE_DEV_PKG_EXTENSION}"));
			saveFileDialog.Filters.Add(new Tuple<string, string>(Language.GetString("FileFilter_XboxSeriesDevPackage"), $"*.{XS_DEV_PKG_EXTENSION}"));
			saveFileDialog.Filters.Add(new Tuple<string, string>(Language.GetString("FileFilter_XboxOneSubmissionPackage"), $"*.{XBONE_SUBMISSION_PKG_EXTENSION}"));
			saveFileDialog.Filters.Add(new Tuple<string, string>(Language.GetString("FileFilter_XboxSeriesSubmissionPackage"), $"*.{XS_SUBMISSION_PKG_EXTENSION}"));
			// The default name has no extension; the build type is chosen from the extension of
			// the name the user picks.
			saveFileDialog.FileName = $"{Common.ProjectName}";
			saveFileDialog.ShowDialog((_a, _b) =>
			{
				string filename = (string)_a;
				// Path.GetExtension returns the extension with its leading dot, hence the "." +
				// constant cases below.
				string extension = Path.GetExtension(filename);

				string buildType = null;
				// An unrecognised extension leaves buildType null and PackageType unchanged, and
				// that null is still passed to the build.
				switch (extension)
				{
					case ("." + XBONE_DEV_PKG_EXTENSION):
						buildType = BUILD_TYPE_XBONE_DEV_PKG;
						Common.PackageType = "XboxOne Dev Package";
						break;

					case ("." + XS_DEV_PKG_EXTENSION):
						buildType = BUILD_TYPE_XS_DEV_PKG;
						Common.PackageType = "XboxSeriesXS Dev Package";
						break;

					case ("." + XBONE_SUBMISSION_PKG_EXTENSION):
						buildType = BUILD_TYPE_XBONE_SUBMISSION_PKG;
						Common.PackageType = "XboxOne Submission Package";
						break;

					case ("." + XS_SUBMISSION_PKG_EXTENSION):
						buildType = BUILD_TYPE_XS_SUBMISSION_PKG;
						Common.PackageType = "XboxSeriesXS Submission Package";
						break;
				}

				if (m_deployDevPackage)
				{
					// A submission package cannot be deployed and launched, so the request ends
					// with a warning instead of a build.
					if (buildType == BUILD_TYPE_XBONE_SUBMISSION_PKG || buildType == BUILD_TYPE_XS_SUBMISSION_PKG)
					{
						MessageDialog.ShowWarning("XboxDeploySubmissionPackageError_Title", "XboxDeploySubmissionPackageError_Message");
						Common.BuildActive = eBuildType.Nothing;
						return;
					}
				}

				_pf(runtime, buildType, filename, ProcessComplete);
			}, (_a, _c, _b) =>
			{
				Log.WriteLine(eLog.Default, "Packaging cancelled");
				Common.BuildActive = eBuildType.Nothing;
			});
		}
	}
}
