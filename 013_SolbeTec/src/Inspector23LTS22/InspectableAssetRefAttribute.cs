/*
 * Marks an asset-reference member for the inspector, storing the resource Type it refers to and
 * whether a default is allowed; copies keep both values.
 */
using System;

namespace SolbeTec.Inspector23LTS22
{
    public class InspectableAssetRefAttribute : InspectableAttribute
    {
        public Type ResourceType { get; set; }
        public bool HasDefault { get; set; } = true;

        public InspectableAssetRefAttribute() : base() { }

        /// <summary>
        /// Calls the parameterless base, so Order stays int.MaxValue and LocalisedName stays null,
        /// which makes PrefersGeneratedName true.
        /// </summary>
        public InspectableAssetRefAttribute(Type _resourceType,
            string _customLayout = "Inspector_AssetRefFW") : base()
        {
            ResourceType = _resourceType;
            CustomLayout = _customLayout;
        }

        public InspectableAssetRefAttribute(InspectableAssetRefAttribute _attrib)
            : base(_attrib)
        {
            ResourceType = _attrib.ResourceType;
            HasDefault = _attrib.HasDefault;
        }

        public override InspectableAttribute Copy()
        {
            return new InspectableAssetRefAttribute(this);
        }
    }
}
