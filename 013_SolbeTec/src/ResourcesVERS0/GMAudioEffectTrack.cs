using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec.Resources.FastSerialisation;

namespace SolbeTec.Resources
{
    /// <summary>
    /// Parameter track that drives an audio effect; its name selects the effect, and the name
    /// "audioEffect_bus" means the owning audio track's bus.
    /// </summary>
    [DataContract]
    public class GMAudioEffectTrack : GMParameterTrack
    {
        private KeyframeStore<AudioEffectKeyframe> mKeyframes = new KeyframeStore<AudioEffectKeyframe>();
        [DataMember]
        public KeyframeStore<AudioEffectKeyframe> keyframes
        {
            get => GetValue(mKeyframes);
            set => SetValueAndAlwaysThrowChange(value, ref mKeyframes);
        }

        private IHasAudioParam m_effect = null;
        public IHasAudioParam Effect => m_effect;

        public GMAudioEffectTrack()
        {
            name = "variable";
            m_effect = null;
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);
            IReadOnlyList<IKeyframe> keyframes = this.keyframes.GetKeyframes();

            if (keyframes != null)
            {
                foreach (var keyframe in keyframes)
                {
                    // Keyframes are re-pointed at this store's collection before their own
                    // PostDeserialise, so they can find their container.
                    keyframe.Owner = this.keyframes.Keyframes;
                    keyframe.PostDeserialise(_project, this);
                }
            }
        }

        protected override void SetIChangeableOwners()
        {
            base.SetIChangeableOwners();
            if (keyframes != null) keyframes.Owner = this;
        }

        /// <summary>
        /// Effects are created once the track is named on parse (thus the method names). Otherwise, the name is unknown until after this object is created.
        /// The effect is created the first time the track is evaluated and reused afterwards.
        /// </summary>
        public IHasAudioParam InstantiateEffect(GMAudioTrack parentTrack)
        {
            // The effect is cached for the life of the track; renaming afterwards does not swap
            // the effect.
            if (m_effect != null)
            {
                return m_effect;
            }

            // A bus track shares its parent's bus object instead of creating an effect.
            if (IsBusTrack)
            {
                m_effect = parentTrack.Bus;
            }
            else
            {
                // The result may be null or invalid when the name maps to no effect; callers check
                // both.
                m_effect = GMAudioEffect.FromTrackName(name);
            }
            return m_effect;
        }

        public bool IsBusTrack => name == "audioEffect_bus";
    }
}
