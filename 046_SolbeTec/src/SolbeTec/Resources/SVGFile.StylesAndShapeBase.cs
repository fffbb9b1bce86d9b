/*
 * Defines the fill and stroke style records for SVG content, and a shape base class that turns an
 * element's geometry into sub-shapes in a GMStyleGroup. AddToStyleGroup asks a concrete shape,
 * such as the circle, for flattened sub-paths through GenerateSubPaths. It then records their
 * untransformed bounds, builds strokes, applies the element and view transforms, resolves overlaps
 * by fill rule and clips against every enclosing clip-path. Only after that does it register fill
 * and stroke styles and hand each path list to AddSubPathsToStyleGroup. Solid fills become one
 * outline shape per closed sub-path, while gradient fills become one pre-triangulated mesh with a
 * colour sampled at every vertex. Clip paths come from SVGElement_clipPath, which caches its
 * resolved result per precision and transform.
 */
#pragma warning disable 0168, 0219, 1591, 1574, 0169, 0649, 8981, 8625, 8600, 8602
using System;

using SolbeTec.Core;
using SolbeTec.Core.Utils;
using SolbeTec.Resources;

using System.Collections;
using System.Collections.Generic;

using System.Runtime.CompilerServices;



namespace SolbeTec.Resources;

public partial class SVGFile
{
	public partial class SVGFillStyle_rgba : SVGFillStyle
	{
		/// <summary>
		/// Copies the packed colour from the source; a null source leaves every bit of rgba set.
		/// </summary>
		public SVGFillStyle_rgba(SVGFillStyle_rgba _other)
			: base(_other)
		{
			if (_other != null)
			{
				rgba = _other.rgba;
			}
			else
			{
				rgba = uint.MaxValue;
			}
		}
	}


	public class SVGFillStyle_gradient : SVGFillStyle
	{
		/// <summary>
		/// One colour stop: a position along the gradient and a packed colour whose low byte
		/// AddStop uses as the alpha channel.
		/// </summary>
		public class GradientStop
		{
			public float offset;

			public uint rgba;

			public GradientStop()
			{
				offset = 0f;
				// Only the low byte is set, so the colour channels are zero and the alpha byte is
				// full.
				rgba = 255u;
			}

			/// <summary>
			/// Used by the gradient copy constructor to rebuild each stop, so the copied list holds
			/// no stop objects shared with the source.
			/// </summary>
			public GradientStop(GradientStop _other)
			{
				offset = _other.offset;
				rgba = _other.rgba;
			}
		}

		public SVGAttribute_gradientUnits.GradientUnits gradientUnits;

		public Matrix4 gradientTransform;

		public SVGAttribute_spreadMethod.SpreadMethod spreadMethod;

		public List<GradientStop> gradientStops;

		public SVGFillStyle_gradient()
		{
			gradientUnits = SVGAttribute_gradientUnits.GradientUnits.objectBoundingBox;
			gradientTransform = Matrix4.Identity;
			spreadMethod = SVGAttribute_spreadMethod.SpreadMethod.pad;
			gradientStops = new List<GradientStop>();
		}

		/// <summary>
		/// Each stop is recreated, so adding or editing stops on the copy leaves the source's list
		/// untouched.
		/// </summary>
		public SVGFillStyle_gradient(SVGFillStyle_gradient _other)
			: base(_other)
		{
			if (_other != null)
			{
				gradientUnits = _other.gradientUnits;
				gradientTransform = new Matrix4(_other.gradientTransform);
				spreadMethod = _other.spreadMethod;
				gradientStops = new List<GradientStop>();
				for (int i = 0; i < _other.gradientStops.Count; i++)
				{
					gradientStops.Add(new GradientStop(_other.gradientStops[i]));
				}
			}
			else
			{
				gradientUnits = SVGAttribute_gradientUnits.GradientUnits.userSpaceOnUse;
				gradientTransform = Matrix4.Identity;
				spreadMethod = SVGAttribute_spreadMethod.SpreadMethod.pad;
				gradientStops = new List<GradientStop>();
			}
		}

		/// <summary>
		/// Keeps gradientStops sorted by ascending offset with at most one stop per offset, as long
		/// as stops are only added here. The scan stops at the first stop whose offset is at least
		/// the new one. On an empty list, or when every offset is smaller, insertionIndex ends at
		/// Count and the stop is appended.
		/// </summary>
		public void AddStop(float _offset, uint _rgba, float _opacity)
		{
			int insertionIndex;
			for (insertionIndex = 0; insertionIndex < gradientStops.Count; insertionIndex++)
			{
				if (gradientStops[insertionIndex].offset >= _offset)
				{
					// An existing stop at the same offset is removed, so the new stop takes its
					// place rather than sitting beside it.
					if (gradientStops[insertionIndex].offset == _offset)
					{
						gradientStops.RemoveAt(insertionIndex);
					}
					break;
				}
			}
			GradientStop gradientStop = new GradientStop();
			gradientStop.offset = _offset;
			// The opacity replaces the low byte: for _rgba 0xFF000080 and opacity 0.5, 0.5 * 255 =
			// 127.5 truncates to 0x7F, giving 0xFF00007F.
			gradientStop.rgba = ((_rgba & 0xFFFFFF00u) | ((uint)(_opacity * 255f) & 0xFFu));
			gradientStops.Insert(insertionIndex, gradientStop);
		}
	}


	public class SVGFillStyle_linearGradient : SVGFillStyle_gradient
	{
		public SVGLength x1;

		public SVGLength y1;

		public SVGLength x2;

		public SVGLength y2;

		/// <summary>
		/// Defaults describe a horizontal gradient running from the left edge (0%, 0%) to the right
		/// edge (100%, 0%).
		/// </summary>
		public SVGFillStyle_linearGradient()
		{
			x1 = new SVGLength("0%");
			y1 = new SVGLength("0%");
			x2 = new SVGLength("100%");
			y2 = new SVGLength("0%");
		}

		public SVGFillStyle_linearGradient(SVGFillStyle_linearGradient _other)
			: base(_other)
		{
			if (_other != null)
			{
				x1 = new SVGLength(_other.x1);
				y1 = new SVGLength(_other.y1);
				x2 = new SVGLength(_other.x2);
				y2 = new SVGLength(_other.y2);
			}
			else
			{
				x1 = new SVGLength("0%");
				y1 = new SVGLength("0%");
				x2 = new SVGLength("100%");
				y2 = new SVGLength("0%");
			}
		}
	}


	public class SVGFillStyle_radialGradient : SVGFillStyle_gradient
	{
		public SVGLength cx;

		public SVGLength cy;

		public SVGLength r;

		public SVGLength fx;

		public SVGLength fy;

		public SVGLength fr;

		/// <summary>
		/// The focus starts at the centre's values with a zero focal radius, so by default the
		/// gradient spreads evenly out from the middle.
		/// </summary>
		public SVGFillStyle_radialGradient()
		{
			cx = new SVGLength("50%");
			cy = new SVGLength("50%");
			r = new SVGLength("50%");
			fx = new SVGLength(cx);
			fy = new SVGLength(cy);
			fr = new SVGLength("0%");
		}

		public SVGFillStyle_radialGradient(SVGFillStyle_radialGradient _other)
			: base(_other)
		{
			if (_other != null)
			{
				cx = new SVGLength(_other.cx);
				cy = new SVGLength(_other.cy);
				r = new SVGLength(_other.r);
				fx = new SVGLength(_other.fx);
				fy = new SVGLength(_other.fy);
				fr = new SVGLength(_other.fr);
			}
			else
			{
				cx = new SVGLength("50%");
				cy = new SVGLength("50%");
				r = new SVGLength("50%");
				fx = new SVGLength(cx);
				fy = new SVGLength(cy);
				fr = new SVGLength("0%");
			}
		}
	}


	public class SVGStrokeStyle
	{
		/// <summary>
		/// Starts at 1 in the parameterless constructor; the copy constructor takes the source's
		/// value.
		/// </summary>
		public float opacity;

		public SVGStrokeStyle()
		{
			opacity = 1f;
		}

		public SVGStrokeStyle(SVGStrokeStyle _other)
		{
			opacity = _other.opacity;
		}
	}

	public class SVGStrokeStyle_none : SVGStrokeStyle
	{
		public SVGStrokeStyle_none()
		{
		}

		public SVGStrokeStyle_none(SVGStrokeStyle_none _other)
			: base(_other)
		{
		}
	}

	public class SVGStrokeStyle_rgba : SVGStrokeStyle
	{
		public uint rgba;

		public SVGStrokeStyle_rgba()
		{
			rgba = uint.MaxValue;
		}

		public SVGStrokeStyle_rgba(SVGStrokeStyle_rgba _other)
			: base(_other)
		{
			if (_other != null)
			{
				rgba = _other.rgba;
			}
			else
			{
				rgba = uint.MaxValue;
			}
		}
	}





	public class SVGElement__visual_base__ : SVGElement
	{
		/// <summary>
		/// Adds nothing to the base update; it only passes the base result through.
		/// </summary>
		public override bool UpdateSVGContext(Stack<SVGContext> _contextStack)
		{
			if (!base.UpdateSVGContext(_contextStack))
			{
				return false;
			}
			return true;
		}
	}

	public abstract class SVGElement__shape_base__ : SVGElement__visual_base__
	{
		/// <summary>
		/// Returns the fill sub-paths, flattened to the given precision. Implementations may set
		/// _lineSubPaths to null, and AddToStyleGroup then strokes the fill paths.
		/// </summary>
		public abstract List<SubPath> GenerateSubPaths(float _scaledPrecision, out List<SubPath> _lineSubPaths);

		/// <summary>
		/// Writes one fill style's geometry into the group. Gradient fills are rebuilt through the
		/// gradient sub-path generators and merged into a single triangulated mesh with per-vertex
		/// colours. Any other fill becomes one plain sub-shape per closed sub-path. The
		/// untransformed bounds are used only for objectBoundingBox gradients.
		/// </summary>
		private void AddSubPathsToStyleGroup(GMStyleGroup _styleGroup, List<SubPath> _subPaths, int _fillStyleIndex, Matrix4 _pathViewTransform, SVGContext _ctx, float untrans_minX, float untrans_minY, float untrans_maxX, float untrans_maxY, float _precision)
		{
			// Solid fills keep this identity matrix; only the gradient branch replaces it.
			Matrix4 fillMatrix = Matrix4.Identity;
			FillStyleData fillStyleData = _styleGroup.fillStyles[_fillStyleIndex];
			if (fillStyleData is GradientFillStyleData)
			{
				GradientFillStyleData gradientFillStyleData = fillStyleData as GradientFillStyleData;
				// The paths passed in are already in view space, so this inverse brings their
				// points back to the element's own coordinates.
				Matrix4 inverseViewTransform = Matrix4.Invert(_pathViewTransform);
				if ((fillStyleData as GradientFillStyleData).GradientUnits == eGradientUnits.eGradientUnits_objectBoundingBox)
				{
					float scaleX = 1f;
					float scaleY = 1f;
					// A zero-width or zero-height box, or the inverted bounds left when there were
					// no paths, keeps a scale of 1 instead of dividing by zero.
					if (untrans_maxX - untrans_minX > 0f)
					{
						scaleX = 1f / (untrans_maxX - untrans_minX);
					}
					if (untrans_maxY - untrans_minY > 0f)
					{
						scaleY = 1f / (untrans_maxY - untrans_minY);
					}
					Matrix4 boundsMatrix = Matrix4.Identity;
					boundsMatrix.Row0.X = scaleX;
					boundsMatrix.Row1.Y = scaleY;
					// Row3 holds the translation. For x bounds 10..30, scaleX is 0.05 and the
					// offset is -0.5, so x = 20 maps to 20 * 0.05 - 0.5 = 0.5, the middle of the
					// unit box.
					boundsMatrix.Row3.X = (0f - untrans_minX) * scaleX;
					boundsMatrix.Row3.Y = (0f - untrans_minY) * scaleY;
					// The combined matrix takes view-space points back to local space and then
					// into the 0..1 bounding box in which objectBoundingBox gradients are defined.
					fillMatrix = Matrix4.Mult(inverseViewTransform, boundsMatrix);
				}
				else
				{
					fillMatrix = inverseViewTransform;
				}
				List<SubPath> gradientSubPaths = new List<SubPath>();
				float centerX = 0f;
				float centerY = 0f;
				float radius = 0f;
				float focusX = 0f;
				float focusY = 0f;
				float focusRadius = 0f;
				bool invert = false;
				Matrix4 gradientMatrix = ConstructMatrix4FromMatrix3d((fillStyleData as GradientFillStyleData).GradientMatrix);
				Matrix4 gradientUvOut = Matrix4.Identity;
				if (fillStyleData is LinearGradientFillStyleData)
				{
					LinearGradientFillStyleData linearGradientFillStyleData = fillStyleData as LinearGradientFillStyleData;
					float startX = linearGradientFillStyleData.x1;
					float startY = linearGradientFillStyleData.y1;
					float endX = linearGradientFillStyleData.x2;
					float endY = linearGradientFillStyleData.y2;
					// Percentage coordinates are scaled by SVG_default_fuse_epsilon before use.
					if (linearGradientFillStyleData.x1_ispercent)
					{
						startX *= SVG_default_fuse_epsilon;
					}
					if (linearGradientFillStyleData.y1_ispercent)
					{
						startY *= SVG_default_fuse_epsilon;
					}
					if (linearGradientFillStyleData.x2_ispercent)
					{
						endX *= SVG_default_fuse_epsilon;
					}
					if (linearGradientFillStyleData.y2_ispercent)
					{
						endY *= SVG_default_fuse_epsilon;
					}
					// In userSpaceOnUse mode, percentage values are resolved against the context's
					// view rectangle: with viewX 0, viewWidth 200 and a value of 0.5, the result
					// is 0 + 200 * 0.5 = 100. In objectBoundingBox mode they stay relative to the
					// unit box.
					if ((fillStyleData as GradientFillStyleData).GradientUnits == eGradientUnits.eGradientUnits_userSpaceOnUse)
					{
						float viewX = _ctx.viewX;
						float viewY = _ctx.viewY;
						float viewWidth = _ctx.viewWidth;
						float viewHeight = _ctx.viewHeight;
						if (linearGradientFillStyleData.x1_ispercent)
						{
							startX = viewX + viewWidth * startX;
						}
						if (linearGradientFillStyleData.y1_ispercent)
						{
							startY = viewY + viewHeight * startY;
						}
						if (linearGradientFillStyleData.x2_ispercent)
						{
							endX = viewX + viewWidth * endX;
						}
						if (linearGradientFillStyleData.y2_ispercent)
						{
							endY = viewY + viewHeight * endY;
						}
					}
					// The scale, rotation and translation built below map the unit axis from (0,0)
					// to (1,0) onto the segment from start to end.
					Matrix4 translation = Matrix4.CreateTranslation(startX, startY, 0f);
					Vector2 direction = new Vector2(endX - startX, endY - startY);
					float lengthSquared = direction.LengthSquared;
					float length = 0f;
					float invLength = 0f;
					// When both end points are equal the gradient has no direction, and the shape
					// is filled solid in the colour of its last stop instead.
					if (lengthSquared > 0f)
					{
						length = (float)Math.Sqrt(lengthSquared);
						invLength = 1f / length;
					}
					else
					{
						// Once the slot holds solid data, the recursive call takes the
						// non-gradient branch with the same paths.
						_styleGroup.fillStyles[_fillStyleIndex] = new SolidFillStyleData { rgba = gradientFillStyleData.GradientStops[gradientFillStyleData.GradientStops.Count - 1].rgba };
						AddSubPathsToStyleGroup(_styleGroup, _subPaths, _fillStyleIndex, _pathViewTransform, _ctx, untrans_minX, untrans_minY, untrans_maxX, untrans_maxY, _precision);
						return;
					}
					Vector2 unitDirection = new Vector2(direction.X * invLength, direction.Y * invLength);
					Matrix4 rotation = Matrix4.Identity;
					rotation.Row0.X = unitDirection.X;
					rotation.Row0.Y = unitDirection.Y;
					rotation.Row1.X = unitDirection.Y;
					rotation.Row1.Y = 0f - unitDirection.X;
					// Traced example: start (10,0) and end (10,40) give length 40 and unit
					// direction (0,1). The point (1,0) scales to (40,0), rotates through Row0
					// (0,1) to (0,40), then translates to (10,40), which is the end point.
					gradientMatrix = Matrix4.Mult(Matrix4.Mult(Matrix4.Mult(Matrix4.CreateScale(length, length, 1f), rotation), translation), gradientMatrix);
					Matrix4 inverseGradientMatrix = Matrix4.Invert(gradientMatrix);
					// gradientUvOut takes view-space points into the gradient's unit space; the
					// colour sampler uses it on every vertex of the mesh.
					gradientUvOut = Matrix4.Mult(fillMatrix, inverseGradientMatrix);
					gradientSubPaths = GenerateLinearGradientSubpaths(fillStyleData, fillMatrix, gradientMatrix, _subPaths);
				}
				else if (fillStyleData is RadialGradientFillStyleData)
				{
					RadialGradientFillStyleData radialGradientFillStyleData = fillStyleData as RadialGradientFillStyleData;
					centerX = radialGradientFillStyleData.cx;
					centerY = radialGradientFillStyleData.cy;
					radius = radialGradientFillStyleData.r;
					focusX = radialGradientFillStyleData.fx;
					focusY = radialGradientFillStyleData.fy;
					focusRadius = radialGradientFillStyleData.fr;
					if (radialGradientFillStyleData.cx_ispercent)
					{
						centerX *= SVG_default_fuse_epsilon;
					}
					if (radialGradientFillStyleData.cy_ispercent)
					{
						centerY *= SVG_default_fuse_epsilon;
					}
					if (radialGradientFillStyleData.r_ispercent)
					{
						radius *= SVG_default_fuse_epsilon;
					}
					if (radialGradientFillStyleData.fx_ispercent)
					{
						focusX *= SVG_default_fuse_epsilon;
					}
					if (radialGradientFillStyleData.fy_ispercent)
					{
						focusY *= SVG_default_fuse_epsilon;
					}
					if (radialGradientFillStyleData.fr_ispercent)
					{
						focusRadius *= SVG_default_fuse_epsilon;
					}
					if ((fillStyleData as GradientFillStyleData).GradientUnits == eGradientUnits.eGradientUnits_userSpaceOnUse)
					{
						float viewX = _ctx.viewX;
						float viewY = _ctx.viewY;
						float viewWidth = _ctx.viewWidth;
						float viewHeight = _ctx.viewHeight;
						if (radialGradientFillStyleData.cx_ispercent)
						{
							centerX = viewX + viewWidth * centerX;
						}
						if (radialGradientFillStyleData.cy_ispercent)
						{
							centerY = viewY + viewHeight * centerY;
						}
						if (radialGradientFillStyleData.r_ispercent)
						{
							// A percentage radius in user space uses the mean of view width and
							// height: for 200 by 100 and a value of 0.5, the radius is 150 * 0.5 =
							// 75.
							radius = (viewWidth + viewHeight) * 0.5f * radius;
						}
						if (radialGradientFillStyleData.fx_ispercent)
						{
							focusX = viewX + viewWidth * focusX;
						}
						if (radialGradientFillStyleData.fy_ispercent)
						{
							focusY = viewY + viewHeight * focusY;
						}
						if (radialGradientFillStyleData.fr_ispercent)
						{
							focusRadius = (viewWidth + viewHeight) * 0.5f * focusRadius;
						}
					}
					// When the focal circle is larger than the outer circle, the two circles swap
					// roles and invert is set. Both the sub-path generator and the sampler receive
					// invert, so they agree on the orientation. For example, fr 0.6 against r 0.5
					// swaps them.
					if (focusRadius > radius)
					{
						float tempX = centerX;
						centerX = focusX;
						focusX = tempX;
						float tempY = centerY;
						centerY = focusY;
						focusY = tempY;
						float tempRadius = radius;
						radius = focusRadius;
						focusRadius = tempRadius;
						invert = true;
					}
					gradientSubPaths = GenerateRadialGradientSubpaths(fillStyleData, fillMatrix, gradientMatrix, centerX, centerY, radius, focusX, focusY, focusRadius, invert, _subPaths, _precision);
					Matrix4 inverseGradientMatrix = Matrix4.Invert(gradientMatrix);
					gradientUvOut = Matrix4.Mult(fillMatrix, inverseGradientMatrix);
				}
				// Every closed gradient sub-path is triangulated and appended to one shared point
				// list, so all pieces form a single sub-shape.
				Triangulator triangulator = new Triangulator();
				GMSubShape subShape = new GMSubShape();
				// Only fillStyle1 carries the style index; the fillStyle0 and lineStyle slots get
				// -1.
				subShape.fillStyle0 = -1;
				subShape.fillStyle1 = _fillStyleIndex;
				subShape.lineStyle = -1;
				subShape.points = new List<Point>();
				subShape.pointColours = new List<uint>();
				subShape.tris = new List<int>();
				subShape.fillMatrix = fillMatrix.AsList;
				// tris is filled below from the triangulator, so the shape is marked as already
				// triangulated.
				subShape.preTriangulated = true;
				int subPathCount = gradientSubPaths.Count;
				for (int i = 0; i < subPathCount; i++)
				{
					SubPath subPath = gradientSubPaths[i];
					if (!subPath.closed)
					{
						continue;
					}
					List<Point> polygon = new List<Point>();
					List<int> tris;
					// Clockwise sub-paths are read in reverse, so every polygon passed to the
					// triangulator has the same winding.
					if (subPath.clockwise)
					{
						for (int p = subPath.points.Count - 1; p >= 0; p--)
						{
							polygon.Add(new Point(subPath.points[p].X, subPath.points[p].Y));
						}
						triangulator.Process(polygon, preserveInput: false, out tris);
					}
					else
					{
						for (int j = 0; j < subPath.points.Count; j++)
						{
							polygon.Add(new Point(subPath.points[j].X, subPath.points[j].Y));
						}
						triangulator.Process(polygon, preserveInput: false, out tris);
					}
					// Triangle indices are local to each polygon and are offset by the points
					// already stored. If the first polygon has 5 points, index 0 of the second
					// becomes 5.
					int baseIndex = subShape.points.Count;
					for (int k = 0; k < polygon.Count; k++)
					{
						subShape.points.Add(polygon[k]);
					}
					for (int l = 0; l < tris.Count; l++)
					{
						subShape.tris.Add(tris[l] + baseIndex);
					}
				}
				// Duplicate removal and bounds run before sampling, so the samplers fill
				// pointColours against the final point list.
				RemoveDuplicatePoints(subShape);
				subShape.CalculateBounds();
				if (fillStyleData is LinearGradientFillStyleData)
				{
					SampleLinearGradientPoints(subShape.points, subShape.pointColours, gradientUvOut, gradientFillStyleData);
				}
				else if (fillStyleData is RadialGradientFillStyleData)
				{
					SampleRadialGradientPoints(subShape.points, subShape.pointColours, gradientUvOut, gradientFillStyleData, centerX, centerY, radius, focusX, focusY, focusRadius, invert);
				}
				_styleGroup.shapes.Add(subShape);
				return;
			}
			// Non-gradient path: each closed sub-path becomes its own sub-shape, and open ones are
			// skipped because they enclose no area.
			int count = _subPaths.Count;
			for (int m = 0; m < count; m++)
			{
				SubPath shapeSubPath = _subPaths[m];
				if (!shapeSubPath.closed)
				{
					continue;
				}
				GMSubShape shape = new GMSubShape();
				shape.fillStyle0 = -1;
				shape.fillStyle1 = _fillStyleIndex;
				shape.lineStyle = -1;
				shape.points = new List<Point>();
				shape.fillMatrix = fillMatrix.AsList;
				// Clockwise points are reversed, so the emitted outlines share one winding,
				// matching the gradient branch.
				if (shapeSubPath.clockwise)
				{
					for (int p = shapeSubPath.points.Count - 1; p >= 0; p--)
					{
						shape.points.Add(new Point(shapeSubPath.points[p].X, shapeSubPath.points[p].Y));
					}
				}
				else
				{
					for (int n = 0; n < shapeSubPath.points.Count; n++)
					{
						shape.points.Add(new Point(shapeSubPath.points[n].X, shapeSubPath.points[n].Y));
					}
				}
				// The hole point pairs are copied unchanged.
				for (int h = 0; h < shapeSubPath.holepointpairs.Count; h++)
				{
					shape.holepointpairs.Add(new Point(shapeSubPath.holepointpairs[h].X, shapeSubPath.holepointpairs[h].Y));
				}
				shape.CalculateBounds();
				_styleGroup.shapes.Add(shape);
			}
		}

		/// <summary>
		/// Returns false only when the base step fails. An element that produces nothing to draw,
		/// even after clipping, still returns true without touching the group. The order of steps
		/// matters: bounds are taken before any transform, strokes are built before or after
		/// transforming depending on vector-effect, and clipping runs before styles are registered.
		/// </summary>
		public override bool AddToStyleGroup(GMStyleGroup _styleGroup, Stack<SVGContext> _contextStack, float _precision, Dictionary<string, SVGElement> _SVGElementsWithID)
		{
			if (!base.AddToStyleGroup(_styleGroup, _contextStack, _precision, _SVGElementsWithID))
			{
				return false;
			}
			SVGContext context = _contextStack.Peek();
			if (!(context.attribs.Get("transform") is SVGAttribute_transform transformAttribute))
			{
				transformAttribute = new SVGAttribute_transform();
			}
			SVGAttribute_fill_rule fillRuleAttribute = context.attribs.Get("fill-rule") as SVGAttribute_fill_rule;
			SVGAttribute_vector_effect vectorEffectAttribute = context.attribs.Get("vector-effect") as SVGAttribute_vector_effect;
			// The element's own transform is combined with the context's view transform; the same
			// matrix transforms the paths and later maps gradients back.
			Matrix4 pathViewTransform = Matrix4.Mult(transformAttribute.transform, context.viewTransform);
			// The precision given to GenerateSubPaths is _precision times a scale that
			// CalculatePrecisionScale derives from the combined transform.
			float precisionScale = CalculatePrecisionScale(pathViewTransform);
			bool luaResolveFill = true;
			SVGAttribute_fill_rule.FillRule luaResolveFillRule = ((fillRuleAttribute == null) ? SVGAttribute_fill_rule.FillRule.nonzero : fillRuleAttribute.fillRule);
			List<SubPath> lineSubPaths;
			List<SubPath> fillSubPaths = GenerateSubPaths(_precision * precisionScale, out lineSubPaths);
			// Bounds start inverted and grow over both the fill and line lists. With no paths they
			// stay inverted, which the bounding-box gradient code treats as a scale of 1.
			float untrans_minX = float.MaxValue;
			float untrans_minY = float.MaxValue;
			float untrans_maxX = float.MinValue;
			float untrans_maxY = float.MinValue;
			if (fillSubPaths != null)
			{
				for (int i = 0; i < fillSubPaths.Count; i++)
				{
					if (untrans_minX > fillSubPaths[i].minX)
					{
						untrans_minX = fillSubPaths[i].minX;
					}
					if (untrans_minY > fillSubPaths[i].minY)
					{
						untrans_minY = fillSubPaths[i].minY;
					}
					if (untrans_maxX < fillSubPaths[i].maxX)
					{
						untrans_maxX = fillSubPaths[i].maxX;
					}
					if (untrans_maxY < fillSubPaths[i].maxY)
					{
						untrans_maxY = fillSubPaths[i].maxY;
					}
				}
			}
			if (lineSubPaths != null)
			{
				for (int j = 0; j < lineSubPaths.Count; j++)
				{
					if (untrans_minX > lineSubPaths[j].minX)
					{
						untrans_minX = lineSubPaths[j].minX;
					}
					if (untrans_minY > lineSubPaths[j].minY)
					{
						untrans_minY = lineSubPaths[j].minY;
					}
					if (untrans_maxX < lineSubPaths[j].maxX)
					{
						untrans_maxX = lineSubPaths[j].maxX;
					}
					if (untrans_maxY < lineSubPaths[j].maxY)
					{
						untrans_maxY = lineSubPaths[j].maxY;
					}
				}
			}
			// Shapes without separate outline paths are stroked along their fill paths, and the
			// two variables then refer to the same list.
			if (lineSubPaths == null)
			{
				lineSubPaths = fillSubPaths;
			}
			bool nonScalingStroke = false;
			if (vectorEffectAttribute != null && vectorEffectAttribute.vectorEffect == SVGAttribute_vector_effect.VectorEffect.non_scaling_stroke)
			{
				nonScalingStroke = true;
			}
			// With non-scaling-stroke, the fill and line paths are moved into view space before the strokes are
			// built, so stroke width is measured after the transform. Otherwise, both are built
			// untransformed and then transformed together. When the two lists are the same object,
			// the strokes come from already-transformed paths.
			if (nonScalingStroke)
			{
				TransformSubPaths(fillSubPaths, pathViewTransform);
				if (lineSubPaths != fillSubPaths)
				{
					TransformSubPaths(lineSubPaths, pathViewTransform);
				}
			}
			// Strokes are built from lineSubPaths using the context, so they come before the
			// non-scaling branch's transform and after the scaling branch's transform.
			List<SubPath> strokeSubPaths = GenerateLineSubPaths(lineSubPaths, context);
			if (!nonScalingStroke)
			{
				TransformSubPaths(fillSubPaths, pathViewTransform);
				TransformSubPaths(strokeSubPaths, pathViewTransform);
			}
			// Fills resolve with the element's fill-rule, defaulting to nonzero; stroke outlines
			// are always resolved as filled areas with nonzero.
			if (fillSubPaths != null)
			{
				ResolveSubPaths(fillSubPaths, luaResolveFill, luaResolveFillRule);
			}
			if (strokeSubPaths != null)
			{
				ResolveSubPaths(strokeSubPaths, _isFilled: true, SVGAttribute_fill_rule.FillRule.nonzero);
			}
			if ((fillSubPaths == null || fillSubPaths.Count <= 0) && (strokeSubPaths == null || strokeSubPaths.Count <= 0))
			{
				return true;
			}
			// Walks the stack from the top, since Stack.ToArray lists the most recent context
			// first. A context's clip-path is applied only where clip_attrib_depth differs from
			// the last one seen, so a run of contexts sharing one depth clips once. The walk ends
			// at the first context with depth 0.
			if (context.clip_attrib_depth > 0)
			{
				SVGContext[] contexts = _contextStack.ToArray();
				int lastDepth = 0;
				int index = 0;
				do
				{
					SVGContext stackContext = contexts[index];
					if (stackContext.clip_attrib_depth == lastDepth)
					{
						index++;
						continue;
					}
					if (stackContext.clip_attrib_depth == 0)
					{
						break;
					}
					if (stackContext.attribs.Get("clip-path") is SVGAttribute_clip_path { url: not null } clipPathAttribute)
					{
						if (_SVGElementsWithID.TryGetValue(clipPathAttribute.url, out SVGElement element) && element is SVGElement_clipPath clipPathElement)
						{
							// The clip uses the attribute's own transform combined with the
							// current context's view transform, so clip geometry lands in the same
							// view space as the paths.
							Matrix4 transform = Matrix4.Mult(clipPathAttribute.transform, context.viewTransform);
							List<SubPath> clipPaths = clipPathElement.GetClipPaths(transform, _precision, _SVGElementsWithID);
							if (clipPaths != null)
							{
								if (fillSubPaths != null)
								{
									ClipSubPaths(fillSubPaths, clipPaths, false, 0f, 0f, 0f, 0f, ClipperOp.Intersect, true, false);
								}
								if (strokeSubPaths != null)
								{
									ClipSubPaths(strokeSubPaths, clipPaths, false, 0f, 0f, 0f, 0f, ClipperOp.Intersect, true, false);
								}
							}
						}
					}
					lastDepth = stackContext.clip_attrib_depth;
					index++;
				}
				while (index < contexts.Length);
			}
			// Clipping can empty both lists, so this check is repeated before any style is
			// registered.
			if ((fillSubPaths == null || fillSubPaths.Count <= 0) && (strokeSubPaths == null || strokeSubPaths.Count <= 0))
			{
				return true;
			}
			// Styles are registered only once some geometry survives. A negative index skips that
			// part, so a shape may get only a fill or only a stroke.
			int fillStyleIndex = AddFillStyleToStyleGroup(_styleGroup, context, _SVGElementsWithID);
			int strokeStyleIndex = AddStrokeStyleToStyleGroup(_styleGroup, context, _SVGElementsWithID);
			if (fillStyleIndex >= 0 && fillSubPaths != null && fillSubPaths.Count > 0)
			{
				AddSubPathsToStyleGroup(_styleGroup, fillSubPaths, fillStyleIndex, pathViewTransform, context, untrans_minX, untrans_minY, untrans_maxX, untrans_maxY, _precision);
			}
			if (strokeStyleIndex >= 0 && strokeSubPaths != null && strokeSubPaths.Count > 0)
			{
				AddSubPathsToStyleGroup(_styleGroup, strokeSubPaths, strokeStyleIndex, pathViewTransform, context, untrans_minX, untrans_minY, untrans_maxX, untrans_maxY, _precision);
			}
			return true;
		}
	}


	public class SVGElement_circle : SVGElement__shape_base__
	{
		public override List<SubPath> GenerateSubPaths(float _scaledPrecision, out List<SubPath> _lineSubPaths)
		{
			// A missing cx, cy or r attribute is replaced by a newly constructed attribute for
			// this element.
			if (attribs.Get("cx") is not SVGAttribute_cx cxAttribute)
			{
				cxAttribute = new SVGAttribute_cx(this);
			}
			if (attribs.Get("cy") is not SVGAttribute_cy cyAttribute)
			{
				cyAttribute = new SVGAttribute_cy(this);
			}
			if (attribs.Get("r") is not SVGAttribute_r rAttribute)
			{
				rAttribute = new SVGAttribute_r(this);
			}
			float radius = rAttribute.r.GetAsPixels(0f);
			// Chosen so no chord strays further than the precision from the true arc: each segment
			// spans 2 * acos(1 - p / r). For r 10 and p 1, acos(0.9) is about 0.451, and 6.283 /
			// 0.902 is about 6.97, which rounds up to 7 segments. A radius no larger than the
			// precision gets the minimum of 3.
			int segmentCount = 3;
			if (radius > _scaledPrecision)
			{
				float ratio = _scaledPrecision / radius;
				float angle = (float)Math.Acos(1f - ratio);
				segmentCount = (int)Math.Ceiling(6.2831855f / (angle * 2f));
			}
			SubPath subPath = new SubPath();
			List<Vector2> points = subPath.points;
			float step = 6.2831855f / segmentCount;
			float centerX = cxAttribute.cx.GetAsPixels(0f);
			float centerY = cyAttribute.cy.GetAsPixels(0f);
			for (int i = 0; i < segmentCount; i++)
			{
				// The first point is (cx, cy - r), the top of the circle, and x grows with the
				// sine as the angle increases.
				float x = centerX + (float)Math.Sin((double)(i * step)) * radius;
				float y = centerY + (0f - (float)Math.Cos((double)(i * step))) * radius;
				points.Add(new Vector2(x, y));
			}
			// The first point is appended again, so the outline ends where it began.
			points.Add(new Vector2(points[0].X, points[0].Y));
			subPath.CalcProperties();
			List<SubPath> list = new List<SubPath>();
			list.Add(subPath);
			// No separate outline list, so AddToStyleGroup strokes the fill path.
			_lineSubPaths = null;
			return list;
		}
	}

	public partial class SVGElement_clipPath : SVGElement
	{
		/// <summary>
		/// The context stored for this clipPath. It is the base of the context built for its
		/// children, and its defs_depth, clip_depth and clip-rule drive their evaluation.
		/// </summary>
		public SVGContext svgContext;

		/// <summary>
		/// Returns the cached list when both the precision and the transform match the last call,
		/// so repeat callers share one list instance. Otherwise it rebuilds the list from every
		/// child under a fresh context and resolves the result with the clip-rule, which defaults
		/// to nonzero.
		/// </summary>
		public List<SubPath> GetClipPaths(Matrix4 _transform, float _precision, Dictionary<string, SVGElement> _SVGElementsWithID)
		{
			if (cachedPrecision == _precision && cachedTransform == _transform)
			{
				return cachedPaths;
			}
			cachedPaths = new List<SubPath>();
			cachedPrecision = _precision;
			// The cache keys are set before the children are evaluated, and cachedPaths is filled
			// in place below.
			cachedTransform = new Matrix4(_transform);
			Stack<SVGContext> contextStack = new Stack<SVGContext>();
			SVGContext context = new SVGContext(svgContext);
			SVGAttribute_transform transformAttribute = new SVGAttribute_transform();
			transformAttribute.transform = _transform;
			// The caller's transform goes first, and the clip context's own transform attribute,
			// if present, is combined into it.
			if (context.attribs.Get("transform") is SVGAttribute_transform _att)
			{
				transformAttribute.Combine(_att);
			}
			context.attribs.Add(transformAttribute);
			contextStack.Push(context);
			SVGAttribute_clip_rule clipRuleAttribute = svgContext.attribs.Get("clip-rule") as SVGAttribute_clip_rule;
			SVGAttribute_clip_rule.ClipRule clipRule = ((clipRuleAttribute == null) ? SVGAttribute_clip_rule.ClipRule.nonzero : clipRuleAttribute.clipRule);
			for (int i = 0; i < children.Count; i++)
			{
				SVGElement element = children[i];
				List<SubPath> elementClipPaths = GetElementClipPaths(contextStack, svgContext.defs_depth, svgContext.clip_depth, element, _precision, _SVGElementsWithID);
				for (int j = 0; j < elementClipPaths.Count; j++)
				{
					cachedPaths.Add(elementClipPaths[j]);
				}
			}
			ResolveSubPaths(cachedPaths, _isFilled: true, clipRule);
			return cachedPaths;
		}
	}
}
