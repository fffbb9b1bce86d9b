using System.Collections.Generic;
using SolbeTec.Resources;

namespace SolbeTec.DnD
{
    /// <summary>The document a visual (DnD) script is: the resource and the sub-resource (event) it belongs to.</summary>
    public class DnDDocument
    {
        public ResourceBase Resource { get; init; }
        public ResourceBase Subresource { get; init; }
    }

    /// <summary>An action placed in a visual script: its unique hash and its arguments by name.</summary>
    public class DnDActionInstance
    {
        public string Hash { get; init; }
        public Dictionary<string, string> Arguments { get; } = new Dictionary<string, string>();
    }

    /// <summary>A node of a visual script: its action, in its document.</summary>
    public class DnDNode
    {
        public DnDDocument Document { get; init; }
        public DnDActionInstance Action { get; init; }
    }

    /// <summary>A visual script's workspace: finds an action's input gadget by the action's hash and pans to a node.</summary>
    public interface IDnDWorkspaceGrid
    {
        (DnDNode node, T gadget) FindDndGadget<T>(string _hash) where T : GUI.GUIBase;

        void PanToNode(DnDNode _node, bool _animate);
    }

    /// <summary>A visual script module: its nodes.</summary>
    public interface IDndModule
    {
        IReadOnlyList<DnDNode> GetDndNodes();
    }
}
