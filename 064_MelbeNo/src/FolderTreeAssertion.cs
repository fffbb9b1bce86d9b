/*
 * Checks that a folder tree holds exactly a given set of relative paths, no more and no fewer, and
 * throws with a list of missing and extra paths when it does not.
 */
namespace MelbeNo;

public class FolderTreeAssertion
{
    /// <summary>
    /// Asserts that files in the folder tree match the expected paths.
    /// The expected paths must be expressed in Unix format.
    /// </summary>
    /// <param name="rootFolder">The root folder to check.</param>
    /// <param name="expectedPaths">The expected paths relative to the root folder.</param>
    public static void AssertFolderTree(string rootFolder, IEnumerable<string> expectedPaths)
    {
        if (string.IsNullOrWhiteSpace(rootFolder))
            throw new ArgumentException("Root folder must not be null or empty", nameof(rootFolder));

        if (!Directory.Exists(rootFolder))
            throw new DirectoryNotFoundException($"The root folder '{rootFolder}' does not exist.");

        // Expected paths are turned into full paths with native separators so that they compare
        // equal to the listed ones; for example, "a/b.txt" becomes the full path of root, a,
        // b.txt.
        var expectedSet = new HashSet<string>(
            expectedPaths.Select(p => Path.GetFullPath(Path.Combine(rootFolder, p.Replace('/', Path.DirectorySeparatorChar)))));

        // Folders are listed along with files, so each folder on the way to an expected file must
        // itself be expected; expecting only "a/b.txt" reports "a" as extra.
        var actualSet = new HashSet<string>(
            Directory.EnumerateFiles(rootFolder, "*", SearchOption.AllDirectories)
                     .Concat(Directory.EnumerateDirectories(rootFolder, "*", SearchOption.AllDirectories))
                     .Select(p => Path.GetFullPath(p)));

        // The sets compare exact strings, so a difference only in letter case shows up as one
        // missing path plus one extra path.
        var missing = expectedSet.Except(actualSet).ToList();
        var extra = actualSet.Except(expectedSet).ToList();

        if (missing.Any() || extra.Any())
        {
            var message = "Folder tree assertion failed.\n";

            if (missing.Any())
            {
                message += "Missing paths:\n" + string.Join("\n", missing.Select(p => GetRelativePath(rootFolder, p))) + "\n";
            }

            if (extra.Any())
            {
                message += "Extra paths:\n" + string.Join("\n", extra.Select(p => GetRelativePath(rootFolder, p))) + "\n";
            }

            // The message lists each path relative to the root with forward slashes, under the
            // heading for missing or extra.
            throw new InvalidOperationException(message);
        }
    }

    private static string GetRelativePath(string root, string fullPath)
    {
        return Path.GetRelativePath(root, fullPath).Replace(Path.DirectorySeparatorChar, '/');
    }
}
