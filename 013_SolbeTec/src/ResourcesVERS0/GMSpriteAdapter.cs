namespace SolbeTec.Resources
{
    /// <summary>
    /// The IDE's adapter of a sprite (no file declares the class; written from its callers): refreshed when the
    /// sprite is replaced by an imported one.
    /// </summary>
    public class GMSpriteAdapter : ResourceAdapter
    {
        public GMSpriteAdapter(ResourceBase _resource) : base(_resource)
        {
        }
    }
}
