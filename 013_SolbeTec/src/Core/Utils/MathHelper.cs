namespace SolbeTec.Core.Utils
{
    /// <summary>Small maths helpers (no file declares the class; written from its callers).</summary>
    public static class MathHelper
    {
        /// <summary>The value kept between _min and _max.</summary>
        public static float Clamp(float _value, float _min, float _max) => _value < _min ? _min : (_value > _max ? _max : _value);
    }
}
