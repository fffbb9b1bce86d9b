using SolbeTec.Core.Utils;

namespace SolbeTec.Plugins.PackageManager;

public static class PackageFileLocator
{
    /// <summary>
    /// Queries the package's files that match the extension and returns an array of files that match.
    /// </summary>
    /// <remarks>
    /// Returns an empty list if the package does not have any files with this extension.
    /// </remarks>
    /// <param name="package">A Package definition to be used when querying the extension</param>
    /// <param name="extension">The desired extension by which to locate additional package files.</param>
    public static IReadOnlyList<string> GetFilesWithExtension(this InstalledPackage package, string extension)
    {
        // An empty extension would match every file, so nothing is returned instead.
        if (string.IsNullOrEmpty(extension))
            return [];
            
        // Recursive "**" globs and "!" exclusions are not supported here, so entries containing
        // them are ignored.
        List<string> disallowedPatterns = ["**", "!"];
        
        var errorLogMessage = $"Error locating package files with extension {extension} " +
                              $"for package {package.PackageName.ScopedName} - ";

        var discovered = new HashSet<string>();
        
        // Files are resolved relative to the folder containing the manifest.
        var packageDirectory = Path.GetDirectoryName(package.Path);
        if (!Path.Exists(packageDirectory))
        {
            Log.WriteLine(eLog.Error, errorLogMessage + "could not find package directory " + packageDirectory);
            return [];
        }
        
        // This may simply be unset in the `files` key, in this case we should enumerate the
        // directory instead
        IReadOnlyList<string> files;
        if (package.Files is null)
        {
            try
            {
                // With no files list, only the top level of the package folder is searched, not
                // subfolders.
                var filesInRoot = Directory.EnumerateFiles(packageDirectory, $"*{extension}");
                files = [..filesInRoot];
            }
            catch (Exception e)
            {
                Log.WriteLine(eLog.Error, errorLogMessage + "error searching root directory - " + e.Message);
                files = [];
            }
        }
        else
        {
            // Otherwise, search each file entry for existence
            // If the "files" section uses a disallowed pattern, skip this entry
            foreach (var fileEntry in package.Files)
            {
                // Null or empty entries are skipped along with the unsupported patterns.
                if (string.IsNullOrEmpty(fileEntry) || disallowedPatterns.Any(disallowedPattern => fileEntry.Contains(disallowedPattern))) continue;
            
                // Check if this is a wildcard entry using a glob pattern e.g. folder/*.js
                if (fileEntry.Contains('*'))
                {
                    try
                    {
                        var matchingFiles = Directory.EnumerateFiles(packageDirectory, fileEntry).Where(file => file.EndsWith(extension));
                        foreach (var file in matchingFiles)
                        {
                            // The set removes duplicates when several entries match the same file.
                            discovered.Add(file);
                        }
                    }
                    catch (Exception e)
                    {
                        Log.WriteLine(eLog.Error,
                            $"{errorLogMessage}error enumerating directory " +
                            $"{packageDirectory} for file pattern {fileEntry} - {e.Message}");
                    }
                    
                    continue;
                }
            
                // Otherwise, it should be a path entry to a file - check it and add it to the discovered set
                if (fileEntry.EndsWith(extension))
                {
                    var path = Path.Join(packageDirectory, fileEntry);

                    // Only add the file to the discovered set if it exists.
                    if (File.Exists(path))
                    {
                        discovered.Add(path);
                    }
                }
            }
            
            // Result order follows the HashSet and is not guaranteed to match the order of the
            // files list.
            return [..discovered];
        }
        
        return files;
    }
}
