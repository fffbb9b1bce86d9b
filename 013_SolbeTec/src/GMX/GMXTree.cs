/*
 * Builds a simple named hierarchy of nodes under a fixed "root" node, where each node may carry a
 * GMXResource and takes its name from it. Adding a child also sets the child's parent link. That
 * link is what depth calculation relies on, so nodes must be attached through AddChild. Show walks
 * the whole tree in pre-order and prints each name indented by one tab per level.
 */
using System;
using System.Collections.Generic;
using GMTool;

namespace SolbeTec.GMX
{
    internal class GMXTree
    {
        public GMXTree.Node RootNode;

        public GMXTree()
        {
            RootNode = new Node("root");
        }

        public void Show()
        {
            // Depth is recomputed for every node printed, so the cost grows with both node count
            // and tree height.
            Action<GMXTree.Node> printFunc =
            (Node _node) =>
            {
                System.Console.WriteLine("{0}{1}", new string('\t', _node.GetDepth()), _node.Name);
            };
            RootNode.Traverse(printFunc);
        }

        internal class Node
        {
            internal string Name;
            internal List<GMXTree.Node> Children;
            internal GMXTree.Node Parent;
            internal GMXResource Resource;

            internal Node(string _name)
            {
                this.Name = _name;
            }

            internal Node(GMXResource _object)
            {
                this.Resource = _object;
                this.Name = _object.Name;
            }

            /// <summary>
            /// The child list is created on first use, so a leaf's Children stays null rather than
            /// empty.
            /// </summary>
            internal void AddChild(GMXTree.Node _node)
            {
                if (Children == null)
                    Children = new List<Node>();
                _node.Parent = this;
                Children.Add(_node);
            }

            /// <summary>
            /// Counts parent links up to the top, so the root gives 0 and a child added to the root
            /// gives 1.
            /// </summary>
            public int GetDepth()
            {
                int depth = 0;
                Node curNode = this.Parent;
                while (curNode != null)
                {
                    curNode = curNode.Parent;
                    ++depth;
                }
                return depth;
            }

            /// <summary>
            /// Pre-order, depth-first: the action sees a node before any of its children, and
            /// children in insertion order.
            /// </summary>
            public void Traverse(Action<GMXTree.Node> _action)
            {
                _action(this);

                if (Children != null)
                    foreach (Node node in Children)
                        node.Traverse(_action);
            }
        }

    }
}
