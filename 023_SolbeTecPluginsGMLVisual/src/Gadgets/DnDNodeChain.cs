#region Using Statements

using System;
using System.Collections.Generic;
using System.Linq;
using SolbeTec.Core.Utils;
using SolbeTec.Graphics;
using SolbeTec.GUI;
using SolbeTec.GUI.Styles;

#endregion

namespace SolbeTec.Plugins.GMLVisual.Gadgets
{
    public class DnDNodeChain
    {
        // Constants (these are pixels):
        private const float BEZIER_BRANCH_FLOW_LENGTH = 20f;

        // Variables:
        /// <summary>
        /// Owner module.
        /// </summary>
        private readonly DnDModule m_module;

        /// <summary>
        /// My primitive builder (for all nodes).
        /// </summary>
        private PrimitiveBuilder<VertexFormatXYC> m_builder;

        #region Public Accessors

        /// <summary>
        /// The node this chain is connected to.
        /// </summary>
        public DnDNodeWindow OwnerWindow { get; private set; }

        /// <summary>
        /// The collection of nodes in this chain.
        /// </summary>
        public readonly List<DnDNodeWindow> Nodes = new List<DnDNodeWindow>();

        /// <summary>
        /// Invoked if the node list changes.
        /// </summary>
        public WeakEventStruct<EmptyCallback> NodeListChanged = new WeakEventStruct<EmptyCallback>();

        #endregion

        /// <summary>
        /// Instantiates a new node chain.
        /// </summary>
        /// <param name="_module">The owner module.</param>
        public DnDNodeChain(DnDModule _module)
        {
            // ---------------------------------
            m_module = _module;
            // ---------------------------------
        }

        /// <summary>
        /// Instantiates a new node chain.
        /// </summary>
        /// <param name="_module">The owner module.</param>
        /// <param name="_owner">The owner node.</param>
        public DnDNodeChain(DnDModule _module, DnDNodeWindow _owner) : this(_module)
        {
            // ---------------------------------
            OwnerWindow = _owner;
            // ---------------------------------
        }

        #region Methods

        /// <summary>
        /// Adds a new node to the end of this container.
        /// </summary>
        /// <param name="_window">The node to add.</param>
        /// <param name="_index">The index to add at.</param>
        /// <param name="_alignToNext">Whether to align the node with the next node instead of moving all at the end of the list in the chain.</param>
        public void AddNode(DnDNodeWindow _window, int _index = -1, bool _alignToNext = false)
        {
            // ---------------------------------
            // Remove the old:
            if (Nodes.Contains(_window))
            {
                // The window is about to be taken out of this list, so every index after its
                // current slot shifts down by one; decrementing keeps _index pointing at the same
                // neighbour. Example: moving the node at 2 to 5 ends up inserting at 4.
                if (_window.ChainIndex < _index)
                {
                    _index--;
                }

                // Removal also pulls the nodes below up by this window's height plus its inner
                // chain, so the push-down later in this method has to start from a layout where
                // the window is gone.
                RemoveNode(_window);
            }

            if (OwnerWindow != null)
            {
                // The node model is updated here; the visual list and layout follow below.
                OwnerWindow.Node.AddChildNode(_window.Node, _index);
            }

            // Fix index:
            if (_index >= Nodes.Count)
            {
                // An index at or past the end means "append", which takes the append branch below
                // instead of Insert.
                _index = -1;
            }

            // The position is recorded before repositioning so the delta for the inner chain can
            // be worked out afterwards. A missing measurement counts as 0.
            float prevTop = _window.Top != null ? _window.Top.ToPixels(_window) : 0f;
            float prevLeft = _window.Left != null ? _window.Left.ToPixels(_window) : 0f;

            // Move:
            if (_index > -1 && Nodes.Count > _index)
            {
                int globalIndex = m_module.Workspace.ChainIndexToGlobalIndex(this, _index);

                // Get top:
                float top = 0f;
                if (_alignToNext)
                {
                    // With _alignToNext the node takes the Y of the node it goes in front of.
                    // Otherwise it sits below the previous node, and index 0 starts at 0.
                    top = m_module.Workspace.GetYAt(globalIndex);
                }
                else if (globalIndex > 0)
                {
                    top = m_module.Workspace.GetHeightAt(globalIndex - 1);
                }

                _window.Top = new GUIMeasurement(top);

                // Set left:
                float left = m_module.Workspace.GetXAt(_alignToNext || globalIndex == 0
                    ? globalIndex
                    : m_module.Workspace.ChainIndexToGlobalIndex(this, _index - 1));

                // The first node of an owned chain is placed with its left edge at the owner's X,
                // so it sits indented. Every other node is centred on the neighbour's X.
                if (!_alignToNext && _index == 0 && OwnerWindow != null)
                {
                    _window.Left = new GUIMeasurement(left);
                }
                else
                {
                    _window.Left =
                        new GUIMeasurement(left - (_window.Width.ToPixels(_window) * 0.5f));
                }

                // Add:
                Nodes.Insert(_index, _window);
            }
            else
            {
                // A root chain with no owner places new nodes at the workspace bottom, centred
                // under the last node. On an empty chain that centre is X 0.
                if (OwnerWindow == null)
                {
                    _window.Top = new GUIMeasurement(m_module.Workspace.GetBottom());
                    _window.Left = new GUIMeasurement(GetXPositionOfNext() - (_window.Width.ToPixels(_window) * 0.5f));
                }
                else if (!Nodes.Any())
                {
                    // The first node of an owned chain starts at the owner's bottom edge and the
                    // owner's X.
                    _window.Top = new GUIMeasurement(m_module.Workspace.GetHeightOf(OwnerWindow));
                    _window.Left = new GUIMeasurement(m_module.Workspace.GetXOf(OwnerWindow));
                }
                else
                {
                    _window.Top = new GUIMeasurement(m_module.Workspace.GetHeightOf(GetLastNode(Nodes.Last())));
                    _window.Left = new GUIMeasurement(m_module.Workspace.GetXOf(Nodes.Last()) - (_window.Width.ToPixels(_window) * 0.5f));
                }

                // Add:
                Nodes.Add(_window);
            }

            // Set parent:
            _window.ParentChain = this;

            // Add to the ciel:
            m_module.Workspace.AddChildGadget(_window);

            // Update:
            if (_window.HasChain && _window.NodeChain.Nodes.Any())
            {
                // The inner chain still holds its old coordinates, so it is moved by the same
                // delta as this window. Example: a window moved from Top 100 to Top 160 moves
                // every inner node down by 60.
                _window.NodeChain.MoveChain(_window.Top.ToPixels(_window) - prevTop, _window.Left.ToPixels(_window) - prevLeft);

                DnDNodeWindow last = GetLastNode(_window.NodeChain.Nodes.Last());
                if (last.GlobalIndex > -1)
                {
                    // The space to open below is the window plus its whole inner chain, and the
                    // push starts at the deepest nested node so nothing inside the moved subtree
                    // gets shifted.
                    float newBelowHeight = _window.NodeChain.GetChainHeight() + _window.Height.ToPixels(_window);
                    m_module.Workspace.PushBelowNodes(last, newBelowHeight + m_module.Workspace.NodeDistance.value);
                }
            }
            else
            {
                m_module.Workspace.PushBelowNodes(_window, _window.Height.ToPixels(_window) + m_module.Workspace.NodeDistance.value);
            }

            _window.NodePositionChanged();
            m_module.Workspace.SetModified();
            if (NodeListChanged.HasListeners)
            {
                NodeListChanged.Throw();
            }
            // ---------------------------------
        }

        /// <summary>
        /// Removes a node from this container.
        /// </summary>
        /// <param name="_window">The node to remove.</param>
        public void RemoveNode(DnDNodeWindow _window)
        {
            // ---------------------------------
            if (!Nodes.Contains(_window))
            {
                // A window that is not in this chain is ignored, so calling this twice is
                // harmless.
                return;
            }

            Nodes.Remove(_window);
            if (OwnerWindow != null)
            {
                OwnerWindow.Node.RemoveChildNode(_window.Node);
            }

            // Push down:
            float height = _window.Height.ToPixels(_window);
            if (_window.HasChain)
            {
                height += _window.NodeChain.GetChainHeight();
            }

            // This mirrors the push-down in AddNode with a negative amount, closing the gap of the
            // window, its inner chain and one NodeDistance.
            m_module.Workspace.PushBelowNodes(GetLastNode(_window), -height - m_module.Workspace.NodeDistance.value);

            // Remove from the ciel:
            m_module.Workspace.RemoveGadget(_window);
            _window.ParentChain = null;
            m_module.Workspace.SetModified();
            if (NodeListChanged.HasListeners)
            {
                NodeListChanged.Throw();
            }
            // ---------------------------------
        }

        /// <summary>
        /// Returns the height of this entire chain.
        /// </summary>
        private float GetChainHeight()
        {
            // ---------------------------------
            if (!Nodes.Any())
            {
                return 0f;
            }

            float top = m_module.Workspace.GetYOf(Nodes.First());
            // Subtracting the owner's bottom edge from the first node's Y cancels the gap between
            // the owner and the first node. The result is measured from the owner's bottom edge to
            // the bottom of the deepest last node.
            float bottom = top - m_module.Workspace.GetHeightOf(OwnerWindow);
            DnDNodeWindow lastWindow = GetLastNode(Nodes.Last());
            return m_module.Workspace.GetHeightOf(lastWindow) - top + bottom;
            // ---------------------------------
        }

        /// <summary>
        /// Destroys all nodes in this chain.
        /// </summary>
        public void RemoveAllNodes()
        {
            // ---------------------------------
            foreach (DnDNodeWindow node in Nodes.ToList())
            {
                RemoveNode(node);
            }
            // ---------------------------------
        }

        /// <summary>
        /// Returns the X position of the next child node.
        /// </summary>
        public float GetXPositionOfNext()
        {
            // ---------------------------------
            if (!Nodes.Any())
            {
                return 0f;
            }

            var last = Nodes.Last();
            return last.Left.ToPixels(last) + last.Width.ToPixels(last) * 0.5f;
            // ---------------------------------
        }

        /// <summary>
        /// Deselects all nodes contained within.
        /// </summary>
        /// <param name="_except">Nodes to exclude from deselection.</param>
        public void DeselectAllNodes(IList<DnDNodeWindow> _except = null)
        {
            // ---------------------------------
            var nodes = _except != null ? Nodes.Except(_except) : Nodes;
            foreach (var node in nodes)
            {
                node.IsSelected = false;
                if (node.HasChain)
                {
                    node.NodeChain.DeselectAllNodes(null);
                }
            }
            // ---------------------------------
        }

        /// <summary>
        /// Selects all nodes contained within.
        /// </summary>
        public void SelectAllNodes()
        {
            // ---------------------------------
            foreach (var node in Nodes)
            {
                node.IsSelected = true;
                if (node.HasChain)
                {
                    node.NodeChain.SelectAllNodes();
                }
            }
            // ---------------------------------
        }

        /// <summary>
        /// Renders the chain lines between each node.
        /// </summary>
        /// <param name="_workspace">The owner workspace.</param>
        /// <param name="_builder">The parent's primitive builder.</param>
        public void RenderChain(DnDWorkspace _workspace, PrimitiveBuilder<VertexFormatXYC> _builder = null)
        {
            // ---------------------------------
            IList<DnDNodeWindow> sourceList;
            if (OwnerWindow != null)
            {
                sourceList = new List<DnDNodeWindow>(Nodes);
                sourceList.Insert(0, OwnerWindow);
            }
            else
            {
                sourceList = Nodes;
            }

            // Read preferences:
            int softness = DnDModule.Preferences.ChainSoftness;
            int thickness = DnDModule.Preferences.ChainThickness;

            // Get coloured based on type:
            Colour color = _workspace.RootChainColor;
            if (OwnerWindow != null)
            {
                if (OwnerWindow.Node.ActionType.HasFlag(SolbeTec.DnD.Definitions.eActionType.CodeFalse))
                {
                    color = _workspace.FalseChainColor;
                }
                else if (OwnerWindow.Node.ActionType.HasFlag(SolbeTec.DnD.Definitions.eActionType.CodeTrue))
                {
                    color = _workspace.TrueChainColor;
                }
            }

            // Draw:
            m_builder = m_builder ?? new PrimitiveBuilder<VertexFormatXYC>(ePrimType.TriangleList, softness * 9 + 3, "Node Chain");
            DnDNodeWindow prev = null;
            foreach (DnDNodeWindow node in sourceList)
            {
                if (prev != null)
                {
                    // Calculate scoping, otherwise weird blue shit happens outside of window space region:
                    rect viewArea = _workspace.ChildSpaceArea;
                    // The connector is skipped only when both ends are off the same side of the
                    // view area. A segment crossing the view is still drawn even when both nodes
                    // are outside it.
                    if (!((node.RelativeContentRect.bottom < viewArea.top && prev.RelativeContentRect.bottom < viewArea.top) ||
                          (node.RelativeContentRect.top > viewArea.bottom && prev.RelativeContentRect.top > viewArea.bottom) ||
                          (node.RelativeContentRect.right < viewArea.left && prev.RelativeContentRect.right < viewArea.left) ||
                          (node.RelativeContentRect.left > viewArea.right && prev.RelativeContentRect.left > viewArea.right)))
                    {
                        float top1 = prev.RelativeContentRect.bottom - prev.DropshadowOffset;
                        point centre1 = node.RelativeContentRect.Centre();
                        int number = 1;

                        // A straight connector is used for a chain's first link from its owner, or
                        // when the previous node has no inner chain. Otherwise the line has to
                        // route around that node's nested blocks.
                        if (!prev.HasChain || prev == OwnerWindow)
                        {
                            // Regular curve:
                            point centre2 = prev.RelativeContentRect.Centre();
                            // A vertically aligned connector needs only one segment. Softness
                            // segments are spent only when the ends are more than 1 pixel apart
                            // horizontally.
                            if (Math.Abs(centre2.x - centre1.x) > 1f)
                            {
                                number = softness;
                            }

                            Scene.DrawBezierCurve(
                                new Vector2(centre2.x, top1 - thickness),
                                new Vector2(centre1.x, node.Top.ToPixels(node) + thickness),
                                1f,
                                thickness,
                                number,
                                true,
                                color,
                                m_builder);
                        }
                        else
                        {
                            // If the previous node we're hooking into has a chain, we need to route that flow through
                            // the top of the node in an attempt to try and create a flowchart like structure.
                            float localTop1 = node.Top.ToPixels(node) + node.BranchChainOffset.ToPixels(node) + 1;
                            float localTop2 = prev.Top.ToPixels(prev) + prev.BranchChainOffset.ToPixels(prev) + 1;
                            // The detour runs BEZIER_BRANCH_FLOW_LENGTH pixels to the left of the
                            // leftmost of the two nodes, so it clears both blocks. Example: lefts
                            // of 200 and 180 give a route at x = 160.
                            float minLeft = Math.Min(node.Left.ToPixels(node), prev.Left.ToPixels(prev)) - BEZIER_BRANCH_FLOW_LENGTH;

                            Scene.DrawBezierCurve(
                                new Vector2(prev.Left.ToPixels(prev), localTop2),
                                new Vector2(minLeft, localTop2),
                                1f,
                                thickness,
                                1,
                                false,
                                color,
                                m_builder);

                            Scene.DrawBezierCurve(
                                new Vector2(minLeft, localTop2),
                                new Vector2(minLeft, localTop1),
                                1f,
                                thickness,
                                1,
                                true,
                                color,
                                m_builder);

                            Scene.DrawBezierCurve(
                                new Vector2(minLeft, localTop1),
                                new Vector2(centre1.x, localTop1),
                                1f,
                                thickness,
                                1,
                                false,
                                color,
                                m_builder);
                        }
                    }
                }

                // Render inner chains:
                if (node.HasChain && node.NodeChain != this) // <-- Prevents infinite recursion.
                {
                    // Inner chains add to the same builder, so all the lines are committed
                    // together by the End call below.
                    node.NodeChain.RenderChain(_workspace, m_builder);
                }

                // Update:
                prev = node;
            }

            // This commits and then resets the builder, so the next frame starts with an empty
            // vertex list.
            m_builder.End(false);
            m_builder.Reset();
            // ---------------------------------
        }

        /// <summary>
        /// Moves the entire chain.
        /// </summary>
        /// <param name="_deltaTop">Delta Top.</param>
        /// <param name="_deltaLeft">Delta Left.</param>
        private void MoveChain(float _deltaTop, float _deltaLeft)
        {
            // ---------------------------------
            bool hor = _deltaLeft != 0f;
            bool ver = _deltaTop != 0f;

            // A zero delta in both directions leaves the layout untouched and raises no position
            // events.
            if (!hor && !ver)
            {
                return;
            }

            foreach (var node in Nodes)
            {
                if (hor)
                {
                    node.Left = new GUIMeasurement(node.Left.ToPixels(node) + _deltaLeft);
                }

                if (ver)
                {
                    node.Top = new GUIMeasurement(node.Top.ToPixels(node) + _deltaTop);
                }

                node.NodePositionChanged();
                if (node.HasChain)
                {
                    // Nested chains are shifted by the same delta, so the whole subtree moves
                    // together.
                    node.NodeChain.MoveChain(_deltaTop, _deltaLeft);
                }
            }
            // ---------------------------------
        }

        /// <summary>
        /// Returns the lowest node in a chain.
        /// </summary>
        /// <param name="_window">The provided node.</param>
        /// <returns>If the provided node does not contain a chain, will return itself, otherwise recursively
        /// calls to get the lowest node in the heirarchy.</returns>
        public DnDNodeWindow GetLastNode(DnDNodeWindow _window)
        {
            // ---------------------------------
            if (!_window.HasChain || !_window.NodeChain.Nodes.Any())
            {
                return _window;
            }

            return GetLastNode(_window.NodeChain.Nodes.Last());
            // ---------------------------------
        }

        /// <summary>
        /// Performs free-up tasks.
        /// </summary>
        public void Dispose()
        {
            // ---------------------------------
            m_builder?.Free();
            foreach (var node in Nodes.ToList())
            {
                node.Destroy();
            }
            // ---------------------------------
        }

        #endregion
    }
}
