/*
 * Holds the editable state of a particle-system item placed in a room, extending GMRItem_Model
 * with an emitter id, timing, update and draw switches, colour, rotation, scale, flip and
 * animation rate. While inheritItemSettings is on and a parent exists, each property getter
 * returns the parent item's value; otherwise it returns the stored config value. Each setter
 * ignores locked or deleted models and skips unchanged values; otherwise it turns inheritance off,
 * stores the value and raises a change event. Scale and flip setters keep each other in step
 * through the sign of the scale. Copy, CopyParent and OverwriteWithModel move raw backing fields
 * from another model or from the parent, and report each changed field by event or in a change
 * list.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using SolbeTec.Core.Utils;
using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
	/// <summary>
	/// Only members marked DataMember take part in data-contract serialization, so flipX and flipY
	/// are not serialized themselves; their state also shows as the sign of scaleX and scaleY.
	/// </summary>
	[DataContract]
    public class GMRParticleSystem_Model : GMRItem_Model
    {
        /// <summary>
        /// Parsed from the string on every read; the two non-clone constructors stamp new models
        /// with it.
        /// </summary>
        internal static MVCVersion LatestMVCVersion
        {
            get { return MVCVersion.Parse("1.0"); }
        }

        /// <summary>
        /// Built on first read through CreateController; the result is cast, so it reads as null if
        /// the stored controller is of another type.
        /// </summary>
        public new GMRParticleSystem_Controller controller
        {
            get
            {
                if (m_controller == null)
                    CreateController();

                return m_controller as GMRParticleSystem_Controller;
            }
        }
        /// <summary>
        /// Built on first read through CreateView and cast the same way as the controller.
        /// </summary>
        public new GMRParticleSystem_View view
        {
            get
            {
                if (m_view == null)
                    CreateView();

                return m_view as GMRParticleSystem_View;
            }
        }

		#region Parent Model Methods

		/// <summary>
		/// Names the base model type that parent exposes; parent is this object seen through that
		/// base type, which lets the members below reach the base parentItem that the new
		/// declaration hides.
		/// </summary>
		public Type parentType
        {
            get { return typeof(GMRItem_Model); }
        }
        public GMRItem_Model parent
        {
            get { return this; }
        }
        /// <summary>
        /// Reads the base model's parentItem and casts it, so a parent view of another type reads
        /// as null and every inherited getter then falls back to stored values. The setter writes
        /// through to the base property only when the model is editable and the value differs.
        /// </summary>
        public new GMRParticleSystem_View parentItem
        {
            get { return parent.parentItem as GMRParticleSystem_View; }
            set
            {
                if (m_locked || m_deleted)
                    return;

                if (ComparePropertyValue(value, parentItem))
                    return;

                parent.parentItem = value;
            }
        }
		
		#region Intercepting Callbacks
        /// <summary>
        /// Handles change notifications from the particle system's view. While userdefined_animFPS
        /// is false, a playbackSpeed change marks the model dirty and announces animationFPS. Every
        /// notification is then forwarded under a prefixed name. Example: "playbackSpeed" with the
        /// flag false raises "animationFPS" and then "particleSystemView.playbackSpeed".
        /// </summary>
        public void ParticleSystemViewChanged(object _sender, string _property)
        {
			if (!userdefined_animFPS && _property == "playbackSpeed")
			{
				Dirty = true;
				Throw_OnChange("animationFPS");
			}

            particleSystemViewChanged(_sender, _property);
        }
        /// <summary>
        /// Re-raises a view change as particleSystemView.&lt;property&gt; so listeners on this
        /// model see it; a deleted model stays silent.
        /// </summary>
        private void particleSystemViewChanged(object _sender, string _property)
        {
            if (!m_deleted)
            {
                Throw_OnChange("particleSystemView." + _property);
            }
        }
        /// <summary>
        /// Deleting the particle system view deletes this item as well.
        /// </summary>
        private void particleSystemViewDeleted(object _sender)
        {
            DeleteItem();
        }
        #endregion
		#endregion

		#region Properties

		/// <summary>
		/// Like every property below, the getter prefers the parent's value while inheriting. A
		/// real change through the setter first turns inheritance off, so from then on all other
		/// properties also read this model's own stored values instead of the parent's.
		/// </summary>
		[DataMember]
        public Guid particleSystemId
        {
            get
            {
                //Check if the inhertited value should be used
                if (inheritItemSettings && parentItem != null)
                {
                    return parentItem.particleSystemId;
                }

                //Return the non-inherited value
                return (Guid)GetConfigProperty("particleSystemId", m_particleSystemId);
            }
            set
            {
                if (m_locked || m_deleted)
                    return;

                //Compare the property with the new value
                if (ComparePropertyValue(value, particleSystemId))
                    return;

                //Assign the values
                if (inheritItemSettings)
                {
                    // inheritItemSettings is one flag for the whole item, not one per property.
                    inheritItemSettings = false;
                }
                // The name string must match the one the getter passes to GetConfigProperty, or
                // the stored value would not be read back.
                SetConfigProperty("particleSystemId", value, ref m_particleSystemId);

                //Send event to the view
                Throw_OnChange("particleSystemId");
            }
        }

		/// <summary>
		/// Stored as given; no range check is applied to the offset.
		/// </summary>
		[DataMember]
		public float timeOffset
		{
			get
			{
				//Check if the inhertited value should be used
				if (inheritItemSettings && parentItem != null)
				{
					return parentItem.timeOffset;
				}

				//Return the non-inherited value
				return (float)GetConfigProperty("timeOffset", m_timeOffset);
			}
			set
			{
				if (m_locked || m_deleted)
					return;

				//Compare the property with the new value
				if (ComparePropertyValue(value, timeOffset))
					return;

				//Assign the values
				if (inheritItemSettings)
				{
					inheritItemSettings = false;
				}
				SetConfigProperty("timeOffset", value, ref m_timeOffset);

				//Send event to the view
				Throw_OnChange("timeOffset");
			}
		}

		/// <summary>
		/// Both this and automaticDraw start as true in their backing fields.
		/// </summary>
		[DataMember]
		public bool automaticUpdate
        {
            get
            {
                //Check if the inhertited value should be used
                if (inheritItemSettings && parentItem != null)
                {
                    return parentItem.automaticUpdate;
                }

                //Return the non-inherited value
                return (bool)GetConfigProperty("automaticUpdate", m_automaticUpdate);
            }
            set
            {
                if (m_locked || m_deleted)
                    return;

                //Compare the property with the new value
                if (ComparePropertyValue(value, automaticUpdate))
                    return;

                //Assign the values
                if (inheritItemSettings)
                {
                    inheritItemSettings = false;
                }
                SetConfigProperty("automaticUpdate", value, ref m_automaticUpdate);

                //Send event to the view
                Throw_OnChange("automaticUpdate");
            }
        }

		[DataMember]
		public bool automaticDraw
        {
            get
            {
                //Check if the inhertited value should be used
                if (inheritItemSettings && parentItem != null)
                {
                    return parentItem.automaticDraw;
                }

                //Return the non-inherited value
                return (bool)GetConfigProperty("automaticDraw", m_automaticDraw);
            }
            set
            {
                if (m_locked || m_deleted)
                    return;

                //Compare the property with the new value
                if (ComparePropertyValue(value, automaticDraw))
                    return;

                //Assign the values
                if (inheritItemSettings)
                {
                    inheritItemSettings = false;
                }
                SetConfigProperty("automaticDraw", value, ref m_automaticDraw);

                //Send event to the view
                Throw_OnChange("automaticDraw");
            }
        }

		/// <summary>
		/// Copy and CopyParent assign the source's colour value directly, while CopyGraphicSettings
		/// builds a new Colour from it.
		/// </summary>
		[DataMember]
		public Colour colour
        {
            get
            {
                //Check if the inhertited value should be used
                if (inheritItemSettings && parentItem != null)
                {
                    return parentItem.colour;
                }

                //Return the non-inherited value
                return (Colour)GetConfigProperty("colour", m_colour);
            }
            set
            {
                if (m_locked || m_deleted)
                    return;

                //Compare the property with the new value
                if (ComparePropertyValue(value, colour))
                    return;

                //Assign the values
                if (inheritItemSettings)
                {
                    inheritItemSettings = false;
                }
                SetConfigProperty("colour", value, ref m_colour);

                //Send event to the view
                Throw_OnChange("colour");
            }
        }

		/// <summary>
		/// Stored as given, with no wrapping or range limit.
		/// </summary>
		[DataMember]
		public float rotation
        {
            get
            {
                //Check if the inhertited value should be used
                if (inheritItemSettings && parentItem != null)
                {
                    return parentItem.rotation;
                }

                //Return the non-inherited value
                return (float)GetConfigProperty("rotation", m_rotation);
            }
            set
            {
                if (m_locked || m_deleted)
                    return;

                //Compare the property with the new value
                if (ComparePropertyValue(value, rotation))
                    return;

                //Assign the values
                if (inheritItemSettings)
                {
                    inheritItemSettings = false;
                }
                SetConfigProperty("rotation", value, ref m_rotation);

                //Send event to the view
                Throw_OnChange("rotation");
            }
        }

		/// <summary>
		/// The sign of scaleX also carries the horizontal flip, kept in step with flipX by the
		/// setter.
		/// </summary>
		[DataMember]
		public float scaleX
        {
            get
            {
                //Check if the inhertited value should be used
                if (inheritItemSettings && parentItem != null)
                {
                    return parentItem.scaleX;
                }

                //Return the non-inherited value
                return (float)GetConfigProperty("scaleX", m_scaleX);
            }
            set
            {
                if (m_locked || m_deleted)
                    return;

                //Compare the property with the new value
                if (ComparePropertyValue(value, scaleX))
                    return;

                //Assign the values
                if (inheritItemSettings)
                {
                    inheritItemSettings = false;
                }
                SetConfigProperty("scaleX", value, ref m_scaleX);

                //Send event to the view
                Throw_OnChange("scaleX");
                // Keeps flipX matching the sign: -2 sets flipX true, while 2 and 0 both give
                // false. The flipX setter then finds the sign already matching, so the pair stops
                // after one round. Math.Sign throws ArithmeticException for NaN, which happens
                // after the value has been stored and announced.
                flipX = Math.Sign(value) < 0;
            }
        }

		[DataMember]
		public float scaleY
        {
            get
            {
                //Check if the inhertited value should be used
                if (inheritItemSettings && parentItem != null)
                {
                    return parentItem.scaleY;
                }

                //Return the non-inherited value
                return (float)GetConfigProperty("scaleY", m_scaleY);
            }
            set
            {
                if (m_locked || m_deleted)
                    return;

                //Compare the property with the new value
                if (ComparePropertyValue(value, scaleY))
                    return;

                //Assign the values
                if (inheritItemSettings)
                {
                    inheritItemSettings = false;
                }
                SetConfigProperty("scaleY", value, ref m_scaleY);

                //Send event to the view
                Throw_OnChange("scaleY");
                // Same coupling for the vertical axis as scaleX has with flipX.
                flipY = Math.Sign(value) < 0;
            }
        }
        
		/// <summary>
		/// The setters keep this stored flag in step with the sign of scaleX, but Copy, CopyParent
		/// and OverwriteWithModel write the two fields separately.
		/// </summary>
		public bool flipX
        {
            get
            {
                //Check if the inhertited value should be used
                if (inheritItemSettings && parentItem != null)
                {
                    return parentItem.flipX;
                }

                //Return the non-inherited value
                return (bool)GetConfigProperty("flipX", m_flipX);
            }
            set
            {
                if (m_locked || m_deleted)
                    return;

                //Compare the property with the new value
                if (ComparePropertyValue(value, flipX))
                    return;

                //Assign the values
                if (inheritItemSettings)
                {
                    inheritItemSettings = false;
                }
                SetConfigProperty("flipX", value, ref m_flipX);

                //Send event to the view
                Throw_OnChange("flipX");
                // Negates scaleX when the flag and the sign disagree. Example: with scaleX at 2,
                // setting flipX true compares -1 with 1, so scaleX becomes -2. Its setter then
                // sets flipX true again, which is unchanged and returns at once.
                if ((value ? -1 : 1) != Math.Sign(scaleX))
                    scaleX = -scaleX;
            }
        }

		public bool flipY
        {
            get
            {
                //Check if the inhertited value should be used
                if (inheritItemSettings && parentItem != null)
                {
                    return parentItem.flipY;
                }

                //Return the non-inherited value
                return (bool)GetConfigProperty("flipY", m_flipY);
            }
            set
            {
                if (m_locked || m_deleted)
                    return;

                //Compare the property with the new value
                if (ComparePropertyValue(value, flipY))
                    return;

                //Assign the values
                if (inheritItemSettings)
                {
                    inheritItemSettings = false;
                }
                SetConfigProperty("flipY", value, ref m_flipY);

                //Send event to the view
                Throw_OnChange("flipY");
                // Mirrors the flipX step for scaleY.
                if ((value ? -1 : 1) != Math.Sign(scaleY))
                    scaleY = -scaleY;
            }
        }

		/// <summary>
		/// Setting this does not touch userdefined_animFPS; ParticleSystemViewChanged re-announces
		/// it on playbackSpeed changes while that flag is false.
		/// </summary>
		[DataMember]
		public float animationFPS
		{
			get
			{
				//Check if the inhertited value should be used
				if (inheritItemSettings && parentItem != null)
				{
					return parentItem.animationFPS;
				}

				//Return the non-inherited value
				return (float)GetConfigProperty("animationFPS", m_animationFPS);
			}
			set
			{
				if (m_locked || m_deleted)
					return;

				//Compare the property with the new value
				if (ComparePropertyValue(value, animationFPS))
					return;

				//Assign the values
				if (inheritItemSettings)
				{
					inheritItemSettings = false;
				}
				SetConfigProperty("animationFPS", value, ref m_animationFPS);

				//Send event to the view
				Throw_OnChange("animationFPS");
			}
		}

		/// <summary>
		/// While this is false, playbackSpeed changes from the view are also announced as
		/// animationFPS changes (see ParticleSystemViewChanged).
		/// </summary>
		[DataMember]
		public bool userdefined_animFPS
		{
			get
			{
				//Check if the inhertited value should be used
				if (inheritItemSettings && parentItem != null)
				{
					return parentItem.userdefined_animFPS;
				}

				//Return the non-inherited value
				return (bool)GetConfigProperty("userdefined_animFPS", m_userdefined_animFPS);
			}
			set
			{
				if (m_locked || m_deleted)
					return;

				//Compare the property with the new value
				if (ComparePropertyValue(value, userdefined_animFPS))
					return;

				//Assign the values
				if (inheritItemSettings)
				{
					inheritItemSettings = false;
				}
				SetConfigProperty("userdefined_animFPS", value, ref m_userdefined_animFPS);

				//Send event to the view
				Throw_OnChange("userdefined_animFPS");
				// Turning the flag off also announces animationFPS so listeners re-read it;
				// turning it on announces only the flag.
				if (!userdefined_animFPS)
					Throw_OnChange("animationFPS");
			}
		}
		#endregion

		#region Internal Properties

		/// <summary>
		/// These fields hold this model's own values and serve as the fallbacks given to
		/// GetConfigProperty. A new model starts unrotated, at unit scale, unflipped, with both
		/// automatic switches on and at 30 frames per second.
		/// </summary>
		private Guid   m_particleSystemId = Guid.Empty;
        private float  m_timeOffset = 0.0f;
        private bool   m_automaticUpdate = true;
		private bool   m_automaticDraw = true;
		private Colour m_colour = new Colour("#ffffffff");
        private float  m_rotation = 0.0f;
        private float  m_scaleX = 1.0f;
        private float  m_scaleY = 1.0f;
        private bool   m_flipX = false;
        private bool   m_flipY = false;
		private float  m_animationFPS = 30.0f;
        private bool   m_userdefined_animFPS = false;

        #endregion

        #region Constructor & Destructor
        //Separate constructors so we don't have to cast it everywhere
        public GMRParticleSystem_Model(GMRoom_View _ownerRoom)
            : base(_ownerRoom)
        { 
            // Each constructor sets m_modelName; this one and the id-based one also stamp the
            // latest version.
            m_modelName = "GMRParticleSystem";
            m_mvcversion = LatestMVCVersion;
        }
        public GMRParticleSystem_Model(Guid _id, ModelManager _pModelManager, GMRoom_View _ownerRoom)
            : base(_id, _pModelManager, _ownerRoom)
        {
            m_modelName = "GMRParticleSystem";
            m_mvcversion = LatestMVCVersion;
        }
        public GMRParticleSystem_Model(Guid _id, ModelManager _pModelManager, GMRParticleSystem_Model _cloneModel)
            : base(_id, _pModelManager, _cloneModel)
        {
            // The clone constructor sets only the name; m_mvcversion is not assigned here.
            m_modelName = "GMRParticleSystem";
        }

        #endregion

        #region Save / Copy / Load / Refresh

		/// <summary>
		/// Copies the base state first. Then, only if the source is also a particle system model,
		/// it copies each backing field that differs and raises one change event per changed field
		/// when _sendEvents is true. Fields are written directly, so the setters' lock checks,
		/// inheritance switching and scale-flip coupling are all bypassed.
		/// </summary>
		public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
        {
            base.Copy(_copyModel, _sendEvents);

            GMRParticleSystem_Model _pSource = _copyModel as GMRParticleSystem_Model;
            if (_pSource != null)
            {
                if (m_particleSystemId != _pSource.m_particleSystemId) { m_particleSystemId = _pSource.m_particleSystemId; if (_sendEvents) { Throw_OnChange("particleSystemId"); } }
                if (m_timeOffset != _pSource.m_timeOffset) { m_timeOffset = _pSource.m_timeOffset; if (_sendEvents) { Throw_OnChange("timeOffset"); } }
                if (m_automaticUpdate != _pSource.m_automaticUpdate) { m_automaticUpdate = _pSource.m_automaticUpdate; if (_sendEvents) { Throw_OnChange("automaticUpdate"); } }
                if (m_automaticDraw != _pSource.m_automaticDraw) { m_automaticDraw = _pSource.m_automaticDraw; if (_sendEvents) { Throw_OnChange("automaticDraw"); } }
                if (m_colour != _pSource.m_colour) { m_colour = _pSource.m_colour; if (_sendEvents) { Throw_OnChange("colour"); } }
                if (m_rotation != _pSource.m_rotation) { m_rotation = _pSource.m_rotation; if (_sendEvents) { Throw_OnChange("rotation"); } }
                if (m_scaleX != _pSource.m_scaleX) { m_scaleX = _pSource.m_scaleX; if (_sendEvents) { Throw_OnChange("scaleX"); } }
                if (m_scaleY != _pSource.m_scaleY) { m_scaleY = _pSource.m_scaleY; if (_sendEvents) { Throw_OnChange("scaleY"); } }
                if (m_flipX != _pSource.m_flipX) { m_flipX = _pSource.m_flipX; if (_sendEvents) { Throw_OnChange("flipX"); } }
                if (m_flipY != _pSource.m_flipY) { m_flipY = _pSource.m_flipY; if (_sendEvents) { Throw_OnChange("flipY"); } }
				if (m_animationFPS != _pSource.m_animationFPS) { m_animationFPS = _pSource.m_animationFPS; if (_sendEvents) { Throw_OnChange("animationFPS"); } }
                if (m_userdefined_animFPS != _pSource.m_userdefined_animFPS) { m_userdefined_animFPS = _pSource.m_userdefined_animFPS; if (_sendEvents) { Throw_OnChange("userdefined_animFPS"); } }
            }
        }
        /// <summary>
        /// Pulls the parent's effective values into the backing fields, but only while inheriting
        /// and with a parent present. Because the first real setter call turns inheritance off,
        /// these synced fields are what the getters fall back to from then on.
        /// </summary>
        public override void CopyParent(bool _sendEvents = true)
        {
            base.CopyParent(_sendEvents);

            if (parentItem != null)
            {
                if (inheritItemSettings)
                {
                    if (m_particleSystemId != parentItem.particleSystemId) { m_particleSystemId = parentItem.particleSystemId; if (_sendEvents) { Throw_OnChange("particleSystemId"); } }
                    if (m_timeOffset != parentItem.timeOffset) { m_timeOffset = parentItem.timeOffset; if (_sendEvents) { Throw_OnChange("timeOffset"); } }
                    if (m_automaticUpdate != parentItem.automaticUpdate) { m_automaticUpdate = parentItem.automaticUpdate; if (_sendEvents) { Throw_OnChange("automaticUpdate"); } }
                    if (m_automaticDraw != parentItem.automaticDraw) { m_automaticDraw = parentItem.automaticDraw; if (_sendEvents) { Throw_OnChange("automaticDraw"); } }
                    if (m_colour != parentItem.colour) { m_colour = parentItem.colour; if (_sendEvents) { Throw_OnChange("colour"); } }
                    if (m_rotation != parentItem.rotation) { m_rotation = parentItem.rotation; if (_sendEvents) { Throw_OnChange("rotation"); } }
                    if (m_scaleX != parentItem.scaleX) { m_scaleX = parentItem.scaleX; if (_sendEvents) { Throw_OnChange("scaleX"); } }
                    if (m_scaleY != parentItem.scaleY) { m_scaleY = parentItem.scaleY; if (_sendEvents) { Throw_OnChange("scaleY"); } }
                    if (m_flipX != parentItem.flipX) { m_flipX = parentItem.flipX; if (_sendEvents) { Throw_OnChange("flipX"); } }
                    if (m_flipY != parentItem.flipY) { m_flipY = parentItem.flipY; if (_sendEvents) { Throw_OnChange("flipY"); } }
					if (m_animationFPS != parentItem.animationFPS) { m_animationFPS = parentItem.animationFPS; if (_sendEvents) { Throw_OnChange("animationFPS"); } }
					if (m_userdefined_animFPS != parentItem.userdefined_animFPS) { m_userdefined_animFPS = parentItem.userdefined_animFPS; if (_sendEvents) { Throw_OnChange("userdefined_animFPS"); } }
                }
            }
        }
        /// <summary>
        /// Does the same field-by-field copy as Copy, but records each changed field in _changeList
        /// instead of raising an event. _changeList must not be null when the source is a particle
        /// system model.
        /// </summary>
        internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
        {
            base.OverwriteWithModel(_copyModel, _changeList);

            GMRParticleSystem_Model _pSource = _copyModel as GMRParticleSystem_Model;
            if (_pSource != null)
            {
                if (m_particleSystemId != _pSource.m_particleSystemId) { m_particleSystemId = _pSource.m_particleSystemId; _changeList.Add(new ModelPropertyChange(this, "particleSystemId")); }
                if (m_timeOffset != _pSource.m_timeOffset) { m_timeOffset = _pSource.m_timeOffset; _changeList.Add(new ModelPropertyChange(this, "timeOffset")); }
                if (m_automaticUpdate != _pSource.m_automaticUpdate) { m_automaticUpdate = _pSource.m_automaticUpdate; _changeList.Add(new ModelPropertyChange(this, "automaticUpdate")); }
                if (m_automaticDraw != _pSource.m_automaticDraw) { m_automaticDraw = _pSource.m_automaticDraw; _changeList.Add(new ModelPropertyChange(this, "automaticDraw")); }
                if (m_colour != _pSource.m_colour) { m_colour = _pSource.m_colour; _changeList.Add(new ModelPropertyChange(this, "colour")); }
                if (m_rotation != _pSource.m_rotation) { m_rotation = _pSource.m_rotation; _changeList.Add(new ModelPropertyChange(this, "rotation")); }
                if (m_scaleX != _pSource.m_scaleX) { m_scaleX = _pSource.m_scaleX; _changeList.Add(new ModelPropertyChange(this, "scaleX")); }
                if (m_scaleY != _pSource.m_scaleY) { m_scaleY = _pSource.m_scaleY; _changeList.Add(new ModelPropertyChange(this, "scaleY")); }
                if (m_flipX != _pSource.m_flipX) { m_flipX = _pSource.m_flipX; _changeList.Add(new ModelPropertyChange(this, "flipX")); }
                if (m_flipY != _pSource.m_flipY) { m_flipY = _pSource.m_flipY; _changeList.Add(new ModelPropertyChange(this, "flipY")); }
				if (m_animationFPS != _pSource.m_animationFPS) { m_animationFPS = _pSource.m_animationFPS; _changeList.Add(new ModelPropertyChange(this, "animationFPS")); }
				if (m_userdefined_animFPS != _pSource.m_userdefined_animFPS) { m_userdefined_animFPS = _pSource.m_userdefined_animFPS; _changeList.Add(new ModelPropertyChange(this, "userdefined_animFPS")); }
			}
        }

        /// <summary>
        /// Adds no sub-models of its own to what the base reports.
        /// </summary>
        public override List<ModelBase> AllSubMVCModels()
        {
            return base.AllSubMVCModels();
        }

        /// <summary>
        /// Called by the controller getter on first use; CreateAccess receives the wrapper type to
        /// build.
        /// </summary>
        protected override void CreateController()
        {
            m_controller = CreateAccess(typeof(GMRParticleSystem_Controller));
        }
        protected override void CreateView()
        {
            m_view = CreateAccess(typeof(GMRParticleSystem_View));
        }

        /// <summary>
        /// The three reference-cleanup overrides add no work beyond the base.
        /// </summary>
        internal override void DeleteMVCObjectReferences()
        {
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
        #endregion

        #region Config Collections
        /// <summary>
        /// Config push and pop add nothing beyond the base collections.
        /// </summary>
        internal override void PushConfig_Collections(string _configName)
        {
            base.PushConfig_Collections(_configName);

        }
        internal override void PopConfig_Collections()
        {
            base.PopConfig_Collections();

        }
        /// <summary>
        /// Performs no work for this type.
        /// </summary>
        protected override void MVCConfigsFunction(MethodBase _method, object[] _params)
        {

        }
        /// <summary>
        /// Contributes no deltas; the dictionary is left untouched.
        /// </summary>
        protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
        {
        }

        #endregion

        #region External Functions
        /// <summary>
        /// Typed wrapper over base.Clone; the explicit cast throws InvalidCastException if the base
        /// returns another type.
        /// </summary>
        public GMRParticleSystem_Model Clone()
        {
            return (GMRParticleSystem_Model)base.Clone();
        }

        /// <summary>
        /// Copies placement and display settings from a particle system controller and ignores any
        /// other controller type. Values go through the public setters, so a locked or deleted
        /// model ignores them, the first changed value turns inheritance off and each change raises
        /// its own event. Setting scaleX and scaleY also sets flipX and flipY by sign, so the flips
        /// need no separate copy; particleSystemId is not copied.
        /// </summary>
        public void CopyGraphicSettings(GMRItem_Controller _copyItem)
        {
            GMRParticleSystem_Controller _copy_SequenceGraphic = _copyItem as GMRParticleSystem_Controller;
            if (_copy_SequenceGraphic != null)
            {
                this.x = _copy_SequenceGraphic.x;
                this.y = _copy_SequenceGraphic.y;
                this.automaticUpdate = _copy_SequenceGraphic.automaticUpdate;
                this.automaticDraw = _copy_SequenceGraphic.automaticDraw;
                this.scaleX = _copy_SequenceGraphic.scaleX;
                this.scaleY = _copy_SequenceGraphic.scaleY;
                this.rotation = _copy_SequenceGraphic.rotation;
                this.timeOffset = _copy_SequenceGraphic.timeOffset;
				// animationFPS is assigned before userdefined_animFPS; if the flag then turns off,
				// animationFPS is announced once more.
				this.animationFPS = _copy_SequenceGraphic.animationFPS;
				this.userdefined_animFPS = _copy_SequenceGraphic.userdefined_animFPS;
                // A new Colour is built from the source's colour rather than assigning it.
                this.colour = new Colour(_copy_SequenceGraphic.colour);
            }
        }
        #endregion
    }
}
