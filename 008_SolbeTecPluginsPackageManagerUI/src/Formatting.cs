/*
 * Turns package identifiers into text for the UI: a display name looked up in a source's cached
 * package list, and a list of names joined into an English phrase.
 */
using System.Linq;
using System.Text;
using SolbeTec.Plugins.PackageManager;

namespace SolbeTec.Plugins.PackageManagerUI
{
    public static class Formatting
    {
        public static string GetDisplayNameOfPackageMatchingName(PackageSource source, PackageName packageName)
        {
            PackageInfo package = PackageMan.GetCachedPackagesFromSource(source).Packages.FirstOrDefault((p) =>
                p.PackageName.ScopedName == packageName.ScopedName);
            // Falls back to the unscoped name when no cached package has the same scoped name.
            return package?.DisplayName ?? packageName.UnscopedName;
        }

        public static string ConcatenatePackageNames(string[] names)
        {
            if (names.Length == 0)
                return string.Empty;
            if (names.Length == 1)
                return names[0];

            var builder = new StringBuilder();
            for (int i = 0; i < names.Length - 1; ++i)
            {
                builder.Append(names[i]);
                // For example, [A, B] gives "A and B", while [A, B, C] gives "A, B, and C", with
                // commas only for three or more names.
                if (names.Length > 2)
                    builder.Append(',');
                builder.Append(' ');
            }
            builder.Append("and ");
            builder.Append(names[^1]);
            return builder.ToString();
        }
    }
}
