/*
 * Falloff models passed to the native engine; Init selects Linear_Clamped.
 */
namespace SolbeTec.Plugins.Audio.Internal;

internal enum FalloffModel
{
    None,
    Inverse,
    Inverse_Clamped,
    Linear,
    Linear_Clamped,
    Exponent,
    Exponent_Clamped,
    Inverse_Scaled,
    Exponent_Scaled
}
