using SolbeTec.Resources.YYAL.Interfaces;

namespace SolbeTec.Resources.YYAL.Stubs;

/// <summary>
/// Do-nothing bus used when the stub switch is on; every handle it returns is -1, so no real bus
/// ever exists.
/// </summary>
public class StubAudioBus : IAudioBus
{
    /// <summary>
    /// The handle of the main project bus.
    /// </summary>
    public static int MainBus = -1;

    /// <summary>
    /// Returns a newly created yyal bus.
    /// </summary>
    public int CreateBus()
    {
        // Always -1, the same value the native FreeBus treats as "no bus" and skips.
        return -1;
    }

    /// <summary>
    /// Frees the given audio bus.
    /// </summary>
    /// <param name="busHandle">The handle of the audio bus to destroy</param>
    public void FreeBus(int busHandle)
    {}

    /// <summary>
    /// Returns the value of the given parameter
    /// </summary>
    /// <param name="busHandle">The handle of the audio bus to check</param>
    /// <param name="parameter">The parameter to check</param>
    /// <returns></returns>
    double IAudioBus.GetParameter(int busHandle, int parameter)
    {
        // Always -1 regardless of handle or parameter; callers cannot tell this from a real
        // reading.
        return -1;
    }

    /// <summary>
    /// Sets the given parameter to the given value.
    /// </summary>
    /// <param name="busHandle">The handle of the audio bus to modify</param>
    /// <param name="parameter">The parameter to modify</param>
    /// <param name="val">The value to set</param>
    void IAudioBus.SetParameter(int busHandle, int parameter, double val)
    {}

    void IAudioBus.SetEffect(int busHandle, int effectSlot, int _effectHandle)
    {}

    /// <summary>
    /// Returns -1 for every slot; AudioBus.SetLayout ignores the result.
    /// </summary>
    int IAudioBus.ClearEffect(int busHandle, int effectSlot)
    {
        return -1;
    }

    // The same, as the functions the audio plugin hands back to AudioBus.SetImpl when it stops.
    public static int Create() => -1;
    public static void Free(int busHandle) {}
    public static double GetParameter(int busHandle, int parameter) => -1;
    public static void SetParameter(int busHandle, int parameter, double val) {}
    public static int GetEffect(int busHandle, int effectSlot) => -1;
    public static void SetEffect(int busHandle, int effectSlot, int effectHandle) {}
    public static void ClearEffect(int busHandle, int effectSlot) {}
}
