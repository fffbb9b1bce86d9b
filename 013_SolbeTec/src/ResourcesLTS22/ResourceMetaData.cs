using System;

using Newtonsoft.Json;

namespace SolbeTec.ResourcesLTS22
{
    /// <summary>
    /// Collects information on a particular resource type. Used primarily by ResourceActivator
    /// </summary>
    public class ResourceMetaData : SerialiseMetaData
    {
        #region Variables

        /// <summary>
        /// The type of adapter used by this resource type.
        /// </summary>
        public Type   adapterType { get; private set; }

        /// <summary>
        /// Collects any user-defined data for each resource type.
        /// </summary>
        public object userData { get; private set; }

        /// <summary>
        /// A callback to a function to use to validate the resource name.
        /// </summary>
        public ValidateResourceName     nameValidator   { get; set; }
        /// <summary>
        /// A callback to a function to use to create a resource.
        /// </summary>
        public ResourceCreateCallback   createResource  { get; set; }

        #endregion

        #region Accesors

        /// <summary>
        /// Returns null when no data is set or the data is not of type T.
        /// </summary>
        public T GetUserData<T>() where T : class => userData as T;

        public void SetUserData(object _data)
        {
            userData = _data;
        }

        #endregion

        #region Constructor

        private ResourceMetaData(
            Type _type, bool _isPrimary, string _name, string _iconPath, string _localisedName,
            JsonConverter _converter
            ) : base(_type, _name, _converter)
        {
            adapterType = null;
            // Only primary resource types get the default name validator. For the others it stays
            // null unless assigned.
            if (_isPrimary)
                nameValidator = CoreValidation.DefaultNameValidator;
            // By default, a new resource of this type is built by the activator. The callback can
            // be replaced afterwards.
            createResource = () => { return ResourceActivator.CreateInstance(_type) as ResourceBase; };
        }

        public static ResourceMetaData Create(bool _isPrimary, Type _type, string _iconPath, string _localisedName, JsonConverter _converter = null)
        {
            // The type's own name is used as the metadata name. When no converter is given, the
            // default converter is used.
            return new ResourceMetaData(_type, _isPrimary, _type.Name, _iconPath, _localisedName, _converter ?? SerialiseMetaData.DefaultConverter);
        }

        /// <summary>
        /// Sets the adapter type used by this resource type.
        /// </summary>
        /// <param name="_type"></param>
        public void SetAdapterType(Type _type)
        {
            adapterType = _type;
        }

        /// <summary>
        /// Creates an adapter for the given type of resource using the metadata.
        /// </summary>
        /// <param name="_resource">The resource to lay atop the adapter.</param>
        /// <returns>The new adapter. If the type of resource doesn't have an adapter
        /// assigned to it, this will return null.</returns>
        public ResourceAdapter CreateAdapter(ResourceBase _resource)
        {
            if (null == adapterType)
                return null;
            return ResourceActivator.CreateInstance(adapterType, _resource) as ResourceAdapter;
        }

        #endregion
    }
}
