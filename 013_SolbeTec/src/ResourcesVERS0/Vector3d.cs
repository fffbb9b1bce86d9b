using System.Runtime.Serialization;

namespace SolbeTec.Resources
{
    /// <summary>
    /// Purpose: A serialisable 3d vector struct for serialising in python as well
    /// Description: This struct was necessary to make sure that it always serialises in my format rather than the one DataContractSerialiser defaults to
    /// </summary>
    [DataContract]
    public struct Vector3d
    {
        [DataMember]
        public double X;

        [DataMember]
        public double Y;

        [DataMember]
        public double Z;

        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Copies the three components field by field; because this is a struct, the result is
        /// independent of _rhs.
        /// </summary>
        public Vector3d(Vector3d _rhs)
        {
            X = _rhs.X;
            Y = _rhs.Y;
            Z = _rhs.Z;
        }
    }
}
