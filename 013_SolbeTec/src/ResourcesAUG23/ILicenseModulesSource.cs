using System.Collections.Generic;

namespace SolbeTec.ResourcesAUG23
{
    /// <summary>
    /// License modules that are available.
    /// </summary>
    public interface ILicenseModulesSource
    {
        IEnumerable<string> Modules { get; }
    }
}
