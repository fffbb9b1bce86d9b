namespace SolbeTec.MVCFormat
{
	using System;
	using System.Collections.Generic;
	using SolbeTec.Resources;

	/// <summary>
	/// Read-only view over a GMRoom_Model; it exposes getters only, plus a few model calls.
	/// </summary>
	public class GMRoom_View : GMResource_View
	{
		/// <summary>
		/// GMRoom_View Constructor.
		/// </summary>
		public GMRoom_View( GMRoom_Model _model ) : base( _model )
		{
		}

		/// <summary>
		/// GMRoom_View Clone code
		/// </summary>
		/// <returns>Returns a clone of the GMRoom_View.</returns>
		public new GMRoom_View Clone()
		{
			// The cast succeeds only while the base Clone returns a GMRoom_View instance;
			// otherwise it throws InvalidCastException.
			return ( GMRoom_View ) base.Clone();
		}

		// accessors
		#region accessors

    	private GMRoom_Model objectModel { get { return m_pObject as GMRoom_Model; } }
		/// <summary>
		/// Must match the type objectModel casts to, or objectModel is null and every getter
		/// throws.
		/// </summary>
		internal override Type ModelType { get { return typeof( GMRoom_Model ); } }
		public Type parentType { get { return typeof( GMResource_View ); } }
		/// <summary>
		/// parent is this same object, typed as the base view.
		/// </summary>
		public GMResource_View parent { get { return this; } }

		#endregion

		// properties

		#region properties
		
		/// <summary>
		/// Gets the sequenceId property
		/// </summary>
		public Guid sequenceId
		{
			get
			{
				return objectModel.sequenceId;
			}
		}

		/// <summary>
		/// Gets the volume property
		/// </summary>
		public float volume
		{
			get
			{
				return objectModel.volume;
			}
		}

		/// <summary>
		/// Gets the IsDnD property
		/// </summary>
		public bool IsDnD
		{
			get
			{
				return objectModel.IsDnD;
			}
		}

		/// <summary>
		/// Gets the parentRoom property
		/// </summary>
		public SolbeTec.MVCFormat.GMRoom_View parentRoom
		{
			get
			{
				return objectModel.parentRoom;
			}
		}

		/// <summary>
		/// Gets the parentId property
		/// </summary>
		public Guid parentId
		{
			get
			{
				return objectModel.parentId;
			}
		}

		/// <summary>
		/// Gets the views property
		/// </summary>
		public List<SolbeTec.MVCFormat.GMRView_View> views
		{
			get
			{
				if ( objectModel.views == null )
				{
					return null;
				}
				// Fresh list each call with null model entries skipped, so its count can be less
				// than the model's.
				List< SolbeTec.MVCFormat.GMRView_View > lret = new List<SolbeTec.MVCFormat.GMRView_View>();
				foreach( SolbeTec.MVCFormat.GMRView_Model var in objectModel.views )
                {
					if ( var != null )
					{
						lret.Add( var.view );
					}
                }
                return lret;
			}
		}

		/// <summary>
		/// Gets the updatingLayers property
		/// </summary>
		public bool updatingLayers
		{
			get
			{
				return objectModel.updatingLayers;
			}
		}

		/// <summary>
		/// Gets the updatingDepths property
		/// </summary>
		public bool updatingDepths
		{
			get
			{
				return objectModel.updatingDepths;
			}
		}

		/// <summary>
		/// Gets the layers property
		/// </summary>
		public List<SolbeTec.MVCFormat.GMRLayer_View> layers
		{
			get
			{
				if ( objectModel.layers == null )
				{
					return null;
				}
				// Returns views of the layers, not controllers, keeping callers of this class
				// read-only.
				List< SolbeTec.MVCFormat.GMRLayer_View > lret = new List<SolbeTec.MVCFormat.GMRLayer_View>();
				foreach( SolbeTec.MVCFormat.GMRLayer_Model var in objectModel.layers )
                {
					if ( var != null )
					{
						lret.Add( var.view );
					}
                }
                return lret;
			}
		}

		/// <summary>
		/// Gets the inheritLayers property
		/// </summary>
		public bool inheritLayers
		{
			get
			{
				return objectModel.inheritLayers;
			}
		}

		/// <summary>
		/// Gets the creationCodeFile property
		/// </summary>
		public string creationCodeFile
		{
			get
			{
				return objectModel.creationCodeFile;
			}
		}

		/// <summary>
		/// Gets the instanceCreationOrderIDs property
		/// </summary>
		public List<Guid> instanceCreationOrderIDs
		{
			get
			{
				if ( objectModel.instanceCreationOrderIDs == null )
				{
					return null;
				}
				// A copy, so callers cannot change the model's id order through it.
				return new List< Guid >( objectModel.instanceCreationOrderIDs );
			}
		}

		/// <summary>
		/// Gets the instanceCreationOrder property
		/// </summary>
		public List<SolbeTec.MVCFormat.GMRInstance_Controller> instanceCreationOrder
		{
			get
			{
				if ( objectModel.instanceCreationOrder == null )
				{
					return null;
				}
				// This hands out instance controllers, not views, so items taken from this
				// read-only view can still be edited.
				return new List< SolbeTec.MVCFormat.GMRInstance_Controller >( objectModel.instanceCreationOrder );
			}
		}

		/// <summary>
		/// Gets the Width property
		/// </summary>
		public int Width
		{
			get
			{
				return objectModel.Width;
			}
		}

		/// <summary>
		/// Gets the Height property
		/// </summary>
		public int Height
		{
			get
			{
				return objectModel.Height;
			}
		}

		/// <summary>
		/// Gets the persistent property
		/// </summary>
		public bool persistent
		{
			get
			{
				return objectModel.persistent;
			}
		}

		/// <summary>
		/// Gets the enableViews property
		/// </summary>
		public bool enableViews
		{
			get
			{
				return objectModel.enableViews;
			}
		}

		/// <summary>
		/// Gets the clearViewBackground property
		/// </summary>
		public bool clearViewBackground
		{
			get
			{
				return objectModel.clearViewBackground;
			}
		}

		/// <summary>
		/// Gets the clearDisplayBuffer property
		/// </summary>
		public bool clearDisplayBuffer
		{
			get
			{
				return objectModel.clearDisplayBuffer;
			}
		}

		/// <summary>
		/// Gets the PhysicsWorld property
		/// </summary>
		public bool PhysicsWorld
		{
			get
			{
				return objectModel.PhysicsWorld;
			}
		}

		/// <summary>
		/// Gets the PhysicsWorldGravityX property
		/// </summary>
		public float PhysicsWorldGravityX
		{
			get
			{
				return objectModel.PhysicsWorldGravityX;
			}
		}

		/// <summary>
		/// Gets the PhysicsWorldGravityY property
		/// </summary>
		public float PhysicsWorldGravityY
		{
			get
			{
				return objectModel.PhysicsWorldGravityY;
			}
		}

		/// <summary>
		/// Gets the PhysicsWorldPixToMeters property
		/// </summary>
		public float PhysicsWorldPixToMeters
		{
			get
			{
				return objectModel.PhysicsWorldPixToMeters;
			}
		}

		/// <summary>
		/// Gets the inheritCode property
		/// </summary>
		public bool inheritCode
		{
			get
			{
				return objectModel.inheritCode;
			}
		}

		/// <summary>
		/// Gets the inheritCreationOrder property
		/// </summary>
		public bool inheritCreationOrder
		{
			get
			{
				return objectModel.inheritCreationOrder;
			}
		}

		/// <summary>
		/// Gets the inheritRoomSettings property
		/// </summary>
		public bool inheritRoomSettings
		{
			get
			{
				return objectModel.inheritRoomSettings;
			}
		}

		/// <summary>
		/// Gets the inheritViewSettings property
		/// </summary>
		public bool inheritViewSettings
		{
			get
			{
				return objectModel.inheritViewSettings;
			}
		}

		/// <summary>
		/// Gets the inheritPhysicsSettings property
		/// </summary>
		public bool inheritPhysicsSettings
		{
			get
			{
				return objectModel.inheritPhysicsSettings;
			}
		}

		/// <summary>
		/// Gets the roomSettings property
		/// </summary>
		public SolbeTec.MVCFormat.GMRoomSettings_View roomSettings
		{
			get
			{
				if ( objectModel.roomSettings == null )
				{
					return null;
				}
				return objectModel.roomSettings.view;
			}
		}

		/// <summary>
		/// Gets the viewSettings property
		/// </summary>
		public SolbeTec.MVCFormat.GMRoomViewSettings_View viewSettings
		{
			get
			{
				if ( objectModel.viewSettings == null )
				{
					return null;
				}
				return objectModel.viewSettings.view;
			}
		}

		/// <summary>
		/// Gets the physicsSettings property
		/// </summary>
		public SolbeTec.MVCFormat.GMRoomPhysicsSettings_View physicsSettings
		{
			get
			{
				if ( objectModel.physicsSettings == null )
				{
					return null;
				}
				return objectModel.physicsSettings.view;
			}
		}
		#endregion //Properties
		// functions

			#region functions

		public string CreationCode(string _config = null)
		{
			// The _config argument is forwarded, as in the controller.
			return objectModel.CreationCode( _config );
		}
		
		public GMRInstance_Controller RetrieveInstance( System.Guid _id )
		{
			return objectModel.RetrieveInstance( _id );
		}
		
		public void SetLayersOwnerRoom(  )
		{
			// Unlike the getters, this forwards a call that can change the model.
			objectModel.SetLayersOwnerRoom(  );
		}
		
		public void UpdateInstanceCreationOrder(  )
		{
			objectModel.UpdateInstanceCreationOrder(  );
		}
		#endregion //functions
	}
}
