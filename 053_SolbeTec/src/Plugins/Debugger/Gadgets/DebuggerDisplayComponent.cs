/*
 * Draws the debugger's paused-line highlight and gutter arrow in a code editor, and shows a hover
 * tooltip with a variable's value while the debugger is connected and the debugger workspace tab
 * is open. The constructor builds a popup holding a markdown panel and subscribes to debugger
 * events, which Destroy removes again. OnMouseOver tracks mouse movement and a stillness timer,
 * asks ResolveMarkdownForSymbol for the value under the cursor, and then calls DisplayWindow;
 * DismissWindow clears the shared hover state. Showing and hiding the popup are both deferred to
 * the next post-layout pass, and each deferred step rechecks windowIsActive so that the later
 * request wins. Window_LayoutUpdate pushes the popup back onto the screen after each layout.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Graphics.Text;
using SolbeTec.Core.Utils;
using SolbeTec.GMDebug;
using SolbeTec.GMDebug.Debugger;
using SolbeTec.GMDebug.Networking;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;
using SolbeTec.GUI.Styles;
using SolbeTec.Graphics;
using SolbeTec.Plugins.CodeEditor2;
using SolbeTec.Plugins.CodeEditor2.Buffer;
using SolbeTec.Plugins.CodeEditor2.GUI;
using static SolbeTec.Plugins.CodeEditor2.Model.Folding;

namespace SolbeTec.Plugins.Debugger.Gadgets
{
    /// <summary>
    /// Gutter component that shows various debugging actions and displays in the code editor gutter.
    /// </summary>
    public sealed class DebuggerDisplayComponent : TextEditorComponent
    {
#region Constants
        /// <summary>
        /// Milliseconds the pointer must stay still, measured across later mouse events, before the
        /// expression under it is looked up.
        /// </summary>
        private const int TICK_HOVER_MS = 100;
        /// <summary>
        /// Used both as the markdown panel's ResizeWidth and, through ForgetGadgetScaling, as the
        /// popup width in DPI pixels.
        /// </summary>
        private const int MAX_WINDOW_WIDTH = 800; //DIU
        /// <summary>
        /// Value text longer than this many characters is cut and ends with a "..." line.
        /// </summary>
        private const int kMaxTooltipLength = 1000;
        /// <summary>
        /// At most this many object members are listed in the tooltip; any further members collapse
        /// into a single "..." line.
        /// </summary>
        private const int kMaxTooltipStructMembers = 15;
#endregion

#region Fields
        /// <summary>
        /// Stays null if the tooltip layout fails to load, which DismissWindow checks before
        /// touching it.
        /// </summary>
        private readonly PopupWindow window;
        private readonly StackPanel m_rootPanel;
        private readonly MarkdownPanel markdownPanel;

        /// <summary>
        /// Expression the tooltip was last requested for; setting it to null forces a fresh value
        /// lookup on the next still hover.
        /// </summary>
        private string requestedSymbolUnderCursor;
        /// <summary>
        /// Markdown built for requestedSymbolUnderCursor; null while the debugger has no value yet
        /// or after a dismiss.
        /// </summary>
        private string hoverContents;

        /// <summary>
        /// Set as soon as a show is queued and cleared as soon as a hide is queued, before the
        /// deferred work runs; both deferred callbacks compare against it to drop outdated
        /// requests.
        /// </summary>
        private bool windowIsActive;
        /// <summary>
        /// True once Window_LayoutUpdate has moved the popup above the hovered line; each show
        /// resets it to false.
        /// </summary>
        private bool windowIsAbove;

        /// <summary>
        /// Set when the pointer has moved since the last lookup; a lookup only runs when the
        /// pointer is still and this flag is set.
        /// </summary>
        private bool m_mouseMoved;
        /// <summary>
        /// Pointer position from the previous OnMouseOver, in panel coordinates; -1,-1 makes the
        /// next event count as movement.
        /// </summary>
        private point m_lastMousePos = new point();

        /// <summary>
        /// Time the pointer came to rest; null while it is moving or no hover is pending.
        /// </summary>
        private DateTime? m_hoverStartTime;

        /// <summary>
        /// Window y handed to the last DisplayWindow call, one line below the hovered line's top;
        /// used to compute a position above that line.
        /// </summary>
        private float m_displayPosTop;
        /// <summary>
        /// Arrow icon drawn in the gutter rail at the paused line, shared by all instances.
        /// </summary>
        private static readonly TextureRef ArrowTexture = SolbeTec.Graphics.TextureManager.Load(GUIStyle.ResolveGUIPath(FileAPIPath.Combine("Buttons", "icon_IDE_canvas_size_right.png")));
        /// <summary>
        /// Fills the paused line's background and tints the gutter arrow.
        /// </summary>
        private static readonly Colour HighlightColor = new Colour(229, 234, 82, 255);

        /// <summary>
        /// Index into Document.Lines of the paused line, or -1 when there is none; Render and
        /// RenderGutter draw nothing at -1.
        /// </summary>
        public int CurrentLine { get; set; } = -1;
#endregion


        /// <summary>
        /// Priority reuses kMaxTooltipLength, so its value is 1000.
        /// </summary>
        public override int Priority => kMaxTooltipLength;
        public override int GutterRail => 10;
        /// <summary>
        /// One line height minus two, truncated to a whole number so the arrow fits inside a single
        /// line.
        /// </summary>
        public override float GutterWidthPx => (int)(Panel.NativeLineHeight - 2);

        public DebuggerDisplayComponent(TextEditorPanel panel) : base(panel)
        {
            XmlElement tooltipXML = LayoutManager.RetrieveLayout(LayoutManager.RetrieveLayoutID("Feather_Tooltip"));
            if (tooltipXML == null)
            {
                NorraVio.Assert(false, "Failed to retrieve Feather tooltip layout");
                // Returning here leaves window and both panels null and subscribes to no debugger
                // events.
                return;
            }


            window = new PopupWindow()
            {
                StyleName = "feather_tooltip",
                ClampToView = false,
                Tag = "TooltipComponent",
                ContentFlags = GUIContentFlags.Default,
            };

            window.AddLayout(tooltipXML);
            window.LayoutCreated();

            m_rootPanel = window.FindGadget<StackPanel>("root_panel", true);
            // Hooks the root panel's content rendering to its render event so the markdown panel
            // is drawn inside it.
            m_rootPanel.OnRender.DoEveryTime(m_rootPanel.RenderContent);

            // Placed at the root panel's origin, capped at MAX_WINDOW_WIDTH, with a tooltip style
            // name for each markdown element it may render.
            markdownPanel = new MarkdownPanel
            {
                StyleName = "feather_intelli_panel",
                Left = GUIMeasurement.NativePixels(0),
                Top = GUIMeasurement.NativePixels(0),
                ResizeWidth = MAX_WINDOW_WIDTH,
                Style = new MarkdownStyleSheet
                {
                    ParagraphTopPadding = 0,
                    ParagraphBottomPadding = 0,
                    CodeBoxCreate = null,
                    PanelStyle = "tooltip_markdown_panel",
                    PanelLineStyle = "tooltip_markdown_panel_line",
                    ListLineStyle = "tooltip_markdown_list_line",
                    InlineCodeStyle = "tooltip_markdown_code_inline",
                    InlineCodeBgStyle = "tooltip_markdown_code_inline_bg",
                    BlockquoteStyle = "tooltip_markdown_blockquote",
                    BlockquoteLineStyle = "tooltip_markdown_blockquote_line",
                    BlockquoteLineLhsStyle = "tooltip_markdown_blockquote_lhs",
                    BlockquoteLineRhsStyle = "tooltip_markdown_blockquote_rhs",
                    TableStyle = "tooltip_markdown_table",
                    ListStyle = "tooltip_markdown_list",
                    ListWrapperStyle = "tooltip_markdown_list_wrapper",
                    H1Style = "tooltip_markdown_h1",
                    H2Style = "tooltip_markdown_h2",
                    H3Style = "tooltip_markdown_h3",
                    H4Style = "tooltip_markdown_h4",
                    H5Style = "tooltip_markdown_h5",
                    H6Style = "tooltip_markdown_h6",
                    HRStyle = "tooltip_markdown_hr",
                    PStyle = "tooltip_markdown_p",
                    BStyle = "tooltip_markdown_b",
                    IStyle = "tooltip_markdown_i",
                    SStyle = "tooltip_markdown_s",
                    SubStyle = "tooltip_markdown_sub",
                    SupStyle = "tooltip_markdown_sup",
                    CodeDefaultStyle = "tooltip_markdown_code_default",
                    CodeStyle = "tooltip_markdown_code",
                    CodeBgStyle = "tooltip_markdown_code_bg",
                    CodeContainerStyle = "tooltip_markdown_code_container",
                    TaskListItemStyle = "checkbox",
                    LinkStyle = "tooltip_markdown_link",
                    TermContainerStyle = "tooltip_markdown_term_container",
                    TermDefinitionStyle = "tooltip_markdown_term_definition",
                    AbbrStyle = "tooltip_markdown_abbr",
                    ImageStyle = "tooltip_markdown_image",
                    H1HRStyle = "tooltip_markdown_h1hr",
                    H2HRStyle = "tooltip_markdown_h2hr",
                }
            };

            m_rootPanel.AddChildGadget(markdownPanel);

            // Continue and restart clear the paused line, connection changes toggle read-only
            // mode, and instance updates drop any open tooltip.
            DebuggerManager.OnContinue.DoEveryTime(ClearCurrentLine);
            DebuggerManager.OnRestartGame.DoEveryTime(ClearCurrentLine);
            DebuggerManager.OnConnectionChanged.DoEveryTime(DebuggerConnectionChanged);
            DebuggerManager.OnJsInstancesUpdated.DoEveryTime(JsInstancesUpdated);

            // Applies the current connection state at once, so a component created mid-session
            // starts in the matching mode.
            DebuggerConnectionChanged(DebuggerManager.Connection);
        }

        /// <summary>
        /// Removes the same four handlers the constructor added, then hides any tooltip.
        /// </summary>
        public override void Destroy()
        {
            DebuggerManager.OnContinue.Remove(ClearCurrentLine);
            DebuggerManager.OnRestartGame.Remove(ClearCurrentLine);
            DebuggerManager.OnConnectionChanged.Remove(DebuggerConnectionChanged);
            DebuggerManager.OnJsInstancesUpdated.Remove(JsInstancesUpdated);
            DismissWindow();
        }

        private void JsInstancesUpdated()
        {
            // DismissWindow below resets the hover flags, so the -1 position is what makes the
            // next mouse event count as movement and restart the hover timer.
            m_lastMousePos.x = m_lastMousePos.y = -1.0f;
            requestedSymbolUnderCursor = null;
            m_mouseMoved = true;

            DismissWindow();
        }

        private void ClearCurrentLine()
        {
            CurrentLine = -1;
        }

        /// <summary>
        /// Only acts in the debugger tab, and applies the change after the next layout pass. Any
        /// state other than Connected unlocks the document (when the option is on) and clears the
        /// paused line; Connected locks it.
        /// </summary>
        private void DebuggerConnectionChanged(eConnectionState _connection)
        {
            // we only want to apply this logic if we are in the debugger view.
            if (Panel.Window.Workspace.WorkspaceTab == null || Panel.Window.Workspace.WorkspaceTab.Tag != DocumentWorkspace.DebuggerTag)
            {
                return;
            }

            WindowManager.OnPostLayout.DoOnce
            (
                () =>
                {
                    if (_connection != eConnectionState.Connected)
                    {
                        if (TextEditorPanel.Options.DebuggerMakesDocumentsReadOnly)
                        {
                            Panel.Window.Workspace.WorkspaceTab.EnableReadOnlyIcon(false);
                            Document.Lines.ReadOnly = false;
                        }

                        CurrentLine = -1;
                    }
                    else
                    {
                        if (TextEditorPanel.Options.DebuggerMakesDocumentsReadOnly)
                        {
                            Panel.Window.Workspace.WorkspaceTab.EnableReadOnlyIcon(true);
                            Document.Lines.ReadOnly = true;
                        }
                    }
                }
            );
        }

        /// <summary>
        /// Highlights the paused line from its first non-blank character to the line's end, then
        /// redraws that line's text in black over the highlight.
        /// </summary>
        public override void Render(TimeSpan deltaTime, rect contentArea, VirtualPage page)
        {
            // we only want to apply this logic if we are in the debugger view.
            if (Panel.Window.Workspace.WorkspaceTab == null || Panel.Window.Workspace.WorkspaceTab.Tag != DocumentWorkspace.DebuggerTag)
            {
                return;
            }

            if (CurrentLine == -1) { return; }

            TextEditorTheme theme = TextEditorPanel.Theme;
            TextBufferLine bufferLine = Document.Lines[CurrentLine];

            string content = bufferLine.Text;
            int i = 0;
            // Skips leading tabs and spaces; for "\t  x = 1" the loop ends at i = 3.
            while (i < bufferLine.Length && (content[i] == '\t' || content[i] == ' '))
            {
                ++i;
            }

            var dpi = Panel.DesktopDPI;
            float offset = bufferLine.Visual.GetXOffsetFromColumn(i);
            // At least one space wide, so a blank or whitespace-only line still shows a highlight.
            float width = Math.Max(Panel.SpaceWidth, bufferLine.Visual.Width - offset);
            float height = Panel.LineHeight;
            // ToVirtualLine maps the document line to its displayed row; multiplying by the line
            // height gives the y offset within the content area.
            float line = page.ToVirtualLine(CurrentLine) * height;

            // Only the default font face is needed; the other outputs are discarded.
            theme.MatchRule(null, out var _, out var __, out var fontFace, out var ___);

            Scene.DrawQuad(contentArea.x + offset, contentArea.y + line, width, height, HighlightColor);
            // The text starts at the content area's left edge, leading whitespace included, so it
            // lines up with the editor's own drawing of the line.
            Text.Draw((int)contentArea.x, (int)(contentArea.y + line), content, fontFace, (int)(theme.Font.Size * TextEditorPanel.ZoomFactor), dpi, Colour.Black);
        }

        /// <summary>
        /// Draws the arrow in this component's rail at the paused line, inset one screen pixel on
        /// each side.
        /// </summary>
        public override void RenderGutter(TimeSpan deltaTime, rect contentArea, TextEditorPanel.GutterRail rail, VirtualPage page)
        {
            // we only want to apply this logic if we are in the debugger view.
            if (Panel.Window.Workspace.WorkspaceTab == null || Panel.Window.Workspace.WorkspaceTab.Tag != DocumentWorkspace.DebuggerTag)
            {
                return;
            }

            float pixelToScreenConversion = Panel.DPIPixelToScreenConversion;

            if (CurrentLine != -1)
            {
                float borderWidth = 1f * pixelToScreenConversion;

                texPos.x = contentArea.x + rail.X + borderWidth;
                texPos.y = contentArea.y + page.ToVirtualLine(CurrentLine) * Panel.LineHeight;
                // Height equals width so the arrow is square; a 14-pixel rail at a conversion of 1
                // gives a 12 by 12 arrow.
                texPos.w = rail.WidthPx - 2f * borderWidth;
                texPos.h = texPos.w;

                // The UV region spans the whole texture in texel units.
                texUv.w = ArrowTexture.ActualTexture.width;
                texUv.h = ArrowTexture.ActualTexture.height;

                Scene.DrawTexturedQuadRegion(ArrowTexture, texPos, texUv, HighlightColor);
            }
        }

        /// <summary>
        /// Kept as fields and overwritten each time RenderGutter draws.
        /// </summary>
        private readonly rect texPos = new rect();
        private readonly rect texUv = new rect();

        /// <summary>
        /// Acts only in the debugger tab while connected, and a left button press hides the
        /// tooltip. Otherwise the pointer must move, then stay still for TICK_HOVER_MS across later
        /// events before the expression under it is resolved and shown. The timer is only checked
        /// when an event arrives.
        /// </summary>
        public override void OnMouseOver(float _mousex, float _mousey, eMouseButtons _buttons)
        {
            if (Panel.Window.Workspace.WorkspaceTab?.Tag != DocumentWorkspace.DebuggerTag || DebuggerManager.Connection != eConnectionState.Connected)
            {
                return;
            }

            // Dismiss currently visible tooltip
            if ((eMouseButtons.Left & _buttons) != eMouseButtons.None)
            {
                DismissWindow();
                return;
            }

            // Converts to coordinates relative to the panel's origin, matching XyToLineColumn and
            // LineColumnToXy.
            Panel.Layout.ConvertRelativePositionToGadgetOrigin((int)_mousex, (int)_mousey, out _mousex, out _mousey);

            Panel.XyToLineColumn(_mousex, _mousey, out int line, out int column, false);

            float offset = TextEditorPanel.ContentAreaMarginDpiPx * Panel.DPIPixelToScreenConversion;
            // A pointer over the gutter or the content margin gets line -1, so no expression is
            // picked up there.
            if (_mousex - Panel.GutterWidthPx - offset < 0)
            {
                line = -1;
            }

            // Any change beyond float.Epsilon on either axis counts as movement.
            bool mouse_pos_changed = Math.Abs(_mousex - m_lastMousePos.x) > float.Epsilon || Math.Abs(_mousey - m_lastMousePos.y) > float.Epsilon;

            if (!windowIsActive)
            {
                // If the mouse has moved, reset the hover timer and don't display tooltip
                if (mouse_pos_changed)
                {
                    m_hoverStartTime = null;
                }
                else if (m_mouseMoved)
                {
                    // If we haven't set the hover start time yet, set it and return
                    if (!m_hoverStartTime.HasValue)
                    {
                        // The first still event after a move only starts the timer; a later still
                        // event does the lookup.
                        m_hoverStartTime = DateTime.UtcNow;
                    }
                    else
                    {
                        // Ignore this callback if we haven't been hovering long enough
                        var delta = (DateTime.UtcNow - m_hoverStartTime.Value);

                        if (delta.TotalMilliseconds < TICK_HOVER_MS)
                        {
                            return;
                        }

                        // Cleared so the lookup runs once per hover until the pointer moves again.
                        m_mouseMoved = false;

                        // An expression that differs from the cached one triggers a new value
                        // lookup; the same expression reuses hoverContents.
                        Document.Lines.GetExpressionAtPosition(line, column, true, out var mouseOverSymbol, out var _);

                        if (mouseOverSymbol != requestedSymbolUnderCursor)
                        {
                            requestedSymbolUnderCursor = mouseOverSymbol;

                            if (requestedSymbolUnderCursor != null)
                            {
                                hoverContents = ResolveMarkdownForSymbol(requestedSymbolUnderCursor, out bool awaitingResult);
                                if (awaitingResult && hoverContents == null)
                                {
                                    // The debugger was still waiting for a result about the variable, force another update later on
                                    requestedSymbolUnderCursor = null;
                                    // m_hoverStartTime is kept, so the next event at the same
                                    // position is already past the timer and retries the lookup at
                                    // once.
                                    m_mouseMoved = true;
                                }
                            }
                        }

                        if (requestedSymbolUnderCursor != null && hoverContents != null)
                        {
                            Panel.LineColumnToXy(line, column, out var xPos, out var yPos);

                            // The display positions are relative content, so elevate them to window co-ordinates
                            xPos += Panel.Layout.AbsoluteClipRect.x;

                            // Position the popup at the bottom left corner of the first character of the hover string
                            yPos += Panel.Layout.AbsoluteClipRect.y + Panel.LineHeight;

                            // DisplayWindow ignores the call while a popup is already active.
                            DisplayWindow(xPos, yPos);
                        }
                    }
                }
            }
            else if (mouse_pos_changed)
            {
                // If the window is active, dismiss it if the cursor is no longer on the string
                bool dismiss = false;

                Document.Lines.GetExpressionAtPosition(line, column, true, out var mouseOverSymbol, out var _);
                if (mouseOverSymbol != requestedSymbolUnderCursor)
                {
                    dismiss = true;
                }

                if (dismiss)
                {
                    DismissWindow();
                }
            }

            // Stored after the checks so that mouse_pos_changed always compares against the
            // previous event; m_mouseMoved accumulates until a lookup clears it.
            m_lastMousePos.x = _mousex;
            m_lastMousePos.y = _mousey;
            m_mouseMoved |= mouse_pos_changed;
        }

        /// <summary>
        /// Leaving the editor hides the tooltip and resets hover state.
        /// </summary>
        public override void OnMouseLeave(float _mousex, float _mousey, eMouseButtons _buttons)
        {
            DismissWindow();
        }

        /// <summary>
        /// Any button press in the editor hides the tooltip.
        /// </summary>
        public override void OnMouseDown(float mousex, float mousey, eMouseButtons buttons)
        {
            DismissWindow();
        }

        /// <summary>
        /// Runs after each popup layout. A popup past the right edge plus a 50-pixel margin is
        /// shifted left. One past the bottom edge is moved above the hovered line, or pinned to the
        /// bottom edge if there is no room above. Once above, each layout recomputes that position
        /// so growing content stays clear of the line.
        /// </summary>
        private void Window_LayoutUpdate(bool _updated, rect _contentArea, rect _clipArea)
        {
            if (!_updated)
            {
                return;
            }

            // Somehow, at the moment the workspace is changed, there may be a case where the old workspace is still around. This currently happens for decl view >> tabbed view when you hover over a line of code.

            // Check these, just so the Divide by Zero cannot occur.
            if (_contentArea.w <= 1.0f || _contentArea.h <= 1.0f)
            {
                return;
            }

            // If the window overflows the screen offset it
            float margin = 50f * Panel.DPIPixelToScreenConversion;

            float? newX = null;
            float? newY = null;

            //If we are positioned so the end of the window is beyond the edge of the viewable area, move it left so the whole thing is on screen
            float rightEdge = _contentArea.left + _contentArea.w + margin;
            float bottomEdge = _contentArea.top + _contentArea.h;

            if (rightEdge > WindowManager.Width)
            {
                // Example: screen width 1920, margin 50 and popup width 600 give x = 1270.
                newX = WindowManager.Width - margin - _contentArea.w;

                this.window.Left = GUIMeasurement.NativePixels(newX.Value);
            }

            //If the popup is pushing off the bottom of the screen, move it up so it fits, or onto the line above unless we've already moved it
            if (!windowIsAbove)
            {
                if (bottomEdge > WindowManager.Height)
                {
                    // The popup's bottom sits one line height above m_displayPosTop, which is one
                    // line below the line's top; with m_displayPosTop 900, content height 300 and
                    // line height 20, newY = 580.
                    newY = m_displayPosTop - _contentArea.h - Panel.LineHeight;

                    if (newY >= 0.0f)
                    {
                        // Now it's above the line we clicked
                        windowIsAbove = true;
                    }
                    else
                    {
                        // Just move it up so it fits since it won't fit above
                        newY = WindowManager.Height - _contentArea.h;
                    }

                    this.window.Top = GUIMeasurement.NativePixels(newY.Value);
                }
            }
            else
            {
                // Recomputed on each layout while above, so a change in content height moves the
                // popup; an unchanged value is left alone.
                float newTopPos = m_displayPosTop - _contentArea.h - Panel.LineHeight;
                if (newTopPos != this.window.Top.ToPixels(this.window))
                {
                    newY = newTopPos;
                }
            }

            if (newX != null || newY != null)
            {
                // AdjustAreaPositions takes offsets from the current area; an axis with no new
                // position gets 0. For example, newX 1270 with a left edge of 1400 gives -130.
                float nextX = newX == null ? 0 : newX.Value - _contentArea.left;
                float nextY = newY == null ? 0 : newY.Value - _contentArea.top;

                this.window.Layout.AdjustAreaPositions(nextX, nextY);
            }
        }

        /// <summary>
        /// Marks the popup active at once so repeated hovers queue no further shows, then fills and
        /// shows it after the next layout pass; that deferred step is skipped if DismissWindow ran
        /// in between.
        /// </summary>
        private void DisplayWindow(float x, float y)
        {
            if (windowIsActive)
            {
                return;
            }

            m_mouseMoved = false;
            windowIsActive = true;

            WindowManager.OnPostLayout.DoOnce
            (
                () =>
                {
                    if (!windowIsActive)
                    {
                        return;
                    }

                    m_displayPosTop = y;

                    // Force only the main panel to render if it has some valid markdown text to show
                    if (!string.IsNullOrWhiteSpace(hoverContents))
                    {
                        if (this.markdownPanel.parent == null) // just in case something happened, just add it for safety
                        {
                            this.m_rootPanel.AddChildGadget(markdownPanel);
                        }

                        this.markdownPanel.MarkdownContent = this.hoverContents;
                    }
                    else // oops, no text - kick it off the display.
                    {
                        this.markdownPanel.RemoveFromParent();
                    }

                    // Resets the popup to MAX_WINDOW_WIDTH before it is shown.
                    ForgetGadgetScaling(window);

                    // Set all of the gadgets to not be mouse handling gadgets, so we don't get accidental mouse-over events!
                    window.TraverseGadgets(
                        (GUIBase _g) =>
                        {
                            _g.HandleMouseEvents = false;
                            return true;
                        }, true);

                    // Display the window at the right xy co-ords
                    window.ActivateAt(new point(x, y), null, false, false, WindowManager.MouseOverDesktopID);

                    // Each show starts below the line; Window_LayoutUpdate may move it above.
                    windowIsAbove = false;

                    // Paired with the Remove in DismissWindow's deferred step.
                    window.OnLayoutUpdate.DoEveryTime(Window_LayoutUpdate);
                    // Rendering is held off until the first layout update finishes, so the popup
                    // first appears at the position Window_LayoutUpdate gives it.
                    window.AllowRender = false;
                    window.OnPostLayoutUpdate.DoOnce((_, __, ___) => window.AllowRender = true);
                }
            );
        }

        /// <summary>
        /// Clears hover state on every call, even when no popup is shown, so the next hover starts
        /// fresh. The popup itself is deactivated after the next layout pass unless a new show was
        /// requested in the meantime.
        /// </summary>
        private void DismissWindow()
        {
            hoverContents = null;
            requestedSymbolUnderCursor = null;

            m_hoverStartTime = null;
            m_mouseMoved = false;

            // window is null when the constructor could not load the tooltip layout.
            if (window == null || window.Closed || !windowIsActive)
            {
                return;
            }

            windowIsActive = false;

            WindowManager.OnPostLayout.DoOnce
            (
                () =>
                {
                    if (windowIsActive)
                    {
                        return;
                    }

                    window.OnLayoutUpdate.Remove(Window_LayoutUpdate);
                    window.DeactivatePopup();
                }
            );
        }

        /// <summary>
        /// Resets the gadget's size to the fixed tooltip width and a full height.
        /// </summary>
        private static void ForgetGadgetScaling(GUIBase gadget)
        {
            gadget.Width = GUIMeasurement.DpiPixels(MAX_WINDOW_WIDTH);
            gadget.Height = new GUIMeasurement(1.0f, eGUIMeasurementMode.AllPixels);
        }

        /// <summary>
        /// Builds a fenced markdown block holding the symbol's value. A null from FindVariable is
        /// treated as a pending debugger request, so awaitingResult is set and null returned.
        /// Objects list "name: value" lines, invalid variables get a localised message, and the
        /// text is capped in length with carriage returns removed.
        /// </summary>
        private static string ResolveMarkdownForSymbol(string symbol, out bool awaitingResult)
        {
            awaitingResult = false;

            var debugger = DebuggerManager.FindVariable(symbol);
            if (debugger == null)
            {
                awaitingResult = true;
                return null;
            }

            var valueString = debugger.DisplayValue(VarModel.eViewType.Real);

            if (debugger.VarType == eVariableKind.Object)
            {
                var structVars = debugger.GetObjectVars();
                if (structVars != null)
                {
                    StringBuilder sb = new StringBuilder();

                    // Example: an object with 20 members gives 15 lines followed by a "..." line.
                    int limit = Math.Min(structVars.Count, kMaxTooltipStructMembers);

                    for (int i = 0; i < limit; ++i)
                    {
                        var member = structVars[i];
                        string memberName = member.DisplayName;
                        string memberValue = member.DisplayValue(VarModel.eViewType.Real);

                        // The newline goes between entries, so there is none after the last one.
                        if (i > 0)
                        {
                            sb.AppendLine();
                        }

                        sb.AppendFormat("{0}: {1}", memberName, memberValue);
                    }

                    if (structVars.Count > kMaxTooltipStructMembers)
                    {
                        sb.AppendLine();
                        sb.Append("...");
                    }

                    valueString = sb.ToString();
                }
            }

            // Checked after the object branch, so an invalid variable shows the localised message
            // whatever was built above.
            if (debugger.VarType == eVariableKind.Invalid)
            {
                valueString = Language.GetString("Debugger_UnableToEvaluate");
            }

            // A null display value means no tooltip; awaitingResult stays false, so the hover code
            // does not retry.
            if (valueString == null)
            {
                return null;
            }

            // Limit the maximum length of the hover text
            if (valueString.Length > kMaxTooltipLength)
            {
                // Example: 1500 characters become the first 1000, then a newline and "...".
                valueString = valueString.Substring(0, kMaxTooltipLength) + "\n...";
            }

            // Leaves only "\n" line breaks inside the block.
            valueString = valueString.Replace("\r", "");

            // Wrapped in a code fence tagged "debugger" for the markdown panel.
            return $"```debugger\n{valueString}\n```";
        }
    }
}
