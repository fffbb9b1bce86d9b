/*
 * Shader language targets, with None as 0 and five language kinds after it.
 */
namespace SolbeTec.MVCFormat
{
    public enum eShaderType
    {
        None,
        GLSLES,
        GLSL,
        HLSL9,
        HLSL11,
        PSSL
    }
}
