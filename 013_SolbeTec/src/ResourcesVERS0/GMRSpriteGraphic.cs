/*
 * Holds one sprite placed on a room asset layer: a sprite reference plus frame index, rotation,
 * scale, animation speed and colour, each of which can come from a matching item in a parent room.
 * Every inheritable getter returns the inherited sprite's value while inheritItemSettings is set
 * and an inherited sprite exists. Every setter first breaks that link, so the edit lands on this
 * item's own field. UpdateInheritance finds the parent item by name. PostDeserialise reattaches
 * the listener that relays edits to the sprite's origin and name as changes of this item.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using GMSCLibrary23;
using SolbeTec.Inspector;
using SolbeTec.Resources.FastSerialisation;

namespace SolbeTec.Resources
{
    /// <summary>
    /// This class represents the information required to add sprites to a .GMR room file.
    /// </summary>
    [DataContract]
    public class GMRSpriteGraphic : GMRItem
    {
        /// <summary>
        /// Null when there is no inherited item or when it is another kind of GMRItem; every getter
        /// then falls back to this item's own field.
        /// </summary>
        private GMRSpriteGraphic inheritedSprite => inheritedItem as GMRSpriteGraphic;

        private GMSprite mSprite;
        [DataMember, CanInherit, Newtonsoft.Json.JsonConverter(typeof(ResourceLinkConverter)), InspectableAssetRef(typeof(GMSprite), GMD_Strings.Inspector_AssetRefFW, Sticky = true, HasDefault=false, Order=10), GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
        public GMSprite spriteId
        {
            // Reads the parent's property, so the sprite is taken from further along the chain
            // when the parent itself inherits.
            get => (inheritItemSettings && (inheritedSprite != null)) ? inheritedSprite.spriteId : this.GetValue(mSprite);
            set
            {
                // Any write breaks inheritance whenever a parent sprite item exists, even a write
                // of the same value.
                if (inheritedSprite != null)
                    this.BreakInheritance();

                // The incoming reference, which may be null, goes through the same check that
                // PostImport runs after an import, before it is stored.
                this.DeleteOnNullId(value);

                // The old sprite is kept so that it and the new one can both be handed to
                // SetReferencedResourceListener with SpriteChanged.
                GMSprite oldValue = mSprite;
                this.UpdateResourceReference(value, ref mSprite);
                this.SetReferencedResourceListener(oldValue, mSprite, SpriteChanged);
            }
        }
        /// <summary>
        /// Relays only origin and name edits of the referenced sprite, with spriteId. in front
        /// (xorigin becomes spriteId.xorigin) and the dirty-flag argument false.
        /// </summary>
        void SpriteChanged(object _sender, string _property)
        {
            if (_property == "xorigin" || _property == "yorigin" || _property == "name" )
                Throw_Change("spriteId." + _property, null, false);
        }

        private float mHeadPosition;
        [DataMember, CanInherit, Inspectable(GMD_Strings.GraphicProperties_FrameIndex, Category = GMD_Strings.Inspector_Category_Properties, Order=200)]
        public float headPosition {
            // Like spriteId, this reads the parent's property, so inheritance follows a chain of
            // parent rooms.
            get => (inheritItemSettings && (inheritedSprite != null)) ? inheritedSprite.headPosition : this.GetValue(mHeadPosition);
            set
            {
                if (inheritedSprite != null)
                    this.BreakInheritance();

                this.SetValueAndThrowChange(value, ref mHeadPosition);
            }
        }

        private float mRotation;
        [DataMember, CanInherit, Inspectable(GMD_Strings.InstanceProperties_Rotation, CustomLayout = "Inspector_RotationGadget", Category = GMD_Strings.Inspector_Category_Properties, Order=140)]
        public float rotation {
            get => (inheritItemSettings && (inheritedSprite != null)) ? inheritedSprite.rotation : this.GetValue(mRotation);
            set
            {
                if (inheritedSprite != null)
                    this.BreakInheritance();

                this.SetValueAndThrowChange(value, ref mRotation);
            }
        }

        /// <summary>
        /// Not a data member: the flip is read from the sign of scaleX, so it is stored only
        /// through the scale. A scale of 0 has sign 0 and reads as not flipped.
        /// </summary>
        public bool flipX
        {
            get => (inheritItemSettings && (inheritedSprite != null)) ? inheritedSprite.flipX : (System.Math.Sign(scaleX) < 0);
            set
            {
                if (inheritedSprite != null)
                    this.BreakInheritance();

                // Worked case: with scaleX 2 and value true, -1 differs from 1, so scaleX becomes
                // -2; with value false nothing changes. The negation goes through the scaleX
                // setter, which stores it and reports the sign change itself.
                if ((value ? -1 : 1) != System.Math.Sign(scaleX))
                {
                    scaleX = -scaleX;
                    Throw_Change("flipX");
                }
            }
        }

        public bool flipY
        {
            get => (inheritItemSettings && (inheritedSprite != null)) ? inheritedSprite.flipY : (System.Math.Sign(scaleY) < 0);
            set
            {
                if (inheritedSprite != null)
                    this.BreakInheritance();

                if ((value ? -1 : 1) != System.Math.Sign(scaleY))
                {
                    scaleY = -scaleY;
                    Throw_Change("flipY");
                }
            }
        }

        private float mScaleX = 1f;
        [DataMember, CanInherit, InspectableRange(LocalisedName = GMD_Strings.CanvasItem_Scale, FieldName = GMD_Strings.Inspector_Field_X, Category = GMD_Strings.Inspector_Category_Properties, MinRange=-99999, MaxRange=99999, Order=120)]
        public float scaleX
        {
            get => (inheritItemSettings && (inheritedSprite != null)) ? inheritedSprite.scaleX : this.GetValue(mScaleX);
            set
            {
                if (inheritedSprite != null)
                    this.BreakInheritance();

                // The previous value is kept so that a sign change can be detected after the
                // store.
                float oldValue = mScaleX;
                if (this.SetValueAndThrowChange(value, ref mScaleX))
                {
                    // The signs are compared only when the store changed the value. 1 to -2 raises
                    // flipX and 2 to 3 does not, so watchers of the derived flip stay current.
                    if (System.Math.Sign(oldValue) != System.Math.Sign(mScaleX))
                        Throw_Change("flipX");
                }
            }
        }

        private float mScaleY = 1f;
        [DataMember, CanInherit, InspectableRange(LocalisedName = GMD_Strings.CanvasItem_Scale, FieldName = GMD_Strings.Inspector_Field_Y, Category = GMD_Strings.Inspector_Category_Properties, MinRange=-99999, MaxRange=99999, Order=130)]
        public float scaleY
        {
            get => (inheritItemSettings && (inheritedSprite != null)) ? inheritedSprite.scaleY : this.GetValue(mScaleY);
            set
            {
                if (inheritedSprite != null)
                    this.BreakInheritance();

                float oldValue = mScaleY;
                if (this.SetValueAndThrowChange(value, ref mScaleY))
                {
                    if (System.Math.Sign(oldValue) != System.Math.Sign(mScaleY))
                        Throw_Change("flipY");
                }
            }
        }

        private float mAnimationSpeed = 1f;
        [DataMember, CanInherit, InspectableRange(LocalisedName=GMD_Strings.GraphicProperties_AnimationSpeed, Category = GMD_Strings.Inspector_Category_Properties, MinRange=-99f, MaxRange=99f, StepIncrement = 0.1f, Order=210)]
        public float animationSpeed {
            get => (inheritItemSettings && (inheritedSprite != null)) ? inheritedSprite.animationSpeed : this.GetValue(mAnimationSpeed);
            set
            {
                if (inheritedSprite != null)
                    this.BreakInheritance();

                this.SetValueAndThrowChange(value, ref mAnimationSpeed);
            }
        }

        private uint mColour = 0xFFFFFFFF;
        [DataMember, CanInherit, Inspectable(GMD_Strings.RoomProperties_Colour, CustomLayout = "Inspector_Colour", Category = GMD_Strings.Inspector_Category_Properties, Order=150)]
        public uint colour {
            get => (inheritItemSettings && (inheritedSprite != null)) ? inheritedSprite.colour : this.GetValue(mColour);
            set
            {
                if (inheritedSprite != null)
                    this.BreakInheritance();

                this.SetValueAndThrowChange(value, ref mColour);
            }
        }

        /// <summary>
        /// Does nothing unless the item is Active. After the base pass, an item with no link yet is
        /// matched to the first item of the same name in its owner layer's inherited asset layer.
        /// If there is no inherited layer, or it is not an asset layer, the link stays null.
        /// </summary>
        public override void UpdateInheritance()
        {
            if (this.State != ResourceState.Active)
                return;

            base.UpdateInheritance();

            if (this.inheritedItemId == null)
            {
                inheritedItemId = (this.OwnerLayer?.inheritedLayer as GMRAssetLayer)?.assets.Find(delegate (GMRItem _x) { return _x.name == this.name; });
            }

            // Inheriting settings is switched on only when a parent item was found and the owner
            // layer inherits its own settings. It is never switched off here.
            if (this.inheritedItem != null)
            {
                if (this.OwnerLayer?.inheritLayerSettings == true)
                    this.inheritItemSettings = true;
            }
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);

            // The listener is attached with no previous sprite to detach. The item's pending
            // reference patches are then appended to its parent's list.
            this.SetReferencedResourceListener(null, mSprite, SpriteChanged);

            parent?.m_refPatchList.AddRange(m_refPatchList);
        }

        public override void PostImport(GMProject _project)
        {
            base.PostImport(_project);

            // The reference resolved during import goes through the same null-id check that the
            // spriteId setter runs.
            this.DeleteOnNullId(spriteId);
        }
    }
}
