using System.Runtime.Serialization;

namespace SolbeTec.Resources
{
    /// <summary>
    /// A serialisable 3x3 matrix of doubles, as rows (a 2D transform: a point (x, y, 1) times the
    /// matrix, the translation in Row2), beside Vector3d; a gradient fill keeps its own transform in one.
    /// </summary>
    [DataContract]
    public struct Matrix3d
    {
        [DataMember]
        public Vector3d Row0;

        [DataMember]
        public Vector3d Row1;

        [DataMember]
        public Vector3d Row2;

        public static readonly Matrix3d Identity = new Matrix3d(new Vector3d(1, 0, 0), new Vector3d(0, 1, 0), new Vector3d(0, 0, 1));

        public Matrix3d(Vector3d _row0, Vector3d _row1, Vector3d _row2)
        {
            Row0 = _row0;
            Row1 = _row1;
            Row2 = _row2;
        }
    }
}
