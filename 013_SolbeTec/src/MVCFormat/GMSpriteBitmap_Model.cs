/*
 * Bitmap sprite image model that adds a serialised ImageRef to GMSpriteImage_Model and pins type
 * to Bitmap. Its controller and view are built through CreateAccess the first time they are read,
 * then cached in the base fields. It owns no sub-models, so its copy, reference, config and
 * finalise overrides only forward to the base class. GMSpriteImage_Model lists this type in
 * SerializationTypes, so it can be stored wherever an image model is declared.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using SolbeTec;
using SolbeTec.Core;
using SolbeTec.MVC;
using System.Runtime.Serialization;

namespace SolbeTec.MVCFormat
{
    [DataContract]
    public class GMSpriteBitmap_Model : GMSpriteImage_Model
	{
        bool ignoreChange = false;

        #region Properties

        /// <summary>
        /// New instances get 1.0 from the first two constructors. This replaces the 1.1 that the
        /// GMSpriteImage_Model constructors assign.
        /// </summary>
        internal static new MVCVersion LatestMVCVersion => MVCVersion.Parse("1.0");

        GMSpriteBitmap_Controller m_Controller => m_controller as GMSpriteBitmap_Controller;
		public  new GMSpriteBitmap_Controller controller
		{
			get
			{
				// The first read builds the controller and later reads return the cached one. The
				// value is null if the cached controller is some other type.
				if (m_controller == null) CreateController();
				return m_Controller;
			}
		}

		GMSpriteBitmap_View m_View => m_view as GMSpriteBitmap_View;
		public  new GMSpriteBitmap_View view
		{
			get
			{
				if (m_view == null) CreateView();
				return m_View;
			}
		}

		#region Parent access

		public    System.Type parentType => typeof(GMSpriteImage_Model);
		public    GMSpriteImage_Model         parent => this;

		#endregion

		/// <summary>
		/// Serialised as a field. Its setter does not go through SetConfigProperty or
		/// Throw_OnChange, so writes are neither config-tracked nor announced to listeners.
		/// </summary>
		[DataMember]
		ImageRef  m_ImageRef;
		public    ImageRef ImageRef
		{
			get
			{
				return m_ImageRef;
			}
			set
			{
				// Locked or deleted models silently ignore writes, and assigning an equal value
				// does nothing.
				if (m_locked || m_deleted)                       return;
				if (ComparePropertyValue(value, ImageRef))     return;

					m_ImageRef = value;
			}
		}

		#region type

		eGMSpriteType m_type;
		public override eGMSpriteType type
		{
			get
			{
				// This always reports Bitmap, whatever m_type holds. Assigning Bitmap therefore
				// returns early at the comparison below. Any other value is stored in m_type and
				// raises a change event, yet reading type still gives Bitmap.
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

		/// <summary>
		/// The base default constructor has already set the name "GMSpriteImage", version 1.1 and
		/// the SelfDisposed hook. Here the name and version are replaced with the bitmap values.
		/// </summary>
		public GMSpriteBitmap_Model()
		{
			m_modelName  = "GMSpriteBitmap";
			m_mvcversion = LatestMVCVersion;
		}

		public GMSpriteBitmap_Model(Guid _id, ModelManager _pModelManager)
			: base(_id, _pModelManager)
		{
			m_modelName  = "GMSpriteBitmap";
			m_mvcversion = LatestMVCVersion;
		}

		/// <summary>
		/// The base cloning constructor sets "GMSpriteImage" as the name, so it is overwritten
		/// here. The version is not assigned in this constructor.
		/// </summary>
		public GMSpriteBitmap_Model(Guid _id, ModelManager _pModelManager, GMSpriteBitmap_Model _cloneModel)
			: base(_id, _pModelManager, _cloneModel)
		{
			m_modelName = "GMSpriteBitmap";
		}
		#endregion

		#region Copy

		public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
		{
			base.Copy(_copyModel, _sendEvents);
		}

		internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
		{
			base.OverwriteWithModel(_copyModel, _changeList);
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
			// The cast throws if CreateAccess returns something other than a
			// GMSpriteBitmap_Controller.
			m_controller = (GMSpriteBitmap_Controller)CreateAccess(typeof(GMSpriteBitmap_Controller));
		}

		protected override void CreateView()
		{
			m_view = (GMSpriteBitmap_View)CreateAccess(typeof(GMSpriteBitmap_View));
		}

		#endregion

		#region MVCObject references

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

		/// <summary>
		/// Empty because a bitmap has no child models to invoke the reflected config method on.
		/// </summary>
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
			base.Finalise();
		}

        #endregion

        #region Clone

        public new GMSpriteBitmap_Model Clone()
		{
			return (GMSpriteBitmap_Model)base.Clone();
		}

		#endregion
	}
}
