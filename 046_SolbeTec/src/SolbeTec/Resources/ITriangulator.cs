/*
 * Contract for turning a point contour into a triangle index list, reporting success.
 */
using System.Collections.Generic;

namespace SolbeTec.Resources
{
  public interface ITriangulator
  {
    bool Process(List<Point> _contour, bool _fudgetriangulation, out List<int> _result);
  }
}
