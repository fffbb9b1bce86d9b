/*
 * Stores the eight analytics options, four flags and four identifier strings, as
 * DataMember-serialized backing fields. Each getter asks GetConfigProperty for a per-name value
 * and falls back to the backing field. Each setter writes through SetConfigProperty and then
 * raises Throw_OnChange with the same name, so the names in both calls must match. The controller
 * and view are built lazily through CreateAccess the first time they are requested. Copy and
 * OverwriteWithModel move backing fields over from another model, reporting each difference either
 * as an event or as a ModelPropertyChange entry. The remaining MVC hooks only delegate to the base
 * class or do nothing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using System.Reflection;

using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
	[DataContract]
	public class GMAnalyticsOptions_Model : GMOptionsBase_Model
	{
		/// <summary>
		/// Parsed from the literal on every access. New instances made by the two non-clone
		/// constructors are stamped with this value.
		/// </summary>
		internal static MVCVersion LatestMVCVersion
		{
			get
			{
				return MVCVersion.Parse("1.0");
			}
		}

		#region Controller / View
		/// <summary>
		/// Lazy creation: the first access calls CreateController to fill m_controller. The 'as'
		/// cast yields null if a different type was created.
		/// </summary>
		public GMAnalyticsOptions_Controller controller
		{
			get
			{
				if(m_controller == null)
				{
					CreateController();
				}
				return m_controller as GMAnalyticsOptions_Controller;
			}
		}

		/// <summary>
		/// Works the same way as controller: the view is built on first access and cached in
		/// m_view.
		/// </summary>
		public GMAnalyticsOptions_View view
		{
			get
			{
				if(m_view == null)
				{
					CreateView();
				}
				return m_view as GMAnalyticsOptions_View;
			}
		}

		/// <summary>
		/// Reports the base model class as the parent type.
		/// </summary>
		public Type parentType
		{
			get
			{
				return typeof(GMOptionsBase_Model);
			}
		}

		/// <summary>
		/// The parent is this instance itself, typed as the base model.
		/// </summary>
		public GMOptionsBase_Model parent
		{
			get
			{
				return this;
			}
		}

		#endregion

		#region Properties

		/// <summary>
		/// Backing field used both as the getter's fallback and as SetConfigProperty's ref target.
		/// Copy and OverwriteWithModel read and write it directly.
		/// </summary>
		private bool m_option_android_google_analytics_enable = false;
		[DataMember]
		public bool option_android_google_analytics_enable
		{
			// The value may come from the current config instead of the field. Whatever object
			// GetConfigProperty returns is unboxed to bool.
			get{ return (bool)GetConfigProperty("option_android_google_analytics_enable", m_option_android_google_analytics_enable); }
			set
			{
				// The write is skipped when the model is locked or deleted, or when the value
				// equals the current getter result. Setting true on an option already reading true
				// therefore raises no change event.
				if( !m_locked && !m_deleted && !ComparePropertyValue(value, option_android_google_analytics_enable))
				{
					// Passes the field by ref so that SetConfigProperty decides whether the value
					// lands in the field or in a config entry.
					SetConfigProperty<bool>("option_android_google_analytics_enable", value, ref m_option_android_google_analytics_enable);
					// Raised only after the store, so listeners that read the property see the new
					// value.
					Throw_OnChange("option_android_google_analytics_enable");
				}
			}
		}

		private bool m_option_ios_google_analytics_enable = false;
		[DataMember]
		public bool option_ios_google_analytics_enable
		{
			get{ return (bool)GetConfigProperty("option_ios_google_analytics_enable", m_option_ios_google_analytics_enable); }
			set
			{
				if( !m_locked && !m_deleted && !ComparePropertyValue(value, option_ios_google_analytics_enable))
				{
					SetConfigProperty<bool>("option_ios_google_analytics_enable", value, ref m_option_ios_google_analytics_enable);
					Throw_OnChange("option_ios_google_analytics_enable");
				}
			}
		}

		private bool m_option_html5_google_analytics_enable = false;
		[DataMember]
		public bool option_html5_google_analytics_enable
		{
			get{ return (bool)GetConfigProperty("option_html5_google_analytics_enable", m_option_html5_google_analytics_enable); }
			set
			{
				if( !m_locked && !m_deleted && !ComparePropertyValue(value, option_html5_google_analytics_enable))
				{
					SetConfigProperty<bool>("option_html5_google_analytics_enable", value, ref m_option_html5_google_analytics_enable);
					Throw_OnChange("option_html5_google_analytics_enable");
				}
			}
		}

		private bool m_option_html5_flurry_enable = false;
		[DataMember]
		public bool option_html5_flurry_enable
		{
			get{ return (bool)GetConfigProperty("option_html5_flurry_enable", m_option_html5_flurry_enable); }
			set
			{
				if( !m_locked && !m_deleted && !ComparePropertyValue(value, option_html5_flurry_enable))
				{
					SetConfigProperty<bool>("option_html5_flurry_enable", value, ref m_option_html5_flurry_enable);
					Throw_OnChange("option_html5_flurry_enable");
				}
			}
		}

		/// <summary>
		/// Starts as an empty string rather than null, so the getter's fallback yields a string
		/// until something else is assigned.
		/// </summary>
		private string m_option_html5_flurry_id = "";
		[DataMember]
		public string option_html5_flurry_id
		{
			get{ return (string)GetConfigProperty("option_html5_flurry_id", m_option_html5_flurry_id); }
			set
			{
				// The comparison uses the getter's value, which includes any config override, and
				// not the raw backing field.
				if( !m_locked && !m_deleted && !ComparePropertyValue(value, option_html5_flurry_id))
				{
					SetConfigProperty<string>("option_html5_flurry_id", value, ref m_option_html5_flurry_id);
					Throw_OnChange("option_html5_flurry_id");
				}
			}
		}

		private string m_option_android_google_tracking_id = "";
		[DataMember]
		public string option_android_google_tracking_id
		{
			get{ return (string)GetConfigProperty("option_android_google_tracking_id", m_option_android_google_tracking_id); }
			set
			{
				if( !m_locked && !m_deleted && !ComparePropertyValue(value, option_android_google_tracking_id))
				{
					SetConfigProperty<string>("option_android_google_tracking_id", value, ref m_option_android_google_tracking_id);
					Throw_OnChange("option_android_google_tracking_id");
				}
			}
		}

		private string m_option_ios_google_tracking_id = "";
		[DataMember]
		public string option_ios_google_tracking_id
		{
			get{ return (string)GetConfigProperty("option_ios_google_tracking_id", m_option_ios_google_tracking_id); }
			set
			{
				if( !m_locked && !m_deleted && !ComparePropertyValue(value, option_ios_google_tracking_id))
				{
					SetConfigProperty<string>("option_ios_google_tracking_id", value, ref m_option_ios_google_tracking_id);
					Throw_OnChange("option_ios_google_tracking_id");
				}
			}
		}

		private string m_option_html5_google_tracking_id = "";
		[DataMember]
		public string option_html5_google_tracking_id
		{
			get{ return (string)GetConfigProperty("option_html5_google_tracking_id", m_option_html5_google_tracking_id); }
			set
			{
				if( !m_locked && !m_deleted && !ComparePropertyValue(value, option_html5_google_tracking_id))
				{
					SetConfigProperty<string>("option_html5_google_tracking_id", value, ref m_option_html5_google_tracking_id);
					Throw_OnChange("option_html5_google_tracking_id");
				}
			}
		}

		#endregion

		/// <summary>
		/// Used for a fresh model: it sets the model name and stamps the latest MVC version.
		/// </summary>
		public GMAnalyticsOptions_Model() : base()
		{
			m_modelName = "GMAnalyticsOptions";
			m_mvcversion = LatestMVCVersion;
		}

		/// <summary>
		/// Does the same setup as the parameterless constructor, for a model created with an id and
		/// owned by a ModelManager.
		/// </summary>
		public GMAnalyticsOptions_Model(Guid _id, ModelManager _pModelManager) :
			base(_id, _pModelManager)
		{
			m_modelName = "GMAnalyticsOptions";
			m_mvcversion = LatestMVCVersion;
		}

		/// <summary>
		/// The clone constructor sets only the name. m_mvcversion is left to whatever the base
		/// constructor takes from _cloneModel.
		/// </summary>
		public GMAnalyticsOptions_Model(Guid _id, ModelManager _pModelManager, GMAnalyticsOptions_Model _cloneModel) :
			base(_id, _pModelManager, _cloneModel)
		{
			m_modelName = "GMAnalyticsOptions";
		}

		/// <summary>
		/// Runs the base copy first, then compares each backing field with the source's field. The
		/// setter's lock, deleted and config checks are bypassed entirely. If _copyModel is not
		/// this type, only the base part is copied.
		/// </summary>
		public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
		{
			base.Copy(_copyModel, _sendEvents);
			GMAnalyticsOptions_Model copyModel = _copyModel as GMAnalyticsOptions_Model;
			if(copyModel != null)
			{
				// Each field is assigned and reported only when it differs. With _sendEvents false
				// the values change silently.
				if(m_option_android_google_analytics_enable != copyModel.m_option_android_google_analytics_enable)
				{
					m_option_android_google_analytics_enable = copyModel.m_option_android_google_analytics_enable;
					if( _sendEvents)
					{
						Throw_OnChange("option_android_google_analytics_enable");
					}
				}
				if(m_option_ios_google_analytics_enable != copyModel.m_option_ios_google_analytics_enable)
				{
					m_option_ios_google_analytics_enable = copyModel.m_option_ios_google_analytics_enable;
					if( _sendEvents)
					{
						Throw_OnChange("option_ios_google_analytics_enable");
					}
				}
				if(m_option_html5_google_analytics_enable != copyModel.m_option_html5_google_analytics_enable)
				{
					m_option_html5_google_analytics_enable = copyModel.m_option_html5_google_analytics_enable;
					if( _sendEvents)
					{
						Throw_OnChange("option_html5_google_analytics_enable");
					}
				}
				if(m_option_html5_flurry_enable != copyModel.m_option_html5_flurry_enable)
				{
					m_option_html5_flurry_enable = copyModel.m_option_html5_flurry_enable;
					if( _sendEvents)
					{
						Throw_OnChange("option_html5_flurry_enable");
					}
				}
				// String fields are compared with the string != operator, which compares contents
				// and accepts null on either side.
				if(m_option_html5_flurry_id != copyModel.m_option_html5_flurry_id)
				{
					m_option_html5_flurry_id = copyModel.m_option_html5_flurry_id;
					if( _sendEvents)
					{
						Throw_OnChange("option_html5_flurry_id");
					}
				}
				if(m_option_android_google_tracking_id != copyModel.m_option_android_google_tracking_id)
				{
					m_option_android_google_tracking_id = copyModel.m_option_android_google_tracking_id;
					if( _sendEvents)
					{
						Throw_OnChange("option_android_google_tracking_id");
					}
				}
				if(m_option_ios_google_tracking_id != copyModel.m_option_ios_google_tracking_id)
				{
					m_option_ios_google_tracking_id = copyModel.m_option_ios_google_tracking_id;
					if( _sendEvents)
					{
						Throw_OnChange("option_ios_google_tracking_id");
					}
				}
				if(m_option_html5_google_tracking_id != copyModel.m_option_html5_google_tracking_id)
				{
					m_option_html5_google_tracking_id = copyModel.m_option_html5_google_tracking_id;
					if( _sendEvents)
					{
						Throw_OnChange("option_html5_google_tracking_id");
					}
				}
			}
		}

		/// <summary>
		/// Mirrors Copy without raising events. Each differing field is overwritten and recorded in
		/// _changeList, so the caller can act on the changes afterwards.
		/// </summary>
		internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
		{
			base.OverwriteWithModel(_copyModel, _changeList);
			GMAnalyticsOptions_Model copyModel = _copyModel as GMAnalyticsOptions_Model;
			if(copyModel != null)
			{
				// _changeList is only touched when a field differs, so a null list fails only if
				// at least one value changes.
				if(m_option_android_google_analytics_enable != copyModel.m_option_android_google_analytics_enable)
				{
					m_option_android_google_analytics_enable = copyModel.m_option_android_google_analytics_enable;
					_changeList.Add(new ModelPropertyChange(this, "option_android_google_analytics_enable"));
				}
				if(m_option_ios_google_analytics_enable != copyModel.m_option_ios_google_analytics_enable)
				{
					m_option_ios_google_analytics_enable = copyModel.m_option_ios_google_analytics_enable;
					_changeList.Add(new ModelPropertyChange(this, "option_ios_google_analytics_enable"));
				}
				if(m_option_html5_google_analytics_enable != copyModel.m_option_html5_google_analytics_enable)
				{
					m_option_html5_google_analytics_enable = copyModel.m_option_html5_google_analytics_enable;
					_changeList.Add(new ModelPropertyChange(this, "option_html5_google_analytics_enable"));
				}
				if(m_option_html5_flurry_enable != copyModel.m_option_html5_flurry_enable)
				{
					m_option_html5_flurry_enable = copyModel.m_option_html5_flurry_enable;
					_changeList.Add(new ModelPropertyChange(this, "option_html5_flurry_enable"));
				}
				if(m_option_html5_flurry_id != copyModel.m_option_html5_flurry_id)
				{
					m_option_html5_flurry_id = copyModel.m_option_html5_flurry_id;
					_changeList.Add(new ModelPropertyChange(this, "option_html5_flurry_id"));
				}
				if(m_option_android_google_tracking_id != copyModel.m_option_android_google_tracking_id)
				{
					m_option_android_google_tracking_id = copyModel.m_option_android_google_tracking_id;
					_changeList.Add(new ModelPropertyChange(this, "option_android_google_tracking_id"));
				}
				if(m_option_ios_google_tracking_id != copyModel.m_option_ios_google_tracking_id)
				{
					m_option_ios_google_tracking_id = copyModel.m_option_ios_google_tracking_id;
					_changeList.Add(new ModelPropertyChange(this, "option_ios_google_tracking_id"));
				}
				if(m_option_html5_google_tracking_id != copyModel.m_option_html5_google_tracking_id)
				{
					m_option_html5_google_tracking_id = copyModel.m_option_html5_google_tracking_id;
					_changeList.Add(new ModelPropertyChange(this, "option_html5_google_tracking_id"));
				}
			}
		}

		/// <summary>
		/// This model owns no sub-models, so the base list is returned unchanged.
		/// </summary>
		public override List<ModelBase> AllSubMVCModels()
		{
			List<ModelBase> subModels = base.AllSubMVCModels();
			return subModels;
		}

		#region MVC framework functions
		/// <summary>
		/// Called by the lazy controller getter. The type passed here must match the cast in that
		/// getter.
		/// </summary>
		protected override void CreateController()
		{
			m_controller = CreateAccess(typeof(GMAnalyticsOptions_Controller));
		}

		/// <summary>
		/// Called by the lazy view getter. The type passed here must match GMAnalyticsOptions_View
		/// so the cast there succeeds.
		/// </summary>
		protected override void CreateView()
		{
			m_view = CreateAccess(typeof(GMAnalyticsOptions_View));
		}

		/// <summary>
		/// This model holds no MVC references of its own, so deleting, destroying and disposing all
		/// defer to the base class.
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

		/// <summary>
		/// There are no collection properties, so config push and pop only run the base behaviour.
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
		/// The config hook and the delta hook are left empty because this model adds no sub-models
		/// or collections to them.
		/// </summary>
		protected override void MVCConfigsFunction(MethodBase _method, object[] _params)
		{
		}

		protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
		{
		}

		#endregion
		#region Clone function
		/// <summary>
		/// Narrows the base clone result to this model type.
		/// </summary>
		public GMAnalyticsOptions_Model Clone()
		{
			return (GMAnalyticsOptions_Model)base.Clone();
		}

		#endregion
	}
}
