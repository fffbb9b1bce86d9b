using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using SolbeTec.Inspector23;
using SolbeTec.ResourcesNOV23.FastSerialisation;

namespace SolbeTec.ResourcesNOV23
{
	/// <summary>
	/// A graphic.
	/// </summary>
	[DataContract]
    public class GMRGraphic : GMRItem
	{
		/// <summary>
		/// The cast via object lets inheritedItem be of any static type; the result is null unless
		/// it is a GMRGraphic.
		/// </summary>
		private GMRGraphic inheritedGraphic { get { return (object)this.inheritedItem as GMRGraphic; } }

		#region Serialised Properties
		
		/// <summary>
		/// The id of the sprite to replace with.
		/// </summary>
		[DataMember]
		[CanInherit]
		[JsonConverter( typeof( ResourceLinkConverter ) )]
		[GMSCLibrary23.GMSCSymbolicLink( typeof( ResourceSymbolicLink ) )]
		public GMSprite spriteId
		{
			// Unlike the layer getters, '&' evaluates both sides, but the result is the same: the
			// parent's value only while inheriting and a parent exists.
			get { return ( inheritItemSettings & inheritedGraphic != null ? inheritedGraphic.spriteId : GetValue( mSprite, "spriteId" ) ); }
			set
			{
				if( inheritedGraphic != null )
					BreakInheritance();
				// Given a null sprite, the item may delete itself before the reference is updated.
				DeleteOnNullId( value );
				UpdateResourceReference( value, ref mSprite, "spriteId" );
			}
		}
		private GMSprite mSprite;

		/// <summary>
		/// Width of the graphic.
		/// </summary>
		[DataMember]
		[CanInherit]
		public int w
		{
			get { return ( inheritItemSettings & inheritedGraphic != null ? inheritedGraphic.w : GetValue( mW, "w" ) ); }
			set
			{
				if( inheritedGraphic != null )
					BreakInheritance();
				SetValueAndThrowChange( value, ref mW, "w" );
			}
		}
		private int mW;

		/// <summary>
		/// Height of the graphic.
		/// </summary>
		[DataMember]
		[CanInherit]
		public int h
		{
			get { return ( inheritItemSettings & inheritedGraphic != null ? inheritedGraphic.h : GetValue( mH, "h" ) ); }
			set
			{
				if( inheritedGraphic != null )
					BreakInheritance();
				SetValueAndThrowChange( value, ref mH, "h" );
			}
		}
		private int mH;

		/// <summary>
		/// The u0 coordinate of the graphic.
		/// </summary>
		[DataMember]
		[CanInherit]
		public int u0
		{
			get { return ( inheritItemSettings & inheritedGraphic != null ? inheritedGraphic.u0 : GetValue( mU0, "u0" ) ); }
			set
			{
				if( inheritedGraphic != null )
					BreakInheritance();
				SetValueAndThrowChange( value, ref mU0, "u0" );
			}
		}
		private int mU0;

		/// <summary>
		/// The v0 coordinate of the graphic.
		/// </summary>
		[DataMember]
		[CanInherit]
		public int v0
		{
			get { return ( inheritItemSettings & inheritedGraphic != null ? inheritedGraphic.v0 : GetValue( mV0, "v0" ) ); }
			set
			{
				if( inheritedGraphic != null )
					BreakInheritance();
				SetValueAndThrowChange( value, ref mV0, "v0" );
			}
		}
		private int mV0;

		/// <summary>
		/// The u1 coordinate of the graphic.
		/// </summary>
		[DataMember]
		[CanInherit]
		public int u1
		{
			get { return ( inheritItemSettings & inheritedGraphic != null ? inheritedGraphic.u1 : GetValue( mU1, "u1" ) ); }
			set
			{
				if( inheritedGraphic != null )
					BreakInheritance();
				SetValueAndThrowChange( value, ref mU1, "u1" );
			}
		}
		private int mU1;

		/// <summary>
		/// The v1 coordinate of the graphic.
		/// </summary>
		[DataMember]
		[CanInherit]
		public int v1
		{
			get { return ( inheritItemSettings & inheritedGraphic != null ? inheritedGraphic.v1 : GetValue( mV1, "v1" ) ); }
			set
			{
				if( inheritedGraphic != null )
					BreakInheritance();
				SetValueAndThrowChange( value, ref mV1, "v1" );
			}
		}
		private int mV1;

		/// <summary>
		/// The colour of the graphic.
		/// </summary>
		[DataMember]
		[CanInherit]
		public UInt32 colour
		{
			get { return ( inheritItemSettings & inheritedGraphic != null ? inheritedGraphic.colour : GetValue( mColour, "colour" ) ); }
			set
			{
				if( inheritedGraphic != null )
					BreakInheritance();
				SetValueAndThrowChange( value, ref mColour, "colour" );
			}
			
		}
		/// <summary>
		/// The default colour has all bits set.
		/// </summary>
		private UInt32 mColour = 0xFFFFFFFF;

		#endregion //Serialised Properties


		/// <summary>
		/// Updates the cache of inherited properties.
		/// </summary>
		public override void UpdateInheritance()
		{
			if( this.State != ResourceState.Active )
				return;

			base.UpdateInheritance();

			// Look for a matching item in the inherited layer's list
			if( this.inheritedItemId == null )
				this.inheritedItemId = (this.OwnerLayer?.inheritedLayer as GMRAssetLayer)?.assets.Find( x => x.name == this.name );

			// If the inherited item is valid, we default to use inherited settings
			if( this.inheritedItem != null && (this.OwnerLayer?.inheritLayerSettings == true) )
				this.inheritItemSettings = true;
		}

		/// <summary>
		/// Sets up the object after deserialisation.
		/// </summary>
		public override void PostDeserialise( GMProject _project )
		{
			base.PostDeserialise( _project );

			// Patch back id references
			parent?.m_refPatchList.AddRange( m_refPatchList );
		}

		/// <summary>
		/// Performs any needed post import operations.
		/// </summary>
		public override void PostImport( GMProject _project )
		{
			base.PostImport( _project );
			// Imported graphics with no sprite are removed at once; this check reads the getter,
			// so it may see the inherited sprite.
			DeleteOnNullId( spriteId );
		}
	}
}
