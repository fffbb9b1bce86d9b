/*
 * Curve interpolation kinds: linear, centripetal Catmull-Rom, or two-dimensional Bezier.
 */
namespace SolbeTec.MVCFormat
{
    public enum eAnimCurveType
    {
        Linear,
        CentripetalCatmullRom,
        Bezier2D
    }
}
