/*
 * Holds nine-slice settings: four guide insets, guide and highlight colours, a highlight style, an
 * enabled flag and one tile mode per slice. Each property reads through Changeable.GetValue and
 * writes through a Changeable setter, and most setters then raise a separately named change on
 * Owner. Throw_Change notifies callbacks stored in watchedProperties under the property name, then
 * forwards the same change to Owner, so edits bubble up to the containing object. The undo and
 * redo hooks only forward to Owner, and JSON round-tripping uses Newtonsoft with the shared
 * default settings.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesNOV23;

[DataContract]
public class GMNineSliceData : IChangeable, IJSONSerialise, ISerialise
{
    public enum eHighlightStyle
    {
        Inverted,
        Overlay,
    }

    /// <summary>
    /// None is -1, so Left through Centre take 0 to 4 and NumSlice equals 5, the count used to size
    /// the tile mode array.
    /// </summary>
    public enum eSlice
    {
        None = -1,
        Left,
        Top,
        Right,
        Bottom,
        Centre,
        NumSlice,
    }

    public enum eTileMode
    {
        Stretch,
        Repeat,
        Mirror,
        BlankRepeat,
        Hide,
    }

    private int mLeft;
    private int mTop;
    private int mRight;
    private int mBottom;
    /// <summary>
    /// Four entries, one per guide; the constructor fills each with the same colour.
    /// </summary>
    private uint[] mGuideColour;
    private uint mHighlightColour;
    private eHighlightStyle mHighlightStyle;
    private bool mEnabled;

    private eTileMode[] mTileMode;

    /// <summary>
    /// Fixed at 1.0 and exposed as text through resourceVersion.
    /// </summary>
    private SerialiseVersion version = new SerialiseVersion(1, 0);

    /// <summary>
    /// Values are assigned through the property setters; Owner is still null here, so the Owner
    /// notifications in those setters are skipped.
    /// </summary>
    public GMNineSliceData()
    {
        guideColour = new uint[4];
        for (int i = 0; i < guideColour.Length; i++)
            guideColour[i] = 0xFFFF00FF;

        highlightColour = 0x66FF8A00;

        // Five entries, each starting at Stretch, the enum's zero value.
        tileMode = new eTileMode[(int)eSlice.NumSlice];
    }

    /// <summary>
    /// The getter always reports the runtime type name, and the empty setter discards any value
    /// read from JSON; the large negative Order sorts it ahead of properties with a higher Order.
    /// </summary>
    [DataMemberAttribute]
    [JsonProperty(Order = -10540)]
    public string resourceType { get { return GetType().Name; } set { } }

    [DataMemberAttribute]
    public string resourceVersion { get { return version.ToString(); } }

    [DataMember]
    public int left
    {
        get
        {
            return Changeable.GetValue(mLeft);
        }
        set
        {
            // The change is raised under "left" on this object, while Owner receives
            // "ninesliceLeft"; the other setters follow the same pattern, except guideColour,
            // which forwards its plain name.
            Changeable.SetValueAndThrowChangeIn(value, ref mLeft, this, "left", true);

            Owner?.Throw_Change("ninesliceLeft");
        }
    }

    [DataMember]
    public int top
    {
        get
        {
            return Changeable.GetValue(mTop);
        }
        set
        {
            Changeable.SetValueAndThrowChangeIn(value, ref mTop, this, "top", true);

            Owner?.Throw_Change("ninesliceTop");
        }
    }

    [DataMember]
    public int right
    {
        get
        {
            return Changeable.GetValue(mRight);
        }
        set
        {
            Changeable.SetValueAndThrowChangeIn(value, ref mRight, this, "right", true);

            Owner?.Throw_Change("ninesliceRight");
        }
    }

    [DataMember]
    public int bottom
    {
        get
        {
            return Changeable.GetValue(mBottom);
        }
        set
        {
            Changeable.SetValueAndThrowChangeIn(value, ref mBottom, this, "bottom", true);

            Owner?.Throw_Change("ninesliceBottom");
        }
    }

    [DataMember]
    public uint[] guideColour
    {
        get
        {
            return Changeable.GetValue(mGuideColour);
        }
        set
        {
            Changeable.SetValueAndThrowChangeIn(value, ref mGuideColour, this, "guideColour", true);

            Owner?.Throw_Change("guideColour");
        }
    }

    [DataMember]
    public uint highlightColour 
    {
        get
        {
            return Changeable.GetValue(mHighlightColour);
        }
        set
        {
            Changeable.SetValueAndThrowChangeIn(value, ref mHighlightColour, this, "highlightColour", true);

            Owner?.Throw_Change("ninesliceHighlightColour");
        }
    }

    [DataMember]
    public eHighlightStyle highlightStyle 
    {
        get
        {
            return Changeable.GetValue(mHighlightStyle);
        }
        set
        {
            Changeable.SetValueAndThrowChangeIn(value, ref mHighlightStyle, this, "highlightStyle", true);

            Owner?.Throw_Change("ninesliceHighlightStyle");
        }
    }

    [DataMember]
    public bool enabled
    {
        get
        {
            return Changeable.GetValue(mEnabled);
        }
        set
        {
            Changeable.SetValueAndThrowChangeIn(value, ref mEnabled, this, "enabled", true);

            Owner?.Throw_Change("ninesliceEnabled");
        }
    }

    [DataMember]
    public eTileMode[] tileMode
    {
        get
        {
            return Changeable.GetValue(mTileMode);
        }
        set
        {
            // Unlike the other setters, this uses the Always variant and makes no separate Owner
            // call.
            Changeable.SetValueAndAlwaysThrowChangeIn(value, ref mTileMode, this, "tileMode", true);
        }
    }

    /// <summary>
    /// Maps a slice to its inset, so GetGuideValue(eSlice.Top) returns top; Centre, None and any
    /// out-of-range value fall through to 0.
    /// </summary>
    public int GetGuideValue(eSlice _slice)
    {
        switch (_slice)
        {
            default:
            case eSlice.None: return 0;
            case eSlice.Left: return left;
            case eSlice.Right: return right;
            case eSlice.Top: return top;
            case eSlice.Bottom: return bottom;
            case eSlice.Centre: return 0;
        }
    }

    #region IJSONSerialise
    public SerialiseVersion loadedVersion { get; set; }

    public string Serialise()
    {
        return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
    }

    public object Deserialise(string _object)
    {
        return JsonConvert.DeserializeObject<GMNineSliceData>(_object, JSONSerialiseInfo.DefaultSettings);
    }

    /// <summary>
    /// Overwrites this instance from JSON; on any exception the message is shown and false
    /// returned, and properties set before the failure can keep their new values.
    /// </summary>
    public bool Populate(string _object)
    {
        try
        {
            JsonConvert.PopulateObject(_object, this, JSONSerialiseInfo.DefaultSettings);
            return true;
        }
        catch (System.Exception e)
        {
            MessageIO.ShowError(e.Message);
            return false;
        }
    }

    /// <summary>
    /// Only parses and reserialises with the default settings, so no fields are renamed or
    /// converted.
    /// </summary>
    public string Upgrade(string _object)
    {
        return JsonConvert.SerializeObject(Newtonsoft.Json.Linq.JObject.Parse(_object), JSONSerialiseInfo.DefaultSettings);
    }

    /// <summary>
    /// An exact string comparison with this instance's current serialisation, so any difference in
    /// whitespace or property order yields false.
    /// </summary>
    public bool Verify(string _object)
    {
        string serialisedLocalVersion = Serialise();
        return _object == serialisedLocalVersion;
    }

    #endregion

    #region IChangeable
    [IgnoreDataMember]
    [UndoDisable]
    [InspectableIgnore]
    public IChangeable Owner { get; set; }

    /// <summary>
    /// Stored here but not read anywhere in this class.
    /// </summary>
    bool IChangeable.EventsSuppressed { get; set; } = false;

    void IChangeable.PreUndo()
    {
        this.Owner?.PreUndo();
    }

    /// <summary>
    /// Returns the same instance, so the undo system sees this object as the undo target.
    /// </summary>
    object IChangeable.Undo()
    {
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
        return this;
    }

    void IChangeable.PostRedo()
    {
        this.Owner?.PostRedo();
    }

    /// <summary>
    /// Null commands are dropped, and without an Owner every command is dropped.
    /// </summary>
    void IChangeable.StoreUndoCommand(IUndoCommand _cmd)
    {
        if (_cmd == null)
            return;

        this.Owner?.StoreUndoCommand(_cmd);
    }

    /// <summary>
    /// Maps a property name to the callbacks registered for it through StartWatchingForChange.
    /// </summary>
    readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();

    /// <summary>
    /// When no name is given, CallerMemberName supplies the calling member's name; _setDirty is
    /// only passed on to Owner.
    /// </summary>
    public void Throw_Change([CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
    {
        // Defaults the changed object to this instance, so watchers and Owner always receive a
        // non-null object.
        if (_object == null)
            _object = this;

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
}
