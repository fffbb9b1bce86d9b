using System;

namespace SolbeTec.Core.Utils
{
    /// <summary>Small maths helpers (no file declares the class; written from its callers).</summary>
    public static class MathHelper
    {
        /// <summary>The value, kept within min and max.</summary>
        public static T Clamp<T>(T _value, T _min, T _max) where T : IComparable<T>
        {
            return _value.CompareTo(_min) < 0 ? _min : _value.CompareTo(_max) > 0 ? _max : _value;
        }
    }
}
