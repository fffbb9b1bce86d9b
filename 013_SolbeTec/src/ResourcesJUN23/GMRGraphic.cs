/*
 * Room item that draws a sprite, with a colour, a w/h size and u0, v0, u1, v1 values. Each getter
 * reads the inherited graphic while inheritItemSettings is on, and each setter breaks inheritance
 * first, the same pattern the layers use at item level. UpdateInheritance links the item to a
 * same-named asset in its owner layer's inherited asset layer when no link exists yet, and turns
 * on setting inheritance when the owner layer inherits its settings. Assigning a sprite and
 * finishing an import both call DeleteOnNullId.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using SolbeTec.Inspector23;
using GMSCLibrary23;

namespace SolbeTec.ResourcesJUN23
{
    [DataContract]
    public class GMRGraphic : GMRItem
    {
        private GMSprite mSprite;
        private uint mColour = 0xffffffff;
        private int mW;
        private int mH;
        private int mU0;
        private int mV0;
        private int mU1;
        private int mV1;

        /// <summary>
        /// Null when there is no inherited item or it is not a graphic. Getters then read the own
        /// fields and setters skip BreakInheritance.
        /// </summary>
        GMRGraphic inheritedGraphic => inheritedItem as GMRGraphic;

        [DataMember]
        [CanInherit]
        [JsonConverter(typeof(ResourceLinkConverter))]
        [GMSCSymbolicLink(typeof(FastSerialisation.ResourceSymbolicLink))]
        public GMSprite spriteId
        {
            get { return inheritItemSettings && inheritedGraphic != null ? inheritedGraphic.spriteId : GetValue(mSprite); }
            set
            {
                if (inheritedGraphic != null) BreakInheritance();
                // Receives the incoming sprite, null included, before the stored reference
                // changes.
                DeleteOnNullId(value);
                UpdateResourceReference(value, ref mSprite);
            }
        }

        [CanInherit]
        [DataMember]
        public uint colour
        {
            get { return inheritItemSettings && inheritedGraphic != null ? inheritedGraphic.colour : GetValue(mColour); }
            set { if (inheritedGraphic != null) BreakInheritance(); SetValueAndThrowChange(value, ref mColour); }
        }

        [CanInherit]
        [DataMember]
        public int w
        {
            get { return inheritItemSettings && inheritedGraphic != null ? inheritedGraphic.w : GetValue(mW); }
            set { if (inheritedGraphic != null) BreakInheritance(); SetValueAndThrowChange(value, ref mW); }
        }

        [CanInherit]
        [DataMember]
        public int h
        {
            get { return inheritItemSettings && inheritedGraphic != null ? inheritedGraphic.h : GetValue(mH); }
            set { if (inheritedGraphic != null) BreakInheritance(); SetValueAndThrowChange(value, ref mH); }
        }

        [CanInherit]
        [DataMember]
        public int u0
        {
            get { return inheritItemSettings && inheritedGraphic != null ? inheritedGraphic.u0 : GetValue(mU0); }
            set { if (inheritedGraphic != null) BreakInheritance(); SetValueAndThrowChange(value, ref mU0); }
        }

        [CanInherit]
        [DataMember]
        public int v0
        {
            get { return inheritItemSettings && inheritedGraphic != null ? inheritedGraphic.v0 : GetValue(mV0); }
            set { if (inheritedGraphic != null) BreakInheritance(); SetValueAndThrowChange(value, ref mV0); }
        }

        [CanInherit]
        [DataMember]
        public int u1
        {
            get { return inheritItemSettings && inheritedGraphic != null ? inheritedGraphic.u1 : GetValue(mU1); }
            set { if (inheritedGraphic != null) BreakInheritance(); SetValueAndThrowChange(value, ref mU1); }
        }

        [CanInherit]
        [DataMember]
        public int v1
        {
            get { return inheritItemSettings && inheritedGraphic != null ? inheritedGraphic.v1 : GetValue(mV1); }
            set { if (inheritedGraphic != null) BreakInheritance(); SetValueAndThrowChange(value, ref mV1); }
        }

        public override void UpdateInheritance()
        {
            // Items that are not active are left unlinked.
            if (State != ResourceState.Active) return;
            base.UpdateInheritance();
            // find the inherited item by name in the parent layer
            if (inheritedItemId == null)
                inheritedItemId = (OwnerLayer?.inheritedLayer as GMRAssetLayer)?.assets.Find(x => x.name == name);
            if (inheritedItem != null)
            {
                // This only ever turns inheritance on. It is never cleared here when the owner
                // layer stops inheriting.
                if (OwnerLayer?.inheritLayerSettings == true)
                    this.inheritItemSettings = true;
            }
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);
            // Items have no sublayers of their own, so their patches are handed to the owning
            // layer, which passes them further up in its own PostDeserialise.
            parent?.m_refPatchList.AddRange(m_refPatchList);
        }

        public override void PostImport(GMProject _project)
        {
            base.PostImport(_project);
            // Uses the getter, so an inherited sprite counts as present.
            DeleteOnNullId(spriteId);
        }
    }
}
