/*
 * Routes file and path operations through replaceable static delegates, so a host can supply its
 * own storage while callers use one API. Each public method only invokes its matching on... field,
 * so nothing works until SetDefaultFileFunctions or the host has assigned the delegates; calling
 * an unset one throws NullReferenceException. The defaults wrap System.IO, catch exceptions, print
 * them to the console and report failure as false or null instead of throwing; the two FileStream
 * factories let errors through. PathCombine, WriteAllLines and DirectoryCopy call back into the
 * delegates, so replaced handlers change them too.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SolbeTec.Resources
{ 
	public static partial class FileIO
	{
		
		public delegate string PlatformSafePathDelegate(string _path);

		public delegate string FolderNameDelegate(string _path);

		public delegate string ChangeExtensionDelegate(string _path, string _extension);

		public delegate string GetExtensionDelegate(string _path);

		public delegate string GetFileNameDelegate(string _path);

		public delegate void RequestProjectSaveDelegate(Action<bool> _onCompletion = null);


		/// <summary>
		/// Each handler is read when its wrapper runs, so reassigning one affects every later call.
		/// </summary>
		public static Func<string, bool> onFileExists;
		public static Func<string, bool> onFolderExists;

		public static Func<string, string> onReadTextFile;
		public static Func<string, string[]> onReadAllLines;
		public static Func<string, string, bool> onWriteTextFile;
		public static Func<string, IEnumerable<string>, bool> onWriteAllLines;

		public static Func<string, byte[]> onReadDataFile;
		public static Func<string, byte[], bool> onWriteDataFile;

		public static Func<string, string, bool> onCopyFile;
		public static Func<string, string, string, bool> onCopyFolder; // copies contents of folder not including the folder

		public static Func<string, string, bool> onMoveFile;
		public static Func<string, string, bool> onMoveFolder;

		public static Func<string, bool> onDeleteFile;
		public static Func<string, bool> onDeleteFolder;

		public static Func<string, bool> onCreateFolder;

		public static PlatformSafePathDelegate onPlatformSafePath;
		public static FolderNameDelegate onFolderName;
		public static ChangeExtensionDelegate onChangeExtension;
		public static GetExtensionDelegate onGetExtension;
		public static GetFileNameDelegate onGetFileName;
		public static Func<string, List<string>> onGetFileNamesFromFolder;
		public static Func<string, List<string>> onGetFolderNamesFromFolder;

		public static RequestProjectSaveDelegate onRequestProjectSave; 
		
		public static Func<string, FileMode, FileStream> onNewFileStream;
		public static Func<string, FileMode, FileAccess, FileShare, FileStream> onNewFileStreamFull;


		public static bool CheckFileExists(this string _path)
		{
			return onFileExists(_path);
		}

		public static bool CheckFolderExists(this string _path)
		{
			return onFolderExists(_path);
		}

		public static string ReadTextFile(string _path)
		{
			return onReadTextFile(_path);
		}

		public static string[] ReadAllLines(string _path)
		{
			return onReadAllLines(_path);
		}

		public static bool WriteTextFile(string _path, string _data)
		{
			return onWriteTextFile(_path, _data);
		}

		public static byte[] ReadDataFile(string _path)
		{
			return onReadDataFile(_path);
		}

		/// <summary>WriteDataFile, creating the file's folder first when _createFolder.</summary>
		public static bool WriteDataFile(string _path, byte[] _data, bool _createFolder)
		{
			// The folder result is not checked; only the write decides the return value.
			if (_createFolder)
				CreateFolder(FolderName(_path));
			return WriteDataFile(_path, _data);
		}

		public static bool WriteDataFile(string _path, byte[] _data)
		{
			return onWriteDataFile(_path, _data);
		}

		public static bool CopyFile(string _from, string _to)
		{
			return onCopyFile(_from, _to);
		}

		/// <summary>Writes the lines to the file (replacing it), one a line.</summary>
		public static bool WriteAllLines(string _path, IEnumerable<string> _lines) => onWriteAllLines(_path, _lines);

		/// <summary>
		/// With the default handler, _excludeExt is matched against the whole extension including
		/// its dot, e.g. ".yyp"; null copies every file.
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

		public static bool DeleteFile(this string _path)
		{
			return onDeleteFile(_path);
		}

		public static bool DeleteFolder(this string _path)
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

		public static string FolderName(this string _path)
		{
			return onFolderName(_path);
		}

		public static string ChangeExtension(string _path, string _extension)
		{
			return onChangeExtension(_path, _extension);
		}

		public static string GetExtension(this string _path)
		{
			return onGetExtension(_path);
		}

		public static string GetFileName(this string _path)
		{
			return onGetFileName(_path);
		}

		public static List<string> GetFileNamesFromFolder(this string _path)
		{
			return onGetFileNamesFromFolder(_path);
		}

		public static List<string> GetFolderNamesFromFolder(this string _path)
		{
			return onGetFolderNamesFromFolder(_path);
		}

		public static void RequestProjectSave(Action<bool> _onCompletion = null)
		{
			onRequestProjectSave(_onCompletion);
		}

		public static FileStream NewFileStream(string _filename, FileMode fileMode)
		{
			return onNewFileStream(_filename, fileMode);
		}

		public static FileStream NewFileStream(string _filename, FileMode fileMode, FileAccess fileAccess, FileShare fileShare = FileShare.Read)
		{
			return onNewFileStreamFull(_filename, fileMode, fileAccess, fileShare);
		}

		/// <summary>
		/// Joins the non-blank parts with '/' and normalises through PlatformSafePath, e.g.
		/// ("a\\b", " ", "c") gives "a\\b/c/", trimmed to "a\\b/c", which the default handler turns
		/// into "a/b/c".
		/// </summary>
		public static string PathCombine(params string[] _components)
		{
			string combined = "";
			foreach (string component in _components)
			{
				// Blank parts are dropped, so no empty segment or "//" appears.
				if(string.IsNullOrWhiteSpace(component))
				{
					continue;
				}

				combined += component + '/';
			}
			// Removes the trailing '/' added after the last part, along with any trailing spaces;
			// no parts gives "".
			return PlatformSafePath(combined.TrimEnd('/', ' '));
		}

		public static string ResourceReferencePath(string _path)
		{
			// Only swaps backslashes for '/'; a null path returns null.
			return _path?.Replace('\\','/');
		}

		/// <summary>
		/// Overwrites every handler except onRequestProjectSave with System.IO defaults, so it must
		/// run before a host installs its own replacements, not after.
		/// </summary>
		public static void SetDefaultFileFunctions()
		{
			onFileExists = (_path) =>
			{
				try { return File.Exists(_path); } catch (Exception e) { Console.WriteLine(e); return false; }
			};

			onFolderExists = (_path) =>
			{
				try { return Directory.Exists(_path); } catch (Exception e) { Console.WriteLine(e); return false; }
			};

			onReadTextFile = (_path) =>
			{
				try
				{
					// Opens read-only while letting others read too; a missing or write-locked
					// file makes the handler return null.
					using (FileStream fs = new FileStream(_path, FileMode.Open, FileAccess.Read, FileShare.Read))
					using (StreamReader sr = new StreamReader(fs))
					{
						return sr.ReadToEnd();
					}
				}
				catch (Exception e)
				{
					Console.WriteLine(e); return null;
				}
			};

			onReadAllLines = (_path) =>
			{
				try { return File.ReadAllLines(_path); } catch (Exception e) { Console.WriteLine(e); return null; }
			};

			// Joins the lines with the platform newline and adds one at the end, e.g. ["a","b"]
			// becomes "a\nb\n" on Unix; it calls whatever onWriteTextFile holds at that moment.
			onWriteAllLines = (_path, _lines) => onWriteTextFile(_path, string.Join(Environment.NewLine, _lines) + Environment.NewLine);

			onWriteTextFile = (_path, _data) =>
			{
				try { File.WriteAllText(_path, _data); } catch (Exception e) { Console.WriteLine(e); return false; }


				return true;
			};

			onReadDataFile = (_path) =>
			{
				try { return File.ReadAllBytes(_path); } catch (Exception e) { Console.WriteLine(e); return null; }
			};

			onWriteDataFile = (_path, _data) =>
			{
				try { File.WriteAllBytes(_path, _data); } catch (Exception e) { Console.WriteLine(e); return false; }
				return true;
			};

			onCopyFile = (_from, _to) =>
			{
				// The true argument replaces an existing destination instead of failing.
				try { File.Copy(_from, _to, true); } catch (Exception e) { Console.WriteLine(e); return false; }
				return true;
			};

			onCopyFolder = (_from, _to, _filterExt) =>
				  {
					  // Any exception from DirectoryCopy, including its missing-source one,
					  // becomes false here.
					  try { DirectoryCopy(_from, _to, _filterExt); } catch (Exception e) { Console.WriteLine(e); return false; }
					  return true;
				  };

			onMoveFile = (_from, _to) =>
			{
				// File.Move throws when the destination exists, which this turns into false.
				try { File.Move(_from, _to); } catch (Exception e) { Console.WriteLine(e); return false; }
				return true;
			};

			onMoveFolder = (_from, _to) =>
			{
				try { Directory.Move(_from, _to); } catch (Exception e) { Console.WriteLine(e); return false; }
				return true;
			};

			onDeleteFile = (_path) =>
			{
				try { File.Delete(_path); } catch (Exception e) { Console.WriteLine(e); return false; }
				return true;
			};

			onDeleteFolder = (_path) =>
			{
				// The true argument deletes the folder with all its contents.
				try { Directory.Delete(_path, true); } catch (Exception e) { Console.WriteLine(e); return false; }
				return true;
			};

			onCreateFolder = (_path) =>
			{
				// CreateDirectory also makes missing parent folders and succeeds when the folder
				// already exists.
				try { Directory.CreateDirectory(_path); } catch (Exception e) { Console.WriteLine(e); return false; }
				return true;
			};



			onPlatformSafePath = (_path) =>
			 {
				 // Nothing catches here, so _path must not be null.
				 return _path.Replace('\\', '/');
			 };

			onFolderName = (_path) =>
			  {
				  try { return Path.GetDirectoryName(_path); } catch (Exception e) { Console.WriteLine(e); return null; }
			  };

			onChangeExtension = (_path, _extension) =>
			{
				try { return Path.ChangeExtension(_path, _extension); } catch (Exception e) { Console.WriteLine(e); return null; }
			};

			onGetExtension = (_path) =>
			{
				// The extension keeps its leading dot, the same form DirectoryCopy compares
				// _excludeExt with.
				try { return Path.GetExtension(_path); } catch (Exception e) { Console.WriteLine(e); return null; }
			};

			onGetFileName = (_path) =>
			{
				try { return Path.GetFileName(_path); } catch (Exception e) { Console.WriteLine(e); return null; }
			};


			onGetFileNamesFromFolder = (_path) =>
			{
				try
				{
					// Gives full paths of the files directly in the folder, not in subfolders; a
					// missing folder yields null.
					return DefaultGetFileNamesFromFolder(_path);
				}
				catch (Exception e)
				{
					Console.WriteLine(e); return null;
				}
			};

			onGetFolderNamesFromFolder = (_path) =>
			{
				try
				{
					return DefaultGetFolderNamesFromFolder(_path);
				}
				catch (Exception e)
				{
					Console.WriteLine(e); return null;
				}
			};

			// Does nothing and never calls _onComplete. A host must replace it for saving to
			// happen (a host's own, set before, is kept).
			onRequestProjectSave ??= (Action<bool> _onComplete) =>
			  {
			  };

			// Neither factory catches errors, and the caller owns the returned stream and must
			// dispose it.
			onNewFileStream = (_filename, _fileMode) => new FileStream(_filename, _fileMode);
			onNewFileStreamFull = (_filename, _fileMode, _fileAccess, _fileShare) => new FileStream(_filename, _fileMode, _fileAccess, _fileShare);
		}

		/// <summary>
		/// Copies the contents of sourceDirName into destDirName recursively, keeping the tree
		/// shape.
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
				// Goes through the handler, so a replaced onCreateFolder decides how the folder is
				// made; its result is not checked.
				onCreateFolder(destDirName);
			}

			// Get the files in the directory and copy them to the new location.
			FileInfo[] files = dir.GetFiles();
			foreach (FileInfo file in files)
			{
				string tempPath = Path.Combine(destDirName, file.Name);
				// The match is exact and case-sensitive, so ".YYP" is copied when ".yyp" is
				// excluded.
				if (_excludeExt == null || file.Extension != _excludeExt)
				{
					// Overwrites files that already exist at the destination.
					file.CopyTo(tempPath, true);

					// Update last write time to make GM reload the assets
					File.SetLastWriteTime(tempPath, DateTime.Now);
				}
			}

			// Copy the subdirectories.
			foreach (DirectoryInfo subdir in dirs)
			{
				string tempPath = Path.Combine(destDirName, subdir.Name);
				// The exclusion is passed down, so matching files are skipped at every depth.
				DirectoryCopy(subdir.FullName, tempPath, _excludeExt);
			}
		}

		/// <summary>
		/// Throws when the folder is missing; the default handler turns that into null.
		/// </summary>
		public static List<string> DefaultGetFileNamesFromFolder(string _path)
		{
			var result = new List<string>();

			var dir = new DirectoryInfo(_path);

			FileInfo[] files = dir.GetFiles();
			foreach (FileInfo file in files)
			{
				result.Add(file.FullName);
			}
			return result;
		}

		public static List<string> DefaultGetFolderNamesFromFolder(string _path)
		{
			var result = new List<string>();

			var dir = new DirectoryInfo(_path);

			DirectoryInfo[] subDirs = dir.GetDirectories();
			foreach (DirectoryInfo file in subDirs)
			{
				result.Add(file.FullName);
			}
			return result;
		}
	}
}
