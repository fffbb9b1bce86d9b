using System;
using System.Collections.Generic;
using System.Linq;
using CorePlugins;
using CorePlugins.Attributes;
using SolbeTec.GUI;
using SolbeTec.Plugins.CodeEditor2;
using SolbeTec.Plugins.CodeEditor2.GUI;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Resources;
using SolbeTec.Plugins.CodeEditor2.Model;
using SolbeTec.Utils;

namespace SolbeTec.Plugins.ScriptEditor2
{
    public sealed class EntryPoint: IPlugin
    {
        public string Name => "ScriptEditor2";
        public string FeatureFlag => "";

		public void Initialise(out List<PluginFunction> pluginCommands)
		{
			pluginCommands = new List<PluginFunction>();
			// The second identifier must match OpenCommand, "open_script_editor".
			pluginCommands.Add(new PluginFunction("open_yy_script_editor", "open_script_editor", "Open the script editor", "create", typeof(ScriptEditor2Module)));
		}

		public void Unload()
		{
		}
	}

	[Module("Script Editor 2", "Manages all scripts being edited")]
	internal class ScriptEditor2Module : IProvideIDE, IDisposable, IShortcutContext, IResourceEditor
	{
		public ModulePackage Package { get; private set; }
		public string OpenCommand => "open_script_editor";

        public void Initialise(ModulePackage ide)
		{
			// When the text editor panel is disabled, this returns before Package is set or the
			// module is deactivated.
			if (!TextEditorPanel.IsEnabled) return;

			Package = ide;

			// We need at least one param, the resource...
			if (ide.Params != null)
			{
				// The first param is treated as a list of resources and only its first entry is
				// opened; an empty list opens nothing.
				if (((IReadOnlyList<ResourceBase>)ide.Params[0]).ElementAtOrDefault(0) is ResourceBase resource)
				{
					var editor = DocumentWorkspaceManager.OpenExistingOrNew(resource);
					if (editor != null)
					{
						editor.ActiveWindow.RefreshView(true);
						ide.WindowManager.SetFocus(editor, true);

						// We might have a search result to scroll to
						if ((ide.Params.ElementAtOrDefault(1) is SearchReplace.Result result))
						{
							// Search for the relevant panel in the DocumentWorkspace (so we can select the relevant file/subresource content)
							GUIBase panel = editor.GetPanelForAsset<GUIBase>(result.subresource ?? result.resource);

							// Deferring until post-layout because:
							// a) scrolling to the cursor needs to know the panel's dimensions to be correct
							// b) in the case of a project-wide search, the target in the UI hasn't been created yet
							WindowManager.OnPostLayout.DoOnce(() =>
							{
								// We need to focus what we're scrolling to, AFTER we've focused the editor so window focus works
								ide.WindowManager.SetFocus(panel, true);
								if (panel is TextEditorPanel textEditor)
								{
									// Set the cursor and selection to the start of our search result
									if (!string.IsNullOrEmpty(result.matched))
									{
										// Placing the cursor at charNum + matched.Length leaves it
										// at the end of the match, so the selection set next runs
										// from the match start up to the cursor.
										textEditor.Cursor.Set(result.lineNum, result.charNum + result.matched.Length, eCursorMode.Line);
										textEditor.Selection.Set(result.lineNum, result.charNum, result.charNum + result.matched.Length);
									}
									else
									{
										// An empty or null match has no text to select, so only
										// the cursor moves, to the match start.
										textEditor.Cursor.Set(result.lineNum, result.charNum, eCursorMode.Line);
									}

									textEditor.Cursor.ScrollToCursor();
								}
								else if (result.isDnd)
								{
									Command.execute("highlight_dnd_search_result", result);
								}
							});
						}
					}
				}
			}

			// This runs whether or not anything was opened, so every call ends with the module
			// deactivated.
			PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
		}

        public void Dispose()
		{
		}

        public IReadOnlyList<ResourceBase> GetResourceIds()
        {
            // This lists one resource per open editor, so a resource shows up as often as its
            // editors do.
            return DocumentWorkspaceManager.GetOpenEditors().Select(x => x.Resource).ToList();
        }
    }
}
