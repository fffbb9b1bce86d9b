namespace SolbeTec.Resources
{
    /// <summary>The IDE's adapter of a resource: the icon the asset browser and editors show for it.</summary>
    public class IDEResourceAdapter : ResourceAdapter
    {
        public virtual string iconPath { get; set; }

        public IDEResourceAdapter(ResourceBase _resource) : base(_resource)
        {
        }
    }
}
