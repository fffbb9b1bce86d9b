/*
 * A room layer holding a tile map drawn with a tile set, shifted by an x and y offset. The tile
 * set and the offsets read through to an inherited GMRTileLayer while inheritLayerSettings is on.
 * Tiles are always read from this layer's own map, with no read-through, although writing tiles
 * still breaks inheritance. Two relays turn changes into layer changes: the map's OnChange becomes
 * "tiles.tilemap", and a watcher on the tile set becomes "tilesetView." plus the changed property.
 * The setters keep these handlers on the current map and tile set, and Finalise attaches them
 * again after loading.
 */
namespace SolbeTec.ResourcesJUN23;

using System.Runtime.Serialization;
using GMSCLibrary23;
using SolbeTec.Inspector23;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

[DataContract]
public class GMRTileLayer : GMRLayer
{
    private GMTileSet mTilesetRes = null;
    private TileMap mTiles = new TileMap(0, 0);
    private int mX = 0;
    private int mY = 0;

    private GMRTileLayer inheritedTileLayer => inheritedLayer as GMRTileLayer;

    /// <summary>
    /// This goes through the tilesetId getter, so the tile size below follows inheritance.
    /// </summary>
    private GMTileSet tileset => tilesetId;

    public GMRTileLayer()
    {
        version = new SerialiseVersion(1, 1);
    }

    /// <summary>
    /// The JSON is parsed and resourceVersion is overwritten with this instance's value, and every
    /// other field is left as is. Input that is not a JSON object makes JObject.Parse throw.
    /// </summary>
    public override string Upgrade(string _object)
    {
        JObject obj1 = JObject.Parse(_object);
        obj1["resourceVersion"] = resourceVersion;
        return JsonConvert.SerializeObject(obj1, JSONSerialiseInfo.DefaultSettings);
    }

    [DataMember]
    [CanInherit]
    [InspectableAssetRef(typeof(GMTileSet), "Inspector_AssetRefFW", Sticky = true, Order = 2)]
    [JsonConverter(typeof(ResourceLinkConverter))]
    [GMSCSymbolicLink(typeof(FastSerialisation.ResourceSymbolicLink))]
    public GMTileSet tilesetId
    {
        get
        {
            if (!this.inheritLayerSettings || (this.inheritedTileLayer == null))
                return this.GetValue<GMTileSet>(this.mTilesetRes, nameof (tilesetId));
            return this.inheritedTileLayer.tilesetId;
        }
        set
        {
            if (this.inheritedTileLayer != null)
                this.BreakInheritance(false);
            // While loading, converting or with events suppressed, the tile set watcher is not
            // moved. Only loading also runs UpdateResourceReference, before the plain store into
            // the same field.
            if (ProjectInfo.IsLoading || (ProjectInfo.Converting || this.EventsSuppressed))
            {
                if (ProjectInfo.IsLoading)
                    this.UpdateResourceReference<GMTileSet>(value, ref this.mTilesetRes, nameof(tilesetId));
                this.SetValueAndThrowChange<GMTileSet>(value, ref this.mTilesetRes, nameof(tilesetId));
            }
            else
            {
                // Inheritance is already broken here, so the getter returns this layer's own tile
                // set. The watcher is taken off the old one before the swap and put on the new one
                // after it.
                this.tilesetId?.StopWatchingForChange(new ChangedEventCallback(this.TileSetViewChanged));
                this.UpdateResourceReference<GMTileSet>(value, ref this.mTilesetRes, nameof(tilesetId));
                this.tilesetId?.StartWatchingForChange(new ChangedEventCallback(this.TileSetViewChanged));
            }
        }
    }

    [DataMember]
    [CanInherit]
    [Inspectable("Inspector_Offset", Category = "Inspector_Category_Properties", FieldName = "Inspector_Field_X", Order = 100)]
    public int x
    {
        get => this.inheritLayerSettings && this.inheritedTileLayer != null ? this.inheritedTileLayer.x : this.GetValue<int>(this.mX, nameof (x));
        set
        {
            if (this.inheritedTileLayer != null)
                this.BreakInheritance(false);
            this.SetValueAndThrowChange<int>(value, ref this.mX, nameof (x));
        }
    }

    [DataMember]
    [CanInherit]
    [Inspectable("Inspector_Offset", Category = "Inspector_Category_Properties", FieldName = "Inspector_Field_Y", Order = 110)]
    public int y
    {
        get => this.inheritLayerSettings && this.inheritedTileLayer != null ? this.inheritedTileLayer.y : this.GetValue<int>(this.mY, nameof (y));
        set
        {
            if (this.inheritedTileLayer != null)
                this.BreakInheritance(false);
            this.SetValueAndThrowChange<int>(value, ref this.mY, nameof (y));
        }
    }

    [DataMember]
    [InspectableIgnore]
    [CanInherit]
    public TileMap tiles
    {
        get => this.GetValue<TileMap>(this.mTiles, "tiles");
        set
        {
            if (this.inheritedTileLayer != null)
                this.BreakInheritance(false);
            // The handler is moved from the old map to the new one, so only the current map raises
            // "tiles.tilemap".
            if (this.tiles != null)
                this.tiles.OnChange -= new TileMapChanged(this.TileMapChange);
            this.SetValueAndThrowChange<TileMap>(value, ref this.mTiles, nameof (tiles));
            if (this.tiles != null)
                this.tiles.OnChange += new TileMapChanged(this.TileMapChange);
        }
    }

    private void TileMapChange(TileMap _sender) => this.Throw_Change("tiles.tilemap");

    /// <summary>
    /// This reads 0 when no tile set is assigned; the height below works the same way.
    /// </summary>
    [InspectableIgnore]
    public int prevTileWidth => this.tileset != null ? this.tileset.tileWidth : 0;

    [InspectableIgnore]
    public int prevTileHeight => this.tileset != null ? this.tileset.tileHeight : 0;

    private void TileSetViewChanged(object _sender, string _property) => this.Throw_Change("tilesetView." + _property);

    public override void PostDeserialise(GMProject _project)
    {
        base.PostDeserialise(_project);
        // Inheritance is rebuilt before the patch list is handed on and before bad references are
        // removed.
        this.UpdateInheritance();
        this.parent?.m_refPatchList.AddRange(this.m_refPatchList);
        // The owner is set on the field directly, bypassing GetValue.
        this.mTiles.Owner = this;
        this.RemoveBadReferences();
    }

    public override void Finalise()
    {
        base.Finalise();
        // Loading skipped the watcher in the tileset setter, so it is attached here; the tiles
        // handler the setter may already have attached is taken off first, so it is attached once.
        this.tilesetId?.StartWatchingForChange(new ChangedEventCallback(this.TileSetViewChanged));
        // A layer with no tiles still keeps the tile set watcher attached above.
        if (this.tiles == null)
            return;
        this.tiles.OnChange -= new TileMapChanged(this.TileMapChange);
        this.tiles.OnChange += new TileMapChanged(this.TileMapChange);
        this.tiles.Owner = this;
    }
}
