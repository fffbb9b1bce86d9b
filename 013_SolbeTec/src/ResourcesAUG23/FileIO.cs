using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SolbeTec.ResourcesAUG23
{
	public static class FileIO
	{
		/// <summary>
		/// Function pointer to define what to do when a request is sent to check the file exists on the system.
		/// </summary>
		public static Func<string, bool> onFileExists;
		
		/// <summary>
		/// Function pointer to define what to do when a request is sent to check the folder exists on the system.
		/// </summary>
		public static Func<string, bool> onFolderExists;
		
		/// <summary>
		/// Function pointer to define what to do when a request is sent to read a file on the system.
		/// </summary>
		public static Func<string, string> onReadTextFile;
		
		/// <summary>
		/// Function pointer to define what to do when a request is sent to read all lines of a file on the system.
		/// </summary>
		public static Func<string, string[]> onReadAllLines;
		
		/// <summary>
		/// Function pointer to define what to do when a request is sent to write to a file on the system.
		/// </summary>
		public static Func<string, string, bool> onWriteTextFile;
		
		/// <summary>
		/// Function pointer to define what to do when a request is sent to read a file on the system.
		/// </summary>
		public static Func<string, byte[]> onReadDataFile;
		
		/// <summary>
		/// Function pointer to define what to do when a request is sent to write to a file on the system.
		/// </summary>
		public static Func<string, byte[], bool> onWriteDataFile;
		/// <summary>
		/// Function pointer to define what to do when a request is sent to copy a file on the system.
		/// Takes the same inputs as <see cref="File.Copy(string, string)"/>.
		/// </summary>
		public static Func<string, string, bool> onCopyFile;
		/// <summary>
		/// Function pointer to define what to do when a request is sent to copy a folder on the system.
		/// Takes the source folder, the destination folder and an optional file extension to exclude.
		/// </summary>
		public static Func<string, string, string, bool> onCopyFolder;
		
		/// <summary>
		/// Function pointer to define what to do when a request is sent to move a file on the system.
		/// Takes the same inputs as <see cref="File.Move(string, string)"/>.
		/// </summary>
		public static Func<string, string, bool> onMoveFile;
		/// <summary>
		/// Function pointer to define what to do when a request is sent to move a folder on the system.
		/// Takes the same inputs as <see cref="Directory.Move"/>.
		/// </summary>
		public static Func<string, string, bool> onMoveFolder;
		
		/// <summary>
		/// Function pointer to define what to do when a request is sent to delete a file on the system.
		/// Takes the same input as <see cref="File.Delete"/>.
		/// </summary>
		public static Func<string, bool> onDeleteFile;
		/// <summary>
		/// Function pointer to define what to do when a request is sent to delete a folder and its contents.
		/// </summary>
		public static Func<string, bool> onDeleteFolder;
		
		/// <summary>
		/// Function pointer that defines how to create a folder.
		/// </summary>
		public static Func<string, bool> onCreateFolder;
		
		/// <summary>
		/// Function pointer that defines how to sanitize paths for the specific platform, for example replacing '\\' with '/'.
		/// </summary>
		public static PlatformSafePathDelegate onPlatformSafePath;
		public delegate string PlatformSafePathDelegate(string _path);

		/// <summary>
		/// Function pointer that defines how to return the folder of the given path.
		/// </summary>
		public static FolderNameDelegate onFolderName;
		public delegate string FolderNameDelegate(string _path);

		/// <summary>
		/// Function pointer that defines how to change the extension of the given path.
		/// </summary>
		public static ChangeExtensionDelegate onChangeExtension;
		public delegate string ChangeExtensionDelegate(string _path, string _extension);
		
		/// <summary>
		/// Function pointer that defines how to get the extension of a file on the system.
		/// </summary>
		public static GetExtensionDelegate onGetExtension;
		public delegate string GetExtensionDelegate(string _path);

		
		/// <summary>
		/// Function pointer that defines how to get the actual name of a file on the system.
		/// </summary>
		public static GetFileNameDelegate onGetFileName;
		public delegate string GetFileNameDelegate(string _path);

		/// <summary>
		/// Function pointer that defines how to get a list of the files from a given folder path on the system.
		/// </summary>
		public static Func<string, List<string>> onGetFileNamesFromFolder;
		
		/// <summary>
		/// Function pointer that defines how to get a list of the folders from a given folder path on the system.
		/// </summary>
		public static Func<string, List<string>> onGetFolderNamesFromFolder;
		
		public static RequestProjectSaveDelegate onRequestProjectSave;
		public delegate void RequestProjectSaveDelegate(Action<bool> _onCompletion = null);

		/// <summary>
		/// Function pointer that defines how to create a file stream at the given path. Shares the same signature as
		/// <see cref="FileStream"/>
		/// </summary>
		public static Func<string, FileMode, FileStream> onNewFileStream;
		/// <summary>
		/// Function pointer that defines how to create a file stream at the given path. Shares the same signature as
		/// the fully defined <see cref="FileStream"/>
		/// </summary>
		public static Func<string, FileMode, FileAccess, FileShare, FileStream> onNewFileStreamFull;

		/// <summary>
		/// A cross-platform method for checking if a file exists at a given path on the filesystem. Returns true if so.
		/// </summary>
		public static bool CheckFileExists(string _path) => onFileExists(_path);
		
		/// <summary>
		/// A cross-platform method for checking if a directory exists at a given path on the filesystem. Returns true if so.
		/// </summary>
		public static bool CheckFolderExists(string _path) => onFolderExists(_path);
		
		/// <summary>
		/// A stream-based method for reading contents of a file on the file system as a string.
		/// If the file cannot be read, returns null.
		/// </summary>
		public static string ReadTextFile(string _path) => onReadTextFile(_path);
		
		/// <summary>
		/// Reads all lines of a file on the file system.
		/// If the file cannot be read, returns null.
		/// </summary>
		public static string[] ReadAllLines(string _path) => onReadAllLines(_path);
		
		/// <summary>
		/// Writes text to a file on the file system. 
		/// If the file cannot be written to, returns false.
		/// </summary>
		public static bool WriteTextFile(string _path, string _data) => onWriteTextFile(_path, _data);
		
		/// <summary>
		/// A stream-based method for reading contents of a file on the file system as a byte array.
		/// If the file cannot be read, returns null.
		/// </summary>
		public static byte[] ReadDataFile(string _path) => onReadDataFile(_path);
		
		/// <summary>
		/// Writes a byte array to a file on the file system. 
		/// If the file cannot be written to, returns false.
		/// </summary>
		public static bool WriteDataFile(string _path, byte[] _data) => onWriteDataFile(_path, _data);
		
		/// <summary>
		/// Cross-platform method for copying a file from one path to another. Returns true on success.
		/// </summary>
		public static bool CopyFile(string _from, string _to) => onCopyFile(_from, _to);
		
		/// <summary>
		/// Cross-platform method for copying a folder from one path to another. Returns true on success.
		/// </summary>
		public static bool CopyFolder(string _from, string _to, string _excludeExt = null) => onCopyFolder(_from, _to, _excludeExt); 
		
		/// <summary>
		/// Cross-platform method for moving a file from one path to another. Returns true on successful move.
		/// </summary>
		public static bool MoveFile(string _from, string _to) => onMoveFile(_from, _to);
		
		/// <summary>
		/// Cross-platform method for moving a folder from one path to another. Returns true on successful move.
		/// </summary>
		public static bool MoveFolder(string _from, string _to) => onMoveFolder(_from, _to);
		
		/// <summary>
		/// Cross-platform method for deleting a file. Returns true on successful deletion.
		/// </summary>
		public static bool DeleteFile(string _path) => onDeleteFile(_path);
		
		/// <summary>
		/// Cross-platform method for deleting a folder. Returns true on successful deletion.
		/// </summary>
		public static bool DeleteFolder(string _path) => onDeleteFolder(_path);
		
		/// <summary>
		/// Cross-platform method for creating a folder. Returns true on successful creation.
		/// </summary>
		public static bool CreateFolder(string _path) => onCreateFolder(_path);
		
		/// <summary>
		/// Sanitizes a given path for the platform, for example replacing any '\\' with '/'.
		/// </summary>
		public static string PlatformSafePath(string _path) => onPlatformSafePath(_path);
		
		/// <summary>
		/// Returns the folder of the given path.
		/// <example>
		/// For example, FolderName("c:/dir/subdir/file.ext") will return "c:/dir/subdir"
		/// </example>
		/// </summary>
		public static string FolderName(string _path) => onFolderName(_path);
		

		/// <summary>
		/// Changes the extension of the given path. A valid extension is one that begins with a period or an empty string,
		/// to indicate no extension.
		/// </summary>
		public static string ChangeExtension(string _path, string _extension) => onChangeExtension(_path, _extension);
		
		/// <summary>
		/// Returns the extension of the provided path.
		/// <example>
		/// For example, GetExtension("file.ext") will return ".ext"
		/// </example>
		/// </summary>
		public static string GetExtension(string _path) => onGetExtension(_path);
		
		/// <summary>
		/// Returns the filename of the provided path.
		/// <example>
		/// For example, GetFileName("c:/dir/subdir/file.ext") will return "file.ext"
		/// </example>
		/// </summary>
		public static string GetFileName(string _path) => onGetFileName(_path);
		
		/// <summary>
		/// Returns a List of strings containing all filenames directly in a given directory.
		/// </summary>
		public static List<string> GetFileNamesFromFolder(string _path) => onGetFileNamesFromFolder(_path);
		
		/// <summary>
		/// Returns a List of strings containing all folders directly in a given directory.
		/// </summary>
		public static List<string> GetFolderNamesFromFolder(string _path) => onGetFolderNamesFromFolder(_path);
		
		/// <summary>
		/// Requests that the project is saved, calling _onCompletion if the handler chooses to.
		/// </summary>
		public static void RequestProjectSave(Action<bool> _onCompletion = null) => onRequestProjectSave(_onCompletion);
		
		/// <summary>
		/// Function call to create a new <see cref="FileStream"/> at the given filename path and with the given <see cref="FileMode"/>
		/// </summary>
		public static FileStream NewFileStream(string _filename, System.IO.FileMode fileMode) => onNewFileStream(_filename, fileMode);

		/// <summary>
		/// Function call to create a new <see cref="FileStream"/> at the given filename path and with the given <see cref="FileMode"/> and <see cref="FileAccess"/>. An option for setting the <see cref="FileShare"/> property is there, but defaults to read, to match the typical json writing reading workflow.
		/// </summary>
		public static FileStream NewFileStream(string _filename, System.IO.FileMode fileMode, System.IO.FileAccess fileAccess, System.IO.FileShare fileShare = System.IO.FileShare.Read) => onNewFileStreamFull(_filename, fileMode, fileAccess, fileShare);
		
		/// <summary>
		/// Given a sequence of file paths, this will combine them into one path in the right order and sanitize them
		/// to be file-system safe on the specific platform being used.
		/// </summary>
		public static string PathCombine(params string[] _components)
		{
			string tempPath = "";
			foreach(var component in _components)
			{
				// Null, empty or whitespace components are skipped, so ("a", "", "b") gives "a/b".
				if (string.IsNullOrWhiteSpace(component))
					continue;
				
				tempPath += $"{component}/";
			}
			// Trailing separators and spaces are trimmed before platform conversion.
			return PlatformSafePath(tempPath.TrimEnd('/' , ' '));
		}
		
		/// <summary>
		/// Converts a path to the form used by resource references, with '\\' replaced by '/'.
		/// </summary>
		public static string ResourceReferencePath(string _path)
		{
			return _path?.Replace('\\', '/');
		}

		/// <summary>
		/// Sets a default set of file IO operations provided by the .net library.
		/// Exceptions are caught and written to the console.
		/// </summary>
		public static void SetDefaultFileFunctions()
		{
			// Every default operation catches its exceptions, logs them to the console and returns
			// false or null instead of throwing.
			onFileExists = _path =>
			{
				try
				{
					return File.Exists(_path);
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex);
					return false;
				}
			};
			onFolderExists = _path =>
			{
				try
				{
					return Directory.Exists(_path);
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex);
					return false;
				}
			};
			
			onReadTextFile = _path =>
			{
				try
				{
					using (FileStream file = new FileStream(_path, FileMode.Open, FileAccess.Read, FileShare.Read))
					{
						using (StreamReader stream = new StreamReader(file))
						{
							return stream.ReadToEnd();
						}
					}
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex);
					return null;
				}
			};
			
			onReadAllLines = _path =>
			{
				try
				{
					return File.ReadAllLines(_path);
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex);
					return null;
				}
			};
			
			onWriteTextFile = (_path, _data) =>
			{
				try
				{
					File.WriteAllText(_path, _data);
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex);
					return false;
				}
				return true;
			};
			
			onReadDataFile = _path =>
			{
				try
				{
					return File.ReadAllBytes(_path);
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex);
					return null;
				}
			};
			
			onWriteDataFile = (_path, _data) =>
			{
				try
				{
					File.WriteAllBytes(_path, _data);
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex);
					return false;
				}
				return true;
			};
			
			onCopyFile = (_from, _to) =>
			{
				try
				{
					// Overwrites an existing destination file.
					File.Copy(_from, _to, true);
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex);
					return false;
				}
				return true;
			};

            onCopyFolder = (_from, _to, _excludeExt) =>
            {
                try
                {
                    DirectoryCopy(_from, _to, _excludeExt);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    return false;
                }
                return true;
            };

            onMoveFile = (_from, _to) =>
			{
				try
				{
					// File.Move does not overwrite, so an existing destination makes this return
					// false.
					File.Move(_from, _to);
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex);
					return false;
				}
				return true;
			};
			
			onMoveFolder = (_from, _to) =>
			{
				try
				{
					Directory.Move(_from, _to);
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex);
					return false;
				}
				return true;
			};
			
			onDeleteFile = _path =>
			{
				try
				{
					File.Delete(_path);
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex);
					return false;
				}
				return true;
			};
			
			onDeleteFolder = _path =>
			{
				try
				{
					// Recursive delete removes all contents.
					Directory.Delete(_path, true);
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex);
					return false;
				}
				return true;
			};
			
			onCreateFolder = _path =>
			{
				try
				{
					Directory.CreateDirectory(_path);
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex);
					return false;
				}
				return true;
			};
			
			// Unlike the others, this throws on a null path.
			onPlatformSafePath = _path => { return _path.Replace('\\', '/'); };
			onFolderName = _path =>
			{
				try
				{
					return Path.GetDirectoryName(_path);
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex);
					return null;
				}
			};
			onChangeExtension = (_path, _extension) =>
			{
				try
				{
					return Path.ChangeExtension(_path, _extension);
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex);
					return null;
				}
			};
			onGetExtension = _path =>
			{
				try
				{
					return Path.GetExtension(_path);
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex);
					return null;
				}
			};
			onGetFileName = _path =>
			{
				try
				{
					return Path.GetFileName(_path);
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex);
					return null;
				}
			};
			onGetFileNamesFromFolder = _path =>
			{
				try
				{
					return DefaultGetFileNamesFromFolder(_path);
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex);
					return null;
				}
			};
			onGetFolderNamesFromFolder = _path =>
			{
				try
				{
					return DefaultGetFolderNamesFromFolder(_path);
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex);
					return null;
				}
			};
            // Default save handler does nothing and never calls the completion callback.
            onRequestProjectSave = _onComplete => { };
			onNewFileStream = (_filename, _fileMode) => { return new FileStream(_filename, _fileMode);};
			onNewFileStreamFull = (_filename, _fileMode, _fileAccess, _fileShare) => { return new FileStream(_filename, _fileMode, _fileAccess, _fileShare); };
        }
		
		private static void DirectoryCopy(string sourceDirName, string destDirName, string _excludeExt = null)
		{
			var dir = new DirectoryInfo(sourceDirName);
			// GetDirectories runs before the Exists check, so a missing source throws from here
			// first.
			var dirs = dir.GetDirectories();
			
			if (!dir.Exists)
			{
				throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);
			}
			if (!onFolderExists(destDirName))
			{
				// The creation result is not checked; a failure surfaces when files are copied.
				onCreateFolder(destDirName);
			}

			// Files
			foreach (FileInfo fileTo in dir.GetFiles())
			{
				string temppath = Path.Combine(destDirName, fileTo.Name);
				// Extension comparison is exact and case-sensitive, and needs the leading period,
				// as in ".yy".
				if (_excludeExt == null || fileTo.Extension != _excludeExt)
				{
					fileTo.CopyTo(temppath, true);
					// Copies get the current time as their write time rather than the source's.
					File.SetLastWriteTime(temppath, DateTime.Now);
				}
			}
			
			// Folders
			foreach (DirectoryInfo subdir in dirs)
			{
				string temppath = Path.Combine(destDirName, subdir.Name);
				// Recurses with the same exclusion, so the whole tree is copied.
				DirectoryCopy(subdir.FullName, temppath, _excludeExt);
			}
		}

		public static List<string> DefaultGetFileNamesFromFolder(string _path)
		{
			List<string> _return = new List<string>();

			var d = new DirectoryInfo(_path);

			foreach (var file in d.GetFiles())
			{
				// Full paths are returned, not bare file names.
				_return.Add(file.FullName);
			}

			return _return;
		}

		public static List<string> DefaultGetFolderNamesFromFolder(string _path)
		{
			List<string> _return = new List<string>();

			var d = new DirectoryInfo(_path);

			foreach(var folder in d.GetDirectories())
			{
				_return.Add(folder.FullName);
			}

			return _return;

		}
	}
}
