/*
 * Runs a code completion popup for one text editor panel. Key handlers, text input, cursor moves,
 * editor scrolls and document changes only set pending flags. A per-frame window manager
 * pre-process hook then cancels any earlier request, asks the document's language client for
 * completions and shows or repositions the popup and the parameter tooltip. Results are ranked
 * with a fuzzy matcher and drawn in a scroll panel with kind icons. A chosen item is applied as a
 * snippet with tab stops, a server text edit or a plain insert. Document changes move the tab
 * stops of an active snippet. Destroy detaches the panel, document, cursor and window manager
 * handlers that the constructor attached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Core.CoreOS.Input;
using Core.CoreOS;
using Core.CoreOS.System;
using Graphics;
using Graphics.Text;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using SolbeTec.Core.Utils;
using SolbeTec.Graphics;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Styles;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Plugins.CodeEditor2.Buffer;
using SolbeTec.Plugins.CodeEditor2.Model;
using SolbeTec.Plugins.CodeEditor2.TextMate;
using SolbeTec.Plugins.CodeEditor2.Utility;
using SolbeTec.Resources;
using SolbeTec.Utils;
using static SolbeTec.Plugins.CodeEditor2.Buffer.TextBuffer;
using Document = SolbeTec.Plugins.CodeEditor2.Model.Document;
using Math = System.Math;
using Range = OmniSharp.Extensions.LanguageServer.Protocol.Models.Range;
using WindowManager = SolbeTec.GUI.WindowManager;

namespace SolbeTec.Plugins.CodeEditor2.GUI;

/// <summary>
/// Holds three popups. The completion list is a PopupWindow that wraps a ScrollPanel, and the item
/// and parameter tooltips sit beside it. It also holds the state that links them: the selected row,
/// the raw and filtered item lists, where the list was opened, and any snippet being filled in.
/// </summary>
public class CodeCompletionWindow
{
    /// <summary>
    /// The popup height comes from the item count clamped to between 3 and this value. A list of 2
    /// items still gets 3 rows of height, and a list of 40 items shows 11 rows and scrolls.
    /// </summary>
    private const int MaxVisibleItems = 11;
    /// <summary>
    /// This is the width in unscaled pixels. ShowWindow multiplies it by the DPI factor. Rendering
    /// only ever widens the popup past it, to fit the longest visible label.
    /// </summary>
    private const int MaxWidth = 320;

    public const int MaxRankScale = 10;
    /// <summary>
    /// MaxRank is int.MaxValue / 10 - 1 = 214748363, the rank of an exact match. Times MaxRankScale
    /// it gives 2147483630, which still fits in an int.
    /// </summary>
    public const int MaxRank = int.MaxValue / MaxRankScale - 1;
    private readonly ScrollPanel scrollPanel;
    private readonly CodeCompletionTooltip itemTooltip;
    private readonly ParameterTooltip parameterTooltip;

    /// <summary>
    /// A value of -1 means no row is selected. ShowWindow sets it, and so does the deferred step of
    /// UpdateCompletionList when there is no word and no '.' before the cursor. ChangeSelectedIndex
    /// wraps it at both ends.
    /// </summary>
    private int selectedIndex;

    /// <summary>
    /// rawCompletionItems keeps the last server response. completionList is the subset whose label
    /// ranks above zero for the current word, and all drawing and hit testing uses it.
    /// </summary>
    private IReadOnlyList<CompletionItem> rawCompletionItems;
    private IReadOnlyList<CompletionItem> completionList;

    /// <summary>
    /// candidateOffset is the word start column from the last completion request. Snippet uses it
    /// as the column base for tab stops on the first line.
    /// </summary>
    private int candidateOffset;
    /// <summary>
    /// candidateLine and candidateCharacterIndex record the cursor line and the cursor column minus
    /// one from when the popup opened. Moving to or left of that column, or onto another line,
    /// dismisses the popup unless the cursor is in a function context.
    /// </summary>
    private int candidateLine;
    private int candidateCharacterIndex;

    /// <summary>
    /// This is non-null while a snippet still has tab stops to visit. It keeps IsActive true after
    /// the list popup has closed, so Enter and the accept hotkey keep moving through the stops.
    /// </summary>
    private Snippet activeSnippet;

    /// <summary>
    /// A new source is created on each pre-process pass and the old one is cancelled. This stops an
    /// older completion request from overwriting a newer one once it returns.
    /// </summary>
    private CancellationTokenSource cancellationTokenSource;

    /// <summary>
    /// canAutoSize is cleared when the user resizes the popup by hand and set again by ShowWindow.
    /// Render only sets the window size while it is true.
    /// </summary>
    private bool canAutoSize;
    /// <summary>
    /// fPendingDisplay marks that a request is waiting for the next pre-process pass.
    /// </summary>
    private bool fPendingDisplay;
    private bool wasInvokedForFunction;
    /// <summary>
    /// fAllowEmptyCandidate is null when only the parameter tooltip was requested. Otherwise it
    /// holds the allowEmptyCandidate value for the list request.
    /// </summary>
    private bool? fAllowEmptyCandidate;
    private bool fShowParameters;

    /// <summary>
    /// This is the y position just below the cursor line where the popup was placed. UpdatePosition
    /// moves the popup above the line when this y plus the popup height would pass the bottom of
    /// the screen.
    /// </summary>
    private float m_displayPosTop;

    /// <summary>
    /// This font draws the kind glyphs and is also the basis of LineHeightPx, so row height follows
    /// the icon font rather than the label font.
    /// </summary>
    private static readonly HbFontFace iconFont = HbFontManager.GetFont("intellisense_icon_font",
        SharpFont.StyleFlags.None);

    [CSS("colour")] public Colour ContentColor { get; set; }

    [CSS("selection_colour")] public Colour HighlightColor { get; set; }

    [CSS("mouse_over_colour")] public Colour MouseOverColor { get; set; }

    /// <summary>
    /// This is the editor theme's font size, so the labels use the same point size as the code
    /// text.
    /// </summary>
    private int PtSize => TextEditorPanel.Theme.Font.Size;

    /// <summary>
    /// The line height is cached by DPI and font size, because render and hit testing read
    /// LineHeightPx many times per frame.
    /// </summary>
    private SolbeTec.Graphics.Dpi m_lineHeightCacheDpi;
    private int m_lineHeightCacheFontSize;
    private float m_lineHeightCachePx = -1f;

    /// <summary>
    /// The height is the icon font's line height at the current size and DPI plus two screen
    /// conversion units. For example, an 18 px font line with a conversion of 1 gives 20. The value
    /// is recomputed only when the DPI or the font size differs from the cached pair.
    /// </summary>
    public float LineHeightPx
    {
        get
        {
            int ptSize = PtSize;
            Dpi dpiNow = Panel.DesktopDPI;

            if (dpiNow == m_lineHeightCacheDpi && ptSize == m_lineHeightCacheFontSize)
            {
                return m_lineHeightCachePx;
            }

            float newLineHeight = iconFont.GetLineHeight(PtSize, Panel.DesktopDPI)
                                  + 2 * Panel.DPIPixelToScreenConversion;

            m_lineHeightCachePx = newLineHeight;
            m_lineHeightCacheDpi = dpiNow;
            m_lineHeightCacheFontSize = ptSize;

            return newLineHeight;
        }
    }

    private TextEditorPanel Panel { get; }
    private Cursor Cursor => Panel.Cursor;
    private Selection Selection => Panel.Selection;
    private Document Document => Panel.Document;

    internal PopupWindow window { get; private set; }

    /// <summary>
    /// This is false once Destroy has cleared the window or after the popup closes.
    /// </summary>
    public bool IsVisible => window != null && !window.Closed;

    /// <summary>
    /// This stays true after the list closes if a snippet is still active. OnKeyDown uses it to
    /// keep handling arrows and accept keys for the snippet.
    /// </summary>
    public bool IsActive => IsVisible || activeSnippet != null;

    /// <summary>
    /// Builds the popup and wires the handlers. Destroy removes the document, editor scroll, cursor
    /// and pre-process handlers. The two tooltips are created last; the activity lambda reads
    /// parameterTooltip only when it fires.
    /// </summary>
    public CodeCompletionWindow(TextEditorPanel panel)
    {
        Panel = panel ?? throw new ArgumentNullException(nameof(panel));
        rawCompletionItems = Array.Empty<CompletionItem>();
        completionList = Array.Empty<CompletionItem>();
        canAutoSize = true;

        // This runs before the scroll panel is built, and the scroll panel's initializer reads
        // ContentColor.
        SolbeTec.GUI.Styles.StyleManager.Set(this, "code_completion_window2");

        window = new PopupWindow
        {
            StyleName = "code_completion_window",
            Owner = Panel,
            FocusParent = Panel,
            HandleMouseEvents = true,
            ClampToView = false,
        };
        // Both the flag and the property are cleared so the popup stays open while keyboard focus
        // remains in the editor. ShowWindow activates it with focus: false.
        window.WindowFlags &= ~eWindowFlags.CloseOnFocusLost;
        window.CloseOnFocusLost = false;
        window.OnResize.DoEveryTime(Window_OnResize);
        scrollPanel = new ScrollPanel
        {
            StyleName = "text_editor_codecomplete_frame",
            ScrollPanelFlags = eScrollPanelFlags.HorizontalHidden,
            ContentColour = ContentColor
        };
        scrollPanel.OnMouseDown.DoEveryTime(Window_OnMouseDown);
        scrollPanel.ScrollBars[0].ScrollBarFlags |= eScrollBarFlags.NormalScrollBarWidth;
        scrollPanel.OnClientRender.DoEveryTime(CodeCompletionWindow_OnRender);
        window.AddChildGadget(scrollPanel);
        Document.OnDocumentChanged.DoEveryTime(Document_OnChange);
        Panel.Window.ScrollPanel.OnScroll.DoEveryTime(Panel_OnScroll);
        window.OnLayoutUpdate.DoEveryTime(Window_OnLayoutUpdate);
        // When the popup deactivates, the parameter tooltip's bottom anchor is cleared.
        // UpdatePosition set that anchor when it flipped the list above the cursor line.
        window.OnActiveStateChange.DoEveryTime(_active =>
        {
            if (!_active)
            {
                parameterTooltip.DisplayPosBottom = null;
            }
        });
        Panel.Cursor.OnCursorMoved.DoEveryTime(Cursor_OnCursorMoved);
        WindowManager.OnPreProcess.DoEveryTime(WindowManager_OnPreProcess);
        itemTooltip = new CodeCompletionTooltip(this, panel);
        parameterTooltip = new ParameterTooltip(panel);
    }

    /// <summary>
    /// Runs once per frame and does nothing unless a request is pending. It is async void, so
    /// exceptions are caught here: cancellation is ignored and everything else is logged. It shows
    /// the parameter tooltip first and stops if that work was cancelled. If the popup is open it
    /// refreshes the list (only for a list request) and queues a reposition. If the popup is closed
    /// and a list was requested, it opens the window.
    /// </summary>
    private async void WindowManager_OnPreProcess(TimeSpan delta)
    {
        if (!fPendingDisplay)
            return;
        
        // The flags are copied and reset before the first await. A request made while this pass is
        // awaiting then sets them again and is handled on a later frame, rather than being lost or
        // read twice.
        var allowEmptyCandidate = fAllowEmptyCandidate;
        var showParameters = fShowParameters;
        fAllowEmptyCandidate = null;
        fShowParameters = false;
        fPendingDisplay = false;
        
        try
        {
            if (cancellationTokenSource != null)
            {
                // Cancelling the previous source makes any still-running UpdateCompletionList
                // return at its cancellation check. It then leaves the lists as they were instead
                // of writing an outdated response.
                await cancellationTokenSource.CancelAsync();
            }

            cancellationTokenSource = new CancellationTokenSource();
            CancellationToken cancelToken = cancellationTokenSource.Token;

            if (showParameters)
            {
                await parameterTooltip.TryDisplayAtCursor(cancelToken);

                if (cancelToken.IsCancellationRequested)
                    return;
            }

            if (IsVisible)
            {
                // When only the parameter tooltip was requested, allowEmptyCandidate is null and
                // the list is not refreshed, but the popup is still moved to follow the cursor.
                if (allowEmptyCandidate is {} eac)
                {
                    await UpdateCompletionList(eac, cancelToken);
                }

                ResolveDisplayPosition(out float x, out float y);

                // The move is deferred until after input handling, so it uses the position
                // measured here even if more keys arrive this frame.
                WindowManager.OnPostInput.DoOnce(() =>
                {
                    window.SetPosition(new point(x, y), animate: false, false);
                });
            }
            else if (allowEmptyCandidate is {} eac)
            {
                await ShowWindow(eac, cancelToken);
            }
        }
        catch (TaskCanceledException)
        {
        }
        catch (Exception ex)
        {
            Log.WriteLine(eLog.Error, $"CodeCompletionWindow Exception: {ex.Message}\n{ex.StackTrace}");
        }
    }

    /// <summary>
    /// This only records the request, so several calls in one frame collapse into one, and the last
    /// allowEmptyCandidate value wins. When true, the list can open with no word at the cursor, for
    /// example after '(' or '.'.
    /// </summary>
    public void ShowCompletionList(bool allowEmptyCandidate)
    {
        fAllowEmptyCandidate = allowEmptyCandidate;
        fPendingDisplay = true;
    }

    /// <summary>
    /// Passing false clears a true value set earlier in the same frame, but fPendingDisplay stays
    /// set.
    /// </summary>
    public void ShowParameterTooltip(bool showParameters)
    {
        fShowParameters = showParameters;
        fPendingDisplay = true;
    }

    /// <summary>
    /// Keeps the popups in step with the cursor. The parameter tooltip closes when the cursor
    /// leaves its scope, and it is requested again when the eager option is on and the cursor is
    /// inside an unclosed '('. The list is dismissed when the cursor moves before the position
    /// where it opened.
    /// </summary>
    private void Cursor_OnCursorMoved(TextEditorPanel doc, CursorMovedArgs args)
    {
        parameterTooltip.DismissIfOutsideParameterScope();

        if (Panel.Focused && TextEditorPanel.Options.EnableEagerParameterTooltipWhenTextCursorInArguments)
        {
            ResolveCursorContext(Cursor.Line, Cursor.Character, out _, out int braceStack);
            if (braceStack > 0)
            {
                ShowParameterTooltip(true);
            }
        }
        
        if (!(window == null || window.Closed))
        {
            // For example, if the list opened at column 10, candidateCharacterIndex is 9. Moving
            // to column 9 or less on that line, or to any other line, leads to a check for
            // function context.
            if (Cursor.Line == candidateLine && Cursor.Character <= candidateCharacterIndex ||
                Cursor.Line != candidateLine)
            {
                ResolveCursorContext(Cursor.Line, Cursor.Character, out char lhsCh, out int braceStack);
                // An unclosed '(' to the left, or a trigger character as the nearest non-space
                // character, keeps the list open. This covers, for example, moving inside call
                // arguments.
                wasInvokedForFunction = braceStack > 0 || IsTriggerOperator(lhsCh);

                if (!wasInvokedForFunction)
                {
                    Dismiss();
                    
                    WindowManager.OnPostLayout.DoOnce(() =>
                    {
                        Dismiss();
                    });
                }
            }
        }
    }

    /// <summary>
    /// Repositions only when the layout actually changed and the popup is open.
    /// </summary>
    private void Window_OnLayoutUpdate(bool _updated, rect _contentarea, rect _cliparea)
    {
        if (window == null || window.Closed || !_updated)
        {
            return;
        }

        UpdatePosition(_contentarea);
    }

    /// <summary>
    /// Places the popup below or above the cursor line and puts the item tooltip next to the
    /// selected row. For example, with m_displayPosTop 700, content height 220, screen height 800
    /// and editor line height 20: 700 + 220 &gt; 800, so the top becomes 700 - 20 - 220 = 460. The
    /// parameter tooltip is then anchored so its bottom sits at that top.
    /// </summary>
    private void UpdatePosition(rect _contentarea)
    {
        float windowPosTop = m_displayPosTop;

        if (m_displayPosTop + _contentarea.h > WindowManager.Height)
        {
            
            windowPosTop = m_displayPosTop - Panel.LineHeight - _contentarea.h;
            parameterTooltip.DisplayPosBottom = GUIMeasurement.NativePixels(windowPosTop);
        }
        else
        {
            parameterTooltip.DisplayPosBottom = null;

            // When the list stays below the line and the parameter tooltip is shown below the line
            // as well, the list starts at the tooltip's bottom so the two do not overlap.
            if (parameterTooltip.IsVisible && parameterTooltip.displayBelowLine)
            {
                windowPosTop = parameterTooltip.panelBottom;
            }
        }

        // The layout areas are shifted by the same delta as Top, so the scroll panel's rectangles
        // match the new position without a full layout pass.
        if (windowPosTop != _contentarea.top)
        {
            window.Top = GUIMeasurement.NativePixels(windowPosTop);

            float deltaY = windowPosTop - _contentarea.top;

            window.Layout.AdjustAreaPositions(0, deltaY);
        }

        // The item tooltip's y is the selected row's offset minus the scroll, clamped so it never
        // starts above the content area or later than one row before its bottom. For example, with
        // a top of 100, row 3, line height 20 and scroll 0, it is placed at 160.
        float minTop = _contentarea.top;
        float maxBottom = _contentarea.bottom - LineHeightPx;

        float localY = MathHelper.Clamp(
            minTop + selectedIndex * LineHeightPx - scrollPanel.VerticalScrollValue,
            minTop,
            maxBottom);

        itemTooltip.SetPosition(
            window.AbsoluteContentRect.right,
            localY);
    }

    /// <summary>
    /// A resize drag by the user turns off auto sizing, so Render no longer overwrites the chosen
    /// size until ShowWindow opens the popup again. Focus goes back to the editor panel.
    /// </summary>
    private void Window_OnResize(GUIMeasurement[] anchors, GUIMeasurement width, GUIMeasurement height)
    {
        if (window.Resizing != eResizeFlags.None)
        {
            canAutoSize = false;
            SolbeTec.IDE.WindowManager.SetFocus(window.FocusParent, true);
        }
    }

    /// <summary>
    /// Editor scrolling moves the popup with the text. It closes the popup once the anchor point
    /// scrolls outside the editor's content rectangle.
    /// </summary>
    private void Panel_OnScroll(eGUIDirection __scrolldirection, float __scrollvalue)
    {
        parameterTooltip.UpdateOnPanelScroll();
            
        if (window == null || window.Closed)
        {
            return;
        }

        ResolveDisplayPosition(out float x, out float y);
        rect contentRect = Panel.Window.ScrollPanel.AbsoluteContentRect;

        // y is the point just below the cursor line, so the popup closes as soon as that point
        // leaves the visible editor area, above or below.
        bool tooltipIsOutsideScrollArea = y < contentRect.top || y > contentRect.bottom;

        if (tooltipIsOutsideScrollArea)
        {
            Dismiss();
        }
        else
        {
            m_displayPosTop = y;

            window.SetPosition(new point(x, y), animate: false, false);
            UpdatePosition(window.RelativeContentRect);
        }

        parameterTooltip.UpdateOnPanelScroll();
    }

    /// <summary>
    /// DismissProgressive runs before window is cleared, so the popup is still deactivated. With
    /// window null, IsVisible is false and each handler that checks the window returns early.
    /// </summary>
    public void Destroy()
    {
        if (window != null)
        {
            DismissProgressive();

            window.Tag = "CodeCompletionWindow_Destroy";
            window = null;
        }

        itemTooltip.Destroy();
        parameterTooltip.Destroy();

        Document.OnDocumentChanged.Remove(Document_OnChange);
        Panel.Window.ScrollPanel.OnScroll.Remove(Panel_OnScroll);
        Panel.Cursor.OnCursorMoved.Remove(Cursor_OnCursorMoved);
        WindowManager.OnPreProcess.Remove(WindowManager_OnPreProcess);
    }

    /// <summary>
    /// Returns true only on the paths that handle the key here: comma or '(', accept with a
    /// selected item, snippet advance, and successful Up or Down moves. The order of the checks
    /// matters, because the earlier checks decide whether a key opens, updates or closes the list
    /// before the snippet and accept logic run.
    /// </summary>
    public bool OnKeyDown(Key key, Scancode scanCode, KeyModifiers modifiers, bool repeat)
    {
        // The shortcut modifier is Command on Mac and Control elsewhere.
        KeyModifiers mod_meta =
            Platform.OSType == OSType.Mac ?
            KeyModifiers.LeftMeta | KeyModifiers.RightMeta :
            KeyModifiers.LeftControl | KeyModifiers.RightControl;

        bool hasMetaMod     = ((modifiers & mod_meta) != KeyModifiers.None);
        bool hasShiftMod    = (((int)modifiers & (int)KeyModifiers.Shift) != 0);
        bool hasAltMod      = (((int)modifiers & (int)KeyModifiers.Alt) != 0);
        bool hasModifiers   = hasMetaMod || hasShiftMod || hasAltMod;

        bool keyIsPrintable = IsPrintableKey(key);
        
        // Combinations such as Ctrl+Up or Shift+F5 are left to the editor. A modified printable
        // key, such as Shift+9, still goes on.
        if (hasModifiers && !keyIsPrintable)
        {
            return false;
        }

        #region Abort CC on eager invocation disallow
        
        // Shift+9 is treated as the opening parenthesis in this method. With the eager option off,
        // it is left entirely to the editor.
        if (!TextEditorPanel.Options.EnableEagerCodeCompletionInvocationOnBrace)
        {
            if (hasShiftMod && key == Key._9)
            {
                return false;
            }
        }
            

        #endregion

        // When the list is closed, a plain printable key other than Space schedules a list request
        // and returns false, so the editor still inserts the character.
        if (!IsVisible && keyIsPrintable && !hasMetaMod && !hasAltMod && key != Key.Space &&
            !Hotkey.IsPressed("AcceptCodeCompletionItem"))
        {
            ShowCompletionList(true);
            return false;
        }

        // Predicts the column this key will leave the cursor at, so the context below matches the
        // text after the key. For example, at column 5 Backspace and Left give 4, while Right and
        // Shift+0 give 6.
        int candidateCharIndex = Cursor.Character + key switch
        {
            Key.Backspace => -1,
            Key.Left => -1,
            Key._0 when hasShiftMod => +1,
            Key.Right => +1,
            _ => 0
        };

        ResolveCursorContext(
            Cursor.Line,
            candidateCharIndex,
            out char lhsCh,
            out int braceStack);

        wasInvokedForFunction = braceStack > 0 || IsTriggerOperator(lhsCh);

        // With the eager whitespace option, Space inside an unclosed '(' or after a trigger
        // character opens the list and the parameter tooltip. Otherwise Space closes one popup
        // layer.
        if (key == Key.Space)
        {
            bool alwaysInvokeOnWhitespace =
                TextEditorPanel.Options.EnableEagerCodeCompletionInvocationOnWhitespace;

            if (alwaysInvokeOnWhitespace && (braceStack > 0 || IsTriggerOperator(lhsCh)))
            {
                ShowCompletionList(true);
                ShowParameterTooltip(true);
            }
            else
            {
                DismissProgressive();
            }
            
            return false;
        }
        else if (key == Key.OemComma || (hasShiftMod && key == Key._9))
        {
            ShowCompletionList(true);
            ShowParameterTooltip(true);
            return true;
        }
        else
        {
            // This sets the tooltip flag without fPendingDisplay, so it only takes effect if
            // another request in the same frame marks a display as pending.
            if (TextEditorPanel.Options.EnableEagerParameterTooltipWhenTextCursorInArguments && braceStack > 0)
            {
                fShowParameters = true;
            }
        }

        if (Hotkey.IsPressed("Cancel"))
        {
            return DismissProgressive();
        }

        // Only letters, digits, Shift+Minus, apostrophe, Enter, Space, arrows, Backspace, Delete,
        // period and the accept hotkey keep the list. Any other key closes everything and goes to
        // the editor.
        if ((key is >= Key.a and <= Key.z || key is >= Key._0 and <= Key._9 || hasShiftMod &&
                key == Key.Minus || key == Key.Apostrophe || key == Key.Enter || key == Key.Space ||
                key == Key.Up || key == Key.Down || key == Key.Left || key == Key.Right ||
                key == Key.Backspace || key == Key.Delete || key == Key.Period ||
                Hotkey.IsPressed("AcceptCodeCompletionItem"))
            == false)
        {
            Dismiss();
            return false;
        }

        // && binds tighter than ||. The list closes on Backspace at or left of the opening column
        // on the same line, or on any key once the cursor is on another line.
        if (key == Key.Backspace && Cursor.Line == candidateLine &&
            Cursor.Character <= candidateCharacterIndex ||
            Cursor.Line != candidateLine)
        {
            Dismiss();
            return false;
        }

        // While the parameter tooltip is active, Left, Right and ')' either close everything, when
        // there is no word at the predicted column and no function context, or refresh the tooltip
        // and the list. The list is refreshed only if it is already open.
        if (parameterTooltip.WindowIsActive)
        {
            if (key == Key.Right || key == Key.Left || key == Key._0 && hasShiftMod)
            {
                if (!Document.Lines.GetWordAtPosition(
                        Cursor.Line,
                        candidateCharIndex,
                        false,
                        out _,
                        out _,
                        out _) && !wasInvokedForFunction)
                {
                    Dismiss();
                    return false;
                }

                if (wasInvokedForFunction)
                {
                    ShowCompletionList(IsVisible);
                    ShowParameterTooltip(true);
                    return false;
                }
            }
        }

        if (IsActive)
        {
            // Up and Down wrap around the list. They return false when the popup is gone or the
            // list is empty.
            if (key == Key.Up)
            {
                return ChangeSelectedIndex(-1);
            }

            if (key == Key.Down)
            {
                return ChangeSelectedIndex(+1);
            }

            if (activeSnippet != null)
            {
                // While a snippet is active, the accept hotkey always advances to the next tab
                // stop, and Enter does so only when the list is closed. After NextTabStop moves to
                // the final stop, it returns false and the snippet ends.
                if (Hotkey.IsPressed("AcceptCodeCompletionItem") || !IsVisible && key == Key.Enter)
                {
                    if (!activeSnippet.NextTabStop())
                    {
                        activeSnippet = null;
                    }

                    return true;
                }

                // Any other key with the cursor off every tab stop line ends the snippet and goes
                // to the editor.
                if (!activeSnippet.IsCursorInTabStop)
                {
                    activeSnippet = null;
                    return false;
                }
            }

            if (key == Key.Enter || Hotkey.IsPressed("AcceptCodeCompletionItem"))
            {
                // selectedIndex -1 or an index past the end gives null here, so Enter with no
                // selection closes a layer instead of inserting.
                CompletionItem item = completionList.ElementAtOrDefault(selectedIndex);

                if (item is null || completionList.Count == 0)
                {
                    DismissProgressive();
                    return false;
                }

                // The task is not awaited. The edit runs at once up to the ExecuteCommand await,
                // and the rest finishes later.
                ApplyCompletionItem(item).ConfigureAwait(false);
                return true;
            }
            else
            {
                // Any other key refreshes the list. An empty word is allowed only in a function
                // context or right after a '.'.
                ShowCompletionList(wasInvokedForFunction || key == Key.Period);
            }
        }

        return false;
    }

    /// <summary>
    /// Ctrl+Space requests the list and the parameter tooltip. Only the Control keys are checked
    /// here, Meta is not.
    /// </summary>
    public bool OnTextInput(char ch)
    {
        if (ch == ' ')
        {
            if (KeyboardManager.IsKeyDown(Key.LeftControl) || KeyboardManager.IsKeyDown(Key.RightControl))
            {
                ShowCompletionList(true);
                ShowParameterTooltip(true);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Maps a click to a row as (mousey + scroll) / LineHeightPx. For example, mousey 45, scroll 40
    /// and row height 20 give row 4. A click below the last row ends an active snippet. A click on
    /// a row applies that item and then, after layout, gives focus back to the editor. A function
    /// reopens the list and tooltip, and any other kind closes them.
    /// </summary>
    private void Window_OnMouseDown(float mousex, float mousey, eMouseButtons buttons)
    {
        if (window == null || window.Closed)
        {
            return;
        }

        int hitEntry = (int)((mousey + scrollPanel.VerticalScrollValue) / LineHeightPx);
        CompletionItem cItem = completionList.ElementAtOrDefault(hitEntry);

        if (activeSnippet != null && cItem == null)
        {
            activeSnippet = null;
            return;
        }

        if (cItem != null)
        {
            ApplyCompletionItem(cItem)
                .ContinueWith(_ =>
                {
                    WindowManager.OnPostLayout.DoOnce(() =>
                    {
                        // Restore focus to text editor panel
                        SolbeTec.IDE.WindowManager.SetFocus(Panel, true);
                        if (cItem.Kind == CompletionItemKind.Function)
                        {
                            ShowCompletionList(true);
                            ShowParameterTooltip(true);
                        }
                        else
                        {
                            Dismiss();
                        }
                    });
                })
                .ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Replaces the word being typed with the item's text. It takes the first branch that applies:
    /// a snippet, a server insert/replace edit, a server text edit, or the item's InsertText or
    /// Label. It then applies any additional edits, runs the item's command, and for functions and
    /// constructors may add "()" and request the parameter tooltip.
    /// </summary>
    public async Task ApplyCompletionItem(CompletionItem item)
    {
        if (item == null)
        {
            return;
        }

        // Walks left from the cursor over ASCII letters, digits, '_', '#' and '@' to find the
        // start of the typed word. For example, "  draw_sp" with the cursor at 9 gives
        // characterOrigin 2, so "draw_sp" is what gets replaced.
        string textToComplete = Document.Lines[Cursor.Line].Text;

        int characterOrigin = Math.Min(Cursor.Character, textToComplete.Length);

        while (characterOrigin > 0 && (
                   char.IsAsciiLetterOrDigit(textToComplete[characterOrigin - 1]) ||
                   textToComplete[characterOrigin - 1] == '_' ||
                   textToComplete[characterOrigin - 1] == '#' ||
                   textToComplete[characterOrigin - 1] == '@'
               ))
        {
            characterOrigin--;
        }

        // The popup is closed and the selection cleared before BeginEdit. The edit object stays
        // open until editInfo.End at the end of the method.
        window?.DeactivatePopup();
        DismissProgressive();
        Selection.Cancel();
        TextEditInfo editInfo = Document.Lines.BeginEdit(false, Selection, Cursor);

        // Multi-line text from items that ask for adjusted indentation goes through the document's
        // pretty printer at the target position. Single-line text is inserted as it is.
        void StandardTextInsert(int line, int column, string text)
        {
            if (item.InsertTextMode == InsertTextMode.AdjustIndentation && text.Contains('\n'))
            {
                text = Document.Lines.PrettyPrintText(text, line, column);
            }

            Document.Lines.Insert2(line, column, text);
        }
        
        if (item.InsertTextFormat == InsertTextFormat.Snippet)
        {
            string snippet = item.InsertText ?? item.Label;

            if (snippet == null)
            {
                return;
            }

            // Deletes the typed word from characterOrigin to the cursor. Max keeps a cursor left
            // of the origin from giving a negative length.
            int deleteLength = Math.Max(0, Cursor.Character - characterOrigin);

            Document.Lines.Delete(Cursor.Line, characterOrigin, deleteLength);
            
            // The snippet is trimmed, and each line ending becomes a newline plus the cursor
            // line's indentation, so continuation lines start at that line's indent level.
            if (item.InsertTextMode == InsertTextMode.AdjustIndentation && snippet.Contains('\n'))
            {
                int indentData = Document.Lines.DetectIndentLevelForLine(Cursor.Line);
                string indentString = Document.Lines.GenerateIndentStringForLevel(indentData, column: 0);

                snippet = snippet.Trim();
                snippet = snippet.ReplaceLineEndings(Environment.NewLine + indentString);
            }

            // Begin inserts the expanded text and returns null when no later tab stop is left to
            // visit. In that case, no snippet state is kept.
            activeSnippet = Snippet.Begin(this, snippet, Cursor.Line, characterOrigin); 
        }
        else if (item.TextEdit?.InsertReplaceEdit is { } sire)
        {
            Range replace = sire.Replace;
            Range insert = sire.Insert;

            // An empty Replace range deletes nothing. The new text always goes at the Insert
            // range's start.
            if (replace.Start.CompareTo(replace.End) != 0)
            {
                Document.Lines.Delete(
                    replace.Start.Line,
                    replace.Start.Character,
                    replace.End.Line,
                    replace.End.Character);
            }

            StandardTextInsert(insert.Start.Line, insert.Start.Character, sire.NewText);
        }
        else if (item.TextEdit?.TextEdit is { } ste)
        {
            Range te_range = ste.Range;
            // With no range, the typed word is replaced. The cursor then moves right by the new
            // text length minus the gap between the cursor and characterOrigin as measured after
            // the insert.
            if (te_range is null)
            {
                Document.Lines.Delete(
                    Cursor.Line,
                    characterOrigin,
                    Cursor.Line,
                    Cursor.Character);

                StandardTextInsert(Cursor.Line, characterOrigin, ste.NewText);
                var delta = Cursor.Character - characterOrigin;
                Cursor.Move(
                    0,
                    ste.NewText.Length - delta);
            }
            else
            {
                // With a range, a non-empty range is deleted, the text goes at its start, and the
                // cursor moves right by the full new text length.
                if (te_range.Start.CompareTo(te_range.End) != 0)
                {
                    Document.Lines.Delete(
                        te_range.Start.Line,
                        te_range.Start.Character,
                        te_range.End.Line,
                        te_range.End.Character);
                }

                StandardTextInsert(te_range.Start.Line, te_range.Start.Character, ste.NewText);
                Cursor.Move(
                    0,
                    ste.NewText.Length);
            }
        }
        else
        {
            // fall back to old insert
            string insert = item.InsertText ?? item.Label;
            if (!string.IsNullOrEmpty(insert))
            {
                // The typed word is replaced and the cursor column set to characterOrigin plus the
                // insert length. For example, origin 4 and "draw" give column 8.
                int moveLeft = Math.Max(0, Cursor.Character - characterOrigin);

                Document.Lines.Delete(Cursor.Line, characterOrigin, moveLeft);
                StandardTextInsert(Cursor.Line, characterOrigin, insert);
                Cursor.Set(-1, characterOrigin + insert.Length, eCursorMode.Line);
            }
        }

        // Extra edits run in list order after the main edit, each as a delete of its range
        // followed by an insert at its start.
        if (item.AdditionalTextEdits != null)
        {
            foreach (var edit in item.AdditionalTextEdits)
            {
                Document.Lines.Delete(
                    edit.Range.Start.Line,
                    edit.Range.Start.Character,
                    edit.Range.End.Line,
                    edit.Range.End.Character);
                Document.Lines.Insert2(
                    edit.Range.Start.Line,
                    edit.Range.Start.Character,
                    edit.NewText);
            }
        }

        // The command runs before the auto-brace step and before editInfo.End.
        await Document.Client.ExecuteCommand(item.Command);

        bool autoInsertBraces = TextEditorPanel.Options.AutoInsertBraces;
        if (autoInsertBraces && item.Kind is CompletionItemKind.Function or CompletionItemKind.Constructor)
        {
            wasInvokedForFunction = true;
            string newLine = Document.Lines[Cursor.Line].Text;
            int insertColumn = Cursor.Character;
            // "()" is added only when the character at the cursor is not already '('. The cursor
            // moves 2, past both parentheses, when Detail contains "():", and otherwise 1, between
            // them.
            if (insertColumn >= newLine.Length || newLine[insertColumn] != '(')
            {
                Document.Lines.Insert2(Cursor.Line, insertColumn, "()");
                Cursor.Move(0, item.Detail != null && item.Detail.Contains("():") ? 2 : 1);
                ShowCompletionList(true);
                ShowParameterTooltip(true);
            }

            ShowCompletionList(true);
            ShowParameterTooltip(true);
        }

        editInfo.End();
    }

    /// <summary>
    /// Opens the popup at the cursor word, but only while the editor has focus. The position is
    /// measured now, and activation waits until after input. The height is the item count clamped
    /// to 3..11 rows in DPI-independent units plus 3, then scaled. For example, 5 items with
    /// LineHeightPx 40 at a factor of 2 give (5 * 20 + 3) * 2 = 206.
    /// </summary>
    public async Task ShowWindow(bool allowEmptyCandidate, CancellationToken cancelToken)
    {
        if (!Panel.HasFocus)
        {
            return;
        }

        selectedIndex = -1;

        await UpdateCompletionList(allowEmptyCandidate, cancelToken);

        // When the server returns no matches, no popup opens and the candidate position stays
        // unchanged.
        if (completionList == null || completionList.Count == 0)
        {
            return;
        }

        candidateLine = Cursor.Line;
        // The opening column minus one is what Cursor_OnCursorMoved and OnKeyDown compare against
        // to tell when the cursor has moved back past the word.
        candidateCharacterIndex = Cursor.Character - 1;

        ResolveDisplayPosition(out float x, out float y);
        
        WindowManager.OnPostInput.DoOnce(() =>
        {
            // Destroy may have run between the request and this deferred step.
            if (window == null)
            {
                return;
            }

            float dpiFactor = Panel.DPIPixelToScreenConversion;
            m_displayPosTop = y;
            float h = (Math.Clamp(completionList.Count, 3, MaxVisibleItems) * (LineHeightPx / dpiFactor)) + 3;

            window.ActivateAt(
                new point(x, y),
                new point(MaxWidth * dpiFactor, h * dpiFactor),
                animate: false,
                focus: false,
                SolbeTec.IDE.WindowManager.FindContainingDesktop(Panel));


            canAutoSize = true;
        });
    }

    /// <summary>
    /// Closes one layer per call and returns whether anything closed, which is also the Cancel
    /// hotkey's result. The item tooltip and the list close together first. The parameter tooltip
    /// closes only on a call that found neither open, so two presses of Cancel close the list and
    /// then the tooltip.
    /// </summary>
    public bool DismissProgressive(bool allowParameterDismiss = true)
    {
        wasInvokedForFunction = false;
        activeSnippet = null;

        bool didDismiss = itemTooltip.DismissWindow();

        if (window != null && !window.Closed)
        {
            window?.DeactivatePopup();
            didDismiss = true;
        }

        if (!didDismiss && allowParameterDismiss && parameterTooltip.IsVisible)
        {
            parameterTooltip.DismissWindow();
            didDismiss = true;
        }

        return didDismiss;
    }

    /// <summary>
    /// Closes the list, the item tooltip and any snippet at once. While the editor has focus, the
    /// parameter tooltip stays if the cursor is still inside its parameter scope.
    /// </summary>
    public void Dismiss()
    {
        wasInvokedForFunction = false;
        activeSnippet = null;
        itemTooltip.DismissWindow();
        window?.DeactivatePopup();

        if (Panel.Focused)
        {
            parameterTooltip.DismissIfOutsideParameterScope();
        }
        else
        {
            parameterTooltip.DismissWindow();
        }
    }

    /// <summary>
    /// Fills completionList for the word at the cursor. Right away, it filters the previous
    /// response with the new word, then it awaits the server and filters the fresh items by label.
    /// No client, or a context that should not complete, gives an empty list and sets
    /// candidateOffset to the cursor column.
    /// </summary>
    private async Task UpdateCompletionList(bool allowEmptyCandidate, CancellationToken cancelToken)
    {
        if (Document.Client == null)
        {
            rawCompletionItems = Array.Empty<CompletionItem>();
            completionList = rawCompletionItems;
            selectedIndex = 0;
            candidateOffset = Cursor.Character;
            return;
        }

        ResolveCursorContext(Cursor.Line, Cursor.Character, out char lhsCh, out _);
        bool hasWord = Document.Lines.GetWordAtPosition(
            Cursor.Line,
            Cursor.Character,
            false,
            out string word,
            out int wordStart,
            out TmToken token);

        // No completion is offered for an empty word unless allowed, for a word starting with a
        // digit, inside a token whose scope starts with "string", or inside a "comment" token. A
        // comment is allowed only for an empty word or one starting with '@'.
        if (!allowEmptyCandidate && !hasWord ||
            word != null && word.Length > 0 && char.IsDigit(word[0]) ||
            token != null && token.StartsWith("string") ||
            token != null && token.StartsWith("comment") && !string.IsNullOrEmpty(word) && word[0] != '@')
        {
            rawCompletionItems = Array.Empty<CompletionItem>();
            completionList = rawCompletionItems;
            selectedIndex = 0;
            candidateOffset = Cursor.Character;
            return;
        }

        if (!hasWord)
        {
            wordStart = Cursor.Character;
            word = "";
        }

        selectedIndex = 0;
        // The old response is filtered with the new word first, so the visible list narrows while
        // the request is in flight.
        completionList = rawCompletionItems
            .Where(x => CalculateCandidateRank(x.InsertText ?? x.Label, word, null) > 0)
            .ToList();

        CompletionList result = await Document.Client.AsyncRequestCodeCompletion(
            Document.SourceFile,
            Cursor.Line,
            Cursor.Character,
            word,
            false,
            cancelToken);

        // A superseded request stops here, leaving the prefiltered list and the old
        // candidateOffset in place.
        if (cancelToken.IsCancellationRequested)
        {
            return;
        }

        candidateOffset = wordStart;

        List<CompletionItem> items = result != null ? result.Items.ToList() : null;
        CompletionItem first = items?.FirstOrDefault();

        // A first item matching this exact combination of InsertText, kind and Detail is dropped.
        if (first != null && first.InsertText == word && first.Kind == CompletionItemKind.Variable &&
            first.Detail == "```feather\nAny*\n```")
        {
            items.RemoveAt(0);
        }

        rawCompletionItems = (IReadOnlyList<CompletionItem>)items ?? Array.Empty<CompletionItem>();
        completionList = rawCompletionItems
            .Where(x => CalculateCandidateRank(x.Label, word, null) > 0)
            .ToList();

        // The first Preselect item becomes the selection. The deferred step below can still
        // replace it.
        for (int i = 0; i < completionList.Count; i++)
        {
            if (completionList[i].Preselect)
            {
                selectedIndex = i;
                break;
            }
        }

        // After input handling, a typed word or a '.' before the cursor selects the first row and
        // shows its tooltip. Otherwise nothing stays selected and the item tooltip is hidden.
        WindowManager.OnPostInput.DoOnce(() =>
        {
            if (hasWord || lhsCh == '.')
            {
                selectedIndex = 0;
                ChangeSelectedIndex(0);
                return;
            }

            selectedIndex = -1;
            itemTooltip.DismissWindow();
        });
    }

    /// <summary>
    /// Scores how well the typed text (candidate) matches an item's text (ident), where 0 excludes
    /// the item. Empty text and a lone '(' score 1. An exact match gets MaxRank and an ordinal
    /// prefix MaxRank - 1. Every call in this file passes a null history. Other matches try
    /// word-boundary substrings first, then an initials-style match.
    /// </summary>
    private static int CalculateCandidateRank(string ident, string candidate, List<string> identifierHistory)
    {
        int identLength = ident.Length;
        int candidateLength = candidate.Length;

        if (candidateLength == 0)
        {
            return 1;
        }

        if (candidateLength > identLength)
        {
            return 0;
        }

        if (candidateLength == 1 && candidate[0] == '(')
        {
            return 1;
        }

        if (ident == candidate)
        {
            return MaxRank;
        }

        if (ident.StartsWith(candidate, StringComparison.Ordinal))
        {
            if (identifierHistory != null)
            {
                int historyIndex = identifierHistory.IndexOf(ident);
                if (historyIndex != -1)
                {
                    return MaxRank - historyIndex - 1;
                }

                return MaxRank - identifierHistory.Count - 1;
            }

            return MaxRank - 1;
        }

        if (candidateLength == 1 && candidate[0] == '_')
        {
            return 0;
        }

        // The first pass tries a case-sensitive match of the whole candidate starting at index 0,
        // then after each '_' or at the next uppercase letter. A match that reaches the end or a
        // '_' scores 6 per character, and any other match scores 3. For example, "sprite" in
        // "draw_sprite" or "drawSprite" scores 36, and "spr" in "draw_sprite" scores 9.
        int score = 0;
        int identIndex = 0;

        do
        {
            int matched = 0;

            for (; matched < candidateLength && identIndex < identLength; matched++, identIndex++)
            {
                if (candidate[matched] != ident[identIndex])
                {
                    break;
                }
            }

            if (matched >= candidateLength)
            {
                if (identIndex == identLength || identIndex < identLength && ident[identIndex] == '_')
                {
                    return matched * 6;
                }

                return matched * 3;
            }

            int underscore = ident.IndexOf('_', identIndex);
            if (underscore != -1)
            {
                identIndex = underscore + 1;
            }
            else
            {
                do
                {
                    identIndex++;
                } while (identIndex < identLength && !char.IsAsciiLetterUpper(ident[identIndex]));
            }
        } while (identIndex < identLength);

        // The second pass scores 2 per character of case-insensitive common prefix. Each remaining
        // candidate character must then equal the first letter of a later word, scoring 1 each.
        // For "ds" against "draw_sprite": 'd' gives 2, 's' matches the 's' after '_' for 3, and 3
        // + (int)(2 / 11 * 3) = 3. "dsp" finds no third word and scores 0.
        int candidateIndex = 0;

        while (candidateIndex < candidateLength && candidateIndex < identLength &&
               char.ToLowerInvariant(ident[candidateIndex]) == char.ToLowerInvariant(candidate[candidateIndex]))
        {
            candidateIndex++;
            score += 2;
        }

        bool atPrefixEnd = candidateIndex > 0;
        bool allMatched = true;
        int wordIndex = candidateIndex;

        while (candidateIndex < candidateLength && wordIndex != -1 && wordIndex < identLength)
        {
            if (!atPrefixEnd)
            {
                if (char.ToLowerInvariant(candidate[candidateIndex]) != char.ToLowerInvariant(ident[wordIndex]))
                {
                    allMatched = false;
                    break;
                }

                candidateIndex++;
                score++;
            }

            // When the first mismatch lands exactly on a '_' or uppercase letter, step 0 lets that
            // position count as the next word start.
            int step = atPrefixEnd && (ident[wordIndex] == '_' || char.IsAsciiLetterUpper(ident[wordIndex])) ? 0 : 1;
            int nextUnderscore = ident.IndexOf('_', wordIndex + step);

            if (nextUnderscore != -1)
            {
                wordIndex = nextUnderscore + 1;
            }
            else
            {
                wordIndex += step;

                for (; wordIndex < identLength; wordIndex++)
                {
                    if (char.IsAsciiLetterUpper(ident[wordIndex]))
                    {
                        break;
                    }
                }
            }

            atPrefixEnd = false;
        }

        if (!allMatched || candidateIndex < candidateLength)
        {
            return 0;
        }

        // The score is scaled up by the share of ident the candidate covers, so shorter
        // identifiers with the same matches rank higher.
        return score + (int)((float)candidateLength / identLength * score);
    }

    /// <summary>
    /// Expands snippet syntax into plain text and records tab stops as line, column and length.
    /// Stop 0 is the final cursor position, and stops 1..n are visited in numeric order by
    /// NextTabStop. Document edits shift the columns through UpdateTabStops so the stops follow the
    /// text.
    /// </summary>
    internal sealed class Snippet
    {
        /// <summary>
        /// This is the next tab stop to visit. It starts at 1 because stop 0 is only used at the
        /// end.
        /// </summary>
        private int index;

        private readonly int cursorLine;
        private readonly int cursorCharacter;
        private readonly TabStop[] tabStops;
        private readonly CodeCompletionWindow window;

        private Cursor Cursor => window.Cursor;
        private Selection Selection => window.Selection;
        private Document Document => window.Document;

        /// <summary>
        /// This is the expanded text with placeholders replaced by their defaults, inserted by
        /// Begin.
        /// </summary>
        public string Format { get; }

        /// <summary>
        /// Only lines are compared, so any column on a tab stop's line counts as inside.
        /// </summary>
        public bool IsCursorInTabStop => tabStops.Any(x => x.Line == Cursor.Line);

        /// <summary>
        /// Walks the snippet once. Escapes, tab stops, placeholders, choices and variables are
        /// rewritten into sb, and stop positions are recorded as they appear.
        /// </summary>
        private Snippet(CodeCompletionWindow window, string snippet, int cursorLine, int cursorCharacter)
        {
            this.window = window ?? throw new ArgumentNullException(nameof(window));

            this.cursorLine = cursorLine;
            this.cursorCharacter = cursorCharacter;

            tabStops = new TabStop[1];
            index = 1;

            int line = cursorLine;
            // On the first line a stop's column is sb.Length + candidateOffset. After each
            // newline, column is reset so later columns count from that line's start in sb. For
            // example, with candidateOffset 4, "$1" at the very start sits at column 4.
            int column = -window.candidateOffset;
            var tabStopValues = new Dictionary<int, string>();
            var sb = new StringBuilder(snippet.Length);

            for (int i = 0; i < snippet.Length; i++)
            {
                char ch = snippet[i];
                char next = i < snippet.Length - 1 ? snippet[i + 1] : '\0';
                char nextOfNext = i < snippet.Length - 2 ? snippet[i + 2] : '\0';

                // "\r\n" and "\n" both become Environment.NewLine via AppendLine. A lone '\r' is
                // copied through by the final else branch.
                if (ch == '\n' || (ch == '\r' && next == '\n'))
                {
                    sb.AppendLine();
                    column = sb.Length;
                    line++;

                    i += ch == '\r' ? 1 : 0;
                    continue;
                }

                // "\\", "\$" and "\}" become the literal character. A trailing backslash is kept.
                // A backslash before any other character is dropped, and that character is then
                // read normally.
                if (ch == '\\')
                {
                    if (next == '\0')
                    {
                        sb.Append('\\');
                        break;
                    }
                    else if (next == '\\')
                    {
                        sb.Append('\\');
                        i++;
                    }
                    else if (next == '$')
                    {
                        sb.Append('$');
                        i++;
                    }
                    else if (next == '}')
                    {
                        sb.Append('}');
                        i++;
                    }

                    continue;
                }

                // A bare $N reuses text given to ${N:...} earlier in the snippet, and this later
                // position replaces the stop. ReadNumber leaves i past the digits, so i-- undoes
                // the loop's increment.
                if (ch == '$' && char.IsNumber(next))
                {
                    i++;
                    int number = ReadNumber(snippet, ref i);
                    i--;

                    tabStopValues.TryGetValue(number, out string value);

                    Array.Resize(ref tabStops, Math.Max(number + 1, tabStops.Length));
                    tabStops[number] = new TabStop(line, sb.Length - column, value?.Length ?? 0);

                    if (value != null)
                    {
                        sb.Append(value);
                    }
                }
                else if (ch == '$' && next == '{' && char.IsNumber(nextOfNext))
                {
                    i += 2;
                    int number = ReadNumber(snippet, ref i);
                    string value = null;

                    ch = i < snippet.Length ? snippet[i] : '\0';

                    if (ch == ':')
                    {
                        int start = ++i;

                        while (i < snippet.Length && snippet[i] != '}')
                        {
                            i++;
                        }

                        value = snippet.Substring(start, i - start);
                    }
                    else if (ch == '|')
                    {
                        // Only the first choice's text is used; the loop stops at the first "," or
                        // "|", and the rest up to the closing "|" is skipped.
                        int start = ++i;

                        while (i < snippet.Length && snippet[i] != '|' && snippet[i] != ',')
                        {
                            i++;
                        }

                        value = snippet.Substring(start, i - start);

                        while (i < snippet.Length && snippet[i] != '|')
                        {
                            i++;
                        }

                        i++;
                    }

                    // The stop's length is the default's length, so NextTabStop selects that text
                    // for overwriting.
                    int length = value?.Length ?? 0;

                    Array.Resize(ref tabStops, Math.Max(number + 1, tabStops.Length));
                    tabStops[number] = new TabStop(line, sb.Length - column, length);
                    sb.Append(value);

                    if (!string.IsNullOrEmpty(value))
                    {
                        tabStopValues[number] = value;
                    }
                }
                else if (ch == '$' && next == '{' && char.IsLetter(nextOfNext))
                {
                    i += 2;

                    int n = i + 1;

                    while (n < snippet.Length && (char.IsLetterOrDigit(snippet[n]) || snippet[n] == '_'))
                    {
                        n++;
                    }

                    string name = snippet.Substring(i, n - i);
                    string variable = ResolveVariable(name);
                    i = n;

                    string value = null;
                    ch = i < snippet.Length ? snippet[i] : '\0';

                    if (ch == ':')
                    {
                        int start = ++i;
                        int k = start;

                        while (k < snippet.Length && snippet[k] != '}')
                        {
                            k++;
                        }

                        value = snippet.Substring(i, k - start);

                        i = k;
                    }

                    if (string.IsNullOrEmpty(variable))
                    {
                        variable = value;
                    }

                    if (variable == null)
                    {
                        variable = "";
                    }

                    sb.Append(variable);
                }
                else
                {
                    sb.Append(snippet[i]);
                }
            }

            // With no $0, the final stop goes at the end of the expanded text. On the first line
            // that is cursorCharacter + sb.Length. For example, "foo($1)" at column 4 puts stop 0
            // at 11.
            var _ = tabStops[0] ??= new TabStop(line, (line == cursorLine ? cursorCharacter : -column) + sb.Length, 0);

            Format = sb.ToString();
        }

        public void Insert(string value)
        {
            int character = cursorCharacter;
            int moveLeft = Math.Clamp(character - cursorCharacter, 0, value.Length);

            Document.Lines.Delete(cursorLine, cursorCharacter, moveLeft);
            Document.Lines.Insert2(cursorLine, character, value);
        }

        /// <summary>
        /// Maps snippet variable names to values from the cursor position, the source file, the
        /// clipboard, the current project and the clock. TM_SELECTED_TEXT resolves to empty, so its
        /// default applies. Unknown names give null, which also falls back to the default.
        /// </summary>
        private string ResolveVariable(string variable)
        {
            string GetCurrentWord()
            {
                window.Document.Lines.GetWordAtPosition(cursorLine, cursorCharacter, true, out string word, out _,
                    out _);
                return word;
            }

            // RANDOM gives 100000..999998 because Next excludes its upper bound. RANDOM_HEX pads
            // to six hex digits. The timezone sign is added by hand because the "hhmm" TimeSpan
            // format drops it, so UTC-5 gives "-0500".
            return variable switch
            {
                "TM_SELECTED_TEXT" => "",
                "TM_CURRENT_LINE" => Document.Lines[cursorLine].Text,
                "TM_CURRENT_WORD" => GetCurrentWord(),
                "TM_LINE_INDEX" => cursorLine.ToString(),
                "TM_LINE_NUMBER" => (cursorLine + 1).ToString(),
                "TM_FILENAME" => Path.GetFileName(Document.SourceFile),
                "TM_FILENAME_BASE" => Path.GetFileNameWithoutExtension(Document.SourceFile),
                "TM_DIRECTORY" => Path.GetDirectoryName(Document.SourceFile),
                "TM_FILEPATH" => Path.GetFullPath(Document.SourceFile),
                "RELATIVE_FILEPATH" => Document.SourceFile,
                "CLIPBOARD" => SystemClipboard.GetText(),
                "WORKSPACE_NAME" => ProjectInfo.Current.name,
                "WORKSPACE_FOLDER" => ProjectInfo.Current.GetPath(),
                "CURSOR_INDEX" => cursorCharacter.ToString(),
                "CURSOR_NUMBER" => (cursorCharacter + 1).ToString(),
                "RANDOM" => Random.Shared.Next(100000, 999999).ToString(),
                "RANDOM_HEX" => Random.Shared.Next(0x111111, 0xFFFFFF).ToString("X6"),
                "UUID" => Guid.NewGuid().ToString("D"),
                "CURRENT_YEAR" => DateTime.Now.ToString("yyyy"),
                "CURRENT_YEAR_SHORT" => DateTime.Now.ToString("yy"),
                "CURRENT_MONTH" => DateTime.Now.ToString("MM"),
                "CURRENT_MONTH_NAME" => DateTime.Now.ToString("M"),
                "CURRENT_MONTH_NAME_SHORT" => DateTime.Now.ToString("MMM"),
                "CURRENT_HOUR" => DateTime.Now.ToString("HH"),
                "CURRENT_MINUTE" => DateTime.Now.ToString("mm"),
                "CURRENT_SECOND" => DateTime.Now.ToString("ss"),
                "CURRENT_SECONDS_UNIX" => DateTimeOffset.Now.ToUnixTimeSeconds().ToString(),
                "CURRENT_TIMEZONE_OFFSET" => (DateTimeOffset.Now.Offset < TimeSpan.Zero ? "-" : "+") +
                                             DateTimeOffset.Now.Offset.ToString("hhmm"),
                _ => null
            };
        }

        /// <summary>
        /// Moves the cursor to the next stop, selecting its placeholder text when it has any. After
        /// the last numbered stop it goes to stop 0 and returns false. For example, with stops 0, 1
        /// and 2, Begin visits 1, then later calls visit 2 (true) and 0 (false).
        /// </summary>
        public bool NextTabStop()
        {
            bool lessThan = index < tabStops.Length;
            TabStop tabStop = lessThan ? tabStops[index++] : tabStops[0];

            Cursor.Set(tabStop.Line, tabStop.Column, eCursorMode.Line);
            Selection.Cancel();

            if (tabStop.Length > 0)
            {
                Selection.Set(tabStop.Line, tabStop.Column, tabStop.Column + tabStop.Length);
            }

            return lessThan;
        }

        /// <summary>
        /// Only stops on the edited line at or right of the edit column move. Stops on other lines
        /// stay put.
        /// </summary>
        public void UpdateTabStops(int line, int column, int delta)
        {
            foreach (TabStop tabStop in tabStops)
            {
                if (tabStop.Line == line && tabStop.Column >= column)
                {
                    tabStop.Column += delta;
                }
            }
        }

        /// <summary>
        /// Inserts the expanded text at the given position and moves to the first stop. Returns
        /// null when no further stop remains, as with no stops or only $1.
        /// </summary>
        public static Snippet Begin(CodeCompletionWindow window, string snippet, int line, int character)
        {
            var codeSnippet = new Snippet(window, snippet, line, character);

            window.Document.Lines.Insert2(line, character, codeSnippet.Format);
            codeSnippet.NextTabStop();

            return codeSnippet.index < codeSnippet.tabStops.Length ? codeSnippet : null;
        }

        /// <summary>
        /// Reads the digit run starting at i and leaves i just past it. Returns -1 when the run
        /// does not parse as an int, for example when it is too large.
        /// </summary>
        private static int ReadNumber(string snippet, ref int i)
        {
            int j = i;

            while (j < snippet.Length && char.IsNumber(snippet[j]))
            {
                j++;
            }

            if (int.TryParse(snippet.Substring(i, j - i), out var result) == false)
            {
                result = -1;
            }

            i = j;
            return result;
        }

        /// <summary>
        /// Column is settable so UpdateTabStops can shift a stop in place. Line and Length stay as
        /// parsed.
        /// </summary>
        private sealed record TabStop(int Line, int Column, int Length)
        {
            public int Column { get; set; } = Column;
        }
    }

    /// <summary>
    /// Moves the selection by delta, wrapping at both ends, and scrolls so the row is fully
    /// visible. For example, with row height 20, scroll 0 and page height 100, row 6 sits at 120 to
    /// 140, which is past 100, so the scroll becomes 40. The item tooltip is updated on a thread
    /// pool task with the row's y relative to the scroll.
    /// </summary>
    public bool ChangeSelectedIndex(int delta)
    {
        if (window is null || completionList.Count == 0)
        {
            itemTooltip.DismissWindow();
            return false;
        }

        selectedIndex += delta;

        if (selectedIndex < 0)
        {
            selectedIndex = completionList.Count - 1;
        }
        else if (selectedIndex >= completionList.Count)
        {
            selectedIndex = 0;
        }

        float lineHeight = LineHeightPx;
        float currentScroll = scrollPanel.VerticalScrollValue;
        float visibleHeight = scrollPanel.VerticalPageSize;
        float itemY = selectedIndex * lineHeight;

        if (itemY < currentScroll)
        {
            scrollPanel.VerticalScrollValue = itemY;
        }
        else if (itemY + lineHeight > currentScroll + visibleHeight)
        {
            scrollPanel.VerticalScrollValue = Math.Max(0, itemY + lineHeight - scrollPanel.VerticalPageSize);
        }

        window.RequireRender = true;

        Task.Run(() =>
            itemTooltip.UpdateCodeCompletion(completionList.ElementAtOrDefault(selectedIndex),
                window, (itemY - scrollPanel.VerticalScrollValue)));

        return true;
    }

    /// <summary>
    /// Draws only the rows in view, plus one for a partly visible row, from the scroll offset. Each
    /// row gets a highlight when selected, a kind colour from the theme, an asset or glyph icon,
    /// and its label. Widths measured here grow the popup to fit, and the scroll area is sized to
    /// count * LineHeightPx.
    /// </summary>
    private void CodeCompletionWindow_OnRender(TimeSpan _deltatime, rect _contentarea)
    {
        var desktop = scrollPanel.FindDesktop();
        float dpiY = desktop.DpiXFactor;
        var dpi = desktop.DpiX;

        var batchState = new Text.BatchState();
        var fontFace = HbFontManager.DefaultFace;

        float entryHeight = LineHeightPx - (1 * dpiY);
        int visibleEntries =
            (int)Math.Max(0, scrollPanel.VerticalPageSize / LineHeightPx + 0.5f);
        int itemFirst = Math.Max(0, (int)(scrollPanel.VerticalScrollValue / LineHeightPx));
        int itemLast = Math.Min(completionList.Count,
            (int)(scrollPanel.VerticalScrollValue / LineHeightPx) + visibleEntries + 1);

        float width = MaxWidth;
        float y = itemFirst * LineHeightPx;

        // An empty list draws a single italic "No suggestions" line where the first label would
        // go.
        if (completionList.Count == 0)
        {
            HbFontFace font =
                HbFontManager.GetFont("Open Sans", SharpFont.StyleFlags.Italic);
            Text.Draw(
                x: (int)(entryHeight + 2 * 8 * dpiY),
                y: (int)(y - 3 * dpiY),
                "No suggestions",
                font,
                PtSize,
                dpi,
                colour: Colour.White,
                backgroundColour: null,
                translationChanged: false,
                batchState);
        }
        else
        {
            for (int i = itemFirst;
                 i < itemLast && i < completionList.Count;
                 i++)
            {
                var item = completionList[i];

                if (i == selectedIndex)
                {
                    Scene.DrawQuad(0, y, _contentarea.w, entryHeight, HighlightColor, null);
                }

                var tmTokenToQuery = new[] {ItemKindToTmScope(item.Kind)};

                // The kind's scope colour from the theme is drawn twice: half transparent behind
                // the icon, and opaque as a 4 px stripe at the row's left edge.
                TextEditorPanel.Theme.MatchRule(
                    tmTokenToQuery,
                    out Colour bgColour,
                    out _,
                    out _,
                    out _);

                bgColour.alphaf = 0.5f;
                Scene.DrawQuad(0, y, entryHeight + 12, entryHeight, bgColour, null);

                bgColour.alphaf = 1;
                Scene.DrawQuad(0, y, 4, entryHeight, bgColour, null);

                // Reference items look up an asset by label in the current project, then in each
                // prefab project, matching the project's own name first.
                if (item.Kind is CompletionItemKind.Reference)
                {
                    ResourceBase asset = ProjectInfo.Current.FindResourceByName(item.Label);

                    if (asset is null)
                    {
                        foreach (GMProject project in ProjectInfo.Current.PrefabProjects())
                        {
                            if (item.Label == project.name)
                            {
                                asset = project;
                                break;
                            }
                            else
                            {
                                asset = project.FindResourceByName(item.Label);
                                if (asset != null)
                                    break;
                            }
                        }
                    }
                    if (AssetIconCache.TryGetOrCreate(asset, out TextureRef texture, out irect region))
                    {
                        float imageWidth;
                        float imageHeight;
                        float widthoffset;
                        float heightoffsete;
                        // The icon is fitted into an entryHeight square while keeping its aspect
                        // ratio, and centred on the short side. For example, a 32x16 region in a
                        // 20 px row draws 20x10 with a 5 px top offset.
                        if (region.w < region.h)
                        {
                            imageWidth = (int) (region.w / (float) region.h * entryHeight);
                            imageHeight = entryHeight;
                            widthoffset = (entryHeight - imageWidth) / 2.0f;
                            heightoffsete = 0.0f;
                        } else
                        {
                            imageWidth = entryHeight;
                            imageHeight = (int) (region.h / (float) region.w * entryHeight);
                            widthoffset = 0.0f;
                            heightoffsete = (entryHeight - imageHeight) / 2.0f;
                        }

                        RenderTexture(texture, 8 + widthoffset, y + heightoffsete, imageWidth, imageHeight, region, 
                            StyleManager.DefaultFontIconColour);
                    }
                }
                else
                {
                    Text.Draw(
                        x: (int)(8 + 2 * dpiY),
                        y: (int)(y + 2 * dpiY),
                        text: ItemKindToFontIcon(item.Kind),
                        iconFont,
                        PtSize - 2,
                        dpi,
                        colour: Colour.White,
                        backgroundColour: null,
                        translationChanged: false,
                        batchState);
                }

                float textWidth = Text.Draw(
                    x: (int)(entryHeight + 2 * 8 * dpiY),
                    y: (int)(y - 3 * dpiY),
                    item.Label,
                    fontFace,
                    PtSize,
                    dpi,
                    colour: Colour.White,
                    backgroundColour: null,
                    translationChanged: false,
                    batchState);

                int symbolwidth = 0;

                // The width tracks the widest visible label plus 64 px of padding. Rows out of
                // view do not count, so it can change while scrolling.
                width = Math.Max(
                    width,
                    textWidth +
                    2 * 16 +
                    symbolwidth +
                    16);
                y += entryHeight;
                y++;
            }
        }

        batchState.End();

        width = Math.Max(width, MaxWidth);

        // A manual resize clears canAutoSize, and then only the scroll area is updated, not the
        // window size.
        if (canAutoSize)
        {
            window.Width =
                GUIMeasurement.DpiPixels(width - scrollPanel.ScrollBarRightAdjustment);

            window.Height =
                GUIMeasurement.DpiPixels(
                    (Math.Clamp(completionList.Count, 3, MaxVisibleItems) * (LineHeightPx / dpiY)) + 3);
        }

        scrollPanel.TotalScrollAreaRect.w = width;
        scrollPanel.TotalScrollAreaRect.h = completionList.Count * LineHeightPx;
    }

    /// <summary>
    /// Draws a textured rectangle. A null region uses the whole texture, otherwise the region is
    /// converted to 0..1 texture coordinates. For example, region x 16, w 16 in a 64 px texture
    /// gives u0 0.25 and u1 0.5. A null width or height uses the texture's own size.
    /// </summary>
    private static void RenderTexture(
        TextureRef texture,
        float x,
        float y,
        float? width,
        float? height,
        irect region,
        Colour color)
    {
        if (texture is null)
        {
            throw new ArgumentNullException(nameof(texture));
        }

        float u0;
        float v0;
        float u1;
        float v1;

        if (region == null)
        {
            u0 = 0;
            v0 = 0;
            u1 = 1;
            v1 = 1;
        }
        else
        {
            float textureWidth = texture.width;
            float textureHeight = texture.height;

            u0 = region.x / textureWidth;
            v0 = region.y / textureHeight;
            u1 = (region.x + region.w) / textureWidth;
            v1 = (region.y + region.h) / textureHeight;
        }

        var builder = new PrimitiveBuilder<VertexFormatXYCUV>(ePrimType.QUADS, 6, "Icon")
            .SetTexture1(texture);

        RenderImage(
            builder,
            left: x,
            top: y,
            right: x + (width ?? texture.width),
            bottom: y + (height ?? texture.height),
            u0,
            v0,
            u1,
            v1,
            color);

        builder.End(autodraw: true);
    }

    /// <summary>
    /// Coordinates are floored to whole pixels. The rectangle goes out as six vertices, two
    /// triangles that share the top-left and bottom-right corners.
    /// </summary>
    private static void RenderImage(
        PrimitiveBuilder<VertexFormatXYCUV> builder,
        float left,
        float top,
        float right,
        float bottom,
        float u0,
        float v0,
        float u1,
        float v1,
        Colour col
    )
    {
        left = (float) Math.Floor(left);
        top = (float) Math.Floor(top);
        right = (float) Math.Floor(right);
        bottom = (float) Math.Floor(bottom);

        builder.AddXYCUV(left, top, col, u0, v0);
        builder.AddXYCUV(right, top, col, u1, v0);
        builder.AddXYCUV(right, bottom, col, u1, v1);

        builder.AddXYCUV(right, bottom, col, u1, v1);
        builder.AddXYCUV(left, bottom, col, u0, v1);
        builder.AddXYCUV(left, top, col, u0, v0);
    }

    /// <summary>
    /// Keeps the active snippet's tab stops in line with edits. An insert at a point shifts stops
    /// right by the text length, for example typing "ab" at column 5 gives +2. A deletion shifts
    /// them left by the removed width, for example columns 5..8 give -3. A replacement shifts by
    /// endcolumn - startcolumn.
    /// </summary>
    private void Document_OnChange(
        Document doc,
        int startline,
        int startcolumn,
        int endline,
        int endcolumn,
        string text)
    {
        if (activeSnippet is null)
            return;

        int delta = endcolumn - startcolumn;

        if (text == "")
        {
            // Deletion
            delta = -delta;
        }

        if (startcolumn == endcolumn && text != "")
        {
            // Addition
            delta = text.Length;
        }

        activeSnippet.UpdateTabStops(
            startline,
            startcolumn,
            delta);
    }

    /// <summary>
    /// Finds the left end of the word before the cursor by scanning back over ASCII letters, digits
    /// and '_'. It then turns column wordPos + 2 into screen coordinates one editor line below. For
    /// example, "  foo" with the cursor at 5 stops at index 1 and uses column 3.
    /// </summary>
    private void ResolveDisplayPosition(out float x, out float y)
    {
        int line = Cursor.Line;
        int wordPos = Cursor.Character - 1;

        string str = Document.Lines[line].Text;
        if (string.IsNullOrEmpty(str))
        {
            wordPos = 0;
        }
        else
        {
            wordPos = Math.Min(wordPos, str.Length - 1);

            while (wordPos >= 0)
            {
                char ch = str[wordPos];

                if (!char.IsAsciiLetterOrDigit(ch) && ch != '_')
                    break;

                wordPos--;
            }
        }

        Panel.LineColumnToXy(line, wordPos + 2, out float wordPos_x, out float wordPos_y);
        wordPos_x += Panel.Layout.AbsoluteClipRect.x;
        wordPos_y = wordPos_y + Panel.Layout.AbsoluteContentRect.y + Panel.LineHeight;

        // Moves left by LineHeightPx + 24, close to a row's label offset (entryHeight + 16 * dpi),
        // so the labels start near the typed word.
        wordPos_x -= LineHeightPx;
        wordPos_x -= 16;
        wordPos_x -= 8;

        x = wordPos_x;
        y = wordPos_y;
    }

    /// <summary>
    /// Scans the line leftward from the position. It returns the nearest non-whitespace character
    /// and the count of '(' minus ')' to the left, where a count above zero means an unclosed
    /// parenthesis. For example, "f(a, g(b)" gives 1. Only the current line is scanned, and
    /// brackets inside strings count the same.
    /// </summary>
    private void ResolveCursorContext(int line, int character, out char o_lhsCh, out int o_braceStack)
    {
        char lhsChar = '\0';
        int braceStack = 0;

        string str = Document.Lines[line].Text;

        for (int j = Math.Min(character, str.Length) - 1; j >= 0; j--)
        {
            char ch = str[j];

            if (lhsChar is '\0' && !char.IsWhiteSpace(ch))
            {
                lhsChar = ch;
            }

            if (ch == ')')
            {
                braceStack--;
            }
            else if (ch == '(')
            {
                braceStack++;
            }
        }

        o_lhsCh = lhsChar;
        o_braceStack = braceStack;
    }

    /// <summary>
    /// Maps an item kind to a TextMate scope that the theme uses for the row colour. Unlisted kinds
    /// give null.
    /// </summary>
    private static string ItemKindToTmScope(CompletionItemKind kind) => kind switch
    {
        CompletionItemKind.Function => "entity.name.function",
        CompletionItemKind.Constructor => "entity.name.function",
        CompletionItemKind.Method => "entity.name.function",

        CompletionItemKind.Variable => "variable.other.local",
        CompletionItemKind.Field => "variable.other.instance",
        CompletionItemKind.Property => "support.variable",

        CompletionItemKind.Module => "storage.modifier.global",

        CompletionItemKind.Enum => "meta.enum",
        CompletionItemKind.EnumMember => "meta.enum",
        CompletionItemKind.Keyword => "keyword.control",

        CompletionItemKind.Constant => "support.constant",

        CompletionItemKind.Reference => "entity.name.asset",

        CompletionItemKind.Snippet => "keyword.control",

        CompletionItemKind.Class => "entity.name.function",
        CompletionItemKind.Interface => "entity.name.function",
        CompletionItemKind.Unit => "storage.asset",

        CompletionItemKind.Value => "constant.numeric",

        CompletionItemKind.Struct => "entity.name.type",

        _ => null
    };

    /// <summary>
    /// Maps an item kind to a glyph in iconFont. Unlisted kinds share the default glyph.
    /// </summary>
    private static string ItemKindToFontIcon(CompletionItemKind kind) => kind switch
    {
        CompletionItemKind.Function => "\ue903",
        CompletionItemKind.Constructor => "\ue901",
        CompletionItemKind.Method => "\ue903",
        CompletionItemKind.Variable => "\ue905",
        CompletionItemKind.Field => "\ue909",
        CompletionItemKind.Class => "\ue901",
        CompletionItemKind.Interface => "\ue906",
        CompletionItemKind.Module => "\ue909",
        CompletionItemKind.Property => "\ue909",
        CompletionItemKind.Unit => "\ue906",
        CompletionItemKind.Value => "\ue906",
        CompletionItemKind.Enum => "\ue902",
        CompletionItemKind.Keyword => "\ue904",
        CompletionItemKind.Snippet => "\ue907",
        CompletionItemKind.EnumMember => "\ue902",
        CompletionItemKind.Constant => "\ue900",
        CompletionItemKind.Struct => "\ue908",
        _ => "\ue906"
    };

    /// <summary>
    /// The range arms rely on the ordering of the Key enum, for example everything from Key.Plus to
    /// Key.Slash counts as printable.
    /// </summary>
    private static bool IsPrintableKey(Key key)
    {
        return key switch
        {
            >= Key.a and <= Key.z => true,
            >= Key._0 and <= Key._9 => true,
            >= Key.KPDivide and <= Key.KPPlus => true,
            Key.KPPeriod or Key.KPDecimal => true,
            Key.OemSemicolon or Key.OemEquals or Key.OemOpenBrackets or Key.OemBackslash
                or Key.OemCloseBrackets or Key.OemTilde => true,
            Key.Tab or Key.Space => true,
            Key.Apostrophe => true,
            >= Key.Plus and <= Key.Slash => true,
            _ => false
        };
    }

    /// <summary>
    /// A nearest non-space character from this set counts as a function context, the same as an
    /// unclosed '('. It keeps the list open on cursor moves and lets Space reopen it under the
    /// eager whitespace option.
    /// </summary>
    private static bool IsTriggerOperator(char ch)
    {
        return ch switch
        {
            '(' or ',' or '[' or '|' or '?' or '^' or '=' or '<' or '>' or 'w' or '+' or '-' or '*' or '/' or '#' or '.' 
                or '@' or '$' or '%' or '&' => true,
            _ => false
        };
    }
}
