/*
 * Holds fixed build constants and reads the IDE version from a package.json file. The version is
 * the top-level "version" string. A missing file, empty text, invalid JSON, a missing property or
 * a non-string value all yield null. Parse errors are also written to the console.
 */
using System;
using System.Text.Json;

namespace ProjectTool
{
    public static class BuildProperties
    {
        public const string PackageFile = "./*package.json";
        public const string GitSha = "13ef6368568f6e464550618ae59ae91bfaa34c17";

        /// <returns>
        /// The version for this build of the COMPANY_NAME IDE; <c>null</c> if the version could not be determined.
        /// </returns>
        public static string ParseVersionFromPackageFile(string packageFile)
        {
            if (!System.IO.File.Exists(packageFile))
            {
                return null;
            }
            string packageText = System.IO.File.ReadAllText(packageFile);
            if (string.IsNullOrEmpty(packageText)) return null;
            try
            {
                JsonElement root = JsonDocument.Parse(packageText).RootElement;
                // GetProperty throws when "version" is absent and GetString throws when it is not
                // a string. The catch below turns both into null. For example, {"version":"1.2.3"}
                // returns "1.2.3".
                root = root.GetProperty("version");
                return root.GetString();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error parsing package file: " + ex.Message);
                return null;
            }
        }
    }
}
