/*
 * A room layer item that places one sprite with scale, flip, rotation, colour, frame position and
 * animation speed. Each inheritable property has two read paths. When inheritItemSettings is on
 * and the inherited item is a GMRSpriteGraphic, the value comes from that item; otherwise it comes
 * from this item's own field through GetValue. Every setter breaks inheritance first whenever such
 * an item exists. Flip has no field of its own: it is the sign of the matching scale, so a change
 * to either one raises change events for the other. A listener on the referenced sprite turns its
 * origin and name changes into changes on this item.
 */
namespace SolbeTec.ResourcesJUN23;

using System;
using System.Runtime.Serialization;
using GMSCLibrary23;
using SolbeTec.Inspector23;
using Newtonsoft.Json;

[DataContract]
public class GMRSpriteGraphic : GMRItem
{
    private GMSprite mSprite = null;
    /// <summary>
    /// A scale of 1 counts as unflipped, because flip is read from the sign of the scale.
    /// </summary>
    private float mScaleX = 1, mScaleY = 1;
    private float mAnimationSpeed = 1;
    private float mHeadPosition;
    private uint mColour = 0xFFFFFFFF;
    private float mRotation;

    /// <summary>
    /// This is null when there is no inherited item or that item is not a sprite graphic, and then
    /// every getter falls back to its own field.
    /// </summary>
    private GMRSpriteGraphic inheritedSprite => inheritedItem as GMRSpriteGraphic;

    /// <summary>Reference to a GMSprite in the project.</summary>
    [DataMember]
    [CanInherit]
    [InspectableAssetRef(typeof(GMSprite), "Inspector_AssetRefFW", Sticky = true, HasDefault = false, Order = 10)]
    [JsonConverter(typeof(ResourceLinkConverter))]
    [GMSCSymbolicLink(typeof(FastSerialisation.ResourceSymbolicLink))]
    public GMSprite spriteId
    {
        get
        {
            // The inherited branch reads the parent's property, so the value is chained further up
            // through the parent's own inheritance.
            if (!inheritItemSettings || (inheritedSprite == null))
                return GetValue<GMSprite>(mSprite, nameof(spriteId));
            else
                return inheritedSprite.spriteId;
        }
        set
        {
            // Any write breaks inheritance when an inherited sprite item exists, even if the value
            // being written is the same.
            if (inheritedSprite != null) BreakInheritance();
            DeleteOnNullId(value);
           
            // The old sprite is kept so that SetReferencedResourceListener can move the
            // SpriteChanged listener from the previous sprite to the new one.
            var prev = mSprite;
            
            UpdateResourceReference<GMSprite>(value, ref mSprite, nameof(spriteId));
            
            SetReferencedResourceListener(prev, mSprite, SpriteChanged);
        }
    }

    /// <summary>
    /// Only three sprite properties are passed on, each prefixed with the property name. For
    /// example, renaming the sprite raises "spriteId.name" on this item, and any other sprite
    /// change is dropped here.
    /// </summary>
    private void SpriteChanged(object _sender, string _property)
    {
        // account for any changes in these properties through the reference
        if (_property == "xorigin" || _property == "yorigin" || _property == "name")
            Throw_Change($"{nameof(spriteId)}.{_property}", null, false);
    }

    [DataMember]
    [CanInherit]
    [Inspectable(nameof(GMStrings.GraphicProperties_FrameIndex), Category = nameof(GMStrings.Inspector_Category_Properties), Order = 200)]
    public float headPosition
    {
        get
        {
            if (!inheritItemSettings || (inheritedSprite == null))
                return GetValue<float>(mHeadPosition, nameof(headPosition));
            else
                return inheritedSprite.headPosition;
        }
        set
        {
            if (inheritedSprite != null)
                BreakInheritance();
            SetValueAndThrowChange(value, ref mHeadPosition, nameof(headPosition));
        }
    }

    [DataMember]
    [CanInherit]
    [Inspectable(nameof(GMStrings.InstanceProperties_Rotation), Category = nameof(GMStrings.Inspector_Category_Properties),
        CustomLayout = "Inspector_RotationGadget", Order = 140)]
    public float rotation
    {
        get
        {
            if (!inheritItemSettings || (inheritedSprite == null))
                return GetValue<float>(mRotation, nameof(rotation));
            else
                return inheritedSprite.rotation;
        }
        set
        {
            if (inheritedSprite != null)
                BreakInheritance();
            SetValueAndThrowChange(value, ref mRotation, nameof(rotation));
        }
    }

    public bool flipX 
    {
        get
        {
            // Flip is derived from the scale sign. A zero scale has sign 0, so it reads as not
            // flipped.
            if (inheritItemSettings && (inheritedSprite != null))
                return inheritedSprite.flipX;
            else
                return Math.Sign(this.scaleX) < 0;
        }
        set
        {
            if (inheritedSprite != null)
                BreakInheritance();
            // The requested sign is compared with the current one. For example, with scaleX 2 and
            // flipX set to true, -1 differs from 1, so scaleX becomes -2. Setting false on a
            // positive scale changes nothing.
            if ((value ? -1 : 1) != Math.Sign(this.scaleX))
            {
                // The write goes through the scaleX setter, which raises its own flipX change once
                // the sign differs. Another flipX change then follows on the next line.
                this.scaleX = -this.scaleX;
                Throw_Change(nameof(flipX), null, true);
            }
        }
    }

    public bool flipY 
    {
        get
        {
            if (inheritItemSettings && (inheritedSprite != null))
                return inheritedSprite.flipY;
            else
                return Math.Sign(this.scaleY) < 0;
        }
        set
        {
            if (inheritedSprite != null)
                BreakInheritance();
            if ((value ? -1 : 1) != Math.Sign(this.scaleY))
            {
                this.scaleY = -this.scaleY;
                Throw_Change(nameof(flipY), null, true);
            }
        }
    }

    [DataMember]
    [CanInherit]
    [InspectableRange(LocalisedName = nameof(GMStrings.CanvasItem_Scale), FieldName = nameof(GMStrings.Inspector_Field_X), Category = nameof(GMStrings.Inspector_Category_Properties), MinRange = -99999F, MaxRange = 99999F, Order = 120)]
    public float scaleX
    {
        get
        {
            if (!inheritItemSettings || (inheritedSprite == null))
                return GetValue<float>(mScaleX, nameof(scaleX));
            else
                return inheritedSprite.scaleX;
        }
        set
        {
            if (inheritedSprite != null)
                BreakInheritance();
            var prev = mScaleX;
            // flipX is raised only when SetValueAndThrowChange returns true and the sign moved.
            // Going from 1 to -1 or from 1 to 0 raises it; going from 1 to 3 does not.
            if (SetValueAndThrowChange(value, ref mScaleX, nameof(scaleX)) && Math.Sign(prev) != Math.Sign(mScaleX))
                Throw_Change(nameof(flipX), null, true);
        }
    }

    [DataMember]
    [CanInherit]
    [InspectableRange(LocalisedName = nameof(GMStrings.CanvasItem_Scale), FieldName = nameof(GMStrings.Inspector_Field_Y), Category = nameof(GMStrings.Inspector_Category_Properties), MinRange = -99999F, MaxRange = 99999F, Order = 130)]
    public float scaleY
    {
        get
        {
            if (!inheritItemSettings || (inheritedSprite == null))
                return GetValue<float>(mScaleY, nameof(scaleY));
            else
                return inheritedSprite.scaleY;
        }
        set
        {
            if (inheritedSprite != null)
                BreakInheritance();
            var prev = mScaleY;
            if (SetValueAndThrowChange(value, ref mScaleY, nameof(scaleY)) && Math.Sign(prev) != Math.Sign(mScaleY))
                Throw_Change(nameof(flipY), null, true);
        }
    }

    [DataMember]
    [CanInherit]
    [InspectableRange(LocalisedName = nameof(GMStrings.GraphicProperties_AnimationSpeed), Category = nameof(GMStrings.Inspector_Category_Properties), MinRange = -99F, MaxRange = 99F, StepIncrement = 0.1F, Order = 210)]
    public float animationSpeed
    {
        get
        {
            // The condition is inverted compared with the other getters, but it picks the same
            // source.
            if (inheritItemSettings && (inheritedSprite != null))
                return inheritedSprite.animationSpeed;
            else
                return GetValue<float>(mAnimationSpeed, nameof(animationSpeed));
        }
        set
        {
            if (inheritedSprite != null)
                BreakInheritance();
            SetValueAndThrowChange(value, ref mAnimationSpeed, nameof(animationSpeed));
        }
    }

    [DataMember]
    [CanInherit]
    [Inspectable(nameof(GMStrings.RoomProperties_Colour), Category = nameof(GMStrings.Inspector_Category_Properties),
        CustomLayout = "Inspector_Colour", Order = 150)]
    public uint colour
    {
        get
        {
            if (!inheritItemSettings || (inheritedSprite == null))
                return GetValue<uint>(mColour, nameof(colour));
            else
                return inheritedSprite.colour;
        }
        set
        {
            if (inheritedSprite != null)
                BreakInheritance();
            SetValueAndThrowChange(value, ref mColour, nameof(colour));
        }
    }

    public override void UpdateInheritance()
    {
        // Only active items rebuild their inheritance links.
        if (ResourceState.Active != State)
            return;
        base.UpdateInheritance();
        // When no link is set yet, the first asset with the same name on the owner's inherited
        // asset layer becomes the inherited item.
        if (inheritedItemId == null)
            inheritedItemId = (OwnerLayer?.inheritedLayer as GMRAssetLayer)?.assets.Find(x => x.name == name);
        // This only ever switches inheritItemSettings on, and only when an inherited item was
        // found and the owning layer inherits its settings.
        if (this.inheritedItem != null && OwnerLayer?.inheritLayerSettings == true)
            inheritItemSettings = true;
    }

    public override void PostDeserialise(GMProject _project)
    {
        base.PostDeserialise(_project);
        
        // for setting event listening on sprite references ...
        SetReferencedResourceListener(null, mSprite, SpriteChanged);

        // This item's pending reference patches are appended to the parent's list; without a
        // parent they are not passed on.
        parent?.m_refPatchList.AddRange(m_refPatchList);
    }

    public override void PostImport(GMProject _project)
    {
        base.PostImport(_project);
        
        // The getter is checked, so an item that still inherits is judged by the inherited item's
        // sprite.
        DeleteOnNullId(spriteId);
    }
}
