/*
 * Native-layout playback request that AudioPlay marshals into its shared buffer.
 * FromExposedConfiguration builds it from the public configuration and an asset path, so the path
 * must already be referenced through RefAsset, or assetHandle comes out as -1.
 */
using System.Runtime.InteropServices;
namespace SolbeTec.Plugins.Audio.Internal;


[StructLayout(LayoutKind.Sequential)]
internal struct PlaybackConfiguration {
    public PositionType type;

    public int			assetHandle;

    public double		priority;

    [MarshalAs(UnmanagedType.Bool)]
    public bool 		loop;

    public double		gain;
    public double		offset;
    public double		pitch;

    public int			listenerMask;

    public Position		position;
    
    public int          emitterHandle;

    internal static PlaybackConfiguration FromExposedConfiguration(string path, SolbeTec.Plugins.Audio.PlaybackConfiguration config)
    {
        // An emitterHandle of -1 plays the sound non-positionally; any other value plays it
        // through that emitter. listenerMask is fixed at 1.
        PlaybackConfiguration result = new()
        {
            type = config.emitterHandle == -1
                ? PositionType.NonPositional
                : PositionType.PositionalEmitter,
            assetHandle = YYAL.GetAssetHandleFromPath(path),
            priority = config.priority,
            loop = config.loop,
            gain = config.gain,
            offset = config.offset,
            pitch = config.pitch,
            listenerMask = 1,
            emitterHandle = config.emitterHandle
        };

        return result;
    }
}
