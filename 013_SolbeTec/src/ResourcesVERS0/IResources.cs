/*
 * Interfaces a resource provider or container can implement: providers list resource adapters as
 * type pairs, editor and resource metadata, and text-document commands; a container lists, adds,
 * removes and finds child resources; a path source gives a path and a directory.
 */
using System.Collections.Generic;

namespace SolbeTec.Resources
{
    public interface IProvideResourceAdapters
    {
        IEnumerable<System.Tuple<System.Type, System.Type>> ProvidedResourceAdapters();
    }

    public interface IProvideResourceEditors
    {
        IEnumerable<ResourceEditorMetaData> ProvidedResourceEditors();
    }

    public interface IProvideResources
    {
        IEnumerable<SerialiseMetaData> ProvidedResources();
    }

    public interface IProvideText
    {
        IReadOnlyList<DocumentLink> DocumentLinks { get; }
        /// <summary>
        /// Each command string is nullable, so an implementer may leave any of them unset.
        /// </summary>
        string? CreateNewDocumentCommand { get; }
        string? DeleteDocumentCommand { get; }
        string? DocumentContextMenuCommand { get; }
        string? DocumentLinksSourceProperty { get; }
    }

    public interface IResourceContainer
    {
        bool ContainsChildren();
        bool ContainsSubResources();

        IEnumerable<ResourceBase> GetResources(
            ContainerSortDelegate _sort,
            bool _recursive
        );

        bool AddResource(ResourceBase _res);
        bool RemoveResource(ResourceBase _res);
        /// <summary>
        /// Reports the match through the out parameter and answers with a bool.
        /// </summary>
        bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res);
    }

    internal interface IResourcePathSource
    {
        string GetPath();
        string GetDirectory();
    }
}
