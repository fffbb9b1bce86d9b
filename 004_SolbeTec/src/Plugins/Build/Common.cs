/*
 * Static helpers the build plugin uses to check the project and each platform's settings, track
 * the single active build and launch external build tools. A build starts when BuildActive leaves
 * Nothing or PrePackage. That takes a macro snapshot, picks a fresh DestRandom and raises
 * build_started. The next change from an active state unmaps subst drives, drops the snapshot and
 * raises the finish commands. WriteToBuildFile starts igor with a JSON options file, and
 * WriteToCronusBuildFile starts gmrt with a build graph. Their completion handlers reset
 * BuildActive and clear BuildProcess. Several Check* methods set RequiresSubst, which
 * CreateDefaultEnvironment reads afterwards.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Xml;
using System.Linq;
using System.Xml.Linq;
using Core.CoreOS.FileAPI;
using Core.CoreOS.System;
using SolbeTec;
using SolbeTec.Core.Utils;
using SolbeTec.FileAPI;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Gadgets.Settings;
using SolbeTec.GUI.Gadgets.Settings.OperaGxSync;
using SolbeTec.Plugins.ErrorParsing;
using SolbeTec.User;
using SolbeTec.Core.Utils.FileAPI;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Resources;
using SolbeTec.MVCFormat;
using SolbeTec.Runtime;
using SolbeTec.Utils;
using Build.Resources;

namespace SolbeTec.Plugins.Build
{
  internal static class Common
  {
    /// <summary>
    /// Holds the one Android configuration warning that is open. Each Android check shows a new
    /// dialog only while this is null, and the dialog's destroy handler sets it back to null.
    /// </summary>
    public static MessageDialog AndroidMessage;
    /// <summary>
    /// Used only as the lock object in the BuildActive setter; lock takes a monitor on this
    /// instance, not the operating-system mutex it wraps.
    /// </summary>
    private static Mutex mBuildMutex = new Mutex();
    /// <summary>
    /// Read by CreateDefaultEnvironment to decide whether long paths are mapped to drive letters.
    /// In this class it is assigned only by CheckPS4PlatformSettings, CheckPS5PlatformSettings,
    /// CheckSwitchPlatformSettings, CheckSwitch2PlatformSettings and
    /// CheckXboxSeriesXSPlatformSettings, and nothing here resets it between builds.
    /// </summary>
    internal static bool RequiresSubst = false;
    /// <summary>
    /// Backing value for BuildActive; UpdateBuildStatus reads it as the previous state before the
    /// setter overwrites it.
    /// </summary>
    private static eBuildType mBuildActive = eBuildType.Nothing;
    private static CmdProcess mBuildProcess = null;
    /// <summary>
    /// Snapshot of all macro values taken when a build starts, keyed by macro name without the ${ }
    /// wrapper. MapPath rewrites entries in it, and it is null between builds.
    /// </summary>
    private static Dictionary<string, string> Macros = null;
    /// <summary>
    /// Drive roots such as "Y:/" created by MapPath for the current build, so UnmapLongPaths can
    /// remove each one; null when no mapping was attempted.
    /// </summary>
    private static List<string> MappedPaths = null;
    private static System.Random mDestRandom = new System.Random();
    /// <summary>
    /// Drawn at each build start and written in hexadecimal into DestFolder, so each build gets its
    /// own output folder name.
    /// </summary>
    internal static int DestRandom = 0;
    /// <summary>
    /// The one dialog shown by ShowWarningDialog, closed before a new one replaces it.
    /// </summary>
    private static MessageDialog ms_warningDialog = null;
    /// <summary>
    /// Cleared to empty at the end of every build by UpdateBuildStatus.
    /// </summary>
    public static string PackageType = "";
    /// <summary>
    /// Feature-flag names; the GMRTFeatureAllowed properties pass the same strings to
    /// IDE.IsFeatureEnabled.
    /// </summary>
    public const string kff_gmrt_android = "gmrt-android";
    public const string kff_gmrt_ios = "gmrt-ios";
    public const string kff_gmrt_tvos = "gmrt-tvos";
    public const string kff_gmrt_macos = "gmrt-macos";
    public const string kff_gmrt_linux = "gmrt-linux";
    public const string kff_gmrt_switch = "gmrt-switch";
    public const string kff_gmrt_switch2 = "gmrt-switch2";
    public const string kff_gmrt_xboxseriesxs = "gmrt-xboxseriesxs";
    public const string kff_gmrt_ps5 = "gmrt-ps5";
    /// <summary>
    /// Characters ValidateHostName accepts: ASCII letters, digits, '.' and '-'. Anything else, such
    /// as '_', ':' or a space, makes a host name invalid.
    /// </summary>
    private static string s_validHostChars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789.-";
    /// <summary>
    /// Keeps the missing legal-information confirmation from stacking: set while that dialog is
    /// open and cleared by its destroy handler.
    /// </summary>
    public static ConfirmDialog SwitchConfirm;
    public static ConfirmDialog Switch2Confirm;

    /// <summary>
    /// Looks a key up in the saved Android device lists, preferring the User entry over an Auto
    /// entry with the same key. Returns null for a blank key or when neither list has it.
    /// </summary>
    private static Dictionary<string, object> LookupAndroidDevice(string deviceKey)
    {
      if (string.IsNullOrWhiteSpace(deviceKey))
        return null;
      Dictionary<string, object> devices = SolbeTec.User.DeviceManager.GetPlatformDeviceManager("android").Save();
      Dictionary<string, object> userDevices = devices.ContainsKey("User") ? devices["User"] as Dictionary<string, object> : null;
      Dictionary<string, object> autoDevices = devices.ContainsKey("Auto") ? devices["Auto"] as Dictionary<string, object> : null;
      if (userDevices != null && userDevices.ContainsKey(deviceKey))
        return userDevices[deviceKey] as Dictionary<string, object>;
      return autoDevices != null && autoDevices.ContainsKey(deviceKey) ? autoDevices[deviceKey] as Dictionary<string, object> : null;
    }

    /// <summary>
    /// Reads the connected Android device's ABI via adb and maps it to the
    /// corresponding GMRT target architecture and Android triple. Falls back
    /// to aarch64 when detection is unavailable.
    /// </summary>
    internal static (string targetArch, string androidTriple) DetectAndroidTargetArch()
    {
      // With no selected device, adb is not queried at all and the build targets aarch64.
      string deviceKey = SolbeTec.User.TargetManager.Device;
      if (string.IsNullOrWhiteSpace(deviceKey))
        return ("aarch64", "aarch64-linux-android");
      Dictionary<string, object> device = LookupAndroidDevice(deviceKey);
      // The device entry's hostname is used as the adb serial. With no entry, the device key
      // itself is tried as the serial.
      string serial = (device != null && device.ContainsKey("hostname")) ? device["hostname"] as string : deviceKey;
      if (string.IsNullOrWhiteSpace(serial))
      {
        StudioConsole.WriteLine(eOutputStream.Warning, "Warning: Failed to retrieve serial for device '" + deviceKey + "' - building for aarch64");
        return ("aarch64", "aarch64-linux-android");
      }
      // adb is looked for under <sdk>/platform-tools of the gmrt Android SDK preference. This is
      // separate from the Android SDK preference that CheckAndroidPlatformSettings checks.
      string sdk = Preferences.cronus_platform_preferences.android_sdk_dir;
      if (string.IsNullOrWhiteSpace(sdk))
      {
        StudioConsole.WriteLine(eOutputStream.Warning, "Warning: GMRT Android SDK location is unset");
        return ("aarch64", "aarch64-linux-android");
      }
      string adbPath = FileAPIPath.Combine(sdk, "platform-tools", "adb");
      try
      {
        // Runs adb -s <serial> shell getprop ro.product.cpu.abi. Standard output is read to the
        // end before WaitForExit, so a full pipe cannot stall the child process.
        using (Process process = new Process())
        {
          process.StartInfo.FileName = adbPath;
          process.StartInfo.ArgumentList.Add("-s");
          process.StartInfo.ArgumentList.Add(serial);
          process.StartInfo.ArgumentList.Add("shell");
          process.StartInfo.ArgumentList.Add("getprop");
          process.StartInfo.ArgumentList.Add("ro.product.cpu.abi");
          process.StartInfo.RedirectStandardOutput = true;
          process.StartInfo.UseShellExecute = false;
          process.StartInfo.CreateNoWindow = true;
          process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
          process.StartInfo.StandardOutputEncoding = Encoding.UTF8;
          process.Start();
          string output = process.StandardOutput.ReadToEnd().Trim();
          process.WaitForExit();
          if (process.ExitCode != 0 || string.IsNullOrWhiteSpace(output))
          {
            StudioConsole.WriteLine(eOutputStream.Warning, "Warning: Failed to detect device arch - building for aarch64");
            return ("aarch64", "aarch64-linux-android");
          }
          // Only two ABIs are mapped: arm64-v8a gives aarch64 and x86_64 gives x64, each with its
          // Android triple. Anything else, such as armeabi-v7a, falls back to aarch64 with a
          // warning.
          switch (output)
          {
            case "arm64-v8a":
              return ("aarch64", "aarch64-linux-android");
            case "x86_64":
              return ("x64", "x86_64-linux-android");
            default:
              StudioConsole.WriteLine(eOutputStream.Warning, "Warning: Unsupported device arch '" + output + "' - building for aarch64");
              return ("aarch64", "aarch64-linux-android");
          }
        }
      }
      catch (Exception ex)
      {
        StudioConsole.WriteLine(eOutputStream.Warning, "Warning: Failed to detect device arch (" + ex.Message + ") - building for aarch64");
        return ("aarch64", "aarch64-linux-android");
      }
    }

    /// <summary>
    /// Writes the selected Android device's saved settings plus a runtime key to
    /// targetoptions.json, creating the cache folder first. With no matching device, the file holds
    /// only the runtime.
    /// </summary>
    public static void WriteAndroidTargetOptions(string runtime)
    {
      Dictionary<string, object> target = LookupAndroidDevice(SolbeTec.User.TargetManager.Device) ?? new Dictionary<string, object>();
      target["runtime"] = runtime;
      string data = SolbeTec.Core.Utils.FileAPI.JsonHelper.SerializeObject(target, true, true);
      FileIO.CreateFolder(FileAPIPath.GetDirectoryName(TargetOptions));
      File.WriteAllLines(TargetOptions, new string[1]{ data });
    }

    /// <summary>
    /// Returns true when any dot-separated segment equals, case-sensitively, a Java keyword or
    /// literal such as new, class or true. For "com.new.game" the segment "new" matches, while
    /// "com.New.game" does not. The |= evaluates every segment rather than stopping at the first
    /// hit.
    /// </summary>
    public static bool HasReservedKeyword(string _string)
    {
      string[] segments = _string.Split('.');
      bool hasReserved = false;
      foreach (string str in segments)
	      hasReserved |= "abstract" == str || "assert" == str || "boolean" == str || "break" == str || "byte" == str || "case" == str || "catch" == str || "char" == str || "class" == str || "const" == str || "continue" == str || "default" == str || "do" == str || "double" == str || "else" == str || "enum" == str || "extends" == str || "final" == str || "finally" == str || "float" == str || "for" == str || "goto" == str || "if" == str || "implements" == str || "import" == str || "instanceof" == str || "int" == str || "interface" == str || "long" == str || "native" == str || "new" == str || "package" == str || "private" == str || "protected" == str || "public" == str || "return" == str || "short" == str || "static" == str || "strictfp" == str || "super" == str || "switch" == str || "synchronized" == str || "this" == str || "throw" == str || "throws" == str || "transient" == str || "try" == str || "void" == str || "volatile" == str || "while" == str || "false" == str || "null" == str || "true" == str;
      return hasReserved;
    }

    /// <summary>
    /// True when the name starts or ends with '.' or its first character is a Unicode number, as in
    /// "1game". The string must be non-empty, because char.IsNumber at index 0 throws on "".
    /// CheckAndroidPlatformSettings only reaches this after the ^[a-zA-Z] regex has passed.
    /// </summary>
    public static bool StartsOrEndsWithBadCharacters(string _string)
    {
      return _string.StartsWith(".") || _string.EndsWith(".") || char.IsNumber(_string, 0);
    }

    /// <summary>
    /// Checks Android build prerequisites in a fixed order and stops at the first failure: SDK, NDK
    /// for YYC, JDK, keystore, architectures, package name parts, SDK version fields, included
    /// files, then texture groups. Each failure opens the relevant editor and shows a warning
    /// dialog unless one is already open. Most failures also write a console error whose argument
    /// names the command and settings key to open.
    /// </summary>
    public static bool CheckAndroidPlatformSettings()
    {
      AndroidPreferences android_preferences = Preferences.android_preferences;
      // The status from DirectoryExists(...).wait() is compared with 0, so any non-zero status
      // counts as missing. The SDK must contain a platform-tools folder.
      if (string.IsNullOrWhiteSpace(android_preferences.sdk_location) || SolbeTec.FileAPI.FileSystem.DirectoryExists(FileAPIPath.Combine(android_preferences.sdk_location, "platform-tools"), null, null).wait() != 0)
      {
        string problem = Language.GetString("Configuration_Problem") + " : " + Language.GetString("Build_AndroidSDK_NotFound");
        StudioConsole.WriteLine(eOutputStream.Error, "{0}:" + problem, "open_prefs_tree,machine.Platform Settings.Android.Paths.sdk_location");
        Command.execute("open_prefs_tree", "machine.Platform Settings.Android.Paths.sdk_location");
        if (Common.AndroidMessage == null)
        {
          Common.AndroidMessage = MessageDialog.ShowWarning("Configuration_Problem", "Build_AndroidSDK_NotFound", null, true, null, -1);
          Common.AndroidMessage.OnDestroyed.DoEveryTime((_g => Common.AndroidMessage = null));
        }
        return false;
      }
      // The NDK, with a build subfolder, is required only when the selected runtime is YYC.
      if (SolbeTec.User.TargetManager.Runtime == "YYC" && (string.IsNullOrWhiteSpace(android_preferences.ndk_location) || SolbeTec.FileAPI.FileSystem.DirectoryExists(FileAPIPath.Combine(android_preferences.ndk_location, "build"), null, null).wait() != 0))
      {
        string problem = Language.GetString("Configuration_Problem") + " : " + Language.GetString("Build_AndroidNDK_NotFound");
        StudioConsole.WriteLine(eOutputStream.Error, "{0}:" + problem, "open_prefs_tree,machine.Platform Settings.Android.Paths.ndk_location");
        Command.execute("open_prefs_tree", "machine.Platform Settings.Android.Paths.ndk_location");
        if (Common.AndroidMessage == null)
        {
          Common.AndroidMessage = MessageDialog.ShowWarning("Configuration_Problem", "Build_AndroidNDK_NotFound", null, true, null, -1);
          Common.AndroidMessage.OnDestroyed.DoEveryTime((_g => Common.AndroidMessage = null));
        }
        return false;
      }
      if (string.IsNullOrWhiteSpace(android_preferences.jdk_location) || SolbeTec.FileAPI.FileSystem.DirectoryExists(android_preferences.jdk_location, null, null).wait() != 0)
      {
        string problem = Language.GetString("Configuration_Problem") + " : " + Language.GetString("Build_AndroidJDK_NotFound");
        StudioConsole.WriteLine(eOutputStream.Error, "{0}:" + problem, "open_prefs_tree,machine.Platform Settings.Android.Paths.jdk_location");
        Command.execute("open_prefs_tree", "machine.Platform Settings.Android.Paths.jdk_location");
        if (Common.AndroidMessage == null)
        {
          Common.AndroidMessage = MessageDialog.ShowWarning("Configuration_Problem", "Build_AndroidJDK_NotFound", null, true, null, -1);
          Common.AndroidMessage.OnDestroyed.DoEveryTime((_g => Common.AndroidMessage = null));
        }
        return false;
      }
      // The keystore is a file rather than a folder, so FileExists is used here.
      if (string.IsNullOrWhiteSpace(android_preferences.keystore.filename) || SolbeTec.FileAPI.FileSystem.FileExists(android_preferences.keystore.filename, null, null).wait() != 0)
      {
        string problem = Language.GetString("Configuration_Problem") + " : " + Language.GetString("Build_Android_NoKeystore");
        StudioConsole.WriteLine(eOutputStream.Error, "{0}:" + problem, "open_prefs_tree,machine.Platform Settings.Android.Keystore");
        Command.execute("open_prefs_tree", "machine.Platform Settings.Android.Keystore");
        if (Common.AndroidMessage == null)
        {
          Common.AndroidMessage = MessageDialog.ShowWarning("Configuration_Problem", "Build_Android_NoKeystore", null, true, null, -1);
          Common.AndroidMessage.OnDestroyed.DoEveryTime((_g => Common.AndroidMessage = null));
        }
        return false;
      }
      GMAndroidOptions platformOptions = Common.GetPlatformOptions<GMAndroidOptions>();
      // At least one of armv7, x86_64 and arm64 must be selected.
      if (!platformOptions.option_android_arch_armv7 && !platformOptions.option_android_arch_x86_64 && !platformOptions.option_android_arch_arm64)
      {
        List<ResourceBase> resources = new List<ResourceBase>()
        {
          platformOptions
        };
        string problem = Language.GetString("Configuration_Problem") + " : " + Language.GetString("Build_Android_NoArchs");
        StudioConsole.WriteLine(eOutputStream.Error, "{0}:" + problem, "open_options_editor,Android,,,game.Android.General.Build Settings.Architecture");
        Command.execute("open_options_editor", resources, null, null, "game.Android.General.Build Settings.Architecture");
        if (Common.AndroidMessage == null)
        {
          Common.AndroidMessage = MessageDialog.ShowWarning("Configuration_Problem", "Build_Android_NoArchs", null, true, null, -1);
          Common.AndroidMessage.OnDestroyed.DoEveryTime((_g => Common.AndroidMessage = null));
        }
        return false;
      }
      // Domain, company and product must each start with an ASCII letter and contain no Java
      // keyword segment. They also must not start or end with '.' or start with a digit. The regex
      // tests come first, so an empty part fails there before StartsOrEndsWithBadCharacters can
      // see it.
      if (!Regex.IsMatch(platformOptions.option_android_package_domain, "^[a-zA-Z]") || !Regex.IsMatch(platformOptions.option_android_package_company, "^[a-zA-Z]") || !Regex.IsMatch(platformOptions.option_android_package_product, "^[a-zA-Z]") || HasReservedKeyword(platformOptions.option_android_package_domain) || HasReservedKeyword(platformOptions.option_android_package_company) || HasReservedKeyword(platformOptions.option_android_package_product) || StartsOrEndsWithBadCharacters(platformOptions.option_android_package_domain) || StartsOrEndsWithBadCharacters(platformOptions.option_android_package_company) || StartsOrEndsWithBadCharacters(platformOptions.option_android_package_product))
      {
        List<ResourceBase> resources = new List<ResourceBase>()
        {
          platformOptions
        };
        string problem = Language.GetString("Configuration_Problem") + " : " + Language.GetString("android_package_name_invalid");
        StudioConsole.WriteLine(eOutputStream.Error, "{0}:" + problem, "open_options_editor,Android,,,game.Android.General.Product Information");
        Command.execute("open_options_editor", resources, null, null, "game.Android.General.Product Information");
        if (Common.AndroidMessage == null)
        {
          Common.AndroidMessage = MessageDialog.ShowWarning("Configuration_Problem", "android_package_name_invalid", null, true, null, -1);
          Common.AndroidMessage.OnDestroyed.DoEveryTime((_g => Common.AndroidMessage = null));
        }
        return false;
      }
      // The support library field and the compile, minimum and target SDK fields must all be
      // non-blank. Their values are not checked any further.
      if (string.IsNullOrWhiteSpace(platformOptions.option_android_support_lib) || string.IsNullOrWhiteSpace(platformOptions.option_android_compile_sdk) || string.IsNullOrWhiteSpace(platformOptions.option_android_minimum_sdk) || string.IsNullOrWhiteSpace(platformOptions.option_android_target_sdk))
      {
        List<ResourceBase> resources = new List<ResourceBase>()
        {
          platformOptions
        };
        string problem = Language.GetString("Configuration_Problem") + " : " + Language.GetString("android_build_settings_invalid");
        StudioConsole.WriteLine(eOutputStream.Error, "{0}:" + problem, "open_options_editor,Android,,,game.Android.General.Build Settings");
        Command.execute("open_options_editor", resources, null, null, "game.Android.General.Build Settings");
        if (Common.AndroidMessage == null)
        {
          Common.AndroidMessage = MessageDialog.ShowWarning("Configuration_Problem", "android_build_settings_invalid", null, true, null, -1);
          Common.AndroidMessage.OnDestroyed.DoEveryTime((_g => Common.AndroidMessage = null));
        }
        return false;
      }
      // Rejects any included file whose reference path is datafiles/assets itself or lies under
      // datafiles/assets/. For example, datafiles/assets/a.png fails while datafiles/assetsx/a.png
      // passes. This check and the texture-group check show only the dialog and write no console
      // line.
      if (ProjectInfo.Current.IncludedFiles.Find(res =>
      {
        if (!FileIO.ResourceReferencePath(res.filePath).StartsWith("datafiles/assets/"))
	        return "datafiles/assets" == FileIO.ResourceReferencePath(res.filePath);
        return true;
      }) != null)
      {
        Command.execute("open_included_files_editor");
        if (Common.AndroidMessage == null)
        {
          Common.AndroidMessage = MessageDialog.ShowWarning("Configuration_Problem", "android_build_includedfiles_has_assets_root", null, true, null, -1);
          Common.AndroidMessage.OnDestroyed.DoEveryTime((_g => Common.AndroidMessage = null));
        }
        return false;
      }
      // Same rule for dynamic texture group directories, tested against assets and assets/.
      if (ProjectInfo.Current.TextureGroups.Find(res =>
      {
        if (!FileIO.ResourceReferencePath(res.directory).StartsWith("assets/"))
	        return "assets" == FileIO.ResourceReferencePath(res.directory);
        return true;
      }) != null)
      {
        Command.execute("manage_texture_groups");
        if (Common.AndroidMessage == null)
        {
          Common.AndroidMessage = MessageDialog.ShowWarning("Configuration_Problem", "android_build_dynamic_texturegroup_has_assets_root", null, true, null, -1);
          Common.AndroidMessage.OnDestroyed.DoEveryTime((_g => Common.AndroidMessage = null));
        }
        return false;
      }
      return true;
    }

    /// <summary>
    /// Scans the SDK's platforms folder synchronously and returns the largest N from entries named
    /// like android-N; android-33 and android-34 give 34. Names that do not split on '-' into
    /// exactly two parts with a numeric second part are skipped. A missing folder or read error
    /// leaves the result at 0.
    /// </summary>
    public static int GetAndroidSDKLatestVersion(string pathToSdk)
    {
      int largestVersion = 0;
      SolbeTec.FileAPI.FileSystem.GetDirectoryEntries(Path.Combine(pathToSdk, "platforms"), SearchOption.TopDirectoryOnly, (r, ud) =>
      {
        foreach (string folderName in (string[]) r)
        {
          string[] nameParts = folderName.Split('-');
          int result;
          if (nameParts.Length == 2 && int.TryParse(nameParts[1], out result) && result > largestVersion)
            largestVersion = result;
        }
      }, (r, msg, ud) => { }).wait();
      return largestVersion;
    }

    /// <summary>
    /// Reads &lt;sdk&gt;/&lt;_tools&gt;/source.properties and returns the text after the first line
    /// starting with Pkg.Revision=, with trailing whitespace removed. A blank _pathToSDK means the
    /// Android SDK preference. A missing file or missing line leaves "0.0.0".
    /// </summary>
    public static string GetAndroidSDKToolsVersion(string _pathToSDK = "", string _tools = "tools")
    {
      string versionString = "0.0.0";
      if (string.IsNullOrWhiteSpace(_pathToSDK))
        _pathToSDK = Preferences.android_preferences.sdk_location;
      SolbeTec.FileAPI.FileSystem.ReadText(FileAPIPath.Combine(_pathToSDK, _tools, "source.properties"), (_r, _ud) =>
      {
        if (!(_r is string))
          return;
        using (StringReader stringReader = new StringReader(_r as string))
        {
          string str;
          while ((str = stringReader.ReadLine()) != null)
          {
            string prefix = "Pkg.Revision=";
            if (str.StartsWith(prefix))
            {
              versionString = str.Substring(prefix.Length).TrimEnd();
              break;
            }
          }
        }
      }, (_r, _msg, _ud) => { }).wait();
      return versionString;
    }

    /// <summary>
    /// Each flag is on for internal developers, or when the feature named by the matching kff_
    /// constant is enabled.
    /// </summary>
    public static bool GMRTFeatureAllowed_ANDROID => IDE.CurrentUser.InternalDeveloper || IDE.IsFeatureEnabled("gmrt-android", false);

    public static bool GMRTFeatureAllowed_IOS => IDE.CurrentUser.InternalDeveloper || IDE.IsFeatureEnabled("gmrt-ios", false);

    public static bool GMRTFeatureAllowed_TVOS => IDE.CurrentUser.InternalDeveloper || IDE.IsFeatureEnabled("gmrt-tvos", false);

    public static bool GMRTFeatureAllowed_MACOS => IDE.CurrentUser.InternalDeveloper || IDE.IsFeatureEnabled("gmrt-macos", false);

    public static bool GMRTFeatureAllowed_Linux => IDE.CurrentUser.InternalDeveloper || IDE.IsFeatureEnabled("gmrt-linux", false);

    public static bool GMRTFeatureAllowed_SWITCH => IDE.CurrentUser.InternalDeveloper || IDE.IsFeatureEnabled("gmrt-switch", false);

    public static bool GMRTFeatureAllowed_SWITCH2 => IDE.CurrentUser.InternalDeveloper || IDE.IsFeatureEnabled("gmrt-switch2", false);

    public static bool GMRTFeatureAllowed_XBOXSERIESXS => IDE.CurrentUser.InternalDeveloper || IDE.IsFeatureEnabled("gmrt-xboxseriesxs", false);

    public static bool GMRTFeatureAllowed_PS5 => IDE.CurrentUser.InternalDeveloper || IDE.IsFeatureEnabled("gmrt-ps5", false);

    /// <summary>
    /// Setting the state runs UpdateBuildStatus first, while mBuildActive still holds the old
    /// value, because that method picks its start or finish branch from the previous state. The
    /// getter reads without taking the lock.
    /// </summary>
    internal static eBuildType BuildActive
    {
      get => Common.mBuildActive;
      set
      {
        lock (Common.mBuildMutex)
        {
          Common.UpdateBuildStatus(value);
          Common.mBuildActive = value;
        }
      }
    }

    /// <summary>
    /// Replacing the process calls IDE.EndBuildProcess for an old one and IDE.BeginBuildProcess for
    /// a new non-null one. So assigning null ends tracking, and assigning a second process ends the
    /// first before beginning the next. The setter does not stop the old process; UpdateBuildStatus
    /// terminates it on Stopping.
    /// </summary>
    internal static CmdProcess BuildProcess
    {
      get => Common.mBuildProcess;
      set
      {
        if (Common.mBuildProcess != null)
          IDE.EndBuildProcess();
        Common.mBuildProcess = value;
        if (Common.mBuildProcess == null)
          return;
        IDE.BeginBuildProcess();
      }
    }

    internal static bool IsDebug { get; set; }

    /// <summary>
    /// Stripping ${ and } gives the plain macro name, "asset_compiler_cache_directory", which is
    /// how entries in the Macros snapshot are keyed.
    /// </summary>
    private static string AssetCompilerMacroKey => "${asset_compiler_cache_directory}".Replace("${", "").Replace("}", "");

    private static string TempDirectoryMacroKey => "${temp_directory}".Replace("${", "").Replace("}", "");

    private static string RuntimeLocationMacroKey => "${runtimeLocation}".Replace("${", "").Replace("}", "");

    internal static string ProjectFullFilename => MacroExpansion.Expand("${project_full_filename}");

    internal static string ProjectName => MacroExpansion.Expand("${project_name}");

    /// <summary>
    /// Returns the per-build output folder under the temp directory, using the snapshot's temp
    /// value when present so a subst-mapped drive is used. For project "My Game", DestRandom 255
    /// and runtime "VM", the last path part is My_Game_FF_VM.
    /// </summary>
    internal static string DestFolder(string runtime)
    {
      string tempDir = "${temp_directory}";
      if (Common.Macros != null)
      {
        string str;
        if (Common.Macros.TryGetValue(Common.TempDirectoryMacroKey, out str))
          tempDir = str;
      }
      return MacroExpansion.Expand(FileAPIPath.Combine(tempDir, Common.ProjectName.Replace(" ", "_") + "_" + Common.DestRandom.ToString("X") + "_" + runtime));
    }

    /// <summary>
    /// Prefers the snapshot value, which may be a mapped drive like "X:/", over a fresh expansion;
    /// TempDirectoryUnmapped always gives the real path.
    /// </summary>
    internal static string TempDirectory
    {
      get
      {
        if (Common.Macros != null)
        {
          string str;
          if (Common.Macros.TryGetValue(Common.TempDirectoryMacroKey, out str))
            return str;
        }
        return MacroExpansion.Expand("${temp_directory}");
      }
    }

    internal static string TempDirectoryUnmapped => MacroExpansion.Expand("${temp_directory}");

    /// <summary>
    /// Same snapshot-first lookup as TempDirectory, applied to the runtime location.
    /// </summary>
    internal static string RuntimeLocation
    {
      get
      {
        if (Macros != null)
        {
          string str;
          if (Macros.TryGetValue(RuntimeLocationMacroKey, out str))
            return str;
        }
        return MacroExpansion.Expand("${runtimeLocation}");
      }
    }

    /// <summary>
    /// These files sit in the project's folder under the asset compiler cache, so their location
    /// follows ${project_cache_directory_name}.
    /// </summary>
    internal static string CurrentMacrosPath => FileAPIPath.Combine(Common.AssetCompileCache, "macros.json");

    internal static string OptionsIniPath(string runtime) => FileAPIPath.Combine(Common.DestFolder(runtime), "options.ini");

    internal static string PreferencesPath => FileAPIPath.Combine(Common.AssetCompileCache, "preferences.json");

    internal static string GMRTPreferencesPath => FileAPIPath.Combine(Common.AssetCompileCache, "GMRTPreferences.json");

    internal static string TargetOptions => MacroExpansion.Expand(FileAPIPath.Combine(Common.AssetCompileCache, "targetoptions.json"));

    internal static string AssetCompileCache => MacroExpansion.Expand(FileAPIPath.Combine("${asset_compiler_cache_directory}", "${project_cache_directory_name}"));

    internal static string UserDirectory => MacroExpansion.Expand("${user_directory}");

    /// <summary>
    /// build.bff is the file WriteToBuildFile writes and passes to igor with -options, and the one
    /// WriteToCronusBuildFile passes to gmrt with --ide-bff.
    /// </summary>
    internal static string BuildFilename => MacroExpansion.Expand(FileAPIPath.Combine("${temp_directory}", "build.bff"));

    /// <summary>
    /// Returned as the text "True" or "False".
    /// </summary>
    internal static string Verbose => PreferencesManager.Get<bool>("cloud.General Settings.Compiling.ShowVerboseCommands", false).ToString();

    /// <summary>
    /// Records a run for analytics, with the real platform substituted for Test. Debug runs also
    /// send a Debug event whose values alternate key and value (platform, runtime, device,
    /// projectName). The profile union is named by mode, with the platform in a one-item list such
    /// as [ "Android" ].
    /// </summary>
    private static void LogRunAnalytic()
    {
      string platform = SolbeTec.User.TargetManager.Platform;
      if ("Test" == platform)
        platform = SolbeTec.User.TargetManager.TestPlatform_Actual;
      bool isDebug = Common.IsDebug;
      IDE.LogRunAnalytic(platform, SolbeTec.User.TargetManager.Runtime, isDebug);
      if (isDebug)
      {
        string[] values = new string[8]
        {
          "platform",
          platform,
          "runtime",
          SolbeTec.User.TargetManager.Runtime,
          "device",
          SolbeTec.User.TargetManager.Device,
          "projectName",
          MacroExpansion.Expand("${project_name}")
        };
        IDE.Analytics_Send("Debug", values);
      }
      if (isDebug)
        IDE.Analytics.ProfileUnion("Module Debug", string.Format("[ \"{0}\" ]", platform));
      else
        IDE.Analytics.ProfileUnion("Module Run", string.Format("[ \"{0}\" ]", platform));
    }

    /// <summary>
    /// Called with the new state while mBuildActive still holds the old one. From Nothing or
    /// PrePackage, moving to any other build type starts a build, and moving to Nothing, Stopping,
    /// PrePackage or ForceStop starts nothing. From any other state, every new value runs the
    /// finish branch.
    /// </summary>
    private static void UpdateBuildStatus(eBuildType _value)
    {
      if (eBuildType.Nothing == Common.mBuildActive || eBuildType.PrePackage == Common.mBuildActive)
      {
        switch (_value)
        {
          case eBuildType.Nothing:
          case eBuildType.Stopping:
          case eBuildType.PrePackage:
          case eBuildType.ForceStop:
            // A remote stop needs the macros while stopping, so a fresh snapshot is taken in that
            // case only.
            if (eBuildType.Stopping == _value && StopProgram.StopRemoteAction != null)
              Common.AssignMacros();
            break;
          default:
            if (eBuildType.Package == _value)
              PackageProgram.SendBuildEvent();
            if (eBuildType.Run == _value)
              Common.LogRunAnalytic();
            Common.AssignMacros();
            // The snapshot is taken before the new random value, so DestFolder for this build
            // reads the matching temp path and a new folder name.
            Common.DestRandom = Common.mDestRandom.Next();
            Command.execute("build_started", _value);
            break;
        }
      }
      else
      {
        // Finish order: remove subst drives, drop the snapshot, raise the two finish commands,
        // then clear PackageType. This runs for a change from an active build to any value,
        // Stopping and ForceStop included.
        Common.UnmapLongPaths();
        Common.CleanMacros();
        Command.execute("build_finished");
        Command.execute("build_completed");
        Common.PackageType = "";
      }
      // Independent of the branches above: on Stopping, a running build process is terminated and
      // cleared. Clearing it also calls IDE.EndBuildProcess through the BuildProcess setter.
      if (eBuildType.Stopping != _value || Common.BuildProcess == null)
        return;
      if (!Common.BuildProcess.HasExited)
        Common.BuildProcess.Terminate();
      Common.BuildProcess = null;
    }

    /// <summary>
    /// Replaces any earlier snapshot with the current values from MacroExpansion.
    /// </summary>
    private static void AssignMacros() => Common.Macros = MacroExpansion.GetMacros();

    private static void CleanMacros() => Common.Macros = null;

    /// <summary>
    /// Searches Z down to B for a letter with no drive root; A is never tried, because the loop
    /// ends when the letter becomes 'A'. Returns char.MinValue when every letter is taken or
    /// DriveInfo throws.
    /// </summary>
    private static char GetFreeDriveLetter()
    {
      try
      {
        char driveLetter = 'Z';
        DriveInfo[] drives = DriveInfo.GetDrives();
        do
        {
          // Drive names are matched in the "<letter>:\" form that DriveInfo uses on Windows.
          if (drives.FirstOrDefault<DriveInfo>(d => d.Name.StartsWith(driveLetter + ":\\")) == null)
            return driveLetter;
          --driveLetter;
        }
        while (driveLetter != 'A');
      }
      catch
      {
      }
      return char.MinValue;
    }

    /// <summary>
    /// Maps the path in the macro snapshot to a free drive letter with subst, then replaces the
    /// snapshot value with that letter. For example, a long temp path becomes "Y:/". Macros and
    /// MappedPaths must both be non-null before this call. It returns char.MinValue when no letter
    /// is free or subst reports a non-zero result, and the macro is then left unchanged.
    /// </summary>
    private static char MapPath(string _macroName)
    {
      string path;
      char freeDriveLetter = Common.GetFreeDriveLetter();
      if (freeDriveLetter != char.MinValue)
      {
        // Only a result of zero from Run counts as success.
        if (new CmdProcess("cmd", string.Format("/c subst {0}: \"{1}\"", freeDriveLetter, Common.Macros[_macroName]), eOutputStream.Warning, true, null, null).Run(true, null, 0) == 0)
        {
          path = freeDriveLetter.ToString() + ":/";
          Common.Macros[_macroName] = path;
          Common.MappedPaths.Add(path);
          return freeDriveLetter;
        }
      }
      return char.MinValue;
    }

    /// <summary>
    /// Removes a mapping with subst &lt;letter&gt;: /d, taking the letter from the first character;
    /// "Y:/" gives "subst Y: /d". The result is not checked.
    /// </summary>
    private static void UnmapPath(string _mappedPath)
    {
      string args = string.Format("/c subst {0}: /d", _mappedPath[0]);
      new CmdProcess("cmd", args, eOutputStream.Warning, true, null, null).Run(true, null, 0);
    }

    /// <summary>
    /// Runs at build end. Every mapped root is removed and the list is dropped, so the next build
    /// starts with no list.
    /// </summary>
    private static void UnmapLongPaths()
    {
      if (Common.MappedPaths == null)
        return;
      foreach (string mappedPath in Common.MappedPaths)
        Common.UnmapPath(mappedPath);
      Common.MappedPaths = null;
    }

    /// <summary>
    /// Builds the string map that WriteToBuildFile serialises for igor. As a side effect it sets
    /// the GMAssetLogLoc environment variable for this process. Test resolves to the real test
    /// platform.
    /// </summary>
    internal static Dictionary<string, string> CreateDefaultEnvironment(
      string runtime,
      string platform = null)
    {
      Environment.SetEnvironmentVariable("GMAssetLogLoc", Common.AssetCompileCache);
      // CodeBase gives the entry assembly's location as a URI, and its LocalPath becomes
      // applicationPath.
      System.Uri uri = new System.Uri(Assembly.GetEntryAssembly().GetName().CodeBase);
      if (string.IsNullOrEmpty(platform))
        platform = SolbeTec.User.TargetManager.Platform;
      if ("Test" == platform)
        platform = SolbeTec.User.TargetManager.TestPlatform_Actual;
      GMProject current = ProjectInfo.Current;
      List<string> configParents = current.GetConfigParents(current.config);
      // The parent chain is reversed before joining: if GetConfigParents returns [A, B],
      // configParents is "B,A".
      configParents.Reverse();
      string configParentList = string.Join(",", (IEnumerable<string>) configParents);
      // Mapping has to happen before the dictionary below is built, because TempDirectory and
      // RuntimeLocation read the rewritten snapshot. MapPath indexes Macros, so a snapshot must
      // already exist; the start branch of UpdateBuildStatus provides it. A mapping that fails
      // leaves that macro's original path in place.
      if (Common.RequiresSubst)
      {
        Common.MappedPaths = new List<string>();
        Common.MapPath(Common.AssetCompilerMacroKey);
        Common.MapPath(Common.TempDirectoryMacroKey);
        Common.MapPath(Common.RuntimeLocationMacroKey);
      }
      // targetFile, assetCompiler and compile_output_file_name start empty, and debug and rerun
      // start as "False".
      Dictionary<string, string> env = new Dictionary<string, string>()
      {
        {
          "targetFile",
          ""
        },
        {
          "assetCompiler",
          ""
        },
        {
          "debug",
          "False"
        },
        {
          "rerun",
          "False"
        },
        {
          "compile_output_file_name",
          ""
        },
        {
          "useShaders",
          "True"
        },
        {
          "steamOptions",
          Common.ToLiteral(MacroExpansion.Expand(Preferences.SteamOptionsPath))
        },
        {
          "config",
          Common.ToLiteral(ProjectInfo.Current.config)
        },
        {
          "configParents",
          Common.ToLiteral(configParentList)
        },
        {
          "outputFolder",
          Common.ToLiteral(Common.DestFolder(runtime))
        },
        {
          "projectName",
          Common.ToLiteral(Common.ProjectName)
        },
        {
          "macros",
          Common.ToLiteral(Common.CurrentMacrosPath)
        },
        {
          "projectDir",
          Common.ToLiteral(MacroExpansion.Expand("${project_dir}"))
        },
        {
          "preferences",
          Common.ToLiteral(MacroExpansion.Expand(Common.PreferencesPath))
        },
        {
          "projectPath",
          MacroExpansion.Expand("${project_full_filename}")
        },
        {
          "tempFolder",
          Common.ToLiteral(Common.TempDirectory)
        },
        {
          "tempFolderUnmapped",
          Common.ToLiteral(Common.TempDirectoryUnmapped)
        },
        {
          "userDir",
          Common.ToLiteral(Common.UserDirectory)
        },
        {
          "runtimeLocation",
          Common.ToLiteral(Common.RuntimeLocation)
        },
        {
          "targetOptions",
          Common.ToLiteral(Common.TargetOptions)
        },
        {
          "targetMask",
          SolbeTec.Utils.Targets.TargetMask[platform].ToString()
        },
        {
          "applicationPath",
          Common.ToLiteral(new FileInfo(uri.LocalPath).FullName)
        }
      };
      return env;
    }

    /// <summary>
    /// Adds ports, the prefabs folder, the project tool and the leniency flag to _env, writes _env
    /// as JSON to build.bff, and only then starts igor. Creating the folder and writing the file
    /// are asynchronous and chained through callbacks, so the process starts inside the write
    /// callback and this method returns before then. A failure at either step is only logged: no
    /// process starts and _onComplete is not called.
    /// </summary>
    internal static void WriteToBuildFile(
      Dictionary<string, string> _env,
      string _command,
      CmdProcess.OnCmdCompletion _onComplete,
      bool resetBuildState = true)
    {
      // These four keys are set on every call and overwrite any values the caller supplied; sdlm
      // is added only in leniency mode.
      _env["helpPort"] = PreferencesManager.GetSetting<int>("machine.General Settings.Help.WebServerPort").ToString();
      _env["debuggerPort"] = PreferencesManager.GetSetting<int>("machine.General Settings.Debugging.DebuggerPort").ToString();
      _env["prefabs"] = ProjectInfo.PrefabCentralPaths.EnvironmentPackagesFolderPath;
      _env["projecttool"] = ProjectTool.Locator.FindTool();
      if (ProjectInfo.SerialiserDeveloperLeniencyMode)
        _env["sdlm"] = "true";
      string output = SolbeTec.Core.Utils.FileAPI.JsonHelper.SerializeObject(_env, true, true);
      SolbeTec.FileAPI.FileSystem.CreateDirectory(FileAPIPath.GetDirectoryName(Common.BuildFilename), (_1, _2) => SolbeTec.FileAPI.FileSystem.WriteText(Common.BuildFilename, output, (_result, _userData) =>
      {
        bool showCommands = PreferencesManager.Get<bool>("cloud.General Settings.Compiling.ShowCommandsInCompileWindow", false);
        int maxJobs = PreferencesManager.Get<int>("machine.General Settings.Compiling.MaxParallelJobs", false);
        // With MaxParallelJobs 8, commands hidden and no case-insensitive option, this gives -j=8
        // -options="<bff>" -q -- <command>, with the empty option leaving a double space.
        string Arguments = string.Format("-j={2} {3} -options=\"{0}\" {1} -- " + _command, Common.BuildFilename, showCommands ? "-v" : "-q", maxJobs, Common.AssetCompilerOption());
        // A -mqtt=<connect string> prefix is added only when the mqtt feature is on and at least
        // one MQTT device has RunFlag set.
        if (IDE.IsFeatureEnabled("mqtt", false) && IDE.MqttDevices.Count > 0)
        {
          System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
          int runDeviceCount = 0;
          foreach (IDE.MqttClientDevice mqttDevice in IDE.MqttDevices)
          {
            if (mqttDevice.RunFlag)
            {
              if (runDeviceCount > 0)
                stringBuilder.Append(";");
              ++runDeviceCount;
              stringBuilder.Append(mqttDevice.ID);
            }
          }
          if (runDeviceCount > 0)
            Arguments = string.Format("-mqtt={0} {1}", IDE.MqttConnectString, Arguments);
        }
        Common.BuildProcess = new CmdProcess(MacroExpansion.Expand("${igor_path}"), Arguments, eOutputStream.Normal, showCommands, null, null);
        Common.BuildProcess.OnCompletion.DoEveryTime(_exitcode =>
        {
          // A non-zero exit while BuildActive is already Nothing, or exit -1 while stopping, moves
          // to ForceStop and skips the reset to Nothing. From Stopping this runs the finish branch
          // of UpdateBuildStatus; from Nothing it raises nothing. Because resetBuildState is
          // captured, once cleared it stays false for this closure.
          if (_exitcode != 0 && eBuildType.Nothing == Common.BuildActive || _exitcode == -1 && Common.BuildActive == eBuildType.Stopping)
          {
            resetBuildState = false;
            Common.BuildActive = eBuildType.ForceStop;
          }
          if (resetBuildState)
            Common.BuildActive = eBuildType.Nothing;
          // Clearing BuildProcess calls IDE.EndBuildProcess through the setter.
          Common.BuildProcess = null;
        });
        // The caller's handler is registered after the state handler above.
        Common.BuildProcess.OnCompletion.DoEveryTime(_onComplete);
        Common.BuildProcess.RunAsync();
      }, (_result, _message, _userData) =>
      {
        Log.WriteLine(eLog.Default, string.Format("Failed to write \"{0}\"", Common.BuildFilename));
        Log.WriteLine(eLog.Default, _message);
      }, eFileMode.Create), (_result, _message, _userData) =>
      {
        Log.WriteLine(eLog.Default, string.Format("Failed to create folder for \"{0}\"", Common.BuildFilename));
        Log.WriteLine(eLog.Default, _message);
      });
    }

    /// <summary>
    /// Returns -ac=/cins only when the case-insensitive preference is on and the host is not
    /// Windows; otherwise returns an empty string. Both sides of the &amp; are evaluated.
    /// </summary>
    private static string AssetCompilerOption()
    {
      return !(PreferencesManager.Get<bool>("machine.General Settings.CaseInsensitiveMode", false) & !System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) ? "" : "-ac=/cins";
    }

    internal static bool IsGMRTInstalled()
    {
      return false;
    }

    /// <summary>
    /// Gives the gmrt toolchain folder and clean job name for the selected platform, for Cronus
    /// runtimes only; any other runtime leaves two empty strings without logging. Inside a dev
    /// workspace the folder gains a libs_&lt;triple&gt; subfolder, plus NATIVE when the host
    /// differs from the target, or always for wasm, iOS and Android. On a Windows host with a
    /// workspace toolchain and target mac, this gives
    /// &lt;toolchain&gt;/libs_arm64-apple-darwin/NATIVE and job Clean-macos-arm64.
    /// </summary>
    internal static void GetChronusToolchainDir(out string _toolchainDir, out string _buildJobs)
    {
      _toolchainDir = "";
      _buildJobs = "";
      switch (SolbeTec.User.TargetManager.Runtime)
      {
        case "CronusVM":
        case "CronusNode":
        case "Cronus":
          _toolchainDir = FileAPIPath.GetFullPath(Preferences.cronus_platform_preferences.cronus_toolchain_path);
          string platform = SolbeTec.User.TargetManager.Platform.ToLower();
          string iosTarget;
          switch (platform)
          {
            case "windows":
              if (Common.IsGMRTDevPath(_toolchainDir))
                _toolchainDir = FileAPIPath.Combine(_toolchainDir, "libs_" + "x86_64-pc-windows-msvc");
              _buildJobs = "Clean-windows-x64";
              return;
            case "linux":
              if (Common.IsGMRTDevPath(_toolchainDir))
              {
                _toolchainDir = FileAPIPath.Combine(_toolchainDir, "libs_" + "x86_64-linux-gnu");
                if (Platform.OSType != global::Core.CoreOS.OSType.Linux)
                  _toolchainDir = FileAPIPath.Combine(_toolchainDir, "NATIVE");
              }
              _buildJobs = "Clean-linux-x64";
              return;
            case "mac":
              if (Common.IsGMRTDevPath(_toolchainDir))
              {
                _toolchainDir = FileAPIPath.Combine(_toolchainDir, "libs_" + "arm64-apple-darwin");
                if (Platform.OSType != global::Core.CoreOS.OSType.Mac)
                  _toolchainDir = FileAPIPath.Combine(_toolchainDir, "NATIVE");
              }
              _buildJobs = "Clean-macos-arm64";
              return;
            // operagx and wasm share one wasm32 toolchain folder and clean job.
            case "operagx":
            case "wasm":
              if (Common.IsGMRTDevPath(_toolchainDir))
                _toolchainDir = FileAPIPath.Combine(_toolchainDir, "libs_wasm32-emscripten", "NATIVE");
              _buildJobs = "Clean-wasm32-browser";
              return;
            case "ios":
              // On failure the folder is emptied and the job name stays "" from the top.
              // CheckPlatformSettings then skips its gmrt executable check.
              if (!Common.TryGetGMRTIOSTarget(false, out iosTarget, out List<string> _))
              {
                _toolchainDir = "";
                return;
              }
              if (Common.IsGMRTDevPath(_toolchainDir))
                _toolchainDir = FileAPIPath.Combine(_toolchainDir, "libs_" + iosTarget, "NATIVE");
              _buildJobs = "Clean-" + iosTarget;
              return;
            case "android":
              // adb is queried for the device ABI only inside a dev workspace, which blocks on the
              // adb process; outside it the base folder is used unchanged.
              if (Common.IsGMRTDevPath(_toolchainDir))
              {
                string androidTriple = Common.DetectAndroidTargetArch().androidTriple;
                _toolchainDir = FileAPIPath.Combine(_toolchainDir, "libs_" + androidTriple, "NATIVE");
              }
              _buildJobs = "Clean-native-android";
              return;
            default:
              _buildJobs = "";
              _toolchainDir = "";
              Log.WriteLine(unchecked((eLog) (-1)), "GMRT: Error: No clean action exists for this target");
              return;
          }
      }
    }

    /// <summary>
    /// True when path lies strictly inside the folder named by YYC_WORKSPACE, comparing full paths
    /// without regard to case. The separator added to the workspace stops C:\ws2\x from matching a
    /// workspace C:\ws, and the workspace folder itself does not count as inside. An unset or empty
    /// YYC_WORKSPACE gives false; otherwise each call writes a debug log line.
    /// </summary>
    internal static bool IsGMRTDevPath(string path)
    {
      string workspace = Environment.GetEnvironmentVariable("YYC_WORKSPACE");
      if (string.IsNullOrEmpty(workspace))
        return false;
      Log.WriteLine(eLog.Debug, "GMRT Dev workspace found: " + workspace);
      string workspaceFullPath = Path.GetFullPath(workspace);
      string fullPath = Path.GetFullPath(path);
      return fullPath.StartsWith(workspaceFullPath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Works out the gmrt executable for targetTriple and passes it to WriteToCronusBuildFile,
    /// together with a cache folder under the user's documents and the joined args. Blank entries
    /// in args are dropped before joining with spaces.
    /// </summary>
    internal static void RunGMRT(
      List<string> args,
      string targetTriple,
      string buildJobs,
      CmdProcess.OnCmdCompletion _onComplete,
      bool resetBuildState = true)
    {
      // tripleOSType is compared with Platform.OSType by casting it, so 0, 1 and 2 must be the OSType
      // values of Windows, Mac and Linux. With any other triple, tripleOSType stays -1 and the NATIVE
      // subfolder is always used.
      int tripleOSType = -1;
      if (targetTriple.ToLower().Contains("x86_64-pc-windows-msvc"))
        tripleOSType = 0;
      else if (targetTriple.ToLower().Contains("arm64-apple-darwin"))
        tripleOSType = 1;
      else if (targetTriple.ToLower().Contains("x86_64-linux-gnu"))
        tripleOSType = 2;
      bool isDesktopTriple = tripleOSType != -1;
      bool isDebug = Preferences.cronus_platform_preferences.cronus_compiler_buildtype == "Debug";
      // Inside a dev workspace the triple's libs folder is used, with NATIVE appended unless the
      // triple is a desktop one matching the host OS.
      string path = FileAPIPath.GetFullPath(Preferences.cronus_platform_preferences.cronus_toolchain_path);
      if (Common.IsGMRTDevPath(path))
      {
        path = FileAPIPath.Combine(path, "libs_" + targetTriple);
        if (!isDesktopTriple || Platform.OSType != (global::Core.CoreOS.OSType) tripleOSType)
          path = FileAPIPath.Combine(path, "NATIVE");
      }
      string binDir = FileAPIPath.Combine(path, isDebug ? "Debug" : "Release", "bin");
      // Debug builds use gmrtd and release builds gmrt, with .exe on a Windows host; Release on
      // Windows gives <path>/Release/bin/gmrt.exe.
      string gmrtPath = FileAPIPath.Combine(binDir, "gmrt" + (isDebug ? "d" : "") + (Platform.OSType == global::Core.CoreOS.OSType.Windows ? ".exe" : ""));
      string cacheDir = FileAPIPath.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "GameMaker", "Cache");
      // generate-symbols is always "True" here, which WriteToCronusBuildFile turns into
      // --script-build-type=Debug.
      Dictionary<string, string> env = new Dictionary<string, string>()
      {
        {
          "gmrt",
          gmrtPath
        },
        {
          "cache-dir",
          cacheDir
        },
        {
          "generate-symbols",
          "True"
        },
        {
          "args",
          string.Join(" ", args.Where<string>(s => !string.IsNullOrWhiteSpace(s)))
        }
      };
      Common.WriteToCronusBuildFile(env, isDebug, buildJobs, _onComplete, resetBuildState);
    }

    /// <summary>
    /// Matches the three runtime names exactly, whereas CheckPlatformSettings tests
    /// StartsWith("Cronus").
    /// </summary>
    internal static bool IsGMRTRuntime(string runtime) => runtime == "Cronus" || runtime == "CronusVM" || runtime == "CronusNode";

    /// <summary>
    /// Builds the semicolon-separated job list for a build graph. Build always includes the
    /// executor: interpreter for CronusVM, native otherwise. Package, Run and Clean include the
    /// executor only when their execAgnostic flag is false, and an arch suffix only when arch is
    /// set and their archAgnostic flag is false. For targetId windows, runtime CronusVM, build and
    /// run, arch x64: Build-interpreter-windows-x64;Run-windows-x64. With no flags set the result
    /// is "".
    /// </summary>
    internal static string ConstructBuildGraphJobsList(
      string targetId,
      string runtime,
      bool buildTarget,
      bool packageTarget,
      bool runTarget,
      bool cleanTarget,
      string arch = "",
      string buildFlavour = "",
      string runFlavour = "",
      bool archAgnosticPackage = false,
      bool archAgnosticRun = false,
      bool archAgnosticClean = false,
      bool execAgnosticPackage = true,
      bool execAgnosticRun = true,
      bool execAgnosticClean = true)
    {
      List<string> values = new List<string>();
      string executor = "native";
      if (runtime == "CronusVM")
        executor = "interpreter";
      if (buildTarget)
      {
        string flavourSuffix = string.IsNullOrEmpty(buildFlavour) ? "" : "-" + buildFlavour;
        string archSuffix = string.IsNullOrEmpty(arch) ? "" : "-" + arch;
        // The build flavour comes before the executor, as in Build-debug-native-windows, while the
        // run flavour comes last.
        values.Add(string.Format("Build{0}-{1}-{2}{3}", flavourSuffix, executor, targetId, archSuffix));
      }
      if (packageTarget)
      {
        string executorSuffix = execAgnosticPackage ? "" : "-" + executor;
        string archSuffix = archAgnosticPackage || string.IsNullOrEmpty(arch) ? "" : "-" + arch;
        values.Add(string.Format("Package{0}-{1}{2}", executorSuffix, targetId, archSuffix));
      }
      if (runTarget)
      {
        string executorSuffix = execAgnosticRun ? "" : "-" + executor;
        string archSuffix = archAgnosticRun || string.IsNullOrEmpty(arch) ? "" : "-" + arch;
        string flavourSuffix = string.IsNullOrEmpty(runFlavour) ? "" : "-" + runFlavour;
        values.Add(string.Format("Run{0}-{1}{2}{3}", executorSuffix, targetId, archSuffix, flavourSuffix));
      }
      if (cleanTarget)
      {
        string executorSuffix = execAgnosticClean ? "" : "-" + executor;
        string archSuffix = archAgnosticClean || string.IsNullOrEmpty(arch) ? "" : "-" + arch;
        values.Add(string.Format("Clean{0}-{1}{2}", executorSuffix, targetId, archSuffix));
      }
      return string.Join<string>(';', values);
    }

    /// <summary>
    /// Creates &lt;project folder&gt;/Build and, in that callback, assembles gmrt's command line
    /// and starts it asynchronously as BuildProcess. Options come from _env (gmrt path, cache
    /// folder, generate-symbols, args) and from the gmrt preferences.
    /// </summary>
    internal static void WriteToCronusBuildFile(
      Dictionary<string, string> _env,
      bool _debugToolchain,
      string buildJobs,
      CmdProcess.OnCmdCompletion _onComplete,
      bool resetBuildState = true)
    {
      // Output always goes to a Build folder beside the project file.
      string outputDir = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(MacroExpansion.Expand("${project_full_filename}")), "Build");
      SolbeTec.FileAPI.FileSystem.CreateDirectory(outputDir, (_create_result, _create_userData) =>
      {
        string gmrtPath = _env["gmrt"];
        bool showCommands = PreferencesManager.Get<bool>("cloud.General Settings.Compiling.ShowCommandsInCompileWindow", false) || PreferencesManager.Get<bool>("cloud.General Settings.Compiling.ShowVerboseCommands", false);
        // The verbose gmrt preference gives -vv. Otherwise either command-display preference gives
        // -v, and neither gives no flag.
        string verbosity = Preferences.cronus_platform_preferences.cronus_compiler_verbose.ToString() == "True" ? "-vv" : (showCommands ? "-v" : "");
        string cacheDir = _env["cache-dir"];
        string buildGraphPath = "";
        string cronusBuildgraphPath = Preferences.cronus_platform_preferences.cronus_buildgraph_path;
        // With no custom path, the graph comes from gmrt's own targets folder, chosen by host and
        // by whether gmrt lies in a dev workspace; a Windows host outside the workspace gives
        // buildgraph-win64-prod.xml. On any other host this returns before starting anything, so
        // BuildActive is not reset and _onComplete is not called.
        if (string.IsNullOrEmpty(cronusBuildgraphPath))
        {
          string graphKind = Common.IsGMRTDevPath(gmrtPath) ? "dev" : "prod";
          string graphHost;
          switch (Platform.OSType)
          {
            case global::Core.CoreOS.OSType.Windows:
              graphHost = "win64";
              break;
            case global::Core.CoreOS.OSType.Linux:
              graphHost = "linux64";
              break;
            case global::Core.CoreOS.OSType.Mac:
              graphHost = "macarm64";
              break;
            default:
              Log.WriteLine(unchecked((eLog) (-1)), "GMRT: Error: No default build graph exists for current platform and no custom build graph was provided");
              return;
          }
          buildGraphPath = FileAPIPath.Combine(Path.GetDirectoryName(gmrtPath), "targets", string.Format("buildgraph-{0}-{1}.xml", graphHost, graphKind));
        }
        else
          buildGraphPath = cronusBuildgraphPath;
        // Zero or a negative value means no -j option is passed.
        int maxJobs = Preferences.cronus_platform_preferences.cronus_max_jobs <= 0 ? 0 : Preferences.cronus_platform_preferences.cronus_max_jobs;
        string jobsOption = maxJobs > 0 ? string.Format("-j={0}", maxJobs) : "";
        bool debugScripts = _env.ContainsKey("generate-symbols") && _env["generate-symbols"] == "True";
        string extraArgs = _env.ContainsKey("args") ? _env["args"] : "";
        // Prefabs are read from the program's folder under the common application data directory.
        string prefabDir = MacroExpansion.Expand(FileAPIPath.Combine("${CommonApplicationData}", "${program_dir_name}", "Prefabs"));
        string tempFolder = PreferencesManager.GetSetting<string>("machine.General Settings.Paths.IDE.TempFolder");
        string tool = ProjectTool.Locator.FindTool();
        // Empty entries, such as an unset jobs option or verbosity, are removed before the
        // arguments are joined with spaces; each path is wrapped in double quotes.
        string[] arguments = new string[]
        {
          "\"" + MacroExpansion.Expand("${project_full_filename}") + "\"",
          "-o \"" + outputDir + "\"",
          "-bg=\"" + buildGraphPath + "\"",
          "-bj=\"" + buildJobs + "\"",
          jobsOption,
          verbosity,
          "--build-type=" + (_debugToolchain ? "Debug" : "Release"),
          "--script-build-type=" + (debugScripts ? "Debug" : "Release"),
          "--cache-dir=\"" + cacheDir + "\"",
          "--prefab-dir=\"" + prefabDir + "\"",
          string.IsNullOrWhiteSpace(tool) ? "" : "--projecttool=\"" + tool + "\"",
          "--user-config=\"" + ProjectInfo.Current.config + "\"",
          "--target-options=\"" + Common.TargetOptions + "\"",
          "--target-preferences=\"" + Common.PreferencesPath + "\"",
          "--gmrt-preferences=\"" + Common.GMRTPreferencesPath + "\"",
          "--ide-temp-dir=\"" + tempFolder + "\"",
          "--ide-user-dir=\"" + Common.UserDirectory + "\"",
          "--ide-bff=\"" + Common.BuildFilename + "\"",
          extraArgs
        };
        Common.BuildProcess = new CmdProcess(gmrtPath, string.Join<string>(' ', arguments.Where<string>(arg => !string.IsNullOrWhiteSpace(arg))), eOutputStream.Normal, showCommands, null, null);
        // Unlike WriteToBuildFile there is no ForceStop handling: every exit resets BuildActive to
        // Nothing when resetBuildState is true.
        Common.BuildProcess.OnCompletion.DoEveryTime(_exitcode =>
        {
          if (resetBuildState)
            Common.BuildActive = eBuildType.Nothing;
          Common.BuildProcess = null;
        });
        Common.BuildProcess.OnCompletion.DoEveryTime(_onComplete);
        Common.BuildProcess.RunAsync();
      }, (_result, _message, _userData) =>
      {
        Log.WriteLine(eLog.Default, string.Format("Failed to create folder for \"{0}\"", Common.BuildFilename));
        Log.WriteLine(eLog.Default, _message);
      });
    }

    internal static string ToLiteral(string input) => input;

    internal static GMMainOptions GetMainOptions() => ProjectInfo.Current.GetMainOptions();

    /// <summary>The open project's options of the platform (null without a project).</summary>
    internal static T GetPlatformOptions<T>() where T : GMOptionsBase => ProjectInfo.Current?.GetOptions<T>();

    /// <summary>
    /// Shows a warning after the next window layout, replacing any warning still open. The destroy
    /// handler clears the field only when the destroyed dialog is the current one. So the old
    /// dialog's destroy, raised by the Close here, cannot clear the reference to its replacement.
    /// </summary>
    internal static void ShowWarningDialog(string _title, string _message, string[] _locArgs = null)
    {
      WindowManager.OnPostLayout.DoOnce(() =>
      {
        if (Common.ms_warningDialog != null && !Common.ms_warningDialog.Destroyed)
          Common.ms_warningDialog.Close(eWindowCloseReason.Code);
        Common.ms_warningDialog = MessageDialog.ShowWarning(_title, _message, _locArgs, true, null, -1 );
        if (Common.ms_warningDialog == null)
          return;
        Common.ms_warningDialog.OnDestroyed.DoEveryTime(_g =>
        {
          if (_g != Common.ms_warningDialog)
            return;
          Common.ms_warningDialog = null;
        });
      });
    }

    /// <summary>
    /// Validates the loaded project before a run and stops at the first failing group: project and
    /// rooms, shader types, extension function signatures, then runtime version. Each failure shows
    /// a warning dialog. On success it may also start prefab referencing and rebuild the temp
    /// folders.
    /// </summary>
    internal static bool CheckProject()
    {
      if (ProjectInfo.Current == null)
      {
        StudioConsole.WriteLine("Project Error : No project is loaded.");
        Common.ShowWarningDialog("Project_Error", "Project_Error_No_Project_Loaded");
        return false;
      }
      if (!ProjectInfo.Current.GetResourcesByType<GMRoom>().Any<ResourceBase>())
      {
        StudioConsole.WriteLine("Project Error : No rooms found - you need at least one room to run.");
        Common.ShowWarningDialog("Project_Error", "Project_Error_No_Rooms");
        return false;
      }
      List<ResourceBase> resourcesByType1 = ProjectInfo.Current.GetResourcesByType<GMShader>();
      List<string> messages = new List<string>();
      // Every shader with type None is gathered first, so one dialog lists all the bad names.
      foreach (ResourceBase resourceBase in resourcesByType1)
      {
        if ((resourceBase as GMShader).type == eShaderType.None)
        {
          StudioConsole.WriteLine("Project Error : The shader '" + resourceBase.name + "' has an invalid type.");
          messages.Add(resourceBase.name);
        }
      }
      if (messages.Count<string>() != 0)
      {
        Common.ShowWarningDialog("Project_Error", "Project_Error_Invalid_Shaders", new string[1]
        {
          string.Join("\n", messages.ToArray())
        });
        return false;
      }
      foreach (ResourceBase extension in ProjectInfo.Current.GetResourcesByType<GMExtension>())
      {
        foreach (GMExtensionFile file in (extension as GMExtension).files)
        {
          foreach (GMExtensionFunction function in file.functions)
          {
            // Checked only for functions of kind 1 or in files with proxy files. With more than 4
            // arguments, every argument must share the first one's type. For types [2,2,2,2,1]
            // index 4 differs, so the function is reported once and the inner loop breaks.
            if (1 == function.kind || file.ProxyFiles.Count != 0)
            {
              ResourceList<int> args = function.args;
              if (4 < args.Count)
              {
                int firstArgType = args[0];
                for (int index = 1; index < args.Count; ++index)
                {
                  if (args[index] != firstArgType)
                  {
                    string str = string.Format("Error : Extension Function Invalid : Extension \"{0}\" has File \"{1}\" with Function \"{2}\" having more than 4 arguments which are not all the same type. This will cause a runtime error if called.", extension.name, file.filename, function.name);
                    StudioConsole.WriteLine(eOutputStream.Error, str);
                    messages.Add(function.name);
                    break;
                  }
                }
              }
            }
          }
        }
      }
      if (messages.Count<string>() != 0)
      {
        Common.ShowWarningDialog("Extension_Error", "ExtensionFunction_4DiffArgs", new string[1]
        {
          string.Join("\n", messages.ToArray())
        });
        return false;
      }
      // A missing active runtime counts as too old.
      if (RuntimeEntry.Active == null || RuntimeEntry.Active.Version < IDE.MinimumRuntimeVersion)
      {
        Common.ShowWarningDialog("Runtime_Error", "RuntimeTooOld");
        return false;
      }
      // Prefab referencing is requested without holding up the result; a success message appears
      // only if something was installed.
      List<string> prefabsUsed = Command.execute("GetIDEPrefabsUsed", false) as List<string>;
      if (prefabsUsed != null && prefabsUsed.Any<string>())
        Command.execute("ensure_prefab_referenced", prefabsUsed, new Action<bool, bool>((_wasInstalled, _wasReferenced) =>
        {
          if (!_wasInstalled)
            return;
          MessageDialog.ShowSuccess("Prefab_Install_Title", "Prefab_Installed", prefabsUsed.ToArray());
        }));
      // When this preference is set, the temp folders are deleted and a fresh one is created on
      // every successful check.
      if (PreferencesManager.GetSetting<bool>("machine.General Settings.Paths.IDE.AutoDeleteTempFolderOnBuild"))
      {
        UserPrefs.GeneralSettings.DeleteTempDirectories(true);
        UserPrefs.GeneralSettings.CreateTempDirectory();
      }
      return true;
    }

    /// <summary>
    /// Runs the settings check for the target platform, or for _override when given. Cronus
    /// runtimes only need the gmrt executable and return before any platform check. Other runtimes
    /// go to the platform's Check* method, and an unknown platform name returns false.
    /// </summary>
    internal static bool CheckPlatformSettings(string runtime, bool package = false, string _override = "")
    {
      string platform = SolbeTec.User.TargetManager.Platform.ToLower();
      // _override is used as given, without lowercasing, so it has to be lowercase already to
      // match the names below.
      if (!string.IsNullOrEmpty(_override))
        platform = _override;
      if ("Test".ToLower() == platform)
        platform = SolbeTec.User.TargetManager.TestPlatform_Actual.ToLower();
      string _toolchainDir;
      // This reads TargetManager.Runtime rather than the runtime argument. For Android inside a
      // dev workspace, it also queries adb.
      Common.GetChronusToolchainDir(out _toolchainDir, out string _);
      if (SolbeTec.User.TargetManager.Runtime.StartsWith("Cronus") && !string.IsNullOrEmpty(_toolchainDir))
      {
        bool isDebug = Preferences.cronus_platform_preferences.cronus_compiler_buildtype == "Debug";
        string gmrtPath = FileAPIPath.Combine(FileAPIPath.Combine(_toolchainDir, isDebug ? "Debug" : "Release", "bin"), "gmrt" + (isDebug ? "d" : "") + (Platform.OSType == global::Core.CoreOS.OSType.Windows ? ".exe" : ""));
        if (!FileIO.CheckFileExists(gmrtPath))
        {
          // Inside a dev workspace the message names the build type and the expected path;
          // otherwise it reports gmrt as not installed.
          if (Common.IsGMRTDevPath(_toolchainDir))
            Common.ShowWarningDialog("Runtime_Error", "GMRTExeFileMissing", new string[2]
            {
              isDebug ? "Debug" : "Release",
              gmrtPath
            });
          else
            Common.ShowWarningDialog("Runtime_Error", "GMRTNotInstalled");
          return false;
        }
      }
      // Every runtime starting with Cronus ends here. With an empty toolchain folder, as after a
      // failed iOS target, it returns true.
      if (SolbeTec.User.TargetManager.Runtime.StartsWith("Cronus") || SolbeTec.User.TargetManager.Runtime.StartsWith("CronusVM") || SolbeTec.User.TargetManager.Runtime.StartsWith("CronusNode"))
      {
        if (!string.IsNullOrEmpty(_toolchainDir))
        {
          bool isDebug = Preferences.cronus_platform_preferences.cronus_compiler_buildtype == "Debug";
          if (!FileIO.CheckFileExists(FileAPIPath.Combine(FileAPIPath.Combine(_toolchainDir, isDebug ? "Debug" : "Release", "bin"), "gmrt" + (isDebug ? "d" : "") + (Platform.OSType == global::Core.CoreOS.OSType.Windows ? ".exe" : ""))))
          {
            Common.ShowWarningDialog("Runtime_Error", "GMRTNotInstalled");
            return false;
          }
        }
        return true;
      }
      // The checks that end by setting RequiresSubst have to run before CreateDefaultEnvironment,
      // or the subst mapping for that build uses the previous value.
      if ("android" == platform)
        return Common.CheckAndroidPlatformSettings();
      if ("html5" == platform)
        return Common.CheckHTML5PlatformSettings();
      if ("ios" == platform)
        return Common.CheckiOSPlatformSettings();
      if ("linux" == platform)
        return Common.CheckLinuxPlatformSettings();
      if ("mac" == platform)
        return Common.CheckMacPlatformSettings();
      if ("ps4" == platform)
        return Common.CheckPS4PlatformSettings(runtime);
      if ("ps5" == platform)
        return Common.CheckPS5PlatformSettings(runtime);
      if ("wasm" == platform)
        return Common.CheckWASMPlatformSettings(runtime);
      if ("operagx" == platform)
        return Common.CheckOperaGXPlatformSettings(runtime);
      if ("reddit" == platform)
        return Common.CheckRedditPlatformSettings(runtime);
      if ("tvos" == platform)
        return Common.CheckTVOSPlatformSettings();
      if ("windows" == platform)
        return Common.CheckWindowsPlatformSettings(runtime, package);
      if ("xboxseriesxs" == platform)
        return Common.CheckXboxSeriesXSPlatformSettings(runtime);
      if ("switch" == platform)
        return Common.CheckSwitchPlatformSettings(runtime, package);
      return "switch2" == platform && Common.CheckSwitch2PlatformSettings(runtime, package);
    }

    /// <summary>
    /// Blocks a run when the licence option is off and any sprite has type eGMSpriteType.Spine. It
    /// then shows the compile errors, writes an error, and opens the licence dialog with a callback
    /// that executes _runCommand with _params again. Without main options the check passes.
    /// </summary>
    internal static bool CheckSpineLicence(string _runCommand, object[] _params)
    {
      GMMainOptions mainOptions = Common.GetMainOptions();
      if (mainOptions != null && !mainOptions.option_spine_licence && ProjectInfo.Current.GetResourcesByType<GMSprite>().Any<ResourceBase>(_spr => (_spr as GMSprite).type == eGMSpriteType.Spine))
      {
        Command.execute("show_compile_errors");
        string str = Language.GetString("Spine_NeedLicenceAcceptance");
        StudioConsole.WriteLine(eOutputStream.Error, "Error : {0}", str);
        SpineLicenceGadget.ShowSpineLicenseDialog(() => Command.execute(_runCommand, _params));
        return false;
      }
      return true;
    }

    /// <summary>
    /// Writes the macro snapshot to macros.json, taking a snapshot first if none exists. During a
    /// build with subst, this file holds the mapped drive letters instead of the original paths.
    /// </summary>
    internal static void WriteMacros()
    {
      if (Common.Macros == null)
        Common.AssignMacros();
      string data = SolbeTec.Core.Utils.FileAPI.JsonHelper.SerializeObject(Common.Macros, true, true);
      FileIO.CreateFolder(FileAPIPath.GetDirectoryName(Common.CurrentMacrosPath));
      File.WriteAllLines(Common.CurrentMacrosPath, new string[1]
      {
        data
      });
    }

    /// <summary>
    /// Writes the selected device's settings plus runtime to targetoptions.json. With no entry for
    /// the selected device, the first saved device is used if there is one and the platform is not
    /// HTML5, switch or switch2, compared case-sensitively. Otherwise the file holds only the
    /// runtime.
    /// </summary>
    public static void WriteTargetOptions(string runtime, string platform = null)
    {
      if (string.IsNullOrEmpty(platform))
        platform = SolbeTec.User.TargetManager.Platform;
      if ("Test" == platform)
        platform = SolbeTec.User.TargetManager.TestPlatform_Actual;
      Dictionary<string, object> devices = SolbeTec.User.DeviceManager.GetPlatformDeviceManager(platform).Save();
      Dictionary<string, object> target;
      if (devices.ContainsKey(SolbeTec.User.TargetManager.Device))
        target = devices[SolbeTec.User.TargetManager.Device] as Dictionary<string, object>;
      else
        target = devices.Count <= 0 || !(platform != "HTML5") || !(platform != "switch") || !(platform != "switch2") ? new Dictionary<string, object>() : devices.First<KeyValuePair<string, object>>().Value as Dictionary<string, object>;
      target["runtime"] = runtime;
      string data = SolbeTec.Core.Utils.FileAPI.JsonHelper.SerializeObject(target, true, true);
      FileIO.CreateFolder(FileAPIPath.GetDirectoryName(Common.TargetOptions));
      File.WriteAllLines(Common.TargetOptions, new string[1]{ data });
    }

    /// <summary>
    /// Checks each font's texture file synchronously and marks the font for bitmap regeneration
    /// when the status is anything other than OK.
    /// </summary>
    public static void EnsureFontsGenerated()
    {
      foreach (ResourceBase resourceBase in ProjectInfo.Current.GetResourcesByType<GMFont>())
      {
        GMFont font = resourceBase as GMFont;
        SolbeTec.FileAPI.FileSystem.FileExists(font.GetFullFontTexturePath(), (_status, _userdata) =>
        {
          if ((FileError) _status == FileError.OK)
            return;
          font.regenerateBitmap = true;
        }, null).wait();
      }
    }

    /// <summary>
    /// Registers a default for a preference from the platform defaults, looked up by _jsonKey or,
    /// when that is null, by the preference key. Only string defaults are used, after macro
    /// expansion. _writeToObject runs only if the stored value afterwards equals that expanded
    /// default, so a different existing value leaves the object untouched.
    /// </summary>
    internal static void ApplyRuntimeDefault(
      string _fullPreferenceKey,
      Action<string> _writeToObject,
      string _jsonKey = null)
    {
      if (!(PlatformSettingDefaultsLoader.GetDefault(_jsonKey ?? _fullPreferenceKey) is string _value))
        return;
      string str = MacroExpansion.Expand(_value);
      PreferencesManager.Add(_fullPreferenceKey, str);
      if (PreferencesManager.Get<string>(_fullPreferenceKey) != str)
        return;
      _writeToObject(str);
    }

    /// <summary>
    /// Plugin start-up: sets up each platform's preferences and the four information managers, then
    /// applies platform visibility once, and again on every licence change.
    /// </summary>
    public static void PluginInitialised()
    {
      Preferences.InitAndroidPreferences();
      Preferences.InitHTML5Preferences();
      Preferences.InitiOSPreferences();
      Preferences.InitLinuxPreferences();
      Preferences.InitMacPreferences();
      Preferences.InitPS4Preferences();
      Preferences.InitPS5Preferences();
      Preferences.InittvOSPreferences();
      Preferences.InitWindowsPreferences();
      Preferences.InitXboxSeriesXSPreferences();
      Preferences.InitSwitchPreferences();
      Preferences.InitSwitch2Preferences();
      Preferences.InitOperaGXPreferences();
      Preferences.InitRedditPreferences();
      Preferences.InitCronusPreferences();
      Preferences.InitMiscPreferences();
      Preferences.InitSteamPreferences();
      OperaGxGameGroupsInformationManager.Instance.Initialize();
      OperaGxModGroupsInformationManager.Instance.Initialize();
      OperaGxGamesInformationManager.Instance.Initialize();
      OperaGxModsInformationManager.Instance.Initialize();
      Common.UpdatePreferences();
      IDE.OnLicenseChanged.DoEveryTime(() => Common.PrefsChanged());
    }

    private static void PrefsChanged() => Common.UpdatePreferences();

    /// <summary>
    /// Recomputes visibility for every machine.Platform Settings preference between UpdateBegin and
    /// UpdateEnd, and marks each one as changed. The third dot-separated part is the platform name:
    /// machine.Platform Settings.Android.Paths.sdk_location gives Android. Only preferences that
    /// already carry a visibility value get it changed.
    /// </summary>
    private static void UpdatePreferences()
    {
      PreferencesManager.UpdateBegin();
      // The search text is a regex, so its dots match any character.
      foreach (KeyValuePair<string, SolbeTec.Core.Utils.Preferences.Preference> keyValuePair in PreferencesManager.Find("machine.Platform Settings.*", PrefSearchOptions.UseRegex))
      {
        string[] keyParts = keyValuePair.Key.Split(".");
        if (keyParts.Length >= 3)
        {
          string platformName = keyParts[2];
          if (keyValuePair.Value.Attributes?.Visibile.HasValue ?? false)
            keyValuePair.Value.Attributes.Visibile = Common.CheckUserCanUsePlatform(platformName);
          PreferencesManager.m_ChangedList.Add(keyValuePair.Key);
        }
      }
      PreferencesManager.UpdateEnd();
    }

    /// <summary>
    /// Lowercases the name, except for two display names: macOS becomes Mac, and the console name
    /// with spaces becomes xboxseriesxs. The switch tests the original spelling.
    /// </summary>
    private static string ConvertPlatformNameToModuleName(string _platform)
    {
      string lower = _platform.ToLower();
      switch (_platform)
      {
        case "macOS":
          lower = "Mac";
          break;
        case "Xbox Series XS":
          lower = "xboxseriesxs";
          break;
      }
      return lower;
    }

    /// <summary>
    /// A platform is usable when its name or its converted name is in the user's allowed list.
    /// Failing that, the converted names macos, linux and windows fall back to whether the IDE runs
    /// on that OS, so linux is usable on a Linux host.
    /// </summary>
    private static bool CheckUserCanUsePlatform(string _platform)
    {
      bool canUse = SolbeTec.User.TargetManager.UserAllowedPlatforms.Contains(_platform);
      if (!canUse)
      {
        string platformName = Common.ConvertPlatformNameToModuleName(_platform);
        if (!(canUse = SolbeTec.User.TargetManager.UserAllowedPlatforms.Contains(platformName)))
        {
          switch (platformName)
          {
            case "macos":
              canUse = System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(OSPlatform.OSX);
              break;
            case "linux":
              canUse = System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(OSPlatform.Linux);
              break;
            case "windows":
              canUse = System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
              break;
          }
        }
      }
      return canUse;
    }

    /// <summary>
    /// Checks the host name and user, then runs the command synchronously. It reports success only
    /// when the output contains "hello world", and the exit code is not consulted. With default
    /// arguments, quotes in the password and user are backslash-escaped, so _pass must then be
    /// non-null.
    /// </summary>
    public static bool TestConnection(string _host, string _user, string _pass, string _command = null, string _args = null)
    {
      if (!Common.ValidateHostName(_host))
      {
        StudioConsole.Write(eOutputStream.Warning, "Connection misconfigured - hostname is not valid" + Environment.NewLine);
        return false;
      }
      if (string.IsNullOrWhiteSpace(_user))
      {
        StudioConsole.Write(eOutputStream.Warning, "Connection misconfigured - username is empty" + Environment.NewLine);
        return false;
      }
      if (_command == null)
        _command = MacroExpansion.Expand("${igor_path}");
      if (_args == null)
        _args = string.Format("-password=\"{0}\" -username=\"{1}\" -hostname=\"{2}\" -- Test Test", _pass.Replace("\"", "\\\""), _user.Replace("\"", "\\\""), _host);
      StringBuilder output = new StringBuilder();
      bool testConnection = false;
      new CmdProcess(_command, _args, eOutputStream.Error, true, null, output).Run(true, null, 0);
      if (output.ToString().Contains("hello world"))
      {
        StudioConsole.Write(eOutputStream.Warning, "Connection successful!" + Environment.NewLine);
        testConnection = true;
      }
      if (!testConnection)
        StudioConsole.Write(eOutputStream.Warning, "Connection to host " + _host + " failed!" + Environment.NewLine);
      return testConnection;
    }

    /// <summary>
    /// Rejects blank text and any character outside s_validHostChars; dev-box.local passes and
    /// dev_box fails.
    /// </summary>
    private static bool ValidateHostName(string _text)
    {
      if (string.IsNullOrWhiteSpace(_text))
        return false;
      string str = _text;
      for (int index = 0; index < str.Length; ++index)
      {
        char ch = str[index];
        if (!Common.s_validHostChars.Contains(ch))
          return false;
      }
      return true;
    }

    /// <summary>
    /// Copies _source to _user@_host:_dest with the copy tool under the runtime's bin folder, in
    /// batch and quiet mode, waiting until it finishes. A null password becomes empty and quotes in
    /// it are escaped; the result is not checked.
    /// </summary>
    public static void SendFileToDevice(
      string _host,
      string _user,
      string _pass,
      string _working,
      string _source,
      string _dest)
    {
      bool showCommandsInWindow = PreferencesManager.Get<bool>("cloud.General Settings.Compiling.ShowCommandsInCompileWindow", false);
      new CmdProcess(MacroExpansion.Expand(FileAPIPath.Combine("${runtimeLocation}", "bin", "putty", "pscp")), "-batch -q -pw \"" + (_pass ?? "").Replace("\"", "\\\"") + "\" \"" + _source + "\" \"" + _user + "@" + _host + ":" + _dest + "\"", eOutputStream.Warning, showCommandsInWindow, null, null).Run(true, null, 0);
    }

    public static bool CheckHTML5PlatformSettings() => true;

    /// <summary>
    /// Picks the gmrt iOS target and extra arguments from the selected iOS device: a simulator
    /// entry gives iphonesimulator-arm64, anything else iphoneos-arm64. It fails when the IDE is
    /// not on a Mac, when simulatorOnly is set but the device is no simulator, or when the device
    /// names a host Mac other than Default. target is set even when it fails.
    /// </summary>
    internal static bool TryGetGMRTIOSTarget(
      bool simulatorOnly,
      out string target,
      out List<string> args)
    {
      target = "iphoneos-arm64";
      args = new List<string>();
      IPlatformDeviceManager platformDeviceManager = SolbeTec.User.DeviceManager.GetPlatformDeviceManager("ios");
      Dictionary<string, object> dictionary = platformDeviceManager.Save();
      Dictionary<string, object> device = dictionary.ContainsKey(SolbeTec.User.TargetManager.Device) ? dictionary[SolbeTec.User.TargetManager.Device] as Dictionary<string, object> : null;
      bool simulator = device != null && device.ContainsKey("type") && device["type"] as string == "platformdevice_type_simulator";
      if (simulator)
        target = "iphonesimulator-arm64";
      if (Platform.OSType != global::Core.CoreOS.OSType.Mac || simulatorOnly && !simulator)
      {
        StudioConsole.WriteLine(eOutputStream.Warning, "GMRT iOS run requires a simulator on the local Mac.");
        return false;
      }
      if (device != null && device.ContainsKey("hostmac") && device["hostmac"] as string != "Default")
      {
        StudioConsole.WriteLine(eOutputStream.Warning, "Select the Default Mac for GMRT iOS builds.");
        return false;
      }
      // The simulator's selected name and any configured SDK folder are passed as quoted options.
      if (simulator)
        args.Add("--ios-device=\"" + platformDeviceManager.BuildSelectedDeviceName + "\"");
      if (!string.IsNullOrEmpty(Preferences.cronus_platform_preferences.ios_sdk_dir))
        args.Add("--ios-sdk=\"" + Preferences.cronus_platform_preferences.ios_sdk_dir + "\"");
      return true;
    }

    /// <summary>
    /// Builds the signing options for a gmrt iOS build. The project's team id wins over the default
    /// team preference when it is non-blank. Manual signing also passes the certificate and
    /// provisioning profile. The provisioning-updates flag is written as lowercase true or false.
    /// </summary>
    internal static List<string> GMRTIOSSigningArguments()
    {
      CronusPlatformPreferences platform_preferences = Preferences.cronus_platform_preferences;
      string option_ios_team_id = Common.GetPlatformOptions<GMiOSOptions>()?.option_ios_team_id;
      if (string.IsNullOrWhiteSpace(option_ios_team_id))
        option_ios_team_id = platform_preferences.ios_default_team_id;
      List<string> signingArgs = new List<string>()
      {
        "--ios-team=\"" + option_ios_team_id + "\"",
        "--ios-signing-style=\"" + platform_preferences.ios_signing_style + "\"",
        "--ios-export-method=\"" + platform_preferences.ios_export_method + "\"",
        "--ios-allow-provisioning-updates=" + platform_preferences.ios_allow_provisioning_updates.ToString().ToLowerInvariant()
      };
      if (platform_preferences.ios_signing_style == "manual")
      {
        signingArgs.Add("--ios-signing-certificate=\"" + platform_preferences.ios_signing_certificate + "\"");
        signingArgs.Add("--ios-provisioning-profile=\"" + platform_preferences.ios_provisioning_profile + "\"");
      }
      return signingArgs;
    }

    /// <summary>
    /// Copies the selected iOS device's settings into a new dictionary, merges in its host Mac's
    /// details and the runtime, and writes the result to targetoptions.json. On a Mac host a
    /// missing host entry counts as empty. Keys are merged with Add, so any key other than
    /// displayname that exists in both throws.
    /// </summary>
    public static void WriteiOSTargetOptions(string runtime)
    {
      Dictionary<string, object> devices = SolbeTec.User.DeviceManager.GetPlatformDeviceManager("ios").Save();
      Dictionary<string, object> target = devices.ContainsKey(SolbeTec.User.TargetManager.Device) ? new Dictionary<string, object>(devices[SolbeTec.User.TargetManager.Device] as Dictionary<string, object>) : new Dictionary<string, object>();
      if (target.ContainsKey("hostmac"))
      {
        Dictionary<string, object> macDetails = (SolbeTec.User.DeviceManager.GetPlatformDeviceManager("Mac") as MacDeviceManager).GetMacDetails(target["hostmac"] as string);
        if (macDetails == null && Platform.OSType == global::Core.CoreOS.OSType.Mac)
          macDetails = new Dictionary<string, object>();
        foreach (KeyValuePair<string, object> keyValuePair in macDetails)
        {
          if (keyValuePair.Key != "displayname")
            target.Add(keyValuePair.Key, keyValuePair.Value);
        }
      }
      target["runtime"] = runtime;
      string data = SolbeTec.Core.Utils.FileAPI.JsonHelper.SerializeObject(target, true, true);
      FileIO.CreateFolder(FileAPIPath.GetDirectoryName(Common.TargetOptions));
      File.WriteAllLines(Common.TargetOptions, new string[1]
      {
        data
      });
    }

    /// <summary>
    /// Single-type wrapper over DetectDevices that uses the DetectSimulators command, the
    /// simulators key and so simulators.json.
    /// </summary>
    public static List<Dictionary<string, object>> DetectSimulators(
      string _hostmac,
      string _type,
      string _targetDeviceType = "ios")
    {
      List<string> _types = new List<string>();
      _types.Add(_type);
      return Common.DetectDevices(_hostmac, _types, "DetectSimulators", "simulators", _targetDeviceType);
    }

    private enum DetectParseMode
    {
      PARSE_SUPPORTED_DEVICES,
      PARSE_SUPPORTED_RUNTIME,
      PARSE_AVAILABLE_DEVICES,
      PARSE_UNKNOWN,
    }

    /// <summary>
    /// Runs igor to write detected devices to &lt;temp&gt;/&lt;key&gt;.json, then reads the list
    /// stored under key. A non-zero exit, unreadable JSON or a missing key gives an empty list.
    /// Entries for unpaired devices are gathered and shown in one dialog. Other entries are kept
    /// when productType starts with any of _types, and the first match wins.
    /// </summary>
    public static List<Dictionary<string, object>> DetectDevices(
      string _hostmac,
      List<string> _types,
      string command = "DetectDevices",
      string key = "devices",
      string _targetDeviceType = "ios")
    {
      List<Dictionary<string, object>> _dictDevices = new List<Dictionary<string, object>>();
      string devicesFile = MacroExpansion.Expand(FileAPIPath.Combine("${temp_directory}", key + ".json"));
      // {5} is the target type and {4} the command, so the arguments end in, for example, -- ios
      // DetectDevices.
      if (new CmdProcess(MacroExpansion.Expand("${igor_path}"), string.Format("-of=\"{0}\" -d=\"{1}\" -uf=\"{2}\" -rp=\"{3}\" -- {5} {4}", devicesFile, _hostmac, MacroExpansion.Expand("${user_directory}"), MacroExpansion.Expand("${runtimeLocation}"), command, _targetDeviceType), eOutputStream.Normal, true, null, null).Run(true, null, 0) != 0)
        return _dictDevices;
      Dictionary<string, object> json_devices = null;
      SolbeTec.FileAPI.FileSystem.ReadJSON(devicesFile, (a, b) =>
      {
        if (!(a is Dictionary<string, object>))
          return;
        json_devices = a as Dictionary<string, object>;
      }, (a, msg, b) => { }).wait();
      if (json_devices == null || !json_devices.ContainsKey(key))
        return _dictDevices;
      List<string> usedNames = new List<string>();
      List<string> pairedDevicesMissing = new List<string>();
      foreach (object arg in json_devices[key] as ArrayList)
      {
        Dictionary<string, object> param = arg as Dictionary<string, object>;
        string productType = param["productType"] as string;
        // An entry whose productType has this prefix is a device that is not paired; its device id
        // is recorded once however often it appears.
        if (productType.StartsWith("!AMDeviceIsPaired"))
        {
          string key1 = (string) param["device"];
          if (!pairedDevicesMissing.Contains(key1))
            pairedDevicesMissing.Add(key1);
        }
        else
        {
          foreach (string type in _types)
          {
            if (productType.StartsWith(type))
            {
              // Display names get the host Mac in brackets and are made unique within this call: a
              // second "Phone [mac1]" becomes "Phone [mac1 (2)]", and a third ends in (3).
              string displayName = param["displayname"]?.ToString() + " [" + _hostmac + "]";
              for (int index = 2; usedNames.Contains(displayName); ++index)
                displayName = param["displayname"]?.ToString() + " [" + _hostmac + " (" + index.ToString() + ")]";
              usedNames.Add(displayName);
              param["displayname"] = displayName;
              param["hostmac"] = _hostmac;
              _dictDevices.Add(param);
              break;
            }
          }
        }
      }
      if (pairedDevicesMissing.Count != 0)
        Common.ShowUnpairedDevicesDialog(pairedDevicesMissing);
      return _dictDevices;
    }

    /// <summary>
    /// Defers to the next window process tick, then shows one dialog listing each unpaired device,
    /// with the project folder as the text argument and the Yes button relabelled OK. Without a
    /// dialog, each device gets a console line instead.
    /// </summary>
    private static void ShowUnpairedDevicesDialog(List<string> _devices)
    {
      WindowManager.OnProcess.DoOnce(_dt =>
      {
        ConfirmDialog dialog = ConfirmDialog.ShowDialog("UnpairedDevicesDetected", null, null, null, null, true, -1, null, false, null);
        dialog.StyleName = "unpaireddevices_dialog";
        if (dialog == null)
        {
          foreach (string device in _devices)
            StudioConsole.WriteLine(string.Format(Language.GetString("Error_AppleDeviceNotPaired"), device));
        }
        else
        {
          ListBox listBox = dialog.FindGadget<ListBox>("unpaired_devices", true);
          listBox.RemoveAllListItems(false);
          foreach (string device in _devices)
          {
            Label label = new Label(device);
            listBox.AddListItem(label, -1);
          }
          dialog.SetLocalisedText("Dialog_Warning", "Error_AppleDevicesNotPaired");
          dialog.SetLocalisationArguments(new string[1]
          {
            MacroExpansion.Expand("${project_dir}")
          });
          dialog.Button_Yes.LocalisedLabel = "Button_OK";
        }
      });
    }

    /// <summary>
    /// Starts igor's LaunchSimulator for the named device on a background task and returns at once;
    /// the result is not checked.
    /// </summary>
    public static void LaunchSimulator(
      string _device_name,
      string _deviceTypeName = "ios")
    {
      new Task(() => new CmdProcess(MacroExpansion.Expand("${igor_path}"), string.Format("-d=\"{0}\" -uf=\"{1}\" -rp=\"{2}\" -- {3} LaunchSimulator", _device_name, MacroExpansion.Expand("${user_directory}"), MacroExpansion.Expand("${runtimeLocation}"), _deviceTypeName), eOutputStream.Normal, true, null, null).Run(true, null, 0)).Start();
    }

    /// <summary>
    /// Needs at least one saved iOS device and a non-empty remote install path.
    /// </summary>
    public static bool CheckiOSPlatformSettings()
    {
      if ((SolbeTec.User.DeviceManager.GetPlatformDeviceManager("ios").Save()).Count == 0)
      {
        StudioConsole.WriteLine(eOutputStream.Error, CompileErrorsModule.ConfigurationProblem + "$ConfigurationProblem_iOSDevice");
        return false;
      }
      if (string.IsNullOrEmpty(Preferences.ios_preferences.remote_install_path))
      {
        // The argument fills {0}, giving a line that starts with the command and preference key,
        // the same shape as the open_options_editor lines elsewhere.
        StudioConsole.WriteLine(eOutputStream.Error, "{0},machine.Platform Settings.iOS.remote_install_path" + CompileErrorsModule.ConfigurationProblem + "$ConfigurationProblem_iOSInstallPath", "open_prefs_tree");
        return false;
      }
      return true;
    }

    /// <summary>
    /// Off a Linux host, at least one saved or default Linux device is required. The icon must load
    /// as a PNG on every host, and an unset icon fails.
    /// </summary>
    public static bool CheckLinuxPlatformSettings()
    {
      IPlatformDeviceManager platformDeviceManager = SolbeTec.User.DeviceManager.GetPlatformDeviceManager("Linux");
      Dictionary<string, object> dictionary = platformDeviceManager.Save();
      List<string> defaultDevices = platformDeviceManager.DefaultDevices;
      if (Platform.OSType != global::Core.CoreOS.OSType.Linux && dictionary.Count == 0 && defaultDevices.Count == 0)
      {
        StudioConsole.WriteLine(Language.GetString("ConfigurationProblem_LinuxDevice"));
        return false;
      }
      Common.GetMainOptions();
      GMLinuxOptions platformOptions = Common.GetPlatformOptions<GMLinuxOptions>();
      ImageFile imageFile = !string.IsNullOrEmpty(platformOptions.option_linux_icon) ? ImageFile.FromFilename(platformOptions.option_linux_icon) : null;
      if (imageFile == null || imageFile.Format != ImageFormat.PNG)
      {
        StudioConsole.WriteLine(eOutputStream.Error, "open_options_editor,Linux,,,game.Linux.Images.game_icon" + CompileErrorsModule.ConfigurationProblem + "$ConfigurationProblem_LinuxIcon");
        return false;
      }
      return true;
    }

    /// <summary>
    /// Off a Mac host a saved Mac device is required. The app id and output folder options must be
    /// non-empty on every host.
    /// </summary>
    public static bool CheckMacPlatformSettings()
    {
      if ((SolbeTec.User.DeviceManager.GetPlatformDeviceManager("Mac").Save()).Count == 0 && Platform.OSType != global::Core.CoreOS.OSType.Mac)
      {
        string str = CompileErrorsModule.ConfigurationProblem + "$ConfigurationProblem_MacDevice";
        StudioConsole.WriteLine(eOutputStream.Error, str);
        return false;
      }
      GMMacOptions platformOptions = Common.GetPlatformOptions<GMMacOptions>();
      if (string.IsNullOrEmpty(platformOptions.option_mac_app_id))
      {
        string str = "open_options_editor,macOS,,,game.macOS.General.Product Information.app_id" + CompileErrorsModule.ConfigurationProblem + "$ConfigurationProblem_MacID";
        StudioConsole.WriteLine(eOutputStream.Error, str);
        return false;
      }
      if (string.IsNullOrEmpty(platformOptions.option_mac_output_dir))
      {
        string str = "open_options_editor,macOS,,,game.macOS.General.Product Information.app_output" + CompileErrorsModule.ConfigurationProblem + "$ConfigurationProblem_MacAppOutput";
        StudioConsole.WriteLine(eOutputStream.Error, str);
        return false;
      }
      return true;
    }

    /// <summary>
    /// Always passes. It expands macros in the two game-name options and stores the results back
    /// into the project options.
    /// </summary>
    public static bool CheckOperaGXPlatformSettings(string runtime)
    {
      GMOperaGXOptions platformOptions = Common.GetPlatformOptions<GMOperaGXOptions>();
      string str = MacroExpansion.Expand(platformOptions.option_operagx_game_name);
      platformOptions.option_operagx_game_name = str;
      string option_operagx_mod_game_name = MacroExpansion.Expand(platformOptions.option_operagx_mod_game_name);
      platformOptions.option_operagx_mod_game_name = option_operagx_mod_game_name;
      return true;
    }

    /// <summary>
    /// Requires the SDK folder with target/sce_module, host_tools/bin and orbis-bin.exe, and the
    /// tools folder with the target manager bin and orbis-ctrl.exe. YYC also needs an existing .bat
    /// path. On success RequiresSubst takes the use_subst preference.
    /// </summary>
    public static bool CheckPS4PlatformSettings(string runtime)
    {
      if (!Directory.Exists(Preferences.ps4_preferences.sdk_dir) || !Directory.Exists(Path.Combine(Preferences.ps4_preferences.sdk_dir, "target", "sce_module")) || (!Directory.Exists(Path.Combine(Preferences.ps4_preferences.sdk_dir, "host_tools", "bin")) || !File.Exists(FileAPIPath.Combine(Preferences.ps4_preferences.sdk_dir, "host_tools", "bin", "orbis-bin.exe"))))
      {
        StudioConsole.WriteLine(eOutputStream.Error, "{0},machine.Platform Settings.PS4.sdk_dir" + CompileErrorsModule.ConfigurationProblem + "$ConfigurationProblem_PS4SDK", "open_prefs_tree");
        return false;
      }
      if (!Directory.Exists(Preferences.ps4_preferences.tools_dir) || !Directory.Exists(Path.Combine(Preferences.ps4_preferences.tools_dir, "Tools", "Target Manager Server", "bin")) || !File.Exists(FileAPIPath.Combine(new string[]{ Preferences.ps4_preferences.tools_dir, "Tools", "Target Manager Server", "bin", "orbis-ctrl.exe" })))
      {
        StudioConsole.WriteLine(eOutputStream.Error, "{0},machine.Platform Settings.PS4.tools_dir" + CompileErrorsModule.ConfigurationProblem + "$ConfigurationProblem_PS4Tools", "open_prefs_tree");
        return false;
      }
      if (runtime == "YYC")
      {
        if (!File.Exists(Preferences.ps4_preferences.visual_studio_path) || !Preferences.ps4_preferences.visual_studio_path.EndsWith(".bat"))
        {
          StudioConsole.WriteLine(eOutputStream.Error, "{0},machine.Platform Settings.PS4.visual_studio_path" + CompileErrorsModule.ConfigurationProblem + "$ConfigurationProblem_PS4VSPath", "open_prefs_tree");
          return false;
        }
      }
      Common.RequiresSubst = Preferences.ps4_preferences.use_subst;
      return true;
    }

    /// <summary>
    /// Same pattern as CheckPS4PlatformSettings, but only the folders are required, with no tool
    /// executables.
    /// </summary>
    public static bool CheckPS5PlatformSettings(string runtime)
    {
      if (!Directory.Exists(Preferences.ps5_preferences.sdk_dir) || !Directory.Exists(Path.Combine(Preferences.ps5_preferences.sdk_dir, "target", "sce_module")) || !Directory.Exists(Path.Combine(Preferences.ps5_preferences.sdk_dir, "host_tools", "bin")))
      {
        StudioConsole.WriteLine(eOutputStream.Error, "{0},machine.Platform Settings.PS5.sdk_dir" + CompileErrorsModule.ConfigurationProblem + "$ConfigurationProblem_PS5SDK", "open_prefs_tree");
        return false;
      }
      if (!Directory.Exists(Preferences.ps5_preferences.tools_dir) || !Directory.Exists(Path.Combine(Preferences.ps5_preferences.tools_dir, "Tools", "Target Manager Server", "bin")))
      {
        StudioConsole.WriteLine(eOutputStream.Error, "{0},machine.Platform Settings.PS5.tools_dir" + CompileErrorsModule.ConfigurationProblem + "$ConfigurationProblem_PS5Tools", "open_prefs_tree");
        return false;
      }
      if (runtime == "YYC")
      {
        if (!File.Exists(Preferences.ps5_preferences.visual_studio_path) || !Preferences.ps5_preferences.visual_studio_path.EndsWith(".bat"))
        {
          StudioConsole.WriteLine(eOutputStream.Error, "{0},machine.Platform Settings.PS5.visual_studio_path" + CompileErrorsModule.ConfigurationProblem + "$ConfigurationProblem_PS5VSPath", "open_prefs_tree");
          return false;
        }
      }
      Common.RequiresSubst = Preferences.ps5_preferences.use_subst;
      return true;
    }

    public static bool CheckRedditPlatformSettings(string runtime)
    {
      GMRedditOptions platformOptions = Common.GetPlatformOptions<GMRedditOptions>();
      string str = MacroExpansion.Expand(platformOptions.option_reddit_game_name);
      platformOptions.option_reddit_game_name = str;
      return true;
    }

    /// <summary>
    /// Revises the nmeta files first, then requires the SDK layout with its clang compiler and an
    /// nmeta file that exists after macro expansion. When packaging with publish-error checks on,
    /// missing legal information only raises a confirmation dialog and does not fail the check. The
    /// NEX option needs a sibling folder named &lt;sdk&gt;-NEX. On success RequiresSubst takes the
    /// use_subst preference.
    /// </summary>
    public static bool CheckSwitchPlatformSettings(string _runtime, bool _package)
    {
      GMSwitchOptions platformOptions = Common.GetPlatformOptions<GMSwitchOptions>();
      platformOptions.adapter<GMSwitchOptionsAdapter>().ReviseNMetaFiles();
      if (!Directory.Exists(Preferences.switch_preferences.sdk_dir) || !Directory.Exists(Path.Combine(Preferences.switch_preferences.sdk_dir, "TargetTools")) || !File.Exists(FileAPIPath.Combine(new string[]{ Preferences.switch_preferences.sdk_dir, "Compilers", "NintendoClang", "bin", "clang.exe" })))
      {
        string str = Language.GetString("Configuration_Problem") + " : " + Language.GetString("Build_Switch_NoSDK");
        StudioConsole.WriteLine(eOutputStream.Error, "{0},machine.Platform Settings.Switch.sdk_dir:" + str, "open_prefs_tree");
        Command.execute("open_prefs_tree", "machine.Platform Settings.Switch.sdk_dir");
        return false;
      }
      string nmetaPath = MacroExpansion.Expand(platformOptions.option_switch_project_nmeta);
      if (!File.Exists(nmetaPath))
      {
        string str = Language.GetString("Configuration_Problem") + " : " + Language.GetString("Build_Switch_NoNMeta");
        StudioConsole.WriteLine(eOutputStream.Error, "{0}:" + str, "open_options_editor,Switch,,,game.Switch.General.nmeta");
        Command.execute("open_options_editor", new List<ResourceBase>()
        {
          platformOptions
        }, null, null, "game.Switch.General.nmeta");
        return false;
      }
      if (_package && platformOptions.option_switch_check_nsp_publish_errors)
      {
        XmlDocument xmlDocument = new XmlDocument()
        {
          XmlResolver = null
        };
        xmlDocument.Load(nmetaPath);
        XmlNode xmlNode = xmlDocument.SelectSingleNode("/NintendoSdkMeta/Application/LegalInformationFilePath");
        bool hasLegalInfo = true;
        if (xmlNode == null)
        {
          hasLegalInfo = false;
        }
        else
        {
          string file = xmlNode.InnerText;
          // The legal-information path may be absolute or relative to the nmeta file's folder.
          if (!File.Exists(file) && !File.Exists(Path.Combine(Path.GetDirectoryName(nmetaPath), file)))
            hasLegalInfo = false;
        }
        // SwitchConfirm stays set while the dialog is open, so repeated checks do not stack
        // dialogs; answering Yes opens a web page.
        if (!hasLegalInfo && Common.SwitchConfirm == null)
        {
          Common.SwitchConfirm = ConfirmDialog.ShowDialog("YesNoDialog", _result =>
          {
            if (_result != ConfirmDialog.eResult.Yes)
              return;
            IDE.OpenBrowser("https://slim.mng.nintendo.net/slim/home");
          }, "Build_Switch_NoNMetaSlim_Message", "Configuration_Problem");
          Common.SwitchConfirm.OnDestroyed.DoEveryTime((_g => Common.SwitchConfirm = null));
        }
      }
      if (platformOptions.option_switch_enable_nex_libraries && !Directory.Exists(Preferences.switch_preferences.sdk_dir + "-NEX"))
      {
        string str = Language.GetString("Configuration_Problem") + " : " + Language.GetString("Build_Switch_NoNEXSDK");
        StudioConsole.WriteLine(eOutputStream.Error, "{}:" + str);
        return false;
      }
      Common.RequiresSubst = Preferences.switch_preferences.use_subst;
      return true;
    }

    /// <summary>
    /// Same steps as CheckSwitchPlatformSettings against the Switch2 preferences and options,
    /// without the NEX folder check.
    /// </summary>
    public static bool CheckSwitch2PlatformSettings(string _runtime, bool _package)
    {
      GMSwitch2Options platformOptions = Common.GetPlatformOptions<GMSwitch2Options>();
      platformOptions.adapter<GMSwitch2OptionsAdapter>().ReviseNMetaFiles();
      if (!Directory.Exists(Preferences.switch2_preferences.sdk_dir) || !Directory.Exists(Path.Combine(Preferences.switch2_preferences.sdk_dir, "TargetTools")) || !File.Exists(FileAPIPath.Combine(new string[]{ Preferences.switch2_preferences.sdk_dir, "Compilers", "NintendoClang", "bin", "clang.exe" })))
      {
        string str = Language.GetString("Configuration_Problem") + " : " + Language.GetString("Build_Switch2_NoSDK");
        StudioConsole.WriteLine(eOutputStream.Error, "{0},machine.Platform Settings.Switch2.sdk_dir:" + str, "open_prefs_tree");
        Command.execute("open_prefs_tree", "machine.Platform Settings.Switch2.sdk_dir");
        return false;
      }
      string nmetaPath = MacroExpansion.Expand(platformOptions.option_switch2_project_nmeta);
      if (!File.Exists(nmetaPath))
      {
        string str = Language.GetString("Configuration_Problem") + " : " + Language.GetString("Build_Switch2_NoNMeta");
        StudioConsole.WriteLine(eOutputStream.Error, "{0}:" + str, "open_options_editor,Switch,,,game.Switch2.General.nmeta");
        Command.execute("open_options_editor", new List<ResourceBase>()
        {
          platformOptions
        }, null, null, "game.Switch2.General.nmeta");
        return false;
      }
      if (_package && platformOptions.option_switch2_check_nsp_publish_errors)
      {
        XmlDocument xmlDocument = new XmlDocument()
        {
          XmlResolver = null
        };
        xmlDocument.Load(nmetaPath);
        XmlNode xmlNode = xmlDocument.SelectSingleNode("/NintendoSdkMeta/Application/LegalInformationFilePath");
        bool hasLegalInfo = true;
        if (xmlNode == null)
        {
          hasLegalInfo = false;
        }
        else
        {
          string file = xmlNode.InnerText;
          if (!File.Exists(file) && !File.Exists(Path.Combine(Path.GetDirectoryName(nmetaPath), file)))
            hasLegalInfo = false;
        }
        // Switch2Confirm keeps a second copy of this dialog from opening while one is shown.
        if (!hasLegalInfo && Common.Switch2Confirm == null)
        {
          Common.Switch2Confirm = ConfirmDialog.ShowDialog("YesNoDialog", _result =>
          {
            if (_result != ConfirmDialog.eResult.Yes)
              return;
            IDE.OpenBrowser("https://slim.mng.nintendo.net/slim/home");
          }, "Build_Switch2_NoNMetaSlim_Message", "Configuration_Problem");
          Common.Switch2Confirm.OnDestroyed.DoEveryTime((_g => Common.Switch2Confirm = null));
        }
      }
      Common.RequiresSubst = Preferences.switch2_preferences.use_subst;
      return true;
    }

    /// <summary>
    /// Same as WriteiOSTargetOptions, for the selected tvOS device.
    /// </summary>
    public static void WritetvOSTargetOptions(string runtime)
    {
      Dictionary<string, object> devices = SolbeTec.User.DeviceManager.GetPlatformDeviceManager("tvos").Save();
      Dictionary<string, object> target = devices.ContainsKey(SolbeTec.User.TargetManager.Device) ? new Dictionary<string, object>(devices[SolbeTec.User.TargetManager.Device] as Dictionary<string, object>) : new Dictionary<string, object>();
      if (target.ContainsKey("hostmac"))
      {
        Dictionary<string, object> macDetails = (SolbeTec.User.DeviceManager.GetPlatformDeviceManager("Mac") as MacDeviceManager).GetMacDetails(target["hostmac"] as string);
        if (macDetails == null && Platform.OSType == global::Core.CoreOS.OSType.Mac)
          macDetails = new Dictionary<string, object>();
        foreach (KeyValuePair<string, object> keyValuePair in macDetails)
        {
          if (keyValuePair.Key != "displayname")
            target.Add(keyValuePair.Key, keyValuePair.Value);
        }
      }
      target["runtime"] = runtime;
      string data = SolbeTec.Core.Utils.FileAPI.JsonHelper.SerializeObject(target, true, true);
      FileIO.CreateFolder(FileAPIPath.GetDirectoryName(Common.TargetOptions));
      File.WriteAllLines(Common.TargetOptions, new string[1]
      {
        data
      });
    }

    /// <summary>
    /// Needs at least one saved tvOS device and a non-empty remote install path.
    /// </summary>
    public static bool CheckTVOSPlatformSettings()
    {
      if ((SolbeTec.User.DeviceManager.GetPlatformDeviceManager("tvos").Save()).Count == 0)
      {
        StudioConsole.WriteLine(eOutputStream.Error, CompileErrorsModule.ConfigurationProblem + "$ConfigurationProblem_tvOSDevice");
        return false;
      }
      if (string.IsNullOrEmpty(Preferences.tvos_preferences.remote_install_path))
      {
        StudioConsole.WriteLine(eOutputStream.Error, "{0},machine.Platform Settings.tvOS.remote_install_path" + CompileErrorsModule.ConfigurationProblem + "$ConfigurationProblem_tvOSPath", "open_prefs_tree");
        return false;
      }
      return true;
    }

    public static bool CheckWASMPlatformSettings(string runtime) => true;

    /// <summary>
    /// Fails without writing anything when there is no project or no main or Windows options.
    /// Packaging requires a display name, an executable name and an icon that loads as ICO; YYC
    /// requires an existing .bat path for any build.
    /// </summary>
    public static bool CheckWindowsPlatformSettings(string _runtime, bool _package)
    {
      if (ProjectInfo.Current == null)
        return false;
      GMMainOptions mainOptions = ProjectInfo.Current.GetOptions<GMMainOptions>();
      GMWindowsOptions windowsOptions = ProjectInfo.Current.GetOptions<GMWindowsOptions>();
      if (mainOptions == null || windowsOptions == null)
        return false;
      if (_package && string.IsNullOrWhiteSpace(windowsOptions.option_windows_display_name))
      {
        StudioConsole.WriteLine(eOutputStream.Error, "open_options_editor,Main,,,game.Main Options.General.app_id" + CompileErrorsModule.ConfigurationProblem + "$ConfigurationProblem_WindowsPackageName");
        return false;
      }
      if (_package && string.IsNullOrWhiteSpace(windowsOptions.option_windows_executable_name))
      {
        StudioConsole.WriteLine(eOutputStream.Error, "open_options_editor,Main,,,game.Main Options.General.app_id" + CompileErrorsModule.ConfigurationProblem + "$ConfigurationProblem_WindowsExeName");
        return false;
      }
      if (_package)
      {
        ImageFile imageFile = !string.IsNullOrEmpty(windowsOptions.option_windows_icon) ? ImageFile.FromFilename(windowsOptions.option_windows_icon) : null;
        if (imageFile == null || imageFile.Format != ImageFormat.ICO)
        {
          StudioConsole.WriteLine(eOutputStream.Error, "open_options_editor,Windows,,,game.Windows.Images.game_icon" + CompileErrorsModule.ConfigurationProblem + "$ConfigurationProblem_WindowsIcon");
          return false;
        }
      }
      if ("YYC" == _runtime && (!File.Exists(Preferences.windows_preferences.visual_studio_path) || !Preferences.windows_preferences.visual_studio_path.EndsWith(".bat")))
      {
        StudioConsole.WriteLine(eOutputStream.Error, "{0},machine.Platform Settings.Windows.visual_studio_path" + CompileErrorsModule.ConfigurationProblem + "$ConfigurationProblem_WindowsVSPath", "open_prefs_tree");
        return false;
      }
      return true;
    }

    /// <summary>
    /// Requires the tools folder with bin/xbconnect.exe, the SDK folder with GRDK/grdk.ini, and for
    /// YYC an existing .bat path. On success RequiresSubst takes the use_subst preference.
    /// </summary>
    public static bool CheckXboxSeriesXSPlatformSettings(string runtime)
    {
      if (!Directory.Exists(Preferences.xboxseriesxs_preferences.tools_dir) || !File.Exists(FileAPIPath.Combine(Preferences.xboxseriesxs_preferences.tools_dir, "bin", "xbconnect.exe")))
      {
        StudioConsole.WriteLine(eOutputStream.Error, "{0},machine.Platform Settings.Xbox Series XS.tools_dir" + CompileErrorsModule.ConfigurationProblem + "$ConfigurationProblem_XboxSeriesXSTools", "open_prefs_tree");
        return false;
      }
      if (!Directory.Exists(Preferences.xboxseriesxs_preferences.sdk_dir) || !File.Exists(FileAPIPath.Combine(Preferences.xboxseriesxs_preferences.sdk_dir, "GRDK", "grdk.ini")))
      {
        StudioConsole.WriteLine(eOutputStream.Error, "{0},machine.Platform Settings.Xbox Series XS.sdk_dir" + CompileErrorsModule.ConfigurationProblem + "$ConfigurationProblem_XboxSeriesXSSDK", "open_prefs_tree");
        return false;
      }
      if ("YYC" == runtime && (!File.Exists(Preferences.xboxseriesxs_preferences.visual_studio_path) || !Preferences.xboxseriesxs_preferences.visual_studio_path.EndsWith(".bat")))
      {
        StudioConsole.WriteLine(eOutputStream.Error, "{0},machine.Platform Settings.Xbox Series XS.visual_studio_path" + CompileErrorsModule.ConfigurationProblem + "$ConfigurationProblem_XboxSeriesXSVSPath", "open_prefs_tree");
        return false;
      }
      Common.RequiresSubst = Preferences.xboxseriesxs_preferences.use_subst;
      return true;
    }
  }
}
