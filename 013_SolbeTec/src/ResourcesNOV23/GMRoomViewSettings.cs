/*
 * Holds a room's view switches (whether views are enabled and whether the view background and
 * display buffer are cleared), which it can take from another room's view settings. A getter
 * returns the inherited room's value only while inheritViewSettings is on and that room has view
 * settings. Editing any of these values breaks inheritance: the parent's current values are copied
 * into the local fields first, and then the edited one is overwritten. Changes are announced to
 * callbacks registered for a property name and then passed to Owner, which also receives undo and
 * redo calls.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SolbeTec.ResourcesNOV23;

[DataContract]
public class GMRoomViewSettings : IChangeable
{
	private GMRoom mInheritedRoom;

	private bool mInheritViewSettings;

	private bool mEnableViews;

	private bool mClearViewBackground;

	/// <summary>
	/// Starts as true while the other two switches start as false.
	/// </summary>
	private bool mClearDisplayBuffer = true;

	private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();

	public GMRoom inheritedRoom
	{
		get
		{
			return Changeable.GetValue(mInheritedRoom);
		}
		set
		{
			Changeable.SetResource(ref mInheritedRoom, value, OnInheritedRoomChange);
			Throw_Change("inheritedRoom");
		}
	}

	/// <summary>
	/// Any change in the inherited room marks the room that owns these settings dirty.
	/// </summary>
	private void OnInheritedRoomChange(object _sender, string _property)
	{
		(Owner as GMRoom)?.SetDirty();
	}

	/// <summary>
	/// Null when no room is inherited or that room has no view settings, and the getters then read
	/// the local fields.
	/// </summary>
	private GMRoomViewSettings inheritedSettings => inheritedRoom?.viewSettings;

	[DataMember]
	public bool inheritViewSettings
	{
		get
		{
			return Changeable.GetValue(mInheritViewSettings);
		}
		set
		{
			// The parent's values are copied while the flag is still false, so the
			// BreakInheritance calls made by those setters find nothing to undo.
			if (value)
			{
				UpdateInheritance();
			}
			Changeable.SetValueAndThrowChangeIn(value, ref mInheritViewSettings, this, "inheritViewSettings");
		}
	}

	[DataMember]
	[CanInherit]
	public bool enableViews
	{
		get
		{
			if (!inheritViewSettings || inheritedSettings == null)
			{
				return Changeable.GetValue(mEnableViews);
			}
			return inheritedSettings.enableViews;
		}
		set
		{
			if (inheritedSettings != null)
			{
				// If a parent exists, its values are copied in first and then this new value
				// replaces enableViews, so only this switch changes and the rest keep the parent's
				// values.
				BreakInheritance();
			}
			Changeable.SetValueAndThrowChangeIn(value, ref mEnableViews, this, "enableViews");
		}
	}

	[DataMember]
	[CanInherit]
	public bool clearViewBackground
	{
		get
		{
			if (!inheritViewSettings || inheritedSettings == null)
			{
				return Changeable.GetValue(mClearViewBackground);
			}
			return inheritedSettings.clearViewBackground;
		}
		set
		{
			if (inheritedSettings != null)
			{
				BreakInheritance();
			}
			Changeable.SetValueAndThrowChangeIn(value, ref mClearViewBackground, this, "clearViewBackground");
		}
	}

	[DataMember]
	[CanInherit]
	public bool clearDisplayBuffer
	{
		get
		{
			if (!inheritViewSettings || inheritedSettings == null)
			{
				return Changeable.GetValue(mClearDisplayBuffer);
			}
			return inheritedSettings.clearDisplayBuffer;
		}
		set
		{
			if (inheritedSettings != null)
			{
				BreakInheritance();
			}
			Changeable.SetValueAndThrowChangeIn(value, ref mClearDisplayBuffer, this, "clearDisplayBuffer");
		}
	}

	internal void BreakInheritance()
	{
		bool flag = inheritViewSettings;
		inheritViewSettings = false;
		// Copying happens only on the call that actually turns inheritance off; the nested setter
		// calls see false and return.
		if (flag)
		{
			UpdateInheritance();
		}
	}

	private void UpdateInheritance()
	{
		if (inheritedSettings != null)
		{
			// Reflection goes through every public property with CanInherit, which here means
			// enableViews, clearViewBackground and clearDisplayBuffer, and sets each one from the
			// parent.
			PropertyInfo[] properties = GetType().GetProperties();
			foreach (PropertyInfo propertyInfo in properties)
			{
				if (propertyInfo.IsDefined(typeof(CanInheritAttribute)))
				{
					propertyInfo.SetValue(this, propertyInfo.GetValue(inheritedSettings));
				}
			}
		}
		// Sent whether or not any values were copied.
		Throw_Change("inheritViewSettings");
	}

	[SolbeTec.Inspector23.InspectableIgnore]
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
		// Null commands are ignored, and all others are passed to the owner, if one is set.
		if (_cmd != null)
		{
			Owner?.StoreUndoCommand(_cmd);
		}
	}

	public void Throw_Change([CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
	{
		if (_object == null)
		{
			_object = this;
		}
		// Callbacks watching this property run first, and then the change goes up to Owner with
		// the same setDirty value.
		Changeable.ThrowChangeIn(watchedProperties, _property, _object);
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
