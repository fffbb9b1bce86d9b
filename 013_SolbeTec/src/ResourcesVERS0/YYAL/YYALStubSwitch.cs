/*
 * Picks, for each backend interface, either the stub class or the engine-backed class, which
 * AudioBus then instantiates.
 */
using SolbeTec.Resources.YYAL.Interfaces;
using SolbeTec.Resources.YYAL.Stubs;

namespace SolbeTec.Resources.YYAL;

public static class YYALStubSwitch
{
    /// <summary>
    /// Starts true. AudioBus.SetImpl sets it to false, which affects only objects constructed
    /// afterwards.
    /// </summary>
    public static bool UseStubs = true;

    private static readonly Dictionary<Type, Type> Impls =
        new()
        {
            { typeof(IAudioBus), typeof(ImplAudioBus) },
            { typeof(IAudioEffect), typeof(ImplAudioEffect) },
            { typeof(IAudioEmitter), typeof(ImplAudioEmitter) },
        };

    private static readonly Dictionary<Type, Type> Stubs =
        new()
        {
            { typeof(IAudioBus), typeof(StubAudioBus) },
            { typeof(IAudioEffect), typeof(StubAudioEffect) },
            { typeof(IAudioEmitter), typeof(StubAudioEmitter) },
        };

    /// <summary>
    /// An interface missing from the tables throws KeyNotFoundException.
    /// </summary>
    public static Type GetType(Type type)
    {
        if (UseStubs)
        {
            return Stubs[type];
        }
        else
        {
            return Impls[type];
        }
    }
}
