/*
 * Routes every file-system operation through replaceable static delegate hooks, so a host can
 * substitute its own storage by assigning the on* fields. Each public wrapper only invokes its
 * hook, so until SetDefaultFileFunctions runs or the host assigns a handler, the hook is null and
 * calling the wrapper throws NullReferenceException. The defaults wrap System.IO. Most catch any
 * exception, print it to the console and return false or null, while the FileStream factories and
 * the separator fixer let exceptions through. PathCombine and DirectoryCopy call back through the
 * hooks, so a replaced handler also changes what they do.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace SolbeTec.ResourcesNOV23
{
    /// <summary>
    /// Handlers are plain static fields, so every caller in the process shares whichever handler
    /// was assigned last, and each one can be replaced on its own after the defaults are installed.
    /// </summary>
    public static class FileIO
    {
        //// FILE-SYSTEM HANDLERS

        // Check if file exists
        public static Func<string, bool> onFileExists;

        // Check if folder exists
        public static Func<string, bool> onFolderExists;

        // Read text file
        public static Func<string, string> onReadTextFile;

        // Read all lines of a file as a string array
        public static Func<string, string[]> onReadAllLines;

        // Write text file
        public static Func<string, string, bool> onWriteTextFile;

        // Read data file
        public static Func<string, byte[]> onReadDataFile;

        // Write data file
        public static Func<string, byte[], bool> onWriteDataFile;

        // Copy File
        public static Func<string, string, bool> onCopyFile;

        // Copy Folder
        public static Func<string, string, string, bool> onCopyFolder;

        // Move file
        public static Func<string, string, bool> onMoveFile;

        // Move folder
        public static Func<string, string, bool> onMoveFolder;

        // Delete file
        public static Func<string, bool> onDeleteFile;

        // Delete folder
        public static Func<string, bool> onDeleteFolder;

        // Create folder
        public static Func<string, bool> onCreateFolder;

        // Return safe path for current platform
        public static PlatformSafePathDelegate onPlatformSafePath;
        /// <summary>
        /// The default converts every backslash to a forward slash and throws on a null path.
        /// </summary>
        public delegate string PlatformSafePathDelegate(string _path);

        // Return the containing folder of the given path - Ie for 'C:/project/folder/file.txt', return 'C:/project/folder'
        public static FolderNameDelegate onFolderName;
        /// <summary>
        /// The default uses Path.GetDirectoryName, so a root path gives null, and a caught failure
        /// also gives null.
        /// </summary>
        public delegate string FolderNameDelegate(string _path);

        // Change an existing file's extension
        public static ChangeExtensionDelegate onChangeExtension;
        /// <summary>
        /// The default uses Path.ChangeExtension, where the new extension may be given with or
        /// without its dot and null removes the extension.
        /// </summary>
        public delegate string ChangeExtensionDelegate(string _path, string _extension);

        // Get the extension from a path
        public static GetExtensionDelegate onGetExtension;
        /// <summary>
        /// The default result includes the leading dot, for example ".txt" for "notes.txt", and is
        /// empty when the name has no extension.
        /// </summary>
        public delegate string GetExtensionDelegate(string _path);

        // Get the filename from a path
        public static GetFileNameDelegate onGetFileName;
        public delegate string GetFileNameDelegate(string _path);

        // Get a list of filenames in the given folder
        public static Func<string, List<string>> onGetFileNamesFromFolder;

        // Get a List of folder names in the given folder
        public static Func<string, List<string>> onGetFolderNamesFromFolder;

        // Request project save operation
        public static RequestProjectSaveDelegate onRequestProjectSave;
        /// <summary>
        /// The default handler does nothing and never invokes the completion callback, so a caller
        /// waiting on it gets no answer unless the host installs its own handler.
        /// </summary>
        public delegate void RequestProjectSaveDelegate(Action<bool> _onCompletion = null);

        // Create new FileStream Object
        public static Func<string, FileMode, FileStream> onNewFileStream;

        // Create new FileStream Object - Full signature
        public static Func<string, FileMode, FileAccess, FileShare, FileStream> onNewFileStreamFull;

        //// PUBLIC INTERFACE
        public static bool CheckFileExists(string _path) { return onFileExists(_path); }
        public static bool CheckFolderExists(string _path) { return onFolderExists(_path); }
        public static string ReadTextFile(string _path) { return onReadTextFile(_path); }
        public static string[] ReadAllLines(string _path) { return onReadAllLines(_path); }
        public static bool WriteTextFile(string _path, string _data) { return onWriteTextFile(_path, _data); }
        public static byte[] ReadDataFile(string _path) { return onReadDataFile(_path); }
        public static bool WriteDataFile(string _path, byte[] _data) { return onWriteDataFile(_path, _data); }
        public static bool CopyFile(string _from, string _to) { return onCopyFile(_from, _to); }
        /// <summary>
        /// The exclusion is compared exactly against FileInfo.Extension, so pass it with its dot
        /// and matching case, such as ".tmp"; null copies everything.
        /// </summary>
        public static bool CopyFolder(string _from, string _to, string _excludeExt = null) { return onCopyFolder(_from, _to, _excludeExt); }
        public static bool MoveFile(string _from, string _to) { return onMoveFile(_from, _to); }
        public static bool MoveFolder(string _from, string _to) { return onMoveFolder(_from, _to); }
        public static bool DeleteFile(string _path) { return onDeleteFile(_path); }
        public static bool DeleteFolder(string _path) { return onDeleteFolder(_path); }
        public static bool CreateFolder(string _path) { return onCreateFolder(_path); }
        public static string PlatformSafePath(string _path) { return onPlatformSafePath(_path); }
        public static string FolderName(string _path) { return onFolderName(_path); }
        public static string ChangeExtension(string _path, string _extension) { return onChangeExtension(_path, _extension); }
        public static string GetExtension(string _path) { return onGetExtension(_path); }
        public static string GetFileName(string _path) { return onGetFileName(_path); }
        public static List<string> GetFileNamesFromFolder(string _path) { return onGetFileNamesFromFolder(_path); }
        public static List<string> GetFolderNamesFromFolder(string _path) { return onGetFolderNamesFromFolder(_path); }
        public static void RequestProjectSave(Action<bool> _onCompletion = null) { onRequestProjectSave(_onCompletion); }
        /// <summary>
        /// The default stream factories do not catch, so open failures reach the caller, which owns
        /// the returned stream and must dispose it.
        /// </summary>
        public static FileStream NewFileStream(string _filename, FileMode fileMode) { return onNewFileStream(_filename, fileMode); }
        /// <summary>
        /// The share mode defaults to Read, which lets others read the file while this stream is
        /// open.
        /// </summary>
        public static FileStream NewFileStream(string _filename, FileMode fileMode, FileAccess fileAccess, FileShare fileShare = FileShare.Read) { return onNewFileStreamFull(_filename, fileMode, fileAccess, fileShare); }

        /// <summary>
        /// Joins the non-blank components with '/', dropping null, empty and whitespace-only ones,
        /// then trims trailing slashes and spaces and passes the result through the
        /// PlatformSafePath hook. Example: ("C:\proj", "", "sub", "a.txt") builds
        /// "C:\proj/sub/a.txt/", which trims to "C:\proj/sub/a.txt", and the default hook turns
        /// that into "C:/proj/sub/a.txt". Separators already inside a component are kept, so "a/"
        /// and "b" give "a//b", and all-blank input yields an empty string.
        /// </summary>
        public static string PathCombine(params string[] _components)
        {
            string result = "";
            
            foreach(string component in _components)
            {
                if (false == String.IsNullOrWhiteSpace(component))
                {
                    result += component + "/";
                }
            }
            
            return PlatformSafePath(result.TrimEnd('/', ' '));
        }

        public static string ResourceReferencePath(string _path)
        {
            // Converts backslashes itself rather than going through the PlatformSafePath hook, and
            // a null path returns null.
            return _path?.Replace('\\', '/');
        }

        //// FILE SYSTEM FUNCTIONS
        //###########################################################################################
        public static void SetDefaultFileFunctions()
        {
            // Installs a System.IO implementation for every hook and overwrites any handler
            // assigned earlier, so a host that wants its own handlers must assign them after this
            // call.
            onFileExists = (string _path) =>
            {
                try
                {
                    return File.Exists(_path);
                }
                catch (Exception _e)
                {
                    Console.WriteLine(_e);
                    return false;
                }
            };

            onFolderExists = (string _path) =>
            {
                try
                {
                    return Directory.Exists(_path);
                }
                catch (Exception _e)
                {
                    Console.WriteLine(_e);
                    return false;
                }
            };

            onReadTextFile = (string _path) =>
            {
                try
                {
                    // FileShare.Read lets others keep reading the file while it is open here. A
                    // null result signals failure, which is distinct from an empty file, since
                    // that gives "".
                    using (FileStream _stream = new FileStream(_path, FileMode.Open, FileAccess.Read, FileShare.Read))
                    using (StreamReader _sr = new StreamReader(_stream))
                    {
                        string _result = _sr.ReadToEnd();
                        return _result;
                    }
                }
                catch (Exception _e)
                {
                    Console.WriteLine(_e);
                    return null;
                }
            };

            onReadAllLines = (string _path) =>
            {
                try
                {
                    // A failure yields null, not an empty array.
                    string[] _result = File.ReadAllLines(_path);
                    return _result;
                }
                catch (Exception _e)
                {
                    Console.WriteLine(_e);
                    return null;
                }
            };

            onWriteTextFile = (string _path, string _data) =>
            {
                try
                {
                    // Creates the file or replaces its whole content; a missing parent folder
                    // fails and returns false.
                    File.WriteAllText(_path, _data);
                }
                catch (Exception _e)
                {
                    Console.WriteLine(_e);
                    return false;
                }

                return true;
            };

            onReadDataFile = (string _path) =>
            {
                try
                {
                    return File.ReadAllBytes(_path);
                }
                catch (Exception _e)
                {
                    Console.WriteLine(_e);
                    return null;
                }
            };

            onWriteDataFile = (string _path, byte[] _data) =>
            {
                try
                {
                    File.WriteAllBytes(_path, _data);
                }
                catch (Exception _e)
                {
                    Console.WriteLine(_e);
                    return false;
                }
                return true;
            };

            onCopyFile = (string _from, string _to) =>
            {
                try
                {
                    // The true argument overwrites an existing destination instead of failing.
                    File.Copy(_from, _to, true);
                }
                catch (Exception _e)
                {
                    Console.WriteLine(_e);
                    return false;
                }
                return true;
            };

            onCopyFolder = (string _from, string _to, string _excludeExt) =>
            {
                try
                {
                    // DirectoryCopy stops at the first exception, so files copied before it stay
                    // in place when this returns false.
                    DirectoryCopy(_from, _to, _excludeExt);
                }
                catch(Exception _e)
                {
                    Console.WriteLine(_e);
                    return false;
                }

                return true;
            };

            onMoveFile = (string _from, string _to) =>
            {
                try
                {
                    // This form of File.Move fails when the destination already exists, and that
                    // failure shows up here as false.
                    File.Move(_from, _to);
                }
                catch (Exception _e)
                {
                    Console.WriteLine(_e);
                    return false;
                }
                return true;
            };

            onMoveFolder = (string _from, string _to) =>
            {
                try
                {
                    Directory.Move(_from, _to);
                }
                catch (Exception _e)
                {
                    Console.WriteLine(_e);
                    return false;
                }
                return true;
            };

            onDeleteFile = (string _path) =>
            {
                try
                {
                    File.Delete(_path);
                }
                catch (Exception _e)
                {
                    Console.WriteLine(_e);
                    return false;
                }
                return true;
            };

            onDeleteFolder = (string _path) =>
            {
                try
                {
                    // The delete is recursive, so the folder's contents go with it.
                    Directory.Delete(_path, true);
                }
                catch (Exception _e)
                {
                    Console.WriteLine(_e);
                    return false;
                }
                return true;
            };

            onCreateFolder = (string _path) =>
            {
                try
                {
                    // Creates any missing parent folders and succeeds when the folder already
                    // exists.
                    Directory.CreateDirectory(_path);
                }
                catch (Exception _e)
                {
                    Console.WriteLine(_e);
                    return false;
                }
                return true;
            };

            onPlatformSafePath = (string _path) =>
            {
                // There is no try/catch here, so a null path throws to the caller.
                return _path.Replace('\\', '/');
            };

            onFolderName = (string _path) =>
            {
                try
                {
                    string _result = Path.GetDirectoryName(_path);
                    return _result;
                }
                catch (Exception _e)
                {
                    Console.WriteLine(_e);
                    return null;
                }
            };

            onChangeExtension = (string _path, string _extension) =>
            {
                try
                {
                    return Path.ChangeExtension(_path, _extension);
                }
                catch (Exception _e)
                {
                    Console.WriteLine(_e);
                    return null;
                }
            };

            onGetExtension = (string _path) =>
            {
                try
                {
                    return Path.GetExtension(_path);
                }
                catch (Exception _e)
                {
                    Console.WriteLine(_e);
                    return null;
                }
            };

            onGetFileName = (string _path) =>
            {
                try
                {
                    string _result = Path.GetFileName(_path);
                    return _result;
                }
                catch (Exception _e)
                {
                    Console.WriteLine(_e);
                    return null;
                }
            };
            
            onGetFileNamesFromFolder = (string _path) =>
            {
                try
                {
                    // Exceptions from the helper, such as a missing folder, become a null result
                    // here.
                    return DefaultGetFileNamesFromFolder(_path);
                }
                catch (Exception _e)
                {
                    Console.WriteLine(_e);
                    return null;
                }
            };
            
            onGetFolderNamesFromFolder = (string _path) =>
            {
                try
                {
                    // As with the file listing, a helper exception becomes null rather than an
                    // empty list.
                    return DefaultGetFolderNamesFromFolder(_path);
                }
                catch (Exception _e)
                {
                    Console.WriteLine(_e);
                    return null;
                }
            };
            
            onRequestProjectSave = (Action<bool> _onComplete) =>
            {
            };

            onNewFileStream = (string _filename, FileMode _fileMode) =>
            {
                return new FileStream(_filename, _fileMode);
            };

            onNewFileStreamFull = (string _filename, FileMode _fileMode, FileAccess _fileAccess, FileShare _fileShare) =>
            {
                return new FileStream(_filename, _fileMode, _fileAccess, _fileShare);
            };
        }

        //// INTERNAL FUNCTIONS
        //###########################################################################################
        private static void DirectoryCopy(string sourceDirName, string destDirName, string _excludeExt = null)
        {
            // Get the subdirectories for the specified directory.
            DirectoryInfo _dir = new DirectoryInfo(sourceDirName);
            // Mirrors the source tree into the destination: it copies this folder's files first,
            // then copies each subfolder into a same-named child of the destination.
            DirectoryInfo[] dirs = _dir.GetDirectories();

            if (!_dir.Exists)
            {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);
            }

            // If the destination directory doesn't exist, create it
            if(false == CheckFolderExists(destDirName))
            {
                // Goes through the CreateFolder hook, which in the default also creates missing
                // parents of the destination.
                onCreateFolder(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = _dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string dest = Path.Combine(destDirName, file.Name);
                // The comparison is exact and case-sensitive, against an extension that includes
                // its dot: with ".meta", "a.meta" is skipped but "a.META" is copied.
                if ( (_excludeExt == null) || (file.Extension != _excludeExt) )
                {
                    file.CopyTo(dest, true);
                    // Stamps each copy with the current time, so copied files look newly modified
                    // instead of keeping the source's time.
                    File.SetLastWriteTime(dest, DateTime.Now);
                }
            }

            // Recursively copy subdirectories
            foreach (DirectoryInfo subdir in dirs)
            {
                string destSub = Path.Combine(destDirName, subdir.Name);
                // The same exclusion applies at every depth.
                DirectoryCopy(subdir.FullName, destSub, _excludeExt);
            }
        }
        /// <summary>
        /// Returns full paths rather than bare names, only for files directly in the folder, with
        /// no recursion. A missing folder throws, which the default hook turns into null.
        /// </summary>
        public static List<string> DefaultGetFileNamesFromFolder(string _path)
        {
            List<string> output = new List<string>();

            // Get the files in the specified directory.
            DirectoryInfo _dir = new DirectoryInfo(_path);
            FileInfo[] files = _dir.GetFiles();
            foreach(FileInfo file in files)
            {
                output.Add(file.FullName);
            }
            return output;
        }

        /// <summary>
        /// Returns the full paths of the immediate subfolders only, and a missing folder throws in
        /// the same way.
        /// </summary>
        public static List<string> DefaultGetFolderNamesFromFolder(string _path)
        {
            List<string> output = new List<string>();

            // Get the subdirectories for the specified directory.
            DirectoryInfo _dir = new DirectoryInfo(_path);
            DirectoryInfo[] dirs = _dir.GetDirectories();
            foreach (DirectoryInfo dir in dirs)
            {
                output.Add(dir.FullName);
            }
            return output;
        }
    }
}
