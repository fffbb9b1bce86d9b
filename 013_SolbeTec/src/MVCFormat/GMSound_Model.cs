/*
 * Stores a sound resource's settings for serialization and for the controller and view built over
 * it. Each of the eight properties reads through GetConfigProperty with its backing field, and
 * writes through SetConfigProperty followed by a change event, guarded by the lock, deleted and
 * equality checks. Copy and OverwriteWithModel walk the same eight fields against another sound
 * model and write them directly, reporting each changed field as an event or as a list entry.
 * FixDeprecatedValues turns a stored audio group index from extension data into that group's id
 * before the base fix-up runs.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using SolbeTec.MVC;
using SolbeTec.Resources;

namespace SolbeTec.MVCFormat
{
	[DataContract]
	public class GMSound_Model : GMResource_Model
	{
		#region Constructors

		internal static MVCVersion LatestMVCVersion
		{
			get
			{
				return MVCVersion.Parse("1.0");
			}
		}

		public GMSound_Model() :
			base()
		{
			m_modelName = "GMSound";
			m_mvcversion = LatestMVCVersion;
		}

		public GMSound_Model(Guid _id, ModelManager _pModelManager) :
			base(_id, _pModelManager)
		{
			m_modelName = "GMSound";
			m_mvcversion = LatestMVCVersion;
		}

		/// <summary>
		/// Unlike the other two constructors this one does not set m_mvcversion, leaving whatever
		/// the base constructor sets.
		/// </summary>
		public GMSound_Model(Guid _id, ModelManager _pModelManager, GMSound_Model _cloneModel) :
			base(_id, _pModelManager, _cloneModel)
		{
			m_modelName = "GMSound";
		}

		#endregion

		#region MVC methods

		new public GMSound_Model Clone()
		{
			return (GMSound_Model)base.Clone();
		}

		/// <summary>
		/// Base fields are copied first; the eight fields are then compared one by one and written
		/// directly, bypassing the property setters' checks. Events follow the field order and name
		/// only fields that differed: if only volume and bitRate differ, "volume" is raised and
		/// then "bitRate". Nothing beyond the base copy happens when _copyModel is not a sound
		/// model.
		/// </summary>
		public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
		{
			base.Copy(_copyModel, _sendEvents);

			GMSound_Model modelToCopy = _copyModel as GMSound_Model;
			if (modelToCopy != null)
			{
				if (m_kind != modelToCopy.m_kind)
				{
					m_kind = modelToCopy.m_kind;

					if (_sendEvents)
						Throw_OnChange("kind");
				}
				if (m_volume != modelToCopy.m_volume)
				{
					m_volume = modelToCopy.m_volume;

					if (_sendEvents)
						Throw_OnChange("volume");
				}
				if (m_preload != modelToCopy.m_preload)
				{
					m_preload = modelToCopy.m_preload;

					if (_sendEvents)
						Throw_OnChange("preload");
				}
				if (m_bitRate != modelToCopy.m_bitRate)
				{
					m_bitRate = modelToCopy.m_bitRate;

					if (_sendEvents)
						Throw_OnChange("bitRate");
				}
				if (m_sampleRate != modelToCopy.m_sampleRate)
				{
					m_sampleRate = modelToCopy.m_sampleRate;

					if (_sendEvents)
						Throw_OnChange("sampleRate");
				}
				if (m_type != modelToCopy.m_type)
				{
					m_type = modelToCopy.m_type;

					if (_sendEvents)
						Throw_OnChange("type");
				}
				if (m_bitDepth != modelToCopy.m_bitDepth)
				{
					m_bitDepth = modelToCopy.m_bitDepth;

					if (_sendEvents)
						Throw_OnChange("bitDepth");
				}
				if (m_audioGroupGuid != modelToCopy.m_audioGroupGuid)
				{
					m_audioGroupGuid = modelToCopy.m_audioGroupGuid;

					if (_sendEvents)
						Throw_OnChange("audioGroupGuid");
				}
			}
		}

		/// <summary>
		/// Same walk as Copy, but each changed field adds a ModelPropertyChange to _changeList in
		/// the same order instead of raising an event, so the list must be non-null whenever a
		/// field differs.
		/// </summary>
		internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
		{
			base.OverwriteWithModel(_copyModel, _changeList);

			GMSound_Model modelToCopy = _copyModel as GMSound_Model;
			if (modelToCopy != null)
			{
				if (m_kind != modelToCopy.m_kind)
				{
					m_kind = modelToCopy.m_kind;

					_changeList.Add(new ModelPropertyChange(this, "kind"));
				}
				if (m_volume != modelToCopy.m_volume)
				{
					m_volume = modelToCopy.m_volume;

					_changeList.Add(new ModelPropertyChange(this, "volume"));
				}
				if (m_preload != modelToCopy.m_preload)
				{
					m_preload = modelToCopy.m_preload;

					_changeList.Add(new ModelPropertyChange(this, "preload"));
				}
				if (m_bitRate != modelToCopy.m_bitRate)
				{
					m_bitRate = modelToCopy.m_bitRate;

					_changeList.Add(new ModelPropertyChange(this, "bitRate"));
				}
				if (m_sampleRate != modelToCopy.m_sampleRate)
				{
					m_sampleRate = modelToCopy.m_sampleRate;

					_changeList.Add(new ModelPropertyChange(this, "sampleRate"));
				}
				if (m_type != modelToCopy.m_type)
				{
					m_type = modelToCopy.m_type;

					_changeList.Add(new ModelPropertyChange(this, "type"));
				}
				if (m_bitDepth != modelToCopy.m_bitDepth)
				{
					m_bitDepth = modelToCopy.m_bitDepth;

					_changeList.Add(new ModelPropertyChange(this, "bitDepth"));
				}
				if (m_audioGroupGuid != modelToCopy.m_audioGroupGuid)
				{
					m_audioGroupGuid = modelToCopy.m_audioGroupGuid;

					_changeList.Add(new ModelPropertyChange(this, "audioGroupGuid"));
				}
			}
		}

		public override List<ModelBase> AllSubMVCModels()
		{
			return base.AllSubMVCModels();
		}

		protected override void CreateController()
		{
			m_controller = CreateAccess(typeof(GMSound_Controller));
		}

		protected override void CreateView()
		{
			m_view = CreateAccess(typeof(GMSound_View));
		}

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

		internal override void PushConfig_Collections(string _configName)
		{
			base.PushConfig_Collections(_configName);
		}

		internal override void PopConfig_Collections()
		{
			base.PopConfig_Collections();
		}

		#endregion

		#region Config

		protected override void MVCConfigsFunction(System.Reflection.MethodBase _method, object[] _params)
		{
		}

		protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
		{
		}
		#endregion

		#region Deprecated

		public override void FixDeprecatedValues()
		{
			GMAudioGroup_View audioGroup;

			// try to retrieve the audiogroup via deleted extension data
			if (HasExtensionData("audioGroup"))
			{
				// Reaches the audio options by taking the first GMMainOptions_Controller in the
				// resource list, fetching its resource as a main options model and reading its
				// audio options controller; at least one main options resource must exist.
				GMAudioOptions_Controller audioOptions = (ResourceManager.RetrieveResource(ResourceManager.RetrieveResourceListByType<GMMainOptions_Controller>()[0].id) as GMMainOptions_Model).audio_options.controller;
				// Reads the extension data as an OriginalFormat, whose only member is the integer
				// audioGroup index.
				OriginalFormat thisSound = ParseExtensionData(typeof(OriginalFormat), GetType()) as OriginalFormat;
				// if it doesn't exist, default back to id 0
				if (audioOptions.audioGroups.Count <= thisSound.audioGroup)
				{
					// An index at or past the end falls back to the first group: with three
					// groups, index 5 becomes 0.
					thisSound.audioGroup = 0;
				}

				// The chosen group's view supplies the id; a null view leaves m_audioGroupGuid
				// unchanged.
				audioGroup = audioOptions.audioGroups[thisSound.audioGroup].view;

				if (audioGroup != null)
				{
					// Written to the field directly, so this skips the lock and deleted checks and
					// raises no change event.
					m_audioGroupGuid = audioGroup.id;
				}
			}

			// The base fix-up runs after the audio group id is resolved, and also when no
			// audioGroup extension data exists.
			base.FixDeprecatedValues();
		}

		/// <summary>
		/// Shape used only to parse the extension data above; its single member is the audio group
		/// index.
		/// </summary>
		[DataContract]
		internal class OriginalFormat
		{
			[DataMember]
			internal int audioGroup { get; set; }
		}
		#endregion

		#region Controller & View

		public GMSound_Controller controller
		{
			get
			{
				// Lazily created on first read; the as cast returns null if CreateController
				// stored a different type.
				if (m_controller == null) CreateController();

				return m_controller as GMSound_Controller;
			}
		}

		public GMSound_View view
		{
			get
			{
				if (m_view == null) CreateView();
				return m_view as GMSound_View;
			}
		}

		#endregion

		#region Inheritance

		public System.Type parentType { get { return typeof(GMResource_Model); } }

		public GMResource_Model parent { get { return this; } }

		#endregion

		#region Variables

		/// <summary>
		/// Field defaults for new models: kind, type and preload take their zero values, volume is
		/// 1, bitRate 128, sampleRate 44100 and bitDepth _16bit.
		/// </summary>
		[DataMember]
		public eGMSoundCompression kind
		{
			get
			{
				return (eGMSoundCompression)GetConfigProperty("kind", m_kind);
			}
			set
			{
				// Compares with the getter's value, not the raw field, so assigning the current
				// value is a no-op with no event; every setter in this region uses the same guard.
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, kind))
				{
					SetConfigProperty("kind", value, ref m_kind);
					Throw_OnChange("kind");
				}
			}
		}eGMSoundCompression m_kind;

		[DataMember]
		public float volume
		{
			get
			{
				return (float)GetConfigProperty("volume", m_volume);
			}
			set
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, volume))
				{
					SetConfigProperty("volume", value, ref m_volume);
					Throw_OnChange("volume");
				}

			}
		}float m_volume = 1f;

		[DataMember]
		public bool preload
		{
			get
			{
				return (bool)GetConfigProperty("preload", m_preload);
			}
			set
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, preload))
				{
					SetConfigProperty("preload", value, ref m_preload);
					Throw_OnChange("preload");
				}
			}
		}bool m_preload;

		[DataMember]
		public int bitRate
		{
			get
			{
				return (int)GetConfigProperty("bitRate", m_bitRate);
			}
			set
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, bitRate))
				{
					SetConfigProperty("bitRate", value, ref m_bitRate);
					Throw_OnChange("bitRate");
				}
			}
		}int m_bitRate = 128;

		[DataMember]
		public int sampleRate
		{
			get
			{
				return (int)GetConfigProperty("sampleRate", m_sampleRate);
			}
			set
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, sampleRate))
				{
					SetConfigProperty("sampleRate", value, ref m_sampleRate);
					Throw_OnChange("sampleRate");
				}
			}
		}int m_sampleRate = 44100;

		[DataMember]
		public eGMSoundType type
		{
			get
			{
				return (eGMSoundType)GetConfigProperty("type", m_type);
			}
			set
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, type))
				{
					SetConfigProperty("type", value, ref m_type);
					Throw_OnChange("type");
				}
			}
		}eGMSoundType m_type = new eGMSoundType();

		[DataMember]
		public eGMSoundBitDepth bitDepth
		{
			get
			{
				return (eGMSoundBitDepth)GetConfigProperty("bitDepth", m_bitDepth);
			}
			set
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, bitDepth))
				{
					SetConfigProperty("bitDepth", value, ref m_bitDepth);
					Throw_OnChange("bitDepth");
				}
			}
		}eGMSoundBitDepth m_bitDepth = eGMSoundBitDepth._16bit;

		/// <summary>
		/// The only property in this model marked Configurable, and the field that
		/// FixDeprecatedValues fills in.
		/// </summary>
		[DataMember]
		[Configurable("audioGroupGuid")]
		public Guid audioGroupGuid
		{
			get
			{
				return (Guid)GetConfigProperty("audioGroupGuid", m_audioGroupGuid);
			}
			set
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, audioGroupGuid))
				{
					SetConfigProperty("audioGroupGuid", value, ref m_audioGroupGuid);
					Throw_OnChange("audioGroupGuid");
				}
			}
		}Guid m_audioGroupGuid = Guid.Empty;

		#endregion
	}
}
