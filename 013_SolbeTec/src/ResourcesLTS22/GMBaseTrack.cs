/*
 * Models one node in a tree of tracks. Each track holds child tracks, event resources and a map of
 * modifiers keyed by type, plus settings for colour, interpolation, traits and a creation flag. As
 * an IResourceContainer it lets callers add, remove, list and look up children by name, and
 * listing and lookup walk the tree depth first. After loading, PostDeserialise removes children
 * whose type is exactly GMBaseTrack, links each remaining child to this track and passes the
 * collected reference patches up to its own parent. Delete works from the leaves upward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Diagnostics.CodeAnalysis;
using SolbeTec.Inspector23LTS22;

namespace SolbeTec.ResourcesLTS22
{
    [DataContract]
    public class GMBaseTrack : ResourceBase, IResourceContainer
    {
        //Serialised data
        #region Serialised Data
        
        bool mInheritsTrackColour;
        eInterpolationMode mInterpolation = eInterpolationMode.Linear;
        uint mTrackColour;
        eBuiltinTrack mBuiltinName;
        eTrackTraits mTraits;
        /// <summary>
        /// Child tracks, starting as an empty list; the tracks setter also accepts null, and some
        /// members below test for that.
        /// </summary>
        ResourceList<GMBaseTrack> mTracks = new ResourceList<GMBaseTrack>();
        ResourceList<GMEvent> mEvents = new ResourceList<GMEvent>();
        /// <summary>
        /// Holds at most one modifier per key, and the key is the modifier's runtime type, as built
        /// by the _serializationModifiers setter.
        /// </summary>
        ResourceDictionary<Type, IModifier> mModifiers = new ResourceDictionary<Type, IModifier>();
        bool mIsCreationTrack;
        
        #endregion

        //Constructors
        #region Constructors
        public GMBaseTrack()
        {
            // Each new track starts with inheritsTrackColour true, while mTrackColour keeps its
            // default of 0.
            mInheritsTrackColour = true;
        }
        #endregion

        //Public Properties Accessors
        #region Public Properties
        
        [DataMember]
        public uint	trackColour
        {
            get { return GetValue(mTrackColour); }
            set { SetValueAndThrowChange(value, ref mTrackColour); }
        }
        [DataMember]
        public bool inheritsTrackColour
        {
            get { return GetValue(mInheritsTrackColour); }
            set { SetValueAndThrowChange(value, ref mInheritsTrackColour); }
        }
        [DataMember]
        [SolbeTec.Inspector23LTS22.InspectableIgnore]  //Can't be edited in the IDE but we can read it
        public eBuiltinTrack builtinName
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return mBuiltinName; }
            set
            {
                SetValueAndThrowChange(value, ref mBuiltinName);
            }
        }
        [DataMember]
        [SolbeTec.Inspector23LTS22.InspectableIgnore]  //Can't be edited in the IDE but we can read it
        public eTrackTraits traits
        {
            get { return GetValue(mTraits); }
            set { SetValueAndThrowChange(value, ref mTraits); }
        }
        [DataMember]
        public eInterpolationMode	interpolation
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return mInterpolation; }
            set { SetValueAndThrowChange(value, ref mInterpolation); }
        }
        [DataMember, SolbeTec.Inspector23LTS22.InspectableReadOnly]
        public ResourceList<GMBaseTrack>	tracks
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return mTracks; }
            set
            {
                if (value != null)
                {
                    // Puts parameter tracks first, sorted by name, followed by every other track
                    // in its original order. For example, [Real "b", Group "g", Bool "a"] becomes
                    // [Bool "a", Real "b", Group "g"]. Tracks added later through AddResource are
                    // only appended and are not re-sorted.
                    mTracks = value.Where(i => i is GMParameterTrack).OrderBy(i => i.name).Concat(value.Where(i => !(i is GMParameterTrack))).ToResourceList();

                    // Parent links are set here only while the resource is Active; otherwise
                    // PostDeserialise links the children.
                    if (ResourceState.Active == State)
                    {
                        foreach (var track in value)
                            track.parent = this;
                    }
                }
                else
                    mTracks = null;

                // Raised in every case, including when the value is null.
                Throw_Change("tracks", null, true);
            }
        }
        [DataMember]
        public ResourceList<GMEvent>	events
        {
            get { return GetValue(mEvents); }
            set { SetValueAndAlwaysThrowChange(value, ref mEvents); }
        }
        /// <summary>
        /// Gives the serialiser a plain list stored under the key "modifiers", in place of the
        /// type-keyed dictionary.
        /// </summary>
        [DataMember(Name = "modifiers"), InspectableReadOnly]
        List<IModifier> _serializationModifiers
        {
            get { return modifiers.Values.ToList(); }
            set
            {
                ResourceDictionary<Type, IModifier> deserialisedModifiers = new ResourceDictionary<Type, IModifier>();

                // Rebuilds the dictionary key from each modifier's runtime type, so two modifiers
                // of the same concrete type would map to one key.
                foreach (IModifier modifier in value)
                    deserialisedModifiers.Add(modifier.GetType(), modifier);

                modifiers = deserialisedModifiers;
            }
        }
        [SolbeTec.Inspector23LTS22.InspectableIgnore]   //This requires some custom serialisation as the payload is a ResourceDictionary, which will not reflect properly
        public ResourceDictionary<Type, IModifier> modifiers
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return mModifiers; }
            set { SetValueAndAlwaysThrowChange(value, ref mModifiers); }
        }
        [DataMember]
        public bool isCreationTrack
        {
            get { return GetValue(mIsCreationTrack); }
            set { SetValueAndThrowChange(value, ref mIsCreationTrack); }
        }
        #endregion

        public override string GetPath(string _name = null)
        {
            return string.Empty;
        }

        /// <summary>
        /// Is null when the parent is not a track, for example a sequence, or when there is no
        /// parent.
        /// </summary>
        public GMBaseTrack parentTrack { get { return parent as GMBaseTrack; } }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);

            if (tracks != null)
            {
                List<GMBaseTrack> base_tracks = new List<GMBaseTrack>();
                foreach (GMBaseTrack track in tracks)
                {
                    // Only an object whose runtime type is exactly GMBaseTrack is dropped;
                    // subclasses pass this test. The drops are collected and removed after the
                    // loop, because removing items from the list while foreach is enumerating it
                    // would break the enumeration.
                    if (track.GetType() == typeof(GMBaseTrack))
                    {
                        base_tracks.Add(track);
                    }
                    else
                    {
                        // Sets the parent before the child's own PostDeserialise runs, so the
                        // child's patch list is appended to this track's list at the end of its
                        // PostDeserialise.
                        track.parent = this;
                        track.PostDeserialise(_project);
                    }
                }

                foreach (GMBaseTrack track in base_tracks)
                    tracks.Remove(track);
            }

            if (events != null)
            {
                foreach (GMEvent evt in events)
                {
                    evt.parent = this;
                    evt.PostDeserialise(_project);
                }
            }

            // Runs after all children are processed, so the patches from the whole subtree reach
            // the parent in a single step.
            parent?.m_refPatchList.AddRange(m_refPatchList);
            RemoveBadReferences();
        }

        protected override bool Rename(string _newName)
        {
            //Templates like the Top Down Explosion template can legitimately use this - really we are just
            //trying to prevent share groups basically from being renameable
            return true;
        }

        #region IComponentContainer

        public bool ContainsChildren() { return tracks.Count > 0; }
        public bool ContainsSubResources() { return true; }
        /// <summary>
        /// Builds the list in pre-order: each track, then its descendants when _recursive is set,
        /// then this track's own events. Events of nested tracks come in through the recursive
        /// calls. Each level applies _sort to its own list, and the outer call sorts the combined
        /// result again.
        /// </summary>
        public IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
        {
            List<ResourceBase> result = new List<ResourceBase>();
            foreach (var track in tracks)
            {
                result.Add(track);

                if (_recursive == true)
                    result.AddRange(track.GetResources(_sort, _recursive));
            }

            foreach (var evt in events)
                result.Add(evt);

            return _sort(result);
        }

        /// <summary>
        /// Refuses self, resources already parented here, duplicates, and types other than tracks
        /// and events. The resource is not detached from its previous container.
        /// </summary>
        public bool AddResource(ResourceBase _res)
        {
            if (_res == this)
                return false;

            if (_res.parent == this)
                return false;

            var track = _res as GMBaseTrack;
            var evt = _res as GMEvent;

            if (track != null)
            {
                if (tracks.Contains(track))		//Already contain them
                    return false;

                track.parent = this;
                tracks.Add(track);

                Throw_Change("tracks", null, true);
                return true;
            }
            else if (evt != null)
            {
                if (events.Contains(evt))		//Already contain them
                    return false;

                evt.parent = this;
                events.Add(evt);

                Throw_Change("events", null, true);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Succeeds only for a direct child. The removed resource is not deleted and keeps its
        /// parent reference.
        /// </summary>
        public bool RemoveResource(ResourceBase _res)
        {
            if (_res == this)
                return false;

            if (_res.parent != this)
                return false;

            var track = _res as GMBaseTrack;
            var evt = _res as GMEvent;
            bool ret = false;

            if (track != null)
            {
                ret = tracks.Remove(track);
                if (ret == true)
                {
                    Throw_Change("tracks", null, true);
                }
            }
            else if (evt != null)
            {
                ret = events.Remove(evt);
                if (ret == true)
                {
                    Throw_Change("events", null, true);
                }
            }

            return ret;
        }

        public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
        {
            // A path that is not blank must match this resource's hosted file path; a null or
            // whitespace path skips this check.
            if (!string.IsNullOrWhiteSpace(_resourcePath) && _resourcePath != GetHostedFilePath())
            {
                _res = null;
                return false;
            }

            if (_resourceName == name)
            {
                _res = this;
                return true;
            }

            // Checks each child's name before descending into it, so the search goes depth first
            // and a matching direct child stops it before any later sibling is searched.
            foreach (GMBaseTrack track in tracks)
            {
                if (_resourceName == track.name)
                {
                    _res = track;
                    return true;
                }
                else if (_recursive == true)
                {
                    if (track.GetResource(_resourceName, _resourcePath, _recursive, out _res) == true)
                        return true;
                }
            }

            // Matches only this level's events by name; events deeper in the tree are found
            // through the recursion above.
            var evt = events.Find(x => x.name == _resourceName);
            if (evt != null)
            {
                _res = evt;
                return true;
            }

            _res = null;
            return false;
        }

        #endregion
        
        /// <summary>
        /// Deletes children and events before base.Delete, so each subtree is deleted from the
        /// leaves upward.
        /// </summary>
        public override void Delete()
        {
            if (tracks != null)
            {
                foreach (var track in tracks)
                    track.Delete();
            }
            if (events != null)
            {
                foreach (var evt in events)
                    evt.Delete();
            }

            base.Delete();
        }
    }
}
