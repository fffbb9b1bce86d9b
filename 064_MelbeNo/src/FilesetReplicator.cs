/*
 * Makes a filtered copy of a folder tree in a new randomly named folder under the system temp
 * folder, and deletes that copy on Dispose. A caller-supplied filter sees the full source path of
 * each folder and file and decides whether it is copied. Rejecting a folder also drops everything
 * beneath it. The copy's path is exposed as Location, so callers can work on it inside a using
 * block and have it removed afterwards.
 */
namespace MelbeNo;

/// <summary>
/// Receives a full source path; returning false leaves that folder or file out of the replica.
/// </summary>
public delegate bool FilterFunc(FilesetReplicator.PathKind pathKind, string path);

public class FilesetReplicator : IDisposable
{

    public string Location { get; }

    public enum PathKind
    {
        Folder, File
    }

    /// <summary>
    /// The source is checked before any temp folder is made, so a bad path leaves nothing behind to
    /// clean up.
    /// </summary>
    public static FilesetReplicator MakeTemporaryReplicaOf(string sourcePath, FilterFunc filter)
    {
        if (string.IsNullOrEmpty(sourcePath))
        {
            throw new Exception("The source directory is not specified.");
        }

        if (!Directory.Exists(sourcePath))
        {
            throw new DirectoryNotFoundException($"The source directory '{sourcePath}' does not exist.");
        }

        return new FilesetReplicator(sourcePath, filter);
    }    

    private FilesetReplicator(string sourcePath, FilterFunc filter)
    {
        // Create a unique temporary directory for the replica
        Location = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(Location);

        CopyDirectory(sourcePath, Location, filter);
    }

    private static void CopyDirectory(string sourceDir, string destinationDir, FilterFunc filter)
    {
        // Folders are listed parents first, so a folder whose parent was rejected (not created) is
        // skipped with it.
        foreach (string dirPath in Directory.GetDirectories(sourceDir, "*", SearchOption.AllDirectories))
        {
            // Destination paths come from replacing the source prefix in the string. The parent
            // check carries a rejection down to descendants: if src/.git is rejected,
            // src/.git/objects finds no destination parent and is skipped.
            if (filter(PathKind.Folder, dirPath) && Directory.Exists(Path.GetDirectoryName(dirPath.Replace(sourceDir, destinationDir))))
            {
                Directory.CreateDirectory(dirPath.Replace(sourceDir, destinationDir));
            }
        }

        // A file is copied when the filter takes it and its folder was not rejected.
        foreach (string filePath in Directory.GetFiles(sourceDir, "*.*", SearchOption.AllDirectories))
        {
            if (filter(PathKind.File, filePath) && Directory.Exists(Path.GetDirectoryName(filePath.Replace(sourceDir, destinationDir))))
            {
                // Overwrite is allowed, though the destination folder is freshly made.
                File.Copy(filePath, filePath.Replace(sourceDir, destinationDir), true);
            }
        }
    }

    public void Dispose()
    {
        // A failed delete is only reported on the console, so Dispose does not throw from here.
        try
        {
            if (Directory.Exists(Location))
            {
                Directory.Delete(Location, recursive: true);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Failed to delete temporary directory '{Location}': {ex.Message}");
        }
    }
}
