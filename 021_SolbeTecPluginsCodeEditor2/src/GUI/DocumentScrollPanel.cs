using System;
using Graphics.Text;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Plugins.CodeEditor2.TextMate;

namespace SolbeTec.Plugins.CodeEditor2.GUI;

/// <summary>
/// Scroll panel for the document view whose scroll area is padded for scrollbars, the map view and
/// optional overscroll.
/// </summary>
public sealed class DocumentScrollPanel : ScrollPanel
{
    private float    prevRightAdjust;
    private float    prevBottomAdjust;
    private rect     prevChildAreaRect;
    private rect     totalScrollAreaRect;

    private readonly DocumentWindow window;

    /// <summary>
    /// Cached while the child area keeps its size; a scrollbar adjustment change clears the cache
    /// via prevChildAreaRect.
    /// </summary>
    public override rect TotalScrollAreaRect
    {
        get
        {
            rect internalChildRect = m_layout.ChildAreaRect;

            // Just because the window itself is the same size, doesn't mean the child rect is the same size, because the size of this panel may have been changed without this own window having changed height or width.
            if (prevChildAreaRect == null ||
                Math.Abs(prevChildAreaRect.w - internalChildRect.w) > float.Epsilon ||
                Math.Abs(prevChildAreaRect.h - internalChildRect.h) > float.Epsilon)
            {
                totalScrollAreaRect = new rect(internalChildRect);

                // Work out how to always allow space for a single row, so the scrollbar is always useable someone has scrolled to the bottom.
                TextEditorPanel.Theme.MatchRule(null, out _, out _, out HbFontFace font, out FontStyle _);
                // Row height comes from the default theme font at the desktop DPI, so it follows
                // theme and DPI changes only when the cache rebuilds.
                int rowHeight = font.GetLineHeight(TextEditorPanel.Theme.Font.Size, DesktopDPI);

                // Overscroll adds a page less one row, so the last line can scroll up to the top
                // of the view.
                if (TextEditorPanel.Options.AllowOverscroll) totalScrollAreaRect.h += VerticalPageSize - rowHeight;
                totalScrollAreaRect.w += ScrollBarRightAdjustment;
                totalScrollAreaRect.w += -14f * DPIPixelToScreenConversion; // Make space for the right-hand side map-view scroll panel
                totalScrollAreaRect.h += ScrollBarBottomAdjustment;
                // One extra row always fits below the text, even without overscroll.
                totalScrollAreaRect.h += rowHeight;

                prevChildAreaRect = new rect(internalChildRect);
            }

            return totalScrollAreaRect;
        }
    }

    public DocumentScrollPanel(DocumentWindow window)
    {
        this.window = window ?? throw new ArgumentNullException(nameof(window));
        ScrollPanelFlags = eScrollPanelFlags.VScrollbar | eScrollPanelFlags.Clipped | eScrollPanelFlags.HScrollbar;
        OverridesFlowKey = true;
        AcceptsFlow      = true;

        OnKeyDown.DoEveryTime(window.DocumentWindow_OnKeyDown);
        OnAdjustedForScrollBars.DoEveryTime(DocumentScrollPanel_OnAdjustedForScrollBars);
    }

    protected override ScrollBar NewHorizontalScrollBar()
    {
        return new TextEditorPanelHorizontalScrollBar(window);
    }

    protected override ScrollBar NewVerticalScrollBar()
    {
        return new TextEditorPanelVerticalScrollBar(window, this);
    }

    private void DocumentScrollPanel_OnAdjustedForScrollBars(float left, float top, float right, float bottom)
    {
        if (Math.Abs(right - prevRightAdjust) < float.Epsilon &&
            Math.Abs(bottom - prevBottomAdjust) < float.Epsilon) return;

        // Nulling the cached rect forces the next TotalScrollAreaRect read to recompute with the
        // new adjustments.
        prevChildAreaRect = null;

        prevRightAdjust  = right;
        prevBottomAdjust = bottom;
    }
}
