using System.Collections.Generic;
using System.Runtime.CompilerServices;
using CoreResources.ResourcesNOV23;

// Resource adapters are subclasses of ResourceBase and must mirror the constructors in the base class
// that they are associated with. This is to work around issues of extending base classes without creating
// and breaking a whole bunch of coupling we have between resource and project. When loading resources we
// associate the resource to a resource adapter type. The resource's API is then forwarded to the adapter
// so we can instance the adapter and forward resource calls automatically.

namespace SolbeTec.ResourcesNOV23;

/// <summary>
/// Wraps a ResourceBase and forwards change tracking and event suppression to it, so the adapter
/// and its resource report changes as one.
/// </summary>
public class ResourceAdapter : IChangeable
{
	public ResourceBase Resource { get; }
	/// <summary>
	/// Maps property names to feature flag names; subclasses override to fill it, and the default
	/// is empty.
	/// </summary>
	protected virtual Dictionary<string, string> FeatureFlagsOfProperties { get; } = new Dictionary<string, string>();

	public ResourceAdapter(ResourceBase _resource)
	{
		Resource = _resource;
	}

	public virtual void PreDelete() {}
	public virtual void Deleted() {}
	public virtual void Restored() {}
	public virtual void Refresh() {}
	public virtual void Renamed(string _oldName) {}
	public virtual void PostDeserialise(GMProject _project) {}
	public virtual void PostImport(GMProject _project) {}
	public virtual void PostDuplicate(ResourceBase _from) {}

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

	[UndoDisable]
	public IChangeable Owner
	{
		get => Resource.Owner;
		// The setter ignores assignments; ownership always comes from the wrapped resource.
		set {}
	}

	public bool EventsSuppressed
	{
		get => Resource.EventsSuppressed;
		set => Resource.EventsSuppressed = value;
	}

	public void PreUndo() {}

	/// <summary>
	/// Undo and Redo return the adapter itself and store no commands; undo state lives on the
	/// wrapped resource.
	/// </summary>
	public object Undo()
	{
		return this;
	}

	public void PostUndo() {}

	public void PreRedo() {}

	public object Redo()
	{
		return this;
	}

	public void PostRedo() {}

	public void StoreUndoCommand(IUndoCommand _cmd) {}

	public virtual bool Save(ResourceBase.OnLoadSaveUpdate _onUpdate = null)
	{
		return true;
	}

	public virtual void AddedToProject(GMProject _project) { }

	/// <summary>
	/// Called when the resource is deleted, useful for clean up code after a resource is being deleted (or just being removed)
	/// </summary>
	public virtual void Finalise() { }

	public virtual List<string> GetAssociatedScriptFiles()
	{
		return null;
	}

	public virtual void PostUpgrade()
	{
	}

	public string FeatureFlagFor(string propertyName)
	{
		// Returns null when the property has no flag.
		FeatureFlagsOfProperties.TryGetValue(propertyName, out var flag);
		return flag;
	}
}
