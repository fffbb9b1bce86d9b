/*
 * Answers code-editor queries and edits for the current project through the language server client
 * chosen by the project's language, and keeps an event label in step with the moniker cache.
 * Symbol lookups, completion and navigation send a workspace symbol request and match names
 * exactly; a missing client or a thrown exception yields false, an empty list or no action.
 * Appending writes the script file through a source-control action while the project watcher
 * ignores the asset, then reopens the editor and inserts the same text into an open panel's
 * buffer.
 */
using System.Threading.Tasks;
using SolbeTec.Plugins.CodeEditor2.Buffer;
using SolbeTec.Plugins.CodeEditor2.GUI;
using SolbeTec.Plugins.CodeEditor2.TextMate;
using SolbeTec.Resources;
using Command = SolbeTec.Plugins.Command;
using System.Linq;
using System.Collections.Generic;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI;
using System;
using SolbeTec.Plugins.CodeEditor2;
using SolbeTec.FileAPI;
using static SolbeTec.Utils.SearchReplace;

namespace SolbeTec.Plugins.CodeEditor2.Drivers
{
	public sealed class CodePublisher2Driver2 : ICodePublisher2Driver
	{
		public async Task<bool> IsSymbolDefined(string symbolName)
		{
			// An ECMA project asks for the "source.js" client, any other for "source.gml"; with no
			// client the symbol counts as undefined.
			LspClient client = LanguageManager.GetLspClientForTmScope("source." + (ProjectManager.Current.isEcma ? "js" : "gml"));
			if (client == null)
				return false;
			try
			{
				// Only an exact name match counts as defined; any exception from the request also
				// reports false.
				return (await client.AsyncRequestWorkspaceSymbols(symbolName)).Any(x => x.Name == symbolName);
			}
			catch
			{
				return false;
			}
		}

		public async Task<IReadOnlyList<FendaRen.CodeCompItem>> GetCodeCompletionList(string candidate)
		{
			LspClient client = LanguageManager.GetLspClientForTmScope("source." + (ProjectManager.Current.isEcma ? "js" : "gml"));
			if (client == null)
				return Array.Empty<FendaRen.CodeCompItem>();
			try
			{
				// Only Function symbols become completion items, each typed as a script with "()"
				// appended. ToList runs inside the try, so failures during enumeration also return
				// the empty array.
				return (await client.AsyncRequestWorkspaceSymbols(candidate))
					.Where(x => x.Kind == OmniSharp.Extensions.LanguageServer.Protocol.Models.SymbolKind.Function)
					.Select(x => new FendaRen.CodeCompItem(FendaRen.Config.eSymbolType.eScript, x.Name, "()", null))
					.ToList();
			}
			catch
			{
				return Array.Empty<FendaRen.CodeCompItem>();
			}
		}

		public bool AppendToExistingScript(GMScript asset, string _fileContents)
		{
			string path = asset.GetFullScriptPath();
			// An empty path means there is no script file to extend.
			if (path.Length == 0)
				return false;

			var editorPanel = DocumentWorkspaceManager.FindEditor(asset)?.GetPanelForAsset<TextEditorPanel>(asset);
			
			string? fileContents = editorPanel?.Document.Lines.ToString();
			// Text from an open editor is preferred so unsaved edits survive. Without a panel, or
			// with an empty one, the file is read from disk and wait() blocks until the callback
			// runs. The error callback does nothing, so a failed read leaves fileContents as it
			// was.
			if (string.IsNullOrEmpty(fileContents))
			{
				SolbeTec.FileAPI.FileSystem.ReadText(path,
					(_result, _userData) =>
					{
						fileContents = (string)_result;
					},
					(a, b, c) =>
					{  }
				).wait();
			}
			if (fileContents == null)
				return false;

			// Two newlines leave a blank line between the old and new text, e.g. "a" and "b"
			// become "a", a blank line, then "b".
			string fileContentsSeparator = Environment.NewLine + Environment.NewLine;
			string extended = fileContentsSeparator + _fileContents;
			string newScript = fileContents + extended;
			
			// Save linked script file.
			GMProject project = asset.project;
			// The watcher ignores the asset until the save action has ended, and only then is it
			// unignored.
			project.Watcher.IgnoreResource(asset);
			SourceControlAction action = new SourceControlAction("SourceControlAction:SaveModel", null);
			action.SaveTextFile(path, newScript);
			action.End(true);
			project.Watcher.UnignoreResource(asset);

			// Reopen resource anew.
			ResourcesHelper.OpenResourceEditor(asset);
			
			// The open buffer gets the same separator and text at the end of its last line (index
			// Count - 1, column equal to that line's length), wrapped in an edit begun with the
			// panel's selection and cursor.
			if (editorPanel != null)
			{
				// Update in-memory file...
				TextEditInfo info = editorPanel.Document.Lines.BeginEdit(false, editorPanel.Selection, editorPanel.Cursor);
				editorPanel.Document.Lines.Insert2(editorPanel.Document.Lines.Count - 1, editorPanel.Document.Lines[^1].Length, extended);
				info.End();
			}

			return true;
		}

		public void GoToSymbol(string symbolName)
		{
			try
			{
				LspClient client = LanguageManager.GetLspClientForTmScope("source." + (ProjectManager.Current.isEcma ? "js" : "gml"));
				if (client == null)
					return;
				// Blocks on the request via Result and takes the first exact-name match; any
				// exception ends the method silently through the catch.
				var symbol = client.AsyncRequestWorkspaceSymbols(symbolName).Result.FirstOrDefault(x => x.Name == symbolName);
				if (symbol == null)
					return;
				var symbolTarget = symbol.Location;
				// The symbol's URI becomes a file path, which must resolve to a project asset;
				// otherwise navigation stops.
				ResourceBase syms = LanguageManager.ResolveAssetFromPath(symbolTarget.Location.Uri.GetFileSystemPath());
				if (syms == null)
					return;
				
				// The editor opens on the resolved asset with its parent as the resource, at the
				// start line and character of the symbol's range, which LSP numbers from zero.
				Command.execute("open_script_editor", new object[]
				{
					new List<ResourceBase>() { syms },
					new Result()
					{
						subresource = syms,
						resource = syms.parent,
						lineNum = symbolTarget.Location.Range.Start.Line,
						charNum = symbolTarget.Location.Range.Start.Character,
					},
				});
			}
			catch
			{
			}
		}
		
		public void HookCodeDescription(Label _labelDesc, GMObject _obj, GMEvent _ev, GUIBase _gadget, string _parentObjectName)
		{
			// Reacts to a change for this event only; a null doc means "refresh from the cache",
			// and any other resource is ignored.
			void onMonikerChanged(ResourceBase? doc, string? result)
			{
				try
				{
					string monikerDescription;
					if (doc == _ev)
					{
						monikerDescription = result ?? "";
					}
					else if (doc == null && MonikerCache.TryGetValue(_ev, out string desc))
					{
						monikerDescription = desc;
					}
					else
					{
						return;
					}
					
					// Visible only if we need it.
					_labelDesc.RequestDisabled = string.IsNullOrWhiteSpace(monikerDescription);
					// A blank description disables the label and clears it; otherwise "Step" is
					// shown as " - Step".
					_labelDesc.Caption = !string.IsNullOrWhiteSpace(monikerDescription)
						? " - " + monikerDescription
						: string.Empty;
				}
				catch
				{ }
			}
			// The handler is removed when the label is destroyed, so the subscription lasts only
			// as long as the label.
			MonikerCache.OnMonikerChanged.DoEveryTime(onMonikerChanged);
			_labelDesc.OnDestroyed.DoOnce((_) =>
			{
				MonikerCache.OnMonikerChanged.Remove(onMonikerChanged);
			});

			// The initial call with a null doc shows any description already cached; with no cache
			// entry the label is left as it is.
			onMonikerChanged(null, null);
		}
	}
}
