/*
 * Defines the track tree used inside sequences. A GMBaseTrack holds child tracks, timeline events
 * and modifiers keyed by type, and the parameter track subclasses each add a typed keyframe store.
 * Parent links run from each child to its container. They are set when a child is added, when a
 * track list is assigned on an active resource, and during PostDeserialise, which recurses through
 * child tracks and events. Assigning a whole child list puts parameter tracks first, sorted by
 * name. Deleting a track deletes its child tracks and events before the track itself.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;
using ProjectTool;
using GMSCLibrary23;

namespace SolbeTec.ResourcesAUG23
{
  /// <inheritdoc/>
  [DataContract]
  public class GMBaseTrack : ResourceBase, IResourceContainer
  {
    private uint mTrackColour;
    private bool mInheritsTrackColour;
    private eBuiltinTrack mBuiltinName;
    private eTrackTraits mTraits;
    /// <summary>
    /// New tracks interpolate linearly unless a setter or loaded data says otherwise.
    /// </summary>
    private eInterpolationMode mInterpolation = eInterpolationMode.Linear;
    private ResourceList<GMBaseTrack> mTracks = new ResourceList<GMBaseTrack>();
    private ResourceList<GMEvent> mEvents = new ResourceList<GMEvent>();
    /// <summary>
    /// Keyed by each modifier's runtime type, so lookups use the concrete modifier class. It is
    /// filled from the serialised list through _serializationModifiers.
    /// </summary>
    private ResourceDictionary<System.Type, IModifier> mModifiers = new ResourceDictionary<System.Type, IModifier>();
    private bool mIsCreationTrack;

    /// <inheritdoc/>
    [DataMember]
    public uint trackColour { get => GetValue( ref mTrackColour ); set => SetValueAndThrowChange( value, ref mTrackColour ); }
    /// <inheritdoc/>
    [DataMember]
    public bool inheritsTrackColour { get => GetValue( ref mInheritsTrackColour ); set => SetValueAndThrowChange( value, ref mInheritsTrackColour ); }
    /// <inheritdoc/>
    [DataMember, InspectableIgnore]
    public eBuiltinTrack builtinName { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => mBuiltinName; set => SetValueAndThrowChange(value, ref mBuiltinName); }
    /// <inheritdoc/>
    [DataMember, InspectableIgnore]
    public eTrackTraits traits { get => GetValue(ref mTraits); set => SetValueAndThrowChange(value, ref mTraits); }
    /// <inheritdoc/>
    [DataMember]
    public eInterpolationMode interpolation { [MethodImpl( MethodImplOptions.AggressiveInlining )] get => mInterpolation; set => SetValueAndThrowChange( value, ref mInterpolation ); }
    /// <inheritdoc/>
    [DataMember, InspectableReadOnly]
    public ResourceList<GMBaseTrack> tracks { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => mTracks;
      set
      {
        if( value is not null )
        {
          // Parameter tracks move to the front, sorted by name; this includes the bool, colour and
          // real tracks, which derive from GMParameterTrack. Other tracks keep their given order
          // after them. Example: [group "g", real "z", bool "a"] becomes [bool "a", real "z",
          // group "g"].
          mTracks = value.Where( i => i is GMParameterTrack ).OrderBy( i => i.name ).Concat(
            value.Where( i => i is not GMParameterTrack )).ToResourceList();

          // Parents are set only while the resource is active, and loading assigns them in
          // PostDeserialise instead. The loop walks value, which holds the same tracks as the
          // reordered list.
          if( ResourceState.Active == State )
          {
            foreach( GMBaseTrack track in value )
            {
              track.parent = this;
            }
          }
        }
        else
        {
          // Null is stored as is. Of the methods below, only PostDeserialise and Delete check
          // tracks for null.
          mTracks = null;
        }

        // The change is raised even when the list is null or unchanged.
        Throw_Change( "tracks", null, true );
      }
    }

    /// <summary>
    /// Held here to also take part in animation.
    /// </summary>
    [DataMember]
    public ResourceList<GMEvent> events { get => GetValue(ref mEvents); set => SetValueAndAlwaysThrowChange(value, ref mEvents); }

    /// <summary>
    /// Serialiser hook for interfaces.
    /// </summary>
    [DataMember( Name = "modifiers" ), InspectableReadOnly]
    public List<IModifier> _serializationModifiers
    {
      // Each read returns a new list of the dictionary's values, so adding to or removing from the
      // returned list leaves modifiers unchanged.
      get => modifiers.Values.ToList();
      set
      {
        // Builds a fresh dictionary keyed by runtime type and assigns it through modifiers,
        // raising one change for the whole set rather than one per item.
        ResourceDictionary<System.Type, IModifier> dict = new ResourceDictionary<System.Type, IModifier>();
        foreach( IModifier mod in value )
        {
          dict.Add( mod.GetType(), mod );
        }
        modifiers = dict;
      }
    }


    /// <inheritdoc/>
    [InspectableIgnore]
    public ResourceDictionary<System.Type, IModifier> modifiers { [MethodImpl(MethodImplOptions.AggressiveInlining)] get=> mModifiers; set => SetValueAndAlwaysThrowChange(value, ref mModifiers); }

    /// <inheritdoc/>
    [DataMember]
    public bool isCreationTrack { get => GetValue( ref mIsCreationTrack ); set => SetValueAndThrowChange( value, ref mIsCreationTrack ); }

    /// <inheritdoc/>
    public GMBaseTrack? parentTrack => parent as GMBaseTrack;

    /// <inheritdoc/>
    public override string GetPath( [AllowNull] string? _name = null )
    {
      // Tracks report no file path of their own, whatever name is passed.
      return string.Empty;
    }

    /// <inheritdoc/>
    public override void PostDeserialise( GMProject _project )
    {
      base.PostDeserialise( _project );

      // Add children to tree and load.
      if( tracks != null )
      {
        foreach( GMBaseTrack track in tracks )
        {
          // The parent is set before the child's PostDeserialise, because the child appends its
          // reference patches to its parent's list during that call.
          track.parent = this;
          track.PostDeserialise( _project );
        }
      }

      if( events != null )
      {
        foreach( GMEvent evnt in events )
        {
          evnt.parent = this;
          evnt.PostDeserialise( _project );
        }
      }

      // Patches gathered while this track loaded, including those its children pushed into it in
      // the loop above, are appended to the parent's list. They therefore reach the owning
      // sequence one level at a time.
      parent?.m_refPatchList.AddRange( m_refPatchList );

      RemoveBadReferences();
    }

    /// <inheritdoc/>
    protected override bool Rename( string _newName )
    {
      // Returning true without calling base.Rename leaves the name unchanged.
      return true;
    }

    /// <inheritdoc/>
    public bool ContainsChildren() => tracks.Count > 0;

    /// <inheritdoc/>
    public bool ContainsSubResources() => true;

    /// <inheritdoc/>
    public IEnumerable<ResourceBase> GetResources( ContainerSortDelegate _sort, bool _recursive )
    {
      List<ResourceBase> items = new List<ResourceBase>();

      // Child tracks come first, each followed by its subtree when _recursive is true, and then
      // this track's own events. Events are added as single items and not searched further.
      foreach( GMBaseTrack track in tracks )
      {
        items.Add( track );
        if( _recursive )
          items.AddRange( track.GetResources( _sort, _recursive ) );
      }

      foreach( GMEvent evnt in events )
      {
        items.Add( evnt );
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

      // Tracks are checked first, then events, and a resource that is neither is refused.
      GMBaseTrack track = _res as GMBaseTrack;
      GMEvent evnt = _res as GMEvent;

      if( track is not null )
      {
        if( tracks.Contains( track ) )
          return false;

        // The track is appended at the end, so the parameter-first order applied by the tracks
        // setter is not reapplied. This method does not touch the lists of the track's former
        // parent.
        track.parent = this;
        tracks.Add( track );
        Throw_Change( "tracks", null, true );
        return true;
      }
      else if( evnt is not null )
      {
        // Events follow the same rule: a duplicate is refused, otherwise the event is parented
        // here, appended, and an "events" change is raised.
        if( events.Contains( evnt ) )
          return false;

        evnt.parent = this;
        events.Add( evnt );
        Throw_Change( "events", null, true );
        return true;
      }
      return false;
    }

    /// <summary>
    /// Removes a resource from the container's internal data structure.
    /// </summary>
    /// <param name="_res">The resource to remove.</param>
    /// <returns>True if removing was successful.</returns>
    public bool RemoveResource( ResourceBase _res )
    {
      // Cannot remove ourselves.
      if( _res == this )
        return false;

      // Is this resource already contained within their new parent? Then abort!
      if( _res.parent != this )
        return false;

      bool removed = false;

      GMBaseTrack track = _res as GMBaseTrack;
      GMEvent evnt = _res as GMEvent;

      if( track is not null )
      {
        // On success the child's parent is cleared and no Delete is called, so the track can be
        // added elsewhere afterwards.
        removed = tracks.Remove( track );
        if( removed )
          track.parent = null;
        if( removed )
          Throw_Change( "tracks", null, true );
      }
      else if( evnt is not null )
      {
        removed = events.Remove( evnt );
        if( removed )
          evnt.parent = null;
        if( removed )
          Throw_Change( "events", null, true );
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
    public bool GetResource( string _resourceName, string _resourcePath, bool _recursive, [NotNullWhen( true )] out ResourceBase? _res )
    {
      // A track rejects a lookup when a path is given that differs from its own hosted path,
      // and accepts it otherwise.
      if( !string.IsNullOrWhiteSpace( _resourcePath ) && _resourcePath != GetHostedFilePath() )
      {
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
        if( _resourceName == track.name )
        {
          _res = track;
          return true;
        }

        if( _recursive && track.GetResource( _resourceName, _resourcePath, _recursive, out _res ) )
          return true;
      }

      // Events are matched only by name, and only after every track and subtree has been tried.
      // Only this track's own list is searched, and events of nested tracks are found through the
      // recursive call above.
      GMEvent? evnt = events.Find( x => x.name == _resourceName );
      if( evnt is not null )
      {
        _res = evnt;
        return true;
      }

      _res = null;
      return false;
    }

    /// <inheritdoc/>
    public override void Delete()
    {
      // Children are deleted first, tracks before events, and base.Delete runs last for this track
      // itself.
      if( tracks != null )
      {
        foreach( GMBaseTrack b in tracks )
        {
          b.Delete();
        }
      }

      if( events != null )
      {
        foreach( GMEvent e in events )
        {
          e.Delete();
        }
      }

      base.Delete();
    }

    public GMBaseTrack()
    {
      // New tracks inherit their colour by default.
      mInheritsTrackColour = true;
    }
  }

  /// <inheritdoc/>
  [DataContract]
  public class GMBoolTrack : GMParameterTrack
  {
    private KeyframeStore<BoolKeyframe> mKeyframes = new KeyframeStore<BoolKeyframe>();
    /// <inheritdoc/>
    [DataMember]
    public KeyframeStore<BoolKeyframe> keyframes { get => GetValue( ref mKeyframes ); set => SetValueAndAlwaysThrowChange( value, ref mKeyframes ); }

    /// <inheritdoc/>
    public GMBoolTrack()
      : base()
    {
      // The GMParameterTrack constructor has already set this same name, so this assignment
      // repeats it.
      name = "variable";
    }

    /// <inheritdoc/>
    public override void PostDeserialise( GMProject _project )
    {
      base.PostDeserialise( _project );
      // Keyframes load only after the base track has reparented and loaded its child tracks and
      // events, and each one receives the project and this track.
      var keys = keyframes.GetKeyframes();
      if( keys != null )
      {
        foreach( var keyframe in keys )
        {
          keyframe.PostDeserialise( _project, this );
        }
      }
    }

    /// <inheritdoc />
    protected override void SetIChangeableOwners()
    {
      base.SetIChangeableOwners();
      if( keyframes != null )
      {
        // Points the keyframe store's owner at this track, after the base class has set its own
        // owners.
        keyframes.Owner = this;
      }
    }
  }

  /// <inheritdoc/>
  [DataContract]
  public class GMColourTrack : GMParameterTrack
  {
    private KeyframeStore<ColourKeyframe> mKeyframes = new KeyframeStore<ColourKeyframe>();

    /// <inheritdoc/>
    [DataMember]
    public KeyframeStore<ColourKeyframe> keyframes { get => GetValue( ref mKeyframes ); set => SetValueAndAlwaysThrowChange( value, ref mKeyframes ); }

    /// <inheritdoc/>
    public GMColourTrack()
      : base()
    {
      name = "variable";
    }

    /// <inheritdoc/>
    public override void PostDeserialise( GMProject _project )
    {
      base.PostDeserialise( _project );
      var keys = keyframes.GetKeyframes();
      if( keys != null )
      {
        foreach( var keyframe in keys )
        {
          keyframe.PostDeserialise( _project, this );
        }
      }
    }

    /// <inheritdoc />
    protected override void SetIChangeableOwners()
    {
      base.SetIChangeableOwners();
      if( keyframes != null )
      {
        keyframes.Owner = this;
      }
    }
  }

  /// <inheritdoc/>
  [DataContract]
  public class GMParameterTrack : GMBaseTrack
  {
    /// <inheritdoc/>
    public GMParameterTrack()
      : base()
    {
      // Default name given to every parameter track, including the bool, colour and real
      // subclasses.
      name = "variable";
    }
  }

  /// <inheritdoc/>
  [DataContract]
  public class GMRealTrack : GMParameterTrack
  {
    private KeyframeStore<RealKeyframe> mKeyframes = new KeyframeStore<RealKeyframe>();

    /// <inheritdoc/>
    [DataMember]
    public KeyframeStore<RealKeyframe> keyframes { get => GetValue( ref mKeyframes ); set => SetValueAndAlwaysThrowChange( value, ref mKeyframes ); }

    /// <inheritdoc/>
    public GMRealTrack()
      : base()
    {
      name = "variable";
    }

    /// <inheritdoc/>
    public override void PostDeserialise( GMProject _project )
    {
      base.PostDeserialise( _project );
      var keys = keyframes.GetKeyframes();
      if( keys != null )
      {
        foreach( var keyframe in keys )
        {
          // Unlike the bool and colour tracks, each real keyframe is given the store's Keyframes
          // collection as its owner before its own PostDeserialise.
          keyframe.Owner = keyframes.Keyframes;
          keyframe.PostDeserialise( _project, this );
        }
      }
    }

    /// <inheritdoc />
    protected override void SetIChangeableOwners()
    {
      base.SetIChangeableOwners();
      if( keyframes != null )
      {
        keyframes.Owner = this;
      }
    }
  }
}
