/*
 * A room layer that draws one sprite as a background, with a tint, an offset, tiling, scrolling
 * speed, stretching and an animation speed. Every property reads from the inherited background
 * layer while inheritLayerSettings is on and that layer is a GMRBackgroundLayer, and from its own
 * field otherwise. Every setter calls BreakInheritance(false) when such a layer exists. Assigning
 * a sprite on an active layer resets the colour and, unless the speed is locked by the user,
 * copies the sprite's playback speed. Listeners on the sprite's frames and name turn sprite edits
 * into spriteId change notices for this layer.
 */
using SolbeTec.Inspector23LTS22;

namespace SolbeTec.ResourcesLTS22
{
    [System.Runtime.Serialization.DataContract]
    public class GMRBackgroundLayer : GMRLayer
    {
        /// <summary>
        /// This is the colour before any sprite is assigned; assigning a sprite on an active layer
        /// overwrites it with 0xffffffff.
        /// </summary>
        private uint mColour = 0xff181818;
        private GMSprite mSprite = null;
        private int mX = 0;
        private int mY = 0;
        private bool mHtiled = false;
        private bool mVtiled = false;
        private float mHspeed = 0f;
        private float mVspeed = 0f;
        private bool mStretch = false;
        /// <summary>
        /// Starts at 15 and is overwritten from the sprite's sequence whenever a sprite is assigned
        /// while the speed is not user-defined.
        /// </summary>
        private float mAnimationFPS = 15f;
        private eAnimSpeedType mAnimationSpeedType;
        /// <summary>
        /// False lets a sprite assignment, or clearing this flag, copy the speed and time units
        /// from the sprite's sequence.
        /// </summary>
        private bool mUserdefinedAnimFPS = false;

        private GMRBackgroundLayer inheritedBackgroundLayer
        {
            get
            {
                // The as cast yields null for any other layer type, so the getters fall back to
                // the local fields.
                return inheritedLayer as GMRBackgroundLayer;
            }
        }

        [System.Runtime.Serialization.DataMember]
        [CanInherit]
        [InspectableAssetRef(typeof(GMSprite), "Inspector_AssetRefFW", Sticky = true, Order = 2)]
        [Newtonsoft.Json.JsonConverter(typeof(ResourceLinkConverter))]
        public GMSprite spriteId
        {
            get
            {
                // Both conditions are needed: an inherited layer that is present but not
                // inheriting settings still leaves reads on the local fields.
                if (inheritLayerSettings && inheritedBackgroundLayer != null)
                    return inheritedBackgroundLayer.spriteId;
                else
                    return GetValue(mSprite);
            }
            set
            {
                // The break happens whenever an inherited background layer exists, even if
                // inheritLayerSettings is already off.
                if (inheritedBackgroundLayer != null)
                    BreakInheritance(false);
                // The old sprite is kept so that SetListener can move the listeners from it to the
                // new mSprite.
                var oldSprite = mSprite;
                UpdateResourceReference(value, ref mSprite);
                SetListener (oldSprite);
                // This goes through the colour setter, so it raises its own change notice; a null
                // sprite or a layer that is not Active keeps the stored colour.
                if (value != null && State == ResourceState.Active)
                    colour = 0xffffffff;
                // For example, a sprite whose sequence plays at 30 with its own time unit sets
                // animationFPS to 30 and copies that unit, each through its setter, unless
                // userdefinedAnimFPS is true.
                if (!userdefinedAnimFPS && value != null && State == ResourceState.Active)
                {
                    var spr = value;
                    animationFPS = spr.sequence.playbackSpeed;
                    animationSpeedType = spr.sequence.playbackSpeedType;
                }
            }
        }

        /// <summary>
        /// The same callback is registered for both the frames and name properties, with oldSprite
        /// giving the resource to move away from.
        /// </summary>
        private void SetListener(GMSprite oldSprite)
        {
            SetReferencedResourceListener(oldSprite, mSprite, SpriteChanged_frames, "frames");
            SetReferencedResourceListener(oldSprite, mSprite, SpriteChanged_frames, "name");
        }
        private void SpriteChanged_frames(object _sender, string _property)
        {
            // A rename of the sprite arrives here as name and is passed on as spriteId.name, with
            // false as the last argument.
            Throw_Change("spriteId." + _property, null, false);
        }

        [System.Runtime.Serialization.DataMember]
        [CanInherit]
        [Inspectable("RoomProperties_Colour", null, 60, CustomLayout = "Inspector_Colour", Order = 100, Category = "Inspector_Category_Properties")]
        public uint colour
        {
            get
            {
                if (inheritLayerSettings && inheritedBackgroundLayer != null)
                    return inheritedBackgroundLayer.colour;
                else
                    return GetValue(mColour);
            }
            set
            {
                if (inheritedBackgroundLayer != null)
                    BreakInheritance(false);
                SetValueAndThrowChange (value, ref mColour);
            }
        }

        [System.Runtime.Serialization.DataMember]
        [CanInherit]
        [Inspectable("Inspector_Offset", null, 69, FieldName = "Inspector_Field_X", Order = 140, Category = "Inspector_Category_Properties")]
        public int x
        {
            get
            {
                if (inheritLayerSettings && inheritedBackgroundLayer != null)
                    return inheritedBackgroundLayer.x;
                else
                    return GetValue(mX);
            }
            set
            {
                if (inheritedBackgroundLayer != null)
                    BreakInheritance(false);
                SetValueAndThrowChange (value, ref mX);
            }
        }

        [System.Runtime.Serialization.DataMember]
        [CanInherit]
        [Inspectable("Inspector_Offset", null, 78, FieldName = "Inspector_Field_Y", Order = 150, Category = "Inspector_Category_Properties")]
        public int y
        {
            get
            {
                if (inheritLayerSettings && inheritedBackgroundLayer != null)
                    return inheritedBackgroundLayer.y;
                else
                    return GetValue(mY);
            }
            set
            {
                if (inheritedBackgroundLayer != null)
                    BreakInheritance(false);
                SetValueAndThrowChange (value, ref mY);
            }
        }

        [System.Runtime.Serialization.DataMember]
        [CanInherit]
        [Inspectable("BackgroundLayer_HTile", null, 87, Order = 110, Category = "Inspector_Category_Properties")]
        public bool htiled
        {
            get
            {
                if (inheritLayerSettings && inheritedBackgroundLayer != null)
                    return inheritedBackgroundLayer.htiled;
                else
                    return GetValue(mHtiled);
            }
            set
            {
                if (inheritedBackgroundLayer != null)
                    BreakInheritance(false);
                SetValueAndThrowChange (value, ref mHtiled);
            }
        }

        [System.Runtime.Serialization.DataMember]
        [CanInherit]
        [Inspectable("BackgroundLayer_VTile", null, 96, SameLine = true, Order = 120, Category = "Inspector_Category_Properties")]
        public bool vtiled
        {
            get
            {
                if (inheritLayerSettings && inheritedBackgroundLayer != null)
                    return inheritedBackgroundLayer.vtiled;
                else
                    return GetValue(mVtiled);
            }
            set
            {
                if (inheritedBackgroundLayer != null)
                    BreakInheritance(false);
                SetValueAndThrowChange (value, ref mVtiled);
            }
        }


        [System.Runtime.Serialization.DataMember]
        [CanInherit]
        [Inspectable("RoomProperties_Speed", null, 105, FieldName = "Inspector_Field_X", Order = 160, Category = "Inspector_Category_Properties")]  // hspeed & vspeed
        public float hspeed
        {
            get
            {
                if (inheritLayerSettings && inheritedBackgroundLayer != null)
                    return inheritedBackgroundLayer.hspeed;
                else
                    return GetValue(mHspeed);
            }
            set
            {
                // Same rule as the other setters: an existing inherited layer is cut off before
                // the value is stored.
                if (inheritedBackgroundLayer != null)
                    BreakInheritance(false);
                SetValueAndThrowChange (value, ref mHspeed);
            }
        }

        [System.Runtime.Serialization.DataMember]
        [CanInherit]
        [Inspectable("RoomProperties_Speed", null, 114, FieldName = "Inspector_Field_Y", Order = 170, Category = "Inspector_Category_Properties")]
        public float vspeed
        {
            get
            {
                if (inheritLayerSettings && inheritedBackgroundLayer != null)
                    return inheritedBackgroundLayer.vspeed;
                else
                    return GetValue(mVspeed);
            }
            set
            {
                if (inheritedBackgroundLayer != null)
                    BreakInheritance(false);
                SetValueAndThrowChange (value, ref mVspeed);
            }
        }

        [System.Runtime.Serialization.DataMember]
        [CanInherit]
        [Inspectable("BackgroundLayer_Stretch", null, 123, Order = 130, Category = "Inspector_Category_Properties")]
        public bool stretch
        {
            get
            {
                if (inheritLayerSettings && inheritedBackgroundLayer != null)
                    return inheritedBackgroundLayer.stretch;
                else
                    return GetValue(mStretch);
            }
            set
            {
                if (inheritedBackgroundLayer != null)
                    BreakInheritance(false);
                SetValueAndThrowChange (value, ref mStretch);
            }
        }

        [System.Runtime.Serialization.DataMember]
        [CanInherit]
        [Inspectable("GraphicProperties_AnimationSpeed", null, 132, Order = 180, Category = "Inspector_Category_Properties")]
        public float animationFPS
        {
            get
            {
                if (inheritLayerSettings && inheritedBackgroundLayer != null)
                    return inheritedBackgroundLayer.animationFPS;
                else
                    return GetValue(mAnimationFPS);
            }
            set
            {
                if (inheritedBackgroundLayer != null)
                    BreakInheritance(false);
                SetValueAndThrowChange(value, ref mAnimationFPS);
            }
        }

        [System.Runtime.Serialization.DataMember]
        [CanInherit]
        [Inspectable("Inspector_TimeUnits", null, 141, Order = 190, Category = "Inspector_Category_Properties")]
        public eAnimSpeedType animationSpeedType
        {
            get
            {
                if (inheritLayerSettings && inheritedBackgroundLayer != null)
                    return inheritedBackgroundLayer.animationSpeedType;
                else
                    return GetValue(mAnimationSpeedType);
            }
            set
            {
                if (inheritedBackgroundLayer != null)
                    BreakInheritance(false);
                SetValueAndThrowChange(value, ref mAnimationSpeedType);
            }
        }

        [System.Runtime.Serialization.DataMember]
        [CanInherit]
        [Inspectable("", null, 150, CustomLayout = "Inspector_LockCheckbox", SameLine = true, Order = 185, Category = "Inspector_Category_Properties")]
        public bool userdefinedAnimFPS
        {
            get
            {
                if (inheritLayerSettings && inheritedBackgroundLayer != null)
                    return inheritedBackgroundLayer.userdefinedAnimFPS;
                else
                    return GetValue(mUserdefinedAnimFPS);
            }
            set
            {
                if (inheritedBackgroundLayer != null)
                    BreakInheritance(false);
                // The flag is stored before the revert below, and the revert only runs when the
                // layer is Active and a sprite is set.
                SetValueAndThrowChange(value, ref mUserdefinedAnimFPS);
                //If the check has been removed, revert to the sprite's speed
                if (value == false && spriteId != null && State == ResourceState.Active)
                {   
                    var spr = spriteId;
                    // Both values are written through their setters, so each raises a change
                    // notice just as a manual edit would.
                    animationFPS = spr.sequence.playbackSpeed;
                    animationSpeedType = spr.sequence.playbackSpeedType;
                }
            }
        }

        public override void PostDeserialise(GMProject _project)
        {
            // Steps run in this order: base loading, inheritance update, patch handoff to the
            // parent, removal of bad references, then listener setup.
            base.PostDeserialise(_project);
            UpdateInheritance();
            // The patch list is passed up only when a parent exists.
            parent?.m_refPatchList.AddRange(m_refPatchList);
            RemoveBadReferences();
            // With null as the old sprite there is nothing to detach, so the listeners are only
            // attached to the loaded sprite.
            SetListener(null);
        }
    }
}
