/*
 * Decoder choice passed when creating a stream; Asset picks Wav only for .wav.
 */
namespace SolbeTec.Plugins.Audio.Internal;

internal enum Codec
{
    Wav,
    Vorbis
}
