/*
 * Holds the editable settings of a tile set resource and plugs them into the model/controller/view
 * framework of its base class. The settings are the linked sprite, tile size, offsets and
 * separation, output borders and columns, tile count, texture group, animation data and a
 * macro-page tile map. Most properties read through GetConfigProperty and write through
 * SetConfigProperty. Each write is skipped while the model is locked or deleted, or when the value
 * is unchanged. Two child collections, auto tile sets and tile animation frames, are carried
 * through every lifecycle hook: copy, overwrite, registration, dirty checks, config deltas,
 * deletion, destruction and disposal. After load, Finalise resolves the sprite, fills missing
 * objects and sets child owners, while FixDeprecatedValues moves older stored fields into the
 * current ones.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
    [DataContract]
    public class GMTileSet_Model : GMResource_Model
    {
        #region COMPATIBILITY
        /// <summary>
        /// Version stamped onto new models by the parameterless and the id/manager constructors;
        /// the string is parsed again on every access rather than cached.
        /// </summary>
        internal static MVCVersion LatestMVCVersion { get { return MVCVersion.Parse("1.11"); } }
        #endregion


        #region MVC
        /// <summary>
        /// Both accessors create their object on first read through CreateController or CreateView
        /// near the end of the class, then cast it with "as", which yields null if the stored
        /// object is of some other type.
        /// </summary>
        public    GMTileSet_Controller        controller       
        {   get { if (m_controller == null) CreateController(); return m_controller as GMTileSet_Controller; }}
        public    GMTileSet_View              view       
        {   get { if (m_view == null) CreateView(); return m_view as GMTileSet_View; }}

        /// <summary>
        /// Reports the base model type, and parent returns this same instance rather than a
        /// separate object.
        /// </summary>
        public System.Type parentType { get { return typeof(GMResource_Model); } }
        public GMResource_Model parent { get { return this; } }
        #endregion

        #region PROPERTIES

        /// <summary>
        /// Plain field with no DataMember attribute, so the data contract serializer leaves it out,
        /// and assigning it raises no change event.
        /// </summary>
        public ImageRef ImageRef;

        #region sprite
        /// <summary>
        /// Resolved sprite view object; only its id in m_spriteId is a data member, and Finalise
        /// refills this field from spriteId after load.
        /// </summary>
        private GMSprite_View m_spriteView = null;
        public GMSprite_View spriteView
        {
            // The getter goes through GetConfigProperty with the field as its argument, while the
            // setter below writes the fields directly.
            get { return (GMSprite_View)GetConfigProperty("spriteView", m_spriteView); }
            set
            {
                // The guard compares against the current getter value, so assigning the view
                // already linked is a no-op with no event. A real change keeps m_spriteId in step,
                // using Guid.Empty when the view is cleared.
                if (m_locked == false && m_deleted == false && ComparePropertyValue(value, spriteView) == false)
                {
                    GMSprite_View oldView = m_spriteView;
                    m_spriteView = value;
                    m_spriteId = value != null ? value.id : Guid.Empty;
                    Dirty = true;
                    Throw_OnChange("spriteView");
                    // Both the previously linked and the newly linked sprite views are notified,
                    // old one first, so each can recompute its export state after the link moves;
                    // the sprite_no_export setter sends the same notification.
                    if (oldView != null)
                        oldView.ExportStateUpdated();
                    if (m_spriteView != null)
                        m_spriteView.ExportStateUpdated();
                }
            }
        }
        /// <summary>
        /// Forwards a change inside the linked sprite view under a nested name, for example a
        /// change of "name" is raised here as "spriteView.name"; nothing is raised once this model
        /// is deleted.
        /// </summary>
        void spriteViewChanged(object _sender, string _property)
        {
            if (m_deleted == false) Throw_OnChange("spriteView." + _property);
        }
        /// <summary>
        /// Clears the link through the setter, which also empties spriteId; while this model is
        /// locked or deleted the setter's guard makes this do nothing.
        /// </summary>
        void spriteViewDeleted(object _sender)
        {
            spriteView = null;
        }

        /// <summary>
        /// Serialized id of the linked sprite; this is what survives a save, and spriteView is
        /// looked up from it in Finalise.
        /// </summary>
        private Guid m_spriteId = Guid.Empty;
        [DataMember]
        public Guid spriteId
        {
            // Setting the id alone does not change spriteView; the view is only resolved from the
            // id when Finalise runs.
            get { return (Guid)GetConfigProperty("spriteId", m_spriteId); }
            set
            {
                if (m_locked == false && m_deleted == false && ComparePropertyValue(value, spriteId) == false)
                {
                    SetConfigProperty<Guid>("spriteId", value, ref m_spriteId);
                    Throw_OnChange("spriteId");
                }
            }
        }
        #endregion sprite

        #region tilewidth
        /// <summary>
        /// Tile width and height both default to 16; offsets and separations below default to 0.
        /// </summary>
        private int m_tilewidth = 16;
        [DataMember]
        public int tilewidth
        {
            // The value read here can depend on the active configuration, since it comes from
            // GetConfigProperty; the cast requires the stored object to be an int.
            get { return (int)GetConfigProperty("tilewidth", m_tilewidth); }
            set
            {
                // Writes are dropped silently while the model is locked or deleted, or when
                // ComparePropertyValue finds the new value equal to the current one. Only a real
                // change reaches SetConfigProperty and raises the change event named after the
                // property.
                if (m_locked == false && m_deleted == false && ComparePropertyValue(value, tilewidth) == false)
                {
                    SetConfigProperty<int>("tilewidth", value, ref m_tilewidth);
                    Throw_OnChange("tilewidth");
                }
            }
        }
        #endregion 

        #region tileheight
        private int m_tileheight = 16;
        [DataMember]
        public int tileheight
        {
            get { return (int)GetConfigProperty("tileheight", m_tileheight); }
            set
            {
                if (m_locked == false && m_deleted == false && ComparePropertyValue(value, tileheight) == false)
                {
                    SetConfigProperty<int>("tileheight", value, ref m_tileheight);
                    Throw_OnChange("tileheight");
                }
            }
        }
        #endregion 

        #region tilexoff
        /// <summary>
        /// Offset of the first tile, horizontal here and vertical in tileyoff below; both start at
        /// 0.
        /// </summary>
        private int m_tilexoff = 0;
        [DataMember]
        public int tilexoff
        {
            get { return (int)GetConfigProperty("tilexoff", m_tilexoff); }
            set
            {
                if (m_locked == false && m_deleted == false && ComparePropertyValue(value, tilexoff) == false)
                {
                    SetConfigProperty<int>("tilexoff", value, ref m_tilexoff);
                    Throw_OnChange("tilexoff");
                }
            }
        }
        #endregion 

        #region tileyoff
        private int m_tileyoff = 0;
        [DataMember]
        public int tileyoff
        {
            get { return (int)GetConfigProperty("tileyoff", m_tileyoff); }
            set
            {
                if (m_locked == false && m_deleted == false && ComparePropertyValue(value, tileyoff) == false)
                {
                    SetConfigProperty<int>("tileyoff", value, ref m_tileyoff);
                    Throw_OnChange("tileyoff");
                }
            }
        }
        #endregion 

        #region tilehsep
        /// <summary>
        /// Gap between neighbouring tiles, horizontal here and vertical in tilevsep below; both
        /// start at 0.
        /// </summary>
        private int m_tilehsep = 0;
        [DataMember]
        public int tilehsep
        {
            get { return (int)GetConfigProperty("tilehsep", m_tilehsep); }
            set
            {
                if (m_locked == false && m_deleted == false && ComparePropertyValue(value, tilehsep) == false)
                {
                    SetConfigProperty<int>("tilehsep", value, ref m_tilehsep);
                    Throw_OnChange("tilehsep");
                }
            }
        }
        #endregion 

        #region tilevsep
        private int m_tilevsep = 0;
        [DataMember]
        public int tilevsep
        {
            get { return (int)GetConfigProperty("tilevsep", m_tilevsep); }
            set
            {
                if (m_locked == false && m_deleted == false && ComparePropertyValue(value, tilevsep) == false)
                {
                    SetConfigProperty<int>("tilevsep", value, ref m_tilevsep);
                    Throw_OnChange("tilevsep");
                }
            }
        }
        #endregion 

        #region sprite_no_export
        /// <summary>
        /// Starts as true for a new model.
        /// </summary>
        private bool m_sprite_no_export = true;
        [DataMember]
        public bool sprite_no_export
        {
            get { return (bool)GetConfigProperty("sprite_no_export", m_sprite_no_export); }
            set
            {
                if (m_locked == false && m_deleted == false && ComparePropertyValue(value, sprite_no_export) == false)
                {
                    SetConfigProperty<bool>("sprite_no_export", value, ref m_sprite_no_export);
                    Throw_OnChange("sprite_no_export");
                    // The linked sprite view, if any, is told to re-evaluate its export state with
                    // the new flag value.
                    if (spriteView != null)
                        spriteView.ExportStateUpdated();
                }
            }
        }
        #endregion 

        #region textureGroupId
        /// <summary>
        /// The only property here marked Configurable. FixDeprecatedValues and PatchProperty fill
        /// it per configuration from older index-based texture group data.
        /// </summary>
        private Guid m_textureGroupId = Guid.Empty;
        [DataMember]
        [Configurable("textureGroupId")]
        public Guid textureGroupId
        {
            get { return (Guid)GetConfigProperty("textureGroupId", m_textureGroupId); }
            set
            {
                if (m_locked == false && m_deleted == false && ComparePropertyValue(value, textureGroupId) == false)
                {
                    SetConfigProperty<Guid>("textureGroupId", value, ref m_textureGroupId);
                    Throw_OnChange("textureGroupId");
                }
            }
        }
        #endregion 

        #region out_tilehborder
        /// <summary>
        /// Output border defaults are 2 horizontally and vertically, and out_columns starts at 1.
        /// </summary>
        private int m_out_tilehborder = 2;
        [DataMember]
        public int out_tilehborder
        {
            get { return (int)GetConfigProperty("out_tilehborder", m_out_tilehborder); }
            set
            {
                if (m_locked == false && m_deleted == false && ComparePropertyValue(value, out_tilehborder) == false)
                {
                    SetConfigProperty<int>("out_tilehborder", value, ref m_out_tilehborder);
                    Throw_OnChange("out_tilehborder");
                }
            }
        }
        #endregion 

        #region out_tilevborder
        private int m_out_tilevborder = 2;
        [DataMember]
        public int out_tilevborder
        {
            get { return (int)GetConfigProperty("out_tilevborder", m_out_tilevborder); }
            set
            {
                if (m_locked == false && m_deleted == false && ComparePropertyValue(value, out_tilevborder) == false)
                {
                    SetConfigProperty<int>("out_tilevborder", value, ref m_out_tilevborder);
                    Throw_OnChange("out_tilevborder");
                }
            }
        }
        #endregion 

        #region out_columns
        private int m_out_columns = 1;
        [DataMember]
        public int out_columns
        {
            get { return (int)GetConfigProperty("out_columns", m_out_columns); }
            set
            {
                if (m_locked == false && m_deleted == false && ComparePropertyValue(value, out_columns) == false)
                {
                    SetConfigProperty<int>("out_columns", value, ref m_out_columns);
                    Throw_OnChange("out_columns");
                }
            }
        }
        #endregion 

        #region tile_count
        /// <summary>
        /// No initializer, so a new model starts with a tile count of 0.
        /// </summary>
        private int m_tile_count;
        [DataMember]
        public int tile_count
        {
            get { return (int)GetConfigProperty("tile_count", m_tile_count); }
            set
            {
                if (m_locked == false && m_deleted == false && ComparePropertyValue(value, tile_count) == false)
                {
                    SetConfigProperty<int>("tile_count", value, ref m_tile_count);
                    Throw_OnChange("tile_count");
                }
            }
        }
        #endregion

        #region auto_tile_sets
        /// <summary>
        /// The list setter has no equality guard. Every assignment made outside lock or delete
        /// stores the list and raises the event, even when the same list object is passed.
        /// </summary>
        private List<GMAutoTileSet_Model> m_auto_tile_sets = new List<GMAutoTileSet_Model>();
        [DataMember]
        public List<GMAutoTileSet_Model> auto_tile_sets
        {
            get { return (List<GMAutoTileSet_Model>)GetConfigProperty("auto_tile_sets", m_auto_tile_sets); }
            set
            {
                if (m_locked == false && m_deleted == false)
                {
                    SetConfigProperty<List<GMAutoTileSet_Model>>("auto_tile_sets", value, ref m_auto_tile_sets);
                    Throw_OnChange("auto_tile_sets");
                }
            }
        }
        #endregion 

        #region tile_animation_frames
        private List<GMTileAnimation_Model> m_tile_animation_frames = new List<GMTileAnimation_Model>();
        [DataMember]
        public List<GMTileAnimation_Model> tile_animation_frames
        {
            get { return (List<GMTileAnimation_Model>)GetConfigProperty("tile_animation_frames", m_tile_animation_frames); }
            set
            {
                if (m_locked == false && m_deleted == false)
                {
                    SetConfigProperty<List<GMTileAnimation_Model>>("tile_animation_frames", value, ref m_tile_animation_frames);
                    Throw_OnChange("tile_animation_frames");
                    // After the frames are replaced, the tile animation, when present, rebuilds
                    // its frame data from this model.
                    if (tile_animation != null)
                        tile_animation.RegenerateFrameData(this);
                }
            }
        }
        #endregion 

        #region tile_animation_speed
        private float m_tile_animation_speed = 15.0f;
        [DataMember]
        public float tile_animation_speed
        {
            get { return (float)GetConfigProperty("tile_animation_speed", m_tile_animation_speed); }
            set
            {
                if (m_locked == false && m_deleted == false && ComparePropertyValue(value, tile_animation_speed) == false)
                {
                    SetConfigProperty<float>("tile_animation_speed", value, ref m_tile_animation_speed);
                    Throw_OnChange("tile_animation_speed");
                }
            }
        }
        #endregion 

        #region tile_animation
        /// <summary>
        /// Reads and writes the field directly rather than through the config helpers. A change
        /// marks the model dirty but raises no change event.
        /// </summary>
        private TileAnimation m_tile_animation;
        [DataMember]
        public TileAnimation tile_animation
        {
            get { return m_tile_animation; }
            set
            {
                if (m_locked == false && m_deleted == false && ComparePropertyValue(value, tile_animation) == false)
                {
                    m_tile_animation = value;
                    Dirty = true;
                }
            }
        }
        #endregion 

        #region macroPageTiles
        /// <summary>
        /// Tile map whose callbacks, macroPageTileMapChanged and macroPageTileMapRestored, mark the
        /// model dirty and raise a change under this name. The id/manager constructor and Finalise
        /// start it as a 0 by 0 map.
        /// </summary>
        private TileMap m_macroPageTiles;
        [DataMember]
        public TileMap macroPageTiles
        {
            get { return (TileMap)GetConfigProperty("macroPageTiles", m_macroPageTiles); }
            set
            {
                if (m_locked == false && m_deleted == false && ComparePropertyValue(value, macroPageTiles) == false)
                {
                    SetConfigProperty<TileMap>("macroPageTiles", value, ref m_macroPageTiles);
                    Throw_OnChange("macroPageTiles");
                }
            }
        }
        #endregion 

        #region regen_tilemap
        /// <summary>
        /// Not a data member, so it is not serialized. Finalise sets it to true when it has to
        /// create a fresh tile animation, and each change marks the model dirty without raising an
        /// event.
        /// </summary>
        private bool m_regen_tilemap = false;
        public bool regen_tilemap
        {
            get { return m_regen_tilemap; }
            set
            {
                if (m_locked == false && m_deleted == false && ComparePropertyValue(value, regen_tilemap) == false)
                {
                    m_regen_tilemap = value;
                    Dirty = true;
                }
            }
        }
        #endregion 

        #endregion PROPERTIES

        #region CONSTRUCTORS
        /// <summary>
        /// Sets the model name and version but leaves tile_animation and macroPageTiles null;
        /// Finalise creates them when they are still missing.
        /// </summary>
        public  GMTileSet_Model( )
            : base()
        {
            m_modelName = "GMTileSet";
            m_mvcversion = LatestMVCVersion;

            LinkProperties();
        }

        /// <summary>
        /// Creates an empty animation and a 0 by 0 macro-page map through the property setters, so
        /// both writes pass the lock/delete guard and the config storage.
        /// </summary>
        public  GMTileSet_Model(Guid _id, ModelManager _pModelManager)
            : base(_id, _pModelManager)
        {
            m_modelName = "GMTileSet";
            m_mvcversion = LatestMVCVersion;
            tile_animation = new TileAnimation();
            macroPageTiles = new TileMap(0, 0);

            LinkProperties();
        }

        /// <summary>
        /// Passes the model to clone on to the base constructor and sets only the model name here
        /// afterwards.
        /// </summary>
        public  GMTileSet_Model(Guid _id, ModelManager _pModelManager, GMTileSet_Model _cloneModel )
            : base(_id, _pModelManager, _cloneModel)
        {
            m_modelName = "GMTileSet";
        }
        #endregion CONSTRUCTORS

        #region COPY, OVERWRITE and CLONE functions

        /// <summary>
        /// Copies every stored field from another tile set, raising a change event for a scalar
        /// field only when its value differs and _sendEvents is true. If _copyModel is not a tile
        /// set, only base.Copy has any effect. The two child lists are always replaced and, with
        /// events on, always announced whether or not they differ.
        /// </summary>
        public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
        {
            base.Copy(_copyModel, _sendEvents);

            GMTileSet_Model model = _copyModel as GMTileSet_Model;
            if (model != null)
            {
                if (m_spriteId != model.m_spriteId)
                {
                    m_spriteId = model.m_spriteId;
                    if (_sendEvents == true) Throw_OnChange("spriteId");
                }
                if (m_tilewidth != model.m_tilewidth)
                {
                    m_tilewidth = model.m_tilewidth;
                    if (_sendEvents == true) Throw_OnChange("tilewidth");
                }
                if (m_tileheight != model.m_tileheight)
                {
                    m_tileheight = model.m_tileheight;
                    if (_sendEvents == true) Throw_OnChange("tileheight");
                }
                if (m_tilexoff != model.m_tilexoff)
                {
                    m_tilexoff = model.m_tilexoff;
                    if (_sendEvents == true) Throw_OnChange("tilexoff");
                }
                if (m_tileyoff != model.m_tileyoff)
                {
                    m_tileyoff = model.m_tileyoff;
                    if (_sendEvents == true) Throw_OnChange("tileyoff");
                }
                if (m_tilehsep != model.m_tilehsep)
                {
                    m_tilehsep = model.m_tilehsep;
                    if (_sendEvents == true) Throw_OnChange("tilehsep");
                }
                if (m_tilevsep != model.m_tilevsep)
                {
                    m_tilevsep = model.m_tilevsep;
                    if (_sendEvents == true) Throw_OnChange("tilevsep");
                }
                if (m_sprite_no_export != model.m_sprite_no_export)
                {
                    m_sprite_no_export = model.m_sprite_no_export;
                    if (_sendEvents == true) Throw_OnChange("sprite_no_export");
                }
                if (m_textureGroupId != model.m_textureGroupId)
                {
                    m_textureGroupId = model.m_textureGroupId;
                    if (_sendEvents == true) Throw_OnChange("textureGroupId");
                }
                if (m_out_tilehborder != model.m_out_tilehborder)
                {
                    m_out_tilehborder = model.m_out_tilehborder;
                    if (_sendEvents == true) Throw_OnChange("out_tilehborder");
                }
                if (m_out_tilevborder != model.m_out_tilevborder)
                {
                    m_out_tilevborder = model.m_out_tilevborder;
                    if (_sendEvents == true) Throw_OnChange("out_tilevborder");
                }
                if (m_out_columns != model.m_out_columns)
                {
                    m_out_columns = model.m_out_columns;
                    if (_sendEvents == true) Throw_OnChange("out_columns");
                }
                if (m_tile_count != model.m_tile_count)
                {
                    m_tile_count = model.m_tile_count;
                    if (_sendEvents == true) Throw_OnChange("tile_count");
                }
                
                // The list is copied and each entry is then replaced by its clone, so this model
                // does not share child objects with the source; a null source list makes this list
                // null. For example, a source with 3 auto tile sets yields a new list of 3 fresh
                // clones.
                m_auto_tile_sets = model.m_auto_tile_sets != null ? new List<GMAutoTileSet_Model>(model.m_auto_tile_sets) : null;
                if (m_auto_tile_sets != null)
                {
                    // Deep-copy all the list
                    List<GMAutoTileSet_Model> keyCopyAutoTileSets = new List<GMAutoTileSet_Model>(m_auto_tile_sets);
                    // The loop bound comes from the snapshot, which has the same count as the list
                    // being written in place.
                    for (int Index0 = 0; Index0 < keyCopyAutoTileSets.Count; Index0++)
                        m_auto_tile_sets[Index0] = m_auto_tile_sets[Index0].Clone();
                }
                if (_sendEvents == true) Throw_OnChange("auto_tile_sets");
                
                m_tile_animation_frames = model.m_tile_animation_frames != null ? new List<GMTileAnimation_Model>(model.m_tile_animation_frames) : null;
                if (m_tile_animation_frames != null)
                {
                    // Deep-copy all the list
                    List<GMTileAnimation_Model> keyCopyTileAnimationFrames = new List<GMTileAnimation_Model>(m_tile_animation_frames);
                    for (int Index0 = 0; Index0 < keyCopyTileAnimationFrames.Count; Index0++)
                        m_tile_animation_frames[Index0] = m_tile_animation_frames[Index0].Clone();
                }
                if (_sendEvents == true) Throw_OnChange("tile_animation_frames");
                if (m_tile_animation_speed != model.m_tile_animation_speed)
                {
                    m_tile_animation_speed = model.m_tile_animation_speed;
                    if (_sendEvents == true) Throw_OnChange("tile_animation_speed");
                }
                // The tile animation object is taken by reference from the source, so both models
                // hold the same instance.
                if (m_tile_animation != model.m_tile_animation)
                {
                    m_tile_animation = model.m_tile_animation;
                    if (_sendEvents == true) Throw_OnChange("tile_animation");
                }
                // A reference check decides whether to copy. A new TileMap is then built from the
                // source map and assigned through the property setter, so the lock/delete guard
                // and config storage apply to this field.
                if (m_macroPageTiles != model.m_macroPageTiles)
                {
                    macroPageTiles = new TileMap(model.m_macroPageTiles);
                    if (_sendEvents == true) Throw_OnChange("macroPageTiles");
                }
            }
        }

        /// <summary>
        /// Brings this model in line with another, keeping existing child objects where ids match,
        /// and records each change into _changeList instead of raising events. Scalar fields are
        /// compared and recorded only when they differ.
        /// </summary>
        internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
        {
            base.OverwriteWithModel(_copyModel, _changeList);

            GMTileSet_Model model = _copyModel as GMTileSet_Model;
            if (model != null)
            {
                if (m_spriteId != model.m_spriteId)
                {
                    m_spriteId = model.m_spriteId;
                    _changeList.Add(new ModelPropertyChange(this, "spriteId"));
                }
                if (m_tilewidth != model.m_tilewidth)
                {
                    m_tilewidth = model.m_tilewidth;
                    _changeList.Add(new ModelPropertyChange(this, "tilewidth"));
                }
                if (m_tileheight != model.m_tileheight)
                {
                    m_tileheight = model.m_tileheight;
                    _changeList.Add(new ModelPropertyChange(this, "tileheight"));
                }
                if (m_tilexoff != model.m_tilexoff)
                {
                    m_tilexoff = model.m_tilexoff;
                    _changeList.Add(new ModelPropertyChange(this, "tilexoff"));
                }
                if (m_tileyoff != model.m_tileyoff)
                {
                    m_tileyoff = model.m_tileyoff;
                    _changeList.Add(new ModelPropertyChange(this, "tileyoff"));
                }
                if (m_tilehsep != model.m_tilehsep)
                {
                    m_tilehsep = model.m_tilehsep;
                    _changeList.Add(new ModelPropertyChange(this, "tilehsep"));
                }
                if (m_tilevsep != model.m_tilevsep)
                {
                    m_tilevsep = model.m_tilevsep;
                    _changeList.Add(new ModelPropertyChange(this, "tilevsep"));
                }
                if (m_sprite_no_export != model.m_sprite_no_export)
                {
                    m_sprite_no_export = model.m_sprite_no_export;
                    _changeList.Add(new ModelPropertyChange(this, "sprite_no_export"));
                }
                if (m_textureGroupId != model.m_textureGroupId)
                {
                    m_textureGroupId = model.m_textureGroupId;
                    _changeList.Add(new ModelPropertyChange(this, "textureGroupId"));
                }
                if (m_out_tilehborder != model.m_out_tilehborder)
                {
                    m_out_tilehborder = model.m_out_tilehborder;
                    _changeList.Add(new ModelPropertyChange(this, "out_tilehborder"));
                }
                if (m_out_tilevborder != model.m_out_tilevborder)
                {
                    m_out_tilevborder = model.m_out_tilevborder;
                    _changeList.Add(new ModelPropertyChange(this, "out_tilevborder"));
                }
                if (m_out_columns != model.m_out_columns)
                {
                    m_out_columns = model.m_out_columns;
                    _changeList.Add(new ModelPropertyChange(this, "out_columns"));
                }
                if (m_tile_count != model.m_tile_count)
                {
                    m_tile_count = model.m_tile_count;
                    _changeList.Add(new ModelPropertyChange(this, "tile_count"));
                }
                // Child lists are merged by id. A child already present is overwritten in place,
                // recording its own changes, and is kept; a new id brings in the incoming object
                // itself; children missing from the source drop out. For example, current {A,B}
                // and source {B',C} give {B updated from B', C}, in source order.
                if (model.m_auto_tile_sets != null)
                {
                    List<GMAutoTileSet_Model> keyCopyAutoTileSets = new List<GMAutoTileSet_Model>(model.m_auto_tile_sets.Count);
                    foreach (GMAutoTileSet_Model newModel in model.m_auto_tile_sets)
                    {
                        // The null-conditional makes the lookup yield null when this model has no
                        // list yet, so every incoming child is then treated as new.
                        GMAutoTileSet_Model foundModel = m_auto_tile_sets?.Find((GMAutoTileSet_Model _model) => { return _model.id == newModel.id; });
                        if (foundModel != null)
                        {
                            foundModel.OverwriteWithModel(newModel, _changeList);
                            keyCopyAutoTileSets.Add(foundModel);
                        }
                        else
                            keyCopyAutoTileSets.Add(newModel);
                    }
                    m_auto_tile_sets = keyCopyAutoTileSets;
                }
                else
                    m_auto_tile_sets = null;
                // The list change is recorded every time, even when nothing in the list changed; a
                // null source list also nulls this one.
                _changeList.Add(new ModelPropertyChange(this, "auto_tile_sets"));
                if (model.m_tile_animation_frames != null)
                {
                    List<GMTileAnimation_Model> keyCopyTileAnimationFrames = new List<GMTileAnimation_Model>(model.m_tile_animation_frames.Count);
                    foreach (GMTileAnimation_Model newModel in model.m_tile_animation_frames)
                    {
                        GMTileAnimation_Model foundModel = m_tile_animation_frames?.Find((GMTileAnimation_Model _model) => { return _model.id == newModel.id; });
                        if (foundModel != null)
                        {
                            foundModel.OverwriteWithModel(newModel, _changeList);
                            keyCopyTileAnimationFrames.Add(foundModel);
                        }
                        else
                            keyCopyTileAnimationFrames.Add(newModel);
                    }
                    m_tile_animation_frames = keyCopyTileAnimationFrames;
                }
                else
                    m_tile_animation_frames = null;
                _changeList.Add(new ModelPropertyChange(this, "tile_animation_frames"));
                if (m_tile_animation_speed != model.m_tile_animation_speed)
                {
                    m_tile_animation_speed = model.m_tile_animation_speed;
                    _changeList.Add(new ModelPropertyChange(this, "tile_animation_speed"));
                }
                // tile_animation and macroPageTiles are taken by reference here, not copied, and
                // recorded only when the references differ.
                if (m_tile_animation != model.m_tile_animation)
                {
                    m_tile_animation = model.m_tile_animation;
                    _changeList.Add(new ModelPropertyChange(this, "tile_animation"));
                }
                if (m_macroPageTiles != model.m_macroPageTiles)
                {
                    m_macroPageTiles = model.m_macroPageTiles;
                    _changeList.Add(new ModelPropertyChange(this, "macroPageTiles"));
                }
            }
        }
            
        #endregion

        #region UTILITY FUNCTIONS

        /// <summary>
        /// Flattens the child tree after whatever the base returns. Each non-null child is followed
        /// directly by its own descendants, with auto tile sets before animation frames.
        /// </summary>
        public override List<ModelBase> AllSubMVCModels()
        {
            List<ModelBase> allSubModels = base.AllSubMVCModels();
            if (m_auto_tile_sets != null)
                foreach (var _model0 in m_auto_tile_sets)
                {
                    if (_model0 != null)
                    {
                        allSubModels.Add(_model0);
                        allSubModels.AddRange(_model0.AllSubMVCModels());
                    }
                }
            if (m_tile_animation_frames != null)
                foreach (var _model0 in m_tile_animation_frames)
                {
                    if (_model0 != null)
                    {
                        allSubModels.Add(_model0);
                        allSubModels.AddRange(_model0.AllSubMVCModels());
                    }
                }
            return allSubModels;
        }

        /// <summary>
        /// Reached lazily from the controller accessor; CreateAccess builds the access object for
        /// the requested type.
        /// </summary>
        protected override void CreateController()
        {
            m_controller = CreateAccess(typeof(GMTileSet_Controller));
        }

        /// <summary>
        /// Reached lazily from the view accessor, in the same way as CreateController.
        /// </summary>
        protected override void CreateView()
        {
            m_view = CreateAccess(typeof(GMTileSet_View));
        }

        /// <summary>
        /// Deletes each non-null child before the base runs, iterating the live lists.
        /// </summary>
        internal override void DeleteMVCObjectReferences()
        {
            if (m_auto_tile_sets != null)
            {
                foreach (GMAutoTileSet_Model _model in m_auto_tile_sets)
                {
                    if (_model != null)
                    {
                        _model.Delete();
                    }
                }
            }
            if (m_tile_animation_frames != null)
            {
                foreach (GMTileAnimation_Model _model in m_tile_animation_frames)
                {
                    if (_model != null)
                    {
                        _model.Delete();
                    }
                }
            }
            base.DeleteMVCObjectReferences();
        }

        /// <summary>
        /// Walks a copy of each list, so a child that removes itself from the list during Destroy
        /// does not break enumeration; children go before the base.
        /// </summary>
        internal override void DestroyMVCObjectReferences()
        {
            if (m_auto_tile_sets != null)
            {
                foreach (var _model in new List<GMAutoTileSet_Model>(m_auto_tile_sets))
                {
                    if (_model != null)
                    {
                        _model.Destroy();
                    }
                }
            }
            if (m_tile_animation_frames != null)
            {
                foreach (var _model in new List<GMTileAnimation_Model>(m_tile_animation_frames))
                {
                    if (_model != null)
                    {
                        _model.Destroy();
                    }
                }
            }
            base.DestroyMVCObjectReferences();
        }

        /// <summary>
        /// Same pattern as destruction: copies of the lists are walked, children are disposed first
        /// and the base last.
        /// </summary>
        internal override void DisposeMVCObjectReferences()
        {
            if (m_auto_tile_sets != null)
            {
                foreach (var _model in new List<GMAutoTileSet_Model>(m_auto_tile_sets))
                {
                    if (_model != null)
                    {
                        _model.Dispose();
                    }
                }
            }
            if (m_tile_animation_frames != null)
            {
                foreach (var _model in new List<GMTileAnimation_Model>(m_tile_animation_frames))
                {
                    if (_model != null)
                    {
                        _model.Dispose();
                    }
                }
            }
            base.DisposeMVCObjectReferences();
        }

        /// <summary>
        /// Names the child collections for which ListHasDeltaChanges reports deltas in the given
        /// configuration. For example, it returns ["tile_animation_frames"] when only the frames
        /// report deltas, and an empty list when neither does.
        /// </summary>
        protected override List<string> CollectionsWithDeltaChanges(string _configName)
        {
            List<string> collectionsWithDeltas = new List<string>();
            if (ListHasDeltaChanges(auto_tile_sets, _configName)) collectionsWithDeltas.Add("auto_tile_sets");
            if (ListHasDeltaChanges(tile_animation_frames, _configName)) collectionsWithDeltas.Add("tile_animation_frames");
            return collectionsWithDeltas;
        }

        /// <summary>
        /// When a delta is stored for the named configuration, its list changes are reapplied to
        /// both child lists before the base push; with no stored delta, only the base runs.
        /// </summary>
        internal override void PushConfig_Collections(string _configName)
        {
            ConfigDelta configDelta;
            if (ConfigDeltas.TryGetValue(_configName, out configDelta))
            {
                configDelta.RestoreListChanges(auto_tile_sets, "auto_tile_sets");
                configDelta.RestoreListChanges(tile_animation_frames, "tile_animation_frames");
            }
            base.PushConfig_Collections(_configName);
        }

        /// <summary>
        /// Takes the top delta off the stack, records the current list contents into it and pushes
        /// it back, so the stack depth is unchanged when the base pops. On an empty stack it
        /// returns at once and skips the base call too.
        /// </summary>
        internal override void PopConfig_Collections()
        {
            if (ConfigStack.Count == 0) return;
            ConfigDelta configDelta = ConfigStack.Pop();
            configDelta.EnumerateListChanges(auto_tile_sets, "auto_tile_sets");
            configDelta.EnumerateListChanges(tile_animation_frames, "tile_animation_frames");
            ConfigStack.Push(configDelta);
            base.PopConfig_Collections();
        }
        
        /// <summary>
        /// Invokes the given method by reflection on every non-null child of both lists with the
        /// same arguments, so the method has to be one the child types have. This hook makes no
        /// base call.
        /// </summary>
        protected override void MVCConfigsFunction(System.Reflection.MethodBase _method, object[] _params)
        {
            {
                if (auto_tile_sets != null)
                    foreach (var _model in auto_tile_sets)
                    {
                        if (_model != null)
                            _method.Invoke(_model, _params);
                    }
            }
            {
                if (tile_animation_frames != null)
                    foreach (var _model in tile_animation_frames)
                    {
                        if (_model != null)
                            _method.Invoke(_model, _params);
                    }
            }
        }

        /// <summary>
        /// Lets each non-null child add its own deltas into the shared dictionary, which is keyed
        /// by config name and then by Guid; no base call follows.
        /// </summary>
        protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
        {
            if (auto_tile_sets != null)
                foreach (var _model in auto_tile_sets)
                {
                    if (_model != null)
                        _model.AbsorbConfigDeltas(_configDeltas);
                }
            if (tile_animation_frames != null)
                foreach (var _model in tile_animation_frames)
                {
                    if (_model != null)
                        _model.AbsorbConfigDeltas(_configDeltas);
                }
        }

        /// <summary>
        /// Stops at the first dirty child and returns true; only when no child is dirty does the
        /// base decide.
        /// </summary>
        protected override bool CheckSubMVCDirty()
        {
            if (m_auto_tile_sets != null)
            {
                foreach (var _model in m_auto_tile_sets)
                {
                    if (_model != null && _model.CheckDirty() == true)
                        return true;
                }
            }
            if (m_tile_animation_frames != null)
            {
                foreach (var _model in m_tile_animation_frames)
                {
                    if (_model != null && _model.CheckDirty() == true)
                        return true;
                }
            }
            return base.CheckSubMVCDirty();
        }

        /// <summary>
        /// Pushes the same dirty flag down to every non-null child of both lists, then to the base.
        /// </summary>
        protected override void SetSubMVCDirty(bool _dirty)
        {
            if (m_auto_tile_sets != null)
            {
                foreach (var _model in m_auto_tile_sets)
                {
                    if (_model != null)
                        _model.SetDirty(_dirty);
                }
            }
            if (m_tile_animation_frames != null)
            {
                foreach (var _model in m_tile_animation_frames)
                {
                    if (_model != null)
                        _model.SetDirty(_dirty);
                }
            }
            base.SetSubMVCDirty(_dirty);
        }

        /// <summary>
        /// Registers each child with the model manager before recursing into that child's own
        /// children, so registration is depth first; the base registers last.
        /// </summary>
        public       override void RegisterSubMVCModels()
        {
            if (m_auto_tile_sets != null)
            {
                foreach (var _model in m_auto_tile_sets)
                {
                    if (_model != null)
                    {
                        ModelManager.RegisterObject(_model);
                        _model.RegisterSubMVCModels();
                    }
                }
            }
            if (m_tile_animation_frames != null)
            {
                foreach (var _model in m_tile_animation_frames)
                {
                    if (_model != null)
                    {
                        ModelManager.RegisterObject(_model);
                        _model.RegisterSubMVCModels();
                    }
                }
            }
            base.RegisterSubMVCModels();
        }

        /// <summary>
        /// Mirrors RegisterSubMVCModels, using ReregisterObject and the same depth-first order.
        /// </summary>
        internal override void ReregisterSubMVCModels()
        {
            if (m_auto_tile_sets != null)
            {
                foreach (var _model in m_auto_tile_sets)
                {
                    if (_model != null)
                    {
                        ModelManager.ReregisterObject(_model);
                        _model.ReregisterSubMVCModels();
                    }
                }
            }
            if (m_tile_animation_frames != null)
            {
                foreach (var _model in m_tile_animation_frames)
                {
                    if (_model != null)
                    {
                        ModelManager.ReregisterObject(_model);
                        _model.ReregisterSubMVCModels();
                    }
                }
            }
            base.ReregisterSubMVCModels();
        }

        /// <summary>
        /// Clears the named configuration's deltas on every non-null child before the base clears
        /// its own.
        /// </summary>
        protected override void ClearSubMVCConfigDeltas(string _config)
        {
            if (auto_tile_sets != null)
                foreach (var _model in auto_tile_sets)
                {
                    if (_model != null)
                        _model.ClearConfigDelta(_config);
                }
            if (tile_animation_frames != null)
                foreach (var _model in tile_animation_frames)
                {
                    if (_model != null)
                        _model.ClearConfigDelta(_config);
                }
            base.ClearSubMVCConfigDeltas(_config);
        }

        /// <summary>
        /// Post-load fix-up, done in this order. It resolves spriteView from spriteId through the
        /// setter, creates any missing macro-page map, animation or child list, and points each
        /// child's m_ownerTileSet back at this model. The animation then finalises against this
        /// model, followed by the children.
        /// </summary>
        public override void Finalise()
        {
            spriteView = ResourceManager.RetrieveResourceView<GMSprite_View>(spriteId);
            if (macroPageTiles == null) macroPageTiles = new TileMap(0, 0);
            if (tile_animation == null)
            {
                tile_animation = new TileAnimation();
                // Creating a fresh animation also sets regen_tilemap, which marks the model dirty.
                regen_tilemap = true;
            }
            if (tile_animation_frames != null)
            {
                foreach (var frame in tile_animation_frames)
                    frame.m_ownerTileSet = this;
            }
            else
                tile_animation_frames = new List<GMTileAnimation_Model>();

            if (auto_tile_sets != null)
            {
                foreach (var tileSet in auto_tile_sets)
                    tileSet.m_ownerTileSet = this;
            }
            else
                auto_tile_sets = new List<GMAutoTileSet_Model>();

            tile_animation.Finalise(this);

            if (m_auto_tile_sets != null)
            {
                foreach (var _model in m_auto_tile_sets)
                {
                    if (_model != null)
                        _model.Finalise();
                }
            }
            if (m_tile_animation_frames != null)
            {
                foreach (var _model in m_tile_animation_frames)
                {
                    if (_model != null)
                        _model.Finalise();
                }
            }
            // LinkProperties runs here only for a model not marked as loaded, just before the base
            // finalise.
            if (m_loaded == false)
                LinkProperties();
            base.Finalise();
        }

        /// <summary>
        /// Shape of older stored fields read back from extension data: a single tile size, one
        /// texture group index, a list of texture group indices and auto-tile data.
        /// FixDeprecatedValues parses it afresh for each field it migrates.
        /// </summary>
        [DataContract]
        internal class OriginalFormat
        {
            [DataMember]
            internal int tilesize { get; set; }
            [DataMember]
            internal int textureGroup { get; set; }  
            [DataMember]
            internal List<int> textureGroups { get; set; }    
            [DataMember]
            internal SolbeTec.MVC.AutoTileData autotileData { get; set; }
        }

        /// <summary>
        /// Moves older data into current properties before the base fix-up runs. The nested fix-ups
        /// on the macro page and the animation mark the model dirty when they report a change.
        /// Leftover extension fields are parsed into OriginalFormat and mapped onto
        /// tilewidth/tileheight, textureGroupId and auto_tile_sets.
        /// </summary>
        public override void FixDeprecatedValues()
        {
            // fix macro page tiles
            if (macroPageTiles != null)
            {
                if (macroPageTiles.FixDeprecatedData() == true)
                {
                    Dirty = true;
                }
            }

            // fix tile animation
            if (tile_animation != null)
            {
                if (tile_animation.FixDeprecatedData(this) == true)
                {
                    Dirty = true;
                }
            }

            // fix tilewidth / tileheight
            if (HasExtensionData("tilesize") == true)
            {
                // A single tilesize sets both dimensions, so tilesize 32 gives 32 by 32 tiles; the
                // setters' guards still apply.
                OriginalFormat _original = ParseExtensionData(typeof(OriginalFormat), GetType()) as OriginalFormat;
                tilewidth = _original.tilesize;
                tileheight = _original.tilesize;
            }

            // fix texturegroups
            if (HasExtensionData("textureGroups") == true)
            {
                OriginalFormat _original = ParseExtensionData(typeof(OriginalFormat), GetType()) as OriginalFormat;
                // An empty list is left alone. Otherwise entry i applies to the i-th available
                // configuration, as PatchProperty shows.
                if (_original.textureGroups.Count > 0)
                    PatchProperty("textureGroups", _original.textureGroups);
            }

            // fix texturegroup
            List<GMMainOptions_Controller> optionsList = ResourceManager.RetrieveResourceListByType<GMMainOptions_Controller>();
            // The first main options resource, if any, supplies the graphics options whose texture
            // group list the stored index points into. With no such resource, graphics is null and
            // the single-index step below is skipped.
            GMMainOptions_Model mainOptions = (optionsList.Count > 0) ? ResourceManager.RetrieveResource(optionsList[0].id) as GMMainOptions_Model : null;
            GMGraphicsOptions_Controller graphics = (mainOptions != null) ? mainOptions.graphics_options.controller : null;
            if (HasExtensionData("textureGroup") == true && graphics != null)
            {
                // Deferred until an inherited configuration has been pushed, and run only once. It
                // switches through every available configuration and restores the one that was
                // active at the start.
                ResourceManager.OnInheritedConfigPushed.DoOnce(delegate()
                {
                    string currentConfig = ConfigTree.ActiveConfigName();
                    foreach (var configName in ConfigTree.GetAvailableConfigs())
                    {
                        ConfigTree.SetConfig(configName);
                        int textureGroupIndex;
                        // The "default" configuration takes the index stored in the extension
                        // data. Any other configuration asks ResourceHelper for its own stored
                        // index and is skipped when that returns -1.
                        if (configName != "default")
                        {
                            textureGroupIndex = ResourceHelper.ReadDeprecatedTextureGroupProperty(id);
                            if (textureGroupIndex == -1) continue;
                        }
                        else
                            textureGroupIndex = (ParseExtensionData(typeof(OriginalFormat), GetType()) as OriginalFormat).textureGroup;
                        // An index past the end of the list falls back to group 0, so index 5 with
                        // 3 groups uses group 0; a null view leaves textureGroupId unchanged.
                        if (graphics.textureGroups.Count <= textureGroupIndex) textureGroupIndex = 0;
                        GMTextureGroup_View textureGroupView = graphics.textureGroups[textureGroupIndex].view;
                        if (textureGroupView != null) textureGroupId = textureGroupView.id;
                    }
                    ConfigTree.SetConfig(currentConfig);
                });
            }

            // fix autotileData
            if (HasExtensionData("autotileData") == true)
            {
                AutoTileData autotileData = (ParseExtensionData(typeof(OriginalFormat), GetType()) as OriginalFormat).autotileData;
                if (autotileData != null)
                {
                    // Each stored auto-tile array becomes a new auto tile set named autotile_1,
                    // autotile_2 and so on in order, holding a copy of the tile values. The whole
                    // list then replaces auto_tile_sets through its setter.
                    int i = 1;
                    List<GMAutoTileSet_Model> autoTileSets = new List<GMAutoTileSet_Model>();
                    foreach (uint[] autoTileSet in autotileData.AutoTileDataSets)
                    {
                        // Reading view here creates this tile set's view if it does not exist yet.
                        GMAutoTileSet_Model _model = IDE.ModelManager.CreateObject<GMAutoTileSet_Model>("GMAutoTileSet", view);
                        _model.name = "autotile_" + (i++);
                        _model.tiles = new List<uint>(autoTileSet);
                        autoTileSets.Add(_model);
                    }
                    auto_tile_sets = autoTileSets;
                }
            }

            base.FixDeprecatedValues();
        }

        /// <summary>
        /// Called from the first two constructors and from Finalise; its body is empty, so those
        /// calls have no effect.
        /// </summary>
        private void LinkProperties()
        {
        }

        /// <summary>
        /// Hides the base Clone to return the tile set type; the cast requires the base result to
        /// be a GMTileSet_Model.
        /// </summary>
        public new GMTileSet_Model Clone()
        {
            return (GMTileSet_Model)base.Clone();
        }

        #region EVENT CALLBACK HANDLERS

        /// <summary>
        /// Both tile map callbacks mark the model dirty and raise the macroPageTiles change
        /// whatever the sender or user data, without checking lock or delete state.
        /// </summary>
        public     void        macroPageTileMapChanged            ( TileMap _sender)
        {
            Dirty = true;
            Throw_OnChange("macroPageTiles");
        }
        public     void        macroPageTileMapRestored            ( TileMap _sender, object _userData)
        {
            Dirty = true;
            Throw_OnChange("macroPageTiles");
        }

        /// <summary>
        /// Accepts a name change notification and does nothing with it.
        /// </summary>
        public              void        OnNameChanged            ( object _sender, string _property)
        {
        }

        #endregion EVENT CALLBACK HANDLERS

        #endregion UTILITY FUNCTIONS

        #region MODEL SUPPORT FUNCTIONS

        /// <summary>
        /// Handles only "textureGroups"; any other name does nothing. The first argument must be a
        /// List&lt;int&gt;, and entry i is applied in the i-th configuration: switch to it, look
        /// the index up in the first main options' graphics texture groups, set textureGroupId, and
        /// restore the previous configuration. For example, [2,0] sets group 2 in the first
        /// configuration and group 0 in the second.
        /// </summary>
        internal void PatchProperty(string _property, params object[] _args)
        {
            if (_property == "textureGroups")
            {
                List<string> configs = ConfigTree.GetAvailableConfigs();
                List<int> textureGroupIndices = (List<int>)_args[0];
                for (int i = 0; i < textureGroupIndices.Count; i++)
                {
                    string currentConfig = ConfigTree.ActiveConfigName();
                    ConfigTree.SetConfig(configs[i]);
                    GMMainOptions_Model mainOptions = ResourceManager.RetrieveResource(ResourceManager.RetrieveResourceListByType<GMMainOptions_Controller>()[0].id) as GMMainOptions_Model;
                    GMGraphicsOptions_Controller graphics = mainOptions.graphics_options.controller;
                    textureGroupId = graphics.textureGroups[textureGroupIndices[i]].id;
                    ConfigTree.SetConfig(currentConfig);                    
                }
            }
        }

        #endregion MODEL SUPPORT FUNCTIONS

        /// <summary>
        /// Asks the resource manager for the tile map path of this resource's id, passing _config
        /// through unchanged, including null.
        /// </summary>
        public string GeneratedTileMap(string _config = null)
        {
            return ResourceManager.GetTileMapPath(id, _config);
        }
    }
}
