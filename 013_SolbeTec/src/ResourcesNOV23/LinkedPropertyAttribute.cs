using System;

namespace SolbeTec.ResourcesNOV23
{
	/// <summary>
	/// Marker attribute for properties that have a linked internal field.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class LinkedPropertyAttribute : Attribute
	{
		/// <summary>
		/// This attribute carries no data; only its presence on a property matters.
		/// </summary>
		public LinkedPropertyAttribute() : base() { }
	}
}
