namespace SolbeTec.ResourcesVERS0
{
    /// <summary>
    /// Describes a document to open for a resource, with the display name, its arguments and an
    /// optional icon.
    /// </summary>
    public sealed record DocumentLink(ResourceBase Resource, string Path, string Name, string NameArguments, bool IsDocumentVisualized, string IconPath = null)
    {

    }
}
