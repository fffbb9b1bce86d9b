using System;
using System.Collections.Generic;
using System.Linq;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using SolbeTec.Core.Utils;

namespace SolbeTec.Plugins.CodeEditor2.Model;

/// <summary>
/// The foldable regions of a document (the folding ranges its language server reports), as a tree under a
/// root node that spans the document, and the mapping between physical lines and the virtual lines shown
/// when some regions are collapsed: a collapsed region shows its first line only.
/// </summary>
public sealed class Folding
{
    public delegate void RegionCollapsedChanged(Node node, bool oldValue, bool newValue);

    /// <summary>A region: lines StartLine to EndLine (inclusive), its parent region and its child regions.</summary>
    public sealed class Node
    {
        private readonly Folding owner;
        private bool isCollapsed;

        public int StartLine { get; internal set; }
        public int EndLine { get; internal set; }
        public Node Parent { get; internal set; }
        public List<Node> Children { get; } = new();

        internal Node(Folding owner, int startLine, int endLine)
        {
            this.owner = owner;
            StartLine = startLine;
            EndLine = endLine;
        }

        /// <summary>The number of lines hidden when collapsed.</summary>
        public int Count => EndLine - StartLine;

        public bool IsCollapsed
        {
            get => isCollapsed;
            set
            {
                // The root is never collapsed.
                if (isCollapsed == value || Parent == null)
                    return;
                isCollapsed = value;
                owner.OnRegionCollapsedChanged.Throw(this, !value, value);
            }
        }

        internal bool Contains(int line) => line >= StartLine && line <= EndLine;
    }

    /// <summary>
    /// A run of lines as shown: physical lines StartPhysLine up to (not including) EndPhysLine, from virtual line
    /// StartVirtLine to EndVirtLine (inclusive), inside Node.
    /// </summary>
    public sealed class VirtualRegion
    {
        public Node Node { get; init; }
        public int StartPhysLine { get; init; }
        public int EndPhysLine { get; init; }
        public int StartVirtLine { get; init; }
        public int EndVirtLine { get; init; }

        public int Count => EndVirtLine - StartVirtLine;
    }

    /// <summary>The virtual lines StartVirtLine .. StartVirtLine + PageSize of the document, as runs of shown lines.</summary>
    public sealed class VirtualPage
    {
        private readonly List<VirtualRegion> regions;

        public int StartVirtLine { get; }
        public int PageSize { get; }

        internal VirtualPage(List<VirtualRegion> regions, int startVirtLine, int pageSize)
        {
            this.regions = regions;
            StartVirtLine = startVirtLine;
            PageSize = pageSize;
        }

        public int Count => regions.Count;

        public VirtualRegion this[int index] => regions[index];

        /// <summary>The virtual line showing the physical line, or -1 when it is hidden or outside the page.</summary>
        public int ToVirtualLine(int physLine)
        {
            foreach (var r in regions)
            {
                if (physLine >= r.StartPhysLine && physLine < r.EndPhysLine)
                    return r.StartVirtLine + (physLine - r.StartPhysLine);
            }
            return -1;
        }

        /// <summary>The physical line shown on the virtual line, or -1 when it is outside the page.</summary>
        public int ToPhysicalLine(int virtLine)
        {
            foreach (var r in regions)
            {
                if (virtLine >= r.StartVirtLine && virtLine <= r.EndVirtLine)
                    return r.StartPhysLine + (virtLine - r.StartVirtLine);
            }
            return -1;
        }
    }

    private readonly Document document;
    private Node root;

    public WeakEventStruct<RegionCollapsedChanged> OnRegionCollapsedChanged = new();

    public Folding(Document document)
    {
        this.document = document;
        root = new Node(this, 0, int.MaxValue);
    }

    public Node Root => root;

    public bool HasNodes => root.Children.Count > 0;

    private int LineCount => Math.Max(1, document.Lines.Count);

    /// <summary>Rebuilds the regions from the server's folding ranges; a region that starts where a collapsed one did stays collapsed.</summary>
    public void Refresh(List<FoldingRange> ranges)
    {
        var collapsed = AllNodes().Where(n => n.IsCollapsed).Select(n => n.StartLine).ToHashSet();
        var newRoot = new Node(this, 0, int.MaxValue);

        foreach (var range in ranges.Where(r => r.EndLine > r.StartLine).OrderBy(r => r.StartLine).ThenByDescending(r => r.EndLine))
        {
            var parent = newRoot;
            for (var inner = parent.Children.LastOrDefault(); inner != null && inner.Contains(range.StartLine) && range.EndLine <= inner.EndLine; inner = parent.Children.LastOrDefault())
                parent = inner;
            if (parent.Children.Any(c => c.StartLine == range.StartLine && c.EndLine == range.EndLine))
                continue;
            parent.Children.Add(new Node(this, range.StartLine, range.EndLine) { Parent = parent });
        }

        root = newRoot;
        foreach (var node in AllNodes().Where(n => collapsed.Contains(n.StartLine)))
            node.IsCollapsed = true;
    }

    /// <summary>
    /// Moves the regions after an edit of lines startLine..endLine that put text in their place: regions below
    /// move by the lines added or removed, a region holding the edit grows or shrinks. Whole-document changes
    /// (startLine -1) leave them to the next refresh.
    /// </summary>
    public void Document_OnEditComplete(Document doc, int startLine, int endLine, string text)
    {
        if (startLine < 0 || endLine < 0)
            return;

        int delta = (text ?? "").Count(c => c == '\n') - (endLine - startLine);
        if (delta == 0)
            return;

        foreach (var node in AllNodes().ToList())
        {
            if (node.StartLine > startLine)
                node.StartLine = Math.Max(startLine, node.StartLine + delta);
            if (node.EndLine >= startLine)
                node.EndLine = Math.Max(node.StartLine, node.EndLine + delta);
            if (node.EndLine <= node.StartLine)
                node.Parent?.Children.Remove(node);
        }
    }

    private IEnumerable<Node> AllNodes()
    {
        var stack = new Stack<Node>(root.Children);
        while (stack.Count > 0)
        {
            var node = stack.Pop();
            yield return node;
            foreach (var child in node.Children)
                stack.Push(child);
        }
    }

    /// <summary>
    /// The innermost region holding the line (the root when none does). Without includeCursorLine a region whose
    /// last line it is doesn't count: the line closes it, it is not inside it.
    /// </summary>
    public Node GetRegionAtLine(int line, bool includeCursorLine = true)
    {
        var node = root;
        while (true)
        {
            var inner = node.Children.FirstOrDefault(c => c.Contains(line) && (includeCursorLine || line != c.EndLine));
            if (inner == null)
                return node;
            node = inner;
        }
    }

    /// <summary>The first region starting below the line, in document order.</summary>
    public Node GetNextRegion(int line) => AllNodes().Where(n => n.StartLine > line).OrderBy(n => n.StartLine).FirstOrDefault();

    /// <summary>The last region starting above the line, in document order.</summary>
    public Node GetPreviousRegion(int line) => AllNodes().Where(n => n.StartLine < line).OrderByDescending(n => n.StartLine).FirstOrDefault();

    public void CollapseAllTo(bool collapsed)
    {
        foreach (var node in AllNodes())
            node.IsCollapsed = collapsed;
    }

    /// <summary>The outermost collapsed region hiding the line, or null when it is shown.</summary>
    private Node HiddenBy(int line)
    {
        var n = root;
        while (true)
        {
            var inner = n.Children.FirstOrDefault(c => c.Contains(line));
            if (inner == null)
                return null;
            if (inner.IsCollapsed && line > inner.StartLine)
                return inner;
            n = inner;
        }
    }

    /// <summary>
    /// The line a step of sign (+1 or -1) from the line reaches, skipping the lines hidden in collapsed regions;
    /// the line itself at the document's edge.
    /// </summary>
    public int NearestLineOutsideRegion(int line, int sign)
    {
        if (sign == 0)
            return line;

        int next = line + Math.Sign(sign);
        while (next >= 0 && next < LineCount)
        {
            var hidden = HiddenBy(next);
            if (hidden == null)
                return next;
            next = sign > 0 ? hidden.EndLine + 1 : hidden.StartLine;
        }
        return line;
    }

    /// <summary>The runs of shown lines of the whole document, top to bottom.</summary>
    private List<VirtualRegion> ResolveRuns()
    {
        var runs = new List<VirtualRegion>();
        int virt = 0;
        int line = 0;
        int count = LineCount;
        while (line < count)
        {
            int start = line;
            // A run ends at the first line of a collapsed region (shown), whose other lines are skipped.
            while (line < count)
            {
                var collapsedHere = CollapsedStartingAt(line);
                line++;
                if (collapsedHere != null)
                {
                    runs.Add(new VirtualRegion { Node = collapsedHere, StartPhysLine = start, EndPhysLine = line, StartVirtLine = virt, EndVirtLine = virt + (line - start) - 1 });
                    virt += line - start;
                    line = Math.Min(count, collapsedHere.EndLine + 1);
                    start = -1;
                    break;
                }
            }
            if (start >= 0)
            {
                runs.Add(new VirtualRegion { Node = GetRegionAtLine(start), StartPhysLine = start, EndPhysLine = line, StartVirtLine = virt, EndVirtLine = virt + (line - start) - 1 });
                virt += line - start;
            }
        }
        return runs;
    }

    /// <summary>The outermost collapsed region that starts on the line and is itself shown.</summary>
    private Node CollapsedStartingAt(int line)
    {
        if (HiddenBy(line) != null)
            return null;
        var n = root;
        while (true)
        {
            var inner = n.Children.FirstOrDefault(c => c.Contains(line));
            if (inner == null)
                return null;
            if (inner.IsCollapsed && inner.StartLine == line)
                return inner;
            n = inner;
        }
    }

    /// <summary>The shown lines of the virtual lines topVirtLine .. topVirtLine + linesPerPage.</summary>
    public VirtualPage ResolveVirtualPage(int topVirtLine, int linesPerPage)
    {
        int first = Math.Max(0, topVirtLine);
        int last = first + Math.Max(0, linesPerPage);
        var page = new List<VirtualRegion>();
        foreach (var run in ResolveRuns())
        {
            int from = Math.Max(run.StartVirtLine, first);
            int to = Math.Min(run.EndVirtLine, last);
            if (from > to)
                continue;
            page.Add(new VirtualRegion
            {
                Node = run.Node,
                StartPhysLine = run.StartPhysLine + (from - run.StartVirtLine),
                EndPhysLine = run.StartPhysLine + (to - run.StartVirtLine) + 1,
                StartVirtLine = from,
                EndVirtLine = to,
            });
        }
        return new VirtualPage(page, first, last - first);
    }

    /// <summary>The regions whose first line is shown on the page, with the virtual lines they cover.</summary>
    public IReadOnlyList<VirtualRegion> GetVisibleRegions(int topVirtLine, int linesPerPage)
    {
        var whole = ResolveVirtualPage(0, LineCount);
        int first = Math.Max(0, topVirtLine);
        int last = first + Math.Max(0, linesPerPage);
        var visible = new List<VirtualRegion>();
        foreach (var node in AllNodes().OrderBy(n => n.StartLine))
        {
            int startVirt = whole.ToVirtualLine(node.StartLine);
            if (startVirt < first || startVirt > last)
                continue;
            int endVirt = node.IsCollapsed ? startVirt : whole.ToVirtualLine(Math.Min(node.EndLine, LineCount - 1));
            visible.Add(new VirtualRegion
            {
                Node = node,
                StartPhysLine = node.StartLine,
                EndPhysLine = node.EndLine + 1,
                StartVirtLine = startVirt,
                EndVirtLine = Math.Max(startVirt, endVirt),
            });
        }
        return visible;
    }
}
