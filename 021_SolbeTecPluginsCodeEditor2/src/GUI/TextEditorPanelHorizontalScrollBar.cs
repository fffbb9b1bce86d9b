/*
 * Turns the horizontal scroll bar of a document window into a strip holding a zoom dropdown, the
 * scroll arrows and slider, an overwrite indicator, a line/column readout and a language label,
 * laid out in a seven-column grid. The bar subscribes to the window's active-panel changes to move
 * its cursor-moved handler onto the focused text editor and refresh the captions. It also
 * subscribes to layout updates to keep the dropdown and OVR label in step with the static zoom
 * factor and the editor's overwrite mode. Right-clicking the language label builds a context menu
 * of grammars and conversion targets. Each menu choice goes through SetDocumentLanguage, which
 * either flips the DnD type between GML and GML Visual, renames the source file to another valid
 * scope's extension, or updates a shader's type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SolbeTec.Compiler;
using SolbeTec.DnD;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;
using SolbeTec.GUI.Styles;
using SolbeTec.Plugins.CodeEditor2.GUI;
using SolbeTec.Plugins.CodeEditor2.Components;
using SolbeTec.Plugins.CodeEditor2.Model;
using SolbeTec.Plugins.CodeEditor2.TextMate;
using SolbeTec.Resources;
using Utils = SolbeTec.Core.Utils;

namespace SolbeTec.Plugins.CodeEditor2.GUI
{
    internal class TextEditorPanelHorizontalScrollBar : ScrollBar, IGadget
    {
        /// <summary>
        /// Zoom percentages, in the same order as the dropdown items, so a combo index maps
        /// straight to an array index; a factor not in this list, such as 1.25 (125), makes
        /// Array.IndexOf return -1.
        /// </summary>
        private static readonly float[] ZoomLevels = new float[] { 25, 50, 75, 100, 150, 200, 400 };

        public bool LanguageDropdownEnabled { get; set; }
        /// <summary>
        /// Last zoom factor seen by Window_OnLayoutUpdated, used to notice when the static zoom
        /// factor changed since the previous layout pass.
        /// </summary>
        private float prevZoomFactor;
        /// <summary>
        /// Set just before a programmatic selection so the selection handler skips one change
        /// instead of writing the same zoom back; the handler clears it again.
        /// </summary>
        private bool cbZoom_suppress;
        private readonly ComboBox cbZoom;
        private readonly Label lLineColumn;
        private readonly Label lTabSpace;
        private readonly Label lOvr;
        private readonly Label lLanguage;
        private readonly DocumentWindow window;

        public TextEditorPanelHorizontalScrollBar(DocumentWindow window) : base(eGUIDirection.Horizontal, "scrollbar")
        {
            this.window = window ?? throw new ArgumentNullException(nameof(window));
            // Lets child controls sit between the arrow buttons, which the grid below relies on.
            ScrollBarFlags |= eScrollBarFlags.ControlsBetweenArrows;
            LanguageDropdownEnabled = true;
            prevZoomFactor = TextEditorPanel.ZoomFactor;

            // The base arrows and slider are detached here so they can be re-added inside grid
            // cells 1 to 3, between the extra status controls.
            RemoveGadget(ScrollButtons[0]);
            RemoveGadget(ScrollButtons[1]);
            RemoveGadget(Slider);

            // Columns, left to right: zoom, left arrow, slider, right arrow, OVR, line/column,
            // language.
            var grid_container = new Grid(7, 1, "grid_container")
            {
                Height = GUIMeasurement.Percentage(100),
                Width = GUIMeasurement.Percentage(100)
            };
            grid_container.GridRowLayout[0] = new GridLayout(14, eGridLayoutMode.Auto);
            grid_container.GridColumnLayout[0] = new GridLayout(1, eGridLayoutMode.Pixels);
            grid_container.GridColumnLayout[1] = new GridLayout(1, eGridLayoutMode.Pixels);
            // Only the slider column uses star mode, so it takes whatever width the fixed-size
            // columns leave.
            grid_container.GridColumnLayout[2] = new GridLayout(1, eGridLayoutMode.Star);
            grid_container.GridColumnLayout[3] = new GridLayout(1, eGridLayoutMode.Pixels);
            grid_container.GridColumnLayout[4] = new GridLayout(1, eGridLayoutMode.Pixels);
            grid_container.GridColumnLayout[5] = new GridLayout(1, eGridLayoutMode.Pixels);
            grid_container.GridColumnLayout[6] = new GridLayout(1, eGridLayoutMode.Pixels);
            AddChildGadget(grid_container);

            cbZoom = new ComboBox
            {
                AutoHeight = false,
                Left = GUIMeasurement.NativePixels(0),
                Width = GUIMeasurement.DpiPixels(70),
                Height = GUIMeasurement.DpiPixels(14),
                MarginRight = GUIMeasurement.DpiPixels(8)
            };
            // Maps the chosen dropdown item to TextEditorPanel.ZoomFactor, which is static and
            // therefore shared by every text editor.
            cbZoom.OnSelectionChange.DoEveryTime(x =>
            {
                if (cbZoom_suppress)
                {
                    cbZoom_suppress = false;
                    return;
                }

                var index = cbZoom.GetSelectedItemIndex();
                // A missing or out-of-range selection, such as -1, resets the zoom to 1, which is
                // 100%.
                if (index < 0 || index >= ZoomLevels.Length)
                {
                    TextEditorPanel.ZoomFactor = 1;
                    return;
                }

                // For example, index 4 gives 150 / 100 = 1.5.
                TextEditorPanel.ZoomFactor = ZoomLevels[index] / 100f;
            });
            // Items are added in ZoomLevels order, which keeps the item index equal to the array
            // index used by the handler above.
            foreach (var zoom in ZoomLevels)
            {
                cbZoom.AddItem(new Label($"{zoom}%")
                {
                    FontSize = 8
                });
            }
            // Preselects the current zoom; a factor of 2 gives 200, which is index 5. The suppress
            // flag is not set for this call.
            cbZoom.SelectionListBox.SelectListItem(Array.IndexOf(ZoomLevels, (int) (TextEditorPanel.ZoomFactor * 100)), true);

            lLineColumn = new Label
            {
                Height = GUIMeasurement.DpiPixels(14),
                MinWidth = GUIMeasurement.DpiPixels(85),
                WordWrap = false,
                AutoEllipsis = false,
                FontSize = 8,
                Left = GUIMeasurement.DpiPixels(8),
                MarginRight = GUIMeasurement.DpiPixels(8),
                AutoSize = false
            };
            // Without this flag the label would not receive the hover, leave and click events
            // wired below.
            lLineColumn.GUIFlags |= eGUIFlags.MouseInputEnabled;
            // Hovering shows a half-transparent white background; DirtyLayout makes the change
            // appear.
            lLineColumn.OnMouseOver.DoEveryTime((_f, _f1, _eMouseButtons) =>
            {
                lLineColumn.BGColour = new Core.Utils.Colour(255, 255, 255, 128);
                DirtyLayout();
            });
            lLineColumn.OnLeave.DoEveryTime((_f, _f1, _eMouseButtons) =>
            {
                lLineColumn.BGColour = null;
                DirtyLayout();
            });
            lLineColumn.OnMouseDown.DoEveryTime((_f, _f1, button) =>
            {
                // Only a right click acts, and the null-conditional calls make it do nothing when
                // the active panel is not a text editor or has no go-to-line component.
                if (button == Core.Utils.eMouseButtons.Right)
                {
                    (window.ActivePanel as TextEditorPanel)?.GetComponent<GoToLineComponent>()?.ShowDialog();
                }
            });

            // Auto-sized so the caption can grow to fit the grammar name set in
            // DocumentWindow_OnActivePanelChanged.
            lLanguage = new Label
            {
                Height = GUIMeasurement.DpiPixels(14),
                MinWidth = GUIMeasurement.DpiPixels(30),
                WordWrap = false,
                AutoEllipsis = false,
                AutoSize = true,
                FontSize = 8
            };
            lLanguage.GUIFlags |= eGUIFlags.MouseInputEnabled;
            lLanguage.OnMouseOver.DoEveryTime(Language_OnMouseOver);
            lLanguage.OnLeave.DoEveryTime(Language_OnMouseLeave);
            lLanguage.OnMouseDown.DoEveryTime(Language_OnMouseDown);

            // Starts disabled (greyed) and is enabled only while the active editor is in overwrite
            // mode.
            lOvr = new Label()
            {
                Width = GUIMeasurement.DpiPixels(24),
                Caption = "OVR",
                FontSize = 8,
                Left = GUIMeasurement.DpiPixels(8),
                MarginRight = GUIMeasurement.DpiPixels(8),
                AutoEllipsis = false,
                WordWrap = false,
                RequestDisabled = true,
                AutoSize = false
            };

            // The slider is still the base class's gadget, so its margins can be set after it was
            // detached above.
            Slider.MarginLeft = GUIMeasurement.DpiPixels(6);
            Slider.MarginRight = GUIMeasurement.DpiPixels(6);

            grid_container[0, 0].AddChildGadget(cbZoom);
            grid_container[1, 0].AddChildGadget(ScrollButtons[0]);
            grid_container[2, 0].AddChildGadget(Slider);
            grid_container[3, 0].AddChildGadget(ScrollButtons[1]);
            grid_container[4, 0].AddChildGadget(lOvr);
            grid_container[5, 0].AddChildGadget(lLineColumn);
            grid_container[6, 0].AddChildGadget(lLanguage);

            // The active-panel handler is also called once directly, with no old focus, so the
            // captions are filled for the panel already active at construction.
            window.OnLayoutUpdate.DoEveryTime(Window_OnLayoutUpdated);
            window.Workspace.OnActivePanelChanged.DoEveryTime(DocumentWindow_OnActivePanelChanged);
            DocumentWindow_OnActivePanelChanged(window.ActivePanel, null);
        }

        public override void Destroy()
        {
            // Unhooks from the workspace so it no longer calls into this destroyed bar.
            window.Workspace.OnActivePanelChanged.Remove(DocumentWindow_OnActivePanelChanged);
            base.Destroy();
        }

        private void Window_OnLayoutUpdated(bool _b, Core.Utils.rect _rect, Core.Utils.rect _rect1)
        {
            // The epsilon comparison catches zoom changes made anywhere else. The dropdown is then
            // reselected with the suppress flag set, so the handler does not write the zoom back.
            if (Math.Abs(prevZoomFactor - TextEditorPanel.ZoomFactor) > float.Epsilon)
            {
                cbZoom_suppress = true;
                cbZoom.SelectionListBox.SelectListItem(Array.IndexOf(ZoomLevels, (int) (TextEditorPanel.ZoomFactor * 100)), true);
            }
            prevZoomFactor = TextEditorPanel.ZoomFactor;

            // The overwrite state is re-read on every layout update because no overwrite-change
            // event is subscribed here.
            if (window.ActivePanel is TextEditorPanel editor)
            {
                lOvr.RequestDisabled = !editor.OverwriteMode;
            }
        }

        private void Language_OnMouseLeave(float _f, float _f1, Core.Utils.eMouseButtons _eMouseButtons)
        {
            // When the dropdown is turned off, the label gives no hover feedback and opens no
            // menu.
            if (!LanguageDropdownEnabled) return;

            lLanguage.BGColour = null;
            DirtyLayout();
        }

        private void Language_OnMouseOver(float _f, float _f1, Core.Utils.eMouseButtons _eMouseButtons)
        {
            if (!LanguageDropdownEnabled) return;

            lLanguage.BGColour = new Core.Utils.Colour(255, 255, 255, 128);
            DirtyLayout();
        }

        private void Language_OnMouseDown(float mousex, float mousey, Core.Utils.eMouseButtons button)
        {
            if (!LanguageDropdownEnabled) return;

            // The menu is built fresh on each right click from the document's current grammar and
            // file.
            if (button == Core.Utils.eMouseButtons.Right)
            {
                var panel = window.ActivePanel as TextEditorPanel;
                if (panel is null) return;
                var document = panel.Document;

                ContextMenu ctxm = new();

                // Lists the grammars registered for the file's extension, leaving out the one
                // already in use.
                var grammars = TextMateGrammarManager.GetAllViaFileExtension(document.SourceFile).ToList();
                if (grammars.Count > 0)
                {
                    foreach (var grammarz in grammars.Where(x => x.ScopeName != document.GrammarScope))
                    {
                        ctxm.AddEntry(grammarz.Name, () =>
                        {
                            SetDocumentLanguage(document, grammarz.ScopeName);
                        });
                    }
                }
                else
                {
                    // With no grammar for the extension, a do-nothing entry shows the extension
                    // with "!", the same style as the label caption.
                    string ext = FileIO.GetExtension(document.Link.Path);
                    ctxm.AddEntry(ext + " !", () => { });
                }

                // GML Visual is offered only for objects, scripts, room instances and rooms, and
                // only when it is not already the current scope.
                bool GMLVisualAvailable = (document.GrammarScope != "source.gmlvisual")
                    && (window.Resource is GMObject || window.Resource is GMScript || window.Resource is GMRInstance || window.Resource is GMRoom);
                if (GMLVisualAvailable)
                {
                    ctxm.AddEntry("GML Visual", () =>
                    {
                        SetDocumentLanguage(document, "source.gmlvisual");
                    });
                }

                var validScopesForConversion = GetValidConversionScopesForResource(document.Link.Resource);
                // If the current scope is itself a valid conversion target, switching is treated
                // as reversible and needs no confirmation; otherwise a yes/no dialog guards the
                // change.
                var reversableConversion = validScopesForConversion.Contains(document.GrammarScope);
                foreach (var validScope in validScopesForConversion)
                {
                    var ext = FileIO.GetExtension(validScope);
                    if (validScope != document.GrammarScope)
                    {
                        // The entry text is the scope's extension without its leading dot, in
                        // upper case.
                        ctxm.AddEntry(ext.TrimStart('.').ToUpper(), () =>
                        {
                            if (reversableConversion)
                            {
                                SetDocumentLanguage(document, validScope);
                            }
                            else
                            {
                                MessageDialog.ShowYesNoDialog("TextEditor_IrreverableConversion", () => SetDocumentLanguage(document, validScope));
                            }
                        });
                    }
                }

                // When nothing above produced an entry, every known grammar is offered instead.
                if (ctxm.EntryCount == 0)
                    foreach (var grammarz in TextMateGrammarManager.Grammars)
                    {
                        ctxm.AddEntry(grammarz.Name, () =>
                        {
                            SetDocumentLanguage(document, grammarz.ScopeName);
                        });
                    }

                ctxm.ActivateMenuAtGadgetPos(lLanguage);
            }
        }

        private void SetDocumentLanguage(Document document, string scopeName)
        {
            // The old scope decides which branch below runs, and lets the cancel path restore the
            // previous grammar.
            var oldGrammarScope = document.GrammarScope;
            // An unknown scope name falls back to the empty grammar, never null.
            var newGrammar = TextMateGrammarManager.GetFirstViaScopeName(scopeName) ?? TextMateGrammarManager.Empty;
            document.SetGrammar(newGrammar);

            // Switching between GML and GML Visual changes the event or script's DnD type instead
            // of renaming its file. If the user cancels that, the previous grammar is put back.
            if (oldGrammarScope == "source.gml" && scopeName == "source.gmlvisual"
                || oldGrammarScope == "source.gmlvisual" && scopeName == "source.gml")
            {
                // Passed as the cancel action; it puts the old grammar back and refreshes the
                // captions.
                ConvertEventDndType(window.Resource, document.Link, () =>
                {
                    document.SetGrammar(TextMateGrammarManager.GetFirstViaScopeName(oldGrammarScope) ?? TextMateGrammarManager.Empty);
                    DocumentWindow_OnActivePanelChanged(window.ActivePanel, null);
                });
            }
            else if (oldGrammarScope != scopeName
                && IsValidConversionScopeForResource(document.Link.Resource, oldGrammarScope)
                && IsValidConversionScopeForResource(document.Link.Resource, scopeName))
            {
                // The resource is saved before its script path is changed, and the project save is
                // requested afterwards.
                document.Link.Resource.Save();
                ConvertScriptScope(document, document.Link.Resource, scopeName);

                // Runs after the project save; RefreshView rebuilds the panels, so focus is moved
                // to the new panel for the same resource.
                void AfterSerialize(bool _)
                {
                    window.RefreshView(false);

                    // The newly created panel (created by RefreshView()) should get the focus
                    GUIBase newfocus = window.GetPanelForAsset<GUIBase>(document.Link.Resource);
                    IDE.WindowManager.SetFocus(newfocus, true);
                }

                FileIO.RequestProjectSave(AfterSerialize);
            }
            else
            {
                // Only shader types will continue to be updated here:
                // - The user can change the GLSL/HLSL/PSSL style of the shader by changing its grammar scope.
                if (document.Link.Resource.Owner is GMShader shader)
                {
                    // Any scope not listed keeps the shader's existing type.
                    shader.type = scopeName switch
                    {
                        "source.glsl" => MVCFormat.eShaderType.GLSL,
                        "source.gles" => MVCFormat.eShaderType.GLSLES,
                        "source.hlsl" => MVCFormat.eShaderType.HLSL11,
                        "source.pssl" => MVCFormat.eShaderType.PSSL,
                        _ => shader.type
                    };
                }
            }

            // Refreshes the language caption, OVR state and line/column for the panel now active.
            DocumentWindow_OnActivePanelChanged(window.ActivePanel, null);
        }

        private void ConvertEventDndType(ResourceBase targetParent, DocumentLink documentLink, Action onCancel)
        {
            // Reads the current DnD flag; IsDnd returns a value on every path that does not throw,
            // so the fallback to false does not change the outcome.
            bool? dndValueTrackerPerTime = IsDnd();
            if (dndValueTrackerPerTime ?? false)
            {
                // Going from DnD to code needs confirmation; anything but OK runs onCancel and
                // changes nothing.
                ConfirmDialog.ShowDialog("OKCancelDialog", _result =>
                {
                    if (_result != ConfirmDialog.eResult.OK)
                    {
                        onCancel();
                        return;
                    }

                    targetParent.Save();
                    // The flag is cleared before the document is converted to structural form.
                    // When the conversion completes, the project is saved, the document closed and
                    // the object editor reopened on the parent and this resource.
                    IsDnd(false);
                    DnDManager.ConvertDocument(documentLink.Path, eDnDConversionFlags.ToStructural, _ =>
                    {
                        FileIO.RequestProjectSave(null);
                        DocumentManager.Close(documentLink.Resource);
                        Command.execute("open_object_editor", new List<ResourceBase>() { targetParent, documentLink.Resource });
                    }, interactive: true, fromPlugin: false, autoDelete: false);
                }, "GMLVisualConvert_Warning", "GMLVisualConvert_WarningTitle", symbolHelpStr: "machine.Object Editor.Confirm Dialogs.convertDnDConfirm");
            }
            else
            {
                // Going from code to DnD just sets the flag, with no conversion and no
                // confirmation, then saves and reopens the editor in the same way.
                targetParent.Save();
                IsDnd(true);
                FileIO.RequestProjectSave(null);
                DocumentManager.Close(documentLink.Resource);
                Command.execute("open_object_editor", new List<ResourceBase>() { targetParent, documentLink.Resource });
            }

            // Called with no value, this returns the DnD flag of the linked event, script, room or
            // room instance. Called with a value, it sets that flag and returns false. Any other
            // resource type throws NotSupportedException.
            bool? IsDnd(bool? value = null)
            {
                // Each case reads or writes that type's own DnD field.
                switch (documentLink.Resource)
                {
                    case GMEvent v_event:
                        if (value is null)
                            return v_event.isDnD;
                        else
                            v_event.isDnD = value.Value;
                        break;

                    case GMScript v_script:
                        if (value is null)
                            return v_script.isDnD;
                        else
                            v_script.isDnD = value.Value;
                        break;

                    case GMRoom v_room:
                        if (value is null)
                            return v_room.isDnd;
                        else
                            v_room.isDnd = value.Value;
                        break;

                    case GMRInstance v_instance:
                        if (value is null)
                            return v_instance.isDnd;
                        else
                            v_instance.isDnd = value.Value;
                        break;

                    default:
                        throw new NotSupportedException();
                }

                // Reached only after a write.
                return false;
            }
        }

        /// <summary>
        /// Takes the scopes CompilerManager lists for the resource type and keeps only those with a
        /// loaded grammar. A resource type without an entry gets an empty set.
        /// </summary>
        private HashSet<string> GetValidConversionScopesForResource(ResourceBase resource)
        {
            if (!CompilerManager.ValidAssetScopes.ContainsKey(resource.resourceType)) return new();
            HashSet<string> scopes = new();
            foreach (var scope in CompilerManager.ValidAssetScopes[resource.resourceType])
            {
                if (TextMateGrammarManager.GetFirstViaScopeName(scope) is not null) scopes.Add(scope);
            }
            return scopes;
        }

        private bool IsValidConversionScopeForResource(ResourceBase resource, string targetScope)
        {
            // Builds the set anew on every call; SetDocumentLanguage calls this twice per change.
            var validScopesForConversion = GetValidConversionScopesForResource(resource);
            return validScopesForConversion.Contains(targetScope);
        }

        /// <summary>
        /// For each supported resource type, the extension of its code path is swapped for the
        /// target scope's extension and stored as scriptSource. Rooms also store creationCodeFile,
        /// resolved against the room directory. Other types leave the file name empty.
        /// </summary>
        private void ConvertScriptScope(Document document, ResourceBase resource, string targetScope)
        {
            var pathRelativeToProject = resource.GetDirectory();
            var oldFilePath = string.Empty;
            if (resource is GMScript script)
            {
                oldFilePath = Core.Utils.FileAPIPath.ChangeExtension(script.GetScriptPath(), FileIO.GetExtension(targetScope));
                script.scriptSource = oldFilePath;
            }
            else if (resource is GMEvent gmEvent)
            {
                oldFilePath = Core.Utils.FileAPIPath.ChangeExtension(gmEvent.GetCodePath(), FileIO.GetExtension(targetScope));
                gmEvent.scriptSource = oldFilePath;
            }
            else if (resource is GMRInstance gmRInstance)
            {
                oldFilePath = Core.Utils.FileAPIPath.ChangeExtension(gmRInstance.GetCodePath(), FileIO.GetExtension(targetScope));
                gmRInstance.scriptSource = oldFilePath;
            }
            else if (resource is GMRoom gmRoom)
            {
                oldFilePath = Core.Utils.FileAPIPath.ChangeExtension(gmRoom.GetCreationCodePath(), FileIO.GetExtension(targetScope));
                gmRoom.scriptSource = oldFilePath;
                gmRoom.creationCodeFile = FileIO.ResourceReferencePath(FileIO.PathCombine(gmRoom.GetDirectory(), oldFilePath));
            }

            // Builds the full path as project folder, then resource directory, then the new file
            // name.
            var documentFilePath = FileIO.PathCombine(FileIO.FolderName(resource.project.pathToYYP), pathRelativeToProject, oldFilePath);
            // Renames the document's source file and gives it the target scope's grammar in one
            // call.
            document.RenameSourceFile(documentFilePath, TextMateGrammarManager.GetFirstViaScopeName(targetScope));
        }

        private void DocumentWindow_OnActivePanelChanged(GUIBase newFocus, GUIBase oldFocus)
        {
            // Moves the cursor handler from the old editor to the new one, so only the focused
            // editor updates the line/column label.
            if (oldFocus is TextEditorPanel oldEditorPanel)
            {
                oldEditorPanel.Cursor.OnCursorMoved.Remove(Cursor_OnCursorMoved);
            }

            if (newFocus is TextEditorPanel newEditorPanel)
            {
                newEditorPanel.Cursor.OnCursorMoved.DoEveryTime(Cursor_OnCursorMoved);
            }

            if (newFocus is TextEditorPanel editor)
            {
                var grammar = TextMateGrammarManager.GetFirstViaScopeName(editor.Document.GrammarScope);
                if (grammar != null)
                {
                    lLanguage.Caption = " " + grammar.Name + " ";
                }
                else
                {
                    // When no grammar matches the scope, the file extension with "!" is shown
                    // instead.
                    string ext = FileIO.GetExtension(editor.Document.Link.Path);
                    lLanguage.Caption = " " + ext + " ! ";
                }
                lOvr.RequestDisabled = !editor.OverwriteMode;

                // Fills the line/column label right away instead of waiting for the first cursor
                // move.
                Cursor_OnCursorMoved(editor, new CursorMovedArgs(editor.Cursor.Line, editor.Cursor.Column, eCursorMoveType.Default));
            }
        }

        private void Cursor_OnCursorMoved(TextEditorPanel document, CursorMovedArgs args)
        {
            lLineColumn.Caption = $" Ln {args.Line + 1}, Col {args.Column + 1}";
        }

        ///////////////////////////////////////////////////////////////

        // IGadget
        public void Load(XmlElement _node) => LayoutManager.BasicLoad<TextEditorPanelHorizontalScrollBar>(this, _node);
        /// <summary>
        /// The layout load, add and save calls all go through the generic LayoutManager helpers for
        /// this gadget type.
        /// </summary>
        public void AddLayout(XmlElement _node, LayoutInstanceID _instance) => LayoutManager.BasicAddLayout<TextEditorPanelHorizontalScrollBar>(this, _node, _instance);
        public virtual XmlElement Save(XmlElement _parentNode, XmlDocument _parentDocument) => LayoutManager.SaveGadget(this, _parentNode, _parentDocument);

        ///////////////////////////////////////////////////////////////
    }
}
