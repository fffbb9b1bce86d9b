/*
 * Background settings for a room layer: sprite, tint colour, offset, tiling, scroll speed, stretch
 * and animation speed. Every setting follows one pattern. The getter returns the inherited
 * background layer's value while inheritLayerSettings is on, and the layer's own field otherwise.
 * The setter breaks inheritance when an inherited background layer exists, then stores the value
 * and raises a change. Assigning a sprite also moves the sprite listeners, and on an active layer
 * it can reset the colour and animation speed from the sprite. PostDeserialise follows the order
 * the other layer types use and attaches the listeners last.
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
    public class GMRBackgroundLayer : GMRLayer
    {
        private GMSprite mSprite;
        /// <summary>
        /// Kept until a sprite is assigned to an active layer, which replaces it with 0xffffffff.
        /// </summary>
        private uint mColour = 0xff181818;
        private int mX;
        private int mY;
        private bool mHtiled;
        private bool mVtiled;
        private float mHspeed;
        private float mVspeed;
        private bool mStretch;
        private eAnimSpeedType mAnimationSpeedType;
        /// <summary>
        /// Used until a sprite supplies its playback speed or the user locks a value.
        /// </summary>
        private float mAnimationFPS = 15;
        private bool mUserdefinedAnimFPS;
        /// <summary>
        /// Null when there is no inherited layer or the inherited layer is another type. In that
        /// case every getter reads the own fields and no setter breaks inheritance.
        /// </summary>
        GMRBackgroundLayer inheritedBackgroundLayer => inheritedLayer as GMRBackgroundLayer;

        [DataMember]
        [CanInherit]
        [InspectableAssetRef(typeof(GMSprite), "Inspector_AssetRefFW", Sticky = true, Order = 2)]
        [JsonConverter(typeof(ResourceLinkConverter))]
        [GMSCSymbolicLink(typeof(FastSerialisation.ResourceSymbolicLink))]
        public GMSprite spriteId
        {
            // Example: inheritLayerSettings is on and the inherited layer uses sprite S. This
            // returns S whatever mSprite holds.
            get { return inheritLayerSettings && inheritedBackgroundLayer != null ? inheritedBackgroundLayer.spriteId : GetValue(mSprite); }
            set
            {
                if (inheritedBackgroundLayer != null) BreakInheritance(false);
                // The old sprite is captured before UpdateResourceReference replaces mSprite, so
                // SetListener can unhook from it.
                GMSprite old = mSprite;
                UpdateResourceReference(value, ref mSprite);
                SetListener(old);
                // A layer that is not active keeps its stored colour even when a sprite is
                // assigned.
                if (value != null && State == ResourceState.Active)
                {
                    // set the default color to opaque white
                    colour = 0xffffffff;
                }
                // Skipped when the user has locked the speed. Otherwise the sprite sequence's
                // speed and speed type are copied through the public setters, so each raises its
                // own change.
                if (!userdefinedAnimFPS && value != null && State == ResourceState.Active)
                {
                    GMSprite value_spr = value;
                    // and give it its own playback speed
                    animationFPS = value_spr.sequence.playbackSpeed;
                    animationSpeedType = value_spr.sequence.playbackSpeedType;
                }
            }
        }

        /// <summary>
        /// Both "frames" and "name" on the sprite are routed to the same handler.
        /// </summary>
        private void SetListener(GMSprite oldSprite)
        {
            SetReferencedResourceListener(oldSprite, mSprite, SpriteChanged_frames, "frames");
            SetReferencedResourceListener(oldSprite, mSprite, SpriteChanged_frames, "name");
        }

        private void SpriteChanged_frames(object _sender, string _property)
        {
            // Example: the sprite raises "frames", and this layer raises "spriteId.frames" with
            // false as the third argument.
            Throw_Change("spriteId." + _property, null, false);
        }

        [DataMember]
        [CanInherit]
        [Inspectable("RoomProperties_Colour", Order = 100, CustomLayout = "Inspector_Colour", Category = "Inspector_Category_Properties")]
        public uint colour
        {
            get { return inheritLayerSettings && inheritedBackgroundLayer != null ? inheritedBackgroundLayer.colour : GetValue(mColour); }
            set { if (inheritedBackgroundLayer != null) BreakInheritance(false); SetValueAndThrowChange(value, ref mColour); }
        }

        [DataMember]
        [CanInherit]
        [Inspectable("Inspector_Offset", Order = 140, FieldName = "Inspector_Field_X", Category = "Inspector_Category_Properties")]
        public int x
        {
            get { return inheritLayerSettings && inheritedBackgroundLayer != null ? inheritedBackgroundLayer.x : GetValue(mX); }
            set { if (inheritedBackgroundLayer != null) BreakInheritance(false); SetValueAndThrowChange(value, ref mX); }
        }

        [DataMember]
        [CanInherit]
        [Inspectable("Inspector_Offset", Order = 150, FieldName = "Inspector_Field_Y", Category = "Inspector_Category_Properties")]
        public int y
        {
            get { return inheritLayerSettings && inheritedBackgroundLayer != null ? inheritedBackgroundLayer.y : GetValue(mY); }
            set { if (inheritedBackgroundLayer != null) BreakInheritance(false); SetValueAndThrowChange(value, ref mY); }
        }

        [DataMember]
        [CanInherit]
        [Inspectable("BackgroundLayer_HTile", Order = 110, Category = "Inspector_Category_Properties")]
        public bool htiled
        {
            get { return inheritLayerSettings && inheritedBackgroundLayer != null ? inheritedBackgroundLayer.htiled : GetValue(mHtiled); }
            set { if (inheritedBackgroundLayer != null) BreakInheritance(false); SetValueAndThrowChange(value, ref mHtiled); }
        }

        [DataMember]
        [CanInherit]
        [Inspectable("BackgroundLayer_VTile", Order = 120, SameLine = true, Category = "Inspector_Category_Properties")]
        public bool vtiled
        {
            get { return inheritLayerSettings && inheritedBackgroundLayer != null ? inheritedBackgroundLayer.vtiled : GetValue(mVtiled); }
            set { if (inheritedBackgroundLayer != null) BreakInheritance(false); SetValueAndThrowChange(value, ref mVtiled); }
        }

        [DataMember]
        [CanInherit]
        [Inspectable("RoomProperties_Speed", Order = 160, FieldName = "Inspector_Field_X", Category = "Inspector_Category_Properties")]
        public float hspeed
        {
            get { return inheritLayerSettings && inheritedBackgroundLayer != null ? inheritedBackgroundLayer.hspeed : GetValue(mHspeed); }
            set { if (inheritedBackgroundLayer != null) BreakInheritance(false); SetValueAndThrowChange(value, ref mHspeed); }
        }

        [DataMember]
        [CanInherit]
        [Inspectable("RoomProperties_Speed", Order = 170, FieldName = "Inspector_Field_Y", Category = "Inspector_Category_Properties")]
        public float vspeed
        {
            get { return inheritLayerSettings && inheritedBackgroundLayer != null ? inheritedBackgroundLayer.vspeed : GetValue(mVspeed); }
            set { if (inheritedBackgroundLayer != null) BreakInheritance(false); SetValueAndThrowChange(value, ref mVspeed); }
        }

        [DataMember]
        [CanInherit]
        [Inspectable("BackgroundLayer_Stretch", Order = 130, Category = "Inspector_Category_Properties")]
        public bool stretch
        {
            get { return inheritLayerSettings && inheritedBackgroundLayer != null ? inheritedBackgroundLayer.stretch : GetValue(mStretch); }
            set { if (inheritedBackgroundLayer != null) BreakInheritance(false); SetValueAndThrowChange(value, ref mStretch); }
        }

        [DataMember]
        [CanInherit]
        [Inspectable("GraphicProperties_AnimationSpeed", Order = 180, Category = "Inspector_Category_Properties")]
        public float animationFPS
        {
            get { return inheritLayerSettings && inheritedBackgroundLayer != null ? inheritedBackgroundLayer.animationFPS : GetValue(mAnimationFPS); }
            set { if (inheritedBackgroundLayer != null) BreakInheritance(false); SetValueAndThrowChange(value, ref mAnimationFPS); }
        }

        [DataMember]
        [CanInherit]
        [Inspectable("Inspector_TimeUnits", Order = 190, Category = "Inspector_Category_Properties")]
        public eAnimSpeedType animationSpeedType
        {
            get { return inheritLayerSettings && inheritedBackgroundLayer != null ? inheritedBackgroundLayer.animationSpeedType : GetValue(mAnimationSpeedType); }
            set { if (inheritedBackgroundLayer != null) BreakInheritance(false); SetValueAndThrowChange(value, ref mAnimationSpeedType); }
        }

        [DataMember]
        [CanInherit]
        [Inspectable("", Order = 185, SameLine = true, CustomLayout = "Inspector_LockCheckbox", Category = "Inspector_Category_Properties")]
        public bool userdefinedAnimFPS
        {
            get { return inheritLayerSettings && inheritedBackgroundLayer != null ? inheritedBackgroundLayer.userdefinedAnimFPS : GetValue(mUserdefinedAnimFPS); }
            set
            {
                if (inheritedBackgroundLayer != null) BreakInheritance(false);
                SetValueAndThrowChange(value, ref mUserdefinedAnimFPS);
                // Clearing the lock copies the playback speed and type back from the current
                // sprite, but only on an active layer that has a sprite. Setting the lock leaves
                // the speed as it is.
                if (!value)
                {
                    if (spriteId != null && State == ResourceState.Active)
                    {
                        GMSprite spr = spriteId;
                        animationFPS = spr.sequence.playbackSpeed;
                        animationSpeedType = spr.sequence.playbackSpeedType;
                    }
                }
            }
        }

        /// <summary>
        /// Updates inheritance after the base step, then passes reference patches to the parent and
        /// removes bad references. Calling SetListener with null last attaches listeners to
        /// whatever sprite mSprite holds after those steps, without unhooking anything.
        /// </summary>
        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);
            /** It has been made into a function to allow each layer type to have its own seperate override
                for updating inheritance as they each have unique assets which have further children.
            */
            UpdateInheritance();
            parent?.m_refPatchList.AddRange(m_refPatchList);
            RemoveBadReferences();
            SetListener(null);
        }
    }
}
