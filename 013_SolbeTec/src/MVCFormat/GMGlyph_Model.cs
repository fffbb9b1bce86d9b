/*
 * Stores one glyph as seven serializable integers. Every property reads through GetConfigProperty,
 * passing its backing field. A write is skipped when the model is locked or deleted, and also when
 * ComparePropertyValue reports the value unchanged. Otherwise the value is stored with
 * SetConfigProperty and a change event is raised under the property's name. Copy and
 * OverwriteWithModel take backing fields from another glyph model. Copy can raise events, while
 * OverwriteWithModel records changes in a caller-supplied list. The controller and view are
 * created lazily and cached.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
	/// <summary>
	/// Models contain the actual underlying data for an object as per MVC design.
	/// </summary>
	[DataContract]
	public class GMGlyph_Model : ModelBase
	{
		// A 'latest' version is recorded for when a new Model is created.
		internal static new MVCVersion LatestMVCVersion { get { return MVCVersion.Parse ("1.0"); } }

		// Simple accessors
		public GMGlyph_Controller controller { get { if (m_controller == null) CreateController(); return m_controller as GMGlyph_Controller; } }
		/// <summary>
		/// Created on first read and cached in m_view, so later reads return the same view object.
		/// </summary>
		public GMGlyph_View view { get { if (m_view == null) CreateView(); return m_view as GMGlyph_View; } }

		// Typed parent.
		new public Type parentType { get { return typeof(ModelBase); } }
		/// <summary>
		/// Hidden with `new`; returns this model itself, typed as ModelBase.
		/// </summary>
		new public ModelBase parent { get { return this; } }
		
		// Member variables
		private int m_x;
		/// <summary>
		/// Backing fields are never returned directly by the properties; each is passed to
		/// GetConfigProperty as the value to use.
		/// </summary>
		private int m_y;
		private int m_w;
		private int m_h;
		private int m_character;
		private int m_shift;
		private int m_offset;
		
		// Data properties
		[DataMember] public int x { get { return (int)GetConfigProperty("x", m_x); } set { if (m_locked || m_deleted) return; else if (ComparePropertyValue(value, x) == false) { SetConfigProperty("x", value, ref m_x); Throw_OnChange("x"); } } }
		/// <summary>
		/// The comparison uses the property getter rather than m_y, so the new value is checked
		/// against the value as read through GetConfigProperty. For example, with y reading 5,
		/// assigning 5 does nothing and assigning 7 stores 7 and raises "y". The other properties
		/// follow the same order.
		/// </summary>
		[DataMember] public int y { get { return (int)GetConfigProperty("y", m_y); } set { if (m_locked || m_deleted) return; else if (ComparePropertyValue(value, y) == false) { SetConfigProperty("y", value, ref m_y); Throw_OnChange("y"); } } }
		[DataMember] public int w { get { return (int)GetConfigProperty("w", m_w); } set { if (m_locked || m_deleted) return; else if (ComparePropertyValue(value, w) == false) { SetConfigProperty("w", value, ref m_w); Throw_OnChange("w"); } } }
		[DataMember] public int h { get { return (int)GetConfigProperty("h", m_h); } set { if (m_locked || m_deleted) return; else if (ComparePropertyValue(value, h) == false) { SetConfigProperty("h", value, ref m_h); Throw_OnChange("h"); } } }
		[DataMember] public int character { get { return (int)GetConfigProperty("character", m_character); } set { if (m_locked || m_deleted) return; else if (ComparePropertyValue(value, character) == false) { SetConfigProperty("character", value, ref m_character); Throw_OnChange("character"); } } }
		[DataMember] public int shift { get { return (int)GetConfigProperty("shift", m_shift); } set { if (m_locked || m_deleted) return; else if (ComparePropertyValue(value, shift) == false) { SetConfigProperty("shift", value, ref m_shift); Throw_OnChange("shift"); } } }
		[DataMember] public int offset { get { return (int)GetConfigProperty("offset", m_offset); } set { if (m_locked || m_deleted) return; else if (ComparePropertyValue(value, offset) == false) { SetConfigProperty("offset", value, ref m_offset); Throw_OnChange("offset"); } } }
		
		// Constructor.
		public GMGlyph_Model()
		{
			// Names the model and stamps it with the latest version.
			m_modelName = "GMGlyph";
			m_mvcversion = LatestMVCVersion;
		}

		// Constructor that takes the Id.
		public GMGlyph_Model(Guid _id, ModelManager _pModelManager)
			:base(_id, _pModelManager)
		{
			// Sets the same name and version after the base constructor has recorded the id and
			// manager.
			m_modelName = "GMGlyph";
			m_mvcversion = LatestMVCVersion;
		}

		// Constructor used by Clone, effectively creating a new Id for an existing Model.
		public GMGlyph_Model(Guid _id, ModelManager _pModelManager, GMGlyph_Model _cloneModel)
			:base(_id, _pModelManager, _cloneModel)
		{
			// Unlike the other two constructors, this one does not assign LatestMVCVersion. The
			// base constructor receives the source model instead.
			m_modelName = "GMGlyph";
		}

		// Copy function
		public override void Copy(ModelBase _copyModel, bool _sendEvents=true)
		{
			// The base state is copied first; if the source is not a glyph model, only that base
			// copy happens.
			base.Copy(_copyModel, _sendEvents);
			GMGlyph_Model copyModel = _copyModel as GMGlyph_Model;
			if (copyModel != null)
			{
				// These lines compare and assign raw backing fields, bypassing the property
				// setters and their locked, deleted and config handling. An event fires only for a
				// field that differs and only when _sendEvents is true. For example, m_w 10 with
				// source 12 sets m_w to 12 and raises "w".
				if (m_x != copyModel.m_x) { m_x = copyModel.m_x; if (_sendEvents) { Throw_OnChange("x"); } }
				if (m_y != copyModel.m_y) { m_y = copyModel.m_y; if (_sendEvents) { Throw_OnChange("y"); } }
				if (m_w != copyModel.m_w) { m_w = copyModel.m_w; if (_sendEvents) { Throw_OnChange("w"); } }
				if (m_h != copyModel.m_h) { m_h = copyModel.m_h; if (_sendEvents) { Throw_OnChange("h"); } }
				if (m_character != copyModel.m_character) { m_character = copyModel.m_character; if (_sendEvents) { Throw_OnChange("character"); } }
				if (m_shift != copyModel.m_shift) { m_shift = copyModel.m_shift; if (_sendEvents) { Throw_OnChange("shift"); } }
				if (m_offset != copyModel.m_offset) { m_offset = copyModel.m_offset; if (_sendEvents) { Throw_OnChange("offset"); } }
			}
		}

		internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
		{
			// Base fields are overwritten first, and then each differing field is appended to
			// _changeList.
			base.OverwriteWithModel(_copyModel, _changeList);
			GMGlyph_Model copyModel = _copyModel as GMGlyph_Model;
			if (copyModel != null)
			{
				// No events are raised here. Each changed field adds one ModelPropertyChange, so
				// unchanged fields leave the list untouched and the caller decides what to do with
				// the list.
				if (m_x != copyModel.m_x) { m_x = copyModel.m_x; _changeList.Add(new ModelPropertyChange(this, "x")); }
				if (m_y != copyModel.m_y) { m_y = copyModel.m_y; _changeList.Add(new ModelPropertyChange(this, "y")); }
				if (m_w != copyModel.m_w) { m_w = copyModel.m_w; _changeList.Add(new ModelPropertyChange(this, "w")); }
				if (m_h != copyModel.m_h) { m_h = copyModel.m_h; _changeList.Add(new ModelPropertyChange(this, "h")); }
				if (m_character != copyModel.m_character) { m_character = copyModel.m_character; _changeList.Add(new ModelPropertyChange(this, "character")); }
				if (m_shift != copyModel.m_shift) { m_shift = copyModel.m_shift; _changeList.Add(new ModelPropertyChange(this, "shift")); }
				if (m_offset != copyModel.m_offset) { m_offset = copyModel.m_offset; _changeList.Add(new ModelPropertyChange(this, "offset")); }
			}
		}

		// MVC calls
		public override List<ModelBase> AllSubMVCModels() { return base.AllSubMVCModels(); }

		// MVC reference functions
		protected override void CreateController() { m_controller = CreateAccess(typeof(GMGlyph_Controller)); }
		/// <summary>
		/// Stores the view created by CreateAccess for the view accessor to return.
		/// </summary>
		protected override void CreateView() { m_view = CreateAccess(typeof(GMGlyph_View)); }
		
		/// <summary>
		/// All fields are plain ints with no model references, so these reference-cleanup overrides
		/// have nothing to do.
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
		/// There are no collection fields, so config push and pop only defer to the base.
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
		/// Both config hooks are empty because the glyph has no sub-models.
		/// </summary>
		protected override void MVCConfigsFunction(System.Reflection.MethodBase _method, object[] _params)
		{
		}

		protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
		{
		}
		#endregion Configs
		
		// Object cloning.
		new public GMGlyph_Model Clone() 
		{
			// The cast gives callers a typed glyph copy in place of the base return type.
			return (GMGlyph_Model)base.Clone();
		}
	}
}
