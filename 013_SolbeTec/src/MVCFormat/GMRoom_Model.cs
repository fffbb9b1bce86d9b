/*
 * Holds the data for a room resource: volume, sequence id, views, layers, creation-code file name,
 * instance creation order, inheritance flags, and three settings sub-models for room size and
 * persistence, views, and physics. Most setters follow one pattern: they do nothing while the
 * model is locked or deleted or the value is unchanged, then store the value and raise
 * Throw_OnChange with the property's name. Setting parentRoom points the settings sub-models at
 * the parent's settings, pairs views with the parent's views by index, and rebuilds layer and
 * creation-order inheritance; ParentRoomChanged then keeps these in step as the parent changes.
 * Copy and OverwriteWithModel take state from another room model, and the lifecycle overrides
 * visit the views, then the layers, then the room, view and physics settings, in that order.
 * Finalise must run after creation: it resolves creation-code file names, owner-room links, the
 * instance creation order from stored ids, and the parent room from parentId.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SolbeTec.MVC;
using SolbeTec.FileAPI;
using global::Core.CoreOS.FileAPI;
using SolbeTec.Core.Utils;

namespace SolbeTec.MVCFormat
{
	/// <summary>
	///  Model name : GMRoom: Room
	/// <para>Version added: 1.0</para>
	/// </summary>
	[System.Runtime.Serialization.DataContract]
	public class GMRoom_Model : GMResource_Model
	{
		/// <summary>
		/// Both constructors that build fresh data write this version into m_mvcversion; the clone
		/// constructor does not set it and leaves it to the base.
		/// </summary>
		static internal MVCVersion LatestMVCVersion => MVCVersion.Parse("1.0"); 

		#region Controller & View overloads
		/// <summary>
		/// Builds the controller lazily on the first read through CreateController; the as-cast
		/// yields null if m_controller holds an object of another type.
		/// </summary>
		public new GMRoom_Controller controller
		{
			get {
				if (m_controller == null)
					CreateController();
				return m_controller as GMRoom_Controller;
			}
		}
		/// <summary>
		/// Builds the view lazily on the first read through CreateView, in the same way as the
		/// controller property.
		/// </summary>
		public new GMRoom_View view
		{
			get {
				if (m_view == null)
					CreateView();
				return m_view as GMRoom_View;
			}
		}
		#endregion

		#region Model parent
		/// <summary>
		/// Reports the base resource type as the parent type, and parent returns this same instance
		/// viewed as its base class.
		/// </summary>
		public Type parentType => typeof(GMResource_Model);
		public GMResource_Model parent => this;
		#endregion

		/// <summary>
		/// Defaults to 1.0, the top of the range documented on the volume property.
		/// </summary>
		float m_volume = 1.0f;
		/// <summary>
		/// Top-level layers only; nested layers hang off each layer's own layers list, which
		/// SetLayersOwnerRoom and RetrieveInstanceFromLayer walk.
		/// </summary>
		List<GMRLayer_Model> m_layers = new List<GMRLayer_Model>();
		/// <summary>
		/// Stored flag only: the inheritLayers getter reports false whenever there is no parent
		/// room, whatever this field holds.
		/// </summary>
		bool m_inheritLayers = true;
		/// <summary>
		/// Starts empty; Finalise and SetLayersOwnerRoom fill a creation-code file name only when
		/// it is null, so an empty string counts as already resolved.
		/// </summary>
		string m_creationCodeFile = "";
		/// <summary>
		/// Serialized ids of the instances in creation order; Finalise resolves them into the
		/// controllers held in m_instanceCreationOrder.
		/// </summary>
		List<Guid> m_instanceCreationOrderIDs = new List<Guid>();
		List<GMRInstance_Controller> m_instanceCreationOrder = new List<GMRInstance_Controller>();
		bool m_inheritCode = true;
		bool m_inheritCreationOrder = true;

		bool m_removeDeletedItems;
		Guid m_sequenceId;
		bool m_IsDnD;
		/// <summary>
		/// The parent room's view. The parentRoom setter keeps m_parentId equal to its id, or
		/// Guid.Empty when there is no parent.
		/// </summary>
		GMRoom_View m_parentRoom;
		Guid m_parentId;
		List<GMRView_Model> m_views;
		/// <summary>
		/// Plain flags that are not routed through config properties; ParentRoomChanged raises
		/// updatingDepths while it rebuilds inherited layers.
		/// </summary>
		bool m_updatingLayers;
		bool m_updatingDepths;
		/// <summary>
		/// Width, Height, persistent and inheritRoomSettings on this model read and write straight
		/// through to this object.
		/// </summary>
		GMRoomSettings_Model m_roomSettings; // roomSize & persistent
		GMRoomViewSettings_Model m_viewSettings; // showviews, clearviewbg & cleardisplaybuffer
		GMRoomPhysicsSettings_Model m_physicsSettings; // world, gravity, pixtometers

		/// <summary>
		/// Unlike the (Guid, ModelManager) constructor, this one creates none of the three settings
		/// sub-models, so they stay null until something assigns them.
		/// </summary>
		public GMRoom_Model() : base()
		{
			m_modelName = "GMRoom";
			m_mvcversion = LatestMVCVersion;

			// Goes through the IsDnD setter, so the project's current setting is stored as a
			// config property and announced if it differs from the default.
			IsDnD = SolbeTec.MVC.ResourceManager.ProjectController.IsDnDProject;

			LinkProperties();
		}

		/// <summary>
		/// Creates a new room. The model manager builds an empty settings sub-model for each of the
		/// three settings kinds from its type name and the empty argument array.
		/// </summary>
		public GMRoom_Model(Guid _id, ModelManager _pModelManager)
			: base(_id, _pModelManager)
		{
			m_modelName = "GMRoom";
			m_mvcversion = LatestMVCVersion;
			roomSettings = m_pModelManager.CreateObject<GMRoomSettings_Model>("GMRoomSettings", new object[] { });
			viewSettings = m_pModelManager.CreateObject<GMRoomViewSettings_Model>("GMRoomViewSettings", new object[] { });
			physicsSettings = m_pModelManager.CreateObject<GMRoomPhysicsSettings_Model>("GMRoomPhysicsSettings", new object[] { });

			IsDnD = SolbeTec.MVC.ResourceManager.ProjectController.IsDnDProject;

			LinkProperties();
		}

		/// <summary>
		/// Copying is left to the base constructor; only the model name is set here, with no
		/// version stamp, IsDnD lookup or LinkProperties call.
		/// </summary>
		public GMRoom_Model(Guid _id, ModelManager _pModelManager, GMRoom_Model _cloneModel)
			: base(_id, _pModelManager, _cloneModel)
		{
			m_modelName = "GMRoom";
		}

		/// <summary>
		/// Property is Read-Write accessible. <para/>
		/// GMS version added: 1.0
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public Guid sequenceId
		{
			// Reads pass the backing field to GetConfigProperty. Writes are ignored while the
			// model is locked or deleted or when the value equals the current one; otherwise
			// SetConfigProperty stores it and the change is announced by name.
			get { return (Guid)GetConfigProperty("sequenceId", m_sequenceId); }
			set
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, sequenceId))
				{
					SetConfigProperty("sequenceId", value, ref m_sequenceId);
					Throw_OnChange("sequenceId");
				}
			}
		}

		/// <summary>
		/// Property is Read-Write accessible. Range: 0.0 - 1.0 <para/>
		/// GMS version added: 2.3
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public float volume
		{
			// Same read and write pattern as sequenceId; the setter stores the float exactly as
			// given.
			get { return (float)GetConfigProperty("volume", m_volume); }
			set {
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, volume))
				{
					SetConfigProperty("volume", value, ref m_volume);
					Throw_OnChange("volume");
				}
			}
		}

		/// <summary>
		/// Property is Read-Write accessible.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public bool IsDnD
		{
			// Same pattern as sequenceId. Both data constructors seed this flag from the project's
			// drag-and-drop setting.
			get { return (bool)GetConfigProperty("IsDnD", m_IsDnD); }
			set {
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, IsDnD))
				{
					SetConfigProperty("IsDnD", value, ref m_IsDnD);
					Throw_OnChange("IsDnD");
				}
			}
		}

		/// <summary>
		/// Property is Read-Write accessible. <para/>
		/// GMS version added: 2.2.2
		/// </summary>
		public GMRoom_View parentRoom
		{
			// Not a DataMember, so only parentId is persisted; Finalise rebuilds this reference
			// from parentId.
			get { return (GMRoom_View)GetConfigProperty("parentRoom", m_parentRoom); }
			set {
				// Besides the usual guards, the new value must differ from the stored field by
				// reference. Finalise depends on this: it clears m_parentRoom before assigning, so
				// the full rewiring below runs.
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, parentRoom) && value != m_parentRoom)
				{
					m_parentRoom = value;
					// Written straight to the field rather than through the parentId setter, so no
					// parentId change event fires and SetConfigProperty is not called for it.
					m_parentId = value?.id ?? Guid.Empty;

					// Points each settings sub-model at the matching settings of the new parent,
					// or cuts the link when the parent is removed. This expects all three settings
					// sub-models to be non-null.
					if (value != null)
					{
						m_roomSettings.parentSettings = value.roomSettings;
						m_physicsSettings.parentSettings = value.physicsSettings;
						m_viewSettings.parentSettings = value.viewSettings;
					}
					else
					{
						m_roomSettings.parentSettings = null;
						m_physicsSettings.parentSettings = null;
						m_viewSettings.parentSettings = null;
					}

					// Runs after the settings are relinked: views are re-paired by index, then
					// layer inheritance and creation-order inheritance are rebuilt against the new
					// parent.
					UpdateViewsParent();
					GMRoomHelper.UpdateLayersParent(this);
					GMRoomHelper.UpdateInstanceCreationInheritance(this);

					Dirty = true;
					Throw_OnChange("parentRoom");
				}
			}
		}
		/// <summary>
		/// Forwards a change from the parent as "parentRoom." plus the property name, so a parent
		/// Width change is raised here as "parentRoom.Width"; nothing is raised once this room is
		/// deleted.
		/// </summary>
		void parentRoomChanged(object _sender, string _property)
		{
			if (!m_deleted)
				Throw_OnChange("parentRoom." + _property);
		}
		/// <summary>
		/// Clears the parent through the setter, so settings, views, layers and creation order are
		/// all unlinked as well.
		/// </summary>
		void parentRoomDeleted(object _sender)
		{
			parentRoom = null;
		}

		/// <summary>
		/// Property is Read-Write accessible. <para/>
		/// GMS version added: 2.2.5
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public Guid parentId
		{
			// Setting parentId alone does not change parentRoom; Finalise is where parentRoom is
			// resolved from this id.
			get { return (Guid)GetConfigProperty("parentId", m_parentId); }
			set {
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, parentId))
				{
					SetConfigProperty("parentId", value, ref m_parentId);
					Throw_OnChange("parentId");
				}
			}
		}

		/// <summary>
		/// Property is Read-Write accessible. <para/>
		/// GMS version added: 2.3
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public List<GMRView_Model> views
		{
			// The setter has no equality check, so every assignment while unlocked stores the
			// list, re-pairs each view with the parent's view of the same index, and raises the
			// event.
			get { return (List<GMRView_Model>)GetConfigProperty("views", m_views); }
			set {
				if (!m_locked && !m_deleted)
				{
					SetConfigProperty("views", value, ref m_views);
					UpdateViewsParent();

					Throw_OnChange("views");
				}
			}
		}

		/// <summary>
		/// Property is Read-Write accessible.
		/// </summary>
		public bool updatingLayers
		{
			// Kept outside the config system: a change only marks the model Dirty and raises no
			// event.
			get { return m_updatingLayers; }
			set
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, updatingLayers))
				{
					m_updatingLayers = value;
					Dirty = true;
				}
			}
		}

		/// <summary>
		/// Property is Read-Write accessible.
		/// </summary>
		public bool updatingDepths
		{
			get { return m_updatingDepths; }
			set
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, updatingDepths))
				{
					m_updatingDepths = value;
					Dirty = true;
				}
			}
		}

		/// <summary>
		/// Property is Read-Write accessible. <para/>
		/// GMS version added: 2.3
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public List<GMRLayer_Model> layers
		{
			// Reads and writes the top-level layer list through the config system.
			get { return (List<GMRLayer_Model>)GetConfigProperty("layers", m_layers); }
			set {
				if (!m_locked && !m_deleted)
				{
					// The inheritance test runs before the new list is stored. If the helper says
					// the new list breaks inheritance, inheritLayers is switched off first, and
					// that setter rebuilds the layer parents itself.
					if (inheritLayers && GMRoomHelper.ShouldBreakLayerInheritance(this, value))
						inheritLayers = false;
					SetConfigProperty("layers", value, ref m_layers);
					Throw_OnChange("layers");

					// After the event, depths and creation order are recomputed for the new list;
					// passing controller creates the controller lazily if it does not exist yet.
					GMRoomHelper.UpdateLayerDepths(controller);
					GMRoomHelper.UpdateInstanceCreationOrder(this);
				}
			}
		}

		/// <summary>
		/// Property is Read-Write accessible. <para/>
		/// GMS version added: 2.3
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public bool inheritLayers
		{
			// Reports false whenever parentRoom is null, so a room without a parent never counts
			// as inheriting layers.
			get { return parentRoom == null ? false : (bool)GetConfigProperty("inheritLayers", m_inheritLayers); }
			set {
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, inheritLayers))
				{
					bool oldValue = inheritLayers;
					SetConfigProperty("inheritLayers", value, ref m_inheritLayers);

					// Layer parents are rebuilt only when the effective value actually flips.
					if (value != oldValue)
						GMRoomHelper.UpdateLayersParent(this);
					Throw_OnChange("inheritLayers");
				}
			}
		}

		/// <summary>
		/// Property is Read-Write accessible. <para/>
		/// GMS version added: 2.3
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public string creationCodeFile
		{
			get { return (string)GetConfigProperty("creationCodeFile", m_creationCodeFile); }
			set {
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, creationCodeFile))
				{
					SetConfigProperty("creationCodeFile", value, ref m_creationCodeFile);
					Throw_OnChange("creationCodeFile");
				}
			}
		}

		/// <summary>
		/// Property is Read-Write accessible. <para/>
		/// GMS version added: 2.3
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public List<Guid> instanceCreationOrderIDs
		{
			// No equality check: each write while unlocked stores the list and raises the event.
			get { return (List<Guid>)GetConfigProperty("instanceCreationOrderIDs", m_instanceCreationOrderIDs); }
			set {
				if (!m_locked && !m_deleted)
				{
					SetConfigProperty("instanceCreationOrderIDs", value, ref m_instanceCreationOrderIDs);
					Throw_OnChange("instanceCreationOrderIDs");
				}
			}
		}

		/// <summary>
		/// Property is Read-Write accessible. <para/>
		/// GMS version added: 2.3
		/// </summary>
		public List<GMRInstance_Controller> instanceCreationOrder
		{
			// Not a DataMember; it holds controllers in memory and is rebuilt from
			// instanceCreationOrderIDs in Finalise.
			get { return (List<GMRInstance_Controller>)GetConfigProperty("instanceCreationOrder", m_instanceCreationOrder); }
			set {
				if (!m_locked && !m_deleted)
				{
					// As with layers, a new order the helper judges to diverge from the parent's
					// switches inheritCreationOrder off before the list is stored.
					if (inheritCreationOrder && GMRoomHelper.ShouldBreakInstanceCreationInheritance(this, value))
						inheritCreationOrder = false;
					SetConfigProperty("instanceCreationOrder", value, ref m_instanceCreationOrder);
					Throw_OnChange("instanceCreationOrder");
				}
			}
		}


		/// <summary>
		/// Property is Read-Write accessible. RoomSettings Room width. Range: 0 - 65535 <para/>
		/// GMS version added: 2.3.0
		/// </summary>
		public int Width
		{
			// Forwards to the room settings sub-model instead of a config property on this model,
			// so the change is recorded here by marking Dirty and raising the event under this
			// model's property name.
			get { return m_roomSettings.Width; }
			set
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, Width))
				{
					m_roomSettings.Width = value;
					Dirty = true;
					Throw_OnChange("Width");
				}
			}
		}

		/// <summary>
		/// Property is Read-Write accessible. RoomSettings Room height. Range: 0 - 65535 <para/>
		/// GMS version added: 2.3.0
		/// </summary>
		public int Height
		{
			// Forwards to m_roomSettings in the same way as Width.
			get { return m_roomSettings.Height; }
			set
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, Height))
				{
					m_roomSettings.Height = value;
					Dirty = true;
					Throw_OnChange("Height");
				}
			}
		}

		/// <summary>
		/// Property is Read-Write accessible. RoomSettings Persistent room. <para/>
		/// GMS version added: 2.3.0
		/// </summary>
		public bool persistent
		{
			// Forwards to m_roomSettings in the same way as Width.
			get { return m_roomSettings.persistent; }
			set
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, persistent))
				{
					m_roomSettings.persistent = value;
					Dirty = true;
					Throw_OnChange("persistent");
				}
			}
		}


		/// <summary>
		/// Property is Read-Write accessible. ViewSettings Enable Views. <para/>
		/// GMS version added: 2.3.0
		/// </summary>
		public bool enableViews
		{
			// Forwards to the view settings sub-model; like the other forwarded properties, it
			// expects m_viewSettings to be set.
			get { return m_viewSettings.enableViews; }
			set
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, enableViews))
				{
					m_viewSettings.enableViews = value;
					Dirty = true;
					Throw_OnChange("enableViews");
				}
			}
		}

		/// <summary>
		/// Property is Read-Write accessible. ViewSettings Clear view background. <para/>
		/// GMS version added: 2.3.0
		/// </summary>
		public bool clearViewBackground
		{
			get { return m_viewSettings.clearViewBackground; }
			set
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, clearViewBackground))
				{
					m_viewSettings.clearViewBackground = value;
					Dirty = true;
					Throw_OnChange("clearViewBackground");
				}
			}
		}

		/// <summary>
		/// Property is Read-Write accessible. ViewSettings Clear display buffer. <para/>
		/// GMS version added: 2.3.0
		/// </summary>
		public bool clearDisplayBuffer
		{
			get { return m_viewSettings.clearDisplayBuffer; }
			set
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, clearDisplayBuffer))
				{
					m_viewSettings.clearDisplayBuffer = value;
					Dirty = true;
					Throw_OnChange("clearDisplayBuffer");
				}
			}
		}


		/// <summary>
		/// Property is Read-Write accessible. PhysicsSettings Physics world.<para/>
		/// GMS version added: 2.3.0
		/// </summary>
		public bool PhysicsWorld
		{
			// Forwards to the physics settings sub-model; the gravity and pixels-to-meters
			// properties below work the same way.
			get { return m_physicsSettings.PhysicsWorld; }
			set
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, PhysicsWorld))
				{
					m_physicsSettings.PhysicsWorld = value;
					Dirty = true;
					Throw_OnChange("PhysicsWorld");
				}
			}
		}

		/// <summary>
		/// Property is Read-Write accessible. PhysicsSettings Physics world gravity X. <para/>
		/// GMS version added: 2.3.0
		/// </summary>
		public float PhysicsWorldGravityX
		{
			get { return m_physicsSettings.PhysicsWorldGravityX; }
			set
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, PhysicsWorldGravityX))
				{
					m_physicsSettings.PhysicsWorldGravityX = value;
					Dirty = true;
					Throw_OnChange("PhysicsWorldGravityX");
				}
			}
		}

		/// <summary>
		/// Property is Read-Write accessible. PhysicsSettings Physics world gravity Y. <para/>
		/// GMS version added: 2.3.0
		/// </summary>
		public float PhysicsWorldGravityY
		{
			get { return m_physicsSettings.PhysicsWorldGravityY; }
			set
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, PhysicsWorldGravityY))
				{
					m_physicsSettings.PhysicsWorldGravityY = value;
					Dirty = true;
					Throw_OnChange("PhysicsWorldGravityY");
				}
			}
		}

		/// <summary>
		/// Property is Read-Write accessible. PhysicsSettings Physics world pixels to meters. <para/>
		/// GMS version added: 2.3.0
		/// </summary>
		public float PhysicsWorldPixToMeters
		{
			get { return m_physicsSettings.PhysicsWorldPixToMeters; }
			set
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, PhysicsWorldPixToMeters))
				{
					m_physicsSettings.PhysicsWorldPixToMeters = value;
					Dirty = true;
					Throw_OnChange("PhysicsWorldPixToMeters");
				}
			}
		}


		[System.Runtime.Serialization.DataMember]
		/// <summary>
		/// GMS version added: 2.3.2
		/// </summary>
		public bool inheritCode
		{
			// Reports false without a parent room, as inheritLayers does.
			get { return parentRoom == null ? false : (bool)GetConfigProperty("inheritCode", m_inheritCode); }
			set
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, inheritCode))
				{
					// Switching the flag also manages the room's creation-code file on disk.
					// Turning inheritance on deletes the local file; turning it off copies the
					// parent's creation code into it. The else branch runs only when the effective
					// value is currently true, which the getter allows only with a parent, so
					// parentRoom is non-null there.
					if (value != inheritCode)
					{
						// Path built from the project directory, "rooms", the room name and
						// "RoomCreationCode" with the default script extension. For a room named
						// rm_a this is ProjectDir/rooms/rm_a/RoomCreationCode plus that extension.
						string path = FileAPIPath.Combine(DefaultMacros.ProjectDir, "rooms", name, "RoomCreationCode" + ResourceHelper.GetDefaultScriptExtension());
						if (value)
						{
							GMRoomHelper.DeleteCreationCode(path);
						}
						else
						{
							GMRoomHelper.CopyParentCreationCode(path, parentRoom.CreationCode());
						}
					}

					// The file work happens before the flag is stored, so the calls above still
					// see the old effective value.
					SetConfigProperty("inheritCode", value, ref m_inheritCode);
					Throw_OnChange("inheritCode");
				}
			}
		}

		[System.Runtime.Serialization.DataMember]
		/// <summary>
		/// Property is Read-Write accessible. <para/>
		/// GMS version added: 2.3
		/// </summary>
		public bool inheritCreationOrder
		{
			// Reports false without a parent room.
			get { return parentRoom == null ? false : (bool)GetConfigProperty("inheritCreationOrder", m_inheritCreationOrder); }
			set {
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, inheritCreationOrder))
				{
					SetConfigProperty("inheritCreationOrder", value, ref m_inheritCreationOrder);
					Throw_OnChange("inheritCreationOrder");

					// Runs after the flag is stored and announced, so the helper sees the new
					// value when it rebuilds the inherited creation order.
					GMRoomHelper.UpdateInstanceCreationInheritance(this);
				}
			}
		}

		/// <summary>
		/// Property is Read-Write accessible. RoomSettings Inherit Room settings. <para/>
		/// GMS version added: 2.3.0
		/// </summary>
		public bool inheritRoomSettings
		{
			// Forwards to the room settings sub-model; how that model combines the flag with its
			// parentSettings is decided there.
			get { return m_roomSettings.inheritRoomSettings; }
			set
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, inheritRoomSettings))
				{
					m_roomSettings.inheritRoomSettings = value;
					Dirty = true;
					Throw_OnChange("inheritRoomSettings");
				}
			}
		}

		/// <summary>
		/// Property is Read-Write accessible. ViewSettings Inherit view settings. <para/>
		/// GMS version added: 2.3.0
		/// </summary>
		public bool inheritViewSettings
		{
			get { return m_viewSettings.inheritViewSettings; }
			set
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, inheritViewSettings))
				{
					m_viewSettings.inheritViewSettings = value;
					Dirty = true;
					Throw_OnChange("inheritViewSettings");
				}
			}
		}

		/// <summary>
		/// Property is Read-Write accessible. PhysicsSettings Inherit physics settings. <para/>
		/// GMS version added: 2.3.0
		/// </summary>
		public bool inheritPhysicsSettings
		{
			get { return m_physicsSettings.inheritPhysicsSettings; }
			set
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, inheritPhysicsSettings))
				{
					m_physicsSettings.inheritPhysicsSettings = value;
					Dirty = true;
					Throw_OnChange("inheritPhysicsSettings");
				}
			}
		}


		/// <summary>
		/// Property is Read-Write accessible. <para/>
		/// GMS version added: 2.3.0
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public GMRoomSettings_Model roomSettings
		{
			// The setter only replaces the field: it raises no event, does not mark Dirty, and
			// does not set the new object's parentSettings.
			get { return (GMRoomSettings_Model)GetConfigProperty("roomSettings", m_roomSettings); }
			set
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, roomSettings))
				{
					m_roomSettings = value;
				}
			}
		}

		/// <summary>
		/// Property is Read-Write accessible. <para/>
		/// GMS version added: 2.3.0
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public GMRoomViewSettings_Model viewSettings
		{
			get { return (GMRoomViewSettings_Model)GetConfigProperty("viewSettings", m_viewSettings); }
			set
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, viewSettings))
				{
					m_viewSettings = value;
				}
			}
		}

		/// <summary>
		/// Property is Read-Write accessible. <para/>
		/// GMS version added: 2.3.0
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public GMRoomPhysicsSettings_Model physicsSettings
		{
			get { return (GMRoomPhysicsSettings_Model)GetConfigProperty("physicsSettings", m_physicsSettings); }
			set
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, physicsSettings))
				{
					m_physicsSettings = value;
				}
			}
		}

		#region Changed overloads
		/// <summary>
		/// Hides the base Clone so callers get a typed room model; the cast relies on the base
		/// Clone producing a GMRoom_Model.
		/// </summary>
		public new GMRoom_Model Clone() { return (GMRoom_Model)base.Clone(); }

		/// <summary>
		/// Lets the base copy its fields first, then copies the room fields. Each scalar field is
		/// compared, and its event fires only when the value changed and _sendEvents is true.
		/// </summary>
		public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
		{
			base.Copy(_copyModel, _sendEvents);

			if (_copyModel is GMRoom_Model copyModel)
			{
				if (m_sequenceId != copyModel.m_sequenceId)
				{
					m_sequenceId = copyModel.m_sequenceId;
					if (_sendEvents)
						Throw_OnChange("sequenceId");
				}
				if (m_volume != copyModel.m_volume)
				{
					m_volume = copyModel.m_volume;
					if (_sendEvents)
						Throw_OnChange("volume");
				}
				if (m_IsDnD != copyModel.m_IsDnD)
				{
					m_IsDnD = copyModel.m_IsDnD;
					if (_sendEvents)
						Throw_OnChange("IsDnD");
				}
				if (m_parentId != copyModel.m_parentId)
				{
					m_parentId = copyModel.m_parentId;
					if (_sendEvents)
						Throw_OnChange("parentId");
				}

				// The list is copied, then each entry is replaced by its Clone, so this room owns
				// separate view models. pStates only supplies the loop count. The views event
				// fires whenever _sendEvents is set, with no comparison.
				m_views = (copyModel.m_views == null ? null : new List<GMRView_Model>(copyModel.m_views));
				if (m_views != null)
				{
					List<GMRView_Model> pStates = new List<GMRView_Model>(m_views);
					for (int iView = 0; iView < pStates.Count; iView++)
						m_views[iView] = m_views[iView].Clone();
				}

				if (_sendEvents)
					Throw_OnChange("views");

				// Layers are copied the same way as views: a new list of cloned layer models, and
				// the event fires without a comparison.
				m_layers = (copyModel.m_layers == null ? null : new List<GMRLayer_Model>(copyModel.m_layers));
				if (m_layers != null)
				{
					List<GMRLayer_Model> pStates = new List<GMRLayer_Model>(m_layers);
					for (int iLayer = 0; iLayer < pStates.Count; iLayer++)
						m_layers[iLayer] = m_layers[iLayer].Clone();
				}

				if (_sendEvents)
					Throw_OnChange("layers");

				if (m_inheritLayers != copyModel.m_inheritLayers)
				{
					m_inheritLayers = copyModel.m_inheritLayers;
					if (_sendEvents)
						Throw_OnChange("inheritLayers");
				}
				if (m_creationCodeFile != copyModel.m_creationCodeFile)
				{
					m_creationCodeFile = copyModel.m_creationCodeFile;
					if (_sendEvents)
						Throw_OnChange("creationCodeFile");
				}

				// Guids are value types, so a new list is a full copy of the ids.
				m_instanceCreationOrderIDs = (copyModel.m_instanceCreationOrderIDs == null ? null : new List<Guid>(copyModel.m_instanceCreationOrderIDs));
				if (_sendEvents)
					Throw_OnChange("instanceCreationOrderIDs");

				if (m_inheritCode != copyModel.m_inheritCode)
				{
					m_inheritCode = copyModel.m_inheritCode;
					if (_sendEvents)
						Throw_OnChange("inheritCode");
				}

				if (m_inheritCreationOrder != copyModel.m_inheritCreationOrder)
				{
					m_inheritCreationOrder = copyModel.m_inheritCreationOrder;
					if (_sendEvents)
						Throw_OnChange("inheritCreationOrder");
				}

				if (m_roomSettings != copyModel.m_roomSettings)
				{
					// The settings are replaced with a clone of the source settings, and null
					// stays null. The events for the forwarded properties fire only when the new
					// settings object is non-null.
					m_roomSettings = copyModel.m_roomSettings?.Clone();
					if (_sendEvents)
					{
						Throw_OnChange("roomSettings");
						if (m_roomSettings != null)
						{
							Throw_OnChange("Width");
							Throw_OnChange("Height");
							Throw_OnChange("persistent");
							Throw_OnChange("inheritRoomSettings");
						}
					}
				}

				if (m_viewSettings != copyModel.m_viewSettings)
				{
					m_viewSettings = copyModel.m_viewSettings?.Clone();
					if (_sendEvents)
					{
						Throw_OnChange("viewSettings");
						if (m_viewSettings != null)
						{
							Throw_OnChange("enableViews");
							Throw_OnChange("clearViewBackground");
							Throw_OnChange("clearDisplayBuffer");
							Throw_OnChange("inheritViewSettings");
						}
					}
				}

				if (m_physicsSettings != copyModel.m_physicsSettings)
				{
					m_physicsSettings = copyModel.m_physicsSettings?.Clone();
					if (_sendEvents)
					{
						Throw_OnChange("physicsSettings");
						if (m_physicsSettings != null)
						{
							Throw_OnChange("PhysicsWorld");
							Throw_OnChange("PhysicsWorldGravityX");
							Throw_OnChange("PhysicsWorldGravityY");
							Throw_OnChange("PhysicsWorldPixToMeters");
							Throw_OnChange("inheritPhysicsSettings");
						}
					}
				}
			}
		}

		/// <summary>
		/// Brings this model in line with another one, like Copy, but records each change as a
		/// ModelPropertyChange in _changeList instead of raising events. Existing view and layer
		/// objects are kept where their ids match.
		/// </summary>
		internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
		{
			base.OverwriteWithModel(_copyModel, _changeList);

			if (_copyModel is GMRoom_Model copyModel)
			{
				if (m_sequenceId != copyModel.m_sequenceId)
				{
					m_sequenceId = copyModel.m_sequenceId;
					_changeList.Add(new ModelPropertyChange(this, "sequenceId"));
				}

				if (m_volume != copyModel.m_volume)
				{
					m_volume = copyModel.m_volume;
					_changeList.Add(new ModelPropertyChange(this, "volume"));
				}

				if (m_IsDnD != copyModel.m_IsDnD)
				{
					m_IsDnD = copyModel.m_IsDnD;
					_changeList.Add(new ModelPropertyChange(this, "IsDnD"));
				}

				if (m_parentId != copyModel.m_parentId)
				{
					m_parentId = copyModel.m_parentId;
					_changeList.Add(new ModelPropertyChange(this, "parentId"));
				}

				if (copyModel.m_views == null)
					m_views = null;
				else
				{
					// The result follows the source's order. A view here with the same id is
					// overwritten and reused; a source view with no match is added as the same
					// object, not a clone; views here that are absent from the source drop out of
					// the list. Example: this room [A, B], source [B', C] gives [B overwritten
					// from B', C].
					List<GMRView_Model> newViews = new List<GMRView_Model>(copyModel.m_views.Count);
					foreach (GMRView_Model newModel in copyModel.m_views)
					{
						// With no views here yet, every source view is taken as new.
						GMRView_Model view = m_views?.Find(_model => _model.id == newModel.id);
						if (view != null)
						{
							view.OverwriteWithModel(newModel, _changeList);
							newViews.Add(view);
						}
						else
							newViews.Add(newModel);
					}

					m_views = newViews;
				}
				// Recorded on every call, whether or not any view actually changed.
				_changeList.Add(new ModelPropertyChange(this, "views"));

				if (copyModel.m_layers == null)
					m_layers = null;
				else
				{
					// Layers are merged by id under the same rules as views, and "layers" is
					// always recorded.
					List<GMRLayer_Model> newLayers = new List<GMRLayer_Model>(copyModel.m_layers.Count);
					foreach (GMRLayer_Model newModel in copyModel.m_layers)
					{
						GMRLayer_Model layer = m_layers?.Find(_model => _model.id == newModel.id);
						if (layer != null)
						{
							layer.OverwriteWithModel(newModel, _changeList);
							newLayers.Add(layer);
						}
						else
							newLayers.Add(newModel);
					}

					m_layers = newLayers;
				}
				_changeList.Add(new ModelPropertyChange(this, "layers"));

				if (m_inheritLayers != copyModel.m_inheritLayers)
				{
					m_inheritLayers = copyModel.m_inheritLayers;
					_changeList.Add(new ModelPropertyChange(this, "inheritLayers"));
				}

				if (m_creationCodeFile != copyModel.m_creationCodeFile)
				{
					m_creationCodeFile = copyModel.m_creationCodeFile;
					_changeList.Add(new ModelPropertyChange(this, "creationCodeFile"));
				}

				// The ids are copied into a fresh list and always recorded as changed.
				m_instanceCreationOrderIDs = (copyModel.m_instanceCreationOrderIDs == null ? null : new List<Guid>(copyModel.m_instanceCreationOrderIDs));
				_changeList.Add(new ModelPropertyChange(this, "instanceCreationOrderIDs"));

				if (m_inheritCode != copyModel.m_inheritCode)
				{
					m_inheritCode = copyModel.m_inheritCode;
					_changeList.Add(new ModelPropertyChange(this, "inheritCode"));
				}

				if (m_inheritCreationOrder != copyModel.m_inheritCreationOrder)
				{
					m_inheritCreationOrder = copyModel.m_inheritCreationOrder;
					_changeList.Add(new ModelPropertyChange(this, "inheritCreationOrder"));
				}

				if (m_roomSettings != copyModel.m_roomSettings)
				{
					// Takes the source's settings object itself (unlike Copy, which clones it), so
					// both models refer to the same settings instance afterwards.
					m_roomSettings = copyModel.m_roomSettings;
					_changeList.Add(new ModelPropertyChange(this, "roomSettings"));
					if (m_roomSettings != null)
					{
						_changeList.Add(new ModelPropertyChange(this, "Width"));
						_changeList.Add(new ModelPropertyChange(this, "Height"));
						_changeList.Add(new ModelPropertyChange(this, "persistent"));
						_changeList.Add(new ModelPropertyChange(this, "inheritRoomSettings"));
					}
				}

				if (m_viewSettings != copyModel.m_viewSettings)
				{
					m_viewSettings = copyModel.m_viewSettings;
					_changeList.Add(new ModelPropertyChange(this, "viewSettings"));
					if (m_viewSettings != null)
					{
						_changeList.Add(new ModelPropertyChange(this, "enableViews"));
						_changeList.Add(new ModelPropertyChange(this, "clearViewBackground"));
						_changeList.Add(new ModelPropertyChange(this, "clearDisplayBuffer"));
						_changeList.Add(new ModelPropertyChange(this, "inheritViewSettings"));
					}
				}

				if (m_physicsSettings != copyModel.m_physicsSettings)
				{
					m_physicsSettings = copyModel.m_physicsSettings;
					_changeList.Add(new ModelPropertyChange(this, "physicsSettings"));
					if (m_physicsSettings != null)
					{
						_changeList.Add(new ModelPropertyChange(this, "PhysicsWorld"));
						_changeList.Add(new ModelPropertyChange(this, "PhysicsWorldGravityX"));
						_changeList.Add(new ModelPropertyChange(this, "PhysicsWorldGravityY"));
						_changeList.Add(new ModelPropertyChange(this, "PhysicsWorldPixToMeters"));
						_changeList.Add(new ModelPropertyChange(this, "inheritPhysicsSettings"));
					}
				}
			}
		}

		/// <summary>
		/// Collects descendants depth-first: each view is followed by its own sub-models, then the
		/// layers in the same way, then the room, view and physics settings. Null entries are
		/// skipped.
		/// </summary>
		public override List<ModelBase> AllSubMVCModels()
		{
			List<ModelBase> submodels = base.AllSubMVCModels();

			if (m_views != null)
			{
				foreach (GMRView_Model subModel in m_views)
				{
					if (subModel != null)
					{
						submodels.Add(subModel);
						submodels.AddRange(subModel.AllSubMVCModels());
					}
				}
			}

			if (m_layers != null)
			{
				foreach (GMRLayer_Model subModel in m_layers)
				{
					if (subModel != null)
					{
						submodels.Add(subModel);
						submodels.AddRange(subModel.AllSubMVCModels());
					}
				}
			}
			
			if (m_roomSettings != null)
			{
				submodels.Add(m_roomSettings);
				submodels.AddRange(m_roomSettings.AllSubMVCModels());
			}
			
			if (m_viewSettings != null)
			{
				submodels.Add(m_viewSettings);
				submodels.AddRange(m_viewSettings.AllSubMVCModels());
			}
			
			if (m_physicsSettings != null)
			{
				submodels.Add(m_physicsSettings);
				submodels.AddRange(m_physicsSettings.AllSubMVCModels());
			}

			return submodels;
		}
		#endregion

		#region MVCSubModels
		/// <summary>
		/// Will create new Controller for the Model
		/// </summary>
		protected override void CreateController()
		{
			// Controller and view objects are built through the base CreateAccess from their type.
			m_controller = CreateAccess(typeof(GMRoom_Controller));
		}

		/// <summary>
		/// Will create new View for the Model
		/// </summary>
		protected override void CreateView()
		{
			m_view = CreateAccess(typeof(GMRoom_View));
		}

		/// <summary>
		/// Functionality to delete any submodel objects
		/// </summary>
		internal override void DeleteMVCObjectReferences()
		{
			// Deletes the sub-models in the shared order (views, layers, the three settings) and
			// calls the base only after all of them.
			if (m_views != null)
			{
				foreach (GMRView_Model subModel in m_views)
					if (subModel != null)
						subModel.Delete();
			}

			if (m_layers != null)
			{
				foreach (GMRLayer_Model subModel in m_layers)
					if (subModel != null)
						subModel.Delete();
			}

			if (m_roomSettings != null)
				m_roomSettings.Delete();

			if (m_viewSettings != null)
				m_viewSettings.Delete();

			if (m_physicsSettings != null)
				m_physicsSettings.Delete();

			base.DeleteMVCObjectReferences();
		}

		/// <summary>
		/// Functionality to destroy any submodel objects
		/// </summary>
		internal override void DestroyMVCObjectReferences()
		{
			if (m_views != null)
			{
				// Destroy enumerates a copy of each list, so a sub-model that removes itself from
				// m_views or m_layers during the call does not break the loop with a
				// collection-modified exception.
				foreach (GMRView_Model subModel in new List<GMRView_Model>(m_views))
					if (subModel != null)
						subModel.Destroy();
			}

			if (m_layers != null)
			{
				foreach (GMRLayer_Model subModel in new List<GMRLayer_Model>(m_layers))
					if (subModel != null)
						subModel.Destroy();
			}

			if (m_roomSettings != null)
				m_roomSettings.Destroy();

			if (m_viewSettings != null)
				m_viewSettings.Destroy();

			if (m_physicsSettings != null)
				m_physicsSettings.Destroy();

			base.DestroyMVCObjectReferences();
		}

		/// <summary>
		/// Functionality to dispose any submodel objects
		/// </summary>
		internal override void DisposeMVCObjectReferences()
		{
			if (m_views != null)
			{
				// Dispose walks copies of the lists for the same reason as Destroy, then disposes
				// the settings and finally calls the base.
				foreach (GMRView_Model subModel in new List<GMRView_Model>(m_views))
					if (subModel != null)
						subModel.Dispose();
			}

			if (m_layers != null)
			{
				foreach (GMRLayer_Model subModel in new List<GMRLayer_Model>(m_layers))
					if (subModel != null)
						subModel.Dispose();
			}

			if (m_roomSettings != null)
				m_roomSettings.Dispose();

			if (m_viewSettings != null)
				m_viewSettings.Dispose();

			if (m_physicsSettings != null)
				m_physicsSettings.Dispose();

			base.DisposeMVCObjectReferences();
		}

		/// <summary>
		/// Functionallity to test if config deltas of inheriting collections have changes
		/// </summary>
		/// <param name="_configName"></param>
		/// <returns>List of properties names which are inheriting collections</returns>
		protected override List<string> CollectionsWithDeltaChanges(string _configName)
		{
			// Only views and layers are checked here, not the two instance-creation lists; the
			// names are returned in that order, and the list is empty when neither has delta
			// changes.
			List<string> list = new List<string>();

			if (ListHasDeltaChanges(views, _configName))
				list.Add("views");

			if (ListHasDeltaChanges(layers, _configName))
				list.Add("layers");

			return list;
		}

		/// <summary>
		/// Functionality to push collection changes for a config onto the ConfigStack
		/// <para/>"WARNING: Currently, children can have changes, but parents do not."
		/// </summary>
		/// <param name="_configName">Name of the config to push collection changes for.</param>
		internal override void PushConfig_Collections(string _configName)
		{
			// Restores the four lists only when a delta is stored under that config name; the base
			// is called in either case.
			if (ConfigDeltas.TryGetValue(_configName, out ConfigDelta delta))
			{
				delta.RestoreListChanges(views, "views");
				delta.RestoreListChanges(layers, "layers");
				delta.RestoreListChanges(instanceCreationOrderIDs, "instanceCreationOrderIDs");
				delta.RestoreListChanges(instanceCreationOrder, "instanceCreationOrder");
			}

			base.PushConfig_Collections(_configName);
		}

		/// <summary>
		/// Functionality to pop collection config changes for this model from the ConfigStack. <para/>
		/// This will need to deal with Children, but not Parents.
		/// </summary>
		internal override void PopConfig_Collections()
		{
			// With an empty stack the method returns early and the base is not called.
			if (ConfigStack.Count == 0)
				return;

			// The top delta is popped and pushed back, so the stack is unchanged; this only reads
			// the top entry to enumerate the list changes.
			ConfigDelta pDelta = ConfigStack.Pop();

			pDelta.EnumerateListChanges(views, "views");
			pDelta.EnumerateListChanges(layers, "layers");
			pDelta.EnumerateListChanges(instanceCreationOrderIDs, "instanceCreationOrderIDs");
			pDelta.EnumerateListChanges(instanceCreationOrder, "instanceCreationOrder");

			ConfigStack.Push(pDelta);

			base.PopConfig_Collections();
		}

		/// <summary>
		/// Functionality to run a method on all sub models
		/// </summary>
		/// <param name="_method"></param>
		/// <param name="_params"></param>
		protected override void MVCConfigsFunction(System.Reflection.MethodBase _method, object[] _params)
		{
			// Invokes the given method by reflection on every non-null sub-model. It reads the
			// config-resolved properties, not the raw fields, and does not call a base version.
			if (views != null)
			{
				foreach (GMRView_Model subModel in views)
					if (subModel != null)
						_method.Invoke(subModel, _params);
			}

			if (layers != null)
			{
				foreach (GMRLayer_Model subModel in layers)
					if (subModel != null)
						_method.Invoke(subModel, _params);
			}

			if (roomSettings != null)
				_method.Invoke(roomSettings, _params);

			if (viewSettings != null)
				_method.Invoke(viewSettings, _params);

			if (physicsSettings != null)
				_method.Invoke(physicsSettings, _params);
		}

		/// <summary>
		/// Each sub-model merges its own deltas into the shared dictionary, keyed by config name
		/// and then by model id.
		/// </summary>
		protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
		{
			if (views != null)
			{
				foreach (GMRView_Model subModel in views)
					if (subModel != null)
						subModel.AbsorbConfigDeltas(_configDeltas);
			}

			if (layers != null)
			{
				foreach (GMRLayer_Model subModel in layers)
					if (subModel != null)
						subModel.AbsorbConfigDeltas(_configDeltas);
			}

			if (roomSettings != null)
				roomSettings.AbsorbConfigDeltas(_configDeltas);

			if (viewSettings != null)
				viewSettings.AbsorbConfigDeltas(_configDeltas);

			if (physicsSettings != null)
				physicsSettings.AbsorbConfigDeltas(_configDeltas);
		}

		/// <summary>
		/// Stops at the first dirty sub-model in the shared order; the base check runs only when
		/// none of them is dirty.
		/// </summary>
		protected override bool CheckSubMVCDirty()
		{
			if (m_views != null)
			{
				foreach (GMRView_Model subModel in m_views)
					if (subModel != null && subModel.CheckDirty())
						return true;
			}

			if (m_layers != null)
			{
				foreach (GMRLayer_Model subModel in m_layers)
					if (subModel != null && subModel.CheckDirty())
						return true;
			}

			if (m_roomSettings != null && m_roomSettings.CheckDirty())
				return true;

			if (m_viewSettings != null && m_viewSettings.CheckDirty())
				return true;

			if (m_physicsSettings != null && m_physicsSettings.CheckDirty())
				return true;

			return base.CheckSubMVCDirty();
		}
		/// <summary>
		/// Pushes the dirty state down to every sub-model, passing true as the second argument,
		/// before the base runs.
		/// </summary>
		protected override void SetSubMVCDirty(bool _dirty)
		{
			if (m_views != null)
			{
				foreach (GMRView_Model subModel in m_views)
					if (subModel != null)
						subModel.SetDirty(_dirty, true);
			}

			if (m_layers != null)
			{
				foreach (GMRLayer_Model subModel in m_layers)
					if (subModel != null)
						subModel.SetDirty(_dirty, true);
			}

			if (m_roomSettings != null)
				m_roomSettings.SetDirty(_dirty, true);

			if (m_viewSettings != null)
				m_viewSettings.SetDirty(_dirty, true);

			if (m_physicsSettings != null)
				m_physicsSettings.SetDirty(_dirty, true);

			base.SetSubMVCDirty(_dirty);
		}

		/// <summary>
		/// Register all sub-models with the ModelManager
		/// <para/>
		/// This is mainly here for future use. MVCFormat Resources can spawn
		/// new sub-models, which will need to be registered.
		/// </summary>
		public override void RegisterSubMVCModels()
		{
			// Each sub-model is registered with the ModelManager before its own children, so
			// registration runs from the parent down.
			if (m_views != null)
			{
				foreach (GMRView_Model subModel in m_views)
				{
					if (subModel != null)
					{
						ModelManager.RegisterObject(subModel);
						subModel.RegisterSubMVCModels();
					}
				}
			}

			if (m_layers != null)
			{
				foreach (GMRLayer_Model subModel in m_layers)
				{
					if (subModel != null)
					{
						ModelManager.RegisterObject(subModel);
						subModel.RegisterSubMVCModels();
					}
				}
			}

			if (m_roomSettings != null)
			{
				ModelManager.RegisterObject(m_roomSettings);
				m_roomSettings.RegisterSubMVCModels();
			}

			if (m_viewSettings != null)
			{
				ModelManager.RegisterObject(m_viewSettings);
				m_viewSettings.RegisterSubMVCModels();
			}

			if (m_physicsSettings != null)
			{
				ModelManager.RegisterObject(m_physicsSettings);
				m_physicsSettings.RegisterSubMVCModels();
			}

			base.RegisterSubMVCModels();
		}
		/// <summary>
		/// Re-registers in the same parent-first order as RegisterSubMVCModels.
		/// </summary>
		internal override void ReregisterSubMVCModels()
		{
			if (m_views != null)
			{
				foreach (GMRView_Model subModel in m_views)
				{
					if (subModel != null)
					{
						ModelManager.ReregisterObject(subModel);
						subModel.ReregisterSubMVCModels();
					}
				}
			}

			if (m_layers != null)
			{
				foreach (GMRLayer_Model subModel in m_layers)
				{
					if (subModel != null)
					{
						ModelManager.ReregisterObject(subModel);
						subModel.ReregisterSubMVCModels();
					}
				}
			}

			if (m_roomSettings != null)
			{
				ModelManager.ReregisterObject(m_roomSettings);
				m_roomSettings.ReregisterSubMVCModels();
			}

			if (m_viewSettings != null)
			{
				ModelManager.ReregisterObject(m_viewSettings);
				m_viewSettings.ReregisterSubMVCModels();
			}

			if (m_physicsSettings != null)
			{
				ModelManager.ReregisterObject(m_physicsSettings);
				m_physicsSettings.ReregisterSubMVCModels();
			}

			base.ReregisterSubMVCModels();
		}

		/// <summary>
		/// Clears the named config's delta on every sub-model, reading the config-resolved lists,
		/// and then clears this model's own through the base.
		/// </summary>
		protected override void ClearSubMVCConfigDeltas(string _config)
		{
			if (views != null)
			{
				foreach (GMRView_Model subModel in views)
					if (subModel != null)
						subModel.ClearConfigDelta(_config);
			}

			if (layers != null)
			{
				foreach (GMRLayer_Model subModel in layers)
					if (subModel != null)
						subModel.ClearConfigDelta(_config);
			}

			if (roomSettings != null)
				roomSettings.ClearConfigDelta(_config);

			if (viewSettings != null)
				viewSettings.ClearConfigDelta(_config);

			if (physicsSettings != null)
				physicsSettings.ClearConfigDelta(_config);

			base.ClearSubMVCConfigDeltas(_config);
		}
		#endregion
		/// <summary>
		/// Finalise instances on this model
		/// <para/> This should be called after the model has been created
		/// </summary>
		public override void Finalise()
        {
            // Only a null name is resolved here. parentRoom is not resolved until later in this
            // method, so unless it was already set, CreationCode() returns this room's own path.
            if (creationCodeFile == null)
            {
                string path = CreationCode();

                if (!string.IsNullOrEmpty(path))
                    creationCodeFile = FileSystem.FileExists(path).wait() == FileError.OK ? FileAPIPath.GetFileName(path) : "";
                else
                    creationCodeFile = "";
            }

			// Owner-room links are set on layers, instances, assets and views before the parent is
			// resolved and before the children's own Finalise runs.
			SetLayersOwnerRoom();
			if (views != null)
			{
				foreach (GMRView_Model view in views)
				{
					view.m_ownerRoom = this;
				}
			}

			if (instanceCreationOrderIDs != null)
			{
				// Ids with no object in the ModelManager are skipped, so the resolved list can be
				// shorter than the id list.
				List<GMRInstance_Controller> instCreationOrder = new List<GMRInstance_Controller>();
				foreach (Guid refId in instanceCreationOrderIDs)
				{
					ModelBase refObj = ModelManager.FindObject<ModelBase>(refId);
					if (refObj != null)
						instCreationOrder.Add(refObj.controller as GMRInstance_Controller);
				}
				// Assigned through the setter, so the inheritance check and the change event run.
				instanceCreationOrder = instCreationOrder;
			}

			// Clearing the field first gets past the setter's reference check, so the settings,
			// views, layers and creation order are rewired even if this parent view was already
			// stored.
			m_parentRoom = null;
			parentRoom = ResourceManager.RetrieveResourceView<GMRoom_View>(parentId);

			// Children are finalised only after parent links and owner rooms are in place.
			if (m_views != null)
			{
				foreach (GMRView_Model subModel in m_views)
					if (subModel != null)
						subModel.Finalise();
			}

			if (m_layers != null)
			{
				foreach (GMRLayer_Model subModel in m_layers)
					if (subModel != null)
						subModel.Finalise();
			}

			if (m_roomSettings != null)
				m_roomSettings.Finalise();

			if (m_viewSettings != null)
				m_viewSettings.Finalise();

			if (m_physicsSettings != null)
				m_physicsSettings.Finalise();

			// LinkProperties is skipped for loaded models; the base Finalise always runs last.
			if (!m_loaded)
				LinkProperties();

			base.Finalise();
        }

		public override void FixDeprecatedValues()
		{
			// Recomputes the instance creation order before the base applies its own fixes.
			GMRoomHelper.UpdateInstanceCreationOrder(this);

			base.FixDeprecatedValues();
		}

		void LinkProperties()
		{
		}

		#region Helpers
		/// <summary>
		/// Update views on this room to the parent view set
		/// </summary>
		public void UpdateViewsParent()
		{
			// Pairs views with the parent's views by index. Example: 8 views with a parent holding
			// 3 gives views 0 to 2 the parent's views and sets parentView to null on views 3 to 7;
			// without a parent, every parentView becomes null.
			int _numViews = views != null ? views.Count : 0;
			int _numParentViews = parentRoom != null && parentRoom.views != null ? parentRoom.views.Count : 0;

			for (int i = 0; i < _numViews; i++)
			{
				views[i].parentView = (i < _numParentViews ? parentRoom.views[i] : null);
			}
		}

		public void ParentRoomChanged(object _sender, string _property)
		{
            // Events from any room other than the current parent are ignored. Any change from the
            // parent marks this room Dirty.
            if (_sender == parentRoom)
            {
				Dirty = true;

				if (_property == "views")
				{
					UpdateViewsParent();
				}
				
				// The inherited creation order is rebuilt only while this room inherits it.
				if (inheritCreationOrder && _property == "instanceCreationOrder")
				{
					GMRoomHelper.UpdateInstanceCreationInheritance(this);
				}

				if (_property == "roomSettings")
				{
					// When the parent replaces a settings object, the matching local settings
					// sub-model is pointed at the new one.
					m_roomSettings.parentSettings = parentRoom.roomSettings;
				}
				
				if (_property == "physicsSettings")
				{
					m_physicsSettings.parentSettings = parentRoom.physicsSettings;
				}
				
				if (_property == "viewSettings")
				{
					m_viewSettings.parentSettings = parentRoom.viewSettings;
				}

				if (_property == "layers")
				{
					// Only the outermost caller raises and lowers updatingDepths. If the flag is
					// already true, it is left untouched, so an outer update still sees it set
					// afterwards.
					bool updateNotifyMeta = !updatingDepths;
					if (updateNotifyMeta)
						updatingDepths = true;

					GMRoomHelper.UpdateLayersParent(this);

					if (updateNotifyMeta)
						updatingDepths = false;
				}
				else
					Throw_OnChange(_property);
			}
		}

		public void ParentRoomDeleted(object _sender)
		{
			// Only a deletion of the current parent clears the link; the setter then removes all
			// inheritance.
			if (_sender == parentRoom)
			{
				parentRoom = null;
			}
		}

		public void RoomDeleted(object _sender)
		{
			// Detaches this room's handlers from the parent's change and delete events; parentRoom
			// itself is left as it is.
			if (parentRoom != null)
			{
				parentRoom.OnChange.Remove(ParentRoomChanged);
				parentRoom.OnDelete.Remove(ParentRoomDeleted);
			}
		}

		public void OnItemDeleted(GMRItem_Model _item)
		{
		}

		/// <summary>
		/// Depth-first search: the layer's own instances are checked first, then each sub-layer
		/// recursively, and the first matching id wins. _layer.layers is expected to be non-null.
		/// </summary>
		public GMRInstance_Controller RetrieveInstanceFromLayer(Guid _id, GMRLayer_Model _layer)
		{
			//Check instances in current layer
			if (_layer is GMRInstanceLayer_Model GMRIModel)
			{
				if (GMRIModel.instances != null)
				{
					foreach (GMRInstance_Model instance in GMRIModel.instances)
					{
						if (_id == instance.id)
						{
							return instance.controller;
						}
					}
				}
			}
			//Check sublayers
			foreach (GMRLayer_Model GMRModel in _layer.layers)
			{
				GMRInstance_Controller result = RetrieveInstanceFromLayer(_id, GMRModel);
				if (result != null)
					return result;
			}
			return null;
		}

		/// <summary>
		/// Applies edited layer lists in three steps: the changed sub-layer lists first, then the
		/// room's top-level list, then LayersChanged on each changed layer once the room is
		/// consistent.
		/// </summary>
		public void UpdateLayers(List<GMRLayer_Controller> _newlayers, Dictionary<GMRLayer_Controller, List<GMRLayer_Controller>> _subchanges)
		{
			//Save Model layerchanges first, to prevent ping pong
			foreach (KeyValuePair<GMRLayer_Controller, List<GMRLayer_Controller>> pair in _subchanges)
			{
				GMRLayer_Controller layer = pair.Key;
				// The sub-layer list is set with the layer's own events suppressed, and the layer
				// then stops inheriting sub-layers because its list was edited directly.
				layer.suppressLayerEvents = true;
				layer.layers = pair.Value;
				layer.suppressLayerEvents = false;
				layer.inheritSubLayers = false;
			}
			// The top-level list is replaced only if it differs. The layers setter can switch
			// inheritance off and recomputes depths and creation order, and an inheritLayers event
			// follows.
			if (!ResourceHelper.CompareResourcePropertyValue(controller.layers, _newlayers))
			{
				controller.layers = _newlayers;
				Throw_OnChange("inheritLayers");
			}
			else if (_subchanges.Count > 0)
			{
				// When only sub-layers changed, an inheriting room rebuilds its layers from the
				// parent, and a non-inheriting one announces layers. Depths are recomputed in both
				// cases.
				if (inheritLayers)
				{
					GMRoomHelper.UpdateLayersParent(this);
				}
				else
					Throw_OnChange("layers");

				GMRoomHelper.UpdateLayerDepths(controller);
			}


			foreach (KeyValuePair<GMRLayer_Controller, List<GMRLayer_Controller>> pair in _subchanges)
			{
				GMRLayer_Controller layer = pair.Key;
				layer.LayersChanged();
			}
		}

		/// <summary>
		/// Thin wrappers that pass this room to GMRoomHelper.
		/// </summary>
		public void UnhookLayerInheritance(List<GMRLayer_View> _parentLayers, bool _onlyBrokenInheritance)
		{
			GMRoomHelper.UnhookLayerInheritance(this, _parentLayers, _onlyBrokenInheritance);
		}
		public void UnhookItemInheritance(GMRLayer_View _parentLayer, List<GMRItem_View> _parentItems, bool _onlyBrokenInheritance)
		{
			GMRoomHelper.UnhookItemInheritance(this, _parentLayer, _parentItems, _onlyBrokenInheritance);
		}

		public void OnLayerUndoComplete()
		{
			GMRoomHelper.UpdateLayersParent(this);
		}

		/// <summary>
		/// Passes the model together with the override flag, whereas the layers setter passes the
		/// controller to the helper's other UpdateLayerDepths form.
		/// </summary>
		internal void UpdateLayerDepths(bool _overrideUserDepths)
		{
			GMRoomHelper.UpdateLayerDepths(this, _overrideUserDepths);
		}

		public string CreationCode(string _config = null)
		{
			// Follows the parent chain while each room inherits its code. Example: room A inherits
			// from B, and B does not inherit, so A returns B's path for the same _config.
			if (inheritCode && parentRoom != null)
			{
				return parentRoom.CreationCode(_config);
			}
			else
			{
				return ResourceManager.GetRoomCreationCodePath(id, _config, false);
			}
		}

		public GMRInstance_Controller RetrieveInstance(Guid _id)
		{
			// An empty id returns null at once. Otherwise the top-level layers are searched in
			// list order, and the layers list must be non-null.
			if (Guid.Empty == _id)
				return null;

			foreach (GMRLayer_Model layer in layers)
			{
				GMRInstance_Controller result = RetrieveInstanceFromLayer(_id, layer);

				if (result != null)
					return result;
			}

			return null;
		}

		public void SetLayersOwnerRoom()
		{
			// Visits every layer, nested ones included. Each instance gets its owner room and,
			// when its creation-code file name is null, a name resolved the same way Finalise does
			// for the room; asset items only get their owner.
			foreach (GMRLayer_Model layer in GMRoomHelper.RetrieveAllSubLayers(layers))
			{
				layer.m_ownerRoom = this;
				if (layer is GMRInstanceLayer_Model iLayer)
				{
					if (iLayer.instances != null)
					{
						foreach (GMRInstance_Model instance in iLayer.instances)
						{
							instance.m_ownerRoom = this;
							if (instance.creationCodeFile == null)
							{
								string path = instance.InstanceCreationCode();
								if (!string.IsNullOrEmpty(path))
								{
									instance.creationCodeFile = FileSystem.FileExists(path).wait() == FileError.OK ? FileAPIPath.GetFileName(path) : "";
								}
								else
								{
									instance.creationCodeFile = "";
								}
							}
						}
					}
				}
				else if (layer is GMRAssetLayer_Model aLayer)
				{
					if (aLayer.assets != null)
					{
						foreach (GMRItem_Model asset in aLayer.assets)
						{
							asset.m_ownerRoom = this;
						}
					}
				}
			}
		}

		public void UpdateInstanceCreationOrder()
		{
			// Public entry point that recomputes the creation order through the helper, the same
			// call the layers setter and FixDeprecatedValues make.
			GMRoomHelper.UpdateInstanceCreationOrder(this);
		}
		#endregion
	}
}
