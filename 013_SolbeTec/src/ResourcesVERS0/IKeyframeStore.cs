/*
 * Serialisable, change-tracked store of a track's keyframes addressed by float key. Callers add or
 * set keyframes by one channel or a whole channel collection, remove, split or trim at a key,
 * clear everything, and find the keyframe at, before or after a key. The store also reports the
 * last key and a stretched key's length within a given total, and copies itself or clones for an
 * undoable owner track.
 */
using System.Collections.Generic;

namespace SolbeTec.Resources
{
    public interface IKeyframeStore : IJSONSerialise, IChangeable
    {
        IReadOnlyList<IKeyframe> GetKeyframes();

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

        void RemoveAll();

        IKeyframe Split(float _key);

        IKeyframe Trim(float _key, bool _removeAfter, float _sequenceLength);

        IKeyframe GetThisOrPrevious(float _key);

        IKeyframe GetThisOrNull(float _key);

        IKeyframe GetThisOrNext(float _key);
        
        bool KeyExists(float _key, bool _ignoreCreation);

        float GetLastKey();

        float GetLengthOfStretched(float _key, float _totalLength);

        IKeyframeStore Copy();

        IKeyframeStore CloneForUndoable(GMBaseTrack _owner);
    }
}
