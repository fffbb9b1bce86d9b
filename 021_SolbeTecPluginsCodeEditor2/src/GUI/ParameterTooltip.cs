using OmniSharp.Extensions.LanguageServer.Protocol.Client.WorkDone;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;
using SolbeTec.GUI.Styles;
using SolbeTec.Core.Utils;
using SolbeTec.Plugins.CodeEditor2.TextMate;

namespace SolbeTec.Plugins.CodeEditor2.GUI
{
    /// <summary>
    /// Displays a parameter tooltip for the function that the text cursor is currently in
    /// </summary>
    public sealed class ParameterTooltip
    {
        /// <summary>
        /// The maximum width of the tooltip window
        /// </summary>
        const int MAX_WINDOW_WIDTH = 800;

        /// <summary>
        /// Used to allow the tooltip to be placed below a line if it would wrongly have been above it
        /// </summary>
        GUIMeasurement m_displayPosBottom = null;

        /// <summary>
        /// Indicates that the tooltip window has had to be placed below the line as it didn't fit above
        /// </summary>
        internal bool displayBelowLine = false;

        /// <summary>
        /// The popup window containing the markdown content
        /// </summary>
        PopupWindow window;

        /// <summary>
        /// The panel containing the markdown viewer
        /// </summary>
        readonly StackPanel rootPanel;

        /// <summary>
        /// The markdown panel displaying the tooltip content
        /// </summary>
        readonly MarkdownPanel markdownPanel;
        
        /// <summary>
        /// The current completion item being displayed in the tooltip
        /// </summary>
        CompletionItem activeItem = null;

        /// <summary>
        /// The line on which the tooltip was activated
        /// </summary>
        int activationLine = 0;
        
        /// <summary>
        /// The character on which the tooltip was activated
        /// </summary>
        int activationCharacter = 0;

        /// <summary>
        /// The text editor panel this tooltip is related to
        /// </summary>
        readonly TextEditorPanel panel;
        
        /// <summary>
        /// Whether an update is pending to execute once the document updates are flushed in the layout callback
        /// </summary>
        bool isUpdatePending = false;

        public bool WindowIsActive { get; private set; } = false;

        /// <summary>
        /// Whether or not the popup window is currently visible
        /// </summary>
        public bool IsVisible => window != null && !window.Closed;

        /// <summary>
        /// The position of the bottom of the panel when the popup was displayed
        /// </summary>
        internal GUIMeasurement DisplayPosBottom
        {
            get => m_displayPosBottom;
            set
            {
                // Compare by measurement value, so assigning an equal measurement does not move
                // the window again. null versus non-null still counts as a change.
                if (m_displayPosBottom?.value != value?.value)
                {
                    m_displayPosBottom = value;
                    if (IsVisible && window != null)
                        UpdatePosition(window.RelativeContentRect);
                }
            }
        }

        /// <summary>
        /// The Y position of the bottom edge of the panel when the popup was last displayed
        /// </summary>
        internal float panelBottom { get; private set; } = 0;

        /// <summary>
        /// Create the parameter tooltip GUI elements to manage with this component
        /// </summary>
        public ParameterTooltip(TextEditorPanel panel)
        {
            // Reference the panel
            this.panel = panel ?? throw new ArgumentNullException(nameof(panel));

            // Get the tooltip layout from the resources
            var tooltipLayout = LayoutManager.RetrieveLayout(
                        LayoutManager.RetrieveLayoutID("Feather_Tooltip")
                    );

            // If this returns early, window stays null and rootPanel and markdownPanel stay unset.
            // Every public method checks window == null first for that reason.
            if (tooltipLayout == null)
            {
                NorraVio.Assert(false, "Failed to retrieve Feather tooltip layout");
                return;
            }

            // Build the GUI
            window = new PopupWindow()
            {
                StyleName = "feather_tooltip",
                Tag = nameof(ParameterTooltip),
                DisableCloseAnimation = true,
                ClampToView = false
            };

            window.AddLayout(tooltipLayout);
            window.LayoutCreated();

            // Get child gadgets
            rootPanel = window.FindGadget<StackPanel>("root_panel");
            rootPanel.OnRender.DoEveryTime(rootPanel.RenderContent);

            markdownPanel = new()
            {
                StyleName = "feather_intelli_panel",
                Left = GUIMeasurement.NativePixels(0),
                Top = GUIMeasurement.NativePixels(0),
                ResizeWidth = MAX_WINDOW_WIDTH,
                Style = new()
                {
                    ParagraphTopPadding = 0,
                    ParagraphBottomPadding = 0,
                    // We don't want to show the code highliting, we have our own parser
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
            
            rootPanel.AddChildGadget(markdownPanel);
        }

        /// <summary>
        /// Displays the window at the cursor after asking the VM for the completion item details
        /// If the window is currently visible then the position will not be updated
        /// If the char index is not in a function call signature, or the function is not recognised, the window will be hidden
        /// </summary>
        public async Task TryDisplayAtCursor(CancellationToken cancelToken)
        {
            // We need to detect what the user is trying to enter
            // We will walk backwards from the cursor until we either reach the end of the file or are outside the current call parameters scope

            if (!TryGetFunctionAt(panel.Cursor, out int line, out int character, out var word, out int parameterIndex))
            {
                // Not in a function call
                WindowManager.OnPostLayout.DoOnce(() =>
                {
                    // The dismissal runs later, after layout. Check the token again so a newer
                    // request that has cancelled this one is not undone by a stale dismissal.
                    if (!cancelToken.IsCancellationRequested)
                        DismissWindow();
                });
                return;
            }
            
            // Avoid pointless refreshes when the tooltip already shows this function call
            if (IsVisible
                && activationLine == line
                && activationCharacter == character)
            {
                return;
            }

            // Ask the VM for this function's information
            CompletionList cl = await panel.Document.Client.AsyncRequestCodeCompletion(panel.Document.SourceFile, line, character - 1, word, false, cancelToken);

            // If we were cancelled before we started processing, cancel now
            if (cancelToken.IsCancellationRequested) return;

            // Only an item whose label matches the identifier exactly is used. A null list or no
            // match dismisses the tooltip below.
            var item = cl?.Items.FirstOrDefault(x => x.Label == word);

            // When there's an issue with the target
            if (item == null || string.IsNullOrWhiteSpace(item.Detail))
            {
                WindowManager.OnPostLayout.DoOnce(() => { 
                    if (!cancelToken.IsCancellationRequested)
                        DismissWindow();
                });
                return;
            }
            
            // Display the window
            WindowManager.OnPostLayout.DoOnce(() =>
            {
                // The token may have been cancelled between the await and this post-layout
                // callback.
                if (cancelToken.IsCancellationRequested)
                    return;

                DisplayWindow(item);

                // Set the activation position only once the window is shown, so the check above
                // stays false until then.
                activationLine = line;
                activationCharacter = character;
            });

        }
        private bool TryGetFunctionAt(Model.Cursor cursor, out int line, out int character, out string word, out int parameterIndex)
        {
            // We need to detect what the user is trying to enter
            // We will walk backwards from the cursor until we either reach the end of the file or are outside the current call parameters scope
            bool inComment = false; // We ignore contents inside a comment block. Even markdown comments. We want type hints
            bool inString = false;
            int parenthesesDepth = 0;
            int parameterEnd = 0;
            int i = cursor.Line;
            int j = cursor.Character - 1;
            Buffer.TextBuffer document = panel.Document.Lines;

            while (parenthesesDepth >= 0 && i >= 0)
            {
                // Handle line end
                if (j < 0)
                {
                    i--; // Next line
                    // Stop after walking back more than 16 lines, so a call opened far above the
                    // cursor does not keep the tooltip open. Hitting the start of the file also
                    // ends the walk with i < 0, which makes the lookup fail.
                    if (i < 0 || cursor.Line - i > 16) break; // The popup window should close if you are editing another function - unless its a child call
                    j = document[i].Length - 1;
                }

                string line_str = document[i].Text;
                // The line may be shorter than the cursor column or the carried-over index, so
                // clamp j into the line. A value of -1 means an empty line, and the inner scan
                // then does nothing.
                j = Math.Clamp(j, -1, line_str.Length - 1);

                // First line, use squashed backwards search
                if (i == cursor.Line && parenthesesDepth == 0)
                {
                    // For performance walk in forward direction through the first line to determine what mode (in comment/string/etc.) we are in
                    for (int k = 0; k <= j; k++)
                    {
                        char c0 = line_str[k];

                        if (!inString)
                        {
                            if ((c0 == '/' && k < j - 1 && (line_str[k + 1] == '*' /* /* */)
                                || (c0 == '*' && k < j - 1 && (line_str[k + 1] == '/' /* /* */))))
                            {
                                inComment = !inComment;
                                // Skip the quote check for the comment delimiter's character so it
                                // cannot also flip inString.
                                continue; // Skip setting inString to false when we find a */
                            }
                        }

                        if (!inComment)
                        {
                            if (c0 == '"')
                                inString = !inString;
                        }
                    }
                }
            
                while (parenthesesDepth >= 0 && j >= 0)
                {
                    // j is post-decremented. When the unmatched '(' or '[' is read, depth becomes
                    // -1 and j already points at the character before it, which is the end of the
                    // function name passed to GetWordAtPosition.
                    char c0 = line_str[j--];

                    if (!inString)
                    {
                        if ((c0 == '/' && j >= 0 && line_str[j] == '*') /* /* */
                            || (c0 == '*' && j >= 0 && line_str[j] == '/')) /* */ // Toggle when comment end is detected
                        {
                            inComment = !inComment;
                        }
                    }

                    if (!inComment)
                    {
                        if (c0 == '"')
                            inString = !inString;
                    }

                    // Brackets and commas inside strings or comments must not change the depth or
                    // the argument count.
                    if (inComment || inString)
                        continue;

                    // '(' and '[' are counted as the same kind of bracket, so an index expression
                    // nests like a call. A closer seen first raises the depth, and its matching
                    // opener brings it back.
                    if (c0 == '(' || c0 == '[')
                        parenthesesDepth--;
                    else if (c0 == ')' || c0 == ']')
                        parenthesesDepth++;
                    else if (c0 == ',' && parenthesesDepth == 0)
                    {
                        // Only commas at depth 0 belong to the call being typed. Their count is
                        // the zero-based argument index, e.g. "f(a, b, |" gives 2.
                        parameterEnd++;
                    }
                }
            }

            // Currently hovering over a function identifier
            if (i < 0 || !panel.Document.Lines.GetWordAtPosition(i, j, true, out word, out int _, out TmToken _))
            {
                // On failure every out value is -1 or null, so callers must check the return value
                // before using them.
                line = character = -1;
                word = null;
                parameterIndex = -1;
                return false;
            }
            else
            {
                line = i;
                character = j;
                parameterIndex = parameterEnd;
                return true;
            }
        }

        /// <summary>
        /// Activates the popup window at the current active lsp completion item
        /// </summary>
        public void DisplayWindow(CompletionItem item)
        {
            if (window == null)
                return;

            if (item == null || string.IsNullOrWhiteSpace(item.Detail))
            {
                DismissWindow();
                return;
            }

            // Reset the window size only on the first display, so the first position is computed
            // from a known height instead of one the markdown panel has not laid out yet.
            if (activeItem == null)
                ForgetGadgetScaling(window);

            // Start each display at the default above-line placement. Setting DisplayPosBottom to
            // null also skips the position update in its setter.
            DisplayPosBottom = null;
            displayBelowLine = false;
            activationLine = panel.Cursor.Line;
            activeItem = item;

            UpdateMarkdownContent();

            WindowManager.OnPostLayout.DoOnce(() =>
            {
                // The window is placed only after layout, so AbsoluteContentRect.h reflects the
                // new content.
                ResolveDisplayPosition(panel.Cursor.Line, panel.Cursor.Column - 1, window.AbsoluteContentRect.h, out var _x, out var _y);
                window.ActivateAt(new(_x, _y), null, false, false, WindowManager.MouseOverDesktopID);

                // Make sure these callbacks are the last ones executed
                panel.Cursor.OnCursorMoved.Remove(Cursor_OnCursorMoved);
                panel.Document.OnDocumentChanged.Remove(Document_OnChanged);
                window.OnLayoutUpdate.Remove(Window_LayoutUpdate);

                window.OnLayoutUpdate.DoEveryTime(Window_LayoutUpdate);
                panel.Document.OnDocumentChanged.DoEveryTime(Document_OnChanged);
                panel.Cursor.OnCursorMoved.DoEveryTime(Cursor_OnCursorMoved);
            });
        }

        /// <summary>
        /// Hide the window
        /// </summary>
        public void DismissWindow()
        {
            if (window == null || !IsVisible)
                return;

            window.OnLayoutUpdate.Remove(Window_LayoutUpdate);
            panel.Document.OnDocumentChanged.Remove(Document_OnChanged);

            window.DeactivatePopup();

            activeItem = null;
        }

        public void DismissIfOutsideParameterScope()
        {
            if (window == null || !IsVisible)
                return;

            if (!TryGetFunctionAt(panel.Cursor, out int line, out int character, out _, out _))
            {
                DismissWindow();
                return;
            }

            // The cursor is now in a different call, so close the tooltip and start a new lookup.
            // The returned task is not awaited.
            if (activationLine != line || activationCharacter != character)
            {
                DismissWindow();
                _ = TryDisplayAtCursor(CancellationToken.None);
                return;
            }
        }

        /// <summary>
        /// Listens for document content updates
        /// </summary>
        void Document_OnChanged(Model.Document doc, int startLine, int startColumn, int endLine, int endColumn, string text)
            => UpdateContextualDisplay();


        /// <summary>
        /// Listens for cursor movement changes
        /// </summary>
        void Cursor_OnCursorMoved(TextEditorPanel doc, Model.CursorMovedArgs args)
            => UpdateContextualDisplay();


        void UpdateContextualDisplay()
        {
            // Several cursor and document events in one frame collapse into a single check after
            // layout. isUpdatePending is cleared only inside that callback.
            if (activeItem == null || isUpdatePending)
                return;

            isUpdatePending = true;

            WindowManager.OnPostLayout.DoOnce(() =>
            {
                // The goal here is to check, were you to click, if the window would have to become inActive
                // if it would (we are no longer focused on a function available in the LSP)
                // then we want to hide the window
                if (TryGetFunctionAt(panel.Cursor, out int line, out int character, out var word, out int parameterIndex))
                {
                    UpdateMarkdownContent();
                }
                else
                {
                    DismissWindow();
                }

                isUpdatePending = false;
            });
        }


        /// <summary>
        /// Reads data in the current target completion item to display a highlighted version of its documentation in the markdown panel
        /// </summary>
        void UpdateMarkdownContent()
        {
            if (activeItem == null)
                return;

            var detail = activeItem.Detail;

            // Because *only* Feather docs are markdown
            if (detail?.StartsWith("```feather") == true)
            {
                // The tooltip stays open but the highlight is not updated if the cursor has left
                // every call.
                if (!TryGetFunctionAt(panel.Cursor, out _, out _, out _, out int parameterIndex))
                    return;

                // We need to highlight the current parameter in the function call signature once the tooltip has rendered
                // in the markdown panel or we won't be able to show it

                // Wrap the target parameter in percent signs
                // Example: math_pow(%a%, b)
                int bracketOpen = detail.IndexOf('(');
                // Only the first '(' and ')' in the detail are used. Example: for "f(a, b)" with
                // parameterIndex 1, bracketOpen is 1 and bracketClose is 6. The loop passes the
                // ',' at index 3, setting p to 1 at i = 4. The leading space is skipped to 5, no
                // later comma exists so argEnd is 6, and the result is "f(a, %b%)".
                int bracketClose = detail.IndexOf(')');

                int i = bracketOpen + 1;
                int p = 0;

                while (i < bracketClose - 1)
                {
                    if (p == parameterIndex)
                    {
                        int argStart = i;
                        while (argStart < bracketClose && Char.IsWhiteSpace(detail[argStart]))
                            argStart++;

                        int argEnd = detail.IndexOf(',', i);
                        // A comma after the closing bracket belongs to text outside the signature.
                        if (argEnd > bracketClose)
                            argEnd = -1;

                        if (argEnd == -1)
                            argEnd = bracketClose;

                        detail = detail.Insert(argStart, "%");
                        // The first insert shifted every later index by one, hence argEnd + 1.
                        detail = detail.Insert(argEnd + 1, "%");

                        break;
                    }

                    if (detail[i] == ',')
                        p++;

                    i++;
                }
            }

            // This will call Invalidate and mark the panel as IVF_WEAKLYINVALID
            // That happens on the following line, so do it once all the changes are made to reduce flickering
            markdownPanel.MarkdownContent = detail;
        }


        /// <summary>
        /// Because we need the window to be more or less consistent in sizing so we can deal with the markdown panel
        /// not having completed a layout calculation when we need to set our popup's position
        /// </summary>
        static void ForgetGadgetScaling(GUIBase gadget)
        {
            gadget.Width = new GUIMeasurement(MAX_WINDOW_WIDTH, eGUIMeasurementMode.Pixels);
            // Height 1 with the maximum width gives a fixed starting size until the markdown
            // layout sets the real one.
            gadget.Height = new GUIMeasurement(1, eGUIMeasurementMode.Pixels);
        }


        internal void UpdateOnPanelScroll()
        {
            if (!IsVisible || window == null)
                return;

            // Update the tooltip window's position once the scroll layout update is rendered
            UpdatePosition(window.RelativeContentRect, true);
        }


        /// <summary>
        /// Update the position of the popup window
        /// contentArea = Size of the target gadget
        /// </summary>
        void Window_LayoutUpdate(bool updated, rect contentArea, rect clipArea)
        {
            if (!updated) return;
            UpdatePosition(contentArea);
        }

        void UpdatePosition(rect contentArea, bool _fromScroll = false)
        {
            // A window that has not been laid out yet has no usable size to position from.
            if (contentArea.w <= 1 || contentArea.h <= 1)
                return;

			// Dismiss when the cursor is no longer inside a function call
			if (!TryGetFunctionAt(panel.Cursor, out int line, out int character, out var word, out int parameterIndex))
			{
				// The dismissal is deferred to the next pre-process step instead of closing the
				// popup inside its own layout callback.
				WindowManager.OnPreProcess.DoOnce((_) => { 
					DismissWindow();
					return;
				});
				return;
			}

			displayBelowLine = false;

            // Top left point
            ResolveDisplayPosition(line, character, contentArea.h, out var displayX, out var displayY);

            var panelRect = panel.Window.ScrollPanel.AbsoluteContentRect;

            // Dismiss the window if we have been scrolled out of visible range (with leeway of window height)
            // b/c this callback will wait for the tooltip panel to render before calling so we can get its size info
            // This means we may be a few frames behind
            if ((_fromScroll && displayY + contentArea.h < panelRect.top) || displayY + contentArea.h > panelRect.bottom)
            {
				WindowManager.OnPreProcess.DoOnce((_) => { 
					DismissWindow();
					return;
				});
				return;
            }

            // Some popups are supposed to appear below their line
            if (DisplayPosBottom != null)
                displayY = (float)DisplayPosBottom.ToPixels(panel) - contentArea.h;

            // Show below the line instead
            else if (displayY < 0)
            {
                displayBelowLine = true;
                // displayY was the line top minus the height. Adding the height back plus one line
                // height puts the top just under the line, e.g. line top 10, height 120, line
                // height 20 gives -110 + 140 = 30.
                displayY += panel.LineHeight + contentArea.h;
                panelBottom = displayY + contentArea.h;
            }

            var area = window.AbsoluteContentRect;

            // Move only on a real change, so layout callbacks that land on the same spot do not
            // reposition the window again.
            if (Math.Abs(area.x - displayX) > float.Epsilon
                || Math.Abs(area.y - displayY) > float.Epsilon)
            {
                window.SetPosition(new(displayX, displayY));
            }
        }


		/// <summary>
		/// Gets the absolute position of the function tooltip
		/// </summary>
		void ResolveDisplayPosition(int line, int character, float height, out float displayX, out float displayY)
		{
			var lineref = panel.Document.Lines[line];

			// Negative indices come from lookups that stopped at the start of a line, so clamp
			// them to column 0.
			if (character < 0) character = 0;
			int column = lineref.Visual.CharacterIndexToColumn(character);

			panel.LineColumnToXy(line, column, out float xp, out float yp);
			displayX = panel.Layout.AbsoluteClipRect.x + xp;
			// Subtracting the height puts the window's bottom edge on the line's top, so it sits
			// above the line.
			displayY = panel.Layout.AbsoluteClipRect.y + yp - height;
		}

        public void Destroy()
        {
            if (window != null)
            {
                DismissWindow();
                rootPanel.OnRender.ClearListeners();

                // A null window makes IsVisible false and turns later calls into no-ops.
                window = null;
            }
        }
    }
}
