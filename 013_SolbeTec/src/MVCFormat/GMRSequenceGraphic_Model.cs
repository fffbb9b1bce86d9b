/*
 * Holds the settings of a room item that draws a sequence: which sequence, playhead position,
 * colour, rotation, scale, flips and playback rate. Each getter returns the parent item's value
 * when inheritItemSettings is on and a parent exists, and otherwise reads the stored field through
 * GetConfigProperty. Setters drop writes while the item is locked, deleted or unchanged, switch
 * inheritance off, store the value and raise a change event. The scale and flip setters keep each
 * other in step, and the animation rate follows the sequence's playbackSpeed unless
 * userdefined_animFPS is set. Copy, CopyParent and OverwriteWithModel move raw fields instead, and
 * Finalise re-resolves the sequence view from its id.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec.Inspector;
using SolbeTec.MVC;
using SolbeTec.Resources;
using SolbeTec.Core.Utils;

namespace SolbeTec.MVCFormat
{
    [DataContract]
    public class GMRSequenceGraphic_Model : GMRItem_Model
    {
        /// <summary>
        /// A new MVCVersion is parsed from "1.0" on every read. The two non-cloning constructors
        /// stamp it into m_mvcversion.
        /// </summary>
        static internal MVCVersion LatestMVCVersion
        {
            get
            {
                return MVCVersion.Parse("1.0");
            }
        }

        /// <summary>
        /// Created on first read. The `as` cast yields null if CreateController built another type.
        /// </summary>
        public GMRSequenceGraphic_Controller controller
        { get {
                if (m_controller == null)
                    CreateController();
                return m_controller as GMRSequenceGraphic_Controller;
        } }
		public GMRSequenceGraphic_View view
        { get {
                if (m_view == null)
                    CreateView();
                return m_view as GMRSequenceGraphic_View;
        } }
		/// <summary>
		/// `new` hides the base members. parent returns this object typed as GMRItem_Model, so
		/// parent.parentItem below binds to the base class's parentItem rather than recursing into
		/// this one.
		/// </summary>
		public new Type parentType { get {return typeof(GMRItem_Model);} }
		public new GMRItem_Model parent { get {return this;} }
		public GMRSequenceGraphic_View parentItem
        {
			// Cast with `as`, so a parent that is not a sequence graphic view reads as null, which
			// turns off inheritance in every getter below.
			get { return parent.parentItem as GMRSequenceGraphic_View; }
			set
            {
                // The comparison uses the typed getter, so a non-sequence parent (read as null)
                // and a null value count as equal and the assignment is skipped.
                if (m_locked || m_deleted || ComparePropertyValue(value, parentItem))
                    return;

                parent.parentItem = value;
            }
		}
		/// <summary>
		/// This field is not a DataMember; only sequenceId is serialized, and Finalise rebuilds
		/// this reference from that id.
		/// </summary>
		private GMSequence_View m_sequenceView;
		public GMSequence_View sequenceView
        {
			get
            {
                if (inheritItemSettings && parentItem != null) return parentItem.sequenceView;
                return (GMSequence_View)GetConfigProperty("sequenceView", m_sequenceView);
            }
			set
            {
				// ComparePropertyValue checks against the effective value, which may be the
				// parent's. Writing the parent's current value while inheriting therefore does
				// nothing and keeps inheritance on; the same holds for every setter below.
				if (m_locked || m_deleted || ComparePropertyValue(value, sequenceView))
                {
					return;
                }
				if (inheritItemSettings)
                    inheritItemSettings = false;
				// Both fields are written directly, without SetConfigProperty, and the id changes
				// without its own change event. A null view sets the id to Guid.Empty.
				m_sequenceView = value;
				m_sequenceId = value != null ? value.id : Guid.Empty;
				Dirty = true;
				Throw_OnChange("sequenceView");
				// Without a user-defined rate, animationFPS reads the new sequence's
				// playbackSpeed, so listeners are told that it may have changed too.
				if(!userdefined_animFPS)
					Throw_OnChange("animationFPS");
			}
		}
        /// <summary>
        /// Re-raises a sequence property change under a prefixed name, for example
        /// "sequenceView.playbackSpeed", unless this item is deleted.
        /// </summary>
        private void sequenceViewChanged(object _sender, string _property)
        {
            if (m_deleted) return;
            Throw_OnChange("sequenceView." + _property);
        }
        /// <summary>
        /// Deletes this item when its sequence is deleted.
        /// </summary>
        private void sequenceViewDeleted(object _sender)
        {
            DeleteItem();
        }

		private Guid m_sequenceId;
		[DataMember]
		public Guid sequenceId
        {
			get
            {
                if (inheritItemSettings && parentItem != null) return parentItem.sequenceId;
                return (Guid)GetConfigProperty("sequenceId", m_sequenceId);
            }
			set
            {
				if (m_locked || m_deleted || ComparePropertyValue(value, sequenceId))
                {
					return;
                }
				if (inheritItemSettings)
                    inheritItemSettings = false;
                // Setting the id leaves m_sequenceView untouched. Finalise, Copy and
                // OverwriteWithModel are the places that resolve the view from an id.
                SetConfigProperty("sequenceId", value, ref m_sequenceId);
				Throw_OnChange("sequenceId");
			}
		}

		private int m_headPosition;
		[DataMember]
		public int headPosition
        {
			get
            {
                if (inheritItemSettings && parentItem != null) return parentItem.headPosition;
                return (int)GetConfigProperty("headPosition", m_headPosition);
            }
			set
            {
				if (m_locked || m_deleted || ComparePropertyValue(value, headPosition))
                {
					return;
                }
				if (inheritItemSettings)
                    inheritItemSettings = false;
                SetConfigProperty("headPosition", value, ref m_headPosition);
				Throw_OnChange("headPosition");
			}
		}

		private Colour m_colour = new Colour("#ffffffff");
		[DataMember]
		public Colour colour
        {
			get
            {
                if (inheritItemSettings && parentItem != null) return parentItem.colour;
                return (Colour)GetConfigProperty("colour", m_colour);
            }
			set
            {
				if (m_locked || m_deleted || ComparePropertyValue(value, colour))
                {
					return;
                }
				if (inheritItemSettings)
                    inheritItemSettings = false;
                SetConfigProperty("colour", value, ref m_colour);
				Throw_OnChange("colour");
			}
		}

		private float m_rotation;
		[DataMember]
		public float rotation
        {
			get
            {
                if (inheritItemSettings && parentItem != null) return parentItem.rotation;
                return (float)GetConfigProperty("rotation", m_rotation);
            }
			set
            {
				if (m_locked || m_deleted || ComparePropertyValue(value, rotation))
                {
					return;
                }
				if (inheritItemSettings)
                    inheritItemSettings = false;
                SetConfigProperty("rotation", value, ref m_rotation);
				Throw_OnChange("rotation");
			}
		}

		/// <summary>
		/// Scales default to 1, rotation to 0 and animationFPS to 30.
		/// </summary>
		private float m_scaleX = 1.0f;
		[DataMember]
		public float scaleX
        {
			get
            {
                if (inheritItemSettings && parentItem != null) return parentItem.scaleX;
                return (float)GetConfigProperty("scaleX", m_scaleX);
            }
			set
            {
				if (m_locked || m_deleted || ComparePropertyValue(value, scaleX))
                {
					return;
                }
				if (inheritItemSettings)
                    inheritItemSettings = false;
                SetConfigProperty("scaleX", value, ref m_scaleX);
				Throw_OnChange("scaleX");
                // Keeps flipX in step with the sign. Setting -2 sets flipX true, and that setter
                // finds scaleX already negative and stops. A scale of 0 gives Math.Sign 0 and sets
                // flipX false.
                flipX = Math.Sign(value) < 0;
			}
		}

		private float m_scaleY = 1.0f;
		[DataMember]
		public float scaleY
        {
			get {
                if (inheritItemSettings && parentItem != null) return parentItem.scaleY;
                return (float)GetConfigProperty("scaleY", m_scaleY);
            }
			set
            {
				if (m_locked || m_deleted || ComparePropertyValue(value, scaleY))
				{
					return;
                }
				if (inheritItemSettings)
                    inheritItemSettings = false;
                SetConfigProperty("scaleY", value, ref m_scaleY);
				Throw_OnChange("scaleY");
                flipY = Math.Sign(value) < 0;
			}
		}

		/// <summary>
		/// Unlike the scales, the flip flags are not marked DataMember.
		/// </summary>
		private bool m_flipX;
		public bool flipX
        {
			get
            {
                if (inheritItemSettings && parentItem != null) return parentItem.flipX;
                return (bool)GetConfigProperty("flipX", m_flipX);
            }
			set
            {
				if (m_locked || m_deleted || ComparePropertyValue(value, flipX))
                {
					return;
                }
                if (inheritItemSettings)
                    inheritItemSettings = false;
                SetConfigProperty("flipX", value, ref m_flipX);
				Throw_OnChange("flipX");
                // The value is -1 when flipped and 1 when not. When scaleX's sign differs,
                // negating it goes through the scaleX setter, which sets flipX to the value just
                // stored and returns at the equality check.
                int changeVal = (value ? -1 : 1);
                if (changeVal != Math.Sign(scaleX))
                    scaleX = -scaleX;
			}
		}

		private bool m_flipY;
		public bool flipY
        {
			get
            {
                if (inheritItemSettings && parentItem != null) return parentItem.flipY;
                return (bool)GetConfigProperty("flipY", m_flipY);
            }
			set
            {
				if (m_locked || m_deleted || ComparePropertyValue(value, flipY))
                {
					return;
                }
                if (inheritItemSettings)
                    inheritItemSettings = false;
                SetConfigProperty("flipY", value, ref m_flipY);
				Throw_OnChange("flipY");
                int changeVal = (value ? -1 : 1);
                // Same sign sync as flipX, applied to scaleY.
                if (changeVal != Math.Sign(scaleY))
                    scaleY = -scaleY;
			}
		}

		private float m_animationFPS = 30.0f;
		[DataMember]
		public float animationFPS
        {
			get
            {
                if (inheritItemSettings && parentItem != null) return parentItem.animationFPS;
				// When the rate is not user-defined, the sequence's playbackSpeed takes the place
				// of the stored field. The field is used only when there is no sequence or the
				// rate is user-defined.
				if(!userdefined_animFPS && sequenceView != null)
					return sequenceView.playbackSpeed;
                return (float)GetConfigProperty("animationFPS", m_animationFPS);
            }
			set
            {
				// Compared with the effective rate, so while the rate follows playbackSpeed,
				// writing that same speed stores nothing.
				if (m_locked || m_deleted || ComparePropertyValue(value, animationFPS))
				{
					return;
                }
				if (inheritItemSettings)
                    inheritItemSettings = false;
                SetConfigProperty("animationFPS", value, ref m_animationFPS);
				Throw_OnChange("animationFPS");
			}
		}
		private bool m_userdefined_animFPS;
		[DataMember]
		public bool userdefined_animFPS
        {
			get
            {
                if (inheritItemSettings && parentItem != null) return parentItem.userdefined_animFPS;
                return (bool)GetConfigProperty("userdefined_animFPS", m_userdefined_animFPS);
            }
			set
            {
				if (m_locked || m_deleted || ComparePropertyValue(value, userdefined_animFPS))
				{
					return;
                }
				if (inheritItemSettings)
                    inheritItemSettings = false;
                SetConfigProperty("userdefined_animFPS", value, ref m_userdefined_animFPS);
				Throw_OnChange("userdefined_animFPS");
				// Seeds the stored rate when the flag switches on. With playbackSpeed 60 and a
				// stored 30, the getter would jump to 30, so animationFPS is set to 60, which
				// differs from 30 and is stored. Switching off only announces animationFPS, which
				// then reads playbackSpeed again.
				if(userdefined_animFPS && sequenceView != null)
					animationFPS = sequenceView.playbackSpeed;
				else if (!userdefined_animFPS)
					Throw_OnChange("animationFPS");

			}
		}

		#region Constructors
		/// <summary>
		/// Stamps the model name and latest MVC version. LinkProperties has an empty body.
		/// </summary>
		public GMRSequenceGraphic_Model(GMRoom_View _ownerRoom) : base(_ownerRoom)
        {
            m_modelName = "GMRSequenceGraphic";
            m_mvcversion = LatestMVCVersion;
            LinkProperties();
        }
		public GMRSequenceGraphic_Model(Guid _id, ModelManager _pModelManager, GMRoom_View _ownerRoom) : base(_id, _pModelManager, _ownerRoom)
        {
            m_modelName = "GMRSequenceGraphic";
            m_mvcversion = LatestMVCVersion;
            LinkProperties();
        }

        /// <summary>
        /// This cloning constructor sets only the model name; it neither sets m_mvcversion nor
        /// calls LinkProperties here.
        /// </summary>
        public GMRSequenceGraphic_Model(Guid _id, ModelManager _pModelManager, GMRSequenceGraphic_Model _cloneModel) : base(_id, _pModelManager, _cloneModel)
        {
            m_modelName = "GMRSequenceGraphic";
        }
        #endregion

        #region Copying and Setting
        public GMRSequenceGraphic_Model Clone()
        {
			// Throws InvalidCastException if the base clone is not this type.
			return (GMRSequenceGraphic_Model)base.Clone();
		}

        /// <summary>
        /// Copies raw fields and bypasses the setters, so no inheritance check, lock check or
        /// flip/scale syncing takes place. sequenceView is not copied here, only its id, and the
        /// view is re-resolved from that id when it changes.
        /// </summary>
        public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
        {
            base.Copy(_copyModel, _sendEvents);
            GMRSequenceGraphic_Model copyModel = _copyModel as GMRSequenceGraphic_Model;
            if(copyModel != null)
            {
				// Compares raw fields, not getters, so inherited and config values play no part.
				// The view is looked up again only when the id differs, and only sequenceId, not
				// sequenceView, is announced.
				if(m_sequenceId != copyModel.m_sequenceId)
                {
					m_sequenceId = copyModel.m_sequenceId;
					m_sequenceView = ResourceManager.RetrieveResourceView<GMSequence_View>(m_sequenceId);
					if(_sendEvents) Throw_OnChange("sequenceId");
                }
				if(m_headPosition != copyModel.m_headPosition)
                {
					m_headPosition = copyModel.m_headPosition;
					if(_sendEvents) Throw_OnChange("headPosition");
                }
				if(m_colour != copyModel.m_colour)
                {
					m_colour = copyModel.m_colour;
					if(_sendEvents) Throw_OnChange("colour");
                }
				if(m_rotation != copyModel.m_rotation)
                {
					m_rotation = copyModel.m_rotation;
					if(_sendEvents) Throw_OnChange("rotation");
				}
				if(m_scaleX != copyModel.m_scaleX)
                {
					m_scaleX = copyModel.m_scaleX;
					if(_sendEvents) Throw_OnChange("scaleX");
				}
				if(m_scaleY != copyModel.m_scaleY)
                {
					m_scaleY = copyModel.m_scaleY;
					if(_sendEvents) Throw_OnChange("scaleY");
				}
				if(m_flipX != copyModel.m_flipX)
                {
					m_flipX = copyModel.m_flipX;
					if(_sendEvents) Throw_OnChange("flipX");
				}
				if(m_flipY != copyModel.m_flipY)
                {
					m_flipY = copyModel.m_flipY;
					if(_sendEvents) Throw_OnChange("flipY");
				}
				if(m_animationFPS != copyModel.m_animationFPS)
                {
					m_animationFPS = copyModel.m_animationFPS;
					if(_sendEvents) Throw_OnChange("animationFPS");
				}
				if(m_userdefined_animFPS != copyModel.m_userdefined_animFPS)
                {
					m_userdefined_animFPS = copyModel.m_userdefined_animFPS;
					if(_sendEvents) Throw_OnChange("userdefined_animFPS");
				}

            }
        }

        public override void CopyParent(bool _sendEvents = true)
        {
            base.CopyParent(_sendEvents);
            // Without a parent, nothing is copied. While inheriting, the parent's effective values
            // are written into this item's own fields so they are already in place if inheritance
            // is later switched off. Own raw fields are compared against the parent's getters.
            if(parentItem == null) return;
            if (inheritItemSettings)
            {
			if(m_sequenceView != parentItem.sequenceView)
				{
                    m_sequenceView = parentItem.sequenceView;
					if (_sendEvents) Throw_OnChange("sequenceView");
				}
			if(m_sequenceId != parentItem.sequenceId)
				{
                    m_sequenceId = parentItem.sequenceId;
					if (_sendEvents) Throw_OnChange("sequenceId");
				}
			if(m_headPosition != parentItem.headPosition)
				{
                    m_headPosition = parentItem.headPosition;
					if (_sendEvents) Throw_OnChange("headPosition");
				}
			if(m_colour != parentItem.colour)
				{
                    m_colour = parentItem.colour;
					if (_sendEvents) Throw_OnChange("colour");
				}
			if(m_rotation != parentItem.rotation)
				{
                    m_rotation = parentItem.rotation;
					if (_sendEvents) Throw_OnChange("rotation");
				}
			if(m_scaleX != parentItem.scaleX)
				{
                    m_scaleX = parentItem.scaleX;
					if (_sendEvents) Throw_OnChange("scaleX");
				}
			if(m_scaleY != parentItem.scaleY)
				{
                    m_scaleY = parentItem.scaleY;
					if (_sendEvents) Throw_OnChange("scaleY");
				}
			if(m_flipX != parentItem.flipX)
				{
                    m_flipX = parentItem.flipX;
					if (_sendEvents) Throw_OnChange("flipX");
				}
			if(m_flipY != parentItem.flipY)
				{
                    m_flipY = parentItem.flipY;
					if (_sendEvents) Throw_OnChange("flipY");
				}
			if(m_animationFPS != parentItem.animationFPS)
				{
                    m_animationFPS = parentItem.animationFPS;
					if (_sendEvents) Throw_OnChange("animationFPS");
				}
			if(m_userdefined_animFPS != parentItem.userdefined_animFPS)
				{
                    m_userdefined_animFPS = parentItem.userdefined_animFPS;
					if (_sendEvents) Throw_OnChange("userdefined_animFPS");
				}
            }
        }

        internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
        {
            base.OverwriteWithModel(_copyModel, _changeList);

            GMRSequenceGraphic_Model copyModel = _copyModel as GMRSequenceGraphic_Model;
            if(copyModel != null)
            {
				// Same field-by-field comparison as Copy, but each change is appended to
				// _changeList instead of raising an event, and there is no flag to suppress it.
				if(m_sequenceId != copyModel.m_sequenceId)
                {
					m_sequenceId = copyModel.m_sequenceId;
					m_sequenceView = ResourceManager.RetrieveResourceView<GMSequence_View>(m_sequenceId);
					_changeList.Add(new ModelPropertyChange(this, "sequenceId"));
                }
				if(m_headPosition != copyModel.m_headPosition)
                {
					m_headPosition = copyModel.m_headPosition;
					_changeList.Add(new ModelPropertyChange(this, "headPosition"));
                }
				if(m_colour != copyModel.m_colour)
                {
					m_colour = copyModel.m_colour;
					_changeList.Add(new ModelPropertyChange(this, "colour"));
                }
				if(m_rotation != copyModel.m_rotation)
                {
					m_rotation = copyModel.m_rotation;
					_changeList.Add(new ModelPropertyChange(this, "rotation"));
				}
				if(m_scaleX != copyModel.m_scaleX)
                {
					m_scaleX = copyModel.m_scaleX;
					_changeList.Add(new ModelPropertyChange(this, "scaleX"));
				}
				if(m_scaleY != copyModel.m_scaleY)
                {
					m_scaleY = copyModel.m_scaleY;
					_changeList.Add(new ModelPropertyChange(this, "scaleY"));
				}
				if(m_flipX != copyModel.m_flipX)
                {
					m_flipX = copyModel.m_flipX;
					_changeList.Add(new ModelPropertyChange(this, "flipX"));
				}
				if(m_flipY != copyModel.m_flipY)
                {
					m_flipY = copyModel.m_flipY;
					_changeList.Add(new ModelPropertyChange(this, "flipY"));
				}
				if(m_animationFPS != copyModel.m_animationFPS)
                {
					m_animationFPS = copyModel.m_animationFPS;
					_changeList.Add(new ModelPropertyChange(this, "animationFPS"));
				}
				if(m_userdefined_animFPS != copyModel.m_userdefined_animFPS)
                {
					m_userdefined_animFPS = copyModel.m_userdefined_animFPS;
					_changeList.Add(new ModelPropertyChange(this, "userdefined_animFPS"));
				}

            }
        }

        public override List<ModelBase> AllSubMVCModels()
        {
			// Returns the base list unchanged; this model adds no sub-models of its own.
			List<ModelBase> subModels = base.AllSubMVCModels();
			return subModels;
		}

		/// <summary>
		/// Goes through the setters, so each assignment is lock-checked, turns off inheritance and
		/// syncs the flip flags. userdefined_animFPS is set before animationFPS, so the reseeding
		/// from the sequence's speed does not overwrite the copied rate.
		/// flipX and flipY are not copied directly but follow from the signs of the copied scales.
		/// </summary>
		public void CopyGraphicSettings(GMRItem_Controller _copyItem)
		{
			// A source that is not a sequence graphic controller is ignored.
			GMRSequenceGraphic_Controller copyItem = _copyItem as GMRSequenceGraphic_Controller;
			if(copyItem != null)
			{
				sequenceView = copyItem.sequenceView;
				x = copyItem.x;
				y = copyItem.y;
				scaleX = copyItem.scaleX;
				scaleY = copyItem.scaleY;
				rotation = copyItem.rotation;
				headPosition = copyItem.headPosition;
				userdefined_animFPS = copyItem.userdefined_animFPS;
				animationFPS = copyItem.animationFPS;
				// Builds a new Colour from the source's value rather than assigning the source's
				// instance.
				colour = new Colour(copyItem.colour);
			}
		}
        #endregion

        #region NonUserMethods

        /// <summary>
        /// Both are called lazily by the controller and view getters above.
        /// </summary>
        protected override void CreateController() { m_controller = CreateAccess(typeof(GMRSequenceGraphic_Controller));  }
		protected override void CreateView() { m_view = CreateAccess(typeof(GMRSequenceGraphic_View)); }

        internal override void DeleteMVCObjectReferences()
        {
            // These overrides only call the base implementation.
            base.DeleteMVCObjectReferences();
        } 

        internal override void DestroyMVCObjectReferences()
        {
            base.DestroyMVCObjectReferences();
        }

        internal override void DisposeMVCObjectReferences()
        {
            base.DisposeMVCObjectReferences();
        }

        internal override void PushConfig_Collections(string _configName)
        {
            base.PushConfig_Collections(_configName);
        }

        internal override void PopConfig_Collections()
        {
            base.PopConfig_Collections();
        }
        /// <summary>
        /// These two overrides have empty bodies, so the base versions are not run for this type.
        /// </summary>
        protected override void MVCConfigsFunction(System.Reflection.MethodBase _method, object[] _params)
        {
        }

        protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
        {
        }
        public override void Finalise()
        {
            // Resolves the view from the effective sequenceId, so an inheriting item gets its
            // parent's sequence. LinkProperties is called only when m_loaded is false, and
            // base.Finalise runs last.
            m_sequenceView = ResourceManager.RetrieveResourceView<GMSequence_View>(sequenceId);
            if (!m_loaded)
                LinkProperties();
            base.Finalise();
        }

        /// <summary>
        /// Empty; it is called by the two non-cloning constructors and by Finalise.
        /// </summary>
        private void LinkProperties()
        {
        }

        #endregion

        public void SequenceViewChanged(object _sender, string _property) 
		{
			// Only a playbackSpeed change affects the rate, and only when it is not user-defined.
			// In that case the item is marked dirty and animationFPS is announced, since its
			// getter reads that speed. This happens even for a deleted item, whereas the forwarded
			// event below is skipped for one.
			if(!userdefined_animFPS && _property == "playbackSpeed")
			{
				Dirty = true;
				Throw_OnChange("animationFPS");
			}
			sequenceViewChanged(_sender, _property);
		}


	}
}
