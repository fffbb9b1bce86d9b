/*
 * Holds a room's width, height and persistence, each of which can be taken from another room's
 * roomSettings. The class implements IChangeable itself: a change goes first to local watchers and
 * is then passed to Owner, and the undo and redo hooks forward to Owner. Turning
 * inheritRoomSettings on copies every [CanInherit] property from the inherited settings into the
 * local fields through reflection. Writing any inheritable property while an inherited room exists
 * breaks inheritance first.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using SolbeTec.Inspector;

namespace SolbeTec.Resources
{
  [DataContract]
  public class GMRoomSettings : IChangeable
  {
	private GMRoom mInheritedRoom;
	private bool mInheritRoomSettings;
	/// <summary>
	/// A new room defaults to 1366 by 768.
	/// </summary>
	private int mWidth = 1366;
	private int mHeight = 768;
	private bool mPersistent;
	public GMRoom inheritedRoom
	{
	  get => Changeable.GetValue<GMRoom>(this.mInheritedRoom);
	  set
	  {
		// OnInheritedRoomChange is passed as the callback; it marks the owning GMRoom dirty and
		// does nothing when Owner is not a GMRoom.
		Changeable.SetResource<GMRoom>(ref this.mInheritedRoom, value, new ChangedEventCallback(this.OnInheritedRoomChange));
		this.Throw_Change("inheritedRoom");
	  }
	}

	private void OnInheritedRoomChange(object _sender, string _property)
	{
	  (this.Owner as GMRoom)?.SetDirty();
	}

	/// <summary>
	/// Null when no room is inherited, and then all getters read the local fields.
	/// </summary>
	private GMRoomSettings inheritedSettings => this.inheritedRoom?.roomSettings;

	[DataMember]
	public bool inheritRoomSettings
	{
	  get => Changeable.GetValue<bool>(this.mInheritRoomSettings);
	  set
	  {
		// The copy runs before the flag is stored, so while copying, each setter's
		// BreakInheritance sees the flag still false and returns without calling UpdateInheritance
		// again.
		if (value)
		  this.UpdateInheritance();
		Changeable.SetValueAndThrowChangeIn<bool>(value, ref this.mInheritRoomSettings, this, "inheritRoomSettings");
	  }
	}

	/// <summary>
	/// The lower bound of 1 only applies in the inspector; the setter does not check it.
	/// </summary>
	[InspectableLowerBound(LowerBound = 1f)]
	[CanInherit]
	[DataMember]
	public int Width
	{
	  get
	  {
		return !this.inheritRoomSettings || this.inheritedSettings == null ? Changeable.GetValue<int>(this.mWidth) : this.inheritedSettings.Width;
	  }
	  set
	  {
		if (this.inheritedSettings != null)
		  this.BreakInheritance();
		Changeable.SetValueAndThrowChangeIn<int>(value, ref this.mWidth, this, nameof (Width));
	  }
	}

	[InspectableLowerBound(LowerBound = 1f)]
	[CanInherit]
	[DataMember]
	public int Height
	{
	  get
	  {
		return !this.inheritRoomSettings || this.inheritedSettings == null ? Changeable.GetValue<int>(this.mHeight) : this.inheritedSettings.Height;
	  }
	  set
	  {
		if (this.inheritedSettings != null)
		  this.BreakInheritance();
		Changeable.SetValueAndThrowChangeIn<int>(value, ref this.mHeight, this, nameof (Height));
	  }
	}

	[CanInherit]
	[DataMember]
	public bool persistent
	{
	  get
	  {
		return !this.inheritRoomSettings || this.inheritedSettings == null ? Changeable.GetValue<bool>(this.mPersistent) : this.inheritedSettings.persistent;
	  }
	  set
	  {
		if (this.inheritedSettings != null)
		  this.BreakInheritance();
		Changeable.SetValueAndThrowChangeIn<bool>(value, ref this.mPersistent, this, "persistent");
	  }
	}

	internal void BreakInheritance()
	{
	  // Example: the parent has Width 1920 and Height 1080 and Width is set to 800; the flag is
	  // cleared, the parent's three values are copied into the local fields, and then the Width
	  // setter writes 800, so Height stays 1080.
	  bool inheritRoomSettings = this.inheritRoomSettings;
	  this.inheritRoomSettings = false;
	  if (!inheritRoomSettings)
		return;
	  this.UpdateInheritance();
	}

	private void UpdateInheritance()
	{
	  if (this.inheritedSettings != null)
	  {
		// Only Width, Height and persistent carry CanInherit, so only those three are copied; the
		// getter on the inherited settings follows that room's own inheritance.
		foreach (System.Reflection.PropertyInfo property in this.GetType().GetProperties())
		{
		  if (System.Reflection.CustomAttributeExtensions.IsDefined(property, typeof (CanInheritAttribute)))
			property.SetValue(this, property.GetValue(this.inheritedSettings));
		}
	  }
	  // Raised even when there is nothing to copy.
	  this.Throw_Change("inheritRoomSettings");
	}

	[IgnoreDataMember]
	[UndoDisable]
	[InspectableIgnore]
	public IChangeable Owner { get; set; }

	bool IChangeable.EventsSuppressed { get; set; }

	void IChangeable.PreUndo()
	{
	  IChangeable owner = this.Owner;
	  if (owner == null)
		return;
	  owner.PreUndo();
	}

	/// <summary>
	/// Undo and Redo return the object itself.
	/// </summary>
	object IChangeable.Undo() => this;

	void IChangeable.PostUndo()
	{
	  IChangeable owner = this.Owner;
	  if (owner == null)
		return;
	  owner.PostUndo();
	}

	void IChangeable.PreRedo()
	{
	  IChangeable owner = this.Owner;
	  if (owner == null)
		return;
	  owner.PreRedo();
	}

	object IChangeable.Redo() => this;

	void IChangeable.PostRedo()
	{
	  IChangeable owner = this.Owner;
	  if (owner == null)
		return;
	  owner.PostRedo();
	}

	void IChangeable.StoreUndoCommand(IUndoCommand _cmd)
	{
	  if (_cmd == null)
		return;
	  this.Owner?.StoreUndoCommand(_cmd);
	}

	/// <summary>
	/// Callbacks are keyed by property name.
	/// </summary>
	private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();

	public void Throw_Change(
	  [CallerMemberName] string _property = null,
	  object _object = null,
	  bool _setDirty = true)
	{
	  // The sender defaults to this settings object.
	  if (_object == null)
		_object = this;
	  Changeable.ThrowChangeIn(this.watchedProperties, _property, _object);
	  IChangeable owner = this.Owner;
	  if (owner == null)
		return;
	  // The same property name and dirty flag go up to the owner, so a room sees "Width" and not a
	  // prefixed name.
	  owner.Throw_Change(_property, _object, _setDirty);
	}

	void IChangeable.StartWatchingForChange(ChangedEventCallback _callback, string _property)
	{
	  Changeable.StartWatchingForChangeIn(this.watchedProperties, _callback, _property);
	}

	void IChangeable.StopWatchingForChange(ChangedEventCallback _callback, string _property)
	{
	  Changeable.StopWatchingForChangeIn(this.watchedProperties, _callback, _property);
	}
  }
}
