/*
 * Expands the ${temp_directory} macro to find the IDE's temporary folder, then either clears it or
 * creates it; both methods do nothing when the expansion is empty.
 */
using System.IO;
using SolbeTec.Core.Utils;

namespace SolbeTec.User
{
    public partial class UserPrefs
    {
        /// <summary>The IDE's general settings' jobs on its temporary folder (${temp_directory}).</summary>
        public static class GeneralSettings
        {
            /// <summary>Empties the temporary folder (with _all, the folder itself goes too).</summary>
            public static void DeleteTempDirectories(bool _all)
            {
                string temp = MacroExpansion.Expand("${temp_directory}");
                // A missing folder returns early, since deleting or listing it would throw.
                if (string.IsNullOrEmpty(temp) || !Directory.Exists(temp))
                    return;
                if (_all)
                {
                    Directory.Delete(temp, true);
                    return;
                }
                // Without _all only subfolders go, so loose files in the folder stay.
                foreach (string folder in Directory.GetDirectories(temp))
                    Directory.Delete(folder, true);
            }

            public static void CreateTempDirectory()
            {
                string temp = MacroExpansion.Expand("${temp_directory}");
                if (!string.IsNullOrEmpty(temp))
                    Directory.CreateDirectory(temp);
            }
        }
    }
}
