namespace SolbeTec.MVCFormat
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Inspectable controller over a GMRoom_Model. Every setter here is a silent no-op while the
	/// model is locked, so callers cannot tell from the setter alone whether a write took effect.
	/// </summary>
	[SolbeTec.Inspector.InspectableAttribute("GMRoom", null,1814,IsLocalised = false)]
	public class GMRoom_Controller : GMResource_Controller
	{
		/// <summary>
		/// GMRoom_Controller Constructor.
		/// </summary>
		public GMRoom_Controller( GMRoom_Model _model ) : base( _model )
		{
		}

		/// <summary>
		/// GMRoom_Controller Clone code
		/// </summary>
		/// <returns>Returns a clone of the GMRoom_Controller.</returns>
		public new GMRoom_Controller Clone()
		{
			// The cast holds only while the base Clone yields an object of the runtime type; if it
			// returns a plain base instance this throws InvalidCastException.
			return ( GMRoom_Controller ) base.Clone();
		}

		// functions
		#region functions

		public void UpdateLayers( List<SolbeTec.MVCFormat.GMRLayer_Controller> _newlayers , Dictionary<GMRLayer_Controller, List<GMRLayer_Controller>> _subchanges )
		{
			// Pure pass-through to the model; the controller adds no lock check here, so layer
			// updates run even while the room is locked.
			objectModel.UpdateLayers( _newlayers, _subchanges );
		}
		
		/// <summary>
		/// Also bypasses the locked check, unlike the property setters below.
		/// </summary>
		public void UnhookLayerInheritance( List<GMRLayer_View> _parentLayers , bool _onlyBrokenInheritance )
		{
			objectModel.UnhookLayerInheritance( _parentLayers, _onlyBrokenInheritance );
		}
		
		public void UnhookItemInheritance( SolbeTec.MVCFormat.GMRLayer_View _parentLayer , List<SolbeTec.MVCFormat.GMRItem_View> _parentItems , bool _onlyBrokenInheritance )
		{
			objectModel.UnhookItemInheritance( _parentLayer, _parentItems, _onlyBrokenInheritance );
		}
		
		public void OnLayerUndoComplete(  )
		{
			objectModel.OnLayerUndoComplete(  );
		}
		
		internal void UpdateLayerDepths( bool _overrideUserDepths )
		{
			objectModel.UpdateLayerDepths( _overrideUserDepths );
		}
		
		/// <summary>
		/// The _config argument is forwarded to the model, so each config gets its own
		/// creation code.
		/// </summary>
		public string CreationCode(string _config = null)
		{
			return objectModel.CreationCode( _config );
		}
		
		public GMRInstance_Controller RetrieveInstance( System.Guid _id )
		{
			return objectModel.RetrieveInstance( _id );
		}
		
		public void SetLayersOwnerRoom(  )
		{
			objectModel.SetLayersOwnerRoom(  );
		}
		
		public void UpdateInstanceCreationOrder(  )
		{
			objectModel.UpdateInstanceCreationOrder(  );
		}
		#endregion //functions

		// accessors
		#region accessors

    	private GMRoom_Model objectModel { get { return m_pObject as GMRoom_Model; } }
		/// <summary>
		/// Tells the base which model type this controller wraps; it must match the type
		/// objectModel casts to, or objectModel becomes null and every member throws.
		/// </summary>
		internal override Type ModelType { get { return typeof( GMRoom_Model ); } }
		/// <summary>
		/// Returns null if the model's view is not a GMRoom_View.
		/// </summary>
		public SolbeTec.MVCFormat.GMRoom_View view { get { return m_pObject.view as GMRoom_View; } }
		public Type parentType { get { return typeof( GMResource_Controller ); } }
		/// <summary>
		/// parent is this object itself, typed as the base controller, with parentType naming that
		/// base type.
		/// </summary>
		public GMResource_Controller parent { get { return this; } }

		// properties
		#region properties

        /// <summary>
        /// Gets or sets the Value of the property sequenceId
        /// </summary>
        [SolbeTec.Inspector.InspectableAttribute("sequenceId", "Inspector_Tooltip_sequenceId",1843,IsLocalised = false)]
		public Guid sequenceId
		{
			get
			{
				return objectModel.sequenceId;
			}
			set
			{
				// Writes are dropped without error while the model is locked; the same rule
				// applies to every setter in this class.
				if ( !objectModel.locked )
				{
					objectModel.sequenceId = value;
				}
			}			
		}

        /// <summary>
        /// Gets or sets the Value of the property volume
        /// </summary>
        [SolbeTec.Inspector.InspectableAttribute("volume", "Inspector_Tooltip_volume",1853,IsLocalised = false)]
		public float volume
		{
			get
			{
				return objectModel.volume;
			}
			set
			{
				if ( !objectModel.locked )
				{
					objectModel.volume = value;
				}
			}			
		}

        /// <summary>
        /// Gets or sets the Value of the property IsDnD
        /// </summary>
        [SolbeTec.Inspector.InspectableAttribute("IsDnD", "Inspector_Tooltip_IsDnD",1863,IsLocalised = false)]
		public bool IsDnD
		{
			get
			{
				return objectModel.IsDnD;
			}
			set
			{
				if ( !objectModel.locked )
				{
					objectModel.IsDnD = value;
				}
			}			
		}

        /// <summary>
        /// Gets or sets the Value of the property parentRoom
        /// </summary>
        [SolbeTec.Inspector.InspectableAttribute("parentRoom", "Inspector_Tooltip_parentRoom",1873,IsLocalised = false)]
		public SolbeTec.MVCFormat.GMRoom_View parentRoom
		{
			get
			{
				return objectModel.parentRoom;
			}
			set
			{
				if ( !objectModel.locked )
				{
					objectModel.parentRoom = value;
				}
			}			
		}

        /// <summary>
        /// Gets or sets the Value of the property parentId
        /// </summary>
        [SolbeTec.Inspector.InspectableAttribute("parentId", "Inspector_Tooltip_parentId",1883,IsLocalised = false)]
		public Guid parentId
		{
			get
			{
				return objectModel.parentId;
			}
			set
			{
				if ( !objectModel.locked )
				{
					objectModel.parentId = value;
				}
			}			
		}

        /// <summary>
        /// Gets or sets the Value of the property views
        /// </summary>
        [SolbeTec.Inspector.InspectableAttribute("views", "Inspector_Tooltip_views",1893,IsLocalised = false)]
		public List<SolbeTec.MVCFormat.GMRView_Controller> views
		{
			get
			{
				// A null model list yields null rather than an empty list, so callers must tell
				// "no list" from "empty list".
				if ( objectModel.views == null )
				{
					return null;
				}
				// Builds a fresh list of controllers each call, skipping null entries, so the
				// result can be shorter than the model list and edits to it do not reach the
				// model.
				List< SolbeTec.MVCFormat.GMRView_Controller > lret = new List<SolbeTec.MVCFormat.GMRView_Controller>();
				foreach( SolbeTec.MVCFormat.GMRView_Model var in objectModel.views )
                {
					if ( var != null )
					{
						lret.Add( var.controller );
					}
                }
                return lret;
			}
			set
			{
				if ( !objectModel.locked )
				{
				    if ( value == null )
                    {
                        objectModel.views = null;
                    }
                    else
                    {
                        List<SolbeTec.MVCFormat.GMRView_Model> lret = new List<SolbeTec.MVCFormat.GMRView_Model>();
                        foreach ( SolbeTec.MVCFormat.GMRView_Controller var in value )
                        {
                            // Each controller is resolved back to its model by id through the
                            // ModelManager; a controller whose id is not registered there is
                            // looked up all the same and its result is stored as is.
                            lret.Add( m_pObject.ModelManager.FindObject<SolbeTec.MVCFormat.GMRView_Model>( var.id ) );
                        }
                        // The model list is replaced wholesale, not merged.
                        objectModel.views = lret;
                    }
				}
			}			
		}

        /// <summary>
        /// Gets or sets the Value of the property updatingLayers
        /// </summary>
        [SolbeTec.Inspector.InspectableAttribute("updatingLayers", "Inspector_Tooltip_updatingLayers",1903,IsLocalised = false)]
		public bool updatingLayers
		{
			get
			{
				return objectModel.updatingLayers;
			}
			set
			{
				if ( !objectModel.locked )
				{
					objectModel.updatingLayers = value;
				}
			}			
		}

        /// <summary>
        /// Gets or sets the Value of the property updatingDepths
        /// </summary>
        [SolbeTec.Inspector.InspectableAttribute("updatingDepths", "Inspector_Tooltip_updatingDepths",1913,IsLocalised = false)]
		public bool updatingDepths
		{
			get
			{
				return objectModel.updatingDepths;
			}
			set
			{
				if ( !objectModel.locked )
				{
					objectModel.updatingDepths = value;
				}
			}			
		}

        /// <summary>
        /// Gets or sets the Value of the property layers
        /// </summary>
        [SolbeTec.Inspector.InspectableAttribute("layers", "Inspector_Tooltip_layers",1923,IsLocalised = false)]
		public List<SolbeTec.MVCFormat.GMRLayer_Controller> layers
		{
			get
			{
				if ( objectModel.layers == null )
				{
					return null;
				}
				// Same shape as views: fresh list, null entries skipped, so indices need not line
				// up with the model's list.
				List< SolbeTec.MVCFormat.GMRLayer_Controller > lret = new List<SolbeTec.MVCFormat.GMRLayer_Controller>();
				foreach( SolbeTec.MVCFormat.GMRLayer_Model var in objectModel.layers )
                {
					if ( var != null )
					{
						lret.Add( var.controller );
					}
                }
                return lret;
			}
			set
			{
				if ( !objectModel.locked )
				{
				    if ( value == null )
                    {
                        objectModel.layers = null;
                    }
                    else
                    {
                        List<SolbeTec.MVCFormat.GMRLayer_Model> lret = new List<SolbeTec.MVCFormat.GMRLayer_Model>();
                        foreach ( SolbeTec.MVCFormat.GMRLayer_Controller var in value )
                        {
                            // Layers are stored as models found by id, not as the controllers
                            // passed in.
                            lret.Add( m_pObject.ModelManager.FindObject<SolbeTec.MVCFormat.GMRLayer_Model>( var.id ) );
                        }
                        objectModel.layers = lret;
                    }
				}
			}			
		}

        /// <summary>
        /// Gets or sets the Value of the property inheritLayers
        /// </summary>
        [SolbeTec.Inspector.InspectableAttribute("inheritLayers", "Inspector_Tooltip_inheritLayers",1933,IsLocalised = false)]
		public bool inheritLayers
		{
			get
			{
				return objectModel.inheritLayers;
			}
			set
			{
				if ( !objectModel.locked )
				{
					objectModel.inheritLayers = value;
				}
			}			
		}

        /// <summary>
        /// Gets or sets the Value of the property creationCodeFile
        /// </summary>
        [SolbeTec.Inspector.InspectableAttribute("creationCodeFile", "Inspector_Tooltip_creationCodeFile",1943,IsLocalised = false)]
		public string creationCodeFile
		{
			get
			{
				return objectModel.creationCodeFile;
			}
			set
			{
				if ( !objectModel.locked )
				{
					objectModel.creationCodeFile = value;
				}
			}			
		}

        /// <summary>
        /// Gets or sets the Value of the property instanceCreationOrderIDs
        /// </summary>
        [SolbeTec.Inspector.InspectableAttribute("instanceCreationOrderIDs", "Inspector_Tooltip_instanceCreationOrderIDs",1953,IsLocalised = false)]
		public List<Guid> instanceCreationOrderIDs
		{
			get
			{
				if ( objectModel.instanceCreationOrderIDs == null )
				{
					return null;
				}
				// Returns a copy, so adding or removing ids on the result does not change the
				// model; assign the whole list back to commit.
				return new List< Guid >( objectModel.instanceCreationOrderIDs );
			}
			set
			{
				if ( !objectModel.locked )
				{
				    if ( value == null )
                    {
                        objectModel.instanceCreationOrderIDs = null;
                    }
                    else
                    {
                        // Copies the incoming list, so later edits by the caller do not leak into
                        // the model.
                        objectModel.instanceCreationOrderIDs = new List<Guid>( value );
                    }
				}
			}			
		}

        /// <summary>
        /// Gets or sets the Value of the property instanceCreationOrder
        /// </summary>
        [SolbeTec.Inspector.InspectableAttribute("instanceCreationOrder", "Inspector_Tooltip_instanceCreationOrder",1963,IsLocalised = false)]
		public List<SolbeTec.MVCFormat.GMRInstance_Controller> instanceCreationOrder
		{
			get
			{
				if ( objectModel.instanceCreationOrder == null )
				{
					return null;
				}
				// Shallow copy: the list is new but the instance controllers inside are shared
				// with the model.
				return new List< SolbeTec.MVCFormat.GMRInstance_Controller >( objectModel.instanceCreationOrder );
			}
			set
			{
				if ( !objectModel.locked )
				{
				    if ( value == null )
                    {
                        objectModel.instanceCreationOrder = null;
                    }
                    else
                    {
                        objectModel.instanceCreationOrder = new List<SolbeTec.MVCFormat.GMRInstance_Controller>( value );
                    }
				}
			}			
		}

        /// <summary>
        /// Gets or sets the Width property
        /// </summary>
        [SolbeTec.MVC.LocalisedRange( 1, 999999
		, LocaliseErrorMessage = "Validate_Range" )]
        [SolbeTec.Inspector.InspectableAttribute("Width", "Inspector_Tooltip_Width",1974,IsLocalised = false)]
		public int Width
		{
			get
			{
				return objectModel.Width;
			}
			set
			{
                // Both the lock and the LocalisedRange check must pass; a value outside 1..999999,
                // e.g. 0 or 1000000, is rejected and the old width kept. The property is looked up
                // by name, so renaming Width without the string breaks validation.
                if (!objectModel.locked && SolbeTec.MVC.Validation.Validate<int>(value, GetType().GetProperty("Width"), m_pObject, true)) // Auto-generated validation
                {
                    objectModel.Width = value;
                }
			}		
		}

        /// <summary>
        /// Gets or sets the Height property
        /// </summary>
        [SolbeTec.MVC.LocalisedRange( 1, 999999
		, LocaliseErrorMessage = "Validate_Range" )]
        [SolbeTec.Inspector.InspectableAttribute("Height", "Inspector_Tooltip_Height",1985,IsLocalised = false)]
		public int Height
		{
			get
			{
				return objectModel.Height;
			}
			set
			{
                // Same rule as Width: locked or out of the 1..999999 range means the write is
                // ignored.
                if (!objectModel.locked && SolbeTec.MVC.Validation.Validate<int>(value, GetType().GetProperty("Height"), m_pObject, true)) // Auto-generated validation
                {
                    objectModel.Height = value;
                }
			}		
		}

        /// <summary>
        /// Gets or sets the Value of the property persistent
        /// </summary>
        [SolbeTec.Inspector.InspectableAttribute("persistent", "Inspector_Tooltip_persistent",1995,IsLocalised = false)]
		public bool persistent
		{
			get
			{
				return objectModel.persistent;
			}
			set
			{
				if ( !objectModel.locked )
				{
					objectModel.persistent = value;
				}
			}			
		}

        /// <summary>
        /// Gets or sets the Value of the property enableViews
        /// </summary>
        [SolbeTec.Inspector.InspectableAttribute("enableViews", "Inspector_Tooltip_enableViews",2005,IsLocalised = false)]
		public bool enableViews
		{
			get
			{
				return objectModel.enableViews;
			}
			set
			{
				if ( !objectModel.locked )
				{
					objectModel.enableViews = value;
				}
			}			
		}

        /// <summary>
        /// Gets or sets the Value of the property clearViewBackground
        /// </summary>
        [SolbeTec.Inspector.InspectableAttribute("clearViewBackground", "Inspector_Tooltip_clearViewBackground",2015,IsLocalised = false)]
		public bool clearViewBackground
		{
			get
			{
				return objectModel.clearViewBackground;
			}
			set
			{
				if ( !objectModel.locked )
				{
					objectModel.clearViewBackground = value;
				}
			}			
		}

        /// <summary>
        /// Gets or sets the Value of the property clearDisplayBuffer
        /// </summary>
        [SolbeTec.Inspector.InspectableAttribute("clearDisplayBuffer", "Inspector_Tooltip_clearDisplayBuffer",2025,IsLocalised = false)]
		public bool clearDisplayBuffer
		{
			get
			{
				return objectModel.clearDisplayBuffer;
			}
			set
			{
				if ( !objectModel.locked )
				{
					objectModel.clearDisplayBuffer = value;
				}
			}			
		}

        /// <summary>
        /// Gets or sets the Value of the property PhysicsWorld
        /// </summary>
        [SolbeTec.Inspector.InspectableAttribute("PhysicsWorld", "Inspector_Tooltip_PhysicsWorld",2035,IsLocalised = false)]
		public bool PhysicsWorld
		{
			get
			{
				return objectModel.PhysicsWorld;
			}
			set
			{
				if ( !objectModel.locked )
				{
					objectModel.PhysicsWorld = value;
				}
			}			
		}

        /// <summary>
        /// Gets or sets the Value of the property PhysicsWorldGravityX
        /// </summary>
        [SolbeTec.Inspector.InspectableAttribute("PhysicsWorldGravityX", "Inspector_Tooltip_PhysicsWorldGravityX",2045,IsLocalised = false)]
		public float PhysicsWorldGravityX
		{
			get
			{
				return objectModel.PhysicsWorldGravityX;
			}
			set
			{
				if ( !objectModel.locked )
				{
					objectModel.PhysicsWorldGravityX = value;
				}
			}			
		}

        /// <summary>
        /// Gets or sets the Value of the property PhysicsWorldGravityY
        /// </summary>
        [SolbeTec.Inspector.InspectableAttribute("PhysicsWorldGravityY", "Inspector_Tooltip_PhysicsWorldGravityY",2055,IsLocalised = false)]
		public float PhysicsWorldGravityY
		{
			get
			{
				return objectModel.PhysicsWorldGravityY;
			}
			set
			{
				if ( !objectModel.locked )
				{
					objectModel.PhysicsWorldGravityY = value;
				}
			}			
		}

        /// <summary>
        /// Gets or sets the Value of the property PhysicsWorldPixToMeters
        /// </summary>
        [SolbeTec.Inspector.InspectableAttribute("PhysicsWorldPixToMeters", "Inspector_Tooltip_PhysicsWorldPixToMeters",2065,IsLocalised = false)]
		public float PhysicsWorldPixToMeters
		{
			get
			{
				return objectModel.PhysicsWorldPixToMeters;
			}
			set
			{
				if ( !objectModel.locked )
				{
					objectModel.PhysicsWorldPixToMeters = value;
				}
			}			
		}

        /// <summary>
        /// Gets or sets the Value of the property inheritCode
        /// </summary>
        [SolbeTec.Inspector.InspectableAttribute("inheritCode", "Inspector_Tooltip_inheritCode",2075,IsLocalised = false)]
		public bool inheritCode
		{
			get
			{
				return objectModel.inheritCode;
			}
			set
			{
				if ( !objectModel.locked )
				{
					objectModel.inheritCode = value;
				}
			}			
		}

        /// <summary>
        /// Gets or sets the Value of the property inheritCreationOrder
        /// </summary>
        [SolbeTec.Inspector.InspectableAttribute("inheritCreationOrder", "Inspector_Tooltip_inheritCreationOrder",2085,IsLocalised = false)]
		public bool inheritCreationOrder
		{
			get
			{
				return objectModel.inheritCreationOrder;
			}
			set
			{
				if ( !objectModel.locked )
				{
					objectModel.inheritCreationOrder = value;
				}
			}			
		}

        /// <summary>
        /// Gets or sets the Value of the property inheritRoomSettings
        /// </summary>
        [SolbeTec.Inspector.InspectableAttribute("inheritRoomSettings", "Inspector_Tooltip_inheritRoomSettings",2095,IsLocalised = false)]
		public bool inheritRoomSettings
		{
			get
			{
				return objectModel.inheritRoomSettings;
			}
			set
			{
				if ( !objectModel.locked )
				{
					objectModel.inheritRoomSettings = value;
				}
			}			
		}

        /// <summary>
        /// Gets or sets the Value of the property inheritViewSettings
        /// </summary>
        [SolbeTec.Inspector.InspectableAttribute("inheritViewSettings", "Inspector_Tooltip_inheritViewSettings",2105,IsLocalised = false)]
		public bool inheritViewSettings
		{
			get
			{
				return objectModel.inheritViewSettings;
			}
			set
			{
				if ( !objectModel.locked )
				{
					objectModel.inheritViewSettings = value;
				}
			}			
		}

        /// <summary>
        /// Gets or sets the Value of the property inheritPhysicsSettings
        /// </summary>
        [SolbeTec.Inspector.InspectableAttribute("inheritPhysicsSettings", "Inspector_Tooltip_inheritPhysicsSettings",2115,IsLocalised = false)]
		public bool inheritPhysicsSettings
		{
			get
			{
				return objectModel.inheritPhysicsSettings;
			}
			set
			{
				if ( !objectModel.locked )
				{
					objectModel.inheritPhysicsSettings = value;
				}
			}			
		}

        /// <summary>
        /// Gets the Value of the property roomSettings
        /// </summary>
        [SolbeTec.Inspector.InspectableAttribute("roomSettings", "Inspector_Tooltip_roomSettings",2125,IsLocalised = false)]
		public SolbeTec.MVCFormat.GMRoomSettings_Controller roomSettings
		{
			get
			{
				// Read-only: the settings object itself is exposed through its controller; there
				// is no setter to replace it.
				if ( objectModel.roomSettings == null )
				{
					return null;
				}
				return objectModel.roomSettings.controller;
			}
		}

        /// <summary>
        /// Gets the Value of the property viewSettings
        /// </summary>
        [SolbeTec.Inspector.InspectableAttribute("viewSettings", "Inspector_Tooltip_viewSettings",2134,IsLocalised = false)]
		public SolbeTec.MVCFormat.GMRoomViewSettings_Controller viewSettings
		{
			get
			{
				if ( objectModel.viewSettings == null )
				{
					return null;
				}
				return objectModel.viewSettings.controller;
			}
		}

        /// <summary>
        /// Gets the Value of the property physicsSettings
        /// </summary>
        [SolbeTec.Inspector.InspectableAttribute("physicsSettings", "Inspector_Tooltip_physicsSettings",2143,IsLocalised = false)]
		public SolbeTec.MVCFormat.GMRoomPhysicsSettings_Controller physicsSettings
		{
			get
			{
				if ( objectModel.physicsSettings == null )
				{
					return null;
				}
				return objectModel.physicsSettings.controller;
			}
		}
		#endregion //Properties

		#endregion //accessors
	}
}
