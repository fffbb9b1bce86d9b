using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesNOV23
{
	/// <summary>
	/// An asset layer
	/// </summary>
	[DataContract]
	public class GMRAssetLayer : GMRLayer, IResourceContainer
	{
		#region Serialised Properties

		/// <summary>
		/// The assets in this instance layer.
		/// </summary>
		[DataMember]
		[Inspectable("Inspector_RoomLayerAssets", Order=100, CustomLayout="Inspector_RoomLayer_Assets", AllowCoalesce=false)]
		public ResourceList<GMRItem> assets
		{
			get	{ return GetValue( mAssets, "assets" ); }
			// Uses the always-throw variant so that reassigning the same list instance still
			// raises a change, which RemoveDeletedItem depends on.
			set { SetValueAndAlwaysThrowChange( value, ref mAssets, "assets" ); }
		}
		private ResourceList<GMRItem> mAssets = new ResourceList<GMRItem>();

		#endregion //Serialised Properties

		/// <summary>
		/// Checks whether the specified type is accepted for an asset layer element.
		/// </summary>
		/// <param name="type">the type to check for</param>
		/// <returns>true if the type is valid</returns>
		public static bool LayerAcceptsType( Type type )
		{
			// Only exact types match; a subclass of one of these types is rejected.
			return type == typeof(GMSprite)
				|| type == typeof(GMSequence)
				|| type == typeof(GMParticleSystem);
		}

		/// <summary>
		/// Updates the cache of inherited properties.
		/// </summary>
		public override void UpdateInheritance()
		{
			// Inactive layers, deleted ones included, are skipped entirely, so neither the layer
			// nor its items refresh their inheritance cache.
			if( this.State != ResourceState.Active )
				return;

			base.UpdateInheritance();

			// The layer's own inheritance must be refreshed first, because each item looks up its
			// match through the owner layer's inherited layer.
			for( int i = 0; i < this.assets.Count; ++i )
				this.assets[i].UpdateInheritance();
		}

		/// <summary>
		/// Sets up inherited properties.
		/// </summary>
		public override void InheritAll( bool _fromNewRoom = true )
		{
			base.InheritAll( _fromNewRoom );

			// Add any new elements to this layer
			if( this.project != null && !this.project.isSaving )
			{
				// The null check covers two cases: no parent layer at all, and a parent layer that
				// is not an asset layer.
				GMRAssetLayer inherited = this.inheritedLayer as GMRAssetLayer;
				if( inherited != null )
				{
					List<GMRItem> newAssets = null;
					foreach( GMRItem item in inherited.assets )
					{
						// An inherited item is copied only when no local item has its name and
						// none is already linked to it, so repeated calls add no duplicates.
						if( this.assets.Find( x => item.name == x.name ) == null && this.assets.Find( x => item == x.inheritedItem ) == null )
						{
							// The duplicate takes the source's name, so that the name match above
							// recognises it on later passes.
							GMRItem duplicate = item.Duplicate( true ) as GMRItem;

							duplicate.name		= item.name;
							duplicate.parent	= this;

							// The copy is parented before PostDeserialise and UpdateInheritance
							// run, so that it can reach this layer and its inherited layer.
							duplicate.PostDeserialise( this.project );
							duplicate.UpdateInheritance();

							// The copy of the list is made lazily, so the assets setter, with its
							// change and undo work, fires only if something was actually added.
							if( newAssets == null )
								newAssets = new List<GMRItem>( this.assets );

							newAssets.Add( duplicate );
						}
					}

					if( newAssets != null )
						assets = newAssets.ToResourceList();
				}
			}

			// This runs even while saving, so existing items still pick up inherited settings when
			// no new items are copied in.
			foreach( GMRItem i in this.assets )
				i.InheritAll( _fromNewRoom );
		}

		internal override void RemoveInheritance()
		{
			// Items are unlinked before the layer, while their owner layer still points at its
			// inherited layer.
			for( int i = 0; i < this.assets.Count; ++i )
				this.assets[i].RemoveInheritance();
			base.RemoveInheritance();
		}

		/// <summary>
		/// Sets up the object after deserialisation.
		/// </summary>
		public override void PostDeserialise( GMProject _project )
		{
			base.PostDeserialise( _project );

			// Every item gets its parent before its own PostDeserialise call, which may walk up to
			// this layer.
			foreach( GMRItem i in this.assets )
			{
				i.parent = this;
				i.PostDeserialise( _project );
			}
			// Inheritance is refreshed only after all items are set up, because UpdateInheritance
			// recurses into each of them.
			UpdateInheritance();

			// Patch back id references
			parent?.m_refPatchList.AddRange( m_refPatchList );

			// Remove any bad elements.
			RemoveBadReferences();
		}

		/// <summary>
		/// Sets the child collections owner to 'this'.
		/// </summary>
		protected override void SetIChangeableOwners()
		{
			base.SetIChangeableOwners();
			if( this.assets != null ) this.assets.Owner = this;
		}

		/// <summary>
		/// Call PostRestore on child items.
		/// </summary>
		public override void Restore()
		{
			foreach( GMRItem i in this.assets )
				i.Restore();
			base.Restore();
		}

		/// <summary>
		/// Mark all child items as deleted.
		/// </summary>
		public override void Delete()
		{
			foreach( GMRItem i in this.assets )
				i.Delete();
			base.Delete();
		}

		/// <summary>
		/// Indicates whether the resource contains children
		/// </summary>
		/// <returns></returns>
		public override bool ContainsChildren()
		{
			// Returns false even though the layer holds items; those are reported as sub-resources
			// instead.
			return false;
		}

		/// <summary>
		/// Indicates whether the containers children are sub resources
		/// </summary>
		/// <returns></returns>
		public override bool ContainsSubResources()
		{
			return true;
		}

		/// <summary>
		/// Returns the contained resources
		/// </summary>
		public override IEnumerable<ResourceBase> GetResources( ContainerSortDelegate _sort, bool _recursive )
		{
			// Layers first...
			List<ResourceBase> resLayers = new List<ResourceBase>();
			foreach( GMRLayer l in layers )
			{
				resLayers.Add( l );
				if( _recursive )
					resLayers.AddRange( l.GetResources( _sort, _recursive ) );
			}

			// ...then items
			List<ResourceBase> resAssets = new List<ResourceBase>();
			foreach( GMRItem item in assets )
				resAssets.Add( item );

			// Layers and their recursive contents come first, then this layer's items, and the
			// caller's sort is applied to the combined sequence.
			return _sort( resLayers.Concat( resAssets ) );
		}

		/// <summary>
		/// Returns a resource by name from the container. Returns false if the resource isn't present.
		/// </summary>
		/// <param name="_resourceName">Name of the resource to return</param>
		/// <param name="_resourcePath">The path to the resource if specified (will not be specified here)</param>
		/// <param name="_recursive">True if the search should recursively traverse sub containers</param>
		/// <param name="_res">The returned resource</param>
		/// <returns>true if the resource is in the container.</returns>
		public override bool GetResource( string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res )
		{
			// Check self
			if( _resourceName == this.name ) { _res = this; return true; }

			// Check items
			GMRItem item = assets.Find( x => x.name == _resourceName );
			if( item != null ) { _res = item; return true; }

			// Check layers of assets
			foreach( GMRLayer l in layers )
			{
				if( _resourceName == l.name ) { _res = l; return true; }
				// A failed recursive lookup sets _res to null, so the loop carries on and _res is
				// reset after it anyway.
				if( _recursive && l.GetResource( _resourceName, _resourcePath, _recursive, out _res ) ) return true;
			}

			// Didn't find it
			_res = null;
			return false;
		}

		internal override void RemoveDeletedItem( GMRItem _item )
		{
			// Remove mutates the list in place, which raises no change, so the list is reassigned
			// to itself to force a notification.
			if( _item != null && assets.Remove( _item ) )
				assets = assets; // kick the inspector
		}
	}
}
