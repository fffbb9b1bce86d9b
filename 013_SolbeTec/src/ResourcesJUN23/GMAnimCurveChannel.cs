using System;
using System.Linq;
using System.Runtime.Serialization;

namespace SolbeTec.ResourcesJUN23
{
	/// <summary>
	/// A channel of an animation curve.
	/// </summary>
	[DataContract]
	public class GMAnimCurveChannel : ResourceBase
	{
		private uint mColour;
		public bool mVisible = true;

		public override string GetPath( string _name = null )
		{
			// Channels live inside their curve's file and have no file path of their own.
			return string.Empty;
		}

		/// <summary>
		/// Get the parent animcurve
		/// </summary>

		public GMAnimCurve ParentCurve
		{
			get
			{
				return parent as GMAnimCurve;
			}
		}

		[DataMember]
		public uint colour
		{
			get
			{
				return Changeable.GetValue( mColour );
			}
			set
			{
				Changeable.SetValueAndThrowChangeIn( value, ref mColour, this, "colour", true );
			}
		}

		[DataMember]
		public bool visible
		{
			get
			{
				return Changeable.GetValue( mVisible );
			}
			set
			{
				Changeable.SetValueAndThrowChangeIn( value, ref mVisible, this, "visible", true );
			}
		}

		public eAnimCurveType function
		{
			get
			{
				var cp = ParentCurve;
				// Channels take the function from their curve, falling back to Linear when
				// detached.
				return cp != null ? cp.function : eAnimCurveType.Linear;
			}
		}

		/// <summary>
		/// CURVE a list of de casteljeau point couples (interpolation, latent point, control point)
		/// </summary>
		[DataMember]
		public ResourceList<CurvePoint> points
		{
			get
			{
				return Changeable.GetValue( mPoints );
			}
			set
			{
				Changeable.SetValueAndAlwaysThrowChangeIn( value, ref mPoints, this, "points", true );
			}
		}
		private ResourceList<CurvePoint> mPoints = new ResourceList<CurvePoint>();

		public CurvePoint GetPoint( int _ptIndex )
		{
			// Out-of-range indices return null instead of throwing.
			if ( _ptIndex >= 0 && _ptIndex < mPoints.Count ) {
				return mPoints[ _ptIndex ];
			}

			return null;
		}

		/// <summary>
		/// Called when all the properties of the resource have been filled in from deserialising
		/// </summary>
		public override void PostDeserialise( GMProject _project )
		{
			base.PostDeserialise( _project );
		}

		protected override void SetIChangeableOwners()
		{
			if ( points != null ) {
				points.Owner = this;
			}
		}
	}
}
