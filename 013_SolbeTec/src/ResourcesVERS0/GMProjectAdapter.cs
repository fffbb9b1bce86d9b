namespace SolbeTec.Resources
{
    /// <summary>
    /// The IDE's adapter of a project (no file declares the class; written from its callers): its options resources.
    /// </summary>
    public class GMProjectAdapter : ResourceAdapter
    {
        public GMProjectAdapter(ResourceBase _resource) : base(_resource)
        {
        }

        /// <summary>The project's main options (options/main/options_main.yy), or null.</summary>
        public GMMainOptions GetMainOptions() => ((GMProject)Resource).GetOptions<GMMainOptions>();
    }
}
