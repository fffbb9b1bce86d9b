using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GMSCLibrary23;
using SolbeTec.Inspector;

namespace SolbeTec.Resources
{
    /// <summary>
    /// A drawing of a sprite or portion of a sprite at a specific depth. This is how they are stored in a data.win room. Not to be confused with "GMLayerGraphicElement". "GMLayerGraphicElement" is for the layerView.
    /// </summary>
    [DataContract]
    public class GMRGraphic : GMRItem
    {
        #region Serialising Properties

        /// <summary>
        /// The ID of the sprite.
        /// </summary>
        [DataMember]
        [CanInherit]
        [JsonConverter(typeof(ResourceLinkConverter))]
        [GMSCSymbolicLink(typeof(FastSerialisation.ResourceSymbolicLink))]
        public GMSprite spriteId
        {
            get
            {
                // Unlike background layers, an item inherits only when its own inheritItemSettings
                // is set and an inherited graphic exists.
                if (inheritItemSettings && inheritedGraphic != null) return inheritedGraphic.spriteId;
                return GetValue(mSprite);
            }
            set
            {
                // Any write breaks the item's inheritance before storing the value locally.
                if (inheritedGraphic != null) BreakInheritance();

                // A null sprite is handed to DeleteOnNullId before the reference is updated.
                DeleteOnNullId(value);
                this.UpdateResourceReference<GMSprite>(value, ref mSprite);
            }
        }
        GMSprite mSprite;

        /// <summary>
        /// The target width of the sprite. If you use this, you'll need to have an instance_create, or similar code to accomplish this. 
        /// This differs to the one in the exported data.win file, because that one uses assetReference.GetUId().dimensions. This one does not.
        /// </summary>
        [DataMember]
        [CanInherit]
        public int w
        {
            get
            {
                if (inheritItemSettings && inheritedGraphic != null) return inheritedGraphic.w;
                return GetValue(mW);
            }
            set
            {
                if (inheritedGraphic != null) BreakInheritance();
                SetValueAndThrowChange(value, ref mW);
            }
        }
        int mW;

        /// <summary>
        /// The target height of the sprite. If you use this, you'll need to have an instance_create or similar code to accomplish this. 
        /// This differs to the one in the exported data.win file, because that one uses assetReference.GetUId().dimensions. This one does not.
        /// </summary>
        [DataMember]
        [CanInherit]
        public int h
        {
            get
            {
                if (inheritItemSettings && inheritedGraphic != null) return inheritedGraphic.h;
                return GetValue(mH);
            }
            set
            {
                if (inheritedGraphic != null) BreakInheritance();
                SetValueAndThrowChange(value, ref mH);
            }
        }
        int mH;

        /// <summary>
        /// The left coordinate of the draw.
        /// </summary>
        [DataMember]
        [CanInherit]
        public int u0
        {
            get
            {
                if (inheritItemSettings && inheritedGraphic != null) return inheritedGraphic.u0;
                return GetValue(mU0);
            }
            set
            {
                if (inheritedGraphic != null) BreakInheritance();
                SetValueAndThrowChange(value, ref mU0);
            }
        }
        int mU0;

        /// <summary>
        /// The top coordinate of the draw.
        /// </summary>
        [DataMember]
        [CanInherit]
        public int v0
        {
            get
            {
                if (inheritItemSettings && inheritedGraphic != null) return inheritedGraphic.v0;
                return GetValue(mV0);
            }
            set
            {
                if (inheritedGraphic != null) BreakInheritance();
                SetValueAndThrowChange(value, ref mV0);
            }
        }
        int mV0;

        /// <summary>
        /// The right coordinate of the draw.
        /// </summary>
        [DataMember]
        [CanInherit]
        public int u1
        {
            get
            {
                if (inheritItemSettings && inheritedGraphic != null) return inheritedGraphic.u1;
                return GetValue(mU1);
            }
            set
            {
                if (inheritedGraphic != null) BreakInheritance();
                SetValueAndThrowChange(value, ref mU1);
            }
        }
        int mU1;

        /// <summary>
        /// The bottom coordinate of the draw.
        /// </summary>
        [DataMember]
        [CanInherit]
        public int v1
        {
            get
            {
                if (inheritItemSettings && inheritedGraphic != null) return inheritedGraphic.v1;
                return GetValue(mV1);
            }
            set
            {
                if (inheritedGraphic != null) BreakInheritance();
                SetValueAndThrowChange(value, ref mV1);
            }
        }
        int mV1;

        /// <summary>
        /// Draw colour.
        /// </summary>
        [DataMember]
        [CanInherit]
        public uint colour
        {
            get
            {
                if (inheritItemSettings && inheritedGraphic != null) return inheritedGraphic.colour;
                return GetValue(mColour);
            }
            set
            {
                if (inheritedGraphic != null) BreakInheritance();
                SetValueAndThrowChange(value, ref mColour);
            }
        }
        /// <summary>
        /// Stored as one packed 32-bit value, all bits set by default.
        /// </summary>
        uint mColour = 0xffffffff;

        #endregion
        #region Inheritance

        /// <summary>
        /// Returns the item as a GMRGraphic.
        /// </summary>
        private GMRGraphic inheritedGraphic { get { return inheritedItem as GMRGraphic; } }

        /// <summary>
        /// Updates the inheritance links.
        /// </summary>
        public override void UpdateInheritance()
        {
            // Only active graphics relink.
            if (ResourceState.Active != State) return;

            //Update first.
            base.UpdateInheritance();

            //Set the inheritance link.
            if (inheritedItemId == null)
            {
                // An existing link is kept; otherwise the match is the asset with the same name in
                // the owner layer's inherited asset layer, or null.
                inheritedItemId = ((OwnerLayer?.inheritedLayer as GMRAssetLayer)?.assets.Find(x => x.name == name));
            }

            //Inherit setting too.
            if (inheritedItem != null && (OwnerLayer?.inheritLayerSettings ?? false)) inheritItemSettings = true;
        }
        #endregion
        #region Serialise / Deserialise
        /// <summary>
        /// Reference patches are merged into the parent after the base has finished loading.
        /// </summary>
        public override void PostDeserialise(GMProject _project)
        {
            //Base.
            base.PostDeserialise(_project);

            //Add to a patch list.
            parent?.m_refPatchList.AddRange(m_refPatchList);
        }

        public override void PostImport(GMProject _project)
        {
            base.PostImport(_project);
            // After an import, a graphic left without a sprite goes through DeleteOnNullId, the
            // same as setting it to null.
            DeleteOnNullId(spriteId);
        }
        #endregion
    }
}
