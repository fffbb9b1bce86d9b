/*
 * Draws 1-based line numbers in a gutter rail, right-aligned to a digit count wide enough for the
 * longest document among the window's TextEditorPanels. The gutter width is cached and recomputed
 * only when the dirty flag is set or the DPI differs from the last computation. A panel that
 * recomputes on its own marks and refreshes every other TextEditorPanel in the same window, so
 * their gutters share one width.
 */
using System;
using System.Collections.Generic;
using Graphics.Text;
using SolbeTec.Core.Utils;
using SolbeTec.Graphics;
using SolbeTec.Plugins.CodeEditor2.Buffer;
using SolbeTec.Plugins.CodeEditor2.GUI;
using SolbeTec.Plugins.CodeEditor2.Model;
using static SolbeTec.Plugins.CodeEditor2.Model.Folding;
using SolbeTec.Plugins.CodeEditor2.TextMate;

namespace SolbeTec.Plugins.CodeEditor2.Components
{
	/// <summary>
	/// Displays line numbers in the gutter.
	/// </summary>
	public sealed class LineNumbersComponent : TextEditorComponent
	{
		/// <summary>
		/// Digit count numbers are padded to; it is the maximum over the window's panels, and at
		/// least 2 while numbers are shown.
		/// </summary>
		private int charLength;
		private float gutterWidthPx;
		/// <summary>
		/// Set by line-count-changing edits and by other panels' refreshes; checked by
		/// RefreshWidth.
		/// </summary>
		private bool isWidthDirty;
		private readonly Text.BatchState textBatch;

		private Dpi m_previousDpi;

		/// <see cref="TextEditorComponent.Priority" />
		public override int Priority => 60; // draw after text

		/// <see cref="TextEditorComponent.GutterRail" />
		public override int GutterRail => 30;

		/// <see cref="TextEditorComponent.GutterWidthPx" />
		public override float GutterWidthPx {
			get {
				// Reading the width may recompute it first, so layout sees the current DPI and
				// digit count.
				RefreshWidth(false);

				return gutterWidthPx;
			}
		}

		/// <summary>
		/// Creates a new <see cref="LineNumbersComponent" />.
		/// </summary>
		/// <param name="panel">The panel this component is attached to.</param>
		public LineNumbersComponent(TextEditorPanel panel) : base(panel)
		{
			textBatch = new Text.BatchState();
			isWidthDirty = true;

			Document.OnDocumentChanged.DoEveryTime(Document_OnDocumentChanged);
		}

		/// <see cref="TextEditorComponent.Destroy" />
		public override void Destroy()
		{
			Document.OnDocumentChanged.Remove(Document_OnDocumentChanged);
		}

		/// <see cref="TextEditorComponent.RenderGutter" />
		public override void RenderGutter(TimeSpan deltaTime, rect contentArea, TextEditorPanel.GutterRail rail, VirtualPage page)
		{
			if (!TextEditorPanel.Options.ShowLineNumbers)
				return;

			RefreshWidth(false);

			int size = (int)(TextEditorPanel.Theme.Font.Size * TextEditorPanel.ZoomFactor);

			TextEditorPanel.Theme.MatchRule(null, out Colour colour,
				out _, out HbFontFace font, out _);

			Colour regularColour = TextEditorPanel.Theme.TmTheme.GutterForeground;

			textBatch.Reset();

			// The cursor's line is drawn in the default rule colour only while the panel is
			// focused; -1 matches no line.
			int currentLine = Panel.Focused
				? Cursor.Line
				: -1;

			for (int i = 0; i < page.Count; i++)
			{
				VirtualRegion r = page[i];
				// Each region maps a run of physical lines onto consecutive rows from its first
				// virtual line, so lines outside the regions take no space.
				float yOffset = r.StartVirtLine * Panel.LineHeight;

				for (int j = r.StartPhysLine; j < r.EndPhysLine; j++, yOffset += Panel.LineHeight)
				{
					// With charLength 3, line index 8 is drawn as "  9".
					string lineStr = (j + 1).ToString("G");

					Text.Draw((int)(contentArea.left + rail.X + 2),
						(int)yOffset,
						lineStr.PadLeft(charLength, ' '),
						font, size, Panel.Dpi, j == currentLine ? colour : regularColour,
						null,
						false,
						textBatch);
				}
			}

			textBatch.End();
		}

		private void Document_OnDocumentChanged(Document _doc, int _startline, int _startcolumn, int _endline, int _endcolumn, string _text)
		{
			// A single-line edit with no inserted text cannot change the line count, so it keeps
			// the cached width.
			if (_startline != _endline || !string.IsNullOrEmpty(_text))
				isWidthDirty = true;
		}

		private void RefreshWidth(bool isRemoteRefresh)
		{
			Dpi currentDpi = Panel.Dpi;

			// Unchanged DPI and a clear flag keep the cached width.
			if (!isWidthDirty && m_previousDpi == currentDpi)
				return;

			m_previousDpi = currentDpi;
			isWidthDirty = false;

			if (!TextEditorPanel.Options.ShowLineNumbers)
			{
				gutterWidthPx = 0;
				charLength = 0;
				return;
			}

			charLength = 0;

			// Takes the largest digit count over all TextEditorPanels in the window, so every
			// gutter fits the longest document.
			for (int i = 0; i < Panel.Window.Editors.Count; i++)
			{
				if (!(Panel.Window.Editors[i] is TextEditorPanel { } panel))
					continue;

				charLength = Math.Max(charLength, ResolveCharLengthForDocument(panel.Document));
			}

			int size = (int)(TextEditorPanel.Theme.Font.Size * TextEditorPanel.ZoomFactor);

			TextEditorPanel.Theme.MatchRule(null, out _,
				out _, out HbFontFace font, out _);

			// Width is the '0' glyph width times the digit count, plus four DPI-scaled pixels.
			gutterWidthPx = font.GetGlyphWidth('0', size, currentDpi) * charLength +
				Panel.DPIPixelToScreenConversion * 4f; // sloppy width computation...

			// Panels refreshed from here pass true, so they do not fan out again and call each
			// other back.
			if (!isRemoteRefresh)
			{
				for (int i = 0; i < Panel.Window.Editors.Count; i++)
				{
					if (!(Panel.Window.Editors[i] is TextEditorPanel panel))
						continue;

					if (panel == Panel)
						continue;

					LineNumbersComponent component = panel.GetComponent<LineNumbersComponent>();

					component.isWidthDirty = true;
					component.RefreshWidth(true);
				}
			}
		}

		private static int ResolveCharLengthForDocument(Document document)
		{
			int charLength = 0;

			int lineCount = document.Lines.Count;

			// Counts the decimal digits of the line count (1234 lines gives 4), with a minimum of
			// 2, so a 7-line document still pads to two characters.
			while (lineCount > 0)
			{
				lineCount /= 10;
				charLength++;
			}

			charLength = Math.Max(2, charLength);

			return charLength;
		}
	}
}
