/*
 * Holds one tile layer of a room: which tileset it draws from, its x and y offset, its tile grid
 * and the last known tile size. While inheritLayerSettings is set and a parent layer exists,
 * tileset view, tileset id, x and y are read from the parent, and writing any of them locally
 * switches inheritance off. When the tileset's tile size, the room's size or the parent's tileset
 * changes, UpdateMapSize grows or trims the grid to cover the room. Copy, CopyParent and
 * OverwriteWithModel move field values between models, and Finalise rebinds the tileset view from
 * its id after loading.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec.MVC;
using System.Reflection;
using SolbeTec.Inspector;


namespace SolbeTec.MVCFormat
{
	[DataContract]
	public class GMRTileLayer_Model : GMRLayer_Model
	{
		#region Fields
		//--------------------
		// FIELDS
		private GMTileSet_View m_tilesetView;
		/// <summary>
		/// Serialised tileset id; Finalise looks up m_tilesetView from it, and the tilesetView
		/// setter keeps it in step, using Guid.Empty when the tileset is cleared.
		/// </summary>
		private Guid m_tilesetId;
		private int m_x;
		private int m_y;
		private TileMap m_tiles;
		/// <summary>
		/// Tile size of the last assigned tileset, kept when the tileset is later cleared.
		/// </summary>
		private int m_prev_tilewidth;
		private int m_prev_tileheight;
		#endregion

		#region MVC
		//--------------------
		// TYPE MVC INFO
		internal static MVCVersion LatestMVCVersion
		{
			get { return MVCVersion.Parse("1.0"); }
		}
		#endregion
		
		#region Properties
		//--------------------
		// PROPERTIES
		
		// CONTROLLER/VIEW
		public GMRTileLayer_Controller controller 
		{
			get 
			{ 
				if(m_controller == null)
				{
					CreateController();
				}
				return m_controller as GMRTileLayer_Controller;
			}
		}
		
		public GMRTileLayer_View view 
		{
			get 
			{ 
				if(m_view == null)
				{
					CreateView();
				}
				return m_view as GMRTileLayer_View;
			}
		}
		
		// PARENT BACKDOORS
		public Type parentType 
		{
			get { return typeof(GMRLayer_Model); }
		}
		/// <summary>
		/// Returns this same model typed as GMRLayer_Model; parentLayer goes through it so it
		/// reaches the base class property instead of calling itself.
		/// </summary>
		public GMRLayer_Model parent
		{
			get { return this; }
		}
	
		public GMRTileLayer_View parentLayer 
		{
			get 
			{ 
				return this.parent.parentLayer as GMRTileLayer_View; 
			}
			set 
			{
				if(!m_locked && !m_deleted && !ComparePropertyValue(value, parentLayer))
				{
					this.parent.parentLayer = value; 
				}
			}
		}

		
		// CONFIG PROPERTIES
		public GMTileSet_View tilesetView 
		{
			get 
			{ 				
				// While inheriting, the parent's value wins and the local field is ignored; with
				// no parent, the local value is used even when inheritance is on.
				if(this.inheritLayerSettings && parentLayer != null)
				{
					return parentLayer.tilesetView;
				}
				else
				{
					return (GMTileSet_View)GetConfigProperty("tilesetView", m_tilesetView);
				}
			}
			
			set
			{ 
				// The new value is compared with the effective value, which may be the parent's,
				// so assigning the inherited value changes nothing and leaves inheritance on.
				if(!m_locked && !m_deleted && !ComparePropertyValue(value, tilesetView))
				{
					if(this.inheritLayerSettings)
					{
						this.inheritLayerSettings = false;
					}

					// Afterwards the stored size is the new tileset's when there is one and the
					// old one's when the tileset is cleared: replacing 16x16 with 32x32 leaves 32
					// and 32, while setting null leaves 16 and 16.
					if(m_tilesetView != null)
					{
						this.prev_tilewidth = m_tilesetView.tilewidth;
						this.prev_tileheight = m_tilesetView.tileheight;
					}

					m_tilesetView = value; 
					m_tilesetId = (value != null) ? value.id : Guid.Empty;
					if(m_tilesetView != null)
					{
						this.prev_tilewidth = m_tilesetView.tilewidth;
						this.prev_tileheight = m_tilesetView.tileheight;
					}
					// Runs after the new tileset is stored, because UpdateMapSize reads the tile
					// size through tilesetView.
					UpdateMapSize();
					Dirty = true;
					Throw_OnChange("tilesetView");
				}
			}
		}
		
		private void tilesetViewChanged(object _sender, string _property)
		{
			if(!m_deleted)
			{
				// Forwards a tileset change under a prefixed name, e.g. tilewidth becomes
				// tilesetView.tilewidth; nothing is raised once the layer is deleted.
				Throw_OnChange("tilesetView." + _property);
			}
		}

		private void tilesetViewDeleted(object _sender)
		{
			// Goes through the setter, so the id becomes Guid.Empty and the last tile size is
			// kept; a locked model ignores it.
			this.tilesetView = null;
			return;
		}
		
		[DataMember]
		public Guid tilesetId 
		{
			get 
			{ 				
				if(this.inheritLayerSettings && parentLayer != null)
				{
					return parentLayer.tilesetId;
				}
				else
				{
					return (Guid)GetConfigProperty("tilesetId", m_tilesetId);
				}
			}
			
			set
			{
				if(!m_locked && !m_deleted && !ComparePropertyValue(value, tilesetId))
				{
					if(this.inheritLayerSettings)
					{
						this.inheritLayerSettings = false;
					}
					
					// Only the id changes; the stored tileset view is changed only by Finalise,
					// CopyParent and the tilesetView setter.
					this.SetConfigProperty<Guid>("tilesetId", value, ref m_tilesetId);
					Throw_OnChange("tilesetId");
				}
			}
		}
		
		[DataMember]
		public int x
		{
			get 
			{ 				
				if(this.inheritLayerSettings && parentLayer != null)
				{
					return parentLayer.x;
				}
				else
				{
					return (int)GetConfigProperty("x", m_x);
				}
			}
			
			set
			{
				if(!m_locked && !m_deleted && !ComparePropertyValue(value, x))
				{
					if(this.inheritLayerSettings)
					{
						this.inheritLayerSettings = false;
					}
					
					this.SetConfigProperty<int>("x", value, ref m_x);
					Throw_OnChange("x");
				}
			}
		}
		
		[DataMember]
		public int y 
		{
			get 
			{ 				
				if(this.inheritLayerSettings && parentLayer != null)
				{
					return parentLayer.y;
				}
				else
				{
					return (int)GetConfigProperty("y", m_y);
				}
			}
			
			set
			{
				if(!m_locked && !m_deleted && !ComparePropertyValue(value, y))
				{
					if(this.inheritLayerSettings)
					{
						this.inheritLayerSettings = false;
					}
					
					this.SetConfigProperty<int>("y", value, ref m_y);
					Throw_OnChange("y");
				}
			}
		}
		
		[DataMember]
		public TileMap tiles
		{
			get 
			{ 				
				// Unlike the settings above, the grid is never read from the parent; inheritance
				// is applied inside the TileMap through UpdateInheritance.
				return (TileMap)GetConfigProperty("tiles", m_tiles);
			}
			
			set
			{
				if(!m_locked && !m_deleted && !ComparePropertyValue(value, tiles))
				{	
					this.SetConfigProperty<TileMap>("tiles", value, ref m_tiles);
					Throw_OnChange("tiles");
				}
			}
		}
		
		[DataMember]
		public int prev_tilewidth 
		{
			get 
			{ 				
				return m_prev_tilewidth;
			}
			
			set
			{
				if(!m_locked && !m_deleted && !ComparePropertyValue(value, prev_tilewidth))
				{
					// Marks the model dirty but raises no change event, unlike the config
					// properties.
					m_prev_tilewidth = value;
					Dirty = true;
				}
			}
		}
		
		[DataMember]
		public int prev_tileheight 
		{
			get 
			{ 				
				return m_prev_tileheight;
			}
			
			set
			{
				if(!m_locked && !m_deleted && !ComparePropertyValue(value, prev_tileheight))
				{
					m_prev_tileheight = value;
					Dirty = true;
				}
			}
		}
		#endregion

		#region Constructors
		//--------------------
		// Constructors
		public GMRTileLayer_Model(GMRoom_View _ownerRoom) : base(_ownerRoom)
		{
			m_modelName = "GMRTileLayer";
			m_mvcversion = LatestMVCVersion;
			
			// Sizing needs an owner room; UpdateMapSize also returns early while tiles or
			// tilesetView is null.
			if(m_ownerRoom != null)
			{
				this.UpdateMapSize();
			}
			
			LinkProperties();
		}
		
		public GMRTileLayer_Model(Guid _id, ModelManager _pModelManager, GMRoom_View _ownerRoom) : base(_id, _pModelManager, _ownerRoom)
		{
			m_modelName = "GMRTileLayer";
			m_mvcversion = LatestMVCVersion;
			
			// Starts from a 0 by 0 grid, which UpdateMapSize grows to cover the room once a
			// tileset is known.
			tiles = new TileMap(0, 0);
			
			if(m_ownerRoom != null)
			{
				this.UpdateMapSize();
			}
			
			LinkProperties();
		}
		
		public GMRTileLayer_Model(Guid _id, ModelManager _pModelManager, GMRTileLayer_Model _cloneModel) : base(_id, _pModelManager, _cloneModel)
		{
			// Unlike the other constructors, this one sets neither the MVC version nor the grid
			// size.
			m_modelName = "GMRTileLayer";
		}

		/// <summary>
		/// Copies all properties owned by this model from the given model
		/// </summary>
		/// <param name="_copyModel">Model to copy all properties from</param>
		public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
		{
			// copy base properties
			base.Copy(_copyModel, _sendEvents);
			
			// Fields are copied only when the source is also a tile layer model, and the raw
			// fields are compared rather than effective values. Each changed field raises its own
			// event when _sendEvents is true; unchanged fields raise none.
			GMRTileLayer_Model _model = _copyModel as GMRTileLayer_Model;
			
			if(_model != null)
			{
				// copy sub value properties
				if(m_tilesetId != _model.m_tilesetId)
				{
					m_tilesetId = _model.m_tilesetId;
					if(_sendEvents) Throw_OnChange("tilesetId");
				}
				if(m_x != _model.m_x)
				{
					m_x = _model.m_x;
					if(_sendEvents) Throw_OnChange("x");
				}
				if(m_y != _model.m_y)
				{
					m_y = _model.m_y;
					if(_sendEvents) Throw_OnChange("y");
				}
				if(m_tiles != _model.m_tiles)
				{
					m_tiles = _model.m_tiles;
					if(_sendEvents) Throw_OnChange("tiles");
				}
				if(m_prev_tilewidth != _model.m_prev_tilewidth)
				{
					m_prev_tilewidth = _model.m_prev_tilewidth;
					if(_sendEvents) Throw_OnChange("prev_tilewidth");
				}
				if(m_prev_tileheight != _model.m_prev_tileheight)
				{
					m_prev_tileheight = _model.m_prev_tileheight;
					if(_sendEvents) Throw_OnChange("prev_tileheight");
				}
			}
		}
		
		public override void CopyParent(bool _sendEvents = true)
		{
			// The base class copies its part first. Then, only while inheriting from an existing
			// parent, this layer's tileset view, id, x and y are overwritten with the parent's.
			// Tiles and the stored tile size are left alone.
			base.CopyParent(_sendEvents);
			
			// copy parent if there is one
			if(parentLayer != null && inheritLayerSettings)
			{
				// COPY SUBMODEL PROPEPRTIES AND FIRE EVENT
				if(m_tilesetView != parentLayer.tilesetView)
				{
					m_tilesetView = parentLayer.tilesetView;
					if(_sendEvents) Throw_OnChange("tilesetView");
				}
				
				if(m_tilesetId != parentLayer.tilesetId)
				{
					m_tilesetId = parentLayer.tilesetId;
					if(_sendEvents) Throw_OnChange("tilesetId");
				}
				
				if(m_x != parentLayer.x)
				{
					m_x = parentLayer.x;
					if(_sendEvents) Throw_OnChange("x");
				}
				
				if(m_y != parentLayer.y)
				{
					m_y = parentLayer.y;
					if(_sendEvents) Throw_OnChange("y");
				}
			}
		}
		
		internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
		{
			// changes
			base.OverwriteWithModel(_copyModel, _changeList);
			// Same comparisons as Copy, but each changed field is reported by adding a
			// ModelPropertyChange to _changeList instead of raising an event.
			GMRTileLayer_Model _model = _copyModel as GMRTileLayer_Model;
			
			if(_model != null)
			{
				// copy sub value properties
				if(m_tilesetId != _model.m_tilesetId)
				{
					m_tilesetId = _model.m_tilesetId;
					_changeList.Add(new ModelPropertyChange(this, "tilesetId"));
				}
				if(m_x != _model.m_x)
				{
					m_x = _model.m_x;
					_changeList.Add(new ModelPropertyChange(this, "x"));
				}
				if(m_y != _model.m_y)
				{
					m_y = _model.m_y;
					_changeList.Add(new ModelPropertyChange(this, "y"));
				}
				if(m_tiles != _model.m_tiles)
				{
					m_tiles = _model.m_tiles;
					_changeList.Add(new ModelPropertyChange(this, "tiles"));
				}
				if(m_prev_tilewidth != _model.m_prev_tilewidth)
				{
					m_prev_tilewidth = _model.m_prev_tilewidth;
					_changeList.Add(new ModelPropertyChange(this, "prev_tilewidth"));
				}
				if(m_prev_tileheight != _model.m_prev_tileheight)
				{
					m_prev_tileheight = _model.m_prev_tileheight;
					_changeList.Add(new ModelPropertyChange(this, "prev_tileheight"));
				}
				
			}
		}

		
		public override List<ModelBase> AllSubMVCModels()
		{
			return base.AllSubMVCModels();
		}

		#endregion
		
		#region Controller Methods
		//--------------------
		// CONTROLLER
		protected override void CreateController()
		{
			m_controller = CreateAccess(typeof(GMRTileLayer_Controller));
		}
		#endregion
		
		#region View Methods
		//--------------------
		// VIEW
		protected override void CreateView()
		{
			m_view = CreateAccess(typeof(GMRTileLayer_View));
		}
		#endregion
		
		#region MVC Object Method Overrides
		//--------------------
		// DELETE
		internal override void DeleteMVCObjectReferences()
		{
			// base
			base.DeleteMVCObjectReferences();
		}
		
		//--------------------
		// DESTROY
		internal override void DestroyMVCObjectReferences()
		{
			// base
			base.DestroyMVCObjectReferences();
		}
		
		//--------------------
		// DISPOSE
		internal override void DisposeMVCObjectReferences()
		{
			// base
			base.DisposeMVCObjectReferences();
		}
		#endregion
		
		#region Method Overrides
		//--------------------
		// CONFIGS

		/// <summary>
		/// Creates anything config properties in the model in the new config list.
		/// </summary>
		/// <param name="_configName">The config stack we've just pushed</param>
		internal override void PushConfig_Collections(string _configName)
		{
			base.PushConfig_Collections(_configName);
		}
		
		/// <summary>
		/// Copies any config properties in the config stack we are going to pop into the next config in the list.
		/// </summary>
		internal override void PopConfig_Collections()
		{
			base.PopConfig_Collections();
		}
			
		//--------------------
		// MVC INFO

		// STATE INFO
		protected override void MVCConfigsFunction(MethodBase _method, object[] _params)
		{
		}
		#endregion

		#region Validation
		//--------------------
		// VALIDATION
		protected override void AddSubMVCDeltas(Dictionary<string,Dictionary<Guid,ConfigDelta>>_configDeltas)
		{
		
		}

		//--------------------
		// FINALISE LOADING
		public override void Finalise()
		{	
			// Rebinds from tilesetId, which is the parent's id while inheriting; the event fires
			// even if the view is unchanged or null.
			m_tilesetView = ResourceManager.RetrieveResourceView<GMTileSet_View>(this.tilesetId);
			Throw_OnChange("tilesetView");
			
			if(m_tilesetView != null)
			{
				this.prev_tilewidth = m_tilesetView.tilewidth;
				this.prev_tileheight = m_tilesetView.tileheight;
			}
			
			if(m_ownerRoom != null)
			{
				this.UpdateMapSize();
			}
			
			// only do it the first go around
			if(!m_loaded)
			{
				// link up any weak properties
				LinkProperties();
			}

			// base
			base.Finalise();
		}

		//--------------------
		// FIXING DEPRECATED ON LOAD

		public override void FixDeprecatedValues()
		{
			// fix model deprecation first
			if(this.tiles != null && this.tiles.FixDeprecatedData())
			{
				// Marks the model dirty only when the grid reports a change; a null grid is
				// skipped.
				Dirty = true;
			}
			
			// base
			base.FixDeprecatedValues();
		}
		
		#endregion
		
		#region Methods
		//--------------------
		// WEAK VALUES
		private void LinkProperties()
		{

		}

		//--------------------
		// CLONE
		public new GMRTileLayer_Model Clone()
		{
			return (GMRTileLayer_Model) base.Clone();
		}
			
		#endregion
			
		#region Events
		//--------------------
		// RESEND EVENTS
		public void TileSetViewChanged(object _sender, string _property)
		{
			// A new tile width or height changes how many tiles cover the room, so the grid is
			// resized before the change is forwarded.
			if(_property == "tilewidth" || _property == "tileheight")
			{
				UpdateMapSize();
			}
			
			tilesetViewChanged(_sender, _property);
		}

		public void TileMapChanged(TileMap _sender)
		{
			Dirty = true;
			// Grid edits are reported as tiles.tilemap, the same name ParentLayerChanged handles.
			Throw_OnChange("tiles.tilemap");
		}
		
		public void TileMapRestored(TileMap _sender, object _userData)
		{
			Dirty = true;
			Throw_OnChange("tiles.tilemap");
			
			if(this.parentLayer != null)
			{
				// After a restore, inheritance from the parent's grid is applied again.
				this.tiles.UpdateInheritance(this.parentLayer.tiles);
			}
		}

		public void OwnerRoomChanged(object _sender, string _property)
		{
			if(_property == "Width" || _property == "Height")
			{
				UpdateMapSize();
			}
		}

		public override void ParentLayerChanged(object _sender, string _property)
		{
			// Grid changes in the parent re-apply inheritance and return without the base handler;
			// this path needs this grid and the parent to exist. A tileset change resizes first,
			// then reaches the base handler like any other property.
			if(_property == "tiles" || _property == "tiles.tilemap")
			{
				tiles.UpdateInheritance(parentLayer.tiles);
				return;
			}
			else if(_property == "tilesetView")
			{
				UpdateMapSize();
			}
			
			base.ParentLayerChanged(_sender, _property);
		}
		
		public override void OnUpdateParentLayer()
		{
			if(parentLayer != null)
			{
				UpdateMapSize();
			}
		}
		#endregion
		
		public void UpdateMapSize()
		{
			// Nothing happens until the grid, a tileset and an owner room all exist; tile size
			// comes through tilesetView, so an inherited tileset counts.
			if(tiles != null && tilesetView != null && m_ownerRoom != null)
			{
				int _tilewidth = tilesetView.tilewidth;
				int _tileheight = tilesetView.tileheight;
				// Rounded up: a 1000 by 600 room with 32 by 32 tiles needs ceil(31.25) = 32
				// columns and ceil(18.75) = 19 rows; a tile size of 0 or less gives 0.
				int _map_x = (_tilewidth > 0) ? (int)Math.Ceiling((float)m_ownerRoom.Width / _tilewidth) : 0;
				int _map_y = (_tileheight > 0) ? (int)Math.Ceiling((float)m_ownerRoom.Height / _tileheight) : 0;
				uint[,] _old_tiles = (uint[,])tiles.Tiles.Clone();
				
				// ResizeMap gets the smaller of target and current size per axis, so a growing
				// axis is untouched here; a 40 by 10 grid with a 32 by 19 target gets 32 and 10.
				if(_map_x < tiles.Width || _map_y < tiles.Height)
				{
					tiles.ResizeMap(0, 0, 0, 0, Math.Min(_map_x, tiles.Width), Math.Min(_map_y, tiles.Height));
				}
												
				int _curr_map_x = tiles.Width;
				int _curr_map_y = tiles.Height;

				// New columns get bit 31 set in every cell of the current height; the array is
				// read after AddColumns so the loop writes into the grown grid. The first index is
				// the column.
				if(_map_x > _curr_map_x)
				{
					tiles.AddColumns(_map_x - _curr_map_x, false);
					uint[,] _tiles = tiles.Tiles;
					
					for(int i = _curr_map_x; i < _map_x; ++i)
					{
						for(int j = 0; j < tiles.Height; ++j)
						{
							_tiles[i, j] |= 0x80000000;
						}
					}
				}
				
				// New rows are marked the same way across the full width, including new columns;
				// continuing the example, rows 10 to 18 are added over all 32 columns.
				if(_map_y > _curr_map_y)
				{
					tiles.AddRows(_map_y - _curr_map_y, false);
					uint[,] _tiles = tiles.Tiles;
					
					for(int i = _curr_map_y; i < _map_y; ++i)
					{
						for(int j = 0; j < tiles.Width; ++j)
						{
							_tiles[j, i] |= 0x80000000;
						}
					}
				}
				
				// check for inheritance
				if(parentLayer != null)
				{
					// Inheritance is applied last so it covers the cells added above.
					tiles.UpdateInheritance(parentLayer.tiles);
				}
			}
		}
	}
}
