/*
 * Exposes a tile animation model to the inspector. Name and frames can be edited while the model
 * is unlocked, the owner tile set is read-only, and frame counting is passed on to the model.
 */
using System.Collections.Generic;
using SolbeTec.MVC;
using SolbeTec.Inspector;
using System;

namespace SolbeTec.MVCFormat
{
	[Inspectable( "GMTileAnimation", null, 2000, IsLocalised = false )]
	public class GMTileAnimation_Controller : ControllerBase
	{
		private GMTileAnimation_Model objectModel { get { return m_pObject as GMTileAnimation_Model; } }
		internal override System.Type ModelType { get { return typeof ( GMTileAnimation_Model ); } }

		public GMTileAnimation_View view
		{
			get { return m_pObject.view as GMTileAnimation_View; }
		}

		public System.Type parentType { get { return typeof ( ControllerBase ); } }
		public ControllerBase parent { get { return this; } }

		[LocalisedStringLength( 1, 999, LocaliseErrorMessage = "Validate_NameLength" )]
		[Inspectable( "name", "Inspector_Tooltip_name", 2030, IsLocalised = false )]
		public string name
		{ 
			get
			{ 
			 	return objectModel.name; 
			}
			set
			{ 
				// The locked check runs first, then Validation.Validate receives the value with
				// this property's reflection info, which carries the 1 to 999 length attribute;
				// the model is set only when both pass.
				if ( !objectModel.locked && Validation.Validate<string>( value, this.GetType().GetProperty("name"), m_pObject, true ) )
				{
					objectModel.name = value; 
				}
			}
		}

		[Inspectable( "frames", "Inspector_Tooltip_frames", 2040, IsLocalised = false )]
		public List< uint > frames
		{ 
			get
			{ 
				if (objectModel.frames == null)
				{
					return null;
				}
				// Returns a copy, so editing the returned list leaves the model unchanged; changes
				// must go through the setter.
				return new List<uint>(objectModel.frames);
			}
			set
			{ 
				if ( !objectModel.locked )
				{
					if (value == null)
					{
						objectModel.frames = null;
						return;
					}
// The value is copied, so later edits to the caller's list do not reach the model; null clears the
// frames instead.
objectModel.frames = new List<uint>(value);
				}
			}
		}

		[Inspectable( "ownerTileSet", "Inspector_Tooltip_ownerTileSet", 2050, IsLocalised = false )]
		public GMTileSet_View ownerTileSet
		{ 
			get
			{ 
			 	return objectModel.ownerTileSet; 
			}
		}

		public GMTileAnimation_Controller( GMTileAnimation_Model _model )
			: base( _model )
		{
		}

		public new GMTileAnimation_Controller Clone ()
		{
			return ( GMTileAnimation_Controller ) base.Clone ();
		}




		public int GetFrameCount()
		{
			return objectModel.GetFrameCount();
		}
	}
}
