/*
 * One room view: a view rectangle, a viewport rectangle, borders, speeds and a followed object. It
 * implements IChangeable itself instead of using a base class. When inherit is on and
 * inheritedSettings is set, every CanInherit getter returns the inherited view's value, which may
 * itself read further up. Every setter first calls BreakInheritance, which copies the inherited
 * values into this view before the new value is stored. Change events go first to the callbacks in
 * watchedProperties and are then passed to Owner. The undo and redo hooks likewise defer to Owner.
 */
namespace SolbeTec.ResourcesJUN23;

using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;
using Newtonsoft.Json;

[DataContract]
public class GMRView : IChangeable
{
    private bool mInherit;
    /// <summary>
    /// This is the view whose values are read while inherit is on. When it is null, every getter
    /// uses this view's own fields whatever inherit says.
    /// </summary>
    public GMRView inheritedSettings = null;

    private bool mVisible;
    private int mXView, mYView, mWView, mHView;
    private int mXPort, mYPort, mWPort, mHPort;
    private int mHBorder = 32;
    private int mVBorder = 32;
    private int mHSpeed = -1;
    private int mVSpeed = -1;
    private GMObject mObjectRes = null;
    /// <summary>
    /// This maps property names to callbacks registered through StartWatchingForChange, and
    /// Throw_Change notifies them.
    /// </summary>
    private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();
        
    [DataMember]
    public bool inherit
    {
        get => this.mInherit;
        // Setting inherit directly copies no values. It raises an "inherit" change on every write,
        // even when the value is unchanged.
        set
        {
            this.mInherit = value;
            this.Throw_Change();
        }
    }

    /// <summary>
    /// This is null unless the owner is a GMRoom.
    /// </summary>
    public GMRoom parentRoom => (this.Owner as GMRoom)?.parentRoom;

    /// <summary>Whether or not the view should be visible.</summary>
    [DataMember]
    [CanInherit]
    public bool visible
    {
        get => !this.inherit || this.inheritedSettings == null ? this.mVisible : this.inheritedSettings.visible;
        set
        {
            // BreakInheritance runs before the store, so the copied value of this same property is
            // then overwritten by the new one.
            if (this.inheritedSettings != null)
                this.BreakInheritance();
            Changeable.SetValueAndThrowChangeIn(value, ref this.mVisible, (IChangeable) this, nameof (visible));
        }
    }

    [DataMember]
    [CanInherit]
    [Inspectable(Category = "Inspector_Category_View")]
    public int xview
    {
        get => !this.inherit || this.inheritedSettings == null ? this.mXView : this.inheritedSettings.xview;
        set
        {
            if (this.inheritedSettings != null)
                this.BreakInheritance();
            Changeable.SetValueAndThrowChangeIn(value, ref this.mXView, (IChangeable) this, nameof (xview));
        }
    }

    [DataMember]
    [CanInherit]
    [Inspectable(Category = "Inspector_Category_View")]
    public int yview
    {
        get => !this.inherit || this.inheritedSettings == null ? this.mYView : this.inheritedSettings.yview;
        set
        {
            if (this.inheritedSettings != null)
                this.BreakInheritance();
            Changeable.SetValueAndThrowChangeIn(value, ref this.mYView, (IChangeable) this, nameof (yview));
        }
    }

    [DataMember]
    [CanInherit]
    [InspectableLowerBound(LowerBound = 0, Category = "Inspector_Category_View")]
    public int wview
    {
        get => !this.inherit || this.inheritedSettings == null ? this.mWView : this.inheritedSettings.wview;
        set
        {
            if (this.inheritedSettings != null)
                this.BreakInheritance();
            Changeable.SetValueAndThrowChangeIn(value, ref this.mWView, (IChangeable) this, nameof (wview));
        }
    }

    [DataMember]
    [CanInherit]
    [InspectableLowerBound(LowerBound = 0, Category = "Inspector_Category_View")]
    public int hview
    {
        get => !this.inherit || this.inheritedSettings == null ? this.mHView : this.inheritedSettings.hview;
        set
        {
            if (this.inheritedSettings != null)
                this.BreakInheritance();
            Changeable.SetValueAndThrowChangeIn(value, ref this.mHView, (IChangeable) this, nameof (hview));
        }
    }

    [DataMember]
    [CanInherit]
    [Inspectable(Category = "Inspector_Category_Viewport")]
    public int xport
    {
        get => !this.inherit || this.inheritedSettings == null ? this.mXPort : this.inheritedSettings.xport;
        set
        {
            if (this.inheritedSettings != null)
                this.BreakInheritance();
            Changeable.SetValueAndThrowChangeIn(value, ref this.mXPort, (IChangeable) this, nameof (xport));
        }
    }

    [DataMember]
    [CanInherit]
    [Inspectable(Category = "Inspector_Category_Viewport")]
    public int yport
    {
        get => !this.inherit || this.inheritedSettings == null ? this.mYPort : this.inheritedSettings.yport;
        set
        {
            if (this.inheritedSettings != null)
                this.BreakInheritance();
            Changeable.SetValueAndThrowChangeIn(value, ref this.mYPort, (IChangeable) this, nameof (yport));
        }
    }

    [DataMember]
    [CanInherit]
    [InspectableLowerBound(LowerBound = 0, Category = "Inspector_Category_Viewport")]
    public int wport
    {
        get => !this.inherit || this.inheritedSettings == null ? this.mWPort : this.inheritedSettings.wport;
        set
        {
            if (this.inheritedSettings != null)
                this.BreakInheritance();
            Changeable.SetValueAndThrowChangeIn(value, ref this.mWPort, (IChangeable) this, nameof (wport));
        }
    }

    [DataMember]
    [CanInherit]
    [InspectableLowerBound(LowerBound = 0, Category = "Inspector_Category_Viewport")]
    public int hport
    {
        get => !this.inherit || this.inheritedSettings == null ? this.mHPort : this.inheritedSettings.hport;
        set
        {
            if (this.inheritedSettings != null)
                this.BreakInheritance();
            Changeable.SetValueAndThrowChangeIn(value, ref this.mHPort, (IChangeable) this, nameof (hport));
        }
    }

    [DataMember]
    [CanInherit]
    [InspectableLowerBound(LowerBound = 0)]
    public int hborder
    {
        get => !this.inherit || this.inheritedSettings == null ? this.mHBorder : this.inheritedSettings.hborder;
        set
        {
            if (this.inheritedSettings != null)
                this.BreakInheritance();
            Changeable.SetValueAndThrowChangeIn(value, ref this.mHBorder, (IChangeable) this, nameof (hborder));
        }
    }

    [DataMember]
    [CanInherit]
    [InspectableLowerBound(LowerBound = 0)]
    public int vborder
    {
        get => !this.inherit || this.inheritedSettings == null ? this.mVBorder : this.inheritedSettings.vborder;
        set
        {
            if (this.inheritedSettings != null)
                this.BreakInheritance();
            Changeable.SetValueAndThrowChangeIn(value, ref this.mVBorder, (IChangeable) this, nameof (vborder));
        }
    }

    [DataMember]
    [CanInherit]
    public int hspeed
    {
        get => !this.inherit || this.inheritedSettings == null ? this.mHSpeed : this.inheritedSettings.hspeed;
        set
        {
            if (this.inheritedSettings != null)
                this.BreakInheritance();
            Changeable.SetValueAndThrowChangeIn(value, ref this.mHSpeed, (IChangeable) this, nameof (hspeed));
        }
    }

    [DataMember]
    [CanInherit]
    public int vspeed
    {
        get => !this.inherit || this.inheritedSettings == null ? this.mVSpeed : this.inheritedSettings.vspeed;
        set
        {
            if (this.inheritedSettings != null)
                this.BreakInheritance();
            Changeable.SetValueAndThrowChangeIn(value, ref this.mVSpeed, (IChangeable) this, nameof (vspeed));
        }
    }

    [DataMember]
    [CanInherit]
    [JsonConverter(typeof(ResourceLinkConverter))]
    [GMSCLibrary23.GMSCSymbolicLink(typeof(FastSerialisation.ResourceSymbolicLink))]
    public GMObject objectId
    {
        get => !this.inherit || this.inheritedSettings == null ? this.mObjectRes : this.inheritedSettings.objectId;
        set
        {
            if (this.inheritedSettings != null)
                this.BreakInheritance();

            // SetResource receives OnObjectUpdate before the value store. The Throw_Change at the
            // end raises "objectId" whatever SetValueAndThrowChangeIn did.
            Changeable.SetResource(ref this.mObjectRes, value, new ChangedEventCallback(this.OnObjectUpdate));
            Changeable.SetValueAndThrowChangeIn(value, ref this.mObjectRes, (IChangeable) this, "objectId");
            this.Throw_Change();
        }
    }

    /// <summary>
    /// Only a rename or path change of the followed object marks the owning room dirty, and only
    /// when the owner is a GMRoom.
    /// </summary>
    void OnObjectUpdate(object _sender, string _property)
    {
        if ("name" == _property || "path" == _property)
            (this.Owner as GMRoom)?.SetDirty();
    }

    internal void BreakInheritance()
    {
        // Inherit is cleared before copying so that the getters stop reading through. As a result,
        // the setters called during the copy find inherit already false and do not copy again.
        var decouple = this.inherit;
        this.inherit = false;
        if (decouple)
            this.UpdateInheritance();
    }

    private void UpdateInheritance()
    {
        // Set a non-inheriting item to copy all the dam settings!
        if (this.inheritedSettings != null)
        {
            // Each CanInherit property is read from the inherited view and written through this
            // view's own setter. For example, setting xview to 5 first copies all inherited
            // values, including xview, and the setter then stores 5. Each copied write also raises
            // its own change events.
            PropertyInfo[] p = this.GetType().GetProperties();
            for (int i = 0; i < p.Length; i++)
                if (p[i].IsDefined(typeof(CanInheritAttribute)))
                    p[i].SetValue(this, p[i].GetValue(this.inheritedSettings));
        }
        // An "inherit" change is raised even when there was no inherited view to copy from.
        this.Throw_Change(nameof(inherit));
    }

    /// <summary>
    /// Owner is excluded from the inspector, undo and serialisation. When it is null, changes reach
    /// only the local watchers.
    /// </summary>
    [InspectableIgnore, UndoDisable, IgnoreDataMember] public IChangeable Owner { get; set; }

    /// <summary>
    /// Nothing in this class reads this flag.
    /// </summary>
    bool IChangeable.EventsSuppressed { get; set; }

    void IChangeable.PreUndo() => this.Owner?.PreUndo();

    /// <summary>
    /// Undo and Redo return the view itself, and the Pre and Post hooks forward to Owner.
    /// </summary>
    object IChangeable.Undo() => this;

    void IChangeable.PostUndo() => this.Owner?.PostUndo();

    void IChangeable.PreRedo() => this.Owner?.PreRedo();

    object IChangeable.Redo() => this;

    void IChangeable.PostRedo() => this.Owner?.PostRedo();

    void IChangeable.StoreUndoCommand(IUndoCommand _cmd)
    {
        // Null commands are dropped. Other commands are kept only when there is an owner to store
        // them.
        if (_cmd == null)
            return;
        this.Owner?.StoreUndoCommand(_cmd);
    }

    public void Throw_Change(
        [CallerMemberName] string _property = null,
        object _object = null,
        bool _setDirty = true)
    {
        // The property name defaults to the calling member, so a setter reports its own name. The
        // object defaults to this view, and _setDirty is passed only to the owner.
        if (_object == null)
            _object = (object) this;
        Changeable.ThrowChangeIn(this.watchedProperties, _property, _object);
        this.Owner?.Throw_Change(_property, _object, _setDirty);
    }

    /// <summary>
    /// Watching and unwatching both go through the same watchedProperties map that Throw_Change
    /// reads.
    /// </summary>
    void IChangeable.StartWatchingForChange(ChangedEventCallback _callback, string _property = null) => Changeable.StartWatchingForChangeIn(this.watchedProperties, _callback, _property);

    void IChangeable.StopWatchingForChange(ChangedEventCallback _callback, string _property = null) => Changeable.StopWatchingForChangeIn(this.watchedProperties, _callback, _property);
}
