/*
 * Defines a particle emitter resource whose settings are edited in the inspector and serialised
 * through data contracts and Json.NET. Emitter settings such as mode, delays, intervals and the
 * region belong to each emitter. Every property marked LinkedProperty is read from and written to
 * the emitter in linkedEmitter whenever one is set, so several emitters can share one set of
 * particle values. While the resource is active, the sprite and built-in texture setters keep
 * those two mutually exclusive, and spawn targets from another project also have their names
 * stored. CopyFrom copies values by reflection and preserves the shared values when a link is
 * removed; PostDeserialise re-registers the link listener after loading.
 */
using System;
using System.Runtime.Serialization;

using GMSCLibrary23;
using SolbeTec.Inspector23;
using System.Reflection;
using Newtonsoft.Json;
using SolbeTec.ResourcesNOV23.Database;
using SolbeTec.ResourcesNOV23.FastSerialisation;

namespace SolbeTec.ResourcesNOV23
{
  /// <summary>
  /// Every property stores its value through the helper calls GetValue, SetValueAndThrowChange or
  /// UpdateResourceReference, passing its own property name as a string. That string is regionW or
  /// regionH for the two properties backed by mRegionWidth and mRegionHeight.
  /// </summary>
  [InspectableClass]
  [DataContract]
  public class GMPSEmitter : ResourceBase
  {
    /// <summary>
    /// Json.NET calls a method named ShouldSerialize plus a property name to decide whether to
    /// write that property. Here spawnOnDeathId is written only while no preset name is recorded;
    /// when the target comes from another project, spawnOnDeathGMPreset carries its name instead.
    /// This checks this emitter's own field, even when the emitter is linked.
    /// </summary>
    public bool ShouldSerializespawnOnDeathId()
    {
      return mSpawnOnDeathGMPreset == null;
    }

    /// <summary>
    /// Same rule for spawnOnUpdateId: the id is written only while mSpawnOnUpdateGMPreset is null.
    /// </summary>
    public bool ShouldSerializespawnOnUpdateId()
    {
      return mSpawnOnUpdateGMPreset == null;
    }

    /// <summary>
    /// True when the parent is anything other than a GMProject, including a null parent, so an
    /// emitter held by another resource counts as embedded. GetPath and Rename both depend on this.
    /// </summary>
    public bool IsEmbedded
    {
      get
      {
        return !(parent is GMProject);
      }
    }

    /// <summary>
    /// True when the emitter's project is not the one ProjectInfo.Current reports. The spawn
    /// setters use this to decide whether to record the target's name as a preset name.
    /// </summary>
    public bool IsGMPreset
    {
      get
      {
        return project != ProjectInfo.Current;
      }
    }

    /// <summary>
    /// A top-level emitter maps to its name plus ".yy", so name Fire gives Fire.yy, and a non-null
    /// _name overrides the current name. An embedded emitter gets an empty path. With no override
    /// and a null name, the result is just ".yy".
    /// </summary>
    public override string GetPath(string _name = null)
    {
      string result;

      if (!IsEmbedded)
        result = (_name ?? name ?? string.Empty) + ".yy";
      else
        result = string.Empty;

      return result;
    }

    /// <summary>
    /// Combines particlelib with the override or current name; unlike GetPath it does not check
    /// IsEmbedded, so embedded emitters still get a directory string.
    /// </summary>
    public override string GetDirectory(string _name = null) => FileIO.PathCombine("particlelib", _name ?? name ?? string.Empty);

    /// <summary>
    /// Reports success without renaming in three cases: the resource is inactive, its project is
    /// read-only, or it is embedded. A null project does not count as read-only, because the
    /// null-conditional comparison yields false. Only a top-level emitter in a writable project
    /// reaches the base rename.
    /// </summary>
    protected override bool Rename(string _newName)
    {
      if(!IsActive || project?.isReadOnly == true)
      {
        return true;
      }

      // GetPath gives embedded emitters an empty path, so there is no file name to change for
      // them.
      if (IsEmbedded)
        return true;

      return base.Rename(_newName);
    }

    /// <summary>
    /// Backing fields for per-emitter settings, which are never forwarded to a link. mLinkedEmitter
    /// is changed only through the linkedEmitter setter and PostDeserialise, so the change listener
    /// stays attached to the current link.
    /// </summary>
    private GMPSEmitter mLinkedEmitter;
    private bool mLocked;
    private ePSysEmitMode mMode;
    private float mEmitDelayMin;
    private float mEmitDelayMax;
    private ePSEmitterTimeUnits mEmitDelayUnits;
    private float mEmitIntervalMin;
    private float mEmitIntervalMax;
    private ePSEmitterTimeUnits mEmitIntervalUnits;
    private ePSysDistribution mDistribution;
    private ePSysEmitterShape mShape;
    private float mRegionX;
    private float mRegionY;
    private string mGMPresetName;

    /// <summary>
    /// The built-in texture a new emitter starts with; the spriteId setter restores it when a
    /// sprite is cleared while the texture is None.
    /// </summary>
    private const ePSysTexture kDefaultTexture = ePSysTexture.Sphere;

    /// <summary>
    /// Starting values for a new emitter, for example one particle per emit and a 64 by 64 region;
    /// CopyFrom replaces them through the setters.
    /// </summary>
    private bool mEnabled = true;
    private bool mEditorDrawShape = true;
    private uint mEditorColour = 0x40ffffff;
    private int mEmitCount = 1;

    private float mRegionWidth = 64.0f;
    private float mRegionHeight = 64.0f;

    private ePSysTexture mTexture = kDefaultTexture;
    private bool mSpriteStretch = true;
    private float mHeadPosition;
    private bool mSpriteAnimate;
    private bool mSpriteRandom;
    private bool mAdditiveBlend;

    private uint mStartColour = 0xffffffff;
    private uint mMidColour = 0xffffffff;
    private uint mEndColour = 0xffffffff;

    /// <summary>
    /// Lifetime and speed start as fixed ranges, 80 to 80 and 5 to 5, because min and max are
    /// equal.
    /// </summary>
    private float mLifetimeMin = 80.0f;
    private float mLifetimeMax = 80.0f;

    private float mScaleX = 1.0f;
    private float mScaleY = 1.0f;

    private float mSizeMin = 1.0f;
    private float mSizeMax = 1.0f;
    private float mSizeIncrease;
    private float mSizeWiggle;

    private float mSpeedMin = 5.0f;
    private float mSpeedMax = 5.0f;
    private float mSpeedIncrease;
    private float mSpeedWiggle;

    private float mGravityForce;
    /// <summary>
    /// Gravity direction starts at 270, while gravity force starts at zero.
    /// </summary>
    private float mGravityDirection = 270.0f;

    /// <summary>
    /// The direction range starts at 80 to 100, a spread of 20 centred on 90.
    /// </summary>
    private float mDirectionMin = 80.0f;
    private float mDirectionMax = 100.0f;
    private float mDirectionIncrease;
    private float mDirectionWiggle;

    private float mOrientationMin;
    private float mOrientationMax;
    private float mOrientationIncrease;
    private float mOrientationWiggle;
    private bool mOrientationRelativeToMotion;

    /// <summary>
    /// Backing field for spriteId. Writing it directly bypasses the reference update and the
    /// texture exclusion that the setter performs.
    /// </summary>
    public GMSprite mSprite;

    /// <summary>
    /// Both spawn counts start at one. The inspector limits them to 0 through 100 for death and 0
    /// through 10 for update, but the setters do not clamp.
    /// </summary>
    private int mSpawnOnDeathCount = 1;
    private int mSpawnOnUpdateCount = 1;

    [DataMember]
    [JsonConverter(typeof(ResourceLinkConverter))]
    [GMSCSymbolicLink(typeof(SolbeTec.ResourcesNOV23.FastSerialisation.ResourceSymbolicLink))]
    [Inspectable("PSEmitter_Presets", null, 0x49, CustomLayout = "Inspector_Particle_Presets", AllowCoalesce = false, Category = "Inspector_Category_Library", Order = 200)]
    public GMPSEmitter linkedEmitter
    {
      // Returns only this emitter's own link; it does not follow the linked emitter's link.
      get
      {
        return this.GetValue<GMPSEmitter>(mLinkedEmitter, "linkedEmitter");
      }
      set
      {
        // The previous link is saved before the reference changes, because it is needed both to
        // move the listener and to copy values when unlinking.
        GMPSEmitter oldLinkedEmitter = mLinkedEmitter;
        this.UpdateResourceReference<GMPSEmitter>(value, ref mLinkedEmitter, "linkedEmitter");
        // Moves the LinkedEmitterChanged listener from the old link to the new one, so only
        // changes on the current link are re-raised on this emitter.
        this.SetReferencedResourceListener(oldLinkedEmitter, mLinkedEmitter, this.LinkedEmitterChanged, null);

        // When a link is removed outside loading, the shared values are copied from the old link
        // with _linkedPropsOnly true. The emitter then keeps the values it showed through the link
        // instead of returning to its own older fields. Switching between links or linking for the
        // first time copies nothing.
        if(!ProjectInfo.IsLoading && oldLinkedEmitter != null && value == null)
        {
          this.CopyFrom(oldLinkedEmitter, true);
        }
      }
    }

    /// <summary>
    /// Reads the backing field directly rather than the linkedEmitter property.
    /// </summary>
    public bool IsLinkedEmitter
    {
      get
      {
        return mLinkedEmitter != null;
      }
    }

    /// <summary>
    /// Re-raises each change on the linked emitter under the same property name, so listeners of
    /// this emitter learn about shared values changed elsewhere.
    /// </summary>
    private void LinkedEmitterChanged(object _sender, string _property)
    {
      this.Throw_Change(_property, null, false);
    }

    /// <summary>
    /// Properties from here down to GMPresetName lack LinkedProperty. They are never forwarded to a
    /// link, and they are not copied when a link is removed.
    /// </summary>
    [DataMember]
    [Inspectable("PSEmitter_Enabled", null, 0x69, Category = "Inspector_Category_EmitterSettings", Order = 100)]
    public bool enabled
    {
      get
      {
        return this.GetValue<bool>(mEnabled, "enabled");
      }
      set
      {
        this.SetValueAndThrowChange<bool>(value, ref mEnabled, "enabled");
      }
    }

    /// <summary>
    /// Serialised, but it has no Inspectable attribute, so none of the inspector rows declared here
    /// shows it.
    /// </summary>
    [DataMember]
    public bool locked
    {
      get
      {
        return this.GetValue<bool>(mLocked, "locked");
      }
      set
      {
        this.SetValueAndThrowChange<bool>(value, ref mLocked, "locked");
      }
    }

    [DataMember]
    [Inspectable("ParticleEditor_DrawEmitterShape", null, 124, Category = "Inspector_Category_EmitterSettings", Order = 105)]
    public bool editorDrawShape
    {
      get
      {
        return this.GetValue<bool>(mEditorDrawShape, "editorDrawShape");
      }
      set
      {
        this.SetValueAndThrowChange<bool>(value, ref mEditorDrawShape, "editorDrawShape");
      }
    }

    [DataMember]
    [Inspectable("ParticleEditor_EmitterColor", null, 0x85, CustomLayout = "Inspector_Colour", Category = "Inspector_Category_EmitterSettings", Order = 110)]
    public uint editorColour
    {
      get
      {
        return this.GetValue<uint>(mEditorColour, "editorColour");
      }
      set
      {
        this.SetValueAndThrowChange<uint>(value, ref mEditorColour, "editorColour");
      }
    }

    [DataMember]
    [Inspectable("PSEmitter_Mode", null, 0x90, Category = "Inspector_Category_EmitterSettings", Order = 120)]
    public ePSysEmitMode mode
    {
      get
      {
        return this.GetValue<ePSysEmitMode>(mMode, "mode");
      }
      set
      {
        this.SetValueAndThrowChange<ePSysEmitMode>(value, ref mMode, "mode");
      }
    }

    /// <summary>
    /// Starts at 1. No range is declared, so neither the attribute nor the setter limits the value.
    /// </summary>
    [DataMember]
    [Inspectable("ParticleEditor_EmitterCount", null, 0x9a, Category = "Inspector_Category_EmitterSettings", Order = 130)]
    public int emitCount
    {
      get
      {
        return this.GetValue<int>(mEmitCount, "emitCount");
      }
      set
      {
        this.SetValueAndThrowChange<int>(value, ref mEmitCount, "emitCount");
      }
    }

    /// <summary>
    /// The delay min and max share the PSEmitter_Delay label and differ only in FieldName and
    /// Order, so the inspector shows them as a pair. The 0 to 99999 range is declared for the
    /// inspector only, and nothing here keeps min at or below max.
    /// </summary>
    [DataMember]
    [InspectableRange(LocalisedName = "PSEmitter_Delay", FieldName = "Inspector_Field_Min", WideField = true, Category = "Inspector_Category_EmitterSettings", MinRange = 0.0f, MaxRange = 99999.0f, Order = 131)]
    public float emitDelayMin
    {
      get
      {
        return this.GetValue<float>(mEmitDelayMin, "emitDelayMin");
      }
      set
      {
        this.SetValueAndThrowChange<float>(value, ref mEmitDelayMin, "emitDelayMin");
      }
    }

    [DataMember]
    [InspectableRange(LocalisedName = "PSEmitter_Delay", FieldName = "Inspector_Field_Max", WideField = true, Category = "Inspector_Category_EmitterSettings", MinRange = 0.0f, MaxRange = 99999.0f, Order = 132)]
    public float emitDelayMax
    {
      get
      {
        return this.GetValue<float>(mEmitDelayMax, "emitDelayMax");
      }
      set
      {
        this.SetValueAndThrowChange<float>(value, ref mEmitDelayMax, "emitDelayMax");
      }
    }

    /// <summary>
    /// One unit setting applies to both emitDelayMin and emitDelayMax.
    /// </summary>
    [DataMember]
    [Inspectable("PSEmitter_DelayUnits", null, 0xb7, Category = "Inspector_Category_EmitterSettings", Order = 133)]
    public ePSEmitterTimeUnits emitDelayUnits
    {
      get
      {
        return this.GetValue<ePSEmitterTimeUnits>(mEmitDelayUnits, "emitDelayUnits");
      }
      set
      {
        this.SetValueAndThrowChange<ePSEmitterTimeUnits>(value, ref mEmitDelayUnits, "emitDelayUnits");
      }
    }

    /// <summary>
    /// Uses the same pairing and range as the delay pair, with emitIntervalUnits following at Order
    /// 137.
    /// </summary>
    [DataMember]
    [InspectableRange(LocalisedName = "PSEmitter_EmitInterval", FieldName = "Inspector_Field_Min", WideField = true, Category = "Inspector_Category_EmitterSettings", MinRange = 0.0f, MaxRange = 99999.0f, Order = 135)]
    public float emitIntervalMin
    {
      get
      {
        return this.GetValue<float>(mEmitIntervalMin, "emitIntervalMin");
      }
      set
      {
        this.SetValueAndThrowChange<float>(value, ref mEmitIntervalMin, "emitIntervalMin");
      }
    }

    [DataMember]
    [InspectableRange(LocalisedName = "PSEmitter_EmitInterval", FieldName = "Inspector_Field_Max", WideField = true, Category = "Inspector_Category_EmitterSettings", MinRange = 0.0f, MaxRange = 99999.0f, Order = 136)]
    public float emitIntervalMax
    {
      get
      {
        return this.GetValue<float>(mEmitIntervalMax, "emitIntervalMax");
      }
      set
      {
        this.SetValueAndThrowChange<float>(value, ref mEmitIntervalMax, "emitIntervalMax");
      }
    }

    [DataMember]
    [Inspectable("PSEmitter_EmitIntervalUnits", null, 221, Category = "Inspector_Category_EmitterSettings", Order = 137)]
    public ePSEmitterTimeUnits emitIntervalUnits
    {
      get
      {
        return this.GetValue<ePSEmitterTimeUnits>(mEmitIntervalUnits, "emitIntervalUnits");
      }
      set
      {
        this.SetValueAndThrowChange<ePSEmitterTimeUnits>(value, ref mEmitIntervalUnits, "emitIntervalUnits");
      }
    }

    [DataMember]
    [Inspectable("PSEmitter_Distribution", null, 0xe8, Category = "Inspector_Category_EmitterSettings", Order = 140)]
    public ePSysDistribution distribution
    {
      get
      {
        return this.GetValue<ePSysDistribution>(mDistribution, "distribution");
      }
      set
      {
        this.SetValueAndThrowChange<ePSysDistribution>(value, ref mDistribution, "distribution");
      }
    }

    [DataMember]
    [Inspectable("PSEmitter_Shape", null, 0xf1, Category = "Inspector_Category_EmitterSettings", Order = 150)]
    public ePSysEmitterShape shape
    {
      get
      {
        return this.GetValue<ePSysEmitterShape>(mShape, "shape");
      }
      set
      {
        this.SetValueAndThrowChange<ePSysEmitterShape>(value, ref mShape, "shape");
      }
    }

    /// <summary>
    /// regionX and regionY give the centre of the region, because GetBounds subtracts half the
    /// width and height from them.
    /// </summary>
    [DataMember]
    [Inspectable("", null, 0xfc, FieldName = "Inspector_Field_X", Category = "Inspector_Category_EmitterSettings", Order = 160)]
    public float regionX
    {
      get
      {
        return this.GetValue<float>(mRegionX, "regionX");
      }
      set
      {
        this.SetValueAndThrowChange<float>(value, ref mRegionX, "regionX");
      }
    }

    [DataMember]
    [Inspectable("", null, 0x106, FieldName = "Inspector_Field_Y", Category = "Inspector_Category_EmitterSettings", Order = 170)]
    public float regionY
    {
      get
      {
        return this.GetValue<float>(mRegionY, "regionY");
      }
      set
      {
        this.SetValueAndThrowChange<float>(value, ref mRegionY, "regionY");
      }
    }

    /// <summary>
    /// Serialised and reported to the helpers as regionW, while the value is stored in
    /// mRegionWidth; regionH maps to mRegionHeight the same way.
    /// </summary>
    [DataMember]
    [Inspectable("", null, 0x110, FieldName = "Inspector_Field_Width", Category = "Inspector_Category_EmitterSettings", Order = 180)]
    public float regionW
    {
      get
      {
        return this.GetValue<float>(mRegionWidth, "regionW");
      }
      set
      {
        this.SetValueAndThrowChange<float>(value, ref mRegionWidth, "regionW");
      }
    }

    [DataMember]
    [Inspectable("", null, 0x11a, FieldName = "Inspector_Field_Height", Category = "Inspector_Category_EmitterSettings", Order = 190)]
    public float regionH
    {
      get
      {
        return this.GetValue<float>(mRegionHeight, "regionH");
      }
      set
      {
        this.SetValueAndThrowChange<float>(value, ref mRegionHeight, "regionH");
      }
    }

    /// <summary>
    /// Serialised, with no Inspectable attribute and no check on the value it stores.
    /// </summary>
    [DataMember]
    public string GMPresetName
    {
      get
      {
        return this.GetValue<string>(mGMPresetName, "GMPresetName");
      }
      set
      {
        this.SetValueAndThrowChange<string>(value, ref mGMPresetName, "GMPresetName");
      }
    }

    /// <summary>
    /// Converts the centre-based region into edges. With regionX 100, regionY 50 and the default 64
    /// by 64 size, left is 68, top is 18, right is 132 and bottom is 82. Right and bottom are left
    /// and top plus the size, so a negative width or height gives right less than left.
    /// </summary>
    public void GetBounds(out float _left, out float _top, out float _right, out float _bottom)
    {
      _left = this.regionX - (this.regionW * 0.5f);
      _top = this.regionY - (this.regionH * 0.5f);

      _right = _left + this.regionW;
      _bottom = _top + this.regionH;
    }

    /// <summary>
    /// First of the shared properties. Every property marked LinkedProperty reads and writes
    /// through linkedEmitter when one is set, and uses its own field only otherwise. Forwarding
    /// goes through the linked emitter's own property, so a chain of links resolves to the last
    /// emitter in the chain, and links must not form a loop.
    /// </summary>
    [DataMember]
    [LinkedProperty]
    [JsonConverter(typeof(ResourceLinkConverter))]
    [GMSCSymbolicLink(typeof(SolbeTec.ResourcesNOV23.FastSerialisation.ResourceSymbolicLink))]
    [InspectableAssetRef(typeof(GMSprite), "Inspector_AssetRefFW", Category = "Inspector_Category_Textures", CategoryIconStyle = "particle_link_icon", Order = 210)]
    public GMSprite spriteId
    {
      get
      {
        if(this.linkedEmitter != null)
          return this.linkedEmitter.spriteId;
        return this.GetValue<GMSprite>(mSprite, "spriteId");
      }
      set
      {
        // A write goes to the linked emitter and changes every emitter sharing that link, while
        // this emitter's own field stays as it was.
        if (linkedEmitter != null)
        {
          linkedEmitter.spriteId = value;
          return;
        }

        GMSprite oldSprite = mSprite;
        this.UpdateResourceReference<GMSprite>(value, ref mSprite, "spriteId");
        // Acts only while the resource is active and the sprite reference really changed; in any
        // other state, sprite and texture are stored without affecting each other. The cast to
        // object makes this a reference comparison. A new sprite clears the built-in texture, and
        // clearing the sprite restores the default texture if the texture is None.
        if(ResourceState.Active == State && (object)oldSprite != mSprite)
        {
          // Example: setting a sprite sets texture to None, and the texture setter sees None and
          // leaves the sprite alone. Clearing the sprite while the texture is None sets texture to
          // Sphere; that setter then sets spriteId to null, which finds the sprite already null
          // and stops.
          if(mSprite != null)
            this.texture = ePSysTexture.None;
          else if(this.texture == ePSysTexture.None)
            this.texture = kDefaultTexture;
        }
      }
    }

    /// <summary>
    /// None is the value kept while a sprite is assigned; otherwise the texture starts at
    /// kDefaultTexture.
    /// </summary>
    [DataMember]
    [LinkedProperty]
    [Inspectable("", null, 0x16b, Category = "Inspector_Category_Textures", CustomLayout = "Inspector_ParticleTexSelect", Order = 220)]
    public ePSysTexture texture
    {
      get
      {
        if (this.linkedEmitter != null)
          return this.linkedEmitter.texture;
        return this.GetValue<ePSysTexture>(mTexture, "texture");
      }
      set
      {
        if (this.linkedEmitter != null)
        {
          this.linkedEmitter.texture = value;
          return;
        }

        ePSysTexture oldTexture = mTexture;
        this.SetValueAndThrowChange<ePSysTexture>(value, ref mTexture, "texture");
        // Choosing any built-in texture while active clears the sprite, the other half of the
        // exclusion kept with spriteId. Setting None leaves the sprite in place, which lets the
        // spriteId setter set None without undoing its own change.
        if(ResourceState.Active == this.State && mTexture != oldTexture && mTexture != ePSysTexture.None)
        {
          this.spriteId = null;
        }
      }
    }

    [DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_Headposition", null, 0x17d, Category = "Inspector_Category_Textures", Order = 230)]
    public float headPosition
    {
      get
      {
        if (this.linkedEmitter != null)
          return this.linkedEmitter.headPosition;
        return this.GetValue<float>(mHeadPosition, "headPosition");
      }
      set
      {
        if (this.linkedEmitter != null)
        {
          this.linkedEmitter.headPosition = value;
          return;
        }
        
        this.SetValueAndThrowChange<float>(value, ref mHeadPosition, "headPosition");
      }
    }

    [DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_SpriteAnimate", null, 0x18a, Category = "Inspector_Category_Textures", Order = 232)]
    public bool spriteAnimate
    {
      get
      {
        if (this.linkedEmitter != null)
          return this.linkedEmitter.spriteAnimate;
        return this.GetValue<bool>(mSpriteAnimate, "spriteAnimate");
      }
      set
      {
        if (this.linkedEmitter != null)
        {
          this.linkedEmitter.spriteAnimate = value;
          return;
        }
        
        this.SetValueAndThrowChange<bool>(value, ref mSpriteAnimate, "spriteAnimate");
      }
    }

    /// <summary>
    /// Starts true, unlike spriteAnimate and spriteRandom, which start false.
    /// </summary>
    [DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_SpriteStretch", null, 0x197, Category = "Inspector_Category_Textures", SameLine = true, Order = 234)]
    public bool spriteStretch
    {
      get
      {
        if (this.linkedEmitter != null)
          return this.linkedEmitter.spriteStretch;
        return this.GetValue<bool>(mSpriteStretch, "spriteStretch");
      }
      set
      {
        if (this.linkedEmitter != null)
        {
          this.linkedEmitter.spriteStretch = value;
          return;
        }
        
        this.SetValueAndThrowChange<bool>(value, ref mSpriteStretch, "spriteStretch");
      }
    }

    [DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_SpriteRandom", null, 0x1a4, Category = "Inspector_Category_Textures", Order = 236)]
    public bool spriteRandom
    {
      get
      {
        if (this.linkedEmitter != null)
          return this.linkedEmitter.spriteRandom;
        return this.GetValue<bool>(mSpriteRandom, "spriteRandom");
      }
      set
      {
        if (this.linkedEmitter != null)
        {
          this.linkedEmitter.spriteRandom = value;
          return;
        }
        
        this.SetValueAndThrowChange<bool>(value, ref mSpriteRandom, "spriteRandom");
      }
    }
    

    /// <summary>
    /// Start, mid and end colours all start at 0xffffffff. They share the ParticleTypeEditor_Color
    /// label and category, ordered 240, 250 and 260.
    /// </summary>
    [DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_Color", null, 0x1b3, CustomLayout = "Inspector_Colour", Category = "ParticleTypeEditor_Color", CategoryIconStyle = "particle_link_icon", Order = 240)]
    public uint startColour
    {
      get
      {
        if (this.linkedEmitter != null)
          return this.linkedEmitter.startColour;
        return this.GetValue<uint>(mStartColour, "startColour");
      }
      set
      {
        if (this.linkedEmitter != null)
        {
          this.linkedEmitter.startColour = value;
          return;
        }
        
        this.SetValueAndThrowChange<uint>(value, ref mStartColour, "startColour");
      }
    }

    [DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_Color", null, 0x1c1, CustomLayout = "Inspector_Colour", Category = "ParticleTypeEditor_Color", SameLine = true, Order = 250)]
    public uint midColour
    {
      get
      {
        if (this.linkedEmitter != null)
          return this.linkedEmitter.midColour;
        return this.GetValue<uint>(mMidColour, "midColour");
      }
      set
      {
        if (this.linkedEmitter != null)
        {
          this.linkedEmitter.midColour = value;
          return;
        }
        
        this.SetValueAndThrowChange<uint>(value, ref mMidColour, "midColour");
      }
    }

    [DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_Color", null, 0x1ce, CustomLayout = "Inspector_Colour", Category = "ParticleTypeEditor_Color", SameLine = true, Order = 260)]
    public uint endColour
    {
      get
      {
        if (this.linkedEmitter != null)
          return this.linkedEmitter.endColour;
        return this.GetValue<uint>(mEndColour, "endColour");
      }
      set
      {
        if (this.linkedEmitter != null)
        {
          this.linkedEmitter.endColour = value;
          return;
        }
        
        this.SetValueAndThrowChange<uint>(value, ref mEndColour, "endColour");
      }
    }

    [DataMember]
    [LinkedProperty]
    [Inspectable("PSEmitter_AdditiveBlend", null, 0x1db, Category = "ParticleTypeEditor_Color", Order = 270)]
    public bool additiveBlend
    {
      get
      {
        if (this.linkedEmitter != null)
          return this.linkedEmitter.additiveBlend;
        return this.GetValue<bool>(mAdditiveBlend, "additiveBlend");
      }
      set
      {
        if (this.linkedEmitter != null)
        {
          this.linkedEmitter.additiveBlend = value;
          return;
        }
        
        this.SetValueAndThrowChange<bool>(value, ref mAdditiveBlend, "additiveBlend");
      }
    }

    /// <summary>
    /// Lifetime, size, speed, direction and orientation each come as a min and max pair. Nothing
    /// here keeps min at or below max, and each side is forwarded on its own.
    /// </summary>
    [DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_Min", null, 0x1eb, Category = "ParticleTypeEditor_Life", CategoryIconStyle = "particle_link_icon", Order = 280)]
    public float lifetimeMin
    {
      get
      {
        if (this.linkedEmitter != null)
          return this.linkedEmitter.lifetimeMin;
        return this.GetValue<float>(mLifetimeMin, "lifetimeMin");
      }
      set
      {
        if (this.linkedEmitter != null)
        {
          this.linkedEmitter.lifetimeMin = value;
          return;
        }

        this.SetValueAndThrowChange<float>(value, ref mLifetimeMin, "lifetimeMin");
      }
    }

    [DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_Max", null, 0x1f8, Category = "ParticleTypeEditor_Life", Order = 290)]
    public float lifetimeMax
    {
      get
      {
        if (this.linkedEmitter != null)
          return this.linkedEmitter.lifetimeMax;
        return this.GetValue<float>(mLifetimeMax, "lifetimeMax");
      }
      set
      {
        if (this.linkedEmitter != null)
        {
          this.linkedEmitter.lifetimeMax = value;
          return;
        }
        
        this.SetValueAndThrowChange<float>(value, ref mLifetimeMax, "lifetimeMax");
      }
    }

    /// <summary>
    /// Scale X and Y start at 1, and the scale, increase and gravity force fields step by 0.1 in
    /// the inspector.
    /// </summary>
    [DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_Scale", null, 0x205, FieldName = "Inspector_Field_X", Category = "ParticleTypeEditor_Scale", StepIncrement = 0.1f, CategoryIconStyle = "particle_link_icon", Order = 300)]
    public float scaleX
    {
      get
      {
        if (this.linkedEmitter != null)
          return this.linkedEmitter.scaleX;
        return this.GetValue<float>(mScaleX, "scaleX");
      }
      set
      {
        if (this.linkedEmitter != null)
        {
          this.linkedEmitter.scaleX = value;
          return;
        }
        
        this.SetValueAndThrowChange<float>(value, ref mScaleX, "scaleX");
      }
    }

    [DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_Scale", null, 0x211, FieldName = "Inspector_Field_Y", Category = "ParticleTypeEditor_Scale", StepIncrement = 0.1f, Order = 310)]
    public float scaleY
    {
      get
      {
        if (this.linkedEmitter != null)
          return this.linkedEmitter.scaleY;
        return this.GetValue<float>(mScaleY, "scaleY");
      }
      set
      {
        if (this.linkedEmitter != null)
        {
          this.linkedEmitter.scaleY = value;
          return;
        }
        
        this.SetValueAndThrowChange<float>(value, ref mScaleY, "scaleY");
      }
    }

    [DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_Min", null, 0x220, Category = "ParticleTypeEditor_Size", CategoryIconStyle = "particle_link_icon", Order = 320)]
    public float sizeMin
    {
      get
      {
        if (this.linkedEmitter != null)
          return this.linkedEmitter.sizeMin;
        return this.GetValue<float>(mSizeMin, "sizeMin");
      }
      set
      {
        if (this.linkedEmitter != null)
        {
          this.linkedEmitter.sizeMin = value;
          return;
        }
        
        this.SetValueAndThrowChange<float>(value, ref mSizeMin, "sizeMin");
      }
    }

    [DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_Max", null, 0x22d, Category = "ParticleTypeEditor_Size", CategoryIconStyle = "particle_link_icon", Order = 330)]
    public float sizeMax
    {
      get
      {
        if (this.linkedEmitter != null)
          return this.linkedEmitter.sizeMax;
        return this.GetValue<float>(mSizeMax, "sizeMax");
      }
      set
      {
        if (this.linkedEmitter != null)
        {
          this.linkedEmitter.sizeMax = value;
          return;
        }
        
        this.SetValueAndThrowChange<float>(value, ref mSizeMax, "sizeMax");
      }
    }

    [DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_Incement", null, 0x239, Category = "ParticleTypeEditor_Size", StepIncrement = 0.1f, Order = 340)]
    public float sizeIncrease
    {
      get
      {
        if (this.linkedEmitter != null)
          return this.linkedEmitter.sizeIncrease;
        return this.GetValue<float>(mSizeIncrease, "sizeIncrease");
      }
      set
      {
        if (this.linkedEmitter != null)
        {
          this.linkedEmitter.sizeIncrease = value;
          return;
        }
        
        this.SetValueAndThrowChange<float>(value, ref mSizeIncrease, "sizeIncrease");
      }
    }

    [DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_Wiggle", null, 0x245, Category = "ParticleTypeEditor_Size", StepIncrement = 0.1f, Order = 350)]
    public float sizeWiggle
    {
      get
      {
        if (this.linkedEmitter != null)
          return this.linkedEmitter.sizeWiggle;
        return this.GetValue<float>(mSizeWiggle, "sizeWiggle");
      }
      set
      {
        if (this.linkedEmitter != null)
        {
          this.linkedEmitter.sizeWiggle = value;
          return;
        }
        
        this.SetValueAndThrowChange<float>(value, ref mSizeWiggle, "sizeWiggle");
      }
    }

    [DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_Min", null, 0x254, Category = "ParticleTypeEditor_Speed", CategoryIconStyle = "particle_link_icon", Order = 360)]
    public float speedMin
    {
      get
      {
        if (this.linkedEmitter != null)
          return this.linkedEmitter.speedMin;
        return this.GetValue<float>(mSpeedMin, "speedMin");
      }
      set
      {
        if (this.linkedEmitter != null)
        {
          this.linkedEmitter.speedMin = value;
          return;
        }
        
        this.SetValueAndThrowChange<float>(value, ref mSpeedMin, "speedMin");
      }
    }

    [DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_Max", null, 0x261, Category = "ParticleTypeEditor_Speed", Order = 370)]
    public float speedMax
    {
      get
      {
        if (this.linkedEmitter != null)
          return this.linkedEmitter.speedMax;
        return this.GetValue<float>(mSpeedMax, "speedMax");
      }
      set
      {
        if (this.linkedEmitter != null)
        {
          this.linkedEmitter.speedMax = value;
          return;
        }
        
        this.SetValueAndThrowChange<float>(value, ref mSpeedMax, "speedMax");
      }
    }

    [DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_Incement", null, 0x26d, Category = "ParticleTypeEditor_Speed", StepIncrement = 0.1f, Order = 380)]
    public float speedIncrease
    {
      get
      {
        if (this.linkedEmitter != null)
          return this.linkedEmitter.speedIncrease;
        return this.GetValue<float>(mSpeedIncrease, "speedIncrease");
      }
      set
      {
        if (this.linkedEmitter != null)
        {
          this.linkedEmitter.speedIncrease = value;
          return;
        }
        
        this.SetValueAndThrowChange<float>(value, ref mSpeedIncrease, "speedIncrease");
      }
    }

    [DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_Wiggle", null, 0x279, Category = "ParticleTypeEditor_Speed", Order = 390)]
    public float speedWiggle
    {
      get
      {
        if (this.linkedEmitter != null)
          return this.linkedEmitter.speedWiggle;
        return this.GetValue<float>(mSpeedWiggle, "speedWiggle");
      }
      set
      {
        if (this.linkedEmitter != null)
        {
          this.linkedEmitter.speedWiggle = value;
          return;
        }
        
        this.SetValueAndThrowChange<float>(value, ref mSpeedWiggle, "speedWiggle");
      }
    }

    [DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_GravityForce", null, 0x287, Category = "ParticleTypeEditor_Gravity", StepIncrement = 0.1f, CategoryIconStyle = "particle_link_icon", Order = 400)]
    public float gravityForce
    {
      get
      {
        if (this.linkedEmitter != null)
          return this.linkedEmitter.gravityForce;
        return this.GetValue<float>(mGravityForce, "gravityForce");
      }
      set
      {
        if (this.linkedEmitter != null)
        {
          this.linkedEmitter.gravityForce = value;
          return;
        }
        
        this.SetValueAndThrowChange<float>(value, ref mGravityForce, "gravityForce");
      }
    }

    /// <summary>
    /// Uses the rotation gadget layout, like the direction and orientation min and max, and starts
    /// at 270.
    /// </summary>
    [DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_GravityDir", null, 0x293, Category = "ParticleTypeEditor_Gravity", CustomLayout = "Inspector_RotationGadget", Order = 410)]
    public float gravityDirection
    {
      get
      {
        if (this.linkedEmitter != null)
          return this.linkedEmitter.gravityDirection;
        return this.GetValue<float>(mGravityDirection, "gravityDirection");
      }
      set
      {
        if (this.linkedEmitter != null)
        {
          this.linkedEmitter.gravityDirection = value;
          return;
        }
        
        this.SetValueAndThrowChange<float>(value, ref mGravityDirection, "gravityDirection");
      }
    }

    [DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_Min", null, 0x2a1, CustomLayout = "Inspector_RotationGadget", Category = "ParticleTypeEditor_Direction", CategoryIconStyle = "particle_link_icon", Order = 420)]
    public float directionMin
    {
      get
      {
        if (this.linkedEmitter != null)
          return this.linkedEmitter.directionMin;
        return this.GetValue<float>(mDirectionMin, "directionMin");
      }
      set
      {
        if (this.linkedEmitter != null)
        {
          this.linkedEmitter.directionMin = value;
          return;
        }
        
        this.SetValueAndThrowChange<float>(value, ref mDirectionMin, "directionMin");
      }
    }

    [DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_Max", null, 0x2ad, CustomLayout = "Inspector_RotationGadget", Category = "ParticleTypeEditor_Direction", Order = 430)]
    public float directionMax
    {
      get
      {
        if (this.linkedEmitter != null)
          return this.linkedEmitter.directionMax;
        return this.GetValue<float>(mDirectionMax, "directionMax");
      }
      set
      {
        if (this.linkedEmitter != null)
        {
          this.linkedEmitter.directionMax = value;
          return;
        }
        
        this.SetValueAndThrowChange<float>(value, ref mDirectionMax, "directionMax");
      }
    }

    [DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_Incement", null, 0x2b9, Category = "ParticleTypeEditor_Direction", StepIncrement = 0.1f, Order = 440)]
    public float directionIncrease
    {
      get
      {
        if (this.linkedEmitter != null)
          return this.linkedEmitter.directionIncrease;
        return this.GetValue<float>(mDirectionIncrease, "directionIncrease");
      }
      set
      {
        if (this.linkedEmitter != null)
        {
          this.linkedEmitter.directionIncrease = value;
          return;
        }
        
        this.SetValueAndThrowChange<float>(value, ref mDirectionIncrease, "directionIncrease");
      }
    }

    [DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_Wiggle", null, 0x2c5, Category = "ParticleTypeEditor_Direction", Order = 450)]
    public float directionWiggle
    {
      get
      {
        if (this.linkedEmitter != null)
          return this.linkedEmitter.directionWiggle;
        return this.GetValue<float>(mDirectionWiggle, "directionWiggle");
      }
      set
      {
        if (this.linkedEmitter != null)
        {
          this.linkedEmitter.directionWiggle = value;
          return;
        }
        
        this.SetValueAndThrowChange<float>(value, ref mDirectionWiggle, "directionWiggle");
      }
    }

    [DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_Min", null, 0x2d3, CustomLayout = "Inspector_RotationGadget", Category = "ParticleTypeEditor_Orientation", CategoryIconStyle = "particle_link_icon", Order = 460)]
    public float orientationMin
    {
      get
      {
        if (this.linkedEmitter != null)
          return this.linkedEmitter.orientationMin;
        return this.GetValue<float>(mOrientationMin, "orientationMin");
      }
      set
      {
        if (this.linkedEmitter != null)
        {
          this.linkedEmitter.orientationMin = value;
          return;
        }
        
        this.SetValueAndThrowChange<float>(value, ref mOrientationMin, "orientationMin");
      }
    }

    [DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_Max", null, 0x2df, CustomLayout = "Inspector_RotationGadget", Category = "ParticleTypeEditor_Orientation", Order = 470)]
    public float orientationMax
    {
      get
      {
        if (this.linkedEmitter != null)
          return this.linkedEmitter.orientationMax;
        return this.GetValue<float>(mOrientationMax, "orientationMax");
      }
      set
      {
        if (this.linkedEmitter != null)
        {
          this.linkedEmitter.orientationMax = value;
          return;
        }
        
        this.SetValueAndThrowChange<float>(value, ref mOrientationMax, "orientationMax");
      }
    }

    [DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_Incement", null, 0x2eb, Category = "ParticleTypeEditor_Orientation", StepIncrement = 0.1f, Order = 480)]
    public float orientationIncrease
    {
      get
      {
        if (this.linkedEmitter != null)
          return this.linkedEmitter.orientationIncrease;
        return this.GetValue<float>(mOrientationIncrease, "orientationIncrease");
      }
      set
      {
        if (this.linkedEmitter != null)
        {
          this.linkedEmitter.orientationIncrease = value;
          return;
        }
        
        this.SetValueAndThrowChange<float>(value, ref mOrientationIncrease, "orientationIncrease");
      }
    }

    [DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_Wiggle", null, 0x2f7, Category = "ParticleTypeEditor_Orientation", Order = 490)]
    public float orientationWiggle
    {
      get
      {
        if (this.linkedEmitter != null)
          return this.linkedEmitter.orientationWiggle;
        return this.GetValue<float>(mOrientationWiggle, "orientationWiggle");
      }
      set
      {
        if (this.linkedEmitter != null)
        {
          this.linkedEmitter.orientationWiggle = value;
          return;
        }
        
        this.SetValueAndThrowChange<float>(value, ref mOrientationWiggle, "orientationWiggle");
      }
    }

    /// <summary>
    /// Order 475 places it between orientationMax at 470 and orientationIncrease at 480, even
    /// though it is declared after orientationWiggle.
    /// </summary>
    [DataMember]
    [LinkedProperty]
    [Inspectable("ParticleTypeEditor_Relative", null, 0x305, Category = "ParticleTypeEditor_Orientation", Order = 475)]
    public bool orientationRelative
    {
      get
      {
        if (this.linkedEmitter != null)
          return this.linkedEmitter.orientationRelative;
        return this.GetValue<bool>(mOrientationRelativeToMotion, "orientationRelative");
      }
      set
      {
        if (this.linkedEmitter != null)
        {
          this.linkedEmitter.orientationRelative = value;
          return;
        }
        
        this.SetValueAndThrowChange<bool>(value, ref mOrientationRelativeToMotion, "orientationRelative");
      }
    }

    /// <summary>
    /// Spawn targets are held as emitter references. The matching name fields record the target's
    /// name when it comes from another project, and those names decide whether Json.NET writes the
    /// ids.
    /// </summary>
    private GMPSEmitter mSpawnOnDeath;
    private string mSpawnOnDeathGMPreset;
    private GMPSEmitter mSpawnOnUpdate;
    private string mSpawnOnUpdateGMPreset;

    [DataMember]
    [LinkedProperty]
    [JsonConverter(typeof(ResourceLinkConverter))]
    [GMSCSymbolicLink(typeof(SolbeTec.ResourcesNOV23.FastSerialisation.ResourceSymbolicLink))]
    [InspectableAssetRef(typeof(GMPSEmitter), "Inspector_AssetRefFW", LocalisedName = "ParticleTypeEditor_SpawnDeath", CustomLayout = "Inspector_AssetRef_Particles", Category = "ParticleTypeEditor_Subparticles", CategoryIconStyle = "particle_link_icon", Order = 600)]
    public GMPSEmitter spawnOnDeathId
    {
      get
      {
        // Follows the link like the other shared properties, so emitters sharing a link also share
        // their spawn targets.
        if (this.linkedEmitter != null)
          return this.linkedEmitter.spawnOnDeathId;
        return this.GetValue<GMPSEmitter>(mSpawnOnDeath, "spawnOnDeathId");
      }
      set
      {
        if (this.linkedEmitter != null)
        {
          this.linkedEmitter.spawnOnDeathId = value;
          return;
        }

        // Outside loading, the preset name is recomputed for the new target, and a null name lets
        // ShouldSerializespawnOnDeathId write the id again. During loading this step is skipped,
        // so a preset name read from data is not overwritten.
        if(!ProjectInfo.IsLoading)
        {
          // For example, a target named Sparks from another project stores Sparks, while a target
          // from the current project, or null, stores null.
          this.spawnOnDeathGMPreset = value?.IsGMPreset == true ? value.name : null;
        }
        this.UpdateResourceReference<GMPSEmitter>(value, ref mSpawnOnDeath, "spawnOnDeathId");
      }
    }

    [DataMember]
    [LinkedProperty]
    public string spawnOnDeathGMPreset
    {
      get
      {
        // Unlike the other linked getters, this reads the linked emitter's field directly, so it
        // looks one link step away instead of following a chain. The setter still forwards through
        // the property.
        if (this.linkedEmitter != null)
          return this.linkedEmitter.mSpawnOnDeathGMPreset;
        return this.GetValue<string>(mSpawnOnDeathGMPreset, "spawnOnDeathGMPreset");
      }
      set
      {
        if (this.linkedEmitter != null)
        {
          this.linkedEmitter.spawnOnDeathGMPreset = value;
          return;
        }
        
        this.SetValueAndThrowChange<string>(value, ref mSpawnOnDeathGMPreset, "spawnOnDeathGMPreset");
      }
    }

    [DataMember]
    [LinkedProperty]
    [InspectableRange(LocalisedName = "ParticleEditor_EmitterCount", Category = "ParticleTypeEditor_Subparticles", MinRange = 0.0f, MaxRange = 100.0f, Order = 610)]
    public int spawnOnDeathCount
    {
      get
      {
        if (this.linkedEmitter != null)
          return this.linkedEmitter.spawnOnDeathCount;
        return this.GetValue<int>(mSpawnOnDeathCount, "spawnOnDeathCount");
      }
      set
      {
        if (this.linkedEmitter != null)
        {
          this.linkedEmitter.spawnOnDeathCount = value;
          return;
        }
        
        this.SetValueAndThrowChange<int>(value, ref mSpawnOnDeathCount, "spawnOnDeathCount");
      }
    }

    [DataMember]
    [LinkedProperty]
    [JsonConverter(typeof(ResourceLinkConverter))]
    [GMSCSymbolicLink(typeof(SolbeTec.ResourcesNOV23.FastSerialisation.ResourceSymbolicLink))]
    [InspectableAssetRef(typeof(GMPSEmitter), "Inspector_AssetRefFW", LocalisedName = "ParticleTypeEditor_SpawnUpdate", CustomLayout = "Inspector_AssetRef_Particles", Category = "ParticleTypeEditor_Subparticles", Order = 620)]
    public GMPSEmitter spawnOnUpdateId
    {
      get
      {
        if (this.linkedEmitter != null)
          return this.linkedEmitter.spawnOnUpdateId;
        return this.GetValue<GMPSEmitter>(mSpawnOnUpdate, "spawnOnUpdateId");
      }
      set
      {
        if (this.linkedEmitter != null)
        {
          this.linkedEmitter.spawnOnUpdateId = value;
          return;
        }

        // Same rule as spawnOnDeathId: only a target from another project leaves a name, and
        // loading keeps the name already stored.
        if(!ProjectInfo.IsLoading)
        {
          this.spawnOnUpdateGMPreset = value?.IsGMPreset == true ? value.name : null;
        }
        this.UpdateResourceReference<GMPSEmitter>(value, ref mSpawnOnUpdate, "spawnOnUpdateId");
      }
    }

    [DataMember]
    [LinkedProperty]
    public string spawnOnUpdateGMPreset
    {
      get
      {
        // Reads the linked emitter's field one step away, the same way spawnOnDeathGMPreset does.
        if (this.linkedEmitter != null)
          return this.linkedEmitter.mSpawnOnUpdateGMPreset;
        return this.GetValue<string>(mSpawnOnUpdateGMPreset, "spawnOnUpdateGMPreset");
      }
      set
      {
        if (this.linkedEmitter != null)
        {
          this.linkedEmitter.spawnOnUpdateGMPreset = value;
          return;
        }
        
        this.SetValueAndThrowChange<string>(value, ref mSpawnOnUpdateGMPreset, "spawnOnUpdateGMPreset");
      }
    }

    [DataMember]
    [LinkedProperty]
    [InspectableRange(LocalisedName = "ParticleEditor_EmitterCount", Category = "ParticleTypeEditor_Subparticles", MinRange = 0.0f, MaxRange = 10.0f, Order = 630)]
    public int spawnOnUpdateCount
    {
      get
      {
        if (this.linkedEmitter != null)
          return this.linkedEmitter.spawnOnUpdateCount;
        return this.GetValue<int>(mSpawnOnUpdateCount, "spawnOnUpdateCount");
      }
      set
      {
        if (this.linkedEmitter != null)
        {
          this.linkedEmitter.spawnOnUpdateCount = value;
          return;
        }
        
        this.SetValueAndThrowChange<int>(value, ref mSpawnOnUpdateCount, "spawnOnUpdateCount");
      }
    }

    /// <summary>
    /// Copies each public instance property declared on GMPSEmitter from the getter on other to the
    /// setter on this. Setter side effects such as forwarding to a link, the sprite and texture
    /// exclusion and change notifications all run. With _linkedPropsOnly, only LinkedProperty
    /// members are copied, leaving linkedEmitter and per-emitter settings untouched. A full copy
    /// also sets linkedEmitter, and reflection does not guarantee property order, so linked values
    /// set after it are written to the new link.
    /// </summary>
    internal void CopyFrom(GMPSEmitter other, bool _linkedPropsOnly = false)
    {
      // DeclaredOnly leaves out anything inherited from ResourceBase, so only members declared in
      // this class are copied.
      BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;
      var propInfos = typeof(GMPSEmitter).GetProperties(flags);
      foreach (PropertyInfo info in propInfos)
      {
        if(!_linkedPropsOnly || info.IsDefined(typeof(LinkedPropertyAttribute)))
        {
          try
          {
            // Read-only properties such as IsEmbedded, IsGMPreset and IsLinkedEmitter have no
            // setter and are skipped.
            if(info.SetMethod != null)
            {
              // Reads through other's getter, so when other is linked, the value comes from its
              // link rather than its own field.
              var val = info.GetValue(other);
              info.SetValue(this, val);
            }
          }
          catch(Exception e)
          {
            // A failure on one property is written to the console and the loop continues. A copy
            // can therefore finish with only some properties transferred, and no error reaches the
            // caller.
            Console.WriteLine("GPSEmitter:CopyFrom: {0}", e.Message);
          }
        }
      }
    }
    /// <summary>
    /// The base post-deserialisation runs first. The listener is then registered on the loaded link
    /// with no previous emitter to detach, so a loaded emitter re-raises its link's changes in the
    /// same way as one linked through the setter.
    /// </summary>
    public override void PostDeserialise(GMProject _project)
    {
      base.PostDeserialise(_project);
      SetReferencedResourceListener(null, mLinkedEmitter, LinkedEmitterChanged, null);
    }
  }
}
