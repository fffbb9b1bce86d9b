/*
 * Origin anchors in row order, TopLeft as 0 through BottomRight as 8, then Custom as 9.
 */
namespace SolbeTec.MVCFormat
{
    public enum eOrigin
    {
        TopLeft,
        TopCentre,
        TopRight,
        MiddleLeft,
        MiddleCentre,
        MiddleRight,
        BottomLeft,
        BottomCentre,
        BottomRight,
        Custom
    }
}
