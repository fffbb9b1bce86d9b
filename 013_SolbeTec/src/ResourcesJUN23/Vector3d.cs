using System.Runtime.Serialization;

namespace SolbeTec.ResourcesJUN23
{
    /// <summary>
    /// A basic 3D double vector struct
    /// </summary>
    [DataContract]
    public struct Vector3d
    {
        #region Members

        /// <summary>
        /// x value.
        /// </summary>
        [DataMember]
        public double X;
        /// <summary>
        /// y position.
        /// </summary>
        [DataMember]
        public double Y;
        /// <summary>
        /// Every field carries DataMember, so all three components are written when the struct is
        /// serialised.
        /// </summary>
        [DataMember]
        public double Z;

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Copies each component from the source vector.
        /// </summary>
        public Vector3d(Vector3d _rhs)
        {
            X = _rhs.X;
            Y = _rhs.Y;
            Z = _rhs.Z;
        }
    }
}
