/*
 * Lays out one buffer line as shaped Text spans, one per TextMate token plus default-styled spans
 * for gaps between tokens, and records the total width and glyph count. A column is a glyph index
 * counted across all spans. Glyph Cluster values are character offsets within each span's own
 * text, so every mapping method carries running offsets from span to span. The methods convert
 * between screen x, columns and character indices, and step by whole clusters. Render and
 * RenderPreview draw the same spans as text or as coloured blocks.
 */
using System;
using System.Collections.Generic;
using SolbeTec.Graphics;
using Graphics.Text;
using SolbeTec.Core.Utils;
using SolbeTec.Plugins.CodeEditor2.Buffer;
using SolbeTec.Plugins.CodeEditor2.TextMate;

namespace SolbeTec.Plugins.CodeEditor2.GUI;

public sealed class VisualLine
{
	private readonly TextBufferLine line;
	private readonly List<Text> spans;
	
	public float Width { get; }
	public int Columns { get; }
	public float ZoomFactor { get; }
	public Dpi Dpi { get; }

	/// <summary>
	/// Builds the shared Empty placeholder, with no spans, zero DPI and a null line.
	/// </summary>
	private VisualLine()
	{
		spans = new();
		Dpi = Dpi.Zero;
	}
	
	public static readonly VisualLine Empty = new();

	public VisualLine(TextBufferLine line, IReadOnlyList<TmToken> tokens)
	{
		this.line = line ?? throw new ArgumentNullException(nameof(line));

		// Each token can be preceded by one gap span, hence twice the token count.
		spans   = new(tokens.Count * 2);
		ZoomFactor = TextEditorPanel.ZoomFactor;
		Dpi = line.Panel?.Dpi ?? Dpi.Zero;
		
		TextEditorTheme theme = TextEditorPanel.Theme;
		// Zoom is applied and the size truncated, e.g. 10 at zoom 1.25 gives 12.
		int fontSize = (int)(theme.Font.Size * ZoomFactor);
		float width = 0;
		int ptr = 0;
		int columns = 0;

		// Runs tokens.Count + 1 times; the last pass only emits the text after the final token.
		for (int i = 0; i <= tokens.Count; i++)
		{
			// Render the plain text between the last token and this token.
			int len = (i >= tokens.Count ? line.Length : tokens[i].StartIndex) - ptr;
			if (len > 0)
			{
				// A null scope gives the theme's default style for text no token covers.
				theme.MatchRule(null, out Colour fgcol, out Colour bgcol, out HbFontFace fontFace, out FontStyle style);
				var span = new Text(SafeSubstring(line.Text, ptr, len), fontFace, fontSize, Dpi, width, theme.Font.UseLigatures)
				{
					FgColor = fgcol,
					BgColor = bgcol,
					
					StyleUnderline = (style & FontStyle.Underline) != 0,
					StyleStrikethrough = (style & FontStyle.Strikethrough) != 0,
				};
				spans.Add(span);
				width += span.Width;
				
				// Counts glyphs, not characters, so ligatures and combining marks make this differ
				// from the line length.
				columns += span.Glyphs.Count;
			}
			
			if (i >= tokens.Count)
				break;
			
			var token = tokens[i];
			theme.MatchRule(token.Scope, out Colour fgcol2, out Colour bgcol2, out HbFontFace fontFace2, out FontStyle style2);
			var span2 = new Text(SafeSubstring(line.Text, token.StartIndex, token.EndIndex - token.StartIndex), fontFace2, fontSize, Dpi, width, theme.Font.UseLigatures)
			{
				FgColor = fgcol2,
				BgColor = bgcol2,
				
				StyleUnderline = (style2 & FontStyle.Underline) != 0,
				StyleStrikethrough = (style2 & FontStyle.Strikethrough) != 0,
			};
			spans.Add(span2);
			width += span2.Width;
			// An overlap with the next token makes the next gap length negative, so no gap span is
			// emitted.
			ptr = token.EndIndex;
			columns += span2.Glyphs.Count;
		}

		Width = width;
		Columns = columns;
	}
	
	public void Render(float xx, float yy, Text.BatchState state)
	{
		// Draw returns each span's advance, which places the next span.
		for (int i = 0; i < spans.Count; i++)
			xx += spans[i].Draw(xx, yy, state);
	}

	public void RenderPreview(float xx, float yy, float lineHeight, float clipWidth, PrimitiveBuilder<VertexFormatXYC> builder)
	{
		for (int i = 0; i < spans.Count && xx < clipWidth; i++)
		{
			var span = spans[i];
			// Each block is at least six line heights wide and drawn one line height narrower,
			// e.g. 4 gives width 24 and a block of 20. Drawing stops once x passes clipWidth.
			float spanWidth = Math.Max(lineHeight * 2 * 3, span.Width);
			if (!span.IsWhitespace)
				Scene.DrawQuad(xx, yy, spanWidth - lineHeight, lineHeight, span.FgColor, builder);
			
			xx += spanWidth;
		}
	}

	private static string SafeSubstring(string value, int offset, int length)
	{
		// A negative offset, an offset past the end or a non-positive length yields an empty
		// string.
		length = Math.Min(length, value.Length - offset);
		if (offset >= 0 && length > 0)
			return value.Substring(offset, length);
		return "";
	}
	
	/// <summary>
	/// Sums the advances of the first column glyphs; columns past the glyphs add a space width
	/// each, e.g. two 8-pixel glyphs and column 4 give 16 plus two spaces.
	/// </summary>
	public float GetXOffsetFromColumn(int column)
	{
		if (column <= 0)
			return 0;
		float fontOffsetX = 0;
		for (int i = 0; i < spans.Count && column > 0; i++)
		{
			var src = spans[i].Glyphs;
			for (int j = 0; j < src.Count && column > 0; column--, j++)
			{
				Text.BakedGlyph glyph = src[j];
				fontOffsetX += glyph.XAdvance;
			}
		}

		if (column > 0)
			fontOffsetX += column * this.line.Panel.SpaceWidth;
		
		return fontOffsetX;
	}

	public int GetColumnFromXOffset(float offsetX)
	{
		if (offsetX <= 0)
			return 0;
		int column = 0;
		float tempWidth = 0;
		for (int i = 0; i < spans.Count; i++)
		{
			Text text = spans[i];
			var src = text.Glyphs;
			for (int j = 0; j < src.Count; j++)
			{
				Text.BakedGlyph glyph = src[j];
				// This is the glyph's start x in line coordinates despite the name.
				float glyphEndX = tempWidth + glyph.X;
				if (offsetX >= glyphEndX && offsetX <= glyphEndX + glyph.XAdvance)
				{
					// Rounds to the next column past roughly half the advance, e.g. advance 10 and
					// offset 5 into the glyph gives 5 > 4, so it snaps.
					var snap = (offsetX - glyphEndX) > (glyph.XAdvance / 2) - 1 ? 1 : 0;
					
					return column + j + snap;
				}
				if (offsetX < glyphEndX)
					return column + j;
				
				// Need to keep iterating...
				// offsetX can no longer be within a glyph's advance for this span, because a previous text span must have had its last glyph within.
			}
			column += src.Count;
			tempWidth += text.Width;
		}
		// Beyond the text, each whole space width adds one virtual column.
		if (offsetX >= this.Width)
			column += (int)(offsetX - this.Width) / this.line.Panel.SpaceWidth;

		return column;
	}

	public int ColumnToCharacterIndex(int column)
	{
		// Otherwise glyph at column in its span maps to that span's start character plus its
		// cluster.
		if (column == 0)
			return 0;

		int charIndex = 0;
		for (int i = 0; i < spans.Count && column >= 0; i++)
		{
			var src = spans[i].Glyphs;
			int len = src.Count;
			if (column < len)
				return charIndex + (int)src[column].Cluster;
			
			// Make things easier?
			// Also just... In case column overflows spans for some reason.
			if (len > 0)
			{
				// The last cluster + 1 is taken as the span's character length. For spans "ab" and
				// "cd", column 3 gives 2 + 1 = 3.
				charIndex += (int)src[^1].Cluster + 1;
				column -= len;
			}
		}
		// Columns past the glyphs map to characters past the line's end.
		return line.Length + column;
	}

	public int CharacterIndexToColumn(int chIndex)
	{
		int column = 0;
		int offset = 0;
		for (int i = 0; i < spans.Count; i++)
		{
			var src = spans[i].Glyphs;
			if (src.Count == 0)
				continue;
			
			for (int j = 0; j < src.Count; j++)
			{
				// Returns the first glyph whose line-wide cluster offset reaches chIndex; past all
				// spans, the total column count is returned.
				if (chIndex <= src[j].Cluster + offset)
					return column + j;
			}
			int nc = (int)src[^1].Cluster + 1;
			column += src.Count;
			offset += nc;
		}

		return column;
	}

	/// <summary>
	/// Counts column clusters from the line start, treating glyphs that share a cluster as one,
	/// then moves delta clusters and returns a glyph index across the line. With delta 0 it returns
	/// the target's cluster value within its span. If column falls past the glyphs it returns
	/// column + delta.
	/// </summary>
	public int GetNormalizedColumn(int column, int delta)
	{
		int columnLen = 0;

		for (int j = 0, c = column; j < spans.Count && c > 0; j++)
		{
			var src = spans[j].Glyphs;
			
			int cluster = -1;
			int i = 0;
			// Iterate until we reach the column.
			for (; i < src.Count && c > 0; ++i)
			{
				// Only counts as a single column : Any other glyph with the same cluster is considered a part of this one.
				// Assumption is combining glyphs won't wrap between lines.
				if (cluster != src[i].Cluster)
				{
					cluster = (int)src[i].Cluster;
					--c;
				}
			}

			// We are in the correct render span and have not hit the end of the line.
			if (c == 0 && i < src.Count)
			{
				int targetCluster = (int)src[i].Cluster;
				
				if (delta == 0)
					return targetCluster;
				
				if (delta < 0)
				{
					for (int k = j; k >= 0; --k)
					{
						src = spans[k].Glyphs;
						// An earlier span starts its glyph count and its clusters afresh.
						if (k != j)
						{
							// Stepping back into span k moves columnLen to that span's first
							// column, so columnLen + l stays a line-wide glyph index.
							columnLen -= src.Count;
							targetCluster = -1;
						}
						int start = k == j ? i - 1 : src.Count - 1;
						for (int l = start; l >= 0 && delta < 0; --l)
						{
							int cluster2 = (int)src[l].Cluster;
							if (cluster2 != targetCluster)
							{
								if (++delta >= 0)
								{
									return columnLen + l;
								}
								targetCluster = cluster2;
							}
						}
					}
					
					// The line start was reached with delta still negative; the remainder is
					// returned.
					return columnLen + delta;
				}
				
				if (delta > 0)
				{
					for (int k = j; k < spans.Count; ++k)
					{
						src = spans[k].Glyphs;
						// A later span's clusters start afresh.
						if (k != j)
							targetCluster = -1;
						// Forward search starts after the target glyph within its span, then at
						// each later span's first glyph.
						int start = k == j ? i + 1 : 0;
						for (int l = start; l < src.Count && delta > 0; ++l)
						{
							int cluster2 = (int)src[l].Cluster;
							if (cluster2 != targetCluster)
							{
								if (--delta <= 0)
								{
									return columnLen + l;
								}
								targetCluster = cluster2;
							}
						}
						
						columnLen += src.Count;
					}

					// The forward move ran past the last glyph, so the total glyph count is
					// returned.
					return columnLen;
				}
			}

			// Adds this span's glyphs to the running start column of the next span.
			columnLen += src.Count;
		}

		return column + delta;
	}
}
