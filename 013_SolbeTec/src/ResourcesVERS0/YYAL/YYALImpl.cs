/*
 * Adapts static delegate fields to the instance methods of the audio interfaces, and each method
 * only calls its matching field. Each field must be assigned before use, because invoking an
 * unassigned field throws NullReferenceException. The fields are static, so every instance of a
 * class shares one backend. Where the interface returns an int but the delegate returns nothing,
 * the method reports 0 after the call.
 */
using SolbeTec.Resources.YYAL.Enums;
using SolbeTec.Resources.YYAL.Interfaces;

namespace SolbeTec.Resources.YYAL;

// The audio engine's functions as the IDE's audio plugin hands them in (GMAudioEmitter.SetImpl, AudioBus.SetImpl,
// GMAudioEffect.SetImpl): the backends YYALStubSwitch gives once the stubs are off.

internal class ImplAudioEmitter : IAudioEmitter
{
    internal static Func<int> Create;
    internal static Action<int> Free;
    internal static Action<int, double, double, double> SetPosition;
    internal static Action<int, double, double, double> SetFalloff;
    internal static Action<int, double> SetGain;
    internal static Action<int, double> SetPitch;
    internal static Action<int, int> SetBusFn;

    public int CreateEmitter() => Create();

    public int FreeEmitter(int emitterHandle)
    {
        Free(emitterHandle);
        // Always 0, because the backend gives no status to pass on.
        return 0;
    }

    public int SetBus(int emitterHandle, int busHandle)
    {
        SetBusFn(emitterHandle, busHandle);
        return 0;
    }
}

internal class ImplAudioBus : IAudioBus
{
    internal static Func<int> Create;
    internal static Action<int> Free;
    internal static Func<int, int, double> GetParameterFn;
    internal static Action<int, int, double> SetParameterFn;
    internal static Func<int, int, int> GetEffect;
    internal static Action<int, int, int> SetEffectFn;
    internal static Action<int, int> ClearEffectFn;

    public int CreateBus() => Create();
    public void FreeBus(int busHandle) => Free(busHandle);
    public double GetParameter(int busHandle, int parameter) => GetParameterFn(busHandle, parameter);
    public void SetParameter(int busHandle, int parameter, double val) => SetParameterFn(busHandle, parameter, val);
    public void SetEffect(int busHandle, int effectSlot, int _effectHandle) => SetEffectFn(busHandle, effectSlot, _effectHandle);

    public int ClearEffect(int busHandle, int effectSlot)
    {
        ClearEffectFn(busHandle, effectSlot);
        // Always 0, as in FreeEmitter and SetBus.
        return 0;
    }
}

internal class ImplAudioEffect : IAudioEffect
{
    /// <summary>
    /// Takes the effect type and its parameter array, which goes to the backend as given, and
    /// returns the new effect's handle.
    /// </summary>
    internal static Func<eAudioEffectType, double[], int> Create;
    internal static Action<int> Free;
    internal static Action<int, int, double> SetParameterFn;

    public int CreateEffect(eAudioEffectType type, double[] parameters) => Create(type, parameters);
    public void FreeEffect(int handle) => Free(handle);
    public void SetParameter(int handle, int parameter, double value) => SetParameterFn(handle, parameter, value);
}
