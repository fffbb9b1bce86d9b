using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SolbeTec.Core.Utils;

namespace SolbeTec.DnD
{
	/// <summary>What a visual document is converted to.</summary>
	[Flags]
	public enum eDnDConversionFlags
	{
		None = 0,
		/// <summary>To structural code: the GML the nodes make.</summary>
		ToStructural = 1,
	}

	/// <summary>
	/// Class used to manage associate files with documents (e.g. DnD layout for given GML file)
	/// </summary>
	public class DnDManager
	{
		private static readonly List<DnDLibrary> s_libraries = new List<DnDLibrary>();
		private static readonly Dictionary<string, IDndModule> s_modules = new Dictionary<string, IDndModule>();

		/// <summary>
		/// The name the user reads for a visual code action (its language string "DnD_NAME" when the language has one,
		/// else the action's name as its library gives it, else the name itself).
		/// </summary>
		public static string GetLocalisedDisplayName(string _dndName)
		{
			if (string.IsNullOrEmpty(_dndName))
				return string.Empty;
			if (Language.HasString("DnD_" + _dndName))
				return Language.GetString("DnD_" + _dndName);
			var action = s_libraries.SelectMany(l => l.Sections).SelectMany(s => s.Actions).FirstOrDefault(a => a.QualifiedName == _dndName || a.Name == _dndName);
			return action?.Name ?? _dndName;
		}

		/// <summary>Records the visual editor module that has the document open (null to forget it).</summary>
		public static void SetModule(string _documentFile, IDndModule _module)
		{
			if (_module == null)
				s_modules.Remove(_documentFile);
			else
				s_modules[_documentFile] = _module;
		}

		/// <summary>The visual editor module that has the document open, or null.</summary>
		public static IDndModule FindModule(string _documentFile) => _documentFile != null && s_modules.TryGetValue(_documentFile, out var module) ? module : null;

		/// <summary>The GML a visual script's nodes make: each node's code, a line each.</summary>
		public static string SaveToString(IReadOnlyList<DnDNode> _nodes)
		{
			var lines = new List<string>();
			foreach (var node in _nodes ?? Array.Empty<DnDNode>())
				if (node?.Action != null && node.Action.Arguments.TryGetValue("code", out var code))
					lines.Add(code);
			return string.Join("\n", lines);
		}

		/// <summary>
		/// Converts a visual (DnD) document to code: the GML its open visual editor's nodes make is
		/// written to the document file and the layout file beside it is deleted unless autoDelete is
		/// false. The callback gets whether the document was converted (false when no visual editor has
		/// it open or the file can't be written).
		/// </summary>
		public static void ConvertDocument(string _documentFile, eDnDConversionFlags _flags, Action<bool> _complete, bool interactive = false, bool fromPlugin = false, bool autoDelete = true)
		{
			bool converted = false;
			IDndModule module = FindModule(_documentFile);
			if (module != null)
			{
				try
				{
					string path = MacroExpansion.Expand(_documentFile);
					File.WriteAllText(path, SaveToString(module.GetDndNodes()));
					string layout = GetLayoutSavePath(path);
					if (autoDelete && File.Exists(layout))
						File.Delete(layout);
					SetModule(_documentFile, null);
					converted = true;
				}
				catch (Exception e)
				{
					Log.WriteLine(eLog.Error, "Failed to convert DnD document " + _documentFile + " - " + e.Message);
				}
			}
			_complete?.Invoke(converted);
		}

		/// <summary>
		/// Loads the action libraries for the visual editors: the library file given, or every
		/// library file (*.json) in the folder given. A file that can't be read is logged and skipped.
		/// </summary>
		public static void LoadLibraries(string _path)
		{
			IEnumerable<string> files = Directory.Exists(_path) ? Directory.GetFiles(_path, "*.json").OrderBy(_f => _f, StringComparer.Ordinal) : new[] { _path };
			foreach (string file in files)
			{
				try
				{
					DnDLibrary library = DnDLibrary.Load(file);
					lock (s_libraries)
					{
						s_libraries.Add(library);
					}
				}
				catch (Exception e)
				{
					Log.WriteLine(eLog.Error, "Failed to load DnD library " + file + " - " + e.Message);
				}
			}
		}

		/// <summary>
		/// The libraries loaded for the mode's editor, in the order they were loaded.
		/// </summary>
		public static IList<DnDLibrary> GetLibraries(eDnDMode _mode)
		{
			lock (s_libraries)
			{
				return s_libraries.Where(_l => _l.Mode == _mode).ToList();
			}
		}

		/// <summary>
		/// Layout file path is the document path plus ".dnd". Example: "obj.gml" gives
		/// "obj.gml.dnd". A null document gives null.
		/// </summary>
		private static string GetLayoutSavePath(string _document)
		{
			if(_document == null)
			{
				return null;
			}

			return _document + ".dnd";
		}

		/// <summary>
		/// Gets the associated files with the document being moved (if any)
		/// </summary>
		/// <param name="_currentFile">the current (pre-move) path of the file</param>
		/// <param name="_newFile">the target (post-move) path for the file being moved, or null if it's being deleted</param>
		/// <returns>associated files, mapped from their current (pre-move) path to the target path, or null if the document is being deleted</returns>
		public static IDictionary<string, string> GetAssociatedFiles(string _currentFile, string _newFile)
		{
			// Holds at most one entry, the layout file. A null _currentFile returns an empty map,
			// not null.
			IDictionary<string, string> fileMap = new Dictionary<string, string>(1);
			if (_currentFile == null)
			{
				return fileMap;
			}

			string dndFile = GetLayoutSavePath(_currentFile);
			// The existence test uses the path as given, while the map key is the macro-expanded
			// form.
			if(File.Exists(dndFile))
			{
				// A null or empty _newFile marks a delete: the layout file is mapped to null
				// instead of a new path.
				fileMap.Add(MacroExpansion.Expand(dndFile), string.IsNullOrEmpty(_newFile) ? null : GetLayoutSavePath(_newFile));
			}

			return fileMap;
		}
	}
}
