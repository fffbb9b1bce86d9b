/*
 * Shows every document diagnostic known to LanguageManager as a scrollable, sortable and
 * filterable list of fixed-height rows, each with a severity icon, code, message, asset, line and
 * column. Refresh rebuilds the visible list from all documents, counts each severity, drops
 * filtered entries and re-sorts, then marks the layout dirty so layout and rendering pick up the
 * new row count. Row height is always the font line height plus RowMargin, and rendering, hit
 * testing, keyboard scrolling and layout each derive it the same way, so row index and pixel
 * position map directly. Mouse and key handlers edit the selection set, and the context menu, copy
 * and go-to actions act on it. A lock object guards the shared diagnostics list against concurrent
 * rebuilds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Core.CoreOS.Input;
using Core.CoreOS.System;
using Graphics.Text;
using SharpFont;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Styles;
using SolbeTec.Graphics;
using SolbeTec.Plugins.CodeEditor2;
using SolbeTec.Plugins.CodeEditor2.GUI;
using SolbeTec.Plugins.CodeEditor2.Utility;
using SolbeTec.Utils;
using Font = SolbeTec.IDE.Font;

namespace SolbeTec.Plugins.CodeDiagnostics
{
	/// <summary>
	/// A GUI gadget that draws its rows itself. The column x positions come from the supplied
	/// header grid and the scroll window from the supplied scroll panel.
	/// </summary>
	public sealed class DiagnosticsListBox : GUIBase
	{
		/// <summary>
		/// Vertical padding added to each row's font line height, split half above and half below
		/// the text.
		/// </summary>
		private const int RowMargin = 8;
		/// <summary>
		/// Severity icons, loaded once in the static constructor and looked up by each row's
		/// severity during rendering.
		/// </summary>
		private static readonly Dictionary<DocumentDiagnosticSeverity, TextureRef> Icons;
		private static int sortCount;
		
		/// <summary>
		/// The current sort order is applied both by the SortByMethod setter and at the end of
		/// every Refresh.
		/// </summary>
		private DiagnosticSortBy sortByMethod;
		/// <summary>
		/// Null means no text filter. A value is stored trimmed.
		/// </summary>
		private string filterText;
		/// <summary>
		/// When true, rows of that severity are hidden. The totals in ErrorCount, WarnCount and
		/// SuggestionCount still include them.
		/// </summary>
		private bool filterErrors;
		private bool filterWarns;
		private bool filterSuggestions;
		
		/// <summary>
		/// The row under the pointer, compared by reference during rendering. It is null when the
		/// pointer is off every row.
		/// </summary>
		private DocumentDiagnostic mouseOverDiagnostic;
		/// <summary>
		/// The filtered and sorted rows in display order. Index n is drawn at n × row height.
		/// </summary>
		private readonly List<DocumentDiagnostic> diagnostics;
		/// <summary>
		/// Selected rows. It can hold any number of entries, and several actions treat exactly one
		/// entry as a special case.
		/// </summary>
		private readonly HashSet<DocumentDiagnostic> selectedDiagnostics;
		private readonly Grid headerGrid;
		private readonly ScrollPanel scrollPanel;
		private readonly HbFontFace font;
		/// <summary>
		/// Taken by Refresh, Clear, the sort setter, layout, rendering, hit testing and DisplayText
		/// around access to diagnostics.
		/// </summary>
		private readonly object padLock;
		
		[CSS("selection_colour", "controls the colour of the highlight behind the selected gadget", eCSSMode.Colour)]
		public Colour HighlightColour { get; set; } = Colour.DarkBlue;
		
		[CSS("mouse_over_colour", "controls the colour of the highlight behind the gadget the dragged gadget is currently over", eCSSMode.Colour)]
		public Colour MouseOverColour { get; set; } = Colour.Blue;

		/// <summary>
		/// Setting a new order re-sorts the current rows in place under the lock without rebuilding
		/// them. Setting the same order does nothing.
		/// </summary>
		public DiagnosticSortBy SortByMethod
		{
			get => sortByMethod;
			set
			{
				if (sortByMethod == value)
					return;

				sortByMethod = value;
				lock (padLock)
					SortMessages(diagnostics, value);
				DirtyLayout();
			}
		}

		/// <summary>
		/// Empty or null input is stored as null. A whitespace-only value trims to an empty string,
		/// which every IndexOf check matches, so it hides nothing. Any change triggers a full
		/// Refresh.
		/// </summary>
		public string FilterText
		{
			get => filterText;
			set
			{
				if (filterText == value)
					return;

				filterText = string.IsNullOrEmpty(value) ? null : value.Trim();
				Refresh();
			}
		}

		public bool FilterErrors
		{
			get => filterErrors;
			set
			{
				if (filterErrors == value)
					return;

				filterErrors = value;
				Refresh();
			}
		}

		public bool FilterWarns
		{
			get => filterWarns;
			set
			{
				if (filterWarns == value)
					return;

				filterWarns = value;
				Refresh();
			}
		}

		public bool FilterSuggestions
		{
			get => filterSuggestions;
			set
			{
				if (filterSuggestions == value)
					return;

				filterSuggestions = value;
				Refresh();
			}
		}

		/// <summary>The rows shown, one per line: severity, code, message, asset and line, as they are copied.</summary>
		public override string DisplayText
		{
			get
			{
				// The string is built under the lock so the row list cannot be rebuilt partway
				// through the join.
				lock (padLock)
					return string.Join("\n", diagnostics.Select(d => $"{d.Severity.ToString()[0]} {d.Code} {d.Message} {d.AssetName} {d.StartLine}:{d.StartColumn}"));
			}
		}

		/// <summary>
		/// Totals over all documents before filtering, set by Refresh.
		/// </summary>
		public int ErrorCount { get; private set; }
		public int WarnCount { get; private set; }
		public int SuggestionCount { get; private set; }

		/// <summary>
		/// Runs once per type, so all instances share the three icon textures.
		/// </summary>
		static DiagnosticsListBox()
		{
			Icons = new Dictionary<DocumentDiagnosticSeverity, TextureRef>
			{
				[DocumentDiagnosticSeverity.Error] = LoadTexture("Images", "Feather", "LintError.png"),
				[DocumentDiagnosticSeverity.Warn] = LoadTexture("Images", "Feather", "LintWarn.png"),
				[DocumentDiagnosticSeverity.Suggestion] = LoadTexture("Images", "Feather", "LintSuggestion.png")
			};
		}

		/// <summary>
		/// headerGrid is required because rendering reads cells 1 to 5 of its first row for column
		/// positions. scrollPanel is stored without a null check but is read on every render.
		/// </summary>
		public DiagnosticsListBox(Grid headerGrid, ScrollPanel scrollPanel)
			: base("grid_container")
		{
			this.headerGrid = headerGrid ?? throw new ArgumentNullException(nameof(headerGrid));
			this.scrollPanel = scrollPanel;
			
			font = HbFontManager.GetFont(Font.FamilyName, StyleFlags.None);

			diagnostics = new List<DocumentDiagnostic>(256);
			selectedDiagnostics = new HashSet<DocumentDiagnostic>(4);
			padLock = new object();
			
			OnLayoutUpdate.DoEveryTime(HandleOnLayoutUpdate);
			OnRender.DoEveryTime(HandleOnRender);
			OnMouseLeftDoubleClick.DoEveryTime(HandleMouseLeftDoubleClick);
			OnMouseDown.DoEveryTime(HandleMouseDown);
			OnMouseOver.DoEveryTime(HandleMouseOver);
			OnMouseMove.DoEveryTime(HandleMouseMove);
			OnKeyDown.DoEveryTime(HandleKeyDown);
		}

		/// <summary>
		/// Rebuilds the row list from scratch on every call. Counting happens before the filter
		/// check, so hidden rows still count toward the totals. With refreshUi false, the caller
		/// must mark the layout dirty itself.
		/// </summary>
		public void Refresh(bool refreshUi = true)
		{
			lock (padLock)
			{
				diagnostics.Clear();
				
				int errorCount = 0;
				int warnCount = 0;
				int suggestionCount = 0;

				// NOTE: We need to clone the dictionary to ensure the enumeration doesn't blow up
				List<List<DocumentDiagnostic>> tables = LanguageManager.Diagnostics.Values.ToList();
				foreach (List<DocumentDiagnostic> documentDiagnostics in tables)
				{
					for (int i = 0; i < documentDiagnostics.Count; i++)
					{
						DocumentDiagnostic doc = documentDiagnostics[i];
						if (doc.Severity == DocumentDiagnosticSeverity.Error) 
							errorCount++;
						else if (doc.Severity == DocumentDiagnosticSeverity.Warn) 
							warnCount++;
						else if (doc.Severity == DocumentDiagnosticSeverity.Suggestion) 
							suggestionCount++;
						
						if (IsDiagnosticFiltered(doc))
							continue;

						diagnostics.Add(doc);
					}
				}

				ErrorCount = errorCount;
				WarnCount = warnCount;
				SuggestionCount = suggestionCount;
				
				// Sorting inside the lock keeps other readers from ever seeing the unsorted list.
				SortMessages(diagnostics, sortByMethod);
			}
			
			// The layout is marked dirty through UiDispatcher_Local after the lock is released.
			if (refreshUi)
				UiDispatcher_Local.Invoke(DirtyLayout);
		}

		/// <summary>
		/// Empties only the displayed rows. The severity totals and the selection keep their values
		/// until the next Refresh or selection change.
		/// </summary>
		public void Clear()
		{
			lock (padLock)
				diagnostics.Clear();

			UiDispatcher_Local.Invoke(DirtyLayout);
		}

		/// <summary>
		/// Writes one line per selected row, with the severity initial, code, message, asset and
		/// zero-based line:column, in the set's enumeration order. An empty selection puts an empty
		/// string on the clipboard.
		/// </summary>
		public void CopySelectedMessagesToClipboard()
		{
			StringBuilder builder = new StringBuilder(selectedDiagnostics.Count * 64);
			foreach (DocumentDiagnostic selectedDiagnostic in selectedDiagnostics)
			{
				builder.Append(selectedDiagnostic.Severity.ToString()[0]);
				builder.Append(' ');
				builder.Append(selectedDiagnostic.Code);
				builder.Append(' ');
				builder.Append(selectedDiagnostic.Message);
				builder.Append(' ');
				builder.Append(selectedDiagnostic.AssetName);
				builder.Append(' ');
				builder.Append(selectedDiagnostic.StartLine);
				builder.Append(':');
				builder.Append(selectedDiagnostic.StartColumn);
				builder.Append('\n');
			}
			
			SystemClipboard.SetText(builder.ToString());
		}
		
		/// <summary>
		/// Replaces the selection with every row currently shown, so rows hidden by filters are not
		/// selected.
		/// </summary>
		public void SelectAll()
		{
			selectedDiagnostics.Clear();
			lock (padLock)
			{
				foreach (DocumentDiagnostic diagnostic in diagnostics)
				{
					selectedDiagnostics.Add(diagnostic);
				}
			}
			DirtyLayout();
		}
		
		public void ClearAll()
		{
			selectedDiagnostics.Clear();
			DirtyLayout();
		}

		/// <summary>
		/// Moves a single selection and wraps at both ends. With nothing selected, IndexOf gives
		/// -1, so Down picks row 0, and Up gives -2, which wraps to the last row. Enter opens each
		/// selected row in its document. The handler returns false on every path.
		/// </summary>
		private bool HandleKeyDown(Key key, Scancode scancode, KeyModifiers modifiers, bool repeat)
		{
			if (diagnostics.Count == 0)
				return false;
			
			Dpi dpi = DesktopDPI;
			int verticalDepth = (int)Font.RequestedSize;
			// Same row-height formula as rendering. For example, a 16 px line height gives a 24 px
			// row.
			int rowHeight = font.GetLineHeight(verticalDepth, dpi) + RowMargin;
			int index = diagnostics.IndexOf(selectedDiagnostics.FirstOrDefault());
			switch (key)
			{
				case Key.Down:
					index++;
					break;
				case Key.Up:
					index--;
					break;
				case Key.PageDown:
					// One page of rows. For example, a 480 px page with 24 px rows moves 20 rows,
					// and an overshoot past the end wraps to row 0 instead of clamping.
					index += (int)(parent.VerticalPageSize / rowHeight);
					break;
				case Key.PageUp:
					index -= (int)(parent.VerticalPageSize / rowHeight);
					break;
				case Key.Home:
					index = 0;
					break;
				case Key.End:
					index = diagnostics.Count - 1;
					break;
				case Key.Enter:
				case Key.KP_ENTER:
					foreach (DocumentDiagnostic selectedDiagnostic in selectedDiagnostics)
					{
						selectedDiagnostic.GoToInDocument();
					}
					return false;
				default:
					return false;
			}
			
			if (index < 0)
				index = diagnostics.Count - 1;
			else if (index >= diagnostics.Count)
				index = 0;
			
			// Navigation always leaves exactly one row selected, discarding any multi-selection.
			selectedDiagnostics.Clear();
			selectedDiagnostics.Add(diagnostics[index]);
			
			// Scroll the list box to make sure the selected row is visible
			float offset = (index * rowHeight) - parent.VerticalScrollValue;
			float remain = parent.VerticalPageSize - (offset + rowHeight);
			if (offset < 0.0f)
			{
				parent.VerticalScrollValue += offset;
			}
			else if (remain < 0.0f)
			{
				parent.VerticalScrollValue -= remain;
			}
			
			DirtyLayout();
			return false;
		}

		/// <summary>
		/// Clears the hover row once the pointer has left the gadget, so a stale hover highlight is
		/// not left drawn. While the pointer is still over the gadget, HandleMouseOver keeps the
		/// hover row current.
		/// </summary>
		private void HandleMouseMove(float mouseX, float mouseY, eMouseButtons buttons)
		{
			if (WindowManager.MouseIsOverGadget(this, WindowManager.MouseX, WindowManager.MouseY))
				return;
			
			if (mouseOverDiagnostic == null)
				return;
			
			mouseOverDiagnostic = null;
			DirtyLayout();
		}

		/// <summary>
		/// A left click without Control replaces the selection. With Control it adds the row. A
		/// click below the last row with no Control only clears the selection.
		/// </summary>
		private void HandleMouseDown(float mouseX, float mouseY, eMouseButtons buttons)
		{
			if (buttons.HasFlag(eMouseButtons.Left))
			{
				if (!KeyboardManager.IsKeyDown(Key.LeftControl) && !KeyboardManager.IsKeyDown(Key.RightControl))
					selectedDiagnostics.Clear();

				DocumentDiagnostic clicked = GetMouseOverGadget(mouseX, mouseY);
				if (clicked != null)
					selectedDiagnostics.Add(clicked);
				DirtyLayout();
			}
			else if (buttons.HasFlag(eMouseButtons.Right))
			{
				// On a right click, a lone selection is replaced by the clicked row. A
				// multi-selection is kept and the clicked row is added to it, so Copy in the menu
				// covers all of them.
				DocumentDiagnostic message = GetMouseOverGadget(mouseX, mouseY);
				
				// Clear the selections if only one (or none) messages are selected
				if (selectedDiagnostics.Count == 1)
					selectedDiagnostics.Clear();
				if (message != null)
					selectedDiagnostics.Add(message);
				DirtyLayout();

				InvokeContextMenu();
			}
		}

		/// <summary>
		/// Redraws only when the hovered row actually changes, so plain pointer motion inside one
		/// row causes no relayout.
		/// </summary>
		private void HandleMouseOver(float mouseX, float mouseY, eMouseButtons buttons)
		{
			DocumentDiagnostic mouseOverGadget = GetMouseOverGadget(mouseX, mouseY);
			if (!ReferenceEquals(mouseOverGadget, mouseOverDiagnostic))
			{
				mouseOverDiagnostic = mouseOverGadget;
				DirtyLayout();
			}
		}

		/// <summary>
		/// Jumps first, then updates the selection using the same Control rule as a left click.
		/// </summary>
		private void HandleMouseLeftDoubleClick(float mouseX, float mouseY, eMouseButtons buttons)
		{
			DocumentDiagnostic messageItem = GetMouseOverGadget(mouseX, mouseY);
			if (messageItem == null)
				return;

			messageItem.GoToInDocument();
			
			if (!KeyboardManager.IsKeyDown(Key.LeftControl) && !KeyboardManager.IsKeyDown(Key.RightControl))
				selectedDiagnostics.Clear();
			selectedDiagnostics.Add(messageItem);
			
			DirtyLayout();
		}

		/// <summary>
		/// Maps the pointer's vertical offset from the content top to a row index. Example: a
		/// pointer 60 px below the top with 24 px rows gives row 2. Positions above the first row
		/// or below the last return null.
		/// </summary>
		private DocumentDiagnostic GetMouseOverGadget(float mouseX, float mouseY)
		{
			Dpi dpi = DesktopDPI;
			int verticalDepth = (int)Font.RequestedSize;
			int rowHeight = font.GetLineHeight(verticalDepth, dpi) + RowMargin;
			int row = (int)((WindowManager.MouseY - Layout.AbsoluteContentRect.y) / rowHeight);
			
			lock (padLock)
				return (row >= 0 && row < diagnostics.Count) ? diagnostics[row] : null;
		}

		/// <summary>
		/// Resizes the gadget to the full row stack (count × row height) so the scroll panel can
		/// scroll it. This runs only on passes where the layout actually updated.
		/// </summary>
		private void HandleOnLayoutUpdate(bool updated, rect contentArea, rect clipArea)
		{
			if (!updated)
				return;
			
			Dpi dpi = DesktopDPI;
			int verticalDepth = (int)Font.RequestedSize;
			int rowHeight = font.GetLineHeight(verticalDepth, dpi) + RowMargin;
			
			float height;
			lock (padLock)
				height = diagnostics.Count * rowHeight;
			
			// Changes the height by the difference between the needed height and the current
			// content height, then shifts the position by the matching amount.
			Layout.AdjustAreaDimensions(DPIPixelToScreenConversion, 0, height - contentArea.h, true);
			Layout.AdjustAreaPositions(0, -(contentArea.y - (height - contentArea.h)));
		}

		private void HandleOnRender(TimeSpan deltaTime, rect contentArea)
		{
			Dpi dpi = DesktopDPI;
			int verticalDepth = (int)Font.RequestedSize;

			// Only rows inside the scroll panel's visible window are drawn, which keeps long lists
			// cheap to render.
			float scrollTop = scrollPanel.VerticalScrollValue;
			float scrollBottom = scrollTop + scrollPanel.VerticalPageSize;
			float rowHeight = font.GetLineHeight(verticalDepth, dpi) + RowMargin;
			
			// Each column's text starts 6 px right of its header cell's left edge.
			float codeLeft = headerGrid[1, 0].Left.ToPixels(this) + 6;
			float messageLeft = headerGrid[2, 0].Left.ToPixels(this) + 6;
			float resourceLeft = headerGrid[3, 0].Left.ToPixels(this) + 6;
			float lineLeft = headerGrid[4, 0].Left.ToPixels(this) + 6;
			float columnLeft = headerGrid[5, 0].Left.ToPixels(this) + 6;
			
			lock (padLock)
			{
				// One extra row is taken on each side of the window. Example: scrollTop 100, a 200
				// px page and 24 px rows give rows 3 up to, but not including, 13. The check below
				// then skips any row lying wholly outside.
				int rowStart = Math.Max(0, (int)(scrollTop / rowHeight) - 1);
				int rowEnd = Math.Min(diagnostics.Count, (int)(scrollBottom / rowHeight) + 1);

				for (int row = rowStart; row < rowEnd; row++)
				{
					float rowTop = row * rowHeight;
					DocumentDiagnostic message = diagnostics[row];

					if (rowTop + rowHeight < scrollTop || rowTop > scrollBottom) 
						continue;
					
					// Hover takes precedence over selection. Unhighlighted rows use MarginColour,
					// which is also used to paint over text that overflows a column.
					Colour backColor = MarginColour;
					if (ReferenceEquals(message, mouseOverDiagnostic))
					{
						backColor = MouseOverColour;
						Scene.DrawQuad(contentArea.left, rowTop, contentArea.w, rowHeight, backColor);
					} 
					else if (selectedDiagnostics.Contains(message))
					{
						backColor = HighlightColour;
						Scene.DrawQuad(contentArea.left, rowTop, contentArea.w, rowHeight, backColor);
					}
					
					// Integer division gives 4 px, half of RowMargin, placing the text centred in
					// the row padding.
					float textTop = rowTop + (RowMargin / 2);
					
					TextureRef icon = Icons[message.Severity];
					RenderTexture(icon, contentArea.left + (RowMargin * DPIPixelToScreenConversion), textTop, icon.width * DPIPixelToScreenConversion, icon.height * DPIPixelToScreenConversion, null, Colour.White);

					// Each column's overflow is covered by a plate drawn before the next column's
					// text, so the drawing order of the columns matters. A null code is shown as
					// "-".
					RenderBackPlate(Text.Draw((int)codeLeft, (int)textTop, message.Code ?? "-", font, verticalDepth, dpi, ContentColour), rowHeight, rowTop, codeLeft, messageLeft - 18, contentArea.right, backColor);
					RenderBackPlate(Text.Draw((int)messageLeft, (int)textTop, message.Message, font, verticalDepth, dpi, ContentColour), rowHeight, rowTop, messageLeft, resourceLeft - 18, contentArea.right, backColor);
					
					// Fits the asset icon into a 16 px square scaled by DPI while keeping its
					// aspect ratio. Example: a 32×64 sub-image at scale 1 becomes 8×16, offset 4
					// px to the right.
					if (AssetIconCache.TryGetOrCreate(message.SourceAsset, out TextureRef iconTexture, out irect subImage))
					{
						int iconSize = (int)(16 * DPIPixelToScreenConversion);
						int iconWidth, iconHeight, iconX, iconY;
						if (subImage.w < subImage.h)
						{
							iconWidth = (int)(((float)subImage.w / subImage.h) * iconSize);
							iconHeight = iconSize;
							iconX = (iconSize - iconWidth) / 2;
							iconY = 0;
						}
						else
						{
							iconWidth = iconSize;
							iconHeight = (int)(((float)subImage.h / subImage.w) * iconSize);
							iconX = 0;
							iconY = (iconSize - iconHeight) / 2;
						}
						
						RenderTexture(iconTexture, resourceLeft + iconX, textTop + iconY, iconWidth, iconHeight, subImage, StyleManager.DefaultFontIconColour);
					}
					
					// The asset name starts one row height plus 4 px after the column start,
					// leaving room for the icon drawn above.
					RenderBackPlate(Text.Draw((int)(resourceLeft + rowHeight + (RowMargin / 2)), (int)textTop, message.AssetName, font, verticalDepth, dpi, ContentColour), rowHeight, rowTop, resourceLeft + rowHeight + (RowMargin / 2), lineLeft - 18, contentArea.right, backColor);
					
					// Line and column are stored zero-based and shown one-based. The last column
					// has no back plate.
					RenderBackPlate(Text.Draw((int)lineLeft, (int)textTop, (message.StartLine + 1).ToString(), font, verticalDepth, dpi, ContentColour), rowHeight, rowTop, lineLeft, columnLeft - 18, contentArea.right, backColor);
					Text.Draw((int)columnLeft, (int)textTop, (message.StartColumn + 1).ToString(), font, verticalDepth, dpi, ContentColour);
				}
			}
		}
		
		/// <summary>
		/// The menu always offers Copy and Select All. The go-to and severity entries appear only
		/// when exactly one row is selected, and they capture that row when the menu is built.
		/// </summary>
		private void InvokeContextMenu()
		{
			ContextMenu contextMenu = new ContextMenu();
			contextMenu.AddEntry("Copy", null, "Copy", CopySelectedMessagesToClipboard);
			contextMenu.AddEntry("Select All", null, "Select All", SelectAll);
			
			DocumentDiagnostic message = (selectedDiagnostics.Count == 1) ? selectedDiagnostics.First() : null;
			if (message != null)
			{
				contextMenu.AddSeparator();
				contextMenu.AddEntry("Go to Issue", message.GoToInDocument);
				
				ContextMenu messageSeverityMenu = contextMenu.AddSubMenu($"Configure '{message.Code}' Severity");
				messageSeverityMenu.AddEntry("Error", () =>
				{
					// Changes the lint rule for this code in the settings and saves it at once.
					// The list only changes once diagnostics are regenerated and Refresh runs
					// again.
					TextEditorPanel.FeatherSettings.LintRule.Get(message.Code).Type = LintType.Error;
					TextEditorPanel.FeatherSettings.Save();
				});
				messageSeverityMenu.AddEntry("Warn", () =>
				{
					TextEditorPanel.FeatherSettings.LintRule.Get(message.Code).Type = LintType.Warn;
					TextEditorPanel.FeatherSettings.Save();
				});
				messageSeverityMenu.AddEntry("Suggestion", () =>
				{
					TextEditorPanel.FeatherSettings.LintRule.Get(message.Code).Type = LintType.Suggestion;
					TextEditorPanel.FeatherSettings.Save();
				});
				messageSeverityMenu.AddEntry("Ignore", () =>
				{
					TextEditorPanel.FeatherSettings.LintRule.Get(message.Code).Type = LintType.Ignore;
					TextEditorPanel.FeatherSettings.Save();
				});
				messageSeverityMenu.AddSeparator();
				// Opens the preferences tree at the entry for this code.
				messageSeverityMenu.AddEntry("Go To Preference", () => Command.execute("open_prefs_tree", new object[] { "cloud.Feather Settings.Message Severity." + message.Code }));
			}
			
			contextMenu.ActivateMenuAtMousePos(this);
		}

		/// <summary>
		/// If the drawn text is wider than its column (aLeft to bLeft), this paints from bLeft to
		/// cLeft in the row's back colour to hide the overflow. Text that fits leaves nothing to
		/// cover.
		/// </summary>
		private static void RenderBackPlate(float width, float height, float top, float aLeft, float bLeft, float cLeft, Colour backColor)
		{
			if (width > (bLeft - aLeft))
				Scene.DrawQuad(bLeft, top, cLeft - bLeft, height, backColor);
		}
		
		/// <summary>
		/// A null region maps the whole texture (UV 0 to 1). Otherwise the pixel region is
		/// converted to UVs. For example, x 16 and w 16 on a 64 px wide texture give u0 0.25 and u1
		/// 0.5. A null width or height falls back to the texture's pixel size.
		/// </summary>
		private static void RenderTexture(TextureRef texture, float x, float y, float? width, float? height, irect region, Colour color)
		{
			if (texture == null)
				throw new ArgumentNullException(nameof(texture));
			
			float textureWidth;
			float textureHeight;
			float u0, v0, u1, v1;
			if (region == null)
			{
				u0 = 0.0f;
				v0 = 0.0f;
				u1 = 1.0f;
				v1 = 1.0f;
			}
			else
			{
				textureWidth = texture.width;
				textureHeight = texture.height;

				u0 = region.x / textureWidth;
				v0 = region.y / textureHeight;
				u1 = (region.x + region.w) / textureWidth;
				v1 = (region.y + region.h) / textureHeight;
			}
			
			// Six vertices: two triangles form one quad.
			var builder = new PrimitiveBuilder<VertexFormatXYCUV>(ePrimType.TriangleList, 6, "Icon").SetTexture1(texture);
			RenderImage(builder,
				x, y,
				x + (width ?? texture.width), y + (height ?? texture.height),
				u0, v0, u1, v1, color);
			builder.End(true);
		}

		/// <summary>
		/// Corners are floored to whole pixels. The quad is emitted as two triangles, top-left,
		/// top-right, bottom-right and then bottom-right, bottom-left, top-left.
		/// </summary>
		private static void RenderImage(PrimitiveBuilder<VertexFormatXYCUV> builder, float left, float top, float right, float bottom, float u0, float v0, float u1, float v1, Colour col)
		{
			left = (float)Math.Floor(left);
			top = (float)Math.Floor(top);
			right = (float)Math.Floor(right);
			bottom = (float)Math.Floor(bottom);

			builder.AddXYCUV(left, top, col, u0, v0);
			builder.AddXYCUV(right, top, col, u1, v0);
			builder.AddXYCUV(right, bottom, col, u1, v1);
			       
			builder.AddXYCUV(right, bottom, col, u1, v1);
			builder.AddXYCUV(left, bottom, col, u0, v1);
			builder.AddXYCUV(left, top, col, u0, v0);
		}

		/// <summary>
		/// Sorts in place by the chosen key, with the asset name, start line and start column as
		/// tie-breakers. Descending modes reverse only the primary key, and the ties still sort
		/// ascending. A value matching no case leaves the order unchanged.
		/// </summary>
		private static void SortMessages(List<DocumentDiagnostic> diagnostics, DiagnosticSortBy sortByMethod)
		{
			Debug.Assert(diagnostics != null, nameof(diagnostics) + " != null");

			sortCount++;
			switch (sortByMethod)
			{
				case DiagnosticSortBy.Code:
					// This mode does not compare messages, so rows equal in code, asset and
					// position keep whatever order the sort gives them.
					diagnostics.Sort((x, y) =>
					{
						int result = string.Compare(x.Code, y.Code, StringComparison.Ordinal);
						result = result != 0 ? result : string.CompareOrdinal(x.AssetName, y.AssetName);
						result = result != 0 ? result : x.StartLine.CompareTo(y.StartLine);
						result = result != 0 ? result : x.StartColumn.CompareTo(y.StartColumn);
						return result;
					});
					break;
				case DiagnosticSortBy.CodeDescending:
					diagnostics.Sort((x, y) =>
					{
						int result = string.Compare(y.Code, x.Code, StringComparison.Ordinal);
						result = result != 0 ? result : string.CompareOrdinal(x.AssetName, y.AssetName);
						result = result != 0 ? result : x.StartLine.CompareTo(y.StartLine);
						result = result != 0 ? result : x.StartColumn.CompareTo(y.StartColumn);
						result = result != 0 ? result : string.Compare(x.Message, y.Message, StringComparison.InvariantCulture);
						return result;
					});
					break;
				case DiagnosticSortBy.Message:
					diagnostics.Sort((x, y) =>
					{
						int result = string.Compare(x.Message, y.Message, StringComparison.InvariantCulture);
						result = result != 0 ? result : string.CompareOrdinal(x.AssetName, y.AssetName);
						result = result != 0 ? result : x.StartLine.CompareTo(y.StartLine);
						result = result != 0 ? result : x.StartColumn.CompareTo(y.StartColumn);
						result = result != 0 ? result : string.Compare(x.Code, y.Code, StringComparison.Ordinal);
						return result;
					});
					break;
				case DiagnosticSortBy.MessageDescending:
					diagnostics.Sort((x, y) =>
					{
						int result = string.Compare(y.Message, x.Message, StringComparison.InvariantCulture);
						result = result != 0 ? result : string.CompareOrdinal(x.AssetName, y.AssetName);
						result = result != 0 ? result : x.StartLine.CompareTo(y.StartLine);
						result = result != 0 ? result : x.StartColumn.CompareTo(y.StartColumn);
						result = result != 0 ? result : string.Compare(x.Code, y.Code, StringComparison.Ordinal);
						return result;
					});
					break;
				case DiagnosticSortBy.Resource:
					diagnostics.Sort((x, y) =>
					{
						int result = string.CompareOrdinal(x.AssetName, y.AssetName);
						result = result != 0 ? result : x.StartLine.CompareTo(y.StartLine);
						result = result != 0 ? result : x.StartColumn.CompareTo(y.StartColumn);
						result = result != 0 ? result : string.Compare(x.Code, y.Code, StringComparison.Ordinal);
						result = result != 0 ? result : string.Compare(x.Message, y.Message, StringComparison.InvariantCulture);
						return result;
					});
					break;
				case DiagnosticSortBy.ResourceDescending:
					diagnostics.Sort((x, y) =>
					{
						int result = string.CompareOrdinal(y.AssetName, x.AssetName);
						result = result != 0 ? result : x.StartLine.CompareTo(y.StartLine);
						result = result != 0 ? result : x.StartColumn.CompareTo(y.StartColumn);
						result = result != 0 ? result : string.Compare(x.Code, y.Code, StringComparison.Ordinal);
						result = result != 0 ? result : string.Compare(x.Message, y.Message, StringComparison.InvariantCulture);
						return result;
					});
					break;
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
		private bool IsDiagnosticFiltered(DocumentDiagnostic diagnostic)
		{
			// Check if this message should be filtered by the text
			if (filterText != null && !CheckMessageMatchesFilterText(diagnostic))
				return true;
			
			// Check if this message should be filtered by severity
			return diagnostic.Severity switch
			{
				DocumentDiagnosticSeverity.None => true,
				DocumentDiagnosticSeverity.Error => filterErrors,
				DocumentDiagnosticSeverity.Warn => filterWarns,
				DocumentDiagnosticSeverity.Suggestion => filterSuggestions,
				_ => false
			};
		}

		/// <summary>
		/// A row matches if the filter appears anywhere in its code, message or asset name,
		/// ignoring case. Code uses ordinal comparison and is skipped when null. Message and asset
		/// name use invariant-culture comparison.
		/// </summary>
		private bool CheckMessageMatchesFilterText(DocumentDiagnostic diagnostic)
		{
			if (diagnostic.Code != null && diagnostic.Code.IndexOf(filterText, StringComparison.OrdinalIgnoreCase) >= 0)
				return true;

			if (diagnostic.Message.IndexOf(filterText, StringComparison.InvariantCultureIgnoreCase) >= 0)
				return true;

			if (diagnostic.AssetName.IndexOf(filterText, StringComparison.InvariantCultureIgnoreCase) >= 0)
				return true;
			
			return false;
		}

		/// <summary>
		/// Joins the path parts, resolves them against the GUI style path, and creates a texture
		/// from the loaded image.
		/// </summary>
		private static TextureRef LoadTexture(params string[] paths)
		{
			if (paths == null)
				throw new ArgumentNullException(nameof(paths));

			return TextureManager.Create(ImageManager.Load(GUIStyle.ResolveGUIPath(FileAPIPath.Combine(paths)), false));
		}
	}
}
