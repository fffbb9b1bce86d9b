/*
 * Font hinting choices Normal, Mono and Light, valued 0, 1 and 2.
 */
namespace SolbeTec.MVCFormat
{
    public enum eFontHinting
    {
        Normal,
        Mono,
        Light
    }
}
