using System.Collections.Generic;
using SolbeTec.Resources;

namespace SolbeTec.Utils
{
    /// <summary>An editor of resources (no file declares it; written from its callers): what it edits, and the command that opens it.</summary>
    public interface IResourceEditor
    {
        IReadOnlyList<ResourceBase> GetResourceIds();
        string OpenCommand { get; }
    }
}
