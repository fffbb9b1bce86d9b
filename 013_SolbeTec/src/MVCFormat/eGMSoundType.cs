/*
 * Sound channel layout: mono, stereo or 3D, valued 0 to 2.
 */
namespace SolbeTec.MVCFormat
{
    public enum eGMSoundType
    {
        Mono,
        Stereo,
        _3D
    }
}
