using System.Collections.Generic;
using SolbeTec.Resources;

namespace SolbeTec.Plugins
{
    /// <summary>A module that edits resources: the command that opens one, and the resources it has open.</summary>
    public interface IResourceEditor
    {
        string OpenCommand { get; }

        IReadOnlyList<ResourceBase> GetResourceIds();
    }
}
