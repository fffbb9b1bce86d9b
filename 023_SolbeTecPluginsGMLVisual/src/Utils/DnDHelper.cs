/*
 * Geometry and placement rules for the drag-and-drop node editor. GetSqrDistanceToNode measures
 * how near a point is to a node window's edges. IsValidInsertion decides whether a node of a given
 * action type may be dropped above, below or inside a target node. It uses ParentHasFlag to test
 * the flags of the window that owns the receiving chain, or of that window's ancestors.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using SolbeTec.Core.Utils;
using SolbeTec.DnD.Definitions;

namespace SolbeTec.Plugins.GMLVisual.Utils
{
    public class DnDHelper
    {
        /// <summary>
        /// Returns the smallest squared distance from the point to the midpoints of the node's four
        /// edges. For a rect from (0,0) to (10,20) and a point at (15,10), the right midpoint
        /// (10,10) gives 25. Squared values skip the square root and still compare in the same
        /// order.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double GetSqrDistanceToNode(point from, Gadgets.DnDNodeWindow node)
        {
            rect rect = node.RelativeContentRect;
            double distX1 = from.DistanceSquared(new point(rect.right, rect.Centre().y));
            double distX2 = from.DistanceSquared(new point(rect.left, rect.Centre().y));
            double distY1 = from.DistanceSquared(new point(rect.Centre().x, rect.top));
            double distY2 = from.DistanceSquared(new point(rect.Centre().x, rect.bottom));

            return Math.Min(distX1, Math.Min(distX2, Math.Min(distY1, distY2)));
        }

		public static bool IsValidInsertion(Gadgets.DnDNodeWindow _moving, eActionType _actionType, Gadgets.DnDNodeWindow _dropTarget, eDropZone _dropZone)
		{
			// A drop inside needs a target that has a chain to receive the node.
			if (_dropZone == eDropZone.Inside && (_dropTarget == null || _dropTarget.HasChain == false))
				return false;

			if (_moving != null && _dropTarget != null)
			{
				// A node must not be dropped into a chain that it owns itself
				var parent = _dropTarget.ParentChain;

				// Climbs through every enclosing chain, not only the nearest, so a drop at any
				// depth of the moving node's own nesting is refused.
				while (parent != null)
				{
					if (parent.OwnerWindow == _moving)
						return false;
					parent = parent.OwnerWindow?.ParentChain;
				}
			}

			// An else can only go directly inside an if
			if (_actionType.HasFlag(eActionType.Else) == true)
				return ParentHasFlag(_dropTarget, _dropZone, false, eActionType.If);

			// Nothing but an else goes directly inside an if
			if (_dropTarget != null && ParentHasFlag(_dropTarget, _dropZone, false, eActionType.If))
				return false;

			// An End statement has to follow a node that expects one
			if (_actionType.HasFlag(eActionType.End))
			{
				if (_dropTarget == null)
					return false;

				if (_dropZone == eDropZone.Inside)
				{
					var lastDrop = _dropTarget.NodeChain.Nodes.LastOrDefault();

					if (lastDrop == null || lastDrop.Node.ActionType.HasFlag(eActionType.EndLast) == false)
						return false;
				}
				else
				{
					// The first node of a chain has no predecessor to end, so an End cannot go
					// above it. Otherwise the node just before the drop point must carry EndLast.
					if (_dropZone == eDropZone.Above && _dropTarget.ChainIndex == 0)
						return false;
					var windowToCheck = _dropZone == eDropZone.Above ? _dropTarget.ParentChain.Nodes[_dropTarget.ChainIndex - 1] : _dropTarget;

					if (windowToCheck.ParentChain != _dropTarget.ParentChain || windowToCheck.Node.ActionType.HasFlag(eActionType.EndLast) == false)
						return false;
				}
			}

			if (_actionType.HasFlag(eActionType.ControlFlow_Break))
			{
				return _dropTarget != null && ParentHasFlag(_dropTarget, _dropZone, true, eActionType.Condition, eActionType.Else);
			}

			// Keeps End nodes directly after an EndLast node: only an EndLast node may be placed
			// just in front of an existing End.
			if (_dropTarget != null)
			{
				if (_dropZone == eDropZone.Above)
				{
					if (_dropTarget.Node.ActionType.HasFlag(eActionType.End) && _actionType.HasFlag(eActionType.EndLast) == false)
						return false;
				}
				else if (_dropZone == eDropZone.Below)
				{
					int index = _dropTarget.ChainIndex + 1;
					if (index < _dropTarget.ParentChain.Nodes.Count && _dropTarget.ParentChain.Nodes[index].Node.ActionType.HasFlag(eActionType.End) && _actionType.HasFlag(eActionType.EndLast) == false)
						return false;
				}
			}

			return true;
        }

        /// <summary>
        /// With Inside, the receiving chain belongs to the target, so the target itself is tested;
        /// otherwise the owner of the target's chain is tested. Without _recurse only that one
        /// window counts; with it, each owner further up is tested too. A target with no parent
        /// chain gives false, even for Inside.
        /// </summary>
        private static bool ParentHasFlag(Gadgets.DnDNodeWindow _target, eDropZone _dropZone, bool _recurse, params eActionType[] _flags)
        {
            if (_target == null || _target.ParentChain == null)
                return false;

            Gadgets.DnDNodeWindow chainParent = (_dropZone == eDropZone.Inside) ? _target : _target.ParentChain.OwnerWindow;

            if (chainParent == null)
                return false;

            while (chainParent.ParentChain != null && chainParent.ParentChain.OwnerWindow != null)
            {
                if (_flags.Any(_type => chainParent.Node.ActionType.HasFlag(_type)))
                    return true;

                if (_recurse == false)
                    return false;

				// Go next root chain (parent of this node we need to test)
				chainParent = chainParent.ParentChain.OwnerWindow;
			}

            return _flags.Any(_type => chainParent.Node.ActionType.HasFlag(_type));

        }
    }
}
