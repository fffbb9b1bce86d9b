/*
 * Wraps System.IO.Path so that most single-path queries first run the text through
 * MacroExpansion.Expand and then FileSystem.PlatformSafePath, letting callers pass paths that hold
 * "${name}" macros. The Combine overloads, GetLastDirectoryName, GetTempPath,
 * GetInvalidFileNameChars and DirectorySeparatorChar call Path directly with no expansion. Until
 * MacroExpansion.Initialise has run, Expand returns text unchanged, so macros pass through
 * literally. CopyDirectory expands both folders and copies a tree.
 */
using System.IO;

using SolbeTec;
using SolbeTec.FileAPI;

namespace SolbeTec.Core.Utils
{
	public class FileAPIPath
	{
		/// <summary>
		/// None of the Combine overloads expand macros, so expand the combined result if the parts
		/// may hold them.
		/// </summary>
		public static string Combine(params string[] _paths)
		{
			return Path.Combine(_paths);
		}

		public static string Combine(string _path1, string _path2)
		{
			return Path.Combine(_path1, _path2);
		}

		public static string Combine(string _path1, string _path2, string _path3)
		{
			return Path.Combine(_path1, _path2, _path3);
		}

		public static string Combine(string _path1, string _path2, string _path3, string _path4)
		{
			return Path.Combine(_path1, _path2, _path3, _path4);
		}

		/// <summary>The name of the last folder of the path ("b" for "/a/b" and "/a/b/").</summary>
		public static string GetLastDirectoryName(string _path) =>
			string.IsNullOrEmpty(_path) ? _path : System.IO.Path.GetFileName(System.IO.Path.TrimEndingDirectorySeparator(_path));

		public static string GetDirectoryName(string _path)
		{
			string _cleanPath = FileSystem.PlatformSafePath(MacroExpansion.Expand(_path));
			// A blank result gives "" instead of calling Path.GetDirectoryName on it, so empty
			// input yields a string rather than null.
			if (string.IsNullOrWhiteSpace(_cleanPath))
			{
				return "";
			}
			else
			{
				// For "/a/b/c.txt" this gives "/a/b"; for a root such as "/", Path returns null.
				return Path.GetDirectoryName(_cleanPath);
			}
		}

		public static string GetFileName(string _path)
		{
			return Path.GetFileName(FileSystem.PlatformSafePath(MacroExpansion.Expand(_path)));
		}

		public static string GetFullPath(string _path)
		{
			return Path.GetFullPath(FileSystem.PlatformSafePath(MacroExpansion.Expand(_path)));
		}

		public static string GetPathRoot(string _path)
		{
			return Path.GetPathRoot(FileSystem.PlatformSafePath(MacroExpansion.Expand(_path)));
		}

		public static string GetFileNameWithoutExtension(string _path)
		{
			return Path.GetFileNameWithoutExtension(FileSystem.PlatformSafePath(MacroExpansion.Expand(_path)));
		}

		public static bool HasExtension(string _path)
		{
			return Path.HasExtension(FileSystem.PlatformSafePath(MacroExpansion.Expand(_path)));
		}

		public static string GetExtension(string _path)
		{
			return Path.GetExtension(FileSystem.PlatformSafePath(MacroExpansion.Expand(_path)));
		}

		public static string ChangeExtension(string _path, string _extension)
		{
			return Path.ChangeExtension(FileSystem.PlatformSafePath(MacroExpansion.Expand(_path)), _extension);
		}

		public static string GetTempPath()
		{
			// This is returned as Path gives it, normally with a trailing separator, and
			// MacroExpansion.Initialise passes it through GetDirectoryName to drop that separator.
			return Path.GetTempPath();
		}

		public static char[] GetInvalidFileNameChars()
		{
			return Path.GetInvalidFileNameChars();
		}

		public static char DirectorySeparatorChar
		{
			get { return Path.DirectorySeparatorChar; }
		}

		/// <summary>Copies the folder's files into the target (made when missing), with its subfolders when _recursive.</summary>
		public static void CopyDirectory(string _source, string _target, bool _recursive)
		{
			// Only macro expansion is applied here, not PlatformSafePath; each recursive call
			// expands its already-expanded subfolder path again.
			string source = MacroExpansion.Expand(_source), target = MacroExpansion.Expand(_target);
			// CreateDirectory does nothing when the target exists and makes any missing parent
			// folders.
			Directory.CreateDirectory(target);
			// Top-level files are copied by name, overwriting same-named files in the target, so
			// source/a.txt goes to target/a.txt.
			foreach (string file in Directory.GetFiles(source))
				File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
			// Each subfolder maps to a same-named folder under the target and recurses with true,
			// so the whole tree is copied.
			if (_recursive)
				foreach (string folder in Directory.GetDirectories(source))
					CopyDirectory(folder, Path.Combine(target, Path.GetFileName(folder)), true);
		}
	}
}
