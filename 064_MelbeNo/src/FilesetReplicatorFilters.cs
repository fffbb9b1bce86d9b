/*
 * Supplies a FilesetReplicator filter that keeps everything except folders named .git and files
 * named .gitattributes or .gitignore.
 */
namespace MelbeNo;

public static class FilesetReplicatorFilters
{
    public static bool OmitGit(FilesetReplicator.PathKind pathKind, string path)
    {
        // Only the last path segment is compared, so a .git folder at any depth is rejected, along
        // with everything under it.
        var fileName = Path.GetFileName(path);  // ie remove entire path before file name

        if (pathKind == FilesetReplicator.PathKind.Folder)
        {
            if (fileName == ".git")
            {
                return false;
            }
        }

        if (pathKind == FilesetReplicator.PathKind.File)
        {
            if (fileName == ".gitattributes")
            {
                return false;
            }

            if (fileName == ".gitignore")
            {
                return false;
            }
        }

        return true;

    }
}
