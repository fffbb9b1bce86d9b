/*
 * Routes every file and path operation through a public static delegate, so a host can swap in its
 * own implementation; each wrapper method simply invokes its delegate. SetDefaultFileFunctions
 * installs defaults built on System.IO. Until it runs or a host assigns the fields, the delegates
 * are null and any wrapper call throws a NullReferenceException. Most defaults catch exceptions,
 * write them to the console and report failure as false or null, so callers test return values
 * instead of catching. PathCombine and the recursive DirectoryCopy are built on top of these
 * delegates.
 */
using System.Collections.Generic;
using System.IO;

namespace SolbeTec.ResourcesJUN23
{
    public static class FileIO
    {
        /// <summary>
        /// Each hook can be replaced on its own after SetDefaultFileFunctions. The wrapper of the
        /// same name below reads the field at call time, so a reassignment takes effect on the next
        /// call.
        /// </summary>
        public static System.Func<string, bool> onFileExists;
        public static System.Func<string, bool> onFolderExists;
        public static System.Func<string, string> onReadTextFile;
        public static System.Func<string, string[]> onReadAllLines;
        public static System.Func<string, string, bool> onWriteTextFile;
        public static System.Func<string, byte[]> onReadDataFile;
        public static System.Func<string, byte[], bool> onWriteDataFile;
        public static System.Func<string, string, bool> onCopyFile;
        public static System.Func<string, string, string, bool> onCopyFolder; //third one is excluding extension
        public static System.Func<string, string, bool> onMoveFile;
        public static System.Func<string, string, bool> onMoveFolder;
        public static System.Func<string, bool> onDeleteFile;
        public static System.Func<string, bool> onDeleteFolder;
        public static System.Func<string, bool> onCreateFolder;
        /// <summary>
        /// The path helpers use named delegate types declared at the end of the class rather than
        /// Func, but they are invoked the same way.
        /// </summary>
        public static PlatformSafePathDelegate onPlatformSafePath;
        public static FolderNameDelegate onFolderName;
        public static ChangeExtensionDelegate onChangeExtension;
        public static GetExtensionDelegate onGetExtension;
        public static GetFileNameDelegate onGetFileName;
        public static System.Func<string, List<string>> onGetFileNamesFromFolder;
        public static System.Func<string, List<string>> onGetFolderNamesFromFolder;
        /// <summary>
        /// The default for this hook is empty and never calls the completion callback. Code waiting
        /// on that callback only goes on when a host supplies its own implementation.
        /// </summary>
        public static RequestProjectSaveDelegate onRequestProjectSave;

        /// <summary>
        /// The stream factory defaults have no try/catch, so open failures propagate as exceptions.
        /// The caller owns the returned FileStream and must dispose it.
        /// </summary>
        public static System.Func<string, System.IO.FileMode, System.IO.FileStream> onNewFileStream;
        public static System.Func<string, FileMode, FileAccess, FileShare, FileStream> onNewFileStreamFull; //filemode, fileaccess, fileshare

        public static bool CheckFileExists(string _path) { return onFileExists.Invoke(_path); }
        public static bool CheckFolderExists(string _path) { return onFolderExists.Invoke(_path); }
        public static string ReadTextFile(string _path) { return onReadTextFile.Invoke(_path); }
        public static string[] ReadAllLines(string _path) { return onReadAllLines.Invoke(_path); }
        public static bool WriteTextFile(string _path, string _data) { return onWriteTextFile.Invoke(_path, _data); }
        public static byte[] ReadDataFile(string _path) { return onReadDataFile.Invoke(_path); }
        public static bool WriteDataFile(string _path, byte[] _data) { return onWriteDataFile.Invoke(_path, _data); }
        public static bool CopyFile(string _from, string _to) { return onCopyFile.Invoke(_from, _to); }
        /// <summary>
        /// A null _excludeExt, the default, copies every file. Otherwise it is matched against each
        /// file's extension at every folder depth.
        /// </summary>
        public static bool CopyFolder(string _from, string _to, string _excludeExt = null) { return onCopyFolder.Invoke(_from, _to, _excludeExt); }
        public static bool MoveFile(string _from, string _to) { return onMoveFile.Invoke(_from, _to); }
        public static bool MoveFolder(string _from, string _to) { return onMoveFolder.Invoke(_from, _to); }
        public static bool DeleteFile(string _path) { return onDeleteFile.Invoke(_path); }
        public static bool DeleteFolder(string _path) { return onDeleteFolder.Invoke(_path); }
        public static bool CreateFolder(string _path) { return onCreateFolder.Invoke(_path); }
        public static string PlatformSafePath(string _path) { return onPlatformSafePath.Invoke(_path); }
        public static string FolderName(string _path) { return onFolderName.Invoke(_path); }
        public static string ChangeExtension(string _path, string _extension) { return onChangeExtension.Invoke(_path, _extension); }
        public static string GetExtension(string _path) { return onGetExtension.Invoke(_path); }
        public static string GetFileName(string _path) { return onGetFileName.Invoke(_path); }
        public static List<string> GetFileNamesFromFolder(string _path) { return onGetFileNamesFromFolder.Invoke(_path); }
        public static List<string> GetFolderNamesFromFolder(string _path) { return onGetFolderNamesFromFolder.Invoke(_path); }
        /// <summary>
        /// _onCompletion is passed straight to the hook; whether and when it runs depends entirely
        /// on the installed hook.
        /// </summary>
        public static void RequestProjectSave(System.Action<bool> _onCompletion = null) { onRequestProjectSave.Invoke(_onCompletion); }

        public static System.IO.FileStream NewFileStream(string _filename, FileMode fileMode) { return onNewFileStream.Invoke(_filename, fileMode); }
        /// <summary>
        /// Unless told otherwise, other handles may read the file while this stream is open,
        /// because fileShare defaults to FileShare.Read.
        /// </summary>
        public static System.IO.FileStream NewFileStream(string _filename, FileMode fileMode, FileAccess fileAccess, FileShare fileShare = FileShare.Read) { return onNewFileStreamFull.Invoke(_filename, fileMode, fileAccess, fileShare); }


        /// <summary>
        /// Joins the non-blank components with '/', drops the trailing separator and spaces, and
        /// normalises the result through the PlatformSafePath hook. With the defaults, the
        /// components a\b, a single space and c build "a\b/c/", which trims to "a\b/c" and returns
        /// "a/b/c". Separators already inside a component are kept, so "a/" and "b" give "a//b". If
        /// every component is null or whitespace, the empty string reaches PlatformSafePath.
        /// </summary>
        public static string PathCombine(params string[] _components)
        {
            string output = "";
            foreach (string component in _components)
            {
                if(!string.IsNullOrWhiteSpace(component))
                {
                    output += component + "/";
                }
            }

            return PlatformSafePath(output.TrimEnd(new char[] { '/', ' ' }));
        }

        /// <summary>
        /// Converts backslashes to forward slashes directly, bypassing the PlatformSafePath hook,
        /// so the result doesn't change when a host replaces that hook. A null path yields null.
        /// </summary>
        public static string ResourceReferencePath(string _path)
        {
            return _path?.Replace('\\', '/');
        }

        /// <summary>
        /// Overwrites every hook with the System.IO implementation, replacing any hook a host has
        /// set. A host that wants custom behaviour must assign its hooks after this call.
        /// </summary>
        public static void SetDefaultFileFunctions()
        {
            // Exceptions such as a malformed path are logged to the console and turned into false.
            // The hooks below follow the same pattern, returning false or null.
            onFileExists = delegate (string _path)
            {
                try
                {
                    return File.Exists(_path);
                }
                catch (System.Exception e)
                {
                    System.Console.WriteLine(e);
                    return false;
                }
            };
            onFolderExists = delegate (string _path)
            {
                try
                {
                    return Directory.Exists(_path);
                }
                catch (System.Exception e)
                {
                    System.Console.WriteLine(e);
                    return false;
                }
            };
            onReadTextFile = delegate (string _path)
            {
                try
                {
                    string text;
                    // FileShare.Read lets other readers open the file while this read is in
                    // progress. The StreamReader detects the encoding from a byte order mark and
                    // otherwise reads UTF-8.
                    using (FileStream fs = new FileStream(_path, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        using (StreamReader sr = new StreamReader(fs))
                        {
                            text = sr.ReadToEnd();
                        }
                    }
                    return text;
                }
                catch (System.Exception e)
                {
                    System.Console.WriteLine(e);
                    // Null, not an empty string, signals a failed read, so an empty file and a
                    // missing one can be told apart.
                    return null;
                }
            };
            onReadAllLines = delegate (string _path)
            {
                try
                {
                    return File.ReadAllLines(_path);
                }
                catch (System.Exception e)
                {
                    System.Console.WriteLine(e);
                    return null;
                }
            };
            onWriteTextFile = delegate (string _path, string _data)
            {
                try
                {
                    // Creates the file or replaces all of its content. A missing parent folder
                    // makes this fail and the hook return false.
                    File.WriteAllText(_path, _data);
                }
                catch (System.Exception e)
                {
                    System.Console.WriteLine(e);
                    return false;
                }
                return true;
            };
            onReadDataFile = delegate (string _path)
            {
                try
                {
                    return File.ReadAllBytes(_path);
                }
                catch (System.Exception e)
                {
                    System.Console.WriteLine(e);
                    return null;
                }
            };
            onWriteDataFile = delegate (string _path, byte[] _data)
            {
                try
                {
                    File.WriteAllBytes(_path, _data);
                }
                catch (System.Exception e)
                {
                    System.Console.WriteLine(e);
                    return false;
                }
                return true;
            };
            onCopyFile = delegate (string _from, string _to)
            {
                try
                {
                    // The true argument overwrites an existing destination file instead of
                    // failing.
                    File.Copy(_from, _to, true);
                }
                catch (System.Exception e)
                {
                    System.Console.WriteLine(e);
                    return false;
                }
                return true;
            };
            onCopyFolder = delegate (string _from, string _to, string _excludeExt)
            {
                try
                {
                    // Any exception thrown partway through the recursive copy stops it. Files
                    // already copied stay in the destination while the hook reports false.
                    DirectoryCopy(_from, _to, _excludeExt);
                }
                catch (System.Exception e)
                {
                    System.Console.WriteLine(e);
                    return false;
                }
                return true;
            };
            onMoveFile = delegate (string _from, string _to)
            {
                try
                {
                    // File.Move without an overwrite flag throws when the destination already
                    // exists, which this hook reports as false.
                    File.Move(_from, _to);
                }
                catch (System.Exception e)
                {
                    System.Console.WriteLine(e);
                    return false;
                }
                return true;
            };
            onMoveFolder = delegate (string _from, string _to)
            {
                try
                {
                    Directory.Move(_from, _to);
                }
                catch (System.Exception e)
                {
                    System.Console.WriteLine(e);
                    return false;
                }
                return true;
            };
            onDeleteFile = delegate (string _path)
            {
                try
                {
                    File.Delete(_path);
                }
                catch (System.Exception e)
                {
                    System.Console.WriteLine(e);
                    return false;
                }
                return true;
            };
            onDeleteFolder = delegate (string _path)
            {
                try
                {
                    // The true argument deletes the folder together with all of its files and
                    // subfolders.
                    Directory.Delete(_path, true);
                }
                catch (System.Exception e)
                {
                    System.Console.WriteLine(e);
                    return false;
                }
                return true;
            };
            onCreateFolder = delegate (string _path)
            {
                try
                {
                    // CreateDirectory also creates missing parent folders, and it succeeds without
                    // error when the folder already exists.
                    Directory.CreateDirectory(_path);
                }
                catch (System.Exception e)
                {
                    System.Console.WriteLine(e);
                    return false;
                }
                return true;
            };
            onPlatformSafePath = delegate (string _path)
            {
                // Unlike the hooks above there is no try/catch, so a null path raises a
                // NullReferenceException to the caller.
                return _path.Replace('\\', '/');
            };
            onFolderName = delegate (string _path)
            {
                try
                {
                    // Returns the path without its last segment. A root path yields null from
                    // Path.GetDirectoryName itself, not only from the catch.
                    return Path.GetDirectoryName(_path);
                }
                catch (System.Exception e)
                {
                    System.Console.WriteLine(e);
                    return null;
                }
            };
            onChangeExtension = delegate (string _path, string _extension)
            {
                try
                {
                    // For example "dir/a.txt" with ".json" gives dir/a.json, and a null extension
                    // removes the extension altogether.
                    return Path.ChangeExtension(_path, _extension);
                }
                catch (System.Exception e)
                {
                    System.Console.WriteLine(e);
                    return null;
                }
            };
            onGetExtension = delegate (string _path)
            {
                try
                {
                    return Path.GetExtension(_path);
                }
                catch (System.Exception e)
                {
                    System.Console.WriteLine(e);
                    return null;
                }
            };
            onGetFileName = delegate (string _path)
            {
                try
                {
                    return Path.GetFileName(_path);
                }
                catch (System.Exception e)
                {
                    System.Console.WriteLine(e);
                    return null;
                }
            };
            onGetFileNamesFromFolder = delegate (string _path)
            {
                try
                {
                    // A missing or unreadable folder makes the helper throw, which becomes a null
                    // list here rather than an empty one.
                    return DefaultGetFileNamesFromFolder(_path);
                }
                catch (System.Exception e)
                {
                    System.Console.WriteLine(e);
                    return null;
                }
            };
            onGetFolderNamesFromFolder = delegate (string _path)
            {
                try
                {
                    return DefaultGetFolderNamesFromFolder(_path);
                }
                catch (System.Exception e)
                {
                    System.Console.WriteLine(e);
                    return null;
                }
            };
            onRequestProjectSave = delegate (System.Action<bool> _onComplete)
            { };
            onNewFileStream = delegate (string _filename, FileMode _fileMode)
            { return new FileStream(_filename, _fileMode); };
            onNewFileStreamFull = delegate (string _filename, FileMode _fileMode, FileAccess _fileAccess, FileShare _fileShare)
            { return new FileStream(_filename, _fileMode, _fileAccess, _fileShare); };
        }

        /// <summary>
        /// Copies a folder tree depth-first. The destination is created through the onFolderExists
        /// and onCreateFolder hooks, while files and subfolders are read and copied directly with
        /// DirectoryInfo and FileInfo. Existing destination files are overwritten, each copied file
        /// gets the current time as its last-write time, and the same exclusion is passed down to
        /// every subfolder. Exceptions are not caught here; they surface through the onCopyFolder
        /// hook.
        /// </summary>
        private static void DirectoryCopy(string sourceDirName, string destDirName, string _excludeExt = null)
        {
            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            DirectoryInfo[] dirs = dir.GetDirectories();

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            // If the destination directory doesn't exist, create it.
            if (!onFolderExists(destDirName))
            {
                // The hook's result is ignored. If the folder still can't be created, any later
                // CopyTo into it throws.
                onCreateFolder(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string temppath = Path.Combine(destDirName, file.Name);
                // The comparison is an exact, case-sensitive string match that includes the dot.
                // With _excludeExt ".tmp", a.tmp is skipped but a.TMP and a.tmp2 are copied.
                if (_excludeExt == null || file.Extension != _excludeExt)
                {
                    // overwrite the file even if it exists.
                    file.CopyTo(temppath, true);
                    // Stamps the copy with the current time, so copies look newly modified rather
                    // than carrying over the source's timestamp.
                    File.SetLastWriteTime(temppath, System.DateTime.Now);
                }
            }

            // foreach sub-resource, do the same thing. ie, recursive copy.
            foreach (DirectoryInfo subdir in dirs)
            {
                string temppath = Path.Combine(destDirName, subdir.Name);
                DirectoryCopy(subdir.FullName, temppath, _excludeExt);
            }
        }

        /// <summary>
        /// Lists only the files directly inside _path, not those in subfolders, as full paths in
        /// the order the file system returns them. A missing folder throws
        /// DirectoryNotFoundException.
        /// </summary>
        public static List<string> DefaultGetFileNamesFromFolder(string _path)
        {
            List<string> result = new List<string>();
            DirectoryInfo filePath = new DirectoryInfo(_path);

            FileInfo[] files = filePath.GetFiles();
            foreach (FileInfo file in files)
            {
                result.Add(file.FullName);
            }

            return result;
        }

        /// <summary>
        /// Works like the file listing, but for the immediate subfolders.
        /// </summary>
        public static List<string> DefaultGetFolderNamesFromFolder(string _path)
        {
            List<string> result = new List<string>();
            DirectoryInfo filePath = new DirectoryInfo(_path);

            DirectoryInfo[] paths = filePath.GetDirectories();
            foreach (DirectoryInfo folder in paths)
            {
                result.Add(folder.FullName);
            }

            return result;
        }

        public delegate void RequestProjectSaveDelegate(System.Action<bool> _onCompletion = null);
        public delegate string FolderNameDelegate(string _path);
        public delegate string ChangeExtensionDelegate(string _path, string _extension);
        public delegate string GetExtensionDelegate(string _path);
        public delegate string GetFileNameDelegate(string _path);
        public delegate string PlatformSafePathDelegate(string _path);
    }
}
