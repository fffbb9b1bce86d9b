using SolbeTec.Resources.YYAL.Enums;

namespace SolbeTec.Resources.YYAL.Data;

public static class AudioEffectParameterSet
{
    /// <summary>
    /// Creates the parameters of the given type of audio effect.
    /// </summary>
    /// <param name="type">The type of audio effect to create the parameters for.</param>
    /// <returns></returns>
    public static AudioEffectParameter[] Create(eAudioEffectType type)
    {
        // Every listed type starts with a bool bypass at index 0, with range 0..1 and default 0.
        // Bool and int parameters still keep their bounds and defaults as doubles. Parameters
        // whose upper bound is float.MaxValue are in practice clamped only from below. The peak
        // and shelf gain minimum of 1e-6 keeps those values above zero. Any type not listed, such
        // as Invalid, gives null.
        return type switch
        {
            eAudioEffectType.Bus => new AudioEffectParameter[]
            {
                new(eAudioEffectType.Bus, "bypass", typeof(bool), 0, 1, 0),
                new(eAudioEffectType.Bus, "gain", typeof(float), 0, float.MaxValue, 1),
            },
            eAudioEffectType.Bitcrusher => new AudioEffectParameter[]
            {
                new(eAudioEffectType.Bitcrusher, "bypass", typeof(bool), 0, 1, 0),
                new(eAudioEffectType.Bitcrusher, "gain", typeof(float), 0, float.MaxValue, 1),
                new(eAudioEffectType.Bitcrusher, "factor", typeof(int), 1, 100, 20),
                new(eAudioEffectType.Bitcrusher, "resolution", typeof(int), 2, 16, 8),
                new(eAudioEffectType.Bitcrusher, "mix", typeof(float), 0, 1, 0.8),
            },
            eAudioEffectType.Delay => new AudioEffectParameter[]
            {
                new(eAudioEffectType.Delay, "bypass", typeof(bool), 0, 1, 0),
                new(eAudioEffectType.Delay, "time", typeof(float), 0.0, 5.0, 0.2),
                new(eAudioEffectType.Delay, "feedback", typeof(float), 0.0, 1.0, 0.5),
                new(eAudioEffectType.Delay, "mix", typeof(float), 0.0, 1.0, 0.35),
            },
            eAudioEffectType.Gain => new AudioEffectParameter[]
            {
                new(eAudioEffectType.Gain, "bypass", typeof(bool), 0, 1, 0),
                new(eAudioEffectType.Gain, "gain", typeof(float), 0f, float.MaxValue, 0.5),
            },
            eAudioEffectType.Hpf2 => new AudioEffectParameter[]
            {
                new(eAudioEffectType.Hpf2, "bypass", typeof(bool), 0, 1, 0),
                new(eAudioEffectType.Hpf2, "cutoff", typeof(float), 10.0f, 20000.0f, 1500.0f),
                new(eAudioEffectType.Hpf2, "q", typeof(float), 1.0f, 100.0f, 1.5f),
            },
            eAudioEffectType.Lpf2 => new AudioEffectParameter[]
            {
                new(eAudioEffectType.Lpf2, "bypass", typeof(bool), 0, 1, 0),
                new(eAudioEffectType.Lpf2, "cutoff", typeof(float), 10.0f, 20000.0f, 500.0f),
                new(eAudioEffectType.Lpf2, "q", typeof(float), 1.0f, 100.0f, 1.5f),
            },
            eAudioEffectType.Reverb1 => new AudioEffectParameter[]
            {
                new(eAudioEffectType.Reverb1, "bypass", typeof(bool), 0, 1, 0),
                new(eAudioEffectType.Reverb1, "size", typeof(float), 0, 1, 0.7),
                new(eAudioEffectType.Reverb1, "damp", typeof(float), 0, 1, 0.1),
                new(eAudioEffectType.Reverb1, "mix", typeof(float), 0, 1, 0.35),
            },
            eAudioEffectType.Tremolo => new AudioEffectParameter[]
            {
                new(eAudioEffectType.Tremolo, "bypass", typeof(bool), 0, 1, 0),
                new(eAudioEffectType.Tremolo, "rate", typeof(float), 0.0f, 20.0f, 5.0f),
                new(eAudioEffectType.Tremolo, "intensity", typeof(float), 0.0f, 1.0f, 1.0f),
                new(eAudioEffectType.Tremolo, "offset", typeof(float), 0.0f, 1.0f, 0.0f),
                new(eAudioEffectType.Tremolo, "shape", typeof(int), 0.0f, 4.0f, 0.0f),
            },
            eAudioEffectType.PeakEQ => new AudioEffectParameter[]
            {
                new(eAudioEffectType.PeakEQ, "bypass", typeof(bool), 0, 1, 0),
                new(eAudioEffectType.PeakEQ, "freq", typeof(float), 10.0f, 20000.0f, 1500.0f),
                new(eAudioEffectType.PeakEQ, "q", typeof(float), 1.0f, 100.0f, 1.0f),
                new(eAudioEffectType.PeakEQ, "gain", typeof(float), 1e-6, float.MaxValue, 0.01),
            },
            eAudioEffectType.Hishelf => new AudioEffectParameter[]
            {
                new(eAudioEffectType.Hishelf, "bypass", typeof(bool), 0, 1, 0),
                new(eAudioEffectType.Hishelf, "freq", typeof(float), 10.0f, 20000.0f, 5000.0f),
                new(eAudioEffectType.Hishelf, "q", typeof(float), 1.0f, 100.0f, 1.0f),
                new(eAudioEffectType.Hishelf, "gain", typeof(float), 1e-6, float.MaxValue, 0.01),
            },
            eAudioEffectType.Loshelf => new AudioEffectParameter[]
            {
                new(eAudioEffectType.Loshelf, "bypass", typeof(bool), 0, 1, 0),
                new(eAudioEffectType.Loshelf, "freq", typeof(float), 10.0f, 20000.0f, 500.0f),
                new(eAudioEffectType.Loshelf, "q", typeof(float), 1.0f, 100.0f, 1.0f),
                new(eAudioEffectType.Loshelf, "gain", typeof(float), 1e-6, float.MaxValue, 0.01),
            },
            eAudioEffectType.EQ => new AudioEffectParameter[]
            {
                new(eAudioEffectType.EQ, "bypass", typeof(bool), 0, 1, 0),
            },
            eAudioEffectType.Compressor => new AudioEffectParameter[]
            {
                new(eAudioEffectType.Compressor, "bypass", typeof(bool), 0, 1, 0),
                new(eAudioEffectType.Compressor, "ingain", typeof(float), 0, float.MaxValue, 1),
                new(eAudioEffectType.Compressor, "threshold", typeof(float), 0.001, 1, 0.125f),
                new(eAudioEffectType.Compressor, "ratio", typeof(float), 1, float.MaxValue, 4),
                new(eAudioEffectType.Compressor, "attack", typeof(float), 0.001, 0.1, 0.05),
                new(eAudioEffectType.Compressor, "release", typeof(float), 0.01, 1.0f, 0.25f),
                new(eAudioEffectType.Compressor, "outgain", typeof(float), 0, float.MaxValue, 1),
            },
            _ => null
        };
    }

    /// <summary>
    /// Copies each parameter's CurrentValue in array order; a fresh Delay set gives [0, 0.2, 0.5,
    /// 0.35].
    /// </summary>
    public static double[] ToDoubleArray(AudioEffectParameter[] parameters)
    {
        // The result has one slot per parameter, so an empty input gives an empty result.
        double[] array = new double[parameters.Length];

        for (int i = 0; i < parameters.Length; ++i)
        {
            array[i] = parameters[i].CurrentValue;
        }

        return array;
    }

    /// <summary>
    /// Rebuilds the default set for the parameter's EffectType and returns the position of the
    /// first entry with the same Name, or -1 if none matches; for example, Delay "feedback" gives
    /// 2. A parameter from the default constructor has EffectType Invalid, so Create returns null
    /// and Array.FindIndex throws ArgumentNullException.
    /// </summary>
    public static int GetParameterIndex(AudioEffectParameter parameter)
    {
        return Array.FindIndex(Create(parameter.EffectType), (x) => x.Name == parameter.Name);
    }

    /// <summary>
    /// Builds a whole set just to read its length, for example 7 for Compressor. A type with no set
    /// makes Create return null, which throws NullReferenceException here.
    /// </summary>
    public static int GetParameterCount(eAudioEffectType type)
    {
        return Create(type).Length;
    }

    /// <summary>
    /// Counts the default set of the parameter's EffectType rather than any particular array, so
    /// every parameter of one type gets the same answer.
    /// </summary>
    public static int GetParameterCount(AudioEffectParameter parameter)
    {
        return GetParameterCount(parameter.EffectType);
    }
}
