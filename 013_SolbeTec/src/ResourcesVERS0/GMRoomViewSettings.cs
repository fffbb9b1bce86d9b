/*
 * Holds a room's view switches: whether views are enabled, whether the view background is cleared
 * and whether the display buffer is cleared. Each one can come from another room's viewSettings.
 * Setting inheritViewSettings to true first copies the inheritable values into local fields.
 * Writing any switch while an inherited room exists breaks inheritance. Change notifications reach
 * local watchers first and then Owner, and the undo and redo calls are forwarded to Owner.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using SolbeTec.Inspector;

namespace SolbeTec.Resources
{
  [DataContract]
  public class GMRoomViewSettings : IChangeable
  {
	private GMRoom mInheritedRoom;
	private bool mInheritViewSettings;
	private bool mEnableViews;
	private bool mClearViewBackground;
	/// <summary>
	/// Only clearDisplayBuffer starts true; the other two switches start false.
	/// </summary>
	private bool mClearDisplayBuffer = true;

	public GMRoom inheritedRoom
	{
	  get => Changeable.GetValue<GMRoom>(this.mInheritedRoom);
	  set
	  {
		// The callback set here marks the owner dirty only when Owner is a GMRoom.
		Changeable.SetResource<GMRoom>(ref this.mInheritedRoom, value, new ChangedEventCallback(this.OnInheritedRoomChange));
		this.Throw_Change("inheritedRoom");
	  }
	}

	private void OnInheritedRoomChange(object _sender, string _property)
	{
	  (this.Owner as GMRoom)?.SetDirty();
	}

	/// <summary>
	/// When no room is inherited this is null, and every switch reads its own field.
	/// </summary>
	private GMRoomViewSettings inheritedSettings => this.inheritedRoom?.viewSettings;

	[DataMember]
	public bool inheritViewSettings
	{
	  get => Changeable.GetValue<bool>(this.mInheritViewSettings);
	  set
	  {
		// The values are copied while the flag is still false, so the setters' BreakInheritance
		// calls return at once instead of copying again.
		if (value)
		  this.UpdateInheritance();
		Changeable.SetValueAndThrowChangeIn<bool>(value, ref this.mInheritViewSettings, this, "inheritViewSettings");
	  }
	}

	[DataMember]
	[CanInherit]
	public bool enableViews
	{
	  get => !this.inheritViewSettings || this.inheritedSettings == null ? Changeable.GetValue<bool>(this.mEnableViews) : this.inheritedSettings.enableViews;
	  set
	  {
		if (this.inheritedSettings != null)
		  this.BreakInheritance();
		Changeable.SetValueAndThrowChangeIn<bool>(value, ref this.mEnableViews, this, nameof (enableViews));
	  }
	}

	[CanInherit]
	[DataMember]
	public bool clearViewBackground
	{
	  get => !this.inheritViewSettings || this.inheritedSettings == null ? Changeable.GetValue<bool>(this.mClearViewBackground) : this.inheritedSettings.clearViewBackground;
	  set
	  {
		if (this.inheritedSettings != null)
		  this.BreakInheritance();
		Changeable.SetValueAndThrowChangeIn<bool>(value, ref this.mClearViewBackground, this, nameof (clearViewBackground));
	  }
	}

	[CanInherit]
	[DataMember]
	public bool clearDisplayBuffer
	{
	  get => !this.inheritViewSettings || this.inheritedSettings == null ? Changeable.GetValue<bool>(this.mClearDisplayBuffer) : this.inheritedSettings.clearDisplayBuffer;
	  set
	  {
		if (this.inheritedSettings != null)
		  this.BreakInheritance();
		Changeable.SetValueAndThrowChangeIn<bool>(value, ref this.mClearDisplayBuffer, this, nameof (clearDisplayBuffer));
	  }
	}

	internal void BreakInheritance()
	{
	  // Example: the parent has enableViews true, and clearViewBackground is set to true; the flag
	  // is cleared, all three parent switches are copied locally, and then the new value is
	  // written, so enableViews stays true.
	  bool inheritViewSettings = this.inheritViewSettings;
	  this.inheritViewSettings = false;
	  if (!inheritViewSettings)
		return;
	  this.UpdateInheritance();
	}

	private void UpdateInheritance()
	{
	  if (this.inheritedSettings != null)
	  {
		// The three switches marked CanInherit are the only properties copied; inheritViewSettings
		// and Owner are skipped.
		foreach (System.Reflection.PropertyInfo property in this.GetType().GetProperties())
		{
		  if (System.Reflection.CustomAttributeExtensions.IsDefined(property, typeof (CanInheritAttribute)))
			property.SetValue(this, property.GetValue(this.inheritedSettings));
		}
	  }
	  // The change is raised whether or not any values were copied.
	  this.Throw_Change("inheritViewSettings");
	}

	[InspectableIgnore]
	[UndoDisable]
	[IgnoreDataMember]
	public IChangeable Owner { get; set; }

	/// <summary>
	/// This auto-property is stored but not read in this class.
	/// </summary>
	bool IChangeable.EventsSuppressed { get; set; }

	void IChangeable.PreUndo()
	{
	  IChangeable owner = this.Owner;
	  if (owner == null)
		return;
	  owner.PreUndo();
	}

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
	/// Watchers registered through StartWatchingForChange are kept here by property name.
	/// </summary>
	private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();

	public void Throw_Change(
	  [CallerMemberName] string _property = null,
	  object _object = null,
	  bool _setDirty = true)
	{
	  // Without an explicit object, the sender is the settings object itself.
	  if (_object == null)
		_object = this;
	  Changeable.ThrowChangeIn(this.watchedProperties, _property, _object);
	  IChangeable owner = this.Owner;
	  if (owner == null)
		return;
	  // With no Owner, only local watchers hear about the change.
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
