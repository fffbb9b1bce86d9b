// Stands in for the renderer's primitive builder (SolbeTec.Graphics.PrimitiveBuilder): headless, nothing is drawn.
namespace SolbeTec.Graphics
{
    public struct VertexFormatXYC
    {
    }

    public struct VertexFormatXYCUV
    {
    }

    public class PrimitiveBuilder<T>
    {
    }
}
