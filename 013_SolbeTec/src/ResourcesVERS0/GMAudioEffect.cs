/*
 * Wraps one audio effect as a serialisable resource whose only data member is the effect type; the
 * parameter set and an engine handle are built by the typed constructor. Construction picks the
 * backend implementation through YYALStubSwitch, builds the default parameters for the type, and
 * asks the backend for an effect handle made from those parameters as doubles. Parameter writes go
 * through SetParameter, which updates the local parameter and then pushes its current value to the
 * backend by handle, and the finalizer frees the handle. Static helpers map between track names,
 * effect types and display labels, and SetImpl installs the engine's functions and turns the stubs
 * off.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

using SolbeTec.Resources.YYAL.Data;
using SolbeTec.Resources.YYAL.Enums;
using SolbeTec.Resources.YYAL;

namespace SolbeTec.Resources
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [DataContract]
    public class GMAudioEffect : ResourceBase,
                                 IHasAudioParam
    {
        /// <summary>
        /// Static, so one backend object is shared by every instance; each typed construction
        /// replaces it, and SetParameter and the finalizer use whichever backend was set last.
        /// </summary>
        private static SolbeTec.Resources.YYAL.Interfaces.IAudioEffect Backend;

        [DataMember]
        public eAudioEffectType Type
        {
            get;
            set;
        }

        /// <summary>
        /// Get-only and not a data member: it is filled only by the typed constructor and stays
        /// null after the parameterless one.
        /// </summary>
        public AudioEffectParameter[] Parameters
        {
            get;
        }

        /// <summary>
        /// Backend handle returned by CreateEffect; it stays 0 when the parameterless constructor
        /// is used.
        /// </summary>
        public int Handle
        {
            get;
        }

        //===========================================

        public
        GMAudioEffect
        ()
        {
        }

        public
        GMAudioEffect
        (eAudioEffectType effectType)
        {
            Backend = (SolbeTec.Resources.YYAL.Interfaces.IAudioEffect)Activator.CreateInstance(YYALStubSwitch.GetType(typeof(SolbeTec.Resources.YYAL.Interfaces.IAudioEffect)));
            Type    = effectType;

            Parameters = AudioEffectParameterSet.Create(effectType);
            Handle     = Backend.CreateEffect(Type, AudioEffectParameterSet.ToDoubleArray(Parameters));
        }

        /// <summary>
        /// Frees the handle through the shared static backend; if no backend was ever created, the
        /// null-conditional call does nothing.
        /// </summary>
        ~GMAudioEffect()
        {
            Backend?.FreeEffect(Handle);
        }

        public static
        GMAudioEffect
        FromTrackName(string trackName)
        {
            // Each match constructs a new effect, so each call also creates a backend effect.
            // Matching is exact and case-sensitive, and any other name, including null and
            // "audioEffect_bus", gives null. Example: "audioEffect_lpf2" gives an Lpf2 effect.
            switch (trackName)
            {
                case "audioEffect_bitcrusher":
                    return new GMAudioEffect(eAudioEffectType.Bitcrusher);

                case "audioEffect_compressor":
                    return new GMAudioEffect(eAudioEffectType.Compressor);

                case "audioEffect_delay":
                    return new GMAudioEffect(eAudioEffectType.Delay);

                case "audioEffect_gain":
                    return new GMAudioEffect(eAudioEffectType.Gain);

                case "audioEffect_hishelf":
                    return new GMAudioEffect(eAudioEffectType.Hishelf);

                case "audioEffect_hpf2":
                    return new GMAudioEffect(eAudioEffectType.Hpf2);

                case "audioEffect_loshelf":
                    return new GMAudioEffect(eAudioEffectType.Loshelf);

                case "audioEffect_lpf2":
                    return new GMAudioEffect(eAudioEffectType.Lpf2);

                case "audioEffect_peakeq":
                    return new GMAudioEffect(eAudioEffectType.PeakEQ);

                case "audioEffect_reverb1":
                    return new GMAudioEffect(eAudioEffectType.Reverb1);

                case "audioEffect_tremolo":
                    return new GMAudioEffect(eAudioEffectType.Tremolo);

                default:
                    return null;
            }
        }

        public static
        string
        TrackNameFromType(eAudioEffectType type)
        {
            // Inverse of FromTrackName plus a Bus entry; FromTrackName has no case for
            // "audioEffect_bus", so that name does not map back to a type. Any unlisted type, such
            // as Invalid, gives null.
            switch (type)
            {
                case eAudioEffectType.Bus:      return "audioEffect_bus";

                case eAudioEffectType.Bitcrusher:  return "audioEffect_bitcrusher";
                case eAudioEffectType.Compressor:  return "audioEffect_compressor";
                case eAudioEffectType.Delay:       return "audioEffect_delay";
                case eAudioEffectType.Gain:        return "audioEffect_gain";
                case eAudioEffectType.Hishelf:     return "audioEffect_hishelf";
                case eAudioEffectType.Hpf2:        return "audioEffect_hpf2";
                case eAudioEffectType.Loshelf:     return "audioEffect_loshelf";
                case eAudioEffectType.Lpf2:        return "audioEffect_lpf2";
                case eAudioEffectType.PeakEQ:      return "audioEffect_peakeq";
                case eAudioEffectType.Reverb1:     return "audioEffect_reverb1";
                case eAudioEffectType.Tremolo:     return "audioEffect_tremolo";

                default: return null;
            }
        }

        public AudioEffectParameter
        GetParameter
        (int index)
        {
            // Plain array access: an index outside Parameters throws, and so does any call while
            // Parameters is null.
            return Parameters[index];
        }

        public void
        SetParameter
        (int    index,
         object val)
        {
            // A bad index throws here, before the backend is touched.
            AudioEffectParameter param = Parameters[index];
            param.SetValue(val);

            // The backend receives CurrentValue as it stands after SetValue rather than the raw
            // val, so whatever SetValue stores is what the engine gets.
            Backend.SetParameter(Handle, index, param.CurrentValue);
        }

        public
        string
        GetDisplayName
        ()
        {
            // Bus, Invalid and any other unlisted type give null.
            switch (Type)
            {
                case eAudioEffectType.Bitcrusher:  return "Bitcrusher";
                case eAudioEffectType.Compressor:  return "Compressor";
                case eAudioEffectType.Delay:       return "Delay";
                case eAudioEffectType.Gain:        return "Gain";
                case eAudioEffectType.Hishelf:     return "Hi-shelf";
                case eAudioEffectType.Hpf2:        return "HPF2";
                case eAudioEffectType.Loshelf:     return "Lo-shelf";
                case eAudioEffectType.Lpf2:        return "LPF2";
                case eAudioEffectType.PeakEQ:      return "Peak-EQ";
                case eAudioEffectType.Reverb1:     return "Reverb";
                case eAudioEffectType.Tremolo:     return "Tremolo";

                default: return null;
            }
        }

        /// <summary>
        /// The audio engine's effect functions: the effects made from now on are the engine's (the stubs are off).
        /// </summary>
        public static void SetImpl(Func<eAudioEffectType, double[], int> _create, Action<int> _free, Action<int, int, double> _setParameter)
        {
            (ImplAudioEffect.Create, ImplAudioEffect.Free, ImplAudioEffect.SetParameterFn) = (_create, _free, _setParameter);
            // The functions are stored before the switch is flipped, so any construction that sees
            // the stubs off finds them already in place.
            YYALStubSwitch.UseStubs = false;
        }
    }
}
