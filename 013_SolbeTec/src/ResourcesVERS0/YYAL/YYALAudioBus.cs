using System.Runtime.InteropServices;
using SolbeTec.Resources.YYAL.Interfaces;

namespace SolbeTec.Resources.YYAL;

/// <summary>
/// Native bus backend; every call goes through yyal.dll, which must be loadable when this type is
/// first used.
/// </summary>
internal class YYALAudioBus : IAudioBus
{
    /// <summary>
    /// The handle of the main project bus.
    /// </summary>
    public static int MainBus = __BusCreate();

    [DllImport("yyal.dll", EntryPoint = "YYAL_BusCreate")]
    static extern Int32 __BusCreate();

    [DllImport("yyal.dll", EntryPoint = "YYAL_BusFree")]
    static extern void __BusFree(int busHandle);

    [DllImport("yyal.dll", EntryPoint = "YYAL_BusGetParameter")]
    static extern Int32 __BusGetParameter(int busHandle, int parameter, ref double val);

    [DllImport("yyal.dll", EntryPoint = "YYAL_BusSetParameter")]
    static extern void __BusSetParameter(int busHandle, int parameter, double val);

    [DllImport("yyal.dll", EntryPoint = "YYAL_BusSetEffect")]
    static extern void __BusSetEffect(int busHandle, int effectSlot, int _effectHandle);

    [DllImport("yyal.dll", EntryPoint = "YYAL_BusClearEffect")]
    static extern int __BusClearEffect(int busHandle, int effectSlot);

    /// <summary>
    /// Returns a newly created yyal bus.
    /// </summary>
    public int CreateBus()
    {
        return __BusCreate();
    }

    /// <summary>
    /// Frees the given audio bus.
    /// </summary>
    /// <param name="busHandle">The handle of the audio bus to destroy</param>
    public void FreeBus(int busHandle)
    {
        // -1 is the handle that means "no bus", as returned by the stub, so it is never passed to
        // the native free.
        if (busHandle != -1)
        {
            __BusFree(busHandle);
        }
    }

    /// <summary>
    /// Returns the value of the given parameter
    /// </summary>
    /// <param name="busHandle">The handle of the audio bus to check</param>
    /// <param name="parameter">The parameter to check</param>
    /// <returns></returns>
    public double GetParameter(int busHandle, int parameter)
    {
        double val = 0;
        // A nonzero return is treated as failure; val is only trusted on 0.
        if( __BusGetParameter(busHandle, parameter, ref val) != 0)
        {
            throw new ExternalException("YYAL_BusGetParameter returned an error code!");
        }

        return val;
    }

    /// <summary>
    /// Sets the given parameter to the given value.
    /// </summary>
    /// <param name="busHandle">The handle of the audio bus to modify</param>
    /// <param name="parameter">The parameter to modify</param>
    /// <param name="val">The value to set</param>
    public void SetParameter(int busHandle, int parameter, double val)
    {
        // No error code is returned by this entry point, so failures go unreported.
        __BusSetParameter(busHandle, parameter, val);
    }

    public void SetEffect(int busHandle, int effectSlot, int _effectHandle)
    {
        __BusSetEffect(busHandle, effectSlot, _effectHandle);
    }

    public int ClearEffect(int busHandle, int effectSlot)
    {
        // Passes the native result through unchecked; the caller decides whether it matters.
        return __BusClearEffect(busHandle, effectSlot);
    }
}
