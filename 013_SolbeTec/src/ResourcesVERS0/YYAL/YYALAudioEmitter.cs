/*
 * Calls the emitter functions of yyal.dll through P/Invoke. Every wrapper except creation treats a
 * non-zero return as failure and throws ExternalException, so a wrapper that returns normally
 * always returns 0.
 */
using System.Runtime.InteropServices;
using SolbeTec.Resources.YYAL.Enums;
using SolbeTec.Resources.YYAL.Interfaces;

namespace SolbeTec.Resources.YYAL;

public class YYALAudioEmitter : IAudioEmitter
{
    [DllImport("yyal.dll", EntryPoint = "YYAL_EmitterCreate")]
    static extern Int32 __EmitterCreate();

    [DllImport("yyal.dll", EntryPoint = "YYAL_EmitterFree")]
    static extern Int32 __EmitterFree(int emitterHandle);

    [DllImport("yyal.dll", EntryPoint = "YYAL_EmitterSetBus")]
    static extern Int32 __EmitterSetBus(int emitterHandle, int busHandle);

    [DllImport("yyal.dll", EntryPoint = "YYAL_EmitterSetPosition")]
    static extern Int32 __EmitterSetPosition(int emitterHandle, double x, double y, double z);

    public int CreateEmitter()
    {
        // The native handle is returned unchecked.
        return __EmitterCreate();
    }

    public int FreeEmitter(int emitterHandle)
    {
        int ret = __EmitterFree(emitterHandle);
        if (ret != 0)
        {
            throw new ExternalException("YYAL_EmitterFree returned an error code!");
        }

        return ret;
    }

    /// <summary>
    /// Neither handle is checked here; only the native result decides whether this throws.
    /// </summary>
    public int SetBus(int emitterHandle, int busHandle)
    {
        int ret = __EmitterSetBus(emitterHandle, busHandle);
        if (ret != 0)
        {
            throw new ExternalException("YYAL_EmitterSetBus returned an error code!");
        }

        return ret;
    }

    /// <summary>
    /// x, y and z reach the native call in that order, with the same error check as the other
    /// wrappers.
    /// </summary>
    public int SetPosition(int emitterHandle, double x, double y, double z)
    {
        int ret = __EmitterSetPosition(emitterHandle, x, y, z);
        if (ret != 0)
        {
            throw new ExternalException("YYAL_EmitterSetPosition returned an error code!");
        }

        return ret;
    }
}
