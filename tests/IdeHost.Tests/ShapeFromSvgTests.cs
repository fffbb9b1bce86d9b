using SolbeTec.Resources;

namespace IdeHost.Tests;

/// <summary>
/// The shape resource made from an SVG file: the IDE loads ShapePlugin's bundle, the resource model
/// takes its adapter for GMShape (ResourceAdapterProvider), and a new shape's adapter reads the file
/// into the shape's style groups.
/// </summary>
[Collection("started IDE")]
public class ShapeFromSvgTests(StartedIde ide)
{
    [Fact]
    public void AnSvgFileBecomesTheShapesFillsAndStrokesInTheViewsPixels()
    {
        Assert.Contains("Loaded bundle ShapePlugin 1.0.0", ide.StartOutput);
        var svg = Path.Combine(Directory.CreateTempSubdirectory("shape").FullName, "shape.svg");
        File.WriteAllText(svg, """
            <svg xmlns="http://www.w3.org/2000/svg" width="100" height="50" viewBox="0 0 200 100">
              <rect x="10" y="10" width="40" height="20" fill="#ff0000"/>
              <g transform="translate(100,0) scale(2)">
                <path d="M0 0 H20 V20 Q10 30 0 20 Z" style="fill:blue;stroke:black;stroke-width:2"/>
              </g>
            </svg>
            """);

        var shape = new GMShape();
        // The adapter comes from the plugin's own load context: its members are reached by name.
        dynamic adapter = shape.adapter<ResourceAdapter>()!;
        Assert.Equal("GMShapeAdapter", ((object)adapter).GetType().Name);
        Assert.True(adapter.ParseSVG(svg));
        Assert.True(adapter.CreateFromSVG(0.5f, false, CancellationToken.None));

        Assert.Equal((100f, 50f), (shape.maxX, shape.maxY));
        var group = Assert.Single(shape.styleGroups);
        Assert.Equal(new uint[] { 0xff0000ff, 0x0000ffff, 0x000000ff }, group.fillStyles.Cast<SolidFillStyleData>().Select(f => f.rgba));
        // The view box is drawn at half size: the rect covers 20x10 pixels, the path (scaled 2, then
        // 0.5) its own 20x20 square plus the curve's bulge (2/3 of 20x5), less what the curve's
        // flattening (within 0.5 pixel) cuts off.
        Assert.Equal(200f, Area(group.shapes.Single(s => s.fillStyle1 == 0)), 1);
        Assert.InRange(Area(group.shapes.Single(s => s.fillStyle1 == 1)), 400f + 200f / 3 - 10, 400f + 200f / 3);
        // The stroke, 2 wide in the path's space, is a 2 pixel ring along the path's outline.
        var stroke = group.shapes.Single(s => s.fillStyle1 == 2);
        Assert.InRange(Area(stroke), 2 * 75, 2 * 85);
        Assert.Equal((49f, -1f, 71f), (MathF.Round(stroke.minX, 3), MathF.Round(stroke.minY, 3), MathF.Round(stroke.maxX, 3)));
    }

    [Fact]
    public void AUseOfItsOwnGroupDrawsTheGroupWithoutEndlessRecursion()
    {
        var shape = FromSvg("""
            <svg xmlns="http://www.w3.org/2000/svg" width="100" height="100">
              <g id="a"><rect width="10" height="10" fill="#ff0000"/><use href="#a" x="20"/></g>
            </svg>
            """, false);

        Assert.Equal(0xff0000ffu, ((SolidFillStyleData)Assert.Single(shape.styleGroups).fillStyles[0]).rgba);
    }

    [Fact]
    public void ARegionOfAShapeWithHiddenGeometryClippedKeepsTheClippedFills()
    {
        // The red rect's left 40 pixels are all that the blue one on top leaves of it.
        var source = FromSvg("""
            <svg xmlns="http://www.w3.org/2000/svg" width="100" height="100">
              <rect width="60" height="100" fill="#ff0000"/>
              <rect x="40" width="60" height="100" fill="#0000ff"/>
            </svg>
            """, true);
        var shape = new GMShape();
        dynamic adapter = shape.adapter<ResourceAdapter>()!;
        Assert.True(adapter.BuildShapeFromOtherShape(source, CancellationToken.None, true, 0f, 0f, 100f, 100f));

        var group = Assert.Single(shape.styleGroups);
        Assert.Equal(4000f, group.shapes.Where(s => s.fillStyle1 == 0).Sum(Area), 1);
        Assert.Equal(6000f, group.shapes.Where(s => s.fillStyle1 == 1).Sum(Area), 1);
    }

    [Fact]
    public void AListOfOneConcaveOutlineIsSplitIntoConvexPieces()
    {
        // The plugin's SVG code is reached by name from its own load context. An L: the corner at
        // (10,10) turns inward.
        dynamic adapter = new GMShape().adapter<ResourceAdapter>()!;
        Type svgFile = ((object)adapter).GetType().Assembly.GetType("SolbeTec.Resources.SVGFile")!;
        dynamic outline = Activator.CreateInstance(svgFile.GetNestedType("SubPath")!)!;
        foreach (var (x, y) in new[] { (0, 0), (20, 0), (20, 10), (10, 10), (10, 20), (0, 20), (0, 0) })
            outline.points.Add(new SolbeTec.Core.Utils.Vector2(x, y));
        outline.CalcProperties();
        var outlines = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(((object)outline).GetType()))!;
        outlines.Add(outline);

        svgFile.GetMethod("SplitSubPathsIntoConvexShapes")!.Invoke(null, [outlines]);

        Assert.Equal(2, outlines.Count);
    }

    [Fact]
    public void OutlinesWhoseStartsAreFusedStayClosed()
    {
        // Three squares meeting near (10,10) and (0,0). The first's start moves onto the second's
        // (farther from the middle), the third's start onto the first's corner at (0,0).
        dynamic adapter = new GMShape().adapter<ResourceAdapter>()!;
        Type svgFile = ((object)adapter).GetType().Assembly.GetType("SolbeTec.Resources.SVGFile")!;
        Type subPath = svgFile.GetNestedType("SubPath")!;
        var outlines = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(subPath))!;
        foreach (var corners in new[] { new[] { (10f, 10f), (0f, 10f), (0f, 0f), (10f, 0f) },
            new[] { (10.005f, 10.005f), (20f, 10.005f), (20f, 20f), (10.005f, 20f) }, new[] { (0.005f, 0.005f), (0.005f, -10f), (-10f, -10f), (-10f, 0.005f) } })
        {
            dynamic outline = Activator.CreateInstance(subPath)!;
            foreach (var (x, y) in corners.Append(corners[0]))
                outline.points.Add(new SolbeTec.Core.Utils.Vector2(x, y));
            outline.closed = true;
            outline.CalcProperties();
            outlines.Add(outline);
        }

        Assert.True((bool)svgFile.GetMethod("FuseSimilarPoints")!.Invoke(null, [outlines])!);

        foreach (dynamic outline in outlines)
            Assert.Equal(outline.points[0], outline.points[outline.points.Count - 1]);
        Assert.Equal(new SolbeTec.Core.Utils.Vector2(10.005f, 10.005f), ((dynamic)outlines[0]!).points[0]);
        Assert.Equal(new SolbeTec.Core.Utils.Vector2(0f, 0f), ((dynamic)outlines[2]!).points[0]);
    }

    [Fact]
    public void ALinearGradientWhoseEndsMeetFillsWithItsLastStopsColour()
    {
        var shape = FromSvg("""
            <svg xmlns="http://www.w3.org/2000/svg" width="100" height="100">
              <linearGradient id="g" x1="0.5" y1="0" x2="0.5" y2="0"><stop offset="0" stop-color="#ff0000"/><stop offset="1" stop-color="#0000ff"/></linearGradient>
              <rect width="100" height="100" fill="url(#g)"/>
            </svg>
            """, false);

        Assert.Equal(0x0000ffffu, ((SolidFillStyleData)Assert.Single(Assert.Single(shape.styleGroups).fillStyles)).rgba);
    }

    private static GMShape FromSvg(string _text, bool _clipHidden)
    {
        var svg = Path.Combine(Directory.CreateTempSubdirectory("shape").FullName, "shape.svg");
        File.WriteAllText(svg, _text);
        var shape = new GMShape();
        dynamic adapter = shape.adapter<ResourceAdapter>()!;
        Assert.True(adapter.ParseSVG(svg));
        Assert.True(adapter.CreateFromSVG(0.5f, _clipHidden, CancellationToken.None));
        return shape;
    }

    private static float Area(GMSubShape shape)
    {
        float area = 0;
        for (int i = 0; i < shape.tris.Count; i += 3)
        {
            Point a = shape.points[shape.tris[i]], b = shape.points[shape.tris[i + 1]], c = shape.points[shape.tris[i + 2]];
            area += Math.Abs((b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x)) / 2;
        }
        return area;
    }
}
