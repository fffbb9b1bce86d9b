/*
 * Routes every file and folder operation through replaceable static delegates, so the host can
 * swap in its own file system while callers always use the same static wrappers.
 * SetDefaultFileFunctions fills every hook with a System.IO version that catches exceptions,
 * prints them to the console and returns false or null instead of throwing. It must run, or the
 * host must assign the hooks, before any wrapper is called. PathCombine and the recursive folder
 * copy go through these hooks too, so host overrides change their behaviour.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SolbeTec.ResourcesLTS22
{
	public static class FileIO
	{
		/// <summary>
		/// Each on* field stays null until SetDefaultFileFunctions runs or the host assigns it, and
		/// the wrappers below invoke it with no null check, so an unassigned hook makes its wrapper
		/// throw NullReferenceException.
		/// </summary>
		public delegate bool          CheckFileExistsDelegate(string _path);
		public static CheckFileExistsDelegate   onFileExists;

		public delegate bool          CheckFolderExistsDelegate(string _path);
		public static CheckFolderExistsDelegate onFolderExists;

		public delegate string        ReadTextFileDelegate(string _path);
		public static ReadTextFileDelegate      onReadTextFile;

		public delegate bool          WriteTextFileDelegate(string _path, string _data);
		public static WriteTextFileDelegate     onWriteTextFile;

		public delegate byte[]        ReadDataFileDelegate(string _path);
		public static ReadDataFileDelegate      onReadDataFile;

		public delegate bool          WriteDataFileDelegate(string _path, byte[] _data);
		public static WriteDataFileDelegate     onWriteDataFile;

		public delegate bool          CopyFileDelegate(string _from, string _to);
		public static CopyFileDelegate          onCopyFile;
	
		public delegate bool          CopyFolderDelegate(string _from, string _to, string _excludeExt);
		public static CopyFolderDelegate        onCopyFolder;

		public delegate bool          MoveFileDelegate(string _from, string _to);
		public static MoveFileDelegate          onMoveFile;

		public delegate bool          MoveFolderDelegate(string _from, string _to);
		public static MoveFolderDelegate        onMoveFolder;

		public delegate bool          DeleteFileDelegate(string _path);
		public static DeleteFileDelegate        onDeleteFile;

		public delegate bool          DeleteFolderDelegate(string _path);
		public static DeleteFolderDelegate      onDeleteFolder;

		public delegate bool          CreateFolderDelegate(string _path);
		public static CreateFolderDelegate      onCreateFolder;

		public delegate string        PlatformSafePathDelegate(string _path);
		public static PlatformSafePathDelegate  onPlatformSafePath;

		public delegate string        FolderNameDelegate(string _path);
		public static FolderNameDelegate        onFolderName;

		public delegate string        ChangeExtensionDelegate(string _path, string _extension);
		public static ChangeExtensionDelegate   onChangeExtension;

		public delegate string        GetExtensionDelegate(string _path);
		public static GetExtensionDelegate      onGetExtension;

		public delegate string        GetFileNameDelegate(string _path);
		public static GetFileNameDelegate       onGetFileName;

		public delegate List<string>  GetFileNamesFromFolderDelegate(string _path);
		public delegate List<string>  GetFolderNamesFromFolderDelegate(string _path);

		public static GetFileNamesFromFolderDelegate onGetFileNamesFromFolder;
		public static GetFileNamesFromFolderDelegate onGetFolderNamesFromFolder;

		public delegate void          RequestProjectSaveDelegate();

		/// <summary>
		/// The default version does nothing; ProjectInfo.LoadProject calls it once a project has
		/// finished loading.
		/// </summary>
		public static RequestProjectSaveDelegate onRequestProjectSave;


		/// <summary>
		/// Every wrapper from here to RequestProjectSave only forwards its arguments to the
		/// matching hook and returns that hook's result unchanged.
		/// </summary>
		public static bool CheckFileExists(string _path)
		{
			return onFileExists(_path);
		}

		public static bool CheckFolderExists(string _path)
		{
			return onFolderExists(_path);
		}

		public static string ReadTextFile(string _path)
		{
			return onReadTextFile(_path);
		}

		public static bool WriteTextFile(string _path, string _data)
		{
			return onWriteTextFile(_path, _data);
		}

		public static byte[] ReadDataFile(string _path)
		{
			return onReadDataFile(_path);
		}

		public static bool WriteDataFile(string _path, byte[] _data)
		{
			return onWriteDataFile(_path, _data);
		}

		public static bool CopyFile(string _from, string _to)
		{
			return onCopyFile(_from, _to);
		}

		/// <summary>
		/// A null _excludeExt copies every file; otherwise it is compared against each file's
		/// extension by the copy routine.
		/// </summary>
		public static bool CopyFolder(string _from, string _to, string _excludeExt = null)
		{
			return onCopyFolder(_from, _to, _excludeExt);
		}

		public static bool MoveFile(string _from, string _to)
		{
			return onMoveFile(_from, _to);
		}

		public static bool MoveFolder(string _from, string _to)
		{
			return onMoveFolder(_from, _to);
		}

		public static bool DeleteFile(string _path)
		{
			return onDeleteFile(_path);
		}

		public static bool DeleteFolder(string _path)
		{
			return onDeleteFolder(_path);
		}

		public static bool CreateFolder(string _path)
		{
			return onCreateFolder(_path);
		}

		public static string PlatformSafePath(string _path)
		{
			return onPlatformSafePath(_path);
		}

		public static string FolderName(string _path)
		{
			return onFolderName(_path);
		}

		public static string ChangeExtension(string _path, string _extension)
		{
			return onChangeExtension(_path, _extension);
		}

		public static string GetExtension(string _path)
		{
			return onGetExtension(_path);
		}

		public static string GetFileName(string _path)
		{
			return onGetFileName(_path);
		}

		public static List<string> GetFileNamesFromFolder(string _path)
		{
			return onGetFileNamesFromFolder(_path);
		}

		public static List<string> GetFolderNamesFromFolder(string _path)
		{
			return onGetFolderNamesFromFolder(_path);
		}

		public static void RequestProjectSave()
		{
			onRequestProjectSave();
		}




		/// <summary>
		/// Joins the non-blank components with '/' and then normalises the result through the
		/// PlatformSafePath hook. With the default hooks, ("a\\b", "", "c") builds "a\\b/c/", trims
		/// it to "a\\b/c" and returns "a/b/c". If every component is blank, the result is
		/// PlatformSafePath("").
		/// </summary>
		public static string PathCombine(params string[] _components)
		{
			string path = "";
			foreach (string comp in _components)
			{
				if (!string.IsNullOrWhiteSpace(comp))
					path += $"{comp}/";
			}
			// Only the end of the string is trimmed, so a trailing slash or space left from the
			// last component goes, while spaces inside earlier components stay.
			return PlatformSafePath(path.TrimEnd('/', ' '));
		}

		/// <summary>
		/// Unlike PathCombine, this does not go through the hook, so it always uses forward slashes
		/// whatever the host installs. A null path gives null.
		/// </summary>
		public static string ResourceReferencePath(string _path)
		{
			return _path?.Replace('\\', '/');
		}

		/// <summary>
		/// Each default catches any exception, writes it to the console and reports failure as
		/// false or null, so callers learn only that an operation failed and not why.
		/// </summary>
		public static void SetDefaultFileFunctions()
		{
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
					// FileShare.Read lets other readers keep the file open while it is read. The
					// StreamReader disposes the stream together with itself.
					using (FileStream _stream = new FileStream(_path, FileMode.Open, FileAccess.Read, FileShare.Read))
					{
						using (StreamReader _reader = new StreamReader(_stream))
						{
							return _reader.ReadToEnd();
						}
					}
				}
				catch (Exception _e)
				{
					Console.WriteLine(_e);
					// A null return is the only failure signal; an empty file reads as "".
					return null;
				}
			};
			onWriteTextFile = (string _path, string _data) =>
			{
				try
				{
					// Creates the file, or replaces any existing content.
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
					// The third argument lets the copy overwrite an existing destination file
					// instead of failing.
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
					DirectoryCopy(_from, _to, _excludeExt);
				}
				catch (Exception _e)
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
					// The two-argument File.Move throws if the destination exists, so moving onto
					// an existing file returns false.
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
					// File.Delete does not throw for a missing file, so deleting a file that is
					// not there still returns true.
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
					// The true argument removes the folder together with all its contents.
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
					// CreateDirectory also creates missing parent folders and does not fail if the
					// folder already exists.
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
				// No try/catch here, so a null path throws NullReferenceException to the caller
				// instead of returning null.
				return _path.Replace('\\', '/');
			};
			onFolderName = (string _path) =>
			{
				try
				{
					// Path.GetDirectoryName returns null for a root path or for null input, so a
					// null result does not always mean an exception.
					return Path.GetDirectoryName(_path);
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
					// The result includes the leading dot, for example ".yy", and is empty when
					// the name has no extension.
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
					return Path.GetFileName(_path);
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
					// A missing folder makes GetFiles throw; the catch turns that into a null
					// result.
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
					return DefaultGetFolderNamesFromFolder(_path);
				}
				catch (Exception _e)
				{
					Console.WriteLine(_e);
					return null;
				}
			};
			onRequestProjectSave = () => { };
		}

		/// <summary>
		/// Copies a folder tree depth-first. It makes the destination folder through the hooks,
		/// copies the matching files with overwrite, then recurses into each subfolder with the
		/// same exclusion. Exceptions are not caught here; onCopyFolder turns them into false.
		/// </summary>
		private static void DirectoryCopy(string sourceDirName, string destDirName, string _excludeExt = null)
		{
			DirectoryInfo dir = new DirectoryInfo(sourceDirName);
			DirectoryInfo[] dirs = dir.GetDirectories();

			if (!dir.Exists)
			{
				throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);
			}


			// The hooks are used here, so a host file system decides whether the destination
			// already exists and how it gets created.
			if (!onFolderExists(destDirName))
			{ 
				onCreateFolder(destDirName);
			}

			FileInfo[] files = dir.GetFiles();

			foreach (FileInfo file in files)
			{
				string temppath = System.IO.Path.Combine(destDirName, file.Name);
				// FileInfo.Extension keeps the dot and the comparison is exact and case-sensitive,
				// so an _excludeExt of ".bak" skips "a.bak" but not "a.BAK" or "a.bak2".
				if (_excludeExt == null || file.Extension != _excludeExt)
				{
					file.CopyTo(temppath, true);

					// Sets the copy's last-write time to now, so copies count as newer than their
					// sources.
					File.SetLastWriteTime(temppath, DateTime.Now);
				}
			}

			foreach (DirectoryInfo subdir in dirs)
			{
				string temppath = System.IO.Path.Combine(destDirName, subdir.Name);
				// Each subfolder lands under the destination with the same name, so the whole tree
				// structure is reproduced.
				DirectoryCopy(subdir.FullName, temppath, _excludeExt);
			}
		}

		/// <summary>
		/// Lists only the folder's own files, not those in subfolders, as full paths. It throws for
		/// a missing folder; callers going through the hook get null instead.
		/// </summary>
		public static List<string> DefaultGetFileNamesFromFolder(string _path)
		{
			List<string> files = new List<string>();
			DirectoryInfo dir = new DirectoryInfo(_path);
			FileInfo[] fileInfos = dir.GetFiles();

			foreach (FileInfo fileInfo in fileInfos)
				files.Add(fileInfo.FullName);

			return files;
		}

		/// <summary>
		/// Same as above but for immediate subfolders; their full paths are returned in whatever
		/// order GetDirectories gives.
		/// </summary>
		public static List<string> DefaultGetFolderNamesFromFolder(string _path)
		{
			List<string> folders = new List<string>();
			DirectoryInfo dir = new DirectoryInfo(_path);
			DirectoryInfo[] dirInfos = dir.GetDirectories();

			foreach (DirectoryInfo dirInfo in dirInfos)
				folders.Add(dirInfo.FullName);

			return folders;
		}
	}
}
