/*
 * Tracks a drag rectangle over node windows and selects each node whose content centre falls
 * inside it, or deselects it in deselect mode. It remembers which nodes it changed, so shrinking
 * the rectangle restores only those and leaves alone any node that already had the target state.
 */
using System.Collections.Generic;
using SolbeTec.Core.Utils;
using SolbeTec.Plugins.GMLVisual.Gadgets;
using System;

namespace SolbeTec.Plugins.GMLVisual.Utils
{
    class SelectionRectangle
    {
        IList<DnDNodeWindow> m_windows;
        IList<DnDNodeWindow> m_selections = new List<DnDNodeWindow>();

        public bool DeselectMode { get; set; }
        point m_start;
        point m_end;

        /// <summary>
        /// Start and End normalise the two corners, so dragging up or left still gives a
        /// non-negative Width and Height.
        /// </summary>
        public point Start { get { return new point(Math.Min(m_start.x, m_end.x), Math.Min(m_start.y, m_end.y)); } }
        public point End { get { return new point(Math.Max(m_start.x, m_end.x), Math.Max(m_start.y, m_end.y)); } }
        public float Width { get { return End.x - Start.x; } }
        public float Height { get { return End.y - Start.y; } }

        public SelectionRectangle(IList<DnDNodeWindow> _windows, point _start, bool _deselectMode)
        {
            DeselectMode = _deselectMode;

            m_windows = _windows;
            m_start = _start;
            m_end   = _start;
        }

        public void Update(point _pt)
        {
            m_end = _pt;

            var rect = new rect(Start.x, Start.y, Width, Height, true);

            foreach (var node in m_windows)
            {
                if (rect.Contains(node.RelativeContentRect.Centre()))
                {
                    if (node.IsSelected == DeselectMode)
                    {
                        m_selections.Add(node);
                        node.IsSelected = !DeselectMode;
                    }
                }
                else if (node.IsSelected != DeselectMode && m_selections.Contains(node))
					{
						m_selections.Remove(node);
						node.IsSelected = DeselectMode;
					}
			}
		}

    }
}
