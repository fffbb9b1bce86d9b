/*
 * Registers the code editor plugin with the host and, once the IDE has loaded, redirects the
 * host's search, publishing, save, markdown code-block and document-path hooks to the new editor
 * while its enabled option is on. Initialise only adds a command that runs IDE_OnLoaded on
 * "ide_loaded". That handler initialises the text editor panel, applies the integration once, and
 * applies it again whenever the enabled option changes. When disabled, it turns the old publisher
 * back on, unhooks the path and project-close handlers, and removes the commands it registered.
 * The public static functions are the bodies behind those commands, and the save callbacks write
 * open documents back to disk.
 */
using System.Linq;
using CorePlugins;
using CorePlugins.Attributes;
using Log = SolbeTec.Core.Utils.Log;
using SolbeTec.Core.Utils;
using SolbeTec.DnD;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Gadgets.Documents;
using SolbeTec.Plugins.CodeEditor2.Drivers;
using SolbeTec.Plugins.CodeEditor2.GUI;
using SolbeTec.Plugins.CodeEditor2.Model;
using SolbeTec.Plugins.CodeEditor2.TextMate;
using SolbeTec.Resources;
using SolbeTec.Utils;
using FileIO = SolbeTec.Resources.FileIO;

namespace SolbeTec.Plugins.CodeEditor2;

public sealed class EntryPoint : IPlugin
{
	public string Name => "CodeEditor2";
	public string FeatureFlag => "code-editor";

	/// <summary>
	/// The editor's folder: its bundle's, which holds CodeEditor2/ (Languages, Servers, Themes), the files the
	/// editor reads.
	/// </summary>
	public static string InstallDirectory => System.IO.Path.GetDirectoryName(typeof(EntryPoint).Assembly.Location) ?? "";

	/// <summary>
	/// Ids returned by Command.add in RegisterCommand, kept so that ClearRegisteredCommands can
	/// remove exactly those commands. The list is static, so every call shares it.
	/// </summary>
	private static readonly List<long> commandIds = new();

	public void Initialise(out List<PluginFunction> pluginCommands)
	{
		pluginCommands = new List<PluginFunction>();
		pluginCommands.Add(new PluginFunction("open_yy_script_editor", "open_script_editor", "Open the script editor", "create", typeof(CodeEditor2Module)));

		Command.add(new CommandCall_NoReturn(IDE_OnLoaded), "ide_loaded", "", "Initialize Code Editor 2");
	}

	public void Unload()
	{
	}

	private void IDE_OnLoaded()
	{
		TextEditorPanel.Initialize();

		RefreshIDEIntegration();

		// The callback receives the changed option keys, and only a change to the enabled key
		// reapplies the integration.
		TextEditorPanel.Options.OnChange.DoEveryTime(x =>
		{
			if (x.Contains("cloud.Code Editor 2.Enabled"))
				RefreshIDEIntegration();
		});
	}

	private static void RefreshIDEIntegration()
	{
		if (IDE.IsCodeEditor2Enabled)
		{
			// Disable the old stuff
			CodePublisher.SetActive(false);

			// Hook into existing systems
			SearchReplace.Driver = new SearchReplaceDriver2();
			CodePublisher2.Driver = new Drivers.CodePublisher2Driver2();
			DnD.Arguments.DnDCodeInput.ProxyType = typeof(DnDCodeInput2);
			SaveHelper.SaveCodeCallback = SaveCodeFile2;
			SaveHelper.SaveDnDCallback = SaveDnDFile2;
			SaveHelper.OpenCodeFiles = () => DocumentManager.GetOpenDocuments().Select(d => d.SourceFile);
			MarkdownPanel.ResolveCodeBlockTokens = MarkdownPanel_ResolveCodeBlockTokens;
			DocumentHelper.OnDocumentPathUpdated.DoEveryTime(DocumentHelper_OnDocumentPathUpdated);
			IDE.OnProjectClosed.DoEveryTime(DocumentWorkspaceManager.CloseAll);
			IDE.OnProjectClosed.DoEveryTime(DocumentManager.CloseAll);

			// Event/Function replacements
			RegisterCommand("ce_is_source_file_editable", new Func<string, bool>(Function_IsSourceFileEditable));
			RegisterCommand("ce_open_document", new Action<ResourceBase, int, int>(Function_OpenDocument));
			RegisterCommand("ce_refresh_document", new Action<string>(Function_RefreshDocument));
			RegisterCommand("ce_notify_filesystem_changed", new Action<string, string, bool>(Function_NotifyFilesystemChanged));
		}
		else
		{
			// Deactivate replacements
			CodePublisher.SetActive(true);
			DocumentHelper.OnDocumentPathUpdated.Remove(DocumentHelper_OnDocumentPathUpdated);
			IDE.OnProjectClosed.Remove(DocumentWorkspaceManager.CloseAll);
			IDE.OnProjectClosed.Remove(DocumentManager.CloseAll);

			// Restore function and event replacements
			ClearRegisteredCommands();
		}
	}

	/// <summary>
	/// Passes the plain name and a "yy_ce2_"-prefixed form to Command.add, then records the
	/// returned id for later removal.
	/// </summary>
	private static void RegisterCommand(string command, Delegate del)
	{
		long commandId = Command.add(del, command, "yy_ce2_" + command, "", "function");
		commandIds.Add(commandId);
	}

	private static void ClearRegisteredCommands()
	{
		foreach (long commandId in commandIds)
			Command.remove(commandId);

		// Emptying the list after removal means a later enable starts from no stored ids.
		commandIds.Clear();
	}

	public static bool Function_IsSourceFileEditable(string path)
	{
		// A file counts as editable when at least one TextMate grammar is registered for its
		// extension.
		return TextMateGrammarManager.GetAllViaFileExtension(path).Any();
	}

	public static void Function_OpenDocument(ResourceBase asset, int line, int column)
	{
		// If either the workspace or its text panel is null, the call ends without moving any
		// cursor.
		var ws = DocumentWorkspaceManager.OpenExistingOrNew(asset, null, -1);
		if (ws == null)
			return;
		var panel = ws.GetPanelForAsset<TextEditorPanel>(asset);
		if (panel == null)
			return;

		// The cursor is placed in line mode first, then pushed to history, so the jump is
		// recorded.
		panel.Cursor.Set(line, column, eCursorMode.Line);
		panel.Cursor.PushHistory();
	}

	public static void Function_RefreshDocument(string path)
	{
		var document = DocumentManager.FindDocument(path);
		if (document == null)
			Log.WriteLine(eLog.Error, $"WARNING {nameof(Function_RefreshDocument)} :: No open document '{path}'");
		else
		{
			// Reloading from disk before Refresh makes the refresh work on the file's current
			// contents.
			document.LoadFromDisk();
			document.Refresh();
		}
	}

	public static void Function_NotifyFilesystemChanged(string path, string text, bool openClose)
	{
		var ext = FileIO.GetExtension(path);
		// The extension is appended directly after "source", so it must carry its dot to give a
		// scope such as "source.js", matching the "source." + langId form used for grammars below.
		var scope = "source" + ext;
		var client = LanguageManager.GetLspClientForTmScope(scope);

		if (client != null)
		{
			var document = DocumentManager.FindDocument(path);
			// For a document that is open in the editor, no open/close pair is sent around the
			// change, whatever the caller asked.
			if (document != null)
				openClose = false;

			if (openClose)
				client.OpenDocument(path, text, scope);

			client.ChangeDocument(path, -1, -1, -1, -1, text);

			if (openClose)
				client.CloseDocument(path);

			// The refresh runs once after the next layout and applies to every open document, not
			// just this path.
			WindowManager.OnPostLayout.DoOnce(() =>
			{
				var documents = DocumentManager.GetOpenDocuments();
				foreach (var doc in documents)
				{
					// Work-around, re-issue syntax highlighting after the new symbol data has been received
					doc.Refresh();
				}
			});
		}
	}

	/// <summary>
	/// Returns false without writing when the file isn't open, or when it is unmodified and not
	/// forced. Returns true after a write or delete, and throws if a FileIO step fails.
	/// </summary>
	private static bool SaveCodeFile2(string filename, bool deleteIfEmpty, bool forceSave)
	{
		var document = DocumentManager.FindDocument(filename);

		if (document == null)
		{
			Log.WriteLine(eLog.Error, $"WARNING {nameof(SaveCodeFile2)} :: No open document '{filename}'");
			return false;
		}
		else if (!document.Lines.Modified && !forceSave)
			return false;

		var text = document.Lines.ToString();

		// Write
		if (deleteIfEmpty && string.IsNullOrEmpty(text))
		{
			if (!FileIO.DeleteFile(filename))
				throw new Exception("Unspecified Error in DeleteFile");
		}
		else
		{
			if (!FileIO.CreateFolder(filename.GetDirectoryName()))
				throw new Exception("Unspecified Error in CreateFolder");
			if (!FileIO.WriteTextFile(filename, text))
				throw new Exception("Unspecified Error in WriteTextFile");
		}

		// Mark as Saved
		IDE.OnProjectSaved.DoOnce((_, _) =>
		{
			document.Lines.MarkCurrentStateAsOriginal();
		});

		return true;
	}

	private static bool SaveDnDFile2(string filename, bool deleteIfEmpty)
	{
		// Looks the reference up by the raw name first, then by its macro-expanded form.
		var documentRef = DocumentRef.Get(filename) ?? DocumentRef.Get(MacroExpansion.Expand(filename));
		if (documentRef != null)
		{
			documentRef.ClearModified();

			// The serialized DnD nodes replace the open document's text. The save below passes
			// forceSave false, so it writes only if the lines count as modified.
			var dndNodes = DnDManager.FindModule(documentRef.DocumentFile).GetDndNodes();
			var text = DnDManager.SaveToString(dndNodes);
			var document = DocumentManager.FindDocument(filename);
			document?.Lines.SetText(text);
		}

		return SaveCodeFile2(filename, deleteIfEmpty, false);
	}

	private static void DocumentHelper_OnDocumentPathUpdated(string _previousFile, string _newFile)
	{
		var document = DocumentManager.FindDocument(_previousFile);

		if (document == null)
		{
			Log.WriteLine(eLog.Error, $"WARNING {nameof(DocumentHelper_OnDocumentPathUpdated)} :: No open document '{_previousFile}'");
			return;
		}

		// Text-providing resources get a "name" change thrown with events briefly unsuppressed,
		// and their prior suppression is restored afterwards. Other resources are reopened on the
		// server.
		if (document.Link.Resource is IProvideText providesText)
		{
			var prevSuppress = document.Link.Resource.EventsSuppressed;
			document.Link.Resource.EventsSuppressed = false;
			document.Link.Resource.Throw_Change("name", null, true);
			document.Link.Resource.EventsSuppressed = prevSuppress;
		}
		else
			document.ReopenDocumentOnServer();
	}

	/// <summary>
	/// Tokenizes the block with the "source." + langId grammar and maps each token's scope to a
	/// theme colour and style. A null entry ends each line. Returns false, with both outputs null,
	/// when no grammar exists.
	/// </summary>
	private static bool MarkdownPanel_ResolveCodeBlockTokens(string source, string langId, out IReadOnlyList<MarkdownPanel.Token> tokens, out global::Graphics.Text.HbFontFace font)
	{
		var grammar = TextMateGrammarManager.GetFirstViaScopeName("source." + langId);

		if (grammar == null)
		{
			tokens = null;
			font = null;
			return false;
		}

		var theme = TextEditorPanel.Theme.TmTheme;
		// Matching the theme with a null scope supplies the font used for every token.
		TextEditorPanel.Theme.MatchRule(null, out _, out _, out font, out _);

		var list = new List<MarkdownPanel.Token>();
		var tokenLines = grammar.Tokenizer.TokenizeMultiLine(source);
		var lines = source.Split('\n');
		for (int i = 0; i < tokenLines.Count; i++)
		{
			var tokensOnLine = tokenLines[i];
			var line = lines[i];
			var underline = false;

			foreach (var token in tokensOnLine)
			{
				// A flag token toggles underline for the following tokens on its line and produces
				// no text itself. The flag is reset at each new line.
				if (token.Contains("meta.underline-flag"))
				{
					underline = !underline;
				}
				else
				{
					var text = SafeSubstring(line, token.StartIndex, token.EndIndex - token.StartIndex);
					var attrs = theme.Match(token.Scope);
					// An unset style gives null, Bold wins over Italic, and underline overrides
					// both. For example, Bold|Italic gives "Bold".
					var bold = attrs.FontStyle == FontStyle.Unset ? null : (attrs.FontStyle & FontStyle.Bold) != 0 ? "Bold" : (attrs.FontStyle & FontStyle.Italic) != 0 ? "Italic" : null;
					if (underline)
						bold = "Underline";

					list.Add(new MarkdownPanel.Token(text, attrs.Foreground ?? theme.Foreground, bold));
				}
			}

			list.Add(null);
		}

		tokens = list;
		return true;
	}

	private static string SafeSubstring(string value, int offset, int length)
	{
		// Clamps length to what remains. For value "abc", offset 1 and length 5, length becomes 2
		// and the result is "bc". A negative offset, or an offset past the end, returns "".
		length = Math.Min(length, value.Length - offset);
		return offset >= 0 && length > 0 ? value.Substring(offset, length) : "";
	}
}
