using System.Linq;

namespace SolbeTec.Resources
{
    /// <summary>
    /// The IDE's adapter of a project (no file declares the class; written from its callers): the project's options.
    /// </summary>
    public class GMProjectAdapter : ResourceAdapter
    {
        public GMProjectAdapter(ResourceBase _resource) : base(_resource)
        {
        }

        /// <summary>The project's main options, or null when it has none.</summary>
        public GMMainOptions GetMainOptions()
        {
            return ((GMProject)Resource).Options.OfType<GMMainOptions>().FirstOrDefault();
        }
    }
}
