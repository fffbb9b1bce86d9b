/*
 * Draws a vertical scroll bar for a document window that can also render a minimap of the editors'
 * text into an off-screen render target, overlay diagnostic marks, and show a hover popup
 * previewing the text under the mouse. Document edits, folding, settings, layout and active-panel
 * events all go through FlagRefreshMap, which turns them into a single RefreshMapRegion call after
 * the next window-manager layout pass. RefreshMapRegion draws each visible line mapLineHeight
 * pixels tall and stores mMapTop and mMapContentHeight. The render, mouse and preview code reuse
 * those two values to convert between map pixels and scroll offsets. The preview popup is created
 * or destroyed to match its setting, and a timer shows it once the mouse rests over the bar with
 * no button held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;
using SolbeTec.GUI.Styles;
using SolbeTec.Graphics;
using SolbeTec.Plugins.CodeEditor2.Buffer;
using SolbeTec.Plugins.CodeEditor2.Model;
using SolbeTec.Resources;

namespace SolbeTec.Plugins.CodeEditor2.GUI
{
	internal class TextEditorPanelVerticalScrollBar : ScrollBar, IGadget
	{
		/// <summary>
		/// Popup size in native pixels, applied in CreatePreviewTooltip.
		/// </summary>
		const int PreviewWidth = 400;
		const int PreviewHeight = 120;
		/// <summary>
		/// Null whenever the preview tooltip setting is off or DestroyPreviewTooltip has run.
		/// </summary>
		PopupWindow previewWindow;
		Timers.IntervalTimer windowDisplayTimer;
		/// <summary>
		/// True from DisplayPreviewWindow until DismissPreviewWindow, so the popup is never
		/// activated or deactivated twice.
		/// </summary>
		bool isPreviewActive;
		bool isMouseIn;
		bool mapGrabbed;
		/// <summary>
		/// Distance from the click to the slider's centre, subtracted during a drag so the slider
		/// keeps the grip point under the mouse.
		/// </summary>
		float mapGrabOffset;
		/// <summary>
		/// Snapshot of the scroll panel size and scroll value taken at the end of each map refresh,
		/// compared later to decide whether another refresh is needed.
		/// </summary>
		int prevScrollPanelW, prevScrollPanelH;
		float prevScrollV;
		/// <summary>
		/// Vertical offset of the map content in DPI pixels; zero, or negative when the map is
		/// taller than the bar and has been scrolled.
		/// </summary>
		float mMapTop;
		/// <summary>
		/// Starts at -1 until the first refresh stores the total map height in DPI pixels.
		/// </summary>
		float mMapContentHeight = -1;
		/// <summary>
		/// True while a deferred refresh is queued; stops FlagRefreshMap from queueing a second
		/// callback.
		/// </summary>
		bool mapNeedsRefresh;
		/// <summary>
		/// Reused by every preview render, which calls Reset before drawing and End after.
		/// </summary>
		readonly global::Graphics.Text.Text.BatchState textBatch;
		/// <summary>
		/// Each document line takes 3 pixels of height in the map.
		/// </summary>
		const int mapLineHeight = 3;
		
		/// <summary>
		/// Created only by RefreshMapRegion and disposed whenever the mode changes; in Bar mode it
		/// stays null, so ScrollBar_OnRender draws no map.
		/// </summary>
		public TextureRef ContentAreaRenderTarget { get; private set; }
		
		readonly DocumentWindow documentWindow;
		readonly ScrollPanel scrollPanel;
		
		/// <summary>
		/// Shared by all instances and filled by the first constructor; severity None has no entry
		/// because ScrollBar_OnPostRender skips it.
		/// </summary>
		static Dictionary<DocumentDiagnosticSeverity, Colour> colors;

		/// <summary>
		/// Ratio of a map line to an editor line, e.g. 3 / 18 = 0.1667 for an 18-pixel font line,
		/// so 600 pixels of editor content take 100 map pixels.
		/// </summary>
		float MapLineScale
		{
			get
			{
				Dpi dpi = DesktopDPI;
				global::Graphics.Text.HbFontFace font;
				TextEditorPanel.Theme.MatchRule(null, out _, out _, out font, out _);
				int lineHeight = font.GetLineHeight(TextEditorPanel.Theme.Font.Size, dpi);
				return (float)mapLineHeight / lineHeight;
			}
		}
		
		public TextEditorPanelVerticalScrollBar(DocumentWindow documentWindow, ScrollPanel scrollPanel)
		: base(eGUIDirection.Vertical, "scrollbar")
		{			
			this.documentWindow = documentWindow ?? throw new ArgumentNullException(nameof(documentWindow));
			this.scrollPanel = scrollPanel ?? throw new ArgumentNullException(nameof(scrollPanel));

			ScrollBarFlags |= eScrollBarFlags.DRAW_BAR;

			textBatch = new global::Graphics.Text.Text.BatchState();
			
			// Initialize colors dictionary
			colors ??= new Dictionary<DocumentDiagnosticSeverity, Colour> {
				{ DocumentDiagnosticSeverity.Error, new Colour(212, 12, 13, 255) },
				{ DocumentDiagnosticSeverity.Warn, new Colour(232, 232, 53, 255) },
				{ DocumentDiagnosticSeverity.Suggestion, new Colour(86, 192, 242, 255) }
			};
			
			// Customize rendering
			GUIBase panel = new GUIBase
			{
				StyleName = "scroll_bar",
				ContentColour = Colour.White,
				Right = GUIMeasurement.DpiPixels(0),
				Width = GUIMeasurement.DpiPixels(14)
			};
			// The inner panel still draws the base scroll bar content, so the standard track stays
			// visible beside the map.
			panel.OnRender.DoEveryTime(base.RenderContent);
			AddChildGadget(panel, 0);

			// Right insets keep the buttons, slider, thumb and bar inside the 14-DPI-pixel strip
			// at the right edge, leaving the rest of Width for the map.
			ScrollButtons[0].Right = GUIMeasurement.DpiPixels(3);
			ScrollButtons[1].Right = GUIMeasurement.DpiPixels(3);			
			Slider.Right = GUIMeasurement.DpiPixels(0);			
			Slider.Thumb.Right = GUIMeasurement.DpiPixels(2);
			Slider.Bar.Right = GUIMeasurement.DpiPixels(2);
			Slider.Bar.ContentColour = Colour.White;
			Slider.Width = GUIMeasurement.DpiPixels(14);

			Slider.ContextMenu = new ContextMenu();
			Slider.ContextMenu.AddEntry("Go To Preferences", () =>
			{
				// Opens the preferences tree at the scroll bar mode setting.
				Command.execute("open_prefs_tree", "cloud.Code Editor 2.VerticalScrollBarMode");
			});

			// Add handlers
			OnClientRender.DoEveryTime(ScrollBar_OnRender);
			OnPostClientRender.DoEveryTime(ScrollBar_OnPostRender);
			OnMouseDown.DoEveryTime(ScrollBar_OnMouseDown);
			OnMouseUp.DoEveryTime(ScrollBar_OnMouseUp);
			OnMouseMove.DoEveryTime(ScrollBar_OnMouseMove);
			Slider.OnSliderValueChanged.DoEveryTime(Slider_OnSliderValueChanged);

			// Only window-wide events are subscribed here; per-document handlers are attached when
			// a panel becomes active.
			TextEditorPanel.Options.OnChange.DoEveryTime(TextEditorPanel_OnSettingsChange);
			documentWindow.Workspace.OnActivePanelChanged.DoEveryTime(DocumentWindow_OnActivePanelChanged);
			documentWindow.OnFoldingPanelToggled.DoEveryTime(DocumentWindow_OnFoldingPanelToggled);
			scrollPanel.OnPostLayoutUpdate.DoEveryTime(ScrollPanel_LayoutUpdate);

			// Sets Width and queues the first map refresh; CreatePreviewTooltip does nothing when
			// the preview setting is off.
			UpdateLayoutForMode();
			
			CreatePreviewTooltip();
		}
		
		/// <summary>
		/// Moves the document and folding subscriptions from the old panel to the new one, so only
		/// edits in the active panel refresh the map. Button and mouse-move steps scroll one line,
		/// and each wheel step scrolls three.
		/// </summary>
		void DocumentWindow_OnActivePanelChanged(GUIBase newFocus, GUIBase oldFocus)
		{
			if (oldFocus is TextEditorPanel oldPanel)
			{
				oldPanel.Document.OnDocumentChanged.Remove(Document_OnDocumentChanged);
				oldPanel.Document.OnDocumentInvalidated.Remove(Document_OnDocumentInvalidated);
				oldPanel.Folding.OnRegionCollapsedChanged.Remove(Folding_OnRegionCollapsedChanged);
			}
			
			if (newFocus is TextEditorPanel newPanel)
			{
				float lineHeight = newPanel.LineHeight;

				ButtonIncrement = lineHeight;
				MouseMoveIncrement = lineHeight;
				WheelIncrement = lineHeight * 3;

				newPanel.Folding.OnRegionCollapsedChanged.DoEveryTime(Folding_OnRegionCollapsedChanged);
				newPanel.Document.OnDocumentInvalidated.DoEveryTime(Document_OnDocumentInvalidated);
				newPanel.Document.OnDocumentChanged.DoEveryTime(Document_OnDocumentChanged);

				UpdateLayoutForMode();
			}
		}

		/// <summary>
		/// Stages other than 1 are ignored.
		/// </summary>
		void Document_OnDocumentInvalidated(Model.Document _doc, int _startline, int _endline, int _stage)
		{
			// Need to re-render after VirtualPages are refreshed
			if (_stage == 1)
				FlagRefreshMap();
		}

		/// <summary>
		/// Several events in one frame, e.g. three edits, queue a single callback. Destroy clears
		/// the flag, so a callback that is already queued skips the refresh.
		/// </summary>
		void FlagRefreshMap()
		{
			if (!mapNeedsRefresh)
			{
				mapNeedsRefresh = true;
				SolbeTec.GUI.WindowManager.OnPostLayout.DoOnce(() =>
				{
					if (mapNeedsRefresh)
						RefreshMapRegion();
				});
			}
		}

		void DocumentWindow_OnFoldingPanelToggled(DocumentWindow_FoldingPanel _foldingPanel, bool _isCollapsed)
		{
			FlagRefreshMap();
		}
		
		/// <summary>
		/// Clearing mapNeedsRefresh first makes any queued deferred refresh a no-op before the
		/// render target is disposed.
		/// </summary>
		public override void Destroy()
		{
			mapNeedsRefresh = false;

			DestroyPreviewTooltip();
			
			TextEditorPanel.Options.OnChange.Remove(TextEditorPanel_OnSettingsChange);
			scrollPanel.OnPostLayoutUpdate.Remove(ScrollPanel_LayoutUpdate);
			documentWindow.Workspace.OnActivePanelChanged.Remove(DocumentWindow_OnActivePanelChanged);

			ContentAreaRenderTarget?.Dispose();
			ContentAreaRenderTarget = null;
			
			base.Destroy();
		}

		/// <summary>
		/// Only these three keys react. Create and Destroy both return early when their work is
		/// already done, so calling one repeatedly is harmless.
		/// </summary>
		void TextEditorPanel_OnSettingsChange(List<string> _changed)
		{
			if (_changed.Contains("cloud.Code Editor 2.VerticalScrollBarMode")
			 || _changed.Contains("cloud.Code Editor 2.VerticalScrollBarShowPreviewTooltip")
			 || _changed.Contains("cloud.Code Editor 2.VerticalScrollBarShowDiagnostics"))
			{
				UpdateLayoutForMode();

				if (!TextEditorPanel.Options.VerticalScrollBarShowPreviewTooltip)
					DestroyPreviewTooltip();
				else
					CreatePreviewTooltip();
			}
		}

		/// <summary>
		/// Map width in DPI pixels plus the 14-pixel bar strip, e.g. MediumMap gives 94 and Bar
		/// gives 14. The render target is dropped so the next refresh rebuilds it at the new width.
		/// </summary>
		void UpdateLayoutForMode()
		{
			int buttonSize = TextEditorPanel.Options.VerticalScrollBarMode switch
			{
				eScrollBarMode.Bar => 0,
				eScrollBarMode.SmallMap => 50,
				eScrollBarMode.MediumMap => 80,
				eScrollBarMode.LargeMap => 100,
				_ => 0,
			};
			
			Width = GUIMeasurement.DpiPixels(buttonSize + 14);

			ContentAreaRenderTarget?.Dispose();
			ContentAreaRenderTarget = null;

			FlagRefreshMap();
		}

		/// <summary>
		/// A click inside the slider starts a grab; a click elsewhere centres the slider on the
		/// click. With scale 0.1667, s 1, mMapTop 0 and a 600-pixel view, the slider is 100 pixels
		/// tall. A click at y 250 then scrolls to (250 - 50) / 0.1667 = 1200, clamped to
		/// Slider.MaxValue.
		/// </summary>
		void ScrollBar_OnMouseDown(float _mousex, float _mousey, eMouseButtons _buttons)
		{
			float s = DPIPixelToScreenConversion;
			float scale = MapLineScale * s;
			float sliderHeight = (int)(RelativeContentRect.h * scale);
			float topMargin = mMapTop * s;
			float sliderTop = scrollPanel.VerticalScrollValue * scale + topMargin;
			
			if (_mousey >= sliderTop && _mousey <= sliderTop + sliderHeight)
			{
				// Mouse cursor is over slider, so prepare to grab it
				mapGrabbed = true;
				mapGrabOffset = _mousey - (sliderTop + sliderHeight * 0.5f);
			}
			else
			{
				// Mouse cursor is elsewhere, so warp scroll panel
				float newOffset = (_mousey - topMargin - sliderHeight * 0.5f) / scale;
				scrollPanel.Scroll(eGUIDirection.Vertical, MathHelper.Clamp(newOffset, 0, Slider.MaxValue));
			}
		}

		void ScrollBar_OnMouseUp(float _mousex, float _mousey, eMouseButtons _buttons)
		{
			mapGrabbed = false;
		}

		/// <summary>
		/// Drags only while the left button is held after a grab.
		/// </summary>
		void ScrollBar_OnMouseMove(float _mousex, float _mousey, eMouseButtons _buttons)
		{
			if ((_buttons & eMouseButtons.Left) != 0 && mapGrabbed)
			{
				float s = DPIPixelToScreenConversion;
				float parentHeight = (int)RelativeContentRect.h;
				float scale = MapLineScale * s;
				float sliderHeight = (int)(RelativeContentRect.h * scale);
				float desired = _mousey - mapGrabOffset;
				float newOffset;
				
				// When the scaled content is taller than the bar, the map itself scrolls, so the
				// slider centre is mapped linearly over the bar height instead. E.g. with a
				// 600-pixel bar, a 100-pixel slider and desired 300, mousePos = (300 - 50) / 500 =
				// 0.5, which gives half of scrollRange.
				if (scrollPanel.Layout.ChildAreaRect.h * scale > parentHeight)
				{
					float scrollRange = scrollPanel.Layout.ChildAreaRect.h - parentHeight;
					float mousePos = (desired - sliderHeight * 0.5f) / (parentHeight - sliderHeight);
					newOffset = MathHelper.Lerp(0, scrollRange, mousePos);
				}
				else
				{
					// The map fits, so the position is converted back to a scroll offset directly
					// through the map scale, as on mouse-down.
					newOffset = (desired - mMapTop- sliderHeight * 0.5f) / scale;
				}
				
				scrollPanel.Scroll(eGUIDirection.Vertical, MathHelper.Clamp(newOffset, 0, Slider.MaxValue));
			}
		}

		/// <summary>
		/// Narrows the drawing area to the map column: it starts 3 pixels in and leaves 18 pixels
		/// for the bar strip, the same width RefreshMapRegion renders.
		/// </summary>
		void ScrollBar_OnRender(TimeSpan _deltatime, rect _contentarea)
		{
			float s = DPIPixelToScreenConversion;
			
			Dpi dpi = DesktopDPI;
			TextEditorPanel.Theme.MatchRule(null, out _, out _, out global::Graphics.Text.HbFontFace font, out _);
			int lineHeight = font.GetLineHeight(TextEditorPanel.Theme.Font.Size, dpi);
			
			_contentarea.x = 3 * s;
			_contentarea.w = RelativeContentRect.w - 18 * s;
			
			if (ContentAreaRenderTarget != null)
			{
				/* Draw the fully rendered mini map */
				rect uvarea = new rect(0, 0, _contentarea.w, _contentarea.h * ScreenToDPIPixelConversion);
				// The UV height is in DPI pixels because the map was rendered in DPI pixels; only
				// the used top-left part of the power-of-two texture is sampled.
				Scene.DrawTexturedQuadRegion(ContentAreaRenderTarget, _contentarea, uvarea);
				
				/* Compute position and height of the slider */
				float scale = (float)mapLineHeight / lineHeight;
				float sliderHeight = (int)(RelativeContentRect.h * scale * s);
				// Slider top is the scroll offset shrunk by the map scale plus the map's own
				// scroll offset, converted to screen pixels.
				float sliderTop = (scrollPanel.VerticalScrollValue * scale + mMapTop) * s;

				/* Draw the slider */
				Scene.DrawQuad(_contentarea.x, sliderTop, _contentarea.w, sliderHeight, new Colour(255, 255, 255, 64));
			}
		}

		/// <summary>
		/// Diagnostics are placed against the whole scroll area, not the minimap scale.
		/// invSliderScale shrinks scroll-area positions to slider height, and every line in a
		/// diagnostic's range gets its own 7-pixel-wide mark at the right edge. All marks go into
		/// one primitive batch that is ended once at the end.
		/// </summary>
		void ScrollBar_OnPostRender(TimeSpan _deltatime, rect _contentarea)
		{
			if (!TextEditorPanel.Options.VerticalScrollBarShowDiagnostics)
				return;

			PrimitiveBuilder<VertexFormatXYC> renderer = new PrimitiveBuilder<VertexFormatXYC>(ePrimType.TRILIST, 6, "ScrollBar_OnPostRender");
			
			float s = DPIPixelToScreenConversion;
			float markHeight = (float)Math.Ceiling(2 * s);
			
			float markWidth = 7 * s;
			float invSliderScale = Slider.AbsoluteContentRect.h / scrollPanel.TotalScrollAreaRect.h;
			float sliderTop = scrollPanel.AbsoluteContentRect.y - scrollPanel.VerticalScrollValue;
			
			foreach (GUIBase editor in documentWindow.Editors)
			{
				if (editor is TextEditorPanel panel && LanguageManager.Diagnostics.TryGetValue(panel.Document.Link.Resource, out List<DocumentDiagnostic> diagnostics))
				{
					// The panel's position inside the full scroll area, measured from the bar's
					// content top.
					float panelTop = _contentarea.y + (panel.AbsoluteContentRect.y - sliderTop);
					
					foreach (DocumentDiagnostic diag in diagnostics)
					{
						if (diag.Severity == DocumentDiagnosticSeverity.None)
							continue;
						
						float lineHeight = panel.LineHeight;
						for (int i = diag.StartLine; i <= diag.EndLine; ++i)
						{
							// Lines are counted from zero, so the mark for line i sits at the
							// bottom edge of that line; the mark is then centred vertically on
							// that point.
							float lineTop = (panelTop + i * lineHeight + lineHeight) * invSliderScale;
							Scene.DrawQuad(ClientRenderRect.right - markWidth, (int)(lineTop - markHeight * 0.5f), markWidth, markHeight, colors[diag.Severity], renderer);
						}
					}
				}
			}
			
			renderer.End();
		}

		void Folding_OnRegionCollapsedChanged(Model.Folding.Node _node, bool _oldvalue, bool _newvalue)
		{
			FlagRefreshMap();
		}
		
		/// <summary>
		/// Skips the refresh when the whole map fits in the bar, since nothing in the map moves, or
		/// when the scroll value has not changed since the last refresh.
		/// </summary>
		void Slider_OnSliderValueChanged(float newValue)
		{
			// Bail out if no need to draw slider
			if (mMapContentHeight * DPIPixelToScreenConversion <= RelativeContentRect.h || prevScrollV == scrollPanel.VerticalScrollValue)
				return;
			
			RefreshMapRegion();
		}

		void ScrollPanel_LayoutUpdate(bool _updated, rect _contentArea, rect _clipArea)
		{
			if (_updated)
			{
				// Width changes of up to 32 pixels are ignored, so small horizontal resizes do not
				// re-render. Any change in height or in scaled content height forces a refresh.
				float dirtyMargin = 32 * DPIPixelToScreenConversion;
				float scale = MapLineScale;
				float viewHeight = scrollPanel.Layout.ChildAreaRect.h * scale;
				
				if (Math.Abs(_contentArea.w - prevScrollPanelW) > dirtyMargin ||
					Math.Abs(_contentArea.h - prevScrollPanelH) > float.Epsilon ||
					Math.Abs(viewHeight - mMapContentHeight) > float.Epsilon)
				{
					FlagRefreshMap();
				}
			}
		}

		void Document_OnDocumentChanged(Document doc, int startline, int startcolumn, int endline, int endcolumn, string text)
		{
			FlagRefreshMap();
		}

		void RefreshMapRegion()
		{
			// RefreshMapRegion is deferred, so do not run when destroyed
			mapNeedsRefresh = false;
			if (Destroyed)
				return;
			// Bar mode shows no map, so nothing is rendered and the render target stays null.
			if (TextEditorPanel.Options.VerticalScrollBarMode == eScrollBarMode.Bar)
				return;

			float s = DPIPixelToScreenConversion;
			
			// Same map width as ScrollBar_OnRender; height is converted to DPI pixels to match the
			// render units.
			int renderWidth = (int)(RelativeContentRect.w - 18 * s);
			int renderHeight = (int)(RelativeContentRect.h * ScreenToDPIPixelConversion);
			// The method skips when either size is zero or less.
			if (renderWidth <= 0 || renderHeight <= 0)
				return;

			// Rounded up to powers of two, e.g. 80 to 128 and 600 to 1024, so the texture is
			// recreated only when a rounded size changes.
			int renderTextureWidth = GetNextPow2(renderWidth);
			int renderTextureHeight = GetNextPow2(renderHeight);
			
			if (ContentAreaRenderTarget == null || ContentAreaRenderTarget.width != renderTextureWidth || ContentAreaRenderTarget.height != renderTextureHeight)
			{
				ContentAreaRenderTarget?.Dispose();
				ContentAreaRenderTarget = TextureManager.CreateRenderTarget(new ImageRef(renderTextureWidth, renderTextureHeight), RendererTextureFlags.None);
			}

			Texture texture = ContentAreaRenderTarget.ActualTexture;
			// Every push here is matched in the finally block, so the render stack stays balanced
			// even if drawing throws.
			Scene.PushRenderTarget(ContentAreaRenderTarget, true);

			// Horizontal shrink of editor text into the map; lines are clipped at renderWidth /
			// viewScale. E.g. with renderWidth 80, clip width 800 and s 1, viewScale is 0.2, so
			// 400 units of each line are shown.
			float viewScale = renderWidth / scrollPanel.RelativeClipRect.w * 2 / s;
			const float xOffset = 1;
			
			PrimitiveBuilder<VertexFormatXYC> renderer = null;
			try
			{
				Scene.PushMatrix(Matrix4.CreateScale(viewScale, xOffset, 1));

				irect irectRenderRect = new irect(0, 0, renderTextureWidth, renderTextureHeight);
				texture.ClearRegion(irectRenderRect, Colour.Transparent);

				renderer = new PrimitiveBuilder<VertexFormatXYC>(ePrimType.TRILIST, 6, "TE2_VScroll_Minimap");

				List<GUIBase> editors = documentWindow.Editors;
				bool isUnifiedView = documentWindow.IsUnifiedView;
				float scale = MapLineScale;
				
				float viewHeight = scrollPanel.Layout.ChildAreaRect.h;
				float totalHeight = viewHeight * scale;
				
				float mapTop = 0;
				// When the map is taller than the bar, mapTop slides from 0 to renderHeight -
				// totalHeight with the scroll fraction. E.g. totalHeight 900, renderHeight 600 and
				// a fraction of 0.5 give mapTop -150.
				if (totalHeight > renderHeight)
				{
					// Need to scroll map so that it doesn't go off, so determine scroll amount
					float scrollMax = viewHeight - RelativeContentRect.h;
					float curPercent = Math.Min(scrollPanel.VerticalScrollValue / scrollMax, 1);
					mapTop = MathHelper.Lerp(0, renderHeight - totalHeight, curPercent);
				}

				mMapTop = mapTop;
				mMapContentHeight = totalHeight;
				int renderedLines = 0;
				
				// In unified view each document is preceded by its padding lines plus one, and a
				// divider is drawn unless that gap lies entirely above the top.
				int total = TextEditorPanel.Options.PrecedingPadLines + 1;
				float pad = total * mapLineHeight;

				foreach (TextEditorPanel panel in editors.OfType<TextEditorPanel>())
				{
					if (isUnifiedView)
					{
						if (mapTop > -pad)
						{
							Scene.DrawQuad(0, mapTop, renderWidth / viewScale, xOffset, TextEditorPanel.Theme.TmTheme.GutterDocumentDivider);
						}

						mapTop += pad;
					}
					else if (documentWindow.ActivePanel != panel)
					{
						continue;
					}
						
					if (!documentWindow.IsPanelCollapsed(panel))
					{
						float panelHeight = panel.RelativeContentRect.h * scale;
						// Panels entirely above the visible top only advance mapTop.
						if (mapTop + panelHeight <= 0)
						{
							mapTop += panelHeight;
						}
						else
						{
							TextBuffer lines = panel.Document.Lines;
							Model.Folding.VirtualPage vpage = panel.Document.Folding.ResolveVirtualPage(0, lines.Count);
							bool exitLoop = false;
							
							float lineHeight = mapLineHeight;
							
							for (int v = 0; v < vpage.Count && !exitLoop; v++)
							{
								Model.Folding.VirtualRegion region = vpage[v];
								// Skips the lines above the top in one step, e.g. mapTop -150 with
								// 3-pixel lines skips 50 lines and brings mapTop to 0.
								int start = Math.Clamp((int)(-mapTop / lineHeight), 0, Math.Max(0, region.Count)); // Skip to visible region
								mapTop += start * lineHeight;
									
								for (int l = region.StartPhysLine + start; l < region.EndPhysLine && l < lines.Count; l++)
								{
									// Each line is drawn 2 pixels tall inside its 3-pixel slot,
									// leaving a gap between lines.
									lines[l].Visual.RenderPreview(0, mapTop, lineHeight: 2, clipWidth: renderWidth / viewScale, renderer);
									mapTop += lineHeight;
									++renderedLines;
									// Stops the whole panel once the bottom of the render target
									// is reached.
									if (mapTop >= renderHeight)
									{
										exitLoop = true;
										break;
									}
								}
							}
						}
					}
					
					mapTop += TextEditorPanel.Options.FollowingPadLines * mapLineHeight;

					if (mapTop >= renderHeight)
						break;
				}
			}
			catch (Exception e)
			{
				// Exceptions are logged rather than raised, and the finally block still ends the
				// batch and pops the matrix and render target.
				Log.WriteLine(eLog.Error, "Exception: RefreshMapRegion: " + e.Message);
				Log.WriteLine(eLog.Error, e.StackTrace);
			}
			finally
			{
				renderer?.End();
				Scene.PopMatrix();
				Scene.PopRenderTarget();
			}
			
			// Save state
			prevScrollPanelW = (int)scrollPanel.RelativeContentRect.w;
			prevScrollPanelH = (int)scrollPanel.RelativeContentRect.h;
			prevScrollV = scrollPanel.VerticalScrollValue;
		}

		/// <summary>
		/// Does nothing when the setting is off or the popup already exists. When the timer fires,
		/// the popup is shown only if the mouse is still over the bar. The hover handlers are
		/// attached to the scroll bar's own events.
		/// </summary>
		void CreatePreviewTooltip()
		{
			if (!TextEditorPanel.Options.VerticalScrollBarShowPreviewTooltip || previewWindow != null)
				return;

			XmlElement LOAD_previewLayout = LayoutManager.RetrieveLayout(LayoutManager.RetrieveLayoutID("CodeEditor2_VerticalScrollBar_Preview"));
			if (LOAD_previewLayout == null)
			{
				NorraVio.Assert(false, "Failed to retrieve preview tooltip layout");
				return;
			}
			
			previewWindow = new PopupWindow
			{
				StyleName = "verticalscrollbar_preview",
				HandleMouseEvents = false,
				CloseOnFocusLost = false,
				ClampToView = false,
				AddToWorkspace = true
			};

			previewWindow.AddLayout(LOAD_previewLayout);
			previewWindow.LayoutCreated();
			
			previewWindow.Width = GUIMeasurement.NativePixels(PreviewWidth);
			previewWindow.Height = GUIMeasurement.NativePixels(PreviewHeight);

			windowDisplayTimer = new Timers.IntervalTimer(false, 600, delegate()
			{
				if (isMouseIn)
				{
					DisplayPreviewWindow();
				}
			});

			GUIBase panel = previewWindow.FindGadget<GUIBase>("root_panel");
			panel.OnClientRender.DoEveryTime(Preview_OnRender);

			OnEnter.DoEveryTime(Preview_OnMouseEnter);
			OnLeave.DoEveryTime(Preview_OnMouseLeave);
			OnMouseMove.DoEveryTime(Preview_OnMouseMove);
		}

		/// <summary>
		/// Undoes CreatePreviewTooltip: it detaches the hover handlers, stops the timer, hides the
		/// popup and then destroys it.
		/// </summary>
		void DestroyPreviewTooltip()
		{
			if (previewWindow == null)
				return;
			
			OnEnter.Remove(Preview_OnMouseEnter);
			OnLeave.Remove(Preview_OnMouseLeave);
			OnMouseMove.Remove(Preview_OnMouseMove);

			windowDisplayTimer.Stop();
			DismissPreviewWindow();
			
			previewWindow.OnClientRender.ClearListeners();
			previewWindow?.Destroy();
			previewWindow = null;
			windowDisplayTimer = null;
		}

		/// <summary>
		/// The timer starts only when no button is held, so clicking or dragging in the bar does
		/// not bring up the preview.
		/// </summary>
		void Preview_OnMouseEnter(float _mousex, float _mousey, eMouseButtons _buttons)
		{
			isMouseIn = true;
			if (!windowDisplayTimer.IsTicking && _buttons == eMouseButtons.None)
				windowDisplayTimer.Start();
		}
	
		void Preview_OnMouseLeave(float _mousex, float _mousey, eMouseButtons _buttons)
		{
			isMouseIn = false;
			DismissPreviewWindow();
			windowDisplayTimer.Stop();
		}
	
		/// <summary>
		/// Moving with a button held hides the popup. While the popup is shown it follows the mouse
		/// vertically.
		/// </summary>
		void Preview_OnMouseMove(float _mousex, float _mousey, eMouseButtons _buttons)
		{
			if (isMouseIn && !windowDisplayTimer.IsTicking && _buttons == eMouseButtons.None)
			{
				windowDisplayTimer.Start();
			}
			else if (_buttons != eMouseButtons.None)
			{
				DismissPreviewWindow();
				windowDisplayTimer.Stop();
			}
			
			if (isPreviewActive)
			{
				point tooltipPos = GetPreviewWindowPos();
				if (tooltipPos != null)
					previewWindow.SetPosition(tooltipPos);
			}
		}

		void Preview_OnRender(TimeSpan _deltatime, rect _contentarea)
		{
			Scene.DrawQuad(_contentarea.x, _contentarea.y, _contentarea.w, _contentarea.h, TextEditorPanel.Theme.TmTheme.Background);
			
			textBatch.Reset();
			
			Dpi dpi = DesktopDPI;
			TextEditorPanel.Theme.MatchRule(null, out _, out _, out global::Graphics.Text.HbFontFace font, out _);
			int lineHeight = font.GetLineHeight(TextEditorPanel.Theme.Font.Size, dpi);

			bool isUnifiedView = documentWindow.IsUnifiedView;
			float scale = MapLineScale;
			// Converts the mouse's distance below the bar top from map pixels to editor pixels.
			// E.g. 100 pixels with scale 0.1667 and s 1 gives -600, so editor content at 600 lands
			// at the popup top. Centring below then brings that line to mid-popup.
			float yOffset = -(DesktopManager.MouseY - AbsoluteContentRect.top) / (scale * DPIPixelToScreenConversion);
			
			// Center align
			yOffset += (_contentarea.h - lineHeight) * 0.5f;
			
			// Align with the slider
			yOffset += mMapTop / scale;
			
			float maxYOffset = _contentarea.h;
			float pad = (TextEditorPanel.Options.PrecedingPadLines + 1) * lineHeight;
			
			int renderedLines = 0;
			
			foreach (TextEditorPanel panel in documentWindow.Editors.OfType<TextEditorPanel>())
			{
				if (isUnifiedView)
				{
					if (yOffset > -pad)
					{
						// Draws a document header with an optional icon, the bold name and a
						// divider line, matching the dividers in the unified map.
						DocumentLink lnk = panel.Document.Link;
						string txt = Language.GetString(lnk.Name, lnk.NameArguments);
						global::Graphics.IconTTF icon = null;
						if (lnk.IconPath is not null)
						{
							icon = global::Graphics.IconTTF.FromString(lnk.IconPath);
						}
						global::Graphics.Text.HbFontFace ui_font;
						TextEditorPanel.Theme.MatchRule(null, out _, out var ui_back, out ui_font, out _);
						// Falls back to the default face when no bold variant of the theme font is
						// found.
						global::Graphics.Text.HbFontFace nameFont = global::Graphics.Text.HbFontManager.GetFont(ui_font.FaceInfo.FullName, SharpFont.StyleFlags.Bold) ?? global::Graphics.Text.HbFontManager.DefaultFace;
						int txtSize = TextEditorPanel.Theme.Font.Size;
						Colour col = TextEditorPanel.Theme.TmTheme.GutterDocumentDivider;
						
						float p = 6;
						if (icon != null)
						{
							global::Graphics.Text.HbFontFace iconFont = global::Graphics.Text.HbFontManager.GetFont(icon.FontName, SharpFont.StyleFlags.None);
							p += (int)global::Graphics.Text.Text.Draw((int)p, (int)yOffset + lineHeight / 6, ((char)icon.Glyph).ToString(), iconFont, TextEditorPanel.Theme.Font.Size, dpi, col, null, translationChanged: false, textBatch);
							p += 5;
						}
						p += global::Graphics.Text.Text.Draw((int)p, (int)yOffset, txt, nameFont, txtSize, dpi, col, null, translationChanged: false, textBatch);
						
						Scene.DrawQuad(p + 14, yOffset + lineHeight / 2f, _contentarea.w, 1, TextEditorPanel.Theme.TmTheme.GutterDocumentDivider);
					}
					yOffset += pad;
				}
				else if (documentWindow.ActivePanel != panel)
				{
					continue;
				}
					
				if (!documentWindow.IsPanelCollapsed(panel))
				{
					if (yOffset + panel.RelativeContentRect.h <= 0)
					{
						yOffset += panel.RelativeContentRect.h;
					}
					else
					{
						TextBuffer lines = panel.Document.Lines;
						Model.Folding.VirtualPage vpage = panel.Document.Folding.ResolveVirtualPage(0, lines.Count);
						
						bool exitLoop = false;

						float lineHeightMax = panel.LineHeight;
						for (int v = 0; v < vpage.Count && !exitLoop; v++)
						{
							Model.Folding.VirtualRegion region = vpage[v];
							// Same visible-region skip as the minimap, but in full editor line
							// heights.
							int start = Math.Clamp((int)(-yOffset / lineHeightMax), 0, region.Count); // Skip to visible region
							yOffset += start * lineHeightMax;

							for (int l = region.StartPhysLine + start; l < region.EndPhysLine && l < lines.Count; l++)
							{
								lines[l].Visual.Render(4, yOffset, textBatch);
								++renderedLines;
								
								yOffset += lineHeightMax;
								if (yOffset >= maxYOffset)
								{
									exitLoop = true;
									break;
								}
							}
						}
					}
				}
				
				yOffset += TextEditorPanel.Options.FollowingPadLines * lineHeight;

				if (yOffset >= maxYOffset)
					break;
			}
			
			textBatch.End();
			
			// Drawn after the text as a frame: a 4-pixel background border and then a 1-pixel gray
			// outline.
			Scene.DrawBox(_contentarea.x, _contentarea.y, _contentarea.w, _contentarea.h, TextEditorPanel.Theme.TmTheme.Background, null, 4);
			Scene.DrawBox(_contentarea.x, _contentarea.y, _contentarea.w, _contentarea.h, Colour.Gray, null, 1);
		}

		/// <summary>
		/// Places the popup 8 pixels left of the scroll bar, vertically centred on the mouse, in
		/// coordinates relative to the focused workspace tab panel. Returns null when there is no
		/// tab panel or no mouse position. -1 means the current workspace and the global mouse.
		/// </summary>
		point GetPreviewWindowPos(int _desktopId = -1)
		{
			TabItem focusTab;
			if (_desktopId != -1)
			{
				focusTab = SolbeTec.IDE.WindowManager.GetDesktopDetails(_desktopId)?.Chrome?.tabControl?.ActiveTab;
			}
			else
			{
				focusTab = SolbeTec.IDE.WindowManager.CurrentWorkspace;
			}
			
			rect workspaceRect = focusTab?.TabPanel?.AbsoluteContentRect;
			if (workspaceRect != null)
			{
				float layoutOffsetX = Layout.AbsoluteContentRect.x - workspaceRect.x;
				int? mouseY = _desktopId == -1 ? SolbeTec.GUI.WindowManager.MouseY : SolbeTec.GUI.WindowManager.GetDesktop(_desktopId)?.MouseY;

				if (mouseY.HasValue)
				{
					return new point(layoutOffsetX - previewWindow.Width.value - 8, mouseY.Value - workspaceRect.top - previewWindow.Height.value / 2);
				}
			}

			return null;
		}
		
		void DisplayPreviewWindow()
		{
			if (previewWindow == null || isPreviewActive)
				return;

			// Opens the popup on the desktop under the mouse, positioned with that desktop's mouse
			// coordinate.
			int deskId = SolbeTec.GUI.WindowManager.MouseOverDesktopID;
			point tooltipPos = GetPreviewWindowPos(deskId);
			if (tooltipPos != null)
				previewWindow.ActivateAt(tooltipPos, null, false, false, deskId, false);
			
			isPreviewActive = true;
		}

		void DismissPreviewWindow()
		{
			if (previewWindow == null || !isPreviewActive)
				return;
			
			previewWindow.DeactivatePopup();
			isPreviewActive = false;
		}
		
		/// <summary>
		/// Layout loading and saving are handed to LayoutManager's generic gadget helpers.
		/// </summary>
		public void Load(XmlElement _node)
		{
			LayoutManager.BasicLoad<TextEditorPanelVerticalScrollBar>(this, _node);
		}
	
		public void AddLayout(XmlElement _node, LayoutInstanceID _instance)
		{
			LayoutManager.BasicAddLayout<TextEditorPanelVerticalScrollBar>(this, _node, _instance, true);
		}
	
		public virtual XmlElement Save(XmlElement _parentNode, XmlDocument _parentDocument)
		{
			return LayoutManager.SaveGadget(this, _parentNode, _parentDocument);
		}
	}
}
