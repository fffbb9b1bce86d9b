/*
 * Two anti-aliasing choices, Mono and Normal, valued 0 and 1.
 */
namespace SolbeTec.MVCFormat
{
    public enum eAntiAliasMode
    {
        Mono,
        Normal
    }
}
