/*
 * Defines two model/controller/view triples, one for an extension constant (name, value, hidden
 * flag) and one for an extension option (identity, labels, type, default, parameter list, output
 * directory, copyToTargets and current value). Each model keeps private backing fields and exposes
 * them as DataMember properties. Reads go through GetConfigProperty. Writes are ignored while the
 * model is locked or deleted; otherwise they are stored with SetConfigProperty and announced with
 * Throw_OnChange. Controllers wrap those properties for the inspector and add their own lock
 * check. Views expose read-only getters. A model creates its controller and view the first time
 * its controller or view property is read.
 */
using SolbeTec.MVCFormat;
using SolbeTec.MVC;
using System;
using System.Collections.Generic;
using SolbeTec.Inspector;
using System.Runtime.Serialization;

namespace SolbeTec.MVCFormat
{
	/// <summary>
	/// Holds the data for one extension constant; every property read and write goes through the
	/// ModelBase config helpers, so these fields are the model's own values.
	/// </summary>
	[DataContract]
	public class GMExtensionConstant_Model : ModelBase
	{
		#region Constant fields
		/// <summary>
		/// Backing fields start as an empty name, an empty value and not hidden; Copy and
		/// OverwriteWithModel read and write them directly.
		/// </summary>
		private bool m_hidden = false;
		private string m_constantName = "";
		private string m_value = "";

		#endregion

		/// <summary>
		/// Parses "1.0" on every access; the parameterless and id/manager constructors stamp this
		/// into m_mvcversion.
		/// </summary>
		internal static MVCVersion LatestMVCVersion { get { return MVCVersion.Parse("1.0"); } }

		/// <summary>
		/// Lazily builds the controller through CreateController on first read and caches it in
		/// m_controller; the as-cast yields null if a different type was stored there.
		/// </summary>
		public GMExtensionConstant_Controller controller { get { if (m_controller == null) { CreateController(); } return m_controller as GMExtensionConstant_Controller; } }
		public GMExtensionConstant_View view { get { if (m_view == null) { CreateView(); } return m_view as GMExtensionConstant_View; } }
		/// <summary>
		/// parentType reports the base class type while parent returns this same instance.
		/// </summary>
		public Type parentType { get { return typeof(ModelBase); } }
		public ModelBase parent { get { return this; } }

		#region Properties
		/// <summary>
		/// Each property follows one pattern: the getter passes its key and backing field to
		/// GetConfigProperty and casts the result. The setter returns early when the model is
		/// locked or deleted, or when ComparePropertyValue reports the new value matches the
		/// current one, so no duplicate change event is raised. Otherwise it stores through
		/// SetConfigProperty and then fires Throw_OnChange with the same key.
		/// </summary>
		[DataMember]
		public string constantName { get { return (string)GetConfigProperty("constantName", m_constantName); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, constantName)) { SetConfigProperty<string>("constantName", value, ref m_constantName); Throw_OnChange("constantName"); } } }
		[DataMember]
		public string value { get { return (string)GetConfigProperty("value", m_value); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.value)) { SetConfigProperty<string>("value", value, ref m_value); Throw_OnChange("value"); } } }
		[DataMember]
		public bool hidden { get { return (bool)GetConfigProperty("hidden", m_hidden); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, hidden)) { SetConfigProperty<bool>("hidden", value, ref m_hidden); Throw_OnChange("hidden"); } } }

		#endregion

		/// <summary>
		/// Sets the model name used by the MVC layer and stamps the current MVC version.
		/// </summary>
		public GMExtensionConstant_Model()
		{
			m_modelName = "GMExtensionConstant";
			m_mvcversion = LatestMVCVersion;
		}

		public GMExtensionConstant_Model(Guid _id, ModelManager _pModelManager)
			: base(_id, _pModelManager)
		{
			m_modelName = "GMExtensionConstant";
			m_mvcversion = LatestMVCVersion;
		}

		/// <summary>
		/// Clone constructor: the base copies from _cloneModel, and only the model name is assigned
		/// here.
		/// </summary>
		public GMExtensionConstant_Model(Guid _id, ModelManager _pModelManager, GMExtensionConstant_Model _cloneModel)
			: base(_id, _pModelManager, _cloneModel)
		{
			m_modelName = "GMExtensionConstant";
		}

		/// <summary>
		/// Runs the base copy first, then copies this type's raw backing fields from _copyModel if
		/// it is the same model type; any other type leaves these fields untouched. Each field is
		/// written and, when _sendEvents is true, announced only if it differed. For example,
		/// copying a model whose name differs but whose value and hidden flag match raises just the
		/// "constantName" change.
		/// </summary>
		public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
		{
			base.Copy(_copyModel, _sendEvents);
			GMExtensionConstant_Model pMover = _copyModel as GMExtensionConstant_Model;
			if (pMover != null)
			{
				// Compares and assigns the backing fields rather than the properties, so the
				// lock/deleted checks and SetConfigProperty are bypassed.
				if (this.m_constantName != pMover.m_constantName)
				{
					this.m_constantName = pMover.m_constantName;
					if (_sendEvents)
					{
						Throw_OnChange("constantName");
					}
				}
				if (this.m_value != pMover.m_value)
				{
					this.m_value = pMover.m_value;
					if (_sendEvents)
					{
						Throw_OnChange("value");
					}
				}
				if (this.m_hidden != pMover.m_hidden)
				{
					this.m_hidden = pMover.m_hidden;
					if (_sendEvents)
					{
						Throw_OnChange("hidden");
					}
				}
			}
		}

		/// <summary>
		/// Same field-by-field merge as Copy, but instead of firing events it appends one
		/// ModelPropertyChange per field that actually changed, so the caller decides when to
		/// dispatch them.
		/// </summary>
		internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
		{
			base.OverwriteWithModel(_copyModel, _changeList);
			GMExtensionConstant_Model pMover = _copyModel as GMExtensionConstant_Model;
			if (pMover != null)
			{
				if (this.m_constantName != pMover.m_constantName)
				{
					this.m_constantName = pMover.m_constantName;
					_changeList.Add(new ModelPropertyChange(this, "constantName"));
				}
				if (this.m_value != pMover.m_value)
				{
					this.m_value = pMover.m_value;
					_changeList.Add(new ModelPropertyChange(this, "value"));
				}
				if (this.m_hidden != pMover.m_hidden)
				{
					this.m_hidden = pMover.m_hidden;
					_changeList.Add(new ModelPropertyChange(this, "hidden"));
				}
			}
		}

		/// <summary>
		/// This model owns no child models, so the base list is returned unchanged.
		/// </summary>
		public override List<ModelBase>	AllSubMVCModels()
		{
			List<ModelBase> list = base.AllSubMVCModels();

			return list;
		}



		/// <summary>
		/// CreateAccess builds the controller for this model; the controller property caches the
		/// result in m_controller.
		/// </summary>
		protected override void CreateController()
		{

			m_controller = CreateAccess(typeof(GMExtensionConstant_Controller));
		}

		protected override void CreateView()
		{

			m_view = CreateAccess(typeof(GMExtensionConstant_View));
		}

		/// <summary>
		/// These three overrides are empty because the model holds only scalar fields and owns no
		/// child MVC objects to unlink.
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

		/// <summary>
		/// No collection properties here, so pushing and popping configurations is left entirely to
		/// the base class.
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
		/// Intentionally no per-type work for configuration functions or sub-model deltas on this
		/// model.
		/// </summary>
		protected override void MVCConfigsFunction(System.Reflection.MethodBase _method, object[] _params)
		{
		}

		protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
		{

		}

		/// <summary>
		/// Hides the base Clone with a typed version; the direct cast throws InvalidCastException
		/// if the base returns another type.
		/// </summary>
		public new GMExtensionConstant_Model Clone()
		{
			return (GMExtensionConstant_Model)base.Clone();
		}
	}

	/// <summary>
	/// Inspector-facing wrapper around GMExtensionConstant_Model; every property reads and writes
	/// through objectModel.
	/// </summary>
	[InspectableAttribute("GMExtensionConstant", null, (int)LibMessageID.Inspector_TitlePath_Objects_GMExtensionConstant, IsLocalised = false)]
	public class GMExtensionConstant_Controller : ControllerBase
	{

		/// <summary>
		/// objectModel is null when m_pObject is not a GMExtensionConstant_Model, and every
		/// property below would then throw a NullReferenceException.
		/// </summary>
		private GMExtensionConstant_Model objectModel { get { return m_pObject as GMExtensionConstant_Model; } }

		internal override Type ModelType { get { return typeof(GMExtensionConstant_Model); } }
		public GMExtensionConstant_View view { get { return m_pObject.view as GMExtensionConstant_View; } }
		public Type parentType { get { return typeof(ControllerBase); } }
		public ControllerBase parent { get { return this; } }

		#region Properties
		/// <summary>
		/// The new name is passed to Validation.Validate together with this property's PropertyInfo
		/// and the model. The model is only updated when Validate returns true; otherwise the
		/// assignment is dropped without an error.
		/// </summary>
		[LocalisedUniqueExtensionConstant(LocaliseErrorMessage = "Validate_UniqueExtensionConstantName")]
		[Inspectable("constantName", "Inspector_Tooltip_constantName", (int)LibMessageID.Inspector_TitlePath_Objects_GMExtensionConstant_Properties_constantName, IsLocalised = false)]
		public string constantName { get { return objectModel.constantName; } set { if (!objectModel.locked && Validation.Validate<string>(value, GetType().GetProperty("constantName"), m_pObject, true)) { objectModel.constantName = value; } } }
		/// <summary>
		/// These setters skip validation and only check the lock; the model setter still applies
		/// its own locked/deleted and equality checks.
		/// </summary>
		[Inspectable("value", "Inspector_Tooltip_value", (int)LibMessageID.Inspector_TitlePath_Objects_GMExtensionConstant_Properties_value, IsLocalised = false)]
		public string value { get { return objectModel.value; } set { if (!objectModel.locked) { objectModel.value = value; } } }
		[Inspectable("hidden", "Inspector_Tooltip_hidden", (int)LibMessageID.Inspector_TitlePath_Objects_GMExtensionConstant_Properties_hidden, IsLocalised = false)]
		public bool hidden { get { return objectModel.hidden; } set { if (!objectModel.locked) { objectModel.hidden = value; } } }

		#endregion

		public GMExtensionConstant_Controller(GMExtensionConstant_Model _model)
			: base(_model)
		{
		}

		public new GMExtensionConstant_Controller Clone()
		{
			return (GMExtensionConstant_Controller)base.Clone();
		}
	}

	/// <summary>
	/// Read-only access to a constant model; it has no setters, so changes must go through the
	/// controller or the model.
	/// </summary>
	public class GMExtensionConstant_View : ViewBase
	{

		private GMExtensionConstant_Model objectModel { get { return m_pObject as GMExtensionConstant_Model; } }

		internal override Type ModelType { get { return typeof(GMExtensionConstant_Model); } }
		public Type parentType { get { return typeof(ViewBase); } }
		public ViewBase parent { get { return this; } }

		#region Properties
		/// <summary>
		/// Each getter forwards to the model property, so it sees the same config-resolved value
		/// the model returns.
		/// </summary>
		public string constantName { get { return objectModel.constantName; } }
		public string value { get { return objectModel.value; } }
		public bool hidden { get { return objectModel.hidden; } }
		#endregion

		public GMExtensionConstant_View(GMExtensionConstant_Model _model)
			: base(_model)
		{
		}

		public new GMExtensionConstant_View Clone()
		{
			return (GMExtensionConstant_View)base.Clone();
		}
	}

	/// <summary>
	/// Holds the data for one extension option; same property pattern as the constant model, plus a
	/// list-valued parameters property and a value that falls back to default_value.
	/// </summary>
	[DataContract]
	public class GMExtensionOption_Model : ModelBase
	{
		#region Constant fields
		/// <summary>
		/// A null m_value means the option has no value of its own; the value getter then returns
		/// default_value.
		/// </summary>
		private string m_value = null;
		private Guid m_extensionId = Guid.Empty;
		private string m_name = "option_name";
		private string m_displayName = "option display name";
		private string m_description = "option description";
		private string m_type = "option type";
		private string m_default_value = "default";
		/// <summary>
		/// Starts as an empty list; the controller and view hand out copies of it, never this
		/// instance.
		/// </summary>
		private List<string> m_parameters = new List<string>();
		private string m_output_dir = "default";
		/// <summary>
		/// Starting value of -1 for copyToTargets, which is also marked Configurable.
		/// </summary>
		private long m_copyToTargets = -1L;

		#endregion

		internal static MVCVersion LatestMVCVersion { get { return MVCVersion.Parse("1.0"); } }

		public GMExtensionOption_Controller controller { get { if (m_controller == null) { CreateController(); } return m_controller as GMExtensionOption_Controller; } }
		public GMExtensionOption_View view { get { if (m_view == null) { CreateView(); } return m_view as GMExtensionOption_View; } }
		public Type parentType { get { return typeof(ModelBase); } }
		public ModelBase parent { get { return this; } }

		#region Properties
		[DataMember]
		public Guid extensionId { get { return (Guid)GetConfigProperty("extensionId", m_extensionId); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, extensionId)) { SetConfigProperty<Guid>("extensionId", value, ref m_extensionId); Throw_OnChange("extensionId"); } } }
		[DataMember]
		public string name { get { return (string)GetConfigProperty("name", m_name); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, name)) { SetConfigProperty<string>("name", value, ref m_name); Throw_OnChange("name"); } } }
		[DataMember]
		public string displayName { get { return (string)GetConfigProperty("displayName", m_displayName); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, displayName)) { SetConfigProperty<string>("displayName", value, ref m_displayName); Throw_OnChange("displayName"); } } }
		[DataMember]
		public string description { get { return (string)GetConfigProperty("description", m_description); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, description)) { SetConfigProperty<string>("description", value, ref m_description); Throw_OnChange("description"); } } }
		[DataMember]
		public string type { get { return (string)GetConfigProperty("type", m_type); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, type)) { SetConfigProperty<string>("type", value, ref m_type); Throw_OnChange("type"); } } }
		[DataMember]
		public string default_value { get { return (string)GetConfigProperty("default_value", m_default_value); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, default_value)) { SetConfigProperty<string>("default_value", value, ref m_default_value); Throw_OnChange("default_value"); } } }
		/// <summary>
		/// Unlike the other setters there is no equality check, so every assignment on an unlocked,
		/// undeleted model stores the list and fires "parameters".
		/// </summary>
		[DataMember]
		public List<string> parameters { get { return (List<string>)GetConfigProperty("parameters", m_parameters); } set { if (!m_locked && !m_deleted) { SetConfigProperty<List<string>>("parameters", value, ref m_parameters); Throw_OnChange("parameters"); } } }
		[DataMember]
		public string output_dir { get { return (string)GetConfigProperty("output_dir", m_output_dir); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, output_dir)) { SetConfigProperty<string>("output_dir", value, ref m_output_dir); Throw_OnChange("output_dir"); } } }
		/// <summary>
		/// Marked Configurable in addition to DataMember; it uses the usual locked/deleted/equality
		/// guard.
		/// </summary>
		[DataMember]
		[Configurable("copyToTargets")]
		public long copyToTargets { get { return (long)GetConfigProperty("copyToTargets", m_copyToTargets); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, copyToTargets)) { SetConfigProperty<long>("copyToTargets", value, ref m_copyToTargets); Throw_OnChange("copyToTargets"); } } }
		/// <summary>
		/// The getter returns default_value whenever the stored value resolves to null. The setter
		/// compares against that resolved value, then stores null if the new value equals
		/// default_value. Example: with default_value "default", setting "default" stores null and
		/// reads back "default"; if default_value later becomes "x", value reads "x" without being
		/// set again.
		/// </summary>
		[DataMember]
		[Configurable("value")]
		public string value { get { return (string)(GetConfigProperty("value", m_value) ?? default_value); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.value)) { if (value == default_value) { value = null; }; SetConfigProperty<string>("value", value, ref m_value); Throw_OnChange("value"); } } }

		#endregion

		public GMExtensionOption_Model()
		{
			m_modelName = "GMExtensionOption";
			m_mvcversion = LatestMVCVersion;
		}

		public GMExtensionOption_Model(Guid _id, ModelManager _pModelManager)
			: base(_id, _pModelManager)
		{
			m_modelName = "GMExtensionOption";
			m_mvcversion = LatestMVCVersion;
		}

		public GMExtensionOption_Model(Guid _id, ModelManager _pModelManager, GMExtensionOption_Model _cloneModel)
			: base(_id, _pModelManager, _cloneModel)
		{
			m_modelName = "GMExtensionOption";
		}

		/// <summary>
		/// Same pattern as the constant model's Copy, applied to all ten option fields after
		/// base.Copy.
		/// </summary>
		public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
		{
			base.Copy(_copyModel, _sendEvents);
			GMExtensionOption_Model pMover = _copyModel as GMExtensionOption_Model;
			if (pMover != null)
			{
				if (this.m_extensionId != pMover.m_extensionId)
				{
					this.m_extensionId = pMover.m_extensionId;
					if (_sendEvents)
					{
						Throw_OnChange("extensionId");
					}
				}
				if (this.m_name != pMover.m_name)
				{
					this.m_name = pMover.m_name;
					if (_sendEvents)
					{
						Throw_OnChange("name");
					}
				}
				if (this.m_displayName != pMover.m_displayName)
				{
					this.m_displayName = pMover.m_displayName;
					if (_sendEvents)
					{
						Throw_OnChange("displayName");
					}
				}
				if (this.m_description != pMover.m_description)
				{
					this.m_description = pMover.m_description;
					if (_sendEvents)
					{
						Throw_OnChange("description");
					}
				}
				if (this.m_type != pMover.m_type)
				{
					this.m_type = pMover.m_type;
					if (_sendEvents)
					{
						Throw_OnChange("type");
					}
				}
				if (this.m_default_value != pMover.m_default_value)
				{
					this.m_default_value = pMover.m_default_value;
					if (_sendEvents)
					{
						Throw_OnChange("default_value");
					}
				}
				// parameters is copied into a fresh list, or set to null, so the two models never
				// share one list. It is reassigned and announced every time, whether or not the
				// contents differ.
				this.m_parameters = pMover.m_parameters != null ? new List<string>(pMover.m_parameters) : null;
				if (_sendEvents)
				{
					Throw_OnChange("parameters");
				}
				if (this.m_output_dir != pMover.m_output_dir)
				{
					this.m_output_dir = pMover.m_output_dir;
					if (_sendEvents)
					{
						Throw_OnChange("output_dir");
					}
				}
				if (this.m_copyToTargets != pMover.m_copyToTargets)
				{
					this.m_copyToTargets = pMover.m_copyToTargets;
					if (_sendEvents)
					{
						Throw_OnChange("copyToTargets");
					}
				}
				// The raw m_value is copied, including null, so a source that follows its default
				// keeps following this model's own default_value after the copy.
				if (this.m_value != pMover.m_value)
				{
					this.m_value = pMover.m_value;
					if (_sendEvents)
					{
						Throw_OnChange("value");
					}
				}
			}
		}

		/// <summary>
		/// Same merge as Copy, but changes are collected as ModelPropertyChange entries instead of
		/// events.
		/// </summary>
		internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
		{
			base.OverwriteWithModel(_copyModel, _changeList);
			GMExtensionOption_Model pMover = _copyModel as GMExtensionOption_Model;
			if (pMover != null)
			{
				if (this.m_extensionId != pMover.m_extensionId)
				{
					this.m_extensionId = pMover.m_extensionId;
					_changeList.Add(new ModelPropertyChange(this, "extensionId"));
				}
				if (this.m_name != pMover.m_name)
				{
					this.m_name = pMover.m_name;
					_changeList.Add(new ModelPropertyChange(this, "name"));
				}
				if (this.m_displayName != pMover.m_displayName)
				{
					this.m_displayName = pMover.m_displayName;
					_changeList.Add(new ModelPropertyChange(this, "displayName"));
				}
				if (this.m_description != pMover.m_description)
				{
					this.m_description = pMover.m_description;
					_changeList.Add(new ModelPropertyChange(this, "description"));
				}
				if (this.m_type != pMover.m_type)
				{
					this.m_type = pMover.m_type;
					_changeList.Add(new ModelPropertyChange(this, "type"));
				}
				if (this.m_default_value != pMover.m_default_value)
				{
					this.m_default_value = pMover.m_default_value;
					_changeList.Add(new ModelPropertyChange(this, "default_value"));
				}
				// A change entry for parameters is added on every call, even when the lists match.
				this.m_parameters = pMover.m_parameters != null ? new List<string>(pMover.m_parameters) : null;
				_changeList.Add(new ModelPropertyChange(this, "parameters"));
				if (this.m_output_dir != pMover.m_output_dir)
				{
					this.m_output_dir = pMover.m_output_dir;
					_changeList.Add(new ModelPropertyChange(this, "output_dir"));
				}
				if (this.m_copyToTargets != pMover.m_copyToTargets)
				{
					this.m_copyToTargets = pMover.m_copyToTargets;
					_changeList.Add(new ModelPropertyChange(this, "copyToTargets"));
				}
				if (this.m_value != pMover.m_value)
				{
					this.m_value = pMover.m_value;
					_changeList.Add(new ModelPropertyChange(this, "value"));
				}
			}
		}

		public override List<ModelBase>	AllSubMVCModels()
		{
			List<ModelBase> list = base.AllSubMVCModels();

			return list;
		}



		protected override void CreateController()
		{

			m_controller = CreateAccess(typeof(GMExtensionOption_Controller));
		}

		protected override void CreateView()
		{

			m_view = CreateAccess(typeof(GMExtensionOption_View));
		}

		internal override void DeleteMVCObjectReferences()
		{

		}

		internal override void DestroyMVCObjectReferences()
		{

		}

		internal override void DisposeMVCObjectReferences()
		{

		}

		/// <summary>
		/// Before the base handles the named configuration, any ConfigDelta stored for it replays
		/// its recorded list changes into the parameters list. Configurations without a stored
		/// delta leave the list as it is.
		/// </summary>
		internal override void PushConfig_Collections(string _configName)
		{
			ConfigDelta pDelta;
			// TryGetValue avoids a KeyNotFoundException when the configuration has no delta.
			if (ConfigDeltas.TryGetValue(_configName, out pDelta))
			{
				pDelta.RestoreListChanges(parameters, "parameters");
			}
			base.PushConfig_Collections(_configName);
		}

		/// <summary>
		/// Does nothing when no configuration has been pushed, so calling this on an empty stack is
		/// harmless.
		/// </summary>
		internal override void PopConfig_Collections()
		{
			if (ConfigStack.Count == 0)
			{
				return;
			}
			// The top delta is popped only to read it and is pushed straight back.
			// EnumerateListChanges records the current parameters into it before
			// base.PopConfig_Collections does the real pop.
			ConfigDelta pDelta = ConfigStack.Pop();
			pDelta.EnumerateListChanges(parameters, "parameters");
			ConfigStack.Push(pDelta);
			base.PopConfig_Collections();
		}

		protected override void MVCConfigsFunction(System.Reflection.MethodBase _method, object[] _params)
		{
		}

		protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
		{

		}

		/// <summary>
		/// Typed Clone; the direct cast throws if the base returns another type.
		/// </summary>
		public new GMExtensionOption_Model Clone()
		{
			return (GMExtensionOption_Model)base.Clone();
		}
	}

	/// <summary>
	/// Inspector-facing wrapper around GMExtensionOption_Model; each setter is ignored while the
	/// model is locked.
	/// </summary>
	[InspectableAttribute("GMExtensionOption", null, (int)LibMessageID.Inspector_TitlePath_Objects_GMExtensionOption, IsLocalised = false)]
	public class GMExtensionOption_Controller : ControllerBase
	{

		private GMExtensionOption_Model objectModel { get { return m_pObject as GMExtensionOption_Model; } }

		internal override Type ModelType { get { return typeof(GMExtensionOption_Model); } }
		public GMExtensionOption_View view { get { return m_pObject.view as GMExtensionOption_View; } }
		public Type parentType { get { return typeof(ControllerBase); } }
		public ControllerBase parent { get { return this; } }

		#region Properties
		[Inspectable("extensionId", "Inspector_Tooltip_extensionId", (int)LibMessageID.Inspector_TitlePath_Objects_GMExtensionOption_Properties_extensionId, IsLocalised = false)]
		public Guid extensionId { get { return objectModel.extensionId; } set { if (!objectModel.locked) { objectModel.extensionId = value; } } }
		[Inspectable("name", "Inspector_Tooltip_name", (int)LibMessageID.Inspector_TitlePath_Objects_GMExtensionOption_Properties_name, IsLocalised = false)]
		public string name { get { return objectModel.name; } set { if (!objectModel.locked) { objectModel.name = value; } } }
		[Inspectable("displayName", "Inspector_Tooltip_displayName", (int)LibMessageID.Inspector_TitlePath_Objects_GMExtensionOption_Properties_displayName, IsLocalised = false)]
		public string displayName { get { return objectModel.displayName; } set { if (!objectModel.locked) { objectModel.displayName = value; } } }
		[Inspectable("description", "Inspector_Tooltip_description", (int)LibMessageID.Inspector_TitlePath_Objects_GMExtensionOption_Properties_description, IsLocalised = false)]
		public string description { get { return objectModel.description; } set { if (!objectModel.locked) { objectModel.description = value; } } }
		[Inspectable("type", "Inspector_Tooltip_type", (int)LibMessageID.Inspector_TitlePath_Objects_GMExtensionOption_Properties_type, IsLocalised = false)]
		public string type { get { return objectModel.type; } set { if (!objectModel.locked) { objectModel.type = value; } } }
		[Inspectable("default_value", "Inspector_Tooltip_default_value", (int)LibMessageID.Inspector_TitlePath_Objects_GMExtensionOption_Properties_default_value, IsLocalised = false)]
		public string default_value { get { return objectModel.default_value; } set { if (!objectModel.locked) { objectModel.default_value = value; } } }
		/// <summary>
		/// The getter returns a copy, so edits to the returned list do not reach the model without
		/// going through the setter and its change event. The setter also copies its input, and
		/// passes null straight through.
		/// </summary>
		[Inspectable("parameters", "Inspector_Tooltip_parameters", (int)LibMessageID.Inspector_TitlePath_Objects_GMExtensionOption_Properties_parameters, IsLocalised = false)]
		public List<string> parameters { get { return objectModel.parameters == null ? null : new List<string>(objectModel.parameters); } set { if (!objectModel.locked) { if (value == null) { objectModel.parameters = null; return; } objectModel.parameters = new List<string>(value); } } }
		[Inspectable("output_dir", "Inspector_Tooltip_output_dir", (int)LibMessageID.Inspector_TitlePath_Objects_GMExtensionOption_Properties_output_dir, IsLocalised = false)]
		public string output_dir { get { return objectModel.output_dir; } set { if (!objectModel.locked) { objectModel.output_dir = value; } } }
		[Inspectable("copyToTargets", "Inspector_Tooltip_copyToTargets", (int)LibMessageID.Inspector_TitlePath_Objects_GMExtensionOption_Properties_copyToTargets, IsLocalised = false)]
		public long copyToTargets { get { return objectModel.copyToTargets; } set { if (!objectModel.locked) { objectModel.copyToTargets = value; } } }
		/// <summary>
		/// Reads and writes pass through the model's value property, so setting the current
		/// default_value clears the stored value.
		/// </summary>
		[Inspectable("value", "Inspector_Tooltip_value", (int)LibMessageID.Inspector_TitlePath_Objects_GMExtensionOption_Properties_value, IsLocalised = false)]
		public string value { get { return objectModel.value; } set { if (!objectModel.locked) { objectModel.value = value; } } }

		#endregion

		public GMExtensionOption_Controller(GMExtensionOption_Model _model)
			: base(_model)
		{
		}

		public new GMExtensionOption_Controller Clone()
		{
			return (GMExtensionOption_Controller)base.Clone();
		}
	}

	/// <summary>
	/// Read-only access to an option model; every getter forwards to the model.
	/// </summary>
	public class GMExtensionOption_View : ViewBase
	{

		private GMExtensionOption_Model objectModel { get { return m_pObject as GMExtensionOption_Model; } }

		internal override Type ModelType { get { return typeof(GMExtensionOption_Model); } }
		public Type parentType { get { return typeof(ViewBase); } }
		public ViewBase parent { get { return this; } }

		#region Properties
		public Guid extensionId { get { return objectModel.extensionId; } }
		public string name { get { return objectModel.name; } }
		public string displayName { get { return objectModel.displayName; } }
		public string description { get { return objectModel.description; } }
		public string type { get { return objectModel.type; } }
		public string default_value { get { return objectModel.default_value; } }
		/// <summary>
		/// Returns a copy of the list, or null, so callers cannot change the model's list through
		/// the view.
		/// </summary>
		public List<string> parameters { get { return objectModel.parameters == null ? null : new List<string>(objectModel.parameters); } }
		public string output_dir { get { return objectModel.output_dir; } }
		public long copyToTargets { get { return objectModel.copyToTargets; } }
		public string value { get { return objectModel.value; } }
		#endregion

		public GMExtensionOption_View(GMExtensionOption_Model _model)
			: base(_model)
		{
		}

		public new GMExtensionOption_View Clone()
		{
			return (GMExtensionOption_View)base.Clone();
		}
	}
}
