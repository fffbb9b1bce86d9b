/*
 * Turns parsed SVG markup, or an existing GMShape, into filled and triangulated subshape geometry
 * on the wrapped resource, then post-processes it. ParseSVG loads XML into m_SVGFile, and
 * CreateFromSVG passes it to BuildShapeFromSVGFile. That method walks the element tree with a
 * stack of SVG contexts, gathers subshapes into one style group and marks which ones are closed.
 * It then runs a fixed pipeline: triangulate or clip hidden geometry, build outline line lists,
 * derive anti-aliasing vectors from them, and merge neighbouring compatible subshapes.
 * BuildShapeFromOtherShape runs the same tail after copying style groups and can crop and shift to
 * a sub-rectangle. Most stages use Parallel.For with one iteration per subshape.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SolbeTec.Core;
using SolbeTec.Core.Utils;
using SolbeTec.Resources;
using System.Xml.Serialization;
using System.Xml;
using System.Diagnostics;
using System.Threading.Tasks;

namespace SolbeTec.Resources
{
	/// <summary>
	/// Every geometry method casts Resource to GMShape, so the wrapped resource must be a GMShape
	/// or those methods throw an invalid cast.
	/// </summary>
	public class GMShapeAdapter : ResourceAdapter
	{
		/// <summary>
		/// Set by ParseSVG and reset to null when parsing reports failure; CreateFromSVG returns
		/// false while it is null.
		/// </summary>
		public SVGFile								m_SVGFile = null;

		public enum ProcessingPhase { none = -1, parsing = 0, generating = 1, triangulating = 2 };
		public ProcessingPhase m_ProcessingPhase = ProcessingPhase.none;
		public int m_ProcessingPhaseNumElements = 0;
		public int m_ProcessingPhaseNumDone = 0;

		public GMShapeAdapter(ResourceBase _res)
			: base(_res)
		{
		}

		/// <summary>
		/// Used by AddLineJoin: when the dot product of the two segments' unit perpendiculars falls
		/// below this value, the path is treated as doubling back on itself, because the two
		/// perpendiculars nearly cancel and their sum cannot be normalised.
		/// </summary>
		static float lineDotReversalThresh = -0.9999f;
		/// <summary>
		/// One triangle edge, given by two point indices plus copies of both endpoint positions;
		/// numReferences counts how many triangle edges share the same segment, so a count of 1
		/// marks an edge on the outline.
		/// </summary>
		public class UniqueEdgeEntry
		{
			public int index1;
			public int index2;
			public float index1PosX;
			public float index1PosY;
			public float index2PosX;
			public float index2PosY;
			public int numReferences;

			public UniqueEdgeEntry(int _index1, int _index2, float _index1PosX, float _index1PosY, float _index2PosX, float _index2PosY)
			{
				index1 = _index1;
				index2 = _index2;
				index1PosX = _index1PosX;
				index1PosY = _index1PosY;
				index2PosX = _index2PosX;
				index2PosY = _index2PosY;
				numReferences = 1;
			}
		}

		/// <summary>
		/// Compares edges by endpoint coordinates, not indices, and in either direction, so the
		/// edge shared by two adjacent triangles (walked A to B in one and B to A in the other)
		/// counts as one segment even when the two triangles use different point indices at the
		/// same position.
		/// </summary>
		private class UniqueEdgeEntryComparer : EqualityComparer<UniqueEdgeEntry>
		{
			public override bool Equals(UniqueEdgeEntry _e1, UniqueEdgeEntry _e2)
			{
				if (_e1 == null || _e2 == null)
				{
					return false;
				}

				// Coordinates are compared with exact float equality, so endpoints that differ by
				// any rounding error are treated as different segments.
				if 
				(
					(
						_e1.index1PosX == _e2.index1PosX &&
						_e1.index1PosY == _e2.index1PosY &&
						_e1.index2PosX == _e2.index2PosX &&
						_e1.index2PosY == _e2.index2PosY
					)
					||
					(
					(
						_e1.index1PosX == _e2.index2PosX &&
						_e1.index1PosY == _e2.index2PosY &&
						_e1.index2PosX == _e2.index1PosX &&
						_e1.index2PosY == _e2.index1PosY
						)
					)
				)
				{
					return true;
				}
				return false;
			}

			public override int GetHashCode([System.Diagnostics.CodeAnalysis.DisallowNull] UniqueEdgeEntry _entry)
			{
				// The hash is the sum of the four truncated coordinates, which does not depend on
				// endpoint order, so reversed edges hash the same as Equals requires; e.g.
				// (1.7,2.2)-(3.9,0.5) gives 1+2+3+0 = 6 either way round.
				int px1 = (int)(_entry.index1PosX);
				uint py1 = (uint)(int)(_entry.index1PosY);
				uint px2 = (uint)(int)(_entry.index2PosX);
				uint py2 = (uint)(int)(_entry.index2PosY);
				int h = (px1+(int)(py1)+(int)(px2)+(int)(py2));
				return h;
			}
		}

		/// <summary>
		/// Repeatedly joins open lines end to start: when the last point of open line A coincides
		/// with the first point of open line B, all of B's indices are appended to A and B is
		/// removed. Lines hold indices in segment pairs, so [0,1,1,2] glued to [2,3,3,4] gives
		/// [0,1,1,2,2,3,3,4], still a valid list of pairs. Lines whose ends already coincide are
		/// skipped as both A and B.
		/// </summary>
		public void GlueTogetherCoincidentLines(ref List<List<int>>  _lineList, List<Point>  _points)
		{
			int lineAIndex;
			int lineBIndex;
			int listItemIndex;
			bool bRestart = false;
			// bRestart is reset to true at the start of every pass and set to false by any join,
			// so the loop only ends after a full pass in which nothing was joined.
			while (bRestart == false)
			{
				bRestart = true;
				for (lineAIndex = 0; lineAIndex < _lineList.Count; lineAIndex++)
				{
					List<int> lineA = _lineList[lineAIndex];
					Point pta1 = _points[lineA[0]];
					Point pta2 = _points[lineA[lineA.Count - 1]];
					// Only open lines are extended; a line whose first and last points match is
					// already a closed loop.
					if (pta1.Matches(pta2) == false)
					{
						for (lineBIndex = 0; lineBIndex < _lineList.Count; lineBIndex++)
						{
							if (lineBIndex == lineAIndex)
							{
								continue;
							}
							List<int> lineB = _lineList[lineBIndex];
							Point ptb1 = _points[lineB[0]];
							Point ptb2 = _points[lineB[lineB.Count - 1]];
							if (ptb1.Matches(ptb2) == true)
							{
								continue;
							}
							if (pta2.Matches(ptb1) == true)
							{
								for (listItemIndex = 0; listItemIndex < lineB.Count; listItemIndex++)
								{
									lineA.Add(lineB[listItemIndex]);
								}
								// A's end moves to B's end, so later candidates in this same pass
								// are tested against the new end and chains can grow several links
								// at once.
								pta2 = _points[lineA[lineA.Count - 1]];
								// Removing an entry before A shifts A down by one slot; lineAIndex
								// follows it so the outer loop keeps pointing at the same line.
								if (lineBIndex < lineAIndex)
								{
									lineAIndex--;
								}
								_lineList.RemoveAt(lineBIndex);
								// The element after B has moved into B's slot, so stepping back
								// keeps the inner loop from skipping it.
								lineBIndex--;
								bRestart = false;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Works in exactly one of two modes. Hidden-geometry mode subtracts from each filled
		/// subshape the outlines of opaque subshapes drawn after it. Rectangle mode intersects each
		/// filled subshape with the given rectangle. If both flags are equal the call returns
		/// without changing anything. Changed subshapes are retriangulated and marked
		/// preTriangulated, and subshapes left without fill points or line points are removed from
		/// their style groups at the end.
		/// </summary>
		public void ClipShape(bool _clipHiddenGeometry=true, bool _clipToRectangle=false, float _rectMinX=0.0f, float _rectMinY=0.0f, float _rectMaxX=0.0f, float _rectMaxY=0.0f)
		{
			if (_clipHiddenGeometry == _clipToRectangle)
			{
				return;
			}

			GMShape shape = ((GMShape)Resource);
			Triangulator triangulator = new Triangulator();
			List<GMSubShape> subShapes = new List<GMSubShape>();
			List<int> subShapeStyleGroupIndices = new List<int>();
			// Flattens all style groups into one list in draw order, remembering each subshape's
			// group so its fill style can be looked up; "above" later means a higher index in this
			// list.
			for (int i = 0; i < shape.styleGroups.Count; i++)
			{
				GMStyleGroup sg = shape.styleGroups[i];
				for (int j = 0; j < sg.shapes.Count; j++)
				{
					GMSubShape ss = sg.shapes[j];
					subShapes.Add(ss);
					subShapeStyleGroupIndices.Add(i);
				}
			}

			SVGFile.SubPath rectPath = null;
			if (_clipToRectangle)
			{
				// The rectangle path is closed by adding its first corner again at the end.
				Core.Utils.Vector2 pt0 = new Core.Utils.Vector2(_rectMinX, _rectMinY);
				Core.Utils.Vector2 pt1 = new Core.Utils.Vector2(_rectMaxX, _rectMinY);
				Core.Utils.Vector2 pt2 = new Core.Utils.Vector2(_rectMaxX, _rectMaxY);
				Core.Utils.Vector2 pt3 = new Core.Utils.Vector2(_rectMinX, _rectMaxY);
				rectPath = new SVGFile.SubPath();
				rectPath.AddPointIfDifferent(pt0);
				rectPath.AddPointIfDifferent(pt1);
				rectPath.AddPointIfDifferent(pt2);
				rectPath.AddPointIfDifferent(pt3);
				rectPath.AddPointIfDifferent(pt0);
				rectPath.CalcProperties();
			}

			// Filled by the first parallel pass, one slot per subshape, and only read by the
			// second pass, which needs the outlines and opacity of other subshapes.
			List<SVGFile.SubPath>[] subShapePaths = new List<SVGFile.SubPath>[subShapes.Count];
			bool[] shapeHasAlpha = new bool[subShapes.Count];

			// First pass: builds each subshape's outline as paths and records whether its fill is
			// partly transparent.
			Parallel.For(0, subShapes.Count, (int i) => {
				GMSubShape ss = subShapes[i];
				List<SVGFile.SubPath> paths = new List<SVGFile.SubPath>();
				// Outline shapes use their point list as one path. Shapes that are already
				// triangles become one path per triangle.
				if (ss.preTriangulated == false)
				{
					SVGFile.SubPath p = new SVGFile.SubPath();
					for (int j = 0; j < ss.points.Count; j++)
					{
						Core.Utils.Vector2 pt = new Core.Utils.Vector2(ss.points[j].x, ss.points[j].y);
						p.AddPointIfDifferent(pt);
					}
					p.CalcProperties();
					paths.Add(p);
				}
				else
				{
					// Triangle indices are read in groups of three, so the list length is expected
					// to be a multiple of 3.
					for (int j = 0; j < ss.tris.Count; j += 3)
					{
						int tri0 = ss.tris[j];
						int tri1 = ss.tris[j + 1];
						int tri2 = ss.tris[j + 2];
						Core.Utils.Vector2 pt0 = new Core.Utils.Vector2(ss.points[tri0].x, ss.points[tri0].y);
						Core.Utils.Vector2 pt1 = new Core.Utils.Vector2(ss.points[tri1].x, ss.points[tri1].y);
						Core.Utils.Vector2 pt2 = new Core.Utils.Vector2(ss.points[tri2].x, ss.points[tri2].y);

						SVGFile.SubPath p = new SVGFile.SubPath();
						p.AddPointIfDifferent(pt0);
						p.AddPointIfDifferent(pt1);
						p.AddPointIfDifferent(pt2);
						p.AddPointIfDifferent(pt0);
						p.CalcProperties();
						paths.Add(p);
					}
				}

				// Unions the subshape's own paths, with no clip set, so a triangulated subshape
				// becomes its outline rather than many small triangles.
				SVGFile.ClipSubPaths(paths, null, false, 0, 0, 0, 0, SVGFile.ClipperOp.Union, false, false);

				subShapePaths[i] = paths;
				bool hasAlpha = false;
				// Opacity only matters in hidden-geometry mode; in rectangle mode every entry
				// stays false.
				if (_clipHiddenGeometry == true)
				{
					List<FillStyleData> fillStyles = shape.styleGroups[subShapeStyleGroupIndices[i]].fillStyles;
					int fs1 = ss.fillStyle1;
					// A fill index outside the group's fill style list leaves hasAlpha false.
					if (fs1 >= 0 && fs1 < fillStyles.Count)
					{
						FillStyleData fsd = fillStyles[fs1];
						if (fsd is SolidFillStyleData)
						{
							uint rgba = ((SolidFillStyleData)(fsd)).rgba;
							// The low byte of the colour is compared with 0xff; for a gradient any
							// single stop failing the test sets hasAlpha, and a subshape with
							// hasAlpha set is never used to clip the subshapes beneath it.
							if ((rgba & 0xff) != 0xff)
							{
								hasAlpha = true;
							}
						}
						else if (fsd is GradientFillStyleData)
						{
							GradientFillStyleData gfsd = (GradientFillStyleData)(fsd);
							for (int j = 0; j < gfsd.GradientStops.Count; j++)
							{
								uint rgba = gfsd.GradientStops[j].rgba;
								if ((rgba & 0xff) != 0xff)
								{
									hasAlpha = true;
									break;
								}
							}
						}
					}
				}
				shapeHasAlpha[i] = hasAlpha;
			});

			// Second pass: clips each subshape whose fillStyle1 indexes a valid fill style; others
			// keep their geometry. Each iteration writes only its own subshape, while reading
			// outlines and bounds of others that were computed earlier.
			Parallel.For(0, subShapes.Count, (int j) => {
				List<FillStyleData> fillStyles = shape.styleGroups[subShapeStyleGroupIndices[j]].fillStyles;
				GMSubShape ss = subShapes[j];
				int i = ss.fillStyle1;
				if (i >= 0 && i < fillStyles.Count)
				{
					FillStyleData fsd = fillStyles[i];
					// The clip bounds start as this subshape's box; each overlapping clipper
					// resets them to the union of this box and that clipper's box.
					float sMinX = ss.minX;
					float sMinY = ss.minY;
					float sMaxX = ss.maxX;
					float sMaxY = ss.maxY;
					float fillMinX = sMinX;
					float fillMinY = sMinY;
					float fillMaxX = sMaxX;
					float fillMaxY = sMaxY;
					List<SVGFile.SubPath> clipPaths = new List<SVGFile.SubPath>();
					if (_clipHiddenGeometry == true)
					{
						// For stuff on TOP, use for clipping.
						for (int k = j + 1; k < subShapes.Count; k++)
						{
							GMSubShape aboveShape = subShapes[k];
							if (aboveShape.fillStyle1 >= 0)
							{
								if (shapeHasAlpha[k] == false)
								{
									float top_MinX = aboveShape.minX;
									float top_MinY = aboveShape.minY;
									float top_MaxX = aboveShape.maxX;
									float top_MaxY = aboveShape.maxY;
									// Axis-aligned bounding boxes overlap, touching edges
									// included; clippers whose boxes miss this one are skipped.
									if
									(
										sMinX <= top_MaxX && sMinY <= top_MaxY &&
										sMaxX >= top_MinX && sMaxY >= top_MinY
									)
									{
										fillMinX = (sMinX < top_MinX) ? sMinX : top_MinX;
										fillMinY = (sMinY < top_MinY) ? sMinY : top_MinY;
										fillMaxX = (sMaxX > top_MaxX) ? sMaxX : top_MaxX;
										fillMaxY = (sMaxY > top_MaxY) ? sMaxY : top_MaxY;
										for (int l = 0; l < subShapePaths[k].Count; l++)
										{
											clipPaths.Add(subShapePaths[k][l]);
										}
									}
								}
							}
						}
					}
					else if (_clipToRectangle == true)
					{
						// A subshape whose box misses the rectangle gets no clip path and is
						// emptied in the branch further down.
						if
						(
							sMinX <= _rectMaxX && sMinY <= _rectMaxY &&
							sMaxX >= _rectMinX && sMaxY >= _rectMinY
						)
						{
							fillMinX = (sMinX < _rectMinX) ? sMinX : _rectMinX;
							fillMinY = (sMinY < _rectMinY) ? sMinY : _rectMinY;
							fillMaxX = (sMaxX > _rectMaxX) ? sMaxX : _rectMaxX;
							fillMaxY = (sMaxY > _rectMaxY) ? sMaxY : _rectMaxY;
							clipPaths.Add(rectPath);
						}
					}
					if (clipPaths.Count > 0)
					{
						if (_clipHiddenGeometry == true)
						{
							// In hidden mode the clipping outlines are first unioned into one set
							// before being subtracted; the single rectangle needs no union.
							SVGFile.ClipSubPaths(clipPaths, null, true, fillMinX, fillMinY, fillMaxX, fillMaxY, SVGFile.ClipperOp.Union, false, false);
						}

						List<Point> newPoints = new List<Point>();
						List<uint> newPointColours = new List<uint>();
						List<int> newTris = new List<int>();
						// A solid fill is clipped as a whole outline and simply retriangulated.
						// Other fills are clipped one source triangle at a time so each resulting
						// piece can interpolate the vertex colours of the triangle it came from.
						if (fsd is SolidFillStyleData)
						{
							List<SVGFile.SubPath> subjectPaths = new List<SVGFile.SubPath>();
							for (int l = 0; l < subShapePaths[j].Count; l++)
							{
								subjectPaths.Add(subShapePaths[j][l]);
							}
							if (_clipHiddenGeometry == true)
							{
								SVGFile.ClipSubPaths(subjectPaths, clipPaths, true, fillMinX, fillMinY, fillMaxX, fillMaxY, SVGFile.ClipperOp.Difference, true, true);
							}
							else if (_clipToRectangle == true)
							{
								SVGFile.ClipSubPaths(subjectPaths, clipPaths, true, fillMinX, fillMinY, fillMaxX, fillMaxY, SVGFile.ClipperOp.Intersect, true, true);
							}
							if (subjectPaths.Count > 0)
							{
								for (int k = 0; k < subjectPaths.Count; k++)
								{
									SVGFile.SubPath p = subjectPaths[k];
									// Only closed result paths are kept; clockwise ones are
									// reversed so the triangulator always receives points in the
									// order reported as not clockwise.
									if (p.closed == true)
									{
										List<Point> ptList = new List<Point>();
										if (p.clockwise == true)
										{
											for (int l = p.points.Count - 1; l >= 0; l--)
											{
												ptList.Add(new Point(p.points[l].X, p.points[l].Y));
											}
										}
										else
										{
											for (int l = 0; l < p.points.Count; l++)
											{
												ptList.Add(new Point(p.points[l].X, p.points[l].Y));
											}
										}
										List<int> triList;
										triangulator.Process(ptList, true, out triList);
										// Triangle indices from the triangulator start at 0 for
										// each path, so they are shifted by the number of points
										// already collected; e.g. after a first path of 4 points,
										// a second path's triangle 0,1,2 becomes 4,5,6.
										int startIndexInNewPoints = newPoints.Count;
										for (int l = 0; l < ptList.Count; l++)
										{
											newPoints.Add(ptList[l]);
										}
										for (int l = 0; l < triList.Count; l++)
										{
											newTris.Add(triList[l] + startIndexInNewPoints);
										}
									}
								}
							}
						}
						else
						{
							// Per-channel colour of the three corners of the current source
							// triangle.
							float[] pointColourR = new float[3];
							float[] pointColourG = new float[3];
							float[] pointColourB = new float[3];
							float[] pointColourA = new float[3];

							float minR = 255, maxR = 255;
							float minG = 255, maxG = 255;
							float minB = 255, maxB = 255;
							float minA = 255, maxA = 255;

							// Gradient-style subshapes are clipped per triangle of their existing
							// triangle list; one with no triangles ends up with no fill points.
							for (int k = 0; k < ss.tris.Count; k += 3)
							{
								int tri0 = ss.tris[k];
								int tri1 = ss.tris[k + 1];
								int tri2 = ss.tris[k + 2];
								Core.Utils.Vector2 p0 = new Core.Utils.Vector2(ss.points[tri0].x, ss.points[tri0].y);
								Core.Utils.Vector2 p1 = new Core.Utils.Vector2(ss.points[tri1].x, ss.points[tri1].y);
								Core.Utils.Vector2 p2 = new Core.Utils.Vector2(ss.points[tri2].x, ss.points[tri2].y);
								
								List<SVGFile.SubPath> subjectPaths = new List<SVGFile.SubPath>();
								SVGFile.SubPath currSubjectPath = new SVGFile.SubPath();
								currSubjectPath.AddPointIfDifferent(p0);
								currSubjectPath.AddPointIfDifferent(p1);
								currSubjectPath.AddPointIfDifferent(p2);
								currSubjectPath.AddPointIfDifferent(p0);
								currSubjectPath.CalcProperties();
								subjectPaths.Add(currSubjectPath);

								float triArea;
								if (fsd is SolidFillStyleData)
								{
									triArea = 0.0f;	// optimisation - flat colour, no need
								}
								else
								{
									// AreaX2 gives twice the triangle's signed area, used below as
									// the denominator of the barycentric weights; a zero value
									// switches to a flat colour.
									triArea = Triangulator.AreaX2(currSubjectPath.points);
								}

								if (_clipHiddenGeometry == true)
								{
									SVGFile.ClipSubPaths(subjectPaths, clipPaths, true, fillMinX, fillMinY, fillMaxX, fillMaxY, SVGFile.ClipperOp.Difference, true, true);
								}
								else
								{
									SVGFile.ClipSubPaths(subjectPaths, clipPaths, true, fillMinX, fillMinY, fillMaxX, fillMaxY, SVGFile.ClipperOp.Intersect, true, true);
								}
								if (subjectPaths.Count > 0)
								{
									for (int l = 0; l < 3; l++)
									{
										// Vertex colours are packed with red in the low byte, then
										// green, blue, and alpha in the high byte; the repacking
										// below uses the same layout.
										uint c = ss.pointColours[ss.tris[k + l]];
										uint r = (c & 0xff);
										uint g = (c >> 8) & 0xff;
										uint b = (c >> 16) & 0xff;
										uint a = (c >> 24) & 0xff;

										pointColourR[l] = r;
										pointColourG[l] = g;
										pointColourB[l] = b;
										pointColourA[l] = a;
									}	
									// The per-channel minimum and maximum of the three corners
									// clamp the interpolated colours, so rounding or clipped
									// points lying slightly outside the triangle cannot produce a
									// colour beyond what the corners hold.
									minR = maxR = pointColourR[0];
									minG = maxG = pointColourG[0];
									minB = maxB = pointColourB[0];
									minA = maxA = pointColourA[0];
									for (int l = 1; l < 3; l++)
									{										
										if (minR > pointColourR[l])
										{
											minR = pointColourR[l];
										}
										if (minG > pointColourG[l])
										{
											minG = pointColourG[l];
										}
										if (minB > pointColourB[l])
										{
											minB = pointColourB[l];
										}
										if (minA > pointColourA[l])
										{
											minA = pointColourA[l];
										}
										if (maxR < pointColourR[l])
										{
											maxR = pointColourR[l];
										}
										if (maxG < pointColourG[l])
										{
											maxG = pointColourG[l];
										}
										if (maxB < pointColourB[l])
										{
											maxB = pointColourB[l];
										}
										if (maxA < pointColourA[l])
										{
											maxA = pointColourA[l];
										}
									}
									
									for (int l = 0; l < subjectPaths.Count; l++)
									{
										SVGFile.SubPath p = subjectPaths[l];
										if (p.closed == true)
										{
											List<Point> ptList = new List<Point>();
											if (p.clockwise == true)
											{
												for (int m = p.points.Count-1; m >= 0; m--)
												{
													ptList.Add(new Point(p.points[m].X, p.points[m].Y));
												}
											}
											else
											{
												for (int m = 0; m < p.points.Count; m++)
												{
													ptList.Add(new Point(p.points[m].X, p.points[m].Y));
												}
											}
											List<int> triList;
											triangulator.Process(ptList, true, out triList);
											int startIndexInNewPoints = newPoints.Count;
											for (int m = 0; m < ptList.Count; m++)
											{
												newPoints.Add(ptList[m]);
											}
											for (int m = 0; m < triList.Count; m++)
											{
												newTris.Add(triList[m] + startIndexInNewPoints);
											}
											for (int m = 0; m < ptList.Count; m++)
											{
												float rx = ptList[m].x;
												float ry = ptList[m].y;

												float r;
												float g;
												float b;
												float a;

												if (triArea != 0.0f)
												{
													// Each numerator is twice the signed area of the
													// triangle formed by the point and two corners, so
													// dividing by triArea gives barycentric weights.
													// With p0=(0,0), p1=(2,0), p2=(0,2) and triArea 4,
													// the point (0,0) gives l0 = 4/4 = 1 and l1 = l2 =
													// 0, so it takes p0's colour exactly.
													float l0 = (rx * p1.Y - p1.X * ry + p1.X * p2.Y - p2.X * p1.Y + p2.X * ry - rx * p2.Y) / triArea;
													float l1 = (rx * p2.Y - p2.X * ry + p2.X * p0.Y - p0.X * p2.Y + p0.X * ry - rx * p0.Y) / triArea;
													float l2 = (rx * p0.Y - p0.X * ry + p0.X * p1.Y - p1.X * p0.Y + p1.X * ry - rx * p1.Y) / triArea;

													r = pointColourR[0]*l0 + pointColourR[1]*l1 + pointColourR[2]*l2;
													g = pointColourG[0]*l0 + pointColourG[1]*l1 + pointColourG[2]*l2;
													b = pointColourB[0]*l0 + pointColourB[1]*l1 + pointColourB[2]*l2;
													a = pointColourA[0]*l0 + pointColourA[1]*l1 + pointColourA[2]*l2;
													// Clamped first to the byte range and then to the
													// corners' own range for each channel.
													if (r < 0.0f) r = 0.0f;
													if (r > 255.0f) r = 255.0f;
													if (g < 0.0f) g = 0.0f;
													if (g > 255.0f) g = 255.0f;
													if (b < 0.0f) b = 0.0f;
													if (b > 255.0f) b = 255.0f;
													if (a < 0.0f) a = 0.0f;
													if (a > 255.0f) a = 255.0f;
													if (r < minR) r = minR;
													if (r > maxR) r = maxR;
													if (g < minG) g = minG;
													if (g > maxG) g = maxG;
													if (b < minB) b = minB;
													if (b > maxB) b = maxB;
													if (a < minA) a = minA;
													if (a > maxA) a = maxA;
												}
												else
												{
													// A degenerate triangle has no usable weights, so
													// every new point takes the first corner's colour.
													r = pointColourR[0];
													g = pointColourG[0];
													b = pointColourB[0];
													a = pointColourA[0];
												}

												uint rgba = ((uint)r) | (((uint)g) << 8) | (((uint)b) << 16) | (((uint)a) << 24);

												newPointColours.Add(rgba);
											}
										}
									}
								}
							}
						}
						// The clipped geometry replaces the old one, and preTriangulated tells
						// later steps, such as GenerateLineLists, to derive outlines from triangle
						// edges. Point colours are only replaced for non-solid fills.
						ss.points = newPoints;
						ss.tris = newTris;
						ss.preTriangulated = true;
						if ((fsd is SolidFillStyleData) == false)
						{
							ss.pointColours = newPointColours;
						}
						SVGFile.RemoveDuplicatePoints(ss);
					}
					else
					{
						// No clip paths: in rectangle mode the subshape lies outside the rectangle
						// and loses all fill geometry. In hidden mode nothing hides it, so it is
						// only triangulated if it is closed, filled and still has no triangles,
						// because BuildShapeFromSVGFile skips the separate Triangulate step when
						// clipping hidden geometry.
						if (_clipToRectangle == true)
						{
							List<Point> newPoints = new List<Point>();
							List<uint> newPointColours = new List<uint>();
							List<int> newTris = new List<int>();
							ss.points = newPoints;
							ss.tris = newTris;
							ss.preTriangulated = true;
							if ((fsd is SolidFillStyleData) == false)
							{
								ss.pointColours = newPointColours;
							}
						}
						else
						{
							if (ss.tris == null || ss.tris.Count == 0)
							{
								if (ss.closed == true && ss.fillStyle1 != -1)
								{
									List<int> tris;
									triangulator.Process(ss.points, false, out tris);
									ss.tris = tris;
								}
							}
						}
					}
				}
			});

			// Bounds are recomputed in a separate pass after all clipping, so the clipping pass
			// reads every other subshape's bounds from before any of them changed.
			Parallel.For(0, subShapes.Count, (int j) => {
				GMSubShape ss = subShapes[j];
				ss.CalculateBounds();
			});

			// Remove all subshapes without any geometry
			for (int i = 0; i < shape.styleGroups.Count; i++)
			{
				GMStyleGroup sg = shape.styleGroups[i];
				List<GMSubShape> shapes = new List<GMSubShape>();
				for (int j = 0; j < sg.shapes.Count; j++)
				{
					GMSubShape ss = sg.shapes[j];
					// A subshape survives if it still has fill points or line points.
					if ((ss.points != null && ss.points.Count > 0) || (ss.linePoints != null && ss.linePoints.Count > 0))
					{
						shapes.Add(ss);
					}
				}
				if (sg.shapes.Count != shapes.Count)
				{
					sg.shapes = shapes;
				}
			}
		}

		/// <summary>
		/// Hidden-geometry mode of ClipShape; the rectangle arguments are ignored in that mode.
		/// </summary>
		public void ClipHiddenGeometry()
		{
			ClipShape(true, false, 0.0f, 0.0f, 0.0f, 0.0f);
		}

		/// <summary>
		/// Builds outline lines for every subshape, indexed [styleGroup][subShape]; each line is a
		/// list of point indices in segment pairs. Subshapes that are not closed, or have too few
		/// points and triangles, keep an empty list. The slots are created before the parallel loop
		/// so each iteration only writes its own entry.
		/// </summary>
		public void GenerateLineLists(out List<List<List<List<int>>>> _lineLists)
		{
			GMShape shape = ((GMShape)Resource);
			List<List<List<List<int>>>> localLineLists = new List<List<List<List<int>>>>();

			for (int i = 0; i < shape.styleGroups.Count; i++)
			{
				GMStyleGroup sg = shape.styleGroups[i];
				localLineLists.Add(new List<List<List<int>>>());
				for (int j = 0; j < sg.shapes.Count; j++)
				{
					localLineLists[i].Add(new List<List<int>>());
				}
				Parallel.For(0, sg.shapes.Count, (int j) => {
					GMSubShape ss = sg.shapes[j];
					if (ss.closed)
					{
						if (ss.points.Count > 2 || (ss.tris != null && ss.tris.Count > 2))
						{
							List<List<int>> lineList = new List<List<int>>();
							List<int> line = new List<int>();
							// For triangulated subshapes the outline is made of triangle edges
							// used exactly once; an edge shared by two triangles is interior. Each
							// triangle contributes the edges 0-1, 1-2 and 2-0.
							if ((ss.preTriangulated == true) && (ss.tris != null && ss.tris.Count > 2))
							{
								List<int> edges = new List<int>();
								for (int k = 0; k < ss.tris.Count; k += 3)
								{
									int edge0 = ss.tris[k];
									int edge1 = ss.tris[k + 1];
									int edge2 = ss.tris[k + 2];
									edges.Add(edge0);
									edges.Add(edge1);
									edges.Add(edge1);
									edges.Add(edge2);
									edges.Add(edge2);
									edges.Add(edge0);
								}

								var uniqueEdgeLookup = new Dictionary<UniqueEdgeEntry, UniqueEdgeEntry>(new UniqueEdgeEntryComparer());
								for (int k = 0; k < edges.Count; k+=2)
								{
									int index0 = edges[k + 0];
									int index1 = edges[k + 1];
									UniqueEdgeEntry newEntry = new UniqueEdgeEntry(index0, index1, ss.points[index0].x, ss.points[index0].y, ss.points[index1].x, ss.points[index1].y);
									UniqueEdgeEntry result;
									if (uniqueEdgeLookup.TryGetValue(newEntry, out result) == true)
									{
										result.numReferences++;
									}
									else
									{
										uniqueEdgeLookup.Add(newEntry, newEntry);
									}
								}

								// Outline edges are keyed by their start position so chains can be
								// followed by looking up the end point of the current edge; if
								// several outline edges start at the same position, only the first
								// one is kept.
								var edgesToProcess = new Dictionary<Core.Utils.Vector2, UniqueEdgeEntry>();
								for (int k = 0; k < edges.Count; k+=2)
								{
									int index0 = edges[k + 0];
									int index1 = edges[k + 1];
									UniqueEdgeEntry newEntry = new UniqueEdgeEntry(index0, index1, ss.points[index0].x, ss.points[index0].y, ss.points[index1].x, ss.points[index1].y);
									UniqueEdgeEntry result;
									if (uniqueEdgeLookup.TryGetValue(newEntry, out result) == true)
									{
										if (result.numReferences == 1)
										{
											Core.Utils.Vector2 pt = new Core.Utils.Vector2(ss.points[index0].x, ss.points[index0].y);
											if (edgesToProcess.ContainsKey(pt) == false)
											{
												edgesToProcess.Add(pt, newEntry);
											}
										}
									}
									else
									{
										// Every edge was inserted into the lookup by the loop
										// above, so this branch is only reached if that lookup
										// fails.
										Console.WriteLine("SVG: edge list corrupted when generating line information");
									}
								}

								while (edgesToProcess.Count > 0)
								{
									// Takes whichever entry the dictionary enumerates first as the
									// start of a new chain, then follows edges end to start until
									// no edge begins where the chain ends.
									var first = new KeyValuePair<Core.Utils.Vector2, UniqueEdgeEntry>();
									bool ok = false;
									foreach (var pair in edgesToProcess)
									{
										first = pair;
										ok = true;
										break;
									}
									if (ok == false)
									{
										break;
									}
									UniqueEdgeEntry currEdge = first.Value;
									line.Add(currEdge.index1);
									line.Add(currEdge.index2);
									edgesToProcess.Remove(first.Key);
									Core.Utils.Vector2 lookup = new Core.Utils.Vector2(currEdge.index2PosX, currEdge.index2PosY);
									while (edgesToProcess.TryGetValue(lookup, out currEdge) == true)
									{
										line.Add(currEdge.index1);
										line.Add(currEdge.index2);
										edgesToProcess.Remove(lookup);
										lookup.X = currEdge.index2PosX;
										lookup.Y = currEdge.index2PosY;
									}

									// A copy is stored and a fresh list started, so each chain
									// becomes its own line.
									lineList.Add(new List<int>(line));
									line = new List<int>();
								}
							}
							else
							{
								// For outline subshapes, consecutive points form segments, except
								// segments that match a pair in holepointpairs in either
								// direction; such a segment ends the current line and starts a new
								// one, so those connectors are not outlined.
								for (int k = 1; k < ss.points.Count; k++)
								{
									Point p0 = ss.points[k - 1];
									Point p1 = ss.points[k];
									bool ignore = false;
									for (int l = 0; l < ss.holepointpairs.Count; l += 2)
									{
										Point h0 = ss.holepointpairs[l + 0];
										Point h1 = ss.holepointpairs[l + 1];
										if
										(
											(p0.x == h1.x && p0.y == h1.y && p1.x == h0.x && p1.y == h0.y) ||
											(p0.x == h0.x && p0.y == h0.y && p1.x == h1.x && p1.y == h1.y)
										)
										{
											ignore = true;
											break;
										}
									}
									if (ignore == false)
									{
										line.Add(k - 1);
										line.Add(k);
									}
									else
									{
										if (line.Count > 0)
										{
											lineList.Add(new List<int>(line));
											line = new List<int>();
										}
									}
								}
							}
							if (line.Count > 0)
							{
								lineList.Add(new List<int>(line));
							}
							// Chains can be found in any order and split at shared points, so
							// lines that continue one another are joined afterwards.
							GlueTogetherCoincidentLines(ref lineList, ss.points);
							localLineLists[i][j] = lineList;
						}
					}
				});
			}
			_lineLists = localLineLists;
		}

		/// <summary>
		/// Adds the points of a line cap at the start or end of segment _lineID (from point _lineID
		/// to _lineID+1). Output points come in pairs across the line width, which matches the
		/// pairs AddLineJoin emits. A cap style not handled below adds nothing.
		/// </summary>
		public static void AddLineCap(List<Core.Utils.Vector2> _points, List<Core.Utils.Vector2> _outPoints, int _lineID, bool _capAtStart, float _lineWidth, eLineCapStyle _capStyle, float _curvePrecision)
		{
			Core.Utils.Vector2 cap;
			if (_capAtStart)
			{
				cap = _points[_lineID + 0];
			}
			else
			{
				cap = _points[_lineID + 1];
			}

			Core.Utils.Vector2 pt0 = cap;
			Core.Utils.Vector2 pt1 = new Core.Utils.Vector2(_points[_lineID+0].X, _points[_lineID+0].Y);
			Core.Utils.Vector2 pt2 = new Core.Utils.Vector2(_points[_lineID+1].X, _points[_lineID+1].Y);
			// The unit segment direction is turned to its perpendicular (x,y)->(y,-x) and scaled
			// to half the line width; e.g. a segment from (0,0) to (10,0) with width 4 gives dir
			// (0,-2).
			Core.Utils.Vector2 dir = new Core.Utils.Vector2(pt2.X - pt1.X, pt2.Y - pt1.Y);
			dir.Normalize();
			float tmp = dir.X;
			dir.X = dir.Y;
			dir.Y = -tmp;
			dir.X *= 0.5f;
			dir.Y *= 0.5f;
			dir.X *= _lineWidth;
			dir.Y *= _lineWidth;

			switch (_capStyle)
			{
				default:
					break;
				case eLineCapStyle.BUTT:
				{
					_outPoints.Add(new Core.Utils.Vector2(pt0.X - dir.X, pt0.Y - dir.Y));
					_outPoints.Add(new Core.Utils.Vector2(pt0.X + dir.X, pt0.Y + dir.Y));
					break;
				}
				case eLineCapStyle.SQUARE:
				{
					Core.Utils.Vector2 newPt0 = new Core.Utils.Vector2(pt0.X - dir.X, pt0.Y - dir.Y);
					Core.Utils.Vector2 newPt1 = new Core.Utils.Vector2(pt0.X + dir.X, pt0.Y + dir.Y);
					// toNeighbour is dir turned back to lie along the segment, so a square cap
					// extends half a line width beyond the endpoint. For the start of the example
					// above, the points are (0,2)-(2,0) = (-2,2) and (0,-2)-(2,0) = (-2,-2).
					Core.Utils.Vector2 toNeighbour = new Core.Utils.Vector2(-dir.Y, dir.X);
					if (_capAtStart)
					{
						_outPoints.Add(new Core.Utils.Vector2(newPt0.X - toNeighbour.X, newPt0.Y - toNeighbour.Y));
						_outPoints.Add(new Core.Utils.Vector2(newPt1.X - toNeighbour.X, newPt1.Y - toNeighbour.Y));
					}
					else
					{
						_outPoints.Add(new Core.Utils.Vector2(newPt0.X + toNeighbour.X, newPt0.Y + toNeighbour.Y));
						_outPoints.Add(new Core.Utils.Vector2(newPt1.X + toNeighbour.X, newPt1.Y + toNeighbour.Y));					
					}
					break;
				}
				case eLineCapStyle.ROUND:
				{
					// Six points span a half circle around the endpoint in steps of pi/5: the
					// first is pt0+capOffset, four are rotated copies, and the last is
					// pt0-capOffset.
					int numSegments = 6;
					float curveAngleDiff = (float)(Math.PI / (numSegments - 1));

					Core.Utils.Vector2 capOffset;
					if (_capAtStart)
					{
						capOffset.X = dir.X;
						capOffset.Y = dir.Y;
					}
					else
					{
						capOffset.X = -dir.X;
						capOffset.Y = -dir.Y;
					}
				
					float a = curveAngleDiff;
					float[] rmat = { 0.0f, 0.0f, 0.0f, 0.0f };
					Core.Utils.Vector2 rotDir;
				
					Core.Utils.Vector2 newPt;

					List<Core.Utils.Vector2> tmpPoints = new List<Core.Utils.Vector2>();

					tmpPoints.Add(new Core.Utils.Vector2(pt0.X + capOffset.X, pt0.Y + capOffset.Y));
					for (int i = 1; i < numSegments - 1; i++)
					{
						rmat[0] = (float)(Math.Cos(a));
						rmat[1] = (float)(Math.Sin(a));
						rmat[2] = -rmat[1];
						rmat[3] = rmat[0];

						rotDir.X = capOffset.X * rmat[0] + capOffset.Y * rmat[1];
						rotDir.Y = capOffset.X * rmat[2] + capOffset.Y * rmat[3];

						newPt = new Core.Utils.Vector2(pt0.X + rotDir.X, pt0.Y + rotDir.Y);
						tmpPoints.Add(newPt);

						a += curveAngleDiff;
					}
					tmpPoints.Add(new Core.Utils.Vector2(pt0.X - capOffset.X, pt0.Y - capOffset.Y));

					if (_capAtStart == true)
					{
						// At the start the pairs run from the tip of the arc outwards, (3,2),
						// (4,1), (5,0), ending at full width where the line body begins; at the
						// end they run from full width, (0,5), (1,4), (2,3), towards the tip.
						for (int i = numSegments / 2; i < numSegments; i++)
						{
							_outPoints.Add(tmpPoints[i]);
							_outPoints.Add(tmpPoints[numSegments - 1 - i]);
						}
					}
					else
					{
						int half = numSegments / 2;
						for (int i = 0; i < half; i++)
						{
							_outPoints.Add(tmpPoints[i]);
							_outPoints.Add(tmpPoints[tmpPoints.Count - 1 - i]);
						}
					}
					break;
				}
			}
		}

		/// <summary>
		/// Emits the stroke points at the vertex shared by the end of segment _lineIDPrev and the
		/// start of segment _lineIDCurr, located at _points[_lineIDPrev+1]. The offset direction is
		/// the bisector of the two segments' perpendiculars. Its length is 1/cos of half the turn
		/// angle, capped at 4, times half the line width, so both offset edges meet there. Bevel
		/// joins are turned into miters with a tight limit, round joins add an arc of points on the
		/// outer side, and miters beyond the limit are cut.
		/// </summary>
		public static void AddLineJoin(List<Core.Utils.Vector2> _points, List<Core.Utils.Vector2>	_outPoints, int _lineIDPrev, int _lineIDCurr, bool _startOfLine, bool _endOfLine, float _lineWidth, float _miterLimitFactor, eLineJoinStyle _joinStyle, float _curvePrecision)
		{
			Core.Utils.Vector2 pt0 = _points[_lineIDPrev+0];
			Core.Utils.Vector2 pt1 = _points[_lineIDPrev+1];
			Core.Utils.Vector2 pt2 = _points[_lineIDCurr+0];
			Core.Utils.Vector2 pt3 = _points[_lineIDCurr+1];
							
			Core.Utils.Vector2 prevVec = new Core.Utils.Vector2(pt1.X - pt0.X, pt1.Y - pt0.Y);
			Core.Utils.Vector2 currVec = new Core.Utils.Vector2(pt3.X - pt2.X, pt3.Y - pt2.Y);
			prevVec.Normalize();
			currVec.Normalize();

			Core.Utils.Vector2 prevPerp = new Core.Utils.Vector2(prevVec.Y,  -prevVec.X);
			Core.Utils.Vector2 currPerp = new Core.Utils.Vector2(currVec.Y, -currVec.X);			
			// Both perpendiculars are unit length, so this is the cosine of the turn angle.
			float dotProd = Core.Utils.Vector2.Dot(prevPerp, currPerp);

			Core.Utils.Vector2 inbetween = new Core.Utils.Vector2(prevPerp.X + currPerp.X, prevPerp.Y + currPerp.Y);
			bool bRedundantPoint = false;
			if (dotProd < lineDotReversalThresh)
			{
				inbetween.X = currPerp.X;
				inbetween.Y = currPerp.Y;
				bRedundantPoint = true;
			}
			else
			{
				inbetween.Normalize();
			}
			Core.Utils.Vector2 inbetweenClipped = new Core.Utils.Vector2(inbetween.X, inbetween.Y);
			// Cosine of half the turn angle; e.g. a 90 degree turn gives about 0.7071 and a
			// full-length offset factor of about 1.414. It only exceeds 1 through rounding on a
			// straight continuation, which is then drawn as a plain miter with no limit.
			float d2rp_dot2pp = Core.Utils.Vector2.Dot(inbetween, prevPerp);
			float bestOffset = 1.0f;
			if (d2rp_dot2pp > 1.0f)
			{
				d2rp_dot2pp = 1.0f;
				_joinStyle = eLineJoinStyle.MITER;
				_miterLimitFactor = 0.0f;
			}
			if (d2rp_dot2pp > 0.0f)
			{
				bestOffset = 1.0f / d2rp_dot2pp;
			}
			float maxOffset = bestOffset;
			float minMaxOffset = 4.0f;
			// The factor 4 is reached when cos(half angle) = 0.25, about a 151 degree turn;
			// sharper corners keep this offset length.
			if (maxOffset > minMaxOffset)
			{
				maxOffset = minMaxOffset;
			}
			float offsetx05 = maxOffset * 0.5f * (float)(_lineWidth);
			Core.Utils.Vector2 offset = new Core.Utils.Vector2(inbetween.X * offsetx05, inbetween.Y * offsetx05);
			bool bRightSide = true;
			// Records which side of the previous segment the next one turns to: false when it
			// turns towards prevPerp. The outer, rounded or cut side is the opposite one.
			if (Core.Utils.Vector2.Dot(prevPerp, currVec) > 0.0f)
			{
				bRightSide = false;
			}
			Core.Utils.Vector2 joinPos = new Core.Utils.Vector2(_points[_lineIDPrev+1].X, _points[_lineIDPrev+1].Y);

			if (_joinStyle == eLineJoinStyle.BEVEL)
			{
				// Bevel uses a miter limit of 2 - bestOffset, at least 0.1. A 90 degree corner
				// (bestOffset 1.414) gets a limit of 0.586, which the full miter always exceeds,
				// so the corner is cut; a straight join (bestOffset 1) gets a limit of 1 and stays
				// a plain miter.
				_miterLimitFactor = 2 - bestOffset;
				if (_miterLimitFactor < 0.1f)
				{
					_miterLimitFactor = 0.1f;
				}
				_joinStyle = eLineJoinStyle.MITER;
			}

			switch (_joinStyle)
			{
				case eLineJoinStyle.ROUND:
				{
					int numSegments = 3;
					// Twice the half-angle, i.e. the full turn; a reversal uses pi, a half circle.
					float angleBetween = (float)(Math.Acos(d2rp_dot2pp) * 2.0f);
					if (bRedundantPoint == true)
					{
						angleBetween = (float)(Math.PI);
					}
					List<Core.Utils.Vector2> copyPoints = new List<Core.Utils.Vector2>();
					// Three points split the arc in two steps from the previous segment's outer
					// edge to the next one's; the step is negated on the right side so the
					// rotation runs towards the next segment.
					float curveAngleDiff = angleBetween / (numSegments - 1);

					Core.Utils.Vector2 outerOffset;
					if (bRightSide == true)
					{
						outerOffset.X = prevPerp.X;
						outerOffset.Y = prevPerp.Y;
						curveAngleDiff = -curveAngleDiff;
					}
					else
					{
						outerOffset.X = -prevPerp.X;
						outerOffset.Y = -prevPerp.Y;
					}
					outerOffset.X *= 0.5f * _lineWidth;
					outerOffset.Y *= 0.5f * _lineWidth;
				
					float a = curveAngleDiff;
					float[] rmat = { 0.0f, 0.0f, 0.0f, 0.0f };
					Core.Utils.Vector2 rotDir;
				
					copyPoints.Add(new Core.Utils.Vector2(joinPos.X + outerOffset.X, joinPos.Y + outerOffset.Y));
					for (int i = 1; i < numSegments; i++)
					{
						rmat[0] = (float)(Math.Cos(a));
						rmat[1] = (float)(Math.Sin(a));
						rmat[2] = -rmat[1];
						rmat[3] = rmat[0];

						rotDir.X = outerOffset.X * rmat[0] + outerOffset.Y * rmat[1];
						rotDir.Y = outerOffset.X * rmat[2] + outerOffset.Y * rmat[3];

						copyPoints.Add(new Core.Utils.Vector2(joinPos.X + rotDir.X, joinPos.Y + rotDir.Y));
						a += curveAngleDiff;
					}

					// At the end of a line only the first inner/outer pair is emitted. Otherwise
					// each arc point is paired with the same inner miter point, so the strip fans
					// around it.
					if (_endOfLine == true)
					{
						if (bRightSide == true)
						{
							_outPoints.Add(new Core.Utils.Vector2(joinPos.X - offset.X, joinPos.Y - offset.Y));
							_outPoints.Add(copyPoints[0]);
						}
						else
						{
							_outPoints.Add(copyPoints[0]);
							_outPoints.Add(new Core.Utils.Vector2(joinPos.X + offset.X, joinPos.Y + offset.Y));
						}
					}
					else
					{
						if (bRightSide == true)
						{
							Core.Utils.Vector2 inner = new Core.Utils.Vector2(joinPos.X - offset.X, joinPos.Y - offset.Y);
							_outPoints.Add(new Core.Utils.Vector2(inner.X, inner.Y));
							_outPoints.Add(copyPoints[0]);

							for (int i = 1; i < copyPoints.Count; i++)
							{
								_outPoints.Add(new Core.Utils.Vector2(inner.X, inner.Y));
								_outPoints.Add(copyPoints[i]);
							}
						}
						else
						{
							Core.Utils.Vector2 inner = new Core.Utils.Vector2(joinPos.X + offset.X, joinPos.Y + offset.Y);
							_outPoints.Add(copyPoints[0]);
							_outPoints.Add(new Core.Utils.Vector2(inner.X, inner.Y));
							
							for (int i = 1; i < copyPoints.Count; i++)
							{
								_outPoints.Add(copyPoints[i]);
								_outPoints.Add(new Core.Utils.Vector2(inner.X, inner.Y));
							}
						}
					}
					break;
				}

				case eLineJoinStyle.MITER:
				{
					bool bBevel = false;
					float bestMiterOffset = 1.0f; 
					// The full miter factor is 1/cos(half angle); a positive limit smaller than it
					// marks the join for cutting.
					if (d2rp_dot2pp > 0.0f)
					{
						bestMiterOffset = 1.0f / d2rp_dot2pp;
						if (_miterLimitFactor > 0)
						{
							if (bestMiterOffset > _miterLimitFactor)
							{
								bestMiterOffset = _miterLimitFactor;
								bBevel = true;
							}
						}
					}

					if (!bBevel)
					{
						if (_startOfLine == false)
						{
							// A reversing path mid-line first emits the offset pair swapped, so
							// the strip turns back before continuing.
							if (bRedundantPoint == true)
							{
								_outPoints.Add(new Core.Utils.Vector2(joinPos.X + offset.X, joinPos.Y + offset.Y));
								_outPoints.Add(new Core.Utils.Vector2(joinPos.X - offset.X, joinPos.Y - offset.Y));
							}
						}
						_outPoints.Add(new Core.Utils.Vector2(joinPos.X - offset.X, joinPos.Y - offset.Y));
						_outPoints.Add(new Core.Utils.Vector2(joinPos.X + offset.X, joinPos.Y + offset.Y));
					}
					else
					{
						if (bRightSide == true)
						{
							Core.Utils.Vector2 leftCoord, leftCoordHack, leftCoordInv;
							Core.Utils.Vector2 rightCoord;
							// All coordinates here are in line-width units and scaled by
							// _lineWidth when emitted. t is derived from the ratio of the limited
							// to the full miter length; at t=1 both interpolated points equal
							// leftCoord, the full miter tip, and a smaller limit gives a smaller t
							// that moves them away from the tip along the outer side.
							leftCoord = new Core.Utils.Vector2(inbetweenClipped.X * bestOffset * 0.5f, inbetweenClipped.Y * bestOffset * 0.5f);
							leftCoordHack = new Core.Utils.Vector2(-leftCoord.X, -leftCoord.Y);
							leftCoordInv = new Core.Utils.Vector2(leftCoordHack.X + prevPerp.X, leftCoordHack.Y + prevPerp.Y);
							rightCoord = new Core.Utils.Vector2(leftCoord.X - leftCoordInv.X, leftCoord.Y - leftCoordInv.Y);
							float intersect_dot = Core.Utils.Vector2.Dot(inbetweenClipped, leftCoordInv);

							float t = (bestMiterOffset * 0.5f - intersect_dot) / ((bestOffset * 0.5f) - intersect_dot);
							Core.Utils.Vector2 madeLeftCoordChanged = new Core.Utils.Vector2(leftCoordInv.X + (rightCoord.X * t), leftCoordInv.Y + (rightCoord.Y * t));
							Core.Utils.Vector2 madeRightCoordChanged = new Core.Utils.Vector2(leftCoordHack.X + (currPerp.X + ((leftCoord.X - (leftCoordHack.X + currPerp.X)) * t)), leftCoordHack.Y + (currPerp.Y + ((leftCoord.Y - (leftCoordHack.Y + currPerp.Y)) * t)));

							// The end of a line emits only the inner point with the first cut
							// point; elsewhere two pairs share the inner point, one per cut point.
							if (_endOfLine == true)
							{
								_outPoints.Add(new Core.Utils.Vector2(joinPos.X - offset.X, joinPos.Y - offset.Y));
								_outPoints.Add(new Core.Utils.Vector2(joinPos.X + madeLeftCoordChanged.X * _lineWidth, joinPos.Y + madeLeftCoordChanged.Y * _lineWidth));
							}
							else
							{
								_outPoints.Add(new Core.Utils.Vector2(joinPos.X - offset.X, joinPos.Y - offset.Y));
								_outPoints.Add(new Core.Utils.Vector2(joinPos.X + madeLeftCoordChanged.X * _lineWidth, joinPos.Y + madeLeftCoordChanged.Y * _lineWidth));
								_outPoints.Add(new Core.Utils.Vector2(joinPos.X - offset.X, joinPos.Y - offset.Y));
								_outPoints.Add(new Core.Utils.Vector2(joinPos.X + madeRightCoordChanged.X * _lineWidth, joinPos.Y + madeRightCoordChanged.Y * _lineWidth));
							}
						}
						else
						{
							Core.Utils.Vector2 rightCoord, rightCoordHack, rightCoordInv;
							Core.Utils.Vector2 leftCoord;
							// Mirror image of the right-side case, with the perpendicular signs
							// and the order of each pair swapped.
							rightCoord = new Core.Utils.Vector2(-inbetweenClipped.X * bestOffset * 0.5f, -inbetweenClipped.Y * bestOffset * 0.5f);
							rightCoordHack = new Core.Utils.Vector2(-rightCoord.X, -rightCoord.Y);
							rightCoordInv = new Core.Utils.Vector2(rightCoordHack.X - prevPerp.X, rightCoordHack.Y - prevPerp.Y);
							leftCoord = new Core.Utils.Vector2(rightCoord.X - rightCoordInv.X, rightCoord.Y - rightCoordInv.Y);
							float intersect_dot = -Core.Utils.Vector2.Dot(inbetweenClipped, rightCoordInv);

							float t = (bestMiterOffset * 0.5f - intersect_dot) / ((bestOffset * 0.5f) - intersect_dot);
							Core.Utils.Vector2 madeLeftCoordChanged = new Core.Utils.Vector2(rightCoordInv.X + (leftCoord.X * t), rightCoordInv.Y + (leftCoord.Y * t));
							Core.Utils.Vector2 madeRightCoordChanged = new Core.Utils.Vector2(rightCoordHack.X - currPerp.X + ((rightCoord.X - (rightCoordHack.X - currPerp.X)) * t), rightCoordHack.Y - currPerp.Y + ((rightCoord.Y - (rightCoordHack.Y - currPerp.Y)) * t));

							if (_endOfLine == true)
							{
								_outPoints.Add(new Core.Utils.Vector2(joinPos.X + madeRightCoordChanged.X * _lineWidth, joinPos.Y + madeRightCoordChanged.Y * (float)(_lineWidth)));
								_outPoints.Add(new Core.Utils.Vector2(joinPos.X + offset.X, joinPos.Y + offset.Y));
							}
							else
							{
								_outPoints.Add(new Core.Utils.Vector2(joinPos.X + madeRightCoordChanged.X * _lineWidth, joinPos.Y + madeRightCoordChanged.Y * _lineWidth));
								_outPoints.Add(new Core.Utils.Vector2(joinPos.X + offset.X, joinPos.Y + offset.Y));
								_outPoints.Add(new Core.Utils.Vector2(joinPos.X + madeLeftCoordChanged.X * _lineWidth, joinPos.Y + madeLeftCoordChanged.Y * _lineWidth));
								_outPoints.Add(new Core.Utils.Vector2(joinPos.X + offset.X, joinPos.Y + offset.Y));
							}
						}
					}
					break;
				}
			}
		}

		/// <summary>
		/// Builds a stroke as a sequence of point pairs for a polyline of at least two points,
		/// where segment i runs from point i to i+1. An open line gets a start cap, a join at each
		/// interior vertex and an end cap. A closed line replaces both caps with the join between
		/// the last segment and the first, emitted once as the start and again as the end so the
		/// strip closes. E.g. three open points give a cap on segment 0, one join at point 1 and a
		/// cap on segment 1.
		/// </summary>
		public static void GenerateLineGeometry(List<Core.Utils.Vector2> _shapePoints, bool _isClosed, float _lineWidth, float _miterLimitFactor, eLineJoinStyle _joinStyle, eLineCapStyle _startCapStyle, eLineCapStyle _endCapStyle, out List<Core.Utils.Vector2> _linePoints)
		{
			List<Core.Utils.Vector2> tmpPoints = new List<Core.Utils.Vector2>();

			Core.Utils.Vector2 ptA = _shapePoints[0];
			Core.Utils.Vector2 ptB = _shapePoints[_shapePoints.Count - 1];
			bool isClosed = _isClosed;
			if (isClosed)
			{
				AddLineJoin(_shapePoints, tmpPoints, _shapePoints.Count - 2, 0, true, false, _lineWidth, _miterLimitFactor, _joinStyle, 0.0f);
			}
			else
			{
				AddLineCap(_shapePoints, tmpPoints, 0, true, _lineWidth, _startCapStyle, 0.0f);
			}
			for (int i = 1; i < _shapePoints.Count - 1; i++)
			{
				AddLineJoin(_shapePoints, tmpPoints, i - 1, i + 0, false, false, _lineWidth, _miterLimitFactor, _joinStyle, 0.0f);
			}
			if (isClosed)
			{
				AddLineJoin(_shapePoints, tmpPoints, _shapePoints.Count - 2, 0, false, true, _lineWidth, _miterLimitFactor, _joinStyle, 0.0f);
			}
			else
			{
				AddLineCap(_shapePoints, tmpPoints, _shapePoints.Count - 2, false, _lineWidth, _endCapStyle, 0.0f);
			}

			_linePoints = tmpPoints;
		}

		/// <summary>
		/// Removes exact duplicate line points in each subshape and remaps lineTris to the
		/// surviving indices. After the search, l is either the index of the matching point or,
		/// when nothing matched, the index the new point is about to take; e.g. points A,B,A become
		/// A,B with replacements 0,1,0. The search is quadratic in the number of line points.
		/// </summary>
		public void WeldDuplicateLineVerts()
		{
			GMShape shape = ((GMShape)Resource);
			for (int i = 0; i < shape.styleGroups.Count; i++)
			{
				GMStyleGroup sg = shape.styleGroups[i];
				Parallel.For(0, sg.shapes.Count, (int j) => {
					GMSubShape ss = sg.shapes[j];
					List<Point> newPoints = new List<Point>();
					List<int> replacements = new List<int>();
					for (int k = 0; k < ss.linePoints.Count; k++)
					{
						Point currPt = ss.linePoints[k];
						bool dup = false;
						int l;
						for (l = 0; l < newPoints.Count; l++)
						{
							Point currNewPt = newPoints[l];
							if (currNewPt.x == currPt.x && currNewPt.y == currPt.y)
							{
								dup = true;
								break;
							}
						}
						if (dup == false)
						{
							newPoints.Add(new Point(currPt.x, currPt.y));
						}
						replacements.Add(l);
					}
					ss.linePoints = newPoints;
					List<int> fixedTris = new List<int>();
					for (int k = 0; k < ss.lineTris.Count; k++)
					{
						fixedTris.Add(replacements[ss.lineTris[k]]);
					}
					ss.lineTris = fixedTris;
				});
			}
		}

		/// <summary>
		/// Computes anti-aliasing offsets for the closed lines in _LineList. Each point gets a
		/// vector, zero for points not on a closed line. At each corner the bisector of the two
		/// segments' perpendiculars is scaled by 1/cos(half angle), capped at 4, and stored on the
		/// end point of one segment and the start point of the next, e.g. about 1.414 at a square
		/// corner. _AAlines receives the index pairs of every closed line in order.
		/// </summary>
		private void BuildAAInfoForLineList(List<List<int>> _LineList, List<Point> _Points, out List<int> _AAlines, out List<Point> _AAvectors)
		{
			_AAlines = new List<int>();
			_AAvectors = new List<Point>();

			for (int i = 0; i < _Points.Count; i++)
			{
				_AAvectors.Add(new Point(0.0f, 0.0f));
			}

			for (int i = 0; i < _LineList.Count; i++)
			{
				List<int> thisLineList = _LineList[i];
				Point andPt = _Points[thisLineList[0]];
				Point bndPt = _Points[thisLineList[thisLineList.Count - 1]];
				// Only lines whose first and last points coincide are used; open lines add
				// nothing.
				if (andPt.Matches(bndPt))
				{
					for (int j = 0; j < thisLineList.Count; j += 2)
					{
						Point a0 = _Points[thisLineList[j + 0]];
						Point a1 = _Points[thisLineList[j + 1]];
						// The modulo wraps from the last segment to the first, so the closing
						// corner is handled too.
						Point b0 = _Points[thisLineList[(j + 2) % thisLineList.Count]];
						Point b1 = _Points[thisLineList[(j + 3) % thisLineList.Count]];

						Core.Utils.Vector2 aDir = new Core.Utils.Vector2(a1.x - a0.x, a1.y - a0.y);
						Core.Utils.Vector2 bDir = new Core.Utils.Vector2(b1.x - b0.x, b1.y - b0.y);
						aDir.Normalize();
						bDir.Normalize();
						Core.Utils.Vector2 aPerp = new Core.Utils.Vector2(aDir.Y,  -aDir.X);
						Core.Utils.Vector2 bPerp = new Core.Utils.Vector2(bDir.Y, -bDir.X);
						Core.Utils.Vector2 inbetween = new Core.Utils.Vector2(aPerp.X + bPerp.X, aPerp.Y + bPerp.Y);
						inbetween.Normalize();
						float d2rp_dot2pp = Core.Utils.Vector2.Dot(inbetween, aPerp);
						float bestOffset = 1.0f;
						if (d2rp_dot2pp > 1.0f)
						{
							d2rp_dot2pp = 1.0f;
						}
						if (d2rp_dot2pp > 0.0f)
						{
							bestOffset = 1.0f / d2rp_dot2pp;
						}
						float maxOffset = bestOffset;
						float minMaxOffset = 4.0f;
						if (maxOffset > minMaxOffset)
						{
							maxOffset = minMaxOffset;
						}
						inbetween.X *= maxOffset;
						inbetween.Y *= maxOffset;
						_AAvectors[thisLineList[j + 1]] = new Point(inbetween.X, inbetween.Y);
						_AAvectors[thisLineList[(j + 2) % thisLineList.Count]] = new Point(inbetween.X, inbetween.Y);
					}
					for (int j = 0; j < thisLineList.Count; j++)
					{
						_AAlines.Add(thisLineList[j]);
					}
				}
			}
		}

		/// <summary>
		/// _lineLists must come from GenerateLineLists on the same shape before any merging, since
		/// entries are matched by [styleGroup][subShape] position. Subshapes that are not closed or
		/// have 2 points or fewer keep their previous AA data.
		/// </summary>
		public void GenerateAAinfo(List<List<List<List<int>>>> _lineLists)
		{
			GMShape shape = ((GMShape)Resource);
			for (int i = 0; i < shape.styleGroups.Count; i++)
			{
				GMStyleGroup sg = shape.styleGroups[i];
				Parallel.For(0, sg.shapes.Count, (int j) => {
					GMSubShape ss = sg.shapes[j];
					if (ss.points.Count > 2 && ss.closed)
					{
						List<int> aaLines;
						List<Point> aaVectors;
						BuildAAInfoForLineList(_lineLists[i][j], ss.points, out aaLines, out aaVectors);
						ss.AALines = aaLines;
						ss.AAVectors = aaVectors;
					}
				});
			}
		}

		/// <summary>
		/// Within each style group, appends the following subshapes into the current one while
		/// styles and fill matrices match and the combined counts stay within the caps checked
		/// below. Appended indices are shifted by the current point counts: tris and AALines by
		/// fill points, lines and lineTris by line points. The absorbed subshape is removed, so the
		/// same index j is tested against its new neighbour. The current subshape's lists must be
		/// non-null.
		/// </summary>
		public void MergeSimilarSubShapes()
		{
			List<GMStyleGroup> styleGroups = ((GMShape)Resource).styleGroups;

			if (styleGroups == null)
			{
				return;
			}

			for (int i = 0; i < styleGroups.Count; i++)
			{
				List<GMSubShape> subShapes = styleGroups[i].shapes;

				if (subShapes != null)
				{
					if (subShapes.Count > 1)
					{
						for (int j = 0; j < subShapes.Count-1; j++)
						{
							GMSubShape ss = subShapes[j];
							bool ok;
							do
							{
								ok = false;
								GMSubShape nextSS = subShapes[j + 1];

								// The first neighbour that fails any test stops merging into this
								// subshape; the search then moves on from the next index.
								if 
								(
									(nextSS.points == null || nextSS.points.Count < 2) ||
									(nextSS.lineStyle != ss.lineStyle) ||
									(nextSS.fillStyle1 != ss.fillStyle1) ||
									(nextSS.fillStyle0 != ss.fillStyle0) ||
									(ss.tris.Count + nextSS.tris.Count > 16384) ||
									(ss.lineTris.Count + nextSS.lineTris.Count > 16384) ||
									(ss.AALines.Count + nextSS.AALines.Count > 5460) ||
									((ss.fillMatrix == null ) != (nextSS.fillMatrix == null )) ||
									(ss.fillMatrix != null && ss.fillMatrix.Count != nextSS.fillMatrix.Count)
								)
								{
									break;
								}
								bool matrixConsistant = true;
								if (ss.fillMatrix != null)
								{ 
									for (int k = 0; k < ss.fillMatrix.Count; k++)
									{
										if (ss.fillMatrix[k] != nextSS.fillMatrix[k])
										{
											matrixConsistant = false;
											break;
										}
									}
								}
								if (!matrixConsistant)
								{ 
									break;
								}
										
								int numPointsCurr = ss.points.Count;
								int numLinePointsCurr = ss.linePoints.Count;
								for (int k = 0; k < nextSS.points.Count; k++)
								{
									ss.points.Add(new Point(nextSS.points[k].x, nextSS.points[k].y));
								}
								for (int k = 0; k < nextSS.pointColours.Count; k++)
								{
									ss.pointColours.Add(nextSS.pointColours[k]);
								}
								for (int k = 0; k < nextSS.lines.Count; k++)
								{
									ss.lines.Add(nextSS.lines[k] + numLinePointsCurr);
								}
								for (int k = 0; k < nextSS.tris.Count; k++)
								{
									ss.tris.Add(nextSS.tris[k] + numPointsCurr);
								}
								for (int k = 0; k < nextSS.linePoints.Count; k++)
								{
									ss.linePoints.Add(new Point(nextSS.linePoints[k].x, nextSS.linePoints[k].y));
								}
								for (int k = 0; k < nextSS.lineTris.Count; k++)
								{
									ss.lineTris.Add(nextSS.lineTris[k] + numLinePointsCurr);
								}
								for (int k = 0; k < nextSS.AALines.Count; k++)
								{
									ss.AALines.Add(nextSS.AALines[k] + numPointsCurr);
								}
								for (int k = 0; k < nextSS.AAVectors.Count; k++)
								{
									ss.AAVectors.Add(new Point(nextSS.AAVectors[k].x, nextSS.AAVectors[k].y));
								}
								for (int k = 0; k < nextSS.holepointpairs.Count; k++)
								{
									ss.holepointpairs.Add(new Point(nextSS.holepointpairs[k].x, nextSS.holepointpairs[k].y));
								}
								subShapes.RemoveAt(j + 1);
								// Keep going only while another subshape follows this one.
								if (j < subShapes.Count - 1)
								{
									ok = true;
								}
							}
							while (ok == true);
						}
					}
				}
			}
		}

		public void MergeSubShapes()
		{
		}

		public void RemoveDummies()
		{
		}

		public void GenerateLinesPointsAndTris()
		{
		}

		/// <summary>
		/// Maps the shape's bounds onto the rectangle at (_x,_y) of size _w by _h: each axis is
		/// scaled by target size over bounds size, and the translation in Row3 moves the bounds'
		/// minimum corner to (_x,_y). E.g. bounds 0..200 with _w 100 give an X scale of 0.5.
		/// Zero-size bounds produce an infinite scale.
		/// </summary>
		public Matrix4 GetViewMatrix(float _x, float _y, float _w, float _h)
		{
			GMShape shape = ((GMShape)Resource);
			Matrix4 viewXF = new Matrix4(Matrix4.Identity);
			viewXF.Row0.X = (1.0f / (shape.maxX - shape.minX)) * _w;
			viewXF.Row1.Y = (1.0f / (shape.maxY - shape.minY)) * _h;
			viewXF.Row3.X = _x + (-shape.minX) * (viewXF.Row0.X);
			viewXF.Row3.Y = _y + (-shape.minY) * (viewXF.Row1.Y);
			return viewXF;
		}

		public Matrix4 GetUniformViewMatrix(float _x, float _y, float _w, float _h)
		{
			GMShape shape = ((GMShape)Resource);
			Matrix4 viewXF = new Matrix4(Matrix4.Identity);
			viewXF.Row0.X = (1.0f / (shape.maxX - shape.minX)) * _w;
			// The Y scale copies the X scale so the aspect ratio is kept; only _w determines the
			// scale and _h does not affect the result.
			viewXF.Row1.Y = viewXF.Row0.X;
			viewXF.Row3.X = _x + (-shape.minX) * (viewXF.Row0.X);
			viewXF.Row3.Y = _y + (-shape.minY) * (viewXF.Row1.Y);
			return viewXF;
		}

		/// <summary>
		/// Triangulates every closed, filled subshape that has no triangles yet. Returns false for
		/// a null triangulator or missing style groups, and true at once if the shape is already
		/// flagged as triangulated; afterwards the shape is flagged so later calls do nothing.
		/// </summary>
		public bool Triangulate(ITriangulator _triangulator)
		{
			if (_triangulator == null)
			{
				return false;
			}

			GMShape shape = ((GMShape)Resource);
			if (shape.triangulated)
			{
				return true;
			}
			bool ok = true;
			List<GMStyleGroup> styleGroups = shape.styleGroups;
			if (styleGroups == null)
			{
				return false;
			}

			for (int i = 0; i < styleGroups.Count; i++)
			{
				GMStyleGroup sg = styleGroups[i];
				List<GMSubShape> subShapes = sg.shapes;

				if (subShapes != null)
				{
					Parallel.For(0, subShapes.Count, (int j) => {
						GMSubShape ss = subShapes[j]; 
						if (ss.tris == null || ss.tris.Count == 0)
						{
							if (ss.closed == true && ss.fillStyle1 != -1)
							{
								List<int> tris;
								_triangulator.Process(ss.points, false, out tris);
								ss.tris = tris;
							}
						}
					});
				}
			}

			shape.triangulated = ok;
			return ok;
		}

		public bool Bake(ITriangulator _triangulator)
		{
			return false;
		}

		/// <summary>
		/// Walks the element tree with the same context push, depth counting and pop as
		/// AddSVGElementToStyleGroup, but only to store, on each clip path that is not reached
		/// inside a use, the context in effect at its own position in the tree. The stack must
		/// already hold a base context because the first step copies the top entry. References from
		/// use elements are not followed here.
		/// </summary>
		public void CacheElementContexts(Stack<SVGFile.SVGContext> _contextStack, SVGFile.SVGElement _element)
		{
			if (_contextStack == null)
			{
				return;
			}

			if (_element == null)
			{
				return;
			}

			SVGFile.SVGContext currentContext = new SVGFile.SVGContext(_contextStack.Peek());
			_contextStack.Push(currentContext);

			if (_element is SVGFile.SVGElement_defs)
			{
				currentContext.defs_depth++;
			}
			else if (_element is SVGFile.SVGElement_clipPath)
			{
				currentContext.clip_depth++;
			}
			else if (_element is SVGFile.SVGElement_use)
			{
				currentContext.use_depth++;
			}

			_element.UpdateSVGContext(_contextStack);

			if (_element is SVGFile.SVGElement_clipPath && currentContext.use_depth == 0)
			{
				((SVGFile.SVGElement_clipPath)(_element)).svgContext = _contextStack.Peek();
			}

			for (int j = 0; j < _element.children.Count; j++)
			{
				SVGFile.SVGElement currentElement = _element.children[j];
				CacheElementContexts(_contextStack, currentElement);
			}

			// Popping after the children keeps the stack balanced, so siblings start from their
			// parent's context.
			_contextStack.Pop();
		}

		/// <summary>
		/// The use elements currently being expanded; a use that is already in the set is not
		/// expanded again, which stops reference cycles from recursing forever.
		/// </summary>
		private HashSet<SVGFile.SVGElement> m_activeUseElements = new HashSet<SVGFile.SVGElement>();

		/// <summary>
		/// Adds geometry for an element and its descendants to _styleGroup. Each element works on a
		/// copy of its parent's context; the depth counters record whether it sits inside defs, a
		/// clip path or a use, and nothing inside defs or a clip path is drawn directly. A use with
		/// an anchor href draws the referenced element under the use's own context, before the
		/// use's children.
		/// </summary>
		public void AddSVGElementToStyleGroup(GMStyleGroup _styleGroup, Stack<SVGFile.SVGContext> _contextStack, SVGFile.SVGElement _element, float _precision, Dictionary<string, SVGFile.SVGElement> _SVGElementsWithID)
		{
			if (_styleGroup == null)
			{
				return;
			}

			if (_contextStack == null)
			{
				return;
			}

			if (_element == null)
			{
				return;
			}

			SVGFile.SVGContext currentContext = new SVGFile.SVGContext(_contextStack.Peek());
			_contextStack.Push(currentContext);

			if (_element is SVGFile.SVGElement_defs)
			{
				currentContext.defs_depth++;
			}
			else if (_element is SVGFile.SVGElement_clipPath)
			{
				currentContext.clip_depth++;
			}
			else if (_element is SVGFile.SVGElement_use)
			{
				currentContext.use_depth++;
			}

			_element.UpdateSVGContext(_contextStack);

			if (currentContext.defs_depth == 0 && currentContext.clip_depth == 0)
			{
				_element.AddToStyleGroup(_styleGroup, _contextStack, _precision, _SVGElementsWithID);
			}

			if (_element is SVGFile.SVGElement_use)
			{
				SVGFile.SVGAttribute_href att = _element.attribs.Get("href") as SVGFile.SVGAttribute_href;
				if (att != null)
				{
					if (att.isAnchorRef)
					{
						SVGFile.SVGElement refedElement;
						if (_SVGElementsWithID.TryGetValue(att.href, out refedElement) && refedElement != null && m_activeUseElements.Add(_element))
						{
							try
							{
								AddSVGElementToStyleGroup(_styleGroup, _contextStack, refedElement, _precision, _SVGElementsWithID);
							}
							finally
							{
								m_activeUseElements.Remove(_element);
							}
						}
					}
				}
			}

			for (int j = 0; j < _element.children.Count; j++)
			{
				SVGFile.SVGElement currentElement = _element.children[j];
				AddSVGElementToStyleGroup(_styleGroup, _contextStack, currentElement, _precision, _SVGElementsWithID);
			}

			_contextStack.Pop();
		}

		/// <summary>
		/// Resets the bounds to zero, clears the triangulated and baked flags and replaces the
		/// style groups with an empty list.
		/// </summary>
		void InitialiseShape(GMShape _shape, float _precision)
		{
			_shape.precision = _precision;
			_shape.minX = ( _shape.minY = (_shape.maxX = (_shape.maxY = 0.0f)));
			_shape.triangulated = ( _shape.baked = false);
			_shape.styleGroups = new List<GMStyleGroup>();
		}

		/// <summary>
		/// Returns false for a missing file or root, for an invalid viewBox, or as soon as
		/// cancellation is seen, in which case the shape is left part-processed. The root element
		/// is cast to the svg element type. Steps: size the viewport and build the view transform,
		/// gather geometry, mark closed subshapes, then, unless _baseProcessingOnly is set, run the
		/// pipeline in the order later steps depend on: line lists need triangles and closed flags,
		/// AA info needs line lists indexed before merging, and merging shifts indices so it comes
		/// last.
		/// </summary>
		public bool BuildShapeFromSVGFile(SVGFile _svg, System.Threading.CancellationToken _token, float _precision=0.5f, bool _clipHiddenGeometry=false, bool _baseProcessingOnly=false)
		{
			if (_svg == null)
			{
				return false;
			}
			if (_svg.SVGroot == null)
			{
				return false;
			}
			if (_token.IsCancellationRequested == true)
			{
				return false;
			}

			SVGFile.SVGElement_svg root = (SVGFile.SVGElement_svg)(_svg.SVGroot);

			GMShape shape = ((GMShape)Resource);

			InitialiseShape(shape, _precision);

			shape.hiddenGeometryClipped = _clipHiddenGeometry;

			SVGFile.SVGAttribute_width rootWidth = root.attribs.Get("width") as SVGFile.SVGAttribute_width;
			SVGFile.SVGAttribute_height rootHeight = root.attribs.Get("height") as SVGFile.SVGAttribute_height;
			SVGFile.SVGAttribute_viewBox rootViewBox = root.attribs.Get("viewBox") as SVGFile.SVGAttribute_viewBox;
			SVGFile.SVGAttribute_preserveAspectRatio rootPreserveAspectRatio = root.attribs.Get("preserveAspectRatio") as SVGFile.SVGAttribute_preserveAspectRatio;

			if (rootPreserveAspectRatio == null)
			{
				rootPreserveAspectRatio = new SVGFile.SVGAttribute_preserveAspectRatio(root);
			}

			Matrix4 viewXform = Matrix4.Identity;

			float viewX = 0.0f;
			float viewY = 0.0f;
			float viewWidth;
			float viewHeight;

			
			if (rootViewBox != null)
			{
				float vbx = rootViewBox.viewBox[0];
				float vby = rootViewBox.viewBox[1];
				float vbw = rootViewBox.viewBox[2];
				float vbh = rootViewBox.viewBox[3];

				viewX = vbx;
				viewY = vby;
				viewWidth = vbw;
				viewHeight = vbh;

				if (vbw <= 0.0f)
				{
					Console.WriteLine("Invalid viewbox width in svg: {0}", vbw);
					return false;
				}
				if (vbh <= 0.0f)
				{
					Console.WriteLine("Invalid viewbox height in svg: {0}", vbh);
					return false;
				}

				float w;
				if (rootWidth != null)
				{
					// Width and height fall back to the viewBox size; the viewport size becomes
					// the shape's maximum bounds, while the minimum stays at zero from
					// InitialiseShape.
					w = rootWidth.width.GetAsPixels(vbw);
				}
				else
				{
					w = vbw;
				}

				float h;
				if (rootHeight != null)
				{
					h = rootHeight.height.GetAsPixels(vbh);
				}
				else
				{
					h = vbh;
				}

				shape.maxX = w;
				shape.maxY = h;

				float scaleX = 1.0f;
				float scaleY = 1.0f;
				float transX = 0.0f;
				float transY = 0.0f;

				// Without alignment each axis scales independently to fill the viewport.
				if (rootPreserveAspectRatio.align == SVGFile.SVGAttribute_preserveAspectRatio.viewBoxAlignment.none)
				{
					if (vbw > 0.0f)
					{
						scaleX = w / vbw;
					}
					if (vbh > 0.0f)
					{
						scaleY = h / vbh;
					}
					transX = -vbx * scaleX;
					transY = -vby * scaleY;
				}
				else
				{
					// meet picks the smaller scale so the whole viewBox fits; slice picks the
					// larger so it fills the viewport and the other axis overflows. E.g. viewBox 0
					// 0 100 50 into 200 by 200 with xMidYMid meet: aspect 2 > 1, so both scales
					// are 2, transX = -(0+50)*2+100 = 0 and transY = -(0+25)*2+100 = 50, centring
					// the 200 by 100 result vertically.
					float svgAspectRatio = vbw / vbh;
					float viewAspectRatio = 1.0f;
					if (h > 0.0f)
					{
						viewAspectRatio = w / h;
					}

					if (rootPreserveAspectRatio.meet == true)
					{
						if (svgAspectRatio > viewAspectRatio)
						{
							scaleX = w / vbw;
							scaleY = scaleX;
						}
						else
						{
							scaleY = h / vbh;
							scaleX = scaleY;
						}
					}
					else
					{
						if (svgAspectRatio > viewAspectRatio)
						{
							scaleY = h / vbh;
							scaleX = scaleY;
						}
						else
						{
							scaleX = w / vbw;
							scaleY = scaleX;
						}
					}

					switch (rootPreserveAspectRatio.align)
					{
						case SVGFile.SVGAttribute_preserveAspectRatio.viewBoxAlignment.xMinYMin:
							transX = -vbx * scaleX;
							transY = -vby * scaleY;
							break;
						case SVGFile.SVGAttribute_preserveAspectRatio.viewBoxAlignment.xMidYMin:
							transX = -(vbx + vbw * 0.5f) * scaleX + w * 0.5f;
							transY = -vby * scaleY;
							break;
						case SVGFile.SVGAttribute_preserveAspectRatio.viewBoxAlignment.xMaxYMin:
							transX = -vbx * scaleX + (w - vbw * scaleX);
							transY = -vby * scaleY;
							break;
						case SVGFile.SVGAttribute_preserveAspectRatio.viewBoxAlignment.xMinYMid:
							transX = -vbx * scaleX;
							transY = -(vby + vbh * 0.5f) * scaleY + h * 0.5f;
							break;
						case SVGFile.SVGAttribute_preserveAspectRatio.viewBoxAlignment.xMidYMid:
							transX = -(vbx + vbw * 0.5f) * scaleX + w * 0.5f;
							transY = -(vby + vbh * 0.5f) * scaleY + h * 0.5f;
							break;
						case SVGFile.SVGAttribute_preserveAspectRatio.viewBoxAlignment.xMaxYMid:
							transX = -vbx * scaleX + (w - vbw * scaleX);
							transY = -(vby + vbh * 0.5f) * scaleY + h * 0.5f;
							break;
						case SVGFile.SVGAttribute_preserveAspectRatio.viewBoxAlignment.xMinYMax:
							transX = -vbx * scaleX;
							transY = -vby * scaleY + (h - vbh * scaleY);
							break;
						case SVGFile.SVGAttribute_preserveAspectRatio.viewBoxAlignment.xMidYMax:
							transX = -(vbx + vbw * 0.5f) * scaleX + w * 0.5f;
							transY = -vby * scaleY + (h - vbh * scaleY);
							break;
						case SVGFile.SVGAttribute_preserveAspectRatio.viewBoxAlignment.xMaxYMax:
							transX = -vbx * scaleX + (w - vbw * scaleX);
							transY = -vby * scaleY + (h - vbh * scaleY);
							break;
					}
				}

				viewXform.M11 = scaleX;
				viewXform.M22 = scaleY;
				viewXform.M41 = transX;
				viewXform.M42 = transY;
			}
			else
			{
				// Without a viewBox the viewport defaults to 300 by 150, and those defaults are
				// also the base passed to GetAsPixels for relative sizes. If only one dimension is
				// given, the other copies it.
				if (rootWidth != null)
				{
					shape.maxX = rootWidth.width.GetAsPixels(300.0f);
				}
				else
				{
					shape.maxX = 300.0f;
				}

				if (rootHeight != null)
				{
					shape.maxY = rootHeight.height.GetAsPixels(150.0f);
				}
				else
				{
					shape.maxY = 150.0f;
				}

				if ((rootWidth == null) && (rootHeight != null))
				{
					shape.maxX = shape.maxY;
				}
				else if ((rootWidth != null) && (rootHeight == null))
				{
					shape.maxY = shape.maxX;
				}
				
				viewWidth = shape.maxX;
				viewHeight = shape.maxY;				
			}

			GMStyleGroup baseStyleGroup = new GMStyleGroup();
			baseStyleGroup.fillStyles = new List<FillStyleData>();
			baseStyleGroup.lineStyleData = new List<LineStyleData>();
			baseStyleGroup.shapes = new List<GMSubShape>();

			shape.styleGroups = new List<GMStyleGroup>();
			shape.styleGroups.Add(baseStyleGroup);

			// The base context at the bottom of the stack carries the default fill #000000ff and
			// the view transform and viewport computed above.
			SVGFile.SVGContext currentContext = new SVGFile.SVGContext();
			SVGFile.SVGAttribute_fill fillAtt = new SVGFile.SVGAttribute_fill("#000000ff");
			currentContext.attribs.Add(fillAtt);

			currentContext.viewTransform = viewXform;
			currentContext.viewX = viewX;
			currentContext.viewY = viewY;
			currentContext.viewWidth = viewWidth;
			currentContext.viewHeight = viewHeight;

			Stack<SVGFile.SVGContext> contextStack = new Stack<SVGFile.SVGContext>();
			contextStack.Push(currentContext);

			// Clip path contexts are cached in a first walk before the geometry is added in a
			// second one.
			CacheElementContexts(contextStack, root);

			AddSVGElementToStyleGroup(baseStyleGroup, contextStack, root, _precision, _svg.SVGElementsWithID);

			if (_token.IsCancellationRequested == true)
			{
				return false;
			}

			for (int i = 0; i < shape.styleGroups.Count; i++)
			{
				GMStyleGroup sg = shape.styleGroups[i];
				if (sg != null)
				{
					for (int j = 0; j < sg.shapes.Count; j++)
					{
						GMSubShape ss = sg.shapes[j];
						if (ss != null)
						{
							// Triangulated subshapes always count as closed; outlines count as
							// closed only when their first and last points are exactly equal.
							ss.closed = false;
							if (ss.points != null && ss.points.Count > 0)
							{
								if (ss.preTriangulated == true)
								{
									ss.closed = true;
								}
								else
								{
									Point pt0 = ss.points[0];
									Point pt1 = ss.points[ss.points.Count - 1];
									if (pt0 != null && pt1 != null && pt0.x == pt1.x && pt0.y == pt1.y)
									{
										ss.closed = true;
									}
								}
							}
						}
					}
				}
			}
			

			if (_baseProcessingOnly == false)
			{
				// Hidden-geometry clipping triangulates whatever it does not replace, so the
				// separate Triangulate step only runs when clipping is off.
				if (_clipHiddenGeometry == false)
				{
					Triangulate(TriangulatorFactory.Create());
					if (_token.IsCancellationRequested == true)
					{
						return false;
					}
				}

				if (_clipHiddenGeometry == true)
				{
					ClipHiddenGeometry();
					if (_token.IsCancellationRequested == true)
					{
						return false;
					}
				}

				List<List<List<List<int>>>> lineLists;
				GenerateLineLists(out lineLists);
				if (_token.IsCancellationRequested == true)
				{
					return false;
				}

				GenerateAAinfo(lineLists);
				if (_token.IsCancellationRequested == true)
				{
					return false;
				}
					
				MergeSimilarSubShapes();
			}

			return true;
		}

		/// <summary>
		/// Shifts the bounds, every fill and line point and each subshape's quad tree by the
		/// offset. Anti-aliasing vectors are directions, so they are left as they are.
		/// </summary>
		public void TranslateGeometry(float _offsetX, float _offsetY)
		{
			GMShape shape = ((GMShape)Resource);
			shape.minX += _offsetX;
			shape.minY += _offsetY;
			shape.maxX += _offsetX;
			shape.maxY += _offsetY;
			Parallel.For(0, shape.styleGroups.Count, (int i) => {
				GMStyleGroup sg = shape.styleGroups[i];
				Parallel.For(0, sg.shapes.Count, (int j) => {
					GMSubShape ss = sg.shapes[j];
					for (int k = 0; k < ss.points.Count; k++)
					{
						Point currPoint = ss.points[k];
						currPoint = new Point(currPoint.x + _offsetX, currPoint.y + _offsetY);
						ss.points[k] = currPoint;
					}
					for (int k = 0; k < ss.linePoints.Count; k++)
					{
						Point currPoint = ss.linePoints[k];
						currPoint = new Point(currPoint.x + _offsetX, currPoint.y + _offsetY);
						ss.linePoints[k] = currPoint;
					}
					ss.TranslateQuadTree(_offsetX, _offsetY);
				});
			});
		}

		/// <summary>
		/// Copies bounds, flags and style groups from _srcShape, optionally crops to a rectangle,
		/// then runs the same triangulate-or-clip, line list, AA and merge steps as
		/// BuildShapeFromSVGFile. Cancellation returns false with the shape part-processed. Because
		/// the triangulated flag is copied, Triangulate does nothing when the source was already
		/// triangulated.
		/// </summary>
		public bool BuildShapeFromOtherShape(GMShape _srcShape, System.Threading.CancellationToken _token, bool _useSubRegion, float _minX, float _minY, float _maxX, float _maxY)
		{
			if (_token.IsCancellationRequested == true)
			{
				return false;
			}

			GMShape shape = ((GMShape)Resource);
			InitialiseShape(shape, _srcShape.precision);

			shape.hiddenGeometryClipped = _srcShape.hiddenGeometryClipped;
			shape.triangulated = _srcShape.triangulated;
			shape.baked = _srcShape.baked;
			
			shape.minX = _srcShape.minX;
			shape.minY = _srcShape.minY;
			shape.maxX = _srcShape.maxX;
			shape.maxY = _srcShape.maxY;
							
			for (int i = 0; i < _srcShape.styleGroups.Count; i++)
			{
				GMStyleGroup newSG = new GMStyleGroup(_srcShape.styleGroups[i]);
				shape.styleGroups.Add(newSG);
			}

			if (_useSubRegion == true)
			{
				// Cropping runs first, so the later hidden-geometry pass and line lists work on
				// the cropped geometry.
				ClipShape(false, true, _minX, _minY, _maxX, _maxY);
			}

			if (shape.hiddenGeometryClipped == false)
			{
				Triangulate(TriangulatorFactory.Create());
				if (_token.IsCancellationRequested == true)
				{
					return false;
				}
			}

			if (shape.hiddenGeometryClipped == true)
			{
				ClipHiddenGeometry();
				if (_token.IsCancellationRequested == true)
				{
					return false;
				}
			}

			List<List<List<List<int>>>> lineLists;
			GenerateLineLists(out lineLists);
			if (_token.IsCancellationRequested == true)
			{
				return false;
			}

			GenerateAAinfo(lineLists);
			if (_token.IsCancellationRequested == true)
			{
				return false;
			}
				
			MergeSimilarSubShapes();

			// The bounds are set to the region and then shifted so its minimum corner becomes the
			// origin; e.g. region (50,20)-(150,120) ends as bounds (0,0)-(100,100) with every
			// point moved by (-50,-20).
			if (_useSubRegion == true)
			{
				shape.minX = _minX;
				shape.minY = _minY;
				shape.maxX = _maxX;
				shape.maxY = _maxY;
				if (_minX != 0.0f || _minY != 0.0f)
				{
					TranslateGeometry(-_minX, -_minY);
				}
			}

			return true;
		}

		public bool ParseSVG(string _filename)
		{
			// Reads the whole file into memory; file errors surface as exceptions from
			// File.ReadAllBytes.
			byte[] fileData = System.IO.File.ReadAllBytes(_filename);
			return ParseSVG(fileData);
		}

		public bool ParseSVG(byte[] _buffer)
		{
			if (_buffer == null)
			{
				return false;
			}
			bool loadOk = false;

			var settings = new XmlReaderSettings();
			settings.IgnoreComments = true;
			// DTDs are ignored and the document has no resolver, so no external entities or
			// resources are loaded while parsing.
			settings.DtdProcessing = DtdProcessing.Ignore;

			using (var stream = new MemoryStream(_buffer))
			using (var reader = XmlReader.Create(stream, settings))
			{								
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				// Malformed XML makes Load throw before m_SVGFile is assigned, so an earlier
				// parsed file stays in place in that case.
				doc.Load(reader);
				m_SVGFile = new SVGFile();
				loadOk = m_SVGFile.ParseFromXML(doc.FirstChild);
				if (!loadOk)
				{
					// A failed parse clears the stored file, so HasSVGFile reports false and
					// CreateFromSVG refuses to build.
					m_SVGFile = null;
				}
			}
			return loadOk;
		}

		public bool CreateFromSVG(float _precision, bool _clipHiddenGeometry, System.Threading.CancellationToken _token, bool _baseProcessingOnly=false)
		{
			if (m_SVGFile == null)
			{
				return false;
			}
			return BuildShapeFromSVGFile(m_SVGFile, _token, _precision, _clipHiddenGeometry, _baseProcessingOnly);
		}

		public bool HasSVGFile()
		{
			return m_SVGFile != null;
		}

		/// <summary>
		/// Computes the box around all fill points of all subshapes; line points are not included.
		/// The outputs stay zero when there are no points, and the method always returns true.
		/// </summary>
		public bool GetVertexBounds(out float _minx, out float _miny, out float _maxx, out float _maxy)
		{
			GMShape shape = ((GMShape)Resource);
			bool firstPoint = true;
			_minx = _miny = _maxx = _maxy = 0.0f;
			for (int i = 0; i < shape.styleGroups.Count; i++)
			{
				GMStyleGroup sg = shape.styleGroups[i];
				if (sg != null)
				{
					for (int j = 0; j < sg.shapes.Count; j++)
					{
						GMSubShape ss = sg.shapes[j];
						if (ss != null)
						{
							if (ss.points != null && ss.points.Count > 0)
							{
								if (firstPoint == true)
								{
									_minx = _maxx = ss.points[0].x;
									_miny = _maxy = ss.points[0].y;
									firstPoint = false;
								}
								for (int k = 0; k < ss.points.Count; k++)
								{
									Point thisPoint = ss.points[k];									
									if (_minx > thisPoint.x)
									{
										_minx = thisPoint.x;
									}
									if (_maxx < thisPoint.x)
									{
										_maxx = thisPoint.x;
									}
									if (_miny > thisPoint.y)
									{
										_miny = thisPoint.y;
									}
									if (_maxy < thisPoint.y)
									{
										_maxy = thisPoint.y;
									}
								}
							}
						}
					}
				}
			}
			return true;
		}
	}
}
