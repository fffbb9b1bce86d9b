/*
 * Holds the model, controller and view for one view entry owned by a room model. The entry has
 * view and port rectangles, border and speed values, a visibility flag and an object reference
 * (objView, stored by objId), and each of these can be inherited from another GMRView_View set as
 * parentView. GMRView_Model holds the state. While inherit is on, its getters return the parent's
 * values. A local write first snapshots the parent's values into the backing fields and then
 * switches inheritance off, so the effective values do not jump. GMRView_Controller forwards reads
 * and writes to the model and drops writes while it is locked, and GMRView_View offers read-only
 * forwards. Copy and OverwriteWithModel move backing fields between models, and Finalise rebuilds
 * objView from its stored id.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec.MVC;
using SolbeTec.Inspector;

namespace SolbeTec.MVCFormat
{
	// ---------------------------------------------------------------------------------------------
	// ---------------------------------------------------------------------------------------------
	// MODEL
	// ---------------------------------------------------------------------------------------------
	// ---------------------------------------------------------------------------------------------

	[DataContract]
	public class GMRView_Model : ModelBase
	{
		/// <summary>
		/// Parsed anew on each access. The owner-room constructors stamp it into m_mvcversion, but
		/// the clone constructor sets only the model name.
		/// </summary>
		internal static MVCVersion LatestMVCVersion { get { return MVCVersion.Parse("1.0"); } }

		// ---------------------------------------------------------------------------------------------
		// Owner
		public GMRoom_Model m_ownerRoom;


		/// <summary>
		/// Created on first access through CreateController. The as-cast gives null rather than an
		/// exception if m_controller holds some other type.
		/// </summary>
		public new GMRView_Controller controller
		{
			get
			{
				if (m_controller == null)
				{
					CreateController();
				}

				return m_controller as GMRView_Controller;
			}
		}
		/// <summary>
		/// Built lazily through CreateView on first read, and gives null in the same way if the
		/// stored view is of another type.
		/// </summary>
		public new GMRView_View view
		{
			get
			{
				if (m_view == null)
				{
					CreateView();
				}

				return m_view as GMRView_View;
			}
		}

		// ---------------------------------------------------------------------------------------------
		// Parent
		public Type parentType
		{
			get { return typeof(ModelBase); }
		}
		/// <summary>
		/// Returns the model itself, paired with parentType reporting ModelBase. Values are
		/// inherited through parentView, not through this member.
		/// </summary>
		public ModelBase parent
		{
			get { return this; }
		}

		/// <summary>
		/// The view whose values are read while inherit is on. It carries no DataMember attribute,
		/// so the data contract does not include it with the fields below.
		/// </summary>
		private GMRView_View m_parentView = null;
		public GMRView_View parentView
		{
			get
			{
				return m_parentView;
			}
			set
			{
				// Ignored while locked or deleted, and when the new parent equals the current one,
				// so assigning the same parent again raises no event and leaves Dirty alone.
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, parentView))
				{
					// Detaching a parent copies its current values into the backing fields first
					// and then drops inheritance, so the effective values stay the same once the
					// link is gone. Setting inherit to false runs the inherit setter, which copies
					// once more before m_inherit changes.
					if ((value == null) && (parentView != null))
					{
						if (inherit)
						{
							CopyParent();
						}
						inherit = false;
					}

					// Dirty and the change event come after the field is set, so listeners already
					// see the new parent.
					m_parentView = value;
					Dirty = true;
					
					Throw_OnChange("parentView");

					// With a new parent and inheritance still on, the parent's values are
					// snapshotted into the backing fields, so Copy and OverwriteWithModel see the
					// same numbers the getters return.
					if (inherit)
					{
						CopyParent();
					}
				}
			}
		}

		/// <summary>
		/// Relays a change on the parent view. While inheriting, the change is re-raised under the
		/// plain property name and the model is marked dirty, because its effective value moved. In
		/// either case it is also raised as parentView.&lt;name&gt;. Nothing is raised once the
		/// model is deleted.
		/// </summary>
		private void parentViewChanged(Object _sender, String _property)
		{
			if (!m_deleted)
			{
				if(inherit)
				{
					Throw_OnChange(_property);
					Dirty = true;
				}
					
				Throw_OnChange("parentView." + _property);
			}
		}
		/// <summary>
		/// Clears through the property setter rather than the field, so the detach path runs and
		/// the inherited values are kept as local ones.
		/// </summary>
		private void parentViewDeleted(Object _sender)
		{
			parentView = null;
		}

		// ---------------------------------------------------------------------------------------------
		// Local properties
		private bool m_inherit = true;
		/// <summary>
		/// Reads false whenever there is no parent, whatever m_inherit holds, so every getter below
		/// falls back to local values. Example: m_inherit defaults to true, yet a new model whose
		/// parentView is null reads inherit as false.
		/// </summary>
		[DataMember]
		public bool inherit
		{
			get
			{
				if (parentView == null)
				{
					return false;
				}

				return (bool)GetConfigProperty("inherit", m_inherit);
			}
			set
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, inherit))
				{
					// Turning inheritance off copies the parent's values into the backing fields
					// before m_inherit changes, because CopyParent only acts while inherit is
					// still true.
					Boolean pasteParent = inherit && !value;
					// Turning inheritance on copies after m_inherit is set, for the same reason.
					// With no parent the copy does nothing and m_inherit simply becomes true,
					// ready for when a parent is assigned.
					Boolean clearParent = !inherit && value;

					if (pasteParent)
					{
						CopyParent();
					}

					// The stored flag changes only here, between the two possible copy steps.
					SetConfigProperty("inherit", value, ref m_inherit);
					Throw_OnChange("inherit");

					if (clearParent)
					{
						CopyParent();
					}
				}
			}
		}

		/// <summary>
		/// Local fallback used while not inheriting. The defaults in these fields are what a fresh
		/// model shows before any parent or room size is applied.
		/// </summary>
		private Boolean m_visible = true;
		[DataMember]
		public bool visible
		{
			get
			{
				// While inheriting, the value comes from the parent, which may itself be
				// inheriting from its own parent.
				if (inherit && (parentView != null))
				{
					return parentView.visible;
				}

				return (bool)GetConfigProperty("visible", m_visible);
			}
			set
			{
				// The comparison is against the effective value, so writing the parent's current
				// value while inheriting does nothing and inheritance stays on.
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, visible))
				{
					// Any local edit ends inheritance first. The inherit setter snapshots all
					// parent values, so afterwards only the property being written differs from
					// the parent.
					if (inherit)
					{
						inherit = false;
					}

					// Stored through SetConfigProperty with the backing field passed by ref, under
					// the same name the getter reads.
					SetConfigProperty("visible", value, ref m_visible);
					Throw_OnChange("visible");
				}
			}
		}

		/// <summary>
		/// The view and port coordinates default to 0.
		/// </summary>
		private int m_xview = 0;
		[DataMember]
		public int xview
		{
			get
			{
				if (inherit && (parentView != null))
				{
					return parentView.xview;
				}

				return (int)GetConfigProperty("xview", m_xview);
			}
			set
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, xview))
				{
					if (inherit)
					{
						inherit = false;
					}

					SetConfigProperty("xview", value, ref m_xview);
					Throw_OnChange("xview");
				}
			}
		}

		private int m_yview = 0;
		[DataMember]
		public int yview
		{
			get
			{
				if (inherit && (parentView != null))
				{
					return parentView.yview;
				}

				return (int)GetConfigProperty("yview", m_yview);
			}
			set 
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, yview))
				{
					// Example: a parent has xview 100 and yview 50 while inheriting. Setting yview
					// to 60 snapshots xview 100 and yview 50 locally, turns inherit off, then
					// stores 60.
					if (inherit)
					{
						inherit = false;
					}

					SetConfigProperty("yview", value, ref m_yview);
					Throw_OnChange("yview");
				}
			}
		}

		/// <summary>
		/// No initializer, so this starts at 0 until an owner-room constructor sets it to the room
		/// width, as it does wport.
		/// </summary>
		private int m_wview;
		[DataMember]
		public int wview
		{
			get
			{
				if (inherit && (parentView != null))
				{
					return parentView.wview;
				}

				return (int)GetConfigProperty("wview", m_wview);
			}
			set 
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, wview))
				{
					if (inherit)
					{
						inherit = false;
					}

					SetConfigProperty("wview", value, ref m_wview);
					Throw_OnChange("wview");
				}
			}
		}

		/// <summary>
		/// Starts at 0 until an owner-room constructor sets it, and hport, to the room height.
		/// </summary>
		private int m_hview;
		[DataMember]
		public int hview
		{
			get
			{
				if (inherit && (parentView != null))
				{
					return parentView.hview;
				}

				return (int)GetConfigProperty("hview", m_hview);
			}
			set 
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, hview))
				{
					if (inherit)
					{
						inherit = false;
					}

					SetConfigProperty("hview", value, ref m_hview);
					Throw_OnChange("hview");
				}
			}
		}

		private int m_xport;
		[DataMember]
		public int xport
		{
			get
			{
				if (inherit && (parentView != null))
				{
					return parentView.xport;
				}

				return (int)GetConfigProperty("xport", m_xport);
			}
			set 
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, xport))
				{
					if (inherit)
					{
						inherit = false;
					}

					SetConfigProperty("xport", value, ref m_xport);
					Throw_OnChange("xport");
				}
			}
		}

		private int m_yport;
		[DataMember]
		public int yport
		{
			get
			{
				if (inherit && (parentView != null))
				{
					return parentView.yport;
				}

				return (int)GetConfigProperty("yport", m_yport);
			}
			set 
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, yport))
				{
					if (inherit)
					{
						inherit = false;
					}

					SetConfigProperty("yport", value, ref m_yport);
					Throw_OnChange("yport");
				}
			}
		}

		private int m_wport;
		[DataMember]
		public int wport
		{
			get
			{
				if (inherit && (parentView != null))
				{
					return parentView.wport;
				}

				return (int)GetConfigProperty("wport", m_wport);
			}
			set 
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, wport))
				{
					if (inherit)
					{
						inherit = false;
					}

					SetConfigProperty("wport", value, ref m_wport);
					Throw_OnChange("wport");
				}
			}
		}

		private int m_hport;
		[DataMember]
		public int hport
		{
			get
			{
				if (inherit && (parentView != null))
				{
					return parentView.hport;
				}

				return (int)GetConfigProperty("hport", m_hport);
			}
			set 
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, hport))
				{
					if (inherit)
					{
						inherit = false;
					}

					SetConfigProperty("hport", value, ref m_hport);
					Throw_OnChange("hport");
				}
			}
		}

		/// <summary>
		/// Both border values default to 32 and are used until a parent or a local edit replaces
		/// them.
		/// </summary>
		private int m_hborder = 32;
		[DataMember]
		public int hborder
		{
			get
			{
				if (inherit && (parentView != null))
				{
					return parentView.hborder;
				}

				return (int)GetConfigProperty("hborder", m_hborder);
			}
			set 
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, hborder))
				{
					if (inherit)
					{
						inherit = false;
					}

					SetConfigProperty("hborder", value, ref m_hborder);
					Throw_OnChange("hborder");
				}
			}
		}

		private int m_vborder = 32;
		[DataMember]
		public int vborder
		{
			get
			{
				if (inherit && (parentView != null))
				{
					return parentView.vborder;
				}

				return (int)GetConfigProperty("vborder", m_vborder);
			}
			set 
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, vborder))
				{
					if (inherit)
					{
						inherit = false;
					}

					SetConfigProperty("vborder", value, ref m_vborder);
					Throw_OnChange("vborder");
				}
			}
		}

		/// <summary>
		/// Both speed values default to -1 rather than 0.
		/// </summary>
		private int m_hspeed = -1;
		[DataMember]
		public int hspeed
		{
			get
			{
				if (inherit && (parentView != null))
				{
					return parentView.hspeed;
				}

				return (int)GetConfigProperty("hspeed", m_hspeed);
			}
			set 
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, hspeed))
				{
					if (inherit)
					{
						inherit = false;
					}

					SetConfigProperty("hspeed", value, ref m_hspeed);
					Throw_OnChange("hspeed");
				}
			}
		}

		private int m_vspeed = -1;
		[DataMember]
		public int vspeed
		{
			get
			{
				if (inherit && (parentView != null))
				{
					return parentView.vspeed;
				}

				return (int)GetConfigProperty("vspeed", m_vspeed);
			}
			set 
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, vspeed))
				{
					if (inherit)
					{
						inherit = false;
					}

					SetConfigProperty("vspeed", value, ref m_vspeed);
					Throw_OnChange("vspeed");
				}
			}
		}
		
		/// <summary>
		/// Not a DataMember. Only objId is in the data contract, and Finalise rebuilds this
		/// reference from it.
		/// </summary>
		private GMObject_View m_objView = null;
		public GMObject_View objView
		{
			get
			{
				if (inherit && (parentView != null))
				{
					return parentView.objView;
				}

				return (GMObject_View)GetConfigProperty("objView", m_objView);
			}
			set
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, objView))
				{
					if (inherit)
					{
						inherit = false;
					}

					// The reference and its id are updated together here, with Dirty set by hand.
					// A null view stores Guid.Empty as the id.
					m_objView = value;
					m_objId = (value != null) ? value.id : Guid.Empty;
					Dirty = true;

					Throw_OnChange("objView");
				}
			}
		}

		/// <summary>
		/// Relays changes from the object view as objView.&lt;name&gt;, unless this model is
		/// deleted.
		/// </summary>
		private void objViewChanged(Object _sender, String _property)
        {
			if (!m_deleted)
			{
				Throw_OnChange("objView." + _property);
			}
        }
		/// <summary>
		/// Clearing through the setter also resets objId to Guid.Empty and ends inheritance if it
		/// was on.
		/// </summary>
		private void objViewDeleted(Object _sender)
		{
			objView = null;
		}

		/// <summary>
		/// The data contract form of objView. Writing objId alone does not update m_objView. The
		/// objView setter and Finalise are what keep the two in step.
		/// </summary>
		private Guid m_objId = Guid.Empty;
		[DataMember]
		public Guid objId
		{
			get
			{
				if (inherit && (parentView != null))
				{
					return parentView.objId;
				}

				return (Guid)GetConfigProperty("objId", m_objId);
			}
			set
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, objId))
				{
					if (inherit)
					{
						inherit = false;
					}

					SetConfigProperty("objId", value, ref m_objId);
					Throw_OnChange("objId");
				}
			}
		}

		// ---------------------------------------------------------------------------------------------
		// Constructors
		public GMRView_Model(GMRoom_View _ownerRoom)
		{
			// Precondition: _ownerRoom must be non-null and must resolve in the global model
			// manager, because roomSettings is read without a check.
			m_modelName = "GMRView";
			m_mvcversion = LatestMVCVersion;

			m_ownerRoom = IDE.ms_ModelManager.FindObject<GMRoom_Model>(_ownerRoom.id);

			// The chained assignment runs right to left through the setters: wport gets the room
			// width, then wview gets the same value. Example: a 1024 x 768 room gives wview =
			// wport = 1024 and hview = hport = 768. No parent exists yet, so inherit reads false
			// and these writes do not touch inheritance.
			wview = wport = m_ownerRoom.roomSettings.Width;
			hview = hport = m_ownerRoom.roomSettings.Height;
			
			LinkProperties();
		}

		public GMRView_Model(Guid _id, ModelManager _pModelManager, GMRoom_View _ownerRoom)
			: base(_id, _pModelManager)
		{
			m_modelName = "GMRView";
			m_mvcversion = LatestMVCVersion;

			// This overload looks the room up in its own model manager and accepts a null room. In
			// that case the view and port sizes stay at 0.
			m_ownerRoom = (_ownerRoom != null) ? ModelManager.FindObject<GMRoom_Model>(_ownerRoom.id) : null;

			if (m_ownerRoom != null)
			{
				wview = wport = m_ownerRoom.roomSettings.Width;
				hview = hport = m_ownerRoom.roomSettings.Height;
			}

			LinkProperties();
		}

		/// <summary>
		/// Clone constructor. The base copies state from _cloneModel, and only the model name is
		/// set here, with no room lookup and no LinkProperties call.
		/// </summary>
		public GMRView_Model(Guid _id, ModelManager _pModelManager, GMRView_Model _cloneModel) : base(_id, _pModelManager, _cloneModel)
		{
			m_modelName = "GMRView";
		}

		// ---------------------------------------------------------------------------------------------
		// Copy
		public override void Copy(ModelBase _copyModel, Boolean _sendEvents = true)
		{
			// The base copy runs first. Then each backing field that differs is overwritten, with
			// a change event only when _sendEvents is true.
			base.Copy(_copyModel, _sendEvents);

			// A model of any other type gets only the base copy.
			GMRView_Model pModel = _copyModel as GMRView_Model;
			if (pModel != null)
			{
				// Raw fields are compared, not effective values, so a source that inherits passes
				// on its snapshot. m_inherit is copied but parentView is not, so the copied flag
				// applies to whatever parent this model already has.
				if (m_inherit != pModel.m_inherit)
				{
					m_inherit = pModel.m_inherit;

					if (_sendEvents)
					{
						Throw_OnChange("inherit");
					}
				}
				if (m_visible != pModel.m_visible)
				{
					m_visible = pModel.m_visible;
					if (_sendEvents)
					{
						Throw_OnChange("visible");
					}
				}
				if (m_xview != pModel.m_xview)
				{
					m_xview = pModel.m_xview;

					if (_sendEvents)
					{
						Throw_OnChange("xview");
					}
				}
				if (m_yview != pModel.m_yview)
				{
					m_yview = pModel.m_yview;
					if (_sendEvents)
					{
						Throw_OnChange("yview");
					}
				}
				if (m_wview != pModel.m_wview)
				{
					m_wview = pModel.m_wview;
					if (_sendEvents)
					{
						Throw_OnChange("wview");
					}
				}
				if (m_hview != pModel.m_hview)
				{
					m_hview = pModel.m_hview;
					if (_sendEvents)
					{
						Throw_OnChange("hview");
					}
				}
				if (m_xport != pModel.m_xport)
				{
					m_xport = pModel.m_xport;
					if (_sendEvents)
					{
						Throw_OnChange("xport");
					}
				}
				if (m_yport != pModel.m_yport)
				{
					m_yport = pModel.m_yport;
					if (_sendEvents)
					{
						Throw_OnChange("yport");
					}
				}
				if (m_wport != pModel.m_wport)
				{
					m_wport = pModel.m_wport;
					if (_sendEvents)
					{
						Throw_OnChange("wport");
					}
				}
				if (m_hport != pModel.m_hport)
				{
					m_hport = pModel.m_hport;
					if (_sendEvents)
					{
						Throw_OnChange("hport");
					}
				}
				if (m_hborder != pModel.m_hborder)
				{
					m_hborder = pModel.m_hborder;
					if (_sendEvents)
					{
						Throw_OnChange("hborder");
					}
				}
				if (m_vborder != pModel.m_vborder)
				{
					m_vborder = pModel.m_vborder;
					if (_sendEvents)
					{
						Throw_OnChange("vborder");
					}
				}
				if (m_hspeed != pModel.m_hspeed)
				{
					m_hspeed = pModel.m_hspeed;
					if (_sendEvents)
					{
						Throw_OnChange("hspeed");
					}
				}
				if (m_vspeed != pModel.m_vspeed)
				{
					m_vspeed = pModel.m_vspeed;
					if (_sendEvents)
					{
						Throw_OnChange("vspeed");
					}
				}
				// Only the id is copied here, not m_objView, so objView can point elsewhere until
				// it is assigned again.
				if (m_objId != pModel.m_objId)
				{
					m_objId = pModel.m_objId;
					if (_sendEvents)
					{
						Throw_OnChange("objId");
					}
				}
			}
		}

		/// <summary>
		/// Snapshots the parent's effective values straight into the backing fields, bypassing the
		/// setters, so inheritance stays on and Dirty is not set here.
		/// </summary>
		public override void CopyParent(Boolean _sendEvents = true)
		{
			base.CopyParent(_sendEvents);

			// Does nothing without a parent or while inheritance is off. The inherit and
			// parentView setters rely on this when they choose to call it before or after changing
			// state.
			if ((parentView != null) && inherit)
			{
				if (m_visible != parentView.visible)
				{
					m_visible = parentView.visible;
					if (_sendEvents)
					{
						Throw_OnChange("visible");
					}
				}
				if (m_xview != parentView.xview)
				{
					m_xview = parentView.xview;

					if (_sendEvents)
					{
						Throw_OnChange("xview");
					}
				}
				if (m_yview != parentView.yview)
				{
					m_yview = parentView.yview;
					if (_sendEvents)
					{
						Throw_OnChange("yview");
					}
				}
				if (m_wview != parentView.wview)
				{
					m_wview = parentView.wview;
					if (_sendEvents)
					{
						Throw_OnChange("wview");
					}
				}
				if (m_hview != parentView.hview)
				{
					m_hview = parentView.hview;
					if (_sendEvents)
					{
						Throw_OnChange("hview");
					}
				}
				if (m_xport != parentView.xport)
				{
					m_xport = parentView.xport;
					if (_sendEvents)
					{
						Throw_OnChange("xport");
					}
				}
				if (m_yport != parentView.yport)
				{
					m_yport = parentView.yport;
					if (_sendEvents)
					{
						Throw_OnChange("yport");
					}
				}
				if (m_wport != parentView.wport)
				{
					m_wport = parentView.wport;
					if (_sendEvents)
					{
						Throw_OnChange("wport");
					}
				}
				if (m_hport != parentView.hport)
				{
					m_hport = parentView.hport;
					if (_sendEvents)
					{
						Throw_OnChange("hport");
					}
				}
				if (m_hborder != parentView.hborder)
				{
					m_hborder = parentView.hborder;
					if (_sendEvents)
					{
						Throw_OnChange("hborder");
					}
				}
				if (m_vborder != parentView.vborder)
				{
					m_vborder = parentView.vborder;
					if (_sendEvents)
					{
						Throw_OnChange("vborder");
					}
				}
				if (m_hspeed != parentView.hspeed)
				{
					m_hspeed = parentView.hspeed;
					if (_sendEvents)
					{
						Throw_OnChange("hspeed");
					}
				}
				if (m_vspeed != parentView.vspeed)
				{
					m_vspeed = parentView.vspeed;
					if (_sendEvents)
					{
						Throw_OnChange("vspeed");
					}
				}
				// Unlike Copy, this also takes the parent's objView reference alongside objId, so
				// both stay matched to the parent.
				if (m_objView != parentView.objView)
				{
					m_objView = parentView.objView;
					if (_sendEvents)
					{
						Throw_OnChange("objView");
					}
				}
				if (m_objId != parentView.objId)
				{
					m_objId = parentView.objId;
					if (_sendEvents)
					{
						Throw_OnChange("objId");
					}
				}
			}
		}
		
		// ---------------------------------------------------------------------------------------------
		// Overwrite
		internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
		{
			// The same field-by-field overwrite as Copy, but each changed property is added to
			// _changeList instead of raising an event, and the caller handles notification.
			base.OverwriteWithModel(_copyModel, _changeList);
            
			GMRView_Model pModel = _copyModel as GMRView_Model;
			if (pModel != null)
			{
				// A property is listed only when its stored value actually differs, so an
				// identical model adds nothing beyond what the base adds.
				if (m_inherit != pModel.m_inherit)
				{
					m_inherit = pModel.m_inherit;
					_changeList.Add(new ModelPropertyChange(this, "inherit"));
				}
				if (m_visible != pModel.m_visible)
				{
					m_visible = pModel.m_visible;
					_changeList.Add(new ModelPropertyChange(this, "visible"));
				}
				if (m_xview != pModel.m_xview)
				{
					m_xview = pModel.m_xview;
					_changeList.Add(new ModelPropertyChange(this, "xview"));
				}
				if (m_yview != pModel.m_yview)
				{
					m_yview = pModel.m_yview;
					_changeList.Add(new ModelPropertyChange(this, "yview"));
				}
				if (m_wview != pModel.m_wview)
				{
					m_wview = pModel.m_wview;
					_changeList.Add(new ModelPropertyChange(this, "wview"));
				}
				if (m_hview != pModel.m_hview)
				{
					m_hview = pModel.m_hview;
					_changeList.Add(new ModelPropertyChange(this, "hview"));
				}
				if (m_xport != pModel.m_xport)
				{
					m_xport = pModel.m_xport;
					_changeList.Add(new ModelPropertyChange(this, "xport"));
				}
				if (m_yport != pModel.m_yport)
				{
					m_yport = pModel.m_yport;
					_changeList.Add(new ModelPropertyChange(this, "yport"));
				}
				if (m_wport != pModel.m_wport)
				{
					m_wport = pModel.m_wport;
					_changeList.Add(new ModelPropertyChange(this, "wport"));
				}
				if (m_hport != pModel.m_hport)
				{
					m_hport = pModel.m_hport;
					_changeList.Add(new ModelPropertyChange(this, "hport"));
				}
				if (m_hborder != pModel.m_hborder)
				{
					m_hborder = pModel.m_hborder;
					_changeList.Add(new ModelPropertyChange(this, "hborder"));
				}
				if (m_vborder != pModel.m_vborder)
				{
					m_vborder = pModel.m_vborder;
					_changeList.Add(new ModelPropertyChange(this, "vborder"));
				}
				if (m_hspeed != pModel.m_hspeed)
				{
					m_hspeed = pModel.m_hspeed;
					_changeList.Add(new ModelPropertyChange(this, "hspeed"));
				}
				if (m_vspeed != pModel.m_vspeed)
				{
					m_vspeed = pModel.m_vspeed;
					_changeList.Add(new ModelPropertyChange(this, "vspeed"));
				}
				if (m_objId != pModel.m_objId)
				{
					m_objId = pModel.m_objId;
					_changeList.Add(new ModelPropertyChange(this, "objId"));
				}
			}
		}

		
		// ---------------------------------------------------------------------------------------------
		// Functions
		public new GMRView_Model Clone()
		{
			// Narrows the base clone to this type. The cast throws if the base returns any other
			// type.
			return (GMRView_Model)base.Clone();
		}

		public override List<ModelBase> AllSubMVCModels()
		{
			// Adds no sub-models beyond those the base reports.
			return base.AllSubMVCModels();
		}

		override protected void CreateController()
		{
			// CreateAccess is given the controller type, and the controller property casts the
			// result back.
			m_controller = CreateAccess(typeof(GMRView_Controller));
		}
		override protected void CreateView()
		{
			m_view = CreateAccess(typeof(GMRView_View));
		}
		
		// ---------------------------------------------------------------------------------------------
		// Destruction
		override internal void DeleteMVCObjectReferences()
		{
		}
		/// <summary>
		/// Like the delete hook above, this hook and the dispose hook are empty and do not call
		/// their base implementations.
		/// </summary>
		override internal void DestroyMVCObjectReferences()
		{
		}
		override internal void DisposeMVCObjectReferences()
		{
		}
		
		// ---------------------------------------------------------------------------------------------
		// Config
		override internal void PushConfig_Collections(string _configName)
		{
			// Pushing and popping a config only forward to the base.
			base.PushConfig_Collections(_configName);
		}
		override internal void PopConfig_Collections()
		{
			base.PopConfig_Collections();
		}

		override protected void MVCConfigsFunction(System.Reflection.MethodBase _method, Object[] _params)
		{
		}
		/// <summary>
		/// Leaves _configDeltas untouched.
		/// </summary>
		override protected void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
		{
		}

		/// <summary>
		/// Rebuilds objView from the stored m_objId, links properties only on a model not yet
		/// loaded, and then runs the base. The objView assignment goes through its setter, so it
		/// follows the same lock, delete, equality and inheritance rules as any other write.
		/// </summary>
		public override void Finalise()
		{
			// Link resources after they are all loaded for this resource
			objView = ResourceManager.RetrieveResourceView<GMObject_View>(m_objId);
			
			// LinkProperties is skipped for models already loaded, and its body is empty.
			if (!m_loaded)
			{
				LinkProperties();
			}

			base.Finalise();
		}
		
		void LinkProperties()
		{
		}
	}

	// ---------------------------------------------------------------------------------------------
	// ---------------------------------------------------------------------------------------------
	// CONTROLLER
	// ---------------------------------------------------------------------------------------------
	// ---------------------------------------------------------------------------------------------

	[Inspectable("GMRView", null, 1070, IsLocalised = false)]
	public class GMRView_Controller : ControllerBase
	{
		/// <summary>
		/// Every forwarding member depends on m_pObject being a GMRView_Model. Any other object
		/// makes this null, and the property accesses below throw NullReferenceException.
		/// </summary>
		private new GMRView_Model objectModel
		{
			get
			{
				return m_pObject as GMRView_Model;
			}
		}
		/// <summary>
		/// Reports the model type this controller pairs with.
		/// </summary>
		override internal Type ModelType
		{ 
			get
			{
				return typeof(GMRView_Model);
			}
		}
			
		/// <summary>
		/// Reads through the model's view property, so the view is created on first use.
		/// </summary>
		public new GMRView_View view
		{
			get
			{
				return m_pObject.view as GMRView_View;
			}
		}

		// ---------------------------------------------------------------------------------------------
		// Parent 
		public Type parentType
		{
			get { return typeof(ControllerBase); }
		}
		public ControllerBase parent
		{
			get { return this; }
		}

		// ---------------------------------------------------------------------------------------------
		// Properties
		[Inspectable("parentView", "Inspector_Tooltip_parentView", 1099, IsLocalised = false)]
		public GMRView_View parentView
		{
			// Reads and writes go straight to the model. Writes are dropped while the model
			// reports locked, and the model's own setter applies the equality and inheritance
			// rules.
			get
			{
				return objectModel.parentView;
			}
			set
			{
				if (!objectModel.locked)
				{
					objectModel.parentView = value;
				}
			}
		}

		[Inspectable("inherit", "Inspector_Tooltip_inherit", 1109, IsLocalised = false)]
		public bool inherit
		{
			get
			{
				return objectModel.inherit;
			}
			set
			{
				if (!objectModel.locked)
				{
					// Switching inherit here takes the model's snapshot path, so the effective
					// values shown in the inspector do not change.
					objectModel.inherit = value;
				}
			}
		}

		[Inspectable("visible", "Inspector_Tooltip_visible", 1119, IsLocalised = false)]
		public bool visible
		{
			get
			{
				return objectModel.visible;
			}
			set
			{
				if (!objectModel.locked)
				{
					objectModel.visible = value;
				}
			}
		}

		[Inspectable("xview", "Inspector_Tooltip_xview", 1129, IsLocalised = false)]
		public int xview
		{
			get
			{
				return objectModel.xview;
			}
			set
			{
				if (!objectModel.locked)
				{
					// Editing any single value through the inspector ends inheritance on the
					// model, as the model setter does for every local property.
					objectModel.xview = value;
				}
			}
		}

		[Inspectable("yview", "Inspector_Tooltip_yview", 1139, IsLocalised = false)]
		public int yview
		{
			get
			{
				return objectModel.yview;
			}
			set
			{
				if (!objectModel.locked)
				{
					objectModel.yview = value;
				}
			}
		}

		[Inspectable("wview", "Inspector_Tooltip_wview", 1149, IsLocalised = false)]
		public int wview
		{
			get
			{
				return objectModel.wview;
			}
			set
			{
				if (!objectModel.locked)
				{
					objectModel.wview = value;
				}
			}
		}

		[Inspectable("hview", "Inspector_Tooltip_hview", 1159, IsLocalised = false)]
		public int hview
		{
			get
			{
				return objectModel.hview;
			}
			set
			{
				if (!objectModel.locked)
				{
					objectModel.hview = value;
				}
			}
		}

		[Inspectable("xport", "Inspector_Tooltip_xport", 1169, IsLocalised = false)]
		public int xport
		{
			get
			{
				return objectModel.xport;
			}
			set
			{
				if (!objectModel.locked)
				{
					objectModel.xport = value;
				}
			}
		}

		[Inspectable("yport", "Inspector_Tooltip_yport", 1179, IsLocalised = false)]
		public int yport
		{
			get
			{
				return objectModel.yport;
			}
			set
			{
				if (!objectModel.locked)
				{
					objectModel.yport = value;
				}
			}
		}

		[Inspectable("wport", "Inspector_Tooltip_wport", 1189, IsLocalised = false)]
		public int wport
		{
			get
			{
				return objectModel.wport;
			}
			set
			{
				if (!objectModel.locked)
				{
					objectModel.wport = value;
				}
			}
		}

		[Inspectable("hport", "Inspector_Tooltip_hport", 1199, IsLocalised = false)]
		public int hport
		{
			get
			{
				return objectModel.hport;
			}
			set
			{
				if (!objectModel.locked)
				{
					objectModel.hport = value;
				}
			}
		}

		[Inspectable("hborder", "Inspector_Tooltip_hborder", 1209, IsLocalised = false)]
		public int hborder
		{
			get
			{
				return objectModel.hborder;
			}
			set
			{
				if (!objectModel.locked)
				{
					objectModel.hborder = value;
				}
			}
		}

		[Inspectable("vborder", "Inspector_Tooltip_vborder", 1219, IsLocalised = false)]
		public int vborder
		{
			get
			{
				return objectModel.vborder;
			}
			set
			{
				if (!objectModel.locked)
				{
					objectModel.vborder = value;
				}
			}
		}

		[Inspectable("hspeed", "Inspector_Tooltip_hspeed", 1229, IsLocalised = false)]
		public int hspeed
		{
			get
			{
				return objectModel.hspeed;
			}
			set
			{
				if (!objectModel.locked)
				{
					objectModel.hspeed = value;
				}
			}
		}

		[Inspectable("vspeed", "Inspector_Tooltip_vspeed", 1239, IsLocalised = false)]
		public int vspeed
		{
			get
			{
				return objectModel.vspeed;
			}
			set
			{
				if (!objectModel.locked)
				{
					objectModel.vspeed = value;
				}
			}
		}

		[Inspectable("objView", "Inspector_Tooltip_objView", 1249, IsLocalised = false)]
		public GMObject_View objView
		{
			get
			{
				return objectModel.objView;
			}
			set
			{
				if (!objectModel.locked)
				{
					// Assigning the object view also updates objId on the model.
					objectModel.objView = value;
				}
			}
		}

		[Inspectable("objId", "Inspector_Tooltip_objId", 1259, IsLocalised = false)]
		public Guid objId
		{
			get
			{
				return objectModel.objId;
			}
			set
			{
				if (!objectModel.locked)
				{
					// Writing the id directly leaves the model's objView reference unchanged.
					objectModel.objId = value;
				}
			}
		}

		// ---------------------------------------------------------------------------------------------
		// Constructor
		public GMRView_Controller(GMRView_Model _model)
			: base(_model)
		{
		}



		// ---------------------------------------------------------------------------------------------
		// Functions
		public new GMRView_Controller Clone()
		{
			// Narrows the base clone to this controller type.
			return (GMRView_Controller)base.Clone();
		}
	}

	// ---------------------------------------------------------------------------------------------
	// ---------------------------------------------------------------------------------------------
	// VIEW
	// ---------------------------------------------------------------------------------------------
	// ---------------------------------------------------------------------------------------------

	public class GMRView_View : ViewBase
	{
		/// <summary>
		/// The same cast as the controller's. This type only reads, so all writes must go through
		/// the controller or the model.
		/// </summary>
		private new GMRView_Model objectModel
		{
			get
			{
				return m_pObject as GMRView_Model;
			}
		}
		override internal Type ModelType
		{
			get
			{
				return typeof(GMRView_Model);
			}
		}
			
		// ---------------------------------------------------------------------------------------------
		// Parent 
		public Type parentType
		{
			get { return typeof(ViewBase); }
		}
		public ViewBase parent
		{
			get { return this; }
		}

		// ---------------------------------------------------------------------------------------------
		// Properties
		public GMRView_View parentView
		{
			get
			{
				return objectModel.parentView;
			}
		}

		public bool inherit
		{
			get
			{
				// False whenever the model has no parent, whatever the stored flag holds.
				return objectModel.inherit;
			}
		}

		public bool visible
		{
			get
			{
				return objectModel.visible;
			}
		}

		public int xview
		{
			get
			{
				// These are effective values, taken from the parent while inheriting.
				return objectModel.xview;
			}
		}

		public int yview
		{
			get
			{
				return objectModel.yview;
			}
		}

		public int wview
		{
			get
			{
				return objectModel.wview;
			}
		}

		public int hview
		{
			get
			{
				return objectModel.hview;
			}
		}

		public int xport
		{
			get
			{
				return objectModel.xport;
			}
		}

		public int yport
		{
			get
			{
				return objectModel.yport;
			}
		}

		public int wport
		{
			get
			{
				return objectModel.wport;
			}
		}

		public int hport
		{
			get
			{
				return objectModel.hport;
			}
		}

		public int hborder
		{
			get
			{
				return objectModel.hborder;
			}
		}

		public int vborder
		{
			get
			{
				return objectModel.vborder;
			}
		}

		public int hspeed
		{
			get
			{
				return objectModel.hspeed;
			}
		}

		public int vspeed
		{
			get
			{
				return objectModel.vspeed;
			}
		}

		public GMObject_View objView
		{
			get
			{
				return objectModel.objView;
			}
		}

		public Guid objId
		{
			get
			{
				// Guid.Empty when no object has been set. While inheriting, it is the parent's id.
				return objectModel.objId;
			}
		}

		// ---------------------------------------------------------------------------------------------
		// Constructor
		public GMRView_View(GMRView_Model _model)
			: base(_model)
		{
		}

		// ---------------------------------------------------------------------------------------------
		// Functions
		public new GMRView_View Clone()
		{
			// Narrows the base clone to this view type.
			return (GMRView_View)base.Clone();
		}
	}
}
