/*
 * Forwards effect creation, freeing and parameter changes to yyal.dll through P/Invoke, without
 * checking any result.
 */
using System.Runtime.InteropServices;
using SolbeTec.Resources.YYAL.Enums;
using SolbeTec.Resources.YYAL.Interfaces;

namespace SolbeTec.Resources.YYAL;

internal class YYALAudioEffect : IAudioEffect
{
    [DllImport("yyal.dll", EntryPoint = "YYAL_EffectCreate")]
    static extern Int32 __EffectCreate(int type, double[] parameters);

    [DllImport("yyal.dll", EntryPoint = "YYAL_EffectFree")]
    static extern void __EffectFree(int handle);

    [DllImport("yyal.dll", EntryPoint = "YYAL_EffectSetParam")]
    static extern void __EffectSetParam(int handle, int parameter, double value);

    public int CreateEffect(eAudioEffectType type, double[] parameters)
    {
        return __EffectCreate((int)type, parameters);
    }

    public void FreeEffect(int handle)
    {
        __EffectFree(handle);
    }

    public void SetParameter(int handle, int parameter, double value)
    {
        __EffectSetParam(handle, parameter, value);
    }
}
