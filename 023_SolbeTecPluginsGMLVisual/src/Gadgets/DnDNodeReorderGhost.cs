/*
 * A floating copy of a node window that follows the mouse while the node is dragged to a new
 * position. The constructor copies the window's texture and geometry and hooks both rendering and
 * a per-frame process callback. Each frame, Ghost_OnProcess moves the ghost by the mouse's
 * movement. Once the ghost is far enough from its start, it searches the workspace nodes for the
 * nearest valid drop target and zone, and Ghost_Render highlights that zone. On mouse-up,
 * EndOperation reports the chosen chain, index, zone and offset through OnNodeCompleteReorder, and
 * Destroy unhooks the callback and clears the window's IsReordering flag.
 */
using System;
using System.Collections.Generic;
using SolbeTec;
using SolbeTec.Core.Utils;
using SolbeTec.DnD.Definitions;
using SolbeTec.Graphics;
using SolbeTec.GUI;
using SolbeTec.GUI.Styles;
using SolbeTec.Plugins.GMLVisual.Utils;

namespace SolbeTec.Plugins.GMLVisual.Gadgets;

internal class DnDNodeReorderGhost : GUIBase
{
	[CSS("color_overlay", "the overlay color", 0)]
	public Colour ColorOverlay { get; set; }

	/// <summary>
	/// This is compared against a squared distance, so the default 33 means the ghost must move
	/// more than 33 pixels (1089 squared) before targets are searched.
	/// </summary>
	[CSS("min_distance", "minimum distance before selecting a new location", 0)]
	public int MinMoveDistance { get; set; } = 33;

	[CSS("target_overlay", "the target zone overlay color", 0)]
	public Colour TargetOverlay { get; set; }

	[CSS("drop_zone_size", "the height of the drop zone", 0)]
	public GUIMeasurement DropZoneSize { get; set; }

	/// <summary>
	/// Added to Left in the constructor and subtracted again in EndOperation, so the reported
	/// offset is in the window's own horizontal frame.
	/// </summary>
	public float HorOffset { get; set; }

	public readonly DnDNodeWindow NodeWindow;

	private readonly TextureRef m_nodeTexture;

	/// <summary>
	/// Holds the last mouse position in the parent's child space, and is null until the first
	/// process tick records it.
	/// </summary>
	private point m_prePos;

	private point m_startPos;

	/// <summary>
	/// When this is null, EndOperation reports index -1.
	/// </summary>
	private DnDNodeWindow m_target;

	private readonly IList<DnDNodeWindow> m_windows;

	private eDropZone m_dropZone = eDropZone.None;

	private readonly DnDModule m_module;

	private readonly eActionType m_actionType;

	private readonly bool m_throwCompleteReorder;

	private SystemWeakEventRegistration<ProcessEvent> m_registration_Ghost_OnProcess;

	public DnDNodeReorderGhost(DnDModule _module, DnDNodeWindow _window, bool _throwCompleteReorder = true)
	{
		base.StyleName = "dnd_node_window_ghost";
		m_module = _module;
		NodeWindow = _window;
		HorOffset = _window.AddInputOffset;
		m_actionType = _window.Node.ActionType;
		m_throwCompleteReorder = _throwCompleteReorder;
		m_nodeTexture = new TextureRef(_window.GetTexture().GetActualTexture());
		base.Left = new GUIMeasurement(GUILayout.CalculateValue(_window.DPIPixelToScreenConversion, _window.Left) + HorOffset);
		base.Top = _window.Top;
		base.Width = _window.Width;
		base.Height = _window.Height;
		base.HandleMouseEvents = true;
		OnRender.DoEveryTime(Ghost_Render);
		m_registration_Ghost_OnProcess = WindowManager.OnProcess.DoEveryTime(Ghost_OnProcess);
		// Without a complete reorder the ghost only follows the mouse, and m_windows stays null,
		// which is safe only because FindTargetNode is then never called.
		if (m_throwCompleteReorder)
		{
			base.SysFlags = eSysFlags.DoNotProcess | eSysFlags.SkipProcessEvents;
			m_windows = _module.Workspace.AllNodes;
			OnMouseUp.DoEveryTime(Ghost_OnMouseUp);
		}
	}

	private void Ghost_OnMouseUp(float _mousex, float _mousey, eMouseButtons _buttons)
	{
		if (!_buttons.HasFlag(eMouseButtons.Left))
		{
			EndOperation();
		}
	}

	public void EndOperation(bool _doNothing = false)
	{
		// The _doNothing argument lets a caller end the drag without raising the event.
		if (!m_throwCompleteReorder || _doNothing)
		{
			return;
		}
		if (NodeWindow != null && !NodeWindow.Destroyed && NodeWindow.OnNodeCompleteReorder.HasListeners)
		{
			DnDNodeChain nodeChain = NodeWindow.ParentChain;
			int nodeIndex;
			if (m_target != null)
			{
				nodeIndex = m_target.ChainIndex;
				nodeChain = m_target.ParentChain;
				// Dropping Inside a window that has a chain appends to the end of it; for example,
				// a chain of 3 nodes gives index 3.
				if (m_target.HasChain && m_dropZone == eDropZone.Inside)
				{
					nodeIndex = m_target.NodeChain.Nodes.Count;
					nodeChain = m_target.NodeChain;
				}
			}
			else
			{
				nodeIndex = -1;
			}
			point offset = new point(base.Left.ToPixels(this) - HorOffset, base.Top.ToPixels(this));
			NodeWindow.OnNodeCompleteReorder.Throw(NodeWindow, new object[4] { nodeChain, nodeIndex, m_dropZone, offset });
		}
	}

	private void Ghost_OnProcess(TimeSpan _delta)
	{
		// The mouse goes from screen to desktop client coordinates, then into the parent's child
		// space, the same space as RelativeContentRect.
		ipoint mousepos = DesktopManager.PointToClient(m_module.Package.WindowManager.FindContainingDesktop(this), DesktopManager.ScreenMouse);
		float mousex = mousepos.x;
		float mousey = mousepos.y;
		base.FocusParent.Layout.ConvertScreenPositionToRelative(mousex, mousey, out mousex, out mousey);
		base.FocusParent.Layout.ConvertRelativePositionToChildSpace(mousex, mousey, out mousex, out mousey);
		// The first tick only records the starting mouse and ghost positions.
		if (m_prePos == null)
		{
			m_prePos = new point(mousex, mousey);
			m_startPos = base.RelativeContentRect.position;
			return;
		}
		float diffx = mousex - m_prePos.x;
		float diffy = mousey - m_prePos.y;
		bool moved = false;
		// Only deltas beyond one pixel move the ghost, and each axis updates its stored position
		// separately, so slow drift accumulates until it crosses the threshold.
		if (diffx > 1f || diffx < -1f)
		{
			base.Left = new GUIMeasurement(base.Left.ToPixels(this) + diffx);
			m_prePos.x = mousex;
			base.RequireRender = (moved = true);
		}
		if (diffy > 1f || diffy < -1f)
		{
			base.Top = new GUIMeasurement(base.Top.ToPixels(this) + diffy);
			m_prePos.y = mousey;
			base.RequireRender = (moved = true);
		}
		// The target is re-evaluated only on a frame where the ghost actually moved.
		if (moved && m_throwCompleteReorder)
		{
			if (m_startPos.DistanceSquared(base.RelativeContentRect.position) > MinMoveDistance * MinMoveDistance)
			{
				m_target = FindTargetNode(mousex, mousey);
			}
			else
			{
				m_target = null;
				m_dropZone = eDropZone.None;
			}
		}
	}

	private void Ghost_Render(TimeSpan _deltatime, rect _contentarea)
	{
		if (m_target != null)
		{
			// Above draws a bar over the target's top, Below draws one under its bottom edge less
			// the drop shadow, and Inside draws a vertical bar along its right edge.
			switch (m_dropZone)
			{
			case eDropZone.Above:
				Scene.DrawQuad(m_target.Left.ToPixels(m_target), m_target.Top.ToPixels(m_target) - DropZoneSize.ToPixels(this), m_target.Width.ToPixels(m_target), DropZoneSize.ToPixels(this), TargetOverlay);
				break;
			case eDropZone.Below:
				Scene.DrawQuad(m_target.Left.ToPixels(m_target), m_target.Top.ToPixels(m_target) + m_target.Height.ToPixels(m_target) - m_target.DropshadowOffset + 2f, m_target.Width.ToPixels(m_target), DropZoneSize.ToPixels(this), TargetOverlay);
				break;
			case eDropZone.Inside:
				Scene.DrawQuad(m_target.Left.ToPixels(m_target) + m_target.Width.ToPixels(m_target), m_target.Top.ToPixels(m_target), DropZoneSize.ToPixels(this), m_target.Height.ToPixels(m_target) - m_target.DropshadowOffset + 2f, TargetOverlay);
				break;
			}
		}
		Scene.DrawTexturedQuad(m_nodeTexture, new point(base.Left.ToPixels(this), base.Top.ToPixels(this)), ColorOverlay);
	}

	/// <summary>
	/// The first non-reordering window whose rect holds the mouse and offers a valid zone wins at
	/// once. Otherwise the nearest window with a valid zone wins; if that window is itself
	/// reordering, the zone is kept but the target is null.
	/// </summary>
	private DnDNodeWindow FindTargetNode(float _mousex, float _mousey)
	{
		DnDNodeWindow target = null;
		double shortest = double.MaxValue;
		m_dropZone = eDropZone.None;
		point pos = new point(_mousex, _mousey);
		for (int i = 0; i < m_windows.Count; i++)
		{
			DnDNodeWindow window = m_windows[i];
			rect totalarea = ExtendDropArea(new rect(window.RelativeContentRect), window);
			float bias = 1f;
			if (!window.IsReordering)
			{
				if (!window.IsReordering && window.RelativeContentRect.Contains(pos))
				{
					eDropZone dropzone = GetDropZone(totalarea, pos, i);
					if (dropzone != eDropZone.None)
					{
						m_dropZone = dropzone;
						return window;
					}
				}
				if (totalarea.Contains(pos))
				{
					// For example, a squared distance of 100 counts as 66 when the mouse is inside
					// the extended drop area.
					bias = 0.66f;
				}
			}
			double distance = DnDHelper.GetSqrDistanceToNode(pos, window) * (double)bias;
			if (distance < shortest)
			{
				eDropZone dropzone2 = GetDropZone(totalarea, pos, i);
				if (dropzone2 != eDropZone.None)
				{
					m_dropZone = dropzone2;
					target = ((!window.IsReordering) ? window : null);
					shortest = distance;
				}
			}
		}
		if (m_dropZone != eDropZone.None)
		{
			return target;
		}
		return null;
	}

	private eDropZone GetDropZone(rect _area, point _pt, int _index)
	{
		bool validabove = ValidateDropZone(eDropZone.Above, _index);
		bool validinside = ValidateDropZone(eDropZone.Inside, _index);
		bool validbelow = ValidateDropZone(eDropZone.Below, _index);
		if (validinside)
		{
			float zonesize = DropZoneSize.ToPixels(this);
			// Inside needs the point to clear the top and bottom bands when Above or Below are
			// valid. With top 0, bottom 60 and zone 10, y must lie between 10 and 50, and x must
			// be right of centre.
			bool fitsvert = !validabove || _pt.y > _area.top + zonesize;
			bool fitsvert2 = !validbelow || _pt.y < _area.bottom - zonesize;
			bool fitshor = (!validabove && !validbelow) || _pt.x > _area.Centre().x;
			if (fitsvert && fitsvert2 && fitshor)
			{
				return eDropZone.Inside;
			}
		}
		// Above takes the upper half, and Below, if valid, takes every remaining point.
		if (validabove && _pt.y < _area.top + _area.h * 0.5f)
		{
			return eDropZone.Above;
		}
		if (validbelow)
		{
			return eDropZone.Below;
		}
		return eDropZone.None;
	}

	private bool ValidateDropZone(eDropZone _dropZone, int _index)
	{
		// For a reordering window only Above at index 0 and Below at the last index survive these
		// checks, before DnDHelper has the final say.
		DnDNodeWindow window = m_windows[_index];
		if (_dropZone == eDropZone.Inside && !window.HasChain)
		{
			return false;
		}
		if ((_dropZone == eDropZone.Above || _dropZone == eDropZone.Inside) && _index > 0 && window.IsReordering)
		{
			return false;
		}
		if ((_dropZone == eDropZone.Below || _dropZone == eDropZone.Inside) && _index < m_windows.Count - 1 && window.IsReordering)
		{
			return false;
		}
		if (!DnDHelper.IsValidInsertion(NodeWindow, NodeWindow.Node.ActionType, window, _dropZone))
		{
			return false;
		}
		return true;
	}

	private rect ExtendDropArea(rect _area, DnDNodeWindow _window)
	{
		// The area grows by one zone above and one below, and for chained windows one zone to the
		// right. For example, top 100, h 40 and zone 8 become top 92, h 56.
		float zonesize = DropZoneSize.ToPixels(this);
		_area.top -= zonesize;
		_area.h += zonesize * 2f;
		if (_window.HasChain)
		{
			_area.w += zonesize;
		}
		return _area;
	}

	public override void Destroy()
	{
		base.Destroy();
		// Removing the process hook stops the ghost moving after it is destroyed.
		m_registration_Ghost_OnProcess?.Remove();
		NodeWindow.IsReordering = false;
		m_nodeTexture.Dispose();
	}
}
