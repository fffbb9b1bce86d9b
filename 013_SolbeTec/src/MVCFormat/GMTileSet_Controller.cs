/*
 * Exposes a tile set model to the inspector as editable properties, and each setter passes to the
 * model only while the model is unlocked. Tile width and height must also pass Validation.Validate
 * under a 1 to 99999 range attribute before they are stored. The auto-tile set and tile animation
 * lists are held as models. The getters turn them into their controllers, and the setters turn
 * controllers back into models by looking up each id in ModelManager. tile_count and
 * tile_animation are read-only here.
 */
using System.Collections.Generic;
using SolbeTec.MVC;
using SolbeTec.Inspector;
using System;

namespace SolbeTec.MVCFormat
{
	[Inspectable( "GMTileSet", null, 1322, IsLocalised = false )]
	public class GMTileSet_Controller : GMResource_Controller
	{
		private GMTileSet_Model objectModel { get { return m_pObject as GMTileSet_Model; } }
		internal override System.Type ModelType { get { return typeof ( GMTileSet_Model ); } }


		public GMTileSet_View view
		{
			get { return m_pObject.view as GMTileSet_View; }
		}

		public System.Type parentType { get { return typeof ( GMResource_Controller ); } }
		public GMResource_Controller parent { get { return this; } }

		[Inspectable( "spriteView", "Inspector_Tooltip_spriteView", 1351, IsLocalised = false )]
		public GMSprite_View spriteView
		{ 
			get
			{ 
			 	return objectModel.spriteView; 
			}
			set
			{ 
				if ( !objectModel.locked )
				{
					objectModel.spriteView = value; 
				}
			}
		}

		[Inspectable( "spriteId", "Inspector_Tooltip_spriteId", 1361, IsLocalised = false )]
		public System.Guid spriteId
		{ 
			get
			{ 
			 	return objectModel.spriteId; 
			}
			set
			{ 
				if ( !objectModel.locked )
				{
					objectModel.spriteId = value; 
				}
			}
		}

		[LocalisedRange( 1, 99999, LocaliseErrorMessage = "Validate_Range" )]
		[Inspectable( "tilewidth", "Inspector_Tooltip_tilewidth", 1372, IsLocalised = false )]
		public int tilewidth
		{ 
			get
			{ 
			 	return objectModel.tilewidth; 
			}
			set
			{ 
				// The locked check runs first, then Validation.Validate receives the value with
				// this property's reflection info, which carries the 1 to 99999 range attribute;
				// the width is stored only when it returns true.
				if ( !objectModel.locked && Validation.Validate<int>( value, this.GetType().GetProperty("tilewidth"), m_pObject, true ) )
				{
					objectModel.tilewidth = value; 
				}
			}
		}

		[LocalisedRange( 1, 99999, LocaliseErrorMessage = "Validate_Range" )]
		[Inspectable( "tileheight", "Inspector_Tooltip_tileheight", 1383, IsLocalised = false )]
		public int tileheight
		{ 
			get
			{ 
			 	return objectModel.tileheight; 
			}
			set
			{ 
				// Same path as tilewidth: unlocked, then validated against the 1 to 99999 range
				// attribute before it is stored.
				if ( !objectModel.locked && Validation.Validate<int>( value, this.GetType().GetProperty("tileheight"), m_pObject, true ) )
				{
					objectModel.tileheight = value; 
				}
			}
		}

		[Inspectable( "tilexoff", "Inspector_Tooltip_tilexoff", 1393, IsLocalised = false )]
		public int tilexoff
		{ 
			get
			{ 
			 	return objectModel.tilexoff; 
			}
			set
			{ 
				// Offsets, separations, borders and columns carry no validation attribute, so any
				// int, including a negative one, is passed on while the model is unlocked.
				if ( !objectModel.locked )
				{
					objectModel.tilexoff = value; 
				}
			}
		}

		[Inspectable( "tileyoff", "Inspector_Tooltip_tileyoff", 1403, IsLocalised = false )]
		public int tileyoff
		{ 
			get
			{ 
			 	return objectModel.tileyoff; 
			}
			set
			{ 
				if ( !objectModel.locked )
				{
					objectModel.tileyoff = value; 
				}
			}
		}

		[Inspectable( "tilehsep", "Inspector_Tooltip_tilehsep", 1413, IsLocalised = false )]
		public int tilehsep
		{ 
			get
			{ 
			 	return objectModel.tilehsep; 
			}
			set
			{ 
				if ( !objectModel.locked )
				{
					objectModel.tilehsep = value; 
				}
			}
		}

		[Inspectable( "tilevsep", "Inspector_Tooltip_tilevsep", 1423, IsLocalised = false )]
		public int tilevsep
		{ 
			get
			{ 
			 	return objectModel.tilevsep; 
			}
			set
			{ 
				if ( !objectModel.locked )
				{
					objectModel.tilevsep = value; 
				}
			}
		}

		[Inspectable( "sprite_no_export", "Inspector_Tooltip_sprite_no_export", 1433, IsLocalised = false )]
		public bool sprite_no_export
		{ 
			get
			{ 
			 	return objectModel.sprite_no_export; 
			}
			set
			{ 
				if ( !objectModel.locked )
				{
					objectModel.sprite_no_export = value; 
				}
			}
		}

		[Inspectable( "textureGroupId", "Inspector_Tooltip_textureGroupId", 1443, IsLocalised = false )]
		public System.Guid textureGroupId
		{ 
			get
			{ 
			 	return objectModel.textureGroupId; 
			}
			set
			{ 
				if ( !objectModel.locked )
				{
					objectModel.textureGroupId = value; 
				}
			}
		}

		[Inspectable( "out_tilehborder", "Inspector_Tooltip_out_tilehborder", 1453, IsLocalised = false )]
		public int out_tilehborder
		{ 
			get
			{ 
			 	return objectModel.out_tilehborder; 
			}
			set
			{ 
				if ( !objectModel.locked )
				{
					objectModel.out_tilehborder = value; 
				}
			}
		}

		[Inspectable( "out_tilevborder", "Inspector_Tooltip_out_tilevborder", 1463, IsLocalised = false )]
		public int out_tilevborder
		{ 
			get
			{ 
			 	return objectModel.out_tilevborder; 
			}
			set
			{ 
				if ( !objectModel.locked )
				{
					objectModel.out_tilevborder = value; 
				}
			}
		}

		[Inspectable( "out_columns", "Inspector_Tooltip_out_columns", 1473, IsLocalised = false )]
		public int out_columns
		{ 
			get
			{ 
			 	return objectModel.out_columns; 
			}
			set
			{ 
				if ( !objectModel.locked )
				{
					objectModel.out_columns = value; 
				}
			}
		}

		[Inspectable( "tile_count", "Inspector_Tooltip_tile_count", 1483, IsLocalised = false )]
		public int tile_count
		{ 
			get
			{ 
			 	return objectModel.tile_count; 
			}
		}

		[Inspectable( "auto_tile_sets", "Inspector_Tooltip_auto_tile_sets", 1492, IsLocalised = false )]
		public List<GMAutoTileSet_Controller> auto_tile_sets
		{ 
			get
			{ 
				// A null model list gives null rather than an empty list, so callers must handle
				// both.
				if (objectModel.auto_tile_sets == null)
				{
					return null;
				}
				List<GMAutoTileSet_Controller> controllers = new List<GMAutoTileSet_Controller>();
				// Null entries are skipped, so the result can be shorter than the model's list.
				// Each read builds a new list from each model's cached controller.
				foreach ( var model in objectModel.auto_tile_sets )
				{
					if (model != null)
					{
						controllers.Add(model.controller);
					}
				}
				return controllers;
			}
			set
			{ 
				if ( !objectModel.locked )
				{
					// Null clears the model's list rather than emptying it.
					if (value == null)
					{
						objectModel.auto_tile_sets = null;
						return;
					}
					List<GMAutoTileSet_Model> models = new List<GMAutoTileSet_Model>();
					// Each controller is mapped back to its model by id through ModelManager,
					// keeping the given order. The new list then replaces the model's whole list
					// in one assignment.
					foreach (var controller in value)
					{
						models.Add(m_pObject.ModelManager.FindObject<GMAutoTileSet_Model>(controller.id));
					}
objectModel.auto_tile_sets = models; 
				}
			}
		}

		[Inspectable( "tile_animation_frames", "Inspector_Tooltip_tile_animation_frames", 1502, IsLocalised = false )]
		public List<GMTileAnimation_Controller> tile_animation_frames
		{ 
			get
			{ 
				// A null model list gives null, just as for auto_tile_sets.
				if (objectModel.tile_animation_frames == null)
				{
					return null;
				}
				List<GMTileAnimation_Controller> controllers = new List<GMTileAnimation_Controller>();
				// Null entries are skipped and a new controller list is built on each read.
				foreach ( var model in objectModel.tile_animation_frames )
				{
					if (model != null)
					{
						controllers.Add(model.controller);
					}
				}
				return controllers;
			}
			set
			{ 
				if ( !objectModel.locked )
				{
					if (value == null)
					{
						objectModel.tile_animation_frames = null;
						return;
					}
					List<GMTileAnimation_Model> models = new List<GMTileAnimation_Model>();
					foreach (var controller in value)
					{
						// Each controller is looked up by id and the result replaces the whole
						// animation list at once.
						models.Add(m_pObject.ModelManager.FindObject<GMTileAnimation_Model>(controller.id));
					}
objectModel.tile_animation_frames = models; 
				}
			}
		}

		[Inspectable( "tile_animation_speed", "Inspector_Tooltip_tile_animation_speed", 1512, IsLocalised = false )]
		public float tile_animation_speed
		{ 
			get
			{ 
			 	return objectModel.tile_animation_speed; 
			}
			set
			{ 
				if ( !objectModel.locked )
				{
					objectModel.tile_animation_speed = value; 
				}
			}
		}

		[Inspectable( "tile_animation", "Inspector_Tooltip_tile_animation", 1522, IsLocalised = false )]
		public TileAnimation tile_animation
		{ 
			get
			{ 
			 	// There is no setter, so the tile animation can only be replaced inside the model.
			 	return objectModel.tile_animation; 
			}
		}

		[Inspectable( "macroPageTiles", "Inspector_Tooltip_macroPageTiles", 1531, IsLocalised = false )]
		public TileMap macroPageTiles
		{ 
			get
			{ 
			 	return objectModel.macroPageTiles; 
			}
			set
			{ 
				if ( !objectModel.locked )
				{
					objectModel.macroPageTiles = value; 
				}
			}
		}

		[Inspectable( "regen_tilemap", "Inspector_Tooltip_regen_tilemap", 1541, IsLocalised = false )]
		public bool regen_tilemap
		{ 
			get
			{ 
			 	return objectModel.regen_tilemap; 
			}
			set
			{ 
				if ( !objectModel.locked )
				{
					// regen_tilemap is also writable through GMTileSet_View under the same locked
					// check.
					objectModel.regen_tilemap = value; 
				}
			}
		}

		public GMTileSet_Controller( GMTileSet_Model _model )
			: base( _model )
		{
		}

		public new GMTileSet_Controller Clone ()
		{
			return ( GMTileSet_Controller ) base.Clone ();
		}

	}
}
