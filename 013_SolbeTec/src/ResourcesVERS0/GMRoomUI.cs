using System.Collections.Generic;
using System.Linq;

namespace SolbeTec.Resources
{
    // The UI room and its layers (no file declares them; written from their callers: the language server, the
    // package import/export selectors and the prefab builder).

    /// <summary>A container of UI instances with creation code.</summary>
    public class GMRUIContainer : ResourceBase
    {
        public ResourceList<ResourceBase> children { get; set; } = new();
    }

    /// <summary>A UI room (folder "roomui"): a container of instances with creation code.</summary>
    public class GMRoomUI : GMRUIContainer
    {
        public override string GetDirectory(string _name = null) => FileIO.PathCombine("roomui", _name ?? name ?? string.Empty);

        /// <summary>The room's layers.</summary>
        public IEnumerable<GMRUILayer> GetUILayers() => children.OfType<GMRUILayer>();
    }

    /// <summary>A layer of the UI room.</summary>
    public class GMRUILayer : GMRUIContainer
    {
    }
}
