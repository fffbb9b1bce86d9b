namespace SolbeTec.Resources.YYAL.Interfaces;

/// <summary>
/// Backends are chosen at run time by YYALStubSwitch and created through a parameterless
/// constructor, so every implementation needs one.
/// </summary>
public interface IAudioBus : IStubbable
{
    /// <summary>
    /// The handle of the main project bus.
    /// </summary>
    public static int MainBus { get; }

    /// <summary>
    /// Returns a newly created yyal bus.
    /// </summary>
    public int CreateBus();

    /// <summary>
    /// Frees the given audio bus.
    /// </summary>
    /// <param name="busHandle">The handle of the audio bus to destroy</param>
    public void FreeBus(int busHandle);

    /// <summary>
    /// Returns the value of the given parameter
    /// </summary>
    /// <param name="busHandle">The handle of the audio bus to check</param>
    /// <param name="parameter">The parameter to check</param>
    /// <returns></returns>
    public double GetParameter(int busHandle, int parameter);

    /// <summary>
    /// Sets the given parameter to the given value.
    /// </summary>
    /// <param name="busHandle">The handle of the audio bus to modify</param>
    /// <param name="parameter">The parameter to modify</param>
    /// <param name="val">The value to set</param>
    public void SetParameter(int busHandle, int parameter, double val);

    /// <summary>
    /// Attaches an effect handle to one slot of the bus; AudioBus passes slots 0 to 7 only.
    /// </summary>
    public void SetEffect(int busHandle, int effectSlot, int _effectHandle);

    /// <summary>
    /// Empties one slot; the returned code comes from the backend and is not checked by AudioBus.
    /// </summary>
    public int ClearEffect(int busHandle, int effectSlot);
}
