/*
 * Rounding direction for fixed-point values: floor, round, or ceiling.
 */
namespace SolbeTec.MVCFormat
{
    public enum eFixedPointRounding
    {
        Floor,
        Round,
        Ceil
    }
}
