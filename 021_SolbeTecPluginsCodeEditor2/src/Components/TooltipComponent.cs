/*
 * Shows a popup under the word the mouse rests on, holding the language server's hover text as
 * markdown and the diagnostics that cover that spot. OnMouseOver tracks movement and rest time,
 * finds the word, awaits a cancellable hover request, filters the document's diagnostics and then
 * calls DisplayWindow. DisplayWindow and DismissWindow both defer their window work to the next
 * post-layout pass, and each deferred callback re-checks windowIsActive, so when show and dismiss
 * are both called before that pass, the later call's state wins. Window_LayoutUpdate then keeps
 * the shown popup inside the screen, flipping it above the line when it would run off the bottom.
 */
using System.Collections.Concurrent;
using SolbeTec.Plugins.CodeEditor2.TextMate;
using Core.CoreOS.Input;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using SolbeTec.Core.Utils;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Plugins.CodeEditor2.GUI;
using Colour = SolbeTec.Core.Utils.Colour;

namespace SolbeTec.Plugins.CodeEditor2.Components;

public sealed class TooltipComponent : TextEditorComponent
{
    /// <summary>
    /// Rest time in milliseconds before the tooltip opens; also returned as the component's
    /// Priority.
    /// </summary>
    private const int TICK_HOVER_MS = 100;
    private const int MAX_WINDOW_WIDTH = 800;
    
    /// <summary>
    /// Severities missing from this map still get an icon gadget, but with no image path set.
    /// </summary>
    private static readonly Dictionary<DocumentDiagnosticSeverity, string> lintIcons = new()
    {
        { DocumentDiagnosticSeverity.Error, SolbeTec.Core.Utils.FileAPIPath.Combine("Feather", "LintError.png") },
        { DocumentDiagnosticSeverity.Warn, SolbeTec.Core.Utils.FileAPIPath.Combine("Feather", "LintWarn.png") },
        { DocumentDiagnosticSeverity.Suggestion, SolbeTec.Core.Utils.FileAPIPath.Combine("Feather", "LintSuggestion.png") },
    };
    
    public override int Priority => TICK_HOVER_MS;

    private readonly PopupWindow window;
    private readonly StackPanel m_rootPanel;
    private readonly StackPanel diagnosticsPanel;
    private readonly MarkdownPanel markdownPanel;
    
    private string? requestedSymbolUnderCursor;
    private string? hoverContents;
    private List<DocumentDiagnostic>? diagnostics;
    
    /// <summary>
    /// windowIsActive changes at once on show or dismiss, while the window itself changes later in
    /// deferred callbacks that read it; m_mouseMoved must be true before the rest timer can start,
    /// so a mouse that never moves again cannot reopen the tooltip after a dismissal.
    /// </summary>
    private bool windowIsActive = false;
    private bool windowIsAbove = false;
    private bool m_mouseMoved = false;
    
    private point m_lastMousePos = new point();
    /// <summary>
    /// Null while no rest timer is running.
    /// </summary>
    private DateTime? m_hoverStartTime = null;
    /// <summary>
    /// Screen y passed to DisplayWindow; Window_LayoutUpdate uses it to place the window above the
    /// hovered line.
    /// </summary>
    private float m_displayPosTop;
    
    /// <summary>
    /// Cancels the pending hover request when a different word is hovered.
    /// </summary>
    private CancellationTokenSource? cts;
    
    public TooltipComponent(TextEditorPanel panel) : base(panel)
    {
        var layout = SolbeTec.GUI.Layout.LayoutManager.RetrieveLayout(
            SolbeTec.GUI.Layout.LayoutManager.RetrieveLayoutID("Feather_Tooltip")
        );
        // On a missing layout the constructor stops here and leaves the window and panels null;
        // DismissWindow tests window for null.
        if (layout is null)
        {
            NorraVio.Assert(false, "Failed to retrieve Feather tooltip layout");
            return;
        }
        window = new PopupWindow();
        window.StyleName = "feather_tooltip";
        window.ClampToView = false;
        window.Tag = nameof(TooltipComponent);
        window.ContentFlags = SolbeTec.GUI.GUIContentFlags.Default;
        window.AddLayout(layout, null);
        window.LayoutCreated();
        m_rootPanel = window.FindGadget<StackPanel>("root_panel", true);
        m_rootPanel.OnRender.DoEveryTime(m_rootPanel.RenderContent);
        
        diagnosticsPanel = new StackPanel()
        {
            StyleName = "feather_message_panel",
            Left = SolbeTec.GUI.GUIMeasurement.NativePixels(0),
            Top = SolbeTec.GUI.GUIMeasurement.NativePixels(0),
        };
        
        markdownPanel = new MarkdownPanel()
        {
            StyleName = "feather_intelli_panel",
            Left = SolbeTec.GUI.GUIMeasurement.NativePixels(0),
            Top = SolbeTec.GUI.GUIMeasurement.NativePixels(0),
            ResizeWidth = MAX_WINDOW_WIDTH,
            Style = new MarkdownStyleSheet()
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
                H2HRStyle = "tooltip_markdown_h2hr"
            }
        };
        
        // Both panels start attached; DisplayWindow and AttachDiagnosticsToWindow later detach and
        // re-add them depending on what there is to show.
        m_rootPanel.AddChildGadget(diagnosticsPanel);
        m_rootPanel.AddChildGadget(markdownPanel);
    }

    public override void Destroy()
    {
        DismissWindow();
    }

    /// <summary>
    /// Ctrl combinations and a lone Shift keep the tooltip open; every other key closes it. The key
    /// is never consumed.
    /// </summary>
    public override bool OnKeyDown(Key key, Scancode scanCode, KeyModifiers modifiers, bool repeat)
    {
        if ((modifiers & KeyModifiers.Ctrl) != 0)
        {
            return false;
        }
        if (key is Key.LShift or Key.RShift)
        {
            return false;
        }
        DismissWindow();
        return false;
    }

    /// <summary>
    /// Because this method awaits the hover request, the lines after the await, including the
    /// last-position update at the end, run only once the request completes.
    /// </summary>
    public override async void OnMouseOver(float _mousex, float _mousey, eMouseButtons _buttons)
    {
        // When debugging, the tooltip handles mouse inputs separately
        // (It needs to be able to show the Evaluate window too)
        if (Panel.Window.Workspace.WorkspaceTab?.Tag == DocumentWorkspace.DebuggerTag && IDE.Debugging)
        {
            return;
        }
        if ((_buttons & eMouseButtons.Left) != 0)
        {
            DismissWindow();
            return;
        }
        
        // Screen-unit width of the content margin, added to the gutter width to find where text
        // begins.
        var additionalScale = TextEditorPanel.ContentAreaMarginDpiPx * Panel.DPIPixelToScreenConversion;
        Panel.Layout.ConvertRelativePositionToGadgetOrigin(
            (int) _mousex,
            (int) _mousey,
            out _mousex,
            out _mousey
        );
        
        // We ignore relative clip rects so that we can get a proper value even when already hovering a child window
        Panel.XyToLineColumn(_mousex, _mousey, out int line, out int column, false);
        // A pointer over the gutter or margin gets line -1, which ResolveHoverInfo rejects.
        if (_mousex - Panel.GutterWidthPx - additionalScale < 0)
        {
            line = -1;
        }
        
        CancellationToken? cancellationToken = null;

        // Movement is measured against the position stored at the end of the previous call.
        bool mouseMovedThisFrame = Math.Abs(_mousex - m_lastMousePos.x) > float.Epsilon || Math.Abs(_mousey - m_lastMousePos.y) > float.Epsilon;
        
        // While hidden, any movement resets the timer; the first still call after movement starts
        // it; a later still call shows the tooltip once enough time has passed. Example: move at 0
        // ms, still at 10 ms starts the timer, still at 120 ms gives 110 ≥ 100 and shows it.
        if (!windowIsActive)
        {
            if (mouseMovedThisFrame)
            {
                m_hoverStartTime = null;
            }
            else if (m_mouseMoved)
            {
                if (m_hoverStartTime is null)
                {
                    m_hoverStartTime = DateTime.UtcNow;
                }
                else if ((DateTime.UtcNow - m_hoverStartTime.Value).TotalMilliseconds >= TICK_HOVER_MS)
                {
                    // Clearing the flag makes this path run once per rest; the mouse must move
                    // again before it can repeat.
                    m_mouseMoved = false;
                    
                    //Show tooltip
                    Document.Lines.GetWordAtPosition(line, column, true, out var text, out _, out _);
                    // A new request is made only when the word changes, and any earlier request is
                    // cancelled first. Since DismissWindow clears the stored word, the first hover
                    // after a dismissal always asks again.
                    if (text != requestedSymbolUnderCursor)
                    {
                        requestedSymbolUnderCursor = text;
                        cts?.Cancel();
                        cts = null;
                        if (requestedSymbolUnderCursor is not null)
                        {
                            cts = new CancellationTokenSource();
                            cancellationToken = cts.Token;
                            await ResolveHoverInfo(line, column, cancellationToken.Value);
                        }
                    }
                    
                    if (LanguageManager.Diagnostics.TryGetValue(Document.Link.Resource, out var docDiags))
                    {
                        var lineLength = Document.Lines[line].Length;
                        diagnostics = docDiags.Where(x => (x.StartLine == line && x.StartColumn <= column || x.StartLine != x.EndLine && x.StartLine <= line &&
                            column < lineLength) && (x.EndLine == line && x.EndColumn >= column || x.StartLine != x.EndLine && x.EndLine >= line && column < lineLength)).ToList();
                    }
                    
                    //We either have both, or either
                    if ((requestedSymbolUnderCursor is not null && hoverContents is not null) || (diagnostics is not null && diagnostics.Count > 0))
                    {
                        float tooltipCenterX, tooltipTopY;
                        // The popup is anchored at the hovered column one line lower, in absolute
                        // screen coordinates.
                        Panel.LineColumnToXy(line, column, out tooltipCenterX, out tooltipTopY);
                        tooltipCenterX += Panel.Layout.AbsoluteClipRect.x;
                        tooltipTopY += Panel.Layout.AbsoluteClipRect.y + Panel.LineHeight;
                        DisplayWindow(tooltipCenterX, tooltipTopY);
                    }
                }
            }
        }
        else if (mouseMovedThisFrame)
        {
            // While shown, a move closes the tooltip if the word changes, or if the same filter at
            // the new spot gives a diagnostic list that differs, in content or order, from the
            // shown one.
            var dismiss = false;
            // Window is already active, only dismiss if the user hovered a different symbol
            Document.Lines.GetWordAtPosition(line, column, true, out var text, out _, out _);
            if (text != requestedSymbolUnderCursor)
            {
                dismiss = true;
            }
            else
            {
                var len = Document.Lines[line].Length;
                if (diagnostics is not null)
                {
                    dismiss = !diagnostics.Where(x => (x.StartLine == line && x.StartColumn <= column || x.StartLine != x.EndLine && x.StartLine <= line &&
                        column < len) && (x.EndLine == line && x.EndColumn >= column || x.StartLine != x.EndLine && x.EndLine >= line && column < len)).SequenceEqual(diagnostics);
                }
            }
            if (dismiss)
            {
                DismissWindow();
            }
        }
        
        m_lastMousePos.x = _mousex;
        m_lastMousePos.y = _mousey;
        // Movement builds up here until the show path or a dismissal clears it.
        m_mouseMoved |= mouseMovedThisFrame;
    }

    public override void OnMouseLeave(float _mousex, float _mousey, eMouseButtons _buttons)
    {
        DismissWindow();
    }

    public override void OnMouseDown(float mousex, float mousey, eMouseButtons buttons)
    {
        DismissWindow();
    }
    
    /// <summary>
    /// Combined hash of the last diagnostic list turned into rows, so the rows are rebuilt only
    /// when the list changes.
    /// </summary>
    private int previousDiagnosticsHash = 0;

    /// <summary>
    /// Runs on each layout update of the popup and waits until it has been measured larger than 1
    /// pixel. Example of the horizontal shift: screen width 1920, left 1500, width 400, padding 50
    /// gives 1950 &gt; 1920, so the left edge moves to 1920 − 50 − 400 = 1470.
    /// </summary>
    private void Window_LayoutUpdate(bool _updated, rect _contentArea, rect _clipArea)
    {
        if (!_updated)
        {
            return;
        }
        if (_contentArea.w <= 1 || _contentArea.h <= 1)
        {
            return;
        }

        var padding = 50f * Panel.DPIPixelToScreenConversion;
        float? newX = null, newY = null;
        var propX = _contentArea.left + _contentArea.w + padding;
        var propY = _contentArea.top + _contentArea.h;
        if (propX > SolbeTec.GUI.WindowManager.Width)
        {
            newX = SolbeTec.GUI.WindowManager.Width - padding - _contentArea.w;
            window.Left = SolbeTec.GUI.GUIMeasurement.NativePixels(newX.Value);
        }

        // Below the line, a popup whose bottom passes the screen moves above the line; if that
        // would put its top below 0, its bottom is pinned to the screen bottom instead. Once
        // above, its top is recomputed on each update so a change in content height keeps the
        // bottom edge against the line.
        if (!windowIsAbove)
        {
            //Move the window above the line if it runs past the bottom of the screen
            if (propY > SolbeTec.GUI.WindowManager.Height)
            {
                newY = m_displayPosTop - _contentArea.h - Panel.LineHeight;
                if (newY >= 0)
                {
                    windowIsAbove = true;
                }
                else
                {
                    newY = SolbeTec.GUI.WindowManager.Height - _contentArea.h;
                }
                window.Top = SolbeTec.GUI.GUIMeasurement.NativePixels(newY.Value);
            }
        }
        else
        {
            //Keep the window anchored above the line
            var propPos = m_displayPosTop - _contentArea.h - Panel.LineHeight;
            if (propPos != window.Top.ToPixels(Panel))
            {
                newY = propPos;
            }
        }
        
        // New positions are applied as offsets from the current content area so the whole laid-out
        // area moves with the window.
        if (newX != null || newY != null)
        {
            float offsetX = newX.HasValue ? newX.Value - _contentArea.left : 0;
            float offsetY = newY.HasValue ? newY.Value - _contentArea.top : 0;
            window.Layout.AdjustAreaPositions(offsetX, offsetY);
        }
    }

    /// <summary>
    /// Returns at once if already shown; building and activating the window wait for the next
    /// post-layout pass, and that callback gives up if a dismissal happened in between.
    /// </summary>
    private void DisplayWindow(float x, float y)
    {
        if (windowIsActive)
        {
            return;
        }
        m_mouseMoved = false;
        windowIsActive = true;
        SolbeTec.GUI.WindowManager.OnPostLayout.DoOnce(() =>
        {
            if (!windowIsActive)
            {
                return;
            }
            m_displayPosTop = y;
            AttachDiagnosticsToWindow();
            // With no hover text the markdown panel is detached so the popup shows only the
            // diagnostics.
            if (!string.IsNullOrWhiteSpace(hoverContents))
            {
                if (markdownPanel.parent is null)
                {
                    m_rootPanel.AddChildGadget(markdownPanel);
                }
                markdownPanel.MarkdownContent = hoverContents;
            }
            else
            {
                markdownPanel.RemoveFromParent();
            }
            markdownPanel.ForceUpdateContent();
            // Resets the size to full width and 1 pixel high so the popup is measured again from
            // its new content.
            ForgetGadgetScaling(window);
            // No gadget in the popup receives mouse events.
            window.TraverseGadgets(_g =>
            {
                _g.HandleMouseEvents = false;
                return true;
            }, true);
            
            // windowIsAbove is reset after activation so placement starts again below the line.
            window.ActivateAt(new point(x, y), null, false, false, SolbeTec.GUI.WindowManager.MouseOverDesktopID, false);
            windowIsAbove = false;
            window.OnLayoutUpdate.DoEveryTime(Window_LayoutUpdate);
            // Rendering stays off until the first post-layout update so the popup is not drawn at
            // its position before Window_LayoutUpdate adjusts it.
            window.AllowRender = false;
            window.OnPostLayoutUpdate.DoOnce((_, _, _) =>
            {
                window.AllowRender = true;
            });
        });
    }

    /// <summary>
    /// Hover state is cleared on every call, even when no window is shown, so the next hover starts
    /// fresh; deactivation is deferred and skipped if the tooltip is shown again before it runs.
    /// </summary>
    private void DismissWindow()
    {
        diagnostics = null;
        hoverContents = null;
        requestedSymbolUnderCursor = null;
        m_hoverStartTime = null;
        m_mouseMoved = false;
        if (window is null || window.Closed || !windowIsActive)
        {
            return;
        }
        windowIsActive = false;
        
        SolbeTec.GUI.WindowManager.OnPostLayout.DoOnce(() =>
        {
            if (windowIsActive)
            {
                return;
            }
            
            window.OnLayoutUpdate.Remove(Window_LayoutUpdate);
            window.DeactivatePopup();
        });
    }

    /// <summary>
    /// If the location and layout of the popup don't care if the panels vanish we can just
    /// re-add them. They'll automatically snap back to their original positions.
    /// </summary>
    private void AttachDiagnosticsToWindow()
    {
        if (diagnostics is null || diagnostics.Count == 0)
        {
            diagnosticsPanel.RemoveFromParent();
            return;
        }
        // Folds element hashes with a multiplier of 31, so the same diagnostics in the same order
        // give the same value and skip the rebuild.
        var hashCode = diagnostics
            .Aggregate(1, (current, msg) => current * 31 + msg.GetHashCode());

        if (previousDiagnosticsHash != hashCode)
        {
            diagnosticsPanel.RemoveStackedGadgets(true);
            for (var i = 0; i < diagnostics.Count; i++)
            {
                var error = diagnostics[i];
                var stackPanel = new StackPanel()
                {
                    StyleName = "error_msg_stack"
                };
                var icon = new Image()
                {
                    StyleName = "error_msg_icon"
                };
                if (lintIcons.TryGetValue(error.Severity, out var lintPath))
                {
                    icon.ImagePath = SolbeTec.GUI.Styles.GUIStyle.ResolveGUIPath(lintPath);
                }
                // Each row is a severity icon and a label reading "code - message", or just the
                // message when there is no code; rows after the first get a 4 DPI-pixel top
                // margin.
                var label = new Label(error.Code is null ? error.Message : $"{error.Code} - {error.Message}");
                stackPanel.AddChildGadget(icon);
                stackPanel.AddChildGadget(label);
                if (i > 0)
                {
                    stackPanel.MarginTop = SolbeTec.GUI.GUIMeasurement.DpiPixels(4f);
                }
                diagnosticsPanel.AddChildGadget(stackPanel);
            }
            previousDiagnosticsHash = hashCode;
        }
        
        if (diagnosticsPanel.parent is null)
        {
            m_rootPanel.AddChildGadget(diagnosticsPanel, windowIsAbove ? -1 : 0);
        }
    }

    /// <summary>
    /// Gives up on positions outside the document or an already cancelled token. The result goes to
    /// hoverContents, which OnMouseOver reads after the await: markup content is used as is,
    /// otherwise each marked string becomes a fenced code block tagged with its language, otherwise
    /// null.
    /// </summary>
    private async Task ResolveHoverInfo(int line, int column, CancellationToken cancellationToken)
    {
        if (column < 0 || line < 0 || line >= Panel.Document.Lines.Count)
        {
            return;
        }
        if (cancellationToken.IsCancellationRequested)
        {
            return;
        }
        var hoverInfo = await Document.RequestHover(line, column, cancellationToken);
        var contents = hoverInfo?.Contents;
        hoverContents = contents?.MarkupContent is not null ? contents.MarkupContent.Value :
            contents?.MarkedStrings is not null ? string.Join(Environment.NewLine, contents.MarkedStrings.Select(x => $"```{x.Language}\r\n{x.Value}\r\n```\r\n")) :
            null;
    }
    /// <summary>
    /// Sets full tooltip width and a 1-pixel height before each display.
    /// </summary>
    private static void ForgetGadgetScaling(SolbeTec.GUI.GUIBase gadget)
    {
        gadget.Width = SolbeTec.GUI.GUIMeasurement.DpiPixels(MAX_WINDOW_WIDTH);
        gadget.Height = SolbeTec.GUI.GUIMeasurement.DpiPixels(1);
    }
}
