using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using SolbeTec.Core.Utils;
using SolbeTec.GUI.Gadgets.Documents;
using SolbeTec.Resources;

namespace SolbeTec.DnD
{
	/// <summary>What a visual document is converted to.</summary>
	[Flags]
	public enum eDnDConversionFlags
	{
		None = 0,
		/// <summary>To structural code: the GML the nodes make.</summary>
		ToStructural = 1,
		/// <summary>A conversion the user asked for (the document is saved as plain code).</summary>
		Save = 2,
		/// <summary>For a preview of the whole resource (its default events too).</summary>
		IncludeDefaultEvents = 4,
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

		/// <summary>
		/// The document a visual script's nodes make: per node, the "/// @DnD..." lines that keep the block (its action,
		/// hash, parent block, state, comment, apply-to and arguments) and then the GML it makes; the blocks inside a
		/// block follow it in braces, indented. A disabled block's GML is commented out.
		/// </summary>
		public static string SaveToString(IEnumerable<DnDNode> _nodes)
		{
			var text = new StringBuilder();
			foreach (var node in _nodes ?? Array.Empty<DnDNode>())
				if (node != null)
					Write(text, node, 0);
			return text.ToString().TrimEnd('\n');
		}

		private static void Write(StringBuilder _text, DnDNode _node, int _indent)
		{
			string tabs = new string('\t', _indent);
			void Line(string _line) => _text.Append(_line.Length == 0 ? string.Empty : tabs).Append(_line).Append('\n');

			Line("/// @DnDAction : " + _node.QualifiedName);
			Line("/// @DnDVersion : 1");
			Line("/// @DnDHash : " + _node.UniqueHash);
			if (_node.Parent != null)
				Line("/// @DnDParent : " + _node.Parent.UniqueHash);
			if (_node.DisableOutput)
				Line("/// @DnDDisabled : 1");
			if (_node.HasBreakpoint)
				Line("/// @DnDBreakpoint : 1");
			if (!string.IsNullOrEmpty(_node.Comment))
				Line("/// @DnDComment : " + Escape(_node.Comment));
			if (!_node.ApplyTo.AppliesToSelf)
				Line("/// @DnDApplyTo : " + _node.ApplyTo.Target);
			foreach (var argument in _node.Action.Arguments)
				Line("/// @DnDArgument : \"" + Escape(argument.Key) + "\" \"" + Escape(argument.Value) + "\"");
			string prefix = _node.DisableOutput ? "// " : string.Empty;
			foreach (string line in _node.GetCode().Split('\n'))
				Line(prefix + line);
			if (_node.HasBlock)
			{
				Line(prefix + "{");
				foreach (var child in _node.Children)
					Write(_text, child, _indent + 1);
				Line(prefix + "}");
			}
		}

		private static string Escape(string _value) => (_value ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n");

		private static string Unescape(string _value) => Regex.Replace(_value, @"\\(.)", _m => _m.Groups[1].Value == "n" ? "\n" : _m.Groups[1].Value);

		private static readonly Regex ms_docLine = new Regex(@"^\s*///\s*@(DnD\w+)\s*:\s?(.*)$");
		private static readonly Regex ms_argument = new Regex(@"^""((?:[^""\\]|\\.)*)""\s+""((?:[^""\\]|\\.)*)""\s*$");

		/// <summary>
		/// The blocks a visual script's document holds (read from its "/// @DnD..." lines; the GML lines are what the
		/// blocks make and are made again): the top ones, each with the blocks inside it. A block of an action no loaded
		/// library has is logged and left out (with the blocks inside it). A document without such lines holds none.
		/// </summary>
		public static List<DnDNode> LoadFromString(string _text, DocumentRef _document)
		{
			var roots = new List<DnDNode>();
			var byHash = new Dictionary<string, DnDNode>();
			string action = null, hash = null, parent = null, comment = null, applyTo = null;
			bool disabled = false, breakpoint = false;
			var arguments = new List<(string name, string value)>();

			void Flush()
			{
				if (action == null)
					return;
				if (!DnDNode.CreateNew(action, _document, hash, out var node))
				{
					Log.WriteLine(eLog.Error, "DnD document " + _document?.DocumentFile + ": no library has the action " + action);
				}
				else
				{
					foreach (var (name, value) in arguments)
					{
						while (node.GetArgument(name) == null && node.ActionProperties.HasFlag(DnDNode.eActionProperties.VARIABLE_INPUTS) && node.VariableInputCount < 256)
						{
							int before = node.VariableInputCount;
							node.AddInputField();
							if (node.VariableInputCount == before)
								break;
						}
						node.SetArgument(name, value);
					}
					node.DisableOutput = disabled;
					node.HasBreakpoint = breakpoint;
					node.Comment = comment;
					if (applyTo != null)
					{
						var resource = ProjectInfo.Current?.FindResourceByName(applyTo);
						if (resource != null)
							node.ApplyTo.Resource = resource;
						else
							node.ApplyTo.Expression = applyTo;
					}
					if (parent != null && byHash.TryGetValue(parent, out var owner))
						owner.AddChildNode(node, -1);
					else if (parent == null)
						roots.Add(node);
					byHash[node.UniqueHash] = node;
				}
				action = hash = parent = comment = applyTo = null;
				disabled = breakpoint = false;
				arguments.Clear();
			}

			foreach (string line in (_text ?? string.Empty).Split('\n'))
			{
				var match = ms_docLine.Match(line.TrimEnd('\r'));
				if (!match.Success)
					continue;
				string value = match.Groups[2].Value.Trim();
				switch (match.Groups[1].Value)
				{
					case "DnDAction":
						Flush();
						action = value;
						break;
					case "DnDHash":
						hash = value;
						break;
					case "DnDParent":
						parent = value;
						break;
					case "DnDDisabled":
						disabled = value == "1";
						break;
					case "DnDBreakpoint":
						breakpoint = value == "1";
						break;
					case "DnDComment":
						comment = Unescape(value);
						break;
					case "DnDApplyTo":
						applyTo = value;
						break;
					case "DnDArgument":
						var argument = ms_argument.Match(value);
						if (argument.Success)
							arguments.Add((Unescape(argument.Groups[1].Value), Unescape(argument.Groups[2].Value)));
						break;
				}
			}
			Flush();
			return roots;
		}

		/// <summary>The blocks the document holds (see LoadFromString), handed to the callback.</summary>
		public static void LoadFromDocument(DocumentRef _document, Action<List<DnDNode>> _loaded, bool _interactive = false)
		{
			_loaded?.Invoke(LoadFromString(_document?.DocumentContent, _document));
		}

		/// <summary>
		/// Writes the nodes' document (SaveToString) into the open document: it is modified and its listeners (the
		/// editors, the live preview) told when the text changed. The callback gets whether it was written.
		/// </summary>
		public static void SaveDocumentAsync(IEnumerable<DnDNode> _nodes, DocumentRef _document, Action<bool> _complete, eDnDConversionFlags _flags, bool _interactive = false)
		{
			if (_document == null)
			{
				_complete?.Invoke(false);
				return;
			}
			_document.Update(SaveToString(_nodes));
			_complete?.Invoke(true);
		}

		private static readonly Dictionary<string, XmlDocument> ms_layouts = new Dictionary<string, XmlDocument>();

		/// <summary>
		/// The layout of the document's blocks (where each stands, what is collapsed): the one last set, else the layout
		/// file beside the document (its path plus ".dnd"), else null.
		/// </summary>
		public static void LoadDocumentLayout(DocumentRef _document, Action<XmlDocument> _loaded)
		{
			XmlDocument layout = null;
			if (_document != null && !ms_layouts.TryGetValue(_document.DocumentFile, out layout))
			{
				string file = GetLayoutSavePath(MacroExpansion.Expand(_document.DocumentFile));
				if (File.Exists(file))
				{
					try
					{
						layout = new XmlDocument();
						layout.Load(file);
					}
					catch (Exception e)
					{
						Log.WriteLine(eLog.Error, "Failed to read DnD layout " + file + " - " + e.Message);
						layout = null;
					}
				}
			}
			_loaded?.Invoke(layout);
		}

		/// <summary>Sets the layout of the document's blocks and writes it to its layout file (null deletes the file).</summary>
		public static void UpdateDocumentLayout(DocumentRef _document, XmlDocument _layout)
		{
			if (_document == null)
				return;
			ms_layouts[_document.DocumentFile] = _layout;
			string file = GetLayoutSavePath(MacroExpansion.Expand(_document.DocumentFile));
			try
			{
				if (_layout == null)
				{
					if (File.Exists(file))
						File.Delete(file);
				}
				else if (Directory.Exists(Path.GetDirectoryName(file)))
				{
					_layout.Save(file);
				}
			}
			catch (Exception e)
			{
				Log.WriteLine(eLog.Error, "Failed to write DnD layout " + file + " - " + e.Message);
			}
		}

		/// <summary>Records the visual editor module as the one that has its document open.</summary>
		public static void RegisterModule(IDndModule _module)
		{
			if (_module?.Document != null)
				SetModule(_module.Document.DocumentFile, _module);
		}

		public static void UnRegisterModule(IDndModule _module)
		{
			if (_module?.Document != null && FindModule(_module.Document.DocumentFile) == _module)
				SetModule(_module.Document.DocumentFile, null);
		}

		/// <summary>The action that holds plain GML (the first library action of the mode whose one argument is code): a document of code opened visually becomes one of these.</summary>
		public static string GetFallbackAction(eDnDMode _mode) =>
			GetLibraries(_mode).SelectMany(l => l.Sections).SelectMany(s => s.Actions).FirstOrDefault(a => a.Args.Count == 1 && a.Args[0].Type == "code")?.QualifiedName;

		/// <summary>The loaded action of the qualified name ("library.section.action"), or else of the name; null when none.</summary>
		public static DnDAction FindAction(string _name)
		{
			if (string.IsNullOrEmpty(_name))
				return null;
			lock (s_libraries)
			{
				var actions = s_libraries.SelectMany(l => l.Sections).SelectMany(s => s.Actions).ToList();
				return actions.FirstOrDefault(a => a.QualifiedName == _name) ?? actions.FirstOrDefault(a => a.Name == _name);
			}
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
