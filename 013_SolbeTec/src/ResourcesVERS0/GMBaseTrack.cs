/*
 * A track is a node in a tree that holds child tracks and events, reports edits through
 * Throw_Change, and exposes that tree through the container members for adding, removing, listing
 * and finding by name. Parameter tracks are moved ahead of other children each time the tracks
 * list is assigned. After loading, PostDeserialise walks the tree top-down: it sets each child's
 * parent before letting the child finish its own load, so reference patches collected lower down
 * flow into this track's list and then on to its parent. Delete also recurses into child tracks
 * and events before deleting this track.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;
using SolbeTec.Inspector;
using Newtonsoft.Json;
using GMSCLibrary23;
using SolbeTec.Resources.FastSerialisation;
using System;
using SolbeTec.MVC.Sequences;

namespace SolbeTec.Resources
{
    [DataContract]
    public class GMBaseTrack : ResourceBase, IResourceContainer
    {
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
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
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
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return mInterpolation; }
            set { SetValueAndThrowChange(value, ref mInterpolation); }
        }

        /// <summary>
        /// New tracks interpolate linearly until another mode is set or loaded.
        /// </summary>
        private eInterpolationMode mInterpolation = eInterpolationMode.Linear;

        private uint mTrackColour;
        /// <summary>
        /// Colour inheritance is on by default, while the track's own colour starts at 0.
        /// </summary>
        private bool mInheritsTrackColour = true;
        private eBuiltinTrack mBuiltinName;
        private eTrackTraits mTraits;
        [DataMember]
        [InspectableReadOnly]
        public virtual ResourceList<GMBaseTrack> tracks
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return mTracks; }
            // The assigned list is never stored as given. A new list is built with parameter
            // tracks first, sorted by name, and every other track after them in its given order.
            // Example: [sprite "b", real "z", real "a"] becomes [real "a", real "z", sprite "b"].
            set
            {
                // Force ParameterTracks to the top.
                if (value != null)
                {
                    mTracks = value.Where(i => i is GMParameterTrack).OrderBy(i => i.name)
                        .Concat(value.Where(i => !(i is GMParameterTrack))).ToResourceList();

                    // Parents are rewired here only for an Active track; while loading,
                    // PostDeserialise sets them instead.
                    if (State == ResourceState.Active) // Needed for GMSprite
                    {
                        foreach (var item in value)
                        {
                            item.parent = this;
                        }
                    }
                }
                else
                {
                    // A null list clears the children, and the change below is still raised.
                    mTracks = null;
                }
                Throw_Change(nameof(tracks));
            }
        }

        /// <summary>
        /// This is protected so that a subclass overriding tracks, such as the audio track, keeps
        /// the same backing list.
        /// </summary>
        protected ResourceList<GMBaseTrack> mTracks = new ResourceList<GMBaseTrack>();
        private ResourceList<GMEvent> mEvents = new ResourceList<GMEvent>();
        [DataMember]
        public ResourceList<GMEvent> events { get => GetValue(mEvents); set => SetValueAndAlwaysThrowChange(value, ref mEvents); }

        /// <summary>
        /// The modifiers are serialised under the name modifiers as a plain list, because the live
        /// dictionary is keyed by Type.
        /// </summary>
        [DataMember(Name = "modifiers")]
        [InspectableReadOnly]
        public List<IModifier> _serializationModifiers
        {
            // Each read builds a new list, so adding to or removing from the returned list does
            // not change the dictionary.
            get { return modifiers.Values.ToList(); }
            set
            {
                // Each modifier is keyed by its runtime type, giving one entry per concrete
                // modifier class, and the finished dictionary then replaces the old one through
                // the modifiers setter. The incoming value is iterated, so it must not be null.
                var tDict = new ResourceDictionary<Type, IModifier>();
                foreach (var modifier in value)
                {
                    tDict.Add(modifier.GetType(), modifier);
                }
                modifiers = tDict;
            }
        }

        private ResourceDictionary<Type, IModifier> mModifiers = new ResourceDictionary<Type, IModifier>();

        [InspectableIgnore]
        public ResourceDictionary<Type, IModifier> modifiers
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return mModifiers; }
            set { SetValueAndAlwaysThrowChange(value, ref mModifiers); }
        }

        [DataMember]
        public bool isCreationTrack
        {
            get => GetValue(mIsCreationTrack);
            set => SetValueAndThrowChange(value, ref mIsCreationTrack);
        }

        private bool mIsCreationTrack;

        /// <summary>
        /// This is null when the parent is not a track, for example at the top of the tree.
        /// </summary>
        public GMBaseTrack parentTrack => parent as GMBaseTrack;

        /// <summary>
        /// Tracks have no path of their own, and this returns an empty string whatever _name is.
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
                foreach (var event_ in events)
                {
                    event_.parent = this;
                    event_.PostDeserialise(_project);
                }
            }

            // The collected patch entries are passed one level up before RemoveBadReferences runs
            // on this track.
            parent?.m_refPatchList.AddRange(m_refPatchList);
            RemoveBadReferences();
        }

        protected override bool Rename(string _newName) // This should never happen
        {
            return true;
        }

        /// <summary>
        /// Only child tracks are counted here, not events.
        /// </summary>
        public bool ContainsChildren()
        {
            return tracks.Count > 0;
        }

        /// <summary>
        /// This returns true in every case, even for a track with no tracks or events.
        /// </summary>
        public bool ContainsSubResources()
        {
            return true;
        }

        /// <summary>
        /// The result is a flat, depth-first, pre-order list. When _recursive is set, each track is
        /// followed by its own descendants, and this track's events come after all of its tracks.
        /// Nested calls apply _sort to their own sublists before this call sorts the full list.
        /// </summary>
        public IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
        {
            List<ResourceBase> resources = new List<ResourceBase>();

            foreach (var track in tracks) // tracks
            {
                resources.Add(track);
                if (_recursive)
                {
                    resources.AddRange(track.GetResources(_sort, _recursive));
                }
            }

            foreach (var event_ in events) // events
            {
                resources.Add(event_);
            }

            return _sort(resources); // Sort is an option specified by the caller
        }

        /// <summary>
        /// An item is refused if it is this track, is already parented here, is already in the
        /// list, or is neither a track nor an event. On success the item's parent is set, it is
        /// appended, and a change is raised for the matching list.
        /// </summary>
        public bool AddResource(ResourceBase _res)
        {
            if (_res == this)
            {
                return false;
            }

            if (_res.parent == this)
            {
                return false;
            }

            var res = _res as GMBaseTrack;
            var conditional = _res as GMEvent;

            if (res != null)
            {
                if (tracks.Contains(res))
                {
                    return false;
                }

                res.parent = this;
                tracks.Add(res);
                Throw_Change(nameof(tracks));

                return true;
            }

            if (conditional != null)
            {
                if (events.Contains(conditional))
                {
                    return false;
                }

                conditional.parent = this;
                events.Add(conditional);
                Throw_Change(nameof(events));

                return true;
            }
            return false;
        }

        /// <summary>
        /// Only items whose parent is this track can be removed. A track is checked before an
        /// event, and the parent is cleared and the change raised only when the list removal
        /// succeeds.
        /// </summary>
        public bool RemoveResource(ResourceBase _res)
        {
            if (_res == this)
            {
                return false;
            }
            if (_res.parent != this)
            {
                return false;
            }

            var res = _res as GMBaseTrack;
            var conditional = _res as GMEvent;

            bool removed = false;

            if (res != null)
            {
                removed = tracks.Remove(res);
                if (removed) res.parent = null;
                if (removed) Throw_Change(nameof(tracks));
            }
            else if (conditional != null)
            {
                removed = events.Remove(conditional);
                if (removed) conditional.parent = null;
                if (removed) Throw_Change(nameof(events));
            }

            return removed;
        }

        /// <summary>
        /// The search checks this track's own name first, then each child track in turn, descending
        /// into that child when _recursive is set before trying the next sibling, and finally this
        /// level's events. So a match deep inside the first child wins over a later direct child
        /// with the same name.
        /// </summary>
        public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
        {
            // A path other than this track's hosting file cannot name a track, so the search stops
            // there.
            if (!string.IsNullOrWhiteSpace(_resourcePath) && _resourcePath != GetHostedFilePath())
            {
                // This would not even be checked if some other object referenced this track
                _res = null;
                return false;
            }

            if (_resourceName == name)
            {
                _res = this;
                return true; // Found it !!!
            }

            foreach (var track in tracks) // tracks
            {
                if (_resourceName == track.name)
                {
                    _res = track;
                    return true; // Found it !!!
                }
                // A failed nested search writes null to _res, and the loop then moves on to the
                // next sibling.
                if (_recursive && track.GetResource(_resourceName, _resourcePath, _recursive, out _res))
                {
                    return true;
                }
            }

            // Only this level's events are matched here; deeper events are reached through the
            // recursive track calls above.
            var ev = events.Find(x => x.name == _resourceName);
            if (ev != null)
            {
                _res = ev;
                return true; // Found it !!!
            }

            _res = null;
            return false;
        }

        /// <summary>
        /// Deletes the resource, with cleanup driven by up the inheritance tree
        /// </summary>
        public override void Delete()
        {
            // Child tracks are deleted first, then events, and this track's own deletion runs
            // last.
            if (tracks != null)
            {
                foreach (var track in tracks)
                {
                    track.Delete();
                }
            }

            // Remove all event resource links
            if (events != null)
            {
                foreach (var event_ in events)
                {
                    event_.Delete();
                }
            }

            base.Delete();
        }
    }
}
