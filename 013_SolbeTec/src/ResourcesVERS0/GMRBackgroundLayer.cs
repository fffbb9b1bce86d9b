/*
 * Stores the settings of a room background layer: its sprite, colour, offset, tiling, scroll
 * speed, stretch and animation rate. Every property getter returns the layer's own stored value
 * unless the layer inherits settings from a parent background layer, in which case the parent's
 * value is returned. Every setter detaches the layer from that parent before storing and raising a
 * change. Assigning a sprite also hooks listeners on it, so that its frame or name edits are
 * re-raised as changes of this layer. After loading, PostDeserialise restores inheritance and
 * references, then hooks those listeners.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using GMSCLibrary23;
using SolbeTec.Inspector;
using SolbeTec.MVCFormat;

namespace SolbeTec.Resources
{
    /// <summary>
    /// Represents a background layer.
    /// </summary>
    [DataContract]
    public class GMRBackgroundLayer : GMRLayer
    {
        #region Serialising Properties

        /// <summary>
        /// The sprite.
        /// </summary>
        [DataMember]
        [CanInherit]
        [InspectableAssetRef(typeof(GMSprite), "Inspector_AssetRefFW", Sticky = true, Order = 2)]
        [JsonConverter(typeof(ResourceLinkConverter))]
        [GMSCSymbolicLink(typeof(FastSerialisation.ResourceSymbolicLink))]
        public GMSprite spriteId
        {
            get
            {
                // The parent's value is used only when inheritLayerSettings is true and the
                // inherited layer is a background layer. The parent's own getter makes the same
                // check, so a chain of inheriting layers resolves to the first ancestor that keeps
                // its own value.
                if (!inheritLayerSettings || inheritedBackgroundLayer == null) return GetValue(mSprite);
                return inheritedBackgroundLayer.spriteId;
            }
            set
            {
                // Inheritance is broken before storing, because otherwise the getter would keep
                // returning the parent's sprite and the new value would not show. The same step is
                // repeated in every setter below.
                if (inheritedBackgroundLayer != null) BreakInheritance(false);

                //Set the reference.
                GMSprite oldSprite = mSprite;
                // The previous sprite is kept so that SetListener receives both the old and the
                // new reference. After this, an active layer given a non-null sprite has its
                // colour reset to ~0u, which is all bits set.
                this.UpdateResourceReference<GMSprite>(value, ref mSprite);

                //Set a listener in case the sprite's frame count is changed.
                SetListener(oldSprite);

                //Reset the colour.
                if (value != null && State == ResourceState.Active) colour = ~0u;

                //Grab the new default animation fps.
                if (!userdefinedAnimFPS && value != null && State == ResourceState.Active)
                {
                    // The sprite's playback speed and speed type are copied only when the user has
                    // not locked the rate and the layer is active. These are assignments through
                    // the public setters, so each one raises its own change.
                    var sprite = value;
                    animationFPS = sprite.sequence.playbackSpeed;
                    animationSpeedType = sprite.sequence.playbackSpeedType;
                }
            }
        }
        /// <summary>
        /// The backing field for the sprite. It is null when no sprite is set, and every null check
        /// above tests the incoming value.
        /// </summary>
        GMSprite mSprite;

        /// <summary>
        /// Both registrations use the same callback, one for the sprite's "frames" property and one
        /// for its "name" property. Each registration is given the previous sprite as well as the
        /// current one.
        /// </summary>
        private void SetListener(GMSprite oldSprite)
        {
            //Set a listener in case the sprite object got modified.
            SetReferencedResourceListener(oldSprite, mSprite, SpriteChanged_frames, "frames");
            SetReferencedResourceListener(oldSprite, mSprite, SpriteChanged_frames, "name");
        }
        /// <summary>
        /// The sprite's property name is re-raised with a "spriteId." prefix, so a frames edit
        /// arrives as "spriteId.frames". The false argument matches the _setDirty parameter that
        /// GMEffectProp's Throw_Change declares in this codebase.
        /// </summary>
        private void SpriteChanged_frames(object _sender, string _property)
        {
            //Tell the children their properties changed.
            Throw_Change("spriteId." + _property, null, false);
        }

        /// <summary>
        /// Colour of the background.
        /// </summary>
        [DataMember]
        [CanInherit]
        [Inspectable("RoomProperties_Colour", CustomLayout = "Inspector_Colour", Category = "Inspector_Category_Properties", Order = 100)]
        public uint colour
        {
            get
            {
                if (!inheritLayerSettings || inheritedBackgroundLayer == null) return GetValue(mColour);
                return inheritedBackgroundLayer.colour;
            }
            set
            {
                if (inheritedBackgroundLayer != null) BreakInheritance(false);
                SetValueAndThrowChange(value, ref mColour);
            }
        }
        /// <summary>
        /// This is the default colour of a new layer. It is replaced with ~0u when a sprite is
        /// assigned to an active layer.
        /// </summary>
        uint mColour = 0xff181818;

        /// <summary>
        /// X position on the room.
        /// </summary>
        [DataMember]
        [CanInherit]
        [Inspectable("Inspector_Offset", Category = "Inspector_Category_Properties", FieldName = "Inspector_Field_X", Order = 140)]
        public int x
        {
            get
            {
                if (!inheritLayerSettings || inheritedBackgroundLayer == null) return GetValue(mX);
                return inheritedBackgroundLayer.x;
            }
            set
            {
                if (inheritedBackgroundLayer != null) BreakInheritance(false);
                SetValueAndThrowChange(value, ref mX);
            }
        }
        int mX;

        /// <summary>
        /// Y position on the room.
        /// </summary>
        [DataMember]
        [CanInherit]
        [Inspectable("Inspector_Offset", Category = "Inspector_Category_Properties", FieldName = "Inspector_Field_Y", Order = 150)]
        public int y
        {
            get
            {
                if (!inheritLayerSettings || inheritedBackgroundLayer == null) return GetValue(mY);
                return inheritedBackgroundLayer.y;
            }
            set
            {
                if (inheritedBackgroundLayer != null) BreakInheritance(false);
                SetValueAndThrowChange(value, ref mY);
            }
        }
        int mY;

        /// <summary>
        /// Should the sprite be horizontally tiled.
        /// </summary>
        [DataMember]
        [CanInherit]
        [Inspectable("BackgroundLayer_HTile", Category = "Inspector_Category_Properties", Order = 110)]
        public bool htiled
        {
            get
            {
                if (!inheritLayerSettings || inheritedBackgroundLayer == null) return GetValue(mHtiled);
                return inheritedBackgroundLayer.htiled;
            }
            set
            {
                if (inheritedBackgroundLayer != null) BreakInheritance(false);
                SetValueAndThrowChange(value, ref mHtiled);
            }
        }
        bool mHtiled;

        /// <summary>
        /// Should the sprite be vertically tiled.
        /// </summary>
        [DataMember]
        [CanInherit]
        [Inspectable("BackgroundLayer_VTile", Category = "Inspector_Category_Properties", SameLine = true, Order = 120)]
        public bool vtiled
        {
            get
            {
                if (!inheritLayerSettings || inheritedBackgroundLayer == null) return GetValue(mVtiled);
                return inheritedBackgroundLayer.vtiled;
            }
            set
            {
                if (inheritedBackgroundLayer != null) BreakInheritance(false);
                SetValueAndThrowChange(value, ref mVtiled);
            }
        }
        bool mVtiled;

        /// <summary>
        /// The speed of the background.
        /// </summary>
        [DataMember]
        [CanInherit]
        [Inspectable("RoomProperties_Speed", Category = "Inspector_Category_Properties", FieldName = "Inspector_Field_X", Order = 160)]
        public float hspeed
        {
            get
            {
                if (!inheritLayerSettings || inheritedBackgroundLayer == null) return GetValue(mHspeed);
                return inheritedBackgroundLayer.hspeed;
            }
            set
            {
                if (inheritedBackgroundLayer != null) BreakInheritance(false);
                SetValueAndThrowChange(value, ref mHspeed);
            }
        }
        float mHspeed;

        /// <summary>
        /// The speed of the background.
        /// </summary>
        [DataMember]
        [CanInherit]
        [Inspectable("RoomProperties_Speed", Category = "Inspector_Category_Properties", FieldName = "Inspector_Field_Y", Order = 170)]
        public float vspeed
        {
            get
            {
                if (!inheritLayerSettings || inheritedBackgroundLayer == null) return GetValue(mVspeed);
                return inheritedBackgroundLayer.vspeed;
            }
            set
            {
                if (inheritedBackgroundLayer != null) BreakInheritance(false);
                SetValueAndThrowChange(value, ref mVspeed);
            }
        }
        float mVspeed;

        /// <summary>
        /// If the background is stretched or not.
        /// </summary>
        [DataMember]
        [CanInherit]
        [Inspectable("BackgroundLayer_Stretch", Category = "Inspector_Category_Properties", Order = 130)]
        public bool stretch
        {
            get
            {
                if (!inheritLayerSettings || inheritedBackgroundLayer == null) return GetValue(mStretch);
                return inheritedBackgroundLayer.stretch;
            }
            set
            {
                if (inheritedBackgroundLayer != null) BreakInheritance(false);
                SetValueAndThrowChange(value, ref mStretch);
            }
        }
        bool mStretch;

        /// <summary>
        /// The fps of the animated sprite.
        /// </summary>
        [DataMember]
        [CanInherit]
        [Inspectable("GraphicProperties_AnimationSpeed", Category = "Inspector_Category_Properties", Order = 180)]
        public float animationFPS
        {
            get
            {
                if (!inheritLayerSettings || inheritedBackgroundLayer == null) return GetValue(mAnimationFPS);
                return inheritedBackgroundLayer.animationFPS;
            }
            set
            {
                if (inheritedBackgroundLayer != null) BreakInheritance(false);
                SetValueAndThrowChange(value, ref mAnimationFPS);
            }
        }
        /// <summary>
        /// The default rate is 15 until a sprite assignment copies that sprite's playback speed,
        /// which happens unless userdefinedAnimFPS is set.
        /// </summary>
        float mAnimationFPS = 15f;

        /// <summary>
        /// The animation fps speed type.
        /// </summary>
        [DataMember]
        [CanInherit]
        [Inspectable("Inspector_TimeUnits", Category = "Inspector_Category_Properties", Order = 190)]
        public eAnimSpeedType animationSpeedType
        {
            get
            {
                if (!inheritLayerSettings || inheritedBackgroundLayer == null) return GetValue(mAnimationSpeedType);
                return inheritedBackgroundLayer.animationSpeedType;
            }
            set
            {
                if (inheritedBackgroundLayer != null) BreakInheritance(false);
                SetValueAndThrowChange(value, ref mAnimationSpeedType);
            }
        }
        /// <summary>
        /// The time unit that goes with animationFPS. It is copied from the sprite's sequence
        /// together with the speed.
        /// </summary>
        eAnimSpeedType mAnimationSpeedType;

        /// <summary>
        /// User defined fps (if not the default).
        /// </summary>
        [DataMember]
        [CanInherit]
        [Inspectable("", CustomLayout = "Inspector_LockCheckbox", Category = "Inspector_Category_Properties", SameLine = true, Order = 185)]
        public bool userdefinedAnimFPS
        {
            get
            {
                if (!inheritLayerSettings || inheritedBackgroundLayer == null) return GetValue(mUserdefinedAnimFPS);
                return inheritedBackgroundLayer.userdefinedAnimFPS;
            }
            set
            {
                if (inheritedBackgroundLayer != null) BreakInheritance(false);
                // The flag is stored first, so that the rate refresh below runs with the lock
                // already updated.
                SetValueAndThrowChange(value, ref mUserdefinedAnimFPS);

                //Update the sprite's fps if unlocked.
                if (!value && spriteId != null && State == ResourceState.Active)
                {
                    // Clearing the lock re-copies the sprite's playback speed and speed type.
                    // Setting the lock keeps the current values, which are then left alone on
                    // later sprite changes.
                    var sprite = spriteId;
                    animationFPS = sprite.sequence.playbackSpeed;
                    animationSpeedType = sprite.sequence.playbackSpeedType;
                }
            }
        }
        bool mUserdefinedAnimFPS;

        #endregion
        #region Inheritance

        /// <summary>
        /// Returns the inherited backgroundLayer.
        /// </summary>
        private GMRBackgroundLayer inheritedBackgroundLayer { get { return inheritedLayer as GMRBackgroundLayer; } }
        #endregion
        #region Serialise / Deserialise

        /// <summary>
        /// The order here matters. The base step runs first, then inheritance links are rebuilt,
        /// and then this layer's reference patches are appended to the parent's list before bad
        /// references are removed. SetListener is called last with null as the old sprite, so only
        /// the loaded sprite gets listeners.
        /// </summary>
        public override void PostDeserialise(GMProject _project)
        {
            //Update depth etc. first.
            base.PostDeserialise(_project);

            //Fix inheritance.
            UpdateInheritance();

            //Add to a patch list.
            parent?.m_refPatchList.AddRange(m_refPatchList);

            //Clean up the ref list.
            RemoveBadReferences();

            //Set a listener in case the sprite object got modified.
            SetListener(null);
        }
        #endregion
    }
}
