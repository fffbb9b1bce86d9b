namespace SolbeTec.Core.Utils
{
    /// <summary>Small maths helpers (no file declares the class; written from its callers).</summary>
    public static class MathHelper
    {
        /// <summary>The value kept between _min and _max.</summary>
        public static float Clamp(float _value, float _min, float _max) => _value < _min ? _min : (_value > _max ? _max : _value);

        /// <summary>The distance between two points.</summary>
        public static double Distance(float _x1, float _y1, float _x2, float _y2) => Math.Sqrt((_x2 - _x1) * (_x2 - _x1) + (_y2 - _y1) * (_y2 - _y1));
    }
}
