/*
 * Hosts the editors for one resource's document links inside a workspace. Text links get
 * TextEditorPanels stacked vertically in a scroll panel, wrapped in collapsible folding panels
 * when the unified view is on. Visualized links get panels that the "start_dnd_editor" command
 * adds to a second, overlapping scroll panel. RefreshView rebuilds the set from the resource's
 * DocumentLinks, reusing panels by path when their kind still fits and destroying the rest.
 * Resource, link-property, option, theme and project-save events trigger refreshes or saves, and
 * the ActivePanel setter decides which of the two scroll panels is enabled. Every constructed
 * window is kept in a static list until Destroy, which also removes the subscriptions made while
 * the window was live.
 */
using Core.CoreOS.Input;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SolbeTec.Core.Utils;
using SolbeTec.FileAPI;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Gadgets.Documents;
using SolbeTec.GUI.Layout;
using SolbeTec.Graphics;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Plugins.CodeEditor2.Buffer;
using SolbeTec.Plugins.CodeEditor2.Model;
using SolbeTec.Plugins.CodeEditor2.TextMate;
using SolbeTec.Resources;

namespace SolbeTec.Plugins.CodeEditor2.GUI
{
    public sealed class DocumentWindow : GUIBase
    {
        /// <summary>
        /// Signature of the event raised through ThrowFoldingPanelToggled when one of this window's
        /// folding panels is collapsed or expanded.
        /// </summary>
        public delegate void FoldingPanelToggled(DocumentWindow_FoldingPanel _foldingPanel, bool _isCollapsed);
        /// <summary>
        /// Weak event, so listeners do not keep the window alive; Destroy clears all listeners.
        /// </summary>
        public WeakEventStruct<FoldingPanelToggled> OnFoldingPanelToggled = new WeakEventStruct<FoldingPanelToggled>();

        public IDocumentWorkspace Workspace { get; }

        public ResourceBase Resource
        {
            get { return Workspace.Resource; }
        }
        /// <summary>
        /// True only when MultiDocumentMode is on. A resource that does not provide text always
        /// counts as unified. A text resource counts as unified when it has a links source property
        /// or more than one link. Example: mode on, one link and no source property gives false.
        /// </summary>
        public bool IsUnifiedView
        {
            get
            {
                if (!TextEditorPanel.Options.MultiDocumentMode) return false;
                if (!(Resource is IProvideText prov)) return true;
                return prov.DocumentLinksSourceProperty != null || prov.DocumentLinks.Count > 1;
            }
        }

        public List<GUIBase> Editors { get; }

        /// <summary>
        /// Link path to panel for the current view, rebuilt by RefreshView. It uses the default
        /// case-sensitive comparer, while RefreshView's copy of it is case-insensitive.
        /// </summary>
        private readonly Dictionary<string, GUIBase> mEditorLinks = new Dictionary<string, GUIBase>();
        public WeakEventStruct<OnDirtyStateChangedDel> OnDirtyStateChanged = new WeakEventStruct<OnDirtyStateChangedDel>();
        /// <summary>
        /// Scans every linked panel and stops at the first modified one. Text panels report their
        /// buffer's Modified flag; any other panel is checked through the DocumentRef registered
        /// under its path. With no links it is false.
        /// </summary>
        public bool IsModified
        {
            get
            {
                foreach (var kv in mEditorLinks)
                {
                    var editorGadget = kv.Value;
                    var path = kv.Key;

                    if (editorGadget is TextEditorPanel textEditorPanel)
                    {
                        if (textEditorPanel.Document.Lines.Modified)
                            return true;
                    }
                    else
                    {
                        var documentRef = DocumentRef.Get(path);
                        if (documentRef != null && documentRef.Modified)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }
        
        /// <summary>
        /// Unified state seen at the end of the previous RefreshView. It lets that method re-enable
        /// text panels when the view switches into unified mode.
        /// </summary>
        private bool wasUnifiedView = false;
        private GUIBase activePanel;
        /// <summary>
        /// Setter contract: assigning the current value does nothing and raises no event. Otherwise
        /// the scroll panel matching the new panel's kind is enabled and the other is disabled. The
        /// old panel is disabled unless it is a text panel in the unified view, where every stacked
        /// text panel stays enabled. The workspace is then told the new and old panel.
        /// </summary>
        public GUIBase ActivePanel
        {
            get { return activePanel; }
            private set
            {
                if (activePanel == value)
                    return;
                var oldActivePanel = activePanel;

                if (value is TextEditorPanel)
                {
                    gmlVisualPanel.RequestDisabled = true;
                    ScrollPanel.RequestDisabled = false;
                }
                else
                {
                    gmlVisualPanel.RequestDisabled = false;
                    ScrollPanel.RequestDisabled = true;
                }

                if (oldActivePanel != null)
                {
                    if (!IsUnifiedView || oldActivePanel is not TextEditorPanel)
                    {
                        oldActivePanel.RequestDisabled = true;
                    }
                }

                if (value != null)
                {
                    value.RequestDisabled = false;
                }

                activePanel = value;
                Workspace.OnActivePanelChanged.Throw(value, oldActivePanel);
            }
        }

        public DocumentScrollPanel ScrollPanel
        {
            get;
            private set;
        }
        /// <summary>
        /// Overlapping sibling of ScrollPanel that receives the visual editors' gadgets.
        /// </summary>
        private ScrollPanel gmlVisualPanel;
        /// <summary>
        /// Child of ScrollPanel that stacks text panels, or their folding panels, vertically.
        /// </summary>
        private StackPanel stackPanel;
        /// <summary>
        /// Folding panels created by the latest unified RefreshView; fold hotkeys and
        /// IsPanelCollapsed work on this list.
        /// </summary>
        private readonly List<DocumentWindow_FoldingPanel> foldingPanels;

        /// <summary>The document windows open (in any workspace).</summary>
        public static IReadOnlyList<DocumentWindow> AllEditors => allEditors.ToList();
        /// <summary>
        /// Every live window in any workspace. AllEditors hands out a ToList copy, so callers
        /// cannot change this list.
        /// </summary>
        private static readonly List<DocumentWindow> allEditors = new();

        /// <summary>
        /// The gadgets must exist before the manual resource-changed call, because that call runs
        /// RefreshView, which fills stackPanel and toggles ScrollPanel. The manual call with a null
        /// old resource builds the first view and starts watching the link property, since the
        /// subscription only fires on later changes.
        /// </summary>
        public DocumentWindow(IDocumentWorkspace workspace)
        {
            allEditors.Add(this);
            Workspace = workspace;
            foldingPanels = new List<DocumentWindow_FoldingPanel>();

            Editors = new List<GUIBase>(4);

            StyleName = "fullscreen_editor_window2";

            ContentColour = TextEditorPanel.Theme.TmTheme.Background;

            wasUnifiedView = IsUnifiedView;
            CreateGadgets();
            OnRender.DoEveryTime(DocumentWindow_OnRender);
            OnKeyDown.DoEveryTime(DocumentWindow_OnKeyDown);

            Workspace.OnResourceChanged.DoEveryTime(DocumentWindow_OnResourceChanged);
            DocumentWindow_OnResourceChanged(Resource, null);
            TextEditorPanel.Options.OnChange.DoEveryTime(Options_OnChange);
            IDE.OnProjectSaving.DoEveryTime(OnProjectSaving);
            TextMateThemeManager.OnThemesRefreshed.DoEveryTime(ThemesRefreshed);
        }
        /// <summary>
        /// Undoes the subscriptions from the constructor and from the last resource-changed call,
        /// including the GMObject and GMRoom property watches, before the base teardown.
        /// </summary>
        public override void Destroy()
        {
            allEditors.Remove(this);

            TextMateThemeManager.OnThemesRefreshed.Remove(ThemesRefreshed);
            IDE.OnProjectSaving.Remove(OnProjectSaving);
            TextEditorPanel.Options.OnChange.Remove(Options_OnChange);
            Workspace.OnResourceChanged.Remove(DocumentWindow_OnResourceChanged);

            if (Resource is IProvideText prov)
            {
                if (prov.DocumentLinksSourceProperty != null)
                {
                    Resource.StopWatchingForChange(Resource_DocumentLinksChanged, prov.DocumentLinksSourceProperty);

                    if (Resource is GMObject obj)
                    { //hack for when the event parents changes, we need to re-render
                        obj.StopWatchingForChange(HACK_OnGMObjectChanged);
                    }
                    else if (Resource is GMRoom rm)
                    { //hack for when the "randomize" rm checkbox changes, also when rm creation order changes, we need to re-render!
                        ProjectInfo.Current.StopWatchingForChange(HACK_OnGMRoomChanged, nameof(ProjectInfo.Current.name));
                        rm.StopWatchingForChange(HACK_OnGMRoomChanged);
                    }
                }
            }
            OnFoldingPanelToggled.ClearListeners();
            base.Destroy();
        }

        /// <summary>
        /// Runs only for a dirty GMIncludedFile: it saves the resource and then writes any modified
        /// text buffers shown in this window.
        /// </summary>
        private void OnProjectSaving()
        {
            // do a fresh save of ourselves (We need to do this because adding a new included file + saving doesn't save our state)
            if (Resource is GMIncludedFile txt_file && txt_file.isDirty)
            {
                txt_file.Save();

                // also do the same for our text documents
                var documents = Editors.OfType<TextEditorPanel>().Select(_tep => _tep.Document);
                // Each modified text buffer is written straight to its source file and then marked
                // unmodified. A write error is logged and leaves the buffer modified.
                foreach (var doc in documents)
                {
                    if (doc is not null && doc.Lines.Modified)
                    {
                        // The buffer text is captured before the write so that the same content is
                        // what gets marked as original.
                        var content = doc.Lines.ToString();
                        try
                        {
                            File.WriteAllText(doc.SourceFile, content);
                            doc.Lines.MarkCurrentStateAsOriginal();
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLine(eLog.Error, "Error saving included file:'{0}' : {1}", doc.SourceFile, ex.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ScrollPanel and gmlVisualPanel both fill the window at the same position; the
        /// ActivePanel setter keeps only one of them enabled at a time.
        /// </summary>
        private void CreateGadgets()
        {
            ScrollPanel = new DocumentScrollPanel(this)
            {
                Left = GUIMeasurement.NativePixels(0f),
                Top = GUIMeasurement.NativePixels(0f),
                Width = GUIMeasurement.Percentage(100),
                Height = GUIMeasurement.Percentage(100),
                ContentColour = TextEditorPanel.Theme.TmTheme.Background,
            };
            ScrollPanel.OnClientRender.DoEveryTime(ScrollPanel_RenderGutter);
            ScrollPanel.OnPostRender.DoEveryTime(ScrollPanel_RenderReadOnlyOverlay);
            ScrollPanel.OnMouseDown.DoEveryTime(ScrollPanel_OnMouseDown);
            // Missing scroll bars are skipped; each present bar hands focus back to the active
            // panel when it gains focus.
            foreach (var bar in this.ScrollPanel.ScrollBars)
            {
                if (bar == null)
                    continue;
                bar.OnFocus.DoEveryTime(ScrollBar_OnFocus);
            }

            stackPanel = new StackPanel
            {
                Left = GUIMeasurement.NativePixels(0f),
                Top = GUIMeasurement.NativePixels(0f),
                StackOrder = eStackOrder.Vertical,
                ResizeMode = eStackPanelResizeMode.PreservePrimaryDimensionSecondaryWrapsWithParent,
                StackFlags = eStackFlags.AutoFillOrthoginalAxis | eStackFlags.ExpandParentOrthoginalAxisToFit,
            };

            this.gmlVisualPanel = new ScrollPanel()
            {
                Left = GUIMeasurement.NativePixels(0f),
                Top = GUIMeasurement.NativePixels(0f),
                Width = GUIMeasurement.Percentage(100),
                Height = GUIMeasurement.Percentage(100),
                LayoutID = new LayoutID("gmlVisualPanel")
            };

            ScrollPanel.AddChildGadget(this.stackPanel);
            AddChildGadget(this.ScrollPanel);
            AddChildGadget(this.gmlVisualPanel);
        }
        /// <summary>
        /// Clicking a scroll bar would otherwise leave keyboard focus on the bar, so focus goes
        /// back to the active editor.
        /// </summary>
        private void ScrollBar_OnFocus(bool _focus)
        {
            if (_focus && ActivePanel != null)
            {
                IDE.WindowManager.SetActiveGadget(ActivePanel);
            }
        }
        /// <summary>
        /// A click on empty scroll space focuses the last enabled editor and moves its caret to the
        /// highest line and column values, clearing any selection. If that last enabled editor is
        /// not a text panel, nothing happens, even when an earlier one is.
        /// </summary>
        private void ScrollPanel_OnMouseDown(float mousex, float mousey, eMouseButtons buttons)
        {
            var lastEditor = Editors.LastOrDefault(_g => !_g.Disabled) as TextEditorPanel;
            if (lastEditor == null)
                return;
            IDE.WindowManager.SetFocus(lastEditor);
            lastEditor.Selection.Cancel();
            lastEditor.Cursor.Set(int.MaxValue, int.MaxValue, eCursorMode.Line);
        }
        /// <summary>
        /// Draws the active text panel's gutter across the whole scroll content. x is shifted by
        /// the horizontal scroll so the gutter stays put, and the height is at least the total
        /// scroll height plus 24 so it reaches past the last line.
        /// </summary>
        private void ScrollPanel_RenderGutter(TimeSpan deltaTime, rect contentArea)
        {
            var panel = ActivePanel as TextEditorPanel;
            if (panel == null)
                return;
            contentArea.x += ScrollPanel.HorizontalScrollValue;
            contentArea.h = Math.Max(contentArea.h, ScrollPanel.TotalScrollAreaRect.h + 24);
            panel.RenderGutterFrame(contentArea, false);
        }

        /// <summary>
        /// The read-only overlay uses the same extents as the gutter and is drawn only outside the
        /// unified view.
        /// </summary>
        private void ScrollPanel_RenderReadOnlyOverlay(TimeSpan deltaTime, rect contentArea)
        {
            var panel = ActivePanel as TextEditorPanel;
            if (panel == null)
                return;
            if (panel.Document.Lines.ReadOnly)
            {
                if (!IsUnifiedView) //there's actually chance to edit it in the unifined view, it's just that the (document) asset representing the visual panel that's readonly
                {
                    contentArea.x += ScrollPanel.HorizontalScrollValue;
                    contentArea.h = Math.Max(contentArea.h, ScrollPanel.TotalScrollAreaRect.h + 24);
                    panel.RenderReadOnlyOverlay(deltaTime, contentArea);
                }
            }
        }

        /// <summary>
        /// Message panel shown when the resource has no links; RefreshView destroys it and sets it
        /// to null on each rebuild.
        /// </summary>
        private StackPanel emptySetPanel;
        /// <summary>
        /// Replaces any previous message panel. Icon, text and a create button are added only when
        /// the resource names a create-document command; otherwise an empty centered panel is
        /// attached. The scroll panel is disabled so the message is what remains visible.
        /// </summary>
        private void AttachEmptySetMessage()
        {
            if (emptySetPanel != null)
                emptySetPanel.RemoveFromParent();

            emptySetPanel = new StackPanel()
            {
                StackOrder = eStackOrder.Vertical,
                ResizeMode = eStackPanelResizeMode.PreservePrimaryDimensionSecondaryWrapsWithParent,
                Left = GUIMeasurement.Percentage(50),
                Right = GUIMeasurement.Percentage(50),
                Top = GUIMeasurement.Percentage(50),
                Bottom = GUIMeasurement.Percentage(50),
            };
            if (Resource is IProvideText prov && !string.IsNullOrEmpty(prov.CreateNewDocumentCommand))
            {
                var assetData = IDEAssetData.GetData(Resource.resourceType);
                var displayType = Language.GetString("AssetName_" + prov.CreateNewDocumentCommand);
                emptySetPanel.AddChildGadget(new Image()
                {
                    Width = GUIMeasurement.DpiPixels(32),
                    Height = GUIMeasurement.DpiPixels(32),
                    MarginBottom = GUIMeasurement.DpiPixels(15),
                    VectorIconSize = GUIMeasurement.DpiPixels(32),
                    FontImagePath = assetData?.fontIcon,
                });
                emptySetPanel.AddChildGadget(new Label()
                {
                    Caption = Language.GetString("DocumentWindow2_EmptySetMessage", displayType),
                    AutoSize = true
                });
                var btnCreateNew = new BrowseButton()
                {
                    MarginTop = GUIMeasurement.DpiPixels(15),
                    MinWidth = GUIMeasurement.DpiPixels(120),
                    Height = GUIMeasurement.DpiPixels(24),
                    AutoWidth = true,
                    Label = Language.GetString("DocumentWindow2_EmptySetMessage_Create", displayType),
                };
                // The create button opens the workspace navigation's create-document view anchored
                // on the button, and does nothing when the workspace has no navigation.
                btnCreateNew.OnButtonClick.DoEveryTime(() =>
                {
                    Workspace.Navigation?.CbView.ShowCreateDocument(btnCreateNew);
                });
                emptySetPanel.AddChildGadget(btnCreateNew);
            }

            AddChildGadget(emptySetPanel);
            ScrollPanel.RequestDisabled = true;
        }
        internal void ThrowFoldingPanelToggled(DocumentWindow_FoldingPanel documentWindow_FoldingPanel, bool isCollapsed)
        {
            OnFoldingPanelToggled.Throw(documentWindow_FoldingPanel, isCollapsed);
        }

        /// <summary>
        /// Rebuilds the editors from the resource's DocumentLinks. Panels from the previous pass
        /// are reused by path when their kind still fits the link, and everything not reused is
        /// destroyed at the end. When focusNewPanel is true, newly created panels take focus.
        /// </summary>
        public void RefreshView(bool focusNewPanel)
        {
            foldingPanels.Clear();
            Editors.Clear();

            // Case-insensitive copy of the previous map, so a path that differs only in letter
            // case still finds its old panel.
            var oldEditors = new Dictionary<string, GUIBase>(mEditorLinks, StringComparer.OrdinalIgnoreCase);
            mEditorLinks.Clear();

            // Everything currently shown is first treated as removable. Panels that get reused are
            // taken off this list, and the rest are destroyed after the loop.
            var allVisualPanelsToRemove = stackPanel.StackedGadgets.ToList();
            allVisualPanelsToRemove.AddRange(this.gmlVisualPanel.ChildGadgets);
            stackPanel.RemoveStackedGadgets(false);

            if (emptySetPanel != null)
            {
                emptySetPanel.RemoveFromParent();
                emptySetPanel.Destroy();
                emptySetPanel = null;
            }

            if (!(Resource is IProvideText prov))
                return;

            var isUnified = IsUnifiedView;
            var bFocusedNewPanel = false;
            foreach (var link in prov.DocumentLinks)
            {
                GUIBase panel;


                // A previous panel is kept only when its kind matches the link: a TextEditorPanel
                // for a text link, anything else for a visualized link. Otherwise it is detached
                // and a new one is built. For example, the Label shown for a text document that
                // failed to open is never kept, so the open is retried on every refresh.
                if (oldEditors.TryGetValue(link.Path, out var prevPanel))
                {
                    if ((prevPanel is TextEditorPanel) != link.IsDocumentVisualized)
                    {
                        allVisualPanelsToRemove.Remove(prevPanel);
                    }
                    else
                    {
                        prevPanel.RemoveFromParent();
                        prevPanel = null;
                    }
                }

                if (link.IsDocumentVisualized)
                {
                    // A visualized link whose command produced no gadget is skipped: it gets no
                    // entry in Editors or mEditorLinks.
                    panel = prevPanel ?? CreateVisualEditorPanelFor(link);
                    // No visual editor was added for the link: it gets no panel in this refresh.
                    if (panel == null)
                        continue;
                }
                else
                {
                    panel = prevPanel ?? CreateTextEditorPanelFor(link);
                    if (isUnified)
                    {
                        // A reused panel may sit directly in its old folding panel or one gadget
                        // lower. Its collapsed state is copied to the new folding panel that
                        // replaces the old one.
                        var prevFoldingPanel = panel.parent as DocumentWindow_FoldingPanel ?? panel.parent?.parent as DocumentWindow_FoldingPanel;

                        var newFoldingPanel = new DocumentWindow_FoldingPanel(this, link);
                        panel.Top = GUIMeasurement.NativePixels(0f);
                        newFoldingPanel.AddChildGadget(panel);
                        stackPanel.AddChildGadget(newFoldingPanel);
                        foldingPanels.Add(newFoldingPanel);

                        if (prevFoldingPanel != null)
                            newFoldingPanel.IsCollapsed = prevFoldingPanel.IsCollapsed;

                        // On the switch into unified mode, panels that were disabled while only
                        // one could be active are turned back on.
                        if (!wasUnifiedView)
                            panel.RequestDisabled = false;
                    }
                    else
                    {
                        stackPanel.AddChildGadget(panel);
                        // Outside unified mode only the active panel stays enabled.
                        panel.RequestDisabled = panel != ActivePanel;
                    }
                }

                // Tag and the focus handler are attached only to new panels, because reused ones
                // already carry them from the pass that created them.
                if (prevPanel == null)
                {
                    panel.Tag = link.Resource;

                    panel.OnFocus.DoEveryTime((focus) =>
                    {
                        if (!focus)
                            return;
                        ActivePanel = panel;
                    });
                }

                Editors.Add(panel);
                mEditorLinks[link.Path] = panel;
                // A panel is made active when nothing is active, or when it is new and
                // focusNewPanel is set. This only happens if the panel sits in an expanded folding
                // panel, which means a unified text panel. Focus is deferred until input
                // processing ends and is set only when the workspace is focused.
                if (ActivePanel == null || (focusNewPanel && prevPanel == null))
                {
                    if ((panel.parent as DocumentWindow_FoldingPanel ?? panel.parent?.parent as DocumentWindow_FoldingPanel) is { IsCollapsed: false })
                    {
                        if (this.Workspace.Focused)
                            WindowManager.OnPostInput.DoOnce(() => IDE.WindowManager.SetFocus(panel));
                        ActivePanel = panel;
                        bFocusedNewPanel = true;
                    }
                }
            }

            // With no links the empty-set message replaces the editors; otherwise the text scroll
            // panel is enabled again.
            if (prov.DocumentLinks.Count <= 0)
            {
                AttachEmptySetMessage();
            }
            else
            {
                ScrollPanel.RequestDisabled = false;
            }

            // Destruction waits until after the loop so reused panels have already been moved out
            // and are not destroyed with their old containers.
            foreach (var oldEditor in allVisualPanelsToRemove)
            {
                oldEditor.Destroy();
            }
            // If the active panel is no longer shown, the first editor of the same runtime type
            // takes its place, or null when there is none.
            if (!Editors.Contains(ActivePanel))
            {
                var t = ActivePanel?.GetType();
                var prevPanel = Editors.FirstOrDefault(x => x.GetType() == t);
                if (this.Workspace.Focused)
                    WindowManager.OnPostInput.DoOnce(() => IDE.WindowManager.SetFocus(prevPanel));
                ActivePanel = prevPanel;
            }

            OnDirtyStateChanged.Throw(IsModified);

            wasUnifiedView = isUnified;

            // Scrolling is deferred until after layout so the new panel's rectangle is current
            // when ScrollTo reads it.
            if (bFocusedNewPanel)
            {
                WindowManager.OnPostLayout.DoOnce(() =>
                {
                    var idx = Editors.IndexOf(ActivePanel);
                    if (idx >= 0 && idx < Editors.Count)
                    {
                        var gui = Editors[idx];
                        ScrollTo(gui);
                    }
                });
            }
        }

        /// <summary>
        /// Asks every text panel's document to refresh; it is paired with RefreshView when object
        /// or room properties change.
        /// </summary>
        public void RefreshDocuments()
        {
            foreach (var panel in Editors.OfType<TextEditorPanel>())
            {
                panel.Document.Refresh();
            }
        }

        /// <summary>
        /// Looks for the folding panel whose focus gadget is the given panel; a panel without a
        /// folding panel counts as not collapsed.
        /// </summary>
        public bool IsPanelCollapsed(GUIBase panel)
        {
            var first = foldingPanels.FirstOrDefault(x => x.FocusGadget == panel);
            return first != null && first.IsCollapsed;
        }

        /// <summary>
        /// Order matters here: watches on the old resource are dropped, the view is rebuilt, the
        /// first editor is made active, and only then are watches on the new resource added. A new
        /// resource that does not provide text returns before any of this.
        /// </summary>
        private void DocumentWindow_OnResourceChanged(ResourceBase newResource, ResourceBase oldResource)
        {
            if (!(newResource is IProvideText prov))
                return;
            if (oldResource is IProvideText oldProv && oldProv.DocumentLinksSourceProperty != null)
            {
                oldResource.StopWatchingForChange(Resource_DocumentLinksChanged, oldProv.DocumentLinksSourceProperty);
                if (oldResource is GMObject obj)
                { //hack for when the event parents changes, we need to re-render
                    obj.StopWatchingForChange(HACK_OnGMObjectChanged);
                }
                else if (oldResource is GMRoom rm)
                { //hack for when the "randomize" rm checkbox changes, also when rm creation order changes, we need to re-render!
                    ProjectInfo.Current.StopWatchingForChange(HACK_OnGMRoomChanged, nameof(ProjectInfo.Current.name));
                    rm.StopWatchingForChange(HACK_OnGMRoomChanged);
                }
            }

            RefreshView(false);
            // The first editor becomes active regardless of what RefreshView picked.
            ActivePanel = Editors.FirstOrDefault();

            if (prov.DocumentLinksSourceProperty != null)
            {
                newResource.StartWatchingForChange(Resource_DocumentLinksChanged, prov.DocumentLinksSourceProperty);

                if (newResource is GMObject obj)
                { //hack for when the event parents changes, we need to re-render
                    obj.StartWatchingForChange(HACK_OnGMObjectChanged);
                }
                else if (newResource is GMRoom rm)
                { //hack for when the "randomize" rm checkbox changes, also when rm creation order changes, we need to re-render!
                    ProjectInfo.Current.StartWatchingForChange(HACK_OnGMRoomChanged, nameof(ProjectInfo.Current.name));
                    rm.StartWatchingForChange(HACK_OnGMRoomChanged);
                }
            }
        }

        /// <summary>
        /// Only a room name change rebuilds; the watch on the project's name property is routed
        /// here too.
        /// </summary>
        private void HACK_OnGMRoomChanged(object _sender, string _propertyName)
        {
            if (_propertyName == nameof(GMRoom.name))
            {
                RefreshDocuments();
                RefreshView(false);
            }
        }

        /// <summary>
        /// Direct name or parentObjectId changes rebuild immediately. Nested notifications are
        /// matched by prefix and suffix: for example, "parentObjectId.eventList" rebuilds, while
        /// other nested parent properties are ignored.
        /// </summary>
        private void HACK_OnGMObjectChanged(object _sender, string _propertyName)
        {
            if (_propertyName == nameof(GMObject.name) || _propertyName == nameof(GMObject.parentObjectId))
            {
                RefreshDocuments();
                RefreshView(false);
                return;
            }
            if (_propertyName.StartsWith(nameof(GMObject.parentObjectId)))
            {
                if (_propertyName.EndsWith("." + nameof(GMObject.eventList)) || _propertyName.EndsWith("." + nameof(GMObject.parentObjectId)))
                {
                    RefreshDocuments();
                    RefreshView(false);
                }
            }
        }

        /// <summary>
        /// A change to the room's instance creation order rebuilds the view without moving focus to
        /// new panels; any other change to the links property does move focus.
        /// </summary>
        private void Resource_DocumentLinksChanged(object sender, string property)
        {
            var focusPanel = property != nameof(GMRoom.instanceCreationOrder);
            RefreshView(focusPanel);
        }

        private void ThemesRefreshed()
        {
            ScrollPanel.ContentColour = TextEditorPanel.Theme.TmTheme.Background;
        }

        /// <summary>
        /// Fills the window with the theme background, and skips drawing when the colour's value is
        /// zero.
        /// </summary>
        public void DocumentWindow_OnRender(TimeSpan _deltatime, rect _contentArea)
        {
            var bg = TextEditorPanel.Theme.TmTheme.Background;
            if (bg.Value != 0)
            {
                Scene.DrawQuad(_contentArea.x, _contentArea.y, _contentArea.w, _contentArea.h, bg);
            }
        }

        /// <summary>
        /// Returns true when one of the hotkeys is handled. Fold hotkeys are checked first and
        /// always handled. Navigation hotkeys are handled only when the workspace has navigation;
        /// anything else returns false.
        /// </summary>
        public bool DocumentWindow_OnKeyDown(Key key, Scancode scancode, KeyModifiers modifiers, bool repeat)
        {
            if (Hotkey.IsPressed("FoldAllDocuments"))
            {
                SetAllPanelsCollapsedAs(true);
            }
            else if (Hotkey.IsPressed("UnfoldAllDocuments"))
            {
                SetAllPanelsCollapsedAs(false);
            }
            else if (Hotkey.IsPressed("FoldActiveDocument"))
            {
                SetActivePanelCollapsedAs(true);
            }
            else if (Hotkey.IsPressed("UnfoldActiveDocument"))
            {
                SetActivePanelCollapsedAs(false);
            }
            else if (Workspace.Navigation != null)
            {
                if (Hotkey.IsPressed("ToggleAssetNavigation"))
                {
                    Workspace.Navigation.CbAsset.ToggleDropdown();
                }
                else if (Hotkey.IsPressed("ToggleCreateAsset"))
                {
                    Workspace.Navigation.CbAsset.ShowCreateAsset();
                }
                else if (Hotkey.IsPressed("ToggleDocumentNavigation"))
                {
                    Workspace.Navigation.CbView.ToggleDropdown();
                }
                else if (Hotkey.IsPressed("ToggleCreateDocument"))
                {
                    Workspace.Navigation.CbView.ShowCreateDocument(null);
                }
                else if (Hotkey.IsPressed("ToggleSymbolsNavigation"))
                {
                    Workspace.Navigation.CbSymbols.ToggleDropdown();
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Has an effect only in the unified view, because foldingPanels is filled only there.
        /// </summary>
        public void SetAllPanelsCollapsedAs(bool value)
        {
            foreach(var panel in foldingPanels)
            {
                panel.IsCollapsed = value;
            }
        }

        /// <summary>
        /// Walks up from the active panel to its folding panel and does nothing if there is none.
        /// After collapsing, focus moves to the editor at index idx + 1 wrapped by MathHelper.Wrap
        /// over the editor count, unless that is the same panel.
        /// </summary>
        public void SetActivePanelCollapsedAs(bool value)
        {
            var activePanel = this.ActivePanel;
            var focusedPanel = activePanel;
            while (focusedPanel != null && focusedPanel is not DocumentWindow_FoldingPanel)
            {
                focusedPanel = focusedPanel.parent;
            }
            if (focusedPanel is not DocumentWindow_FoldingPanel foldingPanel)
                return;
            foldingPanel.IsCollapsed = value;
            if (value)
            {
                var idx = this.Editors.IndexOf(activePanel);
                var nextPanel = idx == -1 ? null : this.Editors[MathHelper.Wrap(idx + 1, 0, this.Editors.Count)];
                if (nextPanel != null && activePanel != nextPanel)
                {
                    IDE.WindowManager.SetFocus(nextPanel, true);
                }
            }
        }

        /// <summary>
        /// Scrolls only to folding panels, so targets outside the unified view are ignored. A
        /// target whose top lies inside the view, minus a margin of one tenth of the view height at
        /// each edge, is left alone. Example: view top 0 and height 500 gives a margin of 50, so a
        /// target at 300 stays put, while a target at 600 scrolls to 600, clamped to at most the
        /// total height minus 500.
        /// </summary>
        public void ScrollTo(GUIBase relTarget)
        {
            while (relTarget != null && relTarget is not DocumentWindow_FoldingPanel)
            {
                relTarget = relTarget.parent;
            }
            if (relTarget == null)
                return;
            var currentView = ScrollPanel.RelativeClipRect;
            var targetRect = relTarget.RelativeContentRect;

            var targetPos = targetRect.y;

            var thirdHeight = currentView.h / 10;
            if (targetPos >= currentView.top + thirdHeight && targetPos <= currentView.bottom - thirdHeight)
                return;

            ScrollPanel.VerticalScrollValue = Math.Clamp(targetPos, 0, Math.Max(0, ScrollPanel.TotalScrollAreaRect.h - currentView.h));
        }

        /// <summary>
        /// Returns a Label in place of an editor when the document cannot be opened. Otherwise the
        /// editor is marked read-only when it shows another object's event, or a ghost or
        /// other-project resource. The buffer and isDnD subscriptions are removed when the panel is
        /// destroyed, unless the window is already destroyed.
        /// </summary>
        private GUIBase CreateTextEditorPanelFor(DocumentLink documentLink)
        {
            var document = DocumentManager.OpenExistingOrNew(documentLink);

            if (document == null)
            {
                return new Label("Unable to open text document '" + documentLink.Path + "'");
            }

            var panel = new TextEditorPanel(this, document);
            if (Resource is GMObject parentObject && documentLink.Resource is GMEvent eventRes)
            {
                //By default, the visual event editor shows all script/tm panels
                //However, what if there's a code snippet referencing someone else event that's not one of the tm panels?
                //We need to lock that since said panel will show the same content as the visual event panel
                document.Lines.ReadOnly = eventRes.parent != this.Resource;
            }
            //If the resource is a ghost (eg from another project), the panel will be read only
            if (documentLink.Resource.IsGhost() || documentLink.Resource.project != ProjectInfo.Current)
            {
                document.Lines.ReadOnly = true;
            }

            panel.Left = GUIMeasurement.NativePixels(0f);
            panel.Top = GUIMeasurement.NativePixels(0f);
            // A buffer becoming modified marks the owning resource as changed under "document".
            // Either transition re-raises the window's dirty state.
            TextBuffer.ModifiedChangedEvent onModifiedChanged = localModified =>
            {
                if (Destroyed)
                    return;
                if (localModified)
                {
                    Resource.Throw_Change("document", null, true);
                }
                OnDirtyStateChanged.Throw(IsModified);
            };
            // When the link's isDnD flag flips, the link may change between text and visual, so
            // the view is rebuilt and the panel for this link's resource is made active again.
            ChangedEventCallback onDnDChanged = (sender, prop) =>
            {
                if (Destroyed)
                    return;
                RefreshView(false);
                ActivePanel = Editors.FirstOrDefault(x => x.Tag == documentLink.Resource);
            };
            panel.Document.Lines.OnModifiedChanged.DoEveryTime(onModifiedChanged);
            documentLink.Resource.StartWatchingForChange(
                onDnDChanged,
                nameof(GMEvent.isDnD)
            );
            panel.OnDestroyed.DoOnce(a =>
            {
                if (Destroyed)
                    return;

                panel.Document.Lines.OnModifiedChanged.Remove(onModifiedChanged);
                documentLink.Resource.StopWatchingForChange(onDnDChanged, nameof(GMEvent.isDnD));
                DocumentManager.Close(documentLink.Resource);
            });
            return panel;
        }

        /// <summary>
        /// Reads the file synchronously and opens it in the GML language client first. It then
        /// creates a DocumentRef seeded from the code-editor buffer rather than the file, so
        /// unsaved buffer edits carry over. The command is expected to add one gadget to
        /// gmlVisualPanel, and that newest child becomes the panel.
        /// </summary>
        private GUIBase CreateVisualEditorPanelFor(DocumentLink documentLink)
        {
            var wasClosed = false;

            //assure LSP is up and sync before loading the actual file
            var documentPath = LanguageManager.ResolveFullPathFromProjectRelativePath(documentLink.Path);
            string? documentContent = null;
            FileSystem
                .ReadText(
                    documentPath,
                    (a, b) => documentContent = (string)a,
                    null
                )
                .wait();
            // A failed read leaves the content null, so the language client is given an empty
            // string instead.
            if (documentContent == null)
                documentContent = "";
            LanguageManager.GetLspClientForTmScope("source.gml")?.OpenDocument(documentPath, documentContent, "source.gml");

            var ce2Document = DocumentManager.OpenExistingOrNew(documentLink);
            var ce1Document = DocumentRef.Create(documentPath, Resource, documentLink.Resource);
            ce1Document.Update(ce2Document.Lines.ToString());
            // The DocumentRef is only marked unmodified when the buffer it was seeded from was
            // unmodified.
            if (!ce2Document.Lines.Modified)
            {
                ce1Document.ClearModified();
            }
            ce1Document.ContentType = eContentType.XYYGML;
            ce1Document.IsReadOnly = documentLink.Resource.IsGhost() || documentLink.Resource.project != ProjectInfo.Current;

            var foldingPanelCount = gmlVisualPanel.ChildGadgets.Count;
            Command.execute(
                "start_dnd_editor",
                gmlVisualPanel,
                ce1Document,
                Resource,
                documentLink.Resource
            );
            // No new child means the command did not create an editor; the caller then skips this
            // link.
            if (foldingPanelCount == gmlVisualPanel.ChildGadgets.Count || gmlVisualPanel.ChildGadgets.Count == 0)
                return null;
            var children = gmlVisualPanel.ChildGadgets;
            var panel = children[^1];

            // New visual panels start disabled, and the ActivePanel setter enables them when they
            // become active.
            panel.RequestDisabled = true;
            panel.HandleMouseEvents = true;

            ChangedEventCallback onResourceChanged = (sender, prop) =>
            {
                if (Destroyed)
                    return;
                // Only a dirty resource's "dnd" property change marks the owning resource as
                // changed; any change re-raises the dirty state.
                if (documentLink.Resource.isDirty && prop == "dnd")
                {
                    Resource.Throw_Change("document", null, true);
                }
                OnDirtyStateChanged.Throw(IsModified);
            };
            // On an isDnD flip, the visual content is copied back into the text buffer and the
            // document is closed, before the view is rebuilt. wasClosed is shared with the destroy
            // handler so this copy and close happen at most once.
            ChangedEventCallback onDnDChanged = (sender, prop) =>
            {
                if (Destroyed)
                    return;
                if (!wasClosed)
                {
                    if (ce1Document.DocumentContent != null)
                        ce2Document.Lines.SetText(ce1Document.DocumentContent, false);
                    DocumentManager.Close(documentLink.Resource);
                    wasClosed = true;
                }
                RefreshView(false);
                ActivePanel = Editors.FirstOrDefault(x => x.Tag == documentLink.Resource);
            };
            DocumentRef.OnModifiedChangedDelegate onModifiedChanged = _modified =>
            {
                if (Destroyed)
                    return;
                OnDirtyStateChanged.Throw(IsModified);
            };
            documentLink.Resource.StartWatchingForChange(onResourceChanged, null);
            documentLink.Resource.StartWatchingForChange(
                onDnDChanged,
                nameof(GMEvent.isDnD)
            );
            ce1Document.OnModifiedChanged.DoEveryTime(onModifiedChanged);
            panel.OnDestroyed.DoOnce(a =>
            {
                if (Destroyed)
                    return;

                if (!wasClosed)
                {
                    if (ce1Document.DocumentContent != null)
                        ce2Document.Lines.SetText(ce1Document.DocumentContent, false);
                    DocumentManager.Close(documentLink.Resource);
                    wasClosed = true;
                }

                documentLink.Resource.StopWatchingForChange(onResourceChanged, null);
                documentLink.Resource.StopWatchingForChange(onDnDChanged, nameof(GMEvent.isDnD));
                ce1Document.OnModifiedChanged.Remove(onModifiedChanged);
                ce1Document.RemoveThisReference();
            });
            return panel;
        }

        /// <summary>
        /// Returns the first editor tagged with the asset, cast to T, or null when none matches or
        /// it is another type. Tags are the link resources set on panel creation.
        /// </summary>
        public T GetPanelForAsset<T>(ResourceBase asset) where T : GUIBase
        {
            return Editors
                .FirstOrDefault(x => x.Tag == asset)
                as T;
        }

        /// <summary>
        /// A change to the multi-document option rebuilds the view, focuses the first editor and
        /// scrolls to the top. A theme name change only updates the background colour.
        /// </summary>
        private void Options_OnChange(List<string> changed)
        {
            if (changed.Any(x => x == "cloud.Code Editor 2.MultiDocumentMode"))
            {
                RefreshView(false);
                var firstPanel = Editors.FirstOrDefault();
                if (firstPanel != null)
                {
                    IDE.WindowManager.SetFocus(firstPanel, true);
                    ScrollPanel.VerticalScrollValue = 0;
                }
            }
            else if (changed.Any(x => x == "cloud.Code Editor 2.Theme.themeName"))
            {
                ScrollPanel.ContentColour = TextEditorPanel.Theme.TmTheme.Background;
            }
        }

        /// <summary>
        /// Signature for OnDirtyStateChanged; the argument is the window's IsModified value at the
        /// time of raising.
        /// </summary>
        public delegate void OnDirtyStateChangedDel(bool isDirty);
    }
}
