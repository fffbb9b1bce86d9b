using System;

namespace SolbeTec.Core.Utils
{
    /// <summary>Small numeric helpers (no file declares the class; written from its callers).</summary>
    public static class MathHelper
    {
        public static int Clamp(int _value, int _min, int _max) => Math.Min(Math.Max(_value, _min), _max);

        public static float Clamp(float _value, float _min, float _max) => Math.Min(Math.Max(_value, _min), _max);

        /// <summary>The value wrapped into [_min, _max): Wrap(5, 0, 5) is 0, Wrap(-1, 0, 5) is 4.</summary>
        public static int Wrap(int _value, int _min, int _max)
        {
            int range = _max - _min;
            if (range <= 0)
                return _min;
            return _min + (((_value - _min) % range) + range) % range;
        }

        public static float Lerp(float _from, float _to, float _amount) => _from + (_to - _from) * _amount;

        /// <summary>The distance between two points.</summary>
        public static double Distance(float _x1, float _y1, float _x2, float _y2) => Math.Sqrt((_x2 - _x1) * (_x2 - _x1) + (_y2 - _y1) * (_y2 - _y1));
    }
}
