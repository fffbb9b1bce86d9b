using System.Collections.Immutable;
using System.Diagnostics;
using System.Security.Cryptography;

namespace MelbeNo;

/// <summary>
/// Provides functionality to compute the SHA1 hash of a folder tree.
/// </summary>
public static class FolderTreeHasher
{
    public delegate bool FileInclusionDecisionFunc(string fullFilePath, string unixStyleRelFilePath);
    public delegate (byte[] fileContent, string methodologyExplanation) ContentMapperFunc(string unixStyleRelFilePath, byte[] originalFileContent);

    private static string include = "INCLUDE";
    private static string exclude = "-------";
 
    public static FileInclusionDecisionFunc TracedToSystemDotDiagnostics(string tracePrefix, FileInclusionDecisionFunc usersDecisionFunc)
    {
        return (fullFilePath, unixStyleRelFilePath) =>
        {
            var decision = usersDecisionFunc(fullFilePath, unixStyleRelFilePath);
            Trace.WriteLine($"--- {tracePrefix} {(decision ? include : exclude)} : {fullFilePath}");
            return decision;
        };
    }

    public static bool AllFiles(string filePath, string relPath) => true;

    public static (byte[], string) UnchangedContent(string unixStyleRelPath, byte[] data) => (data, "Direct");

    public static FolderTreeHash CalculateFolderTreeHash(string folderPath) => CalculateFolderTreeHash(folderPath, AllFiles, UnchangedContent);

    public static string ToUnixPathSeparators(string path)
    {
        return path.Replace('\\', '/');
    }


    /// <summary>
    /// Calculates the SHA1 hash of all the files in a folder tree.
    /// </summary>
    /// <param name="folderPath">The path to the folder.</param>
    /// <returns>The SHA1 hash of all the files in the folder tree.</returns>
    public static FolderTreeHash CalculateFolderTreeHash(string folderPath, FileInclusionDecisionFunc includeDecision, ContentMapperFunc mapContent)
    {

        // A missing folder yields FolderTreeHash.Null rather than an exception.
        if (!Directory.Exists(folderPath))
        {
            return FolderTreeHash.Null;
        }

        // .DS_Store files are always skipped, before the caller's inclusion function sees them.
        static bool ignore(string fullPath)
        {
            var fileName = Path.GetFileName(fullPath);
            if (fileName == ".DS_Store")
            {
                return true;
            }
            return false;
        }

        using (var sha1 = SHA1.Create())
        {
            // First sort all for canonical ordering irrespective of local variations in listing of files within OS folders.
            // The resulting sort order needs to be consistently the same across Windows/Linux/Mac.  
            var sortedFilePaths = Directory.GetFiles(folderPath, "*", SearchOption.AllDirectories)
                .Select(fullPath => fullPath.Replace('\\', '/'))  // Convert backslashes to forward slashes
                .Where(fullPath =>
                {
                    if (ignore(fullPath))
                    {
                        return false;
                    }
                    // Assumes paths start with folderPath plus one separator; a folderPath with a
                    // trailing slash would cut the first character of each relative path.
                    var relativePathActual = UnixPath.FromRelativePath(fullPath.Substring(folderPath.Length + 1));
                    return includeDecision(fullPath, relativePathActual);
                }).ToArray();
            // Ordinal sort keeps the order independent of culture and of OS listing order, so the
            // tree hash is reproducible.
            Array.Sort(sortedFilePaths, StringComparer.Ordinal);


            List<FileHash> fileHashes = new List<FileHash>();

            foreach (var file in sortedFilePaths)
            {
                byte[] data = File.ReadAllBytes(file);
                // Empty files are left out entirely, so adding or removing an empty file never
                // changes the result.
                if (data.Length > 0)
                {
                    // Relative path is taken after backslash conversion, so it already uses
                    // forward slashes.
                    var relativePath = file.Substring(folderPath.Length + 1);
                    (byte[] fileContent, string hashMethodologyExplanation) x = mapContent(relativePath, data);
                    var fileSha = FileHasher.BytesToHashString(sha1.ComputeHash(x.fileContent));
                    fileHashes.Add(new FileHash(relativePath, fileSha, x.hashMethodologyExplanation));
                }
            }

            var allFileShas = fileHashes.Select(fh => fh.Hash);

            // The tree hash is the SHA1 of all file hash strings concatenated in sorted path
            // order, without separators.
            var overallTreeHash = FileHasher.BytesToHashString(allFileShas.GetSHA1Hash());
            return new FolderTreeHash(folderPath, overallTreeHash, fileHashes.ToImmutableArray());
        }
    }

}
