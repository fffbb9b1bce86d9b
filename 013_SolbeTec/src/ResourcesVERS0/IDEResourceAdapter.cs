namespace SolbeTec.Resources
{
    /// <summary>
    /// The IDE's adapter of a resource (no file declares the class; written from its callers): what the IDE shows
    /// for it beside the model, starting with the icon it has in the resource tree.
    /// </summary>
    public class IDEResourceAdapter : ResourceAdapter
    {
        /// <summary>The icon of the resource's kind (a path in the skin).</summary>
        public virtual string iconPath => string.Empty;

        public IDEResourceAdapter(ResourceBase _resource)
            : base(_resource)
        {
        }
    }
}
