using System.Collections.Generic;
using System.Linq;

namespace SolbeTec.Resources
{
    /// <summary>
    /// The IDE's adapter of the project: its options, those of
    /// the platforms the user's licence has and the main ones.
    /// </summary>
    public class GMProjectAdapter : IDEResourceAdapter
    {
        public GMProjectAdapter(ResourceBase _resource)
            : base(_resource)
        {
        }

        private GMProject Project => Resource as GMProject;

        public GMMainOptions GetMainOptions() => Project?.GetMainOptions();

        /// <summary>The project's options of the main settings and of the platforms the licence has.</summary>
        public List<GMOptionsBase> GetLicensedOptions()
        {
            var modules = (IDE.CurrentUser?.GetUsersRuntimeModules() ?? Enumerable.Empty<string>()).ToList();
            return Project?.Options.Where(o => o is GMMainOptions || modules.Any(m => o.GetType().Name.ToLowerInvariant() == ("gm" + m + "options"))).ToList()
                ?? new List<GMOptionsBase>();
        }
    }
}
