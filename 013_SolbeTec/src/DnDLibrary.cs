using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SolbeTec.DnD
{
	/// <summary>
	/// The editor a library's actions are for: GML (NORMAL) or shaders (SHADER, .fsh/.vsh documents).
	/// </summary>
	public enum eDnDMode
	{
		NORMAL,
		SHADER
	}

	/// <summary>
	/// A library of visual (DnD) actions, grouped in sections, read from a JSON library file:
	/// {"name": "Library", "mode": "NORMAL", "sections": [{"name": "Section", "actions": [{"name": "Action"}]}]}.
	/// "mode" may be left out (NORMAL).
	/// </summary>
	public class DnDLibrary
	{
		public string Name { get; set; }
		public eDnDMode Mode { get; set; }
		public List<DnDSection> Sections { get; set; } = new List<DnDSection>();

		private static readonly JsonSerializerOptions s_options = new JsonSerializerOptions
		{
			PropertyNameCaseInsensitive = true,
			Converters = { new JsonStringEnumConverter() }
		};

		/// <summary>
		/// Reads a library file; each action's qualified name is "library.section.action".
		/// </summary>
		public static DnDLibrary Load(string _file)
		{
			DnDLibrary library = JsonSerializer.Deserialize<DnDLibrary>(File.ReadAllText(_file), s_options);
			foreach (DnDSection section in library.Sections)
			{
				foreach (DnDAction action in section.Actions)
				{
					action.QualifiedName = library.Name + "." + section.Name + "." + action.Name;
				}
			}
			return library;
		}
	}

	public class DnDSection
	{
		public string Name { get; set; }
		public List<DnDAction> Actions { get; set; } = new List<DnDAction>();
	}

	public class DnDAction
	{
		public string Name { get; set; }

		[JsonIgnore]
		public string QualifiedName { get; internal set; }
	}
}
