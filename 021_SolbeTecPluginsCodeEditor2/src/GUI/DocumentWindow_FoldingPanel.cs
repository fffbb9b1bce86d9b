/*
 * Builds one collapsible section of a document window as a grid with one column and four rows: a
 * header, top padding, the hosted editor gadget and bottom padding. Clicking the header's fold box
 * toggles IsCollapsed. That flag is stored as the hosted gadget's RequestDisabled, and each change
 * is reported to the owning window. The padding rows are sized in whole editor lines. Their
 * heights are recomputed after layout whenever the font or pad-line options change. Mouse events
 * on the padding rows are passed on to the hosted text editor, so clicks there move the cursor and
 * drags keep selecting. The panel and its header both subscribe to option changes, and each
 * unsubscribes in Destroy.
 */
using System.Linq;

using Graphics;
using Graphics.Text;

using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Graphics;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Styles;
using SolbeTec.Resources;
using SolbeTec.Plugins.CodeEditor2.Model;


namespace SolbeTec.Plugins.CodeEditor2.GUI
{
	public sealed class DocumentWindow_FoldingPanel : Grid
	{
		/// <summary>
		/// Owning window. Its ScrollPanel supplies scroll offsets and widths, its Resource decides
		/// the header's inherited and overridden markers, and it receives the toggle notification.
		/// </summary>
		public DocumentWindow Window { get; }
		
		/// <summary>
		/// Set only by AddChildGadget. IsCollapsed and the padding handlers dereference or focus
		/// it, so a child must be added before those are used.
		/// </summary>
		public GUIBase FocusGadget { get; private set; } = null;
		
		public bool IsCollapsed
		{
			get { return FocusGadget.RequestDisabled; }
			set
			{
				// Returning early on an unchanged value skips the relayout and the duplicate
				// toggle notification.
				if (IsCollapsed == value) return;
				
				FocusGadget.RequestDisabled = value;
				DirtyLayout();
				DirtyChildLayout();
				RequireRender = true;
				
				Window.ThrowFoldingPanelToggled(this, IsCollapsed);
			}
		}
		
		public DocumentWindow_FoldingPanel(DocumentWindow window, DocumentLink documentLink)
			: base(1, 4, "grid_container")
		{
			// Fails fast here because the renderers and the header read Window.ScrollPanel on
			// every frame.
			this.Window = (window == null ? throw new System.ArgumentNullException("window") : window);
			
			this.Left = GUIMeasurement.NativePixels(0);
			
			this.GridResizeMode = eGridResizeMode.Element;
			this.GUIFlags |= eGUIFlags.BlockMouseEvents;
			this.GUIFlags |= eGUIFlags.Bubbleup_ChildAutoscaled;
			this[0,2].GUIFlags |= eGUIFlags.Bubbleup_ChildAutoscaled;
			
			// MatchRule with a null scope yields the theme's default face, which is the face used
			// for all line-height maths in this file.
			TextEditorPanel.Theme.MatchRule(null, out _, out _, out HbFontFace defaultFace, out _);
			
			int lineHeight = defaultFace.GetLineHeight(TextEditorPanel.Theme.Font.Size, DesktopDPI);
			
			this.GridColumnLayout[0] = new GridLayout(1f, eGridLayoutMode.Star);
			
			// Row 0 holds the header, row 1 the top padding, row 2 the hosted gadget and row 3 the
			// bottom padding. The padding rows are in pixels; for example, a line height of 18 and
			// PrecedingPadLines of 2 gives a top pad of 36.
			this.GridRowLayout[0] = new GridLayout(0f, eGridLayoutMode.Star);
			this.GridRowLayout[1] = new GridLayout(lineHeight * TextEditorPanel.Options.PrecedingPadLines, eGridLayoutMode.Pixels);
			this.GridRowLayout[2] = new GridLayout(1f, eGridLayoutMode.Star);
			this.GridRowLayout[3] = new GridLayout(lineHeight * TextEditorPanel.Options.FollowingPadLines, eGridLayoutMode.Pixels);
			
			HeaderGadget header = new HeaderGadget(documentLink, this);
			header.OnKeyDown.DoEveryTime(window.DocumentWindow_OnKeyDown);
			this[0,0].AddChildGadget(header);
			
			// Both padding rows draw the editor's gutter frame so the gutter appears unbroken
			// above and below the text. Only the bottom row also draws the read-only overlay,
			// after its other rendering.
			this[0,3].OnPostRender.DoEveryTime(RenderReadOnlyOverlay);
			this[0,1].OnRender.DoEveryTime(RenderEmptyGutter);
			this[0,3].OnRender.DoEveryTime(RenderEmptyGutter);
			// The padding rows swallow mouse events themselves; the handlers below decide which of
			// them reach the editor.
			this[0,1].GUIFlags |= eGUIFlags.BlockMouseEvents;
			this[0,1].OnMouseDown.DoEveryTime(TopPadding_OnMouseDown);
			this[0,3].GUIFlags |= eGUIFlags.BlockMouseEvents;
			this[0,3].OnMouseDown.DoEveryTime(BottomPadding_OnMouseDown);
			this[0,3].OnMouseUp.DoEveryTime(BottomPadding_OnMouseUp);
			this[0,3].OnMouseMove.DoEveryTime(BottomPadding_OnMouseMove);
			
			// Removed in Destroy; otherwise option changes would keep calling into a destroyed
			// panel.
			TextEditorPanel.Options.OnChange.DoEveryTime(Options_OnChange);
		}
		
		private void Options_OnChange(System.Collections.Generic.List<string> changed)
		{
			// Only the font and the two pad-line settings change the row heights; other option
			// keys are ignored.
			if (!changed.Any(x => x == "cloud.Code Editor 2.Theme.font"
				|| x == "cloud.Code Editor 2.PrecedingPadLines"
				|| x == "cloud.Code Editor 2.FollowingPadLines"))
				return;
			
			// The recalculation is queued to run once after the next layout pass, using the theme
			// and options as they are at that time.
			WindowManager.OnPostLayout.DoOnce(() =>
			{
				TextEditorPanel.Theme.MatchRule(null, out _, out _, out HbFontFace defaultFace, out _);
				
				int lineHeight = defaultFace.GetLineHeight(TextEditorPanel.Theme.Font.Size, DesktopDPI);
				
				GridRowLayout[1] = new GridLayout(lineHeight * TextEditorPanel.Options.PrecedingPadLines, eGridLayoutMode.Pixels);
				GridRowLayout[3] = new GridLayout(lineHeight * TextEditorPanel.Options.FollowingPadLines, eGridLayoutMode.Pixels);
				
				DirtyLayout();
			});
		}
		
		public override void Destroy()
		{
			TextEditorPanel.Options.OnChange.Remove(Options_OnChange);
			base.Destroy();
		}
		
		private void TopPadding_OnMouseDown(float mousex, float mousey, eMouseButtons buttons)
		{
			if (FocusGadget is TextEditorPanel editor)
			{
				editor.Selection.Cancel();
				editor.Cursor.Set(0, 0, eCursorMode.Line);
			}
			
			SolbeTec.IDE.WindowManager.SetFocus(FocusGadget, true);
		}
		
		/// <summary>
		/// Focus is set before the cursor moves. int.MaxValue is passed for both coordinates
		/// instead of a computed end position, and the mouse-down is then re-thrown on the editor
		/// with the same coordinates so its own click handling runs.
		/// </summary>
		private void BottomPadding_OnMouseDown(float mouseX, float mouseY, eMouseButtons buttons)
		{
			SolbeTec.IDE.WindowManager.SetFocus(FocusGadget, true);
			
			if (FocusGadget is TextEditorPanel editor)
			{
				editor.Selection.Cancel();
				editor.Cursor.Set(int.MaxValue, int.MaxValue, eCursorMode.Line);
				editor.OnMouseDown.Throw(mouseX, mouseY, buttons);
			}
		}
		
		private void BottomPadding_OnMouseUp(float mouseX, float mouseY, eMouseButtons buttons)
		{
			//	Normally a click in the empty padding region at the bottom of the window
			//	will just cancel the active selection. But if the user is holding shift,
			//	we want to extend the selection.
			//	In order to trick the ExtendSelect flag in TextEditorPanel_Input into
			//	thinking that the mouse event actually happened in the padding element,
			//	we set the SysFlags to match temporarily before we throw OnMouseUp.
			//	
			if (FocusGadget is TextEditorPanel editor)
			{
				// The editor's own flags are saved and restored straight after the throw, so the
				// padding row's flags only affect this one mouse-up.
				eSysFlags sysFlags = editor.SysFlags;
				editor.SysFlags = this[0,3].SysFlags;
				editor.OnMouseUp.Throw(mouseX, mouseY, buttons);
				editor.SysFlags = sysFlags;
			}
		}
		
		private void BottomPadding_OnMouseMove(float mouseX, float mouseY, eMouseButtons buttons)
		{
			//	Normally a click+drag in the empty padding region at the bottom
			//	of the window will not cause a text selection. But if the user is
			//	holding the mouse button down, dragging the mouse out of the text
			//	editor rect seems a natural thing to do when selecting text.
			//	Technically this is a workaround for this ux detail.
			//	DragSelectMouseState is propagated throughout the editors state handler.
			//	
			if (FocusGadget is TextEditorPanel editor)
			{
				// Moves are forwarded only while the padding row reports a drag-select, so plain
				// hovering over the padding does not touch the selection.
				if ((this[0, 3].SysFlags & eSysFlags.DragSelectMouseState) != 0)
				{
					editor.OnMouseMove.Throw(mouseX, mouseY, buttons);
				}
			}
		}
		
		
		/// <summary>
		/// Children go into the editor cell (0,2), not the grid itself, and the most recent child
		/// becomes FocusGadget. Adding a second child leaves the first in the cell but no longer
		/// referenced here.
		/// </summary>
		public override void AddChildGadget(GUIBase _gadget, int _index = -1)
		{
			this[0, 2].AddChildGadget(_gadget, _index);
			FocusGadget = _gadget;
		}
		
		
		private void RenderEmptyGutter(System.TimeSpan deltaTime, rect contentArea)
		{
			if (this.FocusGadget is TextEditorPanel editor)
			{
				// Offsetting by the horizontal scroll matches the header's render offset, so the
				// gutter frame lines up across header, padding and editor.
				contentArea.x += Window.ScrollPanel.HorizontalScrollValue;
				
				editor.RenderGutterFrame(contentArea, editor.Focused);
			}
		}
		
		void RenderReadOnlyOverlay(System.TimeSpan deltaTime, rect contentArea)
		{
			if (this.FocusGadget is TextEditorPanel editor && editor.Document.Lines.ReadOnly)
			{
				// The overlay is drawn over the panel's whole content rect rather than just the
				// bottom padding row it is hooked to.
				editor.RenderReadOnlyOverlay(deltaTime, this.AbsoluteContentRect);
			}
		}
		
		
		public void Toggle()
		{
			IsCollapsed = !IsCollapsed;
		}
		
		/// <summary>
		/// Header row that draws the fold box, the optional document icon, the label, a lock icon
		/// for read-only documents, the inherited or overridden markers and a trailing divider
		/// line. It also handles hover, toggling and the override menu.
		/// </summary>
		sealed class HeaderGadget : GUIBase, IImageLoadCompletionListener
		{
			/// <summary>
			/// Recomputed from the current theme on every access, so it follows font changes
			/// without caching.
			/// </summary>
			float LineHeight { get {
				TextEditorPanel.Theme.MatchRule(null, out _, out _, out HbFontFace defaultFace, out _);
				return defaultFace.GetLineHeight(TextEditorPanel.Theme.Font.Size, DesktopDPI);
			}}
			
			/// <summary>
			/// The hover flags are written by the mouse-move handler and read by render and
			/// mouse-down. width is the last rendered content extent plus slack, and it widens the
			/// hover area.
			/// </summary>
			bool isHovering, isEventHovering;
			float width;
			
			/// <summary>
			/// These two are mutually exclusive, and both stay false unless the event is found in
			/// the object's inheritance chain.
			/// </summary>
			readonly bool isInheritedEvent, isOverriddenEvent;
			readonly bool isReadOnly;
			readonly string label;
			readonly IconTTF fontIcon;
			readonly DocumentLink documentLink;
			readonly DocumentWindow_FoldingPanel foldingPanel;
			
			readonly GUIMeasurement foldAreaMargin = new GUIMeasurement(4, eGUIMeasurementMode.DpiPixels);
			readonly GUIMeasurement foldAreaWidth = new GUIMeasurement(11, eGUIMeasurementMode.DpiPixels);
			readonly GUIStyle codeFoldPlus = new GUIStyle();
			readonly GUIStyle codeFoldPlusOver = new GUIStyle();
			readonly GUIStyle codeFoldMinus = new GUIStyle();
			readonly GUIStyle codeFoldMinusOver = new GUIStyle();
			
			/// <summary>
			/// Reused as a scratch rect during rendering. When the event is inherited, it ends each
			/// frame at the marker's icon position, which both mouse handlers then use for
			/// hit-testing.
			/// </summary>
			readonly rect quad;
			readonly rect fullRegion;
			readonly OverrideEventContextMenu menu;
			
			static readonly IconTTF fontIconDownArrow;
			static readonly TextureRef parentIcon;
			static readonly TextureRef overrideIcon;
			static readonly TextureRef lockIcon;
			
			static readonly Colour DefaultColor = new Colour(62, 184, 230, 255);
			
			/// <summary>
			/// Icons load once for all headers. The down arrow glyph is shared and fixed at size 7.
			/// </summary>
			static HeaderGadget()
			{
				parentIcon = TextureManager.Create(ImageManager.Load(GUIStyle.ResolveGUIPath(FileAPIPath.Combine("Images", "MenuIcons", "icon_IDE_parent.png")), false));
				overrideIcon = TextureManager.Create(ImageManager.Load(GUIStyle.ResolveGUIPath(FileAPIPath.Combine("Images", "MenuIcons", "icon_IDE_overridden.png")), false));
				lockIcon = TextureManager.Create(ImageManager.Load(GUIStyle.ResolveGUIPath(FileAPIPath.Combine("Window", "Lock32.png")), false));
				
				fontIconDownArrow = global::Graphics.IconTTF.FromString("[\"General_IDE_Icons\", \"IDE_icon_arrow_down\"]");
				fontIconDownArrow.FontSize = 7;
			}
			
			public HeaderGadget(DocumentLink documentLink, DocumentWindow_FoldingPanel foldingPanel)
			{
				this.documentLink = documentLink ?? throw new System.ArgumentNullException("documentLink");
				this.foldingPanel = foldingPanel ?? throw new System.ArgumentNullException("foldingPanel");
				this.label = Language.GetString(documentLink.Name, documentLink.NameArguments);
				
				if (documentLink.Resource is GMEvent gmEvent
					&& foldingPanel.Window.Resource is GMObject gmObject
					&& gmObject.FindInheritedEvent(gmEvent, out GMObject foundInObject) != null)
				{
					// An event found through inheritance counts as inherited when its parent is
					// another object, and as overridden when it belongs to this window's resource.
					isInheritedEvent = gmEvent.parent != foldingPanel.Window.Resource;
					isOverriddenEvent = !isInheritedEvent;
				}
				
				if (documentLink.IconPath != null)
				{
					fontIcon = IconTTF.FromString(documentLink.IconPath);
					fontIcon.FontSize++;
				}
				
				if (isInheritedEvent)
				{
					// Created only for inherited events; every use of menu is guarded by
					// isInheritedEvent.
					menu = new OverrideEventContextMenu(documentLink.Resource, foldingPanel, foldingPanel.Window);
				}
				
				Document document = DocumentManager.FindDocument(documentLink.Resource);
				// Captured once; a missing document counts as writable, and later read-only
				// changes are not reflected in the lock icon.
				this.isReadOnly = document != null && document.Lines.ReadOnly;
				
				float lineHeight = LineHeight;
				
				// Initial marker rect used until the first render repositions it. A line height of
				// 20 gives a 14 by 14 square.
				quad = new rect(0, 0, lineHeight - 6, lineHeight - 6, true);
				fullRegion = new rect(0, 0, 32, 32, false);
				
				MinWidth = GUIMeasurement.DpiPixels(320); //	bootstrap min width so that the HeaderGadget is not 0 width on init.
				Width = GUIMeasurement.Percentage(100);
				// The pixel line height is divided by the DPI conversion because this measurement
				// is in DPI pixels.
				Height = new GUIMeasurement(lineHeight / DPIPixelToScreenConversion, eGUIMeasurementMode.DpiPixels);
				
				codeFoldPlus.StyleName = "text_editor_code_fold_plus";
				codeFoldPlusOver.StyleName = "text_editor_code_fold_plus_over";
				codeFoldMinus.StyleName = "text_editor_code_fold_minus";
				codeFoldMinusOver.StyleName = "text_editor_code_fold_minus_over";
				
				this.OnClientRender.DoEveryTime(DocumentFoldingGadget_Render);
				this.OnMouseMove.DoEveryTime(DocumentFoldingGadget_MouseMoveEvent);
				this.OnMouseDown.DoEveryTime(DocumentFoldingGadget_MouseDownEvent);
				this.OnFocus.DoEveryTime(DocumentFoldingGadget_OnFocus);
				
				foldingPanel.Window.ScrollPanel.OnLayoutUpdate.DoEveryTime(ScrollPanel_OnLayoutUpdate);
				TextEditorPanel.Options.OnChange.DoEveryTime(Options_OnChange);
			}
			
			private void Options_OnChange(System.Collections.Generic.List<string> changed)
			{
				// Only the font affects the header's height; the pad-line options matter only to
				// the panel rows.
				if (!changed.Contains("cloud.Code Editor 2.Theme.font"))
					return;
				
				WindowManager.OnPostLayout.DoOnce(() =>
				{
					Height = new GUIMeasurement(LineHeight, eGUIMeasurementMode.Pixels);
					DirtyLayout();
				});
			}
			
			public override void Destroy()
			{
				TextEditorPanel.Options.OnChange.Remove(Options_OnChange);
				base.Destroy();
			}
			
			private void ScrollPanel_OnLayoutUpdate(bool __updated, rect __contentarea, rect __cliparea)
			{
				// Taking the larger of the scrollable width and the visible width keeps the header
				// spanning the full scroll area, even when the content is narrower than the view.
				float newWidth = System.Math.Max(foldingPanel.Window.ScrollPanel.TotalScrollAreaRect.w,
					foldingPanel.Window.ScrollPanel.AbsoluteContentRect.w);
				
				this.MinWidth = new GUIMeasurement(newWidth, eGUIMeasurementMode.Pixels);
			}
			
			private void DocumentFoldingGadget_OnFocus(bool focus)
			{
				//	Make sure to redraw when focus changes so that the header is
				//	guaranteed to be coloured correctly.
				RequireRender = true;
			}
			
			private void DocumentFoldingGadget_MouseDownEvent(float mousex, float mousey, eMouseButtons buttons)
			{
				// The hit box is the marker rect grown 3 pixels left and up, and by 13 DPI-scaled
				// pixels right to cover the arrow. It is the same test the mouse-move handler uses
				// for isEventHovering.
				if (isInheritedEvent
					&& (buttons & eMouseButtons.Left) != 0
					&& mousex >= quad.left - 3
					&& mousex <  quad.right + 13 * DPIPixelToScreenConversion
					&& mousey >= quad.top - 3
					&& mousey <= quad.bottom)
				{
					// The menu opens one line below the marker, converted to desktop coordinates
					// by adding the absolute content origin.
					menu.ActivateMenuAtDesktopPos((int)(quad.x + AbsoluteContentRect.x), (int)(quad.y + LineHeight + AbsoluteContentRect.y));
				}
				else if (isHovering)
				{
					if ((buttons & eMouseButtons.Left) != 0)
					{
						foldingPanel.Toggle();
					}
					else if ((buttons & eMouseButtons.Right) != 0)
					{
						// A right click needs the window's resource to offer a context command.
						// Inherited events get the override menu at the mouse instead of running
						// that command.
						if (foldingPanel.Window.Resource is IProvideText provideText
						    && provideText.DocumentContextMenuCommand != null)
						{
							if (isInheritedEvent)
							{
								menu.ActivateMenuAtMousePos();
							}
							else
							{
								provideText.DocumentContextMenuCommand.execute(documentLink.Resource, foldingPanel);
							}
						}
					}
				}
			}
			
			private void DocumentFoldingGadget_MouseMoveEvent(float mousex, float mousey, eMouseButtons buttons)
			{
				// Hover spans from x 0 to the child area's x plus the larger of the last rendered
				// width and the fold box width plus 2, over one line from the child area's top.
				// For example, a width of 300 beats a fold width of 13.
				rect childArea = base.Layout.GetRelativeAreaRect(1);
				
				float mouseRelX = mousex;
				float mouseRelY = mousey;
				float foldRowWidth = foldAreaWidth.ToPixels(this) + 2;
				float maxWidth = System.Math.Max(width, foldRowWidth);
				
				bool prevHover = isHovering;
				
				isHovering = (   mouseRelX >= 0
					&& mouseRelX < childArea.x + maxWidth
					&& mouseRelY >= childArea.top
					&& mouseRelY <= childArea.top + LineHeight);
				
				if (prevHover != isHovering)
					RequireRender = true;
				
				
				bool prevEventHover = isEventHovering;
				
				isEventHovering = (isInheritedEvent
					&& mouseRelX >= quad.left - 3
					&& mouseRelX <  quad.right + 13 * DPIPixelToScreenConversion
					&& mouseRelY >= quad.top - 3
					&& mouseRelY <= quad.bottom);
				
				if (prevEventHover != isEventHovering)
					RequireRender = true;
				
				// Over the marker, row hover is cleared, so the fold box drops its hover style and
				// the click goes to the marker branch.
				if (isEventHovering)
				{
					isHovering = false;
				}
			}
			
			private void DocumentFoldingGadget_Render(System.TimeSpan deltaTime, rect contentArea)
			{
				float foldRowWidth = foldAreaWidth.ToPixels(this);
				float foldBoxHeight = codeFoldPlus.Height.ToPixels(this);
				float foldMargin = foldAreaMargin.ToPixels(this);
				float foldBoxTop = contentArea.y;
				// Starts at the scroll offset plus half the margin. It is moved to the editor's
				// fold rail when one exists, so the box aligns with the editor's own fold markers.
				float foldBoxX = foldingPanel.Window.ScrollPanel.HorizontalScrollValue + contentArea.x + foldMargin / 2;
				
				float offsetX = foldBoxX;
				
				Desktop desktop = FindDesktop();
				float scale = desktop.DpiXFactor;
				Dpi iconDpi = desktop.DpiX;
				
				float lineHeight = LineHeight;
				
				if (foldingPanel.FocusGadget is TextEditorPanel textEditor)
				{
					//	Plot an offset in the gadgets rendering in order
					//	to account for the text editor's gutter.
					contentArea.x += foldingPanel.Window.ScrollPanel.HorizontalScrollValue;
					textEditor.RenderGutterFrame(contentArea, textEditor.Focused);
					if (textEditor.GetGutterRail(TextEditorPanel.GutterRailId.Fold) is TextEditorPanel.GutterRail foldRail)
					{
						foldBoxX = offsetX + foldRail.X;
					}
				}
				
				// Centres the fold box vertically in the line. For example, a line of 20 and a box
				// of 9 gives an offset of 5.5, truncated to 5.
				int boxTop = (int)(foldBoxTop + (lineHeight - foldBoxHeight) / 2);
				
				GUIStyle subStyle;
				
				if (foldingPanel.IsCollapsed)
				{
					subStyle = isHovering ? codeFoldPlusOver : codeFoldPlus;
				}
				else
				{
					subStyle = isHovering ? codeFoldMinusOver : codeFoldMinus;
					
					// When expanded, a background quad sits behind the minus box and takes the
					// divider colour only while hovering.
					Colour tmDivider = isHovering ? TextEditorPanel.Theme.TmTheme.GutterDivider : TextEditorPanel.Theme.TmTheme.Background;
					
					Scene.DrawQuad(foldBoxX, boxTop, foldRowWidth, foldBoxHeight, tmDivider);
				}
				
				//	Vertical divider
				Scene.DrawQuad(foldBoxX + foldRowWidth / 2, foldBoxTop - lineHeight, 1f, lineHeight + 2, TextEditorPanel.Theme.TmTheme.GutterDivider);
				
				subStyle.Frame.RenderFrame(
					foldBoxX, boxTop, foldRowWidth, foldBoxHeight,
					subStyle.ContentColour, DPIPixelToScreenConversion
				);
				
				
				//	Document window nodes ignore what's in text mate colours and override with this colour instead.
				TextEditorPanel.Theme.MatchRule(null,
					out _, out _, out HbFontFace font, out _);
				
				// The theme colour may be null, and the bold face may be missing; each falls back
				// below.
				Colour textCol = TextEditorPanel.Theme.TmTheme.GutterDocumentDivider;
				HbFontFace f = HbFontManager.GetFont(font.FaceInfo.FullName , SharpFont.StyleFlags.Bold);
				
				if (textCol == null)
				{
					textCol = DefaultColor;
				}
				
				if (f == null)
				{
					f = HbFontManager.DefaultFace;
				}
				
				// The text is dimmed to 0.8 alpha when the section is collapsed, or when neither
				// the header nor the hosted gadget has focus.
				if (foldingPanel.IsCollapsed || (!HasFocus && foldingPanel.FocusGadget?.HasFocus != true))
				{
					//	Cheeky way to lower the alpha on this colour
					textCol = new Colour(textCol);
					textCol.alphaf = 0.8f;
				}
				
				// startX keeps the left edge so the trailing divider width can subtract everything
				// drawn after it.
				float startX = offsetX;
				offsetX = foldBoxX + foldAreaWidth.ToPixels(this) + 9;
				
				if (fontIcon != null)
				{
					HbFontFace iconFont = HbFontManager.GetFont(fontIcon.FontName);
					// Text.Draw's return value is added as the horizontal advance, so each element
					// starts where the previous one ended.
					offsetX += global::Graphics.Text.Text.Draw((int)offsetX, (int)(foldBoxTop + lineHeight / 6), ((char)fontIcon.Glyph).ToString(), iconFont, TextEditorPanel.Theme.Font.Size, iconDpi, textCol);
					offsetX += 8;
				}
				
				offsetX += global::Graphics.Text.Text.Draw((int)offsetX, (int)foldBoxTop - 1, label, f, TextEditorPanel.Theme.Font.Size, iconDpi, textCol);
				
				// The extra 120 pixels past the label widen the hover area used by the mouse-move
				// handler.
				width = offsetX + 120;
				
				if (isReadOnly)
				{
					offsetX += 6;
					
					// When the event is also inherited, the marker code below overwrites this
					// position, so hit-testing still follows the marker.
					quad.x = offsetX;
					quad.y = foldBoxTop;
					quad.w = 16 * scale;
					quad.h = 16 * scale;
					Scene.DrawTexturedQuadRegion(lockIcon, quad, fullRegion, new Colour(97, 97, 97, 255));
					
					offsetX += quad.w;
				}
				
				offsetX += 13;
				
				
				if (isInheritedEvent)
				{
					//	Glow from the quad's edges when hovering over to contextualise
					quad.x = offsetX + 3;
					quad.y = foldBoxTop + 2;
					quad.w = lineHeight - 4;
					quad.h = quad.w;
					
					if (isEventHovering)
					{
						// The marker box is one line plus 13 scaled pixels wide. The icon, the
						// separator and the arrow are drawn inside it, with the arrow in the extra
						// width.
						Scene.DrawQuad(offsetX, foldBoxTop, lineHeight + 13 * scale, lineHeight + 2 * scale, new Colour(255, 255, 255, 80));
					}
					
					//	Border
					Scene.DrawBox(offsetX, foldBoxTop, lineHeight + 13 * scale, lineHeight, Colour.Gray, null, 1);
					
					//	"Divider"
					Scene.DrawLine(offsetX + lineHeight + 2 * scale, foldBoxTop + 2 * scale, offsetX + lineHeight + 2 * scale, foldBoxTop + lineHeight, 1, Colour.Gray);
					
					//	Icon
					Scene.DrawTexturedQuadRegion(parentIcon, quad, fullRegion, textCol);
					
					//	Arrow icon
					HbFontFace filterDownArrowFont = HbFontManager.GetFont(fontIconDownArrow.FontName);
					global::Graphics.Text.Text.Draw((int)(offsetX + lineHeight + 4 * scale), (int)(foldBoxTop + lineHeight / 2 - 3 * scale), ((char)fontIconDownArrow.Glyph).ToString(), filterDownArrowFont, (int)(5 * scale), iconDpi, Colour.Gray);
					
					//	Spacing
					offsetX += lineHeight;
					offsetX += 12 + 13 * scale;
					
					// The one-pixel shift moves the trailing divider down. The override icon is
					// never drawn in the same frame, because the two flags exclude each other.
					foldBoxTop += 1;
				}
				
				
				if (isOverriddenEvent)
				{
					quad.x = offsetX;
					quad.y = foldBoxTop + 3;
					quad.w = 12 * scale;
					quad.h = 12 * scale;
					
					Scene.DrawTexturedQuadRegion(overrideIcon, quad, fullRegion, textCol);
					
					offsetX += quad.w;
					
					offsetX += 12;
				}
				
				// At least one pixel, rounded up with DPI; for example, a scale of 1.5 gives 2.
				float dividerHeight = System.Math.Max(1, (float)System.Math.Ceiling(1f * scale));
				
				// The divider fills the visible clip width minus the drawn content and 12 pixels
				// of margin. For example, a clip of 800 with 300 of content gives 488.
				float dividerWidth = foldingPanel.Window.ScrollPanel.AbsoluteClipRect.w - (offsetX - startX) - 12;
				Scene.DrawQuad(offsetX, foldBoxTop + lineHeight / 2, dividerWidth, dividerHeight, textCol);
			}
		}
	}
}
