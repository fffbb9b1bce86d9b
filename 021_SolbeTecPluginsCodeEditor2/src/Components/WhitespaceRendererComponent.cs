/*
 * Draws faint whitespace markers under the text of each visible line: a centred dot for each
 * space, a bar reaching to the next tab stop for each tab, and vertical guides at indentation
 * stops in leading whitespace. Lines come from the page's frames, each mapping a run of physical
 * lines to virtual rows. All quads go into one triangle-list builder that is flushed once at the
 * end. The colour is the theme's gutter divider dimmed to 42%, and a divider value of 0 turns both
 * features off.
 */
using SolbeTec.Plugins.CodeEditor2.TextMate;
using Graphics;
using SolbeTec.Core.Utils;
using SolbeTec.Plugins.CodeEditor2.GUI;
using SolbeTec.Graphics;
using SolbeTec.Plugins.CodeEditor2.Buffer;
using static SolbeTec.Plugins.CodeEditor2.Model.Folding;
using Colour = SolbeTec.Core.Utils.Colour;

namespace SolbeTec.Plugins.CodeEditor2.Components;

public sealed class WhitespaceRendererComponent : TextEditorComponent
{
    public override int Priority => -100;

    public WhitespaceRendererComponent(TextEditorPanel panel) : base(panel)
    {
    }

    public override void Render(TimeSpan deltaTime, rect contentArea, VirtualPage page)
    {
        var theme = TextEditorPanel.Theme;
        var options = TextEditorPanel.Options;
        var divideColour = theme.TmTheme.GutterDivider;
        var shouldRenderIndentGuide = options.ShowIndentGuide && divideColour.Value != 0;
        var shouldRenderWhitespace = options.ShowWhitespace && divideColour.Value != 0;

        if (!(shouldRenderIndentGuide || shouldRenderWhitespace))
        {
            return;
        }
        
        var leftAnchor = contentArea.x;
        var topAnchor = contentArea.y;
        
        var builder = new PrimitiveBuilder<VertexFormatXYC>(ePrimType.TRIANGLELIST, 6, "WhitespaceRendererComponent::Tabs");
        // Works on a new Colour built from the theme's value, so the dimming applies only to this
        // drawing.
        divideColour = new Colour(divideColour);
        divideColour.redf *= 0.42f;
        divideColour.greenf *= 0.42f;
        divideColour.bluef *= 0.42f;

        theme.MatchRule(null, out _, out _, out var typeface, out _);
        // The space glyph's width is the cell for one column; a tab spans tabSize cells.
        var spaceDotCenterToCenter = typeface.GetGlyphWidth(' ', theme.Font.Size, Panel.Dpi);
        var tabSize = global::Graphics.Text.HbFontManager.TabSize;
        var tabWidth = spaceDotCenterToCenter * tabSize;

        var textBuffer = Document.Lines;
        var lineHeight = Panel.LineHeight;

        // Render whitespace
        if (shouldRenderWhitespace)
        {
            for (var v = 0; v < page.Count; v++)
            {
                var frame = page[v];
                var virtualY = topAnchor + frame.StartVirtLine * lineHeight;
                for (var i = frame.StartPhysLine; i < frame.EndPhysLine && i < textBuffer.Count; i++)
                {
                    TextBufferLine line = textBuffer[i];
                    var totalWidth = 0;
                    for (var j = 0; j < line.Length; j++)
                    {
                        var ch = line.Text[j];
                        switch (ch)
                        {
                            case ' ':
                            {
                                // Dot is a quarter of the space width rounded up, centred in its
                                // cell. Example: an 8-pixel space gives a 2-pixel dot with a
                                // 3-pixel left inset.
                                var dotSize = (float) Math.Ceiling(spaceDotCenterToCenter * 0.25f);
                                var xMargin = spaceDotCenterToCenter / 2f - dotSize / 2;
                                var yMargin = lineHeight / 2f - dotSize / 2;
                                Scene.DrawQuad(leftAnchor + line.Visual.GetXOffsetFromColumn(j) + xMargin, virtualY + yMargin, dotSize, dotSize, divideColour, builder);
                                totalWidth += 1;
                                break;
                            }
                            case '\t':
                            {
                                var dotSize = (float) Math.Ceiling(spaceDotCenterToCenter * 0.25f);
                                var xMargin = spaceDotCenterToCenter / (3F / 2) - dotSize;
                                var yMargin = lineHeight / 2f - dotSize / 2;

                                // totalWidth counts columns with tabs expanded, so the bar reaches
                                // only to the next tab stop. Example: tabSize 4 and totalWidth 1
                                // give a bar three quarters of tabWidth long, and totalWidth
                                // becomes 4.
                                var tabWidthPx = (float) (tabSize - totalWidth % tabSize) / tabSize * tabWidth;
                                if (tabWidthPx == 0)
                                {
                                    tabWidthPx = tabWidth;
                                }
                                Scene.DrawQuad(leftAnchor + line.Visual.GetXOffsetFromColumn(j) + xMargin, virtualY + yMargin, tabWidthPx - xMargin * 2, dotSize, divideColour, builder);
                                totalWidth += tabSize - totalWidth % tabSize;
                                break;
                            }
                            default:
                                totalWidth += 1;
                                break;
                        }
                    }
                    virtualY += lineHeight;
                }
            }
        }

        // Render indentation
        if (shouldRenderIndentGuide)
        {
            // Only leading whitespace is scanned. Tabs count as the font manager's tab size, while
            // guides use options.TabSize: with TabSize 4, four spaces give (4 − 1) / 4 = 0 and a
            // guide at the left edge, and eight give 7 / 4 = 1 and a guide one tabWidth in.
            for (var v = 0; v < page.Count; v++)
            {
                var frame = page[v];
                var virtualY = topAnchor + frame.StartVirtLine * lineHeight;
                for (var i = frame.StartPhysLine; i < frame.EndPhysLine && i < textBuffer.Count; i++)
                {
                    TextBufferLine line = textBuffer[i];
                    var totalLength = 0;
                    for (var j = 0; j < line.Length; j++)
                    {
                        var ch = line.Text[j];
                        if (!char.IsWhiteSpace(ch))
                        {
                            break;
                        }
                        totalLength += (ch == '\t' ? tabSize : 1);
                        if (totalLength % options.TabSize == 0)
                        {
                            Scene.DrawQuad(leftAnchor + (totalLength - 1) / options.TabSize * tabWidth, virtualY, 1, lineHeight, divideColour, builder);
                        }
                    }
                    virtualY += lineHeight;
                }
            }
        }
        
        builder.End(true);
    }
}
