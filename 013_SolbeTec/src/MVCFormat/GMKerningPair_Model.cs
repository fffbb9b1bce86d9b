/*
 * Stores one kerning pair as three serializable integers. Reads and writes follow the same pattern
 * as the other models: reads go through GetConfigProperty with the backing field, and writes are
 * dropped when the model is locked or deleted or when the value is unchanged. Copy and
 * OverwriteWithModel transfer raw fields from another kerning pair model. Copy can raise events;
 * OverwriteWithModel records changes in a list. The controller and view are built on first use.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec.Inspector;
using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
	/// <summary>
	/// Models contain the actual underlying data for an object as per MVC design.
	/// </summary>
	[DataContract]
	public class GMKerningPair_Model : ModelBase
	{
		// A 'latest' version is recorded for when a new Model is created.
		internal static new MVCVersion LatestMVCVersion { get { return MVCVersion.Parse ("1.0"); } }

		// Simple accessors
		public GMKerningPair_Controller controller { get { if (m_controller == null) CreateController(); return m_controller as GMKerningPair_Controller; } }
		/// <summary>
		/// Created lazily and cached in m_view, so later reads return the same object.
		/// </summary>
		public GMKerningPair_View view { get { if (m_view == null) CreateView(); return m_view as GMKerningPair_View; } }

		// Typed parent.
		new public Type parentType { get { return typeof(ModelBase); } }
		new public ModelBase parent { get { return this; } }
		
		// Member variables
		private int m_first;
		private int m_second;
		private int m_amount;
		
		// Data properties
		[DataMember] public int first { get { return (int)GetConfigProperty("first", m_first); } set { if (m_locked || m_deleted) return; else if (ComparePropertyValue(value, first) == false) { SetConfigProperty("first", value, ref m_first); Throw_OnChange("first"); } } }
		/// <summary>
		/// The setter compares against the getter's value, not the raw field. For example, with
		/// second reading 3, assigning 3 does nothing and assigning 4 stores 4 and raises "second".
		/// </summary>
		[DataMember] public int second { get { return (int)GetConfigProperty("second", m_second); } set { if (m_locked || m_deleted) return; else if (ComparePropertyValue(value, second) == false) { SetConfigProperty("second", value, ref m_second); Throw_OnChange("second"); } } }
		[DataMember] public int amount { get { return (int)GetConfigProperty("amount", m_amount); } set { if (m_locked || m_deleted) return; else if (ComparePropertyValue(value, amount) == false) { SetConfigProperty("amount", value, ref m_amount); Throw_OnChange("amount"); } } }
		
		// Constructor.
		public GMKerningPair_Model()
		{
			m_modelName = "GMKerningPair";
			m_mvcversion = LatestMVCVersion;
		}

		// Constructor that takes the Id.
		public GMKerningPair_Model(Guid _id, ModelManager _pModelManager)
			:base(_id, _pModelManager)
		{
			m_modelName = "GMKerningPair";
			m_mvcversion = LatestMVCVersion;
		}

		// Constructor used by Clone, effectively creating a new Id for an existing Model.
		public GMKerningPair_Model(Guid _id, ModelManager _pModelManager, GMKerningPair_Model _cloneModel)
			:base(_id, _pModelManager, _cloneModel)
		{
			// Does not assign LatestMVCVersion; the base constructor receives the source model.
			m_modelName = "GMKerningPair";
		}

		// Copy function
		public override void Copy(ModelBase _copyModel, bool _sendEvents=true)
		{
			// If the source is not a kerning pair, only the base copy happens. Otherwise raw
			// fields are compared and assigned without the setter's locked check, and each
			// differing field raises an event only when _sendEvents is true.
			base.Copy(_copyModel, _sendEvents);
			GMKerningPair_Model copyModel = _copyModel as GMKerningPair_Model;
			if (copyModel != null)
			{
				if (m_first != copyModel.m_first) { m_first = copyModel.m_first; if (_sendEvents) { Throw_OnChange("first"); } }
				if (m_second != copyModel.m_second) { m_second = copyModel.m_second; if (_sendEvents) { Throw_OnChange("second"); } }
				if (m_amount != copyModel.m_amount) { m_amount = copyModel.m_amount; if (_sendEvents) { Throw_OnChange("amount"); } }
			}
		}

		/// <summary>
		/// Each differing field is overwritten and adds one ModelPropertyChange to the caller's
		/// list; no events are raised.
		/// </summary>
		internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
		{
			base.OverwriteWithModel(_copyModel, _changeList);
			GMKerningPair_Model copyModel = _copyModel as GMKerningPair_Model;
			if (copyModel != null)
			{
				if (m_first != copyModel.m_first) { m_first = copyModel.m_first; _changeList.Add(new ModelPropertyChange(this, "first")); }
				if (m_second != copyModel.m_second) { m_second = copyModel.m_second; _changeList.Add(new ModelPropertyChange(this, "second")); }
				if (m_amount != copyModel.m_amount) { m_amount = copyModel.m_amount; _changeList.Add(new ModelPropertyChange(this, "amount")); }
			}
		}

		// MVC calls
		public override List<ModelBase> AllSubMVCModels() { return base.AllSubMVCModels(); }

		// MVC reference functions
		protected override void CreateController() { m_controller = CreateAccess(typeof(GMKerningPair_Controller)); }
		protected override void CreateView() { m_view = CreateAccess(typeof(GMKerningPair_View)); }
		
		/// <summary>
		/// The three int fields hold no references, so these cleanup overrides have nothing to
		/// release.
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

		#region Configs
		
		/// <summary>
		/// There are no collection fields, so config push and pop just defer to the base.
		/// </summary>
		internal override void PushConfig_Collections(string _configName) 
		{
			base.PushConfig_Collections(_configName);
		}
		internal override void PopConfig_Collections()
		{
			base.PopConfig_Collections();
		}

		protected override void MVCConfigsFunction(System.Reflection.MethodBase _method, object[] _params)
		{
		}

		protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
		{
		}
		#endregion Configs
		
		// Object cloning.
		new public GMKerningPair_Model Clone() 
		{
			// The cast narrows the base clone to a kerning pair model.
			return (GMKerningPair_Model)base.Clone();
		}
	}
}
