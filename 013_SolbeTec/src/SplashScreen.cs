using System.IO;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;

namespace SolbeTec
{
    /// <summary>The IDE's start (no file declares the class; written from its callers): it reads the user's preferences.</summary>
    public static class SplashScreen
    {
        /// <summary>
        /// Reads the preferences again: those kept in the folder given (another installation's, to import them), or the
        /// user's own when it is null. False when the folder holds none.
        /// </summary>
        public static bool DoPreferencesLoad(bool _reload, string _folder)
        {
            string file = Path.Combine(_folder ?? IDE.UserFolder ?? MacroExpansion.Expand("${user_directory}"), "local_settings.json");
            if (!File.Exists(file))
                return false;
            PreferencesManager.Load(file);
            return true;
        }
    }
}
