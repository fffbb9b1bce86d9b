using System.Collections.Generic;
using System.Linq;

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

        /// <summary>The icon a resource is shown with: ResourceIcons/icon_RT_TYPE.png (the skin's art; blank headless).</summary>
        public static string GetResourceIcon(ResourceBase _resource) => IconPath(_resource.GetType());

        internal static string IconPath(System.Type _type) =>
            "ResourceIcons/icon_RT_" + (_type.Name.StartsWith("GM") ? _type.Name.Substring(2) : _type.Name).ToLowerInvariant() + ".png";
    }
}
