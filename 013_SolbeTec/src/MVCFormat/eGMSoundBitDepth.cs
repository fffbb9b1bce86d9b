/*
 * Sound bit depth choices, where _8 is 0 and _16bit is 1.
 */
namespace SolbeTec.MVCFormat
{
    public enum eGMSoundBitDepth
    {
        _8,
        _16bit
    }
}
