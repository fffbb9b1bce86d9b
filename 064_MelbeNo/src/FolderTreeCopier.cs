namespace MelbeNo;

public enum FileOrFolder
{
    File,
    Folder
}

public delegate bool FileOrFolderInclusionFunc(FileOrFolder fileOrFolder, string path);

public static class FolderTreeCopier
{
    public static bool IncludeAll(FileOrFolder fileOrFolder, string path) => true;

    /// <summary>
    /// A folder rejected by include is skipped with all its contents; the root itself is checked
    /// too.
    /// </summary>
    public static void CopyTree(string sourceDir, string destinationDir, bool recursive, FileOrFolderInclusionFunc include)
    {
        if (!include(FileOrFolder.Folder, sourceDir))
        {
            return;
        }

        // Get information about the source directory
        var dir = new DirectoryInfo(sourceDir);

        // Check if the source directory exists
        if (!dir.Exists)
        {
            throw new DirectoryNotFoundException($"Source directory not found: {dir.FullName}");
        }

        // Cache directories before we start copying
        var dirs = dir.GetDirectories();

        // Create the destination directory
        Directory.CreateDirectory(destinationDir);

        // Get the files in the source directory and copy to the destination directory
        foreach (var file in dir.GetFiles())
        {
            string targetFilePath = Path.Combine(destinationDir, file.Name);
            if (include(FileOrFolder.File, file.FullName)) 
            {
                // CopyTo without overwrite throws if the target file already exists.
                file.CopyTo(targetFilePath);
            }
        }

        // If recursive and copying subdirectories, recursively call this method
        if (recursive)
        {
            foreach (var subDir in dirs)
            {
                string newDestinationDir = Path.Combine(destinationDir, subDir.Name);
                CopyTree(subDir.FullName, newDestinationDir, true, include);
            }
        }
    }
}
