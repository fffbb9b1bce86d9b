/*
 * Holds a room's physics world values, which can mirror the physics settings of a linked room.
 * While inheritPhysicsSettings is on and a room is linked, the getters return that room's values.
 * Setting any inheritable value first breaks inheritance, which copies the linked values into
 * local fields, so the values shown do not jump. Changes go to local watchers and then up to
 * Owner, and undo and redo calls are passed to Owner as well.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using SolbeTec.Inspector23LTS22;

namespace SolbeTec.ResourcesLTS22
{
  [DataContract]
  public class GMRoomPhysicsSettings : IChangeable
  {
    #region Members

    #region Inheritance

    private GMRoom mInheritedRoom;
    public GMRoom inheritedRoom
    {
      get { return Changeable.GetValue(mInheritedRoom); }
      // Whenever the callback runs, it marks the owning room dirty if that owner is a GMRoom.
      set { Changeable.SetResource(ref mInheritedRoom, value, OnInheritedRoomChange, null); Throw_Change(); }
    }

    private void OnInheritedRoomChange(object _sender, string _property)
    {
      (Owner as GMRoom)?.SetDirty();
    }

    /// <summary>
    /// Null when no room is linked.
    /// </summary>
    private GMRoomPhysicsSettings inheritedSettings => inheritedRoom?.physicsSettings;
    #endregion

    [DataMember]
    public bool inheritPhysicsSettings
    {
      get { return Changeable.GetValue(mInheritPhysicsSettings); }
      // Turning inheritance on first copies the linked values into the local fields. The flag is
      // still false during that copy, so the setters it calls do not recurse.
      set { if (value) { UpdateInheritance(); } Changeable.SetValueAndThrowChangeIn(value, ref mInheritPhysicsSettings, this); }
    }
    private bool mInheritPhysicsSettings;

    [DataMember]
    [CanInherit]
    public bool PhysicsWorld
    {
      get { return ((!inheritPhysicsSettings) || (inheritedSettings == null)) ? Changeable.GetValue(mPhysicsWorld) : inheritedSettings.PhysicsWorld; }
      // Example: while inheriting a Y gravity of 10, setting X to 5 first copies all four linked
      // values locally, then stores 5, so Y stays 10.
      set { if (inheritedSettings != null) { BreakInheritance(); } Changeable.SetValueAndThrowChangeIn(value, ref mPhysicsWorld, this); }
    }
    private bool mPhysicsWorld;

    [DataMember]
    [CanInherit]
    public float PhysicsWorldGravityX
    {
      get { return ((!inheritPhysicsSettings) || (inheritedSettings == null)) ? Changeable.GetValue(mPhysicsWorldGravityX) : inheritedSettings.PhysicsWorldGravityX; }
      set { if (inheritedSettings != null) { BreakInheritance(); } Changeable.SetValueAndThrowChangeIn(value, ref mPhysicsWorldGravityX, this); }
    }
    private float mPhysicsWorldGravityX;

    [DataMember]
    [CanInherit]
    public float PhysicsWorldGravityY
    {
      get { return ((!inheritPhysicsSettings) || (inheritedSettings == null)) ? Changeable.GetValue(mPhysicsWorldGravityY) : inheritedSettings.PhysicsWorldGravityY; }
      set { if (inheritedSettings != null) { BreakInheritance(); } Changeable.SetValueAndThrowChangeIn(value, ref mPhysicsWorldGravityY, this); }
    }
    private float mPhysicsWorldGravityY = 10.0f;

    [DataMember]
    [CanInherit]
    public float PhysicsWorldPixToMetres
    {
      get { return ((!inheritPhysicsSettings) || (inheritedSettings == null)) ? Changeable.GetValue(mPhysicsWorldPixToMetres) : inheritedSettings.PhysicsWorldPixToMetres; }
      set { if (inheritedSettings != null) { BreakInheritance(); } Changeable.SetValueAndThrowChangeIn(value, ref mPhysicsWorldPixToMetres, this); }
    }
    private float mPhysicsWorldPixToMetres = 0.1f;

    #region Inheritance

    /// <summary>
    /// The flag is cleared before copying, so the setters UpdateInheritance calls see false and do
    /// not break inheritance again. Values are copied only if inheritance was on.
    /// </summary>
    internal void BreakInheritance()
    {
      bool lInheritPhysicsSettings = inheritPhysicsSettings;
      inheritPhysicsSettings = false;
      if (lInheritPhysicsSettings)
        UpdateInheritance();
    }

    private void UpdateInheritance()
    {
      if (inheritedSettings != null)
      {
        // Copies every public property marked CanInherit, here the four world values, through its
        // getter on the linked settings and its setter on this object.
        PropertyInfo[] lProperties = GetType().GetProperties();

        foreach (PropertyInfo lProperty in lProperties)
        {
          if (Attribute.IsDefined(lProperty, typeof(CanInheritAttribute)))
          {
            lProperty.SetValue(this, lProperty.GetValue(inheritedSettings));
          }
        }
      }
      // The change is raised even when no room is linked.
      Throw_Change("inheritPhysicsSettings");
    }

    #endregion

    #region IChangeable

    #region Members

    [InspectableIgnore]
    [UndoDisable]
    [IgnoreDataMember]
    public IChangeable Owner { get; set; }

    #endregion

    /// <summary>
    /// Callbacks registered per property name.
    /// </summary>
    private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();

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

    /// <summary>
    /// Null commands are dropped; others are passed to the owner to store.
    /// </summary>
    void IChangeable.StoreUndoCommand(IUndoCommand _cmd)
    {
      if (_cmd == null) return;
      Owner?.StoreUndoCommand(_cmd);
    }

    /// <summary>
    /// The property name defaults to the caller's member name. Local watchers are notified first,
    /// then the same change bubbles up to Owner with the original object.
    /// </summary>
    public void Throw_Change([CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
    {
      if (_object == null) _object = this;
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

    #endregion

    #endregion
  }
}
