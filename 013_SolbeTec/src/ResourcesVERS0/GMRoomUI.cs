namespace SolbeTec.Resources
{
    /// <summary>
    /// A container of UI room layers (used by the language server,
    /// the code editor and the debugger).
    /// </summary>
    public class GMRUIContainer : ResourceBase
    {
        public ResourceList<ResourceBase> children { get; set; } = new();

        /// <summary>The UI room the container is in (null for the UI room itself).</summary>
        public GMRoomUI OwnerRoomUI
        {
            get
            {
                for (var p = parent; p != null; p = p.parent)
                    if (p is GMRoomUI room)
                        return room;
                return null;
            }
        }
    }

    /// <summary>A UI room (folder "roomui"): a container of instances with creation code.</summary>
    public class GMRoomUI : GMRUIContainer
    {
        public override string GetDirectory(string _name = null) => FileIO.PathCombine("roomui", _name ?? name ?? string.Empty);

        /// <summary>The instances on its layers.</summary>
        public IEnumerable<GMRInstance> allInstances => children.OfType<GMRInstance>();
        /// <summary>The room's layers.</summary>
        public System.Collections.Generic.IEnumerable<GMRUILayer> GetUILayers() => System.Linq.Enumerable.OfType<GMRUILayer>(children);
    }

    /// <summary>A layer of the UI room (used by the package selectors and the prefab builder).</summary>
    public class GMRUILayer : GMRUIContainer
    {
    }
}
