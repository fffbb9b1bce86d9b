/*
 * Holds one typed name/value setting for an effect and plugs it into the editor's change-tracking
 * and undo system. Each property read and write goes through the shared Changeable helpers. Writes
 * raise change events for this object's own watchers and then pass them up the chain through
 * Owner. Undo and redo hooks do no work here and simply hand off to Owner. Writing the value of a
 * prop owned by an inheriting room layer first breaks that layer's inheritance, so the edit stays
 * local.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesAUG23;

[DataContract]
public class GMEffectProp : IChangeable
{
    private eEffectPropType mType;

    private string mName;

    private string mValue;

    /// <summary>
    /// Watchers registered on this instance, keyed by property name; each instance starts with an
    /// empty map, so the copy constructor does not carry watchers over.
    /// </summary>
    private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();

    [DataMember]
    public eEffectPropType type
    {
        get
        {
            return Changeable.GetValue(mType);
        }
        set
        {
            Changeable.SetValueAndThrowChangeIn(value, ref mType, this);
        }
    }

    [DataMember]
    public string name
    {
        get
        {
            return Changeable.GetValue(mName);
        }
        set
        {
            Changeable.SetValueAndThrowChangeIn(value, ref mName, this);
        }
    }

    [DataMember]
    public string value
    {
        get
        {
            return Changeable.GetValue(mValue);
        }
        set
        {
            // The prop's owner is expected to be held by a layer, so Owner.Owner is checked for a
            // GMRLayer; any other owner chain skips the inheritance step.
            GMRLayer gMRLayer = Owner?.Owner as GMRLayer;
            // Inheritance is broken only when the layer both has an inherited layer and is still
            // taking its settings from it, and this happens before the new value is stored.
            if (gMRLayer != null && gMRLayer.inheritedLayer != null && gMRLayer.inheritLayerSettings)
            {
                gMRLayer.BreakInheritance(true);
            }
            Changeable.SetValueAndThrowChangeIn(value, ref mValue, this);
        }
    }

    [InspectableIgnore]
    [UndoDisable]
    [IgnoreDataMember]
    public IChangeable Owner { get; set; }

    bool IChangeable.EventsSuppressed { get; set; }

    public GMEffectProp()
    {
    }

    public GMEffectProp(eEffectPropType _type, string _name, string _value)
    {
        mType = _type;
        mName = _name;
        mValue = _value;
    }

    /// <summary>
    /// Copies the three fields directly, so no change events fire and Owner is left unset until the
    /// caller assigns it.
    /// </summary>
    public GMEffectProp(GMEffectProp _other)
    {
        mType = _other.mType;
        mName = _other.mName;
        mValue = _other.mValue;
    }

    /// <summary>
    /// Writes the field directly instead of going through the value setter, so the owning layer's
    /// inheritance is not broken. A single "value" change is then raised by hand; a null source
    /// does nothing.
    /// </summary>
    internal void CopyValue(GMEffectProp _prop)
    {
        if (_prop != null)
        {
            mValue = _prop.value;
            Throw_Change("value");
        }
    }

    void IChangeable.PreUndo()
    {
        Owner?.PreUndo();
    }

    /// <summary>
    /// Undo and Redo return the prop itself; the owner's Pre and Post hooks around them do the
    /// actual work.
    /// </summary>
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
        // Null commands are dropped rather than forwarded to the owner.
        if (_cmd != null)
        {
            Owner?.StoreUndoCommand(_cmd);
        }
    }

    /// <summary>
    /// Local watchers are notified first, then the same property name and object go to Owner.
    /// Because of this, a change on a nested prop reaches every ancestor with the original sender,
    /// and the default sender is this prop.
    /// </summary>
    public void Throw_Change([CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
    {
        if (_object == null)
        {
            _object = this;
        }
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
