using SolbeTec.Resources.YYAL.Enums;
using SolbeTec.Resources.YYAL.Interfaces;

namespace SolbeTec.Resources.YYAL.Stubs;

/// <summary>
/// Do-nothing effect backend; every handle it creates is -1.
/// </summary>
public class StubAudioEffect : IAudioEffect
{
    public int CreateEffect(eAudioEffectType type, double[] parameters)
    {
        return -1;
    }

    public void FreeEffect(int handle)
    {}

    void IAudioEffect.SetParameter(int handle, int parameter, double value)
    {}

    // The same, as the functions the audio plugin hands back to GMAudioEffect.SetImpl when it stops.
    public static int Create(eAudioEffectType type, double[] parameters) => -1;
    public static void Free(int handle) {}
    public static void SetParameter(int handle, int parameter, double value) {}
}
