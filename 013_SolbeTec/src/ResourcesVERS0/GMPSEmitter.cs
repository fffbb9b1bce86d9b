/*
 * Holds the settings of a particle emitter resource. The emitter either has its own file under
 * particlelib or is embedded in another resource. Each property marked LinkedProperty reads from
 * and writes to the emitter named by linkedEmitter whenever that is set, and uses its own backing
 * field otherwise; the other properties always use their own field. Assigning linkedEmitter moves
 * a change listener from the old target to the new one, and clearing the link copies the target's
 * linked values back into this emitter through CopyFrom. PostDeserialise attaches that listener
 * for a link read from disk. On an active emitter, texture and spriteId each reset the other when
 * changed.
 */
using System;
using System.Linq;
using GMSCLibrary23;
using SolbeTec.Inspector;
using Newtonsoft.Json;
using System.Reflection;
using System.Runtime.Serialization;
using SolbeTec.Resources.FastSerialisation;

namespace SolbeTec.Resources
{
    // Contains all properties for a GMPSEmitter
    [DataContract]
    [InspectableClass]
    public class GMPSEmitter : ResourceBase
    {
        // If this property is non-null, the emitter is linked to the specified emitter
        private GMPSEmitter mLinkedEmitter = null;

        // Emitters can be in one of two main states:
        // In the EMBEDDED state, the emitter's properties can be directly modified. Some properties (such as
        // 'enabled' also exist in the linked state.
        // In the LINKED state, all properties exist as above, but transmit their value from the emitter
        // that can be accessed at mLinkedEmitter as a full emitter resource.

        #region Metadata

        public bool IsEmbedded => !(parent is GMProject);
        /// <summary>
        /// True when the emitter's project is not the same object as ProjectInfo.Current, compared
        /// by reference. The spawnOnDeathId and spawnOnUpdateId setters use it to decide whether to
        /// record the target's name as a preset name alongside the reference.
        /// </summary>
        public bool IsGMPreset => !ReferenceEquals(project, ProjectInfo.Current);
        #endregion Metadata
        /// <summary>
        /// This override ensures that the linked emitters are always embedded within the project file. These never get
        /// written as individual files.
        /// </summary>
        public override string GetPath( string _name = null )
        {
            // An emitter whose parent is not a GMProject counts as embedded and gets an empty
            // path, so it has no file of its own. Otherwise the override name is used, then the
            // resource name, with ".yy" appended. Example: name "Sparks" gives "Sparks.yy"; if
            // both names are null the result is just ".yy".
            return ( IsEmbedded ? string.Empty : ( _name ?? name ?? string.Empty ) + ".yy" );
        }

        /// <summary>
        /// This override sets the path to particlelib\name
        /// </summary>
        public override string GetDirectory( string _name = null )
        {
            // The directory ignores embedding. It is always particlelib joined with the override
            // or resource name, and the name segment is empty when both are null.
            return FileIO.PathCombine( new string[] { "particlelib", _name ?? name ?? string.Empty } );
        }

        /// <summary>
        /// This emitter resource overrides the default RenameFile function, so that if the resource is nested there is no file to rename
        /// </summary>
        override protected bool Rename( string _newName )
        {
            // Returning true without calling the base reports success while touching no files, so
            // inactive resources and emitters in read-only projects are never renamed on disk.
            if (!IsActive || project?.isReadOnly == true)
                return true;
            // An embedded emitter has an empty path from GetPath and no file, so there is nothing
            // to rename.
            if (IsEmbedded)
                    return true;
            return base.Rename( _newName );
        }

        /// <summary>
        /// The other emitter resource that this one forwards its linked properties to. It is
        /// serialised as a resource link through ResourceLinkConverter rather than as nested
        /// emitter data.
        /// </summary>
        [DataMember]
        [Inspectable( "PSEmitter_Presets", null, 73,
            Category = "Inspector_Category_Library", CustomLayout = "Inspector_Particle_Presets", AllowCoalesce = false,
            Order = 200 ) ]
        [JsonConverter( typeof( ResourceLinkConverter ) )]
        [GMSCSymbolicLink( typeof( ResourceSymbolicLink ) )]

        public GMPSEmitter linkedEmitter
        {
            get => GetValue( mLinkedEmitter );
            set
            {
                // The previous target is captured before the reference is replaced, because the
                // listener move and the unlink copy below both need it.
                var oldEmitter = mLinkedEmitter;
                UpdateResourceReference( value, ref mLinkedEmitter );
                // Detaches LinkedEmitterChanged from the old target and attaches it to the new
                // one. Edits made on whichever emitter is now linked are then re-raised on this
                // one, and the old target stops notifying it.
                SetReferencedResourceListener( oldEmitter, mLinkedEmitter, LinkedEmitterChanged );
                // Values are copied back only on an unlink: the old target is non-null, the new
                // value is null, and no project is loading. CopyFrom with _linkedPropsOnly reads
                // the old target's linked properties and writes them through this emitter's
                // setters. Once the reference above has been cleared, those setters store into
                // this emitter's own fields instead of forwarding, so the emitter keeps the look
                // it had while linked. Switching to a different target, or clearing during load,
                // copies nothing.
                if (!ProjectInfo.IsLoading && oldEmitter != null && value == null)
                {
                    CopyFrom( oldEmitter, true );
                }
            }
        }
        
        /// <summary>
        /// Linking does not change this emitter's own fields for linked properties. While linked
        /// the getters ignore them, and an unlink overwrites them with the target's values.
        /// </summary>
        public bool IsLinkedEmitter => mLinkedEmitter != null; // Tells us if this emitter is a linked emitter or not

        private void LinkedEmitterChanged(object _sender, string _property)
        {
            // Re-raises a property change from the linked target as a change of this emitter,
            // passing the same property name and null as the second argument, so anything watching
            // this emitter refreshes when the shared target is edited.
            Throw_Change(_property, null);
        }

        #region Main Properties

        /// <summary>
        /// Properties in this region are never forwarded. Each emitter keeps its own enabled state,
        /// placement, shape and emission timing even while linked to another emitter.
        /// </summary>
        private bool mEnabled = true;
        [DataMember]
        [Inspectable( "PSEmitter_Enabled", null, 105,
            Category = "Inspector_Category_EmitterSettings",
            Order = 100 )]
        public bool enabled
        {
            get => GetValue( mEnabled );
            set => SetValueAndThrowChange( value, ref mEnabled );
        }

        private bool mLocked;
        [DataMember]
        public bool locked
        {
            get => GetValue( mLocked );
            set => SetValueAndThrowChange( value, ref mLocked );
        }

        private bool mEditorDrawShape = true;
        [DataMember]
        [Inspectable("ParticleEditor_DrawEmitterShape", null, 124,
            Category = "Inspector_Category_EmitterSettings",
            Order = 105)]
        public bool editorDrawShape
        {
            get => GetValue(mEditorDrawShape);
            set => SetValueAndThrowChange(value, ref mEditorDrawShape);
        }

        private uint mEditorColour = 0x40ffffff;
        [DataMember]
        [Inspectable("ParticleEditor_EmitterColor", null, 133, CustomLayout = "Inspector_Colour",
            Category = "Inspector_Category_EmitterSettings",
            Order = 110)]
        public uint editorColour
        {
            get => GetValue(mEditorColour);
            set => SetValueAndThrowChange(value, ref mEditorColour);
        }

        private ePSysEmitMode mMode;
        [DataMember]
        [Inspectable("PSEmitter_Mode", null, 144,
            Category = "Inspector_Category_EmitterSettings",
            Order = 120)]
        public ePSysEmitMode mode
        {
            get => GetValue(mMode);
            set => SetValueAndThrowChange(value, ref mMode);
        }

        private int mEmitCount = 1;
        [DataMember]
        [Inspectable("ParticleEditor_EmitterCount", null, 154,
            Category = "Inspector_Category_EmitterSettings",
            Order = 130)]
        public int emitCount
        {
            get => GetValue(mEmitCount);
            set => SetValueAndThrowChange(value, ref mEmitCount);
        }

        /// <summary>
        /// Delay and interval are each stored as a min/max pair with a separate unit enum. The
        /// inspector range limits edits to 0 to 99999, but the setters store any float and never
        /// compare the pair with each other.
        /// </summary>
        private float mEmitDelayMin;
        [DataMember]
        [InspectableRange( LocalisedName = "PSEmitter_Delay", FieldName = "Inspector_Field_Min",
            Category = "Inspector_Category_EmitterSettings",
            MinRange = 0, MaxRange = 99999, WideField = true,
            Order = 131 )]
        public float emitDelayMin
        {
            get => GetValue( mEmitDelayMin );
            set => SetValueAndThrowChange( value, ref mEmitDelayMin );
        }

        private float mEmitDelayMax;
        [DataMember]
        [InspectableRange( LocalisedName = "PSEmitter_Delay", FieldName = "Inspector_Field_Max",
            Category = "Inspector_Category_EmitterSettings",
            MinRange = 0, MaxRange = 99999, WideField = true,
            Order = 132 )]
        public float emitDelayMax
        {
            get => GetValue( mEmitDelayMax );
            set => SetValueAndThrowChange( value, ref mEmitDelayMax );
        }

        private ePSEmitterTimeUnits mEmitDelayUnits;
        [DataMember]
        [Inspectable("PSEmitter_DelayUnits", null, 183,
            Category = "Inspector_Category_EmitterSettings",
            Order = 133)]
        public ePSEmitterTimeUnits emitDelayUnits
        {
            get => GetValue(mEmitDelayUnits);
            set => SetValueAndThrowChange(value, ref mEmitDelayUnits);
        }

        private float mEmitIntervalMin;
        [DataMember]
        [InspectableRange( LocalisedName = "PSEmitter_EmitInterval", FieldName = "Inspector_Field_Min",
            Category = "Inspector_Category_EmitterSettings",
            MinRange = 0, MaxRange = 99999, WideField = true,
            Order = 135 )]
        public float emitIntervalMin
        {
            get => GetValue( mEmitIntervalMin);
            set => SetValueAndThrowChange( value, ref mEmitIntervalMin);
        }

        private float mEmitIntervalMax;
        [DataMember]
        [InspectableRange( LocalisedName = "PSEmitter_EmitInterval", FieldName = "Inspector_Field_Max",
            Category = "Inspector_Category_EmitterSettings",
            MinRange = 0, MaxRange = 99999, WideField = true,
            Order = 136 )]
        public float emitIntervalMax
        {
            get => GetValue( mEmitIntervalMax );
            set => SetValueAndThrowChange( value, ref mEmitIntervalMax );
        }

        private ePSEmitterTimeUnits mEmitIntervalUnits;
        [DataMember]
        [Inspectable("PSEmitter_EmitIntervalUnits", null, 221,
            Category = "Inspector_Category_EmitterSettings",
            Order = 137)]
        public ePSEmitterTimeUnits emitIntervalUnits
        {
            get => GetValue(mEmitIntervalUnits);
            set => SetValueAndThrowChange(value, ref mEmitIntervalUnits);
        }

        private ePSysDistribution mDistribution;
        [DataMember]
        [Inspectable("PSEmitter_Distribution", null, 232,
            Category = "Inspector_Category_EmitterSettings",
            Order = 140)]
        public ePSysDistribution distribution
        {
            get => GetValue(mDistribution);
            set => SetValueAndThrowChange(value, ref mDistribution);
        }

        private ePSysEmitterShape mShape;
        [DataMember]
        [Inspectable( "PSEmitter_Shape", null, 241,
            Category = "Inspector_Category_EmitterSettings",
            Order = 150)]
        public ePSysEmitterShape shape
        {
            get => GetValue( mShape );
            set => SetValueAndThrowChange( value, ref mShape );
        }

        /// <summary>
        /// regionX and regionY are the centre of the emitter region, as GetBounds shows, not its
        /// top-left corner.
        /// </summary>
        private float mRegionX;
        [DataMember]
        [Inspectable( "", null, 252, FieldName = "Inspector_Field_X",
            Category = "Inspector_Category_EmitterSettings",
            Order = 160)]
        public float regionX
        {
            get => GetValue( mRegionX );
            set => SetValueAndThrowChange( value, ref mRegionX );
        }

        private float mRegionY;
        [DataMember]
        [Inspectable( "", null, 262, FieldName = "Inspector_Field_Y",
            Category = "Inspector_Category_EmitterSettings",
            Order = 170)]
        public float regionY
        {
            get => GetValue( mRegionY );
            set => SetValueAndThrowChange( value, ref mRegionY );
        }

        /// <summary>
        /// Width and height both default to 64, so a new emitter covers a 64 by 64 area around its
        /// centre.
        /// </summary>
        private float mRegionWidth = 64;
        [DataMember]
        [Inspectable( "", null, 272, FieldName = "Inspector_Field_Width",
            Category = "Inspector_Category_EmitterSettings",
            Order = 180)]
        public float regionW
        {
            get => GetValue( mRegionWidth );
            set => SetValueAndThrowChange( value, ref mRegionWidth );
        }

        private float mRegionHeight = 64;
        [DataMember]
        [Inspectable( "", null, 282, FieldName = "Inspector_Field_Height",
            Category = "Inspector_Category_EmitterSettings",
            Order = 190)]
        public float regionH
        {
            get => GetValue( mRegionHeight );
            set => SetValueAndThrowChange( value, ref mRegionHeight );
        }

        private string mGMPresetName;
        [DataMember]
        public string GMPresetName
        {
            get => GetValue( mGMPresetName );
            set => SetValueAndThrowChange( value, ref mGMPresetName );
        }

        /// <summary>
        /// Converts the centre-based region into edges. The rectangle extends half the width to
        /// each side of regionX and half the height above and below regionY. Example: regionX 100
        /// and regionW 64 give left 68 and right 132. A negative width gives right less than left,
        /// because nothing here normalises the values.
        /// </summary>
        public void GetBounds( out float _left, out float _top, out float _right, out float _bottom )
        {
            _left = regionX - regionW * 0.5f;
            _top = regionY - regionH * 0.5f;
            _right = _left + regionW;
            _bottom = _top + regionH;
        }

        #endregion Main Properties

        // Embedded only props
        #region Embedded Properties

        public GMSprite mSprite; // Sprite asset reference

        #endregion Embedded Properties

        #region Linked Properties

        // These get transmitted to a linked emitter if it exists

        private const ePSysTexture kDefaultTexture = ePSysTexture.Sphere;
        /// <summary>
        /// Every property from here to the end of the linked region follows the same pattern. With
        /// linkedEmitter set, the getter returns the target's value and the setter writes into the
        /// target; the change is stored on the shared emitter and reaches this one through
        /// LinkedEmitterChanged. With no link, the local field is used. If the target is itself
        /// linked, the calls follow the chain. CopyFrom filters on the LinkedProperty attribute.
        /// </summary>
        private ePSysTexture mTexture = kDefaultTexture;
        [DataMember]
        [LinkedProperty]
        [Inspectable( "", null, 363,
            Category = "Inspector_Category_Textures",
            CustomLayout = "Inspector_ParticleTexSelect",
            Order = 220 )]
        public ePSysTexture texture
        {
            get => linkedEmitter == null ? GetValue( mTexture ) : linkedEmitter.texture;
            set
            {
                // Forwarding returns early, so the sprite and texture coupling below runs in the
                // target's setter and never touches this emitter's fields.
                if (linkedEmitter != null)
                {
                    linkedEmitter.texture = value;
                    return;
                }
                ePSysTexture old = mTexture;
                SetValueAndThrowChange( value, ref mTexture );
                // The check runs after storing, so mTexture already holds the new value. On an
                // active emitter, choosing a texture other than None drops the sprite. Setting
                // None does not, because None is what spriteId writes when a sprite is chosen.
                // Trace: with a sprite set, assigning Sphere clears spriteId; spriteId's setter
                // then sees a null sprite but a texture that is already Sphere, so nothing further
                // changes.
                if (State == ResourceState.Active && mTexture != old && mTexture != ePSysTexture.None)
                    spriteId = null;
            }
        }

        private float mHeadPosition;
        [DataMember]
        [LinkedProperty]
        [Inspectable("ParticleTypeEditor_Headposition", null, 381,
            Category = "Inspector_Category_Textures", Order = 230)]
        public float headPosition
        {
            get => linkedEmitter == null ? GetValue(mHeadPosition) : linkedEmitter.headPosition;
            set
            {
                if (linkedEmitter != null)
                    linkedEmitter.headPosition = value;
                else
                    SetValueAndThrowChange(value, ref mHeadPosition);
            }
        }

        private bool mSpriteAnimate;
        [DataMember]
        [LinkedProperty]
        [Inspectable("ParticleTypeEditor_SpriteAnimate", null, 394,
            Category = "Inspector_Category_Textures", Order = 232)]
        public bool spriteAnimate
        {
            get => linkedEmitter == null ? GetValue(mSpriteAnimate) : linkedEmitter.spriteAnimate;
            set
            {
                if (linkedEmitter != null)
                    linkedEmitter.spriteAnimate = value;
                else
                    SetValueAndThrowChange(value, ref mSpriteAnimate);
            }
        }

        private bool mSpriteStretch = true;
        [DataMember]
        [LinkedProperty]
        [Inspectable("ParticleTypeEditor_SpriteStretch", null, 407, SameLine = true,
            Category = "Inspector_Category_Textures", Order = 234)]
        public bool spriteStretch
        {
            get => linkedEmitter == null ? GetValue(mSpriteStretch) : linkedEmitter.spriteStretch;
            set
            {
                if (linkedEmitter != null)
                    linkedEmitter.spriteStretch = value;
                else
                    SetValueAndThrowChange(value, ref mSpriteStretch);
            }
        }

        private bool mSpriteRandom;
        [DataMember]
        [LinkedProperty]
        [Inspectable("ParticleTypeEditor_SpriteRandom", null, 420,
            Category = "Inspector_Category_Textures", Order = 236)]
        public bool spriteRandom
        {
            get => linkedEmitter == null ? GetValue(mSpriteRandom) : linkedEmitter.spriteRandom;
            set
            {
                if (linkedEmitter != null)
                    linkedEmitter.spriteRandom = value;
                else
                    SetValueAndThrowChange(value, ref mSpriteRandom);
            }
        }

        /// <summary>
        /// spriteId has no field in the linked region. It stores into the public mSprite field,
        /// which other code can also assign directly, bypassing the texture coupling in this
        /// setter.
        /// </summary>
        [DataMember]
        [LinkedProperty]
        [InspectableAssetRef(typeof(GMSprite), "Inspector_AssetRefFW",
            Category = "Inspector_Category_Textures", CategoryIconStyle = "particle_link_icon", Order = 210)]
        [JsonConverter(typeof(ResourceLinkConverter))]
        [GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
        public GMSprite spriteId
        {
            get => linkedEmitter == null ? GetValue(mSprite) : linkedEmitter.spriteId;
            set
            {
                if (linkedEmitter != null)
                {
                    linkedEmitter.spriteId = value;
                    return;
                }
                GMSprite old = mSprite;
                UpdateResourceReference(value, ref mSprite);
                // texture is adjusted only on an active emitter whose sprite reference really
                // changed. A new sprite sets texture to None. Removing the sprite restores
                // kDefaultTexture only if texture is still None, so a texture chosen in the
                // meantime is kept. Setting None here does not clear spriteId again, because the
                // texture setter ignores None.
                if (State == ResourceState.Active && !ReferenceEquals(old, mSprite))
                {
                    if (mSprite != null)
                        texture = ePSysTexture.None;
                    else if (texture == ePSysTexture.None)
                        texture = kDefaultTexture;
                }
            }
        }

        #region Color mode section

        /// <summary>
        /// The start, mid and end colours are three separate stored values. Each is forwarded or
        /// stored on its own, and the setters do not relate them to one another.
        /// </summary>
        private uint mStartColour = 0xffffffff;
        [DataMember]
        [LinkedProperty]
        [Inspectable( "ParticleTypeEditor_Color", null, 435, CustomLayout = "Inspector_Colour",
            Category = "ParticleTypeEditor_Color", CategoryIconStyle = "particle_link_icon",
            Order = 240)]
        public uint startColour
        {
            get => linkedEmitter == null ? GetValue( mStartColour ) : linkedEmitter.startColour;
            set
            {
                if (linkedEmitter != null)
                    linkedEmitter.startColour = value;
                else
                    SetValueAndThrowChange( value, ref mStartColour );
            }
        }

        private uint mMidColour = 0xffffffff;
        [DataMember]
        [LinkedProperty]
        [Inspectable( "ParticleTypeEditor_Color", null, 449, CustomLayout = "Inspector_Colour",
            Category = "ParticleTypeEditor_Color", SameLine = true,
            Order = 250)]
        public uint midColour
        {
            get => linkedEmitter == null ? GetValue( mMidColour ) : linkedEmitter.midColour;
            set
            {
                if (linkedEmitter != null)
                    linkedEmitter.midColour = value;
                else
                    SetValueAndThrowChange( value, ref mMidColour );
            }
        }

        private uint mEndColour = 0xffffffff;
        [DataMember]
        [LinkedProperty]
        [Inspectable( "ParticleTypeEditor_Color", null, 462, CustomLayout = "Inspector_Colour",
            Category = "ParticleTypeEditor_Color", SameLine = true,
            Order = 260)]
        public uint endColour
        {
            get => linkedEmitter == null ? GetValue( mEndColour ) : linkedEmitter.endColour;
            set
            {
                if (linkedEmitter != null)
                    linkedEmitter.endColour = value;
                else
                    SetValueAndThrowChange( value, ref mEndColour );
            }
        }

        private bool mAdditiveBlend;
        [DataMember]
        [LinkedProperty]
        [Inspectable("PSEmitter_AdditiveBlend", null, 475,
            Category = "ParticleTypeEditor_Color",
            Order = 270)]
        public bool additiveBlend
        {
            get => linkedEmitter == null ? GetValue(mAdditiveBlend) : linkedEmitter.additiveBlend;
            set
            {
                if (linkedEmitter != null)
                    linkedEmitter.additiveBlend = value;
                else
                    SetValueAndThrowChange(value, ref mAdditiveBlend);
            }
        }
        #endregion Color mode section

        #region Life mode section

        /// <summary>
        /// Lifetime, size, speed, direction and orientation are stored as min/max pairs plus
        /// increase and wiggle values. No setter checks a min against its max or clamps a value, so
        /// the inspector attributes are the only limit on what is entered.
        /// </summary>
        private float mLifetimeMin = 80;
        [DataMember]
        [LinkedProperty]
        [Inspectable("ParticleTypeEditor_Min", null, 491,
            Category = "ParticleTypeEditor_Life", CategoryIconStyle = "particle_link_icon",
            Order = 280)]
        public float lifetimeMin
        {
            get => linkedEmitter == null ? GetValue(mLifetimeMin) : linkedEmitter.lifetimeMin;
            set
            {
                if (linkedEmitter != null)
                    linkedEmitter.lifetimeMin = value;
                else
                    SetValueAndThrowChange(value, ref mLifetimeMin);
            }
        }

        private float mLifetimeMax = 80;
        [DataMember]
        [LinkedProperty]
        [Inspectable( "ParticleTypeEditor_Max", null, 504,
            Category = "ParticleTypeEditor_Life",
            Order = 290 )]
        public float lifetimeMax
        {
            get => linkedEmitter == null ? GetValue( mLifetimeMax ) : linkedEmitter.lifetimeMax;
            set
            {
                if (linkedEmitter != null)
                    linkedEmitter.lifetimeMax = value;
                else
                    SetValueAndThrowChange( value, ref mLifetimeMax );
            }
        }
        #endregion Life mode section

        #region Scale mode section

        private float mScaleX = 1;
        [DataMember]
        [LinkedProperty]
        [Inspectable( "ParticleTypeEditor_Scale", null, 517, FieldName = "Inspector_Field_X", StepIncrement = 0.1f,
            Order = 300, Category = "ParticleTypeEditor_Scale", CategoryIconStyle = "particle_link_icon" )]
        public float scaleX
        {
            get => linkedEmitter == null ? GetValue( mScaleX ) : linkedEmitter.scaleX;
            set
            {
                if (linkedEmitter != null)
                    linkedEmitter.scaleX = value;
                else
                    SetValueAndThrowChange( value, ref mScaleX );
            }
        }

        private float mScaleY = 1;
        [DataMember]
        [LinkedProperty]
        [Inspectable( "ParticleTypeEditor_Scale", null, 529, FieldName = "Inspector_Field_Y", StepIncrement = 0.1f,
            Order = 310, Category = "ParticleTypeEditor_Scale" )]
        public float scaleY
        {
            get => linkedEmitter == null ? GetValue( mScaleY ) : linkedEmitter.scaleY;
            set
            {
                if (linkedEmitter != null)
                    linkedEmitter.scaleY = value;
                else
                    SetValueAndThrowChange( value, ref mScaleY );
            }
        }
        #endregion Scale mode section

        #region Size mode section

        private float mSizeMin = 1;
        [DataMember]
        [LinkedProperty]
        [Inspectable( "ParticleTypeEditor_Min", null, 544,
            Category = "ParticleTypeEditor_Size", Order = 320, CategoryIconStyle = "particle_link_icon" )]
        public float sizeMin
        {
            get => linkedEmitter == null ? GetValue( mSizeMin ) : linkedEmitter.sizeMin;
            set
            {
                if (linkedEmitter != null)
                    linkedEmitter.sizeMin = value;
                else
                    SetValueAndThrowChange( value, ref mSizeMin );
            }
        }

        private float mSizeMax = 1;
        [DataMember]
        [LinkedProperty]
        [Inspectable( "ParticleTypeEditor_Max", null, 557,
            Category = "ParticleTypeEditor_Size",
            CategoryIconStyle = "particle_link_icon", Order = 330 )]
        public float sizeMax
        {
            get => linkedEmitter == null ? GetValue( mSizeMax ) : linkedEmitter.sizeMax;
            set
            {
                if (linkedEmitter != null)
                    linkedEmitter.sizeMax = value;
                else
                    SetValueAndThrowChange( value, ref mSizeMax );
            }
        }

        private float mSizeIncrease = 0;
        [DataMember]
        [LinkedProperty]
        [Inspectable( "ParticleTypeEditor_Incement", null, 569, StepIncrement = 0.1f,
            Category = "ParticleTypeEditor_Size", Order = 340 )]
        public float sizeIncrease
        {
            get => linkedEmitter == null ? GetValue( mSizeIncrease ) : linkedEmitter.sizeIncrease;
            set
            {
                if (linkedEmitter != null)
                    linkedEmitter.sizeIncrease = value;
                else
                    SetValueAndThrowChange( value, ref mSizeIncrease );
            }
        }

        private float mSizeWiggle = 0;
        [DataMember]
        [LinkedProperty]
        [Inspectable( "ParticleTypeEditor_Wiggle", null, 581, StepIncrement = 0.1f, Category = "ParticleTypeEditor_Size", Order = 350 )]
        public float sizeWiggle
        {
            get => linkedEmitter == null ? GetValue( mSizeWiggle ) : linkedEmitter.sizeWiggle;
            set
            {
                if (linkedEmitter != null)
                    linkedEmitter.sizeWiggle = value;
                else
                    SetValueAndThrowChange( value, ref mSizeWiggle );
            }
        }
        #endregion Size mode section

        #region Speed mode section

        private float mSpeedMin = 5;
        [DataMember]
        [LinkedProperty]
        [Inspectable( "ParticleTypeEditor_Min", null, 596, Category = "ParticleTypeEditor_Speed",
            CategoryIconStyle = "particle_link_icon", Order = 360 )]
        public float speedMin
        {
            get => linkedEmitter == null ? GetValue( mSpeedMin ) : linkedEmitter.speedMin;
            set
            {
                if (linkedEmitter != null)
                    linkedEmitter.speedMin = value;
                else
                    SetValueAndThrowChange( value, ref mSpeedMin );
            }
        }

        private float mSpeedMax = 5;
        [DataMember]
        [LinkedProperty]
        [Inspectable( "ParticleTypeEditor_Max", null, 609, Category = "ParticleTypeEditor_Speed", Order = 370 )]
        public float speedMax
        {
            get => linkedEmitter == null ? GetValue( mSpeedMax ) : linkedEmitter.speedMax;
            set
            {
                if (linkedEmitter != null)
                    linkedEmitter.speedMax = value;
                else
                    SetValueAndThrowChange( value, ref mSpeedMax );
            }
        }

        private float mSpeedIncrease = 0;
        [DataMember]
        [LinkedProperty]
        [Inspectable( "ParticleTypeEditor_Incement", null, 621, StepIncrement = 0.1f, Category = "ParticleTypeEditor_Speed",
            Order = 380 )]
        public float speedIncrease
        {
            get => linkedEmitter == null ? GetValue( mSpeedIncrease ) : linkedEmitter.speedIncrease;
            set
            {
                if (linkedEmitter != null)
                    linkedEmitter.speedIncrease = value;
                else
                    SetValueAndThrowChange( value, ref mSpeedIncrease );
            }
        }

        private float mSpeedWiggle = 0;
        [DataMember]
        [LinkedProperty]
        [Inspectable( "ParticleTypeEditor_Wiggle", null, 633, Category = "ParticleTypeEditor_Speed",
            Order = 390 )]
        public float speedWiggle
        {
            get => linkedEmitter == null ? GetValue( mSpeedWiggle ) : linkedEmitter.speedWiggle;
            set
            {
                if (linkedEmitter != null)
                    linkedEmitter.speedWiggle = value;
                else
                    SetValueAndThrowChange( value, ref mSpeedWiggle );
            }
        }
        #endregion Speed mode section

        #region Gravity mode section

        private float mGravityForce = 0;
        [DataMember]
        [LinkedProperty]
        [Inspectable( "ParticleTypeEditor_GravityForce", null, 647, StepIncrement = 0.1f, Category = "ParticleTypeEditor_Gravity",
            CategoryIconStyle = "particle_link_icon", Order = 400 )]
        public float gravityForce
        {
            get => linkedEmitter == null ? GetValue( mGravityForce ) : linkedEmitter.gravityForce;
            set
            {
                if (linkedEmitter != null)
                    linkedEmitter.gravityForce = value;
                else
                    SetValueAndThrowChange( value, ref mGravityForce );
            }
        }

        /// <summary>
        /// Gravity direction defaults to 270 and the direction pair to 80 and 100. These are
        /// starting values only and are not enforced afterwards.
        /// </summary>
        private float mGravityDirection = 270;
        [DataMember]
        [LinkedProperty]
        [Inspectable( "ParticleTypeEditor_GravityDir", null, 659, CustomLayout = "Inspector_RotationGadget", Category = "ParticleTypeEditor_Gravity", Order = 410)]
        public float gravityDirection
        {
            get => linkedEmitter == null ? GetValue( mGravityDirection ) : linkedEmitter.gravityDirection;
            set
            {
                if (linkedEmitter != null)
                    linkedEmitter.gravityDirection = value;
                else
                    SetValueAndThrowChange( value, ref mGravityDirection );
            }
        }
        #endregion Gravity mode section

        #region Direction mode section

        private float mDirectionMin = 80;
        [DataMember]
        [LinkedProperty]
        [Inspectable( "ParticleTypeEditor_Min", null, 673, CustomLayout = "Inspector_RotationGadget", Category = "ParticleTypeEditor_Direction",
            CategoryIconStyle = "particle_link_icon", Order = 420 )]
        public float directionMin
        {
            get => linkedEmitter == null ? GetValue( mDirectionMin ) : linkedEmitter.directionMin;
            set
            {
                if (linkedEmitter != null)
                    linkedEmitter.directionMin = value;
                else
                    SetValueAndThrowChange( value, ref mDirectionMin );
            }
        }

        private float mDirectionMax = 100;
        [DataMember]
        [LinkedProperty]
        [Inspectable( "ParticleTypeEditor_Max", null, 685, CustomLayout = "Inspector_RotationGadget", Category = "ParticleTypeEditor_Direction",
            Order = 430 )]
        public float directionMax
        {
            get => linkedEmitter == null ? GetValue( mDirectionMax ) : linkedEmitter.directionMax;
            set
            {
                if (linkedEmitter != null)
                    linkedEmitter.directionMax = value;
                else
                    SetValueAndThrowChange( value, ref mDirectionMax );
            }
        }

        private float mDirectionIncrease = 0;
        [DataMember]
        [LinkedProperty]
        [Inspectable( "ParticleTypeEditor_Incement", null, 697, StepIncrement = 0.1f, Category = "ParticleTypeEditor_Direction",
            Order = 440 )]
        public float directionIncrease
        {
            get => linkedEmitter == null ? GetValue( mDirectionIncrease ) : linkedEmitter.directionIncrease;
            set
            {
                if (linkedEmitter != null)
                    linkedEmitter.directionIncrease = value;
                else
                    SetValueAndThrowChange( value, ref mDirectionIncrease );
            }
        }

        private float mDirectionWiggle = 0;
        [DataMember]
        [LinkedProperty]
        [Inspectable( "ParticleTypeEditor_Wiggle", null, 709, Category = "ParticleTypeEditor_Direction",
            Order = 450 )]
        public float directionWiggle
        {
            get => linkedEmitter == null ? GetValue( mDirectionWiggle ) : linkedEmitter.directionWiggle;
            set
            {
                if (linkedEmitter != null)
                    linkedEmitter.directionWiggle = value;
                else
                    SetValueAndThrowChange( value, ref mDirectionWiggle );
            }
        }
        #endregion Direction mode section

        #region Orientation mode section

        private float mOrientationMin;
        [DataMember]
        [LinkedProperty]
        [Inspectable( "ParticleTypeEditor_Min", null, 723, CustomLayout = "Inspector_RotationGadget", Category = "ParticleTypeEditor_Orientation",
            CategoryIconStyle = "particle_link_icon", Order = 460 )]
        public float orientationMin
        {
            get => linkedEmitter == null ? GetValue( mOrientationMin ) : linkedEmitter.orientationMin;
            set
            {
                if (linkedEmitter != null)
                    linkedEmitter.orientationMin = value;
                else
                    SetValueAndThrowChange( value, ref mOrientationMin );
            }
        }

        private float mOrientationMax;
        [DataMember]
        [LinkedProperty]
        [Inspectable( "ParticleTypeEditor_Max", null, 735, CustomLayout = "Inspector_RotationGadget", Category = "ParticleTypeEditor_Orientation",
            Order = 470 )]
        public float orientationMax
        {
            get => linkedEmitter == null ? GetValue( mOrientationMax ) : linkedEmitter.orientationMax;
            set
            {
                if (linkedEmitter != null)
                    linkedEmitter.orientationMax = value;
                else
                    SetValueAndThrowChange( value, ref mOrientationMax );
            }
        }

        private float mOrientationIncrease = 0;
        [DataMember]
        [LinkedProperty]
        [Inspectable( "ParticleTypeEditor_Incement", null, 747, StepIncrement = 0.1f, Category = "ParticleTypeEditor_Orientation",
            Order = 480 )]
        public float orientationIncrease
        {
            get => linkedEmitter == null ? GetValue( mOrientationIncrease ) : linkedEmitter.orientationIncrease;
            set
            {
                if (linkedEmitter != null)
                    linkedEmitter.orientationIncrease = value;
                else
                    SetValueAndThrowChange( value, ref mOrientationIncrease );
            }
        }

        private float mOrientationWiggle = 0;
        [DataMember]
        [LinkedProperty]
        [Inspectable( "ParticleTypeEditor_Wiggle", null, 759, Category = "ParticleTypeEditor_Orientation",
            Order = 490 )]
        public float orientationWiggle
        {
            get => linkedEmitter == null ? GetValue( mOrientationWiggle ) : linkedEmitter.orientationWiggle;
            set
            {
                if (linkedEmitter != null)
                    linkedEmitter.orientationWiggle = value;
                else
                    SetValueAndThrowChange( value, ref mOrientationWiggle );
            }
        }

        /// <summary>
        /// The backing field name differs from the property name orientationRelative. Serialisation
        /// and CopyFrom both work through the property, so renaming this field does not affect
        /// either.
        /// </summary>
        private bool mOrientationRelativeToMotion;
        [DataMember]
        [LinkedProperty]
        [Inspectable("ParticleTypeEditor_Relative", null, 773,
            Category = "ParticleTypeEditor_Orientation",
            Order = 475)]
        public bool orientationRelative
        {
            get => linkedEmitter == null ? GetValue(mOrientationRelativeToMotion) : linkedEmitter.orientationRelative;
            set
            {
                if (linkedEmitter != null)
                    linkedEmitter.orientationRelative = value;
                else
                    SetValueAndThrowChange(value, ref mOrientationRelativeToMotion);
            }
        }
        #endregion Orientation mode section

        #region Subparticles section

        #region On Death

        /// <summary>
        /// Json.NET calls a method named ShouldSerialize followed by the property name to decide
        /// whether to write that property. The spawnOnDeathId reference is written only when no
        /// preset name is stored, so a preset-sourced sub-emitter is saved by name instead. The
        /// check reads this emitter's own field even while it is linked.
        /// </summary>
        public bool ShouldSerializespawnOnDeathId() => mSpawnOnDeathGMPreset == null;
        private GMPSEmitter mSpawnOnDeath;
        [DataMember]
        [LinkedProperty]
        [InspectableAssetRef( typeof( GMPSEmitter ), "Inspector_AssetRefFW", LocalisedName = "ParticleTypeEditor_SpawnDeath", CustomLayout = "Inspector_AssetRef_Particles",
            Category = "ParticleTypeEditor_Subparticles",
            CategoryIconStyle = "particle_link_icon",Order = 600 )]
        [JsonConverter( typeof( ResourceLinkConverter ) )]
        [GMSCSymbolicLink( typeof( ResourceSymbolicLink ) )]
        public GMPSEmitter spawnOnDeathId
        {
            get => linkedEmitter != null ? linkedEmitter.spawnOnDeathId : GetValue( mSpawnOnDeath );
            set
            {
                if (linkedEmitter != null)
                {
                    linkedEmitter.spawnOnDeathId = value;
                }
                else
                {
                    // During project loading the stored preset name is left alone. Otherwise each
                    // assignment rewrites it: it becomes the target's name when the target's
                    // project is not ProjectInfo.Current, and null for a current-project emitter
                    // or a null value. Example: assigning a project emitter clears a previously
                    // stored preset name, and ShouldSerializespawnOnDeathId then returns true.
                    if (!ProjectInfo.IsLoading)
                        spawnOnDeathGMPreset = value?.IsGMPreset == true ? value.name : null;
                    UpdateResourceReference( value, ref mSpawnOnDeath );
                }
            }
        }

        private string mSpawnOnDeathGMPreset;
        [DataMember]
        [LinkedProperty]
        public string spawnOnDeathGMPreset
        {
            // When linked, this getter reads the target's backing field rather than its property,
            // so it resolves one level of linking.
            get => linkedEmitter != null ? linkedEmitter.mSpawnOnDeathGMPreset : GetValue( mSpawnOnDeathGMPreset );
            set
            {
                if (linkedEmitter != null)
                    linkedEmitter.spawnOnDeathGMPreset = value;
                else
                    SetValueAndThrowChange( value, ref mSpawnOnDeathGMPreset );
            }
        }

        /// <summary>
        /// The inspector limits the death-spawn count to 0 to 100. The setter itself stores any
        /// int, including negative values.
        /// </summary>
        private int mSpawnOnDeathCount = 1;
        [DataMember]
        [LinkedProperty]
        [InspectableRange( LocalisedName = "ParticleEditor_EmitterCount", 
            Category = "ParticleTypeEditor_Subparticles",
            MinRange = 0, MaxRange = 100, Order = 610 )]
        public int spawnOnDeathCount
        {
            get => linkedEmitter != null ? linkedEmitter.spawnOnDeathCount : GetValue( mSpawnOnDeathCount );
            set
            {
                if (linkedEmitter != null)
                    linkedEmitter.spawnOnDeathCount = value;
                else
                    SetValueAndThrowChange( value, ref mSpawnOnDeathCount );
            }
        }
        #endregion On Death

        #region On Update

        /// <summary>
        /// Same rule as ShouldSerializespawnOnDeathId: the update sub-emitter reference is written
        /// only when no preset name is stored on this emitter.
        /// </summary>
        public bool ShouldSerializespawnOnUpdateId() => mSpawnOnUpdateGMPreset == null;
        private GMPSEmitter mSpawnOnUpdate;
        [DataMember]
        [LinkedProperty]
        [InspectableAssetRef( typeof( GMPSEmitter ), "Inspector_AssetRefFW", LocalisedName = "ParticleTypeEditor_SpawnUpdate", CustomLayout = "Inspector_AssetRef_Particles", 
            Category = "ParticleTypeEditor_Subparticles",
            Order = 620 )]
        [JsonConverter( typeof( ResourceLinkConverter ) )]
        [GMSCSymbolicLink( typeof( ResourceSymbolicLink ) )]
        public GMPSEmitter spawnOnUpdateId
        {
            get => linkedEmitter != null ? linkedEmitter.spawnOnUpdateId : GetValue( mSpawnOnUpdate );
            set
            {
                if (linkedEmitter != null)
                {
                    linkedEmitter.spawnOnUpdateId = value;
                }
                else
                {
                    // Same rule as spawnOnDeathId: outside loading, the preset name follows the
                    // assigned emitter's IsGMPreset, and it is null otherwise.
                    if (!ProjectInfo.IsLoading)
                        spawnOnUpdateGMPreset = value?.IsGMPreset == true ? value.name : null;
                    UpdateResourceReference( value, ref mSpawnOnUpdate );
                }
            }
        }

        private string mSpawnOnUpdateGMPreset;
        [DataMember]
        [LinkedProperty]
        public string spawnOnUpdateGMPreset
        {
            // Like spawnOnDeathGMPreset, this getter reads the target's field directly, so it
            // resolves one level of linking.
            get => linkedEmitter != null ? linkedEmitter.mSpawnOnUpdateGMPreset : GetValue( mSpawnOnUpdateGMPreset );
            set
            {
                if (linkedEmitter != null)
                    linkedEmitter.spawnOnUpdateGMPreset = value;
                else
                    SetValueAndThrowChange( value, ref mSpawnOnUpdateGMPreset );
            }
        }

        private int mSpawnOnUpdateCount = 1;
        [DataMember]
        [LinkedProperty]
        [InspectableRange( LocalisedName = "ParticleEditor_EmitterCount",
            Category = "ParticleTypeEditor_Subparticles",
            MinRange = 0, MaxRange = 10, Order = 630 )]
        public int spawnOnUpdateCount
        {
            get => linkedEmitter != null ? linkedEmitter.spawnOnUpdateCount : GetValue( mSpawnOnUpdateCount );
            set
            {
                if (linkedEmitter != null)
                    linkedEmitter.spawnOnUpdateCount = value;
                else
                    SetValueAndThrowChange( value, ref mSpawnOnUpdateCount );
            }
        }
        #endregion On Update

        #endregion Subparticles section

        #endregion Linked Properties

        /// <summary>
        /// Copies property values from another emitter by reflection. DeclaredOnly limits the copy
        /// to properties declared on GMPSEmitter, so base-class properties such as name are never
        /// copied. Reflection does not guarantee the order in which properties are returned, so the
        /// result for properties whose setters affect each other, such as texture and spriteId, can
        /// depend on it. When every property is copied, linkedEmitter is copied too, and any linked
        /// property set after it forwards into the new target instead of this emitter.
        /// </summary>
        internal void CopyFrom( GMPSEmitter other, bool _linkedPropsOnly = false )
        {
            var propInfos = typeof( GMPSEmitter ).GetProperties( BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly );
            foreach (var propInfo in propInfos)
            {
                // With _linkedPropsOnly, only properties carrying LinkedPropertyAttribute are
                // copied, leaving placement, timing and the link itself untouched. This is the
                // mode the linkedEmitter setter uses on unlink.
                if (_linkedPropsOnly && !propInfo.IsDefined( typeof( LinkedPropertyAttribute ) ))
                    continue;
                try
                {
                    // Get-only properties such as IsEmbedded, IsGMPreset and IsLinkedEmitter have
                    // no setter and are skipped.
                    if (propInfo.SetMethod != null)
                    {
                        // The value is read through the source's getter, so a source that is
                        // itself linked supplies its target's values, not its own fields.
                        object val = propInfo.GetValue( other );
                        propInfo.SetValue( this, val );
                    }
                }
                catch (Exception e)
                {
                    // A failure is written to the console and the loop continues, leaving that
                    // property at its previous value. The copy is therefore not all-or-nothing.
                    Console.WriteLine( "GPSEmitter:CopyFrom: {0}", e.Message );
                }
            }
        }

        public override void PostDeserialise( GMProject _project )
        {
            base.PostDeserialise( _project );
            // After the base deserialisation, attaches LinkedEmitterChanged to the loaded target,
            // passing null as the old emitter because no listener was registered before loading.
            // Without this step, edits to a linked target would not be re-raised on this emitter
            // until linkedEmitter was assigned again.
            SetReferencedResourceListener( null, mLinkedEmitter, LinkedEmitterChanged );
        }
    }
}
