using SolbeTec.Resources.YYAL.Enums;
using SolbeTec.Resources.YYAL.Interfaces;

namespace SolbeTec.Resources.YYAL.Stubs;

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
