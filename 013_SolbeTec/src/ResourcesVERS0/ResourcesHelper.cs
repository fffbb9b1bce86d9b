using System;
using System.Collections.Generic;
using System.Linq;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Plugins;

namespace SolbeTec.Resources
{
    /// <summary>Looks resources of the open project up (no file declares the class; written from its callers).</summary>
    public static class ResourcesHelper
    {
        /// <summary>The open project's resources of the type (none when no project is open).</summary>
        public static List<T> RetrieveResourceListByType<T>() where T : ResourceBase
        {
            return ProjectInfo.Current?.GetResourcesByType<T>().OfType<T>().ToList() ?? new List<T>();
        }
    
        /// <summary>Whether no other resource of the open project (of the type) has the name.</summary>
        public static bool ValidateResourceNameIsUnique<T>(string _name, ResourceBase _resource) where T : ResourceBase
        {
            var existing = ProjectInfo.Current?.FindResourceByName(_name, typeof(T));
            return existing == null || existing == _resource;
        }

        /// <summary>Whether no other resource of the open project has the name.</summary>
        public static bool ValidateResourceNameIsUnique(string _name, ResourceBase _resource)
        {
            var existing = ProjectInfo.Current?.FindResourceByName(_name, _resource?.GetType());
            return existing == null || existing == _resource;
        }

        /// <summary>Opens the resource in its editor (the command open_TYPE_editor, e.g. open_object_editor).</summary>
        public static void OpenResourceEditor(ResourceBase _resource)
        {
            Command.execute("open_" + _resource.GetType().Name.Substring(2).ToLowerInvariant() + "_editor", _resource);
        }

        /// <summary>An item for each resource of the open project of the asked types (less the ignored ones), by name.</summary>
        public static IEnumerable<ListViewItem> BuildResourceListView(ResourceListViewParams _params)
        {
            var ignored = new HashSet<ResourceBase>(_params.Ignore ?? Array.Empty<ResourceBase>());
            return _params.Types
                .SelectMany(_type => ProjectInfo.Current?.GetResourcesByType(_type) ?? new List<ResourceBase>())
                .Where(_res => !ignored.Contains(_res))
                .OrderBy(_res => _res.name)
                .Select(_res => new ListViewItem(null, null, _res.name) { Tag = _res });
        }
    }

    /// <summary>What a resource list shows: the resources of these types, less the ignored ones, for the module.</summary>
    public class ResourceListViewParams
    {
        public object Module { get; }
        public Type[] Types { get; }
        public ResourceBase[] Ignore { get; }

        public ResourceListViewParams(object _module, Type[] _types, ResourceBase[] _ignore = null)
        {
            Module = _module;
            Types = _types;
            Ignore = _ignore;
        }
    }
}
