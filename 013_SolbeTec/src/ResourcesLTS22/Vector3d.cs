using SolbeTec.Inspector23LTS22;
using System.Runtime.Serialization;

namespace SolbeTec.ResourcesLTS22
{
    /// <summary>
    ///     Simple structure for storing 3D vectors
    /// </summary>
    /// <remarks>
    ///     Not derived from IChangeable as we do not need change propagation
    ///     It is a struct to make sure the XML serialiser can serialise it properly
    /// </remarks>
    [DataContract]
    public struct Vector3d
    {
        /// <summary>
        ///     The X coordinate of this vector
        /// </summary>
        [DataMember]
        public double X;

        /// <summary>
        ///     The Y coordinate of this vector
        /// </summary>
        [DataMember]
        public double Y;

        /// <summary>
        ///     The Z coordinate of this vector
        /// </summary>
        [DataMember]
        public double Z;


        /// <summary>
        ///     Copy constructor to simplify code
        /// </summary>
        /// <param name="_rhs">What to clone from</param>
        public Vector3d(Vector3d _rhs)
        {
            // A struct assignment already copies all three fields; this constructor only gives
            // that copy an explicit form.
            X = _rhs.X;
            Y = _rhs.Y;
            Z = _rhs.Z;
        }
    }
}
