/*
 * A room tile layer holding a tile map, a tileset reference and an x/y offset, each of which is
 * read from the inherited tile layer while inheritLayerSettings is set. Changes from two sources
 * are relayed as the layer's own notifications: tile map edits become "tiles.tilemap" and tileset
 * changes become "tilesetView." plus the property name. Finalise attaches both subscriptions, and
 * the setters move them whenever the tileset or tile map is replaced.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using GMSCLibrary23;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolbeTec.Inspector23;
using static SolbeTec.ResourcesAUG23.GMTileSet;

namespace SolbeTec.ResourcesAUG23
{
	[DataContract]
	public class GMRTileLayer : GMRLayer
	{
		/// <summary>
		/// Starts as an empty 0×0 map so a new layer has a map before anything is loaded.
		/// </summary>
		TileMap mTiles = new TileMap(0, 0);
		private GMTileSet mTilesetRes = null;
		private int mX = 0;
		private int mY = 0;

		// Convenience conversion from inherited asset to derived asset type
		private GMRTileLayer inheritedTileLayer { get { return inheritedLayer as GMRTileLayer; } }
		//
		// Overriding property to extend inheritance to a tileset
		//
		[DataMember]
		[CanInherit]
		[InspectableAssetRef(typeof(GMTileSet), nameof(Inspector_AssetRefFW), Sticky = true, Order = 2)]
		[JsonConverter(typeof(ResourceLinkConverter))]
		[SymbolicLink(typeof(FastSerialisation.ResourceSymbolicLink))]
		public GMTileSet tilesetId
		{
			get 
			{
				if (!inheritLayerSettings || inheritedTileLayer == null)
				{
					return this.GetValue(mTilesetRes);
				}
				return inheritedTileLayer.tilesetId;
			}
			set
			{
				if (inheritedTileLayer != null) { BreakInheritance(); }
				// While loading, converting or with events suppressed, the tileset is stored
				// without moving the TileSetViewChanged subscription; Finalise attaches it for the
				// loaded tileset.
				if (ProjectInfo.IsLoading || ProjectInfo.Converting || EventsSuppressed)
				{
					// During loading the reference is updated first and then also set through
					// SetValueAndThrowChange; conversion and suppressed events use only the
					// latter.
					if (ProjectInfo.IsLoading)
					{
						this.UpdateResourceReference(value, ref mTilesetRes);
					}
					this.SetValueAndThrowChange(value, ref mTilesetRes);
				}
				else
				{
					// The watch is removed from the tileset tilesetId returns now, which may be
					// the inherited one, before the field changes, so the old tileset stops
					// sending tilesetView changes.
					var currentTileset = tilesetId;
					if(currentTileset != null)
						currentTileset.StopWatchingForChange(TileSetViewChanged);
					this.UpdateResourceReference(value, ref mTilesetRes);

					// Re-read after the update so the new effective tileset is the one being
					// watched.
					currentTileset = tilesetId;
					if(currentTileset != null)
						currentTileset.StartWatchingForChange(TileSetViewChanged);
				}
			}
		}

		//
		// Position inheritance. 
		//
		[DataMember]
		[CanInherit]
		[Inspectable(nameof(Inspector_Offset), FieldName = IField.X, Category = nameof(Inspector_Category_Properties), Order = 100)]
		public int x
		{
			get 
			{
				if (!inheritLayerSettings || inheritedTileLayer == null)
				{
					return this.GetValue(mX);
				}
				return inheritedTileLayer.x;
			}
			set
			{
				if (inheritedTileLayer != null) { BreakInheritance(); }
				this.SetValueAndThrowChange(value, ref mX);
			}
		}

		[DataMember]
		[CanInherit]
		[Inspectable(nameof(Inspector_Offset), FieldName = IField.Y, Category = nameof(Inspector_Category_Properties), Order = 110)]
		public int y
		{
			get 
			{
				if (!inheritLayerSettings || inheritedTileLayer == null)
				{
					return this.GetValue(mY);
				}
				return inheritedTileLayer.y;
			}
			set
			{
				if (inheritedTileLayer != null) { BreakInheritance(); }
				this.SetValueAndThrowChange(value, ref mY);
			}
		}

		[DataMember]
		[InspectableIgnore]
		[CanInherit]
		public TileMap tiles
		{
			get { return GetValue(mTiles); }
			set
			{
				// The handler is detached from the outgoing map and attached to the incoming one,
				// so only the current map raises tiles.tilemap; a null map is simply not
				// subscribed.
				if (inheritedTileLayer != null) { BreakInheritance(); }
				if (tiles != null) { tiles.OnChange -= TileMapChange; }
				this.SetValueAndThrowChange(value, ref mTiles);
				if (tiles != null) { tiles.OnChange += TileMapChange; }
			}
		}
		private void TileMapChange(TileMap _sender)
		{
			Throw_Change(nameof(tiles) + '.' + nameof(TileMap.tilemap));
		}

		/// <summary>
		/// 0 when no tileset is set, otherwise the tile size of the tileset read through the
		/// possibly inherited tilesetId; prevTileHeight works the same way.
		/// </summary>
		[InspectableIgnore]
		public int prevTileWidth => tileset != null ? tileset.tileWidth : 0;

		[InspectableIgnore]
		public int prevTileHeight => tileset != null ? tileset.tileHeight : 0;

		private GMTileSet tileset { get => tilesetId; }

		private void TileSetViewChanged(object _sender, string _property)
		{
			Throw_Change("tilesetView." + _property);
		}

		public GMRTileLayer()
		{
			version = new SerialiseVersion(1, 1); // force upgrade to add x & y props
		}

		public override string Upgrade(string _object)
		{
			// Only overwrites resourceVersion with this layer's current value and re-serialises
			// with the default settings; every other field passes through as parsed.
			var jsonObject = JObject.Parse(_object);
			jsonObject["resourceVersion"] = resourceVersion;
			return JsonConvert.SerializeObject(jsonObject, JSONSerialiseInfo.DefaultSettings);
		}

		public override void PostDeserialise(GMProject _project)
		{
			// After the base load it resolves inheritance, passes pending reference patches to the
			// parent, makes this layer the owner of its map, then removes bad references.
			base.PostDeserialise(_project);
			UpdateInheritance();
			parent?.m_refPatchList.AddRange(m_refPatchList);
			mTiles.Owner = this;
			RemoveBadReferences();
		}
		public override void Finalise()
		{
			base.Finalise();
			var currentTileset = tilesetId;
			if (currentTileset != null)
			{
				currentTileset.StartWatchingForChange(TileSetViewChanged);
			}
			if (tiles != null)
			{
				// Removing before adding keeps a repeated Finalise from subscribing TileMapChange
				// twice.
				tiles.OnChange -= TileMapChange;
				tiles.OnChange += TileMapChange;
				tiles.Owner = this;
			}
		}
	}

}
