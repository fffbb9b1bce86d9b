/*
 * Holds the settings of one particle emitter as an editor resource. Each value sits in a private
 * field, is read through GetValue and is written through SetValueAndThrowChange or
 * UpdateResourceReference, which pass the property name along. Emitter-level settings such as
 * mode, counts, delays, region and editor display always belong to this emitter. Every property
 * tagged LinkedProperty forwards both get and set to linkedEmitter whenever one is set, so several
 * emitters can share one particle look. Unlinking copies those values back from the former target,
 * and LinkedEmitterChanged relays the target's changes as this emitter's own. While the resource
 * is active, the spriteId and texture setters clear each other, and the spawn references record a
 * preset name when they point outside the current project.
 */
using System;
using GMSCLibrary23;
using Newtonsoft.Json;
using SolbeTec.Inspector23;
using SolbeTec.ResourcesAUG23.FastSerialisation;
using SolbeTec.Utilities.Colour;

namespace SolbeTec.ResourcesAUG23
{

/// <summary>
/// Units for emitDelayMin/Max and emitIntervalMin/Max. Both unit properties lack LinkedProperty, so
/// a linked emitter keeps its own choice of units.
/// </summary>
public enum ePSEmitterTimeUnits
{
  /// <summary>
  /// Listed first, so it is the enum's zero value. Both unit fields also start explicitly at this
  /// value.
  /// </summary>
  eTimeUnits_Seconds,
  eTimeUnits_Frames
}

/// <summary>
/// Properties with DataMember but no Inspectable attribute (locked, GMPresetName and the two
/// preset-name strings) are serialised without an inspector entry.
/// </summary>
[InspectableClass]
[System.Runtime.Serialization.DataContract]
public class GMPSEmitter : ResourceBase
{
  /// <summary>
  /// Texture restored by the spriteId setter when a sprite is cleared while texture is None. It
  /// matches mTexture's initial value.
  /// </summary>
  private const ePSysTexture kDefaultTexture = ePSysTexture.Sphere;

#pragma warning disable 0649
  #region Properties

    #region Linked Emitter Related
    /// <summary>
    /// Backing field for linkedEmitter, where null means this emitter uses its own values.
    /// IsLinkedEmitter and PostDeserialise read this field directly instead of going through the
    /// getter.
    /// </summary>
    private GMPSEmitter mLinkedEmitter;

    /// <summary>
    /// Uses the same JSON converter and symbolic-link attributes as spriteId, spawnOnDeathId and
    /// spawnOnUpdateId, the other resource-reference properties in this class.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    [Newtonsoft.Json.JsonConverter(typeof(ResourceLinkConverter))]
    [GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
    [Inspectable("PSEmitter_Presets", Category = "Inspector_Category_Library", AllowCoalesce = false, CustomLayout = "Inspector_Particle_Presets", Order = 200)]
    public GMPSEmitter linkedEmitter
    {
      get
      {
        // The forwarding in every LinkedProperty accessor goes through this getter rather than the
        // field.
        return this.GetValue<GMPSEmitter>(this.mLinkedEmitter, "linkedEmitter");
      }
      set
      {
        // The old target is captured before the update, so the listener can be moved off it and,
        // on an unlink, its values can be copied.
        GMPSEmitter oldValue = this.mLinkedEmitter;
        this.UpdateResourceReference<GMPSEmitter>(value, ref this.mLinkedEmitter, "linkedEmitter");
        // Passes the old and new targets with LinkedEmitterChanged to
        // SetReferencedResourceListener. PostDeserialise makes the same call with null as the old
        // target.
        SetReferencedResourceListener(oldValue, this.mLinkedEmitter, LinkedEmitterChanged);
        // Values are copied only on a real unlink outside project loading. Linking for the first
        // time, or switching from one target to another, copies nothing, because the linked
        // getters already forward to the new target.
        if (!ProjectInfo.IsLoading && oldValue != null && value == null)
        {
          // mLinkedEmitter is already null here, so each LinkedProperty setter writes this
          // emitter's own field instead of forwarding. Example: this emitter is linked to A, A's
          // lifetimeMin is 30 and its own mLifetimeMin is 80. After unlinking, lifetimeMin reads
          // 30.
          this.CopyFrom(oldValue, true);
        }
      }
    }

    /// <summary>
    /// Is this emitter linked to another?
    /// </summary>
    public bool IsLinkedEmitter { get { return this.mLinkedEmitter != null; } }

    /// <summary>
    /// Our linked emitter has changed, relay this event.
    /// </summary>
    /// <param name="_sender"></param>
    /// <param name="_property"></param>
    private void LinkedEmitterChanged(object _sender, string _property)
    {
      // Forwards the property name unchanged. Listeners on this emitter therefore see edits made
      // on the shared target, including edits made through another emitter linked to it.
      Throw_Change(_property);
    }
    #endregion

    /// <summary>
    /// Enable this emitter in the particle effect?
    /// </summary>
    private bool mEnabled = true;

    /// <summary>
    /// Not a LinkedProperty, so each emitter keeps its own enabled flag even while linked. The same
    /// holds for every property down to GMPresetName.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    [Inspectable("PSEmitter_Enabled", Category = "Inspector_Category_EmitterSettings", Order = 100)]
    public bool enabled
    {
      get { return this.GetValue<bool>(this.mEnabled, "enabled"); }
      set { this.SetValueAndThrowChange(value, ref this.mEnabled, "enabled"); }
    }

    /// <summary>
    /// Has no Inspectable attribute, so it is serialised but has no inspector entry. Nothing in
    /// this class acts on its value.
    /// </summary>
    private bool mLocked;

    [System.Runtime.Serialization.DataMember]
    public bool locked
    {
      get { return this.GetValue<bool>(this.mLocked, "locked"); }
      set { this.SetValueAndThrowChange(value, ref this.mLocked, "locked"); }
    }

    /// <summary>
    /// Draw shape in the editor?
    /// </summary>
    private bool mEditorDrawShape = true;

    [System.Runtime.Serialization.DataMember]
    [Inspectable("ParticleEditor_DrawEmitterShape", Category = "Inspector_Category_EmitterSettings", Order = 105)]
    public bool editorDrawShape
    {
      get { return this.GetValue<bool>(this.mEditorDrawShape, "editorDrawShape"); }
      set { this.SetValueAndThrowChange(value, ref this.mEditorDrawShape, "editorDrawShape"); }
    }

    /// <summary>
    /// Colour of the shape when drawing in the editor?
    /// </summary>
    private uint mEditorColour = 0x40ffffff;

    /// <summary>
    /// Stored as a packed uint, like startColour, midColour and endColour. It is per-emitter and is
    /// not forwarded when linked.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    [Inspectable("ParticleEditor_EmitterColor", CustomLayout = "Inspector_Colour", Category = "Inspector_Category_EmitterSettings", Order = 110)]
    public uint editorColour
    {
      get { return this.GetValue<uint>(this.mEditorColour, "editorColour"); }
      set { this.SetValueAndThrowChange(value, ref this.mEditorColour, "editorColour"); }
    }



    // Emitter settings
    private ePSysEmitMode mMode;

    /// <summary>
    /// Mode, distribution and shape are enums declared outside this class. Their initial values are
    /// the enums' zero values, because the fields have no initialiser.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    [Inspectable("PSEmitter_Mode", Category = "Inspector_Category_EmitterSettings", Order = 120)]
    public ePSysEmitMode mode
    {
      get { return this.GetValue<ePSysEmitMode>(this.mMode, "mode"); }
      set { this.SetValueAndThrowChange(value, ref this.mMode, "mode"); }
    }

    /// <summary>
    /// How many particles does the emitter emit?
    /// </summary>
    private int mEmitCount = 1;

    /// <summary>
    /// Defaults to 1. No check is made here, so the value goes straight to SetValueAndThrowChange.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    [Inspectable("ParticleEditor_EmitterCount", Category = "Inspector_Category_EmitterSettings", Order = 130)]
    public int emitCount
    {
      get { return this.GetValue<int>(this.mEmitCount, "emitCount"); }
      set { this.SetValueAndThrowChange(value, ref this.mEmitCount, "emitCount"); }
    }



    /// <summary>
    /// Min and max share one inspector label. The 0 to 99999 limits exist only in the
    /// InspectableRange attribute, and nothing here keeps emitDelayMin at or below emitDelayMax.
    /// </summary>
    private float mEmitDelayMin = 0;
    [System.Runtime.Serialization.DataMember]
    [InspectableRange(LocalisedName = "PSEmitter_Delay", FieldName = "Inspector_Field_Min", WideField = true, Category = "Inspector_Category_EmitterSettings", MinRange = 0, MaxRange = 99999, Order = 131)]
    public float emitDelayMin
    {
      get { return this.GetValue<float>(this.mEmitDelayMin, "emitDelayMin"); }
      set { this.SetValueAndThrowChange(value, ref this.mEmitDelayMin, "emitDelayMin"); }
    }

    private float mEmitDelayMax = 0;
    [System.Runtime.Serialization.DataMember]
    [InspectableRange(LocalisedName = "PSEmitter_Delay", FieldName = "Inspector_Field_Max", WideField = true, Category = "Inspector_Category_EmitterSettings", MinRange = 0, MaxRange = 99999, Order = 132)]
    public float emitDelayMax
    {
      get { return this.GetValue<float>(this.mEmitDelayMax, "emitDelayMax"); }
      set { this.SetValueAndThrowChange(value, ref this.mEmitDelayMax, "emitDelayMax"); }
    }

    /// <summary>
    /// Changing the units does not rescale the stored delay numbers. The numbers are read alongside
    /// this setting as they stand.
    /// </summary>
    private ePSEmitterTimeUnits mEmitDelayUnits = ePSEmitterTimeUnits.eTimeUnits_Seconds;
    [System.Runtime.Serialization.DataMember]
    [Inspectable("PSEmitter_DelayUnits", Category = "Inspector_Category_EmitterSettings", Order = 133)]
    public ePSEmitterTimeUnits emitDelayUnits
    {
      get { return this.GetValue<ePSEmitterTimeUnits>(this.mEmitDelayUnits, "emitDelayUnits"); }
      set { this.SetValueAndThrowChange(value, ref this.mEmitDelayUnits, "emitDelayUnits"); }
    }


    /// <summary>
    /// Follows the same rules as the delay range: the limits are only in the attribute, there is no
    /// min-not-above-max check, and the values are read together with emitIntervalUnits.
    /// </summary>
    private float mEmitIntervalMin = 0;
    [System.Runtime.Serialization.DataMember]
    [InspectableRange(LocalisedName = "PSEmitter_EmitInterval", FieldName = "Inspector_Field_Min", WideField = true, Category = "Inspector_Category_EmitterSettings", MinRange = 0, MaxRange = 99999, Order = 135)]
    public float emitIntervalMin
    {
      get { return this.GetValue<float>(this.mEmitIntervalMin, "emitIntervalMin"); }
      set { this.SetValueAndThrowChange(value, ref this.mEmitIntervalMin, "emitIntervalMin"); }
    }

    private float mEmitIntervalMax = 0;
    [System.Runtime.Serialization.DataMember]
    [InspectableRange(LocalisedName = "PSEmitter_EmitInterval", FieldName = "Inspector_Field_Max", WideField = true, Category = "Inspector_Category_EmitterSettings", MinRange = 0, MaxRange = 99999, Order = 136)]
    public float emitIntervalMax
    {
      get { return this.GetValue<float>(this.mEmitIntervalMax, "emitIntervalMax"); }
      set { this.SetValueAndThrowChange(value, ref this.mEmitIntervalMax, "emitIntervalMax"); }
    }

    private ePSEmitterTimeUnits mEmitIntervalUnits = ePSEmitterTimeUnits.eTimeUnits_Seconds;
    [System.Runtime.Serialization.DataMember]
    [Inspectable("PSEmitter_EmitIntervalUnits", Category = "Inspector_Category_EmitterSettings", Order = 137)]
    public ePSEmitterTimeUnits emitIntervalUnits
    {
      get { return this.GetValue<ePSEmitterTimeUnits>(this.mEmitIntervalUnits, "emitIntervalUnits"); }
      set { this.SetValueAndThrowChange(value, ref this.mEmitIntervalUnits, "emitIntervalUnits"); }
    }



    // Shape settings
    private ePSysDistribution mDistribution;

    [System.Runtime.Serialization.DataMember]
    [Inspectable("PSEmitter_Distribution", Category = "Inspector_Category_EmitterSettings", Order = 140)]
    public ePSysDistribution distribution
    {
      get { return this.GetValue<ePSysDistribution>(this.mDistribution, "distribution"); }
      set { this.SetValueAndThrowChange(value, ref this.mDistribution, "distribution"); }
    }

    private ePSysEmitterShape mShape;

    [System.Runtime.Serialization.DataMember]
    [Inspectable("PSEmitter_Shape", Category = "Inspector_Category_EmitterSettings", Order = 150)]
    public ePSysEmitterShape shape
    {
      get { return this.GetValue<ePSysEmitterShape>(this.mShape, "shape"); }
      set { this.SetValueAndThrowChange(value, ref this.mShape, "shape"); }
    }

    /// <summary>
    /// Region centre X. GetBounds treats regionX and regionY as the centre of a rectangle regionW
    /// wide and regionH high.
    /// </summary>
    private float mRegionX = 0.0f;

    [System.Runtime.Serialization.DataMember]
    [Inspectable("", FieldName = "Inspector_Field_X", Category = "Inspector_Category_EmitterSettings", Order = 160)]
    public float regionX
    {
      get { return this.GetValue<float>(this.mRegionX, "regionX"); }
      set { this.SetValueAndThrowChange(value, ref this.mRegionX, "regionX"); }
    }

    private float mRegionY = 0.0f;

    [System.Runtime.Serialization.DataMember]
    [Inspectable("", FieldName = "Inspector_Field_Y", Category = "Inspector_Category_EmitterSettings", Order = 170)]
    public float regionY
    {
      get { return this.GetValue<float>(this.mRegionY, "regionY"); }
      set { this.SetValueAndThrowChange(value, ref this.mRegionY, "regionY"); }
    }

    /// <summary>
    /// The default region is 64 by 64. With the default centre of 0,0, GetBounds gives left -32,
    /// top -32, right 32, bottom 32.
    /// </summary>
    private float mRegionWidth = 64.0f;

    [System.Runtime.Serialization.DataMember]
    [Inspectable("", FieldName = "Inspector_Field_Width", Category = "Inspector_Category_EmitterSettings", Order = 180)]
    public float regionW
    {
      get { return this.GetValue<float>(this.mRegionWidth, "regionW"); }
      set { this.SetValueAndThrowChange(value, ref this.mRegionWidth, "regionW"); }
    }

    private float mRegionHeight = 64.0f;

    [System.Runtime.Serialization.DataMember]
    [Inspectable("", FieldName = "Inspector_Field_Height", Category = "Inspector_Category_EmitterSettings", Order = 190)]
    public float regionH
    {
      get { return this.GetValue<float>(this.mRegionHeight, "regionH"); }
      set { this.SetValueAndThrowChange(value, ref this.mRegionHeight, "regionH"); }
    }

    /// <summary>
    /// Using a built-in modern texture?
    /// </summary>
    private ePSysTexture mTexture = ePSysTexture.Sphere;

    /// <summary>
    /// Using a sprite?
    /// </summary>
    public GMSprite mSprite;

    /// <summary>
    /// Serialised but not inspectable or linked. Nothing in this class sets it, unlike
    /// spawnOnDeathGMPreset and spawnOnUpdateGMPreset, which the spawn setters fill in.
    /// </summary>
    private string mGMPresetName;

    [System.Runtime.Serialization.DataMember]
    public string GMPresetName
    {
      get { return this.GetValue<string>(this.mGMPresetName, "GMPresetName"); }
      set { this.SetValueAndThrowChange(value, ref this.mGMPresetName, "GMPresetName"); }
    }

    /// <summary>
    /// Turns the centred region into edges by subtracting half the size, then adding the full size.
    /// Example: regionX 100 with regionW 64 gives left 68 and right 132, and regionY 50 with
    /// regionH 32 gives top 34 and bottom 66. A negative size gives right below left, and no swap
    /// is made.
    /// </summary>
    public void GetBounds(out float _left, out float _top, out float _right, out float _bottom)
    {
      _left = this.regionX - this.regionW * 0.5f;
      _top = this.regionY - this.regionH * 0.5f;
      _right = _left + this.regionW;
      _bottom = _top + this.regionH;
    }

    /// <summary>
    /// Sprite used in place of a built-in texture. Its storage is the public field mSprite, which
    /// has no DataMember of its own, so the sprite is serialised only through this property.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    [LinkedProperty]
    [InspectableAssetRef(typeof(GMSprite), "Inspector_AssetRefFW", Category = "Inspector_Category_Textures", CategoryIconStyle = "particle_link_icon", Order = 210)]
    [Newtonsoft.Json.JsonConverter(typeof(ResourceLinkConverter))]
    [GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
    public GMSprite spriteId
    {
      get
      {
        // While linked, the sprite comes from the linked emitter. If that emitter is linked as
        // well, the chain of links is followed.
        return this.linkedEmitter != null ? this.linkedEmitter.spriteId : this.GetValue<GMSprite>(this.mSprite, "spriteId");
      }
      set
      {
        if (this.linkedEmitter != null)
        {
          // A forwarded set runs the sprite/texture exchange below on the linked emitter, under
          // that emitter's State, and leaves this emitter's fields untouched.
          this.linkedEmitter.spriteId = value;
        }
        else
        {
          GMSprite oldSprite = this.mSprite;
          this.UpdateResourceReference<GMSprite>(value, ref this.mSprite, "spriteId");

          // The texture is adjusted only when the resource is active and the sprite really
          // changed. Re-assigning the same sprite, or any set on an inactive resource, leaves
          // texture alone.
          if (this.State == ResourceState.Active && oldSprite != this.mSprite)
          {
            // Choosing a sprite sets texture to None, and clearing one restores kDefaultTexture
            // only if texture is None. Trace: texture Sphere, sprite S assigned, texture becomes
            // None. The texture setter then leaves the sprite alone, because its new value is
            // None.
            if (this.mSprite != null)
              this.texture = ePSysTexture.None;
            else if (this.texture == ePSysTexture.None)
              this.texture = kDefaultTexture;
          }
        }
      }
    }


    // Sprite settings
    [System.Runtime.Serialization.DataMember]
    [LinkedProperty]
    [Inspectable("", CustomLayout = "Inspector_ParticleTexSelect", Category = "Inspector_Category_Textures", Order = 220)]
    public ePSysTexture texture
    {
      get
      {
        return this.linkedEmitter != null ? this.linkedEmitter.texture : this.GetValue<ePSysTexture>(this.mTexture, "texture");
      }
      set
      {
        if (this.linkedEmitter != null)
        {
          this.linkedEmitter.texture = value;
        }
        else
        {
          // The old value is kept so that a real change can be detected after
          // SetValueAndThrowChange.
          var initialValue = this.mTexture;
          this.SetValueAndThrowChange(value, ref this.mTexture, "texture");

          // Changing over to a built-in texture?
          if (this.State == ResourceState.Active && this.mTexture != initialValue && this.mTexture != ePSysTexture.None)
          {
            // Choosing a built-in texture clears the sprite by re-entering the spriteId setter,
            // which stops there. Example: sprite S with texture None, then texture set to Sphere:
            // spriteId becomes null, and the spriteId setter sees texture Sphere, not None, so it
            // does not reset it.
            this.spriteId = null;
          }
        }
      }
    }

    /// <summary>
    /// From here on, each LinkedProperty reads and writes the linked emitter when one is set. Edits
    /// made while linked change the shared target, and this emitter's own field keeps its earlier
    /// value until an unlink copies the target's value over it.
    /// </summary>
    private float mHeadPosition = 0;
    [System.Runtime.Serialization.DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_Headposition", Category = "Inspector_Category_Textures", Order = 230)]
    public float headPosition
    {
      get { return this.linkedEmitter != null ? this.linkedEmitter.headPosition : this.GetValue<float>(this.mHeadPosition, "headPosition"); }
      set
      {
        if (this.linkedEmitter != null)
          this.linkedEmitter.headPosition = value;
        else
          this.SetValueAndThrowChange(value, ref this.mHeadPosition, "headPosition");
      }
    }


    private bool mSpriteAnimate = false;
    [System.Runtime.Serialization.DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_SpriteAnimate", Category = "Inspector_Category_Textures", Order = 232)]
    public bool spriteAnimate
    {
      get { return this.linkedEmitter != null ? this.linkedEmitter.spriteAnimate : this.GetValue<bool>(this.mSpriteAnimate, "spriteAnimate"); }
      set
      {
        if (this.linkedEmitter != null)
          this.linkedEmitter.spriteAnimate = value;
        else
          this.SetValueAndThrowChange(value, ref this.mSpriteAnimate, "spriteAnimate");
      }
    }


    /// <summary>
    /// Defaults to true, while spriteAnimate and spriteRandom default to false.
    /// </summary>
    private bool mSpriteStretch = true;
    [System.Runtime.Serialization.DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_SpriteStretch", Category = "Inspector_Category_Textures", SameLine = true, Order = 234)]
    public bool spriteStretch
    {
      get { return this.linkedEmitter != null ? this.linkedEmitter.spriteStretch : this.GetValue<bool>(this.mSpriteStretch, "spriteStretch"); }
      set
      {
        if (this.linkedEmitter != null)
          this.linkedEmitter.spriteStretch = value;
        else
          this.SetValueAndThrowChange(value, ref this.mSpriteStretch, "spriteStretch");
      }
    }


    private bool mSpriteRandom = false;
    [System.Runtime.Serialization.DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_SpriteRandom", Category = "Inspector_Category_Textures", Order = 236)]
    public bool spriteRandom
    {
      get { return this.linkedEmitter != null ? this.linkedEmitter.spriteRandom : this.GetValue<bool>(this.mSpriteRandom, "spriteRandom"); }
      set
      {
        if (this.linkedEmitter != null)
          this.linkedEmitter.spriteRandom = value;
        else
          this.SetValueAndThrowChange(value, ref this.mSpriteRandom, "spriteRandom");
      }
    }

    private bool mAdditiveBlend = false;
    [System.Runtime.Serialization.DataMember]
    [LinkedProperty]
    [Inspectable("PSEmitter_AdditiveBlend", Category = "ParticleTypeEditor_Color", Order = 270)]
    public bool additiveBlend
    {
      get { return this.linkedEmitter != null ? this.linkedEmitter.additiveBlend : this.GetValue<bool>(this.mAdditiveBlend, "additiveBlend"); }
      set
      {
        if (this.linkedEmitter != null)
          this.linkedEmitter.additiveBlend = value;
        else
          this.SetValueAndThrowChange(value, ref this.mAdditiveBlend, "additiveBlend");
      }
    }

    // Colour settings
    private uint mStartColour = 0xffffffff;
    /// <summary>
    /// Start, mid and end colours all default to 0xffffffff, stored as packed uints. No conversion
    /// is done in these accessors.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_Color", CustomLayout = "Inspector_Colour", Category = "ParticleTypeEditor_Color", CategoryIconStyle = "particle_link_icon", Order = 240)]
    public uint startColour
    {
      get { return this.linkedEmitter != null ? this.linkedEmitter.startColour : this.GetValue<uint>(this.mStartColour, "startColour"); }
      set
      {
        if (this.linkedEmitter != null)
          this.linkedEmitter.startColour = value;
        else
          this.SetValueAndThrowChange(value, ref this.mStartColour, "startColour");
      }
    }

    private uint mMidColour = 0xffffffff;
    [System.Runtime.Serialization.DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_Color", CustomLayout = "Inspector_Colour", Category = "ParticleTypeEditor_Color", SameLine = true, Order = 250)]
    public uint midColour
    {
      get { return this.linkedEmitter != null ? this.linkedEmitter.midColour : this.GetValue<uint>(this.mMidColour, "midColour"); }
      set
      {
        if (this.linkedEmitter != null)
          this.linkedEmitter.midColour = value;
        else
          this.SetValueAndThrowChange(value, ref this.mMidColour, "midColour");
      }
    }

    private uint mEndColour = 0xffffffff;
    [System.Runtime.Serialization.DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_Color", CustomLayout = "Inspector_Colour", Category = "ParticleTypeEditor_Color", SameLine = true, Order = 260)]
    public uint endColour
    {
      get { return this.linkedEmitter != null ? this.linkedEmitter.endColour : this.GetValue<uint>(this.mEndColour, "endColour"); }
      set
      {
        if (this.linkedEmitter != null)
          this.linkedEmitter.endColour = value;
        else
          this.SetValueAndThrowChange(value, ref this.mEndColour, "endColour");
      }
    }



    // Lifetime
    private float mLifetimeMin = 80;
    /// <summary>
    /// Min and max both default to 80. Nothing keeps lifetimeMin at or below lifetimeMax.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_Min", Category = "ParticleTypeEditor_Life", CategoryIconStyle = "particle_link_icon", Order = 280)]
    public float lifetimeMin
    {
      get { return this.linkedEmitter != null ? this.linkedEmitter.lifetimeMin : this.GetValue<float>(this.mLifetimeMin, "lifetimeMin"); }
      set
      {
        if (this.linkedEmitter != null)
          this.linkedEmitter.lifetimeMin = value;
        else
          this.SetValueAndThrowChange(value, ref this.mLifetimeMin, "lifetimeMin");
      }
    }

    private float mLifetimeMax = 80;
    [System.Runtime.Serialization.DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_Max", Category = "ParticleTypeEditor_Life", Order = 290)]
    public float lifetimeMax
    {
      get { return this.linkedEmitter != null ? this.linkedEmitter.lifetimeMax : this.GetValue<float>(this.mLifetimeMax, "lifetimeMax"); }
      set
      {
        if (this.linkedEmitter != null)
          this.linkedEmitter.lifetimeMax = value;
        else
          this.SetValueAndThrowChange(value, ref this.mLifetimeMax, "lifetimeMax");
      }
    }

    // Scale
    private float mScaleX = 1;
    /// <summary>
    /// Scale X and Y default to 1. Their inspector fields step by 0.1.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_Scale", FieldName = "Inspector_Field_X", Category = "ParticleTypeEditor_Scale", CategoryIconStyle = "particle_link_icon", StepIncrement = 0.1f, Order = 300)]
    public float scaleX
    {
      get { return this.linkedEmitter != null ? this.linkedEmitter.scaleX : this.GetValue<float>(this.mScaleX, "scaleX"); }
      set
      {
        if (this.linkedEmitter != null)
          this.linkedEmitter.scaleX = value;
        else
          this.SetValueAndThrowChange(value, ref this.mScaleX, "scaleX");
      }
    }

    private float mScaleY = 1;
    [System.Runtime.Serialization.DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_Scale", FieldName = "Inspector_Field_Y", Category = "ParticleTypeEditor_Scale", StepIncrement = 0.1f, Order = 310)]
    public float scaleY
    {
      get { return this.linkedEmitter != null ? this.linkedEmitter.scaleY : this.GetValue<float>(this.mScaleY, "scaleY"); }
      set
      {
        if (this.linkedEmitter != null)
          this.linkedEmitter.scaleY = value;
        else
          this.SetValueAndThrowChange(value, ref this.mScaleY, "scaleY");
      }
    }


    // Size
    private float mSizeMin = 1;
    /// <summary>
    /// Size min and max default to 1, and sizeIncrease and sizeWiggle default to 0. None of the
    /// four is checked against the others.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_Min", Category = "ParticleTypeEditor_Size", CategoryIconStyle = "particle_link_icon", Order = 320)]
    public float sizeMin
    {
      get { return this.linkedEmitter != null ? this.linkedEmitter.sizeMin : this.GetValue<float>(this.mSizeMin, "sizeMin"); }
      set
      {
        if (this.linkedEmitter != null)
          this.linkedEmitter.sizeMin = value;
        else
          this.SetValueAndThrowChange(value, ref this.mSizeMin, "sizeMin");
      }
    }

    private float mSizeMax = 1;
    [System.Runtime.Serialization.DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_Max", Category = "ParticleTypeEditor_Size", CategoryIconStyle = "particle_link_icon", Order = 330)]
    public float sizeMax
    {
      get { return this.linkedEmitter != null ? this.linkedEmitter.sizeMax : this.GetValue<float>(this.mSizeMax, "sizeMax"); }
      set
      {
        if (this.linkedEmitter != null)
          this.linkedEmitter.sizeMax = value;
        else
          this.SetValueAndThrowChange(value, ref this.mSizeMax, "sizeMax");
      }
    }

    private float mSizeIncrease = 0;
    [System.Runtime.Serialization.DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_Incement", Category = "ParticleTypeEditor_Size", StepIncrement = 0.1f, Order = 340)]
    public float sizeIncrease
    {
      get { return this.linkedEmitter != null ? this.linkedEmitter.sizeIncrease : this.GetValue<float>(this.mSizeIncrease, "sizeIncrease"); }
      set
      {
        if (this.linkedEmitter != null)
          this.linkedEmitter.sizeIncrease = value;
        else
          this.SetValueAndThrowChange(value, ref this.mSizeIncrease, "sizeIncrease");
      }
    }

    private float mSizeWiggle = 0;
    [System.Runtime.Serialization.DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_Wiggle", Category = "ParticleTypeEditor_Size", StepIncrement = 0.1f, Order = 350)]
    public float sizeWiggle
    {
      get { return this.linkedEmitter != null ? this.linkedEmitter.sizeWiggle : this.GetValue<float>(this.mSizeWiggle, "sizeWiggle"); }
      set
      {
        if (this.linkedEmitter != null)
          this.linkedEmitter.sizeWiggle = value;
        else
          this.SetValueAndThrowChange(value, ref this.mSizeWiggle, "sizeWiggle");
      }
    }



    // Speed
    private float mSpeedMin = 5;
    /// <summary>
    /// Speed min and max default to 5, with no increase or wiggle. A minimum above the maximum is
    /// not rejected here.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_Min", Category = "ParticleTypeEditor_Speed", CategoryIconStyle = "particle_link_icon", Order = 360)]
    public float speedMin
    {
      get { return this.linkedEmitter != null ? this.linkedEmitter.speedMin : this.GetValue<float>(this.mSpeedMin, "speedMin"); }
      set
      {
        if (this.linkedEmitter != null)
          this.linkedEmitter.speedMin = value;
        else
          this.SetValueAndThrowChange(value, ref this.mSpeedMin, "speedMin");
      }
    }

    private float mSpeedMax = 5;
    [System.Runtime.Serialization.DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_Max", Category = "ParticleTypeEditor_Speed", Order = 370)]
    public float speedMax
    {
      get { return this.linkedEmitter != null ? this.linkedEmitter.speedMax : this.GetValue<float>(this.mSpeedMax, "speedMax"); }
      set
      {
        if (this.linkedEmitter != null)
          this.linkedEmitter.speedMax = value;
        else
          this.SetValueAndThrowChange(value, ref this.mSpeedMax, "speedMax");
      }
    }

    private float mSpeedIncrease = 0;
    [System.Runtime.Serialization.DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_Incement", Category = "ParticleTypeEditor_Speed", StepIncrement = 0.1f, Order = 380)]
    public float speedIncrease
    {
      get { return this.linkedEmitter != null ? this.linkedEmitter.speedIncrease : this.GetValue<float>(this.mSpeedIncrease, "speedIncrease"); }
      set
      {
        if (this.linkedEmitter != null)
          this.linkedEmitter.speedIncrease = value;
        else
          this.SetValueAndThrowChange(value, ref this.mSpeedIncrease, "speedIncrease");
      }
    }

    private float mSpeedWiggle = 0;
    [System.Runtime.Serialization.DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_Wiggle", Category = "ParticleTypeEditor_Speed", Order = 390)]
    public float speedWiggle
    {
      get { return this.linkedEmitter != null ? this.linkedEmitter.speedWiggle : this.GetValue<float>(this.mSpeedWiggle, "speedWiggle"); }
      set
      {
        if (this.linkedEmitter != null)
          this.linkedEmitter.speedWiggle = value;
        else
          this.SetValueAndThrowChange(value, ref this.mSpeedWiggle, "speedWiggle");
      }
    }



    // Gravity
    private float mGravityForce = 0;
    /// <summary>
    /// gravityForce defaults to 0, and gravityDirection, further down, defaults to 270.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_GravityForce", Category = "ParticleTypeEditor_Gravity", CategoryIconStyle = "particle_link_icon", StepIncrement = 0.1f, Order = 400)]
    public float gravityForce
    {
      get { return this.linkedEmitter != null ? this.linkedEmitter.gravityForce : this.GetValue<float>(this.mGravityForce, "gravityForce"); }
      set
      {
        if (this.linkedEmitter != null)
          this.linkedEmitter.gravityForce = value;
        else
          this.SetValueAndThrowChange(value, ref this.mGravityForce, "gravityForce");
      }
    }

    private float mGravityDirection = 270;
    [System.Runtime.Serialization.DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_GravityDir", CustomLayout = "Inspector_RotationGadget", Category = "ParticleTypeEditor_Gravity", Order = 410)]
    public float gravityDirection
    {
      get { return this.linkedEmitter != null ? this.linkedEmitter.gravityDirection : this.GetValue<float>(this.mGravityDirection, "gravityDirection"); }
      set
      {
        if (this.linkedEmitter != null)
          this.linkedEmitter.gravityDirection = value;
        else
          this.SetValueAndThrowChange(value, ref this.mGravityDirection, "gravityDirection");
      }
    }

    private float mDirectionMin = 80;
    /// <summary>
    /// The default direction range is 80 to 100 with zero increase and wiggle. These fields, like
    /// orientationMin and orientationMax, use the rotation gadget layout.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_Min", CustomLayout = "Inspector_RotationGadget", Category = "ParticleTypeEditor_Direction", CategoryIconStyle = "particle_link_icon", Order = 420)]
    public float directionMin
    {
      get { return this.linkedEmitter != null ? this.linkedEmitter.directionMin : this.GetValue<float>(this.mDirectionMin, "directionMin"); }
      set
      {
        if (this.linkedEmitter != null)
          this.linkedEmitter.directionMin = value;
        else
          this.SetValueAndThrowChange(value, ref this.mDirectionMin, "directionMin");
      }
    }

    private float mDirectionMax = 100;
    [System.Runtime.Serialization.DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_Max", CustomLayout = "Inspector_RotationGadget", Category = "ParticleTypeEditor_Direction", Order = 430)]
    public float directionMax
    {
      get { return this.linkedEmitter != null ? this.linkedEmitter.directionMax : this.GetValue<float>(this.mDirectionMax, "directionMax"); }
      set
      {
        if (this.linkedEmitter != null)
          this.linkedEmitter.directionMax = value;
        else
          this.SetValueAndThrowChange(value, ref this.mDirectionMax, "directionMax");
      }
    }

    private float mDirectionIncrease = 0;
    [System.Runtime.Serialization.DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_Incement", Category = "ParticleTypeEditor_Direction", StepIncrement = 0.1f, Order = 440)]
    public float directionIncrease
    {
      get { return this.linkedEmitter != null ? this.linkedEmitter.directionIncrease : this.GetValue<float>(this.mDirectionIncrease, "directionIncrease"); }
      set
      {
        if (this.linkedEmitter != null)
          this.linkedEmitter.directionIncrease = value;
        else
          this.SetValueAndThrowChange(value, ref this.mDirectionIncrease, "directionIncrease");
      }
    }

    private float mDirectionWiggle = 0;
    [System.Runtime.Serialization.DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_Wiggle", Category = "ParticleTypeEditor_Direction", Order = 450)]
    public float directionWiggle
    {
      get { return this.linkedEmitter != null ? this.linkedEmitter.directionWiggle : this.GetValue<float>(this.mDirectionWiggle, "directionWiggle"); }
      set
      {
        if (this.linkedEmitter != null)
          this.linkedEmitter.directionWiggle = value;
        else
          this.SetValueAndThrowChange(value, ref this.mDirectionWiggle, "directionWiggle");
      }
    }



    // Orientation
    private float mOrientationMin = 0;
    [System.Runtime.Serialization.DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_Min", CustomLayout = "Inspector_RotationGadget", Category = "ParticleTypeEditor_Orientation", CategoryIconStyle = "particle_link_icon", Order = 460)]
    public float orientationMin
    {
      get { return this.linkedEmitter != null ? this.linkedEmitter.orientationMin : this.GetValue<float>(this.mOrientationMin, "orientationMin"); }
      set
      {
        if (this.linkedEmitter != null)
          this.linkedEmitter.orientationMin = value;
        else
          this.SetValueAndThrowChange(value, ref this.mOrientationMin, "orientationMin");
      }
    }

    private float mOrientationMax = 0;
    [System.Runtime.Serialization.DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_Max", CustomLayout = "Inspector_RotationGadget", Category = "ParticleTypeEditor_Orientation", Order = 470)]
    public float orientationMax
    {
      get { return this.linkedEmitter != null ? this.linkedEmitter.orientationMax : this.GetValue<float>(this.mOrientationMax, "orientationMax"); }
      set
      {
        if (this.linkedEmitter != null)
          this.linkedEmitter.orientationMax = value;
        else
          this.SetValueAndThrowChange(value, ref this.mOrientationMax, "orientationMax");
      }
    }

    private float mOrientationIncrease = 0;
    [System.Runtime.Serialization.DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_Incement", Category = "ParticleTypeEditor_Orientation", StepIncrement = 0.1f, Order = 480)]
    public float orientationIncrease
    {
      get { return this.linkedEmitter != null ? this.linkedEmitter.orientationIncrease : this.GetValue<float>(this.mOrientationIncrease, "orientationIncrease"); }
      set
      {
        if (this.linkedEmitter != null)
          this.linkedEmitter.orientationIncrease = value;
        else
          this.SetValueAndThrowChange(value, ref this.mOrientationIncrease, "orientationIncrease");
      }
    }

    private float mOrientationWiggle = 0;
    [System.Runtime.Serialization.DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_Wiggle", Category = "ParticleTypeEditor_Orientation", Order = 490)]
    public float orientationWiggle
    {
      get { return this.linkedEmitter != null ? this.linkedEmitter.orientationWiggle : this.GetValue<float>(this.mOrientationWiggle, "orientationWiggle"); }
      set
      {
        if (this.linkedEmitter != null)
          this.linkedEmitter.orientationWiggle = value;
        else
          this.SetValueAndThrowChange(value, ref this.mOrientationWiggle, "orientationWiggle");
      }
    }

    /// <summary>
    /// Declared last in its group, but its Order value of 475 falls between those of orientationMax
    /// (470) and orientationIncrease (480).
    /// </summary>
    private bool mOrientationRelativeToMotion = false;
    [System.Runtime.Serialization.DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_Relative", Category = "ParticleTypeEditor_Orientation", Order = 475)]
    public bool orientationRelative
    {
      get { return this.linkedEmitter != null ? this.linkedEmitter.orientationRelative : this.GetValue<bool>(this.mOrientationRelativeToMotion, "orientationRelative"); }
      set
      {
        if (this.linkedEmitter != null)
          this.linkedEmitter.orientationRelative = value;
        else
          this.SetValueAndThrowChange(value, ref this.mOrientationRelativeToMotion, "orientationRelative");
      }
    }

    // Subparticles
    GMPSEmitter mSpawnOnDeath;
    /// <summary>
    /// Holds the emitter's name when spawnOnDeathId points to an emitter for which IsGMPreset is
    /// true. It is null for project emitters and when no emitter is set.
    /// </summary>
    string mSpawnOnDeathGMPreset;

    /// <summary>
    /// Newtonsoft.Json calls a ShouldSerialize method named after a property before writing it.
    /// spawnOnDeathId is therefore written only while this emitter's own preset-name field is null,
    /// and a preset reference is saved through spawnOnDeathGMPreset alone.
    /// </summary>
    public bool ShouldSerializespawnOnDeathId() { return this.mSpawnOnDeathGMPreset == null; }

    [System.Runtime.Serialization.DataMember]
    [LinkedProperty]
    [InspectableAssetRef(typeof(GMPSEmitter), "Inspector_AssetRefFW", LocalisedName = "ParticleTypeEditor_SpawnDeath", CustomLayout = "Inspector_AssetRef_Particles",
            Category = "ParticleTypeEditor_Subparticles", CategoryIconStyle = "particle_link_icon", Order = 600)]
    [Newtonsoft.Json.JsonConverter(typeof(ResourceLinkConverter))]
    [GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
    public GMPSEmitter spawnOnDeathId
    {
      get { return this.linkedEmitter != null ? this.linkedEmitter.spawnOnDeathId : this.GetValue<GMPSEmitter>(this.mSpawnOnDeath, "spawnOnDeathId"); }
      set
      {
        if (this.linkedEmitter != null)
          this.linkedEmitter.spawnOnDeathId = value;
        else
        {
          // During project loading the preset name is not touched. Otherwise it is recomputed from
          // the new value: a preset emitter named X gives X, and a project emitter or null gives
          // null.
          if (!ProjectInfo.IsLoading)
          {

            spawnOnDeathGMPreset = value?.IsGMPreset == true ? value.name : null;
          }
          // The preset name is updated before the reference itself, so the two always change
          // together in that order.
          this.UpdateResourceReference<GMPSEmitter>(value, ref this.mSpawnOnDeath, "spawnOnDeathId");
        }
      }
    }

    [System.Runtime.Serialization.DataMember]
    [LinkedProperty]
    public string spawnOnDeathGMPreset
    {
      // While linked, this reads the linked emitter's field directly rather than its property, so
      // the result is that emitter's own field even if it is itself linked onward.
      get { return this.linkedEmitter != null ? this.linkedEmitter.mSpawnOnDeathGMPreset : this.GetValue<string>(this.mSpawnOnDeathGMPreset, "spawnOnDeathGMPreset"); }
      set
      {
        if (this.linkedEmitter != null)
          this.linkedEmitter.spawnOnDeathGMPreset = value;
        else
          this.SetValueAndThrowChange(value, ref this.mSpawnOnDeathGMPreset, "spawnOnDeathGMPreset");
      }
    }

    /// <summary>
    /// Death spawns allow 0 to 100 in the inspector, against 0 to 10 for update spawns. Both
    /// default to 1, and the setters pass values through unchecked.
    /// </summary>
    private int mSpawnOnDeathCount = 1;
    [System.Runtime.Serialization.DataMember]
    [LinkedProperty]
    [InspectableRange(LocalisedName = "ParticleEditor_EmitterCount", Category = "ParticleTypeEditor_Subparticles", MinRange = 0, MaxRange = 100, Order = 610)]
    public int spawnOnDeathCount
    {
      get { return this.linkedEmitter != null ? this.linkedEmitter.spawnOnDeathCount : this.GetValue<int>(this.mSpawnOnDeathCount, "spawnOnDeathCount"); }
      set
      {
        if (this.linkedEmitter != null)
          this.linkedEmitter.spawnOnDeathCount = value;
        else
          this.SetValueAndThrowChange(value, ref this.mSpawnOnDeathCount, "spawnOnDeathCount");
      }
    }

    GMPSEmitter mSpawnOnUpdate;
    string mSpawnOnUpdateGMPreset;

    /// <summary>
    /// Same rule as ShouldSerializespawnOnDeathId, applied to the update spawn and its preset-name
    /// field.
    /// </summary>
    public bool ShouldSerializespawnOnUpdateId() { return this.mSpawnOnUpdateGMPreset == null; }

    [System.Runtime.Serialization.DataMember]
    [LinkedProperty]
    [InspectableAssetRef(typeof(GMPSEmitter), "Inspector_AssetRefFW", LocalisedName = "ParticleTypeEditor_SpawnUpdate", CustomLayout = "Inspector_AssetRef_Particles",
           Category = "ParticleTypeEditor_Subparticles", Order = 620)]
    [Newtonsoft.Json.JsonConverter(typeof(ResourceLinkConverter))]
    [GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
    public GMPSEmitter spawnOnUpdateId
    {
      get { return this.linkedEmitter != null ? this.linkedEmitter.spawnOnUpdateId : this.GetValue<GMPSEmitter>(this.mSpawnOnUpdate, "spawnOnUpdateId"); }
      set
      {
        if (this.linkedEmitter != null)
          this.linkedEmitter.spawnOnUpdateId = value;
        else
        {
          // Same preset-name logic as spawnOnDeathId: it is skipped while loading, and otherwise
          // set from IsGMPreset and the emitter's name.
          if (!ProjectInfo.IsLoading)
          {
            spawnOnUpdateGMPreset = value?.IsGMPreset == true ? value.name : null;
          }
          this.UpdateResourceReference<GMPSEmitter>(value, ref this.mSpawnOnUpdate, "spawnOnUpdateId");
        }
      }
    }


    [System.Runtime.Serialization.DataMember]
    [LinkedProperty]
    public string spawnOnUpdateGMPreset
    {
      // Like spawnOnDeathGMPreset, it reads the linked emitter's field directly when linked.
      get { return this.linkedEmitter != null ? this.linkedEmitter.mSpawnOnUpdateGMPreset : this.GetValue<string>(this.mSpawnOnUpdateGMPreset, "spawnOnUpdateGMPreset"); }
      set
      {
        if (this.linkedEmitter != null)
          this.linkedEmitter.spawnOnUpdateGMPreset = value;
        else
          this.SetValueAndThrowChange(value, ref this.mSpawnOnUpdateGMPreset, "spawnOnUpdateGMPreset");
      }
    }

    private int mSpawnOnUpdateCount = 1;
    [System.Runtime.Serialization.DataMember]
    [LinkedProperty]
    [InspectableRange(LocalisedName = "ParticleEditor_EmitterCount", Category = "ParticleTypeEditor_Subparticles", MinRange = 0, MaxRange = 10, Order = 630)]
    public int spawnOnUpdateCount
    {
      get { return this.linkedEmitter != null ? this.linkedEmitter.spawnOnUpdateCount : this.GetValue<int>(this.mSpawnOnUpdateCount, "spawnOnUpdateCount"); }
      set
      {
        if (this.linkedEmitter != null)
          this.linkedEmitter.spawnOnUpdateCount = value;
        else
          this.SetValueAndThrowChange(value, ref this.mSpawnOnUpdateCount, "spawnOnUpdateCount");
      }
    }
  #endregion
#pragma warning restore 0649

  #region Utility

    /// <summary>
    /// IsEmbedded - helper function to determine if this PS is embedded in an object
    /// </summary>
    public bool IsEmbedded
    {
      // Any parent other than a GMProject counts as embedded, including a null parent, because a
      // null reference never matches an is test.
      get { return !(this.parent is GMProject); }
    }

    /// <summary>
    /// IsGMPreset - helper function to determine if this PS is a GM-preset (not part of the current project)
    /// </summary>
    public bool IsGMPreset
    {
      // True whenever project differs from ProjectInfo.Current. The spawn setters use it to decide
      // whether to record a preset name.
      get { return this.project != ProjectInfo.Current; }
    }

    /// <summary>
    /// Get the relative path to the particle
    /// </summary>
    /// <returns>The path as a string (or empty for embedded)</returns>
    public override string GetPath(string _name = null)
    {
      // Embedded emitters get an empty path. Otherwise .yy is appended to _name, or to name when
      // _name is null. Example: name smoke gives smoke.yy.
      return this.IsEmbedded ? string.Empty : $"{_name ?? this.name ?? string.Empty}.yy";
    }

    /// <summary>
    /// Returns directory of the resource when stored as a file/project structure
    /// </summary>
    /// <returns>The name prefixed and suffixed with the local path manager delimiters</returns>
    public override string GetDirectory(string _name = null)
    {
      // Unlike GetPath, this ignores IsEmbedded and always combines the name under particlelib
      // with FileIO.PathCombine. A non-null _name again takes precedence over name.
      return FileIO.PathCombine("particlelib", _name ?? this.name ?? string.Empty);
    }

    /// <summary>
    /// Returns true without calling base.Rename when the emitter is active and its project is not
    /// read-only, or when it is embedded. A null project counts as not read-only, because the ?.
    /// test yields null rather than true.
    /// </summary>
    protected override bool Rename(string _newName)
    {
      // Fixes #98216 (Renaming the currently active particle causes the editor to crash)
      // Fixes #115724 - Not renaming the .yy particle file that has a particle system under another file
      return ((this.IsActive && this.project?.isReadOnly != true) || this.IsEmbedded) ? true : base.Rename(_newName);
    }
  #endregion


  /// <summary>
  /// Copies values from other by reflection over the public instance properties declared on
  /// GMPSEmitter. DeclaredOnly leaves out inherited ones such as name. When _linkedPropsOnly is
  /// false, linkedEmitter itself is among the properties copied.
  /// </summary>
  internal void CopyFrom(GMPSEmitter other, bool _linkedPropsOnly = false)
  {
    // Copy all public writeable properties - this is done since we can't MemberwiseClone easily to cross
    // inherit copy everything that can be set.
    foreach (var property in typeof(GMPSEmitter).GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Instance))
    {
      // With _linkedPropsOnly set, only properties tagged LinkedProperty pass. Otherwise every
      // declared public property is considered.
      if (!_linkedPropsOnly || property.IsDefined(typeof(LinkedPropertyAttribute)))
      {
        try
        {
          // Read-only properties such as IsLinkedEmitter, IsEmbedded and IsGMPreset have no setter
          // and are skipped here.
          if (property.SetMethod != null)
          {
            // The value is read through other's getters, so if other is itself linked, the values
            // come from its target.
            var value = property.GetValue(other);
            // The value is written through this emitter's setters, so their side effects run:
            // spriteId and texture may clear each other, and outside loading the spawn setters
            // recompute the preset names.
            property.SetValue(this, value);
          }
        }
        catch (Exception e)
        {
          // A failing property is only written to the console and skipped. The remaining
          // properties are still copied, and the method returns normally after a partial copy.
          Console.WriteLine("GPSEmitter:CopyFrom: {0}", e.Message);
        }
      }
    }
  }

  /// <summary>
  /// base.PostDeserialise runs first. The linked-emitter listener is then registered with null as
  /// the old target, reading mLinkedEmitter directly.
  /// </summary>
  public override void PostDeserialise(GMProject _project)
  {
      base.PostDeserialise(_project);

      SetReferencedResourceListener(null, this.mLinkedEmitter, LinkedEmitterChanged);
  }
}
}
