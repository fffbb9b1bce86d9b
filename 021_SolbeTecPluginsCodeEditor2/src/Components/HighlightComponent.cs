using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SolbeTec.Core.Utils;
using SolbeTec.Graphics;
using SolbeTec.Plugins.CodeEditor2.Buffer;
using SolbeTec.Plugins.CodeEditor2.GUI;
using SolbeTec.Plugins.CodeEditor2.Model;
using static SolbeTec.Plugins.CodeEditor2.Model.Folding;

namespace SolbeTec.Plugins.CodeEditor2.Components
{
	/// <summary>
	/// Groups and renders <see cref="HighlightComponent.SelectionSpan" /> highlights in the document.
	/// </summary>
	public sealed class HighlightComponent : TextEditorComponent
	{
		private readonly List<Group> groups;

		/// <see cref="TextEditorComponent.Priority" />
		public override int Priority => -98;

		/// <summary>
		/// Creates a new <see cref="HighlightComponent" />.
		/// </summary>
		/// <param name="panel">The panel this component is attached to.</param>
		public HighlightComponent(TextEditorPanel panel) : base(panel)
		{
			groups = new List<Group>();
		}

		/// <see cref="TextEditorComponent.Render" />
		public override void Render(TimeSpan deltaTime, rect contentArea, VirtualPage page)
		{
			float xOffset = contentArea.x;
			float yOffset = contentArea.y;

			// Render existing highlights.
			for (int i = 0; i < groups.Count; i++)
			{
				Group group = groups[i];
				RenderHighlights(xOffset, yOffset, group, page);
			}
		}

		/// <summary>
		/// Checks whether a group with <paramref name="typeName" /> has been created.
		/// </summary>
		/// <param name="typeName">The name of the type.</param>
		public bool HasGroupType(string typeName)
		{
			return groups.Any(x => x.TypeName == typeName);
		}

		/// <summary>
		/// Creates a new <see cref="Group" /> with <paramref name="typeName" />.
		/// </summary>
		/// <param name="typeName">The type of the group to create.</param>
		/// <returns>Newly created <see cref="Group" />.</returns>
		public Group NewGroup(string typeName)
		{
			Group group = new Group(this, TextEditorPanel.Theme.TmTheme.MatchHighlight, typeName);
			groups.Add(group);
			return group;
		}

		/// <summary>
		/// Convenience method for creating a new group with a single highlight from <paramref name="selection" />.
		/// </summary>
		/// <param name="selection">The <see cref="Selection" /> to turn into a highlight.</param>
		/// <returns>Newly created <see cref="Group" /> or <c>null</c> if <paramref name="selection" /> is invalid.</returns>
		public Group NewGroupFromSelection(Selection selection)
		{
			if (!selection.IsValid()) return null;

			Group group = NewGroup("Selection");

			SelectionArea selectionArea = selection.GetSelectionArea();
			group.Spans.Add(new SelectionSpan(selectionArea.Start.Line, selectionArea.Start.Column,
				selectionArea.End.Line, selectionArea.End.Column));

			return group;
		}

		private void RenderHighlights(float x, float y, Group group, VirtualPage page)
		{
			if (group == null) throw new ArgumentNullException(nameof(group));

			// Keep the colour in sync with the current theme.
			group.Color = TextEditorPanel.Theme.TmTheme.MatchHighlight;

			List<SelectionSpan> spans = group.Spans;
			Colour color = group.Color;

			// An empty group returns before the blend states are touched, so nothing needs
			// restoring.
			if (spans.Count == 0)
				return;

			StateManager stateManager = States.GetCurrent();
			// The four blend states are saved here and put back once the quads are drawn, so later
			// drawing is not left in this blend mode.
			uint prevSrcBlend = stateManager.GetRenderState(eRenderState.SrcBlend);
			uint prevDestBlend = stateManager.GetRenderState(eRenderState.DestBlend);
			uint prevSrcBlendAlpha = stateManager.GetRenderState(eRenderState.SrcBlendAlpha);
			uint prevDestBlendAlpha = stateManager.GetRenderState(eRenderState.DestBlendAlpha);

			States.Set(eRenderState.SrcBlend, 4u);
			States.Set(eRenderState.DestBlend, 3u);
			States.Set(eRenderState.SrcBlendAlpha, 4u);
			States.Set(eRenderState.DestBlendAlpha, 3u);

			// Each span reserves 6 vertices, two triangles for one quad; a span covering several
			// lines draws one quad per visible line.
			PrimitiveBuilder<VertexFormatXYC> builder = new PrimitiveBuilder<VertexFormatXYC>(ePrimType.TriangleList,
				6 * spans.Count, "HighlightComponent::RenderHighlights");

			TextBuffer buf = Document.Lines;

			for (int i = 0; i < spans.Count; i++)
			{
				SelectionSpan span = spans[i];

				for (int line = span.StartLine; line <= span.EndLine; line++)
				{
					// Lines hidden by folding or outside the page map to -1 and are skipped.
					int virtualLine = page.ToVirtualLine(line);

					// line is not visible
					if (virtualLine == -1)
						continue;

					TextBufferLine textLine = buf[line];
					VisualLine visual = textLine.Visual;

					float left;
					float right;

					// A single-line span runs between its two columns. On a multi-line span the
					// first line runs from its start column to the end of the line, the last line
					// from column 0 to its end column, and lines between are covered whole.
					if (span.StartLine == span.EndLine)
					{
						left = visual.GetXOffsetFromColumn(span.StartColumn);
						right = visual.GetXOffsetFromColumn(span.EndColumn);
					}
					else if (line == span.StartLine)
					{
						left = visual.GetXOffsetFromColumn(span.StartColumn);
						right = visual.GetXOffsetFromColumn(textLine.Length);
					}
					else if (line == span.EndLine)
					{
						left = 0f;
						right = visual.GetXOffsetFromColumn(span.EndColumn);
					}
					else
					{
						left = 0f;
						right = visual.GetXOffsetFromColumn(textLine.Length);
					}

					// Width is measured in pixels from the visual columns, so tabs and wide
					// characters are handled by the visual line.
					float width = right - left;

					// empty spans and spans crossing lines also cover a trailing space
					if (width == 0f || span.StartLine != span.EndLine)
						width += Panel.SpaceWidth;

					if (width > 0f)
						Scene.DrawQuad(x + left, y + virtualLine * Panel.LineHeight, width, Panel.LineHeight, color, builder);
				}
			}

			builder.End(true);

			States.Set(eRenderState.SrcBlend, prevSrcBlend);
			States.Set(eRenderState.SrcBlendAlpha, prevSrcBlendAlpha);
			States.Set(eRenderState.DestBlend, prevDestBlend);
			States.Set(eRenderState.DestBlendAlpha, prevDestBlendAlpha);
		}

		public sealed class Group
		{
			public const string SelectionTypeName = "Selection";
			public const string OccurrencesTypeName = "Occurrences";

			private readonly HighlightComponent component;

			/// <summary>
			/// Specifies what type of highlight these are. Some components may search for specific highlight types.
			/// </summary>
			public string TypeName { get; }

			/// <summary>
			/// Highliht spans
			/// </summary>
			public List<SelectionSpan> Spans { get; }

			/// <summary>
			/// Highlight color.
			/// </summary>
			public Colour Color { get; set; }

			/// <summary>
			/// Creates a new <see cref="Group" />.
			/// </summary>
			/// <param name="component">The owning component.</param>
			/// <param name="color">The color.</param>
			/// <param name="typeName">The type name.</param>
			public Group(HighlightComponent component, Colour color, string typeName)
			{
				this.component = component ?? throw new ArgumentNullException(nameof(component));

				TypeName = typeName;
				Spans = new List<SelectionSpan>();
				Color = color ?? throw new ArgumentNullException(nameof(color));
			}

			/// <summary>
			/// Removes this group from its owner <see cref="HighlightComponent" />.
			/// </summary>
			public void Discard()
			{
				// After this the group is no longer drawn, even if a caller still holds it.
				component.groups.Remove(this);
			}
		}

		/// <summary>
		/// Columns here are visual columns, not character indexes.
		/// </summary>
		[DebuggerDisplay("{StartLine}:{StartColumn}-{EndLine}:{EndColumn}")]
		public sealed class SelectionSpan
		{
			public int StartLine { get; set; }

			public int StartColumn { get; set; }

			public int EndLine { get; set; }

			public int EndColumn { get; set; }

			/// <summary>
			/// Creates a new <see cref="SelectionSpan" /> on a single line.
			/// </summary>
			/// <param name="line">The line.</param>
			/// <param name="startColumn">Start column.</param>
			/// <param name="endColumn">End column.</param>
			public SelectionSpan(int line, int startColumn, int endColumn)
			{
				StartLine = line;
				StartColumn = startColumn;
				EndLine = line;
				EndColumn = endColumn;
			}

			/// <summary>
			/// Creates a new <see cref="SelectionSpan" />.
			/// </summary>
			/// <param name="startLine">Start line.</param>
			/// <param name="startColumn">Start column.</param>
			/// <param name="endLine">End line.</param>
			/// <param name="endColumn">End column.</param>
			public SelectionSpan(int startLine, int startColumn, int endLine, int endColumn)
			{
				StartLine = startLine;
				StartColumn = startColumn;
				EndLine = endLine;
				EndColumn = endColumn;
			}
		}
	}
}
