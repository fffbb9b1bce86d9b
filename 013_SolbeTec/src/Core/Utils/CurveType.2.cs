/*
 * Curve kinds, numbered 0 (Linear) through 4 (CentripetalCatmullRom).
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
