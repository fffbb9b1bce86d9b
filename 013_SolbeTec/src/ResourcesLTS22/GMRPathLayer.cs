/*
 * A room layer that refers to one path asset and holds a colour, and either value can come from an
 * inherited path layer instead of its own fields. Reads go to the inherited layer while
 * inheritLayerSettings is on and that layer is also a path layer. Any write first breaks
 * inheritance and then stores the value locally with a change notice. After loading,
 * PostDeserialise rebuilds inheritance, hands the layer's reference patches to its parent, then
 * calls RemoveBadReferences.
 */
using System.Runtime.Serialization;
using SolbeTec.Inspector23LTS22;
using SolbeTec.Resources;
using Newtonsoft.Json;

namespace SolbeTec.ResourcesLTS22
{
    [DataContract]
    public class GMRPathLayer :
        GMRLayer
    {
        private GMPath mPathRes = null;
        private uint mColour = 0xff0000ff;

        /// <summary>
        /// Null when there is no inherited layer or when it is another kind of layer, so both
        /// getters fall back to the local fields.
        /// </summary>
        private GMRPathLayer inheritedPathLayer => inheritedLayer as GMRPathLayer;

        [CanInherit]
        [InspectableAssetRef(typeof(GMPath), "Inspector_AssetRefFW", Sticky = true, Order = 2)]
        [DataMember]
        [JsonConverter(typeof(ResourceLinkConverter))]
        public GMPath pathId
        {
            get
            {
                if (inheritLayerSettings &&
                    inheritedPathLayer != null)
                {
                    return inheritedPathLayer.pathId;
                }
                return this.GetValue(mPathRes, nameof(pathId));
            }
            set
            {
                if (inheritedPathLayer != null)
                {
                    // Inheritance is broken whenever an inherited path layer exists, even if
                    // inheritLayerSettings is already off.
                    BreakInheritance(false);
                }
                this.UpdateResourceReference(value, ref mPathRes, nameof(pathId));
            }
        }

        [CanInherit]
        [Inspectable(
            "RoomProperties_Colour",
            Order = 100,
            CustomLayout = "Inspector_Colour",
            Category = "Inspector_Category_Properties")]
        [DataMember]
        public uint colour
        {
            get
            {
                if (inheritLayerSettings &&
                    inheritedPathLayer != null)
                {
                    return inheritedPathLayer.colour;
                }
                return this.GetValue(mColour, nameof(colour));
            }
            set
            {
                if (inheritedPathLayer != null)
                {
                    BreakInheritance(false);
                }
                this.SetValueAndThrowChange(value, ref mColour, nameof(colour));
            }
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);
            UpdateInheritance();

            parent?.m_refPatchList.AddRange(m_refPatchList);
            RemoveBadReferences();
        }
    }
}
