using System.Windows;
using System.IO;
using GMTool;
using Core.CoreOS;
using SolbeTec.TextEditor;
using SolbeTec.Core.Utils;

namespace SolbeTec
{
	/// <summary>
	/// Class used to keep track of all opened code views and provide an interface into their functionality
	/// </summary>
	public class TextEditorManager
	{
		/// <summary>
		/// The older text editor's open documents (the code editor 021 replaces that editor, which is not in this tree:
		/// it opens none here): looked up by resource, their events.
		/// </summary>
		public class CodeEditor
		{
			private readonly Dictionary<SolbeTec.Resources.ResourceBase, FendaRen.Document> m_documents = new();

			public WeakEvent<Action<FendaRen.Document>> OnDocumentAdded { get; } = new WeakEvent<Action<FendaRen.Document>>();
			public WeakEvent<Action<FendaRen.Document, List<FendaRen.LineId>>> OnBreakpointsUpdated { get; } = new WeakEvent<Action<FendaRen.Document, List<FendaRen.LineId>>>();

			/// <summary>A new plain text document (of no resource) with its view, for an input gadget (its owner).</summary>
			public FendaRen.DocumentView CreateDocumentAndView(string _text, object _settings, SolbeTec.GUI.GUIBase _owner) => new FendaRen.TextDocument(_text).View;

			/// <summary>The open document of the resource, or null.</summary>
			public FendaRen.Document GetDocument(SolbeTec.Resources.ResourceBase _resource) => _resource != null && m_documents.TryGetValue(_resource, out var doc) ? doc : null;
		}

		public static CodeEditor TheCodeEditor { get; } = new CodeEditor();

		/// <summary>The settings of a document tab's editor when none are given.</summary>
		public static object DefaultEditorSettings { get; } = new object();

		private static SolbeTec.GUI.GUIBase ms_inputSource;

		/// <summary>The gadget whose editor takes the keys typed (null: none).</summary>
		public static SolbeTec.GUI.GUIBase GetInputSource() => ms_inputSource;

		public static void SetInputSource(SolbeTec.GUI.GUIBase _gadget, FendaRen.DocumentView _view) => ms_inputSource = _gadget;

		internal static GMLDef ms_GMLDef;
		private static GMLDef m_gml14Def;

		/// <summary>
		/// Creates code definitions for the editor - need to do this before any code instances are created
		/// </summary>
		public static void Initialise()
		{
			// Built only on the first call; later calls keep the existing definition. CodeDef
			// returns null until this has run.
			if( ms_GMLDef == null ) {
				string featherParser = "";
				// ReadAllText throws if the keyword file is missing, and ms_GMLDef then stays
				// null.
				string gmlFeatherDocs = File.ReadAllText( Path.Combine( GMTool.GMTool.ProgramPath, "Formats", "keywords_gml.txt" ) );
				ms_GMLDef = new GMLDef( featherParser, gmlFeatherDocs );
			}
		}

		/// <summary>The script's open views in the older text editor: none (its gadgets are not in the build; the code editor 021 shows scripts).</summary>
		public static System.Collections.Generic.IReadOnlyList<FendaRen.DocumentView> GetDocumentViews(string _script) => System.Array.Empty<FendaRen.DocumentView>();

		/// <summary>
		/// Returns just access to code definition for dependents for now
		/// </summary>
		public static FendaRen.Config.CodeDefinition CodeDef
		{
			get
			{
				return ms_GMLDef;
			}
		}

		/// <summary>
		/// Returns the code definition for the oldstyle GML scripts, if this does not exist then
		/// it is loaded and returned
		/// </summary>
		public static FendaRen.Config.CodeDefinition GML14Def
		{
			get
			{
				// Loaded on first access, separately from ms_GMLDef, so it reads the keyword file
				// a second time. It adds the "fnames14" definitions as its first argument.
				if( m_gml14Def == null ) {
					string gmlFeatherDocs = File.ReadAllText( Path.Combine( GMTool.GMTool.ProgramPath, "Formats", "keywords_gml.txt" ) );
					m_gml14Def = new GMLDef( File.ReadAllText( Path.Combine( GMTool.GMTool.ProgramPath, "Formats", "fnames14" ) ), gmlFeatherDocs );
				}

				return m_gml14Def;
			}
		}
	}
}
