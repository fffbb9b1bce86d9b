/*
 * Draws a bookmark icon, with the bookmark's id printed on it, in a text editor gutter rail for
 * each bookmark of the panel's document. The static constructor loads the icon texture once, and
 * every instance shares it. Two rect fields are reused and overwritten during each RenderGutter
 * call to hold the screen position and the texture source region. The gutter width follows the
 * panel's line height.
 */
using System;
using Graphics.Text;
using SolbeTec.Core.Utils;
using SolbeTec.Graphics;
using SolbeTec.GUI;
using SolbeTec.GUI.Styles;
using SolbeTec.Plugins.CodeEditor2.GUI;
using static SolbeTec.Plugins.CodeEditor2.Model.Folding;
using SolbeTec.Utils;

namespace SolbeTec.Plugins.BookmarkPlugins
{
	public sealed class BookmarkComponent : TextEditorComponent
	{
		private static TextureRef BookmarkTexture;
		
		private readonly rect texPos;
		private readonly rect texUv;

		static BookmarkComponent()
		{
			BookmarkTexture = TextureManager.Load(GUIStyle.ResolveGUIPath(FileAPIPath.Combine("Window", "bookmark_icon_small.png")));
		}
		
		public BookmarkComponent(TextEditorPanel panel)
			: base(panel)
		{
			this.texPos = new rect();
			this.texUv = new rect();
		}

		public override int Priority => 58;

		public override int GutterRail => 10;

		/// <summary>
		/// The icon part is capped at 16 pixels, so a line height of 20 gives min(16, 16) + 2 = 18,
		/// and a line height of 14 gives 10 + 2 = 12.
		/// </summary>
		public override float GutterWidthPx => Math.Min(this.Panel.LineHeight - 4f, 16f) + 2f;

		public override void RenderGutter(TimeSpan deltaTime, rect contentArea, TextEditorPanel.GutterRail rail, VirtualPage page)
		{
			// A null list means the manager has no bookmarks for this resource, so the method
			// draws nothing.
			var list = IDE.BookmarkManager.GetDocument2Bookmarks(this.Document.Link.Resource);
			if (list == null)
			{
				return;
			}

			// The icon is inset from the rail's left edge by one pixel, converted to screen units.
			this.texPos.x = contentArea.x + rail.X + 1f * this.Panel.DPIPixelToScreenConversion;
			this.texPos.w = rail.WidthPx;
			this.texPos.h = this.Panel.LineHeight;
			// The source region takes the texture's full pixel size.
			this.texUv.w = BookmarkTexture.ActualTexture.width;
			this.texUv.h = BookmarkTexture.ActualTexture.height;

			for (var i = 0; i < list.Count; i++)
			{
				var bookmark = list[i];
				// The document line is mapped to its virtual line so the icon follows scrolling and
				// folded regions.
				this.texPos.y = contentArea.y + page.ToVirtualLine(bookmark.Line) * this.Panel.LineHeight;
				Scene.DrawTexturedQuadRegion(BookmarkTexture, this.texPos, this.texUv);

				// The 8-point black id text is offset 3 units right of the icon's left edge and 1
				// unit above its top.
				var numberX = (int)this.texPos.x + 3;
				var numberY = (int)this.texPos.y - 1;
				Text.Draw(numberX, numberY, bookmark._id.ToString("G"), HbFontManager.DefaultFace, 8, this.Panel.DesktopDPI, Colour.Black, null, false, null);
			}
		}
	}
}
