/*
 * Keeps one preferences snapshot per build platform in static fields and keeps each in step with
 * PreferencesManager. Most Init methods register a device manager under a platform key, register
 * the preference type, take a first snapshot with Get, and then subscribe to OnChange so the
 * snapshot is fetched again whenever a changed key falls under that platform's prefix. PS4, PS5,
 * Switch, Switch2 and Xbox Series XS also push runtime defaults into their snapshot when
 * PlatformSettingDefaultsLoader raises OnDefaultsLoaded, at init, and after each refresh. Cronus
 * registration is held back until IDE.GMRT_FeatureAllowed is true. Write methods serialize a
 * snapshot to JSON and write it as the file's only line. A Write method called before its Init
 * serializes the field's initial value, or null for Steam and Misc.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.FileAPI;
using SolbeTec.Core.Utils.Preferences;
using static SolbeTec.IDE;
using SolbeTec.User;
using SolbeTec.Resources;
using SolbeTec.Plugins;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Gadgets.Settings;
using SolbeTec.Plugins.PackageManager;

namespace SolbeTec.Plugins.Build
{
	internal static class Preferences
	{
		#region Variables

		/// <summary>
		/// Stops Cronus registration and its event subscriptions from running more than once, since
		/// OnLicenseChanged can fire many times.
		/// </summary>
		private static bool Cronus_PrefsInitialised = false;

		/// <summary>
		/// Unlike the platform fields below, these two start as null and stay null until
		/// InitSteamPreferences or InitMiscPreferences assigns them.
		/// </summary>
		internal static SteamPreferences steam_preferences;
		internal static MiscPreferences misc_preferences;

		#region Platform Settings

		//Android
		internal static AndroidPreferences android_preferences = new();
		/// <summary>
		/// Written from two places: the jdk_location change handler and the android_currentjdk
		/// console command. Whichever runs last wins.
		/// </summary>
		internal static string android_jdk = "";

		//CRONUS
		internal static CronusPlatformPreferences cronus_platform_preferences = new ();

		//html5
		internal static HTML5Preferences html5_preferences = new();

		//iOS
		internal static iOSPreferences ios_preferences = new();

		//Linux
		internal static LinuxPreferences linux_preferences = new();

		//Mac
		internal static MacPreferences mac_preferences = new();

		//Opera GX
		internal static OperaGXPreferences operagx_preferences = new ();

		//PS4
		internal static PS4Preferences ps4_preferences = new();

		//PS5
		internal static PS5Preferences ps5_preferences = new();

		// Reddit
		internal static RedditPreferences reddit_preferences = new ();

		// Switch
		internal static SwitchPreferences switch_preferences = new ();

		// Switch2
		internal static Switch2Preferences switch2_preferences = new ();

		// tvOS
		internal static tvOSPreferences tvos_preferences = new();

		//WASM
		internal static WASMPreferences wasm_preferences = new ();
	
		//Windows
		internal static WindowsPreferences windows_preferences = new();
		#endregion

		// Xbox Series XS
		internal static XboxSeriesXSPreferences xboxseriesxs_preferences = new ();

		#endregion

		#region Platforms

		#region Android
		/// <summary>
		/// Registers the proxy type before AndroidPreferences. It then fetches the snapshot and
		/// hooks OnChange, which receives the list of changed setting keys.
		/// </summary>
		public static void InitAndroidPreferences()
		{
			DeviceManager.RegisterDeviceManager( "android", new AndroidDeviceManager() );
			
			PreferencesManager.Register(typeof(AndroidProguardOptionsProxy));
			
			PreferencesManager.Register( typeof(AndroidPreferences) );
			android_preferences = PreferencesManager.Get<AndroidPreferences>();
			PreferencesManager.OnChange.DoEveryTime((List<string> _settings) =>
			{
				if (_settings.Any((string _s) => {
					return _s.StartsWith("machine.Platform Settings.Android.");
				})) 
				{
					android_preferences = PreferencesManager.Get<AndroidPreferences>();
				}
				// This check comes after the snapshot refresh above, so it reads the new
				// jdk_location value. In the other order it would copy the stale one. Any key
				// ending in jdk_location matches, whatever its prefix.
				if (_settings.Any((string _s) => {
					return _s.EndsWith("jdk_location");
				})) 
				{
					android_jdk = android_preferences.jdk_location;
				}
			});

			// The command sets android_jdk directly and leaves the stored preference alone, so the
			// next change to jdk_location overwrites what it set.
			Command.add((string _path) =>
			{
				android_jdk = _path;
			}, "yy_android_currentjdk", "android_currentjdk", "Set Android JDK before apply is set", "function");
		}

		/// <summary>
		/// WriteAllLines with a one-element array replaces the file with the JSON text plus a line
		/// break. The folder is created first so the write has a directory to land in.
		/// </summary>
		public static void WriteAndroidPreferences()
		{
			var json = JsonHelper.Serialize(android_preferences);
			FileIO.CreateFolder( FileAPIPath.GetDirectoryName( Common.PreferencesPath ) );
			System.IO.File.WriteAllLines( Common.PreferencesPath, [json] );
		}
		#endregion
		
		#region CRONUS
		/// <summary>
		/// When the feature is already allowed, registration happens now. Otherwise every licence
		/// change retries, and _InitCronusPreferences re-checks the feature itself and does nothing
		/// until it is allowed.
		/// </summary>
		public static void InitCronusPreferences()
		{
			if (IDE.GMRT_FeatureAllowed)
			{
				_InitCronusPreferences();
			}
			else
			{
				IDE.OnLicenseChanged.DoEveryTime(() =>
				{
					_InitCronusPreferences();
				});
			}
		}

		private static void _InitCronusPreferences()
		{
			// The flag is set before registering, so a licence change raised during registration
			// cannot start a second registration.
			if(!Cronus_PrefsInitialised && IDE.GMRT_FeatureAllowed)
			{
				Cronus_PrefsInitialised = true;
				PreferencesManager.Register( typeof(CronusPlatformPreferences) );

				cronus_platform_preferences = PreferencesManager.Get<CronusPlatformPreferences>();
				PreferencesManager.OnChange.DoEveryTime((List<string> _changes) =>
				{
					if (_changes.Any((string change) =>
					{
						return change.StartsWith("machine.Cronus.");
					}))
					{
						// On any Cronus key change, this Add call for the toolchain path runs
						// before the snapshot is re-read, so the Get below sees it. Path.Join
						// combines the package install dir with GMRT, e.g. "/opt/pkgs" becomes
						// "/opt/pkgs/GMRT".
						PreferencesManager.Add("machine.Cronus.cronus_toolchain_path", Path.Join(PackageMan.InstallDir, "GMRT"), ePrefZone.Local);
						cronus_platform_preferences = PreferencesManager.Get<CronusPlatformPreferences>();
						bool toolchainChanged = false;
						bool graphChanged = false;
						// Each flag stops being tested once it is true. For example, changes
						// ["machine.Cronus.cronus_build_graph_path"] leave toolchainChanged false,
						// so only UpdateGMRTBuildGraph runs.
						foreach (var change in _changes)
						{
							if (!toolchainChanged)
								toolchainChanged |= change == "machine.Cronus.cronus_toolchain_path";
							if (!graphChanged)
								graphChanged |= change == "machine.Cronus.cronus_build_graph_path";
						}

						if(toolchainChanged)
							UpdateGMRTPath();
						if (graphChanged)
							UpdateGMRTBuildGraph();
					}
				});

				// Both checks run after every preferences load as well as on change, so a blank or
				// wrong value is reported at startup too.
				PreferencesManager.OnLoaded.DoEveryTime(() =>
				{
					UpdateGMRTPath();
					UpdateGMRTBuildGraph();
				});
			}
		}

		/// <summary>
		/// The folder is created from PreferencesPath, but the JSON goes to GMRTPreferencesPath.
		/// </summary>
		public static void WriteCronusPreferences()
		{
			var json = JsonHelper.Serialize(cronus_platform_preferences);
			FileIO.CreateFolder( FileAPIPath.GetDirectoryName( Common.PreferencesPath ) );
			System.IO.File.WriteAllLines( Common.GMRTPreferencesPath, [json] );
		}
		
		/// <summary>
		/// Only validates and warns; nothing is stored or changed. Because of the Trim, a value of
		/// spaces counts as blank.
		/// </summary>
		internal static void UpdateGMRTPath()
		{
			string path = PreferencesManager.GetSetting<string>("machine.Cronus.cronus_toolchain_path");
			if (string.IsNullOrEmpty(path.Trim()))
			{
				MessageDialog.ShowUnlocalisedWarning("GMRT", "Path to GMRT cannot be blank. It should point to the toolchain root");
			}
		}
		
		/// <summary>
		/// An empty path is accepted. Otherwise the extension must be exactly ".xml", and the
		/// comparison is case-sensitive, so "graph.XML" also triggers the warning.
		/// </summary>
		internal static void UpdateGMRTBuildGraph()
		{
			string graphPath = PreferencesManager.GetSetting<string>("machine.Cronus.cronus_build_graph_path");
			graphPath = graphPath.Trim();
			if (!string.IsNullOrEmpty(graphPath) && (Path.GetExtension(graphPath) != ".xml"))
			{
				MessageDialog.ShowUnlocalisedWarning("GMRT", "Path to GMRT build graph should be an xml file");
			}
		}
		#endregion

		#region html5
		/// <summary>
		/// Ends by validating the runner path once, so a value already saved is checked without
		/// waiting for a change.
		/// </summary>
		public static void InitHTML5Preferences()
		{
			DeviceManager.RegisterDeviceManager( "HTML5", new HTML5DeviceManager() );

			PreferencesManager.Register( typeof(HTML5Preferences) );
			html5_preferences = PreferencesManager.Get<HTML5Preferences>();
			PreferencesManager.OnChange.DoEveryTime((List<string> _settings) =>
			{
				if (_settings.Any((string _s) => {
					return _s.StartsWith("machine.Platform Settings.HTML5.");
				})) 
				{
					html5_preferences = PreferencesManager.Get<HTML5Preferences>();
				}
				// An exact key match is needed here. It runs after the snapshot refresh, though
				// validation reads the setting directly.
				if (_settings.Any((string _s) => {
					return _s=="machine.Platform Settings.HTML5.runner_path";
				})) 
				{
					UpdateHtml5RunnerPath();
				}
			});

			UpdateHtml5RunnerPath();
		}

		/// <summary>
		/// Lowercasing and macro expansion are used only for the suffix check; DefaultMacros gets
		/// the trimmed, unexpanded path. Example: "$(X)/Scripts" expanding to "c:/x/scripts"
		/// passes. "c:/x/scripts.zip" warns and returns, leaving the macros as they were.
		/// </summary>
		static void UpdateHtml5RunnerPath()
		{
			// check provided path
			string path = PreferencesManager.GetSetting<string>("machine.Platform Settings.HTML5.runner_path");
			path=path.Trim();
			if ( string.IsNullOrEmpty(path) ) { return; }
			string pathExpanded=MacroExpansion.Expand(path).ToLower();
			if (!pathExpanded.EndsWith("scripts.html5.zip") && !pathExpanded.EndsWith("scripts"))
			{
				MessageDialog.ShowUnlocalisedWarning("HTML5 Runner Path", "Path to HTML5 Runner is wrong:\n" + path+"\nExpected scripts.html5.zip OR scripts folder");
				return;
			} 
			// feed default macros
			DefaultMacros.UpdateHtml5RunnerPath(path);
		}
		#endregion

		#region iOS
		/// <summary>
		/// Same pattern as the other platforms: register the device manager under "ios", register
		/// the type, snapshot it, then refresh on any iOS-prefixed key.
		/// </summary>
		public static void InitiOSPreferences()
		{
			DeviceManager.RegisterDeviceManager( "ios", new iOSDeviceManager() );
			PreferencesManager.Register( typeof(iOSPreferences) );
			ios_preferences = PreferencesManager.Get<iOSPreferences>();
			PreferencesManager.OnChange.DoEveryTime((List<string> _settings) =>
			{
				if (_settings.Any((string _s) => {
					return _s.StartsWith("machine.Platform Settings.iOS.");
				})) 
				{
					ios_preferences = PreferencesManager.Get<iOSPreferences>();
				}
			});
		}

		public static void WriteiOSPreferences()
		{
			var json = JsonHelper.Serialize(ios_preferences);
			
			FileIO.CreateFolder( FileAPIPath.GetDirectoryName( Common.PreferencesPath ) );
			System.IO.File.WriteAllLines( Common.PreferencesPath, new string[]{ json } );
		}
		#endregion

		#region Linux
		public static void InitLinuxPreferences()
		{
			DeviceManager.RegisterDeviceManager( "Linux", new LinuxDeviceManager() );
			PreferencesManager.Register( typeof(LinuxPreferences) );
			linux_preferences = PreferencesManager.Get<LinuxPreferences>();
			PreferencesManager.OnChange.DoEveryTime((List<string> _settings) =>
			{
				if (_settings.Any((string _s) => {
					return _s.StartsWith("machine.Platform Settings.Linux.");
				})) 
				{
					linux_preferences = PreferencesManager.Get<LinuxPreferences>();
				}
			});
		}

		/// <summary>
		/// When the snapshot is null, an empty line is written instead of JSON, so the file is
		/// still created or overwritten.
		/// </summary>
		public static void WriteLinuxPreferences()
		{
			string json = "";
			if (linux_preferences != null)
				json = JsonHelper.Serialize(linux_preferences);
			
			FileIO.CreateFolder( FileAPIPath.GetDirectoryName( Common.PreferencesPath ) );
			System.IO.File.WriteAllLines( Common.PreferencesPath, new string[]{ json } );
		}
		#endregion

		#region Mac OS
		/// <summary>
		/// The prefix checked is "macOS." and StartsWith is case-sensitive, so keys under a "Mac."
		/// prefix would not refresh this snapshot.
		/// </summary>
		public static void InitMacPreferences()
		{
			DeviceManager.RegisterDeviceManager( "Mac", new MacDeviceManager() );
			PreferencesManager.Register( typeof(MacPreferences) );
			mac_preferences = PreferencesManager.Get<MacPreferences>();
			PreferencesManager.OnChange.DoEveryTime((List<string> _settings) =>
			{
				if (_settings.Any((string _s) => {
					return _s.StartsWith("machine.Platform Settings.macOS.");
				})) 
				{
					mac_preferences = PreferencesManager.Get<MacPreferences>();
				}
			});
		}

		public static void WriteMacPreferences()
		{
			var json = JsonHelper.Serialize(mac_preferences);
			
			FileIO.CreateFolder( FileAPIPath.GetDirectoryName( Common.PreferencesPath ) );
			System.IO.File.WriteAllLines( Common.PreferencesPath, new string[]{ json } );
		}
		#endregion

		#region Opera GX
		/// <summary>
		/// The prefix is the lowercase "operagx."; keys spelled "OperaGX" would not match.
		/// </summary>
		public static void InitOperaGXPreferences()
		{
			DeviceManager.RegisterDeviceManager( "operagx", new OperaGXDeviceManager() );
			
			PreferencesManager.Register( typeof(OperaGXPreferences) );
			operagx_preferences = PreferencesManager.Get<OperaGXPreferences>();
			
			PreferencesManager.OnChange.DoEveryTime((List<string> _settings) =>
			{
				if (_settings.Any((string _s) => {
					return _s.StartsWith("machine.Platform Settings.operagx.");
				})) 
				{
					operagx_preferences = PreferencesManager.Get<OperaGXPreferences>();
				}
			});
		}

		/// <summary>
		/// Null-guarded like the Linux writer: a null snapshot produces an empty line.
		/// </summary>
		public static void WriteOperaGXPreferences()
		{
			string json = "";
			if (operagx_preferences != null)
				json = JsonHelper.Serialize(operagx_preferences);
			
			FileIO.CreateFolder( FileAPIPath.GetDirectoryName( Common.PreferencesPath ) );
			System.IO.File.WriteAllLines( Common.PreferencesPath, new string[]{ json } );
		}
		#endregion

		#region Steam
		/// <summary>
		/// Built again on every access, so it follows any change to Common.AssetCompileCache.
		/// </summary>
		internal static string SteamOptionsPath{get { return FileAPIPath.Combine( Common.AssetCompileCache, "steam_options.yy" ); }}

		/// <summary>
		/// No device manager is registered. The snapshot refreshes only when the exact
		/// steamsdk_path key changes; other Steam keys leave it stale.
		/// </summary>
		public static void InitSteamPreferences()
		{
			PreferencesManager.Register( typeof(SteamPreferences) );
			steam_preferences = PreferencesManager.Get<SteamPreferences>();
			PreferencesManager.OnChange.DoEveryTime((List<string> _settings) =>
			{
				if (_settings.Any((string _s) => {
					return _s.Equals("machine.Platform Settings.Steam.steamsdk_path");
				})) {
					steam_preferences = PreferencesManager.Get<SteamPreferences>();
				}
			});
		}

		public static void WriteSteamPreferences()
		{
			var json = JsonHelper.Serialize(steam_preferences);
			
			// Writes to the asset compile cache rather than PreferencesPath, creating that folder
			// first.
			FileIO.CreateFolder( FileAPIPath.GetDirectoryName( SteamOptionsPath ) );
			System.IO.File.WriteAllLines( SteamOptionsPath, new string[]{ json } );
		}
		#endregion
		
		#region Misc
		/// <summary>
		/// The snapshot is taken once and never refreshed. The handler's only job is to run the
		/// platform_image_generator command when the Generate Images game option changes.
		/// </summary>
		public static void InitMiscPreferences()
		{
			PreferencesManager.Register( typeof(MiscPreferences) );
			misc_preferences = PreferencesManager.Get<MiscPreferences>();
			PreferencesManager.OnChange.DoEveryTime((List<string> _settings) =>
			{
				if ( _settings.Any((string _s) => {
					return _s.Equals("game.Main Options.General.Generate Images");
				})) 
				{
					Command.execute("platform_image_generator");
				}
			});
		}
		
		/// <summary>
		/// Has no body, so calling it writes nothing.
		/// </summary>
		public static void WriteMiscPreferences()
		{
		}
		#endregion

		#region PS4
		/// <summary>
		/// Defaults are applied in three situations: right away, whenever OnDefaultsLoaded fires,
		/// and after each refresh. Refreshing swaps in the snapshot returned by Get, which may not
		/// carry values set on the old one.
		/// </summary>
		public static void InitPS4Preferences()
		{
			DeviceManager.RegisterDeviceManager( "ps4", new PS4DeviceManager() );
			PreferencesManager.Register( typeof(PS4Preferences) );
			ps4_preferences = PreferencesManager.Get<PS4Preferences>();			
			PlatformSettingDefaultsLoader.OnDefaultsLoaded += ApplyPS4RuntimeDefaults;
			ApplyPS4RuntimeDefaults();
			PreferencesManager.OnChange.DoEveryTime((List<string> _settings) =>
			{
				if (_settings.Any((string _s) => _s.StartsWith("machine.Platform Settings.PS4.")))
				{
					ps4_preferences = PreferencesManager.Get<PS4Preferences>();
					ApplyPS4RuntimeDefaults();
				}
			});
		}

		/// <summary>
		/// The lambdas read the static field when they are invoked, not when they are created, so
		/// they always write into whichever snapshot is current at that moment.
		/// </summary>
		private static void ApplyPS4RuntimeDefaults()
		{
			Common.ApplyRuntimeDefault( "machine.Platform Settings.PS4.sdk_dir", _s => ps4_preferences.sdk_dir = _s );
			Common.ApplyRuntimeDefault( "machine.Platform Settings.PS4.tools_dir", _s => ps4_preferences.tools_dir = _s );
		}

		public static void WritePS4Preferences()
		{
			string json = JsonHelper.Serialize(ps4_preferences);
			
			FileIO.CreateFolder( FileAPIPath.GetDirectoryName( Common.PreferencesPath ) );
			System.IO.File.WriteAllLines( Common.PreferencesPath, new string[]{ json } );
		}
		#endregion

		#region PS5
		/// <summary>
		/// Mirrors the PS4 setup: hook OnDefaultsLoaded, apply defaults once, then reapply after
		/// every refresh triggered by a PS5-prefixed key.
		/// </summary>
		public static void InitPS5Preferences()
		{
			DeviceManager.RegisterDeviceManager( "ps5", new PS5DeviceManager() );
			PreferencesManager.Register( typeof(PS5Preferences) );
			ps5_preferences = PreferencesManager.Get<PS5Preferences>();
			PlatformSettingDefaultsLoader.OnDefaultsLoaded += ApplyPS5RuntimeDefaults;
			ApplyPS5RuntimeDefaults();

			PreferencesManager.OnChange.DoEveryTime((List<string> _settings) =>
			{
				if (_settings.Any((string _s) => _s.StartsWith("machine.Platform Settings.PS5.")))
				{
					ps5_preferences = PreferencesManager.Get<PS5Preferences>();
					ApplyPS5RuntimeDefaults();
				}
			});
		}

		private static void ApplyPS5RuntimeDefaults()
		{
			Common.ApplyRuntimeDefault( "machine.Platform Settings.PS5.sdk_dir", _s => ps5_preferences.sdk_dir = _s );
			Common.ApplyRuntimeDefault( "machine.Platform Settings.PS5.tools_dir", _s => ps5_preferences.tools_dir = _s);
		}

		public static void WritePS5Preferences()
		{
			string json = JsonHelper.Serialize(ps5_preferences);
			
			FileIO.CreateFolder( FileAPIPath.GetDirectoryName( Common.PreferencesPath ) );
			System.IO.File.WriteAllLines( Common.PreferencesPath, new string[]{ json } );
		}
		#endregion

		#region Reddit Playables
		public static void InitRedditPreferences()
		{
			DeviceManager.RegisterDeviceManager( "reddit", new RedditDeviceManager() );
			PreferencesManager.Register( typeof(RedditPreferences) );
			reddit_preferences = PreferencesManager.Get<RedditPreferences>();
			PreferencesManager.OnChange.DoEveryTime((List<string> _settings) =>
			{
				if (_settings.Any((string _s) => {
					return _s.StartsWith("machine.Platform Settings.reddit.");
				})) 
				{
					reddit_preferences = PreferencesManager.Get<RedditPreferences>();
				}
			});
		}

		public static void WriteRedditPreferences()
		{
			string json = "";
			if (reddit_preferences != null)
				json = JsonHelper.Serialize(reddit_preferences);
			
			FileIO.CreateFolder( FileAPIPath.GetDirectoryName( Common.PreferencesPath ) );
			System.IO.File.WriteAllLines( Common.PreferencesPath, new string[]{ json } );
		}
		#endregion

		#region Switch
		/// <summary>
		/// Only sdk_dir gets a runtime default for Switch. Defaults are reapplied after each
		/// refresh so the new snapshot carries them.
		/// </summary>
		public static void InitSwitchPreferences()
		{
			DeviceManager.RegisterDeviceManager( "switch", new SwitchDeviceManager() );
			PreferencesManager.Register( typeof(SwitchPreferences) );
			switch_preferences = PreferencesManager.Get<SwitchPreferences>();
			PlatformSettingDefaultsLoader.OnDefaultsLoaded += ApplySwitchRuntimeDefaults;
			ApplySwitchRuntimeDefaults();
			PreferencesManager.OnChange.DoEveryTime((List<string> _settings) =>
			{
				if (_settings.Any((string _s) => _s.StartsWith("machine.Platform Settings.Switch.")))
				{
					switch_preferences = PreferencesManager.Get<SwitchPreferences>();
					ApplySwitchRuntimeDefaults();
				}
			});
		}

		private static void ApplySwitchRuntimeDefaults()
		{
			Common.ApplyRuntimeDefault( "machine.Platform Settings.Switch.sdk_dir", _s => switch_preferences.sdk_dir = _s );
		}

		public static void WriteSwitchPreferences()
		{
			string json = JsonHelper.Serialize(switch_preferences);
			
			FileIO.CreateFolder( FileAPIPath.GetDirectoryName( Common.PreferencesPath ) );
			System.IO.File.WriteAllLines( Common.PreferencesPath, new string[]{ json } );
		}
		#endregion

		#region Switch2_27
		public static void InitSwitch2Preferences()
		{
			DeviceManager.RegisterDeviceManager( "switch2", new Switch2DeviceManager() );
			PreferencesManager.Register( typeof(Switch2Preferences) );
			switch2_preferences = PreferencesManager.Get<Switch2Preferences>();
			PlatformSettingDefaultsLoader.OnDefaultsLoaded += ApplySwitch2RuntimeDefaults;
			ApplySwitch2RuntimeDefaults();
			PreferencesManager.OnChange.DoEveryTime((List<string> _settings) =>
			{
				if (_settings.Any((string _s) => _s.StartsWith("machine.Platform Settings.Switch2.")))
				{
					switch2_preferences = PreferencesManager.Get<Switch2Preferences>();
					ApplySwitch2RuntimeDefaults();
				}
			});
		}

		private static void ApplySwitch2RuntimeDefaults()
		{
			// Unlike the other calls, this one passes a third key, the Switch sdk_dir setting, so
			// Switch2's default handling also draws on the Switch setting.
			Common.ApplyRuntimeDefault( "machine.Platform Settings.Switch2.sdk_dir", _s => switch2_preferences.sdk_dir = _s, "machine.Platform Settings.Switch.sdk_dir" );
		}

		public static void WriteSwitch2Preferences()
		{
			string json = JsonHelper.Serialize(switch2_preferences);
			
			FileIO.CreateFolder( FileAPIPath.GetDirectoryName( Common.PreferencesPath ) );
			System.IO.File.WriteAllLines( Common.PreferencesPath, new string[]{ json } );
		}
		#endregion

		#region tvOS
		public static void InittvOSPreferences()
		{
			DeviceManager.RegisterDeviceManager( "tvos", new tvOSDeviceManager() );
			PreferencesManager.Register( typeof(tvOSPreferences) );
			tvos_preferences = PreferencesManager.Get<tvOSPreferences>();
			PreferencesManager.OnChange.DoEveryTime((List<string> _settings) =>
			{
				if (_settings.Any((string _s) => {
					return _s.StartsWith("machine.Platform Settings.tvOS.");
				})) 
				{
					tvos_preferences = PreferencesManager.Get<tvOSPreferences>();
				}
			});
		}

		public static void WritetvOSPreferences()
		{
			var json = JsonHelper.Serialize(tvos_preferences);
			
			FileIO.CreateFolder( FileAPIPath.GetDirectoryName( Common.PreferencesPath ) );
			System.IO.File.WriteAllLines( Common.PreferencesPath, new string[]{ json } );
		}
		#endregion

		#region WASM
		public static void InitWASMPreferences()
		{
			DeviceManager.RegisterDeviceManager( "wasm", new WASMDeviceManager() );
			
			PreferencesManager.Register( typeof(WASMPreferences) );
			wasm_preferences = PreferencesManager.Get<WASMPreferences>();
			
			PreferencesManager.OnChange.DoEveryTime((List<string> _settings) =>
			{
				if (_settings.Any((string _s) => {
					return _s.StartsWith("machine.Platform Settings.WASM.");
				})) 
				{
					wasm_preferences = PreferencesManager.Get<WASMPreferences>();
				}
			});
		}

		public static void WriteWASMPreferences()
		{
			var json = JsonHelper.Serialize(wasm_preferences);
			
			FileIO.CreateFolder( FileAPIPath.GetDirectoryName( Common.PreferencesPath ) );
			System.IO.File.WriteAllLines( Common.PreferencesPath, new string[]{ json } );
		}
		#endregion

		#region Windows
		/// <summary>
		/// Registers NSISInstallScriptsProxy after WindowsPreferences and before the snapshot is
		/// taken.
		/// </summary>
		public static void InitWindowsPreferences()
		{
			DeviceManager.RegisterDeviceManager( "Windows", new WindowsDeviceManager() );

			PreferencesManager.Register( typeof(WindowsPreferences) );

			PreferencesManager.Register(typeof(NSISInstallScriptsProxy));
			windows_preferences = PreferencesManager.Get<WindowsPreferences>();
			
			PreferencesManager.OnChange.DoEveryTime((List<string> _settings) =>
			{
				if (_settings.Any((string _s) => {
					return _s.StartsWith("machine.Platform Settings.Windows.");
				})) 
				{
					windows_preferences = PreferencesManager.Get<WindowsPreferences>();
				}
			});
		}

		//Windows
		public static void WriteWindowsPreferences()
		{
			var json = JsonHelper.Serialize(windows_preferences);
			
			FileIO.CreateFolder( FileAPIPath.GetDirectoryName( Common.PreferencesPath ) );
			System.IO.File.WriteAllLines( Common.PreferencesPath, new string[]{ json } );
		}
		#endregion

		#region Xbox Series XS
		public static void InitXboxSeriesXSPreferences()
		{
			DeviceManager.RegisterDeviceManager( "xboxseriesxs", new XboxSeriesXSDeviceManager() );
			PreferencesManager.Register( typeof(XboxSeriesXSPreferences) );
			xboxseriesxs_preferences = PreferencesManager.Get<XboxSeriesXSPreferences>();
			PlatformSettingDefaultsLoader.OnDefaultsLoaded += ApplyXboxSeriesXSRuntimeDefaults;
			ApplyXboxSeriesXSRuntimeDefaults();

			PreferencesManager.OnChange.DoEveryTime((List<string> _settings) =>
			{
				// The prefix contains spaces ("Xbox Series XS."), and key strings must match it
				// exactly.
				if (_settings.Any((string _s) => _s.StartsWith("machine.Platform Settings.Xbox Series XS.")))
				{
					xboxseriesxs_preferences = PreferencesManager.Get<XboxSeriesXSPreferences>();
					ApplyXboxSeriesXSRuntimeDefaults();
				}
			});
		}

		private static void ApplyXboxSeriesXSRuntimeDefaults()
		{
			Common.ApplyRuntimeDefault( "machine.Platform Settings.Xbox Series XS.sdk_dir", _s => xboxseriesxs_preferences.sdk_dir = _s );
			Common.ApplyRuntimeDefault( "machine.Platform Settings.Xbox Series XS.tools_dir", _s => xboxseriesxs_preferences.tools_dir = _s );
		}

		public static void WriteXboxSeriesXSPreferences()
		{
			var json = JsonHelper.Serialize(xboxseriesxs_preferences);
			
			FileIO.CreateFolder( FileAPIPath.GetDirectoryName( Common.PreferencesPath ) );
			System.IO.File.WriteAllLines( Common.PreferencesPath, new string[]{ json } );
		}
		#endregion
		

		#endregion

		#region Enums
		/// <summary>
		/// Implicit values: LooseFiles 0, Zip 1, Show 2.
		/// </summary>
		public enum HTML5PackageChoice {
			HTML5Package_LooseFiles,
			HTML5Package_Zip,
			HTML5Package_Show
		};

		public enum MacPackageChoice {
			MacPackage_Dmg,
			MacPackage_Zip,
			MacPackage_Show
		};
		
		/// <summary>
		/// The explicit values do not follow the declaration order: Show is 2 while Gamestrip is 3
		/// and Zip is 4. A stored number maps by value, so reordering the lines is harmless but
		/// renumbering is not.
		/// </summary>
		public enum OperaGXPackageChoice {
			OperaGXPackage_Game = 0,
			OperaGXPackage_Wallpaper = 1,
			OperaGXPackage_Gamestrip = 3,
			OperaGXPackage_Zip = 4,
			OperaGXPackage_Show = 2
		};

		/// <summary>
		/// There is no member with value 1; Show is 2, the same number Show has in the Opera GX
		/// enum.
		/// </summary>
		public enum RedditPackageChoice {
			RedditPackage_Zip = 0,
			RedditPackage_Show = 2
		};

		/// <summary>
		/// Values are implicit, so the Arm64 choices are 3 and 4 because they come after Show.
		/// Inserting a member before them would shift their numbers.
		/// </summary>
		public enum WindowsPackageChoice {
			WindowsPackage_Nsis,
			WindowsPackage_Zip,
			WindowsPackage_Show,
			WindowsPackage_Nsis_Arm64,
			WindowsPackage_Zip_Arm64
		};

		/// <summary>
		/// Implicit values: Dev is 0 and Submission is 1.
		/// </summary>
		public enum XboxSeriesXSPackageChoice {
			XboxSeriesXSPackage_Dev,
			XboxSeriesXSPackage_Submission
		};
		#endregion
	}
}
