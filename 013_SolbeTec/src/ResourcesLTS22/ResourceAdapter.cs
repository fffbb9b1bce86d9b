/*
 * Base class for the per-resource adapters; each one wraps a single ResourceBase. It forwards
 * change watching, change events, ownership and event suppression to the wrapped resource, while
 * its lifecycle hooks do nothing unless a subclass overrides them. The undo and redo members are
 * no-ops that return the adapter itself, so the adapter keeps no undo state of its own.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace SolbeTec.ResourcesLTS22
{
    public class ResourceAdapter : IChangeable
    {
        public ResourceBase Resource { get; }

        /// <summary>
        /// Subclasses fill this map from property name to feature flag; the base map is empty, so
        /// FeatureFlagFor returns null for every property.
        /// </summary>
        protected virtual Dictionary<string, string> FeatureFlagsOfProperties { get; } = new Dictionary<string, string>();

        public ResourceAdapter(ResourceBase _resource)
        {
            Resource = _resource;
        }

        public virtual void PreDelete()
        {
        }

        public virtual void Deleted()
        {
        }

        public virtual void Restored()
        {
        }

        public virtual void Refresh()
        {
        }

        public virtual void Renamed(string _oldName)
        {
        }

        public virtual void PostDeserialise(GMProject _project)
        {
        }

        public virtual void PostDuplicate(ResourceBase _from)
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void StartWatchingForChange(ChangedEventCallback _callback, string _property)
        {
            Resource.StartWatchingForChange(_callback, _property);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void StopWatchingForChange(ChangedEventCallback _callback, string _property)
        {
            Resource.StopWatchingForChange(_callback, _property);
        }

        /// <summary>
        /// CallerMemberName fills _property with the calling member's name, so a setter can call
        /// this with no arguments.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Throw_Change([CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
        {
            Resource.Throw_Change(_property, _object, _setDirty);
        }

        /// <summary>
        /// The getter always reports the wrapped resource's owner, and assignments are dropped, so
        /// an adapter cannot be re-parented through this property.
        /// </summary>
        [UndoDisable]
        public IChangeable Owner
        {
            get => Resource.Owner;
            set { }
        }

        public bool EventsSuppressed
        {
            get => Resource.EventsSuppressed;
            set => Resource.EventsSuppressed = value;
        }

        public void PreUndo()
        { }

        public object Undo()
        {
            return this;
        }

        public void PostUndo()
        { }

        public void PreRedo()
        { }

        public object Redo()
        {
            return this;

        }

        public void PostRedo()
        { }

        public void StoreUndoCommand(IUndoCommand _cmd)
        { }

        /// <summary>
        /// The base version saves nothing and reports success; a subclass with its own data to
        /// write overrides this.
        /// </summary>
        public virtual bool Save(ResourceBase.OnLoadSaveUpdate _onUpdate = null)
        {
            return true;
        }

        public virtual void AddedToProject(GMProject _project)
        {
        }

        public virtual void Finalise()
        {
        }

        /// <summary>
        /// Null means no associated script files, not an empty list; callers need to check for
        /// null.
        /// </summary>
        public virtual List<string> GetAssociatedScriptFiles()
        {
            return null;
        }

        public virtual void PostUpgrade()
        {}

        /// <summary>
        /// Returns null for a property with no flag; a null propertyName makes the dictionary
        /// lookup throw ArgumentNullException.
        /// </summary>
        public string FeatureFlagFor(string propertyName)
        {
            FeatureFlagsOfProperties.TryGetValue(propertyName, out var featureFlag);
            return featureFlag;
        }
    }
}
