/*
 * Gives read access to a tile set model, with the same properties as the controller but without
 * validation or inspector attributes. The auto-tile set and animation lists are turned into their
 * views. regen_tilemap is the only property that can be set through this view, and only while the
 * model is unlocked.
 */
using System.Collections.Generic;
using System;
using SolbeTec.MVC;
using SolbeTec;

namespace SolbeTec.MVCFormat
{
	public class GMTileSet_View : GMResource_View
	{
		private GMTileSet_Model objectModel { get { return m_pObject as GMTileSet_Model; } }
		internal override System.Type ModelType { get { return typeof ( GMTileSet_Model ); } }

		public System.Type parentType { get { return typeof ( GMResource_View ); } }
		public GMResource_View parent { get { return this; } }


		public GMSprite_View spriteView
		{ 
			get
			{ 
			 	return objectModel.spriteView; 
			}
		}

		public Guid spriteId
		{ 
			get
			{ 
			 	return objectModel.spriteId; 
			}
		}

		public int tilewidth
		{ 
			get
			{ 
			 	return objectModel.tilewidth; 
			}
		}

		public int tileheight
		{ 
			get
			{ 
			 	return objectModel.tileheight; 
			}
		}

		public int tilexoff
		{ 
			get
			{ 
			 	return objectModel.tilexoff; 
			}
		}

		public int tileyoff
		{ 
			get
			{ 
			 	return objectModel.tileyoff; 
			}
		}

		public int tilehsep
		{ 
			get
			{ 
			 	return objectModel.tilehsep; 
			}
		}

		public int tilevsep
		{ 
			get
			{ 
			 	return objectModel.tilevsep; 
			}
		}

		public bool sprite_no_export
		{ 
			get
			{ 
			 	return objectModel.sprite_no_export; 
			}
		}

		public Guid textureGroupId
		{ 
			get
			{ 
			 	return objectModel.textureGroupId; 
			}
		}

		public int out_tilehborder
		{ 
			get
			{ 
			 	return objectModel.out_tilehborder; 
			}
		}

		public int out_tilevborder
		{ 
			get
			{ 
			 	return objectModel.out_tilevborder; 
			}
		}

		public int out_columns
		{ 
			get
			{ 
			 	return objectModel.out_columns; 
			}
		}

		public int tile_count
		{ 
			get
			{ 
			 	return objectModel.tile_count; 
			}
		}

		public List<GMAutoTileSet_View> auto_tile_sets
		{ 
			get
			{ 
				// A null model list is passed on as null, not as an empty list.
				if (objectModel.auto_tile_sets == null)
				{
					return null;
				}
				List<GMAutoTileSet_View> views = new List<GMAutoTileSet_View>();
				// Null entries are skipped and each read builds a new list. Each model returns its
				// own cached view, so repeated reads give the same view objects in fresh lists.
				foreach ( var model in objectModel.auto_tile_sets )
				{
					if (model != null)
					{
						views.Add(model.view);
					}
				}
				return views;
			}
		}

		public List<GMTileAnimation_View> tile_animation_frames
		{ 
			get
			{ 
				// A null animation list is passed on as null.
				if (objectModel.tile_animation_frames == null)
				{
					return null;
				}
				List<GMTileAnimation_View> views = new List<GMTileAnimation_View>();
				// Null entries are skipped, and a new list of the models' cached views is built on
				// each read.
				foreach ( var model in objectModel.tile_animation_frames )
				{
					if (model != null)
					{
						views.Add(model.view);
					}
				}
				return views;
			}
		}

		public float tile_animation_speed
		{ 
			get
			{ 
			 	return objectModel.tile_animation_speed; 
			}
		}

		public TileAnimation tile_animation
		{ 
			get
			{ 
			 	return objectModel.tile_animation; 
			}
		}

		public TileMap macroPageTiles
		{ 
			get
			{ 
			 	return objectModel.macroPageTiles; 
			}
		}

		public bool regen_tilemap
		{ 
			get
			{ 
			 	return objectModel.regen_tilemap; 
			}
			// Only the locked check guards this write; no validation runs here.
			set
			{ 
				if ( !objectModel.locked )
				{
					objectModel.regen_tilemap = value; 
				}
			}
		}

		public GMTileSet_View( GMTileSet_Model _model )
			: base( _model )
		{
		}

		public new GMTileSet_View Clone ()
		{
			return ( GMTileSet_View ) base.Clone ();
		}

	}
}
