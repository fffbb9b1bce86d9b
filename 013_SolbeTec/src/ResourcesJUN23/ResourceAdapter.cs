/*
 * Wraps a ResourceBase and gives subclasses virtual, do-nothing hooks for resource lifecycle
 * events such as deletion, renaming, import, duplication and upgrade. Change watching, change
 * notifications, the owner and event suppression are not stored here but forwarded to the wrapped
 * resource. The undo and redo members are empty, so undo state stays with the resource.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace SolbeTec.ResourcesJUN23 {
    public class ResourceAdapter : IChangeable {
        // Underlying Resource
        public ResourceBase Resource { get; }

        /// <summary>
        /// The base map is empty, so FeatureFlagFor returns null for every property unless a
        /// subclass overrides this with entries.
        /// </summary>
        protected virtual Dictionary<string, string> FeatureFlagsOfProperties { get; } = new Dictionary<string, string>();


        // This needs to define a constructor for which ResourceActivator can compile a lambda expression. Please see ResourceActivator.cs.
        public ResourceAdapter(ResourceBase _resource) {
            // Every forwarding member dereferences this, so a null resource makes them throw
            // NullReferenceException.
            Resource = _resource;
        }

        // These virtual members define Resource behaviour.
        public virtual void PreDelete() {
        }

        public virtual void Deleted() {
        }

        public virtual void Restored() {
        }

        public virtual void Refresh() {
        }

        public virtual void Renamed(string _oldName) {
        }

        public virtual void PostDeserialise(GMProject _project) {
        }

        public virtual void PostImport(GMProject _project) {
        }

        public virtual void PostDuplicate(ResourceBase _from) {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void StartWatchingForChange(ChangedEventCallback _callback, string _property) {
            Resource.StartWatchingForChange(_callback, _property);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void StopWatchingForChange(ChangedEventCallback _callback, string _property) {
            Resource.StopWatchingForChange(_callback, _property);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Throw_Change([CallerMemberName] string _property = null, object _object = null
            , bool _setDirty = true) {
            Resource.Throw_Change(_property, _object, _setDirty);
        }

        [UndoDisable]
        public IChangeable Owner {
            get { return Resource.Owner; }
            // Assignments are ignored, so the owner always comes from the wrapped resource.
            set { }
        }

        public bool EventsSuppressed {
            get { return Resource.EventsSuppressed; }
            set { Resource.EventsSuppressed = value; }
        }

        public void PreUndo() {
        }

        /// <summary>
        /// Returns the adapter itself without changing any state, and Redo does the same.
        /// </summary>
        public object Undo() {
            return this;
        }

        public void PostUndo() {
        }

        public void PreRedo() {
        }

        public object Redo() {
            return this;
        }

        public void PostRedo() {
        }

        public void StoreUndoCommand(IUndoCommand _cmd) {
        }


        /// <summary>
        /// The default reports success without writing anything.
        /// </summary>
        public virtual bool Save(ResourceBase.OnLoadSaveUpdate _onUpdate = null) {
            return true;
        }

        public virtual void AddedToProject(GMProject _project) {
        }

        public virtual void Finalise() {
        }

        public virtual List<string> GetAssociatedScriptFiles() {
            // Returns null rather than an empty list, so callers must check for null.
            return null;
        }

        public virtual void PostUpgrade() {
        }

        public string FeatureFlagFor(string propertyName) {
            // A missing key leaves flag null, while a null propertyName makes the Dictionary throw
            // ArgumentNullException.
            FeatureFlagsOfProperties.TryGetValue(propertyName, out string flag);
            return flag;
        }
    }
}
