/*
 * Opens a code editor workspace for the first resource passed in the package params, takes
 * ownership of it, refreshes and focuses it. When a search result is also passed, it waits for the
 * next layout pass, then focuses the matching panel and places the cursor on the match, or hands a
 * DnD result to a command. It also lists the resources of open editors and builds bookmarks from
 * whichever text editor is active.
 */
using CorePlugins.Attributes;
using GMLParserLibrary;
using GMLParserLibrary.Analysis.Semantics;
using SolbeTec.GUI;
using SolbeTec.Managers;
using SolbeTec.Plugins.CodeEditor2.GUI;
using SolbeTec.Plugins.CodeEditor2.Model;
using SolbeTec.Plugins.CodeEditor2.View;
using SolbeTec.Resources;
using SolbeTec.Utils;
using SolbeTec.Utils.Document;
using SolbeTec.Utils.Document2;

namespace SolbeTec.Plugins.CodeEditor2
{
	[Module("Code Editor 2", "Manages all scripts being edited")]
	public sealed class CodeEditor2Module : IProvideIDE, IResourceEditor
	{
		public ModulePackage Package { get; private set; }

		public void Initialise(ModulePackage ide)
		{
			Package = ide;

			// Package is stored before this early return, so Function_SetBookmark still works when
			// nothing is opened.
			if (!IDE.IsCodeEditor2Enabled || ide.Params == null)
				return;

			// Params[0] must be a list of resources and only its first entry is opened; an empty
			// list gives null and returns.
			ResourceBase resource = ((IReadOnlyList<ResourceBase>)ide.Params[0]).ElementAtOrDefault(0);
			if (resource == null)
				return;

			DocumentWorkspace doc = DocumentWorkspaceManager.OpenExistingOrNew(resource);
			if (doc == null)
				return;

			doc.Owner = this;
			doc.ActiveWindow.RefreshView();

			ide.WindowManager.SetFocus(doc);

			if (ide.Params.ElementAtOrDefault(1) is not SearchReplace.Result searchResult)
				return;

			// Kind of awkward, but this only needs to be done if we are instantly opening the required code editor window and want to jump to a certain position
			GUIBase panel = doc.GetPanelForAsset<GUIBase>(searchResult.subresource ?? searchResult.resource);
			// Runs once, after the next layout, so focusing and centring the cursor happen after
			// the window has been laid out.
			WindowManager.OnPostLayout.DoOnce(() =>
			{
				ide.WindowManager.SetFocus(panel);

				// Destroyed is checked because the panel may have closed before this callback
				// runs.
				if (panel is TextEditorPanel editorPanel && !editorPanel.Destroyed)
				{
					if (!string.IsNullOrEmpty(searchResult.matched))
					{
						// Example: a match of "foo" at char 4 puts the cursor at 7 and selects
						// chars 4 to 7 on that line.
						editorPanel.Cursor.Set(searchResult.lineNum, searchResult.charNum + searchResult.matched.Length, eCursorMode.Line);
						editorPanel.Selection.Set(searchResult.lineNum, searchResult.charNum, searchResult.charNum + searchResult.matched.Length);
					}
					else
					{
						editorPanel.Cursor.Set(searchResult.lineNum, searchResult.charNum, eCursorMode.Line);
					}

					editorPanel.Cursor.ScrollToCursor(eCursorMoveType.CentreInView);
				}
				else if (searchResult.isDnd)
				{
					Command.execute("highlight_dnd_search_result", searchResult);
				}
			});
		}

		public void Dispose()
		{
		}

		public string OpenCommand => "open_script_editor";

		public IReadOnlyList<ResourceBase> GetResourceIds() => DocumentWorkspaceManager.GetOpenEditors().Select(x => x.Resource).ToList();

		[PluginFunction("set_bookmark", "", "Set a bookmark", "function")]
		public Document2Bookmark? Function_SetBookmark()
		{
			// Uses the focused gadget if there is one, otherwise the active window.
			GUIBase panel = Package.WindowManager.ActiveGadget ?? Package.WindowManager.ActiveWindow;

			// A workspace gives its active text panel, a text panel is used directly, and anything
			// else yields no bookmark.
			return panel switch {
				DocumentWorkspace docWorkspace when docWorkspace.ActivePanel is TextEditorPanel textEditorPanel => new Document2Bookmark(textEditorPanel.Document.Link, textEditorPanel.Cursor.Line),
				TextEditorPanel textEditorPanel => new Document2Bookmark(textEditorPanel.Document.Link, textEditorPanel.Cursor.Line),
				_ => null,
			};
		}
	}
}
