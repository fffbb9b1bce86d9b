/*
 * Defines three room elements: a particle system item, a path layer and a sequence graphic item.
 * Each can take its settings from a matching item or layer in an inherited room. Inheritable
 * getters return the parent's getter while inheritance is on and a parent of the same type exists,
 * and every setter breaks inheritance first through the base class. Asset references keep a change
 * listener on the referenced resource, which is moved in the setter and attached again after
 * loading. After deserialising, each element adds its reference patch list to its parent's.
 */
namespace SolbeTec.ResourcesAUG23;

using System.Xml.Serialization;
using System;
using System.Collections.Generic;
using SolbeTec.Inspector23;
using SolbeTec;
using SolbeTec.Lib;
using SolbeTec.Utils;
using SolbeTec.ResourcesAUG23.FastSerialisation;
using GMSCLibrary23;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using System.Runtime.Serialization;
    
/// <summary>
/// Places a particle system asset in an asset layer with rotation, colour and scale. flipX and
/// flipY are derived from the sign of the scales rather than stored.
/// </summary>
[DataContract]
[InspectableClass]
public class GMRParticleSystem : GMRItem
{
    // synthesised properties
    [DataMember]
    [CanInherit]
    [InspectableAssetRef(typeof(GMParticleSystem), "Inspector_AssetRefFW", Sticky = true, HasDefault=false, Order=10)]
    [JsonConverter(typeof(ResourceLinkConverter))]
    [GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
    public GMParticleSystem particleSystemId
    {
        get
        {
            // When inheriting, the parent's getter is read rather than its raw field. So
            // a parent that is itself inheriting is followed further up the chain.
            return this.GetValue(inheritItemSettings && inheritedPS != null ?
                inheritedPS.particleSystemId : mParticleSystem);
        }
        set
        {
            if (inheritedPS != null) BreakInheritance();
            DeleteOnNullId(value);
            // The previous reference is kept so SetReferencedResourceListener can move PSChanged
            // from the old asset to the new one.
            var old = mParticleSystem;
            this.UpdateResourceReference(value, ref mParticleSystem);
            SetReferencedResourceListener(old, mParticleSystem, PSChanged);
        }
    }

    /// <summary>
    /// Re-raises a change of the referenced particle system under a dotted name, for example "name"
    /// becomes "particleSystemId.name", with _setDirty false.
    /// </summary>
    private void PSChanged(object _sender, string _property)
    {
        Throw_Change("particleSystemId." + _property, _setDirty: false);
    }

    [DataMember]
    [CanInherit]
    [Inspectable("InstanceProperties_Rotation", CustomLayout = "Inspector_RotationGadget", Category = "Inspector_Category_Properties", Order = 140)]
    public float rotation
    {
        get { return inheritItemSettings && inheritedPS != null ? 
            inheritedPS.rotation : this.GetValue(mRotation); }
        set
        {
            if (inheritedPS != null) BreakInheritance();
            this.SetValueAndThrowChange(value, ref mRotation);
        }
    }

    [DataMember]
    [CanInherit]
    [Inspectable("RoomProperties_Colour", CustomLayout = "Inspector_Colour", Category = "Inspector_Category_Properties", Order = 150)]
    public uint colour
    {
        get { return inheritItemSettings && inheritedPS != null ? 
            inheritedPS.colour : this.GetValue(mColour); }
        set
        {
            if (inheritedPS != null) BreakInheritance();
            this.SetValueAndThrowChange(value, ref mColour);
        }
    }

    [DataMember]
    [CanInherit]
    [InspectableRange(LocalisedName = "CanvasItem_Scale", FieldName = "Inspector_Field_X", 
        Category = "Inspector_Category_Properties", StepIncrement = 0.1f, MinRange = -99999.0f, MaxRange = 99999.0f, Order = 120)]
    public float scaleX
    {
        get { return inheritItemSettings && inheritedPS != null ? 
            inheritedPS.scaleX : this.GetValue(mScaleX); }
        set
        {
            if (inheritedPS != null) BreakInheritance();
            var oldValue = mScaleX;
            // flipX is read from the sign of scaleX, so it is also reported when the set returns
            // true and the sign differs. Example: 1 to -2 gives signs 1 and -1, so flipX is
            // raised; 1 to 3 is not; 0 to 1 also counts, since Math.Sign(0) is 0.
            if (this.SetValueAndThrowChange(value, ref mScaleX) && Math.Sign(oldValue) != Math.Sign(mScaleX)) Throw_Change("flipX");
        }
    }

    [DataMember]
    [CanInherit]
    [InspectableRange(LocalisedName = "CanvasItem_Scale", FieldName = "Inspector_Field_Y",
        Category = "Inspector_Category_Properties", StepIncrement = 0.1f, MinRange = -99999.0f, MaxRange = 99999.0f, Order = 130)]
    public float scaleY
    {
        get { return inheritItemSettings && inheritedPS != null ? 
            inheritedPS.scaleY : this.GetValue(mScaleY); }
        set
        {
            if (inheritedPS != null) BreakInheritance();
            var oldValue = mScaleY;
            if (this.SetValueAndThrowChange(value, ref mScaleY) && Math.Sign(oldValue) != Math.Sign(mScaleY)) Throw_Change("flipY");
        }
    }

    /// <summary>
    /// When not inheriting, true means the scaleX property, which itself resolves inheritance, is
    /// below zero.
    /// </summary>
    public bool flipX
    {
        get { return (inheritItemSettings && inheritedPS != null ?
            inheritedPS.flipX : Math.Sign(scaleX) < 0); }
        set
        {
            if (inheritedPS != null) BreakInheritance();
            // Example: scaleX 2 and flipX set true gives target -1 against current 1, so scaleX
            // becomes -2. Setting true again finds them equal and changes nothing.
            int target = value ? -1 : 1;
            int current = Math.Sign(scaleX);
            if (target != current)
            {
                scaleX = -scaleX;
                Throw_Change("flipX");
            }
        }
    }

    /// <summary>
    /// Mirrors flipX for the vertical scale.
    /// </summary>
    public bool flipY
    {
        get { return (inheritItemSettings && inheritedPS != null ?
            inheritedPS.flipY : Math.Sign(scaleY) < 0); }
        set
        {
            if (inheritedPS != null) BreakInheritance();
            int target = value ? -1 : 1;
            int current = Math.Sign(scaleY);
            if (target != current)
            {
                scaleY = -scaleY;
                Throw_Change("flipY");
            }
        }
    }

    // methods
    GMRParticleSystem inheritedPS
    {
        get { return inheritedItem as GMRParticleSystem; }
    }
    /// <summary>
    /// Does nothing until the item is Active. If no parent item is set yet, it searches the owning
    /// layer's inherited layer, when that is an asset layer, for the first asset with the same
    /// name. List.Find gives null when none matches, which leaves the item unlinked. Once linked,
    /// an owning layer that inherits its settings switches item inheritance on; this method never
    /// switches it off.
    /// </summary>
    public override void UpdateInheritance()
    {
        if (State != ResourceState.Active) return;
        base.UpdateInheritance();

        if (inheritedItemId == null)
        {
            inheritedItemId = (OwnerLayer?.inheritedLayer as GMRAssetLayer)?.
                assets.Find(x => x.name == name);
        }

        // if inheriting, inherit item settings too
        if (inheritedItem != null) { if (OwnerLayer?.inheritLayerSettings == true) inheritItemSettings = true; }
    }

    // post import
    public override void PostDeserialise(GMProject _project)
    {
        // Runs the base step first, then attaches PSChanged to the current particle system with no
        // old one to detach. It then appends this item's reference patches to the parent's list.
        base.PostDeserialise(_project);

        // We need to maintain the event after the ID has changed.
        SetReferencedResourceListener(null, mParticleSystem, PSChanged);
        parent?.m_refPatchList.AddRange(m_refPatchList);
    }

    public override void PostImport(GMProject _project)
    {
        base.PostImport(_project);
        // After import, the resolved reference goes through DeleteOnNullId, as each new value does
        // in the setter.
        DeleteOnNullId(particleSystemId);
    }    

    // property fields
    private GMParticleSystem mParticleSystem;
    private float mRotation;
    private uint mColour = 0xFFFFFFFF;
    private float mScaleX = 1.0f;
    private float mScaleY = 1.0f;
}

/// <summary>
/// A layer that shows one path asset in a colour. Both values can come from the inherited room's
/// layer when that layer is also a path layer. These setters pass false to BreakInheritance, unlike
/// the item setters.
/// </summary>
[DataContract]
public class GMRPathLayer : GMRLayer
{
    // synthesised properties
    [DataMember]
    [CanInherit]
    [InspectableAssetRef(typeof(GMPath), "Inspector_AssetRefFW", Sticky = true, Order = 2)]
    [JsonConverter(typeof(ResourceLinkConverter))]
    [GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
    public GMPath pathId
    {
        get
        {
            return inheritLayerSettings && inheritedPathLayer != null ?
                inheritedPathLayer.pathId : this.GetValue(mPathRes);
        }
        set
        {
            if (inheritedPathLayer != null) BreakInheritance(false);
            this.UpdateResourceReference(value, ref mPathRes);
        }
    }
    [DataMember]
    [CanInherit]
    [Inspectable("RoomProperties_Colour", CustomLayout = "Inspector_Colour", Category = "Inspector_Category_Properties", Order = 100)]
    public uint colour
    {
        get { return inheritLayerSettings && inheritedPathLayer != null ?
            inheritedPathLayer.colour : this.GetValue(mColour); }
        set
        {
            if (inheritedPathLayer != null) BreakInheritance(false);
            this.SetValueAndThrowChange(value, ref mColour);
        }
    }

    // methods
    GMRPathLayer inheritedPathLayer
    {
        // Null when the inherited layer is not a path layer, so the getters fall back to the local
        // fields.
        get { return inheritedLayer as GMRPathLayer; }
    }

    /// <summary>
    /// Inheritance is resolved right after loading, before the reference patches are merged and
    /// RemoveBadReferences runs.
    /// </summary>
    public override void PostDeserialise(GMProject _project)
    {
        base.PostDeserialise(_project);
        UpdateInheritance();
        parent?.m_refPatchList.AddRange(m_refPatchList);
        RemoveBadReferences();
    }

    // property fields
    private GMPath mPathRes;
    private uint mColour = 0xFF0000FF;
}

/// <summary>
/// Places a sequence asset in an asset layer with a playback head, transform, speed and colour. All
/// of these can be inherited from a same-named sequence item in the inherited layer.
/// </summary>
[DataContract]
public class GMRSequenceGraphic : GMRItem
{
    // synthesised properties
    [DataMember]
    [CanInherit]
    [InspectableAssetRef(typeof(GMSequence), "Inspector_AssetRefFW", Sticky = true, HasDefault = false, Order=10)]
    [JsonConverter(typeof(ResourceLinkConverter))]
    [GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
    public GMSequence sequenceId
    {
        get
        {
            return inheritItemSettings && inheritedSequence != null ?
                inheritedSequence.sequenceId : this.GetValue(mSequence);
        }
        set
        {
            // The old reference is taken before BreakInheritance, and SetListener uses it to move
            // the listener from that sequence to the new one.
            var old = mSequence;
            if (inheritedSequence != null) BreakInheritance();
            DeleteOnNullId(value);
            this.UpdateResourceReference(value, ref mSequence);
            SetListener(old);
        }
    }

    /// <summary>
    /// Used by both the setter and PostDeserialise; passing null as the old sequence attaches the
    /// listener without detaching one.
    /// </summary>
    void SetListener(GMSequence old)
    {
        SetReferencedResourceListener(old, mSequence, SequenceChanged, "name");
    }

    /// <summary>
    /// Reports sequence changes as sequenceId.&lt;property&gt; with _setDirty false, as PSChanged
    /// does for particle systems.
    /// </summary>
    private void SequenceChanged(object _sender, string _property)
    {
        Throw_Change("sequenceId." + _property, _setDirty: false);
    }

    [DataMember]
    [CanInherit]
    [Inspectable("GraphicProperties_HeadPosition", Category = "Inspector_Category_Properties", Order = 200)]
    public float headPosition
    {
        get { return inheritItemSettings && inheritedSequence != null ? 
            inheritedSequence.headPosition : this.GetValue(mHeadPosition); }
        set
        {
            if (inheritedSequence != null) BreakInheritance();
            this.SetValueAndThrowChange(value, ref mHeadPosition);
        }
    }

    [DataMember]
    [CanInherit]
    public float rotation
    {
        get { return inheritItemSettings && inheritedSequence != null ? 
            inheritedSequence.rotation : this.GetValue(mRotation); }
        set
        {
            if (inheritedSequence != null) BreakInheritance();
            this.SetValueAndThrowChange(value, ref mRotation);
        }
    }

    [DataMember]
    [CanInherit]
    public float scaleX
    {
        get { return inheritItemSettings && inheritedSequence != null ? 
            inheritedSequence.scaleX : this.GetValue(mScaleX); }
        set
        {
            if (inheritedSequence != null) BreakInheritance();
            this.SetValueAndThrowChange(value, ref mScaleX);
        }
    }

    [DataMember]
    [CanInherit]
    public float scaleY
    {
        get { return inheritItemSettings && inheritedSequence != null ? 
            inheritedSequence.scaleY : this.GetValue(mScaleY); }
        set
        {
            if (inheritedSequence != null) BreakInheritance();
            this.SetValueAndThrowChange(value, ref mScaleY);
        }
    }

    [DataMember]
    [CanInherit]
    [InspectableRange(LocalisedName = "GraphicProperties_AnimationSpeed",
        Category = "Inspector_Category_Properties", StepIncrement = 0.1f, MinRange = 0.0f, MaxRange = 99.0f, Order = 210)]
    public float animationSpeed
    {
        get { 
            return inheritItemSettings && inheritedSequence != null ? 
                inheritedSequence.animationSpeed : this.GetValue(mAnimationSpeed);
        }
        // The setter stores any value; the 0 to 99 bounds exist only in the inspector attribute.
        set
        {
            if (inheritedSequence != null) BreakInheritance();
            this.SetValueAndThrowChange(value, ref mAnimationSpeed);
        }
    }

    [DataMember]
    [CanInherit]
    [Inspectable("RoomProperties_Colour", CustomLayout = "Inspector_Colour", Category = "Inspector_Category_Properties", Order = 150)]
    public uint colour
    {
        get { return inheritItemSettings && inheritedSequence != null ?
            inheritedSequence.colour : this.GetValue(mColour); }
        set
        {
            if (inheritedSequence != null) BreakInheritance();
            this.SetValueAndThrowChange(value, ref mColour);
        }
    }

    // methods
    GMRSequenceGraphic inheritedSequence
    {
        get { return inheritedItem as GMRSequenceGraphic; }
    }
    /// <summary>
    /// Same lookup as for the particle system: it runs only when Active, links the first same-named
    /// asset of the inherited asset layer, and turns item inheritance on when the owning layer
    /// inherits its settings.
    /// </summary>
    public override void UpdateInheritance()
    {
        if (State != ResourceState.Active) return;
        base.UpdateInheritance();

        if (inheritedItemId == null)
        {
            inheritedItemId = (OwnerLayer?.inheritedLayer as GMRAssetLayer)?.
                assets.Find(x => x.name == name);
        }

        // if inheriting, inherit item settings too
        if (inheritedItem != null) { if (OwnerLayer?.inheritLayerSettings == true) inheritItemSettings = true; }
    }

    // post import
    public override void PostDeserialise(GMProject _project)
    {
        // Reference patches are merged into the parent's list before SetListener(null) attaches
        // SequenceChanged to the loaded sequence.
        base.PostDeserialise(_project);
        parent?.m_refPatchList.AddRange(m_refPatchList);
        SetListener(null);
    }

    public override void PostImport(GMProject _project)
    {
        base.PostImport(_project);
        // As for the particle system, the sequence reference goes through DeleteOnNullId after
        // import.
        DeleteOnNullId(sequenceId);
    }

    // property fields
    private GMSequence mSequence;
    private float mHeadPosition;
    private float mRotation;
    private float mScaleX = 1.0f;
    private float mScaleY = 1.0f;
    private float mAnimationSpeed = 1.0f;
    private uint mColour = 0xFFFFFFFF;
}
