/*
 * Defines the asset-backed track types under GMResourceTrack, each owning a typed KeyframeStore.
 * Their PostDeserialise runs the base track load, finishes every keyframe with the track as
 * context, and then appends the track's reference patches to its parent's list. The audio track
 * also owns an AudioBus: every assignment of its tracks reorders the children and rebuilds the bus
 * layout from the effect tracks, creating each effect on first use. The sprite-frames track
 * rebinds its keyframes to the owning sprite's frames by position, drops surplus keyframes and
 * writes the summed length back to the owning sequence.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using GMSCLibrary23;
using Newtonsoft.Json;
using SolbeTec.Inspector;
using SolbeTec.Resources.FastSerialisation;
using SolbeTec.Resources.YYAL.Data;
using SolbeTec.MVC.Sequences;

namespace SolbeTec.Resources
{
    [DataContract]
    public class GMAudioTrack : GMResourceTrack, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        [DataMember]
        public KeyframeStore<AudioKeyframe> keyframes { get => GetValue(mKeyframes); set => SetValueAndAlwaysThrowChange(value, ref mKeyframes); }

        /// <summary>
        /// The bus is created with the track, and an effect track named audioEffect_bus resolves to
        /// this object instead of a new effect.
        /// </summary>
        public AudioBus Bus = new AudioBus();

        private KeyframeStore<AudioKeyframe> mKeyframes = new KeyframeStore<AudioKeyframe>();

        public GMAudioTrack()
        {

        }

        /// <summary>
        /// _init is not read, and the base constructor already sets the same default name.
        /// </summary>
        public GMAudioTrack(bool _init)
        {
            name = "variable";
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);
            IReadOnlyList<IKeyframe> keyframes = this.keyframes.GetKeyframes();

            if (keyframes != null)
            {
                foreach (var keyframe in keyframes)
                {
                    keyframe.PostDeserialise(_project, this);
                }
            }

            // The patch entries are copied up only after every keyframe has been
            // post-deserialised.
            parent?.m_refPatchList.AddRange(m_refPatchList);
        }

        /// <summary>
        /// After the base owners are set, the store's Owner becomes this track.
        /// </summary>
        protected override void SetIChangeableOwners()
        {
            base.SetIChangeableOwners();
            if (keyframes != null) keyframes.Owner = this;
        }

        [DataMember]
        public override ResourceList<GMBaseTrack> tracks
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => mTracks;
            // Children are placed in three groups. First come ordinary parameter tracks sorted by
            // name. Next come effect tracks, with the bus track first, because OrderBy puts false
            // before true and the other effects keep their given order. Last come non-parameter
            // tracks in their given order. Example: [sprite, effect "reverb", effect
            // "audioEffect_bus", real "vol"] becomes [real "vol", effect "audioEffect_bus", effect
            // "reverb", sprite].
            set
            {
                // Force ParameterTracks to the top.
                if (value != null)
                {
                    mTracks = value.Where(i => i is GMParameterTrack && !(i is GMAudioEffectTrack)).OrderBy(i => i.name)
                        .Concat(value.Where(i => i is GMAudioEffectTrack).OrderBy(i => i.name != "audioEffect_bus"))
                        .Concat(value.Where(i => !(i is GMParameterTrack))).ToResourceList();

                    if (State == ResourceState.Active) // Needed for GMSprite
                    {
                        foreach (var item in value)
                        {
                            item.parent = this;
                        }
                    }
                }
                else
                {
                    mTracks = null;
                }

                // Rebuilt on every assignment so the bus tracks the current effect chain; a null
                // track list gives an empty layout.
                AssertBusLayout();
                // INotifyPropertyChanged listeners are told about tracks before the resource
                // change is raised.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(tracks)));
                Throw_Change(nameof(tracks));
            }
        }
        /// <summary>
        /// The count comes from the bus, so it reflects the layout from the most recent SetLayout.
        /// </summary>
        public int EffectSlotsUsed => Bus.EffectSlotsUsed;

        /// <summary>
        /// Effects are collected from the effect tracks in their current child order.
        /// InstantiateEffect creates an effect on a track's first call and returns the cached one
        /// afterwards. The bus track is skipped because it resolves to Bus itself, and null or
        /// invalid effects are left out before the list replaces the bus layout.
        /// </summary>
        private void AssertBusLayout()
        {
            List<GMAudioEffect> gmFx = new List<GMAudioEffect>();
            // A null tracks list is treated as empty, so SetLayout then receives an empty list.
            foreach (var track in (this.tracks ?? Enumerable.Empty<GMBaseTrack>()).Where(o => o is GMAudioEffectTrack effectTrack))
            {
                GMAudioEffectTrack audioEffectTrack = ((GMAudioEffectTrack)track);
                IHasAudioParam fx = audioEffectTrack.InstantiateEffect(this);
                if (fx != null && fx.IsValid && !audioEffectTrack.IsBusTrack)
                {
                    gmFx.Add(fx as GMAudioEffect);
                }
            }
            Bus.SetLayout(gmFx);
        }
    }

    [DataContract]
    public class GMCodeTrack : GMResourceTrack
    {
        private KeyframeStore<CodeKeyframe> mKeyframes = new KeyframeStore<CodeKeyframe>();
        [DataMember]
        public KeyframeStore<CodeKeyframe> keyframes { get => GetValue(mKeyframes); set => SetValueAndAlwaysThrowChange(value, ref mKeyframes); }

        public GMCodeTrack()
        {
            name = "variable";
        }

        /// <summary>
        /// This follows the same load order as the other resource tracks: the base load, then each
        /// keyframe with this track as context, then the patch entries are copied to the parent.
        /// </summary>
        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);
            IReadOnlyList<IKeyframe> keyframes = this.keyframes.GetKeyframes();

            if (keyframes != null)
            {
                foreach (var keyframe in keyframes)
                {
                    keyframe.PostDeserialise(_project, this);
                }
            }

            parent?.m_refPatchList.AddRange(m_refPatchList);
        }

        /// <summary>
        /// After the base owners are set, the store's Owner becomes this track.
        /// </summary>
        protected override void SetIChangeableOwners()
        {
            base.SetIChangeableOwners();
            if (keyframes != null) keyframes.Owner = this;
        }
    }

    [DataContract]
    public class GMGraphicTrack : GMResourceTrack
    {
        private KeyframeStore<AssetSpriteKeyframe> mKeyframes = new KeyframeStore<AssetSpriteKeyframe>();
        [DataMember]
        public KeyframeStore<AssetSpriteKeyframe> keyframes { get => GetValue(mKeyframes); set => SetValueAndAlwaysThrowChange(value, ref mKeyframes); }

        public GMGraphicTrack()
        {
            name = "variable";
        }

        /// <summary>
        /// The base load runs first, then each keyframe's own load, then the patch entries are
        /// copied to the parent.
        /// </summary>
        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);
            IReadOnlyList<IKeyframe> keyframes = this.keyframes.GetKeyframes();

            if (keyframes != null)
            {
                foreach (var keyframe in keyframes)
                {
                    keyframe.PostDeserialise(_project, this);
                }
            }

            parent?.m_refPatchList.AddRange(m_refPatchList);
        }

        protected override void SetIChangeableOwners()
        {
            base.SetIChangeableOwners();
            if (keyframes != null) keyframes.Owner = this;
        }
    }

    [DataContract]
    public class GMInstanceTrack : GMResourceTrack
    {
        private KeyframeStore<AssetInstanceKeyframe> mKeyframes = new KeyframeStore<AssetInstanceKeyframe>();
        [DataMember]
        public KeyframeStore<AssetInstanceKeyframe> keyframes { get => GetValue(mKeyframes); set => SetValueAndAlwaysThrowChange(value, ref mKeyframes); }

        public GMInstanceTrack()
        {
            name = "variable";
        }

        /// <summary>
        /// The base load runs first, then each keyframe's own load, then the patch entries are
        /// copied to the parent.
        /// </summary>
        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);
            IReadOnlyList<IKeyframe> keyframes = this.keyframes.GetKeyframes();

            if (keyframes != null)
            {
                foreach (var keyframe in keyframes)
                {
                    keyframe.PostDeserialise(_project, this);
                }
            }

            parent?.m_refPatchList.AddRange(m_refPatchList);
        }

        protected override void SetIChangeableOwners()
        {
            base.SetIChangeableOwners();
            if (keyframes != null) keyframes.Owner = this;
        }
    }

    [DataContract]
    public class GMParticleTrack : GMResourceTrack
    {
        private KeyframeStore<AssetParticleSystemKeyframe> mKeyframes = new KeyframeStore<AssetParticleSystemKeyframe>();
        [DataMember]
        public KeyframeStore<AssetParticleSystemKeyframe> keyframes
        {
            get => GetValue(mKeyframes);
            set => SetValueAndAlwaysThrowChange(value, ref mKeyframes);
        }

        public GMParticleTrack()
        {
            name = "variable";
        }

        /// <summary>
        /// The base load runs first, then each keyframe's own load, then the patch entries are
        /// copied to the parent.
        /// </summary>
        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);
            IReadOnlyList<IKeyframe> keyframes = this.keyframes.GetKeyframes();

            if (keyframes != null)
            {
                foreach (var keyframe in keyframes)
                {
                    keyframe.PostDeserialise(_project, this);
                }
            }

            parent?.m_refPatchList.AddRange(m_refPatchList);
        }

        protected override void SetIChangeableOwners()
        {
            base.SetIChangeableOwners();
            if (keyframes != null) keyframes.Owner = this;
        }
    }

    [DataContract]
    public class GMResourceTrack : GMBaseTrack
    {
        /// <summary>
        /// This is the common base of the asset-backed tracks and only sets the default name.
        /// </summary>
        public GMResourceTrack()
        {
            name = "variable";
        }
    }
    [DataContract]
    public class GMSequenceTrack : GMResourceTrack
    {
        private KeyframeStore<AssetSequenceKeyframe> mKeyframes = new KeyframeStore<AssetSequenceKeyframe>();
        [DataMember]
        public KeyframeStore<AssetSequenceKeyframe> keyframes { get => GetValue(mKeyframes); set => SetValueAndAlwaysThrowChange(value, ref mKeyframes); }

        public GMSequenceTrack()
        {
            name = "variable";
            // Sequence tracks start with the ChildrenShouldIgnoreOrigin trait.
            traits = eTrackTraits.ChildrenShouldIgnoreOrigin;
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);
            // The trait is set again after loading, so any other traits value read from the file
            // is replaced.
            traits = eTrackTraits.ChildrenShouldIgnoreOrigin;

            IReadOnlyList<IKeyframe> keyframes = this.keyframes.GetKeyframes();

            if (keyframes != null)
            {
                foreach (var keyframe in keyframes)
                {
                    keyframe.PostDeserialise(_project, this);
                }
            }

            parent?.m_refPatchList.AddRange(m_refPatchList);
        }

        protected override void SetIChangeableOwners()
        {
            base.SetIChangeableOwners();
            if (keyframes != null) keyframes.Owner = this;
        }
    }

    [DataContract]
    public class GMSpriteFramesTrack : GMResourceTrack
    {
        private GMSprite mSpriteId;

        /// <summary>
        /// Name is fixed to frames and the setter discards its value, so the constructor's name =
        /// "variable" and any loaded name have no effect.
        /// </summary>
        [DataMember]
        public override string name { get => "frames"; set { } } // hardcode the name
        [DataMember]
        [InspectableIgnore]
        [JsonConverter(typeof(ResourceLinkConverter))]
        [GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
        public GMSprite spriteId
        {
            get => mSpriteId;
            // The sprite is stored through UpdateResourceReference and serialised as a resource
            // link by the converter.
            set => UpdateResourceReference(value, ref mSpriteId);
        }

        private KeyframeStore<SpriteFrameKeyframe> mKeyframes = new KeyframeStore<SpriteFrameKeyframe>();
        [DataMember]
        public KeyframeStore<SpriteFrameKeyframe> keyframes { get => GetValue(mKeyframes); set => SetValueAndAlwaysThrowChange(value, ref mKeyframes); }

        public GMSpriteFramesTrack()
        {
            name = "variable";
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);

            IReadOnlyList<IKeyframe> keyframes = this.keyframes.GetKeyframes();
            if (keyframes != null)
            {
                int lengthOfSequence = 0;
                int lastGoodSpriteFrame = 0;
                List<float> keysToDelete = new List<float>();
                // The sprite is found through the Owner chain: this track's Owner must be a
                // GMSequence whose Owner is a GMSprite. Otherwise sprite is null and
                // numberOfFrames is 0.
                GMSequence sequence = Owner as GMSequence;
                GMSprite sprite = sequence?.Owner as GMSprite;
                int numberOfFrames = sprite?.frames?.Count ?? 0;

                // Keyframes are matched to frames by position, not by key, so the i-th keyframe
                // gets frame i. Example: with 3 frames and 5 keyframes, keyframes 0 to 2 take
                // frames 0 to 2, and the keys of keyframes 3 and 4 are queued for removal.
                foreach (Keyframe<SpriteFrameKeyframe> keyframe in keyframes)
                {
                    SpriteFrameKeyframe data = keyframe.GetValue(0);
                    // Without a sprite, no keyframe is rebound, post-deserialised or queued for
                    // removal; only lengths are summed.
                    if (sprite != null)
                    {
                        if (lastGoodSpriteFrame < numberOfFrames)
                        {
                            data.Id = sprite.frames[lastGoodSpriteFrame];
                            keyframe.PostDeserialise(_project, this);
                        }
                        else
                        {
                            keysToDelete.Add(keyframe.Key);
                        }
                    }
                    // Each Length is cast to int before it is added, and this runs for every
                    // keyframe, including those queued for removal.
                    lengthOfSequence += (int)keyframe.Length;
                    lastGoodSpriteFrame++;
                }
                // We don't create a keyframe at the start of the sequence, so its difficult to tell
                // what was invalid and what was at the start
                // so we check afterwards.
                foreach (float keyToDelete in keysToDelete)
                {
                    // Keyframes are removed by key, and removal waits until the enumeration of the
                    // keyframe list has finished.
                    this.keyframes.Remove(keyToDelete, false);
                }

                // Update sequence length.
                if (sequence != null)
                {
                    // The summed length is written back only when the owner is a sequence.
                    sequence.length = lengthOfSequence;
                }
            }

            parent?.m_refPatchList.AddRange(m_refPatchList);
        }

        protected override void SetIChangeableOwners()
        {
            base.SetIChangeableOwners();
            if (keyframes != null) keyframes.Owner = this;
        }
    }

    [DataContract]
    public class GMTextTrack : GMResourceTrack
    {
        private KeyframeStore<AssetTextKeyframe> mKeyframes = new KeyframeStore<AssetTextKeyframe>();
        [DataMember]
        public KeyframeStore<AssetTextKeyframe> keyframes { get => GetValue(mKeyframes); set => SetValueAndAlwaysThrowChange(value, ref mKeyframes); }

        public GMTextTrack()
        {
            name = "variable";
        }

        public override void PostDeserialise(GMProject _project)
        {
            // The base load runs first, then each keyframe's own load, then the patch entries are
            // copied to the parent.
            base.PostDeserialise(_project);
            IReadOnlyList<IKeyframe> keyframes = this.keyframes.GetKeyframes();

            if (keyframes != null)
            {
                foreach (var keyframe in keyframes)
                {
                    keyframe.PostDeserialise(_project, this);
                }
            }

            parent?.m_refPatchList.AddRange(m_refPatchList);
        }

        /// <summary>
        /// After the base owners are set, the store's Owner becomes this track.
        /// </summary>
        protected override void SetIChangeableOwners()
        {
            base.SetIChangeableOwners();
            if (keyframes != null) keyframes.Owner = this;
        }
    }
}
