namespace SolbeTec.Resources
{
    /// <summary>
    /// A container of UI room layers (no file declares the class; written from its callers, the language server,
    /// the code editor and the debugger).
    /// </summary>
    public class GMRUIContainer : ResourceBase
    {
        public ResourceList<ResourceBase> children { get; set; } = new();
    }

    /// <summary>A UI room (folder "roomui"): a container of instances with creation code.</summary>
    public class GMRoomUI : GMRUIContainer
    {
        public override string GetDirectory(string _name = null) => FileIO.PathCombine("roomui", _name ?? name ?? string.Empty);

        /// <summary>The instances on its layers.</summary>
        public IEnumerable<GMRInstance> allInstances => children.OfType<GMRInstance>();
    }
}
