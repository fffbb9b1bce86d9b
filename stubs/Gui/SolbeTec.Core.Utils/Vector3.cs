// Stands in for the GUI toolkit's 3D vector (SolbeTec.Core.Utils.Vector3): the fields and the point
// transform (row vector times matrix, as Matrix4 keeps its translation in Row3) that the shape code calls.
namespace SolbeTec.Core.Utils
{
    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float _x, float _y, float _z)
        {
            X = _x;
            Y = _y;
            Z = _z;
        }

        public static void TransformPosition(ref Vector3 _pos, ref Matrix4 _mat, out Vector3 _result)
        {
            _result.X = _pos.X * _mat.Row0.X + _pos.Y * _mat.Row1.X + _pos.Z * _mat.Row2.X + _mat.Row3.X;
            _result.Y = _pos.X * _mat.Row0.Y + _pos.Y * _mat.Row1.Y + _pos.Z * _mat.Row2.Y + _mat.Row3.Y;
            _result.Z = _pos.X * _mat.Row0.Z + _pos.Y * _mat.Row1.Z + _pos.Z * _mat.Row2.Z + _mat.Row3.Z;
        }
    }

    public struct Vector4
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Vector4(float _x, float _y, float _z, float _w)
        {
            X = _x;
            Y = _y;
            Z = _z;
            W = _w;
        }
    }
}
