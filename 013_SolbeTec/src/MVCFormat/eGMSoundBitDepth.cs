namespace SolbeTec.MVCFormat
{
    public enum eGMSoundBitDepth
    {
        _8bit,
        _16bit
    }
}
