/*
 * Declares the managed side of the native yyal.dll audio library: blittable structs whose field
 * order must match the native layout, a positioning mode enum, and one static class of P/Invoke
 * entry points. Each native call returns an ErrorCode, and any result is written back through a
 * ref parameter the caller supplies. Handles are plain ints that callers pass from create calls
 * into later calls on the same stream, emitter, bus, effect or group.
 */
using System.Diagnostics.CodeAnalysis;
using SolbeTec.Resources.YYAL.Enums;
using System.Runtime.InteropServices;
using SolbeTec.Resources;

namespace SolbeTec.Plugins.Audio.Internal;

/// <summary>
/// Sequential layout passes the fields in declaration order: vec (three floats), then falloffRef,
/// falloffMax and falloffFac, six floats in all; reordering or retyping any field changes what
/// native code reads.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
[SuppressMessage("ReSharper", "InconsistentNaming")]
internal struct Position
{
    public Vec3 vec;
    public float falloffRef;
    public float falloffMax;
    public float falloffFac;
}

/// <summary>
/// Three consecutive floats in x, y, z order; it is embedded as the first member of Position, so
/// its size shifts every later Position field.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
[SuppressMessage("ReSharper", "InconsistentNaming")]
internal struct Vec3
{
    public float x;
    public float y;
    public float z;
}

/// <summary>
/// Members take the implicit values 0, 1 and 2 in declaration order, so inserting a member
/// renumbers the ones after it.
/// </summary>
internal enum PositionType
{
    NonPositional,
    PositionalSpecified,
    PositionalEmitter
}

internal static class NativeMethods
{
    /// <summary>
    /// These setters take a raw pointer to a caller-built block, so the managed signature cannot
    /// check its contents.
    /// </summary>
    [DllImport("yyal.dll", EntryPoint = "YYAL_SetAllocatorFunctions")]
    internal static extern ErrorCode SetAllocatorFunctions(IntPtr fns);

    [DllImport("yyal.dll", EntryPoint = "YYAL_SetFilesystemFunctions")]
    internal static extern ErrorCode SetFilesystemFunctions(IntPtr fns);

    /// <summary>
    /// LogFns is passed by reference, so native code receives the address of the caller's struct
    /// rather than a separate copy.
    /// </summary>
    [DllImport("yyal.dll", EntryPoint = "YYAL_SetLogFunctions")]
    internal static extern ErrorCode SetLogFunctions(ref LogFns fns);

    [DllImport("yyal.dll", EntryPoint = "YYAL_SetMutexFunctions")]
    internal static extern ErrorCode SetMutexFunctions(IntPtr fns);

    [DllImport("yyal.dll", EntryPoint = "YYAL_SetThreadFunctions")]
    internal static extern ErrorCode SetThreadFunctions(IntPtr fns);

    [DllImport("yyal.dll", EntryPoint = "YYAL_Init")]
    internal static extern ErrorCode Init();

    [DllImport("yyal.dll", EntryPoint = "YYAL_Quit")]
    internal static extern ErrorCode Quit();

    [DllImport("yyal.dll", EntryPoint = "YYAL_Tick")]
    internal static extern ErrorCode Tick();

    /// <summary>
    /// Returns a raw pointer; the caller must turn it into a string itself, because no string
    /// marshalling is declared here.
    /// </summary>
    [DllImport("yyal.dll", EntryPoint = "YYAL_GetErrorMsg")]
    internal static extern IntPtr GetErrorMsg();

    [DllImport("yyal.dll", EntryPoint = "YYAL_EngineSetFalloffModel")]
    internal static extern ErrorCode EngineSetFalloffModel(FalloffModel model);

    /// <summary>
    /// No CharSet or MarshalAs is given, so path uses the default DllImport string marshalling;
    /// GroupCreate below states LPStr explicitly instead.
    /// </summary>
    [DllImport("yyal.dll", EntryPoint = "YYAL_StreamCreate")]
    internal static extern ErrorCode StreamCreate(string path, Codec codec, ref int handle);

    /// <summary>
    /// Plain bool parameters marshal by default as a 4-byte Win32 BOOL, not a single byte; the same
    /// applies to the ref bool outputs below.
    /// </summary>
    [DllImport("yyal.dll", EntryPoint = "YYAL_StreamFree")]
    internal static extern ErrorCode StreamFree(int handle, bool awaitRelease);

    [DllImport("yyal.dll", EntryPoint = "YYAL_AudioExists")]
    internal static extern ErrorCode AudioExists(int handle, ref bool exists);

    [DllImport("yyal.dll", EntryPoint = "YYAL_AudioGetDuration")]
    internal static extern ErrorCode AudioGetDuration(int handle, ref float duration);

    [DllImport("yyal.dll", EntryPoint = "YYAL_AudioGetGain")]
    internal static extern ErrorCode AudioGetGain(int handle, ref float gain);

    [DllImport("yyal.dll", EntryPoint = "YYAL_AudioSetGain")]
    internal static extern ErrorCode AudioSetGain(int handle, float gain, int rampTimeMs);

    [DllImport("yyal.dll", EntryPoint = "YYAL_AudioGetPlaybackPosition")]
    internal static extern ErrorCode AudioGetPlaybackPosition(int handle, ref float timeSecs);

    [DllImport("yyal.dll", EntryPoint = "YYAL_AudioSetPlaybackPosition")]
    internal static extern ErrorCode AudioSetPlaybackPosition(int handle, float timeSecs);

    /// <summary>
    /// playbackProps is an unmanaged pointer the caller must fill and keep valid for the call; the
    /// new voice handle comes back through handle.
    /// </summary>
    [DllImport("yyal.dll", EntryPoint = "YYAL_AudioPlay")]
    internal static extern ErrorCode AudioPlay(IntPtr playbackProps, ref int handle);

    [DllImport("yyal.dll", EntryPoint = "YYAL_AudioPause")]
    internal static extern ErrorCode AudioPause(int handle);

    [DllImport("yyal.dll", EntryPoint = "YYAL_AudioResume")]
    internal static extern ErrorCode AudioResume(int handle);

    [DllImport("yyal.dll", EntryPoint = "YYAL_AudioStop")]
    internal static extern ErrorCode AudioStop(int handle);

    [DllImport("yyal.dll", EntryPoint = "YYAL_AudioIsPlaying")]
    internal static extern ErrorCode AudioIsPlaying(int handle, ref bool playing);

    [DllImport("yyal.dll", EntryPoint = "YYAL_AudioIsPaused")]
    internal static extern ErrorCode AudioIsPaused(int handle, ref bool paused);

    [DllImport("yyal.dll", EntryPoint = "YYAL_LoopGetState")]
    internal static extern ErrorCode LoopGetState(int handle, ref bool state);

    [DllImport("yyal.dll", EntryPoint = "YYAL_LoopSetState")]
    internal static extern ErrorCode LoopSetState(int handle, bool state);

    [DllImport("yyal.dll", EntryPoint = "YYAL_GroupCreate")]
    internal static extern ErrorCode GroupCreate(
        [MarshalAs(UnmanagedType.LPStr)] string name, 
        [MarshalAs(UnmanagedType.LPStr)] string path, 
        ref int id);

    /// <summary>
    /// The managed name differs from the export; EntryPoint decides which native symbol binds, so
    /// renaming the method is harmless but editing the string is not.
    /// </summary>
    [DllImport("yyal.dll", EntryPoint = "YYAL_GroupDestroy")]
    internal static extern ErrorCode GroupFree(int handle);

    /// <summary>
    /// Orientation and emitter values are doubles here, while Position and Vec3 carry floats, so
    /// callers convert between the two widths.
    /// </summary>
    [DllImport("yyal.dll", EntryPoint = "YYAL_ListenerSetOrientation")]
    internal static extern ErrorCode ListenerSetOrientation(int handle, double lookatX, double lookatY, double lookatZ, double upX, double upY, double upZ);

    [DllImport("yyal.dll", EntryPoint = "YYAL_EmitterCreate")]
    internal static extern ErrorCode EmitterCreate(ref int handle);

    [DllImport("yyal.dll", EntryPoint = "YYAL_EmitterFree")]
    internal static extern ErrorCode EmitterFree(int handle);

    [DllImport("yyal.dll", EntryPoint = "YYAL_EmitterSetPosition")]
    internal static extern ErrorCode EmitterSetPosition(int emitterHandle, double x, double y, double z);

    [DllImport("yyal.dll", EntryPoint = "YYAL_EmitterSetFalloff")]
    internal static extern ErrorCode EmitterSetFalloff(int emitterHandle, double falloffRef, double falloffMax, double falloffFac);

    [DllImport("yyal.dll", EntryPoint = "YYAL_EmitterSetGain")]
    internal static extern ErrorCode EmitterSetGain(int emitterHandle, double gain, int rampTimeMs);

    [DllImport("yyal.dll", EntryPoint = "YYAL_EmitterSetPitch")]
    internal static extern ErrorCode EmitterSetPitch(int emitterHandle, double pitch);

    [DllImport("yyal.dll", EntryPoint = "YYAL_EmitterSetBus")]
    internal static extern ErrorCode EmitterSetBus(int emitterHandle, int busHandle);

    [DllImport("yyal.dll", EntryPoint = "YYAL_BusCreate")]
    internal static extern ErrorCode BusCreate(ref int handle);

    [DllImport("yyal.dll", EntryPoint = "YYAL_BusFree")]
    internal static extern ErrorCode BusFree(int busHandle);

    /// <summary>
    /// parameter is an untyped int index whose meaning the native bus defines; the value comes back
    /// through val.
    /// </summary>
    [DllImport("yyal.dll", EntryPoint = "YYAL_BusGetParameter")]
    internal static extern ErrorCode BusGetParameter(int busHandle, int parameter, ref double val);

    [DllImport("yyal.dll", EntryPoint = "YYAL_BusSetParameter")]
    internal static extern ErrorCode BusSetParameter(int busHandle, int parameter, double val);

    /// <summary>
    /// effectSlot selects one slot on the bus; BusSetEffect and BusClearEffect use the same index.
    /// </summary>
    [DllImport("yyal.dll", EntryPoint = "YYAL_BusGetEffect")]
    internal static extern ErrorCode BusGetEffect(int busHandle, int effectSlot, ref int effectHandle);

    [DllImport("yyal.dll", EntryPoint = "YYAL_BusSetEffect")]
    internal static extern ErrorCode BusSetEffect(int busHandle, int effectSlot, int effectHandle);

    [DllImport("yyal.dll", EntryPoint = "YYAL_BusClearEffect")]
    internal static extern ErrorCode BusClearEffect(int busHandle, int effectSlot);

    /// <summary>
    /// The array marshals as a pointer to its first element and no length is passed, so native code
    /// relies on the effect type to know how many values to read.
    /// </summary>
    [DllImport("yyal.dll", EntryPoint = "YYAL_EffectCreate")]
    internal static extern ErrorCode EffectCreate(eAudioEffectType type, double[] parameters, ref int handle);

    [DllImport("yyal.dll", EntryPoint = "YYAL_EffectFree")]
    internal static extern ErrorCode EffectFree(int handle);

    /// <summary>
    /// Managed name EffectSetParameter binds to the shorter export YYAL_EffectSetParam.
    /// </summary>
    [DllImport("yyal.dll", EntryPoint = "YYAL_EffectSetParam")]
    internal static extern ErrorCode EffectSetParameter(int handle, int parameter, double value);

    /// <summary>
    /// data is a caller-owned buffer that the native side fills when an event is popped; its
    /// meaning is read off the returned ErrorCode.
    /// </summary>
    [DllImport("yyal.dll", EntryPoint = "YYAL_PopEndOfPlaybackEvent")]
    internal static extern ErrorCode PopEndOfPlaybackEvent(IntPtr data);
}
