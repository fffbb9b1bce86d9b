/*
 * Models an animation sequence resource: timing and playback settings, canvas backdrop and origin
 * values, event keyframe stores, and a top-level list of tracks that may each hold nested tracks
 * and events. Most property reads go through GetValue and most writes through a
 * SetValue...ThrowChange helper, so edits raise change notifications from the base class. A
 * sequence either stands alone, with a name-based .yy path under the sequences directory, or is
 * hosted by a sprite; when hosted, it exposes no path, is not renamed, and skips writing its
 * sprite link when that sprite is its parent. Tracks enter and leave through AddResource and
 * RemoveResource, which keep each track's parent pointing at this sequence. PostDeserialise
 * restores those parent links after loading and then lets each track load its own children.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using ProjectTool;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GMSCLibrary23;
using SolbeTec.Inspector23;
using SolbeTec.ResourcesAUG23.FastSerialisation;

namespace SolbeTec.ResourcesAUG23
{
  /// <inheritdoc/>
  [DataContract]
  public class GMSequence : ResourceBase, IResourceContainer, ICanvasSettings
  {
    /// <summary>
    /// Link to a sprite. NameMustBeUnique reads this field directly rather than through GetValue,
    /// and a non-null link lifts the unique-name rule.
    /// </summary>
    private GMSprite mSprite = null;
    private eSequenceTimeUnits mTimeUnits = eSequenceTimeUnits.Frames;
    private eSequencePlayback mPlayback;
    /// <summary>
    /// Default playback speed is 60, which the inspector labels as frames per second.
    /// </summary>
    private float mPlaybackSpeed = 60;
    private eAnimSpeedType mPlaybackSpeedType;
    private float mHeadPosition;
    private bool mAutoRecord = true;
    private float mVolume = 1.0f;
    /// <summary>
    /// Default length is 60. The inspector labels it in frames and keeps it at 0 or more.
    /// </summary>
    private float mLength = 60;
    private KeyframeStore<MessageEventKeyframe> mEvents = new KeyframeStore<MessageEventKeyframe>();
    private KeyframeStore<MomentsEventKeyframe> m_moments = new KeyframeStore<MomentsEventKeyframe>();
    private ResourceList<GMBaseTrack> mTracks = new ResourceList<GMBaseTrack>();
    private Point mVisibleRange;
    private bool mLockOrigin;
    private bool mShowBackdrop = true;
    private bool mShowBackdropImage;
    private string mBackdropImagePath = "";
    private float mBackdropImageOpacity = 0.5f;
    /// <summary>
    /// The default backdrop frame is 1366 by 768, and the inspector keeps each dimension at 1 or
    /// more.
    /// </summary>
    private int mBackdropWidth = 1366;
    private int mBackdropHeight = 768;
    private float mBackdropXOffset;
    private float mBackdropYOffset;
    private int mXorigin;
    private int mYorigin;
    /// <summary>
    /// Created here and again in the constructor. PostDeserialise or Upgrade recreates it when a
    /// loaded file lacks it.
    /// </summary>
    private ResourceDictionary<int, string> m_eventToFunction = new();
    private GMScript m_eventStubScript;

    [DataMember]
    [JsonConverter( typeof( ResourceLinkConverter ) )]
    [GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
    public GMSprite spriteId { get => GetValue(ref mSprite); set => UpdateResourceReference(value, ref mSprite); }
    /// <summary>
    /// Newtonsoft calls this ShouldSerialize hook before writing spriteId. When the sequence's
    /// parent is that same sprite, the link is omitted because the host implies it. A null link
    /// under a null parent is also skipped, because both sides are equal.
    /// </summary>
    public bool ShouldSerializespriteId() => parent != spriteId;
    [DataMember]
    [Inspectable( "Inspector_TimeUnits", Category = "Inspector_Category_Properties", Order = 10, AutoExpand = true )]
    public eSequenceTimeUnits timeUnits { get => GetValue( ref mTimeUnits ); set => SetValueAndThrowChange( value, ref mTimeUnits ); }
    [DataMember]
    public eSequencePlayback playback { get => GetValue(ref mPlayback); set => SetValueAndThrowChange(value, ref mPlayback); }
    [DataMember]
    [Inspectable( "Inspector_SpeedFPS", Category = "Inspector_Category_Properties", Order = 20 )]
    public float playbackSpeed { get => GetValue( ref mPlaybackSpeed ); set => SetValueAndThrowChange( value, ref mPlaybackSpeed ); }
    [DataMember]
    public eAnimSpeedType playbackSpeedType { get => GetValue(ref mPlaybackSpeedType); set => SetValueAndThrowChange(value, ref mPlaybackSpeedType); }
    [DataMember]
    public bool autoRecord { get => GetValue( ref mAutoRecord ); set => SetValueAndThrowChange( value, ref mAutoRecord ); }
    [DataMember]
    public float volume { get => GetValue( ref mVolume ); set => SetValueAndThrowChange( value, ref mVolume ); }
    [UndoDisable]
    public float headPosition { get => GetValue(ref mHeadPosition); set => SetValueAndThrowChangeNoDirty(value, ref mHeadPosition); }
    [DataMember]
    [InspectableLowerBound( LocalisedName = "Inspector_LengthFrames", LowerBound = 0, Category = "Inspector_Category_Properties", Order = 30 )]
    public float length { get => GetValue( ref mLength ); set => SetValueAndThrowChange( value, ref mLength ); }

    [DataMember]
    public KeyframeStore<MessageEventKeyframe> events { get => GetValue( ref mEvents ); set => SetValueAndThrowChange( value, ref mEvents ); }
    [DataMember]
    public KeyframeStore<MomentsEventKeyframe> moments { get => GetValue( ref m_moments ); set => SetValueAndThrowChange( value, ref m_moments ); }
    [DataMember]
    public ResourceList<GMBaseTrack> tracks { get => GetValue(ref mTracks);
      set
      {
        // The setter bypasses the SetValue helpers. It stores the list as given, even null, and
        // always raises the "tracks" change whether or not anything differs.
        mTracks = value;
        // Parents are reassigned only while the resource is active. Lists assigned during loading
        // get their parent links in PostDeserialise instead.
        if( value != null && ResourceState.Active == State )
        {
          foreach( GMBaseTrack track in value )
          {
            track.parent = this;
          }
        }

        Throw_Change( "tracks", null, true );
      }
    }
    [DataMember]
    public Point visibleRange { get => GetValue(ref mVisibleRange); set => SetValueAndThrowChange(value, ref mVisibleRange); }
    [DataMember]
    public bool lockOrigin { get => GetValue( ref mLockOrigin ); set => SetValueAndThrowChange( value, ref mLockOrigin ); }
    [DataMember]
    [Inspectable( "SequenceCanvas_BackdropEnabled", Category = "Inspector_Category_CanvasFrame", Order = 40 )]
    public bool showBackdrop { get => GetValue( ref mShowBackdrop ); set => SetValueAndThrowChange( value, ref mShowBackdrop ); }
    [DataMember]
    [Inspectable( "Inspector_BackdropImage", Category = "Inspector_Category_CanvasFrame", Order = 90 )]
    public bool showBackdropImage { get => GetValue( ref mShowBackdropImage ); set => SetValueAndThrowChange( value, ref mShowBackdropImage ); }
    [DataMember]
    [Inspectable( CustomLayout = "Inspector_ImageFileBrowser", Category = "Inspector_Category_CanvasFrame", Order = 100 )]
    public string backdropImagePath { get => GetValue( ref mBackdropImagePath ); set => SetValueAndThrowChange( value, ref mBackdropImagePath ); }
    [DataMember]
    [InspectableRange(LocalisedName = "Inspector_Opacity", Category = "Inspector_Category_CanvasFrame", MinRange = 0.0f, MaxRange = 1.0f, StepIncrement = 0.1f, Order = 110)]
    public float backdropImageOpacity { get => GetValue(ref mBackdropImageOpacity); set => SetValueAndThrowChange(value, ref mBackdropImageOpacity); }
    [DataMember]
    [InspectableLowerBound( LocalisedName = "Inspector_BackdropSize", Category = "Inspector_Category_CanvasFrame", FieldName = "Inspector_Field_Width", LowerBound = 1.0f, AutoExpand = true, Order = 50 )]
    public int backdropWidth { get => GetValue( ref mBackdropWidth ); set => SetValueAndThrowChange( value, ref mBackdropWidth ); }
    [DataMember]
    [InspectableLowerBound( LocalisedName = "Inspector_BackdropSize", Category = "Inspector_Category_CanvasFrame", FieldName = "Inspector_Field_Height", LowerBound = 1.0f, AutoExpand = true, Order = 60 )]
    public int backdropHeight { get => GetValue( ref mBackdropHeight ); set => SetValueAndThrowChange( value, ref mBackdropHeight ); }
    [DataMember]
    [Inspectable( "Inspector_Offset", Category = "Inspector_Category_CanvasFrame", FieldName = "Inspector_Field_X", Order = 120 )]
    public float backdropXOffset { get => GetValue( ref mBackdropXOffset ); set => SetValueAndThrowChange( value, ref mBackdropXOffset ); }
    [DataMember]
    [Inspectable( "Inspector_Offset", Category = "Inspector_Category_CanvasFrame", FieldName = "Inspector_Field_Y", Order = 130 )]
    public float backdropYOffset { get => GetValue( ref mBackdropYOffset ); set => SetValueAndThrowChange( value, ref mBackdropYOffset ); }
    [DataMember]
    [Inspectable( "Inspector_Origin", Category = "Inspector_Category_CanvasFrame", FieldName = "Inspector_Field_X", Order = 70 )]
    public int xorigin { get => GetValue( ref mXorigin ); set => SetValueAndThrowChange( value, ref mXorigin ); }
    [DataMember]
    [Inspectable( "Inspector_Origin", Category = "Inspector_Category_CanvasFrame", FieldName = "Inspector_Field_Y", Order = 80 )]
    public int yorigin { get => GetValue( ref mYorigin ); set => SetValueAndThrowChange( value, ref mYorigin ); }
    /// <summary>
    /// The getter reads the field directly, and the setter uses the always-throw variant, so
    /// assigning the same dictionary again still raises a change.
    /// </summary>
    [DataMember]
    public ResourceDictionary<int, string> eventToFunction { get => m_eventToFunction; set => SetValueAndAlwaysThrowChange( value, ref m_eventToFunction ); }
    [DataMember]
    [JsonConverter(typeof(ResourceLinkConverter))]
    [GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
    public GMScript eventStubScript { get => m_eventStubScript; set => SetValueAndThrowChange(value, ref m_eventStubScript); }

    /// <inheritdoc/>
    public override string GetPath( [AllowNull] string? _name = null )
    {
      // Example: with name "walk" and no parent, calling with no _name gives "walk.yy", and
      // passing "run" gives "run.yy". The sprite test compares exact types, so a parent of any
      // other type, including a class derived from GMSprite, reaches the last branch and gets the
      // same .yy path.
      if( parent is null )
        return ( _name ?? name ?? string.Empty ) + ".yy";

      // Don't expose the path if attached to a sprite but not hosted.
      else if( parent.GetType() == typeof( GMSprite ) )
        return string.Empty;

      else
        return ( _name ?? name ?? string.Empty ) + ".yy";
    }

    /// <inheritdoc/>
    public override string GetDirectory( [AllowNull] string? _name = null )
    {
      // A standalone sequence lives in a folder named after it under "sequences", for example
      // "walk" is combined with "sequences". A sprite-hosted sequence returns an empty directory,
      // matching GetPath.
      if( parent is null )
        return FileIO.PathCombine( "sequences", _name ?? name ?? string.Empty );

      // Don't expose the path if attached to a sprite but not hosted.
      else if( parent.GetType() == typeof( GMSprite ) )
        return string.Empty;

      else
        return FileIO.PathCombine( "sequences", _name ?? name ?? string.Empty );
    }

    /// <inheritdoc/>
    public override bool NameMustBeUnique() => mSprite is null;

    /// <inheritdoc/>
    protected override bool Rename( string _newName )
    {
      // Returning true here skips base.Rename, so an inactive resource or one in a read-only
      // project keeps its current name.
      if( !IsActive || ( project?.isReadOnly ?? false ) )
        return true;

      // Don't rename sprite sequences.
      if( parent is GMSprite )
        return true;

      // Only active sequences in a writable project that are not under a sprite reach the base
      // rename. Unlike GetPath, the check above uses "is", so subclasses of GMSprite also block
      // renaming.
      return base.Rename( _newName );
    }

    /// <inheritdoc/>
    public bool ContainsChildren() => false;

    /// <inheritdoc/>
    public bool ContainsSubResources() => true;

    /// <inheritdoc/>
    public IEnumerable<ResourceBase> GetResources( ContainerSortDelegate _sort, bool _recursive )
    {
      // Builds a flat list in which each track is followed immediately by its descendants when
      // _recursive is true. The order is therefore depth-first before _sort is applied.
      List<ResourceBase> items = new List<ResourceBase>();

      if( tracks != null )
      {
        foreach( GMBaseTrack track in tracks )
        {
          items.Add( track );
          // Each nested list comes back already passed through _sort, and it is then sorted again
          // below as part of the combined list.
          if( _recursive )
            items.AddRange( track.GetResources( _sort, _recursive ) );
        }
      }

      return _sort( items );
    }

    /// <summary>
    /// Adds a resource to the container, removing from its old parent.
    /// </summary>
    /// <param name="_res">The resource to add.</param>
    /// <returns>True if adding was successful.</returns>
    public bool AddResource( ResourceBase _res )
    {
      // Cannot add ourselves.
      if( _res == this )
        return false;

      // Is this resource already contained within their new parent? Then abort!
      if( _res.parent == this )
        return false;

      // Only tracks can be added. Any other resource type returns false, after the self check and
      // the already-parented check.
      GMBaseTrack track = _res as GMBaseTrack;
      if( track == null )
        return false;

      // Check tracks.
      if( tracks.Contains( track ) )
        return false;

      // Take it out of the sequence or track it was in, without deleting it.
      if( track.parent is GMSequence oldSequence )
        oldSequence.RemoveResource( track, false );
      else
        ( track.parent as IResourceContainer )?.RemoveResource( track );

      // Add to new parent.
      track.parent = this;
      // By now the track has left its previous container. An old sequence removes it with _delete
      // false, so the track object survives the move, while any other container gets the
      // one-argument RemoveResource. The parent is then switched to this sequence, and the track
      // is appended at the end of the list.
      tracks.Add( track );
      // Using nameof keeps the change name equal to the "tracks" string that the property setter
      // raises.
      Throw_Change( nameof( tracks ), null, true );
      return true;
    }


    /// <summary>
    /// Removes a resource from the container's internal data structure.
    /// </summary>
    /// <param name="_res">The resource to remove.</param>
    /// <returns>True if removing was successful.</returns>
    public bool RemoveResource( ResourceBase _res ) => RemoveResource( _res, true );

    /// <summary>
    /// Removes a resource from the container's internal data structure.
    /// </summary>
    /// <param name="_res">The resource to remove.</param>
    /// <returns>True if removing was successful.</returns>
    public bool RemoveResource( ResourceBase _res, bool _delete )
    {
      // Cannot remove ourselves.
      if( _res == this )
        return false;

      // Is this resource already contained within their new parent? Then abort!
      if( _res.parent != this )
        return false;

      GMBaseTrack track = _res as GMBaseTrack;
      if( track == null )
        return false;

      // Removal requires the track to already name this sequence as its parent. The one-argument
      // overload passes _delete as true. The track's parent field is left as it is here, and
      // Delete cascades through the track's nested tracks and events before deleting the track
      // itself.
      bool removed = tracks.Remove( track );
      if( removed )
      {
        if( _delete )
          track.Delete();
        Throw_Change( nameof( tracks ), null, true );
      }

      return removed;
    }
    

    /// <summary>
    /// Gets a resource that this container contains.
    /// </summary>
    /// <param name="_resourceName">The name of the resource.</param>
    /// <param name="_resourcePath">The path of the resource.</param>
    /// <param name="_recursive">True to recursively search contained resources.</param>
    /// <param name="_res">The resource to get. Null if not found.</param>
    /// <returns>True if the resource was found.</returns>
    public bool GetResource( string _resourceName, string _resourcePath, bool _recursive, out ResourceBase? _res )
    {
      // We can still get the sequence, even if a sprite name is provided.
      if( !string.IsNullOrWhiteSpace( _resourcePath ) && _resourcePath != GetHostedFilePath() )
      {
        // A null, empty or whitespace path skips this check. Any other path must equal this
        // sequence's hosted file path, or the search ends before the sequence or its tracks are
        // examined.
        _res = null;
        return false;
      }

      // Get self.
      if( _resourceName == name )
      {
        _res = this;
        return true;
      }

      // Get track.
      foreach( GMBaseTrack track in tracks )
      {
        // Tracks are searched in list order: first each track's own name, then, if _recursive is
        // true, its subtree before the next sibling. The first depth-first match is returned.
        if( _resourceName == track.name )
        {
          _res = track;
          return true;
        }

        // The same _resourcePath is passed down, so each nested track applies its own hosted-path
        // check. A failed call sets _res to null.
        if ( _recursive && track.GetResource( _resourceName, _resourcePath, _recursive, out _res ) )
          return true;
      }

      _res = null;
      return false;
    }

    /// <inheritdoc/>
    public override void PostDeserialise( GMProject _project )
    {
      // Base loading runs first. Each track then gets this sequence as its parent before its own
      // PostDeserialise, because the track pushes its reference patches into the parent during
      // that call.
      base.PostDeserialise( _project );

      // Add children to tree and load.
      if( tracks != null )
      {
        foreach( GMBaseTrack track in tracks )
        {
          track.parent = this;
          track.PostDeserialise( _project );
        }
      }

      // Files written without these members deserialise them as null. Recreating them and setting
      // isDirty flags the resource, so the filled-in defaults can be saved.
      if( eventToFunction == null )
      {
        eventToFunction = new();
        isDirty = true;
      }
      if( moments == null )
      {
        moments = new();
        isDirty = true;
      }

      // Runs only after every track has loaded and handed its reference patches up to this
      // sequence.
      RemoveBadReferences();
    }

    public GMSequence()
    {
      // Version 1.4 is the format written. Upgrade compares loadedVersion against 1.1, 1.2 and 1.3
      // and lifts older data to this value.
      eventToFunction = new();
      version = new SerialiseVersion( 1, 4 );
    }

    public override string Upgrade( string _object )
    {
      // The raw JSON is parsed so that resourceVersion can be rewritten. The field resets below
      // act on this object's members, not on jObject, and they bypass change notifications.
      JObject jObject = JObject.Parse( _object );

      // Example: a file saved at 1.0 passes all three checks, so eventToFunction and moments are
      // recreated empty and the stub script link is cleared. A 1.2 file only has the stub script
      // cleared.
      if( loadedVersion < "1.1" )
      {
        m_eventToFunction = new();
      }
      if( loadedVersion < "1.2" )
      {
        m_moments = new();
      }
      if (loadedVersion < "1.3")
      {
        m_eventStubScript = null;
      }

      version = new SerialiseVersion(1, 4);

      // Update to latest resource version.
      jObject["resourceVersion"] = resourceVersion.ToString();

      // Returns the JSON with the updated resourceVersion, re-serialised with the shared default
      // settings.
      return JsonConvert.SerializeObject( jObject, JSONSerialiseInfo.DefaultSettings );
    }
  }
}
