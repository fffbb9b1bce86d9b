/*
 * Holds the result of hashing a folder tree: the folder path, one hash over the whole tree and the
 * per-file hashes. It renders the per-file part as report lines.
 */
using System.Collections.Immutable;

namespace MelbeNo;

public class FolderTreeHash
{

    public readonly string FolderPath;
    public readonly string OverallTreeHash;
    public readonly ImmutableArray<FileHash> FileHashes;

    public FolderTreeHash(string folderPath, string overallTreeHash, ImmutableArray<FileHash> fileHashes)
    {
        FolderPath = folderPath;
        OverallTreeHash = overallTreeHash;
        FileHashes = fileHashes;
    }

    /// <summary>
    /// Each read builds a new placeholder with "null" strings and no files, so its report is empty.
    /// </summary>
    public static FolderTreeHash Null => new FolderTreeHash(folderPath: "null", overallTreeHash : "null", fileHashes: ImmutableArray<FileHash>.Empty);

    public IEnumerable<string> TestFrameworkReport() 
    {
        foreach (var fileHash in FileHashes)
        {
            // Each line reads "hash | relative/path | explanation"; UnixPath turns backslashes
            // into slashes and throws if FilePath looks absolute.
            yield return $"{fileHash.Hash} | {UnixPath.FromRelativePath(fileHash.FilePath)} | {fileHash.HashMethodologyExplanation}";
        }
    }

    public string TestFrameworkReportString => string.Join("\n", TestFrameworkReport());
    
}
