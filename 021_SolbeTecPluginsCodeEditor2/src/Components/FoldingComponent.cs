/*
 * Draws the fold gutter with a widget for each visible folding region, tracks which region the
 * mouse is over, and toggles regions from a click, a shortcut or a menu entry. OnMouseMove turns
 * the mouse position into a virtual line and stores the region starting there in hoveredRegion.
 * RenderGutter and Render read hoveredRegion to draw highlights, and OnMouseDown flips that
 * region's collapsed state. RenderGutter also writes left, which the next OnMouseMove uses for
 * hit-testing, so hit-testing follows the most recent gutter draw. Collapse changes in the
 * document's folding model dirty the panel layout, and Destroy detaches that handler and disposes
 * the shortcuts.
 */
using Core.CoreOS.Input;
using Graphics;
using SolbeTec;
using SolbeTec.Core.Utils;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Graphics;
using SolbeTec.GUI.Styles;
using SolbeTec.Plugins.CodeEditor2.GUI;
using static SolbeTec.Plugins.CodeEditor2.Model.Folding;
using System;
using System.Collections.Generic;
using Text = Graphics.Text.Text;
using SolbeTec.KeyboardShortcuts;

namespace SolbeTec.Plugins.CodeEditor2.Components
{
    /// <summary>
    /// Code-folding feature component for a <see cref="TextEditorPanel"/>.
    /// Owns:
    ///   - rendering of the fold gutter (the strip containing code-fold widgets);
    ///   - mouse hit-testing on widgets;
    ///   - keyboard shortcuts and context-menu entries for folding commands;
    /// </summary>
    public sealed class FoldingComponent : TextEditorComponent
    {
        public override int Priority => 60 + 1;
        public override int GutterRail => 40;
        
        // Geometry. All sizes are in display units; pixel conversions are via
        // Panel.DPIPixelToScreenConversion. Margin+Width = width handed out to the rail.
        public override float GutterWidthPx => Panel.Dpi.ToPixels(FoldAreaWidthDpiPx + FoldAreaMarginDpiPx);
        /// <summary>
        /// GutterWidthPx is 15 display units (11 for the widget plus 4 of margin) converted by
        /// Panel.Dpi.ToPixels. RenderGutter puts half of the margin to the left of the widget.
        /// </summary>
        private static float FoldAreaMarginDpiPx => 4f;
        private static float FoldAreaWidthDpiPx => 11f;

        // non-state objects
        
        readonly GUIStyle codeFoldPlus = new GUIStyle();
        /// <summary>
        /// Collapsed regions use the plus styles and expanded regions use the minus styles, each
        /// with a hovered variant. RenderGutter picks one per region from IsCollapsed and the hover
        /// match.
        /// </summary>
        readonly GUIStyle codeFoldPlusOver = new GUIStyle();
        readonly GUIStyle codeFoldMinus = new GUIStyle();
        readonly GUIStyle codeFoldMinusOver = new GUIStyle();

        // local states
        
        readonly OrderedShortcutCollection shortcuts;
        /// <summary>
        /// Region whose start row is under the mouse inside the widget column, or null. OnMouseMove
        /// sets it and OnMouseDown refreshes it after a toggle.
        /// </summary>
        VirtualRegion hoveredRegion;
        /// <summary>
        /// Widget left edge relative to the gutter, written on each RenderGutter call and 0 until
        /// the first one. OnMouseMove measures mouse x from it.
        /// </summary>
        float left;

        public FoldingComponent( TextEditorPanel panel) : base(panel)
        {
            codeFoldPlus.StyleName = "text_editor_code_fold_plus";
            codeFoldPlusOver.StyleName = "text_editor_code_fold_plus_over";
            codeFoldMinus.StyleName = "text_editor_code_fold_minus";
            codeFoldMinusOver.StyleName = "text_editor_code_fold_minus_over";
            
            // Order here is the dispatch order in TryExecute.
            hoveredRegion = null;
            // Shortcuts only run while the panel has focus, and each shares its action body with
            // the matching menu entries.
            shortcuts = new OrderedShortcutCollection(
                condition: () => Panel.Focused,
                ("FoldAllRegions", FoldAllRegions ),
                ("UnfoldAllRegions", UnfoldAllRegions),
                ("ToggleFold", ExpandCollapseRegion)
            );

            // Stays registered until Destroy removes the same method, so every collapse change
            // made anywhere in the document re-lays out this panel.
            Document.Folding.OnRegionCollapsedChanged.DoEveryTime(Folding_OnRegionCollapsedChanged);
        }
        
        public override void Destroy()
        {
            // Detaches the handler registered in the constructor before the shortcut collection is
            // disposed.
            Document.Folding.OnRegionCollapsedChanged.Remove(Folding_OnRegionCollapsedChanged);
            shortcuts.Dispose();
        }

        private void Folding_OnRegionCollapsedChanged(Node _node, bool _oldvalue, bool _newvalue)
        {
            // Folding changes which physical lines are visible, so the layout must be recomputed;
            // the node and the old and new values are not needed.
            Panel.DirtyLayout();
        }

        public override bool OnKeyDown(Key key, Scancode scanCode, KeyModifiers modifiers, bool repeat)
        {
            // The key arguments are not passed on; the collection's result is returned as whether
            // the key was handled.
            return shortcuts.TryExecute(out _);
        }

        public override void OnMouseDown(float mousex, float mousey, eMouseButtons buttons)
        {
            // Mouse-down acts on whatever region is currently hovered, if it's a left click
            if( buttons == eMouseButtons.Left && hoveredRegion == null)
                OnMouseMove(mousex, mousey, buttons); // Ensure this is up-to-date before processing our mouse-click.
            // After the toggle the visible region list differs, so the hover is resolved again for
            // the same start row. The result is null if no region with a parent starts there any
            // more.
            if (buttons == eMouseButtons.Left && hoveredRegion != null)
            {
                hoveredRegion.Node.IsCollapsed = !hoveredRegion.Node.IsCollapsed;
                hoveredRegion = ResolveRegionAtVirtLine(hoveredRegion.StartVirtLine);
            }
        }

        public override void OnMouseMove(float mousex, float mousey, eMouseButtons _buttons)
        {
            // With folding off or no nodes, the method returns before changing hoveredRegion.
            if (!Document.AllowCodeFolding || !Folding.HasNodes)
                return;

            // Mouse position relative to the gutter area and the panel's content rect
            rect bounds = Panel.Layout.GetRelativeAreaRect( (int)eStyleElement.Gutter );
            rect space  = Panel.RelativeContentRect;

            // Both the gutter area origin and the content rect origin are subtracted, then the
            // result is floored. For example, mousex 130.7 with bounds.x 20 and space.x 100 gives
            // lx 10.
            int lx = (int)Math.Floor(mousex - bounds.x - space.x);
            int ly = (int)Math.Floor(mousey - bounds.y - space.y);

            // Widget x-extent in display pixels
            float pixelConv = Panel.DPIPixelToScreenConversion;
            float x = lx - left;
            float y = ly;
            float foldingRailWidthPx = (FoldAreaWidthDpiPx + 2f) * pixelConv; // +2 = 1px left + 1px right group dividers
            // At pixelConv 1 the column is 13 pixels wide, so x from 0 to 12 hits and 13 misses,
            // which clears the hover.
            if (x < 0f || x >= foldingRailWidthPx)
            {
                hoveredRegion = null;
                return;
            }

            // 1 virtline per element
            int virtLine = (int)(y / Panel.LineHeight);

            VirtualRegion newHover = ResolveRegionAtVirtLine(virtLine);
            // The layout is dirtied only when the hovered object changes, so moving within the
            // same row causes no extra layout passes.
            if (!ReferenceEquals(hoveredRegion, newHover))
                Panel.DirtyLayout();
            hoveredRegion = newHover;
        }

        public override void OnBuildContextMenu(List<ContextMenuItem> entries)
        {
            if (!Document.Folding.HasNodes)
                return;
            var foldingMenu = new ContextMenuItem("TextEditor_RegionsMenu");
            entries.Add(foldingMenu);
            var foldingSubMenu = new List<ContextMenuItem>(4);
            foldingMenu.SubMenu = foldingSubMenu;
            // These are the same three actions and shortcut names as the shortcut table, so menu
            // and keys run the same bodies.
            foldingSubMenu.Add(new ContextMenuItem("TextEditor_FoldAllRegions", FoldAllRegions, "FoldAllRegions"));
            foldingSubMenu.Add(new ContextMenuItem("TextEditor_UnfoldAllRegions", UnfoldAllRegions, "UnfoldAllRegions"));
            foldingSubMenu.Add(new ContextMenuItem("TextEditor_ToggleFold", ExpandCollapseRegion, "ToggleFold"));
        }

        public override void OnBuildEditMenu(List<ContextMenuItem> entries)
        {
            // Added whether or not the document has folding nodes, unlike OnBuildContextMenu,
            // which returns early when there are none.
            entries.Add(new ContextMenuItem(null, null, null, null, false, 300));
            entries.Add(new ContextMenuItem("TextEditor_RegionsMenu", null, null, null, false, 301)
            {
                SubMenu = new List<ContextMenuItem>()
                {
                    new ContextMenuItem("TextEditor_ToggleFold", ExpandCollapseRegion, "ToggleFold"),
                    new ContextMenuItem("TextEditor_FoldAllRegions", FoldAllRegions, "FoldAllRegions"),
                    new ContextMenuItem("TextEditor_UnfoldAllRegions", UnfoldAllRegions, "UnfoldAllRegions"),
                    new ContextMenuItem(null,null,null),
                    new ContextMenuItem("TextEditor_FoldActiveDocument", ()=>
                    {
                        // The document-level entries delegate to the window, which applies the
                        // collapsed state to the active panel or to all panels.
                        Panel.Window.SetActivePanelCollapsedAs(true);
                    }, "FoldActiveDocument"),
                    new ContextMenuItem("TextEditor_FoldAllDocuments", ()=>
                    {
                        Panel.Window.SetAllPanelsCollapsedAs(true);
                    }, "FoldAllDocuments"),
                    new ContextMenuItem("TextEditor_UnfoldAllDocuments", ()=>
                    {
                        Panel.Window.SetAllPanelsCollapsedAs(false);
                    }, "UnfoldAllDocuments"),
                }
            });
        }
        
        public override void RenderGutter(TimeSpan deltaTime, rect contentArea, TextEditorPanel.GutterRail rail, VirtualPage page)
        {
            // Lines within [TopLine, TopLine + LinesPerPage]
            float pixelConv = Panel.DPIPixelToScreenConversion;
            Dpi dpi = Panel.Dpi;

            // rail.X is added only for the frame call and subtracted again, because the code below
            // adds rail.X itself.
            contentArea.x += rail.X;
            // The gutter frame is drawn even when there is nothing to fold.
            RenderGutterFrame(contentArea, rail, pixelConv);
            contentArea.x -= rail.X;

            // Widgets are skipped when there are no folding nodes, unless the window is in unified
            // view.
            if (!Panel.Window.IsUnifiedView && !Document.Folding.HasNodes)
                return;

            float foldAreaWidth = FoldAreaWidthDpiPx * pixelConv;
            float foldAreaMargin = FoldAreaMarginDpiPx * pixelConv;
            float sz = codeFoldPlus.Height.value * pixelConv;
            float y = contentArea.y;

            // Despite its name, this is an x coordinate: the widget's left edge, half the margin
            // into the rail. With contentArea.x 0, rail.X 40 and pixelConv 1 it is 40 + 2 = 42.
            float yOffset = contentArea.x + rail.X + foldAreaMargin / 2;
            left = yOffset; // remembered for mouse hit-testing
            // Center column of the widget: 42 + floor(11 / 2) = 47 in the example. Hover overlays
            // and end ticks start here.
            float ox = yOffset + MathF.Floor(foldAreaWidth / 2);
            float rightSideDividerWidth = MathF.Max(1f, MathF.Ceiling(1f * pixelConv));
            // Distance from the center column to the widget's right edge, 42 + 11 - 47 = 6 in the
            // example, used as the length of each end tick.
            float href = yOffset + foldAreaWidth - ox;
            float hrefWidth = Panel.GutterWidthPx - yOffset - rightSideDividerWidth;
            IReadOnlyList<VirtualRegion> visibleRegions = Document.Folding.GetVisibleRegions(Panel.TopVisibleLine, Panel.LinesPerPage);
            // With no visible region list, only the frame drawn above remains.
            if( visibleRegions == null )
                return;

            // Quads, frames and text are batched and submitted at the end.
            var preLayerText = new Text.BatchState();

            var frame = new PrimitiveBuilder<VertexFormatXYCUV>(ePrimType.Triangle, 6 * visibleRegions.Count, "FoldingComponent::Frame")
                .SetTexture1(codeFoldMinus.FrameTexture);

            // Sized for three quads per region (hover overlay, widget background and end tick)
            // plus the divider after the last line.
            var colorQuadBuilder = new PrimitiveBuilder<VertexFormatXYC>(ePrimType.Triangle, 6 * 3 * visibleRegions.Count + 6, "FoldingComponent::Quads");

            float lineHeight = Panel.LineHeight;
            
            for (int i = 0; i < visibleRegions.Count; i++)
            {
                var region = visibleRegions[i];
                // Virtual lines skip folded rows, so lines hidden above a collapsed region do not
                // push this row down.
                float ry = y + region.StartVirtLine * lineHeight;
                // Matching is done on Node rather than on the VirtualRegion instance, so a hover
                // resolved from an earlier GetVisibleRegions call still matches.
                bool isRegionHovered = hoveredRegion != null && ReferenceEquals(hoveredRegion.Node, region.Node);

                #region hover overlay
                if (isRegionHovered)
                {
                    // Collapsed regions are single-row: highlight just the region's start row.
                    // Expanded regions highlight startVirtLine through endVirtLine.
                    float ryh = region.Node.IsCollapsed
                        ? lineHeight
                        : (region.Count + 1) * lineHeight;
                    // A region with Count 4 and LineHeight 16 gives an overlay 80 pixels tall,
                    // starting at the widget's center column.
                    Scene.DrawQuad( ox, ry, hrefWidth, ryh, TextEditorPanel.Theme.TmTheme.LineHighlight, colorQuadBuilder );
                }
                #endregion

                // pick the widget state: hovered variant uses the divider colour
                Colour dividerCol = isRegionHovered ? TextEditorPanel.Theme.TmTheme.GutterDivider : TextEditorPanel.Theme.TmTheme.Background;
                
                // Centers the widget in its row and truncates to whole pixels. For example,
                // LineHeight 16 and sz 11 give ry + 2.5, which the cast truncates.
                int iy = (int)(ry + ((lineHeight - sz) / 2));

                GUIStyle style;
                if (region.Node.IsCollapsed)
                {
                    style = isRegionHovered ? codeFoldPlusOver : codeFoldPlus;
                }
                else
                {
                    style = isRegionHovered ? codeFoldMinusOver : codeFoldMinus;

                    // Only expanded widgets get a filled background under the frame, coloured by
                    // hover state.
                    Scene.DrawQuad(yOffset, iy, foldAreaWidth, sz, dividerCol, colorQuadBuilder);
                }

                style.Frame.RenderFrame(yOffset, iy, foldAreaWidth, sz, Colour.White, pixelConv, null, frame);

                // ry now points at the region's last row, and the tick sits on that row's bottom
                // edge so each region ends with a short horizontal mark.
                ry = y + region.EndVirtLine * Panel.LineHeight;
                Scene.DrawQuad(ox, ry + Panel.LineHeight - rightSideDividerWidth, href, rightSideDividerWidth, TextEditorPanel.Theme.TmTheme.GutterDivider, colorQuadBuilder);
                
                // render placeholder after the text of a folded region's first line
                if (region.Node.IsCollapsed)
                {
                    // Placeholder x is past the gutter, past the rendered width of the region's
                    // first physical line, and then an 8-unit gap.
                    float prevLineEnd = Panel.GutterWidthPx + Document.Lines[region.StartPhysLine].Visual.Width + MathF.Ceiling(8*pixelConv);

                    float poy = ry + MathF.Ceiling(1*pixelConv);
                    float sah = (lineHeight - MathF.Ceiling(2 * pixelConv));
                    // The placeholder is three space widths wide, outlined by a one-pixel box
                    // drawn over a background fill.
                    int placeholderWidth = Panel.SpaceWidth * 3;
                    Scene.DrawQuad(prevLineEnd, poy, placeholderWidth, sah, TextEditorPanel.Theme.TmTheme.Background, colorQuadBuilder );
                    Scene.DrawBox (prevLineEnd, poy, placeholderWidth, sah, TextEditorPanel.Theme.TmTheme.GutterDivider, colorQuadBuilder,1);
                    // The dots are inset 4 units from the box's left and raised 8 units, at size
                    // 14, into the text batch that is ended after the quads and frames.
                    Text.Draw((int)prevLineEnd + (int)MathF.Ceiling(4*pixelConv), (int)poy - (int)MathF.Ceiling(8*pixelConv),
                        "...", global::Graphics.Text.HbFontManager.DefaultFace, 14, dpi, TextEditorPanel.Theme.TmTheme.GutterDivider, null, false, preLayerText);
                }
            }

            // divider below the last line of the document
            float endY = y + Document.Lines.Count * Panel.LineHeight;
            // Document end is measured as Document.Lines.Count rows from the top of the content
            // area, with the same tick shape as the region ends.
            Scene.DrawQuad(ox, endY - rightSideDividerWidth, href, rightSideDividerWidth,TextEditorPanel.Theme.TmTheme.GutterDivider, colorQuadBuilder);

            // Nothing in the three batches is submitted until these End calls run.
            colorQuadBuilder.End(true);
            frame.End(true);
            preLayerText.End();
        }
        
        // Outer container of the fold gutter: background fill plus a divider on its left edge.
        public static void RenderGutterFrame(rect contentArea, TextEditorPanel.GutterRail rail, float dpiPixelToScreenConversion)
        {
            float foldAreaWidth = FoldAreaWidthDpiPx * dpiPixelToScreenConversion;
            float foldAreaMargin = FoldAreaMarginDpiPx * dpiPixelToScreenConversion;
            // The divider is at least one pixel and rounds up when scaled, for example 2 pixels at
            // pixelConv 1.5.
            float rightSideDividerWidth = MathF.Max(1f, MathF.Ceiling(1f * dpiPixelToScreenConversion));

            float gutterWidth = TextEditorPanel.GutterSpacingDpiPx * dpiPixelToScreenConversion;
            float gutterSpace = (foldAreaWidth/2 + foldAreaMargin + gutterWidth) * TextEditorPanel.ZoomFactor; // Full width of divider filling
            float gutterFieldWidth = gutterSpace + rightSideDividerWidth;
            // Same center-column formula as RenderGutter, so the background and left divider begin
            // exactly where the region ticks start.
            float ox = contentArea.x + foldAreaMargin/2 + MathF.Floor(foldAreaWidth/2); // fold region symbols/filler
            
            // background
            Scene.DrawQuad(ox, contentArea.y, gutterFieldWidth, contentArea.h, TextEditorPanel.Theme.TmTheme.Background, null );
            
            // divider of fold area
            Scene.DrawQuad(ox, contentArea.y, rightSideDividerWidth, contentArea.h, TextEditorPanel.Theme.TmTheme.GutterDivider, null);
        }
        
        // Highlights the hovered region across the text area.
        public override void Render(TimeSpan deltaTime, rect contentArea, VirtualPage page)
        {
            // Nothing is drawn in the text area unless the mouse is over a widget.
            if (hoveredRegion == null)
                return;
            
            float lineHeight = Panel.LineHeight;
            // Uses the same virtual-row span as the gutter overlay, but stretched across the full
            // content width.
            float ry = contentArea.y + hoveredRegion.StartVirtLine * lineHeight;
            float ryh = hoveredRegion.Node.IsCollapsed ? lineHeight : (hoveredRegion.Count + 1) * lineHeight;
            
            Scene.DrawQuad( contentArea.x, ry, contentArea.w, ryh, TextEditorPanel.Theme.TmTheme.LineHighlight, null );
        }
        
        // =============================================================
        // Action bodies (called by the shortcut table and by the menu).
        // =============================================================
        
        private void FoldAllRegions()   => Document.Folding.CollapseAllTo(collapsed: true);
        /// <summary>
        /// Both bulk actions leave the choice of which nodes are set to the folding model.
        /// </summary>
        private void UnfoldAllRegions() => Document.Folding.CollapseAllTo(collapsed: false);
        
        private void ExpandCollapseRegion()
        {
            // "Toggle" acts on the cursor's line, independent of the hover state.
            Node region = Document.Folding.GetRegionAtLine(Cursor.Line, includeCursorLine: false);
            // A null result means the cursor's line is in no region, and a node without a parent
            // is never toggled.
            if (region != null && region.Parent != null)
                region.IsCollapsed = !region.IsCollapsed;
        }

        private VirtualRegion ResolveRegionAtVirtLine(int virtLine)
        {
            // The visible list is requested again on each call, and the first region starting on
            // the row that has a parent is returned.
            IReadOnlyList<VirtualRegion> visibleRegions = Document.Folding.GetVisibleRegions(Panel.TopVisibleLine, Panel.LinesPerPage);
            for (int i = 0; i < visibleRegions.Count; i++)
            {
                var v = visibleRegions[i];
                if (v.StartVirtLine == virtLine && v.Node.Parent != null)
                    return v;
            }
            return null;
        }
    }
}
