/*
 * Inspector attribute for members that refer to an asset. It records which ResourceType to pick
 * from and whether a default is allowed, and its copy constructor and Copy carry both over on top
 * of the base settings.
 */
using System;


namespace SolbeTec.Inspector
{
    public class InspectableAssetRefAttribute : InspectableAttribute
    {
        public Type ResourceType { get; set; }

        public bool HasDefault { get; set; } = true;

        public InspectableAssetRefAttribute()
        {
        }
        /// <summary>
        /// Without a layout argument, the custom layout is "Inspector_AssetRefFW"; the base name,
        /// description and order stay at their defaults.
        /// </summary>
        public InspectableAssetRefAttribute(Type _resourceType, string _customLayout = "Inspector_AssetRefFW")
        {
            ResourceType = _resourceType;
            CustomLayout = _customLayout;
        }
        public InspectableAssetRefAttribute(InspectableAssetRefAttribute _attrib) : base(_attrib)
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
