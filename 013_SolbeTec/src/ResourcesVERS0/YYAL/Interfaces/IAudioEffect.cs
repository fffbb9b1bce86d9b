using SolbeTec.Resources.YYAL.Enums;

namespace SolbeTec.Resources.YYAL.Interfaces;

/// <summary>Marks an audio backend interface that YYALStubSwitch can give a stub for.</summary>
public interface IStubbable
{
}

/// <summary>Effect backend (native or stub).</summary>
public interface IAudioEffect : IStubbable
{
    public int CreateEffect(eAudioEffectType type, double[] parameters);
    public void FreeEffect(int handle);
    public void SetParameter(int handle, int parameter, double value);
}

/// <summary>Emitter backend (native or stub).</summary>
public interface IAudioEmitter : IStubbable
{
    public int CreateEmitter();
    public int FreeEmitter(int emitterHandle);
    public int SetBus(int emitterHandle, int busHandle);
}
