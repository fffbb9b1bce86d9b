using System;
using static Util.InterfaceDefinitions;
using Newtonsoft.Json;

namespace SolbeTec.ResourcesNOV23
{
    // Meta data used by the resource processes and By the menus on the front end.
    public class ResourceMetaData : SerialiseMetaData
    {
        // type to use to adapt this resource for the IDE. Will have a CreateAdapter
        //  called to initialize, and the return value is then used to for the IDE resource.
        public Type adapterType { get; private set; }

        /// <summary>
        /// Arbitrary data attached by the front end. GetUserData returns null when the stored value
        /// is not of the requested type.
        /// </summary>
        public object userData { get; private set; }

        public void SetUserData(object _data)
        {
            userData = _data;
        }

        public bool isPrimary { get; }

        public T GetUserData<T>() where T : class
		{
			return userData as T;
		}

		// Any name may optionally be 'validated' before entry when created through a GUI operation.
		// This allows for filtering for illegal characters, and for an "invalid" name to simply
		// transform into something broken into something acceptable.
		public ValidateResourceName nameValidator { get; set; }

		public ResourceCreateCallback createResource { get; set; }

		/// <summary>
		/// Only primary types get the default name validator. Others keep a null validator unless
		/// one is set later.
		/// </summary>
		private ResourceMetaData(Type _type, bool _isPrimary, string _name, string _iconPath, string _localisedName, JsonConverter _converter) 
            : base(_type, _name, _converter)
        {
            adapterType = null;

            if (_isPrimary == true)
            {
                nameValidator = CoreValidation.DefaultNameValidator;
            }
            isPrimary = _isPrimary;
            // By default a resource is created with no constructor arguments. Callers may replace
            // this callback.
            createResource = () => { return ResourceActivator.CreateInstance(_type, null) as ResourceBase; };
        }
        //JSON Converter
        public static ResourceMetaData Create(bool _isPrimary, Type _type, string _iconPath, string _localisedName, JsonConverter _converter = null)
        {
            // The type's own name becomes the metadata name. The icon path and localised name are
            // passed to the constructor, but the constructor does not store them.
            return new ResourceMetaData(_type, _isPrimary, _type.Name, _iconPath, _localisedName, _converter ?? DefaultConverter);
        }

        public void SetAdapterType(Type _type)
        {
            adapterType = _type;
        }

        public ResourceAdapter CreateAdapter(ResourceBase _resource)
        {
            if (null == adapterType)
                return null;
            // The adapter type must have a constructor that takes the resource; the result is null
            // if the created object is not a ResourceAdapter.
            return ResourceActivator.CreateInstance(adapterType, new object[] { _resource }) as ResourceAdapter;
        }
    }

}
