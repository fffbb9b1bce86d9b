/*
 * Hosts one document in a scrollable editor panel whose editing behaviour comes from pluggable
 * components. Initialize must run once before any panel is built: it loads the shared Options and
 * Theme and fills ComponentTypes with every concrete TextEditorComponent subclass found in
 * non-library plugin assemblies. Each panel then creates one instance of every type, orders them
 * by Priority, and groups those with a gutter rail into GutterRail records. Keyboard, IME and
 * mouse events are passed to the components in that order. Each render draws the visible folded
 * lines, then the components, then the gutter, and finally resizes the panel to fit the content.
 */
using Graphics.Text;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using SolbeTec.GUI.Gadgets.Documents;
using SolbeTec.Utils;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Plugins.CodeEditor2.Buffer;
using SolbeTec.Plugins.CodeEditor2.Components;
using SolbeTec.Plugins.CodeEditor2.Model;
using SolbeTec.Plugins.CodeEditor2.TextMate;
using SolbeTec.GUI;
using SolbeTec.GUI.Styles;
using SolbeTec.Graphics;
using SolbeTec.GUI.Gadgets;
using Core.CoreOS.Input;

namespace SolbeTec.Plugins.CodeEditor2.GUI
{
    [DebuggerDisplay("TEP {Document.SourceFile}")]
    public sealed class TextEditorPanel : GUIBase, IImageLoadCompletionListener, IBookmarkable
    {
        /// <summary>
        /// Shared by every panel: it scales LineHeight and each rail's gutter width, so changing it
        /// rescales all open editors on their next render.
        /// </summary>
        public static float ZoomFactor { get; set; } = 1.0f;

        public static bool IsEnabled => IDE.IsCodeEditor2Enabled && !IDE.Exiting;
        /// <summary>
        /// A run of Initialize that finds no component types leaves this false, and Initialize can
        /// then be called again without throwing.
        /// </summary>
        public static bool IsInitialized => ComponentTypes.Count > 0;
        public static CodeEditorSettings Options { get; private set; } 
        public static TextEditorTheme Theme { get; private set; } 

        /// <summary>
        /// Loaded from preferences on first read and cached for the life of the process.
        /// </summary>
        public static FeatherSettings FeatherSettings 
            => featherSettings ??= FeatherSettings.LoadFromPreferences();
        private static FeatherSettings featherSettings;

        private static readonly List<Type> ComponentTypes = new();

        /// <summary>
        /// Id is the GutterRail value shared by the grouped components. X and WidthPx are rewritten
        /// by RenderGutterFrame on every render, so they only hold meaningful values once a render
        /// has run.
        /// </summary>
        public sealed record GutterRail(int Id, IReadOnlyList<TextEditorComponent> Components)
        {
            public float X { get; internal set; }
            public float WidthPx { get; internal set; }
        }

        public DocumentWindow Window { get; }
        
        public SolbeTec.Plugins.CodeEditor2.Model.Document Document { get; }
        public SolbeTec.Plugins.CodeEditor2.Model.Folding Folding => Document.Folding;
        public SolbeTec.Plugins.CodeEditor2.Model.Cursor Cursor { get; }
        public SolbeTec.Plugins.CodeEditor2.Model.Selection Selection { get; }

        /// <summary>
        /// Cached until the next render clears it. Between renders, coordinate conversions
        /// therefore use the folding page resolved at the start of the last render, not the current
        /// scroll position.
        /// </summary>
        public SolbeTec.Plugins.CodeEditor2.Model.Folding.VirtualPage Page => page 
                                                                                ?? (page = this.Folding.ResolveVirtualPage(this.TopVisibleLine, this.LinesPerPage));
        private SolbeTec.Plugins.CodeEditor2.Model.Folding.VirtualPage? page;
        public bool Focused { get; private set; }

        public float GutterWidthPx { get; private set; }
        public static float GutterSpacingDpiPx => 3;
        public static float ContentAreaMarginDpiPx => 4;

        private bool overwriteMode;
        /// <summary>
        /// The stored flag survives while Options.AllowOverwriteMode is off, so re-enabling the
        /// option brings back the previous mode.
        /// </summary>
        public bool OverwriteMode
        {
            get => overwriteMode && Options.AllowOverwriteMode;
            set => overwriteMode = value;
        }

        

        private float lineHeight;
        private FontFaceInfo? cachedFont;
        private ContextMenu? contextMenu;

        /// <summary>
        /// NegativeInfinity is a sentinel that makes the next render rescan every line.
        /// longestLineIdx is -1 when no line is cached, and totalExtraVerticalOffset is the sum of
        /// every line's VerticalOffset from that scan.
        /// </summary>
        private float longestLineWidth;
        private float totalExtraVerticalOffset;
        private int longestLineIdx;

        /// <summary>
        /// -1 means no I-beam cursor is pushed; any other value is the id SetIBarCursor must hand
        /// back to RemoveCursor.
        /// </summary>
        private int cursorId = -1;


        public override rect TotalScrollAreaRect => Window.ScrollPanel.TotalScrollAreaRect;
        public override float HorizontalScrollValue
        {
            get => Window.ScrollPanel.HorizontalScrollValue;
            set => Window.ScrollPanel.HorizontalScrollValue = value;
        }
        public override float VerticalScrollValue
        {
            get =>  Window.ScrollPanel.VerticalScrollValue;
            set => Window.ScrollPanel.VerticalScrollValue = value;
        }

        public override float HorizontalPageSize => Window.ScrollPanel.HorizontalPageSize;
        public override float VerticalPageSize => Window.ScrollPanel.VerticalPageSize;


        private readonly List<TextEditorComponent> components;
        /// <summary>
        /// Divides the vertical gap between the scroll panel's content rect and this panel's
        /// content rect by the line height, truncating. For example, a gap of 205 with LineHeight
        /// 20 gives 10. Negative gaps clamp to 0.
        /// </summary>
        public int TopVisibleLine => Math.Max(0, (int)((Window.ScrollPanel.AbsoluteContentRect.y - AbsoluteContentRect.y) / LineHeight));
        /// <summary>
        /// Uses the same top line plus a full page and one extra line, capped at the document's
        /// line count.
        /// </summary>
        public int BottomVisibleLine => Math.Min(Document.Lines.Count,(int)((Window.ScrollPanel.AbsoluteContentRect.y - AbsoluteContentRect.y) / LineHeight) + LinesPerPage + 1);
        /// <summary>
        /// Rounds to the nearest whole line. A page of 410 with LineHeight 20 gives 20.5 + 0.5,
        /// which is 21; a page of 405 gives 20.75, which truncates to 20.
        /// </summary>
        public int LinesPerPage => (int)Math.Max(0, VerticalPageSize / LineHeight + 0.5f);

        /// <summary>
        /// lineHeight stays 0 until RefreshCachedProperties has measured the font, so every derived
        /// position is 0 before then.
        /// </summary>
        public float LineHeight => lineHeight * ZoomFactor;
        public float NativeLineHeight => lineHeight;
        public Dpi Dpi { get; private set; }

        public int SpaceWidth { get; private set; }

        private readonly List<GutterRail> gutterRails;

        /// <summary>
        /// Reused across frames: Render resets it before drawing the lines and ends it afterwards.
        /// </summary>
        private readonly global::Graphics.Text.Text.BatchState textBatch;
        public TextEditorPanel(DocumentWindow window, SolbeTec.Plugins.CodeEditor2.Model.Document document)
            : base("text_editor_panel2")
        {
            this.Document = document ?? throw new ArgumentNullException(nameof(document));
            this.Window = window ?? throw new ArgumentNullException(nameof(window));

            this.Document.Lines.SetVisualPanel(this);

            // Must come before the Height assignment below, which multiplies by LineHeight.
            RefreshCachedProperties();

            this.StyleName = "text_editor_panel2";
            this.OverridesFlowKey = true;
            this.AcceptsFlow = true;
            this.Left = new GUIMeasurement(0, eGUIMeasurementMode.DesktopDPIX);
            this.Top = new GUIMeasurement(0, eGUIMeasurementMode.DesktopDPIX);
            this.Width = new GUIMeasurement(100, eGUIMeasurementMode.DesktopDPIX);
            this.Height = new GUIMeasurement(Document.Lines.Count * LineHeight, eGUIMeasurementMode.DesktopDPIX);
            this.GUIFlags |= eGUIFlags.CAPTURES_WHEEL;

            // Makes the first render scan every line for the longest one and total the extra
            // vertical offsets.
            longestLineWidth = float.NegativeInfinity;
            totalExtraVerticalOffset = 0;

            Cursor = new SolbeTec.Plugins.CodeEditor2.Model.Cursor(this);
            Selection = new SolbeTec.Plugins.CodeEditor2.Model.Selection(this);

            // Every component type needs a constructor that takes this panel as its only argument.
            // Activator picks the constructor that matches these arguments.
            var args = new object[] { this };

            components = new List<TextEditorComponent>(ComponentTypes.Count);
            foreach (var type in ComponentTypes)
            {
                try
                {
                    var component = (TextEditorComponent)Activator.CreateInstance(type, args)!;
                    components.Add(component);
                }
                catch (Exception e)
                {
                    // The exception is logged and then rethrown, so one failing component type
                    // makes the whole panel construction fail.
                    Log.WriteLine(eLog.Error, $"TextEditorPanel Exception creating component type: {type.Name} : {e.Message}");
                    throw;
                }
            }

            // Ascending Priority decides which component sees input first. Key presses and
            // key-downs stop at the first component that reports it handled them.
            components.Sort((a, b) => a.Priority - b.Priority);

            // Components with GutterRail -1 draw no gutter. The rest are grouped per rail id, with
            // each rail's components kept in priority order. Rails are ordered by id, which sets
            // their left-to-right position in RenderGutterFrame.
            this.gutterRails = components.GroupBy(x => x.GutterRail)
                                         .Where(x => x.Key != -1)
                                         .Select(x => new GutterRail(x.Key, x.ToList()))
                                         .OrderBy(x => x.Id)
                                         .ToList();

            this.textBatch = new global::Graphics.Text.Text.BatchState();

            // The panel's own events need no unsubscription. The Document, Selection, scroll
            // panel, theme manager and Theme subscriptions at the end outlive the panel, so
            // Destroy removes them.
            this.OnClientRender.DoEveryTime(TextEditorPanel_Render);
            this.OnFocus.DoEveryTime(TextEditorPanel_FocusEvent);
            this.OnKeyPressed.DoEveryTime(TextEditorPanel_KeyPressed);
            this.OnKeyDown.DoEveryTime(TextEditorPanel_KeyDownEvent);
            this.OnImeTextInput.DoEveryTime(TextEditorPanel_OnIMETextInput);
            this.OnMouseOver.DoEveryTime(TextEditorPanel_MouseOverEvent);
            this.OnLeave.DoEveryTime(TextEditorPanel_MouseLeaveEvent);
            this.OnMouseMove.DoEveryTime(TextEditorPanel_MouseMoveEvent);
            this.OnMouseDown.DoEveryTime(TextEditorPanel_MouseDownEvent);
            this.OnMouseUp.DoEveryTime(TextEditorPanel_MouseUpEvent);
            this.OnMouseLeftDoubleClick.DoEveryTime(TextEditorPanel_OnMouseLeftDoubleClick);
            this.OnLayoutUpdate.DoEveryTime(TextEditorPanel_LayoutUpdate);
            this.Document.OnDocumentChanged.DoEveryTime(TextEditorPanel_OnDocumentChanged);
            this.Document.OnDocumentInvalidated.DoEveryTime(TextEditorPanel_OnDocumentInvalidated);
            this.Selection.OnSelectionChanged.DoEveryTime(TextEditorPanel_OnSelectionChanged);
            this.Window.ScrollPanel.OnAdjustedForScrollBars.DoEveryTime(ScrollPanel_OnAdjustedForScrollBars);
            TextMateThemeManager.OnThemesRefreshed.DoEveryTime(TextMateThemeManager_OnThemesRefreshed);
            TextEditorPanel.Theme.OnThemeInvalidated.DoEveryTime(RefreshCachedProperties);
        }
        
        /// <summary>
        /// Unhooks the panel from the shared document, theme and scroll events, destroys every
        /// component, and releases a pushed I-beam cursor before the base teardown.
        /// </summary>
        public override void Destroy()
        {
            TextMateThemeManager.OnThemesRefreshed.Remove(TextMateThemeManager_OnThemesRefreshed);
            TextEditorPanel.Theme.OnThemeInvalidated.Remove(RefreshCachedProperties);
            Window.ScrollPanel.OnAdjustedForScrollBars.Remove(ScrollPanel_OnAdjustedForScrollBars);
            Document.OnDocumentChanged.Remove(TextEditorPanel_OnDocumentChanged);
            Document.OnDocumentInvalidated.Remove(TextEditorPanel_OnDocumentInvalidated);
            Selection.OnSelectionChanged.Remove(TextEditorPanel_OnSelectionChanged);
            foreach (var component in components)
            {
                component.Destroy();
            }
            components.Clear();

            SetIBarCursor(false);

            // The document's link to its visual panel is cleared only when its reference count is
            // 1; otherwise the link is left as is.
            if (this.Document.ReferenceCount == 1)
            {
                Document.Lines.SetVisualPanel(null);
            }
            base.Destroy();
        }

        public Bookmark MakeBookmark()
        {
            return new Document2Bookmark(Document.Link, Cursor.Line);
        }
        /// <summary>
        /// Maps panel-relative pixels to a physical line and column through the current folding
        /// page. When y falls outside that page, the whole file is resolved as one page instead,
        /// and a position past its end maps to the last line. Lines are clamped to [0, Count - 1];
        /// with zero lines that range is empty and Math.Clamp throws.
        /// </summary>
        public void XyToLineColumn(float x, float y, out int physLine, out int column, bool clampColumn = false)
        {
            var virtLine = (int)(y / LineHeight);

            physLine = Page.ToPhysicalLine(virtLine);

            if (physLine == -1)
            {
                var wholeFile = Folding.ResolveVirtualPage(0, Document.Lines.Count);
                physLine = wholeFile.ToPhysicalLine(virtLine);
                if (physLine == -1 && virtLine < 0)
                {
                    physLine = -1;
                }
                if (physLine == -1 && virtLine >= wholeFile.PageSize)
                {
                    physLine = Math.Max(0, Document.Lines.Count - 1);
                }
            }

            var textAreaMargin = ContentAreaMarginDpiPx * Dpi.ToPixelsFactor;
            physLine = Math.Clamp(physLine, 0, Document.Lines.Count - 1);
            // x is measured from the start of the text, so the gutter width and the text margin
            // are taken off first.
            column = Document.Lines[physLine].Visual.GetColumnFromXOffset(x - this.GutterWidthPx - textAreaMargin);
            

            // Without clamping, the column may lie past the end of the line, for example when
            // clicking to the right of the text.
            if (clampColumn)
            {
                column = Math.Clamp(column, 0, Document.Lines[physLine].Length);
            }
        }
        /// <summary>
        /// Inverse of XyToLineColumn: the y value comes from the line's virtual position on the
        /// cached page, and the x value adds the gutter and margin back on.
        /// </summary>
        public void LineColumnToXy(int physLine, int column, out float x, out float y)
        {
            var textAreaMargin = ContentAreaMarginDpiPx * Dpi.ToPixelsFactor;
            y = Page.ToVirtualLine(physLine) * LineHeight;
            x = Document.Lines[physLine].Visual.GetXOffsetFromColumn(column) + this.GutterWidthPx + textAreaMargin;
        }

        /// <summary>
        /// Matches the exact runtime type only, so asking for a base class returns null. It also
        /// returns null when no such component exists.
        /// </summary>
        public T GetComponent<T>() where T : TextEditorComponent
        {
            var result = components.FirstOrDefault(x => x.GetType() == typeof(T));
            return (T)result;
        }
        /// <summary>
        /// Returns null when no component uses that rail id.
        /// </summary>
        public GutterRail GetGutterRail(int id)
        {
            return gutterRails.FirstOrDefault(x => x.Id == id);
        }

        /// <summary>The gutter's rails by the id their components give (TextEditorComponent.GutterRail).</summary>
        public enum GutterRailId
        {
            /// <summary>Bookmarks and breakpoints, beside the gutter's divider.</summary>
            GutterDivider = 10,
            CodeActions = 20,
            LineNumbers = 30,
            Fold = 40,
        }

        public GutterRail GetGutterRail(GutterRailId id) => GetGutterRail((int)id);

        /// <summary>The document's text, as the panel shows it.</summary>
        public override string DisplayText => Document?.Lines.ToString();
        /// <summary>
        /// The stored focus flag gates the key, IME, mouse-down, mouse-up, double-click and
        /// mouse-move forwarding. A render is requested because RenderGutterFrame tints the gutter
        /// when the panel is focused.
        /// </summary>
        private void TextEditorPanel_FocusEvent(bool focus)
        {
            Focused = focus;

            for (var i = 0; i < components.Count; i++)
            {
                components[i].OnFocusChanged(focus);
            }

            this.RequireRender = true;
        }
        /// <summary>
        /// The character goes to the components in priority order, and the first one that returns
        /// true consumes it.
        /// </summary>
        private void TextEditorPanel_KeyPressed(char ch)
        {
            if (!Focused)
            {
                return;
            }
            for (var i = 0; i < components.Count; i++)
            {
                if (components[i].OnTextInput(ch))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Components get the first chance at a key. The menu key then opens the context menu, and
        /// anything left over goes to the document window, whose result is returned.
        /// </summary>
        private bool TextEditorPanel_KeyDownEvent(Key key, Scancode scanCode, KeyModifiers modifiers, bool repeat)
        {
            if (!Focused)
            {
                return false;
            }

            for (int i = 0; i < components.Count; i++)
            {
                if (components[i].OnKeyDown(key, scanCode, modifiers, repeat))
                {
                    return true;
                }
            }

            if (key == Key.LeftMenu)
            {
                // Places the menu at the cursor's column, one line height below the cursor line's
                // top edge, converted to absolute coordinates through AbsoluteClipRect.
                LineColumnToXy(Cursor.Line, Cursor.Column, out var x, out var y);
                ShowContextMenu((int)(AbsoluteClipRect.x + x), (int)(AbsoluteClipRect.y + y + LineHeight));
                return true;
            }
            return Window.DocumentWindow_OnKeyDown(key, scanCode, modifiers, repeat);
        }

        /// <summary>
        /// Unlike key presses, every component receives the IME text; none can consume it.
        /// </summary>
        private void TextEditorPanel_OnIMETextInput(string text, int start, int length)
        {
            if (!Focused)
            {
                return;
            }
            for (var i = 0; i < components.Count; i++)
            {
                components[i].OnIMETextInput(text, start, length);
            }
        }
        /// <summary>
        /// Every component receives the press regardless of what the others do, and the press is
        /// dropped while the panel is unfocused.
        /// </summary>
        private void TextEditorPanel_MouseDownEvent(float _mousex, float _mousey, eMouseButtons _buttons)
        {
            if (!Focused)
            {
                return;
            }
            for (var i = 0; i < components.Count; i++)
            {
                components[i].OnMouseDown(_mousex, _mousey, _buttons);
            }
        }
        private void TextEditorPanel_MouseUpEvent(float _mousex, float _mousey, eMouseButtons _buttons)
        {
            if (!Focused)
            {
                return;
            }
            // When the RenderingMouseButton flag is set and the cursor position lies inside the
            // selection, the pushed I-beam is released.
            if ((SysFlags & eSysFlags.RenderingMouseButton) != 0 &&
                Selection.IsPositionInSelection(Cursor.Column, Cursor.Line))
            {
                SetIBarCursor(false);
            }

            // When the CapturingMouseButtonRelease flag is set and the Right bit is absent from
            // the buttons, the context menu opens at the desktop mouse position and the components
            // never see this release.
            if ((SysFlags & eSysFlags.CapturingMouseButtonRelease) == eSysFlags.CapturingMouseButtonRelease && (_buttons & eMouseButtons.Right) == 0)
            {
                ShowContextMenu(WindowManager.MouseX, WindowManager.MouseY);
                return;
            }

            for (var i = 0; i < components.Count; i++)
            {
                components[i].OnMouseUp(_mousex, _mousey, _buttons);
            }
        }

        /// <summary>
        /// Components receive a left double-click as a mouse-down carrying eMouseButtons.X1, not
        /// through a callback of their own.
        /// </summary>
        private void TextEditorPanel_OnMouseLeftDoubleClick(float _mousex, float _mousey, eMouseButtons _buttons)
        {
            if (!Focused)
            {
                return;
            }

            for (var i = 0; i < components.Count; i++)
            {
                components[i].OnMouseDown(_mousex, _mousey, eMouseButtons.X1);
            }
        }
        /// <summary>
        /// Mouse-over and mouse-leave are forwarded even while the panel is unfocused.
        /// </summary>
        private void TextEditorPanel_MouseOverEvent(float _mousex, float _mousey, eMouseButtons _buttons)
        {
            for (var i = 0; i < components.Count; i++)
            {
                components[i].OnMouseOver(_mousex, _mousey, _buttons);
            }
        }

        private void TextEditorPanel_MouseLeaveEvent(float _mousex, float _mousey, eMouseButtons _buttons)
        {
            // Removes the I-beam as soon as the pointer leaves, so it does not linger over other
            // widgets.
            SetIBarCursor(false);

            for (var i = 0; i < components.Count; i++)
            {
                components[i].OnMouseLeave(_mousex, _mousey, _buttons);
            }
        }

        /// <summary>
        /// The cursor shape is updated whether or not the panel has focus, but components only hear
        /// about mouse moves while it is focused.
        /// </summary>
        private void TextEditorPanel_MouseMoveEvent(float _mousex, float _mousey, eMouseButtons _buttons)
        {
            if ((SysFlags & eSysFlags.SettingMouseButtonCursor) != 0)
            {
                var areaData = Layout.GetRelativeAreaRect(2);
                var marginData = Layout.GetRelativeAreaRect(1);
                var innerX = (int)System.Math.Floor(_mousex - areaData.x - marginData.x);
                var innerY = (int)System.Math.Floor(_mousey - areaData.y - marginData.y);
                // Turns the point into scrolled content coordinates, the space XyToLineColumn
                // expects.
                innerX -= (int)HorizontalScrollValue;

                var mouseOverSelectionArea = false;

                // if the mouse has been pressed, then we're in selection process
                if (((_buttons & eMouseButtons.Left) != 0))
                {
                    // While the left button is held, a selection drag is assumed and the I-beam
                    // stays on.
                    mouseOverSelectionArea = true;
                }
                //is the mouse over an actual selection?
                else if (innerX >= GutterWidthPx && innerX < areaData.w && innerY >= 0 && innerY < areaData.h)
                {
                    // The column is left unclamped here; it is only compared against the
                    // selection.
                    XyToLineColumn(innerX, innerY, out var line, out var column);

                    // The I-beam shows over text that is not selected. Over the selection the
                    // normal cursor returns; that is also the outcome outside the text area.
                    mouseOverSelectionArea = !Selection.IsPositionInSelection(column, line);
                }
                SetIBarCursor(mouseOverSelectionArea);
            }

            if (!Focused)
            {
                return;
            }

            for (var i = 0; i < components.Count; i++)
            {
                components[i].OnMouseMove(_mousex, _mousey, _buttons);
            }
        }

        /// <summary>
        /// Draws one frame. Steps: the background, the visible lines, the components over the text
        /// area, then the gutter and its rail components at the viewport's left edge. Last, it
        /// recomputes the scrollable width and height and resizes the panel when they changed.
        /// </summary>
        private void TextEditorPanel_Render(TimeSpan deltaTime, rect contentArea)
        {
            var screenToDpi = DPIPixelToScreenConversion;
            var textAreaMargin = ContentAreaMarginDpiPx * screenToDpi;

            var bg = this.TotalScrollAreaRect;
            // The background is drawn at the scroll area's origin with the viewport's page size.
            Scene.DrawQuad(bg.x, bg.y, HorizontalPageSize, VerticalPageSize, Theme.TmTheme.Background);

            // From here until after the component renders, contentArea describes the text area to
            // the right of the gutter and its margin.
            contentArea.x += GutterWidthPx;
            contentArea.x += textAreaMargin;

            var textAreaX = contentArea.x;
            this.textBatch.Reset();

            // Clearing the cache makes Page resolve again from the current scroll position; the
            // rest of the frame reuses that result.
            this.page = null;
            var page = Page;
            float widestLineWidth = 0;
            var lines = this.Document.Lines;
            var lineHeight = this.LineHeight;
            // Each page region is a run of consecutive physical lines. Drawing starts at the
            // region's first virtual line, so lines hidden by folding take up no space.
            for (var i = 0; i < page.Count; i++)
            {
                var region = page[i];
                var regionY = region.StartVirtLine * lineHeight;
                for (var j = 0; j < region.Count; j++)
                {
                    var line = lines[region.StartPhysLine + j];
                    var visual = line.Visual;

                    visual.Render(textAreaX, regionY, this.textBatch);

                    widestLineWidth = Math.Max(widestLineWidth, visual.Width);

                    // Advances by one line height plus the line's own VerticalOffset, so lines
                    // with extra space push the following ones down.
                    regionY += lineHeight;
                    regionY += line.VerticalOffset;
                }
            }
            // Ending the batch is what submits the queued line draws, before any component draws
            // over them.
            this.textBatch.End();

            for (var i = 0; i < components.Count; i++)
            {
                components[i].Render(deltaTime, contentArea, page);
            }

            // Adding the horizontal scroll pins the gutter to the viewport's left edge while the
            // text scrolls under it. The text in this frame was placed using GutterWidthPx from
            // the previous render; RenderGutterFrame below recomputes it.
            contentArea.x += HorizontalScrollValue;
            contentArea.x -= GutterWidthPx;
            contentArea.x -= textAreaMargin;
            RenderGutterFrame(contentArea, Focused);

            for (var i = 0; i < gutterRails.Count; i++)
            {
                var rail = gutterRails[i];
                for (var j = 0; j < rail.Components.Count; j++)
                {
                    rail.Components[j].RenderGutter(deltaTime, contentArea, rail, page);
                }
            }

            // The full rescan runs on the sentinel, or when the cached longest line has become
            // narrower than the recorded width.
            if (float.IsNegativeInfinity(this.longestLineWidth) || (this.longestLineIdx != -1 && lines[this.longestLineIdx].Visual.Width < this.longestLineWidth))
            {
                this.longestLineWidth = 0;
                this.longestLineIdx = -1;
                this.totalExtraVerticalOffset = 0;
                // This local shadows the field and counts characters. The scan keeps the first
                // line with the most characters, and only afterwards does the field get that
                // line's pixel width.
                var longestLineWidth = -1;
                for (var i = 0; i < lines.Count; i++)
                {
                    var line = lines[i];
                    if (longestLineWidth < line.Length)
                    {
                        longestLineWidth = line.Length;
                        this.longestLineIdx = i;
                    }
                    this.totalExtraVerticalOffset += line.VerticalOffset;
                }
                this.longestLineWidth = lines[longestLineIdx].Visual.Width;
            }

            // Outside a rescan, the field can only grow, so text widened by typing or pasting
            // extends the scroll area at once.
            widestLineWidth = Math.Max(widestLineWidth, longestLineWidth);
            this.longestLineWidth = Math.Max(this.longestLineWidth, widestLineWidth);

            // this allows deep scrolling to the end of very long lines,
            // but also prevents large horizontal scroll viewports when a single line is very long
            // (we don't know "the longest line", so if one line suddenly becomes very long, eg user copy/paste)
            if (Options.AllowOverscroll)
            {
                // Adds half a viewport of spare width so the end of a long line can scroll toward
                // the middle of the view.
                widestLineWidth += this.HorizontalPageSize * 0.5f;
            }

            // The width is never narrower than the window. It covers the text plus the gutter and
            // margin, minus the scroll bar adjustment, plus one DPI pixel.
            var totalScrollWidth = Math.Max(Window.AbsoluteClipRect.w,widestLineWidth + GutterWidthPx + textAreaMargin - Window.ScrollPanel.ScrollBarRightAdjustment + 1 * screenToDpi);
            // For example, a PageSize of 100 with LineHeight 20 and 30 pixels of extra offsets
            // gives 2030.
            var totalScrollHeight = this.Page.PageSize * LineHeight + this.totalExtraVerticalOffset;
            // The panel is resized only on a real change, and a further render is requested
            // because the new size alters the layout.
            if (Math.Abs(this.Width.value - totalScrollWidth) > float.Epsilon)
            {
                Width = new GUIMeasurement(totalScrollWidth, eGUIMeasurementMode.DesktopDPIX);
                this.RequireRender = true;
            }

            if (Math.Abs(this.Height.value - totalScrollHeight) > float.Epsilon)
            {
                Height = new GUIMeasurement(totalScrollHeight, eGUIMeasurementMode.DesktopDPIX);
                this.RequireRender = true;
            }
        }

        /// <summary>
        /// Recomputes each rail's X and width, and the total gutter width, then paints the gutter
        /// background, the focus tint and the frames of the divider and fold rails.
        /// </summary>
        public void RenderGutterFrame(rect contentArea, bool isFocused)
        {
            var dpiAdjust = DPIPixelToScreenConversion;
            var gutterMarginSize = GutterSpacingDpiPx * dpiAdjust;
            GutterWidthPx = 0;

            // Each rail is as wide as its widest component, scaled by zoom, followed by the
            // spacing. At factor 1, rails of 16 and 30 pixels get X = 0 and X = 19, and
            // GutterWidthPx becomes 52.
            for (var i = 0; i < gutterRails.Count; i++)
            {
                var rail = gutterRails[i];
                var railWidth = 0f;
                for (var j = 0; j < rail.Components.Count; j++)
                {
                    var component = rail.Components[j];
                    railWidth = Math.Max(railWidth, component.GutterWidthPx * ZoomFactor);
                }

                rail.X = GutterWidthPx;
                rail.WidthPx = railWidth;
                railWidth += gutterMarginSize;
                GutterWidthPx += railWidth;
            }


            Scene.DrawQuad(contentArea.x, contentArea.y, GutterWidthPx, contentArea.h, Theme.TmTheme.GutterBackground);

            if (isFocused)
            {
                // A faint white overlay lightens the gutter while the panel has focus.
                Scene.DrawQuad(contentArea.x, contentArea.y, GutterWidthPx, contentArea.h, new Colour(255, 255, 255, 8));
            }

            // Rail 10 is GutterRailId.GutterDivider; it gets its own background colour when
            // present.
            var markGutter = GetGutterRail(10);
            if (markGutter != null)
            {
                Scene.DrawQuad(contentArea.x + markGutter.X, contentArea.y, markGutter.WidthPx, contentArea.h, Theme.TmTheme.GutterToggleableRail);
            }
            // Rail 40 is GutterRailId.Fold. FoldingComponent draws its frame with x moved to the
            // rail, and contentArea.x is restored afterwards.
            var foldingGutter = GetGutterRail(40);
            if (foldingGutter != null)
            {
                var prevX = contentArea.x;
                contentArea.x = contentArea.x + foldingGutter.X;
                FoldingComponent.RenderGutterFrame(contentArea, foldingGutter, dpiAdjust);
                contentArea.x = prevX;
            }
        }

        /// <summary>
        /// Loaded once for the type. RenderReadOnlyOverlay draws nothing while this is null.
        /// </summary>
        private static readonly TextureRef? readonlyOverlay = TextureManager.Create(ImageManager.Load(GUIStyle.ResolveGUIPath(FileAPIPath.Combine("TextEditorIcons", "ReadOnlyOverlay.png")), false));

        /// <summary>
        /// Tiles the overlay texture down the gutter of a read-only document, stopping short of the
        /// fold rail when that rail exists.
        /// </summary>
        public void RenderReadOnlyOverlay(TimeSpan deltaTime, rect contentArea)
        {
            if (!Document.Lines.ReadOnly)
            {
                return;
            }

            if (readonlyOverlay == null)
            {
                return;
            }

            var guiToDisplay = this.ScreenToDPIPixelConversion;
            // The tile step is the texture height less 8 DPI pixels, in display units; the tiles
            // advance by this amount down contentArea's height.
            var sy = (readonlyOverlay.height - 8 * DPIPixelToScreenConversion) * guiToDisplay;

            
            var destR = contentArea;

            // The source width defaults to the whole gutter; when the fold rail exists it is cut
            // to that rail's X, so the fold markers stay uncovered.
            var src = new rect(0, 0, this.GutterWidthPx * guiToDisplay, sy, displayCoords: false);
            var foldingGutterRail = GetGutterRail(40);
            if (foldingGutterRail != null)
            {
                src.w = foldingGutterRail.X;
            }
            var dest = new rect(0, 0, src.w, sy, displayCoords: false);
            for (var y = 0f; y < destR.h; y += sy)
            {
                dest.y = y;
                Scene.DrawTexturedQuadRegion(readonlyOverlay, dest, src, Colour.White);
            }
        }


        /// <summary>
        /// A text edit can change line widths and the number of lines, so both a render and a
        /// layout pass are requested.
        /// </summary>
        private void TextEditorPanel_OnDocumentChanged(SolbeTec.Plugins.CodeEditor2.Model.Document doc, int startline, int startcolumn, int endline, int endcolumn, string text)
        {
            this.RequireRender = true;
            this.DirtyLayout();
        }
        private void TextEditorPanel_OnSelectionChanged()
        {
            this.RequireRender = true;
            this.DirtyLayout();
        }

        /// <summary>
        /// Only a redraw is needed here, because the viewport size changed.
        /// </summary>
        private void ScrollPanel_OnAdjustedForScrollBars(float _f, float _f1, float _f2, float _f3)
        {
            this.RequireRender = true;
        }
        private void TextEditorPanel_OnDocumentInvalidated(SolbeTec.Plugins.CodeEditor2.Model.Document doc, int startLine, int endLine, int stage)
        {
            this.RequireRender = true;
        }
        /// <summary>
        /// Rebuilds every line's visual so the new theme's colours apply, then redraws.
        /// </summary>
        private void TextMateThemeManager_OnThemesRefreshed()
        {
            for(var i = 0; i < Document.Lines.Count; i++)
            {
                Document.Lines[i].RefreshVisual();
            }
            RequireRender = true;
        }

        /// <summary>
        /// Runs on every layout pass; the refresh itself skips the work unless the DPI or the font
        /// changed.
        /// </summary>
        private void TextEditorPanel_LayoutUpdate(bool _updated, rect _contentArea, rect _clipArea)
        {
            RefreshCachedProperties();
        }

        /// <summary>
        /// Measures the space width (truncated to an int) and the unzoomed line height from the
        /// theme's default face. The work is skipped while the IDE is exiting, or when neither the
        /// DPI nor the font has changed since the last measurement.
        /// </summary>
        private void RefreshCachedProperties()
        {
            if (IDE.Exiting)
            {
                return;
            }

            var dpi = base.DesktopDPI;
            var font = Theme.Font;
            if (this.Dpi != dpi || this.cachedFont == null || !this.cachedFont.IsEqual(font))
            {
                // Passing null asks the theme for its default rule, whose font face is then used
                // for both measurements.
                Theme.MatchRule(null, out _, out _, out var fontFace, out _);

                this.SpaceWidth = (int)fontFace.GetGlyphWidth(' ', Theme.Font.Size, dpi);
                this.lineHeight = fontFace.GetLineHeight(Theme.Font.Size, dpi);

                this.Dpi = dpi;

                this.cachedFont = font;
            }
        }

        public void ImageLoadCompletionHandler(AsyncImageLoadCompletions recentCompletions)
        {
            this.RequireRender = true;
        }
        /// <summary>
        /// Builds a fresh menu from every component's edit items on each call, ordered by
        /// SortOrder. The panel keeps no reference to it, so the caller owns the result.
        /// </summary>
        public ContextMenu BuildEditMenu()
        {
            var result = new ContextMenu();
            var items = new List<ContextMenuItem>(8);
        
           
            for (var i = 0; i < components.Count; i++)
            {
                components[i].OnBuildEditMenu(items);
            }
           
            items.Sort((a, b) => a.SortOrder - b.SortOrder);
            foreach(var item in items)
            {
                AddContextMenuEntry(result, item);
            }

            return result;
        }
        /// <summary>
        /// Collects the components' context items in SortOrder. Any menu from an earlier call is
        /// destroyed first, so a panel has at most one context menu open.
        /// </summary>
        private void ShowContextMenu(int x, int y)
        {
            var items = new List<ContextMenuItem>(8);

            for (var i = 0; i < components.Count; i++)
            {
                components[i].OnBuildContextMenu(items);
            }

            items.Sort((a, b) => a.SortOrder - b.SortOrder);

            contextMenu?.Destroy();
            contextMenu = new ContextMenu();
            foreach (var item in items)
            {
                AddContextMenuEntry(contextMenu, item);
            }

            contextMenu.ActivateMenuAtDesktopPos(x, y, this, false);
        }

        /// <summary>
        /// Turns one item into a menu entry, recursing into submenus. An item with an empty
        /// description asks for a separator instead of an entry.
        /// </summary>
        private static void AddContextMenuEntry(ContextMenu menu, ContextMenuItem item)
        {
            if(item.SubMenu != null)
            {
                var sub = menu.AddLocalisedSubMenu(item.Description);
                
                foreach(var s in item.SubMenu)
                {
                    AddContextMenuEntry(sub, s);
                }
            }
            else if(string.IsNullOrEmpty(item.Description))
            {
                // A separator is added only when the menu is not empty and its last entry is not
                // already a separator, so none appears first or two in a row.
                if (menu.EntryCount > 0 && menu.Entries.LastOrDefault() is not HorizontalSeparator)
                {
                    menu.AddSeparator();
                }
            }
            else
            {
                // Icon files are resolved under the TextEditorIcons folder; items without one get
                // no icon.
                string? icon = null;
                if (item.IconFile != null)
                {
                    icon = $"TextEditorIcons/{item.IconFile}";
                }
                var entry = menu.AddLocalisedEntry(item.Description, icon, item.HotkeyName, item.Action);
                entry.Active = !item.Disabled;
                // When a ResolveDisabled delegate is set, it overrides Disabled and is evaluated
                // again on each layout update of the entry, so the entry's state follows the
                // editor.
                if (item.ResolveDisabled != null)
                {
                    entry.OnLayoutUpdate.DoEveryTime((_, _, _) =>
                    {
                        entry.Active = !item.ResolveDisabled();
                    });
                    entry.Active = !item.ResolveDisabled();
                }

            }
        }

        /// <summary>
        /// Idempotent: the I-beam is pushed at most once, and removed only when a cursor id is
        /// held.
        /// </summary>
        private void SetIBarCursor(bool isSet)
        {
            if (isSet && cursorId == -1)
            {
                cursorId = IDE.WindowManager.PushCursor(MouseCursor.IBeam);
            }
            else if(!isSet && cursorId != -1)
            {
                IDE.WindowManager.RemoveCursor(cursorId);
                cursorId = -1;
            }
        }

        /// <summary>
        /// Restores the sentinels so the next render rescans every line for the longest width and
        /// the extra offsets, and marks the layout dirty so that render happens.
        /// </summary>
        public void InvalidateScrollAreaMetrics()
        {
            this.longestLineIdx = -1;
            this.longestLineWidth = float.NegativeInfinity;
            this.totalExtraVerticalOffset = 0;
            this.DirtyLayout();
        }
        /// <summary>
        /// One-time static setup. Throws if component types were already found. Order matters:
        /// Options and Theme are set here and read by every panel constructor, so no panel can be
        /// built before this runs.
        /// </summary>
        public static void Initialize()
        {
            if (ComponentTypes.Count > 0)
            {
                throw new InvalidOperationException();
            }

            CodeEditorSettings.Register();
            Options = CodeEditorSettings.LoadFromPreferences();
            
            TextMateThemeManager.Initialize();
            TextMateGrammarManager.SearchLanguages(System.IO.Path.Combine(EntryPoint.InstallDirectory, "CodeEditor2/Languages"), System.IO.SearchOption.TopDirectoryOnly);

            LanguageManager.Initialize();

            DocumentWorkspace.Initialize();
            TextEditorTheme.Register();
            Theme = TextEditorTheme.LoadFromPreferences();

            // Only plugins whose Type is not "library" (compared case-insensitively) contribute
            // assemblies to search.
            var assemblies = PluginManager.LoadedPlugins.Where(p => string.Compare(p.Type, "library",
                StringComparison.InvariantCultureIgnoreCase) != 0).SelectMany(p => p.RequiredAssemblies).Select(a => a.Assembly);

            foreach (var excollection in from assembly in assemblies
                                         from type in assembly.DefinedTypes
                                         where type.IsClass && !type.IsAbstract && type.IsSubclassOf(typeof(TextEditorComponent))
                                         select type)
            {
                ComponentTypes.Add(excollection);
            }

            if (IsEnabled) // kill all existing text editors if the feature is enabled
            {
                foreach(var window in DocumentWindow.AllEditors)
                {
                    window.Close(eWindowCloseReason.Cancel);
                }

                // The language clients are started on a separate task, and Initialize does not
                // wait for them.
                Task.Factory.StartNew(LanguageManager.InitialiseLanguageClients);
            }

            // if the code_editor_2_enable value changes, then prompt restart
            Options.OnChange.DoEveryTime((List<string> x) =>
            {
                if(x.Contains("cloud.Code Editor 2.Enabled"))
                {
                    if (IDE.IsFeatureEnabled("code-editor", false) && Options.Enabled != IsEnabled)
                    {
                        Command.execute("request_restart_ide", "enable_code_editor_2_change", new[] { Options.Enabled ? "enable" : "disable", IsEnabled ? "enabled" : "disabled" }, null);
                    }
                }
            });

            // The refresh is deferred to the next post-layout pass, once. A restart is requested
            // only when the refresh flips Enabled and the new value differs from the running
            // state.
            void RefreshOptionsAndCheckToggleTe2()
            {
                WindowManager.OnPostLayout.DoOnce(() =>
                {
                    var wasEnabled = Options.Enabled;

                    Options.Refresh();

                    if (wasEnabled != Options.Enabled && IDE.IsFeatureEnabled("code-editor", false) && Options.Enabled != IsEnabled)
                    {
                        Command.execute("request_restart_ide", "enable_code_editor_2_change", new[] { Options.Enabled ? "enable" : "disable", IsEnabled ? "enabled" : "disabled" }, null);
                    }
                });
            }
            // A different user or license can carry a different Enabled setting, so both changes
            // trigger the check above.
            IDE.OnUserChanged.DoEveryTime(RefreshOptionsAndCheckToggleTe2);
            IDE.OnLicenseChanged.DoEveryTime(RefreshOptionsAndCheckToggleTe2);

            

            // Package installs can bring their own grammars, so both the package root's Languages
            // folder and each newly installed package folder are searched recursively.
            PackageManagerEvents.OnPackageManagerInitialised.DoEveryTime((string installDir) =>
            {
                TextMateGrammarManager.SearchLanguages(FileAPIPath.Combine(installDir, "Languages"), System.IO.SearchOption.AllDirectories);
            });
            PackageManagerEvents.OnPackageManagerInstallComplete.DoEveryTime((string installDir, string packageScopeSubdir) =>
            {
                TextMateGrammarManager.SearchLanguages(FileAPIPath.Combine(installDir, packageScopeSubdir ?? ""), System.IO.SearchOption.AllDirectories);
            });
            // InstallDir is set once the package manager is initialised; if that happened before
            // this point, its Languages folder is searched now.
            if (!string.IsNullOrEmpty(PackageManagerEvents.InstallDir))
            {
                // package manager has already been initialized and we missed the event, so search now
                TextMateGrammarManager.SearchLanguages(FileAPIPath.Combine(PackageManagerEvents.InstallDir, "Languages"), System.IO.SearchOption.AllDirectories);
            }

            // After preferences load, a font change is announced through Options.OnChange and
            // passed to the theme, so listeners re-read the font.
            PreferencesManager.OnLoaded.DoEveryTime(() =>
            {
                var changed = new List<string>() { "cloud.Code Editor 2.Theme.font" };

                Options.OnChange.Throw(changed);
                Theme.PreferencesManager_OnChange(changed);
            });
           
        }
    }
}
