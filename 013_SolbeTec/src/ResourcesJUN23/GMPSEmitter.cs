/*
 * Defines an editor-side particle emitter resource that is serialised as a data contract and
 * edited in the inspector. Its settings fall into two groups: emitter placement settings that each
 * instance always keeps, and particle-type settings marked LinkedProperty. When linkedEmitter is
 * set, every LinkedProperty getter and setter works on the linked emitter instead of this one's
 * fields. Changes on that linked emitter reach Throw_Change here through LinkedEmitterChanged.
 * Clearing the link outside loading copies the linked values back with CopyFrom. A sprite and a
 * built-in texture replace each other while the resource is active, and sub-emitters taken from a
 * preset project are saved by name rather than by reference.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using GMSCLibrary23;
using Newtonsoft.Json;
using SolbeTec.Inspector23;
using SolbeTec.ResourcesJUN23.FastSerialisation;

namespace SolbeTec.ResourcesJUN23
{
    [InspectableClass]
    [DataContract]
    public class GMPSEmitter : ResourceBase
    {
        /// <summary>
        /// The source emitter that this one mirrors for every LinkedProperty. Its JSON form goes
        /// through ResourceLinkConverter, and the GMSCSymbolicLink attribute marks it as a resource
        /// reference like spriteId and the spawn emitters.
        /// </summary>
        [DataMember]
        [Inspectable ( "PSEmitter_Presets", null,  Category = "Inspector_Category_Library", CustomLayout = "Inspector_Particle_Presets", AllowCoalesce = false, Order=200 )]
        [GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
        [JsonConverter(typeof(ResourceLinkConverter))]
        public GMPSEmitter linkedEmitter
        {
            get => GetValue(mLinkedEmitter, nameof(linkedEmitter));
            set
            {
                // The previous link is kept so its callback can be moved off it and, when
                // unlinking, its values can be copied back.
                GMPSEmitter old = mLinkedEmitter;
                // The reference is updated before the listener swap, so mLinkedEmitter already
                // holds the new emitter when it is passed on the next line.
                UpdateResourceReference(value, ref mLinkedEmitter, nameof(linkedEmitter));
                // Hands the old link, the new link and LinkedEmitterChanged to the listener setup,
                // so the callback follows whichever emitter is linked now.
                SetReferencedResourceListener(old, mLinkedEmitter, LinkedEmitterChanged);
                // Copies only when unlinking outside project loading. Going from A to null copies
                // A's linked values, while A to B or null to B copies nothing. Because
                // mLinkedEmitter is already null here, the setters that CopyFrom calls write this
                // emitter's own fields instead of forwarding.
                if (!ProjectInfo.IsLoading && old != null && value == null)
                {
                    CopyFrom(old, true);
                }
            }
        }
        /// <summary>
        /// From here down to GMPresetName, no property carries LinkedProperty and none forwards, so
        /// each emitter keeps these values even while it is linked.
        /// </summary>
        [DataMember]
        [Inspectable(
            "PSEmitter_Enabled",
            null,
            Category = "Inspector_Category_EmitterSettings",
            Order=100)]
        public bool enabled
        {
            get => GetValue(mEnabled, nameof(enabled));
            set => SetValueAndThrowChange(value, ref mEnabled, nameof(enabled));
        }
        
        /// <summary>
        /// Serialised through DataMember but carries no Inspectable attribute. A full CopyFrom
        /// still copies it, because it has a public setter.
        /// </summary>
        [DataMember]
        public bool locked
        {
            get => GetValue(mLocked, nameof(locked));
            set => SetValueAndThrowChange(value, ref mLocked, nameof(locked));
        }
        
        
        [DataMember]
        [Inspectable ( "ParticleEditor_DrawEmitterShape", null, Category = "Inspector_Category_EmitterSettings",Order=105 )]
        public bool editorDrawShape
        {
            get => GetValue(mEditorDrawShape, nameof(editorDrawShape));
            set => SetValueAndThrowChange(value, ref mEditorDrawShape, nameof(editorDrawShape));
        }
        
        /// <summary>
        /// Stored as a packed uint colour and edited with the Inspector_Colour layout.
        /// </summary>
        [DataMember]
        [Inspectable ( "ParticleEditor_EmitterColor", null,  Category = "Inspector_Category_EmitterSettings",CustomLayout = "Inspector_Colour",Order=110 )]
        public uint editorColour
        {
            get => GetValue(mEditorColour, nameof(editorColour));
            set => SetValueAndThrowChange(value, ref mEditorColour, nameof(editorColour));
        }
        
        [DataMember]
        [Inspectable ( "PSEmitter_Mode", null, Category = "Inspector_Category_EmitterSettings", Order=120 )]
        public ePSysEmitMode mode
        {
            get => GetValue(mMode, nameof(mode));
            set => SetValueAndThrowChange(value, ref mMode, nameof(mode));
        }
        
        /// <summary>
        /// Defaults to 1 through mEmitCount. This setter adds no clamp, so zero or negative counts
        /// are stored as given.
        /// </summary>
        [DataMember]
        [Inspectable ( "ParticleEditor_EmitterCount", null, Category = "Inspector_Category_EmitterSettings", Order = 130)]
        public int emitCount
        {
            get => GetValue(mEmitCount, nameof(emitCount));
            set => SetValueAndThrowChange(value, ref mEmitCount, nameof(emitCount));
        }
        
        [DataMember]
        [Inspectable ( "PSEmitter_Distribution", null, Category = "Inspector_Category_EmitterSettings", Order = 140 )]
        public ePSysDistribution distribution
        {
            get => GetValue(mDistribution, nameof(distribution));
            set => SetValueAndThrowChange(value, ref mDistribution, nameof(distribution));
        }

        [DataMember]
        [Inspectable ( "PSEmitter_Shape", null, Category = "Inspector_Category_EmitterSettings", Order =150 )]
        public ePSysEmitterShape shape
        {
            get => GetValue(mShape, nameof(shape));
            set => SetValueAndThrowChange(value, ref mShape, nameof(shape));
        }
        
        /// <summary>
        /// regionX and regionY are the centre of the emission region, because GetBounds subtracts
        /// half the width and height from them.
        /// </summary>
        [DataMember]
        [Inspectable ( "", null,  Category = "Inspector_Category_EmitterSettings", Order = 160, FieldName="Inspector_Field_X" )]
        public float regionX
        {
            get => GetValue(mRegionX, nameof(regionX));
            set => SetValueAndThrowChange(value, ref mRegionX, nameof(regionX));
        }

        [DataMember]
        [Inspectable("", null, Category = "Inspector_Category_EmitterSettings", Order = 170, FieldName = "Inspector_Field_Y")]
        public float regionY
        {
            get => GetValue(mRegionY, nameof(regionY));
            set => SetValueAndThrowChange(value, ref mRegionY, nameof(regionY));
        }
        
        /// <summary>
        /// Width and height default to 64 and feed GetBounds. The inspector title is empty, so each
        /// field is named only by its FieldName.
        /// </summary>
        [DataMember]
        [Inspectable ( "", null,  Category = "Inspector_Category_EmitterSettings", Order = 180, FieldName="Inspector_Field_Width" )]
        public float regionW
        {
            get => GetValue(mRegionWidth, nameof(regionW));
            set => SetValueAndThrowChange(value, ref mRegionWidth, nameof(regionW));
        }

        [DataMember]
        [Inspectable ( "", null,Order = 190, Category = "Inspector_Category_EmitterSettings", FieldName="Inspector_Field_Height" )]
        public float regionH
        {
            get => GetValue(mRegionHeight, nameof(regionH));
            set => SetValueAndThrowChange(value, ref mRegionHeight, nameof(regionH));
        }

        /// <summary>
        /// Serialised but not inspectable. Apart from its own accessors, only a full CopyFrom
        /// touches it here.
        /// </summary>
        [DataMember]
        public string GMPresetName
        {
                get => GetValue(mGMPresetName, nameof(GMPresetName));
            set => SetValueAndThrowChange(value, ref mGMPresetName, nameof(GMPresetName));
        }
        
  

        /// <summary>
        /// From here to spawnOnUpdateCount, every property is marked LinkedProperty and follows one
        /// pattern. With no link, the getter reads this emitter's field and the setter writes it.
        /// Otherwise both go to the linked emitter's property of the same name, which follows its
        /// own link in turn; the two preset-name getters are the exception and read the linked
        /// field directly. So in a chain A to B to C, edits on A land on C.
        /// </summary>
        [DataMember]
        [LinkedProperty]
        [InspectableAssetRef ( typeof (GMSprite), "Inspector_AssetRefFW", Category = "Inspector_Category_Textures", CategoryIconStyle = "particle_link_icon",  Order = 210 )]
        [GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
        [JsonConverter(typeof(ResourceLinkConverter))]
        public GMSprite spriteId
        {
            get => linkedEmitter == null ? GetValue(mSprite, nameof(spriteId)) : linkedEmitter.spriteId;
            set
            {
                // When linked, the exchange between sprite and texture runs inside the linked
                // emitter's setter on its own fields, and this emitter's mSprite and mTexture are
                // left untouched.
                if (linkedEmitter != null)
                {
                    linkedEmitter.spriteId = value;
                }
                else
                {
                    // The old sprite is kept to tell whether the reference actually changed, so
                    // assigning the same sprite again never touches texture.
                    GMSprite old_sprite = this.mSprite;
                    this.UpdateResourceReference(value, ref this.mSprite, nameof(spriteId));
                    // Only change this if we're active.
                    if ( this.State == ResourceState.Active && old_sprite != mSprite )
                    {
                        // A sprite and a built-in texture replace each other. Setting sprite S
                        // changes texture to None, which in turn clears nothing. Clearing the
                        // sprite restores kDefaultTexture only if texture was None, so a texture
                        // chosen earlier is left alone.
                        if ( this.mSprite != null )
                        {
                            this.texture = ePSysTexture.None;
                        }
                        else
                        {
                            if ( this.texture == ePSysTexture.None )
                            {
                                this.texture = kDefaultTexture;
                            }
                        }
                    }
                }
            }
        }

        [DataMember]
        [LinkedProperty]
        [Inspectable ( "", null, Category = "Inspector_Category_Textures", CustomLayout = "Inspector_ParticleTexSelect",Order = 220 )]
        public ePSysTexture texture
        {
            get => linkedEmitter == null ? GetValue(mTexture, nameof(texture)) : linkedEmitter.texture;
            set
            {
                if (linkedEmitter != null)
                {
                    linkedEmitter.texture = value;
                }
                else
                {
                    // old_value lets the exchange below run only when the texture really changed
                    // and the resource is Active; in any other state, both stored values stay as
                    // they are.
                    ePSysTexture old_value = this.mTexture;
                    SetValueAndThrowChange(value, ref this.mTexture, nameof(texture));
                    if ( this.State == ResourceState.Active && mTexture != old_value )
                    {
                        // Choosing a built-in texture clears the sprite. For example, with sprite
                        // S set, texture = Sphere stores Sphere and then sets spriteId = null.
                        // That setter sees texture is not None and stops, so the two setters do
                        // not recurse further.
                        if ( mTexture != ePSysTexture.None )
                            spriteId = null;
                    }
                }
            }
        }

        [DataMember]
        [Inspectable ( "ParticleTypeEditor_Headposition", null, Category = "Inspector_Category_Textures",Order =230 )]
        [LinkedProperty]
        public float headPosition
        {
            get => linkedEmitter == null ? GetValue(mHeadPosition, nameof(headPosition)) : linkedEmitter.headPosition;
            set
            {
                if (linkedEmitter != null) linkedEmitter.headPosition = value;
                else SetValueAndThrowChange ( value, ref this.mHeadPosition, nameof(headPosition) );
            }
        }

        [DataMember]
        [Inspectable ( "ParticleTypeEditor_SpriteAnimate", null, Category = "Inspector_Category_Textures",Order =232 )]
        [LinkedProperty]
        public bool spriteAnimate
        {
            get => linkedEmitter == null ? GetValue(mSpriteAnimate, nameof(spriteAnimate)) : linkedEmitter.spriteAnimate;
            set
            {
                if (linkedEmitter != null) linkedEmitter.spriteAnimate = value;
                else SetValueAndThrowChange ( value, ref this.mSpriteAnimate, nameof(spriteAnimate) );
            }
        }

        [DataMember]
        [Inspectable ( "ParticleTypeEditor_SpriteStretch", null, Category = "Inspector_Category_Textures", SameLine = true,Order=234 )]
        [LinkedProperty]
        public bool spriteStretch
        {
            get => linkedEmitter == null ? GetValue(mSpriteStretch, nameof(spriteStretch)) : linkedEmitter.spriteStretch;
            set
            {
                if (linkedEmitter != null) linkedEmitter.spriteStretch = value;
                else SetValueAndThrowChange ( value, ref this.mSpriteStretch, nameof(spriteStretch) );
            }
        }

        [DataMember]
        [Inspectable ( "ParticleTypeEditor_SpriteRandom", null, Category = "Inspector_Category_Textures",Order=236 )]
        [LinkedProperty]
        public bool spriteRandom
        {
            get => linkedEmitter == null ? GetValue(mSpriteRandom, nameof(spriteRandom)) : linkedEmitter.spriteRandom;
            set
            {
                if (linkedEmitter != null) linkedEmitter.spriteRandom = value;
                else SetValueAndThrowChange ( value, ref this.mSpriteRandom, nameof(spriteRandom) );
            }
        }

        /// <summary>
        /// The three colours are packed uint values, each defaulting to 0xFFFFFFFF and each
        /// forwarded on its own when linked.
        /// </summary>
        [DataMember]
        [LinkedProperty]
        [Inspectable ( "ParticleTypeEditor_Color", null, Category = "ParticleTypeEditor_Color", CategoryIconStyle = "particle_link_icon", CustomLayout = "Inspector_Colour",Order=240 )]
        public uint startColour
        {
            get => linkedEmitter == null ? GetValue(mStartColour, nameof(startColour)) : linkedEmitter.startColour;
            set
            {
                if (linkedEmitter != null) linkedEmitter.startColour = value;
                else SetValueAndThrowChange ( value, ref mStartColour, nameof(startColour) );
            }
        }

        [DataMember]
        [LinkedProperty]
        [Inspectable ( "ParticleTypeEditor_Color", null, Category = "ParticleTypeEditor_Color", CustomLayout = "Inspector_Colour", SameLine = true,Order=250 )]
        public uint midColour
        {
            get => linkedEmitter == null ? GetValue(mMidColour, nameof(midColour)) : linkedEmitter.midColour;
            set
            {
                if (linkedEmitter != null) linkedEmitter.midColour = value;
                else SetValueAndThrowChange ( value, ref mMidColour, nameof(midColour) );
            }
        }

        [DataMember]
        [LinkedProperty]
        [Inspectable ( "ParticleTypeEditor_Color", null, Category = "ParticleTypeEditor_Color", CustomLayout = "Inspector_Colour", SameLine = true,Order=260 )]
        public uint endColour
        {
            get => linkedEmitter == null ? GetValue(mEndColour, nameof(endColour)) : linkedEmitter.endColour;
            set
            {
                if (linkedEmitter != null) linkedEmitter.endColour = value;
                else SetValueAndThrowChange ( value, ref mEndColour, nameof(endColour) );
            }
        }

        [DataMember]
        [LinkedProperty]
        [Inspectable ( "PSEmitter_AdditiveBlend", null, Category = "ParticleTypeEditor_Color",Order=270 )]
        public bool additiveBlend
        {
            get => linkedEmitter == null ? GetValue(mAdditiveBlend, nameof(additiveBlend)) : linkedEmitter.additiveBlend;
            set
            {
                if (linkedEmitter != null) linkedEmitter.additiveBlend = value;
                else SetValueAndThrowChange ( value, ref mAdditiveBlend, nameof(additiveBlend) );
            }
        }
        
        /// <summary>
        /// Min and max pairs for lifetime, size, speed, direction and orientation are stored
        /// independently. No setter here keeps min at or below max, so a min greater than its max
        /// is stored as given.
        /// </summary>
        [DataMember]
        [Inspectable ( "ParticleTypeEditor_Min", null, Category = "ParticleTypeEditor_Life",CategoryIconStyle = "particle_link_icon",Order=280 )]
        [LinkedProperty]
        public float lifetimeMin
        {
            get => linkedEmitter == null ? GetValue(mLifetimeMin, nameof(lifetimeMin)) : linkedEmitter.lifetimeMin;
            set
            {
                if (linkedEmitter != null) linkedEmitter.lifetimeMin = value;
                else SetValueAndThrowChange ( value, ref mLifetimeMin, nameof(lifetimeMin) );
            }
        }

        [DataMember]
        [Inspectable ( "ParticleTypeEditor_Max", null, Category = "ParticleTypeEditor_Life",Order=290 )]
        [LinkedProperty]
        public float lifetimeMax
        {
            get => linkedEmitter == null ? GetValue(mLifetimeMax, nameof(lifetimeMax)) : linkedEmitter.lifetimeMax;
            set
            {
                if (linkedEmitter != null) linkedEmitter.lifetimeMax = value;
                else SetValueAndThrowChange ( value, ref mLifetimeMax, nameof(lifetimeMax) );
            }
        }
        
        [DataMember]
        [Inspectable ( "ParticleTypeEditor_Scale", null, FieldName = "Inspector_Field_X", Category = "ParticleTypeEditor_Scale", CategoryIconStyle = "particle_link_icon", StepIncrement = 0.1f,Order=300 )]
        [LinkedProperty]
        public float scaleX
        {
            get => linkedEmitter == null ? GetValue(mScaleX, nameof(scaleX)) : linkedEmitter.scaleX;
            set
            {
                if (linkedEmitter != null) linkedEmitter.scaleX = value;
                else SetValueAndThrowChange ( value, ref mScaleX, nameof(scaleX) );
            }
        }

        [DataMember]
        [Inspectable ( "ParticleTypeEditor_Scale", null, FieldName = "Inspector_Field_Y", Category = "ParticleTypeEditor_Scale", StepIncrement = 0.1f,Order=310 )]
        [LinkedProperty]
        public float scaleY
        {
            get => linkedEmitter == null ? GetValue(mScaleY, nameof(scaleY)) : linkedEmitter.scaleY;
            set
            {
                if (linkedEmitter != null) linkedEmitter.scaleY = value;
                else SetValueAndThrowChange ( value, ref mScaleY, nameof(scaleY) );
            }
        }
        
        [DataMember]
        [Inspectable ( "ParticleTypeEditor_Min", null, Category = "ParticleTypeEditor_Size",CategoryIconStyle = "particle_link_icon" ,Order=320)]
        [LinkedProperty]
        public float sizeMin
        {
            get => linkedEmitter == null ? GetValue(mSizeMin, nameof(sizeMin)) : linkedEmitter.sizeMin;
            set
            {
                if (linkedEmitter != null) linkedEmitter.sizeMin = value;
                else SetValueAndThrowChange ( value, ref mSizeMin, nameof(sizeMin) );
            }
        }

        [DataMember]
        [Inspectable ( "ParticleTypeEditor_Max", null, Category = "ParticleTypeEditor_Size", CategoryIconStyle = "particle_link_icon" ,Order=330 )]
        [LinkedProperty]
        public float sizeMax
        {
            get => linkedEmitter == null ? GetValue(mSizeMax, nameof(sizeMax)) : linkedEmitter.sizeMax;
            set
            {
                if (linkedEmitter != null) linkedEmitter.sizeMax = value;
                else SetValueAndThrowChange ( value, ref mSizeMax, nameof(sizeMax) );
            }
        }

        /// <summary>
        /// Increase and wiggle values default to zero through their fields, and StepIncrement 0.1
        /// is handed to the inspector for this field.
        /// </summary>
        [DataMember]
        [Inspectable ( "ParticleTypeEditor_Incement", null, Category = "ParticleTypeEditor_Size", StepIncrement = 0.1f,Order=340 )]
        [LinkedProperty]
        public float sizeIncrease
        {
            get => linkedEmitter == null ? GetValue(mSizeIncrease, nameof(sizeIncrease)) : linkedEmitter.sizeIncrease;
            set
            {
                if (linkedEmitter != null) linkedEmitter.sizeIncrease = value;
                else SetValueAndThrowChange ( value, ref mSizeIncrease, nameof(sizeIncrease) );
            }
        }

        [DataMember]
        [Inspectable ( "ParticleTypeEditor_Wiggle", null, Category = "ParticleTypeEditor_Size", StepIncrement = 0.1f,Order=350 )]
        [LinkedProperty]
        public float sizeWiggle
        {
            get => linkedEmitter == null ? GetValue(mSizeWiggle, nameof(sizeWiggle)) : linkedEmitter.sizeWiggle;
            set
            {
                if (linkedEmitter != null) linkedEmitter.sizeWiggle = value;
                else SetValueAndThrowChange ( value, ref mSizeWiggle, nameof(sizeWiggle) );
            }
        }
        
        [DataMember]
        [Inspectable ( "ParticleTypeEditor_Min", null, Category = "ParticleTypeEditor_Speed",CategoryIconStyle = "particle_link_icon",Order=360 )]
        [LinkedProperty]
        public float speedMin
        {
            get => linkedEmitter == null ? GetValue(mSpeedMin, nameof(speedMin)) : linkedEmitter.speedMin;
            set
            {
                if (linkedEmitter != null) linkedEmitter.speedMin = value;
                else SetValueAndThrowChange ( value, ref mSpeedMin, nameof(speedMin) );
            }
        }

        [DataMember]
        [Inspectable ( "ParticleTypeEditor_Max", null, Category = "ParticleTypeEditor_Speed",Order=370 )]
        [LinkedProperty]
        public float speedMax
        {
            get => linkedEmitter == null ? GetValue(mSpeedMax, nameof(speedMax)) : linkedEmitter.speedMax;
            set
            {
                if (linkedEmitter != null) linkedEmitter.speedMax = value;
                else SetValueAndThrowChange ( value, ref mSpeedMax, nameof(speedMax) );
            }
        }

        [DataMember]
        [Inspectable ( "ParticleTypeEditor_Incement", null, Category = "ParticleTypeEditor_Speed", StepIncrement = 0.1f,Order=380 )]
        [LinkedProperty]
        public float speedIncrease
        {
            get => linkedEmitter == null ? GetValue(mSpeedIncrease, nameof(speedIncrease)) : linkedEmitter.speedIncrease;
            set
            {
                if (linkedEmitter != null) linkedEmitter.speedIncrease = value;
                else SetValueAndThrowChange ( value, ref mSpeedIncrease, nameof(speedIncrease) );
            }
        }

        [DataMember]
        [Inspectable ( "ParticleTypeEditor_Wiggle", null, Category = "ParticleTypeEditor_Speed",Order=390 )]
        [LinkedProperty]
        public float speedWiggle
        {
            get => linkedEmitter == null ? GetValue(mSpeedWiggle, nameof(speedWiggle)) : linkedEmitter.speedWiggle;
            set
            {
                if (linkedEmitter != null) linkedEmitter.speedWiggle = value;
                else SetValueAndThrowChange ( value, ref mSpeedWiggle, nameof(speedWiggle) );
            }
        }

        [DataMember]
        [Inspectable ( "ParticleTypeEditor_GravityForce", null, Category = "ParticleTypeEditor_Gravity",CategoryIconStyle = "particle_link_icon", StepIncrement = 0.1f,Order=400)]
        [LinkedProperty]
        public float gravityForce
        {
            get => linkedEmitter == null ? GetValue(mGravityForce, nameof(gravityForce)) : linkedEmitter.gravityForce;
            set
            {
                if (linkedEmitter != null) linkedEmitter.gravityForce = value;
                else SetValueAndThrowChange ( value, ref mGravityForce, nameof(gravityForce) );
            }
        }

        [DataMember]
        [Inspectable ( "ParticleTypeEditor_GravityDir", null, CustomLayout = "Inspector_RotationGadget", Category = "ParticleTypeEditor_Gravity",Order=410 )]
        [LinkedProperty]
        public float gravityDirection
        {
            get => linkedEmitter == null ? GetValue(mGravityDirection, nameof(gravityDirection)) : linkedEmitter.gravityDirection;
            set
            {
                if (linkedEmitter != null) linkedEmitter.gravityDirection = value;
                else SetValueAndThrowChange ( value, ref mGravityDirection, nameof(gravityDirection) );
            }
        }

        /// <summary>
        /// Direction and orientation values are edited with the Inspector_RotationGadget layout.
        /// The direction pair defaults to 80 and 100, unlike the equal defaults of the other pairs.
        /// </summary>
        [DataMember]
        [Inspectable ( "ParticleTypeEditor_Min", null, Category = "ParticleTypeEditor_Direction",CategoryIconStyle = "particle_link_icon", CustomLayout = "Inspector_RotationGadget",Order=420 )]
        [LinkedProperty]
        public float directionMin
        {
            get { return linkedEmitter == null ? GetValue(mDirectionMin, nameof(directionMin)) : linkedEmitter.directionMin; }
            set { if (linkedEmitter != null) linkedEmitter.directionMin = value; else SetValueAndThrowChange(value, ref mDirectionMin, nameof(directionMin)); }
        }

        [DataMember]
        [Inspectable ( "ParticleTypeEditor_Max", null, Category = "ParticleTypeEditor_Direction", CustomLayout = "Inspector_RotationGadget",Order=430 )]
        [LinkedProperty]
        public float directionMax
        {
            get { return linkedEmitter == null ? GetValue(mDirectionMax, nameof(directionMax)) : linkedEmitter.directionMax; }
            set { if (linkedEmitter != null) linkedEmitter.directionMax = value; else SetValueAndThrowChange(value, ref mDirectionMax, nameof(directionMax)); }
        }

        [DataMember]
        [Inspectable ( "ParticleTypeEditor_Incement", null, Category = "ParticleTypeEditor_Direction", StepIncrement = 0.1f,Order=440 )]
        [LinkedProperty]
        public float directionIncrease
        {
            get { return linkedEmitter == null ? GetValue(mDirectionIncrease, nameof(directionIncrease)) : linkedEmitter.directionIncrease; }
            set { if (linkedEmitter != null) linkedEmitter.directionIncrease = value; else SetValueAndThrowChange(value, ref mDirectionIncrease, nameof(directionIncrease)); }
        }

        [DataMember]
        [Inspectable ( "ParticleTypeEditor_Wiggle", null, Category = "ParticleTypeEditor_Direction",Order=450 )]
        [LinkedProperty]
        public float directionWiggle
        {
            get { return linkedEmitter == null ? GetValue(mDirectionWiggle, nameof(directionWiggle)) : linkedEmitter.directionWiggle; }
            set { if (linkedEmitter != null) linkedEmitter.directionWiggle = value; else SetValueAndThrowChange(value, ref mDirectionWiggle, nameof(directionWiggle)); }
        }

        [DataMember]
        [Inspectable ( "ParticleTypeEditor_Min", null, Category = "ParticleTypeEditor_Orientation",CategoryIconStyle = "particle_link_icon", CustomLayout = "Inspector_RotationGadget",Order=460 )]
        [LinkedProperty]
        public float orientationMin
        {
            get { return linkedEmitter == null ? GetValue(mOrientationMin, nameof(orientationMin)) : linkedEmitter.orientationMin; }
            set { if (linkedEmitter != null) linkedEmitter.orientationMin = value; else SetValueAndThrowChange(value, ref mOrientationMin, nameof(orientationMin)); }
        }

        [DataMember]
        [Inspectable ( "ParticleTypeEditor_Max", null, Category = "ParticleTypeEditor_Orientation", CustomLayout = "Inspector_RotationGadget",Order=470 )]
        [LinkedProperty]
        public float orientationMax
        {
            get { return linkedEmitter == null ? GetValue(mOrientationMax, nameof(orientationMax)) : linkedEmitter.orientationMax; }
            set { if (linkedEmitter != null) linkedEmitter.orientationMax = value; else SetValueAndThrowChange(value, ref mOrientationMax, nameof(orientationMax)); }
        }

        [DataMember]
        [Inspectable ( "ParticleTypeEditor_Incement", null, Category = "ParticleTypeEditor_Orientation", StepIncrement = 0.1f,Order=480 )]
        [LinkedProperty]
        public float orientationIncrease
        {
            get { return linkedEmitter == null ? GetValue(mOrientationIncrease, nameof(orientationIncrease)) : linkedEmitter.orientationIncrease; }
            set { if (linkedEmitter != null) linkedEmitter.orientationIncrease = value; else SetValueAndThrowChange(value, ref mOrientationIncrease, nameof(orientationIncrease)); }
        }

        [DataMember]
        [Inspectable ( "ParticleTypeEditor_Wiggle", null, Category = "ParticleTypeEditor_Orientation",Order=490 )]
        [LinkedProperty]
        public float orientationWiggle
        {
            get { return linkedEmitter == null ? GetValue(mOrientationWiggle, nameof(orientationWiggle)) : linkedEmitter.orientationWiggle; }
            set { if (linkedEmitter != null) linkedEmitter.orientationWiggle = value; else SetValueAndThrowChange(value, ref mOrientationWiggle, nameof(orientationWiggle)); }
        }

        /// <summary>
        /// Order 475 ranks this flag between orientationMax (470) and orientationIncrease (480),
        /// even though it is declared last in its group.
        /// </summary>
        [DataMember]
        [Inspectable ( "ParticleTypeEditor_Relative", null, Category = "ParticleTypeEditor_Orientation",Order=475 )]
        [LinkedProperty]
        public bool orientationRelative
        {
            get { return linkedEmitter == null ? GetValue(mOrientationRelativeToMotion, nameof(orientationRelative)) : linkedEmitter.orientationRelative; }
            set { if (linkedEmitter != null) linkedEmitter.orientationRelative = value; else SetValueAndThrowChange(value, ref mOrientationRelativeToMotion, nameof(orientationRelative)); }
        }
        
        /// <summary>
        /// The emitter spawned on death. Its reference and spawnOnDeathGMPreset together decide
        /// what is written to JSON, as ShouldSerializespawnOnDeathId shows.
        /// </summary>
        [InspectableAssetRef ( typeof (GMPSEmitter), "Inspector_AssetRefFW", LocalisedName = "ParticleTypeEditor_SpawnDeath", CustomLayout = "Inspector_AssetRef_Particles", Category = "ParticleTypeEditor_Subparticles", CategoryIconStyle = "particle_link_icon", Order=600 )]
        [DataMember]
        [LinkedProperty]
        [GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
        [JsonConverter(typeof(ResourceLinkConverter))]
        public GMPSEmitter spawnOnDeathId
        {
            get => linkedEmitter == null ? GetValue(mSpawnOnDeath, nameof(spawnOnDeathId)) : linkedEmitter.spawnOnDeathId;
            set
            {
                if (linkedEmitter != null)
                {
                    linkedEmitter.spawnOnDeathId = value;
                }
                else
                {
                    // Outside loading, the preset name is recorded before the reference changes.
                    // During loading, the deserialised name is kept exactly as it was read.
                    if (!ProjectInfo.IsLoading)
                    {
                        // value?.IsGMPreset == true turns a null value into false. So clearing the
                        // reference, or pointing it at an emitter of the current project, sets the
                        // preset name to null.
                        spawnOnDeathGMPreset = value?.IsGMPreset == true ? value.name : null;
                    }
                    UpdateResourceReference(value, ref mSpawnOnDeath, nameof(spawnOnDeathId));
                }
            }
        }

        /// <summary>
        /// Holds the preset emitter's name when spawnOnDeathId points into another project. While
        /// it is non-null, ShouldSerializespawnOnDeathId keeps Json.NET from writing the reference.
        /// </summary>
        [DataMember]
        [LinkedProperty]
        public string spawnOnDeathGMPreset
        {
            // When linked, this reads the linked emitter's backing field rather than its
            // spawnOnDeathGMPreset property.
            get => linkedEmitter == null ? GetValue(mSpawnOnDeathGMPreset, nameof(spawnOnDeathGMPreset)) : linkedEmitter.mSpawnOnDeathGMPreset;
            set
            {
                if (linkedEmitter != null) linkedEmitter.spawnOnDeathGMPreset = value;
                else SetValueAndThrowChange(value, ref mSpawnOnDeathGMPreset, nameof(spawnOnDeathGMPreset));
            }
        }
        
        /// <summary>
        /// InspectableRange 0 to 100 is given to the inspector only; this setter itself stores any
        /// int.
        /// </summary>
        [DataMember]
        [LinkedProperty]
        [InspectableRange(LocalisedName = "ParticleEditor_EmitterCount", Category = "ParticleTypeEditor_Subparticles", MinRange = 0f, MaxRange = 100f, Order = 610)]
        public int spawnOnDeathCount
        {
            get => linkedEmitter == null ? GetValue(mSpawnOnDeathCount, nameof(spawnOnDeathCount)) : linkedEmitter.spawnOnDeathCount;
            set
            {
                if (linkedEmitter != null) linkedEmitter.spawnOnDeathCount = value;
                else SetValueAndThrowChange(value, ref mSpawnOnDeathCount, nameof(spawnOnDeathCount));
            }
        }

        [InspectableAssetRef ( typeof (GMPSEmitter), "Inspector_AssetRefFW", LocalisedName = "ParticleTypeEditor_SpawnUpdate", CustomLayout = "Inspector_AssetRef_Particles", Category = "ParticleTypeEditor_Subparticles",Order=620 )]
        [DataMember]
        [LinkedProperty]
        [GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
        [JsonConverter(typeof(ResourceLinkConverter))]
        public GMPSEmitter spawnOnUpdateId
        {
            get => linkedEmitter == null ? GetValue(mSpawnOnUpdate, nameof(spawnOnUpdateId)) : linkedEmitter.spawnOnUpdateId;
            set
            {
                if (linkedEmitter != null)
                {
                    linkedEmitter.spawnOnUpdateId = value;
                }
                else
                {
                    // Same rule as for spawnOnDeathId. The preset name is set only outside
                    // loading, and it is null for an emitter that is missing or belongs to the
                    // current project.
                    if (!ProjectInfo.IsLoading)
                    {
                        spawnOnUpdateGMPreset = value?.IsGMPreset == true ? value.name : null;
                    }
                    UpdateResourceReference(value, ref mSpawnOnUpdate, nameof(spawnOnUpdateId));
                }
            }
        }

        [DataMember]
        [LinkedProperty]
        public string spawnOnUpdateGMPreset
        {
            get => linkedEmitter == null ? GetValue(mSpawnOnUpdateGMPreset, nameof(spawnOnUpdateGMPreset)) : linkedEmitter.mSpawnOnUpdateGMPreset;
            set
            {
                if (linkedEmitter != null) linkedEmitter.spawnOnUpdateGMPreset = value;
                else SetValueAndThrowChange(value, ref mSpawnOnUpdateGMPreset, nameof(spawnOnUpdateGMPreset));
            }
        }

        /// <summary>
        /// The inspector range is 0 to 10, narrower than the 0 to 100 of spawnOnDeathCount, and the
        /// setter adds no clamp.
        /// </summary>
        [DataMember]
        [InspectableRange ( LocalisedName = "ParticleEditor_EmitterCount", Category = "ParticleTypeEditor_Subparticles", MinRange = 0f, MaxRange = 10f, Order = 630 )]
        [LinkedProperty]
        public int spawnOnUpdateCount
        {
            get => linkedEmitter == null ? GetValue(mSpawnOnUpdateCount, nameof(spawnOnUpdateCount)) : linkedEmitter.spawnOnUpdateCount;
            set
            {
                if (linkedEmitter != null) linkedEmitter.spawnOnUpdateCount = value;
                else SetValueAndThrowChange ( value, ref mSpawnOnUpdateCount, nameof(spawnOnUpdateCount) );
            }
        }

        /// <summary>
        /// Copy properties from another resource.
        /// </summary>
        /// <param name="other">The other emitter.</param>
        internal void CopyFrom(GMPSEmitter other, bool _linkedPropsOnly = false)
        {
            // DeclaredOnly limits the copy to properties declared on GMPSEmitter, so inherited
            // members are never copied. GetProperties returns them in no guaranteed order, so no
            // copy step may rely on another having run first.
            var props = typeof(GMPSEmitter).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            foreach (var prop in props)
            {
                // With _linkedPropsOnly set, only LinkedProperty members are copied, and the
                // emitter settings and linkedEmitter itself are skipped. Without it, linkedEmitter
                // is copied along with everything else.
                if ( _linkedPropsOnly && !prop.IsDefined ( typeof ( LinkedPropertyAttribute ) ) )
                {
                    continue;
                }
                try
                {
                    // Read-only properties such as IsEmbedded, IsGMPreset and IsLinkedEmitter have
                    // no setter and are passed over.
                    if (prop.SetMethod != null)
                    {
                        // The value is read through other's getter, so if other is itself linked,
                        // the copied value comes from its linked emitter.
                        var val = prop.GetValue(other);
                        prop.SetValue(this, val);
                    }
                }
                catch (Exception e)
                {
                    // A failing property is written to the console and the loop goes on, so a copy
                    // can end with only some properties applied.
                    Console.WriteLine("GPSEmitter:CopyFrom: {0}", e.Message);
                }
            }
        }

        /// <summary>
        /// The base class finishes its post-load work first. The listener call then mirrors the one
        /// in the linkedEmitter setter, with null as the previous link and mLinkedEmitter as the
        /// new one.
        /// </summary>
        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);
            // We need to setup any referenced resources.
            SetReferencedResourceListener(null, this.mLinkedEmitter, this.LinkedEmitterChanged);
        }

        /// <summary>
        /// Get the path for serialisation. Embedded emitters are serialised as part of their parent,
        /// otherwise in their own directory.
        /// </summary>
        /// <param name="_name">Name override.</param>
        /// <returns>Path string.</returns>
        public override string GetPath(string _name = null)
        {
            // Embedded emitters return an empty path. Otherwise the name is _name, then name, then
            // empty: name fire gives fire.yy, and a null name with no override gives just .yy.
            return IsEmbedded ? string.Empty : (_name ?? this.name ?? string.Empty) + ".yy";
        }

        /// <summary>
        /// Get the directory for serialisation.
        /// </summary>
        /// <param name="_name">Name override.</param>
        /// <returns>Directory string.</returns>
        public override string GetDirectory(string _name = null)
        {
            // Unlike GetPath, this does not check IsEmbedded, so an embedded emitter still gets
            // particlelib joined with its name.
            return FileIO.PathCombine("particlelib", _name ?? name ?? string.Empty);
        }

        /// <summary>
        /// Returns true without reaching base.Rename when the emitter is inactive, its project is
        /// read-only or it is embedded. A null project counts as writable, because
        /// project?.isReadOnly == true is then false. Only an active top-level emitter in a
        /// writable project takes the base path.
        /// </summary>
        protected override bool Rename(string _newName)
        {
            // Allow renaming in preset library.
            if (!IsActive || project?.isReadOnly == true)
                return true;
            if (IsEmbedded)
                return true;
            return base.Rename(_newName);
        }

        /// <summary>
        /// Treats regionX and regionY as the centre. With X 100, Y 50, W 64 and H 32, the bounds
        /// are left 68, top 34, right 132 and bottom 66. A negative width gives right less than
        /// left, because nothing reorders the edges.
        /// </summary>
        public void GetBounds(out float _left, out float _top, out float _right, out float _bottom)
        {
            _left = regionX - regionW * 0.5f;
            _top = regionY - regionH * 0.5f;
            _right = _left + regionW;
            _bottom = _top + regionH;
        }
        /// <summary>
        /// A null parent also counts as embedded, because null is GMProject is false.
        /// </summary>
        public bool IsEmbedded => !( parent is GMProject );
        /// <summary>
        /// True whenever the emitter's project is not ProjectInfo.Current, such as an emitter from
        /// a preset library. Both spawn setters test this to decide whether to record a preset
        /// name.
        /// </summary>
        public bool IsGMPreset => project != ProjectInfo.Current;
        
        /// <summary>
        /// Checks only the direct link, not whether the linked emitter is itself linked.
        /// </summary>
        public bool IsLinkedEmitter => mLinkedEmitter != null;

        /// <summary>
        /// Follows Json.NET's ShouldSerialize convention: the reference is written only while no
        /// preset name is held, so a sub-emitter backed by a preset is saved through
        /// spawnOnDeathGMPreset alone.
        /// </summary>
        public bool ShouldSerializespawnOnDeathId()
        {
            return mSpawnOnDeathGMPreset == null;
        }
        
        /// <summary>
        /// Same rule for the update sub-emitter. It tests this emitter's own field, so a preset
        /// name held by a linked emitter does not affect it.
        /// </summary>
        public bool ShouldSerializespawnOnUpdateId()
        {
            return mSpawnOnUpdateGMPreset == null;
        }
        
        /// <summary>
        /// Callback registered on the linked emitter. It passes the changed property name on to
        /// Throw_Change, so this emitter reports the same property as changed.
        /// </summary>
        private void LinkedEmitterChanged(object _sender, string _property)
        {
            Throw_Change(_property);
        }
        #region Data
        /// <summary>
        /// Backing store for linkedEmitter. Every LinkedProperty accessor branches on it through
        /// the linkedEmitter getter.
        /// </summary>
        private GMPSEmitter mLinkedEmitter;
        // Enabled for display/edit in the IDE.
        private bool mEnabled = true;
        
        // If the resource is locked in by something.
        private bool mLocked;
        
        // Show the shape in editor view.
        private bool mEditorDrawShape = true;
        private uint mEditorColour = 0x40FFFFFF;

        // Emitter type info.
        private ePSysEmitMode mMode;
        private ePSysDistribution mDistribution;
        private ePSysEmitterShape mShape;

        /// <summary>
        /// The defaults in this region are the values a new unlinked emitter starts with; clearing
        /// a link overwrites the linked ones through CopyFrom.
        /// </summary>
        private int mEmitCount = 1;
        private float mRegionX;
        private float mRegionY;
        private float mRegionWidth = 64.0f;
        private float mRegionHeight = 64.0f;
        private string mGMPresetName;
        /// <summary>
        /// A public field, unlike the other backing fields. The spriteId setter compares its old
        /// and new values to decide whether to change texture.
        /// </summary>
        public GMSprite mSprite;

        
        /// <summary>
        /// Starts as kDefaultTexture, the same value that is restored when a sprite is cleared
        /// while texture is None.
        /// </summary>
        private ePSysTexture mTexture = kDefaultTexture;
        private float mHeadPosition;
        private bool mSpriteAnimate;
        private bool mSpriteStretch = true;
        private bool mSpriteRandom;
        
        private uint mStartColour = 0xFFFFFFFF;
        private uint mMidColour = 0xFFFFFFFF;
        private uint mEndColour = 0xFFFFFFFF;
        private bool mAdditiveBlend;
        
        /// <summary>
        /// Lifetime min and max both default to 80, and size and speed pairs likewise start with
        /// equal min and max.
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
        private float mGravityDirection = 270.0f;
        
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
        /// Each sub-emitter reference is paired with a preset-name string, which replaces the
        /// reference in JSON output while it is set, and with a count that defaults to 1.
        /// </summary>
        private GMPSEmitter mSpawnOnDeath;
        private string mSpawnOnDeathGMPreset;
        private int mSpawnOnDeathCount = 1;

        private GMPSEmitter mSpawnOnUpdate;
        private string mSpawnOnUpdateGMPreset;
        private int mSpawnOnUpdateCount = 1;
        #endregion
        /// <summary>
        /// Used both as the initial mTexture and as the fallback when spriteId is cleared while
        /// texture is None.
        /// </summary>
        private const ePSysTexture kDefaultTexture = ePSysTexture.Sphere;
    }
}
