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
	/// {"name": "Library", "mode": "NORMAL", "sections": [{"name": "Section", "actions": [{"name": "Action",
	/// "description": "...", "code": "{x} = {value};", "args": [{"name": "x", "default": "0", "type": "expression"}],
	/// "type": "If, Condition", "properties": "CAN_APPLY_TO", "color": "#RRGGBB"}]}]}.
	/// "mode" may be left out (NORMAL); an action's "code" is the GML it makes, each {arg} replaced by the argument's
	/// value; an argument's "type" is "expression" (the default) or "code" (a code block).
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
		public string Description { get; set; }
		/// <summary>The GML the action makes: each {arg} is replaced by the argument's value.</summary>
		public string Code { get; set; } = string.Empty;
		public List<DnDArgumentDefinition> Args { get; set; } = new List<DnDArgumentDefinition>();
		/// <summary>What the action is in the flow of the code (an if, an else, an end...).</summary>
		public Definitions.eActionType Type { get; set; }
		public DnDNode.eActionProperties Properties { get; set; }
		/// <summary>The colour of its blocks, "#RRGGBB" (white when left out).</summary>
		public string Color { get; set; }

		[JsonIgnore]
		public string QualifiedName { get; internal set; }

		[JsonIgnore]
		public Styling.DnDStyling Styling => m_styling ??= new Styling.DnDStyling(Color);
		private Styling.DnDStyling m_styling;

		/// <summary>The action's icon (the libraries ship none: a blank texture).</summary>
		[JsonIgnore]
		public SolbeTec.Graphics.TextureRef IconTexture => m_icon ??= new SolbeTec.Graphics.TextureRef((string)null);
		private SolbeTec.Graphics.TextureRef m_icon;
	}

	/// <summary>An argument of a library action: its name, the value a new block starts with and its input's kind.</summary>
	public class DnDArgumentDefinition
	{
		public string Name { get; set; }
		public string Default { get; set; } = string.Empty;
		/// <summary>"expression" or "code".</summary>
		public string Type { get; set; } = "expression";
	}
}
