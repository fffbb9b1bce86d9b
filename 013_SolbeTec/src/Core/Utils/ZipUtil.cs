/*
 * Handles archive work: sizes and file lists of zip files, telling zip from 7z by content,
 * extracting either kind, and zipping folders. A zip with no password is extracted entry by entry
 * through System.IO.Compression, with a check that each resolved path stays under the target
 * folder; on any failure the whole archive is retried with SharpCompress. Zips with a password and
 * 7z archives use SharpCompress only. ExtractAsync runs extraction on a worker thread and reports
 * back through WindowManager. Most public methods catch exceptions and report failure as false or
 * an empty result.
 */
using System;
using System.IO;
using System.Linq;

using SharpCompress;
using SharpCompress.Common;
using SharpCompress.Archives;
using SharpCompress.Archives.Zip;
using SharpCompress.Archives.SevenZip;
using SharpCompress.Readers;

using SolbeTec;

namespace SolbeTec.Core.Utils
{
public static class ZipUtil
{
    /// <summary>The size the zip's entries take once uncompressed, in bytes.</summary>
    public static long TotalUncompressSizeOf(string _zipFile)
    {
        using var archive = System.IO.Compression.ZipFile.OpenRead(_zipFile);
        // Sums each entry's uncompressed Length as a long; a missing or invalid file throws.
        return archive.Entries.Sum(e => e.Length);
    }

	public enum ArchiveType
	{
		/// <summary>
		/// ExtractAsync checks only for Zip, so any other value takes the 7z path.
		/// </summary>
		Seven7,
		Zip
	};

	public delegate void ResultCallback(bool _success, string _errorMsg);
	public delegate void ProgressCallback(int _percentComplete);

	/// <summary>
	/// Extracts the archive on a worker thread; the progress (0, then 100) and the result (success, or the error's
	/// message) are handed to the callbacks on the IDE's thread.
	/// </summary>
	public static void ExtractAsync(String _archiveFullName, String _extractDir, ResultCallback _onResult, ProgressCallback _onProgress, ArchiveType _type)
	{
		// Progress 0 is reported on the calling thread before the worker starts.
		_onProgress?.Invoke(0);
		System.Threading.Tasks.Task.Run(() =>
		{
			String errorMsg = null;
			bool success = _type == ArchiveType.Zip
				? ExtractZipArchive(_archiveFullName, _extractDir, ref errorMsg)
				: Extract7zArchive(_archiveFullName, _extractDir, ref errorMsg);
			// Callbacks run only after extraction ends, and 100 is sent only on success, so a
			// failure reports 0 and then the result.
			SolbeTec.GUI.WindowManager.DoNowIfOnMainThreadOrDefer(() =>
			{
				if (success)
					_onProgress?.Invoke(100);
				_onResult?.Invoke(success, errorMsg);
			});
		});
	}

	public static bool Extract7zArchive(String _archiveFullName, String _extractDir, ref String _outErrorMsg)
	{
		bool _success = false;
		try
		{
			var readerOptions = new ReaderOptions() { LookForHeader = true };
			var archive = SevenZipArchive.Open(_archiveFullName, readerOptions);
			using (var archiveStream = File.OpenRead(_archiveFullName))
			{
				using (var archFactory = ArchiveFactory.Open(archiveStream))
				{
					var options = new ExtractionOptions
					{
						ExtractFullPath = true,
						Overwrite = true,
					};

					using (var reader = archive.ExtractAllEntries())
					{
						while (reader.MoveToNextEntry())
						{
							// Directory entries are skipped; ExtractFullPath keeps each file's
							// folder path under _extractDir, and Overwrite replaces existing
							// files.
							if (!reader.Entry.IsDirectory)
							{
								reader.WriteEntryToDirectory(_extractDir, options);
							}
						}
					}
				}
			}
			archive.Dispose();
			_success = true;
		}
		catch (Exception _ex)
		{
			// Any failure is logged in full and only its message is returned; files already
			// written stay on disk.
			Log.WriteLine(eLog.Default, "Unzip [7z] Exception:{0}", _ex.ToString());
			_outErrorMsg = _ex.Message;
		}

		return _success;
	}

	public static bool ExtractZipArchive(String _archiveFullName, String _extractDir, ref String _outErrorMsg)
	{
		return ExtractZipArchive(_archiveFullName, _extractDir, null, ref _outErrorMsg);
	}
	public static bool ExtractZipArchive(String _archiveFullName, String _extractDir, String _password, ref String _outErrorMsg)
	{
		bool _success = false;
		try
		{
			// Any exception from the built-in reader, including the path checks in
			// ExtractRelativeToDirectory, is logged, and the whole archive is retried with
			// SharpCompress over whatever was already written.
			if (string.IsNullOrEmpty(_password))
			{
				try
				{
					ExtractWithSystemUtility(_archiveFullName, _extractDir);
				}
				catch (Exception _e)
				{
					Log.WriteLine(eLog.Default, "Unzip [ZipFile] Exception:{0}\nRetrying with SharpCompress", _e.ToString());
					ExtractWithSharpCompress(_archiveFullName, _extractDir, null);
				}
			}
			else
			{
				ExtractWithSharpCompress(_archiveFullName, _extractDir, _password);
			}

			_success = true;
		}
		catch (Exception _ex)
		{
			// Unlike Extract7zArchive, the final failure is not logged here.
			_outErrorMsg = _ex.Message;
		}

		return _success;
	}

	static void ExtractWithSharpCompress(String _archiveFullName, String _extractDir, string _password)
	{
		var readerOptions = new ReaderOptions()
		{
			LookForHeader = true,
			Password = _password
		};
		using (var archive = ZipArchive.Open(_archiveFullName, readerOptions))
		{
			var options = new SharpCompress.Common.ExtractionOptions()
			{
				Overwrite = true,
				ExtractFullPath = true
			};
			archive.WriteToDirectory(_extractDir, options);
		}
	}

	static void ExtractWithSystemUtility(String _archiveFullName, String _extractDir)
	{
		using System.IO.Compression.ZipArchive _zip = System.IO.Compression.ZipFile.OpenRead(_archiveFullName);
		foreach (var _entry in _zip.Entries)
			ExtractRelativeToDirectory(_entry, _extractDir, true);
	}

	static void ExtractRelativeToDirectory(System.IO.Compression.ZipArchiveEntry entry, string destinationDirectoryName, bool overwrite)
	{
		if (entry == null)
		{
			throw new ArgumentNullException(nameof(entry));
		}

		if (destinationDirectoryName == null)
		{
			throw new ArgumentNullException(nameof(destinationDirectoryName));
		}

		// Note that this will give us a good DirectoryInfo even if destinationDirectoryName exists:
		DirectoryInfo di = Directory.CreateDirectory(destinationDirectoryName);
		string destinationDirectoryFullPath = di.FullName;

		// The trailing separator keeps the prefix check exact; without it, "/out" would also match
		// "/outside/x".
		if (!destinationDirectoryFullPath.EndsWith(Path.DirectorySeparatorChar))
			destinationDirectoryFullPath += Path.DirectorySeparatorChar;

		// GetFullPath resolves ".." parts, so an entry named "../x" lands beside the target and
		// fails the check below.
		string fileDestinationPath = Path.GetFullPath(Path.Combine(destinationDirectoryFullPath, entry.FullName));

		if (fileDestinationPath.Contains("#U"))
		{
			throw new Exception("ZipFile does not support Unicode");
		}

		if (!fileDestinationPath.StartsWith(destinationDirectoryFullPath, StringComparison.OrdinalIgnoreCase))
		{
			throw new Exception("entry '" + entry.FullName + "' is outside of the destination directory");
		}

		// An empty file name means the entry path ends with a separator, which marks a folder, and
		// such an entry must hold no data.
		if (Path.GetFileName(fileDestinationPath).Length == 0)
		{
			// If it is a directory:

			if (entry.Length != 0)
			{
				throw new Exception("The entry '" + entry.FullName + "' is a directory but contains data");
			}

			Directory.CreateDirectory(fileDestinationPath);
		}
		else
		{
			// If it is a file:
			// Create containing directory:
			Directory.CreateDirectory(Path.GetDirectoryName(fileDestinationPath));
			// The parent folder is made first so nested entries such as "a/b/c.txt" have a place
			// to go; an existing file is replaced.
			System.IO.Compression.ZipFileExtensions.ExtractToFile(entry, fileDestinationPath, overwrite: overwrite);
		}
	}

	public static bool IsZipFile(String _filename)
	{
		bool _is = false;
		try
		{
			using Stream _stream = File.OpenRead(_filename);
			// A 7z file counts as not zip. The 7z probe reads the stream, so it is rewound before
			// the zip probe.
			if (SevenZipArchive.IsSevenZipFile(_stream))
				_is = false;
			else
			{
				_stream.Seek(0, SeekOrigin.Begin);
				_is = ZipArchive.IsZipFile(_stream, null);
			}
		}
		catch (Exception) { }
		// A missing or unreadable file gives false instead of an exception.
		return _is;
	}

	public static bool Is7ZipFile(String _filename)
	{
		bool _is = false;
		try
		{
			using (Stream _stream = File.OpenRead(_filename))
			{
				if (SevenZipArchive.IsSevenZipFile(_stream))
					_is = true;
			}
		}
		catch (Exception) { }
		return _is;
	}

	/// <summary>Extracts the zip archive as ExtractZipArchive does, reporting 1 (done) to _progress once it has.</summary>
	public static bool ExtractZipArchive(String _archiveFullName, String _extractDir, ref String _outErrorMsg, Action<float> _progress)
	{
		// Progress is reported once, with 1.0, only after a successful extraction.
		bool success = ExtractZipArchive(_archiveFullName, _extractDir, ref _outErrorMsg);
		if (success)
			_progress?.Invoke(1.0f);
		return success;
	}

	/// <summary>The names of the files in the zip archive (paths inside it, '/' separated); empty when it cannot be read.</summary>
	public static System.Collections.Generic.List<string> GetZipArchiveFilelist(String _archiveFullName)
	{
		try
		{
			// Folder entries ending in "/" are left out, and backslashes become '/'. The list is
			// built before the archive closes.
			using (var zip = System.IO.Compression.ZipFile.OpenRead(_archiveFullName))
				return zip.Entries.Where(_e => !_e.FullName.EndsWith("/")).Select(_e => _e.FullName.Replace('\\', '/')).ToList();
		}
		catch (Exception _e)
		{
			// An unreadable archive gives an empty list, the same result as an archive with no
			// files.
			Log.WriteLine(eLog.Default, "Zip file list [{0}] failed: {1}", _archiveFullName, _e.Message);
			return new System.Collections.Generic.List<string>();
		}
	}

	/// <summary>
	/// Zips the folder's files (paths inside the zip relative to it) into _dest, replacing it; _progress gets the share
	/// done (0 to 1) after each file. False, with the reason in _error, when it fails.
	/// </summary>
	public static bool CompressDirectoryToZip(String _dest, String _source, Action<float> _progress, ref String _error)
	{
		try
		{
			// All files, including those in subfolders, are listed before the old zip is removed;
			// empty folders are not stored.
			var files = Directory.GetFiles(_source, "*", SearchOption.AllDirectories);
			// The old zip is deleted so Create mode starts a new file.
			if (File.Exists(_dest))
				File.Delete(_dest);
			using (var zip = System.IO.Compression.ZipFile.Open(_dest, System.IO.Compression.ZipArchiveMode.Create))
			{
				for (int i = 0; i < files.Length; i++)
				{
					System.IO.Compression.ZipFileExtensions.CreateEntryFromFile(zip, files[i], Path.GetRelativePath(_source, files[i]).Replace('\\', '/'));
					// Progress is the share of files done, so 4 files report 0.25, 0.5, 0.75 and
					// 1; with no files it is never called.
					_progress?.Invoke((float)(i + 1) / files.Length);
				}
			}
			return true;
		}
		catch (Exception _e)
		{
			_error = _e.Message;
			return false;
		}
	}

	public static bool CompressDirectory(String _source, String _dest)
	{
		bool _success = false;

		try
		{
			// CreateFromDirectory throws when _dest already exists, so unlike
			// CompressDirectoryToZip nothing is replaced; that failure returns false.
			System.IO.Compression.ZipFile.CreateFromDirectory(_source, _dest);
			return true;
		}
		catch (Exception _e)
		{
			// Only the stack trace is logged, not the message.
			Log.WriteLine(eLog.Default, _e.StackTrace ?? "");
		}

		return _success;
	}
}
}
