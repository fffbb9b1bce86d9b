/*
 * Gives read-only access to a tile animation model: the name, a copied frame list, the owner tile
 * set view and the frame count, each read straight from the model.
 */
using System.Collections.Generic;
using System;
using SolbeTec.MVC;
using SolbeTec;

namespace SolbeTec.MVCFormat
{
	public class GMTileAnimation_View : ViewBase
	{
		private GMTileAnimation_Model objectModel { get { return m_pObject as GMTileAnimation_Model; } }
		internal override System.Type ModelType { get { return typeof ( GMTileAnimation_Model ); } }

		public System.Type parentType { get { return typeof ( ViewBase ); } }
		public ViewBase parent { get { return this; } }


		public string name
		{ 
			get
			{ 
			 	return objectModel.name; 
			}
		}

		public List< uint > frames
		{ 
			get
			{ 
				if (objectModel.frames == null)
				{
					return null;
				}
				// Returns a copy, so callers editing it do not affect the model; a null model list
				// is returned as null.
				return new List<uint>(objectModel.frames);
			}
		}

		public GMTileSet_View ownerTileSet
		{ 
			get
			{ 
			 	return objectModel.ownerTileSet; 
			}
		}

		public GMTileAnimation_View( GMTileAnimation_Model _model )
			: base( _model )
		{
		}

		public new GMTileAnimation_View Clone ()
		{
			return ( GMTileAnimation_View ) base.Clone ();
		}




		public int GetFrameCount()
		{
			return objectModel.GetFrameCount();
		}
	}
}
