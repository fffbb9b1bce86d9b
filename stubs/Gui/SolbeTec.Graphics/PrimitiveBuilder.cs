// Stands in for the renderer's primitive builder (SolbeTec.Graphics.PrimitiveBuilder): collects vertices, draws nothing.
using SolbeTec.Core.Utils;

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
        public int Count { get; private set; }

        public PrimitiveBuilder(ePrimType _type, int _capacity, string _name = null)
        {
        }

        public PrimitiveBuilder<T> SetTexture1(TextureRef _texture) => this;

        public void AddXYC(float _x, float _y, Colour _colour) => Count++;

        public void AddXYCUV(float _x, float _y, Colour _colour, float _u, float _v) => Count++;

        public void End(bool autodraw = true) => Count = 0;

        /// <summary>Empties the builder for new primitives.</summary>
        public void Reset() => Count = 0;

        /// <summary>Lets its buffers go.</summary>
        public void Free() => Count = 0;
    }
}
