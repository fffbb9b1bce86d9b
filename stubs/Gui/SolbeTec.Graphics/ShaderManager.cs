// Stands in for the graphics layer's shaders (SolbeTec.Graphics.Shader, ShaderManager): a shader is its name and
// the colours set on it; headless nothing is drawn with it.
using SolbeTec.Core.Utils;

namespace SolbeTec.Graphics
{
    public class Shader
    {
        public string Name { get; }
        public Dictionary<string, Colour> Colours { get; } = new Dictionary<string, Colour>();

        public Shader(string _name)
        {
            Name = _name;
        }

        public void SetColour(string _uniform, Colour _colour) => Colours[_uniform] = _colour;
    }

    public static class ShaderManager
    {
        private static readonly Dictionary<string, Shader> ms_shaders = new Dictionary<string, Shader>();

        public static Shader GlobalTextureShader { get; private set; }
        public static Shader GlobalFlatShader { get; private set; }

        public static Shader Get(string _name)
        {
            if (!ms_shaders.TryGetValue(_name, out var shader))
                ms_shaders[_name] = shader = new Shader(_name);
            return shader;
        }

        public static void SetGlobalTextureShader(Shader _shader) => GlobalTextureShader = _shader;
        public static void SetGlobalFlatShader(Shader _shader) => GlobalFlatShader = _shader;

        public static void RestoreStandardShaders()
        {
            GlobalTextureShader = null;
            GlobalFlatShader = null;
        }
    }
}
