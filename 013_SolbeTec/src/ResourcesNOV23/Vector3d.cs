/*
 * Serializable value with three double components; the second constructor copies each component
 * from another instance.
 */
using System.Runtime.Serialization;

namespace SolbeTec.ResourcesNOV23
{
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
			this.X = x;
			this.Y = y;
			this.Z = z;
		}
		public Vector3d(Vector3d _rhs)
		{
			X = _rhs.X;
			Y = _rhs.Y;
			Z = _rhs.Z;
		}
	}
}
