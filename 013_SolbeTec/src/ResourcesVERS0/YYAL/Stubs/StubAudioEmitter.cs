/*
 * Stands in for the emitter backend while stubs are on, ignoring every argument.
 */
using SolbeTec.Resources.YYAL.Interfaces;

namespace SolbeTec.Resources.YYAL.Stubs;

public class StubAudioEmitter : IAudioEmitter
{
    /// <summary>
    /// Every emitter created here gets handle -1.
    /// </summary>
    public int CreateEmitter()
    {
        return -1;
    }

    /// <summary>
    /// Returns 0, the value YYALAudioEmitter treats as success, so callers see no error.
    /// </summary>
    public int FreeEmitter(int emitterHandle)
    {
        return 0;
    }

    /// <summary>
    /// Bus assignment reports the same 0.
    /// </summary>
    int IAudioEmitter.SetBus(int emitterHandle, int busHandle)
    {
        return 0;
    }

    // The same, as the functions the audio plugin hands back to GMAudioEmitter.SetImpl when it stops.
    public static int Create() => -1;
    public static void Free(int emitterHandle) {}
    public static void SetPosition(int emitterHandle, double x, double y, double z) {}
    public static void SetFalloff(int emitterHandle, double falloffRef, double falloffMax, double falloffFac) {}
    public static void SetGain(int emitterHandle, double gain) {}
    public static void SetPitch(int emitterHandle, double pitch) {}
    public static void SetBus(int emitterHandle, int busHandle) {}
}
