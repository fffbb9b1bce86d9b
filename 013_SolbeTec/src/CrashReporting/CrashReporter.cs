using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;

namespace SolbeTec
{
    /// <summary>
    /// What a crash of the IDE hands the bug report (no file declares the class, written from its callers): the crash's
    /// call stack and dump file, and the project and layout folder that were open.
    /// </summary>
    public class CrashBugReportParams
    {
        public string callStack;
        public string dumpFile;
        public string projectFile;
        public string projectLayoutDir;
    }

    /// <summary>
    /// Writes the IDE's diagnostic files into a report folder (no file declares the class, written from its callers):
    /// its logs, the facts of the IDE and the machine, the account, and the user's settings.
    /// </summary>
    public static class CrashReporter
    {
        /// <summary>The IDE's current log (Log.LogFile), copied as PREFIX + its name.</summary>
        public static void SaveLogFiles(string _dir, string _prefix = "")
        {
            if (string.IsNullOrEmpty(Log.LogFile))
                return;
            string log = MacroExpansion.Expand(Log.LogFile);
            if (File.Exists(log))
            {
                Directory.CreateDirectory(_dir);
                File.Copy(log, Path.Combine(_dir, _prefix + Path.GetFileName(log)), true);
            }
        }

        /// <summary>meta.json: the IDE's and the runtime's versions, the OS and the time.</summary>
        public static void SaveMetaJson(string _dir)
        {
            var meta = new
            {
                ideVersion = Assembly.GetEntryAssembly()?.GetName().Version?.ToString(),
                runtimeVersion = Runtime.RuntimeEntry.Active?.Version?.ToString(),
                os = Environment.OSVersion.ToString(),
                processors = Environment.ProcessorCount,
                time = DateTime.UtcNow.ToString("o"),
            };
            Write(_dir, "meta.json", JsonConvert.SerializeObject(meta, Formatting.Indented));
        }

        /// <summary>um.json: the account the IDE is signed in with (user management), without its session.</summary>
        public static void SaveUMJson(string _dir)
        {
            var user = IDE.CurrentUser;
            var um = new
            {
                loggedIn = user?.IsLoggedIn ?? false,
                login = user?.IsLoggedIn == true ? user.LoginName : null,
                freeLicence = user?.IsFreeLicense ?? true,
            };
            Write(_dir, "um.json", JsonConvert.SerializeObject(um, Formatting.Indented));
        }

        /// <summary>The macOS crash property list: written on macOS only, where the OS keeps one.</summary>
        public static void SavePlist(string _dir)
        {
            if (!OperatingSystem.IsMacOS())
                return;
            string reports = MacroExpansion.Expand("${UserProfile}/Library/Logs/DiagnosticReports");
            var newest = Directory.Exists(reports) ? new DirectoryInfo(reports).GetFiles("*.plist").OrderByDescending(f => f.LastWriteTime).FirstOrDefault() : null;
            if (newest != null)
                File.Copy(newest.FullName, Path.Combine(_dir, newest.Name), true);
        }

        /// <summary>The user's preferences file (local_settings.json).</summary>
        public static void SaveLocalSettings(string _dir)
        {
            if (!string.IsNullOrEmpty(PreferencesManager.FilePath) && File.Exists(PreferencesManager.FilePath))
                File.Copy(PreferencesManager.FilePath, Path.Combine(_dir, "local_settings.json"), true);
        }

        private static void Write(string _dir, string _name, string _text)
        {
            Directory.CreateDirectory(_dir);
            File.WriteAllText(Path.Combine(_dir, _name), _text);
        }
    }
}
