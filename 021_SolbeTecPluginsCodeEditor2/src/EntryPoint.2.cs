/*
 * Registers the script editor plugin command and, once the IDE has loaded, points the IDE's
 * search-and-replace, code publishing, drag-and-drop code input, save and markdown code-block
 * hooks at this text editor while its enabled option is on. When the option is off, it reactivates
 * CodePublisher. RefreshIDEIntegration runs at load and again whenever an options change names the
 * enabled key. The ids of the commands it registers are kept in a shared static list, so that
 * turning the option off can remove them. The public Function_ methods are the targets of those
 * commands, and the static callbacks handle saving, renames and code-block tokenising for other
 * panels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CorePlugins;
using CorePlugins.Attributes;
using Graphics.Text;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Core.Utils;
using SolbeTec.Plugins.CodeEditor2.GUI;
using SolbeTec.Plugins.CodeEditor2.Model;
using SolbeTec.Plugins.CodeEditor2.TextMate;
using SolbeTec.DnD;
using SolbeTec.DnD.Arguments;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Gadgets.Documents;
using SolbeTec.Plugins.CodeEditor2.Drivers;
using SolbeTec.Resources;
using SolbeTec.Utils;

namespace SolbeTec.Plugins.CodeEditor2
{
    public sealed class EntryPoint : IPlugin
    {
        public string Name => "CodeEditor2";

        public string FeatureFlag => "code-editor";

        public void Initialise(out List<PluginFunction> pluginCommands)
        {
            pluginCommands = new List<PluginFunction>();

            pluginCommands.Add(new PluginFunction("open_yy_script_editor", "open_script_editor", "Open the script editor", "create", typeof(CodeEditor2Module)));

            // Nothing to do here until externals are loaded
            Command.add(IDE_OnLoaded, "ide_loaded", "", "Initialize Code Editor 2");
        }

        public void Unload()
        {
        }

        private void IDE_OnLoaded()
        {
            TextEditorPanel.Initialize();
            RefreshIDEIntegration();
            // Re-runs the integration only when the change notification contains the enabled
            // option key, so toggling that option switches the hooks without a reload.
            TextEditorPanel.Options.OnChange.DoEveryTime(_ => {
                if (_.Contains("cloud.Code Editor 2.Enabled")) {
                    RefreshIDEIntegration();
                }
            });
        }
        
        /// <summary>
        /// Holds the ids returned by Command.add for the commands registered while enabled;
        /// ClearRegisteredCommands removes exactly these and then empties the list.
        /// </summary>
        private static readonly List<long> commandIds = new();

        private static void RefreshIDEIntegration()
        {
            if (IDE.IsCodeEditor2Enabled) {
                // Suppress the publisher even if the IDE code editor is active
                CodePublisher.SetActive(false);

                // Base plugin integration
                SearchReplace.Driver = new Drivers.SearchReplaceDriver2();
                CodePublisher2.Driver = new CodePublisher2Driver2();
                DnDCodeInput.ProxyType = typeof(DnDCodeInput2);
                SaveHelper.SaveCodeCallback = SaveCodeFile2;
                SaveHelper.SaveDnDCallback = SaveDnDFile2;
                MarkdownPanel.ResolveCodeBlockTokens = MarkdownPanel_ResolveCodeBlockTokens;
                DocumentHelper.OnDocumentPathUpdated.DoEveryTime(DocumentHelper_OnDocumentPathUpdated);
                IDE.OnProjectClosed.DoEveryTime(DocumentManager.CloseAll);

                RegisterCommand("ce_is_source_file_editable", (Func<string, bool>) Function_IsSourceFileEditable);
                RegisterCommand("ce_open_document", (Action<ResourceBase, int, int>) Function_OpenDocument);
                RegisterCommand("ce_refresh_document", (Action<string>) Function_RefreshDocument);
                RegisterCommand("ce_notify_filesystem_changed", (Action<string, string, bool>) Function_NotifyFilesystemChanged);
            } else {
                CodePublisher.SetActive(true);
                // Removes the same method-group handlers that the enabled branch added, so rename
                // and project-close events stop reaching this editor.
                DocumentHelper.OnDocumentPathUpdated.Remove(DocumentHelper_OnDocumentPathUpdated);
                IDE.OnProjectClosed.Remove(DocumentManager.CloseAll);
                ClearRegisteredCommands();
            }
        }

        private static void RegisterCommand(string command, Delegate del)
        {
            // The full command name gets a prefix, so "ce_open_document" is registered as
            // "yy_ce2_ce_open_document", with the unprefixed name passed as the second argument.
            var id = Command.add(del, "yy_ce2_" + command, command, "", "function");
            commandIds.Add(id);
        }

        private static void ClearRegisteredCommands()
        {
            foreach (var id in commandIds) {
                Command.remove(id);
            }
            commandIds.Clear();
        }

        // ===========================================================================
        // Commands for Base Plugin
        // ===========================================================================

        public static bool Function_IsSourceFileEditable(string path)
        {
            // A path counts as editable when at least one TextMate grammar is registered for its
            // file extension; no match gives false.
            return TextMateGrammarManager.GetAllViaFileExtension(path).Any();
        }

        public static void Function_OpenDocument(ResourceBase asset, int line, int column)
        {
            // Returns without moving any caret if no workspace can be opened or it holds no text
            // editor panel for the asset.
            var workspace = DocumentWorkspaceManager.OpenExistingOrNew(asset, null);
            if (workspace == null) {
                return;
            }
            
            var editor = workspace.GetPanelForAsset<TextEditorPanel>(asset);
            if (editor == null) {
                return;
            }

            editor.Cursor.Set(line, column, eCursorMode.Line);
            // The position is set first and then pushed onto the cursor history, so history
            // records the jump target.
            editor.Cursor.PushHistory();
        }

        public static void Function_RefreshDocument(string path)
        {
            var document = DocumentManager.FindDocument(path);
            if (document != null) {
                // Reloads the text before Refresh so the view shows the file's current contents;
                // paths with no open document are ignored.
                document.LoadFromDisk();
                document.Refresh();
            }
        }

        public static void Function_NotifyFilesystemChanged(string path, string text, bool openClose)
        {
            var extension = FileIO.GetExtension(path);
            // The scope is "source" followed directly by the extension, so a returned ".gml" gives
            // "source.gml".
            var scope = "source" + extension;

            var client = LanguageManager.GetLspClientForTmScope(scope);
            if (client != null) {
                // An open document is already known to the language server, so the temporary open
                // and close are skipped and only the change is sent.
                if (DocumentManager.FindDocument(path) != null) {
                    openClose = false;
                }

                if (openClose) {
                    client.OpenDocument(path, text, scope);
                }

                // Sends the whole text with all four position arguments at -1; for unopened files
                // this call sits between OpenDocument and CloseDocument.
                client.ChangeDocument(path, -1, -1, -1, -1, text);
                
                if (openClose) {
                    client.CloseDocument(path);
                }

                // Force caret to update after file is changed
                WindowManager.OnPostLayout.DoOnce(() => {
                    // Deferred until after the next layout pass, and it refreshes every open
                    // document once, not only the one for this path.
                    foreach (var doc in DocumentManager.GetOpenDocuments()) {
                        doc.Refresh();
                    }
                });
            }
        }

        // ===========================================================================
        // Callbacks
        // ===========================================================================

        static bool SaveCodeFile2(string filename, bool deleteIfEmpty, bool forceSave)
        {
            // Returns false, writing nothing, when the file has no open document, or when it has
            // no modifications and saving is not forced.
            var doc = DocumentManager.FindDocument(filename);
            if (doc == null) {
                return false;
            }

            if (!doc.Lines.Modified && !forceSave) {
                // No modification made, no save needed
                return false;
            }

            string text = doc.Lines.ToString();
            // Empty text with deleteIfEmpty deletes the file instead of writing it; each failed
            // file operation throws.
            if (deleteIfEmpty && string.IsNullOrEmpty(text)) {
                var success = FileIO.DeleteFile(filename);
                if (!success) {
                    throw new Exception("Unspecified Error in DeleteFile");
                }
            } else {
                // folder may not exist already for .data.json files
                // (.yy files are version controlled and will already exist)
                var success = FileIO.CreateFolder(FileAPIPath.GetDirectoryName(filename));
                if (!success) {
                    throw new Exception("Unspecified Error in CreateFolder");
                }
                success = FileIO.WriteTextFile(filename, text);
                if (!success) {
                    throw new Exception("Unspecified Error in WriteTextFile");
                }
            }

            // Resets the modified baseline once, on the next project-saved event; both event
            // arguments are ignored, so the reset happens whatever they carry.
            IDE.OnProjectSaved.DoOnce((bool _, Exception _) =>
            {
                doc.Lines.MarkCurrentStateAsOriginal();
            });

            return true;
        }

        static bool SaveDnDFile2(string filename, bool deleteIfEmpty)
        {
            // Looks the reference up by the filename as given, then by its macro-expanded form.
            var dnd = DocumentRef.Get(filename) ?? DocumentRef.Get(MacroExpansion.Expand(filename));
            if (dnd != null) {
                dnd.ClearModified();
                // Serialises the module's nodes to text; an open text document for the same file
                // then receives that text, so the following save writes the node data.
                var text = DnDManager.SaveToString(DnDManager.FindModule(dnd.DocumentFile).GetDndNodes());
                var doc = DocumentManager.FindDocument(filename);
                doc?.Lines.SetText(text, false);
            }
            
            // Continue with standard save as well, in case there are any scripts open
            return SaveCodeFile2(filename, deleteIfEmpty, false);
        }

        static void DocumentHelper_OnDocumentPathUpdated(string _previousFile, string _newFile)
        {
            var doc = DocumentManager.FindDocument(_previousFile);
            if (doc == null) {
                return;
            }

            // Throw event so that links can update their file path if they are within the project directory
            if (doc.Link.Resource is IProvideText prov) {
                // Clears event suppression just long enough to raise the "name" change, then
                // restores the previous setting.
                var suppressed = doc.Link.Resource.EventsSuppressed;
                doc.Link.Resource.EventsSuppressed = false;
                doc.Link.Resource.Throw_Change("name");
                doc.Link.Resource.EventsSuppressed = suppressed;
            } else {
                // Resources that do not provide text are reopened on the language server instead.
                doc.ReopenDocumentOnServer();
            }
        }

        static bool MarkdownPanel_ResolveCodeBlockTokens(string source, string langId, out IReadOnlyList<MarkdownPanel.Token> tokens, out HbFontFace font)
        {
            // Without a grammar for "source." plus the language id (for example "source.json"),
            // both outputs are null and false tells the caller to skip tokenising.
            var grammar = TextMateGrammarManager.GetFirstViaScopeName("source." + langId);
            if (grammar == null) {
                tokens = null;
                font = null;
                return false;
            }

            var theme = TextEditorPanel.Theme.TmTheme;
            // The font comes from matching the theme with a null scope.
            TextEditorPanel.Theme.MatchRule(null, out _, out _, out font, out _);

            var mdTokens = new List<MarkdownPanel.Token>();
            var tokenLines = grammar.Tokenizer.TokenizeMultiLine(source);
            var sourceLines = source.Split('\n');
            // Token lines are indexed into the split source lines, pairing the i-th token line
            // with the i-th source line.
            for (var i = 0; i < tokenLines.Count; i++) {
                var tokenLine = tokenLines[i];
                var sourceLine = sourceLines[i];

                // Underline state resets at each line, and each flag token toggles it without
                // emitting text.
                bool underline = false;
                foreach (var token in tokenLine) {
                    // Handle flags
                    if (token.Contains("meta.underline-flag")) {
                        underline = !underline;
                        continue;
                    }

                    // Regular token
                    var text = SafeSubstring(sourceLine, token.StartIndex, token.EndIndex - token.StartIndex);

                    var style = theme.Match(token.Scope);
                    bool styleSet = style.FontStyle != FontStyle.Unset;
                    bool bold = styleSet && style.FontStyle.HasFlag(FontStyle.Bold);
                    bool italic = styleSet && style.FontStyle.HasFlag(FontStyle.Italic);

                    // Bold takes precedence over Italic, and underline overrides both, so a bold
                    // italic token between flags gets "Underline".
                    string className = null;
                    if (bold) {
                        className = "Bold";
                    } else if (italic) {
                        className = "Italic";
                    }

                    if (underline) {
                        className = "Underline";
                    }
                    
                    // Tokens with no foreground in their matched style use the theme's foreground.
                    mdTokens.Add(new MarkdownPanel.Token(text, style.Foreground ?? theme.Foreground, className));
                }
                // newline at end of each line
                mdTokens.Add(null);
            }

            tokens = mdTokens;
            return true;
        }
        
        private static string SafeSubstring(string value, int offset, int length)
        {
            // Clamps the length to the text left after offset: "abc" with offset 1 and length 5
            // gives "bc". An offset at or past the end, or a negative offset, gives "".
            length = Math.Min(length, value.Length - offset);
            if (offset >= 0 && length > 0) {
                return value.Substring(offset, length);
            }
            return "";
        }
    }
}
