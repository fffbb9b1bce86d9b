/*
 * Declares the build plugin's per-machine settings. Each auto-property carries a Prefs attribute
 * whose first argument is a key string built from the constants at the top, usually a per-platform
 * prefix joined to a suffix. The attribute also gives a display label, a localization key, a
 * preference type and an options array. The properties hold no logic and are read and written
 * through those keys by the preferences system. The only behaviour is in the constructor, which
 * fills the toolchain path from the package manager's install folder when it is empty.
 */
#nullable disable
using System.Runtime.Serialization;
using System.IO;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Plugins.PackageManager;
using static SolbeTec.Plugins.Build.Preferences;
using SolbeTec.Core;

namespace SolbeTec.Plugins.Build
{
    [DataContract]
    public  class CronusPlatformPreferences
    {
        /// <summary>
        /// Subfolder name that the constructor joins onto the package install folder to form the
        /// default toolchain path.
        /// </summary>
        public const string GMRTDefaultPackageSubdirectory = "GMRT";
        /// <summary>
        /// Common root of every key below; for example, the toolchain key is this prefix followed
        /// by "cronus_toolchain_path".
        /// </summary>
        public const string CronusPlatformPredIdPrefix = "machine.Cronus.";
        /// <summary>
        /// These full keys are used directly as the first Prefs argument of the matching properties
        /// below rather than being composed from a prefix.
        /// </summary>
        public const string CronusPlatformToolchainPath = "machine.Cronus.cronus_toolchain_path";
        public const string CronusPlatformBuildGraphPath = "machine.Cronus.cronus_build_graph_path";
        public const string CronusPlatformGenerator = "machine.Cronus.cronus_cmake_generator";
        public const string CronusPlatformGeneratorPath = "machine.Cronus.cronus_cmake_generator_path";
        public const string CronusCompilerVerbose = "machine.Cronus.cronus_compiler_verbose";
        public const string CronusCompilerBuildType = "machine.Cronus.cronus_compiler_build_type";
        public const string CronusCompilerBuildCMake = "machine.Cronus.cronus_compiler_build_cmake";
        public const string CronusPlatformMaxJobs = "machine.Cronus.cronus_max_jobs";
        /// <summary>
        /// Prefixes end with a dot so a suffix can be appended directly: CronusWasmPrefix +
        /// "emsdk_dir" yields "machine.Cronus.Wasm.emsdk_dir".
        /// </summary>
        public const string CronusWasmPrefix = "machine.Cronus.Wasm.";
        public const string CronusAndroidPrefix = "machine.Cronus.Android.";
        public const string FeatureFlag_gmrt_android = "";
        public const string CronusTVOSPrefix = "machine.Cronus.tvOS.";
        public const string CronusMacPrefix = "machine.Cronus.macOS.";
        public const string CronusLinuxPrefix = "machine.Cronus.Linux.";
        public const string CronusSwitchPrefix = "machine.Cronus.Switch.";
        public const string CronusSwitch2Prefix = "machine.Cronus.Switch2.";
        /// <summary>
        /// This prefix contains spaces, and they carry into every key built from it, so lookups
        /// must use the prefix exactly as written.
        /// </summary>
        public const string CronusXboxSeriesXSPrefix = "machine.Cronus.Xbox Series XS.";
        public const string CronusPS5Prefix = "machine.Cronus.PS5.";
        public const string CronusDevOnlyPlatformPredIdPrefix = "machine.Cronus.Debug.";
        public const string CronusIOSPrefix = "machine.Cronus.iOS.";

        /// <summary>
        /// Stored under CronusCompilerVerbose; with no initializer it starts false.
        /// </summary>
        [Prefs(CronusCompilerVerbose, 9, "Cronus additional verbosity", "Preferences_cronus_compiler_verbose", ePrefType.boolean)]
        public bool cronus_compiler_verbose
        {
            get;
            set;
        }

        /// <summary>
        /// Stored under the build-CMake key and, like every bool here without an initializer,
        /// defaults to false.
        /// </summary>
        [Prefs(CronusCompilerBuildCMake, 9, "Build CMake Project", "Preferences_cronus_build_cmake", ePrefType.boolean)]
        public bool cronus_build_cmake
        {
            get;
            set;
        }

        /// <summary>
        /// Declared as a slider with 0 and 16 passed after the type; the property itself does no
        /// clamping, so any int assigned directly is kept, and it starts at 0.
        /// </summary>
        [Prefs(CronusPlatformMaxJobs, 0, "Max Jobs ", "Preferences_cronus_max_jobs", ePrefType.slider, 0, 16)]
        public int cronus_max_jobs
        {
            get;
            set;
        }

        /// <summary>
        /// This attribute form carries an extra string before the type; every directory setting
        /// below passes the same two option strings, selectFolder and resetOnClear.
        /// </summary>
        [Prefs(CronusWasmPrefix+"emsdk_dir", 10, "EMSDK Directory", "Preferences_operagx_sdk_dir", "operagx-yyc", ePrefType.text_string, new object[]
        {  "selectFolder", "resetOnClear" })]
        public string emsdk_dir
        {
            get;
            set;
        }

        //Android prefs
        [Prefs(CronusAndroidPrefix + "android_sdk_dir", 10, "Android SDK Directory", "Preferences_android_sdk_location",
            "", ePrefType.text_string, new object[]
        {  "selectFolder", "resetOnClear" })]
        public string android_sdk_dir
        {
            get;
            set;
        }

        /// <summary>
        /// Android keys share CronusAndroidPrefix, e.g. "machine.Cronus.Android.android_ndk_dir";
        /// these four pass an empty string where the later platforms pass a gmrt- string.
        /// </summary>
        [Prefs(CronusAndroidPrefix+ "android_ndk_dir", 10, "Android NDK Directory", "Preferences_android_ndk_location",
            "", ePrefType.text_string, new object[]
        {  "selectFolder", "resetOnClear" })]
        public string android_ndk_dir
        {
            get;
            set;
        }

        [Prefs(CronusAndroidPrefix+ "android_jdk_dir", 10, "Android JDK Directory", "Preferences_android_jdk_location",
            "", ePrefType.text_string, new object[]
        {  "selectFolder", "resetOnClear" })]
        public string android_jdk_dir
        {
            get;
            set;
        }

        /// <summary>
        /// Like all directory strings before the toolchain path, this has no initializer and starts
        /// null rather than empty, so readers should test it with string.IsNullOrEmpty.
        /// </summary>
        [Prefs(CronusAndroidPrefix+ "gradle_dir", 10, "Gradle Directory", "Preferences_android_gradle_location",
            "", ePrefType.text_string, new object[]
        {  "selectFolder", "resetOnClear" })]
        public string gradle_dir
        {
            get;
            set;
        }

        //tvos

        [Prefs(CronusTVOSPrefix+ "tvos_sdk_dir", 10, "tvOS SDK Location", "Preferences_tvos_sdk_location",
            "gmrt-tvos", ePrefType.text_string, new object[]
        {  "selectFolder", "resetOnClear" })]
        public string tvos_sdk_dir
        {
            get;
            set;
        }

        //macOS

        [Prefs(CronusMacPrefix+ "macos_sdk_dir", 10, "MacOSX SDK Location", "Preferences_macos_sdk_location",
            "gmrt-macos", ePrefType.text_string, new object[]
        {  "selectFolder", "resetOnClear" })]
        public string macos_sdk_dir
        {
            get;
            set;
        }                

        //Linux
        [Prefs(CronusLinuxPrefix+ "steamrt_sdk_dir", 10, "Linux Steamrt Location", "Preferences_linux_steamrt_sdk_dir",
            "gmrt-linux", ePrefType.text_string, new object[]
        {  "selectFolder", "resetOnClear" })]
        public string steamrt_sdk_dir
        {
            get;
            set;
        }


        //Switch
        [Prefs(CronusSwitchPrefix+ "switch_sdk_dir", 10, "Switch SDK Directory", "Preferences_switch_sdk_dir",
            "gmrt-switch", ePrefType.text_string, new object[]
        {  "selectFolder", "resetOnClear" })]
        public string switch_sdk_dir
        {
            get;
            set;
        }

        //Switch2
        [Prefs(CronusSwitch2Prefix+ "switch2_sdk_dir", 10, "Switch2 SDK Directory", "Preferences_switch2_sdk_dir",
            "gmrt-switch2", ePrefType.text_string, new object[]
        {  "selectFolder", "resetOnClear" })]
        public string switch2_sdk_dir
        {
            get;
            set;
        }

        //XBox Series XS
        [Prefs(CronusXboxSeriesXSPrefix+ "xboxseriesxs_sdk_dir", 10, "GDK Directory", "Preferences_xboxseriesxs_dir",
            "gmrt-xboxseriesxs", ePrefType.text_string, new object[]
        {  "selectFolder", "resetOnClear" })]
        public string xboxseriesxs_sdk_dir
        {
            get;
            set;
        }

        /// <summary>
        /// Second key under the same prefix as the SDK directory above, with the same extra string
        /// argument, so two settings sit under one prefix.
        /// </summary>
        [Prefs(CronusXboxSeriesXSPrefix + "xboxseriesxs_tools_dir", 10, "GDK Tools Directory", "Preferences_xboxseriesxs_tools_dir",
            "gmrt-xboxseriesxs", ePrefType.text_string, new object[]
        {  "selectFolder", "resetOnClear" })]
        public string xboxseriesxs_tools_dir
        {
            get;
            set;
        }

        //PS5
        [Prefs(CronusPS5Prefix+ "ps5_sdk_dir", 10, "GDK Directory", "Preferences_ps5_sdk_dir",
            "gmrt-ps5", ePrefType.text_string, new object[]
        {  "selectFolder", "resetOnClear" })]
        public string ps5_sdk_dir
        {
            get;
            set;
        }

        /// <summary>
        /// Pairs with ps5_sdk_dir under CronusPS5Prefix; it reuses the label strings of the pair
        /// above but has its own key and localization key.
        /// </summary>
        [Prefs(CronusPS5Prefix + "ps5_tools_dir", 10, "GDK Tools Directory", "Preferences_ps5_tools_dir",
            "gmrt-ps5", ePrefType.text_string, new object[]
        {  "selectFolder", "resetOnClear" })]
        public string ps5_tools_dir
        {
            get;
            set;
        }

        /// <summary>
        /// Starts as an empty string from the initializer, which the constructor then replaces with
        /// the install-folder default.
        /// </summary>
        [Prefs(CronusPlatformToolchainPath, 0, "GMRT Path", "Preferences_cronus_toolchain_path", ePrefType.text_string, new object[]
        {  "selectFolder", "resetOnClear" })]
        public string cronus_toolchain_path
        {
            get; set;
        } = "";

        /// <summary>
        /// Uses the filename text type with an empty options array, so unlike the folder settings
        /// it passes no selectFolder or resetOnClear option.
        /// </summary>
        [Prefs(CronusPlatformBuildGraphPath, 0, "Build Graph Path", "Preferences_cronus_buildgraph_path", ePrefType.text_filename, new object[]
        {  })]
        public string cronus_buildgraph_path
        {
            get; set;
        } = "";

        /// <summary>
        /// Combobox with no options in the attribute; it starts as an empty string.
        /// </summary>
        [Prefs(CronusPlatformGenerator, 7, "CMake Generator", "Preferences_cronus_generator", ePrefType.combobox_string, new object[]
         {})]
        public string cronus_generator
        {
            get; set;
        } = "";

        /// <summary>
        /// Second combobox, also with an empty option list in the attribute and an empty default.
        /// </summary>
        [Prefs(CronusPlatformGeneratorPath, 8, "CMake Generator Path", "Preferences_cronus_generator_path", ePrefType.combobox_string, new object[]
         {})]
        public string cronus_generator_path
        {
            get; set;
        } = "";

        /// <summary>
        /// Uses a shorter Prefs form with no number and a null localization key; the default
        /// "Release" is one of the two listed values, so a fresh instance already holds a listed
        /// choice.
        /// </summary>
        [Prefs(CronusCompilerBuildType, "Build Type", null, ePrefType.Enum, new object[]
        {  "Debug", "Release" })]
        public string cronus_compiler_buildtype
        {
            get; set;
        } = "Release";
 
        /// <summary>
        /// iOS settings add named DisplayGroup and LayoutName arguments, and a string starting with
        /// "tooltip:" sits in the options array beside the flags.
        /// </summary>
        [Prefs(CronusIOSPrefix + "ios_sdk_dir", 10, "SDK directory", "Preferences_GMRT_iOS_ios_sdk_dir",
            ePrefType.text_string, new object[]
        {
            "tooltip:Preferences_GMRT_iOS_sdk_help",
            "selectFolder",
            "resetOnClear",
        },
            DisplayGroup = "Paths",
            LayoutName = "settings_layout_ios_sdk_path")]
        public string ios_sdk_dir { get; set; } = "";

        // -- Signing -------------------------------------------------------

        [Prefs(CronusIOSPrefix + "default_team_id", 20,
            "Team ID", "Preferences_GMRT_iOS_team_id", ePrefType.text_string,
            new object[] { "tooltip:Preferences_GMRT_iOS_team_help" },
            DisplayGroup = "Preferences_GMRT_iOS_signing",
            LayoutName = "settings_layout_label_first_text")]
        public string ios_default_team_id { get; set; } = "";

        /// <summary>
        /// The options mix the two selectable values with a tooltip entry; the default "automatic"
        /// matches the second value.
        /// </summary>
        [Prefs(CronusIOSPrefix + "signing_style", 30,
            "Signing mode", "Preferences_GMRT_iOS_signing_style",
            ePrefType.Enum,
            new object[] { "manual", "automatic", "tooltip:Preferences_GMRT_iOS_signing_help" },
            DisplayGroup = "Preferences_GMRT_iOS_signing",
            LayoutName = "settings_layout_label_first_combo")]
        public string ios_signing_style { get; set; } = "automatic";

        /// <summary>
        /// Shares the signing display group and text layout with the team ID and provisioning
        /// profile entries.
        /// </summary>
        [Prefs(CronusIOSPrefix + "signing_certificate", 40,
            "Certificate", "Preferences_GMRT_iOS_signing_certificate", ePrefType.text_string,
            new object[] { "tooltip:Preferences_GMRT_iOS_certificate_help" },
            DisplayGroup = "Preferences_GMRT_iOS_signing",
            LayoutName = "settings_layout_label_first_text")]
        public string ios_signing_certificate { get; set; } = "";

        [Prefs(CronusIOSPrefix + "provisioning_profile", 50,
            "Provisioning profile", "Preferences_GMRT_iOS_provisioning_profile", ePrefType.text_string,
            new object[] { "tooltip:Preferences_GMRT_iOS_profile_help" },
            DisplayGroup = "Preferences_GMRT_iOS_signing",
            LayoutName = "settings_layout_label_first_text")]
        public string ios_provisioning_profile { get; set; } = "";

        /// <summary>
        /// Boolean with no LayoutName, unlike the other signing entries; it is explicitly false,
        /// which is also the bool default.
        /// </summary>
        [Prefs(CronusIOSPrefix + "provisioning_updates", 65,
            "Allow provisioning updates", "Preferences_GMRT_iOS_provisioning_updates",
            ePrefType.boolean,
            new object[] { "tooltip:Preferences_GMRT_iOS_provisioning_updates_help" },
            DisplayGroup = "Preferences_GMRT_iOS_signing")]
        public bool ios_allow_provisioning_updates { get; set; } = false;

        // -- Packaging -----------------------------------------------------

        [Prefs(CronusIOSPrefix + "export_method", 70,
            "Export method", "Preferences_GMRT_iOS_export_method",
            ePrefType.Enum,
            new object[]
            {
                "debugging",
                "release-testing",
                "app-store-connect",
                "enterprise",
                "tooltip:Preferences_GMRT_iOS_export_help",
            },
            DisplayGroup = "Packaging",
            LayoutName = "settings_layout_label_first_combo")]
        public string ios_export_method { get; set; } = "debugging";

        /// <summary>
        /// Property initializers run before this body, so on construction through this constructor
        /// cronus_toolchain_path is the empty string here and the branch runs; values assigned
        /// after construction replace it.
        /// </summary>
        public CronusPlatformPreferences()
        {
            //On saving as, the default project will be supplied to us and we want to keep use that value
            if (string.IsNullOrEmpty(cronus_toolchain_path))
            {
                // Path.Join inserts a separator only when needed, e.g. an install folder of
                // /opt/pkgs becomes /opt/pkgs/GMRT; it does not check that the folder exists.
                cronus_toolchain_path = Path.Join(PackageMan.InstallDir, GMRTDefaultPackageSubdirectory);
            }           
        }     

    }
}
