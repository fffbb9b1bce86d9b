/*
 * Base model for a sprite image that belongs to one frame and one layer, identified by FrameId and
 * LayerId, with a type that always reads as Bitmap. The first two constructors hook SelfDisposed
 * onto OnDispose, and Finalise hooks it when m_loaded is false. That hook takes a disposed image
 * out of its frame's images list. UpgradeToBitmap swaps this image for a GMSpriteBitmap_Model that
 * keeps its id, frame and layer, and GMSpriteFrame_Model.Finalise uses it on pre-1.1 data.
 * SerializationTypes tells the DataContract serializer that GMSpriteBitmap_Model can appear where
 * this type is declared.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using SolbeTec;
using SolbeTec.Core;
using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
    [DataContract]
    [KnownType(nameof(SerializationTypes))]
    public class GMSpriteImage_Model : ModelBase
	{
		/// <summary>
		/// Not a DataMember and not config-tracked. Copy and OverwriteWithModel copy it
		/// unconditionally, without recording or announcing a change.
		/// </summary>
		public int maskDataTolerance;

        #region Properties
		
		/// <summary>
		/// GMSpriteBitmap_Model hides this with 1.0 for its own instances.
		/// </summary>
		internal static new MVCVersion LatestMVCVersion => MVCVersion.Parse("1.1");
		
		GMSpriteImage_Controller m_Controller => m_controller as GMSpriteImage_Controller;
		public  GMSpriteImage_Controller controller
		{
			get
			{
				if (m_controller == null) CreateController();
				return m_Controller;
			}
		}

		GMSpriteImage_View m_View => m_view as GMSpriteImage_View;
		public  GMSpriteImage_View view
		{
			get
			{
				if (m_view == null) CreateView();
				return m_View;
			}
		}

		#region Parent access

		public    System.Type parentType => typeof(ModelBase);
		public    ModelBase         parent => this;

		#endregion

		#region LayerId

		Guid m_LayerId;
		[DataMember]
		public Guid LayerId
		{
			// The getter goes through GetConfigProperty, while Copy and OverwriteWithModel compare
			// and write m_LayerId directly.
			get { return (Guid)GetConfigProperty("LayerId", m_LayerId); }
			set {
				if (m_locked || m_deleted)           return;
				if (ComparePropertyValue(value, LayerId)) return;
				this.SetConfigProperty("LayerId", value, ref m_LayerId);
				Throw_OnChange("LayerId");
			}
		}

		#endregion
		#region FrameId

		Guid m_FrameId;
		[DataMember]
		public Guid FrameId
		{
			get { return (Guid)GetConfigProperty("FrameId", m_FrameId); }
			set {
				if (m_locked || m_deleted)           return;
				if (ComparePropertyValue(value, FrameId)) return;
				this.SetConfigProperty("FrameId", value, ref m_FrameId);
				Throw_OnChange("FrameId");
			}
		}

		#endregion

		#region type

		eGMSpriteType m_type;
		public virtual eGMSpriteType type
		{
			get
			{
				// This always returns Bitmap, whatever m_type holds. The setter therefore returns
				// early for Bitmap and stores other values without changing what is read.
				return eGMSpriteType.Bitmap;
			}
			set
			{
				if (m_locked || m_deleted)           return;
				if (ComparePropertyValue(value, type)) return;
				this.SetConfigProperty("type", value, ref m_type);
				Throw_OnChange("type");
			}
		}

		#endregion

		#endregion

		#region Constructors

		public GMSpriteImage_Model()
		{
			m_modelName  = "GMSpriteImage";
			m_mvcversion = LatestMVCVersion;
			
            // Registers the self-removal hook for new instances. The cloning constructor does not
            // register it.
            OnDispose.DoOnce(SelfDisposed);
		}

		public GMSpriteImage_Model(Guid _id, ModelManager _pModelManager)
            : base(_id, _pModelManager)
        {
            m_modelName  = "GMSpriteImage";
			m_mvcversion = LatestMVCVersion;
			
			OnDispose.DoOnce(SelfDisposed);
		}

		public GMSpriteImage_Model(Guid _id, ModelManager _pModelManager, GMSpriteImage_Model _cloneModel)
            : base(_id, _pModelManager, _cloneModel)
		{
			m_modelName = "GMSpriteImage";
		}
		#endregion

		#region Copy

		public override void Copy(ModelBase _copyModel, bool _sendEvents=true)
		{
			base.Copy(_copyModel, _sendEvents);

			GMSpriteImage_Model copyModel = _copyModel as GMSpriteImage_Model;
			if (copyModel != null)
			{
                // Copied with no comparison or event. LayerId and FrameId below raise events only
                // when they differ and _sendEvents is true.
                this.maskDataTolerance = copyModel.maskDataTolerance;

				if (m_LayerId != copyModel.m_LayerId)
				{
					m_LayerId = copyModel.m_LayerId;
					if (_sendEvents) Throw_OnChange("LayerId");
				}

				if (m_FrameId != copyModel.m_FrameId)
				{
					m_FrameId = copyModel.m_FrameId;
					if (_sendEvents) Throw_OnChange("FrameId");
				}
			}
		}

		internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
		{
			base.OverwriteWithModel(_copyModel, _changeList);

			GMSpriteImage_Model copyModel = _copyModel as GMSpriteImage_Model;
			if (copyModel != null)
			{
                // Records LayerId and FrameId differences in _changeList instead of raising
                // events. A source that is not an image model leaves all three values unchanged.
                this.maskDataTolerance = copyModel.maskDataTolerance;

				if (m_LayerId != copyModel.m_LayerId)
				{
					m_LayerId = copyModel.m_LayerId;
					_changeList.Add(new ModelPropertyChange(this, "LayerId"));
				}

				if (m_FrameId != copyModel.m_FrameId)
				{
					m_FrameId = copyModel.m_FrameId;
					_changeList.Add(new ModelPropertyChange(this, "FrameId"));
				}
			}
		}

		#endregion

		#region Serialisation and deserialisation

		public override List<ModelBase> AllSubMVCModels()
		{
			var models = base.AllSubMVCModels();

			return models;
		}

		protected override void CreateController()
        {
            m_controller = (GMSpriteImage_Controller)CreateAccess(typeof(GMSpriteImage_Controller));
        }

		protected override void CreateView()
		{
			m_view = (GMSpriteImage_View)CreateAccess(typeof(GMSpriteImage_View));
		}

		#endregion

		#region MVCObject references

		/// <summary>
		/// Empty because a plain image owns no sub-models.
		/// </summary>
		internal override void DeleteMVCObjectReferences()
        {
        }

        internal override void DestroyMVCObjectReferences()
        {
        }

        internal override void DisposeMVCObjectReferences()
        {
        }

		#endregion

        #region Configs

		#region Collections

		internal override void PushConfig_Collections(string _configName)
		{
			base.PushConfig_Collections(_configName);
		}

		internal override void PopConfig_Collections()
		{
			base.PopConfig_Collections();
		}

		#endregion

		protected override void MVCConfigsFunction(MethodBase _method, object[] _params)
        {
		}

		protected override void AddSubMVCDeltas(Dictionary<string, Dictionary< Guid, ConfigDelta>> _configDeltas)
        {
		}

        #endregion

        #region Loading and Saving

        public override void Finalise()
		{
			// SelfDisposed is hooked here only when m_loaded is false, and this happens before the
			// base Finalise.
			if (!m_loaded) OnDispose.DoOnce(SelfDisposed);

			base.Finalise();
		}

        #endregion

        #region Clone

        public new GMSpriteImage_Model Clone()
		{
			return (GMSpriteImage_Model)base.Clone();
		}

        /// <summary>
        /// Creates a bitmap model and hands it this model's identity. The new object's registration
        /// is released, this model is deleted, destroyed and given a random id, and its old id,
        /// FrameId and LayerId move onto the new model before that model is registered. This id
        /// must change before RegisterObject so the manager never sees two models with one id. The
        /// caller has to put the returned model in place of this one, as
        /// GMSpriteFrame_Model.Finalise does.
        /// </summary>
        public GMSpriteBitmap_Model UpgradeToBitmap()
        {
            var newModel = IDE.ModelManager.CreateObject<GMSpriteBitmap_Model>("GMSpriteBitmap");

            // Unregister the new object - we're going to use the id of another object
            IDE.ModelManager.ReleaseObject(newModel.id);

            // Delete this object
            var oldId = id;
            // Read before Delete and Destroy run on this model.
            var sourceImageFrameId = FrameId;
            var sourceImageLayerId = LayerId;
            Delete();
            Destroy();

            // Change model id to prevent duplicate model id exceptions in registering new object
            id = Guid.NewGuid();

            // Set new object id to that of previous object
            newModel.id = oldId;

            newModel.FrameId = sourceImageFrameId;
            newModel.LayerId = sourceImageLayerId;

            // Register new object
            IDE.ModelManager.RegisterObject(newModel);

            return newModel;
        }

        public static IEnumerable<Type> SerializationTypes()
        {
            // The KnownType attribute on this class names this method. A subclass stored in an
            // image-typed member must be listed here for the DataContract serializer to accept it.
            return new List<Type>() { typeof(GMSpriteBitmap_Model) };
        }
		#endregion
		
        #region MVC events

		#region Destroyed [OnDispose listeners]

		public void SelfDisposed(object _sender)
		{
			// Looks up the frame by the id stored in the field; nothing is done if it is not found.
			var image = IDE.ms_ModelManager.FindObject<GMSpriteFrame_Model>(m_FrameId);
			// Reassigns the same list after Remove, so the frame's images setter records the
			// change and raises its event.
			if (image != null && image.images.Contains(this))
			{
				var old = image.images;
				old.Remove(this);
				image.images = old;
			}
        }
		#endregion

		#endregion

		#region Public Methods

		/// <summary>
		/// Empty here. GMSpriteBitmap_Controller.CopyFrom reaches this version because
		/// GMSpriteBitmap_Model inherits it.
		/// </summary>
		public virtual void CopyFrom(GMSpriteImage_Controller _from)
		{
		}

        public string GetFilePath()
        {
            GMSpriteFrame_Model image = IDE.ms_ModelManager.FindObject<GMSpriteFrame_Model>(FrameId);

            // A missing frame gives an empty string rather than null. GetLayerPath itself returns
            // null for SWF, Spine and other types.
            if (image is null) return string.Empty;
            
            return image.GetLayerPath(LayerId);
		}

		#endregion
	}
}
