using System;
using System.Collections.Generic;
using System.ComponentModel;
using SolbeTec.Core.Utils;

using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Styles;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Resources;
using SolbeTec.Timers;

using SolbeTec.Plugins.GMLVisual.Utils;

namespace SolbeTec.Plugins.GMLVisual.Gadgets
{
	public class DnDNodeTitleBar : GUIBase
	{
		readonly Image				m_collapseIcon				= new Image() { StyleName = "dnd_node_collapse" };
		readonly EvdaRenTimer			m_reorderTimer				= new EvdaRenTimer();
		readonly GUIBase			m_overlay					= new GUIBase() { StyleName = "dnd_node_titlebar_color" };
		readonly Image				m_removeIcon				= new Image() { StyleName = "dnd_node_remove" };
		readonly Image				m_applyToIcon;

		float						m_nodeMinHeight;
		bool						m_collapsed					= false;
		DnDNodeWindow				m_nodeWindow;
		bool						m_selectedThisFrame			= false;
		bool						m_canDrag					= false;
		point						m_clickPoint				= null;
		float						m_previousDeltaX;
		float						m_previousDeltaY;

		#region Style stuff
		[CSS("show_numbering", "whether to show numbering for the title bar", eCSSMode.Read)]
		public bool ShowNumbering { get; set; }

		[CSS("number_format", "the numbering format for the title bar", eCSSMode.Read)]
		public string NumberingFormat { get; set; }

		[CSS("applyto_highlight", "the color used to highlight the current apply to selection", eCSSMode.Read)]
		public Colour ApplyToHighlight { get; set; }
		#endregion

		#region Inheritance stuff
		[CSS("title_left_margin", "the left margin of the title", eCSSMode.Read)]
		public GUIMeasurement TitleLeftMargin { get; set; }

		[CSS("title_left_margin_no_collapse", "the left margin of the title when the node cannot collapse", eCSSMode.Read)]
		public GUIMeasurement TitleLeftMargin_NoCollapse { get; set; }

		[CSS("font", "the title font", eCSSMode.Read)]
		public SolbeTec.Graphics.FontTTF TitleFont { get; set; }

		[CSS("icon_color", "the icon color", eCSSMode.Read)]
		public Colour IconColor { get; set; }
		#endregion

		private bool ReadOnly => NodeWindow.ReadOnly;

		/// <summary>
		/// Gets or sets the node window that this title bar belongs to.
		/// </summary>
		private DnDNodeWindow NodeWindow
		{
			get { return m_nodeWindow; }
			set
			{
				if (m_nodeWindow != null)
					m_nodeWindow.PropertyChanged -= NodeWindow_PropertyChanged;
				m_nodeWindow = value;
				if (value == null)
				{
					Destroy();
					return;
				}
				value.PropertyChanged += NodeWindow_PropertyChanged;
			}
		}

		/// <summary>
		/// Initialises a new instance of the <see cref="DnDNodeTitleBar"/> class.
		/// </summary>
		/// <param name="_nodeWindow">The DnD node window this titlebar belongs to.</param>
		public DnDNodeTitleBar(DnDNodeWindow _nodeWindow)
			: base("dnd_node_titlebar")
		{
			NodeWindow					= _nodeWindow;
			StyleName					= "dnd_node_titlebar";

			OnRender.DoEveryTime(RenderTitleBar);
			DnDModule.OnPreferencesChanged.DoEveryTime(PrefsChanged);

			m_reorderTimer.Repeats = false;
			m_reorderTimer.OnElapse.DoEveryTime(ReorderTimerElapsed);

			OnMouseDown.DoEveryTime(TitleBar_OnMouseDown);
			OnMouseOver.DoEveryTime(TitleBar_OnMouseOver);
			OnMouseUp.DoEveryTime(TitleBar_OnMouseUp);
			OnKeyPressed.DoEveryTime(TitleBar_OnKeyPressed);

			if (_nodeWindow.HasChain || _nodeWindow.Node.HasLayout)
			{
				AddChildGadget(m_collapseIcon, -1);
				m_collapseIcon.OnMouseUp.DoEveryTime(OnCollapseClicked);
				m_collapseIcon.OnFocusAccept.DoEveryTime(delegate {
					SetCollapsed(!NodeWindow.IsCollapsed);
					return;
				});
			}
			else
			{
				TitleLeftMargin = TitleLeftMargin_NoCollapse;
			}

			if (!ReadOnly)
			{
				if ((m_nodeWindow.Node.ActionProperties & SolbeTec.DnD.DnDNode.eActionProperties.RESOURCE) != SolbeTec.DnD.DnDNode.eActionProperties.NONE)
				{
					m_applyToIcon = new Image() { StyleName = "dnd_node_applyto" };
					AddChildGadget(m_applyToIcon, -1);
					m_applyToIcon.OnMouseUp.DoEveryTime(delegate(float c, float n, eMouseButtons x) { ShowApplyTo(); return;});
					m_applyToIcon.OnFocusAccept.DoEveryTime(ShowApplyTo);
				}
				AddChildGadget(m_removeIcon, -1);
				m_removeIcon.OnMouseUp.DoEveryTime(OnRemoveClicked);
				m_removeIcon.OnFocusAccept.DoEveryTime(RemoveNode);
			}
		}

#region Style / Horrible Inheritance
		private void RenderTitleBar(TimeSpan _deltatime, rect _contentarea)
		{
			// Don't render the GUIBillboard part of GUIBase
			base.RenderContent(_deltatime, _contentarea);

			// The overlay is inset by one pixel on every side, so a 100x20 content area gives a
			// 98x18 overlay starting at (1,1), leaving the base border visible around the node
			// colour.
			if (!m_overlay.Destroyed)
			{
				var overlayrect		= new rect(_contentarea);
				overlayrect.left 	+= 1f;
				overlayrect.w 		-= 2f;
				overlayrect.top 	+= 1f;
				overlayrect.h 		-= 2f;
				m_overlay.ContentColour	= NodeWindow.Node.Styling.Color;
				m_overlay.RenderContent(_deltatime, overlayrect);
			}

			float marginsize = TitleLeftMargin != null ? TitleLeftMargin.ToPixels(this) : 0f;
			// The margin is added only for the title renderer and subtracted again afterwards so
			// the caller's rect is left as it was passed in.
			_contentarea.x += marginsize;
			DnDTitleBarRenderer.Render(NodeWindow.Node, TitleFont, IconColor, _contentarea);
			_contentarea.x -= marginsize;
		}
#endregion

		/// <summary>
		/// Creates a context menu for the titlebar object.
		/// </summary>
		/// <returns>A ContextMenu.</returns>
		public ContextMenu CreateContextMenu()
		{
			var menu = DnDModule.CreateContextMenu(m_nodeWindow.Module);
			menu.AddSeparator();

			MenuEntry panto			= menu.AddLocalisedEntry("GMLVisualNodeWindow_CMenu_PanToThis", null, "GmlVisual.PanTo");
			panto.ThrowCommandToOwner = true;
			panto.ClickCommand		= "dnd_editor_panto";

			menu.AddLocalisedEntry("GMLVisualNodeWindow_CMenu_Help"	, null, "Open Manual"		, m_nodeWindow.OpenManualPage);


			return menu;
		}

		/// <summary>
		/// Gets the minimum width that the node window can go down to.
		/// </summary>
		/// <returns></returns>
		public float GetMinimumWidth()
		{
			float minwidth;
			TitleFont.FontForCurrentDPI().MeasureString(NodeWindow.Node.OverriddenName ?? Language.GetString(NodeWindow.Node.Name), out minwidth, out _);
			minwidth += 8f * DPIPixelToScreenConversion;
			if (TitleLeftMargin != null)
			{
				minwidth += TitleLeftMargin.ToPixels(this);
			}
			if (NodeWindow.HeaderHeight != null)
			{
				minwidth += NodeWindow.HeaderHeight.ToPixels(this) * 2f;
			}
			return Math.Max(minwidth, m_nodeWindow.Module.Workspace.NodeMinWidth.ToPixels(this));
		}

		private void ReorderTimerElapsed()
		{
			m_canDrag = !ReadOnly;
		}

		private void PrefsChanged(DnDModule.DnDPreferences _prefs)
		{
			if (m_reorderTimer != null)
				m_reorderTimer.Duration = _prefs.DragTime;
		}
#region Input
		/// <summary>
		/// Called when a key is pressed on any child element.
		/// </summary>
		/// <param name="_key">The key.</param>
		private void TitleBar_OnKeyPressed(char _key)
		{
			// Check if it was an event we care about
			if (Hotkey.IsPressed("Move Focus Next") || Hotkey.IsPressed("Move Focus Previous"))
				return;
			m_nodeWindow.Module.Workspace.Workspace_OnKeyPressed(_key);
		}

		/// <summary>
		/// Assign any mouse clicks
		/// </summary>
		/// <param name="_mousex">The x position of the mouse</param>
		/// <param name="_mousey">The y position of the mouse</param>
		/// <param name="_mousebutton">The button pressed</param>
		private void TitleBar_OnMouseDown(float _mousex, float _mousey, eMouseButtons _buttons)
		{
			if (m_nodeWindow.IsResizing || m_nodeWindow.IsReordering)
				return;
			
			bool LMBDown = _buttons.HasFlag(eMouseButtons.Left);
			if (!m_nodeWindow.IsResizing && LMBDown)
			{
				// Hit test by x only: with the collapse icon at left 4 and width 12, any press
				// left of 20 toggles collapse, before any apply-to or remove check.
				if ( _mousex < m_collapseIcon.MarginRenderRect.left * 2 + m_collapseIcon.MarginRenderRect.w )
				{
					SetCollapsed( !m_nodeWindow.IsCollapsed );
					return;
				}

				if (!ReadOnly)
				{
					// The apply-to band runs from one icon width left of the apply-to icon up to
					// one icon width left of the remove icon; anything further right is taken as a
					// remove press.
					if (m_applyToIcon != null && _mousex > m_applyToIcon.MarginRenderRect.left - m_applyToIcon.MarginRenderRect.w && _mousex < m_removeIcon.MarginRenderRect.left - m_removeIcon.MarginRenderRect.w)
					{
						ShowApplyTo();
						return;
					}
					if ( _mousex > m_removeIcon.MarginRenderRect.left - m_removeIcon.MarginRenderRect.w )
					{
						RemoveNode();
						return;
					}
				}
			}

			// Only reached when no icon band claimed the press, so icon clicks never start
			// selection or dragging.
			m_nodeWindow.Module.Workspace.NodeMouseDown( m_nodeWindow, _buttons );
			if (LMBDown)
			{
				// The click point is what marks a press as live; mouse-over and mouse-up treat
				// null as no press in progress.
				m_clickPoint			= new point(_mousex, _mousey);
				if (!ReadOnly)
				{
					// The duration is read again on every press so a changed drag time takes
					// effect even if the preferences event was missed.
					m_reorderTimer.Duration	= DnDModule.Preferences.DragTime;
					m_reorderTimer.Start();
				}
			}
		}

		/// <summary>
		/// Assign node stuff
		/// </summary>
		/// <param name="_mousex">The x position of the mouse</param>
		/// <param name="_mousey">The y position of the mouse</param>
		/// <param name="_mousebutton">The button pressed</param>
		private void TitleBar_OnMouseUp(float _mousex, float _mousey, SolbeTec.Core.Utils.eMouseButtons _buttons)
		{
			// With the canvas context menu flag set, any release other than a right button opens
			// the menu instead of finishing a click or drag.
			if ( SysFlags.HasFlag(eSysFlags.CANVAS_CONTEXT_MENU) && !_buttons.HasFlag(eMouseButtons.Right) )
			{
				NodeWindow.IsSelected = true;
				ContextMenu?.Destroy();
				ContextMenu = CreateContextMenu();
				ContextMenu.ActivateMenuAtDesktopPos(WindowManager.MouseX, WindowManager.MouseY, this);
				return;
			}

			// A move of at least one pixel on either axis counts as a drag; a smaller jitter is
			// still reported as a plain click.
			bool dragged		= m_nodeWindow.IsSelected && m_clickPoint != null && (Math.Abs(m_clickPoint.x - _mousex) >= 1f || Math.Abs(m_clickPoint.y - _mousey) >= 1f);

			m_nodeWindow.Module.Workspace.NodeMouseUp( m_nodeWindow, _buttons, dragged );
			m_selectedThisFrame = false;

			// Releasing before the timer elapses stops it, so a short click never enables
			// dragging.
			if (!ReadOnly && m_reorderTimer.IsTicking)
			{
				m_reorderTimer.Stop();
			}

			m_clickPoint = null;

			// Drag state is only reset when a drag was enabled; otherwise the stored deltas are
			// left as they are.
			if (!m_canDrag)
				return;

			m_canDrag	= false;
			m_previousDeltaX = m_previousDeltaY = 0;
		}

		/// <summary>
		/// This is our implementation of a drag method :)
		/// </summary>
		/// <param name="_mousex">The mouse x.</param>
		/// <param name="_mousey">The mouse y.</param>
		/// <param name="_mousebutton">The LMB down flag.</param>
		private void TitleBar_OnMouseOver(float _mousex, float _mousey, SolbeTec.Core.Utils.eMouseButtons _buttons)
		{
			if (ReadOnly)
				return;
			
			// Makes sure that we ignore resizes or selections
			if (m_clickPoint == null || m_nodeWindow.IsReordering || !m_nodeWindow.IsSelected)
				return;

			// The previous delta is added back because the click point is moved to the current
			// mouse position after each step.
			float dy = _mousey - m_clickPoint.y + m_previousDeltaY;
			float dx = _mousex - m_clickPoint.x + m_previousDeltaX;
			// Drag or scroll
			if (m_canDrag)
			{
				if (dy != 0)
				{
					// Position is rebuilt in screen pixels from the current pixel value plus the
					// delta, whatever mode the measurement had before.
					m_nodeWindow.Top		= new GUIMeasurement(m_nodeWindow.Top.ToPixels(m_nodeWindow) + dy, eGUIMeasurementMode.Pixels);
					m_clickPoint.y			= _mousey;

					m_previousDeltaY	= dy;

					// Prevent Reorder timer from starting
					if (m_reorderTimer.IsTicking)
						m_reorderTimer.Stop();
				}

				if (dx != 0)
				{
					m_nodeWindow.Left			= new GUIMeasurement(m_nodeWindow.Left.ToPixels(m_nodeWindow) + dx, eGUIMeasurementMode.Pixels);
					m_clickPoint.x			= _mousex;

					m_previousDeltaX	= dx;

					if (m_reorderTimer.IsTicking)
						m_reorderTimer.Stop();
				}
				
				if (dx != 0 || dy != 0)
				{
					// Listeners get the same dx and dy that were applied, so they can move
					// attached nodes by the same amount.
					if (m_nodeWindow.OnNodeMoved.HasListeners)
						m_nodeWindow.OnNodeMoved.Throw(m_nodeWindow, dx, dy);
				}
			}
			else
			{
				// If we're moving to reorder them up and down
				if (dx != 0 || dy != 0)
				{
					// Before the drag timer elapses any movement is handed over as a reorder
					// request, and the window may already be destroyed by then.
					if (m_nodeWindow != null && !m_nodeWindow.Destroyed && m_nodeWindow.OnNodeBeginReorder.HasListeners)
						m_nodeWindow.OnNodeBeginReorder.Throw(m_nodeWindow, new object[0]);
				}
			}
		}

		/// <summary>
		/// Called when MouseUp pressed on the Remove button.
		/// </summary>
		/// <param name="_mousex">The mouse x position.</param>
		/// <param name="_mousey">The mouse y position.</param>
		/// <param name="_mousebutton">The mouse buttons.</param>
		private void OnRemoveClicked(float _mousex, float _mousey, SolbeTec.Core.Utils.eMouseButtons _buttons)
		{
			// Don't delete if we're resizing the parent
			if (m_nodeWindow.IsResizing || !m_removeIcon.RelativeContentRect.Contains(new point(_mousex, _mousey)))
				return;

			RemoveNode();
		}

		/// <summary>
		/// Removes the node from the parent chain, or deletes the chain.
		/// </summary>
		private void RemoveNode()
		{
			if (ReadOnly)
				return;

			if (m_nodeWindow != null)
			{
				m_nodeWindow.Module.Workspace.ShowDeleteDialog(delegate {
					// The delete dialog answers later, by which time the window or this bar may
					// already be gone.
					if (m_nodeWindow == null || Destroyed)
						return;
					if (m_nodeWindow.ParentChain != null)
					{
						m_nodeWindow.ParentChain.RemoveNode(m_nodeWindow);
					}

					// Clear focus
					m_nodeWindow.Module.Package.WindowManager.SetFocus(m_nodeWindow.Module.Workspace, true, false, false);

					m_nodeWindow.Destroy();
					Destroy();
				});
			}
		}

		/// <summary>
		/// Shows the apply to explorer for the node.
		/// </summary>
		private void ShowApplyTo()
		{
			if (ReadOnly)
				return;

			IList<ListViewItem> itemdata = new List<ListViewItem>();

			var itemSelf				= new ListViewItem("DnD/icon_self.png", "GMLVisualModule_ApplyTo_Self");
			var itemOther				= new ListViewItem("DnD/icon_other.png", "GMLVisualModule_ApplyTo_Other");
			var itemAll					= new ListViewItem("DnD/icon_all.png", "GMLVisualModule_ApplyTo_All");
			itemdata.Add(itemSelf);
			itemdata.Add(itemOther);
			itemdata.Add(itemAll);

			bool expressionmode			= NodeWindow.Node.ApplyTo.ApplyToResource;
			bool found					= false;
			foreach (var g in ResourcesHelper.BuildResourceListView(new ResourceListViewParams(NodeWindow.Module, new Type[] { typeof(GMObject) })))
			{
				itemdata.Add(g);
				// Only the first list entry whose tag matches the resource is highlighted, and
				// only when the node applies to a resource.
				if (expressionmode && !found && g.Tag == NodeWindow.Node.ApplyTo.Resource)
				{
					g.HighlightColor	= ApplyToHighlight;
					found				= true;
				}
			}

			// In expression mode only the three fixed expressions get a highlight; any other
			// expression leaves all three plain.
			if (!expressionmode)
			{
				if (NodeWindow.Node.ApplyTo.Expression == "self")
					itemSelf.HighlightColor	= ApplyToHighlight;
				else if (NodeWindow.Node.ApplyTo.Expression == "other")
					itemOther.HighlightColor	= ApplyToHighlight;
				else if (NodeWindow.Node.ApplyTo.Expression == "all")
					itemAll.HighlightColor	= ApplyToHighlight;
			}

			// The handler is registered once per opening, so each apply-to result is applied to
			// the node that opened the explorer.
			DnDModule.ApplyToExplorer.OnApplyTo.DoOnce(delegate(eApplyToInput _type, object _data) {
				switch (_type)
				{
					case eApplyToInput.Expression:
						NodeWindow.Node.ApplyTo.Expression	= (string)_data;
						break;
					case eApplyToInput.Item:
						ListViewItem item					= (ListViewItem)_data;
						if (item == itemSelf)
							NodeWindow.Node.ApplyTo.Expression	= "self";
						else if (item == itemOther)
							NodeWindow.Node.ApplyTo.Expression	= "other";
						else if (item == itemAll)
							NodeWindow.Node.ApplyTo.Expression	= "all";
						else
							NodeWindow.Node.ApplyTo.Resource	= item.Tag as ResourceBase;
						break;
				}
			});

			DnDModule.ApplyToExplorer.Activate(NodeWindow.Node.ApplyTo, itemdata, new string[] { Language.GetString(NodeWindow.Node.Name) });
		}

		/// <summary>
		/// Called when the collapse icon is clicked.
		/// </summary>
		/// <param name="_mousex">The mouse x position.</param>
		/// <param name="_mousey">The mouse y position.</param>
		/// <param name="_mousebutton">The mouse buttons.</param>
		private void OnCollapseClicked(float _mousex, float _mousey, SolbeTec.Core.Utils.eMouseButtons _buttons)
		{
			if (m_nodeWindow.IsResizing)
				return;

			SetCollapsed( !m_nodeWindow.IsCollapsed);
		}
#endregion

		/// <summary>
		/// Sets whether the node is collapsed.
		/// </summary>
		public void SetCollapsed(bool _collapsed)
		{
			// Returns early when the state shown here does not change, which also stops the
			// property-changed handler from recursing when IsCollapsed is set below. It is kept
			// apart from the window's, so IsCollapsed set elsewhere still reaches the visuals.
			if (m_collapsed == _collapsed)
				return;
			m_collapsed = _collapsed;

			var oldheight	= m_nodeWindow.Height.value;
			if (m_nodeWindow.Node.HasLayout)
			{
				if (_collapsed)
				{
					// The minimum height is saved before it is zeroed so expanding can put it
					// back; collapsing twice in a row cannot happen because of the check above.
					m_nodeMinHeight			= m_nodeWindow.MinHeight.value;
					m_nodeWindow.MinHeight	= GUIMeasurement.NativePixels(0);
					// A collapsed node keeps only its header plus the drop shadow, e.g. a 24 pixel
					// header with a 3 pixel shadow gives a height of 27.
					m_nodeWindow.Height		= new GUIMeasurement(m_nodeWindow.HeaderHeight.ToPixels(m_nodeWindow) + m_nodeWindow.DropshadowOffset, eGUIMeasurementMode.Pixels);
					m_collapseIcon.StyleName= "dnd_node_expand";
				}
				else
				{
					m_nodeWindow.MinHeight	= new GUIMeasurement(m_nodeMinHeight, eGUIMeasurementMode.Pixels);
					m_nodeWindow.Height		= new GUIMeasurement(m_nodeWindow.ActualHeight, eGUIMeasurementMode.Pixels);
					m_collapseIcon.StyleName= "dnd_node_collapse";
				}
			}
			else
			{
				m_collapseIcon.StyleName	= _collapsed ? "dnd_node_expand" : "dnd_node_collapse";
			}

			// Sets the visual effects, Note that node windows do NOT update themselves, so we'll do it here
			m_nodeWindow.IsCollapsed	= _collapsed;

			// Only do this if it wasn't set by the undo/redo manager
			if (m_nodeWindow.OnNodeCollapseChanged.HasListeners && !m_nodeWindow.RestoringLayout)
				m_nodeWindow.OnNodeCollapseChanged.Throw(m_nodeWindow, new object[] { m_nodeWindow.Height.ToPixels(m_nodeWindow) - oldheight });
		}
		
		/// <summary>
		/// Perform visual changes.
		/// </summary>
		/// <param name="_sender"></param>
		/// <param name="_e"></param>
		private void NodeWindow_PropertyChanged(object _sender, PropertyChangedEventArgs _e)
		{
			switch (_e.PropertyName)
			{
				case "Node":
				case "IsCollapsed":
					SetCollapsed(m_nodeWindow.IsCollapsed);
					break;
				case "IsSelected":
					m_overlay.StyleName	= m_nodeWindow.IsSelected ? "dnd_node_titlebar_color_selected" : "dnd_node_titlebar_color";
					RequireRender		= true;
					break;
			}
		}

		/// <summary>
		/// Destroys this instance.
		/// </summary>
		override public void Destroy()
		{
			base.Destroy();
			// The preferences event is module-wide and would keep calling this bar after it is
			// destroyed unless removed.
			DnDModule.OnPreferencesChanged.Remove(PrefsChanged);
		}
	}
}
