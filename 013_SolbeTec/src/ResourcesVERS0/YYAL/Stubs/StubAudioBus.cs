using SolbeTec.Resources.YYAL.Interfaces;

namespace SolbeTec.Resources.YYAL.Stubs;

/// <summary>
/// Do-nothing bus used when the stub switch is on; every handle it returns is -1, so no real bus
/// ever exists.
/// </summary>
internal class StubAudioBus : IAudioBus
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
    public double GetParameter(int busHandle, int parameter)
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
    public void SetParameter(int busHandle, int parameter, double val)
    {}

    public void SetEffect(int busHandle, int effectSlot, int _effectHandle)
    {}

    /// <summary>
    /// Returns -1 for every slot; AudioBus.SetLayout ignores the result.
    /// </summary>
    public int ClearEffect(int busHandle, int effectSlot)
    {
        return -1;
    }
}
