/*
 * Builds the base node of a sequence's track tree: each track holds child tracks, events and a set
 * of modifiers keyed by type. It also acts as a resource container, so callers can add, remove,
 * list and look up those children. Parent links are the shared state: AddResource and
 * PostDeserialise set them, RemoveResource clears them and checks them first, and the tracks
 * setter sets them only while the track is Active. After loading, PostDeserialise walks the tree
 * top-down, linking and initialising every child before passing this track's m_refPatchList up to
 * its parent. Delete deletes all children before the track itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;
using Newtonsoft.Json;

namespace SolbeTec.ResourcesJUN23;

[DataContract]
public class GMBaseTrack : ResourceBase, IResourceContainer
{
    #region Variables
    private eInterpolationMode mInterpolation = eInterpolationMode.Linear;
    private ResourceList<GMBaseTrack> mTracks = new();
    private ResourceList<GMEvent> mEvents = new();
    private ResourceDictionary<Type, IModifier> mModifiers = new();
    private uint mTrackColour;
    private bool mInheritsTrackColour;
    private eBuiltinTrack mBuiltinName;
    private eTrackTraits mTraits;

    #endregion

    public GMBaseTrack()
    {
        // Every new track starts out inheriting its colour; only trackColour has no initialiser,
        // so it starts at 0.
        mInheritsTrackColour = true;
    }

    #region ResultsBase
    /// <summary>
    /// Tracks have no file path of their own, so this returns an empty string whatever _name is.
    /// </summary>
    public override string GetPath(string _name = null)
    {
        return string.Empty;
    }
    public override void PostDeserialise(GMProject _project)
    {
        base.PostDeserialise(_project);

        if (tracks != null)
        {
            foreach (var track in tracks)
            {
                track.parent = this;
                track.PostDeserialise(_project);
            }
        }

        if (events != null)
        {
            foreach (var evnt in events)
            {
                evnt.parent = this;
                evnt.PostDeserialise(_project);
            }
        }

        // Runs after all children are processed, so the list passed up already holds the
        // children's entries. On a root track (no parent) the list stays here.
        parent?.m_refPatchList.AddRange(m_refPatchList);
        // Runs last, once the whole subtree has been initialised.
        RemoveBadReferences();
    }
    /// <summary>
    /// no renaming of tracks.
    /// </summary>
    protected override bool Rename(string _newName) { return true; }

    /// <summary>
    /// Deletes child tracks and events before calling base.Delete, so the subtree is removed
    /// bottom-up.
    /// </summary>
    public override void Delete()
    {
        if (tracks != null)
        {
            foreach (var track in tracks)
            {
                track.Delete();
            }
        }

        if (events != null)
        {
            foreach (var evnt in events)
            {
                evnt.Delete();
            }
        }

        base.Delete();
    }
    #endregion

    #region IResourceContainer
    /// <summary>
    /// Counts only child tracks; a track with events but no child tracks reports false.
    /// </summary>
    public bool ContainsChildren() => tracks.Count > 0;
    public bool ContainsSubResources() => true;
    /// <summary>
    /// Lists each child track, followed by that child's own descendants when _recursive is set, and
    /// then this track's events. Events are never searched further. _sort is applied to the whole
    /// list, and nested calls sort their own sublists as well.
    /// </summary>
    public IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
    {
        var result = new List<ResourceBase>();
        foreach (var track in tracks)
        {
            result.Add(track);
            if (_recursive)
            {
                result.AddRange(track.GetResources(_sort, _recursive));
            }
        }
        foreach (var evnt in events)
        {
            result.Add(evnt);
        }
        return _sort(result);
    }

    /// <summary>
    /// Rejects adding the track to itself, anything already parented here and duplicates. Only
    /// GMBaseTrack and GMEvent are accepted; any other type returns false. Only the parent link and
    /// this list change here: the resource is not taken out of a previous container.
    /// </summary>
    public bool AddResource(ResourceBase _res)
    {
        if (_res == this) return false;
        if (_res.parent == this) return false;

        var track = _res as GMBaseTrack;
        var evnt = _res as GMEvent;
        if (track != null)
        {
            if (tracks.Contains(track)) return false;
            track.parent = this;
            tracks.Add(track);
            Throw_Change("tracks");
            return true;
        }
        else if (evnt != null)
        {
            if (events.Contains(evnt)) return false;
            evnt.parent = this;
            events.Add(evnt);
            Throw_Change("events");
            return true;
        }
        return false;
    }

    /// <summary>
    /// Removes only direct children whose parent is this track. The parent link is cleared but the
    /// resource is not deleted.
    /// </summary>
    public bool RemoveResource(ResourceBase _res)
    {
        if (_res == this) return false;
        if (_res.parent != this) return false;
        var track = _res as GMBaseTrack;
        var evnt = _res as GMEvent;
        var result = false;
        if (track != null)
        {
            result = tracks.Remove(track);
            if (result)
            {
                track.parent = null;
                Throw_Change("tracks");
            }
        }
        else if (evnt != null)
        {
            result = events.Remove(evnt);
            if (result)
            {
                evnt.parent = null;
                Throw_Change("events");
            }
        }
        return result;
    }

    /// <summary>
    /// A non-blank _resourcePath must match this track's hosted file path, or the search fails at
    /// once. Names are then checked in this order: this track, then each child track name, with
    /// each child's subtree searched right after it when _recursive is set, then direct events
    /// only. The first match wins.
    /// </summary>
    public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
    {
        if (!(string.IsNullOrWhiteSpace(_resourcePath) || _resourcePath == this.GetHostedFilePath()))
        {
            _res = null;
            return false;
        }

        if (_resourceName == name)
        {
            _res = this;
            return true;
        }
        foreach (var track in tracks)
        {
            if (_resourceName == track.name)
            {
                _res = track;
                return true;
            }
            if (_recursive && track.GetResource(_resourceName, _resourcePath, _recursive, out _res))
            {
                return true;
            }
        }

        var evnt = events.Find(x => x.name == _resourceName);
        if (evnt != null)
        {
            _res = evnt;
            return true;
        }
        _res = null;
        return false;
    }
    #endregion

    #region Interfaces for GM

    [DataMember]
    public uint trackColour
        {
            get => GetValue(mTrackColour);
            set => SetValueAndThrowChange(value, ref mTrackColour);
        }

    [DataMember]
    public bool inheritsTrackColour
    {
        get => GetValue(mInheritsTrackColour);
        set => SetValueAndThrowChange(value, ref mInheritsTrackColour);
    }

    [DataMember]
    [InspectableIgnore]
    public eBuiltinTrack builtinName
    {
        get => mBuiltinName; 
        set => SetValueAndThrowChange(value, ref mBuiltinName);
    }

    [DataMember]
    [InspectableIgnore]
    public eTrackTraits traits
    {
        get => GetValue(mTraits); 
        set => SetValueAndThrowChange(value, ref mTraits);
    }

    [DataMember]
    public eInterpolationMode interpolation
    {
        get => mInterpolation;
        set => SetValueAndThrowChange(value, ref mInterpolation);
    }

    [DataMember]
    [InspectableReadOnly]
    public ResourceList<GMBaseTrack> tracks
    {
        get => mTracks;
        set
        {
            if (value != null)
            {
                // Puts parameter tracks first, sorted by name, followed by all other tracks in
                // their given order. Example: [Group "g", Real "b", Bool "a"] becomes [Bool "a",
                // Real "b", Group "g"].
                mTracks = ((IEnumerable<GMBaseTrack>)value.Where(i => i is GMParameterTrack).OrderBy(i => i.name)).Concat(value.Where(i => !(i is GMParameterTrack))).ToResourceList();
                // Parent links are set only while the track is Active; during loading
                // PostDeserialise sets them instead.
                if (ResourceState.Active == State)
                {
                    foreach (var resource in value)
                    {
                        resource.parent = this;
                    }
                }
            }
            else
            {
                mTracks = null;
            }
            
            Throw_Change("tracks");
        }
    }

    [DataMember]
    public ResourceList<GMEvent> events
    {
        get => GetValue(mEvents);
        set => SetValueAndAlwaysThrowChange(value, ref mEvents);
    }

    /// <summary>
    /// Saves the modifiers as a plain list under the name "modifiers". Loading rebuilds the
    /// dictionary, keyed by each modifier's concrete type, and assigns it through the modifiers
    /// setter.
    /// </summary>
    [DataMember(Name = "modifiers")]
    [InspectableReadOnly]
    public List<IModifier> _serializationModifiers
    {
        get => modifiers.Values.ToList();
        set
        {
            ResourceDictionary<Type, IModifier> newModifier = new();
            foreach (var modifier in value)
            {
                newModifier.Add(modifier.GetType(), modifier);
            }
            modifiers = newModifier;
        }
    }

    [InspectableIgnore]
    public ResourceDictionary<Type, IModifier> modifiers
    {
        get => mModifiers;
        set => SetValueAndAlwaysThrowChange(value, ref mModifiers);
    }

    [DataMember]
    public bool isCreationTrack
    {
        get => GetValue(mIsCreationTrack);
        set => SetValueAndThrowChange(value, ref mIsCreationTrack);
    }
    private bool mIsCreationTrack;

    #endregion
    /// <summary>
    /// Null when the parent is not a track, for example when this track sits directly in a
    /// GMSequence.
    /// </summary>
    public GMBaseTrack? parentTrack => parent as GMBaseTrack;
}
