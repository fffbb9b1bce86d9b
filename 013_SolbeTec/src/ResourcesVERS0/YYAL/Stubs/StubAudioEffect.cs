using SolbeTec.ResourcesVERS0.YYAL.Enums;
using SolbeTec.ResourcesVERS0.YYAL.Interfaces;

namespace SolbeTec.ResourcesVERS0.YYAL.Stubs;

/// <summary>
/// Do-nothing effect backend; every handle it creates is -1.
/// </summary>
internal class StubAudioEffect : IAudioEffect
{
    public int CreateEffect(eAudioEffectType type, double[] parameters)
    {
        return -1;
    }

    public void FreeEffect(int handle)
    {}

    public void SetParameter(int handle, int parameter, double value)
    {}
}
