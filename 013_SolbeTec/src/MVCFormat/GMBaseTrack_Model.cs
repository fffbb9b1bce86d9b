using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SolbeTec.MVC;
using SolbeTec.MVC.Sequences;

namespace SolbeTec.MVCFormat
{
	/// <summary>Model class.</summary>
	[DataContract, KnownType("SerializationTypes")]
	public class GMBaseTrack_Model : ModelBase

	{
		private IDictionary<string, GMBaseTrack_Model>	trackLookup;
		private IDictionary<int, ITag>					tagLookup;
		private GMSequence_Model						m_parentSequence;
		private List<ModelBase>							m_ownedResourceModels;
		private string									m_displayName;
		/// <summary>
		/// Defaults used until a name is assigned. -2 is the hash value stored for a null name.
		/// </summary>
		private string									m_name							= "variable";
		private int										m_nameHashCode					= -2;
		private eBuiltinTrack							m_builtinName;
		private eTrackTraits							m_traits;
		private eInterpolationMode						m_interpolation					= eInterpolationMode.Linear;
		private List<ITag>								m_tags;
		private bool									m_allowChildren;
		private bool									m_allowParameters;
		private bool									m_allowReorder					= true;
		private GMBaseTrack_Controller					m_parentTrack;
		private List<GMBaseTrack_Model>					m_tracks;
		private List<GMEvent_Model>						m_events;
		private bool									m_hasCanvasElement;
		private bool									m_isCanvasElementPersistent;
		private bool									m_isCanvasElementActive;

		/// <summary>Latest version number for the model YAML format.</summary>
		internal static MVCVersion		LatestMVCVersion  => MVCVersion.Parse("1.0");

		/// <summary>Accessor for the model's controller.</summary>
		public GMBaseTrack_Controller				controller						{ get { if (m_controller == null) {	CreateController();	} return m_controller as GMBaseTrack_Controller; } }

		/// <summary>Accessor for the model's view.</summary>
		public GMBaseTrack_View						view							{ get { if (m_view == null) {			CreateView();		} return m_view as GMBaseTrack_View; } }

		/// <summary>Property accessor for the parent type.</summary>
		public Type parentType
		{
			// Always ModelBase, whatever the concrete track type.
			get { return typeof(ModelBase); }
		}
		/// <summary>Property accessor for the parent object.</summary>
		public ModelBase parent
		{
			// The model acts as its own parent object.
			get { return this; }
		}

		/// <summary>Property accessor for 'parentSequence'. 'ReadOnly' means setter will do nothing if the model is locked.</summary>
		public GMSequence_Model					parentSequence						{ get																								{ return m_parentSequence; } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, parentSequence))		{ m_parentSequence										= value;	Dirty = true; } } }
		/// <summary>Property accessor for 'ownedResourceModels'. 'ReadOnly' means setter will do nothing if the model is locked.</summary>
		[DataMember]
		public List<ModelBase>					ownedResourceModels					{ get { return									  (List<MVC.ModelBase>)GetConfigProperty	  ("ownedResourceModels"							, m_ownedResourceModels); } set { if (!m_locked && !m_deleted)																				{ SetConfigProperty	  (                      "ownedResourceModels"		, value, ref m_ownedResourceModels); } } }
		/// <summary>Property accessor for 'displayName'. 'PropertyChange' means OnChange will be called if the value changes.</summary>
		public string							displayName							{ get 																							{ return (string)GetConfigProperty		  ("displayName"									, m_displayName); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, displayName))				{ SetConfigProperty		  (						"displayName"				, value, ref m_displayName);																Throw_OnChange("displayName"); } } }
		/// <summary>Property accessor for 'name'. 'PropertyChange' means OnChange will be called if the value changes.</summary>
		[DataMember]
		public string							name								{ get																							{ return (string)GetConfigProperty		  ("name"											, m_name); } set { if (!m_locked && !m_deleted) 																	{ SetConfigProperty		  (                      "name"					, value, ref m_name);  nameHashCode = value != null ? value.GetHashCode() : -2;	 displayName = builtinName == eBuiltinTrack.UserDefined && !string.IsNullOrEmpty(value) ? value : TrackNames.GetLocalisedTrackName(builtinName);	builtinName = TrackNames.GetBuiltinTrackFromName(value); Throw_OnChange("name"); } } }
		/// <summary>Property accessor for 'nameHashCode'. 'PropertyChange' means OnChange will be called if the value changes.</summary>
		public int								nameHashCode						{ get																							{ return (int)GetConfigProperty			  ("nameHashCode"									, m_nameHashCode); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, nameHashCode))			{ SetConfigProperty		  (						"nameHashCode"				, value, ref m_nameHashCode);																Throw_OnChange("nameHashCode"); } } }
		/// <summary>Property accessor for 'builtinName'. 'PropertyChange' means OnChange will be called if the value changes.</summary>
		[DataMember]
		public eBuiltinTrack					builtinName							{ get 																							{ return (eBuiltinTrack)GetConfigProperty ("builtinName"									, m_builtinName); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, builtinName)) 			{ SetConfigProperty		  (						"builtinName"				, value, ref m_builtinName); displayName = value == eBuiltinTrack.UserDefined && !string.IsNullOrEmpty(name) ? name : TrackNames.GetLocalisedTrackName(value);													Throw_OnChange("builtinName"); } } }
		/// <summary>Property accessor for 'traits'. 'PropertyChange' means OnChange will be called if the value changes.</summary>
		[DataMember]
		public eTrackTraits						traits								{ get 																							{ return (eTrackTraits)GetConfigProperty  ("traits"										, m_traits); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, traits))						{ SetConfigProperty		  (						"traits"					, value, ref m_traits);																		Throw_OnChange("traits"); } } }
		/// <summary>Property accessor for 'interpolation'. 'PropertyChange' means OnChange will be called if the value changes.</summary>
		[DataMember]
		public eInterpolationMode				interpolation						{ get																							{ return (eInterpolationMode)GetConfigProperty ("interpolation"							, m_interpolation); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, interpolation)) 	{ SetConfigProperty		  (						"interpolation"				, value, ref m_interpolation);																Throw_OnChange("interpolation"); } } }
		/// <summary>Property accessor for 'tags'.</summary>
		[DataMember]
		public List<ITag>						tags								{ get																							{ return m_tags; } set { if (!m_locked && !m_deleted) { tagLookup = null; m_tags = value;  EnsureTagsLookup(); Dirty = true;																					Throw_OnChange("tags"); } } }
		/// <summary>Property accessor for 'allowChildren'. 'PropertyChange' means OnChange will be called if the value changes. 'Virtual' means sub classes can override this property.</summary>
		public virtual bool						allowChildren						{ get { return true; }																					set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, allowChildren))	{ SetConfigProperty		  (						"allowChildren"				, value, ref m_allowChildren);																Throw_OnChange("allowChildren"); } } }
		/// <summary>Property accessor for 'allowParameters'. 'PropertyChange' means OnChange will be called if the value changes. 'Virtual' means sub classes can override this property.</summary>
		public virtual bool						allowParameters						{ get { return true; }																					set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, allowParameters))	{ SetConfigProperty		  (						"allowParameters"			, value, ref m_allowParameters);															Throw_OnChange("allowParameters"); } } }
		/// <summary>Property accessor for 'allowReorder'. 'PropertyChange' means OnChange will be called if the value changes.</summary>
		[DataMember]
		public bool								allowReorder						{ get 																							{ return (bool)GetConfigProperty ("allowReorder"											, m_allowReorder); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, allowReorder)) 			{ SetConfigProperty		  (						"allowReorder"				, value, ref m_allowReorder);																Throw_OnChange("allowReorder"); } } }

		/// <summary>Property accessor for 'parentTrack'. 'ReadOnly' means setter will do nothing if the model is locked.</summary>
		public GMBaseTrack_Controller 					parentTrack 						{ get 																							{ return (GMBaseTrack_Controller)GetConfigProperty      					("parentTrack"		 				, m_parentTrack); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, parentTrack)) 					{ m_parentTrack = value; } } }

		/// <summary>Delegate callback for 'parentTrackChanged'.</summary>
		private void parentTrackChanged(object _sender, string _property)							{ if (!m_deleted) { Throw_OnChange("parentTrack." + _property); } }
		/// <summary>Delegate callback for 'parentTrackDeleted'.</summary>
		private void parentTrackDeleted(object _sender)												{ parentTrack = null; }
		/// <summary>Property accessor for 'tracks'. 'ReadOnly' means setter will do nothing if the model is locked.</summary>
		[DataMember]
		public List<GMBaseTrack_Model>				tracks								{ get 																							{ return m_tracks; } set { if (!m_locked && !m_deleted) { trackLookup?.Clear(); if (m_tracks != null) { for (int ii=0;ii<m_tracks.Count;ii++) { m_tracks[ii].parentTrack = null; } } m_tracks = value; GMBaseTrack_Controller pThis = controller; if (m_tracks != null) { if (trackLookup == null) { trackLookup = new Dictionary<string, GMBaseTrack_Model>(m_tracks.Count); } for (int ii=0;ii<m_tracks.Count;ii++) { m_tracks[ii].parentTrack = pThis; trackLookup[m_tracks[ii].name ?? ""] = m_tracks[ii]; } } Dirty = true; Throw_OnChange("tracks"); } } }
		/// <summary>Property accessor for 'events'. 'ReadOnly' means setter will do nothing if the model is locked.</summary>
		[DataMember]
		public List<GMEvent_Model>						events						  		{ get 																							{ return m_events; } set { if (!m_locked && !m_deleted) { m_events = value; Dirty = true;																					Throw_OnChange("events"); } } }

		/// <summary>Property accessor for 'hasCanvasElement'. 'PropertyChange' means OnChange will be called if the value changes. 'Virtual' means sub classes can override this property.</summary>
		public virtual bool						hasCanvasElement					{ get { return false; }																					set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, hasCanvasElement))			{ SetConfigProperty		  (					 "hasCanvasElement"				, value, ref m_hasCanvasElement);															Throw_OnChange("hasCanvasElement"); } } }
		/// <summary>Property accessor for 'isCanvasElementPersistent'. 'PropertyChange' means OnChange will be called if the value changes. 'Virtual' means sub classes can override this property.</summary>
		public virtual bool						isCanvasElementPersistent			{ get { return false; }																					set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, isCanvasElementPersistent))	{ SetConfigProperty		  (					 "isCanvasElementPersistent"	, value, ref m_isCanvasElementPersistent);													Throw_OnChange("isCanvasElementPersistent"); } } }
		/// <summary>Property accessor for 'isCanvasElementActive'. 'PropertyChange' means OnChange will be called if the value changes. 'Virtual' means sub classes can override this property.</summary>
		public virtual bool						isCanvasElementActive				{ get { return true; }																					set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, isCanvasElementActive))		{ SetConfigProperty		  (					 "isCanvasElementActive"		, value, ref m_isCanvasElementActive);														Throw_OnChange("isCanvasElementActive"); } } }

		/// <summary>Default constructor.</summary>
		public GMBaseTrack_Model()	: base()																	{ m_modelName = "GMBaseTrack"; m_mvcversion = LatestMVCVersion;												}
		/// <summary>Constructor with id.</summary>
		public GMBaseTrack_Model(Guid _id, ModelManager _pModelManager) : base(_id, _pModelManager)			{ m_modelName = "GMBaseTrack"; m_mvcversion = LatestMVCVersion;												}
		/// <summary>Constructor with id and model to clone.</summary>
		public GMBaseTrack_Model(Guid _id, ModelManager _pModelManager, GMBaseTrack_Model _cloneModel) : base(_id, _pModelManager, _cloneModel) { m_modelName = "GMBaseTrack";														   }

		/// <summary>Copy all the properties the given other model.</summary>
		public override void	Copy(ModelBase _copyModel, bool _sendEvents = true)
		{
			// The base state is copied first, so that this track's own fields and setters then
			// work on an up-to-date base model.
			base.		Copy(_copyModel, _sendEvents);
			GMBaseTrack_Model	other = _copyModel as GMBaseTrack_Model;
			if (other != null)
			{
				// Assigning the property to itself reruns the name setter, so nameHashCode,
				// displayName and builtinName are derived again from the copied name. Writing
				// m_name alone would leave them stale.
				if (m_name != other.m_name)																																														{ m_name																															= other.m_name;																														name									= name;					if (_sendEvents) { Throw_OnChange("name"); } }
				if (m_builtinName != other.m_builtinName)																																										{ m_builtinName 																													= other.m_builtinName;																												 											 if (_sendEvents) { Throw_OnChange("builtinName"); } }
				if (m_traits != other.m_traits)																																													{ m_traits 																															= other.m_traits;																													 											 if (_sendEvents) { Throw_OnChange("traits"); } }
				if (m_interpolation != other.m_interpolation)																																									{ m_interpolation																													= other.m_interpolation;																											 											 if (_sendEvents) { Throw_OnChange("interpolation"); } }
				// The tag list is a new list, but it still holds the other model's tag instances
				// until the deep clone below. The self-assignment runs the tags setter, which
				// rebuilds tagLookup, marks the model dirty and raises its own change event.
				m_tags = other.m_tags != null ? new List<ITag>(other.m_tags) : null;																																													 	 tags									= tags;					if (_sendEvents) { Throw_OnChange("tags"); }
				if (m_allowReorder != other.m_allowReorder)																																										 				{ m_allowReorder																													= other.m_allowReorder;																												 											 if (_sendEvents) { Throw_OnChange("allowReorder"); } }
				// Each child track is replaced by its own Clone, so the two models never share
				// child instances. The self-assignment then runs the tracks setter, which points
				// every child's parentTrack at this controller and rebuilds trackLookup by name.
				m_tracks = other.m_tracks != null ? new List<GMBaseTrack_Model>(other.m_tracks) : null; if (m_tracks != null) { List<GMBaseTrack_Model> clone = new(m_tracks); for (int ii = 0; ii < clone.Count; ii++) { m_tracks[ii]	= m_tracks[ii].Clone(); } }												 	 tracks									= tracks;				if (_sendEvents) { Throw_OnChange("tracks"); }
				// Events are cloned one by one, like tracks. No setter is rerun here, so Dirty is
				// not set by this step.
				m_events = other.m_events != null ? new List<GMEvent_Model>(other.m_events) : null;   if (m_events != null) { List<GMEvent_Model> clone = new(m_events); for (int ii = 0; ii < clone.Count; ii++) { m_events[ii] = m_events[ii].Clone(); } }																			 	if (_sendEvents) { Throw_OnChange("events"); }
			}
			// This runs even when _copyModel is not a GMBaseTrack_Model. Whatever tags the model
			// holds at this point are replaced by deep clones, so a copy never shares tag objects
			// with its source.
			List<ITag>							pTags = tags;
			if (pTags != null)
			{
				List<ITag>							resultTags = new(pTags.Count);
				foreach (ITag tag in pTags)
				{
					resultTags.Add(tag.DeepClone());
				}
				// Going through the setter rebuilds tagLookup for the cloned instances and marks
				// the model dirty.
				tags = resultTags;
			}
		}
		/// <summary>Partial copy all the properties the given other model (take the guid and links from the other). Create properly a partial version of the object, the non copied properties will be at their default values.</summary>
		internal override void	OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList) 
		{
			base.					OverwriteWithModel(_copyModel, _changeList);
			GMBaseTrack_Model	other = _copyModel as GMBaseTrack_Model;
			if (other != null)
			{
				// Fields are written directly, so no setter side effects run here. The derived
				// name fields are not recomputed; callers rely on the change list instead.
				if (m_name != other.m_name)																																																{ m_name																= other.m_name;															_changeList.Add(new ModelPropertyChange(this, "name"							)); }
				if (m_builtinName != other.m_builtinName)																																												{ m_builtinName 										= other.m_builtinName; 													_changeList.Add(new ModelPropertyChange(this, "builtinName"						)); }
				if (m_traits != other.m_traits)																																															{ m_traits 												= other.m_traits; 														_changeList.Add(new ModelPropertyChange(this, "traits"							)); }
				if (m_interpolation != other.m_interpolation)																																											{ m_interpolation 										= other.m_interpolation;														_changeList.Add(new ModelPropertyChange(this, "interpolation"					)); }
				// The tag list is always replaced and always reported as changed, with no equality
				// check.
				m_tags = other.m_tags != null ? new List<ITag>(other.m_tags) : null;																																										{ 																						_changeList.Add(new ModelPropertyChange(this, "tags"							)); }
				if (m_allowReorder != other.m_allowReorder)																																												{ m_allowReorder 										= other.m_allowReorder;															_changeList.Add(new ModelPropertyChange(this, "allowReorder"					)); }
				// Children are matched by id. A matched child is kept as the same instance and
				// overwritten in place, so existing references to it stay valid. An unmatched
				// child is taken over from other as is. Children missing from other are dropped. A
				// "tracks" change is recorded even when nothing differs.
				if (other.m_tracks == null)										{ m_tracks = null; }							else				{ List<GMBaseTrack_Model> newTracks = new (other.m_tracks.Count); foreach (GMBaseTrack_Model newModel in other.m_tracks)		{ GMBaseTrack_Model foundTracks = m_tracks?.Find(_model => _model.id == newModel.id); if (foundTracks != null) { foundTracks.OverwriteWithModel(newModel, _changeList); newTracks.Add(foundTracks); } else { newTracks.Add(newModel); } } m_tracks = newTracks; } 	_changeList.Add(new ModelPropertyChange(this, "tracks"));
				// Events follow the same id-matching rules as tracks.
				if (other.m_events == null)										{ m_events = null; }							else				{ List<GMEvent_Model> newEvents = new (other.m_events.Count); foreach (GMEvent_Model newModel in other.m_events)				{ GMEvent_Model foundEvents  = m_events?.Find (_model => _model.id == newModel.id); if (foundEvents  != null) { foundEvents.OverwriteWithModel (newModel, _changeList); newEvents.Add(foundEvents ); } else { newEvents.Add(newModel); } } m_events = newEvents;  } 	_changeList.Add(new ModelPropertyChange(this, "events"));
			}
		}
		/// <summary>Returns a complete list of all sub MVC Models.</summary>
		public override List<ModelBase>	AllSubMVCModels()		  
		{
			List<ModelBase>	result = base.AllSubMVCModels();
			if (m_ownedResourceModels != null)		{ foreach (ModelBase				model in m_ownedResourceModels)		{ if (model != null) { result.Add(model);	result.AddRange(model.AllSubMVCModels());	} } }
			if (m_tracks != null)					{ foreach (GMBaseTrack_Model			model in m_tracks)					{ if (model != null) { result.Add(model);	result.AddRange(model.AllSubMVCModels());	} } }
			if (m_events != null)					{ foreach (GMEvent_Model				model in m_events)					{ if (model != null) { result.Add(model);	result.AddRange(model.AllSubMVCModels());	} } }
			return result;
		}
		/// <summary>Creates the controller.</summary>
		protected override void	CreateController() { m_controller = CreateAccess(typeof(GMBaseTrack_Controller)); }
		/// <summary>Creates the view.</summary>
		protected override void	CreateView() { m_view = CreateAccess(typeof(GMBaseTrack_View)); }
		/// <summary>Function to delete all MVC object references. Mark this object as deleted.</summary>
		internal override void		DeleteMVCObjectReferences()
		{
			// Deletion cascades to every owned resource, child track and event. Null entries are
			// skipped.
			if (m_ownedResourceModels != null)	{ foreach (ModelBase model in m_ownedResourceModels)		{ model?.Delete(); } }
			if (m_tracks != null)				{ foreach (GMBaseTrack_Model model in m_tracks)				{ model?.Delete(); } }
			if (m_events != null)				{ foreach (GMEvent_Model model in m_events)					{ model?.Delete(); } }
		}
		/// <summary>Function to destroy all MVC object references. This object is going to be completely destroyed after this function call (unsafe).</summary>
		internal override void		DestroyMVCObjectReferences()
		{
			// A snapshot of the list is iterated, so a child that removes itself from this list
			// during Destroy does not break the enumeration.
			if (m_ownedResourceModels != null)	{ foreach (ModelBase model in new List<ModelBase>(m_ownedResourceModels))	{ model?.Destroy(); } }
			if (m_tracks != null)				{ foreach (GMBaseTrack_Model model in new List<GMBaseTrack_Model>(m_tracks)){ model?.Destroy(); } }
			if (m_events != null)				{ foreach (GMEvent_Model model in new List<GMEvent_Model>(m_events))		{ model?.Destroy(); } }
		}
		/// <summary>Function to dispose (final removal) all MVC object references. This object is going to be completely disposed after this function call (unsafe).</summary>
		internal override void		DisposeMVCObjectReferences()
		{
			// A snapshot is iterated here for the same reason as in Destroy.
			if (m_ownedResourceModels != null)	{ foreach (ModelBase model in new List<ModelBase>(m_ownedResourceModels))	{ model?.Dispose(); } }
			if (m_tracks != null)				{ foreach (GMBaseTrack_Model model in new List<GMBaseTrack_Model>(m_tracks)){ model?.Dispose(); } }
			if (m_events != null)				{ foreach (GMEvent_Model model in new List<GMEvent_Model>(m_events))		{ model?.Dispose(); } }
		}
		/// <summary>Returns a list of all the names of any properties that are collections and have delta changes for the provided config.</summary>
		protected override List<string>	CollectionsWithDeltaChanges(string _configName)
		{
			List<string> result = new List<string>();
			// Only these three collections are checked for deltas. Tags are restored in the config
			// push but are not reported here.
			if (ListHasDeltaChanges(ownedResourceModels, _configName))												{ result.Add("ownedResourceModels"); }
			if (ListHasDeltaChanges(tracks, _configName))															{ result.Add("tracks"); }
			if (ListHasDeltaChanges(events, _configName))															{ result.Add("events"); }
			return result;
		}
		/// <summary>Force all collections with delta changes to make their config current.</summary>
		internal override void	PushConfig_Collections(string _configName)
		{
			{ if (ConfigDeltas.TryGetValue(_configName, out ConfigDelta delta)) { delta.RestoreListChanges(ownedResourceModels, "ownedResourceModels"); delta.RestoreListChanges(tags, "tags"); delta.RestoreListChanges(tracks, "tracks"); delta.RestoreListChanges(events, "events"); } }
			base.PushConfig_Collections(_configName);
		}
		/// <summary>Restore all collections to their most recent state.</summary>
		internal override void	PopConfig_Collections()
		{
			// Nothing is popped from an empty stack, and then the base call is skipped as well.
			if (ConfigStack.Count == 0) { return; }
			// The delta is popped only to read it and is pushed straight back. The net effect is a
			// peek, so the stack depth is unchanged when the base call runs.
			ConfigDelta delta = ConfigStack.Pop();
			{ delta.EnumerateListChanges(ownedResourceModels, "ownedResourceModels"); delta.EnumerateListChanges(tags, "tags"); delta.EnumerateListChanges(tracks, "tracks"); delta.EnumerateListChanges(events, "events"); }
			ConfigStack.Push(delta);
			base.PopConfig_Collections();
		}
		/// <summary>Calls a function for all MVC sub objects.</summary>
		protected override void	MVCConfigsFunction(System.Reflection.MethodBase _method, object[] _params)
		{
		}
		/// <summary>Adds the model's deltas onto the store.</summary>
		protected override void	AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
		{
			// These go through the properties, so config overrides decide which children absorb
			// deltas. The dirty, register and finalise walks read the fields directly.
			if (ownedResourceModels != null)	{ foreach (ModelBase				 model in ownedResourceModels)	{ model?.AbsorbConfigDeltas(_configDeltas); } }
			if (tracks != null)					{ foreach (GMBaseTrack_Model		 model in tracks)				{ model?.AbsorbConfigDeltas(_configDeltas); } }
			if (events != null)					{ foreach (GMEvent_Model			 model in events)				{ model?.AbsorbConfigDeltas(_configDeltas); } }
		}
		/// <summary>Checks if any sub objects are dirty.</summary>
		protected override bool	CheckSubMVCDirty()
		{
			// The walk stops at the first dirty child, and the base check runs only when no child
			// is dirty.
			if (m_ownedResourceModels != null)	{ foreach (ModelBase				model in m_ownedResourceModels)		{ if (((model != null) && model.CheckDirty()))	 { return true; } } }
			if (m_tracks != null)				{ foreach (GMBaseTrack_Model		model in m_tracks)					{ if (((model != null) && model.CheckDirty()))	 { return true; } } }
			if (m_events != null)				{ foreach (GMEvent_Model			model in m_events)					{ if (((model != null) && model.CheckDirty()))	 { return true; } } }
			return base.CheckSubMVCDirty();
		}
		/// <summary>Sets dirty on all the sub MVC objects.</summary>
		protected override void	SetSubMVCDirty(bool _dirty)
		{
			if (m_ownedResourceModels != null)	{ foreach (ModelBase				model in m_ownedResourceModels)		{ model?.SetDirty(_dirty, true); } }
			if (m_tracks != null)				{ foreach (GMBaseTrack_Model		model in m_tracks)					{ model?.SetDirty(_dirty, true); } }
			if (m_events != null)				{ foreach (GMEvent_Model			model in m_events)					{ model?.SetDirty(_dirty, true); } }
			base.SetSubMVCDirty(_dirty);
		}
		/// <summary>Recursively register all sub objects with the modelmanager (should only be used for new objects, not for loading).</summary>
		public override void		RegisterSubMVCModels()
		{
			// Each child is registered before its own children, so parents are always known to the
			// model manager first.
			if (m_ownedResourceModels != null)	{ foreach (ModelBase				model in m_ownedResourceModels)		{ if (model != null) { ModelManager.RegisterObject(model); model.RegisterSubMVCModels(); } } }
			if (m_tracks != null)				{ foreach (GMBaseTrack_Model		model in m_tracks)					{ if (model != null) { ModelManager.RegisterObject(model); model.RegisterSubMVCModels(); } } }
			if (m_events != null)				{ foreach (GMEvent_Model			model in m_events)					{ if (model != null) { ModelManager.RegisterObject(model); model.RegisterSubMVCModels(); } } }
			base.RegisterSubMVCModels();
		}
		/// <summary>Reregister all sub objects after a modelmanager cleared.</summary>
		internal override void		ReregisterSubMVCModels()
		{
			if (m_ownedResourceModels != null)	{ foreach (ModelBase				model in m_ownedResourceModels)		{ if (model != null) { ModelManager.ReregisterObject(model); model.ReregisterSubMVCModels(); } } }
			if (m_tracks != null)				{ foreach (GMBaseTrack_Model		model in m_tracks)					{ if (model != null) { ModelManager.ReregisterObject(model); model.ReregisterSubMVCModels(); } } }
			if (m_events != null) 				{ foreach (GMEvent_Model			model in m_events)					{ if (model != null) { ModelManager.ReregisterObject(model); model.ReregisterSubMVCModels(); } } }
			base.ReregisterSubMVCModels();
		}

		/// <summary>Clears any deltas that might be stored in sub models for the given config.</summary>
		protected override void ClearSubMVCConfigDeltas(string _config)
		{
			if (ownedResourceModels != null)		{ foreach (ModelBase				 model in ownedResourceModels)	{ if (model != null) { model.ClearConfigDelta(_config); } } }
			if (tracks != null)						{ foreach (GMBaseTrack_Model		 model in tracks)				{ if (model != null) { model.ClearConfigDelta(_config); } } }
			if (events != null)						{ foreach (GMEvent_Model			 model in events)				{ if (model != null) { model.ClearConfigDelta(_config); } } }
			base.ClearSubMVCConfigDeltas(_config);
		}

		/// <summary>Overridden Finalise function to recursively finalise the models.</summary>
		public override void	Finalise()
		{
			if (m_ownedResourceModels != null)	{ foreach (ModelBase				model in m_ownedResourceModels)		{ model?.Finalise(); } }
			if (m_tracks != null)				{ foreach (GMBaseTrack_Model		model in m_tracks)					{ model?.Finalise(); } }
			if (m_events != null)				{ foreach (GMEvent_Model			model in m_events)					{ model?.Finalise(); } }
			base.Finalise();
		}

		/// <summary>Clone the model (low level).</summary>
		public GMBaseTrack_Model					Clone()																		{ return (GMBaseTrack_Model)base.Clone();																																														}

		//-------------------------------------------------------------------------------
		// Functions
		//-------------------------------------------------------------------------------
		/// <summary>Function to find a named track.</summary>
		public GMBaseTrack_Model			lookupTrack(string _name)
		{
			// The name lookup is built lazily on first use, and only when there is a track list.
			// Later tracks with a duplicate name overwrite earlier ones in the dictionary.
			if (trackLookup == null)
			{
				if (m_tracks == null) { return null; }
				trackLookup = new Dictionary<string, GMBaseTrack_Model>(m_tracks.Count);
				foreach (GMBaseTrack_Model track in m_tracks)
				{
					// Unlike the tracks setter, a null name is not mapped to "" here, so a null
					// name would throw.
					trackLookup[track.name] = track;
				}
			}
			GMBaseTrack_Model result;
			// An unknown name returns null rather than throwing.
			trackLookup.TryGetValue(_name, out result);
			return result;
		}
		/// <summary>Function to ensure tag lookups exist.</summary>
		public void							EnsureTagsLookup()
		{
			if (m_tags == null) { return; }
			if (tagLookup == null)
			{
				tagLookup = new Dictionary<int, ITag>(m_tags.Count);
			}
			foreach (ITag tag in m_tags)
			{
				// Tags are keyed by UniqueTagTypeId, so when two tags share a type id the later
				// one wins. Existing entries are overwritten, not cleared first.
				tagLookup[tag.UniqueTagTypeId] = tag;
			}
		}
		/// <summary>Function to find the linked track if it exists, else return null.</summary>
		public GMBaseTrack_Model			getLinkedTrack()
		{
			// A track is linked only when it carries a tag of type LINK. That tag must be a
			// LinkTag, or the cast below throws.
			ITag		tag = getTag((int)eBuiltinTag.Link);
			if (tag != null)
			{
				GMBaseTrack_Model		destinationTrack = IDE.ms_ModelManager.FindObject<GMBaseTrack_Model>(((LinkTag)tag).DestinationId);
				// A destination that is missing, or marked deleted, is treated as no link.
				if (destinationTrack != null && !destinationTrack.deleted)
				{
					return destinationTrack;
				}
			}
			return null;
		}

		/// <summary>Gives sequence ownership of a resource (embedded data) e.g. a text track contains textures.</summary>
		public void							addOwnedResource(Guid _id)
		{
			// Duplicate ids are ignored, so each resource is owned at most once.
			if (m_ownedResourceModels != null && m_ownedResourceModels.Any(m => m.id == _id)) { return; }
			ModelBase			model = IDE.ms_ModelManager.FindObject<ModelBase>(_id);
			// A new list is built instead of adding to the current one. That way the
			// ownedResourceModels setter receives a fresh instance and can record the change for
			// the current config. Ids that the model manager cannot resolve are silently ignored.
			if (model != null) { ownedResourceModels = m_ownedResourceModels != null ? new List<ModelBase>(m_ownedResourceModels) { model, } : new List<ModelBase>(8) { model, }; }
		}
		/// <summary>Gives sequence ownership of a collection of resources (embedded data).</summary>
		public void							addOwnedResources(IEnumerable<System.Guid> _ids)
		{
			// A null id collection is a no-op.
			if (_ids == null) { return; }
			foreach (Guid id in _ids)
			{
				addOwnedResource(id);
			}
		}

		/// <summary>Function to check if this track is a child of the given track.</summary>
		public bool							isChildOf(GMBaseTrack_Controller _track)
		{
			// The walk goes up through the parent controllers. Reaching a track with no parent
			// means _track is not an ancestor. A track is not a child of itself unless it is its
			// own parent.
			if (m_parentTrack == null) { return false; }
			else if (m_parentTrack == _track) { return true; }
			return m_parentTrack.isChildOf(_track);
		}
		/// <summary>Function to compare a name with a hash code.</summary>
		public bool							compareName(string _name, int _hashcode)
		{
			// The integer hash is compared first as a cheap filter. Equal hashes still need the
			// full string comparison.
			return m_nameHashCode == _hashcode && m_name == _name;
		}
		/// <summary>Function to remove a track.</summary>
		public bool							removeTrack(GMBaseTrack_Controller _track)
		{
			// The controller's list is modified and then reassigned, so the tracks setter runs and
			// the change is recorded and raised.
			List<GMBaseTrack_Controller>	newTracks = controller.tracks;
			var								result = newTracks.Remove(_track);
			controller.tracks = newTracks;
			return result;
		}
		/// <summary>Function to call when child track changes, dispatch change event.</summary>
		public void							ChildTrackChanged(object sender, string property)
		{
			Throw_OnChange("tracks." + property);
		}
		/// <summary>Function to get the index of a track.</summary>
		public int							indexOf(GMBaseTrack_Controller _track)
		{
			// -1 means either no child list or no child with that id. Matching is by id, not by
			// reference.
			if (m_tracks == null) { return -1; }
			Guid		id = _track.id;
			for (int ii = 0; ii < m_tracks.Count; ii++)
			{
				if (m_tracks[ii].id == id) { return ii; }
			}
			return -1;
		}
		/// <summary>Function to find a child track by name.</summary>
		public GMBaseTrack_Controller		getTrackByName(string _trackName)
		{
			// The name lookup is tried first. The linear scan below is a fallback for names that
			// the lookup does not hold.
			GMBaseTrack_Model	accessor = lookupTrack(_trackName);
			if (accessor != null) { return accessor.controller; }
			// -2 is the same hash that the name setter stores for a null name, so a null query can
			// match a track whose name is null.
			var					nameHashCode = _trackName != null ? _trackName.GetHashCode() : -2;
			var					model = m_tracks;
			if (model == null) { return null; }
			foreach (var track in model)
			{
				if (track.compareName(_trackName, nameHashCode)) { return track.controller; }
			}
			return null;
		}

		/// <summary>Recursively finds the parent sequence of this track.</summary>
		public GMSequence_Controller		getParentSequence()
		{
			// An explicit parentSequence wins. Otherwise the search climbs parent tracks until one
			// has a sequence, and returns null at a root with neither.
			if (parentSequence != null) { return parentSequence.controller; }
			if (parentTrack == null) { return null; }
			return parentTrack.getParentSequence();
		}

		/// <summary>Provides the key graphic for timeline view.</summary>
		public virtual CanvasItem			getCanvasItem(SequenceCanvas canvas, MVC.Sequences.IKeyframe keyframe)
		{
			return null;
		}
		/// <summary>Provides the dope key for dope sheet view.</summary>
		public virtual SequenceDopeSheetKey	getDopeSheetKey(SequenceDopeSheet dopesheet, MVC.Sequences.IKeyframe keyframe)
		{
			throw new NotImplementedException("Override getDopeSheetKey, cannot edit GMBaseTrack");
		}
		/// <summary>Returns whether this track contains the given asset either as a parameter or keyframes (recursive).</summary>
		public bool							containsSequence(Guid _sequenceId)
		{
			// Only sequence tracks have their own keyframes inspected. Every track type still
			// recurses into its children.
			if (this is GMSequenceTrack_Model)
			{
				var							keyframes = getKeyframes();
				foreach (IKeyframe keyframe in keyframes)
				{
					var						channels = keyframe.GetChannels();
					foreach (int channelIdx in channels)
					{
						// Channel values that are not GuidKeyframe are skipped.
						GuidKeyframe		guidKeyframe = keyframe.GetValue(channelIdx) as GuidKeyframe;
						if (guidKeyframe != null)
						{
							if (guidKeyframe.Guid == _sequenceId) { return true; }
						}
					}
				}
			}

			var								tracks = this.tracks;
			if (	tracks == null) { return false; }
			foreach (GMBaseTrack_Model track in tracks)
			{
				if (track.containsSequence(_sequenceId)) { return true; }
			}
			return false;
		}
		/// <summary>Can this track store the given keyframe type?</summary>
		public virtual bool					supportsKeyframe(Type _keyframeType)
		{
			return false;
		}
		/// <summary>Provides the current keyframe store for the track.</summary>
		public virtual IKeyframeStore		getKeyframeStore()
		{
			return null;
		}
		/// <summary>Provides a new keyframe store of the correct type for the track.</summary>
		public virtual IKeyframeStore		createEmptyKeyframeStore()
		{
			return null;
		}
		/// <summary>Directly sets the keyframe store, this is not an Undoable operation.</summary>
		public virtual void					setKeyframeStore(IKeyframeStore _store)
		{
		}
		/// <summary>Provides an enumerable list of all keyframes.</summary>
		public IList<IKeyframe>				getKeyframes()
		{
			IKeyframeStore	store = getKeyframeStore();
			// Tracks with no store return an empty list, never null, so callers can iterate
			// without a check.
			return store?.GetKeyframes() ?? new List<IKeyframe>(0);
		}
		/// <summary>Provides an enumerable list of all keyframes but does a link lookup first.</summary>
		public IList<IKeyframe>				evalGetKeyframes()
		{
			// A linked track is followed all the way down the chain. Only a track with no valid
			// link supplies its own keyframes.
			var				destinationTrack = getLinkedTrack();
			if (destinationTrack != null) { return destinationTrack.evalGetKeyframes(); }
			return getKeyframes();
		}
		/// <summary>Value keyframes method, converts appropriate types to typed keyframe for the track type.</summary>
		public void							setKeyframe(float _key, int _channel, object _value, bool _stretch, float _length, bool _disabled)
		{
			// A raw value is first converted to typed keyframe data. It is dropped silently if
			// conversion fails or if this track cannot hold that type.
			if (MVC.Sequences.SequenceExtensionManager.TryMakeKeyframe(_value, out IKeyframeData keyframe) && supportsKeyframe(keyframe.GetType()))
			{
				setKeyframe(_key, _channel, keyframe, _stretch, _length, _disabled);
			}
		}
		/// <summary>Typed keyframe methods, more efficient if you the keyframe needed type.</summary>
		public void							setKeyframe(float _key, int _channel, IKeyframeData _keyframe, bool _stretch, float _length, bool _disabled)
		{
			// Unsupported keyframe types are ignored rather than rejected with an error.
			if (!supportsKeyframe(_keyframe.GetType())) { return; }
			IKeyframeStore	curStore = getKeyframeStore();
			if (curStore != null)
			{
				// The store is cloned and then swapped in whole, not edited in place, so the
				// previous store stays intact for undo. A track with no current store ignores the
				// call.
				IKeyframeStore newStore = curStore.CloneForUndoable(controller);
				// Embedded resources are taken into ownership before the keyframe is stored, so
				// the keyframe never refers to a resource that this track does not own.
				IList<Guid>		resourceIDs = _keyframe.GetEmbeddedResourceIds();
				if (resourceIDs != null)
				{
					foreach (Guid _id in resourceIDs)
					{
						addOwnedResource(_id);
					}
				}
				// The disabled flag is applied to the keyframe entry that Set returns, not passed
				// in as an argument.
				newStore.Set(_key, _channel, _keyframe, _stretch, _length).Disabled = _disabled;
				setKeyframeStore(newStore);
			}
		}

		/// <summary>Finds the given keyframe by key in the keyframe containers. If exact match not found, then is closest previously placed key is returned.</summary>
		public IKeyframe					getThisOrPreviousKeyframe(float _key)
		{
			IKeyframeStore	store = getKeyframeStore();
			// Null when the track has no store. Otherwise the exact key, or the closest earlier
			// one.
			return store?.GetThisOrPrevious(_key);
		}

		public bool							hasTag(int _id)
		{
			// The lookup is refreshed here, but the answer comes from scanning m_tags, so the
			// result does not depend on the lookup being current.
			EnsureTagsLookup();
			return m_tags?.Any(t => t.UniqueTagTypeId == _id) ?? false;
		}
		public ITag							getTag(int _id)
		{
			EnsureTagsLookup();
			// Returns the first tag with that type id, or null when there are no tags.
			return m_tags?.FirstOrDefault(t => t.UniqueTagTypeId == _id);
		}
		public bool							addTag(ITag _tag)
		{
			// At most one tag per type id. Adding a second tag of an existing type returns false
			// and changes nothing.
			if (!hasTag(_tag.UniqueTagTypeId))
			{
				List<ITag>				newTags = tags ?? new(8);
				newTags.Add(_tag);
				// ToList hands the setter a new list instance, so the assignment rebuilds
				// tagLookup, marks the model dirty and raises "tags".
				tags = newTags.ToList();
				return true;
			}
			return false;
		}
		public void							setTag(ITag _tag)
		{
			// Replaces any existing tag of the same type. When there was none, this behaves as a
			// plain add.
			removeTag(_tag.UniqueTagTypeId);
			addTag(_tag);
		}
		public bool							removeTag(int _id)
		{
			EnsureTagsLookup();
			ITag		tag = getTag(_id);
			// When a tag was found, m_tags is non-null, so newTags is non-null below.
			if (tag != null)
			{
				List<ITag>				newTags = tags;
				bool					result = newTags.Remove(tag);
				// The setter is given a new list, the same as in addTag, so removal raises a
				// change.
				tags = newTags.ToList();
				return result;
			}
			return false;
		}

		/// <summary>Provides the value of the keyframe interpolating based on interpolation mode.</summary>
		public virtual object				getValue(int _channel, float _key, float _length, object _default)
		{
			// The base track has no keyframe data, so it always returns the supplied default.
			return _default;
		}
		public virtual object				getValueWithoutBaseValue(int _channel, float _key, float _length, object _default)
		{
			// The base track makes no distinction between values with and without a base value.
			// Subclasses may override either method.
			return getValue(_channel, _key, _length, _default);
		}
		/// <summary>Provides the value of the keyframe interpolating based on interpolation mode, but does a link lookup first.</summary>
		public T							evalValue<T>(int _channel, float _key, float _length, T _default)
		{
			var				destinationTrack = getLinkedTrack();
			// The request is forwarded down the link chain. Only the final unlinked track
			// evaluates the value.
			if (destinationTrack != null) { return destinationTrack.evalValue(_channel, _key, _length, _default); }
			// The cast throws if the stored or default value is not a T.
			return (T)getValue(_channel, _key, _length, _default);
		}
		public T							evalValueWithoutBaseValue<T>(int _channel, float _key, float _length, object _default)
		{
			var				destinationTrack = getLinkedTrack();
			if (destinationTrack != null) { return destinationTrack.evalValueWithoutBaseValue<T>(_channel, _key, _length, _default); }
			// The link chain is followed here as well. _default is typed as object, so the cast to
			// T happens only at the end.
			return (T)getValueWithoutBaseValue(_channel, _key, _length, _default);
		}
	}
}
