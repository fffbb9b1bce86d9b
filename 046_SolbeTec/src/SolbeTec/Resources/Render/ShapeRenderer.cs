/*
 * Draws a GMShape's style groups as coloured triangles. DrawShape triangulates the shape on first
 * use, then hands each style group to DrawStyleGroup, which walks the sub-shapes and decides when
 * to end one PrimitiveBuilder batch and open another. DrawSubShape transforms a sub-shape's fill
 * points or stroke line points by the matrix and emits one vertex per triangle index. Each vertex
 * is coloured from a solid fill, from per-point gradient colours, or white. Transformed positions
 * and colours pass through two static scratch arrays shared by every call, so each call overwrites
 * what the previous one left there.
 */
using System;
using System.Collections.Generic;
using SolbeTec.Core.Utils;
using SolbeTec.Graphics;

namespace SolbeTec.Resources.Render
{
  public static class ShapeRenderer
  {
    /// <summary>
    /// Scratch buffer of transformed positions, grown to the largest point count seen and never
    /// shrunk; only the first Count entries written by the current DrawSubShape call are
    /// meaningful.
    /// </summary>
    private static Vector3[] ms_transpoints = new Vector3[0];
    /// <summary>
    /// Scratch buffer of per-point ABGR colours after the colour transform, grown the same way as
    /// ms_transpoints.
    /// </summary>
    private static uint[] ms_transcolours = new uint[0];

    /// <summary>
    /// Draws the filled geometry and, optionally, a second pass of the same geometry under a
    /// changed render state; returns without drawing when the shape has no style groups.
    /// </summary>
    public static void DrawShape(GMShape _shape, Matrix4 _matrix, ColorTransform _colorMatrix, bool _drawSolid = true, bool _drawWireframe = false)
    {
      List<GMStyleGroup> styleGroups = _shape.styleGroups;
      if (styleGroups == null)
      {
        return;
      }
      // Triangulation is done lazily, on the first draw of a shape not yet marked triangulated,
      // before any triangle indices are read.
      if (!_shape.triangulated)
      {
        _shape.adapter<GMShapeAdapter>().Triangulate(TriangulatorFactory.Create());
      }
      if (_drawSolid)
      {
        foreach (GMStyleGroup _styleGroup in styleGroups)
        {
          DrawStyleGroup(_shape, _styleGroup, _matrix, _colorMatrix);
        }
      }
      if (_drawWireframe)
      {
        // Only MIN is changed below, but all three states are captured and written back so the
        // pass ends with the state set it started with.
        uint prevMinState = States.GetCurrent().GetRenderState(eRenderState.MIN);
        uint prevMagState = States.GetCurrent().GetRenderState(eRenderState.MAG);
        uint prevMipState = States.GetCurrent().GetRenderState(eRenderState.MIP);
        States.GetCurrent().SetRenderState(eRenderState.MIN, 2u);
        VertexManager.Flush();
        // When the solid pass already drew, the caller's colour transform is replaced by a fixed
        // one; offset works out to 128 + 255 / 2 = 128 + 127 = 255 under integer division. When
        // solid drawing was off, the caller's transform is kept.
        if (_drawSolid)
        {
          int fullIntensity = 255;
          int offset = 128;
          offset += fullIntensity / 2;
          _colorMatrix = new ColorTransform(-fullIntensity, -fullIntensity, -fullIntensity, 48, offset, offset, offset, 0);
        }
        foreach (GMStyleGroup _styleGroup2 in styleGroups)
        {
          DrawStyleGroup(_shape, _styleGroup2, _matrix, _colorMatrix);
        }
        States.GetCurrent().SetRenderState(eRenderState.MIN, prevMinState);
        States.GetCurrent().SetRenderState(eRenderState.MAG, prevMagState);
        States.GetCurrent().SetRenderState(eRenderState.MIP, prevMipState);
        VertexManager.Flush();
      }
    }

    /// <summary>
    /// Draws every sub-shape of one style group, fill first and then stroke, into PrimitiveBuilder
    /// batches; each batch is ended with indices stored before a new one starts, and once more
    /// after the loop, so no builder is left open.
    /// </summary>
    private static void DrawStyleGroup(GMShape _shape, GMStyleGroup _styleGroup, Matrix4 _matrix, ColorTransform _colorMatrix)
    {
      List<GMSubShape> shapes = _styleGroup.shapes;
      if (shapes == null)
      {
        return;
      }
      List<FillStyleData> fillStyles = _styleGroup.fillStyles;
      List<LineStyleData> lineStyleData = _styleGroup.lineStyleData;
      PrimitiveBuilder<VertexFormatXYC> primitiveBuilder = null;
      // currentBatch is only ever -1 in this method, so every "currentBatch != -1" test is false
      // and DrawSubShape always receives a null rect.
      int currentBatch = -1;
      foreach (GMSubShape _subshape in shapes)
      {
        int fillStyle = _subshape.fillStyle1;
        // A fill index below zero or past the list means the sub-shape has no fill; for example
        // fillStyle1 = 3 with two fill styles goes straight to the stroke.
        if (fillStyle >= 0 && fillStyle < fillStyles.Count)
        {
          FillStyleData fillStyleData = fillStyles[fillStyle];
          // A bitmap fill always ends the current batch and starts its own; DrawSubShape gives its
          // vertices Colour.White because the fill is neither solid nor gradient.
          if (fillStyleData is BitmapFillStyleData)
          {
            if (primitiveBuilder != null)
            {
              primitiveBuilder.End(_storeIndices: true);
            }
            primitiveBuilder = new PrimitiveBuilder<VertexFormatXYC>(ePrimType.PRIMITIVE_TRIANGLE_LIST, _count: 180, "DrawStyleGroup");
            currentBatch = -1;
          }
          else if (primitiveBuilder == null || currentBatch != -1)
          {
            if (primitiveBuilder != null)
            {
              primitiveBuilder.End(_storeIndices: true);
            }
            primitiveBuilder = new PrimitiveBuilder<VertexFormatXYC>(ePrimType.PRIMITIVE_TRIANGLE_LIST, _count: 180, "DrawStyleGroup");
            currentBatch = -1;
          }
          DrawSubShape((currentBatch == -1) ? null : new rect(_shape.minX, _shape.minY, _shape.maxX, _shape.maxY, false), _subshape, _matrix, primitiveBuilder, fillStyleData, null, _colorMatrix);
        }
        int lineStyle = _subshape.lineStyle;
        // Sub-shapes without a valid stroke index stop here; their fill, if any, is already
        // queued.
        if (lineStyle < 0 || lineStyle >= lineStyleData.Count)
        {
          continue;
        }
        // Strokes share whichever builder is open, including one started for a bitmap fill, and
        // open one only when none exists.
        if (primitiveBuilder == null || currentBatch != -1)
        {
          if (primitiveBuilder != null)
          {
            primitiveBuilder.End(_storeIndices: true);
          }
          primitiveBuilder = new PrimitiveBuilder<VertexFormatXYC>(ePrimType.PRIMITIVE_TRIANGLE_LIST, _count: 180, "DrawStyleGroup");
          currentBatch = -1;
        }
        LineStyleData strokeStyle = lineStyleData[lineStyle];
        FillStyleData _fillStyle = null;
        int strokeFillStyle = strokeStyle.FillStyle;
        // The stroke's own fill index is range-checked the same way; out of range leaves
        // _fillStyle null, which DrawSubShape draws in white.
        if (strokeFillStyle >= 0 && strokeFillStyle < fillStyles.Count)
        {
          _fillStyle = fillStyles[strokeFillStyle];
        }
        DrawSubShape(null, _subshape, _matrix, primitiveBuilder, _fillStyle, strokeStyle, _colorMatrix);
      }
      if (primitiveBuilder != null)
      {
        primitiveBuilder.End(_storeIndices: true);
      }
    }

    /// <summary>
    /// Emits vertices for either the fill or the stroke of one sub-shape into _builder: the fill
    /// branch runs only when _strokeStyle is null, and the stroke branch only when it is set.
    /// _rectForUVs is not read here.
    /// </summary>
    private static void DrawSubShape(rect _rectForUVs, GMSubShape _subshape, Matrix4 _matrix, PrimitiveBuilder<VertexFormatXYC> _builder, FillStyleData _fillStyle, LineStyleData _strokeStyle, ColorTransform _colorMatrix)
    {
      Vector3 point = new Vector3(0f);
      if (_fillStyle != null && _strokeStyle == null)
      {
        List<Point> points = _subshape.points;
        List<uint> pointColours = _subshape.pointColours;
        if (points != null)
        {
          // The buffer grows to points.Count only when too small, for example from 8 to 20 slots
          // for a 20-point outline, and stays that size for later calls.
          if (points.Count > ms_transpoints.Length)
          {
            ms_transpoints = new Vector3[points.Count];
          }
          for (int i = 0; i < points.Count; i++)
          {
            point.X = points[i].x;
            point.Y = points[i].y;
            Vector3.TransformPosition(ref point, ref _matrix, out ms_transpoints[i]);
          }
          bool useTransformedColours = false;
          // Per-point colours are transformed only when there is exactly one colour per point and
          // the colour transform is not identity; otherwise pointColours is passed through
          // unchanged.
          if (_fillStyle is GradientFillStyleData && pointColours != null && pointColours.Count == points.Count && !_colorMatrix.IsIdentity())
          {
            if (pointColours.Count > ms_transcolours.Length)
            {
              ms_transcolours = new uint[pointColours.Count];
            }
            for (int j = 0; j < pointColours.Count; j++)
            {
              ms_transcolours[j] = _colorMatrix.GetUintColourFromAbgr(pointColours[j]);
            }
            useTransformedColours = true;
          }
          // A line-loop builder takes the points in order with no triangle indices, and a loop of
          // one point or none adds nothing.
          if (_builder.GetPrimType() == ePrimType.PRIMITIVE_LINE_LOOP)
          {
            Colour loopColour = Colour.White;
            if (_fillStyle is GradientFillStyleData && pointColours != null && pointColours.Count == points.Count)
            {
              // Returning here also skips the stroke section, which this branch would skip anyway
              // because _strokeStyle is null.
              if (points.Count <= 1)
              {
                return;
              }
              if (useTransformedColours)
              {
                for (int k = 0; k < points.Count; k++)
                {
                  _builder.AddXYC(ms_transpoints[k].X, ms_transpoints[k].Y, ms_transcolours[k]);
                }
              }
              else
              {
                for (int l = 0; l < points.Count; l++)
                {
                  _builder.AddXYC(ms_transpoints[l].X, ms_transpoints[l].Y, pointColours[l]);
                }
              }
            }
            else
            {
              if (_fillStyle is SolidFillStyleData _fillStyle2)
              {
                loopColour = ColorTransform.GetColourFromRgba(_fillStyle2.rgba, _colorMatrix);
              }
              if (points.Count <= 1)
              {
                return;
              }
              for (int m = 0; m < points.Count; m++)
              {
                _builder.AddXYC(ms_transpoints[m].X, ms_transpoints[m].Y, loopColour);
              }
            }
          }
          else
          {
            // Each entry of tris indexes this call's transformed points, three per triangle; a
            // quad split as 0,1,2,0,2,3 adds six vertices. Indices must be below points.Count,
            // because only those slots were refreshed for this call.
            List<int> tris = _subshape.tris;
            if (tris != null)
            {
              Colour triColour = Colour.White;
              if (_fillStyle is GradientFillStyleData && pointColours != null && pointColours.Count == points.Count)
              {
                if (useTransformedColours)
                {
                  for (int n = 0; n < tris.Count; n++)
                  {
                    _builder.AddXYC(ms_transpoints[tris[n]].X, ms_transpoints[tris[n]].Y, ms_transcolours[tris[n]]);
                  }
                }
                else
                {
                  for (int n = 0; n < tris.Count; n++)
                  {
                    _builder.AddXYC(ms_transpoints[tris[n]].X, ms_transpoints[tris[n]].Y, pointColours[tris[n]]);
                  }
                }
              }
              else
              {
                // A solid fill is colour-transformed once for the whole sub-shape; bitmap fills,
                // and gradients without matching per-point colours, fall through to white.
                if (_fillStyle is SolidFillStyleData _fillStyle3)
                {
                  triColour = ColorTransform.GetColourFromRgba(_fillStyle3.rgba, _colorMatrix);
                }
                for (int n = 0; n < tris.Count; n++)
                {
                  _builder.AddXYC(ms_transpoints[tris[n]].X, ms_transpoints[tris[n]].Y, triColour);
                }
              }
            }
          }
        }
      }
      if (_strokeStyle == null)
      {
        return;
      }
      List<Point> linePoints = _subshape.linePoints;
      if (linePoints == null)
      {
        return;
      }
      // Stroke points reuse the same scratch buffer, overwriting any fill positions stored there.
      if (linePoints.Count > ms_transpoints.Length)
      {
        ms_transpoints = new Vector3[linePoints.Count];
      }
      for (int p = 0; p < linePoints.Count; p++)
      {
        point.X = linePoints[p].x;
        point.Y = linePoints[p].y;
        Vector3.TransformPosition(ref point, ref _matrix, out ms_transpoints[p]);
      }
      if (_builder.GetPrimType() == ePrimType.PRIMITIVE_LINE_LOOP)
      {
        Colour lineLoopColour = Colour.White;
        // Only a solid fill gives the stroke its colour; gradient, bitmap or missing stroke fills
        // are drawn white.
        if (_fillStyle is SolidFillStyleData _fillStyle4)
        {
          lineLoopColour = ColorTransform.GetColourFromRgba(_fillStyle4.rgba, _colorMatrix);
        }
        if (linePoints.Count > 1)
        {
          for (int p = 0; p < linePoints.Count; p++)
          {
            _builder.AddXYC(ms_transpoints[p].X, ms_transpoints[p].Y, lineLoopColour);
          }
        }
      }
      else
      {
        // lineTris indexes linePoints the same way tris indexes points, three indices per
        // triangle, so each index must be below linePoints.Count.
        List<int> lineTris = _subshape.lineTris;
        if (lineTris != null)
        {
          Colour lineColour = Colour.White;
          if (_fillStyle is SolidFillStyleData _fillStyle5)
          {
            lineColour = ColorTransform.GetColourFromRgba(_fillStyle5.rgba, _colorMatrix);
          }
          for (int t = 0; t < lineTris.Count; t++)
          {
            _builder.AddXYC(ms_transpoints[lineTris[t]].X, ms_transpoints[lineTris[t]].Y, lineColour);
          }
        }
      }
    }
  }
}
