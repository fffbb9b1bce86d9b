/*
 * An x/y/z triple of doubles, serialized as a data contract, with a constructor that copies
 * another vector.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;
using SolbeTec.Inspector23;
using System.Text.Json.Serialization;

namespace SolbeTec.ResourcesAUG23
{
    /// <summary>So far this is only concerned with floating point vector3d point.</summary>
    [DataContract]
    public struct Vector3d
    {
        [DataMember()]
        public double X;

        [DataMember()]
        public double Y;

        [DataMember()]
        public double Z;
        public
        Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Copies the fields one by one, the same result as assigning one struct value to another.
        /// </summary>
        public
        Vector3d(Vector3d _rhs)
        {
            X = _rhs.X;
            Y = _rhs.Y;
            Z = _rhs.Z;
        }
    };
}
