/*
 * Models a room tile layer that holds a tileset link, an x/y offset and a tile map, and can take
 * these from an inherited tile layer. The tileset setter watches the tileset and forwards its
 * changes as "tilesetView.<property>"; while loading, converting or with events suppressed, it
 * only stores the value. Changes inside the tile map are raised as "tiles.tilemap".
 * PostDeserialise sets up inheritance and the map's owner after loading, and Finalise connects
 * both change handlers.
 */
using GMSCLibrary23;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;
using SolbeTec.ResourcesNOV23;

namespace SolbeTec.ResourcesNOV23
{
	[DataContract]
	public class GMRTileLayer : GMRLayer
	{
		private GMRTileLayer inheritedTileLayer => inheritedLayer as GMRTileLayer;

		/// <summary>
		/// New layers start at version 1.1.
		/// </summary>
		public GMRTileLayer() { version = new(1, 1); }
		public override string Upgrade(string _object)
		{
			// The JSON is parsed, only resourceVersion is replaced with this layer's current
			// value, and the rest is written back with the default serialiser settings.
			JObject jo = JObject.Parse(_object);
			jo["resourceVersion"] = resourceVersion;
			return JsonConvert.SerializeObject(jo, JSONSerialiseInfo.DefaultSettings);
		}

		private GMTileSet mTilesetRes;
		[DataMember]
		[CanInherit]
		[InspectableAssetRef(typeof(GMTileSet), "Inspector_AssetRefFW", Sticky = true, Order = 2)]
		[JsonConverter(typeof(ResourceLinkConverter))]
		[GMSCSymbolicLink(typeof(SolbeTec.ResourcesNOV23.FastSerialisation.ResourceSymbolicLink))]
		public GMTileSet tilesetId
		{
			get => inheritLayerSettings && inheritedTileLayer != null
				? inheritedTileLayer.tilesetId
				: GetValue(mTilesetRes);
			set
			{
				// Every setter here passes false to BreakInheritance, unlike the sprite item's
				// setters.
				if (inheritedTileLayer != null) BreakInheritance(false);

				// if the project is loading or converting or g events are supressed then just 
				// overwrite the tileset with no respect for any handling of old tilesets
				if (ProjectInfo.IsLoading || ProjectInfo.Converting || EventsSuppressed)
				{
					// Only while loading is UpdateResourceReference also run before the value is
					// stored.
					if (ProjectInfo.IsLoading) this.UpdateResourceReference(value, ref mTilesetRes);
					SetValueAndThrowChange(value, ref mTilesetRes);
				}
				else
				{
					// The handler is removed from the current tileset before the reference changes
					// and added to the new one after, so the layer stops hearing from the tileset
					// it left.
					tilesetId?.StopWatchingForChange(TileSetViewChanged);
					this.UpdateResourceReference(value, ref mTilesetRes);
					tilesetId?.StartWatchingForChange(TileSetViewChanged);
				}
				
			}
		}

		private int mX;
		[DataMember]
		[CanInherit]
		[Inspectable("Inspector_Offset", FieldName = "Inspector_Field_X", Category = "Inspector_Category_Properties", Order = 100)]
		public int x
		{
			get => inheritLayerSettings && inheritedTileLayer != null
				? inheritedTileLayer.x
				: GetValue(mX);
			set
			{
				if (inheritedTileLayer != null) BreakInheritance(false);
				SetValueAndThrowChange(value, ref mX);
			}
		}
		private int mY;
		[DataMember]
		[CanInherit]
		[Inspectable("Inspector_Offset", FieldName = "Inspector_Field_Y", Category = "Inspector_Category_Properties", Order = 110)]
		public int y
		{
			get => inheritLayerSettings && inheritedTileLayer != null
				? inheritedTileLayer.y
				: GetValue(mY);
			set
			{
				if (inheritedTileLayer != null) BreakInheritance(false);
				SetValueAndThrowChange(value, ref mY);
			}
		}

		private TileMap mTiles = new TileMap(0, 0);
		[DataMember]
		[InspectableIgnore]
		[CanInherit]
		public TileMap tiles
		{
			// Unlike x and y, the getter always returns this layer's own map, even though the
			// property is marked CanInherit.
			get => GetValue(mTiles);
			set
			{
				if (inheritedTileLayer != null) BreakInheritance(false);
				// TileMapChange is taken off the old map and put on the new one, so only the
				// current map raises "tiles.tilemap".
				if (tiles != null) tiles.OnChange -= TileMapChange;
				SetValueAndThrowChange(value, ref mTiles);
				if (tiles != null) tiles.OnChange += TileMapChange;				
			}
		}
		private void TileMapChange(TileMap _sender)
		{
			Throw_Change("tiles.tilemap");
		}

		[InspectableIgnore]
		public int prevTileWidth => tileset == null ? 0 : tileset.tileWidth;
		[InspectableIgnore]
		public int prevTileHeight => tileset == null ? 0 : tileset.tileHeight;
		
		// NOTE, this isn't a CanInherit setting since it comes from the tileset, which will follow inheritance of its own
		private GMTileSet tileset => tilesetId;
		private void TileSetViewChanged(object _sender, string _property)
		{
			Throw_Change("tilesetView." + _property);
		}

		public override void PostDeserialise(GMProject _project)
		{
			base.PostDeserialise(_project);
			// Inheritance is updated before the patches are passed to the parent and before bad
			// references are removed.
			UpdateInheritance();
			parent?.m_refPatchList.AddRange(m_refPatchList);
			// The owner is set on the field directly, so this does not go through the tiles
			// setter.
			mTiles.Owner = this;
			RemoveBadReferences();
		}

		public override void Finalise()
		{
			base.Finalise();
			var ts = tilesetId;
			ts?.StartWatchingForChange(TileSetViewChanged);
			if (tiles != null)
			{
				// Removing before adding keeps a single subscription when Finalise runs more than
				// once or the setter has already subscribed.
				tiles.OnChange -= TileMapChange;
				tiles.OnChange += TileMapChange;
				tiles.Owner = this;
			}
		}
	}
}
