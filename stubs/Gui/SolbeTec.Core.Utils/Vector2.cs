// Stands in for the GUI toolkit's 2D vector (SolbeTec.Core.Utils.Vector2): two float fields, as the shape
// code (046) reads and writes them, with the length and dot product it calls.
namespace SolbeTec.Core.Utils
{
    public struct Vector2 : System.IEquatable<Vector2>
    {
        public float X;
        public float Y;

        public Vector2(float _x, float _y)
        {
            X = _x;
            Y = _y;
        }

        public float LengthSquared => X * X + Y * Y;

        /// <summary>Scales to unit length; a zero vector stays zero.</summary>
        public void Normalize()
        {
            float length = (float)System.Math.Sqrt(LengthSquared);
            if (length > 0.0f)
            {
                X /= length;
                Y /= length;
            }
        }

        public static float Dot(Vector2 _a, Vector2 _b) => _a.X * _b.X + _a.Y * _b.Y;

        public bool Equals(Vector2 _other) => X == _other.X && Y == _other.Y;
        public override bool Equals(object _obj) => _obj is Vector2 other && Equals(other);
        public override int GetHashCode() => System.HashCode.Combine(X, Y);
        public override string ToString() => $"({X}, {Y})";
    }
}
