/*
 * Defines the model, controller and view classes for keyframed tracks that hold strings, Guids and
 * colours, plus a view for real-valued tracks. Each track type follows the same pattern: a
 * data-contract model owns the keyframe store and the value lookup, an inspectable controller
 * forwards its hooks to the model and checks the model's lock before writes, and a view gives
 * read-only access. Each model creates its controller and view on first access through
 * CreateAccess. String and Guid tracks return the value of the key at or before the requested
 * time, while colour tracks can also blend linearly between neighbouring keys. Keyframe stores
 * move between models in two ways: Copy builds a new store, and OverwriteWithModel shares the
 * source's store and records the change rather than raising it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using SolbeTec.Inspector;
using SolbeTec.MVC;
using SolbeTec.MVC.Sequences;

// ------------------------------ VIEW ---------------------------------------
namespace SolbeTec.MVCFormat
{
	/// <summary>
	/// Read-only view of a real-valued track. Every member reads through to the wrapped
	/// GMRealTrack_Model, so the view keeps no state of its own.
	/// </summary>
	public class GMRealTrack_View : GMParameterTrack_View
	{
		/// <summary>
		/// The `as` cast yields null if m_pObject is not a GMRealTrack_Model, and then any member
		/// that reads through it throws a NullReferenceException.
		/// </summary>
		private GMRealTrack_Model objectModel { get { return m_pObject as GMRealTrack_Model; } }

		/// <summary>
		/// Reports the model type this view is tied to. The base class can use it when pairing
		/// views with models.
		/// </summary>
		internal override Type ModelType { get { return typeof(GMRealTrack_Model); } }

		// Hierarchy
		public Type parentType { get { return typeof(GMParameterTrack_View); } }
		/// <summary>
		/// Returns the same instance typed as the base view, so callers can step up the hierarchy
		/// without casting.
		/// </summary>
		public GMParameterTrack_View parent { get { return this; } }

			// Properties
		public KeyframeStore<RealKeyframe> keyframes { get { return objectModel.keyframes; } }

		// Constructors and Destructors

		public GMRealTrack_View(GMRealTrack_Model _model) : base(_model) { }

		/// <summary>
		/// Narrows the base clone to this type. If the base returned another type, the cast would
		/// throw InvalidCastException.
		/// </summary>
		public GMRealTrack_View Clone() { return (GMRealTrack_View)base.Clone(); }

		// Hook Methods

		public override object getValue(int _channel, float _key, float _length, object _default) { return objectModel.getValue(_channel, _key, _length, _default); }
		/// <summary>
		/// Forwards to the model unchanged, so the view's result always matches the model's for the
		/// same arguments.
		/// </summary>
		public override object getValueWithoutBaseValue(int _channel, float _key, float _length, object _default) { return objectModel.getValueWithoutBaseValue(_channel, _key, _length, _default); }
	}
}




// ------------------------------ MODEL ---------------------------------------


namespace SolbeTec.MVCFormat
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;
	using System.Reflection;
	using SolbeTec;
	using SolbeTec.Core;
	using SolbeTec.Inspector;
	using SolbeTec.MVC;
	using SolbeTec.MVC.Sequences;

	/// <summary>
	/// Model of a track whose keys carry strings. It serialises its keyframe store as a data member
	/// and looks values up in step fashion, with no blending between keys.
	/// </summary>
	[DataContract]
	public class GMStringTrack_Model : GMParameterTrack_Model
	{
		/// <summary>
		/// Parsed again on every read. The `new` modifier hides the base version rather than
		/// overriding it, so code typed as the base class sees the base value.
		/// </summary>
		internal static new MVCVersion LatestMVCVersion { get { return MVCVersion.Parse("1.0"); } }

		// Member Controller and Views
		new public GMStringTrack_Controller controller { get { if (m_controller == null) { CreateController(); } return m_controller as GMStringTrack_Controller; } }
		/// <summary>
		/// Like the controller property above it, this creates its object on the first read through
		/// the protected factory, then returns the cached object cast to the string-track type.
		/// </summary>
		new public GMStringTrack_View view { get { if (m_view == null) { CreateView(); } return m_view as GMStringTrack_View; } }

		// Hierarchy


		public Type parentType { get { return typeof(GMParameterTrack_Model); } }

		/// <summary>
		/// Returns this same object typed as the base model, which lets callers treat it as a
		/// generic parameter track.
		/// </summary>
		public GMParameterTrack_Model parent { get { return this; } }


		// Properties


		//! This track's keyframe data.
		[DataMember]
		public KeyframeStore<StringKeyframe> keyframes { get { return (KeyframeStore<StringKeyframe>)GetConfigProperty("keyframes", m_keyframes); } set { if (!m_locked && !m_deleted) { this.SetConfigProperty("keyframes", value, ref m_keyframes); Throw_OnChange("keyframes"); } } }
		/// <summary>
		/// Backing field for keyframes. Copy, OverwriteWithModel and the comparisons in them read
		/// it directly, bypassing GetConfigProperty.
		/// </summary>
		private KeyframeStore<StringKeyframe> m_keyframes;


		// Constructors and Destructors

		public GMStringTrack_Model() { m_modelName = "GMStringTrack"; m_mvcversion = LatestMVCVersion; displayName = "Track_String"; keyframes = new KeyframeStore<StringKeyframe>(); }
		/// <summary>
		/// Like the parameterless constructor, this fills in the name, version and display name. It
		/// then assigns a new empty store through the setter, so the store goes through
		/// SetConfigProperty and raises a keyframes change, unless the base has already locked or
		/// deleted the model.
		/// </summary>
		public GMStringTrack_Model(Guid _id, ModelManager _pModelManager) : base(_id, _pModelManager) { m_modelName = "GMStringTrack"; m_mvcversion = LatestMVCVersion; displayName = "Track_String"; keyframes = new KeyframeStore<StringKeyframe>(); }
		/// <summary>
		/// The clone constructor sets only the model name. The version and keyframes are left to
		/// whatever the base constructor does with _cloneModel.
		/// </summary>
		public GMStringTrack_Model(Guid _id, ModelManager _pModelManager, GMStringTrack_Model _cloneModel) : base(_id, _pModelManager, _cloneModel) { m_modelName = "GMStringTrack"; }

		// Methods

		public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
		{
			// The base copy runs first so shared parameter-track state is in place before this
			// track's keyframes are replaced.
			base.Copy(_copyModel, _sendEvents);
			GMStringTrack_Model pModel = _copyModel as GMStringTrack_Model;
			// Only acts when the source is a string track holding a different store reference. It
			// builds a new store from the source's store, so the two models do not share one
			// object. The setter already raises a change event, so with _sendEvents true a second
			// keyframes event follows.
			if (pModel != null) { if (m_keyframes != pModel.m_keyframes) { keyframes = new KeyframeStore<StringKeyframe>(pModel.m_keyframes); if (_sendEvents) { Throw_OnChange("keyframes"); } } }

			// Runs for every copy, including when the source was not a string track, and passes
			// whatever store this model now holds.
			GMTracks.PostCloneBaseTrack(this, getKeyframeStore());
		}

		/// <summary>
		/// Unlike Copy, this bypasses the setter: no lock or deleted check, no SetConfigProperty
		/// and no event. The change is only added to _changeList for the caller to report.
		/// </summary>
		internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
		{
			base.OverwriteWithModel(_copyModel, _changeList);
			GMStringTrack_Model pModel = _copyModel as GMStringTrack_Model;
			// Assigns the source's store reference itself, so after this both models point at the
			// same KeyframeStore until one of them replaces it.
			if (pModel != null) { if (m_keyframes != pModel.m_keyframes) { m_keyframes = pModel.m_keyframes; _changeList.Add(new ModelPropertyChange(this, "keyframes")); } }

		}

		/// <summary>
		/// Adds nothing to the base list, so a string track reports no sub-models of its own.
		/// </summary>
		public override List<ModelBase> AllSubMVCModels()
		{
			List<ModelBase> subModels = base.AllSubMVCModels();

			return subModels;
		}

		/// <summary>
		/// CreateAccess builds the controller for the given type, and the result is cached in
		/// m_controller by the lazy property.
		/// </summary>
		protected override void CreateController() { m_controller = CreateAccess(typeof(GMStringTrack_Controller)); }
		/// <summary>
		/// Builds the view the same way and caches it in m_view for the lazy view property.
		/// </summary>
		protected override void CreateView() { m_view = CreateAccess(typeof(GMStringTrack_View)); }

		/// <summary>
		/// This and the following reference and config overrides only call the base, since this
		/// track holds no extra references or collections of its own.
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

		internal override void PushConfig_Collections(string _configName)
		{
			base.PushConfig_Collections(_configName);
		}

		internal override void PopConfig_Collections()
		{
			base.PopConfig_Collections();
		}

		/// <summary>
		/// Left empty, so MVC config calls need no extra handling for this track.
		/// </summary>
		protected override void MVCConfigsFunction(MethodBase _method, object[] _params)
		{
		}
		/// <summary>
		/// Adds no deltas, because the track has no sub-models whose config changes need
		/// collecting.
		/// </summary>
		protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
		{
		}

		// Clone

		public GMStringTrack_Model Clone() { return (GMStringTrack_Model)base.Clone(); }


		// Hook Methods

		public override bool supportsKeyframe(Type _keyframeType) { return _keyframeType == typeof(StringKeyframe); }
		/// <summary>
		/// Returns the store through the keyframes getter, so the value comes from
		/// GetConfigProperty rather than straight from m_keyframes.
		/// </summary>
		public override IKeyframeStore getKeyframeStore() { return keyframes; }
		/// <summary>
		/// Gives a new empty store of the one keyframe type this track accepts, matching
		/// supportsKeyframe.
		/// </summary>
		public override IKeyframeStore createEmptyKeyframeStore() { return new KeyframeStore<StringKeyframe>(); }
		/// <summary>
		/// The hard cast throws InvalidCastException for a store of any other keyframe type.
		/// Assigning through the setter means a locked or deleted model silently ignores the call.
		/// </summary>
		public override void setKeyframeStore(IKeyframeStore _store) { keyframes = (KeyframeStore<StringKeyframe>)_store; }
		/// <summary>
		/// Returns null, so this track supplies no custom dope-sheet key.
		/// </summary>
		public override SequenceDopeSheetKey getDopeSheetKey(SequenceDopeSheet dopesheet, IKeyframe keyframe) { return null; }
		/// <summary>
		/// Step lookup: takes the key at or before _key and returns its string. _length is not
		/// used.
		/// </summary>
		public override object getValue(int _channel, float _key, float _length, object _default)
		{
			// Finds the keyframe at or before _key using the base class's lookup.
			IKeyframe pKeyframe = getThisOrPreviousKeyframe(_key);
			// Falls back to _default before the first key or when the store is empty.
			if (pKeyframe == null) return _default;
			// A key that lacks the requested channel also yields _default rather than searching
			// further back.
			if (!pKeyframe.HasChannel(_channel)) return _default;
			// Casts the channel value to StringKeyframe, so a store holding another kind of value
			// would throw here.
			return ((StringKeyframe)pKeyframe.GetValue(_channel)).String;
		}
	}
}




// ------------------------------ CONTROLLER ------------------------------------


namespace SolbeTec.MVCFormat
{
	using System;
	using System.Collections.Generic;
	using SolbeTec.Core;
	using SolbeTec.MVC;

	using SolbeTec.MVC.Sequences;

	/// <summary>
	/// Exposes the string track to the inspector under the name given. The number is passed through
	/// as the attribute sets it.
	/// </summary>
	[Inspectable("GMStringTrack", null, 2920, IsLocalised = false)]
	public class GMStringTrack_Controller : GMParameterTrack_Controller
	{
		/// <summary>
		/// Null when the wrapped object is not a string-track model, which would make every
		/// forwarding member throw.
		/// </summary>
		private GMStringTrack_Model objectModel { get { return m_pObject as GMStringTrack_Model; } }

		/// <summary>
		/// Ties this controller to the string-track model type.
		/// </summary>
		internal override Type ModelType { get { return typeof(GMStringTrack_Model); } }

		// View
		new public GMStringTrack_View view { get { return m_pObject.view as GMStringTrack_View; } }

		// Hierarchy
		public Type parentType { get { return typeof(GMParameterTrack_Controller); } }
		/// <summary>
		/// Returns this controller typed as the base controller.
		/// </summary>
		public GMParameterTrack_Controller parent { get { return this; } }

		// Properties
		[Inspectable("keyframes", "Inspector_Tooltip_keyframes", 2949, IsLocalised = false)]
		public SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.StringKeyframe> keyframes { get { return objectModel.keyframes; } set { if (!objectModel.locked) { objectModel.keyframes = value; } } }

		// Constructors and Destructors

		public GMStringTrack_Controller(GMStringTrack_Model _model) : base(_model) { }


		// Clone

		public GMStringTrack_Controller Clone() { return (GMStringTrack_Controller)base.Clone(); }


		// Hook Methods

		public override bool supportsKeyframe(Type _keyframeType) { return objectModel.supportsKeyframe(_keyframeType); }
		/// <summary>
		/// Each hook below forwards to the model, so the model's logic, such as its hard cast in
		/// setKeyframeStore, applies here too.
		/// </summary>
		public override IKeyframeStore getKeyframeStore() { return objectModel.getKeyframeStore(); }
		/// <summary>
		/// Forwarded to the model, so the new store's keyframe type always matches
		/// supportsKeyframe.
		/// </summary>
		public override IKeyframeStore createEmptyKeyframeStore() { return objectModel.createEmptyKeyframeStore(); }
		/// <summary>
		/// The controller adds no lock check here, but the model's setter still ignores writes on a
		/// locked or deleted model.
		/// </summary>
		public override void setKeyframeStore(IKeyframeStore _store) { objectModel.setKeyframeStore(_store); }
		/// <summary>
		/// Forwards to the model, which returns null for this track type.
		/// </summary>
		public override SequenceDopeSheetKey getDopeSheetKey(SequenceDopeSheet dopesheet, IKeyframe keyframe) { return objectModel.getDopeSheetKey(dopesheet, keyframe); }
		/// <summary>
		/// Gives the model's step lookup for this string track, with _default returned under the
		/// same conditions.
		/// </summary>
		public override object getValue(int _channel, float _key, float _length, object _default) { return objectModel.getValue(_channel, _key, _length, _default); }
	}
}




// ------------------------------ VIEW ---------------------------------------
namespace SolbeTec.MVCFormat
{
	/// <summary>
	/// Read-only view of a string track. Its keyframes property has no setter, so writes must go
	/// through the controller or the model.
	/// </summary>
	public class GMStringTrack_View : GMParameterTrack_View
	{
		/// <summary>
		/// Null when the wrapped object is not a string-track model.
		/// </summary>
		private GMStringTrack_Model objectModel { get { return m_pObject as GMStringTrack_Model; } }

		/// <summary>
		/// Ties this view to the string-track model type.
		/// </summary>
		internal override Type ModelType { get { return typeof(GMStringTrack_Model); } }

		// Hierarchy
		public Type parentType { get { return typeof(GMParameterTrack_View); } }
		/// <summary>
		/// Returns this view typed as the base view.
		/// </summary>
		public GMParameterTrack_View parent { get { return this; } }

			// Properties
		public KeyframeStore<StringKeyframe> keyframes { get { return objectModel.keyframes; } }

		// Constructors and Destructors

		public GMStringTrack_View(GMStringTrack_Model _model) : base(_model) { }

		/// <summary>
		/// Narrows the base clone to the string-track view type.
		/// </summary>
		public GMStringTrack_View Clone() { return (GMStringTrack_View)base.Clone(); }

		// Hook Methods

		public override object getValue(int _channel, float _key, float _length, object _default) { return objectModel.getValue(_channel, _key, _length, _default); }
	}
}




// ------------------------------ MODEL ---------------------------------------


namespace SolbeTec.MVCFormat
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;
	using System.Reflection;
	using SolbeTec;
	using SolbeTec.Core;
	using SolbeTec.Inspector;
	using SolbeTec.MVC;
	using SolbeTec.MVC.Sequences;

	/// <summary>
	/// Model of a track whose keys carry Guid values. It mirrors the string track, differing only
	/// in keyframe type, names and the value it returns.
	/// </summary>
	[DataContract]
	public class GMGuidTrack_Model : GMParameterTrack_Model
	{
		/// <summary>
		/// Parsed again on each read, and hides the base version instead of overriding it.
		/// </summary>
		internal static new MVCVersion LatestMVCVersion { get { return MVCVersion.Parse("1.0"); } }

		// Member Controller and Views
		new public GMGuidTrack_Controller controller { get { if (m_controller == null) { CreateController(); } return m_controller as GMGuidTrack_Controller; } }
		/// <summary>
		/// The view is created on first read and then cached, as with the controller property above
		/// it.
		/// </summary>
		new public GMGuidTrack_View view { get { if (m_view == null) { CreateView(); } return m_view as GMGuidTrack_View; } }

		// Hierarchy


		public Type parentType { get { return typeof(GMParameterTrack_Model); } }

		/// <summary>
		/// Returns this object typed as the base model.
		/// </summary>
		public GMParameterTrack_Model parent { get { return this; } }


		// Properties


		//! This track's keyframe data.
		[DataMember]
		public KeyframeStore<GuidKeyframe> keyframes { get { return (KeyframeStore<GuidKeyframe>)GetConfigProperty("keyframes", m_keyframes); } set { if (!m_locked && !m_deleted) { this.SetConfigProperty("keyframes", value, ref m_keyframes); Throw_OnChange("keyframes"); } } }
		/// <summary>
		/// Backing field that Copy and OverwriteWithModel read and compare by reference.
		/// </summary>
		private KeyframeStore<GuidKeyframe> m_keyframes;


		// Constructors and Destructors

		public GMGuidTrack_Model() { m_modelName = "GMGuidTrack"; m_mvcversion = LatestMVCVersion; displayName = "Track_Resource"; keyframes = new KeyframeStore<GuidKeyframe>(); }
		/// <summary>
		/// Sets the identity fields and starts with an empty store assigned through the setter, as
		/// the parameterless constructor does.
		/// </summary>
		public GMGuidTrack_Model(Guid _id, ModelManager _pModelManager) : base(_id, _pModelManager) { m_modelName = "GMGuidTrack"; m_mvcversion = LatestMVCVersion; displayName = "Track_Resource"; keyframes = new KeyframeStore<GuidKeyframe>(); }
		/// <summary>
		/// Clone constructor: only the model name is set here. The version and keyframes come from
		/// the base constructor.
		/// </summary>
		public GMGuidTrack_Model(Guid _id, ModelManager _pModelManager, GMGuidTrack_Model _cloneModel) : base(_id, _pModelManager, _cloneModel) { m_modelName = "GMGuidTrack"; }

		// Methods

		public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
		{
			// The base copy runs before the keyframe store is replaced.
			base.Copy(_copyModel, _sendEvents);
			GMGuidTrack_Model pModel = _copyModel as GMGuidTrack_Model;
			// Builds a separate store from the source's store when the reference differs. The
			// setter raises one change event, and _sendEvents adds another.
			if (pModel != null) { if (m_keyframes != pModel.m_keyframes) { keyframes = new KeyframeStore<GuidKeyframe>(pModel.m_keyframes); if (_sendEvents) { Throw_OnChange("keyframes"); } } }

			// Runs whether or not the source was a Guid track.
			GMTracks.PostCloneBaseTrack(this, getKeyframeStore());
		}

		/// <summary>
		/// Shares the source's store directly and only records the change, skipping lock checks and
		/// events.
		/// </summary>
		internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
		{
			base.OverwriteWithModel(_copyModel, _changeList);
			GMGuidTrack_Model pModel = _copyModel as GMGuidTrack_Model;
			// After this both models hold the same store object.
			if (pModel != null) { if (m_keyframes != pModel.m_keyframes) { m_keyframes = pModel.m_keyframes; _changeList.Add(new ModelPropertyChange(this, "keyframes")); } }

		}

		/// <summary>
		/// Adds no sub-models beyond those the base reports.
		/// </summary>
		public override List<ModelBase> AllSubMVCModels()
		{
			List<ModelBase> subModels = base.AllSubMVCModels();

			return subModels;
		}

		/// <summary>
		/// The controller is made through CreateAccess and cached by the lazy property.
		/// </summary>
		protected override void CreateController() { m_controller = CreateAccess(typeof(GMGuidTrack_Controller)); }
		/// <summary>
		/// The view is made through CreateAccess and cached by the lazy property.
		/// </summary>
		protected override void CreateView() { m_view = CreateAccess(typeof(GMGuidTrack_View)); }

		/// <summary>
		/// This and the following lifecycle overrides just call the base.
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

		internal override void PushConfig_Collections(string _configName)
		{
			base.PushConfig_Collections(_configName);
		}

		internal override void PopConfig_Collections()
		{
			base.PopConfig_Collections();
		}

		/// <summary>
		/// No extra config handling for this track.
		/// </summary>
		protected override void MVCConfigsFunction(MethodBase _method, object[] _params)
		{
		}
		/// <summary>
		/// No sub-model deltas to add.
		/// </summary>
		protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
		{
		}

		// Clone

		public GMGuidTrack_Model Clone() { return (GMGuidTrack_Model)base.Clone(); }


		// Hook Methods

		public override bool supportsKeyframe(Type _keyframeType) { return _keyframeType == typeof(GuidKeyframe); }
		/// <summary>
		/// Reads through the keyframes getter and GetConfigProperty.
		/// </summary>
		public override IKeyframeStore getKeyframeStore() { return keyframes; }
		/// <summary>
		/// Returns an empty store of Guid keyframes, the one type supportsKeyframe accepts.
		/// </summary>
		public override IKeyframeStore createEmptyKeyframeStore() { return new KeyframeStore<GuidKeyframe>(); }
		/// <summary>
		/// Throws InvalidCastException for a store of any other keyframe type. Writes are ignored
		/// when the model is locked or deleted.
		/// </summary>
		public override void setKeyframeStore(IKeyframeStore _store) { keyframes = (KeyframeStore<GuidKeyframe>)_store; }
		/// <summary>
		/// Returns null, so this track provides no custom dope-sheet key.
		/// </summary>
		public override SequenceDopeSheetKey getDopeSheetKey(SequenceDopeSheet dopesheet, IKeyframe keyframe) { return null; }
		/// <summary>
		/// Step lookup that returns the Guid of the key at or before _key, or _default when there
		/// is no such key or the key lacks the channel.
		/// </summary>
		public override object getValue(int _channel, float _key, float _length, object _default)
		{
			// Finds the keyframe at or before _key using the base class's lookup.
			IKeyframe pKeyframe = getThisOrPreviousKeyframe(_key);
			// Falls back to _default when no key is at or before _key.
			if (pKeyframe == null) return _default;
			// A key without the requested channel also yields _default.
			if (!pKeyframe.HasChannel(_channel)) return _default;
			// Casts the channel value to GuidKeyframe before reading it.
			return ((GuidKeyframe)pKeyframe.GetValue(_channel)).Guid;
		}
	}
}




// ------------------------------ CONTROLLER ------------------------------------


namespace SolbeTec.MVCFormat
{
	using System;
	using System.Collections.Generic;
	using SolbeTec.Core;
	using SolbeTec.MVC;

	using SolbeTec.MVC.Sequences;

	/// <summary>
	/// Makes the Guid track visible to the inspector under the given name.
	/// </summary>
	[Inspectable("GMGuidTrack", null, 3284, IsLocalised = false)]
	public class GMGuidTrack_Controller : GMParameterTrack_Controller
	{
		/// <summary>
		/// Null when the wrapped model is of another type.
		/// </summary>
		private GMGuidTrack_Model objectModel { get { return m_pObject as GMGuidTrack_Model; } }

		/// <summary>
		/// Ties this controller to the Guid-track model type.
		/// </summary>
		internal override Type ModelType { get { return typeof(GMGuidTrack_Model); } }

		// View
		new public GMGuidTrack_View view { get { return m_pObject.view as GMGuidTrack_View; } }

		// Hierarchy
		public Type parentType { get { return typeof(GMParameterTrack_Controller); } }
		/// <summary>
		/// Returns this controller typed as the base controller.
		/// </summary>
		public GMParameterTrack_Controller parent { get { return this; } }

		// Properties
		[Inspectable("keyframes", "Inspector_Tooltip_keyframes", 3313, IsLocalised = false)]
		public SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.GuidKeyframe> keyframes { get { return objectModel.keyframes; } set { if (!objectModel.locked) { objectModel.keyframes = value; } } }

		// Constructors and Destructors

		public GMGuidTrack_Controller(GMGuidTrack_Model _model) : base(_model) { }


		// Clone

		public GMGuidTrack_Controller Clone() { return (GMGuidTrack_Controller)base.Clone(); }


		// Hook Methods

		public override bool supportsKeyframe(Type _keyframeType) { return objectModel.supportsKeyframe(_keyframeType); }
		/// <summary>
		/// Every hook below forwards to the Guid-track model unchanged.
		/// </summary>
		public override IKeyframeStore getKeyframeStore() { return objectModel.getKeyframeStore(); }
		/// <summary>
		/// Forwarded, so the new store holds Guid keyframes.
		/// </summary>
		public override IKeyframeStore createEmptyKeyframeStore() { return objectModel.createEmptyKeyframeStore(); }
		/// <summary>
		/// Relies on the model's setter to ignore writes on a locked or deleted model.
		/// </summary>
		public override void setKeyframeStore(IKeyframeStore _store) { objectModel.setKeyframeStore(_store); }
		/// <summary>
		/// Returns the model's result, which is null here.
		/// </summary>
		public override SequenceDopeSheetKey getDopeSheetKey(SequenceDopeSheet dopesheet, IKeyframe keyframe) { return objectModel.getDopeSheetKey(dopesheet, keyframe); }
		/// <summary>
		/// Returns the model's step lookup.
		/// </summary>
		public override object getValue(int _channel, float _key, float _length, object _default) { return objectModel.getValue(_channel, _key, _length, _default); }
	}
}




// ------------------------------ VIEW ---------------------------------------
namespace SolbeTec.MVCFormat
{
	/// <summary>
	/// Read-only view of a Guid track.
	/// </summary>
	public class GMGuidTrack_View : GMParameterTrack_View
	{
		/// <summary>
		/// Null when the wrapped model is of another type.
		/// </summary>
		private GMGuidTrack_Model objectModel { get { return m_pObject as GMGuidTrack_Model; } }

		/// <summary>
		/// Ties this view to the Guid-track model type.
		/// </summary>
		internal override Type ModelType { get { return typeof(GMGuidTrack_Model); } }

		// Hierarchy
		public Type parentType { get { return typeof(GMParameterTrack_View); } }
		/// <summary>
		/// Returns this view typed as the base view.
		/// </summary>
		public GMParameterTrack_View parent { get { return this; } }

			// Properties
		public KeyframeStore<GuidKeyframe> keyframes { get { return objectModel.keyframes; } }

		// Constructors and Destructors

		public GMGuidTrack_View(GMGuidTrack_Model _model) : base(_model) { }

		/// <summary>
		/// Narrows the base clone to the Guid-track view type.
		/// </summary>
		public GMGuidTrack_View Clone() { return (GMGuidTrack_View)base.Clone(); }

		// Hook Methods

		public override object getValue(int _channel, float _key, float _length, object _default) { return objectModel.getValue(_channel, _key, _length, _default); }
	}
}




// ------------------------------ MODEL ---------------------------------------


namespace SolbeTec.MVCFormat
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;
	using System.Reflection;
	using SolbeTec;
	using SolbeTec.Core;
	using SolbeTec.Core.Utils;
	using SolbeTec.Inspector;
	using SolbeTec.MVC;
	using SolbeTec.MVC.Sequences;

	/// <summary>
	/// Model of a colour track. Unlike the string and Guid tracks, its lookup can blend two
	/// neighbouring keys, depending on the track's interpolation setting.
	/// </summary>
	[DataContract]
	public class GMColorTrack_Model : GMParameterTrack_Model
	{
		/// <summary>
		/// Parsed again on each read, and hides the base version instead of overriding it.
		/// </summary>
		internal static new MVCVersion LatestMVCVersion { get { return MVCVersion.Parse("1.0"); } }

		// Member Controller and Views
		new public GMColorTrack_Controller controller { get { if (m_controller == null) { CreateController(); } return m_controller as GMColorTrack_Controller; } }
		/// <summary>
		/// Created on the first read and then cached, as with the controller.
		/// </summary>
		new public GMColorTrack_View view { get { if (m_view == null) { CreateView(); } return m_view as GMColorTrack_View; } }

		// Hierarchy


		public Type parentType { get { return typeof(GMParameterTrack_Model); } }

		/// <summary>
		/// Returns this object typed as the base model.
		/// </summary>
		public GMParameterTrack_Model parent { get { return this; } }


		// Properties


		//! This track's keyframe data.
		[DataMember]
		public KeyframeStore<ColorKeyframe> keyframes { get { return (KeyframeStore<ColorKeyframe>)GetConfigProperty("keyframes", m_keyframes); } set { if (!m_locked && !m_deleted) { this.SetConfigProperty("keyframes", value, ref m_keyframes); Throw_OnChange("keyframes"); } } }
		/// <summary>
		/// Backing field. interpolateKeys reads it directly instead of going through
		/// GetConfigProperty.
		/// </summary>
		private KeyframeStore<ColorKeyframe> m_keyframes;


		// Constructors and Destructors

		public GMColorTrack_Model() { m_modelName = "GMColorTrack"; m_mvcversion = LatestMVCVersion; displayName = "Track_Color"; keyframes = new KeyframeStore<ColorKeyframe>(); }
		/// <summary>
		/// Starts each new colour track with an empty store assigned through the setter.
		/// </summary>
		public GMColorTrack_Model(Guid _id, ModelManager _pModelManager) : base(_id, _pModelManager) { m_modelName = "GMColorTrack"; m_mvcversion = LatestMVCVersion; displayName = "Track_Color"; keyframes = new KeyframeStore<ColorKeyframe>(); }
		/// <summary>
		/// Clone constructor that sets only the model name.
		/// </summary>
		public GMColorTrack_Model(Guid _id, ModelManager _pModelManager, GMColorTrack_Model _cloneModel) : base(_id, _pModelManager, _cloneModel) { m_modelName = "GMColorTrack"; }

		// Methods

		public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
		{
			// The base copy runs first.
			base.Copy(_copyModel, _sendEvents);
			GMColorTrack_Model pModel = _copyModel as GMColorTrack_Model;
			// Builds a separate store from the source's store when the reference differs. With
			// _sendEvents true, keyframes is reported twice: once by the setter and once here.
			if (pModel != null) { if (m_keyframes != pModel.m_keyframes) { keyframes = new KeyframeStore<ColorKeyframe>(pModel.m_keyframes); if (_sendEvents) { Throw_OnChange("keyframes"); } } }

			// Runs whether or not the source was a colour track.
			GMTracks.PostCloneBaseTrack(this, getKeyframeStore());
		}

		/// <summary>
		/// Takes the source's store reference directly and only records the change, skipping lock
		/// checks and events.
		/// </summary>
		internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
		{
			base.OverwriteWithModel(_copyModel, _changeList);
			GMColorTrack_Model pModel = _copyModel as GMColorTrack_Model;
			// After this both models share one store object.
			if (pModel != null) { if (m_keyframes != pModel.m_keyframes) { m_keyframes = pModel.m_keyframes; _changeList.Add(new ModelPropertyChange(this, "keyframes")); } }

		}

		/// <summary>
		/// Adds no sub-models beyond the base list.
		/// </summary>
		public override List<ModelBase> AllSubMVCModels()
		{
			List<ModelBase> subModels = base.AllSubMVCModels();

			return subModels;
		}

		/// <summary>
		/// The controller is made through CreateAccess and cached.
		/// </summary>
		protected override void CreateController() { m_controller = CreateAccess(typeof(GMColorTrack_Controller)); }
		/// <summary>
		/// The view is made through CreateAccess and cached.
		/// </summary>
		protected override void CreateView() { m_view = CreateAccess(typeof(GMColorTrack_View)); }

		/// <summary>
		/// This and the following overrides just call the base.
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

		internal override void PushConfig_Collections(string _configName)
		{
			base.PushConfig_Collections(_configName);
		}

		internal override void PopConfig_Collections()
		{
			base.PopConfig_Collections();
		}

		/// <summary>
		/// No extra config handling.
		/// </summary>
		protected override void MVCConfigsFunction(MethodBase _method, object[] _params)
		{
		}
		/// <summary>
		/// No sub-model deltas.
		/// </summary>
		protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
		{
		}

		// Clone

		public GMColorTrack_Model Clone() { return (GMColorTrack_Model)base.Clone(); }


		// Hook Methods

		public override bool supportsKeyframe(Type _keyframeType) { return _keyframeType == typeof(ColorKeyframe); }
		/// <summary>
		/// Reads through the keyframes getter.
		/// </summary>
		public override IKeyframeStore getKeyframeStore() { return keyframes; }
		/// <summary>
		/// Returns an empty store of colour keyframes.
		/// </summary>
		public override IKeyframeStore createEmptyKeyframeStore() { return new KeyframeStore<ColorKeyframe>(); }
		/// <summary>
		/// Throws InvalidCastException for a store of any other keyframe type.
		/// </summary>
		public override void setKeyframeStore(IKeyframeStore _store) { keyframes = (KeyframeStore<ColorKeyframe>)_store; }

		/// <summary>
		/// Finds the key at or before _key that carries the channel, then returns its colour or
		/// blends it with the next key, depending on the interpolation mode. _length is not used.
		/// </summary>
		public Colour interpolateKeys(int _channel, float _key, float _length, Colour _default, bool _onlyIfEnabled)
		{
			// When _onlyIfEnabled is set, a track with the Disable tag returns _default without
			// reading any keys.
			if ((_onlyIfEnabled) && (hasTag((int)eBuiltinTag.Disable))) return _default;
			List<Keyframe<ColorKeyframe>> keys = m_keyframes.Keyframes;
			// A null or empty key list gives _default, which also keeps the index arithmetic below
			// from touching an empty list.
			if (keys == null || keys.Count == 0) return _default;

			int minIndex = 0;
			// maxIndex is one past the last key, so the search range is half-open. With a single
			// key, index starts at 0, equals minIndex, and the loop is skipped.
			int maxIndex = keys.Count;
			int index = (minIndex + maxIndex) >> 1;
			// The search finds the last key at or before _key, then steps back to the nearest key
			// that has the channel; every key moves a bound by its time, so the loop stops once
			// the bounds close in. Example: four keys at 0, 10, 20, 30, all with the channel, _key =
			// 15: index 2 (key 20 > 15, max = 2), then 1 (key 10 <= 15, min = 1), then 1 again, so
			// the loop ends on the key at 10.
			while (index != minIndex)
			{
				// Both branches apply the same time comparison, so the channel check does not
				// change which bound moves.
				if (keys[index].HasChannel(_channel))
				{
					if (keys[index].Key > _key) maxIndex = index;
					else minIndex = index;
				}
				else if (keys[index].Key > _key) maxIndex = index;
				else minIndex = index;
				// A right shift by one halves the sum, rounding down for the non-negative indices
				// used here.
				index = (minIndex + maxIndex) >> 1;
			}
			while ((index > 0) && !keys[index].HasChannel(_channel)) index--;

			// The null-conditional returns null when GetValue gives nothing, and that case is
			// handled just below.
			Colour c1 = (keys[index].GetValue(_channel))?.Color;
			// No colour on the chosen key means the caller's default is used.
			if (c1 == null) { return _default; }

			// The interpolation setting comes from the base track.
			switch (interpolation)
			{
				// Step mode holds the colour of the found key until the next key.
				case eInterpolationMode.None:
					return c1;
				case eInterpolationMode.Linear:
					// There is no next key to blend with past the last key, or before the first
					// key when _key is earlier than it. Example: keys at 10 and 20, _key 5: the
					// search ends on index 0, key 10 is later than 5, so c1 is returned.
					if ((index == keys.Count - 1) || ((index == 0) && (keys[0].Key > _key))) { return c1; }

					// Fraction of the way from this key to the next. Example: keys at 10 and 20,
					// _key 12 gives (10 - 12) / (10 - 20) = 0.2.
					float fAlpha = (keys[index].Key - _key) / (keys[index].Key - keys[index + 1].Key);
					// If the next key yields no colour, the caller's default is blended in
					// instead.
					Colour c2 = keys[index + 1].GetValue(_channel)?.Color ?? _default;
					// Blends using Colour's scale and add operators. With alpha 0.2 the result is
					// 80 percent c1 and 20 percent c2.
					return (c1 * (1.0f - fAlpha)) + (c2 * fAlpha);
				// Any other interpolation mode returns _default.
				default:
					return _default;
			}
		}



		/// <summary>
		/// Returns null, so colour tracks supply no custom dope-sheet key.
		/// </summary>
		public override SequenceDopeSheetKey getDopeSheetKey(SequenceDopeSheet dopesheet, IKeyframe keyframe) { return null; }
		/// <summary>
		/// Casts _default to Colour and always passes true, so a disabled track returns the
		/// default.
		/// </summary>
		public override object getValue(int _channel, float _key, float _length, object _default) { return interpolateKeys(_channel, _key, _length, (Colour)_default, true); }
		/// <summary>
		/// Gives the same result as getValue, because both call interpolateKeys with the same
		/// arguments.
		/// </summary>
		public override object getValueWithoutBaseValue(int _channel, float _key, float _length, object _default) { return interpolateKeys(_channel, _key, _length, (Colour)_default, true); }
	}
}




// ------------------------------ CONTROLLER ------------------------------------


namespace SolbeTec.MVCFormat
{
	using System;
	using System.Collections.Generic;
	using SolbeTec.Core;
	using SolbeTec.Core.Utils;
	using SolbeTec.MVC;

	using SolbeTec.MVC.Sequences;

	/// <summary>
	/// Makes the colour track visible to the inspector under the given name.
	/// </summary>
	[Inspectable("GMColorTrack", null, 3692, IsLocalised = false)]
	public class GMColorTrack_Controller : GMParameterTrack_Controller
	{
		/// <summary>
		/// Null when the wrapped model is of another type.
		/// </summary>
		private GMColorTrack_Model objectModel { get { return m_pObject as GMColorTrack_Model; } }

		/// <summary>
		/// Ties this controller to the colour-track model type.
		/// </summary>
		internal override Type ModelType { get { return typeof(GMColorTrack_Model); } }

		// View
		new public GMColorTrack_View view { get { return m_pObject.view as GMColorTrack_View; } }

		// Hierarchy
		public Type parentType { get { return typeof(GMParameterTrack_Controller); } }
		/// <summary>
		/// Returns this controller typed as the base controller.
		/// </summary>
		public GMParameterTrack_Controller parent { get { return this; } }

		// Properties
		[Inspectable("keyframes", "Inspector_Tooltip_keyframes", 3721, IsLocalised = false)]
		public SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.ColorKeyframe> keyframes { get { return objectModel.keyframes; } set { if (!objectModel.locked) { objectModel.keyframes = value; } } }

		// Constructors and Destructors

		public GMColorTrack_Controller(GMColorTrack_Model _model) : base(_model) { }


		// Clone

		public GMColorTrack_Controller Clone() { return (GMColorTrack_Controller)base.Clone(); }


		// Hook Methods

		public override bool supportsKeyframe(Type _keyframeType) { return objectModel.supportsKeyframe(_keyframeType); }
		/// <summary>
		/// The hooks below forward to the colour-track model.
		/// </summary>
		public override SolbeTec.MVC.Sequences.IKeyframeStore getKeyframeStore() { return objectModel.getKeyframeStore(); }
		/// <summary>
		/// Forwarded, so the new store holds colour keyframes.
		/// </summary>
		public override SolbeTec.MVC.Sequences.IKeyframeStore createEmptyKeyframeStore() { return objectModel.createEmptyKeyframeStore(); }
		/// <summary>
		/// Relies on the model's setter to ignore writes on a locked or deleted model.
		/// </summary>
		public override void setKeyframeStore(SolbeTec.MVC.Sequences.IKeyframeStore _store) { objectModel.setKeyframeStore(_store); }
		/// <summary>
		/// Unlike getValue, this lets the caller choose _onlyIfEnabled, so a disabled track can
		/// still be sampled by passing false.
		/// </summary>
		public Colour interpolateKeys(int _channel, float _key, float _length, Colour _default, bool _onlyIfEnabled) { return objectModel.interpolateKeys(_channel, _key, _length, _default, _onlyIfEnabled); }
		/// <summary>
		/// Returns the model's result, which is null here.
		/// </summary>
		public override SequenceDopeSheetKey getDopeSheetKey(SequenceDopeSheet dopesheet, IKeyframe keyframe) { return objectModel.getDopeSheetKey(dopesheet, keyframe); }
		/// <summary>
		/// Returns the model's colour lookup, with the Disable tag respected.
		/// </summary>
		public override object getValue(int _channel, float _key, float _length, object _default) { return objectModel.getValue(_channel, _key, _length, _default); }
		/// <summary>
		/// Forwards to the model, where it gives the same result as getValue.
		/// </summary>
		public override object getValueWithoutBaseValue(int _channel, float _key, float _length, object _default) { return objectModel.getValueWithoutBaseValue(_channel, _key, _length, _default); }
	}
}




// ------------------------------ VIEW ---------------------------------------
namespace SolbeTec.MVCFormat
{
	/// <summary>
	/// Read-only view of a colour track. Both value hooks go through the model's interpolation.
	/// </summary>
	public class GMColorTrack_View : GMParameterTrack_View
	{
		/// <summary>
		/// Null when the wrapped model is of another type.
		/// </summary>
		private GMColorTrack_Model objectModel { get { return m_pObject as GMColorTrack_Model; } }

		/// <summary>
		/// Ties this view to the colour-track model type.
		/// </summary>
		internal override Type ModelType { get { return typeof(GMColorTrack_Model); } }

		// Hierarchy
		public Type parentType { get { return typeof(GMParameterTrack_View); } }
		/// <summary>
		/// Returns this view typed as the base view.
		/// </summary>
		public GMParameterTrack_View parent { get { return this; } }

			// Properties
		public KeyframeStore<ColorKeyframe> keyframes { get { return objectModel.keyframes; } }

		// Constructors and Destructors

		public GMColorTrack_View(GMColorTrack_Model _model) : base(_model) { }

		/// <summary>
		/// Narrows the base clone to the colour-track view type.
		/// </summary>
		public GMColorTrack_View Clone() { return (GMColorTrack_View)base.Clone(); }

		// Hook Methods

		public override object getValue(int _channel, float _key, float _length, object _default) { return objectModel.getValue(_channel, _key, _length, _default); }
		/// <summary>
		/// Gives the same result as this view's getValue, since the model handles both the same
		/// way.
		/// </summary>
		public override object getValueWithoutBaseValue(int _channel, float _key, float _length, object _default) { return objectModel.getValueWithoutBaseValue(_channel, _key, _length, _default); }
	}
}
