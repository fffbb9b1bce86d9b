/*
 * Draws, one editor line at a time, the bookmark icon and its id on each line that carries a
 * bookmark, as a fixed-width gutter plugin. The icon texture is static and only loaded by the
 * instance that finds it unset. The texture's load callback and the manager's change event both
 * raise a redraw flag. Setup must run before RenderLine because it reads the number colour and
 * font from the document style, fetches the resource's bookmark list and clears the flag that
 * RequiresRender reports.
 */
using System;
using System.Collections.Generic;
using CorePlugins.Attributes;
using SolbeTec.Core.Utils;
using SolbeTec.Graphics;
using SolbeTec.GUI.Styles;
using SolbeTec.Resources;
using SolbeTec.TextEditor;
using SolbeTec.Utils;
using FendaRen;
using FendaRen.Config;

namespace SolbeTec.Plugins.BookmarkPlugins
{
	[Module("Bookmark_GutterPlugin", "Handles bookmark display in the text editor")]
	internal class BookmarkGutterPlugin : IGutterPlugin
	{
		private static TextureRef m_iconTex;
		private FontTTFforDPI m_numFont;
		private Colour m_numColour;
		private List<DocumentBookmark> m_bookmarkList;

		private IBookmarkManager BookmarkManager => IDE.BookmarkManager;

		private const int kGutterWidth = 12;
		private bool m_bRequireRender = false;
		public int Priority => -100;
		public int GetWidth(DocumentView _file, float dpiPixelToScreenConversion)
		{
			// The width scales with DPI and the cast truncates it, so 12 * 1.25 gives 15.
			return (int)(kGutterWidth * dpiPixelToScreenConversion);
		}
		public eGutterPluginType PluginType => eGutterPluginType.GENERAL_PLUGIN;

		public BookmarkGutterPlugin()
		{
			if (m_iconTex == null)
			{
				m_iconTex = TextureManager.Load(GUIStyle.ResolveGUIPath(FileAPIPath.Combine("Window", "bookmark_icon_small.png")));
				m_iconTex.OnLoad.DoOnce(_sender => { m_bRequireRender = true; } );
			}
			if (BookmarkManager != null)
			{
				BookmarkManager.OnBookmarksChanged += () => { m_bRequireRender = true; };
			}
		}

		public void Setup(DocumentView _file, ResourceBase _res, float _left)
		{
			_file.GetDocument().Settings.StyleConfig.GetColourAndFont(eColourType.NUMBER, ref m_numColour, ref m_numFont);
			m_bookmarkList = BookmarkManager?.GetDocumentBookmarks(_res);
			m_bRequireRender = false;
		}

		public bool RequiresRender(DocumentView _file, ResourceBase _docId)
		{
			return m_bRequireRender;
		}

		public void RenderLine(DocumentView _file, int _lineNumber, rect _pluginArea, rect _fullLineArea, bool _readOnly, int _foldedLines, float dpiPixelToScreenConversion)
		{
			if (m_iconTex == null || m_bookmarkList == null)
			{
				return;
			}
			
			// When several bookmarks share a line, only the first match in list order is drawn.
			DocumentBookmark bm = m_bookmarkList.Find(_bm => _bm._line == _lineNumber);
			if (bm != null)
			{
				int number = bm._id;
				float bottom = _pluginArea.bottom;
				// The icon is aligned to the bottom edge and clamped to the top of the area: with
				// bottom 120, an icon height of 16 at scale 1.5 gives 96, which is raised to a top
				// of 100.
				float top = Math.Max(bottom - m_iconTex.height * dpiPixelToScreenConversion, _pluginArea.top);

				// draw icon
				rect iconRect = new rect(_pluginArea.left, top, _pluginArea.right, bottom);
				Scene.DrawTexturedQuadRegion(m_iconTex, iconRect, new rect(0, 0, m_iconTex.width, m_iconTex.height));

				// draw number!
				float xloc = (_pluginArea.left + _pluginArea.right) / 2.0f;
				float yloc = (top + bottom) / 2.0f;

				TextRenderer.DrawNumber(number, xloc, yloc, m_numFont, eFontAlign.fa_center, eFontAlign.fa_middle, m_numColour);
			}

		}
	}
}
