/*
 * Shows the resolved detail text of the selected completion item as markdown, in a popup placed
 * beside the code-completion list. The constructor builds the popup from a layout and puts a
 * markdown panel inside its root stack panel. UpdateCodeCompletion resolves the item through the
 * document's language client, then on the next post-input pass fills the panel and shows the popup
 * at the completion window's right edge. After each layout, Window_LayoutUpdate moves the popup to
 * the left of the completion window when the right side would run off screen and the left side has
 * room. DismissWindow and Destroy re-run themselves from the pre-process hook when called off the
 * main thread.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;
using SolbeTec.GUI.Styles;
using SolbeTec.Core.Utils;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace SolbeTec.Plugins.CodeEditor2.GUI
{
    public sealed class CodeCompletionTooltip
    {
        /// <summary>
        /// Width in DPI-independent units, used for the root panel width, the markdown panel's
        /// resize width and the DPI1 width set by ForgetGadgetScaling.
        /// </summary>
        const int MAX_WINDOW_WIDTH = 800;

        /// <summary>
        /// Set to null by Destroy and left null if the layout lookup fails; DisplayWindow and
        /// DismissWindow return early when it is null.
        /// </summary>
        private PopupWindow window;
        private readonly StackPanel rootPanel;

        private readonly MarkdownPanel markdownPanel;

        /// <summary>
        /// True while the popup is shown; DismissWindow does nothing and returns false unless it is
        /// set.
        /// </summary>
        private bool windowIsActive;
        /// <summary>
        /// Last resolved item; UpdateCodeCompletion compares labels against it to skip resolving
        /// the same item again. Cleared on dismissal, so reselecting an item after a dismiss
        /// resolves it again.
        /// </summary>
        private OmniSharp.Extensions.LanguageServer.Protocol.Models.CompletionItem activeItem;
        private readonly CodeCompletionWindow ccWindow;
        private readonly TextEditorPanel panel;
        /// <summary>
        /// Stops off-thread callers from scheduling more than one deferred Destroy.
        /// </summary>
        private bool isDestroying;


        public CodeCompletionTooltip(CodeCompletionWindow ccWindow, TextEditorPanel panel)
        {
            this.ccWindow = ccWindow ?? throw new ArgumentNullException(nameof(ccWindow));
            this.panel = panel ?? throw new ArgumentNullException(nameof(panel));

            // create window
            if (LayoutManager.RetrieveLayout(LayoutManager.RetrieveLayoutID("Feather_Tooltip")) is not { } xml)
            {
                // On a missing layout the constructor stops here, so window, rootPanel and
                // markdownPanel all stay null.
                NorraVio.Assert(false, "Failed to retrieve Feather tooltip layout");
                return;
            }

            window = new()
            {
                StyleName = "feather_tooltip",
                Tag = nameof(CodeCompletionTooltip),
                DisableCloseAnimation = true,
                ClampToView = false,
            };

            window.AddLayout(xml, null);
            window.LayoutCreated();

            rootPanel = window.FindGadget<StackPanel>("root_panel")!;
            rootPanel.Width = GUIMeasurement.DpiPixels(MAX_WINDOW_WIDTH);
            // Renders the root panel's content on every render event; Destroy removes this
            // listener.
            rootPanel.OnRender.DoEveryTime(rootPanel.RenderContent);

            // Paragraph padding is zeroed and code box creation is disabled; every element uses a
            // tooltip-specific style name.
            markdownPanel = new()
            {
                StyleName = "feather_intelli_panel",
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
                    H2HRStyle = "tooltip_markdown_h2hr",
                },
                Left = GUIMeasurement.NativePixels(0f),
                Top = GUIMeasurement.NativePixels(0f),
                ResizeWidth = MAX_WINDOW_WIDTH,
            };

            rootPanel.AddChildGadget(markdownPanel);
        }


        public async Task UpdateCodeCompletion(CompletionItem item, PopupWindow ccwin, float ypos)
        {
            // A disabled request or a null item clears the active item, so the next valid item is
            // always resolved anew.
            if (panel.RequestDisabled || item is null)
            {
                activeItem = null;
                DismissWindow();
                return;
            }
            else if (activeItem?.Label == item.Label)
                return;

            var client = panel.Document?.Client;
            if (client == null)
            {
                DismissWindow();
                return;
            }

            // The item is resolved before display. A null Detail dismisses the popup, and so does
            // a null resolved item.
            this.activeItem = await client.ResolveCompletionItem(item);
            if (activeItem?.Detail == null)
            {
                DismissWindow();
                return;
            }

            // Display is deferred to the next post-input pass, which re-checks the state. The
            // completion window may have closed during the await, or the detail may be empty, and
            // either case dismisses instead of showing.
            WindowManager.OnPostInput.DoOnce(() =>
            {
                if (string.IsNullOrEmpty(activeItem?.Detail) || !ccWindow.IsVisible)
                {
                    DismissWindow();
                    return;
                }
                markdownPanel.MarkdownContent = activeItem.Detail;
                DisplayWindow(ccwin, ypos);
            });
        }


        public void SetPosition(float x, float y)
        {
            // Position changes are ignored while the popup is closed.
            if (!window.Closed)
                window.SetPosition(new (x, y));
        }

        private void DisplayWindow(PopupWindow ccwin, float ypos)
        {
            if (window == null)
                return;

            var crAbs = ccwin.AbsoluteContentRect;
            // Anchors the popup at the completion window's right edge, ypos below its top; for
            // example, a content rect with right 400 and top 100 and a ypos of 20 gives (400,
            // 120).
            window.ActivateAt(new(crAbs.right, crAbs.top + ypos));
            // DPI scaling is fixed after activation, so the popup keeps its size if DPI changes
            // while it is shown.
            ForgetGadgetScaling(window);
            windowIsActive = true;
            // The handler is removed before it is added, so repeated displays leave one
            // subscription, not several.
            window.OnLayoutUpdate.Remove(Window_LayoutUpdate);
            window.OnLayoutUpdate.DoEveryTime(Window_LayoutUpdate);
        }


        /// <summary>
        /// Forgets the current DPI scaling by using DPI set to 1 for that gadget
        /// This keeps its current scaling constant even if DPI changes
        /// </summary>
        private static void ForgetGadgetScaling(GUIBase gadget)
        {
            gadget.Width = new GUIMeasurement(MAX_WINDOW_WIDTH, eGUIMeasurementMode.DPI1);
            gadget.Height = new GUIMeasurement(1, eGUIMeasurementMode.DPI1);
        }


        /// <summary>
        /// Returns true when it dismissed the popup or scheduled a dismissal, and false when there
        /// is no window or it is not shown.
        /// </summary>
        public bool DismissWindow()
        {
            if (window == null || !windowIsActive)
                return false;

            if (IDE.IsMainThread)
            {
                window.OnLayoutUpdate.Remove(Window_LayoutUpdate);
                window.DeactivatePopup();
                windowIsActive = false;
                activeItem = null;
            }
            else
            {
                // HACK: This is a bit messy but if we're being called from a thread other than the main loop,
                // schedule a dismiss for the next pre-process
                WindowManager.OnPreProcess.DoOnce(_ => DismissWindow());
            }
            return true;
        }


        /// <summary>
        /// Runs after each layout of the popup and works out its horizontal position from the
        /// completion window's absolute rect.
        /// </summary>
        private void Window_LayoutUpdate(bool _updated, SolbeTec.Core.Utils.rect _contentArea, SolbeTec.Core.Utils.rect _clipArea)
        {
            if (!_updated)
                return;
            // Skips layouts where the content area is 1 pixel or less in either dimension.
            if (_contentArea.w <= 1f || _contentArea.h <= 1f)
                return;
            var prevWindow = ccWindow?.window?.AbsoluteContentRect;
            if (prevWindow != null)
            {
                float nextX = prevWindow.right;
                // Flips to the left only when the right side overflows and the left side fits. For
                // example, a completion window spanning 500–700, a tooltip 300 wide and a screen
                // 800 wide give 700+300 ≥ 800 and 500−300 = 200 ≥ 0, so nextX becomes 200. With a
                // window spanning 300–500 and a tooltip 400 wide, 300−400 < 0, so the tooltip
                // stays at 500.
                if (((nextX + _contentArea.w) >= WindowManager.Width) &&
                    ((prevWindow.left - _contentArea.w) >= 0))
                    nextX = (prevWindow.left - _contentArea.w);

                if (nextX != _contentArea.left)
                {
                    window.Left = new GUIMeasurement(nextX, eGUIMeasurementMode.DPI1);
                    // Shifts the already-laid-out areas by the move distance, here 200−700 = −500,
                    // so their positions match the new Left without a fresh layout.
                    float olddeltax = nextX - _contentArea.left;
                    window.Layout.AdjustAreaPositions(olddeltax, 0);
                }
            }
        }


        public void Destroy()
        {
            // Off the main thread, Destroy schedules itself once for the next pre-process and
            // returns; the main-thread run then tears the window down.
            if (!IDE.IsMainThread)
            {
                if (isDestroying)
                    return;
                isDestroying = true;
                WindowManager.OnPreProcess.DoOnce(_ => Destroy());
                return;
            }

            if (window != null)
            {
                window.Tag = "CodeCompletionTooltip_Destroy";
                DismissWindow();
                rootPanel.OnRender.ClearListeners();
                // With window null, later DisplayWindow, DismissWindow and Destroy calls do
                // nothing.
                window = null;
            }
        }
    }
}
