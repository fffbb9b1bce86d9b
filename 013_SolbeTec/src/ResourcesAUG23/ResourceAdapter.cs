using System.Collections.Generic;

namespace SolbeTec.ResourcesAUG23 {
	/// <summary>
	/// All resource adapters contains the event and undo handling for an associated <see cref="ResourceBase"/> class that it derives
	/// from - the two should always be correctly paired together with correct C# inheritance. Only this class should understand the Resource
	/// at the back of its implementation, and all other callbacks (through the event handling systems) should deal with the general case
	/// of a <see cref="ResourceBase"/> class.
	/// </summary>
	public class ResourceAdapter : IChangeable {
		/// <summary>
		/// The backing reference to the resource
		/// </summary>
		public ResourceBase Resource {
			// With no setter this can only be assigned in the constructor, so an adapter stays
			// paired with one resource for its whole life.
			get;
			// Only we (constructors, methods) can pair a resource to an adapter
		}
		
		/// <summary>
		/// Pre-delete event. Occurs immediately before the Resource should become unreferenced, such that no other
		/// Resource classes would be able to access its resource after its removed from the Project
		/// </summary>
		public virtual void PreDelete() { }
		
		/// <summary>
		/// Resource deleted event. Occurs after all Resource classes have stopped referencing the
		/// ResourceBase class - called after PreDelete.
		/// </summary>
		public virtual void Deleted() { }
		
		/// <summary>
		/// Resource restored event
		/// </summary>
		public virtual void Restored() { }
		
		/// <summary>
		/// Resource refresh event
		/// </summary>
		public virtual void Refresh() { }

		/// <summary>
		/// Renaming event
		/// </summary>
		/// <param name="_oldName"></param>
		public virtual void Renamed(string _oldName) { }
		
		/// <summary>
		/// PostDeserialise event. Generally only occurs when a <see cref="ResourceBase"/> subclass implements <see cref="ICanExternalDependency"/>
		/// to signify that it needs to fix up a deferred external reference.
		/// </summary>
		/// <param name="_project"></param>
		public virtual void PostDeserialise(GMProject _project) { }

		/// <summary>
		/// Event that occurs immediately after the <see cref="Resource"/> is successfully imported into a <see cref="GMProject"/>
		/// </summary>
		/// <param name="_project"></param>
		public virtual void PostImport(GMProject _project) { }
		
		/// <summary>
		/// Event that occurs after the duplication is complete
		/// </summary>
		/// <param name="_from"></param>
		public virtual void PostDuplicate(ResourceBase _from) { }
		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		public void StartWatchingForChange(ChangedEventCallback _callback, string _property) {
			Resource.StartWatchingForChange(_callback, _property);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		public void StopWatchingForChange(ChangedEventCallback _callback, string _property) {
			Resource.StopWatchingForChange(_callback, _property);
		}
		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		public void Throw_Change([System.Runtime.CompilerServices.CallerMemberName] string _property = null, object _object = null, bool _setDirty = true) {
			Resource.Throw_Change(_property, _object, _setDirty);
		}
		
		[UndoDisable]
		public IChangeable Owner {
			// Ownership is always read from the resource, and any value assigned here is
			// discarded.
			get => Resource.Owner;
			set { }
		}

		public bool EventsSuppressed {
			get => Resource.EventsSuppressed;
			set => Resource.EventsSuppressed = value;
		}

		public void PreUndo() { }
		/// <summary>
		/// Undo and redo return the adapter itself; all real undo state belongs to the resource.
		/// </summary>
		public object Undo() { return this; }
		public void PostUndo() { }
		public void PreRedo() { }
		public object Redo() { return this; }
		public void PostRedo() { }

		public void StoreUndoCommand(IUndoCommand _cmd) {
		}

		/// <summary>
		/// Save hook for the adapter. The base implementation does nothing and reports success.
		/// </summary>
		/// <param name="_onUpdate">Event to fire when the progress amount is updated</param>
		/// <returns>True if save can be performed. Else false if cannot be performed</returns>
		public virtual bool Save(ResourceBase.OnLoadSaveUpdate _onUpdate = null)
		{
			return true;
		}

		/// <summary>
		/// Event raised after the AddedToProject call has been raised on its associated <see cref="ResourceBase"/>,
		/// but this notification is made first and, thus, before the <see cref="ResourceBase.ResourceProject"/>
		/// property has been setup correctly.
		/// </summary>
		/// <param name="_project"></param>
		public virtual void AddedToProject(GMProject _project) { }
		
		/// <summary>
		/// Signifies the object is about to be deleted; unfortunately call order is not consistent between Resources
		/// and Adapters at this time, so it is not guaranteed (at this time) that any Resource subclasses
		/// that it relies on have been deleted. A case in point is <see cref="GMInclude"/> which *may* be able to rely on
		/// its associated <see cref="ResourceBase.ResourceProject"/> still being setup, dependent on the method of closure.
		/// </summary>
		public virtual void Finalise() { }

		/// <summary>
		/// May sometimes be called externally to get the script files associated with this adapter. While it is not meant
		/// to call any further, current implementations may not be compatible with every aspect of the <see cref="ResourceBase"/>
		/// class and require assumptions to be made about what kind of resource we are actually dealing with.
		/// </summary>
		/// <returns>A list of project-relative names of the script files associated with this Resource</returns>
		public virtual List<string> GetAssociatedScriptFiles() {
			// Null means the adapter reports no script files, not an empty list.
			return null;
		}

		/// <summary>
		/// Provides an opportunity for an adapter to perform something after its resource had been upgraded. This is used, for example, to upgrade
		/// a .gml file to a .shader file following an older .yyp load. No extra callback is provided, as this is only used internally for the moment;
		/// synchronous calling is expected.
		/// </summary>
		public virtual void PostUpgrade() { }
		
		/// <summary>
		/// Provide an opportunity to retrieve feature flag details
		/// </summary>
		protected virtual Dictionary<string, string> FeatureFlagsOfProperties { get; } = new Dictionary<string, string>();

		/// <summary>
		/// Get any feature flag for the specified (case-sensitive) property name. If the result is null or empty, there is no feature associated with the resource
		/// </summary>
		/// <param name="propertyName">Actual property name</param>
		/// <returns>String with info</returns>
		public string FeatureFlagFor(string propertyName) {
			// TryGetValue leaves result null for an unknown property, which callers should treat
			// as no feature.
			FeatureFlagsOfProperties.TryGetValue(propertyName, out var result);
			
			return result;
		}
		/// <summary>
		/// Setup a ResourceAdapter for the supplied resource
		/// </summary>
		/// <param name="_resource">Be very clear about this: it has to reference a ResourceBase</param>
		public ResourceAdapter(ResourceBase _resource) {
			Resource = _resource;
		}
	}
}
