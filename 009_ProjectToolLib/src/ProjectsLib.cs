namespace ProjectToolLib;
using Newtonsoft.Json;
using System.Globalization;

public static class ProjectsLib
{
    /// <summary>
    /// Constants specific to project versioning.
    /// </summary>
    public static class ProjectVersionNumbers
    {
        /// <summary>Something's wrong!</summary>
        public const int FAILED = 9999;

        /// <summary>Returned for .yyp projects that carry a '$GMProject' key.</summary>
        public const int VERSIONED = 21;
    }

    /// <summary>
    /// Identifies the project version from the file extension. .gmx returns 9, other .gm* returns 8,
    /// and a .yyp is identified by the contents of its JSON.
    /// </summary>
    /// <param name="projectFilePath">A path to a GMS 1.x - 2.x .gmx or GMS 2.3+ .yyp file</param>
    /// <returns><see cref="ProjectVersionNumbers.FAILED"/>, <see cref="ProjectVersionNumbers.VERSIONED"/> or a version number</returns>
    /// <version>.GMX files will return (int) 9, other .GM* files (int) 8. .YYP files will return
    /// (int) 21 or a value from (int) 10 to (int) 19. On any failure (int) 9999 is returned.</version>
    public static int ProjectVersion(string projectFilePath)
    {
        // The invariant-free ToUpper makes the comparisons case-insensitive, so .yyp and .YYP
        // match alike.
        string ExtensionSimple = Path.GetExtension(projectFilePath).ToUpper();
        if (".GMX" == ExtensionSimple)
        {
            return 9;
        }
        else if (ExtensionSimple.StartsWith(".GM"))
        {
            return 8;
        }
        else if (".YYP" == ExtensionSimple)
        {
            Dictionary<string, object>? DeserializedYYPObject;
            try
            {
                string YYP = File.ReadAllText(projectFilePath);
                // A file whose JSON is the literal null deserializes to null; malformed JSON or an
                // unreadable file is reported as a failure here.
                DeserializedYYPObject = JsonConvert.DeserializeObject<Dictionary<string, object>>(YYP);
            }
            catch (Exception)
            {
                return ProjectVersionNumbers.FAILED;
            }
            if (null == DeserializedYYPObject)
            {
                return ProjectVersionNumbers.FAILED;
            }

            // A '$GMProject' key wins over any resourceVersion value, so no version number is read
            // from such files.
            if (DeserializedYYPObject.ContainsKey("$GMProject"))
            {
                return ProjectVersionNumbers.VERSIONED;
            }

            if (!DeserializedYYPObject.ContainsKey("resourceVersion"))
            {
                return ProjectVersionNumbers.FAILED;
            }

            float FloatVersion;
            bool Success = float.TryParse(
                DeserializedYYPObject["resourceVersion"].ToString(),
                NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent,
                CultureInfo.InvariantCulture,
                out FloatVersion
            );
            // Scaling by ten maps 1.0 to 10 and 1.9 to 19, and the cast truncates toward zero, so
            // 1.95 gives 19 and 0.99 gives 9.
            int FloatedVersion = (int)(FloatVersion * 10);

            /* Only versions 1.0 to 1.9 are accepted. */
            if (9 >= FloatedVersion || 20 <= FloatedVersion)
            {
                return ProjectVersionNumbers.FAILED;
            }

            // If parsing failed, the range check above already rejects the zero that TryParse
            // leaves in the out value.
            if (Success)
            {
                return FloatedVersion;
            }
        }

        return ProjectVersionNumbers.FAILED;
    }
}
