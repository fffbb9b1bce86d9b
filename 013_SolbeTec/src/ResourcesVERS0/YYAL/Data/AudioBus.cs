/*
 * Wraps one audio bus handle from a backend that YYALStubSwitch chooses at construction, with up
 * to eight effect slots and a parameter array mirroring what is sent to the backend. SetImpl
 * installs the engine functions and turns stubs off. Only buses constructed afterwards get the
 * non-stub backend; an existing bus keeps the backend it was built with.
 */
using System.Runtime.Serialization;
using SolbeTec.Resources.YYAL.Enums;
using SolbeTec.Resources.YYAL.Interfaces;

namespace SolbeTec.Resources.YYAL.Data;

[DataContract]
public class AudioBus : IHasAudioParam
{
    private IAudioBus Backend;

    public eAudioEffectType Type => eAudioEffectType.Bus;

    public static int EffectSlots => 8;

    public int EffectSlotsUsed => Effects.Count;

    public AudioEffectParameter[] Parameters { get; private set; }

    public int Handle { get; private set; }

    private List<GMAudioEffect> Effects { get; set; }

    public AudioBus()
    {
        Type type = YYALStubSwitch.GetType(typeof(IAudioBus));
        Backend = (IAudioBus) Activator.CreateInstance(type)!;

        Effects = new List<GMAudioEffect>();
        Parameters = AudioEffectParameterSet.Create(eAudioEffectType.Bus);
        // With the stub backend every handle is -1.
        Handle = Backend.CreateBus();
    }

    ~AudioBus()
    {
        Backend.FreeBus(Handle);
    }

    public void SetLayout(List<GMAudioEffect> effects)
    {
        // For example, 10 effects fill slots 0-7 and the rest are dropped, while 3 effects fill
        // slots 0-2 and slots 3-7 are cleared.
        int slots = Math.Min(effects.Count, EffectSlots);
        Effects = effects.GetRange(0, slots);

        for (int i = 0; i < slots; ++i)
        {
            Backend.SetEffect(Handle, i, effects[i].Handle);
        }

        for (int i = slots; i < EffectSlots; ++i)
        {
            Backend.ClearEffect(Handle, i);
        }
    }

    public void SetParameter(int index, object val)
    {
        AudioEffectParameter parameter = Parameters[index];
        parameter.SetValue(val);
        // The value is first clamped to the parameter's range, so setting index 0 (bypass, 0..1)
        // to 5 sends 1.
        Backend.SetParameter(Handle, index, parameter.CurrentValue);
    }

    public string GetDisplayName()
    {
        return "Bus";
    }

    /// <summary>
    /// The audio engine's bus functions: the buses made from now on are the engine's (the stubs are off).
    /// </summary>
    public static void SetImpl(Func<int> _create, Action<int> _free, Func<int, int, double> _getParameter,
        Action<int, int, double> _setParameter, Func<int, int, int> _getEffect, Action<int, int, int> _setEffect,
        Action<int, int> _clearEffect)
    {
        (ImplAudioBus.Create, ImplAudioBus.Free, ImplAudioBus.GetParameterFn, ImplAudioBus.SetParameterFn) = (_create, _free, _getParameter, _setParameter);
        (ImplAudioBus.GetEffect, ImplAudioBus.SetEffectFn, ImplAudioBus.ClearEffectFn) = (_getEffect, _setEffect, _clearEffect);
        YYALStubSwitch.UseStubs = false;
    }
}
