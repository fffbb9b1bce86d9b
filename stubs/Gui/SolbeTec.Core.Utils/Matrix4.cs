// Stands in for the GUI toolkit's 4x4 matrix (SolbeTec.Core.Utils.Matrix4): four row vectors, a point
// transforms as a row vector (translation in Row3), so Mult(a, b) applies a first, then b. Holds the
// members the shape code (046) calls.
using System.Collections.Generic;
using Numerics = System.Numerics;

namespace SolbeTec.Core.Utils
{
    public struct Matrix4 : System.IEquatable<Matrix4>
    {
        public Vector4 Row0;
        public Vector4 Row1;
        public Vector4 Row2;
        public Vector4 Row3;

        public static readonly Matrix4 Identity = new Matrix4(
            new Vector4(1, 0, 0, 0), new Vector4(0, 1, 0, 0), new Vector4(0, 0, 1, 0), new Vector4(0, 0, 0, 1));

        public Matrix4(Vector4 _row0, Vector4 _row1, Vector4 _row2, Vector4 _row3)
        {
            Row0 = _row0;
            Row1 = _row1;
            Row2 = _row2;
            Row3 = _row3;
        }

        public Matrix4(Matrix4 _other) : this(_other.Row0, _other.Row1, _other.Row2, _other.Row3)
        {
        }

        public float M11 { get => Row0.X; set => Row0.X = value; }
        public float M12 { get => Row0.Y; set => Row0.Y = value; }
        public float M21 { get => Row1.X; set => Row1.X = value; }
        public float M22 { get => Row1.Y; set => Row1.Y = value; }
        public float M41 { get => Row3.X; set => Row3.X = value; }
        public float M42 { get => Row3.Y; set => Row3.Y = value; }

        /// <summary>The sixteen values row by row.</summary>
        public List<float> AsList => new List<float>
        {
            Row0.X, Row0.Y, Row0.Z, Row0.W, Row1.X, Row1.Y, Row1.Z, Row1.W,
            Row2.X, Row2.Y, Row2.Z, Row2.W, Row3.X, Row3.Y, Row3.Z, Row3.W,
        };

        public static Matrix4 CreateTranslation(float _x, float _y, float _z)
        {
            Matrix4 result = Identity;
            result.Row3 = new Vector4(_x, _y, _z, 1);
            return result;
        }

        public static Matrix4 CreateScale(float _x, float _y, float _z)
        {
            Matrix4 result = Identity;
            result.Row0.X = _x;
            result.Row1.Y = _y;
            result.Row2.Z = _z;
            return result;
        }

        public static Matrix4 Mult(Matrix4 _left, Matrix4 _right) => From(Numerics.Matrix4x4.Multiply(To(_left), To(_right)));

        /// <summary>A matrix that has no inverse gives the identity.</summary>
        public static Matrix4 Invert(Matrix4 _mat) =>
            Numerics.Matrix4x4.Invert(To(_mat), out Numerics.Matrix4x4 inverse) ? From(inverse) : Identity;

        private static Numerics.Matrix4x4 To(Matrix4 _m) => new Numerics.Matrix4x4(
            _m.Row0.X, _m.Row0.Y, _m.Row0.Z, _m.Row0.W, _m.Row1.X, _m.Row1.Y, _m.Row1.Z, _m.Row1.W,
            _m.Row2.X, _m.Row2.Y, _m.Row2.Z, _m.Row2.W, _m.Row3.X, _m.Row3.Y, _m.Row3.Z, _m.Row3.W);

        private static Matrix4 From(Numerics.Matrix4x4 _m) => new Matrix4(
            new Vector4(_m.M11, _m.M12, _m.M13, _m.M14), new Vector4(_m.M21, _m.M22, _m.M23, _m.M24),
            new Vector4(_m.M31, _m.M32, _m.M33, _m.M34), new Vector4(_m.M41, _m.M42, _m.M43, _m.M44));

        public bool Equals(Matrix4 _other) => To(this) == To(_other);
        public override bool Equals(object _obj) => _obj is Matrix4 other && Equals(other);
        public override int GetHashCode() => To(this).GetHashCode();
        public static bool operator ==(Matrix4 _a, Matrix4 _b) => _a.Equals(_b);
        public static bool operator !=(Matrix4 _a, Matrix4 _b) => !_a.Equals(_b);
    }
}
