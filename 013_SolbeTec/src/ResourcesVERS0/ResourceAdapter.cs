using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace SolbeTec.Resources
{
    /// <summary>
    /// Forwards change tracking and event suppression to the wrapped resource, so an adapter has no
    /// change state of its own.
    /// </summary>
    public class ResourceAdapter : IChangeable
    {
        public ResourceBase Resource { get; }

        /// <summary>
        /// Maps property names to feature flags; subclasses override it to supply their entries.
        /// </summary>
        protected virtual Dictionary<String, String> FeatureFlagsOfProperties { get; } = new Dictionary<string, string>(); 

        public ResourceAdapter(ResourceBase _resource)
        {
            Resource = _resource;
        }

        /// <summary>
        /// Adapters are stored on the Resource for ease of lookup, but are cleaned up before deletion...
        /// </summary>
        public virtual void PreDelete()
        {
        }

        /// <summary>
        /// Called when the ResourceBase is deleted, giving access to variables back in GMProject
        /// </summary>
        public virtual void Deleted()
        {
        }

        /// <summary>
        ///  Called when the ResourceBase is restored, giving access to variables back in GMProject
        /// </summary>
        public virtual void Restored()
        {
        }

        /// <summary>
        /// Override to refresh the contents of the resource, if possible
        /// </summary>
        public virtual void Refresh()
        {
        }

        /// <summary>
        /// Called when a resource has been renamed in the GM world
        /// </summary>
        public virtual void Renamed(string _oldName)
        {
        }

        /// <summary>
        /// Called after the resource has been deserialised from disk.
        /// </summary>
        public virtual void PostDeserialise(GMProject _project)
        {
        }

        /// <summary>
        /// Override for actions that should occur after importing into project.
        /// </summary>
        public virtual void PostImport(GMProject _project)
        {
        }

        /// <summary>
        /// Override for actions that should occur after duplicating 
        /// </summary>
        public virtual void PostDuplicate(ResourceBase _from)
        {
        }

        #region Observable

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
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Throw_Change([CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
        {
            Resource.Throw_Change(_property, _object, _setDirty);
        }

        /// <summary>
        /// Override for the IChangable interface methods because not all resource Adapter types inherit from ResourceAdapter...
        /// </summary>
        [UndoDisable]
        public IChangeable Owner
        {
            get { return Resource.Owner; }
            // Setting is ignored; the owner always comes from the wrapped resource.
            set { }
        }

        public bool EventsSuppressed
        {
            get { return Resource.EventsSuppressed; }
            set { Resource.EventsSuppressed = value; }
        }

#pragma warning disable CS0419 // Ambiguous reference in cref attribute
        /// <summary>
        /// <see cref="Changable.PreUndo"/> override for adapters that just returns the adapter on undo. Adapters should use property changes in place of undo operations.
        /// </summary>
        public void PreUndo() { }
        /// <summary>
        /// <see cref="Changable.Undo"/> override for adapters that just returns the adapter on undo. Adapters should use property changes in place of undo operations.
        /// </summary>
        public new object Undo()
        {
            // Undo and Redo return the adapter unchanged and record nothing; adapters report edits
            // as property changes instead.
            return this;
        }
        /// <summary>
        /// <see cref="Changable.PostUndo"/> override for adapters that just returns the adapter on undo. Adapters should use property changes in place of undo operations.
        /// </summary>
        public new void PostUndo() { }
        /// <summary>
        /// <see cref="Changable.PreRedo"/> override for adapters that just returns the adapter on undo. Adapters should use property changes in place of undo operations.
        /// </summary>
        public new void PreRedo() { }
        /// <summary>
        /// <see cref="Changable.Redo"/> override for adapters that just returns the adapter on undo. Adapters should use property changes in place of undo operations.
        /// </summary>
        public new object Redo()
        {
            return this;
        }
        /// <summary>
        /// <see cref="Changable.PostRedo"/> override for adapters that just returns the adapter on undo. Adapters should use property changes in place of undo operations.
        /// </summary>
        public new void PostRedo() { }
        /// <summary>
        /// <see cref="Changable.StoreUndoCommand"/> override for adapters that just returns the adapter on undo. Adapters should use property changes in place of undo operations.
        /// </summary>
        public new void StoreUndoCommand(IUndoCommand _cmd) { }
#pragma warning restore CS0419 // Ambiguous reference in cref attribute

        #endregion

        /// <summary>
        /// Saves this resource.
        /// </summary>
        /// <returns>Returns true iff the resource saved successfully.</returns>
        public virtual bool Save(ResourceBase.OnLoadSaveUpdate _onUpdate = null)
        {
            // The base adapter has nothing of its own to save, so it always reports success.
            return true;
        }

        public virtual void AddedToProject(GMProject _project)
        {
        }

        public virtual void Finalise()
        {
        }

        public virtual List<string> GetAssociatedScriptFiles()
        {
            // Null, not an empty list, means no associated scripts.
            return null;
        }

        public virtual void PostUpgrade()
        {
        }

        /// <summary>
        /// Returns the FeatureFlag of the given property.
        /// </summary>
        public String FeatureFlagFor(string propertyName)
        {
            // A property with no entry gives null.
            FeatureFlagsOfProperties.TryGetValue(propertyName, out string featureFlag);
            return featureFlag;
        }
    }
}
