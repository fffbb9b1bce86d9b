/*
 * Holds a room layer of tiles: a tileset reference, an offset and a TileMap, where the tileset and
 * the offset can be read from a parent tile layer. The layer relays changes of its tile map as
 * tiles.tilemap and changes of its tileset as tilesetView.<property>. Finalise and the tiles
 * setter attach those handlers. PostDeserialise resolves inheritance, hands pending reference
 * patches to the parent and removes bad references.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using GMSCLibrary23;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolbeTec.Inspector;
using SolbeTec.Resources.FastSerialisation;

namespace SolbeTec.Resources
{
    /// <summary>
    /// This class represents the information required to create a instance layer of tiles in a room.
    /// </summary>
    [DataContract]
    public class GMRTileLayer : GMRLayer
    {
        private GMRTileLayer inheritedTileLayer => inheritedLayer as GMRTileLayer;

        private GMTileSet tileset => tilesetId;

        /// <summary>
        /// Starts as a TileMap built with 0, 0, so the field is set before any data is read.
        /// </summary>
        private TileMap mTiles = new TileMap(0, 0);

        public GMRTileLayer() : base()
        {
            version = new SerialiseVersion(1, 1);
        }

        /// <summary>
        /// Parses the stored JSON, overwrites its resourceVersion with this layer's current value
        /// and writes it back with the default settings; no other field is touched.
        /// </summary>
        public override string Upgrade(string _object)
        {
            JObject tmp = JObject.Parse(_object);
            tmp["resourceVersion"] = resourceVersion;
            return JsonConvert.SerializeObject(tmp, JSONSerialiseInfo.DefaultSettings);
        }

        private GMTileSet mTilesetRes;
        [DataMember, CanInherit, Newtonsoft.Json.JsonConverter(typeof(ResourceLinkConverter)), InspectableAssetRef(typeof(GMTileSet), GMD_Strings.Inspector_AssetRefFW, Sticky = true, Order=2), GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
        public GMTileSet tilesetId {
            get => (inheritLayerSettings && (inheritedTileLayer != null)) ? inheritedTileLayer.tilesetId : this.GetValue(mTilesetRes);
            set
            {
                if (inheritedTileLayer != null)
                    BreakInheritance(false);

                // While loading, converting or with events suppressed, no tileset watcher is
                // moved. During loading the reference is updated first, and in all three cases the
                // value is then stored through the change-raising path.
                if (ProjectInfo.IsLoading || ProjectInfo.Converting || EventsSuppressed)
                {
                    if (ProjectInfo.IsLoading)
                        this.UpdateResourceReference(value, ref mTilesetRes);

                    this.SetValueAndThrowChange(value, ref mTilesetRes);
                }
                else
                {
                    // Read through the getter, so this can be the inherited layer's tileset. Its
                    // watcher is removed before the reference changes, so the replaced tileset
                    // stops relaying.
                    GMTileSet oldValue = tilesetId;
                    
                    if (oldValue != null)
                        oldValue.StopWatchingForChange(TileSetViewChanged);

                    this.UpdateResourceReference(value, ref mTilesetRes);

                    // Read back after the update, so the watcher goes on the tileset that the
                    // layer now reports.
                    GMTileSet tileset = tilesetId;
                    if (tileset != null)
                        tileset.StartWatchingForChange(TileSetViewChanged);
                }
            }
        }

        private int mX = 0;
        [DataMember, CanInherit, Inspectable(GMD_Strings.Inspector_Offset, FieldName = GMD_Strings.Inspector_Field_X, Category = GMD_Strings.Inspector_Category_Properties, Order=100)]
        public int x {
            get => (inheritLayerSettings && (inheritedTileLayer != null)) ? inheritedTileLayer.x : this.GetValue(mX);
            set
            {
                if (inheritedTileLayer != null)
                    BreakInheritance(false);

                this.SetValueAndThrowChange(value, ref mX);
            }
        }

        private int mY = 0;
        [DataMember, CanInherit, Inspectable(GMD_Strings.Inspector_Offset, FieldName = GMD_Strings.Inspector_Field_Y, Category = GMD_Strings.Inspector_Category_Properties, Order=110)]
        public int y {
            get => (inheritLayerSettings && (inheritedTileLayer != null)) ? inheritedTileLayer.y : this.GetValue(mY);
            set
            {
                if (inheritedTileLayer != null)
                    BreakInheritance(false);

                this.SetValueAndThrowChange(value, ref mY);
            }
        }

        [DataMember, CanInherit, InspectableIgnore]
        public TileMap tiles {
            // Unlike the other inheritable values, this getter never consults the inherited layer.
            get => this.GetValue(mTiles);
            set
            {
                if (inheritedTileLayer != null)
                    this.BreakInheritance(false);

                // The handler moves from the old map to the new one, so only the current map
                // raises tiles.tilemap.
                if (this.tiles != null)
                    tiles.OnChange -= TileMapChange;

                this.SetValueAndThrowChange(value, ref mTiles);

                if (this.tiles != null)
                    tiles.OnChange += TileMapChange;
            }
        }

        private void TileMapChange(TileMap _sender)
        {
            Throw_Change("tiles.tilemap");
        }

        [InspectableIgnore]
        public int prevTileWidth {
            // Taken from the effective tileset, which may be inherited; 0 when there is none.
            get => tileset?.tileWidth ?? 0;
        }

        [InspectableIgnore]
        public int prevTileHeight {
            get => tileset?.tileHeight ?? 0;
        }

        void TileSetViewChanged(object _sender, string _property)
        {
            Throw_Change("tilesetView." + _property);
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);

            // Inheritance is resolved right after reading, before the patch list goes to the
            // parent and bad references are removed.
            this.UpdateInheritance();
            parent?.m_refPatchList.AddRange(m_refPatchList);

            mTiles.Owner = this;

            RemoveBadReferences();
        }

        public override void Finalise()
        {
            base.Finalise();

            GMTileSet tileset = tilesetId;
            if (tileset != null)
                tileset.StartWatchingForChange(TileSetViewChanged);

            if (tiles != null)
            {
                // Removing the handler before adding it keeps a single TileMapChange subscription,
                // even if the tiles setter already attached one or Finalise runs again.
                tiles.OnChange -= TileMapChange;
                tiles.OnChange += TileMapChange;
                tiles.Owner = this;
            }
        }
    }
}
