namespace SolbeTec.MVCFormat
{
    public enum eGMSoundCompression
    {
        Uncompressed,
        Compressed,
        DecompressOnLoad,
        CompressedAndStreamed
    }
}
