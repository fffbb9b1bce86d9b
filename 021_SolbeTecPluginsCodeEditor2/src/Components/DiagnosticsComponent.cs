/*
 * Draws wavy underlines beneath the language diagnostics stored for this document's resource, and
 * shifts their line ranges as text is edited. The first instance builds a static
 * severity-to-colour table that later instances share, and each instance subscribes to document
 * changes, which Destroy undoes. On each change the handler works out a signed line delta and
 * passes it with the start line to every diagnostic. Render clips each non-suggestion diagnostic
 * to the visible lines, maps each line to a row on the virtual page, and emits a zig-zag line
 * strip in the severity colour.
 */
namespace SolbeTec.Plugins.CodeEditor2.Components
{
    using System;
    using System.Collections.Generic;

    using Graphics;
    using SolbeTec.Plugins.CodeEditor2.Buffer;
    using SolbeTec.Plugins.CodeEditor2.GUI;
    using SolbeTec.Plugins.CodeEditor2.Model;
    using static SolbeTec.Plugins.CodeEditor2.Model.Folding;

    using Colour = Core.Utils.Colour;
    using rect = Core.Utils.rect;

    /// <summary>
    /// Component to handle different language information.
    /// </summary>
    public sealed class DiagnosticsComponent
        : TextEditorComponent
    {
        // Severity colors.
        private static Dictionary<DocumentDiagnosticSeverity, Colour> colors;

        /// <summary>
        /// Initializes a new instance of the <see cref="DiagnosticsComponent"/> class.
        /// </summary>
        /// <param name="panel">Texteditor this component is attached to.</param>
        public DiagnosticsComponent(TextEditorPanel panel)
            : base(panel)
        {
            // Only the first constructed instance fills the table; Render indexes it by severity,
            // so every severity it draws must have an entry.
            if (colors == null)
            {
                colors = new Dictionary<DocumentDiagnosticSeverity, Colour>
                {
                    { DocumentDiagnosticSeverity.Error, new Colour(212, 12, 13, 255) },
                    { DocumentDiagnosticSeverity.Warn, new Colour(232, 232, 53, 255) },
                    { DocumentDiagnosticSeverity.Suggestion, new Colour(86, 192, 242, 255) },
                };
            }

            // Callback when a file was changed.
            Document.OnDocumentChanged.DoEveryTime(new TextBuffer.DocumentChangedEvent(Document_OnDocumentChanged));
        }

        #region Properties

        /// <inheritdoc/>
        public override int Priority => 100;

        #endregion

        #region Methods

        /// <inheritdoc/>
        public override void Destroy()
        {
            // Stop listening for document changes.
            Document.OnDocumentChanged.Remove(Document_OnDocumentChanged);
        }

        /// <summary>
        /// Keeps diagnostic positions in step with edits until the language service replaces them.
        /// </summary>
        private void Document_OnDocumentChanged(Document doc, int startLine, int startColumn, int endLine, int endColumn, string text)
        {
            // Nothing inserted, return.
            if (startLine < 0 && endLine < 0)
            {
                // Both lines negative is the signal that no range was touched.
                return;
            }

            // Adjust diagnostics.
            if (LanguageManager.Diagnostics.TryGetValue(Document.Link.Resource, out List<DocumentDiagnostic> hints))
            {
                int lines = 0;
                // An insertion counts its line breaks, so "a\nb\n" gives 2; a removal with empty
                // text uses startLine minus endLine, so start 3 and end 5 gives -2.
                if (!string.IsNullOrEmpty(text))
                {
                    for (int pos = text.IndexOf('\n'); pos != -1; pos = text.IndexOf('\n', pos + 1))
                    {
                        // There is a line break.
                        lines++;
                    }
                }
                else
                {
                    // Backspace or delete.
                    lines = startLine - endLine;
                }

                // Adjust all hints.
                for (int i = 0; i < hints.Count; i++)
                {
                    // Each diagnostic receives the start line and signed delta.
                    hints[i].AdjustRange(startLine, lines);
                }
            }
        }

        /// <inheritdoc/>
        public override void Render(TimeSpan deltaTime, rect contentArea, VirtualPage page)
        {
            // Fetch hints.
            if (!LanguageManager.Diagnostics.TryGetValue(Document.Link.Resource, out List<DocumentDiagnostic> hints))
            {
                return;
            }

            float x = contentArea.x;
            float y = contentArea.y;
            int start = Panel.TopVisibleLine;
            int end = Panel.BottomVisibleLine;
            float row = Panel.LineHeight;

            // Any exception while drawing ends this frame's diagnostics silently; drawing resumes
            // on the next frame.
            try
            {
                for (int h = 0; h < hints.Count; h++)
                {
                    DocumentDiagnostic hint = hints[h];

                    // Ignore "hints".
                    if (hint.Severity == DocumentDiagnosticSeverity.Suggestion)
                    {
                        continue;
                    }

                    if ((hint.StartLine >= start && hint.StartLine <= end) ||
                       (hint.EndLine >= start && hint.EndLine <= end) ||
                       (hint.StartLine < start && hint.EndLine > end))
                    {
                        // Clip the diagnostic to the visible lines so only on-screen lines are
                        // iterated.
                        int s = Math.Max(start, hint.StartLine);
                        int e = Math.Min(end, hint.EndLine);

                        // Go through the visible lines of the diagnostic.
                        for (int line = s; line <= e; line++)
                        {
                            TextBufferLine bufferLine = Document.Lines[line];

                            int virtualLine = page.ToVirtualLine(line);
                            // A line with no virtual row, such as one hidden inside a fold, gets
                            // no underline.
                            if (virtualLine == -1)
                            {
                                continue;
                            }

                            // XY position.
                            int startColumn = line == hint.StartLine ? hint.StartColumn : 0;

                            // Find length to draw.
                            int region;
                            if (line == hint.StartLine)
                            {
                                // A single-line diagnostic spans EndColumn minus StartColumn; the
                                // first line of a multi-line one runs to the line's end.
                                region = hint.StartLine == hint.EndLine ? hint.EndColumn - hint.StartColumn : bufferLine.Length;
                            }
                            else if (line == hint.EndLine)
                            {
                                // Last line of diagnostic.
                                region = hint.EndColumn;
                            }
                            else
                            {
                                // Middle of diagnostic.
                                region = bufferLine.Length;
                            }

                            // Clamp the region to the line length.
                            {
                                // Trim the span so it stops at the line end: start column 4,
                                // region 10, length 8 gives 14 >= 8, so region becomes 4.
                                if ((startColumn + region) >= bufferLine.Length)
                                {
                                    region -= (startColumn + region) - bufferLine.Length;
                                }

                                // A span of zero or less still gets one column, so empty
                                // diagnostics stay visible.
                                region = Math.Max(1, region);
                            }

                            VisualLine visual = bufferLine.Visual;
                            // Columns go through the visual line, so offsets follow its layout
                            // rather than character counts.
                            float xOffset = visual.GetXOffsetFromColumn(startColumn);

                            float px = x + xOffset;
                            // Rows come from the virtual line, so lines hidden above do not leave
                            // gaps.
                            float py = y + row * virtualLine;

                            float width = visual.GetXOffsetFromColumn(startColumn + region) - xOffset;
                            // Place the underline one pixel above the bottom of the row.
                            float baseline = row - 1;

                            // Draw squiggly underline.
                            DrawSquigglyUnderline(px, py + baseline, width, colors[hint.Severity]);
                        }
                    }
                }
            }
            catch
            {
                // Do nothing.
            }
        }

        private static void DrawSquigglyUnderline(float x, float y, float width, Colour color)
        {
            // Nothing is drawn for a zero or negative width.
            if (width <= 0)
            {
                return;
            }

            float drawn = 0f;
            bool mirror = false;

            PrimitiveBuilder<VertexFormatXYC> squiggly = new PrimitiveBuilder<VertexFormatXYC>(ePrimType.eLINESTRIP, (int)width / 3, "lintHighlighting");

            // Points are 3 pixels apart and alternate between 1 above and 2 below y; width 9 gives
            // points at 0, 3, 6 and 9, so the strip can end up to 2 pixels past the width.
            while (drawn <= width)
            {
                squiggly.AddXYC(x + drawn, y + (mirror ? 2 : -1), color);
                drawn += 3;

                mirror = !mirror;
            }

            // Finish the builder to submit the strip.
            squiggly.End(true);
        }

        #endregion
    }
}
