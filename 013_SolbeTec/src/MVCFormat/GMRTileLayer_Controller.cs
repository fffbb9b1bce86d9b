/*
 * Exposes a tile layer model for editing, mainly through the inspector. Each getter reads the
 * model, and each setter writes to the model only while the model is not locked. The tileset view,
 * x, y and tiles setters must also pass Validation.Validate. Validate gets the property's
 * PropertyInfo, which is looked up by the property's name as a string. Renaming one of those
 * properties without changing its string changes what gets validated.
 */
using System;

using SolbeTec.MVC;

using SolbeTec.Inspector;
using SolbeTec.Core.Utils;

namespace SolbeTec.MVCFormat
{
	[Inspectable("GMRTileLayer")]
	public class GMRTileLayer_Controller : GMRLayer_Controller
	{
		#region Properties
		//--------------------
		// PROPERTIES
		// REAL MODEL
		private GMRTileLayer_Model objectModel 
		{
			get { return m_pObject as GMRTileLayer_Model; }
		}
		
		internal override Type ModelType
		{
			get { return typeof(GMRTileLayer_Model); }
		}
		
		// VIEW
		public GMRTileLayer_View view 
		{
			// Cast of the model's view; null when that view is not a GMRTileLayer_View.
			get { return m_pObject.view as GMRTileLayer_View; }
		}
		#endregion
	
		#region Parent Properties
		//--------------------
		// PARENTS
		public Type parentType 
		{
			get { return typeof(GMRLayer_Controller); }
		}
		public GMRLayer_Controller parent
		{
			// Returns this same controller typed as GMRLayer_Controller, so base-class members
			// hidden by same-named ones here resolve to the base class.
			get { return this; }
		}
	
		/// <summary>
		/// Returns the parent of the current tile map
		/// </summary>
		[Inspectable("parentLayer", "Inspector_Tooltip_parentLayer")]
		public GMRTileLayer_View parentLayer 
		{
			get 
			{ 
				return objectModel.parentLayer; 
			}
			set 
			{
				// Only the lock is checked here; the model setter also drops the value when the
				// model is deleted or the value matches the current one.
				if(objectModel.locked == false)
				{
					objectModel.parentLayer = value; 
				}
			}
		}
		#endregion

		#region Config Properties
		//--------------------
		// CONFIG PROPERTIES
		[Inspectable("tilesetView", "Inspector_Tooltip_tilesetView")]
		[LocalisedRoomLayerFrozenCheck(LocaliseErrorMessage = "Validation_LayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.LayerFrozenConfirm")]
		public GMTileSet_View tilesetView 
		{
			get { return objectModel.tilesetView; }			
			set 
			{ 
				// Both checks must pass: a locked model or a value that Validate rejects leaves
				// the tileset as it was.
				if(objectModel.locked == false && Validation.Validate(value, this.GetType().GetProperty("tilesetView"), m_pObject))
				{
					// The model setter also updates tilesetId and the stored tile size, resizes
					// the grid and turns off inheritance from the parent layer.
					objectModel.tilesetView = value;
				}
			}
		}
		
		[Inspectable("tilesetId", "Inspector_Tooltip_tilesetId")]
		public Guid tilesetId 
		{
			get { return objectModel.tilesetId; }
			
			set
			{
				// No validation runs here, and the model stores only the id without looking up a
				// matching tileset view.
				if(objectModel.locked == false)
				{
					objectModel.tilesetId = value;
				}
			}
		}
		
		[Inspectable("x", "Inspector_Tooltip_x")]
		[LocalisedRoomLayerFrozenCheck(LocaliseErrorMessage = "Validation_LayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.LayerFrozenConfirm")]
		public int x
		{
			get { return objectModel.x; }
			
			set
			{
				if(objectModel.locked == false && Validation.Validate(value, this.GetType().GetProperty("x"), m_pObject))
				{
					objectModel.x = value;
				}
			}
		}
		
		[Inspectable("y", "Inspector_Tooltip_y")]
		[LocalisedRoomLayerFrozenCheck(LocaliseErrorMessage = "Validation_LayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.LayerFrozenConfirm")]
		public int y 
		{
			get { return objectModel.y; }
			
			set
			{
				if(objectModel.locked == false && Validation.Validate(value, this.GetType().GetProperty("y"), m_pObject))
				{
					objectModel.y = value;
				}
			}
		}
		
		[Inspectable("tiles", "Inspector_Tooltip_tiles")]
		[LocalisedRoomLayerFrozenCheck(LocaliseErrorMessage = "Validation_LayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.LayerFrozenConfirm")]
		public TileMap tiles
		{
			get { return objectModel.tiles; }
			
			set
			{
				if(objectModel.locked == false && Validation.Validate(value, this.GetType().GetProperty("tiles"), m_pObject))
				{	
					objectModel.tiles = value;
				}
			}
		}
		
		[Inspectable("prev_tilewidth", "Inspector_Tooltip_prev_tilewidth")]
		public int prev_tilewidth 
		{
			get { return objectModel.prev_tilewidth; }
			
			set
			{
				if (objectModel.locked == false)
				{
					// Stored without validation; the model setter marks itself dirty but raises no
					// change event.
					objectModel.prev_tilewidth = value;
				}
			}
		}
		
		[Inspectable("prev_tileheight", "Inspector_Tooltip_prev_tileheight")]
		public int prev_tileheight 
		{
			get { return objectModel.prev_tileheight; }
			
			set
			{
				if (objectModel.locked == false)
				{
					objectModel.prev_tileheight = value;
				}
			}
		}
		#endregion
		
		//--------------------
		// Constructors

		public GMRTileLayer_Controller(GMRTileLayer_Model _model) : base(_model)
		{
		
		}
		
		//--------------------
		// CLONE
		public new GMRTileLayer_Controller Clone()
		{
			return (GMRTileLayer_Controller) base.Clone();
		}
	}
}
