/*
 * Defines the track hierarchy used inside sequences. GMBaseTrack is a resource container holding
 * nested child tracks, GMEvent resources and modifiers keyed by their runtime type. The component,
 * group and clip-mask classes differ only in the builtinName their constructors set. Loading and
 * deletion both recurse through child tracks, then events. During loading, each track's reference
 * patch list is pushed into its parent's list, so entries bubble up to the owning sequence. Tracks
 * have no file of their own, because GetPath returns an empty string.
 */
#region USING

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;

#endregion

namespace SolbeTec.ResourcesNOV23 {
    [DataContract]
    public class GMClipMaskTrack : GMComponentTrack {
        /// <summary>
        /// A clipping-mask track has the ClippingMask builtin name. Its mask and subject parts are
        /// group tracks named Mask and Subject.
        /// </summary>
        public GMClipMaskTrack() {
            builtinName = eBuiltinTrack.ClippingMask;
        }
    }

    [DataContract]
    public class GMClipMask_Mask : GMGroupTrack {
        public GMClipMask_Mask() {
            builtinName = eBuiltinTrack.Mask;
        }
    }

    [DataContract]
    public class GMClipMask_Subject : GMGroupTrack {
        public GMClipMask_Subject() {
            builtinName = eBuiltinTrack.Subject;
        }
    }

    [DataContract]
    public class GMComponentTrack : GMBaseTrack {
        public GMComponentTrack() {
        }
    }

    [DataContract]
    public class GMGroupTrack : GMComponentTrack {
        public GMGroupTrack() {
        }
    }

    [DataContract]
    public class GMBaseTrack : ResourceBase, IResourceContainer {
        public GMBaseTrack() {
            // The field default is false, so a new track inherits its track colour unless this
            // value is later set to false.
            mInheritsTrackColour = true;
        }

        #region Serialisable Properties
        [DataMember]
        public uint trackColour {
            get { return GetValue(mTrackColour); }
            set { SetValueAndThrowChange(value, ref mTrackColour); }
        }

        [DataMember]
        public bool inheritsTrackColour {
            get { return GetValue(mInheritsTrackColour); }
            set { SetValueAndThrowChange(value, ref mInheritsTrackColour); }
        }

        [DataMember]
        [InspectableIgnore]
        public eBuiltinTrack builtinName {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return mBuiltinName; }
            set { SetValueAndThrowChange(value, ref mBuiltinName); }
        }

        [DataMember]
        [InspectableIgnore]
        public eTrackTraits traits {
            get { return GetValue(mTraits); }
            set { SetValueAndThrowChange(value, ref mTraits); }
        }

        [DataMember]
        public eInterpolationMode interpolation {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return mInterpolation; }
            set { SetValueAndThrowChange(value, ref mInterpolation); }
        }

        [DataMember]
        [InspectableReadOnly]
        public ResourceList<GMBaseTrack> tracks {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return mTracks; }
            set {
                if (value != null) {
                    // Parameter tracks come first, sorted by name, then all other tracks in their
                    // original order. For example, [Group G, Real "b", Bool "a"] becomes [a, b,
                    // G]. Tracks added later through AddResource are appended and not re-sorted.
                    mTracks = (from i in value where i is GMParameterTrack orderby i.name select i).Concat(from i in value where !(i is GMParameterTrack) select i).ToResourceList();
                    if (State == ResourceState.Active) {
                        // The loop walks value, not the reordered list, but both hold the same
                        // tracks.
                        foreach (var i in value) {
                            i.parent = this;
                        }
                    }
                } else {
                    mTracks = null;
                }

                Throw_Change("tracks");
            }
        }

        [DataMember]
        public ResourceList<GMEvent> events {
            get { return GetValue(mEvents); }
            set { SetValueAndAlwaysThrowChange(value, ref mEvents); }
        }

        [DataMember(Name = "modifiers")]
        [InspectableReadOnly]
        public List<IModifier> _serializationModifiers {
            // Modifiers are serialised as a list under the name "modifiers". The getter builds a
            // new list on each call, so edits to that list do not reach modifiers. On load, each
            // modifier is keyed by its concrete type, so at most one modifier per type is kept.
            get { return modifiers.Values.ToList(); }
            set {
                var rt = new ResourceDictionary<Type, IModifier>();
                foreach (var i in value) {
                    rt.Add(i.GetType(), i);
                }
                modifiers = rt;
            }
        }

        [InspectableIgnore]
        public ResourceDictionary<Type, IModifier> modifiers {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return mModifiers; }
            set { SetValueAndAlwaysThrowChange(value, ref mModifiers); }
        }

        [DataMember]
        public bool isCreationTrack {
            get { return GetValue(mIsCreationTrack); }
            set { SetValueAndThrowChange(value, ref mIsCreationTrack); }
        }
        #endregion

        public GMBaseTrack parentTrack {
            // This is null when the parent is a sequence or is not a track.
            get { return parent as GMBaseTrack; }
        }

        #region ResourceBase Overrides
        public override string GetPath(string _name = null) { return string.Empty; }
        #endregion

        #region Private Fields
        private uint mTrackColour;
        private bool mInheritsTrackColour;
        private eBuiltinTrack mBuiltinName;
        private eTrackTraits mTraits;
        private bool mIsCreationTrack;
        private eInterpolationMode mInterpolation = eInterpolationMode.Linear;
        private ResourceList<GMBaseTrack> mTracks = new ResourceList<GMBaseTrack>();
        private ResourceList<GMEvent> mEvents = new ResourceList<GMEvent>();
        private ResourceDictionary<Type, IModifier> mModifiers = new ResourceDictionary<Type, IModifier>();
        #endregion

        /// <summary>
        /// Child tracks load before events. Each one merges its own m_refPatchList into this
        /// track's list, so the list passed on to the parent already holds every descendant's
        /// entries.
        /// </summary>
        public override void PostDeserialise(GMProject _project) {
            base.PostDeserialise(_project);

            if (tracks != null) {
                foreach (var track in tracks) {
                    track.parent = this;
                    track.PostDeserialise(_project);
                }
            }

            if (events != null) {
                foreach (var evt in events) {
                    evt.parent = this;
                    evt.PostDeserialise(_project);
                }
            }

            parent?.m_refPatchList.AddRange(m_refPatchList);

            RemoveBadReferences();
        }

        protected override bool Rename(string _newName) {
            // Returns true without calling base.Rename, so none of the base rename steps run for
            // tracks.
            return true;
        }

        public bool ContainsChildren() {
            // Only child tracks count; a track with events but no child tracks returns false.
            return tracks.Count > 0;
        }

        public bool ContainsSubResources() {
            return true;
        }

        /// <summary>
        /// Child tracks, and their descendants when _recursive is set, come first, then this
        /// track's events. Events are not searched any deeper.
        /// </summary>
        public IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive) {
            List<ResourceBase> outList = new List<ResourceBase>();

            foreach (var t in tracks) {
                outList.Add(t);
                if (_recursive) {
                    outList.AddRange(t.GetResources(_sort, _recursive));
                }
            }

            foreach (var e in events) {
                outList.Add(e);
            }

            return _sort(outList);
        }

        /// <summary>
        /// Unlike GMSequence.AddResource, this does not remove the resource from its previous
        /// parent. Only the parent reference and this track's list change.
        /// </summary>
        public bool AddResource(ResourceBase _res) {
            if (_res == this) {
                return false;
            }

            if (_res.parent == this) {
                return false;
            }

            GMBaseTrack track = _res as GMBaseTrack;
            GMEvent evt = _res as GMEvent;

            if (track != null) {
                if (tracks.Contains(track)) {
                    return false;
                }
                track.parent = this;
                tracks.Add(track);
                Throw_Change("tracks");
                return true;
            } else if (evt != null) {
                if (events.Contains(evt)) {
                    return false;
                }
                evt.parent = this;
                events.Add(evt);
                Throw_Change("events");
                return true;
            }

            // Anything that is neither a track nor an event is rejected.
            return false;
        }

        /// <summary>
        /// This never deletes the resource; it only unlinks it. GMSequence.AddResource relies on
        /// this when it moves a track out of another track.
        /// </summary>
        public bool RemoveResource(ResourceBase _res) {
            if (_res == this) {
                return false;
            }

            if (_res.parent != this) {
                return false;
            }

            GMBaseTrack track = _res as GMBaseTrack;
            GMEvent evt = _res as GMEvent;

            bool removed = false;

            if (track != null) {
                removed = tracks.Remove(track);
                if (removed) {
                    Throw_Change("tracks");
                }
            } else if (evt != null) {
                removed = events.Remove(evt);
                if (removed) {
                    Throw_Change("events");
                }
            }

            return removed;
        }

        /// <summary>
        /// Search order is this track's own name, then child tracks depth first, then events.
        /// Events are matched by name only at this level.
        /// </summary>
        public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res) {
            if (!string.IsNullOrWhiteSpace(_resourcePath) && _resourcePath != GetHostedFilePath()) {
                _res = null;
                return false;
            }

            if (_resourceName == name) {
                _res = this;
                return true;
            }

            foreach (var t in tracks) {
                if (_resourceName == t.name) {
                    _res = t;
                    return true;
                }

                if (_recursive && t.GetResource(_resourceName, _resourcePath, _recursive, out _res)) {
                    return true;
                }
            }

            var evt = events.Find(x => x.name == _resourceName);
            if (evt != null) {
                _res = evt;
                return true;
            }

            _res = null;
            return false;
        }

        /// <summary>
        /// Children and events are deleted before base.Delete runs on this track. Their lists
        /// themselves are not cleared here.
        /// </summary>
        public override void Delete() {
            if (tracks != null) {
                foreach (var track in tracks) {
                    track.Delete();
                }
            }

            if (events != null) {
                foreach (var evt in events) {
                    evt.Delete();
                }
            }

            base.Delete();
        }
    }
}
