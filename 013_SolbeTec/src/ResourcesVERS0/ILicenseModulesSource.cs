using System.Collections.Generic;

namespace SolbeTec.Resources
{
    /// <summary>
    /// Supplies license module names as a sequence of strings.
    /// </summary>
    public interface ILicenseModulesSource
    {
        IEnumerable<string> Modules { get; }
    }
}
