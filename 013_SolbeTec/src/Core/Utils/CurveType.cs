/*
 * Curve kinds, numbered from Linear at 0 upward in the order they are declared.
 */
namespace SolbeTec.Core.Utils
{
    public enum CurveType
    {
        Linear,
        Spline,
        Path,
        Bezier,
        CentripetalCatmullRom
    }
}
