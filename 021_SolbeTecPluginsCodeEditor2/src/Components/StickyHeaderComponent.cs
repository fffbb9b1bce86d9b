/*
 * Keeps a strip of pinned lines at the top of the editor: the start lines of the fold regions
 * enclosing the top of the view, plus an optional document title line. Each scroll event rebuilds
 * affixedLines, and RenderGutter and Render then draw from that list every frame. Both draw
 * methods return early when the list is empty or the scroll panel's content top is not below the
 * panel's own top. Height is written only by RenderGutter, so it holds the strip height from the
 * last gutter draw.
 */
using System;
using System.Collections.Generic;
using Graphics;
using Graphics.Text;
using static Graphics.Text.Text;
using SolbeTec.Core.Utils;
using SolbeTec.Graphics;
using SolbeTec.GUI;
using SolbeTec.Plugins.CodeEditor2.GUI;
using static SolbeTec.Plugins.CodeEditor2.Model.Folding;
using SolbeTec.Resources;

namespace SolbeTec.Plugins.CodeEditor2.Components;

public sealed class StickyHeaderComponent : TextEditorComponent
{
    readonly IconTTF fontIcon;
    readonly Buffer.TextBufferLine headerLine;
    readonly List<Buffer.TextBufferLine> affixedLines;
    readonly BatchState textBatch;

    public override int Priority => int.MaxValue;
    public override int GutterRail => 40;
    public override float GutterWidthPx => 0f;

    public float Height { get; private set; }

    public StickyHeaderComponent(TextEditorPanel panel)
        : base(panel)
    {
        textBatch = new BatchState();
        affixedLines = [];

        DocumentLink documentLink = this.Document.Link;
        string documentDescription = Language.GetString(documentLink.Name, documentLink.NameArguments);
        headerLine = new Buffer.TextBufferLine(documentDescription, Panel);

        if (documentLink.IconPath is not null)
            fontIcon = IconTTF.FromString(documentLink.IconPath);

        Panel.Window.ScrollPanel.OnScroll.DoEveryTime(Panel_OnScroll);
    }

    private void Panel_OnScroll(eGUIDirection scrollDirection, float scrollValue)
    {
        Buffer.TextBuffer buffer = this.Document.Lines;

        // ToPhysicalLine gives -1 when the current page cannot map the top visible line, so the
        // line is then resolved through a virtual page built by Folding.
        int firstVisibleLine = Panel.Page.ToPhysicalLine(Panel.TopVisibleLine);

        if (firstVisibleLine == -1)
        {
            VirtualPage virtualPage = Folding.ResolveVirtualPage(Panel.TopVisibleLine, Panel.LinesPerPage);
            firstVisibleLine = virtualPage.ToPhysicalLine(Panel.TopVisibleLine);
        }

        // The pinned strip covers the first lines, so the line tested is past the padding; for
        // example, firstVisibleLine 10 with PrecedingPadLines 2 gives 13.
        int topLineInView = firstVisibleLine + TextEditorPanel.Options.PrecedingPadLines + 1;

        affixedLines.Clear();

        if (TextEditorPanel.Options.StickyHeaderForStatements)
        {
            // Starts at the innermost region containing the line and walks outward through Parent,
            // so the list holds inner regions before outer ones.
            for (Node region = this.Folding.GetRegionAtLine(topLineInView + affixedLines.Count); region is not null; region = region.Parent)
            {
                if (region.StartLine > 0 && (region.EndLine - 1) > topLineInView)
                {
                    Buffer.TextBufferLine text = this.Document.Lines[region.StartLine];
                    affixedLines.Add(text);
                }
            }
        }

        if (TextEditorPanel.Options.StickyHeaderForDocuments)
        {
            if (topLineInView > 0 && topLineInView < buffer.Count)
            {
                if (Panel.Window.IsUnifiedView)
                    affixedLines.Add(headerLine);
            }
        }
    }


    public override void RenderGutter(TimeSpan deltaTime, rect contentArea, TextEditorPanel.GutterRail rail, VirtualPage page)
    {
        if (affixedLines.Count <= 0)
            return;

        // Offset of the scroll panel's content from this panel's content; zero or less means the
        // strip has no room and nothing is drawn.
        float lineTop = Panel.Window.ScrollPanel.AbsoluteContentRect.y - Panel.AbsoluteContentRect.y;

        if (lineTop <= 0f)
            return;

        float dpi = Panel.DPIPixelToScreenConversion;

        float gutterX = contentArea.x + rail.X + 7 * dpi;

        // One line height per pinned line plus a 4-pixel margin; 3 lines at height 20 with dpi 1.5
        // give 60 + 6 = 66.
        float bgHeight = affixedLines.Count * Panel.LineHeight + 4 * dpi;
        
        // Keeps the bottom border at least one pixel thick at any DPI.
        float borderSize = Math.Max(1f, (float)Math.Ceiling(1f * dpi));

        Height = bgHeight;

        Scene.DrawQuad(0, lineTop, gutterX, bgHeight, TextEditorPanel.Theme.TmTheme.GutterBackground, null);
        Scene.DrawQuad(gutterX, lineTop, 8 * dpi, bgHeight, TextEditorPanel.Theme.TmTheme.Background, null);

        Scene.DrawQuad(gutterX, lineTop, (float)Math.Ceiling(1f * dpi), bgHeight, TextEditorPanel.Theme.TmTheme.GutterDivider, null);

        if (Panel.Focused)
            Scene.DrawQuad(0, lineTop + 2 * dpi, gutterX, bgHeight - 2 * dpi, new Colour(255, 255, 255, 6), null);

        Colour borderColour = new Colour(TextEditorPanel.Theme.TmTheme.GutterDivider);
        // Halving the red, green and blue channels darkens the divider colour for the border while
        // leaving alpha as it was.
        borderColour.redf /= 2f;
        borderColour.greenf /= 2f;
        borderColour.bluef /= 2f;

        Scene.DrawQuad(gutterX + 1 * dpi, lineTop + bgHeight, contentArea.w, borderSize, borderColour, null);

        if (Panel.GetGutterRail(TextEditorPanel.GutterRailId.GutterDivider) is TextEditorPanel.GutterRail toggleableRail)
            Scene.DrawQuad(Panel.HorizontalScrollValue + toggleableRail.X, lineTop, toggleableRail.WidthPx, bgHeight, TextEditorPanel.Theme.TmTheme.GutterToggleableRail, null);
    }

    public override void Render(TimeSpan deltaTime, rect contentArea, VirtualPage page)
    {
        if (affixedLines.Count <= 0)
            return;

        float textLeft = contentArea.x + Panel.HorizontalScrollValue;
        float lineTop = Panel.Window.ScrollPanel.AbsoluteContentRect.y - Panel.AbsoluteContentRect.y;

        if (lineTop <= 0f)
            return;

        Scene.DrawQuad((int)textLeft - 1, lineTop, contentArea.w, affixedLines.Count * Panel.LineHeight + 4 * Panel.DPIPixelToScreenConversion, TextEditorPanel.Theme.TmTheme.Background, null);

        textBatch.Reset();

        // Walking backwards draws the last-added entry at the top, so the title line sits above
        // the outermost region and the innermost region ends up lowest.
        for (int c = affixedLines.Count - 1; c >= 0; c--)
        {
            Buffer.TextBufferLine line = affixedLines[c];

            // The last entry is drawn as plain bold text in the document divider colour when it
            // has no tokens, with the icon first if one was loaded; every other line uses its own
            // visual rendering.
            if (c == (affixedLines.Count - 1) && line.FullTokens is null)
            {
                int x = (int)textLeft;

                TextEditorPanel.Theme.MatchRule(null, out _, out _, out HbFontFace resolvedFace, out _);

                HbFontFace f = HbFontManager.GetFont(resolvedFace.FaceInfo.FullName, SharpFont.StyleFlags.Bold) ?? HbFontManager.DefaultFace;
                int fsz = TextEditorPanel.Theme.Font.Size;

                Colour colour = TextEditorPanel.Theme.TmTheme.GutterDocumentDivider;

                if (fontIcon is not null)
                {
                    HbFontFace if_ = HbFontManager.GetFont(fontIcon.FontName, SharpFont.StyleFlags.None);
                    // The glyph is lowered by a sixth of the line height, and x then moves past
                    // its drawn width plus 8 pixels before the title text.
                    x += (int)Text.Draw(x, (int)(lineTop + Panel.LineHeight / 6f) + 1, ((char)fontIcon.Glyph).ToString(), if_, fsz, Panel.Dpi, colour, null, false, textBatch);
                    x += 8;
                }

                Text.Draw(x, (int)lineTop, line.Text, f, fsz, Panel.Dpi, colour, null, false, textBatch);
            }
            else
            {
                line.Visual.Render(textLeft, lineTop, textBatch);
            }

            lineTop += Panel.LineHeight;
        }

        // Closes the batch opened by Reset above, after all pinned lines have been queued into it.
        textBatch.End();
    }
}
