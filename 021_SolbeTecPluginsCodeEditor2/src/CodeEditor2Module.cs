/*
 * Opens code editor workspaces for the resources passed in a module package. When a search result
 * comes with them, it moves the caret and selection to the match once layout has finished.
 * Initialise stores the package before anything else, so the bookmark function can reach the
 * window manager even when the editor is disabled and nothing is opened. The list of open
 * resources comes from the workspace manager. A bookmark is taken from whichever text editor panel
 * currently has focus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CorePlugins.Attributes;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Plugins;
using SolbeTec.Plugins.CodeEditor2.GUI;
using SolbeTec.Plugins.CodeEditor2.Model;
using SolbeTec.Resources;
using SolbeTec.Utils;
using static SolbeTec.Utils.SearchReplace;

namespace SolbeTec.Plugins.CodeEditor2
{
    [Module("Code Editor 2", "Manages all scripts being edited")]
    public sealed class CodeEditor2Module : IProvideIDE, IDisposable, IShortcutContext, IResourceEditor
    {
        public ModulePackage Package { get; private set; }

        public string OpenCommand => "open_script_editor";


        public void Initialise(ModulePackage ide)
        {
            // Package is stored before the enabled check, so it is set even when the editor is
            // disabled and the method returns early.
            Package = ide;
            if (!IDE.IsCodeEditor2Enabled)
            {
                return;
            }

            if (ide.Params != null)
            {
                // Params layout: index 0 must be a resource list, or the cast throws. Index 1 is
                // an optional search result. Index 2 is an optional tab item whose containing
                // desktop picks the target window; without it, windowIndex is -1.
                var resources = (IReadOnlyList<ResourceBase>)ide.Params[0];
                TabItem tabItem = ide.Params.Length > 2 ? ide.Params[2] as TabItem : null;
                int windowIndex = tabItem == null ? -1 : ide.WindowManager.FindContainingDesktop(tabItem);
                foreach (var resource in resources)
                {
                    if (resource == null)
                    {
                        continue;
                    }

                    var workspace = DocumentWorkspaceManager.OpenExistingOrNew(resource, null, windowIndex);
                    if (workspace != null)
                    {
                        workspace.Owner = this;
                        workspace.ActiveWindow.RefreshView(true);
                        ide.WindowManager.SetFocus(workspace);
                        // The search result is read inside the loop, so with several resources
                        // each opened workspace schedules its own jump to the match.
                        SearchReplace.Result searchResult = ide.Params.ElementAtOrDefault(1) as SearchReplace.Result;
                        if (searchResult != null)
                        {
                            GUIBase foundGadget = workspace.GetPanelForAsset<GUIBase>(searchResult.subresource ?? searchResult.resource);

                            // Runs once, after the next layout pass. The panel may have been
                            // destroyed by then, which is why the Destroyed check comes first.
                            WindowManager.OnPostLayout.DoOnce(() =>
                            {
                                ide.WindowManager.SetFocus(foundGadget);
                                if (foundGadget is TextEditorPanel panel && !panel.Destroyed)
                                {
                                    if (!string.IsNullOrEmpty(searchResult.matched))
                                    {
                                        panel.Cursor.Set(searchResult.lineNum, searchResult.charNum + searchResult.matched.Length, eCursorMode.Line);
                                        panel.Selection.Set(searchResult.lineNum, searchResult.charNum, searchResult.charNum + searchResult.matched.Length);
                                    }
                                    else
                                    {
                                        panel.Cursor.Set(searchResult.lineNum, searchResult.charNum, eCursorMode.Line);
                                    }
                                    panel.Cursor.ScrollToCursor(eCursorMoveType.CentreInView);
                                }
                                else if (searchResult.isDnd)
                                {
                                    // Results that land on a non-text panel are highlighted
                                    // through a command, and only when they are drag-and-drop
                                    // results.
                                    Command.execute("highlight_dnd_search_result", searchResult);
                                }
                            });

                        }
                    }
                }
            }
        }

        public void Dispose()
        {
        }

        public IReadOnlyList<ResourceBase> GetResourceIds()
        {
            return DocumentWorkspaceManager.GetOpenEditors().Select(x => x.Resource).ToList();
        }

        [PluginFunction("set_bookmark", "", "Set a bookmark", "function", null)]
        public Document2Bookmark Function_SetBookmark()
        {
            // The focused gadget is preferred, with the active window as the fallback. A workspace
            // yields its active panel only if that panel is a text editor; a bare text editor is
            // used directly; anything else returns null.
            GUIBase active = Package.WindowManager.ActiveGadget ?? Package.WindowManager.ActiveWindow;
            switch (active)
            {
                case DocumentWorkspace host when host.ActivePanel is TextEditorPanel newActive:
                    return new Document2Bookmark(newActive.Document.Link, newActive.Cursor.Line);
                case TextEditorPanel textEditor:
                    return new Document2Bookmark(textEditor.Document.Link, textEditor.Cursor.Line);
            }

            return null;
        }
    }
}
