/*
 * Read-only counterpart to the tile layer controller. Every property reads straight from the
 * underlying GMRTileLayer_Model. Because of that, tilesetView, tilesetId, x and y come back
 * already resolved against the parent layer whenever the model inherits its settings.
 */
using System;

using SolbeTec.MVC;

using SolbeTec.Inspector;
using SolbeTec.Core.Utils;

namespace SolbeTec.MVCFormat
{
	public class GMRTileLayer_View : GMRLayer_View
	{
		#region Properties
		//--------------------
		// PROPERTIES
		private GMRTileLayer_Model objectModel 
		{
			get { return m_pObject as GMRTileLayer_Model; }
		}

		internal override Type ModelType
		{
			get { return typeof(GMRTileLayer_Model); }
		}
		#endregion

		#region Parent Properties
		//--------------------
		// PARENTS
		public Type parentType 
		{
			get { return typeof(GMRLayer_View); }
		}
		public GMRLayer_View parent
		{
			// Returns this same view typed as GMRLayer_View, so base-class members hidden by
			// same-named ones here stay reachable.
			get { return this; }
		}
	
		public GMRTileLayer_View parentLayer 
		{
			get { return objectModel.parentLayer; }
		}
		
		public GMTileSet_View tilesetView 
		{
			get { return objectModel.tilesetView; }			
		}
		
		public Guid tilesetId 
		{
			get { return objectModel.tilesetId; }
		}
		
		public int x
		{
			get { return objectModel.x; }
		}
		
		public int y 
		{
			get { return objectModel.y; }
		}
		
		public TileMap tiles
		{
			// The grid is never taken from the parent layer; inheritance is handled inside the
			// TileMap itself.
			get { return objectModel.tiles; }
		}
		
		public int prev_tilewidth 
		{
			get { return objectModel.prev_tilewidth; }
		}
		
		public int prev_tileheight 
		{
			get { return objectModel.prev_tileheight; }
		}
		#endregion
		
		//--------------------
		// Constructors

		public GMRTileLayer_View(GMRTileLayer_Model _model) : base(_model)
		{
		
		}
		
		//--------------------
		// CLONE
		public GMRTileLayer_View Clone()
		{
			return (GMRTileLayer_View) base.Clone();
		}
	}
}
