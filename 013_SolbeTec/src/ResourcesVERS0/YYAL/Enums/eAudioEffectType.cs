namespace SolbeTec.Resources.YYAL.Enums;

/// <summary>
/// The audio effect kinds; the integer value is the effect type the audio library is given.
/// </summary>
public enum eAudioEffectType
{
    Invalid = -1,
    Bus,
    Bitcrusher,
    Delay,
    Gain,
    Hpf2,
    Lpf2,
    Reverb1,
    Tremolo,
    PeakEQ,
    Hishelf,
    Loshelf,
    EQ,
    Compressor,
}
