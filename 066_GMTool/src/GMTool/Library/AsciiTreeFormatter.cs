using System;
using System.Collections.Generic;
using System.Linq;

namespace GMTool.Library
{
    /// <summary>
    /// Prints a tree hierarchy to console, using characters like to indent the hierarchy levels.
    /// </summary>
    public class AsciiTreeFormatter
    {
        /// <summary>
        /// Prints a tree hierarchy into a writeLine for each line in the tree.
        /// </summary>
        /// <param name="treeStyle">The method used to draw the tree</param>
        /// <param name="rootNode">Item to use as the root of the enumeration, and often starting point for rendering</param>
        /// <param name="getTreeItem">Delegate to generate a TreeItem to describe each node in the tree</param>
        /// <param name="childrenGetter">Delegate to enumerate child nodes for any given node</param>
        /// <param name="writeLine">Method to call to write each line of the tree</param>
        /// <param name="eliminateEmptyFolders">
        /// Whether to hide empty folders, determined by available children after any applicable where clauses
        /// </param>
        public static void DrawTree<T>(TreeStyle treeStyle, T rootNode, Func<T, TreeItem> getTreeItem,
            Func<T, IEnumerable<T>> childrenGetter, Action<string> writeLine, bool eliminateEmptyFolders)
            where T : class
        {
            // One flag per depth: true once the last child at that depth has been drawn, so deeper
            // lines draw a blank instead of a vertical bar in that column.
            var verticalFinished = new List<bool>();
            // Pending line writes. With eliminateEmptyFolders, a folder's line is held here until
            // something beneath it prints, so it can be dropped if nothing does.
            var actions = new List<Action>();

            // Flushes pending lines in the order they were queued, then empties the buffer.
            // IndentationSequenceFor updates verticalFinished, so the lines must run in tree
            // order.
            void ExecuteActions()
            {
                foreach(var action in actions)
                    action();
                actions.Clear();
            }
            
            void PrintTree(IEnumerable<T> currentLevel, int level)
            {
                // Materialised once so the count is known for isLastSibling and childrenGetter is
                // enumerated only once.
                var currentLevelItemsCache = currentLevel.ToList();
                for (var index = 0; index < currentLevelItemsCache.Count; index++)
                {
                    var isLastSibling = index + 1 == currentLevelItemsCache.Count;
                    var child = currentLevelItemsCache[index];
                    // Marks where this child's own pending line sits, so an empty folder can
                    // remove it and everything queued after it.
                    var actionsCount = actions.Count;
                    var treeItem = getTreeItem(child);
                    // The indentation is built when the action runs, not when it is queued, so it
                    // reads verticalFinished as it stands at flush time.
                    actions.Add(() => writeLine(
                        IndentationSequenceFor(level, isLastSibling, verticalFinished, treeStyle) + treeItem.Text));
                    // Without elimination, every line is written immediately.
                    if (!eliminateEmptyFolders) ExecuteActions();

                    if (treeItem.IsFolder)
                    {
                        // Reset this depth before descending, so a "finished" flag left by an
                        // earlier subtree at the same depth does not blank this folder's column.
                        EnsureIndexExists(verticalFinished, level);
                        verticalFinished[level] = false;
                        PrintTree(childrenGetter(child), level + 1);
                        // Lines still pending past this folder's mark mean nothing under it
                        // printed. The folder's line and any nested empty-folder lines are
                        // discarded.
                        if (eliminateEmptyFolders && actions.Count > actionsCount) 
                            actions.RemoveRange(actionsCount, actions.Count - actionsCount);
                    }
                    else if (eliminateEmptyFolders) ExecuteActions();
                }
            }
            
            // The root sits at level 0, so it gets no connector and no indentation.
            PrintTree(new []{rootNode}, 0);
        }

        /// <summary>
        /// Provides the indentation sequence for any tree item
        /// </summary>
        /// <param name="currentLevel">The depth of this item in the tree</param>
        /// <param name="isLastSibling">True if this item is the final child in its parent</param>
        /// <param name="verticalFinished">
        /// State object to record which depths in the tree have completed their vertical
        /// line (gap between siblings)
        /// </param>
        /// <param name="treeStyle">Style used to draw the tree</param>
        /// <returns>Characters preceeding each line to provide the tree ASCII art</returns>
        private static string IndentationSequenceFor(int currentLevel, bool isLastSibling,
            List<bool> verticalFinished, TreeStyle treeStyle)
        {
            var sequence = string.Empty;

            // One segment per ancestor depth; the root gets an empty string. A depth-3 item gets
            // two column segments plus a connector, 12 characters with the styles below.
            for (var level = 0; level < currentLevel; level++)
            {
                if (level + 1 != currentLevel)
                {
                    EnsureIndexExists(verticalFinished, level);
                    sequence += verticalFinished[level] ? treeStyle.T0 : treeStyle.T1;
                }
                else
                {
                    // The last sibling closes its column, so its descendants draw T0 there rather
                    // than a bar.
                    sequence += isLastSibling ? treeStyle.T3 : treeStyle.T2;
                    if (isLastSibling)
                    {
                        EnsureIndexExists(verticalFinished, level);
                        verticalFinished[level] = true;
                    }
                }
            }

            return sequence;
        }

        /// <summary>
        /// Ensures an element exists in a list so it can be indexed
        /// </summary>
        private static void EnsureIndexExists(List<bool> verticalFinished, int i)
        {
            while (i >= verticalFinished.Count) verticalFinished.Add(false);
        }

        /// <summary>
        /// Simple struct to wrap the description of a tree item and provide the necessary detail
        /// to color and wrap the item correctly
        /// </summary>
        public struct TreeItem
        {
            /// <summary>
            /// The complete text to show for the tree item
            /// </summary>
            public readonly string Text;
            /// <summary>
            /// Only folders are passed to childrenGetter; items are never expanded.
            /// </summary>
            public readonly bool IsFolder;

            private TreeItem(string text, bool isFolder)
            {
                Text = text;
                IsFolder = isFolder;
            }

            /// <summary>
            /// Returns a tree item which is capable of containing sub items (child nodes)
            /// </summary>
            /// <param name="text">The text to show for this folder</param>
            public static TreeItem Folder(string text) => new TreeItem(text, true);

            /// <summary>
            /// Returns a tree item which is not capable of containing child nodes
            /// </summary>
            /// <param name="text">the text to show against this item</param>
            public static TreeItem Item(string text) => new TreeItem(text, false);
        }

        /// <summary>
        /// Abstract class represents the methods of drawing the tree hierarchy
        /// </summary>
        public abstract class TreeStyle
        {
            /// <summary>
            /// Column segment drawn for an ancestor level whose siblings have all been drawn (blank)
            /// </summary>
            public abstract string T0 { get; }
            
            /// <summary>
            /// Column segment drawn for an ancestor level that still has siblings to come (vertical line)
            /// </summary>
            public abstract string T1 { get; }
            
            /// <summary>
            /// Connector drawn before an item that has further siblings after it
            /// </summary>
            public abstract string T2 { get; }
            
            /// <summary>
            /// Connector drawn before the last item among its siblings
            /// </summary>
            public abstract string T3 { get; }
        }

        /// <summary>
        /// Provides a representative tree formatter using standard Unicode characters (more attractive in a modern
        /// terminal, but not necessarily most compatiable)
        /// </summary>
        public class UnicodeTreeStyle : TreeStyle
        {
            /// <summary>
            /// Every segment is four characters wide, so the columns line up across depths.
            /// </summary>
            public override string T0 => "    ";
            public override string T1 => " │  ";
            public override string T2 => " ├─ ";
            public override string T3 => " └─ ";
        }

        /// <summary>
        /// Provides a representative tree formatter using basic ASCII characters (displayed in most terminal
        /// applications for any locale)
        /// </summary>
        public class TestFrameworkTreeStyle : TreeStyle
        {
            /// <summary>
            /// Kept at the same four-character width as the Unicode style.
            /// </summary>
            public override string T0 => "    ";
            public override string T1 => " |  ";
            public override string T2 => " |- ";
            public override string T3 => " `- ";
        }
    }
}
