/*
 * Keyframe data values and the store holding a track's keyframes by float key. Data values clone
 * themselves and report the Guids of resources they embed. The store adds or sets keyframes by one
 * channel or a whole channel collection, removes or splits at a key, finds the keyframe at or
 * before a key, and copies itself into another track controller or clones for an undoable owner.
 */
using System;
using System.Collections.Generic;
using SolbeTec.MVCFormat;

namespace SolbeTec.MVC.Sequences
{
    public interface IKeyframeData
    {
        IKeyframeData Clone();

        IList<Guid> GetEmbeddedResourceIds();
    }

    public interface IKeyframeStore
    {
        IList<IKeyframe> GetKeyframes();

        IKeyframe Add(IKeyframe _keyframe);

        /// <summary>
        /// When _length is omitted it defaults to 1.0f, as in every Add and Set overload here.
        /// </summary>
        IKeyframe Add(
            float _key,
            int _channel,
            IKeyframeData _value,
            bool _stretch,
            float _length = 1.0f
        );

        /// <summary>
        /// Takes a whole channel collection in one call instead of a single channel and value.
        /// </summary>
        IKeyframe Add(
            float _key,
            ChannelValueCollection<IKeyframeData> _channels,
            bool _stretch,
            float _length = 1.0f
        );

        IKeyframe Set(
            float _key,
            ChannelValueCollection<IKeyframeData> _channels,
            bool _stretch,
            float _length = 1.0f
        );

        IKeyframe Set(
            float _key,
            int _channel,
            IKeyframeData _value,
            bool _stretch,
            float _length = 1.0f
        );

        IKeyframe Remove(float _key, bool _shift);

        IKeyframe Split(float _key);

        IKeyframe GetThisOrPrevious(float _key);

        float GetLastKey();

        IKeyframeStore CopyIntoTrack(GMBaseTrack_Controller _track);

        IKeyframeStore CloneForUndoable(GMBaseTrack_Controller _owner);
    }
}
