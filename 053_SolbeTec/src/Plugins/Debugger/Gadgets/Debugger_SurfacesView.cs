/*
 * Shows the debug target's textures or surfaces in a table, switched with a combo box. New data
 * comes from the DebuggerManager texture event into TexturesUpdated, which splits the list into
 * textures and surfaces, updates existing rows in place, adds missing rows and trims extra ones. A
 * per-tick callback enables the refresh button only when the target is stopped, nothing is loading
 * and the current view has entries; refresh asks the manager to fetch each entry's pixels. Each
 * row holds a yyTextureImage built from raw pixel bytes, and yyTextureTooltip finds that image in
 * the hovered row to draw a scaled preview with its dimensions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Core.CoreOS.Localisation.Helpers;
using SolbeTec.Core.Utils;
using SolbeTec.Graphics;
using SolbeTec.GMDebug;
using SolbeTec.GMDebug.Debugger.Types;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;
using SolbeTec.GUI.Styles;
using SolbeTec.TextEditor;
using eGridLayoutMode = SolbeTec.GUI.Gadgets.eGridLayoutMode;

namespace SolbeTec.Plugins.Debugger.Gadgets
{
	internal class Debugger_SurfacesView : GUIBase, IGadget, IDebugView
	{
		/// <summary>
		/// Per-kind counts from the last update, read by UpdateRefreshButton to decide whether the
		/// current view has anything to refresh.
		/// </summary>
		private int m_texCount;
		private int m_surfaceCount;

		/// <summary>
		/// Last non-null list received, kept so a view switch can rebuild the rows and a refresh
		/// can find ids without new data arriving.
		/// </summary>
		private List<yyTexture> m_textures;
		
		private enum eView
		{
			Textures,
			Surfaces,
		}
		/// <summary>
		/// Starts as Textures, which matches the combo selecting item 0 in Callback_LayoutCreated.
		/// </summary>
		private eView m_currentView = 0;
		
		private ComboBox m_comboView;
		private TableGadget m_table;
		private Button m_refreshButton;
		private Label m_loadingLabel;

		public Debugger_SurfacesView()
        {
            // Both manager subscriptions are removed again in Destroy.
            DebuggerManager.OnTexturesUpdated.DoEveryTime(TexturesUpdated);
            DebuggerManager.OnTick.DoEveryTime(UpdateRefreshButton);
			// The handler is registered before AddLayout and LayoutCreated run.
			OnLayoutCreated.DoEveryTime(Callback_LayoutCreated);
			AddLayout(LayoutManager.RetrieveLayout(LayoutManager.RetrieveLayoutID("Debugger_SurfacesView")), null);
			LayoutCreated();
		}

		public void Reset()
		{
			m_textures = null;
			m_surfaceCount = 0;
			m_texCount = 0;
			// Dereferences m_table, so it relies on Callback_LayoutCreated having found the table.
			m_table.RemoveAllItems(true);
		}
		void Callback_LayoutCreated()
		{
			m_table = FindGadget<TableGadget>("table");
			if (m_table == null)
			{
				NorraVio.MissingLayout("Debugger_SurfacesView", "Callback_LayoutCreated");
				return;
			}

			m_table.SetHeadings(new[] { "Debugger_Surfaces_Type", "Debugger_Surfaces_Size", "Debugger_Surfaces_Texture" });

			m_comboView = FindGadget<ComboBox>("combo_view");
			if (m_comboView != null)
			{
				string[] views = { "Debugger_Texture_View", "Debugger_Surface_View" };
				string[] helpTags = { "Help_TextureView", "Help_SurfaceView" };
				m_comboView.SelectionListBox.AddListWithHelp(views, true, helpTags);
				m_comboView.SelectionListBox.SelectListItem(0, true);
				m_comboView.OnValueChanged.DoEveryTime(ViewTypeChanged);
			}

			m_refreshButton = FindGadget<Button>("refresh_button");
			if (m_refreshButton != null)
			{
				// Starts deactivated; the tick callback turns it on once conditions allow.
				m_refreshButton.Deactivated = true;
				m_refreshButton.OnButtonClick.DoEveryTime(ReloadTextures);
			}

			m_loadingLabel = FindGadget<Label>("loading_label");
			if (m_loadingLabel != null)
			{
				m_loadingLabel.RequestDisabled = true;
			}

			// Seeds the table with whatever the manager already holds; a null list only zeroes the
			// counts.
			List<yyTexture> textures;
			DebuggerManager.GetTextureData(out textures);
			TexturesUpdated(textures);
		}

		void ViewTypeChanged(string _value)
		{
			// With no selection the view falls back to Textures.
			var selectedGUI = m_comboView.SelectionListBox.GadgetSelections[0];
			if (selectedGUI == null)
			{
				UpdateView(eView.Textures);
				return;
			}

			var idx = m_comboView.SelectionListBox.GetListItemIndex(selectedGUI);
			// The index is cast straight to eView, so the order of the views array (0 Textures, 1
			// Surfaces) must match the enum order.
			UpdateView((eView)idx);
		}

		private void UpdateView(eView _view)
		{
			// Reselecting the current view returns early and does not rebuild the rows.
			if (m_currentView == _view)
				return;

			m_currentView = _view;

			// Rebuilds from the cached list; if nothing has arrived yet, only the counts are
			// reset.
			TexturesUpdated(m_textures);
		}
		
		void UpdateRefreshButton()
		{
			var running = DebuggerManager.IsTargetRunning();
			var loading = DebuggerManager.TexturesLoading();
			// In the Surfaces view with 0 surfaces and 5 textures, count is 0, so the button stays
			// deactivated.
			var count = (m_currentView == eView.Surfaces) ? m_surfaceCount : m_texCount;
			if (m_refreshButton != null)
				m_refreshButton.Deactivated = running || loading || (count == 0);
			if (m_loadingLabel != null)
				m_loadingLabel.RequestDisabled = !loading;
		}

		void ReloadTextures()
		{
			// Same guards that deactivate the button, so a click is ignored while they hold.
			if (DebuggerManager.TexturesLoading() || DebuggerManager.IsTargetRunning())
				return;

			if (m_textures == null)
				return;

			// Surfaces are fetched by surfId, textures by texId, each cast to uint.
			if (m_currentView == eView.Surfaces)
			{
				foreach (yyTexture texInfo in m_textures)
				{
					if (texInfo.IsSurface)
				    		DebuggerManager.FetchSurface((uint)texInfo.surfId);
				}
			}
			else
			{
				foreach (yyTexture texInfo in m_textures)
				{
					if (!texInfo.IsSurface)
				    		DebuggerManager.FetchTexture((uint)texInfo.texId);
				}
			}

			// Deactivates at once so a second click cannot queue the fetches again before the next
			// tick recomputes the state.
			m_refreshButton.Deactivated = true;
			m_loadingLabel.RequestDisabled = false;
		}

		void TexturesUpdated(List<yyTexture> _textures)
		{
			// A null list leaves m_textures and the existing rows untouched.
			if (_textures == null)
			{
				m_texCount = m_surfaceCount = 0;
				return;
			}

			m_textures = _textures;
			// Both counts are recorded whatever the view, so switching views has correct counts
			// straight away.
			var list = _textures.Where(_tex => !_tex.IsSurface).ToList();
			var surfaces = _textures.Where(_tex => _tex.IsSurface).ToList();
			m_texCount = list.Count;
			m_surfaceCount = surfaces.Count;

			var data = (m_currentView == eView.Surfaces) ? surfaces : list;
			var displayingSurfaces = m_currentView == eView.Surfaces;
			// Rows are reused by position: with 3 rows and 5 entries, rows 0 to 2 are updated and
			// rows 3 and 4 are created; with 2 entries later, the loop below removes rows 4, 3 and
			// 2 from the end.
			for (int i = 0; i < data.Count; i++)
			{
				yyTexture texInfo = data[i];

				// The number shown in the row label is the surfId or texId, depending on the view.
				int index = displayingSurfaces ? texInfo.surfId : texInfo.texId;
				if (i >= m_table.ItemCount)
				{
					CreateRow(index.ToString(), texInfo, out GUIBase[] gadgets, out GridLayout[] layout);
					TableRow row = m_table.AddRow(gadgets, layout, true);

					// Every new row gets the custom tooltip type, but it is attached only when
					// pixel data exists.
					row.SetCustomTooltip(typeof(yyTextureTooltip));
					if (texInfo.pTexData != null)
						SolbeTec.GUI.Gadgets.ToolTip.AttachToGadget(row, row.ToolTipInfo);
				}
				else
				{
					// Reused rows are found by the layout ids that CreateRow assigns, so those
					// names must stay in step.
					TableRow row = m_table.GetRow(i);
					Label label1 = row.FindGadget<Label>("type");
					Label label2 = row.FindGadget<Label>("size");
					yyTextureImage img = row.FindGadget<yyTextureImage>("tex");

					label1.LocalisationCaption = displayingSurfaces ? "Debugger_Surface" : "Debugger_Texture";
					label1.LocalisationArguments = new[] { index.ToString() };
					label2.Caption = (texInfo.pTexData == null) ? string.Empty : $"{texInfo.pTexData.Length.PrettyBytes(1)} KB ({texInfo.pTexData.Length.PrettyBytes(2, true)} MB)";
					img.SetTexture(texInfo);
					// Keeps the tooltip attachment in step with whether the entry now has pixel
					// data.
					if (texInfo.pTexData != null && !row.ToolTipInfo.Attached)
						SolbeTec.GUI.Gadgets.ToolTip.AttachToGadget(row, row.ToolTipInfo);
					else if (texInfo.pTexData == null && row.ToolTipInfo.Attached)
						SolbeTec.GUI.Gadgets.ToolTip.DetachFromGadget(row, row.ToolTipInfo);
				}
			}

			while (m_table.ItemCount > data.Count)
			{
				m_table.RemoveListItem(m_table.ItemCount - 1, true);
			}

			// Applies the new counts to the button at once instead of waiting for the next tick.
			UpdateRefreshButton();
		}

		/// <summary>
		/// Builds the three cells of a row; the "type", "size" and "tex" layout ids are looked up
		/// by name when rows are reused and by the tooltip.
		/// </summary>
		private static void CreateRow(string _id, yyTexture _tex, out GUIBase[] _gadgets, out GridLayout[] _layout)
		{
			_gadgets = new GUIBase[3];
			_layout = new[] {
				new GridLayout(0), 
				new GridLayout(2, eGridLayoutMode.Fill), 
				new GridLayout(1, eGridLayoutMode.Fill),
			};

			Label label1 = new Label();
			label1.AutoSize = false;
			label1.AutoEllipsis = true;
			label1.Width = GUIMeasurement.Percentage(100);
			label1.LayoutID = new LayoutID("type");
			// Chooses the caption from the entry's own IsSurface flag rather than from the current
			// view.
			label1.LocalisationCaption = _tex.IsSurface ? "Debugger_Surface" : "Debugger_Texture";
			label1.LocalisationArguments = new[] { _id };
			_gadgets[0] = label1;

			Label label2 = new Label(_tex.pTexData == null ? string.Empty : ($"{_tex.pTexData.Length.PrettyBytes(1)} KB ({_tex.pTexData.Length.PrettyBytes(2, true)} MB)"));
			label2.AutoSize = false;
			label2.AutoEllipsis = true;
			label2.Width = GUIMeasurement.Percentage(100);
			_gadgets[1] = label2;
			_gadgets[1].LayoutID = new LayoutID("size");

			_gadgets[2] = new yyTextureImage(_tex);
			_gadgets[2].LayoutID = new LayoutID("tex");
		}
		
		public override void Destroy()
		{
			// Unhooks the manager events so a destroyed view no longer receives ticks or texture
			// updates.
			DebuggerManager.OnTexturesUpdated.Remove(TexturesUpdated);
			DebuggerManager.OnTick.Remove(UpdateRefreshButton);

			base.Destroy();
		}

		public void Load(XmlElement _node)
		{
			LayoutManager.BasicLoad<Debugger_SurfacesView>(this, _node);
		}

		public void AddLayout(XmlElement _node, LayoutInstanceID _instance)
		{
			LayoutManager.BasicAddLayout<Debugger_SurfacesView>(this, _node, _instance);
		}

		public XmlElement Save(XmlElement _parentNode, XmlDocument _parentDocument)
		{
			return LayoutManager.BasicSave(this, _parentNode, _parentDocument);
		}
	}

	/// <summary>
	/// Row image that keeps the yyTexture it shows, so the tooltip can read its size and pixels.
	/// </summary>
	internal class yyTextureImage : Image
	{
		public yyTextureImage(yyTexture _tex)
		{
			StyleName = "debugger_texture_image";
			HandleMouseEvents = false;
			SetTexture(_tex);
		}

		public override void Destroy()
        {
            base.Destroy();
		}

		public void SetTexture(yyTexture _tex)
        {
        	// A null texture keeps the current picture and reference.
        	if(_tex == null)
	        return;
	
	    // The same reference returns early, so repeated updates do not convert the pixels again.
	    if(Texture == _tex)
	        return;
	        
	    Texture = _tex;
	
            ClearFrames();

            // With no pixel data the frames stay cleared, but Texture still points at the entry.
            if(_tex?.pTexData == null)
                return;

            // Converts the raw bytes into a width by height pixel array for the frame.
            uint[] data = ImageFileUtils.ByteToUintArray(_tex.width, _tex.height, _tex.pTexData);
            ImageRef img = new ImageRef(_tex.width, _tex.height, data);
            SetFrame(img, 0);
        }
        public yyTexture Texture { get; private set; }
	}
        
	internal class yyTextureTooltip : ToolTip
	{
		/// <summary>
		/// Padding added around the preview, 24 DPI pixels by default.
		/// </summary>
		[CSS("edge_buffer")] public GUIMeasurement Buffer { get; set; }
		[CSS("text_color")] public Colour TextColor { get; set; }

		private yyTextureImage m_tex;
		private Image m_img;
		private FontTTF m_font;

		public yyTextureTooltip() : base()
		{
			Buffer = GUIMeasurement.DpiPixels(24);
			TextColor = Colour.Black;
			StyleName = "debugger_texture_tooltip";

			m_font = FontManager.GetFont(IDE.DefaultFont, IDE.DefaultFontSize, IDE.DefaultFontStyle, IDE.DefaultFontStyleAA, IDE.DefaultFontStyleName, true);
			OnClientRender.DoEveryTime(RenderTextureInfo);
		}

		void RenderTextureInfo(TimeSpan _deltatime, rect _contentarea)
		{
			// m_img is only created in SetupLayout after the same pixel check, so this guard also
			// keeps m_img from being read before it exists.
			if (m_tex?.Texture?.pTexData == null)
				return;

			if(m_img.Frame != null && m_img.Frame.FrameTexture != null)
				Scene.DrawTexturedQuadRegion(m_img.Frame.FrameTexture, m_img.RenderRect, new rect(0f, 0f, m_img.RenderRect.w, m_img.RenderRect.h));

			// The "width x height" text is anchored at the horizontal centre, 2 pixels below the
			// top.
			point c = _contentarea.Centre();
			TextRenderer.DrawText($"{m_tex.Texture.width} x {m_tex.Texture.height}", c.x, _contentarea.top + 2f, m_font.FontForCurrentDPI(),
									eFontAlign.fa_right | eFontAlign.fa_top, eFontAlign.fa_left, TextColor);
		}

		public override void SetupLayout(ToolTipInfo _info)
		{
			if(m_attachedGadget == null)
				return;

			m_tex = m_attachedGadget.FindGadget<yyTextureImage>("tex");
			if (m_tex?.Texture?.pTexData == null)
				return;

			// Falls back to 1024 when no limit is set. For a 2048x512 texture: hScale 0.5, vScale
			// min(2, 1) = 1, scale 0.5, giving a 1024x256 preview; scales are capped at 1 so small
			// textures are never enlarged.
			float maxWidth = (MaxWidth != null) ? (MaxWidth.ToPixels(this) - Buffer.ToPixels(this)) : (1024f);
			float maxHeight = (MaxHeight != null) ? (MaxHeight.ToPixels(this) - Buffer.ToPixels(this)) : (1024f);
			float texWidth = m_tex.Texture.width;
			float texHeight = m_tex.Texture.height;
			float hScale = Math.Min(maxWidth / texWidth, 1f);
			float vScale = Math.Min(maxHeight / texHeight, 1f);
			float scale = Math.Min(hScale, vScale);
			float width = texWidth * scale;
			float height = texHeight * scale;

			// The tooltip is sized to the preview plus the buffer.
			Width = new GUIMeasurement(width + Buffer.ToPixels(this), eGUIMeasurementMode.FloatPixels);
			Height = new GUIMeasurement(height + Buffer.ToPixels(this), eGUIMeasurementMode.FloatPixels);

			// A fresh Image is built from the texture's pixel bytes on each setup, separate from
			// the row's own image.
			m_img = new Image();
			m_img.HandleMouseEvents = false;
			m_img.Width = new GUIMeasurement(width, eGUIMeasurementMode.FloatPixels);
			m_img.Height = new GUIMeasurement(height, eGUIMeasurementMode.FloatPixels);
			m_img.StyleName = "debugger_texture_tooltip_image";
			uint[] data = ImageFileUtils.ByteToUintArray(m_tex.Texture.width, m_tex.Texture.height, m_tex.Texture.pTexData);
			ImageRef img = new ImageRef(m_tex.Texture.width, m_tex.Texture.height, data);
			m_img.SetFrame(img, 0);

			AddChildGadget(m_img);
		}
	}
}
