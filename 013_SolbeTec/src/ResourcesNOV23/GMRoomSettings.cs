/*
 * Holds a room's size and persistence, which it can take from another room's settings. While
 * inheritRoomSettings is on and the inherited room has settings, the CanInherit getters read those
 * settings; any setter breaks inheritance, which first copies the parent's current values into the
 * local fields so the other values keep what they showed. Change notifications go to callbacks
 * registered per property name and then up to Owner, and undo, redo and undo-command storage are
 * handed to Owner as well.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesNOV23;

[DataContract]
public class GMRoomSettings : IChangeable
{
	/// <summary>
	/// Defaults used when the settings do not inherit and nothing else was set.
	/// </summary>
	private int mWidth = 1366;

	private int mHeight = 768;

	private GMRoom mInheritedRoom;

	private bool mInheritRoomSettings;

	/// <summary>
	/// Maps a property name to the callbacks registered for it; Throw_Change calls these before
	/// telling Owner.
	/// </summary>
	private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();

	private bool mPersistent;

	public GMRoom inheritedRoom
	{
		get
		{
			return Changeable.GetValue(mInheritedRoom);
		}
		set
		{
			// The callback marks the owning room dirty whenever the inherited room reports a
			// change, so edits to the parent room count as changes to this room.
			Changeable.SetResource(ref mInheritedRoom, value, OnInheritedRoomChange);
			Throw_Change("inheritedRoom");
		}
	}

	private void OnInheritedRoomChange(object _sender, string _property)
	{
		(Owner as GMRoom)?.SetDirty();
	}

	/// <summary>
	/// Null when no room is inherited, which makes every getter use the local fields.
	/// </summary>
	private GMRoomSettings inheritedSettings => inheritedRoom?.roomSettings;

	[DataMember]
	public bool inheritRoomSettings
	{
		get
		{
			return Changeable.GetValue(mInheritRoomSettings);
		}
		set
		{
			// Copying runs before the flag is stored: each copied setter calls BreakInheritance,
			// which still sees the flag as false and so does not copy again.
			if (value)
			{
				UpdateInheritance();
			}
			Changeable.SetValueAndThrowChangeIn(value, ref mInheritRoomSettings, this, "inheritRoomSettings");
		}
	}

	[DataMember]
	[InspectableLowerBound(LowerBound = 1f)]
	[CanInherit]
	public int Width
	{
		get
		{
			if (!inheritRoomSettings || inheritedSettings == null)
			{
				return Changeable.GetValue(mWidth);
			}
			return inheritedSettings.Width;
		}
		set
		{
			if (inheritedSettings != null)
			{
				// BreakInheritance copies all parent values first, and then this assignment
				// overwrites Width: with a parent of 800 by 600 and Width set to 500, the room
				// ends up 500 by 600 and no longer inheritting.
				BreakInheritance();
			}
			Changeable.SetValueAndThrowChangeIn(value, ref mWidth, this, "Width");
		}
	}

	[DataMember]
	[InspectableLowerBound(LowerBound = 1f)]
	[CanInherit]
	public int Height
	{
		get
		{
			if (!inheritRoomSettings || inheritedSettings == null)
			{
				return Changeable.GetValue(mHeight);
			}
			return inheritedSettings.Height;
		}
		set
		{
			if (inheritedSettings != null)
			{
				BreakInheritance();
			}
			Changeable.SetValueAndThrowChangeIn(value, ref mHeight, this, "Height");
		}
	}

	[DataMember]
	[CanInherit]
	public bool persistent
	{
		get
		{
			if (!inheritRoomSettings || inheritedSettings == null)
			{
				return Changeable.GetValue(mPersistent);
			}
			return inheritedSettings.persistent;
		}
		set
		{
			if (inheritedSettings != null)
			{
				BreakInheritance();
			}
			Changeable.SetValueAndThrowChangeIn(value, ref mPersistent, this, "persistent");
		}
	}

	internal void BreakInheritance()
	{
		bool flag = inheritRoomSettings;
		inheritRoomSettings = false;
		// Copying only when inheritance was on stops the copy's own setter calls from looping,
		// because by then the flag is already false.
		if (flag)
		{
			UpdateInheritance();
		}
	}

	private void UpdateInheritance()
	{
		if (inheritedSettings != null)
		{
			// Every public property marked CanInherit is copied through its setter, here Width,
			// Height and persistent, so the local fields match the parent's values.
			PropertyInfo[] properties = GetType().GetProperties();
			foreach (PropertyInfo propertyInfo in properties)
			{
				if (propertyInfo.IsDefined(typeof(CanInheritAttribute)))
				{
					propertyInfo.SetValue(this, propertyInfo.GetValue(inheritedSettings));
				}
			}
		}
		// Raised even when there is no inherited room and nothing was copied.
		Throw_Change("inheritRoomSettings");
	}

	[InspectableIgnore]
	[UndoDisable]
	[IgnoreDataMember]
	public IChangeable Owner { get; set; }

	bool IChangeable.EventsSuppressed { get; set; }

	void IChangeable.PreUndo()
	{
		Owner?.PreUndo();
	}

	object IChangeable.Undo()
	{
		return this;
	}

	void IChangeable.PostUndo()
	{
		Owner?.PostUndo();
	}

	void IChangeable.PreRedo()
	{
		Owner?.PreRedo();
	}

	object IChangeable.Redo()
	{
		return this;
	}

	void IChangeable.PostRedo()
	{
		Owner?.PostRedo();
	}

	void IChangeable.StoreUndoCommand(IUndoCommand _cmd)
	{
		// Null commands are dropped; any other command is stored by the owner, if one is set.
		if (_cmd != null)
		{
			Owner?.StoreUndoCommand(_cmd);
		}
	}

	public void Throw_Change([CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
	{
		if (_object == null)
		{
			// Listeners receive this settings object unless another object is named.
			_object = this;
		}
		Changeable.ThrowChangeIn(watchedProperties, _property, _object);
		// Local watchers are told first, then the owner gets the same property name and object
		// along with the setDirty flag.
		Owner?.Throw_Change(_property, _object, _setDirty);
	}

	void IChangeable.StartWatchingForChange(ChangedEventCallback _callback, string _property)
	{
		Changeable.StartWatchingForChangeIn(watchedProperties, _callback, _property);
	}

	void IChangeable.StopWatchingForChange(ChangedEventCallback _callback, string _property)
	{
		Changeable.StopWatchingForChangeIn(watchedProperties, _callback, _property);
	}
}
