/*
 * Extends serialisation metadata for a resource type with an optional adapter type, arbitrary user
 * data, a name validator for primary types and a factory delegate that builds the resource through
 * ResourceActivator.
 */
using System;
using Newtonsoft.Json;

namespace SolbeTec.ResourcesAUG23
{
    public class ResourceMetaData : SerialiseMetaData
    {
        public Type adapterType { get; private set; }

        public object userData {  get; private set; }

        public bool isPrimary { get; }

        public T GetUserData<T>() where T : class
        {
            // Data of another type, or none, gives null.
            return userData as T;
        }

        public void SetUserData(object _data)
        {
            userData = _data;
        }

        public ValidateResourceName nameValidator { get; set; }
        public ResourceCreateCallback createResource { get; set; }

        private ResourceMetaData(Type _type, bool _isPrimary, string _name, string _iconPath, string _localisedName, JsonConverter _converter) :
            base(_type, _name, _converter)
        {
            adapterType = null;

            // Only primary types get the default name validator; others keep null unless a caller
            // sets one.
            if (_isPrimary)
                nameValidator = CoreValidation.DefaultNameValidator;

            isPrimary = _isPrimary;

            createResource = () => { return ResourceActivator.CreateInstance(_type, null) as ResourceBase; };
        }

        public static ResourceMetaData Create(bool _isPrimary, Type _type, string _iconPath, string _localisedName, JsonConverter _converter = null)
        {
            // The type's own Name is used as the metadata name, and DefaultConverter is used when
            // no converter is passed.
            return new ResourceMetaData(_type, _isPrimary, _type.Name, _iconPath, _localisedName, _converter ?? DefaultConverter);
        }

        public void SetAdapterType(Type _type)
        {
            adapterType = _type;
        }

        public ResourceAdapter CreateAdapter(ResourceBase _resource)
        {
            // Returns null until SetAdapterType has been called; otherwise the adapter is
            // constructed with the resource as its argument.
            if (null == adapterType)
                return null;

            return ResourceActivator.CreateInstance(adapterType, _resource) as ResourceAdapter;
        }
    }
}
