/*
 * How a sound is kept: decompressed, compressed, decompressed on load, or streamed.
 */
namespace SolbeTec.MVCFormat
{
    public enum eGMSoundCompression
    {
        Decompressed,
        Compressed,
        DecompressOnLoad,
        Streaming
    }
}
