/*
 * Turns keyboard and mouse input on a text editor panel into cursor moves and selection changes,
 * draws the blinking caret or carets and the selection highlight, and scrolls the panel so the
 * cursor stays in view. A repeating interval timer flips cursorTimer between a visible and a
 * hidden half, and every OnCursorMoved event forces the caret visible, then scrolls and unfolds
 * regions as needed. Mouse down, move and up share drag state, click counting and the
 * SelectionTransformer, and a drag that leaves the window hands off to a per-frame pre-process
 * handler until the button is released or the mouse returns. Most keyboard moves call
 * Selection.Begin, then change the cursor, then Selection.Update, so a held mode extends the
 * selection from the old position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.CoreOS.Input;
using Core.CoreOS;
using Core.CoreOS.System;
using SolbeTec.GUI;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Plugins.CodeEditor2.Buffer;
using SolbeTec.Plugins.CodeEditor2.GUI;
using SolbeTec.Plugins.CodeEditor2.Model;
using static SolbeTec.Plugins.CodeEditor2.Model.Folding;
using SolbeTec.Plugins.CodeEditor2.Utility;
using SolbeTec.Timers;
using SolbeTec.Core.Utils;
using SolbeTec.Graphics;

namespace SolbeTec.Plugins.CodeEditor2.Components
{
    /// <summary>
    /// Per-panel caret and selection controller, created with its panel; Destroy must be called to
    /// unhook the cursor-moved handler and stop the blink timer.
    /// </summary>
    public sealed class CursorComponent : TextEditorComponent
    {
        /// <summary>
        /// Length of each half of the blink cycle, used both as the timer interval and as the
        /// visibility threshold for cursorTimer.
        /// </summary>
        private const float BlinkTime = 500f;
        /// <summary>
        /// Fetched lazily on the first cursor move; its Height is subtracted whenever a cursor move
        /// scrolls the view upward.
        /// </summary>
        private StickyHeaderComponent stickyHeaderComponent;
        /// <summary>
        /// Repeating blink timer started in the constructor; Cursor_OnCursorMoved fires its handler
        /// by hand and resets it so the caret reappears at once.
        /// </summary>
        private readonly IntervalTimer timer;

        /// <summary>
        /// Set when a plain single left click lands inside the current selection with drag and drop
        /// allowed; OnMouseUp then moves the selected text to the release point.
        /// </summary>
        private bool isDraggingSelection;
        /// <summary>
        /// Captured on mouse down from the cursor mode and passed as extendBox to every drag update
        /// until the next mouse down.
        /// </summary>
        private bool isBoxSelecting;
        /// <summary>
        /// True from a left mouse down until mouse up, or until a move event no longer reports the
        /// left button; move handling does nothing while it is false.
        /// </summary>
        private bool isLeftClickHeld;

        /// <summary>
        /// Desktop mouse position of the previous left click, compared by
        /// IsPositionValidMultipleClick to decide whether a new click continues a double or triple
        /// click.
        /// </summary>
        private int multipleLeftClickMouseX;
        private int multipleLeftClickMouseY;

        /// <summary>
        /// Time of the previous left click; DateTime.MinValue means no click has happened yet, so
        /// the first click always counts as single.
        /// </summary>
        private DateTime prevClickUtcTs;
        /// <summary>
        /// 0 for a single click, 1 for a double, 2 for a triple; a fourth fast click wraps back to
        /// 0.
        /// </summary>
        private int clickCount;

        /// <summary>
        /// Truncated coordinates of the last move event, so drag updates run only when the integer
        /// position changes.
        /// </summary>
        private int prevMouseX;
        private int prevMouseY;
        /// <summary>
        /// Visibility decided on the previous timer tick, so a render is requested only when the
        /// caret actually appears or disappears.
        /// </summary>
        private bool wasDrawingCursor;


        /// <summary>
        /// Blink phase: the caret is drawn only while this is below BlinkTime.
        /// </summary>
        private float cursorTimer;

        /// <summary>
        /// Hook on WindowManager.OnPreProcess that keeps extending the selection while a drag is
        /// outside the window; removed on mouse up, on button release, or once the mouse is back
        /// inside.
        /// </summary>
        private SystemWeakEventRegistration<PreProcessEvent> m_registration_Selection_OutOfBounds_OnTick;
        /// <summary>
        /// Time of the last out-of-bounds selection step; non-null while that hook runs, and it
        /// blocks normal drag handling in OnMouseMove.
        /// </summary>
        private DateTime? selectionTickTs;

        /// <summary>
        /// Rewrites a requested line and column in place before SetCursorPosition applies them.
        /// </summary>
        public delegate void SelectionTransformerDelegate(ref int line, ref int column);

        /// <summary>
        /// Installed by SelectWord and SelectLine to snap drag extension to word or whole-line
        /// boundaries; cleared on every mouse up.
        /// </summary>
        private SelectionTransformerDelegate selectionTransformer;
        /// <summary>
        /// Read and invoked only inside SetCursorPosition, so it affects mouse drags and clicks but
        /// not the keyboard moves.
        /// </summary>
        public SelectionTransformerDelegate SelectionTransformer
        {
            get => selectionTransformer;
            set => selectionTransformer = value;
        }

        //This will ensure cursor never messes with code block, that are scrolled and stick in place
        public override int Priority => -99;



        /// <summary>
        /// Hooks cursor movement and starts the blink timer, so the caret starts blinking as soon
        /// as the component exists.
        /// </summary>
        public CursorComponent(TextEditorPanel panel)
                : base(panel)
        {
            // Each cursor move resets the blink, scrolls the panel and unfolds regions; Destroy
            // removes this same handler.
            Panel.Cursor.OnCursorMoved.DoEveryTime(Cursor_OnCursorMoved);
            prevClickUtcTs = DateTime.MinValue;
            clickCount = 0;

            // Each tick adds BlinkTime modulo twice BlinkTime, so cursorTimer alternates 0, 500,
            // 0; in the background it is parked at 1000 (hidden), and the next foreground tick
            // gives (1000 + 500) % 1000 = 500, still hidden, then 0, visible.
            timer = new IntervalTimer(true, BlinkTime, delegate
            {
                //if we're the background app then don't blink.
                if (DesktopManager.IsApplicationBackground())
                    cursorTimer = BlinkTime * 2.0f;
                else
                    cursorTimer = (cursorTimer + BlinkTime) % (BlinkTime * 2.0f);


                // Must match the test in Render so that a change in this value is exactly a change
                // in what gets drawn.
                var willDrawCursor = Panel.Focused && cursorTimer < BlinkTime;
                // Requests a redraw only on a visibility flip, so steady ticks cost no rendering.
                if (willDrawCursor != wasDrawingCursor) Panel.RequireRender = true;
                wasDrawingCursor = willDrawCursor;
            });
            timer.Start();
        }

        /// <summary>
        /// Undoes the constructor: unhooks the cursor-moved handler and stops the timer so neither
        /// fires for a destroyed component.
        /// </summary>
        public override void Destroy()
        {
            Panel.Cursor.OnCursorMoved.Remove(Cursor_OnCursorMoved);
            timer.Stop();
        }

        /// <summary>
        /// Draws the selection highlight first and the caret after it, so the caret sits on top of
        /// the highlight.
        /// </summary>
        public override void Render(TimeSpan deltaTime, rect contentArea, VirtualPage page)
        {
            var cx = contentArea.x;
            var cy = contentArea.y;
            var sel_colour = TextEditorPanel.Theme.TmTheme.Selection;
            // When unfocused or in the background the selection is kept but dimmed: a new Colour
            // is built from the theme value and its alpha is cut to 75%.
            if (!Panel.Focused || DesktopManager.IsApplicationBackground())
            {
                sel_colour = new Colour(sel_colour);
                sel_colour.alphaf *= 0.75f;
            }
            RenderSelections(cx, cy, Selection, sel_colour, page);

            // Caret drawing follows the blink phase and focus; the primary cursor and every child
            // cursor of a multi-cursor use the same caret colour.
            if (Panel.Focused && cursorTimer < BlinkTime)
            {

                DrawCursor(Cursor.Line, Cursor.Column, page, contentArea, TextEditorPanel.Theme.TmTheme.Caret);
                for (int i = 0; i < Cursor.Children.Count; ++i)
                {
                    var child = Cursor.Children[i];
                    DrawCursor(child.Line, child.Column, page, contentArea, TextEditorPanel.Theme.TmTheme.Caret);
                }

            }
        }

        /// <summary>
        /// Returns true when the key was handled and false to let it pass on; named hotkeys are
        /// tested first, then the raw arrow keys, and the first match wins. Up and Down with Ctrl
        /// move the view along with the cursor (MaintainViewOffset).
        /// </summary>
        public override bool OnKeyDown(Key key, Scancode scanCode, KeyModifiers modifiers, bool repeat)
        {
            // Modifier mapping differs by platform: on Mac Ctrl+Shift gives box selection and
            // Shift line selection; elsewhere Alt gives box selection and Shift line selection.
            // Without these modifiers cursorMode stays None and moves clear or skip selection.
            var isMac = Platform.OSType == OSType.Mac;

            var isSHIFT = (modifiers & KeyModifiers.Shift) != 0;
            var isALT = (modifiers & KeyModifiers.Alt) != 0;
            var isCTRL = (modifiers & KeyModifiers.Ctrl) != 0;
            // The Command (GUI) modifier is honoured only on Mac.
            var isMacCommand = isMac && (modifiers & KeyModifiers.GUI) != 0;
            var cursorMode = eCursorMode.None;
            if (isMac)
            {
                if (isCTRL && isSHIFT)
                    cursorMode = eCursorMode.Box;
                else if (isSHIFT)
                    cursorMode = eCursorMode.Line;
            }
            else
            {
                if (isALT)
                    cursorMode = eCursorMode.Box;
                else if (isSHIFT)
                    cursorMode = eCursorMode.Line;
            }

            // Order matters here: a key bound to several hotkeys runs only the first matching
            // branch.
            if (Hotkey.IsPressed("TextCursorDocStart"))
                MoveCursorDocStart(cursorMode);
            else if (Hotkey.IsPressed("TextCursorAllDocsStart"))
                MoveCursorAllDocsStart(cursorMode);

            else if (Hotkey.IsPressed("TextCursorHome"))
            {
                // Ctrl+Shift with the Home binding jumps to document start instead of line start;
                // the End branch below mirrors this.
                if (isCTRL && isSHIFT)
                    MoveCursorDocStart(cursorMode);
                else
                    MoveCursorHome(cursorMode);
            }

            else if (Hotkey.IsPressed("TextCursorDocEnd"))
                MoveCursorDocEnd(cursorMode);
            else if (Hotkey.IsPressed("TextCursorAllDocsEnd"))
                MoveCursorAllDocsEnd(cursorMode);

            else if (Hotkey.IsPressed("TextCursorEnd"))
            {
                if (isCTRL && isSHIFT)
                    MoveCursorDocEnd(cursorMode);
                else
                    MoveCursorEnd(cursorMode);
            }

            else if (Hotkey.IsPressed("TextCursorPageUp"))
                MoveCursorPageUp(cursorMode);
            else if (Hotkey.IsPressed("TextCursorPageDown"))
                MoveCursorPageDown(cursorMode);

            else if (Hotkey.IsPressed("MoveToNextHistory"))
                Cursor.MoveToNextHistory();
            else if (Hotkey.IsPressed("MoveToPreviousHistory"))
                Cursor.MoveToPreviousHistory();
            else if (Hotkey.IsPressed("NextDocument"))
                MoveCursorToPanel(true);
            else if (Hotkey.IsPressed("PreviousDocument"))
                MoveCursorToPanel(false);
            else if (Hotkey.IsPressed("NextRegion"))
                MoveCursorToRegion(true);
            else if (Hotkey.IsPressed("PreviousRegion"))
                MoveCursorToRegion(false);

            else if (Hotkey.IsPressed("Select All"))
                SelectAll();

            else if (Hotkey.IsPressed("Cancel"))
            {
                // Cancel returns false when there is neither a multi-cursor nor an active
                // selection, so the key is left for other handlers.
                if (Cursor.Children.Count == 0 && !Selection.Active)
                    return false;

                // Dismissing the multi-cursor and the selection both change what is drawn, hence
                // the layout is marked dirty afterwards.
                DismissMultiCursor();
                Selection.Cancel();
                Panel.DirtyLayout();
            }
            else if (key == Key.Left)
            {
                //CTRL+ALT inserts multi-cursors, so on Mac word movement uses ALT instead of CTRL
                var englishCtrlWord = isMac ? isALT : isCTRL;
                // Ctrl+Alt with Left adds a cursor before every occurrence of the selected text;
                // with Right (below) the cursors go after each occurrence.
                var sinhalaCtrlWord = isCTRL && isALT;

                // Checked in order: Command jumps to line start on Mac, then Ctrl+Alt
                // multi-cursor, then word movement, then single-character movement; Right mirrors
                // this with line end.
                if (isMac && isMacCommand)
                    MoveCursorHome(cursorMode);
                else if (sinhalaCtrlWord)
                    InsertMultiCursorAtSelection(false);
                else if (englishCtrlWord)
                    MoveCursorWordLeft(cursorMode);
                else
                    MoveCursorLeft(cursorMode);
            }
            else if (key == Key.Right)
            {
                //CTRL+ALT inserts multi-cursors, so on Mac word movement uses ALT instead of CTRL
                var englishCtrlWord = isMac ? isALT : isCTRL;
                var sinhalaCtrlWord = isCTRL && isALT;

                if (isMac && isMacCommand)
                    MoveCursorEnd(cursorMode);
                else if (sinhalaCtrlWord)
                    InsertMultiCursorAtSelection(true);
                else if (englishCtrlWord)
                    MoveCursorWordRight(cursorMode);
                else
                    MoveCursorRight(cursorMode);
            }
            else if (key == Key.Up)
                MoveCursorUp(cursorMode, isCTRL ? eCursorMoveType.MaintainViewOffset : eCursorMoveType.Default);
            else if (key == Key.Down)
                MoveCursorDown(cursorMode, isCTRL ? eCursorMoveType.MaintainViewOffset : eCursorMoveType.Default);
            else
                return false;

            // Reached only by the handled branches; unmatched keys returned false above.
            return true;
        }

        /// <summary>
        /// Positions the cursor, counts single, double and triple left clicks, and starts either
        /// text drag and drop or drag selection.
        /// </summary>
        public override void OnMouseDown(float mousex, float mousey, eMouseButtons buttons)
        {
            // Events without a mouse button flag are ignored.
            if (buttons.HasAnyFlag(eMouseButtons.Buttons) == false)
                return;

            // Clicks left of the gutter edge (scroll offset plus gutter width) are not handled
            // here.
            if (mousex < Panel.HorizontalScrollValue + Panel.GutterWidthPx)
                return;

            var isALT = (buttons & eMouseButtons.Alt) != 0;
            var isCTRL = (buttons & eMouseButtons.Ctrl) != 0; //Cursor mode = word/token
            // Ctrl selects by token, Alt by line, otherwise no selection mode.
            var cursorMode = isCTRL ? eCursorMode.Token : isALT ? eCursorMode.Line : eCursorMode.None;

            var leftClick = (buttons & eMouseButtons.Left) != 0;
            var rightClick = (buttons & eMouseButtons.Right) != 0;
            // The mouse buttons carry no Shift bit, so the extend flag is read from the held Shift keys.
            var isSHIFT = KeyboardManager.IsKeyDown(Key.LShift) || KeyboardManager.IsKeyDown(Key.RShift);

            // Clamps y to the bottom of the last line, so clicking in empty space below the text
            // lands on the last line; for example 50 lines of height 20 cap y at 1000.
            mousey = Math.Min(mousey, Panel.LineHeight * Panel.Document.Lines.Count);
            // Produces the document line and column under the clamped point, used for the hit
            // tests and the cursor move below.
            Panel.XyToLineColumn(mousex, mousey, out var line, out var column);

            if (leftClick)
            {
                // single, double or triple click
                var dClickUtcNow = DateTime.UtcNow;

                // if last click was above 250Ms ago clear clicks
                if (prevClickUtcTs != DateTime.MinValue &&
                    (dClickUtcNow - prevClickUtcTs).TotalMilliseconds < 250
                    && IsPositionValidMultipleClick())
                {
                    // A click counts as a repeat only within 250 ms of the previous one and within
                    // the pixel box checked by IsPositionValidMultipleClick; repeats cycle 0 → 1 →
                    // 2 → 0.
                    clickCount = (clickCount + 1) % 3;
                }
                else
                {
                    // A slow or distant click starts a new click sequence.
                    clickCount = 0;
                }

                // Stored for every left click, so the next click's gap is measured from this one.
                prevClickUtcTs = dClickUtcNow;

                // Saves the desktop mouse position as the reference point for the next click's
                // distance check.
                multipleLeftClickMouseX = DesktopManager.MouseX;
                multipleLeftClickMouseY = DesktopManager.MouseY;
                isLeftClickHeld = true;

                // can we start selection drag & drop?
                if (TextEditorPanel.Options.AllowSelectionDragAndDrop
                    && clickCount == 0
                    && !(isCTRL)
                    && Selection.IsPositionInSelection(column, line))
                {
                    // Returns before the cursor moves, so the selection stays intact; the text is
                    // moved or the selection dropped on mouse up.
                    isDraggingSelection = true;
                    return; // bail now, will select stuff on release
                }

                // Double click selects the word under the cursor only when no valid selection
                // exists (the first click normally cancelled it in SetCursorPosition).
                if (clickCount == 1 && !Selection.IsValid())
                {
                    SelectWord();
                    return; // bail now, already done selection
                }

                // Triple click needs the valid selection left by the double click and widens it to
                // the whole line.
                if (clickCount == 2 && Selection.IsValid())
                {
                    SelectLine();
                    return; // bail now, already done selection
                }
            }

            // The && binds tighter than ||, so a left click always positions the cursor while a
            // right click does so only outside the selection; a right click inside leaves the
            // selection as it is.
            if (leftClick || rightClick && !Selection.IsPositionInSelection(column, line))
            {
                // Remembered for the drag updates in OnMouseMove and Selection_OutOfBounds_OnTick.
                isBoxSelecting = cursorMode == eCursorMode.Box;
                SetCursorPosition(line, column, cursorMode, isSHIFT, false);
            }
        }

        /// <summary>
        /// Ends any drag: clears the word or line snapping, the held flag and the out-of-bounds
        /// hook, then completes a pending text drag and drop.
        /// </summary>
        public override void OnMouseUp(float mousex, float mousey, eMouseButtons buttons)
        {
            SelectionTransformer = null;
            isLeftClickHeld = false;

            // Stops the per-frame edge-scroll handler in case the button was released while still
            // outside the window.
            m_registration_Selection_OutOfBounds_OnTick?.Remove();
            selectionTickTs = null;

            // Drag and drop applies only when the drag started inside a selection that is still
            // valid on release.
            if (isDraggingSelection && Selection.IsValid())
            {
                mousey = Math.Min(mousey, Panel.LineHeight * Panel.Document.Lines.Count);
                Panel.XyToLineColumn(mousex, mousey, out var line, out var column, true);

                // if was selected by mouse then dragged back then just unselect
                if (Selection.IsPositionInSelection(column, line))
                {
                    // Releasing inside the original selection treats the gesture as a plain click:
                    // the selection is dropped and the cursor placed at the release point.
                    Selection.Cancel();
                    Cursor.Set(line, column, eCursorMode.Line);
                }
                else
                {
                    // Text and area are captured before any edit, because the delete below
                    // invalidates the selection.
                    var selText = Selection.GetSelectionText();
                    var sel = Selection.GetSelectionArea();

                    // The cursor is put at the selection end before the edit transaction, which
                    // receives both Selection and Cursor.
                    Cursor.Set(sel.End.Line, sel.End.Column, eCursorMode.Line);
                    var txn = Document.Lines.BeginEdit(appendable: false, Selection, Cursor);

                    // Whichever edit lies further down the document runs first, so it does not
                    // shift the coordinates of the other: a drop above the selection deletes
                    // first, otherwise the text is inserted first and the old selection then
                    // deleted.
                    if (line < sel.Start.Line)
                    {
                        Selection.Delete();
                        Document.Lines.Insert2(line, column, selText);
                    }
                    else
                    {
                        Document.Lines.Insert2(line, column, selText);
                        Selection.Delete();
                    }

                    // Closes the transaction opened by BeginEdit, after both the delete and the
                    // insert have been made inside it.
                    txn.End();

                    // move the current selection
                    var lineOffset = sel.End.Line - sel.Start.Line;
                    var columnOffset = sel.End.Column - sel.Start.Column;

                    // Dropped above: the new selection starts at the drop point and extends by the
                    // offsets; dropped on or below: it ends at the drop line with the original end
                    // column and reaches lineOffset lines back up.
                    if (line < sel.Start.Line)
                    {
                        Selection.Set(
                            line,
                            column,
                            line + lineOffset,
                            column + columnOffset
                        );
                        Cursor.Set(line + lineOffset, column + columnOffset, eCursorMode.Line);
                    }
                    else
                    {
                        Selection.Set(
                            line - lineOffset,
                            column,
                            line,
                            sel.End.Column
                        );
                        Cursor.Set(line, sel.End.Column, eCursorMode.Line);
                    }
                }
            }

            // Cleared on every release, whether or not a drop took place.
            isDraggingSelection = false;
        }

        /// <summary>
        /// Updates drag state: moves the caret as a drop marker during text drag, extends the
        /// selection during a drag-select, or hands off to the out-of-bounds handler.
        /// </summary>
        public override void OnMouseMove(float mousex, float mousey, eMouseButtons buttons)
        {

            // deltaX and deltaY hold the truncated mouse coordinates, not differences; they are
            // compared with the previous event's values.
            var deltaX = (int)mousex;
            var deltaY = (int)mousey;
            var leftClickHeld = (buttons & eMouseButtons.Left) != 0;

            // Can only be cleared here, never set, so a release that arrived while the mouse was
            // elsewhere ends the drag.
            isLeftClickHeld = isLeftClickHeld && leftClickHeld;

            // During text drag and drop only the caret follows the mouse; the selection itself is
            // left for OnMouseUp.
            if (isLeftClickHeld && isDraggingSelection)
            {
                Panel.XyToLineColumn(mousex, mousey, out var line, out var column);
                Cursor.Set(line, column, eCursorMode.Line);
            }
            else if (isLeftClickHeld && selectionTickTs.HasValue == false)
            {
                // Sub-pixel moves that truncate to the same integers are ignored.
                var mouse_moved = deltaX != prevMouseX || deltaY != prevMouseY;

                if (mouse_moved)
                {
                    var ctrlPress = (buttons & eMouseButtons.Ctrl) != 0;
                    // Inside the window's clip rect the selection is extended directly, with Ctrl
                    // switching to token mode; outside it, edge scrolling is handed to a per-frame
                    // handler.
                    if (Panel.Window.AbsoluteClipRect.Contains(DesktopManager.MouseX, DesktopManager.MouseY))
                    {
                        Panel.XyToLineColumn(mousex, mousey, out var line, out var column);
                        SetCursorPosition(line, column, ctrlPress ? eCursorMode.Token : eCursorMode.Line, extendSelection: true, extendBox: isBoxSelecting);
                    }
                    else
                    {
                        // The timestamp is set with the hook, which also disables this branch
                        // until the handler stops.
                        m_registration_Selection_OutOfBounds_OnTick = WindowManager.OnPreProcess.DoEveryTime(Selection_OutOfBounds_OnTick);
                        selectionTickTs = DateTime.UtcNow;
                    }
                }
            }

            prevMouseX = deltaX;
            prevMouseY = deltaY;
        }

        /// <summary>
        /// Runs every frame while a drag is outside the window, extending the selection toward the
        /// mouse; it unhooks itself when the button is released or the mouse returns inside.
        /// </summary>
        private void Selection_OutOfBounds_OnTick(TimeSpan delta)
        {
            // Cleared timestamp or a released left button ends edge scrolling.
            if (selectionTickTs.HasValue == false || (DesktopManager.MouseButtons & eMouseButtons.Left) == 0)
            {
                m_registration_Selection_OutOfBounds_OnTick?.Remove();
                selectionTickTs = null;
                return;
            }

            var ctrlPress = (DesktopManager.MouseButtons & eMouseButtons.Ctrl) != 0;
            var absClipRect = Panel.Window.AbsoluteClipRect;
            var mx = DesktopManager.MouseX;
            var my = DesktopManager.MouseY;
            var yDistance = 0f;
            var xDistance = 0f;

            // Only one axis is measured, vertical first: yDistance is positive above or below the
            // rect, while xDistance is negative to the left and positive to the right.
            if (absClipRect.bottom < my)
                yDistance = my - absClipRect.bottom;
            else if (absClipRect.top > my)
                yDistance = absClipRect.top - my;
            else if (absClipRect.left > mx)
                xDistance = mx - absClipRect.left;
            else if (absClipRect.right < mx)
                xDistance = mx - absClipRect.right;
            else
            {
                //for ease of determining tickrate if the mouse is back in bounds we just terminate
                m_registration_Selection_OutOfBounds_OnTick?.Remove();
                selectionTickTs = null;
                return;
            }

            // Converts the overshoot into rows by line height, or into columns by space width when
            // only the horizontal edge is crossed.
            float yRow;
            if (yDistance != 0)
                yRow = yDistance / Panel.LineHeight;
            else if (xDistance != 0)
                yRow = xDistance / Panel.SpaceWidth;
            else
                return; //bail out no mouse deviation

            // Math.Min caps the wait at 1 ms: for yRow 2 it compares 1 with 1000 - 400 = 600 and
            // gives 1, and for larger yRow the second value turns negative, so steps follow at
            // least 1 ms apart.
            var trigWait = Math.Min(1f, 1000f - yRow * 200);
            var now = DateTime.UtcNow;
            var timeSinceLastTick = now - selectionTickTs.Value;

            // Too soon since the last step: wait for a later frame.
            if (timeSinceLastTick.TotalMilliseconds < trigWait)
                return;

            // Converts the desktop mouse position into panel coordinates, so the point outside the
            // window maps to a line and column beyond the visible text.
            Panel.Layout.ConvertScreenPositionToRelative(DesktopManager.MouseX, DesktopManager.MouseY, out var rmx, out var rmy);
            Panel.XyToLineColumn(rmx, rmy, out var line, out var column);
            SetCursorPosition(line, column, ctrlPress ? eCursorMode.Token : eCursorMode.Line, extendSelection: true, extendBox: isBoxSelecting);
            // Marks this step as the start of the next wait period.
            selectionTickTs = now;
        }

        /// <summary>
        /// Adds a Navigate submenu; the Backward and Forward entries are disabled when the cursor
        /// history has nothing in that direction.
        /// </summary>
        public override void OnBuildEditMenu(List<ContextMenuItem> entries)
        {
            entries.Add(new("TextEditor_Navigate", null, null, null, false, 0)
            {
                SubMenu =
                    [
                        new("TextEditor_Navigate_Backward", () => Cursor.MoveToPreviousHistory(), "MoveToPreviousHistory", resolveDisabled: () => !Cursor.HasPreviousHistory),
                        new("TextEditor_Navigate_Forward", () => Cursor.MoveToNextHistory(), "MoveToNextHistory", resolveDisabled: () => !Cursor.HasNextHistory),
                        new(),

                        new("TextEditor_Navigate_GoToLine", () => Panel.GetComponent<GoToLineComponent>()?.ShowDialog(), "GoToLine"),
                        new("TextEditor_Navigate_GoToType", () => Command.execute("goto_type"), "GoToType"),
                        new(),

                        new("TextEditor_Navigate_NextDocument", () => MoveCursorToPanel(true), "NextDocument"),
                        new("TextEditor_Navigate_PreviousDocument", () => MoveCursorToPanel(false), "PreviousDocument"),

                        new("TextEditor_Navigate_NextRegion", () => MoveCursorToRegion(true), "NextRegion"),
                        new("TextEditor_Navigate_PreviousRegion", () => MoveCursorToRegion(false), "PreviousRegion"),
                    ]
            });
        }

        /// <summary>
        /// Adds Select All to the context menu, bound to the same hotkey name handled in OnKeyDown.
        /// </summary>
        public override void OnBuildContextMenu(List<ContextMenuItem> entries)
            => entries.Add(new("TextEditor_SelectAll", SelectAll, "Select All", null, false, 104));

        /// <summary>
        /// Runs on every cursor move: maps lines to virtual (folded) lines, shows the caret,
        /// scrolls vertically by move type, scrolls horizontally, and unfolds enclosing regions.
        /// </summary>
        private void Cursor_OnCursorMoved(TextEditorPanel _doc, CursorMovedArgs args)
        {
            stickyHeaderComponent ??= Panel.GetComponent<StickyHeaderComponent>();

            // First resolves one page around the target line; if either the target or the current
            // cursor line is not on it (-1), both are resolved against the whole document.
            var page = Document.Folding.ResolveVirtualPage(args.Line, Panel.LinesPerPage);
            var targetVLine = page.ToVirtualLine(args.Line);
            var currentVLine = page.ToVirtualLine(Cursor.Line);

            if (currentVLine == -1 || targetVLine == -1)
            {
                var page2 = Document.Folding.ResolveVirtualPage(0, Document.Lines.Count);
                targetVLine = page2.ToVirtualLine(args.Line);
                currentVLine = page2.ToVirtualLine(Cursor.Line);
            }

            // Forces the caret visible: firing the tick handler turns 500 into (500 + 500) % 1000
            // = 0 (visible) and may request a render, and Reset restarts the interval so a full
            // visible half follows.
            cursorTimer = BlinkTime;
            timer.OnElapse.Throw();
            timer.Reset();


            //browser doesn't like invalid scroll ops
            var clipRect = Panel.Window.ScrollPanel.RelativeClipRect;
            // A zero clip height means the scroll panel has no usable size yet, so both scroll
            // updates are skipped.
            var gotClipRect = clipRect.h != 0;
            if (gotClipRect)
            {
                //make sure we scroll onto text taking into account sticky
                var targetY = Panel.Layout.AbsoluteParentPosition.y
                                        - Panel.Window.ScrollPanel.Layout.AbsoluteParentPosition.y
                                        + Panel.VerticalScrollValue;

                // targetY is the panel's offset inside the scroll panel plus the current scroll;
                // each branch adds a virtual-line offset times line height to it.
                float targetVerticalScroll;
                if (args.CursorMoveType == eCursorMoveType.MaintainViewOffset)
                {
                    // MaintainViewOffset scrolls by the number of virtual lines moved, so a move
                    // of one line at height 20 shifts the view by 20 and the cursor keeps its
                    // screen position.
                    targetVerticalScroll = targetY + (targetVLine - currentVLine) * Panel.LineHeight;
                }
                else if (args.CursorMoveType is eCursorMoveType.CentreInView or eCursorMoveType.ViewTop)
                {
                    // centre in view is (linesPerPage/2) yOffsetSum lines from the top of the viewport
                    if (args.CursorMoveType == eCursorMoveType.CentreInView)
                    {
                        var centredTo = Math.Min(targetVLine - Panel.LinesPerPage / 2 + 1, targetVLine - 1);
                        targetVerticalScroll = targetY + centredTo * Panel.LineHeight;
                    }
                    else
                    {
                        //3 line padding
                        var centredTo = Math.Max(targetVLine - 2, 0);
                        targetVerticalScroll = targetY + centredTo * Panel.LineHeight;
                    }
                }
                else
                {
                    //CanScrollVertical
                    var top = targetY + targetVLine * Panel.LineHeight - Panel.VerticalScrollValue;
                    // top is the line's offset from the viewport top and bottom the room left
                    // below it; example: page 400, top 390, line height 20 → bottom = -10, so the
                    // view scrolls down by 10.
                    var bottom = Panel.VerticalPageSize - (top + Panel.LineHeight);
                    // Default moves scroll only as far as needed to bring the line fully into view
                    // and leave it still when it is already visible.
                    if (top < 0)
                    {
                        targetVerticalScroll = Panel.VerticalScrollValue + top;
                    }
                    else if (bottom < 0)
                    {
                        targetVerticalScroll = Panel.VerticalScrollValue - bottom;
                    }
                    else
                    {
                        targetVerticalScroll = Panel.VerticalScrollValue;
                    }

                }

                // If cursor is at the first line scroll one extra line.
                // This ensures that the user can ALWAYS see the empty first line on a panel
                if (args.CursorMoveType == eCursorMoveType.ViewTop && targetVLine == 0)
                    targetVerticalScroll -= (Panel.LineHeight * TextEditorPanel.Options.PrecedingPadLines) + Panel.LineHeight;

                // Most cases we need to adjust for StickyHeader
                if (targetVerticalScroll < Panel.VerticalScrollValue)
                {
                    // Any upward scroll goes a sticky header's height further, so the target line
                    // is not left under the header.
                    targetVerticalScroll -= stickyHeaderComponent.Height;
                }

                // Scroll is clamped into the scroll panel's range, covering negative results from
                // the branches above.
                Panel.VerticalScrollValue = Math.Clamp(targetVerticalScroll, 0, Panel.Window.ScrollPanel.MaxVScroll);
            }


            if (gotClipRect)
            {
                // Left margin is the gutter width plus the content margin scaled by the DPI
                // factor.
                var thmbDPIPixelToScreenConversion = TextEditorPanel.ContentAreaMarginDpiPx * Panel.DPIPixelToScreenConversion;
                var leftMargin = Panel.GutterWidthPx + thmbDPIPixelToScreenConversion;
                Panel.LineColumnToXy(args.Line, args.Column, out var offsetX, out _);

                // The scroll value that would put the caret's x at the left margin, never below 0.
                var targetHorizontalScroll = Math.Max(0f, offsetX - leftMargin);
                var clipWidth = clipRect.w;
                // The clip width is converted into the panel's child space so it can be compared
                // with the horizontal scroll values.
                var clipWidthRel = Panel.Layout.ConvertRelativeValueToChildSpace(clipWidth);

                float targetValue;

                // Example: scroll 0, clip width 800, margin 60, target 900 → 900 ≥ 740, so the new
                // scroll is 900 - 800 + 60 = 160; a caret left of the view scrolls straight to it,
                // and a visible caret leaves scroll unchanged.
                if (targetHorizontalScroll < Panel.HorizontalScrollValue)
                    targetValue = targetHorizontalScroll;
                else if (targetHorizontalScroll >= Panel.HorizontalScrollValue + clipWidthRel - leftMargin)
                    targetValue = targetHorizontalScroll - clipWidthRel + leftMargin;
                else
                    targetValue = Panel.HorizontalScrollValue;

                // The clamp reads MaxHScroll, so while the window's child layout is dirty it runs
                // once after the next layout pass instead of now.
                if (Panel.Window.ChildLayoutDirty)
                    WindowManager.OnPostLayout.DoOnce(SetFutureHScroll);
                else
                    SetFutureHScroll();

                // Captures targetValue, so the deferred call applies the value computed for this
                // move.
                void SetFutureHScroll()
                {
                    Panel.HorizontalScrollValue = Math.Clamp(targetValue, 0, Panel.Window.ScrollPanel.MaxHScroll);
                }
            }

            // expand the region until we hit the current cursor line
            for (var r = Document.Folding.GetRegionAtLine(args.Line); r != null && r.StartLine != args.Line; r = r.Parent)
            {
                // Walks outward from the innermost region at the cursor line, expanding each; the
                // walk stops at the first region that starts on the cursor line, leaving it and
                // its parents as they are.
                r.IsCollapsed = false;
            }
        }

        /// <summary>
        /// Draws one caret as a quad at the line's virtual row and the column's x offset; overwrite
        /// mode uses a 12-unit-wide block instead of a 1-unit bar, both scaled by the DPI factor.
        /// </summary>
        private void DrawCursor(int line, int column, VirtualPage page, rect contentArea, Colour caretColor)
        {
            var thmbDPIPixelToScreenConversion = Panel.DPIPixelToScreenConversion;
            var yOffset = page.ToVirtualLine(line) * Panel.LineHeight;
            var xOffset = Document.Lines[line].Visual.GetXOffsetFromColumn(column);
            Scene.DrawQuad(
                contentArea.x + xOffset,
                contentArea.y + yOffset,
                width: (Panel.OverwriteMode ? 4 * 3 : 1) * thmbDPIPixelToScreenConversion,
                height: Panel.LineHeight,
                colour: caretColor);
        }

        /// <summary>
        /// Draws the highlight for every selected span on the page between a save and a restore of
        /// four blend states, so drawing after this returns uses the earlier blending.
        /// </summary>
        private void RenderSelections(float x, float y, Selection sel, Colour _colour, VirtualPage page)
        {
            // The selection is refreshed before IsValid, so the check and the spans reflect the
            // current document.
            sel.Refresh();
            if (sel.IsValid() == false)
                return;

            //draw selection
            // Save blend/depth state for GUI rendering
            var sm = States.GetCurrent();
            // The four blend states are saved here and restored at the end in the same order.
            var blendModeOld = sm.GetRenderState(eRenderState.BlendMode);
            var blendFuncOld = sm.GetRenderState(eRenderState.BlendFunc);
            var blendAlphaModeOld = sm.GetRenderState(eRenderState.BlendAlphaMode);
            var blendAlphaFuncOld = sm.GetRenderState(eRenderState.BlendAlphaFunc);

            // Set additive blend to colourise
            States.Set(eRenderState.BlendMode, (uint)eBlendMode.Add);
            // Source-alpha over inverse source-alpha with additive combination, so the highlight
            // blends over the text underneath.
            States.Set(eRenderState.BlendFunc, (uint)eBlendFunc.SrcAlpha_InvSrcAlpha);
            States.Set(eRenderState.BlendAlphaMode, (uint)eBlendMode.Add);
            States.Set(eRenderState.BlendAlphaFunc, (uint)eBlendFunc.SrcAlpha_InvSrcAlpha);

            // Box selection: one quad per span, skipping empty spans and lines hidden by folding;
            // each quad is one unit wider than the span's x extent.
            if (sel.Type == eCursorMode.Box)
            {
                for (int i = 0; i < sel.SelectionSpans.Count; ++i)
                {
                    var line = sel.SelectionSpans[i];
                    if (line.Start != line.End)
                    {
                        // -1 means the line is folded away or not on this page, so nothing is
                        // drawn for it.
                        var vLine = page.ToVirtualLine(line.Line);
                        if (vLine == -1) continue;

                        var start = Document.Lines[line.Line].Visual.GetXOffsetFromColumn(line.Start);
                        var end = Document.Lines[line.Line].Visual.GetXOffsetFromColumn(line.End);
                        Scene.DrawQuad(
                            x + start,
                            y + vLine * Panel.LineHeight,
                            width: end - start + 1,
                            height: Panel.LineHeight,
                            colour: _colour);
                    }
                }
            }
            else // *not* box selection
            {
                // Stream selection: walks every document line, using only the first and last spans
                // for the edges and drawing full-width rows for the lines between them.
                var thmbDPIPixelToScreenConversion = Panel.DPIPixelToScreenConversion;
                var beginning = sel.SelectionSpans[0];
                var end = sel.SelectionSpans[sel.SelectionSpans.Count - 1];
                // The first-line branch is tested before the last-line one, so a single-line
                // selection is drawn entirely by the first.
                for (int i = 0; i < Document.Lines.Count; ++i)
                {
                    var vLine = page.ToVirtualLine(i);

                    if (vLine == -1) continue;
                    else if (i == beginning.Line)
                    {
                        var line = Document.Lines[beginning.Line];
                        var start = (int)line.Visual.GetXOffsetFromColumn(beginning.Start);
                        var width = (int)line.Visual.GetXOffsetFromColumn(beginning.End) - start;

                        // One space width is added when the first line's span is empty or the
                        // selection continues to the next line, so the selected line break is
                        // visible.
                        if (width == 0 || end.Line != beginning.Line)
                        {
                            width = width + Panel.SpaceWidth;
                        }

                        // When this line starts a collapsed region and the selection runs to the
                        // line end, the quad widens by three space widths plus 8 DPI-scaled
                        // pixels.
                        var region = Panel.Folding.GetRegionAtLine(i);
                        if (region != null && region.IsCollapsed && region.StartLine == i && beginning.End >= line.Length)
                        {
                            width += Panel.SpaceWidth * 3 + (int)(8 * thmbDPIPixelToScreenConversion);
                        }

                        Scene.DrawQuad(
                            (float)x + start,
                            (float)y + vLine * Panel.LineHeight,
                            width: (float)width + 1,
                            height: Panel.LineHeight,
                            colour: _colour
                        );
                    }
                    else if (i == end.Line)
                    {
                        var line = Document.Lines[end.Line];
                        // The last line starts at 0 unless its span ends inside the line, in which
                        // case it starts at the span's start column.
                        var start = end.End < line.Length ? (int)line.Visual.GetXOffsetFromColumn(end.Start) : 0;
                        var endPos = (int)line.Visual.GetXOffsetFromColumn(end.End);
                        if (end.Start == 0 && start > 0)
                            start = (int)line.Visual.GetXOffsetFromColumn(end.Start);
                        var width = endPos - start;

                        var region = Panel.Folding.GetRegionAtLine(i);
                        if (region != null && region.IsCollapsed && region.StartLine == i && beginning.End >= line.Length)
                        {
                            width += Panel.SpaceWidth * 3 + (int)(8 * thmbDPIPixelToScreenConversion);
                        }

                        // A zero width (for example a selection ending at column 0) draws nothing
                        // for this line.
                        if (width == 0)
                        {
                            continue;
                        }

                        Scene.DrawQuad(
                            (float)x + start,
                            (float)y + vLine * Panel.LineHeight,
                            width: (float)width + 1,
                            height: Panel.LineHeight,
                            colour: _colour);
                    }
                    else if (i > beginning.Line && i < end.Line)
                    {
                        // Lines fully inside the selection are highlighted from the left edge to
                        // the end of their text plus one space width for the line break.
                        var line = Document.Lines[i];
                        var width = (int)Document.Lines[i].Visual.GetXOffsetFromColumn(line.Length);
                        width += Panel.SpaceWidth;

                        var region = Panel.Folding.GetRegionAtLine(i);
                        // A collapsed region on an inner line gets the same extra width as on the
                        // first line.
                        if (region != null && region.IsCollapsed)
                        {
                            width += Panel.SpaceWidth * 3 + (int)(8 * thmbDPIPixelToScreenConversion);
                        }

                        Scene.DrawQuad(
                            (float)x,
                            (float)y + vLine * Panel.LineHeight,
                            width: (float)width + 1,
                            height: Panel.LineHeight,
                            colour: _colour
                        );
                    }
                }
            }

            // Restore original blend state
            States.Set(eRenderState.BlendMode, blendModeOld);
            // Puts back the saved blend states for the drawing that follows.
            States.Set(eRenderState.BlendFunc, blendFuncOld);
            States.Set(eRenderState.BlendAlphaMode, blendAlphaModeOld);
            States.Set(eRenderState.BlendAlphaFunc, blendAlphaFuncOld);

        }

        // Movement
        private void MoveCursorLeft(eCursorMode cursorMode)
        {
            //move the cursor to the start of the selection, so moving left moves to the start of the selection, rather than to the left of it
            if (Selection.Active && cursorMode == eCursorMode.None)
            {
                // With an active selection and no mode, Left collapses the selection to its start
                // instead of moving one column.
                var selection = Selection.GetSelectionArea();
                Cursor.Set(selection.Start.Line, selection.Start.Column, eCursorMode.Line);
                Selection.Cancel();
                return;
            }

            // Begin, move, then Update, so with Shift or a box mode the selection runs from the
            // old position to the new one.
            Selection.Begin(cursorMode);
            Cursor.Move(0, -1, eCursorMode.Line);
            Selection.Update(cursorMode);
        }

        /// <summary>
        /// Mirrors MoveCursorLeft: with an active selection and no mode, Right collapses to the
        /// selection end.
        /// </summary>
        private void MoveCursorRight(eCursorMode cursorMode)
        {
            //move the cursor to the end of the selection, so moving right moves to the end of the selection, rather than to the right of it
            if (Selection.Active && cursorMode == eCursorMode.None)
            {
                var selection = Selection.GetSelectionArea();
                Cursor.Set(selection.End.Line, selection.End.Column, eCursorMode.Line);
                Selection.Cancel();
                return;
            }

            Selection.Begin(cursorMode);
            Cursor.Move(0, +1, eCursorMode.Line);
            Selection.Update(cursorMode);
        }

        /// <summary>
        /// Unlike Left and Right, the cursor mode is passed on to Cursor.Move, together with the
        /// move type that decides scrolling in Cursor_OnCursorMoved.
        /// </summary>
        private void MoveCursorUp(eCursorMode cursorMode, eCursorMoveType cursorMoveType)
        {
            Selection.Begin(cursorMode);
            Cursor.Move(-1, 0, cursorMode, cursorMoveType);
            Selection.Update(cursorMode);
        }

        /// <summary>
        /// Same as MoveCursorUp, one line down.
        /// </summary>
        private void MoveCursorDown(eCursorMode cursorMode, eCursorMoveType cursorMoveType)
        {
            Selection.Begin(cursorMode);
            Cursor.Move(1, 0, cursorMode, cursorMoveType);
            Selection.Update(cursorMode);
        }

        /// <summary>
        /// Smart home: goes to the first non-whitespace character, or to column 0 when already
        /// there; for "    foo", column 7 goes to 4 and column 4 goes to 0.
        /// </summary>
        private void MoveCursorHome(eCursorMode _cursorMode)
        {
            //set cursor position first because if we're at the beginning, selection will collapse if we go to the begining and select behind
            Selection.Begin(_cursorMode);
            // The index comes from the line's text, and is compared directly with Cursor.Column
            // below.
            var i = TextUtility.FirstNonWhiteSpaceIndex(Document.Lines[Cursor.Line].Text);

            // if we're at the start of the whitespace then go to col zero
            if (Cursor.Column == i)
                i = 0;

            // The move happens between Begin and Update, so a held selection mode extends the
            // selection to the new column.
            Cursor.Set(Cursor.Line, i, eCursorMode.Line);
            Selection.Update(_cursorMode);
        }

        /// <summary>
        /// Passes Int32.MaxValue as the column to reach the end of the current line.
        /// </summary>
        private void MoveCursorEnd(eCursorMode _cursorMode)
        {
            Selection.Begin(_cursorMode);
            // Only the column changes; the line stays the cursor's current line.
            Cursor.Set(Cursor.Line, Int32.MaxValue, eCursorMode.Line);
            Selection.Update(_cursorMode);
        }

        /// <summary>
        /// Moves a page up across the window's stacked editors: finds the editor under the point a
        /// page above, focuses it and puts its cursor at column 0 of the line there, then scrolls
        /// this panel up by a page.
        /// </summary>
        private void MoveCursorPageUp(eCursorMode _selType)
        {
            var prev = Panel;
            var thmbDPIPixelToScreenConversion = prev.DPIPixelToScreenConversion;
            // With sticky headers offsetSum is minus (one line plus 4 DPI-scaled pixels), which
            // shortens the scroll so the header does not hide the landing line.
            var offsetSum = TextEditorPanel.Options.StickyHeaderForDocuments ? -(Panel.LineHeight + 4 * thmbDPIPixelToScreenConversion) : 0;
            // Target line before folding is taken into account: the cursor line minus one page of
            // lines.
            var targetLine = prev.Cursor.Line - prev.LinesPerPage;

            // The scroll target subtracts the page size and -offsetSum, so with sticky headers the
            // view moves up one header height less than a full page.
            var targetVerticalScroll = Panel.VerticalScrollValue - Panel.VerticalPageSize - offsetSum;
            // Absolute y of the target line in this panel's content space; the header offset is
            // applied twice here.
            var absLineY = prev.AbsoluteContentRect.y + (targetLine * prev.LineHeight) - offsetSum * 2;
            // The first editor whose content rect contains that y receives the cursor; when none
            // does, only the scroll changes.
            var target = prev.Window.Editors.OfType<TextEditorPanel>().FirstOrDefault(x => x.AbsoluteContentRect.top <= absLineY && x.AbsoluteContentRect.bottom >= absLineY);
            if (target != null)
            {
                // Estimates the target's first visible virtual line from the window top, the
                // target's content top and the pending scroll change, never below 0.
                var targetVLine = Math.Max(0, (int)((Panel.Window.AbsoluteContentRect.y - target.AbsoluteContentRect.y - (Panel.VerticalScrollValue - targetVerticalScroll)) / target.LineHeight));

                var absOffset = absLineY - target.AbsoluteContentRect.top;
                // Turns the row offset inside the target into a physical line through the folding
                // of the page starting at that virtual line.
                targetLine = Folding.ResolveVirtualPage(targetVLine, target.LinesPerPage).ToPhysicalLine((int)(absOffset / target.LineHeight));
                // Clamped to the line range of this panel's document.
                targetLine = Math.Clamp(targetLine, 0, Document.Lines.Count - 1);

                // The selection calls run on the target panel, so a held mode extends the target's
                // selection.
                SolbeTec.IDE.WindowManager.SetFocus(target);
                target.Selection.Begin(_selType);
                target.Cursor.Set(targetLine, 0);
                target.Selection.Update(_selType);
            }

            // This panel scrolls even when no target editor was found.
            Panel.VerticalScrollValue = Math.Clamp(targetVerticalScroll, 0, Panel.Window.ScrollPanel.MaxVScroll);
        }

        /// <summary>
        /// Mirror of MoveCursorPageUp going down; here the target line comes straight from the
        /// target's XyToLineColumn at the point relative to its content top.
        /// </summary>
        private void MoveCursorPageDown(eCursorMode _selType)
        {
            var prev = Panel;
            var thmbDPIPixelToScreenConversion = prev.DPIPixelToScreenConversion;
            // With sticky headers offsetSum is negative, so both the scroll and the probe point
            // fall short of a full page by one header height.
            var offsetSum = TextEditorPanel.Options.StickyHeaderForDocuments ? -(Panel.LineHeight + 4 * thmbDPIPixelToScreenConversion) : 0;
            var targetLine = prev.Cursor.Line + prev.LinesPerPage;

            // Adds the page size and the (negative) header offset to the current scroll.
            var targetVerticalScroll = Panel.VerticalScrollValue + Panel.VerticalPageSize + offsetSum;
            // Probe point a page below the cursor line; unlike page up, the offset is applied
            // once.
            var absLineY = prev.AbsoluteContentRect.y + (targetLine * prev.LineHeight) + offsetSum;
            var target = prev.Window.Editors.OfType<TextEditorPanel>().FirstOrDefault(x => x.AbsoluteContentRect.top <= absLineY && x.AbsoluteContentRect.bottom >= absLineY);
            if (target != null)
            {
                // x 0 with y relative to the target's top gives the line at that height in the
                // target editor.
                target.XyToLineColumn(0, absLineY - target.AbsoluteContentRect.top, out targetLine, out _);

                SolbeTec.IDE.WindowManager.SetFocus(target);
                target.Selection.Begin(_selType);
                target.Cursor.Set(targetLine, 0);
                target.Selection.Update(_selType);
            }

            // Scrolls this panel by the computed amount, clamped to the scroll panel's range.
            Panel.VerticalScrollValue = Math.Clamp(targetVerticalScroll, 0, Panel.Window.ScrollPanel.MaxVScroll);
        }

        private void MoveCursorDocStart(eCursorMode _selType)
        {
            Selection.Begin(_selType);
            Cursor.Set(0, 0, eCursorMode.Line);
            Selection.Update(_selType);
        }

        /// <summary>
        /// Focuses the first text editor in the window and puts its cursor at the document start,
        /// after first placing it at the far end.
        /// </summary>
        private void MoveCursorAllDocsStart(eCursorMode _selType)
        {
            // Only TextEditorPanel editors count; with none in the window nothing happens.
            var target = Panel.Window.Editors.OfType<TextEditorPanel>().FirstOrDefault();
            if (target == null)
                return;

            SolbeTec.IDE.WindowManager.SetFocus(target);
            // The cursor is set to the far end before the start, so the final Set always moves it
            // to 0,0 from the end.
            target.Cursor.Set(Int32.MaxValue, Int32.MaxValue, eCursorMode.Line);
            target.Cursor.Set(0, 0, eCursorMode.Line);
        }

        /// <summary>
        /// Int32.MaxValue for both line and column targets the last line's end.
        /// </summary>
        private void MoveCursorDocEnd(eCursorMode _selType)
        {
            Selection.Begin(_selType);
            Cursor.Set(Int32.MaxValue, Int32.MaxValue, eCursorMode.Line);
            Selection.Update(_selType);
        }

        /// <summary>
        /// Mirror of MoveCursorAllDocsStart: the last text editor gets its cursor moved from the
        /// start to the far end.
        /// </summary>
        private void MoveCursorAllDocsEnd(eCursorMode _selType)
        {
            var target = Panel.Window.Editors.OfType<TextEditorPanel>().LastOrDefault();
            if (target == null)
                return;

            SolbeTec.IDE.WindowManager.SetFocus(target);
            target.Cursor.Set(0, 0, eCursorMode.Line);
            target.Cursor.Set(Int32.MaxValue, Int32.MaxValue, eCursorMode.Line);
        }

        /// <summary>
        /// Moves to the previous token start, wrapping to the end of the previous line from column
        /// 0; collapses an active unmoded selection to its start instead.
        /// </summary>
        private void MoveCursorWordLeft(eCursorMode cursorMode)
        {
            var isCursorAtStart = Cursor.Line <= 0 && Cursor.Column <= 0;
            if (isCursorAtStart)
                return;


            //move the cursor to the start of the selection, so moving left moves to the start of the selection, rather than to the left of it
            if (Selection.Active && cursorMode == eCursorMode.None)
            {
                var selection = Selection.GetSelectionArea();
                Cursor.Set(selection.Start.Line, selection.Start.Column, eCursorMode.Line);
                Selection.Cancel();
                return;
            }

            // Begin is called before the line wrap below, so the selection includes the crossed
            // line break.
            Selection.Begin(cursorMode);

            // At column 0 the cursor first jumps to the end of the previous line, and the token
            // search then runs on that line.
            if (Cursor.Column <= 0)
                Cursor.Set(Cursor.Line - 1, Int32.MaxValue, eCursorMode.Line);

            var line = Document.Lines[Cursor.Line];

            // Token search works on character indexes (Cursor.Character); the result is turned
            // back into a visual column for Cursor.Set.
            var index = TextUtility.PreviousTokenIndex(line.Text, Cursor.Character);
            var visualColumn = line.Visual.CharacterIndexToColumn(index);
            Cursor.Set(Cursor.Line, visualColumn, eCursorMode.Line);

            Selection.Update(cursorMode);
        }

        /// <summary>
        /// Mirror of MoveCursorWordLeft: next token start, wrapping to column 0 of the next line
        /// from the line end.
        /// </summary>
        private void MoveCursorWordRight(eCursorMode cursorMode)
        {
            // At the end of the last line there is nowhere to go.
            var isCursorAtEnd = Cursor.Line == Document.Lines.Count - 1 && Cursor.Column >= Document.Lines[Cursor.Line].Visual.Columns;
            if (isCursorAtEnd)
                return;

            //move the cursor to the end of the selection, so moving right moves to the end of the selection, rather than to the right of it
            if (Selection.Active && cursorMode == eCursorMode.None)
            {
                var selection = Selection.GetSelectionArea();
                Cursor.Set(selection.End.Line, selection.End.Column, eCursorMode.Line);
                Selection.Cancel();
                return;
            }

            Selection.Begin(cursorMode);

            // At or past the line's last visual column the cursor first moves to the start of the
            // next line.
            if (Cursor.Column >= Document.Lines[Cursor.Line].Visual.Columns)
                Cursor.Set(Cursor.Line + 1, 0, eCursorMode.Line);

            var line = Document.Lines[Cursor.Line];

            // Character index of the next token start, converted into a visual column below.
            var index = TextUtility.NextTokenIndex(line.Text, Cursor.Character);
            var visualColumn = line.Visual.CharacterIndexToColumn(index);
            Cursor.Set(Cursor.Line, visualColumn, eCursorMode.Line);

            Selection.Update(cursorMode);
        }

        /// <summary>
        /// Puts a cursor at every occurrence of the selected text in the document, before each
        /// match or, with insertToRight, after it; the first match becomes the primary cursor and
        /// the rest children.
        /// </summary>
        private void InsertMultiCursorAtSelection(bool insertToRight)
        {
            // Needs a valid selection whose text is not empty or whitespace-only; otherwise
            // nothing changes.
            if (Selection.IsValid() == false)
                return;
            var buffer = Document.Lines;
            var text = Selection.GetSelectionText();

            if (String.IsNullOrWhiteSpace(text))
                return;

            // The selection is dropped and earlier child cursors cleared before the new set is
            // built.
            Selection.Cancel();
            Cursor.ClearChildren();
            var isPrimaryColumnSet = false;
            // Scans every line top to bottom, so the primary cursor is the first match in the
            // document, not the one that was selected.
            for (int line = 0; line < buffer.Count; ++line)
            {
                var lineReg = buffer[line];

                // Matching uses InvariantCulture comparison, and the match index is used directly
                // as the cursor column.
                var index = lineReg.Text.IndexOf(text, StringComparison.InvariantCulture);
                while (index != -1)
                {
                    var cLine = line;
                    // Example: selected "ab" in line "abab" matches at 0 and 2; Left gives columns
                    // 0 and 2, Right gives 2 and 4.
                    var cColumn = insertToRight ? index + text.Length : index;
                    // Only the first match sets the primary cursor; every later one is added as a
                    // child.
                    if (isPrimaryColumnSet == false)
                    {
                        Cursor.Set(cLine, cColumn, eCursorMode.Line);
                        isPrimaryColumnSet = true;
                    }
                    else
                    {
                        Cursor.AddChild(cLine, cColumn);
                    }

                    // The next search starts one past the last match, so overlapping matches each
                    // get a cursor: "aa" in "aaa" matches at 0 and 1.
                    index = lineReg.Text.IndexOf(text, index + 1, StringComparison.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// Removes every child cursor, leaving only the primary one.
        /// </summary>
        private void DismissMultiCursor()
        {
            Cursor.ClearChildren();
        }

        /// <summary>
        /// Focuses the next or previous editor in the window's editor list and, for a text editor,
        /// centres its cursor in view.
        /// </summary>
        private void MoveCursorToPanel(bool next)
        {
            // A panel missing from the list gives -1 and leads to no move.
            var index = Panel.Window.Editors.IndexOf(Panel);
            // The neighbouring index is wrapped into the list range by MathHelper.Wrap.
            var target = index == -1 ? null : Panel.Window.Editors[MathHelper.Wrap(index + (next ? 1 : -1), 0, Panel.Window.Editors.Count)];
            if (target != null && Panel != target)
            {
                SolbeTec.IDE.WindowManager.SetFocus(target);
                // Only text editors get the scroll; other editor kinds just receive focus.
                if (target is TextEditorPanel pnl)
                    pnl.Cursor.ScrollToCursor(eCursorMoveType.CentreInView);
            }
        }

        /// <summary>
        /// Focuses this panel and moves the cursor to the start line of the next or previous
        /// folding region, keeping its column; nothing moves when there is no such region.
        /// </summary>
        private void MoveCursorToRegion(bool next)
        {
            SolbeTec.IDE.WindowManager.SetFocus(Panel);
            // Regions are looked up relative to the cursor's current line.
            var region = next ? Folding.GetNextRegion(Cursor.Line) : Folding.GetPreviousRegion(Cursor.Line);
            if (region != null)
            {
                // The column is carried over from before the move.
                Cursor.Set(region.StartLine, Cursor.Column, eCursorMode.Line);
            }
        }

        // Control
        private void SetCursorPosition(int line, int column, eCursorMode cursorMode, bool extendSelection, bool extendBox)
        {
            // Cancel selecting
            if (extendSelection == false && Selection.Active)
                Selection.Cancel();

            //modify the targeted selection position (e.g. constrain drags to be word aligned)
            SelectionTransformer?.Invoke(ref line, ref column);

            // Sets the cursor from a mouse position: a non-extending call first cancels any
            // selection, then SelectionTransformer may snap the position; the old position is kept
            // for the checks below.
            var oldLine = Cursor.Line;
            var oldColumn = Cursor.Column;

            // Begin selecting?
            if (extendSelection && Selection.Active == false)
            {
                // A selection begins only when the position really changes, so a press without
                // movement does not start an empty selection.
                if (oldLine != line || oldColumn != column)
                    Selection.Begin(cursorMode);
            }

            // Set comes between Begin and Update, so the selection runs from the old position to
            // this one.
            Cursor.Set(line, column, cursorMode);

            // Box extension: the first step adds a child cursor on the old line at the new column,
            // and later steps grow the box from the first child's line to the current line.
            if (extendBox)
            {
                if (Cursor.Children.Count > 0)
                {
                    var curChild = Cursor.Children[0];
                    Cursor.ExtendBox(curChild.Line, line, column);
                }
                else
                {
                    Cursor.AddChild(oldLine, column);
                }
            }

            // Update runs last, after the cursor and any box children have moved.
            if (extendSelection)
                Selection.Update(cursorMode);
        }

        /// <summary>
        /// Selects the token under the cursor and installs a transformer so a following drag
        /// extends the selection by whole tokens while keeping the original word selected.
        /// </summary>
        private void SelectWord()
        {
            var wordLine = Cursor.Line;
            var line = Document.Lines[wordLine];
            var wordColumnStart = 0;
            var wordColumnEnd = 0;
            // Start and end come back as character indexes and are converted into visual columns
            // below; when no token is found, nothing is selected but the transformer is still
            // installed.
            var result = TextUtility.GetTokenAtPosition(line.Text, Cursor.Character, ref wordColumnStart, ref wordColumnEnd);

            wordColumnStart = line.Visual.CharacterIndexToColumn(wordColumnStart);
            wordColumnEnd = line.Visual.CharacterIndexToColumn(wordColumnEnd);

            if (result != null)
            {
                var visualLine = Document.Lines[wordLine].Visual;
                // When the end lies to the right of the start, the end column is incremented so
                // the last character is included; otherwise the start is recomputed from the x
                // offset one unit past the next column.
                if (visualLine.GetXOffsetFromColumn(wordColumnStart) < visualLine.GetXOffsetFromColumn(wordColumnEnd))
                {
                    wordColumnEnd++;
                }
                else
                {
                    wordColumnStart = Document.Lines[wordLine].Visual.GetColumnFromXOffset(Document.Lines[wordLine].Visual.GetXOffsetFromColumn(wordColumnStart + 1) + 1);
                }

                // Selects the word, then moves the cursor to the word's end column.
                Selection.Set(new CursorPosition(wordLine, wordColumnStart, Document.Lines), new CursorPosition(wordLine, wordColumnEnd, Document.Lines), eCursorMode.Line);
                Cursor.Set(-1, wordColumnEnd, eCursorMode.Line);
            }

            // Installed on this panel's CursorComponent; it is called from SetCursorPosition
            // during the drag and removed on mouse up.
            Panel.GetComponent<CursorComponent>().SelectionTransformer = delegate (ref int _line, ref int _column)
            {
                var requestedLine = _line;
                var requestedLineParsed = Document.Lines[requestedLine];
                var c0 = 0;
                var c1 = 0;
                // Looks up the token under the requested column on the requested line, converting
                // its bounds into visual columns as SelectWord did.
                var result = TextUtility.GetTokenAtPosition(requestedLineParsed.Text, _column, ref c0, ref c1);
                c0 = requestedLineParsed.Visual.CharacterIndexToColumn(c0);
                c1 = requestedLineParsed.Visual.CharacterIndexToColumn(c1);

                // move column to mimimum size of word.
                if (result != null)
                {

                    var requestedLineVisual = requestedLineParsed.Visual;
                    // Same end/start adjustment as in SelectWord, so the token bounds used while
                    // dragging match those of the first word.
                    if (requestedLineVisual.GetXOffsetFromColumn(c0) < requestedLineVisual.GetXOffsetFromColumn(c1))
                    {
                        c1++;
                    }
                    else
                    {
                        c0 = requestedLineParsed.Visual.GetColumnFromXOffset(requestedLineParsed.Visual.GetXOffsetFromColumn(c0 + 1) + 1);
                    }


                    // Snaps to the nearer token edge: for bounds 4 and 9 the midpoint is 4 + 5 / 2
                    // = 6, so column 5 snaps to 4 and column 7 to 9.
                    if (_column < c0 + (c1 - c0) / 2)
                    {
                        _column = c0;
                    }
                    else
                    {
                        _column = c1;
                    }

                    // Dragging before the word sets the selection from the word's end to its
                    // start, and dragging after it from start to end, so the original word stays
                    // selected from the side opposite the drag.
                    if ((_line == wordLine && _column <= wordColumnStart) || _line < wordLine)
                    {
                        Selection.Set(new CursorPosition(wordLine, wordColumnEnd, Document.Lines), new CursorPosition(wordLine, wordColumnStart, Document.Lines), eCursorMode.Line);
                    }
                    else if ((_line == wordLine && _column >= wordColumnEnd) || _line > wordLine)
                    {
                        // The word is reset as the selection here; the snapped column then becomes
                        // the new cursor position in SetCursorPosition.
                        Selection.Set(new CursorPosition(wordLine, wordColumnStart, Document.Lines), new CursorPosition(wordLine, wordColumnEnd, Document.Lines), eCursorMode.Line);
                    }
                }
            };
        }

        /// <summary>
        /// Selects the cursor's whole line from column 0 to its end and installs a transformer that
        /// snaps drag extension to whole lines.
        /// </summary>
        private void SelectLine()
        {
            // The old (word) selection is dropped first so Begin below starts fresh at column 0.
            Selection.Cancel();

            //select from start of line
            Cursor.Set(-1, 0, eCursorMode.Line);

            // The selection starts from column 0 and is updated after the cursor reaches the line
            // end.
            Selection.Begin(eCursorMode.Line);
            //select to end of line.
            Cursor.Set(-1, Int32.MaxValue, eCursorMode.Line);
            // Update after the second Set, so the selection spans the full line.
            Selection.Update(eCursorMode.Line);

            // Installed on this panel's CursorComponent; it runs during the following drag and is
            // removed on mouse up.
            Panel.GetComponent<CursorComponent>().SelectionTransformer = delegate (ref int _line, ref int _column)
            {
                // Without a valid selection the requested position is left unchanged.
                if (Selection.IsValid() == false)
                    return;

                //we clicked before the selection
                if (_line < Selection.AnchorStart.Line)
                {
                    // Above the anchor line the drag snaps to column 0; on or below it to the
                    // line's length, so whole lines are always covered.
                    _column = 0;
                }
                else
                    _column = Document.Lines[_line].Length;
            };
        }

        /// <summary>
        /// Selects from the first character to the end of the last line and moves the cursor to the
        /// far end.
        /// </summary>
        private void SelectAll()
        {
            var selection = Selection;
            // The end point uses the last line's Length as its column.
            selection.Set(
                _p0: new(0, 0, Document.Lines),
                _p1: new(Document.Lines.Count - 1, Document.Lines[Document.Lines.Count - 1].Length, Document.Lines),
                eCursorMode.Line
            );

            // The cursor ends up at the document end, the same point where the selection ends.
            Cursor.Set(Int32.MaxValue, Int32.MaxValue, eCursorMode.Line);
        }

        /// <summary>
        /// True when the mouse has moved no more than about 10 scaled pixels on each axis since the
        /// previous left click.
        /// </summary>
        private bool IsPositionValidMultipleClick()
        {
            // Threshold in pixels after scaling, applied to each axis separately.
            var multipleClickBoundryPixels = 10.0001f;

            var deltax = DesktopManager.MouseX - multipleLeftClickMouseX;
            var deltay = DesktopManager.MouseY - multipleLeftClickMouseY;

            // Deltas are scaled by display width over 1680 and height over 1080; on a 3360-wide
            // display a 4-pixel move counts as 8 (within the limit) and a 6-pixel move as 12
            // (outside it).
            var pixelPerfectX = deltax * DesktopManager.CurrentDisplayWidth / 1680f;
            var pixelPerfectY = deltay * DesktopManager.CurrentDisplayHeight / 1080f;

            // Both axes must pass; a click too far away on either axis starts a new click
            // sequence.
            return Math.Abs(pixelPerfectX) <= multipleClickBoundryPixels && Math.Abs(pixelPerfectY) <= multipleClickBoundryPixels;
        }
    }
}
