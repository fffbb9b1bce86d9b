/*
 * Immutable record pairing a resource with a path, name and display details.
 */
namespace SolbeTec.Resources
{
    public sealed record DocumentLink(ResourceBase Resource, string Path, string Name, string NameArguments = null, bool IsDocumentVisualized = false, string IconPath = null)
    {

    }
}
