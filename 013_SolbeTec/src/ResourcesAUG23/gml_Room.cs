/*
 * Holds a room's size, persistence and view flags, each able to follow the matching settings
 * object of another room instead of its own fields. GMRoomSettings and GMRoomViewSettings share
 * one pattern. While the inherit flag is on and a parent room is set, getters read the parent's
 * getter. Any setter first breaks inheritance, which copies the parent's values into the local
 * fields before the new value is stored. Changes go to local watchers keyed by property name and
 * are then passed up to Owner, which also receives undo bracketing and undo commands.
 */
namespace SolbeTec.ResourcesAUG23;

using System.Xml.Serialization;
using System.Collections.Generic;
using SolbeTec.Inspector23;
using SolbeTec;
using SolbeTec.Lib;
using SolbeTec.Utils;
using GMSCLibrary23;
using System.Runtime.CompilerServices;
using System.Reflection;
using Newtonsoft.Json;
using System.Runtime.Serialization;

/// <summary>
/// Width, Height and persistent are the inheritable members. UpdateInheritance finds them by
/// reflection through CanInheritAttribute, so a new inheritable property needs that attribute to be
/// copied when inheritance starts or breaks.
/// </summary>
[System.Runtime.Serialization.DataContract]
public class GMRoomSettings : IChangeable
{
    // properties
    [UndoDisable]
    [InspectableIgnore]
    [IgnoreDataMember]
    public IChangeable Owner { get; set; }

    bool IChangeable.EventsSuppressed { get; set; }

    /// <summary>
    /// Turning the flag on runs UpdateInheritance before the value is stored. Each copied
    /// property's setter calls BreakInheritance, and since the flag is still off at that point,
    /// BreakInheritance only stores false and does not recurse. The last line then stores true.
    /// </summary>
    [DataMember]
    public bool inheritRoomSettings
    {
        get { return Changeable.GetValue(mInheritRoomSettings); }
        set
        {
            if (value) UpdateInheritance();
            Changeable.SetValueAndThrowChangeIn(value, ref mInheritRoomSettings, this);
        }
    }

    /// <summary>
    /// Not a data member. The setter attaches OnInheritedRoomChange to the new room through
    /// SetResource, then reports the change under the name inheritedRoom via CallerMemberName.
    /// </summary>
    public GMRoom inheritedRoom
    {
        get { return Changeable.GetValue(mInheritedRoom); }
        set
        {
            Changeable.SetResource(ref mInheritedRoom, value, OnInheritedRoomChange);
            Throw_Change();
        }
    }

    /// <summary>
    /// Marks the owning room dirty when the parent room changes; does nothing when Owner is not a
    /// GMRoom.
    /// </summary>
    private void OnInheritedRoomChange(object _sender, string _property)
    {
        (this.Owner as GMRoom)?.SetDirty();
    }

    /// <summary>
    /// Null when no parent room is set, in which case getters and setters use only the local
    /// fields.
    /// </summary>
    private GMRoomSettings inheritedSettings
    {
        get
        {
            return inheritedRoom?.roomSettings;
        }
    }

    [DataMember]
    [InspectableLowerBound(LowerBound = 1.0f)]
    [CanInherit]
    public int Width 
    { 
        // Example: with the flag on and a parent room 1920 wide, this returns 1920 whatever mWidth
        // holds. With the flag off or no parent it returns mWidth, 1366 by default.
        get {
            return inheritRoomSettings && inheritedSettings != null ?
                inheritedSettings.Width : Changeable.GetValue(mWidth); 
        }
        set
        {
            // Checks only for a parent, not the flag. When the flag is already off,
            // BreakInheritance just stores false again.
            if (inheritedSettings != null) BreakInheritance();
            Changeable.SetValueAndThrowChangeIn(value, ref mWidth, this);
        }
    }

    [DataMember]
    [InspectableLowerBound(LowerBound = 1.0f)]
    [CanInherit]
    public int Height
    {
        get
        {
            return inheritRoomSettings && inheritedSettings != null ?
                inheritedSettings.Height : Changeable.GetValue(mHeight);
        }
        set
        {
            if (inheritedSettings != null) BreakInheritance();
            Changeable.SetValueAndThrowChangeIn(value, ref mHeight, this);
        }
    }

    [DataMember]
    [CanInherit]
    public bool persistent
    {
        get
        {
            return inheritRoomSettings && inheritedSettings != null ?
                inheritedSettings.persistent : Changeable.GetValue(mPersistent);
        }
        set
        {
            if (inheritedSettings != null) BreakInheritance();
            Changeable.SetValueAndThrowChangeIn(value, ref mPersistent, this);
        }
    }

    // methods
    internal void BreakInheritance()
    {
        // The flag is read before it is cleared, so the parent's values are copied only when
        // inheritance was on. Example: parent 1920x1080 while inheriting; setting Height to 600
        // copies 1920, 1080 and the parent's persistent into the fields, then stores 600, so Width
        // still reads 1920.
        bool update = inheritRoomSettings;
        inheritRoomSettings = false;
        if (update) UpdateInheritance();
    }
    /// <summary>
    /// Copies every public property marked CanInherit through the parent's getters, so a parent
    /// that itself inherits gives its resolved values. With no parent, nothing is copied, but the
    /// inherit flag change is still reported.
    /// </summary>
    private void UpdateInheritance()
    {
        if (inheritedSettings != null)
        {
            var properties = GetType().GetProperties();

            foreach (var property in properties)
            {
                if (property.IsDefined(typeof(CanInheritAttribute)))
                    property.SetValue(this, property.GetValue(inheritedSettings));
            }
        }
        Throw_Change(nameof(inheritRoomSettings));
    }

    // property fields
    private int mWidth = 1366;
    private int mHeight = 768;
    private bool mPersistent = false;
    private GMRoom mInheritedRoom;
    private bool mInheritRoomSettings;

    // watchers
    private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();


    #region IChangeable

    /// <summary>
    /// Undo and redo bracketing is forwarded to Owner; this object keeps no undo state of its own.
    /// </summary>
    void IChangeable.PreUndo()
    {
        this.Owner?.PreUndo();
    }
    object IChangeable.Undo()
    {
        // No reference resources
        return this;
    }
    void IChangeable.PostUndo()
    {
        this.Owner?.PostUndo();
    }


    void IChangeable.PreRedo()
    {
        this.Owner?.PreRedo();
    }
    object IChangeable.Redo()
    {
        // No reference resources
        return this;
    }
    void IChangeable.PostRedo()
    {
        this.Owner?.PostRedo();
    }


    /// <summary>
    /// Null commands are dropped, and so is every command when there is no Owner.
    /// </summary>
    void IChangeable.StoreUndoCommand(IUndoCommand _cmd)
    {
        if (_cmd != null) this.Owner?.StoreUndoCommand(_cmd);
    }


    /// <summary>
    /// Watchers on this object are notified first, with _object defaulting to this. The same name,
    /// object and dirty flag then go to Owner, so the room sees changes made in its settings.
    /// </summary>
    public void Throw_Change([CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
    {
        if (_object == null) _object = this;
        Changeable.ThrowChangeIn(watchedProperties, _property, _object);
        this.Owner?.Throw_Change(_property, _object, _setDirty);
    }


    /// <summary>
    /// Callbacks are stored per property name, the same key Throw_Change looks up.
    /// </summary>
    void IChangeable.StartWatchingForChange(ChangedEventCallback _callback, string _property)
    {
        Changeable.StartWatchingForChangeIn(watchedProperties, _callback, _property);
    }


    void IChangeable.StopWatchingForChange(ChangedEventCallback _callback, string _property)
    {
        Changeable.StopWatchingForChangeIn(watchedProperties, _callback, _property);
    }

    #endregion
}

/// <summary>
/// Same inheritance pattern as GMRoomSettings, applied to the three view flags, whose parent is the
/// inherited room's viewSettings.
/// </summary>
[DataContract]
public class GMRoomViewSettings : IChangeable
{
    // properties
    [UndoDisable]
    [InspectableIgnore]
    [IgnoreDataMember]
    public IChangeable Owner { get; set; }

    bool IChangeable.EventsSuppressed { get; set; }

    /// <summary>
    /// As in GMRoomSettings, the copy runs before the flag is stored, so the copying setters see
    /// the old value and do not recurse.
    /// </summary>
    [DataMember]
    public bool inheritViewSettings
    {
        get { return Changeable.GetValue(mInheritViewSettings); }
        set
        {
            if (value) UpdateInheritance();
            Changeable.SetValueAndThrowChangeIn(value, ref mInheritViewSettings, this);
        }
    }

    public GMRoom inheritedRoom
    {
        get { return Changeable.GetValue(mInheritedRoom); }
        set
        {
            Changeable.SetResource(ref mInheritedRoom, value, OnInheritedRoomChange);
            Throw_Change();
        }
    }

    private void OnInheritedRoomChange(object _sender, string _property)
    {
        (this.Owner as GMRoom)?.SetDirty();
    }

    private GMRoomViewSettings inheritedSettings
    {
        get
        {
            return inheritedRoom?.viewSettings;
        }
    }

    [DataMember]
    [CanInherit]
    public bool enableViews
    {
        get
        {
            return inheritViewSettings && inheritedSettings != null ?
                inheritedSettings.enableViews : Changeable.GetValue(mEnableViews);
        }
        set
        {
            if (inheritedSettings != null) BreakInheritance();
            Changeable.SetValueAndThrowChangeIn(value, ref mEnableViews, this);
        }
    }

    [DataMember]
    [CanInherit]
    public bool clearViewBackground 
    { 
        get
        {
            return inheritViewSettings && inheritedSettings != null ?
                inheritedSettings.clearViewBackground : Changeable.GetValue(mClearViewBackground);
        }
        set
        {
            if (inheritedSettings != null) BreakInheritance();
            Changeable.SetValueAndThrowChangeIn(value, ref mClearViewBackground, this);
        }
    }

    [DataMember]
    [CanInherit]
    public bool clearDisplayBuffer
    {
        get
        {
            return inheritViewSettings && inheritedSettings != null ?
                inheritedSettings.clearDisplayBuffer : Changeable.GetValue(mClearDisplayBuffer);
        }
        set
        {
            if (inheritedSettings != null) BreakInheritance();
            Changeable.SetValueAndThrowChangeIn(value, ref mClearDisplayBuffer, this);
        }
    }

    // methods
    internal void BreakInheritance()
    {
        // The parent's view flags are copied into the fields only when inheritance was on before
        // this call.
        bool update = inheritViewSettings;
        inheritViewSettings = false;
        if (update) UpdateInheritance();
    }
    /// <summary>
    /// Only the three CanInherit flags are copied; inheritedRoom and the inherit flag itself are
    /// not.
    /// </summary>
    private void UpdateInheritance()
    {
        if (inheritedSettings != null)
        {
            var properties = GetType().GetProperties();

            foreach (var property in properties)
            {
                if (property.IsDefined(typeof(CanInheritAttribute)))
                    property.SetValue(this, property.GetValue(inheritedSettings));
            }
        }
        Throw_Change(nameof(inheritViewSettings));
    }

    // property fields
    private bool mEnableViews;
    private bool mClearViewBackground;
    /// <summary>
    /// Display buffer clearing defaults to on; the other two flags default to off.
    /// </summary>
    private bool mClearDisplayBuffer = true;

    private GMRoom mInheritedRoom;
    private bool mInheritViewSettings;

    // watchers
    private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();


    #region IChangeable

    void IChangeable.PreUndo()
    {
        this.Owner?.PreUndo();
    }
    object IChangeable.Undo()
    {
        // No reference resources
        return this;
    }
    void IChangeable.PostUndo()
    {
        this.Owner?.PostUndo();
    }


    void IChangeable.PreRedo()
    {
        this.Owner?.PreRedo();
    }
    object IChangeable.Redo()
    {
        // No reference resources
        return this;
    }
    void IChangeable.PostRedo()
    {
        this.Owner?.PostRedo();
    }


    void IChangeable.StoreUndoCommand(IUndoCommand _cmd)
    {
        if (_cmd != null) this.Owner?.StoreUndoCommand(_cmd);
    }


    /// <summary>
    /// Passes changes up to Owner exactly as GMRoomSettings.Throw_Change does.
    /// </summary>
    public void Throw_Change([CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
    {
        if (_object == null) _object = this;
        Changeable.ThrowChangeIn(watchedProperties, _property, _object);
        this.Owner?.Throw_Change(_property, _object, _setDirty);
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
}
