/*
 * A room item that draws a sprite asset with head position, rotation, scale, animation speed and
 * colour. Each value is taken from a same-named item in the inherited asset layer while
 * inheritItemSettings is on, and from local fields otherwise. Setters call BreakInheritance
 * whenever an inherited sprite item exists, then store locally with a change notice. Flips are not
 * stored: flipX and flipY are read from the sign of scaleX and scaleY and written by negating
 * them, and the scale setters announce a flip change whenever the sign changes. A listener on the
 * sprite forwards origin and name changes as changes of spriteId.
 */
using System;
using System.Runtime.Serialization;
using SolbeTec.Inspector23LTS22;
using SolbeTec.Resources;
using Newtonsoft.Json;

namespace SolbeTec.ResourcesLTS22
{
    [DataContract]
    public class GMRSpriteGraphic :
        GMRItem
    {
        private GMSprite mSprite = null;
        private float mHeadPosition = 0.0f;
        private float mRotation = 0.0f;
        private float mScaleX = 1.0f;
        private float mScaleY = 1.0f;
        private float mAnimationSpeed = 1.0f;
        private uint mColour = 0xffffffff;

        /// <summary>
        /// Null when there is no inherited item or it is not a sprite graphic, so the getters fall
        /// back to local fields.
        /// </summary>
        private GMRSpriteGraphic inheritedSprite => inheritedItem as GMRSpriteGraphic;

        [CanInherit]
        [InspectableAssetRef(typeof(GMSprite), "Inspector_AssetRefFW", Sticky = true, HasDefault = false, Order = 10)]
        [DataMember]
        [JsonConverter(typeof(ResourceLinkConverter))]
        public GMSprite spriteId
        {
            get
            {
                if (inheritItemSettings &&
                    inheritedSprite != null)
                {
                    // Reads the parent's getter, so a parent that itself inherits passes on its own
                    // parent's sprite.
                    return inheritedSprite.spriteId;
                }

                return this.GetValue(mSprite, nameof(spriteId));
            }
            set
            {
                if (inheritedSprite != null)
                {
                    BreakInheritance();
                }
                DeleteOnNullId(value);
                // Read just before UpdateResourceReference, so it holds the sprite the listener
                // has to be moved off.
                GMSprite origRes = mSprite;
                this.UpdateResourceReference(value, ref mSprite, nameof(spriteId));
                // No property filter is passed here, so SpriteChanged does the filtering itself.
                SetReferencedResourceListener(origRes, mSprite, SpriteChanged);
            }
        }

        private void SpriteChanged(object _sender, string _property)
        {
            // Only the origin coordinates and the name are forwarded; other sprite edits raise
            // nothing here. For example, a change to xorigin is raised as spriteId.xorigin with
            // the last argument false.
            if (_property == "xorigin" || _property == "yorigin" || _property == "name")
            {
                Throw_Change(nameof(spriteId) + "." + _property, null, false);
            }
        }

        [CanInherit]
        [Inspectable(
            "GraphicProperties_FrameIndex",
            Order = 200,
            Category = "Inspector_Category_Properties")]
        [DataMember]
        public float headPosition
        {
            get
            {
                if (inheritItemSettings &&
                    inheritedSprite != null)
                {
                    return inheritedSprite.headPosition;
                }
                return this.GetValue(mHeadPosition, nameof(headPosition));
            }
            set
            {
                if (inheritedSprite != null)
                {
                    BreakInheritance();
                }
                this.SetValueAndThrowChange(value, ref mHeadPosition, nameof(headPosition));
            }
        }

        [CanInherit]
        [Inspectable(
            "InstanceProperties_Rotation",
            Order = 140,
            CustomLayout = "Inspector_RotationGadget",
            Category = "Inspector_Category_Properties")]
        [DataMember]
        public float rotation
        {
            get
            {
                if (inheritItemSettings &&
                    inheritedSprite != null)
                {
                    return inheritedSprite.rotation;
                }
                return this.GetValue(mRotation, nameof(rotation));
            }
            set
            {
                if (inheritedSprite != null)
                {
                    BreakInheritance();
                }
                this.SetValueAndThrowChange(value, ref mRotation, nameof(rotation));
            }
        }

        /// <summary>
        /// Not a data member and not marked CanInherit, so it is never saved or copied on its own;
        /// the flip lives only in the sign of scaleX.
        /// </summary>
        public bool flipX
        {
            get
            {
                if (inheritItemSettings &&
                    inheritedSprite != null)
                {
                    return inheritedSprite.flipX;
                }
                // Math.Sign gives 0 for a zero scale, so a scale of 0 reads as not flipped.
                return (Math.Sign(scaleX) < 0);
            }
            set
            {
                if (inheritedSprite != null)
                {
                    BreakInheritance();
                }
                // Compares the wanted sign with the current one. For example, with scaleX 2 and
                // value true, -1 differs from 1, so scaleX becomes -2. With scaleX 0 the sign
                // stays 0 after negation, and flipX still reads false.
                if ((value ? -1 : 1) != Math.Sign(scaleX))
                {
                    scaleX = -scaleX;
                    Throw_Change();
                }
            }
        }

        public bool flipY
        {
            get
            {
                if (inheritItemSettings &&
                    inheritedSprite != null)
                {
                    return inheritedSprite.flipY;
                }
                return (Math.Sign(scaleY) < 0);
            }
            set
            {
                if (inheritedSprite != null)
                {
                    BreakInheritance();
                }
                // Uses the same sign test as flipX, applied to scaleY.
                if ((value ? -1 : 1) != Math.Sign(scaleY))
                {
                    scaleY = -scaleY;
                    Throw_Change();
                }
            }
        }

        [CanInherit]
        [InspectableRange(LocalisedName = "CanvasItem_Scale", MinRange = -99999f, MaxRange = 99999f, Order = 120, FieldName = "Inspector_Field_X", Category = "Inspector_Category_Properties")]
        [DataMember]
        public float scaleX
        {
            get
            {
                if (inheritItemSettings &&
                    inheritedSprite != null)
                {
                    return inheritedSprite.scaleX;
                }
                return this.GetValue(mScaleX, nameof(scaleX));
            }
            set
            {
                if (inheritedSprite != null)
                {
                    BreakInheritance();
                }
                // Keeps the raw field rather than the getter, so the sign test compares against
                // this item's stored value even when it had been inheriting.
                float origScale = mScaleX;
                // A flip notice is raised only when the store reports a change and the sign
                // differs. For example, 1 to -1 also raises flipX, 1 to 3 raises only scaleX, and
                // 0 to -1 raises flipX because Sign goes from 0 to -1.
                if (this.SetValueAndThrowChange(value, ref mScaleX, nameof(scaleX)) &&
                    Math.Sign(origScale) != Math.Sign(mScaleX))
                {
                    Throw_Change(nameof(flipX));
                }
            }
        }

        [CanInherit]
        [InspectableRange(LocalisedName = "CanvasItem_Scale", MinRange = -99999f, MaxRange = 99999f, Order = 130, FieldName = "Inspector_Field_Y", Category = "Inspector_Category_Properties")]
        [DataMember]
        public float scaleY
        {
            get
            {
                if (inheritItemSettings &&
                    inheritedSprite != null)
                {
                    return inheritedSprite.scaleY;
                }
                return this.GetValue(mScaleY, nameof(scaleY));
            }
            set
            {
                if (inheritedSprite != null)
                {
                    BreakInheritance();
                }
                float origScale = mScaleY;
                if (this.SetValueAndThrowChange(value, ref mScaleY, nameof(scaleY)) &&
                    Math.Sign(origScale) != Math.Sign(mScaleY))
                {
                    Throw_Change(nameof(flipY));
                }
            }
        }

        /// <summary>
        /// The inspector range runs from -99 to 99 here, so negative speeds are allowed, unlike in
        /// the sequence graphic's range.
        /// </summary>
        [CanInherit]
        [InspectableRange(LocalisedName = "GraphicProperties_AnimationSpeed", MinRange = -99.0f, MaxRange = 99.0f, StepIncrement = 0.1f, Order = 210, Category = "Inspector_Category_Properties")]
        [DataMember]
        public float animationSpeed
        {
            get
            {
                if (inheritItemSettings &&
                    inheritedSprite != null)
                {
                    return inheritedSprite.animationSpeed;
                }
                return this.GetValue(mAnimationSpeed, nameof(animationSpeed));
            }
            set
            {
                if (inheritedSprite != null)
                {
                    BreakInheritance();
                }
                this.SetValueAndThrowChange(value, ref mAnimationSpeed, nameof(animationSpeed));
            }
        }

        [CanInherit]
        [Inspectable(
            "RoomProperties_Colour",
            Order = 150,
            CustomLayout = "Inspector_Colour",
            Category = "Inspector_Category_Properties")] // Properties tab, not Colour tab
        [DataMember]
        public uint colour
        {
            get
            {
                if (inheritItemSettings &&
                    inheritedSprite != null)
                {
                    return inheritedSprite.colour;
                }
                return this.GetValue(mColour, nameof(colour));
            }
            set
            {
                if (inheritedSprite != null)
                {
                    BreakInheritance();
                }
                this.SetValueAndThrowChange(value, ref mColour, nameof(colour));
            }
        }

        public override void UpdateInheritance()
        {
            // Skips all inheritance work unless the item is Active.
            if (ResourceState.Active != State)
            {
                return;
            }

            base.UpdateInheritance();
            if (inheritedItemId == null)
            {
                // Searches by name in the owner layer's inherited layer. The link stays null if
                // that layer is absent, is not an asset layer, or has no matching asset.
                inheritedItemId = (OwnerLayer?.inheritedLayer as GMRAssetLayer)?.assets.Find((x) => { return x.name == name; });
            }
            // Only ever switches inheritance on, and only when a linked item exists and the owner
            // layer inherits its settings.
            if (inheritedItem != null &&
                (OwnerLayer?.inheritLayerSettings ?? false))
            {
                inheritItemSettings = true;
            }
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);

            // Hooks the loaded sprite with no previous one to unhook, so its origin and name
            // changes are forwarded from the start.
            SetReferencedResourceListener(null, mSprite, SpriteChanged);

            // Appends this item's m_refPatchList entries to the parent's list when there is a
            // parent.
            parent?.m_refPatchList.AddRange(m_refPatchList);
        }
    }
}
