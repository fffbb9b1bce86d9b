/*
 * A room background layer that draws one sprite with colour, offset, tiling, scroll speed, stretch
 * and animation settings. Each setting reads from the inherited background layer while
 * inheritLayerSettings is on. Any write breaks inheritance first whenever such an inherited layer
 * exists. Choosing a sprite on an active layer resets the colour. Unless the animation speed is
 * locked by the user, it also copies the sprite's playback speed and speed type. The layer listens
 * to its current sprite's frames and name, so changes there are re-raised as changes of this
 * layer.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;
using GMSCLibrary23;
using Newtonsoft.Json;
using SolbeTec.Inspector23;
using SolbeTec.ResourcesAUG23.FastSerialisation;

namespace SolbeTec.ResourcesAUG23;

[DataContract]
public class GMRBackgroundLayer : GMRLayer
{
    private GMSprite mSprite;

    /// <summary>
    /// Default background colour used until a sprite is assigned on an active layer.
    /// </summary>
    private uint mColour = 4279769112u;

    private int mX;

    private int mY;

    private bool mHtiled;

    private bool mVtiled;

    private float mHspeed;

    private float mVspeed;

    private bool mStretch;

    /// <summary>
    /// Default animation speed of 15, used until a sprite's playback speed is copied in.
    /// </summary>
    private float mAnimationFPS = 15f;

    private eAnimSpeedType mAnimationSpeedType;

    private bool mUserdefinedAnimFPS;

    /// <summary>
    /// Is null when there is no inherited layer or when the inherited layer is not a background
    /// layer. In both cases every getter falls back to the local fields.
    /// </summary>
    private GMRBackgroundLayer inheritedBackgroundLayer => inheritedLayer as GMRBackgroundLayer;

    [DataMember]
    [CanInherit]
    [InspectableAssetRef(typeof(GMSprite), "Inspector_AssetRefFW", Sticky = true, Order = 2)]
    [JsonConverter(typeof(ResourceLinkConverter))]
    [GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
    public GMSprite spriteId
    {
        get
        {
            // Every getter in this class follows this pattern: the inherited value is returned
            // only when both the flag is set and an inherited background layer exists.
            if (inheritLayerSettings && inheritedBackgroundLayer != null)
            {
                return inheritedBackgroundLayer.spriteId;
            }
            return GetValue(mSprite);
        }
        set
        {
            // Every setter here breaks inheritance whenever an inherited background layer exists,
            // even if inheritLayerSettings is already off, so the value is stored locally.
            if (inheritedBackgroundLayer != null)
            {
                BreakInheritance(false);
            }
            // The old sprite is kept so SetListener can detach the change listeners from it after
            // the reference moves to the new sprite.
            GMSprite oldSprite = mSprite;
            UpdateResourceReference(value, ref mSprite);
            SetListener(oldSprite);
            if (value != null && base.State == ResourceState.Active)
            {
                // Assigned through the colour setter, so it raises its own change. On a non-active
                // layer, for example during loading, the stored colour is left alone.
                colour = uint.MaxValue;
            }
            // Speed settings are copied from the sprite only while the user has not locked them.
            // For example, picking a sprite whose sequence plays at 30 sets animationFPS from 15
            // to 30.
            if (!userdefinedAnimFPS && value != null && base.State == ResourceState.Active)
            {
                GMSprite gMSprite = value;
                animationFPS = gMSprite.sequence.playbackSpeed;
                animationSpeedType = gMSprite.sequence.playbackSpeedType;
            }
        }
    }

    private void SetListener(GMSprite oldSprite)
    {
        // Both the "frames" and "name" listeners go to the same handler, which re-raises the
        // sprite property under this layer.
        SetReferencedResourceListener(oldSprite, mSprite, SpriteChanged_frames, "frames");
        SetReferencedResourceListener(oldSprite, mSprite, SpriteChanged_frames, "name");
    }

    private void SpriteChanged_frames(object _sender, string _property)
    {
        // Raised as "spriteId.frames" or "spriteId.name" with _setDirty false, so edits to the
        // sprite are reported without marking this layer as changed.
        Throw_Change("spriteId." + _property, null, false);
    }

    [DataMember]
    [CanInherit]
    [Inspectable("RoomProperties_Colour", null, 61, Order = 100, Category = "Inspector_Category_Properties", CustomLayout = "Inspector_Colour")]
    public uint colour
    {
        get
        {
            if (inheritLayerSettings && inheritedBackgroundLayer != null)
            {
                return inheritedBackgroundLayer.colour;
            }
            return GetValue(mColour);
        }
        set
        {
            if (inheritedBackgroundLayer != null)
            {
                BreakInheritance(false);
            }
            SetValueAndThrowChange(value, ref mColour);
        }
    }

    /// <summary>
    /// X and y share the "Inspector_Offset" label and are shown as separate X and Y fields.
    /// </summary>
    [DataMember]
    [CanInherit]
    [Inspectable("Inspector_Offset", null, 70, Order = 140, FieldName = "Inspector_Field_X", Category = "Inspector_Category_Properties")]
    public int x
    {
        get
        {
            if (inheritLayerSettings && inheritedBackgroundLayer != null)
            {
                return inheritedBackgroundLayer.x;
            }
            return GetValue(mX);
        }
        set
        {
            if (inheritedBackgroundLayer != null)
            {
                BreakInheritance(false);
            }
            SetValueAndThrowChange(value, ref mX);
        }
    }

    [DataMember]
    [CanInherit]
    [Inspectable("Inspector_Offset", null, 79, Order = 150, FieldName = "Inspector_Field_Y", Category = "Inspector_Category_Properties")]
    public int y
    {
        get
        {
            if (inheritLayerSettings && inheritedBackgroundLayer != null)
            {
                return inheritedBackgroundLayer.y;
            }
            return GetValue(mY);
        }
        set
        {
            if (inheritedBackgroundLayer != null)
            {
                BreakInheritance(false);
            }
            SetValueAndThrowChange(value, ref mY);
        }
    }

    [DataMember]
    [CanInherit]
    [Inspectable("BackgroundLayer_HTile", null, 88, Order = 110, Category = "Inspector_Category_Properties")]
    public bool htiled
    {
        get
        {
            if (inheritLayerSettings && inheritedBackgroundLayer != null)
            {
                return inheritedBackgroundLayer.htiled;
            }
            return GetValue(mHtiled);
        }
        set
        {
            if (inheritedBackgroundLayer != null)
            {
                BreakInheritance(false);
            }
            SetValueAndThrowChange(value, ref mHtiled);
        }
    }

    [DataMember]
    [CanInherit]
    [Inspectable("BackgroundLayer_VTile", null, 97, Order = 120, SameLine = true, Category = "Inspector_Category_Properties")]
    public bool vtiled
    {
        get
        {
            if (inheritLayerSettings && inheritedBackgroundLayer != null)
            {
                return inheritedBackgroundLayer.vtiled;
            }
            return GetValue(mVtiled);
        }
        set
        {
            if (inheritedBackgroundLayer != null)
            {
                BreakInheritance(false);
            }
            SetValueAndThrowChange(value, ref mVtiled);
        }
    }

    [DataMember]
    [CanInherit]
    [Inspectable("RoomProperties_Speed", null, 106, Order = 160, FieldName = "Inspector_Field_X", Category = "Inspector_Category_Properties")]
    public float hspeed
    {
        get
        {
            if (inheritLayerSettings && inheritedBackgroundLayer != null)
            {
                return inheritedBackgroundLayer.hspeed;
            }
            return GetValue(mHspeed);
        }
        set
        {
            if (inheritedBackgroundLayer != null)
            {
                BreakInheritance(false);
            }
            SetValueAndThrowChange(value, ref mHspeed);
        }
    }

    [DataMember]
    [CanInherit]
    [Inspectable("RoomProperties_Speed", null, 115, Order = 170, FieldName = "Inspector_Field_Y", Category = "Inspector_Category_Properties")]
    public float vspeed
    {
        get
        {
            if (inheritLayerSettings && inheritedBackgroundLayer != null)
            {
                return inheritedBackgroundLayer.vspeed;
            }
            return GetValue(mVspeed);
        }
        set
        {
            if (inheritedBackgroundLayer != null)
            {
                BreakInheritance(false);
            }
            SetValueAndThrowChange(value, ref mVspeed);
        }
    }

    [DataMember]
    [CanInherit]
    [Inspectable("BackgroundLayer_Stretch", null, 124, Order = 130, Category = "Inspector_Category_Properties")]
    public bool stretch
    {
        get
        {
            if (inheritLayerSettings && inheritedBackgroundLayer != null)
            {
                return inheritedBackgroundLayer.stretch;
            }
            return GetValue(mStretch);
        }
        set
        {
            if (inheritedBackgroundLayer != null)
            {
                BreakInheritance(false);
            }
            SetValueAndThrowChange(value, ref mStretch);
        }
    }

    [DataMember]
    [CanInherit]
    [Inspectable("GraphicProperties_AnimationSpeed", null, 133, Order = 180, Category = "Inspector_Category_Properties")]
    public float animationFPS
    {
        get
        {
            if (inheritLayerSettings && inheritedBackgroundLayer != null)
            {
                return inheritedBackgroundLayer.animationFPS;
            }
            return GetValue(mAnimationFPS);
        }
        set
        {
            if (inheritedBackgroundLayer != null)
            {
                BreakInheritance(false);
            }
            SetValueAndThrowChange(value, ref mAnimationFPS);
        }
    }

    [DataMember]
    [CanInherit]
    [Inspectable("Inspector_TimeUnits", null, 142, Order = 190, Category = "Inspector_Category_Properties")]
    public eAnimSpeedType animationSpeedType
    {
        get
        {
            if (inheritLayerSettings && inheritedBackgroundLayer != null)
            {
                return inheritedBackgroundLayer.animationSpeedType;
            }
            return GetValue(mAnimationSpeedType);
        }
        set
        {
            if (inheritedBackgroundLayer != null)
            {
                BreakInheritance(false);
            }
            SetValueAndThrowChange(value, ref mAnimationSpeedType);
        }
    }

    [DataMember]
    [CanInherit]
    [Inspectable("", null, 151, Order = 185, SameLine = true, CustomLayout = "Inspector_LockCheckbox", Category = "Inspector_Category_Properties")]
    public bool userdefinedAnimFPS
    {
        get
        {
            if (inheritLayerSettings && inheritedBackgroundLayer != null)
            {
                return inheritedBackgroundLayer.userdefinedAnimFPS;
            }
            return GetValue(mUserdefinedAnimFPS);
        }
        set
        {
            if (inheritedBackgroundLayer != null)
            {
                BreakInheritance(false);
            }
            SetValueAndThrowChange(value, ref mUserdefinedAnimFPS);
            // Clearing the lock re-syncs speed and speed type from the sprite. This sprite is read
            // through spriteId, so it is the inherited layer's sprite while inheritance is on.
            // Setting the lock leaves the current values as they are.
            if (!value && spriteId != null && base.State == ResourceState.Active)
            {
                animationFPS = spriteId.sequence.playbackSpeed;
                animationSpeedType = spriteId.sequence.playbackSpeedType;
            }
        }
    }

    public override void PostDeserialise(GMProject _project)
    {
        // Inheritance is updated after the base load and before references are patched and
        // cleaned. Listeners are attached last with no old sprite to detach, so the loaded sprite
        // is watched from the start.
        base.PostDeserialise(_project);
        UpdateInheritance();
        parent?.m_refPatchList.AddRange(m_refPatchList);
        RemoveBadReferences();
        SetListener(null);
    }
}
