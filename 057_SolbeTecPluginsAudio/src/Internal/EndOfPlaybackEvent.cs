/*
 * Native-layout record that Tick pops into playbackEventPtr: instance, asset and stop state.
 */
using System.Runtime.InteropServices;

namespace SolbeTec.Plugins.Audio.Internal;

[StructLayout(LayoutKind.Sequential)]
internal struct EndOfPlaybackEvent
{
    public int instHandle;
    public int assetHandle;
    [MarshalAs(UnmanagedType.Bool)] public bool wasStopped;
}
