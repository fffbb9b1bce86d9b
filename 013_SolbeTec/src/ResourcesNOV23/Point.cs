using System;
using System.Runtime.Serialization;
using Object = System.Object;


namespace SolbeTec.ResourcesNOV23
{
	/// <summary>
	/// A 2D point that reports edits and undo steps up to its Owner, so a change to x or y reaches
	/// whatever resource holds the point.
	/// </summary>
	[DataContract]
	public class Point : IChangeable
	{
	  #region Data Members
	  [DataMember]
	  public float x
	  {
		get
		{
		  return Changeable.GetValue(mX);
		}
		set
		{
		  // The setter goes through Changeable so watchers of "x" and the Owner chain are
		  // notified, not just the field written.
		  Changeable.SetValueAndThrowChangeIn(value, ref mX, this, "x", true);
		}
	  }
	  protected float mX;

	  [DataMember]
	  public float y
	  {
		get
		{
		  return Changeable.GetValue(mY);
		}
		set
		{
		  Changeable.SetValueAndThrowChangeIn(value, ref mY, this, "y", true);
		}
	  }
	  protected float mY;

	  private System.Collections.Generic.Dictionary<System.String, System.Collections.Generic.List<SolbeTec.ResourcesNOV23.ChangedEventCallback>> watchedProperties = new System.Collections.Generic.Dictionary<System.String, System.Collections.Generic.List<SolbeTec.ResourcesNOV23.ChangedEventCallback>>();

	  [OnDeserializing]
	  private void OnDeserializing(StreamingContext _context)
	  {
		watchedProperties = new System.Collections.Generic.Dictionary<System.String, System.Collections.Generic.List<SolbeTec.ResourcesNOV23.ChangedEventCallback>>();
	  }

	  #endregion
	  #region Constructors

	  /// <summary>
	  /// Assigning through the properties means construction also raises change events and passes
	  /// them on to any Owner.
	  /// </summary>
	  public Point(float _x, float _y)
	  {
		x = _x;
		y = _y;
	  }

		public Point()
      {
        }

		#endregion

	#region Implementation of IChangeable

	/// <summary>
	/// Owner is excluded from serialisation, undo and the inspector, so after deserialising it must
	/// be set again before events reach a parent.
	/// </summary>
	[SolbeTec.Inspector23.InspectableIgnore]
	[UndoDisable]
	[IgnoreDataMember]
	public SolbeTec.ResourcesNOV23.IChangeable Owner
	{
	  get;
	  set;
	}


	/** @owner This Point */
	bool SolbeTec.ResourcesNOV23.IChangeable.EventsSuppressed { get; set; }

	/** @owner This Point, but there's an Owner that we'll eventually pass this on to... */
	void SolbeTec.ResourcesNOV23.IChangeable.PreUndo()
	{
	  if (Owner != null)
		Owner.PreUndo();
	}

	/// <summary>
	/// The point keeps no undo state of its own; it hands back itself and leaves the real work to
	/// the Owner's Pre and Post hooks.
	/// </summary>
	System.Object SolbeTec.ResourcesNOV23.IChangeable.Undo()
	{
	  return this;
	}

		/** @owner This Point, but there's an Owner that we eventually pass this on to... */
		void SolbeTec.ResourcesNOV23.IChangeable.PostUndo()
	{
	  if (Owner != null)
		Owner.PostUndo();
	}

	/** @owner This Point, but there's an Owner that we will eventually pass this on to... */
	void SolbeTec.ResourcesNOV23.IChangeable.PreRedo()
	{
	  if (Owner != null)
		Owner.PreRedo();
	}

	System.Object SolbeTec.ResourcesNOV23.IChangeable.Redo()
	{
	  return this;
	}

		/** @owner This Point, but there's an Owner that we eventually pass this on to... */
		void SolbeTec.ResourcesNOV23.IChangeable.PostRedo()
	{
	  if (Owner != null)
		Owner.PostRedo();
	}

		/** @owner This Point, but there's an Owner that we pass this on to... */
		void SolbeTec.ResourcesNOV23.IChangeable.StoreUndoCommand(SolbeTec.ResourcesNOV23.IUndoCommand _cmd)
	{
	  // A null command is dropped here; a non-null one is silently lost when there is no Owner.
	  if (_cmd != null)
		Owner?.StoreUndoCommand(_cmd);
	}

	/** Throw the change event for that property. */
	public void Throw_Change([System.Runtime.CompilerServices.CallerMemberName] System.String _property = null, System.Object _object = null, System.Boolean _setDirty = true)
	{
	  // Defaults the sender to this point, so local watchers and the Owner both receive the point
	  // as the changed object.
	  if (_object == null)
		_object = this;

	  Changeable.ThrowChangeIn(watchedProperties, _property, _object);
	  // Local watchers are notified first, then the same property name and object go up the Owner
	  // chain.
	  Owner?.Throw_Change(_property, _object, _setDirty);
	}

		/** Start watching for change on this point */
		void SolbeTec.ResourcesNOV23.IChangeable.StartWatchingForChange(SolbeTec.ResourcesNOV23.ChangedEventCallback _callback, System.String _property)
	{
	  Changeable.StartWatchingForChangeIn(watchedProperties, _callback, _property);
	}

	/** Stop watching for change on this object property */
	void SolbeTec.ResourcesNOV23.IChangeable.StopWatchingForChange(SolbeTec.ResourcesNOV23.ChangedEventCallback _callback, System.String _property)
	{
	  Changeable.StopWatchingForChangeIn(watchedProperties, _callback, _property);
	}

	#endregion
	}
}
